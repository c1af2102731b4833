/*
 * Reads Deutsche Bank XML data in ISO-8859-2: full statements under a wyciag element and intraday
 * operations under an operacje element. The Can... checks look at the first 500 characters peeked
 * from source to decide which kind is present. The Read... methods pull the whole element with
 * ReadFullNode, deserialize it with XmlSerializer into StatementXml or IntraDayXml, and translate
 * it into BankStatementDocument or BankIntraDayDocument. For statement operations, the contractor
 * name and title are parsed out of the joined title rows by pattern matching. Intraday operations
 * keep the raw title.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using Symfonia.Common.Subjects.BankingInfos;
using System.Xml.Serialization;
using System.IO;

using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsRepository.BO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.DeutscheBank
{
    public class Import_Xml : ReceiveStatementBaseXML, IBankStatementFileFormat
    {
        protected const string formatName = "Deutsche Bank - XML";

        public virtual string FormatName
        {
            get { return String.Join(" ", new String[] { formatName, "(Beta)" }); }
        }

        public string BankName
        {
            get { return "Deutsche Bank Polska SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " (Beta)" }; }
        }

        /// <summary>
        /// Fixed identifier of this import format, wrapped in a new CIdentifier on every read of
        /// Id.
        /// </summary>
        private readonly Guid formatGuid = new Guid("{7380A4EB-7257-4909-AB2F-F3078DB887B6}");

        public virtual IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        /// <summary>
        /// Lower-cases the text first, then needs "&lt;wyciag" followed by a space or "&gt;".
        /// "&lt;WYCIAG&gt;" and "&lt;wyciag id=...&gt;" match, "&lt;wyciagi&gt;" does not, and a
        /// tag beyond character 500 is missed.
        /// </summary>
        public override bool CanReadStatement()
        {
            return Regex.Match(source.Peek(500).ToLower(), @"<wyciag[ >]").Success;
        }

        /// <summary>
        /// Needs the exact text "&lt;operacje&gt;" in any letter case. A tag carrying attributes
        /// does not match.
        /// </summary>
        public override bool CanReadIntraDay()
        {
            return source.Peek(500).ToLower().Contains("<operacje>");
        }

        /// <summary>
        /// Always ISO-8859-2. Assignments are ignored.
        /// </summary>
        public override Encoding SourceEncoding
        {
            get { return System.Text.Encoding.GetEncoding("iso-8859-2"); }
            set { }
        }

        /// <summary>
        /// Exceptions from reading, deserializing or translating are stored in the result. The
        /// translator assigns the out document before filling it, so a failure during translation
        /// can leave a partly filled document instead of null.
        /// </summary>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            CResult result = new CResult("ReadIntraDayDocument"); document = null;
            string nodeName = "operacje";
            try
            {
                string xmlFindText;

                base.ReadFullNode(nodeName, out xmlFindText);
                XmlSerializer serializer = new XmlSerializer(typeof(IntraDayXml));

                IntraDayXml intraDayXml = (IntraDayXml)serializer.Deserialize(new StringReader(xmlFindText));
                TranslateIntraDayXMLData(intraDayXml, out document);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;

        }

        /// <summary>
        /// Same flow as the intraday reader, applied to the wyciag element, with a new
        /// XmlSerializer built on each call.
        /// </summary>
        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult result = new CResult("ReadStatementDocument"); document = null;
            string nodeName = "wyciag";
            try
            {
                string xmlFindText;

                base.ReadFullNode(nodeName, out xmlFindText);
                XmlSerializer serializer = new XmlSerializer(typeof(StatementXml));

                StatementXml statementXml = (StatementXml)serializer.Deserialize(new StringReader(xmlFindText));
                TranslateStatementXMLData(statementXml, out document);
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }

            return result;
        }

        private void TranslateStatementXMLData(StatementXml statementXml, out BankStatementDocument statementDocument)
        {
            statementDocument = new BankStatementDocument();

            // StatementDate takes the form "YYYY-MM-DD - YYYY-MM-DD" or holds a single date. The
            // first pattern captures the first date plus any trailing spaces. The second finds an
            // end date only in the range form with " - ".
            string regxStartDate = "(?<StartDate>\\d{4}-\\d{2}-\\d{2}\\s*)";
            string regxEndDate = "\\d{4}-\\d{2}-\\d{2}\\s+-\\s+(?<EndDate>\\d{4}-\\d{2}-\\d{2})";
            Match startDate = Regex.Match(statementXml.StatementDate, regxStartDate);
            Match endDate = Regex.Match(statementXml.StatementDate, regxEndDate);
            string strStartDate = null, strEndDate = null;

            if (startDate.Success)
            {
                strStartDate = startDate.Groups["StartDate"].Value;
            }

            if (endDate.Success)
            {
                strEndDate = endDate.Groups["EndDate"].Value;
            }

            // With a single date, the closing date is the opening date. DateTime.Parse throws on
            // an unreadable start date, whereas the end date is used only when TryParse succeeds.
            if (!String.IsNullOrEmpty(strStartDate))
            {
                statementDocument.Header.OpenBalance.Date = DateTime.Parse(strStartDate);
                statementDocument.Footer.CloseBalance.Date = statementDocument.Header.OpenBalance.Date;
            }

            DateTime dt;
            if (!String.IsNullOrEmpty(strEndDate) && DateTime.TryParse(strEndDate, out dt))
            {
                statementDocument.Footer.CloseBalance.Date = dt;
            }

            // The statement number is the two date texts joined, with the start part keeping its
            // trailing spaces. It is empty when neither pattern matched.
            statementDocument.Header.StatementNumber = strStartDate + strEndDate;
            statementDocument.Header.AccountNumber = FBankingInfos.UndecorateAccountNo(statementXml.StatementAccountNo.Trim());
            statementDocument.Header.OpenBalance.Balance = statementXml.OpenBallance.Amount;
            statementDocument.Header.OpenBalance.BalanceSignType = statementXml.OpenBallance.Sign;
            statementDocument.Header.OpenBalance.CurrencyType = statementXml.Currency;

            // Operations are numbered 1, 2, 3 in file order, and each one gets the header account
            // as ClientAccount.
            int dayOrder = 1;

            foreach (StatementOperationXml xmlOperation in statementXml.Operations)
            {
                BankOperationDocument operationDocument;
                TranslateStatementOperationXMLData(xmlOperation, out operationDocument);
                operationDocument.DayOrder = dayOrder; operationDocument.ClientAccount = statementDocument.Header.AccountNumber;
                statementDocument.AddOperation(operationDocument);
                dayOrder++;
            }

            statementDocument.Footer.CloseBalance.Balance = statementXml.CloseBallance.Amount;
            statementDocument.Footer.CloseBalance.BalanceSignType = statementXml.CloseBallance.Sign;
            statementDocument.Footer.CloseBalance.CurrencyType = statementXml.Currency;
        }

        /// <summary>
        /// Maps one statement operation. The currency date also serves as the accounting date, and
        /// the amount is signed through ParseAmount using the operation's sign code.
        /// </summary>
        protected virtual void TranslateStatementOperationXMLData(StatementOperationXml xmlOperation, out BankOperationDocument operationDocument)
        {
            operationDocument = new BankOperationDocument();

            operationDocument.AccountingDate = operationDocument.CurrencyDate = xmlOperation.CurrencyDate;
            operationDocument.Amount = ReceiveStatementsFileFormatBase.ParseAmount(xmlOperation.Sign, xmlOperation.Amount.ToString());
            operationDocument.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
            // The name and address parts are joined with no separator in between.
            operationDocument.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
            operationDocument.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
            operationDocument.TransactionReference = xmlOperation.TransactionReference;
            operationDocument.OperationCodeName = xmlOperation.OperationCodeName;

            // Any other sign code leaves OperationSign at its default value.
            if (xmlOperation.Sign == "C")
                operationDocument.OperationSign = BankOperationType.C;
            else if (xmlOperation.Sign == "D")
                operationDocument.OperationSign = BankOperationType.D;
            else if (xmlOperation.Sign == "RD")
                operationDocument.OperationSign = BankOperationType.RD;
            else if (xmlOperation.Sign == "RC")
                operationDocument.OperationSign = BankOperationType.RC;

            string reallyTitle = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;

            // nadawca = Kontrahent operacji, jesli wpodl
            // adresat = Kontrahent operacji, jesli wych

            System.Text.RegularExpressions.Match nadawca;

            // Three patterns are tried in order: sender (Nadawca), recipient (Adresat, allowing a
            // "Kwota" amount part), then recipient followed by NIP. Each needs some text and a ";"
            // before the keyword. For example, "X; Nadawca 12345 Some Name Treść Invoice 7" gives
            // the name "Some Name " and the title "Invoice 7". The parsed name is used only when
            // the name fields were empty, and the first match returns.
            nadawca = Regex.Match(reallyTitle, @".+;(?:\s*Data waluty \d{4}\.\d{2}\.\d{2};)?\s*Nadawca\s*(\d+)\s+(.+)\s*Treść\s*(.+)");

            if (nadawca.Success)
            {
                operationDocument.ContractorName = string.IsNullOrEmpty(operationDocument.ContractorName) ? nadawca.Groups[2].Value : operationDocument.ContractorName;
                operationDocument.Title = nadawca.Groups[3].Value;

                return;
            }

            System.Text.RegularExpressions.Match adresat;

            adresat = Regex.Match(reallyTitle, @".+;(?:\s*Data waluty \d{4}\.\d{2}\.\d{2};)?(?:\s*Kwota\s*[,\.\d]+\s*\w+)?\s*Adresat\s*(\d+)\s+(.+)\s*Treść\s*(.+)");

            if (adresat.Success)
            {
                operationDocument.ContractorName = string.IsNullOrEmpty(operationDocument.ContractorName) ? adresat.Groups[2].Value : operationDocument.ContractorName;
                operationDocument.Title = adresat.Groups[3].Value;

                return;
            }

            System.Text.RegularExpressions.Match adresatZUS;
            // Here the title becomes the text from the last "NIP " onward. The name part keeps its
            // leading space.
            adresatZUS = Regex.Match(reallyTitle, @".+;(?:\s*Data waluty \d{4}\.\d{2}\.\d{2};)?\s*Adresat\s*(\d+)(.*)(NIP .+)");

            if (adresatZUS.Success)
            {
                operationDocument.ContractorName = string.IsNullOrEmpty(operationDocument.ContractorName) ? adresatZUS.Groups[2].Value : operationDocument.ContractorName;
                operationDocument.Title = adresatZUS.Groups[3].Value;

                return;
            }

            // With no pattern matched, the title is the four rows joined as they are.
            operationDocument.Title = reallyTitle;
        }

        /// <summary>
        /// Unlike statement operations, the amount is copied as delivered, with no ParseAmount.
        /// Sign "W" also maps to D, the title is not parsed, and DayOrder comes from the XML rather
        /// than a counter.
        /// </summary>
        protected virtual void TranslateIntraDayXMLData(IntraDayXml intradayXml, out BankIntraDayDocument intraDayDocument)
        {
            intraDayDocument = new BankIntraDayDocument();

            BankOperationDocument operationDocument = null;

            foreach (IntraDayOperationXml xmlOperation in intradayXml.Operations)
            {
                operationDocument = new BankOperationDocument();

                operationDocument.AccountingDate = operationDocument.CurrencyDate = xmlOperation.CurrencyDate;
                operationDocument.AccountingDate = xmlOperation.CurrencyDate;
                operationDocument.Amount = xmlOperation.Amount;
                operationDocument.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
                operationDocument.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
                operationDocument.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
                operationDocument.TransactionReference = xmlOperation.TransactionReference;
                operationDocument.OperationCodeName = xmlOperation.OperationCodeName;

                if (xmlOperation.Sign == "C")
                    operationDocument.OperationSign = BankOperationType.C;
                else if (xmlOperation.Sign == "D" || xmlOperation.Sign == "W")
                    operationDocument.OperationSign = BankOperationType.D;
                else if (xmlOperation.Sign == "RD")
                    operationDocument.OperationSign = BankOperationType.RD;
                else if (xmlOperation.Sign == "RC")
                    operationDocument.OperationSign = BankOperationType.RC;

                operationDocument.Title = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;
                operationDocument.DayOrder = xmlOperation.DayOrder;
                intraDayDocument.BankOperations.Add(operationDocument);
            }
        }
    }
}
