/*
 * Runs transfers through several plugin formats (PLI, TXT and XML) and compares the written text
 * with expected records. It also drives SendBankTransfersToBank with a minimal test account and
 * bank system, first with no transfers and then with three transfers and a limit of two per file.
 * The names, accounts and dates in the expected text come from PluginTestFiles.Fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.BankFileFormatPlugin.BOS;
using PrilaDex.BankTransfer.BankFileFormatPlugin.Getin;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Tests
{
    [TestClass]
    public class ExportTest
    {
        [TestMethod]
        public void Pli_WritesElixirRecord()
        {
            var transfer = PluginTestFiles.Fill(new BankTransferPlainDocument(), 150.00m);
            transfer.Title = "Faktura 1/2024";

            string text = PluginTestFiles.Export(new Export_PLI_BPH(), Encoding.GetEncoding(852), transfer);

            // The expected record shows the amount 150.00 written as 15000, the bank numbers taken
            // from characters 2 to 9 of each account, and "," between fields. The title is
            // upper-cased and spread over four lines, keeping the empty ones.
            Assert.AreEqual("110,20240115,15000,10901014,0,\"61109010140000071219812874\",\"27114020040000300201355387\"," +
                            "\"FIRMA SP Z O O||UL. POLNA 1|00-001 WARSZAWA\",\"JAN KOWALSKI||UL. LESNA 2|00-002 KRAKOW\"," +
                            "0,11402004,\"FAKTURA 1/2024|||\",\"\",\"\",\"51\",\"\"\r\n", text);

            // Raiffeisen's character set keeps the spaces of names and titles
            StringAssert.Contains(PluginTestFiles.Export(new Export_PLI_RAIFFEISEN(), Encoding.GetEncoding(852), transfer), "\"JAN KOWALSKI||UL. LESNA 2|");
        }

        [TestMethod]
        public void Txt_WritesHeaderAndPipeRecord()
        {
            var transfer = PluginTestFiles.Fill(new BankTransferPlainDocument(), 1500.00m);
            // The double quotes in the title come out as backquotes in the expected line. That
            // line is pipe-separated, without text marks and with a comma decimal separator.
            transfer.Title = "Faktura \"1\"";

            string text = PluginTestFiles.Export(new Export_TXT_BZWBK(), Encoding.GetEncoding(1250), transfer);

            // A header line is expected before the single record.
            Assert.AreEqual("1230708|1\r\n" +
                            "1|61109010140000071219812874|27114020040000300201355387|Jan Kowalski|Krakow|ul. Lesna 2|00-002|1500,00|1|Faktura `1`|15-01-2024|\r\n", text);
        }

        [TestMethod]
        public void Xml_Getin_WritesTransferElement()
        {
            var transfer = PluginTestFiles.Fill(new BankTransferPlainDocument(), 150.00m);
            transfer.Title = "Faktura 1 & 2";

            // Getin writes the amount with "." and escapes "&" in the title. The bank element is
            // 11402004, taken from the recipient account.
            string text = PluginTestFiles.Export(new Export_XML_Getin(), Encoding.GetEncoding("iso-8859-2"), transfer);

            StringAssert.StartsWith(text, "<?xml version='1.0' encoding='ISO-8859-2' ?>\r\n<przelewy>\r\n  <przelew>\r\n");
            StringAssert.Contains(text, "<bank>11402004</bank>");
            StringAssert.Contains(text, "<kwota>150.00</kwota>");
            StringAssert.Contains(text, "<tresc>Faktura 1 &amp; 2</tresc>");
            StringAssert.EndsWith(text, "</przelew>\r\n</przelewy>");
        }

        [TestMethod]
        public void Xml_Bos_AdditionalInfoFillsFourSenderLines()
        {
            var transfer = PluginTestFiles.Fill(new BankTransferZusDocument(), 100.00m);
            transfer.PayerNIPIdentifier = "1234563218";
            transfer.PayerIdentifierType = "R";
            transfer.PayerIdentifier = "123456785";
            transfer.Period = "202401";
            transfer.DeclarationNumber = "01";
            // These 108 characters fill four sender lines of 35, 35, 35 and 3 characters.
            transfer.AdditionalInfo = new string('A', 35) + new string('B', 35) + new string('C', 35) + "DDD";
            transfer.Recipient.Name = "Jan Kowalski & Syn";

            string text = PluginTestFiles.Export(new Export_XML_BOS(), Encoding.GetEncoding("iso-8859-2"), transfer);

            // Unlike Getin, this format writes the amount with a comma.
            StringAssert.Contains(text, "<KWOTA>100,00</KWOTA>");
            StringAssert.Contains(text, "<NAZWA_NAD1>" + new string('A', 35) + "</NAZWA_NAD1>");
            StringAssert.Contains(text, "<NAZWA_NAD3>" + new string('C', 35) + "</NAZWA_NAD3>");
            StringAssert.Contains(text, "<NAZWA_NAD4>DDD</NAZWA_NAD4>");
            StringAssert.Contains(text, "<NAZWA1>Jan Kowalski &amp; Syn</NAZWA1>");
        }

        [TestMethod]
        public void SendBankTransfersToBank_EmptyList_Succeeds()
        {
            var bankAccount = new FileBankAccount { BankSystem = new FileBankSystem() };

            // An account with a bank system but no folder must still succeed when there are no
            // transfers.
            var result = new Export_PLI_BPH().SendBankTransfersToBank(bankAccount, new List<BankTransferDocument>(), new SendTransfersParameters());

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
        }

        [TestMethod]
        public void SendBankTransfersToBank_WritesFilesSplitAtMaximumCount()
        {
            var format = new Export_PLI_BPH();
            // A new folder for each run keeps files from earlier runs out of the count.
            string folder = Path.Combine(Path.GetTempPath(), "PluginSend" + Guid.NewGuid().ToString("N"));
            var bankAccount = new FileBankAccount { AccountName = "Rachunek", TransfersFolder = folder };
            // With at most 2 transfers per file, three transfers must give two files.
            bankAccount.BankSystem = new FileBankSystem { MaximumTransfersQuantityInFile = 2, TransferOutFormat = format };
            var transfers = new List<BankTransferDocument>();
            for (int i = 1; i <= 3; i++)
            {
                var transfer = PluginTestFiles.Fill(new BankTransferPlainDocument(), i);
                transfer.Title = "Faktura " + i;
                // Each transfer gets its own BankAccountElementId.
                transfer.BankAccountElementId = new CIdentifier(Guid.NewGuid());
                transfers.Add(transfer);
            }

            var result = format.SendBankTransfersToBank(bankAccount, transfers, new SendTransfersParameters());

            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            var files = Directory.GetFiles(folder, "Rachunek_*p_*.pli");
            // Each file holds one line per transfer, so the line counts are 2 and 1. AreEquivalent
            // ignores the order in which the files are listed.
            CollectionAssert.AreEquivalent(new[] { 2, 1 }, files.Select(f => File.ReadAllLines(f).Length).ToArray());
            // The folder is removed only when every assert above has passed.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Listing IBankAccount again makes the interface map BankSystem to this new property. Code
        /// that reads the account through the interface therefore sees the test's bank system.
        /// </summary>
        private class FileBankAccount : CBankAccount, IBankAccount
        {
            public new IBankSystem BankSystem { get; set; }
        }

        /// <summary>
        /// This is the smallest IBankSystem the send path needs. CompareTo always reports equal,
        /// and the file limit defaults to 10.
        /// </summary>
        private class FileBankSystem : IBankSystem
        {
            public IIdentifier Id { get; } = new CIdentifier(Guid.NewGuid());
            public IElement Element { get; set; }
            public string Name { get; set; }
            public IIdentifier StatementInFormatId { get; set; }
            public IBankStatementsReceiveFormat StatementInFormat { get; set; }
            public IIdentifier TransferOutFormatId { get; set; }
            public IBankTransfersSendFormat TransferOutFormat { get; set; }
            public int MaximumTransfersQuantityInFile { get; set; } = 10;
            public List<BankSystemParameter> StatementInFormatParameters { get; set; }
            public List<BankSystemParameter> TransferOutFormatParameters { get; set; }
            public int CompareTo(object obj) => 0;
        }
    }
}
