using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	/// <summary>
	/// Bazowa klasa parsera pola MT940: odczyt znacznika pola i jego wierszy oraz wspólne parsowanie wartości
	/// </summary>
	public abstract class ParsableField : IParsableField
	{
		// początek kolejnego pola (:20:, :28C:, :NS:22), bloku ({1:, \x01) lub koniec wyciągu (-, -})
		private static readonly Regex regexFieldStart = new Regex( @"^(:[0-9A-Z]{2,3}:|\{|\x01|\x03|-\}|-\x03|-\s*$)" );
		private static readonly Regex regexSwiftBic = new Regex( @"^[A-Z]{4}(?<COUNTRY>[A-Z]{2})[A-Z0-9]{2}([A-Z0-9]{3})?$" );
		private static readonly Regex regexAccountNumber = new Regex( @"^([A-Z]{2})?\d{2}(?=(\D*\d){8})[0-9A-Z]*$" );
		private static readonly string[] swiftCodes = ( "BNK BOE BRF CAR CAS CHG CHK CLR CMI CMN CMP CMS CMT CMZ COL COM CPN DCR DDT DIS DIV EQA EXT FEX INT LBX LDP MAR MAT " +
			"MGT MSC NWI ODC OPT PCH POP PRN REC RED RIG RTI SAL SEC SLE STO STP SUB SWP TAX TCK TCM TRA TRF TRN UWC VDA WAR" ).Split( ' ' );

		protected static readonly Regex regexBankAccount = new Regex( @"([A-Z]{2}[ ]?)?\d{2}([ -]?[0-9A-Z]{4}){3,7}([ -]?[0-9A-Z]{1,3})?" );
		protected static readonly Regex regexNoDigits = new Regex( @"\D" );
		protected static readonly Regex regexCleanAccountNumber = new Regex( @"[^0-9A-Za-z]" );

		protected bool multiLine;
		protected string multiLineSeparator = "\n";

		public ParsableField( string[] fieldIds )
		{
			FieldIds = fieldIds;
			FieldId = fieldIds[0];
			FieldValue = string.Empty;
			MultiLineSeparatorReplacement = string.Empty;
		}

		public string[] FieldIds { get; private set; }
		public string FieldId { get; protected set; }
		public string FieldValue { get; protected set; }
		public int LineNr { get; protected set; }
		public bool IsOptional { get; set; }
		public bool IgnoreInvalid { get; set; }
		public bool MultiLineAcceptSameId { get; set; }
		public string MultiLineSeparatorReplacement { get; set; }

		public virtual bool MultiLine
		{
			get { return multiLine; }
			set { multiLine = value; }
		}

		public virtual string MultiLineSeparator
		{
			get { return multiLineSeparator; }
			set { multiLineSeparator = value ?? string.Empty; }
		}

		private string MatchFieldId( string line )
		{
			return FieldIds.FirstOrDefault( id => ( line ?? string.Empty ).StartsWith( id, StringComparison.Ordinal ) );
		}

		public bool CanParse( IBufferedTextReader input )
		{
			return input.CanRead && MatchFieldId( input.Peek() ) != null;
		}

		/// <summary>
		/// Czyta wiersz pola (i wiersze kontynuacji dla pól wielowierszowych, łączone separatorem) i zwraca wartość bez znacznika pola
		/// </summary>
		public string Parse( IBufferedTextReader input )
		{
			FieldValue = string.Empty;
			LineNr = input.CurrentLineNr + 1;
			string line = input.Peek();
			string fieldId = MatchFieldId( line );
			if( fieldId == null )
			{
				throw new BankTransferException( "Oczekiwano pola '{0}' w wierszu {1} : '{2}'", FieldId, LineNr, line );
			}
			FieldId = fieldId;
			input.Read();

			var value = new StringBuilder( line.Substring( fieldId.Length ) );
			while( MultiLine && input.CanRead )
			{
				string next = input.Peek() ?? string.Empty;
				string sameId = MultiLineAcceptSameId ? MatchFieldId( next ) : null;
				if( sameId == null && regexFieldStart.IsMatch( next ) )
					break;
				input.Read();
				value.Append( MultiLineSeparator ).Append( next.Substring( sameId == null ? 0 : sameId.Length ) );
			}
			FieldValue = value.ToString();
			return FieldValue;
		}

		/// <summary>
		/// Strona księgowania: C, D, RC, RD (ewentualnie z trzecią literą waluty)
		/// </summary>
		public static BankOperationType ParseSign( string str )
		{
			str = ( str ?? string.Empty ).Trim();
			if( str.StartsWith( "RC" ) )
				return BankOperationType.RC;
			if( str.StartsWith( "RD" ) )
				return BankOperationType.RD;
			if( str.StartsWith( "C" ) )
				return BankOperationType.C;
			if( str.StartsWith( "D" ) )
				return BankOperationType.D;
			throw new BankTransferException( "Nieprawidłowy symbol strony księgowania '{0}'. Dopuszczalne wartości to C, D, RC, RD", str );
		}

		/// <summary>
		/// Kwota ze znakiem: ujemna dla obciążeń (D) i storna uznań (RC)
		/// </summary>
		public static decimal ParseAmount( BankOperationType sign, string amount, NumberFormatInfo numberFormatInfo )
		{
			var styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
			if( numberFormatInfo.NumberGroupSeparator != numberFormatInfo.NumberDecimalSeparator )
				styles |= NumberStyles.AllowThousands;

			decimal value;
			if( !decimal.TryParse( amount, styles, numberFormatInfo, out value ) )
			{
				throw new BankTransferException( "Błąd parsowania kwoty: '{0}'", amount );
			}
			return ( sign == BankOperationType.D || sign == BankOperationType.RC ) ? -value : value;
		}

		/// <summary>
		/// Data w formacie YYMMDD
		/// </summary>
		public static DateTime ParseDate( string str )
		{
			int year, month, day;
			if( str == null || str.Length < 6 || !int.TryParse( str.Substring( 0, 2 ), out year ) || !int.TryParse( str.Substring( 2, 2 ), out month ) ||
				!int.TryParse( str.Substring( 4, 2 ), out day ) || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth( 2000 + year, month ) )
			{
				throw new BankTransferException( "Nieprawidłowa data '{0}', oczekiwany format RRMMDD", str );
			}
			return new DateTime( 2000 + year, month, day );
		}

		/// <summary>
		/// Data waluty YYMMDD i opcjonalna data księgowania MMDD (rok najbliższy dacie waluty); bez daty księgowania zwraca DateTime.MinValue
		/// </summary>
		public static void ParseDates( string str, out DateTime currencyDate, out DateTime accountingDate )
		{
			currencyDate = ParseDate( str );
			accountingDate = DateTime.MinValue;
			if( str.Length >= 10 )
			{
				DateTime date = ParseDate( currencyDate.ToString( "yy" ) + str.Substring( 6, 4 ) );
				if( ( date - currencyDate ).TotalDays > 183 )
					date = date.AddYears( -1 );
				else if( ( currencyDate - date ).TotalDays > 183 )
					date = date.AddYears( 1 );
				accountingDate = date;
			}
		}

		/// <summary>
		/// Czy to trzyznakowy kod transakcji SWIFT (np. TRF, CHG, INT)
		/// </summary>
		public static bool IsSwiftCode( string str )
		{
			return swiftCodes.Contains( str );
		}

		/// <summary>
		/// Czy to kod SWIFT/BIC banku; match zwraca kod kraju z kodu BIC
		/// </summary>
		public static bool IsSwiftBic( string str, out string match )
		{
			var m = regexSwiftBic.Match( ( str ?? string.Empty ).Trim() );
			match = m.Success ? m.Groups["COUNTRY"].Value : string.Empty;
			return m.Success;
		}

		/// <summary>
		/// Numer rachunku bez separatorów; wyjątek, gdy to nie numer rachunku lub długość spoza zakresu
		/// </summary>
		public static string ParseAccountNumber( string str, int minLength, int maxLength, string fieldName )
		{
			string account = regexCleanAccountNumber.Replace( str ?? string.Empty, string.Empty ).ToUpperInvariant();
			if( account.Length < minLength || account.Length > maxLength || !regexAccountNumber.IsMatch( account ) )
			{
				throw new BankTransferException( "Pole '{0}' : nieprawidłowy numer rachunku '{1}' (wymagane od {2} do {3} znaków)", fieldName, str, minLength, maxLength );
			}
			return account;
		}

		/// <summary>
		/// Dzieli tekst na podpola: etykieta (dopasowanie regex) -> tekst do następnej etykiety; tekst przed pierwszą etykietą jest pomijany
		/// </summary>
		public static Dictionary<string, string> SubstringSubfields( string str, Regex regex )
		{
			var result = new Dictionary<string, string>();
			var matches = regex.Matches( str ?? string.Empty );
			for( int i = 0; i < matches.Count; i++ )
			{
				int start = matches[i].Index + matches[i].Length;
				int end = ( i + 1 < matches.Count ) ? matches[i + 1].Index : str.Length;
				string value = str.Substring( start, end - start );
				string label = matches[i].Value;
				result[label] = result.ContainsKey( label ) ? result[label] + value : value;
			}
			return result;
		}
	}
}
