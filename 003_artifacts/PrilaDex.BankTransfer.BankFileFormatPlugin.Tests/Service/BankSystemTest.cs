/*
 * Checks the bank systems the installation provides, and a save, read and remove round trip of one
 * system through FBankSystem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service.DocumentSystem;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class BankSystemTest
    {
        /// <summary>
        /// These are the format identifiers of one installed bank's systems: its transfer export,
        /// the REF variant of that export, and its MT940 statement import.
        /// </summary>
        private static readonly Guid AliorPli = new Guid("{0AC26C50-B5B7-4ED7-A99A-E8DF59E61427}");
        private static readonly Guid AliorPliRef = new Guid("{A5553FA8-764B-4C99-9113-241AD58179C3}");
        private static readonly Guid AliorMt940 = new Guid("{C61500E3-902C-4406-B17C-FDD7E105C626}");

        [TestMethod]
        public void Install_GeneratesOneSystemPerBankAndComplement()
        {
            IList<IBankSystem> systems;
            Assert.IsTrue(FBankSystem.GetAllBankSystems(out systems).Success);
            var alior = systems.Single(s => s.Name == "Alior Bank SA");
            Assert.AreEqual(AliorMt940, alior.StatementInFormatId.GuidId);
            Assert.AreEqual(AliorPli, alior.TransferOutFormatId.GuidId);
            Assert.AreEqual(AliorPliRef, systems.Single(s => s.Name == "Alior Bank SA - REF").TransferOutFormatId.GuidId);
            // System names are unique: the number of systems equals the number of distinct names.
            Assert.AreEqual(systems.Count, systems.Select(s => s.Name).Distinct().Count());
        }

        [TestMethod]
        public void SaveBankSystem_ComesBackWithItsFormats_ThenRemoved()
        {
            var system = new CBankSystem { Name = "System testowy", StatementInFormatId = new CIdentifier(AliorMt940), TransferOutFormatId = new CIdentifier(AliorPli), MaximumTransfersQuantityInFile = 50 };
            Assert.IsTrue(FBankSystem.SaveBankSystem(system).Success);

            IBankSystem read;
            // The name is looked up in different letter case, so the lookup is expected to ignore
            // case.
            Assert.IsTrue(FBankSystem.GetBankSystemByName("system TESTOWY", out read).Success);
            Assert.AreEqual(system.Id.GuidId, read.Id.GuidId);
            Assert.AreEqual("ALIOR - PLI", read.TransferOutFormat.FormatName);
            Assert.AreEqual(AliorMt940, read.StatementInFormat.Id.GuidId);
            Assert.AreEqual(50, read.MaximumTransfersQuantityInFile);

            Assert.IsTrue(FBankSystem.RemoveBankSystem(read.Id).Success);
            // After removal, the lookup still reports success but returns null.
            Assert.IsTrue(FBankSystem.GetBankSystem(read.Id, out read).Success);
            Assert.IsNull(read);
        }
    }
}
