/*
 * Builds the lookup tables and folder paths used to match folders in a mailbox or PST store by
 * path, and opens an Exchange session. The Index methods turn a folder map into one keyed by
 * lowercased path. GetRDOFolderFromPath walks a backslash-separated path down from a root folder.
 * GetConstrainedRDOTree uses it to resolve a list of paths into an EntryID-keyed result, adding
 * ancestors or subfolders on request. GetRDOFolderTree and ProcessSubFolderTree recursively list a
 * store's visible folders. OnPremProfileCreate logs on with several fallbacks, and
 * LoadRedemptionDlls must run first to supply the RDOSession it uses.
 */
using System;
using System.Collections.Generic;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Redemption;
using System.IO;
using System.Reflection;

namespace NorraDor.RedemptionCode
{
    partial class RDOUtils
    {
        /// <summary>
        /// Inverts a path map: each value, lowercased, becomes the key and the original key becomes
        /// the value, so lookups ignore case. Two values that differ only in case make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        internal static Dictionary<string, string> IndexPSTFolders(Dictionary<string, string> pfFolders)
        {
            Dictionary<string, string> rtFolders = new Dictionary<string, string>();
            foreach (string folderpath in pfFolders.Keys)
            {
                rtFolders.Add(pfFolders[folderpath].ToLower() , folderpath);
            }

            return rtFolders;
        }

        /// <summary>
        /// Re-keys the same FolderSync objects by their lowercased FolderPath; the objects
        /// themselves are shared, not copied. A case-only clash between two paths throws on Add.
        /// </summary>
        internal static Dictionary<string, FolderSync> IndexPublicFolders(Dictionary<string, FolderSync> pfFolders)
        {
            Dictionary<string, FolderSync> rtFolders = new Dictionary<string, FolderSync>();
            foreach (string folderpath in pfFolders.Keys)
            {
                rtFolders.Add(pfFolders[folderpath].FolderPath.ToLower(), pfFolders[folderpath]);
            }

            return rtFolders;
        }

        internal static Dictionary<string, FolderSync> IndexPublicFoldersExport(Dictionary<string, FolderSync> pfFolders)
        {
            Dictionary<string, FolderSync> rtFolders = new Dictionary<string, FolderSync>();
            foreach (string folderpath in pfFolders.Keys)
            {
                // Changes the caller's FolderSync objects in place, so each call adds one more
                // leading backslash. For example, "Inbox\Sub" becomes "\Inbox\Sub", keyed as
                // "\inbox\sub".
                pfFolders[folderpath].FolderPath = "\\" + pfFolders[folderpath].FolderPath;
                rtFolders.Add(pfFolders[folderpath].FolderPath.ToLower(), pfFolders[folderpath]);
            }

            return rtFolders;
        }


