/*
 * Declares the Raiffeisen MT940 statement import. All reading is done by the inherited MT940
 * parser; this class supplies only its name, the .mt940 extension, a fixed GUID and constructor
 * settings.
 */
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Text;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Raiffeisen
{
    public class Import_MT940_Raiffeisen : Import_MT940_Base, IBankStatementFileFormat
    {
        private Guid formatGuid = new Guid("{B0780EC8-F491-411F-A52E-06D880301640}");

        #region IBankStatementFileFormat
        public string FormatName { get { return "Raiffeisen - MT940"; } }
        public string BankName { get { return "Raiffeisen Bank Polska SA"; } }
        /// <summary>
        /// Returns one empty complement string, where other formats here return a Beta suffix.
        /// </summary>
        public override string[] BankSystemComplements { get { return new string[] { string.Empty }; } }
        #endregion

        #region IBankFormat
        public virtual Symfonia.Common.Defs.IIdentifier Id
        {
            get
            {
                return new Symfonia.Common.Defs.CIdentifier(formatGuid);
            }
            set { }
        }
        #endregion IBankFormat

        #region Base
        public override string[] FileNameExtensions { get { return new string[] { ".mt940" }; } }
        #endregion

        /// <summary>
        /// Source text is read as code page 852 with guessing enabled. The field 86 parser is set
        /// to expect numbered subfields, each introduced by '&gt;'.
        /// </summary>
        public Import_MT940_Raiffeisen()
        {
            SourceEncoding = Encoding.GetEncoding(852);
            GuessSourceEncoding = true;
            parser86.SubFieldSeparator = '>';
            parser86.ApprovedFormat = BankFileFormatPlugin.Beta.FieldParsers.Field86Parser.FormatType.NumberedSubfieldsFormat;
        }
    }
}
