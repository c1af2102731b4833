/*
 * Writes bank transfer documents as one space-separated text record each, encoded in code page
 * 1250, for an NBP VideoTEL export. The constructor fills a dictionary that maps each FieldName to
 * a delegate producing that field's text. The three per-type export methods read the same fields
 * from it in the same order, pass most of them through ExportFieldFormatterVideoTEL.FormatAsText,
 * and close each record with the formatter's newline. ExportDocumentsToBankFile attaches the
 * caller's stream for the whole run, dispatches each document by its runtime type, and writes a
 * two-line header before every US or ZUS document. SendBankTransfersToBank splits a batch by type
 * and passes each group to the base class on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BankTransfer.BankFileFormatPlugin.Beta.NBP.Formatters;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace BankTransfer.BankFileFormatPlugin.Beta.NBP
{
    public class Export_VideoTEL_NBP : Export_PLI_Base, IBankTransferFileFormat
    {
        public override string FormatName => "NBP VideoTEL - TXT (Beta)";
        public override string BankName => "Narodowy Bank Polski";

        public override string[] BankSystemComplements
        {
            get { return new string[] { " (Beta)" }; }
        }

        /// <summary>
        /// Per-field text producers keyed by FieldName. They are filled once in the constructor and
        /// only read afterwards. DR, RN, Pr and KB never get an entry, so indexing with them throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<FieldName, Func<BankTransferDocument, string>> fieldFormaters;
        /// <summary>
        /// One formatter instance shared by the export methods and by the delegates in
        /// fieldFormaters.
        /// </summary>
        private ExportFieldFormatterVideoTEL fieldFormatter;

        /// <summary>
        /// Each read of Id wraps this fixed Guid in a new CIdentifier, and the setter ignores the
        /// value it is given.
        /// </summary>
        private Guid formatGuid = new Guid("{C83EBD4C-AD20-4787-B01B-611070B5F2FF}");
        public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }


        public Export_VideoTEL_NBP()
            : base()
        {
            // All text written through the base writer is encoded with Windows code page 1250.
            TargetEncoding = Encoding.GetEncoding(1250);
            // LineSeparator is used only by FormatRecipientName here, to join name pieces inside a
            // single field.
            LineSeparator = "???";
            // The export methods below write a literal " " between fields rather than reading
            // FieldSeparator.
            FieldSeparator = " ";

            fieldFormatter = new ExportFieldFormatterVideoTEL();

            // Dictionary.Add throws ArgumentException on a duplicate key, so each FieldName can be
            // registered only once in this list.
            fieldFormaters = new Dictionary<FieldName, Func<BankTransferDocument, string>>();

            fieldFormaters.Add(FieldName.DataWyk, FormatDate);
            // BBen, Rez1, BNad, Wal, NF and WL return fixed text that ignores the document, so
            // these fields are the same on every record.
            fieldFormaters.Add(FieldName.BBen , k => "Nazwa banku");
            fieldFormaters.Add(FieldName.RBen, FormatRecipientName);
            fieldFormaters.Add(FieldName.NrBen , FormatRecipientNRBNumber);
            fieldFormaters.Add(FieldName.Rez1 , k => "0");
            fieldFormaters.Add(FieldName.Kw , FormatAmount);
            fieldFormaters.Add(FieldName.BNad , k => "NBP");
            fieldFormaters.Add(FieldName.RNad , GetClientAccountName);
            fieldFormaters.Add(FieldName.NrNad , FormatPrincipalNRBNumber);
            fieldFormaters.Add(FieldName.Ref , FormatTitle);
            fieldFormaters.Add(FieldName.Wal , k => "PLN");
            fieldFormaters.Add(FieldName.NewLine, FormatNewLine);
            fieldFormaters.Add(FieldName.NF, k => "Odbiorca");
            // DNN reuses the RBen delegate, so this line must come after RBen is added or the
            // indexer throws. The result is that the recipient name appears twice in each record.
            fieldFormaters.Add(FieldName.DNN, fieldFormaters[FieldName.RBen]);
            fieldFormaters.Add(FieldName.WL, k => "0");
            fieldFormaters.Add(FieldName.Rez2, GetReferenceNumber);
        }

        /// <summary>
        /// PrepareBankTransferReferenceNumber is called on the document before its ReferenceNumber
        /// is read, so the value written is the one present after that call.
        /// </summary>
        private string GetReferenceNumber(BankTransferDocument document)
        {
            PrepareBankTransferReferenceNumber(document);

            return document.ReferenceNumber;
        }

        /// <summary>
        /// Looks up the principal's account by its number among FBankAccounts and passes the lookup
        /// result to Verify. Only then is AccountName read from the account that was found.
        /// </summary>
        private string GetClientAccountName(BankTransferDocument document)
        {
            IBankAccount bankAccount;
            FBankAccounts.GetBankAccountByAccountNo(document.Principal.Account, out bankAccount).Verify();
            return bankAccount.AccountName;
        }

        //--------------------------------------------------------------------
        public IResult SendBankTransfersToBank(IBankAccount bankAccount, ICollection<BankTransferDocument> transfers, SendTransfersParameters sendParameters)
        {
            // Splits the batch into plain, US and ZUS transfers and calls the base implementation
            // once per non-empty group. Every sub-result is added to this combined result.
            CResult ret = new CResult("SendBankTransfersToBank");

            List<BankTransferDocument> plainTransfers = new List<BankTransferDocument>();
            List<BankTransferDocument> usTransfers = new List<BankTransferDocument>();
            List<BankTransferDocument> zusTransfers = new List<BankTransferDocument>();

            // rozdzial na rozne obiekty przelewow
            foreach (BankTransferDocument item in transfers)
            {
                // The checks run in this order. A document that matches none of the three types is
                // not added to any list and is never sent.
                if (item is BankTransferPlainDocument)
                {
                    plainTransfers.Add(item);
                }
                else if (item is BankTransferUsDocument)
                {
                    usTransfers.Add(item);
                }
                else if (item is BankTransferZusDocument)
                {
                    zusTransfers.Add(item);
                }
            }

            // Groups go out in the order plain, ZUS, US. Empty groups are skipped, so the base is
            // never called with an empty list.
            if (plainTransfers.Count > 0)
            {
                ret.Add(base.SendBankTransfersToBank(bankAccount, plainTransfers, sendParameters));
            }
            if (zusTransfers.Count > 0)
            {
                ret.Add(base.SendBankTransfersToBank(bankAccount, zusTransfers, sendParameters));
            }
            if (usTransfers.Count > 0)
            {
                ret.Add(base.SendBankTransfersToBank(bankAccount, usTransfers, sendParameters));
            }

            return ret;
        }
        //--------------------------------------------------------------------

        public enum FieldName
        {
            /// <summary>
            /// Members are consecutive from 0 (DataWyk = 0 … NewLine = 19). Only the keys
            /// registered in the constructor can be looked up in fieldFormaters.
            /// </summary>
            DataWyk = 0,
            BBen,
            RBen,
            NrBen,
            Rez1,
            Kw,
            BNad,
            RNad,
            NrNad,
            Ref,
            Wal,
            NF,
            DNN,
            WL,
            Rez2,
            DR,
            RN,
            Pr,
            KB,
            NewLine
        }
        public override string[] FileNameExtensions
        {
            get { return new[] { ".txt" }; }
        }

        /// <summary>
        /// Writes every document to the stream, one record each, chosen by runtime type. Failures
        /// of single records are collected through result.Check. An exception thrown here ends the
        /// loop and is stored in the result instead of propagating.
        /// </summary>
        public override IResult ExportDocumentsToBankFile(ICollection<BankTransferDocument> documents, IBankAccount principalBankAccount, System.IO.Stream stream)
        {
            CResult result = new CResult("ExportDocumentsToBankFile");
            try
            {
                // The caller's stream is attached only for this call. The finally block detaches
                // it even when an export throws.
                this.Stream = stream;

                foreach (var document in documents)
                {
                    // Plain documents get no header. Documents of any other type fall through
                    // every branch and are not written.
                    if (document is BankTransferPlainDocument)
                    {
                        result.Check(ExportBankTransferPlainDocument(document as BankTransferPlainDocument));
                    }
                    else
                        if (document is BankTransferUsDocument)
                    {
                        // Header line for a US document: the text "PUS", then "1", then a newline.
                        // It is written again before each US document, not once per file.
                        TextWriter.Write(string.Format("{0} {1} {2}", fieldFormatter.FormatAsText("PUS"),
                                                                      fieldFormatter.FormatAsText("1"),
                                                                      fieldFormatter.FormatNewLine()));

                        // The second header line carries the export time from DateTime.Now, not
                        // the document's AccountingDate.
                        TextWriter.Write(string.Format("{0} {1}", fieldFormatter.FormatDate(DateTime.Now),
                                                       fieldFormatter.FormatNewLine()));

                        result.Check(ExportBankTransferUsDocument(document as BankTransferUsDocument));
                    }
                    else
                            if (document is BankTransferZusDocument)
                    {
                        // Same two-line header as the US branch, but with "ZUS" as the first
                        // field.
                        TextWriter.Write(string.Format("{0} {1} {2}", fieldFormatter.FormatAsText("ZUS"),
                                                                      fieldFormatter.FormatAsText("1"),
                                                                      fieldFormatter.FormatNewLine()));
                        TextWriter.Write(string.Format("{0} {1}", fieldFormatter.FormatDate(DateTime.Now),
                                                       fieldFormatter.FormatNewLine()));

                        result.Check(ExportBankTransferZusDocument(document as BankTransferZusDocument));
                    }
                }
            }
            catch (Exception ex)
            {
                result.Add(ex);
            }
            finally
            {
                // Clearing Stream stops the instance from keeping a reference to the caller's
                // stream once the export ends.
                this.Stream = null;
            }
            return result;
        }

        //--------------------------------------------------------------------

        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            // Fields are written in the order BBen, RBen, NrBen, Rez1, Kw, BNad, RNad, NrNad, Ref,
            // Wal, NF, DNN, WL, Rez2, each followed by a single space, then the formatter's
            // newline. DataWyk is registered but not part of the record.
            var result = new CResult("ExportBankTransferPlainDocument");
            try
            {
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrBen](document)));
                TextWriter.Write(" ");
                // Rez1 and Kw are written raw. The fixed "0" and the amount from FormatAmount skip
                // FormatAsText.
                TextWriter.Write(fieldFormaters[FieldName.Rez1](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.Kw](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Ref](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Wal](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NF](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.DNN](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.WL](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Rez2](document)));
                TextWriter.Write(" ");
                // The newline ends the record, and Flush pushes it out before the next document is
                // processed.
                TextWriter.Write(fieldFormaters[FieldName.NewLine](document));

                TextWriter.Flush();
            }
            catch (Exception e)
            {
                result.Add(e);
            }
            return result;
            }

        //--------------------------------------------------------------------

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            // Produces the same field sequence as the plain record. Only the ZUS header written by
            // ExportDocumentsToBankFile sets these records apart.
            var result = new CResult("ExportBankTransferZusDocument");
            try
            {
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.Rez1](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.Kw](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Ref](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Wal](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NF](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.DNN](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.WL](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Rez2](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.NewLine](document));

                TextWriter.Flush();
            }
            catch (Exception e)
            {
                result.Add(e);
            }
            return result;
        }

        //--------------------------------------------------------------------

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            // Produces the same field sequence as the plain record. Only the US header written by
            // ExportDocumentsToBankFile sets these records apart.
            var result = new CResult("ExportBankTransferUsDocument");
            try
            {
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrBen](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.Rez1](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.Kw](document));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.BNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.RNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NrNad](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Ref](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Wal](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.NF](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.DNN](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.WL](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormatter.FormatAsText(fieldFormaters[FieldName.Rez2](document)));
                TextWriter.Write(" ");
                TextWriter.Write(fieldFormaters[FieldName.NewLine](document));

                TextWriter.Flush();
            }
            catch (Exception e)
            {
                result.Add(e);
            }
            return result;
        }

        //--------------------------------------------------------------------
        private string FormatRecipientName(BankTransferDocument doc)
        {
            // The pieces from Split(35, int.MaxValue) are trimmed to at most four and joined with
            // LineSeparator. For example, six pieces go through RemoveRange(4, 2), and the first
            // four remain. A name yielding four or fewer pieces is kept whole.
            var tempString = doc.Recipient.Name.Split(35, int.MaxValue).ToList();
            if (tempString.Count() > 4)
                tempString.RemoveRange(4, tempString.Count() - 4);
            return string.Join(LineSeparator, tempString);
        }

        private string ReplaceInvalidChars(string input)
        {
            return input.Replace("\"", "''");
        }

        private string FormatAmount(BankTransferDocument document)
        {
            // Kw comes from the formatter's amount text and is written without FormatAsText.
            return fieldFormatter.FormatAmount(document.Amount);
        }

        private string FormatRecipientNRBNumber(BankTransferDocument document)
        {
            // The recipient and principal account numbers both go through the same
            // FormatNRBNumber.
            return fieldFormatter.FormatNRBNumber(document.Recipient.Account);
        }

        private string FormatPrincipalNRBNumber(BankTransferDocument document)
        {
            return fieldFormatter.FormatNRBNumber(document.Principal.Account);
        }

        private string FormatNewLine(BankTransferDocument document)
        {
            return fieldFormatter.FormatNewLine();
        }

        private string FormatDate(BankTransferDocument document)
        {
            // A document without an AccountingDate yields an empty string instead of a formatted
            // date.
            if(!document.AccountingDate.HasValue)
                return "";

            return fieldFormatter.FormatDate(document.AccountingDate.Value);
        }

        public string FormatTitle(BankTransferDocument document)
        {
            return PrepareTitle(document as BankTransferPlainDocument, 4, 35, true);
        }
    }

}
