/*
 * Sets up MT940/MT942 statement import for this bank on top of the shared MT940 reader. Field 86
 * goes to the bank's own parser. The default source encoding is code page 852, with encoding
 * guessing enabled. Split-payment operations are paired by a custom rule.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PEKAO
{
    public class Import_MT940_PEKAO : Import_MT940_Base, IBankStatementFileFormat
    {
        public virtual string FormatName { get { return "PEKAO - MT940, MT942 - PekaoREADY"; } }

        public string BankName { get { return "Bank Polska Kasa Opieki SA"; } }
        public override string[] BankSystemComplements { get { return new[] { string.Empty }; } }

        public virtual IIdentifier Id
        {
            get
            {
                return new CIdentifier(formatGuid);
            }
            set { }
        }

        private Guid formatGuid = new Guid("{7351E694-AA06-428f-B2E9-7DDB9DCA6412}");

        public Import_MT940_PEKAO() : base()
        {
            this.parser86 = new Field86Parser_PEKAO();
            SourceEncoding = Encoding.GetEncoding(852);
            GuessSourceEncoding = true;
        }

        /// <summary>
        /// Self-joins the operations on VAT invoice number and keeps pairs that share the VAT NIP,
        /// accounting date and client account, where the primary's bank reference equals the
        /// secondary's client reference. For example, a primary with BankReference "ABC" pairs with
        /// a secondary whose ClientReference is "ABC" on the same invoice.
        /// </summary>
        protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
        {
            // Client references that never link a pair: null, empty or NONREF.
            string[] invalidReferences = new[] { null, string.Empty, "NONREF" };
            return (from primary in bankOperations
             join secondary in bankOperations on primary.VatTransferInvoiceNumber equals secondary.VatTransferInvoiceNumber
             where primary.VatTransferNIP == secondary.VatTransferNIP
                 && !string.IsNullOrEmpty(primary.VatTransferInvoiceNumber)
                 && !string.IsNullOrEmpty(primary.VatTransferNIP)
                 && primary.AccountingDate == secondary.AccountingDate
                 && primary.ClientAccount == secondary.ClientAccount
                 && primary.BankReference == secondary.ClientReference
                 && !invalidReferences.Contains(secondary.ClientReference)
             select new Tuple<BankOperationDocument, BankOperationDocument>(primary, secondary)).ToList();
        }
    }
}
