using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Dokument systemu bankowego powiązany z rachunkiem bankowym firmy.</summary>
    public interface IBankDocument
    {
        /// <summary>
        /// Identifier of the company bank account the document belongs to.
        /// </summary>
        IIdentifier BankAccountElementId { get; set; }
    }
}
