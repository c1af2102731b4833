/*
 * Adapts the base PLI export for ING online banking: it exposes its own identifier, display name
 * and bank name, and it only widens the allowed-character pattern, while the file layout comes
 * from Export_PLI_Base.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING.Online
{
  using System;
  using PrilaDex.BankTransfer.Service;

  public class Export_PLI_ING_Online : Export_PLI_Base, IBankTransferFileFormat
  {
    private Guid formatGuid = new Guid("{7D0AAF72-A50C-487E-A956-B7D7E5760385}");

    protected const string formatName = "ING Online - PLI";

    public virtual Symfonia.Common.Defs.IIdentifier Id
    {
      set { /* no-op */ }
      get { return new Symfonia.Common.Defs.CIdentifier(formatGuid); }
    }

    public override string FormatName
    {
      get { return string.Join(" ", formatName, "(Beta)"); }
    }

    public override string BankName
    {
      // nazwa banku, dla którego ten format został zaimplementowany
      get { return "ING Bank Śląski SA"; }
    }

    public override string[] BankSystemComplements
    {
      get { return new[] { " (Beta)" }; }
    }

    public Export_PLI_ING_Online()
    {
      // \p{L} admits any Unicode letter, so Polish diacritics pass through unchanged.
      IllegalCharsPattern = @"[^ \'\-\!\#\$\%\&\(\)\*\,\.\/\:\;\?\@\[\\\]\^_\{\}\~\+\<\=\>0-9a-zA-Z\p{L}]";
    }
  }
}
