/*
 * Parses field 86 for the format whose subfields are introduced by '?'. Parse joins the field's
 * lines and settles the format when neither a guessed nor an approved format is known. It then
 * delegates to the base parsing and to title parsing. If the base guess fails, 11 to 15
 * '?'-introduced parts mean the specific-subfield layout, while CNX-style slash labels or anything
 * unrecognised raise BankTransferException. Parse_SpecificSubfieldFormat maps the split parts by
 * position to the operation code name, title, contractor name and account, and clears an account
 * of "0".
 */
using System;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Field86Parser_BGZ_BNP_Paribas : Field86Parser
    {
        /// <summary>
        /// Matches 11 to 15 consecutive "?" groups, each followed by text up to the next "?".
        /// </summary>
        private Regex regexFormatBGZ = new Regex(@"(\?([^?]*)){11,15}");
        /// <summary>
        /// Matches slash-delimited labels such as /ORDP/ or /REMI/, whose presence marks the
        /// unsupported CNX layout.
        /// </summary>
        private Regex regexFormatSubLabelCNX = new Regex(@"(\/(TYPE|ORDP|BENM|ACC|OCMT|EXCH|REMI|OBK|BBK|OBEN|RREA|ETEI|DT|INT|FI|SD|ED|NG|EXCH|KB|INFO)\/)", RegexOptions.Compiled);

        /// <summary>
        /// Konstruktor klasy <see cref="Field86Parser_BGZ_BNP_Paribas"/>.
        /// </summary>
        public Field86Parser_BGZ_BNP_Paribas() : base()
        {
            NumberedSubFieldSeparators = @"\^>";
            SubFieldSeparator = '^';

            IsOptional = true;
            multiLine = true;
            multiLineSeparator = "\n"; // WB-7591 - zmiana kodu na nadal istniejącego, jednak błędnie kodowanego
        }

        /// <inheritdoc/>
        public override void Parse(IBufferedTextReader input, BankOperationDocument doc)
        {
            string str = Parse(input);
            if (!string.IsNullOrEmpty(MultiLineSeparator))
            {
                // Lines are joined with nothing between them, so a subfield broken across lines is
                // rejoined.
                str = str.Replace(MultiLineSeparator, string.Empty);
            }
            if ((FormatType.Unknown == GuessedFormat) && (FormatType.Unknown == ApprovedFormat))
            {
                if (FormatType.Unknown == GuessedFormat)
                    GuessFormat(str);

                if (FormatType.Unknown == GuessedFormat)
                {
                    if (regexFormatBGZ.Match(str).Success)
                    {
                        GuessedFormat = FormatType.SpecificSubfieldFormat;
                    }
                    else if (ParsableField.SubstringSubfields(str, regexFormatSubLabelCNX).Count > 0)
                    {
                        throw new BankTransferException("Format MT940 'CNX' nie jest obsługiwany. Zmień format na stronie banku.");
                    }
                    else
                    {
                        throw new BankTransferException(string.Format("Nie rozpoznany format pola '{0}' : '{1}'.\n" +
                            "Być może jest to nieobsługiwany format 'CNX'.\n" +
                            "Zmień format na stronie banku.", FieldId, str));
                    }
                }
            }

            Parse(str, doc);

            // Parse_Title receives OperationTitle as filled by the preceding Parse(str, doc) call,
            // so it has to come after it.
            Parse_Title(OperationTitle, doc);

            doc.ContractorAddress = OperationContractorAddress = string.Empty; // WB-7249 - zabezpieczenie, gdyby z jakichś powodów ta linia pojawiła się w pliku
        }

        /// <inheritdoc/>
        protected override void Parse_SpecificSubfieldFormat(string str, BankOperationDocument doc)
        {
            OperationTitle = string.Empty;

            if (string.IsNullOrEmpty(str))
                return;

            // Part 0 is the text before the first '?', so index 8 is the eighth '?'-introduced
            // part and needs at least nine parts.
            var subfields = str.RemoveInvalidXmlChars().Split('?');

            doc.OperationCodeName = OperationCodeName = subfields[8].Trim();
            // With exactly 12 parts, positions 9, 10 and 11 are title, contractor name and
            // account; a name longer than 200 characters keeps its first 200, and the rest goes to
            // the contractor address.
            if (subfields.Length == 12)
            {
                OperationTitle = subfields[9].Trim();
                OperationContractorName = subfields[10].RemoveInvalidXmlChars().Trim();
                if (OperationContractorName.Length > 200)
                {
                    var fullContractorName = OperationContractorName;
                    doc.ContractorName = OperationContractorName = fullContractorName.Substring(0, 200);
                    doc.ContractorAddress = OperationContractorAddress = fullContractorName.Substring(200);
                }
                else
                {
                    doc.ContractorName = OperationContractorName;
                }

                doc.ContractorAccount = OperationContractorAccount = ClearAccountNo(subfields[11].Trim());
            }
            else if (subfields.Length > 12)
            {
                // Extra parts mean the title itself contained '?', so the last two parts are name
                // and account, and parts 9 to length-3 are rejoined with '?'; with 14 parts the
                // title becomes parts 9, 10 and 11 joined by '?'.
                doc.ContractorName = OperationContractorName = subfields[subfields.Length - 2];
                for (var idx = 9; idx < subfields.Length - 2; idx++)
                {
                    if (idx == subfields.Length - 3)
                        OperationTitle += subfields[idx];
                    else
                        OperationTitle += subfields[idx] + "?";// Liczy się ostatnie pole z numerem konta.
                }
                doc.ContractorAccount = OperationContractorAccount = ClearAccountNo(subfields[subfields.Length - 1]);
            }
            // An account of "0" means none, so it is cleared on both parser and document.
            if (OperationContractorAccount.Equals("0"))
            {
                OperationContractorAccount = string.Empty;
                doc.ContractorAccount = OperationContractorAccount;
            }
        }

        string ClearAccountNo(string input)
        {
            // Takes the first regexBankAccount match and strips regexCleanAccountNumber matches
            // from it; input with no account match yields an empty string.
            return regexCleanAccountNumber.Replace(regexBankAccount.Match(input).Value, string.Empty);
        }
    }
}
