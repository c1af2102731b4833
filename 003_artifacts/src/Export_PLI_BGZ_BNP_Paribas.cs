/*
 * Defines a PLI transfer export format on top of Export_PLI_Base. The constructor sets the output
 * rules: uppercase text, a 21-character obligation identifier, removal of dashes in form symbols,
 * a pattern matching any character outside an allowed set, and code page 852 output. GetZusInfo
 * builds the multi-line payment details for ZUS transfers. The format name, bank name, a single
 * empty system complement and a fixed GUID identify the format. Export_PLI_BGZ_BNP_Paribas_REF
 * derives from this class and changes only the reference handling and identity.
 */
using System;
using System.Text;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using PrilaDex.BankTransfer.Service;


namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Export_PLI_BGZ_BNP_Paribas : Export_PLI_Base, IBankTransferFileFormat, IBankFileFormat, IBankFormat, IIdentifiable, IBankTransfersSendFormat
    {
        /// <summary>
        /// Private to this class, so a subclass declares its own GUID field and overrides Id to
        /// report it.
        /// </summary>
        System.Guid formatGuid = new Guid("{B230CA89-C04F-4418-BC1B-BA1B4217CDA6}");

        public Export_PLI_BGZ_BNP_Paribas() : base()
        {
            ConvertToUppercase = true;
            this.MaxObligationIdentificationLength = 21; //max długość pola RnTytulem (21 dla standardu Elixir)
            FormSymbolRemoveDash = true;                    //czy usuwać znak - w symbolu formularza
            //regexr.com/4bf6v
            IllegalCharsPattern = @"[^ _\$\!%\(\)\[\]\<\=\>\-\+\{\}\:'`\/,\.\~\^0-9a-zA-ZĄĆĘŁŃÓŚŹŻąćęłńóśźż]"; // WB-7536

            ConvertToUppercase = true;
            // Output text is encoded with code page 852.
            TargetEncoding = Encoding.GetEncoding(852);
        }

        /// <summary>
        /// Produces four parts joined by LineSeparator: the payer NIP, the second identifier's type
        /// directly followed by its number, a title of at most 35 characters, and the decision
        /// number. An empty identifier or identifier type throws ObjectValidationException after
        /// the NIP line is built but before anything else is added.
        /// </summary>
        public override string GetZusInfo(BankTransferZusDocument bankTransferZusDocument)
        {
            StringBuilder zusInfo = new StringBuilder();
            zusInfo.Append(bankTransferZusDocument.PayerNIPIdentifier);
            zusInfo.Append(this.LineSeparator);
            
            if (bankTransferZusDocument.PayerIdentifier.Length == 0 
                || bankTransferZusDocument.PayerIdentifierType.Length == 0)
            {
                throw new ObjectValidationException("Typ oraz numer drugiego identyfikatora musi być wypełniony", "PayerIdentifier");
            }
            
            zusInfo.Append(bankTransferZusDocument.PayerIdentifierType.ToString());
            zusInfo.Append(bankTransferZusDocument.PayerIdentifier);
            zusInfo.Append(this.LineSeparator);

            // The title is payment type, period and declaration number run together, then "/" and
            // the principal's name; a 42-character result keeps only its first 35 characters.
            string zusTitle = bankTransferZusDocument.PaymentType.ToString();
            zusTitle += bankTransferZusDocument.Period;
            zusTitle += bankTransferZusDocument.DeclarationNumber;
            zusTitle = zusTitle + "/" + bankTransferZusDocument.Principal.Name;                
            if (!string.IsNullOrEmpty(zusTitle) && (zusTitle.Length > 35))
            {
                zusInfo.Append(zusTitle.Substring(0, 35));
            }
            else if (!string.IsNullOrEmpty(zusTitle))
            {
                zusInfo.Append(zusTitle);
            }
            zusInfo.Append(this.LineSeparator);

            zusInfo.Append(bankTransferZusDocument.DecisionNumber);

            return zusInfo.ToString();
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę formatu
        /// Name of the format
        /// </summary>
        public override string FormatName
        {
            get { return "BGŻ BNP Paribas - PLI"; }
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę Banku
        /// </summary>
        public override string BankName
        {
            get
            {
                return "Bank BGŻ BNP Paribas SA";
            }
        }

        // WB-1574 - wspólne formaty dla konta złotowego i walutowego
        public override string[] BankSystemComplements { get { return new string[] { string.Empty }; } }

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        public virtual IIdentifier Id
        {
            // Each read builds a new CIdentifier from the GUID, and the setter discards any value;
            // the property is virtual so the REF variant can report its own GUID.
            get { return new CIdentifier(formatGuid); }
            set { }
        }
    }
}
