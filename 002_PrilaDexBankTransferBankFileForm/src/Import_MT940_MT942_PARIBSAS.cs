/*
 * Imports BGŻ BNP Paribas MT940 statements on top of Import_MT940_MT942_Base, overriding how the
 * statement header and each operation's trailing field are read. The header reader pulls its
 * fields from the stream in a fixed order. ReadStatementOperationEnd gathers the trailing field's
 * text, reading 35-character chunks, until the next operation or closing tag appears. It then
 * splits that text into numbered subfields and maps them onto the operation's name, address,
 * title, account and reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;

using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Import_MT940_MT942_PARIBSAS : Import_MT940_MT942_Base, IBankStatementFileFormat
	{
		 private Guid formatGuid = new Guid("{8736E9D1-5C10-4198-B38C-EE55A66D1C8F}");

        public override string[] FileNameExtensions
        {
            // Puts .mt940 first and keeps only the first extension offered by the base class.
            get { return new string[] {".mt940", base.FileNameExtensions[0]}; }
        }

        public virtual string FormatName 
        {
            get { return "PARIBAS - MT940"; }
        }

        public virtual string BankName
		{
			get
			{
                return "Bank BGŻ BNP Paribas SA";
			}
		}

        public override string[] BankSystemComplements
        {
            get { return new string[] { }; }
        }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
                
            }
        }
		public override void ReadStatementHeader(BankStatementDocument document)
		{
			string value = string.Empty;
            
			// Fields are consumed from the reader in order, so reordering these calls would read
			// one field's text as another; only the statement number and the NS field may be
			// absent.
			ReadReferenceField(true, out value);
			ReadStatementAccountNumber(true, document, out value);
            ReadStatementNumber(false, document, out value);

            ReadField(false, "NS", ":", out value);

			ReadStatementOpenBalance(true, document, out value);
		}

        public override void ReadStatementOperationEnd(bool required, BankOperationDocument bankOperation, out string readValue)
        {
            // The first four characters of the collected text are dropped before the subfields are
            // split.
            int index = 4;
            this.ReadOperationField86(required, bankOperation, out readValue);

            // With nothing read, the method returns early and leaves bankOperation unchanged.
            if (string.IsNullOrEmpty(readValue))
            {
                return;
            }

            this.SelectSubFieldsSeparator(readValue);

            // IndexOf from position 2 returns either -1 or at least 2. The loop therefore runs
            // until a :61 or :62 tag shows up inside the collected text or the reader has nothing
            // left.
            while (readValue.IndexOf(":61", 2) < 1 && readValue.IndexOf(":62", 2) < 1 && this.TextReader.Peek(1).Length > 0)
            {
                string data = this.TextReader.Peek(35);
                string dataEnd;

                int index61 = data.IndexOf(":61:");
                int index62 = data.IndexOf(":62F:");
                // A :61: tag at the very start of the look-ahead belongs to the next operation, so
                // nothing more is taken; if it is found later, index61 - 1 characters are read
                // first and the loop ends.
                if (index61 == 0)
                    break;
                else if (index61 > 0)
                {
                    readValue = readValue + this.TextReader.Read(index61 - 1);
                    break;
                }

                int separatorIndex = readValue.LastIndexOf('^');

                // Takes the text from two characters past the last ^ separator. Math.Min clamps
                // the start, so a separator near the end, or none at all, gives an empty or short
                // string instead of an exception.
                dataEnd = RemoveNewLineChars(readValue.Substring(Math.Min(separatorIndex + 2, readValue.Length)));

                // These cases complete a tag cut at a chunk boundary. For example, collected text
                // ending in ':' with look-ahead starting '61:' appends those three characters; the
                // collected text then holds ':61' and the loop condition stops.
                if (data.StartsWith("61:") && dataEnd.EndsWith(":"))//dopisz ':61'
                    readValue = readValue + this.TextReader.Read(3);
                else if (data.StartsWith("1:") && dataEnd.EndsWith(":6")) //dopisz '1:61'
                    readValue = readValue + this.TextReader.Read(2);
                else if (data.StartsWith(":") && dataEnd.EndsWith(":61"))//dopisz '61'
                    readValue = readValue + this.TextReader.Read(1);

                if (index62 == 0)
                    break;
                else if (index62 > 0)
                {
                    readValue = readValue + this.TextReader.Read(index62 - 1);
                    break;
                }

                int index62b = readValue.LastIndexOf('^');

                dataEnd = RemoveNewLineChars(readValue.Substring(Math.Min(index62b + 2, readValue.Length)));

                if (data.StartsWith("62:") && dataEnd.EndsWith(":"))//dopisz ':62'
                    readValue = readValue + this.TextReader.Read(3);
                else if (data.StartsWith("2:") && dataEnd.EndsWith(":6")) //dopisz '2:62
                    readValue = readValue + this.TextReader.Read(2);
                else if (data.StartsWith(":") && dataEnd.EndsWith(":62"))//dopisz '62'
                    readValue = readValue + this.TextReader.Read(1);

                // Appends the next chunk of up to 35 characters and repeats.
                readValue = readValue + this.TextReader.Read(35); // next part of :86:
            }

            string readBuffer = RemoveNewLineAndEOFChars(readValue.Substring(index)).Trim();
            SortedList<int, string> items;
            this.SplitField86ValueToSubFields(readBuffer, out items);
            string name = string.Empty;
            string address = string.Empty;
            string title = string.Empty;

            // SortedList enumerates keys in ascending order, so title parts 20 to 25 and the name
            // parts are joined in subfield order whatever order they appeared in.
            foreach (KeyValuePair<int,string> item in items)
            {
                switch (item.Key)
                {
                    case 0: // operationCodeName
                        bankOperation.OperationCodeName = item.Value.Trim();
                        break;
                    case 10: // operationRefferenceNumber
                        bankOperation.TransactionReference = item.Value.Trim();
                        break;
                    case 20: case 21: case 22: case 23: case 24: case 25: // title
                        title += item.Value;
                        break;
                    case 27: case 28: case 29:
                        name += item.Value;
                        break;
                    case 30: // bankCode
                        break;
                    case 32: case 33: // name
                        name += item.Value;
                        break;
                    case 38: // bankAccount
                        bankOperation.ContractorAccount = item.Value.Trim();
                        break;
                    case 60: //name
                        name += item.Value; ;
                        break;
                    case 62: //name
                        name += item.Value;
                        break;
                    case 63: // address
                        address += item.Value;
                        break;
                    case 64: // address
                        address += item.Value;
                        break;
                    // empty fields
                    case 11: case 12: case 13: case 14: case 15: case 16: case 17: case 18: case 19: case 26: case 31: case 34: case 35: case 36: case 37: case 61:
                        break;
                    // Keys not handled above, including the listed empty subfields, are ignored.
                    default:
                        break;
                }
            }
            // Name, address and title are set even when empty, after invalid XML characters are
            // removed and the result is trimmed.
            bankOperation.ContractorName = name.RemoveInvalidXmlChars().Trim();
            bankOperation.ContractorAddress = address.RemoveInvalidXmlChars().Trim();
            bankOperation.Title = title.RemoveInvalidXmlChars().Trim();
        }
    }
}
