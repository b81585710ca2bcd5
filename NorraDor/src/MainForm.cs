/*
 * Declares the field half of a partial Windows Forms wizard form. It holds process-wide static
 * state for mailbox, PST, public-folder and eDiscovery work, a few per-instance flags, and the
 * control fields for the wizard pages, queue grids, progress bars and log boxes. Static
 * collections and handles are shared by every instance of the form and by every thread that
 * reaches them, while instance fields belong to one form. Some collections are created when the
 * type is initialized; every other reference-type field is null until assigned, so readers must
 * check for null or depend on an earlier assignment. Redemption RDO types, Exchange Web Services
 * managed types and a NorraDor.EWSProxy type appear side by side, so a field's type shows which
 * API its values come from.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using NorraDor.Custom_Objects;
using NorraDor.FolderProcessing;
using System.Xml;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Authentication;
using Microsoft.Win32;
using System.Management.Automation.Runspaces;
using Redemption;
using SD = System.Drawing;
using WE = Microsoft.Exchange.WebServices.Data;
using XmlDocument = System.Xml.XmlDocument;
using NorraDor;
using Combine = System.IO.Path;
using System.Management.Automation;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created when the type is initialized, so it can be added to without a null check. A
        /// plain List has no locking of its own, so access from more than one thread needs outside
        /// synchronization.
        /// </summary>
        public static List<Redemption.RDOFolder> MapiUploadQueue = new List<Redemption.RDOFolder>();

        /// <summary>
        /// An instance field, unlike most of the tables here, so each form keeps its own copy. The
        /// default string comparer is ordinal and case-sensitive: keys that differ only in case are
        /// separate entries, Add with an existing key throws, and the indexer overwrites.
        /// </summary>
        public Dictionary<string, DateTime> rgRightsGrantedCollection = new Dictionary<string, DateTime>();

        /// <summary>
        /// Created eagerly and has the same key and value types as pstfldFiltered, so entries can
        /// be copied between the two maps without conversion.
        /// </summary>
        public static Dictionary<string, NorraDor.Custom_Objects.FolderInfo> pstfldIndex = new Dictionary<string, NorraDor.Custom_Objects.FolderInfo>();

        /// <summary>
        /// Static like pstfldIndex, so both keep their entries across wizard runs until cleared.
        /// </summary>
        public static Dictionary<string, NorraDor.Custom_Objects.FolderInfo> pstfldFiltered = new Dictionary<string, NorraDor.Custom_Objects.FolderInfo>();

        /// <summary>
        /// Null until a Thread is constructed. A handle whose thread has finished or never started
        /// is still non-null, so IsAlive, not a null check, shows whether work is running.
        /// </summary>
        private System.Threading.Thread ProcessThread;

        /// <summary>
        /// Private like ProcessThread, so only this form's own code can start, join or inspect it.
        /// </summary>
        private System.Threading.Thread mpUploadThread;

        private System.Threading.Thread PfHSyncThread;

        /// <summary>
        /// TreeNode held by reference. A node can belong to only one TreeView at a time, so adding
        /// it to another tree throws unless it is removed first.
        /// </summary>
        private System.Windows.Forms.TreeNode tvTreeViewNode;

        /// <summary>
        /// Static and null until assigned. Once set, the one container is visible to every caller
        /// in the process.
        /// </summary>
        public static CookieContainer SharedCookies;

        public static Custom_Objects.Statistics MailboxStats;

        public static MailboxPlan CurrentMailboxPlan;

        /// <summary>
        /// Public and static, unlike the private per-form thread fields above, so code outside the
        /// form can reach this handle.
        /// </summary>
        public static System.Threading.Thread eDiscThread;

        /// <summary>
        /// Static list with no initializer. Calls such as Contains or Add on it throw
        /// NullReferenceException until a list is assigned.
        /// </summary>
        public static List<string> FolderFilterList;

        /// <summary>
        /// Two-level string map. Reading a missing outer key with the indexer throws
        /// KeyNotFoundException, so each inner dictionary has to exist before values are stored
        /// under a new outer key.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> eDiscoveryFolderMappings;

        public static List<string> SkipFilterList;

        /// <summary>
        /// Non-generic Hashtable created at type initialization. Keys and values are object, so
        /// lookups go through Equals and GetHashCode. It tolerates many readers and one writer
        /// without locking, but concurrent writers need a lock.
        /// </summary>
        public static Hashtable LicencedDomains = new Hashtable();

        /// <summary>
        /// Instance bool that is false until set.
        /// </summary>
        public bool RateLimit;

        public static eDiscoveryResults LastDiscoveryResult;

        public static Dictionary<string, eDiscoveryResults> eDiscoveryResultPages;

        /// <summary>
        /// Static int that starts at 0 and is shared by every instance.
        /// </summary>
        public static int eDiscoveryResultPageNumber;

        /// <summary>
        /// Static 32-bit int that starts at 0. Its largest value is 2,147,483,647, and in the
        /// default unchecked context adding past that wraps to a negative number.
        /// </summary>
        public static int pstTotalSize;

        /// <summary>
        /// Set to false explicitly, which is also the default for a bool field.
        /// </summary>
        public bool CloseOnFinish = false;

        /// <summary>
        /// Left null, unlike LicencedDomains, LogLink and EWSidtoSourceKey, which are created at
        /// declaration.
        /// </summary>
        public static Hashtable skSkipTag;

        /// <summary>
        /// String list created eagerly. Contains on a List scans every entry in turn, so lookups
        /// slow down as the list grows.
        /// </summary>
        public static List<string> commitThread = new List<string>();

        /// <summary>
        /// Values are typed as object, so an entry must be cast back to its real type before use,
        /// and a wrong cast throws InvalidCastException at run time.
        /// </summary>
        public static Dictionary<string, object> ConvertCallBack;

        public static List<LargeUpload> LargeUploads;

        /// <summary>
        /// Values are string arrays, which are references, so a stored array that is changed later
        /// also shows the change through this dictionary.
        /// </summary>
        public static Dictionary<string, string[]> DestinationPublicFolder;

        /// <summary>
        /// Values are EWS managed API Folder objects, taken from the
        /// Microsoft.Exchange.WebServices.Data import.
        /// </summary>
        public static Dictionary<string, Folder> DestinationPublicFolderEWS;

        public static Dictionary<string, RcpObject> rcpAddresses;

        public static Dictionary<string, PublicFolderAdProxy> fldProxies;

        public static List<FolderReport> PublicfolderReport;

        /// <summary>
        /// Static DataTable, null until assigned. DataTable supports concurrent reads only, so
        /// writes from several threads need synchronization.
        /// </summary>
        public static DataTable eDiscoDataTable;

        public static List<MAPIUploadSlot> MAPIUploadSlots;

        /// <summary>
        /// Set to 0 explicitly, the same as the int default, and shares the 32-bit range noted for
        /// pstTotalSize.
        /// </summary>
        public static int pstProccessedSized = 0;

        /// <summary>
        /// Starts as a string rather than null, so concatenation and Length work before any other
        /// assignment. Each concatenation builds a new string object.
        /// </summary>
        public static string LogString = "";

        /// <summary>
        /// Null until assigned. A TextWriter is not thread-safe unless it is wrapped with
        /// TextWriter.Synchronized, and this one is static and therefore reachable from any thread.
        /// </summary>
        public static System.IO.TextWriter Logwriter;

        /// <summary>
        /// DateTime fields with no initializer start at DateTime.MinValue, and the same holds for
        /// the other static DateTime fields below.
        /// </summary>
        public static DateTime LastLogonUser;

        public static List<string> PstList;

        public static List<UploadItemThread> uploadThreadQueue;

        public static List<GMMailbox> SelectedMailboxes;

        /// <summary>
        /// EWS Folder reference, static and null until assigned, as is SingleFolderDestination
        /// below.
        /// </summary>
        public static Folder SingleFolderSource;

        public static Folder SingleFolderDestination;

        public static Dictionary<string, string> exAddressList;

        /// <summary>
        /// Maps strings to Redemption RDOAddressEntry objects. These are COM objects, so a static
        /// map keeps their wrappers alive until the entries are removed.
        /// </summary>
        public static Dictionary<string, RDOAddressEntry> exRDOAddressLIst;

        public static Dictionary<string, string> skSkipResolutionList;

        public static List<string> VerificationList;

        /// <summary>
        /// Starts at DateTime.MinValue, so it compares earlier than any timestamp assigned later.
        /// </summary>
        public static DateTime Liclastupdated;

        /// <summary>
        /// Only the outer dictionary exists from the start. An inner dictionary still has to be
        /// created for each new outer key before values are stored in it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> cachedIDs = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The outer dictionary is created eagerly, but each per-key List of UploadItem has to be
        /// created before items are added for that key.
        /// </summary>
        public static Dictionary<string, List<UploadItem>> ulUploadBatch = new Dictionary<string, List<UploadItem>>();

        /// <summary>
        /// Values are typed as object, like ConvertCallBack, so entries need a cast to the expected
        /// delegate type before they are invoked.
        /// </summary>
        public static Dictionary<string, object> CallbackDelegates;

        public static Dictionary<string, AddressItem> exMappings;

        /// <summary>
        /// Holds Redemption RDOFolder COM objects under string keys, with the same lifetime
        /// behaviour as exRDOAddressLIst.
        /// </summary>
        public static Dictionary<string, RDOFolder> FlFolderhash;

        public static DateTime CopyStartTime;

        public static DateTime lastcleanup;

        public static Dictionary<string, string> fsList;

        public static string HistoryFileName;

        public bool WaitonThrottleSwitch;

        public static DateTime startImportTime;

        public static Hashtable LogLink = new Hashtable();

        /// <summary>
        /// One ExchangeService shared by all instances and null until assigned. Its instance
        /// members are not guaranteed thread-safe, so use from several threads needs coordination.
        /// </summary>
        public static ExchangeService svcExchangeServiceObject;

        /// <summary>
        /// These ProgressBar entries are Windows Forms controls. Their properties must be set on
        /// the thread that created them, so worker threads have to go through Invoke or
        /// BeginInvoke.
        /// </summary>
        public static List<System.Windows.Forms.ProgressBar> freeProgBars;

        /// <summary>
        /// Same UI-thread rule as freeProgBars. A missing key read through the indexer throws, so
        /// TryGetValue or ContainsKey is the safe way to look a bar up.
        /// </summary>
        public static Dictionary<string, System.Windows.Forms.ProgressBar> UsedProgBars;

        public static Dictionary<string, string> pfFoldersIDs;

        public static Dictionary<string, string> dstPSTFoldersIndex;

        public bool startcleanup;

        public static DateTime CopyStarted;

        /// <summary>
        /// A string array that stays null until assigned, so reading Length or an element before
        /// then throws.
        /// </summary>
        public static string[] SelectedPublicFolderDestination;

        public static FolderSync SelectedPublicFolderSource;

        public bool SwitchToDeletegation;

        /// <summary>
        /// Values use the ItemIdType from the NorraDor.EWSProxy namespace, written out in full. It
        /// is a different type from the ItemId of the imported EWS managed API, so ids from one
        /// cannot be stored as the other without conversion.
        /// </summary>
        public static Dictionary<string, List<NorraDor.EWSProxy.ItemIdType>> exportBatches;

        /// <summary>
        /// Starts as a string, not null, so string methods can be called on it straight away.
        /// </summary>
        public static string cnCurrentGUID = "";

        /// <summary>
        /// Hashtable created eagerly. Unlike Dictionary, its indexer returns null for a missing key
        /// instead of throwing, so a null result can mean either a missing key or a stored null.
        /// </summary>
        public static Hashtable EWSidtoSourceKey = new Hashtable();

        /// <summary>
        /// Redemption PST store, null until assigned and static, so at most one store is referenced
        /// here at a time.
        /// </summary>
        public static RDOPstStore pstFile;

        /// <summary>
        /// A const is copied into code that reads it at compile time, so changing 1024 only takes
        /// effect in callers once they are recompiled.
        /// </summary>
        public const int BUFFER_SIZE = 1024;

        /// <summary>
        /// Evaluated at compile time as 14 × 1000 × 60 = 840,000, well inside the int range.
        /// </summary>
        public const int DefaultTimeout = 14 * 1000 * 60;


        /// <summary>
        /// Static reference typed as the base Form, so MainForm-specific members need a cast when
        /// reached through it.
        /// </summary>
        public static Form TheMainForm;


        /// <summary>
        /// Designer-style container. Components added to it are disposed together when the
        /// container is disposed.
        /// </summary>
        private IContainer components;

        private Button BackButton;

        private Button NextButton;

        private WizardPages wizardPages1;

        private TabPage HomePage1;

        private TabPage AuthenticationTab;

        private GroupBox MigrationOptionsGroupBox;

        private RadioButton FromPSTRadio;

        private GroupBox DestinationOptions;

        private RadioButton OnPremise;

        private RadioButton Office365DestRadio;

        private Label UserNameLable;

        private TextBox unUserName;

        private TextBox pnPassword;

        private Label PasswordLable;

        private GroupBox authTabGroupBox;

        private TabPage FromPSTTab;

        private Button SelPST;

        private GroupBox ImportDetailsGroup;

        private Label fnFileNameLable;

        private Label PstSizeLable;

        private GroupBox gbDestinationOptions;

        private Button SelectDestinationMailbox;

        private Button QueueAdd;

        private GroupBox DestinArchMbBox;

        private Label lbMailboxName;

        private GroupBox SourceOptionGroup;

        private GroupBox DestinationRootOption;

        private RadioButton MailboxRadio;

        private RadioButton ArchiveRadio;

        private RadioButton RootOfMailbox;

        private RadioButton UsePSTName;

        private GroupBox groupBox7;

        private TextBox otPassword;

        private TextBox otUserName;

        private Label label5;

        private Label label4;

        private RadioButton specCredRadio;

        private RadioButton UseAdminCredentialsRadio;

        private Label dsMailboxName;

        private Label PstSize;

        private Label PstFileName;

        private Label pstFullName;

        private DataGridView pstImportGrid;

        private CheckBox UseEWSImpersonation;

        private TabPage ProcessingPage;

        private GroupBox PSTQueueGroupBox;

        private DataGridView pstImportGrid2;

        private GroupBox ImportStreamBox;

        /// <summary>
        /// One of five numbered upload bars. Like all controls here, it must only be updated from
        /// the UI thread.
        /// </summary>
        private ProgressBar uploadProgressBar5;

        private ProgressBar uploadProgressBar4;

        private ProgressBar uploadProgressBar3;

        private ProgressBar uploadProgressBar2;

        private ProgressBar uploadProgressBar1;

        /// <summary>
        /// RichTextBox used as a log view. Text has to be appended on the UI thread, and very long
        /// text makes each append slower.
        /// </summary>
        private RichTextBox LogTextBox;

        private GroupBox adrWrite;

        private RadioButton adrRewriteDisable;

        private RadioButton adrReWriteRadio;

        /// <summary>
        /// Written as System.Windows.Forms.Timer because System.Timers is also imported and also
        /// defines Timer. This Timer raises Tick on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        private GroupBox ErrorGroup;

        private Label ErrorCountLabel;

        private GroupBox impqueue;

        private DataGridView pstImportQueue2;

        private GroupBox groupBox9;

        private Label BatchSizesLable;

        /// <summary>
        /// NumericUpDown.Value is a decimal, so reading it as an int needs a conversion. Setting it
        /// outside Minimum and Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        private NumericUpDown BatchSizeNumeric;

        private Label maxthreadbatchlable;

        /// <summary>
        /// Same decimal Value and range rule as BatchSizeNumeric.
        /// </summary>
        private NumericUpDown MaxthreadBatch;

        private Button button1;

        private GroupBox groupBox10;

        private Label cpSourceName;

        private Label CurrentPSTsize;

        private Label cpTargetName;

        private ProgressBar TotalProgressBar;

        private Label PstFileNameValue;

        private Label MailboxTargetValue;

        private Label PSTSizeValue;

        private TabPage finishedTab;

        private DataGridView ImportFinishedGrid;

        private Label label8;

        private Label label7;

        private RichTextBox authTabText;

        private TextBox casServerTextBox;

        private Button ExportDataTable;

        private RadioButton FromExchange;

        private TabPage SourceAuthentication;

        private GroupBox groupBox11;

        private Label label10;

        private Label label9;

        private Label label12;

        private Label label11;

        private TextBox SourcePassword;

        private TextBox SourceUserName;

        private TextBox ExchangeServerValue;

        private TextBox dcServerNameValue;

        private Button ImportFromCSV;

        private TabPage ExportTab;

        private TextBox SourceDomain;

        private Label Domain;

        private CheckBox AutoGrantCheck;

        private RadioButton pfTreeRadio;

        private GroupBox FolderPermsGroup;

        private RadioButton UseDisplayNameRadio;

        private RadioButton UseSMTPAddress;

        private CheckBox MigratePermissions;

        private Button LicInfoButton;

        private RadioButton exportToPST;

        private GroupBox SourceExportOptionsGroups;

        private Button SelectSourceMailbox;

        private Label srcMailboxName;

        private Label seSourceMailbox;

        private GroupBox groupBox2;

        private Label DnDirectoryName;

        private Label exportDirectoryLable;

        private Button selectDirectory;

        private Button AddToExportQueue;

        private GroupBox ExportQueueGroup;

        private DataGridView ExportQueueGrid;

        private Button RemovefromExportQueue;

        private RadioButton UseExisting;

        private RadioButton CreateNewFile;

        private GroupBox ImportQueueBox;

        private Label ImpQueueNumb;

        private DataGridView pstImportGrid3;

        private CheckBox expArchive;

        private CheckBox expMailbox;

        private CheckBox ExportAutoGrant;

        private GroupBox groupBox4;

        private CheckBox SinglePropErrors;

        private RadioButton SyncPSTwithMailbox;

        private CheckBox ShowMBSize;

        private GroupBox PostMigGroup;

        private CheckBox SetForwardPostMig;

        private CheckBox autocachePassword;

        private Label ExportSplitLable;

        /// <summary>
        /// Same decimal Value and range rule as the other NumericUpDown fields.
        /// </summary>
        private NumericUpDown SplitPoint;

        private Button LoadFromHistory;

        private Button Importyhistory;

        private RadioButton ExportSoftDelete;

        private RadioButton ExportDumpster;

        private CheckBox exExportDumpsterCheck;

        private RadioButton ExportPSTFiltered;

        private RadioButton ImportPSTFiltered;

        private TabPage FilterTab;

        private GroupBox groupBox15;

        /// <summary>
        /// Its decimal Value must stay within the control's Minimum and Maximum, or setting it
        /// throws.
        /// </summary>
        private NumericUpDown SizeFilterNumber;

        private RadioButton LessThanSizeRadio;

        private RadioButton greatorThanSizeRadio;

        private CheckBox SizeFilterEnabled;

        private GroupBox groupBox14;

        private Label label6;

        private Label label2;

        private CheckBox DateTimeEnabled;

        /// <summary>
        /// Setting Value outside MinDate and MaxDate throws ArgumentOutOfRangeException.
        /// StateDateTimePicker below follows the same rule.
        /// </summary>
        private DateTimePicker EndDateTimePicker;

        private DateTimePicker StateDateTimePicker;

        private GroupBox groupBox13;

        private TextBox AttachmentFilterSearchText;

        private CheckBox AttachmentSearchEnabled;

        private GroupBox groupBox12;

        private TextBox BodyFilterSearchText;

        private CheckBox BodyFilterEnabled;

        private GroupBox groupBox8;

        private TextBox SubjectFilterSearchText;

        private CheckBox SubjectFilterEnable;

        private GroupBox FilterGroup;

        /// <summary>
        /// With AutoCheck on, radio buttons in the same container clear each other, so
        /// SubjectContainsString and SubjectExactMatch cannot both be checked.
        /// </summary>
        private RadioButton SubjectContainsString;

        private RadioButton SubjectExactMatch;

        private RadioButton AttachmentContainsString;

        private RadioButton AttachmentExactMatch;

        private GroupBox groupBox16;

        private TextBox CustomFilterStringText;

        private CheckBox CustomFilterStringEnabled;

        private CheckBox UseMapiInstedofRP;

        private CheckBox exUseImpersonation;

        private RadioButton CrossTennantCopyCheck;

        private TabPage SrcTennant;

        private GroupBox groupBox17;

        private CheckBox srcTennantMBSize;

        private RichTextBox richTextBox2;

        private TextBox SrcTntPassword;

        private Label label13;

        private Label label14;

        private TextBox SrcTntUserName;

        private Label TotalItemsProcessed;

        private Label label15;

        private GroupBox groupBox18;

        private Label FolderCurrentItemProcessedVal;

        private Label FolderTotalItemsVal;

        private Label FolderItemsProcessed;

        private Label FolderItemCount;

        private Label FolderNameLable;

        private GroupBox groupBox19;

        private CheckBox DontImportDeletedItems;

        private GroupBox emNotifications;

        private CheckBox SendImportNotifications;

        private TextBox SendNotificationsCheck;

        private Button ExportFromCSV;

        private RadioButton ExportOnPremise;

        private CheckBox DontExportOverSize;

        private RadioButton ImportFromArchive;

        private TabPage SourceOnPremExchange2010;

        private GroupBox SourceServerGroup;

        private RadioButton src2010UewsURLRadio;

        private RadioButton src2010UseAutoDiscover;

        private TextBox src2010rpRemotePowershellServer;

        private Label label18;

        private GroupBox groupBox20;

        private TextBox src2010UewsURL;

        private GroupBox groupBox6;

        private TextBox src2010pnPassword;

        private Label label16;

        private Label label17;

        private TextBox src2010unUserName;

        private RichTextBox richTextBox3;

        private TextBox src2010adDomain;

        private Label label19;

        private CheckBox skSkipGetMailboxes;

        private CheckBox RunDebug;

        private Button PauseButton;

        private CheckBox useThrottleSwitching;

        private RadioButton FixAttach15;

        private CheckBox UseMapiUpload;

        private GroupBox prvTntbox;

        private TextBox PrivatePSServerName;

        private TextBox PrivateAutoDiscoServername;

        private Label label20;

        private Label AutoDiscoverlbl;

        private CheckBox prvTennant;

        private CheckBox PrvUseMapiOnly;

        private TextBox prvAdminEmailAddress;

        /// <summary>
        /// Written with the full namespace but names the same Label type as the other label fields.
        /// </summary>
        private System.Windows.Forms.Label label21;

        private CheckBox UseDirectDiscoverImport;

        private CheckBox UseDirectDiscoverExport;

        private GroupBox FolderFilterExportGroup;

        private Button StaticListSelect;

        private Button SelectFolderFromMailbox;

        private CheckBox FilterFolders;

        private CheckBox FFIncludeSubFolders;

        private CheckBox resetFF;

        private GroupBox FolderFilterGroupBox;

        private CheckBox FrmPstResetFilter;

        private CheckBox FrmPstIncludeSubFolders;

        private Button FrmPstStaticList;

        private Button FrmPstSelectFolders;

        private CheckBox FrmPstFilterFolders;

        private TabPage PublicFolderFrom;

        private GroupBox groupBox23;

        private Button pfHfcStopSync;

        private Button pfHfcStartSync;

        private Button pfSelectDestinationPf;

        private Label label23;

        private Label label22;

        private Button pfSourceRoot;

        private GroupBox PFStage2Group;

        private Button StartPfDataCopy;

        private RadioButton Wave15ImportPF;

        private Label NpfSourceFolderPath;

        private Label npfDestinationFld;

        /// <summary>
        /// Controls refer to ImageList images by index or key, so reordering the images changes
        /// what an index-based reference shows.
        /// </summary>
        private ImageList imageList1;

        private Button SkypHSync;

        private GroupBox groupBox25;

        private RichTextBox hsHsyncLogText;

        private GroupBox groupBox24;

        private GroupBox groupBox27;

        private RadioButton pfMigratePermissionsDisplayName;

        private RadioButton pfMigratePermissionsSMTPAddress;

        private CheckBox pfMigratePermissions;

        private GroupBox groupBox26;

        private RadioButton pfAddressReWriteDisabled;

        private RadioButton pfAddressReWriteEnable;

        private CheckBox pfUseDirectDiscover;

        private GroupBox pfSyncfirstGroup;

        private Label label24;

        /// <summary>
        /// Decimal Value bounded by the control's Minimum and Maximum, like the other numeric
        /// fields.
        /// </summary>
        private NumericUpDown pfSyncFirstItemsNumber;

        private CheckBox pfSyncFirst;

        private Label label25;

        private CheckBox pfUseThrottleSwitching;

        private CheckBox pfUseImpersonation;

        private GroupBox pfOptions;

        /// <summary>
        /// Same decimal Value and range rule as the other NumericUpDown fields.
        /// </summary>
        private NumericUpDown pfoLimitNum;

        private RadioButton pfoLimit;

        private RadioButton pfOUnlimited;

        private RadioButton FixContactItems;

        private Label label26;

        private Label pfDstFldCount;

        private Label pfSRCfolderCount;

        private Label label27;

        private CheckBox pfrGrantRights;

        private RadioButton pfrUseRemotePowershell;

        private RadioButton pfrUseEWS;

        private GroupBox groupBox22;

        private GroupBox MailEnabledFolderReport;

        private Button pfSRCFolderReportButton;

        private Label label28;

        private CheckBox pfrUseMapiandEWS;

        /// <summary>
        /// HelpProvider attaches help strings or topics to individual controls through its Set
        /// methods.
        /// </summary>
        private HelpProvider helpProvider1;

        private GroupBox ROHOptions;

        private CheckBox mbUseROH;

        private GroupBox pfrMailEnabledMigrate;

        private CheckBox pfrMigrateMailEnabled;

        private CheckBox ExportMapiOnly;

        private Label label29;

        private Button MailEnableReport;

        private CheckBox pfrSingleFolderFilter;

        private GroupBox dupDetect;

        private RadioButton PSTDupSource;

        private RadioButton PSTImpDupId;

        private RadioButton OnPremExportPublicFolder;

        private GroupBox PFExportGroupOptions;

        private Label pfExportRootLable;

        private Label label30;

        private CheckBox pfExportIncludeSubFolders;

        private Button SelectPFExport;

        private Button OpenLogSH;

        private RadioButton ExportPFOnlineToPst;

        private RadioButton ImportPSTToPublicFolder;

        private CheckBox frmPSTExcludeFolders;

        private Button frmPSTExcludeStaticListButton;

        private Button frmPSTExcludeSelectFoldersButton;

        private CheckBox frmPstResetFilterAfterAdd;

        private CheckBox frmPstExcludeSubFolders;

        private CheckBox exportExcludeSubFolders;

        private CheckBox exportResetFiltersAfterAdd;

        private Button exportSelectexcludeFolders;

        private Button ExportExcludeStaticList;

        private CheckBox exportExcludeFolders;

        private CheckBox importDelta;

        private TextBox GetMailboxCustomFilterTextBox;

        private RadioButton GetMailboxCustomFilterRadio;

        private RadioButton GetMailobxDiscMailboxOnlyRadio;

        private CheckBox authTABFilterGetMailbox;

        private CheckBox aoSkipAutoRemove;

        private CheckBox saTestMapiConnectivity;

        private CheckBox mbMigrateAutoComplete;

        private TabPage eDiscoveryTab;

        private GroupBox srcMailboxGroup;

        private Button eDscSelectMailbox;

        private Label eDscSelectedMailboxes;

        private TextBox eDscKQLText;

        private RadioButton eDiscoExport;

        private GroupBox eDiscoKeywordGroupBox;

        private DataGridView eDiscKeyWordStatsGView;

        private Button eDiscShowKeyWordStats;

        private Button eDiscPreviewItems;

        private GroupBox eDiscoveryPreviewGroupBox;

        private DataGridView eDiscPreviewView;

        private RadioButton eDscCustom;

        private Button eDiscQueryBuilder;

        private RadioButton eDiscBuild;

        private Button eDiscprvNext;

        private Button eDiscprvPrev;

        private Label label1;

        /// <summary>
        /// Decimal Value bounded by Minimum and Maximum, like the other NumericUpDown fields.
        /// </summary>
        private NumericUpDown eDiscPreviewItemsPageCount;

        private Button exExportToPST;

        private PictureBox CSVImportHelp;

        /// <summary>
        /// ToolTip component. Text is attached per control through SetToolTip and appears when the
        /// pointer hovers.
        /// </summary>
        private ToolTip ttCSVImportHelpTT;

        private PictureBox csvExportHelp;

        private RadioButton rbCopyMetaData;

        private TabPage MetaData;

        private Label mdSelectedMailboxLable;

        private Button mdSelectSourceMailbox;

        private GroupBox groupBox1;

        private CheckBox mdOWAAutoComplete;

        private CheckBox mdOWASignature;

        private CheckBox mdOutlookAutoComplete;

        private GroupBox groupBox3;

        private RichTextBox richTextBox1;

        private Label label3;

        private PictureBox pictureBox1;

        private RadioButton rbExportMetaData;

        private Button mdStartExport;

        private Button mdStopExport;

        private GroupBox mdExportGroupBox;

        private Label mdExportDirectoryVal;

        private Label mdExportDirectoryLabel;

        private Button mdSelectExportDirectory;

        private Label label31;

        private PictureBox pictureBox2;

        private GroupBox RateBox;

        private Label avRateItemVal;

        private Label avRatembVal;

        private Label avLablemin;

        private Label avLableMb;

        private RadioButton rbExportMetaDataOffice365;

        private Label FolderDataProcessedVal;

        private Label FolderSizeLable;

        private GroupBox ExportNotifications;

        private CheckBox ExportNotificationsEnabled;

        private TextBox ExportNotificationsText;

        private CheckBox ioMAPIOnlyUpload;

        private CheckBox pfExportUseEWSEnum;

        private RadioButton pfFilteredExport;

        private TabPage ImportSelect;

        private GroupBox isImportSource;

        private Button isSelectSource;

        private GroupBox isDetailsGroup;

        private Button TestNew;

        private Panel pstImportDetailsPanel;

        private Label pstImpTypeVal;

        private Label pstImpType;

        private Label pstFileSizeValue;

        private Label pstFileSizeLable;

        private Label pstFileNamelable;

        private Label pstFileNameVal;

        private Label pstNumbItems;

        private Label pstNumbFolders;

        private Label pstFolderNumberValue;

        private Label pstItemNumberValue;

        private GroupBox groupBox5;

        private Button isSelectDestination;

        private ToggleSwitch isExcludeFolders;

        private Label label33;

        private Label folderFilterLable;

        private ToggleSwitch isFolderFiltering;

        private PictureBox isCSVImportButton;

        private PictureBox isHistory;

        private DoubleButton isExcludeFolderDoubleButton;

        private DoubleButton isFolderFilterDoubleButton;

        private Label label35;

        private DoubleButton isTargetFolder;

        private Label label34;

        private DoubleButton isTargetStore;

        private GroupBox groupBox21;

        private Label isMailboxNameValue;

        private Label label32;

        private PictureBox isImportOptions;

        /// <summary>
        /// DataGridView whose rows, like every control's state here, must be changed on the UI
        /// thread.
        /// </summary>
        private DataGridView isDataGrid;

        private Button isRemoveFromQueue;

        private Button isAddToQueue;

        private System.Windows.Forms.Label label36;

        private ToggleSwitch isSkipDeleteItems;

        private PictureBox pictureBox3;

        private CheckBox UseClassic;

        private Label label37;

        /// <summary>
        /// Decimal Value bounded by Minimum and Maximum, so it needs a conversion before use as an
        /// integer.
        /// </summary>
        private NumericUpDown ioMaxMessageSize;

        private Label FldSizeVal;

        private Label fldSizeLable;

        /// <summary>
        /// Last control field of the form. Like the other controls, it is null until the form
        /// creates it.
        /// </summary>
        private Label demoLabel;
    }
}
