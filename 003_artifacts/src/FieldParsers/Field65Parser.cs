/*
 * Parses the optional forward balance (tag :65:); only its currency reaches the document.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field65Parser : Field606264Parser, IFieldParser<BankStatementDocument>
	{
		public Field65Parser() : base(new[] { ":65:" })
		{
			IsOptional = true;
		}

		public virtual void Parse( IBufferedTextReader input, BankStatementDocument statementDocument ) 
		{
			Parse( input );

			statementDocument.Currency = BalanceCurrnecyType;
		}
	}
}
