/*
 * Copies items from an Exchange public folder into a PST through Redemption, using EWS to page
 * through the source folder and decide which items still need copying. ProcessPublicFolderEWSEnum
 * collects the keys already present in the target PST folder, fetches 990 items per page with the
 * properties from GetItemsPropertySet, and queues the entry IDs of missing items. Queued IDs are
 * copied in batches with CopyMultiple while ExportCopy runs on a background thread as a 20-minute
 * watchdog that resets the process's TCP connections. After a reset, the rest of the folder is
 * copied one item at a time. The watchdog and the export loop share state through static MainForm
 * fields such as ResetConn, the progress counters and the PST index used when the file is split.
 */
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.RedemptionCode;
using NorraDor.Utilities;
using Redemption;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Web.Services.Description;
using System.Windows.Forms;

namespace NorraDor.FolderProcessing
{
    using Utils = NorraDor.Utilities.Utils;

    /// <summary>
    /// Static helpers for the public-folder export. They cover paging and copying, watchdog threads
    /// that break stalled copies, EWS folder and service lookup with one retry each, and the crawl
    /// filter test.
    /// </summary>
    class ExportFolderProcessing
    {
        /// <summary>
        /// Exports one public folder. When TrackErrors is true, progress counters are left alone
        /// and each missing item is copied on its own. Otherwise items are batched by size and
        /// count. A batch copy that outlives the watchdog switches this call into TrackErrors mode
        /// for the remaining items. Splitting the PST mid-run replaces tfTargetFolder and the
        /// MainForm indexes, but PSTFolderIndex is reassigned only locally.
        /// </summary>
        internal static void ProcessPublicFolderEWSEnum(RDOFolder tfTargetFolder, RDOFolder srSourceFolder, RDOSession rdRDOSession, bool TrackErrors, string FolderPath, string FilterString, Dictionary<string, string> PSTFolderIndex, string pstOrigFileName,string QueryString,ExchangeService esExchangeService)
        {
            // These two definitions must match the ones in GetItemsPropertySet, otherwise
            // TryGetProperty below never finds a value on the fetched items.
            ExtendedPropertyDefinition entryIdProp = new ExtendedPropertyDefinition(4095, MapiPropertyType.Binary);
            ExtendedPropertyDefinition sourcePID = new ExtendedPropertyDefinition(26080, MapiPropertyType.Binary);
            Stopwatch tSpan = null;
            List<string> itemIDstring = new List<string>();
            Utils.DebugLog("Getting Current PST Folder Items - EP", false);
            // Element 0 of the returned list is the table the duplicate check in the item loop
            // consults; element 1 is merged alongside it.
            List<Hashtable> currentPSTFolder = RDOUtils.GetFolderHashOp(tfTargetFolder);
            Hashtable FolderEntryIDHash = currentPSTFolder[0];
            Hashtable FolderSourceIDHash = currentPSTFolder[1];
            //get All the folders including target folder that match contents
            if (TrackErrors && rdRDOSession.Stores.Count > 1)
            {
                // For every other PST store, the folder at the same lowercased path is located
                // through MainForm.cachedIDs and its keys are merged in, adding only keys not
                // already present. An item already in any open PST at this path therefore counts
                // as present and is skipped.
                foreach (RDOStore stemp in rdRDOSession.Stores)
                {
                    if (stemp is IRDOPstStore)
                    {
                        RDOFolder PSTRoot = stemp.IPMRootFolder;
                        Dictionary<string, string> pstEntryIDs = MainForm.cachedIDs[PSTRoot.EntryID];
                        RDOFolder testFolder1 = rdRDOSession.GetFolderFromID(pstEntryIDs[FolderPath.ToLower()]);

                        if (testFolder1.EntryID != tfTargetFolder.EntryID)
                        {
                            List<Hashtable> hTemp = RDOUtils.GetFolderHashOp(testFolder1);
                            Hashtable tmpFolderEntryIDHash = hTemp[0];
                            Hashtable tmpFolderSourceIDHash = hTemp[1];
                            IDictionaryEnumerator enumerator = tmpFolderEntryIDHash.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                if (!FolderEntryIDHash.ContainsKey(enumerator.Key))
                                {
                                    FolderEntryIDHash.Add(enumerator.Key, enumerator.Value);
                                }
                            }
                            IDictionaryEnumerator enumerator2 = tmpFolderSourceIDHash.GetEnumerator();
                            while (enumerator2.MoveNext())
                            {
                                if (!FolderSourceIDHash.ContainsKey(enumerator2.Key))
                                {
                                    FolderSourceIDHash.Add(enumerator2.Key, enumerator2.Value);
                                }
                            }
                        }
                    }
                }
            }
            Utils.DebugLog("Number of existing Folder Items : " + FolderEntryIDHash.Count, false);

