using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Interface for the operations that are common between import/export bank file formats.
    /// </summary>
    public interface IBankFileFormat : IBankFormat, IIdentifiable
    {
        /// <summary>
        /// Gets the supported file name extensions.
        /// </summary>
        /// <remarks>Example: { "*.txt", "*.ddl" }.</remarks>
        string[] FileNameExtensions { get; }
    }
}
