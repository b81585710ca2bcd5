/*
 * Prepares the local working folders, data table layouts and import queue entries for mailbox
 * migration, and turns failures into log lines and warning dialogs. Several methods read or write
 * static state on MainForm: MailboxStats, TotalItemCount, pstProccessedSized, ApplicationStop,
 * IsLicenced and LicencedDomains. CalculateStatistics needs MailboxStats.StartTime and Last5Start
 * to be set before its first call. AddPSTToQueue returns null when the mailbox or PST name is
 * empty. AddFiltering writes to the item it is given as soon as either filter is enabled, so it
 * needs a non-null result from AddPSTToQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using NorraDor.Custom_Objects;
using NorraDor.Forms;
using NorraDor.Utilities;

namespace NorraDor.Migrator
{
    /// <summary>
    /// Holds no state of its own; every member except getLicenceKey1 is static and works on its
    /// arguments or on MainForm's static fields.
    /// </summary>
    internal class MigratorFactor
    {
        /// <summary>
        ///     Method used to create logging directories if not present
        /// </summary>
        /// <param name="WorkingDirectory"></param>
        internal static void SetupLogsExport(string WorkingDirectory)
        {
                // Each folder under the user profile is created only if it is missing, parents
                // before children. If the userprofile variable is unset, the null concatenates to
                // an empty string and the path becomes "\CyleRia" on the current drive.
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\ExportErrors"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\ExportErrors");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working\\Import"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working\\Import");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\Reports"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\Reports");
                }

                // The caller passes this working directory, so unlike the fixed tree above it can
                // be anywhere, including a relative path resolved against the process's current
                // directory.
                if (!Directory.Exists(WorkingDirectory))
                {
                    Directory.CreateDirectory(WorkingDirectory);
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\logs"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\logs");
                }
        }

        /// <summary>
        ///     Method used to create import working directory if not present on local machine
        /// </summary>
        internal static void SetupLogsImport()
        {
                // Builds the import-side tree. It shares the CyleRia, ExchangeMigrator, working
                // and Reports folders with SetupLogsExport, and adds ImportErrors and OverSize
                // instead of ExportErrors, working\Import and logs.
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\ImportErrors"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\ImportErrors");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\OverSize"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\OverSize");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\working");
                }

                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\Reports"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\CyleRia\\ExchangeMigrator\\Reports");
                }
        }

        /// <summary>
        ///     Method used to calculate mailbox stats
        /// </summary>
        internal static void CalculateStatistics()
        {
            // Updates the MailboxStats rates from the shared counters. It is meant to be called
            // repeatedly while a mailbox is being processed.
            try
            {
                //calculate stats
                TimeSpan TotalTime = DateTime.Now.Subtract(MainForm.MailboxStats.StartTime); //what is the time that has elapsed for this mailbox
                // Convert.ToInt32 rounds to the nearest whole number, with ties going to the even
                // number. So 0.4 minutes becomes 0, 0.5 becomes 0 and 1.5 becomes 2. No rates are
                // produced until about half a minute has passed.
                var TotalMinutes = Convert.ToInt32(TotalTime.TotalMinutes); // convert to int

                MainForm.MailboxStats.RunningMinutes = TotalMinutes; //set the running minutes of the mailbox

                // Both values must be positive, which keeps the divisions below from dividing by
                // zero minutes.
                if (MainForm.TotalItemCount > 0 && TotalMinutes > 0)
                {
                    //Calculate the average transfer rate
                    MainForm.MailboxStats.AverageTransferRateItems = Convert.ToInt32(MainForm.TotalItemCount / TotalMinutes);
                    // Size per minute goes through its string form into decimal, is divided by
                    // 1024 and rounded to two places. For example, 2,048,000 over 10 minutes gives
                    // 204,800, then 200.00. Both ToString and Parse use the current culture, so
                    // the round trip matches.
                    MainForm.MailboxStats.AverageTransferRateMB = Math.Round(decimal.Parse((MainForm.pstProccessedSized/TotalMinutes).ToString())/new decimal(1024), 2);

                    // Time since the current five-minute window began; the Last5 values are
                    // recalculated only once it passes five minutes.
                    TimeSpan Last5MinRate = DateTime.Now.Subtract(MainForm.MailboxStats.Last5Start);

                    if (Last5MinRate.TotalMinutes > 5)
                    {
                        //set the start date and time for the last 5 minutes
                        MainForm.MailboxStats.Last5Start = DateTime.Now;

                        //only take the stats if the items have increased in the last 5 minutes
                        var TotalItemCountChange = MainForm.TotalItemCount - MainForm.MailboxStats.Last5RateItems;

                        //Calculate the amount of data processed in last 5 minutes
                        var TotalItemSizeChange = MainForm.pstProccessedSized - MainForm.MailboxStats.Last5RateMB;

                        //set the startpoints for the last 5 minutes for the next writeback
                        if (TotalItemCountChange > 0)
                        {
                            // The baselines move forward only when the item count grew. The next
                            // window then measures change from this point.
                            MainForm.MailboxStats.Last5RateMB = MainForm.pstProccessedSized;
                            MainForm.MailboxStats.Last5RateItems = MainForm.TotalItemCount;
                            // Change since the last baseline is divided by TotalMinutes, the
                            // minutes since StartTime, not by the length of the window.
                            MainForm.MailboxStats.AverageTransferRateItemsLast5 = Convert.ToInt32(TotalItemCountChange/TotalMinutes);
                            MainForm.MailboxStats.AverageTransferRateMBLast5 = Convert.ToInt32(TotalItemSizeChange/TotalMinutes);

                        }
                        else
                        {
                            // When no items were added, both Last5 rates are reset to zero. The
                            // baselines stay put, so the next window compares against the same
                            // starting counts.
                            MainForm.MailboxStats.AverageTransferRateItemsLast5 = 0;
                            MainForm.MailboxStats.AverageTransferRateMBLast5 = 0;
                        }
                    }
                }
            }
            catch (Exception TransferStats)
            {
                // Any failure during the calculation, such as a parse or conversion overflow, is
                // only logged. Stats stay at their previous values and the caller is not
                // interrupted.
                Utilities.Utils.DebugLog("Stats errors : " + TransferStats.Message, false);
            }

        }

  

        /// <summary>
        ///     Method used to set the column names and types for the import data table
        /// </summary>
        /// <param name="pstImportdt"></param>
        /// <returns></returns>
        internal static DataTable PopulateImportColumns(DataTable pstImportdt)
        {

            // Only ref is typed as Int32; columns added without a type default to string. The same
            // table instance is changed and returned, so calling this twice on one table throws a
            // DuplicateNameException.
            pstImportdt.Columns.Add("ref", Type.GetType("System.Int32"));
            pstImportdt.Columns.Add("Type");
            pstImportdt.Columns.Add("DestinationMailbox");
            pstImportdt.Columns.Add("Source");
            pstImportdt.Columns.Add("Directory");
            pstImportdt.Columns.Add("Destination");
            pstImportdt.Columns.Add("Status");

            return pstImportdt;
        }

        /// <summary>
        ///     Method used to set the column names and types for the export data table
        /// </summary>
        /// <param name="pstExportdt"></param>
        /// <returns></returns>
        internal static DataTable PopulateExportColumns(DataTable pstExportdt)
        {
            // Adds the export layout to the caller's table and returns it. Every column except ref
            // is a string, so the flags ExportMailbox and ExportArchive are also held as text.
            pstExportdt.Columns.Add("ref", Type.GetType("System.Int32"));
            pstExportdt.Columns.Add("Mailbox");
            pstExportdt.Columns.Add("ExportMailbox");
            pstExportdt.Columns.Add("ExportArchive");
            pstExportdt.Columns.Add("FolderFilter");
            pstExportdt.Columns.Add("DestinationDirectory");

            return pstExportdt;
        }

        /// <summary>
        ///     Method used to run a connectivity check to office 365
        /// </summary>
        /// <param name="MigratorLogWriter"></param>
        /// <param name="AutoDiscoServerName"></param>
        /// <param name="unUserName"></param>
        /// <param name="pnPassword"></param>
        internal static void RunOffice365ConnectivityCheck(TextWriter MigratorLogWriter, string AutoDiscoServerName, string unUserName, string pnPassword)
        {
            // Sends one authenticated GET to the autodiscover endpoint to prove it can be reached,
            // and logs the attempt first.
            MigratorLogWriter.WriteLine("{0} {1}", DateTime.Now.ToString(), "Running Connectivity Check to AutoDiscover Endpoint");
            MigratorLogWriter.Flush();

            const string lcMethod = "GET";
            HttpWebRequest wpWebRequest;
            var cnNC = new NetworkCredential(unUserName, pnPassword);

                wpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? "https://" + AutoDiscoServerName + "/autodiscover/Services.wsdl"));
                wpWebRequest.Credentials = cnNC;
                // PreAuthenticate sends the credentials with later requests to the same URI.
                // KeepAlive and connection sharing let the connection be reused.
                wpWebRequest.PreAuthenticate = true;
                wpWebRequest.KeepAlive = true;
                wpWebRequest.UnsafeAuthenticatedConnectionSharing = true;
                wpWebRequest.UserAgent = "Upload Agent";
                wpWebRequest.CookieContainer = new CookieContainer();
                wpWebRequest.Method = lcMethod;
                wpWebRequest.Headers.Add("Accept-Language:" + System.Globalization.CultureInfo.CurrentCulture.Name);
                // 900000 ms is a 15-minute timeout for the request.
                wpWebRequest.Timeout = 900000;
                try
                {
                     // Only reachability matters, so the response is closed unread. An HTTP error
                     // status makes GetResponse throw a WebException, which goes to the catch
                     // below.
                     wpWebRequest.GetResponse().Close();
                }
                catch (Exception e)
                {
                    // The stop flag is checked before waiting, so a user stop ends the check with
                    // an exception instead of a five-minute sleep.
                    if (MainForm.ApplicationStop)
                    {
                        throw new Exception("Application stop requested by user");
                    }

                    MigratorLogWriter.WriteLine("Connectivity issue " + e.Message + " wait 5 minutes and will try again");
                    MigratorLogWriter.Flush();
                    Utilities.Utils.DebugLog("Connectivity issue " + e.Message + " wait 5 minutes and will try again", true);

                    // 300000 ms is five minutes. After the sleep the method returns normally, so
                    // any retry is left to the caller.
                    System.Threading.Thread.Sleep(300000);
                }
         
        }

        /// <summary>
        /// Reads the LicenceKeyPath value from the current user's registry key. It then loads that
        /// XML file, decrypts each Domain entry and adds it lowercased and trimmed to
        /// MainForm.LicencedDomains. If the key or value is absent, the licence dialog is shown
        /// modally instead.
        /// </summary>
        private void getLicenceKey1()
        {
            try
            {
                var key1 = new byte[24];
                var key2 = new byte[8];

                var ct1 = new Util.Encryption3(key1, key2);
      
                string sKeyPath = @"Software\CyleRia\ExchangeMigrator\";
                // The key is opened writable. An access failure there throws and is handled by the
                // catch at the end of the method.
                Microsoft.Win32.RegistryKey rLicensing = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKeyPath, true);
                if (rLicensing != null)
                {
                    object value = rLicensing.GetValue("LicenceKeyPath");

                    if (value != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        // IsLicenced becomes true as soon as the registry value exists, before the
                        // file is checked or any domain is read.
                        MainForm.IsLicenced = true;

                        if (File.Exists((string)value))
                        {
                            doc.Load((string) value);
                            // SelectNodes("Domains") on the document matches only a root element
                            // named Domains. Any other root yields no domains.
                            foreach (object domains in doc.SelectNodes("Domains"))
                            {
                                foreach (XmlElement childNode in ((XmlElement) domains).ChildNodes)
                                {
                                    string domainNode = childNode.Name;

                                    if (domainNode == "Domain")
                                    {
                                        MainForm.LicencedDomains.Add(ct1.Decrypt(childNode.InnerText.ToString())
                                            .ToLower().Trim(),0);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        LicenseForm lc = new LicenseForm();
                        lc.ShowDialog();
                    }

                }
                else
                {
                    LicenseForm lc = new LicenseForm();
                    lc.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // Any failure in reading the registry, loading the XML or decrypting is logged and
                // shown to the user; it is not rethrown.
                Utilities.Utils.DebugLog("Problems processing licensing information " + e.Message,false);
                MessageBox.Show("Problems processing licensing information " + e.Message);
            }
        }



        /// <summary>
        /// Returns a new Hashtable on each call, with six hex-string keys all set to 0, so callers
        /// can change their copy freely.
        /// </summary>
        internal static Hashtable LoadIdProps()
        {

            Hashtable parcerrSplitProps = new Hashtable
            {
                {"190C", 0},
                {"4100", 0},
                {"F75F", 0},
                {"90FF", 0},
                {"FF0F", 0},
                {"F90F", 0}

            };

            return parcerrSplitProps;
        }

        /// <summary>
        ///     Method used to process folder sizes from PSObject
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal static string GetFolderSize(PSObject obj)
        {
            // Stays "0" if the property is missing, the pattern finds no match or parsing fails,
            // because the empty catch swallows every error.
            string folderSize = "0";
            try
            {
                var folderSizeText = obj.Properties["FolderAndSubfolderSize"].Value.ToString();
                // The lookahead starts the match at the "(" and the greedy .* runs up to just
                // before "bytes". For "1.5 MB (1,572,864 bytes)" this matches "(1,572,864 ".
                var folderSizeBytestr= "(?=\\().*(?=bytes)";
                // After removing "(" and "," the text "1572864 " parses, because the default
                // integer style allows trailing spaces. Only commas are removed as separators.
                long folderSizeBytes = long.Parse(System.Text.RegularExpressions.Regex.Matches(folderSizeText, folderSizeBytestr)[0].Value.Replace("(", "").Replace(",", ""));
                
                if (folderSizeBytes > 0)
                {
                    // Integer division by 1048576 (1024 × 1024) truncates. 1,572,864 bytes gives
                    // "1", and anything under 1,048,576 bytes gives "0".
                    folderSize = (folderSizeBytes/1048576).ToString();
                }
            }
            catch (Exception)
            {
            }

            return folderSize;
        }

        /// <summary>
        ///     Method used to log and rethrow errors raised when MAPI or EWS is not enabled on a mailbox
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="Type"></param>
        internal static void ProcessEWSMAPInotEnabled(Exception exception, string Type)
        {
            // The three diagnostic lines are logged whatever the exception type, before the type
            // is checked.
            Utilities.Utils.DebugLog("##### - Either MAPI or EWS is not enabled on this mailbox for the " + Type + " to succeed both these protocols need to be enabled on the Mailbox", false);
            Utilities.Utils.DebugLog("##### - This may indicate you don't have a full licence assigned to this Mailbox, a KIOSK licence has been assigned or the protocols have been disabled", false);
            Utilities.Utils.DebugLog("##### - This can be verified using the Exchange Administration console in the Mailbox Features section for the user or using Get-CASMailbox", false);

            // A new exception of the same type is thrown with a fixed message. Any other exception
            // type falls through, and the method returns normally after logging.
            if (exception is EWSNotEnabledException)
            {
                throw new EWSNotEnabledException("EWS not enabled on Mailbox");
            }

            if (exception is MAPINotEnabledException)
            {
                throw new MAPINotEnabledException("MAPI not enabled on Mailbox");
            }
        }

        /// <summary>
        ///     Method used to get the Exchange version of a mailbox from the mailbox list
        /// </summary>
        /// <param name="SMTPAddress"></param>
        /// <param name="mbMailboxes"></param>
        /// <returns></returns>
        internal static long GetExchangeVersion(string SMTPAddress, List<GMMailbox> mbMailboxes)
        {
            // Stays 0 when no mailbox matches, so callers receive 0 for an unknown address.
            long exchangeVersion = 0;

            foreach (GMMailbox mailbox in mbMailboxes)
            {
                // The comparison ignores case through ToLower on both sides. The loop does not
                // stop at a match, so the last matching mailbox's version wins.
                if (mailbox.PrimarySMTPAddress.ToLower() == SMTPAddress.ToLower())
                {
                    exchangeVersion = mailbox.msExchVersion;
                }
            }

            return exchangeVersion;
        }

        /// <summary>
        ///     Method to get a list of threads to run each logon session to office 365
        /// </summary>
        /// <returns></returns>
        internal static List<System.Threading.Thread> GetUploadLogonSessions()
        {
            var Threads = new List<System.Threading.Thread>();

            for (int x = 1; x < 5; x++)
            {
            }
            return Threads;
        }

        internal static void GetLogonSessionOffice365()
        {
        }

        /// <summary>
        ///     Method used to verify both archive folder exists
        /// </summary>
        /// <param name="isTargetStore"></param>
        /// <param name="isMailboxNameValue"></param>
        /// <param name="dmDestinationMailboxList"></param>
        /// <param name="ArchiveCheck"></param>
        /// <returns></returns>
        internal static bool CheckArchive(DoubleButton isTargetStore, string isMailboxNameValue, Dictionary<string, GMMailbox> dmDestinationMailboxList, bool ArchiveCheck)
        {
            // The check runs only when the right toggle is set and a mailbox name was given;
            // otherwise ArchiveCheck is returned unchanged.
            if (isTargetStore.RightToggle && isMailboxNameValue != "")
            {
                foreach (GMMailbox mailboxToMigrate in dmDestinationMailboxList.Values)
                {
                    // Compares the name case-insensitively with every destination mailbox's
                    // primary address. A warning is raised for each match that has no archive
                    // enabled.
                    if (isMailboxNameValue.ToLower() == mailboxToMigrate.PrimarySMTPAddress.ToLower())
                    {
                        if (!mailboxToMigrate.ArchiveEnabled)
                        {
                            var wForm = new GenericWarning("No Archive warning", 300, 800, Utils.Messages.NoArchiveWarningImport(), true, true);
                            if (wForm.ShowDialog() == DialogResult.Cancel)
                            {
                                // Cancel on the warning turns the result off. Other answers leave
                                // the incoming value alone, so this method can clear ArchiveCheck
                                // but never set it.
                                ArchiveCheck = false;
                            }
                        }
                    }
                }

            }
            return ArchiveCheck;
        }

        /// <summary>
        ///     Method to add a psts to the queue
        /// </summary>
        /// <param name="ImportMailboxSMTP"></param>
        /// <param name="ImportMailboxOnMicrosoftSMTP"></param>
        /// <param name="PSTName"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="TargetArchive"></param>
        /// <param name="TargetPSTSubfolder"></param>
        /// <param name="SkipDeletedItems"></param>
        /// <param name="QueueNumber"></param>
        /// <param name="ioConfig"></param>
        /// <returns></returns>
        internal static ImportQueueItem AddPSTToQueue(string ImportMailboxSMTP, string ImportMailboxOnMicrosoftSMTP, 
            string PSTName, string UserName, string Password,bool TargetArchive, 
            bool TargetPSTSubfolder,bool SkipDeletedItems, int QueueNumber, ImportOptionsConfig ioConfig)
        {
            //add the import queue items to the queue
            ImportQueueItem NewQueueItem = null;

            // Both the mailbox address and the PST name must be non-empty. Otherwise the user is
            // told so, and null is returned for the caller to check.
            if (ImportMailboxSMTP != "" && PSTName != "")
            {
                NewQueueItem = new ImportQueueItem();
                NewQueueItem.ImportType = "PST";
                NewQueueItem.PrimarySMTPAddress = ImportMailboxSMTP;
                NewQueueItem.OnMicrosoftAddress = ImportMailboxOnMicrosoftSMTP;
                NewQueueItem.PSTFileName = PSTName;
                var pstFile = new FileInfo(PSTName);
                NewQueueItem.useEWSImpersonation = ioConfig.UseEWSImpersonation;
                NewQueueItem.useArchive = TargetArchive;
                NewQueueItem.usePSTRootName = TargetPSTSubfolder;
                // The credentials come straight from the username and password strings the caller
                // passed in.
                NewQueueItem.Credentials = new NetworkCredential(UserName,Password);
                // Copies the config's address-rewriting flag onto the item, true or false.
                if (ioConfig.UseAddressReWriting)
                {
                    NewQueueItem.useAddressReWrite = true;
                }
                else
                {
                    NewQueueItem.useAddressReWrite = false;
                }

                NewQueueItem.DontImportDeletedItems = SkipDeletedItems;
                // The numeric queue position is stored on the item as a string.
                NewQueueItem.QueueNumber = QueueNumber.ToString();

            }
            else
            {
                MessageBox.Show("Make sure you select a Mailbox and PST file");
            }

            return NewQueueItem;
        }

        /// <summary>
        ///     Method to add filtering to queued items
        /// </summary>
        /// <param name="ImportQueueItem"></param>
        /// <param name="FilterConfig"></param>
        /// <returns></returns>
        internal static ImportQueueItem AddFiltering(ImportQueueItem ImportQueueItem, FilterConfig FilterConfig)
        {

            //enable folder exclusion
            if (FilterConfig.ExcludeEnabled)
            {
                // The config's lists are copied into new lists, so later edits to FilterConfig do
                // not reach the queued item. When exclusion is disabled, the item's ExcludeFolders
                // is left as it was.
                ImportQueueItem.ExcludeFolders = new List<string>();
                ImportQueueItem.ExcludeSubFolders = FilterConfig.ExcludeIncludeSubFolders;

                foreach (var excludeFolder in FilterConfig.ExcludeFolders)
                {
                    ImportQueueItem.ExcludeFolders.Add(excludeFolder);
                }
            }

            //enable folder filtering
            if (FilterConfig.FilterEnabled)
            {
                // Switches on folder filtering and copies the include list. The same instance is
                // changed and returned to the caller.
                ImportQueueItem.FilterFolders = true;
                ImportQueueItem.FolderFilterIncludeSubfolders = FilterConfig.FilterIncludeSubFolders;
                ImportQueueItem.Folders = new List<string>();

                foreach (var folder in FilterConfig.IncludeFolders)
                {
                    ImportQueueItem.Folders.Add(folder);
                }
            }

            return ImportQueueItem;
        } 


        /// <summary>
        ///     Method used to process MAPI exceptions during import
        /// </summary>
        /// <param name="Exception"></param>
        internal static void ProcessPSTException(Exception Exception)
        {
            // Chooses the warning by searching the exception message for fixed substrings. The
            // checks run in order: corrupt store, password-protected file, catastrophic failure,
            // no access.
            var exception = Exception.Message;
            // Makes sure at most one dialog is shown. A message containing both
            // MAPI_E_CORRUPT_STORE and MAPI_E_NO_ACCESS shows only the corrupt-PST warning.
            bool ExceptionDisplayed = false;

            if (exception.Contains("MAPI_E_CORRUPT_STORE"))
            {
                if (!ExceptionDisplayed)
                {

                    GenericWarning gwWindow = new GenericWarning("Corrupt PST warning", 210, 800, Utils.Messages.PSTCorrupted(), true, true);
                    gwWindow.ShowDialog();
                    ExceptionDisplayed = true;
                }
            }

            // The password warning needs both substrings, so MAPI_E_FAILONEPROVIDER alone falls
            // through to the generic warning.
            if (exception.Contains("MAPI_E_FAILONEPROVIDER") && exception.Contains("Outlook Data File"))
            {
                if (!ExceptionDisplayed)
                {

                    GenericWarning gwWindow = new GenericWarning("PST password warning", 170, 800, Utils.Messages.PSTPasswordProtected(), true, true);
                    gwWindow.ShowDialog();
                    ExceptionDisplayed = true;
                }
            }
            if (exception.Contains("Catastrophic failure"))
            {
                if (!ExceptionDisplayed)
                {

                    GenericWarning gwWindow = new GenericWarning("Corrupt PST warning", 210, 800, Utils.Messages.PSTCorrupted(), true, true);
                    gwWindow.ShowDialog();
                    ExceptionDisplayed = true;
                }
            }

            if (exception.Contains("MAPI_E_NO_ACCESS"))
            {
                if (!ExceptionDisplayed)
                {

                    GenericWarning gwWindow = new GenericWarning("PST File access warning", 200, 800, Utils.Messages.PSTFileAccess(), true, true);
                    gwWindow.ShowDialog();
                    ExceptionDisplayed = true;
                }
            }

                // The generic warning appears only when none of the specific checks above matched.
                if (!ExceptionDisplayed)
                {

                    GenericWarning gwWindow = new GenericWarning("Generic PST warning", 300, 800, Utils.Messages.GenericPSTWarning(), true, true);
                    gwWindow.ShowDialog();
                    ExceptionDisplayed = true;
                }
        }
    }
}
