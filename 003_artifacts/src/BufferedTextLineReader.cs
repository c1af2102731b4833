/*
 * Wraps a readable stream in a StreamReader and serves its text line by line from a queue that is
 * refilled in batches of up to bufferSize lines. Read dequeues a line and counts it in
 * CurrentLineNr, Peek shows the next line without consuming it, and the prefix-matching Peek scans
 * every queued line for a field id. Each of these calls FeelBuffer first, so lookahead always
 * covers the lines read so far. Dispose closes the reader and drops the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class BufferedTextLineReader : IDisposable, IBufferedTextReader
    {
        private Queue<string> buffer;
        private StreamReader stream;
        private uint bufferSize;
        private bool disposed;

        public BufferedTextLineReader(Stream stream)
            : this(stream, Encoding.Default) { }


        public int CurrentLineNr { get; private set; }

        public BufferedTextLineReader(Stream stream, Encoding encoding, uint bufferSize = 50U)
        {
            if (stream.CanRead)
            {
                this.stream = new StreamReader(stream, encoding);
            }
            buffer = new Queue<string>();
            this.bufferSize = bufferSize;
        }

        public bool CanRead
        {
            get { return buffer.Count > 0 || !stream.EndOfStream; }
        }

        public string Read()
        {
            FeelBuffer();
            if (buffer.Count > 0)
            {
                CurrentLineNr++;
                return buffer.Dequeue();
            }
            // Once both the queue and the stream are exhausted, an empty string is returned and
            // CurrentLineNr is not advanced.
            return string.Empty;
        }

        public string Peek()
        {
            FeelBuffer();
            if (buffer.Count > 0)
            {
                return buffer.Peek();
            }
            return string.Empty;
        }

        public string Peek(string[] fieldIds, out int idx)
        {
            idx = -1;
            FeelBuffer();
            foreach (var line in buffer)
            {
                // idx is the position in fieldIds of the first id the line starts with, and the
                // remainder after that prefix is returned; for example, fieldIds {":61:", ":86:"}
                // and a queued line ":86:abc" give idx 1 and "abc".
                idx = Array.FindIndex(fieldIds, fieldId => { return line.StartsWith(fieldId); });
                if (idx >= 0)
                {
                    return line.Substring(fieldIds[idx].Length);
                }
            }
            return string.Empty;
        }

        public void FeelBuffer()
        {
            // A refill happens only while the queue holds fewer than bufferSize lines, and it then
            // adds up to bufferSize more; with bufferSize 50 and 49 lines queued, 50 are read,
            // giving 99.
            if (!stream.EndOfStream && buffer.Count < bufferSize)
            {
                for (int i = 0; i < bufferSize; i++)
                {
                    buffer.Enqueue(stream.ReadLine());
                    // Stops as soon as the last line is read so ReadLine is not called past the
                    // end.
                    if (stream.EndOfStream)
                        break;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BufferedTextLineReader()
        {
            Dispose(false);
        }

        /// <summary>
        /// The finalizer path passes false and only sets the flag; the reader is closed only on an
        /// explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    buffer = null;
                }
                disposed = true;
            }
        }
    }
}
