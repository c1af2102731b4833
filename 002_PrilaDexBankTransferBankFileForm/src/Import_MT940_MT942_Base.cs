/*
 * Reads MT940 bank statements and MT942 intraday reports from a text stream, field by field, into
 * BankStatementDocument and BankIntraDayDocument objects. Assigning StreamToRead wraps the stream
 * in a BufferedTextReader that every read method shares. Fields must be read strictly in file
 * order, because ReadField only accepts a tag at the reader's current position and then consumes
 * it up to the line where the next tag starts. Each entry point first checks the :20: reference
 * (CanReadStatement, CanReadIntraDay). It then reads the header, then :61:/:86: operation pairs
 * until no :61: follows, then, for statements, the footer balances. Each :61: line is decoded by a
 * chain of ReadOperation* helpers, each returning the index where the next one starts, and errors
 * thrown while reading end up in the returned result rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    #region Import_MT940_MT942_Base
    /// <summary>
    /// Bank-specific layouts are handled by overriding the virtual Read* steps, FindFieldEndIndex
    /// or DocumentEndTag; Dispose releases the shared text reader.
    /// </summary>
    public abstract class Import_MT940_MT942_Base : ReceiveStatementsFileFormatBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Content of a line that closes a document; FindFieldEndIndex inserts it into a regular
        /// expression as is, so any regex metacharacters in a new value change the pattern.
        /// </summary>
        protected string documentEndTag = "-";

        /// <summary>
        /// Candidates tried by SelectSubFieldsSeparator when deciding how a :86: value is split
        /// into numbered subfields.
        /// </summary>
        public char[] PossibleSubFieldsSeparators = new char[] { '^', '<', '~', '>' };

        /// <summary>
        /// Rebuilt on each StreamToRead assignment and shared by every Peek/Read call in this
        /// class.
        /// </summary>
        private BufferedTextReader textReader = null;

        /// <summary>
        /// Separator used by SplitField86ValueToSubFields; it holds the default char until
        /// SelectSubFieldsSeparator finds one of the candidates, so that call must come first.
        /// </summary>
        public char SubFieldsSeparator;

        private bool disposed;

        #endregion

        #region Properties

        public override string[] FileNameExtensions
        {
            // A new array is returned on each access, so callers cannot alter the list.
            get { return new[] { ".sta" }; }
        }

        public override System.IO.Stream StreamToRead
        {
            // SourceEncoding is passed when the reader is built here, so it has to be set before
            // the stream is assigned; assigning null drops the reader, after which
            // TextReader-based members must not be called.
            set
            {
                base.StreamToRead = value;
                if (value != null)
                {
                    textReader = new BufferedTextReader(value, this.SourceEncoding);
                    textReader.RemoveNewLineAtBufferBegin = true;
                }
                else
                {
                    textReader = null;
                }
            }
        }

        public virtual BufferedTextReader TextReader
        {
            get { return textReader; }
        }

        /// <summary>
        /// Reports no more input when the next ten characters, with spaces, CR, LF and NUL removed,
        /// are just "-", i.e. only a closing end tag remains; otherwise defers to the reader.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Example: remaining text "-\r\n\0" strips to "-", so false is returned even
                // though the reader still holds characters.
                if (this.TextReader.Peek(10).Replace(" ", "").Replace("\n", "").Replace("\r", "").Replace("\0", "").Equals("-"))
                    return false;
                return this.TextReader.CanRead;
            }
        }

        public virtual string DocumentEndTag
        {
            get { return documentEndTag; }
            set { documentEndTag = value; }
        }

        #endregion

        #region Conditionals

        #endregion Conditionals

        #region Methods

        #region Basic Methods

        /// <summary>
        /// Positions the reader at the first ":20" within the next 150 characters and returns the
        /// whole :20: field, tag included, without consuming it; readValue stays empty when the
        /// reader is not then at ":20".
        /// </summary>
        public virtual void PeekReference(out string readValue)
        {
            readValue = string.Empty;

            var peekLength = 150;
            var beginIndex = 0;

            var beg = this.TextReader.Peek(peekLength);

            var str = ":";
            var fieldName = "20";

            var index = beg.IndexOf(str + fieldName);
            // Consumes any leading text before the reference tag, so a format check via
            // CanReadStatement or CanReadIntraDay also advances the stream to the document start.
            TextReader.Read(index);

            // 20 : ...
            if (TextReader.Peek(10).StartsWith(str + fieldName))
            {
                beginIndex = FindFieldEndIndex(str, fieldName);
                // Peek rather than Read, so the following ReadReferenceField still finds the tag
                // at the current position.
                readValue = TextReader.Peek(beginIndex);
            }
        }

        private int FieldBeginIndex(string fieldName)
        {
            return textReader.Peek(35).IndexOf(fieldName);
        }

        /// <summary>
        /// Returns the position of ":20:" in the given text, or -1 when it is absent or the text is
        /// null or empty.
        /// </summary>
        protected int GetReferenceFieldBeginIndex(string someString)
        {
            if (string.IsNullOrEmpty(someString))
                return -1;
            return someString.IndexOf(":20:");
        }

        /// <summary>
        /// Reads one field whose tag (separator + name) must begin exactly at the current position;
        /// on success the returned text includes the tag and everything up to the start of the next
        /// tag, including embedded and trailing line breaks.
        /// </summary>
        protected void ReadField(bool required, string fieldName, string separator, out string readValue)
        {
            readValue = string.Empty;
            var bufferLength = 35;
            var index = 0;

            // Only a prefix is checked, so name "60" also accepts ":60F:" and ":60M:"; leading
            // whitespace before the tag makes the match fail.
            if (this.TextReader.Peek(bufferLength).StartsWith(separator + fieldName))
            {
                // Example: for ":20:ABC\r\n:25:123" the next tag starts at 9, FindFieldEndIndex
                // returns 8 and Read(9) yields ":20:ABC\r\n", leaving the reader at ":25:".
                index = this.FindFieldEndIndex(separator, fieldName);
                readValue = this.TextReader.Read(index + 1);
            }
            else if (required)
                throw new FieldNotFoundException(fieldName);
        }

        protected static string RemoveNewLineChars(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return inputString;
            inputString = inputString.Replace("\n", "");
            inputString = inputString.Replace("\r", "");
            return inputString;
        }

        /// <summary>
        /// Also removes NUL characters; null or empty input is returned unchanged.
        /// </summary>
        protected static string RemoveNewLineAndEOFChars(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return inputString;
            inputString = RemoveNewLineChars(inputString);
            inputString = inputString.Replace("\0", "");
            return inputString;
        }

        #endregion Basic Methods

        #region More advanced Methods

        /// <summary>
        /// Returns the index of the last character belonging to the field that starts at the reader
        /// position, peeking a window of 100, 200, 300 … characters until the next tag is found or
        /// the reader can read no more.
        /// </summary>
        protected virtual int FindFieldEndIndex(string fieldsSeparator, string fieldName)
        {
            int index = -1;
            var count = 1;
            string buff = null;
            do
            {
                // A next tag is a line starting with separator, then two digits, two digits and a
                // letter, or two letters, then separator again (":25:", ":28C:", ":NS:"), or a
                // line consisting only of DocumentEndTag followed by '\r'.
                var regex = new Regex(string.Format(@"^([{0}](([0-9][0-9])|([0-9][0-9][a-zA-Z])|([a-zA-Z][a-zA-Z]))[{0}])|(^{1}\r$)", fieldsSeparator, DocumentEndTag), RegexOptions.Multiline);
                buff = this.TextReader.Peek(100 * count);
                // Locates the field's own tag, then searches for the next tag starting just after
                // it; Multiline makes "^" match only at line starts, so text inside the field that
                // merely looks like a tag mid-line does not end it.
                Match match = Regex.Match(buff, fieldsSeparator + fieldName + fieldsSeparator);
                Match fieldsSeparatorMatch = regex.Match(buff, match.Index + fieldName.Length);

                if (fieldsSeparatorMatch.Success)
                    index = fieldsSeparatorMatch.Index - 1;

                count++;
            }
            while (index < 0 && TextReader.CanRead);

            // With no following tag anywhere, the field runs to the end of the last peeked buffer.
            if (index < 0)
                index = buff.Length - 1;

            return index;
        }

        /// <summary>
        /// Earlier end-of-field search working in 35-character steps: a separator followed by two
        /// digits or "NS" counts as the next tag, and when ":20:" appears after the start of the
        /// buffer the field ends at the last DocumentEndTag.
        /// </summary>
        protected int FindFieldEndIndexOld(string separator, string fieldName)
        {
            int indexRef;
            int index;

            var bufferLength = 35;
            var bufferCount = 1;
            var sepApplindex = 0;
            do
            {
                var buffer = this.TextReader.Peek(bufferLength * bufferCount);
                index = buffer.IndexOf(separator, sepApplindex + 1);
                if (sepApplindex <= 0)
                    index = buffer.IndexOf(separator, index + 1); //czytanie drugiego znaku
                indexRef = GetReferenceFieldBeginIndex(buffer); //kontrola koniec linii dla : 20 :
                if (indexRef > 0)
                {
                    index = buffer.LastIndexOf(DocumentEndTag);
                }
                else
                {
                    if (index > -1)
                    {
                        //sprawdzenie czy w buforze jest wystarczająco dużo tekstu aby sprawdzic co się pojawi po separatorze w następnym polu.
                        if (index + separator.Length + 10 >= buffer.Length)
                        {
                            buffer = this.TextReader.Peek(bufferLength * bufferCount + separator.Length + 10);
                            //wyjście z pętli, czekanie na wiekszy bufor
                            if (index + 1 + 2 >= buffer.Length)
                                continue;
                        }

                        int number;

                        if ((buffer.Substring(index, separator.Length + 4)).IndexOf(separator, 1) > 0)
                        {
                            if (!int.TryParse((buffer.Substring(index, separator.Length + 4)).Substring(1, 2), out number) &&
                                           !(buffer.Substring(index, separator.Length + 4)).Contains("NS"))
                            {
                                sepApplindex = index;
                                index = indexRef - 1;
                            }
                        }
                        else
                        {
                            sepApplindex = index;
                            index = indexRef - 1;
                        }
                    }
                    else
                    {
                        if (!textReader.CanRead)
                        {
                            sepApplindex = buffer.IndexOf(DocumentEndTag, buffer.Length - 10);

                            if (sepApplindex > 0)
                                index = sepApplindex - 1;
                            else
                                index = buffer.Length;
                        }
                    }
                }
                bufferCount++;
            }
            while (index < 0 && this.TextReader.CanRead);

            return index;
        }

        /// <summary>
        /// Reads the debit/credit mark of a :61: line: a two-letter mark starting with "R" is kept
        /// whole, any other mark is one character; a following letter is skipped, so the next index
        /// points at the first amount digit.
        /// </summary>
        protected virtual BankOperationType ReadOperationSign(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            var signField = fieldValue.Substring(fieldIndex, 2).ToUpper();
            nextFieldIndex = fieldIndex;
            if (signField.StartsWith("R"))
                nextFieldIndex += 2;
            else
            {
                signField = signField.Substring(0, 1);
                nextFieldIndex += 1;
            }
            // Example: at "RC1000,00" the mark is "RC" and the next index is 2; at "CD1000,00" the
            // mark is "C" and the extra 'D' is skipped, giving 2 as well.
            if (char.IsLetter(fieldValue[nextFieldIndex]))
                nextFieldIndex = nextFieldIndex + 1;

            return BankOperationDocument.GetOperationType(signField);
        }

        /// <summary>
        /// The amount runs up to the first 'N', 'S' or 'F' after the start index; the returned
        /// index skips that letter so it points at the three-character code.
        /// </summary>
        protected virtual decimal ReadOperationAmount(BankOperationType operationSign, string fieldValue, int fieldIndex,
                                                      out int nextFieldIndex)
        {
            nextFieldIndex = fieldValue.IndexOfAny(new[] { 'N', 'S', 'F' }, fieldIndex);
            var amountField = fieldValue.Substring(fieldIndex, nextFieldIndex - fieldIndex);
            nextFieldIndex = nextFieldIndex + 1;

            return ParseAmount(operationSign, amountField);
        }

        /// <summary>
        /// Reads six characters as YYMMDD with the century fixed to 20; "230115" becomes 15 January
        /// 2023.
        /// </summary>
        protected virtual DateTime ReadOperationCurrencyDate(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            var curenncyDateField = fieldValue.Substring(fieldIndex, 6);
            nextFieldIndex = fieldIndex + 6;
            return new DateTime(int.Parse("20" + curenncyDateField.Substring(0, 2)), //year
                                int.Parse(curenncyDateField.Substring(2, 2)), //month
                                int.Parse(curenncyDateField.Substring(4, 2)));//day
        }

        /// <summary>
        /// Reads a four-character MMDD entry date and picks its year from the value date, because
        /// the entry date carries no year of its own.
        /// </summary>
        protected virtual DateTime ReadOperationAccountingDate(DateTime currencyDate, string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            var accountingDateField = fieldValue.Substring(fieldIndex, 4);
            nextFieldIndex = fieldIndex + 4;

            var month = int.Parse(accountingDateField.Substring(0, 2));
            // With a December value date any earlier entry month goes to the next year: value date
            // 30.12.2023 with "0102" gives 02.01.2024.
            if (month < currencyDate.Month && currencyDate.Month == 12)
                return new DateTime(currencyDate.Year + 1, //year
                                   month,
                                   int.Parse(accountingDateField.Substring(2, 2))); //day
            // With a January value date any later entry month goes to the previous year: value
            // date 02.01.2024 with "1231" gives 31.12.2023.
            if (month > currencyDate.Month && currencyDate.Month == 1)
                return new DateTime(currencyDate.Year - 1, //year
                                   month,
                                   int.Parse(accountingDateField.Substring(2, 2))); //day
            return new DateTime(currencyDate.Year, //year
                                month,
                                int.Parse(accountingDateField.Substring(2, 2))); //day
        }

        /// <summary>
        /// Always consumes three characters: digits are stored as OperationCodeGVC, three letters
        /// (such as "TRF") as OperationCodeSWIFT, and anything else sets neither.
        /// </summary>
        protected virtual void ReadOperationCodeAfterAmount(BankOperationDocument bankOperation, string fieldValue, int fieldIndex,
                                                            out int nextFieldIndex)
        {
            var codeField = fieldValue.Substring(fieldIndex, 3);
            nextFieldIndex = fieldIndex + 3;
            int currencyCodeGVC;
            if (int.TryParse(codeField, out currencyCodeGVC))
                bankOperation.OperationCodeGVC = currencyCodeGVC;
            else
            {
                var swiftCurrencyRegex = new Regex("^[a-zA-Z]{3}$");
                if (swiftCurrencyRegex.Match(codeField).Success)
                    bankOperation.OperationCodeSWIFT = codeField;
            }
        }

        /// <summary>
        /// The client reference is the text up to the first '/'; without one it is empty and the
        /// index does not move.
        /// </summary>
        protected virtual string ReadOperationClientReference(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            var separatorIndex = fieldValue.IndexOf('/', fieldIndex);
            var clientReference = string.Empty;
            if (separatorIndex >= 0)
            {
                clientReference = fieldValue.Substring(fieldIndex, separatorIndex - fieldIndex);
                // Plus two steps over the "//" that separates client and bank references.
                nextFieldIndex = separatorIndex + 2;
            }
            else
                nextFieldIndex = fieldIndex;
            return clientReference.Trim();
        }

        /// <summary>
        /// The bank reference runs to the next CRLF, or to the end of the value when there is none;
        /// a start index at or past the end yields an empty reference.
        /// </summary>
        protected virtual string ReadOperationBankReference(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            var bankReference = string.Empty;
            if (fieldIndex < fieldValue.Length)
            {
                var separatorIndex = fieldValue.IndexOf("\r\n", fieldIndex);
                if (separatorIndex > 0)
                {
                    bankReference = fieldValue.Substring(fieldIndex, separatorIndex - fieldIndex);
                    // Skipping CRLF leaves the index at the second line of the field, which
                    // ReadOperationAdditionalInfo takes whole.
                    nextFieldIndex = separatorIndex + 2;
                }
                else
                {
                    bankReference = fieldValue.Substring(fieldIndex);
                    nextFieldIndex = fieldIndex + bankReference.Length;
                }

                return bankReference.Trim();
            }

            nextFieldIndex = fieldIndex;
            return bankReference.Trim();
        }

        /// <summary>
        /// Everything from the index to the end, trimmed; an index past the end yields an empty
        /// string, and one equal to the length yields an empty substring.
        /// </summary>
        protected virtual string ReadOperationAdditionalInfo(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            if (fieldValue.Length < fieldIndex)
            {
                nextFieldIndex = fieldIndex;
                return string.Empty;
            }

            var additionalInfo = fieldValue.Substring(fieldIndex);
            nextFieldIndex = fieldIndex + additionalInfo.Length;
            return additionalInfo.Trim();
        }

        /// <summary>
        /// Reads the :61: operation line; the bankOperation argument is not used here, and parsing
        /// is left to ReadStatementOperationStart.
        /// </summary>
        protected void ReadOperationField61(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            readValue = string.Empty;

            var bufferLength = 35;
            var peek = this.TextReader.Peek(bufferLength);

            var bufferSeparator = ":";
            var fieldName = "61";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        protected void ReadOperationField86(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            readValue = string.Empty;

            var bufferLength = 35;
            var peek = this.TextReader.Peek(bufferLength);

            var bufferSeparator = ":";
            var fieldName = "86";

            // The first seven characters of the text that follows are compared with those of the
            // value just read, and on a match the next :86: field is read and replaces readValue.
            ReadField(required, fieldName, bufferSeparator, out readValue);

            // Niektóre banki nie mają pola przeznaczenie przelewu w wyciągu i wstawiają je jako pole puste.
            if (this.TextReader.Peek(bufferLength).SubstringSafe(0, 7) == readValue.SubstringSafe(0, 7))
                ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        /// <summary>
        /// Splits a :86: value into subfields keyed by the two digits after each
        /// SubFieldsSeparator; text before the first separator is dropped and the method always
        /// returns true.
        /// </summary>
        protected bool SplitField86ValueToSubFields(string fieldValue, out SortedList<int, string> subFields)
        {
            subFields = new SortedList<int, string>();
            var lastIndex = -1;
            var index = fieldValue.IndexOf(SubFieldsSeparator);

            // The loop stops once fewer than two characters follow the separator, so a trailing
            // separator cannot start a subfield.
            while (index >= 0 && index + 2 < fieldValue.Length)
            {
                index++;
                int subFieldIdx;
                // Digits that are not numeric, or that name a subfield already closed, are not a
                // boundary; the separator and digits stay in the text of the current subfield.
                if (int.TryParse(fieldValue.Substring(index, 2), out subFieldIdx) && !subFields.ContainsKey(subFieldIdx))
                {
                    if (lastIndex >= 0)
                    {
                        // Closing the previous subfield: its text lies between its two digits and
                        // the separator just found, hence the length index - lastIndex - 3; a
                        // repeated consecutive number appends to the existing entry.
                        subFieldIdx = int.Parse(fieldValue.Substring(lastIndex, 2));
                        if (subFields.ContainsKey(subFieldIdx))
                            subFields[subFieldIdx] += fieldValue.Substring(lastIndex + 2, index - lastIndex - 3);
                        else
                            subFields.Add(subFieldIdx, fieldValue.Substring(lastIndex + 2, index - lastIndex - 3));
                        lastIndex = index;
                    }
                    else
                    {
                        lastIndex = index;
                    }
                }
                index = fieldValue.IndexOf(SubFieldsSeparator, index);
            }

            // The last open subfield has no following separator, so it takes the rest of the
            // value. Example with '^': "^00ABC^20DEF" gives {0: "ABC", 20: "DEF"}.
            if (lastIndex > 0 && lastIndex + 2 < fieldValue.Length)
            {
                var subFieldIdx = int.Parse(fieldValue.Substring(lastIndex, 2));
                subFields.Add(subFieldIdx, fieldValue.Substring(lastIndex + 2));
            }

            return true;
        }

        #region Importable in phases

        /// <summary>
        /// Reads the required :20: reference that starts each document.
        /// </summary>
        public virtual void ReadReferenceField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferLength = 100;
            var peek = this.TextReader.Peek(bufferLength);

            var bufferSeparator = ":";
            var fieldName = "20";

            // When the previous document's "-" end line still precedes the next reference,
            // everything up to the first ':' is consumed so ReadField finds ":20" at the current
            // position.
            if (RemoveNewLineAndEOFChars(peek).Replace(" ", "").StartsWith("-:"))
            {
                var read = TextReader.Peek(bufferLength).IndexOf(bufferSeparator);
                TextReader.Read(read);
            }

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        /// <summary>
        /// The following field readers each fix one tag name and separator; since ReadField checks
        /// only a prefix, "28" also accepts ":28C:" and "60", "62" and "64" accept their
        /// letter-suffixed forms.
        /// </summary>
        public virtual void ReadAccountNumberField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "25";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadCreationDateField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "13";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadActualBalanceField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "64";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadCloseBalanceField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "62";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadBankAddnotationField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "86";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadStatementNumberField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "28";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        public virtual void ReadStatementOpenBalanceField(bool required, out string readValue)
        {
            readValue = string.Empty;

            var bufferSeparator = ":";
            var fieldName = "60";

            ReadField(required, fieldName, bufferSeparator, out readValue);
        }

        #endregion

        #endregion More advanced Methods

        /// <summary>
        /// Picks the :86: subfield separator by looking for a candidate from
        /// PossibleSubFieldsSeparators in the two characters from index 7, then in the two from
        /// index 3; values of four characters or fewer, or with no candidate in either place, leave
        /// SubFieldsSeparator unchanged.
        /// </summary>
        public void SelectSubFieldsSeparator(string fieldValue)
        {
            if (fieldValue.Length <= 4)
                return;

            //Standard:
            //0 1 2 3 4 5 6 7 8
            //: 0 0 ^ P Ł T N O
            //Nietypowy:
            //0 1 2 3 4 5 6 7 8
            //: 0 0   ^ ^ I n <
            const int subFieldSeparatorIndex = 7;
            const int subFieldSeparatorLength = 2;

            var index = fieldValue.IndexOfAnySafe(PossibleSubFieldsSeparators, subFieldSeparatorIndex, subFieldSeparatorLength);

            if (index < 0)
            {
                index = fieldValue.IndexOfAnySafe(PossibleSubFieldsSeparators, 3, subFieldSeparatorLength);
                if (index < 0)
                    return;
            }
            // The separator is taken from the value itself, so each :86: field may use a different
            // one.
            SubFieldsSeparator = fieldValue[index];
        }

        #endregion

        #region Intra Day

        /// <summary>
        /// Treats the input as an MT942 intraday report when its :20: reference contains
        /// "STARTDISP"; an absent reference means false.
        /// </summary>
        public override bool CanReadIntraDay()
        {
            string test;
            PeekReference(out test);
            if (string.IsNullOrEmpty(test))
                return false;
            return test.Contains("STARTDISP");
        }

        /// <summary>
        /// The document is created before reading, so on failure the caller gets a partly filled
        /// document together with the exception recorded in the returned result.
        /// </summary>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            var result = new CResult("Odczyt dokuemntu IntraDay z pliku MT942");
            document = null;
            try
            {
                document = new BankIntraDayDocument();

                ReadIntraDayHeader(document);

                ReadIntraDayOperations(document);

                // Split-payment pairs are looked up only when IsNotVatAccount returns true for the
                // account just read.
                if (IsNotVatAccount(document.AccountNumber))
                {
                    List<Tuple<BankOperationDocument, BankOperationDocument>> vatPairs = FindCoupleSplitPaymentOperations(document.BankOperations);
                    foreach (Tuple<BankOperationDocument, BankOperationDocument> pair in vatPairs)
                    {
                        document.AddVatOperationPair(pair);
                    }
                }
            }
            catch (Exception exception)
            {
                result.Add(exception);
            }
            return result;
        }

        /// <summary>
        /// Order matters because each field must be at the reader position: reference (required),
        /// :25: account (required), :13: generation date (optional).
        /// </summary>
        public virtual void ReadIntraDayHeader(BankIntraDayDocument document)
        {
            string readValue;
            ReadReferenceField(true, out readValue);
            ReadIntraDayAccountNumber(true, document, out readValue);
            ReadIntraDayGenerationDate(false, document, out readValue);
        }

        /// <summary>
        /// When overridden to true, DayOrder counts down within each day instead of up.
        /// </summary>
        public virtual bool ReverseDayOrderIntraDay
        {
            get { return false; }
        }

        /// <summary>
        /// Reads :61:/:86: pairs until no :61: follows, groups them into days and then appends them
        /// to document.BankOperations with a DayOrder per day.
        /// </summary>
        public virtual void ReadIntraDayOperations(BankIntraDayDocument document)
        {
            string readValue;
            DateTime lastOperationAccountingDate = DateTime.MinValue;
            if (document.BankOperations == null)
            {
                document.BankOperations = new List<BankOperationDocument>();
            }
            var operations = new List<BankOperationDocument>();
            List<List<BankOperationDocument>> operationsPerDay = new List<List<BankOperationDocument>>();
            while (true)
            {
                BankOperationDocument bankOperation = new BankOperationDocument();

                ReadIntraDayOperationStart(false, bankOperation, out readValue);
                if (string.IsNullOrEmpty(readValue))
                {
                    break;
                }
                ReadIntraDayOperationEnd(false, bankOperation, out readValue);

                // A new day group starts only when an entry date is later than the end of the
                // current group's day; an operation with an earlier date joins the current group.
                if (bankOperation.AccountingDate > lastOperationAccountingDate)
                {
                    /* Set end of day */
                    lastOperationAccountingDate = new DateTime(bankOperation.AccountingDate.Year, bankOperation.AccountingDate.Month, bankOperation.AccountingDate.Day, 23, 59, 59, 999);
                    operations = new List<BankOperationDocument>();
                    /* Add new day to list */
                    operationsPerDay.Add(operations);
                }

                bankOperation.ClientAccount = document.AccountNumber;

                operations.Add(bankOperation);
            }

            // dodanie informacji o kolejności operacji w dniu
            foreach (List<BankOperationDocument> operationsList in operationsPerDay)
            {
                int dayOrder = 1;
                // Example: three operations on the 5th and two on the 6th get DayOrder 1,2,3,1,2,
                // or 3,2,1,2,1 when ReverseDayOrderIntraDay is true.
                if (ReverseDayOrderIntraDay)
                {
                    /* Reverse order (from higher values up to 1) in order to allow
                     * Matching applications in proper order.
                     */
                    dayOrder = operationsList.Count;
                }
                foreach (BankOperationDocument operation in operationsList)
                {
                    operation.DayOrder = dayOrder;
                    document.BankOperations.Add(operation);
                    if (ReverseDayOrderIntraDay)
                        dayOrder--;
                    else
                        dayOrder++;
                }
            }
        }

        /// <summary>
        /// Intraday operation lines use the same :61: parsing as statements unless a subclass
        /// overrides this.
        /// </summary>
        public virtual void ReadIntraDayOperationStart(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            ReadStatementOperationStart(required, bankOperation, out readValue);
        }

        public virtual void ReadIntraDayOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            ReadStatementOperationEnd(required, bankOperation, out readValue);
        }

        public virtual void ReadIntraDayAccountNumber(bool required, BankIntraDayDocument document, out string readValue)
        {
            readValue = string.Empty;

            var index = 4; //index for ':25:'
            ReadAccountNumberField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            // The text after the four-character ":25:" tag is passed through
            // FBankingInfos.UndecorateAccountNo.
            document.AccountNumber = FBankingInfos.UndecorateAccountNo(readValue.Substring(index));
        }

        public virtual void ReadIntraDayGenerationDate(bool required, BankIntraDayDocument document, out string readValue)
        {
            readValue = string.Empty;
            var index = 4; //index for ':13:'
            ReadCreationDateField(required, out readValue);

            if (string.IsNullOrEmpty(readValue))
                return;

            var statementCreationDateString = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();

            // The :13: value is read as YYMMDDhhmm with seconds set to zero: "2301151230" gives
            // 15.01.2023 12:30:00.
            document.GenerationDate = new DateTime(
                int.Parse("20" + statementCreationDateString.Substring(0, 2)), //year
                int.Parse(statementCreationDateString.Substring(2, 2)), //month
                int.Parse(statementCreationDateString.Substring(4, 2)), //day
                int.Parse(statementCreationDateString.Substring(6, 2)), //hour
                int.Parse(statementCreationDateString.Substring(8, 2)), //minutes
                0
                );
        }

        #endregion

        #region Statement

        /// <summary>
        /// Accepts the input as an MT940 statement when the :20: reference contains "MT940" or its
        /// first character after ":20:" is a digit; an absent reference means false.
        /// </summary>
        public override bool CanReadStatement()
        {
            string test;
            PeekReference(out test);
            if (string.IsNullOrEmpty(test))
                return false;
            if (test.Contains("MT940"))
                return true;
            test = RemoveNewLineAndEOFChars(test).Trim();
            int count;
            // Example: ":20:1234\r\n" is cleaned to ":20:1234", and Substring(4, 1) is "1", so
            // true is returned.
            return int.TryParse(test.Substring(4, 1), out count);
        }

        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            var result = new CResult("Odczyt dokumentu wyciągu z pliku MT940");
            document = null;
            try
            {
                // Created before reading so that a partial document reaches the caller when an
                // exception is recorded in the result.
                document = new BankStatementDocument();

                ReadStatementHeader(document);

                ICollection<BankOperationDocument> statOperations;
                // Each operation gets the header's account number as its ClientAccount, so the
                // header has to be read first.
                ReadStatementOperations(document.Header.AccountNumber, out statOperations);
                document.BankOperations = statOperations;

                ReadStatementFooter(document);

                if (IsNotVatAccount(document.Header.AccountNumber))
                {
                    List<Tuple<BankOperationDocument, BankOperationDocument>> vatPairs = FindCoupleSplitPaymentOperations(statOperations);
                    foreach (Tuple<BankOperationDocument, BankOperationDocument> pair in vatPairs)
                    {
                        document.AddVatOperationPair(pair);
                    }
                }
            }
            catch (Exception exception)
            {
                result.Add(exception);
            }
            return result;
        }

        /// <summary>
        /// Header fields in file order: :20: and :25: required, :28:/:28C: statement number and an
        /// :NS: field optional, :60: opening balance required.
        /// </summary>
        public virtual void ReadStatementHeader(BankStatementDocument document)
        {
            string readValue = string.Empty;
            ReadReferenceField(true, out readValue);
            ReadStatementAccountNumber(true, document, out readValue);
            ReadStatementNumber(false, document, out readValue);
            ReadField(false, "NS", ":", out readValue);
            ReadStatementOpenBalance(true, document, out readValue);
        }

        /// <summary>
        /// Reads :61: lines with their optional ":NS:19" field and :86: field until no :61:
        /// follows; DayOrder restarts at 1 whenever an operation falls on a later day than the
        /// previous day's end.
        /// </summary>
        public virtual void ReadStatementOperations(string accountNumber, out ICollection<BankOperationDocument> operations)
        {
            var readValue = string.Empty;
            operations = new List<BankOperationDocument>();
            string opEnd;
            DateTime lastOperationAccountingDate = DateTime.MinValue;
            int dayOrder = 0;
            while (true)
            {
                BankOperationDocument bankOperation = new BankOperationDocument();
                ReadStatementOperationStart(false, bankOperation, out readValue);
                if (string.IsNullOrEmpty(readValue))
                {
                    break;
                }
                /* Special case - first :19:  */
                ReadField(false, "NS:19", ":", out readValue);
                ReadStatementOperationEnd(false, bankOperation, out opEnd);

                // An operation dated earlier than the current day keeps the running number instead
                // of restarting it.
                if (bankOperation.AccountingDate > lastOperationAccountingDate)
                {
                    /* Set end of day */
                    lastOperationAccountingDate = new DateTime(bankOperation.AccountingDate.Year, bankOperation.AccountingDate.Month, bankOperation.AccountingDate.Day, 23, 59, 59, 999);
                    /* Restart numbering on new day */
                    dayOrder = 1;
                }

                bankOperation.DayOrder = dayOrder;
                bankOperation.ClientAccount = accountNumber;

                string invalidXmlTitle = bankOperation.Title.RemoveInvalidXmlChars();
                // Invalid XML characters are removed from Title, then ParseSplitPayment decides
                // whether the title is a split-payment description.
                if (ParseSplitPayment(invalidXmlTitle, out decimal amount, out string vatTransferNIP, out string vatTransferInvoice, out string vatTransferPaymentID, out string titlePart, out string errorMsg))
                {
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        bankOperation.VatTransferNIP = vatTransferNIP;
                        bankOperation.VatTransferInvoiceNumber = vatTransferInvoice;
                        bankOperation.VatTransferPaymentID = vatTransferPaymentID;
                        titlePart = titlePart?.Trim() ?? string.Empty;
                        // Example: invoice "FV/1" and remaining text " payment " give the title
                        // "FV/1; payment".
                        bankOperation.Title = string.Format("{0}; {1}", vatTransferInvoice, titlePart);
                    }
                    else
                    {
                        // Thrown inside the reading loop, so ReadStatementDocument records it in
                        // its result and stops reading further operations.
                        throw new BankTransferException("Błąd parsowania danych podzielonej płatności z pola :86: '{0}' ", errorMsg);
                    }
                }
                else
                {
                    bankOperation.Title = invalidXmlTitle.Trim();
                }

                operations.Add(bankOperation);
                dayOrder++;
            }
        }

        /// <summary>
        /// Footer fields are all optional and read in this order: :62: closing balance, :64:
        /// available balance, then a trailing :86: information field.
        /// </summary>
        public virtual void ReadStatementFooter(BankStatementDocument document)
        {
            ReadStatementCloseBalance(false, document);
            ReadStatementActualBalance(false, document);
            ReadStatementBankAddnotation(false, document);
        }

        public virtual void ReadStatementAccountNumber(bool required, BankStatementDocument document, out string readValue)
        {
            readValue = string.Empty;

            var index = 4; //index for ':25:'
            ReadAccountNumberField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            // The text after the four-character ":25:" tag is passed through
            // FBankingInfos.UndecorateAccountNo.
            document.Header.AccountNumber = FBankingInfos.UndecorateAccountNo(readValue.Substring(index));
        }

        public virtual void ReadStatementNumber(bool required, BankStatementDocument document, out string readValue)
        {
            readValue = string.Empty;

            var index = 5; //index for ':28C:', ':28:'
            ReadStatementNumberField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            // The tag length is measured rather than fixed: ":28:" gives 4 and ":28C:" gives 5, so
            // ":28C:00012/1\r\n" yields "00012/1".
            index = Regex.Match(readValue, ":\\w{2,3}:").Value.Length;
            document.Header.StatementNumber = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();
        }

        /// <summary>
        /// Parses the opening balance after a five-character tag such as ":60F:" as sign, YYMMDD
        /// date, three-letter currency and amount.
        /// </summary>
        public virtual void ReadStatementOpenBalance(bool required, BankStatementDocument document, out string readValue)
        {
            readValue = string.Empty;

            var index = 5; //index for ':60F:', ':60 M:'
            ReadStatementOpenBalanceField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            // Example: "C230101PLN1000,00" gives sign "C", date 01.01.2023, currency "PLN" and
            // amount text "1000,00" passed to ParseAmount with the sign.
            var statementOpenBalance = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();
            var dateString = statementOpenBalance.Substring(1, 6);

            document.Header.OpenBalance.BalanceSignType = statementOpenBalance.Substring(0, 1);
            document.Header.OpenBalance.Date = new DateTime(
                int.Parse("20" + dateString.Substring(0, 2)), //year
                int.Parse(dateString.Substring(2, 2)), //month
                int.Parse(dateString.Substring(4, 2))//day
                );
            document.Header.OpenBalance.CurrencyType = statementOpenBalance.Substring(7, 3);
            document.Header.OpenBalance.Balance = ParseAmount(document.Header.OpenBalance.BalanceSignType, statementOpenBalance.Substring(10));
        }

        /// <summary>
        /// Decodes the :61: line into the operation; each helper starts where the previous one
        /// stopped, so the order of these calls must not change.
        /// </summary>
        public virtual void ReadStatementOperationStart(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            var index = 4; //index for ':61:'
            ReadOperationField61(required, bankOperation, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            // Example: "2301150115D1234,56NTRFREF//BANKREF" gives value date 15.01.2023, entry
            // date 15.01.2023, sign "D", amount text "1234,56", SWIFT code "TRF", client reference
            // "REF", bank reference "BANKREF" and empty additional info.
            var operationStartInfo = readValue.Substring(index).Trim();
            int currIndex = 0;
            bankOperation.CurrencyDate = ReadOperationCurrencyDate(operationStartInfo, currIndex, out currIndex);
            bankOperation.AccountingDate = ReadOperationAccountingDate(bankOperation.CurrencyDate, operationStartInfo, currIndex, out currIndex);
            bankOperation.OperationSign = ReadOperationSign(operationStartInfo, currIndex, out currIndex);
            bankOperation.Amount = ReadOperationAmount(bankOperation.OperationSign, operationStartInfo, currIndex, out currIndex);
            ReadOperationCodeAfterAmount(bankOperation, operationStartInfo, currIndex, out currIndex);
            bankOperation.ClientReference = ReadOperationClientReference(operationStartInfo, currIndex, out currIndex);
            bankOperation.BankReference = ReadOperationBankReference(operationStartInfo, currIndex, out currIndex);
            bankOperation.AdditionalInfo = ReadOperationAdditionalInfo(operationStartInfo, currIndex, out currIndex);
        }

        /// <summary>
        /// Consumes the :86: field; the base class does not store its text on the operation.
        /// </summary>
        public virtual void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            readValue = string.Empty;
            ReadOperationField86(required, bankOperation, out readValue);
        }

        /// <summary>
        /// The :64: available balance uses the same layout as the closing balance, but after a
        /// four-character tag.
        /// </summary>
        public virtual void ReadStatementActualBalance(bool required, BankStatementDocument document)
        {
            string readValue = string.Empty;
            var index = 4; //index for ':64:'
            ReadActualBalanceField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            var statementActualBalance = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();
            var dateString = statementActualBalance.Substring(1, 6);

            document.Footer.ActualBalance.Date = new DateTime(
                int.Parse("20" + dateString.Substring(0, 2)), //year
                int.Parse(dateString.Substring(2, 2)), //month
                int.Parse(dateString.Substring(4, 2))//day
                );
            document.Footer.ActualBalance.BalanceSignType = statementActualBalance.Substring(0, 1);
            document.Footer.ActualBalance.CurrencyType = statementActualBalance.Substring(7, 3);
            // The amount is taken from the end of the value after date and currency, allowing a
            // leading or trailing minus and up to two decimals after a comma: "C230131PLN1500,25"
            // gives "1500,25".
            var balanceMatch = Regex.Match(statementActualBalance, @"\d{6}\w{2,3}(?<BALANCE>\-?((\d+,\d{1,2})|(\d+)))\-?$");
            document.Footer.ActualBalance.Balance = ParseAmount(document.Footer.ActualBalance.BalanceSignType, balanceMatch.Groups["BALANCE"].Value);
        }

        /// <summary>
        /// Parses :62F:/:62M: as sign, YYMMDD date, three-letter currency and amount, like the
        /// available balance but after a five-character tag.
        /// </summary>
        public virtual void ReadStatementCloseBalance(bool required, BankStatementDocument document)
        {
            string readValue = string.Empty;
            var index = 5; //index for ':62F:' ':62M:'
            ReadCloseBalanceField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            var statementCloseBalance = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();
            var dateString = statementCloseBalance.Substring(1, 6);

            document.Footer.CloseBalance.Date = new DateTime(
                int.Parse("20" + dateString.Substring(0, 2)), //year
                int.Parse(dateString.Substring(2, 2)), //month
                int.Parse(dateString.Substring(4, 2))//day
                );
            document.Footer.CloseBalance.BalanceSignType = statementCloseBalance.Substring(0, 1);
            document.Footer.CloseBalance.CurrencyType = statementCloseBalance.Substring(7, 3);
            var balanceMatch = Regex.Match(statementCloseBalance, @"\d{6}\w{2,3}(?<BALANCE>\-?((\d+,\d{1,2})|(\d+)))\-?$");
            document.Footer.CloseBalance.Balance = ParseAmount(document.Footer.CloseBalance.BalanceSignType, balanceMatch.Groups["BALANCE"].Value);
        }

        /// <summary>
        /// Stores the text of a trailing :86: field, after its four-character tag, as the
        /// statement's bank annotation.
        /// </summary>
        public virtual void ReadStatementBankAddnotation(bool required, BankStatementDocument document)
        {
            string readValue = string.Empty;
            var index = 4; //index for ':86:'
            ReadBankAddnotationField(required, out readValue);
            if (string.IsNullOrEmpty(readValue))
                return;

            document.Footer.BankAddnotation = readValue.Substring(index).Trim();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases the text reader and skips the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer only marks the object as disposed; the text reader is released only
        /// through an explicit Dispose.
        /// </summary>
        ~Import_MT940_MT942_Base()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs at most once; the underlying stream given to StreamToRead is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
	{
            if (!disposed)
            {
                if (disposing)
                {
                    if (textReader != null)
                    {
                        textReader.Dispose();
                    }
                }
                disposed = true;
            }
	}

        #endregion

    }
    #endregion
}
