/*
 * Turns incoming XML into bank statement documents for the document framework. The parameterless
 * constructor enables document creation and child handling. The XmlReader overload reads the XML
 * into a new BankStatementDocument, writes it back out with that document's WriteXml, and attaches
 * the result as an XML data attachment named "StatementXML".
 */
using System.Text;
using PrilaDex.Documents;
using System.Xml;
using System.IO;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
    public class BankStatementDocumentProvider : PrilaDex.Documents.DocumentProvider
    {
        public BankStatementDocumentProvider():base()
        {
            this.CanCreateDocument = true;
            this.WithChildren = true;
        }
        public override PrilaDex.Documents.IDocument CreateDocument(PrilaDex.Documents.IDocument document)
        {
            return new BankStatementDocument(document);
        }
        public override PrilaDex.Documents.IDocument CreateDocument()
        {
            return new BankStatementDocument();
        }
        public override PrilaDex.Documents.IDocument CreateDocument(XmlReader documentData)
        {
            BankStatementDocument d = new BankStatementDocument();
            d.ReadXml(documentData);
            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
            {
                d.WriteXml(w);
                // The flush must come before sb.ToString(), because XmlWriter can buffer output
                // and the attachment would otherwise get incomplete XML.
                w.Flush();
                using (MemoryStream ms = new MemoryStream(Tools.XmlEncodingUtilities.ConvertToBytes(sb.ToString())))
                {
                    d.AddAttachment(new Attachment(AttachmentType.Data, "StatementXML", AttachmentContentType.XmlDocument, ms, "Reprezentacja w XML"));
                }
            }
            return d;
        }
    }
}
