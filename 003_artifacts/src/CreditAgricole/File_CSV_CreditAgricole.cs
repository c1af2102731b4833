/*
 * Writes Credit Agricole CSV transfer files. There is one header row, then one comma-separated row
 * per plain, ZUS or tax-office (US) transfer. Each public Export method first writes a type code
 * and a separator. It then calls ExportBankTransferDocument, which writes the remaining seventeen
 * columns in the header's order: date, amount, principal account, two name lines, two address
 * lines, recipient account, two name lines, two address lines, four title lines and additional
 * info. PrepareTitleLines fills the four title columns according to the transfer type and
 * validates ZUS data. GetAddressLines fits each address into two 35-character lines. Validation
 * failures are thrown as exceptions, which are caught and collected in the returned result.
 */
using PrilaDex.BankTransfer.Service;
using System;
using System.Text;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.BankFileFormatPlugin;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole
{
    /// <summary>
    /// Klasa implementująca format pliku 'CSV' (Credit Agricole)
    /// </summary>
    public class Export_CSV_CreditAgricole : Export_Delimited_Base
    {

        #region Properties
        protected const string formatName = "Credit Agricole - CSV";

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
                return new string[] { };
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Identyfikator formatu wymiany
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{6B833FAF-B068-4431-8007-EA1DF2152F6C}");
        #endregion
        #region Constructor
        /// <summary>
        /// Konstruktor klasy 'Export_CSV_CreditAgricole'
        /// </summary>
        public Export_CSV_CreditAgricole()
            : base()
        {

            FieldSeparator = ",";
            LineSeparator = " "; // większinstwo pustych, ale żeby nie był pusty bo obcinamy spacje 
            // Text fields are wrapped in double quotes. ReplacedStrings below maps the double
            // quote and the other quote-like characters to a backtick, so field text does not
            // carry the mark character itself.
            TextMark = "\"";
            EndOfRecord = "\r\n";
			
            // Diacritics are kept, and code page 1250, set below, can encode the Polish letters
            // allowed in IllegalDigitsOrLettersPattern.
            ConvertToUppercase = false;
            RemoveDiacritics = false;

            // With TitleRequired false, a plain transfer with no title still produces four title
            // columns, each left as an empty string by PrepareTitleLines.
            TitleRequired = false;

            // pozbądźmy się pułapek w tekstowych znakach - ile się da
            this.ReplacedStrings = new System.Collections.Generic.Dictionary<string, string>() 
            {
                //'
                { "'", "`" },
                //„
                { "„", "`" },
                //"
                { "\"", "`" },
                //‘ 
                { "‘", "`" },
                 //’ 
                { "’", "`" },
            };

            //Znaki różniące się od: '!":;<>?{|}~¦€§ÄäËëÖöÜüß„…†‡‰Š‹ŤŽ‘’“”•–—™š›ťžˇ˘¤¨©Ş«¬®°±˛´µ¶·¸ş»Ľ˝ľŔÁÂĂĹÇČÉĚÍÎĎĐŇÔŐ×ŘŮÚŰÝŢŕáâăĺçčéěíîďđňôő÷řůúűýţ˙]
            this.IllegalCharsPattern = @"[!"":;<>\?\{|\}~¦€§ÄäËëÖöÜüß„…†‡‰Š‹ŤŽ‘’“”•–—™š›ťžˇ˘¤¨©Ş«¬®°±˛´µ¶·¸ş»Ľ˝ľŔÁÂĂĹÇČÉĚÍÎĎĐŇÔŐ×ŘŮÚŰÝŢŕáâăĺçčéěíîďđňôő÷řůúűýţ˙]";

            // Amounts pass through WriteDigits with this pattern, and the dot is not in the
            // allowed set.
            this.IllegalDigitsPattern = @"[^0-9]";

            //Spacja dozwolona
            this.IllegalLettersPattern = @"[^ \p{L}]";

            //Spacja dozwolona
            this.IllegalDigitsOrLettersPattern = @"[^ 0-9a-zA-ZąęćłóśżźĄĘĆŁÓŚŻŹ]";

            this.TargetEncoding = System.Text.Encoding.GetEncoding(1250);

            // WriteAmount formats with this NumberFormatInfo, so 1234.5 becomes "1234.50".
            NumberFormatInfo.NumberDecimalSeparator = ".";
        }
        #endregion
        #region Methods
        /// <summary>
        /// Writes nothing and returns an empty result when the collection is null or empty.
        /// Otherwise it writes one fixed caption row of eighteen columns.
        /// </summary>
        public override IResult ExportDocumentsToBankFileHeader(System.Collections.Generic.ICollection<BankTransferDocument> documents)
        {
            CResult result = new CResult("Nagłówek pliku w formacie 'CSV'");

            if ((documents == null) || (documents.Count == 0))
            {
                return result;
            }

            try
            {
                // The caption order must match the write order in ExportBankTransferDocument, with
                // the type code from the Export methods as the first column. Reordering either
                // side shifts every column.
                TextWriter.Write(@"#""Typ przelewu"",""Data realizacji przelewu"",""Kwota w PLN"",""Numer rachunku zleceniodawcy"",""Nazwa zleceniodawcy 1"",""Nazwa zleceniodawcy 2"",""Adres zleceniodawcy 1"",""Adres zleceniodawcy 2"",""Numer rachunku beneficjenta"",""Nazwa beneficjenta 1"",""Nazwa beneficjenta 2"",""Adres beneficjenta 1"",""Adres beneficjenta 2"",""Szczegóły płatności 1"",""Szczegóły płatności 2"",""Szczegóły płatności 3"",""Szczegóły płatności 4"","" Informacje dodatkowe""");
                TextWriter.Write(EndOfRecord);
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // Write errors are added to the result instead of propagating to the caller.
                result.Add(ex);
            }

            return result;
        }

        /// <summary>
        /// Wrzucenie przelewu na plik
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        protected IResult ExportBankTransferDocument(BankTransferDocument document)
        {
            // Writes a row from the realization date to the end. The caller must already have
            // written the type code and a separator. Account write results are merged through
            // Check. Any exception, including the validation exceptions from the helpers, is
            // caught and added to the result. Fields already written before the exception stay in
            // the writer.
            CResult result = new CResult("Eksport przelewów do pliku CSV");

            try
            {
                WriteRealizationDate(document);
                WriteSeperator();

                WriteAmount(document);
                WriteSeperator();

                result.Check(WritePrincipalAccount(document));
                WriteSeperator();


                // The principal name is split into two parts of at most 35 characters, with breaks
                // preferred at '-' or ','.
                string[] recpName = SplitIn2Lines(GetValidChars(document.Principal.Name), 35, new char[] { '-', ',' });
                WriteString(recpName[0]);
                WriteSeperator();

                WriteString(recpName[1]);
                WriteSeperator();

                string[] splittedAddress = GetAddressLines(document.Principal);


                WriteString(splittedAddress[0]);
                WriteSeperator();

                WriteString(splittedAddress[1]);
                WriteSeperator();

                result.Check(WriteRecipientAccount(document));
                WriteSeperator();


                // The recipient name is split the same way. An empty first part means no usable
                // name remains after GetValidChars, and the row is rejected.
                string[] prinName = SplitIn2Lines(GetValidChars(document.Recipient.Name), 35, new char[] { '-', ',' });

                if (prinName[0] == string.Empty)
                {
                    throw new ObjectValidationException("Nazwa beneficjenta nie może być pusta.", "Recipient.Name");
                }

                WriteString(prinName[0]);
                WriteSeperator();

                WriteString(prinName[1]);
                WriteSeperator();


                string[] benSplittedAddress = GetAddressLines(document.Recipient);
                WriteString(benSplittedAddress[0]);
                WriteSeperator();

                WriteString(benSplittedAddress[1]);
                WriteSeperator();

                // PrepareTitleLines always returns exactly four entries, so indexes 0 to 3 are
                // available here.
                string[] titleLines = PrepareTitleLines(document);
                WriteString(titleLines[0]);
                WriteSeperator();

                WriteString(titleLines[1]);
                WriteSeperator();

                WriteString(titleLines[2]);
                WriteSeperator();

                WriteString(titleLines[3]);
                WriteSeperator();

                // Additional info closes the row with no trailing separator, and EndOfRecord ends
                // the line.
                WriteAdditionalInfo(document);
                TextWriter.Write(EndOfRecord);

                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            CResult result = new CResult("Eksport przelewów zwykłych do pliku CSV");

            // Type code "1" marks a plain transfer.
            TextWriter.Write("1"); WriteSeperator();
            result.Check(ExportBankTransferDocument(document));
            return result;
        }

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult result = new CResult("Eksport przelewów dla Urzędu Skarbowego do pliku CSV");
            // Type code "3" marks a tax-office transfer.
            TextWriter.Write("3"); WriteSeperator();
            result.Check(ExportBankTransferDocument(document));
            return result;
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            CResult result = new CResult("Eksport przelewów dla ZUS do pliku CSV");
            // Type code "2" marks a ZUS transfer.
            TextWriter.Write("2"); WriteSeperator();
            result.Check(ExportBankTransferDocument(document));
            return result;
        }


        protected string[] PrepareTitleLines(BankTransferDocument bankTransferDocument)
        {
            // Splitting three pipes yields four empty strings, which fill any title line not set
            // below.
            string[] titleLines = "|||".Split('|');

            if (bankTransferDocument is BankTransferPlainDocument)
            {

                // GetValidChars cleans the title before Split(35, 4) cuts it into lines. Only the
                // lines it returns are copied over the empty defaults.
                string[] normalTitle = GetValidChars((bankTransferDocument as BankTransferPlainDocument).Title).Split(35, 4);

                for (int i = 0; i < normalTitle.Length; i++)
                {
                    titleLines[i] = normalTitle[i];
                }
            }
            else if (bankTransferDocument is BankTransferZusDocument)
            {
                var zusPayment = ((BankTransferZusDocument)bankTransferDocument);

                // ZUS transfers need the second payer identifier type, that identifier and a
                // declaration number. The first missing one throws.
                if (string.IsNullOrWhiteSpace(zusPayment.PayerIdentifierType))
                {
                    throw new ObjectValidationException("Brak typu drugiego identyfikatora płatnika", "PayerIdentifierType");
                }

                if (string.IsNullOrWhiteSpace(zusPayment.PayerIdentifier))
                {
                    throw new ObjectValidationException("Brak numeru drugiego identyfikatora płatnika", "PayerIdentifier");
                }

                if (string.IsNullOrWhiteSpace(zusPayment.DeclarationNumber))
                {
                    throw new ObjectValidationException("Brak numeru deklaracji", "DeclarationNumber");
                }

                titleLines[0] = zusPayment.PayerNIPIdentifier;
                titleLines[1] = zusPayment.PayerIdentifierType.ToString() + zusPayment.PayerIdentifier;
                titleLines[2] = zusPayment.PaymentType.ToString() + zusPayment.Period + zusPayment.DeclarationNumber;

                // A blank decision number is rejected for payment types A, B, D, E, T and U, and
                // otherwise written as is. A filled decision number is rejected for types S and M,
                // and otherwise written.
                if (string.IsNullOrEmpty(zusPayment.DecisionNumber.Trim()))
                {
                    if (zusPayment.PaymentType.ToString().Equals("A")
                        || zusPayment.PaymentType.ToString().Equals("B")
                        || zusPayment.PaymentType.ToString().Equals("D")
                        || zusPayment.PaymentType.ToString().Equals("E")
                        || zusPayment.PaymentType.ToString().Equals("T")
                        || zusPayment.PaymentType.ToString().Equals("U"))
                    {
                        throw new ObjectValidationException("Dla typów wpłaty A, B, D, E ,T, U; Numer decyzji/umowy/tytułu wykonawczego nie może być pusty", "DecisionNumber");
                    }
                    else
                    {
                        titleLines[3] = zusPayment.DecisionNumber;
                    }

                }
                else
                {
                    if (zusPayment.PaymentType.ToString().Equals("S")
                        || zusPayment.PaymentType.ToString().Equals("M"))
                    {
                        throw new ObjectValidationException("Nr decyzji/umowy/tytułu wykonawczego dla typu wpłaty S i M nie może być wypełniony.", "DecisionNumber");
                    }
                    titleLines[3] = zusPayment.DecisionNumber;
                }
            }
            else if (bankTransferDocument is BankTransferUsDocument)
            {
                var taxPayment = ((BankTransferUsDocument)bankTransferDocument);
                titleLines[0] = $"{taxPayment.PrincipalIdentifierType.ToString()}{taxPayment.PrincipalIdentifier}";
                titleLines[1] = taxPayment.PeriodType.PeriodValue;

                titleLines[2] = GetValidChars(taxPayment.FormSymbol.ToUpper());


                if (!string.IsNullOrEmpty(taxPayment.ObligationIdentification))
                {
                    titleLines[3] = GetValidChars(taxPayment.ObligationIdentification.Trim()).SubstringSafe(0, 35);
                }
            }
            else
            {
                // Any other document type is refused. The exception reaches the catch in
                // ExportBankTransferDocument.
                throw new System.Exception(@"Format 'CSV' jest właściwy tylko dla przelewów krajowych, ZUS, i Urzedu skarbowego.");
            }

            return titleLines;
        }

        public void WriteRealizationDate(BankTransferDocument bankTransferDocument)
        {
            //Data realizacji przelewu
            WriteString(bankTransferDocument.RealizationDate.ToString("yyyy-MM-dd"));
        }

        public void WriteAmount(BankTransferDocument bankTransferDocument)
        {
            // The length limit counts the decimal point. For example, "123456789012.34" has 15
            // characters and passes, while any amount of 13 or more integer digits fails.
            var stringAmount = bankTransferDocument.Amount.ToString("0.00", NumberFormatInfo);

            if (stringAmount.Length > 15)
            {
                throw new ObjectValidationException("Za duża kwota. Maksymalnie 15 cyfr.", "Amount");
            }
            WriteDigits(stringAmount);
        }

        public string[] GetAddressLines(BankTransferDocument.Subject subject)
        {

            // Street is one line, and post code with place is the other. Both are cleaned and
            // trimmed.
            string[] addres = new string[] { GetValidChars(subject.Street ?? "").Trim(), GetValidChars($"{subject.PostCode} {subject.Place}").Trim() };

            // If either line exceeds 35 characters, both are rebuilt from subject.Address split in
            // two at '-' or ','. For example, a 40-character street triggers this.
            if (addres[0].Length > 35 || addres[1].Length > 35)
            {
                addres = SplitIn2Lines(GetValidChars(subject.Address), 35, new char[] { '-', ',' });
            }

            return addres;
        }
        #endregion
    }
}
