/*
 * Holds the shape of a credit transfer initiation message so it can be read and written as JSON
 * with Newtonsoft.Json. A root object carries one group header, a list of payment blocks and
 * optional supplementary data. Each payment block carries the debtor side plus a list of
 * individual transfers to creditors. The classes only hold data: no method here reads, checks or
 * transforms them. JsonProperty fixes the camelCase wire names, and Order values set the sequence
 * in which fields are written; Required, StringLength and RegularExpression come from
 * DataAnnotations and act only when a validator runs over an object, not during JSON conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PrilaDex.BankTransfer.Service.BankService
{
    /// <summary>
    /// Root of the message. Its properties carry no Order, so the serializer writes them in the
    /// sequence reflection reports, normally declaration order: header, payment blocks,
    /// supplementary data.
    /// </summary>
    public sealed class Pain00100112JsonModel
    {
        /// <summary>
        /// Required acts only in DataAnnotations validation. If the JSON lacks "groupHeader",
        /// deserialization still succeeds and leaves this null.
        /// </summary>
        [JsonProperty("groupHeader")]
        [Required]
        public GroupHeader GroupHeader { get; set; }

        /// <summary>
        /// Callers can read the blocks through the read-only list type but must assign a new list
        /// to change them. Required passes for an empty list, and validating the root does not
        /// descend into the blocks inside.
        /// </summary>
        [JsonProperty("paymentInformation")]
        [Required]
        public IReadOnlyList<PaymentInformation> PaymentInformation { get; set; }

        [JsonProperty("supplementaryData")]
        public IReadOnlyList<SupplementaryData> SupplementaryData { get; set; }
    }

    /// <summary>
    /// Message-wide header. Order values 1 to 8 fix the write sequence of its fields.
    /// </summary>
    public sealed class GroupHeader
    {
        /// <summary>
        /// StringLength sets only a maximum, so 1 to 35 characters pass. Required rejects null,
        /// empty and whitespace-only strings.
        /// </summary>
        [JsonProperty("messageId", Order = 1)]
        [Required]
        [StringLength(35)]
        public string MessageId { get; set; }

        /// <summary>
        /// This is a non-nullable struct, so when the JSON omits it the property keeps
        /// default(DateTimeOffset). Required cannot flag that case because the value is never null.
        /// </summary>
        [JsonProperty("creationDateTime", Order = 2)]
        [Required]
        public DateTimeOffset CreationDateTime { get; set; }

        [JsonProperty("authorisations", Order = 3)]
        public List<Authorisation> Authorisations { get; set; }

        /// <summary>
        /// The count is kept as text, so 15 is a character limit ("120" is three characters), not a
        /// numeric cap. Nothing here compares it with the number of transfers actually listed.
        /// </summary>
        [JsonProperty("numberOfTransactions", Order = 4)]
        [Required]
        [StringLength(15)]
        public string NumberOfTransactions { get; set; }

        /// <summary>
        /// Nullable, so an absent control sum stays distinguishable from a sum of zero.
        /// </summary>
        [JsonProperty("controlSum", Order = 5)]
        public decimal? ControlSum { get; set; }

        [JsonProperty("initiatingParty", Order = 6)]
        [Required]
        public PartyIdentification InitiatingParty { get; set; }

        [JsonProperty("forwardingAgent", Order = 7)]
        public BranchAndFinancialInstitutionIdentification ForwardingAgent { get; set; }

        [JsonProperty("initiationSource", Order = 8)]
        public PaymentInitiationSource InitiationSource { get; set; }
    }

    /// <summary>
    /// One payment block: a single debtor, debtor account and debtor agent paying out the transfers
    /// in CreditTransferTransactionInformation. All of those transfers share this block's one
    /// requested execution date and payment method.
    /// </summary>
    public sealed class PaymentInformation
    {
        [JsonProperty("paymentInformationId", Order = 1)]
        [Required]
        [StringLength(35)]
        public string PaymentInformationId { get; set; }

        [JsonProperty("paymentMethod", Order = 2)]
        [Required]
        public PaymentMethod PaymentMethod { get; set; }

        [JsonProperty("requestedAdviceType", Order = 3)]
        public AdviceType RequestedAdviceType { get; set; }

        [JsonProperty("batchBooking", Order = 4)]
        public bool? BatchBooking { get; set; }

        /// <summary>
        /// Unlike the header count, this one has no Required or length limit.
        /// </summary>
        [JsonProperty("numberOfTransactions", Order = 5)]
        public string NumberOfTransactions { get; set; }

        [JsonProperty("controlSum", Order = 6)]
        public decimal? ControlSum { get; set; }

        [JsonProperty("paymentTypeInformation", Order = 7)]
        public PaymentTypeInformation PaymentTypeInformation { get; set; }

        /// <summary>
        /// Required checks only that the wrapper object is present, not which of its two dates is
        /// set.
        /// </summary>
        [JsonProperty("requestedExecutionDate", Order = 8)]
        [Required]
        public ExecutionDateChoice RequestedExecutionDate { get; set; }

        [JsonProperty("poolingAdjustmentDate", Order = 9)]
        public DateTime? PoolingAdjustmentDate { get; set; }

        [JsonProperty("debtor", Order = 10)]
        [Required]
        public PartyIdentification Debtor { get; set; }

        [JsonProperty("debtorAccount", Order = 11)]
        [Required]
        public CashAccount DebtorAccount { get; set; }

        [JsonProperty("debtorAgent", Order = 12)]
        [Required]
        public BranchAndFinancialInstitutionIdentification DebtorAgent { get; set; }

        [JsonProperty("debtorAgentAccount", Order = 13)]
        public CashAccount DebtorAgentAccount { get; set; }

        /// <summary>
        /// A plain string at this level, whereas each transfer carries a structured
        /// InstructionForDebtorAgent object under the same JSON name.
        /// </summary>
        [JsonProperty("instructionForDebtorAgent", Order = 14)]
        public string InstructionForDebtorAgent { get; set; }

        [JsonProperty("ultimateDebtor", Order = 15)]
        public PartyIdentification UltimateDebtor { get; set; }

        /// <summary>
        /// No length limit here, while the field of the same name on each transfer is limited to
        /// four characters.
        /// </summary>
        [JsonProperty("chargeBearer", Order = 16)]
        public string ChargeBearer { get; set; }

        [JsonProperty("chargesAccount", Order = 17)]
        public CashAccount ChargesAccount { get; set; }

        [JsonProperty("chargesAccountAgent", Order = 18)]
        public BranchAndFinancialInstitutionIdentification ChargesAccountAgent { get; set; }

        /// <summary>
        /// Unlike most lists in this model this is a mutable IList, so transfers can be added or
        /// removed in place.
        /// </summary>
        [JsonProperty("creditTransferTransactionInformation", Order = 19)]
        [Required]
        public IList<CreditTransferTransactionInformation> CreditTransferTransactionInformation { get; set; }
    }

    /// <summary>
    /// Two alternative forms of the same date: a plain date, or a date and time with offset. Both
    /// are nullable, and nothing in the class requires exactly one to be set.
    /// </summary>
    public sealed class ExecutionDateChoice
    {
        [JsonProperty("date")]
        public DateTime? Date { get; set; }

        [JsonProperty("dateTime")]
        public DateTimeOffset? DateTime { get; set; }
    }

    /// <summary>
    /// Pairs an optional credit advice with an optional debit advice. Each side, when present,
    /// holds a code or proprietary text.
    /// </summary>
    public sealed class AdviceType
    {
        [JsonProperty("creditAdvice", Order = 1)]
        public AdviceTypeChoice CreditAdvice { get; set; }

        [JsonProperty("debitAdvice", Order = 2)]
        public AdviceTypeChoice DebitAdvice { get; set; }
    }

    /// <summary>
    /// Neither field has a length limit, unlike the other code/proprietary pairs in this model.
    /// </summary>
    public sealed class AdviceTypeChoice
    {
        [JsonProperty("code", Order = 1)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Used both by payment blocks and by individual transfers, so priority, service level, local
    /// instrument and category purpose can be given once per block or per transfer.
    /// </summary>
    public sealed class PaymentTypeInformation
    {
        /// <summary>
        /// The initializer gives every newly built instance "NORM". During deserialization that
        /// value survives when the field is absent, but is overwritten, null included, when the
        /// JSON supplies the field.
        /// </summary>
        [JsonProperty("instructionPriority", Order = 1)]
        [StringLength(4)]
        public string InstructionPriority { get; set; } = "NORM";

        [JsonProperty("serviceLevel", Order = 2)]
        public IReadOnlyList<ServiceLevel> ServiceLevel { get; set; }

        [JsonProperty("localInstrument", Order = 3)]
        public LocalInstrument LocalInstrument { get; set; }

        [JsonProperty("categoryPurpose", Order = 4)]
        public CategoryPurpose CategoryPurpose { get; set; }
    }

    public sealed class ServiceLevel
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Code allows 35 characters here, against four for the codes in ServiceLevel and
    /// CategoryPurpose.
    /// </summary>
    public sealed class LocalInstrument
    {
        [JsonProperty("code")]
        [StringLength(35)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    public sealed class CategoryPurpose
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// The proprietary text allows up to 128 characters, more than the 35 used by most proprietary
    /// fields in this model.
    /// </summary>
    public sealed class Authorisation
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        [StringLength(128)]
        public string Proprietary { get; set; }
    }

    public sealed class DateTypeChoice
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Pairs a type choice with a date. Date is a non-nullable DateTime, so when it is missing from
    /// the JSON it holds DateTime.MinValue and Required cannot detect the gap.
    /// </summary>
    public sealed class DateAndType
    {
        [JsonProperty("type", Order = 1)]
        [Required]
        public DateTypeChoice Type { get; set; }

        [JsonProperty("date", Order = 2)]
        [Required]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// One transfer inside a payment block, with Order values 1 to 27 fixing write sequence. Only
    /// PaymentId and Amount are marked Required; creditor, creditor account and creditor agent are
    /// all optional at this level.
    /// </summary>
    public sealed class CreditTransferTransactionInformation
    {
        [JsonProperty("paymentId", Order = 1)]
        [Required]
        public PaymentIdentification PaymentId { get; set; }

        [JsonProperty("paymentTypeInformation", Order = 2)]
        public PaymentTypeInformation PaymentTypeInformation { get; set; }

        [JsonProperty("amount", Order = 3)]
        [Required]
        public AmountType Amount { get; set; }

        [JsonProperty("exchangeRateInformation", Order = 4)]
        public ExchangeRateInfo ExchangeRateInformation { get; set; }

        /// <summary>
        /// Up to four characters; StringLength sets no minimum.
        /// </summary>
        [JsonProperty("chargeBearer", Order = 5)]
        [StringLength(4)]
        public string ChargeBearer { get; set; }

        [JsonProperty("mandateRelatedInformation", Order = 6)]
        public CreditTransferMandateData MandateRelatedInformation { get; set; }

        [JsonProperty("chequeInstruction", Order = 7)]
        public Cheque ChequeInstruction { get; set; }

        [JsonProperty("ultimateDebtor", Order = 8)]
        public PartyIdentification UltimateDebtor { get; set; }

        /// <summary>
        /// Up to three intermediary agents, each with an optional account. Their Order values write
        /// the pairs as agent 1, account 1, agent 2, account 2, then agent 3 and account 3.
        /// </summary>
        [JsonProperty("intermediaryAgent1", Order = 9)]
        public BranchAndFinancialInstitutionIdentification IntermediaryAgent1 { get; set; }

        [JsonProperty("intermediaryAgent1Account", Order = 10)]
        public CashAccount IntermediaryAgent1Account { get; set; }

        [JsonProperty("intermediaryAgent2", Order = 11)]
        public BranchAndFinancialInstitutionIdentification IntermediaryAgent2 { get; set; }

        [JsonProperty("intermediaryAgent2Account", Order = 12)]
        public CashAccount IntermediaryAgent2Account { get; set; }

        [JsonProperty("intermediaryAgent3", Order = 13)]
        public BranchAndFinancialInstitutionIdentification IntermediaryAgent3 { get; set; }

        [JsonProperty("intermediaryAgent3Account", Order = 14)]
        public CashAccount IntermediaryAgent3Account { get; set; }

        [JsonProperty("creditorAgent", Order = 15)]
        public BranchAndFinancialInstitutionIdentification CreditorAgent { get; set; }

        [JsonProperty("creditorAgentAccount", Order = 16)]
        public CashAccount CreditorAgentAccount { get; set; }

        [JsonProperty("creditor", Order = 17)]
        public PartyIdentification Creditor { get; set; }

        [JsonProperty("creditorAccount", Order = 18)]
        public CashAccount CreditorAccount { get; set; }

        [JsonProperty("ultimateCreditor", Order = 19)]
        public PartyIdentification UltimateCreditor { get; set; }

        /// <summary>
        /// A list here, while the debtor-agent instruction below is a single object.
        /// </summary>
        [JsonProperty("instructionForCreditorAgent", Order = 20)]
        public IReadOnlyList<InstructionForCreditorAgent> InstructionForCreditorAgent { get; set; }

        [JsonProperty("instructionForDebtorAgent", Order = 21)]
        public InstructionForDebtorAgent InstructionForDebtorAgent { get; set; }

        [JsonProperty("purpose", Order = 22)]
        public Purpose Purpose { get; set; }

        [JsonProperty("regulatoryReporting", Order = 23)]
        public IReadOnlyList<RegulatoryReporting> RegulatoryReporting { get; set; }

        [JsonProperty("tax", Order = 24)]
        public TaxData Tax { get; set; }

        [JsonProperty("relatedRemittanceInformation", Order = 25)]
        public IReadOnlyList<RemittanceLocation> RelatedRemittanceInformation { get; set; }

        [JsonProperty("remittanceInformation", Order = 26)]
        public RemittanceInformation RemittanceInformation { get; set; }

        /// <summary>
        /// A mutable IList, unlike the read-only supplementary data list on the root.
        /// </summary>
        [JsonProperty("supplementaryData", Order = 27)]
        public IList<SupplementaryData> SupplementaryData { get; set; }
    }

    /// <summary>
    /// Identifiers for one transfer. Only the end-to-end id is required; the instruction id and
    /// UETR are optional.
    /// </summary>
    public sealed class PaymentIdentification
    {
        [JsonProperty("instructionId", Order = 1)]
        [StringLength(35)]
        public string InstructionId { get; set; }

        [JsonProperty("endToEndId", Order = 2)]
        [Required]
        [StringLength(35)]
        public string EndToEndId { get; set; }

        /// <summary>
        /// The pattern accepts a version-4 UUID in lowercase hex: groups of 8-4-4-4-12, the third
        /// starting with 4 and the fourth with 8, 9, a or b. RegularExpressionAttribute must match
        /// the whole string and lets null or empty pass. For example,
        /// "3f2504e0-4f89-41d3-9a0c-0305e82c3301" passes, while the same value in uppercase fails.
        /// </summary>
        [JsonProperty("uetr", Order = 3)]
        [RegularExpression("[a-f0-9]{8}-[a-f0-9]{4}-4[a-f0-9]{3}-[89ab][a-f0-9]{3}-[a-f0-9]{12}")]
        public string Uetr { get; set; }
    }

    /// <summary>
    /// Holds an instructed amount and an equivalent amount. Both are optional, and the class does
    /// not check which one is set.
    /// </summary>
    public sealed class AmountType
    {
        [JsonProperty("instructedAmount", Order = 1)]
        public ActiveOrHistoricCurrencyAndAmount InstructedAmount { get; set; }

        [JsonProperty("equivalentAmount", Order = 2)]
        public EquivalentAmount EquivalentAmount { get; set; }
    }

    /// <summary>
    /// StringLength(3) is only a maximum, so a two-letter currency passes; exactly three letters is
    /// not enforced here.
    /// </summary>
    public sealed class ActiveOrHistoricCurrencyAndAmount
    {
        [JsonProperty("currency", Order = 1)]
        [Required]
        [StringLength(3)]
        public string Currency { get; set; }

        /// <summary>
        /// Read and written through TwoDecimalPlacesConverter rather than Newtonsoft's default
        /// decimal handling. As a non-nullable decimal it stays 0 when absent, which Required
        /// cannot flag.
        /// </summary>
        [JsonProperty("value", Order = 2)]
        [Required]
        [JsonConverter(typeof(TwoDecimalPlacesConverter))]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// An amount in one currency plus the exchange details behind it; both parts are required.
    /// </summary>
    public sealed class EquivalentAmount
    {
        [JsonProperty("amount", Order = 1)]
        [Required]
        public ActiveOrHistoricCurrencyAndAmount Amount { get; set; }

        [JsonProperty("currencyExchange", Order = 2)]
        [Required]
        public CurrencyExchange CurrencyExchange { get; set; }
    }

    public sealed class CurrencyExchange
    {
        [JsonProperty("sourceCurrency", Order = 1)]
        [Required]
        [StringLength(3)]
        public string SourceCurrency { get; set; }

        [JsonProperty("targetCurrency", Order = 2)]
        [Required]
        [StringLength(3)]
        public string TargetCurrency { get; set; }

        /// <summary>
        /// Nullable, so a source and target currency can be given without a rate.
        /// </summary>
        [JsonProperty("exchangeRate", Order = 3)]
        public decimal? ExchangeRate { get; set; }
    }

    /// <summary>
    /// One shape shared by the initiating party, debtor, creditor and ultimate parties. Every field
    /// is optional, name included.
    /// </summary>
    public sealed class PartyIdentification
    {
        [JsonProperty("name", Order = 1)]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("postalAddress", Order = 2)]
        public PostalAddress PostalAddress { get; set; }

        [JsonProperty("identification", Order = 3)]
        public Party Identification { get; set; }

        /// <summary>
        /// At most two characters; a shorter value also passes.
        /// </summary>
        [JsonProperty("countryOfResidence", Order = 4)]
        [StringLength(2)]
        public string CountryOfResidence { get; set; }

        [JsonProperty("contactDetails", Order = 5)]
        public ContactDetails ContactDetails { get; set; }
    }

    /// <summary>
    /// Phone, mobile and fax numbers here have no length or format check.
    /// </summary>
    public sealed class ContactDetails
    {
        /// <summary>
        /// Order 0 writes the prefix ahead of the name, which has Order 1.
        /// </summary>
        [JsonProperty("namePrefix", Order = 0)]
        [StringLength(35)]
        public string NamePrefix { get; set; }

        [JsonProperty("name", Order = 1)]
        [StringLength(140)]
        public string Name { get; set; }

        [JsonProperty("phoneNumber", Order = 2)]
        public string PhoneNumber { get; set; }

        [JsonProperty("mobileNumber", Order = 3)]
        public string MobileNumber { get; set; }

        [JsonProperty("faxNumber", Order = 4)]
        public string FaxNumber { get; set; }

        [JsonProperty("urlAddress", Order = 5)]
        [StringLength(2048)]
        public string UrlAddress { get; set; }

        [JsonProperty("emailAddress", Order = 6)]
        [StringLength(256)]
        public string EmailAddress { get; set; }

        [JsonProperty("emailPurpose", Order = 7)]
        [StringLength(35)]
        public string EmailPurpose { get; set; }

        [JsonProperty("jobTitle", Order = 8)]
        [StringLength(35)]
        public string JobTitle { get; set; }

        [JsonProperty("responsibility", Order = 9)]
        [StringLength(35)]
        public string Responsibility { get; set; }

        [JsonProperty("department", Order = 10)]
        [StringLength(70)]
        public string Department { get; set; }

        [JsonProperty("preferredMethod", Order = 11)]
        [StringLength(4)]
        public string PreferredMethod { get; set; }
    }

    /// <summary>
    /// Gives the address type either as a code of up to four characters or as a structured
    /// proprietary identification.
    /// </summary>
    public sealed class AddressTypeChoice
    {
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary", Order = 2)]
        public GenericIdentification30 Proprietary { get; set; }
    }

    /// <summary>
    /// The id is required, up to 35 characters; issuer and scheme name are optional.
    /// </summary>
    public sealed class GenericIdentification30
    {
        [JsonProperty("id", Order = 1)]
        [Required]
        [StringLength(35)]
        public string Id { get; set; }

        [JsonProperty("issuer", Order = 2)]
        [StringLength(35)]
        public string Issuer { get; set; }

        [JsonProperty("schemeName", Order = 3)]
        [StringLength(35)]
        public string SchemeName { get; set; }
    }

    /// <summary>
    /// Order values 1 to 18 fix the write sequence of the structured address parts, followed by
    /// free address lines and country.
    /// </summary>
    public sealed class PostalAddress
    {
        [JsonProperty("addressType", Order = 1)]
        public AddressTypeChoice AddressType { get; set; }

        [JsonProperty("careOf", Order = 2)]
        [StringLength(140)]
        public string CareOf { get; set; }

        [JsonProperty("dept", Order = 3)]
        [StringLength(70)]
        public string Dept { get; set; }

        [JsonProperty("subDept", Order = 4)]
        [StringLength(70)]
        public string SubDept { get; set; }

        [JsonProperty("streetName", Order = 5)]
        [StringLength(140)]
        public string StreetName { get; set; }

        [JsonProperty("buildingNumber", Order = 6)]
        [StringLength(16)]
        public string BuildingNumber { get; set; }

        [JsonProperty("buildingName", Order = 7)]
        [StringLength(35)]
        public string BuildingName { get; set; }

        [JsonProperty("floor", Order = 8)]
        [StringLength(16)]
        public string Floor { get; set; }

        [JsonProperty("unitNumber", Order = 9)]
        [StringLength(16)]
        public string UnitNumber { get; set; }

        [JsonProperty("postBox", Order = 10)]
        [StringLength(16)]
        public string PostBox { get; set; }

        [JsonProperty("room", Order = 11)]
        [StringLength(70)]
        public string Room { get; set; }

        [JsonProperty("postCode", Order = 12)]
        [StringLength(16)]
        public string PostCode { get; set; }

        [JsonProperty("townLocationName", Order = 13)]
        [StringLength(35)]
        public string TownLocationName { get; set; }

        [JsonProperty("districtName", Order = 14)]
        [StringLength(35)]
        public string DistrictName { get; set; }

        [JsonProperty("countrySubDivision", Order = 15)]
        [StringLength(35)]
        public string CountrySubDivision { get; set; }

        [JsonProperty("townName", Order = 16)]
        [StringLength(140)]
        public string TownName { get; set; }

        /// <summary>
        /// Any number of lines, with no length limit on each line.
        /// </summary>
        [JsonProperty("addressLines", Order = 17)]
        public IReadOnlyList<string> AddressLines { get; set; }

        [JsonProperty("country", Order = 18)]
        [StringLength(2)]
        public string Country { get; set; }
    }

    /// <summary>
    /// Identifies a party either as an organisation or as a private person. Both are nullable,
    /// nothing enforces that exactly one is set, and neither carries an Order.
    /// </summary>
    public sealed class Party
    {
        [JsonProperty("organisationId")]
        public OrganisationIdentification OrganisationId { get; set; }

        [JsonProperty("privateId")]
        public PersonIdentification PrivateId { get; set; }
    }

    /// <summary>
    /// The BIC is capped at 11 characters and the LEI at 20, both as maximums only; Other holds
    /// further generic identifiers.
    /// </summary>
    public sealed class OrganisationIdentification
    {
        [JsonProperty("anyBIC", Order = 1)]
        [StringLength(11)]
        public string AnyBIC { get; set; }

        [JsonProperty("lei", Order = 2)]
        [StringLength(20)]
        public string LEI { get; set; }

        [JsonProperty("other", Order = 3)]
        public IReadOnlyList<GenericOrganisationIdentification> Other { get; set; }
    }

    /// <summary>
    /// Identification is required and may be up to 256 characters; scheme name and issuer are
    /// optional.
    /// </summary>
    public sealed class GenericOrganisationIdentification
    {
        [JsonProperty("identification", Order = 1)]
        [Required]
        [StringLength(256)]
        public string Identification { get; set; }

        [JsonProperty("schemeName", Order = 2)]
        public OrganisationIdentificationSchemeName SchemeName { get; set; }

        [JsonProperty("issuer", Order = 3)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    public sealed class OrganisationIdentificationSchemeName
    {
        [JsonProperty("code")]
        [StringLength(4)]
        public string Code { get; set; }

        [JsonProperty("proprietary")]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// A private party's identification: optional birth details plus a list of generic identifiers.
    /// </summary>
    public sealed class PersonIdentification
    {
        [JsonProperty("dateAndPlaceOfBirth", Order = 1)]
        public DateAndPlaceOfBirth DateAndPlaceOfBirth { get; set; }

        [JsonProperty("other", Order = 2)]
        public IReadOnlyList<GenericPersonIdentification> Other { get; set; }
    }
}
