using System;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;


/// <summary>
/// Format - Alior Bank MT940 i MT942
/// </summary>
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    /// <summary>
    /// Klasa odpowiedzialna za import pliku - Alior Bank MT940 i MT942
    /// </summary>
    public class Import_MT940_ALIOR : Import_MT940_ALIOR_REF
    {
        //{C61500E3-902C-4406-B17C-FDD7E105C626}

        #region IBankFormat

        /// <summary>
        /// Pole odpowiedzialne za nazwę formatu
        /// Name of the format
        /// </summary>
        public override string FormatName
        {
            // Replaces the REF name inherited from the base.
            get { return "ALIOR - MT940, MT942"; }
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę Banku
        /// </summary>
        public override string BankName
        {
            get
            {
                return base.BankName;
            }
        }

        // WB-1574 - wspólne formaty dla konta złotowego i walutowego
        public override string[] BankSystemComplements { get { return new string[] { string.Empty }; } }

        #endregion

        #region IIdentifiable members

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        public override IIdentifier Id
        {
            // Own GUID, so this format stays distinct from the REF format it inherits from.
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        System.Guid formatGuid = new Guid("{C61500E3-902C-4406-B17C-FDD7E105C626}");

        /// <summary>
        /// Konstruktor klasy <see cref="Import_MT940_ALIOR"/>.
        /// </summary>
        public Import_MT940_ALIOR()
        {
            // The only parsing difference from the REF base: the field 86 parser gets NoREF.
            parser86.NoREF = true;
        }
    }
}
