/*
 * Provides the shared base for bank file format readers that turn statement and intraday files
 * into documents. PrepareToReceiveStatementsOrIntradaysFromBank lets the user pick files, sorts
 * them by extension and pairs each statement with attachments that share its base name.
 * ReceiveStatementsOrIntradaysFromBank then opens the chosen file, optionally guesses its text
 * encoding, and calls ImportDocumentsFromBankFile. That method loops over the derived class's
 * CanRead and Read methods and skips VAT accounts. The resulting documents get the source file
 * attached and are handed to StatementsOrIntradaysReceived subscribers, with StreamToRead as the
 * state shared with derived readers during an import. Static helpers parse split-payment titles,
 * signed amounts and client references.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Security.Permissions;
using System.Globalization;
using System.Text.RegularExpressions;

using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.CommonEntities;
using Symfonia.Common.Subjects.BankingInfos;

using PrilaDex.DocumentsRepository.BO;
using PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries;
using PrilaDex.Documents;
using PrilaDex.BankTransfer.Service;
using PrilaDex.CommonEntities;

#endregion using

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
	public abstract class ReceiveStatementsFileFormatBase : IBankSystemPart
	{
		#region static and const

		/// <summary>
		/// One-character class of the SWIFT character set; it is embedded into the IDC pattern with
		/// a {1,35} quantifier, so changing it changes which payer identifiers are accepted.
		/// </summary>
		public static readonly string SwiftCharSetRegexExpression        = @"[ a-zA-Z0-9,:'\.\-\+\(\)\?\/]";

        public static readonly string SwiftCharSetRegexExpressionPL      = @"[ a-zA-Z0-9,:'\.\-\+\(\)\?\/ąćęłńóśźżĄĆĘŁŃÓŚŹŻ]";

        /// <summary>
        /// Matches "/VAT/" with up to ten integer digits and an optional one- or two-digit fraction
        /// after a dot or comma, and only when "/IDC/" follows at once; e.g. "/VAT/123.45/IDC/..."
        /// yields the match "/VAT/123.45".
        /// </summary>
        public static readonly string SplitPeymentRegexExpressionVAT     = @"\/VAT\/\d{1,10}([,\.]\d{1,2})?(?=\/IDC\/)";
		/// <summary>
		/// Identyfikator podatnika płac¹cego: max 14 alfanumerycznych znaków NIP (tylko cyfry)
		/// </summary>
		public static readonly string SplitPeymentRegexExpressionIDC     = string.Format(@"\/IDC\/{0}{{1,35}}?(?=\/INV\/)", SwiftCharSetRegexExpression);
		/// <summary>
		/// Numer faktury VAT: max 35 alfanumerycznych znaków
		/// </summary>
		public static readonly string SplitPeymentRegexExpressionINV     = @"\/INV\/.{1,500}?(?=((\/IDP\/)|(\/TXT\/)|$))";
		/// <summary>
		/// Identyfikator płatności Polecenia Zapłaty: max 20 alfanumerycznych znaków
		/// </summary>
		public static readonly string SplitPeymentRegexExpressionIDP     = @"\/IDP\/.{0,500}?(?=((\/TXT\/)|$))";
		/// <summary>
		/// Dodatkowy komentarz: dowolna zawartość aþ do 1000 znaków do pola
		/// </summary>
		public static readonly string SplitPeymentRegexExpressionTXT     = @"\/TXT\/.*";
		/// <summary>
		/// Generanie dekoduje bardzo ogólnie
		/// </summary>
		public static readonly string SplitPeymentRegexExpressionGeneral = @"^\/VAT\/.*\/IDC\/.*\/INV\/";

		/// <summary>
		/// Compiled regexes built once per process from the patterns above and shared by every
		/// instance; INV, IDP and TXT use Multiline so their $ anchors match at line ends.
		/// </summary>
		public static Regex SplitPeymentRegexVAT    = new Regex( SplitPeymentRegexExpressionVAT    , RegexOptions.Compiled );
		public static Regex SplitPeymentRegexIDC    = new Regex( SplitPeymentRegexExpressionIDC    , RegexOptions.Compiled );
		public static Regex SplitPeymentRegexINV    = new Regex( SplitPeymentRegexExpressionINV    , RegexOptions.Multiline | RegexOptions.Compiled);
		public static Regex SplitPeymentRegexIDP    = new Regex( SplitPeymentRegexExpressionIDP    , RegexOptions.Multiline | RegexOptions.Compiled);
		public static Regex SplitPeymentRegexTXT    = new Regex( SplitPeymentRegexExpressionTXT    , RegexOptions.Multiline | RegexOptions.Compiled);
		public static Regex SplitPeymentRegexGeneral= new Regex( SplitPeymentRegexExpressionGeneral, RegexOptions.Compiled);
		/// <summary>
		/// Not anchored, so it succeeds when any ten consecutive digits appear, including inside a
		/// longer digit run.
		/// </summary>
		public static Regex RegexNip                = new Regex( @"\d{10}"                         , RegexOptions.Compiled);

		/// <summary>
		/// A fixed four-letter prefix followed by ten digits, with zero to two whitespace
		/// characters allowed after each character; GetClientReferenceRegex adds a start or end
		/// anchor, and matching is case-sensitive.
		/// </summary>
		public static readonly string ClientReferenceRegex = @"S\s{0,2}A\s{0,2}G\s{0,2}E\s{0,2}(\d\s{0,2}){10}";

		#endregion static and const

		#region protected

		/// <summary>
		/// The stream currently being parsed; ImportDocumentsFromBankFile sets it for one import
		/// and resets it to null in its finally block, and derived readers reach it through
		/// StreamToRead.
		/// </summary>
		private Stream stream = null;

		/// <summary>
		/// Members index the rating array in GuessEncoding and map to code pages in
		/// GetEncoding4EncodeType; Last is only the member count. Their order decides ties there,
		/// with the earlier member winning.
		/// </summary>
		private enum EncodeType { win1250 = 0, cp852, iso_8859_2, UTF8, Last };

		/// <summary>
		/// When set, ReceiveStatementsOrIntradaysFromBank replaces SourceEncoding with the result
		/// of GuessEncoding before reading the file.
		/// </summary>
		private bool guessSourceEncoding = false;

		#endregion protected

		#region abstract

		#region Statements

		/// <summary>
		/// Derived formats report whether the data at the current stream position starts a
		/// statement; ImportDocumentsFromBankFile asks this only after CanReadIntraDay returned
		/// false.
		/// </summary>
		public abstract bool CanReadStatement();

		public abstract IResult ReadStatementDocument( out BankStatementDocument document );

		#endregion Statements

		#region InraDays

		/// <summary>
		/// Checked before CanReadStatement on every loop pass, so when both would match, the data
		/// is read as an intraday document.
		/// </summary>
		public abstract bool CanReadIntraDay();

		public abstract IResult ReadIntraDayDocument( out BankIntraDayDocument document );

		#endregion InraDays

		#endregion abstract

		#region virtual

		#region IBankSystemPart

		/// <summary>
		/// Returns the enumeration of symbols of supported apps supplements (or empty enumeration of none supplements supported).
		/// </summary>
		public virtual String[] BankSystemComplements
		{
			get
			{
				return new String[0];
			}
		}

		#endregion IBankSystemPart

		/// <summary>
		/// Yields the path only while the current stream is a FileStream. During
		/// ReceiveStatementsOrIntradaysFromBank it is one, because the file is opened with
		/// File.Open; outside an import this returns an empty string.
		/// </summary>
		public string Filename
		{
			get
			{
				FileStream file = stream as FileStream;
				if ( file != null )
				{
					return file.Name;
				}

				return String.Empty;
			}
		}
				
		/// <summary>
		/// general stream parameters
		/// </summary>
		public virtual Stream StreamToRead
		{
			get { return stream; }

			set { stream = value; }
		}

		public virtual bool CanRead
		{
			// Drives the read loop in ImportDocumentsFromBankFile; it is false once StreamToRead
			// is null or the stream can no longer be read.
			get { return stream != null && stream.CanRead; }
		}

		/// <summary>
		/// Starts as code page 852 and is overwritten by ReceiveStatementsOrIntradaysFromBank when
		/// guessing is on, so a guessed encoding stays on the instance for later imports.
		/// </summary>
		private Encoding sourceEncoding = Encoding.GetEncoding( 852 );
		public virtual Encoding SourceEncoding
		{
			get { return sourceEncoding; }
			set { sourceEncoding = value; }
		}

		public bool GuessSourceEncoding
		{
			get { return guessSourceEncoding; }
			set { guessSourceEncoding = value; }
		}

		/// <summary>
		/// Runs the read loop over a caller-owned stream, reading one intraday or statement
		/// document per pass and dropping documents whose account is a registered VAT account. A
		/// pass where neither reader recognises the data counts as a miss, and the fourth
		/// consecutive miss throws. Exceptions are caught into the result, and the lists keep
		/// whatever was read before the failure.
		/// </summary>
		public virtual IResult ImportDocumentsFromBankFile( out ICollection<BankStatementDocument> statements,
															out ICollection<BankIntraDayDocument> intraDays,
															Stream stream )
		{
			CResult result = new CResult( "Import wyciągów i IntraDay z pliku" );
			
			statements = new List<BankStatementDocument>();
			intraDays  = new List<BankIntraDayDocument>();
			
			try
			{
				// A null stream yields empty lists without touching StreamToRead.
				if ( stream != null )
				{
					StreamToRead = stream;

					BankStatementDocument statement;
					BankIntraDayDocument  intraday;

					// Counts consecutive unrecognised passes and resets on every successful read;
					// e.g. three misses followed by an intraday leave it at 0, while four misses
					// in a row raise the format exception.
					int patternMissing = 0;
					while ( CanRead )
					{
						if ( CanReadIntraDay() ) // czy wybrany formatowy IntraDay
						{
							result.CheckAndVerify( ReadIntraDayDocument( out intraday ) );
							// IsVatAccount is false for account numbers not found in the register,
							// so documents for unknown accounts are kept.
							if ( !IsVatAccount( intraday.AccountNumber ) )
							{
								intraDays.Add( intraday );
							}
							patternMissing = 0;
						}
						else if ( CanReadStatement() )
						{
							result.CheckAndVerify( ReadStatementDocument( out statement ) );
							if ( !IsVatAccount( statement.Header.AccountNumber ) )
							{
								statements.Add( statement );
							}
							patternMissing = 0;
						}
						else
						{
							++patternMissing;
							if ( patternMissing > 3 )
							{
								throw new Exception( "Niewłaściwy format pliku " );
							}
						}
					}
				}
			}
			catch ( Exception ex )
			{
				result.Add( ex );
			}
			finally
			{
				// The stream belongs to the caller, so it is only detached here, not closed; this
				// also stops Filename and CanRead from referring to it after the import.
				StreamToRead = null;
			}
			
			return result;
		}

		
		/// <summary>
		/// Funkcja znajduje transakcje w trybie split-payment, które zwykle występują w parach.
		/// Pierwszy element krotki to debet, drugi to kredyt.
		/// </summary>
		/// <param name="bankOperations">Wszystkie transakcje z danego wyciągu.</param>
		/// <returns></returns>
		protected virtual List<Tuple<BankOperationDocument, BankOperationDocument>> 
			FindCoupleSplitPaymentOperations( ICollection<PrilaDex.BankTransfer.Service.BankOperationDocument> bankOperations )
		{
			// The base format pairs nothing; overrides return (debit, credit) pairs found among
			// the statement operations.
			return new List<Tuple<BankOperationDocument, BankOperationDocument>>();
		}



		/// <summary>
		/// File name extension ".txt" is default, but format can override this.
		/// </summary>
		public virtual String[] FileNameExtensions
		{
			// Entries must be lowercase and include the leading dot, because
			// SeparateStatementsAndAttachmentsFiles compares them with the lowercased real
			// extension. The dialog filter reads the first entry, so at least one must exist.
			get { return new[] { ".txt" }; }
		}

		/// <summary>
		/// Prepare parameters required for receive statements or intradays. Really this is asking for files (statements and their attachments).
		/// </summary>
		/// <param name="bankAccount"></param>
		/// <param name="receiveParameters"></param>
		/// <param name="modeStatements"></param>
		/// <returns></returns>
		public IResult PrepareToReceiveStatementsOrIntradaysFromBank(IBankAccount bankAccount, out ICollection<ReceiveStatementsParameters> receiveParameters, Boolean modeStatements)
		{
			// The list is created before validation, so callers receive a non-null collection even
			// when the account is missing or the dialog is cancelled.
			receiveParameters = new List<ReceiveStatementsParameters>();

			CResult result = SCTParamsValidator.Validate(
				"Przygotowanie do pobierania dokumentów wyciągów lub intraday z banku",
				new CParamValidator("bankAccount", bankAccount)
				);
			if ( !result )
			{
				return result;
			}

			try
			{
				// With the default extension the final filter is "Dokument
				// wyciągu|*.txt|Wizualizacje (*.pdf)|*.pdf|Wszystko (*.*)|*.*"; extra extensions
				// are joined into the first entry, e.g. "*.txt;*.sta".
				String[] knowedStatementsExtensions = FileNameExtensions;
				String filter = String.Empty;
				String statementsExts = String.Empty;
				filter = string.Format( "{0}Dokument wyciągu |*{1}", filter, knowedStatementsExtensions[0] );

				if ( knowedStatementsExtensions.Length > 0 )
				{
					statementsExts = string.Format( "*{0}", knowedStatementsExtensions[0] );
					for ( int i = 1; i < knowedStatementsExtensions.Length; i++ )
					{
						statementsExts = String.Format( "{0};*{1}", statementsExts, knowedStatementsExtensions[i] );
					}
				}
				// This assignment replaces the value built above, so only the joined extension
				// list reaches the dialog.
				filter = string.Format( "Dokument wyciągu|{0}", statementsExts );

				filter = string.Format( @"{0}|Wizualizacje (*.pdf)|*.pdf|Wszystko (*.*)|*.*", filter );

				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = filter;
				// FilterIndex is one-based, so the statement filter is preselected.
				dlg.FilterIndex = 1;
				dlg.RestoreDirectory = true;
				dlg.Multiselect = true;

				// Environment variables in the configured folder, such as %USERPROFILE%, are
				// expanded, and the folder is created if needed so the dialog can open in it.
				string dirPath = Environment.ExpandEnvironmentVariables( bankAccount.StatementsFolder );
				FBankFormatPlugin.CreateDirectoryIfNotExists( dirPath );
				dlg.InitialDirectory = dirPath;

				// Cancelling the dialog leaves receiveParameters empty and returns the result
				// unchanged.
				if ( dlg.ShowDialog() == DialogResult.OK )
				{
					ICollection<string> statements = null;
					ICollection<string> attachments = null;
					ICollection<string> unknowFiles = null;

					SCTUtility.Verify( SeparateStatementsAndAttachmentsFiles(
						dlg.FileNames,
						knowedStatementsExtensions,
						new String[] { ".pdf" },
						out statements, out attachments, out unknowFiles) );

					// At least one statement file is required; selecting only PDFs or unknown
					// files raises an exception that ends up in the result.
					if ( statements.Count < 1 )
					{
						throw new BankTransferException("Żaden ze wskazanych plików nie został rozpoznany jako wyciąg bankowy.");
					}

					IDictionary<FileInfo, ICollection<FileInfo>> attachmentsToStatementsMap;

					SCTUtility.Verify( JoinAttachmentsWithStatements(statements, attachments, out attachmentsToStatementsMap, out unknowFiles) );
					
					// Every statement in the map yields one parameter object carrying its matched
					// attachments, possibly none.
					foreach ( KeyValuePair<FileInfo, ICollection<FileInfo>> vFields in attachmentsToStatementsMap )
					{
						receiveParameters.Add( new ReceiveStatementDocumentFilesParameters( vFields.Key, vFields.Value, bankAccount, modeStatements ) );
					}
				}
			}
			catch (Exception e)
			{
				result.Add(e);
			}

			return result;
		}

		/// <summary>
		/// Sorts paths into three lists by lowercased extension, checking statement extensions
		/// first. For example, "A.TXT" goes to statements, "A.PDF" to attachments and "A.csv" to
		/// unknowFiles. If ".*" is listed as a statement extension, every other file becomes an
		/// attachment instead of unknown.
		/// </summary>
		private static IResult SeparateStatementsAndAttachmentsFiles( IEnumerable<String> fileNames,
																	 IEnumerable<String> knowedStatementsExtensions,
																	 IEnumerable<String> knowedAttachmentsExtensions,
																	 out ICollection<String> statements,
																	 out ICollection<String> attachments,
																	 out ICollection<String> unknowFiles )
		{
			CResult result = new CResult( "SepareteStatementsAndAttachments" );

			List<String> knowedStatementsExts = new List<String>( knowedStatementsExtensions );
			List<String> knowedAttachmentsExts = new List<String>( knowedAttachmentsExtensions );

			statements = new List<String>();
			attachments = new List<String>();
			unknowFiles = new List<String>();

			try
			{
				foreach ( String fileName in fileNames )
				{
					FileInfo fileInfo = new FileInfo( fileName );
					if ( knowedStatementsExts.Contains( fileInfo.Extension.ToLower() ) )
					{
						statements.Add( fileName );
					}
					else if ( knowedAttachmentsExts.Contains( fileInfo.Extension.ToLower() ) )
					{
						attachments.Add( fileName );
					}
					else if ( knowedStatementsExts.Contains( ".*" ) )
					{
						attachments.Add( fileName );
					}
					else
					{
						unknowFiles.Add( fileName );
					}
				}
			}
			catch ( Exception e )
			{
				result.Add( e );
			}

			return result;
		}

		/// <summary>
		/// Pairs attachments with statements by file name without extension, so "wyciag.txt" gets
		/// "wyciag.pdf". A single statement with a single attachment is paired whatever their
		/// names. Every statement becomes a key, even with an empty list, and one attachment may
		/// join several statements sharing its base name. Mismatches are only reported to the user
		/// and do not fail the result.
		/// </summary>
		private static IResult JoinAttachmentsWithStatements( IEnumerable<String> statements,
															 IEnumerable<String> attachments,
															 out IDictionary<FileInfo, ICollection<FileInfo>> attachmentsToStatementsMap,
															 out ICollection<String> notJoinedAttachments )
		{
			CResult result = new CResult( "BankStatementDocumentActions.JoinAttachmentsWithStatements" );

			attachmentsToStatementsMap = new Dictionary<FileInfo, ICollection<FileInfo>>();
			// Starts as every attachment path and shrinks as attachments are matched; removal
			// compares FileInfo.FullName with the input string, so only inputs given as full paths
			// are removed.
			notJoinedAttachments = new List<String>( attachments );

			if ( statements == null )
			{
				return result;
			}

			try
			{
				Dictionary<FileInfo, String> statementsReduced = new Dictionary<FileInfo, String>();
				Dictionary<FileInfo, String> attachmentsReduced = new Dictionary<FileInfo, String>();

				foreach ( String filePath in statements )
				{
					FileInfo fileInfo = new FileInfo( filePath );
					// String.Replace removes every occurrence of the extension text in the name,
					// not only the trailing one.
					statementsReduced.Add( fileInfo, fileInfo.Name.Replace( fileInfo.Extension, "" ) );
				}

				if ( attachments != null )
				{
					if ( statementsReduced.Count < 1 && ( (List<String>)attachments ).Count > 0 )
					{
						throw new Exception( "Brak dokumentów, z którymi można powiązać załącznik " );
					}

					foreach ( String filePath in attachments )
					{
						FileInfo fileInfo = new FileInfo( filePath );
						attachmentsReduced.Add( fileInfo, fileInfo.Name.Replace( fileInfo.Extension, "" ) );
					}
				}

				if ( statementsReduced.Count < 1 )
				{
					return result;
				}

				// One statement and one attachment are joined without comparing names, and no
				// message is shown.
				if ( statementsReduced.Count == 1 && attachmentsReduced.Count == 1 )
				{
					foreach ( FileInfo statement in statementsReduced.Keys )
					{
						foreach ( FileInfo attachment in attachmentsReduced.Keys )
						{
							attachmentsToStatementsMap.Add( statement, new FileInfo[] { attachment } );
							break;
						}
						break;
					}
					return result;
				}

				int notJoinedStatements = 0;
				bool notFound = true;
				foreach ( KeyValuePair<FileInfo, String> statement in statementsReduced )
				{
					if ( !attachmentsToStatementsMap.Keys.Contains( statement.Key ) )
					{
						attachmentsToStatementsMap.Add( statement.Key, new List<FileInfo>() );
					}

					notFound = true;
					foreach ( KeyValuePair<FileInfo, String> attachment in attachmentsReduced )
					{
						if ( statement.Value.Equals( attachment.Value ) )
						{
							notFound = false;
							attachmentsToStatementsMap[statement.Key].Add( attachment.Key );
							
							if ( notJoinedAttachments.Contains(attachment.Key.FullName) )
							{
								notJoinedAttachments.Remove( attachment.Key.FullName );
							}
						}
					}

					// A statement with no same-named attachment counts as not joined, but it stays
					// in the map with an empty list.
					if ( notFound )
					{
						notJoinedStatements++;
					}
				}

				// Without attachments there is nothing to warn about, so statements are accepted
				// silently.
				if ( attachmentsReduced.Count < 1 )
				{
					return result;
				}

				// Statement-side messages take priority; attachment-side messages are shown only
				// when every statement got at least one attachment.
				if ( notJoinedStatements == statementsReduced.Count )
				{
					UserInteraction.ShowMessage( "Żaden z wyciągów nie został powiązany z załącznikiem. " );
				}	
				else if ( notJoinedStatements > 0 )
				{
					UserInteraction.ShowMessage( "Nie wszystkie wyciągi zostały powiązane z załącznikami. " );
				}
				else if ( attachmentsReduced.Count > 0 )
				{
					if ( notJoinedAttachments.Count == attachmentsReduced.Count )
					{
						UserInteraction.ShowMessage( "Żaden z załączników nie został powiązany z wyciągiem. " );
					}
					else if ( notJoinedAttachments.Count > 0 )
					{
						UserInteraction.ShowMessage( "Nie wszystkie załączniki zostały powiązane z wyciągami. " );
					}
				}
			}
			catch ( Exception e )
			{
				result.Add( e );
			}

			return result;
		}

		/// <summary>
		/// Receive statements or intraday documents from bank direct from bank account or file.
		/// 
		/// Raise  a StatementsOrIntradaysReceived event when finised.
		/// </summary>
		/// <param name="bankAccount">Bank account from which statements or intraday are received.</param>
		/// <param name="receiveParameters">Parameters how statements or intraday are received.</param>
		/// <returns>Success result or result with error description (in other case).</returns>
		public IResult ReceiveStatementsOrIntradaysFromBank(IBankAccount bankAccount, ReceiveStatementsParameters receiveParameters)
		{
			// Both arguments go through the shared validator first, and a failed validation
			// returns before anything is opened.
			CResult result = SCTParamsValidator.Validate(
				"Pobranie dokumentów wyciągów lub intra day z banku",
				new CParamValidator( "bankAccount", bankAccount ),
				new CParamValidator( "receiveParameters", receiveParameters )
				);
			if ( !result )
			{
				return result;
			}

			try
			{
				// Beyond being non-null, the account must carry a non-empty identifier.
				if ( bankAccount == null || ( bankAccount != null && CIdentifier.IsNullOrEmpty( bankAccount.Id ) ) )
				{
					throw new Exception( "Do formatu nie przekazano numeru rachunku bankowego." );
				}

				ICollection<BankStatementDocument> statements;
				ICollection<BankIntraDayDocument> intraDays;

				// Only file-based parameters are accepted; any other ReceiveStatementsParameters
				// subtype, or a file that does not exist, ends in an error result.
				ReceiveStatementDocumentFilesParameters files = receiveParameters as ReceiveStatementDocumentFilesParameters;
				if ( files == null || files.DocumentFile == null || !File.Exists( files.DocumentFile.FullName ) )
				{
					throw new Exception( "Nie wskazano pliku źródłowego wyciągu." );
				}

				using ( var perfMeter = new PrilaDex.Tools.PerformanceMeterScope( "ReceiveStatementsOrIntradaysFromBank", string.Format( "FilePath={0}", files.DocumentFile.FullName ) ) )
				{

					// The guess replaces SourceEncoding before the file is opened, so derived
					// readers decode with it; a null guess leaves the current value.
					if ( GuessSourceEncoding )
					{
						Encoding encoding = GuessEncoding( files.DocumentFile.FullName, SourceEncoding );
						if (encoding != null)
							SourceEncoding = encoding;
					}

					{
						// The file is opened read-only and closed as soon as parsing ends, since
						// ImportDocumentsFromBankFile does not close it.
						using ( Stream stream = File.Open( files.DocumentFile.FullName, FileMode.Open, FileAccess.Read ) )
						{
							
							result.CheckAndVerify( ImportDocumentsFromBankFile( out statements, out intraDays, stream) );
						}
					}

					if ( statements != null )
					{
						foreach ( BankStatementDocument statement in statements )
						{
							// A fresh read stream is opened for each document and disposed after
							// the attachment is added. Every document gets the original file read
							// from its start, and only statements also receive the paired
							// attachment files.
							using ( FileStream sourceStream = File.OpenRead( files.DocumentFile.FullName ) )
							{
								statement.AddAttachment( new Attachment( AttachmentType.TechnologicalPlusTransactional, files.DocumentFile.Name, new AttachmentContentType( new CIdentifier( AttachmentContentTypes.Elements.OriginalDocument.Guid ) ), sourceStream, "Plik źródłowy z którego pochodzą dane" ) );
								result.Check( FBankStatement.AddDocumentAttachmentsFromFiles( statement, files.AttachmentsFiles ) );
							}
						}
					}

					if (intraDays != null)
						foreach (BankIntraDayDocument intraDay in intraDays)
						{
							using (FileStream sourceStream = File.OpenRead(files.DocumentFile.FullName))
							{
								intraDay.AddAttachment(new Attachment(AttachmentType.TechnologicalPlusTransactional, files.DocumentFile.Name, new AttachmentContentType(new CIdentifier(AttachmentContentTypes.Elements.OriginalDocument.Guid)), sourceStream, "Plik źródłowy z którego pochodzą dane"));
							}
						}
					
					// Subscribers are notified only when import and attaching succeeded, and their
					// result is folded into the returned one.
					if (result.Success)
					{
						result.Check(StatementsOrIntradaysReceived(this, new StatementsOrIntradaysReceivedEventArgs(0, bankAccount, statements, intraDays)));
					}
				}// using

			}
			catch (Exception e)
			{
				result.Add(e);
			}

			return result;
		}

		public event ResultEventHandler<StatementsOrIntradaysReceivedEventArgs> StatementsOrIntradaysReceived;

		/// <summary>
		/// Find payment `reference client number` in the end of title.
		/// Removes the `reference client number` from title.
		/// </summary>
		/// <param name="bankOperation"></param>
		/// <param name="findAtStart">True if regex has to be at the start of title.</param>
		/// <returns>True if reference in title found</returns>
		public virtual bool ExtractOperationClientReferenceNumberFromTitle(BankOperationDocument bankOperation, Boolean findAtStart)
		{
			// Null or empty titles are left alone and report no reference.
			if (string.IsNullOrEmpty(bankOperation.Title))
			{
				return false;
			}

			// Trimming first lets the end anchor match a reference followed only by trailing
			// spaces.
			string title = bankOperation.Title.Trim();

			// For example, a title ending with the prefix and "12 345 678 90" stores the match
			// with all whitespace removed as ClientReference. The title then loses the matched
			// text and is trimmed again.
			Match refMatch = Regex.Match(title, GetClientReferenceRegex(findAtStart));
			if (refMatch.Success)
			{
				// Found suitable value
				bankOperation.ClientReference = refMatch.Value.RemoveWhitespace();
				// Replace removes every occurrence of the matched text, not only the anchored one,
				// and invalid XML characters are stripped from what remains.
				bankOperation.Title = title.Replace(refMatch.Value, string.Empty).RemoveInvalidXmlChars().Trim();
				return true;
			}

			return false;
		}

		#region Split payment

		/// <summary>
		/// Returns whether the text looks like a split payment, not whether parsing succeeded: a
		/// malformed section still returns true, with error set and outputs filled only up to that
		/// section. Sections are consumed in the order /VAT/, /IDC/, /INV/, optional /IDP/,
		/// optional /TXT/, each starting exactly where the previous one ended. For example,
		/// "/VAT/123.45/IDC/123-456-78-90/INV/FV-17" gives vat 123.45, idc "1234567890" and inv
		/// "FV-17".
		/// </summary>
		public static bool ParseSplitPayment( string str, out decimal vat, out string idc, out string inv, out string idp, out string txt, out string error )
		{
			vat   = 0;
			idc   = null;
			inv   = null;
			idp   = null;
			txt   = null;
			error = null;

			// Because of this trim, leading spaces are tolerated here, unlike in IsSplitPayment,
			// which tests the raw string.
			str = str.Trim();

			bool isSplitPayment = ReceiveStatementsFileFormatBase.SplitPeymentRegexGeneral.IsMatch( str );

			if ( isSplitPayment )
			{
				// The VAT pattern is not anchored; later offsets assume its match starts at
				// position 0, which the "/VAT/" prefix required by the general check provides.
				Match match = SplitPeymentRegexVAT.Match( str );

				if ( match.Success )
				{
					// Skips the five characters of "/VAT/" and takes at most 14; a dot becomes a
					// comma so the comma-decimal format parses both forms, e.g. "123.45" →
					// "123,45" → 123.45.
					string vatStr = match.Value.SubstringSafe( 5, 14 ).Replace( '.', ',' );

					vat = Decimal.Parse( vatStr, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "," } );
					if ( vat < 0 )
					{
						error = string.Format( "Nieprawidłowa wartość kwoty podatku VAT w sekcji /VAT/{0}\nWartość nie może być ujemna.", vatStr );
						return isSplitPayment;
					}
				}
				else
				{
					error = string.Format( "Nieprawidłowy format kwoty podatku VAT w sekcji /VAT/.\n{0}\nWartość powinna być w formacie '10n,2n'  np. 123,00", str );
					return isSplitPayment;
				}

				// From here each section must begin exactly at startIndex; a match found further
				// along is treated as missing or misplaced.
				int startIndex = match.Value.Length;
				Match match2 = SplitPeymentRegexIDC.Match( str, startIndex );
				if ( match2.Success && match2.Index == startIndex )
				{
					// 19 is the five-character "/IDC/" prefix plus at most 14 identifier
					// characters.
					if ( match2.Value.Length <= 19 )
					{
						idc = match2.Value.SubstringSafe( 5, 14 );
						// Dashes and spaces are removed, and the cleaned form replaces idc only if
						// it contains ten consecutive digits. For example, "123-456-78-90" becomes
						// "1234567890", while other identifiers keep their original text.
						string nip = idc.Replace( "-", string.Empty ).Replace( " ", string.Empty );
						if ( RegexNip.IsMatch( nip ) )
						{
							idc = nip;
						}
					}
					else
					{
						error = string.Format( "Za długi identyfikator płatnika VAT w sekcji /IDC/.\n{0}\nSekcja nie może być dłuższa niż 14 znaków.", str );
						return isSplitPayment;
					}
				}
				else
				{
					error = string.Format( "Nieprawidłowy identyfikator płatnika VAT w sekcji /IDC/.\n{0}\nSekcja nie może być pusta i nie może zawierać znaków niedozwolonych dla SWIFT.", str );
					return isSplitPayment;
				}

				// przeskakujemy na numer faktury
				startIndex += match2.Value.Length;

				Match match3 = SplitPeymentRegexINV.Match( str, startIndex );
				if ( match3.Success && match3.Index == startIndex )
				{
					// 40 allows the "/INV/" prefix plus 35 characters; since the INV pattern stops
					// at a line end, text after a newline is not part of the number.
					if ( match3.Value.Length <= 40 )
					{
						inv = match3.Value.SubstringSafe( 5, 35 );
					}
					else
					{
						error = string.Format( "Za długi numer faktury w sekcji /INV/.\n{0}\nSekcja nie może być dłuższa niż 35 znaków.", str );
						return isSplitPayment;
					}
				}
				else
				{
					error = string.Format( "Nieprawidłowy numer faktury w sekcji /INV/.\n{0}", str );
					return isSplitPayment;
				}

				// przeskakujemy na IDP/TXT
				startIndex += match3.Value.Length;

				Match match4 = SplitPeymentRegexIDP.Match( str, startIndex );
				if ( match4.Success )
				{
					if ( match4.Index == startIndex )
					{
						// 25 is the "/IDP/" prefix plus 20 characters.
						if ( match4.Value.Length <= 25 )
						{
							idp = match4.Value.SubstringSafe( 5, 20 );
						}
						else
						{
							error = string.Format( "Za długi identyfikator płatności Polecenia Zapłaty w sekcji /IDP/.\n{0}\nSekcja nie może być dłuższa niż 20 znaków.", str );
							return isSplitPayment;
						}
					}
					else
					{
						error = string.Format( "Nieprawidłowy identyfikator płatności Polecenia Zapłaty /IDP/.\n{0}\nSekcja /IDP/, jeśli wystepuje, musi znajdować się zaraz za sekcja /INV/.", str );
						return isSplitPayment;
					}
				}
				// When IDP is absent, the failed match has an empty value, so startIndex stays at
				// the end of INV and TXT is expected right there.
				startIndex += match4.Value.Length;

				Match match5 = SplitPeymentRegexTXT.Match( str, startIndex );
				if ( match5.Success )
				{
					if ( match5.Index == startIndex )
					{
						// The TXT pattern takes the rest of the line, and only the first 1000
						// characters after "/TXT/" are kept.
						txt = match5.Value.SubstringSafe( 5, 1000 );
					}
					else
					{
						error = string.Format( "Sekcja /TXT/, jeśli wystepuje, musi znajdować się zaraz za sekcja /INV/ lub /IDP/." );
						return isSplitPayment;
					}
				}
			}

			return isSplitPayment;
		}



		/// <summary>
		/// Checks if bank account is dedicated for VAT deposits
		/// </summary>
		/// <param name="accountNumber"></param>
		/// <returns></returns>
		public static bool IsVatAccount( string accountNumber )
		{
			// True only for an account found in the register with its VatAccount flag set. An
			// unknown number gives false here and also false from IsNotVatAccount, so the two are
			// not opposites.
			IBankAccount vatAccount;
			FBankAccounts.GetBankAccountByAccountNo( accountNumber, out vatAccount );
			return vatAccount != null && vatAccount.VatAccount;
		}

		/// <summary>
		/// Same shape check that ParseSplitPayment performs, but on the untrimmed string.
		/// </summary>
		public static bool IsSplitPayment( string str )
		{
			return ReceiveStatementsFileFormatBase.SplitPeymentRegexGeneral.IsMatch( str );
		}

		public static bool IsNotVatAccount( string accountNumber )
		{
			IBankAccount vatAccount;
			FBankAccounts.GetBankAccountByAccountNo( accountNumber, out vatAccount );
			return vatAccount != null && !vatAccount.VatAccount;
	
		}
	    #endregion

		#endregion virtual

		#region protected
		/// <summary>
		/// With findAtStart false, $ is appended so the reference must end the title; with true, ^
		/// is prepended so it must open it.
		/// </summary>
		protected string GetClientReferenceRegex( bool findAtStart )
		{
			if (findAtStart == false)
			{
				return ClientReferenceRegex + "$";
			}
			else
			{
				return "^" + ClientReferenceRegex;
			}
		}

		/// <summary>
		/// Maps the sign code to an operation type, then parses with the overload below.
		/// </summary>
		protected static decimal ParseAmount( string signType, string amount )
		{
			return ParseAmount( BankOperationDocument.GetOperationType( signType ), amount );
		}

		/// <summary>
		/// Amounts already starting with '-' are parsed as given; otherwise D and RC operations are
		/// made negative and every other type stays positive, e.g. (D, "1234,56") → -1234.56.
		/// Parsing uses a comma as decimal separator, and any failure is rethrown as a
		/// BankTransferException naming the amount text.
		/// </summary>
		protected static decimal ParseAmount( BankOperationType signType, string amount )
		{
			try
			{
				if ( amount.StartsWith( "-" ) )
				{
					return decimal.Parse( amount, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "," } );
				}
				else
				{
					string start = string.Empty;

					switch ( signType )
					{
						case BankOperationType.D:
						case BankOperationType.RC:
							start = "-";
							break;

						default:
							break;

					}
					return decimal.Parse( start + amount, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "," } );
				}
			}
			catch ( Exception e )
			{
				throw new BankTransferException( "Błąd parsowania kwoty: '{0}': {1}", amount, e.Message );
			}
		}

		#endregion protected

		#region private static
		
		/// <summary>
		/// Maps each scored member to its code page; Last and any other value return null.
		/// </summary>
		private static Encoding GetEncoding4EncodeType( EncodeType encodeType )
		{
			Encoding result = null;
			switch ( encodeType )
			{
				case EncodeType.win1250:
					result = Encoding.GetEncoding( 1250 );
					break;
				case EncodeType.cp852:
					result = Encoding.GetEncoding( 852 );
					break;
				case EncodeType.iso_8859_2:
					result = Encoding.GetEncoding( 28592 );
					break;
				case EncodeType.UTF8:
					result = Encoding.GetEncoding( 65001 );
					break;
			}
			return result;
		}

		/// <summary>
		/// Returns the encoding implied by a byte-order mark when one is present. Otherwise it
		/// scores the first 16 KB against each candidate code page and returns the best, falling
		/// back to suggestedSourceEncoding when the scores settle nothing. It may return null,
		/// which the caller treats as keeping the current encoding.
		/// </summary>
		public static Encoding GuessEncoding(string fullFileName, Encoding suggestedSourceEncoding)
		{
			Encoding result = null;
			using ( FileStream fs = new FileStream( fullFileName, FileMode.Open, FileAccess.Read ) )
			{
				//16KB appears to be enough for short block BOM/UTF-n detection
				const int BUFSIZE = 16 * 1024;
				byte[] bom = new byte[BUFSIZE];
				Array.Clear( bom, 0, bom.Length );
				// One byte less than the buffer is read, so the last slot stays zero and the
				// lookahead bom[pos + 1] below stays inside the array. Bytes past the end of a
				// short file are zero as well, which the mark checks rely on.
				int byteCount = fs.Read( bom, 0, bom.Length - 1 );

				//n.b. from https://stackoverflow.com/questions/14310395/determine-unicode-encoding-from-byte-stream/16149807#16149807

				// EF BB BF UTF-8 
				// FF FE UTF-16, little endian 
				// FE FF UTF-16, big endian 
				// FF FE 00 00 UTF-32, little endian 
				// 00 00 FE FF UTF-32, big endian 
				// 2B 2F 76 UTF-7 
				if ( bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76 )
				{
					result = Encoding.UTF7;
					return result;
				}
				else if ( bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf )
				{
					result = Encoding.UTF8;
					return result;
				}
				else if ( bom[0] == 0xff && bom[1] == 0xfe )
				{
					result = Encoding.Unicode; //UTF-16LE
					return result;
				}
				else if ( bom[0] == 0xfe && bom[1] == 0xff )
				{
					result = Encoding.BigEndianUnicode; //UTF-16BE
					return result;
				}
				else if ( bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff )
				{
					result = Encoding.UTF32;
					return result;
				}

				// Every table here is searched with Array.BinarySearch, so each must stay in
				// ascending order or lookups will miss entries. BinarySearch returns a negative
				// value when absent, so the 0 <= i test alone decides membership.
				byte[] win1250 = new byte[] { 0x8C, 0x8F, 0x9C, 0x9F, 0xA3, 0xA5, 0xAF, 0xB3, 0xB9, 0xBF, 0xC6, 0xCA, 0xD1, 0xD3, 0xE6, 0xEA, 0xF1, 0xF3 };  // Polish letters in Windows-1250
				byte[] cp852 = new byte[] { 0x86, 0x88, 0x8D, 0x8F, 0x97, 0x98, 0x9D, 0xA2, 0xA4, 0xA5, 0xA8, 0xA9, 0xAB, 0xBD, 0xBE, 0xE0, 0xE3, 0xE4 };  // Polish letters in CP852
				byte[] iso_8859_2 = new byte[] { 0xA1, 0xA3, 0xA6, 0xAC, 0xAF, 0xB1, 0xB3, 0xB6, 0xBC, 0xBF, 0xC6, 0xCA, 0xD1, 0xD3, 0xE6, 0xEA, 0xF1, 0xF3 };  // Polish letters in ISO-8859-2
				byte[] UTF8 = new byte[] { 0x84, 0x85, 0x86, 0x87, 0x98, 0x99 }; // second byte of Polish letters in UTF-8 after 0xC4
				byte[] UTF8c = new byte[] { 0x81, 0x82, 0x83, 0x84, 0x9A, 0x9B, 0xB9, 0xBA, 0xBB, 0xBC }; // second byte of Polish letters in UTF-8 after 0xC5
				byte[] win1250notused = new byte[] { 0x7F, 0x81, 0x83, 0x88, 0x90, 0x98 };
				byte[] win1250suspected = new byte[] { 0x85, 0x86, 0x87, 0x8B, 0x95, 0x99, 0x9B, 0xA1, 0xA2, 0xA4, 0xA8, 0xA9, 0xAB, 0xAC, 0xAE, 0xB2, 0xB6, 0xB8, 0xBB };
				byte[] cp852notused = new byte[] { 0xB0, 0xB1, 0xB2, 0xB4, 0xB9, 0xBA, 0xBB, 0xBC, 0xBF, 0xC0, 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC8, 0xC9, 0xCA, 0xCB, 0xCC, 0xCD, 0xCE, 0xCF, 0xD9, 0xDA, 0xDB, 0xDC, 0xDF, 0xFE };
				byte[] cp852suspected = new byte[] { 0xF0 };
				byte[] iso_8859_2suspected = new byte[] { 0xA0, 0xA2, 0xA4, 0xA8, 0xAD, 0xB2 };

				// A byte listed for a code page adds 10, a suspected byte subtracts 100 and a
				// notused byte subtracts 1000, so one such byte outweighs up to a hundred typical
				// ones. A single byte may count for several code pages at once.
				int[] rating = new int[(int)EncodeType.Last];
				int i, j, max;

				for ( int pos = 0; pos < byteCount; pos++ )
				{
					i = Array.BinarySearch( win1250, bom[pos] );
					if ( 0 <= i && i < win1250.Length )
					{
						rating[(int)EncodeType.win1250] += 10;
					}

					i = Array.BinarySearch( cp852, bom[pos] );
					if ( 0 <= i && i < cp852.Length )
					{
						rating[(int)EncodeType.cp852] += 10;
					}

					i = Array.BinarySearch( iso_8859_2, bom[pos] );
					if ( 0 <= i && i < iso_8859_2.Length )
					{
						rating[(int)EncodeType.iso_8859_2] += 10;
					}

					// UTF-8 is scored on two-byte pairs, where a lead byte followed by a listed
					// second byte adds 10.
					if ( bom[pos] == 0xC3 )
					{
						if (bom[pos + 1] == 0xB3 || bom[pos + 1] == 0x93) //ó and Ó
						{
							rating[(int)EncodeType.UTF8] += 10;
						}
					}
					else if (bom[pos] == 0xC4)
					{
						i = Array.BinarySearch( UTF8, bom[pos+1] );
						if (0 <= i && i < UTF8.Length)
						{
							rating[(int)EncodeType.UTF8] += 10;
						}
					}
					else if (bom[pos] == 0xC5)
					{
						i = Array.BinarySearch( UTF8c, bom[pos+1] );
						if (0 <= i && i < UTF8c.Length)
						{
							rating[(int)EncodeType.UTF8] += 10;
						}
					}

					i = Array.BinarySearch( win1250notused, bom[pos] );
					if ( 0 <= i && i < win1250notused.Length )
					{
						rating[(int)EncodeType.win1250] -= 1000;
					}

					i = Array.BinarySearch( win1250suspected, bom[pos] );
					if ( 0 <= i && i < win1250suspected.Length )
					{
						rating[(int)EncodeType.win1250] -= 100;
					}

					i = Array.BinarySearch( cp852notused, bom[pos] );
					if ( 0 <= i && i < cp852notused.Length )
					{
						rating[(int)EncodeType.cp852] -= 1000;
					}

					i = Array.BinarySearch( cp852suspected, bom[pos] );
					if ( 0 <= i && i < cp852suspected.Length )
					{
						rating[(int)EncodeType.cp852] -= 100;
					}

					// Every byte from 0x7F to 0x9F costs ISO-8859-2 1000 points.
					if ( 0x7F <= bom[pos] && bom[pos] < 0xA0 )
					{
						rating[(int)EncodeType.iso_8859_2] -= 1000;
					}

					i = Array.BinarySearch( iso_8859_2suspected, bom[pos] );
					if ( 0 <= i && i < iso_8859_2suspected.Length )
					{
						rating[(int)EncodeType.iso_8859_2] -= 100;
					}
				}

				// Picks the highest score, and because the comparison is strict, ties go to the
				// earlier EncodeType member. In the same pass, a suggested encoding whose own code
				// page scored below zero is discarded.
				j = -1;
				max = int.MinValue;
				for ( i = 0; i < (int)EncodeType.Last; i++ )
				{
					if ( max < rating[i] )
					{
						max = rating[i];
						j = i;
					}

					//fix: kilka znaków w zakresie 7F-9F świadczy na NIE suspected encoding
					if ( rating[i] < 0 && suggestedSourceEncoding != null && suggestedSourceEncoding.CodePage == GetEncoding4EncodeType( (EncodeType)i ).CodePage )
					{
						suggestedSourceEncoding = null;
					}
				}
				// When every candidate is negative, this returns the suggestion, or null if it was
				// discarded above.
				if ( max < 0 )
				{
					return suggestedSourceEncoding;
				}

				// A best score of exactly zero, e.g. a plain ASCII file where no byte is scored,
				// keeps the suggested encoding. With no suggestion, j is 0 and win1250 is
				// returned.
				if ( max == 0 && suggestedSourceEncoding != null )
				{
					result = suggestedSourceEncoding;
					return result;
				}

				result = GetEncoding4EncodeType( (EncodeType)j );
			} //using

			return result;
		}
		#endregion private static
	}
}
