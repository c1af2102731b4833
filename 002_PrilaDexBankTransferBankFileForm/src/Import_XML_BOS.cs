/*
 * Reads Bank Ochrony Środowiska statements and intraday reports from XML. The XmlSerializer
 * classes mirror the file's elements and attributes, keeping amounts as text and parsing them on
 * demand with a comma as the decimal separator. Import_XML_BOS detects a statement by looking for
 * a WYCIAG tag and extracts the whole node with ReadFullNode. It then deserializes the node and
 * translates it into a BankStatementDocument or BankIntraDayDocument, filling in dates, balances,
 * signs and operations. Reading failures are collected into the returned result rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrilaDex.BankTransfer.Service;
using System.Xml.Serialization;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using System.Text.RegularExpressions;
using System.IO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Root type for a WYCIAGI element, holding the period attributes and one StatementXMLBOS per
    /// WYCIAG child.
    /// </summary>
    [XmlRoot("WYCIAGI")]
    public class StatementsXMLBOS
    {
        [XmlAttribute("data_od")]
        public DateTime StartDateStatements;
        [XmlAttribute("data_do")]
        public DateTime EndDateStatements;
        [XmlAttribute("rachunek")]
        public string Account;
        [XmlAttribute("opis")]
        public string Description;
        [XmlAttribute("waluta")]
        public string Currency;
        [XmlAttribute("nazwa")]
        public string ClientName;

        [XmlElement("WYCIAG")]
        public List<StatementXMLBOS> Statements;
    }

    /// <summary>
    /// One statement; its data attribute carries the date or date range that
    /// TranslateStatementXMLData parses into the balance dates and the statement number.
    /// </summary>
    [XmlRoot("WYCIAG")]
    public class StatementXMLBOS
    {
        [XmlAttribute("data")]
        public string StatementDate;
        [XmlAttribute("rachunek")]
        public string StatementAccountNo;
        [XmlAttribute("opis")]
        public string Description;
        [XmlAttribute("waluta")]
        public string Currency;
        [XmlAttribute("nazwa")]
        public string ClientName;

        [XmlElement("SALDO_OTWARCIA")]
        public BallanceXMLBOS OpenBallance;
        [XmlElement("OPERACJA")]
        public List<StatementOperationXMLBOS> Operations;
        [XmlElement("SALDO_ZAMKNIECIA")]
        public BallanceXMLBOS CloseBallance;
    }

    /// <summary>
    /// Opening or closing balance: STRONA holds the side and KWOTA the amount as written in the
    /// file.
    /// </summary>
    [Serializable]
    public class BallanceXMLBOS
    {
        private string amountString;

        [XmlElement("STRONA")]
        public string Sign;

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get
            {
                return this.amountString;
            }
            set
            {
                this.amountString = value;
            }
        }

        [XmlIgnore]
        public decimal Amount
        {
            // Parses with a comma as the decimal separator and a space as the group separator, so
            // '1 234,56' gives 1234.56; NumberStyles.Any also accepts a sign. Null or malformed
            // text throws here, and ReadStatementDocument catches it.
            get
            {
                return decimal.Parse(this.amountString, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " });
            }
        }
    }

    /// <summary>
    /// One statement operation; the contractor name and address are split over NAZWA1 to NAZWA4 and
    /// the title over TRESC1 to TRESC4.
    /// </summary>
    public class StatementOperationXMLBOS
    {
        [XmlElement("POZYCJA")]
        public string TransactionReference;
        [XmlElement("DATA_WALUTY")]
        public DateTime CurrencyDate;
        [XmlElement("OPIS")]
        public string OperationCodeName;
        [XmlElement("BANK")]
        public string BankNumber;
        [XmlElement("RACHUNEK")]
        public string ContractorAccount;
        private string amountString;

        [XmlElement("STRONA")]
        public string Sign;

        [XmlElement("WALUTA")]
        public string Currency;

        [XmlElement("NAZWA1")]
        public string ContractorName1;
        [XmlElement("NAZWA2")]
        public string ContractorName2;
        [XmlElement("NAZWA3")]
        public string ContractorName3;
        [XmlElement("NAZWA4")]
        public string ContractorName4;

        [XmlElement("TRESC1")]
        public string Title1;
        [XmlElement("TRESC2")]
        public string Title2;
        [XmlElement("TRESC3")]
        public string Title3;
        [XmlElement("TRESC4")]
        public string Title4;

        [XmlElement("KOD_OPERACJI")]
        public string Code;

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get
            {
                return this.amountString;
            }
            set
            {
                // Spaces are removed on assignment, so '1 234,56' is stored as '1234,56' before
                // Amount parses it.
                this.amountString = value.Replace(" ", "");
            }
        }

        [XmlIgnore]
        public decimal Amount
        {
            get
            {
                return decimal.Parse(this.amountString, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " });
            }
        }
    }

    /// <summary>
    /// Root of an intraday report: a flat list of OPERACJA elements without balances.
    /// </summary>
    [XmlRoot("OPERACJE")]
    public class IntraDayXmlBOS
    {
        [XmlElement("OPERACJA")]
        public List<IntraDayOperationXmlBOS> Operations;
    }

    public class IntraDayOperationXmlBOS
    {
        /// <summary>
        /// Taken from the num attribute and copied to the operation's DayOrder; a non-integer value
        /// makes deserialization fail.
        /// </summary>
        [XmlAttribute("num")]
        public int DayOrder;
        [XmlElement("ID_TRANSAKCJI")]
        public string TransactionReference;
        [XmlElement("ORD")]
        public string Ord;
        [XmlElement("DATA_WALUTY")]
        public DateTime CurrencyDate;
        [XmlElement("TRESC_D")]
        public string OperationCodeName;
        [XmlElement("TRESC_1")]
        public string Title1;
        [XmlElement("TRESC_2")]
        public string Title2;
        [XmlElement("TRESC_3")]
        public string Title3;
        [XmlElement("TRESC_4")]
        public string Title4;
        private string amountString;

        [XmlElement("WALUTA")]
        public string Currency;

        [XmlElement("NAZWA1")]
        public string ContractorName1;
        [XmlElement("NAZWA2")]
        public string ContractorName2;
        [XmlElement("NAZWA3")]
        public string ContractorName3;
        [XmlElement("NAZWA4")]
        public string ContractorName4;

        [XmlElement("STRONA")]
        public string Sign;
        [XmlElement("RACHUNEK")]
        public string ContractorAccount;
        [XmlElement("BANK")]
        public string BankNumber;

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get
            {
                return this.amountString;
            }
            set
            {
                this.amountString = value;
            }
        }

        [XmlIgnore]
        public decimal Amount
        {
            get
            {
                return decimal.Parse(this.amountString, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = " " });
            }
        }
    }
	
	public class Import_XML_BOS : ReceiveStatementBaseXML, IBankStatementFileFormat
	{
	    private Guid formatGuid = new Guid("{9F1F3A3D-1139-4381-83F7-7C5659E5FE44}");


        public virtual string FormatName
        {
            get { return "BOŚ - XML"; }
        }

        public virtual string BankName
        {
            get
            {
                return "Bank Ochrony Środowiska SA";
            }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { string.Empty }; }
        }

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

		public override bool CanReadStatement()
		{
			// Only the first 500 characters are inspected, lower-cased. The regex needs a space or
			// '>' after '<wyciag', so the root '<wyciagi>' alone does not match and a WYCIAG
			// element must begin within that range.
			string peek = this.source.Peek(500).ToLower();
			return Regex.Match(peek, "<wyciag[ >]").Success;
		}

		public override bool CanReadIntraDay()
		{
			// This format never claims intraday data.
			return false;
		}

        public override Encoding SourceEncoding
        {
            get
            {
                // Input is always decoded as ISO-8859-2; assignments to SourceEncoding are
                // ignored.
                return Encoding.GetEncoding("iso-8859-2");
            }
            set
            {

            }
        }

		public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
		{
			// Any exception from extraction, deserialization or translation is added to the
			// result, leaving document null.
			CResult result = new CResult("ReadIntraDayDocument");
			document = null;
			string xmlRootNodeName = "operacje";
			try
			{
				string statementXml;
				// The extracted text must deserialize with an OPERACJE root; any other root makes
				// Deserialize throw, and the exception lands in the result.
				this.ReadFullNode(xmlRootNodeName, out statementXml);
				XmlSerializer serializer = new XmlSerializer(typeof(IntraDayXmlBOS));
			    IntraDayXmlBOS statement = (IntraDayXmlBOS)serializer.Deserialize(new StringReader(statementXml));
				this.TranslateIntraDayXMLData(statement, out document);
			}
			catch (Exception ex)
			{
				result.Add(ex);
			}
			return result;
		}

		public override IResult ReadStatementDocument(out BankStatementDocument document)
		{
			CResult result = new CResult("ReadStatementDocument");
			document = null;
			string xmlRootNodeName = "wyciag";
			try
			{
				string statementXml;
				// Extracts a single WYCIAG element, not the WYCIAGI wrapper, so it is deserialized
				// as StatementXMLBOS.
				this.ReadFullNode(xmlRootNodeName, out statementXml);
                XmlSerializer serializer = new XmlSerializer(typeof(StatementXMLBOS));
				StatementXMLBOS statement = (StatementXMLBOS)serializer.Deserialize(new StringReader(statementXml));
				this.TranslateStatementXMLData(statement, out document);
			}
			catch (Exception ex)
			{
				result.Add(ex);
			}
			return result;
		}


		private void TranslateStatementXMLData(StatementXMLBOS statementXml, out BankStatementDocument statementDocument)
		{
			statementDocument = new BankStatementDocument();
			// The start pattern captures the first yyyy-MM-dd date together with any whitespace
			// after it; the end pattern needs two dates joined by ' - ' and captures the second.
			string patternStart = @"(?<StartDate>\d{4}-\d{2}-\d{2}\s*)";
			string patternEnd = @"\d{4}-\d{2}-\d{2}\s+-\s+(?<EndDate>\d{4}-\d{2}-\d{2})";
			Match mStart = Regex.Match(statementXml.StatementDate, patternStart);
			Match mEnd = Regex.Match(statementXml.StatementDate, patternEnd);
			string dateStart = null;
			string dateEnd = null;
			if (mStart.Success)
				dateStart = mStart.Groups["StartDate"].Value;
			if (mEnd.Success)
				dateEnd = mEnd.Groups["EndDate"].Value;

			if (!string.IsNullOrEmpty(dateStart))
			{
				statementDocument.Header.OpenBalance.Date = DateTime.Parse(dateStart);
				// The closing date defaults to the opening date, which covers a single-date
				// statement; a parsable end date then replaces it.
				statementDocument.Footer.CloseBalance.Date = statementDocument.Header.OpenBalance.Date;
			}
			DateTime date;
			if (!string.IsNullOrEmpty(dateEnd) && DateTime.TryParse(dateEnd, out date))
			{
				statementDocument.Footer.CloseBalance.Date = date;
			}

			// The number is the two captured strings joined, and a missing part adds nothing.
			// Because the start keeps its trailing whitespace, a range yields the two dates
			// separated by that whitespace.
			statementDocument.Header.StatementNumber = dateStart + dateEnd;
			// Trims the account text and passes it through FBankingInfos.UndecorateAccountNo
			// before storing it; the result is also copied to every operation below.
			statementDocument.Header.AccountNumber = FBankingInfos.UndecorateAccountNo(statementXml.StatementAccountNo.Trim());
			statementDocument.Header.OpenBalance.Balance = statementXml.OpenBallance.Amount;
			statementDocument.Header.OpenBalance.BalanceSignType = statementXml.OpenBallance.Sign;
			statementDocument.Header.OpenBalance.CurrencyType = statementXml.Currency;

			// Operations are numbered from 1 in file order.
			int index = 1;
			foreach (var xmlOperation in statementXml.Operations)
			{
				BankOperationDocument operation;
				this.TranslateStatementOperationXMLData(xmlOperation, out operation);
				operation.DayOrder = index;
				operation.ClientAccount = statementDocument.Header.AccountNumber;
				statementDocument.AddOperation(operation);
				index++;
			}
			// The closing balance uses the statement-level currency, as the opening balance does.
			statementDocument.Footer.CloseBalance.Balance = statementXml.CloseBallance.Amount;
			statementDocument.Footer.CloseBalance.BalanceSignType = statementXml.CloseBallance.Sign;
			statementDocument.Footer.CloseBalance.CurrencyType = statementXml.Currency;
		}

		protected virtual void TranslateStatementOperationXMLData(StatementOperationXMLBOS xmlOperation, out BankOperationDocument operationDocument)
		{
			operationDocument = new BankOperationDocument();
			operationDocument.AccountingDate = operationDocument.CurrencyDate = xmlOperation.CurrencyDate;
			// The parsed decimal is turned back into text in the current culture's format and
			// handed, together with the side, to ParseAmount.
			operationDocument.Amount = ParseAmount(xmlOperation.Sign, xmlOperation.Amount.ToString());
			operationDocument.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
			// Null name or title parts join as empty strings, and the parts are joined with no
			// separator.
			operationDocument.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
			operationDocument.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
            operationDocument.TransactionReference = xmlOperation.TransactionReference;
            operationDocument.OperationCodeName = xmlOperation.OperationCodeName;
            // Only C, D, RD and RC are mapped; any other side leaves OperationSign at its default.
            if (xmlOperation.Sign == "C")
            {
                operationDocument.OperationSign = BankOperationType.C;
            }
            else if (xmlOperation.Sign == "D")
            {
                operationDocument.OperationSign = BankOperationType.D;
            }
            else if (xmlOperation.Sign == "RD")
            {
                operationDocument.OperationSign = BankOperationType.RD;
            }
            else if (xmlOperation.Sign == "RC")
            {
                operationDocument.OperationSign = BankOperationType.RC;
            }
            operationDocument.Title = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;
		}

		protected virtual void TranslateIntraDayXMLData(IntraDayXmlBOS intradayXml, out BankIntraDayDocument intraDayDocument)
		{
			intraDayDocument = new BankIntraDayDocument();
			BankOperationDocument operation = null;
			// Each OPERACJA becomes one operation with the same field mapping as statements. The
			// differences are that the amount is taken as parsed, without ParseAmount, and the
			// side W is also treated as debit.
			foreach (var xmlOperation in intradayXml.Operations)
			{
				operation = new BankOperationDocument();
				operation.AccountingDate = operation.CurrencyDate = xmlOperation.CurrencyDate;
				operation.AccountingDate = xmlOperation.CurrencyDate;
				operation.Amount = xmlOperation.Amount;
				operation.ContractorAccount = FBankingInfos.UndecorateAccountNo((xmlOperation.ContractorAccount ?? string.Empty).Trim());
				operation.ContractorName = xmlOperation.ContractorName1 + xmlOperation.ContractorName2;
				operation.ContractorAddress = xmlOperation.ContractorName3 + xmlOperation.ContractorName4;
				operation.TransactionReference = xmlOperation.TransactionReference;
                operation.OperationCodeName = xmlOperation.OperationCodeName;
                if (xmlOperation.Sign == "C")
                {
                    operation.OperationSign = BankOperationType.C;
                }
                else if (xmlOperation.Sign == "D" || xmlOperation.Sign == "W")
                {
                    operation.OperationSign = BankOperationType.D;
                }
                else if (xmlOperation.Sign == "RD")
                {
                    operation.OperationSign = BankOperationType.RD;
                }
                else if (xmlOperation.Sign == "RC")
                {
                    operation.OperationSign = BankOperationType.RC;
                }
				operation.Title = xmlOperation.Title1 + xmlOperation.Title2 + xmlOperation.Title3 + xmlOperation.Title4;
				// Order comes from the file's num attribute rather than from the operation's
				// position.
				operation.DayOrder = xmlOperation.DayOrder;
				intraDayDocument.BankOperations.Add(operation);
			}
		}
	}
}
