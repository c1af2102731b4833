/*
 * Holds an intraday bank statement made of an account number, a currency, a generation time, a
 * list of operation documents, and pairs of those operations tied together by VAT. ReadXml
 * validates the input against three schemas held as resource strings, then fills the fields from
 * the BankStatement element's Guid, AccountNumber, GenerationDate and BankOperations children.
 * WriteXml builds the same elements in memory and writes them out. Each operation is read and
 * rendered by BankOperationDocument's ReadNodeWithChilds and GetNodeWithChilds.
 * AddVatOperationPair accepts only operations already in the list, so operations must be added
 * first.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq;
using System.Collections.Generic;
using Symfonia.Common.Defs;

using PrilaDex.Documents;
using Symfonia.Common.Dictionaries.Defs;

namespace PrilaDex.BankTransfer.Service
{
  public class BankIntraDayDocument : BankDocument, IDisposable, IXmlSerializable
  {
    #region Privates
        
    /// <summary>
    /// Written only through the Currency setter, which keeps the first non-empty value and rejects
    /// any later value that differs.
    /// </summary>
    private string currency;
    private string accountNumber;
    private DateTime generationTime;
    /// <summary>
    /// Replaced by a copy in the BankOperations setter and set to null by Dispose(true), after
    /// which the members that read it cannot be used.
    /// </summary>
    List<BankOperationDocument> bankOperations;
    /// <summary>
    /// Grows only through AddVatOperationPair; callers read it through VatOperationPairs as an
    /// array.
    /// </summary>
    private List<Tuple<BankOperationDocument, BankOperationDocument>> unlinkedVatOperPairs;
    
    #endregion

    #region Constructors

    /// <summary>
    /// Both constructors give the same statement type id and start with empty operation and pair
    /// lists.
    /// </summary>
    public BankIntraDayDocument() : base()
    {
      TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.Statement.Guid);
      bankOperations = new List<BankOperationDocument>();
      unlinkedVatOperPairs = new List<Tuple<BankOperationDocument, BankOperationDocument>>();
    }

    public BankIntraDayDocument(IDocument document) : base(document)
    {
      TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.Statement.Guid);
      bankOperations = new List<BankOperationDocument>();
      unlinkedVatOperPairs = new List<Tuple<BankOperationDocument, BankOperationDocument>>();
    }
    #endregion

    #region Public properties

    public Guid Guid
    {
      // Reads and writes the identifier of the underlying document, so this value is the
      // document's id.
      get { return Id.GuidId; }
      set { Id.GuidId = value; }
    }

    public string AccountNumber
    {
      get { return accountNumber; }
      set { accountNumber = value; }
    }

    public string Currency
    {
      get { return currency; }
      set
      {
        // Null or empty input is ignored. Given "PLN" first, "PLN" again does nothing and "EUR"
        // throws BankOperationException. The comparison is ordinal, so "pln" also throws.
        if (!string.IsNullOrEmpty(value))
        {
          if (string.IsNullOrEmpty(currency))
            currency = value;
          else if (!currency.Equals(value))
            throw new BankOperationException("Dane waluty na wyciagu są niespójne. {0} różne od {1}. ", currency, value);
        }
      }
    }
    public DateTime GenerationDate
    {
      get { return generationTime; }
      set { generationTime = value; }
    }

    public ICollection<BankOperationDocument> BankOperations
    {
      // Returns the live list, so items added through it are seen by the membership checks in
      // AddVatOperationPair.
      get { return bankOperations; }
      set
      {
        // A null value keeps the current list. Any other value is copied, so later changes to the
        // caller's collection have no effect here.
        if (value != null)
          bankOperations = new List<BankOperationDocument>(value);
      }
    }

    /// <summary>
    /// Represents a collection of operation pairs that are rely on each other,
    /// e.g. operation with VAT and an operation for VAT payment settlement 
    /// </summary>
    public IEnumerable<Tuple<BankOperationDocument, BankOperationDocument>> VatOperationPairs
    {
      // The copy lets callers enumerate while more pairs are added.
      get { return unlinkedVatOperPairs.ToArray(); }
    }

    /// <summary>
    /// Adds a pair of operations that rely on each other,
    /// e.g. operation with VAT and an operation for VAT payment settlement 
    /// </summary>
    public void AddVatOperationPair(Tuple<BankOperationDocument, BankOperationDocument> pair)
    {
      // A null pair is silently skipped, but a pair with a null member throws. Membership is
      // tested with ==. The same pair may be added more than once.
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

    #region Operations

    public void ReadOperationsNodesWithChilds(XmlNode nodeToRead)
    {
      // Only direct children named exactly "BankOperation" are read. They are appended to the
      // existing operations, so calling this twice duplicates them.
      foreach (XmlNode node in nodeToRead.ChildNodes)
      {
        if (node.Name.Equals("BankOperation"))
        {
          BankOperationDocument operationDocument = new BankOperationDocument();
          operationDocument.ReadNodeWithChilds(node);
          bankOperations.Add(operationDocument);
        }
      }
    }

    public XmlNode GetOperationNodeWithChilds(XmlDocument xmlDoc)
    {
      return GetOperationsNodesWithChilds(xmlDoc, "BankOperations");
    }

    /// <summary>
    /// Creates an element with no namespace and appends one child per operation in list order. An
    /// empty list gives an empty element.
    /// </summary>
    public XmlNode GetOperationsNodesWithChilds(XmlDocument xmlDoc, string nodeName)
    {
      XmlNode childxmlNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, "");
      foreach (BankOperationDocument operation in BankOperations)
      {
        childxmlNode.AppendChild(operation.GetNodeWithChilds(xmlDoc));
      }

      return childxmlNode;
    }

    #endregion

    #region Dispose pattern

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer path passes false, so it only marks the object disposed.
    /// </summary>
    ~BankIntraDayDocument()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (bankOperations != null)
          {
            bankOperations.Clear();
            bankOperations = null;
          }
        }
      }
      // Set on every call, so a second Dispose finds nothing to do.
      disposed = true;
    }

    private bool disposed = false;

    #endregion

    #region IXmlSerializable Members

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // No ValidationEventHandler is attached, so a schema error throws while Load reads the
      // input.
      XmlDocument xmlDoc = new XmlDocument();
      XmlReaderSettings xmlrSettings = new XmlReaderSettings();
      // A null namespace argument makes each schema register under its own targetNamespace.
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankCommonTypes))));
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankStatementTypes))));
      xmlrSettings.Schemas.Add(null, XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(Resource.XMLBankIntraDay))));
      xmlrSettings.ValidationType = ValidationType.Schema;
      // The validating reader wraps the caller's reader and is disposed once the document is
      // loaded.
      using (XmlReader vreader = XmlReader.Create(reader, xmlrSettings))
      {
        xmlDoc.Load(vreader);
      }
      // Top-level nodes are scanned, so only a root element named BankStatement is read.
      foreach (XmlNode node in xmlDoc.ChildNodes)
      {
        if (node.Name.Equals("BankStatement"))
        {
          foreach (XmlNode childNode in node.ChildNodes)
          {
            if (childNode.Name.Equals("Guid"))
              Guid = new Guid(childNode.InnerText);
            if (childNode.Name.Equals("AccountNumber"))
              AccountNumber = childNode.InnerText;
            if (childNode.Name.Equals("GenerationDate"))
              GenerationDate = DateTime.Parse(childNode.InnerText);
            // Operations are appended to whatever the list already holds.
            if (childNode.Name.Equals("BankOperations"))
              ReadOperationsNodesWithChilds(childNode);
          }
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      XmlDocument xmlDoc = new XmlDocument();
      // The root is created from text, and its children are then added without a namespace.
      xmlDoc.LoadXml(string.Format("<{0}></{0}>", "BankStatement"));
      XmlElement statementElement = xmlDoc.DocumentElement;

      XmlNode childNode = xmlDoc.CreateNode(XmlNodeType.Element, "Guid", "");
      childNode.InnerText = this.Guid.ToString();
      statementElement.AppendChild(childNode);

      childNode = xmlDoc.CreateNode(XmlNodeType.Element, "AccountNumber", "");
      childNode.InnerText = this.AccountNumber;
      statementElement.AppendChild(childNode);

      childNode = xmlDoc.CreateNode(XmlNodeType.Element, "GenerationDate", "");
      // Utc mode converts a local time to UTC before formatting.
      childNode.InnerText = XmlConvert.ToString(this.GenerationDate, XmlDateTimeSerializationMode.Utc);
      statementElement.AppendChild(childNode);

      statementElement.AppendChild(GetOperationsNodesWithChilds(xmlDoc, "BankOperations"));

      // WriteContentTo writes the BankStatement element itself, not only its children.
      xmlDoc.WriteContentTo(writer);
    }
    #endregion
  }
}
