/*
 * Copies the opening balance (tag :60F: or :60M:) into the header and sets the document currency
 * from it.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field60Parser : Field606264Parser, IFieldParser<BankStatementDocument>
	{
		public Field60Parser() : base(new[] { ":60F:", ":60M:" }) { }

	    public virtual void Parse( IBufferedTextReader input, BankStatementDocument statementDocument )
		{
			Parse( input );

			// The document currency is written by every balance field, so the field parsed last
			// decides its value.
			statementDocument.Header.OpenBalance.BalanceSignType = BalanceSignType;
			statementDocument.Header.OpenBalance.Balance = Balance;
			statementDocument.Header.OpenBalance.Date = BalanceDate;
			statementDocument.Header.OpenBalance.CurrencyType = BalanceCurrnecyType;
			statementDocument.Currency = BalanceCurrnecyType;
		}
	}
}
