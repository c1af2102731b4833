/*
 * While an instance lives, failed assembly loads in the current AppDomain are resolved by simple
 * name only, ignoring the requested version. The constructor attaches the handler and Dispose
 * detaches it, so wrap the loading code in a using block.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PrilaDex.BankTransfer.Service
{
    public class IgnoreAssemblyVersionScope : IDisposable
    {
        public IgnoreAssemblyVersionScope()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Detached during the call so that Assembly.Load below cannot re-enter this handler;
            // the finally block reattaches it.
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            try
            {
                var name = new AssemblyName(args.Name);
                if (name.Name.EndsWith(".resources", StringComparison.Ordinal))
                {
                    return null;
                }
                // Prefers an already loaded assembly with the same simple name, whatever its
                // version.
                var loadedAssembly = AppDomain.CurrentDomain
                    .GetAssemblies()
                    .FirstOrDefault(i => string.Equals(i.GetName().Name, name.Name));

                if (loadedAssembly == null)
                {
                    loadedAssembly = Assembly.Load(name.Name);
                }

                return loadedAssembly;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            }
        }
    }
}
