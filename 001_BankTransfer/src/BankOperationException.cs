/*
 * Defines the bank operation exceptions, which derive from BankTransferException so a handler for
 * that type also catches them. The three subclasses report refused deletions: of a document that
 * is not a bank operation, and of an operation linked to a bank transfer or to a bank statement.
 * Each subclass has a public parameterless constructor with a fixed Polish message, internal
 * constructors whose {0} and {1} placeholders are filled from their arguments, and a protected
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	[Serializable]
	public class BankOperationException : BankTransferException
	{
		public BankOperationException()
		{
		}
		public BankOperationException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// The message reaches the base only after SCTUtility.FormatString has applied args to msg,
		/// so callers pass placeholders such as {0} separately from their values.
		/// </summary>
		public BankOperationException(string msg, params object[] args)
			: base(SCTUtility.FormatString(msg, args))
		{
		}

		/// <summary>
		/// Deserialization of a [Serializable] exception calls this constructor, which hands the
		/// stored state to the base class.
		/// </summary>
		protected BankOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
	[Serializable]
	public class BadDocToDeleteTypeException : BankOperationException
	{
		public BadDocToDeleteTypeException() : base("Serwis operacji bankowych nie może usunąć dokumentu, który nie jest operacją bankową")
		{
		}

		/// <summary>
		/// The identifier fills {0}, so the message names the document that is not a bank
		/// operation.
		/// </summary>
		internal BadDocToDeleteTypeException(IIdentifier id) : base("Serwis operacji bankowych nie może usunąć dokumentu o identyfikatorze {0}, gdyż nie jest on operacją bankową", id)
		{
		}

		protected BadDocToDeleteTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
	[Serializable]
	public class DeleteOperLinkedWithTransferException : BankOperationException
	{
		public DeleteOperLinkedWithTransferException() : base("Operacja powiązana z przelewem bankowym nie może być usunięta")
		{
		}

		internal DeleteOperLinkedWithTransferException(IIdentifier id) : base("Operacja o identyfikatorze {0} jest powiązana z przelewem bankowym i nie może być usunięta", id)
		{
		}

		/// <summary>
		/// The operation number fills {0} and starts the message, and the transfer number fills
		/// {1}.
		/// </summary>
		internal DeleteOperLinkedWithTransferException(string operationNumber, string transferNumber)
			: base("{0} jest powiązana z przelewem bankowym {1} i nie może być usunięta", operationNumber, transferNumber)
		{
		}

		protected DeleteOperLinkedWithTransferException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
	[Serializable]
	public class DeleteOperLinkedWithStatementException : BankOperationException
	{
		public DeleteOperLinkedWithStatementException() : base("Operacja powiązana z wyciągiem bankowym nie może być usunięta")
		{
		}
		internal DeleteOperLinkedWithStatementException(IIdentifier id) : base("Operacja o identyfikatorze {0} jest powiązana z wyciągiem bankowym i nie może być usunięta", id)
		{
		}

		protected DeleteOperLinkedWithStatementException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		/// <summary>
		/// Like the transfer variant, but {1} takes the number of the statement that is linked to
		/// the operation.
		/// </summary>
		internal DeleteOperLinkedWithStatementException(string operationNumber, string statementNumber)
			: base("{0} jest powiązana z wyciągiem bankowym nr {1} i nie może być usunięta", operationNumber, statementNumber)
		{
		}
	}
}
