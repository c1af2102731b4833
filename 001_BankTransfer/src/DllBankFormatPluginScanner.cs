/*
 * Finds bank format plugin DLLs on disk, loads them and creates instances of the exported concrete
 * classes that implement IBankFormat, all during construction. GetBankPluginsFormats takes the
 * folders from GetPluginsPaths and passes them to GetBankFormats. That method feeds each DLL to
 * the path overload of LoadPluginBankFormats, and each loaded assembly then goes to the assembly
 * overload. Most errors are collected into IResult objects rather than thrown, one per DLL in
 * ResultsBankPlugin, keyed by full path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;
using Symfonia.Common.Defs;
using System.Threading.Tasks;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer;
using System.Xml.Serialization;

namespace PrilaDex.BankTransfer.Service
{
  #region BankFormatPluginScanner

  public class BankFormatPluginScanner
  {
    protected const string pluginSearchPattern = "*.dll";
    protected const string _BankFormatPlugins = "BankFormatPlugins";

    public List<IBankFormat> BankPluginFormats { get; private set; }
    /// <summary>
    /// Holds one result per DLL file seen, keyed by full path, including files that were refused or
    /// failed to load.
    /// </summary>
    public Dictionary<string, IResult> ResultsBankPlugin { get; set; } = new Dictionary<string, IResult>();

    public BankFormatPluginScanner()
    {
      BankPluginFormats = GetBankPluginsFormats();
    }

    /// <summary>
    /// Walks up from the given directory and returns the first child named exactly "Dependencies"
    /// that it finds, so the nearest one wins. For C:\App\bin\ it checks C:\App\bin, then C:\App,
    /// then C:\, and returns null after the root.
    /// </summary>
    static DirectoryInfo GetDependenciesDirectoryInfo(string pathExe)
    {
      for (var dirInfo = new DirectoryInfo(pathExe.TrimEnd(Path.DirectorySeparatorChar));
        dirInfo != null;
        dirInfo = dirInfo.Parent)
      {
        var dependenciesInfo = dirInfo.GetDirectories().FirstOrDefault(el => el.Name == "Dependencies");
        if (dependenciesInfo != null)
        {
          return dependenciesInfo;
        }
      }

      return null;
    }

    /// <summary>
    /// Collects folders named pluginSubfolderName that sit directly under any "Plugins" folder at
    /// any depth inside Dependencies, e.g. Dependencies\Tools\Plugins\BankFormatPlugins. The list
    /// is empty when nothing matches.
    /// </summary>
    static List<string> GetPluginsPathsInDependencies(string pathExe, string pluginSubfolderName)
    {
      List<DirectoryInfo> pluginInfos = new List<DirectoryInfo>();

      var dependencies = GetDependenciesDirectoryInfo(pathExe);
      if (dependencies != null)
      {
        foreach (var pluginsInfo in dependencies.GetDirectories("Plugins", SearchOption.AllDirectories))
        {
          pluginInfos.AddRange(pluginsInfo.GetDirectories(pluginSubfolderName, SearchOption.TopDirectoryOnly));
        }
      }

      return pluginInfos.Select(p => p.FullName).ToList();
    }

    /// <summary>
    /// Returns true only when AssemblyResolver.xml is in the application base directory. It is
    /// virtual so a subclass can turn the Dependencies search off.
    /// </summary>
    protected virtual bool IncludeDependencies()
    {
      return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AssemblyResolver.xml"));
    }

    /// <summary>
    /// Uses exactly one source, in priority order: the local Plugins\BankFormatPlugins folder, then
    /// the Dependencies search, then a versioned common files folder (the x86 one on a 64-bit OS).
    /// Only the last path is added without an existence check; GetBankFormats skips missing
    /// folders.
    /// </summary>
    private List<string> GetPluginsPaths()
    {
      List<string> listPath = new List<string>();

      var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", _BankFormatPlugins);
      if (Directory.Exists(filePath))
      {
        listPath.Add(filePath);
      }
      else if (IncludeDependencies())
      {
         listPath.AddRange(GetPluginsPathsInDependencies(AppDomain.CurrentDomain.BaseDirectory,
           _BankFormatPlugins));
      }
      else
      {
        var version = BankTransferVersionInfo.GetVersion();

        listPath.Add(
          System.IO.Path.Combine(
            System.Environment.GetFolderPath(Environment.Is64BitOperatingSystem
              ? Environment.SpecialFolder.CommonProgramFilesX86
              : Environment.SpecialFolder.CommonProgramFiles),
            FConfig.ConfigurationProductCompanyName,
            FConfig.ConfigBusinessLine,
            "BankTransfer_" + version.ToString(), _BankFormatPlugins));
      }

      return listPath;
    }

    /// <summary>
    /// Runs the scan on a thread-pool task and blocks until it finishes.
    /// </summary>
    public List<IBankFormat> GetBankPluginsFormats()
    {
      // The call to Result blocks until the task completes. This is better
      // than calling Wait(), because if the task fails then the exception
      // will be re-thrown by Result wrapped in an AggregateException.
      var bankFormatPlugins = Task.Run<List<IBankFormat>>(() => GetBankFormats(GetPluginsPaths()))?.Result
        ?? new List<IBankFormat>();

      return bankFormatPlugins;
    }

    /// <summary>
    /// The file-name map is shared across all folders, so a DLL whose name was already loaded from
    /// an earlier folder is refused as a copy.
    /// </summary>
    private List<IBankFormat> GetBankFormats(List<string> bankFormatPluginsPaths)
    {
      var bankFormatPlugins = new List<IBankFormat>();
      var bankFormatPluginsLoaded = new Dictionary<string, string>();

      foreach (var bankFormatPluginPath in bankFormatPluginsPaths)
      {
        if (Directory.Exists(bankFormatPluginPath))
        {
          foreach (var dll in Directory.GetFiles(bankFormatPluginPath, pluginSearchPattern, SearchOption.TopDirectoryOnly))
          {
            ResultsBankPlugin.Add(dll, LoadPluginBankFormats(bankFormatPlugins, dll, bankFormatPluginsLoaded));
          }
        }
      }

      return bankFormatPlugins;
    }

    /// <summary>
    /// Load failures become result errors that carry the message, the inner message and the
    /// original exception, so one bad file does not stop the scan.
    /// </summary>
    private IResult LoadPluginBankFormats(List<IBankFormat> bankFormats, string dllPathAndFile,
      Dictionary<string, string> bankFormatPluginsLoaded = null)
    {
      var result = new CResult("Ładowanie pluginów z '" + dllPathAndFile + "'");
      string dllFile = System.IO.Path.GetFileName(dllPathAndFile);

      var pathLoadedDll = default(string);

      if (bankFormatPluginsLoaded != null && bankFormatPluginsLoaded.TryGetValue(dllFile, out pathLoadedDll))
      {
        result.Add(new Exception("Próba załadowania kopii biblioteki:\r\n'" + dllPathAndFile
          + "' \r\nTa biblioteka została już załadowana z lokacji: \r\n'" + pathLoadedDll + "'"));
      }
      else
      {
        try
        {
          var pluginAssembly = Assembly.LoadFrom(dllPathAndFile);
          if (pluginAssembly != null)
          {
            // The file name is recorded only after a successful load, so a file that failed does
            // not block a file of the same name in a later folder.
            bankFormatPluginsLoaded?.Add(dllFile, dllPathAndFile);

            result.Append(LoadPluginBankFormats(bankFormats, pluginAssembly));
          }
          else
          {
            result.Add(new Exception("Nie udało się załadować biblioteki: \r\n'" + dllPathAndFile + "'"));
          }
        }
        catch (Exception exc)
        {
          result.Add(new Exception("Nie można załadować biblioteki:\r\n'" + dllPathAndFile + "' \r\n" 
            + exc.Message + " \r\n" + exc.InnerException?.Message, exc));
        }
      }

      return result;
    }

    /// <summary>
    /// Each matching type is created in its own try block, so one failing constructor does not skip
    /// the rest. A format whose Id.GuidId matches one already loaded anywhere in the scan is
    /// reported and dropped, so the first one loaded wins.
    /// </summary>
    private IResult LoadPluginBankFormats(List<IBankFormat> bankFormats, Assembly pluginAssembly)
    {
      var result = new CResult("Ładowanie pluginów z '" + pluginAssembly?.FullName + "' ");

      try
      {
        using (new IgnoreAssemblyVersionScope())
        {
          // Matching is by simple interface name, so a type that implements an unrelated interface
          // of the same name passes the test but then fails the as-cast and is reported.
          string pluginTypeName = typeof(IBankFormat).Name;

          Type[] types = new Type[0];

          try
          {
            // On failure the empty array leaves the loop below with nothing to do.
            types = pluginAssembly.GetExportedTypes();
          }
          catch (Exception exc)
          {
            result.Add(new Exception("Nie można pobrać typów z biblioteki: "
              + exc.Message + " \r\n" + exc.InnerException?.Message, exc));
          }

          foreach (var type in types)
          {
            // Ignore abstract and clases that cannot be instantiated.
            if ((type.GetInterface(pluginTypeName) != null) && !type.IsAbstract && type.IsClass)
            {
              // InvokeMember with CreateInstance and no arguments calls the public parameterless
              // constructor; a type without one throws into the catch below.
              try
              {
                // Instantiate plugin
                var plugin = type.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null) as IBankFormat;
                if (plugin == null)
                {
                  result.Add(new Exception("Błąd instancjonowania formatu: '" + type.FullName + "'"));
                }
                else
                {
                  // check if, formatId an plugin.FormatId are the same
                  var existingBackPluginId = bankFormats.FirstOrDefault((f) => (f.Id.GuidId.Equals(plugin.Id.GuidId)));

                  if (existingBackPluginId == null)
                  {
                    bankFormats.Add(plugin);
                  }
                  else
                  {
                    result.Add(new Exception("Format '" + type.FullName + "'  '" + plugin.FormatName
                      + "' \r\nnie zostanie załadowany ponieważ jego GUID jest identyczny z załadowanym już formatem \r\n'"
                      + existingBackPluginId.GetType().FullName + "'  '" + existingBackPluginId.FormatName + "'"));
                  }
                }
              }
              catch (Exception exc)
              {
                result.Add(new Exception("Błąd instancjonowania formatu: '" + type.FullName + "' - " + exc.Message, exc));
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        result.Add(new Exception("Problem z ładowaniem pluginu: " + exc.Message + " \r\n" + exc.InnerException?.Message, exc));
      }

      return result;
    }
  }

  /// <summary>
  /// Never searches Dependencies, so a missing local folder leads straight to the common files
  /// folder.
  /// </summary>
  public class BankFormatPluginScannerKIP : BankFormatPluginScanner
  {
    protected override bool IncludeDependencies()
    {
      return false;
    }
  }

  #endregion BankFormatPluginScanner


}
