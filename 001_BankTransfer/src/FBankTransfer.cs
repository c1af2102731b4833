/*
 * Implements the server side of bank transfer documents. It hooks the documents service's
 * changing, changed and deleting events to normalise, validate and gate each transfer, runs module
 * install and upgrade steps, loads transfers by id, status or reference number, and moves
 * transfers between statuses for accept, reject, cancel, bank-reject and send. Status changes are
 * judged in CanChangeTransfer, which relaxes its rules while a matching BankTransferActionScope or
 * this thread's SendingTransferLockScope is active, so the action methods open those scopes before
 * saving. Per-session CSessionData holds the initialisation guard and the transfers being sent,
 * and most entry points call Initialize first.
 */
using System;
using System.Security.Principal;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Symfonia.Common.StructTree;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.Application;
using Symfonia.Common.Users;
using Symfonia.Common.Clasifications;
using Symfonia.Common.Subjects;
using Symfonia.Common.Subjects.Persons;
using Symfonia.Common.Subjects.Contractors;
using Symfonia.Common.Subjects.Company;
using Symfonia.Common.Subjects.Contacts;

using Symfonia.Common.Defs;
using Symfonia.Common.DAL;

using PrilaDex.BankTransfer.Service.BankService;
using PrilaDex.DocumentsRepository.Definitions.DocumentsHierarchy;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Essets;
using Symfonia.Authorization.Application;
using System.Net.Http;
using PrilaDex.DocumentsSystem.Services;
using PrilaDex.BankTransfer.Service.Automation;
using PrilaDex.App.Interfaces;
using PrilaDex.Tools;
using FBankHelper = PrilaDex.BankTransfer.BankHelper;

namespace PrilaDex.BankTransfer.Service
{
  public static class FBankTransfer
  {      
    /// <summary>
    /// Fixed identifier of the static list filter that installVatStaticFilter builds for plain
    /// transfers with the VAT (split payment) flag set.
    /// </summary>
    private static readonly Guid SplitPaymentFIlterId = new Guid("{21615EfD-2185-494d-A442-940967298EA4}");
    /// <summary>
    /// Guards SessionData.TransfersInSending in MarkTransferInSending and UnMarkTransferInSendings,
    /// because several requests of one session can mark and unmark transfers at the same time.
    /// </summary>
    public static readonly object LockObj = new object();
    /// <summary>
    /// Action identifiers opened with BankTransferActionScope by AcceptBankTransfers,
    /// CancelBankTransfers, RejectBankTransfers and MarkBankTransfersAsRejectedByBank;
    /// CanChangeTransfer tests them with IsActionActive to let one specific status transition
    /// through without the edit right.
    /// </summary>
    private static readonly Guid AcceptTransfersAction = new Guid("{5C80FCCE-039A-4aa2-8939-720AD603D63E}");
    private static readonly Guid CancelTransfersAction = new Guid("{F28BEC41-9679-4aaa-AB6B-455C5A98CA22}");
    private static readonly Guid RejectTransfersAction = new Guid("{9AFC7AF8-1BB8-46bc-A5B8-95E4ABDAD029}");
    private static readonly Guid BankRejectTransfersAction = new Guid("{A0E74E63-D5F8-4b63-BAA8-332576910C28}");
    /// <summary>
    /// Configuration key of the user-scoped counter that GetExportNumber reads and
    /// GetNextExportNumber advances.
    /// </summary>
    private const string ExportNumberConfigKey = "{57190667-1522-41f6-AE5A-05C57B4E8C49}";

    static FBankTransfer()
    {
    }

    /// <summary>
    /// Returns the CSessionData stored in the current session under the class name, creating and
    /// storing an empty one on first access. Each session therefore keeps its own initialisation
    /// guard and in-sending list, while all calls within one session share the same instance.
    /// </summary>
    private static CSessionData SessionData
    {
      get
      {
        string key = typeof(FBankTransfer).Name;
        CSessionData data = FCommonServer.CurrentSession.GetData<CSessionData>(key);
        if (data == null)
        {
          data = new CSessionData();
          FCommonServer.CurrentSession[key] = data;
        }
        return data;
      }
    }

