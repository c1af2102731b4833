using System;
using PrilaDex.Defs;
using PrilaDex.Documents;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Klasa reprezentującą kolumnę związaną z automatycznym tworzeniem dokumentów przelewu w banku
    /// </summary>
    internal class VatTransferFakeListedDetailedElementFeature : IListedDetailedElementFeature
    {
        /// <summary>
        /// Identyfikator
        /// </summary>
        public Guid Identifier
        {
            // Computed through DocumentsTypeHelper on every access from the Default kind and the
            // "VatTransfer" name, rather than cached. Any code comparing identifiers relies on
            // this call returning the same value each time.
            get { return DocumentsTypeHelper.GetFeatureIdentifier(DisplayDocumentFeatureKind.Default, "VatTransfer", null); }
        }

        /// <summary>
        /// Wyświetlanie
        /// </summary>
        public string Text => "VatTransfer";
        /// <summary>
        /// Nazwa cechy - przyjmuje się nazwę tabeli
        /// </summary>
        public string FeatureName => "VatTransfer";
        /// <summary>
        /// właściwość XMLowa
        /// </summary>
        public string XmlElementName => "VatTransfer";
        /// <summary>
        /// Atrybuty cech - True
        /// </summary>
        public bool Searchable => true;
        /// <summary>
        /// Atrybuty cech - True
        /// </summary>
        public bool Sortable => true;
        /// <summary>
        /// Atrybuty cech - True
        /// </summary>
        public bool Filterable => true;
        /// <summary>
        /// Atrybuty cech - True
        /// </summary>
        public bool Visible => true;
        /// <summary>
        /// Atrybuty cech - False
        /// </summary>
        public bool Fixed => false;
        /// <summary>
        /// Typ cechy
        /// </summary>
        public ListedDetailedElementFeatureType FeatureType => ListedDetailedElementFeatureType.ExtendedProperty;
        /// <summary>
        /// Szerokość w znakach - domyślna szerokość wynikająca z typu cechy
        /// </summary>
        public int ColumnWidth => 0;
        /// <summary>
        /// Wyrównanie tekstu w kolumnie
        /// </summary>
        public TextAlignment TextAlign => TextAlignment.Left;
        /// <summary>
        /// Informacja dotycząca typu cechy
        /// </summary>
        /// <returns></returns>
        public IListedDetailedElementType GetElementType()
        {
            // The feature type is ExtendedProperty and no element type is attached. Every call
            // returns null, so callers asking for this column's element type must handle a null
            // result rather than expect a descriptor.
            return null;
        }
    }
}
