/*
 * Models a bank transfer whose fields are stored as classifiable attribute values of the base
 * document, each keyed by a dimension GUID under the bank-transfer classification. Two nested
 * Subject objects, one for the principal and one for the recipient, map the same property names
 * onto separate dimension sets. XML export fills a caller-supplied XmlDocument.
 * WriteXmlTransferBase first creates each node path with CreateElementsFromXPath and then sets its
 * text. Import goes the other way: ReadPrincipal and ReadRecipient pull values out with
 * GetXmlString and, under the SfericSB product line, attach related subjects.
 */
using System;
using System.Linq;
using PrilaDex.Documents;
using System.Xml;
using Symfonia.Common.Defs;
using PrilaDex.DocumentsSystem;
using FormatConverter.Engine;
using PrilaDex.DocumentsRepository;
using PrilaDex.DocumentsRepository.Services;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.StructTree;
using Struct = Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.DAL;
using System.Text.RegularExpressions;

namespace PrilaDex.BankTransfer.Service
{
    public class BankTransferDocument : BankDocument, IBankDocument, IInternalStatable
    {
        #region Dimensions Implementation
        /// <summary>
        /// RecipientCode is held only in this field, not in a classifiable attribute like the other
        /// properties, so it lives only in this object. It starts as an empty string.
        /// </summary>
        private string recipientCode = string.Empty;

        /// <summary>
        /// Chooses which dimension GUIDs a Subject's accessors read and write: the Principal ones
        /// or the Recipient ones.
        /// </summary>
        public enum SubjectType
        {
            Recipient,
            Principal
        }
        
        /// <summary>
        /// A Subject holds no data of its own. Each property reads or writes the owning document's
        /// attributes, so two Subject instances of the same type on one document always see the
        /// same values.
        /// </summary>
        public class Subject
        {
            private SubjectType type;
            private BankTransferDocument document;

