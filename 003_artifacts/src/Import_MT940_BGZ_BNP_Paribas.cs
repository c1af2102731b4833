/*
 * Configures MT940 import for the format parsed by Field86Parser_BGZ_BNP_Paribas. It sets that
 * parser and its closing field parser, reads code page 1250 with encoding guessing enabled, and
 * accepts .txt and .mt940 files. It also exposes the format name, bank name and GUID. Its
 * FindCoupleSplitPaymentOperations pairs a main operation with its split-payment counterpart. Both
 * must share invoice number, NIP, accounting date, client account and an identical usable bank
 * reference, and only the secondary carries code A37 or A87.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;


namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta
{
    public class Import_MT940_BGZ_BNP_Paribas : Import_MT940_Base, IBankStatementFileFormat, IBankFileFormat, IBankFormat, IIdentifiable, IBankStatementsReceiveFormat
    {
        #region IBankFormat

        /// <summary>
        /// Pole odpowiedzialne za nazwę formatu
        /// </summary>
        public virtual string FormatName
        {
            get { return "BGŻ BNP Paribas - MT940"; }
        }

        /// <summary>
        /// Pole odpowiedzialne za nazwę Banku
        /// </summary>
        public virtual string BankName
        {
            get
            {
                return "Bank BGŻ BNP Paribas SA"; 
            }
        }

        /// <summary>
        /// Both the plain and the " - REF" complements resolve to this one format.
        /// </summary>
        public override string[] BankSystemComplements { get { return new string[] { string.Empty, " - REF" }; } }

        #endregion

        /// <summary>
        /// Identyfikator formatu
        /// </summary>
        public virtual IIdentifier Id
        {
            // Each read builds a new CIdentifier from the GUID, and the setter discards any value.
            get { return new CIdentifier(formatGuid); }
            set { }
        }

        public override string[] FileNameExtensions { get { return new string[] { ".txt", ".mt940" }; } }

        /// <summary>
        /// Identyfikator formatu <see cref="IIdentifiable.Id"/>
        /// </summary>
        System.Guid formatGuid = new Guid("{510877B8-6D03-4CDD-8634-4B9582B74A28}");

        public Import_MT940_BGZ_BNP_Paribas()
            : base()
        {
            // Replaces the base parsers with the subclasses defined alongside this importer before
            // any file is read.
            parser86 = new Field86Parser_BGZ_BNP_Paribas();
            parser86End = new Field86EndParser_BGZ_BNP_Paribas();
            SourceEncoding = Encoding.GetEncoding(1250);
            GuessSourceEncoding = true;

        }

        /// <inheritdoc/>
        protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
        {
            // Null, empty and "NONREF" references are excluded, since otherwise unrelated
            // operations sharing a placeholder reference could pair.
            var invalidReferences = new string[] { null, string.Empty, "NONREF" };
            var splitPaymentSecondaryCode = new string[] { "A37", "A87" };
            // Unlike the consecutive-number check in Import_MT940_ALIOR_REF, both legs here must
            // carry exactly the same bank reference.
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
                  i.primary.BankReference == i.secondary.BankReference &&
                  !invalidReferences.Contains(i.primary.BankReference) &&
                  !(splitPaymentSecondaryCode.Contains(i.primary.OperationCode)) &&
                  (splitPaymentSecondaryCode.Contains(i.secondary.OperationCode))
                 select new Tuple<BankOperationDocument, BankOperationDocument>(i.primary, i.secondary)).ToList();
        }
    }
}
