/*
 * Reads bank statements from NBP text files in code page 1250. Setting StreamToRead wraps the
 * stream in a buffered line reader that the other members share. CanReadStatement tests whether
 * FormatWide2StatementBuilder can parse the next peeked line as an operation, and
 * ReadStatementDocument lets the builder assemble a statement from the reader. Intraday reading is
 * reported as unavailable.
 */
using System;
using System.IO;
using System.Text;
using BankTransfer.BankFileFormatPlugin.Beta.NBP.ExportFormats;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using BankTransfer.BankFileFormatPlugin.Beta.NBP.Formatters;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace BankTransfer.BankFileFormatPlugin.Beta.NBP
{
    public class Import_TXT_NBP : ReceiveStatementsFileFormatBase, IBankStatementFileFormat, IDisposable
    {
        public Import_TXT_NBP()
            : base()
        {
            SourceEncoding = Encoding.GetEncoding(1250);
        }

        public string FormatName
        {
            get { return "NBP - szeroki 2 (Beta)"; }
        }

        public string BankName
        {
            get { return "Narodowy Bank Polski"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " (Beta)" }; }
        }

        private Guid formatGuid = new Guid("{3E8BFCB1-B43C-4D91-9017-DB060F3863B2}");

        public IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
        }
            set
            {
            }

}

        public override string[] FileNameExtensions
        {
            get { return new[] { ".txt", ".exp" }; }
        }

        IBufferedTextReader textReader = null;

        public override bool CanReadStatement()
        {
            FormatWide2StatementBuilder builder = new FormatWide2StatementBuilder();
            BankOperationDocument operation = null;
            try
            {
                // Any exception, including the one from a null textReader when no stream was set,
                // leaves operation null, so the method returns false.
                if (textReader.CanRead)
                    operation = builder.ParseOperation(textReader.Peek());
            }
            catch (Exception)
            {
            }
            return operation != null;
        }

        public override bool CanReadIntraDay()
        {
            return false;
        }

        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            throw new NotFiniteNumberException();
        }

        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            CResult ret = new CResult("ReadStatementDocument");
            document = null;
            try
            {
                document = new BankStatementDocument();
                FormatWide2StatementBuilder builder = new FormatWide2StatementBuilder(document);
                // Build's return value replaces the document passed to the builder's constructor.
                document = builder.Build(textReader);
                // Once the reader has nothing left, it is disposed right away.
                if (!textReader.CanRead)
                    textReader.Dispose();
            }
            catch (Exception ex)
            {
                ret.Add(ex);
            }
            return ret;
        }

        public override Stream StreamToRead
        {
            set
            {
                base.StreamToRead = value;
                // A null stream drops the reader, and a new stream gets a new reader built with
                // SourceEncoding. That encoding is set in the constructor, before any stream can
                // be assigned.
                if (value != null)
                    textReader = new BufferedTextLineReader(value, SourceEncoding, 50u);
                else
                    textReader = null;
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Import_TXT_NBP()
        {
            Dispose(false);
        }

        bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Managed cleanup runs only on an explicit Dispose call, not from the finalizer.
                // The disposed flag turns repeat calls into no-ops.
                if (disposing)
                {
                    //Managed resources
                    this.StreamToRead = null;
                }
                disposed = true;
            }
        }

        #endregion
    }
}
