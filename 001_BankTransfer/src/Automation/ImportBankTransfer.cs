/*
 * Carries one bank-transfer import item: an identifier satisfying IIdentifiable, the transfer as
 * an XmlDocument, a BankTransferDocumentProvider and a log text, all plain settable properties.
 */
using System.Xml;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Automation
{
    public class ImportBankTransferData : IIdentifiable
    {
        private IIdentifier id;
        private XmlDocument transferXml;
        private BankTransferDocumentProvider provider;
        private string logText;

        public IIdentifier Id { get { return id; } set { id = value; } }
        public XmlDocument TransferXml { get { return transferXml; } set { transferXml = value; } }
        public BankTransferDocumentProvider Provider { get { return provider; } set { provider = value; } }
        public string LogText { get { return logText; } set { logText = value; } }
    }
}
