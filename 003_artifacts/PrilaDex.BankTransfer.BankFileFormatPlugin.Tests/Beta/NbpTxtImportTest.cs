/*
 * Imports an NBP text statement of two quoted, space-separated records and checks the statement
 * header, the balances and the mapping of each operation field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BankTransfer.BankFileFormatPlugin.Beta.NBP;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    [TestClass]
    public class NbpTxtImportTest
    {
        // pola: data waluty, rachunek, saldo otwarcia, saldo zamknięcia, waluta, kwota, tytuł, nazwa???adres, -, -, rachunek kontrahenta, -, informacja, data księgowania, klient, referencja klienta
        private const string Statement =
            "\"02/01/2020\" \"PL61109010140000071219812874\" \"1000.00\" \"1099.50\" \"PLN\" \"150.00\" \"Faktura 1\" \"FIRMA ŁÓDŹ???ul. Długa 1\" \"\" \"\" \"27114020040000300201355387\" \"\" \"info\" \"02/01/2020 10:00\" \"klient\" \"\"\r\n" +
            "\"03/01/2020\" \"PL61109010140000071219812874\" \"1000.00\" \"1099.50\" \"PLN\" \"-50.50\" \"Czynsz\" \"DOSTAWCA SA\" \"\" \"\" \"34109010140000071219812875\" \"\" \"info\" \"03/01/2020 11:30\" \"klient\" \"SAGE0000088888\"\r\n";

        [TestMethod]
        public void ImportNbpTxt_ReadsStatementFromWide2Lines()
        {
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            // Code page 1250 is needed here so that the Polish letters in ŁÓDŹ and Długa decode
            // back correctly.
            var result = new Import_TXT_NBP().ImportDocumentsFromBankFile(out statements, out intraDays,
                new MemoryStream(Encoding.GetEncoding(1250).GetBytes(Statement)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            Assert.AreEqual(0, intraDays.Count);
            var statement = statements.Single();
            Assert.AreEqual("PL61109010140000071219812874", statement.Header.AccountNumber);
            // Both records repeat the same opening and closing balances (1000.00 and 1099.50), and
            // the statement takes them from these fields.
            Assert.AreEqual(1000.00m, statement.Header.OpenBalance.Balance);
            Assert.AreEqual(1099.50m, statement.Footer.CloseBalance.Balance);
            Assert.AreEqual("PLN", statement.Header.OpenBalance.CurrencyType);

            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            // "02/01/2020" is read day first, so it becomes 2 January, not 1 February.
            Assert.AreEqual(new DateTime(2020, 1, 2), operations[0].CurrencyDate);
            Assert.AreEqual("Faktura 1", operations[0].Title);
            // The "???" marker inside the name field splits it into the name (FIRMA ŁÓDŹ) and the
            // address (ul. Długa 1).
            Assert.AreEqual("FIRMA ŁÓDŹ", operations[0].ContractorName);
            Assert.AreEqual("ul. Długa 1", operations[0].ContractorAddress);
            Assert.AreEqual("27114020040000300201355387", operations[0].ContractorAccount);
            // The minus sign in "-50.50" gives a negative amount and the D side.
            Assert.AreEqual(-50.50m, operations[1].Amount);
            Assert.AreEqual(BankOperationType.D, operations[1].OperationSign);
            // The accounting date keeps the time of day from "03/01/2020 11:30".
            Assert.AreEqual(new DateTime(2020, 1, 3, 11, 30, 0), operations[1].AccountingDate);
            // The client reference is the last field; it is empty on the first record and
            // SAGE0000088888 on the second.
            Assert.AreEqual("SAGE0000088888", operations[1].ClientReference);
        }
    }
}
