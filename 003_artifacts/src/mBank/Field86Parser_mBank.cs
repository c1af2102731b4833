/*
 * Configures field 86 parsing for mBank: numbered subfields are split on '~' and newlines inside
 * the field become spaces. After the base parse, a redundant contractor account is removed.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
    public class Field86Parser_mBank : Field86Parser
    {
        public Field86Parser_mBank() : base()
        {
            NumberedSubFieldSeparators = "~";
            MultiLineSeparator = "\n";
            MultiLineSeparatorReplacement = " ";
        }

        protected override void Parse_NumberedSubfieldsFormat(string str, BankOperationDocument doc)
        {
            base.Parse_NumberedSubfieldsFormat(str, doc);
            RemoveRedundantContractorAccount(doc);
        }
    }
}