            // Paging window: each FindItems call returns at most 990 items starting at
            // view.Offset, which is advanced after every page.
            ItemView view = new ItemView(990);
            bool updateCurrentFolderAvialable = false;
            MainForm.CurrentFolderItemCountProcessedVal = 0;
            MainForm.CurrentFolderDataProccessed = 0;
            MainForm.CurrentFolderItemCountCVal = 0;
            MainForm.CurrentFolderName = "";
            // Reopens the source folder through the session using both its entry ID and its
            // store's entry ID; this object is the one CopyMultiple copies from and the one
            // released at the end.
            RDOFolder ExportFolder = rdRDOSession.GetFolderFromID(srSourceFolder.EntryID, srSourceFolder.Store.EntryID);

            // Per-folder progress is published only in normal mode, and the flag makes the cleanup
            // after the loop clear it again.
            if (ExportFolder.Items.Count > 0 && !TrackErrors)
            {
                MainForm.CurrentFolderName = FolderPath;
                MainForm.CurrentFolderItemCountCVal = ExportFolder.Items.Count;
                updateCurrentFolderAvialable = true;

            }

            Microsoft.Exchange.WebServices.Data.Folder EWSFolder = GetEWSPublicFolderFromRDOFolder(esExchangeService, ExportFolder);

            // 5 * 1024 * 1024 = 5,242,880 bytes. A batch is flushed once its running size reaches
            // this or once 49 IDs are queued, whichever comes first.
            int sizeLimit=(1024 * 1024) * 5;
            int copyMax = 49;
            view.PropertySet = GetItemsPropertySet();
            int currentSize = 0;
            FindItemsResults<Item> findResults = null;
            int ItemCount = 0;
            do
            {
                tSpan = new Stopwatch();
                tSpan.Start();
                currentSize = 0;
                findResults = null;
                GC.Collect();
                if (!TrackErrors)
                {
                    Utils.DebugLog("Current thread count " + MainForm.exportBatches.Count, false);
                }
                // Polls every 2 seconds until MainForm.exportBatches holds at most one entry, so
                // this folder does not start fetching while other batches are still queued.
                while (MainForm.exportBatches.Count > 1)
                {
                    Thread.Sleep(2000);
                }
                try
                {
                    if (QueryString == "")
                    {
                        findResults = EWSFolder.FindItems(view);
                    }
                    else
                    {
                        findResults = EWSFolder.FindItems(QueryString, view);
                    }
                }
                catch (Exception ex1)
                {
                    // On a FindItems failure, waits either through Utils.ProcessBackoff for
                    // service errors or for a fixed 60 seconds when no backoff was applied. It
                    // then calls Folder.Bind on the same id and repeats the query once. An
                    // exception from this retry is not caught here and leaves the method.
                    bool backOffApplied = false;
                    if (ex1 is ServiceResponseException)
                    {
                        backOffApplied = Utils.ProcessBackoff(ex1);
                    }
                    if (!backOffApplied)
                    {
                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                        System.Threading.Thread.Sleep(1000 * 60);
                    }
                    Utils.DebugLog("FindItems Error : " + ex1.Message, false);
                    Folder.Bind(esExchangeService, EWSFolder.Id);
                    if (QueryString == "")
                    {
                        findResults = EWSFolder.FindItems(view);
                    }
                    else
                    {
                        findResults = EWSFolder.FindItems(QueryString, view);
                    }
                }
                foreach (Item ewsItem in findResults.Items)
                {
                    try
                    {
                        // ItemCount counts across all pages of this call, so an unlicensed run
                        // handles 15 items in total. Later pages break at once, but the offset
                        // still advances until the server reports no more items.
                        if (!MainForm.IsLicenced && ItemCount >= 15)
                        {
                            break;
                        }
                        ItemCount++;
                        if (!TrackErrors)
                        {
                            MainForm.TotalItemCount++;
                            MainForm.CurrentFolderItemCountProcessedVal++;
                        }
                        string key = "";
                        object val = null;
                        if (!TrackErrors)
                        {

                            // Processed size is accumulated in units of MainForm.BUFFER_SIZE, both
                            // for the whole PST and for the current folder.
                            MainForm.pstProccessedSized = MainForm.pstProccessedSized + (ewsItem.Size / MainForm.BUFFER_SIZE);
                            MainForm.CurrentFolderDataProccessed = MainForm.CurrentFolderDataProccessed + (ewsItem.Size / MainForm.BUFFER_SIZE);
                        }
                        // The source key becomes an uppercase hex string without dashes; for
                        // example bytes {0x0A, 0xFF} give "0A-FF" and then "0AFF". The
                        // EWS-id-to-key map is filled only the first time an id is seen.
                        if (ewsItem.TryGetProperty(sourcePID, out val))
                        {
                            if (!MainForm.EWSidtoSourceKey.ContainsKey(BitConverter.ToString(Convert.FromBase64String(ewsItem.Id.UniqueId)).Replace("-", "")))
                            {
                                MainForm.EWSidtoSourceKey.Add(BitConverter.ToString(Convert.FromBase64String(ewsItem.Id.UniqueId)).Replace("-", ""), BitConverter.ToString((byte[])val).Replace("-", ""));
                            }
                            key = BitConverter.ToString((byte[])val).Replace("-", "");
                        }
                        if (!FolderEntryIDHash.ContainsKey(key))
                        {
                            string entryID = "";
                            object entryidobj = null;
                            // The item's entry ID is hex-encoded and its first 42 hex characters
                            // (21 bytes) are replaced by a fixed 42-character prefix before it is
                            // used with the Redemption session.
                            if (ewsItem.TryGetProperty(entryIdProp, out entryidobj))
                            {
                                entryID = BitConverter.ToString((byte[])entryidobj).Replace("-", "");
                                entryID = "000000001A447390AA6611CD9BC800AA002FC45A09" + entryID.Substring(42);
                            }
                            //Attempt to copy item
                            Utils.DebugLog("Processing Item : " + ewsItem.Subject, false);
                            // The running size includes the current item before the flush test, so
                            // the item that crosses 5 MiB or arrives with 49 IDs queued triggers
                            // the flush. It then becomes the first ID of the new batch at the end
                            // of this branch.
                            currentSize = currentSize + ewsItem.Size;
                            if (!TrackErrors && (itemIDstring.Count > 0))
                            {
                                if (currentSize >= sizeLimit || itemIDstring.Count >= copyMax)
                                {
                                    // The batch is snapshotted into an array so that clearing the
                                    // list after the copy does not affect the ids used by
                                    // CopyMultiple or by the fallback.
                                    string[] ItemIdString = new string[itemIDstring.Count];
                                    int r = 0;
                                    foreach (string s in itemIDstring)
                                    {
                                        ItemIdString[r] = s;
                                        r++;
                                    }
                                    Utils.DebugLog("Copying batch of " + itemIDstring.Count + " Items to PST", false);
                                    // The watchdog starts before the blocking CopyMultiple call on
                                    // this thread. If the copy is still running after 20 minutes,
                                    // the watchdog sets MainForm.ResetConn and drops the process's
                                    // TCP connections, which forces the stalled copy to fail.
                                    Thread tCopyItemsPST = new Thread(() =>
                                        {
                                            ExportCopy(ExportFolder, ItemIdString, tfTargetFolder);
                                        });
                                    tCopyItemsPST.IsBackground = true;
                                    tCopyItemsPST.Start();
                                    try
                                    {
                                        ExportFolder.Items.CopyMultiple(ItemIdString, tfTargetFolder);
                                    }
                                    catch (Exception ex1)
                                    {
                                        Utils.DebugLog("Problem with Copy : " + ex1.Message, false);
                                        // When the batch copy throws, every id in the batch is
                                        // retried individually; per-item failures are counted in
                                        // MainForm.errorCount.
                                        CopyItemsSingly(rdRDOSession, ItemIdString, tfTargetFolder);
                                    }

                                    // ExportCopy always loops for more than 20 minutes before
                                    // returning, so a thread that is still alive and not
                                    // resetting means CopyMultiple finished in time and the
                                    // watchdog can be stopped before it resets any connections.
                                    if (tCopyItemsPST.IsAlive && !MainForm.ResetConn)
                                    {
                                        Utils.DebugLog("Copy Sucessfull", false);
                                        tCopyItemsPST.Abort();
                                    }
                                    else
                                    {
                                        // Either the watchdog already finished or it is resetting
                                        // connections. The rest of this call then copies each
                                        // missing item individually and skips batching and
                                        // progress counting.
                                        TrackErrors = true;
                                        
                                        Utils.DebugLog("Copy Aborted", false);
                                    }
                                    itemIDstring.Clear();
                                    currentSize = 0;
                                    GC.Collect();
                                    if (!TrackErrors)
                                    {
                                        try
                                        {
                                            FileInfo fPSTFile = new FileInfo(((IRDOPstStore)MainForm.pstFile).PstPath);
                                            // PSTSplitPoint is in megabytes and the long literals
                                            // keep the product in 64-bit range; for example 20000
                                            // becomes 20,971,520,000 bytes.
                                            if (Int64.Parse(fPSTFile.Length.ToString()) > (MainForm.PSTSplitPoint * 1024L * 1024L))
                                            {
                                                Utils.DebugLog("File needs to be split wait until all import have finished max 10 minutes", false);
                                                MainForm.PstIsSplit = true;
                                                string exportFileName = Utils.MakeUnique(pstOrigFileName);
                                                Utils.DebugLog("Export filename " + exportFileName, false);
                                                // Opens a new uniquely named PST with the same
                                                // folder structure and makes it MainForm.pstFile. It
                                                // then rebuilds the path-to-ID index from its
                                                // folders and rebinds tfTargetFolder to the same
                                                // path in the new file, so later batches land there.
                                                MainForm.pstFile = RDOFactor.SyncPSTToPSTFolders(MainForm.pstFile, exportFileName, ((IRDOPstStore)MainForm.pstFile).Name, rdRDOSession);
                                                // try to disable file indexing for new PST file
                                                Utils.DisableFileIndexing(exportFileName);
                                                // get all folders in the new file and add to cache and set the new cache as fosders ids
                                                Dictionary<string, string> IDs1 = RDOUtils.FolderFromPath(MainForm.pstFile.IPMRootFolder, "", true);
                                                // The index built from FolderFromPath is given the
                                                // root folder under the path "\" before being
                                                // converted by IndexPSTFolders.
                                                IDs1.Add(MainForm.pstFile.IPMRootFolder.EntryID, @"\");
                                                PSTFolderIndex = EWSUtils.IndexPSTFolders(IDs1);
                                                MainForm.dstPSTFoldersIndex = PSTFolderIndex;

                                                MainForm.pfFoldersIDs = PSTFolderIndex;

                                                tfTargetFolder = rdRDOSession.GetFolderFromID(MainForm.dstPSTFoldersIndex[FolderPath.ToLower()]);
                                                // Dictionary.Add throws if this root entry ID is
                                                // already cached; any exception in the split step is
                                                // only logged by the catch below.
                                                MainForm.cachedIDs.Add(MainForm.pstFile.IPMRootFolder.EntryID, EWSUtils.IndexPSTFolders(IDs1));
                                            }
                                        }
                                        catch(Exception ex2)
                                        {
                                            // A failed split leaves the current PST and target
                                            // folder in use, and the export continues.
                                            Utils.DebugLog("Error in split code " + ex2.Message, false);
                                        }
                                    }

                                }
                            }
                            // Per-item mode opens the message by its entry ID and copies it
                            // directly. Both outcomes skip the queueing below, so nothing is added
                            // to a batch.
                            if (TrackErrors)
                            {
                                Utils.DebugLog("Copying to PST : " + ewsItem.Subject, false);
                                try
                                {
                                    rdRDOSession.GetMessageFromID(entryID).CopyTo(tfTargetFolder);
                                    Utils.DebugLog("Copy Successful", false);
                                    continue;
                                }
                                catch (Exception exceptionCopies)
                                {
                                    MainForm.errorCount++;
                                    Utils.DebugLog("##### Error in Copy " + exceptionCopies.Message, false);
                                    continue;
                                }
                            }
                            // Only reached in batch mode; the ID waits in the list until the next
                            // flush or the final flush after the loop.
                            itemIDstring.Add(entryID);
                        }
                        else
                        {
                            // Items whose key is already in the merged table are skipped, and the
                            // skip is logged only in normal mode.
                            if (!TrackErrors)
                            {
                                Utils.DebugLog("Skiping Item exists in PST : " + ewsItem.Subject, false);
                            }

                          }
                    }

                    catch (Exception ex1)
                    {
                        // An exception for one item is logged and counted only in TrackErrors
                        // mode; the loop continues with the next item.
                        Utils.DebugLog("##### Problem processing Item : " + ex1.Message, false);
                        if (TrackErrors) { MainForm.errorCount++; }
                    }
                }

                // The offset moves by the number of items actually returned, and the loop repeats
                // while the server reports MoreAvailable.
                view.Offset += findResults.Items.Count;
                if (!TrackErrors)
                {
                    tSpan.Stop();
                    Utils.DebugLog("----- Processed " + findResults.Items.Count + " Items in " + Math.Round(tSpan.Elapsed.TotalSeconds, 0).ToString() + " Seconds  Offset " + view.Offset, true);
                    tSpan.Reset();
                }
            }
            while (findResults.MoreAvailable);
            // Flushes whatever is still queued after the last page, using the same watchdog and
            // fallback pattern as the in-loop flush.
            if (itemIDstring.Count > 0)
            {
                try
                {
                    string[] ItemIdString = new string[itemIDstring.Count];
                    int i = 0;
                    foreach (string s in itemIDstring)
                    {
                        ItemIdString[i] = s;
                        i++;
                    }
                    Utils.DebugLog("Copying batch of " + itemIDstring.Count + " Items to PST", false);
                    {
                        Thread tCopyItemsPST = new Thread(() =>
                        {
                            ExportCopy(ExportFolder, ItemIdString, tfTargetFolder);
                        });
                        tCopyItemsPST.IsBackground = true;
                        tCopyItemsPST.Start();
                        try
                        {
                            ExportFolder.Items.CopyMultiple(ItemIdString, tfTargetFolder);
                        }
                        catch (Exception ex1)
                        {
                            Utils.DebugLog("##### Problems with Copy : " + ex1.Message, false);
                            // A MAPI network error gets an extra 60-second pause before the
                            // per-item fallback, giving the connection time to recover.
                            if (ex1.Message.Contains("MAPI_E_NETWORK_ERROR"))
                            {
                                Utils.DebugLog("Wait for 60 seconds for network recovery", false);
                                Thread.Sleep(60000);
                            }
                            CopyItemsSingly(rdRDOSession, ItemIdString, tfTargetFolder);
                        }
                        // A live watchdog with ResetConn unset means the copy returned before the
                        // 20-minute limit, so the watchdog is aborted before it can reset
                        // connections.
                        if (tCopyItemsPST.IsAlive && !MainForm.ResetConn)
                        {
                            tCopyItemsPST.Abort();
                            Utils.DebugLog("Copy Successful", false);
                        }
                        else
                        {
                            TrackErrors = true;
                            Utils.DebugLog("Copy Aborted", false);
                        }
                        itemIDstring.Clear();
                    }
                }
                catch (Exception ex2)
                {
                    Utils.DebugLog("Download Invoke error : " + ex2.Message, false);
                }
            }
            findResults = null;
            //Release the COM object reference.
            try
            {
                // Releases the Redemption COM wrapper for the source folder. Failures are ignored
                // so that cleanup continues.
                Marshal.FinalReleaseComObject(ExportFolder);
            }
            catch { }

            // Clears the per-folder progress only when this call set it, leaving values from other
            // callers untouched.
            if (updateCurrentFolderAvialable)
            {
                MainForm.CurrentFolderItemCountProcessedVal = 0;
                MainForm.CurrentFolderItemCountCVal = 0;
                MainForm.CurrentFolderName = "";
                MainForm.CurrentFolderItemCountProcessedVal = 0;
                MainForm.CurrentFolderDataProccessed = 0;
            }
            if (tSpan != null)
            {
                if (tSpan.IsRunning)
                {
                    tSpan.Stop();
                }
                tSpan = null;
            }
            itemIDstring.Clear();
            itemIDstring = null;
            ExportFolder = null;

            FolderEntryIDHash.Clear();
            FolderEntryIDHash = null;
            GC.Collect();
        }

