/*
 * Sets up the base MT940 statement importer for Credit Agricole files. The constructor reads the
 * files as code page 1250 with encoding guessing on. It also replaces the base :86: field parser
 * with Field86Parser_CreditAgricole, so operation details are decoded with that bank's subfield
 * layout.
 */
using System;
using System.Text;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CreditAgricole
{
    /// <summary>
    /// Klasa dekodera dla formatu plików MT940 - Multicash - Credit Agricole wersji 4.5.2.1
    /// </summary>
    public class Import_MT940_CreditAgricole : Import_MT940_Base, IBankStatementFileFormat
    {
        #region Constructor

        public Import_MT940_CreditAgricole()
            : base()
        {

            SourceEncoding = System.Text.Encoding.GetEncoding(1250); 
            // With guessing enabled, the code page 1250 set above serves as the starting encoding
            // and not a fixed one.
            GuessSourceEncoding = true;
            // przesłoń bazowy dekoder pola :86:
            parser86 = new Field86Parser_CreditAgricole(); 
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Declared virtual, not override, so this and BankName introduce new members instead of
        /// overriding base ones.
        /// </summary>
        public virtual string FormatName
        {
            get
            {
                return @"Credit Agricole - MT940 (Beta)";
            }
        }

        public virtual string BankName
        {
            get 
            {
                return "Credit Agricole Bank Polska SA";
            }
        }
        
        public override string[] BankSystemComplements
        {
            get
            {
                // The same decoder is listed for both the standard and the foreign-currency system
                // variants.
                return new string[] { " (Beta)", " - walutowy (Beta)" };
            }
        }

        /// <summary>
        /// Unikatowy identyfikator formatu dekodera
        /// </summary>
        public virtual IIdentifier Id
        {
            get
            {
                // Each get builds a new CIdentifier from formatGuid, and the setter discards any
                // value it is given.
                return new CIdentifier(formatGuid);
            }
            set
            {
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Identyfikator formatu MT940 - Multicash - Credit Agricole v4.5.2.1
        /// </summary>
        private System.Guid formatGuid = new System.Guid("{32CB3C66-0B53-461D-9447-E39D0E5F1531}");

        #endregion Fields
    }
}
