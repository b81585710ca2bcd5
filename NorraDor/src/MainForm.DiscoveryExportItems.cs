/*
 * Copies the items of one Exchange mailbox folder, listed through EWS, into a PST folder opened
 * with Redemption, skipping items whose source key is already indexed for the target. Items are
 * paged 990 at a time. New entry IDs are queued and copied in batches with CopyMultiple from the
 * same folder opened through the Redemption session, while an ExportCopy watchdog thread counts
 * down 20 minutes alongside each batch. When the watchdog reaches its limit, the method switches
 * to copying items one by one (TrackErrors). The EWS service is rebuilt every ten minutes and
 * after failed calls, and after each page the PST is split into a new store once its file grows
 * past the split size. Form fields such as exportBatches, ResetConn, SharedCookies, cachedIDs,
 * pstFile and the progress counters are shared with other threads and with the UI.
 */
using System;
using System.Diagnostics;
using Microsoft.Exchange.WebServices.Data;
using Redemption;
using System.Net;
using System.Security.Principal;
using System.Management.Automation;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using NorraDor;
using NorraDor.Utilities;
using static NorraDor.Utilities.Utils.Diconnector;
using System.Runtime.InteropServices;
using DirectoryServices = System.DirectoryServices;
using NorraDor.EWSProxy;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.RedemptionCode;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Threading;

