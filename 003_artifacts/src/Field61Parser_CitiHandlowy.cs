/*
 * Re-splits the additional info left by the base field parser on /OCMT/ and /CTC/ labels. A
 * numeric /CTC/ code and its name move onto the operation document, and every other piece is
 * written back into the additional info.
 */
using System.Text.RegularExpressions;

using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Field61Parser_CitiHandlowy : Field61Parser
    {
        protected Regex regexSubLabel = new Regex(@"\/(OCMT|CTC)\/");

        public override void Parse(IBufferedTextReader input, BankOperationDocument operationDocument)
        {
            base.Parse(input, operationDocument);

            // The info is rebuilt only from these pieces in the loop below, so it is cleared right
            // after splitting.
            var subFields = ParsableField.SubstringSubfields(OperationAdditionalInfo, regexSubLabel);
            OperationAdditionalInfo = string.Empty;

            int operationCodeGVC = -1;
            foreach (var subField in subFields)
            {
                switch (subField.Key)
                {
                    case "/CTC/":
                        // For "/CTC/123 Name", 123 becomes the GVC code and the name is read from
                        // index 4, skipping the character after the code. A null value or a
                        // non-digit start keeps the piece as text.
                        if (int.TryParse(subField.Value?.SubstringSafe(0, 3), out operationCodeGVC))
                        {
                            operationDocument.OperationCodeGVC = OperationCodeGVC1 = operationCodeGVC;
                            operationDocument.OperationCodeName = OperationCodeName = subField.Value?.SubstringSafe(4, 100);
                        }
                        else
                        {
                            OperationAdditionalInfo += subField.Key + subField.Value;
                        }
                        break;
                    case "/OCMT/":
                    default:
                        OperationAdditionalInfo += subField.Key + subField.Value;
                        break;
                }
            }
            operationDocument.AdditionalInfo = OperationAdditionalInfo;
        }
    }
}
