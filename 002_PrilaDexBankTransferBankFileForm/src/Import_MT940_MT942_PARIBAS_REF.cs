/*
 * Extends the Paribas MT940/MT942 import for both statements and intraday reports. After each
 * operation's trailing field is parsed, ExtractOperationClientReferenceNumberFromTitle is run on
 * the filled operation. Name, bank and identifier otherwise follow the parent, with a REF suffix
 * on the name.
 */
using System;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Import_MT940_MT942_PARIBAS_REF : Import_MT940_MT942_PARIBSAS
	{
	    private Guid formatGuid = new Guid("{2F2C92BC-96D2-462c-8846-770856BF6DB2}");

        public override string FormatName
        {
            get
            {
                return base.FormatName + " - REF";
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
            get { return new string[] { }; }
        }


        public override IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
                
            }
        }

        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadStatementOperationEnd(required, bankOperation, out readValue);
            // Must follow the base call, since for statements the base override is what sets
            // bankOperation.Title from subfields 20 to 25.
            this.ExtractOperationClientReferenceNumberFromTitle(bankOperation, false);

        }

        public override void ReadIntraDayOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
		{
			base.ReadIntraDayOperationEnd(required, bankOperation, out readValue);
			// Same step for intraday operations, again run after the base has read the operation.
			this.ExtractOperationClientReferenceNumberFromTitle(bankOperation, false);

		}
	}
}
