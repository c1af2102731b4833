namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
  using System;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;

  /// <summary>
  /// Numer rachunku lub PESEL lub NIP + kod waluty dla rachunków dewizowych
  /// </summary>
  public class Field25Parser : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
  {
    public int MinLength { get; set; }
    public int MaxLength { get; set; }
    public string HeaderAccountNumber { get; set; }

    public Field25Parser() : base(new[] { ":25:" })
    {
      // Account values outside 15 to 31 characters are rejected by ParseAccountNumber.
      MinLength = 15;
      MaxLength = 31;
    }

    public virtual void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
    {
      // jeżeli nr konta niezgodny z oczekiwanym, to błąd
      HeaderAccountNumber = ParseAccountNumber(Parse(input), MinLength, MaxLength, "Numer rachunku");
      if (!string.IsNullOrEmpty(statementDocument.Header.AccountNumber))
      {
        // Spaces are stripped only from the expected number, because the parsed number is already
        // normalized. For example, "12 3456" matches "123456".
        if (statementDocument.Header.AccountNumber.Replace(" ", "") != HeaderAccountNumber)
        {
          throw new BankTransferException("Pole 'Numer rachunku' '{0}' ma wartość różną od oczekiwanej '{1}'. Numer rachunku w ramach jednego wyciągu musi być stały.", HeaderAccountNumber, statementDocument.Header.AccountNumber.Replace(" ", ""));
        }
      }
      else
      {
        // The first account field sets the header. Every later one in the same statement must
        // equal it.
        statementDocument.Header.AccountNumber = HeaderAccountNumber;
      }
    }

    public virtual void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
    {
      // jeżeli nr konta niezgodny z oczekiwanym, to błąd
      HeaderAccountNumber = ParseAccountNumber(Parse(input), MinLength, MaxLength, "Numer rachunku");
      if (!string.IsNullOrEmpty(statementDocument.AccountNumber))
      {
        if (statementDocument.AccountNumber.Replace(" ", "") != HeaderAccountNumber)
        {
          throw new BankTransferException("Pole 'Numer rachunku' '{0}' ma wartość różną od oczekiwanej '{1}'. Numer rachunku w ramach jednego wyciągu musi być stały.", HeaderAccountNumber, statementDocument.AccountNumber.Replace(" ", ""));
        }
      }
      else
      {
        // Same rule as for statements, but applied to the intraday document's own account number.
        statementDocument.AccountNumber = HeaderAccountNumber;
      }
    }


    /// <summary>
    /// Podgląd numeru konta - to znaczy  w przypadku, kiedy format numeru nie będzie spełniony, nie spowoduje to wyrzucenia błędu
    /// </summary>
    public string PeekAccountNumber(string str)
    {
      // If validation throws, the raw input is returned unchanged instead of an error.
      string result = str;
      try
      {
        result = ParseAccountNumber(str, MinLength, MaxLength, "Numer rachunku");
      }
      catch (Exception)
      {
      }
      return result;
    }
  }
}