        /// <summary>
        /// Copies each entry ID to the target folder on its own. A failure on one ID is logged and
        /// counted in MainForm.errorCount, and the rest still run.
        /// </summary>
        internal static void CopyItemsSingly(RDOSession rdRDOSession, string[] ItemIdString, RDOFolder tfTargetFolder)
        {
            foreach (string id in ItemIdString)
            {
                try
                {
                    rdRDOSession.GetMessageFromID(id).CopyTo(tfTargetFolder);
                }
                catch (Exception exceptionCopies)
                {
                    MainForm.errorCount++;
                    Utils.DebugLog("##### Error in Copy " + exceptionCopies.Message, false);
                }
            }
        }

        /// <summary>
        /// The set starts with IdOnly and adds exactly what the export loop reads: the two extended
        /// properties, Size and Subject. Every property read in the loop must be listed here or
        /// TryGetProperty and Size have nothing to return.
        /// </summary>
        internal static PropertySet GetItemsPropertySet()
        {
            ExtendedPropertyDefinition entryIdProp = new ExtendedPropertyDefinition(4095, MapiPropertyType.Binary);
            ExtendedPropertyDefinition sourcePID = new ExtendedPropertyDefinition(26080, MapiPropertyType.Binary);
            PropertySet set = new PropertySet(BasePropertySet.IdOnly);
            set.Add(sourcePID);
            set.Add(entryIdProp);
            set.Add(ItemSchema.Size);
            set.Add(ItemSchema.Subject);
            return set;
        }

