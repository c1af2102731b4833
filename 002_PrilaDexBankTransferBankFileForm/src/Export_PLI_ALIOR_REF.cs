/*
 * Defines the reference-number variant of the Alior PLI export. It inherits all writing logic,
 * turns on InsertReferenceNumberAtTitleEnd, and reports its own name suffix, complement and
 * identifier.
 */
using System;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public class Export_PLI_ALIOR_REF : Export_PLI_ALIOR
	{
	    private Guid formatGuid = new Guid("{A5553FA8-764B-4c99-9113-241AD58179C3}");
		
		public Export_PLI_ALIOR_REF()
		{
			this.InsertReferenceNumberAtTitleEnd = true;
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
            get 
            {
                return new string[] {" - REF"};
            }
        }

        /// <summary>
        /// Returns this class's own formatGuid rather than the parent's, so the REF variant is
        /// identified separately; the setter ignores assignments.
        /// </summary>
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
