/*
 * Copies the closing balance (tag :62F: or :62M:) into the footer's CloseBalance and sets the
 * document currency from it.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field62Parser : Field606264Parser, IFieldParser<BankStatementDocument>
	{
		public Field62Parser() : base(new[] { ":62F:", ":62M:" }) { }

		public virtual void Parse( IBufferedTextReader input, BankStatementDocument statementDocument )
		{
			Parse( input );

			// A repeated closing field overwrites the footer values left by the earlier one.
			statementDocument.Footer.CloseBalance.BalanceSignType = BalanceSignType;
			statementDocument.Footer.CloseBalance.Balance = Balance;
			statementDocument.Footer.CloseBalance.Date = BalanceDate;
			statementDocument.Footer.CloseBalance.CurrencyType = BalanceCurrnecyType;
			statementDocument.Currency = BalanceCurrnecyType;
		}

	}
}
