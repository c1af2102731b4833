/*
 * Reads MT940 statements with four bank-specific import formats and checks the parsed headers,
 * balances and operations. The BPH statement is checked in full, and a copy with an altered
 * booking date checks the year chosen for the booking date. The Paribas and BZ WBK cases run on a
 * worker task with a ten-second wait, so an import that never finishes fails the test instead of
 * blocking it. The Millennium case checks which :86: subfield gives a foreign contractor's
 * account.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Millennium;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Tests
{
    [TestClass]
    public class Mt940ImportTest
    {
        /// <summary>
        /// In :61:, "240102" is the value date and "0102" the booking month and day. C or D is the
        /// side, 150,00 the amount, N020 the type code, and the text after "//" the bank reference.
        /// The ^nn codes in :86: split the details into subfields.
        /// </summary>
        private const string BphStatement =
            ":20:1234567890\r\n" +
            ":25:/PL61109010140000071219812874\r\n" +
            ":28C:00001/001\r\n" +
            ":60F:C240101PLN1000,00\r\n" +
            ":61:2401020102C150,00N020NONREF//BANKREF1\r\n" +
            ":86:020^00PRZELEW^20Faktura 1^27JAN KOWALSKI^38PL27114020040000300201355387\r\n" +
            ":61:2401030103D50,50N073NONREF//BANKREF2\r\n" +
            ":86:073^00OPLATA^20Czynsz\r\n" +
            ":62F:C240103PLN1099,50\r\n" +
            "-\r\n";

        [TestMethod]
        public void Bph_ImportsStatementWithSignedOperations()
        {
            var statement = PluginTestFiles.Import(new Import_MT940_MT942_BPH(), BphStatement, Encoding.GetEncoding(852)).Single();

            Assert.AreEqual("00001/001", statement.Header.StatementNumber);
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            // :60F:C240101 gives a credit opening balance dated 2024-01-01.
            Assert.AreEqual(new DateTime(2024, 1, 1), statement.Header.OpenBalance.Date);
            Assert.AreEqual(1099.50m, statement.Footer.CloseBalance.Balance);

            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual(new DateTime(2024, 1, 2), operations[0].CurrencyDate);
            // The GVC is the number in N020, and the :86: line also starts with 020.
            Assert.AreEqual(20, operations[0].OperationCodeGVC);
            Assert.AreEqual("BANKREF1", operations[0].BankReference);
            Assert.AreEqual("Faktura 1", operations[0].Title);
            Assert.AreEqual("JAN KOWALSKI", operations[0].ContractorName);
            // The account comes from ^38 with its PL prefix kept.
            Assert.AreEqual("PL27114020040000300201355387", operations[0].ContractorAccount);
            // The D side makes 50,50 come back as -50.50m.
            Assert.AreEqual(-50.50m, operations[1].Amount);
            Assert.AreEqual("Czynsz", operations[1].Title);

            // booked on the last day of the year before its January value date
            operations = PluginTestFiles.Import(new Import_MT940_MT942_BPH(), BphStatement.Replace(":61:2401020102", ":61:2401021231"), Encoding.GetEncoding(852)).Single().BankOperations.ToList();
            Assert.AreEqual(new DateTime(2023, 12, 31), operations[0].AccountingDate);
        }

        [TestMethod]
        public void Paribas_FileEndingAfterLastField86_IsRead()
        {
            // The file stops right after the last :86: text, with no line break, no :62F: closing
            // balance and no "-" terminator.
            const string text =
                ":20:1234567890\r\n" +
                ":25:/PL61109010140000071219812874\r\n" +
                ":28C:00001\r\n" +
                ":60F:C240101PLN1000,00\r\n" +
                ":61:2401020102C150,00N020NONREF//BANKREF1\r\n" +
                ":86:020^00PRZELEW^20Faktura 1^27JAN KOWALSKI";

            // Task.Run lets Wait give up after ten seconds, turning an endless read into a failed
            // assert.
            var import = Task.Run(() => PluginTestFiles.Import(new Import_MT940_MT942_PARIBSAS(), text, Encoding.GetEncoding(852)));

            Assert.IsTrue(import.Wait(TimeSpan.FromSeconds(10)), "The :86: loop does not end at the end of the file.");
            var operation = import.Result.Single().BankOperations.Single();
            Assert.AreEqual("Faktura 1", operation.Title);
            Assert.AreEqual("JAN KOWALSKI", operation.ContractorName);
        }

        [TestMethod]
        public void BzWbk_ShortLastStatement_IsRead()
        {
            // The :61: lines give only a value date and no booking date. The second statement has
            // no operations, and neither statement ends with a "-" line.
            const string text =
                ":20:940S240102\r\n" +
                ":25:/PL61109010140000071219812874\r\n" +
                ":28C:1/1\r\n" +
                ":60F:C240102PLN1000,00\r\n" +
                ":61:240102C150,00NTRFNONREF//BANKREF1 PRZELEW\r\n" +
                ":86:020~20Faktura 1~31PL27114020040000300201355387~32JAN KOWALSKI\r\n" +
                ":62F:C240102PLN1150,00\r\n" +
                ":20:940S240103\r\n" +
                ":25:/PL61109010140000071219812874\r\n" +
                ":28C:2/1\r\n" +
                ":60F:C240103PLN1150,00\r\n" +
                ":62F:C240103PLN1150,00\r\n";

            var import = Task.Run(() => PluginTestFiles.Import(new Import_MT940_942_BZ_WBK(), text, Encoding.UTF8));

            Assert.IsTrue(import.Wait(TimeSpan.FromSeconds(10)), "The read does not end at the end of the file.");
            // Both statements must come back, including the last one, which holds only balances.
            Assert.AreEqual(2, import.Result.Count);
            Assert.AreEqual("Faktura 1", import.Result.First().BankOperations.Single().Title);
        }

        [TestMethod]
        public void Millennium_ForeignContractorAccount_IsNotTheCountryCode()
        {
            // ^31 carries the German IBAN while ^38 holds just "DE". The account is expected from
            // ^31, and the title from ^22.
            const string text =
                ":20:1234567890\r\n" +
                ":25:/PL61109010140000071219812874\r\n" +
                ":28C:00001\r\n" +
                ":60F:C240101PLN1000,00\r\n" +
                ":61:2401020102C150,00N020NONREF//BANKREF1\r\n" +
                ":86:020^00PRZELEW^22Invoice 7^27HANS MEIER^31DE89370400440532013000^38DE\r\n" +
                ":62F:C240102PLN1150,00\r\n" +
                "-\r\n";

            var operation = PluginTestFiles.Import(new Import_MT940_Millennium(), text, Encoding.GetEncoding(852)).Single().BankOperations.Single();

            Assert.AreEqual("DE89370400440532013000", operation.ContractorAccount);
            Assert.AreEqual("Invoice 7", operation.Title);
            Assert.AreEqual("HANS MEIER", operation.ContractorName);
        }
    }
}
