/*
 * A bank-specific parser86 that splits the field text on newlines. The first line is parsed as the
 * contractor account, the last line becomes the title, and the lines between are joined into the
 * contractor name.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;
using System;
using System.Linq;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.VWBank
{
    public class Field86Parser_VWBank: Field86Parser
    {
        public Field86Parser_VWBank()
            : base()
        {

        }

        public override void Parse(Interfaces.IBufferedTextReader input, BankOperationDocument doc)
        {
            Clear();

            var polenie = Parse(input).Split('\n');
            doc.ContractorAccount = OperationContractorAccount = ParseAccountNumber(polenie[0], 15, 31, "Numer rachunku kontrachenta");
            if (polenie.Length > 1)
                doc.Title = OperationTitle = polenie[polenie.Length - 1].RemoveInvalidXmlChars();
            Parse_Title(OperationTitle, doc);
            doc.ContractorName = OperationContractorName = string.Join("", polenie, 1, Math.Max(0, polenie.Length - 2)).RemoveInvalidXmlChars();
        }
    }
}
