/*
 * Registers pain.001.001.03 transfer export for this bank using the shared pain.001 base. Output
 * is UTF-8 (code page 65001), a transfer title is not required, and export is limited to four
 * transfer document types.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
    public class Export_Pain00100103_mBank_BRE : Export_Pain00100103_Base
    {
        protected const string formatName = "mBank - pain.001.001.03";

        private Guid formatGuid = new Guid("{0E36CEEB-483B-4B9F-8606-DF1CEA87915B}");

        public override string FormatName { get { return String.Join(" ", formatName, "(Beta)"); } }
        public override string BankName { get { return "mBank SA (BRE)"; } }
        public override string[] BankSystemComplements { get { return new[] { " PAIN (Beta)" }; } }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Plain, ZUS, US and currency transfers; a new array is built on each read.
        /// </summary>
        public override IEnumerable<Type> SupportedBankTransferTypes { get { return new Type[] { typeof(BankTransferPlainDocument), typeof(BankTransferZusDocument), typeof(BankTransferUsDocument), typeof(BankTransferCurrencyDocument) }; } }

        public Export_Pain00100103_mBank_BRE() : base()
        {
            TargetEncoding = Encoding.GetEncoding(65001);
            TitleRequired = false;
        }
    }
}
