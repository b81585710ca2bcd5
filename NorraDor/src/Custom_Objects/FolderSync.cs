/*
 * Defines plain data holders for mailbox and public folder work. These cover folder details and
 * permissions from Redemption, EWS ids and lookup tables, public-folder address data, eDiscovery
 * requests and results, throughput figures, and import and filter settings. None has behaviour
 * beyond a few constructors that set defaults. Most collection members are created empty so
 * callers can add to them straight away, but three List members start null and must be assigned
 * first.
 */
using System;
using System.Collections.Generic;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Used to contain source folder Info Generated via Redemption
    /// </summary>
    public class FolderSync
    {
        private string intEntryId;
        public string EntryId
        {
            get { return intEntryId; }
            set { intEntryId = value; }
        }
        private string intFolderName;
        public string FolderName
        {
            get { return intFolderName; }
            set { intFolderName = value; }
        }
        private string intFolderPath;
        public string FolderPath
        {
            get { return intFolderPath; }
            set { intFolderPath = value; }
        }
        private string intFolderClass;
        public string FolderClass
        {
            get { return intFolderClass; }
            set { intFolderClass = value; }
        }
        private string intSourceKey;
        public string SourceKey
        {
            get { return intSourceKey; }
            set { intSourceKey = value; }
        }
        /// <summary>
        /// Holds an EWS FolderId object, while the other ids in this class are plain strings.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.FolderId intEWSFolderId;
        public Microsoft.Exchange.WebServices.Data.FolderId EWSFolderId
        {
            get { return intEWSFolderId; }
            set { intEWSFolderId = value; }
        }
        /// <summary>
        /// The parent is recorded only as a key and a path, not as a reference to another
        /// FolderSync.
        /// </summary>
        private string intParentSourceKey;
        public string ParentSourceKey
        {
            get { return intParentSourceKey; }
            set { intParentSourceKey = value; }
        }
        private string intParentFolderPath;
        public string ParentFolderPath
        {
            get { return intParentFolderPath; }
            set { intParentFolderPath = value; }
        }
        /// <summary>
        /// Starts empty so permission entries can be added at once; Dictionary.Add throws on a
        /// duplicate key, while the indexer overwrites the existing entry.
        /// </summary>
        private Dictionary<string, FLDACE> intPermissions = new Dictionary<string, FLDACE>();
        public Dictionary<string, FLDACE> Permissions
        {
            get { return intPermissions; }
            set { intPermissions = value; }
        }
        private bool intMailEnabled;
        public bool MailEnabled
        {
            get { return intMailEnabled; }
            set { intMailEnabled = value; }
        }
        /// <summary>
        /// ProxyGUID is kept as a string, not a System.Guid, so its format is whatever the
        /// assigning code supplied.
        /// </summary>
        private string intProxyGUID;
        public string ProxyGUID
        {
            get { return intProxyGUID; }
            set { intProxyGUID = value; }
        }
    }
    /// <summary>
    /// Holds one user's role on one folder as text; Read, Edit and Owner are strings here rather
    /// than the bools used in FLDACE.
    /// </summary>
    public class FolderPerms
    {
        public string FolderPath { get; set; }
        public string User { get; set; }
        public string Role { get; set; }
        public string Read { get; set; }
        public string Edit { get; set; }
        public string Owner { get; set; }
    }
    /// <summary>
    /// Used to contain EWS Mapped folders to source folder data
    /// </summary>
    public class EWSFolderItemHash
    {
        /// <summary>
        /// The three tables are non-generic Hashtables, so keys and values are typed object and
        /// must be cast on read; reading a missing key returns null rather than throwing.
        /// </summary>
        private System.Collections.Hashtable intPSTCustomKeys = new System.Collections.Hashtable();
        public System.Collections.Hashtable PSTCustomKeys
        {
            get { return intPSTCustomKeys; }
            set { intPSTCustomKeys = value; }
        }
        private System.Collections.Hashtable intSourceKeys = new System.Collections.Hashtable();
        public System.Collections.Hashtable SourceKeys
        {
            get { return intSourceKeys; }
            set { intSourceKeys = value; }
        }
        private System.Collections.Hashtable intSearchKeys = new System.Collections.Hashtable();
        public System.Collections.Hashtable SearchKeys
        {
            get { return intSearchKeys; }
            set { intSearchKeys = value; }
        }
    }
    /// <summary>
    /// Used to contain source folder pemissions for the exchange folder report
    /// </summary>
    public class FolderReport
    {
        public string FolderPath { get; set; }
        public string MailEnabled { get; set; }
        public string MailPublicFolderGUID { get; set; }
        public string PrimaryEmailAddress { get; set; }
        /// <summary>
        /// The item count and size are stored as text, while FolderInfo keeps its counts as
        /// numbers.
        /// </summary>
        public string NumberofItems { get; set; }
        public bool HideFromAddressList { get; set; }
        public string SizeofItems { get; set; }
        public string DefaultPermissions { get; set; }
        public string AnonPermissions { get; set; }
        /// <summary>
        /// EmailAddresses is not created by the class and stays null until assigned.
        /// </summary>
        public List<string> EmailAddresses { get; set; }
    }
    /// <summary>
    /// Custom data containter for permissions imported via the rdoFolder cmdlets
    /// </summary>
    public class FLDACE
    {
        /// <summary>
        /// Rights holds the Redemption access-rights value, and the bools beside it describe the
        /// same entry; nothing here keeps the two in step, so whoever fills one must fill the
        /// other.
        /// </summary>
        public Redemption.rdoAccessRights Rights { get; set; }
        public bool IsFolderContact { get; set; }
        public bool IsFolderOwner { get; set; }
        public bool IsFolderVisible { get; set; }
        public bool CanReadItems { get; set; }
        public bool CanEditOwn { get; set; }
        public bool CanEditAll { get; set; }
        public bool CanDeleteOwn { get; set; }
        public bool CanDeleteAll { get; set; }
        public bool CanCreateSubFolders { get; set; }
        public bool CanCreateItems { get; set; }
        public bool IsDefault { get; set; }
        public bool IsAnonymous { get; set; }
    }
    /// <summary>
    /// Used to contain source folder Info Generated via Redemption
    /// </summary>
    public class FolderInfo
    {
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        /// <summary>
        /// The item counts are long, while SubFolderCount is int.
        /// </summary>
        public long ItemCount { get; set; }
        public long SubFolderItemCount { get; set; }
        public int SubFolderCount { get; set; }
        /// <summary>
        /// FolderId and ParentFolderId are strings, so folders link to their parents by id value,
        /// not by object reference.
        /// </summary>
        public string FolderId { get; set; }
        public string ParentFolderId { get; set; }
    } 
    /// <summary>
    /// Used to contain Exchange 2003 Public Folder Advanced Properties aquired via a native powershell call
    /// </summary>
    public class PublicFolderAdProxy
    {
        public string GUID { get; set; }
        public string PrimarySMTPAddress { get; set; }
        /// <summary>
        /// EmailAddresses starts null here and in the remote PowerShell proxy, so check it before
        /// enumerating.
        /// </summary>
        public List<string> EmailAddresses { get; set; }
        public bool HideFromAddressList { get; set; }
    }
    /// <summary>
    /// Used to contain Exchange 2010+ Public Folder Advanced Properties aquired via a remote powershell call
    /// </summary>
    public class PublicFolderRemotePowershellProxy
    {
        public string GUID { get; set; }
        public string PrimarySMTPAddress { get; set; }
        public List<string> EmailAddresses { get; set; }
        /// <summary>
        /// Adds EntryID and DisplayName to the fields of PublicFolderAdProxy; the two classes share
        /// no base type, so code handling both must map each one separately.
        /// </summary>
        public string EntryID { get; set; }
        public string DisplayName { get; set; }
        public bool HideFromAddressList { get; set; }
    }
    /// <summary>
    /// Used to contain address book results from exchange ews
    /// </summary>
    public class RcpObject
    {
        public string PrimaryEmailAddress { get; set; }
        public string ObjectType { get; set; }
        public string DisplayName { get; set; }
    }
    /// <summary>
    /// Used to contain ews items for migration between Exchange versions
    /// </summary>
    public class EWSItemObject
    {
        public System.DateTime LastModifiedTime { get; set; }
        /// <summary>
        /// The item id is kept as a string rather than as an EWS ItemId object.
        /// </summary>
        public string EWSid { get; set; }
        public bool isRead { get; set; }
        public bool isReadReceiptRequested { get; set; }
        public string Subject { get; set; }
        public System.DateTime DateTimeReceived { get; set; }
        public string ItemClass { get; set; }
    }
    /// <summary>
    /// Used to contain the exexport cmdlet settings for the meta exports
    /// </summary>
    public class MetaExportRequest
    {
        /// <summary>
        /// Three independent flags choose what to export for one mailbox into one directory; all
        /// three start false.
        /// </summary>
        public bool ExportOutlookAutoComplete { get; set; }
        public bool ExportOWAAutoComplete { get; set; }
        public bool ExportOWASignature { get; set; }
        public string ExportMailbox { get; set; }
        public string ExportDirectory { get; set; }
    }
    /// <summary>
    /// Used to contain the custom OWA mailbox signtures
    /// </summary>
    public class OWASignature
    {
        public string signaturehtml { get; set; }
        public string signaturetext { get; set; }
    }
    /// <summary>
    /// Used to contain the diescovery search results
    /// </summary>
    public class eDiscoveryResults
    {
        public long ItemCount { get; set; }
        public string ResultsType { get; set; }
        public string LastPageItemReferance { get; set; }
        public long Size { get; set; }
        public long PageItemSize { get; set; }
        public int PageItemCount { get; set; }
        /// <summary>
        /// The totals are properties, while these four dictionaries are public fields created
        /// empty, so they can be filled at once but can also be replaced wholesale.
        /// </summary>
        public Dictionary<string, eDiscoveryMailboxStat> MailboxResults = new Dictionary<string,eDiscoveryMailboxStat>();
        public Dictionary<string, List<eDiscoveryItem>> eDiscoveryItems = new Dictionary<string,List<eDiscoveryItem>>();
        public Dictionary<string, eDiscoveryKeyWordStat> KeyWordStats = new Dictionary<string,eDiscoveryKeyWordStat>();
        public Dictionary<string, string> SearchedMailboxes = new Dictionary<string,string>();
        /// <summary>
        /// Keeps a reference to the ExchangeService object, so later calls made with these results
        /// can go through the same service instance.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ExchangeService esExchangeService { get; set; }
    }
    /// <summary>
    /// Used to contain the mailbox statistics of the eDiscover search
    /// </summary>
    public class eDiscoveryMailboxStat
    {
        public string MailboxDn { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// ItemCount and Size are int here, while eDiscoveryItem.Size and eDiscoveryResults.Size
        /// are long, so a mailbox total above 2,147,483,647 cannot be stored in this class.
        /// </summary>
        public int ItemCount { get; set; }
        public int Size { get; set; }
    }
    /// <summary>
    /// Used to contain the individual search result items
    /// </summary>
    public class eDiscoveryItem
    {
        public string MailboxId { get; set; }
        public string ewsId { get; set; }
        public string ParentFolderId { get; set; }
        public string MailboxPrimarySMTP { get; set; }
        public string ItemClass { get; set; }
        public string UniqueHash { get; set; }
        public string OwaLink { get; set; }
        public string Sender { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ReceivedTime { get; set; }
        public DateTime SentTime { get; set; }
        public string Subject { get; set; }
        public long Size { get; set; }
        public string Importance { get; set; }
        public bool Read { get; set; }
        /// <summary>
        /// ToRecipients is a field created empty so addresses can be added directly; the other
        /// members are properties.
        /// </summary>
        public List<string> ToRecipients = new List<string>();
        public bool HasAttachment { get; set; }
    }
    /// <summary>
    /// Used to containt the keyword statists of the eDiscovery search
    /// </summary>
    public class eDiscoveryKeyWordStat
    {
        public string Keyword { get; set; }
        /// <summary>
        /// The hit count and size are kept as strings, unlike the numeric counts in
        /// eDiscoveryMailboxStat.
        /// </summary>
        public string ItemHits { get; set; }
        public string Size { get; set; }
    }
    /// <summary>
    /// Used to contain the eDiscovery Query Options
    /// </summary>
    public class eDiscoveryQuery
    {
        /// <summary>
        /// Every query option is a string, and nothing here checks that a value such as Boolean or
        /// Constraint is valid.
        /// </summary>
        public string ItemType { get; set; }
        public string IndexedProperty { get; set; }
        public string PropertyValue { get; set; }
        public string PropertyValueConstraint { get; set; }
        public string Constraint { get; set; }
        public string Boolean { get; set; }
        public string KQL { get; set; }
    }
    /// <summary>
    /// Used to contain the items that will be exported vi eDiscovery
    /// </summary>
    public class eDiscoveryExportItems
    {
        /// <summary>
        /// Holds both the EWS Folder object and its id as a string, with the folder's found items
        /// in FolderItems, which starts empty.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder EWSFolder { get; set; }
        public string MailboxFolder { get; set; }
        public string FolderId { get; set; }
        public List<eDiscoveryItem> FolderItems = new List<eDiscoveryItem>();
    }
    /// <summary>
    /// Used to contain the speed/throughput calculations for the metrix display
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Both timestamps take the local time at construction, so the time elapsed since either
        /// starts near zero; the two DateTime.Now calls can differ slightly.
        /// </summary>
        public Statistics()
        {
            LastMeasure = DateTime.Now;
            StartTime = DateTime.Now;
        }
        public DateTime StartTime { get; set; }
        public int RunningMinutes { get;set; }
        public DateTime LastMeasure { get; set; }
        /// <summary>
        /// AverageTransferRateMB is the only decimal rate; the other rates are long and hold whole
        /// numbers only.
        /// </summary>
        public decimal AverageTransferRateMB { get; set; }
        public long AverageTransferRateItems { get; set; }
        public long AverageTransferRateMBLast5 { get; set; }
        public long AverageTransferRateItemsLast5 { get; set; }
        /// <summary>
        /// Last5Start is not set by the constructor and stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Last5Start { get; set; }
        public long Last5RateItems { get; set; }
        public long Last5RateMB { get; set; }
    }
    /// <summary>
    /// Used to contain the mailbox plan limits of the source exchange server for the export size monitor
    /// </summary>
    public class MailboxPlan
    {
        /// <summary>
        /// Both limits default to 25 until a caller assigns other values.
        /// </summary>
        public MailboxPlan()
        {
            MaxSendSize = 25;
            MaxReceiveSize = 25;
        }
        public long MaxSendSize { get; set; }
        public long MaxReceiveSize { get; set; }
    }
    /// <summary>
    /// Used to contain the item and count values of the rdoExchange Cmdlets
    /// </summary>
    public class FolderItemCounts
    {
        /// <summary>
        /// These are public fields rather than properties, so callers can increment them in place
        /// or pass them by ref.
        /// </summary>
        public int TotalFolderCount;
        public long TotalItemCount;
    }
    /// <summary>
    /// Used to contain the data for the PST Reupload Cmdlets
    /// </summary>
    public class MAPIUploadBatch
    {
        /// <summary>
        /// Creates the list up front so files can be added to ExportedMSGFile without a null check;
        /// TrackErrors starts false and TargetFolderId starts null.
        /// </summary>
        public MAPIUploadBatch()
        {
            ExportedMSGFile = new List<string>();
        }
        public bool TrackErrors
        {
            get;
            set;
        }
        public List<string> ExportedMSGFile { 
            get; 
            set;
        }
        public string TargetFolderId { get; set; }
    }
    
    public class ImportOptionsConfig
    {
        /// <summary>
        /// Every option is an auto-property holding its type's default of false, 0 or null until a
        /// caller sets it.
        /// </summary>
        public bool UseMAPIandEWS { get; set; }
        public bool UseDirectDiscover { get; set; }
        public bool UseEWSImpersonation { get; set; }
        public bool UseThrottleSwitching { get; set; }
        public bool AutoGrantAccess { get; set; }
        public bool SkipAutoRemove { get; set; }
        public bool IgnoreSingleProp { get; set; }
        public bool UseMAPIOnly { get; set; }
        public bool DuplicateSourceKey { get; set; }
        public bool DontSaveOverSize { get; set; }
        public bool EmailNotifications { get; set; }
        public string EmailNotificationsAddress { get; set; }
        public bool UseAddressReWriting { get; set; }
        public bool ImportAutoComplete { get; set; }
        public int MaxThreads { get; set; }
        public int BatchSize { get; set; }
        public bool RateLimit { get; set; }
        public int RateLimitSetting { get; set; }
        public int MaxMessageSize { get; set; }
    }
    public class FilterConfig
    {
        /// <summary>
        /// Creates both folder lists empty so callers can add names at once; all four flags start
        /// false.
        /// </summary>
        public FilterConfig()
        {
            ExcludeFolders = new System.Collections.Generic.List<string>();
            IncludeFolders = new System.Collections.Generic.List<string>();
        }
        public bool FilterEnabled { get; set; }
        public bool ExcludeEnabled { get; set; }
        public bool FilterIncludeSubFolders { get; set; }
        public bool ExcludeIncludeSubFolders { get; set; }
        public System.Collections.Generic.List<string> ExcludeFolders { get; set; }
        public System.Collections.Generic.List<string> IncludeFolders { get; set; }
    }
}
