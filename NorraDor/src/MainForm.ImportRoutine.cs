/*
 * Runs a queue of imports (PST files, on-premises mailboxes or public folder trees) into Exchange
 * or Office 365 targets, handling one queue entry at a time from the main form. Each run first
 * resets shared form state: the upload queue, cookies, progress bars, log links and the address
 * maps. It also creates working, error and oversize directories under the user profile. For each
 * item it may check connectivity and grant full access through remote PowerShell, then opens a
 * per-item log as the shared Logwriter, connects to EWS through both the managed API and a proxy
 * binding, binds the destination root folder and hands off to ImportPSTFile. Status goes both to
 * the queue item and to column 6 of the pstImportdt row whose column 0 matches QueueNumber. At the
 * end the working files are deleted, unfinished rows become Aborted, the finished page is shown
 * and an HTML summary can be mailed.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using System.Globalization;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Net.Security;
using System.Runtime.InteropServices.ComTypes;
using System.Management.Automation;
using Microsoft.Exchange.WebServices.Data;
using Redemption;
using System.Collections.Concurrent;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.RemotePowerShell;
using NorraDor.Utilities;
using System.Runtime.InteropServices.Expando;
using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using MailboxStatistics = NorraDor.EWSProxy.MailboxStatistics;
using MessageBody = Microsoft.Exchange.WebServices.Data.MessageBody;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// Main import on Prem
        /// </summary>
        private void MainImportRoutineOnPrem2010(string unUserName, string pnPassword, bool Office365,
            string FilterString)
        {
            try
            {

                // The upload queue and cookie container are replaced on every run. SharedCookies
                // is later given to each proxy binding, so the EWS calls in one run share session
                // cookies.
                uploadThreadQueue = new List<UploadItemThread>();
                SharedCookies = new CookieContainer();
                var migrationstarted = DateTime.Now;
                LogLink = new Hashtable();
                // processedcount walks the queue's string keys "0", "1", "2" and so on, separately
                // from index. This lets the lookup loop below step over gaps in the key sequence.
                var processedcount = 0;

                // NumericUpDown.Value is a decimal, and its string form must parse as an int here.
                // If the text carried decimal places, int.Parse would throw and the run would end
                // in the outer catch before any item starts.
                BatchCount = int.Parse(BatchSizeNumeric.Value.ToString());
                StreamMax = int.Parse(MaxthreadBatch.Value.ToString());
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                // Caps concurrent connections per host at seven for the whole process. This covers
                // the autodiscover probe and the EWS calls.
                ServicePointManager.DefaultConnectionLimit = 7;


                // Idle service points are released after 5000 ms.
                ServicePointManager.MaxServicePointIdleTime = 5000;


                // Five upload bars start in the free pool. UsedProgBars holds, by string key, the
                // bars taken from that pool.
                freeProgBars = new List<ProgressBar>();
                UsedProgBars = new Dictionary<string, ProgressBar>();
                freeProgBars.Add(uploadProgressBar1);
                freeProgBars.Add(uploadProgressBar2);
                freeProgBars.Add(uploadProgressBar3);
                freeProgBars.Add(uploadProgressBar4);
                freeProgBars.Add(uploadProgressBar5);
                // Dictionary.Add throws on a key that is already present. These eight entries,
                // each starting at 0, therefore require idProps not to hold them when the run
                // starts.
                idProps.Add("190C", 0);
                idProps.Add("4100", 0);
                idProps.Add("3F00", 0);
                idProps.Add("4300", 0);
                idProps.Add("FB3F", 0);
                idProps.Add("F93F", 0);
                idProps.Add("F75F", 0);
                idProps.Add("FF0F", 0);
                // The callback, skip-resolution and address maps are created fresh, so nothing
                // cached in an earlier run carries into this one.
                CallbackDelegates = new Dictionary<string, object>();
                skSkipResolutionList = new Dictionary<string, string>();
                exAddressList = new Dictionary<string, string>();
                // startcleanup stays true for the whole run, and the outer finally sets it back to
                // false.
                startcleanup = true;
                lastcleanup = DateTime.Now;
                // The three timestamped paths each call DateTime.Now separately, so their suffixes
                // can differ if the second ticks between calls. The format has no separator
                // between day and hour. ImportErrors is reassigned per item below from
                // ImportErrorsRoot.
                ImportErrors =
                    Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\ImportErrors\\" +
                    DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");
                WorkingDirectory = Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\Working\\" +
                                   DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");
                OverSizeDirectory =
                    Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\OverSize\\" +
                    DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");

                errorCount = 0;


                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                // The callback replaces certificate validation for every connection in the
                // process. It accepts a server certificate only when the chain and name checks
                // report SslPolicyErrors.None.
                ServicePointManager.ServerCertificateValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                // The base folders are created level by level. Each Directory.Exists check makes a
                // rerun a no-op for folders that already exist.
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") +
                                              "\\Pridavex\\ExchangeMigrator");
                }
                if (
                    !Directory.Exists(Environment.GetEnvironmentVariable("userprofile") +
                                      "\\Pridavex\\ExchangeMigrator\\ImportErrors"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") +
                                              "\\Pridavex\\ExchangeMigrator\\ImportErrors");
                }
                if (
                    !Directory.Exists(Environment.GetEnvironmentVariable("userprofile") +
                                      "\\Pridavex\\ExchangeMigrator\\OverSize"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") +
                                              "\\Pridavex\\ExchangeMigrator\\OverSize");
                }
                // Windows paths are case-insensitive, so this lowercase "working" is the same
                // folder as the parent of WorkingDirectory.
                if (
                    !Directory.Exists(Environment.GetEnvironmentVariable("userprofile") +
                                      "\\Pridavex\\ExchangeMigrator\\working"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") +
                                              "\\Pridavex\\ExchangeMigrator\\working");
                }
                if (
                    !Directory.Exists(Environment.GetEnvironmentVariable("userprofile") +
                                      "\\Pridavex\\ExchangeMigrator\\Reports"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") +
                                              "\\Pridavex\\ExchangeMigrator\\Reports");
                }
                // The timestamped working folder is marked NotContentIndexed so content indexing
                // skips the temporary files written there. Any failure in this block is swallowed.
                // If the folder was never created, the Directory.GetFiles call after the loop
                // throws into the outer catch.
                if (!Directory.Exists(WorkingDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(WorkingDirectory);
                        var di = new DirectoryInfo(WorkingDirectory);
                        di.Attributes = FileAttributes.NotContentIndexed;
                    }
                    catch
                    {
                    }
                }

                if (!Directory.Exists(OverSizeDirectory))
                {
                    Directory.CreateDirectory(OverSizeDirectory);
                }
                if (
                    !Directory.Exists(Environment.GetEnvironmentVariable("userprofile") +
                                      @"\Pridavex\ExchangeMigrator\Logs"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\Logs");
                }
                // exMappings is rebuilt per run and shared by all items in that run.
                exMappings = new Dictionary<string, AddressItem>();

                // One pass per queue entry. The error and item counters reset at the start of each
                // pass, so every item's status reflects only its own errors.
                for (int index = 0; index < pstImportList.Count; index++)
                {
                    var grantedPermissions = false;
                    errorCount = 0;
                    var sped = DateTime.Now;
                    TotalItemCount = 0;
                    ActualItemCount = 0;
                    // For Office 365 targets a GET to autodiscover checks connectivity first. The
                    // URL comes from the NORRADOR_AUTODISCOVER_URL environment variable when it is
                    // set, otherwise from AutoDiscoServerName.
                    if (Office365)
                    {
                        var networkcredentials = new NetworkCredential(unUserName, pnPassword);

                        var connectivityRequest = (HttpWebRequest)WebRequest.Create(new Uri(Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? "https://" + AutoDiscoServerName + "/autodiscover/autodiscover.svc"));
                        connectivityRequest.Credentials = networkcredentials;
                        connectivityRequest.PreAuthenticate = true;
                        connectivityRequest.KeepAlive = true;
                        connectivityRequest.UnsafeAuthenticatedConnectionSharing = true;
                        connectivityRequest.UserAgent = "Upload Agent";
                        connectivityRequest.CookieContainer = new CookieContainer();
                        connectivityRequest.Method = "GET";
                        connectivityRequest.Headers.Add("Accept-Language:" + CultureInfo.CurrentCulture.Name);
                        // The timeout of 900000 ms is 15 minutes.
                        connectivityRequest.Timeout = 900000;
                        try
                        {
                            // Closing the response frees its pooled connection under the
                            // seven-connection limit.
                            var response = (HttpWebResponse)connectivityRequest.GetResponse();
                            response.Close();
                        }
                        catch (Exception e)
                        {
                            // A failed probe logs, sleeps for five minutes (300000 ms) and then
                            // carries on with the item. It does not probe again.
                            Utils.DebugLog("Connectivity issue " + e.Message + " wait 5 minutes and will try again", true);
                            Thread.Sleep(300000);
                        }
                    }
                    ImportQueueItem importitem = null;
                    // This loop advances processedcount until it hits an existing key. With keys
                    // "0" and "2", index 0 takes "0" and leaves processedcount at 1. Index 1 then
                    // misses "1", takes "2" and leaves it at 3.
                    while (importitem == null)
                    {
                        if (pstImportList.ContainsKey(processedcount.ToString()))
                            importitem = pstImportList[processedcount.ToString()];
                        processedcount++;
                    }
                    try
                    {
                        pstProccessedSized = 0;
                        var pstFileLocation = importitem.PSTFileName;
                        // An empty PSTFileName skips all processing for the entry and leaves its
                        // status unchanged. The grant-removal finally still runs.
                        if (pstFileLocation != "")
                        {
                            var logFile = "";
                            // Grid rows are matched by queue number in column 0, and their status
                            // lives in column 6.
                            foreach (DataRow item in pstImportdt.Rows)
                            {
                                if (item[0].ToString() == importitem.QueueNumber)
                                    item[6] = "Processing";
                            }
                            importitem.Status = "Processing";
                            var mailboxType = "";

                            // ImportType picks the log label, the error folder under
                            // ImportErrorsRoot and the log file name. A Mailbox import uses
                            // PSTFileName as it stands, which is the source mailbox here, for both
                            // the folder and the log name.
                            if (importitem.ImportType == "Mailbox")
                            {
                                mailboxType = "Import from On Premise Exchange";
                                ImportErrors = ImportErrorsRoot + "\\" + pstFileLocation;
                                if (!Directory.Exists(ImportErrors))
                                    Directory.CreateDirectory(ImportErrors);
                                logFile = Environment.GetEnvironmentVariable("userprofile") +
                                          "\\Pridavex\\ExchangeMigrator\\Logs\\" + pstFileLocation + "-" 
                                          + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") +
                                          ".log";
                            }
                            else if (importitem.ImportType == "PST")
                            {
                                mailboxType = "Import from PST file";
                                ImportErrors = ImportErrorsRoot + "\\" + Path.GetFileNameWithoutExtension(pstFileLocation);
                                if (!Directory.Exists(ImportErrors))
                                    Directory.CreateDirectory(ImportErrors);
                                logFile = Environment.GetEnvironmentVariable("userprofile") +
                                          "\\Pridavex\\ExchangeMigrator\\Logs\\" + Path.GetFileName(pstFileLocation) + "-"
                                          + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") +
                                          ".log";
                            }
                            else if (importitem.ImportType == "PublicFolder")
                            {
                                // Named after the chosen folder's own name, the last part of its path.
                                mailboxType = "Import from On Premise Public Folder Tree";
                                // For "Root\Sales\EMEA" this gives "EMEA". When the name has no
                                // backslash, LastIndexOf returns -1 and Substring(0) keeps the
                                // whole name.
                                string folderName = importitem.PublicFolderName.Substring(importitem.PublicFolderName.LastIndexOf('\\') + 1);
                                ImportErrors = ImportErrorsRoot + "\\" + folderName;
                                if (!Directory.Exists(ImportErrors))
                                    Directory.CreateDirectory(ImportErrors);
                                logFile = Environment.GetEnvironmentVariable("userprofile") +
                                          "\\Pridavex\\ExchangeMigrator\\Logs\\" + folderName + "-"
                                          + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") +
                                          ".log";
                            }

                            ImportFinishedGrid.DataSource = pstImportdt;
                            // The grid is rebound to the status table on every item, with the
                            // queue-number column hidden.
                            ImportFinishedGrid.Columns[0].Visible = false;

                            // Logwriter is shared state. It is closed and cleared here per item on
                            // normal completion; one left open by a failed item is closed here by
                            // the next item, or in the outer finally.
                            if (Logwriter != null)
                                Logwriter.Close();
                            // File.AppendText creates the log file if it is missing and appends if
                            // it exists.
                            TextWriter txtWritr = File.AppendText(logFile);
                            Logwriter = txtWritr;
                            Utils.DebugLog("Start Import : ", true);
                            Utils.DebugLog("Import type selected : " + mailboxType, false);
                            Utils.DebugLog("Outlook Version Detected : " + OutlookVersionDetected, false);
                            Utils.DebugLog("Username being used for Import : " + unUserName, false);
                            if (importitem.useEWSImpersonation)
                                Utils.DebugLog("Authentication Mode : EWS Impersonation", false);
                            else
                                Utils.DebugLog("Authentication Mode : Delegation", false);
                          
                            Utils.DebugLog("Migrator Version : " + Text, false);
                            // LogLink is created once per run. Hashtable.Add throws if the same
                            // queue number comes up twice in a run, and that item then ends in the
                            // per-item catch as Failed.
                            LogLink.Add(importitem.QueueNumber, logFile);

                            // grantedPermissions records whether the grant succeeded, so the
                            // per-item finally removes only access this code added. Office 365
                            // targets go through remote PowerShell with the archive flag, and
                            // on-premises targets go through the CAS server in casServerTextBox.
                            if (AutoGrantCheck.Checked)
                            {
                                try
                                {
                                    Utils.DebugLog("Checking Mailbox Permission for Import Account", false);
                                    if (Office365DestRadio.Checked)
                                        grantedPermissions = RemotePSUtils.GrantFullAccessOffice365(unUserName, pnPassword,
                                            importitem.PrimarySMTPAddress,
                                            importitem.useArchive, false);
                                    else
                                    {
                                        grantedPermissions = RemotePSUtils.GrantFullAccessOnPrem(unUserName, pnPassword,
                                            importitem.PrimarySMTPAddress,
                                            casServerTextBox.Text);
                                    }
                                }
                                catch (Exception g)
                                {
                                    // For EWS or MAPI being disabled, the code logs guidance and
                                    // throws a fresh exception of the same type. That exception
                                    // reaches the per-item catch, which marks the item Failed. Any
                                    // other grant error is only logged, and the import goes on
                                    // without the grant.
                                    if (g is EWSNotEnabledException || g is MAPINotEnabledException)
                                    {
                                        Utils.DebugLog(
                                            "##### - Either MAPI or EWS is not enabled on this mailbox for the Import to succeed both these protocols need to be enabled on the Mailbox",
                                            false);
                                        Utils.DebugLog(
                                            "##### - This may indicate you don't have a full licence assigned to this Mailbox, a KIOSK licence has been assigned or the protocols have been disabled",
                                            false);
                                        Utils.DebugLog(
                                            "##### - This can be verified using the Exchange Administration console in the Mailbox Features section for the user or using Get-CASMailbox",
                                            false);
                                        if (g is EWSNotEnabledException)
                                        {
                                            throw new EWSNotEnabledException("EWS not enabled on Mailbox");
                                        }
                                        if (g is MAPINotEnabledException)
                                        {
                                            throw new MAPINotEnabledException("MAPI not enabled on Mailbox");
                                        }
                                    }
                                    else
                                    {
                                        Utils.DebugLog("Problems in Remote Powershell permissions code " + g.Message,
                                            false);
                                    }
                                }
                            }

                            if (UseKeys)
                                Utils.DebugLog("Use keys for duplicate detection", false);
                            Utils.DebugLog("Connecting to Exchange Web Services for " + importitem.PrimarySMTPAddress, false);
                            ExchangeService service = null;
                            // The EWS connection is tried twice. After the first failure it waits
                            // 60 seconds, and a second failure goes to the per-item catch.
                            try
                            {
                                service = EWSUtils.GetExchangeService(unUserName, pnPassword,
                                    importitem.PrimarySMTPAddress, Office365,
                                    importitem.useEWSImpersonation);
                            }
                            catch
                            {
                                Thread.Sleep(60000);
                                service = EWSUtils.GetExchangeService(unUserName, pnPassword,
                                    importitem.PrimarySMTPAddress, Office365,
                                    importitem.useEWSImpersonation);
                            }
                            // The proxy binding copies the managed service's URL and credentials
                            // and reuses the run's cookies. It pins the request version to
                            // Exchange2010_SP1, uses a 15-minute timeout and sets X-AnchorMailbox
                            // so requests route to the target mailbox.
                            var esb = new EWSProxy.ExchangeServiceBinding();
                            esb.Url = service.Url.ToString();
                            esb.PreAuthenticate = true;
                            esb.RequestServerVersionValue = new EWSProxy.RequestServerVersion();

                            esb.RequestServerVersionValue.Version = EWSProxy.ExchangeVersionType.Exchange2010_SP1;
                            esb.Credentials = new NetworkCredential(unUserName, pnPassword);
                            esb.CookieContainer = SharedCookies;
                            esb.Timeout = 900000;
                            esb.XAnchorMailbox = importitem.PrimarySMTPAddress;
                            // With impersonation, the header names the target by primary SMTP
                            // address. The first assignment is replaced by eit a few lines down.
                            if (importitem.useEWSImpersonation)
                            {
                                esb.ExchangeImpersonation = new EWSProxy.ExchangeImpersonationType();
                                var eit = new EWSProxy.ExchangeImpersonationType();
                                var csit = new EWSProxy.ConnectingSIDType();
                                csit.Item = importitem.PrimarySMTPAddress;
                                csit.ItemElementName = EWSProxy.ItemChoiceType.PrimarySmtpAddress;
                                eit.ConnectingSID = csit;
                                esb.ExchangeImpersonation = eit;
                            }

                            // fold is the destination root that ImportPSTFile writes under. It
                            // stays null only if both bind attempts fail, and then the wrapping
                            // catch ends the item.
                            Folder fold = null;

                            try
                            {
                                // useArchive picks the archive root; a PublicFolderDestination
                                // binds the public folder chosen as DestinationId.
                                if (importitem.useArchive)
                                {
                                    // The label only feeds the log line. PublicFolderDestination
                                    // overrides Archive when both flags are set.
                                    var dtOutputFormat = "Mailbox";
                                    if (importitem.useArchive)
                                        dtOutputFormat = "Archive";
                                    if (importitem.PublicFolderDestination)
                                        dtOutputFormat = "Public folder";
                                    Utils.DebugLog("Import Target : " + dtOutputFormat, false);
                                    var gck = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot,
                                        new Mailbox(importitem.PrimarySMTPAddress));
                                    try
                                    {
                                        // Each bind gets one retry after a 60-second pause. A
                                        // second failure leaves this block through the wrapping
                                        // catch.
                                        fold = Folder.Bind(service, gck);
                                    }
                                    catch
                                    {
                                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                        Thread.Sleep(60000);
                                        fold = Folder.Bind(service, gck);
                                    }
                                }
                                else
                                {
                                    var dtOutputFormat = "Mailbox";
                                    if (importitem.useArchive)
                                        dtOutputFormat = "Archive";
                                    if (importitem.PublicFolderDestination)
                                        dtOutputFormat = "Public folder";
                                    Utils.DebugLog("Import Target : " + dtOutputFormat, false);
                                    // PublicFolders["DestinationId"] must hold a valid folder id
                                    // string when PublicFolderDestination is set. Otherwise the
                                    // target is the mailbox's top-of-information-store root.
                                    var gck = importitem.PublicFolderDestination ? new FolderId(importitem.PublicFolders["DestinationId"]) : new FolderId(WellKnownFolderName.MsgFolderRoot,
                                        new Mailbox(importitem.PrimarySMTPAddress));
                                    try
                                    {
                                        fold = Folder.Bind(service, gck);
                                    }
                                    catch
                                    {
                                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                        Thread.Sleep(60000);
                                        fold = Folder.Bind(service, gck);
                                    }
                                }
                                Utils.DebugLog("Cas Version : " + fold.Service.ServerInfo.ToString(), false);
                                // Expiry is checked against the server's HTTP Date header rather
                                // than the local clock. The check runs only when the build is
                                // licensed, the header is present and it parses.
                                DateTime outputTime;
                                if (IsLicenced && service.HttpResponseHeaders.ContainsKey("Date") &&
                                    DateTime.TryParse(service.HttpResponseHeaders["Date"], out outputTime))
                                {
                                    // When Freebie is false and ApplicationExpriy falls before the
                                    // server time, the thrown exception is re-wrapped below as a
                                    // binding problem, so the item is marked Failed.
                                    if (!Freebie && Licence.ApplicationExpriy < outputTime)
                                    {
                                        Utils.DebugLog(
                                            "The Application has expired on " +
                                            Licence.ValidEnd.ToLongDateString() +
                                            " please contact info@pridavex.com to obtain a new version of the Application",
                                            true);
                                        throw new Exception("Application has expired on " +
                                                            Licence.ValidEnd.ToShortDateString() + " ServerTime " +
                                                            outputTime.ToShortDateString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every failure in the binding block reaches the per-item catch
                                // with this prefix, including the expiry exception.
                                throw new Exception("Problems binding to Mailbox Root folder " + ex.Message);
                            }
                            // The server's major version is stored in shared state after a
                            // successful bind.
                            Office365Version = fold.Service.ServerInfo.MajorVersion;
                            try
                            {
                                // The on-premises mailbox and public folder sources go through the same folder walk as a PST.
                                if (importitem.ImportType == "PST" || importitem.ImportType == "PublicFolder" || FromExchange.Checked)
                                    ImportPSTFile(importitem, service, esb, fold, unUserName, pnPassword, Office365, FilterString);
                                else
                                {
                                var sourceservice = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                                sourceservice.Credentials = new NetworkCredential(src2010unUserName.Text, src2010pnPassword.Text);
                                sourceservice.Url = new Uri(OnPremEWSURL.Trim());

                                var sfid = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot,
                                    new Mailbox(importitem.PSTFileName));
                                var sourcefold = Folder.Bind(sourceservice, sfid);
                                Utils.DebugLog("Source UserName : " + src2010unUserName.Text, false);
                                Utils.DebugLog("Source CAS Version : " + sourceservice.ServerInfo.ToString(), false);
                                var fh = EWSUtils.GetFolderHierarchy(sourceservice, sfid);
                                EWSUtils.IndexEWSFolders(fh);
                                }
                            }
                            catch (Exception exfolder)
                            {
                                // An exception whose message contains "abort" in any case is
                                // dropped with no log or status change. The item then falls
                                // through to the status block below like any other.
                                if (!exfolder.Message.ToLower().Contains("abort"))
                                {
                                    var timetaken = DateTime.Now.Subtract(sped);
                                    // This COM error text gets its own bitness guidance. All other
                                    // messages are logged with the PST path.
                                    if (exfolder.Message.Contains("CO_E_WRONGOSFORAPP"))
                                    {
                                        Utils.DebugLog(
                                            "Mismatch in the bitness of the Exchange Migrator and Outlook.  The version of the Exchange Migrator you install should match the bitness level of Outlook and not the underlying OS",
                                            true);
                                        Utils.DebugLog(
                                            "To recifty this error check the version of Outlook your running (32 bit or 64 bit) and install the matching Exchange Migrator version",
                                            false);
                                    }
                                    else
                                    {
                                        Utils.DebugLog("Errors processing PST file " + pstFileLocation + " " + exfolder.Message,
                                                false);
                                    }
                                    // Marks the item Failed in both the grid table and the queue
                                    // item, which stops the status block below from overwriting
                                    // it.
                                    foreach (DataRow item in pstImportdt.Rows)
                                    {
                                        if (item[0].ToString() == importitem.QueueNumber)
                                            item[6] = "Failed";
                                    }
                                    importitem.Status = "Failed";
                                    // Elapsed minutes use Math.Round's default banker's rounding,
                                    // so 1.5 minutes reports as 2 and 2.5 also reports as 2.
                                    if (SendImportNotifications.Checked)
                                        SendNotification("Errors processing PST file " + pstFileLocation + " " + pstFileLocation,
                                            "Total Items processed " + TotalItemCount + " : in " +
                                            Math.Round((timetaken.TotalMinutes), 0) +
                                            " Minutes");
                                }

                            }

                            // Rows already Failed are left alone. Otherwise errorCount 0 gives
                            // "Successful" and errorCount 3 gives "3 Import errors ".
                            if (errorCount == 0)
                            {
                                foreach (DataRow item in pstImportdt.Rows)
                                {
                                    if (item[6].ToString() != "Failed")
                                    {
                                        if (item[0].ToString() == importitem.QueueNumber)
                                            item[6] = "Successful";
                                    }
                                }
                                if (importitem.Status != "Failed")
                                    importitem.Status = "Successful";
                            }
                            else
                            {
                                foreach (DataRow item in pstImportdt.Rows)
                                {
                                    if (item[6].ToString() != "Failed")
                                    {
                                        if (item[0].ToString() == importitem.QueueNumber)
                                            item[6] = errorCount + " Import errors ";
                                    }
                                }
                                if (importitem.Status != "Failed")
                                    importitem.Status = errorCount + " Import errors ";
                            }
                            // ImpQueueNumb holds the oversized item count as text. A nonzero count
                            // is prefixed onto the status, for example "2 OverSized
                            // Items;Successful", and the label is then reset to "0".
                            if (int.Parse(ImpQueueNumb.Text) != 0)
                            {
                                foreach (DataRow item in pstImportdt.Rows)
                                {
                                    if (item[6].ToString() != "Failed")
                                    {
                                        if (item[0].ToString() == importitem.QueueNumber)
                                            item[6] = ImpQueueNumb.Text + " OverSized Items;" + item[6];
                                    }
                                }
                                updatePSTLable("0", ImpQueueNumb);
                            }
                           
                            // A normally finished item resets errorCount and nulls Logwriter. The
                            // outer finally's error prompt therefore fires only when the last item
                            // never reached this point.
                            errorCount = 0;
                            txtWritr.Close();
                            txtWritr.Dispose();
                            Logwriter = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure not handled above, including rethrown EWS or MAPI errors and
                        // binding errors, marks the item Failed. The loop then moves on to the
                        // next entry.
                        Utils.DebugLog("Problems processing PST file " + ex.Message, true);

                        foreach (DataRow item in pstImportdt.Rows)
                        {
                            if (item[0].ToString() == importitem.QueueNumber)
                                item[6] = "Failed";
                        }
                        importitem.Status = "Failed";
                    }
                    finally
                    {
                        // The grant is removed only when this item added it. Office 365 removal
                        // can be turned off with aoSkipAutoRemove, but on-premises removal always
                        // runs. An exception here leaves the loop and goes to the outer catch, so
                        // the remaining items are not processed.
                        if (grantedPermissions)
                        {
                            if (Office365DestRadio.Checked)
                            {
                                if (!aoSkipAutoRemove.Checked)
                                    RemotePSUtils.RemoveFullAccessOffice365(unUserName, pnPassword, importitem.PrimarySMTPAddress);
                            }
                            else
                            {
                                RemotePSUtils.RemoveFullAccessOnPrem(unUserName, pnPassword, importitem.PrimarySMTPAddress,
                                   casServerTextBox.Text);
                            }
                        }

                    }

                }
                // Only top-level files in the working folder are deleted, and each failed delete
                // is ignored. Subfolders are left in place.
                foreach (var file in Directory.GetFiles(WorkingDirectory))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
                // The total comes from the TotalItemsProcessed label text, not from a local
                // counter.
                Utils.DebugLog("Finished import process : processed " + TotalItemsProcessed.Text + " Items", true);


            }
            catch (Exception ex)
            {
                // Any escaped error is only logged. The finally block below still marks unfinished
                // rows and shows the finished page.
                Utils.DebugLog("Unrecoverable error encounted " + ex.Message, false);
            }
            finally
            {
                startcleanup = false;
                // Logwriter is non-null here only if an item left it open, for example after an
                // escaped exception. The prompt shows LogPath when that item had errors.
                if (Logwriter != null)
                {
                    if (errorCount != 0)
                    {
                        MessageBox.Show(
                            "There where error processing some items check the following directory for messages that wheren't migrated " +
                            LogPath);
                    }
                    Logwriter.Close();
                    Logwriter.Dispose();
                }
                // Rows still Processing or Queued become Aborted. The status column is 5 when the
                // table has six columns and 6 otherwise.
                if (pstImportdt.Columns.Count == 6)
                {
                    foreach (DataRow item in pstImportdt.Rows)
                    {
                        if (item[5].ToString() != "Failed")
                        {
                            if (item[5].ToString() == "Processing")
                                item[5] = "Aborted";
                            if (item[5].ToString() == "Queued")
                                item[5] = "Aborted";
                        }
                    }
                }
                else
                {
                    foreach (DataRow item in pstImportdt.Rows)
                    {
                        if (item[6].ToString() != "Failed")
                        {
                            if (item[6].ToString() == "Processing")
                                item[6] = "Aborted";
                            if (item[6].ToString() == "Queued")
                                item[6] = "Aborted";
                        }
                    }
                }
                // The log link column is added only while the grid has 7 or 8 columns. The new
                // column is bound to the "Source" property.
                if (
                    (ImportFinishedGrid.Columns.Count == 7 || ImportFinishedGrid.Columns.Count == 8))
                {
                    AddGridRow(new DataGridViewLinkColumn
                    {
                        DataPropertyName = "Source",
                        HeaderText = "LogLink",
                        Width = 260,
                    }, ImportFinishedGrid);
                }


                // The finished tab is shown and its grid refreshed whether the run completed or
                // ended early.
                UpdateWizardPage(finishedTab);
                updateFinsihedGridImport(ImportFinishedGrid);
            }

            // This HTML summary is built after the finally and lists column 3 as the name and
            // column 6 as the result for every row. It is mailed only when notifications are
            // enabled.
            var failResults = new StringBuilder();
            failResults.Append("<style>BODY{background-color:white;} TABLE{border-width: 1px;   border-style: solid;   border-color: black;  border-collapse: collapse; } TH{border-width: 1px;   padding: 10px;   border-style: solid;   border-color: black; background-color:#66CCCC } TD{border-width: 1px;   padding: 2px;   border-style: solid;   border-color: black;   background-color:white } </style> ");
            failResults.AppendLine("<table><tr><th>PSTName</th><th>Results</th></tr>");
            foreach (DataRow itm in pstImportdt.Rows)
            {
                failResults.AppendLine("<tr><td>" + itm[3] + "</td><td>" + itm[6] + "</td></tr>");
            }
            failResults.Append("</table>");
            if (SendImportNotifications.Checked)
                SendNotification("All Imports Completed", failResults.ToString());
            // MailboxStats is replaced with a new Statistics object once the run is over.
            MailboxStats = new Custom_Objects.Statistics();
            // Back and Next are then updated through disableStopButton with true and false
            // respectively.
            disableStopButton(true, BackButton);
            disableStopButton(false, NextButton);
        }
    }
}
