/*
 * Base class for importing bank statements from delimited text. Assigning StreamToRead wraps the
 * stream in a StreamReader; ReadLine pulls and counts lines, ParseLine splits a line with a regex
 * built from FieldDelimiters and QuotationMarkChar, and GetField reads the result by index. The
 * previous line and its fields are kept so subclasses can compare consecutive rows. Static and
 * virtual helpers strip quotes and illegal characters and parse accounts, dates and decimals.
 * ParseFieldWithErrors turns any parse failure into a BankTransferException that carries the
 * current row count.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public abstract class Import_Delimited_Base : ReceiveStatementsFileFormatBase, IDisposable
    {
        /// <summary>
        /// Created with the SourceEncoding in effect when the stream is assigned, so the encoding
        /// must be set before StreamToRead; later encoding changes do not reach an existing reader.
        /// </summary>
        protected StreamReader streamReader;

        protected string line;
        /// <summary>
        /// Each ReadLine call moves line into lineBefore, and each ParseLine call moves fields into
        /// fieldsBefore, so these always hold the values from one call earlier.
        /// </summary>
        protected string lineBefore;
        protected string[] fields;
        protected string[] fieldsBefore;

        public char QuotationMarkChar { get; set; }

        private string regexSplitPattern = "";
        public virtual string FieldDelimiters { get; set; }
        public virtual int HeaderLineCount { get; set; }
        public virtual string RegexSplitPattern
        {
            get
            {
                if (string.IsNullOrEmpty(regexSplitPattern))
                {
                    // '\0' means no quoting, so every delimiter splits. Otherwise a delimiter
                    // splits only if an even number of quote characters follows it up to the end
                    // of the line, meaning it lies outside quotes. For example, a;"b;c";d splits
                    // into a, "b;c" and d, because the inner ';' is followed by a single quote
                    // character.
                    if (QuotationMarkChar == '\0')
                        return string.Format("[{0}]", FieldDelimiters);
                    else
                        return string.Format("[{0}](?=(?:[^{1}]*{1}[^{1}]*{1})*[^{1}]*$)", FieldDelimiters, QuotationMarkChar);
                }
                else
                    return regexSplitPattern;
            }
            set
            {
                // Null is stored as empty, so the getter falls back to the pattern built from
                // FieldDelimiters.
                regexSplitPattern = value ?? "";
            }
        }
        public virtual string IllegalCharsPattern { get; set; }
        public virtual string IllegalAccountCharsPattern { get; set; }
        public virtual string[] DateTimeFormats { get; set; }

        public int DocumentReadedRowCount { get; protected set; }
        public bool IgnoreWhitesapceLine { get; set; }
        public NumberFormatInfo NumberFormatInfo { get; private set; }

        public override Stream StreamToRead
        {
            get
            {
                return base.StreamToRead;
            }
            set
            {
                // Reassigning the same stream keeps the current reader and row count, while a
                // different stream gets a new reader and the count restarts at zero.
                if (value != null)
                {
                    if (base.StreamToRead != value)
                    {
                        base.StreamToRead = value;
                        streamReader = new StreamReader(value, SourceEncoding);
                        DocumentReadedRowCount = 0;
                    }
                }
                else
                {
                    streamReader = null;
                    base.StreamToRead = null;
                }
            }
        }

        /// <summary>
        /// An index past the end returns an empty string, so short rows read as blank trailing
        /// fields. ParseLine must have run at least once, because fields is null before that.
        /// </summary>
        public virtual string GetField(int i)
        {
            if (i >= fields.Length)
                return string.Empty;
            else
                return fields[i];
        }

        /// <summary>
        /// fieldsBefore stays null until ParseLine has run twice, so calling this earlier fails.
        /// </summary>
        public virtual string GetFieldBefore(int i)
        {
            if (i >= fieldsBefore.Length)
                return string.Empty;
            else
                return fieldsBefore[i];
        }

        /// <summary>
        /// Leaves the accepted line in line for the caller to parse. Whitespace-only lines are
        /// skipped only while IgnoreWhitesapceLine is set, and the method returns false at end of
        /// stream.
        /// </summary>
        public override bool CanReadStatement()
        {
            do
            {
                if (ReadLine() == null)
                    return false;
            }
            while (line.Trim().Equals(string.Empty) && IgnoreWhitesapceLine);
            return true;
        }

        /// <summary>
        /// A null or empty line gives zero fields, so every GetField index then returns an empty
        /// string.
        /// </summary>
        public virtual string[] ParseLine(string line)
        {
            fieldsBefore = fields;
            if (string.IsNullOrEmpty(line))
                fields = new string[] { };
            else
                fields = Regex.Split(line, RegexSplitPattern);

            return fields;
        }

        /// <summary>
        /// DocumentReadedRowCount grows only for real lines, so it equals the 1-based number of the
        /// current line and is what error messages report. A stream must be assigned first, because
        /// streamReader is null otherwise.
        /// </summary>
        public virtual string ReadLine()
        {
            lineBefore = line;
            line = streamReader.ReadLine();
            if (line != null)
                DocumentReadedRowCount++;
            return line;
        }

        #region Constructors
        protected Import_Delimited_Base()
        {
            NumberFormatInfo = new NumberFormatInfo();
            DocumentReadedRowCount = 0;
            FieldDelimiters = ";";
            QuotationMarkChar = '\"';
            IgnoreWhitesapceLine = true;
            HeaderLineCount = 0;
            // Account numbers keep only digits and letters.
            IllegalAccountCharsPattern = @"[^0-9\p{L}]";
            IllegalCharsPattern = "";
            // DateTime.ParseExact accepts the first of these formats that matches exactly.
            DateTimeFormats = new string[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "yyyyMMdd", "dd-MM-yyyy", "dd/MM/yyyy" };
        }
        #endregion

        #region Public methods 
        public static bool ContainsIllegalChars(string str, string illegalCharPattern)
        {
            return Regex.IsMatch(str, illegalCharPattern);
        }

        public static string RemoveIllegalChars(string str, string illegalCharPattern)
        {
            return Regex.Replace(str, illegalCharPattern, string.Empty);
        }

        /// <summary>
        /// Internal doubled quote marks are collapsed only when outer quotes were removed. For
        /// example, "a""b" becomes a""b and then a"b. An unquoted string comes back unchanged,
        /// including any surrounding spaces.
        /// </summary>
        public virtual string RemoveQuotation(string str)
        {
            string res = RemoveQuotationSimple(str);
            if (res.Length < str.Length)
            {
                string dd = string.Concat(QuotationMarkChar.ToString(), QuotationMarkChar.ToString());
                str = res.Replace(dd, QuotationMarkChar.ToString());
            }
            return str;
        }

        /// <summary>
        /// The quote check is made on the trimmed text, but an unquoted value is returned
        /// untrimmed. A lone quote character (length 1) is not stripped.
        /// </summary>
        public virtual string RemoveQuotationSimple(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            else
            {
                string temp = str.Trim();
                int l = temp.Length;
                if (l >= 2 && temp[0] == QuotationMarkChar && temp[l - 1] == QuotationMarkChar)
                    return temp.Substring(1, l - 2);
                else
                    return str;
            }
        }

        public virtual string ParseAccountNumber(string accountNumberString)
        {

            // Illegal characters are removed before the number is passed to UndecorateAccountNo.
            return Symfonia.Common.Subjects.BankingInfos.FBankingInfos.UndecorateAccountNo(RemoveIllegalChars(accountNumberString, IllegalAccountCharsPattern));
        }

        public virtual DateTime ParseDate(string dateStrings)
        {
            // Uses the invariant culture and throws FormatException when none of DateTimeFormats
            // matches.
            return DateTime.ParseExact(dateStrings, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public virtual decimal ParseDecimal(string stringDecimal)
        {
            // The format info created in the constructor has culture-independent defaults, '.' as
            // the decimal separator and ',' for grouping, so with NumberStyles.Any the text
            // 1,234.56 parses as 1234.56.
            return decimal.Parse(stringDecimal.RemoveWhitespace(), NumberStyles.Any, NumberFormatInfo);
        }

        #endregion

        #region Dispose code
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Import_Delimited_Base()
        {
            Dispose(false);
        }
        /// <summary>
        /// When called from the finalizer (disposing false), the reader is not touched. The
        /// disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (streamReader != null)
                    {
                        streamReader.Close();
                        streamReader.Dispose();
                    }
                }

                disposed = true;
            }
        }
        private bool disposed = false;
        #endregion

        protected T ParseFieldWithErrors<T>(Func<string, T> parseFunc, string fieldString, string fieldName = "")
        {
            try
            {
                return parseFunc(fieldString);
            }
            catch (Exception ex)
            {
                // Any exception from parseFunc is reported with the field name, the raw text, the
                // current row count and the original message.
                throw new BankTransferException("Błąd parsowania pola {0}: '{1}' w wierszu {2} : {3}", fieldName, fieldString, DocumentReadedRowCount, ex.Message);
            }
        }

        public override bool CanRead
        {
            // Becomes false once the reader reaches the end of the stream.
            get { return base.CanRead && streamReader.EndOfStream == false; }
        }
    }
}
