/*
 * Turns the text of a statement's :86: field into values on a BankOperationDocument and on this
 * parser's Operation* properties. Parse(reader, doc) reads the field and runs the GuessFormat
 * scoring heuristic while neither ApprovedFormat nor GuessedFormat is set. Parse(string, doc) then
 * calls Clear and hands the text to the numbered-subfield, named-subfield or plain-text parser,
 * and Parse_Title post-processes the title. The Operation* properties, numberedSubFieldArray and
 * SplitPaymentInTitleParsed carry state between these steps for one field, so Clear must run
 * before each field. Setting MultiLineSeparator or SourceEncoding rebuilds the separator regexes
 * and the empty-subfield markers the parsers compare against.
 */
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Interfaces;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Subjects.BankingInfos;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.FieldParsers
{
  //See: http://www.swift.com/sites/default/files/resources/Standards_MT_November_2012.pdf

  // The subfields listed in the following table must be used for both debits and credits unless the
  // text explicitly indicates for which category a subfield must be used.

  //  x Means that subfield is mandatory
  //  ↑ Means that the previous line in the table must also be used.Note that some
  // lines have more than one ↑ symbol to indicate that more than one line in the
  // table must also be used.

  //40-00 TRANSACTION TYPE IDENTIFICATION CODE (MANDATORY)
  //40-10 NARRATIVE RELATING TO THE TRANSACTION TYPE CODE
  //20-00 Sender's Reference
  //20-01 Sender's Reference
  //↑ ↑20-02 Sender's Reference
  //↑ ↑20-03 Sender's Reference
  //↑ ↑20-04 Sender's Reference
  //↑ ↑20-05 Sender's Reference
  //↑ ↑20-06 Sender's Reference
  //↑ ↑20-07 Sender's Reference
  //↑ ↑20-08 Sender's Reference
  //↑20-09 Sender's Reference
  //20-20 Sender's Reference
  //20-21 Sender's Reference
  //↑ ↑20-22 Sender's Reference
  //↑ ↑20-23 Sender's Reference
  //↑ ↑20-24 Sender's Reference
  //↑ ↑20-25 Sender's Reference
  //↑ ↑20-26 Sender's Reference
  //↑20-27 Sender's Reference
  //20-28 Account Owner
  //20-29 Account Owner
  //↑ ↑20-30 Account Owner
  //↑ ↑20-31 Account Owner
  //↑ ↑20-32 Account Owner
  //↑ ↑20-33 Account Owner
  //↑20-34 Account Owner
  //20-38 Account Owner
  //20-60 Information Relating to the Account Owner
  //20-61 Information Relating to the Account Owner
  //↑ ↑20-62 Information Relating to the Account Owner
  //↑ ↑20-63 Information Relating to the Account Owner
  //↑ ↑20-64 Information Relating to the Account Owner
  //↑ ↑20-65 Information Relating to the Account Owner
  //↑20-66 Information Relating to the Account Owner

  //3.35 Field 86: Information to Account Owner (C)

  //-------------------------------------------------------------------------------------------------------------
  // Field 86: Information to Account Owner (C)
  //-------------------------------------------------------------------------------------------------------------
  // FORMAT
  //      Option                   Specifications (Data codes and lengths)
  // -------------------------------------------------------------------------------------------------------------
  //
  //      Narrative                [4*65x]
  //-------------------------------------------------------------------------------------------------------------
  //
  //      Structured               [BBB] / [CTBLE] / Codeword /
  //                               [10*65x] / [3!N / 3*35x / 3*35x / 3*35x / 34x] / Codeword / [7*65x] /
  //									 [5*65x]
  //-------------------------------------------------------------------------------------------------------------
  // PRESENCE
  //      Mandatory
  //-------------------------------------------------------------------------------------------------------------
  // DEFINITION
  //      Field 86 is used for either payments or collections and allows details of the underlying
  //      transaction, or one transaction within a batch, to be given. The use of this field is defined by
  //      a code word attached in the first four positions of the field which determines the subsequent
  //      format and contents of the information field.
  //
  //      Field 86 is present and repetitive if a statement line (field 61) is present in the MT 940. In this
  //      case, additional information relating to this statement line is provided in this field.
  //
  //      All code word formats are available for transmission in an MT 910 and in an MT 950 so that
  //      customers of branches can also take advantage of the code word formats in advice provided
  //      by their banks.
  //-------------------------------------------------------------------------------------------------------------
  // USAGE RULES
  //      The code word formats are as follows:
  //      ?40
  //      ?20[2!n*3!c]
  //      ?23/[4!c1!x[/2!x]][4!c]
  //      ?21*
  //      ?10**
  //      ?22*
  //      ?00**
  //      ?30******
  //      ?31
  //      ?32
  //      ?34
  //      ?38**
  //      ?60****
  //      ?61****
  //      ?62****
  //      ?63****
  //      ?64**
  //      ?65
  //      ?66
  //      and
  //      ?20********
  //
  //-------------------------------------------------------------------------------------------------------------
  // NETWORK VALIDATED RULES
  //      None
  //-------------------------------------------------------------------------------------------------------------
  // GUIDELINES
  //      As the entire message is checked against network validations, it is essential that all code
  //      words at the beginning and end of lines, up to the last occurrence of ?62 are supplied.
  //      Additional items, for example, ?63 may not be needed by all customers but must be included in
  //      the message if the customer includes subsequent information, such as ?64.
  //		Exceptionally, if the end of the line item within which the code word ?61 is used, is replaced by
  //		the name/address (structured) format option (multiple or specific), line endings are not required
  //		to be checked.
  //		An intermediary node within the SWIFT network may be connected to the home banking system
  //		of an account servicing bank, to which the messages should eventually be delivered. In such
  //		scenarios it is recommended that a '40' code word be used at the beginning of the field to
  //		accommodate processing systems which rely on this code word, and also the account owner
  //		information code word ?38, to determine the bank's account number for routing and reporting
  //		purposes.
  //		Guideline to restrict lines to 65 characters or less where this becomes established as a standard
  //		in local markets.

  //-------------------------------------------------------------------------------------------------------------
  // EXAMPLE 1
  //				Data sent by the financial institution
  //-------------------------------------------------------------------------------------------------------------
  //     First field
  //
  //	    ?40GIRI VIA CENTRAL MECHANIZED CHEQUE BOOK
  //
  //-------------------------------------------------------------------------------------------------------------
  //     Second field
  //
  //	    ?200589736
  //	    ?210926
  //
  //-------------------------------------------------------------------------------------------------------------
  //     Third field   (credit label)
  //
  //	    ?23CEEDEBITCOLL /XXX/ZZZLRE1FGH234
  //
  //-------------------------------------------------------------------------------------------------------------
  //     Fourth field  (debit label)
  //
  //  	?23NPU/ROY/N045/12/89

  //-------------------------------------------------------------------------------------------------------------
  // EXAMPLE 2
  //		    Data sent by the financial institution
  //-------------------------------------------------------------------------------------------------------------
  //
  //  	?40945
  //	    ?201234567890
  //  	?490259082719D1905CORPORATION CENTRAL7DEPOSIT
  //	    ?30790602
  //	    ?32UZ3G544
  //	    ?34005
  //	    ?38200:CHEQ
  //  	?60Any Company
  //  	?6120 Property Ave
  //  	?62Any Town WI 54321
  //
  //Fields 20 (Sender's Reference), 28C (Statement Number), 61 (Statement Line) are mandatory fields and
  //Field 86 found within the sequence B (optional repetitive part within SWIFT net) must immediately follow
  //one of the mandatory fields. The appearance of Field 86 indicates the presence of the optional subfields.

  //|Tag| Subfield|Qua|Content       |Conte|Implementation Guidelines                                    |
  //   | | Name   | ty|              |nt   |                                                             |
  //   |86|Informati|  |Narrative text|  332|This field is used to provide category purpose codes         |
  //   | | on     |  |              |     |codes, and to identify specific costs and taxes              |
  //   | | Account|  |              |     |associated with a financial transaction.  The field 86       |
  //   | | Owner  |  |              |     |format can be applied to carry very large amounts            |
  //   |  |        |  |              |     |of structured information, including:                       |
  //   |  |        |  |              |     |-free-form narrative information                             |
  //   |  |        |  |              |     |-references                                                  |
  //   |  |        |  |              |     |-italian fiscal information                                  |


  public class Field86Parser : ParsableField, IFieldParser<BankOperationDocument>, IParsableField
  {
    /// <summary>
    /// Group names used when GetNumberedSubfieldsFormatPattern builds its pattern; GuessFormat
    /// reads the leading code and the first separator back through these names.
    /// </summary>
    protected const string GvcCode = "GVCCODE";
    protected const string Separator = "SEPARATOR";
    protected const string FieldCode = "FIELDCODE";
    /// <summary>
    /// Built from NumberedSubFieldSeparators by the constructor, and again by that property's
    /// setter whenever the separator set changes. GuessFormat uses it only to decide whether the
    /// text looks numbered and which separator it uses.
    /// </summary>
    protected Regex regexNumberedSubfieldsFormat;
    /// <summary>
    /// Filled by GetNumberedSubFieldArray: slots 0–99 hold the text of the subfield with that
    /// two-digit number, and slot 100 holds the text before the first separator. Clear resets it to
    /// null, so it is valid only during one numbered parse.
    /// </summary>
    protected string[] numberedSubFieldArray;

    /// <summary>
    /// Matches runs of four or more spaces; RemoveRedundantSpace shrinks each run to exactly three,
    /// so a gap of seven spaces becomes three while gaps of up to three are kept.
    /// </summary>
    private static Regex regexRedundantSpace = new Regex("[ ]{4,}", RegexOptions.Compiled);
    /// <summary>
    /// One alternative per named key, each made of ';', an optional space, the key and a colon. The
    /// first format argument is an optional run of 8 to 40 letters or digits, each optionally
    /// followed by a space or dash, placed after the account keys. The second is a date of digit
    /// pairs with '-', '/' or '.' between them. The doubled braces survive string.Format as the
    /// quantifier {3}. Matching ignores case. GuessFormat counts matches, and
    /// Parse_NamedSubfieldsFormat prefixes ';' to each piece to test whether it opens a new key.
    /// </summary>
    protected static Regex regexNamedSubfieldsFormat = new Regex(string.Format(
        @";[ ]?TO ACC\.:[ ]?{0}|" +
        @";[ ]?NA RACH\.:[ ]?{0}|" +
        @";[ ]?FROM ACC\.:[ ]?{0}|" +
        @";[ ]?Z RACH\.:[ ]?{0}|" +
        @";[ ]?OD RACHUNKU NR:[ ]?{0}|" +
        @";[ ]?FOR:[ ]?|" +
        @";[ ]?DLA:[ ]?|" +
        @";[ ]?FROM:[ ]?|" +
        @";[ ]?OD:[ ]?|" +
        @";[ ]?KONTRAHENT:[ ]?|" +
        @";[ ]?NAZWA ZOBOW\.:[ ]?|" +
        @";[ ]?TITLE:[ ]?|" +
        @";[ ]?TYT\.:[ ]?|" +
        @";[ ]?OPIS:[ ]?|" +
        @";[ ]?NIP:[ ]?|" +
        @";[ ]?RODZAJ SKŁADKI:[ ]?|" +
        @";[ ]?DEKLARACJA:[ ]?|" +
        @";[ ]?SYMBOL FORM\.:[ ]?|" +
        @";[ ]?TNR:[ ]?|" +
        @";[ ]?KWOTA:[ ]?|" +
        @";[ ]?KURS:[ ]?|" +
        @";[ ]?DO:[ ]?|" +
        @";[ ]?OPROC\.:[ ]?|" +
        @";[ ]?DATA STEMPLA:[ ]?{1}|" +
        @";[ ]?ZA OKRES OD:[ ]?{1}|" +
        @";[ ]?SPŁ\. KAPITAŁU:[ ]?|" +
        @";[ ]?WYP\. ODSETEK:[ ]?|" +
        @";[ ]?KARTA NR:[ ]?|" +
        @";[ ]?BIC BANKU BENE\.:[ ]?|" +
        @";[ ]?BIC BANKU ZLEC\.:[ ]?|" +
        @";[ ]?WALUTA:[ ]?[A-Z]{{3}}|" +
        @";[ ]?DATA NOSTRO:[ ]?{1}|" +
        @";[ ]?PROW\. ZAGR\.:[ ]?|" +
        @";[ ]?REF\.[ ]?KLIENTA:[ ]?|" +
        @";[ ]?REF\. MT103:[ ]?|" +
        @";[ ]?REF\. PRZEL\.:[ ]?|" +
        @";[ ]?REF\. ZLEC\.:[ ]?|" +

        @";[ ]?NAZWA PIER\. ZLEC\.:[ ]?|" +
        @";[ ]?ID UZUP\.:[ ]?|" +
        @";[ ]?ID ZOBOW\.:[ ]?|" +
        @";[ ]?NR DEC/UM/TW\.:[ ]?|" +
        @";[ ]?NR SEKW\.[ ]?OPERACJI:[ ]?(\d+)?|" +
        @";[ ]?TYP OPERACJI:",
        @"(([\dA-Z][ -]?){8,40})?",
      @"(\d\d){1,2}([-/\.])\d\d([-/\.])(\d\d){1,2}"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The numeric values double as indexes into the score array in GuessFormat, which is sized
    /// from the number of names, so the values must stay contiguous from zero. GuessFormat only
    /// ever yields Unknown, NamedSubfieldsFormat or NumberedSubfieldsFormat.
    /// </summary>
    public enum FormatType
    {
      Unknown = 0,
      None = 1,
      NamedSubfieldsFormat = 2,
      NumberedSubfieldsFormat = 3,
      SpecificSubfieldFormat = 4
    }

    /// <summary>
    /// When not Unknown, this wins over GuessedFormat in Parse(string, doc) and stops Parse(reader,
    /// doc) from guessing at all.
    /// </summary>
    public FormatType ApprovedFormat { get; set; }

    /// <summary>
    /// Written by every GuessFormat call, including with Unknown. Parse(reader, doc) guesses only
    /// while both formats are Unknown, so the first successful guess is reused for all later fields
    /// on this instance, while an Unknown result lets the next field be guessed again.
    /// </summary>
    public FormatType GuessedFormat { get; set; }

    /// <summary>
    /// When true, ExtractAndRemoveClientReferenceIfNeeded returns its text unchanged and never
    /// touches doc.ClientReference.
    /// </summary>
    public bool NoREF { get; set; }

    /// <summary>
    /// Enables the split-payment attempt in Parse_Title; unlike the per-field guard below it, Clear
    /// never resets this flag.
    /// </summary>
    public bool SplitPaymentInTitle { get; set; } = true;
    /// <summary>
    /// Set by Parse_Title before the first split-payment attempt of a field and reset by Clear. A
    /// field whose title arrives through several Parse_Title calls (the named TITLE, TYT. and OPIS
    /// keys) is therefore tried at most once.
    /// </summary>
    protected bool SplitPaymentInTitleParsed { get; set; }

    /// <summary>
    /// These flags steer Parse_NumberedSubfieldsFormat. When a flag is set, subfield 26, 27 or 28
    /// is appended to OperationTitle. When it is clear, 26 is dropped, while 27 and 28 join the 29
    /// text used as a contractor-name candidate.
    /// </summary>
    public bool NumberedSubfield26InTitle { get; set; }
    public bool NumberedSubfield27InTitle { get; set; }
    public bool NumberedSubfield28InTitle { get; set; }
    /// <summary>
    /// When set, subfield 60 goes to the title after a space instead of being kept as the address
    /// part of the contractor name.
    /// </summary>
    public bool NumberedSubfield60InTitle { get; set; }

    /// <summary>
    /// Assigned to the backing field rather than through SourceEncoding, so SetEmptySubFields does
    /// not run here. EmptySubFields keeps its initializer until SourceEncoding or
    /// MultiLineSeparator is set.
    /// </summary>
    private Encoding sourceEncoding = Encoding.GetEncoding(852);
    /// <summary>
    /// Определяет константы замены пустых полей
    /// </summary>
    public string[] EmptySubFields { get; set; } = new string[] { "\xA0" + "\n" };

    /// <summary>
    /// Chooses one empty-subfield marker per listed code page: a single placeholder character
    /// followed by the current MultiLineSeparator. A code page not listed yields an empty array, so
    /// no subfield is treated as empty, and a null SourceEncoding leaves the previous markers in
    /// place. Parse_NumberedSubfieldsFormat compares whole subfield values against these markers,
    /// so only a value consisting of exactly the marker counts.
    /// </summary>
    private void SetEmptySubFields()
    {
      if (SourceEncoding != null)
      {
        switch (SourceEncoding.CodePage)
        {
          case 852: EmptySubFields = new string[] { String.Format("\xA0{0}", MultiLineSeparator) }; break;
          case 1250: EmptySubFields = new string[] { String.Format("\x2D9{0}", MultiLineSeparator) }; break;
          case 28592: EmptySubFields = new string[] { String.Format("\x2D9{0}", MultiLineSeparator) }; break;
          case 65001: EmptySubFields = new string[] { String.Format("\xFFFD{0}", MultiLineSeparator) }; break;
          case 65000: EmptySubFields = new string[] { String.Format("\x0FF{0}", MultiLineSeparator) }; break;
          default: EmptySubFields = new string[0]; break;
        }
      }
    }

    public Encoding SourceEncoding
    {
      get
      {
        return (sourceEncoding);
      }
      set
      {
        sourceEncoding = value;
        // Rebuilds the markers so they follow the new code page and the current separator.
        SetEmptySubFields();
      }
    }


    /// <summary>
    /// Applied to subfield 63. The constructor sets a pattern of 'REF' plus 8 to 30 characters, and
    /// a hit is used as the transaction reference only when it covers the whole value once
    /// whitespace is removed. Setting it to null sends every subfield 63 straight to the reference
    /// and address text.
    /// </summary>
    public Regex RegexSubfield63RefferenceNumber { get; set; }

    /// <summary>
    /// Matches a line break that has a non-word character, whitespace or underscore on either side.
    /// In SmartRemoveMultiLineSeparatorInside such a break is dropped with nothing put in its
    /// place.
    /// </summary>
    protected Regex regexMultiLineSeparatorToNope = new Regex(@"\n(?=[\W\s_])|(?<=[\W\s_])\n");
    /// <summary>
    /// Matches a break between a letter or digit and a digit, or between a digit or dot and a
    /// letter; such a break becomes a space. For example, the window 'C\n1' in 'ABC\n123' matches,
    /// giving 'ABC 123'.
    /// </summary>
    protected Regex regexMultiLineSeparatorToSpace = new Regex(@"(([ĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z0-9\n])\n([\n0-9]))|(([0-9\.])\n([\nĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z]))");

    /// <summary>
    /// The setter rebuilds both separator regexes with the new value inserted unescaped, so the
    /// value is read as regex syntax. It refreshes EmptySubFields even when the value did not
    /// change. Null or empty stores an empty separator but restores the line-feed patterns.
    /// </summary>
    public override string MultiLineSeparator
    {
      get
      {
        return (multiLineSeparator);
      }

      set
      {
        if (String.IsNullOrEmpty(value))
        {
          multiLineSeparator = String.Empty;
          regexMultiLineSeparatorToSpace = new Regex(@"(([ĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z0-9\n])\n([\n0-9]))|(([0-9\.])\n([\nĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z]))");
          regexMultiLineSeparatorToNope = new Regex(@"\n(?=[\W\s_])|(?<=[\W\s_])\n");
        }
        else if (multiLineSeparator != value)
        {
          multiLineSeparator = value;
          regexMultiLineSeparatorToSpace = new Regex(String.Format(@"(([ĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z0-9\n]){0}([\n0-9]))|(([0-9\.]){0}([\nĄĆĘŁŃÓŚŹŻąćęłńóśźżA-Za-z]))", multiLineSeparator));
          regexMultiLineSeparatorToNope = new Regex(String.Format(@"{0}(?=[\W\s_])|(?<=[\W\s_]){0}", multiLineSeparator));
        }
        SetEmptySubFields();
      }
    }

    /// <summary>
    /// Public static helper over regexRedundantSpace; the numbered parser applies it as the last
    /// step on the title.
    /// </summary>
    public static string RemoveRedundantSpace(string str)
    {
      return regexRedundantSpace.Replace(str, "   ");
    }

    /// <summary>
    /// Reads or replaces the client-reference pattern. The setter compiles the new Regex at once,
    /// so an invalid pattern throws from the setter, and ExtractClientReference uses the new
    /// pattern for all later fields.
    /// </summary>
    public string ExtractClientReferenceFromTitlePattern
    {
      get { return (regexClientReference.ToString()); }
      set { regexClientReference = new Regex(value); }
    }

    /// <summary>
    /// Starts from the shared ReceiveStatementsFileFormatBase.ClientReferenceRegex pattern until
    /// ExtractClientReferenceFromTitlePattern replaces it.
    /// </summary>
    protected Regex regexClientReference = new Regex(ReceiveStatementsFileFormatBase.ClientReferenceRegex);

    /// <summary>
    /// Registers the ':86:' tag with the base class and configures it as optional and multi-line,
    /// with continuation lines accepted under the same tag.
    /// </summary>
    public Field86Parser() : base(new string[] { ":86:" })
    {
      ApprovedFormat = FormatType.Unknown;
      GuessedFormat = FormatType.Unknown;
      IsOptional = true;
      multiLine = true;
      MultiLineAcceptSameId = true;

      // Sets the backing field rather than MultiLineSeparator, so the separator regexes keep their
      // field initializers, which are already written for a line feed.
      multiLineSeparator = "\n";

      // Exact date layouts tried, with the invariant culture, when deciding whether a named OD
      // value is a date.
      dateTimeFormats = new string[] { "dd.MM.yyyy", "dd/MM/yyyy", "dd-MM-yyyy", "yyyy.MM.dd", "yyyy-MM-dd", "yyyy/MM/dd" };

      SubFieldSeparator = '^';
      // This C# string equals the field initializer of numberedSubFieldSeparators, so the property
      // setter sees no change and builds no regex. The explicit build on the next line is what
      // creates it.
      NumberedSubFieldSeparators = "\\^<>~\\?";

      regexNumberedSubfieldsFormat = new Regex(GetNumberedSubfieldsFormatPattern());

      RegexSubfield63RefferenceNumber = new Regex(@"REF[A-Z0-9_#]{8,30}");
    }

    /// <summary>
    /// Regex character-class content, escaped for use inside both [..] and [^..] in the numbered
    /// pattern. It lists the characters ^ &lt; &gt; ~ ?.
    /// </summary>
    private string numberedSubFieldSeparators = @"\^<>~\?";
    /// <summary>
    /// The single character GetNumberedSubFieldArray splits on. GuessFormat overwrites it with the
    /// separator of its first numbered match, even when it finally picks another format.
    /// </summary>
    public char SubFieldSeparator { get; set; }
    public string NumberedSubFieldSeparators
    {
      get { return (numberedSubFieldSeparators); }
      set
      {
        if (numberedSubFieldSeparators != value)
        {
          numberedSubFieldSeparators = value;
          regexNumberedSubfieldsFormat = new Regex(GetNumberedSubfieldsFormatPattern());
        }
      }
    }
    protected string[] dateTimeFormats;

    /// <summary>
    /// Results of the last parsed field; Clear resets them, and the parsers copy most of them onto
    /// the document.
    /// </summary>
    public string OperationContractorName { get; set; }
    public string OperationContractorNameShort { get; set; }
    public string OperationContractorAccount { get; set; }
    public string OperationContractorAddress { get; set; }
    public string OperationClientInfo { get; set; }
    public string OperationClientReference { get; set; }
    public string OperationTitle { get; set; }
    public int OperationCodeGVC { get; set; }
    public string OperationCodeName { get; set; }
    public string OperationAdditionalInfo { get; set; }
    public string OperationDescription { get; set; }
    public string OperationTransactionReference { get; set; }
    public string OperationTNR { get; set; }

    /// <summary>
    /// Split-payment parts, written only by Parse_SplitPayment when parsing succeeds without an
    /// error. The VAT amount stays on the parser and reaches the document only inside the rebuilt
    /// title.
    /// </summary>
    public decimal OperationTitleSplitPaymentVat { get; set; }
    public string OperationTitleSplitPaymentIdc { get; set; }
    public string OperationTitleSplitPaymentInv { get; set; }
    public string OperationTitleSplitPaymentIdp { get; set; }
    public string OperationTitleSplitPaymentTxt { get; set; }

    /// <summary>
    /// Resets per-field state before each parse. OperationCodeGVC becomes -1, so 'no code yet'
    /// tests such as the subfield 34 check succeed. ApprovedFormat, GuessedFormat,
    /// SubFieldSeparator and the configuration flags are left as they are.
    /// </summary>
    public virtual void Clear()
    {
      numberedSubFieldArray = null;
      SplitPaymentInTitleParsed = false;
      OperationContractorName = String.Empty;
      OperationContractorNameShort = String.Empty;
      OperationContractorAccount = String.Empty;
      OperationContractorAddress = String.Empty;
      OperationClientInfo = String.Empty;
      OperationClientReference = String.Empty;
      OperationTitle = String.Empty;
      OperationCodeGVC = -1;
      OperationCodeName = String.Empty;
      OperationAdditionalInfo = String.Empty;
      OperationDescription = String.Empty;
      OperationTransactionReference = String.Empty;
      OperationTNR = String.Empty;

      OperationTitleSplitPaymentVat = 0M;
      OperationTitleSplitPaymentIdc = String.Empty;
      OperationTitleSplitPaymentInv = String.Empty;
      OperationTitleSplitPaymentIdp = String.Empty;
      OperationTitleSplitPaymentTxt = String.Empty;
    }

    public string GetNumberedSubfieldsFormatPattern()
    {
      return GetNumberedSubfieldsFormatPattern(NumberedSubFieldSeparators);
    }
    /// <summary>
    /// Builds a pattern of an optional code of 1 to 4 letters or digits, then 1 to 20 repeats of a
    /// separator character, a two-digit number and any run of non-separators. For '166^00ABC^20XYZ'
    /// the code group is '166' and the repeats are '^00ABC' and '^20XYZ'. The pattern is not
    /// anchored, so a match may start anywhere in the text.
    /// </summary>
    public string GetNumberedSubfieldsFormatPattern(string numberedSubFieldSeparators)
    {
      return @"(?<" + GvcCode + @">[A-Z\d]{1,4})?((?<" + Separator + @">[" + numberedSubFieldSeparators + @"])" + @"(?<" + FieldCode + @">\d{2})" + @"([^" + numberedSubFieldSeparators + @"]*)){1,20}";
    }

    //--------------------------------------------------------------------------------------

    public virtual void GuessFormat(string str)
    {
      // Scores the text for each format and stores the winner in GuessedFormat. Each numbered
      // subfield and each named key adds points, and specific subfield contents add or subtract
      // more. The score array is indexed by FormatType value, and only the numbered and named
      // slots ever change.
      int[] formatTestResult = new int[Enum.GetNames(typeof(FormatType)).Length];
      FormatType resultFormat = FormatType.Unknown;
      MatchCollection subFieldMatches = null;

      // When the tag is still present, only up to 10000 characters after ':86:' are scored.
      if (!String.IsNullOrWhiteSpace(str))
      {
        int idx = str.IndexOf(":86:");
        if (idx != -1)
        {
          var s2 = str.SubstringSafe(idx + ":86:".Length, 10000);

          str = s2;
        }
      }

      Match numberedSubFieldsMatch = regexNumberedSubfieldsFormat.Match(str);
      if (numberedSubFieldsMatch.Success)
      {
        // Side effect: the first matched separator becomes SubFieldSeparator for the later split
        // in GetNumberedSubFieldArray.
        SubFieldSeparator = numberedSubFieldsMatch.Groups[Separator].Value[0];
        int gvcCode;
        // A numeric leading code within 0..9999 adds 300; a code containing letters fails TryParse
        // and adds nothing.
        if (Int32.TryParse(numberedSubFieldsMatch.Groups[GvcCode].Value, out gvcCode) &&
            (0 <= gvcCode) && (gvcCode <= 9999))
        {
          formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 300;
        }
        // Every subfield introduced by that one separator adds 100 before its content is checked.
        // The separator is backslash-escaped inside the character classes, so characters such as ^
        // stay literal.
        Regex regexSubfields = new Regex(string.Format(@"[\{0}](?<CODE>\d\d)(?<VALUE>[^\{0}]*)", SubFieldSeparator));
        subFieldMatches = regexSubfields.Matches(str);
        formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 100 * subFieldMatches.Count;
        for (int subfieldIndex = 0; subfieldIndex < subFieldMatches.Count; subfieldIndex++)
        {
          Match match = subFieldMatches[subfieldIndex];
          string subfieldCode = match.Groups["CODE"].Value;
          switch (subfieldCode)
          {
            // Subfield 00 must be the first subfield: anywhere else it costs 2000. As the first
            // subfield it costs 1000 unless it starts at offset 0, 3 or 4, where it earns 100. For
            // '166^00X' it starts at offset 3 and earns 100.
            case "00": // state or success code of transaction processing
              if (subfieldIndex != 0)
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= 2000;
              else if ((match.Index != 0) && ((match.Index < 3) || (4 < match.Index)))
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= 1000;
              else
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 100;
              break;
            // Subfield 10 earns 100 when it is empty or a whole number, and loses 300 otherwise.
            case "10":// transaction reference number
              int resultSubfield10;
              if ((match.Groups["VALUE"].Value.Trim() == string.Empty) ||// transaction reference number is empty
                  Int32.TryParse(match.Groups["VALUE"].Value.Trim(), out resultSubfield10))
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 100;
              else
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= 300;
              break;
            // Subfield 20 earns 100 only as the first or second subfield.
            case "20":// references from or to a client (uwagi, odnosniki, opis operacji)
              if (subfieldIndex < 2)
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 100;
              break;
            // A numeric subfield 34 loses 200 unless it is the second subfield, reads '000', or
            // its number prints as '34'. A non-numeric value loses 200 unless it contains the
            // first three characters of the scored text.
            case "34":
              if (int.TryParse(match.Groups["VALUE"].Value.Trim(), out resultSubfield10))
              {
                if ((subfieldIndex != 1) &&
                    (match.Groups["VALUE"].Value.Trim() != "000") &&
                    (resultSubfield10.ToString() != match.Groups["CODE"].Value))
                  formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= 200;
              }
              else if (
                !match.Groups["VALUE"].Value.Contains(str.SubstringSafe(0, 3))
                )
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= 200;
              break;
            // Subfield 38 earns 300 when regexBankAccount from the base class matches. Any other
            // value except exactly 'PL' loses 200 per character, so 'ABCDE' costs 1000.
            case "38":
              if (regexBankAccount.Match(match.Groups["VALUE"].Value).Success)
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] += 300;
              else if (match.Groups["VALUE"].Value != "PL")
                formatTestResult[(int)FormatType.NumberedSubfieldsFormat] -= match.Groups["VALUE"].Value.Length * 200;
              break;
          }
        }
      }
      // Each named-key match earns 100. The key is then recovered by dropping the leading ';',
      // trimming, and taking the text before the first colon, upper-cased.
      MatchCollection namedSubfieldMatches = regexNamedSubfieldsFormat.Matches(str);
      if (namedSubfieldMatches.Count > 0)
      {
        formatTestResult[(int)FormatType.NamedSubfieldsFormat] += namedSubfieldMatches.Count * 100;
        for (int subfieldIndex = 0; subfieldIndex < namedSubfieldMatches.Count; subfieldIndex++)
        {
          string[] subFieldArr = namedSubfieldMatches[subfieldIndex].Value.SubstringSafe(1, 4096).Trim().Split(':');
          string subfieldCode = subFieldArr[0].Trim().ToUpper();
          switch (subfieldCode)
          {
            case "FOR":
            case "FROM":
            case "DLA":
            case "OD":
            case "KONTRAHENT":
            case "REF. KLIENTA":
            case "OPIS":
            case "NIP":
            case "OD RACHUNKU NR":
            case "KWOTA":
            case "WALUTA":
            case "KURS":
            case "OPROC.":
            case "KARTA NR":
            case "DATA NOSTRO":
            case "RODZAJ SKŁADKI":
            case "DEKLARACJA":
            case "SYMBOL FORM.":
            case "ZA OKRES OD":
            case "DATA STEMPLA":
            case "DO":
            case "SPŁ. KAPITAŁU":
            case "WYP. ODSETEK":
            case "PROW.ZAGR.":
            case "NAZWA PIER. ZLEC.":
            case "NAZWA ZOBOW.":
            case "BIC BANKU ZLEC.":
            case "BIC BANKU BENE.":
            case "ID UZUP.":
            case "ID ZOBOW.":
            case "NR DEC/UM/TW.":
            case "REF. MT103":
            case "REF. PRZEL.":
            case "REF. ZLEC.":
            case "NR SEKW. OPERACJI":
            case "TYP OPERACJI":
              // Keys common in free text earn only 10 more, while the keys under the next group of
              // labels earn 200. A single ';TITLE:' match therefore scores 300 and alone settles
              // the choice.
              formatTestResult[(int)FormatType.NamedSubfieldsFormat] += 10;
              break;
            case "TNR":
            case "NA RACH.":
            case "Z RACH.":
            case "TYT.":
            case "FROM ACC.":
            case "TO ACC.":
            case "TITLE":
              formatTestResult[(int)FormatType.NamedSubfieldsFormat] += 200;
              break;
          }
        }
      }

      // Named wins only with a strictly higher score of at least 200. If numbered still reached
      // 300 in that case, the text is ambiguous and the method throws. Ties and higher numbered
      // scores go to the numbered branch, which needs 300. Examples: named 300 against numbered 0
      // gives Named; 300 against 400 gives Numbered; 500 against 400 throws; 100 against 0 gives
      // Unknown.
      if (formatTestResult[(int)FormatType.NamedSubfieldsFormat] > formatTestResult[(int)FormatType.NumberedSubfieldsFormat])
      {
        if (formatTestResult[(int)FormatType.NumberedSubfieldsFormat] >= 300)
        {
          throw new BankTransferException("Nierozpoznany format pola :86: '{0}' ", str);
        }
        else if (formatTestResult[(int)FormatType.NamedSubfieldsFormat] >= 200)
        {
          resultFormat = FormatType.NamedSubfieldsFormat;
        }
      }
      else if (formatTestResult[(int)FormatType.NumberedSubfieldsFormat] >= 300)
      {
        resultFormat = FormatType.NumberedSubfieldsFormat;
      }
      GuessedFormat = resultFormat;
    }

    //--------------------------------------------------------------------------------------  

    /// <remarks>
    /// Parse is here only to override the GuessFormat
    /// </remarks>
    public virtual void Parse(IBufferedTextReader input, BankOperationDocument doc)
    {
      // Reads the whole field through the base class; the separator-free copy below is used only
      // for guessing.
      var fieldValue = Parse(input);
      if (!string.IsNullOrEmpty(MultiLineSeparator))
      {
        fieldValue = fieldValue.Replace(MultiLineSeparator, string.Empty);
      }
      if ((ApprovedFormat == FormatType.Unknown) && (GuessedFormat == FormatType.Unknown))
      {
        GuessFormat(fieldValue);
      }
      // Passes FieldValue as held by the base class rather than the local separator-free copy, so
      // each format parser applies its own separator handling.
      Parse(FieldValue, doc);
      // Because OperationTitle is passed as the title, Parse_Title first empties OperationTitle
      // and then rebuilds it. This adds split-payment parsing and client-reference removal without
      // duplicating the text.
      Parse_Title(OperationTitle, doc);
    }

    /// <summary>
    /// Runs one field end to end on text already read: Clear, choose ApprovedFormat or else
    /// GuessedFormat, dispatch, validate the account length, then strip a client reference from the
    /// title. Unknown and None both fall back to plain-text parsing.
    /// </summary>
    public virtual void Parse(string str, BankOperationDocument doc)
    {
      Clear();
      FormatType usedFieldFormat = ApprovedFormat;
      if (usedFieldFormat == FormatType.Unknown)
        usedFieldFormat = GuessedFormat;

      switch (usedFieldFormat)
      {
        case FormatType.Unknown:
          Parse_NoneFormat(str, doc);
          break;
        case FormatType.None:
          Parse_NoneFormat(str, doc);
          break;
        case FormatType.NumberedSubfieldsFormat:
          Parse_NumberedSubfieldsFormat(str, doc);
          break;
        case FormatType.NamedSubfieldsFormat:
          Parse_NamedSubfieldsFormat(str, doc);
          break;
        case FormatType.SpecificSubfieldFormat:
          Parse_SpecificSubfieldFormat(str, doc);
          break;
      }
      // Any format that leaves a non-empty contractor account shorter than 8 characters makes the
      // whole field fail with a BankTransferException.
      if (!string.IsNullOrEmpty(OperationContractorAccount) && (OperationContractorAccount.Length < 8))
      {
        throw new BankTransferException("Numer konta kontrahenta: '{0}', ma mniej niż 8 znaków.", OperationContractorAccount);
      }
      // The final title is always written to doc.Title here, after the client reference has been
      // removed when the document still lacks a usable one.
      doc.Title = OperationTitle = ExtractAndRemoveClientReferenceIfNeeded(OperationTitle, doc).Trim();
    }

    /// <summary>
    /// Throws for every input unless a subclass overrides it, so setting SpecificSubfieldFormat on
    /// this class makes each field fail.
    /// </summary>
    protected virtual void Parse_SpecificSubfieldFormat(string str, BankOperationDocument doc)
    {
      throw new BankTransferException("Błąd parsowania pola :86: '{0}' ", str);
    }

    /// <summary>
    /// Plain text: three leading digits followed by a non-digit become the GVC code and are cut
    /// off. '051ABC' gives code 51 and title 'ABC'. '0512' keeps its digits because the fourth
    /// character is a digit, and exactly '051' stays as title because the text is not longer than
    /// three characters.
    /// </summary>
    protected virtual void Parse_NoneFormat(string str, BankOperationDocument doc)
    {
      int intSubField;
      if (int.TryParse(str.SubstringSafe(0, 3), out intSubField) &&
          (str.Length > 3) &&
          !(char.IsDigit(str[3])))
      {
        doc.OperationCodeGVC = OperationCodeGVC = intSubField;
        str = str.Remove(0, 3);
      }

      // The title is rejoined with a line length of 35, so full 35-character lines are glued to
      // the next line without the replacement text.
      doc.Title = OperationTitle = ExtensionMethods.RemoveInvalidXmlChars(SmartRemoveMultiLineSeparator(str, MultiLineSeparatorReplacement, 35));
    }

    /// <summary>
    /// Virtual so subclasses can swap the split-payment syntax; the default delegates to the shared
    /// static parser.
    /// </summary>
    public virtual bool ParseSplitPayment(string str, out decimal vat, out string idc, out string inv, out string idp, out string txt, out string error)
    {
      return ReceiveStatementsFileFormatBase.ParseSplitPayment(str, out vat, out idc, out inv, out idp, out txt, out error);
    }

    /// <summary>
    /// On success with no error, copies the parts to the parser, and the IDC, invoice and
    /// payment-ID parts to the document's VatTransfer fields. Success with an error message throws.
    /// Failure returns false with nothing written. A null remaining text becomes empty.
    /// </summary>
    public virtual bool Parse_SplitPayment(string str, BankOperationDocument doc)
    {
      decimal vat;
      string idc;
      string inv;
      string idp;
      string txt;
      string error;
      var success = this.ParseSplitPayment(str, out vat, out idc, out inv, out idp, out txt, out error);
      if (success)
      {
        if (string.IsNullOrEmpty(error))
        {
          OperationTitleSplitPaymentVat = vat;
          OperationTitleSplitPaymentIdc = doc.VatTransferNIP = idc;
          OperationTitleSplitPaymentInv = doc.VatTransferInvoiceNumber = inv;
          OperationTitleSplitPaymentIdp = doc.VatTransferPaymentID = idp;
          txt = txt ?? string.Empty;
          OperationTitleSplitPaymentTxt = txt;
        }
        else
        {
          throw new BankTransferException("Błąd parsowania danych podzielonej płatności z pola :86: '{0}' ", error);
        }
      }

      return success;
    }

    /// <summary>
    /// Adds title text to OperationTitle. OperationTitle must not be null (Clear makes it empty);
    /// when it equals the incoming title it is emptied first, so the text is not added twice. A
    /// split payment is tried once per field, and only if no IDC has been found yet.
    /// </summary>
    public virtual void Parse_Title(string title, BankOperationDocument doc)
    {
      if (OperationTitle.Equals(title))
      {
        OperationTitle = string.Empty;
      }
      bool splitPaymentParsed = false;
      if (SplitPaymentInTitle && !SplitPaymentInTitleParsed && string.IsNullOrEmpty(OperationTitleSplitPaymentIdc))
      {
        SplitPaymentInTitleParsed = true;
        splitPaymentParsed = Parse_SplitPayment(title, doc);
        if (splitPaymentParsed)
        {
          // On success, only the text left over by the split-payment parser continues as the free
          // title.
          title = OperationTitleSplitPaymentTxt;
        }
      }
      title = ExtractAndRemoveClientReferenceIfNeeded(title, doc).Trim();
      if (splitPaymentParsed)
      {
        // Rebuilds the title as 'invoice; text; /IDC/x/IDP/y/VAT/n', leaving out a blank IDC or
        // IDP part; the VAT uses F2 with the current culture. For invoice 'FV1', text 'ABC', IDC
        // '123', no IDP and VAT 23, this gives 'FV1; ABC; /IDC/123/VAT/23.00' under a culture with
        // a dot separator.
        string splitPaymentInfo = string.IsNullOrWhiteSpace(OperationTitleSplitPaymentIdc) ? string.Empty : String.Format("/IDC/{0}", OperationTitleSplitPaymentIdc);
        splitPaymentInfo += string.IsNullOrWhiteSpace(OperationTitleSplitPaymentIdp) ? string.Empty : String.Format("/IDP/{0}", OperationTitleSplitPaymentIdp);
        splitPaymentInfo += String.Format("/VAT/{0:F2}", OperationTitleSplitPaymentVat);
        title = String.Format("{0}; {1}; {2}", OperationTitleSplitPaymentInv, SmartRemoveMultiLineSeparator(title, MultiLineSeparatorReplacement).Trim(), splitPaymentInfo);
        // The split-payment part goes in front of any title already built.
        if (string.IsNullOrEmpty(OperationTitle))
        {
          OperationTitle = title;
        }
        else
        {
          OperationTitle = String.Format("{0}; {1}", title, OperationTitle);
        }
      }
      else
      {
        // Without a split payment, the text is appended after '; ' through AppendIfNotEmpty.
        OperationTitle = OperationTitle.AppendIfNotEmpty("; ", title);
      }
      // The result is cut to FBankOperations.MaxTitleLength and written to doc.Title on every
      // call.
      doc.Title = OperationTitle = OperationTitle.SubstringSafe(0, FBankOperations.MaxTitleLength);
    }

    /// <summary>
    /// Splits on SubFieldSeparator only, ignoring the other characters in
    /// NumberedSubFieldSeparators. Each piece normally starts with a two-digit number. When its
    /// first or second character is a line feed, the number is taken from three characters with
    /// MultiLineSeparator removed, so '2\n1ABC' yields subfield 21 with value 'ABC'. Values for a
    /// repeated number are concatenated, a piece with a non-numeric number is dropped, and at most
    /// 1000 characters after the number are kept.
    /// </summary>
    protected string[] GetNumberedSubFieldArray(string str)
    {
      string[] tmpSubFieldArray = str.Split(SubFieldSeparator);
      // create array for storing subfields. The 100th element is used for value without the separator;
      numberedSubFieldArray = new string[101];
      numberedSubFieldArray[100] = tmpSubFieldArray[0];
      for (int i = 1; i < tmpSubFieldArray.Length; i++)
      {
        string strCode = tmpSubFieldArray[i].SubstringSafe(0, 3);
        string valueCode;
        string multilineRemovedString;
        if (strCode.Length > 2)
        {
          if (((strCode[0] == '\n') || (strCode[1] == '\n')))
          {
            valueCode = strCode.Replace(MultiLineSeparator, string.Empty);
            multilineRemovedString = tmpSubFieldArray[i].SubstringSafe(3, 1000);
          }
          else
          {
            valueCode = tmpSubFieldArray[i].SubstringSafe(0, 2);
            multilineRemovedString = tmpSubFieldArray[i].SubstringSafe(2, 1000);
          }
        }
        else
        {
          valueCode = tmpSubFieldArray[i].SubstringSafe(0, 2);
          multilineRemovedString = tmpSubFieldArray[i].SubstringSafe(2, 1000);
        }
        int subFieldNumber;
        if (Int32.TryParse(valueCode, out subFieldNumber) && (0 <= subFieldNumber) && (subFieldNumber <= 99))
        {
          // A null slot plus a string yields the string, so the first piece for a number needs no
          // special case.
          numberedSubFieldArray[subFieldNumber] += multilineRemovedString;
        }
      }
      return numberedSubFieldArray;
    }
    /// <summary>
    /// Works in three stages. It collects subfields into the array and temporary buffers, then
    /// reconciles the account numbers from subfields 30, 31 and 38, then builds contractor name,
    /// address, description and title and copies them to the document. The buffers carry text
    /// between stages: tmpAcc1 and tmpAcc2 from 30 and 31, tmpId26Title from 27 to 29, tmpNameTitle
    /// from 32 and 33, tmpAddrTitle from 60, tmpRef from 62 to 65, and tmpStr from 61.
    /// </summary>
    protected virtual void Parse_NumberedSubfieldsFormat(string str, BankOperationDocument doc)
    {
      string tmpAcc1 = string.Empty;
      string tmpAcc2 = string.Empty;
      string tmpBic2 = string.Empty;
      string tmpStr = string.Empty;
      string tmpRef = string.Empty;
      string tmpNameTitle = string.Empty;
      string tmpAddrTitle = string.Empty;
      string tmpId26Title = string.Empty;
      string matchValue;

      numberedSubFieldArray = GetNumberedSubFieldArray(str);

      int gvc = -1;
      // Only the first line of the text before the first separator is read as the GVC candidate.
      string[] gvcStr = numberedSubFieldArray[100].Split('\n');
      if (Int32.TryParse(gvcStr[0], out gvc))
      {
        // A three-digit code is stored on the parser but copied to the document only when the
        // document has no positive code yet.
        if ((0 <= gvc) && (gvc <= 999))
        {
          OperationCodeGVC = gvc;
          if (doc.OperationCodeGVC <= 0)
          {
            doc.OperationCodeGVC = OperationCodeGVC;
          }
        }
        else if ((1000 <= gvc) && (gvc <= 9990) && ((gvc % 10) == 0))
        {
          // A four-digit code ending in zero is divided by ten and always overwrites the
          // document's code, so '1660' becomes 166.
          gvc = gvc / 10;
          doc.OperationCodeGVC = OperationCodeGVC = gvc;
        }
        else
        {
          // Any other number is kept as additional information, like non-numeric text in the
          // branch below. gvc keeps the out-of-range number, which still fails the range test for
          // subfield 00.
          OperationAdditionalInfo = gvcStr[0];
        }
      }
      else
      {
        OperationAdditionalInfo = gvcStr[0];
        gvc = -1;
      }

      // Walks slots 0 to 99 in numeric order, so the order of subfields in the input does not
      // matter; slot 100 was handled above.
      for (int field = 0; field < numberedSubFieldArray.Length - 1; field++)
      {
        if (numberedSubFieldArray[field] != null)
        {
          string value = numberedSubFieldArray[field];
          var index = Array.IndexOf(this.EmptySubFields, value);
          // A subfield that is exactly an empty-subfield marker is reduced to a bare separator, so
          // it contributes only a line break.
          if (index > -1)
          {
            value = MultiLineSeparator;
          }
          switch (field)
          {
            case 11: // signs for assignment (1.ALIKE 2.DIFFERENT), ignored
            case 12: // cycle RECEIVED/SPECIFIED, ignored
            case 13: // step RECEIVED/SPECIFIED, ignored
            case 14: // type of entry RECEIVED/SPECIFIED, ignored
            case 15: // entry justification RECEIVED/SPECIFIED, ignored
            case 16: // status (e.g. Waiver of negative clearing) RECEIVED/SPECIFIED, ignored
            case 17: // primary reason coding RECEIVED/SPECIFIED, ignored
            case 18: // provider statement coding RECEIVED/SPECIFIED, ignored
            case 19: // secondary reason coding RECEIVED/SPECIFIED, ignored
              break;
            case 0: // gvc or purpose, parse always before output title
              // When the code text ends at position 4 of subfield 00, the first four characters
              // are dropped. For code '166' and value 'X166ABC' the name becomes 'ABC'. Otherwise
              // the whole value is the code name.
              if ((0 <= gvc) && (gvc <= 999) && (value.SubstringSafe(4 - gvcStr[0].Length, gvcStr[0].Length) == gvcStr[0]))
              {
                doc.OperationCodeName = OperationCodeName = value.SubstringSafe(4, 1000).Replace(MultiLineSeparator, string.Empty);
              }
              else
              {
                doc.OperationCodeName = OperationCodeName = value.Replace(MultiLineSeparator, string.Empty);
              }
              break;
            case 10: // transaction ref, parse always before output title
              // The reference becomes BankReference when the document has none. It is dropped when
              // it repeats BankReference, and otherwise it becomes TransactionReference.
              OperationTransactionReference = value.Trim().Replace(MultiLineSeparator, string.Empty);
              if (String.IsNullOrEmpty(doc.BankReference))
              {
                doc.BankReference = OperationTransactionReference;
              }
              else if (doc.BankReference == OperationTransactionReference)
              {
                OperationTransactionReference = String.Empty;
              }
              else
              {
                doc.TransactionReference = OperationTransactionReference;
              }

              break;
            case 20: // purpose/type of payment instruction
            case 21: // reference
            case 22: // reference/type
            case 23: // (remittance)
            case 24: // (remittance)
            case 25: // (remittance)
              // Kept raw, line breaks included, so the separator handling at the end can rejoin
              // wrapped lines.
              OperationTitle += value;
              break;
            case 26: // 26 is used for RTGS instead of 20-25
              if (NumberedSubfield26InTitle)
              {
                OperationTitle += value;
              }
              break;
            case 27:
              if (NumberedSubfield27InTitle)
              {
                OperationTitle += value;
              }
              else
              {
                tmpId26Title += value;
              }
              break;
            case 28:
              if (NumberedSubfield28InTitle)
              {
                OperationTitle += value;
              }
              else
              {
                tmpId26Title += value;
              }
              break;
            case 29:
              tmpId26Title += value;
              break;
            case 30: // transaction originator as code of tax office
              tmpAcc1 = value.Replace(MultiLineSeparator, string.Empty).Trim();
              break;
            case 31: // transaction owner as tax number (NIP, PESEL, NR KARTY PŁATNOŚCI W BANKU)
              tmpAcc2 = value.Replace(MultiLineSeparator, string.Empty).Trim();
              break;
            case 32: // transaction owners name
            case 33: // transaction owners name cont.
              tmpNameTitle += value;
              break;
            case 34: // transaction code
              int newGvc;
              // Subfield 34 supplies the code only when neither the leading text nor an earlier
              // step has set one, and never from '000'.
              if ((value.Equals("000") == false) && (OperationCodeGVC <= 0) && int.TryParse(value, out newGvc))
              {
                doc.OperationCodeGVC = OperationCodeGVC = newGvc;
              }
              break;
            case 38: // account number of transaction owner
              if (String.IsNullOrWhiteSpace(value))
              {
                //do nothing
              }
              else
              {
                // Blank values are ignored. Otherwise the value, with separators removed and
                // trimmed, becomes the contractor account on both parser and document.
                doc.ContractorAccount = OperationContractorAccount = value.Replace(MultiLineSeparator, string.Empty).Trim();
              }
              break;
            case 40: // transaction address of transaction owner (one-liner format)
              break;
            case 60: // transaction owners address 1
              if (this.NumberedSubfield60InTitle)
              {
                OperationTitle = ExtensionMethods.AppendSpaceIfNotEmpty(OperationTitle) + value.Trim();
              }
              else
              {
                tmpAddrTitle = value;
              }
              break;
            case 61: // transaction owners address 2
              // If the client-reference pattern matches, the reference goes to the document and
              // only the rest of the text goes to additional info. Otherwise the whole value goes
              // to additional info and to tmpStr, which is later appended to the title.
              var clientReference = this.ExtractClientReference(value, out string tmpStr2);
              if (string.IsNullOrEmpty(clientReference))
              {
                tmpStr = value;
                OperationAdditionalInfo = ExtensionMethods.AppendSpaceIfNotEmpty(OperationAdditionalInfo) + value.Trim();
              }
              else
              {
                doc.ClientReference = OperationClientReference = clientReference;
                tmpStr2 = tmpStr2.Trim();
                if (!string.IsNullOrEmpty(tmpStr2))
                {
                  OperationAdditionalInfo = ExtensionMethods.AppendSpaceIfNotEmpty(OperationAdditionalInfo) + tmpStr2.Trim();
                }
              }

              break;
            case 62: // phone number, NIT (in Colombia)
              tmpRef += value;
              break;
            case 63: // RFB (ressource number)
              if (this.RegexSubfield63RefferenceNumber != null)
              {
                var match = this.RegexSubfield63RefferenceNumber.Match(value);
                if (match.Success)
                {
                  // Only a value that is nothing but the reference is taken: it becomes
                  // TransactionReference, and an empty BankReference gets the text after its first
                  // three characters, so 'REF12345678' gives '12345678'. The break leaves the
                  // switch, skipping the address text below.
                  if (match.Value == value.RemoveWhitespace())
                  {
                    doc.TransactionReference = OperationTransactionReference = match.Value;
                    if (string.IsNullOrEmpty(doc.BankReference))
                    {
                      doc.BankReference = OperationTransactionReference.SubstringSafe(3, 100);
                    }
                    break;
                  }
                }
              }

              // Any other subfield 63 value is handled like 64 and 65.
              tmpRef += value;
              OperationContractorAddress += value;
              break;
            case 64: // creditor (in South Africa only)
            case 65: // creditor (in South Africa only)
              tmpRef += value;
              OperationContractorAddress += value;
              break;
            case 66: // advising banks SPBID 
              OperationAdditionalInfo = ExtensionMethods.AppendSpaceIfNotEmpty(OperationAdditionalInfo) + value;
              break;
            default:
              break;
          }
        }
      }


      // Subfields 30 and 31 may repeat an account already known. When their joined text has 18 or
      // more characters and appears at offset 0, 2 or 4 of the contractor account, both are
      // discarded. Otherwise the client's own account is checked the same way, and only then is
      // subfield 31 alone looked for in the contractor account.
      string tmpAcc = tmpAcc1 + tmpAcc2;
      if (tmpAcc.Length >= 18)
      {

        int idx = OperationContractorAccount.IndexOf(tmpAcc);
        switch (idx)
        {
          case 0:
          case 2:
          case 4:
            tmpAcc1 = string.Empty;
            tmpAcc2 = string.Empty;
            break;
          default:
            var idx2 = doc.ClientAccount.IndexOf(tmpAcc);
            switch (idx2)
            {
              case 0:
              case 2:
              case 4:
              tmpAcc1 = string.Empty;
              tmpAcc2 = string.Empty;
              // When the numbers match the client's own account and subfield 38 gave nothing, the
              // client's account becomes the contractor account.
              if (string.IsNullOrWhiteSpace(OperationContractorAccount))
              {
                doc.ContractorAccount = OperationContractorAccount = doc.ClientAccount;
              }
              break;
              default:
              // With at least 10 characters, subfield 31 alone is dropped when it sits at one of
              // the listed offsets of the contractor account.
              if (tmpAcc2.Length >= 10)
              {
                idx = OperationContractorAccount.IndexOf(tmpAcc2);
                switch (idx)
                {
                  case 8: // dokładnie 'PL'+'00 0000 0000 0000 0000 0000'
                  case 10:// zmalało 'PL'+'0 0000 0000 0000 0000 0000'
                  case 12:// zmalało 'PL'+'0 1234 5678 0000 0000 000'
                  case 0: // 'PL'+'NIP'
                  case 2:// 'XPL'+'NRU'
                  case 4: // 'XXPL'+'ACCOUNTOLDFORMAT'
                    tmpAcc2 = string.Empty;
                    break;
                }
              }
              break;
            }
            break;
        }
      }


      // Separately, subfield 30 of 8 or more characters is dropped when found at offset 0, 2 or 4
      // of the contractor account.
      if (tmpAcc1.Length >= 8)
      {
        int idx = OperationContractorAccount.IndexOf(tmpAcc1);
        switch (idx)
        {
          case 0:
          case 2:
          case 4:
            tmpAcc1 = string.Empty;
            break;
          default:
            break;
        }
      }

      // The short name uses line length 27 when rejoining the lines of subfields 32 and 33.
      OperationContractorNameShort = SmartRemoveMultiLineSeparator(tmpNameTitle, MultiLineSeparatorReplacement, 27);

      // Whitespace-free copies are used only for the comparisons below; the original buffers keep
      // their line breaks for the name text.
      string titlePart1 = tmpId26Title.RemoveWhitespace();
      string titlePart2 = tmpNameTitle.RemoveWhitespace();
      string titlePart3 = tmpAddrTitle.RemoveWhitespace();
      string titlePart4 = tmpRef.RemoveWhitespace();


      // Removes the contractor account from the 27–29 text. The text is dropped entirely when the
      // account contains it; otherwise the account is cut out with a regex that allows a line
      // break and spaces between any two characters. For account 'AB12' the pattern is A, B, 1, 2
      // joined by '(?:\n\s*)?'. The third branch retries with the IBAN country code removed.
      if (!String.IsNullOrEmpty(OperationContractorAccount) && !String.IsNullOrEmpty(titlePart1))
      {
        if (OperationContractorAccount.Contains(titlePart1))
        {
          tmpId26Title = string.Empty;
        }
        else if (titlePart1.Contains(OperationContractorAccount))
        {
          Regex regex = new Regex(string.Join(@"(?:\n\s*)?", OperationContractorAccount.ToCharArray()));
          tmpId26Title = regex.Replace(tmpId26Title, string.Empty);
          titlePart1 = regex.Replace(titlePart1, string.Empty);
        }
        else
        {
          var accountWoutIBANCountryCode = FBankingInfos.RemoveIBANCountryCode(OperationContractorAccount);
          if (titlePart1.Contains(accountWoutIBANCountryCode))
          {
            Regex regex = new Regex(string.Join(@"(?:\n\s*)?", accountWoutIBANCountryCode.ToCharArray()));
            tmpId26Title = regex.Replace(tmpId26Title, string.Empty);
            titlePart1 = regex.Replace(titlePart1, string.Empty);
          }
        }
      }

      // Chooses the contractor name. If the 27–29 text equals 32–33 plus 60, the name comes from
      // 32–33 and 60, and the address from subfield 33 and 60. Otherwise the pair that contains
      // the other wins: 27–29 with 60 when 32–33 with 62–65 is empty or contained in it, and 32–33
      // with 62–65 in the reverse case. When neither contains the other, both are joined by a
      // space.
      if (titlePart1 == (titlePart2 + titlePart3))
      {
        OperationContractorName = ConcatenateFields(tmpNameTitle, tmpAddrTitle);
        OperationContractorAddress = numberedSubFieldArray[33] + " " + tmpAddrTitle;
      }
      else
      {
        string part13 = titlePart1 + titlePart3;
        string part24 = titlePart2 + titlePart4;

        if (String.IsNullOrEmpty(part24) || part13.Contains(part24))
        {
          OperationContractorName = ConcatenateFields(tmpId26Title, tmpAddrTitle);
        }
        else if (String.IsNullOrEmpty(part13) || part24.Contains(part13))
        {
          OperationContractorName = ConcatenateFields(tmpNameTitle, tmpRef);
        }
        else
        {
          OperationContractorName = ConcatenateFields(tmpNameTitle, tmpRef) + " " + ConcatenateFields(tmpId26Title, tmpAddrTitle);
        }
      }
      // Only when subfield 38 gave no account, or one shorter than 13 characters, does subfield 31
      // with its decoration removed compete to become the account. Whenever it wins, the previous
      // account text moves to the description.
      if (String.IsNullOrEmpty(OperationContractorAccount) || (OperationContractorAccount.Length < 13))
      {
        tmpAcc2 = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.UndecorateAccountNo(tmpAcc2);
        if (string.IsNullOrEmpty(tmpAcc2) == false)
        {
          // A 28-character 'PL' number is accepted when the check digits computed over its last 24
          // characters equal characters 3 and 4. Subfield 30 is then discarded if it equals the
          // eight characters after the check digits; otherwise it is kept as a BIC candidate.
          if (tmpAcc2.StartsWith("PL") && (tmpAcc2.Length == 28) && Symfonia.Common.Subjects.BankingInfos.FBankingInfos.CalculateIBANControlDigitsString("PL", tmpAcc2.Substring(4, 24)).Equals(tmpAcc2.Substring(2, 2)))
          {
            OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
            OperationContractorAccount = tmpAcc2;
            tmpAcc2 = string.Empty;
            if (ExtensionMethods.SubstringSafe(OperationContractorAccount, 4, 8) == tmpAcc1)
            {
              tmpAcc1 = string.Empty;
            }
            else
            {
              tmpBic2 = tmpAcc1;
            }
          }
          else if (tmpAcc2.Length == 26 && Symfonia.Common.Subjects.BankingInfos.FBankingInfos.CalculateIBANControlDigitsString("PL", tmpAcc2.Substring(2, 24)).Equals(tmpAcc2.Substring(0, 2)))
          {
            // A 26-character number is accepted when its first two characters are the check digits
            // of the remaining 24, and it is stored with 'PL' in front.
            OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
            OperationContractorAccount = "PL" + tmpAcc2;
            tmpAcc2 = string.Empty;
            if (ExtensionMethods.SubstringSafe(OperationContractorAccount, 4, 8) == tmpAcc1)
            {
              tmpAcc1 = string.Empty;
            }
            else
            {
              tmpBic2 = tmpAcc1;
            }
          }
          else if (tmpAcc2.Length >= 15 && Symfonia.Common.Subjects.BankingInfos.FBankingInfos.ValidateAccountIsIBAN(tmpAcc2).Success)
          {
            // Any other number of 15 or more characters that validates as an IBAN is taken as is.
            // Subfield 30 is discarded when it has 4 or more characters and occurs inside it.
            OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
            OperationContractorAccount = tmpAcc2;
            if (!string.IsNullOrEmpty(tmpAcc1) && (tmpAcc1.Length >= 4) && tmpAcc2.Contains(tmpAcc1))
            {
              tmpAcc1 = string.Empty;
            }
            else
            {
              tmpBic2 = tmpAcc1;
            }
            tmpAcc2 = string.Empty;
          }
          else if (!string.IsNullOrEmpty(tmpAcc1) && tmpAcc2.Contains(tmpAcc1))
          {
            // If subfield 31 contains subfield 30, subfield 31 alone is the account.
            OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
            doc.ContractorAccount = OperationContractorAccount = tmpAcc2;
            tmpAcc2 = string.Empty;
          }

          else if (regexNoDigits.Match(tmpAcc2).Success == false)
          {
            // When regexNoDigits does not match, a 16-character subfield 31 is completed from
            // subfield 30. With a 10-character 30, its first two characters are compared with
            // check digits computed over its other eight plus the 16; on agreement the account is
            // 'PL' plus those 24 characters, otherwise both parts joined by a space. With an
            // 8-character 30, the computed check digits are prefixed to the 24 characters, giving
            // 26 characters without 'PL'.
            if (tmpAcc2.Length == 16)
            {
              if (tmpAcc1.Length == 10)
              {
                OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
                string needControlAcc = tmpAcc1.Remove(0, 2) + tmpAcc2;
                if (Symfonia.Common.Subjects.BankingInfos.FBankingInfos.CalculateIBANControlDigitsString("PL", needControlAcc).Equals(tmpAcc1.Substring(0, 2)))
                {
                  doc.ContractorAccount = OperationContractorAccount = "PL" + needControlAcc;
                }
                else
                {
                  doc.ContractorAccount = OperationContractorAccount = tmpAcc1.AppendSpaceIfNotEmpty() + tmpAcc2;
                }

                tmpAcc1 = string.Empty;
                tmpAcc2 = string.Empty;
              }
              else if (tmpAcc1.Length == 8)
              {
                OperationDescription = OperationDescription.AppendIfNotEmpty(" ", OperationContractorAccount.Trim());
                string needControlAcc = tmpAcc1 + tmpAcc2;
                doc.ContractorAccount = OperationContractorAccount = Symfonia.Common.Subjects.BankingInfos.FBankingInfos.CalculateIBANControlDigitsString("PL", needControlAcc) + needControlAcc;
                tmpAcc1 = string.Empty;
                tmpAcc2 = string.Empty;
              }
            }
          }
          else
          {
            //kod banku lub code_swift, ale bez flagi že to kod banku -wywalamy go
            if (ParsableField.IsSwiftBic(tmpAcc1, out matchValue))
            {
              // A subfield 30 that IsSwiftBic accepts moves to the BIC candidate. The account is
              // then built from what is left only if none exists yet.
              tmpBic2 = tmpAcc1;
              tmpAcc1 = String.Empty;
            }

            if (String.IsNullOrEmpty(OperationContractorAccount))
            {
              OperationContractorAccount = tmpAcc1.AppendSpaceIfNotEmpty() + tmpAcc2;
              tmpAcc2 = String.Empty;
            }
          }
        }
      }
      // Removes the account from the title, first in full and then without its first two
      // characters, so both the prefixed and the bare forms disappear. The second search runs on
      // the already shortened title.
      if (!String.IsNullOrEmpty(OperationContractorAccount) && (OperationContractorAccount.Length > 2))
      {
        int offSetOpId = OperationTitle.IndexOf(OperationContractorAccount);
        if (offSetOpId >= 0)
        {
          OperationTitle = OperationTitle.Remove(offSetOpId, OperationContractorAccount.Length);
        }

        offSetOpId = OperationTitle.IndexOf(OperationContractorAccount.SubstringSafe(2, 100));
        if (offSetOpId >= 0)
        {
          OperationTitle = OperationTitle.Remove(offSetOpId, OperationContractorAccount.Length - 2);
        }
      }

      // A leftover subfield 30 that differs from the BIC candidate goes to the title with a '
      // BIC:' label when IsSwiftBic accepts it, and to the description otherwise.
      if (!string.IsNullOrEmpty(tmpAcc1) && !tmpAcc1.Equals(tmpBic2))
      {
        // tmpAcc1 - nie jest IBANem, not(a kod banku stara numeracja)
        if (ParsableField.IsSwiftBic(tmpAcc1, out matchValue))
        {
          OperationTitle = OperationTitle.AppendIfNotEmpty(" BIC:", tmpAcc1);
          tmpAcc1 = string.Empty;
        }
        else
        {
          OperationDescription = OperationDescription.AppendIfNotEmpty(" ", tmpAcc1);
        }
      }
      OperationDescription = OperationDescription.AppendIfNotEmpty(" ", tmpAcc2.Trim());

      // The BIC candidate gets the ' BIC:' label only when the account starts with the matched BIC
      // text. Otherwise it is appended with a space, and a candidate that is not a BIC goes to the
      // description.
      if (ParsableField.IsSwiftBic(tmpBic2, out matchValue))
      {
        if (OperationContractorAccount.StartsWith(matchValue))
        {
          OperationTitle = OperationTitle.AppendIfNotEmpty(" BIC:", tmpBic2);
        }
        else
        {
          OperationTitle = OperationTitle.AppendIfNotEmpty(" ", tmpBic2);
        }
      }
      else
      {
        OperationDescription = OperationDescription.AppendIfNotEmpty(" ", tmpBic2.Trim());
      }

      // An account of just 'PL', which GuessFormat tolerates in subfield 38, is cleared.
      if (OperationContractorAccount == "PL")
      {
        doc.ContractorAccount = OperationContractorAccount = string.Empty;
      }

      OperationTitle = OperationTitle.AppendIfNotEmpty(" ", tmpStr.Trim());

      OperationAdditionalInfo = SmartRemoveMultiLineSeparator(OperationAdditionalInfo, MultiLineSeparatorReplacement).Trim();
      // Additional info is added to what the document already holds rather than replacing it.
      doc.AdditionalInfo = ExtensionMethods.AppendSpaceIfNotEmpty(doc.AdditionalInfo) + OperationAdditionalInfo;

      doc.ContractorName = OperationContractorName = SmartRemoveMultiLineSeparator(ExtensionMethods.RemoveInvalidXmlChars(OperationContractorName), MultiLineSeparatorReplacement).Trim();

      doc.ContractorAddress = OperationContractorAddress = SmartRemoveMultiLineSeparator(ExtensionMethods.RemoveInvalidXmlChars(OperationContractorAddress), MultiLineSeparatorReplacement).Trim();
      doc.Description = OperationDescription = SmartRemoveMultiLineSeparator(ExtensionMethods.RemoveInvalidXmlChars(OperationDescription), MultiLineSeparatorReplacement).Trim();

      var clearOperationTitle = OperationTitle.Replace("\n", string.Empty);
      // For a split-payment title, only raw line feeds are removed and spaces collapsed, so the
      // structured text is not altered by separator replacement or character filtering. Other
      // titles go through both.
      if (ReceiveStatementsFileFormatBase.IsSplitPayment(clearOperationTitle))
      {
        doc.Title = OperationTitle = RemoveRedundantSpace(clearOperationTitle);
      }
      else
      {
        doc.Title = OperationTitle = RemoveRedundantSpace(SmartRemoveMultiLineSeparator(ExtensionMethods.RemoveInvalidXmlChars(OperationTitle), MultiLineSeparatorReplacement).Trim());
      }
    }

    /// <summary>
    /// Named format: separators are removed first, so keys split across lines rejoin, and the text
    /// is split on ';'. The part before the first ';' is stored under the key ':86:'. A piece opens
    /// a new key when ';' plus the piece matches regexNamedSubfieldsFormat; since the piece holds
    /// no other ';', the match must start at its beginning.
    /// </summary>
    protected virtual void Parse_NamedSubfieldsFormat(string str, BankOperationDocument doc)
    {
      if (!string.IsNullOrEmpty(MultiLineSeparator))
      {
        str = str.Replace(MultiLineSeparator, string.Empty);
      }
      string[] tmpSubFieldArray = str.Split(';');
      Dictionary<string, string> mysubFields = new Dictionary<string, string>();
      string otherSubfields = string.Empty;
      string currentSubField = ":86:";
      mysubFields.Add(currentSubField, tmpSubFieldArray[0]);
      for (int i = 1; i < tmpSubFieldArray.Length; i++)
      {
        if (tmpSubFieldArray[i].Trim() != string.Empty)
        {
          if (regexNamedSubfieldsFormat.Match(";" + tmpSubFieldArray[i]).Success)
          {
            //write to dictionary 
            int idx = tmpSubFieldArray[i].IndexOf(':');
            if (idx >= 0)
            {
              // The key is the text before the first colon, trimmed and upper-cased; the value is
              // everything after it, trimmed.
              currentSubField = tmpSubFieldArray[i].SubstringSafe(0, idx).Trim().ToUpper();
              string subFieldValue = tmpSubFieldArray[i].SubstringSafe(idx + 1, 4096).Trim();
              if (!mysubFields.ContainsKey(currentSubField))
              {
                mysubFields.Add(currentSubField, subFieldValue);
              }
              else
              {
                // A repeated key does not overwrite the first one: key and value, glued without a
                // separator, go to the unknown text.
                otherSubfields = otherSubfields.AppendIfNotEmpty("; ", currentSubField + subFieldValue);
              }
            }
            else
            {
              mysubFields[currentSubField] += (";" + tmpSubFieldArray[i]);
            }
          }
          else if (currentSubField == "TITLE" || currentSubField == "TYT." || currentSubField == "OPIS" || currentSubField == "KONTRAHENT" || currentSubField == "FROM" || currentSubField == "OD" || currentSubField == "FOR" || currentSubField == "DLA" || currentSubField == "NAZWA ZOBOW." || currentSubField == "KARTA NR")
          {
            // Pieces without a key continue the current key only for the free-text keys listed,
            // restoring the ';' removed by the split. After any other key they go to the unknown
            // text.
            mysubFields[currentSubField] += (";" + tmpSubFieldArray[i]);
          }
          else
          {
            otherSubfields = otherSubfields.AppendIfNotEmpty(";", tmpSubFieldArray[i]);
          }
        }
      }

      //add unknown fields to comments
      mysubFields.Add(string.Empty, otherSubfields);

      // The unknown text is stored under the empty key before mapping, so
      // MapNamedSubfieldsOnProperties can read it directly.
      MapNamedSubfieldsOnProperties(mysubFields, doc);
    }

    /// <summary>
    /// Maps each key to parser properties and document fields. Values not taken by a property
    /// collect as 'key: value' entries joined by '; ' in five buckets chosen by the switch. Bucket
    /// 3 also takes every unlisted key, and bucket 4 holds the unkeyed text from the empty key.
    /// </summary>
    protected virtual void MapNamedSubfieldsOnProperties(Dictionary<string, string> subFields, BankOperationDocument doc)
    {
      DateTime dt;
      string[] otherInfo = new string[5];
      otherInfo[0] = String.Empty;
      otherInfo[1] = String.Empty;
      otherInfo[2] = String.Empty;
      otherInfo[3] = String.Empty;
      // subFields must contain the empty key, as Parse_NamedSubfieldsFormat always adds it;
      // otherwise the Dictionary indexer throws KeyNotFoundException.
      otherInfo[4] = subFields[string.Empty].Trim();
      foreach (var kvp in subFields)
      {
        string value = kvp.Value.Trim();
        if (value != String.Empty)
        {
          if (MultiLineSeparator != string.Empty)
          {
            value = value.Replace(MultiLineSeparator, string.Empty);
          }
          string key = kvp.Key.ToUpper();
          switch (key)
          {
            case "":
              break;
            case ":86:":
              int gvc;
              // A value starting with three digits gives the code, and the rest, trimmed, gives
              // the code name: '051 ABC' yields 51 and 'ABC'. Other leading text goes to
              // additional information.
              if ((value.Length >= 3) && int.TryParse(value.Substring(0, 3), out gvc))
              {
                doc.OperationCodeGVC = OperationCodeGVC = gvc;
                doc.OperationCodeName = OperationCodeName = value.Substring(3, value.Length - 3).Trim();
              }
              else
              {
                OperationAdditionalInfo = OperationAdditionalInfo.AppendIfNotEmpty("; ", value);
              }
              break;
            case "TITLE":
            case "TYT.":
            case "OPIS":
              // Each title key passes through Parse_Title, which appends to OperationTitle and may
              // consume a split payment once per field.
              Parse_Title(value, doc);
              break;
            case "TO ACC.":
            case "FROM ACC.":
            case "NA RACH.":
            case "Z RACH.":
              // Several account keys are joined with spaces into one account value.
              OperationContractorAccount = ExtensionMethods.AppendSpaceIfNotEmpty(OperationContractorAccount) + value.Trim();
              break;
            case "FOR":
            case "DLA":
              // The meaning of a key depends on direction. FOR and DLA name the contractor only on
              // debits, while FROM, NAZWA PIER. ZLEC. and OD name it only on credits; in the other
              // direction they are filed as other info.
              if (doc.OperationSign == BankOperationType.D)
              {
                OperationContractorName = OperationContractorName.AppendIfNotEmpty(" ", value);
              }
              else
              {
                otherInfo[0] = otherInfo[0].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              }
              break;
            case "FROM":
              if (doc.OperationSign == BankOperationType.C)
              {
                OperationContractorName = OperationContractorName.AppendIfNotEmpty("; ", value);
              }
              else
              {
                otherInfo[1] = otherInfo[1].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              }
              break;
            case "NAZWA PIER. ZLEC.":
              if (doc.OperationSign == BankOperationType.C)
              {
                OperationContractorName = OperationContractorName.AppendIfNotEmpty("; NAZWA PIER. ZLEC.: ", value);
              }
              else
              {
                otherInfo[1] = otherInfo[1].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              }
              break;
            case "OD":
              // An OD value is treated as a period, not a name, when it contains 'DO:' or parses
              // exactly as a date in one of dateTimeFormats, such as the 'dd.MM.yyyy' layout.
              if (value.Contains("DO:") || DateTime.TryParseExact(value.Trim(), dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
              {
                otherInfo[1] = otherInfo[1].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              }
              else if (doc.OperationSign == BankOperationType.C)
              {
                OperationContractorName = OperationContractorName.AppendIfNotEmpty("; ", value);
              }
              else
              {
                otherInfo[1] = otherInfo[1].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              }
              break;

            case "KONTRAHENT":
              OperationContractorName = OperationContractorName.AppendIfNotEmpty("; ", value);
              break;
            case "REF. KLIENTA":
              OperationClientInfo = ExtractAndRemoveClientReferenceIfNeeded(value, doc);
              break;
            case "NIP":
            case "OD RACHUNKU NR":
            case "KWOTA":
            case "WALUTA":
            case "KURS":
            case "OPROC.":
            case "KARTA NR":
            case "DATA NOSTRO":
              otherInfo[0] = otherInfo[0].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              break;

            case "RODZAJ SKŁADKI":
            case "DEKLARACJA":
            case "SYMBOL FORM.":
            case "ZA OKRES OD":
            case "DATA STEMPLA":
            case "DO":
            case "SPŁ. KAPITAŁU":
            case "WYP. ODSETEK":
            case "PROW.ZAGR.":
              otherInfo[1] = otherInfo[1].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              break;

            case "NAZWA ZOBOW.":
            case "BIC BANKU ZLEC.":
            case "BIC BANKU BENE.":
            case "ID UZUP.":
            case "ID ZOBOW.":
            case "NR DEC/UM/TW.":
              otherInfo[2] = otherInfo[2].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              break;
            case "TNR":
              // TNR feeds both the document's TransactionReference and the additional information.
              doc.TransactionReference = OperationTNR = value;
              OperationAdditionalInfo = OperationAdditionalInfo.AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              break;
            case "REF. MT103":
            case "REF. PRZEL.":
            case "REF. ZLEC.":
            case "NR SEKW. OPERACJI":
            case "NR SEKW.OPERACJI":
            case "TYP OPERACJI":
            // The default label shares this bucket, so any key not listed above lands here as
            // well.
            default:
              otherInfo[3] = otherInfo[3].AppendIfNotEmpty("; ", String.Format("{0}: {1}", kvp.Key, value));
              break;
          }
        }
      }

      // Buckets are appended in order 0 to 4 to the title while title plus bucket stays under 490
      // characters; a bucket that does not fit goes to the description. With a 480-character
      // title, a 20-character bucket goes to the description, but a later 5-character one still
      // fits the title.
      foreach (string info in otherInfo)
      {
        if (OperationTitle.Length + info.Length < 490)
        {
          OperationTitle = OperationTitle.AppendIfNotEmpty("; ", info);
        }
        else
        {
          OperationDescription = OperationDescription.AppendIfNotEmpty("; ", info);
        }
      }

      // Invalid XML characters are stripped from the text fields before they are copied to the
      // document. Additional info is appended after '; ' to what the document already holds.
      doc.Title = OperationTitle = ExtensionMethods.RemoveInvalidXmlChars(OperationTitle);
      doc.Description = OperationDescription = ExtensionMethods.RemoveInvalidXmlChars(OperationDescription);
      doc.ContractorName = OperationContractorName = ExtensionMethods.RemoveInvalidXmlChars(OperationContractorName);
      doc.ContractorAddress = OperationContractorAddress = ExtensionMethods.RemoveInvalidXmlChars(OperationContractorAddress);
      doc.ContractorAccount = OperationContractorAccount;
      doc.ClientInfo = OperationClientInfo;
      if (!String.IsNullOrEmpty(OperationAdditionalInfo))
      {
        doc.AdditionalInfo = ExtensionMethods.AppendIfNotEmpty(doc.AdditionalInfo, "; ", OperationAdditionalInfo);
      }
    }

    /// <summary>
    /// Strips a contractor account that appears at the start of the name. A number beginning with a
    /// digit is searched as is; otherwise its first two characters are dropped before the search.
    /// When found at offset 0 to 2 of the name, the prefix and the account are cut and leading
    /// spaces trimmed.
    /// </summary>
    protected void RemoveRedundantContractorAccount(BankOperationDocument doc)
    {
      if (!String.IsNullOrEmpty(OperationContractorAccount) && !String.IsNullOrEmpty(OperationContractorName))
      {
        string removeAcc;
        if (char.IsDigit(OperationContractorAccount[0]))
        {
          removeAcc = OperationContractorAccount;
        }
        else
        {
          removeAcc = OperationContractorAccount.SubstringSafe(2, 1000);
        }
        int idx = OperationContractorName.IndexOf(removeAcc);
        if ((idx >= 0) && (idx < 3))
        {
          doc.ContractorName = OperationContractorName = OperationContractorName.SubstringSafe(idx + removeAcc.Length, 1000).TrimStart();
        }
      }
    }

    /// <summary>
    /// Acts only when NoREF is false and the document has no usable client reference: empty,
    /// 'NONREF', or text the pattern does not match. A found reference replaces the old one, and an
    /// old value other than 'NONREF' is moved into additional information on both the parser and
    /// the document. The return value is the input without the first match, or the input unchanged.
    /// </summary>
    public string ExtractAndRemoveClientReferenceIfNeeded(string str, BankOperationDocument doc)
    {
      string strWithoutClientReference;
      if (!this.NoREF && (String.IsNullOrEmpty(doc.ClientReference) || (doc.ClientReference.Equals("NONREF")) || !regexClientReference.IsMatch(doc.ClientReference)))
      {
        var clientReference = this.ExtractClientReference(str, out strWithoutClientReference);
        if (!string.IsNullOrEmpty(clientReference))
        {
          if (!String.IsNullOrEmpty(doc.ClientReference) && !doc.ClientReference.Equals("NONREF"))
          {
            doc.AdditionalInfo = OperationAdditionalInfo = ExtensionMethods.AppendSpaceIfNotEmpty(OperationAdditionalInfo) + doc.ClientReference;
          }
          doc.ClientReference = OperationClientReference = clientReference;
        }
      }
      else
      {
        strWithoutClientReference = str;
      }
      return strWithoutClientReference;
    }

    /// <summary>
    /// Only the first match is removed. The returned reference has its whitespace removed, while
    /// the remaining text keeps the spaces around the cut.
    /// </summary>
    public string ExtractClientReference(string str, out string strWithoutClientReference)
    {
      var match = this.regexClientReference.Match(str);
      if (match.Success)
      {
        strWithoutClientReference = str.Remove(match.Index, match.Length);
        return (match.Value.RemoveWhitespace());
      }
      else
      {
        strWithoutClientReference = str;
        return (string.Empty);
      }
    }

    /// <summary>
    /// Null or empty input is returned as is. After the inner pass, the separators it kept at the
    /// very start or end are removed, so the result contains no separator.
    /// </summary>
    public string SmartRemoveMultiLineSeparator(string str, string multiLineSeparatorReplacement, int? lineLen = null)
    {
      if (string.IsNullOrEmpty(str))
      {
        return (str);
      }
      return (SmartRemoveMultiLineSeparatorInside(str, multiLineSeparatorReplacement, lineLen)).Replace(MultiLineSeparator, string.Empty);
    }

    /// <summary>
    /// Rewrites each separator by looking at the three characters around it, which assumes a
    /// one-character separator. It puts a space for the ToSpace case and nothing for the ToNope
    /// case. Otherwise it puts the replacement text, unless the line just ended is a whole multiple
    /// of the line length. Without lineLen both 27 and 35 count: a 35-character line is glued to
    /// the next, a 20-character one gets the replacement, and an empty line between two separators
    /// gets nothing.
    /// </summary>
    public string SmartRemoveMultiLineSeparatorInside(string str, string multiLineSeparatorReplacement, int? lineLen = null)
    {
      StringBuilder sb = new StringBuilder(str.Length);
      int srtInicio = 0;
      int multilineSeparatorIdx = str.IndexOf(MultiLineSeparator);
      while (multilineSeparatorIdx != (-1))
      {
        sb.Append(str, srtInicio, multilineSeparatorIdx - srtInicio);
        //-------------------------------------------------
        if ((multilineSeparatorIdx > 0) && (multilineSeparatorIdx < (str.Length - 1)))
        {
          string tmpString = str.Substring(multilineSeparatorIdx - 1, 3);
          if (regexMultiLineSeparatorToSpace.Match(tmpString).Success)
          {
            sb.Append(" ");
          }
          else if (!regexMultiLineSeparatorToNope.Match(tmpString).Success)
          {
            if (multiLineSeparatorReplacement != String.Empty)
            {
              if (!lineLen.HasValue)
              {
                if ((((multilineSeparatorIdx - srtInicio) % 27) != 0) && (((multilineSeparatorIdx - srtInicio) % 35) != 0))
                {
                  sb.Append(multiLineSeparatorReplacement);
                }
              }
              else
              {
                if (((multilineSeparatorIdx - srtInicio) % lineLen) != 0)
                {
                  sb.Append(multiLineSeparatorReplacement);
                }
              }
            }
          }
        }
        else
        {
          // Separators at the very start or end are kept here and removed afterwards by
          // SmartRemoveMultiLineSeparator.
          sb.Append(MultiLineSeparator);
        }
        srtInicio = multilineSeparatorIdx + 1;
        multilineSeparatorIdx = str.IndexOf(MultiLineSeparator, srtInicio);
      }
      sb.Append(str, srtInicio, str.Length - srtInicio);
      str = sb.ToString();
      return (str);
    }

    /// <summary>
    /// Joins two parts with MultiLineSeparator, returning the other part when one is null or empty.
    /// No separator is added when the first part already ends with one, so later separator handling
    /// sees exactly one break.
    /// </summary>
    protected string ConcatenateFields(string str1, string str2)
    {
      if (String.IsNullOrEmpty(str1))
      {
        return (str2);
      }
      if (String.IsNullOrEmpty(str2))
      {
        return (str1);
      }
      if (str1.LastIndexOf(MultiLineSeparator) == (str1.Length - MultiLineSeparator.Length))
      {
        return (str1 + str2);
      }
      return (str1 + MultiLineSeparator + str2);
    }
  }
}
