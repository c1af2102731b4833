/*
 * Builds the Bank Millennium variant of the PLI transfer export. The constructor sets inherited
 * options that shared base code and the overrides here read: the character filter, case, required
 * title, the obligation text limit, the double slash and the required ZUS payer identifier. The
 * overrides supply the bank-specific pieces: the wrapped reference number, the tax-office (US)
 * detail block and the ZUS detail block. Both blocks are assembled with a StringBuilder and split
 * into lines with LineSeparator.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsSystem.Definitions;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Millennium
{
    /// <summary>
    /// PLI (Elixir-0) export format for Bank Millennium.
    /// </summary>
    public class Export_PLI_Millennium : Export_PLI_Base, IBankTransferFileFormat
    {
        public Export_PLI_Millennium()
        {
            // The pattern matches any character outside the allowed set; \p{L} admits every
            // Unicode letter, so Polish diacritics are not matched.
            IllegalCharsPattern = @"[^0-9A-Za-z\p{L}!#\$%&‘\(\)\*\-\+,\.\/:;<=>?@[\]^_`{}~ ]";
            ConvertToUppercase = false;
            TitleRequired = true;
            // GetUsInfo cuts the obligation text to this many characters and then splits it after
            // the 30th, so at most 10 characters go on the second line.
            MaxObligationIdentificationLength = 40;
            AddDoubleSlashUS = false;
            ZUSPayerIdentifierRequired = true;
        }

        /// <summary>
        /// Id wraps this fixed GUID in a new CIdentifier on every read.
        /// </summary>
        private Guid formatGuid = new Guid("{d878efe3-88eb-43e0-b883-ffe8429cf728}");

        #region IBankTransferFileFormat Members

        public override string[] FileNameExtensions
        {
            get { return new[] { ".pli" }; }
        }

        #endregion

        /// <summary>
        /// Adds '$$$' before and after reference number.
        /// </summary>
        /// <param name="bankTransferDocument"></param>
        /// <param name="referenceNumberLength"></param>
        /// <returns></returns>
        public override string PrepareReferenceNumber(BankTransferDocument bankTransferDocument, int referenceNumberLength)
        {
            // Validation runs on the bare number, so the six added dollar signs do not count
            // toward referenceNumberLength; "123" becomes "$$$123$$$".
            ValidateReferenceNumber(bankTransferDocument, referenceNumberLength);
            return String.Format("$$${0}$$$", bankTransferDocument.ReferenceNumber);
        }
        /// <summary>
        /// PLI info for US payment according with Millenium bank standards
        /// </summary>
        /// <param name="bankTransferUsDocument"></param>
        /// <returns></returns>
        public override string GetUsInfo(BankTransferUsDocument bankTransferUsDocument)
        {
            var sb = new StringBuilder();
            // The block is "/TI/" with identifier type and identifier, then "/OKR/" period and
            // "/SFP/" form symbol on a second line, then the "/TXT/" obligation text.
            sb.Append("/TI/"); //PESEL, REGON, NIP
            sb.Append(bankTransferUsDocument.PrincipalIdentifierType.ToString());
            sb.Append(bankTransferUsDocument.PrincipalIdentifier);
            sb.Append(LineSeparator);
            sb.Append("/OKR/"); //Okres
            sb.Append(bankTransferUsDocument.PeriodType.PeriodValue);
            sb.Append("/SFP/"); //FormSymbol
            // A null form symbol leaves "/SFP/" empty, but the line is still ended below.
            if (bankTransferUsDocument.FormSymbol != null)
            {
                var fs = bankTransferUsDocument.FormSymbol.ToUpper();
            	// With FormSymbolRemoveDash set, everything except digits, ASCII letters and dots
            	// is stripped after uppercasing, so "vat-7" becomes "VAT7".
            	sb.Append(FormSymbolRemoveDash
            	          	? Regex.Replace(fs, "[^0-9a-zA-Z.]", "")
            	          	: fs);
            }
            sb.Append(LineSeparator);
            // The "/TXT/" prefix is written either here or inside the branch below, never in both
            // places.
            if (ForceObligationIdentificationPrefix)
            {
                sb.Append("/TXT/"); //Dodatkowe informacje
            }
            if(string.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                // An empty obligation text is replaced with "-" on the document itself, so the
                // caller's object is changed.
                bankTransferUsDocument.ObligationIdentification = "-";
            }
            if (!string.IsNullOrEmpty(bankTransferUsDocument.ObligationIdentification))
            {
                // Inside this class "+,-." is a range from '+' to '.', which keeps '+', ',', '-'
                // and '.'. The filtered text is also written back to the document.
                bankTransferUsDocument.ObligationIdentification = Regex.Replace(
                    bankTransferUsDocument.ObligationIdentification, @"[^0-9A-Za-z\p{L}!#$%&‘()*+,-.:;<=>?@[\]^_`{}~ ]", "");
                if (!ForceObligationIdentificationPrefix)
                {
                    sb.Append("/TXT/"); //Dodatkowe informacje
                }
                var value = bankTransferUsDocument.ObligationIdentification;
                if(value.Length > MaxObligationIdentificationLength)
                {
                    value = value.Substring(0, MaxObligationIdentificationLength);
                }
                // Example: a 45-character text is cut to 40. Characters 1–30 are written, then a
                // line break, an optional "//" and characters 31–40.
                if (value.Length > 30)
                {
                    sb.Append(value.Substring(0, 30));
                    sb.Append(LineSeparator);
                    if(AddDoubleSlashUS)
                    { 
                        sb.Append("//");
                    }
                    sb.Append(value.Substring(30));
                }
                else
                {
                    sb.Append(value);
                    sb.Append(LineSeparator);
                }
            }
            else
            {
                sb.Append(LineSeparator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// PLI info for ZUS payment according with Millenium bank standards
        /// </summary>
        /// <param name="bankTransferZusDocument"></param>
        /// <returns></returns>
        public override string GetZusInfo(BankTransferZusDocument bankTransferZusDocument)
        {
            // The layout is the payer NIP line, then the identifier type with identifier, then the
            // payment type with period and declaration number, and finally the decision number.
            ValidateZUSPayerIdentifier(bankTransferZusDocument);
            var sb = new StringBuilder();
            sb.Append(bankTransferZusDocument.PayerNIPIdentifier);
            sb.Append(LineSeparator);
            sb.Append(bankTransferZusDocument.PayerIdentifierType.ToString());
            sb.Append(bankTransferZusDocument.PayerIdentifier);
            sb.Append(LineSeparator);
            sb.Append(bankTransferZusDocument.PaymentType.ToString());

            // For payment type D no period is written; six zeros go before the declaration number
            // instead, so declaration "01" gives "D00000001".
            if(bankTransferZusDocument.PaymentType.ToString().Equals("D"))
            {
                sb.Append("000000" + bankTransferZusDocument.DeclarationNumber); 
            }
            else
            {
                sb.Append(bankTransferZusDocument.Period);
                sb.Append(bankTransferZusDocument.DeclarationNumber);
            }
            sb.Append(LineSeparator);
            // The decision number is validated only now, after the earlier lines are built.
            // Regex.Replace throws ArgumentNullException on null input, so DecisionNumber must not
            // be null here.
            ValidateZUSDecisionNumber(bankTransferZusDocument);
            // & $ % - są niedozwolone dla Bank Millennium
            var decisionNumber = Regex.Replace(bankTransferZusDocument.DecisionNumber, @"[&%$]", "");
            sb.Append(decisionNumber);

            return sb.ToString();
        }
        public override string FormatName
        {
            get { return "Millennium - PLI"; }
        }

        public override string BankName
        {
            get { return "Bank Millennium SA"; }
        }

        public override string[] BankSystemComplements
        {
            // One empty complement entry is returned.
            get { return new string[] { string.Empty }; }
        }

        /// <summary>
        /// The setter discards its value, so the identifier always comes from formatGuid.
        /// </summary>
        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }
    }
}
