namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Parametr formatu w systemie bankowym: właściwość formatu oznaczona atrybutem BankSystemParameter i jej wartość jako tekst.
    /// </summary>
    public class BankSystemParameter
    {
        /// <summary>
        /// ApplyBankSystemParameters looks the format property up again by this exact name.
        /// </summary>
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }
        public EntryScopeEnum EntryScope { get; set; }
        public string Value { get; set; }
        public string ValueDefault { get; set; }
        /// <summary>
        /// The scan sets Value, ValueDefault and ValueLast to the same text.
        /// </summary>
        public string ValueLast { get; set; }
        public string ErrorText { get; set; }
    }
}
