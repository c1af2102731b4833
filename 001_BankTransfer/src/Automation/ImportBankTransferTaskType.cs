/*
 * Describes the bank-transfer import task type: a fixed GUID as its ID, a localized name and CMO
 * as its functionality.
 */
using System;
using PrilaDex.Automation;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree;
using Symfonia.Framework;

namespace PrilaDex.BankTransfer.Service.Automation
{    
    public class ImportBankTransferTaskType : IType
    {
        /// <summary>
        /// AutomationRegistration links this ID to ImportBankTransferExecutor.GlobalID.
        /// </summary>
        public static readonly Guid GlobalID = new Guid("{41526087-8F0F-4eef-B6AE-5CDA3959124A}");

        public ImportBankTransferTaskType()
        {
            // The name is read once here, so later culture changes leave an existing instance
            // unchanged.
            Name = AutomationRes.ImportingBankTransfers;
        }

        #region IType Members

        public Guid ID
        {
            get { return GlobalID; }
        }

        public string Name { get; private set; }

        public ApplicationFuncionality? Functionality
        {
            get { return ApplicationFuncionality.CMO; }
        }

        #endregion        
    }
}
