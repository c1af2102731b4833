/*
 * Base for XML statement importers. It holds a BufferedTextReader over the input stream, reports
 * the .xml extension and extracts the full text of one element so that derived formats can
 * deserialize it. StreamToRead creates the reader, which derived classes share through the
 * protected source field, and Dispose releases it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public abstract class ReceiveStatementBaseXML : ReceiveStatementsFileFormatBase, IDisposable
    {
        #region Fields

        protected BufferedTextReader source;

        #endregion

        #region SourceStream

        public override Stream StreamToRead
        {
            set
            {
                if (value != null)
                {
                    source = new BufferedTextReader(value, SourceEncoding);
                }
                else
                {
                    source = null;
                }
            }
        }
        #endregion

        #region Properties

        public override bool CanRead
        {
            get
            {
                return source != null && source.CanRead;
            }
        }

        public override string[] FileNameExtensions
        {
            get
            {
                return new string[] { ".xml" };
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Reads one whole element named nodeName, tags included, into nodeString and consumes the
        /// stream up to the end tag. If the opening tag is not within the first 300 characters,
        /// nothing is consumed and nodeString stays empty.
        /// </summary>
        protected void ReadFullNode(string nodeName, out string nodeString)
        {
            nodeString = string.Empty;
            int iPeek = 300;
            int iIndex = 1;
            int peekedLength = 0;
            string statementString = source.Peek(iPeek);
            if (Regex.Match(statementString.ToString().ToUpper(), string.Format("<{0}[ >]", nodeName).ToUpper()).Success)
            {
                // The loop ends when the reader stops reading or when a peek returns fewer
                // characters than requested, which means the end of the stream was reached without
                // a closing tag.
                do
                {
                    iIndex++;
                    // The peek window grows by 300 characters on each pass (600, 900, 1200 and so
                    // on) until the closing tag fits inside it.
                    statementString = source.Peek(iPeek * iIndex);
                    peekedLength = statementString.Length;

                    // Each line break becomes as many spaces as it had characters, so positions in
                    // the matched text equal positions in the stream. The lazy .*? stops at the
                    // first closing tag with the same name.
                    Match match = Regex.Match(statementString.Replace("\r\n", "  ").Replace("\r", " ")
                                                             .Replace("\n", " "),
                                               string.Format(@"(?<Node><{0}[ >].*?</{0}>)", nodeName.ToUpper()), RegexOptions.Multiline | RegexOptions.IgnoreCase);

                    statementString = match.Groups["Node"].Value;


                    if (match.Success && !string.IsNullOrEmpty(statementString))
                    {
                        // Text before the element is read and discarded so that the next Read
                        // starts at the opening tag.
                        if (match.Index > 0)
                        {
                            nodeString = source.Read(match.Index);
                        }
                        nodeString = source.Read(statementString.Length);
                        break;
                    }

                } while (source.CanRead && peekedLength >= iPeek * iIndex);
            }
        }

        #endregion

        #region IDisposable Members

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ReceiveStatementBaseXML()
        {
            Dispose(false);
        }

        /// <summary>
        /// The reader is released only when the call comes from Dispose, never from the finalizer.
        /// Once the disposed flag is set, later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (source != null)
                    {
                        source.Dispose();
                    };
                }
            }
            this.disposed = true;
        }

        #endregion
    }
}
