/*
 * Sets up the base mBank export for domestic transfers of type 110. The description column is the
 * title passed through Split(35), with its parts joined by '|' and quoted, and a null title gives
 * an empty quoted field.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers
{
  using System;
  using System.Linq;
  using PrilaDex.BankTransfer.Service;
  using Symfonia.Common.Defs;
  using Symfonia.Common.Subjects.BankingInfos;
  using PrilaDex.Common.Controllers;

  /// <summary>
  /// Budowanie standardowych tytułów transferowych w obrębie Polski
  /// </summary>
  public class TransferPlainExportBuilder : TransferExportBuilder<BankTransferPlainDocument>
  {
    public TransferPlainExportBuilder()
      : base()
    {
      WriteDescription += WriteDescriptionField;
      TransferType = "110";
    }

    public string WriteDescriptionField(BankTransferPlainDocument document)
    {
      return WriteStringField(string.Join("|", (document.Title ?? string.Empty).Split(35)));
    }
  }

}
