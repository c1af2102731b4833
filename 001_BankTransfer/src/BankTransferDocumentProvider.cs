/*
 * Builds transfer documents of five kinds. The class is picked by type GUID for new or wrapped
 * documents, or by the XML root element name on import. For import, ValidateDocument checks the
 * XML against the bundled schemas. CreateDocument(XmlDocument) does not validate; it reads the XML
 * into the matching class and then applies the after-create state. Unknown types or roots end in
 * BankTransferException.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Tworzy dokumenty przelewów danego typu, także z XML (import przelewu).</summary>
    public class BankTransferDocumentProvider : PrilaDex.Documents.DocumentProvider
    {
        /// <summary>
        /// This type is used only by the parameterless CreateDocument; the default constructor sets
        /// it to a plain transfer.
        /// </summary>
        private readonly Guid typeGuid;

        public BankTransferDocumentProvider() : this(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid)
        {
        }

        public BankTransferDocumentProvider(Guid typeGuid) : base()
        {
            this.typeGuid = typeGuid;
            this.CanCreateDocument = true;
            this.WithChildren = true;
        }

        public override IDocument CreateDocument()
        {
            return Create(typeGuid, null);
        }

        public override IDocument CreateDocument(IDocument document)
        {
            // The type comes from the wrapped document's TypeId, not from typeGuid, so any
            // provider instance can wrap all five kinds.
            return Create(document.TypeId.GuidId, document);
        }

        /// <summary>
        /// A null document gives a fresh document with its own type id; otherwise the matching
        /// class wraps the given document.
        /// </summary>
        private static BankTransferDocument Create(Guid type, IDocument document)
        {
            if (type == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid)
                return document == null ? new BankTransferPlainDocument() : new BankTransferPlainDocument(document);
            if (type == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid)
                return document == null ? new BankTransferUsDocument() : new BankTransferUsDocument(document);
            if (type == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid)
                return document == null ? new BankTransferZusDocument() : new BankTransferZusDocument(document);
            if (type == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid)
                return document == null ? new BankTransferCurrencyDocument() : new BankTransferCurrencyDocument(document);
            if (type == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid)
                return document == null ? new BankTransferSepaDocument() : new BankTransferSepaDocument(document);
            throw new BankTransferException("Nieobsługiwany typ dokumentu");
        }

        /// <summary>Sprawdza XML przelewu względem schematów przelewów.</summary>
        public IResult ValidateDocument(XmlNodeReader reader)
        {
            CResult result = new CResult("Walidacja XML przelewu");
            XmlReaderSettings settings = new XmlReaderSettings();
            // All seven schemas go into one schema set, so types shared across schemas resolve.
            // Each schema string is turned into UTF-8 bytes before it is parsed.
            foreach (string schema in new string[] { Resource.XMLBankCommonTypes, Resource.XMLBankTransferBase, Resource.XMLBankTransferPlain,
                Resource.XMLBankTransferUs, Resource.XMLBankTransferZus, Resource.XMLBankTransferCurrency, Resource.XMLBankTransferSepa })
                settings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(schema))));
            settings.ValidationType = ValidationType.Schema;
            // Schema errors are added to the result instead of thrown, so every violation found
            // during the read is reported.
            settings.ValidationEventHandler += (sender, e) => result.Add(new BankTransferException("Niepoprawny XML przelewu: {0}", e.Message));
            try
            {
                using (XmlReader validatingReader = XmlReader.Create(reader, settings))
                    while (validatingReader.Read()) { }
            }
            catch (Exception ex)
            {
                // Other failures, such as malformed XML, are added once and end the read.
                result.Add(ex);
            }
            return result;
        }

        /// <summary>Tworzy przelew typu wskazanego przez korzeń XML i wczytuje jego dane; jak każdy nowy przelew dostaje stan po utworzeniu.</summary>
        public IDocument CreateDocument(XmlDocument transferXml)
        {
            // Reading fills a new document; the after-create state is applied only after all
            // fields are set.
            BankTransferDocument transfer = Read(transferXml);
            // The result of setting the state is passed to CResult.Verify before the document is
            // returned.
            CResult.Verify(FBankTransfer.SetBankTransferStateAfterCreate(transfer));
            return transfer;
        }

        private static BankTransferDocument Read(XmlDocument transferXml)
        {
            // The root path is "/" plus the document element's name and is compared with each
            // transfer kind's root XPath. An element that matches none of them raises an exception
            // naming it.
            string root = "/" + transferXml.DocumentElement.Name;
            if (root == Resource.XPathTransferPlain)
            {
                BankTransferPlainDocument plain = new BankTransferPlainDocument();
                plain.ReadXml(transferXml);
                return plain;
            }
            if (root == Resource.XPathTransferUs)
            {
                BankTransferUsDocument us = new BankTransferUsDocument();
                us.ReadXml(transferXml);
                return us;
            }
            if (root == Resource.XPathTransferZus)
            {
                BankTransferZusDocument zus = new BankTransferZusDocument();
                zus.ReadXml(transferXml);
                return zus;
            }
            if (root == Resource.XPathTransferCurrency)
            {
                BankTransferCurrencyDocument currency = new BankTransferCurrencyDocument();
                currency.ReadXml(transferXml);
                return currency;
            }
            if (root == Resource.XPathTransferSepa)
            {
                BankTransferSepaDocument sepa = new BankTransferSepaDocument();
                sepa.ReadXml(transferXml);
                return sepa;
            }
            throw new BankTransferException("Nieobsługiwany typ przelewu '{0}'", transferXml.DocumentElement.Name);
        }
    }
}
