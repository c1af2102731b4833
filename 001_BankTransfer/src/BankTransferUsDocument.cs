/*
 * Models a transfer to the tax office. The payer identifier and its type, the form symbol, the
 * obligation identification and the settlement period are stored as classified attributes under
 * the US classification through the private Get and Set helpers. The nested TPeriod holds no data
 * of its own; it reads and writes the period type and value through the owning document. WriteXml
 * and ReadXml map these fields under the tax-transfer root through BankTransferXml, after the
 * common transfer data.
 */
using System;
using System.Xml;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Przelew do urzędu skarbowego.</summary>
    public class BankTransferUsDocument : BankTransferDocument
    {
        /// <summary>Typ okresu rozliczenia: R rok, P półrocze, K kwartał, M miesiąc, D dekada, J dzień, Zero brak okresu.</summary>
        public enum TPeriodType { R, P, K, M, D, J, Zero }

        /// <summary>Okres rozliczenia: typ okresu i jego wartość (np. 24M05), zapisane w wymiarach dokumentu.</summary>
        public class TPeriod
        {
            /// <summary>
            /// Back-reference to the owner; both period values live in the owner's attributes, not
            /// in this object.
            /// </summary>
            private readonly BankTransferUsDocument document;

            internal TPeriod(BankTransferUsDocument document)
            {
                this.document = document;
            }

            public TPeriodType PeriodType
            {
                get
                {
                    TPeriodType type;
                    // Enum.TryParse is case-sensitive, so null, an empty string or an unknown name
                    // such as "m" yields Zero rather than throwing; a stored "M" gives
                    // TPeriodType.M.
                    return Enum.TryParse(document.Get(BankDocumentsHierarchy.Dimensions.PeriodType.Guid) as string, out type) ? type : TPeriodType.Zero;
                }
                // Stored as the enum name, for example "K", so the getter can parse it back.
                set { document.Set(BankDocumentsHierarchy.Dimensions.PeriodType.Guid, value.ToString()); }
            }

            public string PeriodValue
            {
                get { return document.Get(BankDocumentsHierarchy.Dimensions.PeriodValue.Guid) as string; }
                set { document.Set(BankDocumentsHierarchy.Dimensions.PeriodValue.Guid, value); }
            }
        }

        /// <summary>
        /// Created in both constructors, so PeriodType never returns null.
        /// </summary>
        private readonly TPeriod periodType;

        public BankTransferUsDocument() : base()
        {
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid);
            periodType = new TPeriod(this);
        }

        public BankTransferUsDocument(IDocument document) : base(document)
        {
            periodType = new TPeriod(this);
        }

        private object Get(Guid dimension)
        {
            // Every US-specific attribute uses the same classification. The result is an object,
            // so callers cast with "as string", which gives null for a missing or non-string
            // value.
            return GetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferUsDocument.Guid);
        }

        private void Set(Guid dimension, object value)
        {
            SetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferUsDocument.Guid, value);
        }

        public string PrincipalIdentifier
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.PrincipalIdentifier.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.PrincipalIdentifier.Guid, value); }
        }

        /// <summary>Typ identyfikatora płatnika: N NIP, R REGON, P PESEL, 1 dowód osobisty, 2 paszport, 3 inny dokument.</summary>
        public string PrincipalIdentifierType
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.PrincipalIdentifierType.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.PrincipalIdentifierType.Guid, value); }
        }

        public string FormSymbol
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.FormSymbol.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.FormSymbol.Guid, value); }
        }

        public string ObligationIdentification
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.ObligationIdentification.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.ObligationIdentification.Guid, value); }
        }

        public TPeriod PeriodType
        {
            get { return periodType; }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Arguments alternate between path and value, and a null value skips its element. The
            // period type is written every time, because the enum's ToString gives "Zero" when
            // nothing is stored.
            BankTransferXml.Write(this, writer, Resource.XPathTransferUs,
                Resource.XPathPrincipalIdentifier, PrincipalIdentifier,
                Resource.XPathPrincipalIdentifierType, PrincipalIdentifierType,
                Resource.XPathFormSymbol, FormSymbol,
                Resource.XPathObligationIdentification, ObligationIdentification,
                Resource.XPathPeriodType, PeriodType.PeriodType.ToString(),
                Resource.XPathPeriod, PeriodType.PeriodValue);
        }

        internal void ReadXml(XmlDocument d)
        {
            string root = Resource.XPathTransferUs;
            // The common fields come first. Each US string property is then overwritten and
            // becomes null where its element is absent.
            BankTransferXml.Read(this, d, root);
            PrincipalIdentifier = BankTransferXml.Get(d, root + Resource.XPathPrincipalIdentifier);
            PrincipalIdentifierType = BankTransferXml.Get(d, root + Resource.XPathPrincipalIdentifierType);
            FormSymbol = BankTransferXml.Get(d, root + Resource.XPathFormSymbol);
            ObligationIdentification = BankTransferXml.Get(d, root + Resource.XPathObligationIdentification);
            TPeriodType type;
            // A missing or unparsable period type leaves the stored type as it was instead of
            // resetting it to Zero; the period value is assigned unconditionally.
            if (Enum.TryParse(BankTransferXml.Get(d, root + Resource.XPathPeriodType), out type))
                PeriodType.PeriodType = type;
            PeriodType.PeriodValue = BankTransferXml.Get(d, root + Resource.XPathPeriod);
        }
    }
}