    /// <summary>
    /// Subscribes the three document event handlers and registers constraint messages once per
    /// session. Initialized makes repeat calls return at once with a successful result, and
    /// Initializing makes a re-entrant call during setup return instead of subscribing twice. If
    /// any step throws, the exception goes into the result and Initialized stays false, while the
    /// finally block clears Initializing so a later call can retry. Validators and action methods
    /// call this first, so the handlers are live before transfers are saved through them.
    /// </summary>
    public static IResult Initialize()
    {
      CResult result = CResult.New("FBankTransfer.Initialize");
      // Locks on the session's BoolLock object; SessionData returns the same instance on every
      // read within a session, so concurrent calls of one session are serialised here.
      lock (SessionData.Initialized)
      {
        if (SessionData.Initialized)
          return result;
        if (SessionData.Initializing)
          return result;
        try
        {
          SessionData.Initializing = true;

          // DocumentsChanging normalises, validates and may cancel changes;
          // DocumentsChangedSynchronous adds the company account element to document security
          // after a save; DocumentsDeleting applies CanChangeTransfer to removals.
          PrilaDex.Documents.Services.FDocuments.DocumentsChanging += new EventHandler<Documents.CancelElementsChangingEventArgs<Documents.IDocument>>(FDocuments_DocumentsChanging);
          PrilaDex.Documents.Services.FDocuments.DocumentsChangedSynchronous += new ResultEventHandler<Documents.ElementsChangedEventArgs<Documents.IDocument>>(FDocuments_DocumentsChangedSynchronous);
          PrilaDex.Documents.Services.FDocuments.DocumentsDeleting += new EventHandler<Documents.CancelElementsDeletingEventArgs<Documents.IDocument>>(FDocuments_DocumentsDeleting);

          // Maps foreign-key names on the transfer classification table to readable messages. The
          // name is built from the table name: for a table named T the first entry covers
          // FK_T_Elements_CDim_BankAccountElementId, so a violation of that constraint surfaces as
          // the CannotRemoveAccountUsedInDocs message. When the table cannot be resolved the
          // mappings are skipped and initialisation still succeeds.
          var explanationsDataTable = Symfonia.Common.StructTree.Struct.FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid));
          if (explanationsDataTable != null)
          {
            UserInfosUtility.AddDALExceptionUserInfo(new DALExceptionUserInfo(string.Format("FK_{0}_Elements_CDim_BankAccountElementId", explanationsDataTable.TableName), MessageResource.CannotRemoveAccountUsedInDocs));
            UserInfosUtility.AddDALExceptionUserInfo(new DALExceptionUserInfo(string.Format("FK_{0}_Elements_CDim_InternalState", explanationsDataTable.TableName), MessageResource.CannotRemoveElementUsedInDocs));
          }

          // Set only after every subscription and mapping above succeeded; an exception leaves the
          // flag false so the next call tries again.
          SessionData.Initialized.State = true;
        }
        catch (Exception ex)
        {
          result.Add(ex);
        }
        finally
        {
          SessionData.Initializing = false;
        }
      }
      return result;
    }

    /// <summary>
    /// Reverses Initialize under the same lock: unsubscribes the handlers and clears Initialized.
    /// Removing with a freshly created delegate works because C# delegates wrapping the same static
    /// method compare equal. Calls made while not initialised, or while another setup is running,
    /// return the validation result untouched.
    /// </summary>
    public static IResult Deinitialize()
    {
      CResult result = SCTParamsValidator.Validate("FBankTransfer.Deinitialize");

      lock (SessionData.Initialized)
      {
        if (!SessionData.Initialized)
          return result;
        if (SessionData.Initializing)
          return result;
        try
        {
          SessionData.Initializing = true;

          PrilaDex.Documents.Services.FDocuments.DocumentsChanging -= new EventHandler<Documents.CancelElementsChangingEventArgs<Documents.IDocument>>(FDocuments_DocumentsChanging);
          PrilaDex.Documents.Services.FDocuments.DocumentsChangedSynchronous -= new ResultEventHandler<Documents.ElementsChangedEventArgs<Documents.IDocument>>(FDocuments_DocumentsChangedSynchronous);
          PrilaDex.Documents.Services.FDocuments.DocumentsDeleting -= new EventHandler<Documents.CancelElementsDeletingEventArgs<Documents.IDocument>>(FDocuments_DocumentsDeleting);


          SessionData.Initialized.State = false;
        }
        catch (Exception ex)
        {
          result.Add(ex);
        }
        finally
        {
          SessionData.Initializing = false;
        }
      }
      return result;
    }

    /// <summary>
    /// Runs one-off data conversions for each module version step that upgradeParams reports as
    /// crossed, then reinstalls the VAT filter at the latest version. Steps run in code order
    /// inside one try; a step that cannot resolve a needed column returns at once and skips all
    /// later steps, while an update failure inside a step breaks only the loop it occurs in. Any
    /// exception is recorded in the result instead of being thrown.
    /// </summary>
    public static IResult Upgrade(IModuleUpgradeParams upgradeParams)
    {
      var res = new CResult("Konwersja przelewów bankowych");

      try
      {
        //-- Upgrade
        if (upgradeParams.UpgradingModuleToVersion(new Version(13, 12)))
        {
          //przelewy: zmiana identyfikatorów kont i kont firmowych
          var mapAccounts = new Dictionary<int, int>();
          var mapCompanyAccounts = new Dictionary<Guid, Guid>();
          var acctable = new Symfonia.Common.Subjects.DSSubjects.AccountsDataTable();
          var eltable = new Symfonia.Common.Subjects.DSSubjects.ElementsDataTable();
          var elCompany = new Symfonia.Common.Subjects.DSSubjects.ElementsDataTable();

          // Step 13.12 reads every company account with two elements: eltable joined through the
          // account's MainElementGuid and elCompany through its ElementId. Columns 0 and 1 are the
          // first element's id and guid, columns 2 and 3 the second's, and the reader loop maps
          // first to second. A repeated old id or guid makes Dictionary.Add throw, which ends the
          // whole upgrade in the outer catch.
          List<IResultColumn> cols = CDALRequest.GetResCols(eltable.ElementIdColumn, eltable.GuidColumn, elCompany.ElementIdColumn, elCompany.GuidColumn);
          var r = DALFExec.ExecuteCmd(new CDALRequest(acctable, new Symfonia.Common.Subjects.DSSubjects(), cols,
             new CJoinCriteria[] { new CJoinCriteria(acctable.MainElementGuidColumn, eltable.GuidColumn), new CJoinCriteria(acctable.ElementIdColumn, elCompany.ElementIdColumn) }, null, null, null, null, ResultSetModifiers.NoLock));
          res.CheckAndVerify(r);

          using (var dr = r.DataReader)
          {
            while (dr.Read())
            {
              int IDOld = dr.GetInt32(0);
              Guid GUIDOld = dr.GetGuid(1);
              int IDNew = dr.GetInt32(2);
              Guid GUIDNew = dr.GetGuid(3);
              mapAccounts.Add(IDOld, IDNew);
              mapCompanyAccounts.Add(GUIDOld, GUIDNew);
            }
          }
          string col = string.Empty;
          // Physical column that holds the BankAccountElementId dimension; the same name is looked
          // up in each of the three document tables below.
          if (!res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid), out col)).Success)
            return res;

          var dtables = new List<System.Data.DataTable>();
          var dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid));
          dtables.Add(dtable);
          dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid));
          dtables.Add(dtable);
          dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankStatement.Guid));
          dtables.Add(dtable);

          // For each table that has the column, every old account element guid is replaced by its
          // new guid with one UPDATE per mapping: with a mapping G1 to G2 the statement sets the
          // column to G2 where it equals G1. An error stops only that table's loop; the next table
          // is still processed.
          foreach (var tab in dtables)
          {
            if (tab.Columns.Contains(col))
            {
              foreach (var ID in mapCompanyAccounts.Keys)
              {
                var up = new CDALUpdateRequest(tab, new CUpdateColumn[] { new CUpdateColumn(tab.Columns[col], mapCompanyAccounts[ID]) }, new CCondition[] { new CCondition(tab.Columns[col], ID) });
                if (res.Check(DALFExec.ExecuteCmd(up)).Error)
                  break;
              }
            }
          }

          // Only in the Ksiegowosc product line, document security rows pointing at an old account
          // element id are moved to the new id, so per-account access to existing transfers
          // follows the remapping.
          if (FConfig.ConfigurationProductLine == EConfigurationProductLine.Ksiegowosc)
          {

            //uprawnienia                
            var docsecurity = new PrilaDex.Documents.DataSetDocuments.DocumentsSecurityDataTable();
            foreach (var ID in mapAccounts.Keys)
            {
              var ccr = new CDALUpdateRequest(docsecurity, new CUpdateColumn[] { new CUpdateColumn(docsecurity.ElementIdColumn, mapAccounts[ID]) }, new CCondition[] { new CCondition(docsecurity.ElementIdColumn, ID) });
              if (res.Check(DALFExec.ExecuteCmd(ccr)).Error)
                break;
            }
          }

          // Users who hold TransferRight are also granted the transfers-access and
          // statements-and-operations access rights on all data sets; when no user holds it
          // nothing is granted.
          var users = new List<IIdentifier>();
          if (res.Check(FPermissions.GetUsersWithAccess(new CIdentifier(FBankTransferPermissions.Operations.TransferRightGuid), true, out users)).Error)
            return res;
          if (users != null && users.Count > 0)
          {
            //prawa do operacji przelewy
            res.Check(FPermissions.GrantAccess(users, new IIdentifier[] { FEssets.AllDataSetIId }, new IIdentifier[] { new CIdentifier(FBankTransferPermissions.Operations.AccessToTransfersRightGuid), new CIdentifier(FBankTransferPermissions.Operations.AccessToStatementsAndOpersRightGuid) }, false));
          }
        }

        // Step 14.2 adds the ModuleCode dimension to the transfer classification definition when
        // it is not there yet. The dimension is saved before the definition that refers to it; a
        // missing definition leaves the step without effect.
        if (upgradeParams.UpgradingModuleToVersion(new Version(14, 2)))
        {
          var dim = PrilaDex.Documents.Services.ResourcesInstaller.CreateDimension(BankDocumentsHierarchy.Dimensions.ModuleCode.Guid, BankDocumentsHierarchy.Dimensions.ModuleCode.Symbol, BankDocumentsHierarchy.Dimensions.ModuleCode.Name, typeof(string));
          IClasificationDef def = null;
          if (res.Check(FClasifications.GetClasificationDef(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Definition.Guid), out def)).Error)
            return res;
          if (def != null && !def.DimensionsIds.Contains(new CIdentifier(BankDocumentsHierarchy.Dimensions.ModuleCode.Guid)))
          {
            def.ClasificationDimensions.Add(dim);
            if (!res.Check(FDimensions.Save(dim)).Success)
              return res;

            if (!res.Check(FClasifications.SaveClasificationDef(def)).Success)
              return res;
          }
        }

        // The version carrying this step depends on product line, 17.1 for Ksiegowosc and 17.10
        // otherwise. It writes the PLN shortcut into the currency column of every row of each of
        // the three tables, with no condition, so all existing documents end up in that currency.
        if (upgradeParams.UpgradingModuleToVersion(FConfig.ConfigurationProductLine == EConfigurationProductLine.Ksiegowosc ? new Version(17, 1) : new Version(17, 10)))
        {
          var curr = string.Empty;
          if (!res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.Currency.Guid), out curr)).Success)
            return res;

          var dtables = new List<System.Data.DataTable>();
          var dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid));
          dtables.Add(dtable);
          dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid));
          dtables.Add(dtable);
          dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankStatement.Guid));
          dtables.Add(dtable);

          foreach (var tab in dtables)
          {
            if (tab.Columns.Contains(curr))
            {
              var up = new CDALUpdateRequest(tab, new CUpdateColumn[] { new CUpdateColumn(tab.Columns[curr], FBankingInfos.PlnShorcut) });
              if (res.Check(DALFExec.ExecuteCmd(up)).Error)
                break;
            }
          }
        }

        // Step 19.2 for Ksiegowosc, 19.1 otherwise, replaces NULLs in the VAT columns with neutral
        // values: false for the flag, 0 for the amount and empty strings for invoice number, NIP
        // and payment id. All five column names are resolved first, and the step returns before
        // any update when one is missing or empty.
        if (upgradeParams.UpgradingModuleToVersion(FConfig.ConfigurationProductLine == EConfigurationProductLine.Ksiegowosc ? new Version(19, 2) : new Version(19, 1)))
        {
          var vatCol = string.Empty;
          if (res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.VatTransfer.Guid), out vatCol)).Error || string.IsNullOrEmpty(vatCol))
            return res;

          var vatAmountCol = string.Empty;
          if (res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.TransferVatAmount.Guid), out vatAmountCol)).Error || string.IsNullOrEmpty(vatAmountCol))
            return res;

          var vatInvoiceNumberCol = string.Empty;
          if (res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.TransferInvoiceNumber.Guid), out vatInvoiceNumberCol)).Error || string.IsNullOrEmpty(vatInvoiceNumberCol))
            return res;

          var vatNipCol = string.Empty;
          if (res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.TransferNIP.Guid), out vatNipCol)).Error || string.IsNullOrEmpty(vatNipCol))
            return res;

          var vatPaymentIDCol = string.Empty;
          if (res.Check(FClasifications.GetDimColumnName(new CIdentifier(BankDocumentsHierarchy.Dimensions.TransferPaymentID.Guid), out vatPaymentIDCol)).Error || string.IsNullOrEmpty(vatPaymentIDCol))
            return res;

          var ups = new List<CDALUpdateRequest>();
          var dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankTransferPlainDocument.Guid));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatCol], false) }, new CCondition[] { new CCondition(dtable.Columns[vatCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatAmountCol], 0) }, new CCondition[] { new CCondition(dtable.Columns[vatAmountCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatInvoiceNumberCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatInvoiceNumberCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatNipCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatNipCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatPaymentIDCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatPaymentIDCol], SSOperationType.Is, DBNull.Value) }));

          // The operation document table gets only the three text columns; the flag and amount
          // updates above target the plain transfer table alone.
          dtable = FClasifications.GetClasificationTable(new CIdentifier(BankDocumentsHierarchy.Clasifications.BankOperationDocument.Guid));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatInvoiceNumberCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatInvoiceNumberCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatNipCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatNipCol], SSOperationType.Is, DBNull.Value) }));
          ups.Add(new CDALUpdateRequest(dtable, new CUpdateColumn[] { new CUpdateColumn(dtable.Columns[vatPaymentIDCol], string.Empty) }, new CCondition[] { new CCondition(dtable.Columns[vatPaymentIDCol], SSOperationType.Is, DBNull.Value) }));

          // Updates run in list order and stop at the first failure; the filter below is installed
          // regardless.
          foreach (var u in ups)
          {
            if (res.Check(DALFExec.ExecuteCmd(u)).Error)
              break;
          }

          res.Check(installVatStaticFilter());
        }

        // Registers the filter again on every upgrade to the latest version, even when no
        // versioned step ran.
        if (upgradeParams.UpgradingModuleToLatestVersion)
        {
          res.Check(installVatStaticFilter());
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    
    /// <summary>
    /// Builds the static filter for plain transfers: one group with a yes/no value requiring
    /// VatTransfer to be true, placed in a filter set under SplitPaymentFIlterId. forSDF is false
    /// only when a service locator is set, an IBusinessLine instance exists and its Line equals the
    /// fixed text compared here; otherwise it stays true. The dictionary key is a fresh Guid on
    /// each call, and SetStaticFilters' result is returned as is.
    /// </summary>
    private static IResult installVatStaticFilter()
    {
      var filterSetDict = new Dictionary<Guid, IListedDetailedElementFeatureFilterSet>();
      var filterGroup = new BaseListedDetailedElementFeatureFilterGroup(true, new SimpleYesNoFeatureFilterValue(new VatTransferFakeListedDetailedElementFeature(), true, ListedDetailedElementFeatureFilterType.SingleValue));
              
      var forSDF = true;
      if (FServiceLocator.IsSet)
      {
        var inst = FServiceLocator.GetInstance<IBusinessLine>();
        if (inst != null)
          forSDF = !inst.Line.Equals("Symfonia Kadry i Płace");
      }
      var filterSet = new SimpleListedDetailedElementFeatureFilterSet(SplitPaymentFIlterId, "Podzielona płatność", forSDF, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid);
      filterSet.AddFilterValue(filterGroup);
      filterSetDict.Add(Guid.NewGuid(), filterSet);

      return PrilaDex.Tools.UserFilterService.SetStaticFilters(filterSetDict, BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid);
    }

    /// <summary>
    /// Activates the currency transfer type, deactivates the SEPA type and installs the VAT filter,
    /// merging each step's result into res in turn.
    /// </summary>
    public static IResult Install()
    {
      CResult res = new CResult("Instalacja przelewów bankowych");
      try
      {
        res.Check(SetDocTypeActivity(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid, true));
        res.Check(SetDocTypeActivity(BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid, false));

        res.Check(installVatStaticFilter());
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Loads the document type and saves it only when its IsActive differs from the requested
    /// value, so repeated calls write nothing; for an unknown type nothing is saved and the result
    /// carries only the lookup outcome.
    /// </summary>
    public static IResult SetDocTypeActivity(Guid documentTypeGuid, bool active)
    {
      CResult result = new CResult("Ustawienie aktywności typów przelewów");
      try
      {
        PrilaDex.Documents.IDocumentsType type = null;
        result.Check(PrilaDex.Documents.Services.FDocumentsTypes.GetDocumentsType(new CIdentifier(documentTypeGuid), out type));
        if (type != null && type.IsActive != active)
        {          
            type.IsActive = active;
            result.Check(PrilaDex.Documents.Services.FDocumentsTypes.SaveDocumentsType(type));        
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    #region Event Handlers

    /// <summary>
    /// Runs before documents are added, changed or deleted. For each bank transfer it builds the
    /// typed object, normalises and validates it, copies it back into the document, asks
    /// CanChangeTransfer whether the change is allowed and logs status changes in history. Any
    /// exception cancels the whole event with a message chosen in the catch block.
    /// </summary>
    private static void FDocuments_DocumentsChanging(object sender, PrilaDex.Documents.CancelElementsChangingEventArgs<PrilaDex.Documents.IDocument> e)
    {
      CResult res = new CResult("");

      try
      {
        // Split-payment check, skipped for deletes; only plain transfers with VatTransfer set take
        // part.
        if (e.ChangeType != DataChangeType.Delete)
        {
          BankTransferPlainDocument[] bts = e.Elements.Where(d => d is BankTransferPlainDocument).Select(d => d as BankTransferPlainDocument).Where(dp => dp.VatTransfer).ToArray();
          if (bts.Length > 0)
          {
            // Takes the first Contractor-kind subject of each such transfer; transfers without one
            // are dropped, and when no ids remain the contractor service is not asked.
            var subjectsIds = new List<IIdentifier>(bts.Select(p => p.Subjects.FirstOrDefault(s => s.Kind == PrilaDex.Documents.SubjectKind.Contractor)).Where(c => c != null).Select(c => c.Id).ToArray());
            if (subjectsIds.Count > 0)
            {
              bool areTheyAllAble2SplitPayment = false;
              res.Check(PrilaDex.DocumentsSystem.Services.ContractorService.AreTheyAllAble2SplitPayment(subjectsIds, out areTheyAllAble2SplitPayment));
              // The error is recorded in res without throwing; the catch block below shows it as
              // the cancel message if res carries an error when an exception is later caught. The
              // wording picks singular or plural from the number of VAT transfers, not the number
              // of contractors.
              if(res.Success && !areTheyAllAble2SplitPayment)
                res.Add(new BankTransferException(string.Format("Dla {0} nie można zlecić przelewu mechanizmem podzielonej płatności.\nUstawiono blokadę zlecania przelewów MPP w danych kontrahenta.", bts.Length == 1 ? "kontrahenta": "kontrahentów")));
            }
          }
        }


        foreach (var doc in e.Elements)
        {
          if (IsBankTransferDocument(doc))
          {
            //--------- Konwersja do obiektu ------------------
            BankTransferDocument changedBankTransfer = GetBankTransferDocumentObjectByType(doc);

            // New transfers are stamped with the running application's main module code, the
            // dimension added by the 14.2 upgrade.
            if (e.ChangeType == DataChangeType.Add)
            {
              changedBankTransfer.ModuleCode = ApplicationInfo.Info.MainModuleCode;
            }
            BankTransferDocument originalBankTransfer = null;
            // Changes and deletes load the stored version for comparison; a failed load is passed
            // to Verify, and an exception from it cancels the event through the catch block.
            if (e.ChangeType != DataChangeType.Add)
            {
              SCTUtility.Verify(GetBankTransfer(doc.Id, out originalBankTransfer));
            }

            // Validation is skipped for deletes. For a Change whose RealizationDate is unchanged
            // the past-date rule is skipped, so re-saving an older transfer without touching its
            // date is not refused; adds and date edits get the full check.
            if (e.ChangeType != DataChangeType.Delete)
            {
              //--------- Walidacja ------------------
              res.CheckAndVerify(ValidateBankTransfer(changedBankTransfer, e.ChangeType == DataChangeType.Change && originalBankTransfer != null && changedBankTransfer.RealizationDate == originalBankTransfer.RealizationDate));

              //--------- Zwrócenie do dokumentu ------------------
              if (doc is ICopyFrom)
              {
                ((ICopyFrom)doc).CopyFrom(changedBankTransfer);
              }
              else
              {
                // Copying back matters because validation rewrote the typed object (trimmed names,
                // undecorated account numbers, BankAccountElementId set by ValidateBankAccount); a
                // document type without ICopyFrom would lose those values, so it cancels the event
                // instead.
                throw new BankTransferException("Błąd walidacji dokumentu przelewu '{0}'. Brak interface ICopyFrom.", changedBankTransfer);
              }
            }
            
            //----------- Sprawdzenie czy można wprowadzić zmianę ------
            CancelBankTransferDocumentChangingEventArgs args = new CancelBankTransferDocumentChangingEventArgs(originalBankTransfer, changedBankTransfer, e.ChangeType);
            // addException is false, so a refusal is reported through args.Cancel and handled just
            // below rather than as a failed result.
            CResult.Verify(CanChangeTransfer(args, false));

            // A refusal is passed on with the operation id (set for permission refusals) and the
            // reason; the loop carries on with the remaining documents.
            if (args.Cancel)
            {
              e.CancelChange(args.OperationId, args.CancelReason);
            }

            //---------- Opisanie operacji w historii ----------
            if (e.ChangeType == DataChangeType.Change && originalBankTransfer != null &&
                originalBankTransfer.InternalStateId.GuidId != changedBankTransfer.InternalStateId.GuidId)
            {
              // History is written only for changes whose status Guid differs, naming both
              // statuses through GetBankTransferStateNameFromGuid, e.g. from the ToSend name to
              // the Sent name.
              SCTUtility.Verify(
                PrilaDex.Documents.FDocumentsHistory.LogOnDocumentOperation(
                  originalBankTransfer.Id,
                  string.Format("Zmiana statusu przelewu z '{0}' na '{1}'",
                    GetBankTransferStateNameFromGuid(originalBankTransfer.InternalStateId.GuidId),
                    GetBankTransferStateNameFromGuid(changedBankTransfer.InternalStateId.GuidId)),
                    PrilaDex.DocumentsSystem.DocumentsHierarchy.OperationTypes.ChangedTransferStatus.Id));
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Chooses the cancel message: when res holds a recorded error, such as the split-payment
        // refusal, the first exception of its first subresult is shown; otherwise the caught
        // exception's own message is used.
        string errDesc = "";
        if (res.Subresults.Count > 0 && res.Subresults[0].Exceptions.Length > 0)
        {
          errDesc = res.Subresults[0].Exceptions[0].Message;
        }
        if (errDesc.Length > 0)
          e.CancelEvent(res.Error ? errDesc : ex.Message);
        else
          e.CancelEvent(ex.Message);
      }
    }

    /// <summary>
    /// Applies CanChangeTransfer with DataChangeType.Delete to each bank transfer being removed,
    /// after loading its stored version. The Delete branch of CanChangeTransfer reads only the
    /// original and the change type, so the converted event document matters only for building
    /// args. Errors cancel the event with their message.
    /// </summary>
    private static void FDocuments_DocumentsDeleting(object sender, PrilaDex.Documents.CancelElementsDeletingEventArgs<PrilaDex.Documents.IDocument> e)
    {
      CResult res = new CResult("");

      try
      {
        foreach (var doc in e.Elements)
        {
          if (IsBankTransferDocument(doc))
          {
            //--------- Konwersja do obiektu ------------------
            BankTransferDocument changedBankTransfer = GetBankTransferDocumentObjectByType(doc);
            BankTransferDocument originalBankTransfer = null;
            SCTUtility.Verify(GetBankTransfer(doc.Id, out originalBankTransfer));            
            
            //----------- Sprawdzenie czy można wprowadzić zmianę ------
            CancelBankTransferDocumentChangingEventArgs args = new CancelBankTransferDocumentChangingEventArgs(originalBankTransfer, changedBankTransfer, DataChangeType.Delete);
            CResult.Verify(CanChangeTransfer(args, false));

            if (args.Cancel)
            {
              e.CancelChange(args.OperationId, args.CancelReason);
            }
          }
        }
      }
      catch (Exception ex)
      {
        string errDesc = "";
        if (res.Subresults.Count > 0 && res.Subresults[0].Exceptions.Length > 0)
        {
          errDesc = res.Subresults[0].Exceptions[0].Message;
        }
        if (errDesc.Length > 0)
          e.CancelEvent(res.Error ? errDesc : ex.Message);
        else
          e.CancelEvent(ex.Message);
      }
    }

    #endregion


    /// <summary>
    /// Maps a status Guid to its display name for messages and history, covering the eight statuses
    /// transfers use; any other value, Guid.Empty included, yields the fixed fallback text.
    /// </summary>
    public static string GetBankTransferStateNameFromGuid(Guid stateGuid)
    {
      if (stateGuid == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid)
        return BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Name;
      if (stateGuid == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid)
        return BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Name;
      if (stateGuid == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid)
        return BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Name;
      if (stateGuid == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.IsSending.Guid)
        return PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.IsSending.Name;
      if (stateGuid == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)
        return PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Name;
      if (stateGuid == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid)
        return PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Name;
      if (stateGuid == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid)
        return BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Name;
      if (stateGuid == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)
        return BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Name;
      return "Nieznany";
    }

    /// <summary>
    /// Statuses whose transfers CanChangeTransfer refuses to remove unless the anonymisation right
    /// applies. A new list is built on every read, so callers may change the returned list freely.
    /// </summary>
    public static List<Guid> DocumentStatusesThatCannotBeDeleted
    {
      get
      {
        return new List<Guid>() {
          PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid,
          BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid
        };
      }
    }
    
    /// <summary>
    /// Builds the refusal text for removing a transfer in a blocked status; a null document yields
    /// an empty string.
    /// </summary>
    public static string CantRemoveTransferWithStatusMessage(BankTransferDocument doc)
    {
      if (doc == null)
        return string.Empty;
      return string.Format("Przelew '{0}' ma status '{1}'. Przelewu o tym statusie nie można usunąć", doc, GetBankTransferStateNameFromGuid(doc.InternalStateId.GuidId));
    }

    /// <summary>
    /// Decides whether an add, change or delete is allowed and records any refusal on args through
    /// CancelChange or CancelEvent rather than failing. The result fails only for null args or an
    /// unexpected exception, unless addException is true, in which case the finally block also
    /// turns a refusal into a BankTransferException in the result.
    /// </summary>
    public static IResult CanChangeTransfer(CancelBankTransferDocumentChangingEventArgs args, bool addException)
    {
      CResult res = SCTParamsValidator.Validate("CanChangeTransfer",
          new CParamValidator("CancelBankTransferDocumentChangingEventArgs", args));

      if (!res)
        return res;

      try
      {
        DataChangeType changeType = args.ChangeType;
        switch (changeType)
        {
          // Adding needs only the order right; status and content are not examined here.
          case DataChangeType.Add:
            bool permissionGranted = false;
            SCTUtility.Verify(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.OrderTransferRightGuid, out permissionGranted));
            if (!permissionGranted)
            {
              args.CancelChange(new CIdentifier(FBankTransferPermissions.Operations.OrderTransferRightGuid), "Brak prawa do zlecania przelewów");
              return res;
            }
            break;

          // A change is checked in stages: protection of Executed and Sent transfers, one subject
          // per role, the allowed status transitions, then whitelisted transitions that skip the
          // edit right; anything not whitelisted needs EditTransferRight.
          case DataChangeType.Change:
            // Both versions are required to compare statuses and data; a missing original or
            // changed object refuses the change.
            if (args.OriginalBankTransfer == null || args.ChangedBankTransfer == null)
            {
              args.CancelChange(string.Format("Błąd walidacji {0} przelewu", args.ChangeType == DataChangeType.Change ? "modyfikacji" : "usuwania"));
              return res;
            }

            // An Executed transfer is frozen. While a statement or its operations are being
            // removed it may only go back to Sent. Outside that, only the Ksiegowosc line lets a
            // user holding the anonymisation operation right through; everyone else is refused.
            if (args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)
            {
              if (BankTransferActionScope.IsActionActive(FBankStatement.RemoveStatementAction) || BankTransferActionScope.IsActionActive(FBankOperations.RemoveOperationsAction))
              {
                if (args.ChangedBankTransfer.InternalStateId.GuidId != PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)
                {
                  args.CancelEvent(string.Format("Przelew {0} ma status '{1}'. Ten status podczas usuwania wyciągu i jego operacji można zmienić tylko na '{2}'",
                      args.OriginalBankTransfer,
                      GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId),
                      PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Name));
                  return res;
                }
              }              
              else
              {
                var allowRemove = false;
                if (FConfig.ConfigurationProductLine == EConfigurationProductLine.Ksiegowosc)
                {
                  allowRemove = SecurityManager.GetCurrentUserOperationRight(FPersons.OperationsGuids.Anonymization.ToString());
                }

                if (!allowRemove)
                {
                  args.CancelChange(string.Format("Przelew '{0}' ma status '{1}'. Przelewu o tym statusie nie można modyfikować ani usunąć",
                      args.OriginalBankTransfer,
                      GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId)));
                  return res;
                }
              }
            }
            // A Sent transfer's data is frozen. Copies of both versions are compared after
            // removing what may legitimately differ: the status (tmp takes the original's), linked
            // documents and attachments. When the transfer moves to Executed and the original has
            // no accounting date yet, the changed one's date is copied into the original's copy,
            // so recording the accounting date on execution is not counted as a data change.
            if (args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)
            {
              BankTransferDocument tmp = new BankTransferDocument(args.ChangedBankTransfer);             
              tmp.InternalStateId = args.OriginalBankTransfer.InternalStateId;              
              while (tmp.LinkedDocuments.Count > 0)
              {
                tmp.RemoveLinkedDocument(tmp.LinkedDocuments[0]);
              }
              while (tmp.Attachments.Count > 0)
              {
                tmp.RemoveAttachment(tmp.Attachments[0]);
              }

              BankTransferDocument tmp2 = new BankTransferDocument(args.OriginalBankTransfer);

              if (args.ChangedBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid &&
                  tmp2.AccountingDate == SCTDateTime.MinValue)
              {
                tmp2.AccountingDate = tmp.AccountingDate;
              }

              while (tmp2.LinkedDocuments.Count > 0)
              {
                tmp2.RemoveLinkedDocument(tmp2.LinkedDocuments[0]);
              }
              while (tmp2.Attachments.Count > 0)
              {
                tmp2.RemoveAttachment(tmp2.Attachments[0]);
              }

              // When the stripped copies are not equal, the change is refused and checking stops.
              if (!tmp2.Equals(tmp))
              {
                args.CancelChange(string.Format("Przelew '{0}' ma status '{1}'. Nie można zmieniać danych przelewu o tym statusie",
                    args.OriginalBankTransfer,
                    GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId)));
                return res;
              }
              // Inside a SendingTransferLockScope on this thread, a Sent transfer is refused as
              // already sent, but checking continues instead of returning.
              if (SendingTransferLockScope.Active)
              {
                args.CancelChange(string.Format("Przelew '{0}' został już wysłany", args.ChangedBankTransfer));
              }

            }
            // At most one subject per role: a second Principal or Recipient refuses, with errDesc
            // naming the roles at fault; two recipients alone give "odbiorcy", both roles give
            // "nadawcy i odbiorcy".
            if (args.ChangedBankTransfer.Subjects.Count > 0)
            {
              string errDesc = "";
              if (args.ChangedBankTransfer.Subjects.Where(s => s.Role.Id.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Principal.Guid).Count() > 1)
              {
                errDesc = "nadawcy";
              }
              if (args.ChangedBankTransfer.Subjects.Where(s => s.Role.Id.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid).Count() > 1)
              {
                errDesc += string.Equals(errDesc, "") ? "odbiorcy" : " i odbiorcy";
              }
              if (errDesc != "")
                args.CancelChange("Może istnieć tylko jeden podmiot w roli " + errDesc);
            }
            // ok marks a transition already known to be legal, letting it skip the edit-right
            // check at the end.
            bool ok = false;
            // Transition table, applied only when the status changes: from Sent only to Executed,
            // BankRejected or Canceled; from ToSend only to ForAcceptance, Sent, Canceled or
            // BankRejected. Passing this table does not set ok; the transition must still match a
            // whitelist below or pass the edit right.
            if (args.OriginalBankTransfer.InternalStateId.GuidId != args.ChangedBankTransfer.InternalStateId.GuidId)
            {
              if (args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid &&
                    (args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid &&
                    args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid &&
                    args.ChangedBankTransfer.InternalStateId.GuidId != PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid))
              {
                args.CancelEvent(string.Format("Przelew {0} ma status '{1}'. Ten status można zmienić tylko na '{2}', '{3}' lub '{4}'.",
                    args.OriginalBankTransfer,
                    GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId),
                    BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Name,
                    BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Name,
                    PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Name));
                return res;
              }
              if (args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid &&
                    (args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid &&
                     args.ChangedBankTransfer.InternalStateId.GuidId != PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid &&
                     args.ChangedBankTransfer.InternalStateId.GuidId != PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid &&
                     args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid))
              {
                args.CancelEvent(string.Format("Przelew {0} ma status '{1}'. Ten status można zmienić tylko na '{2}', '{3}', '{4}' lub '{5}'",
                    args.OriginalBankTransfer,
                    GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId),
                    BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Name,
                    PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Name,
                    PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Name,
                    BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Name));
                return res;
              }
              // NotAccepted, Canceled and BankRejected transfers can be revived. While a bank
              // operation links a matching transfer, only Executed is allowed and the transition
              // is marked ok; otherwise the target must be ToSend or ForAcceptance and still needs
              // the edit right.
              if ((args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid ||
                  args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid ||
                  args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid))
              {
                if (BankTransferActionScope.IsActionActive(FBankOperations.LinkOperationWithMatchingTransferAction))
                {
                  //operacja może linkować przelewy w stanach 'NotAccepted'/'Canceled'/'Bank Rejected' tylko celem zmiany na 'Executed'
                  if (args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)
                  {
                    args.CancelEvent(string.Format("Przelew {0} ma status '{1}'. Ten status podczas zapisywania wyciągu można zmienić tylko na '{2}'",
                        args.OriginalBankTransfer,
                        GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId),
                        BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Name));
                    return res;
                  }
                  ok = true;
                }
                else if (args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid &&
                    args.ChangedBankTransfer.InternalStateId.GuidId != BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid)
                {
                  args.CancelEvent(string.Format("Przelew {0} ma status '{1}'. Ten status można zmienić tylko na '{2}' lub '{3}'",
                      args.OriginalBankTransfer,
                      GetBankTransferStateNameFromGuid(args.OriginalBankTransfer.InternalStateId.GuidId),
                      BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Name,
                      BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Name));
                  return res;
                }

              }
            }
            // Whitelisted transitions that skip the edit right, each tied to its action scope:
            // accepting (ForAcceptance to ToSend), cancelling (Sent to Canceled), bank rejection
            // (Sent to BankRejected) and rejecting (ForAcceptance to NotAccepted). Example:
            // AcceptBankTransfers opens the accept scope, so a user with the accept right but
            // without the edit right can still save the new status.
            if (!ok && BankTransferActionScope.IsActionActive(AcceptTransfersAction) &&
                args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid)
            {
              ok = true;
            }
            if (!ok && BankTransferActionScope.IsActionActive(CancelTransfersAction) &&
                args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid)
            {
              ok = true;
            }
            if (!ok && BankTransferActionScope.IsActionActive(BankRejectTransfersAction) &&
                args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid)
            {
              ok = true;
            }
            // Sent to Executed is allowed in any context, with no scope required.
            if (!ok && args.OriginalBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)
            {
              ok = true;
            }
            // Sending moves ToSend to Sent while this thread holds a SendingTransferLockScope.
            if (!ok && SendingTransferLockScope.Active &&
                args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)
            {
              ok = true;
            }
            if (!ok && BankTransferActionScope.IsActionActive(RejectTransfersAction) &&
                args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid &&
                args.ChangedBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid)
            {
              ok = true;
            }
            // Reverting Executed to Sent is free only while a statement or its operations are
            // being removed.
            if (!ok)
            {
              if (BankTransferActionScope.IsActionActive(FBankStatement.RemoveStatementAction) || BankTransferActionScope.IsActionActive(FBankOperations.RemoveOperationsAction))
              {
                if (args.OriginalBankTransfer.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid &&
                    args.ChangedBankTransfer.InternalStateId.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)
                {
                  ok = true;
                }
              }
            }
            // Every other change, including edits that keep the status, requires
            // EditTransferRight; a refusal passes that right's id to CancelChange.
            if (!ok)
            {
              bool editPermissionGranted = false;
              SCTUtility.Verify(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.EditTransferRightGuid, out editPermissionGranted));
              if (!editPermissionGranted)
              {
                args.CancelChange(new CIdentifier(FBankTransferPermissions.Operations.EditTransferRightGuid), "Brak prawa do edycji przelewów");
                return res;
              }
            }
            break;

          // Deleting needs the stored transfer. Sent and Executed ones are blocked unless the
          // Ksiegowosc line and the anonymisation right both apply; after that the remove right is
          // required in every case.
          case DataChangeType.Delete:
            if (args.OriginalBankTransfer == null)
            {
              args.CancelChange(string.Format("Błąd walidacji {0} przelewu", args.ChangeType == DataChangeType.Change ? "modyfikacji" : "usuwania"));
              return res;
            }
            if (DocumentStatusesThatCannotBeDeleted.Contains(args.OriginalBankTransfer.InternalStateId.GuidId))
            {
              var allowRemove = false;
              if (FConfig.ConfigurationProductLine == EConfigurationProductLine.Ksiegowosc)
              {
                allowRemove = SecurityManager.GetCurrentUserOperationRight(FPersons.OperationsGuids.Anonymization.ToString());
              }
              if (!allowRemove)
              {
                args.CancelChange(CantRemoveTransferWithStatusMessage(args.OriginalBankTransfer));              
                return res;
              }
            }

            bool permissionGranted2 = false;
            SCTUtility.Verify(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.RemoveTransferRightGuid, out permissionGranted2));
            if (!permissionGranted2)
            {
              args.CancelChange(new CIdentifier(FBankTransferPermissions.Operations.RemoveTransferRightGuid), "Brak prawa do usuwania przelewów");
              return res;
            }
            break;
        }
        return res;
      }
      catch (Exception ex)
      {
        // An unexpected exception both refuses the change with its message and is recorded, so
        // args and the result agree.
        args.CancelChange(ex.Message);
        res.Add(ex);
        return res;
      }
      finally
      {
        // Runs after every return above, and because res is the object already being returned, the
        // exception added here reaches the caller. Example: with addException true, a missing edit
        // right returns res holding a BankTransferException with "Brak prawa do edycji przelewów".
        if (addException)
        {
          if (args.Cancel)
          {
            res.Add(new BankTransferException(args.CancelReason));
          }
        }
      }
    }

    /// <summary>
    /// Checks the company account named by the principal's account number and, when every check
    /// passes, sets doc.BankAccountElementId to its element. Each failed check throws and is
    /// recorded in res: an unknown account as a BankTransferWarning; an inactive or non-electronic
    /// account, a currency mismatch or missing access as a BankTransferException. A failed check
    /// leaves the document's previous element id in place.
    /// </summary>
    public static IResult ValidateBankAccount(BankTransferDocument doc)
    {
      var res = new CResult("FBankTransfer.ValidateBankAccount");

      try
      { 
        IBankAccount bankAccount;
        res.CheckAndVerify(FBankAccounts.GetBankAccountByAccountNo(doc.Principal.Account, out bankAccount));
        if (bankAccount == null || bankAccount.Element == null || CIdentifier.IsNullOrEmpty(bankAccount.Element.Id) || bankAccount.Element.Id.GuidId == Guid.Empty)
        {
          throw new BankTransferWarning("Numer rachunku firmowego '{0}' występujący na przelewie '{1}' nie został dodany do danych firmy", doc.Principal.Account, doc);
        }
        if (!bankAccount.Active)
        {
          throw new BankTransferException("Rachunek firmowy '{0}' występujący na przelewie '{1}' jest nieaktywny", bankAccount.AccountName, doc);
        }
        if (!bankAccount.Electronic)
        {
          throw new BankTransferException("Rachunek firmowy '{0}' występujący na przelewie '{1}' nie jest oznaczony jako elektroniczny", bankAccount.AccountName, doc);
        }
        // Empty currencies count as PLN on both sides: an account with no currency and a document
        // in PLN match, while an account in EUR and a document without currency do not.
        string bankAccountCurrency = string.IsNullOrEmpty(bankAccount.Currency) ? FBankingInfos.PlnShorcut : bankAccount.Currency;
        string docCurrency = string.IsNullOrEmpty(doc.Currency) ? FBankingInfos.PlnShorcut : doc.Currency;
        if (bankAccountCurrency != docCurrency)
        {
          throw new BankTransferException("Rachunek firmowy '{0}' występujący na przelewie '{1}' nie obsługuje waluty {2}", doc.Principal.Account, doc, doc.Currency);
        }
        bool permissionGranted;
        res.CheckAndVerify(FBankAccounts.VerifyAccessToBankAcount(bankAccount, out permissionGranted));
        if (!permissionGranted)
        {
          throw new BankTransferException("Brak praw dostępu do rachunku firmowego '{0}' występującego na przelewie '{1}'", bankAccount.AccountName, doc);
        }
        doc.BankAccountElementId = new CIdentifier(bankAccount.Element.Id);        
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }
                  
      return res;
    }


    /// <summary>
    /// Normalises one party of a transfer in place and records problems keyed by the subjectType
    /// name plus a field suffix, e.g. "RecipientName". The name is required and capped at 200
    /// characters, street and place at 70, and the account must be non-empty after trimming and
    /// UndecorateAccountNo. The postcode is checked, as a warning only, when countryCode is "PL".
    /// </summary>
    private static IResult ValidateBankTransferSubject(BankTransferDocument.Subject subject, BankTransferDocument.SubjectType subjectType, string subjectName, string countryCode)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja podmiotu przelewu bankowego",
          new CParamValidator("subject", subject));

      try
      {
        if (subject.Name != null)
        {
          // Only CRLF pairs are removed; a lone line feed or carriage return stays in the name.
          Regex nlReg = new Regex("\r\n"); // New Line
          subject.Name = nlReg.Replace(subject.Name, "");
          subject.Name = subject.Name.Trim();
        }
        if (string.IsNullOrEmpty(subject.Name))
          result.Add(new ObjectValidationException(SCTUtility.FormatString("Nazwa {0} nie może być pusta", subjectName), subjectType.ToString() + "Name"));
        else if (subject.Name.Length > 200)
          result.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "nazwy", subjectName, 200), subjectType.ToString() + "Name"));
        
        if (subject.Street != null)
        {
          subject.Street = subject.Street.Trim();
        }
        if (!string.IsNullOrEmpty(subject.Street) && subject.Street.Length > 70)
          result.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "ulicy", subjectName, 70), subjectType.ToString() + "Street"));
        if (subject.Place != null)
        {
          subject.Place = subject.Place.Trim();
        }
        if (!string.IsNullOrEmpty(subject.Place) && subject.Place.Length > 70)
          result.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "miejscowości", subjectName, 70), subjectType.ToString() + "Place"));
        if (subject.PostCode != null)
        {
          subject.PostCode = subject.PostCode.Trim();
        }
        if (!string.IsNullOrEmpty(subject.PostCode) && !string.IsNullOrEmpty(countryCode) && countryCode.Equals("PL"))
        {
          // Accepts an empty code, five digits, or two digits, a hyphen and three digits: "12-345"
          // and "12345" pass, while "1234" or "12 345" give a warning.
          Regex postCodePattern = new Regex(@"(^$)|(^\d{5}$)|(^\d{2}-\d{3}$)");
          if (!postCodePattern.Match(subject.PostCode).Success)
            result.Add(new ObjectValidationWarning(SCTUtility.FormatString("Kod pocztowy {0} jest niepoprawny", subjectName), subjectType.ToString() + "PostCode"));
        }		    
        if (subject.Account != null)
        {
          subject.Account = subject.Account.Trim();
        }        
        // The cleaned number is what the document keeps, and the emptiness check applies to it.
        subject.Account = FBankingInfos.UndecorateAccountNo(subject.Account);
        if (string.IsNullOrEmpty(subject.Account))
          result.Add(new ObjectValidationException(SCTUtility.FormatString("Rachunek bankowy {0} nie może być pusty", subjectName), subjectType.ToString() + "Account")); 
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }
    
    /// <summary>
    /// Public entry point that always applies the rule that ToSend and ForAcceptance transfers may
    /// not carry a past realization date.
    /// </summary>
    public static IResult ValidateBankTransfer(BankTransferDocument doc)
    {
      return ValidateBankTransfer(doc, false);
    }

    /// <summary>
    /// Validates any transfer type: reference number, both subjects, the company account, the
    /// recipient account, the amount and the realization date, then the type-specific rules. Fields
    /// are normalised in place, which is why DocumentsChanging copies this object back into the
    /// document afterwards. Most problems become ObjectValidationException or
    /// ObjectValidationWarning entries keyed by property name.
    /// </summary>
    internal static IResult ValidateBankTransfer(BankTransferDocument doc, bool skipRealizationDate)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja przelewu bankowego",
          new CParamValidator("doc", doc));

      try
      {
        // An active SkipRealizationValidationDateScope can only turn skipping on; it never turns
        // it off.
        if (SkipRealizationValidationDateScope.SkipRealizationValidationDate)
        {
          skipRealizationDate = SkipRealizationValidationDateScope.SkipRealizationValidationDate;
        }
        if (doc.ReferenceNumber != null)
        {
          doc.ReferenceNumber = doc.ReferenceNumber.Trim();
        }        
        // Up to 35 ASCII letters or digits; anything else, such as a slash or a space, yields a
        // warning rather than an error.
        if(!string.IsNullOrEmpty(doc.ReferenceNumber) && !new Regex("^([0-9a-zA-Z]){0,35}$").Match(doc.ReferenceNumber).Success)
          result.Add(new ObjectValidationWarning(MessageResource.BadReferenceNumber, "ReferenceNumber"));

        result.Check(ValidateBankTransferSubject(doc.Principal, BankTransferDocument.SubjectType.Principal, "nadawcy", "PL"));
        // For currency transfers the recipient's postcode check uses the country derived from the
        // SWIFT/BIC, so a foreign recipient is not held to the Polish pattern; every other type
        // assumes "PL".
        if (doc is BankTransferCurrencyDocument)
        {
          result.Check(ValidateBankTransferSubject(doc.Recipient, BankTransferDocument.SubjectType.Recipient, "odbiorcy", FBankingInfos.GetCountryCodeFromSwiftBicCode(doc.Recipient.SwiftBicCode)));
        }
        else
        {
          result.Check(ValidateBankTransferSubject(doc.Recipient, BankTransferDocument.SubjectType.Recipient, "odbiorcy", "PL"));
        }

        // A failed account check becomes a field error on PrincipalAccount with the first error's
        // message; user infos in its result become a warning on the same field.
        IResult subres = ValidateBankAccount(doc);
        if (subres.Error)
        {
          result.Add(new ObjectValidationException(subres.GetErrors()[0].Message, "PrincipalAccount"));
        }
        if (subres.UsersInfos.Length > 0)
        {
          result.Add(new ObjectValidationWarning(subres.GetWarnings()[0].Message, "PrincipalAccount"));
        }
        // A currency transfer to a non-PL IBAN gets only the generic account check; every other
        // case must be a valid NRB. Either failure is only a warning, so an unusual recipient
        // number does not by itself stop the save.
        if (doc is BankTransferCurrencyDocument &&
            FBankingInfos.HasIBANCountryCode(doc.Recipient.Account) &&
            !doc.Recipient.Account.StartsWith("PL"))
        {
          //recipient account has non PL IBAN, skip bank account validation
          subres = FBankingInfos.ValidateAccountBase(doc.Recipient.Account);
          if (subres.Error)
          {
            result.Add(new ObjectValidationWarning(subres.GetErrors()[0].Message, "RecipientAccount"));
          }
          else
          {
            //IBAN could be undecorated for walutowy przelew
            doc.Recipient.Account = FBankingInfos.UndecorateAccountNo(doc.Recipient.Account);
          }
        }
        else
        {
          subres = FBankingInfos.ValidateAccountIsNRB(doc.Recipient.Account);
          if (subres.Error)
          {
            result.Add(new ObjectValidationWarning(subres.GetErrors()[0].Message, "RecipientAccount"));
          }
        }
        

        // The upper bound 9999999999999.99 has 13 integer and 2 decimal digits, 15 in all, as the
        // message says; zero and negative amounts are errors.
        if (doc.Amount <= 0)
        {
          result.Add(new ObjectValidationException("Kwota przelewu musi być większa od 0", "Amount"));
        }
        if (doc.Amount > 9999999999999.99M)
        {
          result.Add(new ObjectValidationException("Kwota przelewu przekracza dopuszczalną długość 15 znaków", "Amount"));
        }
        if (!skipRealizationDate)
        {
          // Only transfers still waiting, ToSend or ForAcceptance, must not be dated before today;
          // Sent or Executed ones may keep old dates.
          if (doc.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid ||
            doc.InternalStateId.GuidId == BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid)
          {
            if (doc.RealizationDate < DateTime.Today)
            {
              result.Add(new ObjectValidationException(SCTUtility.FormatString("Data realizacji przelewu o stanie '{0}' nie może być w przeszłości",
                GetBankTransferStateNameFromGuid(doc.InternalStateId.GuidId)),
                "RealizationDate"));
            }
          }
        }
                
        // At most one type-specific validator runs, chosen by runtime type; a type matching none
        // gets only the common checks above.
        if (doc is BankTransferPlainDocument)
          result.Check(ValidateBankTransferPlain(doc as BankTransferPlainDocument));
        else if (doc is BankTransferUsDocument)
          result.Check(ValidateBankTransferUs(doc as BankTransferUsDocument));
        else if (doc is BankTransferZusDocument)
          result.Check(ValidateBankTransferZus(doc as BankTransferZusDocument));
        else if (doc is BankTransferCurrencyDocument)
          result.Check(ValidateBankTransferCurrencyDocument(doc as BankTransferCurrencyDocument));        
        else if(doc is BankTransferSepaDocument)
          result.Check(ValidateBankTransferSepaDocument(doc as BankTransferSepaDocument));
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// SEPA transfers: title without CRLF pairs and at most 140 characters, and a currency equal to
    /// the EUR shortcut after upper-casing, so "eur" passes.
    /// </summary>
    private static IResult ValidateBankTransferSepaDocument(BankTransferSepaDocument doc)
    {
      CResult res = new CResult("ValidateBankTransferSepaDocument");

      try
      {        
        if (doc.Title != null)
        {
          Regex nlReg = new Regex("\r\n"); // New Line
          doc.Title = nlReg.Replace(doc.Title, "");
          doc.Title = doc.Title.Trim();
          if (doc.Title.Length > 140)
          {
            res.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "tytułu", "przelewu", 140), "Title"));
          }
        }
        if (string.IsNullOrEmpty(doc.Currency))
        {
          res.Add(new ObjectValidationException("Nie zdefiniowano waluty przelewu.", "Currency"));
        }
        else if (doc.Currency.ToUpper() != FBankingInfos.EurShorcut)
        {
          res.Add(new ObjectValidationException("Przelew SEPA musi być walucie EUR.", "Currency"));
        }
      }
      catch (Exception ex)
      {        
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Currency transfers need a non-PLN currency, SWIFT/BIC codes for both banks and a chosen
    /// charges option. When the recipient has an account, its SWIFT/BIC must yield a country code;
    /// if the account carries an IBAN country code that differs from it, e.g. a SWIFT country of DE
    /// with an account starting FR, only a warning is added.
    /// </summary>
    private static IResult ValidateBankTransferCurrencyDocument(BankTransferCurrencyDocument doc)
    {
      CResult res = new CResult("ValidateBankTransferCurrencyDocument");

      try
      {                
        if (doc.Title != null)
        {
          Regex nlReg = new Regex("\r\n"); // New Line
          doc.Title = nlReg.Replace(doc.Title, "");
          doc.Title = doc.Title.Trim();
          if (doc.Title.Length > 140)
          {
            res.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "tytułu", "przelewu", 140), "Title"));
          }
        }
        if (string.IsNullOrEmpty(doc.Currency))
        {
          res.Add(new ObjectValidationException("Nie zdefiniowano waluty przelewu.", "Currency"));
        }
        else if (doc.Currency.ToUpper() == FBankingInfos.PlnShorcut)
        {          
          res.Add(new ObjectValidationException("Przelew walutowy musi być walucie innej niż PLN.", "Currency"));
        }
        if (string.IsNullOrEmpty(doc.Principal.SwiftBicCode))
        {
          res.Add(new ObjectValidationException("Kod Swift/BIC banku wystawcy nie może być pusty. Należy go uzupełnić w kartotece rachunków bankowych.", "Principal.SwiftBicCode"));
        }
        if (string.IsNullOrEmpty(doc.Recipient.SwiftBicCode))
        {
          res.Add(new ObjectValidationException(string.Format("Kod Swift/BIC banku odbiorcy '{0}' nie może być pusty.", doc.Recipient.Name), "Recipient.SwiftBicCode"));
        }
        else if(!string.IsNullOrEmpty(doc.Recipient.Account))
        {
          //check swiftBic code validity
          string swiftBicCountryCode = FBankingInfos.GetCountryCodeFromSwiftBicCode(doc.Recipient.SwiftBicCode);
          if (string.IsNullOrEmpty(swiftBicCountryCode))
          {
            res.Add(new ObjectValidationException(string.Format("Kod Swift/BIC '{0}' banku odbiorcy '{1}' jest w nieprawidłowym formacie.", doc.Recipient.SwiftBicCode, doc.Recipient.Name), "Recipient.SwiftBicCode"));
          }
          else
          {
            //check if swiftBic country is the same as recipient account country
            if (swiftBicCountryCode != null && FBankingInfos.HasIBANCountryCode(doc.Recipient.Account))
            {
              if (!doc.Recipient.Account.StartsWith(swiftBicCountryCode, StringComparison.OrdinalIgnoreCase))
              {
                res.Add(new ObjectValidationWarning("Kod kraju w numerze rachunku odbiorcy jest różny od kodu kraju w SWIFT/BIC odbiorcy.", "Recipient.SwiftBicCode"));
              }
            }
          }
        }
        
        if (doc.Charges == TransferCharge.None)
        {
          res.Add(new ObjectValidationException("Rozliczenie opłat nie może być puste.", "Charges"));
        }        
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Plain transfers: initialises the module, then checks the title, the account currency and the
    /// VAT fields. The VAT block requires a positive amount within 15 digits that does not exceed
    /// the transfer amount, and warns when it is above 23% of the net amount.
    /// </summary>
    private static IResult ValidateBankTransferPlain(BankTransferPlainDocument doc)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja przelewu bankowego zwykłego",
          new CParamValidator("doc", doc));
      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {        
        if (doc.Title != null)
        {
          Regex nlReg = new Regex("\r\n"); // New Line
          doc.Title = nlReg.Replace(doc.Title, "");
          doc.Title = doc.Title.Trim();
          if (doc.Title.Length > 140)
          {
            result.Add(new ObjectValidationException(SCTUtility.FormatString(MessageResource.StringLengthCantExceed3, "tytułu", "przelewu", 140), "Title"));
          }
        }
        IBankAccount bankAccount;
        SCTUtility.Verify(FBankAccounts.GetBankAccountByAccountNo(doc.Principal.Account, out bankAccount));

        // The principal account's currency must be one the plain transfer type supports.
        if (!FBankAccounts.IsAccountCurrencySupportedByDocumentType(bankAccount, doc.GetType()))
        {
          result.Add(new ObjectValidationException(string.Format("Waluta rachunku ({0}) nie jest wspierana przez przelewy krajowe.", bankAccount.Currency), "Currency"));
        }

        // A VAT transfer needs a NIP; an empty one is an error, while a malformed one is only a
        // warning below.
        if (doc.VatTransfer &&
           string.IsNullOrEmpty(doc.VatTransferNIP))
        {
          result.Add(new ObjectValidationException("NIP nie może być pusty", "VatTransferNIP"));
        }
        // With VatTransfer set, the identifier must pass the NIP check. Without VAT the field also
        // accepts a REGON: NIP is tried first, then REGON; only when both fail are both results
        // merged with a warning, and when REGON passes only its result is kept, dropping the
        // failed NIP outcome.
        if (!string.IsNullOrWhiteSpace(doc.VatTransferNIP))
        {
          if (doc.VatTransfer)
          {
            bool success = false;
            result.Check(FPersons.CheckNIP(doc.VatTransferNIP, out success));
            if (!success)
            {
              result.Add(new ObjectValidationWarning("Niepoprawny numer NIP", "VatTransferNIP"));
            }
          }
          else
          {
            bool nipSuccess = false;
            IResult nipResult = FPersons.CheckNIP(doc.VatTransferNIP, out nipSuccess);
            if (!nipSuccess)
            {
              bool regonSuccess = false;
              bool regonExists = false;
              IResult regonResult = FPersons.CheckREGON(doc.VatTransferNIP, out regonExists, out regonSuccess);
              if (!regonSuccess)
              {
                result.Check(nipResult);
                result.Check(regonResult);
                result.Add(new ObjectValidationWarning("Niepoprawny numer NIP/REGON", "VatTransferNIP"));
              }
              else
              {
                result.Check(regonResult);
              }
            }
            else
            {
              result.Check(nipResult);
            }
          }
        }
        if (doc.VatTransfer)
        {
          if (string.IsNullOrEmpty(doc.VatTransferInvoiceNumber))
          {
            result.Add(new ObjectValidationException("Nr faktury nie może być pusty", "VatTransferInvoiceNumber"));
          }
          if (doc.VatTransferAmount == 0)
          {
            result.Add(new ObjectValidationException("Kwota VAT nie może być zerowa", "VatTransferAmount"));
          }
          if (doc.VatTransferAmount < 0)
          {
            result.Add(new ObjectValidationException("Kwota VAT nie może być mniejsza od 0", "VatTransferAmount"));
          }
          // An oversized VAT amount returns at once, skipping the comparisons with Amount.
          if (doc.VatTransferAmount > 9999999999999.99M)
          {
            result.Add(new ObjectValidationException("Kwota VAT przekracza dopuszczalną długość 15 znaków", "VatTransferAmount"));
            return result;
          }
          // A negative amount was already reported by ValidateBankTransfer, and the comparisons
          // below are skipped for it.
          if (doc.Amount < 0)
          {
            return result;
          }
          // Net amount is Amount minus VAT. Example: Amount 123 and VAT 23 give net 100 and a 23%
          // limit of 23.00, so no warning; VAT 24 gives net 99 and a limit of 22.77, so a warning;
          // VAT 130 exceeds the amount and errors on both fields.
          if (doc.VatTransferAmount > doc.Amount)
          {            
            result.Add(new ObjectValidationException("Kwota VAT jest większa niż kwota przelewu", "VatTransferAmount"));
            result.Add(new ObjectValidationException("Kwota VAT jest większa niż kwota przelewu", "Amount"));
          }
          else if (doc.VatTransferAmount > Math.Round(23M * (doc.Amount - doc.VatTransferAmount) / 100M, 2))
          {
            result.Add(new ObjectValidationWarning("Kwota VAT przekracza 23% kwoty przelewu", "VatTransferAmount"));
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// BankTransferUsDocument transfers: each field must match a fixed pattern, otherwise an error
    /// is recorded on that field. PrincipalIdentifier is 1 to 14 letters, digits, hyphens or
    /// spaces; its type is one of P, R, N, 1, 2 or 3; the period type's name is one letter of D, J,
    /// K, M, P, R or the word Zero.
    /// </summary>
    private static IResult ValidateBankTransferUs(BankTransferUsDocument doc)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja zwykłego przelewu do urzędu skarbowego",
          new CParamValidator("doc", doc));
      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {
        if (string.IsNullOrEmpty(doc.PrincipalIdentifier) || !new Regex("(^[0-9A-Za-z- ]{1,14}$)").Match(doc.PrincipalIdentifier).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPrincipalIdentifier, "PrincipalIdentifier"));        
        if (string.IsNullOrEmpty(doc.PrincipalIdentifierType) || !new Regex("(^[PRN123]{1}$)").Match(doc.PrincipalIdentifierType).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPrincipalIdentifierType, "PrincipalIdentifierType"));
        if (string.IsNullOrEmpty(doc.PeriodType.PeriodType.ToString()) || !new Regex("(^[DJKMPR]{1}$)|(^Zero$)").Match(doc.PeriodType.PeriodType.ToString()).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPeriodType, "PeriodType"));
        // Period values are two digits followed by R, P01 or P02, K01 to K04, M01 to M12, J or D
        // with four digits, or the single value "0"; "24M03" passes and "24M13" fails.
        if (string.IsNullOrEmpty(doc.PeriodType.PeriodValue) || !new Regex("(^[0-9]{2}R$)|(^[0-9]{2}P0[12]$)|(^[0-9]{2}J[0-9]{4}$)|(^[0-9]{2}K0[1234]$)|(^[0-9]{2}M(0[1-9]|1[0-2])$)|(^[0-9]{2}D[0-9]{4}$)|(^0$)").Match(doc.PeriodType.PeriodValue).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPeriodFormatUS, "PeriodValue"));
        // Form symbol is 2 to 7 letters, digits, hyphens or dots. Obligation identification may be
        // empty but not null or longer than 40 characters.
        if (string.IsNullOrEmpty(doc.FormSymbol) || !new Regex("(^[0-9a-zA-Z-.]{2,7}$)").Match(doc.FormSymbol).Success)
          result.Add(new ObjectValidationException(MessageResource.BadFormSymbol, "FormSymbol"));
        if (doc.ObligationIdentification == null || doc.ObligationIdentification.Length > 40)
          result.Add(new ObjectValidationException(MessageResource.BadObligationIdentification, "ObligationIdentification"));
        IBankAccount bankAccount;
        SCTUtility.Verify(FBankAccounts.GetBankAccountByAccountNo(doc.Principal.Account, out bankAccount));
        if (!FBankAccounts.IsAccountCurrencySupportedByDocumentType(bankAccount, doc.GetType()))
        {
          result.Add(new ObjectValidationException(string.Format("Waluta rachunku ({0}) nie jest wspierana przez przelewy do urzędu skarbowego.", bankAccount.Currency), "Currency"));
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// BankTransferZusDocument transfers: payer NIP of exactly 10 digits, identifier type empty or
    /// one of R, P, 1, 2, payer identifier up to 14 letters or digits, declaration number of two
    /// digits, decision number up to 15 characters from the allowed set, payment type one letter of
    /// A, B, D, E, M, S, T, U. Null optional fields are errors, while empty ones pass.
    /// </summary>
    private static IResult ValidateBankTransferZus(BankTransferZusDocument doc)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja zwykłego przelewu do zus",
          new CParamValidator("doc", doc));
      if (!result)
        return result;

      if(!result.Check(Initialize()))
        return result;

      try
      {

        if (string.IsNullOrEmpty(doc.PayerNIPIdentifier) || !new Regex("(^[0-9]{10}$)").Match(doc.PayerNIPIdentifier).Success)
          result.Add(new ObjectValidationException(MessageResource.BadNIPIdentifier, "PayerNIPIdentifier"));
        if (doc.PayerIdentifierType == null || !new Regex("(^[RP12]{0,1}$)").Match(doc.PayerIdentifierType).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPayerIdentifierType, "PayerIdentifierType"));
        if (doc.PayerIdentifier == null || !new Regex("(^[a-zA-Z0-9]{0,14}$)").Match(doc.PayerIdentifier).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPayerIdentifier, "PayerIdentifier"));        
        if (string.IsNullOrEmpty(doc.DeclarationNumber) || !new Regex("(^[0-9]{2}$)").Match(doc.DeclarationNumber).Success)
          result.Add(new ObjectValidationException(MessageResource.BadDeclarationNumber, "DeclarationNumber"));
        if (doc.DecisionNumber == null || !new Regex(@"(^[a-zA-Z0-9$%&*()\-+{}\'/\,\.]{0,15}$)").Match(doc.DecisionNumber).Success)
          result.Add(new ObjectValidationException(MessageResource.BadDecisionNumber, "DecisionNumber"));
        if (string.IsNullOrEmpty(doc.PaymentType.ToString()) || !new Regex("(^[ABDEMSTU]{1}$)").Match(doc.PaymentType.ToString()).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPaymentType, "PaymentType"));        
        // Period is empty or six digits read as YYYYMM. Its year must lie between five years
        // before the current year and one year after it, and its month may not exceed 12; a year
        // six back fails, one year ahead passes.
        if (doc.Period == null || !new Regex("(^[0-9]{6}$)|(^$)").Match(doc.Period).Success)
          result.Add(new ObjectValidationException(MessageResource.BadPeriodFormatZUS, "Period"));
        else if (doc.Period.Length > 0)
        {
          int yyyy, mm;
          int now_yyyy = SCTDateTime.Today.Year;
          int.TryParse(doc.Period.Substring(0, 4), out yyyy);
          int.TryParse(doc.Period.Substring(4, 2), out mm);
          if (yyyy + 5 < now_yyyy || yyyy - 1 > now_yyyy || mm > 12)
          { 
            result.Add(new ObjectValidationException(MessageResource.BadPeriodFormatZUS, "Period"));
          }
        }

        IBankAccount bankAccount;
        SCTUtility.Verify(FBankAccounts.GetBankAccountByAccountNo(doc.Principal.Account, out bankAccount));
        if (!FBankAccounts.IsAccountCurrencySupportedByDocumentType(bankAccount, doc.GetType()))
        {
          result.Add(new ObjectValidationException(string.Format("Waluta rachunku ({0}) nie jest wspierana przez przelewy do ZUS.", bankAccount.Currency), "Currency"));
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Single-number wrapper over GetBankTransfersByReferenceNumbers; returns the list stored under
    /// that exact key, or an empty list when nothing matched.
    /// </summary>
    public static IResult GetBankTransfersByReferenceNumber(Guid bankAccountElementGuid, string referenceNumber, DateTime maxIssueDate, out List<BankTransferDocument> docs)
    {
      docs = new List<BankTransferDocument>();

      var res = SCTParamsValidator.Validate("Odczyt przelewów o zadanym numerze referencyjnym",
          new CParamValidator("referenceNumber", referenceNumber, string.Empty));

      res.Check(Initialize());

      if (res.Error)
        return res;
      try
      {
        string[] refNums = new string[] { referenceNumber };
        Dictionary<string, List<BankTransferDocument>> dict = null;
        if (!res.Check(GetBankTransfersByReferenceNumbers(bankAccountElementGuid, refNums, maxIssueDate, out dict)).Success)
          return res;
        if (dict != null)
        { 
          if (dict.ContainsKey(referenceNumber))
            docs = dict[referenceNumber];
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }
      return res;
    }

    /// <summary>
    /// Loads bank transfers whose reference number is among the given ones, optionally limited to
    /// one company account element and to issue dates strictly before maxIssueDate, grouped by
    /// reference number. Null or empty numbers are dropped; when none remain it returns success
    /// with an empty dictionary and runs no query. Guid.Empty and SCTDateTime.MaxValue switch the
    /// optional filters off. Transfers read back without a number are skipped, and transfers
    /// sharing a number share one list.
    /// </summary>
    public static IResult GetBankTransfersByReferenceNumbers(Guid bankAccountElementGuid, IEnumerable<string> referenceNumbers, DateTime maxIssueDate, out Dictionary<string, List<BankTransferDocument>> documentsDict)
    {
      documentsDict = new Dictionary<string, List<BankTransferDocument>>();

      var res = SCTParamsValidator.Validate("Odczyt wielu przelewów o zadanych numerach referencyjnych",
          new CParamValidator("referenceNumbers", referenceNumbers));

      if (!res)
        return res;

      if (!res.Check(Initialize()))
        return res;
      try
      {
        List<IJoinCriteria> joinCriteria = new List<IJoinCriteria>();
        List<ICondition> conditions = new List<ICondition>();

        var refNums = new List<string>();
        foreach (var rn in referenceNumbers)
        {
          if (string.IsNullOrEmpty(rn))
            continue;
          refNums.Add(rn);
        }

        if (refNums.Count == 0)
          return res;

        conditions.Add(new PrilaDex.Documents.DocumentFeatureCondition(new PrilaDex.Documents.DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.ReferenceNumber.Guid), SSOperationType.MultiValue, refNums));
        if (bankAccountElementGuid != Guid.Empty)
          conditions.Add(new PrilaDex.Documents.DocumentFeatureCondition(new PrilaDex.Documents.DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid), bankAccountElementGuid));
        if (maxIssueDate < SCTDateTime.MaxValue)
          conditions.Add(new PrilaDex.Documents.DocumentsCondition(PrilaDex.Documents.DocumentDataColumn.DateOfIssue, SSOperationType.Less, maxIssueDate));

        using (new PrilaDex.OnDemand.ReadOnDemandCache())
        {
          IDREnumerable<PrilaDex.Documents.DBDocument> docs;

          res.CheckAndVerify(PrilaDex.Documents.Services.FDocuments.GetDocuments(out docs, -1, joinCriteria, conditions, null));

          using (docs)
          {
            foreach (PrilaDex.Documents.DBDocument dbDoc in docs)
            {
              if (IsBankTransferDocument(dbDoc))
              {
                BankTransferDocument doc;
                res.CheckAndVerify(GetBankTransferDocumentObjectByType(dbDoc, out doc));
                if (!string.IsNullOrEmpty(doc.ReferenceNumber))
                {
                  if (!documentsDict.ContainsKey(doc.ReferenceNumber))
                  {
                    documentsDict.Add(doc.ReferenceNumber, new List<BankTransferDocument>(new BankTransferDocument[] { doc }));
                  }
                  else
                  {
                    documentsDict[doc.ReferenceNumber].Add(doc);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Loads transfers with the given ids whose status is among statuses; only those carrying a
    /// non-empty reference number end up in the list.
    /// </summary>
    public static IResult GetBankTransfersByIdsAndStatuses(IEnumerable<IIdentifier> elementIds, List<Guid> statuses, out List<BankTransferDocument> documents)
    { 
      documents = new List<BankTransferDocument>();

      var res = SCTParamsValidator.Validate("Odczyt wielu przelewów o zadanych identyfikatorach i zadanym statusie",
          new CParamValidator("elementIds", elementIds),
          new CParamValidator("statuses", statuses));

      if (!res)
        return res;

      if (!res.Check(Initialize()))
        return res;

      try
      {
        List<IJoinCriteria> joinCriteria = new List<IJoinCriteria>();
        List<ICondition> conditions = new List<ICondition>();

        PrilaDex.Documents.DataSetDocuments.DocumentsDataTable docs = new PrilaDex.Documents.DataSetDocuments.DocumentsDataTable();

        conditions.AddRange(PrilaDex.Documents.IdentifierUtilities.MakeIdentifiersConditions(elementIds, docs.IdColumn, docs.GuidColumn));

        conditions.Add(new PrilaDex.Documents.DocumentFeatureCondition(new PrilaDex.Documents.DocumentFeatureColumn(BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.InternalState.Guid), SSOperationType.MultiValue, statuses));

        using (new PrilaDex.OnDemand.ReadOnDemandCache())
        {
          IDREnumerable<PrilaDex.Documents.DBDocument> dbDocs;

          res.CheckAndVerify(PrilaDex.Documents.Services.FDocuments.GetDocuments(out dbDocs, -1, joinCriteria, conditions, null));

          using (dbDocs)
          {
            foreach (PrilaDex.Documents.DBDocument dbDoc in dbDocs)
            {
              if (IsBankTransferDocument(dbDoc))
              {
                BankTransferDocument doc;
                res.CheckAndVerify(GetBankTransferDocumentObjectByType(dbDoc, out doc));
                if (!string.IsNullOrEmpty(doc.ReferenceNumber))
                {
                  documents.Add(doc);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Loads the documents with the given ids and converts each to its typed transfer without a
    /// type check first; an unsupported type makes the converter return a failed result, which is
    /// passed to CheckAndVerify.
    /// </summary>
    public static IResult GetBankTransfers(IEnumerable<IIdentifier> transfersIds, out List<BankTransferDocument> transfers)
    {
      CResult res = new CResult("GetBankTransfers");
      transfers = new List<BankTransferDocument>();
      try
      {
        using (new PrilaDex.OnDemand.ReadOnDemandCache())
        {
          IDREnumerable<PrilaDex.Documents.DBDocument> docs;
          res.CheckAndVerify(PrilaDex.Documents.Services.FDocuments.GetDocuments(transfersIds, out docs));
          using (docs)
          {
            foreach (PrilaDex.Documents.DBDocument dbDoc in docs)
            {
              BankTransferDocument doc;
              res.CheckAndVerify(GetBankTransferDocumentObjectByType(dbDoc, out doc));
              transfers.Add(doc);
            }
          }
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }

    /// <summary>
    /// Loads one document and converts it; when the load fails, transfer stays null and the failed
    /// result is returned.
    /// </summary>
    public static IResult GetBankTransfer(IIdentifier transferId, out BankTransferDocument transfer)
    {
      CResult res = new CResult("GetBankTransfer");
      transfer = null;
      try
      {
        using (new PrilaDex.OnDemand.ReadOnDemandCache())
        {
          PrilaDex.Documents.IDocument document = null;
          if (!res.Check(PrilaDex.Documents.Services.FDocuments.GetDocument(transferId, out document)).Success)
          {
            return res;
          }
          res.Check(GetBankTransferDocumentObjectByType(document, out transfer));
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }
   
    /// <summary>
    /// True only when TypeId's Guid is the parent bank transfer type or one of its five concrete
    /// types; a null document or empty type id gives false.
    /// </summary>
    public static bool IsBankTransferDocument(PrilaDex.Documents.IDocument dbDoc)
    {
      if (dbDoc == null || CIdentifier.IsNullOrEmpty(dbDoc.TypeId))
        return false;
      if (dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.Guid &&
          dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid &&
          dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid &&
          dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid &&
          dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid &&
          dbDoc.TypeId.GuidId != BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid)
        return false;
      return true;
    }

    /// <summary>
    /// Result-returning wrapper: a null document fails validation with doc left null, and a
    /// converter exception is recorded rather than thrown.
    /// </summary>
    public static IResult GetBankTransferDocumentObjectByType(PrilaDex.Documents.IDocument iDoc,
      out BankTransferDocument doc)
    {
      CResult result = SCTParamsValidator.Validate("FBankTransfer.GetBankTransferDocumentObjectByType",
        new CParamValidator("iDoc", iDoc));
      doc = null;
      if (!result)
        return result;

      try
      {
        doc = GetBankTransferDocumentObjectByType(iDoc);
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Factory choosing the typed wrapper from the type Guid; any type without a case here throws
    /// BankTransferException.
    /// </summary>
    internal static BankTransferDocument GetBankTransferDocumentObjectByType(PrilaDex.Documents.IDocument iDoc)
    {      
      if (iDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferPlain.Guid)
      {
        return new BankTransferPlainDocument(iDoc);
      }
      else if (iDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferUS.Guid)
      {
        return new BankTransferUsDocument(iDoc);
      }
      else if (iDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferZUS.Guid)
      {
        return new BankTransferZusDocument(iDoc);
      }
      else if (iDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid)
      {
        return new BankTransferCurrencyDocument(iDoc);
      }
      else if (iDoc.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferSepa.Guid)
      {
        return new BankTransferSepaDocument(iDoc);
      } 
      else 
      {
        throw new BankTransferException("Nieobsługiwany typ dokumentu");
      }
    }

    /// <summary>
    /// Finds the recipient's country through the contractor in the Recipient role. No such
    /// contractor, an empty id, a failed lookup or a contractor without contact data leaves
    /// countryCode null and returns; otherwise BankHelper gets the contact's addresses, the main
    /// address (null when flagged null), the transfer's own recipient postcode and place, and two
    /// lookup functions, and its answer is returned.
    /// </summary>
    public static IResult GetRecipientCountryCode(BankTransferDocument transfer, out string countryCode)
    {
      CResult result = SCTParamsValidator.Validate("FBankTransfer.GetRecipientCountryCode",
        new CParamValidator("transfer", transfer));

      countryCode = null;
      if (!result)
        return result;

      try
      {        
        var recipient = transfer.Subjects.FirstOrDefault(s => s.Kind == PrilaDex.Documents.SubjectKind.Contractor && s.Role?.Id?.GuidId == PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid);
        if (recipient == null || recipient.Id == null || recipient.Id.GuidId == Guid.Empty)
        {
          return result;
        }
        IContractor contractor;
        if (!result.Check(FContractors.GetContractor(recipient.Id, out contractor)).Success || contractor?.Contact == null)
        {
          return result;
        }
        var contractorContact = contractor.Contact;

        countryCode = FBankHelper.GetRecipientCountryCode(
          contractorContact.PostOfficeAddresses?.Values, contractorContact.IsMainPostOfficeAddressNull ? null : contractorContact.MainPostOfficeAddress,
          transfer.Recipient.PostCode,
          transfer.Recipient.Place,
          (i) => FBankHelper.GetCountryElementShortcut(i),
          (s) => FBankHelper.ResolveCountryCodeFromDictionary(s));
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }
      
      return result;
    }

    #region Synchronous Event Handlers

    /// <summary>
    /// Runs after transfers are saved. Each one must carry BankAccountElementId, which
    /// ValidateBankAccount set during DocumentsChanging; that element is added to the document's
    /// security entries alongside the existing ones. A missing id throws and the failure is
    /// returned.
    /// </summary>
    private static IResult FDocuments_DocumentsChangedSynchronous(object sender, PrilaDex.Documents.ElementsChangedEventArgs<PrilaDex.Documents.IDocument> args)
    {
      CResult result = SCTParamsValidator.Validate("Walidacja dokumentu przelewu bankowego. Zapis elementów uprawnień",
        new CParamValidator("args", args));

      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {
        foreach (var doc in args.Elements)
        {
          if (IsBankTransferDocument(doc))
          {
            var changedBankTransfer = GetBankTransferDocumentObjectByType(doc);

            if (CIdentifier.IsNullOrEmpty(changedBankTransfer.BankAccountElementId))
            {
              throw new BankTransferException("Błąd walidacji dokumentu przelewu '{0}'. Pusty identyfikator elementu rachunku bankowego.", changedBankTransfer);
            }
            result.CheckAndVerify(PrilaDex.Documents.Services.FDocuments.ChangeDocumentsSecurity(new List<IIdentifier>() { changedBankTransfer.Id },
              new List<IIdentifier>() { changedBankTransfer.BankAccountElementId },
              PrilaDex.Documents.Services.SecurityChangeKind.AddToExisting));
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    #endregion

    /// <summary>
    /// Saves one transfer inside a TransScope; Complete is reached only when nothing before it
    /// throws. For plain transfers without VAT the VAT amount, invoice number and payment id are
    /// cleared first, and a missing WhiteList answer clears WhiteListDate, so stale values are not
    /// stored.
    /// </summary>
    public static IResult SaveBankTransfer(BankTransferDocument transferDoc)
    {
      CResult result = SCTParamsValidator.Validate("Zapis dokumentu przelewu bankowego",
        new CParamValidator("transferDoc", transferDoc));

      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {
        using (TransScope transaction = new TransScope())
        {
          if (transferDoc is BankTransferPlainDocument)
          {
            BankTransferPlainDocument tmp = transferDoc as BankTransferPlainDocument;
            if (!tmp.VatTransfer)
            {
              tmp.VatTransferAmount = 0M;
              tmp.VatTransferInvoiceNumber = "";
              tmp.VatTransferPaymentID = "";
            }
            if (!tmp.WhiteList.HasValue)
              tmp.WhiteListDate = null;
          }
          result.CheckAndVerify(PrilaDex.Documents.Services.FDocuments.SaveDocument(transferDoc));

          transaction.Complete();
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }
        
    /// <summary>
    /// Requires the remove right, then removes the documents inside a permission scope that adds
    /// the documents-delete permission under that right; the DocumentsDeleting handler applies
    /// CanChangeTransfer to removals raised by the documents service.
    /// </summary>
    public static IResult RemoveBankTransfers(IEnumerable<IIdentifier> elementIds)
    {
      CResult result = new CResult("Usuwanie przelewów bankowych o zadanych identyfikatorach");

      try
      {
        bool permissionGranted = false;
        result.CheckAndVerify(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.RemoveTransferRightGuid, out permissionGranted));
        if(!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do usuwania przelewów"));
          return result;
        }

        using (SecurityManager.CreatePermissionScope(new CIdentifier(FBankTransferPermissions.Operations.RemoveTransferRightGuid), new string[] { PrilaDex.DocumentsSystem.PermissionData.RDF_Permission_DocumentsDelete }))
        {  
          result.AddAndVerify(PrilaDex.Documents.Services.FDocuments.RemoveDocuments(elementIds));
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Marks Sent transfers as rejected by the bank, under the cancel right. Transfers in any other
    /// status are reported with BTWrondStateToBankRejectException and skipped. The
    /// BankRejectTransfersAction scope lets CanChangeTransfer accept Sent to BankRejected without
    /// the edit right. Each successful save is logged in history; the first failed save returns at
    /// once, leaving the transaction uncompleted.
    /// </summary>
    public static IResult MarkBankTransfersAsRejectedByBank(IEnumerable<IIdentifier> elementIds)
    {
      CResult result = SCTParamsValidator.Validate("Oznaczenie przelewów jako odrzuconych przez bank",
          new CParamValidator("elementIds", elementIds));

      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {
        bool permissionGranted = false;
        if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.CancelTransferRightGuid, out permissionGranted)).Success)
          return result;

        if (!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do anulowania przelewów"));
          return result;
        }

        using (TransScope transaction = new TransScope())
        {
          List<BankTransferDocument> transfers;
          result.CheckAndVerify(GetBankTransfers(elementIds, out transfers));

          using (new BankTransferActionScope(BankRejectTransfersAction))
          {
            foreach (BankTransferDocument bt in transfers)
            {
              if (!object.Equals(bt.InternalStateId, new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)))
              {
                result.Add(new BTWrondStateToBankRejectException(bt));
              }
              else
              {
                bt.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.BankRejected.Guid);

                IResult subres = SaveBankTransfer(bt);
                if (subres.Success)
                {
                  result.Check(PrilaDex.Documents.FDocumentsHistory.LogOnDocumentOperation(bt.Id, string.Format("Oznaczenie przelewu '{0}' jako odrzucony przez bank", bt), PrilaDex.DocumentsSystem.DocumentsHierarchy.OperationTypes.MarkTransferAsRejectedByBank.Id));
                }
                else
                {
                  return result.Check(subres);
                }
              }
            }
          }
          transaction.Complete();
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Reads the current export number without advancing it, defining it as 1 on first use; number
    /// stays -1 when reading fails, and a stored value below 1 is reported as an error.
    /// </summary>
    public static IResult GetExportNumber(out int number)
    {
      number = -1;
      CResult result = new CResult("FBankTransfer.GetExportNumber");
      try
      {
        bool exists;

        SCTUtility.Verify(FConfig.EntityExists(ExportNumberConfigKey, ConfigEntryScope.User, out exists));
        if (!exists)
        {
          SCTUtility.Verify(FConfig.DefineEntity(ExportNumberConfigKey, 1, ConfigEntryScope.User));
        }

        SCTUtility.Verify(FConfig.GetEntityValue<int>(ExportNumberConfigKey, ConfigEntryScope.User, out number));
        if (number < 1)
          throw new BankTransferException("Błąd pobierania numeru paczki przelewów");
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Returns the next export number and stores it. A session-owned write lock on a named resource
    /// serialises callers, and the database configuration is reloaded inside the lock so a value
    /// saved by another session is seen. Example: a stored 7 yields 8 and 8 is saved; the very
    /// first call yields 1. The lock is released in finally only if it was taken.
    /// </summary>
    public static IResult GetNextExportNumber(out int exportNumber)
    {
      CResult result = new CResult("FBankTransfer.GetNextExportNumber");
      exportNumber = 0;
      bool locked = false;
      try
      {
        result.CheckAndVerify(FDALResourceLocks.LockResource("BankTransfer.ExportNumber", DALFLockTypeEnum.Write, DALFLockOwnerEnum.Session));
        locked = true;
        result.CheckAndVerify(DALFInitialization.LoadDatabaseConfig());
        bool exists = false;
        result.CheckAndVerify(FConfig.EntityExists(ExportNumberConfigKey, ConfigEntryScope.User, out exists));
        if (!exists)
        {
          exportNumber = 1;
          result.CheckAndVerify(FConfig.DefineEntity(ExportNumberConfigKey, exportNumber, ConfigEntryScope.User));
        }
        else
        {
          result.CheckAndVerify(FConfig.GetEntityValue<int>(ExportNumberConfigKey, ConfigEntryScope.User, out exportNumber));
          if (exportNumber < 1)
            throw new BankTransferException("Błąd pobierania kolejnego numeru paczki przelewów");
          exportNumber++;
          result.CheckAndVerify(FConfig.SetEntityValue(ExportNumberConfigKey, exportNumber, ConfigEntryScope.User));
        }       
        result.CheckAndVerify(DALFInitialization.SaveDatabaseConfig());
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }
      finally
      {
        if(locked)
          result.Check(FDALResourceLocks.UnLockResource("BankTransfer.ExportNumber", DALFLockTypeEnum.Write, DALFLockOwnerEnum.Session));
      }

      return result;
    }

    /// <summary>
    /// Per-thread flag behind SendingTransferLockScope.Active, read by CanChangeTransfer; being
    /// ThreadStatic, a scope opened on one thread does not affect others.
    /// </summary>
    [ThreadStatic]
    private static bool active = false;

    /// <summary>
    /// Per-session state reached through SessionData: the initialisation guard used by Initialize
    /// and Deinitialize, and the Guids of transfers being sent, guarded by LockObj.
    /// </summary>
    private class CSessionData
    {
      public bool Initializing;
      public BoolLock Initialized = new BoolLock(false);
      public List<Guid> TransfersInSending = new List<Guid>();
    }

    /// <summary>
    /// Marks the current thread as sending one transfer and holds a resource lock named after that
    /// transfer, so it cannot be sent twice at once. The constructor throws when the lock is
    /// refused or reports a negative count; Dispose or the finalizer clears the flag and releases
    /// the lock once.
    /// </summary>
    public class SendingTransferLockScope : IDisposable
    {
      public static readonly object LockObj = new object();

      public static bool Active
      {
        get
        {
          return active;
        }
      }

      private bool disposed = false;
      private Guid transferGuid = Guid.Empty;
      public SendingTransferLockScope(BankTransferDocument tmpTransfer)
      {                
        transferGuid = tmpTransfer.Id.GuidId;
        int futureTotalLockCount = 0;
        // The lock name is the Guid in "N" format, 32 hex digits without hyphens, and the limit of
        // 1 allows a single holder.
        if (FDALResourceLocks.LockResourceWithLimit(transferGuid.ToString("N"), 1, out futureTotalLockCount).Success == false || futureTotalLockCount < 0)
        {
          throw new BankTransferException(string.Format("Przelew o identyfikatorze {0} jest już w trakcie wysyłania", transferGuid));
        }
        active = true;
      }

      ~SendingTransferLockScope()
      {
        Dispose(false);
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing)
      {
        if (!this.disposed)
        {
          try
          {
            // The flag is cleared before the unlock, and disposed is set in finally, so a second
            // Dispose does nothing even if the unlock throws.
            active = false;
            FDALResourceLocks.UnLockResourceWithLimit(transferGuid.ToString("N"));
          }
          finally
          {
            this.disposed = true;
          }
        }
      }
    }

    /// <summary>
    /// Remembers each distinct transfer Guid and on disposal removes them all from the session's
    /// in-sending list, so a using block releases the marks made in SendBankTransfers on every exit
    /// path.
    /// </summary>
    internal class SendingTransfersScope : IDisposable
    {
      private bool disposed = false;
      private List<Guid> transfersGuids = new List<Guid>(); 
      internal SendingTransfersScope(ICollection<BankTransferDocument> tmpTransfers)
      {
        foreach (var t in tmpTransfers)
        {
          if (!transfersGuids.Contains(t.Id.GuidId))
            transfersGuids.Add(t.Id.GuidId);
        }
      }

      ~SendingTransfersScope()
      {
        Dispose(false);
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing)
      {
        if (!this.disposed)
        {
          try
          {
            FBankTransfer.UnMarkTransferInSendings(transfersGuids);
          }
          finally
          {
            this.disposed = true;
          }
        }
      }
    }

    /// <summary>
    /// Adds the transfer to the session's in-sending list under LockObj and reports whether it was
    /// newly added; false means another send in this session already holds it.
    /// </summary>
    private static bool MarkTransferInSending(Guid tranferGuid)
    {
      lock (LockObj)
      {
        if (!SessionData.TransfersInSending.Contains(tranferGuid))
        {
          SessionData.TransfersInSending.Add(tranferGuid);
          return true;
        }
        return false;
      }
    }

    internal static void UnMarkTransferInSending(Guid tranferGuid)
    {
      UnMarkTransferInSendings(new List<Guid>(new Guid[] { tranferGuid }));
    }

    /// <summary>
    /// Removes each listed Guid under LockObj; Guids not in the list are ignored.
    /// </summary>
    internal static void UnMarkTransferInSendings(List<Guid> tranferGuids)
    {
      lock (LockObj)
      {
        foreach (var tg in tranferGuids)
        {
          if (SessionData.TransfersInSending.Contains(tg))
          {
            SessionData.TransfersInSending.Remove(tg);
          }
        }
        return;
      }
    }

    /// <summary>
    /// Convenience overload that defaults to sending in a background task; the caller does not see
    /// whether the flag was changed.
    /// </summary>
    public static IResult SendBankTransfers(IEnumerable<IIdentifier> elementIds)
    {
      bool b = true;
      return SendBankTransfers(elementIds, ref b);
    }

    /// <summary>
    /// Position of the first group in TransfersInFilesCompatibility containing the type Guid, or
    /// -1. Example: with groups {A, B} and {C}, type C gives 1 and an unlisted type gives -1. Types
    /// sharing a group end up in one list and are sent together.
    /// </summary>
    private static int InFilesCompatibilityIndex(Guid g)
    {
      int i = -1;
      foreach (var b in BankDocumentsHierarchy.Clasifications.TransfersInFilesCompatibility.Select(gr => gr.Contains(g)))
      {
        i++;
        if (b)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Sends the chosen transfers in three phases: pick ToSend transfers not already being sent and
    /// mark them, bucket them by principal account and compatibility group, then check each account
    /// and hand each bucket to its bank format. sendInBackgroundTask selects background
    /// registration or an immediate send, and is forced to true for the bank service format.
    /// Failure paths unmark their bucket; buckets registered as background tasks keep their marks
    /// here.
    /// </summary>
    public static IResult SendBankTransfers(IEnumerable<IIdentifier> elementIds, ref bool sendInBackgroundTask)
    {
      CResult result = new CResult("FBankTransfer.SendBankTransfers");

      try
      {
        int validTransfersCount = 0;
        Dictionary<string, List<BankTransferDocument>[]> bankAccountsAndTmpTransfers = new Dictionary<string, List<BankTransferDocument>[]>();

        bool permissionGranted = false;
        if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.SendTransferRightGuid, out permissionGranted)).Success)
          return result;

        if (!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do wysyłania przelewów"));
          return result;
        }
        using (new PrilaDex.OnDemand.ReadOnDemandCache())
        {
          List<BankTransferDocument> transfers;

          result.CheckAndVerify(GetBankTransfers(elementIds, out transfers));

          // Caller order of the ids, used to keep each bucket in the order the transfers were
          // selected.
          List<Guid> elementsIdGuids = elementIds.Select(e => e.GuidId).ToList();

          foreach (var g in transfers.GroupBy(t => t.TypeId.GuidId))
          {
            // Types outside every compatibility group are left out and do not count as valid.
            var gi = InFilesCompatibilityIndex(g.Key);
            if (gi >= 0)
            {
              foreach (var tmpTransfer in g.OrderBy(t => elementsIdGuids.IndexOf(t.Id.GuidId)).ToList())
              {
                // Only ToSend transfers take part, and MarkTransferInSending drops those already
                // being sent in this session; each one taken raises validTransfersCount.
                if (object.Equals(tmpTransfer.InternalStateId.GuidId, BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid))
                {
                  if (MarkTransferInSending(tmpTransfer.Id.GuidId))
                  {
                    // Buckets are keyed by the account number without its IBAN country code, so
                    // one account written with or without the prefix lands in one bucket. Each key
                    // holds one list per compatibility group, created on first use.
                    string plainAccountNo = FBankingInfos.RemoveIBANCountryCode(tmpTransfer.Principal.Account);

                    List<BankTransferDocument>[] tmpTransfers;
                    if (!bankAccountsAndTmpTransfers.TryGetValue(plainAccountNo, out tmpTransfers))
                    {
                      tmpTransfers = new List<BankTransferDocument>[BankDocumentsHierarchy.Clasifications.TransfersInFilesCompatibility.Length];
                      bankAccountsAndTmpTransfers.Add(plainAccountNo, tmpTransfers);
                    }
                    if(tmpTransfers[gi] == null)
                      tmpTransfers[gi] = new List<BankTransferDocument>();
                    tmpTransfers[gi].Add(tmpTransfer);
                    validTransfersCount++;
                  }
                }
              }
            }
          }
        }

        // Nothing to send, because none were ToSend or all were already marked, gives one error
        // and no bank calls.
        if (validTransfersCount == 0)
        {
          result.Add(new BankTransferException("Nie wybrano przelewów o statusie '{0}' lub wybrane przelewy są w trakcie wysyłania", BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Name));
          return result;
        }

        using (new IgnoreAssemblyVersionScope())
        {
          foreach (var kv in bankAccountsAndTmpTransfers)
          {
            IBankAccount bankAccount;
            result.Check(FBankAccounts.GetBankAccountByAccountNo(kv.Key, out bankAccount));

            //set unimportant time
            FBankFormatPlugin.RegisteredBankServiceFormatsGetDateTime = DateTime.MinValue;
            
            // The account checks are chained on result still being successful, so the first
            // failing check stops the later ones for this account, including reads through a null
            // bankAccount. Because result is shared by all accounts, an error recorded for one
            // account also sends every later bucket down the unmark-and-skip path.
            if (bankAccount == null)
            {
              result.Add(new BankTransferException("Nie można wysłać przelewu gdyż rachunek bankowy o numerze '{0}' nie został dodany do danych firmy", kv.Key));
            }
            if (result && bankAccount.BankSystem == null)
            {
              result.Add(new BankTransferException("Nie można wysłać przelewu gdyż brak przypisanego systemu bankowego do rachunku bankowego '{0}'", bankAccount.AccountName));
            }
            if (result && bankAccount.BankSystem.TransferOutFormat == null)
            {
              result.Add(new BankTransferException("Nie można wysłać przelewu gdyż brak określonego formatu przelewów w systemie bankowym '{0}'", bankAccount.BankSystem.Name));
            }
            if (result && !bankAccount.Active)
            {
              result.Add(new BankTransferException("Nie można wysłać przelewu z rachunku '{0}' gdyż jest nieaktywny", bankAccount.AccountName));
            }
            if (result && !bankAccount.Electronic)
            {
              result.Add(new BankTransferException("Nie można wysłać przelewu z rachunku '{0}' gdyż nie jest oznaczony jako elektroniczny", bankAccount.AccountName));
            }

            // Only non-empty group lists are processed; the company account is validated with the
            // first transfer, since every transfer in the bucket shares that account.
            foreach(var tmpTransfers in kv.Value.Where(list => list != null && list.Count > 0))
            {
              if(result)
              {
                result.Check(ValidateBankAccount(tmpTransfers[0]));
              }
              if (result.Success)
              {                
                // Every currency transfer in the bucket must carry the recipient SWIFT/BIC.
                if (tmpTransfers.Any(t => t.TypeId.GuidId == BankDocumentsHierarchy.Types.Bank.BankTransfer.BankTransferCurrency.Guid && string.IsNullOrEmpty(t.Recipient.SwiftBicCode)))
                {
                  result.Add(new BankTransferException(string.Format("Nie wszystkie przelewy walutowe wysyłane z rachunku {0} mają wprowadzony kod SWIFT/BIC odbiorcy", bankAccount.AccountNo)));
                }
              }
            
              // Leaving the using block through continue disposes SendingTransfersScope, which
              // unmarks this bucket's transfers.
              if (!result)
              {                
                using (new SendingTransfersScope(tmpTransfers))
                {
                  continue;
                }
              }

              SendTransfersParameters formatParameters;              
              // The format prepares the bucket and returns its parameters; a failed preparation
              // unmarks the bucket and moves on.
              result.Check(bankAccount.BankSystem.TransferOutFormat.PrepareToSendBankTransfersToBank(bankAccount, tmpTransfers, out formatParameters));
              if (!result)
              {
                UnMarkTransferInSendings(tmpTransfers.Select(t => t.Id.GuidId).ToList());
                continue;
              }

              // The bank service format always runs in the background and needs a valid
              // authentication token; without one the bucket is unmarked and reported. Setting
              // sendInBackgroundTask here is visible to the caller through ref.
              if (bankAccount.BankSystem.TransferOutFormat is Export_BankService)
              {                
                if (string.IsNullOrEmpty(Authentication.GetValidToken()))
                {
                  result.Add(new BankTransferException("Przelewy dla rachunku " + bankAccount.AccountNo + " nie zostaną wysłane. Brak Tokena."));
                  UnMarkTransferInSendings(tmpTransfers.Select(t => t.Id.GuidId).ToList());
                }
                else
                {
                  sendInBackgroundTask = true;
                  result.CheckAndVerify(SendBankTransferExecutor.RegisterTask(bankAccount, tmpTransfers, formatParameters));
                }
              }
              else if (sendInBackgroundTask)
              {
                // Background registration hands the bucket, still marked, to
                // SendBankTransferExecutor.
                result.CheckAndVerify(SendBankTransferExecutor.RegisterTask(bankAccount, tmpTransfers, formatParameters));
              }
              else
              {
                // Immediate send on this thread; the internal overload clears the bucket's marks
                // when it finishes.
                result.CheckAndVerify(SendBankTransfers(bankAccount, tmpTransfers, formatParameters));
              }              
            }
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Sends one bucket at once: checks that the account has a bank system and an outgoing format,
    /// then, inside SendingTransfersScope so the marks are cleared on every exit, re-validates the
    /// company account with the first transfer and asks the format to send. Problems are returned
    /// in the result rather than thrown.
    /// </summary>
    internal static CResult SendBankTransfers(IBankAccount bankAccount, IList<BankTransferDocument> transfers, SendTransfersParameters formatParameters)
    {
      CResult result = new CResult("Wysyłanie przelewów w tle");
      try
      {
        using (new IgnoreAssemblyVersionScope())
        {
          if (bankAccount.BankSystem == null)
          {
            throw new BankTransferException("Brak systemu bankowego przypisanego do rachunku bankowego '{0}'", bankAccount.AccountName);
          }
          if (bankAccount.BankSystem.TransferOutFormat == null)
          {
            throw new BankTransferException("Brak formatu do wysyłania przelewów do banku w systemie {0} ", bankAccount.BankSystem.Name);
          }

          using (new SendingTransfersScope(transfers))
          {
            result.CheckAndVerify(ValidateBankAccount(transfers[0]));

            result.Check(bankAccount.BankSystem.TransferOutFormat.SendBankTransfersToBank(bankAccount, transfers, formatParameters));
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }
      return result;
    }

    /// <summary>
    /// Moves ForAcceptance transfers to ToSend. It needs the accept right and the acceptance
    /// parameter switched on; transfers in other statuses are reported while the rest are still
    /// processed. The AcceptTransfersAction scope lets CanChangeTransfer accept the transition
    /// without the edit right.
    /// </summary>
    public static IResult AcceptBankTransfers(IEnumerable<IIdentifier> elementIds)
    {
      CResult result = SCTParamsValidator.Validate("Akceptowanie przelewów o zadanych identyfikatorach",
          new CParamValidator("elementIds", elementIds));

      if (!result.Success)        
        return result;

      if (!result.Check(Initialize()).Success)
        return result;

      try
      {
        bool permissionGranted = false;
        if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.AcceptTransferRightGuid, out permissionGranted)).Success)
          return result;

        if (!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do akceptacji przelewów"));
          return result;
        }

        bool acceptanceRequired;
        result.CheckAndVerify(FBankTransfer.IsTransferAcceptanceRequired(out acceptanceRequired));
        if (!acceptanceRequired)
        {
          result.Add(new BankTransferException("Akceptacja przelewów jest wyłączona"));
          return result;
        }

        List<BankTransferDocument> transfers;
        result.CheckAndVerify(GetBankTransfers(elementIds, out transfers));
        using (new BankTransferActionScope(AcceptTransfersAction))
        {
          foreach (BankTransferDocument transferDoc in transfers)
          {
            if (object.Equals(transferDoc.InternalStateId, new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid)))
            {
              transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid);
              result.CheckAndVerify(SaveBankTransfer(transferDoc));
            }
            else
            {
              result.Add(new BankTransferException(string.Format("Nie można zaakceptować przelewu '{0}', gdyż nie jest w stanie '{1}'", transferDoc, BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Name)));
            }
          }
        }        
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Fails at the first non-null transfer not in Sent; null entries are skipped and an empty list
    /// passes.
    /// </summary>
    public static IResult AreTransfersReadyToCancel(IList<BankTransferDocument> transfers)
    {
      CResult result = SCTParamsValidator.Validate("Sprawdzenie czy przelewy nadają się do anulowania",
          new CParamValidator("transfers", transfers));

      if (!result.Success)
        return result;

      if (!result.Check(Initialize()).Success)
        return result;

      try
      {
        foreach (BankTransferDocument transferDoc in transfers)
        {
          if (transferDoc != null && !object.Equals(transferDoc.InternalStateId, new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)))
          {
            result.Add(new BankTransferException(string.Format("Nie można anulować przelewu '{0}', gdyż nie jest w stanie '{1}'", transferDoc, PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Name)));
            return result;
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Sets every non-null transfer to Canceled under the cancel right, saving each; no status
    /// check is made here, since AreTransfersReadyToCancel does that separately. Inside
    /// CancelTransfersAction, CanChangeTransfer accepts Sent to Canceled without the edit right,
    /// while from ToSend, Canceled is an allowed target that still needs the edit right.
    /// </summary>
    public static IResult CancelBankTransfers(IList<BankTransferDocument> transfers)
    {
      CResult result = SCTParamsValidator.Validate("Anulowanie przelewów",
          new CParamValidator("transfers", transfers));

      if (!result.Success)
        return result;

      if (!result.Check(Initialize()).Success)
        return result;

      try
      {
        bool permissionGranted = false;
        if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.CancelTransferRightGuid, out permissionGranted)).Success)
          return result;

        if (!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do anulowania przelewów"));
          return result;
        }

        using (new BankTransferActionScope(CancelTransfersAction))
        {
          foreach (BankTransferDocument transferDoc in transfers)
          {
            if (transferDoc != null)
            {
              transferDoc.InternalStateId = new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Canceled.Guid);
              result.CheckAndVerify(SaveBankTransfer(transferDoc));
            }
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Moves ForAcceptance transfers to NotAccepted. It checks the same accept right as
    /// AcceptBankTransfers and also needs the acceptance parameter; other statuses are reported per
    /// transfer.
    /// </summary>
    public static IResult RejectBankTransfers(IEnumerable<IIdentifier> elementIds)
    {
      CResult result = SCTParamsValidator.Validate("Odrzucenie przelewów o zadanych identyfikatorach",
          new CParamValidator("elementIds", elementIds));

      if (!result.Success)
        return result;

      if (!result.Check(Initialize()).Success)
        return result;

      try
      {
        bool permissionGranted = false;
        if (!result.Check(FBankTransferPermissions.IsPermissionGranted(FBankTransferPermissions.Operations.AcceptTransferRightGuid, out permissionGranted)).Success)
          return result;

        if (!permissionGranted)
        {
          result.Add(new BankTransferException("Brak prawa do odrzucenia przelewów"));
          return result;
        }

        bool acceptanceRequired;
        result.CheckAndVerify(FBankTransfer.IsTransferAcceptanceRequired(out acceptanceRequired));
        if (!acceptanceRequired)
        {
          result.Add(new BankTransferException("Akceptacja przelewów jest wyłączona"));
          return result;
        }

        List<BankTransferDocument> transfers;
        result.CheckAndVerify(GetBankTransfers(elementIds, out transfers));
        using (new BankTransferActionScope(RejectTransfersAction))
        {
          foreach (BankTransferDocument transferDoc in transfers)
          {
            if (object.Equals(transferDoc.InternalStateId, new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid)))
            {
              transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.NotAccepted.Guid);
              result.CheckAndVerify(SaveBankTransfer(transferDoc));
            }
            else
            {
              result.Add(new BankTransferException(string.Format("Nie można odrzucić przelewu '{0}', gdyż nie jest w stanie '{1}'", transferDoc, BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Name)));
            }
          }
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Reads the boolean parameter that switches the acceptance step on.
    /// </summary>
    public static IResult IsTransferAcceptanceRequired(out bool acceptanceRequired)
    {
      return PrilaDex.Tools.ParametersService.GetBoolParameterValue(PrilaDex.DocumentsSystem.ParametersFuncionality.EP_BankTransferAcceptance, out acceptanceRequired);
    }

    /// <summary>
    /// Sets a new transfer's starting status: ForAcceptance when acceptance is required, otherwise
    /// ToSend.
    /// </summary>
    public static IResult SetBankTransferStateAfterCreate(BankTransferDocument transferDoc)
    {
      CResult result = SCTParamsValidator.Validate("Ustawienie właściwego stanu przelewu po utworzeniu",
        new CParamValidator("transferDoc", transferDoc));

      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {        
        bool acceptanceRequired = false;
        
        CResult.Verify(IsTransferAcceptanceRequired(out acceptanceRequired));
        if (acceptanceRequired)
        {
          transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid);
        }
        else
        {
          transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid);
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }

    /// <summary>
    /// Puts an edited transfer back into the flow: Executed and Sent keep their status, while any
    /// other status becomes ForAcceptance or ToSend as for a new transfer, matching
    /// CanChangeTransfer, which lets NotAccepted, Canceled and BankRejected move to those two.
    /// </summary>
    public static IResult SetBankTransferStateAfterUserEdit(BankTransferDocument transferDoc)
    {
      CResult result = SCTParamsValidator.Validate("Ustawienie właściwego stanu przelewu po edycji przez użytkownika",
        new CParamValidator("transferDoc", transferDoc));

      if (!result)
        return result;

      if (!result.Check(Initialize()))
        return result;

      try
      {
        if (object.Equals(transferDoc.InternalStateId, new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.Executed.Guid)) ||
            object.Equals(transferDoc.InternalStateId, new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.Statuses.Elements.Sent.Guid)))
        {
          return result;
        }

        bool acceptanceRequired = false;
        
        CResult.Verify(IsTransferAcceptanceRequired(out acceptanceRequired));
        if (acceptanceRequired)
        {
          transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ForAcceptance.Guid);
        }
        else
        {
          transferDoc.InternalStateId = new CIdentifier(BankDocumentsHierarchy.Dictionaries.Statuses.Elements.ToSend.Guid);
        }
      }
      catch (Exception ex)
      {
        result.Add(ex);
      }

      return result;
    }
    
    /// <summary>
    /// Fills the principal's name from the company and, when a main postal address exists, its
    /// street, postcode and place. Example: street "Main", house "5", apartment "3" give "Main 5
    /// lok.3"; without an apartment the street keeps a trailing space, which
    /// ValidateBankTransferSubject later trims. Without a company the document is left unchanged.
    /// </summary>
    public static IResult FetchPrincipalAddressAndName(BankTransferDocument doc)
    {
      CResult res = new CResult("FBankTransfer.FetchPrincipalAddressAndName");

      try
      {
        ICompany company;
        CResult.Verify(FCompany.GetCompany(out company));
        if (company == null)
          return res;

        doc.Principal.Name = company.Name;

        if (company.Contact != null && company.Contact.MainPostOfficeAddress != null)
        {
          IPostOfficeAddress poa = company.Contact.MainPostOfficeAddress;
          StringBuilder sb = new StringBuilder();
          sb.Append(poa.Street).Append(" ").Append(poa.HouseNo).Append(" ");
          if (!string.IsNullOrEmpty(poa.ApartmentNo))
          {
            sb.Append(" lok.").Append(poa.ApartmentNo);
          }

          doc.Principal.Street = sb.ToString();
          doc.Principal.PostCode = poa.PostCode;
          doc.Principal.Place = poa.Place;
        }
      }
      catch (Exception ex)
      {
        res.Add(ex);
      }

      return res;
    }
  
    /// <summary>
    /// Tells whether a document type's provider makes IBankDocument instances by creating one; an
    /// unknown type or a type without a provider throws.
    /// </summary>
    static bool IsBankDocumentType(Guid docTypeGuid)
    {
      PrilaDex.Documents.IDocumentsType documentType;
      CResult.Verify(PrilaDex.Documents.Services.FDocumentsTypes.GetDocumentsType(new CIdentifier(docTypeGuid), out documentType));
      if (documentType == null)
        throw new Exception(string.Format("Nie istnieje typ dokumentów o Guid '{0}", docTypeGuid));
      PrilaDex.Documents.IDocumentProvider docProvider = documentType.DocumentProvider;
      if (docProvider == null)
        throw new Exception("Typ dokumentu nie ma zdefiniowanego dostawcy dokumentów");
      return docProvider.CreateDocument() is IBankDocument;
    }

    /// <summary>
    /// Returns the order-transfer right shortcut for bank document types and null for others;
    /// exceptions from the type lookup reach the caller.
    /// </summary>
    public static string GetSaveDocumentPermissionGuid(Guid docTypeGuid)
    {
      if (IsBankDocumentType(docTypeGuid))
        return FBankTransferPermissions.Operations.OrderTransferRightShortcut; 
      return null;
    }

    /// <summary>
    /// Compares the environment's client id with a resource value; any exception while reading them
    /// yields false.
    /// </summary>
    public static bool IsEDSOrRDFInstance()
    {
      try
      {
        return FEnvironment.Commons.ClientId == ApplicationLineResourcesManager.GetGeneralTextResource(ApplicationLineResourcesManager.APP_SessionClientId);
      }
      catch
      {
        return false;
      }
    }
  }
}