        /// <summary>
        /// A watchdog for one batch copy. It never copies anything itself, and only ResetConn tells
        /// the copying thread whether the limit was reached.
        /// </summary>
        internal static void ExportCopy(RDOFolder SourceFolder, string[] ItemIdString, RDOFolder TargetFolder)
        {
            int abortTime = 1000 * 60 * 20;
            int passedTime = 0;
            bool Abort = false;
            bool sent10min = false;
            while (!Abort)
            {
                Thread.Sleep(1000);
                passedTime += 1000;
                // passedTime grows by 1000 per loop, so the 20-minute branch fires on the first
                // check after 1,200,000 ms (at 1,201,000). The 10-minute warning fires once at
                // 601,000.
                if (passedTime > (abortTime) && !Abort)
                {
                    Abort = true;
                    MainForm.ResetConn = true;
                    Utils.DebugLog("---- Copy thread running greator than 20 minutes will abort", false);
                }
                if (passedTime > (abortTime / 2) && !sent10min)
                {
                    sent10min = true;
                    Utils.DebugLog("---- Long running Copy Detected will wait 10 minutes then abort copy", false);
                }
            }
            //abort
            if (Abort)
            {
                // Collects the distinct remote addresses of TCP connections whose owning process
                // name contains "NorraDor". A Hashtable is used only as a set of keys.
                Hashtable addresses = new Hashtable();
                try
                {
                    foreach (Utils.Diconnector.TcpRow tcpRow in Utils.Diconnector.ManagedIpHelper.GetExtendedTcpTable(true).Rows)
                    {
                        
                            try
                            {
                                // Looking up the owning process can fail if it has exited, so that
                                // row is skipped.
                                Process p = Process.GetProcessById(tcpRow.ProcessId);
                            if (p.ProcessName.Contains("NorraDor") && !addresses.ContainsKey(tcpRow.RemoteEndPoint.Address.ToString()))
                            {
                                addresses.Add(tcpRow.RemoteEndPoint.Address.ToString(), 0);
                            }

                        }
                        catch
                            {

                            }
                    }
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.Message);
                }
                // Each collected address is closed in turn with a 10-second pause after every one,
                // so n addresses add about 10·n seconds before ResetConn is cleared.
                foreach (string add in addresses.Keys)
                {
                    Utils.DebugLog("----Resetting Connection to " + add, false);
                    try 
                    {
                        Utils.Diconnector.Disconnecter.CloseRemoteIP(add);
                    }
                    catch
                    {

                    }
                    Thread.Sleep(1000 * 10);
                }
                // Clearing the flag ends the reset phase. The copying thread reads this flag after
                // CopyMultiple returns to tell a finished copy from an aborted one.
                MainForm.ResetConn = false;
            }
        }

