// Receive parameters of the file formats: the chosen statement file and its attachments.
using System.Collections.Generic;
using System.IO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    /// <summary>
    /// Statement-receive parameters that add the picked statement file and its attachment files to
    /// the bank account and mode flag kept by the base class.
    /// </summary>
    public class ReceiveStatementDocumentFilesParameters : ReceiveStatementsParameters
    {
        /// <summary>
        /// Both files are stored exactly as passed and are not checked for null or existence; the
        /// attachments collection is kept by reference, so later changes by the caller show through
        /// AttachmentsFiles.
        /// </summary>
        public ReceiveStatementDocumentFilesParameters(FileInfo documentFile, ICollection<FileInfo> attachmentsFiles, IBankAccount bankAccount, bool modeStatements)
            : base(bankAccount, modeStatements)
        {
            DocumentFile = documentFile;
            AttachmentsFiles = attachmentsFiles;
        }

        public FileInfo DocumentFile { get; private set; }

        public ICollection<FileInfo> AttachmentsFiles { get; private set; }
    }
}
