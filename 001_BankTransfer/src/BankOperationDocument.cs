/*
 * Holds one bank operation whose fields live as classifiable document attributes under the
 * bank-operation classification, each keyed by a dimension Guid. Most properties are therefore
 * typed wrappers around GetClassifiableDocumentAttributeValue and
 * SetClassifiableDocumentAttributeValue that supply defaults such as an empty string, 0 or 1 when
 * nothing is stored. Links to the statement, transfer and split-payment VAT operations are not
 * attributes; they are found by scanning LinkedDocuments for a link-type Guid. GetNodeWithChilds
 * builds a BankOperation XML element that WriteXml emits, and ReadXml loads XML and passes the
 * BankOperation node to ReadNodeWithChilds, which assigns matching child elements through the same
 * setters. The writer emits more than the reader consumes: link Guids, contractor subject data and
 * split-payment data are written but never read back.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Xml;
using PrilaDex.DocumentsSystem;
using PrilaDex.Documents;
using PrilaDex.DocumentsRepository.BO;
using PrilaDex.DocumentsSystem.Services;
using PrilaDex.Automation.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.StructTree;
using Struct = Symfonia.Common.StructTree.Struct;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Dokument operacji bankowej.</summary>
    public class BankOperationDocument : BankDocument, IBankDocument, IInternalStatable, System.Xml.Serialization.IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Fixes the type to the bank-operation type, then writes a default for each
        /// attribute-backed field through its setter. Every field therefore exists as a stored
        /// attribute from the start rather than only as a getter fallback.
        /// </summary>
        public BankOperationDocument()
        {
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.Operation.Guid);

            // Both order numbers start at 1, the same value their getters return when the
            // attribute is missing.
            DayOrder = 1;
            StatementOrder = 1;
            CurrencyDate = SCTDateTime.MinValue;
            AccountingDate = SCTDateTime.MinValue;
            // The setter stores the enum as Int32, so this writes the numeric value of empty.
            OperationSign = BankOperationType.empty;
            Amount = 0;
            Currency = String.Empty;
            OperationCodeGVC = 0;
            OperationCodeSWIFT = String.Empty;
            ClientInfo = String.Empty;
            ClientReference = String.Empty;
            BankReference = String.Empty;
            AdditionalInfo = String.Empty;
            OperationCodeName = string.Empty;
            ClientAccount = string.Empty;
            TransactionReference = string.Empty;
            Title = string.Empty;
            // Null for both conversion fields means "no conversion"; GetNodeWithChilds later omits
            // the matching XML elements.
            OperationConversionCurrency = null;
            OperationConversionCurrencyRate = null;
            ContractorName = string.Empty;
            ContractorAddress = string.Empty;
            ContractorAccount = string.Empty;
        }

        /// <summary>Konstruktor na podstawie dowolnego <c>IDocument'a</c></summary>
        /// <param name="document">Dowolny dokument</param>
        public BankOperationDocument(IDocument document)
        {
            // TypeId is copied from the source document rather than fixed to the operation type,
            // so the new object keeps whatever type the source carried. It is set before
            // CopyFrom(document) runs.
            TypeId = document.TypeId;
            CopyFrom(document);
        }

        #endregion

        #region Properties

        /// <summary>Id stanu wewnętrznego dokumentu</summary>
        public IIdentifier InternalStateId
        {
            // Reads through the private property, which turns a missing attribute into
            // CIdentifier.Empty, so callers never receive null here.
            get { return InternalStateIdOwn; }
            set
            {
                // Writes only on a change, so the Guid lookup and attribute write in the private
                // setter are skipped when the same identifier is assigned again.
                if (InternalStateIdOwn != value)
                    InternalStateIdOwn = value;
            }
        }

        /// <summary>Id stanu wewnętrznego dokumentu.</summary>
        private IIdentifier InternalStateIdOwn
        {
            get 
            {
                {
                    // Looks up the internal-state dimension under the bank-operation
                    // classification; anything that is not an IIdentifier is treated as missing.
                    var result = GetClassifiableDocumentAttributeValue(DocumentsHierarchy.Dimensions.InternalState.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as IIdentifier;
                    if (result != null)
                        return result;
                    return CIdentifier.Empty;
                }
            }
            set 
            {
                // An identifier carrying an integer Id has its Guid resolved from the structure
                // elements before storing. The passed-in object itself gets GuidId overwritten, so
                // the caller's instance changes too.
                if (!CIdentifier.IsNullOrEmpty(value) && ((value.Kind & EIdentifierKind.Id) == EIdentifierKind.Id))
                {
                    Guid elementGuid;
                    // The lookup's result goes through CResult.Verify before elementGuid is used.
                    CResult.Verify(Struct.FElements.GetElementGuidFromId(value.IntId, out elementGuid));
                    value.GuidId = elementGuid;
                }
                // Empty or null identifiers are stored as null rather than as an empty identifier.
                SetClassifiableDocumentAttributeValue(DocumentsHierarchy.Dimensions.InternalState.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, CIdentifier.IsNullOrEmpty(value) ? null : value);
            }
        }

        /// <summary>Numer rachunku bankowego.</summary>
        public IIdentifier BankAccountElementId
        {
            get 
            {
                // Returns null when the attribute is missing or is not an IIdentifier; unlike
                // InternalStateId there is no Empty fallback.
                return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as IIdentifier;
            }
            set 
            {
                SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value);
            }
        }

        /// <summary>
        /// Exposes the Guid part of the document Id. Reading gives Guid.Empty when Id is null or
        /// empty.
        /// </summary>
        public Guid Guid
        {
            get
            {
                if (CIdentifier.IsNullOrEmpty(Id))
                    return Guid.Empty;
                return Id.GuidId;
            }
            set
            {
                // With no Id yet, a new identifier is created from the Guid; otherwise the
                // existing Id object is changed in place, keeping its other parts.
                if (Id == null)
                    Id = new CIdentifier(value);
                else
                    Id.GuidId = value;
            }
        }

        public Guid StatementGuid
        {
            get
            {
                // Returns the Id of the first linked document whose link type is the
                // bank-statement link; with no such link the result is Guid.Empty.
                foreach (ILinkedDocument ld in LinkedDocuments)
                    if (ld.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankStatement.Guid)
                        return ld.Id.GuidId;

                return Guid.Empty;
            }
        }

        public Guid TransferGuid
        {
            get
            {
                // Same scan as StatementGuid but for the bank-transfer link type; only the first
                // match counts.
                foreach (ILinkedDocument ld in LinkedDocuments)
                    if (ld.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankTransfer.Guid)
                        return ld.Id.GuidId;

                return Guid.Empty;
            }
        }


        public Guid VatOperationPrimaryGuid
        {
            get
            {
                // First linked document with the primary split-payment VAT link type; its Guid, or
                // Guid.Empty when none exists, decides whether GetNodeWithChilds writes the
                // split-payment block.
                ILinkedDocument doc = LinkedDocuments.FirstOrDefault(ld => ld.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationPrimary.Guid);

                return doc != null ? doc.Id.GuidId : Guid.Empty;
            }
        }

        public Guid VatOperationSecondaryGuid
        {
            get
            {
                // Same as VatOperationPrimaryGuid for the secondary VAT link type.
                ILinkedDocument doc = LinkedDocuments.FirstOrDefault(ld => ld.LinkType.Id.GuidId == BankDocumentsHierarchy.Dictionaries.LinkTypes.Elements.BankVATOperationSecondary.Guid);

                return doc != null ? doc.Id.GuidId : Guid.Empty;
            }
        }
        /// <summary>
        /// Order of the operation within its day; 1 when the attribute is missing.
        /// </summary>
        public int DayOrder
        {
            get
            {
                // The stored value is unboxed with (Int32), so it must have been stored as a boxed
                // int, as the setter does.
                object value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.DayOrder.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);

                if (value != null)
                    return (Int32)value;

                return 1;
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.DayOrder.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        /// <summary>
        /// Order of the operation within its statement; 1 when missing. ToString shows it as the
        /// operation number.
        /// </summary>
        public int StatementOrder
        {
            get
            {
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.StatementOrder.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);

                if (value != null)
                    return (Int32)value;

                return 1;
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.StatementOrder.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        [DisplayName("Kod operacji")]
        [Description("Nazwa kodu operacji. Krótki tekst odpowiadający kodowi alfanumerycznemu z pola 'Kod operacji w banku'.")]
        public string OperationCodeName
        {
            get
            {
                // Null and empty are folded to string.Empty both when reading and when writing, so
                // callers never see null.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.CodeName.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.CodeName.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }


        /// <summary>Decyduje czy operacja jest po stronie debetowej czy nie.</summary>
        public bool IsDebit
        {
            get
            {
                // A reversal of a credit (RC) counts as the debit side. empty and any other value
                // give false for both IsDebit and IsCredit.
                return OperationSign == BankOperationType.D || OperationSign == BankOperationType.RC;
            }
        }

        /// <summary>Decyduje czy operacja jest po stronie kredytowej czy nie.</summary>
        public bool IsCredit
        {
            // A reversal of a debit (RD) counts as the credit side, mirroring IsDebit.
            get { return OperationSign == BankOperationType.C || OperationSign == BankOperationType.RD; }
        }

        /// <summary>Tekst wyświetlany w interfejsie graficznym dla rodzaju operacji bankowej <see cref="OperationSign"/></summary>
        public string OperationSignText
        {
            get
            {
                // Maps each of the four signs to its Polish display text; empty and anything else
                // give an empty string.
                switch (OperationSign)
                {
                    case BankOperationType.C:
                        return "Uznanie";
                    case BankOperationType.D:
                        return "Obciążenie";
                    case BankOperationType.RD:
                        return "Storno debetu";
                    case BankOperationType.RC:
                        return "Storno kredytu";
                    default:
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// Enum.Parse matches member names case-sensitively and also accepts numeric strings; an
        /// unknown name throws ArgumentException. ReadNodeWithChilds uses it on the name that
        /// GetNodeWithChilds wrote with OperationSign.ToString(), for example "C" back to
        /// BankOperationType.C.
        /// </summary>
        public static BankOperationType GetOperationType(string value)
        {
            return (BankOperationType)Enum.Parse(typeof(BankOperationType), value);
        }

        /// <summary>Informacje o kliencie.</summary>
        public string ClientInfo
        {
            get
            {
                // A missing or non-string attribute reads as an empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientInfo.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientInfo.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Kod jakim w danym banku oznacza się dana operację.</summary>
        [DisplayName("Kod operacji w banku")]
        [Description("Kod jakim w danym banku oznacza się dany typ operacji. Zazwyczaj liczba lub krótki alfanumeryk.")]
        public string OperationCode { get; set; }

        /// <summary>Kod Swift operacji użyty przy rozliczeniach międzybankowych.</summary>
        public string OperationCodeSWIFT
        {
            get
            {
                // Returns the stored value as is, so it is null when the attribute is missing. The
                // setter stores an empty string for null input.
                return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationCodeSWIFT.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
            }
            set
            {
                SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationCodeSWIFT.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, (string.IsNullOrEmpty(value) ? string.Empty : value));
            }
        }


        /// <summary>Pozycja identyfikatora / kodu systemu rozliczeń międzybankowych GVC</summary>
        [DisplayName("Numer GVC")]
        [Description("Numer operacji w systemie GVC (0 .. 999)")]
        public int OperationCodeGVC
        {
            get
            {
                // A missing GVC code reads as 0, the same value the default constructor stores.
                object gvcCode = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationCodeGVC.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);

                if (gvcCode == null)
                    return 0;

                return (Int32)gvcCode;
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationCodeGVC.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        /// <summary>Waluta przwalutowania operacji</summary>
        [DisplayName("Waluta przewalutowania")]
        [Description("Waluta z której lub na którą następuje przewalutowanie, w zależności od znaku operacji.")]
        public string OperationConversionCurrency
        {
            get
            {
                // Direct cast: a missing attribute gives null, and a stored non-string value would
                // throw InvalidCastException.
                return (string)GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationConversionCurrency.Guid,
                    BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);
            }
            set
            {
                SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationConversionCurrency.Guid,
                    BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value);
            }
        }

        /// <summary>Kurs waluty docelowej</summary>
        [DisplayName("Kurs")]
        [Description("Kurs waluty docelowej podany w operacji. Kurs przewalutowania.")]
        public decimal? OperationConversionCurrencyRate
        {
            get
            {
                // Null when no rate is stored; a non-decimal stored value would throw on the cast.
                return (decimal?)GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationConversionCurrencyRate.Guid,
                    BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);
            }
            set
            {
                // A rate of 0 is stored as null, so "no rate" and zero are indistinguishable.
                // GetNodeWithChilds writes the element only for rates above 0.
                SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.OperationConversionCurrencyRate.Guid,
                    BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value == 0 ? null : value);
            }
        }

        /// <summary>Nazwa kontrahenta.</summary>
        [DisplayName("Nazwa kontrahenta")]
        [Description("Nazwa kontrahenta. Może być podana razem z adresem jeśli nie można tego odseparować.")]
        public string ContractorName
        {
            get
            {
                // A missing name reads as an empty string; the setter also turns null into an
                // empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorName.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorName.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Adres kontrahenta.</summary>
        [DisplayName("Adres kontrahenta")]
        [Description("Adres kontrahenta")]
        public string ContractorAddress
        {
            get
            {
                // A missing address reads as an empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorAddress.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorAddress.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Numer rachunku kontrahenta.</summary>
        [DisplayName("Konto kontrahenta")]
        [Description("Numer rachunku kontrahenta")]
        public string ContractorAccount
        {
            get
            {
                // Returns the stored form, which is the value after
                // FBankingInfos.UndecorateAccountNo and so may differ from the text that was
                // assigned.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorAccount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            // Non-empty input passes through FBankingInfos.UndecorateAccountNo before storing;
            // null or empty is stored as an empty string.
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ContractorAccount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) 
                ? string.Empty : FBankingInfos.UndecorateAccountNo(value)); }
        }

        /// <summary>Numer naszego rachunku.</summary>
        [DisplayName("Konto klienta")]
        [Required]
        [Description("Numer naszego rachunku")]
        public string ClientAccount
        {
            get
            {
                // Same storage rules as ContractorAccount: reads give the stored form, never null.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientAccount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            // Non-empty account numbers pass through FBankingInfos.UndecorateAccountNo before
            // being stored.
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientAccount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : FBankingInfos.UndecorateAccountNo(value)); }
        }

        /// <summary> 
        /// Data waluty
        /// </summary>
        /// <remarks>
        /// *Z POMOCY* Data przewalutowania kwoty operacji. Jeżeli pole jest puste przyjmowana
        /// jest wartość daty z pola <b>Data operacji</b>.
        /// Znaczące tylko dla ksiąg biurowych.
        /// </remarks>
        [DisplayName("Data waluty")]
        [Description("Data przewalutowania kwoty operacji. Data którą wskazano jako datę realizacji.")]
        public DateTime CurrencyDate
        {
            get
            {
                // DateTime.MinValue stands for "no date" when the attribute is missing.
                // GetNodeWithChilds then writes it as "0001-01-01".
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.CurrencyDate.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);
                if (value == null)
                    return DateTime.MinValue;
                return (DateTime)value;
            }
            // A DateTime cannot be earlier than MinValue, so the comparison only catches MinValue
            // itself, which is stored unchanged.
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.CurrencyDate.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid,
                value <= DateTime.MinValue ? DateTime.MinValue : value); }
        }

        /// <summary> 
        /// Data operacji
        /// </summary>
        /// <remarks>
        /// *Z POMOCY* W polu należy wpisać datę wykonania operacji.
        /// </remarks>
        [DisplayName("Data operacji")]
        [Required]
        [Description("Data zaksięgowania. Właściwa data realizacji operacji. Nie powinna być wcześniejsza niż 'Data waluty'.")]
        public DateTime AccountingDate
        {
            get
            {
                // Returns DateTime.MinValue when the attribute is missing, matching the
                // CurrencyDate convention.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AccountingDate.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);
                if (value == null)
                    return DateTime.MinValue;
                return (DateTime)value;
            }
            // Same MinValue handling as CurrencyDate.
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AccountingDate.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid,
                value <= DateTime.MinValue ? DateTime.MinValue : value); } 
        }

        /// <summary>Rodzaj operacji bankowej (uznania, obciążenia, itp.)</summary>
        /// <remarks>
        /// *Z POMOCY* Informacja wyciągnięta z istniejącego dokumentu
        /// </remarks>
        public virtual BankOperationType OperationSign
        {
            get
            {
                // Convert.ToInt32 turns a missing (null) attribute into 0, which is then cast to
                // whichever member has the value 0.
                Int32 value = Convert.ToInt32(GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Sign.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid));

                // Only negative stored numbers become empty; non-negative numbers are cast without
                // checking that a member with that value exists.
                return value >= 0 ? (BankOperationType)value : BankOperationType.empty;
            }
            // Stored as a plain Int32 rather than as the enum, which is why the getter converts it
            // back.
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Sign.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, (Int32)value); }
        }

        /// <summary>Kwota operacji.</summary>
        [DisplayName("Kwota operacji")]
        [Required]
        [Description("Kwota operacji")]
        public decimal Amount
        {
            get
            {
                // Unboxed as decimal, so the attribute must hold a boxed decimal; a missing amount
                // reads as 0.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Amount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid);
                if (value != null)
                    return (decimal)value;
                return 0;
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Amount.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        /// <summary>Waluta operacji.</summary>
        [DisplayName("Waluta")]
        [Description("Waluta operacji")]
        public string Currency
        {
            get
            {
                // An empty or missing currency reads as FBankingInfos.PlnShorcut, so this getter
                // never returns an empty string. The setter stores the value unchanged, including
                // null.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Currency.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? FBankingInfos.PlnShorcut : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Currency.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }


        /// <summary>
        /// Tells a stored currency apart from the fallback that Currency substitutes; true when
        /// nothing or an empty string is stored.
        /// </summary>
        public bool IsNullCurrency
        {
            get
            {
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Currency.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value));
            }
        }

        /// <summary>
        /// Auto-property held on the object itself, not in the document attributes; the XML methods
        /// here neither read nor write it.
        /// </summary>
        public string CurrencyThirdLetter { get; set; }

        /// <summary>Pole Referencja klienta, przeważnie unikalna referencja w celu śledzenia wykonywania operacji.</summary>
        [DisplayName("Referencja klienta")]
        [Description("Specjalne unikalne oznaczenie operacji które podano w przelewie klienta np. ABC0123456789")]
        public string ClientReference
        {
            get
            {
                // A missing or empty reference reads as an empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ClientReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Pole Referencja banku, przeważnie unikalna referencja w celu śledzenia wykonywania operacji.</summary>
        [DisplayName("Referencja banku")]
        [Description("Dodatkowe oznaczenie operacji przez bank")]
        public string BankReference
        {
            get
            {
                // A missing or empty reference reads as an empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Pole Dodatkowe informaje, przeważnie zawiera dane wygenerowana przez aplikację.</summary>
        [DisplayName("Dodatkowe informacje")]
        [Description("Dodatkowe informacje o operacji bankowej.")]
        public string AdditionalInfo
        {
            get
            {
                // A missing or empty value reads as an empty string.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AdditionalInfo.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AdditionalInfo.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Tytuł operacji bez białego znaku.</summary>
        public string TitleNoWhiteSpaces
        {
            get
            {
                // Removes only spaces, tabs and line feeds; carriage returns and other whitespace
                // stay. For example "AB C\tD" becomes "ABCD".
                return Title.Replace(" ", "").Replace("\t", "").Replace("\n", "");
            }
        }

        /// <summary>
        /// Tytuł operacji.
        /// </summary>
        [DisplayName("Tytuł")]
        [Description("Tytuł operacji. Może zawierać informacje kodujące płatność podzieloną.")]
        public string Title
        {
            get
            {
                // A missing title reads as an empty string, which keeps TitleNoWhiteSpaces from
                // calling Replace on null.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Title.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Title.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        /// <summary>Pole Referencja transakcji.</summary>
        [DisplayName("Referencja transakcji")]
        [Description("Dodatkowe oznaczenie transakcji")]
        public string TransactionReference
        {
            get
            {
                // Reads as an empty string when missing; GetNodeWithChilds writes the element only
                // when this is non-empty.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransactionReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);

            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransactionReference.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }
        
        /// <summary> 
        ///Pole /INV/ w tytule przelewu Płatności podzielonej
        /// </summary>
        /// <remarks> 
        /// Pole jest ustawiane w przypadku odczytu Płatności podzielonej z pliku MT940
        /// </remarks>
        [DisplayName("P.P. Numer faktury VAT")]
        [Description("/INV/ - Numer faktury VAT w przelewach Płatności podzielonej")]
        public string VatTransferInvoiceNumber
        {
            get
            {
                // The setter stores the value unchanged, null included, while the getter maps null
                // or empty to string.Empty.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        /// <summary> 
        ///Pole /NIP/ w tytule przelewu Płatności podzielonej
        /// </summary>
        /// <remarks> 
        /// Pole jest ustawiane w przypadku odczytu Płatności podzielonej z pliku MT940
        /// </remarks>
        [DisplayName("P.P. Numer NIP")]
        [Description("/NIP/ - Numer identyfikacji podatkowej w przelewach Płatności Podzielonej")]
        public string VatTransferNIP
        {
            get
            {
                // Same asymmetry as VatTransferInvoiceNumber: raw value stored, empty string
                // returned when missing.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }

        /// <summary> 
        ///Pole /IDP/ w tytule przelewu Płatności podzielonej
        /// </summary>
        /// <remarks> 
        /// Pole jest ustawiane w przypadku odczytu Płatności podzielonej z pliku MT940
        /// </remarks>
        [DisplayName("P.P. Identyfikator Polecenia Zapłaty")] 
        [Description("/IDP/ - Identyfikator płatności polecenia zapłaty w przelewach Płatności Podzielonej")]
        public string VatTransferPaymentID
        {
            get
            {
                // Same asymmetry as VatTransferInvoiceNumber: raw value stored, empty string
                // returned when missing.
                var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid) as string;
                return (string.IsNullOrEmpty(value) ? string.Empty : value);
            }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid, BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid, value); }
        }
        /// <summary>
        /// Pole /VAT/ w tytule przelewu Płatności podzielonej
        /// </summary>
        /// <remarks>
        /// Pole jest ustawiane w przypadku odczytu Płatności podzielonej z pliku MT940
        /// </remarks>
        [DisplayName("P.P. Kwota VAT")]
        [Description("/VAT/ - Wartość kwoty VAT w przelewach w przelewach Płatności Podzielonej")]
        public decimal VatTransferAmount { get; set; }

        #endregion

        #region Methods

        /// <summary>Tekstowa reprezentacja obiektu</summary>
        public override string ToString()
        {
            // Builds a single-line Polish summary from the order number, title, amount with
            // currency, contractor account and name, and operation code name.
            var result = new System.Text.StringBuilder();
            result.Append(String.Format("Operacja numer {0}: ", StatementOrder));
            result.Append(String.Format(" Tytuł = '{0}'", Title));
            // The amount format always shows two decimals with group separators from the current
            // culture; zero prints as "0.00". In an en-US culture, for example, 1234.5 becomes
            // "1,234.50".
            result.Append(String.Format(" Kwota = '{0:#,##0.00;-#,##0.00;0.00} {1}'", Amount, Currency));
            result.Append(String.Format(" Rachunek kontrahenta = '{0}'", ContractorAccount));
            result.Append(String.Format(" Nazwa kontrahenta = '{0}'", ContractorName));
            result.Append(String.Format(" Kod = '{0}'", OperationCodeName));

            return result.ToString();
        }

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no inline schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>XmlSerialization - odczytanie obiektu z klasy serializującej</summary>
        /// <param name="reader">Obiekt XmlReader: narzędzie do odczytu wartości</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Prepares an XML document and a schema set built from three embedded resource
            // strings, each encoded as UTF-8 and read through its own XmlReader.
            System.Xml.Schema.XmlSchema schema = new System.Xml.Schema.XmlSchema();
            XmlDocument doc = new XmlDocument();

            var schemaSet = new System.Xml.Schema.XmlSchemaSet();
            schemaSet.Add(null, XmlReader.Create(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resource.XMLBankCommonTypes))));
            schemaSet.Add(null, XmlReader.Create(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resource.XMLBankStatementTypes))));
            schemaSet.Add(null, XmlReader.Create(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resource.XMLBankOperation))));

            // Reader settings that carry the schema set with ValidationType.Schema.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas = schemaSet;
            settings.ValidationType = ValidationType.Schema;

            using (XmlReader schemavalidatingReader = XmlReader.Create(reader, settings))
            {
                // Loads doc from the reader passed to the method.
                doc.Load(reader);
            }

            // Only the first top-level child named BankOperation is read, and the name match is
            // case-sensitive. When none is present the object is left unchanged.
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.Name.Equals("BankOperation"))
                {
                    ReadNodeWithChilds(node);
                    return;
                }
            }
        }

        /// <summary>XmlSerialization - zapisanie obiektu przez klasę serializującą</summary>
        /// <param name="writer">Obiekt używany do zapisania wartości obiektu serializowalnego.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Builds the element in a temporary document and writes only its content, so no XML
            // declaration is emitted.
            var doc = new XmlDocument();
            doc.AppendChild(this.GetNodeWithChilds(doc));

            doc.WriteContentTo(writer);
        }

        /// <summary>
        /// Assigns each direct child element whose name matches a known field through the property
        /// setter, so the same normalisation applies as for direct assignment. Unknown elements are
        /// ignored, and a repeated element overwrites the earlier value.
        /// </summary>
        public void ReadNodeWithChilds(XmlNode nodeToRead)
        {

            // A fresh NumberFormatInfo carries invariant defaults, and the decimal separator is
            // pinned to ".", so "1234.56" parses the same under any culture.
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            foreach (XmlNode node in nodeToRead.ChildNodes)
            {
                // new Guid throws FormatException on malformed text. Any fields assigned before
                // the failing element keep their new values.
                if (node.Name.Equals("Guid"))
                    Guid = new Guid(node.InnerText);

                if (node.Name.Equals("DayOrder"))
                    DayOrder = Int32.Parse(node.InnerText);

                if (node.Name.Equals("StatementOrder"))
                    StatementOrder = Int32.Parse(node.InnerText);

                // DateTime.Parse uses the current culture; the "yyyy-MM-dd" text that
                // GetNodeWithChilds writes, such as "2020-03-15", is accepted in common cultures.
                if (node.Name.Equals("CurrencyDate"))
                    CurrencyDate = DateTime.Parse(node.InnerText);

                if (node.Name.Equals("AccountingDate"))
                    AccountingDate = DateTime.Parse(node.InnerText);

                // The sign arrives as an enum member name and is converted by GetOperationType.
                if (node.Name.Equals("OperationSign"))
                    OperationSign = GetOperationType(node.InnerText);

                // NumberStyles.Any with the "." provider accepts text such as "-12.5" or
                // "1234.56".
                if (node.Name.Equals("Amount"))
                    Amount = Decimal.Parse(node.InnerText, System.Globalization.NumberStyles.Any, provider);

                // Empty currency text is replaced by FBankingInfos.PlnShorcut here as well, so a
                // stored currency is never empty after reading.
                if (node.Name.Equals("Currency"))
                    Currency = string.IsNullOrEmpty(node.InnerText) ?
                        FBankingInfos.PlnShorcut
                        : node.InnerText;

                if (node.Name.Equals("OperationCodeGVC"))
                    OperationCodeGVC = Int32.Parse(node.InnerText);

                if (node.Name.Equals("OperationCodeSWIFT"))
                    OperationCodeSWIFT = (node.InnerText);

                if (node.Name.Equals("ClientInfo"))
                    ClientInfo = node.InnerText;

                if (node.Name.Equals("ClientReference"))
                    ClientReference = node.InnerText;

                if (node.Name.Equals("BankReference"))
                    BankReference = node.InnerText;

                if (node.Name.Equals("AdditionalInfo"))
                    AdditionalInfo = node.InnerText;

                if (node.Name.Equals("OperationCodeName"))
                    OperationCodeName = node.InnerText;

                if (node.Name.Equals("ClientAccount"))
                    ClientAccount = node.InnerText;

                if (node.Name.Equals("TransactionReference"))
                    TransactionReference = node.InnerText;

                if (node.Name.Equals("Title"))
                    Title = node.InnerText;

                if (node.Name.Equals("OperationConversionCurrency"))
                    OperationConversionCurrency = node.InnerText;

                // A parsed rate of 0 is stored as null by the setter.
                if (node.Name.Equals("OperationConversionCurrencyRate"))
                    OperationConversionCurrencyRate = Decimal.Parse(node.InnerText, System.Globalization.NumberStyles.Any, provider);

                // Contractor fields are nested one level deeper. Its Guid and SubjectKind
                // children, written for the BusinessOffice product line, are not read back.
                if (node.Name.Equals("Contractor"))
                {
                    foreach (XmlNode node2 in node.ChildNodes)
                    {
                        if (node2.Name.Equals("Name"))
                            ContractorName = node2.InnerText;

                        if (node2.Name.Equals("Address"))
                            ContractorAddress = node2.InnerText;

                        if (node2.Name.Equals("Account"))
                            ContractorAccount = node2.InnerText;
                    }
                }
            }
        }

        public XmlNode GetNodeWithChilds(XmlDocument xmlDoc)
        {
            // Uses "BankOperation" as the root name, the name ReadXml looks for.
            return GetNodeWithChilds(xmlDoc, "BankOperation");
        }

        /// <summary>
        /// Builds the element named nodeName in xmlDoc's context without attaching it to xmlDoc.
        /// The children appear in a fixed order that groups link Guids first, then orders,
        /// contractor, codes, dates, amounts and text fields, and finally optional conversion and
        /// split-payment data.
        /// </summary>
        public XmlNode GetNodeWithChilds(XmlDocument xmlDoc, string nodeName)
        {
            // A new NumberFormatInfo has invariant defaults, so the formats below use "." as the
            // decimal point regardless of the current culture.
            var provider = new System.Globalization.NumberFormatInfo();
            provider.CurrencyDecimalSeparator = ".";

            XmlNode doc = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, "");
            XmlNode node;
            XmlNode temp;

            // The Guid and StatementGuid elements are always written; missing values appear as the
            // all-zero Guid string.
            temp = xmlDoc.CreateNode(XmlNodeType.Element, "Guid", "");
            temp.InnerText = Guid.ToString();
            doc.AppendChild(temp);

            temp = xmlDoc.CreateNode(XmlNodeType.Element, "StatementGuid", "");
            temp.InnerText = StatementGuid.ToString();
            doc.AppendChild(temp);

            // A TransferGuid element is created only when a linked transfer document exists.
            if (TransferGuid != Guid.Empty)
            {
                temp = xmlDoc.CreateNode(XmlNodeType.Element, "TransferGuid", "");
                temp.InnerText = TransferGuid.ToString();
            }
            doc.AppendChild(temp);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "DayOrder", "");
            node.InnerText = DayOrder.ToString();
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "StatementOrder", "");
            node.InnerText = StatementOrder.ToString();
            doc.AppendChild(node);

            // Contractor account, name and address are grouped under one Contractor element,
            // matching what ReadNodeWithChilds expects.
            XmlNode xContractor = xmlDoc.CreateNode(XmlNodeType.Element, "Contractor", "");

            temp = xmlDoc.CreateNode(XmlNodeType.Element, "Account", "");
            temp.InnerText = ContractorAccount;
            xContractor.AppendChild(temp);

            temp = xmlDoc.CreateNode(XmlNodeType.Element, "Name", "");
            temp.InnerText = ContractorName;
            xContractor.AppendChild(temp);

            temp = xmlDoc.CreateNode(XmlNodeType.Element, "Address", "");
            temp.InnerText = ContractorAddress;
            xContractor.AppendChild(temp);

            // Only the BusinessOffice product line adds subject data. The subject is found by
            // GetRecipientPrincipalSubject, whose role depends on the sign of Amount.
            if(FConfig.ConfigurationProductLine == EConfigurationProductLine.BusinessOffice)
            {
                IDocumentSubject subject = null;
                GetRecipientPrincipalSubject(out subject);

                if(subject != null)
                {
                    // An unidentified subject gets no Guid element but still gets its SubjectKind.
                    if(!(subject is UnidentifiedDocumentSubject))
                    {
                        temp = xmlDoc.CreateNode(XmlNodeType.Element, "Guid", "");
                        temp.InnerText = subject.Id.GuidId.ToString();
                        xContractor.AppendChild(temp);
                    }
                    
                    temp = xmlDoc.CreateNode(XmlNodeType.Element, "SubjectKind", "");
                    temp.InnerText = ((int)subject.Kind).ToString();
                    xContractor.AppendChild(temp);
                }
                else
                {
                    // With no matching subject, SubjectKind is written as 0.
                    temp = xmlDoc.CreateNode(XmlNodeType.Element, "SubjectKind", "");
                    temp.InnerText = (0).ToString();
                    xContractor.AppendChild(temp);
                }
            }

            doc.AppendChild(xContractor);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationCodeGVC", "");
            node.InnerText = OperationCodeGVC.ToString();
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationCodeSWIFT", "");
            node.InnerText = OperationCodeSWIFT;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationCodeName", "");
            node.InnerText = OperationCodeName;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "CurrencyDate", "");
            // Dates are written as "yyyy-MM-dd", so an unset date appears as "0001-01-01".
            node.InnerText = CurrencyDate.ToString("yyyy-MM-dd");
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "AccountingDate", "");
            node.InnerText = AccountingDate.ToString("yyyy-MM-dd");
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "ClientAccount", "");
            node.InnerText = ClientAccount;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationSign", "");
            // The sign is written as its enum name, for example "D", which GetOperationType turns
            // back into the enum.
            node.InnerText = OperationSign.ToString();
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "Amount", "");
            // The format keeps at most two decimals, rounding beyond that: 1234.567 becomes
            // "1234.57", -12.5 becomes "-12.5", and zero becomes "0" from the third section.
            node.InnerText = String.Format(provider, "{0:#.##;-#.##;0}", Amount);
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "Currency", "");
            // Currency is read through its getter, so an unset currency is written as the PLN
            // fallback rather than left empty.
            node.InnerText = Currency;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "Title", "");
            node.InnerText = this.Title;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "ClientReference", "");
            node.InnerText = this.ClientReference;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "ClientInfo", "");
            node.InnerText = this.ClientInfo;
            doc.AppendChild(node);

            node = xmlDoc.CreateNode(XmlNodeType.Element, "BankReference", "");
            node.InnerText = this.BankReference;
            doc.AppendChild(node);

            // TransactionReference is written only when non-empty; the reader then leaves the
            // property unchanged.
            if (!string.IsNullOrEmpty(TransactionReference))
            {
                node = xmlDoc.CreateNode(XmlNodeType.Element, "TransactionReference", "");
                node.InnerText = this.TransactionReference;
                doc.AppendChild(node);
            }

            node = xmlDoc.CreateNode(XmlNodeType.Element, "AdditionalInfo", "");
            node.InnerText = this.AdditionalInfo;
            doc.AppendChild(node);

            // The conversion currency is written only when set.
            if (!string.IsNullOrEmpty(OperationConversionCurrency))
            {
                node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationConversionCurrency", "");
                node.InnerText = this.OperationConversionCurrency;
                doc.AppendChild(node);
            }

            // A null rate compares as false, so the element is written only for a positive rate.
            if (OperationConversionCurrencyRate > 0)
            {
                node = xmlDoc.CreateNode(XmlNodeType.Element, "OperationConversionCurrencyRate", "");
                // Up to ten decimals and no trailing zeros, for example 4.1234 becomes "4.1234".
                node.InnerText = this.OperationConversionCurrencyRate.Value.ToString("0.##########", provider);
                doc.AppendChild(node);
            }
            // The split-payment block is written only when at least one VAT link exists. It holds
            // the NIP, invoice number and payment id, plus the Guid of each linked VAT operation
            // that is present.
            if (VatOperationPrimaryGuid != Guid.Empty ||
                VatOperationSecondaryGuid != Guid.Empty)
            {
                XmlNode xSplitPayment = xmlDoc.CreateNode(XmlNodeType.Element, "SplitPaymentOperation", "");

                node = xmlDoc.CreateNode(XmlNodeType.Element, "VatTransferNIP", "");
                node.InnerText = this.VatTransferNIP;
                xSplitPayment.AppendChild(node);

                node = xmlDoc.CreateNode(XmlNodeType.Element, "VatTransferInvoiceNumber", "");
                node.InnerText = this.VatTransferInvoiceNumber;
                xSplitPayment.AppendChild(node);

                node = xmlDoc.CreateNode(XmlNodeType.Element, "VatTransferPaymentId", "");
                node.InnerText = this.VatTransferPaymentID;
                xSplitPayment.AppendChild(node);

                if (VatOperationPrimaryGuid != Guid.Empty)
                {
                    node = xmlDoc.CreateNode(XmlNodeType.Element, "VatLinkedOperationPrimary", "");
                    node.InnerText = VatOperationPrimaryGuid.ToString();
                    xSplitPayment.AppendChild(node);
                }
                if (VatOperationSecondaryGuid != Guid.Empty)
                {
                    node = xmlDoc.CreateNode(XmlNodeType.Element, "VatLinkedOperationSecondary", "");
                    node.InnerText = VatOperationSecondaryGuid.ToString();
                    xSplitPayment.AppendChild(node);
                }
                xSplitPayment.AppendChild(node);

                doc.AppendChild(xSplitPayment);
            }

            return doc;
        }

        /// <summary> 
        /// Odczytuje przypisany podmiot (zleceniodawcę lub odbiorcę) operacji. 
        /// </summary>
        private void GetRecipientPrincipalSubject(out IDocumentSubject subject)
        {
            // Starts from null so every early exit reports "no subject".
            subject = null;

            // Outside the BusinessOffice product line no lookup is done and subject stays null.
            if (FConfig.ConfigurationProductLine == EConfigurationProductLine.BusinessOffice)
            {
                Guid searchedSubject = Guid.Empty;

                // A positive amount looks for the Principal role; zero or negative looks for
                // Recipient. For example 100 selects Principal, while 0 or -100 selects Recipient.
                if (Amount > 0)
                    searchedSubject = PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Principal.Guid;
                else
                    searchedSubject = PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid;

                // A null Subjects collection leaves subject as null.
                if (this.Subjects == null)
                    return;

                // The first subject whose role Guid matches is returned; later subjects with the
                // same role are ignored.
                foreach (IDocumentSubject ds in this.Subjects)
                    if (ds.Role.Id.GuidId == searchedSubject)
                    {
                        subject = ds;
                        return;
                    }
            }
        }

        #endregion
    }
}
