/*
 * Configures the shared MT103 export for ING with code page 852 output, character replacements,
 * allowed-character patterns, CRLF separators and field letters, while the base class builds the
 * file from these settings. Field 72 is overridden to carry the principal's account for the OUR
 * and SHA charge options.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING
{
  using System;
  using System.Text;
  using System.Collections.Generic;
  using System.Linq;
  using PrilaDex.BankTransfer.Service;

  /// <summary>
  /// Klasa eksportu MT103, dostosowana do potrzeb ING
  /// </summary>
  public class Export_MT103_ING : Export_MT103_Base, IBankTransferFileFormat
  {
    private Guid formatGuid = new Guid("{19CA7CED-AF1A-4205-B35C-2B1BB27482E4}");

    protected const string formatName = "ING - MT103";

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
      get { return new[] { " - walutowy" }; }
    }

    public Export_MT103_ING()
    {
      TargetEncoding = Encoding.GetEncoding(852);
      // Quote marks become backticks, which the illegal-character pattern permits, and
      // underscores, which it does not permit, become spaces.
      ReplacedStrings = new Dictionary<string, string>() { { "'", "`" }, { "„", "`" }, { "\"", "`" }, { "_", " " } };
      IllegalCharsPattern = @"[^ \/\?:\(\)\-\+\.,`0-9a-zA-Z]";
      IllegalDigitsPattern = @"[^0-9\,]";
      FieldSeparator = "\r\n";
      LineSeparator = "\r\n";
      RemoveDiacritics = true;
      ConvertToUppercase = false;
      // Amounts use a comma as the decimal separator, which matches IllegalDigitsPattern admitting
      // only digits and commas.
      NumberFormatInfo.NumberDecimalSeparator = ",";
      TitleRequired = true;

      Field50_Letter = string.Empty;
      Field52_Letter = "A";
      WithFilenameInField07 = false;
      Field124Incorporate = false; // nie wystepuje -> przelew od rezydenta
      Field124SuffixPreffix = string.Empty;
      EndOfTransfer = "\r\n";
    }

    public override string GetField_72(BankTransferCurrencyDocument document)
    {
      switch (document.Charges)
      {
        case TransferCharge.OUR:
        case TransferCharge.SHA:
          return $@":72:{document.Principal.Account}{EndOfRecord}";
        // Any other charge option omits field 72 entirely.
        default:
          return string.Empty;
      }

    }

  }
}
