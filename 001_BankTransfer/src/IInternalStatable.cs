/*
 * Declares a settable internal state identifier for documents that carry one.
 */
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Dokument ze stanem wewnętrznym.</summary>
    public interface IInternalStatable
    {
        IIdentifier InternalStateId { get; set; }
    }
}
