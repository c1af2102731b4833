/*
 * Configures the inherited MT940 import for VWBank statements. It changes only the encoding, the
 * start-of-statement rule, multi-statement support and the field 86 parser, and it refuses
 * intraday files.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using System;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.VWBank
{
    public class Import_MT940_VWBank : Import_MT940_Base, IBankStatementFileFormat
    {
        private Guid formatGuid = new Guid("{E42DDF90-CF0C-4301-887D-9EC800CDA0E3}");
        #region IBankStatementFileFormat

        public virtual string FormatName { get { return "VWBank - MT940 (Beta)"; } }
        public virtual string BankName { get { return "Volkswagen Bank Polska SA"; } }
        public override string[] BankSystemComplements { get { return new string[] { " (Beta)" }; } }
        #endregion

        public Symfonia.Common.Defs.IIdentifier Id
        {
            get
            {
                return new Symfonia.Common.Defs.CIdentifier(formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Reads ISO-8859-2 text and makes parserBegin mandatory. It also allows several statements
        /// per file and swaps in Field86Parser_VWBank for the operation descriptions.
        /// </summary>
        public Import_MT940_VWBank()
        {
            SourceEncoding = System.Text.Encoding.GetEncoding("iso-8859-2");
            parserBegin.IsOptional = false;
            MultiStatement = true;
            parser86 = new Field86Parser_VWBank();
        }

        public override bool CanReadIntraDay()
        {
            return false;
        }
    }
}
