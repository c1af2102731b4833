using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.BankTransfer.BankFileFormatPlugin;
using PrilaDex.BankTransfer.Service;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;

namespace BankTransferHost
{
    /// <summary>The online bank service (the converter, see README): its formats; transfers go through it with `send`.</summary>
    internal static partial class Program
    {
        static partial void RegisterBankServiceCommands()
        {
            // the ERP's main thread is a UI thread: FBankFormatPlugin waits for the sign-in token on its dispatcher
            UiSynchronizationContext.Install();

            // service on|off: the ERP parameter that turns the online bank service on (EP_BankTransferLogToCloud)
            Commands["service"] = args =>
            {
                bool on = args.Length > 0 && args[0] == "on";
                PrilaDex.Tools.ParametersService.SetParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferLogToCloud, on);
                FBankFormatPlugin.RegisteredBankServiceFormatsGetDateTime = DateTime.MinValue;
                Console.WriteLine("serwis bankowy: " + (on ? "włączony" : "wyłączony") + ", adres: " + BankService.Instance.BaseApiUrl);
            };

            // service-formats: the transfer formats of the service (from its compatibility matrix), beside the plugin formats
            Commands["service-formats"] = args =>
            {
                Print("formaty przelewów", FBankFormatPlugin.GetBankFormats<IBankTransferFileFormat>(out ICollection<IBankTransferFileFormat> formats));
                var service = formats.OfType<Export_BankService>().ToList();
                foreach (var f in service)
                    Console.WriteLine("  " + f.Id.GuidId + "  " + f.BankName + " | " + f.FormatName + " | bank: " + f.BankServiceBankName + ", format: " + f.BankServiceFormatName + ", wersja: " + f.Version);
                Console.WriteLine("formatów serwisu: " + service.Count + ", formatów wtyczek: " + (formats.Count - service.Count));
            };
        }
    }
}
