/*
 * Exports plain, US and ZUS transfer documents in this bank's TXT layout. Each export method
 * builds its text with a matching builder from the Transfers namespace, writes it to the base
 * class's TextWriter in a single Write call, and flushes. Exceptions are not thrown to the caller
 * but collected into the returned result.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Linq;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
    public class Export_TXT_mBank : Export_PLI_Base
    {
        protected const string formatName = "mBank - TXT";

        private Guid formatGuid = new Guid("{5CB1855B-9D9E-4257-A7D6-BEC403486F53}");

        public override string FormatName { get { return String.Join(" ", formatName, "(Beta)"); } }
        public override string BankName { get { return "mBank SA"; } }
        public override string[] BankSystemComplements { get { return new[] { " (Beta)" }; } }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        /// <summary>
        /// A new builder is created per call, so no builder state carries over between documents.
        /// </summary>
        public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
        {
            CResult res = new CResult("ExportBankTransferPlainDocument");
            try
            {
                var builder = new TransferPlainExportBuilder();
                TextWriter.Write(builder.Export(document));
                // Flushing here pushes the document's text to the underlying target before the
                // result is returned.
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                // An exception from the builder or the writer is recorded in the result; the
                // caller must inspect it, because nothing propagates.
                res.Add(ex);
            }

            return res;
        }

        public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
        {
            CResult res = new CResult("ExportBankTransferUsDocument");
            try
            {
                var builder = new TransferUsExportBuilder();
                TextWriter.Write(builder.Export(document));
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }

            return res;
        }

        public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
        {
            CResult res = new CResult("ExportBankTransferZusDocument");
            try
            {
                var builder = new TransferZusExportBuilder();
                TextWriter.Write(builder.Export(document));
                TextWriter.Flush();
            }
            catch (Exception ex)
            {
                res.Add(ex);
            }

            return res;
        }
    }
}
