using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Utilities;
using NorraDor.RedemptionCode;
using Redemption;
using NorraDor.Custom_Objects;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Data.OleDb;
using System.Data;
using NorraDor.Utilities.EWS_FTSParser;
using System.Collections;

namespace NorraDor.EWSCode
{
    /// <summary>
    /// A class with no fields. Every member is static except the EWSProxy permission builders near
    /// the end, which can only be called on an instance.
    /// </summary>
    class EWSUtils
    {
        /// <summary>
        /// Asks the Autodiscover SOAP endpoint on MainForm.AutoDiscoServerName for the user's
        /// external EWS URL, user DN and mailbox DN. Unlike GetExchangeVersion, SCP lookup is off,
        /// so only this fixed URL is tried. A redirection is followed only when adAutoDiscoCallBack
        /// accepts it as HTTPS. The same credentials object is used for every Autodiscover request
        /// this service makes.
        /// </summary>
        internal static void GetStoreSettings(string unUserName, string pnPassword, string emEmailAddress)
        {
            AutodiscoverService dscService = new AutodiscoverService(ExchangeVersion.Exchange2010_SP1);
            dscService.Url = new Uri(" https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.svc");
            dscService.Credentials = new NetworkCredential(unUserName, pnPassword);
            dscService.EnableScpLookup = false;
            dscService.RedirectionUrlValidationCallback = adAutoDiscoCallBack;
            dscService.PreAuthenticate = true;
            // KeepAlive false makes each Autodiscover request open its own connection instead of
            // reusing a pooled one.
            dscService.KeepAlive = false;

            GetUserSettingsResponse response = dscService.GetUserSettings(emEmailAddress,
                     UserSettingName.ExternalEwsUrl,
                     UserSettingName.UserDN,
                     UserSettingName.MailboxDN);
        }
        /// <summary>
        /// Walks a backslash path below rfRootFolder one display name at a time and returns the
        /// folder at its end, or null. The path is expected to start with two backslashes. For
        /// example "\\Inbox\Sub" splits into "", "", "Inbox", "Sub", so the walk begins at index 2.
        /// Each matched folder becomes the search root for the next segment, so the name must match
        /// a direct child at every level.
        /// </summary>
        internal static Folder FolderFromPath(ExchangeService esExchangeService, String fpFolderPath, Folder rfRootFolder)
        {
            Folder fsFolder = null;
            int startOfPath = 2;
            // When the lowercased path contains "\\publicfolderroot\", the caller's root is
            // replaced by a freshly bound public folder root, and the walk starts at index 3 so
            // that the marker segment is skipped when it comes first, as in
            // "\\publicfolderroot\A\B".
            if (fpFolderPath.ToLower().Contains(@"\\publicfolderroot\"))
            {
                startOfPath = 3;
                rfRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, WellKnownFolderName.PublicFoldersRoot);
            }
            // When the path contains "\\non_ipm_subtree\", the walk starts from the parent of the
            // current root. This test runs after the public folder test, so if both markers appear
            // the parent of the public folder root is used.
            if (fpFolderPath.ToLower().Contains(@"\\non_ipm_subtree\"))
            {
                startOfPath = 3;
                rfRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, rfRootFolder.ParentFolderId);
            }
            // Both extended properties are requested on every matched folder, so the returned
            // Folder already carries its size and path property without another Bind.
            ExtendedPropertyDefinition messageSize = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            String[] folders = fpFolderPath.Split('\\');

            Folder currentFolder = rfRootFolder;

            // Once currentFolder becomes null the walk stops, so a missing or empty segment
            // anywhere in the path gives null.
            for (int idx = startOfPath; idx < folders.Length; idx++)
            {
                // For example "\\Inbox\" ends in an empty element, so it yields null even though
                // Inbox exists.
                if (folders[idx].Length != 0)
                {
                    // FolderView(1) asks for one folder. If two siblings share a display name,
                    // only the one the server returns first is followed. Equality is evaluated by
                    // the server.
                    FolderView ffifolderview = new FolderView(1);
                    PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);

                    props.Add(messageSize);
                    props.Add(folderPathProp);
                    ffifolderview.PropertySet = props;
                    SearchFilter sffilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[idx]);
                    FindFoldersResults ffiresults = esExchangeService.FindFolders(currentFolder.Id, sffilter, ffifolderview);
                    // TotalCount is the server's count of matches, so zero means that no direct
                    // child of currentFolder has that name.
                    if (ffiresults.TotalCount == 0)
                    {
                        Console.WriteLine("Folder Not Found");
                        currentFolder = null;
                        break;
                    }
                    else
                    {
                        currentFolder = ffiresults.Folders[0];
                    }
                }
                else
                {
                    Console.WriteLine("Folder Not Found");
                    currentFolder = null; ;
                    break;
                }
            }
            if (currentFolder != null)
            {
                // When no segment follows the start index, currentFolder is still the root. For
                // example "\x" splits into two elements, the loop body never runs, and this
                // UniqueId comparison turns the result into null, so callers never receive the
                // root itself from this method.
                if (rfRootFolder.Id.UniqueId == currentFolder.Id.UniqueId)
                {
                    fsFolder = null;
                }
                else
                {
                    fsFolder = currentFolder;
                }
            }
            else
            {
                fsFolder = null;
            }
            return fsFolder;
        }
        /// <summary>
        /// Returns one item from a shallow search of pfProcessFolder, or null when there is nothing
        /// to find. With Unread set, null also means that no item passed the filter. Only the item
        /// id and DateTimeReceived are loaded, so callers must Bind or Load the item before reading
        /// other properties. No sort order is set on the view, so which item is returned follows
        /// the server's default ordering.
        /// </summary>
        internal static Item GetLastItem(ExchangeService esExchangeService, Folder pfProcessFolder, Boolean Unread)
        {
            Item lastItem = null;
            // ItemView(1) limits the result to a single item. Shallow traversal searches the items
            // of pfProcessFolder itself, not its soft-deleted items.
            ItemView view = new ItemView(1);
            view.Traversal = ItemTraversal.Shallow;
            PropertySet propOptions = new PropertySet(BasePropertySet.IdOnly);
            propOptions.Add(ItemSchema.DateTimeReceived);
            view.PropertySet = propOptions;
            FindItemsResults<Item> emails;
            if (Unread)
            {
                // With Unread set, the search keeps only items whose integer extended property
                // with tag 3591 equals 0. Without Unread, every item in the folder qualifies.
                SearchFilter unReadItems = new SearchFilter.IsEqualTo(new ExtendedPropertyDefinition(3591, MapiPropertyType.Integer), 0);
                emails = pfProcessFolder.FindItems(unReadItems, view);
            }
            else
            {
                emails = pfProcessFolder.FindItems(view);
            }
            // The count can only be 0 or 1, because the view asks for one item.
            if (emails.Items.Count == 1)
            {
                lastItem = emails.Items[0];
            }
            return lastItem;
        }
        /// <summary>
        /// Returns every folder below fiFolderId (deep traversal) in one FindFoldersResults,
        /// fetched 1000 at a time and merged into the first page's Folders collection. Each folder
        /// carries the extended properties added below, and later code depends on them:
        /// IndexEWSFolders reads folderPathProp, FilterHidden reads hiddenProp, and other callers
        /// read sizes, counts and keys. Folders whose folderType equals 2 or whose class is
        /// IPF.Configuration are left out of the general request.
        /// </summary>
        internal static FindFoldersResults GetFolderHierarchy(ExchangeService esExchangeService, FolderId fiFolderId)
        {
            FindFoldersResults ffiresults = null;
            // 1000 is the page size, not a limit on the result. The paging loop at the end fetches
            // the remaining pages.
            FolderView ffifolderview = new FolderView(1000);
            ffifolderview.Traversal = FolderTraversal.Deep;
            
            PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);

            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            ExtendedPropertyDefinition folderType = new ExtendedPropertyDefinition(0x3601, MapiPropertyType.Integer);
            ExtendedPropertyDefinition messageSize = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageSize = new ExtendedPropertyDefinition(0x669B, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageCount = new ExtendedPropertyDefinition(0x6640, MapiPropertyType.Integer);
            ExtendedPropertyDefinition sourceKey = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            ExtendedPropertyDefinition entryID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            // Loaded so that FilterHidden can later drop folders where this boolean is true.
            ExtendedPropertyDefinition hiddenProp = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
            
            props.Add(messageSize);
            props.Add(deletedMessageSize);
            props.Add(deletedMessageCount);
            props.Add(folderType);
            props.Add(folderPathProp);
            props.Add(entryID);
            props.Add(sourceKey);
            props.Add(hiddenProp);

            // The integer folderType property is compared with the string "2". The Not below
            // removes the folders where it equals 2.
            SearchFilter ccFilter = new SearchFilter.IsEqualTo(folderType, "2");
            SearchFilter.IsEqualTo ipmConfigFilter = new SearchFilter.IsEqualTo(FolderSchema.FolderClass, "IPF.Configuration");
            SearchFilter auditFilter = new SearchFilter.IsNotEqualTo(FolderSchema.DisplayName, "Audits");

            SearchFilter ccFilterNot = new SearchFilter.Not(ccFilter);

            SearchFilter IpmConfigNot = new SearchFilter.Not(ipmConfigFilter);

            // The two Not filters are combined with And, so a folder is kept only when it is
            // neither of folderType 2 nor of exact class IPF.Configuration.
            SearchFilter.SearchFilterCollection andfilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
            andfilter.Add(ccFilterNot);
            andfilter.Add(IpmConfigNot);
            
            SearchFilter sffilter = andfilter;
            ffifolderview.PropertySet = props;
            try
            {
                // FolderName is set only on FolderIds built from a WellKnownFolderName. For an id
                // built from a unique id string it is null and this test is false, so the general
                // filter applies. The first request for the two recoverable items roots instead
                // excludes only folders whose display name is "Audits".
                if (fiFolderId.FolderName == WellKnownFolderName.RecoverableItemsRoot || fiFolderId.FolderName == WellKnownFolderName.ArchiveRecoverableItemsRoot)
                {
                    ffiresults = esExchangeService.FindFolders(fiFolderId, auditFilter, ffifolderview);
                }
                else
                {
                    ffiresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
                }
            }
            catch
            {
                // Any failure of the first request, whatever its cause, gets one retry after 5000
                // ms. A second failure propagates to the caller unchanged.
                System.Threading.Thread.Sleep(5000);
                if (fiFolderId.FolderName == WellKnownFolderName.RecoverableItemsRoot || fiFolderId.FolderName == WellKnownFolderName.ArchiveRecoverableItemsRoot)
                {
                    ffiresults = esExchangeService.FindFolders(fiFolderId, auditFilter, ffifolderview);
                }
                else
                {
                    ffiresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
                }
            }

            // Each page's count advances the offset. With 2350 matching folders, the first call
            // returns 1000 with MoreAvailable set. The loop then asks from offsets 1000 and 2000,
            // receives 1000 and 350, and stops when MoreAvailable is false, leaving all 2350 in
            // ffiresults.Folders.
            if (ffiresults.MoreAvailable)
            {
                ffifolderview.Offset += ffiresults.Folders.Count;
                FindFoldersResults extraresults;
                do
                {
                    extraresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
                    foreach (Folder fn in extraresults.Folders)
                    {
                        ffiresults.Folders.Add(fn);
                    }
                    ffifolderview.Offset += extraresults.Folders.Count;
                } while (extraresults.MoreAvailable);
            }
            return ffiresults;
        }
        /// <summary>
        /// Builds a public folder tree by recursion rather than deep traversal. Each call lists the
        /// direct children of fiFolderId, and for every child that has subfolders it calls itself
        /// and appends the returned subtree. pfFolders limits only the first level: a child is
        /// expanded only when its lowercased display name is a key, and null expands everything. In
        /// the returned list each parent comes before its descendants, which is the order the index
        /// methods need to build paths from parents.
        /// </summary>
        internal static FindFoldersResults GetPublicFolderHierarchy(ExchangeService esExchangeService, FolderId fiFolderId, Dictionary<String, String> pfFolders)
        {
            FindFoldersResults ffiresults = null;
            FolderView ffifolderview = new FolderView(1000);
            // Shallow traversal lists only direct children; depth comes from the recursive calls
            // below.
            ffifolderview.Traversal = FolderTraversal.Shallow;

            PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            ExtendedPropertyDefinition folderType = new ExtendedPropertyDefinition(0x3601, MapiPropertyType.Integer);
            ExtendedPropertyDefinition messageSize = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageSize = new ExtendedPropertyDefinition(0x669B, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageCount = new ExtendedPropertyDefinition(0x6640, MapiPropertyType.Integer);
            ExtendedPropertyDefinition entryID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            ExtendedPropertyDefinition contentCount = new ExtendedPropertyDefinition(0x3602, MapiPropertyType.Integer);
            ExtendedPropertyDefinition sourceKey = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            ExtendedPropertyDefinition pidTagAttributeHidden = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);

            // TotalCount, contentCount and the hidden flag are requested here along with the
            // sizes, keys and path used by GetFolderHierarchy.
            props.Add(FolderSchema.TotalCount);
            props.Add(messageSize);
            props.Add(deletedMessageSize);
            props.Add(deletedMessageCount);
            props.Add(folderType);
            props.Add(folderPathProp);
            props.Add(entryID);
            props.Add(sourceKey);
            props.Add(contentCount);
            props.Add(pidTagAttributeHidden);

            // Only the folderType filter applies here; configuration folders are not excluded as
            // they are in GetFolderHierarchy.
            SearchFilter sffilter = new SearchFilter.Not(new SearchFilter.IsEqualTo(folderType, "2"));

            ffifolderview.PropertySet = props;
            try
            {
                ffiresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
            }
            catch
            {
                System.Threading.Thread.Sleep(5000);
                // Same retry rule as GetFolderHierarchy: one retry after 5000 ms, then any failure
                // propagates.
                ffiresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
            }
            // Subtrees of the first page are gathered apart and appended only after the loop,
            // because adding to ffiresults.Folders while enumerating it would break the
            // enumeration.
            List<Folder> childFolders = new List<Folder>();
            foreach (Folder fn in ffiresults.Folders)
            {
                // Folders with no subfolders are not searched, which saves one request per leaf
                // folder.
                if (fn.ChildFolderCount > 0)
                {
                    Boolean startChildHierarchy = false;
                    // Keys of pfFolders must already be lowercase, because only the display name
                    // is lowercased before the lookup.
                    if (pfFolders != null)
                    {
                        if (pfFolders.ContainsKey(fn.DisplayName.ToLower()))
                        {
                            startChildHierarchy = true;
                        }
                    }
                    else
                    {
                        startChildHierarchy = true;
                    }
                    //Only get hierarchy for folders under processed folders.
                    if (startChildHierarchy)
                    {
                        // The recursive call passes null for pfFolders, so every descendant of a
                        // selected folder is included whatever its name.
                        FindFoldersResults childresults = EWSUtils.GetPublicFolderHierarchy(esExchangeService, fn.Id, null);
                        foreach (Folder childfn in childresults.Folders)
                        {
                            childFolders.Add(childfn);
                        }
                    }
                }
            }
            int firstLevelCount = ffiresults.Folders.Count;
            foreach (Folder fn in childFolders)
            {
                ffiresults.Folders.Add(fn);
            }

            // The offset is the count of first-level folders taken before child folders were
            // appended. Later pages are enumerated from that position.
            if (ffiresults.MoreAvailable)
            {
                // If the first page holds 1000 folders and their subtrees add 40 more,
                // ffiresults.Folders has 1040 entries, but the next page is still requested from
                // offset 1000.
                ffifolderview.Offset += firstLevelCount;
                FindFoldersResults extraresults;
                do
                {
                    // Each folder from a later page is appended before its subtree, so the
                    // parent-before-children order also holds across pages.
                    extraresults = esExchangeService.FindFolders(fiFolderId, sffilter, ffifolderview);
                    foreach (Folder fn in extraresults.Folders)
                    {
                        ffiresults.Folders.Add(fn);

                        if (fn.ChildFolderCount > 0)
                        {
                            Boolean startChildHierarchy = false;
                            if (pfFolders != null)
                            {
                                if (pfFolders.ContainsKey(fn.DisplayName.ToLower()))
                                {
                                    startChildHierarchy = true;
                                }
                            }
                            else
                            {
                                startChildHierarchy = true;
                            }
                            //Only get hierarchy for folders under processed folders.
                            if (startChildHierarchy)
                            {
                                FindFoldersResults childresults = EWSUtils.GetPublicFolderHierarchy(esExchangeService, fn.Id, null);
                                foreach (Folder childfn in childresults.Folders)
                                {
                                    ffiresults.Folders.Add(childfn);
                                }
                            }
                        }
                    }
                    // Only the server's page count advances the offset; the appended subtrees are
                    // not counted.
                    ffifolderview.Offset += extraresults.Folders.Count;
                } while (extraresults.MoreAvailable);
            }
            return ffiresults;
        }
        /// <summary>
        /// Runs a one-result FindFolders for a direct child of rtRootFolder whose display name
        /// equals fldName. Any exception from that call is caught and discarded.
        /// </summary>
        internal static Boolean FolderExists(ExchangeService esExchangeService, Folder rtRootFolder, String fldName)
        {
            Boolean exists = false;
            try
            {
                SearchFilter sffilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, fldName);
                FolderView ffifolderview = new FolderView(1);
                rtRootFolder.FindFolders(sffilter, ffifolderview);
            }
            catch
            {
            }
            return exists;
        }
        /// <summary>
        /// Removes, in place, each folder whose hidden boolean extended property was loaded and is
        /// true, logging its display name. Folders fetched without that property in their property
        /// set are never removed, for example those from GetFilteredFolderHierarchy.
        /// </summary>
        internal static void FilterHidden(FindFoldersResults ffResults)
        {
            ExtendedPropertyDefinition hiddenProp = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
            // Walks from the end so that a removal does not shift entries still to be visited.
            // With five folders and index 3 hidden, removing it moves index 4 to index 3, which
            // the loop has already passed.
            for (int idx = ffResults.Folders.Count - 1; idx != -1; idx--)
            {
                Object fnFolder =  null;
                // TryGetProperty returns false when the property was not requested or is absent,
                // and the is-Boolean test guards the cast that follows.
                if ((ffResults.Folders[idx].TryGetProperty(hiddenProp, out fnFolder)) && (fnFolder is Boolean) && ((Boolean)fnFolder == true))
                {
                    Utils.DebugLog("Hidden Mailbox Folder " + ffResults.Folders[idx].DisplayName, false);
                    ffResults.Folders.Remove(ffResults.Folders[idx]); 
                }
            }

        }
        /// <summary>
        /// Runs one deep FindFolders below fiFolderId with the caller's filter, asking for up to
        /// 10000 folders in a single page. There is no paging loop, so callers get that first page,
        /// with MoreAvailable telling them whether more exist. No folder path property is loaded,
        /// so IndexEWSFolders can place these folders only through their parent chain.
        /// </summary>
        internal static FindFoldersResults GetFilteredFolderHierarchy(ExchangeService esExchangeService, FolderId fiFolderId, SearchFilter sfSearchFilter)
        {
            FolderView ffifolderview = new FolderView(10000);
            ffifolderview.Traversal = FolderTraversal.Deep;
            PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);