        /// <summary>
        /// Name matching here is exact and case-sensitive, and the child loop does not stop at a
        /// match, so the last child with that name is kept. A path that yields only one segment
        /// after the split, such as "", returns the root itself.
        /// </summary>
        internal static RDOFolder GetRDOFolderFromPath1(string FolderPath, RDOFolder rtRootFolder,  bool trackError)
        {
            RDOFolder targetFolder = null;
            try
            {
                targetFolder = rtRootFolder;
                string[] sFolderPath = FolderPath.Split('\\');

                // Index 0 is skipped. For "\Inbox\Sub" the split gives "", "Inbox", "Sub", so only
                // "Inbox" and then "Sub" are looked up.
                for (int i = 1; i < sFolderPath.Length; i++)
                {
                    bool folderMissing = true;
                    foreach (RDOFolder Fl in targetFolder.Folders)
                    {
                        if (Fl.Name == sFolderPath[i])
                        {
                            targetFolder = Fl;
                            folderMissing = false;
                        }
                    }
                    if (folderMissing)
                    {
                        if (trackError)
                        {
                            MainForm.errorCount++;
                            Utils.DebugLog("##### Folder Not found in Mailbox Error : " + FolderPath, false);
                        }
                        // A missing segment returns null rather than the partial folder, so
                        // callers can tell a full match from a failed one.
                        targetFolder = null;
                        break;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // After an exception the method logs it and returns whatever targetFolder held at
                // that moment, which is the root or the last folder reached.
                Utils.DebugLog("FolderPath issues" + ex.Message, false);
            }

            return targetFolder;
        }

        /// <summary>
        /// Works like GetRDOFolderFromPath1, but the names are compared case-insensitively and the
        /// first matching row wins. Only the matching child is opened, through the session by its
        /// EntryID.
        /// </summary>
        internal static RDOFolder GetRDOFolderFromPath(string FolderPath, RDOFolder rtRootFolder, bool trackError)
        {
          
            RDOFolder targetFolder = null;
            try
            {
                targetFolder = rtRootFolder;
                string[] sFolderPath = FolderPath.Split('\\');

                // Each pass searches the children of the folder matched in the previous pass. A
                // segment that is not found ends the walk and returns null.
                for (int i = 1; i < sFolderPath.Length; i++)
                {
                    bool folderMissing = true;

                    // Reads only the display name, parent entry id and EntryID columns through a
                    // MAPI table query. Opening each folder to compare names costs more.
                    ADODB.Recordset foldersTable = (ADODB.Recordset)targetFolder.Folders.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x3001001F\",\"http://schemas.microsoft.com/mapi/proptag/0x0E090102\" from Folders");
                    while (!foldersTable.EOF) 
                    {
                        try
                        {
                            // Fields are indexed by the same quoted property names used in the
                            // SELECT, so the two strings must stay identical.
                            Object folderName = foldersTable.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x3001001F\""].Value;
                            Object parentEntryId = foldersTable.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x0E090102\""].Value;
                            Object entryID = foldersTable.Fields["EntryId"].Value;

                            if (folderName.ToString().ToLower() == sFolderPath[i].ToLower())
                            {
                                targetFolder = rtRootFolder.Session.GetFolderFromID(entryID.ToString());
                                folderMissing = false;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row that fails to read is logged and skipped; the search continues
                            // with the next row.
                            Utils.DebugLog("Error getting folder " + ex.Message, false);
                        }
                        finally
                        {
                            // Advancing in finally ensures a row that throws still moves the
                            // cursor. Without it the while loop would re-read the same row
                            // forever. On a match, break runs this too before leaving the loop.
                            foldersTable.MoveNext();
                        }
                        
                    }
                    if (folderMissing)
                    {
                        if (trackError)
                        {
                            MainForm.errorCount++;
                            Utils.DebugLog("##### Folder Not found error : " + FolderPath, false);
                        }
                        targetFolder = null;
                        break;
                    }

                    
                }

            }
            catch (Exception ex)
            {
                Utils.DebugLog("FolderPath issues" + ex.Message, false);
            }

            return targetFolder;
        }

        /// <summary>
        /// Resolves each path to a folder and returns EntryID -&gt; indexedFolders value. Every
        /// EntryID added must exist in indexedFolders, otherwise the lookup throws
        /// KeyNotFoundException. Paths that do not resolve are skipped, and are counted as errors
        /// only when trackError is set.
        /// </summary>
        internal static Dictionary<string, string> GetConstrainedRDOTree(List<string> Folders, RDOFolder rfRootFolder, Dictionary<string, string> indexedFolders, Boolean ReturnTree, Boolean IncludeSubFolders , bool trackError)
        {
            Dictionary<string, string> rtReturnVal = new Dictionary<string, string>();
            // entryIDs is shared across all paths in Folders, so IDs collected for earlier paths
            // are rechecked each time. The ContainsKey test below keeps them from being added
            // twice.
            List<string> entryIDs = new List<string>();
            foreach(string folder in Folders)
            {
                RDOFolder Targetfolder = GetRDOFolderFromPath(folder, rfRootFolder, trackError);
                if (Targetfolder != null)
                {
                    if (!rtReturnVal.ContainsKey(Targetfolder.EntryID))
                    {
                        entryIDs.Add(Targetfolder.EntryID);
                    }

                    if (ReturnTree)
                    {
                        RDOFolder RunningData = Targetfolder;
                        // The walk goes up from the target through Parent until it reaches the
                        // root's EntryID, so the root itself is never added. For target A\B\C the
                        // list holds C, B, A.
                        while (RunningData.EntryID != rfRootFolder.EntryID)
                        {
                            if (!entryIDs.Contains(RunningData.EntryID))
                            {
                                entryIDs.Add(RunningData.EntryID);
                            }
                            RunningData = RunningData.Parent;
                        }
                    }

                    // Iterating from the end adds the outermost ancestor first. For the list C, B,
                    // A the order is A, B, then C, so parents are inserted before their children.
                    for(int i = entryIDs.Count - 1; i >= 0; i--) 
                    {
                        if (!rtReturnVal.ContainsKey(entryIDs[i]))
                        {
                            rtReturnVal.Add(entryIDs[i], indexedFolders[entryIDs[i]]);
                        }
                        
                    }
                    

                    if (Targetfolder != null)
                    {
                        if (IncludeSubFolders)
                        {
                            // Runs after the ancestors are added and receives the same result
                            // dictionary, so whatever it adds follows the target's entry.
                            ProcessSubFolders(Targetfolder, rtReturnVal);
                        }
                    }
                }
            }
            return rtReturnVal;
        }


