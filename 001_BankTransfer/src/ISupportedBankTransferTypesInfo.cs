using System;
using System.Collections.Generic;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	/// <summary>
	/// IBankTransembleSupportFormat says only abount one supported type of desired transfer orders
	/// Big check: transfer type check in both bankAccount.XmlImport and BankTransember.XmlImpor in TYpesModel can be turned off
	/// The tip is to not return many types in comparison to only one type, because user supports no transember attemption in such case.
	/// So BankTransemble format must support TYpesModel all bank order transfers
	/// </summary>
	public interface ISupportedBankTransferTypesInfo
	{
		/// <summary>
		/// This interface does not derive from IBankFormat, so a format advertises its transfer
		/// types only by also implementing it.
		/// </summary>
		IEnumerable<Type> SupportedBankTransferTypes { get; }
	}
}
