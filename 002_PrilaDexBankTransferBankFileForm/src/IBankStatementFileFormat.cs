using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;
using System.Collections.Generic;
using System.IO;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Interface for the bank statements import bank file format.
    /// </summary>
    public interface IBankStatementFileFormat : IBankFileFormat, IBankStatementsReceiveFormat
    {
        /// <summary>
        /// Imports the bank statements and intra day documents from the bank file.
        /// </summary>
        /// <param name="statements">Outputs the documents collection of type: BankStatementDocument.</param>
        /// <param name="intraDays">Outputs the documents collection of type: BankIntraDayDocument.</param>
        /// <param name="stream">The stream to read the documents from.</param>
        /// <returns><see cref="IResult"/>.</returns>
        IResult ImportDocumentsFromBankFile(out ICollection<BankStatementDocument> statements, out ICollection<BankIntraDayDocument> intraDays, Stream stream);
    }
}
