/*
 * Extension methods that run any IFieldParser against the reader and decide what counts as
 * success.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public static class FieldParserHelper
    {
        /// <summary>
        /// Returns false when the field is absent. If Parse throws, the exception is swallowed, and
        /// the result is true only for an optional field whose value is blank.
        /// </summary>
        public static bool TryParse<T>(this IFieldParser<T> parser, IBufferedTextReader input, T doc)
        {
            bool result = false;

            if (parser.CanParse(input))
            {
                try
                {
                    parser.Parse(input, doc);
                    result = true;
                }
                catch (Exception)
                {
                    // An optional field that was present but empty counts as parsed.
                    result = (parser.IsOptional && parser.FieldValue.Trim() == String.Empty);
                }
            }
            return result;
        }

        /// <summary>
        /// An absent field returns IsOptional, so a missing optional field still counts as success.
        /// A failed parse becomes a BankTransferException unless the field is optional and blank.
        /// </summary>
        public static bool ConditionalParse<T>(this IFieldParser<T> parser, IBufferedTextReader input, T doc)
        {
            bool result = parser.IsOptional;

            if (parser.CanParse(input))
            {
                // Taken before Parse moves the reader. E.g. CurrentLineNr 4 gives startLine 5, and
                // a failure at CurrentLineNr 6 reports range 5..6.
                int startLine = input.CurrentLineNr + 1;

                try
                {
                    parser.Parse(input, doc);
                    result = true;
                }
                catch (Exception exc)
                {
                    if(!parser.IsOptional || parser.FieldValue.Trim() != "")
                    {
                        int endLine = input.CurrentLineNr;
                        // A failure on the same line reports just that one line number.
                        if (endLine > startLine)
                            throw new BankTransferException("Błąd parsowania w wierszach {1}..{2}  : {0}", exc.Message, startLine, endLine);
                        else
                            throw new BankTransferException("Błąd parsowania w wierszu {1} : {0}", exc.Message, startLine);
                    }
                }
            }
            return result;
        }
    }
}
