/*
 * Holds MainForm's process-wide state as public static fields: flags, counters, size limits,
 * paths, credentials-free server names and lookup collections. Because each field is static, every
 * MainForm instance and every thread reads and writes the same value. The file also defines a
 * certificate policy class and delegate types with the signatures needed to marshal calls through
 * Control.Invoke. It ends with parameterless private methods, each of which forwards to one of
 * three routines: auth, authmbImport or authSrcTnt.
 */
using System;
using NorraDor.Custom_Objects;
namespace NorraDor
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Data;
    using System.Threading;
    using System.Web.Services.Protocols;
    using System.Net.NetworkInformation;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    using System.Web;
    using System.IO;
    using System.Windows.Automation;
    using System.Runtime;
    using System.DirectoryServices;
    using Microsoft.Win32;    using Microsoft.Exchange.WebServices.Data;
    using System.ComponentModel;    using System.Drawing;    using System.Configuration;    using NorraDor.EWSProxy;
    using System.Management.Automation;
    using Util;
    using System.Net.Security;
    using Microsoft.Exchange.WebServices;


    public partial class MainForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// This flag, like RunCopyThread, has no initializer, so it starts as false, the default
        /// for bool. The fields carry no volatile modifier and no lock, so a write on one thread
        /// has no guaranteed visibility ordering for a reader on another.
        /// </summary>
        public static bool exitAuthTread;
        public static bool appExpired = false;
        public static bool ResetConn = false;
        public static bool ApplicationStop = false;
        public static bool RunCopyThread;
        public static bool DebugVer = false;
        public static bool pstNewInterface = true;


        public static bool MEBuild = false;
        public static bool MEBuildSourceKey = false;

        public static bool IsLicenced = false;
        public static CyleRiaLicense Licence = null;
        public static crawlFilter CrawlFilter = null;
        /// <summary>
        /// The counters here and further down are plain int or long statics. A read-modify-write
        /// such as ++ is not atomic, so concurrent increments from several threads can lose
        /// updates.
        /// </summary>
        public static int impQueue = 0;
        public static TreeNode TNRoot = null;
        public static int MaxMessageSizeLimit = 25;
        public static int ThrottleSwitchWait = 15;
        public static bool UseKeys = false;
        public static bool pfHFSyncLog = false;
        public static bool PauseUpload = false;
        public static bool isffIncludeSubFolder = true;
        public static bool isffExcludeSubFolder = true;
        public static bool ThrottleSwitchLastImp = false;
        public static int RateLimitMaxItems = 400;
        /// <summary>
        /// This class implements the ICertificatePolicy interface from System.Net. When the policy
        /// is installed, the framework calls CheckValidationResult once for each server certificate
        /// and uses the returned bool to accept or reject it.
        /// </summary>
        public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
        {
            public TrustAllCertificatePolicy()
            {
            }

            /// <summary>
            /// The parameter problem carries the validation error code the framework found for this
            /// certificate, and zero means no error. The ServicePoint, certificate and request
            /// arguments are not consulted.
            /// </summary>
            public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
            {
                // Acceptance therefore depends only on the error code. A certificate with no
                // reported problem (problem == 0) returns true and is accepted, and any non-zero
                // code returns false and is rejected.
                return problem == 0;
            }
        }


        /// <summary>
        /// This list is created empty when the type initializes, so callers can add items without a
        /// null check. It is shared by all threads like the other static collections.
        /// </summary>
        public static List<eDiscoveryQuery> eDiscoveryQuerys = new List<eDiscoveryQuery>();
        public static string HierSyncLog = "";
        /// <summary>
        /// The environment variable is read once, when the static fields initialize, so changing it
        /// later in the process has no effect. The ?? operator falls back only when the variable is
        /// absent (null), so a variable set to an empty string yields an empty server name rather
        /// than the default.
        /// </summary>
        public static string PSServerName = Environment.GetEnvironmentVariable("NORRADOR_PS_SERVER") ?? "outlook.office365.com/powershell-liveid";
        public static string AutoDiscoServerName = "autodiscover-s.outlook.com";
        public static string LicenceFileName = "";
        public static bool RunCopyProctectionThread = false;
        public static int MailboxCount = 0;
        public static String[] ItemIdStringPass = null;
        public static long ewsTime = 0;
        public static string PublicFolderRootAddress = "";
        public static int ThrottleErrorCount = 0;
        public static bool EnableThrottleRateDelay = false;
        public static long PSTSplitPoint = 20000;
        public static bool bitnesswarn = false;
        public static bool PstNoGrowthWarn = false;
        public static int errorCount = 0;
        public static string UPNDomain = "";
        public static int maxAddressRewrite = 0;
        public static bool uploadDelay = false;
        public static string OutlookVersionDetected = "";
        public static string OutlookHTTPProxy = "";
        public static string LargeUploadDirectory = "";
        public static Redemption.RDOMail sfSafeMail = null;
        public static bool Beta = false;
        public static bool Freebie = false;
        /// <summary>
        /// This is a fixed DateTime built from constants, not from the clock, so it is the same
        /// value on every run.
        /// </summary>
        public static DateTime BetaTimeOut = new DateTime(2012, 03, 01);
        public static string OnPremEWSURL = "";
        public static int Office365Version = 15;
        public static string cnCurrentGuid = "";
        public static bool StopThread = false;
        public static long PublicFolderTotalSize = 0;
        public static int BatchSize = 0;
        public static int StreamCount = 0;
        /// <summary>
        /// DateTime.Now is evaluated once, when the type's static initializers run, and not at each
        /// read. The value stays at that moment until some code assigns a new one.
        /// </summary>
        public static DateTime ResumeTime = DateTime.Now;
        public static bool LastDelImp = false;
        public static long ImpEWSTime = 0;
        public static long DelEWSTime = 0;
        public static long MAPITime = 0;
        /// <summary>
        /// Three size constants are defined here. LargeUploadThreshold is 3145728 (3 × 1048576),
        /// MaxMessageSize below is 20971520 (20 × 1048576), and MaxItemSizeUpload is 1048576. So
        /// the threshold is three times MaxItemSizeUpload and smaller than MaxMessageSize.
        /// </summary>
        public static int LargeUploadThreshold = 3145728;
        public static bool MapiUpload = false;
        public static int MaxMessageSize = 20971520;
        public static int StreamMax = 0;
        public static int MaxItemSizeUpload = 1048576;
        public static int BatchCount = 0;
        public static int overSizeCount = 0;
        public static string CurrentFolderName = "";
        public static long CurrentFolderDataProccessed = 0;
        public static long CurrentFolderItemCountCVal = 0;
        public static long CurrentFolderItemCountProcessedVal = 0;
        public static int dstFldCount = 0;
        public static bool exitWait = true;
        public static bool DirectoryLock = false;
        public static bool copyinProgress = false;
        public static bool CopyStartWarn = false;
        public static long TotalItemCount = 0;
        public static long ActualItemCount = 0;
        public static bool LargeUploadLogoff = false;
        public static bool SfBuild = true;
        /// <summary>
        /// Dictionary&lt;string, ...&gt; created without a comparer uses ordinal, case-sensitive
        /// key matching. Keys that differ only in letter case are stored as separate entries, and a
        /// null key throws ArgumentNullException.
        /// </summary>
        public static Dictionary<string, string> pfEmailAddressCache = new Dictionary<string, string>();
        public static Dictionary<String, string> sfSourcePublicFolder = new Dictionary<string, string>();
        public static Dictionary<string, GMMailbox> dmDestinationMailboxList = new Dictionary<string, GMMailbox>();
        public static List<GMMailbox> smSourceMailboxList = new List<GMMailbox>();
        public static String selectedMailbox = "";
        public static String selectedMailboxSize = "";
        public static String selectedMailboxmsExchangeVersion = "";
        public static String selectedArchiveSize = "";
        public static string selectedOnMicrosoftAddress = "";
        public static bool VersionWarn = false;
        public static bool SmallScreen = false;
        public static bool largewarn = false;
        /// <summary>
        /// The import and export queues are keyed by string, so adding an existing key with Add
        /// throws, while assigning through the indexer replaces the old entry.
        /// </summary>
        public static Dictionary<string, ImportQueueItem> pstImportList = new Dictionary<string, ImportQueueItem>();
        public static Dictionary<string, ExportQueueItem> pstExportList = new Dictionary<string, ExportQueueItem>();
        public static int QueueNumber = 0;
        /// <summary>
        /// This is an ordinary bool with no synchronization of its own. It does not lock
        /// pstImportList by itself; any exclusion depends on how other code reads and sets it.
        /// </summary>
        public static bool pstImportListLock = false;
        public static string ImportErrors = "";
        public static string ExportErrors = "";

        public static int MaxThreadCountNum = 6;
        public static bool RunMapiUploadThread = false;
        public static bool uploadThreadRun = false;
        public static int ThrottleDelaySleepTime = 150;

        /// <summary>
        /// A non-generic Hashtable stores keys and values as object, so value-type entries are
        /// boxed and reads need a cast. Adding a null key throws ArgumentNullException.
        /// </summary>
        public static Hashtable idProps = new Hashtable();
        public static string LogPath = "";
        public static bool UseDirectDiscover = false;

        public static string VerifyPath = "";
        public static bool PstIsSplit = false;
        public static string WorkingDirectory = "";
        public static string MailboxDn = "";
        public static string OverSizeDirectory = "";
        public static string PSTOverSizeDirectory = "";
        public static string ImportErrorsRoot = "";
        public static bool RunThreadOkay = false;
        public static string ExportErrorsRoot = "";
        public static string idImportDirectory = "";
        public static string WorkingDirectoryRoot = "";
        /// <summary>
        /// This list is created empty at type initialization and is shared by every caller.
        /// </summary>
        public static List<Thread> ProcessThreads = new List<Thread>();
        /// <summary>
        /// The writer starts as null, so it must be assigned before any write, or the call throws
        /// NullReferenceException.
        /// </summary>
        public static System.IO.StreamWriter _outboundMessageWriter = null;
        /// <summary>
        /// The event is constructed unsignaled (false), so WaitOne blocks until Set is called.
        /// After Set it stays signaled, releasing every waiter, until Reset is called.
        /// </summary>
        public static System.Threading.ManualResetEvent allDone = new System.Threading.ManualResetEvent(false);

        #region "Multithread usage"
        /// <summary>
        /// Each delegate type below matches the signature of a method that updates controls or runs
        /// work. A Windows Forms control may only be touched on the thread that created it, so a
        /// worker thread wraps such a method in one of these delegates and passes it to
        /// Control.Invoke or BeginInvoke to run it on the UI thread.
        /// </summary>
        delegate void AddGridRowDelegate(DataGridViewLinkColumn value, DataGridView dgView);

        delegate void BooleanUpdateDelegate(bool value);
        delegate void ClickOkayDelegate(InvokePattern ivPattern);
        delegate void ConvertAndUploadItemsDelegate(Hashtable prProcessItems, ImportQueueItem QueuetItem, Folder ewsFolder, ExchangeServiceBinding esExchangeServiceBinding, ExchangeService esExchangeService, bool TrackErrors, NetworkCredential ncCredentials, DateTime LastDiscover);
        delegate void DataTableParameterDelegate(System.Data.DataTable value);
        delegate void ExportCopyDelegate(Redemption.RDOFolder SourceFolder, string[] ItemIdString, Redemption.RDOFolder TargetFolder);
        delegate void MailboxesFromGalDelegate(string unUserName, string pnPassword, String SourceMailbox, bool AutoCachePassword);
        delegate void PSTImportThreadDelegate(Redemption.RDOSession rdRDOSession, String idImportDirectory);
        delegate void PSTNameParameterDelegate(string value, Label label);
        delegate void ProgressIntergerParameterDelegate(int value, ProgressBar pgBar);
        delegate void ProgressIntergerParameterDelegate1(int value);
        delegate void SelectPublicFolderDelegate();
        delegate void SelectPublicFolderEWSDelegate(String UserName, String Password, String EmailAddress);
        delegate void StatusStringParameterDelegate(String value);
        delegate void UpdateCursorDelegate(System.Windows.Forms.Cursor crs);
        delegate void UpdateCursorDelegateDateGrid(System.Windows.Forms.Cursor crs, DataGridView dgView);
        delegate void UpdateDataSource(DataTable value, DataGridView dgView);
        delegate void UpdateFinishedDataGrid(DataGridView dgView);

        delegate void UpdateWizardPageDelgate(TabPage value);
        delegate void UploadBatchDataDelegate(System.Net.NetworkCredential credential, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, String ImportErrors, bool largeUpload, bool TrackErrors, String GUID, ImportQueueItem QueuetItem);
        delegate void UploadDataDelegate(System.Net.NetworkCredential credential, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, byte[] baByteArray, Redemption.RDOMail rdoMail, String ImportErrors, bool largeUpload, bool TrackErrors);
        delegate void updateAuth(AutomationElement autoElement, string vnValue);
        delegate void updateCheckBoxDelegate(bool value, CheckBox btButton);
        delegate void updateGroupBoxText(string value, GroupBox gpGroupBox);
        delegate void updateGroupBoxVisablity(bool value, GroupBox gpGroupBox);

        #endregion




        /// <summary>
        /// Each wrapper from here to the end takes no arguments and only calls auth, authmbImport
        /// or authSrcTnt. This makes each one usable wherever a parameterless void method is
        /// required, such as a ThreadStart. Separate names give call sites distinct entry points
        /// while the work stays in the shared routine.
        /// </summary>
        private void AuthBackground()
        {
            auth();
        }

        private void AuthBackgroundRetry()
        {
            auth();
        }

        /// <summary>
        /// This wrapper and the other Import-prefixed ones call authmbImport rather than auth.
        /// </summary>
        private void ImportAuthRefreshList()
        {
            authmbImport();
        }

        /// <summary>
        /// This is the only wrapper that calls authSrcTnt.
        /// </summary>
        private void SourceTenantAuth()
        {
            authSrcTnt();
        }

        private void ImportAuthSourceRefreshList()
        {
            authmbImport();
        }

        private void ImportAuthSourceClick()
        {
            authmbImport();
        }

        private void AuthAccountMap()
        {
            auth();
        }

        private void ImportAuthTest()
        {
            authmbImport();
        }

        private void AuthRefreshMailboxes()
        {
            auth();
        }

        private void AuthForceAccessProblemNext()
        {
            auth();
        }

        private void AuthForceAccessProblem()
        {
            auth();
        }

        private void AuthRefreshPublicFolders()
        {
            auth();
        }

        private void AuthCreateOutlookProfile()
        {
            auth();
        }

        private void AuthOutlookSettings()
        {
            auth();
        }

        private void ImportAuthClickNext()
        {
            authmbImport();
        }

        private void AuthCreateDestinationMailboxList()
        {
            auth();
        }

        private void ImportAuthPstSourceCredentials()
        {
            authmbImport();
        }

        private void AuthRetry()
        {
            auth();
        }

        private void ImportAuthRetry()
        {
            authmbImport();
        }

        /// <summary>
        /// Like the other wrappers, this returns nothing and reports no outcome itself. Any result
        /// of authentication has to come from what auth records in shared state.
        /// </summary>
        private void AuthFinal()
        {
            auth();
        }
    }
}
