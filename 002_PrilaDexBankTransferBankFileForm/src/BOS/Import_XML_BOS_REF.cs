/*
 * Reads BOS XML bank files by reusing the base BOS import for all parsing, then pulls a client
 * reference number out of each operation's title, for both statement operations and intra-day
 * operations. It reports its own fixed identifier and a format name with " - REF" appended.
 */
using Symfonia.Common.Defs;
using PrilaDex.BankTransfer.Service;
using System;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.BOS
{
    public class Import_XML_BOS_REF : Import_XML_BOS
    {
        private Guid formatGuid = new Guid("{0C2879E0-6974-4104-A634-62C16824F9A2}");

        #region IIdentifiable Members

        public override IIdentifier Id
        {
            get { return new CIdentifier(formatGuid); }
            // Assignments are ignored, so Id always returns the fixed formatGuid.
            set { }
        }

        #endregion IIdentifiable Members

        #region IBankStatementsReceiveFormat Members

        public override string FormatName
        {
            get
            {
                return base.FormatName + " - REF";
            }
        }

        public override string BankName
        {
            get
            {
                return base.BankName;
            }
        }

        public override string[] BankSystemComplements
        {
            get
            {
                // Only the " - REF" complement is returned; the base class's complements are not
                // included.
                return new string[] { " - REF" };
            }
        }

        #endregion IBankStatementsReceiveFormat Members

        #region Protected methods

        protected override void TranslateStatementOperationXMLData(StatementOperationXMLBOS xmlOperation, out BankOperationDocument operationDocument)
        {
            base.TranslateStatementOperationXMLData(xmlOperation, out operationDocument);
            // This must run after the base translation, because it reads the operationDocument
            // that the base call fills in.
            base.ExtractOperationClientReferenceNumberFromTitle(operationDocument, false);
        }

        protected override void TranslateIntraDayXMLData(IntraDayXmlBOS intradayXml, out BankIntraDayDocument intraDayDocument)
        {
            base.TranslateIntraDayXMLData(intradayXml, out intraDayDocument);

            // Each intra-day operation gets the same title extraction that statement operations
            // get.
            foreach (BankOperationDocument operation in intraDayDocument.BankOperations)
            {
                base.ExtractOperationClientReferenceNumberFromTitle(operation, false);
            }
        }

        #endregion Protected methods
    }
}
