/*
 * Consumes the optional :26: statement-number field so reading can move past it; the value read is
 * discarded and nothing is written to the document.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;

  /// <summary>
  /// Numer wyciągu
  /// </summary>
  public class Field26Parser : ParsableField, IFieldParser<BankStatementDocument>
  {
    public Field26Parser() : base(new[] { ":26:" })
    {
      IsOptional = true;
    }

    public void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
    {
      // nie używane
      Parse(input);
    }
  }
}
