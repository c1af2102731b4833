/*
 * Registers a variant of the BZ WBK MT940/MT942 import that takes all its parsing from the base
 * class. It differs only in its displayed format name, its bank system complement and its own
 * fixed identifier.
 */
using System;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace BankTransfer.BankFileFormatPlugin.BZWBK_14_06
{
	public class Import_MT940_942_BZWBK_14_06 : PrilaDex.BankTransfer.BankFileFormatPlugin.Import_MT940_942_BZ_WBK
	{
		private Guid formatGuid = new Guid("{CC3EADA7-28E9-4169-B709-48B9F9BDF9BC}");
		
		public override string FormatName
		{
			get
			{
				return base.FormatName + " - wer.14.06";
			}
		}

		public override string BankName
		{
			get
			{
				return base.BankName;
			}
		}

		public override string[] BankSystemComplements
		{
			get { return new string[] { " - wer.14.06" }; }
		}

		public override Symfonia.Common.Defs.IIdentifier Id
		{
			get
			{
				return new Symfonia.Common.Defs.CIdentifier(formatGuid);
			}
			// Assigned values are discarded, so Id always reports the identifier built from
			// formatGuid.
			set
			{
				
			}
		}

		public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation,
		                                               out string readValue)
		{
			base.ReadStatementOperationEnd(required, bankOperation, out readValue);
		}
	}
}
