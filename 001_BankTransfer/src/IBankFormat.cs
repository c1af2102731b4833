using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	/// <summary>
	/// Every send and receive format derives from this, so FormatName and BankName are available on
	/// any format a bank system holds.
	/// </summary>
	public interface IBankFormat : IIdentifiable
	{
		/// <summary>
		/// A name of the format is not the same as a name of plugin; Plugin puts the format into service catalog for every BANK_NEW_FORMAT according to registry node: 
        ///  <FindBanksPlugin>
        ///    <aFormat Name="Format 1" />
        ///    <aFormat Name="Format 2" />
        ///    <aFormat Name="Format 3" />
        ///  </FindBanksPlugin>
		/// </summary>
		string FormatName { get; }
		/// <summary>
		/// A name of the bank, the FormatName pair in the service is unique
		/// </summary>
		string BankName { get; }
	}
}
