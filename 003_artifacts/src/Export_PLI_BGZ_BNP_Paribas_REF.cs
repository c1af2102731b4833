/*
 * Declares the REF variant of the PLI export. It keeps all formatting from
 * Export_PLI_BGZ_BNP_Paribas, sets InsertReferenceNumberAtTitleEnd, appends " - REF" to the format
 * name and system complement, and reports its own GUID.
 */
using System;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using PrilaDex.BankTransfer.Service;


namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Export_PLI_BGZ_BNP_Paribas_REF : Export_PLI_BGZ_BNP_Paribas
    {
        /// <summary>
        /// A separate field from the base class's private formatGuid; the overridden Id reads this
        /// one.
        /// </summary>
        System.Guid formatGuid = new Guid("{D74EEA74-F696-43c0-886E-C0E9C1EA3678}");

        public Export_PLI_BGZ_BNP_Paribas_REF() : base()
        {
            // The base constructor runs first, so every base output setting stays and only this
            // flag is added.
            InsertReferenceNumberAtTitleEnd = true;
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę formatu
        /// Name of the format
        /// </summary>
        public override string FormatName
        {
            get { return base.FormatName + " - REF"; }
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

        public override string[] BankSystemComplements { get { return new string[] { " - REF" }; } }

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        public override IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }
    }
}
