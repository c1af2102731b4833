// Stand-in for the ERP host: subjects (the company, contractors, contacts and addresses, NIP / REGON checks) and their typed data set.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Contacts;

namespace Symfonia.Common.Subjects
{
    /// <summary>The subjects' typed data set (tables Accounts and Elements).</summary>
    public partial class DSSubjects : DataSet
    {
        public DSSubjects()
        {
            Tables.Add(new AccountsDataTable());
            Tables.Add(new ElementsDataTable());
        }

        public partial class AccountsDataTable : DataTable
        {
            public AccountsDataTable() : base("Accounts")
            {
                AccountIdColumn = Columns.Add("AccountId", typeof(int));
                ElementIdColumn = Columns.Add("ElementId", typeof(int));
                MainElementGuidColumn = Columns.Add("MainElementGuid", typeof(Guid));
            }
            public DataColumn AccountIdColumn { get; }
            public DataColumn ElementIdColumn { get; }
            public DataColumn MainElementGuidColumn { get; }
        }

        public partial class ElementsDataTable : DataTable
        {
            public ElementsDataTable() : base("Elements")
            {
                ElementIdColumn = Columns.Add("ElementId", typeof(int));
                GuidColumn = Columns.Add("Guid", typeof(Guid));
            }
            public DataColumn ElementIdColumn { get; }
            public DataColumn GuidColumn { get; }
        }
    }
}

namespace Symfonia.Common.Subjects.Contacts
{
    public interface IPostOfficeAddress
    {
        string Street { get; set; }
        string HouseNo { get; set; }
        string ApartmentNo { get; set; }
        string PostCode { get; set; }
        string Place { get; set; }
        IIdentifier CountryId { get; set; }
    }

    [Serializable]
    public partial class CPostOfficeAddress : IPostOfficeAddress
    {
        public string Street { get; set; }
        public string HouseNo { get; set; }
        public string ApartmentNo { get; set; }
        public string PostCode { get; set; }
        public string Place { get; set; }
        public IIdentifier CountryId { get; set; }
    }

    public interface IContact
    {
        IPostOfficeAddress MainPostOfficeAddress { get; set; }
        bool IsMainPostOfficeAddressNull { get; }
        Dictionary<Guid, IPostOfficeAddress> PostOfficeAddresses { get; }
    }

    [Serializable]
    public partial class CContact : IContact
    {
        public IPostOfficeAddress MainPostOfficeAddress { get; set; }
        public bool IsMainPostOfficeAddressNull => MainPostOfficeAddress == null;
        public Dictionary<Guid, IPostOfficeAddress> PostOfficeAddresses { get; } = new Dictionary<Guid, IPostOfficeAddress>();
    }
}

namespace Symfonia.Common.Subjects.Company
{
    public interface ICompany
    {
        string Name { get; set; }
        IContact Contact { get; set; }
        IBankingInfo BankingInfo { get; set; }
    }

    [Serializable]
    public partial class CCompany : ICompany
    {
        public string Name { get; set; }
        public IContact Contact { get; set; } = new CContact();
        public IBankingInfo BankingInfo { get; set; }
    }

    /// <summary>
    /// The one company of the stand-in's database. Its bank accounts are the accounts of the bank accounts dictionary
    /// (FCompanyBankAccounts): saving the company saves its accounts there and removes the ones it no longer lists.
    /// </summary>
    public static partial class FCompany
    {
        public static readonly Guid DataChangeOperationGuid = new Guid("{3E0B6A51-9C2D-4F7E-8A11-5D6C7B8E9F01}");
        private static string name;
        private static IContact contact;
        private static Guid mainAccountGuid;
        private static bool exists;

        public static IResult GetCompany(out ICompany result)
        {
            var res = new CResult("FCompany.GetCompany");
            result = null;
            if (!exists) return res;
            res.Check(FCompanyBankAccounts.GetAccounts(out var accounts));
            result = new CCompany
            {
                Name = name, Contact = contact,
                BankingInfo = new CBankingInfo { Accounts = accounts.ToArray(), MainAccount = accounts.FirstOrDefault(a => a.Id.GuidId == mainAccountGuid) }
            };
            return res;
        }

        public static IResult GetCompany(out List<ICompany> companies)
        {
            var res = new CResult("FCompany.GetCompany");
            res.Check(GetCompany(out ICompany c));
            companies = c == null ? new List<ICompany>() : new List<ICompany> { c };
            return res;
        }

