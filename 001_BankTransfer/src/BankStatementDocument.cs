/*
 * Models a bank statement whose header, footer, currency and bank-account id are stored as
 * attributes of the underlying document under the BankStatement classification, each keyed by a
 * dimension Guid. Operations and VAT operation pairs are kept in in-memory lists instead.
 * StatementHeader and StatementFooter are views created in the constructors, and each
 * StatementBalance maps one balance onto four dimensions: amount, date, sign and currency. ReadXml
 * validates the input against three resource schemas and routes the root's children by name into
 * these views. WriteXml emits the same elements in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using PrilaDex.Documents;
using Symfonia.Common.Defs;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace PrilaDex.BankTransfer.Service
{
  public class BankStatementDocument : BankDocument, IBankDocument, IXmlSerializable
  {
    #region Nested types

    /// <summary>Saldo wyciągu: kwota, data, znak (C/D) i waluta, zapisane w wymiarach klasyfikacji wyciągu.</summary>
    public class StatementBalance
    {
      /// <summary>
      /// The owning statement; every read and write of a balance goes through its attribute
      /// methods.
      /// </summary>
      private readonly BankStatementDocument document;
      /// <summary>
      /// The four dimension Guids that hold this balance's amount, date, sign and currency.
      /// </summary>
      private readonly Guid balanceDim, dateDim, signDim, currencyDim;

      /// <summary>
      /// Internal so that only the header and footer create balances, each with its own set of four
      /// dimensions.
      /// </summary>
      internal StatementBalance(BankStatementDocument document, Guid balanceDim, Guid dateDim, Guid signDim, Guid currencyDim)
      {
        this.document = document;
        this.balanceDim = balanceDim;
        this.dateDim = dateDim;
        this.signDim = signDim;
        this.currencyDim = currencyDim;
      }

      public decimal Balance
      {
        // A missing attribute reads as 0. A stored value that is not a boxed decimal makes the
        // unboxing cast throw InvalidCastException.
        get { var value = document.GetAttribute(balanceDim); return value == null ? 0 : (decimal)value; }
        set { document.SetAttribute(balanceDim, value); }
      }

      public DateTime Date
      {
        // A missing date reads as SCTDateTime.MinValue rather than null.
        get { var value = document.GetAttribute(dateDim); return value == null ? SCTDateTime.MinValue : (DateTime)value; }
        set { document.SetAttribute(dateDim, value); }
      }

      public string BalanceSignType
      {
        // The "as" cast yields null both when the attribute is missing and when it holds a
        // non-string.
        get { return document.GetAttribute(signDim) as string; }
        set { document.SetAttribute(signDim, value); }
      }

      public string CurrencyType
      {
        get { return document.GetAttribute(currencyDim) as string; }
        // The dimension is written first, then the statement-level Currency rule runs. With the
        // statement in "PLN", setting "EUR" here stores "EUR" in this dimension and then throws
        // BankOperationException. Null or empty values are stored but leave Currency unchanged.
        set { document.SetAttribute(currencyDim, value); document.Currency = value; }
      }
    }

    /// <summary>
    /// Header view over the statement's attributes; it keeps no values of its own.
    /// </summary>
    public class StatementHeader
    {
      private readonly BankStatementDocument document;

      internal StatementHeader(BankStatementDocument document)
      {
        this.document = document;
        // OpenBalance uses the four OpenBalance* dimensions.
        OpenBalance = new StatementBalance(document, BankDocumentsHierarchy.Dimensions.OpenBalance.Guid, BankDocumentsHierarchy.Dimensions.OpenBalanceDate.Guid,
          BankDocumentsHierarchy.Dimensions.OpenBalanceSign.Guid, BankDocumentsHierarchy.Dimensions.OpenBalanceCurrencyType.Guid);
      }

      public string AccountNumber
      {
        get { return document.GetAttribute(BankDocumentsHierarchy.Dimensions.StatementAccountNumber.Guid) as string; }
        set { document.SetAttribute(BankDocumentsHierarchy.Dimensions.StatementAccountNumber.Guid, value); }
      }

      public string StatementNumber
      {
        get { return document.GetAttribute(BankDocumentsHierarchy.Dimensions.StatementNumber.Guid) as string; }
        set { document.SetAttribute(BankDocumentsHierarchy.Dimensions.StatementNumber.Guid, value); }
      }

      public string ReferenceNumber
      {
        // The reference number uses a dimension from DocumentsHierarchy but is still stored under
        // the BankStatement classification through SetAttribute.
        get { return document.GetAttribute(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.ReferenceNumber.Guid) as string; }
        set { document.SetAttribute(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.ReferenceNumber.Guid, value); }
      }

      public StatementBalance OpenBalance { get; private set; }
    }

    public class StatementFooter
    {
      private readonly BankStatementDocument document;

      internal StatementFooter(BankStatementDocument document)
      {
        this.document = document;
        // CloseBalance and ActualBalance each get their own four dimensions, so they never
        // overwrite each other.
        CloseBalance = new StatementBalance(document, BankDocumentsHierarchy.Dimensions.CloseBalance.Guid, BankDocumentsHierarchy.Dimensions.CloseBalanceDate.Guid,
          BankDocumentsHierarchy.Dimensions.CloseBalanceSign.Guid, BankDocumentsHierarchy.Dimensions.CloseBalanceCurrencyType.Guid);
        ActualBalance = new StatementBalance(document, BankDocumentsHierarchy.Dimensions.ActualBalance.Guid, BankDocumentsHierarchy.Dimensions.ActualBalanceDate.Guid,
          BankDocumentsHierarchy.Dimensions.ActualBalanceSign.Guid, BankDocumentsHierarchy.Dimensions.ActualBalanceCurrencyType.Guid);
      }

      public StatementBalance CloseBalance { get; private set; }
      public StatementBalance ActualBalance { get; private set; }

      /// <summary>
      /// Stored as a string attribute; a missing value reads as null.
      /// </summary>
      public string BankAddnotation
      {
        get { return document.GetAttribute(BankDocumentsHierarchy.Dimensions.BankAddnotation.Guid) as string; }
        set { document.SetAttribute(BankDocumentsHierarchy.Dimensions.BankAddnotation.Guid, value); }
      }
    }

    #endregion

    /// <summary>
    /// Operations are not stored as document attributes, so this list is the only place they are
    /// kept.
    /// </summary>
    private List<BankOperationDocument> bankOperations = new List<BankOperationDocument>();
    /// <summary>
    /// Readonly reference: the list can grow, but it is never replaced.
    /// </summary>
    private readonly List<Tuple<BankOperationDocument, BankOperationDocument>> unlinkedVatOperPairs = new List<Tuple<BankOperationDocument, BankOperationDocument>>();

    #region Constructors

    public BankStatementDocument() : base()
    {
      TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.Statement.Guid);
      // Header and Footer keep only a reference to this statement and read attributes on demand,
      // so creating them here after base construction is enough.
      Header = new StatementHeader(this);
      Footer = new StatementFooter(this);
    }

    public BankStatementDocument(IDocument document) : base(document)
    {
      TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.Statement.Guid);
      Header = new StatementHeader(this);
      Footer = new StatementFooter(this);
    }

    #endregion

    #region Public properties

    public StatementHeader Header { get; private set; }

    public StatementFooter Footer { get; private set; }

    public Guid Guid
    {
      get { return Id.GuidId; }
      set { Id.GuidId = value; }
    }

    public string Currency
    {
      // Returns null when no currency has been stored or the attribute is not a string.
      get { return GetAttribute(BankDocumentsHierarchy.Dimensions.Currency.Guid) as string; }
      set
      {
        // Same rule as the balance currencies: null or empty is ignored, the first value is
        // stored, an equal value does nothing, and a different one throws with both values in the
        // message.
        if (!string.IsNullOrEmpty(value))
        {
          string currency = Currency;
          if (string.IsNullOrEmpty(currency))
            SetAttribute(BankDocumentsHierarchy.Dimensions.Currency.Guid, value);
          else if (!currency.Equals(value))
            throw new BankOperationException("Dane waluty na wyciagu są niespójne. {0} różne od {1}. ", currency, value);
        }
      }
    }

    public IIdentifier BankAccountElementId
    {
      // The "as" cast returns null when the attribute is missing or of another type.
      get { return GetAttribute(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid) as IIdentifier; }
      set { SetAttribute(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, value); }
    }

    public ICollection<BankOperationDocument> BankOperations
    {
      get { return bankOperations; }
      set
      {
        // A null value leaves the current list in place. Otherwise the items are copied into a new
        // list, and pairs already added still refer to the old operations.
        if (value != null)
          bankOperations = new List<BankOperationDocument>(value);
      }
    }

    /// <summary>
    /// No null or duplicate check. Operations must be added here before AddVatOperationPair can
    /// accept them.
    /// </summary>
    public void AddOperation(BankOperationDocument operation)
    {
      bankOperations.Add(operation);
    }

    /// <summary>
    /// Represents a collection of operation pairs that are rely on each other,
    /// e.g. operation with VAT and an operation for VAT payment settlement 
    /// </summary>
    public IEnumerable<Tuple<BankOperationDocument, BankOperationDocument>> VatOperationPairs
    {
      // Returns an array copy, so the internal list cannot be changed through this property.
      get { return unlinkedVatOperPairs.ToArray(); }
    }

    /// <summary>
    /// Adds a pair of operations that rely on each other,
    /// e.g. operation with VAT and an operation for VAT payment settlement 
    /// </summary>
    public void AddVatOperationPair(Tuple<BankOperationDocument, BankOperationDocument> pair)
    {
      // A null pair is ignored and a pair with a null member throws. Both members must already be
      // in BankOperations when compared with ==. Duplicate pairs are not rejected.
      if (pair == null)
        return;
      if (pair.Item1 == null || pair.Item2 == null)
        throw new BankOperationException("Próba dodania niekompletnej pary operacji.");
      if (!bankOperations.Any(op => op == pair.Item1))
        throw new BankOperationException("Próba dodania pary operacji, której element nadrzędny nie jest w kolekcji operacji wyciągu.");
      if (!bankOperations.Any(op => op == pair.Item2))
        throw new BankOperationException("Próba dodania pary operacji, której element podrzędny nie jest w kolekcji operacji wyciągu.");
      unlinkedVatOperPairs.Add(pair);
    }

    #endregion

    private object GetAttribute(Guid dimension)
    {
      // Every attribute of this class is read under the BankStatement classification, whatever
      // hierarchy its dimension comes from.
      return GetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankStatement.Guid);
    }

    private void SetAttribute(Guid dimension, object value)
    {
      // Writes go under the same classification as reads, so a value set here is returned by
      // GetAttribute.
      SetClassifiableDocumentAttributeValue(dimension, BankDocumentsHierarchy.Clasifications.BankStatement.Guid, value);
    }

    #region IXmlSerializable Members

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      XmlDocument xmlDoc = new XmlDocument();
      XmlReaderSettings xmlrSettings = new XmlReaderSettings();
      // With no ValidationEventHandler, any schema violation throws during Load.
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankCommonTypes))));
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankStatementTypes))));
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankStatement))));
      xmlrSettings.ValidationType = ValidationType.Schema;
      using (XmlReader vreader = XmlReader.Create(reader, xmlrSettings))
      {
        xmlDoc.Load(vreader);
      }
      // Children are handled in document order, so the currency rule can fail on order. If
      // OpenBalance's Currency is "PLN" and the Currency element that follows is "EUR", setting
      // Currency throws.
      XmlElement statement = xmlDoc.DocumentElement;
      foreach (XmlNode node in statement.ChildNodes)
      {
        // InnerText is taken for every child, but only the plain-text cases use it. The balance
        // cases read their own children.
        string text = node.InnerText;
        switch (node.Name)
        {
          // new Guid throws FormatException on malformed text.
          case "Guid": Guid = new Guid(text); break;
          case "AccountNumber": Header.AccountNumber = text; break;
          case "StatementNumber": Header.StatementNumber = text; break;
          case "ReferenceNumber": Header.ReferenceNumber = text; break;
          case "Currency": Currency = text; break;
          case "OpenBalance": ReadBalance(node, Header.OpenBalance); break;
          case "CloseBalance": ReadBalance(node, Footer.CloseBalance); break;
          case "ActualBalance": ReadBalance(node, Footer.ActualBalance); break;
          case "BankAddnotation": Footer.BankAddnotation = text; break;
          case "BankOperations":
            // Every child of BankOperations becomes an operation, without a name check. Operations
            // are appended to any already in the list.
            foreach (XmlNode operationNode in node.ChildNodes)
            {
              BankOperationDocument operation = new BankOperationDocument();
              operation.ReadNodeWithChilds(operationNode);
              bankOperations.Add(operation);
            }
            break;
        }
      }
    }

    /// <summary>
    /// A balance child that is missing leaves that attribute unchanged. Matching is by exact,
    /// case-sensitive name.
    /// </summary>
    private static void ReadBalance(XmlNode node, StatementBalance balance)
    {
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.Name.Equals("Date"))
          balance.Date = DateTime.ParseExact(child.InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (child.Name.Equals("Balance"))
          balance.Balance = decimal.Parse(child.InnerText, CultureInfo.InvariantCulture);
        if (child.Name.Equals("Sign"))
          balance.BalanceSignType = child.InnerText;
        // This goes through CurrencyType, so a balance currency that differs from the statement
        // currency throws here.
        if (child.Name.Equals("Currency"))
          balance.CurrencyType = child.InnerText;
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      // The root element is created without a namespace and written in the same order ReadXml's
      // cases list.
      XmlDocument xmlDoc = new XmlDocument();
      XmlElement statement = xmlDoc.CreateElement("BankStatement");
      xmlDoc.AppendChild(statement);

      // Guid.ToString() uses the hyphenated "D" form, which new Guid in ReadXml parses back.
      AppendText(statement, "Guid", Guid.ToString());
      AppendText(statement, "AccountNumber", Header.AccountNumber);
      AppendText(statement, "StatementNumber", Header.StatementNumber);
      AppendText(statement, "ReferenceNumber", Header.ReferenceNumber);
      AppendText(statement, "Currency", Currency);
      // Balances are always written. Unset ones come out as Balance "0" and SCTDateTime.MinValue
      // formatted as yyyy-MM-dd.
      AppendBalance(statement, "OpenBalance", Header.OpenBalance);
      AppendBalance(statement, "CloseBalance", Footer.CloseBalance);
      AppendBalance(statement, "ActualBalance", Footer.ActualBalance);
      AppendText(statement, "BankAddnotation", Footer.BankAddnotation);

      // The container is written even when there are no operations.
      XmlNode operations = statement.AppendChild(xmlDoc.CreateElement("BankOperations"));
      foreach (BankOperationDocument operation in BankOperations)
        operations.AppendChild(operation.GetNodeWithChilds(xmlDoc));

      xmlDoc.WriteContentTo(writer);
    }

    private static void AppendText(XmlNode parent, string name, string text)
    {
      // A null value is written as an empty element, so every named element is present in the
      // output.
      parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = text ?? string.Empty;
    }

    /// <summary>
    /// Mirrors ReadBalance: Date as yyyy-MM-dd, with any time part dropped, and the amount in
    /// invariant culture, so 1234.5m becomes "1234.5".
    /// </summary>
    private static void AppendBalance(XmlNode parent, string name, StatementBalance balance)
    {
      XmlNode node = parent.AppendChild(parent.OwnerDocument.CreateElement(name));
      AppendText(node, "Date", balance.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
      AppendText(node, "Balance", balance.Balance.ToString(CultureInfo.InvariantCulture));
      AppendText(node, "Sign", balance.BalanceSignType);
      AppendText(node, "Currency", balance.CurrencyType);
    }

    #endregion
  }

  /// <summary>
  /// Raised for a statement whose number already exists for the account. The message is built from
  /// the statement's header, and null number or account values format as empty text.
  /// </summary>
  [Serializable]
  public class StatementDuplicatedException : SCTException
  {
    public StatementDuplicatedException(BankStatementDocument statement) : base(string.Format("Wyciąg o numerze '{0}' dla rachunku '{1}' już istnieje ", statement.Header.StatementNumber, statement.Header.AccountNumber))
    { }

    /// <summary>
    /// The serialization constructor lets the exception be rebuilt by formatter-based serialization
    /// together with the [Serializable] attribute.
    /// </summary>
    public StatementDuplicatedException(SerializationInfo information, StreamingContext context) : base(information, context)
    {}
  }
}
