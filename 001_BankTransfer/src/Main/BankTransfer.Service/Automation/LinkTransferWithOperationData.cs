namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Data dla zadania EP powiązania transferu z operacją bankową
    /// </summary>
    public class LinkTransferWithOperationData : Lorvomex.Common.Defs.IIdentifiable
    {
        /// <summary>
        /// Identyfikator operacji 
        /// </summary>
        public Lorvomex.Common.Defs.IIdentifier Id { get; set; }
    }
}
