/*
 * Provides the XML serialisation shared by all transfer kinds. Write builds an XmlDocument by
 * creating elements along XPath expressions relative to a root, then copies its content to the
 * writer. Read pulls the common fields back out along the same paths. Each document class supplies
 * its own root and its extra path/value pairs, so every output holds the common block followed by
 * the specific fields.
 */
using System;
using System.Xml;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>Zapis i odczyt XML wspólny dla wszystkich typów przelewów (ścieżki z <see cref="Resource"/>).</summary>
    internal static class BankTransferXml
    {
        /// <summary>Zapisuje przelew: dane wspólne, a po nich pary (ścieżka względem korzenia, wartość); wartości null są pomijane.</summary>
        internal static void Write(BankTransferDocument transfer, XmlWriter writer, string root, params string[] pathsAndValues)
        {
            // Fields added here reach the writer only through WriteContentTo at the end.
            XmlDocument xmlDoc = new XmlDocument();
            transfer.WriteXmlTransferBase(writer, xmlDoc, root);
            // Date only, for example 2024-05-31; Read parses the same pattern back.
            Set(xmlDoc, root + Resource.XPathRealizationDate, XmlConvert.ToString(transfer.RealizationDate, "yyyy-MM-dd"));
            Set(xmlDoc, root + Resource.XPathAmount, XmlConvert.ToString(transfer.Amount));
            Set(xmlDoc, root + Resource.XPathCurrency, transfer.Currency);
            // Written even when empty, so the element is always present; the Guid below is written
            // only when one is set.
            Set(xmlDoc, root + Resource.XPathAdditionalInfo, transfer.AdditionalInfo ?? string.Empty);
            if (transfer.Guid != Guid.Empty)
                Set(xmlDoc, root + Resource.XPathGuid, transfer.Guid.ToString());
            // Steps by two: pathsAndValues[i] is a relative path and [i + 1] is its value. For
            // example, (XPathTitle, "Rent") sets root + XPathTitle to "Rent".
            for (int i = 0; i < pathsAndValues.Length; i += 2)
                if (pathsAndValues[i + 1] != null)
                    Set(xmlDoc, root + pathsAndValues[i], pathsAndValues[i + 1]);
            xmlDoc.WriteContentTo(writer);
        }

        /// <summary>Odczytuje dane wspólne przelewu spod korzenia.</summary>
        internal static void Read(BankTransferDocument transfer, XmlDocument d, string root)
        {
            string value = Get(d, root + Resource.XPathGuid);
            // A missing or empty element leaves the current Guid, date, amount and currency
            // untouched, while ReferenceNumber and AdditionalInfo become null when absent.
            if (!string.IsNullOrEmpty(value))
                transfer.Guid = new Guid(value);
            transfer.ReferenceNumber = Get(d, root + Resource.XPathReferenceNumber);
            transfer.ReadPrincipal(d, root);
            transfer.ReadRecipient(d, root);
            value = Get(d, root + Resource.XPathRealizationDate);
            if (!string.IsNullOrEmpty(value))
                transfer.RealizationDate = XmlConvert.ToDateTime(value, "yyyy-MM-dd");
            value = Get(d, root + Resource.XPathAmount);
            if (!string.IsNullOrEmpty(value))
                transfer.Amount = XmlConvert.ToDecimal(value);
            value = Get(d, root + Resource.XPathCurrency);
            if (!string.IsNullOrEmpty(value))
                transfer.Currency = value;
            transfer.AdditionalInfo = Get(d, root + Resource.XPathAdditionalInfo);
        }

        internal static string Get(XmlDocument d, string xpath)
        {
            XmlNode node = d.SelectSingleNode(xpath);
            // Null marks a missing element; an element that exists but is empty gives an empty
            // string.
            return node == null ? null : node.InnerText;
        }

        private static void Set(XmlDocument d, string xpath, string value)
        {
            // The path is created first so that SelectSingleNode finds a node to fill.
            BankTransferDocument.CreateElementsFromXPath(d, xpath);
            d.SelectSingleNode(xpath).InnerText = value;
        }
    }
}
