/*
 * Shared parsing for balance fields: a sign letter, six date digits, a three-letter currency and
 * an amount with a comma as decimal separator. The parsed values are kept in four properties,
 * which subclasses copy into the statement document. Parse(input) reads the field text through the
 * inherited parser and passes it to Parse(string).
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field606264Parser : ParsableField
	{
		private const string Sign = "SIGN";
		private const string Date = "DATE";
		private const string Currency = "CURRENCY";
		private const string Amount = "AMOUNT";
		private const string numberDecimalSeparator = ",";

		/// <summary>
		/// The match is not anchored, and an optional minus is skipped before the amount, which may
		/// have no fraction, e.g. "C", six digits, "EUR", "1500,25".
		/// </summary>
		protected Regex regex = new Regex($@"(?<{Sign}>[A-Z]{{1}})(?<{Date}>\d{{6}})(?<{Currency}>[A-Z]{{3}})-?(?<{Amount}>\d*(,\d*)?)");

		protected NumberFormatInfo numberFormatInfo = new NumberFormatInfo
		{
			NumberDecimalSeparator = numberDecimalSeparator
		};

		public Field606264Parser( string[] fieldIds ) : base( fieldIds ) { }

		public void Parse( IBufferedTextReader input )
		{
			Parse( base.Parse( input ) );
		}

		public virtual void Parse( string str )
		{
			if( str != string.Empty )
			{
				var match = regex.Match( str );
				if( match.Success )
				{
					// Any letter other than C or D throws, even when IgnoreInvalid is set.
					if( ( match.Groups[Sign].Value != "C" ) && ( match.Groups[Sign].Value != "D" ) )
					{
						throw new BankTransferException( "Nieprawidłowy symbol strony księgowania '{0}'. Dopuszczalne wartości to 'C' - Uznanie (Credit) 'D' - Obciążenie (Debit)", match.Groups[Sign].Value );
					}
					BalanceSignType = match.Groups[Sign].Value;
					Balance = ParsableField.ParseAmount( ParseSign(match.Groups[Sign].Value), match.Groups[Amount].Value, numberFormatInfo );
					BalanceDate = ParseDate( match.Groups[Date].Value );
					BalanceCurrnecyType = match.Groups[Currency].Value;
				}
				else if( !IgnoreInvalid )
				{
					throw new BankTransferException( "Nie rozpoznany format pola '{0}' : '{1}'", FieldId, str );
				}
			}
			else
			{
				// An empty field clears all four properties before the optional check, so values
				// from an earlier field are never carried over.
				BalanceSignType = string.Empty;
				Balance = 0.0M;
				BalanceDate = new DateTime();
				BalanceCurrnecyType = string.Empty;

				if( !IsOptional )
				{
					throw new BankTransferException( "Puste pole '{0}'", FieldId );
				}
			}
		}

		public string BalanceSignType { get; set; }
		public decimal Balance { get; set; }
		public DateTime BalanceDate { get; set; }
		public string BalanceCurrnecyType { get; set; }

	}
}
