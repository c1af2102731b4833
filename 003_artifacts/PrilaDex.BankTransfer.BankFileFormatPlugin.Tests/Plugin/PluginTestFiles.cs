/*
 * Shared helpers for the Plugin tests. Import encodes a string into a memory stream, runs a
 * receive format and returns its statements. Fill gives a transfer fixed principal and recipient
 * data, an amount, the date 2024-01-15 and the reference REF1. Export writes documents with a send
 * format into a memory stream and decodes the bytes. Both Import and Export fail the calling test,
 * with the result's error messages, when the format reports no success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.DocumentSystem;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Tests
{
    /// <summary>
    /// Small files and transfers for the format plugin tests, read and written in memory.
    /// </summary>
    internal static class PluginTestFiles
    {
        /// <summary>
        /// The third to tenth digits, 10901014, are the sort code that the PLI record is expected
        /// to show.
        /// </summary>
        public const string PrincipalAccount = "61109010140000071219812874";
        public const string RecipientAccount = "27114020040000300201355387";

        public static ICollection<BankStatementDocument> Import(ReceiveStatementsFileFormatBase format, string text, Encoding encoding)
        {
            ICollection<BankStatementDocument> statements;
            ICollection<BankIntraDayDocument> intraDays;
            // The text is turned into bytes with the caller's encoding, so the format reads
            // exactly what a file in that encoding would hold.
            var result = format.ImportDocumentsFromBankFile(out statements, out intraDays, new MemoryStream(encoding.GetBytes(text)));
            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            return statements;
        }

        /// <summary>
        /// Names and addresses are in mixed case, so tests can see which formats uppercase them.
        /// The amount is the only value that changes between calls.
        /// </summary>
        public static T Fill<T>(T document, decimal amount) where T : BankTransferDocument
        {
            document.Principal.Account = PrincipalAccount;
            document.Principal.Name = "Firma Sp z o o";
            document.Principal.Street = "ul. Polna 1";
            document.Principal.PostCode = "00-001";
            document.Principal.Place = "Warszawa";
            document.Recipient.Account = RecipientAccount;
            document.Recipient.Name = "Jan Kowalski";
            document.Recipient.Street = "ul. Lesna 2";
            document.Recipient.PostCode = "00-002";
            document.Recipient.Place = "Krakow";
            document.Amount = amount;
            document.RealizationDate = new DateTime(2024, 1, 15);
            document.ReferenceNumber = "REF1";
            return document;
        }

        public static string Export(SendBankTransfersFileFormatBase format, Encoding encoding, params BankTransferDocument[] documents)
        {
            var stream = new MemoryStream();
            // The export account number has a PL prefix, while transfers carry the bare principal
            // number.
            var result = format.ExportDocumentsToBankFile(documents.ToList(), new CBankAccount("Rachunek", "Bank", "PL" + PrincipalAccount), stream);
            Assert.IsTrue(result.Success, string.Join("\n", result.GetErrors(true).Select(e => e.Message)));
            // MemoryStream.ToArray still returns the written bytes even if the format closed the
            // stream.
            return encoding.GetString(stream.ToArray());
        }
    }
}
