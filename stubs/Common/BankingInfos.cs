// Stand-in for the ERP host: banking infos (NRB / IBAN check digits mod 97, account number forms, BIC country,
// currencies), accounts and the company's bank accounts dictionary (elements of the structure tree).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Subjects.Company;
using Symfonia.Common.Users;

namespace Symfonia.Common.Subjects.BankingInfos
{
    [Serializable]
    public partial class BankingInfosException : SCTException
    {
        public BankingInfosException(string message) : base(message) { }
        public BankingInfosException(string format, params object[] args) : base(SCTUtility.FormatString(format, args)) { }
    }

    /// <summary>Result of comparing two currency symbols (first, second); each caller names the members in its own words.</summary>
    public enum CurrencySymbolPairComliance
    {
        BothLettersMatches = 0,
        BothLettersAreNotMatches = 1, CurrencyNotCompliant = 1, No = 1,
        TransferSymbolIsNotDefined = 2, AccountCurrencyNA = 2, NoCurrencyOfTransfer = 2,
        DocumentSymbolIsNotDefined = 3, CurrencyImportNA = 3, NoCurrencyOfAccount = 3
    }

    public static partial class FBankingInfos
    {
        public const string PlnShorcut = "PLN";
        public const string EurShorcut = "EUR";
        public const string CurrenciesName = "Waluty";
        public static IDict CurrenciesDict { get; set; } = new CDict(new Guid("{A0D1E0B4-7C55-4E61-9F0B-3C1E2A4B5C01}"), CurrenciesName);

        private static readonly Dictionary<string, string> bankNames = new Dictionary<string, string>
        {
            { "1010", "Narodowy Bank Polski" }, { "1020", "PKO Bank Polski" }, { "1030", "Bank Handlowy (Citi Handlowy)" },
            { "1050", "ING Bank Śląski" }, { "1090", "Santander Bank Polska" }, { "1140", "mBank" }, { "1160", "Bank Millennium" },
            { "1240", "Bank Pekao" }, { "1540", "Bank Ochrony Środowiska" }, { "1600", "BGŻ BNP Paribas" }, { "2030", "BGŻ BNP Paribas" },
            { "2490", "Alior Bank" }
        };

