/*
 * Reads the statement-number field (tag :28: or :28C:), splits its slash-separated text into a
 * statement number and a sequence number, and stores the statement number in the document header.
 * Parse reads the raw field text through the inherited reader-based Parse and hands it to
 * GetStatementNumber for splitting. It then checks the result against any number already in the
 * header, so repeated fields within one document must agree. Both parts also stay on the parser in
 * HeaderStatementNumber and HeaderSequenceNumber.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field28Parser : ParsableField, IFieldParser<BankStatementDocument>
	{
		private const string StatementNumber = "STATEMENTNUMBER";
		private const string StatementSequenceNumber = "STATEMENTSEQUENCENUMBER";
		private const string SequenceNumber = "SEQUENCENUMBER";

		/// <summary>
		/// Three slash-separated parts, where only the first is required and none may cross a line
		/// break; every part can be empty.
		/// </summary>
		protected Regex regex = new Regex($@"(?<{StatementNumber}>[^\/\n]*)(\/(?<{StatementSequenceNumber}>[^\/\n]*))?(\/(?<{SequenceNumber}>.*))?");

		public Field28Parser() : base( new[] { ":28:", ":28C:" } ) { }

		public virtual void Parse( IBufferedTextReader input, BankStatementDocument statementDocument )
		{
			string str = Parse( input );
			if( str != string.Empty )
			{
				string statSeqNumber = string.Empty;

				HeaderStatementNumber = GetStatementNumber( str, out statSeqNumber );
				if( HeaderStatementNumber == string.Empty && !IgnoreInvalid )
				{
					throw new BankTransferException( "Nieprawidłowy lub pusty numer wyciagu '{0}'", statSeqNumber );
				}

				// A header that already holds a number must receive the same number again; a
				// differing one throws unless IgnoreInvalid is set.
				if( !string.IsNullOrWhiteSpace( statementDocument.Header.StatementNumber ) && statementDocument.Header.StatementNumber != HeaderStatementNumber && !IgnoreInvalid )
				{
					throw new BankTransferException( "Zmienił się numer wyciągu z '{0}' na '{1}'", statementDocument.Header.StatementNumber, HeaderStatementNumber );
				}

				HeaderSequenceNumber = statSeqNumber;
				
				statementDocument.Header.StatementNumber = HeaderStatementNumber;
			}
			else if( !IsOptional )
			{
				throw new BankTransferException( "Puste pole '{0}'", FieldId, str );
			}
		}

		public string GetStatementNumber( string str, out string sequenceNumber )
		{
			string statementNumber = string.Empty;
			sequenceNumber = string.Empty;

			var match = regex.Match( str );
			if( match.Success )
			{
				var matchStatementNumber = match.Groups[StatementNumber].Value.Trim();

				// With two parts, "7/12" gives statement "7" and sequence "12"; with three,
				// "7/12/3" gives statement "7/12" and sequence "3".
				if( match.Groups[SequenceNumber].Value.Trim() == string.Empty )
				{
					sequenceNumber = match.Groups[StatementSequenceNumber].Value.Trim();
					statementNumber = matchStatementNumber;
				}
				else
				{
					sequenceNumber = match.Groups[SequenceNumber].Value.Trim();
					statementNumber = matchStatementNumber + '/' + match.Groups[StatementSequenceNumber].Value.Trim();

				}
			}
			else if( !IgnoreInvalid )
			{
				throw new BankTransferException( "Nie rozpoznany format pola '{0}' : '{1}'", FieldId, str );
			}

			return statementNumber;
		}

		public string HeaderStatementNumber { get; set; }

		public string HeaderSequenceNumber { get; set; }
	}
}
