/*
 * XmlSerializer models for two documents: an intraday operations list rooted at OPERACJE, and a
 * statements file rooted at WYCIAGI, where each WYCIAG holds opening and closing balances and its
 * own operations. Every monetary value is stored as the raw element text and turned into a decimal
 * only when Amount is read. The sign of a balance or operation is a separate element, and Amount
 * never applies it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.DeutscheBank
{
    #region IntraDay

    [Serializable]
    public class BalanceXml
    {
        private string amountString;

        [XmlIgnore]
        public decimal Amount => decimal.Parse(amountString, NumberStyles.Any, new NumberFormatInfo() {NumberDecimalSeparator = ","});

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get => amountString;
            // XmlSerializer fills the value through this setter. Storing the text unparsed lets a
            // document load even when an amount is malformed.
            set => amountString = value;
        }


        [XmlElement("STRONA")]
        public string Sign;
    }

    public class IntraDayOperationXml
    {
        private string amountString;

        [XmlIgnore]
        public decimal Amount => decimal.Parse(amountString, NumberStyles.Any, new NumberFormatInfo() {NumberDecimalSeparator = ","});

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get => amountString;
            set => amountString = value;
        }

        [XmlElement("BANK")]
        public string BankNumber;

        [XmlElement("RACHUNEK")]
        public string ContractorAccount;

        [XmlElement("NAZWA1")]
        public string ContractorName1;

        [XmlElement("NAZWA2")]
        public string ContractorName2;

        [XmlElement("NAZWA3")]
        public string ContractorName3;

        [XmlElement("NAZWA4")]
        public string ContractorName4;

        [XmlElement("WALUTA")]
        public string Currency;

        /// <summary>
        /// As a DateTime field, this element's text must be in a form XmlSerializer accepts for
        /// xs:dateTime, or the whole deserialization fails.
        /// </summary>
        [XmlElement("DATA_WALUTY")]
        public DateTime CurrencyDate;

        /// <summary>
        /// Read from the num attribute of each OPERACJA element, not from a child element. Text
        /// that is not an integer fails deserialization.
        /// </summary>
        [XmlAttribute("num")]
        public int DayOrder;

        [XmlElement("TRESC_D")]
        public string OperationCodeName;

        [XmlElement("ORD")]
        public string Ord;

        [XmlElement("STRONA")]
        public string Sign;

        [XmlElement("TRESC_1")]
        public string Title1;

        [XmlElement("TRESC_2")]
        public string Title2;

        [XmlElement("TRESC_3")]
        public string Title3;

        [XmlElement("TRESC_4")]
        public string Title4;

        [XmlElement("ID_TRANSAKCJI")]
        public string TransactionReference;
    }

    [XmlRoot("OPERACJE")]
    public class IntraDayXml
    {
        /// <summary>
        /// XmlElement on a list maps repeated OPERACJA children directly under the root, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("OPERACJA")]
        public List<IntraDayOperationXml> Operations;
    }

    #endregion

    #region Statements

    public class StatementOperationXml
    {
        private string amountString;

        [XmlIgnore]
        public decimal Amount => decimal.Parse(amountString, NumberStyles.Any, new NumberFormatInfo() {NumberDecimalSeparator = ","});

        [XmlElement("KWOTA")]
        public string AmountString
        {
            get => amountString;
            set => amountString = value;
        }

        [XmlElement("BANK")]
        public string BankNumber;

        [XmlElement("KOD_OPERACJI")]
        public string Code;

        [XmlElement("RACHUNEK")]
        public string ContractorAccount;

        [XmlElement("NAZWA1")]
        public string ContractorName1;

        [XmlElement("NAZWA2")]
        public string ContractorName2;

        [XmlElement("NAZWA3")]
        public string ContractorName3;

        [XmlElement("NAZWA4")]
        public string ContractorName4;

        [XmlElement("WALUTA")]
        public string Currency;

        [XmlElement("DATA_WALUTY")]
        public DateTime CurrencyDate;

        [XmlElement("OPIS")]
        public string OperationCodeName;

        [XmlElement("STRONA")]
        public string Sign;

        [XmlElement("TRESC1")]
        public string Title1;

        [XmlElement("TRESC2")]
        public string Title2;

        [XmlElement("TRESC3")]
        public string Title3;

        [XmlElement("TRESC4")]
        public string Title4;

        [XmlElement("POZYCJA")]
        public string TransactionReference;
    }

    [XmlRoot("WYCIAGI")]
    public class StatementsXml
    {
        [XmlElement("WYCIAG")]
        public List<StatementXml> Statements;

        [XmlAttribute("rachunek")]
        public string Account;

        [XmlAttribute("nazwa")]
        public string ClientName;

        [XmlAttribute("waluta")]
        public string Currency;

        [XmlAttribute("opis")]
        public string Description;

        /// <summary>
        /// Both period bounds are attributes deserialized straight to DateTime, so they are
        /// validated at load time, unlike StatementXml.StatementDate.
        /// </summary>
        [XmlAttribute("data_do")]
        public DateTime EndDateStatements;

        [XmlAttribute("data_od")]
        public DateTime StartDateStatements;
    }

    /// <summary>
    /// This XmlRoot name only matters when a WYCIAG is deserialized on its own. Inside
    /// StatementsXml, the element name comes from the XmlElement on the Statements list.
    /// </summary>
    [XmlRoot("WYCIAG")]
    public class StatementXml
    {
        [XmlAttribute("nazwa")]
        public string ClientName;

        [XmlElement("SALDO_ZAMKNIECIA")]
        public BalanceXml CloseBallance;

        [XmlAttribute("waluta")]
        public string Currency;

        [XmlAttribute("opis")]
        public string Description;

        /// <summary>
        /// Both balances reuse BalanceXml, so each carries its own amount text and separate sign.
        /// </summary>
        [XmlElement("SALDO_OTWARCIA")]
        public BalanceXml OpenBallance;

        [XmlElement("OPERACJA")]
        public List<StatementOperationXml> Operations;

        [XmlAttribute("rachunek")]
        public string StatementAccountNo;

        /// <summary>
        /// Kept as a plain string, so this date is never validated or parsed by the serializer.
        /// </summary>
        [XmlAttribute("data")]
        public string StatementDate;
    }

    #endregion
}
