/*
 * Reads the optional, multi-line :86: text that closes a statement and keeps it on the parser in
 * Description, without writing anything to the document.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
    public class Field86EndParser : ParsableField, IFieldParser<BankStatementDocument>
    {
        public Field86EndParser() : base(new[] { ":86:" })
        {
            IsOptional = true;
            multiLine = true;
            multiLineSeparator = "\n";
        }

	    public virtual void Parse( IBufferedTextReader input, BankStatementDocument doc )
	    {
		    // An empty field is allowed here and yields whatever the inherited Parse returns for
		    // it.
		    Description = Parse( input );
	    }

	    public string Description { get; set; }
    }
}
