/*
 * Defines the reference-number variant of the BGŻ PLI export, reusing its GetUsInfo and settings
 * but reporting its own name suffix and identifier.
 */
using System;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Export_PLI_BGZ_REF : Export_PLI_BGZ
	{
	    private Guid formatGuid = new Guid("{6626cfbb-c652-4a23-aa78-45e9b644df81}");

        public Export_PLI_BGZ_REF()
		{
			// Runs after the Export_PLI_BGZ constructor, so these values replace the false
			// settings made there: the reference goes at the title end, not the start.
			this.InsertReferenceNumberAtTitleEnd = true;
			this.InsertReferenceNumberAtTitleStart = false;
		}

        public override string FormatName
        {
            get
            {
                return base.FormatName + " - REF";
            }
        }

        public override string BankName
        {
            get
            {
                return base.BankName;
            }
        }

        public override string[] BankSystemComplements
        {
            get { return new string[] { }; }
        }

        public override IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set
            {
                
            }
        }
    }
}
