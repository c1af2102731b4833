using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrilaDex.BankTransfer.Service.BankService
{
    /// <summary>
    /// KIR
    /// </summary>
    [JsonConverter(typeof (StringEnumConverter))]
    public enum CreditDebitCode
    {
        /// <summary>
        /// Uznanie
        /// </summary>
        [EnumMember(Value = "CRDT")] CRDT,
        /// <summary>
        /// Obciążenie
        /// </summary>
        [EnumMember(Value = "DBIT")] DBIT
    }

    /// <summary>
    /// KIR
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PaymentMethod
    {
        /// <summary>
        /// Czek
        /// </summary>
        [EnumMember(Value = "CHK")]
        CHK,
        /// <summary>
        /// Przelew
        /// </summary>
        [EnumMember(Value = "TRF")]
        TRF,
        /// <summary>
        /// Trasfer
        /// </summary>
        [EnumMember(Value = "TRA")]
        TRA
    }
}
