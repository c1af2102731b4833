using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;
using System.Collections.Generic;
using System.IO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Interface for the bank transfers export bank file format.
    /// </summary>
    public interface IBankTransferFileFormat : IBankFileFormat, IBankTransfersSendFormat
    {
        /// <summary>
        /// Exports a collection of bank tansfer documents to the given stream.
        /// </summary>
        /// <param name="documents">The documents to save to the bank file.</param>
        /// <param name="principalBankAccount">The selected principal bank account, used for storing in the file as the account transfers are exported from.</param>
        /// <param name="stream">The stream to write the documents to.</param>
        /// <returns><see cref="IResult"/>.</returns>
        IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents, IBankAccount principalBankAccount, Stream stream);
    }
}
