/*
 * Represents a SEPA euro transfer. The parameterless constructor stamps the SEPA document type,
 * and Title is kept as a classified attribute under the SEPA classification. XML writing and
 * reading go through the shared BankTransferXml helpers under the SEPA root path and add only the
 * title element after the common transfer fields.
 */
using System;
using System.Xml;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Przelew SEPA (w euro).</summary>
    public class BankTransferSepaDocument : BankTransferDocument
    {
        public BankTransferSepaDocument() : base()
        {
            // Only the new-document constructor sets TypeId; the wrapping constructor below leaves
            // it to the base.
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid);
        }

        public BankTransferSepaDocument(IDocument document) : base(document)
        {
        }

        public string Title
        {
            get { return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Title.Guid, BankDocumentsHierarchy.Clasifications.BankTransferSepaDocument.Guid) as string; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Title.Guid, BankDocumentsHierarchy.Clasifications.BankTransferSepaDocument.Guid, value); }
        }

        public override void WriteXml(XmlWriter writer)
        {
            BankTransferXml.Write(this, writer, Resource.XPathTransferSepa, Resource.XPathTitle, Title);
        }

        internal void ReadXml(XmlDocument d)
        {
            BankTransferXml.Read(this, d, Resource.XPathTransferSepa);
            // Overwritten on every read, so a missing title element makes Title null.
            Title = BankTransferXml.Get(d, Resource.XPathTransferSepa + Resource.XPathTitle);
        }
    }
}
