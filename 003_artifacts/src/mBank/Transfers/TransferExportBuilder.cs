namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.mBank.Transfers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PrilaDex.BankTransfer.Service;
  using Symfonia.Common.Defs;
  using Symfonia.Common.Subjects.BankingInfos;
  using PrilaDex.Common.Controllers;

  /// <summary>
  /// Builds one comma-separated transfer record. Subclasses must set TransferType and
  /// WriteDescription.
  /// </summary>
  public abstract class TransferExportBuilder<T> where T : BankTransferDocument
  {
    /// <summary>
    /// Zwraca opis przelewu, należy go koniecznie uzupełnić
    /// </summary>
    protected Func<T, string> WriteDescription;


    /// <summary>
    /// Typ przelewu
    /// </summary>
    public string TransferType { get; set; }

    /// <summary>
    /// Mechanizm odpowiedzialny za generowanie plików 
    /// </summary>
    /// <param name="document">Dokument operacji do wyeksportowania</param>
    /// <returns>Surowy ciąg tekstowy pliku</returns>
    public string Export(T document)
    {
      // order is important
      List<string> record = new List<string>();
      record.Add(WriteNumericField(TransferType));
      // The realization date is written as yyyyMMdd.
      record.Add(WriteNumericField(string.Format("{0:yyyyMMdd}", document.RealizationDate))); // RRRRMMDD YYYMMDD
      record.Add(WriteNumericField(document.Amount));
      // After the country code is removed, the two check digits are skipped and the next 8 digits
      // are taken, which is the bank number of a Polish NRB account.
      record.Add(WriteNumericField(FBankingInfos.RemoveIBANCountryCode(document.Principal.Account).SubstringSafe(2, 8)));
      record.Add(WriteNumericField(0));
      record.Add(WriteNumericField(document.Principal.Account));
      record.Add(WriteNumericField(document.Recipient.Account)); // NRB odbiorcy
      // Name and address are joined with a space, and the pieces from Split(35) are joined with
      // '|' inside one quoted field.
      record.Add(WriteStringField(string.Join("|", string.Join(" ", document.Principal.Name, document.Principal.Address).Split(35)))); // Dane zleceniodawcy
      record.Add(WriteStringField(string.Join("|", string.Join(" ", document.Recipient.Name, document.Recipient.Address).Split(35)))); // Dane odbiorcy
      record.Add(WriteNumericField(0));
      record.Add(WriteNumericField(FBankingInfos.RemoveIBANCountryCode(document.Recipient.Account).SubstringSafe(2, 8)));
      // If no subclass assigned WriteDescription, invoking it throws NullReferenceException.
      record.Add(WriteDescription(document));
      record.Add(WriteStringField(""));
      record.Add(WriteStringField(""));
      record.Add(WriteStringField(51));
      record.Add(WriteStringField(document.ReferenceNumber)); //numer referencyjny - Karty zlecania przelewj
      record.Add(WriteNumericField(String.Empty)); //termin realizacji - jeżeli puste to mBank ustawi na date dzisiejszą - Karty zlecania przelewj
      // The newline is added as the last element, so the record ends with a comma followed by the
      // newline.
      record.Add(Environment.NewLine);
      return string.Join(",", record);
    }

    /// <summary>
    /// Zapis pola jako ciąg znaków ujęty w cudzysłowie
    /// </summary>
    protected string WriteStringField(object input)
    {
      return $@"""{input}""";
    }

    /// <summary>
    /// Zapis pola jako ciąg liczb nieujęty w cudzysłowie
    /// </summary>
    protected string WriteNumericField(object input)
    {
      // A null input throws NullReferenceException here.
      return input.ToString();
    }
  }
}
