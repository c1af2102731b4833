namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Data dla zadania EP powiązania transferu z operacją bankową
    /// </summary>
    public class LinkTransferWithOperationData : Symfonia.Common.Defs.IIdentifiable
    {
        /// <summary>
        /// Identyfikator operacji 
        /// </summary>
        public Symfonia.Common.Defs.IIdentifier Id { get; set; }
    }
}
