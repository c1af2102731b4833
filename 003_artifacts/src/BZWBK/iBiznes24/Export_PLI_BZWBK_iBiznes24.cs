using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin.Beta.BZWBK.iBiznes24
{
	/// <summary>
	/// Implementacja eksportu plików przelewów BZWBK iBiznes24 
	/// </summary>
	public class Export_PLI_BZWBK_iBiznes24 : Export_PLI_Base
	{
		protected const string formatName = "BZ-WBK iBiznes24 - PLI";
		/// <summary>
		/// Id always returns this Guid; its setter ignores the value.
		/// </summary>
		private readonly Guid formatGuid = new Guid("{F0C75A9D-A25F-491E-A941-9C6D124F6ECA}");

		public Export_PLI_BZWBK_iBiznes24()
		{						
			// Files are written in the Windows-1250 code page.
			TargetEncoding = System.Text.Encoding.GetEncoding(1250);
            // Code "42" is written as the additional transfer type of a split-payment transfer.
            AdditionalTransferTypeSplitPayment = "42";
		}

		public override string[] FileNameExtensions
		{
			get
			{
                return new[] { ".PLI" };
			}
		}

		public IIdentifier Id
		{
			get
			{
				return new CIdentifier(formatGuid);
			}
			set
			{
			}
		}

		public override string FormatName
		{
			get
			{
				// Gives "BZ-WBK iBiznes24 - PLI (Beta)".
				return String.Join(" ", new[] { formatName, "(Beta)" });
			}
		}

		public override string BankName
		{
			get
			{
				return "Bank Zachodni WBK SA";
			}
		}

		/// <summary>
		/// Ogłasza nazwy obsługiwanych wariantów formatu, w porządku preferowanym
		/// </summary>
		/// <returns>Lista nazw obsługiwanych wariantów formatu w porządku preferowanym</returns>
		public override string[] BankSystemComplements
		{
			get
			{
				// The leading space is part of the complement.
				return new string[] { " (Beta)" };
			}
		}

		#region Exporting methods
		/// <summary>
		/// Rejestruje wykonanie eksportu pojedynczego przelewu zwykłego, który jest zapisywany do pliku zgodnego z formatem
		/// </summary>
		/// <param name="document">Dokument reprezentujący przelew zwykły</param>
		/// <returns>Wynik realizacji</returns>
		public override IResult ExportBankTransferPlainDocument(BankTransferPlainDocument document)
		{
			CResult result = new CResult("Eksport przelewów zwykłych do pliku PLI");
			// Failures, including validation errors from the details formatters, are added to the
			// result, not thrown to the caller.
			try
			{
				var transferType = "110"; // przelew zwykły
				// A VAT transfer gets the split-payment code; any other plain transfer gets
				// AdditionalTransferTypePlain.
				var additionalTransferType = document.VatTransfer ? AdditionalTransferTypeSplitPayment : AdditionalTransferTypePlain;
				// Fields are written in the fixed order of the PLI record. The amount is written
				// in hundredths, rounded away from zero: 1234.565 gives 123456.5 and is written as
				// 123457.
				ExportBankTransferPattern(document, transferType, additionalTransferType, FormatTransferDetailsForPlain);
			}				
			catch (Exception ex)
			{
				result.Add(ex);
			}

			return result;
		}

	  /// <summary>
    /// Rejestruje wykonanie eksportu pojedynczego przelewu US, który jest zapisywany do pliku zgodnego z formatem
    /// </summary>
    /// <param name="document">Dokument reprezentujący przelew US</param>
    /// <returns>Wynik realizacji</returns>
    public override IResult ExportBankTransferUsDocument(BankTransferUsDocument document)
		{
			CResult result = new CResult("Eksport przelewów US do pliku PLI");
			try
			{
				// US transfers share type 110 with plain ones. They differ only in
				// AdditionalTransferTypeUS and in their details.
				var transferType = "110"; // przelew zwykły
				ExportBankTransferPattern(document, transferType, AdditionalTransferTypeUS, FormatTransferDetailsForUS);
			}
			catch (Exception ex)
			{
				result.Add(ex);
			}

			return result;
		}

		/// <summary>
		/// Rejestruje wykonanie eksportu pojedynczego przelewu ZUS, który jest zapisywany do pliku zgodnego z formatem
		/// </summary>
		/// <param name="document">Dokument reprezentujący przelew ZUS</param>
		/// <returns>Wynik realizacji</returns>
    public override IResult ExportBankTransferZusDocument(BankTransferZusDocument document)
		{
			CResult result = new CResult("Eksport przelewów ZUS do pliku PLI");
			try
			{
				var transferType = "120"; // przelew ZUS
				ExportBankTransferPattern(document, transferType, AdditionalTransferTypeZUS, FormatTransferDetailsForZUS);
			}
			catch (Exception ex)
			{
				result.Add(ex);
			}

			return result;
		}

		#region Helper methods

		/// <summary>
		/// Metoda zapisująca przelew zgodny w formatem PLI
		/// </summary>
		/// <param name="document">Dokument reprezentujący przelew</param>
		/// <param name="transferType"></param>
		/// <param name="additionalTransferType"></param>
		/// <param name="DetailsFormatter">Pole odpowiedzialne za formatowanie za format szczegółów przelewu</param>
		private void ExportBankTransferPattern(BankTransferDocument document, string transferType, string additionalTransferType, Func<BankTransferDocument, string> DetailsFormatter)
		{
			// TransferType
			// Typ przelewu == 110 - przelewy zwykłe, 120 - przelewy podatkowe i celne, 
			WriteNumericField(transferType);
			// Transfer Date
			//data realizacji w formacie YYYYMMDD
			WriteNumericField(document.RealizationDate.ToString("yyyyMMdd"));
			// Transfer Amount
			// kwota przelewu bez znaków oddzielających, wyrównywana do prawej, uzupełniana z lewej zerami
			WriteNumericField(((long)Math.Round(document.Amount * 100, MidpointRounding.AwayFromZero)).ToString());
			// Transfer Currency
			WriteEmptyField();
			// Data waluty - nie używane
			WriteEmptyField();
			// Payer Account
			WriteStringField(document.Principal.Account);
			// Recipient Account
			WriteStringField(document.Recipient.Account);
			// Payer address
			WriteStringField(FormatAddress(document.Principal));
			// Recipient Address
			WriteStringField(FormatAddress(document.Recipient));
			// Identyfikator Transakcji - do uzupełnienia bezpośrednio w banku
			WriteEmptyField();
			// Referencje należności
			WriteEmptyField();
			// Transfer Details
			WriteStringField(DetailsFormatter(document));
			// Właściwości dodatkowe przelewu - nie używane
			WriteStringField("");
			// Wersja przelewu - nie używane
			WriteStringField("");
			// Typ przelewu dodatkowego - możliwość zaznaczenia przelewu podzielonej płatności VAT
			WriteStringField(additionalTransferType);
			// Płatnik IBAN - początek płatnika, koniec płatnika, IBAN odbiorcy, nazwa odbiorcy
			WriteStringField(GetAdditionalInfo(document, 1));

			// Wypełnienie spacjami do wymaganej długości
			// Blok o rozmiarze 48 bajtów przeznaczony na informacje unikatowe dla danego banku. 
			// Jeżeli informacje unikatowe nie są wymagane, to pole należy wypełnić znakami spacji.
			WriteString("");

			// Each record ends with EndOfRecord and is flushed, so every exported transfer reaches
			// the writer's target on its own.
			TextWriter.Write(EndOfRecord);
			TextWriter.Flush();
		}

		/// <summary>
		/// Wpisuje do pliku PLI puste pole 
		/// </summary>
		private void WriteEmptyField()
		{
			// An empty field is only the separator.
			TextWriter.Write(FieldSeparator);
		}

		/// <summary>
		/// Wpisuje do pliku PLI pole niezawierające tekstu
		/// </summary>
		/// <param name="fieldValue">Wpisywana wartość</param>
		private void WriteNumericField(string fieldValue)
		{
			WriteDigits(fieldValue);
			TextWriter.Write(FieldSeparator);
		}

		/// <summary>
		/// Wpisuje do pliku PLI pole zawierające tekst
		/// </summary>
		/// <param name="fieldValue">Wpisywana wartość</param>
		private void WriteStringField(string fieldValue)
		{
			WriteString(fieldValue);
			TextWriter.Write(FieldSeparator);
		}

		/// <summary>
		/// Metoda zwraca niezbędne dane dot. adresu beneficjenta - maksymalny rozmiar to 35 znaków x 4 wiersze
		/// </summary>
		/// <param name="subject">Dane o beneficjencie</param>
		/// <returns>Format adresu</returns>
		private string FormatAddress(BankTransferDocument.Subject subject)
		{
			// Builds up to three lines: name, street, and postcode with place. Each is cut to its
			// first 35-character piece, and blank parts are skipped.
			const int charactersInLine = 35;
			const int lineNumber = 4;
			List<string> lines = new List<string>();

			if (!String.IsNullOrWhiteSpace(subject.Name))
			{
				lines.Add(subject.Name.Split(charactersInLine)[0]);
			}

			if (!String.IsNullOrWhiteSpace(subject.Street))
			{
				lines.Add(subject.Street.Split(charactersInLine)[0]);
			}
		
			var postcode = String.IsNullOrWhiteSpace(subject.PostCode) ? "" : PostcodeWithDash(subject.PostCode);
			var place = String.IsNullOrWhiteSpace(subject.Place) ? "" : subject.Place;
			// The space is added only when a postcode is present, so a place alone has no leading
			// space. A postcode alone keeps a trailing space.
			var space = String.IsNullOrWhiteSpace(subject.PostCode) ? "" : " ";
            var result = postcode + space + place;
			if (!String.IsNullOrWhiteSpace(result))
			{
				lines.Add(result.Split(charactersInLine)[0]);
			}

			// At most lineNumber lines are joined with LineSeparator.
			return String.Join(LineSeparator, lines.ToArray(), 0, lines.Count > lineNumber ? lineNumber : lines.Count);
		}
		
	  /// <summary>
    /// Metoda odpowiedzialna za formatowanie szczegółów zwykłego przelewu
    /// </summary>
    /// <param name="document">Dokument reprezentujący przelew zwykły</param>
    /// <returns>Format detali przelewu</returns>
    private string FormatTransferDetailsForPlain(BankTransferDocument document)
		{
			var plainDocument = document as BankTransferPlainDocument;
			// The title is limited to 4 lines of 35 characters.
			return PrepareTitle(plainDocument, 4, 35, true);
		}

	  /// <summary>
    /// Metoda odpowiedzialna za formatowanie szczegółów przelewu US
    /// </summary>
    /// <param name="document">Dokument reprezentujący przelew US</param>
    /// <returns>Format detali przelewu</returns>
    /// <exception cref="Symfonia.Common.Defs.ObjectValidationException">Brak identyfikatora płatnika, okresu rozliczenia lub symbolu deklaracji</exception>
    private string FormatTransferDetailsForUS(BankTransferDocument document)
		{
			var usDocument = document as BankTransferUsDocument;
      // The first missing value throws, so later checks are not reached.
      if (String.IsNullOrWhiteSpace(usDocument.PrincipalIdentifierType))
      {
          throw new ObjectValidationException("Brak typu identyfikatora płatnika", "PrincipalIdentifierType");
      }

      if (String.IsNullOrWhiteSpace(usDocument.PrincipalIdentifier))
      {
          throw new ObjectValidationException("Brak identyfikatora płatnika", "PrincipalIdentifier");
      }
			
			if (String.IsNullOrWhiteSpace(usDocument.PeriodType.PeriodValue))
			{
          throw new ObjectValidationException("Brak zdefiniowanego okresu rozliczenia", "PeriodValue");
			}

			if (String.IsNullOrWhiteSpace(usDocument.FormSymbol))
			{
          throw new ObjectValidationException("Brak zdefiniowanego symbolu deklaracji", "FormSymbol");
			}
			
			// With type "N" and identifier "123" this starts "/TI/N123/OKR/".
			var result = "/TI/" + usDocument.PrincipalIdentifierType + usDocument.PrincipalIdentifier;
			result += "/OKR/" + usDocument.PeriodType.PeriodValue;
			result += "/SFP/" + usDocument.FormSymbol;

      if (!String.IsNullOrWhiteSpace(usDocument.Description))
			{
				// The description is cut to 35 characters before it is appended.
				result += "/TXT/" + usDocument.Description.Split(35)[0];
			}

			// The whole text is then split into 35-character pieces, so a section can run across
			// two lines.
			return String.Join(LineSeparator, result.Split(35));
		}

    /// <summary>
    /// Metoda odpowiedzialna za formatowanie szczegółów przelewu ZUS
    /// </summary>
    /// <param name="document">Dokument reprezentujący przelew ZUS</param>
    /// <returns>Format detali przelewu</returns>
    /// <exception cref="Symfonia.Common.Defs.ObjectValidationException">Brak NIP, identyfikatora płatnika, numeru deklaracji lub wymaganego numeru decyzji</exception>
    private string FormatTransferDetailsForZUS(BankTransferDocument document)
		{
			var zusDocument = document as BankTransferZusDocument;
			if (string.IsNullOrWhiteSpace(zusDocument.PayerNIPIdentifier))
			{
				throw new ObjectValidationException("Brak NIP", "PayerNIPIdentifier");
			}

			if (string.IsNullOrWhiteSpace(zusDocument.PayerIdentifierType))
			{
				throw new ObjectValidationException("Brak typu identyfikatora", "PayerIdentifierType");
			}

			if (string.IsNullOrWhiteSpace(zusDocument.PayerIdentifier))
			{
				throw new ObjectValidationException("Brak identyfikatora", "PayerIdentifier");
			}

			if (string.IsNullOrWhiteSpace(zusDocument.DeclarationNumber))
			{
				throw new ObjectValidationException("Brak numeru deklaracji", "DeclarationNumber");
			}

			// A decision number is required unless the payment type is S or M.
			if (string.IsNullOrWhiteSpace(zusDocument.DecisionNumber)
				&& zusDocument.PaymentType != BankTransferZusDocument.TPaymentType.S
				&& zusDocument.PaymentType != BankTransferZusDocument.TPaymentType.M)
			{
				throw new ObjectValidationException("Brak numeru decyzji", "DecisionNumber");
			}

			// Line one holds the NIP and line two the identifier type followed by the identifier.
			// Line three joins payment type, period and declaration number without separators. The
			// decision number, when given, makes a fourth line.
			var result = zusDocument.PayerNIPIdentifier;
			result += this.LineSeparator;
			result += zusDocument.PayerIdentifierType + zusDocument.PayerIdentifier;
			result += this.LineSeparator;
			// Appending the enum writes its name, for example "S".
			result += zusDocument.PaymentType;
			result += zusDocument.Period;
			result += zusDocument.DeclarationNumber;
			if (!string.IsNullOrWhiteSpace(zusDocument.DecisionNumber))
			{
				result += this.LineSeparator + zusDocument.DecisionNumber;
			}
				
			return result;
		}
		#endregion
        #endregion

        #region utilities

        /// <summary>
        /// zgodnie z IBiznes24 is either:
        /// PPPPP przykładowo 34200
        /// PP-PPP przykładowo 34-200
        /// PPPPP-PPPP przykładowo 34200-1234
        /// </summary>
        /// <param name="postCode"></param>
        /// <returns></returns>
        protected string PostcodeWithDash(string postCode)
        {
            // Null or empty gives an empty string.
            if (String.IsNullOrEmpty(postCode))
                return String.Empty;

            // Any value that already has a dash is returned unchanged.
            if (postCode.Contains("-"))
                return postCode;

            // "34200" becomes "34-200". A value shorter than two characters makes Insert throw
            // ArgumentOutOfRangeException.
            return postCode.Insert(2, "-");
        }

        #endregion utilities 
    }
}
