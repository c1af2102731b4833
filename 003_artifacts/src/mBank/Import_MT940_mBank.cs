/*
 * Configures the MT940 base import for mBank with an ISO-8859-2 source encoding, encoding guessing
 * and an mBank-specific :86: parser. Before each statement read it resets the :86: parser's
 * approved format to Unknown, and it pairs split-payment operations by matching invoice data.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
  using PrilaDex.BankTransfer.Service;

  public class Import_MT940_mBank : Import_MT940_Base, IBankStatementFileFormat
  {
    private Guid formatGuid = new Guid("{DA6E26F7-C5E7-45C0-A4EA-5AE7F67C1739}");

    public virtual string FormatName { get { return "mBank - MT940 (Beta)"; } }
    public virtual string BankName { get { return "mBank SA"; } }
    public override string[] BankSystemComplements { get { return new[] { " (Beta)" }; } }
    public virtual Symfonia.Common.Defs.IIdentifier Id
    {
      set { /* no-op */ }
      get { return new Symfonia.Common.Defs.CIdentifier(formatGuid); }
    }


    public Import_MT940_mBank()
    {
      // tworzymy poprawny encoding ISO-8859-2, niezależny od system.config
      SourceEncoding = Encoding.GetEncoding(28592);
      GuessSourceEncoding = true;

      parser86 = new Field86Parser_mBank();
    }

    public override Symfonia.Common.Defs.IResult ReadStatementDocument(out BankStatementDocument document)
    {
      // The format is reset before every read, so whatever an earlier read left in ApprovedFormat
      // does not fix the format for this one.
      parser86.ApprovedFormat = PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers.Field86Parser.FormatType.Unknown;
      return base.ReadStatementDocument(out document);
    }


    /// <summary>
    /// Wyszukuje nam operacje splitpayment poprzez warunek spinania numerow faktur
    /// </summary>
    protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
    {
      // GVC codes 368 and 369 mark the secondary operation of a pair, and the primary must have a
      // code outside this set.
      int[] splitPaymentSecondaryGVC = new int[] { 368, 369 };
      // The self-join on invoice number yields every ordered pair, and the filter keeps those with
      // equal non-empty NIP and invoice number, accounting date, client account and bank
      // reference. Example: A with GVC 100 and B with GVC 368 sharing these values give (A, B),
      // while (B, A) is dropped because B's code is in the set; several secondaries give several
      // tuples.
      return (from primary in bankOperations
              join secondary in bankOperations on primary.VatTransferInvoiceNumber equals secondary.VatTransferInvoiceNumber
              select new { primary, secondary }).Where(i => i.primary.VatTransferNIP == i.secondary.VatTransferNIP &&
                                                          !string.IsNullOrEmpty(i.primary.VatTransferInvoiceNumber) &&
                                                          !string.IsNullOrEmpty(i.primary.VatTransferNIP) &&
                                                          i.primary.AccountingDate == i.secondary.AccountingDate &&
                                                          i.primary.ClientAccount == i.secondary.ClientAccount &&
                                                          i.primary.BankReference == i.secondary.BankReference &&
                                                          !splitPaymentSecondaryGVC.Contains(i.primary.OperationCodeGVC) && splitPaymentSecondaryGVC.Contains(i.secondary.OperationCodeGVC))
                                                          .Select(i => new Tuple<BankOperationDocument, BankOperationDocument>(i.primary, i.secondary)).ToList();
    }
  }
}
