/*
 * Variant of the BZ WBK text export that sets InsertReferenceNumberAtTitleEnd, appends " - REF" to
 * the format name and complement, and reports its own GUID. All records are written by the
 * inherited export methods.
 */
using System;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;

using PrilaDex.DocumentsSystem.Definitions;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class Export_TXT_BZWBK_REF : Export_TXT_BZWBK
    {
        private Guid formatGuid = new Guid("{BE78C1D2-DECF-41e2-BE91-72037D091B28}");

        public Export_TXT_BZWBK_REF()
        {
            InsertReferenceNumberAtTitleEnd = true;
        }

        public override string FormatName
        {
            get { return base.FormatName + " - REF"; }
        }

        public override string BankName
        {
            get { return base.BankName; }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { " - REF" }; }
        }

        #region Implementacja IIdentifiable

        /// <summary>
        /// Overrides the parent's Id so this variant is identified by its own formatGuid rather
        /// than the parent's private one.
        /// </summary>
        override public IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion Implementacja IIdentifiable
    }
}
