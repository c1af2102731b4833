/*
 * Maps an intraday operations XML document for XmlSerializer: the OPERACJE root becomes
 * IntraDayXmlGetin, and each OPERACJA element becomes one IntraDayOperationXmlGetin filled from
 * its child elements and num attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    [XmlRoot("OPERACJE")]
    public class IntraDayXmlGetin
    {
        /// <summary>
        /// XmlElement on a list means OPERACJA items sit directly under the root, with no wrapper
        /// element.
        /// </summary>
        [XmlElement("OPERACJA")]
        public List<IntraDayOperationXmlGetin> Operations;
    }
    public class IntraDayOperationXmlGetin
    {
        /// <summary>
        /// Read from an attribute, so a non-integer num fails deserialization.
        /// </summary>
        [XmlAttribute("num")]
        public int DayOrder;
        [XmlElement("ID_TRANSAKCJI")]
        public string TransactionReference;
        [XmlElement("ORD")]
        public string Ord;

        /// <summary>
        /// XmlSerializer expects xs:dateTime text here, and other formats throw.
        /// </summary>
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

        /// <summary>
        /// Kept as raw text, so number format and sign handling are left to the consumer.
        /// </summary>
        [XmlElement("KWOTA")]
        public string Amount;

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



    }
}