       /// <summary>
       /// Returns a map from slash-separated relative path to folder display name for the folders
       /// under the IPM root. Folders whose string field 907214878 equals "IPF.Configuration", or
       /// whose boolean field 284426251 is true, are left out together with all their subfolders.
       /// </summary>
       internal static Dictionary<string, string> GetRDOFolderTree(RDOStore pstStore)
        {
            Dictionary<string, string> rtReturnVal = new Dictionary<string, string>();
            // fldIndex maps EntryID to a path string and is passed to every recursive call. A
            // visible folder missing from it makes the lookup below throw.
            Dictionary<string, string> fldIndex = FolderFromPath(pstStore.IPMRootFolder, "", true);
            int fldCount = pstStore.IPMRootFolder.Folders.Count;

            // The Folders collection is read with 1-based indices, from 1 to Count inclusive.
            for (int i = 1; i <= fldCount; i++)
            {
                RDOFolder rdFolder = pstStore.IPMRootFolder.Folders[i];
                string messageClass = "";
                // The field is read as a string only when it is one; otherwise messageClass stays
                // "" and the folder is kept. The boolean check below follows the same pattern.
                if (rdFolder.get_Fields(907214878) is string)
                {
                    messageClass = rdFolder.get_Fields(907214878).ToString();
                }
                bool isSearch = false;
                if (rdFolder.get_Fields(284426251) is Boolean)
                {
                    isSearch = (Boolean)rdFolder.get_Fields(284426251);
                }

                if (messageClass != "IPF.Configuration" && !isSearch)
                {
                    // The first character of the indexed path is dropped and backslashes become
                    // slashes, so "\Inbox\Sub" becomes "Inbox/Sub". Two folders with the same path
                    // make Add throw.
                    rtReturnVal.Add(fldIndex[rdFolder.EntryID].ToString().Substring(1).Replace("\\", "/"), rdFolder.Name);
                    if (rdFolder.Folders.Count > 0)
                    {
                        ProcessSubFolderTree(fldIndex, rtReturnVal, rdFolder);
                    }
                }
            }

            return rtReturnVal;
        }

