/*
 * Reads MT940 statements and intraday reports by running a fixed sequence of field parsers over a
 * buffered line reader. Each read resets header values on the shared parsers, skips blank lines
 * and an optional leading "{", then loops over three parts: header fields, a run of parser61
 * operations each followed by optional detail fields, and closing fields. With MultiStatement on,
 * the loop peeks at the next statement's header and stops when it belongs to a different
 * statement, reference or account. Errors and warnings are collected into the returned result
 * instead of being thrown. Split-payment operation pairs are linked after all statements are read.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public abstract class Import_MT940_Base : ReceiveStatementsFileFormatBase, IDisposable
    {
        /// <summary>
        /// When false, no header comparison is made, and every statement the reader can start is
        /// parsed into the same document.
        /// </summary>
        public bool MultiStatement { get; set; }

        /// <summary>
        /// Checked only by ReadStatementDocument. When set, a zero-amount operation that no further
        /// parser61 operation follows is dropped without an error. In every other case a zero
        /// amount adds an error, and the operation is still numbered and stored.
        /// </summary>
        public bool IgnoreZeroAmountOnEnd { get; set; }

        public override string[] FileNameExtensions
        {
            get
            {
                // base.FileNameExtensions must return at least one entry, because its first
                // element is appended.
                return new string[] { ".sta", ".mt940", ".mt940x", ".mt942", base.FileNameExtensions[0] };

            }
        }

        public Import_MT940_Base()
        {
            MultiStatement = true;
            parser86End.IsOptional = true;
        }

        /// <summary>
        /// These parsers are shared by every read and keep state between calls, such as LineNr,
        /// FieldValue, OperationAccountingDate and header values. That is why both Read methods
        /// clear the header values before parsing.
        /// </summary>
        protected FieldParserBeginBlock parserBegin = new FieldParserBeginBlock();
        protected Field13Parser parser13 = new Field13Parser();
        protected Field20Parser parser20 = new Field20Parser();
        protected Field25Parser parser25 = new Field25Parser();
        protected Field28Parser parser28 = new Field28Parser();
        protected FieldNS22Parser parserNS22 = new FieldNS22Parser();
        protected FieldNS23Parser parserNS23 = new FieldNS23Parser();
        protected Field60Parser parser60 = new Field60Parser();
        protected Field61Parser parser61 = new Field61Parser();
        protected FieldNS19Parser parserNS19 = new FieldNS19Parser();
        protected Field86Parser parser86 = new Field86Parser();
        protected Field90DParser parser90D = new Field90DParser();
        protected Field90CParser parser90C = new Field90CParser();
        protected Field26Parser parser26 = new Field26Parser();
        protected Field62Parser parser62 = new Field62Parser();
        protected Field64Parser parser64 = new Field64Parser();
        protected Field65Parser parser65 = new Field65Parser();
        protected Field86EndParser parser86End = new Field86EndParser();
        protected FieldParserEndBlock parserEnd = new FieldParserEndBlock();

        /// <summary>
        /// Rebuilt each time a non-null stream is assigned, even when the same stream is assigned
        /// again.
        /// </summary>
        protected Interfaces.IBufferedTextReader textReader;


        public override System.Text.Encoding SourceEncoding
        {
            get
            {
                return base.SourceEncoding;
            }
            set
            {
                base.SourceEncoding = value;
                // Passes the encoding on to parser86 so its field decoding follows the file.
                // textReader takes SourceEncoding when the stream is assigned, so the encoding
                // must be set first.
                this.parser86.SourceEncoding = value;
            }
        }

        public override Stream StreamToRead
        {
            set
            {
                if (base.StreamToRead != value)
                {
                    base.StreamToRead = value;
                    // Format detection in parser86 restarts for a new stream, so a format guessed
                    // from an earlier file is not reused.
                    parser86.GuessedFormat = Field86Parser.FormatType.Unknown;
                }
                if (value != null)
                    textReader = new BufferedTextLineReader(value, this.SourceEncoding, 50);
                else
                    textReader = null;
            }
        }

        public override bool CanRead
        {
            get
            {
                // Fails when no stream has been assigned, because textReader is null then.
                return textReader.CanRead;
            }
        }

        public void SkipLine()
        {
            textReader.Read();
        }

        /// <summary>
        /// Skips at most one line and does not check CanRead before peeking.
        /// </summary>
        public void SkipWhitespaceLine()
        {
            if (textReader.Peek().Trim() == string.Empty)
                SkipLine();
        }

        public void SkipWhitespaceLines()
        {
            while (textReader.CanRead)
            {
                if (textReader.Peek().Trim() == string.Empty)
                    SkipLine();
                else
                    break;
            }
        }

        public override bool CanReadStatement()
        {
            // Consumes leading blank lines as a side effect. A statement may open with the begin
            // block or, when that block is optional, directly with a parser20 field.
            SkipWhitespaceLines();
            var res = parserBegin.CanParse(textReader);
            if (!res && parserBegin.IsOptional)
                res = parser20.CanParse(textReader);
            return res;
        }

        public override bool CanReadIntraDay()
        {
            SkipWhitespaceLines();
            int lineNum;
            // A parser20 reference containing STARTDISP or STARTSUM marks an intraday start;
            // failing that, any parser13 field found by the peek is accepted.
            var peekStr = textReader.Peek(parser20.FieldIds, out lineNum);
            if (peekStr != string.Empty)
                if (this.parser20.GetReferenceNumber(peekStr).Contains("STARTDISP") || this.parser20.GetReferenceNumber(peekStr).Contains("STARTSUM"))
                    return true;

            return this.textReader.Peek(parser13.FieldIds, out lineNum) != string.Empty; ;
        }

        public override IResult ReadStatementDocument(out BankStatementDocument document)
        {
            var res = new CResult("Odczyt dokumentu wyciągu z pliku MT940");
            // The document is always created, so callers get everything parsed before an error
            // together with the error in the result.
            document = new BankStatementDocument();
            parser20.HeaderReferenceNumber = string.Empty;
            parser25.HeaderAccountNumber = string.Empty;
            parser28.HeaderStatementNumber = string.Empty;
            parserNS22.ClientName = string.Empty;
            parserNS23.ClientAccountName = string.Empty;

            DateTime lastDate = DateTime.MinValue;
            // statementOrderNumber runs across every statement merged into this document, while
            // dailyOrderNumber restarts whenever the accounting date changes. For operations dated
            // 1, 1, 2, 1, DayOrder becomes 1, 2, 1, 1.
            int dailyOrderNumber = 0;
            int statementOrderNumber = 0;
            try
            {
                SkipWhitespaceLines();
                // A "{" line before the first statement is consumed so that CanReadStatement sees
                // the first field.
                if (textReader.Peek() == "{")
                    textReader.Read();

                while (CanReadStatement())
                {
                    //sprawdzane są kolejne dokumenty. Jeżeli MultiStatement == true, możliwe jest aby w pliku
                    //znajdował się więcej niż jeden wyciąg dla tego samego numeru konta
                    if (MultiStatement)
                    {
                        // The first statement has an empty header, so it is never compared. Later
                        // ones are checked by statement number (its error message is ignored),
                        // then reference, then account with spaces removed, and any mismatch ends
                        // the document.
                        if(!string.IsNullOrEmpty(document.Header.StatementNumber))
                        {
                            int line;
                            var peekStr = textReader.Peek(this.parser28.FieldIds, out line);
                            string errMsg;
                            if (peekStr != string.Empty)
                                if (document.Header.StatementNumber != this.parser28.GetStatementNumber(peekStr, out errMsg))
                                    break;
                        }

                        if (!string.IsNullOrEmpty(document.Header.ReferenceNumber))
                        {
                            int line;
                            var peekStr = textReader.Peek(this.parser20.FieldIds, out line);
                            if (peekStr != string.Empty)
                                if (document.Header.ReferenceNumber != this.parser20.GetReferenceNumber(peekStr))
                                    break;
                        }

                        if (!string.IsNullOrEmpty(document.Header.AccountNumber))
                        {
                            int line;
                            var peekStr = textReader.Peek(this.parser25.FieldIds, out line);
                            if (peekStr != string.Empty)
                                if (document.Header.AccountNumber.Replace(" ", "") != this.parser25.PeekAccountNumber(peekStr))
                                    break;
                        }
                    }

                    #region Read sequence

                    int headerStartLine = textReader.CurrentLineNr;
                    parserBegin.ConditionalParse(this.textReader, document);
                    parser20.ConditionalParse(textReader, document);
                    parser25.ConditionalParse(textReader, document);
                    parser28.ConditionalParse(textReader, document);
                    parserNS22.ConditionalParse(textReader, document);
                    parserNS23.ConditionalParse(textReader, document);
                    parser60.ConditionalParse(textReader, document);

                    #endregion

                    // If no header parser consumed a line, the reader has not moved. Reading stops
                    // with an error instead of continuing from an unrecognised line, and
                    // split-payment pairing is skipped in that case.
                    if (headerStartLine == textReader.CurrentLineNr)
                    {
                        res.Add(new BankTransferException("Błąd odczytu nagłówka, nieprawidłowy format pola w wierszu {0}'", textReader.CurrentLineNr + 1));
                        return res;
                    }

                    while (parser61.CanParse(textReader))
                    {
                        BankOperationDocument parsedOperation = new BankOperationDocument();
                        // Set before parsing so the detail parsers see the account. It is set
                        // again after parsing, so the stored value is always the header account
                        // whatever the parsers wrote.
                        parsedOperation.ClientAccount = document.Header.AccountNumber;
                        parser61.ConditionalParse(textReader, parsedOperation);
                        parserNS19.ConditionalParse(textReader, parsedOperation);
                        parser86.ConditionalParse(textReader, parsedOperation);

                        if(parsedOperation.Amount == decimal.Zero)
                        {
                            // Checked after parser86, so parser61.CanParse here looks at the line
                            // after this operation's details.
                            if (!IgnoreZeroAmountOnEnd || parser61.CanParse(textReader))
                            {
                                res.Add(new BankTransferException(string.Format("Zerowa kwota przelewu w wierszu {0} : '{1}'",
                                    parser61.LineNr,
                                    parser61.FieldValue)));
                            }
                            else
                                continue;
                        }

                        // Numbers are assigned before the rejection check, so a rejected operation
                        // still uses a StatementOrder and DayOrder value, leaving gaps among the
                        // stored operations.
                        parsedOperation.StatementOrder = ++statementOrderNumber;
                        if (lastDate != parser61.OperationAccountingDate)
                        {
                            lastDate = parser61.OperationAccountingDate;
                            dailyOrderNumber = 0;
                        }
                        parsedOperation.DayOrder = ++dailyOrderNumber;
                        parsedOperation.ClientAccount = document.Header.AccountNumber;

                        // A rejected operation becomes a warning in the result and is not added to
                        // the document.
                        if (parser61.OperationRejected)
                        {
                            res.Add(new SCTWarning(string.Format("Przelew numer {0}, z wiersza {1} został odrzucony przez bank.\\n'{2}'",
                                    parsedOperation.StatementOrder,
                                    parser61.LineNr,
                                    parser61.FieldValue
                                )));
                        }
                        else
                            document.AddOperation(parsedOperation);
                    }

                    // Closing fields are tried in this fixed order after the last operation.
                    parser26.ConditionalParse(textReader, document);
                    parser62.ConditionalParse(textReader, document);
                    parser64.ConditionalParse(textReader, document);
                    parser65.ConditionalParse(textReader, document);

                    parser86End.ConditionalParse(textReader, document);
                    parserEnd.ConditionalParse(textReader, document);
                    SkipWhitespaceLines();
                }

                // Runs once over all operations of the merged document, and only when the header
                // account passes IsNotVatAccount.
                if(IsNotVatAccount(document.Header.AccountNumber))
                    foreach (var couple in FindCoupleSplitPaymentOperations(document.BankOperations))
                        document.AddVatOperationPair(couple);
            }
            catch (BankTransferException ex)
            {
                // BankTransferException instances from the parsers are added as they are; any
                // other exception is wrapped with the reader's current line number.
                res.Add(ex);
            }
            catch (Exception ex)
            {
                res.Add(new BankTransferException("Błąd odczytu w wierszu {0} : '{1}'", textReader.CurrentLineNr + 1, ex.Message));
            }


            return res;
        }

        /// <summary>
        /// Differs from ReadStatementDocument in several ways. The header uses parser13 instead of
        /// parser28 and parser60, and MultiStatement compares only the account. Every zero amount
        /// is reported and the operation kept, the trailer is parser90D, parser90C and the end
        /// block, and operations go straight into BankOperations.
        /// </summary>
        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            var res = new CResult("Odczyt dokumentu wyciągu IntraDay z pliku MT940");
            document = new BankIntraDayDocument();
            parser20.HeaderReferenceNumber = string.Empty;
            parser25.HeaderAccountNumber = string.Empty;
            parser28.HeaderStatementNumber = string.Empty;
            parserNS22.ClientName = string.Empty;
            parserNS23.ClientAccountName = string.Empty;

            DateTime lastDate = DateTime.MinValue;
            int dailyOrderNumber = 0;
            int statementOrderNumber = 0;
            try
            {
                SkipWhitespaceLines();
                if (textReader.Peek() == "{")
                    textReader.Read();

                while (CanReadIntraDay())
                {

                    //sprawdzane są kolejne dokumenty. Jeżeli MultiStatement == true, możliwe jest aby w pliku
                    //znajdował się więcej niż jeden wyciąg dla tego samego numeru konta
                    if (MultiStatement)
                    {
                        if (!string.IsNullOrEmpty(document.AccountNumber))
                        {
                            int line;
                            var peekStr = textReader.Peek(this.parser25.FieldIds, out line);
                            if (peekStr != string.Empty)
                                if (document.AccountNumber.Replace(" ", "") != this.parser25.PeekAccountNumber(peekStr))
                                    break;
                        }
                    }

                    #region Read sequence

                    int headerStartLine = textReader.CurrentLineNr;
                    parserBegin.ConditionalParse(this.textReader, document);
                    parser20.ConditionalParse(textReader, document);
                    parser25.ConditionalParse(textReader, document);
                    parser13.ConditionalParse(textReader, document);
                    parserNS22.ConditionalParse(textReader, document);
                    parserNS23.ConditionalParse(textReader, document);

                    #endregion

                    if (headerStartLine == textReader.CurrentLineNr)
                    {
                        res.Add(new BankTransferException("Błąd odczytu nagłówka intraday, nieprawidłowy format pola w wierszu {0}'", textReader.CurrentLineNr + 1));
                        return res;
                    }

                    while (parser61.CanParse(textReader))
                    {
                        BankOperationDocument parsedOperation = new BankOperationDocument();
                        parsedOperation.ClientAccount = document.AccountNumber;
                        parser61.ConditionalParse(textReader, parsedOperation);
                        parserNS19.ConditionalParse(textReader, parsedOperation);
                        parser86.ConditionalParse(textReader, parsedOperation);

                        // IgnoreZeroAmountOnEnd is not consulted here.
                        if (parsedOperation.Amount == decimal.Zero)
                        {
                            res.Add(new BankTransferException(string.Format("Zerowa kwota przelewu w wierszu {0} : '{1}'",
                                parser61.LineNr,
                                parser61.FieldValue)));
                        }

                        parsedOperation.StatementOrder = ++statementOrderNumber;
                        if (lastDate != parser61.OperationAccountingDate)
                        {
                            lastDate = parser61.OperationAccountingDate;
                            dailyOrderNumber = 0;
                        }
                        parsedOperation.DayOrder = ++dailyOrderNumber;
                        parsedOperation.ClientAccount = document.AccountNumber;

                        if (parser61.OperationRejected)
                        {
                            res.Add(new SCTWarning(string.Format("Przelew numer {0}, z wiersza {1} został odrzucony przez bank.\\n'{2}'",
                                    parsedOperation.StatementOrder,
                                    parser61.LineNr,
                                    parser61.FieldValue
                                )));
                        }
                        else
                            document.BankOperations.Add(parsedOperation);
                    }

                    parser90D.ConditionalParse(textReader, document);
                    parser90C.ConditionalParse(textReader, document);
                    parserEnd.ConditionalParse(textReader, document);
                    SkipWhitespaceLines();
                }

                if (IsNotVatAccount(document.AccountNumber))
                    foreach (var couple in FindCoupleSplitPaymentOperations(document.BankOperations))
                        document.AddVatOperationPair(couple);
            }
            catch (BankTransferException ex)
            {
                res.Add(ex);
            }
            catch (Exception ex)
            {
                res.Add(new BankTransferException("Błąd odczytu w wierszu {0} : '{1}'", textReader.CurrentLineNr + 1, ex.Message));
            }


            return res;
        }


        #region Dispose code
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Import_MT940_Base()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (textReader != null)
                        textReader.Dispose();
                    // Assigning null through the setter also clears textReader after it has been
                    // disposed above.
                    StreamToRead = null;
                }

                disposed = true;
            }
        }
        private bool disposed = false;
        #endregion
    }
}
