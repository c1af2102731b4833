/*
 * Test helpers that fill a transfer with fixed principal and recipient data and run an export
 * format into memory, returning the file decoded as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.Tests
{
    /// <summary>
    /// Małe przelewy i eksport do pamięci dla testów formatów eksportu
    /// </summary>
    internal static class TestTransfers
    {
        /// <summary>
        /// The recipient BIC defaults to an empty string, so domestic tests need not pass one.
        /// </summary>
        public static T Fill<T>(T doc, decimal amount, string currency, string recipientAccount, string recipientBic = "") where T : BankTransferDocument
        {
            doc.Principal.Account = "61109010140000071219812874";
            doc.Principal.Name = "FIRMA SP Z O O";
            doc.Principal.Street = "ul. Polna 1";
            doc.Principal.PostCode = "00-001";
            doc.Principal.Place = "Warszawa";
            doc.Recipient.Account = recipientAccount;
            doc.Recipient.SwiftBicCode = recipientBic;
            doc.Recipient.Name = "JAN KOWALSKI";
            doc.Recipient.Street = "ul. Lesna 2";
            doc.Recipient.PostCode = "00-002";
            doc.Recipient.Place = "Krakow";
            doc.Amount = amount;
            doc.Currency = currency;
            doc.RealizationDate = new DateTime(2020, 1, 15);
            doc.ReferenceNumber = "REF1";
            // ExportId is fixed at 7, and formats that write it (such as :01:7 in MT103) show this
            // value.
            doc.ExportId = 7;
            return doc;
        }

        public static string Export(SendBankTransfersFileFormatBase format, Encoding encoding, params BankTransferDocument[] documents)
        {
            // The bank account passed to every export has its own PL-prefixed number and BIC, set
            // apart from the principal data on each transfer.
            var account = new CBankAccount("Rachunek", "Bank", "PL61109010140000071219812874") { SWIFT_BIC = "BREXPLPW" };
            var stream = new MemoryStream();
            var result = format.ExportDocumentsToBankFile(documents.ToList(), account, stream);
            // A failed export stops the test with the export's error messages as the assertion
            // text.
            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            // ToArray copies the written bytes into a fresh stream read from the start, so the
            // result does not depend on where the format left the original stream's position, and
            // it still works if the format closed that stream.
            return new StreamReader(new MemoryStream(stream.ToArray()), encoding).ReadToEnd();
        }
    }
}