        /// <summary>
        /// A long-lived watchdog that runs while MainForm.RunCopyThread is true. It times whatever
        /// copy is marked by MainForm.copyinProgress and CopyStarted, applying the same 10- and
        /// 20-minute thresholds and connection reset as ExportCopy.
        /// </summary>
        internal static void ExportCopyThread(RDOFolder SourceFolder, RDOFolder TargetFolder)
        {

            bool Abort = false;
            bool sent10min = false;
            while (MainForm.RunCopyThread)
            {
                Thread.Sleep(1000);
                if (MainForm.copyinProgress)
                {
                    // Elapsed time is measured from MainForm.CopyStarted on each one-second tick,
                    // so the copier must set CopyStarted before raising copyinProgress.
                    TimeSpan copyRunningTime = DateTime.Now.Subtract(MainForm.CopyStarted);
                    if (copyRunningTime.TotalMinutes > 20 && !Abort)
                    {
                        Abort = true;
                        MainForm.ResetConn = true;
                        Utils.DebugLog("---- Copy thread running greator than 20 minutes will abort", false);
                    }
                    if (copyRunningTime.TotalMinutes > 10 && !sent10min)
                    {
                        sent10min = true;
                        Utils.DebugLog("---- Long running Copy Detected will wait 10 minutes then abort copy", false);
                    }
                    //abort
                    if (Abort)
                    {
                        Hashtable addresses = new Hashtable();
                        try
                        {
                            foreach (Utils.Diconnector.TcpRow tcpRow in Utils.Diconnector.ManagedIpHelper.GetExtendedTcpTable(true).Rows)
                            {

                                try
                                {
                                    Process p = Process.GetProcessById(tcpRow.ProcessId);
                                    if (p.ProcessName.Contains("NorraDor") && !addresses.ContainsKey(tcpRow.RemoteEndPoint.Address.ToString()))
                                    {
                                        addresses.Add(tcpRow.RemoteEndPoint.Address.ToString(), 0);
                                    }

                                }
                                catch
                                {

                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            Console.WriteLine(e1.Message);
                        }
                        foreach (string add in addresses.Keys)
                        {
                            Utils.DebugLog("----Resetting Connection to " + add, false);
                            try
                            {
                                Utils.Diconnector.Disconnecter.CloseRemoteIP(add);
                            }
                            catch
                            {

                            }
                            Thread.Sleep(1000 * 10);
                        }
                        // After a reset, the local flags and copyinProgress are cleared so that
                        // the next copy is timed from scratch.
                        MainForm.ResetConn = false;
                        Abort = false;
                        sent10min = false;

                        MainForm.copyinProgress = false;

                    }
                }


            }
        }



        /// <summary>
        /// Resolves a Redemption folder to an EWS public folder. The entry ID is converted to an
        /// alternate public folder id, and the folder is then bound with the default property set.
        /// Each step is retried once after 60 seconds, and a second failure propagates to the
        /// caller.
        /// </summary>
        internal static Microsoft.Exchange.WebServices.Data.Folder GetEWSPublicFolderFromRDOFolder(ExchangeService esExchangeService, RDOFolder ExportFolder)
        {
            Microsoft.Exchange.WebServices.Data.Folder PFtargetFolder = null;
            AlternatePublicFolderId PFId = null;
            try
            {
                PFId = EWSUtils.ConvertIdPF(esExchangeService, ExportFolder.EntryID);

            }
            catch (Exception TestFolderEx)
            {
                Utils.DebugLog("Error getting folder id will retry in 60 Seconds " + TestFolderEx.Message, false);
                System.Threading.Thread.Sleep(60 * 1000);
                PFId = EWSUtils.ConvertIdPF(esExchangeService, ExportFolder.EntryID);
            }

            // target folder conversion


            Microsoft.Exchange.WebServices.Data.FolderId pid = new FolderId(PFId.FolderId);
            try
            {
                PFtargetFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, pid);
            }
            catch (Exception getFolderEx)
            {
                Utils.DebugLog("Error binding to folder will retry in 60 Seconds " + getFolderEx.Message, false);
                System.Threading.Thread.Sleep(60 * 1000);
                PFtargetFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, pid);
            }
            return PFtargetFolder;
        }

