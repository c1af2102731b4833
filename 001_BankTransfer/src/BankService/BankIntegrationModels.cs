/*
 * Defines the JSON shapes for bank payment data as plain sealed classes that nest into one object
 * graph: people and their identifiers, accounts, financial institutions and branches, remittance
 * details, mandates and cheques. Newtonsoft.Json maps each property to the name in its
 * JsonProperty attribute and writes properties in ascending Order; classes that set no Order are
 * written in declaration order. Order affects output only, not reading. The DataAnnotations
 * attributes are not enforced by Newtonsoft.Json. They apply only when a caller runs the
 * DataAnnotations Validator, which checks one object's own properties and does not descend into
 * nested objects, so each level needs its own validation call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrilaDex.BankTransfer.Service.BankService
{
    /// <summary>
    /// Birth details of a person. Date, city and country are marked required and the province is
    /// optional.
    /// </summary>
    public sealed class DateAndPlaceOfBirth
    {
        [JsonProperty("birthDate", Order = 1)]
        [Required]
        public DateTime BirthDate { get; set; }

        [JsonProperty("provinceOfBirth", Order = 2)]
        [StringLength(35)]
        public string ProvinceOfBirth { get; set; }

        /// <summary>
        /// With default settings, Required rejects null, empty and whitespace-only strings. A city
        /// of "   " fails validation even though it is within 35 characters.
        /// </summary>
        [JsonProperty("cityOfBirth", Order = 3)]
        [Required]
        [StringLength(35)]
        public string CityOfBirth { get; set; }

        /// <summary>
        /// StringLength sets only a maximum, so "F" passes and "FRA" fails. The check is on length
        /// alone, not on letters or case.
        /// </summary>
        [JsonProperty("countryOfBirth", Order = 4)]
        [Required]
        [StringLength(2)]
        public string CountryOfBirth { get; set; }
    }

    /// <summary>
    /// Identifies a person by a free-form identifier of up to 256 characters, optionally qualified
    /// by a scheme and an issuer.
    /// </summary>
    public sealed class GenericPersonIdentification
    {
        [JsonProperty("identification", Order = 1)]
        [Required]
        [StringLength(256)]
        public string Identification { get; set; }

        /// <summary>
        /// The nested scheme object carries its own length limits. They are checked only when that
        /// object is validated on its own, not as part of this one.
        /// </summary>
        [JsonProperty("schemeName", Order = 2)]
        public PersonIdentificationSchemeName SchemeName { get; set; }

        [JsonProperty("issuer", Order = 3)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    /// <summary>
    /// Code and Proprietary have no Order, so they are written code first, as declared. No
    /// attribute here makes them exclusive: both may be set, or both may be null, and validation
    /// still passes.
    /// </summary>
    public sealed class PersonIdentificationSchemeName
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// An account reference in which only the identification is marked required. Type, currency,
    /// name and proxy are optional.
    /// </summary>
    public sealed class CashAccount
    {
        [JsonProperty("identification", Order = 1)]
        [Required]
        public AccountIdentification Identification { get; set; }

        [JsonProperty("type", Order = 2)]
        public CashAccountTypeChoice Type { get; set; }

        /// <summary>
        /// StringLength allows up to three characters. "EUR" and "EU" both pass, while "EURO"
        /// fails.
        /// </summary>
        [JsonProperty("currency", Order = 3)]
        [StringLength(3)]
        public string Currency { get; set; }

        [JsonProperty("name", Order = 4)]
        [StringLength(70)]
        public string Name { get; set; }

        [JsonProperty("proxy", Order = 5)]
        public ProxyAccountIdentification Proxy { get; set; }
    }

    /// <summary>
    /// IBAN and Other are independent and both optional, so an instance carrying neither still
    /// validates at this level.
    /// </summary>
    public sealed class AccountIdentification
    {
        /// <summary>
        /// The limit is 34 characters of any content. No check-digit or character-set check happens
        /// here.
        /// </summary>
        [JsonProperty("iban", Order = 1)]
        [StringLength(34)]
        public string IBAN { get; set; }

        [JsonProperty("other", Order = 2)]
        public GenericAccountIdentification Other { get; set; }
    }

    /// <summary>
    /// A non-IBAN account identifier. Identification is required, limited to 34 characters, and may
    /// carry a scheme and issuer.
    /// </summary>
    public sealed class GenericAccountIdentification
    {
        [JsonProperty("identification", Order = 1)]
        [Required]
        [StringLength(34)]
        public string Identification { get; set; }

        [JsonProperty("schemeName", Order = 2)]
        public AccountSchemeName SchemeName { get; set; }

        [JsonProperty("issuer", Order = 3)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    public sealed class AccountSchemeName
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Pairs an institution with an optional branch. Required here only checks that
    /// FinancialInstitutionId is not null; the institution's own contents are validated separately.
    /// </summary>
    public sealed class BranchAndFinancialInstitutionIdentification
    {
        [JsonProperty("financialInstitutionId", Order = 1)]
        [Required]
        public FinancialInstitutionIdentification FinancialInstitutionId { get; set; }

        [JsonProperty("branchId", Order = 2)]
        public BranchData BranchId { get; set; }
    }

    /// <summary>
    /// Every member is optional, so an empty institution object passes validation. BICFI allows at
    /// most 11 characters, LEI at most 20 and Name at most 140.
    /// </summary>
    public sealed class FinancialInstitutionIdentification
    {
        [JsonProperty("bicfi", Order = 1)]
        [StringLength(11)]
        public string BICFI { get; set; }

        [JsonProperty("clearingSystemMemberId", Order = 2)]
        public ClearingSystemMemberIdentification ClearingSystemMemberId { get; set; }

        [JsonProperty("lei", Order = 3)]
        [StringLength(20)]
        public string LEI { get; set; }

        [JsonProperty("name", Order = 4)]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("postalAddress", Order = 5)]
        public PostalAddress PostalAddress { get; set; }

        [JsonProperty("other", Order = 6)]
        public GenericFinancialIdentification Other { get; set; }
    }

    /// <summary>
    /// MemberId is the only required member. The clearing system it belongs to may be left null.
    /// </summary>
    public sealed class ClearingSystemMemberIdentification
    {
        [JsonProperty("clearingSystemId", Order = 1)]
        public ClearingSystemIdentification ClearingSystemId { get; set; }

        [JsonProperty("memberId", Order = 2)]
        [Required]
        [StringLength(35)]
        public string MemberId { get; set; }
    }

    public sealed class ClearingSystemIdentification
    {
        /// <summary>
        /// This code allows up to five characters, while the other code fields in this file allow
        /// four.
        /// </summary>
        [JsonProperty("code")]
        [StringLength(5)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// A non-BIC, non-LEI institution identifier. Its identification is required and limited to 35
    /// characters.
    /// </summary>
    public sealed class GenericFinancialIdentification
    {
        [JsonProperty("identification", Order = 1)]
        [Required]
        [StringLength(35)]
        public string Identification { get; set; }

        [JsonProperty("schemeName", Order = 2)]
        public FinancialIdentificationSchemeName SchemeName { get; set; }

        [JsonProperty("issuer", Order = 3)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    public sealed class FinancialIdentificationSchemeName
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Branch details, all optional. The limits match the institution's: LEI 20 and name 140.
    /// </summary>
    public sealed class BranchData
    {
        [JsonProperty("identification", Order = 1)]
        [StringLength(35)]
        public string Identification { get; set; }

        [JsonProperty("lei", Order = 2)]
        [StringLength(20)]
        public string LEI { get; set; }

        [JsonProperty("name", Order = 3)]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("postalAddress", Order = 4)]
        public PostalAddress PostalAddress { get; set; }
    }

    /// <summary>
    /// Remittance text as a list of free-form lines, plus an optional list of structured entries.
    /// </summary>
    public sealed class RemittanceInformation
    {
        /// <summary>
        /// The custom attribute below applies the 140-character limit to each line separately, not
        /// to the list as a whole.
        /// </summary>
        [JsonProperty("unstructured", Order = 1)]
        [EachStringLength(140)]
        public IList<string> Unstructured { get; set; }

        /// <summary>
        /// This property has no validation attribute, so its entries are checked only if each one
        /// is validated individually.
        /// </summary>
        [JsonProperty("structured", Order = 2)]
        public IReadOnlyList<StructuredRemittanceInformation> Structured { get; set; }

        /// <summary>
        /// A StringLength variant that accepts either a single value or a sequence of strings. It
        /// is declared private and nested, so only members of RemittanceInformation can use it. Its
        /// error text comes from StringLengthAttribute.
        /// </summary>
        private sealed class EachStringLengthAttribute : StringLengthAttribute
        {
            public EachStringLengthAttribute(int maximumLength) : base(maximumLength) { }

            /// <summary>
            /// Example: ["Invoice 42", a 150-character line] fails at the second item; ["a", null]
            /// passes, because the base check treats null as valid.
            /// </summary>
            public override bool IsValid(object value)
            {
                // A plain string is IEnumerable<char>, not IEnumerable<string>. It does not enter
                // this branch and falls through to the ordinary length check.
                if (value is IEnumerable<string> items)
                {
                    foreach (var item in items)
                    {
                        if (!base.IsValid(item))
                            return false;
                    }
                    // An empty list reaches this line without any checks and is valid.
                    return true;
                }
                // A null list also lands here, and StringLengthAttribute accepts null.
                return base.IsValid(value);
            }
        }
    }

    /// <summary>
    /// One structured remittance entry. Every member is optional, and nothing nested is validated
    /// through this object.
    /// </summary>
    public sealed class StructuredRemittanceInformation
    {
        [JsonProperty("referredDocumentInformation", Order = 1)]
        public IReadOnlyList<ReferredDocumentInformation> ReferredDocumentInformation { get; set; }

        [JsonProperty("referredDocumentAmount", Order = 2)]
        public RemittanceAmount ReferredDocumentAmount { get; set; }

        [JsonProperty("creditorReferenceInformation", Order = 3)]
        public CreditorReferenceInformation CreditorReferenceInformation { get; set; }

        /// <summary>
        /// The strings in this list carry no length limit, unlike Unstructured.
        /// </summary>
        [JsonProperty("additionalRemittanceInformation", Order = 4)]
        public IReadOnlyList<string> AdditionalRemittanceInformation { get; set; }

        [JsonProperty("invoicer", Order = 5)]
        public PartyIdentification Invoicer { get; set; }

        [JsonProperty("invoicee", Order = 6)]
        public PartyIdentification Invoicee { get; set; }

        [JsonProperty("taxRemittance", Order = 7)]
        public TaxData TaxRemittance { get; set; }

        [JsonProperty("garnishmentRemittance", Order = 8)]
        public Garnishment GarnishmentRemittance { get; set; }
    }

    /// <summary>
    /// Describes one referred document. Its number allows up to 35 characters and the other members
    /// are optional objects.
    /// </summary>
    public sealed class ReferredDocumentInformation
    {
        [JsonProperty("type", Order = 1)]
        public ReferredDocumentType Type { get; set; }

        [JsonProperty("number", Order = 2)]
        [StringLength(35)]
        public string Number { get; set; }

        [JsonProperty("relatedDate", Order = 3)]
        public DateAndType RelatedDate { get; set; }

        [JsonProperty("lineDetails", Order = 4)]
        public IReadOnlyList<DocumentLineInformation> LineDetails { get; set; }
    }

    /// <summary>
    /// The codeOrProprietary choice is required (non-null); the issuer is optional.
    /// </summary>
    public sealed class ReferredDocumentType
    {
        [JsonProperty("codeOrProprietary", Order = 1)]
        [Required]
        public ReferredDocumentTypeCodeOrProprietary CodeOrProprietary { get; set; }

        [JsonProperty("issuer", Order = 2)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    public sealed class ReferredDocumentTypeCodeOrProprietary
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Amounts stated on the referred document, with adjustments held in a separate list.
    /// </summary>
    public sealed class RemittanceAmount
    {
        [JsonProperty("remittanceAmountAndType", Order = 1)]
        public IReadOnlyList<DocumentAmount> RemittanceAmountAndType { get; set; }

        [JsonProperty("adjustmentAmountAndReason", Order = 2)]
        public IReadOnlyList<DocumentAdjustment> AdjustmentAmountAndReason { get; set; }
    }

    /// <summary>
    /// A typed amount. The amount object is required, while the type may be null.
    /// </summary>
    public sealed class DocumentAmount
    {
        [JsonProperty("type", Order = 1)]
        public DocumentAmountType Type { get; set; }

        [JsonProperty("amount", Order = 2)]
        [Required]
        public ActiveOrHistoricCurrencyAndAmount Amount { get; set; }
    }

    /// <summary>
    /// Unlike the other code/proprietary pairs, these two strings have no length limits.
    /// </summary>
    public sealed class DocumentAmountType
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// An adjustment to a document amount. The amount is required; the reason allows up to four
    /// characters and the extra text up to 140.
    /// </summary>
    public sealed class DocumentAdjustment
    {
        [JsonProperty("amount", Order = 1)]
        [Required]
        public ActiveOrHistoricCurrencyAndAmount Amount { get; set; }

        /// <summary>
        /// A nullable enum, so an adjustment without an indicator stays null rather than taking the
        /// enum's default value.
        /// </summary>
        [JsonProperty("creditDebitIndicator", Order = 2)]
        public CreditDebitCode? CreditDebitIndicator { get; set; }

        [JsonProperty("reason", Order = 3)]
        [StringLength(4)]
        public string Reason { get; set; }

        [JsonProperty("additionalInformation", Order = 4)]
        [StringLength(140)]
        public string AdditionalInformation { get; set; }
    }

    /// <summary>
    /// An extension block. PlaceAndName has no limit; Envelope must be non-null but may be empty.
    /// </summary>
    public sealed class SupplementaryData
    {
        [JsonProperty("placeAndName", Order = 1)]
        public string PlaceAndName { get; set; }

        [JsonProperty("envelope", Order = 2)]
        [Required]
        public SupplementaryDataEnvelope Envelope { get; set; }
    }

    /// <summary>
    /// Holds extension content as XML text, a JSON tree or plain text. None of the three is
    /// required.
    /// </summary>
    public sealed class SupplementaryDataEnvelope
    {
        [JsonProperty("xml")]
        public string Xml { get; set; }

        /// <summary>
        /// A JToken keeps arbitrary JSON as a tree, so any object, array or value is read and
        /// written back without a fixed shape.
        /// </summary>
        [JsonProperty("json")]
        public JToken Json { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }

    /// <summary>
    /// Describes the source that started the payment. Name is required and limited to 140
    /// characters; provider and version are limited to 35.
    /// </summary>
    public sealed class PaymentInitiationSource
    {
        [JsonProperty("name", Order = 1)]
        [Required]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("provider", Order = 2)]
        [StringLength(35)]
        public string Provider { get; set; }

        [JsonProperty("version", Order = 3)]
        [StringLength(35)]
        public string Version { get; set; }
    }

    /// <summary>
    /// A creditor reference. Both the type and the reference text (at most 35 characters) are
    /// required.
    /// </summary>
    public sealed class CreditorReferenceInformation
    {
        [JsonProperty("type", Order = 1)]
        [Required]
        public CreditorReferenceType Type { get; set; }

        [JsonProperty("reference", Order = 2)]
        [Required]
        [StringLength(35)]
        public string Reference { get; set; }
    }

    /// <summary>
    /// As in other places here, Required only checks that the nested choice is non-null, not that
    /// its Code or Proprietary is filled.
    /// </summary>
    public sealed class CreditorReferenceType
    {
        [JsonProperty("codeOrProprietary", Order = 1)]
        [Required]
        public CreditorReferenceTypeChoice CodeOrProprietary { get; set; }

        [JsonProperty("issuer", Order = 2)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    public sealed class CreditorReferenceTypeChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// The payment purpose as a four-character code or free text of up to 35 characters.
    /// </summary>
    public sealed class Purpose
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// An instruction for the creditor's agent. It has the same shape and limits as the
    /// debtor-agent instruction below.
    /// </summary>
    public sealed class InstructionForCreditorAgent
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("information", Order = 2)]
        [StringLength(140)]
        public string Information { get; set; }
    }

    public sealed class InstructionForDebtorAgent
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("information", Order = 2)]
        [StringLength(140)]
        public string Information { get; set; }
    }

    public sealed class CashAccountTypeChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// A proxy identifier for an account. Only the id is required, limited to 256 characters.
    /// </summary>
    public sealed class ProxyAccountIdentification
    {
        [JsonProperty("type", Order = 1)]
        public ProxyAccountTypeChoice Type { get; set; }

        [JsonProperty("id", Order = 2)]
        [Required]
        [StringLength(256)]
        public string Id { get; set; }
    }

    public sealed class ProxyAccountTypeChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Exchange-rate details, all optional.
    /// </summary>
    public sealed class ExchangeRateInfo
    {
        [JsonProperty("unitCurrency", Order = 1)]
        [StringLength(3)]
        public string UnitCurrency { get; set; }

        /// <summary>
        /// A nullable decimal, so a missing rate stays null instead of reading as 0. Decimal keeps
        /// quoted rates such as 1.0825 without binary rounding.
        /// </summary>
        [JsonProperty("exchangeRate", Order = 2)]
        public decimal? ExchangeRate { get; set; }

        [JsonProperty("rateType", Order = 3)]
        [StringLength(4)]
        public string RateType { get; set; }

        [JsonProperty("contractId", Order = 4)]
        [StringLength(35)]
        public string ContractId { get; set; }
    }

    /// <summary>
    /// Mandate details for a credit transfer. Every member is optional.
    /// </summary>
    public sealed class CreditTransferMandateData
    {
        [JsonProperty("mandateId", Order = 1)]
        [StringLength(35)]
        public string MandateId { get; set; }

        [JsonProperty("type", Order = 2)]
        public MandateTypeInformation Type { get; set; }

        [JsonProperty("dateOfSignature", Order = 3)]
        public DateTime? DateOfSignature { get; set; }

        /// <summary>
        /// Verification uses DateTimeOffset and so keeps its UTC offset. The other dates are
        /// DateTime, and their textual form depends on the serializer's date settings.
        /// </summary>
        [JsonProperty("dateOfVerification", Order = 4)]
        public DateTimeOffset? DateOfVerification { get; set; }

        /// <summary>
        /// Newtonsoft.Json reads and writes a byte array as a Base64 string.
        /// </summary>
        [JsonProperty("electronicSignature", Order = 5)]
        public byte[] ElectronicSignature { get; set; }

        [JsonProperty("firstPaymentDate", Order = 6)]
        public DateTime? FirstPaymentDate { get; set; }

        [JsonProperty("finalPaymentDate", Order = 7)]
        public DateTime? FinalPaymentDate { get; set; }

        [JsonProperty("frequency", Order = 8)]
        public FrequencyChoice Frequency { get; set; }

        [JsonProperty("reason", Order = 9)]
        public MandateSetupReasonChoice Reason { get; set; }
    }

    public sealed class MandateTypeInformation
    {
        /// <summary>
        /// This list and the other nested objects are not validated through this class.
        /// </summary>
        [JsonProperty("serviceLevel", Order = 1)]
        public IReadOnlyList<ServiceLevel> ServiceLevel { get; set; }

        [JsonProperty("localInstrument", Order = 2)]
        public LocalInstrument LocalInstrument { get; set; }

        [JsonProperty("categoryPurpose", Order = 3)]
        public CategoryPurpose CategoryPurpose { get; set; }

        [JsonProperty("classification", Order = 4)]
        public MandateClassificationChoice Classification { get; set; }
    }

    public sealed class MandateClassificationChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// A frequency given as a four-character type, a period or a point in time. None of them is
    /// required.
    /// </summary>
    public sealed class FrequencyChoice
    {
        [JsonProperty("type", Order = 1)]
        [StringLength(4)]
        public string Type { get; set; }

        [JsonProperty("period", Order = 2)]
        public FrequencyPeriod Period { get; set; }

        [JsonProperty("pointInTime", Order = 3)]
        public FrequencyPointInTime PointInTime { get; set; }
    }

    /// <summary>
    /// A frequency period. CountPerPeriod is a decimal, so fractional counts such as 0.5 are
    /// representable.
    /// </summary>
    public sealed class FrequencyPeriod
    {
        [JsonProperty("type", Order = 1)]
        [Required]
        [StringLength(4)]
        public string Type { get; set; }

        [JsonProperty("countPerPeriod", Order = 2)]
        [Required]
        public decimal CountPerPeriod { get; set; }
    }

    /// <summary>
    /// Both members are required: a type of at most four characters and a point in time of at most
    /// 35 characters kept as a string.
    /// </summary>
    public sealed class FrequencyPointInTime
    {
        [JsonProperty("type", Order = 1)]
        [Required]
        [StringLength(4)]
        public string Type { get; set; }

        [JsonProperty("pointInTime", Order = 2)]
        [Required]
        [StringLength(35)]
        public string PointInTime { get; set; }
    }

    public sealed class MandateSetupReasonChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Cheque details, all optional. Short codes are limited to four characters and references to
    /// 35.
    /// </summary>
    public sealed class Cheque
    {
        [JsonProperty("type", Order = 1)]
        [StringLength(4)]
        public string Type { get; set; }

        [JsonProperty("number", Order = 2)]
        [StringLength(35)]
        public string Number { get; set; }

        [JsonProperty("chequeFrom", Order = 3)]
        public NameAndAddress ChequeFrom { get; set; }

        [JsonProperty("deliveryMethod", Order = 4)]
        public ChequeDeliveryMethodChoice DeliveryMethod { get; set; }

        [JsonProperty("deliverTo", Order = 5)]
        public NameAndAddress DeliverTo { get; set; }

        [JsonProperty("instructionPriority", Order = 6)]
        [StringLength(4)]
        public string InstructionPriority { get; set; }

        [JsonProperty("maturityDate", Order = 7)]
        public DateTime? MaturityDate { get; set; }

        [JsonProperty("formsCode", Order = 8)]
        [StringLength(35)]
        public string FormsCode { get; set; }

        /// <summary>
        /// The memo and signature lists carry no limits, either on their item count or on each
        /// string.
        /// </summary>
        [JsonProperty("memoField", Order = 9)]
        public IReadOnlyList<string> MemoField { get; set; }

        [JsonProperty("regionalClearingZone", Order = 10)]
        [StringLength(35)]
        public string RegionalClearingZone { get; set; }

        [JsonProperty("printLocation", Order = 11)]
        [StringLength(35)]
        public string PrintLocation { get; set; }

        [JsonProperty("signature", Order = 12)]
        public IReadOnlyList<string> Signature { get; set; }
    }

    /// <summary>
    /// A name and address pair. The name is required and limited to 140 characters; the address is
    /// optional and unvalidated from here.
    /// </summary>
    public sealed class NameAndAddress
    {
        [JsonProperty("name", Order = 1)]
        [Required]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("address", Order = 2)]
        public PostalAddress Address { get; set; }
    }

    /// <summary>
    /// A delivery-method choice. As with the other pairs, nothing here makes Code and Proprietary
    /// exclusive.
    /// </summary>
    public sealed class ChequeDeliveryMethodChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }
}
