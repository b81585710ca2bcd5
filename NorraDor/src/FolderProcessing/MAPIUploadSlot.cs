/*
 * Moves batches of exported MSG files into a target MAPI folder for one upload slot, using
 * Redemption. Start sets RunOkay and launches RunImport on a background thread. UploadItems stages
 * each file of a batch into a fresh folder under the temporary PST store's IPM root, then copies
 * the staged items to TargetFolder, either all at once or one by one. The slot's TrackErrors picks
 * the copy mode, while the batch's TrackErrors mostly decides whether failures are counted in
 * MainForm.errorCount and saved as MSG files under MainForm.ImportErrors. RDOSession, ImportStore,
 * TempUploadStore and TargetFolder must all be set before UploadItems runs.
 */
using Microsoft.Win32;
using Redemption;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using NorraDor.Utilities;
using ProfMan;



namespace NorraDor.FolderProcessing
{
    public partial class MAPIUploadSlot
    {
        public bool RunOkay { get; set; }
        /// <summary>
        /// Starts with an empty import queue; the session, stores and target folder stay null until
        /// assigned, and UploadItems dereferences them directly.
        /// </summary>
        public MAPIUploadSlot(int SlotNumber)
        {
            ImportQueue = new List<MAPIUploadBatch>();
            this.SlotNumber = SlotNumber;
        }
        public RDOSession RDOSession { get; set; }
        public Thread UploadThread { get; set; }
        public List<MAPIUploadBatch> ImportQueue { get; set; }
        public bool LoggedOn { get; set; }
        public long SlotNumber { get; set; }
        public RDOFolder TargetFolder { get; set; }
        /// <summary>
        /// Chooses the copy mode in UploadItems and, when the folder cannot be rebound, whether the
        /// whole batch is counted; other error counting follows the batch's own TrackErrors.
        /// </summary>
        public bool TrackErrors { get; set; }
        public string TempPstFile { get; set; }
        /// <summary>
        /// Store that SetTargetFolder resolves folder entry IDs against.
        /// </summary>
        public RDOStore ImportStore { get; set; }
        /// <summary>
        /// Running total in whole seconds of timed copies, each elapsed time rounded by
        /// Convert.ToInt64 to the nearest integer with ties to even, so 2.5 s adds 2 and 3.6 s adds
        /// 4.
        /// </summary>
        public long MAPITime { get; set; }
        /// <summary>
        /// PST store that holds the per-batch staging folders.
        /// </summary>
        public RDOPstStore TempUploadStore { get; set; }

