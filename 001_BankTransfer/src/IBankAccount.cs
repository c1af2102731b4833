/*
 * Extends the common account with XML transport, adding transfer and statement folders and the
 * bank system, held both as a Guid and as an object; Browsable(false) hides all four from property
 * grids.
 */
using System;
using System.ComponentModel;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using PrilaDex.BankTransfer.Service.BankService;

namespace PrilaDex.BankTransfer.Service
{
    public interface IBankAccount : IAccount, IIdentifiable, IXmlTransport, IXmlImport, IXmlExport
    {
        [Browsable(false)]
        string TransfersFolder { get; set; }
        [Browsable(false)]
        string StatementsFolder { get; set; }
        [Browsable(false)]
        Guid BankSystemGuid { get; set; }
        [Browsable(false)]
        IBankSystem BankSystem { get; set; }
    }
}
