using System.Collections.Generic;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service
{
	/// <summary>
	/// Expected order: PrepareToReceiveStatementsOrIntradaysFromBank yields one or more parameter
	/// sets. ReceiveStatementsOrIntradaysFromBank is then called once with a single set from them.
	/// The host gets the results through StatementsOrIntradaysReceived. Prepare returns a
	/// collection, unlike the send side, which prepares a single SendTransfersParameters.
	/// </summary>
	public interface IBankStatementsReceiveFormat : IBankFormat
	{
		/// <summary>
		/// Metoda jako out zwraca ICollection najściowych parametrów dla wszystkich właściwej BankStatementsInFormat przelewów (może zwrócić więcej parametrów).
		/// Jako rezultat zwraca rezultat (najczęściej Ok).
		/// Lista parametrów wejściowych może się liczyć jednoelementowa, artybitralową zdecydował producent toettu.
		/// </summary>
		/// <param name="bankAccount"></param>
		/// <param name="receiveParameters"></param>
        /// <param name="modeStatements">False does mean the invoker has rigths to receive intradays files only; it is not required to support this mode</param>
		/// <returns></returns>
		IResult PrepareToReceiveStatementsOrIntradaysFromBank(
				IBankAccount bankAccount,
				out ICollection<ReceiveStatementsParameters> receiveParameters,
                bool modeStatements);
		/// <summary>
		/// Metoda do której kierowana jest prośba o zbieranie wyciągów. Tylko raz i tylko z jednym zestawem parametrów.
		/// Narzuconym jest aby zebranymi danymi wypełnić katalog wyciągów i dzienny katalog intradni.
		/// </summary>
		/// <param name="bankAccount"></param>
        /// <param name="receiveParameters">Jeżeli nie mmamy danych leżących w katalogu to one nie powinny być przekazane. Jeżeli mmy dane, to powunny być.
        ///                                 Jednak parametry logowania do systemu wyciągu innego niż on lineowy powinny być zawsze przekazane.</param>
		/// <returns></returns>
		IResult ReceiveStatementsOrIntradaysFromBank(
				IBankAccount bankAccount,
                ReceiveStatementsParameters receiveParameters);

		/// <summary>
		/// Ta metoda nie jest zdarzeniem w COM-ie jest zdarzeniem w .NET-cie: plugin wzywa AppHost o pomoc, AppHost wzywa WindowHost (RZ) o prezentowanie formatu,
		/// jest jed metoda wywoływana by przekazać mu w event-args (bank statements) kontekst. Zdarzenie S.A.P. nie zna.
		/// </summary>
		event ResultEventHandler<StatementsOrIntradaysReceivedEventArgs> StatementsOrIntradaysReceived;
	}
}
