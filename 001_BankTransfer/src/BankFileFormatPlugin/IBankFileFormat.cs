using System.Collections.Generic;
using System.IO;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Adds to IBankFormat only the file name extensions the format handles. Format name and bank
    /// name still come from IBankFormat.
    /// </summary>
    public interface IBankFileFormat : IBankFormat
    {
        /// <summary>
        /// File name extensions for which format is dedicated
        /// </summary>
        string[] FileNameExtensions { get; }
    }

    /// <summary>
    /// A file-based transfer format. It keeps the full send contract and adds a direct export of
    /// documents into a stream that the caller supplies.
    /// </summary>
    public interface IBankTransferFileFormat : IBankFileFormat, IBankTransfersSendFormat
    {
        /// <summary>
        /// Tworzy docDefs, zwraca je w tak zwanym out (w ramach metody), czyli na zewnątrz.
        /// Bazową wersje dokumentów-definicji (sprzed eksportu i bez uzupełnienia numerami plików przelewowych) zwraca w tak zwanym out.
        /// Nadaje dokumentom nowy numer kolejny przelewu i uzupełnia je tym numerem.
        /// Tworzy strumień i zapuszcza do niego rekordy z definicji.
        /// </summary>
        /// <param name="documents"></param>
        /// <param name="principalBankAccount"></param>
        /// <param name="stream"></param>        
        /// <returns>Resultem będzie Ok lub Error z opisem problemu</returns>
        IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents,
            IBankAccount principalBankAccount, 
            Stream stream);
    }

    /// <summary>
    /// A file-based statement format. Both collections are out parameters, so every return path
    /// assigns them, including an Error result.
    /// </summary>
    public interface IBankStatementFileFormat : IBankFileFormat, IBankStatementsReceiveFormat
    {
        /// <summary>
        /// Zapuszcza po strumieniu z danymi i z metadanymi wg struktury pliku wyciągu.
        /// Na wyjściu katalogi z wyciągami i intradniami.
        /// Zwraca resul z Ok lub kodem błędu.
        /// </summary>
        /// <param name="statements"></param>
        /// <param name="intraDays"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        IResult ImportDocumentsFromBankFile(out ICollection<BankStatementDocument> statements, 
            out ICollection<BankIntraDayDocument> intraDays, 
            Stream stream);
    }
}
