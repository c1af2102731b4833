/*
 * Imports a PKO terminal XML account history as a bank statement. ReadStatementDocument
 * deserializes the file into the nested PkoXml classes and keeps it in the pkoXml field. It then
 * fills the header, calls ReadStatementOperations to build one BankOperationDocument per
 * operation, sets the closing balance and clears the field. The operation list is treated as
 * newest first: the opening balance comes from the last element, the closing balance from the
 * first, and operations are added in reverse file order. Description lines are sorted by label
 * into contractor fields or the title, and a field that fails to parse aborts the read.
 */
using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsRepository.BO;  //for BankStatementDocument
using Symfonia.Common.Defs;            //for IResult
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    public class Import_XML_PKO : Import_Delimited_Base, IBankStatementFileFormat
    {
        /// <summary>
        /// Holds the deserialized file only while ReadStatementDocument runs;
        /// ReadStatementOperations does nothing when it is null.
        /// </summary>
        protected PkoXml pkoXml;

        #region FormatBase
        private Guid formatGuid = new Guid("{6D735524-0BA5-4957-B317-3827FE31E4D6}");

        #endregion
        #region IBankFormat

        public virtual string FormatName { get { return "PKO - XML (terminal) (Beta)"; } }
        public string BankName { get { return "Powszechna Kasa Oszczędności Bank Polski SA"; } }
        public override string[] BankSystemComplements { get { return new string[] { }; } }

        public virtual Symfonia.Common.Defs.IIdentifier Id
        {
            get
            {
                return new Symfonia.Common.Defs.CIdentifier(formatGuid);
            }
            set { }
        }
        #endregion IBankFormat

        #region Base
        public override string[] FileNameExtensions { get { return new string[] { ".xml" }; } }
        #endregion

        /// <summary>
        /// Dates may use any of the listed layouts, and amounts use a dot as decimal separator. The
        /// source is declared as UTF-8 (code page 65001), with guessing enabled.
        /// </summary>
        public Import_XML_PKO()
        {
            NumberFormatInfo.NumberDecimalSeparator = ".";
            SourceEncoding = System.Text.Encoding.GetEncoding(65001);
            GuessSourceEncoding = true;
            DateTimeFormats = new string[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd-MM-yyyy", "MM/dd/yyyy" };
        }

        #region IBankStatementFileFormat
        public override bool CanReadStatement()
        {
            return CanRead;
        }

        public override bool CanReadIntraDay()
        {
            return false;
        }

        /// <summary>
        /// Walks the list from its end to its start, so statement and day ordering run oldest
        /// first. It keeps a running balance, starting at the header's opening balance, to check
        /// each operation's ending balance. Parse failures are thrown out of this method and caught
        /// by ReadStatementDocument.
        /// </summary>
        void ReadStatementOperations(BankStatementDocument document, ref CResult res)
        {
            if (pkoXml == null)
                return;

            int statementOperationOrder = 0;
            int dayOperationOrder = 0;
            decimal balance = document.Header.OpenBalance.Balance;
            DateTime dayOperationOrderCurrentDate = DateTime.MinValue;
            Regex regEx = new Regex(ClientReferenceRegex);

            for (int index = pkoXml.Operations.OperationList.Count - 1; index >= 0; index--)
            {
                var operation = new BankOperationDocument();
                operation.CurrencyDate = ParseFieldWithErrors(ParseDate, pkoXml.Operations.OperationList[index].OrderDate, "'Data waluty' <order-date>");
                operation.AccountingDate = ParseFieldWithErrors(ParseDate, pkoXml.Operations.OperationList[index].ExecDate, "'Data operacji' <exec-date>");
                // DayOrder restarts at 1 whenever the accounting date changes. Three operations on
                // one day followed by one on the next get DayOrder 1, 2, 3, 1 and StatementOrder
                // 1, 2, 3, 4.
                if (dayOperationOrderCurrentDate != operation.AccountingDate)
                {
                    dayOperationOrder = 0;
                    dayOperationOrderCurrentDate = operation.AccountingDate;
                }
                operation.DayOrder = ++dayOperationOrder;
                operation.StatementOrder = ++statementOperationOrder;

                decimal amount = ParseFieldWithErrors(ParseDecimal, pkoXml.Operations.OperationList[index].Amount.Value, "'Kwota' <amount>");
                operation.Amount = amount;
                balance += amount;
                // A zero or positive amount is a credit and a negative one a debit; the amount
                // keeps its sign either way.
                operation.OperationSign = amount >= 0 ? BankOperationType.C : BankOperationType.D;

                decimal endingBalance = ParseFieldWithErrors(ParseDecimal, pkoXml.Operations.OperationList[index].EndingBalance.Value, "'Saldo operacji' <ending-balance>");
                // A mismatch with the file's ending balance only adds a warning. For example, an
                // opening balance of 100.00 and an amount of -30.00 expect an ending balance of
                // 70.00.
                if (balance != endingBalance)
                    res.Add(new BankTransferWarning("Pole <ending-balance> : '{0}' w przelewie na dzień {1} niezgodny z oczekiwanym {2}.", pkoXml.Operations.OperationList[index].EndingBalance.Value, pkoXml.Operations.OperationList[index].ExecDate, balance));

                operation.OperationCodeName = RemoveQuotationSimple(pkoXml.Operations.OperationList[index].Type);
                operation.Currency = RemoveQuotationSimple(pkoXml.Operations.OperationList[index].Amount.Curr);

                var terminalDescripionFieldsString = RemoveQuotation(pkoXml.Operations.OperationList[index].Description);
                string tytuł = string.Empty;
                List<string> descriptionLines = new System.Collections.Generic.List<string>();
                // Each line is split into a label and a value at its first colon only, so a value
                // may itself contain colons.
                var descriptionLinesArray = terminalDescripionFieldsString.Split('\n');
                string thisAccountNumber = document.Header.AccountNumber;
                foreach (var line in descriptionLinesArray)
                {
                    var field = line.Split(new char[] { ':' }, 2);
                    operation.ClientAccount = thisAccountNumber;
                    // Account, name and address lines of either sender or recipient fill the
                    // contractor fields and are left out of the title. So are the Tytuł line,
                    // which is kept separately, and the "OPŁATA PRZELEW ZEW.DOWOL." line. Every
                    // other line, including the listed fee and tax labels, falls through to the
                    // title.
                    switch (field[0])
                    {
                        case "OPŁATA PRZELEW ZEW.DOWOL.":
                            //this line is not put in the title of the operation
                            continue;
                        case "Rachunek nadawcy":
                            // Sender and recipient lines write the same contractor fields, so
                            // whichever appears later in the description wins.
                            operation.ContractorAccount = ParseFieldWithErrors(ParseAccountNumber, field[1], "'Numeru rachunku kontrahenta'");
                            continue;
                        case "Nazwa nadawcy":
                            operation.ContractorName = field[1];
                            continue;
                        case "Adres nadawcy":
                            operation.ContractorAddress = field[1];
                            continue;
                        case "Tytuł":
                            tytuł = field[1].Trim();
                            continue;
                        case "Rachunek odbiorcy":
                            operation.ContractorAccount = ParseFieldWithErrors(ParseAccountNumber, field[1], "'Numeru rachunku kontrahenta'");
                            continue;
                        case "Nazwa odbiorcy":
                            operation.ContractorName = field[1];
                            continue;
                        case "Adres odbiorcy":
                            operation.ContractorAddress = field[1];
                            continue;
                        case "Referencje własne zleceniodawcy":
                            //we remove this reference from the title and put it to dedicated field. Nevertheless, we still put the whole description to the title for information sake...
                            operation.ClientReference = field[1];
                            // The own-reference line is both stored and kept in the title. Its
                            // value can still be replaced by the regex match further down.
                            descriptionLines.Add(line);
                            continue;
                        case "OPŁ.KOD Z KARTY KODÓW(IL.0007)":
                        case "OPŁATA PRZELEW ZEW.ZDEF":
                        case "OPŁATA - PRZELEW WEWN.DOWOLNY":
                        case "Nazwa i nr identyfikatora":
                        case "Symbol formularza":
                        case "Okres płatności":
                        case "Deklaracja":
                        case "Nr deklaracji":
                        case "Identyfikator typu wpłaty":
                        case "NIP":
                        case "OPŁATA ZA PROWADZENIE RACHUNKU":
                        default:
                            break;
                    }
                    descriptionLines.Add(line);
                }
                // Remaining lines are joined with "; ", and any Tytuł value is put in front. A
                // title "Rent" plus the line "NIP:1" gives "Rent; NIP:1".
                string descriptionLinesString = string.Join("; ", descriptionLines).Trim();
                if (!string.IsNullOrEmpty(tytuł))
                {
                    descriptionLinesString = string.Join("; ", tytuł, descriptionLinesString);
                }

                // A match of ClientReferenceRegex anywhere in the final title overrides any
                // earlier ClientReference, with its whitespace removed.
                var match = regEx.Match(descriptionLinesString);
                if (match.Success)
                    operation.ClientReference = match.Value.RemoveWhitespace();

                operation.Title = descriptionLinesString;
                document.AddOperation(operation);
            }
        }
        /// <summary>
        /// reads statements document from file in format.
        /// </summary>
        /// <param name="document">read document</param>
        /// <returns></returns>
        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult res = new CResult("Odczyt dokumentu wyciągu z pliku XML");
            document = null;
            try
            {
                var ser = new XmlSerializer(typeof(PkoXml));
                // DTD declarations are ignored and no resolver is set, so external references in
                // the file are not fetched.
                var xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                var res2 = ser.Deserialize(XmlReader.Create(streamReader, xmlReaderSettings));
                // Anything that does not deserialize to PkoXml is reported as a parse error for
                // the file name.
                pkoXml = res2 as PkoXml;
                if (pkoXml != null)
                {
                    document = new BankStatementDocument();

                    // Illegal characters in <account> produce only a warning; the value is still
                    // parsed on the next line.
                    if(ContainsIllegalChars(pkoXml.Search.Account, IllegalAccountCharsPattern))
                        res.Add(new BankTransferWarning("Pole 'Numer rachunku' <account> : '{0}' zawierało nieprawidłowe znaki.", pkoXml.Search.Account));

                    document.Header.AccountNumber = ParseFieldWithErrors(ParseAccountNumber, pkoXml.Search.Account, "'Numeru rachunku' <account>");
                    DateTime dateSince = ParseFieldWithErrors(ParseDate, pkoXml.Search.Date.Since, "'Data salda początkowego' <since>");
                    document.Header.OpenBalance.Date = dateSince;
                    if (pkoXml.Operations.OperationList.Count > 0)
                    {
                        // The opening balance equals the last listed operation's ending balance
                        // minus its amount. An ending balance of 1000.00 after an amount of 250.00
                        // gives 750.00, with sign C. With no operations, the opening balance stays
                        // at its default.
                        decimal endingBalance2 = ParseFieldWithErrors(ParseDecimal, pkoXml.Operations.OperationList.Last().EndingBalance.Value, "'Saldo końcowe pierwszej operacji' <ending-balance>");
                        decimal amount2 = ParseFieldWithErrors(ParseDecimal, pkoXml.Operations.OperationList.Last().Amount.Value, "'Wartość pierwszej operacji' <amount>");
                        document.Header.OpenBalance.Balance = endingBalance2 -= amount2;
                        document.Header.OpenBalance.BalanceSignType = (endingBalance2 >= 0 ? @"C" : @"D");
                        document.Header.OpenBalance.CurrencyType = RemoveQuotationSimple(pkoXml.Operations.OperationList.Last().EndingBalance.Curr.RemoveWhitespace());
                    }

                    DateTime dateTo = ParseFieldWithErrors(ParseDate, pkoXml.Search.Date.To, "'Data końcowa wyciagu' <to>");
                    // The statement number is the since and to dates, each as yyyyMMdd, joined
                    // with a hyphen.
                    document.Header.StatementNumber = $"{dateSince.ToString(@"yyyyMMdd")}-{dateTo.ToString(@"yyyyMMdd")}";
                    ReadStatementOperations(document, ref res);

                    // The closing date is the <to> attribute. The closing balance, its sign and
                    // its currency come from the first listed operation's ending balance.
                    document.Footer.CloseBalance.Date = ParseFieldWithErrors(ParseDate, pkoXml.Search.Date.To, "'Data salda końcowego' <to>");
                    if (pkoXml.Operations.OperationList.Count > 0)
                    {
                        decimal endingBalance = ParseFieldWithErrors(ParseDecimal, pkoXml.Operations.OperationList.First().EndingBalance.Value, "'Saldo końcowe ostatniej operacji' <ending-balance>");
                        document.Footer.CloseBalance.Balance = endingBalance;
                        document.Footer.CloseBalance.BalanceSignType = (endingBalance >= 0 ? @"C" : @"D");
                        document.Footer.CloseBalance.CurrencyType = RemoveQuotationSimple(pkoXml.Operations.OperationList.First().EndingBalance.Curr.RemoveWhitespace());
                    }
                }
                else
                    res.Add(new BankTransferException("Błąd parsowania pliku: '{0}'", Filename));
            }
            catch (Exception e)
            {
                // Any exception ends the read, including a field failure wrapped by
                // ParseFieldWithErrors, and becomes an error naming the file.
                res.Add(new BankTransferException("Błąd parsowania pliku: '{0}': {1}", Filename, e.Message));
            }
            // Cleared on every path, so a later read cannot see this file's data.
            pkoXml = null;

            return res;
        }
        /// <summary>
        /// reads intraday document from file in format. Not implemented yet
        /// </summary>
        /// <param name="document">read document</param>
        /// <returns></returns>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            // Intraday reading is not supported: the method returns an empty result and a null
            // document.
            CResult res = new CResult("Odczyt dokuemntu IntraDay z pliku XML");
            document = null;

            return res;
        }
        #endregion IBankStatementFileFormat

        /// <summary>
        /// Runs the parser and rethrows any failure as a BankTransferException that names the field
        /// and gives the raw text. ReadStatementDocument turns it into the read's error.
        /// </summary>
        protected T ParseFieldWithErrors<T>(Func<string, T> parseFunc, string fieldString, string fieldName = @"")
        {
            try
            {
                return parseFunc(fieldString);
            }
            catch (Exception x)
            {
                throw new BankTransferException("Błąd parsowania pola {0}: '{1}' : {2}", fieldName, fieldString, x.Message);
            }
        }
        #region Classes
        /// <summary>
        /// Serialization model of the &lt;account-history&gt; root. Each property maps onto the XML
        /// element or attribute named in its attribute.
        /// </summary>
        [XmlRoot(@"account-history")]
        public class PkoXml
        {
            [XmlElement(@"search")]
            public virtual Search Search { get; set; }

            [XmlElement(@"operations")]
            public Operations Operations { get; set; }

            /// <summary>
            /// Search and Operations are created up front, so a file without &lt;operations&gt;
            /// yields an empty OperationList rather than a null one.
            /// </summary>
            public PkoXml()
            {
                Search = new Search();
                Operations = new Operations();
            }
        }

        public class Search
        {
            [XmlElement(@"account")]
            public virtual string Account { get; set; }
            [XmlElement(@"date")]
            public virtual OperationDate Date { get; set; }
            [XmlElement(@"filtering")]
            public virtual string Filtering { get; set; }
        }

        public class Operations
        {
            /// <summary>
            /// Repeated &lt;operation&gt; elements are collected straight into this list in file
            /// order.
            /// </summary>
            [XmlElement(@"operation")]
            public List<Operation> OperationList { get; set; }

            public Operations()
            {
                OperationList = new List<Operation>();
            }
        }

        public class Operation
        {
            [XmlElement(@"exec-date")]
            public virtual string ExecDate { get; set; }
            [XmlElement(@"order-date")]
            public virtual string OrderDate { get; set; }
            [XmlElement(@"type")]
            public virtual string Type { get; set; }
            [XmlElement(@"description")]
            public virtual string Description { get; set; }
            [XmlElement(@"amount")]
            public virtual Amount Amount { get; set; }
            [XmlElement(@"ending-balance")]
            public virtual EndingBalance EndingBalance { get; set; }

            public Operation()
            {
                Amount = new Amount();
            }
        }

        /// <summary>
        /// The amount text and the curr attribute stay strings here and are parsed later, with the
        /// dot separator, by the import.
        /// </summary>
        public class Amount
        {
            [XmlAttribute(@"curr")]
            public virtual string Curr { get; set; }
            [XmlText]
            public virtual string Value { get; set; }
        }

        public class EndingBalance
        {
            [XmlAttribute(@"curr")]
            public virtual string Curr { get; set; }
            [XmlText]
            public virtual string Value { get; set; }
        }

        public class OperationDate
        {
            [XmlAttribute(@"since")]
            public virtual string Since { get; set; }
            [XmlAttribute(@"to")]
            public virtual string To { get; set; }
        }
        #endregion
    }
}
