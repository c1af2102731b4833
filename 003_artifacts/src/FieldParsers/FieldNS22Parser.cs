/*
 * Reads the optional ":NS:22" field for statement or intra-day documents and keeps its text in
 * ClientName. The documents themselves are never written.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public class FieldNS22Parser : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
    {
        public FieldNS22Parser() : base(new string[] { ":NS:22" }) 
        {
            IsOptional = true;
            IgnoreInvalid = true;
        }

        /// <summary>
        /// Both document overloads read the field text through the inherited base.Parse(input) and
        /// then pass it to Parse(string).
        /// </summary>
        public virtual void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
        {
            var str = base.Parse(input);
            Parse(str);
        }

        public virtual void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
        {
            var str = base.Parse(input);
            Parse(str);
        }

        /// <summary>
        /// A single override point for how the field text is stored.
        /// </summary>
        public virtual void Parse(string str)
        {
            ClientName = str;
        }

        public string ClientName { get; set; }

    }
}
