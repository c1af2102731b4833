/*
 * Turns raw field strings into typed values on a BankOperationDocument. It delegates number, date,
 * account, sign, quoting and reference parsing to BankHelper, and throws when a value breaks a
 * rule such as a negative VAT amount or an out-of-range GVC code. Public properties configure the
 * parsing: separators, date formats, debit and credit codes, and title handling. Most methods are
 * virtual so a subclass can change one step. Several methods read fields already set on the
 * document, so the order in which callers apply fields changes the result.
 */
using System;
using PrilaDex.DictionariesAccess;
using Symfonia.Common.DAL;
using PrilaDex.Defs;
using PrilaDex.Documents.Definitions;
using PrilaDex.Common.Documents;
using PrilaDex.Documents;
using System.Linq;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service
{
  public class BankOperationDocumentSetter
  {
    #region Properties

    public virtual bool IgnoreMinusInDebitCredit { get; set; } 

    /// <summary>
    /// A fresh NumberFormatInfo, so the decimal separator is "." and the group separator is ","
    /// unless a caller changes the object.
    /// </summary>
    public System.Globalization.NumberFormatInfo NumberFormatInfo { get; private set; }
      = new System.Globalization.NumberFormatInfo();

    public char TextQualifier { get; set; } = '"';

    public virtual string[] DateTimeFormats { get; set; } 
      = new[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "yyyyMMdd", "dd-MM-yyyy", "dd/MM/yyyy", "dd.MM.yyyy" };

    public virtual bool SplitPaymentInTitle { get; set; } = true;
    public virtual bool RemoveClientRefferenceFromTitle { get; set; } = true;

    public virtual string[] DebitCodes { get; set; }
      = new[] { "WN", "WINIEN", "DEBIT", "DEBET" };
    public virtual string[] CreditCodes { get; set; }
      = new[] { "MA", "CREDIT", "KREDYT" };

    #endregion Properties

    #region public Methods

    /// <summary>
    /// Spaces are dropped unless a separator is a space or the text holds a double space, so "1
    /// 234.56" becomes "1234.56". With sign D or RC the amount is made negative, and with C or RD
    /// it is made positive: D with "150.00" gives -150.00. A negative input alongside a sign throws
    /// unless IgnoreMinusInDebitCredit is set. With no sign set, the parsed value is kept as it is.
    /// </summary>
    public virtual void ParseAmount(BankOperationDocument doc, string str)
    {
      // Preprocess amount field two whitespace is thousans separators force one char
      str = (NumberFormatInfo.NumberDecimalSeparator != " " && NumberFormatInfo.NumberGroupSeparator != " "
        && !str.Contains("  ")) ? str.Replace(" ", "") : str;

      doc.Amount = FBankHelper.ParseDecimal(RemoveQuotationSimple(str), NumberFormatInfo);

      if (doc.OperationSign != BankOperationType.empty)
      {
        if (doc.OperationSign == BankOperationType.D || doc.OperationSign == BankOperationType.RC)
        {
          if (doc.Amount < 0.0M && !IgnoreMinusInDebitCredit)
          {
            throw new Exception("Ujemna kwota '" + str + "' dla 'Strony operacji' Debet. "
              + "\nPole 'Strona operacji' mapujemy tylko jeśli kwoty są podane bez znaku. ");
          }

          doc.Amount = -Math.Abs(doc.Amount);
        }

        if (doc.OperationSign == BankOperationType.C || doc.OperationSign == BankOperationType.RD)
        {
          if (doc.Amount < 0.0M && !IgnoreMinusInDebitCredit)
          {
            throw new Exception("Ujemna kwota '" + str + "' dla 'Strony operacji' Kredyt. "
              + "\nPole 'Strona operacji' mapujemy tylko jeśli kwoty są podane bez znaku. ");
          }

          doc.Amount = Math.Abs(doc.Amount);
        }
      }
    }

    public virtual void ParseAmountVat(BankOperationDocument doc, string str)
    { 
      var d = FBankHelper.ParseDecimal(RemoveQuotationSimple(str), NumberFormatInfo);

      // Zero is accepted; only negative values throw.
      if (d >= 0.0M)
      {
        doc.VatTransferAmount = d;
      }
      else
      {
        throw new Exception("Ujemny VAT");
      }
    }

    public virtual void ParseTitle(BankOperationDocument doc, string str)
    {
      if (SplitPaymentInTitle)
      {
        ParseSplitPaymentTitle(doc, str);
      }
      else
      {
        ParseTitleSimple(doc, str);
      }
    }

    /// <summary>
    /// A client reference found in the title is passed to ParseClientReference. When
    /// RemoveClientRefferenceFromTitle is set, the reference is also cut from the title. The result
    /// is then cut to FBankOperations.MaxTitleLength.
    /// </summary>
    public virtual void ParseTitleSimple(BankOperationDocument doc, string str)
    {
      var filteredTitle = str;

      string clientReference = FBankHelper.ExtractClientReference(str, out string titleWithoutClientRef);

      if (!string.IsNullOrEmpty(clientReference))
      {
        if (RemoveClientRefferenceFromTitle)
        {
          filteredTitle = titleWithoutClientRef;
        }

        ParseClientReference(doc, clientReference);
      }

      doc.Title = filteredTitle.SubstringSafe(0, FBankOperations.MaxTitleLength);
    }

    /// <summary>
    /// The helper receives the trimmed title, and its client reference, title and additional-info
    /// outputs are discarded. VAT fields are set only when split payment data is found without an
    /// error; an error throws. Otherwise the title is then parsed from the original, untrimmed
    /// string.
    /// </summary>
    public virtual void ParseSplitPaymentTitle(BankOperationDocument doc, string str)
    {
      decimal vatTransferAmount = default(decimal);
      string vatTransferNIP = null;
      string vatTransferInvoiceNumber = null;
      string vatTransferPaymentID = null;
      string strClientReference_NONE = null;
      string title_NONE = null;
      string additionalInfo_NONE = null;
      string errorMessage = null;

      bool mppDetected = FBankHelper.ParseSplitPayment(
        str.Trim(),
        RemoveClientRefferenceFromTitle,
        ref vatTransferAmount,
        ref vatTransferNIP,
        ref vatTransferInvoiceNumber,
        ref vatTransferPaymentID,
        ref strClientReference_NONE,
        ref title_NONE,
        ref additionalInfo_NONE,
        ref errorMessage);

      if (mppDetected)
      {
        if (string.IsNullOrEmpty(errorMessage))
        {
          // These values overwrite VAT values mapped earlier from their own fields, and are
          // overwritten by any mapped later.
          doc.VatTransferAmount = vatTransferAmount;
          doc.VatTransferNIP = vatTransferNIP;
          doc.VatTransferInvoiceNumber = vatTransferInvoiceNumber;
          doc.VatTransferPaymentID = vatTransferPaymentID;
        }
        else
        {
          throw new BankTransferException("Błąd parsowania danych podzielonej płatności '{0}' ", errorMessage);
        }
      }

      ParseTitleSimple(doc, str);
    }

    /// <summary>
    /// The first reference set wins; later calls leave a non-empty ClientReference unchanged.
    /// </summary>
    public void ParseClientReference(BankOperationDocument doc, string str)
    { 
      var clientReference = FBankHelper.ExtractClientReference(str, out string titleWithoutClientRef);

      if (!string.IsNullOrEmpty(clientReference))
      {
        if (string.IsNullOrEmpty(doc.ClientReference))
        {
          doc.ClientReference = clientReference;
        }
      }
    }

    /// <summary>
    /// AccountingDate = DateTime.Parse(field)
    /// </summary>
    public virtual void ParseAccountingDate(BankOperationDocument doc, string str)
    {
      doc.AccountingDate = ParseDate(str);
    }

    /// <summary>
    /// CurrencyDate = DateTime.Parse(field)
    /// </summary>
    public virtual void ParseCurrencyDate(BankOperationDocument doc, string str)
    {
      // An empty or null string leaves CurrencyDate unchanged.
      if (!string.IsNullOrEmpty(str)) doc.CurrencyDate = ParseDate(str);
    }

    public virtual void ParseGVC(BankOperationDocument doc, string str)
    {
      // Accepts 0 to 999 inclusive: "42" gives 42, while "1000" or "abc" throw.
      if (int.TryParse(str, out int sgvc) && 0 <= sgvc && sgvc <= 999)
      {
        doc.OperationCodeGVC = sgvc;
      }
      else
      {
        throw new Exception("Kod GVC powinien być liczbą z zakresu 0 .. 999");
      }
    }

    public virtual void ParseOperationSign(BankOperationDocument doc, string str)
    {
      if (str != null)
      {
        // The text is normalised before matching, so " wn " becomes "WN" and matches DebitCodes;
        // null leaves the sign unchanged.
        str = str.Trim().ToUpper();

        doc.OperationSign = FBankHelper.ParseOperationSign(str, DebitCodes, CreditCodes, false);
      }
    }

    public virtual string RemoveQuotation(string str)
    {
      return FBankHelper.RemoveQuotation(str, TextQualifier, true);
    }

    public virtual string RemoveQuotationSimple(string str)
    {
      return FBankHelper.RemoveQuotationSimple(str, TextQualifier, true);
    }

    #region mise

    public virtual string ParseAccountNumber(string accountNumber)
    {
      return FBankHelper.UndecorateAccountNo(accountNumber);
    }

    public virtual DateTime ParseDate(string dateString)
    {
      return FBankHelper.ParseDate(dateString, DateTimeFormats);
    }

    /// <summary>
    /// Unlike ParseAmount, this removes all whitespace unconditionally and applies no sign or quote
    /// handling.
    /// </summary>
    public virtual decimal ParseDecimal(string stringDecimal)
    {
      return FBankHelper.ParseDecimal(stringDecimal.RemoveWhitespace(), NumberFormatInfo);
    }
    #endregion mise

    #endregion public Methods
  }
}
