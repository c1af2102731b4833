using System;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Getin
{
    /// <summary>
    /// Import variant that, after the base translation, extracts a client reference number from
    /// each operation title.
    /// </summary>
    public class Import_XML_Getin_REF : Import_XML_Getin
    {
        private Guid formatGuid = new Guid("{44EF2496-2E7F-4832-BBE6-0F444C9FD395}");

        /// <summary>
        /// Nazwa formatu eksportu
        /// </summary>
        public override string FormatName
        {
            get { return base.FormatName + " - REF"; }
        }

        /// <summary>
        /// Nazwa banku
        /// </summary>
        public override string BankName
        {
            get { return base.BankName; }
        }

        /// <summary>
        /// Uzupełnienie nazwy systemu bankowego wpisywane po nazwie systemu będącej
        /// nazwą banku i oddzielonej myślnikiem. Domyślnie uzupełnienie jest puste.
        /// </summary>
        public override string[] BankSystemComplements
        {
            get { return new string[] { " - REF" }; }
        }

        /// <summary>
        /// Unikalny identyfikator
        /// </summary>
        public override IIdentifier Id
        {
            get
            {
                // A new identifier is returned on every call, always from the same guid; the
                // setter drops whatever is assigned.
                return new CIdentifier(this.formatGuid);
            }
            set { }
        }

        /// <summary>
        /// Metoda przeprowadza ekstrakcję numeru referencyjnego z tytułu operacji zgodnie z rozszerzeniem dla Eliminatora REF
        /// </summary>
        /// <param name="intradayXml"></param>
        /// <param name="intraDayDocument"></param>
        protected override void TranslateIntraDayXMLData(IntraDayXmlGetin intradayXml, out BankIntraDayDocument intraDayDocument)
        {
            // The base must assign intraDayDocument and fill its operations before the loop; an
            // empty operation list leaves the document unchanged.
            base.TranslateIntraDayXMLData(intradayXml, out intraDayDocument);
            foreach (var bankOperationDocument in intraDayDocument.BankOperations)
            {
                base.ExtractOperationClientReferenceNumberFromTitle(bankOperationDocument, false);
            }
        }

        /// <summary>
        /// Metoda przeprowadza ekstrakcję numeru referencyjnego z tytułu operacji zgodnie z rozszerzeniem dla Eliminatora REF
        /// </summary>
        /// <param name="xmlOperation"></param>
        /// <param name="operationDocument"> </param>
        protected override void TranslateStatementOperationXMLData(StatementOperationXMLGetin xmlOperation, out BankOperationDocument operationDocument)
        {
            // Extraction runs on the document the base has just built, so these two calls cannot
            // be swapped.
            base.TranslateStatementOperationXMLData(xmlOperation, out operationDocument);
            base.ExtractOperationClientReferenceNumberFromTitle(operationDocument, false);
        }
    }
}
