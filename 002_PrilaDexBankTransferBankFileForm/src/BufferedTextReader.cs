// Character reader of the statement imports: looks ahead any number of characters before reading them.
using System;
using System.IO;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class BufferedTextReader : IDisposable
    {
        private StreamReader reader;
        private readonly StringBuilder buffer = new StringBuilder();
        private bool endOfStream;
        private bool lookedToEnd;

        public BufferedTextReader(Stream stream, Encoding encoding)
        {
            // A byte order mark in the stream overrides the given encoding. leaveOpen keeps the
            // stream open after Dispose.
            reader = new StreamReader(stream, encoding, true, 1024, true);
        }

        /// <summary>
        /// When set, new line characters at the beginning of the buffer are skipped.
        /// </summary>
        public bool RemoveNewLineAtBufferBegin { get; set; }

        /// <summary>
        /// True while unread text remains, unless the last look ahead (Peek) already reached its end, so that looking
        /// further brings nothing new; a read, or a look ahead that got all it asked for, makes the rest count again.
        /// </summary>
        public bool CanRead
        {
            get
            {
                if (lookedToEnd)
                    return false;
                FillBuffer(1);
                return buffer.Length > 0;
            }
        }

        /// <summary>
        /// Returns the next count characters without reading them (fewer at the end of the stream).
        /// </summary>
        public string Peek(int count)
        {
            if (count <= 0)
                return string.Empty;

            FillBuffer(count);
            // Set whenever the look ahead got fewer characters than asked; CanRead then reports
            // false.
            lookedToEnd = buffer.Length < count;
            return buffer.ToString(0, Math.Min(count, buffer.Length));
        }

        /// <summary>
        /// Reads the next count characters (fewer at the end of the stream).
        /// </summary>
        public string Read(int count)
        {
            if (count <= 0)
                return string.Empty;

            FillBuffer(count);
            int length = Math.Min(count, buffer.Length);
            string result = buffer.ToString(0, length);
            buffer.Remove(0, length);
            lookedToEnd = false;
            // A count of 0 reads nothing more. It only strips new lines now at the buffer start
            // when RemoveNewLineAtBufferBegin is set.
            FillBuffer(0);
            return result;
        }

        private void FillBuffer(int count)
        {
            while (true)
            {
                // Stripping runs before the count check, so skipped new lines never count as
                // buffered text. With "\r\nAB" buffered, Peek(2) returns "AB".
                if (RemoveNewLineAtBufferBegin)
                {
                    int newLineLength = 0;
                    while (newLineLength < buffer.Length && (buffer[newLineLength] == '\r' || buffer[newLineLength] == '\n'))
                        newLineLength++;
                    buffer.Remove(0, newLineLength);
                }

                if (endOfStream || buffer.Length >= count)
                    return;

                // Only the missing characters are requested. A read may return fewer, so the loop
                // repeats until count is reached or the stream ends.
                char[] chunk = new char[count - buffer.Length];
                int read = reader.Read(chunk, 0, chunk.Length);
                if (read == 0)
                {
                    // Once the reader returns nothing, the end is final and no further reads are
                    // tried.
                    endOfStream = true;
                    return;
                }
                buffer.Append(chunk, 0, read);
            }
        }

        public void Dispose()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
    }
}
