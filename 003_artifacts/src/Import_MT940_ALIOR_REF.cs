/*
 * Configures statement import for the REF variant. It plugs in Field86Parser_Alior, reads source
 * text as code page 1250 with encoding guessing enabled, and publishes its format name, bank name
 * and GUID. Its FindCoupleSplitPaymentOperations pairs an ordinary operation with its
 * split-payment counterpart by joining the operations with themselves on invoice number. It then
 * filters on NIP, accounting date, client account, consecutive bank reference numbers and
 * operation code names. Import_MT940_ALIOR derives from this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;

/// <summary>
/// Format REF - Alior Bank MT940
/// </summary>
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    /// <summary>
    /// Klasa odpowiedzialna za import pliku - <see cref="Import_MT940_ALIOR_REF"/>
    /// </summary>
    public class Import_MT940_ALIOR_REF : Import_MT940_Base, IBankStatementFileFormat, IBankFileFormat, IBankFormat, IIdentifiable, IBankStatementsReceiveFormat
    {
        //{E432D81A-2D8B-4efb-B97E-EC2A84184230}

        #region IBankFormat

        /// <summary>
        /// Pole odpowiedzialne za nazwę formatu
        /// Name of the format
        /// </summary>
        public virtual string FormatName
        {
            get { return "ALIOR - MT940, MT942 - REF"; }
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę Banku
        /// </summary>
        public virtual string BankName
        {
            get
            {
                return "Alior Bank SA";
            }
        }

        // WB-1574 - wspólne formaty dla konta złotowego i walutowego
        public override string[] BankSystemComplements { get { return new string[] { " - REF", " - walutowy" }; } }

        #endregion

        #region IIdentifiable members

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        public virtual IIdentifier Id
        {
            // Each read builds a new CIdentifier from the GUID, and the setter discards any value.
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        #endregion

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        System.Guid formatGuid = new Guid("{E432D81A-2D8B-4efb-B97E-EC2A84184230}");

        /// <summary>
        /// Splits a reference such as "123#5" into reference number 123 and transaction number 5.
        /// </summary>
        private Regex regexBankReference = new Regex(@"(?<REFNUMBER>(\d+))#(?<TRANSACTIONNUMBER>(\d+))", System.Text.RegularExpressions.RegexOptions.Compiled);

        public Import_MT940_ALIOR_REF()
        : base()
        {
            parser86 = new Field86Parser_Alior();
            SourceEncoding = Encoding.GetEncoding(1250);
            GuessSourceEncoding = true;
        }

        /// <summary>
        /// True only when both references match the pattern, share the reference number, and the
        /// secondary's transaction number is one or two above the primary's; "123#5" with "123#6"
        /// or "123#7" gives true, and with "123#8" or "124#6" gives false.
        /// </summary>
        private bool IsBankReferenceMatch(string primaryBankReference, string secondaryBankReference)
        {
            Match match1 = regexBankReference.Match(primaryBankReference);
            if (match1.Success)
            {
                Match match2 = regexBankReference.Match(secondaryBankReference);
                if (match2.Success)
                {
                    if (match1.Groups["REFNUMBER"].Value == match2.Groups["REFNUMBER"].Value)
                    {
                        int n1 = int.Parse(match1.Groups["TRANSACTIONNUMBER"].Value);
                        int n2 = int.Parse(match2.Groups["TRANSACTIONNUMBER"].Value);
                        var t = n2 - n1;
                        return t == 1 || t == 2;
                    }
                }
            }
            return false;
        }

        /// <inheritdoc/>
        protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
        {
            // Operation code names that mark the split-payment leg; the primary must not have one
            // and the secondary must, so a document never pairs with itself.
            var splitPaymentSecondaryOperationCodeNames = new string[]
            {
                "SP Przelew na rachunek VAT",
                "Przelew na rachunek VAT",
                "SP Przelew z rachunku VAT",
                "Przelew z rachunku VAT",
            };
            // Every qualifying combination becomes its own tuple, so a primary with two matching
            // secondaries appears twice.
            return
                (from i in
                     (from primary in bankOperations
                      join secondary in bankOperations
                          on primary.VatTransferInvoiceNumber equals secondary.VatTransferInvoiceNumber
                      select new { primary, secondary })
                 where
                  i.primary.VatTransferNIP == i.secondary.VatTransferNIP &&
                  !string.IsNullOrEmpty(i.primary.VatTransferInvoiceNumber) &&
                  !string.IsNullOrEmpty(i.primary.VatTransferNIP) &&
                  i.primary.AccountingDate == i.secondary.AccountingDate &&
                  i.primary.ClientAccount == i.secondary.ClientAccount &&
                  IsBankReferenceMatch(i.primary.BankReference, i.secondary.BankReference) &&
                  !(splitPaymentSecondaryOperationCodeNames.Contains(i.primary.OperationCodeName)) &&
                  (splitPaymentSecondaryOperationCodeNames.Contains(i.secondary.OperationCodeName))
                 select new Tuple<BankOperationDocument, BankOperationDocument>(i.primary, i.secondary)).ToList();
        }
    }
}
