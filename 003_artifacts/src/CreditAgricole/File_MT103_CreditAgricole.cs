/*
 * Writes Credit Agricole MT103 foreign-currency transfer files on top of Export_MT103_Base. The
 * constructor chooses field letters, separators, character rules and the comma decimal separator
 * for the base writer. The header override runs before any transfer is written. It accepts only
 * currency transfers that all come from one principal account, and it writes the :01: and :02:
 * header lines. GetField_59A builds the beneficiary block with account, name, an empty line, two
 * address lines and a country code.
 */
using PrilaDex.BankTransfer.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole
{
    /// <summary>
    /// Klasa implementująca format pliku 'MT 103' - Credit Agricole
    /// </summary>
    public class Export_MT103_CreditAgricole : Export_MT103_Base
    {
        #region Properties
        /// <summary>
        /// FormatName joins this with "(Beta)".
        /// </summary>
        protected const string formatName = "Credit Agricole - MT103";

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
                return "Credit Agricole Bank Polska SA";
            }
        }
        public override string[] BankSystemComplements
        {
            get
            {
                return new string[] { " - walutowy (Beta)" };
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Identyfikator formatu wymiany
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{279D9F42-4A6E-4B52-AE57-5A0C612A900B}");
        #endregion

        #region Constructor
        public Export_MT103_CreditAgricole()
            : base()
        {
            TargetEncoding = System.Text.Encoding.GetEncoding(1250);

            // This is a negated class. Anything outside space, / ? : ( ) . , - +, the apostrophe,
            // digits and ASCII letters is illegal. RemoveDiacritics, set below, lets Polish
            // letters map to ASCII letters instead of being rejected.
            IllegalCharsPattern = @"[^ \/\?:\(\)\.,\-\+'0-9a-zA-Z]";

            // The comma is allowed in digit fields because the decimal separator set below is a
            // comma, as in "1234,50".
            this.IllegalDigitsPattern = @"[^0-9\,]";

            // Both separators are CRLF, so the parts of a multi-part field such as 59A go on
            // separate lines.
            FieldSeparator = "\r\n";

            LineSeparator = "\r\n";

            RemoveDiacritics = true;

            ConvertToUppercase = false;

            NumberFormatInfo.NumberDecimalSeparator = ",";

            TitleRequired = true;

            Field50_Letter = "A";

            Field52_Letter = null;
            Field59_Letter = "A";

            WithFilenameInField07 = false;

            Field124Incorporate = false;

            Field124SuffixPreffix = string.Empty;

            Field_71ACodingStandard = "BENOURSHA";
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns an empty result for a null or empty collection. The first non-currency document
        /// or account mismatch stops the header with an error in the result, and nothing is
        /// written.
        /// </summary>
        public override IResult ExportDocumentsToBankFileHeader(System.Collections.Generic.ICollection<BankTransferDocument> documents)
        {
            CResult result = new CResult("Nagłówek pliku w formacie 'MT 103'");

            if ((documents == null) || (documents.Count == 0))
            {
                return result;
            }

            try
            {
                BankTransferDocument firstDoc = null;

                foreach (BankTransferDocument document in documents)
                {
                    if (document is BankTransferCurrencyDocument == false)
                    {
                        return result.Add(new Exception("Eksport przelewów innych niż walutowe do pliku 'MT 103' nie jest wspierany"));
                    }

                    if (firstDoc == null)
                    {
                        firstDoc = document;
                    }

                    // Every document is compared with the first one's principal account. All
                    // transfers in one file must share that account.
                    if (document.Principal.Account != firstDoc.Principal.Account)
                    {
                        return result.Add(new Exception($"Numer rachunku bankowego '{document.Principal.Account}' w przelewie '{firstDoc}' różny od oczekiwanego '{firstDoc.Principal.Account}'. Wszystkie przelewy w paczce muszą być z jednego konta."));
                    }
                }

                // An account that fails the NRB check only adds a warning, and the header is still
                // written.
                var chk = FBankingInfos.ValidateAccountIsNRB(firstDoc.Principal.Account);
                if (chk.Error)
                {
                    result.Add(new ObjectValidationWarning($"Numer rachunku zleceniodawcy na przelewie: \"{firstDoc}\" jest niepoprawny.\n " + chk.GetErrors()[0].Message, "Principal.Account"));
                }

                // :01: carries the first document's ExportId, and :02: carries the number of
                // documents in the collection.
                TextWriter.Write($":01:{firstDoc.ExportId}{EndOfRecord}");

                TextWriter.Write($":02:{documents.Count}{EndOfRecord}");

                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        public override string GetField_59A(BankTransferCurrencyDocument document)
        {
            // The country comes from the SWIFT/BIC. If that yields nothing and the account starts
            // with an IBAN country code, the account's first two characters are used instead.
            var country = FBankingInfos.GetCountryCodeFromSwiftBicCode(document.Recipient.SwiftBicCode);
            if (string.IsNullOrEmpty(country) &&
                FBankingInfos.HasIBANCountryCode(document.Recipient.Account))
            {
                country = document.Recipient.Account.Substring(0, 2);
            }
            var amk = new[] { country }; // dwa znaki kod kraju
            string addr1 = null, addr2 = null;
            string rest = null;
            var receiverName = RegulateLine(GetValidChars(document.Recipient.Name ?? "").Trim(), 35);

            // RegulateLine cuts the street to 35 characters and returns any rest through the ref
            // parameter.
            addr1 = RegulateLine(GetValidChars(document.Recipient.Street ?? "").Trim(), 35, ref rest);

            // The rest from the street is joined with post code and place, with empty parts
            // skipped, and the result is cut to 35 characters.
            addr2 = RegulateLine(GetValidChars(Export_Delimited_Base.JoinIfNotEmpty(" ", new[] { rest, document.Recipient.PostCode, document.Recipient.Place })).Trim(), 35);

            // The lines are account, name, an empty line, address 1, address 2 and country, joined
            // by CRLF. string.Join treats a null country as empty, so the last line is then blank.
            return ":59A:/" + string.Join(FieldSeparator, new[] {
                    document.Recipient.Account,
                    receiverName,
                    "",
                    addr1,
                    addr2,
                    string.Join("", amk)
                }) + EndOfRecord;
        }
        #endregion
    }
}
