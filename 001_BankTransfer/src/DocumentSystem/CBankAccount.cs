/*
 * Extends the account type with settings stored as named extended attributes on its structure
 * element: transfer and statement folders, plus the identifier of a linked bank system. Every
 * constructor leaves Element set, and _PrepareElement tags a freshly built element with the
 * company bank account dictionary kind. The bank system object is loaded lazily from the stored
 * identifier and cached until that identifier changes.
 */
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Subjects.BankingInfos;
using System;
using System.ComponentModel;

namespace PrilaDex.BankTransfer.Service.DocumentSystem
{
  [DesignTimeVisible(false)]
  [Browsable(false)]
  public class CBankAccount : CAccount, IBankAccount
  {
    public CBankAccount()
        : base(string.Empty, string.Empty, string.Empty)
    {
      _PrepareElement();

      // Only the parameterless and name-based constructors mark the account active and electronic.
      Active = true;
      Electronic = true;
    }

    public CBankAccount(IAccount account)
        : base(account)
    {
      // An existing source element is passed to a new CElement; without one, a fresh element is
      // prepared.
      if( account.Element != null )
        Element = new Symfonia.Common.StructTree.Struct.CElement(account.Element);
      else
        _PrepareElement();
    }

    public CBankAccount(IIdentifier accountId, IElement element)
        : base(accountId, element)
    {
      _PrepareElement();
    }

    public CBankAccount(string accountName, string bankName, string accountNo)
        : base(accountName, bankName, accountNo)
    {
      _PrepareElement();

      Active = true;
      Electronic = true;
    }

    private void _PrepareElement()
    {
      Element = Account2Element();
      Element.ElementKind = new CIdentifier(FCompanyBankAccounts.DictGuid);
      CResult.Verify(FDicts.PropagateInheritedAttributes2Element(Element.ElementKind, Element));
    }

    private string transfersFolderAttr = "TransfersFolder";
    [Browsable(false)]
    public string TransfersFolder
    {
      get { return GetAttribute(transfersFolderAttr) as string; }
      set { SetAttribute(transfersFolderAttr, value); }
    }

    private string statementsFolderAttr = "StatementsFolder";
    [Browsable(false)]
    public string StatementsFolder
    {
      get { return GetAttribute(statementsFolderAttr) as string; }
      set { SetAttribute(statementsFolderAttr, value); }
    }

    private string bankSystemAttr = "BankSystem";
    private IBankSystem bankSystem;
    [Browsable(false)]
    public IBankSystem BankSystem
    {
      get
      {
        // Lookup happens once per stored identifier; an empty identifier yields null without a
        // lookup.
        if( bankSystem == null && BankSystemGuid != Guid.Empty )
        {
          CResult.Verify(FBankSystem.GetBankSystem(new CIdentifier(BankSystemGuid), out bankSystem));
        }

        return bankSystem;
      }
      set
      {
        bankSystem = value;
        // Assigning null clears only the cached object, so with identifier G still stored, the
        // next read looks up G again.
        if( value != null )
          BankSystemGuid = value.Id.GuidId;
      }
    }

    [Browsable(false)]
    public Guid BankSystemGuid
    {
      get
      {
        // The attribute holds a boxed Guid; if it is absent, Guid.Empty is returned.
        object attrValue = GetAttribute(bankSystemAttr);
        if( attrValue != null )
          return (Guid) attrValue;
        else
          return Guid.Empty;
      }
      set
      {
        // Clearing the cache first makes the next BankSystem read load the system for the new
        // identifier.
        bankSystem = null;
        SetAttribute(bankSystemAttr, value);
      }
    }

    /// <summary>
    /// Returns the value of the first attribute with exactly that name, or null when there is none
    /// or the element has no attributes.
    /// </summary>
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

      // Existing attributes are updated in place and new ones are added; both paths leave the
      // access flag false.
      if( exAttribute != null )
      {
        exAttribute.Value = value;
        exAttribute.AccessFlag = false;
      }
      else
        Element.AddExtendedAttribute(attrName, attrName, value, false);
    }

    public override string ToString()
    {
      return FBankingInfos.DecorateAccountNo(AccountNo);
    }
  }
}
