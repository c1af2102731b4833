/*
 * Adjusts the base field-86 parser in two ways. After numbered-subfield parsing, it moves subfield
 * 100 text into the additional info and clears the contractor address. It also replaces
 * split-payment parsing with a positional reader. ParseSplitPayment checks the whole string
 * against a general pattern, then matches the VAT, identifier, invoice and optional title sections
 * in that order, each starting exactly where the previous one ended. The return value only says
 * whether the general pattern matched. Any section problem comes back through the error
 * out-parameter, along with the values parsed before it. The regexes hide the base members of the
 * same names with new.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Field86Parser_Alior : Field86Parser
    {
        /// <summary>
        /// The lookahead requires "; Ident.:" right after the amount, so the match ends exactly
        /// where the identifier section starts.
        /// </summary>
        protected new static readonly string SplitPeymentRegexExpressionVAT = @"Kwota VAT:[ ]?(?<VAT>(\d{1,10}([,\.]\d{1,2})?))(?=;[ ]?Ident\.:)";
        /// <summary>
        /// Lazily takes 1 to 35 characters of the SWIFT character set, up to the first "; Numer
        /// faktury:" label.
        /// </summary>
        protected new static readonly string SplitPeymentRegexExpressionIDC = string.Format(";[ ]?Ident\\.:[ ]?(?<IDC>({0}{{1,35}}?))(?=;[ ]?Numer faktury:)", ReceiveStatementsFileFormatBase.SwiftCharSetRegexExpression);
        /// <summary>
        /// The invoice text runs lazily up to a "Tyt.:" label (with up to three spaces after the
        /// semicolon) or to the end of the line, since this regex is built with Multiline.
        /// </summary>
        protected new static readonly string SplitPeymentRegexExpressionINV = @";[ ]?Numer faktury:[ ]?(?<INV>(.{1,500}?))(?=((;([ ]{1,3})?Tyt\.:)|$))";
        protected new static readonly string SplitPeymentRegexExpressionTXT = @";([ ]{1,3})?Tyt\.:(?<TXT>(.*))";
        protected new Regex SplitPeymentRegexVAT = new Regex(SplitPeymentRegexExpressionVAT, RegexOptions.Compiled);
        protected new Regex SplitPeymentRegexIDC = new Regex(SplitPeymentRegexExpressionIDC, RegexOptions.Compiled);
        protected new static Regex SplitPeymentRegexINV = new Regex(SplitPeymentRegexExpressionINV, RegexOptions.Compiled | RegexOptions.Multiline);
        protected new static Regex SplitPeymentRegexTXT = new Regex(SplitPeymentRegexExpressionTXT, RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Anchored at the start, so the three labels must appear in this order with "Kwota VAT:"
        /// first.
        /// </summary>
        protected new static readonly string SplitPeymentRegexExpressionGeneral = string.Format(@"^(Kwota VAT:[ ]?).*(;[ ]?Ident\.:[ ]?).*(;[ ]?Numer faktury:[ ]?)");
        protected new static Regex SplitPeymentRegexGeneral = new Regex(SplitPeymentRegexExpressionGeneral, RegexOptions.Compiled);

        /// <summary>
        /// Konstruktor klasy <see cref="Field86Parser_Alior"/>.
        /// </summary>
        public Field86Parser_Alior()
        {
            MultiLineSeparatorReplacement = " ";  // WB-1374 - usuwaj tylko enter, zastępując go spacją
        }

        protected override void Parse_NumberedSubfieldsFormat(string str, BankOperationDocument doc)
        {
            base.Parse_NumberedSubfieldsFormat(str, doc);

            // WB-1374 - gdy treść jest w sekcji 100
            if (numberedSubFieldArray[100].Length >= 4)
            {
                doc.OperationCodeGVC = OperationCodeGVC = 0; // wynika z operacji VAT
                OperationAdditionalInfo = OperationAdditionalInfo.AppendSpaceIfNotEmpty() + numberedSubFieldArray[100];
                OperationAdditionalInfo = OperationAdditionalInfo.Trim();
                doc.AdditionalInfo = doc.AdditionalInfo.AppendSpaceIfNotEmpty() + OperationAdditionalInfo;
            }

            doc.ContractorAddress = OperationContractorAddress = string.Empty; // WB-7249 - zabezpieczenie, gdyby z jakichś powodów ta linia pojawiła się w pliku
        }

        /// <summary>
        /// Example: "Kwota VAT: 23,00; Ident.: 1234567890; Numer faktury: FV 1; Tyt.: rent" gives
        /// vat 23.00, inv "FV 1" and txt " rent" with its leading space, provided the identifier
        /// matches the SWIFT character set.
        /// </summary>
        public override bool ParseSplitPayment(string str, out decimal vat, out string idc, out string inv, out string idp, out string txt, out string error)
        {
            vat = default(decimal);
            idc = null;
            inv = null;
            idp = null;
            txt = null;
            error = null;

            // Trimming lets the anchored general pattern and the start-index arithmetic below
            // begin at the "Kwota VAT:" label.
            str = str.Trim();
            var match = SplitPeymentRegexGeneral.IsMatch(str);
            if (match)
            {
                var m = SplitPeymentRegexVAT.Match(str);
                if (m.Success)
                {
                    // A dot is turned into a comma to match the format info's decimal separator;
                    // "1234.5" becomes "1234,5" and parses as 1234.5.
                    var txtVAT = m.Groups["VAT"].Value.Replace('.', ',');
                    vat = Decimal.Parse(txtVAT, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ",", });
                    if (vat < Decimal.Zero)
                    {
                        error = string.Format("Nieprawidłowa wartość kwoty podatku VAT w sekcji 'Kwota VAT:' {0}\n" +
                            "Wartość nie może być ujemna.",
                            txtVAT);
                        return match;
                    }
                }
                else
                {
                    error = string.Format("Nieprawidłowy format kwoty podatku VAT w sekcji 'Kwota VAT:'.\n{0}\n" +
                            "Wartość powinna być w formacie '10n,2n'  np. 123,00",
                            str);
                    return match;
                }

                // The VAT regex is not anchored, but the general pattern already guarantees the
                // string starts with its label, so the match begins at 0 and its length is where
                // the identifier section must start.
                var startIndex = m.Value.Length;
                m = SplitPeymentRegexIDC.Match(str, startIndex);
                // Requiring m.Index == startIndex rejects an identifier section that appears later
                // in the string, which keeps the sections adjacent.
                if (m.Success && m.Index == startIndex)
                {
                    idc = m.Groups["IDC"].Value;
                    // For up to 14 characters, the text with dashes and spaces removed replaces
                    // idc only if it matches RegexNip; for example, "123-456-78-90" becomes
                    // "1234567890" in that case, otherwise the raw text stays.
                    if (idc.Length <= 14)
                    {
                        var t = idc.Replace("-", string.Empty).Replace(" ", string.Empty);
                        if (ReceiveStatementsFileFormatBase.RegexNip.IsMatch(t))
                        {
                            idc = t;
                        }
                    }
                    else
                    {
                        error = string.Format("Za długi identyfikator płatnika VAT w sekcji 'Ident.:'.\n{0}\n" +
                            "Sekcja nie może być dłuższa niż 14 znaków.",
                            str);
                        return match;
                    }
                }
                else
                {
                    error = string.Format("Nieprawidłowy identyfikator płatnika VAT w sekcji 'Ident.:'.\n{0}\n" +
                            "Sekcja nie może być pusta i nie może zawierać znaków niedozwolonych dla SWIFT.",
                            str);
                    return match;
                }

                startIndex += m.Value.Length;
                m = SplitPeymentRegexINV.Match(str, startIndex);
                if (m.Success && m.Index == startIndex)
                {
                    inv = m.Groups["INV"].Value;
                    // The regex allows up to 500 characters, so longer invoice numbers reach this
                    // check and get a specific error.
                    if (inv.Length > 35)
                    {
                        error = string.Format("Za długi numer faktury w sekcji 'Numer faktury:'.\n{0}\n" +
                            "Sekcja nie może być dłuższa niż 35 znaków.",
                            str);
                        return match;
                    }
                }
                else
                {
                    error = string.Format("Nieprawidłowy numer faktury w sekcji 'Numer faktury:'.\n{0}",
                        str);
                    return match;
                }

                startIndex += m.Value.Length;
                m = SplitPeymentRegexTXT.Match(str, startIndex);
                // The title section is optional; when it is absent, txt stays null and no error is
                // set.
                if (m.Success)
                {
                    if (m.Index == startIndex)
                        txt = m.Groups["TXT"].Value;
                    else
                    {
                        error = string.Format("Sekcja 'Tyt.:', jeśli wystepuje, musi znajdować się zaraz za sekcja 'Numer faktury:'.");
                        return match;
                    }
                }
            }

            return match;
        }
    }
}
