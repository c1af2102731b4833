/*
 * Tests how bank statement rows from CSV become BankOperationDocument objects through the
 * evaluator expressions in Settings. Mapper gives each field an expression: a column name, a
 * column name in brackets, "#3", or a quoted literal. Map pairs the Header names with a row's
 * cells and passes them to RowMapper.Map. The tests cover credit and debit sides, number and date
 * formats, refused input, and split-payment sections in the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FormatConverter.Engine;
using FormatConverter.Engine.Settings;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class CsvOperationMapperTest
    {
        /// <summary>
        /// Cells passed to Map must follow this column order.
        /// </summary>
        private static readonly string[] Header = { "Data", "Data waluty", "Strona", "Kwota", "Tytuł", "Rachunek kontrahenta", "Kontrahent", "GVC" };

        /// <summary>A mapper whose settings name the columns of the bank's rows (dates as dd.MM.yyyy, decimal comma).</summary>
        private static BankOperationDocumentMapper Mapper()
        {
            var mapper = new BankOperationDocumentMapper();
            // A decimal comma, so "1 234,50" maps to 1234.50.
            mapper.BankOperationDocumentSetter.NumberFormatInfo.NumberDecimalSeparator = ",";
            var settings = new Settings();
            // Only this date format is accepted; an ISO date such as "2024-03-02" throws a
            // FormatException.
            settings.GeneralSettings.DateTimeFormats = new[] { "dd.MM.yyyy" };
            foreach (var field in new Dictionary<string, string>
            {
                { "O.AccountingDate", "Data" }, { "O.CurrencyDate", "[Data waluty]" }, { "O.OperationSign", "#3" }, { "O.Amount", "Kwota" },
                { "O.Title", "Tytuł" }, { "O.ContractorAccount", "Rachunek kontrahenta" }, { "O.ContractorName", "Kontrahent" },
                { "O.Currency", "'PLN'" }, { "O.OperationCodeGVC", "GVC" }, { "O.ClientReference", "'SAGE0000000999'" }
            })
                settings.EvaluatorSettings.EvaluatorFieldSettings.Add(field.Key, new EvaluatorFieldSetting { Expression = field.Value });
            mapper.Settings = settings;
            return mapper;
        }

        private static BankOperationDocument Map(BankOperationDocumentMapper mapper, params string[] cells)
        {
            // Each cell is paired with the header at the same index, so a row needs at least eight
            // cells.
            return RowMapper.Map(mapper, Header.Select((h, i) => new KeyValuePair<string, string>(h, cells[i])).ToList());
        }

        [TestMethod]
        public void CsvRows_MapThroughTheSettings_IntoOperations()
        {
            var mapper = Mapper();
            // Lower-case "ma" still maps to credit. The SAGE reference is cut from the title into
            // ClientReference, and the spaces in the contractor account are removed.
            var credit = Map(mapper, "01.03.2024", "29.02.2024", "ma", "1 234,50", "Faktura FV 1/2024 SAGE0000000123", "PL61 1090 1014 0000 0712 1981 2874", "Alfa Sp. z o.o.", "152");
            Assert.AreEqual(new DateTime(2024, 3, 1), credit.AccountingDate);
            Assert.AreEqual(new DateTime(2024, 2, 29), credit.CurrencyDate);
            Assert.AreEqual(BankOperationType.C, credit.OperationSign);
            Assert.AreEqual(1234.50m, credit.Amount);
            Assert.AreEqual("Faktura FV 1/2024 ", credit.Title);
            Assert.AreEqual("SAGE0000000123", credit.ClientReference);
            Assert.AreEqual("PL61109010140000071219812874", credit.ContractorAccount);
            Assert.AreEqual("Alfa Sp. z o.o.", credit.ContractorName);
            Assert.AreEqual("PLN", credit.Currency);
            Assert.AreEqual(152, credit.OperationCodeGVC);

            // "WN" maps to debit with the amount negated, and a quoted amount is accepted. With no
            // reference in the title, ClientReference takes the literal from the settings.
            var debit = Map(mapper, "02.03.2024", "", "WN", "\"99,99\"", "Opłata", "", "", "073");
            Assert.AreEqual(BankOperationType.D, debit.OperationSign);
            Assert.AreEqual(-99.99m, debit.Amount);
            Assert.AreEqual("SAGE0000000999", debit.ClientReference);
        }

        [TestMethod]
        public void Mapper_RejectsSignedAmountsWithASide_DatesOutsideTheSettings_AndBadGvc()
        {
            var mapper = Mapper();
            // A minus sign on an amount that already has a side is refused.
            var e = Assert.ThrowsException<Exception>(() => Map(mapper, "02.03.2024", "", "WN", "-5,00", "Opłata", "", "", "073"));
            StringAssert.StartsWith(e.Message, "Ujemna kwota '-5,00' dla 'Strony operacji' Debet.");
            // With the minus allowed, the amount stays negative: -5.
            mapper.BankOperationDocumentSetter.IgnoreMinusInDebitCredit = true;
            Assert.AreEqual(-5m, Map(mapper, "02.03.2024", "", "WN", "-5,00", "Opłata", "", "", "073").Amount);

            Assert.ThrowsException<FormatException>(() => Map(mapper, "2024-03-02", "", "WN", "5,00", "Opłata", "", "", "073"));
            // A four-digit GVC is refused.
            Assert.ThrowsException<Exception>(() => Map(mapper, "02.03.2024", "", "WN", "5,00", "Opłata", "", "", "1000"));
        }

        [TestMethod]
        public void SplitPaymentTitle_FillsTheVatFields_OrFailsOnABadSection()
        {
            var mapper = Mapper();
            // The sections of a split-payment title fill the VAT fields. The dashes in the NIP are
            // dropped, the invoice number keeps its slash, and the reference is taken from the
            // /TXT/ text.
            var op = Map(mapper, "03.03.2024", "", "MA", "1230,00", "/VAT/230,00/IDC/123-456-32-18/INV/FV 2/2024/TXT/Zapłata SAGE0000000456", "", "", "152");
            Assert.AreEqual(230.00m, op.VatTransferAmount);
            Assert.AreEqual("1234563218", op.VatTransferNIP);
            Assert.AreEqual("FV 2/2024", op.VatTransferInvoiceNumber);
            Assert.AreEqual("SAGE0000000456", op.ClientReference);

            // An empty /INV/ section makes the mapping throw rather than return an operation
            // without an invoice number.
            var e = Assert.ThrowsException<BankTransferException>(() => Map(mapper, "03.03.2024", "", "MA", "1230,00", "/VAT/230,00/IDC/1234563218/INV/", "", "", "152"));
            StringAssert.Contains(e.Message, "Nieprawidłowy numer faktury w sekcji /INV/.");

            // With title parsing turned off, the same kind of title leaves the VAT amount at 0.
            mapper.BankOperationDocumentSetter.SplitPaymentInTitle = false;
            Assert.AreEqual(0m, Map(mapper, "03.03.2024", "", "MA", "1230,00", "/VAT/230,00/IDC/1234563218/INV/FV 2/2024", "", "", "152").VatTransferAmount);
        }
    }
}