            ExtendedPropertyDefinition messageSize = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageSize = new ExtendedPropertyDefinition(0x669B, MapiPropertyType.Long);
            ExtendedPropertyDefinition deletedMessageCount = new ExtendedPropertyDefinition(0x6640, MapiPropertyType.Integer);

            props.Add(messageSize);
            props.Add(deletedMessageSize);
            props.Add(deletedMessageCount);
            ffifolderview.PropertySet = props;

            return esExchangeService.FindFolders(fiFolderId, sfSearchFilter, ffifolderview);
        }
        /// <summary>
        /// Returns an ExchangeService ready for calls against the mailbox of emEmailAddress, or
        /// throws. With Office365Radio set, the EWS URL comes from the Autodiscover SOAP endpoint
        /// on MainForm.AutoDiscoServerName; otherwise the library's own AutodiscoverUrl search
        /// derives it from the address. Both paths follow only HTTPS redirects. Every failure,
        /// including the one raised for a missing ExternalEwsUrl, is rethrown as a new Exception
        /// whose message starts "problems connecting to Exchange Web Services".
        /// </summary>
        internal static ExchangeService GetExchangeService(String unUserName, String pnPassword, String emEmailAddress, Boolean Office365Radio, Boolean Impersonation)
        {
            ExchangeService esExchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);

            try
            {
                // The same credentials serve both the Autodiscover lookup and all later EWS calls
                // on this service.
                esExchangeService.Credentials = new NetworkCredential(unUserName, pnPassword);
                esExchangeService.PreAuthenticate = true;
                // The cookie container is the static MainForm.SharedCookies, so every service
                // built here shares cookies. The item hash methods replace that static container
                // after a 401, and services built after that receive the new one.
                esExchangeService.CookieContainer = MainForm.SharedCookies;
                esExchangeService.KeepAlive = false;
                // Timeout is in milliseconds: 300000 is five minutes per request.
                esExchangeService.Timeout = 300000;
                if (Office365Radio)
                {
                    // Uses the same fixed endpoint, disabled SCP lookup and HTTPS-only redirect
                    // check as GetStoreSettings, but requests only ExternalEwsUrl.
                    AutodiscoverService dscService = new AutodiscoverService(ExchangeVersion.Exchange2010_SP2);
                    dscService.Url = new Uri(" https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.svc");
                    dscService.Credentials = new NetworkCredential(unUserName, pnPassword);
                    dscService.EnableScpLookup = false;
                    dscService.RedirectionUrlValidationCallback = adAutoDiscoCallBack;
                    dscService.PreAuthenticate = true;
                    dscService.KeepAlive = false;

                    GetUserSettingsResponse response = dscService.GetUserSettings(emEmailAddress,
                               UserSettingName.ExternalEwsUrl);
                    // A Settings count of zero is treated as failure. The server's ErrorMessage,
                    // when present, is logged with a licensing hint, and an exception is thrown;
                    // the catch below then wraps it.
                    if (response.Settings.Count >= 1)
                    {
                        // ExternalEwsUrl is the only setting requested, so it is the one value
                        // read and cast to a string here.
                        String value = (String)response.Settings[UserSettingName.ExternalEwsUrl];
                        esExchangeService.Url = new Uri(value);
                    }
                    else
                    {
                        if (response.ErrorMessage != null)
                        {
                            Utils.DebugLog(response.ErrorMessage, false);
                        }
                        Utils.DebugLog("##### Issue detected with Office365 license for the Mailbox being accessed, ensure a full license is assigned to the Mailbox being accessed. Mailboxes that are using Kiosk licenses are not supported.", false);
                        throw new Exception("AutoDiscover Failed for user " + emEmailAddress + " with username " + unUserName);
                    }

                }
                else
                {
                    // AutodiscoverUrl sets esExchangeService.Url itself, using adAutoDiscoCallBack
                    // to vet any redirection.
                    esExchangeService.AutodiscoverUrl(emEmailAddress, adAutoDiscoCallBack);
                }

                // With Impersonation set, later calls act as emEmailAddress, identified by its
                // SMTP address, using the logged-on credentials.
                if (Impersonation)
                {
                    ImpersonatedUserId id = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, emEmailAddress);
                    esExchangeService.ImpersonatedUserId = id;
                }
                Utils.DebugLog("Connected to CAS Server : " + esExchangeService.Url.ToString(), false);
                // The anchor header is added only after the URL is known. resolveName,
                // resolveNameSMTP and SearchGALEWS take it off for directory lookups and put it
                // back afterwards.
                esExchangeService.HttpHeaders.Add("X-AnchorMailbox", emEmailAddress);
            }
            catch (Exception ex)
            {
                Boolean unauthorized = ex.Message.ToLower().Contains("unauthorized");
                throw new Exception(@"problems connecting to Exchange Web Services " + ex.Message);
            }
            return esExchangeService;
        }
        /// <summary>
        /// Returns the major version of the user's Client Access server as reported by
        /// Autodiscover, or 0 when anything fails, because every exception is caught. No URL is set
        /// and SCP lookup is enabled, so the library locates the Autodiscover endpoint from the
        /// address and from Active Directory service connection points where available.
        /// </summary>
        internal static int GetExchangeVersion(string unUserName, string pnPassword, string emEmailAddress)
        {
            int MajorServerVersion = 0;
            try
            {
                AutodiscoverService dscService = new AutodiscoverService(ExchangeVersion.Exchange2010_SP2);
                dscService.Credentials = new NetworkCredential(unUserName, pnPassword);
                dscService.EnableScpLookup = true;
                dscService.RedirectionUrlValidationCallback = adAutoDiscoCallBack;
                dscService.PreAuthenticate = true;
                dscService.KeepAlive = false;

                GetUserSettingsResponse response = dscService.GetUserSettings(emEmailAddress,
                           UserSettingName.CasVersion
                           );
                if (response.Settings.Count >= 1)
                {
                    String value = (String)response.Settings[UserSettingName.CasVersion];
                    MajorServerVersion = Int32.Parse(value.Substring(0, 2));
                }
                else
                {
                    if (response.ErrorMessage != null)
                    {
                        Utils.DebugLog(response.ErrorMessage, false);
                    }
                }
            }
            catch
            {
                
            }
            return MajorServerVersion;
        }
        /// <summary>
        /// Finds, anywhere below rfRootFolder, the folder whose PublicStrings string property
        /// "pstEntryID" equals SyncEntryID, the tag CreateSyncRoot writes with a PST folder's
        /// EntryID. It returns the first match, or null when no folder carries that tag. The Sync
        /// methods use it to find the EWS copy of a PST folder's parent.
        /// </summary>
        internal static Folder FindPSTImportFolder(String SyncEntryID, ExchangeService esExchangeService, Folder rfRootFolder)
        {
            Folder lPSTRoot = null;
            // The property is a named string in the PublicStrings set, so it is addressed by name
            // instead of by a numeric tag. CreateSyncRoot and the SyncFull methods write it with
            // the same name and type, which is what lets this filter match.
            SearchFilter.IsEqualTo sfSearchFilter = new SearchFilter.IsEqualTo(new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstEntryID", MapiPropertyType.String), SyncEntryID);
            FolderView view = new FolderView(1000);
            view.Traversal = FolderTraversal.Deep;

            // One request with one page of up to 1000 matches is made, and only the first folder
            // returned is used.
            FindFoldersResults findResultsFolders = esExchangeService.FindFolders(rfRootFolder.Id, sfSearchFilter, view);
            if (findResultsFolders.Folders.Count > 0)
            {
                lPSTRoot = findResultsFolders.Folders[0];
            }
            return lPSTRoot;
        }
        /// <summary>
        /// Returns the first direct child of rfRootFolder whose display name equals fnFoldername,
        /// or null. Only one level is searched, and the name comparison is done by the server.
        /// </summary>
        internal static Folder FindExistingFolder(string fnFoldername, ExchangeService esExchangeService, Folder rfRootFolder)
        {
            Folder lPSTRoot = null;
            FolderView view = new FolderView(1000);
            view.Traversal = FolderTraversal.Shallow;
            SearchFilter.IsEqualTo sfSearchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, fnFoldername);
            FindFoldersResults findResultsFolders = esExchangeService.FindFolders(rfRootFolder.Id, sfSearchFilter, view);
            if (findResultsFolders.Folders.Count > 0)
            {
                lPSTRoot = findResultsFolders.Folders[0];
            }
            return lPSTRoot;        
        }

        /// <summary>
        /// Looks only at direct children of rfRootFolder that are tagged with SyncEntryID in
        /// "pstEntryID", and returns the one whose display name starts with snStoreName, or null.
        /// </summary>
        internal static Folder FindPSTImportFolderRoot(String SyncEntryID, ExchangeService esExchangeService, Folder rfRootFolder, String snStoreName)
        {
            Folder lPSTRoot = null;
            SearchFilter.IsEqualTo sfSearchFilter = new SearchFilter.IsEqualTo(new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstEntryID", MapiPropertyType.String), SyncEntryID);
            FolderView view = new FolderView(1000);
            view.Traversal = FolderTraversal.Shallow;
            FindFoldersResults findResultsFolders = esExchangeService.FindFolders(rfRootFolder.Id, sfSearchFilter, view);
            // The loop does not stop at the first hit, so when several tagged children start with
            // snStoreName, the last one enumerated is returned. StartsWith here is case-sensitive
            // and culture-sensitive: "Archive" matches "Archive-Old" but not "archive".
            foreach (Folder fn in findResultsFolders.Folders)
            {
                if (fn.DisplayName.StartsWith(snStoreName))
                {
                    lPSTRoot = fn;
                }
            }
            return lPSTRoot;
        }

        /// <summary>
        /// Creates one folder under rfRootFolder named fnFolderName, tags it with SyncEntryID in
        /// "pstEntryID", and returns the saved folder. The PST folder class picks the EWS type.
        /// Calendar, task and contact classes get typed folders. Sticky note and journal classes
        /// get a generic folder carrying that class.
        /// </summary>
        internal static Folder CreateSyncRoot(String SyncEntryID, String fnFolderName, ExchangeService esExchangeService, Folder rfRootFolder, String FolderClass)
        {
            Utils.DebugLog("Creating Folder : " + fnFolderName + " with folder class " + FolderClass, false);
            Folder fnNewFolder = null;
            switch (FolderClass)
            {
                case "IPF.Appointment":
                    fnNewFolder = new CalendarFolder(esExchangeService);
                    break;
                case "IPF.Task":
                    fnNewFolder = new TasksFolder(esExchangeService);
                    break;
                case "IPF.Contact":
                    fnNewFolder = new ContactsFolder(esExchangeService);
                    break;
                case "IPF.StickyNote":
                    fnNewFolder = new Folder(esExchangeService);
                    fnNewFolder.FolderClass = FolderClass;
                    break;
                case "IPF.Journal":
                    fnNewFolder = new Folder(esExchangeService);
                    fnNewFolder.FolderClass = FolderClass;
                    break;
                // Any class outside the five listed, including subclasses such as
                // "IPF.Note.Custom" or "IPF.Appointment.Birthday", is saved as IPF.Note. Matching
                // is exact and case-sensitive.
                default:
                    fnNewFolder = new Folder(esExchangeService);
                    fnNewFolder.FolderClass = "IPF.Note";
                    break;
            }
            // A backslash inside a name becomes "-" because the index methods treat backslash as
            // the path separator and make the same replacement when building paths, so "A\B" is
            // stored and indexed as "A-B".
            fnNewFolder.DisplayName = fnFolderName.Replace("\\","-"); //new folder name
            ExtendedPropertyDefinition pstPropertyEntryID = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstEntryID", MapiPropertyType.String);
            // Save must come first, so that the extended property is set on an existing folder and
            // sent by Update, which costs a second request. If Update fails, the folder exists on
            // the server without the tag, and FindPSTImportFolder will not find it.
            fnNewFolder.Save(rfRootFolder.Id);
            fnNewFolder.SetExtendedProperty(pstPropertyEntryID, SyncEntryID);
            fnNewFolder.Update();
            return fnNewFolder;
        }

        /// <summary>
        /// Creates each PST folder whose lowercased path is not a key of the EWS index, using one
        /// Save and Update pair per folder. A folder directly under rfPSTRoot goes under
        /// EwsRootFolder; any other goes under the EWS folder tagged with its PST parent's EntryID.
        /// The index is built once and not updated while the loop runs, so that parent must already
        /// carry its tag, from an earlier run or from an earlier iteration of this loop.
        /// </summary>
        internal static void SyncFolderHierarchy(
            ExchangeService esExchangeService, 
            RDOFolder rfPSTRoot, 
            RDOSession rdRDOSession, 
            Dictionary<String, String> pstFolders, 
            FindFoldersResults ewsFolderFFResults, 
            Folder EwsRootFolder)
        {
            // Index All EWS Mailbox folders
            Dictionary<String, Folder> ewsFolders = IndexEWSFolders(ewsFolderFFResults);
       
            // Iterate through all the PST folders
            // Decide on which folders to create in EWS
            // Create Sync structure for all folders
            foreach (String key in pstFolders.Keys)
            {
                // key = EntryID of PST folder, value = path of given folder
                String path = pstFolders[key];
                
                // Paths are compared in lowercase because IndexEWSFolders lowercases its keys, so
                // a PST path "\Inbox" matches the key "\inbox".
                if ( !ewsFolders.ContainsKey(path.ToLower()) )
                {
                    // Determine if this is a child folder
                    // Test by getting parent folder id and parent entryid
                    RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                    // Determine folder class.
                    // Create folder
                    String cfFolderclass = "IPF.Note";
                    // The class is read through two property tags. When both return a value the
                    // second one wins, and when neither does the folder stays IPF.Note.
                    if (tfFolder.get_Fields(0x3613001E) != null)
                    {
                        cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                    }
                    if (tfFolder.get_Fields(0x3613001F) != null)
                    {
                        cfFolderclass = (String)tfFolder.get_Fields(0x3613001F);
                    }

                    // A folder whose PST parent has the PST root's EntryID is top-level and is
                    // created directly under EwsRootFolder.
                    if (rfPSTRoot.EntryID == ((RDOFolder)rdRDOSession.GetFolderFromID(key).Parent).EntryID)
                    {
                        CreateSyncRoot(key, tfFolder.Name, esExchangeService, EwsRootFolder, cfFolderclass);
                    }
                    else
                    {
                        // The parent is found by its "pstEntryID" tag, so it must be a folder that
                        // this code created from the PST.
                        Folder pfFolder = FindPSTImportFolder(((RDOFolder)tfFolder.Parent).EntryID, esExchangeService, EwsRootFolder);
                        CreateSyncRoot(key, tfFolder.Name, esExchangeService, pfFolder, cfFolderclass);
                    }
                }
            }
        }

        /// <summary>
        /// Works like SyncFolderHierarchy, but each created folder is added to the local index when
        /// the returned object carries the path property, so that later iterations can find it as a
        /// parent by path. When a PST parent has no tagged EWS copy, the parent is taken from the
        /// index by path. This lets PST folders be placed under mailbox folders that already
        /// existed with the same path.
        /// </summary>
        internal static void SyncFolderHierarchyRoot(
            ExchangeService esExchangeService, 
            RDOFolder rfPSTRoot, 
            RDOSession rdRDOSession, 
            Dictionary<String, String> pstFolders, 
            FindFoldersResults ewsFolderFFResults, 
            Folder EwsRootFolder)
        {
            // Index All EWS Mailbox folders
            Dictionary<String, Folder> ewsFolders = IndexEWSFolders(ewsFolderFFResults);

            // Iterate through all the PST folders
            // Decide on which folders to create in EWS
            // Create Sync structure for all folders
            foreach (String key in pstFolders.Keys)
            {
                // key = EntryID of PST folder, value = path of given folder
                String path = pstFolders[key];

                if (!ewsFolders.ContainsKey(path.ToLower()))
                {
                    // Determine if this is a child folder
                    // Test by getting parent folder id and parent entryid
                    RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                    // Determine folder class.
                    // Create folder
                    String cfFolderclass = "IPF.Note";
                    if (tfFolder.get_Fields(0x3613001E) != null)
                    {
                        cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                    }
                    if (tfFolder.get_Fields(0x3613001F) != null)
                    {
                        cfFolderclass = (String)tfFolder.get_Fields(0x3613001F);
                    }

                    if (rfPSTRoot.EntryID == ((RDOFolder)rdRDOSession.GetFolderFromID(key).Parent).EntryID)
                    {
                        // Only first-level folders have a fixed parent (EwsRootFolder); deeper
                        // folders rely on the tag search or on index entries added in this loop.
                        Folder newRootFolder = CreateSyncRoot(key, tfFolder.Name, esExchangeService, EwsRootFolder, cfFolderclass);
                        ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                        Object folderId = null;
                        if (newRootFolder.TryGetProperty(folderPathProp, out folderId))
                        {
                            // The path property is converted with the same FE-FF byte substitution
                            // that IndexEWSFolders uses to reach the backslash-separated form, and
                            // the result is added only if that key is not already present.
                            String ewsPath = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)folderId)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            if (!ewsFolders.ContainsKey(ewsPath))
                            {
                                ewsFolders.Add(ewsPath, newRootFolder);
                            }
                        }
                    }
                    else
                    {
                        // mailBoxPath is the lowercased PST path with the folder's own last
                        // segment removed. For "\Inbox\Projects" with the name "Projects" it
                        // becomes "\inbox", the parent's index key. Backslashes in the name are
                        // turned into "-" first, matching how names are indexed.
                        String mailBoxPath = path.ToLower().Replace("\\" + tfFolder.Name.ToLower().Replace("\\", "-"), "");
                        Folder pfFolder = FindPSTImportFolder(((RDOFolder)tfFolder.Parent).EntryID, esExchangeService, EwsRootFolder);
                        if (pfFolder == null)
                        {
                            // The indexer throws KeyNotFoundException when neither the tag search
                            // nor the path finds the parent, and that exception leaves the method.
                            pfFolder = ewsFolders[mailBoxPath];
                        }
                        Folder newFolder = CreateSyncRoot(key, tfFolder.Name, esExchangeService, pfFolder, cfFolderclass);
                        ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                        Object folderId = null;
                        if (newFolder.TryGetProperty(folderPathProp, out folderId))
                        {
                            String ewsPath = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)folderId)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            if (!ewsFolders.ContainsKey(ewsPath))
                            {
                                ewsFolders.Add(ewsPath, newFolder);
                            }
                        }
                    }
                    Console.WriteLine("");
                }
            }
        }

        /// <summary>
        /// Recreates the PST folder tree under EwsRootFolder with batched CreateFolder calls on the
        /// EWSProxy binding, one request per parent folder. First, every missing folder whose PST
        /// parent is rfPSTRoot goes into one request under EwsRootFolder. Then the do loop
        /// repeatedly collects missing folders whose parent's path is already indexed, creates them
        /// under one such parent at a time, and indexes every created folder, until a pass finds
        /// nothing. Any exception is logged and rethrown as "Folder Creation error : " plus its
        /// message.
        /// </summary>
        internal static void SyncFullHierarchyRoot(
            EWSProxy.ExchangeServiceBinding esExchangeService, 
            RDOFolder rfPSTRoot, 
            RDOSession rdRDOSession, 
            Dictionary<String, String> pstFolders, 
            FindFoldersResults ewsFolderFFResults, 
            Folder EwsRootFolder,
            Boolean copyPerms,
            Boolean useSMTP) 
        {
            try
            {
                // errCount is shared by both phases. The tenth failed folder response in total,
                // across all requests, raises the exception.
                int errCount = 0;
                // Index All EWS Mailbox folders
                Dictionary<String, FolderId> ewsFolders = IndexEWSFoldersID(ewsFolderFFResults);

                // Iterate through all the PST folders
                // Decide on which folders to create in EWS
                // Create Sync structure for all folders
                List<EWSProxy.BaseFolderType> bts = new List<EWSProxy.BaseFolderType>();
                // Phase one gathers into bts only the folders whose PST parent is rfPSTRoot;
                // nothing is sent until the loop ends.
                foreach (String key in pstFolders.Keys)
                {
                    // key = EntryID of PST folder, value = path of given folder
                    String path = pstFolders[key];

                    Utils.DebugLog("Processing - " + path,false);

                    if (!ewsFolders.ContainsKey(path.ToLower()))
                    {
                        String hexPath = BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(path.ToLower()));
                        // A path missing from the index is tried in a second form before it counts
                        // as missing. Its UTF-16 bytes are written as dash-separated hex. If that
                        // text contains the eight-byte sequence, each "0F-20-0F-20-" run is
                        // removed before the bytes are turned back into a string.
                        if (hexPath.Contains("5C-00-5C-00-0F-20-0F-20"))
                        {
                            hexPath = hexPath.Replace("0F-20-0F-20-", "");
                            path = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(hexPath.Replace("-", "")));
                        }
                        else
                        {
                            // Otherwise the first two characters are replaced by that eight-byte
                            // sequence. Substring(11) of "AA-BB-CC-DD-EE-FF" is "-EE-FF", so
                            // exactly the first four bytes are dropped and the dashes stay well
                            // formed for HexStringToByteArray after they are stripped.
                            hexPath = "5C-00-5C-00-0F-20-0F-20" + hexPath.Substring(11);
                            path = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(hexPath.Replace("-", "")));
                        }

                        // Only a folder missing in both forms is considered for creation. This
                        // phase also ignores every folder whose PST parent is not rfPSTRoot and
                        // leaves those to the loop below.
                        if (!ewsFolders.ContainsKey(path.ToLower()))
                        
                        {

                            // Determine if this is a child folder
                            // Test by getting parent folder id and parent entryid
                            RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                            // Determine folder class.
                            // Create folder
                            String cfFolderclass = "IPF.Note";
                            if (tfFolder.get_Fields(0x3613001E) != null)
                            {
                                cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                            }

                            // A class shorter than two characters, such as an empty one, falls
                            // back to IPF.Note. Only the first of the two class tags used by
                            // SyncFolderHierarchy is read here.
                            if (cfFolderclass.Length < 2)
                            {
                                cfFolderclass = "IPF.Note";
                            }

                            if (rfPSTRoot.EntryID == ((RDOFolder)rdRDOSession.GetFolderFromID(key).Parent).EntryID)
                            {
                                EWSProxy.BaseFolderType newBaseFolder = null;
                                // Calendar folders take a CalendarPermissionSetType filled by
                                // ProcessCalendarFolderPermissions; every other class uses
                                // PermissionSetType filled by ProcessFolderPermissions. Unmatched
                                // classes, including IPF.Note, become a FolderType that keeps the
                                // PST class string, unlike CreateSyncRoot, which forces IPF.Note.
                                switch (cfFolderclass)
                                {
                                    case "IPF.Appointment":
                                        {
                                            newBaseFolder = new EWSProxy.CalendarFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.CalendarFolderType)newBaseFolder).PermissionSet = new EWSProxy.CalendarPermissionSetType();
                                                ((EWSProxy.CalendarFolderType)newBaseFolder).PermissionSet.CalendarPermissions = RDOUtils.ProcessCalendarFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Task":
                                        {
                                            newBaseFolder = new EWSProxy.TasksFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.TasksFolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.TasksFolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Contact":
                                        {
                                            newBaseFolder = new EWSProxy.ContactsFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.ContactsFolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.ContactsFolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.StickyNote":
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;

                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Journal":
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;

                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                }
                                // The proxy folder gets the same "-" for "\" naming rule and the
                                // same PublicStrings "pstEntryID" tag as CreateSyncRoot, but
                                // inside the create request itself, so no second Update is needed.
                                newBaseFolder.DisplayName = tfFolder.Name.Replace("\\", "-");
                                EWSProxy.PathToExtendedFieldType pathToExtendedFieldType = new EWSProxy.PathToExtendedFieldType();
                                pathToExtendedFieldType.DistinguishedPropertySetId = EWSProxy.DistinguishedPropertySetType.PublicStrings;
                                pathToExtendedFieldType.DistinguishedPropertySetIdSpecified = true;
                                pathToExtendedFieldType.PropertyName = "pstEntryID";
                                pathToExtendedFieldType.PropertyType = EWSProxy.MapiPropertyTypeType.String;
                                EWSProxy.ExtendedPropertyType extendedPropertyType = new EWSProxy.ExtendedPropertyType();
                                extendedPropertyType.ExtendedFieldURI = pathToExtendedFieldType;
                                // The tag value is the PST EntryID. After the call it is read back
                                // from bts[i] to find the folder's path in pstFolders.
                                extendedPropertyType.Item = key;
                                newBaseFolder.ExtendedProperty = new EWSProxy.ExtendedPropertyType[1];
                                newBaseFolder.ExtendedProperty[0] = extendedPropertyType;
                                bts.Add(newBaseFolder);

                            }
                        }
                    }
                }
                EWSProxy.CreateFolderType baseFolder = new EWSProxy.CreateFolderType();
                // The request array mirrors bts index for index, and the response loop relies on
                // that order.
                baseFolder.Folders = new EWSProxy.BaseFolderType[bts.Count];
                int i = 0;
                foreach (EWSProxy.BaseFolderType nbt in bts)
                {
                    baseFolder.Folders[i] = nbt;
                    i++;
                }
                // No request is sent when nothing is missing, so CreateFolder is never called with
                // an empty folder list.
                if (bts.Count > 0)
                {
                    EWSProxy.FolderIdType destinationFolder = new EWSProxy.FolderIdType();
                    // The parent is addressed by the unique id and change key of the EwsRootFolder
                    // object passed in.
                    destinationFolder.ChangeKey = EwsRootFolder.Id.ChangeKey;
                    destinationFolder.Id = EwsRootFolder.Id.UniqueId;
                    baseFolder.ParentFolderId = new EWSProxy.TargetFolderIdType();
                    baseFolder.ParentFolderId.Item = destinationFolder;
                    // EWS returns one response message per requested folder, in request order, so
                    // response i belongs to bts[i]. That pairing is the only link between each new
                    // FolderId and its PST path.
                    EWSProxy.ResponseMessageType[] rs = esExchangeService.CreateFolder(baseFolder).ResponseMessages.Items;
                    i = 0;
                    foreach (EWSProxy.ResponseMessageType rm in rs)
                    {
                        if (rm.ResponseClass == EWSProxy.ResponseClassType.Success)
                        {
                            FolderId fId = new FolderId(((EWSProxy.FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                            Utils.DebugLog("Created Folder : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                            // The created folder is indexed under its lowercased PST path, the key
                            // form that the loop below tests when it looks for ready parents. The
                            // FolderId keeps only the unique id.
                            ewsFolders.Add(pstFolders[bts[i].ExtendedProperty[0].Item.ToString()].ToLower(), fId);
                        }
                        else
                        {
                            // A failed response does not stop the batch. Its folder stays
                            // unindexed, so its children never qualify in the loop below.
                            errCount++;
                            if (errCount > 9)
                            {
                                throw new Exception("Folder Creation error count exceeded");
                            }
                            Utils.DebugLog("##### Folder Creation Error : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                        }
                        i++;
                    }
                }
                int cFolder = 0;
                 // Next run down the tree
                 // Add folders when we have found the parent
                do
                {
                    // Each pass increments cFolder, and reaching 500000 passes throws, which
                    // bounds the loop even if creations keep failing silently.
                    cFolder++;
                    if (cFolder >= 500000)
                    {
                        throw new Exception("Exceeded Maximum folder creation");
                    }

                    // For a PST tree A, A\B, A\C and A\B\D with only A under the root: phase one
                    // creates A. The first pass finds B and C, both with parent A, and creates
                    // them in one request. The second finds D under B. The third finds nothing,
                    // bts stays empty, and the loop ends.
                    EWSProxy.CreateFolderType createFolderRequest = new EWSProxy.CreateFolderType();

                    // Each pass starts with an empty list and a fresh request whose ParentFolderId
                    // is unset.
                    bts.Clear();
                    foreach (String key in pstFolders.Keys)
                    {
                        // key = EntryID of PST folder, value = path of given folder
                        String path = pstFolders[key];

                        // Only the raw lowercased path is tested in this loop, not the alternate
                        // form that phase one also accepted.
                        if (!ewsFolders.ContainsKey(path.ToLower()))
                        {

                            // Determine if this is a child folder
                            // Test by getting parent folder id and parent entryid
                            RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                            // Determine folder class.
                            // Create folder
                            String cfFolderclass = "IPF.Note";
                            if (tfFolder.get_Fields(0x3613001E) != null)
                            {
                                cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                            }
                            if (cfFolderclass.Length < 2)
                            {
                                cfFolderclass = "IPF.Note";
                            }

                            // Direct children of rfPSTRoot are never created in this loop. If
                            // phase one could not create one, that folder and its subtree stay
                            // missing.
                            if (rfPSTRoot.EntryID != ((RDOFolder)tfFolder.Parent).EntryID)
                            {
                                RDOFolder parentRFolder = (RDOFolder)(tfFolder.Parent);

                                {
                                    // Every non-root folder's parent EntryID must be a key of
                                    // pstFolders; otherwise this indexer throws
                                    // KeyNotFoundException, which the outer catch turns into a
                                    // folder creation error.
                                    String tstring = pstFolders[parentRFolder.EntryID];

                                    if (ewsFolders.ContainsKey(tstring.ToLower()))
                                    {
                                        // A CreateFolder request has a single ParentFolderId, so
                                        // the first ready parent found in this pass fixes it, and
                                        // only siblings under that same parent join the request.
                                        // With ready parents P and Q, one pass creates P's missing
                                        // children and the next creates Q's.
                                        if (createFolderRequest.ParentFolderId == null)
                                        {
                                            EWSProxy.FolderIdType targetFolderId = new EWSProxy.FolderIdType();
                                            createFolderRequest.ParentFolderId = new EWSProxy.TargetFolderIdType();

                                            // Only the unique id is set on the parent, with no
                                            // change key, because the index holds FolderIds built
                                            // from ids alone.
                                            targetFolderId.Id = ewsFolders[tstring.ToLower()].UniqueId;
                                            createFolderRequest.ParentFolderId.Item = targetFolderId;
                                        }

                                        if (((EWSProxy.FolderIdType)(createFolderRequest.ParentFolderId.Item)).Id == ewsFolders[tstring.ToLower()].UniqueId)
                                        {
                                            EWSProxy.BaseFolderType newBaseFolder2 = null;
                                            switch (cfFolderclass)
                                            {
                                                case "IPF.Appointment":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.CalendarFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.CalendarFolderType)newBaseFolder2).PermissionSet = new EWSProxy.CalendarPermissionSetType();
                                                            ((EWSProxy.CalendarFolderType)newBaseFolder2).PermissionSet.CalendarPermissions = RDOUtils.ProcessCalendarFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Task":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.TasksFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.TasksFolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.TasksFolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Contact":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.ContactsFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.ContactsFolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.ContactsFolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.StickyNote":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;

                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Journal":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;

                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                            }
                                            newBaseFolder2.DisplayName = tfFolder.Name.Replace("\\", "-");
                                            EWSProxy.PathToExtendedFieldType pathToExtendedFieldType = new EWSProxy.PathToExtendedFieldType();
                                            pathToExtendedFieldType.DistinguishedPropertySetId = EWSProxy.DistinguishedPropertySetType.PublicStrings;
                                            pathToExtendedFieldType.DistinguishedPropertySetIdSpecified = true;
                                            pathToExtendedFieldType.PropertyName = "pstEntryID";
                                            pathToExtendedFieldType.PropertyType = EWSProxy.MapiPropertyTypeType.String;
                                            EWSProxy.ExtendedPropertyType extendedPropertyType = new EWSProxy.ExtendedPropertyType();
                                            extendedPropertyType.ExtendedFieldURI = pathToExtendedFieldType;
                                            extendedPropertyType.Item = key;
                                            newBaseFolder2.ExtendedProperty = new EWSProxy.ExtendedPropertyType[1];
                                            newBaseFolder2.ExtendedProperty[0] = extendedPropertyType;
                                            bts.Add(newBaseFolder2);
                                        };
                                    }
                                }
                            }
                        }
                    }
                    createFolderRequest.Folders = new EWSProxy.BaseFolderType[bts.Count];
                    i = 0;
                    foreach (EWSProxy.BaseFolderType nbt in bts)
                    {
                        createFolderRequest.Folders[i] = nbt;
                        i++;
                    }
                    if (bts.Count > 0)
                    {
                        // Responses are paired with bts by position, as in the first request. Each
                        // success becomes a possible parent for the next pass.
                        EWSProxy.ResponseMessageType[] rs = esExchangeService.CreateFolder(createFolderRequest).ResponseMessages.Items;
                        i = 0;
                        foreach (EWSProxy.ResponseMessageType rm in rs)
                        {
                            if (rm.ResponseClass == EWSProxy.ResponseClassType.Success)
                            {
                                FolderId fId = new FolderId(((EWSProxy.FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                                Utils.DebugLog("Created Folder : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                                ewsFolders.Add(pstFolders[bts[i].ExtendedProperty[0].Item.ToString()].ToLower(), fId);
                            }
                            else
                            {
                                // A folder that fails here stays unindexed and is collected again
                                // on the next pass, so repeated failures keep adding to errCount
                                // until it passes 9 and the method throws.
                                errCount++;
                                if (errCount > 9)
                                {
                                    throw new Exception("Folder Creation error count exceeded");
                                }
                                Utils.DebugLog("##### Folder Creation Error : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                            }
                            i++;
                        }

                    }
                }
                while (bts.Count > 0);
            }
            catch (Exception e2)
            {
                Utils.DebugLog("Folder Creation error " + e2.Message, false);
                // When the server rejects the request as XML that is not well formed, the log adds
                // a hint to check and rename the PST folder names.
                if (e2.Message.Contains("not well-formed XML"))
                {
                    Utils.DebugLog("##### Problem with folder path being processed check for unprocessable character in FolderName in PST", true);
                    Utils.DebugLog("##### The folder may need to be renamed before continuing", true);
                }
                throw new Exception("Folder Creation error : " + e2.Message);
            }
        }
        /// <summary>
        /// Public folder form of SyncFullHierarchyRoot, with the same two phases, batching by
        /// parent, position pairing and error limit. The differences: PST paths are lowercased as
        /// they are read; a first-level folder is one whose PST parent is rfPSTRoot or the parent
        /// of rfPSTRoot's first subfolder; short classes are not replaced by IPF.Note; and the loop
        /// skips a folder only when its parent is rfPSTRoot's own parent.
        /// </summary>
        internal static void SyncFullHierarchyPublicRoot(
            EWSProxy.ExchangeServiceBinding esExchangeService, 
            RDOFolder rfPSTRoot, 
            RDOSession rdRDOSession, 
            Dictionary<String, String> pstFolders, 
            FindFoldersResults ewsFolderFFResults, 
            Folder EwsRootFolder,
            Boolean copyPerms,
            Boolean useSMTP)
        {
            try
            {
                int errCount = 0;
                String targetEntryID = "";
                // When copying public folders the root folders are not the same but we can use the first 
                // parent root item for all.
                if (((RDOFolders)rfPSTRoot.Folders).Count > 0)
                {
                    // The folder at index 1 of rfPSTRoot.Folders is taken, and its parent's
                    // EntryID becomes targetEntryID. When rfPSTRoot has no subfolders this step is
                    // skipped.
                    targetEntryID = ((RDOFolder)((RDOFolder)((RDOFolders)rfPSTRoot.Folders)[1]).Parent).EntryID;
                }

                // Index All EWS Mailbox folders
                Dictionary<String, FolderId> ewsFolders = IndexEWSFoldersID(ewsFolderFFResults);

                // Iterate through all the PST folders
                // Decide on which folders to create in EWS
                // Create Sync structure for all folders
                List<EWSProxy.BaseFolderType> bts = new List<EWSProxy.BaseFolderType>();
                foreach (String key in pstFolders.Keys)
                {
                    // key = EntryID of PST folder, value = path of given folder
                    String path = pstFolders[key].ToLower();

                    Utils.DebugLog("Process " + path, false);

                    if (!ewsFolders.ContainsKey(path.ToLower()))
                    {
                        // Same two-form path test as in SyncFullHierarchyRoot: the eight-byte
                        // sequence is removed when present, and otherwise put in place of the
                        // first two characters.
                        String hexPath = BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(path.ToLower()));
                        if (hexPath.Contains("5C-00-5C-00-0F-20-0F-20"))
                        {
                            hexPath = hexPath.Replace("0F-20-0F-20-", "");
                            path = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(hexPath.Replace("-", "")));
                        }
                        else
                        {
                            hexPath = "5C-00-5C-00-0F-20-0F-20" + hexPath.Substring(11);
                            path = System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(hexPath.Replace("-", "")));
                        }

                        if (!ewsFolders.ContainsKey(path.ToLower()))
                        {

                            // Determine if this is a child folder
                            // Test by getting parent folder id and parent entryid
                            RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                            // Determine folder class.
                            // Create folder
                            String cfFolderclass = "IPF.Note";
                            if (tfFolder.get_Fields(0x3613001E) != null)
                            {
                                cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                            }

                            // A folder counts as first-level when its PST parent is either the
                            // folder identified by targetEntryID or rfPSTRoot itself; both kinds
                            // go under EwsRootFolder in the first request.
                            if (targetEntryID == ((RDOFolder)tfFolder.Parent).EntryID
                                || rfPSTRoot.EntryID == ((RDOFolder)tfFolder.Parent).EntryID)
                            {
                                Utils.DebugLog("Root Folder Found", false);
                                EWSProxy.BaseFolderType newBaseFolder = null;
                                switch (cfFolderclass)
                                {
                                    case "IPF.Appointment":
                                        {
                                            newBaseFolder = new EWSProxy.CalendarFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.CalendarFolderType)newBaseFolder).PermissionSet = new EWSProxy.CalendarPermissionSetType();
                                                ((EWSProxy.CalendarFolderType)newBaseFolder).PermissionSet.CalendarPermissions = RDOUtils.ProcessCalendarFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Task":
                                        {
                                            newBaseFolder = new EWSProxy.TasksFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.TasksFolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.TasksFolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Contact":
                                        {
                                            newBaseFolder = new EWSProxy.ContactsFolderType();
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.ContactsFolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.ContactsFolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.StickyNote":
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;

                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    case "IPF.Journal":
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;

                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            newBaseFolder = new EWSProxy.FolderType();
                                            ((EWSProxy.FolderType)newBaseFolder).FolderClass = cfFolderclass;
                                            if (copyPerms)
                                            {
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet = new EWSProxy.PermissionSetType();
                                                ((EWSProxy.FolderType)newBaseFolder).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                            }
                                            break;
                                        }
                                }
                                newBaseFolder.DisplayName = tfFolder.Name.Replace("\\", "-");
                                EWSProxy.PathToExtendedFieldType pathToExtendedFieldType = new EWSProxy.PathToExtendedFieldType();
                                pathToExtendedFieldType.DistinguishedPropertySetId = EWSProxy.DistinguishedPropertySetType.PublicStrings;
                                pathToExtendedFieldType.DistinguishedPropertySetIdSpecified = true;
                                pathToExtendedFieldType.PropertyName = "pstEntryID";
                                pathToExtendedFieldType.PropertyType = EWSProxy.MapiPropertyTypeType.String;
                                EWSProxy.ExtendedPropertyType extendedPropertyType = new EWSProxy.ExtendedPropertyType();
                                extendedPropertyType.ExtendedFieldURI = pathToExtendedFieldType;
                                extendedPropertyType.Item = key;
                                newBaseFolder.ExtendedProperty = new EWSProxy.ExtendedPropertyType[1];
                                newBaseFolder.ExtendedProperty[0] = extendedPropertyType;
                                bts.Add(newBaseFolder);

                            }
                        }
                        Utils.DebugLog("Non Root Folder Found", false);
                    }
                }
                EWSProxy.CreateFolderType baseFolder = new EWSProxy.CreateFolderType();
                baseFolder.Folders = new EWSProxy.BaseFolderType[bts.Count];
                int i = 0;
                foreach (EWSProxy.BaseFolderType nbt in bts)
                {
                    
                    baseFolder.Folders[i] = nbt;
                    i++;
                }
                if (bts.Count > 0)
                {
                    EWSProxy.FolderIdType destinationFolder = new EWSProxy.FolderIdType();
                    destinationFolder.ChangeKey = EwsRootFolder.Id.ChangeKey;
                    destinationFolder.Id = EwsRootFolder.Id.UniqueId;
                    baseFolder.ParentFolderId = new EWSProxy.TargetFolderIdType();
                    baseFolder.ParentFolderId.Item = destinationFolder;
                    // Responses pair with bts by position and failures count toward the shared
                    // limit of nine, as in SyncFullHierarchyRoot.
                    EWSProxy.ResponseMessageType[] rs = esExchangeService.CreateFolder(baseFolder).ResponseMessages.Items;
                    i = 0;
                    foreach (EWSProxy.ResponseMessageType rm in rs)
                    {
                        if (rm.ResponseClass == EWSProxy.ResponseClassType.Success)
                        {
                            FolderId fId = new FolderId(((EWSProxy.FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                            Utils.DebugLog("Created Folder : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                            ewsFolders.Add(pstFolders[bts[i].ExtendedProperty[0].Item.ToString()].ToLower(), fId);
                        }
                        else
                        {
                            errCount++;
                            if (errCount > 9)
                            {
                                throw new Exception("Folder Creation error count exceeded");
                            }
                            Utils.DebugLog("##### Folder Creation Error : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                        }
                        i++;
                    }
                }
                int cFolderr = 0;
                // Next run down the tree
                // Add folders when we have found the parent
                do
                {
                    EWSProxy.CreateFolderType createFolderRequest = new EWSProxy.CreateFolderType();
                    
                    // Each pass clears bts and starts a new request with no parent, then checks
                    // the pass limit.
                    bts.Clear();
                    cFolderr++;
                    if (cFolderr >= 500000)
                    {
                        throw new Exception("Exceed Maximum folder creation");
                    }

                    foreach (String key in pstFolders.Keys)
                    {
                      // key = EntryID of PST folder, value = path of given folder
                        String path = pstFolders[key];

                        if (!ewsFolders.ContainsKey(path.ToLower()))
                        {
                            // Determine if this is a child folder
                            // Test by getting parent folder id and parent entryid
                            RDOFolder tfFolder = rdRDOSession.GetFolderFromID(key);

                            // Determine folder class.
                            // Create folder
                            String cfFolderclass = "IPF.Note";
                            if (tfFolder.get_Fields(0x3613001E) != null)
                            {
                                cfFolderclass = (String)tfFolder.get_Fields(0x3613001E);
                            }

                            // Unlike the mailbox variant, this compares with rfPSTRoot's parent,
                            // so direct children of rfPSTRoot that are still missing are handled
                            // here too. Those children then need rfPSTRoot's own EntryID as a key
                            // of pstFolders for the lookup below.
                            if (((RDOFolder)rfPSTRoot.Parent).EntryID != ((RDOFolder)tfFolder.Parent).EntryID)
                            {
                                RDOFolder parentRFolder = (RDOFolder)(tfFolder.Parent);
                                {
                                    // A parent EntryID missing from pstFolders makes this indexer
                                    // throw KeyNotFoundException, which ends the method through
                                    // the outer catch.
                                    String tstring = pstFolders[parentRFolder.EntryID];
                                    if (ewsFolders.ContainsKey(tstring.ToLower()))
                                    {
                                        if (createFolderRequest.ParentFolderId == null)
                                        {
                                            EWSProxy.FolderIdType targetFolderId = new EWSProxy.FolderIdType();
                                            createFolderRequest.ParentFolderId = new EWSProxy.TargetFolderIdType();

                                            targetFolderId.Id = ewsFolders[tstring.ToLower()].UniqueId;
                                            createFolderRequest.ParentFolderId.Item = targetFolderId;
                                        }

                                        // The same single-parent rule applies: only children of
                                        // the first ready parent found in this pass join the
                                        // request.
                                        if (((EWSProxy.FolderIdType)(createFolderRequest.ParentFolderId.Item)).Id == ewsFolders[tstring.ToLower()].UniqueId)
                                        {
                                            EWSProxy.BaseFolderType newBaseFolder2 = null;
                                            switch (cfFolderclass)
                                            {
                                                case "IPF.Appointment":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.CalendarFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.CalendarFolderType)newBaseFolder2).PermissionSet = new EWSProxy.CalendarPermissionSetType();
                                                            ((EWSProxy.CalendarFolderType)newBaseFolder2).PermissionSet.CalendarPermissions = RDOUtils.ProcessCalendarFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Task":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.TasksFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.TasksFolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.TasksFolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Contact":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.ContactsFolderType();
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.ContactsFolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.ContactsFolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.StickyNote":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;

                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                case "IPF.Journal":
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;

                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        newBaseFolder2 = new EWSProxy.FolderType();
                                                        ((EWSProxy.FolderType)newBaseFolder2).FolderClass = cfFolderclass;
                                                        if (copyPerms)
                                                        {
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet = new EWSProxy.PermissionSetType();
                                                            ((EWSProxy.FolderType)newBaseFolder2).PermissionSet.Permissions = RDOUtils.ProcessFolderPermissions(tfFolder, EwsRootFolder, useSMTP);
                                                        }
                                                        break;
                                                    }
                                            }
                                            newBaseFolder2.DisplayName = tfFolder.Name.Replace("\\", "-");
                                            EWSProxy.PathToExtendedFieldType pathToExtendedFieldType = new EWSProxy.PathToExtendedFieldType();
                                            pathToExtendedFieldType.DistinguishedPropertySetId = EWSProxy.DistinguishedPropertySetType.PublicStrings;
                                            pathToExtendedFieldType.DistinguishedPropertySetIdSpecified = true;
                                            pathToExtendedFieldType.PropertyName = "pstEntryID";
                                            pathToExtendedFieldType.PropertyType = EWSProxy.MapiPropertyTypeType.String;
                                            EWSProxy.ExtendedPropertyType extendedPropertyType = new EWSProxy.ExtendedPropertyType();
                                            extendedPropertyType.ExtendedFieldURI = pathToExtendedFieldType;
                                            extendedPropertyType.Item = key;
                                            newBaseFolder2.ExtendedProperty = new EWSProxy.ExtendedPropertyType[1];
                                            newBaseFolder2.ExtendedProperty[0] = extendedPropertyType;
                                            bts.Add(newBaseFolder2);
                                        };
                                    }
                                }
                            }
                        }
                    }
                    createFolderRequest.Folders = new EWSProxy.BaseFolderType[bts.Count];
                    i = 0;
                    foreach (EWSProxy.BaseFolderType nbt in bts)
                    {
                         
                        createFolderRequest.Folders[i] = nbt;
                        i++;
                    }
                    if (bts.Count > 0)
                    {
                        // Created folders are indexed under their lowercased PST path and become
                        // parents for the next pass; a failed one is retried on each later pass
                        // until the error limit is reached.
                        EWSProxy.ResponseMessageType[] rs = esExchangeService.CreateFolder(createFolderRequest).ResponseMessages.Items;
                        i = 0;
                        foreach (EWSProxy.ResponseMessageType rm in rs)
                        {

                            if (rm.ResponseClass == EWSProxy.ResponseClassType.Success)
                            {
                                FolderId fId = new FolderId(((EWSProxy.FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                                Utils.DebugLog("Created Folder : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                                ewsFolders.Add(pstFolders[bts[i].ExtendedProperty[0].Item.ToString()].ToLower(), fId);
                            }
                            else
                            {
                                errCount++;
                                if (errCount > 9)
                                {
                                    throw new Exception("Folder Creation error count exceeded");
                                }
                                Utils.DebugLog("##### Folder Creation Error : " + pstFolders[bts[i].ExtendedProperty[0].Item.ToString()], false);
                            }
                            i++;
                        }

                    }
                }
                while (bts.Count > 0);
            }
            catch (Exception e2)
            {
                Utils.DebugLog("Folder Creation error " + e2.Message, false);
                throw new Exception("Folder Creation error : " + e2.Message);
            }
        }

        /// <summary>
        /// Soft-deletes every folder below EwsRootFolder whose converted path property, with a
        /// leading backslash, is not one of the pstFolders paths. The comparison is an exact,
        /// case-sensitive HashSet lookup, so "\Inbox" and "\inbox" count as different paths.
        /// </summary>
        internal static void SyncDeletedFolderHierarchy(ExchangeService esExchangeService, RDOFolder rfPSTRoot, RDOSession rdRDOSession, Dictionary<String, String> pstFolders, FindFoldersResults ewsFolderFFResults, Folder EwsRootFolder)
        {
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);

            // The hierarchy is fetched afresh here, so folders created earlier in the same run are
            // included in the comparison.
            FindFoldersResults ewsfolders = EWSUtils.GetFolderHierarchy(esExchangeService, EwsRootFolder.Id);

            Dictionary<String, Folder> deletedFolders = new Dictionary<String, Folder>();
            // The HashSet gives fast lookups over all PST paths, and duplicate paths collapse into
            // one entry.
            HashSet<String> sourcePaths = new HashSet<String>(pstFolders.Values);
            foreach (Folder fn in ewsfolders.Folders)
            {
                Object oSourceFolderPath = null;
                // TryGetProperty leaves the value null when the property is absent, and such a
                // folder keeps the path "\".
                fn.TryGetProperty(folderPathProp, out oSourceFolderPath);
                
                // The path property is rewritten to the "\" separator form used elsewhere before
                // it is compared with the values in pstFolders.
                String ewsPath = @"\";
                if (oSourceFolderPath != null)
                {
                    ewsPath += System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                }
                if (!sourcePaths.Contains(ewsPath))
                {
                    // Folders whose parent is already being deleted are not deleted separately
                    if (deletedFolders.ContainsKey(((ServiceId)fn.ParentFolderId).UniqueId))
                    {
                        // The id is still recorded, with a null value, so that this folder's own
                        // children also find a marked parent and are skipped, leaving one delete
                        // call per removed subtree.
                        deletedFolders.Add(((ServiceId)fn.Id).UniqueId, null);
                    }
                    else
                    {
                        deletedFolders.Add(((ServiceId)fn.Id).UniqueId, fn);
                    }
                }
            }
            // Each delete is tried on its own; a failure is logged and the remaining folders are
            // still processed.
            foreach (Folder fn in deletedFolders.Values)
            {
                if (fn != null)
                {
                    try
                    {
                        fn.Delete(DeleteMode.SoftDelete);
                    }
                    catch (Exception df)
                    {
                        Utils.DebugLog("Problems deleting folder " + df.Message, false);
                    }
                }
            }
        }
        /// <summary>
        /// Maps each folder in ffResults to its lowercased backslash path, the key form the Sync
        /// methods compare with PST paths. A folder's path is its parent's path plus "\" plus its
        /// display name when the parent appeared earlier in the list, so the input should list
        /// parents first. Otherwise the path is rebuilt from the folder path property. When two
        /// folders produce the same lowercased path, the first one listed keeps the key.
        /// </summary>
        internal static Dictionary<string, Folder> IndexEWSFolders(FindFoldersResults ffResults)
        {
            // Folders maps unique id to path in its original case and is only the working map used
            // to extend parent paths; idxFolders is what the method returns.
            Dictionary<String, String> Folders = new Dictionary<string, string>();
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            
            Dictionary<string, Folder> idxFolders = new Dictionary<string, Folder>();

            foreach (Folder fn in ffResults.Folders)
            {
                String path = "";
                Object oSourceFolderPath = null;
                if (fn.TryGetProperty(folderPathProp, out oSourceFolderPath))
                {
                    // "Top of Information Store" with an empty path property becomes "\". Its
                    // children then get paths that begin with two backslashes, for example "\" +
                    // "\" + "Inbox" gives "\\Inbox", the form FolderFromPath expects.
                    if (fn.DisplayName == "Top of Information Store" && oSourceFolderPath == null)
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        // The first folder placed, when it is not the top folder, has no known
                        // parent, so its path comes from the path property. That value is
                        // rewritten to the backslash-separated form by the FE-FF byte
                        // substitution, and a leading "\" is added.
                        if (Folders.Count == 0)
                        {
                            // Add Parent folder to dictionary
                            path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            // A backslash inside the folder's own name is turned into "-" by
                            // replacing the name within the path. For a folder "A\B" whose path
                            // text is "\Inbox\A\B", the result is "\Inbox\A-B".
                            if (fn.DisplayName.Contains(@"\"))
                            {
                                path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                            }

                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                        else
                        {
                            // Once any folder is placed, a child of an already placed folder
                            // inherits its parent's path, so a folder "X" under a parent at
                            // "\\Inbox" becomes "\\Inbox\X".
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                // A folder whose parent is not in the map, such as one listed
                                // before its parent, falls back to the converted path property.
                                path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                                }
                            }


                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    // Keys are lowercased, so lookups only match when callers lowercase too, as
                    // the Sync methods do. A later folder with the same lowercased path is not
                    // added.
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(path.ToLower(), fn);
                    }
                }
                else
                {
                    // Without a path property the parent chain is the only source. The method
                    // throws "No Folder Path" when the map is still empty or the parent has not
                    // been seen yet.
                    if (fn.DisplayName == "Top of Information Store")
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        // Add Parent folder to dictionary
                        if (Folders.Count == 0)
                        {
                            throw new Exception("No Folder Path");
                        }
                        else
                        {
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                throw new Exception("No Folder Path");
                            }
                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(path.ToLower(), fn);
                    }
                }



            }
            return idxFolders;
        }

        /// <summary>
        /// Inverts an IndexEWSFolders result into unique id to lowercased path, keeping the first
        /// path met for each id. GeneratePermissionsReport uses it to print each folder's path.
        /// </summary>
        internal static Dictionary<string, String> IndexEWSIDtoPath(Dictionary<string, Folder> folderIndex)
        {
            Dictionary<String, String> pathIndex = new Dictionary<string, String>();
           
            foreach (String key in folderIndex.Keys)
            {
                if (!pathIndex.ContainsKey(folderIndex[key].Id.UniqueId))
                {
                    pathIndex.Add(folderIndex[key].Id.UniqueId, key);
                }
            }
           
            return pathIndex;

        }

        /// <summary>
        /// Same inversion, except that every occurrence of RootFolderName is removed from each
        /// path. The keys are lowercase and String.Replace is case-sensitive, so RootFolderName
        /// must be lowercase to match: with "\\top", the key "\\top\inbox" becomes "\inbox".
        /// </summary>
        internal static Dictionary<string, String> IndexEWSIDtoPathReplace(Dictionary<string, Folder> folderIndex, String RootFolderName)
        {
            Dictionary<String, String> pathIndex = new Dictionary<string, String>();

            foreach (String key in folderIndex.Keys)
            {
                if (!pathIndex.ContainsKey(folderIndex[key].Id.UniqueId))
                {
                    pathIndex.Add(folderIndex[key].Id.UniqueId, key.Replace(RootFolderName, ""));
                }
            }

            return pathIndex;

        }


        /// <summary>
        /// Maps unique id to Folder for direct lookups, such as the ancestor walk in
        /// GetConstrainedTree. Dictionary.Add throws ArgumentException when one id appears twice in
        /// ffResults.
        /// </summary>
        internal static Dictionary<string, Folder> IndexEWSFolderById(FindFoldersResults ffResults)
        {
            Dictionary<string, Folder> IndexFolder = new Dictionary<string, Folder>();

            foreach (Folder fn in ffResults.Folders)
            {
                IndexFolder.Add(fn.Id.UniqueId, fn);
            }
            return IndexFolder;
        }
        /// <summary>
        /// Soft-deletes each item in efEWSFolder whose "pstImportEntryID" value is not a key of
        /// pstHash, logging its subject. Items that lack that property never enter ewsHash, so they
        /// are never deleted here. Keys are compared with the Hashtable's default, case-sensitive
        /// string equality.
        /// </summary>
        internal static void SyncDeleteItems(ExchangeService esExchangeService, Folder efEWSFolder, Hashtable pstHash)
        {
            // The whole folder is read into the hash before any deletion starts, and each deletion
            // is a separate request.
            Hashtable ewsHash = GetCurrentItemHashSubject(esExchangeService, efEWSFolder);
            foreach (String key in ewsHash.Keys)
            {
                Boolean foundKey = false;

                if (pstHash.ContainsKey(key))
                {
                    foundKey = true;
                }
                if (!foundKey)
                {
                    Utils.DebugLog("Deleting Item Subject : " + ((Item)(ewsHash[key])).Subject, false);
                    ((Item)(ewsHash[key])).Delete(DeleteMode.SoftDelete);
                }
            }
        }

        /// <summary>
        /// Returns the UserDN setting from the Autodiscover SOAP endpoint on
        /// MainForm.AutoDiscoServerName, or an empty string when no setting comes back. Unlike
        /// GetExchangeService, a missing setting is only logged, not thrown. Exceptions from the
        /// Autodiscover call itself are not caught here.
        /// </summary>
        internal static String GetExchangeLegDN(String emEmailAddress, NetworkCredential ncCred)
        {
            String serverDN = "";

            AutodiscoverService dscService = new AutodiscoverService(ExchangeVersion.Exchange2010_SP2);
            dscService.Url = new Uri(" https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.svc");
            dscService.Credentials = ncCred;
            dscService.EnableScpLookup = false;
            dscService.RedirectionUrlValidationCallback = adAutoDiscoCallBack;
            dscService.PreAuthenticate = true;
            dscService.KeepAlive = false;

            GetUserSettingsResponse response = dscService.GetUserSettings(emEmailAddress,
                        UserSettingName.UserDN); // UserDN
            if (response.Settings.Count >= 1)
            {
                serverDN = (String)response.Settings[UserSettingName.UserDN];
            }
            else
            {
                if (response.ErrorMessage != null)
                {
                    Utils.DebugLog(response.ErrorMessage, false);
                }
                Utils.DebugLog("##### Issue detected with Office365 license for the Mailbox being accessed, ensure a full license is assigned to the Mailbox being accessed. Mailboxes that are using Kiosk licenses are not supported.", false);
            }
            return serverDN;
        }

        /// <summary>
        /// Posts a plain XML Autodiscover request for emEmailAddress and returns the
        /// AutoDiscoverSMTPAddress found in the response, or emEmailAddress unchanged when the
        /// response has none. The endpoint is the NORRADOR_AUTODISCOVER_URL environment variable
        /// when it is defined, otherwise autodiscover.xml on MainForm.AutoDiscoServerName. One
        /// redirect given by a Location header is followed, and only to an HTTPS target.
        /// </summary>
        public static String GetUsersPrimarySTMPAddress(NetworkCredential Credential, String emEmailAddress)
        {

            // ServicePointManager settings are process-wide, so they apply to every later HTTP
            // connection, not just this request: at most 10 connections per endpoint, and idle
            // connections dropped after 5000 ms.
            System.Net.ServicePointManager.DefaultConnectionLimit = 10;
            // Speeds up the request to autodiscover
            System.Net.ServicePointManager.MaxServicePointIdleTime = 5000;
            // TLS 1.2 is added to the protocols enabled for the whole process.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            string EWSActiveSync = "";
            string EWS = "";
            string url = Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? "https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.xml";
            string r = "";
            string server = "";
            string EWSType = "";


            string stprequest = "<Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006\"><Request><EMailAddress>" + emEmailAddress + "</EMailAddress><AcceptableResponseSchema>http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a</AcceptableResponseSchema></Request></Autodiscover>";

            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            System.Net.NetworkCredential Credential2 = Credential;

            // ContentLength must be the UTF-8 byte count of the body, not its character count, and
            // it must be set before the body is written; the two counts differ for non-ASCII
            // addresses.
            byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(stprequest);
            request.ContentLength = requestBytes.Length;
            request.ContentType = "text/xml";
            // Add the Office User Agent Header
            request.UserAgent = @"Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
            request.Headers.Add("Translate", "F");
            request.Method = "POST";
            request.Credentials = Credential2;
            request.KeepAlive = false;
            request.ServicePoint.MaxIdleTime = 5000;
            request.ServicePoint.ConnectionLimit = 10;
            System.IO.Stream requestStream = request.GetRequestStream();
            requestStream.Write(requestBytes, 0, requestBytes.Length);
            requestStream.Close();
            requestStream.Dispose();
            // With automatic redirects off, a redirect comes back as a response carrying a
            // Location header instead of being followed silently, so the code below can check the
            // target first.
            request.AllowAutoRedirect = false;
            // With redirects off, GetResponse returns a 3xx answer as a response, while status
            // codes of 400 and above still throw WebException.
            System.Net.WebResponse response = request.GetResponse();
            String redirect = response.Headers.Get("Location");
            if (redirect != null)
            {
                response.Close();
                response = null;
                GC.Collect();

                // A relative Location is resolved against the original request URI. The redirect
                // request resends the same body bytes with the same credentials and the same
                // connection settings.
                Uri redirectUri = new Uri(request.RequestUri, redirect);
                // Only HTTPS targets are followed; any other scheme throws WebException before a
                // second request is created.
                if (!adAutoDiscoCallBack(redirectUri.AbsoluteUri))
                {
                    throw new WebException("Autodiscover redirect to a non-HTTPS URL was not followed : " + redirectUri.AbsoluteUri);
                }

                System.Net.HttpWebRequest redirectRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(redirectUri);
                redirectRequest.KeepAlive = false;
                redirectRequest.ServicePoint.MaxIdleTime = 5000;
                redirectRequest.ServicePoint.ConnectionLimit = 10;
                redirectRequest.ContentLength = requestBytes.Length;
                redirectRequest.ContentType = "text/xml";
                redirectRequest.Headers.Add("Translate", "F");
                redirectRequest.UserAgent = @"Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
                redirectRequest.Method = "POST";
                redirectRequest.Credentials = Credential2;
                System.IO.Stream redirectStream = redirectRequest.GetRequestStream();
                redirectStream.Write(requestBytes, 0, requestBytes.Length);
                redirectStream.Close();
                redirectStream.Dispose();
                GC.Collect();
                response = redirectRequest.GetResponse();
            }
            System.Threading.Thread.Sleep(500);
            System.IO.Stream responseStream = response.GetResponseStream();
            System.Xml.XmlDocument Xmlaccount = new System.Xml.XmlDocument();
            // With XmlResolver null, the response document cannot make XmlDocument fetch external
            // resources such as a DTD.
            Xmlaccount.XmlResolver = null;
            Xmlaccount.Load(responseStream);

            // Determine the Primary SMTP Address
            foreach (Object obj in Xmlaccount.GetElementsByTagName("User"))
            {
                // Every User element is searched, and if several carry AutoDiscoverSMTPAddress,
                // the last one wins.
                foreach (System.Xml.XmlNode node2 in ((System.Xml.XmlNode)obj).ChildNodes)
                {
                    string z = node2.Name;
                    if (z == "AutoDiscoverSMTPAddress")
                    {
                        emEmailAddress = node2.InnerText;
                    }
                }
            }

            // Determine the Server settings
            System.Xml.XmlNodeList elemList = Xmlaccount.GetElementsByTagName("Protocol");
            EWSType = "";
            foreach (Object obj in elemList)
            {
                foreach (System.Xml.XmlNode node2 in ((System.Xml.XmlNode)obj).ChildNodes)
                {
                    switch (node2.Name)
                    {
                        case "Type":
                            EWSType = node2.InnerText;
                            break;
                        case "CertPrincipalName":
                            r = node2.InnerText;
                            break;
                        case "Server":
                            if (EWSType == "EXCH")
                            {
                                server = node2.InnerText;
                            };
                            if (EWSType == "EXHTTP")
                            {
                                if (EWS == "")
                                {
                                    EWS = node2.InnerText;
                                }
                            }
                            else
                            {
                                EWSActiveSync = node2.InnerText;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            if (MainForm.Office365Version >= 15)
            {
                string imp2 = "msstd:" + EWSActiveSync;
                string imp = "msstd:" + EWS;
            }


            responseStream.Close();
            responseStream.Dispose();
            response.Close();
            response = null;
            Xmlaccount = null;

            return emEmailAddress;
        }

        /// <summary>
        /// Builds the same lowercased paths as IndexEWSFolders, by the same rules and with the same
        /// "No Folder Path" exceptions, but maps them to FolderId, which is all the batched Sync
        /// methods need to address a parent. A change to the path rules must be made in this
        /// method, IndexEWSFolders and IndexEWSFoldersIDExport together, or their keys will
        /// disagree.
        /// </summary>
        internal static Dictionary<string, FolderId> IndexEWSFoldersID(FindFoldersResults ffResults)
        {
            Dictionary<String, String> Folders = new Dictionary<string, string>();
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);

            Dictionary<string, FolderId> idxFolders = new Dictionary<string, FolderId>();

            foreach (Folder fn in ffResults.Folders)
            {
                String path = "";
                Object oSourceFolderPath = null;
                if (fn.TryGetProperty(folderPathProp, out oSourceFolderPath))
                {
                    if (fn.DisplayName == "Top of Information Store" && oSourceFolderPath == null)
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        if (Folders.Count == 0)
                        {
                            // Add Parent folder to dictionary
                            path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            if (fn.DisplayName.Contains(@"\"))
                            {
                                path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                            }

                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                        else
                        {
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                                }
                            }

                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(path.ToLower(), fn.Id);
                    }
                }
                else
                {
                    if (fn.DisplayName == "Top of Information Store")
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        // Add Parent folder to dictionary
                        if (Folders.Count == 0)
                        {
                            throw new Exception("No Folder Path");
                        }
                        else
                        {
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                throw new Exception("No Folder Path");
                            }
                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(path.ToLower(), fn.Id);
                    }
                }
            }
            return idxFolders;
        }
        /// <summary>
        /// Pages through every item in efEWSFolder, 1000 at a time, and records in PSTCustomKeys
        /// each "pstImportEntryID" value with the item's LastModifiedTime. With IncludeKeys it also
        /// records each item's source key and search key, keyed by lowercase hex, with an
        /// EWSItemObject holding the time and EWS id. For every key the first item seen wins. Here
        /// PSTCustomKeys values are modification times, whereas GetCurrentItemHashDelta stores
        /// EWSItemObject values in the same field.
        /// </summary>
        internal static EWSFolderItemHash GetCurrentItemHash(ExchangeService esExchangeService, Folder efEWSFolder, Boolean IncludeKeys)
        {
            EWSFolderItemHash ewsFolderItemHash = new EWSFolderItemHash();
            // PSTCustomKeys is always created; the two key tables are created only with
            // IncludeKeys and are otherwise not assigned here.
            ewsFolderItemHash.PSTCustomKeys = new Hashtable();
            if (IncludeKeys)
            {
                ewsFolderItemHash.SearchKeys = new Hashtable();
                ewsFolderItemHash.SourceKeys = new Hashtable();
            }
            try
            {
                ExtendedPropertyDefinition sourceKeyProp = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pidTagSearchKey = new ExtendedPropertyDefinition(0x300B, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pidTagEntryId = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pstEntryIDAtt = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstImportEntryID", MapiPropertyType.String);
                ItemView view = new ItemView(1000);
                PropertySet props = null;
                if (IncludeKeys)
                {
                    PropertySet oldProps = new PropertySet(BasePropertySet.IdOnly);
                    oldProps.Add(pstEntryIDAtt);
                    oldProps.Add(ItemSchema.LastModifiedTime);
                    oldProps.Add(sourceKeyProp);
                    oldProps.Add(pidTagSearchKey);
                    oldProps.Add(pidTagEntryId);
                    props = oldProps;
                }
                else
                {
                    PropertySet oldProps = new PropertySet(BasePropertySet.IdOnly);
                    oldProps.Add(pstEntryIDAtt);
                    oldProps.Add(ItemSchema.LastModifiedTime);
                    props = oldProps;
                }
                view.PropertySet = props;
                FindItemsResults<Item> findResults = null;
                do
                {
                    try
                    {
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }
                    catch (Exception eErr)
                    {
                        // Each page gets one retry. The error is logged, the shared cookie
                        // container is replaced after a 401, and the code waits before requesting
                        // the same page again. A second failure leaves the loop and is rethrown by
                        // the outer catch.
                        Utils.DebugLog("FindItems Error : " + eErr.Message + Environment.NewLine + eErr.StackTrace, false);
                        if (eErr.Message.Contains("401"))
                        {
                            // The new container goes into the static MainForm.SharedCookies, so
                            // services that GetExchangeService creates later use it too, and into
                            // this service.
                            MainForm.SharedCookies = new System.Net.CookieContainer();
                            esExchangeService.CookieContainer = MainForm.SharedCookies;
                        }
                        Boolean backoffActive = false;
                        if (eErr is ServiceResponseException)
                        {
                            // Utils.ProcessBackoff is consulted only for ServiceResponseException.
                            // When it returns true the fixed wait is skipped. Otherwise the wait
                            // is 300000 ms (five minutes) with MainForm.EnableThrottleRateDelay
                            // set, or 60000 ms without it.
                            backoffActive = Utils.ProcessBackoff(eErr);
                        }
                        if (!backoffActive)
                        {
                            if (MainForm.EnableThrottleRateDelay)
                            {
                                Utils.DebugLog("Throttle exception wait 5 minutes and resume ", true);
                                System.Threading.Thread.Sleep(300000);
                            }
                            else
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                System.Threading.Thread.Sleep(60000);
                            }
                        }
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }

                    foreach (Item fItem in findResults.Items)
                    {
                        Object pstEntryID = null;
                        if (fItem.TryGetProperty(pstEntryIDAtt, out pstEntryID))
                        {
                            // Hashtable.Contains tests keys, so a second item with the same
                            // "pstImportEntryID" is ignored and the first one is kept.
                            if (!ewsFolderItemHash.PSTCustomKeys.Contains((String)pstEntryID))
                            {
                                ewsFolderItemHash.PSTCustomKeys.Add((String)pstEntryID, fItem.LastModifiedTime);
                            }
                        }
                        if (IncludeKeys)
                        {
                            Object keyVal = null;
                            Object keyValSearch;
                            if (fItem.TryGetProperty(sourceKeyProp, out keyVal))
                            {
                                // Binary keys become lowercase hex strings through Utils.ByteToHex
                                // so they can serve as hash keys with ordinary string equality.
                                String t = Utils.ByteToHex((Byte[])keyVal).ToLower();
                                if (!ewsFolderItemHash.SourceKeys.ContainsKey(t))
                                {
                                    EWSItemObject item = new EWSItemObject();
                                    item.LastModifiedTime = fItem.LastModifiedTime;
                                    item.EWSid = fItem.Id.UniqueId;
                                    ewsFolderItemHash.SourceKeys.Add(t, item);
                                }
                            }

                            keyValSearch = null;
                            if (fItem.TryGetProperty(pidTagSearchKey, out keyValSearch))
                            {
                                String t = Utils.ByteToHex((Byte[])keyValSearch).ToLower();
                                if (!ewsFolderItemHash.SearchKeys.ContainsKey(t))
                                {
                                    EWSItemObject item = new EWSItemObject();
                                    item.LastModifiedTime = fItem.LastModifiedTime;
                                    item.EWSid = fItem.Id.UniqueId;
                                    ewsFolderItemHash.SearchKeys.Add(t, item);
                                } 
                            }

                        }
                    }
                    // For 2500 items the pages start at 0, 1000 and 2000, and the last one returns
                    // 500 with MoreAvailable false.
                    view.Offset += findResults.Items.Count;
                } while (findResults.MoreAvailable);
                view.PropertySet = props;
            }
            catch (Exception eErr)
            {
                Utils.DebugLog("Problems getting current items hash " + eErr.Message, false);
                throw new Exception("Problems getting current items hash " + eErr.Message);
            }
            return ewsFolderItemHash;
        }

        /// <summary>
        /// Uses the same paging, retry and first-wins key rules as GetCurrentItemHash, but each
        /// PSTCustomKeys entry is an EWSItemObject carrying the EWS id, modification time, subject,
        /// received time, item class and, for email messages, the read state. All these properties
        /// are always requested, while SourceKeys and SearchKeys are filled only when IncludeKeys
        /// is set.
        /// </summary>
        internal static EWSFolderItemHash GetCurrentItemHashDelta(ExchangeService esExchangeService, Folder efEWSFolder, Boolean IncludeKeys)
        {
            EWSFolderItemHash ewsFolderItemHash = new EWSFolderItemHash();
            ewsFolderItemHash.PSTCustomKeys = new Hashtable();
            if (IncludeKeys)
            {
                ewsFolderItemHash.SearchKeys = new Hashtable();
                ewsFolderItemHash.SourceKeys = new Hashtable();
            }
            try
            {
                ExtendedPropertyDefinition sourceKeyProp = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pidTagSearchKey = new ExtendedPropertyDefinition(0x300B, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pidTagEntryId = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
                ExtendedPropertyDefinition pstEntryIDAtt = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstImportEntryID", MapiPropertyType.String);
                ItemView view = new ItemView(1000);
                PropertySet props = null;
                PropertySet oldProps = new PropertySet(BasePropertySet.IdOnly);
                oldProps.Add(pstEntryIDAtt);
                oldProps.Add(ItemSchema.LastModifiedTime);
                oldProps.Add(sourceKeyProp);
                oldProps.Add(pidTagSearchKey);
                oldProps.Add(pidTagEntryId);
                oldProps.Add(EmailMessageSchema.IsRead);
                oldProps.Add(EmailMessageSchema.IsReadReceiptRequested);
                oldProps.Add(ItemSchema.Subject);
                oldProps.Add(ItemSchema.DateTimeReceived);
                oldProps.Add(ItemSchema.ItemClass);
                props = oldProps;
                view.PropertySet = props;
                FindItemsResults<Item> findResults = null;
                do
                {
                    try
                    {
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }
                    catch (Exception eErr)
                    {
                        Utils.DebugLog("FindItems Error : " + eErr.Message + Environment.NewLine + eErr.StackTrace, false);
                        if (eErr.Message.Contains("401"))
                        {
                            MainForm.SharedCookies = new System.Net.CookieContainer();
                            esExchangeService.CookieContainer = MainForm.SharedCookies;
                        }
                        Boolean backoffActive = false;
                        if (eErr is ServiceResponseException)
                        {
                            backoffActive = Utils.ProcessBackoff(eErr);
                        }
                        if (!backoffActive)
                        {
                            if (MainForm.EnableThrottleRateDelay)
                            {
                                Utils.DebugLog("Throttle exception wait 5 minutes and resume ", true);
                                System.Threading.Thread.Sleep(300000);
                            }
                            else
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                System.Threading.Thread.Sleep(60000);
                            }
                        }
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }

                    foreach (Item fItem in findResults.Items)
                    {
                        Object pstEntryID = null;
                        if (fItem.TryGetProperty(pstEntryIDAtt, out pstEntryID))
                        {
                            if (!ewsFolderItemHash.PSTCustomKeys.Contains((String)pstEntryID))
                            {
                                EWSItemObject jItem = new EWSItemObject();
                                jItem.LastModifiedTime = fItem.LastModifiedTime;
                                jItem.EWSid = fItem.Id.UniqueId;
                                // Read state exists only on email messages, so other item types
                                // leave these EWSItemObject fields unassigned.
                                if (fItem is EmailMessage)
                                {
                                    jItem.isRead = ((EmailMessage)fItem).IsRead;
                                    jItem.isReadReceiptRequested = ((EmailMessage)fItem).IsRead;
                                }
                                if (fItem is MeetingRequest)
                                {
                                    jItem.isRead = ((EmailMessage)(MeetingRequest)fItem).IsRead;
                                    jItem.isReadReceiptRequested = ((EmailMessage)(MeetingRequest)fItem).IsRead;
                                }
                                jItem.Subject = fItem.Subject;
                                jItem.DateTimeReceived = fItem.DateTimeReceived;
                                jItem.ItemClass = fItem.ItemClass;

                                // Only the first item carrying a given "pstImportEntryID" is
                                // stored.
                                ewsFolderItemHash.PSTCustomKeys.Add((String)pstEntryID, jItem);
                            }
                        }
                        if (IncludeKeys)
                        {
                            Object keyVal = null;
                            Object keyValSearch;
                            if (fItem.TryGetProperty(sourceKeyProp, out keyVal))
                            {
                                String t = Utils.ByteToHex((Byte[])keyVal).ToLower();
                                if (!ewsFolderItemHash.SourceKeys.ContainsKey(t))
                                {
                                    EWSItemObject item = new EWSItemObject();
                                    item.LastModifiedTime = fItem.LastModifiedTime;
                                    item.EWSid = fItem.Id.UniqueId;
                                    if (fItem is EmailMessage)
                                    {
                                        item.isRead = ((EmailMessage)fItem).IsRead;
                                    }
                                    ewsFolderItemHash.SourceKeys.Add(t, item);
                                }
                            }

                            keyValSearch = null;
                            if (fItem.TryGetProperty(pidTagSearchKey, out keyValSearch))
                            {
                                String t = Utils.ByteToHex((Byte[])keyValSearch).ToLower();
                                if (!ewsFolderItemHash.SearchKeys.ContainsKey(t))
                                {
                                    EWSItemObject item = new EWSItemObject();
                                    item.LastModifiedTime = fItem.LastModifiedTime;
                                    item.EWSid = fItem.Id.UniqueId;
                                    ewsFolderItemHash.SearchKeys.Add(t, item);
                                    if (fItem is EmailMessage)
                                    {
                                        item.isRead = ((EmailMessage)fItem).IsRead;
                                    }
                                }
                            }

                        }
                    }
                    view.Offset += findResults.Items.Count;
                } while (findResults.MoreAvailable);
                view.PropertySet = props;

            }
            catch (Exception eErr)
            {
                Utils.DebugLog("Problems getting current items hash " + eErr.Message, false);
                throw new Exception("Problems getting current items hash " + eErr.Message);
            }
            return ewsFolderItemHash;
        }

        /// <summary>
        /// Maps each item's "pstImportEntryID" value to the Item itself, loaded with only its id,
        /// that property, LastModifiedTime and Subject. SyncDeleteItems uses the result to delete
        /// items by key and to log their subjects. The first item with a given key wins, and items
        /// without the property are left out.
        /// </summary>
        internal static Hashtable GetCurrentItemHashSubject(ExchangeService esExchangeService, Folder efEWSFolder)
        {
            Hashtable currentHash = new Hashtable();
            try
            {
                ExtendedPropertyDefinition pstEntryIDAtt = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "pstImportEntryID", MapiPropertyType.String);
                ItemView view = new ItemView(1000);
                PropertySet props = new PropertySet(BasePropertySet.IdOnly);
                props.Add(pstEntryIDAtt);
                props.Add(ItemSchema.LastModifiedTime);
                props.Add(ItemSchema.Subject);
                view.PropertySet = props;
                FindItemsResults<Item> findResults = null;
                do
                {
                    try
                    {
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }
                    catch (Exception eErr)
                    {
                        // The retry rule differs from the other hash methods. A message containing
                        // "try again" in any case adds a 60000 ms wait, every failure then waits
                        // 10000 ms, and the page is retried once; a second failure goes to the
                        // outer catch.
                        Utils.DebugLog("FindItems Error : " + eErr.Message + Environment.NewLine + eErr.StackTrace, false);
                        if (eErr.Message.Contains("401"))
                        {
                            MainForm.SharedCookies = new System.Net.CookieContainer();
                            esExchangeService.CookieContainer = MainForm.SharedCookies;
                        }
                        if (eErr.Message.ToLower().Contains("try again"))
                        {
                            Utils.DebugLog("Throttle limit exhasted waiting 1 minute for recharge", false);
                            System.Threading.Thread.Sleep(60000);
                        }
                        Utils.DebugLog("Will Retry in 10 Seconds", false);
                        System.Threading.Thread.Sleep(10000);
                        findResults = esExchangeService.FindItems(efEWSFolder.Id, view);
                    }

                    foreach (Item fItem in findResults.Items)
                    {
                        Object pstEntryID = null;
                        if (fItem.TryGetProperty(pstEntryIDAtt, out pstEntryID))
                        {
                            if (!currentHash.Contains((String)pstEntryID))
                            {
                                currentHash.Add((String)pstEntryID, fItem);
                            }
                        }
                    }
                    view.Offset += findResults.Items.Count;
                } while (findResults.MoreAvailable);
                view.PropertySet = props;

            }
            catch (Exception eErr)
            {
                Utils.DebugLog("Problems getting current items hash " + eErr.Message, false);
                throw new Exception("Problems getting current items hash " + eErr.Message);
            }
            return currentHash;
        }

        /// <summary>
        /// Returns the mailbox address of the directory entry whose display name equals Name
        /// ignoring case, or null. A name that found no match is put into
        /// MainForm.skSkipResolutionList under its lowercase form, so later calls for it return
        /// null at once without a server call. If the lookup throws, the name is not added to that
        /// list and will be tried again next time.
        /// </summary>
        internal static String resolveName(ExchangeService esExchangeService, String Name)
        {
            String EmailAddress = null;
            // The skip list is keyed by the lowercased name, so "Ann Lee" and "ann lee" share one
            // entry.
            if (!MainForm.skSkipResolutionList.ContainsKey(Name.ToLower()))
            {
                string savedHeader = "";
                try
                {
                    // The anchor header is taken off for the directory lookup. In finally it is
                    // put back only if it had a value and is not present again, so a service that
                    // came in with the header leaves with it.
                    if (esExchangeService.HttpHeaders != null && esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out savedHeader))
                    {
                        esExchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                    }
                    // ResolveName with returnContactDetails true fills Contact for directory
                    // entries. When several entries match the display name, the last one
                    // enumerated supplies the address.
                    foreach (NameResolution nr in esExchangeService.ResolveName(Name, ResolveNameSearchLocation.DirectoryOnly, true))
                    {
                        if (nr.Contact != null && nr.Contact.DisplayName.ToLower() == Name.ToLower())
                        {
                            if (!MainForm.skSkipResolutionList.ContainsKey(Name.ToLower()))
                            {
                                EmailAddress = nr.Mailbox.Address;
                            }
                        }
                    }
                    if (EmailAddress == null)
                    {
                        MainForm.skSkipResolutionList.Add(Name.ToLower(), "");
                    }
                }
                catch (Exception rnErr)
                {
                    if (MainForm.Office365Version >= 15 && rnErr is ServiceResponseException)
                    {
                        // For Office365Version 15 or later, a ServiceResponseException goes to
                        // Utils.ProcessBackoff before it is logged. The error is not rethrown, so
                        // the method returns null.
                        Utils.ProcessBackoff(rnErr);
                    }
                    Utils.DebugLog("Address resolution problems : " + rnErr.Message, false);
                }
                finally
                {
                    if (savedHeader != null && savedHeader != "" && esExchangeService.HttpHeaders != null)
                    {
                        String s = "";
                        if (!esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out s))
                        {
                            esExchangeService.HttpHeaders.Add("X-AnchorMailbox", savedHeader);
                        }
                    }
                }
            }
            return EmailAddress;
        }

        /// <summary>
        /// Like resolveName, but takes the mailbox address of the last resolution returned without
        /// comparing display names, so any match for Name is accepted. The skip list is checked
        /// again before Add because Dictionary.Add throws on a key that is already present.
        /// </summary>
        internal static String resolveNameSMTP(ExchangeService esExchangeService, String Name)
        {
            String EmailAddress = null;
            if (!MainForm.skSkipResolutionList.ContainsKey(Name.ToLower()))
            {
                string savedHeader = "";
                try
                {
                    if (esExchangeService.HttpHeaders != null && esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out savedHeader))
                    {
                        esExchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                    }
                    foreach (NameResolution nr in esExchangeService.ResolveName(Name, ResolveNameSearchLocation.DirectoryOnly, true))
                    {
                        EmailAddress = nr.Mailbox.Address;
                    }
                    if (EmailAddress == null)
                    {
                        if (!MainForm.skSkipResolutionList.ContainsKey(Name.ToLower()))
                        {
                            MainForm.skSkipResolutionList.Add(Name.ToLower(), "");
                        }
                    }
                }
                catch (Exception rnErr)
                {
                    if (MainForm.Office365Version >= 15 && rnErr is ServiceResponseException)
                    {
                        Utils.ProcessBackoff(rnErr);
                    }
                    Utils.DebugLog("Address resolution problems : " + rnErr.Message, false);
                }
                finally
                {
                    if (savedHeader != null && savedHeader != "" && esExchangeService.HttpHeaders != null)
                    {
                        String s = "";
                        if (!esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out s))
                        {
                            esExchangeService.HttpHeaders.Add("X-AnchorMailbox", savedHeader);
                        }
                    }
                }
            }
            return EmailAddress;
        }

        internal static bool adAutoDiscoCallBack(string redirectionUrl)
        {
            // Return true if the URL is an HTTPS URL.
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }


        /// <summary>
        /// Keys each permission entry of fsFolder as "anonymous", "default" or the user's
        /// lowercased primary SMTP address, the same strings the permission builders below
        /// recognise. Permissions must already be loaded on fsFolder. A user listed twice makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        internal static Dictionary<String, FolderPermission> PermissionToDictionary(Folder fsFolder)
        {
            Dictionary<String, FolderPermission> perPermissions = new Dictionary<string, FolderPermission>();
            foreach (FolderPermission fp in fsFolder.Permissions)
            {
                if (fp.UserId.StandardUser != null)
                {
                    if (fp.UserId.StandardUser == StandardUser.Anonymous)
                    {
                        perPermissions.Add("anonymous", fp);
                    }
                    if (fp.UserId.StandardUser == StandardUser.Default)
                    {
                        perPermissions.Add("default", fp);
                    }
                }
                else
                {
                    perPermissions.Add(fp.UserId.PrimarySmtpAddress.ToString().ToLower(), fp);
                }
            }
            return perPermissions;
        }

        /// <summary>
        /// Writes an HTML table of permissions for ewsFolder and every folder below it to
        /// fnFileName. Each row holds the folder path, the Default user's permissions and a
        /// "smtp=permissions;" list of named users; the table has no column for the Anonymous user.
        /// Each subfolder is loaded with its permissions by its own request, so a tree of 500
        /// folders costs 500 Load calls after the hierarchy query.
        /// </summary>
        internal static void GeneratePermissionsReport(Folder ewsFolder, String fnFileName)
        {
            String data = @"<html><head><title></title> <style type=""text/css"">.style1 {background-color: #99CCFF;} </style></head><body style=""height: 623px""> <table style=""width:100%;""><tr><td class=""style1""> FolderName</td><td class=""style1"">Default Perms</td><td class=""style1"">User Perms</td></tr>";
            // Load() refreshes the root folder's first-class properties before its permissions are
            // read.
            ewsFolder.Load();
            String defPerms = "";
            String perms = "";
            foreach (FolderPermission fsFolder in ewsFolder.Permissions)
            {
                if (fsFolder.UserId.StandardUser != null)
                {
                    if (fsFolder.UserId.StandardUser == StandardUser.Anonymous)
                    {
                        PermissionToString(fsFolder);
                    }
                    if (fsFolder.UserId.StandardUser == StandardUser.Default)
                    {
                        defPerms = PermissionToString(fsFolder);
                    }
                }
                else
                {
                    perms = perms + fsFolder.UserId.PrimarySmtpAddress + "=" + PermissionToString(fsFolder) + ";";
                }
            }
            // The subtree comes from GetFolderHierarchy, so the folders listed follow that
            // method's folderType and configuration filter.
            FindFoldersResults ffResults = GetFolderHierarchy(ewsFolder.Service, ewsFolder.Id);

            // Paths come from IndexEWSFolders through IndexEWSIDtoPath. A folder that index could
            // not place falls back to its raw path property below.
            Dictionary<String,String> folders = IndexEWSIDtoPath(IndexEWSFolders(ffResults));

            data = data + "<tr><td>" + ewsFolder.DisplayName + "</td>" + Environment.NewLine + "<td>" + defPerms + "</td>" + Environment.NewLine + "<td>" + perms + "</td></tr>";

            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            // The folders returned by FindFolders are reloaded with Permissions added to the
            // first-class properties before their permissions are read.
            PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);
            props.Add(FolderSchema.Permissions);

            foreach (Folder ff in ffResults.Folders)
            {
                String folderPath = "";
                Object oSourceFolderPath = null;
                ff.TryGetProperty(folderPathProp, out oSourceFolderPath);

                if (folders.ContainsKey(ff.Id.UniqueId))
                {
                    folderPath = folders[ff.Id.UniqueId];
                }
                else
                {
                    folderPath = (String)oSourceFolderPath;
                }

                

                ff.Load(props);
                // Both strings are reset for each folder so that a row never inherits the previous
                // folder's values.
                defPerms = "";
                perms = "";
                foreach (FolderPermission fp in ff.Permissions)
                {
                    if (fp.UserId.StandardUser != null)
                    {
                        if (fp.UserId.StandardUser == StandardUser.Anonymous)
                        {
                            PermissionToString(fp);
                        }
                        if (fp.UserId.StandardUser == StandardUser.Default)
                        {
                            defPerms = PermissionToString(fp);
                        }
                    }
                    else
                    {
                        perms = perms + fp.UserId.PrimarySmtpAddress + "=" + PermissionToString(fp) + ";";
                    }
                }
                // The path goes through the same FE-FF byte substitution as the index methods
                // before it is written. Names and addresses are inserted into the HTML exactly as
                // they are.
                data = data + "<tr><td>" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(folderPath)).Replace("FE-FF", "5C-00").Replace("-", ""))) + "</td><td>" + defPerms + "</td>" + Environment.NewLine + "<td>" + perms + "</td></tr>" + Environment.NewLine;
            }

            data = data + "</table></body></html>" + Environment.NewLine;
            // StreamWriter with a path creates the file or overwrites an existing one, writing
            // UTF-8.
            StreamWriter sr = new StreamWriter(fnFileName);
            sr.Write(data);
            sr.Flush();
            sr.Close();
        }

        /// <summary>
        /// Formats one permission. A Custom level lists each flag as "Name=value;", for example
        /// "ReadItems=FullDetails;EditItems=None;..." and so on through FolderVisible. Any named
        /// level is written as its enum name, such as "Reviewer" or "Editor".
        /// </summary>
        internal static String PermissionToString(FolderPermission fpFolderPermission)
        {
            String perms = "";
            if (fpFolderPermission.PermissionLevel == FolderPermissionLevel.Custom)
            {
                perms = "ReadItems=" + fpFolderPermission.ReadItems.ToString() + ";";
                perms = perms + "EditItems=" + fpFolderPermission.EditItems.ToString() + ";";
                perms = perms + "DeleteItems=" + fpFolderPermission.DeleteItems.ToString() + ";";
                perms = perms + "CanCreate=" + ((Boolean)fpFolderPermission.CanCreateItems).ToString() + ";";
                perms = perms + "CanCreateSubFolders=" + fpFolderPermission.CanCreateSubFolders.ToString() + ";";
                perms = perms + "FolderContact=" + fpFolderPermission.IsFolderContact.ToString() + ";";
                perms = perms + "FolderOwner=" + fpFolderPermission.IsFolderOwner.ToString() + ";";
                perms = perms + "FolderVisible=" + ((Boolean)fpFolderPermission.IsFolderVisible).ToString() + ";";
            }
            else
            {
                perms = fpFolderPermission.PermissionLevel.ToString();
            }
            return perms;
        }

        /// <summary>
        /// Inverts pfFolders (EntryID to path) into lowercased path to EntryID. Two PST folders
        /// whose paths differ only by case, such as "\Inbox" and "\INBOX", make Add throw
        /// ArgumentException.
        /// </summary>
        internal static Dictionary<String, String> IndexPSTFolders(Dictionary<String, String> pfFolders)
        {
            Dictionary<String, String> IndexedPSTFolders = new Dictionary<String, String>();

            foreach (String key in pfFolders.Keys)
            {
                IndexedPSTFolders.Add(pfFolders[key].ToLower(), key);
            }
            return IndexedPSTFolders;
        }

        /// <summary>
        /// Computes paths with the same rules as IndexEWSFolders, including the "No Folder Path"
        /// exceptions, but returns a map from unique id to Folder. The paths only serve to build
        /// each child's path from its parent's.
        /// </summary>
        internal static Dictionary<string, Folder> IndexEWSFoldersIDExport(FindFoldersResults ffResults)
        {
            Dictionary<String, String> Folders = new Dictionary<string, string>();
            ExtendedPropertyDefinition folderPathProp = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);

            Dictionary<string, Folder> idxFolders = new Dictionary<string, Folder>();

            foreach (Folder fn in ffResults.Folders)
            {
                String path = "";
                Object oSourceFolderPath = null;
                if (fn.TryGetProperty(folderPathProp, out oSourceFolderPath))
                {
                    if (fn.DisplayName == "Top of Information Store" && oSourceFolderPath == null)
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        if (Folders.Count == 0)
                        {
                            // Add Parent folder to dictionary
                            path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            if (fn.DisplayName.Contains(@"\"))
                            {
                                path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                            }

                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                        else
                        {
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                path = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((String)oSourceFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = path.Replace(fn.DisplayName, fn.DisplayName.Replace(@"\", "-"));
                                }
                            }

                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(fn.Id.UniqueId, fn);
                    }
                }
                else
                {
                    if (fn.DisplayName == "Top of Information Store")
                    {
                        path = "\\";
                        if (!Folders.ContainsKey(fn.Id.UniqueId))
                        {
                            Folders.Add(fn.Id.UniqueId, path);

                        }
                    }
                    else
                    {
                        // Add Parent folder to dictionary
                        if (Folders.Count == 0)
                        {
                            throw new Exception("No Folder Path");
                        }
                        else
                        {
                            if (Folders.ContainsKey(fn.ParentFolderId.UniqueId))
                            {
                                String parentFolder = Folders[fn.ParentFolderId.UniqueId];
                                if (fn.DisplayName.Contains(@"\"))
                                {
                                    path = parentFolder + @"\" + fn.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    path = parentFolder + @"\" + fn.DisplayName;
                                }
                            }
                            else
                            {
                                throw new Exception("No Folder Path");
                            }
                            if (!Folders.ContainsKey(fn.Id.UniqueId))
                            {
                                Folders.Add(fn.Id.UniqueId, path);

                            }
                        }
                    }
                    if (!idxFolders.ContainsKey(path.ToLower()))
                    {
                        idxFolders.Add(fn.Id.UniqueId, fn);
                    }
                }
            }
            return idxFolders;
        }
        /// <summary>
        /// Builds an EWSProxy Custom permission entry with full read, edit and delete of all items,
        /// item creation and folder visibility; the other builders adjust this base. "default" and
        /// "anonymous", in any case, map to the distinguished users, and any other string is used
        /// as a primary SMTP address. Each value has its Specified flag set because the XML
        /// serializer omits value fields whose Specified flag is false.
        /// </summary>
        public EWSProxy.PermissionType FolderEditorPermissions(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = new EWSProxy.PermissionType();

            EWSProxy.UserIdType userId = new EWSProxy.UserIdType();

            // The | operator evaluates both comparisons; with bool operands the result is the same
            // as with ||.
            if (emEmailaddress.ToLower() == "default" | emEmailaddress.ToLower() == "anonymous")
            {
                userId.DistinguishedUserSpecified = true;
                if (emEmailaddress.ToLower() == "default")
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Default;
                }
                else
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Anonymous;
                }
            }
            else
            {
                userId.PrimarySmtpAddress = emEmailaddress;
            }
            permission.UserId = userId;
            // PermissionLevel Custom tells the server to use the individual rights below rather
            // than a named level.
            permission.PermissionLevel = EWSProxy.PermissionLevelType.Custom;
            permission.ReadItemsSpecified = true;
            permission.ReadItems = EWSProxy.PermissionReadAccessType.FullDetails;
            permission.EditItemsSpecified = true;
            permission.EditItems = EWSProxy.PermissionActionType.All;
            permission.CanCreateItems = true;
            permission.CanCreateItemsSpecified = true;
            permission.DeleteItemsSpecified = true;
            permission.DeleteItems = EWSProxy.PermissionActionType.All;
            permission.IsFolderVisibleSpecified = true;
            permission.IsFolderVisible = true;
            return permission;
        }
        /// <summary>
        /// Editor rights plus the right to create subfolders.
        /// </summary>
        public EWSProxy.PermissionType FolderPublishingEditorPermissions(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = FolderEditorPermissions(emEmailaddress);
            permission.CanCreateSubFolders = true;
            permission.CanCreateSubFoldersSpecified = true;

            return permission;
        }
        /// <summary>
        /// Editor rights plus subfolder creation and folder ownership.
        /// </summary>
        public EWSProxy.PermissionType FolderOwnerPermissions(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = FolderEditorPermissions(emEmailaddress);
            permission.CanCreateSubFolders = true;
            permission.CanCreateSubFoldersSpecified = true;
            permission.IsFolderOwner = true;
            permission.IsFolderOwnerSpecified = true;
            return permission;
        }

        /// <summary>
        /// Editor rights with editing and deleting limited to the user's own items; the Specified
        /// flags set by the base stay true, so the changed values are sent.
        /// </summary>
        public EWSProxy.PermissionType FolderAuthorPermissions(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = FolderEditorPermissions(emEmailaddress);
            permission.EditItems = EWSProxy.PermissionActionType.Owned;
            permission.DeleteItems = EWSProxy.PermissionActionType.Owned;
            return permission;
        }

        /// <summary>
        /// Editor rights with no editing and deletion of the user's own items only; reading,
        /// creating and visibility are kept.
        /// </summary>
        public EWSProxy.PermissionType FolderNonEditingAuthorPermissions(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = FolderEditorPermissions(emEmailaddress);
            permission.EditItems = EWSProxy.PermissionActionType.None;
            permission.DeleteItems = EWSProxy.PermissionActionType.Owned;
            return permission;
        }

        /// <summary>
        /// Author-level rights plus subfolder creation, built directly from the Editor base.
        /// </summary>
        public EWSProxy.PermissionType FolderPublishingAuthorPermissions(String emEmailaddress)
        {
            EWSProxy.PermissionType permission = FolderEditorPermissions(emEmailaddress);
            permission.EditItems = EWSProxy.PermissionActionType.Owned;
            permission.DeleteItems = EWSProxy.PermissionActionType.Owned;
            permission.CanCreateSubFolders = true;
            permission.CanCreateSubFoldersSpecified = true;
            return permission;
        }



        /// <summary>
        /// Custom entry that sees the folder and reads full item details but cannot create, edit or
        /// delete items. The user mapping is the same as in FolderEditorPermissions.
        /// </summary>
        public EWSProxy.PermissionType FolderReviewer(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = new EWSProxy.PermissionType();

            EWSProxy.UserIdType userId = new EWSProxy.UserIdType();

            if (emEmailaddress.ToLower() == "default" | emEmailaddress.ToLower() == "anonymous")
            {
                userId.DistinguishedUserSpecified = true;
                if (emEmailaddress.ToLower() == "default")
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Default;
                }
                else
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Anonymous;
                }
            }
            else
            {
                userId.PrimarySmtpAddress = emEmailaddress;
            }
            permission.UserId = userId;
            permission.PermissionLevel = EWSProxy.PermissionLevelType.Custom;
            permission.ReadItemsSpecified = true;
            permission.ReadItems = EWSProxy.PermissionReadAccessType.FullDetails;
            permission.EditItemsSpecified = true;
            permission.EditItems = EWSProxy.PermissionActionType.None;
            permission.CanCreateItems = false;
            permission.CanCreateItemsSpecified = true;
            permission.DeleteItemsSpecified = true;
            permission.DeleteItems = EWSProxy.PermissionActionType.None;
            permission.IsFolderVisibleSpecified = true;
            permission.IsFolderVisible = true;
            return permission;
        }

        /// <summary>
        /// Custom entry that sees the folder and can create items but cannot read, edit or delete
        /// them.
        /// </summary>
        public EWSProxy.PermissionType FolderContributer(String emEmailaddress)
        {

            EWSProxy.PermissionType permission = new EWSProxy.PermissionType();

            EWSProxy.UserIdType userId = new EWSProxy.UserIdType();

            if (emEmailaddress.ToLower() == "default" | emEmailaddress.ToLower() == "anonymous")
            {
                userId.DistinguishedUserSpecified = true;
                if (emEmailaddress.ToLower() == "default")
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Default;
                }
                else
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Anonymous;
                }
            }
            else
            {
                userId.PrimarySmtpAddress = emEmailaddress;
            }
            permission.UserId = userId;
            permission.PermissionLevel = EWSProxy.PermissionLevelType.Custom;
            permission.ReadItemsSpecified = true;
            permission.ReadItems = EWSProxy.PermissionReadAccessType.None;
            permission.EditItemsSpecified = true;
            permission.EditItems = EWSProxy.PermissionActionType.None;
            permission.CanCreateItems = true;
            permission.CanCreateItemsSpecified = true;
            permission.DeleteItemsSpecified = true;
            permission.DeleteItems = EWSProxy.PermissionActionType.None;
            permission.IsFolderVisibleSpecified = true;
            permission.IsFolderVisible = true;
            return permission;
        }

        /// <summary>
        /// Entry with permission level None and no individual rights set, so none of the item or
        /// folder flags is serialized.
        /// </summary>
        public EWSProxy.PermissionType FolderEmpty(String emEmailaddress)
        {
            EWSProxy.PermissionType permission = new EWSProxy.PermissionType();

            EWSProxy.UserIdType userId = new EWSProxy.UserIdType();

            if (emEmailaddress.ToLower() == "default" | emEmailaddress.ToLower() == "anonymous")
            {
                userId.DistinguishedUserSpecified = true;
                if (emEmailaddress.ToLower() == "default")
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Default;
                }
                else
                {
                    userId.DistinguishedUser = EWSProxy.DistinguishedUserType.Anonymous;
                }
            }
            else
            {
                userId.PrimarySmtpAddress = emEmailaddress;
            }
            permission.UserId = userId;
            permission.PermissionLevel = EWSProxy.PermissionLevelType.None;
            return permission;
        }







        /// <summary>
        /// Starts an asynchronous ExportItems call for the ids in expList, passing
        /// MainForm.cnCurrentGUID as the user state. esExchangeServiceBinding_ExportItemsCompleted
        /// later matches that value against MainForm.exportBatches. BatchSize is logged in whole
        /// megabytes by integer division: 5500000 bytes gives 5500000 / 1024 / 1024 = 5.
        /// </summary>
        internal static void ExportItems1(List<EWSProxy.ItemIdType> expList, EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, RDOFolder rdRDOFolder, int BatchSize)
        {
            EWSProxy.ExportItemsType exportRequest = new EWSProxy.ExportItemsType();
            exportRequest.ItemIds = new EWSProxy.ItemIdType[expList.Count];
            int index = 0;
            foreach (EWSProxy.ItemIdType itemId in expList)
            {
                exportRequest.ItemIds[index] = itemId;
                index++;
            }
            // The completion handler is attached before the call starts, so it is in place when
            // the response arrives.
            esExchangeServiceBinding.ExportItemsCompleted += new EWSProxy.ExportItemsCompletedEventHandler(esExchangeServiceBinding_ExportItemsCompleted);
            Utils.DebugLog(MainForm.cnCurrentGUID + " downloading batch of " + exportRequest.ItemIds.Length + " Items  Size " + (BatchSize / 1024 / 1024).ToString() + " Mb", false);
            esExchangeServiceBinding.ExportItemsAsync(exportRequest, MainForm.cnCurrentGUID);
            GC.Collect();
        }

        /// <summary>
        /// Copies expList, in order, into the ItemIds array of a new ExportItems request.
        /// </summary>
        internal static void ExportItems(List<EWSProxy.ItemIdType> expList, Folder ewsFolder, EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, RDOFolder rdRDOFolder, int BatchSize)
        {
            EWSProxy.ExportItemsType exportRequest = new EWSProxy.ExportItemsType();
            exportRequest.ItemIds = new EWSProxy.ItemIdType[expList.Count];
            int index = 0;
            foreach (EWSProxy.ItemIdType itemId in expList)
            {
                exportRequest.ItemIds[index] = itemId;
                index++;
            }
            GC.Collect();
        }

        /// <summary>
        /// Handles a finished export only when it was not cancelled, reported no error, and its
        /// user state is a key in MainForm.exportBatches. It counts successful and failed response
        /// messages, logs the totals, and removes the batch key, so a later completion carrying the
        /// same state is ignored.
        /// </summary>
        internal static void esExchangeServiceBinding_ExportItemsCompleted(object sender, EWSProxy.ExportItemsCompletedEventArgs exExportArgs)
        {
            if (!exExportArgs.Cancelled && exExportArgs.Error == null && MainForm.exportBatches.ContainsKey(exExportArgs.UserState.ToString()))
            {
                EWSProxy.ResponseMessageType[] rresp = exExportArgs.Result.ResponseMessages.Items;
                int succ = 0;
                int fail = 0;
                foreach (EWSProxy.ResponseMessageType rm in rresp)
                {
                    try
                    {                        
                        if (rm.ResponseClass == EWSProxy.ResponseClassType.Success)
                        {
                            succ++;
                            EWSProxy.ExportItemsResponseMessageType exportResponse = (EWSProxy.ExportItemsResponseMessageType)rm;
                            EWSFTParser eFTp = new EWSFTParser();
                            Utils.DebugLog("Parse Item to MapiItem", false);
                            GC.Collect();
                        }
                        else
                        {
                            fail++;
                        }
                    }
                    catch (Exception)
                    {
                        // An exception while handling one response skips to the next response
                        // without stopping the batch.
                        continue;
                    }
                }
                if (fail == 0)
                {
                    Utils.DebugLog("Download completed successfully " + succ.ToString() + " " + exExportArgs.UserState.ToString(), false);
                }
                else
                {
                    Utils.DebugLog(exExportArgs.UserState.ToString() + " download completed with errors Success count " + succ.ToString() + "  error count " + fail.ToString(), false);
                }
                MainForm.exportBatches.Remove(exExportArgs.UserState.ToString());
                GC.Collect();
            }
            GC.Collect();
        }
        /// <summary>
        /// Sends a message to NotificationEmail with the given subject and body. A failure to send
        /// is caught and discarded, so the caller gets no sign of it.
        /// </summary>
        internal static void SendNotification(ExchangeService esExchangeService, String Subject, String Body, String NotificationEmail)
        {
            EmailMessage email = new EmailMessage(esExchangeService);
            email.Subject = Subject;
            email.Body = new MessageBody(Body);
            email.ToRecipients.Add(NotificationEmail);
            try
            {
                email.Send();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches the directory for SearchTerm and returns a GMMailbox with display name and
        /// address for each result that has contact details and is a plain mailbox. The anchor
        /// header is taken off and restored as in resolveName. Errors are shown to the user in a
        /// message box, and whatever was collected before the error is returned.
        /// </summary>
        internal static List<GMMailbox> SearchGALEWS(ExchangeService esExchangeService, String SearchTerm)
        {
            String savedHeader = "";
            List<GMMailbox> nameResults = new List<GMMailbox>();

            try
            {
                if (esExchangeService.HttpHeaders != null && esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out savedHeader))
                {
                    esExchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                }
                foreach (NameResolution nr in esExchangeService.ResolveName(SearchTerm, ResolveNameSearchLocation.DirectoryOnly, true))
                {
                    if (nr.Contact != null)
                    {
                        // MailboxType.Mailbox leaves out other types the directory can return,
                        // such as public groups and contacts.
                        if (nr.Mailbox.MailboxType == MailboxType.Mailbox)
                        {
                            GMMailbox gm = new GMMailbox();
                            gm.DisplayName = nr.Contact.DisplayName;
                            gm.PrimarySMTPAddress = nr.Mailbox.Address;
                            nameResults.Add(gm);
                        }
                    }
                }
            }
            catch (Exception rnErr)
            {
                MessageBox.Show("Search Error : " + rnErr.Message, "EWS Search GAL error");
            }
            finally
            {
                if (savedHeader != null && savedHeader != "" && esExchangeService.HttpHeaders != null)
                {
                    String s = "";
                    if (!esExchangeService.HttpHeaders.TryGetValue("X-AnchorMailbox", out s))
                    {
                        esExchangeService.HttpHeaders.Add("X-AnchorMailbox", savedHeader);
                    }
                }
            }
            return nameResults;
        }
        /// <summary>
        /// Fills the Address property set named properties DisplayNameFirstLast and
        /// DisplayNameLastFirst on contacts and contact groups in ewsFolder that lack
        /// DisplayNameFirstLast. Changes are saved with UpdateItems in batches of 50, overwriting
        /// conflicts and sending no messages. Any error that escapes the retries ends the fix with
        /// only a log line.
        /// </summary>
        internal static void FixContactsDisplayName(ContactsFolder ewsFolder)
        {
            try
            {
                ExtendedPropertyDefinition displayNameFL = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, "DisplayNameFirstLast", MapiPropertyType.String);
                ExtendedPropertyDefinition displayNameLF = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, "DisplayNameLastFirst", MapiPropertyType.String);

                // Only items without DisplayNameFirstLast are fetched, so items fixed on an
                // earlier run are not fetched again.
                SearchFilter fSFilter = new SearchFilter.Not(new SearchFilter.Exists(displayNameFL));
                FindItemsResults<Item> fiItems = null;
                var saveItems = new List<Item>();
                ItemView view = new ItemView(1000);
                PropertySet props = new PropertySet(BasePropertySet.IdOnly);
                props.Add(ContactSchema.GivenName);
                props.Add(ContactSchema.Surname);
                props.Add(ContactSchema.DisplayName);
                props.Add(ContactGroupSchema.DisplayName);
                view.PropertySet = props;
                // Items are changed only in memory while paging, so the not-exists filter matches
                // the same set on every page and the offsets stay valid; all saving happens after
                // this loop.
                do
                {
                    try
                    {
                        fiItems = ewsFolder.FindItems(fSFilter, view);
                    }
                    catch (Exception eFix)
                    {
                        Boolean backoffActive = false;
                        if (eFix is ServiceResponseException)
                        {
                            backoffActive = Utils.ProcessBackoff(eFix);
                        }
                        if (!backoffActive)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                            System.Threading.Thread.Sleep(60000);
                        }
                        // After the wait, the same page is requested once more; a second failure
                        // ends the whole fix through the outer catch.
                        fiItems = ewsFolder.FindItems(fSFilter, view);
                    }
                    foreach (Item fn in fiItems)
                    {
                        if (fn is Contact)
                        {
                            String FirstName = "";
                            String LastName = "";

                            if (((Contact)fn).GivenName != null)
                            {
                                FirstName = ((Contact)fn).GivenName;
                            }

                            if (((Contact)fn).Surname != null)
                            {
                                LastName = ((Contact)fn).Surname;
                            }

                            // For GivenName "Ann" and Surname "Lee", the values are "Ann Lee" and
                            // "Lee Ann". With Surname missing, LastName stays empty and
                            // DisplayName is used for both instead. A contact with neither names
                            // nor DisplayName is left unchanged.
                            if (FirstName != "" && LastName != "")
                            {
                                fn.SetExtendedProperty(displayNameFL, FirstName + " " + LastName);
                                fn.SetExtendedProperty(displayNameLF, LastName + " " + FirstName);
                                saveItems.Add(fn);

                            }
                            else
                            {
                                if (((Contact)fn).DisplayName != null && ((Contact)fn).DisplayName != "")
                                {
                                    fn.SetExtendedProperty(displayNameFL, ((Contact)fn).DisplayName);
                                    fn.SetExtendedProperty(displayNameLF, ((Contact)fn).DisplayName);
                                    saveItems.Add(fn);
                                }
                            }
                        }
                        // A contact group has no name parts, so its DisplayName goes into both
                        // properties when it is not empty.
                        if (fn is ContactGroup)
                        {
                            if (((ContactGroup)fn).DisplayName != null && ((ContactGroup)fn).DisplayName != "")
                            {
                                fn.SetExtendedProperty(displayNameFL, ((ContactGroup)fn).DisplayName);
                                fn.SetExtendedProperty(displayNameLF, ((ContactGroup)fn).DisplayName);
                                saveItems.Add(fn);
                            }
                        }
                    }
                    view.Offset += fiItems.Items.Count;

                } while (fiItems.MoreAvailable);

                if (saveItems.Count > 0)
                {
                    List<Item> tmpSaveItems = new List<Item>();
                    foreach (Item fn in saveItems)
                    {
                        tmpSaveItems.Add(fn);
                        // With 120 changed items, two batches of 50 are sent inside the loop and
                        // the remaining 20 by the block after it.
                        if (tmpSaveItems.Count == 50)
                        {
                            Utils.DebugLog("Fixed batch of 50 Contact items", false);
                            try
                            {
                                // AlwaysOverwrite replaces server values even if an item changed
                                // since it was read. SaveOnly and SendToNone keep the update from
                                // sending mail or meeting messages.
                                ewsFolder.Service.UpdateItems(tmpSaveItems, ewsFolder.Id, ConflictResolutionMode.AlwaysOverwrite, new MessageDisposition?(MessageDisposition.SaveOnly), new SendInvitationsOrCancellationsMode?(SendInvitationsOrCancellationsMode.SendToNone));
                            }
                            catch (Exception eFix4)
                            {
                                Boolean backoffActive = false;
                                if (eFix4 is ServiceResponseException)
                                {
                                    // Same backoff rule as the search above: when
                                    // Utils.ProcessBackoff returns false, a 60000 ms wait follows,
                                    // then one retry of the whole batch.
                                    backoffActive = Utils.ProcessBackoff(eFix4);
                                }
                                if (!backoffActive)
                                {
                                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                    System.Threading.Thread.Sleep(60000);
                                }
                                ewsFolder.Service.UpdateItems(tmpSaveItems, ewsFolder.Id, ConflictResolutionMode.AlwaysOverwrite, new MessageDisposition?(MessageDisposition.SaveOnly), new SendInvitationsOrCancellationsMode?(SendInvitationsOrCancellationsMode.SendToNone));
                            }
                            tmpSaveItems.Clear();
                        }
                    }
                    if (tmpSaveItems.Count > 0)
                    {
                        Utils.DebugLog("Fixed batch of " + tmpSaveItems.Count + " Contact Items", false);
                        try
                        {
                            ewsFolder.Service.UpdateItems(tmpSaveItems, ewsFolder.Id, ConflictResolutionMode.AlwaysOverwrite, new MessageDisposition?(MessageDisposition.SaveOnly), new SendInvitationsOrCancellationsMode?(SendInvitationsOrCancellationsMode.SendToNone));
                        }
                        catch (Exception eFix3)
                        {
                            Boolean backoffActive = false;
                            if (eFix3 is ServiceResponseException)
                            {
                                backoffActive = Utils.ProcessBackoff(eFix3);
                            }
                            if (!backoffActive)
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                System.Threading.Thread.Sleep(60000);
                            }
                            ewsFolder.Service.UpdateItems(tmpSaveItems, ewsFolder.Id, ConflictResolutionMode.AlwaysOverwrite, new MessageDisposition?(MessageDisposition.SaveOnly), new SendInvitationsOrCancellationsMode?(SendInvitationsOrCancellationsMode.SendToNone));
                        }
                        tmpSaveItems.Clear();
                    }
                }
            }
            catch (Exception nameErr)
            {
                Utils.DebugLog("Problem with Contacts DisplayName fix " + nameErr.Message, false);
            }
        }

        /// <summary>
        /// Replaces the contents of ffResults with the folders named by Folders, using paths as
        /// GetFolderFromPath reads them, and returns that same object. IncludeSubFolders adds each
        /// folder's full subtree. ReturnTree adds its ancestors up to, but not including,
        /// rfRootFolder. A folder reached more than once appears only once.
        /// </summary>
        internal static FindFoldersResults GetConstrainedTree(ExchangeService esExchangeService, List<String> Folders, Folder rfRootFolder, Dictionary<String, Folder> indexedFolders, FindFoldersResults ffResults, Boolean ReturnTree, Boolean IncludeSubFolders, Boolean trackError)
        {
            Hashtable foldersAdded = new Hashtable();
            // ffResults is reused as the return value, and its previous contents are discarded.
            ffResults.Folders.Clear();
            List<Folder> orderedFolders = new List<Folder>();
            foreach (String fnFolderPath in Folders)
            {
                // indexedFolders must map unique ids to Folders, as IndexEWSFolderById builds it,
                // and hold each resolved folder and, with ReturnTree, each ancestor; a missing id
                // throws KeyNotFoundException.
                Folder ffcfolder = GetFolderFromPath(fnFolderPath, rfRootFolder, trackError);
                if (ffcfolder != null)
                {
                    if (IncludeSubFolders)
                    {
                        FindFoldersResults cfSubfolders = GetFolderHierarchy(esExchangeService, ffcfolder.Id);
                        if (cfSubfolders.Folders.Count > 0)
                        {
                            // Subfolders are added in reverse and ancestors after the folder,
                            // because the list is read backwards at the end. For "\A\B" with
                            // subfolders B1 and B2, the list is B2, B1, B, A, and the result is A,
                            // B, B1, B2, so parents precede children.
                            for (int i = cfSubfolders.Folders.Count - 1; i >= 0; i--)
                            {
                                orderedFolders.Add(cfSubfolders.Folders[i]);
                            }
                        }

                    }
                    // The folder is taken from indexedFolders rather than the object
                    // GetFolderFromPath returned, so it carries the properties loaded for the
                    // index.
                    orderedFolders.Add(indexedFolders[ffcfolder.Id.UniqueId]);
                    if (ReturnTree)
                    {
                        String parentId = ffcfolder.ParentFolderId.UniqueId;
                        while (parentId != rfRootFolder.Id.UniqueId)
                        {
                            orderedFolders.Add(indexedFolders[parentId]);
                            parentId = indexedFolders[parentId].ParentFolderId.UniqueId;
                        }
                    }
                }
            }
            // We need to traverse to the top of the hiearachy stopping at the top to make sure
            // all the parents are in the resultset
            if (orderedFolders.Count > 0)
            {

                // Reading backwards, the first copy of each folder is kept, and foldersAdded
                // records the ids already placed.
                for (int i = orderedFolders.Count - 1; i >= 0; i--)
                {
                    if (!foldersAdded.ContainsKey(orderedFolders[i].Id.UniqueId))
                    {
                        ffResults.Folders.Add(orderedFolders[i]);
                        foldersAdded.Add(orderedFolders[i].Id.UniqueId, 0);
                    }
                }
            }
            return ffResults;
        }

        /// <summary>
        /// Walks FolderPath below rtRootFolder one display name at a time and returns the last
        /// folder reached, or null when a segment has no match. Unlike FolderFromPath, the path has
        /// one leading backslash: "\Inbox\Sub" splits into "", "Inbox", "Sub", and the walk starts
        /// at index 1. With trackError set, a missing segment increments MainForm.errorCount and
        /// logs the full path.
        /// </summary>
        internal static Folder GetFolderFromPath(String FolderPath, Folder rtRootFolder, Boolean trackError)
        {
            Folder ffcfolder = null;
            try
            {
                ffcfolder = rtRootFolder;
                String[] paths = FolderPath.Split('\\');
                for (int i = 1; i < paths.Length; i++)
                {
                    Microsoft.Exchange.WebServices.Data.FolderView ffifolderview = new Microsoft.Exchange.WebServices.Data.FolderView(1);
                    Microsoft.Exchange.WebServices.Data.SearchFilter sffilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(Microsoft.Exchange.WebServices.Data.FolderSchema.DisplayName, paths[i]);
                    // Each level is a separate FindFolders request against the current folder,
                    // matched by exact display name as the server compares it.
                    Microsoft.Exchange.WebServices.Data.FindFoldersResults ffiresults = rtRootFolder.Service.FindFolders(ffcfolder.Id, sffilter, ffifolderview);
                    if (ffiresults.TotalCount > 0)
                    {
                        // FolderView(1) returns at most one folder, so the loop takes that single
                        // folder as the next level.
                        foreach (Folder fn in ffiresults.Folders)
                        {
                            ffcfolder = fn;
                            continue;
                        }
                    }
                    else
                    {
                        if (trackError)
                        {
                            MainForm.errorCount++;
                            Utils.DebugLog("##### Folder Not found in Mailbox Error : " + FolderPath, false);
                        }
                        ffcfolder = null;
                        break;
                    }
                }
            }
            catch (Exception fepErr)
            {
                Utils.DebugLog("FolderPath issues" + fepErr.Message, false);
            }
            return ffcfolder;
        }
        /// <summary>
        /// Converts a public folder entry id, given as a hex string, into an EWS folder id with one
        /// ConvertId call. The result is cast to AlternatePublicFolderId, and errors from ConvertId
        /// propagate to the caller.
        /// </summary>
        internal static AlternatePublicFolderId ConvertIdPF(ExchangeService esExchangeService, String HexFolderId)
        {
            AlternatePublicFolderId publicfolderId = new AlternatePublicFolderId();

            publicfolderId.FolderId = HexFolderId;
            publicfolderId.Format = IdFormat.HexEntryId;

            return (AlternatePublicFolderId)esExchangeService.ConvertId(publicfolderId, IdFormat.EwsId);
        }

        /// <summary>
        /// Rebuilds MainForm.DestinationPublicFolderEWS with the public folder root under "\" and
        /// each first-level public folder under "\" plus its display name, excluding folders whose
        /// folderType is 2. It connects through GetExchangeService with Office365Radio set and no
        /// impersonation. Only one level is read, and two top-level folders with the same display
        /// name make Dictionary.Add throw ArgumentException.
        /// </summary>
        internal static void GetPublicFolderViaEWS(String UserName, String Password, String EmailAddress)
        {
            MainForm.DestinationPublicFolderEWS = new Dictionary<string, Folder>();
            Microsoft.Exchange.WebServices.Data.ExchangeService esExchangeService = EWSUtils.GetExchangeService(UserName, Password, EmailAddress, true, false);

            FolderId fiRootFolder = new FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.PublicFoldersRoot);
            PropertySet properties = new PropertySet(BasePropertySet.IdOnly);
            ExtendedPropertyDefinition folderType = new ExtendedPropertyDefinition(0x3601, MapiPropertyType.Integer);
            ExtendedPropertyDefinition entryID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            ExtendedPropertyDefinition sourceKey = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);

            properties.Add(FolderSchema.TotalCount);
            properties.Add(FolderSchema.ChildFolderCount);
            properties.Add(FolderSchema.DisplayName);
            properties.Add(folderType);
            properties.Add(entryID);
            properties.Add(sourceKey);


            Folder RootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, fiRootFolder, properties);
            // Keys use a single leading backslash, the same form that GetFolderFromPath splits.
            MainForm.DestinationPublicFolderEWS.Add("\\", RootFolder);
            FindFoldersResults ffResults = null;
            FolderView ffFV = new FolderView(1000);
            ffFV.Traversal = FolderTraversal.Shallow;
            SearchFilter sFilter = new SearchFilter.Not(new SearchFilter.IsEqualTo(folderType, "2"));
            ffFV.PropertySet = properties;
            do
            {
                try
                {
                    // Pages of 1000 are read with one retry after 5000 ms per page. The offset
                    // advances by each page's count until MoreAvailable is false.
                    ffResults = esExchangeService.FindFolders(fiRootFolder, sFilter, ffFV);
                }
                catch
                {
                    System.Threading.Thread.Sleep(5000);
                    ffResults = esExchangeService.FindFolders(fiRootFolder, sFilter, ffFV);
                }
                foreach (Folder fn in ffResults.Folders)
                {
                    String[] t = { fn.DisplayName, fn.Id.UniqueId };
                    MainForm.DestinationPublicFolderEWS.Add(@"\" + fn.DisplayName, fn);
                }
                ffFV.Offset += ffResults.Folders.Count;
            } while (ffResults.MoreAvailable);
        }
    }
}
