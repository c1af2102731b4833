/*
 * Runs the inherited numbered-subfield parsing of field 86, then blanks the contractor address on
 * both the document and the parser, so imported operations carry an empty address.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PEKAO
{
    public class Field86Parser_PEKAO : Field86Parser
    {
        public Field86Parser_PEKAO()
            : base()
        {
        }

        protected override void Parse_NumberedSubfieldsFormat(string str, BankOperationDocument doc)
        {
            base.Parse_NumberedSubfieldsFormat(str, doc);
            doc.ContractorAddress = this.OperationContractorAddress = string.Empty;
        }
    }
}
