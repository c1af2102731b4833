using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrilaDex.BankTransfer.Service.BankService
{
    /// <summary>
    /// Model klasy dla znacznika "RegulatoryReporting" z pliku XML.
    /// </summary>
    public sealed class RegulatoryReporting
    {
        /// <summary>
        /// Pole: DebitCreditReportingIndicator.
        /// Xml sprowadzania do modelu: RegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("debitCreditReportingIndicator", Order = 1)]
        [StringLength(4)]
        public string DebitCreditReportingIndicator { get; set; }

        /// <summary>
        /// Pole: Authority.
        /// Xml sprowadzania do modelu: RegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("authority", Order = 2)]
        public RegulatoryAuthority Authority { get; set; }

        /// <summary>
        /// Pole: Details.
        /// Xml sprowadzania do modelu: RegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("details", Order = 3)]
        public IReadOnlyList<StructuredRegulatoryReporting> Details { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "RegulatoryAuthority" z pliku XML.
    /// </summary>
    public sealed class RegulatoryAuthority
    {
        /// <summary>
        /// Pole: Name.
        /// Xml sprowadzania do modelu: RegulatoryAuthority z xml.
        /// </summary>
        [JsonProperty("name", Order = 1)]
        [StringLength(140)]
        public string Name { get; set; }

        /// <summary>
        /// Pole: Country.
        /// Xml sprowadzania do modelu: RegulatoryAuthority z xml.
        /// </summary>
        [JsonProperty("country", Order = 2)]
        [StringLength(2)]
        public string Country { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "StructuredRegulatoryReporting" z pliku XML.
    /// </summary>
    public sealed class StructuredRegulatoryReporting
    {
        /// <summary>
        /// Pole: Type.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("type", Order = 1)]
        [StringLength(35)]
        public string Type { get; set; }

        /// <summary>
        /// Pole: Date.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("date", Order = 2)]
        public Nullable<DateTime> Date { get; set; }

        /// <summary>
        /// Pole: Country.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("country", Order = 3)]
        [StringLength(2)]
        public string Country { get; set; }

        /// <summary>
        /// Pole: Code.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("code", Order = 4)]
        [StringLength(10)]
        public string Code { get; set; }

        /// <summary>
        /// Pole: Amount.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("amount", Order = 5)]
        public ActiveOrHistoricCurrencyAndAmount Amount { get; set; }

        /// <summary>
        /// Pole: Info.
        /// Xml sprowadzania do modelu: StructuredRegulatoryReporting z xml.
        /// </summary>
        [JsonProperty("info", Order = 6)]
        public IReadOnlyList<string> Info { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxData" z pliku XML.
    /// </summary>
    public sealed class TaxData
    {
        /// <summary>
        /// Pole: Creditor.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("creditor", Order = 1)]
        public TaxParty1 Creditor { get; set; }

        /// <summary>
        /// Pole: Debtor.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("debtor", Order = 2)]
        public TaxParty2 Debtor { get; set; }

        /// <summary>
        /// Pole: UltimateDebtor.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("ultimateDebtor", Order = 3)]
        public TaxParty2 UltimateDebtor { get; set; }

        /// <summary>
        /// Pole: AdministrationZone.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("administrationZone", Order = 4)]
        [StringLength(35)]
        public string AdministrationZone { get; set; }

        /// <summary>
        /// Pole: ReferenceNumber.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("referenceNumber", Order = 5)]
        [StringLength(140)]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Pole: Method.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("method", Order = 6)]
        [StringLength(35)]
        public string Method { get; set; }

        /// <summary>
        /// Pole: TotalTaxableBaseAmount.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("totalTaxableBaseAmount", Order = 7)]
        public ActiveOrHistoricCurrencyAndAmount TotalTaxableBaseAmount { get; set; }

        /// <summary>
        /// Pole: TotalTaxAmount.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("totalTaxAmount", Order = 8)]
        public ActiveOrHistoricCurrencyAndAmount TotalTaxAmount { get; set; }

        /// <summary>
        /// Pole: Date.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("date", Order = 9)]
        public Nullable<DateTime> Date { get; set; }

        /// <summary>
        /// Pole: SequenceNumber.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("sequenceNumber", Order = 10)]
        public Nullable<decimal> SequenceNumber { get; set; }

        /// <summary>
        /// Pole: Record.
        /// Xml sprowadzania do modelu: TaxData z xml.
        /// </summary>
        [JsonProperty("record", Order = 11)]
        public IReadOnlyList<TaxRecord> Record { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxParty1" z pliku XML.
    /// </summary>
    public sealed class TaxParty1
    {
        /// <summary>
        /// Pole: TaxId.
        /// Xml sprowadzania do modelu: TaxParty1 z xml.
        /// </summary>
        [JsonProperty("taxId", Order = 1)]
        [StringLength(35)]
        public string TaxId { get; set; }

        /// <summary>
        /// Pole: RegistrationId.
        /// Xml sprowadzania do modelu: TaxParty1 z xml.
        /// </summary>
        [JsonProperty("registrationId", Order = 2)]
        [StringLength(35)]
        public string RegistrationId { get; set; }

        /// <summary>
        /// Pole: TaxType.
        /// Xml sprowadzania do modelu: TaxParty1 z xml.
        /// </summary>
        [JsonProperty("taxType", Order = 3)]
        [StringLength(35)]
        public string TaxType { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxParty2" z pliku XML.
    /// </summary>
    public sealed class TaxParty2
    {
        /// <summary>
        /// Pole: TaxId.
        /// Xml sprowadzania do modelu: TaxParty2 z xml.
        /// </summary>
        [JsonProperty("taxId", Order = 1)]
        [StringLength(35)]
        public string TaxId { get; set; }

        /// <summary>
        /// Pole: RegistrationId.
        /// Xml sprowadzania do modelu: TaxParty2 z xml.
        /// </summary>
        [JsonProperty("registrationId", Order = 2)]
        [StringLength(35)]
        public string RegistrationId { get; set; }

        /// <summary>
        /// Pole: TaxType.
        /// Xml sprowadzania do modelu: TaxParty2 z xml.
        /// </summary>
        [JsonProperty("taxType", Order = 3)]
        [StringLength(35)]
        public string TaxType { get; set; }

        /// <summary>
        /// Pole: Authorization.
        /// Xml sprowadzania do modelu: TaxParty2 z xml.
        /// </summary>
        [JsonProperty("authorization", Order = 4)]
        [StringLength(140)]
        public string Authorization { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxRecord" z pliku XML.
    /// </summary>
    public sealed class TaxRecord
    {
        /// <summary>
        /// Pole: Type.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("type", Order = 1)]
        [StringLength(35)]
        public string Type { get; set; }

        /// <summary>
        /// Pole: Category.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("category", Order = 2)]
        [StringLength(35)]
        public string Category { get; set; }

        /// <summary>
        /// Pole: CategoryDetails.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("categoryDetails", Order = 3)]
        [StringLength(35)]
        public string CategoryDetails { get; set; }

        /// <summary>
        /// Pole: DebtorStatus.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("debtorStatus", Order = 4)]
        [StringLength(35)]
        public string DebtorStatus { get; set; }

        /// <summary>
        /// Pole: CertificateId.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("certificateId", Order = 5)]
        [StringLength(35)]
        public string CertificateId { get; set; }

        /// <summary>
        /// Pole: FormsCode.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("formsCode", Order = 6)]
        [StringLength(35)]
        public string FormsCode { get; set; }

        /// <summary>
        /// Pole: Period.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("period", Order = 7)]
        public TaxPeriod3 Period { get; set; }

        /// <summary>
        /// Pole: TaxableBaseAmount.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("taxableBaseAmount", Order = 8)]
        public TaxAmount3 TaxableBaseAmount { get; set; }

        /// <summary>
        /// Pole: TaxAmount.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("taxAmount", Order = 9)]
        public TaxAmount3 TaxAmount { get; set; }

        /// <summary>
        /// Pole: Details.
        /// Xml sprowadzania do modelu: TaxRecord z xml.
        /// </summary>
        [JsonProperty("details", Order = 10)]
        public TaxRecordDetails3 Details { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxPeriod3" z pliku XML.
    /// </summary>
    public sealed class TaxPeriod3
    {
        /// <summary>
        /// Pole: Year.
        /// Xml sprowadzania do modelu: TaxPeriod3 z xml.
        /// </summary>
        [JsonProperty("year", Order = 1)]
        public Nullable<DateTime> Year { get; set; }

        /// <summary>
        /// Pole: Type.
        /// Xml sprowadzania do modelu: TaxPeriod3 z xml.
        /// </summary>
        [JsonProperty("type", Order = 2)]
        [StringLength(35)]
        public string Type { get; set; }

        /// <summary>
        /// Pole: FromToDate.
        /// Xml sprowadzania do modelu: TaxPeriod3 z xml.
        /// </summary>
        [JsonProperty("fromToDate", Order = 3)]
        public DatePeriod FromToDate { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "DatePeriod" z pliku XML.
    /// </summary>
    public sealed class DatePeriod
    {
        /// <summary>
        /// Pole: FromDate.
        /// Xml sprowadzania do modelu: DatePeriod z xml.
        /// </summary>
        [JsonProperty("fromDate", Order = 1)]
        public Nullable<DateTime> FromDate { get; set; }

        /// <summary>
        /// Pole: ToDate.
        /// Xml sprowadzania do modelu: DatePeriod z xml.
        /// </summary>
        [JsonProperty("toDate", Order = 2)]
        public Nullable<DateTime> ToDate { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxAmount3" z pliku XML.
    /// </summary>
    public sealed class TaxAmount3
    {
        /// <summary>
        /// Pole: Rate.
        /// Xml sprowadzania do modelu: TaxAmount3 z xml.
        /// </summary>
        [JsonProperty("rate", Order = 1)]
        public Nullable<decimal> Rate { get; set; }

        /// <summary>
        /// Pole: TaxableBaseAmount.
        /// Xml sprowadzania do modelu: TaxAmount3 z xml.
        /// </summary>
        [JsonProperty("taxableBaseAmount", Order = 2)]
        public ActiveOrHistoricCurrencyAndAmount TaxableBaseAmount { get; set; }

        /// <summary>
        /// Pole: TotalAmount.
        /// Xml sprowadzania do modelu: TaxAmount3 z xml.
        /// </summary>
        [JsonProperty("totalAmount", Order = 3)]
        public ActiveOrHistoricCurrencyAndAmount TotalAmount { get; set; }

        /// <summary>
        /// Pole: Details.
        /// Xml sprowadzania do modelu: TaxAmount3 z xml.
        /// </summary>
        [JsonProperty("details", Order = 4)]
        public IReadOnlyList<TaxRecordDetails3> Details { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "TaxRecordDetails3" z pliku XML.
    /// </summary>
    public sealed class TaxRecordDetails3
    {
        /// <summary>
        /// Pole: Period.
        /// Xml sprowadzania do modelu: TaxRecordDetails3 z xml.
        /// </summary>
        [JsonProperty("period", Order = 1)]
        public TaxPeriod3 Period { get; set; }

        /// <summary>
        /// Pole: Amount.
        /// Xml sprowadzania do modelu: TaxRecordDetails3 z xml.
        /// </summary>
        [JsonProperty("amount", Order = 2)]
        public ActiveOrHistoricCurrencyAndAmount Amount { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "RemittanceLocation" z pliku XML.
    /// </summary>
    public sealed class RemittanceLocation
    {
        /// <summary>
        /// Pole: RemittanceId.
        /// Xml sprowadzania do modelu: RemittanceLocation z xml.
        /// </summary>
        [JsonProperty("remittanceId", Order = 1)]
        [Required]
        [StringLength(35)]
        public string RemittanceId { get; set; }

        /// <summary>
        /// Pole: Details.
        /// Xml sprowadzania do modelu: RemittanceLocation z xml.
        /// </summary>
        [JsonProperty("details", Order = 2)]
        public IReadOnlyList<RemittanceLocationData> Details { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "RemittanceLocationData" z pliku XML.
    /// </summary>
    public sealed class RemittanceLocationData
    {
        /// <summary>
        /// Pole: Method.
        /// Xml sprowadzania do modelu: RemittanceLocationData z xml.
        /// </summary>
        [JsonProperty("method", Order = 1)]
        [Required]
        [StringLength(4)]
        public string Method { get; set; }

        /// <summary>
        /// Pole: ElectronicAddress.
        /// Xml sprowadzania do modelu: RemittanceLocationData z xml.
        /// </summary>
        [JsonProperty("electronicAddress", Order = 2)]
        [StringLength(2048)]
        public string ElectronicAddress { get; set; }

        /// <summary>
        /// Pole: PostalAddress.
        /// Xml sprowadzania do modelu: RemittanceLocationData z xml.
        /// </summary>
        [JsonProperty("postalAddress", Order = 3)]
        public NameAndAddress PostalAddress { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "DocumentLineInformation" z pliku XML.
    /// </summary>
    public sealed class DocumentLineInformation
    {
        /// <summary>
        /// Pole: Identification.
        /// Xml sprowadzania do modelu: DocumentLineInformation z xml.
        /// </summary>
        [JsonProperty("identification", Order = 1)]
        [Required]
        public IReadOnlyList<DocumentLineIdentification> Identification { get; set; }

        /// <summary>
        /// Pole: Description.
        /// Xml sprowadzania do modelu: DocumentLineInformation z xml.
        /// </summary>
        [JsonProperty("description", Order = 2)]
        [StringLength(2048)]
        public string Description { get; set; }

        /// <summary>
        /// Pole: Amount.
        /// Xml sprowadzania do modelu: DocumentLineInformation z xml.
        /// </summary>
        [JsonProperty("amount", Order = 3)]
        public RemittanceAmount Amount { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "DocumentLineIdentification" z pliku XML.
    /// </summary>
    public sealed class DocumentLineIdentification
    {
        /// <summary>
        /// Pole: Type.
        /// Xml sprowadzania do modelu: DocumentLineIdentification z xml.
        /// </summary>
        [JsonProperty("type", Order = 1)]
        [Required]
        public DocumentLineType Type { get; set; }

        /// <summary>
        /// Pole: Number.
        /// Xml sprowadzania do modelu: DocumentLineIdentification z xml.
        /// </summary>
        [JsonProperty("number", Order = 2)]
        [Required]
        [StringLength(35)]
        public string Number { get; set; }

        /// <summary>
        /// Pole: RelatedDate.
        /// Xml sprowadzania do modelu: DocumentLineIdentification z xml.
        /// </summary>
        [JsonProperty("relatedDate", Order = 3)]
        public Nullable<DateTime> RelatedDate { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "DocumentLineType" z pliku XML.
    /// </summary>
    public sealed class DocumentLineType
    {
        /// <summary>
        /// Pole: CodeOrProprietary.
        /// Xml sprowadzania do modelu: DocumentLineType z xml.
        /// </summary>
        [JsonProperty("codeOrProprietary", Order = 1)]
        [Required]
        public DocumentLineTypeChoice CodeOrProprietary { get; set; }

        /// <summary>
        /// Pole: Issuer.
        /// Xml sprowadzania do modelu: DocumentLineType z xml.
        /// </summary>
        [JsonProperty("issuer", Order = 2)]
        [StringLength(35)]
        public string Issuer { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "DocumentLineTypeChoice" z pliku XML.
    /// </summary>
    public sealed class DocumentLineTypeChoice
    {
        /// <summary>
        /// Pole: Code.
        /// Xml sprowadzania do modelu: DocumentLineTypeChoice z xml.
        /// </summary>
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        /// <summary>
        /// Pole: Proprietary.
        /// Xml sprowadzania do modelu: DocumentLineTypeChoice z xml.
        /// </summary>
        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "Garnishment" z pliku XML.
    /// </summary>
    public sealed class Garnishment
    {
        /// <summary>
        /// Pole: Type.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("type", Order = 1)]
        [Required]
        public GarnishmentTypeChoice Type { get; set; }

        /// <summary>
        /// Pole: Garnishee.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("garnishee", Order = 2)]
        public PartyIdentification Garnishee { get; set; }

        /// <summary>
        /// Pole: Administrator.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("administrator", Order = 3)]
        public PartyIdentification Administrator { get; set; }

        /// <summary>
        /// Pole: ReferenceNumber.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("referenceNumber", Order = 4)]
        [StringLength(35)]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Pole: Date.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("date", Order = 5)]
        public Nullable<DateTime> Date { get; set; }

        /// <summary>
        /// Pole: RemittedAmount.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("remittedAmount", Order = 6)]
        public ActiveOrHistoricCurrencyAndAmount RemittedAmount { get; set; }

        /// <summary>
        /// Pole: FamilyMedicalInsuranceIndicator.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("familyMedicalInsuranceIndicator", Order = 7)]
        public Nullable<bool> FamilyMedicalInsuranceIndicator { get; set; }

        /// <summary>
        /// Pole: EmployeeTerminationIndicator.
        /// Xml sprowadzania do modelu: Garnishment z xml.
        /// </summary>
        [JsonProperty("employeeTerminationIndicator", Order = 8)]
        public Nullable<bool> EmployeeTerminationIndicator { get; set; }
    }

    /// <summary>
    /// Model klasy dla znacznika "GarnishmentTypeChoice" z pliku XML.
    /// </summary>
    public sealed class GarnishmentTypeChoice
    {
        /// <summary>
        /// Pole: Code.
        /// Xml sprowadzania do modelu: GarnishmentTypeChoice z xml.
        /// </summary>
        [JsonProperty("code", Order = 1)]
        [StringLength(4)]
        public string Code { get; set; }

        /// <summary>
        /// Pole: Proprietary.
        /// Xml sprowadzania do modelu: GarnishmentTypeChoice z xml.
        /// </summary>
        [JsonProperty("proprietary", Order = 2)]
        [StringLength(35)]
        public string Proprietary { get; set; }
    }

    /// <summary>
    /// Konwerter JSON serializujący wartości decimal z dokładnie 2 miejscami po kropce.
    /// Zapobiega zaokrąglaniom wykonywanym przez Newtonsoft.Json.
    /// </summary>
    public class TwoDecimalPlacesConverter : JsonConverter
    {
        /// <summary>
        /// Określa czy konwerter obsługuje dany typ.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // Covers both decimal and decimal?. A nullable property is checked with its declared
            // type decimal?, so without the second test it would not use this converter.
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        /// <summary>
        /// Zapisuje wartość decimal jako JSON z dokładnie 2 miejscami po kropce.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null decimal? is written as JSON null, not as "0.00".
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // The unboxing cast works for both types: a non-null decimal? is boxed as a plain
            // decimal.
            decimal decimalValue = (decimal)value;
            // The value is written raw, unquoted, always with a dot and exactly two decimals and
            // no thousands separators. For example, 12.5m gives 12.50, 3m gives 3.00, 2.349m gives
            // 2.35 and -0.5m gives -0.50.
            writer.WriteRawValue(decimalValue.ToString("0.00", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Odczytuje wartość decimal z JSON.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JSON null is accepted only for decimal?. For a plain decimal it fails instead of
            // becoming 0.
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(decimal?))
                    return null;
                throw new JsonSerializationException("Cannot convert null value to decimal.");
            }

            // reader.Value holds whatever type the reader produced: a double for floats unless the
            // reader parses floats as decimal, a long for integers. The result keeps the precision
            // of that type.
            if (reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer)
            {
                return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
            }

            // Quoted numbers are accepted as well. An empty string gives null only for decimal?;
            // for a plain decimal it reaches decimal.Parse and throws FormatException.
            if (reader.TokenType == JsonToken.String)
            {
                string str = (string)reader.Value;
                if (string.IsNullOrEmpty(str) && objectType == typeof(decimal?))
                    return null;
                // The default number style allows the invariant thousands separator, so "1,250.75"
                // gives 1250.75 and "12,50" gives 1250.
                return decimal.Parse(str, CultureInfo.InvariantCulture);
            }

            // Any other token, such as a boolean, object or array, is rejected, and the message
            // names the token type.
            throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing decimal.");
        }
    }
}
