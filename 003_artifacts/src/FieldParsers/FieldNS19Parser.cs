/*
 * Reads the optional ":NS:19" field and keeps its raw text in Time, without writing to the
 * operation document.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public class FieldNS19Parser : ParsableField, IFieldParser<BankOperationDocument>
    {
        public FieldNS19Parser() : base(new string[] { ":NS:19" }) 
        {
            IsOptional = true;
            IgnoreInvalid = true;
        }

        /// <summary>
        /// Virtual, so a subclass can also copy the value into the document.
        /// </summary>
        public virtual void Parse(IBufferedTextReader input, BankOperationDocument operationDocument)
        {
            var str = Parse(input);
            Time = str;
        }

        public string Time { get; set; }
    }
}