        /// <summary>
        /// The primary SMTP address is looked up once without any retry. Only the service creation
        /// gets one retry, after a backoff or a 60-second wait. A failure on that retry propagates.
        /// </summary>
        internal static ExchangeService GetExchangeService(string unUserName, string pnPassword, bool Office365, bool exUseImpersonation)
        {
            string primarySMTPaddress = EWSUtils.GetUsersPrimarySTMPAddress(new System.Net.NetworkCredential(unUserName, pnPassword), unUserName);
            Utils.DebugLog("Primary SMTPAddress : " + primarySMTPaddress, false);
            ExchangeService esExchangeService1 = null;
            try
            {
                esExchangeService1 = EWSUtils.GetExchangeService(unUserName, pnPassword, primarySMTPaddress, Office365, exUseImpersonation);
            }
            catch (Exception ex)
            {
                // A stop requested by the user turns the first failure into an exception instead
                // of waiting and retrying.
                if (MainForm.ApplicationStop)
                {
                    throw new Exception("Application stop requested by user");
                }
                bool backOffApplied = false;
                if (ex is ServiceResponseException)
                {
                    backOffApplied = Utils.ProcessBackoff(ex);
                }
                if (!backOffApplied)
                {
                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                    System.Threading.Thread.Sleep(1000 * 60);
                }
                esExchangeService1 = EWSUtils.GetExchangeService(unUserName, pnPassword, primarySMTPaddress, Office365, exUseImpersonation);
            }
            return esExchangeService1;
        }

