/*
 * Foreign-currency transfer document. Its title and charge option are stored as classifiable
 * attribute values under the currency-transfer classification. The parameterless constructor sets
 * the currency type id, while the wrapping constructor keeps the type of the given document. XML
 * is written and read through BankTransferXml using the currency root path and the same child
 * paths, so the two directions match.
 */
using System;
using System.Xml;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Przelew walutowy.</summary>
    public class BankTransferCurrencyDocument : BankTransferDocument
    {
        public BankTransferCurrencyDocument() : base()
        {
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid);
        }

        public BankTransferCurrencyDocument(IDocument document) : base(document)
        {
        }

        /// <summary>
        /// Get and Set pin the classification, so every property here reads and writes under the
        /// same currency-transfer classification.
        /// </summary>
        private object Get(Guid dimension)
        {
            return GetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferCurrencyDocument.Guid);
        }

        private void Set(Guid dimension, object value)
        {
            SetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferCurrencyDocument.Guid, value);
        }

        public string Title
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.Title.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.Title.Guid, value); }
        }

        /// <summary>Kto ponosi koszty przelewu (SHA, BEN, OUR).</summary>
        public TransferCharge Charges
        {
            get
            {
                TransferCharge charges;
                // The charge is stored as enum text. A missing or unrecognised value reads as
                // None.
                return Enum.TryParse(Get(BankDocumentsHierarchy.Dimensions.TranferCharges.Guid) as string, out charges) ? charges : TransferCharge.None;
            }
            set { Set(BankDocumentsHierarchy.Dimensions.TranferCharges.Guid, value.ToString()); }
        }

        public override void WriteXml(XmlWriter writer)
        {
            BankTransferXml.Write(this, writer, Resource.XPathTransferCurrency,
                Resource.XPathTitle, Title,
                Resource.XPathCharges, Charges.ToString());
        }

        /// <summary>
        /// The base transfer data is read first. A missing or unparseable charges element leaves
        /// Charges at its current value instead of setting None.
        /// </summary>
        internal void ReadXml(XmlDocument d)
        {
            string root = Resource.XPathTransferCurrency;
            BankTransferXml.Read(this, d, root);
            Title = BankTransferXml.Get(d, root + Resource.XPathTitle);
            TransferCharge charges;
            if (Enum.TryParse(BankTransferXml.Get(d, root + Resource.XPathCharges), out charges))
                Charges = charges;
        }
    }
}