            public Subject(SubjectType type, BankTransferDocument document)
            {
                this.type = type;
                this.document = document;
            }
            /// <summary>
            /// The getter returns null when the attribute is missing or is not a string, because of
            /// the `as string` cast. The setter normalises only the principal account: it removes
            /// every character that is not an ASCII letter, an ASCII digit or a Unicode letter, so
            /// "PL 12-34 56" is stored as "PL123456". A recipient account is stored unchanged, and
            /// a null principal account makes Regex.Replace throw ArgumentNullException.
            /// </summary>
            public string Account
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalAccount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientAccount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalAccount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, Regex.Replace(value,"[^a-zA-Z0-9\\p{L}]","",RegexOptions.IgnoreCase));
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientAccount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
            public string SwiftBicCode
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalSwiftBicCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientSwiftBicCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalSwiftBicCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientSwiftBicCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
            public string Name
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalName.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientName.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalName.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientName.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
            /// <summary>
            /// Computed and never stored. string.Join treats null parts as empty, and Trim removes
            /// only the outer spaces. For example, Street "Main 5", PostCode null and Place "Town"
            /// give "Main 5  Town", with two inner spaces.
            /// </summary>
            public string Address
            {
                get
                {
                    return string.Join(" ", new string[] {
                        Street,
                        PostCode,
                        Place
                        }).Trim();
                }
            }
            public string Street
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalStreet.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientStreet.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalStreet.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientStreet.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
            public string Place
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalPlace.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientPlace.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalPlace.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientPlace.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
            public string PostCode
            {
                get
                {
                    if (type == SubjectType.Principal)
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalPostCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                    else
                        return document.GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientPostCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string;
                }
                set
                {
                    if (type == SubjectType.Principal)
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.PrincipalPostCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                    else
                        document.SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RecipientPostCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Both subjects are created in each constructor and never replaced, so Principal and
        /// Recipient are never null after construction.
        /// </summary>
        private Subject recipient;
        private Subject principal;
        
        /// <summary>
        /// Sets the transfer type id and writes PlnShorcut as the initial currency attribute. The
        /// subjects are built after base() has run, because they only hold a reference back to this
        /// document.
        /// </summary>
        public BankTransferDocument():base()
        {
            TypeId = new CIdentifier(BankDocumentsHierarchy.Types.Bank.BankTransfer.Guid);
           
            recipient = new Subject(SubjectType.Recipient, this);
            principal = new Subject(SubjectType.Principal, this);

            this.Currency = FBankingInfos.PlnShorcut;
        }
        /// <summary>
        /// Wraps an existing document and sets neither TypeId nor Currency. A blank stored currency
        /// still reads as PlnShorcut through the Currency getter.
        /// </summary>
        public BankTransferDocument(IDocument document):base(document)
        {
            recipient = new Subject(SubjectType.Recipient, this);
            principal = new Subject(SubjectType.Principal, this);
        }

        /// <summary>
        /// The private setter is invoked only when != reports a difference, so assigning the
        /// current identifier does no GUID lookup and no attribute write.
        /// </summary>
        public IIdentifier InternalStateId
        {
            get
            {
                return InternalStateIdOwn;
            }
            set
            {
                if (InternalStateIdOwn != value)
                {
                    InternalStateIdOwn = value;
                }
            }
        }

        /// <summary>
        /// The getter never returns null: a missing attribute, or one that is not an IIdentifier,
        /// yields CIdentifier.Empty. The setter stores null for a null or empty identifier. For any
        /// other identifier it stores the identifier after making sure it carries a GUID.
        /// </summary>
        private IIdentifier InternalStateIdOwn 
        { 
            get
            {
                var value = GetClassifiableDocumentAttributeValue(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.InternalState.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as IIdentifier;
                return value ?? CIdentifier.Empty;
            }
            set
            {
                // This brace-less outer if governs only the inner if; the
                // SetClassifiableDocumentAttributeValue call below runs for every value.
                if(!CIdentifier.IsNullOrEmpty(value))
                    if((value.Kind & EIdentifierKind.GuidId) != EIdentifierKind.GuidId)
                    {
                        // An identifier known only by IntId has its GUID looked up in the
                        // structure elements and written into the passed object itself. The
                        // caller's instance is therefore changed before it is stored.
                        System.Guid guidId;
                        CResult.Verify(Struct.FElements.GetElementGuidFromId(value.IntId, out guidId));
                        value.GuidId = guidId;
                    }
                SetClassifiableDocumentAttributeValue(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.InternalState.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, CIdentifier.IsNullOrEmpty(value) ? null : value);
            }
        }
        
        /// <summary>
        /// Stored and returned as given, with no GUID resolution as InternalStateId does. The
        /// getter returns null when the attribute is absent.
        /// </summary>
        public IIdentifier BankAccountElementId
        {
            get { return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as IIdentifier; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.BankAccountElementId.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        
        /// <summary>
        /// Completes the document first if needed, so that its type and attributes are available.
        /// With a type it yields, for example, "Przelew, zlecony: '2/1/2020 12:00:00 AM', dla:
        /// 'Kowalski'". The date part is dropped when IssueDate has no value, and the name part
        /// when the recipient name is null or empty. Without a type it falls back to the base text.
        /// </summary>
        public override string ToString()
        {
            if (!IsCompleted) Complete();

            if (DocumentsType != null)
            {
                string text = DocumentsType.ToString();
                if (IssueDate.HasValue)
                    text += string.Format(", zlecony: '{0}'", IssueDate.Value);
                if (Recipient != null && !string.IsNullOrEmpty(Recipient.Name))
                    text += string.Format(", dla: '{0}'", Recipient.Name);
                return text;
            }

            return base.ToString();
        }

        /// <summary>
        /// Empty here. Writing transfer XML is left to overrides, which can use
        /// WriteXmlTransferBase for the shared nodes.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
        }
        
        /// <summary>
        /// Each path is xRootElement followed by a Resource segment, and recipient and principal
        /// fields use their own sub-segment. A path must be created before SelectSingleNode runs,
        /// because the selection returns null for a missing node. The last four paths are only
        /// created here, with no text, so whoever calls this has to fill realization date, amount,
        /// currency and additional info.
        /// </summary>
        public void WriteXmlTransferBase(XmlWriter writer, XmlDocument xmlDoc, string xRootElement)
        {            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathReferenceNumber);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathReferenceNumber).InnerText = this.ReferenceNumber;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathAccount);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathAccount).InnerText = this.Recipient.Account;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode).InnerText = this.Recipient.SwiftBicCode;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathName);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathName).InnerText = this.Recipient.Name;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathStreet);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathStreet).InnerText = this.Recipient.Street;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPlace);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPlace).InnerText = this.Recipient.Place;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPostCode);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPostCode).InnerText = this.Recipient.PostCode;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathAccount);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathAccount).InnerText = this.Principal.Account;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode).InnerText = this.Principal.SwiftBicCode;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathName);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathName).InnerText = this.Principal.Name;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathStreet);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathStreet).InnerText = this.Principal.Street;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPlace);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPlace).InnerText = this.Principal.Place;
            
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPostCode);
            xmlDoc.SelectSingleNode(xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPostCode).InnerText = this.Principal.PostCode;

            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathRealizationDate);
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathAmount);
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathCurrency);
            CreateElementsFromXPath(xmlDoc, xRootElement + PrilaDex.BankTransfer.Service.Resource.XPathAdditionalInfo);
        }
        /// <summary>
        /// Walks an absolute path one segment at a time and creates missing elements, for example
        /// "/Transfer/Recipient/Account". It first looks up "/Transfer", then
        /// "/Transfer/Recipient", and so on, creating and appending any that are missing. Empty
        /// segments, as from a leading slash or "//", are skipped. Segments are used as element
        /// names, so only plain names work. A null document or empty path does nothing.
        /// </summary>
        public static void CreateElementsFromXPath(XmlDocument xmlDocument, string xpath)
        {
            XmlNode newNode = xmlDocument;

            if (xmlDocument != null && !String.IsNullOrEmpty(xpath))
            {
                string[] nodes = xpath.Split('/');
                string xp = string.Empty;

                foreach (string node in nodes)
                {
                    if (!String.IsNullOrEmpty(node))
                    {
                        xp = xp + "/" + node.Trim();

                        // The lookup always uses the absolute path from the document root, so when
                        // several nodes match, the first one in document order is reused.
                        XmlNode found = xmlDocument.SelectSingleNode(xp);
                        if (found == null)
                            found = xmlDocument.CreateElement(node);

                        // This runs for found nodes as well. An XmlNode that is already in the
                        // tree is moved to be the last child of newNode, which can reorder
                        // existing siblings. At document level only one element may be appended,
                        // so every path given to one XmlDocument must share the same root element.
                        newNode.AppendChild(found);

                        newNode = found;

                    }
                }
            }
        }
        /// <summary>
        /// Returns the text of an element or the value of an attribute selected by the XPath. Any
        /// other node type, a missing node, a null document, or any exception (such as an invalid
        /// XPath) leaves defaultValue. The finally block also turns an empty result into
        /// defaultValue, so "" comes back only when the default is "".
        /// </summary>
        protected static string GetXmlString(XmlDocument d, string nodeName, string defaultValue)
        {
            string result = defaultValue;
            try
            {
                if (d != null)
                {
                    XmlNode node = d.SelectSingleNode(nodeName);
                    if (node != null)
                        switch (node.NodeType)
                        {
                            case XmlNodeType.Element:
                                result = node.InnerText;
                                break;
                            case XmlNodeType.Attribute:
                                result = node.Value;
                                break;
                        }
                }
            }
            catch
            {
                result = defaultValue;
            }
            finally
            {
                if (String.IsNullOrEmpty(result))
                    result = defaultValue;
            }
            return result;
        }
        /// <summary>
        /// Missing fields read as "". The principal account goes through the Subject setter's
        /// character stripping. The house and apartment numbers are folded into Street instead of
        /// being stored separately.
        /// </summary>
        public void ReadPrincipal(XmlDocument d, string xPathTransfer)
        {
            this.Principal.Account = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathAccount, "");

            string principalStreet = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathStreet, "");
            string principalBuildingNo = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathHouseNo, "");
            string principalApartmentNo = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathApartmentNo, "");
            this.Principal.SwiftBicCode = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode, "");
            string buildingNo = string.Empty;
            // With both numbers present, house "12" and apartment "5" give "12 lok.5". Otherwise
            // the two are simply concatenated, so only "12" gives "12" and neither gives "".
            if ((!principalBuildingNo.Equals(string.Empty))
                && (!principalApartmentNo.Equals(string.Empty)))
            {
                buildingNo = buildingNo + principalBuildingNo + " lok." + principalApartmentNo;
            }
            else
            {
                buildingNo = buildingNo + principalBuildingNo + principalApartmentNo;
            }
            // Not trimmed: street "Main" with no numbers is stored as "Main " with a trailing
            // space, and a missing street with "12" gives " 12".
            this.Principal.Street = string.Join(" ", new string[] { principalStreet, buildingNo});            

            this.Principal.Place = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPlace, "");
            this.Principal.PostCode = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathPostCode, "");

            this.Principal.Name = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathName, "");
                      
            // The default "00000000-0000-0000-0000-000000000000" parses to Guid.Empty. Text that
            // is not in a GUID format makes the Guid constructor throw FormatException, and the
            // rest of the method is then skipped.
            Guid PrincipalSubjectGuid = new Guid(GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathPrincipal + PrilaDex.BankTransfer.Service.Resource.XPathSubjectGuid, Guid.Empty.ToString()));
            
            // A company subject in the Principal role is linked only under the SfericSB product
            // line and only for a non-empty GUID.
            if (FConfig.ConfigurationProductLine == Symfonia.Common.Defs.EConfigurationProductLine.SfericSB
                && !PrincipalSubjectGuid.Equals(Guid.Empty))
            {
                this.AddSubject(new DocumentSubjectCompany(new CIdentifier(PrincipalSubjectGuid), new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Principal.Guid)));
            }
        }
        /// <summary>
        /// Mirrors ReadPrincipal for the recipient, with three differences. The account is stored
        /// as read, without stripping. RecipientCode is filled from the Code node and is empty if
        /// that node is missing. The subject kind and subject GUID are parsed only under SfericSB.
        /// </summary>
        public void ReadRecipient(XmlDocument d, string xPathTransfer)
        {
            this.Recipient.Account = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathAccount, "");

            string recipienttStreet = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathStreet, "");
            string recipientBuildingNo = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathHouseNo, "");
            string recipientApartmentNo = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathApartmentNo, "");
            this.Recipient.SwiftBicCode = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathSwiftBicCode, "");
            string buildingNo = string.Empty;
            if ((!recipientBuildingNo.Equals(string.Empty))
                && (!recipientApartmentNo.Equals(string.Empty)))
            {
                buildingNo = buildingNo + recipientBuildingNo + " lok." + recipientApartmentNo;
            }
            else
            {
                buildingNo = buildingNo + recipientBuildingNo + recipientApartmentNo;
            }
            this.Recipient.Street = string.Join(" ", new string[] { recipienttStreet, buildingNo });            

            this.Recipient.Place = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPlace, "");
            this.Recipient.PostCode = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathPostCode, "");

            this.Recipient.Name = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathName, "");
            // This sets only the in-memory recipientCode field, not an attribute.
            this.RecipientCode = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathCode, string.Empty);

            if (FConfig.ConfigurationProductLine == Symfonia.Common.Defs.EConfigurationProductLine.SfericSB)
            {
                // Defaults to the name of SubjectKind.Common. Enum.Parse ignores case here, so
                // "employee" matches Employee, and a name that is not defined throws
                // ArgumentException.
                string subjectKind = GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathSubjectKind, PrilaDex.Documents.SubjectKind.Common.ToString());
                SubjectKind skr = (SubjectKind)Enum.Parse(typeof(SubjectKind), subjectKind, true);
                Guid RecipientSubjectGuid = new Guid(GetXmlString(d, xPathTransfer + PrilaDex.BankTransfer.Service.Resource.XPathRecipient + PrilaDex.BankTransfer.Service.Resource.XPathSubjectGuid, Guid.Empty.ToString()));

                // Only Employee and Contractor with a non-empty GUID add a subject in the
                // Recipient role; every other kind, Common included, adds nothing.
                if (skr.Equals(PrilaDex.Documents.SubjectKind.Employee)
                    && !RecipientSubjectGuid.Equals(Guid.Empty))
                {
                    this.AddSubject(new DocumentSubjectEmployee(new CIdentifier(RecipientSubjectGuid), new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid)));
                }
                if (skr.Equals(PrilaDex.Documents.SubjectKind.Contractor)
                    && !RecipientSubjectGuid.Equals(Guid.Empty))
                {
                    this.AddSubject(new DocumentSubjectContractor(new CIdentifier(RecipientSubjectGuid), new CIdentifier(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dictionaries.SubjectRoles.Elements.Recipient.Guid)));
                }
            }

        }

        /// <summary>
        /// Uses the general DocumentsSystem dimension, but under the bank-transfer classification
        /// like the rest.
        /// </summary>
        public string ReferenceNumber
        {
            get { return GetClassifiableDocumentAttributeValue(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.ReferenceNumber.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string; }
            set { SetClassifiableDocumentAttributeValue(PrilaDex.DocumentsSystem.DocumentsHierarchy.Dimensions.ReferenceNumber.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        public Subject Principal
        {
            get { return principal; }
        }
        public Subject Recipient
        {
            get { return recipient; }
        }
        /// <summary>
        /// A missing attribute reads as SCTDateTime.MinValue. Any stored value is unboxed directly
        /// as DateTime.
        /// </summary>
        public DateTime RealizationDate
        {
            get { var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RealizationDate.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid); return value == null ? SCTDateTime.MinValue : (DateTime)value; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.RealizationDate.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        /// <summary>
        /// Although the type is nullable, a missing value reads back as SCTDateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime? AccountingDate
        {
            get { var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AccountingDate.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid); return value == null ? SCTDateTime.MinValue : (DateTime?)value; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AccountingDate.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        /// <summary>
        /// A missing attribute reads as 0; a stored value must be a boxed decimal for the unboxing
        /// to succeed.
        /// </summary>
        public decimal Amount
        {
            get { var value = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Amount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid); return value == null ? 0 : (decimal)value; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Amount.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        /// <summary>
        /// Null, empty or whitespace reads as PlnShorcut. The setter stores the value as given, so
        /// assigning "" still reads back as PlnShorcut.
        /// </summary>
        public string Currency
        {
            get { var currency = GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Currency.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string; return string.IsNullOrWhiteSpace(currency) ? FBankingInfos.PlnShorcut : currency; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.Currency.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        /// <summary>
        /// The (int?) cast unboxes a stored int or passes null through, and null reads as -1.
        /// </summary>
        public int ExportId
        {
            get { var value = (int?)GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ExportId.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid); return value == null ? -1 : value.Value; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ExportId.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
        public string AdditionalInfo
        {
            get { return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AdditionalInfo.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.AdditionalInfo.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }

        /// <summary>
        /// Reads and writes the GUID on the document's own Id object, so setting it changes that
        /// identifier in place.
        /// </summary>
        public Guid Guid
        {
            get { return Id.GuidId; }
            set { Id.GuidId = value; }
        }
        /// <summary>
        /// A plain field accessor, not saved as an attribute; ReadRecipient is what fills it during
        /// import.
        /// </summary>
        public string RecipientCode 
        { 
            get { return recipientCode; } 
            set { recipientCode = value; } 
        }
        /// <summary>
        /// Returns null when the attribute is absent or not a string.
        /// </summary>
        public string ModuleCode
        {
            get { return GetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ModuleCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid) as string; }
            set { SetClassifiableDocumentAttributeValue(BankDocumentsHierarchy.Dimensions.ModuleCode.Guid, BankDocumentsHierarchy.Clasifications.BankTransferDocument.Guid, value); }
        }
    }
}