        /// <summary>
        /// Returns false only when every enabled filter matches the item and at least one is
        /// enabled. Each matching filter clears createTask, and the checks at the end set it back
        /// to true for any enabled filter that did not match. For example, with a subject filter
        /// that matches and a size filter that does not, the result is true.
        /// </summary>
        internal static bool CheckCrawlValue(int Size, DateTime ReceivedDate, string Subject, crawlFilter crawlFilter)
        {
            crawlFilterResult crawlResult = new crawlFilterResult();
            bool createTask = true;
            // The subject is tested only when both SubjectFitler and SubjectContains are set; with
            // SubjectContains off it never matches, so the final check forces true.
            if (crawlFilter.SubjectFitler && crawlFilter.SubjectContains)
            {
                if (Subject.Contains(crawlFilter.Subject))
                {
                    crawlResult.SubjectFitler = true;
                    createTask = false;
                }
                else
                {
                    // Falls back to a case-insensitive whole-subject comparison when the
                    // case-sensitive substring test fails.
                    if (Subject.ToLower() == crawlFilter.Subject.ToLower())
                    {
                        createTask = false;
                        crawlResult.SubjectFitler = true;
                    }
                }
            }
            if (crawlFilter.ReceivedTimeFilter)
            {
                // Both bounds are exclusive, so a received date equal to LowDateTime or
                // HighDateTime does not match.
                if (ReceivedDate > crawlFilter.LowDateTime && ReceivedDate < crawlFilter.HighDateTime)
                {
                    crawlResult.ReceivedTimeFilter = true;
                    createTask = false;
                }
            }
            if (crawlFilter.SizeFilter)
            {
                // Both size modes include the boundary: with Size 1000, an item of exactly 1000
                // matches under LessThan as well as under GreatorThan.
                if ((int)crawlFilter.SizeCheckType == (int)SizeCheckType.LessThan)
                {
                    if (Size <= crawlFilter.Size)
                    {
                        crawlResult.SizeFilter = true;
                        createTask = false;
                    }
                }
                if (crawlFilter.SizeCheckType == SizeCheckType.GreatorThan)
                {
                    if (Size >= crawlFilter.Size)
                    {
                        crawlResult.SizeFilter = true;
                        createTask = false;
                    }
                }
            }

            if (crawlFilter.SubjectFitler && crawlResult.SubjectFitler == false)
            {
                createTask = true;
            }
            if (crawlFilter.ReceivedTimeFilter && crawlResult.ReceivedTimeFilter == false)
            {
                createTask = true;
            }
            if (crawlFilter.SizeFilter && crawlResult.SizeFilter == false)
            {
                createTask = true;
            }
            return createTask;
        }
    }
}