        /// <summary>Letters upper-cased, every character that is not a letter or digit removed.</summary>
        public static string UndecorateAccountNo(string accountNo)
            => accountNo == null ? null : new string(accountNo.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

        /// <summary>Groups of four from the end of the country code (or of the two check digits of an NRB).</summary>
        public static string DecorateAccountNo(string accountNo)
        {
            var u = UndecorateAccountNo(accountNo);
            if (string.IsNullOrEmpty(u)) return accountNo;
            var sb = new StringBuilder();
            int head = HasIBANCountryCode(u) ? 4 : (u.Length == 26 ? 2 : 0);
            sb.Append(u.Substring(0, head));
            for (int i = head; i < u.Length; i += 4) sb.Append(sb.Length > 0 ? " " : "").Append(u.Substring(i, Math.Min(4, u.Length - i)));
            return sb.ToString();
        }

        public static bool HasIBANCountryCode(string accountNo)
        {
            var u = UndecorateAccountNo(accountNo);
            return u != null && u.Length > 2 && char.IsLetter(u[0]) && char.IsLetter(u[1]);
        }

        public static string RemoveIBANCountryCode(string accountNo)
        {
            if (accountNo == null) return null;
            var t = accountNo.TrimStart();
            return t.Length > 2 && char.IsLetter(t[0]) && char.IsLetter(t[1]) ? t.Substring(2).TrimStart() : accountNo;
        }

        private static int Mod97(string digitsAndLetters)
        {
            var sb = new StringBuilder();
            foreach (var c in digitsAndLetters) sb.Append(char.IsDigit(c) ? c.ToString() : (char.ToUpperInvariant(c) - 'A' + 10).ToString());
            return (int)(BigInteger.Parse(sb.ToString()) % 97);
        }

        public static byte CalculateIBANControlDigits(string countryCode, string countryAccount)
            => (byte)(98 - Mod97(UndecorateAccountNo(countryAccount) + UndecorateAccountNo(countryCode) + "00"));

        public static string CalculateIBANControlDigitsString(string countryCode, string countryAccount)
            => CalculateIBANControlDigits(countryCode, countryAccount).ToString("00");

        /// <summary>
        /// Only the pattern and the check digits are tested here, so any length from 12 to 34
        /// characters passes. ISO 13616 fixes the length for each country, for example 28 for PL,
        /// so a Polish IBAN with a missing digit fails the length test there, while here it is
        /// caught only when its mod 97 check fails.
        /// </summary>
        private static bool IsValidIban(string u)
            => u != null && Regex.IsMatch(u, "^[A-Z]{2}[0-9]{2}[A-Z0-9]{8,30}$") && Mod97(u.Substring(4) + u.Substring(0, 4)) == 1;

        public static bool IsAccountNRB(string decoratedAccountNo)
        {
            var u = UndecorateAccountNo(decoratedAccountNo);
            if (u == null) return false;
            if (u.StartsWith("PL")) u = u.Substring(2);
            return Regex.IsMatch(u, "^[0-9]{26}$") && IsValidIban("PL" + u);
        }

        public static IResult ValidateAccountIsNRB(string decoratedAccountNo)
        {
            var result = new CResult("Weryfikacja numeru rachunku NRB");
            if (!IsAccountNRB(decoratedAccountNo))
                result.Add(new BankingInfosException("Numer rachunku '{0}' nie jest poprawnym numerem NRB", decoratedAccountNo));
            return result;
        }

        public static IResult NormalizeToNRBAccount(string decoratedAccountNo, out string accountNRB)
        {
            accountNRB = null;
            var result = ValidateAccountIsNRB(decoratedAccountNo);
            if (result.Success)
            {
                var u = UndecorateAccountNo(decoratedAccountNo);
                accountNRB = u.StartsWith("PL") ? u.Substring(2) : u;
            }
            return result;
        }

        /// <summary>The NRB from the 8-digit bank sort code and the 16-digit client number (in either order).</summary>
        public static IResult CreateNRBAccount(string bankNumber, string clientNumber, out string accountNRB)
        {
            accountNRB = null;
            var result = new CResult("Tworzenie numeru rachunku NRB");
            var b = UndecorateAccountNo(bankNumber) ?? string.Empty; var c = UndecorateAccountNo(clientNumber) ?? string.Empty;
            if (b.Length == 16 && c.Length == 8) { var t = b; b = c; c = t; }
            if (!Regex.IsMatch(b, "^[0-9]{8}$") || !Regex.IsMatch(c, "^[0-9]{16}$"))
            {
                result.Add(new BankingInfosException("Nie można utworzyć numeru NRB z numeru banku '{0}' i numeru rachunku '{1}'", bankNumber, clientNumber));
                return result;
            }
            accountNRB = CalculateIBANControlDigitsString("PL", b + c) + b + c;
            return result;
        }

        public static bool IsAccountIBAN(string decoratedAccountNo) => IsValidIban(UndecorateAccountNo(decoratedAccountNo));

        public static IResult ValidateAccountIsIBAN(string decoratedAccountNo)
        {
            var result = new CResult("Weryfikacja numeru rachunku IBAN");
            if (!IsAccountIBAN(decoratedAccountNo))
                result.Add(new BankingInfosException("Numer rachunku '{0}' nie jest poprawnym numerem IBAN", decoratedAccountNo));
            return result;
        }

        /// <summary>An IBAN (with its country code) or an NRB, checked mod 97.</summary>
        public static IResult ValidateAccountBase(string decoratedAccountNo)
            => HasIBANCountryCode(decoratedAccountNo) ? ValidateAccountIsIBAN(decoratedAccountNo) : ValidateAccountIsNRB(decoratedAccountNo);

        public static IResult CreateIBANAccount(string countryCode, string countryAccount, out string accountIBAN)
        {
            accountIBAN = null;
            var result = new CResult("Tworzenie numeru rachunku IBAN");
            var cc = (UndecorateAccountNo(countryCode) ?? string.Empty);
            var acc = UndecorateAccountNo(countryAccount) ?? string.Empty;
            if (acc.StartsWith(cc)) acc = acc.Substring(cc.Length);
            if (cc == "PL" && acc.Length == 26) accountIBAN = IsValidIban(cc + acc) ? cc + acc : null;
            else if (cc.Length == 2 && acc.Length > 0) accountIBAN = cc + CalculateIBANControlDigitsString(cc, acc) + acc;
            if (accountIBAN == null) result.Add(new BankingInfosException("Nie można utworzyć numeru IBAN z '{0}' '{1}'", countryCode, countryAccount));
            return result;
        }

        /// <summary>Letters 5-6 of an 8 or 11 character BIC; null when the code is not a BIC.</summary>
        public static string GetCountryCodeFromSwiftBicCode(string swiftBicCode)
        {
            var u = UndecorateAccountNo(swiftBicCode);
            return u != null && Regex.IsMatch(u, "^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$") ? u.Substring(4, 2) : null;
        }

        public static CurrencySymbolPairComliance CheckCurrencySymbolsCompliance(string first, string second)
        {
            if (string.IsNullOrWhiteSpace(first)) return CurrencySymbolPairComliance.TransferSymbolIsNotDefined;
            if (string.IsNullOrWhiteSpace(second)) return CurrencySymbolPairComliance.DocumentSymbolIsNotDefined;
            return string.Equals(first.Trim(), second.Trim(), StringComparison.OrdinalIgnoreCase)
                ? CurrencySymbolPairComliance.BothLettersMatches : CurrencySymbolPairComliance.BothLettersAreNotMatches;
        }

        /// <summary>The bank's name from the sort code of a Polish account (empty when not known).</summary>
        public static IResult GetBankNameFromAccountNo(string accountNo, out string bankName)
        {
            bankName = string.Empty;
            var result = NormalizeToNRBAccount(accountNo, out var nrb);
            if (result.Success && bankNames.TryGetValue(nrb.Substring(2, 4), out var name)) bankName = name;
            return result;
        }

        public static IResult NewBankingInfo(out IBankingInfo bankingInfo)
        {
            bankingInfo = new CBankingInfo();
            return new CResult("FBankingInfos.NewBankingInfo");
        }

        public static IResult SaveBankingInfo(IBankingInfo bankingInfo)
        {
            var result = new CResult("FBankingInfos.SaveBankingInfo");
            result.Check(FCompany.GetCompany(out ICompany company));
            if (company != null) { company.BankingInfo = bankingInfo; result.Check(FCompany.SaveCompany(company)); }
            return result;
        }

        public static IResult IsAccountExists(IIdentifier accountId, out bool exists)
        {
            var result = new CResult("FBankingInfos.IsAccountExists");
            result.Check(FCompany.GetCompany(out ICompany company));
            exists = accountId != null && company?.BankingInfo?.Accounts != null && company.BankingInfo.Accounts.Any(a => accountId.Equals(a.Id));
            return result;
        }
    }

