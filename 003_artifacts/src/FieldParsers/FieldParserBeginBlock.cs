/*
 * Lets the block markers that wrap a message pass through the same field-parser pipeline. Each
 * overload reads the marker and discards its value, and the document is ignored.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public class FieldParserBeginBlock : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
    {
        /// <summary>
        /// The start marker may be absent, so IsOptional is true, and any of three tag forms is
        /// accepted.
        /// </summary>
        public FieldParserBeginBlock() : base(new[] { "\x01{1:", "{1:", "\x01" })
        {
            IsOptional = true;
        }

        public void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
        {
            Parse(input);
        }

        public void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
        {
            Parse(input);
        }
    }

    /// <summary>
    /// IsOptional is left at its default, and a block can end with any one of three tag forms.
    /// </summary>
    public class FieldParserEndBlock : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
    {
        public FieldParserEndBlock() : base(new[] { "-}", "-", "-\x03" }) { }

        public void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
        {
            Parse(input);
        }

        public void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
        {
            Parse(input);
        }
    }
}