        /// <summary>
        /// Applies the same filter and key format as GetRDOFolderTree to one level, then recurses
        /// into each kept child that has subfolders. The depth is limited only by the folder tree.
        /// </summary>
        internal static void ProcessSubFolderTree(Dictionary<string, string> fldIndex, Dictionary<string, string> rtReturnVal, RDOFolder rdFolder)
        {
            int fldCount = rdFolder.Folders.Count;

            for (int i = 1; i <= fldCount; i++)
            {
                RDOFolder subRdFolder = rdFolder.Folders[i];

                string messageClass = "";
                if (subRdFolder.get_Fields(907214878) is string)
                {
                    messageClass = subRdFolder.get_Fields(907214878).ToString();
                }
                bool isSearch = false;
                if (subRdFolder.get_Fields(284426251) is Boolean)
                {
                    isSearch = (Boolean)subRdFolder.get_Fields(284426251);
                }

                if (messageClass != "IPF.Configuration" && !isSearch)
                {
                    rtReturnVal.Add(fldIndex[subRdFolder.EntryID].ToString().Substring(1).Replace("\\", "/"), subRdFolder.Name);
                    if (subRdFolder.Folders.Count > 0)
                    {
                        ProcessSubFolderTree(fldIndex, rtReturnVal, subRdFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Logs on with credentials of the form UserName@Domain, either over RPC/HTTP through
        /// ExchangeServerValue as the proxy or directly to that server. The returned session may be
        /// a different object produced by CreateExchangeProfile on the retry paths. Exceptions
        /// raised during those retries are not caught here.
        /// </summary>
        internal static RDOSession OnPremProfileCreate(RDOSession rdRDOSession, bool mbUseROH, string UserName, string Password, string Domain, string ExchangeServerValue, string MailboxName)
        {
            try
            {
                rdRDOSession.ExchangeConnectionProperties.Credentials_Password = Password;
                rdRDOSession.ExchangeConnectionProperties.Credentials_UserName = UserName + "@" + Domain;

                if (mbUseROH)
                {
                    Utils.DebugLog("Using ROH Profile", false);
                    
                    rdRDOSession.ExchangeConnectionProperties.UseROH = true;
                    rdRDOSession.ExchangeConnectionProperties.ROH_ProxyServer = (ExchangeServerValue);
                    rdRDOSession.ExchangeConnectionProperties.ROH_HttpFirstOnFast = true;
                    rdRDOSession.ExchangeConnectionProperties.ROH_HttpFirstOnSlow = true;
                    rdRDOSession.MAPITimeoutShort = false;

                    // With RPC/HTTP the server argument is empty, because the server is already
                    // set as ROH_ProxyServer above.
                    rdRDOSession.LogonExchangeMailbox(MailboxName, "");
                    rdRDOSession.Offline = false;

                    Utils.DebugLog("Current User " + rdRDOSession.CurrentUser.Name, false);
                }
                else
                {
                    rdRDOSession.LogonExchangeMailbox(MailboxName, ExchangeServerValue);
                }
                
                Utils.DebugLog("ExchangeServerName : " + rdRDOSession.ExchangeMailboxServerName, false);
            }
            catch (Exception ex)
            {
                if (MainForm.ApplicationStop)
                {
                    // A stop request turns any logon failure into this exception, so no retry
                    // runs.
                    throw new Exception("Application stop requested by user");
                }
                // The message is cut to its first 60 characters only for logging.
                if (ex.Message.Length > 60)
                {
                    Utils.DebugLog("First Logon attempt failed will retry " + ex.Message.Substring(0, 60), false);
                }
                else
                {
                    Utils.DebugLog("First Logon attempt failed will retry " + ex.Message, false);
                }
                // The session is logged off before any retry so the next attempt starts from a
                // logged-off session.
                if (rdRDOSession.LoggedOn)
                {
                    rdRDOSession.Logoff();
                }

                if (ExchangeServerValue.Contains("."))
                {
                    if (Regex.Match(ExchangeServerValue, @"\b(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})\b").Success)
                    {
                        Utils.DebugLog("Retry with IPMatch : ", false);
                        rdRDOSession = CreateExchangeProfile(rdRDOSession, null, MailboxName, UserName + "@" + Domain, Password, ExchangeServerValue, false);
                    }
                    else
                    {
                        try
                        {
                            // Keeps the text before the first dot as a short server name; for
                            // "host.domain" this gives "host".
                            string ExchangeServerValue1 = ExchangeServerValue.Substring(0, ExchangeServerValue.IndexOf('.'));
                            Utils.DebugLog("Retry with NetBios ServerName : " + ExchangeServerValue1, false);

                            rdRDOSession.ExchangeConnectionProperties.Credentials_Password = Password;
                            rdRDOSession.ExchangeConnectionProperties.Credentials_UserName = UserName + "@" + Domain;

                            rdRDOSession.LogonExchangeMailbox(MailboxName, ExchangeServerValue1);
                        }
                        catch
                        {
                            if (rdRDOSession.LoggedOn)
                            {
                                rdRDOSession.Logoff();
                            }
                            string IPAddress = "";

                            // Each IPv4 address found overwrites the previous one, so the last
                            // IPv4 address returned is used. IPv6 results are ignored, and a
                            // lookup failure propagates out of this method.
                            foreach (IPAddress I in (Dns.GetHostAddresses(ExchangeServerValue)))
                            {
                                if (I.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    IPAddress = I.ToString();
                                }
                            }

                            if (IPAddress != "")
                            {
                                Utils.DebugLog("Retry with IPAddress : " + IPAddress, false);
                                rdRDOSession = CreateExchangeProfile(rdRDOSession, null, MailboxName, UserName + "@" + Domain, Password, IPAddress, false);
                            }
                            else
                            {
                                Utils.DebugLog("Retry with ServerName : " + ExchangeServerValue, false);
                                rdRDOSession = CreateExchangeProfile(rdRDOSession, null, MailboxName, UserName + "@" + Domain, Password, ExchangeServerValue, false);
                            }
                        }

                    }
                }
                else
                {
                    // A name without a dot cannot be shortened or parsed as an address, so it goes
                    // straight to CreateExchangeProfile.
                    rdRDOSession = CreateExchangeProfile(rdRDOSession, null, MailboxName, UserName + "@" + Domain, Password, ExchangeServerValue, false);
                }
            }
            return rdRDOSession;
        }

        /// <summary>
        /// Must run before any session is used, because the loader's DLL locations have to be set
        /// before new_RDOSession is called. The paths are built by replacing "ExchangeMigrator.exe"
        /// in the running assembly's location. Under any other file name, Replace leaves the
        /// location unchanged.
        /// </summary>
        internal static RDOSession LoadRedemptionDlls()
        {
            string rootexepath = System.IO.Directory.GetDirectoryRoot(Assembly.GetExecutingAssembly().Location);
            
            // Set the path to redemption 32bit and 64bit dlls
            string redDLLLocation32Bit = Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe",  "ExRedemption.dll");
            string redDLLLocation64Bit = Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe",  "ExRedemption64.dll");

            // Both paths are set, so the same call works whichever DLL the loader chooses for the
            // running process.
            RedemptionLoader.DllLocation32Bit = redDLLLocation32Bit;
            RedemptionLoader.DllLocation64Bit = redDLLLocation64Bit;
            return RedemptionLoader.new_RDOSession();

        }
    }
}
