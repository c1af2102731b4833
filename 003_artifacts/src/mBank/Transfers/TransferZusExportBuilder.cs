/*
 * Sets up the base mBank export for social-insurance transfers of type 120. The description
 * callback validates the document, then writes seven subfields joined by '|': payer NIP,
 * identifier type, identifier, payment type, period, declaration number and decision number. NIP,
 * period and declaration number are written unquoted and the rest are quoted.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers
{
  using System.Collections.Generic;
  using System.Linq;
  using PrilaDex.BankTransfer.Service;
  using Symfonia.Common.Defs;
  using Symfonia.Common.Subjects.BankingInfos;
  using PrilaDex.Common.Controllers;

  public class TransferZusExportBuilder : TransferExportBuilder<BankTransferZusDocument>
  {

    public TransferZusExportBuilder()
      : base()
    {
      TransferType = "120";

      WriteDescription += WriteDescriptionField;
    }

    public string WriteDescriptionField(BankTransferZusDocument document)
    {
      Validate(document);

      List<string> record = new List<string>();
      record.Add(WriteNumericField(document.PayerNIPIdentifier));
      record.Add(WriteStringField(document.PayerIdentifierType));
      record.Add(WriteStringField(document.PayerIdentifier));
      // The payment type is quoted through string interpolation, so its ToString form is written.
      record.Add(WriteStringField(document.PaymentType));
      record.Add(WriteNumericField(document.Period));
      record.Add(WriteNumericField(document.DeclarationNumber));
      record.Add(WriteStringField(document.DecisionNumber));

      return string.Join("|", record);
    }

    private static void Validate(BankTransferZusDocument document)
    {
      if (string.IsNullOrWhiteSpace(document.PayerNIPIdentifier))
      {
        throw new ObjectValidationException("Brak NIP", nameof(document.PayerNIPIdentifier));
      }

      if (string.IsNullOrWhiteSpace(document.PayerIdentifierType))
      {
        throw new ObjectValidationException("Brak typu identyfikatora", nameof(document.PayerIdentifierType));
      }

      if (string.IsNullOrWhiteSpace(document.PayerIdentifier))
      {
        throw new ObjectValidationException("Brak identyfikatora", nameof(document.PayerIdentifier));
      }

      if (string.IsNullOrWhiteSpace(document.DeclarationNumber))
      {
        throw new ObjectValidationException("Brak numeru deklaracji", nameof(document.DeclarationNumber));
      }

      // A decision number is required only for payment types other than S and M; for example, type
      // S with an empty decision number passes validation and writes an empty quoted field.
      if (string.IsNullOrWhiteSpace(document.DecisionNumber) &&
        (document.PaymentType != BankTransferZusDocument.TPaymentType.S &&
         document.PaymentType != BankTransferZusDocument.TPaymentType.M))
      {
        throw new ObjectValidationException("Brak numeru decyzji", nameof(document.DecisionNumber));
      }
    }
  }

}
