/*
 * Imports MT940/MT942 statement files through the inherited reader. After each statement or
 * intraday operation has been read, it extracts the client reference number from the operation's
 * title. Only the name suffix, the bank-system complement and the identifier differ from the base
 * format.
 */
using System;
using BankTransfer.BankFileFormatPlugin.BZWBK_14_06;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BZ_WBK_2014_06_REF
{
    public class Import_MT940_942_BZWBK_14_06_REF : Import_MT940_942_BZWBK_14_06, IBankStatementFileFormat
    {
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
            get { return new string[] { " - wer.14.06 - REF" }; }
        }

        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public override IIdentifier Id
        {
            get { return new CIdentifier(this.formatGuid); }
            set { }
        }
        /// <summary>
        /// Returned by Id as a new CIdentifier on each read; the setter ignores assignments.
        /// </summary>
        private Guid formatGuid = new Guid("{74B39587-7649-4438-81EE-EC9A7D11BE2D}");

        /// <summary>
        /// The base read runs first, so the operation's title is filled in before the reference
        /// number is extracted from it.
        /// </summary>
        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadStatementOperationEnd(required, bankOperation, out readValue);
            base.ExtractOperationClientReferenceNumberFromTitle(bankOperation, false);
        }

        public override void ReadIntraDayOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadIntraDayOperationEnd(required, bankOperation, out readValue);
            base.ExtractOperationClientReferenceNumberFromTitle(bankOperation, false);
        }
    }
}
