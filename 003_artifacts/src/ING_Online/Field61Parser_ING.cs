/*
 * Extends the generic :61: transaction parser so that, after the base logic extracts the
 * transaction type code, the ING code REJ marks the operation as rejected.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING_Online
{
  using System.Text.RegularExpressions;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;

  public class Field61Parser_ING : FieldParsers.Field61Parser
  {
    protected override void ParseTransactionTypeIdentificationCode(Match match, BankOperationDocument operationDocument)
    {
      base.ParseTransactionTypeIdentificationCode(match, operationDocument);

      if (OperationCode == "REJ")
        OperationRejected = true;
    }
  }
}
