using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
    public class Import_MT940_mBank_BRE : Import_MT940_mBank
    {
        public override string FormatName { get { return "mBank (BRE) - MT940"; } }
        public override string BankName { get { return "mBank SA (BRE)"; } }
        public override string[] BankSystemComplements { get { return new[] { " (Beta)", " PAIN (Beta)" }; } }
    }
}
