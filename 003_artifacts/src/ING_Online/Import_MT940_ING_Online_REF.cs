/*
 * Configures the MT940 base import for ING online with the REF option: ING-specific :61: and :86:
 * parsers, a code page 1250 source encoding with guessing enabled, and IgnoreZeroAmountOnEnd.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING_Online
{
  using System;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
  using PrilaDex.BankTransfer.Service;
  using System.Text;

  public class Import_MT940_ING_Online_REF : Import_MT940_Base, IBankStatementFileFormat
  {
    protected string formatName = "ING Online - MT940";
    
    private Guid formatGuid = new Guid("{0B3C438A-46FF-48F2-A5F3-6273636796CA}");

    public virtual string FormatName { get { return string.Join(" ", formatName, "- REF", "(Beta)"); } }
    public virtual string BankName { get { return "ING Bank Śląski SA"; } }
    public override string[] BankSystemComplements { get { return new[] { " - REF (Beta)" }; } }
    public virtual Symfonia.Common.Defs.IIdentifier Id
    {
      set { /* no-op */ }
      get { return new Symfonia.Common.Defs.CIdentifier(formatGuid); }
    }


    public Import_MT940_ING_Online_REF()
    {
      // Subclasses such as Import_MT940_ING_Online adjust these parser instances in their own
      // constructors, so they must be created here.
      parser86 = new Field86Parser_ING();
      parser61 = new Field61Parser_ING();

      // tworzymy poprawny encoding CP-1250, niezależny od system.config
      SourceEncoding = Encoding.GetEncoding(1250);
      GuessSourceEncoding = true;

      IgnoreZeroAmountOnEnd = true;
    }
  }
}
