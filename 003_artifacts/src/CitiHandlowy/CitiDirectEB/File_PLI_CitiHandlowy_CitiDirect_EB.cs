/*
 * Configures the generic PLI exporter from Export_PLI_Base for the CitiDirect EB variant and
 * reshapes two pieces of content for it. The constructor sets the code page, a character
 * replacement map and an allowed-character pattern, and the base class uses these when it cleans
 * text. PrepareTitle emits a pipe-delimited VAT block for split-payment transfers and a split
 * multi-line title for other transfers. GetSubjectNameAddress builds three 35-character name and
 * address segments. WriteOther appends a fixed trailer after the last field.
 */
using PrilaDex.BankTransfer.Service;
using System.Globalization;
using System.Text;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.BankFileFormatPlugin;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CitiHandlowy.CitiDirectEB
{
    /// <summary>
    /// Klasa implementująca format pliku 'PLI' (CitiHandlowy_CitiDirect_EB)
    /// </summary>
    public class Export_PLI_CitiHandlowy_CitiDirect_EB : Export_PLI_Base
    {
        #region Properties
        /// <summary>
        /// FormatName joins this with "(Beta)", which gives "CitiDirect EB - PLI (Beta)".
        /// </summary>
        protected const string formatName = "CitiDirect EB - PLI";

        /// <summary>
        /// Identyfikator formatu wymiany
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{409433A3-546F-44AA-9568-ABFF405EF408}");
        #endregion
        #region Constructor

        /// <summary>
        /// Konstruktor klasy 'Export_PLI_CitiHandlowy_CitiDirect_EB'
        /// </summary>
        public Export_PLI_CitiHandlowy_CitiDirect_EB()
            : base()
        {
            // Windows code page 1250 (Central European) holds the Polish letters that
            // IllegalCharsPattern allows, so those letters can be written as single bytes.
            TargetEncoding = System.Text.Encoding.GetEncoding(1250);

            TitleRequired = true;

            // nie zaznaczone - na końcu jest zawsze w plikach banku
            LineSeparatorOnEnd = false;

            // Z uwagi na nie akceptowanie przez bank znaków Niestety wprowadziliśmy taką listę znaków walidacyjnych
            // przed importem należy zmienić secenkencjami ? wszystkie znaki nie znajdujące się we wzorcu akceptującym

            this.ReplacedStrings = new System.Collections.Generic.Dictionary<string, string>()
            {//1
                { ";", "." },
//2
                {"!", "?" },
//3
                {"@", "?" },
//4
                {"#", "?" },
//5
                {"$", "?" },
//6
                {"%", "?" },
//7
                {"&", "?" },
//8
                {"^", "?" },
//9
                {"*", "?" },
//10
                {"=", "?" },
//11
                {",", "." },
//12
                {"|", " " },
//13
                {@"\", "/" },
//14
                {"`", "'" },
//15
                { "\"", "'" },
//16
                {"‘", "'" },
//17
                {"’", "'" },
//18
                {"<", "?" },
//19
                {">", "?" },
//20
                {"~", "-" },
//21
                {"€", "?" },
//22
                {"„", "'" },
//23
                { "_", " " },
//24
                {"{", "(" },
//25
                {"}", ")" },
//26
                {"[", "(" },
//27
                {"]", ")" },
            };

            // This is a negated class, so it matches every character outside the listed set. Every
            // replacement target in ReplacedStrings above is inside this set. For example, ";"
            // becomes "." and "{" becomes "(". A new replacement whose target falls outside this
            // class would map one illegal character to another.
            this.IllegalCharsPattern = @"[^0-9a-zA-ZĄĆĘŁŃÓŚŹŻąćęłńóśźż \?\(\)\+\-\:\'\/\.]";
            AdditionalTransferTypeSplitPayment = "81";
        }
        #endregion

        #region Methods
        #endregion

        public override string[] FileNameExtensions
        {
            get
            {
                return new string[] { ".txt" };
            }
        }

        public override string FormatName
        {
            get
            {
                return string.Join(" ", new string[] { formatName, "(Beta)" });
            }
        }

        public override string BankName
        {
            get
            {
                return "Bank Handlowy w Warszawie SA - Citi Handlowy";
            }
        }
        public override string[] BankSystemComplements
        {
            get
            {
                return new string[] { " (Beta)" };
            }
        }
        /// <summary>
        /// Each get builds a new CIdentifier from formatGuid, and the setter discards any value it
        /// is given.
        /// </summary>
        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
            }
        }
        /// <summary>
        /// Metoda pomocnicza eksportu - podział tytułu przelewu na linie
        /// </summary>
        /// <param name="bankTransferPlainDocument"></param>
        /// <param name="linesCount"></param>
        /// <param name="maxLineLen"></param>
        /// <param name="splitPaymentInTitle"></param>
        /// <returns></returns>
        public override string PrepareTitle(BankTransferPlainDocument bankTransferPlainDocument, int linesCount, int maxLineLen, bool splitPaymentInTitle = true)
        {
            // A null title becomes an empty string, so the SubstringSafe and
            // SplitAndSeparateTextLines calls below still receive a string.
            string title = GetValidTitle(bankTransferPlainDocument) ?? string.Empty;

            // After GetValidChars, the invoice number has its "/TXT/" and "/IDP/" markers
            // rewritten to "/TXT:" and "/IDP:".
            string vatTransferInvoiceNumber = (GetValidChars(bankTransferPlainDocument.VatTransferInvoiceNumber)
                .Replace("/TXT/", "/TXT:")
                .Replace("/IDP/", "/IDP:"));

            // On the VAT path, linesCount and maxLineLen are ignored. The result is a single line
            // made of amount, NIP, invoice number and title, separated by pipes.
            if (bankTransferPlainDocument?.VatTransfer == true)
            {
                // The amount always uses a dot and two decimals, whatever the machine culture, so
                // 1234.5 becomes "1234.50". The title is cut to its first 33 characters.
                return $"{bankTransferPlainDocument.VatTransferAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}|{bankTransferPlainDocument.VatTransferNIP}|{vatTransferInvoiceNumber}|{title.SubstringSafe(0, 33)}";
            }

            // Non-VAT titles go to the base splitter with this class's separator settings.
            // LineSeparatorOnEnd is false, so no separator follows the last line.
            return SplitAndSeparateTextLines(title, linesCount, maxLineLen, LineSeparator, LineSeparatorOnEnd);
        }
        /// <summary>
        /// Builds name, street, and post code with place. Each is cut to 35 characters, and
        /// LineSeparator goes between them but not after the last one.
        /// </summary>
        public override string GetSubjectNameAddress(BankTransferDocument.Subject subject)
        {
            StringBuilder line = new StringBuilder();

            string name = GetValidChars(subject.Name) ?? string.Empty;
            line.Append(name.SubstringSafe(0, 35));
            line.Append(LineSeparator);

            string street = GetValidChars(subject.Street) ?? string.Empty;
            line.Append(street.SubstringSafe(0, 35));
            line.Append(LineSeparator);

            // Unlike the name, street and place, the post code is not passed through
            // GetValidChars.
            string post = subject.PostCode ?? string.Empty;
            string place = GetValidChars(subject.Place) ?? string.Empty;
            // SubstringSafe cuts the combined post code and place to 35 characters as a whole.
            string place_city_ = post.AppendSpaceIfNotEmpty() + place;
            line.Append(place_city_.SubstringSafe(0, 35));

            return line.ToString();
        }

        public override string GetPrincipalNameAddress(BankTransferDocument bankTransferDocument)
        {
            // The principal contributes no name or address text in this format.
            return string.Empty;
        }

        public override void WriteOther(BankTransferDocument bankTransferDocument)
        {
            // The field separator comes first, so the fixed "N|N|" text starts a new field after
            // the last written one.
            TextWriter.Write(FieldSeparator);
            WriteString(@"N|N|");
        }
    }
}
