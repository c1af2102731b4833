/*
 * These tests check that Import_eConnect_PKO parses a semicolon-separated bank file into a single
 * statement with its operations. The Row helper builds one 40-field line of the file from a few
 * values. The test joins two such rows with CRLF, encodes them in code page 1250 and passes them
 * to ImportDocumentsFromBankFile as a stream. It then checks the statement's client account,
 * closing balance and the fields of each parsed operation.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.PKO;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.PKO.Tests
{
    [TestClass]
    public class Import_eConnect_PKO_Test
    {
        // 40 pól: 0 data waluty, 1 kwota, 2 waluta, 3 tytuł, 8 rachunek kontrahenta, 19 id operacji, 20 id, 22 rachunek klienta,
        // 23 data operacji, 25 nazwa kontrahenta, 26 adres, 28 rodzaj operacji, 29 saldo początkowe, 31 data salda końcowego, 39 saldo końcowe
        private static string Row(string date, string amount, string title, string contractorAccount, string id, string name, string openBalance, string closeBalance)
        {
            // Fields that are not set stay as an empty quoted string. Text fields are wrapped in
            // quotes, while dates, amounts, balances and field 20 are left bare. Every row carries
            // the same client account and closing-balance date.
            var fields = Enumerable.Repeat("\"\"", 40).ToArray();
            fields[0] = date; fields[1] = amount; fields[2] = "\"PLN\""; fields[3] = "\"" + title + "\"";
            fields[8] = "\"" + contractorAccount + "\""; fields[19] = "\"" + id + "\""; fields[20] = id;
            fields[22] = "\"61 1090 1014 0000 0712 1981 2874\""; fields[23] = date; fields[25] = "\"" + name + "\"";
            fields[26] = "\"ul. Polna 1\""; fields[28] = "\"PRZELEW\""; fields[29] = openBalance; fields[31] = "2020-01-03"; fields[39] = closeBalance;
            return string.Join(";", fields);
        }

        [TestMethod]
        public void ImportDocumentsFromBankFile_ReadsOneStatementWithOperations()
        {
            // The first row is an incoming 150,00 with a contractor account and name. The second
            // is an outgoing -50,00 with empty contractor fields. Both rows carry an opening
            // balance of 1000,00 and a closing balance of 1100,00, which matches 1000 + 150 - 50.
            string file = Row("2020-01-02", "150,00", "Faktura 1/2020", "27 1140 2004 0000 3002 0135 5387", "OP1", "Jan Kowalski", "1000,00", "1100,00") + "\r\n"
                        + Row("2020-01-03", "-50,00", "Oplata", "", "OP2", "", "1000,00", "1100,00") + "\r\n";

            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            var result = new Import_eConnect_PKO().ImportDocumentsFromBankFile(out statements, out intraDays,
                new MemoryStream(Encoding.GetEncoding(1250).GetBytes(file)));

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            var statement = statements.Single();
            // The expected account numbers are the quoted values from the rows with their spaces
            // removed.
            Assert.AreEqual("61109010140000071219812874", statement.Header.AccountNumber);
            Assert.AreEqual(1100.00m, statement.Footer.CloseBalance.Balance, "the opening balance and the operations");
            var operations = statement.BankOperations.ToList();
            Assert.AreEqual(2, operations.Count);
            Assert.AreEqual(150.00m, operations[0].Amount);
            Assert.AreEqual("Faktura 1/2020", operations[0].Title);
            Assert.AreEqual("27114020040000300201355387", operations[0].ContractorAccount);
            Assert.AreEqual("Jan Kowalski", operations[0].ContractorName);
            Assert.AreEqual(-50.00m, operations[1].Amount);
            Assert.AreEqual(2, operations[1].StatementOrder);
        }
    }
}
