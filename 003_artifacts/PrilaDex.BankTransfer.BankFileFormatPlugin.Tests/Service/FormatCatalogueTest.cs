/*
 * Checks the plugin catalogue. Formats from both plugin assemblies must be listed once per id,
 * with fixed counts of statement and transfer formats in each assembly. Lookup by id must return a
 * format only when it is of the requested kind. Another test checks that
 * IgnoreAssemblyVersionScope resolves an already loaded assembly whatever version is asked for,
 * even after a satellite resource request has failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Tests
{
    [TestClass]
    public class FormatCatalogueTest
    {
        /// <summary>
        /// One transfer format id and one statement format id, used to check that lookup respects
        /// the kind.
        /// </summary>
        private static readonly Guid AliorPli = new Guid("{0AC26C50-B5B7-4ED7-A99A-E8DF59E61427}");
        private static readonly Guid AliorMt940 = new Guid("{C61500E3-902C-4406-B17C-FDD7E105C626}");

        [TestMethod]
        public void IgnoreAssemblyVersionScope_AfterASatelliteRequest_StillResolvesAnyVersion()
        {
            // The dynamic assembly exists only in this AppDomain, so any load by its name can only
            // be resolved against it.
            var loaded = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ScopeResolved"), AssemblyBuilderAccess.Run);
            using (new IgnoreAssemblyVersionScope())
            {
                // The satellite request is made first, so the next assert proves that a failed
                // resource lookup does not stop version-free resolution.
                Assert.ThrowsException<FileNotFoundException>(() => Assembly.Load("ScopeResolved.resources, Culture=pl"));
                Assert.AreSame(loaded, Assembly.Load("ScopeResolved, Version=2.0.0.0"));
            }
        }

        [TestMethod]
        public void GetBankFormats_FromBothPluginAssemblies_OneById()
        {
            ICollection<IBankFormat> formats;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormats(out formats).Success);
            // The number of distinct GuidIds must equal the number of formats, so no id appears
            // twice.
            Assert.AreEqual(formats.Count, formats.Select(f => f.Id.GuidId).Distinct().Count());

            // every format of both plugins listed: 002 (13 statement, 17 transfer), Beta (17 statement, 20 transfer)
            ICollection<IBankStatementsReceiveFormat> statementFormats;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormats(out statementFormats).Success);
            ICollection<IBankTransfersSendFormat> transferFormats;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormats(out transferFormats).Success);
            // Formats are counted by the name of the assembly that defines their type.
            Func<IEnumerable<IBankFormat>, string, int> count = (listed, plugin) => listed.Count(f => f.GetType().Assembly.GetName().Name == plugin);
            Assert.AreEqual(13, count(statementFormats, "PrilaDex.BankTransfer.BankFileFormatPlugin"));
            Assert.AreEqual(17, count(transferFormats, "PrilaDex.BankTransfer.BankFileFormatPlugin"));
            Assert.AreEqual(17, count(statementFormats, "PrilaDex.BankTransfer.BankFileFormatPlugin.Beta"));
            Assert.AreEqual(20, count(transferFormats, "PrilaDex.BankTransfer.BankFileFormatPlugin.Beta"));

            IBankTransfersSendFormat transferFormat;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormat(out transferFormat, new CIdentifier(AliorPli)).Success);
            Assert.AreEqual("ALIOR - PLI", transferFormat.FormatName);
            IBankStatementsReceiveFormat statementFormat;
            Assert.IsTrue(FBankFormatPlugin.GetBankFormat(out statementFormat, new CIdentifier(AliorMt940)).Success);
            Assert.AreEqual("PrilaDex.BankTransfer.BankFileFormatPlugin.Beta", statementFormat.GetType().Assembly.GetName().Name);

            // a format of the other kind, or an id no plugin has: none
            Assert.IsTrue(FBankFormatPlugin.GetBankFormat(out statementFormat, new CIdentifier(AliorPli)).Success);
            Assert.IsNull(statementFormat);
            Assert.IsTrue(FBankFormatPlugin.GetBankFormat(out transferFormat, new CIdentifier(Guid.NewGuid())).Success);
            Assert.IsNull(transferFormat);
        }
    }
}
