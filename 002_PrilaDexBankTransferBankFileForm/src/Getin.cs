/*
 * Reads Getin bank statements in XML. It detects a statement by a wyciag tag near the start of the
 * stream. It then uses the inherited ReadFullNode to cut that element out of the ISO-8859-2 text,
 * deserializes it with XmlSerializer and maps it onto a BankStatementDocument with its operations.
 * StreamToRead must be set before CanReadStatement or either Read method is called, because all of
 * them go through the shared source reader. Statement amounts are written with a comma as the
 * decimal separator and spaces between thousands. An intraday path maps an operacje element onto a
 * BankIntraDayDocument, yet CanReadIntraDay reports false.
 */
using PrilaDex.BankTransfer.Service;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Format plugin with a fixed GUID identity. The buffered reader, the element extraction and
    /// the disposal come from ReceiveStatementBaseXML.
    /// </summary>
    public class Import_XML_Getin : ReceiveStatementBaseXML, IBankStatementFileFormat
    {
        #region Bank Format description

        public virtual string FormatName
        {
            get
            {
                return string.Format("Getin - XML");
            }
        }

        public virtual string BankName
        {
            get
            {
                return string.Format("Getin Noble Bank SA");
            }
        }

        public override string[] BankSystemComplements
        {
            get
            {
                // Returns one empty complement rather than an empty array.
                return new string[] { string.Empty };
            }
        }
        public override Encoding SourceEncoding
        {
            get
            {
                // Always ISO-8859-2. The setter discards any assignment, so the reader built in
                // StreamToRead always decodes with this encoding.
                return Encoding.GetEncoding("iso-8859-2");
            }
            set
            {
                // Intentionally empty - enforcing default source encoding instead of inherited
            }
        }

        /// <summary>
        /// Fixed identity of this format. Id wraps it in a new CIdentifier on every read and
        /// ignores assignments, so the identifier cannot change.
        /// </summary>
        private Guid formatGuid = new Guid("{110F76DB-07BE-4D76-BA9B-14A43C0078B9}");

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
                // Intentionally empty - enforcing of id changes is not allowed
            }
            
        }
        #endregion

        #region SourceStream

        public override Stream StreamToRead
        {
            set
            {
                // A new stream replaces the shared reader with one that decodes through
                // SourceEncoding. Null clears the reader, after which CanRead is false and
                // CanReadStatement would fail on the missing reader.
                if (value != null)
                {
                    source = new BufferedTextReader(value, SourceEncoding);
                }
                else
                {
                    source = null;
                }
            }
        }

        #endregion

        #region Methods

        public override bool CanReadStatement()
        {
            // Only the first 500 characters are examined, lowercased so the tag matches in any
            // case. Requiring a space or '>' after the name stops longer tag names that begin with
            // wyciag from matching.
            return Regex.Match(source.Peek(500).ToLower(), @"<wyciag[ >]").Success;
        }

        public override bool CanReadIntraDay()
        {
            return false;
        }

        /// <summary>
        /// Cuts the first operacje element out of the stream, deserializes it as IntraDayXmlGetin
        /// and maps it. Any exception is added to the result instead of being thrown. That includes
        /// the one XmlSerializer raises on the empty string ReadFullNode returns when it finds no
        /// element.
        /// </summary>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            CResult result = new CResult("ReadIntraDayDocument");
            document = null;
            string sXMLKeyPhrase = "operacje";

            try
            {
                string incomeXMLString;
                ReadFullNode(sXMLKeyPhrase, out incomeXMLString);

                var serializer = new XmlSerializer(typeof(IntraDayXmlGetin));
                IntraDayXmlGetin incomeXml = (IntraDayXmlGetin)serializer.Deserialize(new StringReader(incomeXMLString));
                TranslateIntraDayXMLData(incomeXml, out document);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;

        }

        /// <summary>
        /// Same flow for the wyciag element. document stays null if extraction or deserialization
        /// fails. Because the out variable is passed straight into TranslateStatementXMLData, a
        /// failure during mapping leaves it holding a partly filled document.
        /// </summary>
        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult result = new CResult("ReadStatementDocument");
            document = null;
            string sXMLKeyPhrase = "wyciag";

            try
            {
                string incomeXMLString;
                ReadFullNode(sXMLKeyPhrase, out incomeXMLString);

                var serializer = new XmlSerializer(typeof(StatementXMLGetin));
                StatementXMLGetin incomeXml = (StatementXMLGetin)serializer.Deserialize(new StringReader(incomeXMLString));
                TranslateStatementXMLData(incomeXml, out document);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            return result;
        }

        /// <summary>
        /// Maps the header, then the operations, then the footer. StatementDate is expected as
        /// "yyyy-MM-dd - yyyy-MM-dd" or as a single yyyy-MM-dd.
        /// </summary>
        private void TranslateStatementXMLData(StatementXMLGetin statementXml, out BankStatementDocument statementDocument)
        {
            statementDocument = new BankStatementDocument();

            //data rozpoczecia i zakonczenia wyciagu
            string regexStartDate = @"(?<StartDate>\d{4}-\d{2}-\d{2}\s*)";
            // The start pattern takes the first date together with any whitespace after it. The
            // end pattern needs a second date after a hyphen, so a single-date value yields only a
            // start date.
            string regexEndDate = @"\d{4}-\d{2}-\d{2}\s+-\s+(?<EndDate>\d{4}-\d{2}-\d{2})";
            Match mStartDate = Regex.Match(statementXml.StatementDate, regexStartDate);
            Match mEndDate = Regex.Match(statementXml.StatementDate, regexEndDate);

            string startDate = null;
            string endDate = null;
            if (mStartDate.Success)
            {
                startDate = mStartDate.Groups["StartDate"].Value;
            }
            if (mEndDate.Success)
            {
                endDate = mEndDate.Groups["EndDate"].Value;
            }

            //Header
            if (!string.IsNullOrEmpty(startDate)) //+Footer.CloseBalance
            {
                // DateTime.Parse uses the current culture and throws on an unparsable start date.
                // The close date copies the open date so that a single-date statement still has
                // one.
                statementDocument.Header.OpenBalance.Date = DateTime.Parse(startDate);
                statementDocument.Footer.CloseBalance.Date = statementDocument.Header.OpenBalance.Date; //jesli nie ma drugiej daty
            }
            DateTime dtEndDate;
            // A present and parsable end date overrides the copied close date.
            if (!string.IsNullOrEmpty(endDate) && DateTime.TryParse(endDate, out dtEndDate)) //+Footer.CloseBalance
            {
                statementDocument.Footer.CloseBalance.Date = dtEndDate;
            }

            // The two captured strings are joined. For a range the start capture keeps the space
            // before the hyphen, giving "start end". With a single date the number is just the
            // start date, since concatenating null adds nothing.
            statementDocument.Header.StatementNumber = startDate + endDate;
            // Decoration is stripped from the trimmed account number. The loop below copies the
            // same value into every operation's ClientAccount.
            statementDocument.Header.AccountNumber = FBankingInfos.UndecorateAccountNo(statementXml.StatementAccountNo.Trim());

            // NumberStyles.Any, with a comma decimal separator and a space group separator, reads
            // for example "1 234,56" as 1234.56. The sign is kept separately in BalanceSignType.
            statementDocument.Header.OpenBalance.Balance = Decimal.Parse(statementXml.OpenBallance.Amount, NumberStyles.Any,
                                                                            new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " });
            statementDocument.Header.OpenBalance.BalanceSignType = statementXml.OpenBallance.Sign;
            statementDocument.Header.OpenBalance.CurrencyType = statementXml.Currency;

            //Operations
            int dayOrder = 1;
            // Operations keep their XML order and get DayOrder 1, 2, 3 and so on.
            foreach (StatementOperationXMLGetin xmlOperation in statementXml.Operations)
            {
                BankOperationDocument operationDocument;
                TranslateStatementOperationXMLData(xmlOperation, out operationDocument);
                operationDocument.DayOrder = dayOrder;
                operationDocument.ClientAccount = statementDocument.Header.AccountNumber;
                statementDocument.AddOperation(operationDocument);
                dayOrder++;
            }

            //Footer
            statementDocument.Footer.CloseBalance.Balance = Decimal.Parse(statementXml.CloseBallance.Amount, NumberStyles.Any,
                                                                           new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " });
            statementDocument.Footer.CloseBalance.BalanceSignType = statementXml.CloseBallance.Sign;
            statementDocument.Footer.CloseBalance.CurrencyType = statementXml.Currency;
        }

        /// <summary>
        /// Virtual, so a derived format can change how a single statement line is mapped.
        /// </summary>
        protected virtual void TranslateStatementOperationXMLData(StatementOperationXMLGetin xmlOperation, out BankOperationDocument operationDocument)
        {
            operationDocument = new BankOperationDocument();

            operationDocument.CurrencyDate = xmlOperation.CurrencyDate;
            // An empty accounting date falls back to the currency date.
            operationDocument.AccountingDate = String.IsNullOrEmpty(xmlOperation.AccountingDate)
                                                   ? xmlOperation.CurrencyDate
                                                   : DateTime.Parse(xmlOperation.AccountingDate);

            // The bank's amount text is parsed in the comma format, then written back as a string
            // in the current culture before ParseAmount combines it with the sign. For "1 234,56",
            // ParseAmount receives the current culture's rendering of 1234.56.
            var amountString = (Decimal.Parse(xmlOperation.Amount, NumberStyles.Any,
                     new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " })).ToString();
            operationDocument.Amount = ParseAmount(xmlOperation.Sign, amountString);
            // A missing contractor account becomes an empty string first, so Trim is never called
            // on null.
            operationDocument.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
            operationDocument.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
            operationDocument.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
            operationDocument.TransactionReference = xmlOperation.TransactionReference;
            operationDocument.OperationCodeName = xmlOperation.OperationCodeName;

            // Only C, D, RD and RC are mapped. Any other sign leaves OperationSign unassigned
            // here.
            if (xmlOperation.Sign == "C") //+ Credit
                operationDocument.OperationSign = BankOperationType.C;
            else if (xmlOperation.Sign == "D") //- Debit
                operationDocument.OperationSign = BankOperationType.D;
            else if (xmlOperation.Sign == "RD") //- jakaś Reversed Debit
                operationDocument.OperationSign = BankOperationType.RD;
            else if (xmlOperation.Sign == "RC") //+ jakiś Reversed Credit
                operationDocument.OperationSign = BankOperationType.RC;

            operationDocument.Title = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;
        }

        /// <summary>
        /// Unlike the statement path, the amount is stored as parsed and does not go through
        /// ParseAmount. The sign sets only OperationSign, and W also counts as a debit.
        /// </summary>
        protected virtual void TranslateIntraDayXMLData(IntraDayXmlGetin intradayXml, out BankIntraDayDocument intraDayDocument)
        {
            intraDayDocument = new BankIntraDayDocument();
            BankOperationDocument operationDocument = null;
            int iDayOrder = 0;

            foreach (IntraDayOperationXmlGetin xmlOperation in intradayXml.Operations)
            {
                iDayOrder++;
                operationDocument = new BankOperationDocument();
                // Both dates take the currency date; no accounting date is read from the intraday
                // XML.
                operationDocument.AccountingDate = operationDocument.CurrencyDate = xmlOperation.CurrencyDate;
                operationDocument.AccountingDate = xmlOperation.CurrencyDate;
                operationDocument.Amount = Decimal.Parse(xmlOperation.Amount, NumberStyles.Any,
                    new NumberFormatInfo() { NumberDecimalSeparator = "," });
                operationDocument.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
                operationDocument.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
                operationDocument.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
                operationDocument.TransactionReference = xmlOperation.TransactionReference;
                operationDocument.OperationCodeName = xmlOperation.OperationCodeName;

                if (xmlOperation.Sign == "C") //+ Credit
                    operationDocument.OperationSign = BankOperationType.C;
                else if (xmlOperation.Sign == "D" || xmlOperation.Sign == "W") //- Debit
                    operationDocument.OperationSign = BankOperationType.D;
                else if (xmlOperation.Sign == "RD") //- jakaś Reversed Debit
                    operationDocument.OperationSign = BankOperationType.RD;
                else if (xmlOperation.Sign == "RC") //+ jakiś Reversed Credit
                    operationDocument.OperationSign = BankOperationType.RC;

                operationDocument.Title = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;
                // iDayOrder is the 1-based position in the list. The XML value is kept only when
                // it is nonzero and not below that position. For the third operation, 0 or 2 gives
                // 3, while 5 stays 5.
                operationDocument.DayOrder = (xmlOperation.DayOrder == 0 || xmlOperation.DayOrder < iDayOrder) ? iDayOrder : xmlOperation.DayOrder;
                intraDayDocument.BankOperations.Add(operationDocument);
            }
        }

        #endregion
    }
}
