/*
 * Describes which statement and payment endpoints the bank service offers, and which banks and
 * source/target format combinations each one supports, as plain Json.NET data classes.
 * DeserializeApiRoot turns a JSON document into the root object, and the nested types mirror its
 * shape: endpoints, then per-endpoint path and bank list, then per-bank combinations. JsonProperty
 * maps every key explicitly, so renaming a C# property does not change the JSON key it reads.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PrilaDex.BankTransfer.Service.BankService
{
    public class CompatibilityMatrix
    {
        /// <summary>
        /// Not nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("apiVersion")]
        public string ApiVersion { get; set; }

        [JsonProperty("endpoints")]
        public Endpoints Endpoints { get; set; }

        /// <summary>
        /// Missing keys leave properties at their defaults, such as null lists and zero counts;
        /// malformed text throws a JsonException.
        /// </summary>
        public static CompatibilityMatrix DeserializeApiRoot(string json)
        {
            return JsonConvert.DeserializeObject<CompatibilityMatrix>(json);
        }
    }

    /// <summary>
    /// Statement and payment use separate types with identical members, so code written for one
    /// cannot take the other.
    /// </summary>
    public class Endpoints
    {
        [JsonProperty("statement")]
        public EndpointStatement Statement { get; set; }

        [JsonProperty("payment")]
        public EndpointPayment Payment { get; set; }
    }

    public class EndpointStatement
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("supportedBanks")]
        public List<SupportedBank> SupportedBanks { get; set; }

        /// <summary>
        /// Taken as given in the JSON; nothing here checks it against the SupportedBanks count.
        /// </summary>
        [JsonProperty("totalSupportedBanks")]
        public int TotalSupportedBanks { get; set; }
    }

    public class EndpointPayment
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("supportedBanks")]
        public List<SupportedBank> SupportedBanks { get; set; }

        [JsonProperty("totalSupportedBanks")]
        public int TotalSupportedBanks { get; set; }
    }

    public class SupportedBank
    {
        [JsonProperty("bankId")]
        public string BankId { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("supportedCombinations")]
        public List<SupportedCombination> SupportedCombinations { get; set; }

        [JsonProperty("supportedSourceFormats")]
        public List<string> SupportedSourceFormats { get; set; }

        [JsonProperty("supportedTargetFormats")]
        public List<string> SupportedTargetFormats { get; set; }

        [JsonProperty("requiredParameters")]
        public List<string> RequiredParameters { get; set; }

        [JsonProperty("optionalParameters")]
        public List<string> OptionalParameters { get; set; }
    }

    public class SupportedCombination
    {
        [JsonProperty("uniqueId")]
        public string UniqueId { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("sourceFormat")]
        public string SourceFormat { get; set; }

        [JsonProperty("targetFormat")]
        public string TargetFormat { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Read independently of DeprecatedAt; nothing here keeps the flag and the date consistent.
        /// </summary>
        [JsonProperty("isDeprecated")]
        public bool IsDeprecated { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays null instead of becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("introducedAt")]
        public DateTime? IntroducedAt { get; set; }

        [JsonProperty("deprecatedAt")]
        public DateTime? DeprecatedAt { get; set; }
    }
}
