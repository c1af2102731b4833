/*
 * Reads the optional :13: or :13D: date-time field. For intraday documents the raw text is parsed
 * as yyMMddHHmm into DateTimeIndicator, while for statements the field is only read and then
 * discarded.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
  using System;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;
  using System.Globalization;

  /// <summary>
  /// Pole czasu 
  /// </summary>
  public class Field13Parser : ParsableField, IFieldParser<BankStatementDocument>, IFieldParser<BankIntraDayDocument>
  {
    public DateTime DateTimeIndicator { get; set; }

    public Field13Parser() : base(new[] { ":13:", ":13D:" })
    {
      IsOptional = true;
      // With IgnoreInvalid set, a malformed timestamp is swallowed and DateTimeIndicator keeps its
      // previous value, default(DateTime) on a fresh instance.
      IgnoreInvalid = true;
    }

    public virtual void Parse(IBufferedTextReader input, BankStatementDocument statementDocument)
    {
      // nie wykorzystywane w wyciągu
      Parse(input);
    }

    public virtual void Parse(IBufferedTextReader input, BankIntraDayDocument statementDocument)
    {
      // "YYMMDDhhmm"
      string str = Parse(input);
      Parse(str, statementDocument);
    }

    public virtual void Parse(string str, BankIntraDayDocument statementDocument)
    {
      try
      {
        // The two-digit groups map in order to year, month, day, hour and minute, and the
        // invariant culture keeps parsing independent of the machine locale.
        DateTimeIndicator = DateTime.ParseExact(str, "yyMMddHHmm", CultureInfo.InvariantCulture);
      }
      catch (Exception ex)
      {
        if (!IgnoreInvalid)
        {
          throw new BankTransferException("Błąd parsowania pola daty/czasu : '{0}': {1}", str, ex.Message);
        }
      }
    }
  }
}
