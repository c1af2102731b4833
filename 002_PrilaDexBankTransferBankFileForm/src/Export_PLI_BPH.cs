/*
 * Defines the BPH PLI export format. All writing is inherited from Export_PLI_Base; this class
 * switches on uppercase conversion and a required title, names the format and bank, and reports a
 * fixed GUID as its identifier.
 */
using System;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;

using PrilaDex.DocumentsSystem.Definitions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Export_PLI_BPH : Export_PLI_Base, IBankTransferFileFormat
    {
        private Guid formatGuid = new Guid("{983A9B51-C1AC-4E7B-86DF-1FDFADF10128}");

        public Export_PLI_BPH()
        {
            ConvertToUppercase = true;
            TitleRequired = true;
        }

        public override string FormatName
        {
            get { return "BPH - PLI"; }
        }

        public override string BankName
        {
            get { return "Bank BPH SA"; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { String.Empty }; }
        }

        #region Implementacja IIdentifiable

        /// <summary>
        /// A new CIdentifier is built from formatGuid on every read, and the setter discards
        /// whatever is assigned.
        /// </summary>
        public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion Implementacja IIdentifiable
    }
}
