/*
 * Parses the :86: field of an MT940 statement into an operation document by splitting its text on
 * slash labels such as /BE/, /BO1/ or /PY/ and routing each value by whether the operation is
 * outgoing. Parse reads and cleans the raw text. When the numbered-subfield pattern matches, it
 * takes the labelled text from numbered entries 20 to 30; otherwise it prefixes ":86:" to the
 * whole text. MapProperties then fills the parser's Operation* properties and some local
 * accumulators. It appends leftovers to the title while there is room, or else to the additional
 * info, and finally copies the results onto the document.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    /// <summary>
    /// Pasror pola definicji operacji (:86:) formatu MT940 banku Citi Handlowy.
    /// </summary>
    public class Field86Parser_CitiHandlowy : Field86Parser
    {
        /// <summary>
        /// Matches ":86:" or any listed label between slashes. Optional suffixes such as BN1 or
        /// PY01 give the variants MapProperties switches on; labels with no case there end up in
        /// the additional info.
        /// </summary>
        protected Regex regexSubLabel = new Regex(@":86:|(\/([1-4]F|AB[1-4]?|AC|ACDT|AD|ALCR|AM|AO|AR|AS|BA|BB|BBLR|BC|BCN|BE|BI|BLCR|BN[1-4]?|BNC|BNREF|BO[1-4]?|BOC|BR|BTC|BTN|BVFD|BVOD|BVPD|BVTD|CA|CBK[1-4]?|CBLR|CD|CDT|CE|CF|CH|CHN|CI|CM|CN|CO|CQ|CR|CT|CY|DC|DSEQ|DV|ED|EI[1-2]?|ER|FCT|FXREF|IB(K)?[1-4]?|IP|IR|IREF|LOC|LOCI|MREF|NA|NAC|NAP|NAT|NM|NN|NND|NSD|OA|OB[1-4]?|OCMT|OK[1-4]?|PAYSUP|PC|PDC|PI|PN|PREF|PRREF|PY(0)?[1-9]?|PYD|PYO|RD|REF|REGC|RF|RI|RM|RMREF|ROC|SCID|SK|SN|SR|ST|TAX|TC|TCOUNT|TD|TE|TT|TX|UAMR|UASP|UB|UBC|UN|UR|URC|WR|WT)\/)");

        /// <summary>
        /// Sets the numbered-subfield separator to a regex-escaped question mark.
        /// </summary>
        public Field86Parser_CitiHandlowy()
        {
            NumberedSubFieldSeparators = @"\?";
        }
        /// <summary>
        /// Clears state first because MapProperties appends to properties such as
        /// OperationContractorName and OperationClientInfo instead of only assigning them.
        /// </summary>
        public override void Parse(IBufferedTextReader input, BankOperationDocument doc)
        {
            Clear();

            var mt940 = Parse(input);

            if (!string.IsNullOrEmpty(MultiLineSeparator))
            {
                // Removes the multi-line separator so that labels and values split by it are read
                // as one string.
                mt940 = mt940.Replace(MultiLineSeparator, string.Empty);
            }
            mt940 = mt940.RemoveInvalidXmlChars();
            // If the text is empty after cleaning, the document is left untouched.
            if (mt940 != string.Empty)
            {
                Dictionary<string, string> subFields = null;
                Match match = regexNumberedSubfieldsFormat.Match(mt940);
                if (match.Success)
                {
                    GuessedFormat = FormatType.NumberedSubfieldsFormat;
                    // The separator character is taken from the match's Separator group.
                    SubFieldSeparator = match.Groups[Separator].Value[0];
                    Parse_NumberedSubfieldsFormat(mt940, doc);
                    // Entries 20 to 30 of the numbered array are joined and re-split on slash
                    // labels. Title and additional info are then cleared so that MapProperties
                    // builds them only from those labels.
                    OperationTitle = string.Join(string.Empty, numberedSubFieldArray, 20, 11);
                    subFields = SubstringSubfields(OperationTitle);
                    OperationAdditionalInfo = string.Empty;
                    OperationTitle = string.Empty;
                }
                else
                {
                    // Prefixing ":86:" lets the text before the first slash label be keyed ":86:",
                    // which MapProperties reads as the numeric code.
                    subFields = SubstringSubfields(":86:" + mt940);
                }

                // The free-text layout needs at least two pieces, since the added ":86:" prefix
                // can supply one by itself; the numbered layout needs just one.
                if (subFields.Count >= (match.Success ? 1 : 2))
                {
                    OperationContractorName = string.Empty;
                    OperationDescription = string.Empty;
                    MapProperties(subFields, doc);
                }
                else
                {
                    // With too few labels, only the free-text layout falls back to
                    // Parse_NoneFormat, and both layouts then run Parse_Title on whatever title is
                    // set.
                    if (!match.Success)
                    {
                        Parse_NoneFormat(mt940, doc);
                    }
                    Parse_Title(OperationTitle, doc);
                }
            }
        }

        private void MapProperties(Dictionary<string, string> subFields, BankOperationDocument doc)
        {
            bool isOutcome = (doc.OperationSign == BankOperationType.D || doc.OperationSign == BankOperationType.RC);

            var operationAccountNumber = string.Empty;
            var eff = string.Empty;
            var csst = string.Empty;
            var additionalInfo = string.Empty;
            var cvib = string.Empty;

            foreach (var subField in subFields)
            {
                string label = subField.Key;
                switch (label)
                {
                    case "/AB/":
                        // When /AB1/ is present, /AB/ is kept apart from the account number built
                        // from /AB1/ to /AB3/. For outgoing operations it only fills a contractor
                        // account that is still empty.
                        if (subFields.ContainsKey("/AB1/"))
                        {
                            if (isOutcome)
                            {
                                if (string.IsNullOrWhiteSpace(OperationContractorAccount))
                                {
                                    OperationContractorAccount = subField.Value;
                                }
                            }
                            else
                            {
                                OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                            }
                        }
                        else
                        {
                            operationAccountNumber = (subField.Key + subField.Value);
                        }
                        break;
                    case "/BE/":
                        if (isOutcome)
                        {
                            OperationContractorName = subField.Value;
                        }
                        else
                        {
                            OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                        }
                        break;
                    case "/BI/":
                        if (isOutcome)
                        {
                            OperationContractorAccount = subField.Value;
                        }
                        else
                        {
                            OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                        }
                        break;
                    case "/BN/":
                    case "/BN1/":
                    case "/BN2/":
                    case "/BN3/":
                    case "/BN4/":
                        if (subFields.ContainsKey("/BE/"))
                        {
                            if (isOutcome)
                            {
                                OperationContractorAddress = OperationContractorAddress.AppendSpaceIfNotEmpty() + subField.Value;
                            }
                            else
                            {
                                OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                            }
                        }
                        else
                        {
                            if (isOutcome)
                            {
                                OperationContractorName = OperationContractorName.AppendSpaceIfNotEmpty() + subField.Value;
                            }
                            else
                            {
                                OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                            }
                        }
                        break;
                    case "/BO/":
                    case "/BO1/":
                    case "/BO2/":
                    case "/BO3/":
                    case "/BO4/":
                        if (!isOutcome)
                        {
                            // A /BO/ followed by /BO1/ may hold the originator's account, and
                            // ParseAccountNumber with bounds 15 and 31 decides. An empty result or
                            // an exception sends the text to the name instead; it is trimmed only
                            // when no exception occurred.
                            if (subField.Key.Equals("/BO/") && subFields.ContainsKey("/BO1/"))
                            {
                                try
                                {
                                    var parsedAccounNumber = ParsableField.ParseAccountNumber(subField.Value.Trim(), 15, 31, "Numer rachunku");
                                    if (!string.IsNullOrEmpty(parsedAccounNumber))
                                    {
                                        OperationContractorAccount = parsedAccounNumber;
                                    }
                                    else
                                    {
                                        OperationContractorName = OperationContractorName.AppendSpaceIfNotEmpty() + subField.Value.Trim();
                                    }
                                }
                                catch (Exception)
                                {
                                    OperationContractorName = OperationContractorName.AppendSpaceIfNotEmpty() + subField.Value;
                                }

                            }
                            else
                            {
                                OperationContractorName = OperationContractorName.AppendSpaceIfNotEmpty() + subField.Value;
                            }
                        }
                        else
                        {
                            OperationClientInfo = OperationClientInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                        }
                        break;
                    case "/PY/":
                        // /PY/ assigns the title, while /PY01/ to /PY04/ append to it with no
                        // separator.
                        OperationTitle = subField.Value;
                        break;
                    case "/PY01/":
                    case "/PY02/":
                    case "/PY03/":
                    case "/PY04/":
                        OperationTitle = OperationTitle + subField.Value;
                        break;
                    case "/EI/":
                    case "/EI1/":
                    case "/EI2/":
                        cvib += subField.Value;
                        break;
                    case ":86:":
                        int intCode;
                        // The code comes from the first three characters. The value "/PT/FT", a
                        // blank or shorter value, or a non-numeric start leaves the GVC code
                        // unchanged.
                        if (!string.IsNullOrWhiteSpace(subField.Value)
                            && subField.Value != @"/PT/FT"
                            && subField.Value.Length >= 3
                            && int.TryParse(subField.Value.Substring(0, 3), out intCode))
                        {
                            doc.OperationCodeGVC = intCode;
                            OperationCodeGVC = intCode;
                        }
                        break;
                    case "/AB1/":
                        // /AB1/ starts the account string with its own label when /AB/ has not
                        // started it, and otherwise continues it; /AB2/ and /AB3/ only append
                        // their values.
                        if (string.IsNullOrWhiteSpace(operationAccountNumber))
                        {
                            operationAccountNumber = subField.Key + subField.Value;
                        }
                        else
                        {
                            operationAccountNumber += subField.Value;
                        }
                        break;
                    case "/AB2/":
                    case "/AB3/":
                        operationAccountNumber += subField.Value;
                        break;
                    case "/AD/":
                    case "/CE/":
                    case "/ER/":
                        // Only the last of /AD/, /CE/ and /ER/ is kept, together with its label.
                        eff = subField.Key + subField.Value;
                        break;
                    case "/CF/":
                        // /CF/ and /CO/ build one string with the " od:" and " do:" prefixes, in
                        // the order the labels arrive.
                        csst += " od:" + subField.Value;
                        break;
                    case "/CO/":
                        csst += " do:" + subField.Value;
                        break;
                    case "/IP/":
                        additionalInfo = subField.Key + subField.Value;
                        break;
                    default:
                        // nieużywane /A*/, /B*/, /C*/, /D*/, /E*/, /F*/, /I*/, /K*/, /L*/, /M*/, /N*/, /O*/, /P*/, /R*/, /S*/, /T*/, /U*/, /W*/
                        OperationAdditionalInfo = OperationAdditionalInfo.AppendSpaceIfNotEmpty() + subField.Key + subField.Value;
                        // Any label without a case, for example /PY1/ or /AB4/, is kept as label
                        // plus value. Here continue acts like break, since nothing follows the
                        // switch in the loop.
                        continue;
                }
            }

            try
            {
                // If ParseAccountNumber throws, the document's contractor account stays as it was
                // and the raw account text is kept in the additional info.
                doc.ContractorAccount = ParsableField.ParseAccountNumber(OperationContractorAccount, 15, 31, "Numer rachunku kontrahenta");
            }
            catch (Exception)
            {
                if (!string.IsNullOrEmpty(OperationContractorAccount))
                {
                    OperationAdditionalInfo = OperationAdditionalInfo.AppendSpaceIfNotEmpty() + OperationContractorAccount;
                }
            }

            OperationTitle = Field86Parser.RemoveRedundantSpace(OperationTitle);
            // Parse_Title runs on the /PY/ title before the collected values are appended, so it
            // never sees them.
            Parse_Title(OperationTitle, doc);

            AppendToTitleIfPosible(Field86Parser.RemoveRedundantSpace(cvib));
            AppendToTitleIfPosible(Field86Parser.RemoveRedundantSpace(operationAccountNumber));
            AppendToTitleIfPosible(eff);
            AppendToTitleIfPosible(csst);
            AppendToTitleIfPosible(additionalInfo);

            OperationAdditionalInfo = Field86Parser.RemoveRedundantSpace(OperationAdditionalInfo);
            // Caps the new text at 139 minus what doc.AdditionalInfo already holds: with 40
            // characters there, at most 99 are kept.
            OperationAdditionalInfo = OperationAdditionalInfo.SubstringSafe(0, 139 - doc.AdditionalInfo.Length);

            doc.ContractorName = OperationContractorName;
            doc.ClientInfo = OperationClientInfo;
            doc.ContractorAddress = OperationContractorAddress = (OperationContractorAddress);
            // The cap applies again here because the /PY/ text is assigned without the length
            // check used by AppendToTitleIfPosible.
            doc.Title = OperationTitle = OperationTitle.Trim().SubstringSafe(0, FBankOperations.MaxTitleLength);
            // The new text is appended, after a space, to what doc.AdditionalInfo already holds
            // rather than replacing it.
            doc.AdditionalInfo = doc.AdditionalInfo.AppendSpaceIfNotEmpty() + OperationAdditionalInfo;
        }

        /// <summary>
        /// Skips blank text. Otherwise it appends the text to the title when title length plus text
        /// length stays below MaxTitleLength, and to the additional info when it does not. The
        /// check ignores the added space, so with a limit L, a title of L-11 characters and a text
        /// of 10 pass and yield exactly L characters.
        /// </summary>
        private void AppendToTitleIfPosible(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                if ((OperationTitle.Length + str.Length) < FBankOperations.MaxTitleLength)
                {
                    OperationTitle = (OperationTitle.AppendSpaceIfNotEmpty() + str).Trim();
                }
                else
                {
                    OperationAdditionalInfo = (OperationAdditionalInfo.AppendSpaceIfNotEmpty() + str).Trim();
                }
            }
        }

        /// <summary>
        /// Splits text on this parser's own label pattern; both Parse branches use it.
        /// </summary>
        private Dictionary<string, string> SubstringSubfields(string fullField)
        {
            return ParsableField.SubstringSubfields(fullField, regexSubLabel);
        }
    }
}
