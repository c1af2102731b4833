/*
 * Models a transfer to the social insurance institution. The payer NIP, the second identifier and
 * its type, the payment type, the period, and the declaration and decision numbers are classified
 * attributes under the ZUS classification, accessed through the private Get and Set helpers.
 * WriteXml and ReadXml map them under the ZUS root through BankTransferXml, after the common
 * transfer fields. Export_Delimited_Base checks the payment type against the decision number and,
 * when configured, requires the second identifier.
 */
using System;
using System.Xml;
using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Przelew do ZUS.</summary>
    public class BankTransferZusDocument : BankTransferDocument
    {
        /// <summary>
        /// Typ wpłaty ZUS: S składka za jeden miesiąc, M składka za okres dłuższy niż miesiąc (bez numeru decyzji);
        /// A, B, D, E, T, U wymagają numeru decyzji, umowy lub tytułu wykonawczego.
        /// </summary>
        public enum TPaymentType { A, B, D, E, M, S, T, U }

        public BankTransferZusDocument() : base()
        {
            // Only the new-document constructor stamps the ZUS type; the wrapping constructor
            // leaves TypeId to the base.
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid);
        }

        public BankTransferZusDocument(IDocument document) : base(document)
        {
        }

        private object Get(Guid dimension)
        {
            // Returns object, so the string properties cast with "as string" and read null for a
            // missing or non-string value.
            return GetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferZusDocument.Guid);
        }

        private void Set(Guid dimension, object value)
        {
            SetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankTransferZusDocument.Guid, value);
        }

        public string PayerNIPIdentifier
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.PayerNIPIdentifier.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.PayerNIPIdentifier.Guid, value); }
        }

        /// <summary>Typ drugiego identyfikatora płatnika: R REGON, P PESEL, 1 dowód osobisty, 2 paszport.</summary>
        public string PayerIdentifierType
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.PayerIdentifierType.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.PayerIdentifierType.Guid, value); }
        }

        public string PayerIdentifier
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.PayerIdentifier.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.PayerIdentifier.Guid, value); }
        }

        public TPaymentType PaymentType
        {
            get
            {
                TPaymentType type;
                // A missing or unknown stored value reads as S, so a document with nothing stored
                // counts as a one-month contribution. Parsing is case-sensitive: "A" gives A,
                // while "a" falls back to S.
                return Enum.TryParse(Get(BankDocumentsHierarchy.Dimensions.PaymentType.Guid) as string, out type) ? type : TPaymentType.S;
            }
            // Stored as the enum name so that the getter can parse it back.
            set { Set(BankDocumentsHierarchy.Dimensions.PaymentType.Guid, value.ToString()); }
        }

        /// <summary>Okres rozliczenia w formacie rrrrmm.</summary>
        public string Period
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.Period.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.Period.Guid, value); }
        }

        public string DeclarationNumber
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.DeclarationNumber.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.DeclarationNumber.Guid, value); }
        }

        /// <summary>
        /// Must be empty for S and M and filled for A, B, D, E, T and U, as
        /// Export_Delimited_Base.ValidateZUSDecisionNumber enforces.
        /// </summary>
        public string DecisionNumber
        {
            get { return Get(BankDocumentsHierarchy.Dimensions.DecisionNumber.Guid) as string; }
            set { Set(BankDocumentsHierarchy.Dimensions.DecisionNumber.Guid, value); }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Path/value pairs. The payment type is written every time, defaulting to "S", while
            // null strings are left out of the XML.
            BankTransferXml.Write(this, writer, Resource.XPathTransferZus,
                Resource.XPathPayerNIPIdentifier, PayerNIPIdentifier,
                Resource.XPathPayerIdentifierType, PayerIdentifierType,
                Resource.XPathPayerIdentifier, PayerIdentifier,
                Resource.XPathPaymentType, PaymentType.ToString(),
                Resource.XPathPeriod, Period,
                Resource.XPathDeclarationNumber, DeclarationNumber,
                Resource.XPathDecisionNumber, DecisionNumber);
        }

        internal void ReadXml(XmlDocument d)
        {
            string root = Resource.XPathTransferZus;
            BankTransferXml.Read(this, d, root);
            PayerNIPIdentifier = BankTransferXml.Get(d, root + Resource.XPathPayerNIPIdentifier);
            PayerIdentifierType = BankTransferXml.Get(d, root + Resource.XPathPayerIdentifierType);
            PayerIdentifier = BankTransferXml.Get(d, root + Resource.XPathPayerIdentifier);
            TPaymentType type;
            // A missing or unparsable payment type keeps the current value. The string fields
            // around it are overwritten and become null where their element is absent.
            if (Enum.TryParse(BankTransferXml.Get(d, root + Resource.XPathPaymentType), out type))
                PaymentType = type;
            Period = BankTransferXml.Get(d, root + Resource.XPathPeriod);
            DeclarationNumber = BankTransferXml.Get(d, root + Resource.XPathDeclarationNumber);
            DecisionNumber = BankTransferXml.Get(d, root + Resource.XPathDecisionNumber);
        }
    }
}
