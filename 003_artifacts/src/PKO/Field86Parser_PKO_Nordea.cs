/*
 * Parses field 86 of an MT940 operation in the PKO/Nordea layout into a BankOperationDocument. The
 * base parser reads the raw text and joins its lines with '\n'. Those lines are then read by
 * position: the first as the contractor account or the start of the title, the second as the
 * contractor name, and the rest as title.
 */
using System;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    public class Field86Parser_PKO_Nordea : Field86Parser
    {
        public Field86Parser_PKO_Nordea() : base()
        {
            // Must match the '\n' that Parse later splits on, so the base parser's joined lines
            // can be taken apart again.
            MultiLineSeparator = "\n";
        }

        override public void Parse(IBufferedTextReader input, BankOperationDocument doc)
        {
            Clear();

            string parseResult = Parse(input);
            if (parseResult != string.Empty)
            {

                string[] parseResults = parseResult.Split('\n');

                if (parseResults.Length >= 1 && (parseResults[0]).Trim() != string.Empty)
                {
                    try
                    {
                        // If the first line does not parse as an account number, the exception is
                        // swallowed and the line becomes the start of the title instead.
                        OperationContractorAccount = ParseAccountNumber(parseResults[0], 15, 31, "Numer rachunku");
                    }
                    catch (Exception)
                    {
                        OperationTitle = ExtensionMethods.AppendSpaceIfNotEmpty(parseResults[0]);
                    }
                }
                if (parseResults.Length >= 2)
                {
                    OperationContractorName = parseResults[1];
                }
                // Lines from the third one onward are concatenated with no separator between them.
                for (int i = 2; i < parseResults.Length; i++)
                    OperationTitle += parseResults[i];

                // XML-invalid characters are removed before the title is parsed further and before
                // any value is copied into the document.
                doc.Title = OperationTitle = OperationTitle.RemoveInvalidXmlChars();

                Parse_Title(OperationTitle, doc);

                doc.ContractorAccount = OperationContractorAccount;
                doc.ContractorName = OperationContractorName = OperationContractorName.RemoveInvalidXmlChars();
                doc.ContractorAddress = OperationContractorAddress = OperationContractorAddress.RemoveInvalidXmlChars();
            }
        }
    }
}
