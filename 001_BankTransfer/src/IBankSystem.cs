using System;
using System.Collections.Generic;
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace PrilaDex.BankTransfer.Service
{
    /// <summary>
    /// Statement bank formats can be stored in one bank system; The same goes for transfer bank formats, So every BankSystem element can constitute of one-to-one or one-to-many instances;
    /// Mastering multiple formats support will be introduced laster.
    /// </summary>
    public interface IBankSystem : IIdentifiable, IComparable
    {
		IElement Element { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Each format is held both by identifier and as an instance, and the interface does not
        /// keep the pair in step.
        /// </summary>
        IIdentifier StatementInFormatId { get; set; }
        IBankStatementsReceiveFormat StatementInFormat { get; set; }
        IIdentifier TransferOutFormatId { get; set; }
        IBankTransfersSendFormat TransferOutFormat { get; set; }
        int MaximumTransfersQuantityInFile { get; set; }
        /// <summary>
        /// Statement and transfer formats keep separate parameter lists, so a parameter from one
        /// list does not apply to the other format.
        /// </summary>
        List<BankSystemParameter> StatementInFormatParameters { get; set; }
        List<BankSystemParameter> TransferOutFormatParameters { get; set; }
    }

    public interface IBankSystemPart
    {
        string[] BankSystemComplements { get; }
    }
}
