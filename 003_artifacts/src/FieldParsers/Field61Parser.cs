/*
 * Parses a transaction line (tag :61:) into a BankOperationDocument. Its parts are dates, an
 * optional time, sign letters with an optional currency letter, the amount, a three-character
 * code, the client and bank references and, in multi-line mode, a second line made of an optional
 * three-digit code and free text. The regex is built from the decimal separator and the multi-line
 * settings, and each setter that changes them rebuilds it. Parse writes every value both to the
 * document and to the Operation* properties, so those properties describe only the last operation
 * parsed.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
	public class Field61Parser : ParsableField, IFieldParser<BankOperationDocument>
	{
		protected const string Date = "DATE";
		protected const string Time = "TIME";
		protected const string Sign = "SIGN";
		protected const string Amount = "AMOUNT";
		protected const string Letter = "LETTER";
		protected const string SwiftOrGvc1Code = "SWIFTORGVC1CODE";
		protected const string ClientRefNr = "CLIENTREFNR";
		protected const string BankRef = "BANKREF";
		protected const string NewLine = "NEWLINE";
		protected const string Gvc2Code = "GVC2CODE";
		protected const string Info = "INFO";
		protected const string Gvc2AndInfo = "GVC2ANDINFO";

		protected Regex regex;

		protected Regex currencyThirdLetterRegex = new Regex(@"(RC|RD|C|D)(?<CURRENCYTHIRDLETTER>[A-Z])?", RegexOptions.Compiled);

		protected NumberFormatInfo numberFormatInfo = new NumberFormatInfo
		{
			NumberDecimalSeparator = ",",
			NumberGroupSeparator = "."
		};

		/// <summary>
		/// Field initializers, numberFormatInfo among them, run before this body, and the
		/// multi-line settings are set before the regex is first built because the pattern depends
		/// on them.
		/// </summary>
		public Field61Parser() : base( new[] { ":61:" } )
		{
			multiLine = true;
			multiLineSeparator = "\n";
			regex = new Regex( GetRegExPattern() );
		}

		protected virtual String GetRegExPattern()
		{
		    string decSepLookupStr;
		    // Besides digits, the amount may contain the other separator and whitespace: with ','
		    // as decimal, "1.234,56" and "1 234,56" both match.
		    if( numberFormatInfo.NumberDecimalSeparator == "," )
		    {
		        decSepLookupStr = @"\.\s";
		    }
		    else if( numberFormatInfo.NumberDecimalSeparator == "." )
		    {
		        decSepLookupStr = @"\,\s";
		    }
		    else
		    {
		        decSepLookupStr = @"\s";
		    }

		    // In multi-line mode the client reference stops at the separator, and a separator-led
		    // second line is split into an optional three-digit code and the rest of the text.
		    if ( MultiLine )
			{
				// Date takes 6 to 10 digits, which ParseDates later splits, and Sign takes one or
				// two letters. The amount must end with the decimal separator and at least one
				// digit.
				return $@"(?<{Date}>\d{{6,10}})(?<{Time}>[0-2]\d[0-5]\d[0-5]\d)?(?<{Sign}>[A-Z]{{1,2}})(?<FUNDSCODE>[A-Z]?)(?<{Amount}>[{decSepLookupStr}\d]*\{numberFormatInfo.NumberDecimalSeparator}\d+)(?<{Letter}>[A-Z\d])(?<{SwiftOrGvc1Code}>\w{{3}})(?<{ClientRefNr}>[^/{MultiLineSeparator}]*)" +
						$@"([/]{{2}}(?<{BankRef}>.*))?((?<{NewLine}>[{MultiLineSeparator}])(?<{Gvc2AndInfo}>((?<{Gvc2Code}>\d{{3}})?(?<{Info}>.*))))?";
					}
		        return $@"(?<{Date}>\d{{6,10}})(?<{Time}>[0-2]\d[0-5]\d[0-5]\d)?(?<{Sign}>[A-Z]{{1,2}})(?<FUNDSCODE>[A-Z]?)(?<{Amount}>[{decSepLookupStr}\d]*\{numberFormatInfo.NumberDecimalSeparator}\d+)(?<{Letter}>[A-Z\d])(?<{SwiftOrGvc1Code}>\w{{3}})(?<{ClientRefNr}>[^/]*)" +
					$@"([/]{{2}}(?<{BankRef}>.*))?((?<{Gvc2AndInfo}>((?<{Gvc2Code}>\d{{3}})?(?<{Info}>.*))))?";
		}

		public string NumberDecimalSeparator
		{
			get
			{
				return numberFormatInfo.NumberDecimalSeparator;
			}
			set
			{
				numberFormatInfo.NumberDecimalSeparator = value;

				// The group separator is swapped to the opposite character; any other decimal
				// value leaves it unchanged, and then whitespace is the only grouping the pattern
				// allows.
				if (value == ",")
				{
					numberFormatInfo.NumberGroupSeparator = ".";
				}
				else if (value == ".")
				{
					numberFormatInfo.NumberGroupSeparator = ",";
				}

				// The pattern embeds the separator, so it has to be rebuilt after each change.
				regex = new Regex( GetRegExPattern() );
			}
		}

		public override bool MultiLine
		{
			get
			{
				return base.MultiLine;
			}

			set
			{
				base.MultiLine = value;
				// Rebuilding here keeps the pattern in step with the multi-line mode.
				regex = new Regex( GetRegExPattern() );
			}
		}

		public override string MultiLineSeparator
		{
			get
			{
				return base.MultiLineSeparator;
			}
			set
			{
				base.MultiLineSeparator = value;
				regex = new Regex( GetRegExPattern() );
			}
		}

		public virtual void Parse( IBufferedTextReader input, BankOperationDocument operationDocument )
		{
			string str = Parse( input );

			if( str != string.Empty )
			{
				var match = regex.Match( str );
				if( match.Success )
				{
					// The parser is reused for many operations, so the codes are reset for each
					// one; -1 marks a numeric code that was not found.
					OperationRejected = false;
					OperationCodeGVC1 = -1;
					OperationCodeGVC2 = -1;
					OperationCodeName = string.Empty;
					OperationCodeSWIFT = string.Empty;
				
					operationDocument.BankReference = OperationBankReference = match.Groups[BankRef].Value;
					operationDocument.ClientReference = OperationClientReference = match.Groups[ClientRefNr].Value;
					operationDocument.OperationSign = OperationSign = ParseSign( match.Groups[Sign].Value );
					operationDocument.CurrencyThirdLetter = OperationCurrencyThirdLetter = ParseCurrencyThirdLetter( match.Groups[Sign].Value );
					// Spaces used as thousands grouping are removed before the amount is
					// converted.
					operationDocument.Amount = OperationAmount = ParseAmount( OperationSign, match.Groups[Amount].Value.Replace( " ", "" ), numberFormatInfo );

					DateTime currDate;
					DateTime accounDate;
					ParseDates( match.Groups[Date].Value, out currDate, out accounDate );

					operationDocument.CurrencyDate = OperationCurrencyDate = currDate;
					// When ParseDates returns DateTime.MinValue for the accounting date, the
					// currency date is used instead.
					operationDocument.AccountingDate = OperationAccountingDate = ( accounDate == DateTime.MinValue ) ? currDate : accounDate;
					ParseTransactionTypeIdentificationCode( match, operationDocument );

					// The code and info handling runs only when a second line was matched.
					if( match.Groups[NewLine].Value != string.Empty )
					{
						int value;
						if( ( match.Groups[Gvc2Code].Value != string.Empty ) && 
							int.TryParse( match.Groups[Gvc2Code].Value, out value ) )
						{
							OperationCodeGVC2 = value;
							if( OperationCodeGVC1 == -1 )
							{
								operationDocument.OperationCodeGVC = OperationCodeGVC2;
							}
							else
							{
								operationDocument.AdditionalInfo = OperationAdditionalInfo = match.Groups[Info].Value.Trim();
							}
						}

						// With a numeric GVC1, the whole trimmed second line becomes the info.
						// Otherwise "152 Payment" gives OperationCodeGVC 152 and the untrimmed
						// info " Payment", and a line without leading digits is kept whole and
						// trimmed.
						if( ( OperationCodeGVC1 != -1 ) || ( OperationCodeGVC2 == -1 ) )
						{
							operationDocument.AdditionalInfo = OperationAdditionalInfo = match.Groups[Gvc2AndInfo].Value.Trim();
						}
						else
						{
							operationDocument.AdditionalInfo = OperationAdditionalInfo = match.Groups[Info].Value;
						}

					}
				}
				else
				{
					// Unlike the other parsers, a mismatch or an empty field throws here even when
					// IgnoreInvalid or IsOptional is set.
					throw new BankTransferException( "Nie rozpoznany format pola '{0}' : '{1}'", FieldId, str );
				}
			}
			else
			{
				throw new BankTransferException( "Puste pole '{0}'", FieldId );
			}
		}

		/// <summary>
		/// "CX" gives "X", while "RC" and "D" give an empty string, because a failed match leaves
		/// the group value empty.
		/// </summary>
		protected string ParseCurrencyThirdLetter( string signStr )
		{
			Match match = currencyThirdLetterRegex.Match( signStr );
			return match.Groups["CURRENCYTHIRDLETTER"].Value;
		}

		/// <summary>
		/// "020" is numeric and becomes GVC code 20; a non-numeric code goes to the SWIFT slot if
		/// IsSwiftCode accepts it, and otherwise to the code name.
		/// </summary>
		protected virtual void ParseTransactionTypeIdentificationCode( Match match, BankOperationDocument operationDocument )
		{
			operationDocument.OperationCode = OperationCode = match.Groups[SwiftOrGvc1Code].Value;
			OperationLetter = match.Groups[Letter].Value;

			int value;
			if( int.TryParse( OperationCode, out value ) )
			{
				operationDocument.OperationCodeGVC = OperationCodeGVC1 = value;
			}
			else if( IsSwiftCode( OperationCode ) )
			{
				operationDocument.OperationCodeSWIFT = OperationCodeSWIFT = OperationCode;
			}
			else
			{
				operationDocument.OperationCodeName = OperationCodeName = OperationCode;
			}
		}

		public string OperationBankReference { get; set; }
		public string OperationClientReference { get; set; }
		public BankOperationType OperationSign { get; set; }
		public string OperationCurrencyThirdLetter { get; set; }
		public decimal OperationAmount { get; set; }
		public DateTime OperationCurrencyDate { get; set; }
		public DateTime OperationAccountingDate { get; set; }
		public string OperationLetter { get; set; }
		public string OperationCode { get; set; }
		public string OperationCodeSWIFT { get; set; }
		public string OperationCodeName { get; set; }
		public int OperationCodeGVC1 { get; set; }
		public int OperationCodeGVC2 { get; set; }
		public string OperationAdditionalInfo { get; set; }
		public bool OperationRejected { get; set; }
	}
}
