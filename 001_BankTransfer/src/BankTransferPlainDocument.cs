/*
 * Ordinary transfer document. It stores the title, the split-payment (VAT) fields and the
 * white-list check result as attribute values under the plain-transfer classification. The typed
 * getters fall back to false, 0 or null when a value is missing or of another type. The XML uses
 * the plain-transfer root with split-payment and white-list groups and formats values with
 * XmlConvert, so booleans, decimals and dates do not depend on culture. WriteXml and ReadXml use
 * the same paths, so a document written out reads back the same.
 */
using System;
using System.Xml;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Przelew zwykły, także z mechanizmem podzielonej płatności (VAT).</summary>
    public class BankTransferPlainDocument : BankTransferDocument
    {
        public BankTransferPlainDocument() : base()
        {
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid);
        }

        public BankTransferPlainDocument(IDocument document) : base(document)
        {
        }

        private object Get(Guid dimension)
        {
            return GetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferPlainDocument.Guid);
        }

        private void Set(Guid dimension, object value)
        {
            SetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferPlainDocument.Guid, value);
        }

        public string Title
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.Title.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.Title.Guid, value); }
        }

        public bool VatTransfer
        {
            // A missing value, or one that is not a bool, reads as false.
            get { return (Get(BankDocumentsHierarchy.Dimensions.VatTransfer.Guid) as bool?) ?? false; }
            set { Set(BankDocumentsHierarchy.Dimensions.VatTransfer.Guid, value); }
        }

        public decimal VatTransferAmount
        {
            // A missing value reads as 0, so an absent amount looks the same as a zero amount.
            get { return (Get(BankDocumentsHierarchy.Dimensions.TransferVatAmount.Guid) as decimal?) ?? 0M; }
            set { Set(BankDocumentsHierarchy.Dimensions.TransferVatAmount.Guid, value); }
        }

        public string VatTransferInvoiceNumber
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid, value); }
        }

        public string VatTransferNIP
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid, value); }
        }

        public string VatTransferPaymentID
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid, value); }
        }

        /// <summary>Wynik sprawdzenia rachunku odbiorcy na białej liście podatników VAT (brak, gdy nie sprawdzano).</summary>
        public bool? WhiteList
        {
            // The value is kept nullable so that "not checked" (null) stays distinct from a
            // negative result (false).
            get { return Get(BankDocumentsHierarchy.Dimensions.WhiteList.Guid) as bool?; }
            set { Set(BankDocumentsHierarchy.Dimensions.WhiteList.Guid, value); }
        }

        public DateTime? WhiteListDate
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.WhiteListDate.Guid) as DateTime?; }
            set { Set(BankDocumentsHierarchy.Dimensions.WhiteListDate.Guid, value); }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // These are group prefixes; each field path is the group path plus the field path,
            // under the plain-transfer root passed to Write.
            string vat = Resource.XPathSplitPayment, whiteList = Resource.XPathWhiteListGroup;
            BankTransferXml.Write(this, writer, Resource.XPathTransferPlain,
                Resource.XPathTitle, Title,
                vat + Resource.XPathVatTransfer, XmlConvert.ToString(VatTransfer),
                vat + Resource.XPathVatTransferAmount, XmlConvert.ToString(VatTransferAmount),
                vat + Resource.XPathVatTransferInvoiceNumber, VatTransferInvoiceNumber,
                vat + Resource.XPathVatTransferNIP, VatTransferNIP,
                vat + Resource.XPathVatTransferPaymentId, VatTransferPaymentID,
                whiteList + Resource.XPathWhiteList, WhiteList.HasValue ? XmlConvert.ToString(WhiteList.Value) : null,
                whiteList + Resource.XPathWhiteListDate, WhiteListDate.HasValue ? XmlConvert.ToString(WhiteListDate.Value, "yyyy-MM-dd") : null);
        }

        internal void ReadXml(XmlDocument d)
        {
            // Reading builds the full paths here as root plus group plus field.
            string root = Resource.XPathTransferPlain, vat = root + Resource.XPathSplitPayment, whiteList = root + Resource.XPathWhiteListGroup;
            BankTransferXml.Read(this, d, root);
            Title = BankTransferXml.Get(d, root + Resource.XPathTitle);
            string value = BankTransferXml.Get(d, vat + Resource.XPathVatTransfer);
            // A missing or empty element gives false. XmlConvert.ToBoolean accepts "true",
            // "false", "1" and "0", and throws on any other text.
            VatTransfer = !string.IsNullOrEmpty(value) && XmlConvert.ToBoolean(value);
            value = BankTransferXml.Get(d, vat + Resource.XPathVatTransferAmount);
            // The amount uses the invariant XML form, for example "123.45"; an empty element gives
            // 0.
            VatTransferAmount = string.IsNullOrEmpty(value) ? 0M : XmlConvert.ToDecimal(value);
            VatTransferInvoiceNumber = BankTransferXml.Get(d, vat + Resource.XPathVatTransferInvoiceNumber);
            VatTransferNIP = BankTransferXml.Get(d, vat + Resource.XPathVatTransferNIP);
            VatTransferPaymentID = BankTransferXml.Get(d, vat + Resource.XPathVatTransferPaymentId);
            value = BankTransferXml.Get(d, whiteList + Resource.XPathWhiteList);
            // An absent element keeps WhiteList null, so a document that was never checked stays
            // unchecked after a round trip.
            WhiteList = string.IsNullOrEmpty(value) ? null : XmlConvert.ToBoolean(value);
            value = BankTransferXml.Get(d, whiteList + Resource.XPathWhiteListDate);
            // The date is parsed with the same "yyyy-MM-dd" format that WriteXml uses.
            WhiteListDate = string.IsNullOrEmpty(value) ? null : XmlConvert.ToDateTime(value, "yyyy-MM-dd");
        }
    }
}
