namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;

  /// <summary>
  /// Numer referencyjny wyciągu
  /// </summary>
  public class Field20Parser : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
  {
    public string HeaderReferenceNumber { get; set; }

    public Field20Parser() : base(new[] { ":20:", "{:20:" })
    {
    }

    public virtual void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
    {
      // GetReferenceNumber returns its input unchanged, so the raw field text is stored.
      HeaderReferenceNumber = GetReferenceNumber(Parse(input));
      // weryfikujemy czy jezeli dokument ma wpisany numer zewnętrzny to musi być on zgodny z tym w fomacie, w celu weryfikacji czy omyłkowo nie zmienił się plik importowany
      if (!string.IsNullOrEmpty(statementDocument.Header.ReferenceNumber))
      {
        if (statementDocument.Header.ReferenceNumber != HeaderReferenceNumber)
        {
          throw new BankTransferException("Numer referencyjny wyciagu '{0}' niezgodny z oczekiwanym '{1}' ", HeaderReferenceNumber, statementDocument.Header.ReferenceNumber);
        }
      }
      // After the check passes, the header always takes the value from the file.
      statementDocument.Header.ReferenceNumber = HeaderReferenceNumber;
    }

    public virtual void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
    {
      // For intraday documents the number is only recorded and is never checked against the
      // document.
      HeaderReferenceNumber = Parse(input);
    }

    public string GetReferenceNumber(string str)
    {
      return str;
    }
  }
}
