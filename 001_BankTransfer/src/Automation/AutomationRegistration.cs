/*
 * Registers four automation task types with AutomationService, each paired with its executor. For
 * each pair it registers the type, then the executor, then links the executor's ID to the type's
 * ID. Every call's result is gathered into one CResult that is returned to the caller.
 */
using PrilaDex.Automation;
using PrilaDex.Automation.Service;
using Symfonia.Common.Defs;

namespace PrilaDex.BankTransfer.Service.Automation
{
    public static class AutomationRegistration
    {
        public static IResult RegisterInDocumentsSystem()
        {
            // The result is named "AutomationRegistration.RegisterInDocumentsSystem" through
            // nameof. All twelve registration results are added to it.
            var res = new CResult(nameof(AutomationRegistration) + "." + nameof(RegisterInDocumentsSystem));
            res.Add(AutomationService.RegisterType(new LinkTransferWithOperationType()));
            res.Add(AutomationService.RegisterExecutor(new LinkTransferWithOperationExecutor()));
            // AddExeToType takes the executor ID first and the type ID second, and the other three
            // pairs follow the same order.
            res.Add(AutomationService.AddExeToType(LinkTransferWithOperationExecutor.globalID, LinkTransferWithOperationType.globalID));
            res.Add(AutomationService.RegisterType(new ReceiveStatementTaskType()));
            res.Add(AutomationService.RegisterExecutor(new ReceiveStatementExecutor()));
            res.Add(AutomationService.AddExeToType(ReceiveStatementExecutor.GlobalID, ReceiveStatementTaskType.GlobalID));
            res.Add(AutomationService.RegisterType(new SendBankTransferTaskType()));
            res.Add(AutomationService.RegisterExecutor(new SendBankTransferExecutor()));
            res.Add(AutomationService.AddExeToType(SendBankTransferExecutor.GlobalID, SendBankTransferTaskType.GlobalID));
            res.Add(AutomationService.RegisterType(new ImportBankTransferTaskType()));
            res.Add(AutomationService.RegisterExecutor(new ImportBankTransferExecutor()));
            res.Add(AutomationService.AddExeToType(ImportBankTransferExecutor.GlobalID, ImportBankTransferTaskType.GlobalID));
            return res;
        }
    }
}
