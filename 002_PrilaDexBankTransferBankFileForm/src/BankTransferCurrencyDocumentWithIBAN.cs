// A currency transfer as exported: the principal's SWIFT/BIC from its bank account and the principal account as IBAN.
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Subjects.BankingInfos;

namespace PrilaDex.BankTransfer.BankFileFormatPlugin
{
    public class BankTransferCurrencyDocumentWithIBAN : BankTransferCurrencyDocument
    {
        public BankTransferCurrencyDocumentWithIBAN(BankTransferCurrencyDocument document, string swiftBic)
            : base(document)
        {
            // The document's own SWIFT/BIC wins; the one passed in only fills an empty code.
            if (string.IsNullOrEmpty(Principal.SwiftBicCode))
                Principal.SwiftBicCode = swiftBic;

            // Must come after the SWIFT/BIC is filled, because the country code prefixed to the
            // account is taken from it.
            if (!FBankingInfos.HasIBANCountryCode(Principal.Account))
                Principal.Account = FBankingInfos.GetCountryCodeFromSwiftBicCode(Principal.SwiftBicCode) + Principal.Account;
        }
    }
}
