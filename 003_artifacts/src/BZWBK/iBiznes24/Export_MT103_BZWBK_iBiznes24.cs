/*
 * Configures the inherited MT103 export for one bank's currency transfers. The constructor sets
 * encoding 1250, the allowed-character patterns, CRLF separators, the comma decimal mark and field
 * options. The properties give a fixed identifier, display name and bank name.
 */
using System;
using System.Linq;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.BZWBK.iBiznes24
{
	/// <summary>
	/// Format MT103 w BZWBK iBiznes24
	/// </summary>
	public class Export_MT103_BZWBK_iBiznes24 : Export_MT103_Base
	{
		protected const string formatName = "BZ-WBK iBiznes24 - MT103";

		public virtual IIdentifier Id
		{
			get
			{
				// A new identifier is built from formatGuid on every read, and the empty setter
				// drops any assigned value.
				return new CIdentifier(formatGuid);
			}
			set
			{
			}
		}

		public override string FormatName
		{
			get
			{
				// Joining with a space gives "BZ-WBK iBiznes24 - MT103 (Beta)".
				return String.Join(" ", new[] { formatName, "(Beta)" });
			}
		}

		public override string BankName
		{
			get
			{
				return "Bank Zachodni WBK SA";
			}
		}				

		private Guid formatGuid = new Guid("{1DB849CA-BD1A-4486-B968-A8F966CEED9D}");

		public Export_MT103_BZWBK_iBiznes24()
		{
			TargetEncoding = System.Text.Encoding.GetEncoding(1250);

			IllegalCharsPattern = @"[^ \/\?\-\+:\(\)\{\}\$\.,'0-9a-zA-Z]";
      IllegalDigitsPattern = @"[^0-9\,]";
      FieldSeparator = "\r\n";
			LineSeparator = "\r\n";
			RemoveDiacritics = false;
			ConvertToUppercase = false;
			// A comma here matches IllegalDigitsPattern, which allows only digits and commas.
			NumberFormatInfo.NumberDecimalSeparator = ",";
			TitleRequired = true;
			Field50_Letter = String.Empty;
			Field52_Letter = "D";
			WithFilenameInField07 = true;
			Field124Incorporate = true;
			Field124SuffixPreffix = "$";
			Field_71ACodingStandard = "BENOURSHA";
		}

		/// <summary>
		/// Ogłasza nazwy obsługiwanych wariantów formatu, w porządku preferowanym
		/// </summary>
		/// <returns>Lista nazw obsługiwanych wariantów formatu w porządku preferowanym</returns>
		public override string[] BankSystemComplements
		{
			get
			{
				// Only one variant is declared.
				return new string[] { " (Beta) - walutowy" };
			}
		}
	}
}
