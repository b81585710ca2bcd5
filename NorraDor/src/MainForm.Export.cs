// Export driver: runs the export queue (mailboxes, archives, public folders) into PST files through the per-folder export routines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Redemption;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.FolderProcessing;
using NorraDor.RedemptionCode;
using NorraDor.RemotePowerShell;
using NorraDor.Utilities;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>On-premises mailboxes (source credentials), MAPI-only mailboxes and public folders.</summary>
        private void MainExportMAPIOnly(string unUserName, string pnPassword, bool Office365, string FilterString, bool TrackErrors)
        {
            MainExportQueue(pstExportList, unUserName, pnPassword, Office365, FilterString, TrackErrors);
        }

        private void MainExportEWSAndMAPI(string unUserName, string pnPassword, bool Office365, string AQSString)
        {
            MainExportQueue(pstExportList, unUserName, pnPassword, Office365, AQSString, false);
        }

        /// <summary>
        /// Exports every queue item in queue-number order; each item's Status holds its result. Needs no wizard page,
        /// so a command-line run can hand its queue in directly.
        /// </summary>
        public void MainExportQueue(Dictionary<string, ExportQueueItem> queue, string unUserName, string pnPassword, bool Office365, string QueryString, bool TrackErrors)
        {
            Dictionary<string, DateTime> granted = null;
            string logDir = Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\Logs";
            try
            {
                Directory.CreateDirectory(logDir);
                SharedCookies = SharedCookies ?? new CookieContainer();
                exportBatches = exportBatches ?? new Dictionary<string, List<EWSProxy.ItemIdType>>();
                EWSidtoSourceKey = EWSidtoSourceKey ?? new Hashtable();
                LogLink = new Hashtable();
                if (SplitPoint.Value > 0)
                    PSTSplitPoint = (long)SplitPoint.Value;
                foreach (ExportQueueItem item in queue.Values)
                    item.Status = "Queued";
                if (ExportAutoGrant.Checked && Office365)
                    granted = RemotePSUtils.GrantAllRightsExport(unUserName, pnPassword, queue);
                foreach (ExportQueueItem item in queue.Values.OrderBy(q => { int n; return int.TryParse(q.QueueNumber, out n) ? n : 0; }))
                {
                    if (ApplicationStop)
                        break;
                    ExportOneItem(item, unUserName, pnPassword, Office365, QueryString, TrackErrors, logDir);
                }
                Utils.DebugLog("Finished export process : processed " + TotalItemCount + " Items", true);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Unrecoverable error encounted " + ex.Message, false);
            }
            finally
            {
                if (granted != null)
                {
                    try { RemotePSUtils.RemoveAllRights(unUserName, pnPassword, granted); }
                    catch (Exception ex) { Utils.DebugLog("Problems removing export rights " + ex.Message, false); }
                }
                if (Logwriter != null)
                {
                    Logwriter.Close();
                    Logwriter = null;
                }
                // Items still queued or running when the loop ended were not finished.
                foreach (ExportQueueItem item in queue.Values)
                    if (item.Status == "Queued" || item.Status == "Processing")
                        SetExportStatus(item, "Aborted");
                if (pstExportdt.Columns.Count > 6)
                {
                    UpdateGridDataSource(pstExportdt, ImportFinishedGrid);
                    AddGridRow(new DataGridViewLinkColumn { DataPropertyName = pstExportdt.Columns[1].ColumnName, HeaderText = "LogLink", Width = 260 }, ImportFinishedGrid);
                }
                UpdateWizardPage(finishedTab);
                updateFinsihedGridImport(ImportFinishedGrid);
                MailboxStats = new Custom_Objects.Statistics();
                disableStopButton(true, BackButton);
                disableStopButton(false, NextButton);
            }
        }

        /// <summary>One queue item: log, MAPI and EWS connections, then its mailbox, archive or public folder PST.</summary>
        private void ExportOneItem(ExportQueueItem item, string unUserName, string pnPassword, bool Office365, string QueryString, bool TrackErrors, string logDir)
        {
            DateTime started = DateTime.Now;
            errorCount = 0;
            TotalItemCount = 0;
            pstProccessedSized = 0;
            PstIsSplit = false;
            MailboxStats = new Custom_Objects.Statistics();
            cachedIDs = new Dictionary<string, Dictionary<string, string>>();
            string name = Regex.Replace(item.ExportMailbox, @"[\\/:*?""<>|]", "_");
            string logFile = logDir + "\\" + name + "-" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") + ".log";
            string query = string.IsNullOrEmpty(item.QueryString) ? (QueryString ?? "") : item.QueryString;
            string pstPath = "";
            ExchangeService service = null;
            try
            {
                SetExportStatus(item, "Processing");
                Logwriter = File.AppendText(logFile);
                LogLink[item.QueueNumber] = logFile;
                Utils.DebugLog("Start Export : " + item.ExportMailbox, true);
                Utils.DebugLog("Username being used for Export : " + unUserName, false);
                Utils.DebugLog("Migrator Version : " + Text, false);
                updatePSTLable("Source : " + item.ExportMailbox, cpSourceName);
                pstTotalSize = (int)((item.ExpMailbox ? item.MailboxSize : item.ArchiveSize) * 1024);
                ProgressMax(pstTotalSize, TotalProgressBar);
                bool publicFolder = !item.ExpMailbox && !item.ExpArchive;
                // An on-premises source account comes without its domain; EWS gets user@domain, as the MAPI profile does.
                string ewsUser = (ExportOnPremise.Checked || OnPremExportPublicFolder.Checked) && !unUserName.Contains("@") ? unUserName + "@" + SourceDomain.Text : unUserName;
                NetworkCredential cred = new NetworkCredential(ewsUser, pnPassword);
                // One MAPI session per PST, so the duplicate check only looks at that PST and its split parts.
                Func<RDOSession> logon = () => ExportOnPremise.Checked && !Office365
                    ? RDOUtils.OnPremProfileCreate(RDOUtils.LoadRedemptionDlls(), mbUseROH.Checked, unUserName, pnPassword, SourceDomain.Text, ExchangeServerValue.Text, item.ExportMailbox)
                    : RDOUtils.CreateProfile(RDOUtils.LoadRedemptionDlls(), cred, publicFolder ? ewsUser : item.ExportMailbox);
                Utils.DebugLog("Connecting to Exchange Web Services for " + item.ExportMailbox, false);
                service = publicFolder ? EWSUtils.GetExchangeService(ewsUser, pnPassword, ewsUser, Office365, false)
                    : EWSFactor.GetExchangeService(ewsUser, pnPassword, item, Office365, exUseImpersonation.Checked);
                if (publicFolder)
                {
                    RDOSession session = logon();
                    pstPath = OpenExportPST(session, item, name + ".pst");
                    ExportPublicFolders(item, session, service, query, TrackErrors, pstPath);
                }
                if (item.ExpMailbox)
                {
                    RDOSession session = logon();
                    pstPath = OpenExportPST(session, item, name + ".pst");
                    ExportMailboxFolders(item, new FolderId(WellKnownFolderName.MsgFolderRoot, item.ExportMailbox), session, service, cred, query, TrackErrors, pstPath);
                }
                if (item.ExpArchive)
                {
                    RDOSession session = logon();
                    pstPath = OpenExportPST(session, item, name + "-Archive.pst");
                    ExportMailboxFolders(item, new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, item.ExportMailbox), session, service, cred, query, TrackErrors, pstPath);
                }
                SetExportStatus(item, ApplicationStop ? "Cancelled" : errorCount == 0 ? "Successful" : errorCount + " Export errors");
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Problems exporting " + item.ExportMailbox + " " + ex.Message, true);
                SetExportStatus(item, "Failed");
            }
            finally
            {
                Utils.DebugLog("Export of " + item.ExportMailbox + " : " + item.Status + " : " + TotalItemCount + " Items in " + Math.Round((DateTime.Now - started).TotalMinutes, 0) + " Minutes", true);
                if (ExportNotificationsEnabled.Checked && service != null)
                    EWSFactor.SendNotificaiton(service, ExportNotificationsText.Text, item.ExportMailbox, errorCount, item.Status, Math.Round((DateTime.Now - started).TotalMinutes, 0).ToString(), pstPath);
                if (Logwriter != null)
                {
                    Logwriter.Close();
                    Logwriter = null;
                }
            }
        }

        /// <summary>Opens the PST in the item's destination directory (a new unique file unless an existing one is to be reused) as pstFile.</summary>
        private string OpenExportPST(RDOSession session, ExportQueueItem item, string fileName)
        {
            Directory.CreateDirectory(item.DestinationDirectory);
            string pstPath = Path.Combine(item.DestinationDirectory, fileName);
            if (File.Exists(pstPath) && !UseExisting.Checked)
                pstPath = MakeUnique(pstPath);
            Utils.DebugLog("Export filename " + pstPath, false);
            updatePSTLable("PST Name : " + Path.GetFileName(pstPath), cpTargetName);
            pstFile = session.Stores.AddPSTStore(pstPath, 2, Path.GetFileNameWithoutExtension(pstPath));
            Utils.DisableFileIndexing(pstPath);
            return pstPath;
        }

        /// <summary>PST folder entry id to path, with the root as "\".</summary>
        private static Dictionary<string, string> PSTFolderPaths(RDOSession session)
        {
            Dictionary<string, string> paths = RDOUtils.FolderFromPath(pstFile.IPMRootFolder, session.Stores.DefaultStore.Name, true);
            if (!paths.ContainsKey(pstFile.IPMRootFolder.EntryID))
                paths.Add(pstFile.IPMRootFolder.EntryID, @"\");
            return paths;
        }

        /// <summary>Indexes the PST folders into pfFoldersIDs, dstPSTFoldersIndex and cachedIDs.</summary>
        private static Dictionary<string, string> IndexExportPST(RDOSession session)
        {
            Dictionary<string, string> paths = PSTFolderPaths(session);
            pfFoldersIDs = dstPSTFoldersIndex = EWSUtils.IndexPSTFolders(paths);
            cachedIDs[pstFile.IPMRootFolder.EntryID] = EWSUtils.IndexPSTFolders(paths);
            return paths;
        }

        /// <summary>Mailbox or archive: the folder tree (filtered, dumpster added) is created in the PST, then each folder's items are copied.</summary>
        private void ExportMailboxFolders(ExportQueueItem item, FolderId rootId, RDOSession session, ExchangeService service, NetworkCredential cred, string query, bool TrackErrors, string pstPath)
        {
            Folder root = Folder.Bind(service, rootId);
            FindFoldersResults folders = EWSUtils.GetFolderHierarchy(service, rootId);
            EWSUtils.FilterHidden(folders);
            if (item.FilterFolders && item.Folders.Count > 0)
                EWSUtils.GetConstrainedTree(service, item.Folders, root, EWSUtils.IndexEWSFolderById(folders), folders, true, item.FolderFilterIncludeSubfolders, true);
            if (item.ExcludeFolders.Count > 0)
            {
                Dictionary<string, string> ids = EWSUtils.IndexEWSIDtoPath(EWSUtils.IndexEWSFolders(folders));
                folders.Folders.RemoveAll(f => ids.ContainsKey(f.Id.UniqueId) && IsExcludedFolder(ids[f.Id.UniqueId], item.ExcludeFolders, item.ExcludeSubFolders));
            }
            if (item.ExportDumpster)
            {
                // The recoverable items root lies outside the mailbox tree, so its PST folder is made here.
                if (pstFile.IPMRootFolder.Folders["Recoverable Items"] == null)
                {
                    RDOFolder dumpFolder = pstFile.IPMRootFolder.Folders.Add("Recoverable Items");
                    dumpFolder.set_Fields(0x3613001E, "IPF.Note");
                    dumpFolder.Save();
                }
                EWSFactor.AddDumpsterFolders(service, item, folders);
            }
            Dictionary<string, Folder> dsFoldersIds = EWSUtils.IndexEWSFolderById(folders);
            dsFoldersIds[root.Id.UniqueId] = root;
            Dictionary<string, string> pfFolders = PSTFolderPaths(session);
            RDOUtils.SyncPSTFolders(folders, EWSUtils.IndexPSTFolders(pfFolders), dsFoldersIds, pstFile, pfFolders, session);
            pfFolders = IndexExportPST(session);
            Dictionary<string, string> ewsPaths = EWSUtils.IndexEWSIDtoPath(EWSUtils.IndexEWSFolders(folders));
            EWSProxy.ExchangeServiceBinding esb = EWSFactor.GetExchangeServiceBinding(service, cred.UserName, cred.Password);
            foreach (Folder folder in folders.Folders.ToList())
            {
                if (ApplicationStop)
                    break;
                string path;
                // After a split pfFoldersIDs indexes the newest PST, so the folder is looked up there.
                if (!ewsPaths.TryGetValue(folder.Id.UniqueId, out path) || !pfFoldersIDs.ContainsKey(path))
                {
                    Utils.DebugLog("Folder not in PST, skipped : " + folder.DisplayName, false);
                    continue;
                }
                Utils.DebugLog("Processing Folder : " + path, true);
                try
                {
                    // Start Fix: a contacts folder gets its display names fixed before its items are copied.
                    if (FixContactItems.Checked && folder is ContactsFolder)
                        EWSUtils.FixContactsDisplayName((ContactsFolder)folder);
                    RDOFolder target = session.GetFolderFromID(pfFoldersIDs[path], Type.Missing, Type.Missing);
                    if (item.IseDiscovery)
                        ProcessExportItemsDiscovery(cred, session.Stores.DefaultStore, folder, target, session, service, esb, item.ExportMailbox, item.DestinationDirectory, TrackErrors, rootId, dsFoldersIds, pfFolders, pstPath, item, path, item.eDiscoveryQuery ?? query);
                    else
                        ProcessExportItems(cred, session.Stores.DefaultStore, folder, target, session, service, esb, item.ExportMailbox, item.DestinationDirectory, TrackErrors, rootId, dsFoldersIds, pfFolders, pstPath, item, path, query);
                }
                catch (Exception ex)
                {
                    errorCount++;
                    Utils.DebugLog("##### Problems exporting folder " + path + " " + ex.Message, false);
                }
            }
        }

        /// <summary>A folder path named in the exclude list, or below one when subfolders are excluded too; "/" and "\\" alike, case ignored.</summary>
        private static bool IsExcludedFolder(string path, List<string> excludes, bool subFolders)
        {
            Func<string, string> norm = p => p.Replace('/', '\\').Trim('\\').ToLower();
            return excludes.Any(x => norm(path) == norm(x) || (subFolders && norm(path).StartsWith(norm(x) + "\\")));
        }

        /// <summary>Public folder (with its subfolders if asked): the tree is created in the PST, then each folder's items are copied.</summary>
        private void ExportPublicFolders(ExportQueueItem item, RDOSession session, ExchangeService service, string query, bool TrackErrors, string pstPath)
        {
            RDOFolder top = session.GetFolderFromID(item.Folders[0], Type.Missing, Type.Missing);
            Dictionary<string, string> srcFolders = new Dictionary<string, string> { { top.EntryID, "\\\\" + top.Name.Replace("\\", "-") } };
            if (item.FolderFilterIncludeSubfolders)
                RDOUtils.ProcessSubFolders(top, srcFolders);
            Dictionary<string, FolderSync> sync = new Dictionary<string, FolderSync>();
            foreach (KeyValuePair<string, string> kv in srcFolders)
            {
                RDOFolder f = session.GetFolderFromID(kv.Key, Type.Missing, Type.Missing);
                sync.Add(kv.Key, new FolderSync { EntryId = kv.Key, SourceKey = kv.Key, ParentSourceKey = f.Parent == null ? "" : f.Parent.EntryID,
                    FolderName = f.Name.Replace("\\", "-"), FolderPath = kv.Value, FolderClass = f.get_Fields(0x3613001E) as string ?? "IPF.Note" });
            }
            RDOUtils.SyncExchangePFToPSTFolders(sync, PSTFolderPaths(session), pstFile, session);
            IndexExportPST(session);
            foreach (KeyValuePair<string, string> kv in srcFolders)
            {
                if (ApplicationStop)
                    break;
                Utils.DebugLog("Processing Folder : " + kv.Value, true);
                try
                {
                    RDOFolder target = session.GetFolderFromID(dstPSTFoldersIndex[kv.Value.ToLower()], Type.Missing, Type.Missing);
                    ExportFolderProcessing.ProcessPublicFolderEWSEnum(target, session.GetFolderFromID(kv.Key, Type.Missing, Type.Missing), session, TrackErrors, kv.Value, query, dstPSTFoldersIndex, pstPath, query, service);
                }
                catch (Exception ex)
                {
                    errorCount++;
                    Utils.DebugLog("##### Problems exporting folder " + kv.Value + " " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Sets the item's Status and its row's Status column (column 6, present once the export has started in the wizard);
        /// the row on the window's thread, as the processing grid shows the table sorted by Status.
        /// </summary>
        private void SetExportStatus(ExportQueueItem item, string status)
        {
            item.Status = status;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<ExportQueueItem, string>(SetExportStatus), new object[] { item, status });
                return;
            }
            if (pstExportdt.Columns.Count > 6)
                foreach (DataRow dr in pstExportdt.Rows)
                    if (dr[0].ToString() == item.QueueNumber)
                        dr[6] = status;
        }

        private void UpdateGridDataSource(DataTable value, DataGridView dgView)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateDataSource(UpdateGridDataSource), new object[] { value, dgView });
                return;
            }
            dgView.DataSource = value;
        }

        /// <summary>A PST file name not yet in use, for a split.</summary>
        private string MakeUnique(string fileName)
        {
            return Utils.MakeUnique(fileName);
        }

        private void SetFolderSizeVisablity(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BooleanUpdateDelegate(SetFolderSizeVisablity), new object[] { value });
                return;
            }
            FolderSizeLable.Visible = value;
            FolderDataProcessedVal.Visible = value;
        }

        private void updateGroupBoxVisablityVal(bool value, GroupBox gpGroupBox)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new updateGroupBoxVisablity(updateGroupBoxVisablityVal), new object[] { value, gpGroupBox });
                return;
            }
            gpGroupBox.Visible = value;
        }

        private void updateFinsihedGridImport(DataGridView dgView)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateFinishedDataGrid(updateFinsihedGridImport), new object[] { dgView });
                return;
            }
            if (dgView.Columns.Count > 0)
                dgView.Columns[0].Visible = false;
            dgView.Refresh();
        }

        /// <summary>Mails the import notification address from the signed-in account; a failure is only logged.</summary>
        private void SendNotification(string Subject, string Body)
        {
            try
            {
                EWSUtils.SendNotification(EWSUtils.GetExchangeService(unUserName.Text, pnPassword.Text, unUserName.Text, Office365DestRadio.Checked, false), Subject, Body, SendNotificationsCheck.Text);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Problems sending notification " + ex.Message, false);
            }
        }
    }
}
