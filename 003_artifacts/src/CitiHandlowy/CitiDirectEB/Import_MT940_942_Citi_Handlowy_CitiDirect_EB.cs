using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrilaDex.BankTransfer.Service;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.CitiHandlowy.CitiDirectEB
{
	/// <summary>
	///    Implementacja interfejsu wtyczki na potrzeby odczytu plików wyciągów zgodnych z CitiDirect EB ans MT940/MT942
	/// </summary>
	public class Import_MT940_942_Citi_Handlowy_CitiDirect_EB : Import_MT940_Base, IBankStatementFileFormat
	{
		public virtual string FormatName
		{
			get { return "CitiDirect EB - MT940 (Beta)"; }
		}

		public string BankName
		{
			get { return "Bank Handlowy w Warszawie SA - Citi Handlowy"; }
		}

		public override string[] BankSystemComplements
		{
			get
			{
				return new string[] { " (Beta)" };
			}
		}

		/// <summary>
		/// A fixed GUID identifies this format. The Id setter ignores any value assigned to it.
		/// </summary>
		private Guid formatGuid = new Guid("{a9e15256-82c9-4e2e-8768-27a72e8e9921}");

		public Import_MT940_942_Citi_Handlowy_CitiDirect_EB()
		{
			parser86 = new Field86Parser_CitiHandlowy();
			parser61 = new Field61Parser_CitiHandlowy();

			SourceEncoding = Encoding.GetEncoding(1250);
			GuessSourceEncoding = true;
		}

		/// <summary>
		/// Intraday (MT942) files are not read by this format.
		/// </summary>
		public override bool CanReadIntraDay()
		{
			return false;
		}

		#region IIdentifiable Members
		public virtual Symfonia.Common.Defs.IIdentifier Id
		{
			get
			{
				return new Symfonia.Common.Defs.CIdentifier(formatGuid);
			}
			set
			{
			}
		}
		#endregion

		/// <summary>
		/// Macierz rozpoznawania operacji na rachunku VAT
		/// </summary>
		/// <param name="bankOperations"></param>
		/// <returns></returns>
		protected override List<Tuple<BankOperationDocument, BankOperationDocument>> FindCoupleSplitPaymentOperations(ICollection<BankOperationDocument> bankOperations)
		{
			// Operations with these GVC codes are treated only as the secondary (VAT account) side
			// of a pair.
			var splitPaymentSecondaryGVC = new[]
			{
				 // Ze względu na to, że operacje są wprowadzane ręcznie,
				 // posiadają identyczny kod GVC, model pozostawiono ramowy z możliwością modyfikacji
				510, // Przelew wewnętrzny, podatki-księgowość
				511 // Przelew wewnętrzny, obsługa kredytów
			};

			// Self-join on invoice number. Because the primary must not have a secondary code, an
			// operation never pairs with itself or with another secondary. One primary can still
			// pair with several matching secondaries.
			return bankOperations
				.Join(bankOperations, primary => primary.VatTransferInvoiceNumber, secondary => secondary.VatTransferInvoiceNumber, (primary, secondary) => new { primary, secondary })
				.Where(i =>
					// Operacja na rachunku VAT jest przelewem dowolnym SPLIT-PAYMENT, 
					// w którym deklarowany jest payment (NIP rachunku kontrahenta oraz numer faktury nie może być pusty).
					// W pierwszej operacji numer NIP kontrahenta jest taki sam z tym w drugiej operacji - nie sprawdzam, czy nie jest pusty - to już zostc się sprawdzi za pomocą poprzedniego warunku.
					i.primary.VatTransferNIP == i.secondary.VatTransferNIP &&
					!string.IsNullOrEmpty(i.primary.VatTransferInvoiceNumber) &&
					!string.IsNullOrEmpty(i.primary.VatTransferNIP) &&
					i.primary.AccountingDate == i.secondary.AccountingDate && 
					i.primary.ClientAccount == i.secondary.ClientAccount && 
					i.primary.BankReference == i.secondary.BankReference && // Sprawdzone. Potwierdza, że opracja została wykonana jedną dyspozycją z banku. 
					!splitPaymentSecondaryGVC.Contains(i.primary.OperationCodeGVC) && // optymalizacja, by nie powtarzać testów dwa razy tylko dla splitPaymentSecondaryGVC
					splitPaymentSecondaryGVC.Contains(i.secondary.OperationCodeGVC))
				.Select(i => new Tuple<BankOperationDocument, BankOperationDocument>(i.primary, i.secondary))
				.ToList();
		}
	}
}
