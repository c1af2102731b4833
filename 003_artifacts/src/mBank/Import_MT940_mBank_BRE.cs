/*
 * Names the mBank (BRE) variant of the mBank MT940 import and gives it its own identifier; the
 * reading logic comes from Import_MT940_mBank.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
    public class Import_MT940_mBank_BRE : Import_MT940_mBank
    {
        public override string FormatName { get { return "mBank (BRE) - MT940"; } }
        public override string BankName { get { return "mBank SA (BRE)"; } }
        public override string[] BankSystemComplements { get { return new[] { " (Beta)", " PAIN (Beta)" }; } }
        /// <summary>
        /// Builds a new identifier from the fixed GUID on every read; assignments are ignored.
        /// </summary>
        public override IIdentifier Id { set { } get { return new CIdentifier(new System.Guid("{03424BAB-2BBB-4C86-B678-70ADDFC9A634}")); } }
    }
}
