/*
 * Shared helpers for bank transfers: they normalise and check account numbers, find a recipient's
 * ISO two-letter country code, build and parse split-payment titles that carry a client reference,
 * and parse raw fields of bank files. The methods keep no state; the only shared state is the
 * compiled, read-only regexes in static fields. ParseSplitPayment reads the sections in a fixed
 * order, and each regex starts where the previous match ended. It then passes the /TXT/ text to
 * ExtractClientReference. GetSplitPaymentCanonicalString builds text of the same shape.
 * GetRecipientCountryCode takes its two lookups as delegates shaped like GetCountryElementShortcut
 * and ResolveCountryCodeFromDictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PrilaDex.BankTransfer.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Subjects;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Contacts;

namespace PrilaDex.BankTransfer
{
    /// <summary>
    /// Metody pomocnicze serwisu (używane jako FBankHelper): numery rachunków, kody krajów, tytuły z podzieloną płatnością
    /// i numerem referencyjnym klienta, pola plików bankowych. Reguły jak w pluginach formatów, by wyniki były zgodne.
    /// </summary>
    public static class BankHelper
    {
        /// <summary>
        /// Matches any character that is not an ASCII letter or digit, so replacing its matches
        /// strips spaces, dashes, dots and the like from an account number.
        /// </summary>
        public static readonly Regex RegexCleanAccountNumber = new Regex(@"[^0-9A-Za-z]", RegexOptions.Compiled);

        /// <summary>
        /// The prefix group is optional and takes two leading letters; AddPrefixPL uses this regex
        /// only to test whether that group caught anything.
        /// </summary>
        public static readonly Regex RegexBankAccountPL = new Regex(@"^(?<COUNTRY_PREFIX>[A-Za-z]{2})?(?<NUMBER>[0-9A-Za-z \-]+)$", RegexOptions.Compiled);

        // Jak ReceiveStatementsFileFormatBase.ClientReferenceRegex i SplitPeymentRegex* w pluginie formatów.
        private const string ClientReferencePattern = @"S\s{0,2}A\s{0,2}G\s{0,2}E\s{0,2}(\d\s{0,2}){10}";
        /// <summary>
        /// This form is unanchored and finds a reference anywhere in a title. The pattern is the
        /// four marker letters followed by ten digits, with up to two whitespace characters allowed
        /// between any of them and after the last digit.
        /// </summary>
        private static readonly Regex RegexClientReference = new Regex(ClientReferencePattern, RegexOptions.Compiled);
        /// <summary>
        /// This is the same pattern wrapped in ^...$, so the whole string must be a reference with
        /// nothing before or after it.
        /// </summary>
        private static readonly Regex RegexClientReferenceWhole = new Regex("^(?:" + ClientReferencePattern + ")$", RegexOptions.Compiled);

        /// <summary>
        /// The amount has up to 10 integer digits and an optional 1–2 decimal part after a comma or
        /// a dot. The lookahead requires /IDC/ to follow at once, but /IDC/ is not part of the
        /// match.
        /// </summary>
        private static readonly Regex SplitPaymentRegexVAT = new Regex(@"\/VAT\/\d{1,10}([,\.]\d{1,2})?(?=\/IDC\/)", RegexOptions.Compiled);
        /// <summary>
        /// The lazy 1–35 character run stops at the first /INV/ and allows only the listed SWIFT
        /// characters. Longer identifiers are then rejected by the explicit length check in
        /// ParseSplitPayment.
        /// </summary>
        private static readonly Regex SplitPaymentRegexIDC = new Regex(@"\/IDC\/[ a-zA-Z0-9,:'\.\-\+\(\)\?\/]{1,35}?(?=\/INV\/)", RegexOptions.Compiled);
        /// <summary>
        /// The match is lazy, so it ends at the first /IDP/, /TXT/ or line end. Multiline makes $
        /// match before a newline as well as at the end of the text.
        /// </summary>
        private static readonly Regex SplitPaymentRegexINV = new Regex(@"\/INV\/.{1,500}?(?=((\/IDP\/)|(\/TXT\/)|$))", RegexOptions.Multiline | RegexOptions.Compiled);
        private static readonly Regex SplitPaymentRegexIDP = new Regex(@"\/IDP\/.{0,500}?(?=((\/TXT\/)|$))", RegexOptions.Multiline | RegexOptions.Compiled);
        private static readonly Regex SplitPaymentRegexTXT = new Regex(@"\/TXT\/.*", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// This is the gate test. After trimming, the text must start with /VAT/ and contain /IDC/
        /// and then /INV/ somewhere later.
        /// </summary>
        private static readonly Regex SplitPaymentRegexGeneral = new Regex(@"^\/VAT\/.*\/IDC\/.*\/INV\/", RegexOptions.Compiled);
        /// <summary>
        /// The regex is unanchored: any run of ten consecutive digits counts.
        /// </summary>
        private static readonly Regex RegexNip = new Regex(@"\d{10}", RegexOptions.Compiled);

        #region Account numbers

        /// <summary>
        /// The comparison ignores case, so "pl12…" becomes "12…". Null and unprefixed numbers come
        /// back unchanged.
        /// </summary>
        public static string RemovePrefixPL(string accountNumber)
        {
            return accountNumber != null && accountNumber.StartsWith("PL", StringComparison.OrdinalIgnoreCase) ? accountNumber.Substring(2) : accountNumber;
        }

        /// <summary>
        /// "PL" is added only when no two-letter prefix is detected, so "DE89…" is kept and "12
        /// 3456…" becomes "PL12 3456…". A string that does not fit RegexBankAccountPL at all has an
        /// empty prefix group and also gets "PL" added.
        /// </summary>
        public static string AddPrefixPL(string accountNumber)
        {
            if (string.IsNullOrEmpty(accountNumber) || !string.IsNullOrEmpty(RegexBankAccountPL.Match(accountNumber).Groups["COUNTRY_PREFIX"].Value))
                return accountNumber;
            return "PL" + accountNumber;
        }

        public static bool ValidateIbanAccount(string accountNumber)
        {
            // Separators are removed and letters upper-cased before any check, so "pl61 1090-…" is
            // tested as "PL611090…".
            string iban = RegexCleanAccountNumber.Replace(accountNumber ?? string.Empty, string.Empty).ToUpperInvariant();
            // The shape is two letters, two check digits and 11–30 alphanumerics, which gives
            // 15–34 characters in total.
            if (!Regex.IsMatch(iban, @"^[A-Z]{2}\d{2}[0-9A-Z]{11,30}$"))
                return false;

            int mod = 0;
            // The four leading characters are moved to the end before the remainder is computed.
            foreach (char c in iban.Substring(4) + iban.Substring(0, 4))
            {
                // The remainder mod 97 is computed one character at a time, so the full number is
                // never built. A digit adds one decimal place (mod*10+d). A letter stands for the
                // two-digit value 10–35 and adds two places; for example 'P' gives
                // (mod*100+25)%97.
                mod = char.IsDigit(c) ? (mod * 10 + (c - '0')) % 97 : (mod * 100 + (c - 'A' + 10)) % 97;
            }
            // The number is valid only when the remainder of the rearranged number is exactly 1.
            return mod == 1;
        }

        public static string UndecorateAccountNo(string accountNumber)
        {
            // Non-alphanumeric characters are stripped before the number is passed to
            // FBankingInfos.UndecorateAccountNo; a null input is passed on as an empty string.
            return FBankingInfos.UndecorateAccountNo(RegexCleanAccountNumber.Replace(accountNumber ?? string.Empty, string.Empty));
        }

        #endregion

        #region Country codes

        /// <summary>
        /// Returns an upper-case two-letter code or null. For example, " pl " gives "PL", while
        /// "POL" and "Polska" give null.
        /// </summary>
        public static string NormalizeCountryCode(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
                return null;
            countryCode = countryCode.Trim().ToUpperInvariant();
            return Regex.IsMatch(countryCode, "^[A-Z]{2}$") ? countryCode : null;
        }

        /// <summary>
        /// Kod kraju odbiorcy: z adresu kontrahenta o kodzie pocztowym i miejscowości odbiorcy przelewu, a gdy go brak, z adresu głównego.
        /// </summary>
        public static string GetRecipientCountryCode(IEnumerable<IPostOfficeAddress> postOfficeAddresses, IPostOfficeAddress mainPostOfficeAddress,
            string postCode, string place, Func<IPostOfficeAddress, string> getCountryElementShortcut, Func<string, string> resolveCountryCodeFromDictionary)
        {
            // The first address whose post code and place equal the given ones wins; both are
            // trimmed and compared without case. string.Equals treats two nulls as equal, so an
            // address with no post code matches a null postCode. The main address is used when
            // nothing matches.
            IPostOfficeAddress address = postOfficeAddresses?.FirstOrDefault(a => a != null
                && string.Equals(a.PostCode?.Trim(), postCode?.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.Place?.Trim(), place?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? mainPostOfficeAddress;
            if (address == null)
                return null;

            string shortcut = getCountryElementShortcut(address);
            // An element shortcut that is already two letters is used directly. Otherwise the
            // dictionary lookup gets a chance, for example "POL" becoming "PL". Its result is
            // normalised too, so an unusable answer still gives null.
            return NormalizeCountryCode(shortcut) ?? NormalizeCountryCode(resolveCountryCodeFromDictionary(shortcut));
        }

        public static string GetCountryElementShortcut(IPostOfficeAddress address)
        {
            if (CIdentifier.IsNullOrEmpty(address?.CountryId))
                return null;
            IElement country;
            // Returns null when the address has no country id or the element lookup does not
            // succeed.
            return FElements.GetElement(address.CountryId, out country).Success ? country?.Shortcut : null;
        }

        /// <summary>
        /// Kod ISO kraju z nazwy lub kodu kraju (angielskiej lub własnej nazwy regionu, kodu 2- lub 3-literowego).
        /// </summary>
        public static string ResolveCountryCodeFromDictionary(string country)
        {
            if (string.IsNullOrWhiteSpace(country))
                return null;
            country = country.Trim();
            // Every specific culture is scanned on each call, and the first region whose names
            // match decides the result.
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region;
                // Culture names that RegionInfo rejects with ArgumentException are skipped.
                try { region = new RegionInfo(culture.Name); }
                catch (ArgumentException) { continue; }
                // The text is compared without case against the two- and three-letter ISO codes,
                // the English name and the region's own-language name. For example, "pol" and
                // "Poland" both resolve to "PL".
                if (new[] { region.TwoLetterISORegionName, region.ThreeLetterISORegionName, region.EnglishName, region.NativeName }
                        .Any(n => string.Equals(n, country, StringComparison.OrdinalIgnoreCase)))
                    return region.TwoLetterISORegionName;
            }
            return null;
        }

        #endregion

        #region Titles: split payment and client reference

        public static string GetSplitPaymentCanonicalString(decimal vatTransferAmount, string vatTransferNIP, string vatTransferInvoiceNumber)
        {
            // The amount always has two decimals and a comma separator, as the Polish culture
            // formats it; for example 1234.5 gives "/VAT/1234,50/IDC/…/INV/…/TXT/".
            // ParseSplitPayment accepts the comma form, so this output parses back.
            return string.Format("/VAT/{0}/IDC/{1}/INV/{2}/TXT/", vatTransferAmount.ToString("0.00", CultureInfo.CreateSpecificCulture("pl-PL")), vatTransferNIP, vatTransferInvoiceNumber);
        }

        public static bool IsClientReference(string clientReference)
        {
            // Null and empty give false; any other text must consist of the reference alone.
            return !string.IsNullOrEmpty(clientReference) && RegexClientReferenceWhole.IsMatch(clientReference);
        }

        /// <summary>
        /// Only the first reference found is taken out. The out text keeps the input unchanged when
        /// there is none, and the return value is then an empty string, not null.
        /// </summary>
        public static string ExtractClientReference(string str, out string strWithoutClientReference)
        {
            strWithoutClientReference = str;
            Match match = string.IsNullOrEmpty(str) ? Match.Empty : RegexClientReference.Match(str);
            if (!match.Success)
                return string.Empty;

            // The removal uses the match's index and length, so the original spacing around the
            // reference stays in the remaining text.
            strWithoutClientReference = str.Remove(match.Index, match.Length);
            // The returned value is the matched text passed through RemoveWhitespace, not the raw
            // match.
            return match.Value.RemoveWhitespace();
        }

        /// <summary>
        /// Odczyt podzielonej płatności /VAT/.../IDC/.../INV/...[/IDP/...][/TXT/...] jak ReceiveStatementsFileFormatBase.ParseSplitPayment;
        /// z tekstu /TXT/ wydziela numer referencyjny klienta, a tytuł jest tym tekstem (bez numeru, gdy removeClientReference).
        /// </summary>
        public static bool ParseSplitPayment(string str, bool removeClientReference, ref decimal vat, ref string idc, ref string inv, ref string idp,
            ref string clientReference, ref string title, ref string additionalInfo, ref string error)
        {
            // The return value only tells whether the text looks like a split payment. Once it
            // does, every format failure still returns true and is reported in error, so success
            // differs from failure only by error being set. Outputs that were assigned before a
            // failure keep their new values.
            str = str.Trim();
            if (!SplitPaymentRegexGeneral.IsMatch(str))
                return false;

            Match match = SplitPaymentRegexVAT.Match(str);
            if (!match.Success)
            {
                error = string.Format("Nieprawidłowy format kwoty podatku VAT w sekcji /VAT/.\n{0}\nWartość powinna być w formacie '10n,2n'  np. 123,00", str);
                return true;
            }
            // Index 5 skips "/VAT/". Dots become commas so that both separators parse with the
            // comma-based format; for example "/VAT/123.45/IDC/…" gives 123.45.
            string vatStr = match.Value.SubstringSafe(5, 14).Replace('.', ',');
            vat = decimal.Parse(vatStr, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "," });
            if (vat < 0)
            {
                error = string.Format("Nieprawidłowa wartość kwoty podatku VAT w sekcji /VAT/{0}\nWartość nie może być ujemna.", vatStr);
                return true;
            }

            // The VAT section is expected at index 0, so its length is where /IDC/ must begin.
            int startIndex = match.Value.Length;
            Match match2 = SplitPaymentRegexIDC.Match(str, startIndex);
            // Match(str, startIndex) can find a match further along the text. Requiring the index
            // to equal startIndex keeps the sections directly next to each other.
            if (!match2.Success || match2.Index != startIndex)
            {
                error = string.Format("Nieprawidłowy identyfikator płatnika VAT w sekcji /IDC/.\n{0}\nSekcja nie może być pusta i nie może zawierać znaków niedozwolonych dla SWIFT.", str);
                return true;
            }
            // The limit of 19 is the five-character "/IDC/" plus the 14 identifier characters
            // named in the message.
            if (match2.Value.Length > 19)
            {
                error = string.Format("Za długi identyfikator płatnika VAT w sekcji /IDC/.\n{0}\nSekcja nie może być dłuższa niż 14 znaków.", str);
                return true;
            }
            idc = match2.Value.SubstringSafe(5, 14);
            // Dashes and spaces are dropped, and the stripped form is kept if it contains ten
            // consecutive digits. For example "123-456-78-90" becomes "1234567890", while other
            // identifiers are kept as written.
            string nip = idc.Replace("-", string.Empty).Replace(" ", string.Empty);
            if (RegexNip.IsMatch(nip))
                idc = nip;

            startIndex += match2.Value.Length;
            Match match3 = SplitPaymentRegexINV.Match(str, startIndex);
            if (!match3.Success || match3.Index != startIndex)
            {
                error = string.Format("Nieprawidłowy numer faktury w sekcji /INV/.\n{0}", str);
                return true;
            }
            // The limit of 40 is "/INV/" plus 35 characters.
            if (match3.Value.Length > 40)
            {
                error = string.Format("Za długi numer faktury w sekcji /INV/.\n{0}\nSekcja nie może być dłuższa niż 35 znaków.", str);
                return true;
            }
            inv = match3.Value.SubstringSafe(5, 35);

            startIndex += match3.Value.Length;
            Match match4 = SplitPaymentRegexIDP.Match(str, startIndex);
            // /IDP/ is optional. When it is absent, idp keeps its incoming value.
            if (match4.Success)
            {
                if (match4.Index != startIndex)
                {
                    error = string.Format("Nieprawidłowy identyfikator płatności Polecenia Zapłaty /IDP/.\n{0}\nSekcja /IDP/, jeśli wystepuje, musi znajdować się zaraz za sekcja /INV/.", str);
                    return true;
                }
                // The limit of 25 is "/IDP/" plus 20 characters.
                if (match4.Value.Length > 25)
                {
                    error = string.Format("Za długi identyfikator płatności Polecenia Zapłaty w sekcji /IDP/.\n{0}\nSekcja nie może być dłuższa niż 20 znaków.", str);
                    return true;
                }
                idp = match4.Value.SubstringSafe(5, 20);
            }

            // A failed match has an empty Value, so when /IDP/ is absent startIndex does not move
            // and /TXT/ must follow /INV/ directly.
            startIndex += match4.Value.Length;
            Match match5 = SplitPaymentRegexTXT.Match(str, startIndex);
            if (match5.Success)
            {
                if (match5.Index != startIndex)
                {
                    error = "Sekcja /TXT/, jeśli wystepuje, musi znajdować się zaraz za sekcja /INV/ lub /IDP/.";
                    return true;
                }
                string txt = match5.Value.SubstringSafe(5, 1000);
                // clientReference is overwritten only when a reference is actually found in the
                // /TXT/ text.
                string reference = ExtractClientReference(txt, out string txtWithoutReference);
                if (!string.IsNullOrEmpty(reference))
                    clientReference = reference;
                // With removal on, the title is the text minus the reference, trimmed. Otherwise
                // it is the full /TXT/ text, reference included.
                title = removeClientReference ? txtWithoutReference.Trim() : txt;
            }
            return true;
        }

        #endregion

        #region Fields of bank files

        /// <summary>
        /// The debit codes are checked first, so a code in both lists counts as D. The match is
        /// exact and case-sensitive, and a null list is skipped.
        /// </summary>
        public static BankOperationType ParseOperationSign(string str, string[] debitCodes, string[] creditCodes, bool throwIfUnknown)
        {
            if (debitCodes != null && debitCodes.Contains(str))
                return BankOperationType.D;
            if (creditCodes != null && creditCodes.Contains(str))
                return BankOperationType.C;
            if (throwIfUnknown)
                throw new FormatException(string.Format("Nieznany kod strony operacji '{0}'.", str));
            return BankOperationType.empty;
        }

        /// <summary>
        /// Trimming only affects the quote test. When the value is not wrapped in quotes, the
        /// untrimmed original is returned; for example ' "abc" ' with trim gives "abc", but ' abc '
        /// stays ' abc '.
        /// </summary>
        public static string RemoveQuotationSimple(string str, char quotationMark, bool trim)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            string temp = trim ? str.Trim() : str;
            int l = temp.Length;
            if (l >= 2 && temp[0] == quotationMark && temp[l - 1] == quotationMark)
                return temp.Substring(1, l - 2);
            return str;
        }

        public static string RemoveQuotation(string str, char quotationMark, bool trim)
        {
            string res = RemoveQuotationSimple(str, quotationMark, trim);
            // A shorter result means the quotes were stripped, since that always removes at least
            // two characters. Only then are doubled quote marks reduced to one; for example "a""b"
            // wrapped in quotes gives a"b.
            if (res.Length < (str ?? string.Empty).Length)
                return res.Replace(new string(quotationMark, 2), quotationMark.ToString());
            return str ?? string.Empty;
        }

        public static DateTime ParseDate(string str, string[] formats)
        {
            // Each format must match exactly under the invariant culture. When none does,
            // DateTime.ParseExact throws FormatException.
            return DateTime.ParseExact(str, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static decimal ParseDecimal(string str, NumberFormatInfo numberFormatInfo)
        {
            // NumberStyles.Any also allows signs, parentheses, currency symbols, thousands
            // separators and exponents. All separators come from the given format info.
            return decimal.Parse(str, NumberStyles.Any, numberFormatInfo);
        }

        #endregion
    }
}
