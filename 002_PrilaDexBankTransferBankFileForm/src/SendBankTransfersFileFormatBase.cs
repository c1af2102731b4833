/*
 * Base for bank transfer export formats. Derived classes write each transfer type to the stream;
 * this class splits transfers into files, names and creates those files, and records each transfer
 * as sent. SendBankTransfersToBank drives the work: for each file it takes an export number,
 * creates the file and opens a TransScope, then marks and saves each transfer with an XML
 * attachment. When the file limit is reached it calls ExportDocumentsToBankFile, which sets
 * Stream, writes the header and dispatches each document to the matching Export method. Progress
 * is reported through TransfersSent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PrilaDex.BankTransfer.Service;
using PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries;
using PrilaDex.Tools;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public abstract class SendBankTransfersFileFormatBase : IBankSystemPart, ISupportedBankTransferTypesInfo
    {
        #region Format description

        public abstract string FormatName { get; }

        public abstract string BankName { get; }

        public virtual string[] BankSystemComplements
        {
            get
            {
                return new string[0];
            }
        }

        public virtual IEnumerable<System.Type> SupportedBankTransferTypes
        {
            get
            {
                // The currency type is not listed here, even though ExportDocumentsToBankFile
                // dispatches currency documents.
                return new Type[] { typeof(BankTransferPlainDocument),  typeof(BankTransferUsDocument),  typeof(BankTransferZusDocument) };
            }
        }


        public override string ToString()
        {
            return FormatName;
        }

        #endregion

        #region Stream handling

        /// <summary>
        /// Holds a stream only while ExportDocumentsToBankFile runs; it is reset to null in that
        /// method's finally block.
        /// </summary>
        private Stream stream;

        public virtual Stream Stream
        {
            set { stream = value; }
        }

        public string Filename
        {
            get
            {
                // Returns a name only when the current stream is a FileStream, and an empty string
                // otherwise, including outside an export.
                var fs = stream as FileStream;
                return fs != null
                           ? fs.Name
                           : String.Empty;
            }
        }

        public int ExportedDocumentCount { get; private set; }

        #endregion

        #region File export

        public abstract IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document);

        public abstract IResult ExportBankTransferUsDocument(BankTransferUsDocument document);

        public abstract IResult ExportBankTransferZusDocument(BankTransferZusDocument document);
        

        /// <summary>
        /// By default this returns a result carrying a message that currency export is not
        /// implemented; override it to support currency transfers.
        /// </summary>
        public virtual IResult ExportBankTransferCurrencyDocument(BankTransferCurrencyDocument document)
        {
            return new CResult("Eksport przelewów walutowych do pliku nie jest zaimplementowany.");
        }

        /// <summary>
        /// By default this writes nothing. A header failure stops ExportDocumentsToBankFile before
        /// any document is written.
        /// </summary>
        public virtual IResult ExportDocumentsToBankFileHeader(ICollection<BankTransferDocument> documents)
        {
            return new CResult("Nagłówek");
        }

        /// <summary>
        /// Currency documents are first wrapped together with the principal account's SWIFT_BIC.
        /// Each document then goes to the first Export method whose type matches, in the order
        /// plain, US, ZUS, currency. A failed check does not break the loop. ExportedDocumentCount
        /// rises for every document, including those that failed or matched no type.
        /// </summary>
        public virtual IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents, IBankAccount principalBankAccount, Stream stream)
        {
            CResult result = new CResult("Eksport dokumentów przelewów do strumienia");
            try
            {
                var documentsArray = documents.Select(i => 
                {
                    if (i is BankTransferCurrencyDocument)
                    {
                        return new BankTransferCurrencyDocumentWithIBAN(i as BankTransferCurrencyDocument, principalBankAccount.SWIFT_BIC);
                    }
                    else
                        return i;
                }).ToArray();
                
                Stream = stream;
                ExportedDocumentCount = 0;

                result.Check(ExportDocumentsToBankFileHeader(documentsArray));
                if (result.Success)
                {
                    foreach (BankTransferDocument document in documentsArray)
                    {
                        if (document is BankTransferPlainDocument)
                        {
                            result.Check(ExportBankTransferPlainDocument(document as BankTransferPlainDocument));
                        }
                        else if (document is BankTransferUsDocument)
                        {
                            result.Check(ExportBankTransferUsDocument(document as BankTransferUsDocument));
                        }
                        else if (document is BankTransferZusDocument)
                        {
                            result.Check(ExportBankTransferZusDocument(document as BankTransferZusDocument));
                        }
                        else if (document is BankTransferCurrencyDocument)
                        {
                            result.Check(ExportBankTransferCurrencyDocument(document as BankTransferCurrencyDocument));
                        }

                        ExportedDocumentCount++;
                    }
                }                
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            finally
            {
                Stream = null;
            }

            return result;
        }

        public virtual string[] FileNameExtensions
        {
            get
            {
                return new string[] { ".pli" };
            }
        }

        #endregion

        #region Sending bank transfers to bank
        public string PrepareTransferNewFilePath(IBankAccount bankAccount, int exportNumber)
        {
            // Environment variables in the transfers folder are expanded, and the folder is
            // created if it is missing.
            string targetPath = Environment.ExpandEnvironmentVariables(bankAccount.TransfersFolder);
            FBankFormatPlugin.CreateDirectoryIfNotExists(targetPath);

            var fileExtensions = FileNameExtensions;
            string fileExtension = fileExtensions[0];
            // Builds
            // "<folder>/<AccountName>_<exportNumber>p_<year>r<month>m<day>d_<hour>g<minute>m<second>s<extension>"
            // from the current time and the first extension. For export number 7 and ".pli" the
            // name starts "<AccountName>_7p_" and ends in ".pli".
            string newFile = string.Format("{0}_{1}p_{2:yyyy}r{2:MM}m{2:dd}d_{2:HH}g{2:mm}m{2:ss}s{3}", targetPath + Path.DirectorySeparatorChar + bankAccount.AccountName,
                                                                                                             exportNumber,
                                                                                                             SCTDateTime.Now,
                                                                                                             fileExtension);
            return newFile;
        }

        /// <summary>
        /// Validates both arguments. On success it returns an empty SendTransfersParameters; on
        /// failure sendParameters stays null.
        /// </summary>
        public IResult PrepareToSendBankTransfersToBank(IBankAccount bankAccount, ICollection<BankTransferDocument> transfers, out SendTransfersParameters sendParameters)
        {
            sendParameters = null;

            var result = SCTParamsValidator.Validate("Przygotowanie do wysłania przelewów do banku",
                                                      new CParamValidator("bankAccount", bankAccount),
                                                      new CParamValidator("transfers", transfers));

            if (!result)
                return result;

            sendParameters = new SendTransfersParameters();
            return result;
        }

        public IResult SendBankTransfersToBank(IBankAccount bankAccount, ICollection<BankTransferDocument> transfers, SendTransfersParameters sendParameters)
        {
            CResult result = SCTParamsValidator.Validate("Wysłanie przelewów do banku",
                                                             new CParamValidator("bankAccount", bankAccount),
                                                             new CParamValidator("transfers", transfers),
                                                             new CParamValidator("sendParameters", sendParameters));


            if (!result)
                return result;

            try
            {
                var fileExtensions = FileNameExtensions;
                // Checked up front because PrepareTransferNewFilePath indexes the first extension.
                if (fileExtensions == null || fileExtensions.Length < 1)
                {
                    throw new Exception(string.Format("Nie zdefiniowano rozszerzenia plików przelewów dla formatu {0}", FormatName));
                }

                // A batch is written out when its count equals this limit. A limit of zero or less
                // never equals a positive count, so all transfers then go into one file written in
                // the finally block.
                int docsLimitInFile = bankAccount.BankSystem.MaximumTransfersQuantityInFile;
                int series = 0;
                List<BankTransferDocument> inFileTransfers = new List<BankTransferDocument>();
                int exportNumber = 0;
                string filePath = string.Empty;
                TransScope t = null;
                Stream stream = null;
                // group collects only the outcome of the file currently being written. It is
                // replaced when the next file starts, and the finally block copies it into result.
                CResult group = new CResult("Wysyłanie paczki przelewów");

                try
                {
                    foreach (BankTransferDocument transfer in transfers)
                    {
                        // A file is opened lazily: the first transfer after a closed file takes a
                        // new export number, creates the file and opens a fresh TransScope.
                        if (stream == null)
                        {
                            group = new CResult("Wysyłanie paczki przelewów");
                            group.CheckAndVerify(FBankTransfer.GetNextExportNumber(out exportNumber));
                            
                            filePath = PrepareTransferNewFilePath(bankAccount, exportNumber);
                            stream = File.Create(filePath);

                            t = new TransScope();
                        }
                        // The static lock object and the per-transfer scope together serialize the
                        // marking of each transfer as sent.
                        lock (FBankTransfer.SendingTransferLockScope.LockObj)
                        {
                            using (new FBankTransfer.SendingTransferLockScope(transfer))
                            {
                                transfer.ExportId = exportNumber;
                                transfer.InternalStateId = new CIdentifier(Statuses.Elements.Sent.Guid);

                                // A failure while preparing the reference number or while saving
                                // stops the whole loop. The finally block then flushes and deletes
                                // the current file.
                                if (!group.Check(bankAccount.BankSystem.TransferOutFormat.PrepareBankTransferReferenceNumber(transfer)))
                                    break;


                                // The transfer is serialized to XML and attached as a "sent"
                                // snapshot before it is saved, so the saved record carries the
                                // exported data.
                                StringBuilder stringBuilder = new StringBuilder();
                                using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder))
                                {
                                    transfer.WriteXml(xmlWriter);
                                    xmlWriter.Flush();

                                    using (MemoryStream memStream = new MemoryStream(XmlEncodingUtilities.ConvertToBytes(stringBuilder.ToString())))
                                    {
                                        transfer.AddAttachment(new Documents.Attachment(Documents.AttachmentType.Default,
                                                                                         "Przelew wysłany.xml",
                                                                                         Documents.AttachmentContentType.XmlDocument,
                                                                                         memStream,
                                                                                         "Dane przelewu wysłane do pliku"));
                                    }

                                }

                                if (!group.Check(FBankTransfer.SaveBankTransfer(transfer)))
                                    break;

                                inFileTransfers.Add(transfer);
                                series++;
                            }
                        }
                        // A full batch is exported, its scope is completed and disposed, and its
                        // file is closed before the batch list is cleared. The next transfer
                        // therefore opens a new file.
                        if (inFileTransfers.Count == docsLimitInFile)
                        {
                            if (!group.Check(ExportDocumentsToBankFile(inFileTransfers, bankAccount, stream)))
                                break;

                            t.Complete();
                            t.Dispose();
                            t = null; //do not move further: this is about being insensitive to TransScope being accidentially used after destroyed

                            stream.Close();
                            stream = null;
                            filePath = string.Empty;

                            if (TransfersSent != null)
                            {
                                // Progress is 100 times the number of transfers processed, divided
                                // by the total. With 5 transfers and a limit of 2, the first full
                                // file reports 40.
                                TransfersSent(this, new BankTransfersSentEventArgs(100.0 * series / transfers.Count,
                                                                                    inFileTransfers));
                            }

                            inFileTransfers.Clear();
                        }
                        else if (TransfersSent != null)
                        {
                                // Below the limit, progress is still reported, passing the partial
                                // batch.
                                TransfersSent(this, new BankTransfersSentEventArgs(100.0 * series / transfers.Count,
                                                                                    inFileTransfers));
                        }
                    }
                }
                catch (Exception ex)
                {
                    group.Add(ex);
                }
                finally
                {
                    // A file still open here holds a partial batch, or one interrupted by a
                    // failure. Its transfers are exported before the file is closed, whatever the
                    // outcome.
                    if (stream != null)
                    {
                        group.Check(ExportDocumentsToBankFile(inFileTransfers, bankAccount, stream));
                        stream.Close();
                    }

                    if (group.Success)
                    {
                        if (t != null)
                        {
                            t.Complete();
                        }
                    }
                    else
                    {
                        // On failure the current file is deleted and the export number is
                        // reported. Files completed earlier in the loop stay in place.
                        if (File.Exists(filePath))
                            File.Delete(filePath);
                        
                        group.Add(new BankTransferException("Nie udało się wysłać paczki przelewów nr {0}", exportNumber));
                    }

                    if (t != null)
                    {
                        // The scope is disposed whether or not it was completed.
                        t.Dispose();
                    }

                    // The final progress event is raised only for a successful, non-empty last
                    // batch.
                    if (group.Success && inFileTransfers.Count > 0 && TransfersSent != null)
                    {
                        TransfersSent(this, new BankTransfersSentEventArgs(100.0 * series / transfers.Count,
                                                                            inFileTransfers));
                    }

                    result.Check(group);
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }


            return result;            
        }

        public event ResultEventHandler<BankTransfersSentEventArgs> TransfersSent;
        #endregion

        #region helper misc methods

        /// <summary>
        /// Builds the split-payment string with the amount to two decimals in pl-PL format, which
        /// uses a comma. For example, 123.4m with "A1" and "B2" gives
        /// "/VAT/123,40/IDC/A1/INV/B2/TXT/".
        /// </summary>
        public static string GetSplitPaymentCanonicalString(decimal vatTransferAmount, string vatTransferNIP, string vatTransferInvoiceNumber)
        {
            return string.Format("/VAT/{0}/IDC/{1}/INV/{2}/TXT/", vatTransferAmount.ToString("0.00", CultureInfo.CreateSpecificCulture("pl-PL")), vatTransferNIP, vatTransferInvoiceNumber);
        }
       
        #endregion
    }
}
