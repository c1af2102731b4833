/*
 * Reads mBank MT940 statement and MT942 intraday text files by specialising the shared MT940/MT942
 * base reader. The Read* overrides all work on one sequential TextReader, so each read starts
 * where the previous one stopped. File type is detected by peeking at the first 250 characters.
 * For each operation, the :86: field is flattened and split on ';'. Its first segment gives the
 * operation code and name; regex-recognised labelled segments fill the title, contractor,
 * reference and account properties, and the remaining text goes to the description. Split-payment
 * operations are paired by matching invoice, NIP, date, account and bank reference.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BRE
{
    using PrilaDex.BankTransfer.Service;
    using PrilaDex.Documents;
    using Symfonia.Common.Defs;
    using Symfonia.Common.Subjects.BankingInfos;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Import_MT940_MT942_BRE : Import_MT940_MT942_Base, IBankStatementFileFormat
    {
        /// <summary>
        /// Fixed identifier exposed through Id, wrapped in a new CIdentifier on each get; the Id
        /// setter discards assignments, so this value never changes.
        /// </summary>
        private Guid formatGuid = new Guid("7FE429FF-1802-40E7-B885-3DE33E7A539D");

        /// <summary>
        /// Rachunek własny importowanego dokumentu
        /// </summary>
        private string statementAccount = "";

        /// <summary>
        /// Tworzy obiekt klasy <c>Import_MT940_MT942_BRE</c>
        /// </summary>
        public Import_MT940_MT942_BRE()
            : base()
        {
            // ';' separates sub-fields inside :86:; ReadStatementOperationEnd splits on a literal
            // ';', which matches this value.
            SubFieldsSeparator = ';';  
        }

        #region overrided properties

        public string FormatName
        {
            get { return ("mBank (BRE) - MT940, MT942"); }
        }

        public string BankName
        {
            get { return ("mBank SA (BRE)"); }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { }; }
        }

        public IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
                // nie wolno ustawiać
            }
        }

        /// <summary>
        /// Kodowanie znaków
        /// </summary>
        public override Encoding SourceEncoding
        {
            // ISO-8859-2 covers Polish letters, including those in the TYTUŁ and SKŁADKI labels
            // matched in ReadStatementOperationEnd.
            get { return Encoding.GetEncoding("iso-8859-2"); }
        }

        public override string[] FileNameExtensions
        {
            get { return new string[] { ".txt" }; }
        }

        #endregion overrided properties

        #region public methods

        public override bool CanReadStatement()
        {
            // Peek does not consume input; a file counts as an MT940 statement when the
            // opening-balance tag :60F: appears within the first 250 characters.
            return TextReader.Peek(250).Contains(":60F:");
        }

        public override bool CanReadIntraDay()
        {
            // :34F: is the floor limit indicator that ReadIntraDayHeader reads, so its presence
            // near the start marks an MT942 intraday file.
            return TextReader.Peek(250).Contains(":34F:");
        }


        #region ReadStatement* methods

        public override string DocumentEndTag
        {
            // The setter discards assignments, so the end tag is always "-_".
            get { return "-_"; }
            set { } // nie pozwalamy ustawić wartości
        }

        public override void ReadStatementAccountNumber(bool required, BankStatementDocument document, out string readValue)
        {
            base.ReadStatementAccountNumber(required, document, out readValue);
            /// zapisuje rachunek własny importowanego dokumentu
            statementAccount = FBankingInfos.UndecorateAccountNo(document.Header.AccountNumber);
        }

        /// <summary>
        /// Czyta z aktualnej pozycji odczytu referencję.
        /// </summary>
        /// <param name="required">Czy był wymagany</param>
        /// <param name="readValue">Odczytana wartość</param>
        public override void ReadReferenceField(bool required, out string readValue)
        {
            readValue = string.Empty;

            int maxtexttopeek = 100;
            string textpeek = TextReader.Peek(maxtexttopeek);
            string text = ":";
            string tag = "20";
            // Offset of the :20: tag within the peeked window; consuming exactly that many
            // characters skips any text ahead of it, so ReadField starts at the tag. Example: a
            // peek of "XY\r\n:20:REF" gives 4, and four characters are consumed.
            int readcount = textpeek.IndexOf(":20:");
            TextReader.Read(readcount);
            ReadField(required, tag, text, out readValue);
        }

        /// <summary>
        /// Rozdziela <c>FieldValue</c> na równoważne <c>key-value</c> w całości z wartościami domyślnymi
        /// </summary>
        /// <param name="FieldValue">Wielopolowa wartość</param>
        /// <param name="SubFields">Nie zdefiniowany zestaw pól standardowy dla pola86</param>
        protected void SplitField86ValueToSubFields(string FieldValue, out SortedList<string, string> SubFields)
        {
            SubFields = new SortedList<string, string>();

            // Each item is split on ':'; the key is the trimmed text before the first colon, and
            // the value is the text between the first and second colon, so anything after a second
            // colon is dropped. Items without a colon are gathered under key "00", joined by the
            // separator. Example: "A;B: x;C" gives "00" = "A;C" and "B" = " x". A repeated key
            // makes SortedList.Add throw ArgumentException.
            foreach (string item in FieldValue.Split(new char[] { SubFieldsSeparator }))
            {
                string[] subcontent = item.Split(':');
                if (subcontent.Length < 1)
                    throw new FieldNotFoundException("Nieznany separator pól");
                if (subcontent.Length < 2)
                    SubFields["00"] = SubFields.ContainsKey("00") ? SubFields["00"] + SubFieldsSeparator + subcontent[0] : subcontent[0];
                else
                    SubFields.Add(subcontent[0].Trim(), subcontent[1]);
            }
        }

        public override void ReadStatementOperationStart(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            base.ReadStatementOperationStart(required, bankOperation, out readValue);

            // An empty read means no operation start was found, so AdditionalInfo is left
            // unparsed.
            if (string.IsNullOrEmpty(readValue))
                return;

            // Code and name are taken from AdditionalInfo after the base read;
            // ReadStatementOperationEnd may later overwrite both from the :86: field.
            ReadOperationCodeAndName(bankOperation.AdditionalInfo, bankOperation);
        }

        /// <summary>
        /// Accepts two leading forms, a space-terminated number or a number followed by '-'. If the
        /// first word is neither, no property is set.
        /// </summary>
        private static void ReadOperationCodeAndName(string textToRead, BankOperationDocument bankOperation)
        {

            var splittedText = textToRead.Split(' ');
            int opCode;

            if (int.TryParse(splittedText[0], out opCode))
            {
                bankOperation.OperationCodeGVC = opCode;
                // Every occurrence of the code's digits is removed and the rest trimmed. Example:
                // "123 PRZELEW" gives code 123 and name "PRZELEW".
                bankOperation.OperationCodeName = textToRead.Replace(opCode.ToString(), "").Trim();
            }
            else if (splittedText[0].IndexOf('-') > 0 && int.TryParse(splittedText[0].Substring(0, splittedText[0].IndexOf('-')), out opCode))
            {
                bankOperation.OperationCodeGVC = opCode;
                // The code is searched for again from index 4 onward; the name starts right after
                // that occurrence. Example: "152-X 152 NAME;rest" finds "152" at 6, so substrIndex
                // is 9.
                int substrIndex = textToRead.IndexOf(bankOperation.OperationCodeGVC.ToString(), 4) + bankOperation.OperationCodeGVC.ToString().Length;
                // When the code is not found again, IndexOf returns -1, so a code of up to three
                // digits gives a value below 3. Example: "152-PRZELEW" gives -1 + 3 = 2, so the
                // name is the text after the first '-', "PRZELEW".
                if (substrIndex < 3)
                {
                    bankOperation.OperationCodeName = textToRead.Substring((textToRead.IndexOf('-') + 1), textToRead.Length - (textToRead.IndexOf('-') + 1));
                    return;
                }

                // The name runs to the first ';', or to the end of the text when there is none.
                var nameEndIndex = textToRead.IndexOf(';');
                if (nameEndIndex < 0)
                    nameEndIndex = textToRead.Length;
                bankOperation.OperationCodeName = textToRead.Substring(substrIndex, nameEndIndex - substrIndex).Trim();
            }
        }

        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            int shortTagLength = 4;

            ReadOperationField86(required, bankOperation, out readValue);

            if (string.IsNullOrEmpty(readValue))
                return;

            // Drops the 4-character ":86:" tag and line breaks, so a multi-line field becomes one
            // ';'-separated string.
            string tmp = RemoveNewLineAndEOFChars(readValue.Substring(shortTagLength)).Trim();
            string col2text = tmp;
            var list = new List<string>(tmp.Split(';'));

            ReadOperationCodeAndName(list[0], bankOperation);
            // Removes the code segment and its ';' from the leftover text; the regex below still
            // scans the full tmp.
            col2text = tmp.Replace($"{list[0]};", "");

            // ODDO is the first alternative. At each position the regex tries the alternatives
            // left to right, so a dated "OD: .. DO: .." range is taken here rather than by the
            // plain OD: pattern.
            string regstring = @"(?<ODDO>OD:\s\d\d\.\d\d\.\d{4}\sDO:\s\d\d\.\d\d\.\d{4})";

            Dictionary<string, string> namedGrops = new Dictionary<string, string>();
            namedGrops.Add("KONTRAHENT", @"(?<KONTRAHENT>KONTRAHENT:\s{0,2}\d+);(?<KONTRAHENT_NAZWA>[^;]*)");
            namedGrops.Add("TNR", @"TNR:\s{0,2}(?<TNR>\d{1,20}\.\d{0,10})");
            namedGrops.Add("OD", @"OD:\s*(?<OD>[^;]*)");
            namedGrops.Add("ZA_OKRES_OD", @"(?<ZA_OKRES_OD>((ZA OKRES OD:)|(OKRES OD:))\s*\d{2}/\d{2}/\d{2}\s*DO:\s*\d{2}/\d{2}/\d{2})");
            namedGrops.Add("WALUTA", @"(?<WALUTA>waluta:\s*\w{2,3})");
            namedGrops.Add("KURS", @"(?<KURS>kurs:\s*\d+,\d+)");
            namedGrops.Add("KWOTA", @"(?<KWOTA>kwota:\s*\d+,\d+)");
            namedGrops.Add("TYTUŁ", @"((tyt.:)|(tyt:)|(tytułem:))\s*(?<TYTUŁ>[^;]*)");
            namedGrops.Add("DLA", @"dla:\s*(?<DLA>[^;]*)");
            namedGrops.Add("CONTRACTOR_RACH", @"((NA RACH.:)|(z rach.:)|(na rachunek:))\s*(?<CONTRACTOR_RACH>\d+|\w{2}\d+)");
            namedGrops.Add("KLIENT_REF", @"REF. KLIENTA:\s*(?<KLIENT_REF>[^;]*)");
            namedGrops.Add("RODZ_SKŁADKI", @"RODZAJ SKŁADKI:\s*(?<RODZ_SKŁADKI>[^;]*)");
            namedGrops.Add("DEKLARACJA", @"(?<DEKLARACJA>DEKLARACJA:\s*[^;]*)");
            namedGrops.Add("ID_ZOB", @"ID ZOBOW.:\s*(?<ID_ZOB>[^;]*)");
            namedGrops.Add("SYMBOL_FORM", @"symbol form.:\s*(?<SYMBOL_FORM>[^;]*)");
            namedGrops.Add("OKRES", @"(?<OKRES>okres:\s*[^;]*)");
            foreach (var str in namedGrops.Values)
            {
                regstring += $"|{str}";
            }
            namedGrops.Add("ODDO", @"(?<ODDO>OD:\s\d\d\.\d\d\.\d{4}\sDO:\s\d\d\.\d\d\.\d{4})");
            

            // Matching ignores case, so labels such as "Tytułem:" or "WALUTA:" are found in any
            // casing.
            foreach (Match m in Regex.Matches(tmp, regstring, RegexOptions.IgnoreCase))
            {
                if (m.Success)
                {
                    // Matched text is removed from col2text, so only unrecognised text reaches the
                    // Description loop below.
                    col2text = col2text.Replace(m.Value, "");
                    // Exactly one branch runs per match, chosen by the first non-empty group in
                    // this order. ODDO, WALUTA, KURS, KWOTA, DEKLARACJA, ZA_OKRES_OD and OKRES
                    // capture their label, so Title gets "label: value". TYTUŁ, RODZ_SKŁADKI,
                    // ID_ZOB and SYMBOL_FORM add only the value.
                    if (!string.IsNullOrEmpty(m.Groups["ODDO"].Value))
                    {
                        ConcatToTitleField(m.Groups["ODDO"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["TYTUŁ"].Value))
                    {
                        ConcatToTitleField(m.Groups["TYTUŁ"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["WALUTA"].Value))
                    {
                        ConcatToTitleField(m.Groups["WALUTA"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["KURS"].Value))
                    {
                        ConcatToTitleField(m.Groups["KURS"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["KWOTA"].Value))
                    {
                        ConcatToTitleField(m.Groups["KWOTA"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["RODZ_SKŁADKI"].Value))
                    {
                        ConcatToTitleField(m.Groups["RODZ_SKŁADKI"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["DEKLARACJA"].Value))
                    {
                        ConcatToTitleField(m.Groups["DEKLARACJA"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["ZA_OKRES_OD"].Value))
                    {
                        ConcatToTitleField(m.Groups["ZA_OKRES_OD"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["KONTRAHENT_NAZWA"].Value))
                    {
                        // KONTRAHENT_NAZWA is the text after the ';' following the contractor
                        // number. The "KONTRAHENT: number" part goes to Description.
                        bankOperation.ContractorName = m.Groups["KONTRAHENT_NAZWA"].Value;
                        ConcatToDescriptionField(m.Groups["KONTRAHENT"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["DLA"].Value))
                    {
                        // DLA, OD and KONTRAHENT matches all write ContractorName, so the last
                        // such match in the field wins.
                        bankOperation.ContractorName = m.Groups["DLA"].Value;
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["OD"].Value))
                    {
                        bankOperation.ContractorName = m.Groups["OD"].Value;
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["TNR"].Value))
                    {
                        // TNR keeps digits, a dot and up to ten following digits; any later text
                        // in the segment is left for Description.
                        bankOperation.TransactionReference = m.Groups["TNR"].Value;
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["CONTRACTOR_RACH"].Value))
                    {
                        string accountNumber = m.Groups["CONTRACTOR_RACH"].Value;
                        bankOperation.ContractorAccount = accountNumber;
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["KLIENT_REF"].Value))
                    {
                        bankOperation.ClientReference = m.Groups["KLIENT_REF"].Value;
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["ID_ZOB"].Value))
                    {
                        ConcatToTitleField(m.Groups["ID_ZOB"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["SYMBOL_FORM"].Value))
                    {
                        ConcatToTitleField(m.Groups["SYMBOL_FORM"].Value, bankOperation);
                    }
                    else if (!string.IsNullOrEmpty(m.Groups["OKRES"].Value))
                    {
                        ConcatToTitleField(m.Groups["OKRES"].Value, bankOperation);
                    }
                }
            }

            // Example: ":86:152 PRZELEW;tytułem: FV 1;dla: ABC;XYZ" gives code 152, name
            // "PRZELEW", Title "FV 1" and ContractorName "ABC". col2text is then ";;XYZ", so
            // Description becomes "XYZ".
            list = new List<string>(col2text.Split(';'));

            foreach (var item in list)
            {
                // Blank pieces left by removed matches are skipped; the others are joined with
                // single spaces.
                if (!string.IsNullOrEmpty(item.Trim()))
                    bankOperation.Description = string.IsNullOrEmpty(bankOperation.Description) ? item : $"{ bankOperation.Description} {item}";
            } 

            if (!string.IsNullOrEmpty(bankOperation.Title))
            {
                // Title is stripped of characters invalid in XML and bounded by
                // FBankOperations.MaxTitleLength.
                bankOperation.Title = bankOperation.Title.RemoveInvalidXmlChars().SubstringSafe(0, FBankOperations.MaxTitleLength);
            }
            if (!string.IsNullOrEmpty(bankOperation.AdditionalInfo))
            {
                // AdditionalInfo is bounded to 140 characters.
                bankOperation.AdditionalInfo = bankOperation.AdditionalInfo.SubstringSafe(0, 140);
            }
        }

        private static void ConcatToTitleField(string titleFragment, BankOperationDocument bankOperation)
        {
            // Fragments are joined with one space; the first fragment is stored as is.
            bankOperation.Title = string.IsNullOrEmpty(bankOperation.Title) ? titleFragment : $"{bankOperation.Title} {titleFragment}";
        }

        private static void ConcatToDescriptionField(string descriptionFragment, BankOperationDocument bankOperation)
        {
            bankOperation.Description = string.IsNullOrEmpty(bankOperation.Description) ? descriptionFragment : $"{bankOperation.Description} {descriptionFragment}";
        }

        /// <inheritdoc cref="Import_MT940_MT942_Base.ReadOperationBankReference(string, int, out int)"/>
        protected override string ReadOperationBankReference(string fieldValue, int fieldIndex, out int nextFieldIndex)
        {
            string TrimmedValue = string.Empty;

            // A start index at or past the end yields an empty reference and leaves nextFieldIndex
            // unchanged.
            if (fieldIndex < fieldValue.Length)
            {
                // The reference runs to the next '\n'; a preceding '\r' is removed by Trim.
                // Example: "ABC123\r\nXYZ" from index 0 finds '\n' at 7, returns "ABC123" and sets
                // nextFieldIndex to 8.
                int CRLFIndex = fieldValue.IndexOf("\n", fieldIndex);
                if (CRLFIndex > 0)
                {
                    TrimmedValue = fieldValue.Substring(fieldIndex, CRLFIndex - fieldIndex);
                    nextFieldIndex = CRLFIndex + 1;
                }
                else
                {
                    // With no later line break, the rest of the value is the reference and
                    // nextFieldIndex points to its end.
                    TrimmedValue = fieldValue.Substring(fieldIndex);
                    nextFieldIndex = fieldIndex + TrimmedValue.Length;
                }
                return TrimmedValue.Trim();
            }
            else
            {
                nextFieldIndex = fieldIndex;
                return TrimmedValue.Trim();
            }
        }

        public override void ReadActualBalanceField(bool required, out string readValue)
        {
            base.ReadActualBalanceField(required, out readValue);

            // When the base read returns more than one line, only the first line is kept as the
            // balance value.
            if (readValue.Trim().Contains("\n"))
            {
                readValue = readValue.Substring(0, readValue.IndexOf("\n"));
                readValue = readValue.Trim();
            }
        }

        public override void ReadCloseBalanceField(bool required, out string readValue)
        {
            base.ReadCloseBalanceField(required, out readValue);

            // Same first-line cut as for the actual balance field.
            if (readValue.Trim().Contains("\n"))
            {
                readValue = readValue.Substring(0, readValue.IndexOf("\n"));
                readValue = readValue.Trim();
            }
        }

        #endregion ReadStatement* methods

        #endregion public methods

        #region protected methods

        public override IResult ReadIntraDayDocument(out BankIntraDayDocument document)
        {
            CResult result = new CResult("Odczyt dokuemntu IntraDay z pliku MT942");
            document = null;

            try
            {
                /// tworzenie dokumentu
                document = new BankIntraDayDocument();

                /// odczyt nagłówka
                this.ReadIntraDayHeader(document);

                /// odczyt transakcji pierwszorzędnych
                this.ReadIntraDayOperations(document);

                /// odczyt z sumami podsumowującymi przetworzone dane
                string dummy = string.Empty;
                // The 90D and 90C summary fields are optional and read only to move past them;
                // their values are discarded.
                ReadField(false, "90D", ":", out dummy);
                ReadField(false, "90C", ":", out dummy);
            }
            catch (Exception ex)
            {
                // Any exception ends reading and is recorded in the result instead of being
                // thrown. The document then stays partly filled, and is null only if its
                // construction failed.
                result.Add(ex);
            }
            return result;
        }

        public override void ReadIntraDayHeader(BankIntraDayDocument document)
        {
            string readValue;

            /// Pole 20 - Reference to 941 message
            ReadReferenceField(true, out readValue);

            /// Pole 25 - Client account number
            this.ReadIntraDayAccountNumber(true, document, out readValue);

            /// Pole 28C - Sequence Number
            string bufor = string.Empty;
            // Fields are read in this order because each read continues from the current position.
            // Only 20 and 25 are required; the sequence number and floor limit go into bufor and
            // are discarded.
            this.ReadStatementNumberField(false, out bufor);

            /// Pole 34F - Floor limit indicator
            ReadField(false, "34F", ":", out bufor);

            /// Pole 13 - Creation date and time
            this.ReadIntraDayGenerationDate(false, document, out readValue);
        }

        public override void ReadIntraDayGenerationDate(bool required, BankIntraDayDocument document, out string readValue)
        {
            readValue = string.Empty;
            // Length of the ":13D:" tag prefix removed before parsing.
            int tagCharLength = 5;

            /// Pole 13D - DateandTimeIndicator
            this.ReadCreationDateField(required, out readValue);

            if (string.IsNullOrEmpty(readValue))
                return;

            string date = RemoveNewLineAndEOFChars(readValue.Substring(tagCharLength)).Trim();
            // The value is parsed as YYMMDDhhmm: two-digit year prefixed with "20", then month,
            // day, hour and minute, with seconds set to 0. Characters after the tenth are ignored.
            // Non-digits or a shorter value make int.Parse or Substring throw.
            document.GenerationDate = new DateTime(
                int.Parse(@"20" + date.Substring(0, 2)),
                int.Parse(date.Substring(2, 2)),
                int.Parse(date.Substring(4, 2)),
                int.Parse(date.Substring(6, 2)),
                int.Parse(date.Substring(8, 2)),
                0);
        }

        protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
        {
            // GVC codes that mark the secondary operation of a pair.
            int[] splitPaymentSecondaryGVC = new int[]
            {
                368, 369
            };
            // Group join followed by flattening acts as an inner join on invoice number. A primary
            // is paired with every secondary that has the same NIP, accounting date, client
            // account and bank reference, a non-empty invoice and NIP, and a GVC from the list,
            // while the primary's GVC is not in it. One primary can therefore appear in several
            // tuples.
            return (from primary in bankOperations
                    join secondary in bankOperations on primary.VatTransferInvoiceNumber equals secondary.VatTransferInvoiceNumber
                    into operations
                    from pair in operations
                        where pair.VatTransferNIP == primary.VatTransferNIP
                                && !string.IsNullOrEmpty(pair.VatTransferInvoiceNumber)
                                && !string.IsNullOrEmpty(pair.VatTransferNIP)
                                && pair.AccountingDate == primary.AccountingDate
                                && pair.ClientAccount == primary.ClientAccount
                                && pair.BankReference == primary.BankReference
                                && !splitPaymentSecondaryGVC.Contains(primary.OperationCodeGVC)
                                && splitPaymentSecondaryGVC.Contains(pair.OperationCodeGVC)
                        select new Tuple<BankOperationDocument, BankOperationDocument>(primary, pair)).ToList();
        }


        #endregion // protected methods
    }
}