        /// <summary>
        /// Clearing TargetFolder first means a failed bind leaves it null rather than pointing at
        /// the previous folder. On any failure it waits 60 seconds and tries once more; a second
        /// failure propagates to the caller.
        /// </summary>
        public void SetTargetFolder(string FolderId)
        {
            try
            {
                TargetFolder = null;
                TargetFolder = ImportStore.GetFolderFromID(FolderId);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("##### Error in Folder bind wait 60 seconds and try agent" + ex.Message, false);
                Thread.Sleep(60000);
                TargetFolder = null;
                TargetFolder = ImportStore.GetFolderFromID(FolderId);
            }
        }
        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive; the call
        /// returns at once.
        /// </summary>
        public void Start(string unUserName, string pnPassword, bool DirectDiscover, ImportQueueItem QueuetItem, Dictionary<string, string> ssStoreSettings)
        {
            RunOkay = true;
            UploadThread = new Thread(() => RunImport(unUserName, pnPassword, DirectDiscover, QueuetItem, ssStoreSettings));
            UploadThread.IsBackground = true;
            UploadThread.Start();
        }
        /// <summary>
        /// Rebinds TargetFolder when the batch names a different folder ID, loads every file of the
        /// batch into a throwaway staging folder, then copies the staged items on to TargetFolder.
        /// </summary>
        private void UploadItems(MAPIUploadBatch mbBatch)
        {
            if (mbBatch.TargetFolderId != TargetFolder.EntryID)
            {
                SetTargetFolder(mbBatch.TargetFolderId);
                // If rebinding still does not yield the requested folder, the whole batch is
                // counted as failed when the slot tracks errors, and the exception escapes before
                // ImportQueue is cleared.
                if (mbBatch.TargetFolderId != TargetFolder.EntryID)
                {
                    if (TrackErrors)
                    {
                        MainForm.errorCount = MainForm.errorCount + mbBatch.ExportedMSGFile.Count;
                    }
                    throw new Exception("##### Error in upload Thread");
                }
            }
            RDOFolders rdfF = TempUploadStore.IPMRootFolder.Folders;
            RDOFolder rdfTempUploadFolder;
            Boolean blDoneLast = true;

            // A new GUID name keeps each batch's staging folder distinct from earlier ones.
            rdfTempUploadFolder = rdfF.Add(Guid.NewGuid().ToString());

            // Get a list of messages to process
            foreach (string s in mbBatch.ExportedMSGFile)
            {
                if (blDoneLast)
                {
                    RDOMail rmMail = null;
                    try
                    {
                        try
                        {
                            // A failed open is retried once after one second; a second failure is
                            // logged and thrown to the per-file catch below, where rmMail is still
                            // null.
                            rmMail = RDOSession.GetMessageFromMsgFile(s);
                        }
                        catch 
                        {
                            Thread.Sleep(1000);
                            try
                            {
                                rmMail = RDOSession.GetMessageFromMsgFile(s);
                            }
                            catch ( Exception exerr4)
                            {
                                Utils.DebugLog("##### File Error " + s + " " + exerr4.Message,false);
                                throw new Exception("File error");
                            }
                        }

                        if(rmMail.Attachments.Count > 0)
                        {
                            // Attachments are indexed from 1. Each embedded message gets its
                            // recipients updated by RDOUtils.UpdateRecp, and the outer message is
                            // saved after each one.
                            for (int a = 1; a <= rmMail.Attachments.Count; a++)
                            {
                                RDOMail rmEmbeddedMsg = rmMail.Attachments[a].EmbeddedMsg;
                                if (rmEmbeddedMsg != null)
                                {
                                    RDOUtils.UpdateRecp(rmEmbeddedMsg);
                                    rmMail.Save();
                                }
                            }
                            rmMail = null;
                            // The message is reopened from the same file so the staged copy comes
                            // from a fresh object after the saves.
                            rmMail = RDOSession.GetMessageFromMsgFile(s);
                        }


                        rmMail.CopyTo(rdfTempUploadFolder);
                    }
                    catch (Exception ex)
                    {
                        // A file that fails here is skipped and the loop goes on. If the message
                        // had opened, batch tracking counts it and saves a copy under a GUID name;
                        // if it never opened, only the count rises.
                        if (rmMail != null)
                        {
                            Utils.DebugLog("##### Mapi Copy Failure " + rmMail.Subject + " : " + ex.Message,false);
                            if(mbBatch.TrackErrors){
                                MainForm.errorCount++;
                                String SaveName = MainForm.ImportErrors + "\\" + Guid.NewGuid().ToString()  + ".msg";
                                rmMail.SaveAs(SaveName, rdoSaveAsType.olMSGUnicode);
                                Utils.DebugLog("Message with error " + rmMail.Subject + " : filename " + SaveName, false);
                                GC.Collect();
                            }
                        }
                        else
                        {
                            if (mbBatch.TrackErrors)
                            {
                                MainForm.errorCount++;
                            }
                            Utils.DebugLog("##### Mapi Copy Failure : " + ex.Message,false);
                        }
                    }

                }
            }
            try
            {

                // With slot tracking off, all staged items go over in one CopyMultiple call; with
                // it on, items are copied one at a time so a failure is tied to a single message.
                if (!TrackErrors)
                {
                    // Items are 1-based while the ID array is 0-based, so iPtr1 runs one behind i;
                    // for 3 staged items, Items[1..3] fill slots 0..2.
                    String[] sEntryIDList1 = new String[rdfTempUploadFolder.Items.Count];
                    int iPtr1 = 0;
                    for (int i = 1; i <= rdfTempUploadFolder.Items.Count; i++)
                    {
                        sEntryIDList1[iPtr1] = rdfTempUploadFolder.Items[i].EntryID;
                        iPtr1++;
                    }
                    Utils.DebugLog("Slot " + SlotNumber.ToString() + " Copy batch of " + sEntryIDList1.Length + " items",false);
                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    bool MultipleCopyOk = false;
                    stopWatch.Start();
                    try
                    {
                        rdfTempUploadFolder.Items.CopyMultiple(sEntryIDList1, TargetFolder);
                        MultipleCopyOk = true;
                    }
                    catch (Exception exp)
                    {
                        // With batch tracking, a failed bulk copy counts every staged item,
                        // re-saves every source file of the batch to the error folder and pauses 5
                        // seconds; without it, the slot pauses 60 seconds before continuing.
                        Utils.DebugLog("##### Mapi Upload processing error " + exp.Message,false);
                        if (mbBatch.TrackErrors)
                        {
                            MainForm.errorCount = MainForm.errorCount + sEntryIDList1.Length;
                            foreach (string s in mbBatch.ExportedMSGFile)
                            {
                                RDOMail rmMail = null;
                                rmMail = RDOSession.GetMessageFromMsgFile(s);
                                String SaveName = MainForm.ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";
                                rmMail.SaveAs(SaveName, rdoSaveAsType.olMSGUnicode);
                                Utils.DebugLog("Message with error " + rmMail.Subject + " : filename " + SaveName,false);
                                rmMail = null;
                            }
                            GC.Collect();
                            Thread.Sleep(5000);
                        }
                        else
                        {
                            Thread.Sleep(60000);
                        }
                    }

                    // The staging folder is deleted whether or not the bulk copy succeeded, so
                    // nothing from this batch stays in the temporary store.
                    rdfTempUploadFolder.Delete();
                    stopWatch.Stop();
                    if (MultipleCopyOk)
                    {
                        Utils.DebugLog("Mapi upload complete : time : " + stopWatch.Elapsed.TotalSeconds,false);
                    }
                    else
                    {
                        Utils.DebugLog("##### Mapi upload failed : time : " + stopWatch.Elapsed.TotalSeconds,false);
                    }
                    MAPITime = MAPITime + Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                }
                else
                {
                    System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                    for (int i = 1; i <= rdfTempUploadFolder.Items.Count; i++)
                    {
                        try
                        {
                            rdfTempUploadFolder.Items[i].CopyTo(TargetFolder);
                            stopWatch.Stop();
                            Utils.DebugLog("Mapi upload complete : time : " + stopWatch.Elapsed.TotalSeconds,false);
                            MAPITime = MAPITime + Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                        }
                        catch (Exception)
                        {
                            // A failure here does not stop the loop; the remaining staged items
                            // are still copied.
                            Utils.DebugLog("##### Mapi upload Failed : " + rdfTempUploadFolder.Items[i].Subject,false);
                            // Only the staged item that failed is counted and saved.
                            MainForm.errorCount++;
                            RDOMail rmMail = null;
                            rmMail = rdfTempUploadFolder.Items[i];
                            String SaveName = MainForm.ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";
                            rmMail.SaveAs(SaveName, rdoSaveAsType.olMSGUnicode);
                            Utils.DebugLog("##### Message with error " + rmMail.Subject + " : filename " + SaveName,false);
                            rmMail = null;
                            stopWatch.Stop();
                        }
                    }
                    rdfTempUploadFolder.Delete();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the copy phase that escape the inner handlers land here,
                // including a failed staging folder delete; with batch tracking, each source file
                // is counted once and re-saved from its MSG file.
                Utils.DebugLog("##### Mapi Upload processing error " + ex.Message,false);
                if (mbBatch.TrackErrors)
                {
                    foreach (string s in mbBatch.ExportedMSGFile)
                    {
                        MainForm.errorCount++;
                        RDOMail rmMail = null;
                        rmMail = RDOSession.GetMessageFromMsgFile(s);
                        String SaveName = MainForm.ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";
                        rmMail.SaveAs(SaveName, rdoSaveAsType.olMSGUnicode);
                        Utils.DebugLog("Message with error " + rmMail.Subject + " : filename " + SaveName, false);
                        rmMail = null;
                    }
                    GC.Collect();
                }
            }
            // Reached for every batch that passes the folder check, including ones with failed
            // items, so the queue is emptied even when some messages did not upload.
            ImportQueue.Clear();
        }
    }
}