namespace NorraDor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Exports one EWS folder into rdRDOFolder. TrackErrors selects the one-by-one copy mode,
        /// which logs less, updates no progress counters and counts copy failures in errorCount.
        /// rdRDOFolder, FolderPath and pfFolders may be replaced during a PST split. Calls to
        /// GetExchangeService and Bind inside catch blocks are not retried a second time, so their
        /// exceptions propagate to the caller.
        /// </summary>
        public void ProcessExportItemsDiscovery(NetworkCredential ncCred, RDOStore rdRDOStore, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, RDOFolder rdRDOFolder, RDOSession rdRDOSession, ExchangeService esExchangeService, ExchangeServiceBinding esExchangeServiceBinding, string mbMailbox, string ImportDirectory, bool TrackErrors, FolderId fiFolderId, Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder> dsFoldersIds, Dictionary<string, string> pfFolders, string pstOrigFileName,ExportQueueItem exQueueItem, string FolderPath, string QueryString)
        {
            // Recreated at the start of every page and reset after the page is logged; the null
            // check at the end stops it if it is still running.
            Stopwatch itemStopWatch = null;
            // Hex entry IDs queued for the next CopyMultiple batch; it stays empty while
            // TrackErrors is set, because those items are copied at once.
            List<string> ItemIDs = new List<string>();
            RDOFolder ExportFolder = null;
            ExtendedPropertyDefinition PR_ENTRYID = new ExtendedPropertyDefinition(0xFFF, MapiPropertyType.Binary);
            // get OST Folder to copy IDs
            object objFolderId = null;
            string ExportFolderID = "";
            // The EWS folder's entry ID is turned into an uppercase hex string without dashes so
            // that Redemption can open the same folder in rdRDOStore as the copy source for every
            // batch.
            if (ewsFolder.TryGetProperty(PR_ENTRYID, out objFolderId))
            {
                ExportFolderID = BitConverter.ToString((byte[])objFolderId).Replace("-", "");
            }
            ExportFolder = rdRDOSession.GetFolderFromID(ExportFolderID, rdRDOStore.EntryID);
            ExtendedPropertyDefinition PR_FOLDER_PATHNAME = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            PropertySet ItemPropSet = new PropertySet(Microsoft.Exchange.WebServices.Data.BasePropertySet.FirstClassProperties);
            ItemPropSet.Add(PR_FOLDER_PATHNAME);
            // The last time the EWS service was rebuilt. A value of now minus ten minutes makes
            // the first staleness check below true at once, so a non-tracking run rebinds before
            // its first FindItems call. A tracking run keeps the passed service for its first ten
            // minutes.
            DateTime LastExchangeServiceBind = DateTime.Now;
            if (!TrackErrors)
                LastExchangeServiceBind = DateTime.Now.AddMinutes(-10);
            Utils.DebugLog("Getting Current PST Folder Items",false);
            // Index of items already in the target PST folder; each EWS item's hex source key is
            // looked up in it to decide whether to copy.
            Hashtable hshFolderItemIndex = RDOUtils.GetFolderHash(rdRDOFolder);
            // With more than one store open in tracking mode, the indexes of the folder at the
            // same path in every PST store are merged in, so items already exported to an earlier
            // split file are also skipped. cachedIDs must hold each PST root's entry ID, and its
            // map must hold the lowercased FolderPath, or the indexer throws.
            if (TrackErrors && rdRDOSession.Stores.Count > 1)
            {
                foreach (RDOStore oStore1 in rdRDOSession.Stores)
                {
                    if (oStore1 is IRDOPstStore)
                    {
                        RDOFolder pst1 = oStore1.IPMRootFolder;
                        Dictionary<string, string>  pst1IDs = cachedIDs[pst1.EntryID];
                        RDOFolder FolderRootx = rdRDOSession.GetFolderFromID(pst1IDs[FolderPath.ToLower()]);
                        // The target folder itself is already indexed, so it is skipped to avoid
                        // adding its keys a second time.
                        if (FolderRootx.EntryID != rdRDOFolder.EntryID)
                        {
                            IDictionaryEnumerator hashEnmr = RDOUtils.GetFolderHash(FolderRootx).GetEnumerator();
                            while (hashEnmr.MoveNext())
                            {
                                hshFolderItemIndex.Add(hashEnmr.Key, hashEnmr.Value);
                            }
                        }
                    }
                }
            }
            Utils.DebugLog("Number of existing Folder Items : " + hshFolderItemIndex.Count,false);
            // Page size of 990 items; the Offset is advanced by the returned count after each
            // page, so the next FindItems call continues where this one stopped.
            ItemView itemRetrievalView = new ItemView(990);
            bool didItAdd = false;
            CurrentFolderItemCountProcessedVal = 0;
            CurrentFolderItemCountCVal = 0;
            CurrentFolderName = "";
            // Progress fields for the UI are filled only in non-tracking mode with a non-empty
            // folder; didItAdd records this so that the end of the method clears only what it set.
            if (ewsFolder.TotalCount > 0 && !TrackErrors)
            {
                CurrentFolderName = FolderPath;
                CurrentFolderItemCountCVal = ewsFolder.TotalCount;
                didItAdd = true;
            }
            // Batch limits: a batch is flushed once its running size reaches 5,242,880 bytes (5 ×
            // 1024 × 1024) or 49 IDs are already queued.
            Int32 sizeLimit = 5242880;
            int maxBatch = 49;
            ExtendedPropertyDefinition PR_SOURCE_KEY = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            // Only the ID, the source key, the entry ID, the size and the subject are requested
            // per item, which keeps each 990-item page small.
            PropertySet propSetProp = new PropertySet(BasePropertySet.IdOnly);
            propSetProp.Add(PR_SOURCE_KEY);
            propSetProp.Add(PR_ENTRYID);
            propSetProp.Add(ItemSchema.Size);
            propSetProp.Add(ItemSchema.Subject);
            itemRetrievalView.PropertySet = propSetProp;
            Int32 sizebatch = 0;
            FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> findFolderResults = null;
            int itemsTotal = 0; // run count
            do
            {
                itemStopWatch = new Stopwatch();
                itemStopWatch.Start();
                sizebatch = 0;
                findFolderResults = null;
                GC.Collect();
                if (!TrackErrors)
                {
                    Utils.DebugLog("Current thread count " + exportBatches.Count, false);
                }
                // Holds this export back in 2 second steps until no more than one batch is listed
                // in exportBatches; this method never changes that list, so other threads must
                // shrink it or the loop does not end.
                while (exportBatches.Count > 1)
                {
                    System.Threading.Thread.Sleep(2000);
                }
                // The service is rebuilt when more than ten minutes have passed since the last
                // bind. The Bind on the new service makes a request that throws if the mailbox
                // cannot be reached, which sends control to the catch.
                if (LastExchangeServiceBind < DateTime.Now.AddMinutes(-10))
                {
                    try
                    {
                        LastExchangeServiceBind = DateTime.Now;
                        esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked,exUseImpersonation.Checked);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        esExchangeService.TraceEnabled = false;
                        Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService,ewsFolder.Id);
                    }
                    catch (Exception exm)
                    {
                        // A ServiceResponseException first goes to ProcessBackoff. If that reports
                        // the error as unhandled, or the error is of another type, the thread
                        // waits a fixed 60 seconds before one more attempt.
                        bool Handled = false;
                        if (exm is ServiceResponseException)
                        {
                            Handled = Utils.ProcessBackoff(exm);
                        }
                        if (!Handled)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds ",false);
                            System.Threading.Thread.Sleep(60 * 1000 * 1);
                        }
                        esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked,exUseImpersonation.Checked);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                    }
                    // The binding shares the form-wide cookie container on both the success and
                    // the retry path.
                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                }
                try
                {
                    // An empty QueryString lists the whole folder; any other value is passed to
                    // FindItems as an AQS query string, so only matching items are exported.
                    if (QueryString == "")
                    {
                        findFolderResults = ewsFolder.FindItems(itemRetrievalView);
                    }
                    else
                    {
                        findFolderResults = ewsFolder.FindItems(QueryString,itemRetrievalView);
                    }
                }
                catch (Exception exm)
                {
                    // After a failed page request the service is rebuilt and the same page is
                    // requested once more at the same Offset; a second failure leaves this catch
                    // and ends the method.
                    bool Handled = false;
                    if (exm is ServiceResponseException)
                    {
                        Handled = Utils.ProcessBackoff(exm);
                    }
                    if (!Handled)
                    {
                        Utils.DebugLog("Throttle exception wait 60 seconds ",false);
                        System.Threading.Thread.Sleep(60 * 1000 * 1);
                    }
                    Utils.DebugLog("FindItems Error : " + exm.Message,false);
                    esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                    Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                    if (QueryString == "")
                    {
                        findFolderResults = ewsFolder.FindItems(itemRetrievalView);
                    }
                    else
                    {
                        findFolderResults = ewsFolder.FindItems(QueryString, itemRetrievalView);
                    }
                }
                
                
                foreach (Item itemEmail in findFolderResults.Items)
                {
                    try
                    {
                        // Unless FixContactItems is checked or the copy is licensed, only 15 items
                        // are handled per call. itemsTotal counts across pages, so once it reaches
                        // 15 every later item ends its page at once, while paging still runs until
                        // MoreAvailable is false.
                        if (!FixContactItems.Checked && !IsLicenced && itemsTotal >= 15)
                            break;
                        itemsTotal++;
                        if (!TrackErrors)
                        {
                            TotalItemCount++;
                            CurrentFolderItemCountProcessedVal++;
                        }


                        // The same ten-minute rebind is repeated per item, because one page of 990
                        // items can take longer than that.
                        if (LastExchangeServiceBind < DateTime.Now.AddMinutes(-10))
                        {
                            try
                            {
                                LastExchangeServiceBind = DateTime.Now;
                                esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                            }
                            catch (Exception exm)
                            {
                                bool Handled = false;
                                if (exm is ServiceResponseException)
                                {
                                    Handled = Utils.ProcessBackoff(exm);
                                }
                                if (!Handled)
                                {
                                    Utils.DebugLog("Throttle exception wait 60 seconds ",false);
                                    System.Threading.Thread.Sleep(60 * 1000 * 1);
                                }
                                esExchangeService = EWSUtils.GetExchangeService(ncCred.UserName, ncCred.Password, exQueueItem.ExportMailbox, Office365DestRadio.Checked, exUseImpersonation.Checked);
                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                            }
                            esExchangeServiceBinding.CookieContainer = SharedCookies;
                        }
                        
                        string itemSourceIDs = "";
                        object objSourceID = null;
                        if (!TrackErrors)
                        {
                            // Progress totals grow by the item size divided by BUFFER_SIZE using
                            // integer division, so an item smaller than BUFFER_SIZE adds nothing.
                            pstProccessedSized += (itemEmail.Size / BUFFER_SIZE);
                            CurrentFolderDataProccessed += itemEmail.Size / BUFFER_SIZE;
                        }

                        // The base64 EWS item ID is converted to hex and mapped to the item's hex
                        // source key in the shared EWSidtoSourceKey table, keeping only the first
                        // mapping seen for an ID.
                        if (itemEmail.TryGetProperty(PR_SOURCE_KEY, out objSourceID))
                        {
                            string EWSitemSourceID = BitConverter.ToString(Convert.FromBase64String(itemEmail.Id.UniqueId)).Replace("-", "");
                            if (!MainForm.EWSidtoSourceKey.ContainsKey(EWSitemSourceID))
                            {
                                MainForm.EWSidtoSourceKey.Add(BitConverter.ToString(Convert.FromBase64String(itemEmail.Id.UniqueId)).Replace("-", ""), BitConverter.ToString((byte[])objSourceID).Replace("-", ""));
                            }
                            itemSourceIDs = BitConverter.ToString((byte[])objSourceID).Replace("-", "");
                        }
                        // An item is copied only when its source key is not in the PST index;
                        // otherwise it is skipped as already exported.
                        if (!hshFolderItemIndex.ContainsKey(itemSourceIDs))
                        {
                            string itemEntryID = "";
                            object objEntryID = null;
                            if (itemEmail.TryGetProperty(PR_ENTRYID, out objEntryID))
                            {
                                itemEntryID = BitConverter.ToString((byte[])objEntryID).Replace("-", "");
                            }
                            Utils.DebugLog("Processing Item : " + itemEmail.Subject,false);
                            // The current item's size is added before the flush check, but the
                            // item itself is queued only after any flush. For example, with items
                            // of 200,000 bytes, the 27th item raises sizebatch to 5,400,000, which
                            // flushes the 26 queued items; the 27th item then starts the new batch
                            // with sizebatch at 0.
                            sizebatch += itemEmail.Size;
                            // The check needs at least one queued ID, so a single oversized first
                            // item never triggers a flush of an empty batch.
                            if (!TrackErrors && ItemIDs.Count > 0)
                            {

                                if (sizebatch >= sizeLimit  || ItemIDs.Count >= maxBatch)
                                {
                                    // The queued IDs are copied into an array because the watchdog
                                    // lambda and CopyMultiple both take a string array, and the
                                    // list is cleared afterward.
                                    string[] ItemIdString = new string[ItemIDs.Count];
                                    int BatchObject = 0;
                                    foreach (string itemExportKey in ItemIDs)
                                    {
                                        ItemIdString[BatchObject] = itemExportKey;
                                        BatchObject++;
                                    }
                                    Utils.DebugLog("Copying batch of " + ItemIDs.Count + " Items to PST",false);
                                    // The watchdog runs as a background thread so that it cannot
                                    // keep the process alive. CopyMultiple runs on this thread,
                                    // and the watchdog's state after the copy returns decides
                                    // whether the batch succeeded.
                                    Thread ExportThread = new Thread(delegate () { ExportCopy(ExportFolder,ItemIdString, rdRDOFolder); });
                                    ExportThread.IsBackground = true;
                                    ExportThread.Start();
                                    try
                                    {
                                        ExportFolder.Items.CopyMultiple(ItemIdString, rdRDOFolder);
                                    }
                                    catch (Exception copyex)
                                    {
                                        // If the batch copy throws, the same IDs are passed to
                                        // CopyItemsSingly for the same target folder.
                                        Utils.DebugLog("Problem with Copy : " + copyex.Message,false);
                                        FolderProcessing.ExportFolderProcessing.CopyItemsSingly(rdRDOSession, ItemIdString, rdRDOFolder);
                                    }
                                    // Still alive and not resetting means the copy returned within
                                    // 20 minutes. The watchdog is then aborted so it cannot reset
                                    // connections for a later batch.
                                    if (ExportThread.IsAlive && !ResetConn)
                                    {
                                        Utils.DebugLog("Copy Successful",false);
                                        ExportThread.Abort();
                                    }
                                    else
                                    {
                                        // The watchdog finished first, so the copy hit the time
                                        // limit. From here on items are copied one by one, the
                                        // current item first.
                                        TrackErrors = true;
                                        Utils.DebugLog("Copy Aborted",false);
                                    }
                                    // The queue and the size count restart after every flush,
                                    // whatever its outcome.
                                    ItemIDs.Clear();
                                    sizebatch = 0;
                                    GC.Collect();
                                }
                            }
                            // In tracking mode each item is copied on its own through its entry
                            // ID. A failed copy only raises errorCount and updates the error
                            // label, and continue keeps the item out of the batch queue.
                            if (TrackErrors)
                            {
                                Utils.DebugLog("Copying to PST : " + itemEmail.Subject,false);
                                try
                                {
                                    rdRDOSession.GetMessageFromID(itemEntryID).CopyTo(rdRDOFolder);
                                    Utils.DebugLog("Copy Successful",false);
                                }
                                catch (Exception copyex)
                                {
                                    errorCount++;
                                    updatePSTLable(errorCount.ToString(), ErrorCountLabel);
                                    Utils.DebugLog("##### Error in Copy " + copyex.Message,false);
                                   
                                }
                                continue;
                            }
                                ItemIDs.Add(itemEntryID);
                        }
                        else
                        {
                            if (!TrackErrors)
                                Utils.DebugLog("Skiping Item exists in PST : " + itemEmail.Subject,false);
                        }
                    }
                    catch (Exception Procx)
                    {
                        // A failure on one item is logged and the page goes on; only tracking mode
                        // counts it as an error.
                        Utils.DebugLog("##### Problem processing Item : " + Procx.Message,false);
                        if (TrackErrors)
                            errorCount++;
                    }
                }
                itemRetrievalView.Offset += findFolderResults.Items.Count;
                if (!TrackErrors)
                {
                    itemStopWatch.Stop();
                    Utils.DebugLog("----- Processed " + findFolderResults.Items.Count + " Items in " + Math.Round(itemStopWatch.Elapsed.TotalSeconds, 0).ToString() + " Seconds  Offset " + itemRetrievalView.Offset,true);
                    itemStopWatch.Reset();
                }
                try
                {

                    System.IO.FileInfo finfo = new System.IO.FileInfo(pstFile.PstPath);
                    // The PST's length on disk is compared with SplitPoint scaled twice by
                    // BUFFER_SIZE; crossing it starts a new PST file after the current page.
                    if (decimal.Parse(finfo.Length.ToString()) > (SplitPoint.Value * BUFFER_SIZE * BUFFER_SIZE))
                    {
                        Utils.DebugLog("File needs to be split wait until all import have finished max 10 minutes",false);
                        int.Parse(ImpQueueNumb.Text);
                        PstIsSplit = true;
                        // A unique name is derived from the first PST's name. The new store
                        // replaces the shared pstFile, so the next size check measures the new
                        // file.
                        string NewPst = MakeUnique(pstOrigFileName);
                        updatePSTLable("PST Name : " + NewPst, cpTargetName);
                        Utils.DebugLog("Export filename " + NewPst,false);
                        pstFile = rdRDOSession.Stores.AddPSTStore(NewPst, 2, pstFile.Name);
                        Utils.DisableFileIndexing(NewPst);
                        // A dumpster export first creates a Recoverable Items folder under the new
                        // root, stores the string IPF.Note in the field with the given tag and
                        // saves the folder.
                        if (exQueueItem.ExportDumpster)
                        {
                            RDOFolder recItems = pstFile.IPMRootFolder.Folders.Add("Recoverable Items");
                            recItems.set_Fields(907214878, "IPF.Note");
                            recItems.Save();
                        }
                        pfFolders.Clear();
                        // pfFolders maps PST folder entry IDs to paths, and pfFoldersIDs, built
                        // from it, is read by lowercased path to find a folder's entry ID.
                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        // The EWS folder hierarchy below fiFolderId is fetched, with hidden
                        // folders filtered out, as the layout the new PST must mirror.
                        FindFoldersResults pstFoldersx = EWSUtils.GetFolderHierarchy(ewsFolder.Service, fiFolderId);
                        EWSUtils.FilterHidden(pstFoldersx);
                        try
                        {
                            if (exQueueItem.ExportDumpster)
                            {
                                FolderId dumpsterFolderId2 = null;
                                FindFoldersResults dumpsterFolders2 = null;
                                PropertySet binProperty2 = new PropertySet(Microsoft.Exchange.WebServices.Data.BasePropertySet.FirstClassProperties);
                                binProperty2.Add(PR_FOLDER_PATHNAME);
                                binProperty2.Add(PR_ENTRYID);
                                Microsoft.Exchange.WebServices.Data.Folder rfolderx = null;
                                // A primary mailbox export reads the Recoverable Items root of the
                                // mailbox, otherwise the archive's Recoverable Items root; only
                                // the primary mailbox path retries after a backoff.
                                if (exQueueItem.ExpMailbox)
                                {
                                    dumpsterFolderId2 = new FolderId(WellKnownFolderName.RecoverableItemsRoot, new Mailbox(exQueueItem.ExportMailbox));
                                    try
                                    {
                                        dumpsterFolders2 = EWSUtils.GetFolderHierarchy(esExchangeService, dumpsterFolderId2);
                                    }
                                    catch (Exception edum)
                                    {
                                        bool Handled = false;
                                        if (edum is ServiceResponseException)
                                        {
                                            Handled = Utils.ProcessBackoff(edum);
                                        }
                                        if (!Handled)
                                        {
                                            Utils.DebugLog("Throttle exception wait 60 seconds ",false);
                                            System.Threading.Thread.Sleep(60 * 1000 * 1);
                                        }
                                        dumpsterFolders2 = EWSUtils.GetFolderHierarchy(esExchangeService, dumpsterFolderId2);
                                    }
                                }
                                else
                                {
                                    dumpsterFolderId2 = new FolderId(WellKnownFolderName.ArchiveRecoverableItemsRoot, new Mailbox(exQueueItem.ExportMailbox));
                                    dumpsterFolders2 = EWSUtils.GetFolderHierarchy(esExchangeService, dumpsterFolderId2);
                                   
                                }
                                    rfolderx = null;
                                try
                                {
                                    // The dumpster root itself is bound and added to the
                                    // hierarchy, followed by each folder found beneath it, so that
                                    // SyncPSTFolders receives them with the normal folders.
                                    rfolderx = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, dumpsterFolderId2, binProperty2);
                                }
                                catch (Exception edum)
                                {
                                    bool Handled = false;
                                    if (edum is ServiceResponseException)
                                    {
                                        Handled = Utils.ProcessBackoff(edum);
                                    }
                                    if (!Handled)
                                    {
                                        Utils.DebugLog("Throttle exception wait 60 seconds ",false);
                                        System.Threading.Thread.Sleep(60 * 1000 * 1);
                                    }
                                    rfolderx = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, dumpsterFolderId2, binProperty2);
                                }
                                pstFoldersx.Folders.Add(rfolderx);
                                if (dumpsterFolders2 != null)
                                {
                                    foreach (Microsoft.Exchange.WebServices.Data.Folder fdum in dumpsterFolders2.Folders)
                                    {
                                        string FReport = "";
                                        object objFolderName = null;
                                        // FReport only feeds the log line below. The root folder,
                                        // with a null path property, is shown as a single
                                        // backslash; any other path has one UTF-16 byte pair
                                        // rewritten through a hex round trip before it is decoded.
                                        if (fdum.TryGetProperty(PR_FOLDER_PATHNAME, out objFolderName))
                                        {
                                            if (fdum.DisplayName == "Top of Information Store"
                                              && objFolderName == null)
                                            {
                                                FReport = @"\";
                                            }
                                            else
                                            {
                                                FReport = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(
                               System.BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((string)objFolderName))
                               .Replace("FE-FF", "5C-00")
                               .Replace("-","")));
                                            }
                                        }
                                        Utils.DebugLog("Adding Dumpster Folder for processing : " + FReport,false);
                                        pstFoldersx.Folders.Add(fdum);

                                    }

                                }

                            }
                        }
                        catch (Exception edum)
                        {
                            errorCount++;
                            Utils.DebugLog("Problems processing Dumpster folders" + edum.Message,false);
                        }
                        // The PST indexes are rebuilt before the sync so that SyncPSTFolders sees
                        // the new store's current folders, and rebuilt again after it so the path
                        // lookup below reads the PST as it stands after that call.
                        pfFolders.Clear();
                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        RDOUtils.SyncPSTFolders(pstFoldersx, pfFoldersIDs, dsFoldersIds, pstFile, pfFolders, rdRDOSession);
                        object objFolderId2 = null;
                        
                        // FolderPath is worked out again for the new PST. If ewsFolder lacks the
                        // path property, it stays empty and the lookup below uses an empty key.
                        FolderPath = "";
                        Dictionary<string, string> EWSfolders = EWSUtils.IndexEWSIDtoPath(EWSUtils.IndexEWSFolders(pstFoldersx));
                        pfFolders.Clear();
                        pfFolders = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, rdRDOSession.Stores.DefaultStore.Name, true);
                        // The IPM root is added with the path of a single backslash when
                        // FolderFromPath did not list it, so an export of the top folder still
                        // finds a target.
                        if (!pfFolders.ContainsKey(pstFile.IPMRootFolder.EntryID))
                        {
                            pfFolders.Add(pstFile.IPMRootFolder.EntryID,@"\");
                        }
                        pfFoldersIDs.Clear();
                        pfFoldersIDs = EWSUtils.IndexPSTFolders(pfFolders);
                        if (ewsFolder.TryGetProperty(PR_FOLDER_PATHNAME, out objFolderId2))
                        {
                            if (ewsFolder.DisplayName == "Top of Information Store"
                              && objFolderId2 == null)
                            {
                                FolderPath = @"\";
                            }
                            else
                            {
                                // A path from the EWS index, keyed by unique ID, is preferred; the
                                // decoded path property is the fallback for folders not in the
                                // index.
                                if (EWSfolders.ContainsKey(ewsFolder.Id.UniqueId))
                                {
                                   FolderPath = EWSfolders[ewsFolder.Id.UniqueId];
                                }
                                else
                                {
                                    FolderPath = @"\" + System.Text.Encoding.Unicode.GetString(Utils.HexStringToByteArray(
                                    System.BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes((string)objFolderId2))
                                    .Replace("FE-FF", "5C-00")
                                    .Replace("-","")));
                                }
                            }
                        }
                        // Later batches and single copies go to the folder at the same path in the
                        // new PST. Items still queued in ItemIDs are copied there too, because the
                        // watchdog lambda captures the variable and not its value.
                        rdRDOFolder = rdRDOSession.GetFolderFromID(pfFoldersIDs[FolderPath.ToLower()]);
                        // The new store's path index is cached under its root entry ID, so a later
                        // tracking run can merge its item keys into the skip index.
                        cachedIDs.Add(pstFile.IPMRootFolder.EntryID, EWSUtils.IndexPSTFolders(pfFolders));
                    }
                }
                catch (Exception edum)
                {
                    // Any error in the split logic is logged only; paging continues with whatever
                    // target and PST the failure left in place.
                    Utils.DebugLog("Problems with Split Code : " + edum.Message, false);
                }
            }
            while (findFolderResults.MoreAvailable);
            // Queued IDs that did not reach a batch limit are copied after the last page, with the
            // same watchdog, fallback and outcome check as a batch inside the loop.
            if (ItemIDs.Count > 0)
            {
                
                try
                {
                    String[] ItemIdString = new String[ItemIDs.Count];
                    int BatchCounter = 0;
                    foreach (String ItemID in ItemIDs)
                    {
                        ItemIdString[BatchCounter] = ItemID;
                        BatchCounter++;
                    }
                    Utils.DebugLog("Copying batch of " + ItemIDs.Count + " Items to PST", false);
                    Thread ExportThread = new Thread(delegate () { ExportCopy(ExportFolder, ItemIdString, rdRDOFolder); });
                    ExportThread.IsBackground = true;
                    ExportThread.Start();
                    try
                    {
                        ExportFolder.Items.CopyMultiple(ItemIdString, rdRDOFolder);
                    }
                    catch (Exception copyex)
                    {
                        Utils.DebugLog("Problems with Copy : " + copyex.Message, false);
                        FolderProcessing.ExportFolderProcessing.CopyItemsSingly(rdRDOSession, ItemIdString, rdRDOFolder);
                    }
                    if (ExportThread.IsAlive && !ResetConn)
                    {
                        ExportThread.Abort();
                        Utils.DebugLog("Copy Successful", false);
                    }
                    else
                    {
                        TrackErrors = true;
                        Utils.DebugLog("Copy Aborted", false);
                    }
                    ItemIDs.Clear();
                }
                catch (Exception ex)
                {
                    // This catch covers the whole final batch, including the single-copy fallback,
                    // so an error there is only logged.
                    Utils.DebugLog("Download Invoke error : " + ex.Message, false);
                }
            }
            
            findFolderResults = null;
            // The Redemption source folder's COM wrapper is released here; any exception from the
            // release is ignored.
            try { Marshal.FinalReleaseComObject(ExportFolder); }
            catch { }
            // Only the progress fields this call set at the start are cleared, so a tracking run
            // leaves the UI values of a concurrent export untouched.
            if (didItAdd)
            {
                CurrentFolderItemCountProcessedVal = 0;
                CurrentFolderItemCountCVal = 0;
                CurrentFolderName = "";
                CurrentFolderItemCountProcessedVal = 0;
            }
            if (itemStopWatch != null)
            {
                if (itemStopWatch.IsRunning)
                    itemStopWatch.Stop();
                itemStopWatch = null;
            }
            // Local collections are emptied and dropped before a forced collection to free memory
            // between folders.
            ItemPropSet.Clear();
            ItemPropSet = null;
            ItemIDs.Clear();
            ItemIDs = null;
            ExportFolder = null;
            hshFolderItemIndex.Clear();
            hshFolderItemIndex = null;
            GC.Collect();

        }
        /// <summary>
        /// Watchdog for one batch copy. It never returns early; it sleeps in 1 s steps until 20
        /// minutes have passed, then resets connections. The caller treats the thread still being
        /// alive after CopyMultiple returns, with ResetConn clear, as success, and aborts it then.
        /// A thread that has already ended means the 20 minute limit was reached during the copy.
        /// </summary>
        public void ExportCopy(RDOFolder SourceFolder, string[] ItemIdString, RDOFolder TargetFolder)
        {
            // The 20-minute limit is 1,200,000 ms. The counter grows by 1,000 per one-second
            // sleep, so the limit is passed on the 1,201st step.
            int totalTime = 1000 * 60 * 20;
            int elapsedTime = 0;
            bool ThreadEnded = false;
            bool OverHalfWay = false;
            // The loop stops only through the time limit, so the reset block below always runs
            // once a watchdog lives that long.
            while (!ThreadEnded)
            {
                System.Threading.Thread.Sleep(1000);
                elapsedTime += 1000;
                if (elapsedTime > totalTime && !ThreadEnded)
                {
                    ThreadEnded = true;
                    // Setting ResetConn makes a copy that returns while the reset is still in
                    // progress count as aborted in the caller's check.
                    ResetConn = true;
                    Utils.DebugLog("---- Copy thread running greator than 20 minutes will abort",false);
                    
                }
                // The halfway message fires once, after 600,000 ms, when elapsedTime first exceeds
                // half the limit.
                if (elapsedTime > (totalTime / 2) && !OverHalfWay)
                {
                    OverHalfWay = true;
                    Utils.DebugLog("---- Long running Copy Detected will wait 10 minutes then abort copy",false);
                }
            }
            if (ThreadEnded)
            {
                
                // The keys are remote IP strings; the table only de-duplicates them, and its
                // values are unused.
                Hashtable remoteAddresses = new Hashtable();
                try
                {
                    

                    // Collects each distinct remote address of TCP connections owned by any
                    // process whose name contains "NorraDor". Rows whose process has gone are
                    // skipped by the empty catch.
                    foreach (TcpRow row in ManagedIpHelper.GetExtendedTcpTable(true).Rows)
                    {
                        try
                        {
                            if (Process.GetProcessById(row.ProcessId).ProcessName.Contains("NorraDor") && !remoteAddresses.ContainsKey(row.RemoteEndPoint.Address.ToString()))
                            {
                                remoteAddresses.Add(row.RemoteEndPoint.Address.ToString(),0);
                            }
                        }
                        catch
                        {
                        }
                    }
                

                }
                catch (Exception tcpx)
                {
                    Console.WriteLine(tcpx.Message);
                }
                // Each collected remote address is closed through Disconnecter.CloseRemoteIP, with
                // errors ignored, followed by a 10 second pause. With three addresses, this adds
                // 30 seconds before ResetConn is cleared.
                foreach (string remoteAddress in remoteAddresses.Keys)
                {
                    Utils.DebugLog("----Resetting Connection to " + remoteAddress,false);
                    try {
                        Disconnecter.CloseRemoteIP(remoteAddress);
                    }catch
                    {
                    }
                    System.Threading.Thread.Sleep(10000);
                }
               
                // Clearing the shared flag lets the next batch's outcome check work on a fresh
                // state.
                ResetConn = false;
            }
        }
    }
}
