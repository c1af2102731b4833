/*
 * Defines BankTransferException, the SCTException-based root for bank transfer errors, and two
 * specific errors. One reports a transfer whose state is undetermined, and the other rejects
 * marking a transfer as refused by the bank unless it is in the Sent state. Messages with
 * placeholders are built by SCTUtility.FormatString from a format string and its arguments.
 */
using System;
using System.Runtime.Serialization;
using static PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	[Serializable]
	public class BankTransferException : SCTException
	{
		public BankTransferException()
		{
		}
		public BankTransferException(string message)
			: base(message)
		{
		}

		public BankTransferException(string msg, params object[] args)
			: base(SCTUtility.FormatString(msg, args))
		{
		}

		/// <summary>
		/// The causing exception comes first and the message second, which is the reverse of the
		/// usual .NET order.
		/// </summary>
		public BankTransferException(Exception innerException, string message)
			: base(innerException, message)
		{
		}

		protected BankTransferException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class BTInternalStateEmptyException : BankTransferException
	{
		/// <summary>
		/// The document identifier fills {0} in the message about the undetermined state.
		/// </summary>
		public BTInternalStateEmptyException(IIdentifier documentId) : base("Stan przelewu o identyfikatorze {0} jest nieokreślony", documentId)
		{
		}

		protected BTInternalStateEmptyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class BTWrondStateToBankRejectException : BankTransferException
	{
		/// <summary>
		/// The document fills {0}, and {1} takes the name of the statically imported Sent status,
		/// which is the state the transfer needed to be in.
		/// </summary>
		public BTWrondStateToBankRejectException(BankTransferDocument doc) : base("Nie można oznaczyć przelewu '{0}' jako odrzucony przez bank, gdyż nie jest w stanie '{1}'", doc, Sent.Name)
		{
		}

		protected BTWrondStateToBankRejectException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
