/*
 * Defines a serializable bank-transfer warning; the params constructor formats the message with
 * its arguments through SCTUtility before handing it to SCTWarning.
 */
using System;
using System.Runtime.Serialization;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	[Serializable]
	public class BankTransferWarning : SCTWarning
	{
		public BankTransferWarning(string message)
			: base(message)
		{
		}

		public BankTransferWarning(string msg, params object[] args)
			: base(SCTUtility.FormatString(msg, args))
		{
		}

		protected BankTransferWarning(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
