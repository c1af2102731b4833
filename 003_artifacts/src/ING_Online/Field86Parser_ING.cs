/*
 * Reads the :86: field in ING's '~'-separated numbered-subfield layout, then reshapes the base
 * results. Text before "PRZELEW" in the operation code name moves into additional info, and an
 * /OCMT/ amount moves from additional info into the title, with each change written both to the
 * parser and to the document.
 */
namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.ING_Online
{
  using System;
  using System.Text.RegularExpressions;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
  using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
  using PrilaDex.BankTransfer.Service;

  public class Field86Parser_ING : Field86Parser
  {
    /// <summary>
    /// Matches for example /OCMT/EUR100,50: three capital letters, 1 to 13 digits, a comma and 1 to
    /// 3 decimals, capturing only the part after /OCMT/.
    /// </summary>
    private readonly Regex regexOCMT = new Regex(@"\/OCMT\/(?<OCMT>[A-Z]{3}\d{1,13},\d{1,3})");

    public Field86Parser_ING() : base()
    {
      ApprovedFormat = FormatType.NumberedSubfieldsFormat; 
      SubFieldSeparator = '~';
      MultiLineSeparatorReplacement = " ";
      NumberedSubfield26InTitle = true;
      NumberedSubfield27InTitle = true;
      NumberedSubfield28InTitle = true;
      NumberedSubfield60InTitle = true;
    }

    public override void Parse(IBufferedTextReader input, BankOperationDocument doc)
    {
      base.Parse(input, doc);
      
      int index = OperationCodeName.IndexOf("PRZELEW");
      // Index 0 is skipped, because a name already starting with PRZELEW needs no split.
      if (index > 0)
      {
        doc.AdditionalInfo = OperationAdditionalInfo = OperationAdditionalInfo.AppendSpaceIfNotEmpty() + OperationCodeName.SubstringSafe(0, index);
        doc.OperationCodeName = OperationCodeName = OperationCodeName.SubstringSafe(index, 100);
      }

      Parse_Title(OperationTitle, doc);

      //  przeniesienie OCMT do TITLE
      Match m_OCMT = regexOCMT.Match(OperationAdditionalInfo);
      if (m_OCMT.Success)
      {
        doc.Title = OperationTitle = OperationTitle.AppendSpaceIfNotEmpty() + m_OCMT.Groups["OCMT"].Value;
        doc.AdditionalInfo = OperationAdditionalInfo = regexOCMT.Replace(OperationAdditionalInfo, string.Empty);
      }
    }
  }
}
