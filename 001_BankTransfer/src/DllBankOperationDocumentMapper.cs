/*
 * Builds a BankOperationDocument from a dictionary of evaluated strings keyed by target field
 * name, and writes field expressions back into settings. A static registry, filled once, pairs
 * each field name such as O.Amount with a delegate. The delegate either hands the string to a
 * BankOperationDocumentSetter or assigns it directly. Each mapper instance wraps every registered
 * field in its own MappedField. Perform routes values through those wrappers into a new document,
 * and assigning Settings pushes its date formats into the mapper's setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.Documents;
using PrilaDex.DictionariesAccess;
using Symfonia.Common.DAL;
using FormatConverter.Infrastructure;
using FormatConverter.Engine;

namespace PrilaDex.BankTransfer.Service
{
  public class BankOperationDocumentMapper : IMapper<BankOperationDocument>
  {
    #region TargetFields

    /// <summary>
    /// The initial settings object is not applied to the setter, which keeps its own default date
    /// formats until Settings is assigned.
    /// </summary>
    ISettings settings = new FormatConverter.Engine.Settings.Settings();
    public ISettings Settings
    {
      get { return settings; }
      set
      {
        settings = value;
        this.ApplySettings();
      }
    }

    /// <summary>
    /// Copies only the date formats, and is skipped when the setter property has been set to null.
    /// A setter assigned after Settings is not updated until ApplySettings runs again.
    /// </summary>
    public void ApplySettings()
    {
      if (BankOperationDocumentSetter != null)
      {
        BankOperationDocumentSetter.DateTimeFormats = settings.GeneralSettings.DateTimeFormats;
      }
    }

    public BankOperationDocumentSetter BankOperationDocumentSetter { get; set; } = new BankOperationDocumentSetter();

    public static TargetFields<BankOperationDocumentSetter, BankOperationDocument> TargetFields { get; } = new TargetFields<BankOperationDocumentSetter, BankOperationDocument>();

    protected List<MappedField<BankOperationDocumentSetter, BankOperationDocument>> MappedFields { get; set; }
      = new List<MappedField<BankOperationDocumentSetter, BankOperationDocument>>();

    public IEnumerable<IMappedFieldInfo> MappedFieldInfos => MappedFields;

    /// <summary>
    /// Each registration gives the field name, a flag that is false only for accounting date,
    /// amount and client account, a display name, a number, a description, and a delegate taking
    /// the setter t, the document o and the string s. The numbers run from 1 to 25 with 12 unused,
    /// and the sign field is registered first but numbered 21.
    /// </summary>
    static BankOperationDocumentMapper()
    {
      TargetFields.Add("O.OperationSign", true, "Strona operacji", 21,
        "Debet/Kredyt 'WN/MA' 'D/C' (znak operacji). UWAGA: Ustawiać tylko jeśli Kwota jest podana bez znaku.",
        (t, o, s) => t.ParseOperationSign(o, s));

      TargetFields.Add("O.AccountingDate", false, "Data księgowania", 1,
        "Data zaksięgowania operacji. Data kiedy faktycznie nastapiła realizacja operacji.",
        (t, o, s) => t.ParseAccountingDate(o, s));

      TargetFields.Add("O.CurrencyDate", true, "Data waluty", 2,
        "Data zlecenia transakcji. Data ta zawsze jest wcześniejsza lub równa 'Dacie operacji'.",
        (t, o, s) => t.ParseCurrencyDate(o, s));

      TargetFields.Add("O.Amount", false, "Kwota", 3,
        "Kwota operacji",
        (t, o, s) => t.ParseAmount(o, s));

      TargetFields.Add("O.ClientAccount", false, "Numer rachunku", 4,
        "Numer rachunku którego dotyczy wyciąg",
        (t, o, s) => o.ClientAccount = t.ParseAccountNumber(s));

      TargetFields.Add("O.ContractorAccount", true, "Numer rachunku kontrahenta", 5,
        "Numer rachunku z którego przelew przyszedł lub na który my przelewamy",
        (t, o, s) => o.ContractorAccount = t.ParseAccountNumber(s));

      TargetFields.Add("O.Title", true, "Tytuł przelewu", 6,
        "Tytuł operacji. Tytuł może zawierać informację dotyczące podzielonej płatności lub numer referencyjny klienta.",
        (t, o, s) => t.ParseTitle(o, s));

      TargetFields.Add("O.ContractorAddress", true, "Adres kontrahenta", 7,
        "Adres firmy lub osoby kontrahenta",
        (t, o, s) => o.ContractorAddress = s);

      TargetFields.Add("O.ContractorName", true, "Nazwa kontrahenta", 8,
        "Nazwa lub nazwa z adresem firmy lub osoby kontrahenta. ",
        (t, o, s) => o.ContractorName = s);

      TargetFields.Add("O.Currency", true, "Waluta", 9,
        "Waluta",
        (t, o, s) => o.Currency = s);

      TargetFields.Add("O.ClientReference", true, "Numer referencyjny klienta", 10,
        "Unikalny numer referencyjny z przelewu. Np.: SYMF0000012345 lub SAGE0000012345",
        (t, o, s) => t.ParseClientReference(o, s));

      TargetFields.Add("O.Description", true, "Opis operacji", 11,
        "Słowny opis danego typu operacji. Np.: 'PRZELEW PRZYCHODZĄCY', 'OPŁATY ZA PROWADZENIE KARTY', 'WYPŁ. ODSETEK'",
        (t, o, s) => o.Description = s);

      TargetFields.Add("O.AdditionalInfo", true, "Informacje dodatkowe", 13,
        "Informacje dodatkowe",
        (t, o, s) => o.AdditionalInfo = s);

      TargetFields.Add("O.ClientInfo", true, "Informacje dodatkowe klienta", 14,
        "Informacje dodatkowe klienta",
        (t, o, s) => o.ClientInfo = s);

      TargetFields.Add("O.TransactionReference", true, "Numer referencyjny transakcji", 15,
        "Unikalny numer nadawany transakcji przez bank. Zazwyczaj krótki alfanumeryk.",
        (t, o, s) => o.TransactionReference = s);

      TargetFields.Add("O.BankReference", true, "Referencje Banku", 16,
        "Numer referencyjny nadawany przez bank. Zazwyczaj krótki alfanumeryk.",
        (t, o, s) => o.BankReference = s);

      TargetFields.Add("O.OperationCode", true, "Kod operacji w banku", 17,
        "Kod jakim w danym banku oznacza się dany typ operacji. Zazwyczaj liczba lub krótki alfanumeryk.",
        (t, o, s) => o.OperationCode = s);

      TargetFields.Add("O.OperationCodeGVC", true, "Kod GVC operacji", 18,
        "Trzycyfrowy kod operacji w systemie GVC.",
        (t, o, s) => t.ParseGVC(o, s));

      TargetFields.Add("O.OperationCodeName", true, "Kod operacji", 19,
        "Nazwa kodu operacji. Krótki tekst odpowiadający kodowi alfanumerycznemu z pola 'Kod operacji w banku'.",
        (t, o, s) => o.OperationCodeName = s);

      TargetFields.Add("O.OperationCodeSWIFT", true, "Kod SWIFT operacji", 20,
        "Kod SWIFT operacji",
        (t, o, s) => o.OperationCodeSWIFT = s);

      TargetFields.Add("O.VatTransferAmount", true, "MPP Kwota VAT", 22,
        "Deklarowana kwota VAT w przelewach podzielonej płatności",
        (t, o, s) => t.ParseAmountVat(o, s));

      TargetFields.Add("O.VatTransferInvoiceNumber", true, "MPP Numer faktury", 23,
        "Numer faktury (/INV/) w przelewach podzielonej płatności",
        (t, o, s) => o.VatTransferInvoiceNumber = s);

      TargetFields.Add("O.VatTransferNIP", true, "MPP Numer NIP", 24,
        "Numer NIP w przelewach podzielonej płatności",
        (t, o, s) => o.VatTransferNIP = s);

      TargetFields.Add("O.VatTransferPaymentID", true, "MPP Identyfikator płatności polecenia zapłaty", 25,
        "Identyfikator płatności polecenia zapłaty w przelewach podzielonej płatności",
        (t, o, s) => o.VatTransferPaymentID = s);
    }

    /// <summary>
    /// Wraps every registered field, so MappedFields follows the registry's order; the static
    /// constructor has already filled the registry before this runs.
    /// </summary>
    public BankOperationDocumentMapper()
    {
      foreach (var targetField in TargetFields)
      {
        MappedFields.Add(new MappedField<BankOperationDocumentSetter, BankOperationDocument>(targetField));
      }
    }

    #endregion TargetFields
    #region Perform

    /// <summary>
    /// Setters run in the dictionary's enumeration order, and only for fields whose Expression is
    /// not empty. Order matters here. ParseAmount adjusts the sign from doc.OperationSign, so
    /// O.OperationSign must come before O.Amount. ParseClientReference keeps the first reference
    /// set, so whichever of O.Title and O.ClientReference runs first supplies it. A key that names
    /// no registered field makes FirstOrDefault return null, so every key must be a registered
    /// field name.
    /// </summary>
    public BankOperationDocument Perform(Dictionary<string, string> evaluatedValues)
    {
      var doc = new BankOperationDocument();

      foreach (var evaluatedValue in evaluatedValues)
      {
        var mappedFields = MappedFields.FirstOrDefault(m => m.TargetField.Name == evaluatedValue.Key);
        if (!string.IsNullOrEmpty(mappedFields.Expression))
        {
          // The value is stored on the instance's mapped field, where it stays after this document
          // is built; SetValue then receives it from there.
          mappedFields.ExpressionValue = evaluatedValue.Value;

          mappedFields.TargetField.SetValue(BankOperationDocumentSetter, doc, mappedFields.ExpressionValue);
        }
      }

      return doc;
    }

    #endregion Perform

    #region Settings

    /// <summary>
    /// Replaces all stored expressions with one entry per given field, keyed by
    /// TargetFieldInfo.Name. The source is the argument, not MappedFields. Expressions are trimmed,
    /// and null becomes an empty string.
    /// </summary>
    public void WriteEvaluatedSettings(IEnumerable<IMappedFieldInfo> mappedFieldInfos)
    {
      Settings.EvaluatorSettings.EvaluatorFieldSettings.Clear();

      foreach (var mappedFieldInfo in mappedFieldInfos)
      {
        // write in XML even fiels that are empty
        Settings.EvaluatorSettings.EvaluatorFieldSettings.Add(
          mappedFieldInfo.TargetFieldInfo.Name,
          new FormatConverter.Engine.Settings.EvaluatorFieldSetting {
            Expression = mappedFieldInfo.Expression?.Trim() ?? ""
          });
      }
    }

    #endregion

  }
}
