/*
 * Prepares the module once for the whole test assembly, the way a host would: static setup, a
 * server session, three service registrations, a logon, a saved company, then install and
 * initialization. Every step that returns a result is asserted, so a failure there fails the run
 * before the tests rely on it.
 */
using Lorvomex.PL.Common.eArchive.API.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PrilaDex.BankTransfer.Service;
using Symfonia.Authorization.Application.Interfaces;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.Company;
using Symfonia.Common.Users;
using Unity;

namespace PrilaDex.BankTransfer.Tests
{
    /// <summary>Does the ERP's part once for all tests, as the host example does: session, user, company, module installed and initialized.</summary>
    [TestClass]
    public static class TestHost
    {
        [AssemblyInitialize]
        public static void Start(TestContext context)
        {
            BankTransferModule.StaticConstruct();
            FCommonServer.OpenSession();
            FServiceLocator.Register<IClientConfig>(new ClientConfig());
            FServiceLocator.Register<IAuthSessionManager>(new AuthSessionManager());
            FServiceLocator.Register<IUnityContainer>(new UnityContainer());
            Assert.IsTrue(FLoginService.LogOn(1).Success);
            Assert.IsTrue(FCompany.SaveCompany(new CCompany { Name = "Firma testowa" }).Success);
            // Install runs inside this scope and its result is asserted before the scope is
            // disposed.
            using (new DatabaseCreatingScope())
            {
                var install = BankTransferModule.Install(new ModuleInstallParams());
                Assert.IsTrue(install.Success, install.ToString());
            }
            // Initialization comes only after a successful install; failures report the result's
            // text.
            var init = BankTransferModule.Initialize();
            Assert.IsTrue(init.Success, init.ToString());
        }
    }
}