    public interface IAccount : IIdentifiable
    {
        new IIdentifier Id { get; set; }
        string AccountName { get; set; }
        string AccountNo { get; set; }
        string BankName { get; set; }
        string Currency { get; set; }
        string SWIFT_BIC { get; set; }
        bool VatAccount { get; set; }
        bool Active { get; set; }
        bool Electronic { get; set; }
        IElement Element { get; set; }
    }

    /// <summary>An account; its fields are kept as extended attributes of its element (the dictionary element).</summary>
    [Serializable]
    public partial class CAccount : IAccount
    {
        public CAccount(string accountName, string bankName, string accountNo)
        {
            Element = new CElement();
            AccountName = accountName; BankName = bankName; AccountNo = accountNo;
        }

        public CAccount(IAccount account)
        {
            Id = account.Id == null ? null : new CIdentifier(account.Id);
            Element = account.Element != null ? new CElement(account.Element) : new CElement();
            AccountName = account.AccountName; BankName = account.BankName; AccountNo = account.AccountNo; Currency = account.Currency;
            SWIFT_BIC = account.SWIFT_BIC; VatAccount = account.VatAccount; Active = account.Active; Electronic = account.Electronic;
        }

        public CAccount(IIdentifier accountId, IElement element)
        {
            Id = accountId;
            Element = element ?? new CElement();
        }

        public IIdentifier Id { get; set; }
        public IElement Element { get; set; }

        protected object Attr(string name) => Element?.ExtendedAttributes.FirstOrDefault(a => a.Name == name)?.Value;
        protected void Attr(string name, object value) { if (Element == null) Element = new CElement(); Element.AddExtendedAttribute(name, name, value, false); }

