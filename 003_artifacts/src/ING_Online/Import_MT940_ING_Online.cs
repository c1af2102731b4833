/*
 * Provides the plain ING online MT940 import, reusing the REF variant's setup and differing only
 * in its name and identifier and in setting NoREF on the :86: parser.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING_Online
{
  using System;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;

  public class Import_MT940_ING_Online : Import_MT940_ING_Online_REF
  {
    private Guid formatGuid = new Guid("{56FD0E62-70B5-4EAE-A35A-07758625170C}");

    public Import_MT940_ING_Online() : base()
    {
      // parser86 is already a Field86Parser_ING here, because the base constructor runs first.
      parser86.NoREF = true;
    }

    public override string FormatName
    {
      get { return string.Join(" ", formatName, "(Beta)"); }
    }

    public override string BankName
    {
      // nazwa banku, dla którego ten format został zaimplementowany
      get { return base.BankName; }
    }

    public override string[] BankSystemComplements
    {
      get { return new[] { " (Beta)" }; }
    }

    public override Symfonia.Common.Defs.IIdentifier Id
    {
      set { /* no-op */ }
      get { return new Symfonia.Common.Defs.CIdentifier(formatGuid); }
    }
  }
}
