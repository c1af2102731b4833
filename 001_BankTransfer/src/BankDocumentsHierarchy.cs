/*
 * Holds the fixed identifiers and labels of the bank document hierarchy as static read-only fields
 * grouped in nested static classes: document types under Types.Bank, data dimensions,
 * classifications with their definitions, and elements of the action, link-type and status
 * dictionaries. Almost every entry pairs a Guid parsed from a string literal with Symbol, Name,
 * Description or Text strings that are either literals or read from the Resource class. Each
 * nested class is a separate type, so its fields are set when that class is first touched and no
 * call order is needed. The single method, GetTypeDescriptionByIdentifier, tests an identifier
 * against Operation.Guid, and TransfersInFilesCompatibility builds its groups by reading the Guids
 * of the transfer types.
 */
using System;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Udostępnia dane na tempat hierarchii dokumentów systemu hBank
    /// </summary>
    public static class BankDocumentsHierarchy
    {
        /// <summary>
        /// Root of the document-type tree. Its only child, Bank, nests BankTransfer with its five
        /// transfer kinds (Plain, ZUS, US, Currency, Sepa), then Statement and Operation, each
        /// carrying its own Guid and ElementGuid pair. The parent-child order exists only through
        /// this C# nesting; no field holds a reference from a child to its parent.
        /// </summary>
        public static class Types
        {
            /// <summary>
            /// Main type entry. Every level below it repeats the same shape: a Guid for the type,
            /// an ElementGuid for the matching element, and Symbol, Name, Description and Text read
            /// from Resource. Nested classes initialize independently, so reading Bank.Guid does
            /// not run the initializers of BankTransfer, Statement or Operation, and a failed
            /// Resource read in one of them does not affect Bank.
            /// </summary>
            public static class Bank
            {
                /// <summary>
                /// Zwraca nazwę typu na podstawie jego identyfikatora o ile ten jest zdefiniowany dla modułu obsługi BankReconciliation
                /// </summary>
                /// <param name="typeIdentifier">Identyfikator typu dokumentu</param>
                public static string GetTypeDescriptionByIdentifier(Guid typeIdentifier)
                {
                    // Uses Guid value equality, so the match does not depend on braces or letter
                    // case in the literal behind Operation.Guid. Reading Operation.Guid here runs
                    // Operation's static initializer the first time, which also reads its four
                    // Resource strings. Example: passing Types.Bank.Operation.Guid returns the
                    // text below; passing Types.Bank.Statement.Guid, Bank.Guid or any transfer
                    // Guid falls through to the empty result.
                    if (typeIdentifier == Operation.Guid)
                        return "wyciąg bankowy";

                    // Every identifier other than Operation.Guid ends here, so the method never
                    // returns null; a caller that wants to know whether a description exists has
                    // to test for an empty string rather than for null.
                    return "";
                }

                /// <summary>
                /// Identyfikuje typ główny obsługujący permisje i separację elementów hierarchii - systemy hBank.
                /// </summary>
                public static readonly Guid Guid = new Guid("73A7A27A-1706-4add-A92A-90673F761111");

                /// <summary>
                /// Identyfikuje odpowiadający elementowi nadrzędnemu element typu
                /// </summary>
                public static readonly Guid ElementGuid = new Guid("{92D7AA53-CEBD-4305-82AB-D23B7759D208}");
                
                /// <summary>
                /// Symbol, Name, Description and Text are read from Resource once, when Bank's
                /// static fields are initialized, and kept for the rest of the process because the
                /// fields are readonly; later reads never consult Resource again. If any of these
                /// reads throws, every later access to Bank's static fields fails with a
                /// TypeInitializationException, Bank.Guid included.
                /// </summary>
                public static readonly string Symbol = Resource.DocsTypeBankDocumentSymbol;
                public static readonly string Name = Resource.DocsTypeBankDocumentName;
                public static readonly string Description = Resource.DocsTypeBankDocumentDescription;
                /// <summary>
                /// Text is the fourth resource-backed label; the same four-label set appears on
                /// every type level, each read from a Resource member whose name embeds the level,
                /// such as DocsTypeBankTransferDocumentText one level down.
                /// </summary>
                public static readonly string Text = Resource.DocsTypeBankDocumentText;

                /// <summary>
                /// Identyfikuje typ schowany obsługujący przelewy
                /// </summary>
                public static class BankTransfer
                {
                    /// <summary>
                    /// Identyfikuje typ przelewów w systemie hBank
                    /// </summary>
                    public static readonly Guid Guid = new Guid("B7438311-DC16-41a7-B7CF-BBF1FA5368CA");

                    /// <summary>
                    /// Identyfikuje odpowiadający elementowi nadrzędnemu element typu
                    /// </summary>
                    public static readonly Guid ElementGuid = new Guid("{C50AE609-CFA5-43ef-8468-1FFD9D58DE59}");

                    /// <summary>
                    /// BankTransfer reads its own four labels from Resource when it is first
                    /// touched. Its child classes below are separate types, so reading
                    /// BankTransfer.Name does not load the labels of Plain, ZUS, US, Currency or
                    /// Sepa.
                    /// </summary>
                    public static readonly string Symbol = Resource.DocsTypeBankTransferDocumentSymbol;
                    public static readonly string Name = Resource.DocsTypeBankTransferDocumentName;
                    public static readonly string Description = Resource.DocsTypeBankTransferDocumentDescription;
                    public static readonly string Text = Resource.DocsTypeBankTransferDocumentText;

                    /// <summary>
                    /// Identyfikuje typ przelewu
                    /// </summary>
                    public static class BankTransferPlain
                    {
                        /// <summary>
                        /// Identyfikator typu
                        /// </summary>
                        public static readonly Guid Guid = new Guid("654576D6-50EF-470b-93BD-BACE29B32180");

                        /// <summary>
                        /// Identyfikator elementu nadrzędnego
                        /// </summary>
                        public static readonly Guid ElementGuid = new Guid("{889AC1D7-8C84-4116-847A-83713D678C3A}");

                        /// <summary>
                        /// Plain transfer labels come from the DocsTypeBankTransferPlain resource
                        /// members. Its Guid is the first entry of the first group in
                        /// Clasifications.TransfersInFilesCompatibility, so initializing that array
                        /// also initializes this class, including these Resource reads.
                        /// </summary>
                        public static readonly string Symbol = Resource.DocsTypeBankTransferPlainDocumentSymbol;
                        public static readonly string Name = Resource.DocsTypeBankTransferPlainDocumentName;
                        public static readonly string Description = Resource.DocsTypeBankTransferPlainDocumentDescription;
                        public static readonly string Text = Resource.DocsTypeBankTransferPlainDocumentText;
                    }

                    /// <summary>
                    /// Identyfikuje typ przelewu ZUS
                    /// </summary>
                    public static class BankTransferZUS
                    {
                        /// <summary>
                        /// Identyfikator typu
                        /// </summary>
                        public static readonly Guid Guid = new Guid("C04E7809-C425-42b3-AA7F-D39D6C77CE77");

                        /// <summary>
                        /// Identyfikator elementu nadrzędnego
                        /// </summary>
                        public static readonly Guid ElementGuid = new Guid("{B092CE41-DAEF-4c09-8BBE-B347B7698DD3}");

                        /// <summary>
                        /// ZUS transfer labels come from the DocsTypeBankTransferZUS resource
                        /// members. Its Guid shares the first compatibility group with Plain and
                        /// US, so a failed Resource read in this class would also stop
                        /// Clasifications from initializing.
                        /// </summary>
                        public static readonly string Symbol = Resource.DocsTypeBankTransferZUSDocumentSymbol;
                        public static readonly string Name = Resource.DocsTypeBankTransferZUSDocumentName;
                        public static readonly string Description = Resource.DocsTypeBankTransferZUSDocumentDescription;
                        public static readonly string Text = Resource.DocsTypeBankTransferZUSDocumentText;
                    }

                    /// <summary>
                    /// Identyfikuje typ przelewu US
                    /// </summary>
                    public static class BankTransferUS
                    {
                        /// <summary>
                        /// Identyfikator typu
                        /// </summary>
                        public static readonly Guid Guid = new Guid("EE51A1DF-1CE4-4c55-9CC9-0D9EA049E094");

                        /// <summary>
                        /// Identyfikator elementu nadrzędnego
                        /// </summary>
                        public static readonly Guid ElementGuid = new Guid("{1DF3D689-D229-4ba7-B803-4B0D6AD3526E}");

                        /// <summary>
                        /// US transfer labels come from Resource members named after US. Like Plain
                        /// and ZUS, this class is initialized whenever Clasifications is, because
                        /// its Guid sits in the first compatibility group.
                        /// </summary>
                        public static readonly string Symbol = Resource.DocsTypeBankTransferUSDocumentSymbol;
                        public static readonly string Name = Resource.DocsTypeBankTransferUSDocumentName;
                        public static readonly string Description = Resource.DocsTypeBankTransferUSDcumentDescription;
                        public static readonly string Text = Resource.DocsTypeBankTransferUSDocumentText;
                    }

                    /// <summary>
                    /// Identyfikuje typ przelewu walutowego
                    /// </summary>
                    public static class BankTransferCurrency
                    {
                        /// <summary>
                        /// Identyfikator typu
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{1B16C879-FDE6-4406-A3B2-6AC3EA839EDC}");

                        /// <summary>
                        /// Identyfikator elementu nadrzędnego
                        /// </summary>
                        public static readonly Guid ElementGuid = new Guid("{09683747-C84A-4AEB-B466-ED491D67C6E0}");

                        /// <summary>
                        /// Currency transfer labels are read from the DocsTypeBankTransferCurrency
                        /// resource members. Its Guid forms the second compatibility group on its
                        /// own, apart from the three kinds above.
                        /// </summary>
                        public static readonly string Symbol = Resource.DocsTypeBankTransferCurrencyDocumentSymbol;
                        public static readonly string Name = Resource.DocsTypeBankTransferCurrencyDocumentName;
                        public static readonly string Description = Resource.DocsTypeBankTransferCurrencyDocumentDescription;
                        public static readonly string Text = Resource.DocsTypeBankTransferCurrencyDocumentText;
                    }

                    /// <summary>
                    /// Identyfikuje typ przelewu SEPA
                    /// </summary>
                    public static class BankTransferSepa
                    {
                        /// <summary>
                        /// Identyfikator typu
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{DEC6451E-B719-402F-922E-9557D244C506}");

                        /// <summary>
                        /// Identyfikator elementu nadrzędnego
                        /// </summary>
                        public static readonly Guid ElementGuid = new Guid("{1336B640-F4E0-4D0B-BFCE-8755B324955C}");

                        /// <summary>
                        /// SEPA transfer labels are read from the DocsTypeBankTransferSepa resource
                        /// members. Its Guid alone forms the third compatibility group, so it is
                        /// grouped neither with Currency nor with the first three kinds.
                        /// </summary>
                        public static readonly string Symbol = Resource.DocsTypeBankTransferSepaDocumentSymbol;
                        public static readonly string Name = Resource.DocsTypeBankTransferSepaDocumentName;
                        public static readonly string Description = Resource.DocsTypeBankTransferSepaDocumentDescription;
                        public static readonly string Text = Resource.DocsTypeBankTransferSepaDocumentText;
                    }
                }

                /// <summary>
                /// Identyfikuje typ schowany obsługujący wyciągi bankowe
                /// </summary>
                public static class Statement
                {
                    /// <summary>
                    /// Identyfikuje typ wyciągów bankowych w systemie hBank
                    /// </summary>
                    public static readonly Guid Guid = new Guid("5B4D1F08-9293-4811-80B9-1CF626A1D338");

                    /// <summary>
                    /// Identyfikuje odpowiadający elementowi nadrzędnemu element typu
                    /// </summary>
                    public static readonly Guid ElementGuid = new Guid("{E7A4DF15-0C17-4034-A243-60BD0678664D}");

                    /// <summary>
                    /// Statement sits beside BankTransfer under Bank and takes its labels from the
                    /// DocsTypeBankStatement resource members. Its Guid is not the one
                    /// GetTypeDescriptionByIdentifier tests, so passing it to that method gives the
                    /// empty result.
                    /// </summary>
                    public static readonly string Symbol = Resource.DocsTypeBankStatementDocumentSymbol;
                    public static readonly string Name = Resource.DocsTypeBankStatementDocumentName;
                    public static readonly string Description = Resource.DocsTypeBankStatementDocumentDescription;
                    public static readonly string Text = Resource.DocsTypeBankStatementDocumentText;
                }

                /// <summary>
                /// Identyfikuje typ schowany obsługujący operacje bankowe z wyciągu bankowego
                /// </summary>
                public static class Operation
                {
                    /// <summary>
                    /// Identyfikuje typ operacji bankowych w systemie hBank
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{EFBA9635-5F8E-4e70-B603-3BE27130A3B2}");

                    /// <summary>
                    /// Identyfikuje odpowiadający elementowi nadrzędnemu element typu
                    /// </summary>
                    public static readonly Guid ElementGuid = new Guid("{4DF8E100-D6DB-4855-851C-CE44924EE303}");

                    /// <summary>
                    /// Operation's labels come from the DocsTypeBankOperation resource members.
                    /// This is the class read by GetTypeDescriptionByIdentifier, so if nothing
                    /// touched Operation earlier, its initializer, with these four Resource reads,
                    /// runs during the first call to that method.
                    /// </summary>
                    public static readonly string Symbol = Resource.DocsTypeBankOperationDocumentSymbol;
                    public static readonly string Name = Resource.DocsTypeBankOperationDocumentName;
                    public static readonly string Description = Resource.DocsTypeBankOperationDocumentDescription;
                    public static readonly string Text = Resource.DocsTypeBankOperationDocumentText;
                }
            }
        }

        /// <summary>
        /// Lists the dimension entries. Each is a static class with a Guid plus Symbol and Name
        /// strings written as literals, so unlike the type entries nothing here depends on
        /// Resource. Symbol and Name are equal for most entries but not for all
        /// (TransactionReference and most balance entries differ), so code comparing strings must
        /// pick the right one of the two.
        /// </summary>
        public static class Dimensions
        {
            /// <summary>
            /// BankAccountElementId uses its class name unchanged for both strings. Most of the
            /// dimensions that follow, up to BankReference, prefix both Symbol and Name with
            /// Operation, while Amount does not.
            /// </summary>
            public static class BankAccountElementId
            {
                public static readonly Guid Guid = new Guid("{404E68AF-4F60-4990-B190-6D77E0513E95}");
                public static readonly string Symbol = "BankAccountElementId";
                public static readonly string Name = "BankAccountElementId";
            }
            /// <summary>
            /// Symbol and Name both read OperationContractorName although the class is
            /// ContractorName; string lookups have to use the prefixed form. ContractorAddress
            /// below follows the same rule.
            /// </summary>
            public static class ContractorName
            {
                public static readonly Guid Guid = new Guid("{214E521E-8870-4245-BA2B-B84B91929C33}");
                public static readonly string Symbol = "OperationContractorName";
                public static readonly string Name = "OperationContractorName";
            }
            public static class ContractorAddress
            {
                public static readonly Guid Guid = new Guid("{77680490-5A7A-4838-87D3-CB7F0E00E5FD}");
                public static readonly string Symbol = "OperationContractorAddress";
                public static readonly string Name = "OperationContractorAddress";
            }
            /// <summary>
            /// CurrencyDate and AccountingDate are two separate date dimensions with distinct
            /// Guids, both carrying the Operation prefix in their strings.
            /// </summary>
            public static class CurrencyDate
            {
                public static readonly Guid Guid = new Guid("{326BE0A1-71B3-4468-B31B-A349822177F5}");
                public static readonly string Symbol = "OperationCurrencyDate";
                public static readonly string Name = "OperationCurrencyDate";
            }
            public static class AccountingDate
            {
                public static readonly Guid Guid = new Guid("{BCC3367D-8FE1-4e98-B6EE-A5796A4816BE}");
                public static readonly string Symbol = "OperationAccountingDate";
                public static readonly string Name = "OperationAccountingDate";
            }
            /// <summary>
            /// Sign is a separate dimension from Amount below, each with its own Guid; the balance
            /// groups further down follow the same split, with a Sign entry next to each balance
            /// value.
            /// </summary>
            public static class Sign
            {
                public static readonly Guid Guid = new Guid("{853A78B9-0137-4cf1-B36A-BA09DDDE7EEC}");
                public static readonly string Symbol = "OperationSign";
                public static readonly string Name = "OperationSign";
            }
            /// <summary>
            /// Amount keeps its plain name for Symbol and Name, without the Operation prefix its
            /// neighbours use, so a lookup for OperationAmount would not find it.
            /// </summary>
            public static class Amount
            {
                public static readonly Guid Guid = new Guid("{6D7765C0-BC71-475a-8ADD-5288079B43EB}");
                public static readonly string Symbol = "Amount";
                public static readonly string Name = "Amount";
            }
            /// <summary>
            /// OperationCodeGVC and OperationCodeSWIFT are two separate code dimensions; their
            /// class names already carry the Operation prefix, so Symbol and Name repeat them
            /// unchanged.
            /// </summary>
            public static class OperationCodeGVC
            {
                public static readonly Guid Guid = new Guid("{357E5E50-65C6-4a0e-93E8-889FC7C3A03F}");
                public static readonly string Symbol = "OperationCodeGVC";
                public static readonly string Name = "OperationCodeGVC";
            }
            public static class OperationCodeSWIFT
            {
                public static readonly Guid Guid = new Guid("{48B8DC37-495D-48f7-A396-59B5E8E3B2ED}");
                public static readonly string Symbol = "OperationCodeSWIFT";
                public static readonly string Name = "OperationCodeSWIFT";
            }
            /// <summary>
            /// OperationConversionCurrency and OperationConversionCurrencyRate form a pair with
            /// upper-case Guid literals; letter case in a literal does not change the parsed Guid
            /// value.
            /// </summary>
            public static class OperationConversionCurrency
            {
                public static readonly Guid Guid = new Guid("{1F000A7F-3DD6-40A2-ADFE-5C24646C0DB7}");
                public static readonly string Symbol = "OperationConversionCurrency";
                public static readonly string Name = "OperationConversionCurrency";
            }
            public static class OperationConversionCurrencyRate
            {
                public static readonly Guid Guid = new Guid("{8FE9F640-684A-476B-8A22-BE17BDF772FF}");
                public static readonly string Symbol = "OperationConversionCurrencyRate";
                public static readonly string Name = "OperationConversionCurrencyRate";
            }
            /// <summary>
            /// One of the entries whose two strings differ: Symbol is
            /// OperationTransactionReference, while Name is TransactionReference without the
            /// prefix, so a comparison against one string will not match the other.
            /// </summary>
            public static class TransactionReference
            {
                public static readonly Guid Guid = new Guid("{9F3B9649-680A-4fa0-8206-ED7619DD1344}");
                public static readonly string Symbol = "OperationTransactionReference";
                public static readonly string Name = "TransactionReference";
            }
            /// <summary>
            /// DayOrder and StatementOrder are two ordering dimensions with distinct Guids, both
            /// prefixed with Operation in their strings.
            /// </summary>
            public static class DayOrder
            {
                public static readonly Guid Guid = new Guid("{1CB2A0EC-2590-40f2-878E-200074E65EB5}");
                public static readonly string Symbol = "OperationDayOrder";
                public static readonly string Name = "OperationDayOrder";
            }
            public static class StatementOrder
            {
                public static readonly Guid Guid = new Guid("{365BE18D-1A9A-4E1B-AC05-22D4593CE14C}");
                public static readonly string Symbol = "OperationStatementOrder";
                public static readonly string Name = "OperationStatementOrder";
            }
            public static class CodeName
            {
                public static readonly Guid Guid = new Guid("{65808DB1-8F5B-4d2a-9F51-9FC931D90474}");
                public static readonly string Symbol = "OperationCodeName";
                public static readonly string Name = "OperationCodeName";
            }
            /// <summary>
            /// ClientInfo, ClientReference and BankReference keep the Operation-prefixed naming for
            /// both Symbol and Name.
            /// </summary>
            public static class ClientInfo
            {
                public static readonly Guid Guid = new Guid("{C8040591-B361-45e3-B90E-2F1C4867ED72}");
                public static readonly string Symbol = "OperationClientInfo";
                public static readonly string Name = "OperationClientInfo";
            }
            public static class ClientReference
            {
                public static readonly Guid Guid = new Guid("{D4955E23-C35C-4c07-9D02-4DACEBBEE4C1}");
                public static readonly string Symbol = "OperationClientReference";
                public static readonly string Name = "OperationClientReference";
            }
            public static class BankReference
            {
                public static readonly Guid Guid = new Guid("{FA762B43-6D5F-473b-9958-8CD30951AAAB}");
                public static readonly string Symbol = "OperationBankReference";
                public static readonly string Name = "OperationBankReference";
            }
            /// <summary>
            /// From AdditionalInfo through StatementNumber, Symbol and Name equal the class name
            /// with no prefix. ContractorAccount and ClientAccount are distinct from the
            /// RecipientAccount and PrincipalAccount dimensions further down.
            /// </summary>
            public static class AdditionalInfo
            {
                public static readonly Guid Guid = new Guid("{AB78303F-3B09-4d31-9049-6DEA74AB7679}");
                public static readonly string Symbol = "AdditionalInfo";
                public static readonly string Name = "AdditionalInfo";
            }
            public static class ContractorAccount
            {
                public static readonly Guid Guid = new Guid("{626CE775-332D-49a7-B5AF-789B60A6519B}");
                public static readonly string Symbol = "ContractorAccount";
                public static readonly string Name = "ContractorAccount";
            }
            public static class ClientAccount
            {
                public static readonly Guid Guid = new Guid("{F670875D-5E9B-4262-BB4E-4DDE2C6E51CC}");
                public static readonly string Symbol = "ClientAccount";
                public static readonly string Name = "ClientAccount";
            }
            /// <summary>
            /// ExportId, StatementAccountNumber and StatementNumber use the class name unchanged
            /// for both strings.
            /// </summary>
            public static class ExportId
            {
                public static readonly Guid Guid = new Guid("{BF367562-3626-4f3a-B60C-5BEDC45E8C71}");
                public static readonly string Symbol = "ExportId";
                public static readonly string Name = "ExportId";
            }
            public static class StatementAccountNumber
            {
                public static readonly Guid Guid = new Guid("{FD3139CA-D4EA-4509-BE9C-82DE7A321D50}");
                public static readonly string Symbol = "StatementAccountNumber";
                public static readonly string Name = "StatementAccountNumber";
            }
            public static class StatementNumber
            {
                public static readonly Guid Guid = new Guid("{C1DB3E67-BC94-4161-8EC0-C892F370E799}");
                public static readonly string Symbol = "StatementNumber";
                public static readonly string Name = "StatementNumber";
            }
            /// <summary>
            /// The opening, actual and closing balances each have four dimensions (currency type,
            /// value, date and sign), twelve in all. Symbol always equals the class name, while
            /// Name has an Account prefix in eleven of them; this entry is the one whose Name has
            /// no prefix.
            /// </summary>
            public static class OpenBalanceCurrencyType
            {
                public static readonly Guid Guid = new Guid("{0FBF1317-4CEF-4285-8BEC-2175407AAA27}");
                public static readonly string Symbol = "OpenBalanceCurrencyType";
                public static readonly string Name = "OpenBalanceCurrencyType";
            }
            /// <summary>
            /// Symbol is OpenBalance but Name is AccountOpenBalance; a lookup by Name must use the
            /// prefixed string, as it must for the date and sign entries that follow.
            /// </summary>
            public static class OpenBalance
            {
                public static readonly Guid Guid = new Guid("{C4E3C504-787F-472e-B28D-7AF30EDD4483}");
                public static readonly string Symbol = "OpenBalance";
                public static readonly string Name = "AccountOpenBalance";
            }
            public static class OpenBalanceDate
            {
                public static readonly Guid Guid = new Guid("{9DC11D36-D9CE-4d01-9C12-C3A78EB355FB}");
                public static readonly string Symbol = "OpenBalanceDate";
                public static readonly string Name = "AccountOpenBalanceDate";
            }
            public static class OpenBalanceSign
            {
                public static readonly Guid Guid = new Guid("{DFC5B87F-1BE8-42ea-B8B3-38A915EDB4C4}");
                public static readonly string Symbol = "OpenBalanceSign";
                public static readonly string Name = "AccountOpenBalanceSign";
            }
            /// <summary>
            /// Unlike its opening-balance counterpart, ActualBalanceCurrencyType carries the
            /// Account prefix in its Name.
            /// </summary>
            public static class ActualBalanceCurrencyType
            {
                public static readonly Guid Guid = new Guid("{ADEEE26C-5282-4938-8B36-6A28F8509835}");
                public static readonly string Symbol = "ActualBalanceCurrencyType";
                public static readonly string Name = "AccountActualBalanceCurrencyType";
            }
            public static class ActualBalance
            {
                public static readonly Guid Guid = new Guid("{DBB32C8F-5252-4044-B460-E95D05FEF49F}");
                public static readonly string Symbol = "ActualBalance";
                public static readonly string Name = "AccountActualBalance";
            }
            public static class ActualBalanceDate
            {
                public static readonly Guid Guid = new Guid("{8FDE2424-C1E4-4f8b-BB45-FC7ADE9C8683}");
                public static readonly string Symbol = "ActualBalanceDate";
                public static readonly string Name = "AccountActualBalanceDate";
            }
            public static class ActualBalanceSign
            {
                public static readonly Guid Guid = new Guid("{2EC1F27E-C03A-44ea-8B5A-7ED7E080AF96}");
                public static readonly string Symbol = "ActualBalanceSign";
                public static readonly string Name = "AccountActualBalanceSign";
            }
            /// <summary>
            /// The closing-balance group mirrors the actual-balance group, with every Name prefixed
            /// by Account and every Symbol equal to the class name.
            /// </summary>
            public static class CloseBalanceCurrencyType
            {
                public static readonly Guid Guid = new Guid("{E452BC15-6BBA-4a8c-9FC7-B74B965A207F}");
                public static readonly string Symbol = "CloseBalanceCurrencyType";
                public static readonly string Name = "AccountCloseBalanceCurrencyType";
            }
            public static class CloseBalance
            {
                public static readonly Guid Guid = new Guid("{A4973D11-B5C3-48cd-A2BE-0645F4162B4B}");
                public static readonly string Symbol = "CloseBalance";
                public static readonly string Name = "AccountCloseBalance";
            }
            public static class CloseBalanceDate
            {
                public static readonly Guid Guid = new Guid("{64F504D8-F321-4adb-9340-ADAE076D1802}");
                public static readonly string Symbol = "CloseBalanceDate";
                public static readonly string Name = "AccountCloseBalanceDate";
            }
            public static class CloseBalanceSign
            {
                public static readonly Guid Guid = new Guid("{148B40BB-FF9C-4297-8746-14EB5E0EA780}");
                public static readonly string Symbol = "CloseBalanceSign";
                public static readonly string Name = "AccountCloseBalanceSign";
            }
            /// <summary>
            /// BankAddnotation is spelled this way in the class name, Symbol and Name alike; string
            /// matches must use the same spelling.
            /// </summary>
            public static class BankAddnotation
            {
                public static readonly Guid Guid = new Guid("{F3A20486-E651-462f-8E2A-FCE9412F42F7}");
                public static readonly string Symbol = "BankAddnotation";
                public static readonly string Name = "BankAddnotation";
            }
            /// <summary>
            /// The Guid literal is in lower case; the Guid constructor reads hexadecimal digits
            /// regardless of case, so this value compares equal to the same digits written in upper
            /// case.
            /// </summary>
            public static class ModuleCode
            {
                public static readonly Guid Guid = new Guid("{82e11ecc-3308-4df5-8ef8-6059710be4b9}");
                public static readonly string Symbol = "ModuleCode";
                public static readonly string Name = "ModuleCode";
            }
            /// <summary>
            /// RealizationDate opens the run of transfer-related dimensions, whose Symbol and Name
            /// both repeat the class name.
            /// </summary>
            public static class RealizationDate
            {
                public static readonly Guid Guid = new Guid("{14B8D3A2-64C8-4de4-AAEC-256A6116A0F0}");
                public static readonly string Symbol = "RealizationDate";
                public static readonly string Name = "RealizationDate";
            }
            /// <summary>
            /// The recipient side has six dimensions: account, SWIFT/BIC code, name, street, place
            /// and post code. The principal side below has the same six under Principal names, plus
            /// PrincipalIdentifier and PrincipalIdentifierType further on.
            /// </summary>
            public static class RecipientAccount
            {
                public static readonly Guid Guid = new Guid("{FDCD1266-1220-48fb-8127-1D0FABFC3333}");
                public static readonly string Symbol = "RecipientAccount";
                public static readonly string Name = "RecipientAccount";
            }
            /// <summary>
            /// RecipientSwiftBicCode and PrincipalSwiftBicCode use upper-case literals with braces;
            /// the mixed literal styles throughout this class all parse to ordinary Guid values,
            /// and a malformed literal would throw a FormatException during type initialization.
            /// </summary>
            public static class RecipientSwiftBicCode
            {
                public static readonly Guid Guid = new Guid("{4CC3016F-351B-4BA7-97B3-C0D495D67E75}");
                public static readonly string Symbol = "RecipientSwiftBicCode";
                public static readonly string Name = "RecipientSwiftBicCode";
            }
            public static class PrincipalSwiftBicCode
            {
                public static readonly Guid Guid = new Guid("{900FCBD1-923E-4EF4-9703-353E2DA729E6}");
                public static readonly string Symbol = "PrincipalSwiftBicCode";
                public static readonly string Name = "PrincipalSwiftBicCode";
            }
            public static class RecipientName
            {
                public static readonly Guid Guid = new Guid("{2248F681-9525-40a4-A4B7-909BF8B9A2E0}");
                public static readonly string Symbol = "RecipientName";
                public static readonly string Name = "RecipientName";
            }
            public static class RecipientStreet
            {
                public static readonly Guid Guid = new Guid("{E583AFE7-7B3E-4a5b-ADBB-1187ECF1A33D}");
                public static readonly string Symbol = "RecipientStreet";
                public static readonly string Name = "RecipientStreet";
            }
            public static class RecipientPlace
            {
                public static readonly Guid Guid = new Guid("{786BF665-AA57-46f5-9FDD-948FDECE8825}");
                public static readonly string Symbol = "RecipientPlace";
                public static readonly string Name = "RecipientPlace";
            }
            public static class RecipientPostCode
            {
                public static readonly Guid Guid = new Guid("{DA79F411-36DD-40e2-A17D-B270BB1EF018}");
                public static readonly string Symbol = "RecipientPostCode";
                public static readonly string Name = "RecipientPostCode";
            }
            /// <summary>
            /// PrincipalAccount opens the remaining principal dimensions. PrincipalSwiftBicCode
            /// sits above, next to its recipient counterpart; the order of declarations has no
            /// effect on any value.
            /// </summary>
            public static class PrincipalAccount
            {
                public static readonly Guid Guid = new Guid("{096E1B01-7233-4755-81FB-9F68F69BB164}");
                public static readonly string Symbol = "PrincipalAccount";
                public static readonly string Name = "PrincipalAccount";
            }
            public static class PrincipalName
            {
                public static readonly Guid Guid = new Guid("{806E9FF3-0C49-47e0-8F9E-3A425A9EFD8C}");
                public static readonly string Symbol = "PrincipalName";
                public static readonly string Name = "PrincipalName";
            }
            public static class PrincipalStreet
            {
                public static readonly Guid Guid = new Guid("{80C87119-6FAA-476f-8D66-66A79A8C51F1}");
                public static readonly string Symbol = "PrincipalStreet";
                public static readonly string Name = "PrincipalStreet";
            }
            public static class PrincipalPlace
            {
                public static readonly Guid Guid = new Guid("{3EA20C2F-8523-4b32-AE0F-E26C668DC5C8}");
                public static readonly string Symbol = "PrincipalPlace";
                public static readonly string Name = "PrincipalPlace";
            }
            public static class PrincipalPostCode
            {
                public static readonly Guid Guid = new Guid("{5BE2BAD3-8290-4794-A441-477FE5C4E57A}");
                public static readonly string Symbol = "PrincipalPostCode";
                public static readonly string Name = "PrincipalPostCode";
            }

            /// <summary>
            /// Title is a single text dimension whose Symbol and Name both equal the class name.
            /// </summary>
            public static class Title
            {
                public static readonly Guid Guid = new Guid("{E94CC71D-1356-4a4a-B779-ACE997D04B35}");
                public static readonly string Symbol = "Title";
                public static readonly string Name = "Title";
            }

            /// <summary>
            /// PeriodType and PeriodValue form a pair, and Period further down is a third, separate
            /// dimension; each of the three has its own Guid.
            /// </summary>
            public static class PeriodType
            {
                public static readonly Guid Guid = new Guid("{2A887D92-068B-42e8-8488-C42DC83E153B}");
                public static readonly string Symbol = "PeriodType";
                public static readonly string Name = "PeriodType";
            }

            public static class PeriodValue
            {
                public static readonly Guid Guid = new Guid("{DD3C44E7-B920-4bc3-992E-C26000D6A5CB}");
                public static readonly string Symbol = "PeriodValue";
                public static readonly string Name = "PeriodValue";
            }

            /// <summary>
            /// PrincipalIdentifier is paired with PrincipalIdentifierType, and PayerIdentifier with
            /// PayerIdentifierType below; in each pair the value and its type are separate
            /// dimensions.
            /// </summary>
            public static class PrincipalIdentifier
            {
                public static readonly Guid Guid = new Guid("{36927469-3BA3-4638-8A69-CFAB4B9F004E}");
                public static readonly string Symbol = "PrincipalIdentifier";
                public static readonly string Name = "PrincipalIdentifier";
            }

            public static class PrincipalIdentifierType
            {
                public static readonly Guid Guid = new Guid("{23A7B940-3BE0-4eb5-940C-C402313522A4}");
                public static readonly string Symbol = "PrincipalIdentifierType";
                public static readonly string Name = "PrincipalIdentifierType";
            }

            /// <summary>
            /// FormSymbol and ObligationIdentification are independent dimensions whose strings
            /// equal the class name.
            /// </summary>
            public static class FormSymbol
            {
                public static readonly Guid Guid = new Guid("{391DC470-C328-4386-96A4-A698F4106EC9}");
                public static readonly string Symbol = "FormSymbol";
                public static readonly string Name = "FormSymbol";
            }

            public static class ObligationIdentification
            {
                public static readonly Guid Guid = new Guid("{42D4ED02-3AA1-45ee-877D-1F4626A233DC}");
                public static readonly string Symbol = "ObligationIdentification";
                public static readonly string Name = "ObligationIdentification";
            }

            public static class PayerIdentifier
            {
                public static readonly Guid Guid = new Guid("{A724381E-54A1-4b76-8AAC-53575360FF28}");
                public static readonly string Symbol = "PayerIdentifier";
                public static readonly string Name = "PayerIdentifier";
            }

            public static class PayerIdentifierType
            {
                public static readonly Guid Guid = new Guid("{2A421F3E-7F31-4b4e-959F-D57D50ECE3E3}");
                public static readonly string Symbol = "PayerIdentifierType";
                public static readonly string Name = "PayerIdentifierType";
            }

            /// <summary>
            /// PayerNIPIdentifier has its own Guid, distinct from the generic PayerIdentifier above
            /// and from TransferNIP further down.
            /// </summary>
            public static class PayerNIPIdentifier
            {
                public static readonly Guid Guid = new Guid("{4B26B76D-79F2-441b-A0D1-CF0B832B1834}");
                public static readonly string Symbol = "PayerNIPIdentifier";
                public static readonly string Name = "PayerNIPIdentifier";
            }

            public static class PaymentType
            {
                public static readonly Guid Guid = new Guid("{BFB02AC1-AD59-4721-977F-768C1C5001C1}");
                public static readonly string Symbol = "PaymentType";
                public static readonly string Name = "PaymentType";
            }

            public static class Period
            {
                public static readonly Guid Guid = new Guid("{F6F1767E-D16A-463e-B827-DF561AE32DD6}");
                public static readonly string Symbol = "Period";
                public static readonly string Name = "Period";
            }

            /// <summary>
            /// DeclarationNumber and DecisionNumber are separate number dimensions with their own
            /// Guids.
            /// </summary>
            public static class DeclarationNumber
            {
                public static readonly Guid Guid = new Guid("{230072D6-0AD7-4674-A214-C21AD04A97E9}");
                public static readonly string Symbol = "DeclarationNumber";
                public static readonly string Name = "DeclarationNumber";
            }

            public static class DecisionNumber
            {
                public static readonly Guid Guid = new Guid("{21FC1135-5F88-427f-B0A2-B4E0A7844FFF}");
                public static readonly string Symbol = "DecisionNumber";
                public static readonly string Name = "DecisionNumber";
            }

            /// <summary>
            /// Currency is a general dimension, separate from OperationConversionCurrency and from
            /// the balance currency types above.
            /// </summary>
            public static class Currency
            {
                public static readonly Guid Guid = new Guid("{C567166D-9901-4D91-9E92-43E2B857D0CD}");
                public static readonly string Symbol = "Currency";
                public static readonly string Name = "Currency";
            }

            /// <summary>
            /// TranferCharges is spelled this way in the class name, Symbol and Name; any code
            /// matching on these strings must use the same spelling.
            /// </summary>
            public static class TranferCharges
            {
                public static readonly Guid Guid = new Guid("{5D5DD7B1-9883-40AA-9BF6-CD27D679C102}");
                public static readonly string Symbol = "TranferCharges";
                public static readonly string Name = "TranferCharges";
            }

            /// <summary>
            /// VatTransfer, TransferVatAmount, TransferInvoiceNumber, TransferNIP and
            /// TransferPaymentID form one run of transfer dimensions with upper-case Guid literals.
            /// </summary>
            public static class VatTransfer
            {
                public static readonly Guid Guid = new Guid("{6BC41FBA-C2AB-4544-9BC2-1F12B5AF11BC}");
                public static readonly string Symbol = "VatTransfer";
                public static readonly string Name = "VatTransfer";
            }

            public static class TransferVatAmount
            {
                public static readonly Guid Guid = new Guid("{7ADCDA59-FB4D-4729-84A3-F0594BB35960}");
                public static readonly string Symbol = "TransferVatAmount";
                public static readonly string Name = "TransferVatAmount";
            }

            public static class TransferInvoiceNumber
            {
                public static readonly Guid Guid = new Guid("{0A341C1A-A1BD-48E9-8378-D684C8D96E7C}");
                public static readonly string Symbol = "TransferInvoiceNumber";
                public static readonly string Name = "TransferInvoiceNumber";
            }

            public static class TransferNIP
            {
                public static readonly Guid Guid = new Guid("{7585AB8F-19B1-46EC-BE0B-735FE9DAAF00}");
                public static readonly string Symbol = "TransferNIP";
                public static readonly string Name = "TransferNIP";
            }

            /// <summary>
            /// The class name ends in ID, but Symbol and Name end in Id; string equality in .NET is
            /// ordinal and case-sensitive by default, so TransferPaymentID would not match either
            /// string.
            /// </summary>
            public static class TransferPaymentID
            {
                public static readonly Guid Guid = new Guid("{D5049334-2726-45DD-8326-7C7DAFA6281C}");
                public static readonly string Symbol = "TransferPaymentId";
                public static readonly string Name = "TransferPaymentId";
            }

            /// <summary>
            /// WhiteList and WhiteListDate are separate dimensions; the date has its own Guid
            /// rather than being tied to WhiteList in code.
            /// </summary>
            public static class WhiteList
            {
                public static readonly Guid Guid = new Guid("{F83A210C-83E3-4F1D-9D69-E1A750329380}");
                public static readonly string Symbol = "WhiteList";
                public static readonly string Name = "WhiteList";
            }

            public static class WhiteListDate
            {
                public static readonly Guid Guid = new Guid("{E4B08580-8682-4E7C-B14B-BC4FC2B38C16}");
                public static readonly string Symbol = "WhiteListDate";
                public static readonly string Name = "WhiteListDate";
            }
        }

        /// <summary>
        /// First declares TransfersInFilesCompatibility, an array of three Guid arrays built from
        /// the transfer type Guids: Plain, ZUS and US together, then Currency alone, then Sepa
        /// alone. Two types share a group only when they sit in the same inner array; for example
        /// Plain and US are both in group 0, while Currency is in group 1. readonly fixes only the
        /// outer reference, so inner entries can still be assigned; readers must not write to them.
        /// Each classification after it pairs a Guid, Name and Description with a nested Definition
        /// holding the same three.
        /// </summary>
        public static class Clasifications
        {
            /// <summary>
            /// Udostępnia informacje na temat kompatybilności plików przelewu
            /// </summary>
            public static readonly Guid[][] TransfersInFilesCompatibility = new Guid[][] {
                new Guid[] { Types.Bank.BankTransfer.BankTransferPlain.Guid, Types.Bank.BankTransfer.BankTransferZUS.Guid, Types.Bank.BankTransfer.BankTransferUS.Guid },
                new Guid[] { Types.Bank.BankTransfer.BankTransferCurrency.Guid },
                new Guid[] { Types.Bank.BankTransfer.BankTransferSepa.Guid } };

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Operacja bankowa
            /// </summary>
            public static class BankOperationDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Operacja bankowa
                /// </summary>
                public static readonly Guid Guid = new Guid("{FCC089EF-6003-4867-AC63-773701C28748}");

                /// <summary>
                /// BankOperationDocument is the only classification whose Name and Description are
                /// string literals; the others read theirs from Resource. Its Name is the same
                /// literal as its Definition's Name below, while the two Descriptions differ.
                /// </summary>
                public static readonly string Name = "Operacje bankowe";
                public static readonly string Description = "Klasyfikacja operacji bankowych";

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu BankOperation w systemie hBank - schowanemu do typu Bank.Bank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{AC977C9D-24E2-430b-9E4C-6C61196E1B12}");

                    /// <summary>
                    /// Same Name literal as the classification above, so code that must tell the
                    /// classification from its definition has to compare Guids, not Names.
                    /// </summary>
                    public static readonly string Name = "Operacje bankowe";
                    public static readonly string Description = "Definicja klasyfikacji operacji bankowych";
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Wyciąg bankowy
            /// </summary>
            public static class BankStatement
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Wyciąg bankowy
                /// </summary>
                public static readonly Guid Guid = new Guid("{5FE44733-DB4E-4e0e-9717-0F9C9C78AAED}");

                /// <summary>
                /// The BankStatement classification reads its labels from Resource when the class
                /// is first initialized; its Definition reads its own pair separately, on its own
                /// first access.
                /// </summary>
                public static readonly string Name = Resource.BankStatementsDocumentsClasificationName;
                public static readonly string Description = Resource.BankStatementsDocumentsClasificationDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu BankStatement w systemie hBank - schowanemu do typu Bank.Bank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{3FB68423-CF0F-4476-8A75-948B7E4BACAC}");

                    /// <summary>
                    /// The definition's labels come from Resource members distinct from those of
                    /// the BankStatement classification above.
                    /// </summary>
                    public static readonly string Name = Resource.BankStatementsDocumentsClasificationDefinitionName;
                    public static readonly string Description = Resource.BankStatementsDocumentsClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy
            /// </summary>
            public static class BankTransferDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew - schownego do typu Bank.BankTransfer hBank
                /// </summary>
                public static readonly Guid Guid = new Guid("{e72289a9-0abd-4174-89dd-a1d3e5a5e6c0}");

                /// <summary>
                /// BankTransferDocument covers the BankTransfer type as a whole; the five
                /// classifications after it cover each transfer kind separately.
                /// </summary>
                public static readonly string Name = Resource.BankTransferDocumentName;
                public static readonly string Description = Resource.BankTransferDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{c8002bce-33fc-4131-8486-e2e69e39752d}");

                    /// <summary>
                    /// Definition labels for the whole-transfer classification, initialized
                    /// independently from the outer class.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferDocumentClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy
            /// </summary>
            public static class BankTransferPlainDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew Plain
                /// </summary>
                public static readonly Guid Guid = new Guid("{ca674924-1dc2-4120-aae0-27d4158b44c5}");

                /// <summary>
                /// Plain transfer classification. Its labels come from the
                /// BankTransferPlainDocument resource members, which are separate from the
                /// DocsTypeBankTransferPlain members read by the type entry.
                /// </summary>
                public static readonly string Name = Resource.BankTransferPlainDocumentName;
                public static readonly string Description = Resource.BankTransferPlainDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer.BankTransferPlain w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{5df42ca1-d4f4-4059-8066-99cbd1f97aaf}");

                    /// <summary>
                    /// The definition reads its own Resource pair; a failed read here surfaces only
                    /// on access to this Definition class, not to BankTransferPlainDocument itself.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferPlainDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferPlainDocumentClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy ZUS
            /// </summary>
            public static class BankTransferZusDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew ZUS
                /// </summary>
                public static readonly Guid Guid = new Guid("{7714cc43-564c-45bf-9c2f-d5364891a994}");

                /// <summary>
                /// ZUS transfer classification. The class name spells Zus while the type entry
                /// spells ZUS, and nothing in these classes holds a reference to the type entry
                /// beyond that naming.
                /// </summary>
                public static readonly string Name = Resource.BankTransferZUSDocumentName;
                public static readonly string Description = Resource.BankTransferZUSDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer.BankTransferZUS w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{0b8fa8c4-ae7e-4bef-a54d-f67b9a8c00a3}");

                    /// <summary>
                    /// Definition labels for the ZUS transfer classification, read from their own
                    /// Resource members.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferZUSDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferZUSDocumentClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy US
            /// </summary>
            public static class BankTransferUsDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew US
                /// </summary>
                public static readonly Guid Guid = new Guid("{7a06d30d-9183-423d-9b30-e2dd11c9a301}");

                /// <summary>
                /// US transfer classification, named BankTransferUsDocument, with labels read from
                /// the BankTransferUSDocument resource members.
                /// </summary>
                public static readonly string Name = Resource.BankTransferUSDocumentName;
                public static readonly string Description = Resource.BankTransferUSDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer.BankTransferUS w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{e31a7ca5-4a6f-403f-80ca-a2ca07471356}");

                    /// <summary>
                    /// Definition labels for the US transfer classification.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferUSDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferUSDocumentClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy walutowy
            /// </summary>
            public static class BankTransferCurrencyDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew bankowy walutowy
                /// </summary>
                public static readonly Guid Guid = new Guid("{2BC9E673-5286-4BB3-A2F9-F03FFC7A511E}");
                /// <summary>
                /// Currency transfer classification, matched by name to the BankTransferCurrency
                /// type whose Guid forms the second compatibility group.
                /// </summary>
                public static readonly string Name = Resource.BankTransferCurrencyDocumentName;
                public static readonly string Description = Resource.BankTransferCurrencyDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer.BankTransferCurrency w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{B5B18F87-F1B5-4F74-B1BC-41DC9FEC9695}");

                    /// <summary>
                    /// Definition labels for the currency transfer classification.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferCurrencyDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferCurrencyDocumentClasificationDefinitionDescription;
                }
            }

            /// <summary>
            /// Udostępnia klasyfikację typów dokumentów dla typu schowanego Przelew bankowy SEPA
            /// </summary>
            public static class BankTransferSepaDocument
            {
                /// <summary>
                /// Identyfikuje klasyfikację przypisaną dokumentom typu Przelew bankowy SEPA
                /// </summary>
                public static readonly Guid Guid = new Guid("{21DD1B1D-43DA-404A-AECA-868331FD619A}");

                /// <summary>
                /// SEPA transfer classification, matched by name to the BankTransferSepa type whose
                /// Guid forms the third compatibility group.
                /// </summary>
                public static readonly string Name = Resource.BankTransferSepaDocumentName;
                public static readonly string Description = Resource.BankTransferSepaDocumentDescription;

                /// <summary>
                /// Identyfikuje definicję klasyfikacji w systemie hBank
                /// </summary>
                public static class Definition
                {
                    /// <summary>
                    /// Identyfikuje definicję klasyfikacji przypisanej dokumentom typu Bank.BankTransfer.BankTransferSepa w systemie hBank.
                    /// </summary>
                    public static readonly Guid Guid = new Guid("{8F952305-BDDB-488C-9EC1-7CC1B37ABD57}");

                    /// <summary>
                    /// Definition labels for the SEPA transfer classification.
                    /// </summary>
                    public static readonly string Name = Resource.BankTransferSepaDocumentClasificationDefinitionName;
                    public static readonly string Description = Resource.BankTransferSepaDocumentClasificationDefinitionDescription;
                }
            }
        }

        /// <summary>
        /// Adds elements to three dictionaries whose own Guid and Name are taken from the
        /// PredefinedResources dictionaries class, so each dictionary's identity follows that class
        /// and only the elements are defined here.
        /// </summary>
        public static class Dictionaries
        {
            public static class Actions
            {
                /// <summary>
                /// Actions, LinkTypes and Statuses copy the dictionary Guid during initialization;
                /// these are readonly fields rather than constants, so the value is read from
                /// PredefinedResources at run time instead of being fixed when this class is
                /// compiled.
                /// </summary>
                public static readonly Guid Guid = PrilaDex.Documents.PredefinedResources.Dictionaries.Actions.Guid;
                public static readonly string Name = PrilaDex.Documents.PredefinedResources.Dictionaries.Actions.Name;

                /// <summary>
                /// Holds six action entries: Pack, Cancel, BankReject, Export, PrintDetails and
                /// LinkTransferWithOpetration.
                /// </summary>
                public static class Elements
                {
                    public static class Pack
                    {
                        /// <summary>
                        /// Identyfikuje akcję Paczuj przelew.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{21AD7EF8-6D85-47c9-A2B0-C3E76977BCD6}");

                        /// <summary>
                        /// Pack reads Symbol, Name and Description from Resource; PrintDetails is
                        /// the only other action that does, while Cancel, BankReject, Export and
                        /// LinkTransferWithOpetration use literals.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemActionPackSymbol;
                        public static readonly string Name = Resource.ElemActionPackName;
                        public static readonly string Description = Resource.ElemActionPackDescription;
                    }

                    public static class Cancel
                    {
                        /// <summary>
                        /// Identyfikuje akcję Anuluj przelew.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{C2CF4E51-01DE-46b9-8FCC-11B322E9A1C2}");

                        /// <summary>
                        /// Cancel's Symbol is CancelTransfer, not the class name; string lookups
                        /// must use CancelTransfer.
                        /// </summary>
                        public static readonly string Symbol = "CancelTransfer";
                        public static readonly string Name = "Anuluj wysłany przelew";
                        public static readonly string Description = "Anulowanie wysłanego przelewu.";
                    }

                    /// <summary>
                    /// BankReject is an action; the status with a similar name lives under
                    /// Statuses.Elements.BankRejected with a different Guid, so an action Guid and
                    /// a status Guid are never interchangeable.
                    /// </summary>
                    public static class BankReject
                    {
                        /// <summary>
                        /// Identyfikuje akcję Oznacz jako odrzucony przez bank.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{CB003B91-3581-4389-940A-8769CDC185BF}");

                        public static readonly string Symbol = "BankReject";
                        public static readonly string Name = "Oznacz jako odrzucony przez bank";
                        public static readonly string Description = "Oznaczenie przelewu jako odrzuconego przez bank";
                    }

                    public static class Export
                    {
                        /// <summary>
                        /// Identyfikuje akcję Eksport.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{723818B5-E9F4-4c8c-B898-A11C2647485E}");

                        /// <summary>
                        /// Export's Symbol equals its class name.
                        /// </summary>
                        public static readonly string Symbol = "Export";
                        public static readonly string Name = "Eksport";
                        public static readonly string Description = "Eksport dokumentu do pliku";
                    }

                    public static class PrintDetails
                    {
                        /// <summary>
                        /// Identyfikuje akcję Wydruk szczegółów
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{4A8F5284-4307-4f05-9166-A011C15BFA00}");

                        /// <summary>
                        /// PrintDetails reads all three labels from Resource when first
                        /// initialized.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemActionPrintDetailsSymbol;
                        public static readonly string Name = Resource.ElemActionPrintDetailsName;
                        public static readonly string Description = Resource.ElemActionPrintDetailsDescription;
                    }

                    public static class LinkTransferWithOpetration
                    {
                        /// <summary>
                        /// Identyfikuje akcję powiązania przelewów z operacjami bankowymi
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{B0E9BBA7-AA06-480f-839B-CD1129644A12}");

                        /// <summary>
                        /// The Symbol keeps the Opetration spelling used in the class name; a
                        /// lookup spelled with Operation would not match.
                        /// </summary>
                        public static readonly string Symbol = "LinkTransferWithOpetration";
                        public static readonly string Name = "Powiąż z operacją bankową";
                        public static readonly string Description = "Powiązanie przelewów z operacją bankową";
                    }
                }
            }

            /// <summary>
            /// LinkTypes takes its dictionary Guid and Name from PredefinedResources, like Actions;
            /// all of its elements read their labels from Resource.
            /// </summary>
            public static class LinkTypes
            {
                public static readonly Guid Guid = PrilaDex.Documents.PredefinedResources.Dictionaries.LinkTypes.Guid;
                public static readonly string Name = PrilaDex.Documents.PredefinedResources.Dictionaries.LinkTypes.Name;

                /// <summary>
                /// Five link-type elements: BankOperation, BankStatement, BankTransfer, and the VAT
                /// pair BankVATOperationPrimary and BankVATOperationSecondary.
                /// </summary>
                public static class Elements
                {
                    public static class BankOperation
                    {
                        /// <summary>
                        /// Identyfikuje elementy Hierarchiczne słownika Typy powiązań systemu Finanse i Ksiegowość. 
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{E36A6EFF-1AD1-4275-ABF6-8A87F74FE6F4}");

                        /// <summary>
                        /// BankOperation link labels come from the ElemLinkTypeBankOperation
                        /// resource members.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemLinkTypeBankOperationSymbol;
                        public static readonly string Name = Resource.ElemLinkTypeBankOperationName;
                        public static readonly string Description = Resource.ElemLinkTypeBankOperationDescription;
                    }

                    public static class BankStatement
                    {
                        /// <summary>
                        /// Identyfikuje elementy Hierarchiczne słownika Typy powiązań systemu Finanse i Ksiegowość. 
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{854DAC5C-8E34-4ed8-8D40-25449B79CEBC}");

                        /// <summary>
                        /// The class is BankStatement, but its labels come from the
                        /// ElemLinkTypeStatement resource members.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemLinkTypeStatementSymbol;
                        public static readonly string Name = Resource.ElemLinkTypeStatementName;
                        public static readonly string Description = Resource.ElemLinkTypeStatementDescription;
                    }

                    public static class BankTransfer
                    {
                        /// <summary>
                        /// Identyfikuje elementy Hierarchiczne słownika Typy powiązań systemu Finanse i Ksiegowość. 
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{310C6F66-609A-4180-BF59-0B486A120C04}");

                        /// <summary>
                        /// Labels come from the ElemLinkTypeBankTransferPlain resource members,
                        /// although the class is named BankTransfer.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemLinkTypeBankTransferPlainSymbol;
                        public static readonly string Name = Resource.ElemLinkTypeBankTransferPlainName;
                        public static readonly string Description = Resource.ElemLinkTypeBankTransferPlainDescription;
                    }

                    /// <summary>
                    /// Primary and Secondary have distinct Guids and separate resource labels; by
                    /// their summaries, each stands for one of the two directions of a VAT-account
                    /// link.
                    /// </summary>
                    public static class BankVATOperationPrimary
                    {
                        /// <summary>
                        /// Identyfikuje element Hierarchiczny słownika Typy powiązań systemu Finanse i Ksiegowość odpowiedzialnego za powiązanie
                        /// operacji na rachunku VAT z operacją, do której ma odniesienie. W przypadku rachunku przejściowego w strukturze bankowej
                        /// operacja na tym rachunku to pierwowzór operacji, do której ma odniesienie identyfikowane przez nią powiązanie.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{8975AAFB-078B-4963-A386-1ADF53105ABD}");

                        /// <summary>
                        /// Primary link labels are read from the
                        /// ElemLinkTypeBankVATOperationPrimary resource members.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemLinkTypeBankVATOperationPrimarySymbol;
                        public static readonly string Name = Resource.ElemLinkTypeBankVATOperationPrimaryName;
                        public static readonly string Description = Resource.ElemLinkTypeBankVATOperationPrimaryDescription;
                    }

                    public static class BankVATOperationSecondary
                    {
                        /// <summary>
                        /// Identyfikuje element Hierarchiczny słownika Typy powiązań systemu Finanse i Ksiegowość odpowiedzialnego za powiązanie
                        /// operacji z operacją na rachunku VAT, z którą jest powiązana. W przypadku rachunku przejściowego w strukturze bankowej
                        /// operacja na właściwym rachunku to pierwowzór operacji, z którą jest powiązana identyfikowane przez powiązanie.
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{76159ADF-AB7F-47B4-B7D8-7FBBF676781D}");

                        /// <summary>
                        /// Secondary link labels are read from their own resource members, separate
                        /// from the Primary ones.
                        /// </summary>
                        public static readonly string Symbol = Resource.ElemLinkTypeBankVATOperationSecondarySymbol;
                        public static readonly string Name = Resource.ElemLinkTypeBankVATOperationSecondaryName;
                        public static readonly string Description = Resource.ElemLinkTypeBankVATOperationSecondaryDescription;
                    }
                }
            }

            /// <summary>
            /// Statuses takes its Guid and Name from the States dictionary in PredefinedResources;
            /// the elements below are transfer statuses with literal labels.
            /// </summary>
            public static class Statuses
            {
                public static readonly Guid Guid = PrilaDex.Documents.PredefinedResources.Dictionaries.States.Guid;
                public static readonly string Name = PrilaDex.Documents.PredefinedResources.Dictionaries.States.Name;

                /// <summary>
                /// Five status elements: ToSend, Executed, NotAccepted, ForAcceptance and
                /// BankRejected. Each Symbol equals its class name, and none of them reads
                /// Resource.
                /// </summary>
                public static class Elements
                {
                    public static class ToSend
                    {
                        /// <summary>
                        /// Identyfikuje stan Do wysłania
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{AD216BD2-26A2-4228-B352-BD25C55EBF91}");

                        /// <summary>
                        /// ToSend's labels are literals, so its initialization cannot fail on a
                        /// Resource read.
                        /// </summary>
                        public static readonly string Symbol = "ToSend";
                        public static readonly string Name = "Do wysłania";
                        public static readonly string Description = "Dokument przelewu do wysłania";
                    }

                    public static class Executed
                    {
                        /// <summary>
                        /// Identyfikuje stan Zrealizowany
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{F0FD516B-0D63-4628-AF1F-1445E588C341}");

                        public static readonly string Symbol = "Executed";
                        public static readonly string Name = "Zrealizowany";
                        public static readonly string Description = "Dokument przelewu zrealizowany";
                    }

                    public static class NotAccepted
                    {
                        /// <summary>
                        /// Identyfikuje stan Niezaakceptowany
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{48BC793D-2A05-4dff-A655-616E7C6E80DF}");

                        public static readonly string Symbol = "NotAccepted";
                        public static readonly string Name = "Niezaakceptowany";
                        public static readonly string Description = "Dokument przelewu niezaakceptowany";
                    }

                    public static class ForAcceptance
                    {
                        /// <summary>
                        /// Identyfikuje stan Do akceptacji
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{96150F1F-8250-415d-86D8-F8C90C0AA293}");

                        public static readonly string Symbol = "ForAcceptance";
                        public static readonly string Name = "Do akceptacji";
                        public static readonly string Description = "Dokument do akceptacji";
                    }

                    public static class BankRejected
                    {
                        /// <summary>
                        /// Identyfikuje stan Odrzucony przez bank dla dokumentu przelewu z obsługą bankową
                        /// </summary>
                        public static readonly Guid Guid = new Guid("{D374BD29-88B7-4e4e-98E7-4C393CB52CED}");

                        /// <summary>
                        /// BankRejected's Symbol differs from the BankReject action Symbol by its
                        /// ending, so the two strings never match each other.
                        /// </summary>
                        public static readonly string Symbol = "BankRejected";
                        public static readonly string Name = "Odrzucony przez bank";
                        public static readonly string Description = "Przelew odrzucony przez bank";
                    }
                }
            }
        }
    }
}
