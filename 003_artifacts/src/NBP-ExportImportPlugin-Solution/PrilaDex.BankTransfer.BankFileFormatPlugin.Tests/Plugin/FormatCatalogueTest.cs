using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Tests
{
    [TestClass]
    public class FormatCatalogueTest
    {
        [TestMethod]
        public void PluginFormats_AreFoundWithTheirOwnIds()
        {
            var formats = typeof(Export_Delimited_Base).Assembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IBankFormat).IsAssignableFrom(t))
                .Select(t => (IBankFormat)Activator.CreateInstance(t))
                .ToList();

            Assert.AreEqual(13, formats.OfType<IBankStatementsReceiveFormat>().Count());
            Assert.AreEqual(17, formats.OfType<IBankTransfersSendFormat>().Count());
            Assert.AreEqual(30, formats.Select(f => f.Id.GuidId).Distinct().Count());
            Assert.AreEqual(new Guid("0C259DB3-CA03-4755-A977-1BD0186946C8"),
                            formats.Single(f => f.FormatName == "mBank (BRE) - PLI").Id.GuidId);
        }
    }
}
