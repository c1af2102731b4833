/*
 * Holds a bank system's configuration on a structure element. Id and name map to the element
 * itself. The chosen statement-import and transfer-export format ids, the parameter overrides
 * prefixed 'IN.' or 'OUT.', and the per-file transfer limit live in its extended attributes.
 * Format objects are built lazily as separate instances from plugin prototypes and then receive
 * the stored parameters. Changing a format id discards the cached format, its parameter list and
 * every attribute with that format's prefix, so overrides never outlive their format. The element
 * is created on first access.
 */
using PrilaDex.BankTransfer.Service.BankService;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace PrilaDex.BankTransfer.Service.DocumentSystem
{
  [DesignTimeVisible(false)]
  [Browsable(false)]
  public class CBankSystem : IBankSystem
  {
    private IElement element;

    public CBankSystem() { }

    [Browsable(false)]
    public IIdentifier Id
    {
      get { return Element.Id; }
      set { Element.Id = value; }
    }

    [Browsable(false)]
    public string Name
    {
      get { return Element.Title; }
      set { Element.Title = value; }
    }

    private string statementInFormatIdAttr = "StatementInFormatId";
    [Browsable(false)]
    public IIdentifier StatementInFormatId
    {
      get { return GetAttribute(statementInFormatIdAttr) as IIdentifier; }
      set
      {
        // Ids are compared by Guid, so reassigning the same format is a no-op that keeps its
        // parameters, while switching from A to B drops every attribute starting with 'IN.'.
        if( StatementInFormatId?.GuidId != value?.GuidId )
        {
          statementFormat = null;
          statementInFormatParameters = null;
          RemoveBankSystemParametersExtendedAttributes("IN.");
          SetAttribute(statementInFormatIdAttr, value);
        }
      }
    }

    private IBankStatementsReceiveFormat statementFormat;
    [Browsable(false)]
    public IBankStatementsReceiveFormat StatementInFormat
    {
      get
      {
        if( statementFormat == null && StatementInFormatId != null && StatementInFormatId.GuidId != Guid.Empty )
        {
          CResult.Verify(FBankFormatPlugin.GetBankFormat<IBankStatementsReceiveFormat>(
                   out IBankStatementsReceiveFormat bankFormatPrototype, StatementInFormatId));
          if( bankFormatPrototype != null )
          {
            // A new instance is made through the type's public parameterless constructor, so
            // parameters go to a separate object rather than to the prototype returned by the
            // plugin; a format type without such a constructor makes this throw.
            statementFormat = bankFormatPrototype.GetType().InvokeMember(
                   "", BindingFlags.CreateInstance, null, null, null) as IBankStatementsReceiveFormat;

            // statementFormat is assigned before this call, so reading
            // StatementInFormatParameters, which itself reads StatementInFormat, gets the cached
            // format instead of recursing.
            BankSystemParameterHelper.ApplyBankSystemParameters(statementFormat, StatementInFormatParameters, this);
          }
          else
          {
            statementFormat = null;
          }
        }

        return statementFormat;
      }
      set
      {
        // Only the id is stored; the assigned object is discarded, and a fresh instance is built
        // on the next read.
        StatementInFormatId = (value != null) ? value.Id : null;
      }
    }

    private List<BankSystemParameter> statementInFormatParameters;
    public List<BankSystemParameter> StatementInFormatParameters
    {
      get
      {
        // Scanned from the current format on first read; while no format is selected it stays
        // null, so each later read scans again.
        if( statementInFormatParameters == null )
          statementInFormatParameters = GetBankSystemParameter(StatementInFormat, "IN.");

        return statementInFormatParameters;
      }
      set
      {
        // Stores non-default values as attributes, caches the list, then applies it to the format.
        // The field is set before StatementInFormat is read, so a format built by that read takes
        // this list rather than rescanning.
        List<BankSystemParameter> statementInFormatParameters = value;

        SetBankSystemParametersExtendedAttributes("IN.", statementInFormatParameters);
        this.statementInFormatParameters = statementInFormatParameters;
        BankSystemParameterHelper.ApplyBankSystemParameters(StatementInFormat, this.statementInFormatParameters, this);
      }
    }

    private string transferOutFormatIdAttr = "TransferOutFormatId";
    [Browsable(false)]
    public IIdentifier TransferOutFormatId
    {
      get { return GetAttribute(transferOutFormatIdAttr) as IIdentifier; }
      set
      {
        if( TransferOutFormatId?.GuidId != value?.GuidId  )
        {
          transferFormat = null;
          transferOutFormatParameters = null;
          RemoveBankSystemParametersExtendedAttributes("OUT.");
          SetAttribute(transferOutFormatIdAttr, value);
        }
      }
    }

    private IBankTransfersSendFormat transferFormat;
    [Browsable(false)]
    public IBankTransfersSendFormat TransferOutFormat
    {
      get
      {
        if( transferFormat == null && TransferOutFormatId != null && TransferOutFormatId.GuidId != Guid.Empty )
        {
          CResult.Verify(FBankFormatPlugin.GetBankFormat<IBankTransfersSendFormat>(
                  out IBankTransfersSendFormat bankFormatPrototype, TransferOutFormatId));
          if( bankFormatPrototype != null )
          {
            // Export_BankService is copied through its copy constructor; other formats are cloned
            // with the protected MemberwiseClone, a shallow copy whose reference fields stay
            // shared with the prototype.
            if( bankFormatPrototype is PrilaDex.BankTransfer.Service.BankService.Export_BankService exportFormat )
            {
              transferFormat = new PrilaDex.BankTransfer.Service.BankService.Export_BankService(exportFormat);
            }
            else
            {
              transferFormat = bankFormatPrototype.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)
                  .Invoke(bankFormatPrototype, null) as IBankTransfersSendFormat;
            }

            BankSystemParameterHelper.ApplyBankSystemParameters(transferFormat, TransferOutFormatParameters, this);
          }
          else
          {
            transferFormat = null;
          }
        }

        return transferFormat;
      }
      set
      {
        TransferOutFormatId = (value != null) ? value.Id : null;
      }
    }

    private List<BankSystemParameter> transferOutFormatParameters;
    public List<BankSystemParameter> TransferOutFormatParameters
    {
      get
      {
        if( transferOutFormatParameters == null )
          transferOutFormatParameters = GetBankSystemParameter(TransferOutFormat, "OUT.");

        return transferOutFormatParameters;
      }
      set
      {
        List<BankSystemParameter> transferInFormatParameters = value;

        // Same order as for the statement parameters: persist, cache, then apply.
        SetBankSystemParametersExtendedAttributes("OUT.", transferInFormatParameters);
        transferOutFormatParameters = transferInFormatParameters;
        BankSystemParameterHelper.ApplyBankSystemParameters(TransferOutFormat, transferOutFormatParameters, this);
      }
    }

    /// <summary>
    /// Returns null for a null format. Otherwise, each scanned parameter whose stored attribute
    /// differs from its default takes that value as both Value and ValueLast. A failure on one
    /// parameter is recorded in its ErrorText instead of stopping the rest.
    /// </summary>
    protected List<BankSystemParameter> GetBankSystemParameter(IBankFormat iBankFormat, string extAttrPrefix)
    {
      List<BankSystemParameter> bankSystemParameters = null;

      if( iBankFormat != null )
      {
        string userId = BankSystemParameterHelper.CurrentUserId();
        bankSystemParameters = BankSystemParameterHelper.ScanBankSystemParameters(iBankFormat);

        for( int index = bankSystemParameters.Count; --index >= 0; )
        {
          BankSystemParameter bankSystemParameter = bankSystemParameters[index];
          try
          {
            string extAttrName = BankSystemParameterHelper.GetParameterNameForExAttributes(extAttrPrefix, bankSystemParameter, userId);
            string extAttrValue = GetAttribute(extAttrName) as string;
            if( extAttrValue != null && bankSystemParameter.ValueDefault != extAttrValue )
              bankSystemParameter.Value = bankSystemParameter.ValueLast = extAttrValue;
          }
          catch( Exception exception )
          {
            bankSystemParameter.ErrorText = exception.Message;
          }
        }
      }

      return bankSystemParameters;
    }

    protected void SetBankSystemParametersExtendedAttributes(string extAttrPrefix, List<BankSystemParameter> bankSystemParameters)
    {
      if( bankSystemParameters != null )
      {
        string userId = BankSystemParameterHelper.CurrentUserId();
        foreach( BankSystemParameter bankSystemParameter in bankSystemParameters )
        {
          string extAttrName = BankSystemParameterHelper.GetParameterNameForExAttributes(extAttrPrefix, bankSystemParameter, userId);
          // Each override is removed first and added back only when it differs from the default,
          // so a parameter reset to its default, say default 1 with value 1, leaves no attribute
          // behind.
          Element.RemoveExtendedAttribute(extAttrName);
          if( bankSystemParameter.Value != bankSystemParameter.ValueDefault )
            Element.AddExtendedAttribute(extAttrName, bankSystemParameter.DisplayName, bankSystemParameter.Value, true);
        }
      }
    }

    private void RemoveBankSystemParametersExtendedAttributes(string extAttrPrefix)
    {
      if( Element.ExtendedAttributes != null )
      {
        // Iterates over a copy of the attribute array, so removals from the element do not affect
        // the loop.
        IExAttribute[] exAttributes = new IExAttribute[Element.ExtendedAttributes.Length];
        Element.ExtendedAttributes.CopyTo(exAttributes, 0);
        foreach( IExAttribute exAttribute in exAttributes )
        {
          if( exAttribute.Name.StartsWith(extAttrPrefix) )
            Element.RemoveExtendedAttribute(exAttribute.Name);
        }
      }
    }

    private string maximumTransfersQuantityInFileAttr = "MaximumTransfersQuantityInFile";
    private int defaultTransfersQuantityInFile = 1000;
    public int MaximumTransfersQuantityInFile
    {
      get
      {
        object maxTransfersQInFile = GetAttribute(maximumTransfersQuantityInFileAttr);

        // An unset attribute falls back to 1000 transfers per file; a stored value must be a boxed
        // int.
        if( maxTransfersQInFile != null )
          return (int) maxTransfersQInFile;
        else
          return this.defaultTransfersQuantityInFile;
      }
      set
      {
        SetAttribute(maximumTransfersQuantityInFileAttr, value);
      }
    }

    private object GetAttribute(string attrName)
    {
      object result = null;
      IExAttribute exAttribute = null;

      if( Element.ExtendedAttributes != null )
        foreach( IExAttribute attribute in Element.ExtendedAttributes )
          if( attribute.Name == attrName )
          {
            exAttribute = attribute;
            break;
          }

      if( exAttribute != null )
        result = exAttribute.Value;

      return result;
    }

    private void SetAttribute(string attrName, object value)
    {
      IExAttribute exAttribute = null;
      if( Element.ExtendedAttributes != null )
        foreach( IExAttribute attribute in Element.ExtendedAttributes )
          if( attribute.Name == attrName )
          {
            exAttribute = attribute;
            break;
          }

      // Unlike SetAttribute in CBankAccount, new attributes are added with the flag set to true,
      // and existing ones keep their access flag.
      if( exAttribute != null )
        exAttribute.Value = value;
      else
        Element.AddExtendedAttribute(attrName, attrName, value, true);
    }

    [Browsable(false)]
    public IElement Element
    {
      get
      {
        // Created on first access with a random Guid string as Shortcut, so Id, Name and the
        // attribute helpers never see a null element.
        if( element == null )
        {
          element = new CElement();
          element.Shortcut = Guid.NewGuid().ToString();
        }

        return element;
      }
      set
      {
        element = value;
      }
    }

    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Orders by name; any object that is not an IBankSystem compares as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
      if( obj is IBankSystem otherBankSys )
      {
        return Name.CompareTo(otherBankSys.Name);
      }
      else
        return 0;
    }
  }
}
