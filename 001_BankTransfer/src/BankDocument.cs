/*
 * Base type for bank documents, carrying a CResult named "BankDocument", plus a provider whose two
 * CreateDocument overloads return a new BankDocument, either empty or built over an existing
 * IDocument.
 */
using System.Xml.Schema;

using PrilaDex.Documents;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
  public class BankDocument : DocumentOnDemand
  {
    public CResult Result { get; private set; } = new CResult("BankDocument");

    public BankDocument() : base()
    { }

    public BankDocument(IDocument document) : base(document)
    { }
  }

  public class BankDocumentProvider : DocumentProvider
  {
    public BankDocumentProvider() : base()
    {
      CanCreateDocument = true;
      WithChildren = true;
    }

    public override IDocument CreateDocument()
    {
      return new BankDocument();
    }

    public override IDocument CreateDocument(IDocument document)
    {
      return new BankDocument(document);
    }
  }
}