        public static IResult SaveCompany(ICompany company)
        {
            var res = new CResult("FCompany.SaveCompany");
            var listed = company.BankingInfo?.Accounts ?? new IAccount[0];
            foreach (var a in listed) res.Check(FCompanyBankAccounts.SaveAccount(a));
            res.Check(FCompanyBankAccounts.GetAccounts(out var stored));
            foreach (var a in stored.Where(s => !listed.Any(l => l.Element?.Id != null && l.Element.Id.GuidId == s.Element.Id.GuidId)))
                res.Check(FCompanyBankAccounts.RemoveAccount(a.Element.Id));
            name = company.Name; contact = company.Contact; exists = true;
            mainAccountGuid = company.BankingInfo?.MainAccount?.Element?.Id.GuidId ?? Guid.Empty;
            return res;
        }
    }
}

namespace Symfonia.Common.Subjects.Contractors
{
    public interface IContractor : IIdentifiable
    {
        string Name { get; set; }
        IContact Contact { get; set; }
        IBankingInfo BankingInfo { get; set; }
    }

    [Serializable]
    public partial class CContractor : IContractor
    {
        public IIdentifier Id { get; set; } = new CIdentifier(Guid.NewGuid());
        public string Name { get; set; }
        public IContact Contact { get; set; } = new CContact();
        public IBankingInfo BankingInfo { get; set; } = new CBankingInfo();
    }

    public static partial class FContractors
    {
        private static readonly List<IContractor> contractors = new List<IContractor>();

        public static IResult SaveContractor(IContractor contractor)
        {
            lock (contractors) { contractors.RemoveAll(c => c.Id.Equals(contractor.Id)); contractors.Add(contractor); }
            return new CResult("FContractors.SaveContractor");
        }

        /// <summary>The contractors having the account (compared as NRB / IBAN without decoration and PL prefix).</summary>
        public static IResult GetContractorsIdsByAccountNo(string accountNo, out List<IIdentifier> contractorIds)
        {
            string Key(string a) => FBankingInfos.RemoveIBANCountryCode(FBankingInfos.UndecorateAccountNo(a));
            var key = Key(accountNo);
            lock (contractors)
                contractorIds = contractors.Where(c => !string.IsNullOrEmpty(key) && (c.BankingInfo?.Accounts ?? new IAccount[0]).Any(a => Key(a.AccountNo) == key)).Select(c => c.Id).ToList();
            return new CResult("FContractors.GetContractorsIdsByAccountNo");
        }

        public static IResult GetContractor(IIdentifier id, out IContractor contractor)
        {
            lock (contractors) contractor = contractors.FirstOrDefault(c => c.Id.Equals(id));
            return new CResult("FContractors.GetContractor");
        }
    }
}

namespace Symfonia.Common.Subjects.Persons
{
    public static partial class FPersons
    {
        public static partial class OperationsGuids
        {
            public static readonly Guid Anonymization = new Guid("{6F1E2D3C-4B5A-4978-8A6B-5C4D3E2F1A01}");
        }

        private static string Digits(string s) => new string((s ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

        private static int WeightedSum(string digits, int[] weights) => weights.Select((w, i) => w * (digits[i] - '0')).Sum();

        /// <summary>NIP: 10 digits (a PL prefix allowed), weights 6 5 7 2 3 4 5 6 7, sum mod 11 is the last digit.</summary>
        public static IResult CheckNIP(string nip, out bool success)
        {
            var d = Digits(nip);
            if (d.StartsWith("PL")) d = d.Substring(2);
            success = d.Length == 10 && d.All(char.IsDigit) && WeightedSum(d, new[] { 6, 5, 7, 2, 3, 4, 5, 6, 7 }) % 11 == d[9] - '0';
            return new CResult("Weryfikacja numeru NIP");
        }

        /// <summary>REGON of 9 or 14 digits with its check digit (sum mod 11, 10 counts as 0); exists tells it has a REGON's form.</summary>
        public static IResult CheckREGON(string regon, out bool exists, out bool success)
        {
            var d = Digits(regon);
            exists = (d.Length == 9 || d.Length == 14) && d.All(char.IsDigit);
            success = false;
            if (exists)
            {
                var w = d.Length == 9 ? new[] { 8, 9, 2, 3, 4, 5, 6, 7 } : new[] { 2, 4, 8, 5, 0, 9, 7, 3, 6, 1, 2, 4, 8 };
                success = WeightedSum(d, w) % 11 % 10 == d[d.Length - 1] - '0';
            }
            return new CResult("Weryfikacja numeru REGON");
        }
    }
}
