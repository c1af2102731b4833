// XML model of the Getin statement (WYCIAG), read by Import_XML_Getin.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// The document element must be named WYCIAG, or XmlSerializer rejects the input.
    /// </summary>
    [XmlRoot("WYCIAG")]
    public class StatementXMLGetin
    {
        /// <summary>
        /// The statement date, account and currency are read as raw attribute text; nothing here
        /// checks their format.
        /// </summary>
        [XmlAttribute("data")]
        public string StatementDate;
        [XmlAttribute("rachunek")]
        public string StatementAccountNo;
        [XmlAttribute("waluta")]
        public string Currency;

        [XmlElement("SALDO_OTWARCIA")]
        public BallanceXMLGetin OpenBallance;
        [XmlElement("OPERACJA")]
        public List<StatementOperationXMLGetin> Operations;
        [XmlElement("SALDO_ZAMKNIECIA")]
        public BallanceXMLGetin CloseBallance;
    }

    public class BallanceXMLGetin
    {
        [XmlElement("STRONA")]
        public string Sign;

        [XmlElement("KWOTA")]
        public string Amount;
    }

    public class StatementOperationXMLGetin
    {
        [XmlElement("POZYCJA")]
        public string TransactionReference;

        /// <summary>
        /// Unlike AccountingDate, which is kept as text, this value is typed, so the serializer
        /// needs an XML Schema date form here and fails the whole read on any other form.
        /// </summary>
        [XmlElement("DATA_WALUTY")]
        public DateTime CurrencyDate;
        [XmlElement("DATA_KSIEGOWANIA")]
        public string AccountingDate;

        [XmlElement("OPIS")]
        public string OperationCodeName;
        [XmlElement("RACHUNEK")]
        public string ContractorAccount;

        /// <summary>
        /// Each operation carries its own side marker next to an unsigned amount text, the same
        /// pair used for the opening and closing balances.
        /// </summary>
        [XmlElement("STRONA")]
        public string Sign;

        /// <summary>
        /// The contractor name comes in up to four separate parts, and the title below likewise;
        /// each part is null when its element is missing.
        /// </summary>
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

        /// <summary>
        /// The amount stays as text, so the serializer does not check its decimal separator or
        /// number format.
        /// </summary>
        [XmlElement("KWOTA")]
        public string Amount;
    }
}
