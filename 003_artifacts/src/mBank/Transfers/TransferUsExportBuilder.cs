/*
 * Sets up the base mBank export for tax-office transfers of type 190. Its description callback
 * first validates the required payer and declaration fields, throwing ObjectValidationException on
 * the first blank one. It then writes five quoted subfields joined by '|': identifier type,
 * identifier, /OKR/ period, /SFP/ form symbol and /TXT/ description.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers
{
  using PrilaDex.BankTransfer.Service;
  using PrilaDex.Common.Controllers;
  using Symfonia.Common.Defs;
  using System.Collections.Generic;
  using System.Linq;

  public class TransferUsExportBuilder : TransferExportBuilder<BankTransferUsDocument>
  {
    public TransferUsExportBuilder()
      : base()
    {
      TransferType = "190";

      WriteDescription += WriteDescriptionField;
    }

    public string WriteDescriptionField(BankTransferUsDocument document)
    {
      Validate(document);

      List<string> record = new List<string>();
      record.Add(WriteStringField(document.PrincipalIdentifierType));
      record.Add(WriteStringField(document.PrincipalIdentifier));
      record.Add(WriteStringField(($"/OKR/{document.PeriodType.PeriodValue}")));
      record.Add(WriteStringField($"/SFP/{document.FormSymbol}"));
      // Only the first piece of Split(40) on the description is kept, and a null or empty
      // description still writes the bare /TXT/ tag.
      record.Add(WriteStringField(($"/TXT/{ (string.IsNullOrEmpty(document.Description) ? string.Empty : document.Description.Split(40)[0])}")));

      return string.Join("|", record);
    }

    /// <summary>
    /// Walidacja wymaganych pól
    /// </summary>
    private static void Validate(BankTransferUsDocument document)
    {
      // Checks run in the order the fields are written, so the reported field is the first missing
      // one; values of only whitespace count as missing.
      if (string.IsNullOrWhiteSpace(document.PrincipalIdentifierType))
      {
        throw new ObjectValidationException("Brak typu identyfikatora płatnika", nameof(document.PrincipalIdentifierType));
      }

      if (string.IsNullOrWhiteSpace(document.PrincipalIdentifier))
      {
        throw new ObjectValidationException("Brak identyfikatora płatnika", nameof(document.PrincipalIdentifier));
      }

      if (string.IsNullOrWhiteSpace(document.PeriodType.PeriodValue))
      {
        throw new ObjectValidationException("Brak zdefiniowanego okresu rozliczenia", nameof(document.PeriodType.PeriodValue));
      }

      if (string.IsNullOrWhiteSpace(document.FormSymbol))
      {
        throw new ObjectValidationException("Brak zdefiniowanego symbolu deklaracji", nameof(document.FormSymbol));
      }
    }

  }

}
