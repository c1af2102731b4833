using PrilaDex.Defs;
using System;
using System.Reflection;

namespace PrilaDex.BankTransfer.Service
{
  public static class BankTransferVersionInfo
  {
    /// <summary>
    /// Version of the assembly containing this class.
    /// </summary>
    public static Version GetVersion()
    {
      Assembly assemblyInfo = typeof(BankTransferVersionInfo).Assembly;
      if( assemblyInfo != null )
      {
        AssemblyName assemblyName = assemblyInfo.GetName();
        if( assemblyName != null )
          return assemblyName.Version;
      }

      // Fallback when the assembly name is unavailable.
      return new Version(1, 0, 0, 0);
    }
  }
}
