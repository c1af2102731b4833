/*
 * Provides the ING online PLI export with InsertReferenceNumberAtTitleEnd switched on, registered
 * under its own identifier and name so both variants can be offered side by side.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING.Online.REF
{
  using System;
  using PrilaDex.BankTransfer.Service;

  public class Export_PLI_ING_Online_REF : Export_PLI_ING_Online, IBankTransferFileFormat
  {
    private Guid formatGuid = new Guid("{40CE27A6-914C-4592-8CF0-EF0BD898BA3D}");

    private Guid formatGuidId = new Guid("{02F70384-5E74-457B-8A5C-7BF3F74C12E2}");

    public Export_PLI_ING_Online_REF()
    {
      InsertReferenceNumberAtTitleEnd = true;
    }

    public override string FormatName
    {
      get { return string.Join(" ", formatName, "- REF", "(Beta)"); }
    }

    public override string BankName
    {
      // nazwa banku, dla którego ten format został zaimplementowany
      get { return base.BankName; }
    }

    public override string[] BankSystemComplements
    {
      get { return new[] { " - REF (Beta)" }; }
    }

    /// <summary>
    /// The identifier comes from formatGuidId, which distinguishes this format from its parent.
    /// </summary>
    public override Symfonia.Common.Defs.IIdentifier Id
    {
      get { return new Symfonia.Common.Defs.CIdentifier(formatGuidId); }
    }
  }
}