        public string AccountName { get => Attr("AccountName") as string; set { Attr("AccountName", value); Element.Title = value; } }
        public string AccountNo { get => Attr("AccountNo") as string; set { Attr("AccountNo", value); Element.Shortcut = value; } }
        public string BankName { get => Attr("BankName") as string; set => Attr("BankName", value); }
        public string Currency { get => Attr("Currency") as string; set => Attr("Currency", value); }
        public string SWIFT_BIC { get => Attr("SWIFT_BIC") as string; set => Attr("SWIFT_BIC", value); }
        public bool VatAccount { get => Attr(FCompanyBankAccounts.VatAccount) is bool b && b; set => Attr(FCompanyBankAccounts.VatAccount, value); }
        public bool Active { get => Attr("Active") is bool b && b; set => Attr("Active", value); }
        public bool Electronic { get => Attr("Electronic") is bool b && b; set => Attr("Electronic", value); }

        /// <summary>The account's element (made when missing).</summary>
        public IElement Account2Element() => Element ?? (Element = new CElement());
    }

    public interface IBankingInfo
    {
        IAccount[] Accounts { get; set; }
        IAccount MainAccount { get; set; }
    }

    [Serializable]
    public partial class CBankingInfo : IBankingInfo
    {
        public IAccount[] Accounts { get; set; } = new IAccount[0];
        public IAccount MainAccount { get; set; }
    }

    /// <summary>The dictionary of the company's bank accounts: elements of the kind DictGuid.</summary>
    public static partial class FCompanyBankAccounts
    {
        public static readonly Guid DictGuid = new Guid("{8C2A6C3E-1F0B-4B8E-9E55-0B7A1D2C3E01}");
        public static readonly Guid BankAccountsAccessOperationGuid = new Guid("{8C2A6C3E-1F0B-4B8E-9E55-0B7A1D2C3E02}");
        public const string VatAccount = "VatAccount";

        private static readonly Guid addGuid = new Guid("{8C2A6C3E-1F0B-4B8E-9E55-0B7A1D2C3E03}");
        private static readonly Guid editGuid = new Guid("{8C2A6C3E-1F0B-4B8E-9E55-0B7A1D2C3E04}");
        private static readonly Guid deleteGuid = new Guid("{8C2A6C3E-1F0B-4B8E-9E55-0B7A1D2C3E05}");

        public static bool HasCurrentUserPermissionToAddAccounts => FPermissions.IsGranted(new CIdentifier(addGuid));
        public static bool HasCurrentUserPermissionToEditAccounts => FPermissions.IsGranted(new CIdentifier(editGuid));
        public static bool HasCurrentUserPermissionToDeleteAccounts => FPermissions.IsGranted(new CIdentifier(deleteGuid));

        public static IResult GetDict(out IDict dict)
        {
            dict = new CDict(DictGuid, "Rachunki bankowe");
            return new CResult("FCompanyBankAccounts.GetDict");
        }

        public static IResult GetAccounts(out IList<IAccount> accounts)
        {
            var result = new CResult("FCompanyBankAccounts.GetAccounts");
            result.Check(FElements.GetElements(new CIdentifier(DictGuid), true, out var elements));
            accounts = elements.Select(e => (IAccount)new CAccount(new CIdentifier(e.Id), e)).ToList();
            return result;
        }

        public static IResult GetAccountByElementId(IIdentifier elementId, out IAccount account)
        {
            var result = new CResult("FCompanyBankAccounts.GetAccountByElementId");
            result.Check(FElements.GetElement(elementId, out var element));
            account = element != null && element.ElementKind != null && element.ElementKind.GuidId == DictGuid ? new CAccount(new CIdentifier(element.Id), element) : null;
            return result;
        }

        public static IResult SaveAccount(IAccount account)
        {
            var result = new CResult("FCompanyBankAccounts.SaveAccount");
            if (string.IsNullOrWhiteSpace(account.AccountName)) result.Add(new BankingInfosException("Nazwa rachunku bankowego nie może być pusta"));
            result.Check(FBankingInfos.ValidateAccountBase(account.AccountNo));
            if (result.Error) return result;
            account.AccountNo = FBankingInfos.UndecorateAccountNo(account.AccountNo);
            var element = account.Element ?? (account.Element = new CElement());
            if (element.ElementKind == null || element.ElementKind.GuidId == Guid.Empty) element.ElementKind = new CIdentifier(DictGuid);
            if (result.Check(FElements.SaveElement(element)).Success && account.Id == null) account.Id = new CIdentifier(element.Id);
            return result;
        }

        public static IResult RemoveAccount(IIdentifier elementId) => FElements.RemoveElement(elementId);
    }
}
