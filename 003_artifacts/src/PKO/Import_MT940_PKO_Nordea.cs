/*
 * Declares MT940 statement import in a Nordea-style layout for this bank. The shared MT940 reader
 * does the work, field 86 goes to a dedicated parser, and the default source encoding is UTF-8
 * (code page 65001) with encoding guessing on.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO
{
    public class Import_MT940_PKO_Nordea : Import_MT940_Base, IBankStatementFileFormat
    {
        public virtual string FormatName { get { return "PKO - MT940 Nordea (Beta)"; } }

        public string BankName { get { return "Powszechna Kasa Oszczędności Bank Polski SA"; } }
        public override string[] BankSystemComplements { get { return new String[] { }; } }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        private Guid formatGuid = new Guid("{C48CEA45-12A1-48CB-8D61-CFA1D81F6A6A}");

        /// <summary>
        /// File extensions accepted for this format, replacing the base list.
        /// </summary>
        public override string[] FileNameExtensions { get { return new string[] { ".sta", ".txt", ".mt940", ".zal" }; } }

        public Import_MT940_PKO_Nordea()
        {
            this.parser86 = new Field86Parser_PKO_Nordea();
            SourceEncoding = System.Text.Encoding.GetEncoding(65001);
            GuessSourceEncoding = true;
        }
    }
}
