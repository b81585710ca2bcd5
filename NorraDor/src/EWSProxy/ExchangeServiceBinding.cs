// The program's own EWS SOAP proxy: the Exchange Web Services operations and types its callers use (CreateFolder, ExportItems).
using System;
using System.ComponentModel;
using System.Net;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace NorraDor.EWSProxy
{
    static class Ns
    {
        public const string M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string T = "http://schemas.microsoft.com/exchange/services/2006/types";
    }

    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Ns.M)]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        public ExchangeImpersonationType ExchangeImpersonation;
        public RequestServerVersion RequestServerVersionValue;
        /// <summary>Sent as the X-AnchorMailbox HTTP header on every request.</summary>
        public string XAnchorMailbox;

        public event ExportItemsCompletedEventHandler ExportItemsCompleted;

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (!string.IsNullOrEmpty(XAnchorMailbox)) request.Headers["X-AnchorMailbox"] = XAnchorMailbox;
            return request;
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/CreateFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("CreateFolderResponse", Namespace = Ns.M)]
        public CreateFolderResponseType CreateFolder([XmlElement("CreateFolder", Namespace = Ns.M)] CreateFolderType request)
        {
            return (CreateFolderResponseType)Invoke("CreateFolder", new object[] { request })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/ExportItems", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ExportItemsResponse", Namespace = Ns.M)]
        public ExportItemsResponseType ExportItems([XmlElement("ExportItems", Namespace = Ns.M)] ExportItemsType request)
        {
            return (ExportItemsResponseType)Invoke("ExportItems", new object[] { request })[0];
        }

        public void ExportItemsAsync(ExportItemsType request, object userState)
        {
            InvokeAsync("ExportItems", new object[] { request }, state =>
            {
                var e = (InvokeCompletedEventArgs)state;
                ExportItemsCompleted?.Invoke(this, new ExportItemsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }, userState);
        }
    }

    public delegate void ExportItemsCompletedEventHandler(object sender, ExportItemsCompletedEventArgs e);

    public class ExportItemsCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly object[] results;
        internal ExportItemsCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { this.results = results; }
        public ExportItemsResponseType Result { get { RaiseExceptionIfNecessary(); return (ExportItemsResponseType)results[0]; } }
    }

    // SOAP headers

    [XmlRoot("ExchangeImpersonation", Namespace = Ns.T)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID;
    }

    [XmlType(Namespace = Ns.T)]
    public class ConnectingSIDType
    {
        [XmlElement("PrimarySmtpAddress", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore] public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = Ns.T, IncludeInSchema = false)]
    public enum ItemChoiceType { PrimarySmtpAddress }

    [XmlRoot(Namespace = Ns.T)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute] public ExchangeVersionType Version;
    }

    [XmlType(Namespace = Ns.T)]
    public enum ExchangeVersionType { Exchange2010_SP1 }

    // Requests and responses

    [XmlType(Namespace = Ns.M)]
    public class CreateFolderType
    {
        public TargetFolderIdType ParentFolderId;
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.T)]
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.T)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.T)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.T)]
        public BaseFolderType[] Folders;
    }

    [XmlType(Namespace = Ns.M)]
    public class CreateFolderResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.M)]
    public class ExportItemsType
    {
        [XmlArrayItem("ItemId", Namespace = Ns.T)]
        public ItemIdType[] ItemIds;
    }

    [XmlType(Namespace = Ns.M)]
    public class ExportItemsResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.M)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("CreateFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlElement("ExportItemsResponseMessage", typeof(ExportItemsResponseMessageType))]
        public ResponseMessageType[] Items;
    }

    [XmlType(Namespace = Ns.M)]
    public class ResponseMessageType
    {
        public string MessageText;
        [XmlAttribute] public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.T)]
    public enum ResponseClassType { Success, Warning, Error }

    [XmlType(Namespace = Ns.M)]
    public class FolderInfoResponseMessageType : ResponseMessageType
    {
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.T)]
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.T)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.T)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.T)]
        public BaseFolderType[] Folders;
    }

    [XmlType(Namespace = Ns.M)]
    public class ExportItemsResponseMessageType : ResponseMessageType
    {
        public ItemIdType ItemId;
        [XmlElement(DataType = "base64Binary")] public byte[] Data;
    }

    // Ids

    [XmlType(Namespace = Ns.T)]
    public class FolderIdType
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string ChangeKey;
    }

    [XmlType(Namespace = Ns.T)]
    public class ItemIdType
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string ChangeKey;
    }

    [XmlType(Namespace = Ns.T)]
    public class TargetFolderIdType
    {
        [XmlElement("FolderId", typeof(FolderIdType))]
        public object Item;
    }

    // Folders

    [XmlType(Namespace = Ns.T)]
    public abstract class BaseFolderType
    {
        public FolderIdType FolderId;
        public string FolderClass;
        public string DisplayName;
        [XmlElement("ExtendedProperty")] public ExtendedPropertyType[] ExtendedProperty;
    }

    [XmlType(Namespace = Ns.T)]
    public class FolderType : BaseFolderType
    {
        public PermissionSetType PermissionSet;
    }

    [XmlType(Namespace = Ns.T)]
    public class TasksFolderType : FolderType { }

    [XmlType(Namespace = Ns.T)]
    public class ContactsFolderType : FolderType { }

    [XmlType(Namespace = Ns.T)]
    public class CalendarFolderType : BaseFolderType
    {
        public CalendarPermissionSetType PermissionSet;
    }

    [XmlType(Namespace = Ns.T)]
    public class ExtendedPropertyType
    {
        public PathToExtendedFieldType ExtendedFieldURI;
        [XmlElement("Value", typeof(string))] public object Item;
    }

    [XmlType(Namespace = Ns.T)]
    public class PathToExtendedFieldType
    {
        [XmlAttribute] public DistinguishedPropertySetType DistinguishedPropertySetId;
        [XmlIgnore] public bool DistinguishedPropertySetIdSpecified;
        [XmlAttribute] public string PropertyName;
        [XmlAttribute] public MapiPropertyTypeType PropertyType;
    }

    [XmlType(Namespace = Ns.T)]
    public enum DistinguishedPropertySetType { PublicStrings }

    [XmlType(Namespace = Ns.T)]
    public enum MapiPropertyTypeType { String }

    // Permissions

    [XmlType(Namespace = Ns.T)]
    public class PermissionSetType
    {
        [XmlArrayItem("Permission", IsNullable = false)] public PermissionType[] Permissions;
    }

    [XmlType(Namespace = Ns.T)]
    public class CalendarPermissionSetType
    {
        [XmlArrayItem("CalendarPermission", IsNullable = false)] public CalendarPermissionType[] CalendarPermissions;
    }

    [XmlType(Namespace = Ns.T)]
    public class BasePermissionType
    {
        public UserIdType UserId;
        public bool CanCreateItems;
        [XmlIgnore] public bool CanCreateItemsSpecified;
        public bool CanCreateSubFolders;
        [XmlIgnore] public bool CanCreateSubFoldersSpecified;
        public bool IsFolderOwner;
        [XmlIgnore] public bool IsFolderOwnerSpecified;
        public bool IsFolderVisible;
        [XmlIgnore] public bool IsFolderVisibleSpecified;
        public bool IsFolderContact;
        [XmlIgnore] public bool IsFolderContactSpecified;
        public PermissionActionType EditItems;
        [XmlIgnore] public bool EditItemsSpecified;
        public PermissionActionType DeleteItems;
        [XmlIgnore] public bool DeleteItemsSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    public class PermissionType : BasePermissionType
    {
        public PermissionReadAccessType ReadItems;
        [XmlIgnore] public bool ReadItemsSpecified;
        public PermissionLevelType PermissionLevel;
    }

    [XmlType(Namespace = Ns.T)]
    public class CalendarPermissionType : BasePermissionType
    {
        public CalendarPermissionReadAccessType ReadItems;
        [XmlIgnore] public bool ReadItemsSpecified;
        public CalendarPermissionLevelType CalendarPermissionLevel;
    }

    [XmlType(Namespace = Ns.T)]
    public class UserIdType
    {
        public string PrimarySmtpAddress;
        public DistinguishedUserType DistinguishedUser;
        [XmlIgnore] public bool DistinguishedUserSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    public enum DistinguishedUserType { Default, Anonymous }

    [XmlType(Namespace = Ns.T)]
    public enum PermissionActionType { None, Owned, All }

    [XmlType(Namespace = Ns.T)]
    public enum PermissionReadAccessType { None, FullDetails }

    [XmlType(Namespace = Ns.T)]
    public enum CalendarPermissionReadAccessType { None, FullDetails }

    [XmlType(Namespace = Ns.T)]
    public enum PermissionLevelType { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, Custom }

    [XmlType(Namespace = Ns.T)]
    public enum CalendarPermissionLevelType { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, Custom }

    // Upload batches (held by the callers, sent by hand-built UploadItems requests)

    public class UploadItemType
    {
        public FolderIdType ParentFolderId;
        public byte[] Data;
        public CreateActionType CreateAction;
    }

    public enum CreateActionType { CreateNew }

    /// <summary>Named by a using alias in MainForm.ImportRoutine.cs; no member is used.</summary>
    public class MailboxStatistics { }
}
