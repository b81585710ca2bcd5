/*
 * Copies the items of one Exchange folder, read through EWS, into a folder of a PST opened through
 * Redemption, and skips items whose source key is already in the target. Items are paged 990 at a
 * time, and the EWS service is rebuilt whenever more than ten minutes have passed or a call fails.
 * With TrackErrors false, item IDs are queued and copied in batches. With TrackErrors true, each
 * item is copied on its own and failures are counted in errorCount. After each page the PST file
 * size is checked against SplitPoint; once it is exceeded, a new PST is opened, the folder tree is
 * recreated there and later copies go to it. The method shares form state with other code:
 * progress counters, pstFile, pfFoldersIDs, cachedIDs, EWSidtoSourceKey, exportBatches and
 * errorCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Redemption;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Automation;
using System.Threading;
using System.DirectoryServices;
using NorraDor.Utilities;
using NorraDor.RedemptionCode;
using NorraDor.EWSCode;
using Microsoft.Win32;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;
using NorraDor.Custom_Objects;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {

        /// <summary>
        /// ewsFolder is the source and rdRDOFolder the PST target, and both can change during the
        /// call. TrackErrors selects the mode: false is the batched pass that updates the progress
        /// counters, and true copies item by item and counts errors. Reassigning a parameter such
        /// as TrackErrors, FolderPath, pfFolders or esExchangeService only affects this call.
        /// </summary>
        public void ProcessExportItems(NetworkCredential ncCred, RDOStore rdRDOStore,
            Folder ewsFolder, RDOFolder rdRDOFolder, RDOSession rdRDOSession, 
            ExchangeService esExchangeService, EWSProxy.ExchangeServiceBinding esExchangeServiceBinding,
            string mbMailbox, string ImportDirectory, bool TrackErrors, FolderId fiFolderId, 
            Dictionary<string, Folder> dsFoldersIds, Dictionary<string, string> pfFolders, 
            string pstOrigFileName, ExportQueueItem exQueueItem,string FolderPath, string QueryString)
        {
            // A new stopwatch is created for every page, so this variable always holds the
            // stopwatch of the last page for the cleanup at the end.
            Stopwatch stopWatch = null;
            // Holds hex item IDs waiting to be copied in the next batch. It is only filled while
            // TrackErrors is false.
            List<string> ExportItems = new List<string>();
            RDOFolder ExportFolder = null;
            // The binary property 0x0FFF is read from folders and items. Its hex form is the ID
            // passed to GetFolderFromID and GetMessageFromID and used by CopyMultiple.
            var extendedPropertyDefItemID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            object valueItemID = null;
            string itemIDValueString = "";
            if (ewsFolder.TryGetProperty(extendedPropertyDefItemID, out valueItemID))
            {
                // The byte array becomes uppercase hex with the dashes stripped. For example,
                // bytes 00 1A FF become "001AFF", which is the ID form the RDO lookups receive.
                itemIDValueString = BitConverter.ToString((byte[])valueItemID).Replace("-", "");
            }
            // Opens the same source folder through Redemption, inside rdRDOStore, so that whole
            // batches can be copied with CopyMultiple instead of through EWS.
            ExportFolder = rdRDOSession.GetFolderFromID(itemIDValueString, rdRDOStore.EntryID, Type.Missing);

            var extendedPropertyDefFolderPath = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            PropertySet psItemID = new PropertySet(BasePropertySet.FirstClassProperties);
            psItemID.Add(extendedPropertyDefFolderPath);
            // tokenRefreshed marks when the EWS service was last rebuilt. A rebuild happens once
            // this value is more than ten minutes in the past.
            DateTime tokenRefreshed = DateTime.Now;
            if (!TrackErrors)
            {
                // Backdating ten minutes makes the first check in the loop true on the batched
                // pass, because Now minus ten minutes has moved on by then. The service is
                // therefore rebuilt before the first page. In the error pass the first rebuild
                // waits a full ten minutes.
                tokenRefreshed = DateTime.Now.AddMinutes(-10);
            }
            Utils.DebugLog("Getting Current PST Folder Items", false);
            // The keys of this table are compared with each item's 0x65E0 hex value to skip items
            // already in the target folder.
            var pstFolderItems = RDOUtils.GetFolderHash(rdRDOFolder);
            bool getPreviousFolders = TrackErrors;
            if (UseExisting.Checked == true)
            {
                getPreviousFolders = true;
            }
            // When errors are tracked or an existing PST is reused, and more than one store is
            // open, items already copied into the same folder path of every other PST are also
            // treated as present. This stops a split export from copying them again.
            if (getPreviousFolders == true && rdRDOSession.Stores.Count > 1)
            {
                foreach (RDOStore rdStore in rdRDOSession.Stores)
                {
                    if (rdStore is IRDOPstStore)
                    {
                        RDOFolder rootFold = rdStore.IPMRootFolder;
                        // cachedIDs maps a PST root EntryID to a table of lowercased folder path
                        // to EntryID. The split code adds each new PST to it, so every later PST
                        // part can be found here.
                        Dictionary<string, string> store_locIDs = cachedIDs[rootFold.EntryID];
                        RDOFolder pst_fold = rdRDOSession.GetFolderFromID(store_locIDs[FolderPath.ToLower()], Type.Missing, Type.Missing);
                        // The target folder itself is already in pstFolderItems, so only folders
                        // from other stores are merged.
                        if (pst_fold.EntryID != rdRDOFolder.EntryID)
                        {
                            IDictionaryEnumerator enpst = RDOUtils.GetFolderHash(pst_fold).GetEnumerator();
                            while (enpst.MoveNext())
                            {
                                pstFolderItems.Add(enpst.Key, enpst.Value);
                            }
                        }

                    }
                }
            }

            Utils.DebugLog("Number of existing Folder Items : " + pstFolderItems.Count, false);
            // Page size for FindItems. The view's Offset is advanced after each page to fetch the
            // next one.
            ItemView ivItemView = new ItemView(990);
            bool countAdded = false;
            CurrentFolderItemCountProcessedVal = 0;
            CurrentFolderDataProccessed = 0;
            CurrentFolderItemCountCVal = 0;
            CurrentFolderName = "";
            // The per-folder progress counters are only set on the batched pass and for non-empty
            // folders. countAdded records this, so the cleanup at the end resets only what this
            // call set.
            if (ewsFolder.TotalCount > 0 && TrackErrors == false)
            {
                CurrentFolderName = FolderPath;
                CurrentFolderItemCountCVal = ewsFolder.TotalCount;
                countAdded = true;
            }
            // The batch limits are 5 × 1024 × 1024 = 5,242,880 in summed item Size, or 49 queued
            // IDs. Whichever is reached first triggers a copy.
            int batchMaxSize = 5242880;
            int batchMaxCount = 49;
            var extendedPropertyDef = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            // IdOnly plus these four properties keeps each page small. Size feeds the batch limit
            // and progress, and Subject is used only in log lines.
            PropertySet psPropSet = new PropertySet(BasePropertySet.IdOnly);
            psPropSet.Add(extendedPropertyDef);
            psPropSet.Add(extendedPropertyDefItemID);
            psPropSet.Add(ItemSchema.Size);
            psPropSet.Add(ItemSchema.Subject);
            ivItemView.PropertySet = psPropSet;
            int batchSize = 0;
            FindItemsResults<Item> impres = null;
            int currentBatch = 0;
            do
            {
                stopWatch = new Stopwatch();
                stopWatch.Start();
                batchSize = 0;
                impres = null;
                // Runs a full collection before each page, so memory left over from the previous
                // page's COM and EWS objects is reclaimed first.
                GC.Collect();
                if(TrackErrors == false)
                {
                    Utils.DebugLog("Current thread count " + exportBatches.Count, false);
                }
                // Blocks this thread, polling every two seconds, while exportBatches holds more
                // than one entry. Other code must remove entries, or this wait never ends.
                while (exportBatches.Count > 1)
                    Thread.Sleep(2000);
                // Rebuilds the service from the stored credentials. Folder.Bind's result is
                // discarded, so it only serves to check that the new service can reach the folder.
                // The binding's Url is kept in step with the new service.
                if (tokenRefreshed < DateTime.Now.AddMinutes(-10))
                {
                    try
                    {
                        tokenRefreshed = DateTime.Now;
                        esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        esExchangeService.TraceEnabled = false;
                        Folder.Bind(esExchangeService, ewsFolder.Id);
                    }
                    catch (Exception ex)
                    {
                        // If Utils.ProcessBackoff returns true for a service error, the 60-second
                        // sleep is skipped. Any other failure waits 60 seconds. The rebuild is
                        // then tried once more, and an exception from that second try leaves the
                        // method.
                        bool backoff = false;
                        if (ex is ServiceResponseException)
                        {
                            backoff = Utils.ProcessBackoff(ex);
                        }
                        if(backoff == false)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds " ,false);
                            Thread.Sleep(60000);
                        }
                        esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        Folder.Bind(esExchangeService, ewsFolder.Id);

                    }
                    // The binding gets the shared cookie container again after each rebuild.
                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                }
                try
                {
                    // An empty QueryString fetches every item; any other value is passed to EWS as
                    // a search filter.
                    if (QueryString == "")
                    {
                        impres = ewsFolder.FindItems(ivItemView);
                    }
                    else
                    {
                        impres = ewsFolder.FindItems(QueryString,ivItemView);
                    }
                }
                catch (Exception ex)
                {
                    bool backoff = false;
                    if (ex is ServiceResponseException)
                    {
                        backoff = Utils.ProcessBackoff(ex);
                    }
                    if (backoff == false)
                    {
                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                        Thread.Sleep(60000);
                    }
                    Utils.DebugLog("FindItems Error : " + ex.Message, false);
                    esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                    Folder.Bind(esExchangeService, ewsFolder.Id);
                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                    if (QueryString == "")
                    {
                        impres = ewsFolder.FindItems(ivItemView);
                    }
                    else
                    {
                        impres = ewsFolder.FindItems(QueryString, ivItemView);
                    }
                }
                foreach (Item itItem in impres.Items)
                {
                    try
                    {
                        // Without the FixContactItems option and without a licence, only the first
                        // 15 items of the folder are processed. currentBatch is never reset, so
                        // each later page is still fetched but breaks out on its first item.
                        if (!FixContactItems.Checked && IsLicenced == false && currentBatch >= 15)
                        {
                            break;
                        }
                        currentBatch++;
                        if (TrackErrors == false)
                        {
                            TotalItemCount++;
                            CurrentFolderItemCountProcessedVal++;
                        }
                        // The ten-minute rebuild check also runs per item, because a single
                        // 990-item page can take longer than that to process.
                        if (tokenRefreshed < DateTime.Now.AddMinutes(-10))
                        {
                        try
                        {
                            tokenRefreshed = DateTime.Now;
                            esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                            Folder.Bind(esExchangeService, ewsFolder.Id);
                        }
                        catch (Exception ex)
                        {
                            bool backoff = false;
                            if (ex is ServiceResponseException)
                            {
                                backoff = Utils.ProcessBackoff(ex);
                            }
                            if (backoff == false)
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                Thread.Sleep(60000);
                            }
                            esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                            Folder.Bind(esExchangeService, ewsFolder.Id);
                        }
                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                        }
                        string sourceKey = "";
                        object valueID = null;
                        if (TrackErrors == false)
                        {
                            // Progress is accumulated in BUFFER_SIZE units, and only on the
                            // batched pass. Items that are later skipped as already present still
                            // count.
                            pstProccessedSized += itItem.Size / BUFFER_SIZE;
                            CurrentFolderDataProccessed += itItem.Size / BUFFER_SIZE;
                        }
                        if (itItem.TryGetProperty(extendedPropertyDef, out valueID))
                        {
                            // The EWS UniqueId is base64. Its decoded bytes, as hex, key
                            // EWSidtoSourceKey, and the first source key stored for an ID is kept.
                            string itemEWSID = BitConverter.ToString(Convert.FromBase64String(itItem.Id.UniqueId)).Replace("-", "");
                            if (EWSidtoSourceKey.ContainsKey(itemEWSID) == false)
                            {
                                EWSidtoSourceKey.Add(BitConverter.ToString(Convert.FromBase64String(itItem.Id.UniqueId)).Replace("-", ""), BitConverter.ToString((byte[])valueID).Replace("-", ""));
                            }
                            sourceKey = BitConverter.ToString((byte[])valueID).Replace("-", "");
                        }
                        // Only items whose source key is not in the PST are exported. Items found
                        // there are logged on the batched pass and otherwise ignored.
                        if (pstFolderItems.ContainsKey(sourceKey) == false)
                        {
                        string itemIDString = "";
                        object itemID = null;
                        if (itItem.TryGetProperty(extendedPropertyDefItemID, out itemID))
                        {
                            itemIDString = BitConverter.ToString((byte[])itemID).Replace("-", "");
                            
                        }
                        Utils.DebugLog("Processing Item : " + itItem.Subject, false);
                        // The size is added before the limit check, so the current item's size can
                        // push the queued items over the limit. Example: 5,000,000 queued plus an
                        // item of 300,000 gives 5,300,000 ≥ 5,242,880, so the queued items are
                        // copied, batchSize returns to 0, and the current item starts the next
                        // batch without its size counted.
                        batchSize += itItem.Size;
                        // An empty queue is never flushed. At 49 queued IDs the next new item
                        // triggers the copy, so a batch holds at most 49 items.
                        if (TrackErrors == false && ExportItems.Count > 0)
                        {
                            if (batchSize >= batchMaxSize || ExportItems.Count >= batchMaxCount)
                            {
                                // The array is a separate snapshot, so clearing ExportItems after
                                // the copy does not affect the IDs handed to the background
                                // thread.
                                string[] ItemIdString = new string[ExportItems.Count];
                                int ItemIdCount = 0;
                                foreach (string itemIDIT in ExportItems)
                                {
                                    ItemIdString[ItemIdCount] = itemIDIT;
                                    ItemIdCount++;
                                }
                                Utils.DebugLog("Copying batch of " + ExportItems.Count + " Items to PST", false);
                                // ExportCopy runs on a background thread while CopyMultiple runs
                                // on this one. A copy that throws is copied item by item. The
                                // thread's state afterwards decides what happens next. If it is
                                // still alive, the copy is treated as done and the thread is
                                // aborted. If it has already ended, TrackErrors is set. Because
                                // TrackErrors is a parameter, the rest of the folder, this item
                                // first, then switches to copying items one at a time.
                                Thread CopyThread = new System.Threading.Thread(delegate () { ExportCopy(ExportFolder, ItemIdString, rdRDOFolder); });
                                CopyThread.IsBackground = true;
                                CopyThread.Start();
                                bool copySucceeded = true;
                                try
                                    {
                                        ExportFolder.Items.CopyMultiple(ItemIdString, rdRDOFolder);
                                    }
                                catch(Exception ex)
                                {
                                    copySucceeded = false;
                                    Utils.DebugLog("##### Problem with Copy : " + ex.Message, false);
                                    // For a network error from MAPI, the single-item copy waits 60
                                    // seconds first. Any other error falls through to the
                                    // item-by-item copy at once.
                                    if (ex.Message.Contains("MAPI_E_NETWORK_ERROR"))
                                    {
                                        Utils.DebugLog("Wait for 60 seconds for network recovery", false);
                                        Thread.Sleep(60000);
                                    }
                                    FolderProcessing.ExportFolderProcessing.CopyItemsSingly(rdRDOSession, ItemIdString, rdRDOFolder);
                                }

                                if (CopyThread.IsAlive)
                                    {
                                        if (copySucceeded)
                                        {
                                            Utils.DebugLog("Copy Successful", false);
                                        }
                                        else
                                        {
                                            Utils.DebugLog("Copy Failed", false);
                                        }
                                        CopyThread.Abort();
                                    }
                                    else
                                    {
                                        TrackErrors = true;
                                        Utils.DebugLog("Copy Aborted", false);
                                    }

                                // The queue and the size counter are reset whatever the copy's
                                // outcome, so a batch is never sent twice by this loop.
                                ExportItems.Clear();
                                    batchSize = 0;
                                GC.Collect();
                            }
                        }
                        // This also covers the case where the flush above has just set
                        // TrackErrors. That item and every later one are then copied at once
                        // through GetMessageFromID and CopyTo.
                        if (TrackErrors == true)
                        {
                            Utils.DebugLog("Copying to PST : " + itItem.Subject, false);
                            try
                            {
                                rdRDOSession.GetMessageFromID(itemIDString, Type.Missing, Type.Missing).CopyTo(rdRDOFolder);
                                Utils.DebugLog("Copy Successful", false);
                            }
                            catch (Exception ex)
                            {
                                // In this mode each failed copy increments the shared error count
                                // and updates its label. The item is not retried.
                                errorCount++;
                                updatePSTLable(errorCount.ToString(), ErrorCountLabel);
                                Utils.DebugLog("##### Error in Copy " + ex.Message, false);
                            }
                        }
                        else
                        {
                            // On the batched pass the item's 0x0FFF hex ID is only queued. The
                            // copy happens when a later item reaches a limit or after the last
                            // page.
                            ExportItems.Add(itemIDString);
                        }
                    }
                    else if (TrackErrors == false)
                    {
                        Utils.DebugLog("Skiping Item exists in PST : " + itItem.Subject, false);
                    }
                    }
                    catch (Exception ex)
                    {
                        Utils.DebugLog("##### Problem processing Item : " + ex.Message, false);
                        if (TrackErrors == true)
                        {
                            errorCount++;
                        }
                    }
                }
                // The offset grows by the number of items returned. Example: a full page moves the
                // offset from 0 to 990, and the next FindItems starts there. It advances even when
                // the 15-item limit broke out early.
                ivItemView.Offset += impres.Items.Count;
                if (TrackErrors == false)
                {
                    stopWatch.Stop();
                    Utils.DebugLog("----- Processed " + impres.Items.Count + " Items in " + Math.Round(stopWatch.Elapsed.TotalSeconds, 0).ToString() + " Seconds  Offset " + ivItemView.Offset, true);
                    stopWatch.Reset();
                }
                // The split check runs after every page. SplitPoint is in megabytes, so a value of
                // 2048 splits once the file passes 2048 × 1024 × 1024 = 2,147,483,648 bytes.
                try
                {
                    FileInfo pstInfo = new FileInfo(pstFile.PstPath);
                    if ((decimal)long.Parse(pstInfo.Length.ToString())  > SplitPoint.Value * 1024 * 1024)
                    {
                        Utils.DebugLog("File needs to be split wait until all import have finished max 10 minutes", false);
                        int impqueue = int.Parse(ImpQueueNumb.Text);
                        PstIsSplit = true;
                        // pstFile is form state. Reassigning it makes later size checks, and any
                        // other code that reads it, use the new PST.
                        string newFName = MakeUnique(pstOrigFileName);
                        updatePSTLable("PST Name : " + newFName, cpTargetName);
                        Utils.DebugLog("Export filename " + newFName, false);
                        pstFile = rdRDOSession.Stores.AddPSTStore(newFName, 2, pstFile.Name);
                        Utils.DisableFileIndexing(newFName);
                        
                        // When the dumpster is exported, the new PST gets its own Recoverable
                        // Items folder, with the 0x3613001E string property set to IPF.Note.
                        if (exQueueItem.ExportDumpster == true)
                        {
                            RDOFolder DumpFolder = pstFile.IPMRootFolder.Folders.Add("Recoverable Items");
                            DumpFolder.set_Fields(0x3613001E, "IPF.Note");
                            DumpFolder.Save();
                        }
                        // The path-to-ID tables are rebuilt against the new PST. pfFoldersIDs is
                        // shared state, while pfFolders only changes this call's reference.
                        pfFolders.Clear();
                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        
                        // The EWS folder tree under fiFolderId, without hidden folders, is what
                        // SyncPSTFolders later recreates in the new PST.
                        FindFoldersResults folders = EWSUtils.GetFolderHierarchy(ewsFolder.Service, fiFolderId);
                        EWSUtils.FilterHidden(folders);
                        try
                        {
                        if (exQueueItem.ExportDumpster == true)
                        {
                            FolderId MSdumpster = null;
                            FindFoldersResults MSfoldersResults = null;
                            // ExpMailbox chooses the mailbox's recoverable items root, with one
                            // retry after backoff. Otherwise the archive's recoverable items root
                            // is used, without a retry.
                            if (exQueueItem.ExpMailbox)
                            {
                                MSdumpster = new FolderId(WellKnownFolderName.RecoverableItemsRoot, exQueueItem.ExportMailbox);
                                try
                                {
                                    MSfoldersResults = EWSUtils.GetFolderHierarchy(esExchangeService, MSdumpster);
                                }
                                catch (Exception ex)
                                {
                                    bool backoff = false;
                                    if (ex is ServiceResponseException)
                                    {
                                        backoff = Utils.ProcessBackoff(ex);
                                    }
                                    if (backoff == false)
                                    {
                                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                        Thread.Sleep(60000);
                                    }
                                    MSfoldersResults = EWSUtils.GetFolderHierarchy(esExchangeService, MSdumpster);
                                }
                            }
                            else
                            {
                                MSdumpster = new FolderId(WellKnownFolderName.ArchiveRecoverableItemsRoot, exQueueItem.ExportMailbox);
                                MSfoldersResults = EWSUtils.GetFolderHierarchy(esExchangeService, MSdumpster);
                            }
                            PropertySet psFolderIDSet = new PropertySet(BasePropertySet.FirstClassProperties);
                            psFolderIDSet.Add(extendedPropertyDefFolderPath);
                            psFolderIDSet.Add(extendedPropertyDefItemID);
                            Folder MSFold = null;
                            try
                            {
                                MSFold = Folder.Bind(esExchangeService, MSdumpster, psFolderIDSet);
                            }
                            catch (Exception ex)
                            {
                                bool backoff = false;
                                if (ex is ServiceResponseException)
                                {
                                    backoff = Utils.ProcessBackoff(ex);
                                }
                                if (backoff == false)
                                {
                                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                    Thread.Sleep(60000);
                                }
                                MSFold = Folder.Bind(esExchangeService, MSdumpster, psFolderIDSet);                                
                            }
                            // The dumpster root and its subfolders are appended to the folder
                            // list, so the sync also creates them in the new PST.
                            folders.Folders.Add(MSFold);
                            if (MSfoldersResults != null)
                            {
                                foreach (Folder foldNew in MSfoldersResults.Folders)
                                {
                                    string FolderPathName = "";
                                    object valueEWSEntryID = null;
                                    if (foldNew.TryGetProperty(extendedPropertyDefFolderPath, out valueEWSEntryID))
                                    {
                                        if (foldNew.DisplayName == "Top of Information Store" && valueEWSEntryID == null)
                                        {
                                            FolderPathName = "\\";
                                        }
                                        else
                                        {
                                            // The path string becomes UTF-16LE hex, each FE-FF
                                            // byte pair becomes 5C-00 (a backslash in UTF-16LE),
                                            // and the result is decoded back into text with a
                                            // leading backslash. Here the value is used only in
                                            // the log line.
                                            FolderPathName = "\\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)valueEWSEntryID)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                        }
                                    }
                                    Utils.DebugLog("Adding Dumpster Folder for processing : " + FolderPathName, false);
                                    folders.Folders.Add(foldNew);
                                }
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            errorCount++;
                            Utils.DebugLog("Problems processing Dumpster folders" + ex.Message, false);
                        }
                        pfFolders.Clear();
                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        // Creates any PST folders missing for the EWS folders in the list, using
                        // the freshly rebuilt tables. The tables are built again afterwards so
                        // that they include the new folders.
                        RDOUtils.SyncPSTFolders(folders, pfFoldersIDs, dsFoldersIds, pstFile, pfFolders, rdRDOSession);
                        object valueEWSPath = null;
                        FolderPath = "";
                        // Maps each EWS folder ID to its path, so this folder's path can be found
                        // without decoding its path property.
                        Dictionary<string, string> EWSidToPath = EWSUtils.IndexEWSIDtoPath(EWSUtils.IndexEWSFolders(folders));
                        pfFolders.Clear();

                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        // The root of the new PST is forced to map to "\", so a root-level folder
                        // path still resolves.
                        if (pfFolders.ContainsKey(pstFile.IPMRootFolder.EntryID) == false)
                        {
                            pfFolders.Add(pstFile.IPMRootFolder.EntryID, @"\");
                        }
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        // FolderPath is recalculated for the new PST. The root gets "\", a known
                        // EWS ID uses the indexed path, and otherwise the property is decoded as
                        // above.
                        if (ewsFolder.TryGetProperty(extendedPropertyDefFolderPath, out valueEWSPath))
                        {
                            if (ewsFolder.DisplayName == "Top of Information Store" && valueEWSPath == null)
                            {
                                FolderPath = "\\";
                            }
                            else
                            {
                                if (EWSidToPath.ContainsKey(ewsFolder.Id.UniqueId))
                                {
                                    FolderPath = EWSidToPath[ewsFolder.Id.UniqueId];
                                }
                                else
                                {
                                    FolderPath = "\\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)valueEWSPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                }
                            }
                        }
                        // From here on, items and any IDs still queued are copied into the
                        // matching folder of the new PST.
                        rdRDOFolder = rdRDOSession.GetFolderFromID(pfFoldersIDs[FolderPath.ToLower()], Type.Missing, Type.Missing);
                        // Registering the new PST lets later calls that reuse existing PSTs find
                        // this store's folders.
                        cachedIDs.Add(pstFile.IPMRootFolder.EntryID, EWSUtils.IndexPSTFolders(pfFolders));
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugLog("Problems with Split Code : " + ex.Message, false);
                }
            } while (impres.MoreAvailable);
            // Items left over after the last page are sent with the same two-thread copy. A
            // copy that throws is copied item by item; a watchdog that ended only sets
            // TrackErrors locally and logs it.
            if(ExportItems.Count > 0 )
            {
                try
                {
                    // The leftover queue is copied like a full batch. Failures at any step are
                    // caught by the outer handler and logged.
                    string[] ItemIdString = new string[ExportItems.Count];
                    int ItemIdCount = 0;
                    foreach (string itemIDIT in ExportItems)
                    {
                        ItemIdString[ItemIdCount] = itemIDIT;
                        ItemIdCount++;
                    }
                    Utils.DebugLog("Copying batch of " + ExportItems.Count + " Items to PST", false);
                    Thread CopyThread = new System.Threading.Thread(delegate () { ExportCopy(ExportFolder, ItemIdString, rdRDOFolder); });
                    CopyThread.IsBackground = true;
                    CopyThread.Start();
                    try
                    {
                        ExportFolder.Items.CopyMultiple(ItemIdString, rdRDOFolder);
                    }
                    catch(Exception ex)
                    {
                        Utils.DebugLog("Problems with Copy : " + ex.Message, false);
                        FolderProcessing.ExportFolderProcessing.CopyItemsSingly(rdRDOSession, ItemIdString, rdRDOFolder);
                    }
                    // Here the thread is aborted while it is still running, and the copy is logged
                    // as successful whether or not CopyMultiple threw.
                    if (CopyThread.IsAlive)
                    {
                        CopyThread.Abort();
                        Utils.DebugLog("Copy Successful", false);
                    }
                    else
                    {
                        TrackErrors = true;
                        Utils.DebugLog("Copy Aborted", false);
                    }
                    ExportItems.Clear();
                }
                catch(Exception ex)
                {
                    Utils.DebugLog("Download Invoke error : " + ex.Message, false);
                }
            }
            impres = null;
            // Releases the COM wrapper of the source folder. Errors are ignored, since the
            // reference is dropped straight after.
            try{ Marshal.FinalReleaseComObject(ExportFolder); } catch { }
            // Clears the per-folder progress only when this call set it, so a folder processed in
            // the error pass leaves the counters alone.
            if (countAdded == true)
            {
                CurrentFolderItemCountProcessedVal = 0;
                CurrentFolderItemCountCVal = 0;
                CurrentFolderName = "";
                CurrentFolderItemCountProcessedVal = 0;
                CurrentFolderDataProccessed = 0;
            }
            if (stopWatch != null)
            {
                if (stopWatch.IsRunning)
                {
                    stopWatch.Stop();
                }
                stopWatch = null;
            }
            // Clears and drops the local collections and then forces a collection, so memory from
            // large folders is reclaimed before the next folder starts.
            psItemID.Clear();
            psItemID = null;
            ExportItems.Clear();
            ExportItems = null;
            ExportFolder = null;
            pstFolderItems.Clear();
            pstFolderItems = null;
            GC.Collect();
        }
    }
}
