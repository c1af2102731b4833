/*
 * Copies the optional available-balance field (tag :64:) into the footer's ActualBalance and sets
 * the document currency from it.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field64Parser : Field606264Parser, IFieldParser<BankStatementDocument>
	{
		public Field64Parser() : base(new[] { ":64:" })
		{
			IsOptional = true;
		}

		public virtual void Parse( IBufferedTextReader input, BankStatementDocument statementDocument )
		{
			Parse( input );

			// When the field is empty, zeros and empty strings are written here and the currency
			// is cleared.
			statementDocument.Footer.ActualBalance.BalanceSignType = BalanceSignType;
			statementDocument.Footer.ActualBalance.Balance = Balance;
			statementDocument.Footer.ActualBalance.Date = BalanceDate;
			statementDocument.Footer.ActualBalance.CurrencyType = BalanceCurrnecyType;
			statementDocument.Currency = BalanceCurrnecyType;
		}
	}
}
