/*
 * MT940/MT942 import variant that reuses the BZ WBK parsing. After each statement or intraday
 * operation's closing field is read, it calls ExtractOperationClientReferenceNumberFromTitle with
 * false on that operation. It also appends " - REF" to the format name and complement and reports
 * its own GUID.
 */
using System;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;

using PrilaDex.DocumentsSystem.Definitions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Import_MT940_942_BZ_WBK_REF : Import_MT940_942_BZ_WBK
    {
        private Guid formatGuid = new Guid("{0542F5E5-6F7B-436c-80BA-68AD788DDD9E}");

        #region Overrides of ReceiveStatementsFileFormatBase

        public override string FormatName
        {
            get { return base.FormatName + " - REF"; }
        }

        public override string BankName
        {
            get { return base.BankName; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " - REF" }; }
        }

        public override IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        /// <summary>
        /// The base call runs first because it fills bankOperation.Title from subfield 20, and the
        /// operation is passed to the extraction call only after that.
        /// </summary>
        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadStatementOperationEnd(required, bankOperation, out readValue);
            base.ExtractOperationClientReferenceNumberFromTitle(bankOperation,false);
        }
        /// <summary>
        /// The same extraction follows the inherited intraday reader, so MT942 operations get the
        /// same treatment.
        /// </summary>
        public override void ReadIntraDayOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadIntraDayOperationEnd(required, bankOperation, out readValue);
            base.ExtractOperationClientReferenceNumberFromTitle(bankOperation, false);
        }

        #endregion Overrides of ReceiveStatementsFileFormatBase
    }
}
