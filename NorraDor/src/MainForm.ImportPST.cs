// Import driver: one "PST", on-premises "Mailbox" or "PublicFolder" queue item of MainImportRoutineOnPrem2010 is opened, its folder tree made in the target and each folder imported through the MAPI upload slots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Redemption;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.FolderProcessing;
using NorraDor.RedemptionCode;
using NorraDor.Utilities;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// Imports the item's PST (or on-premises mailbox, or chosen public folder) into the bound root (fold): below a
        /// folder named after the PST (or store) when usePSTRootName, without Deleted Items when DontImportDeletedItems,
        /// limited by the include and exclude folder lists. Items already imported (stamped pstImportEntryID) are skipped,
        /// so a second run only adds what is new.
        /// </summary>
        private void ImportPSTFile(ImportQueueItem importitem, ExchangeService service, EWSProxy.ExchangeServiceBinding esb, Folder fold, string unUserName, string pnPassword, bool Office365, string FilterString)
        {
            RDOSession session = RDOUtils.LoadRedemptionDlls();
            // Other sources are on-premises, opened through the Source page's MAPI profile as that page opens it.
            if (importitem.ImportType != "PST")
                session = RDOUtils.OnPremProfileCreate(session, mbUseROH.Checked, SourceUserName.Text, SourcePassword.Text, SourceDomain.Text, ExchangeServerValue.Text, importitem.PSTFileName);
            RDOStore pst = importitem.ImportType == "PST" ? session.Stores.AddPSTStore(importitem.PSTFileName, 2, Path.GetFileNameWithoutExtension(importitem.PSTFileName))
                : importitem.ImportType == "PublicFolder" ? session.Stores.FindExchangePublicFoldersStore() : session.Stores.DefaultStore;
            RDOFolder pstRoot = pst.IPMRootFolder;
            Utils.DebugLog("PST File : " + importitem.PSTFileName, false);
            Dictionary<string, string> pfFolders;
            if (importitem.ImportType == "PublicFolder")
            {
                // The chosen public folder (PublicFolder holds its entry id) is created below the root, its subfolders below it.
                RDOFolder chosen = pst.GetFolderFromID(importitem.PublicFolder);
                pfFolders = new Dictionary<string, string> { { chosen.EntryID, "\\\\" + chosen.Name.Replace("\\", "-") } };
                RDOUtils.PublicProcessSubFolders(chosen, pfFolders);
                pstRoot = chosen.Parent;
            }
            else
                pfFolders = RDOUtils.FolderFromPath(pstRoot, pst.Name, true);
            if (importitem.FilterFolders && importitem.Folders.Count > 0)
                pfFolders = RDOUtils.GetConstrainedRDOTree(importitem.Folders, pstRoot, pfFolders, true, importitem.FolderFilterIncludeSubfolders, true);
            RDOFolder deletedItems = pstRoot.Folders["Deleted Items"];
            foreach (string id in pfFolders.Keys.ToList())
                if ((importitem.DontImportDeletedItems && deletedItems != null && id == deletedItems.EntryID) || IsExcludedFolder(pfFolders[id], importitem.ExcludeFolders, importitem.ExcludeSubFolders))
                    pfFolders.Remove(id);
            Folder root = fold;
            if (importitem.usePSTRootName)
            {
                // The PST's folders go below a folder named after it, and their paths are indexed from the mailbox root.
                root = EWSUtils.FindPSTImportFolderRoot(pstRoot.EntryID, service, fold, pst.Name) ?? EWSUtils.CreateSyncRoot(pstRoot.EntryID, pst.Name, service, fold, "IPF.Note");
                pfFolders = pfFolders.ToDictionary(kv => kv.Key, kv => "\\\\" + pst.Name + kv.Value.Substring(1));
            }
            // Public folder paths are indexed from the public folder root, so the PST's folders go below the chosen folder's path (the root's path is "\").
            if (importitem.PublicFolderDestination)
                pfFolders = pfFolders.ToDictionary(kv => kv.Key, kv => "\\" + importitem.PublicFolders["DestinationPath"].TrimEnd('\\') + kv.Value.Substring(1));
            EWSUtils.SyncFolderHierarchyRoot(service, pstRoot, session, pfFolders, EWSUtils.GetFolderHierarchy(service, fold.Id), root);
            Dictionary<string, Folder> ewsFolders = EWSUtils.IndexEWSFolders(EWSUtils.GetFolderHierarchy(service, fold.Id));
            ExtendedPropertyDefinition PR_Entry_Id = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            ExtendedPropertyDefinition PR_SOURCE_KEY = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            NetworkCredential cred = new NetworkCredential(unUserName, pnPassword);
            List<MAPIUploadSlot> slots = new List<MAPIUploadSlot>();
            for (int s = 1; s <= Math.Max(StreamMax, 1); s++)
            {
                MAPIUploadSlot slot = new MAPIUploadSlot(s);
                slot.Start(unUserName, pnPassword, UseDirectDiscover, importitem, null);
                slots.Add(slot);
            }
            // A slot takes batches once its session and staging PST are open.
            foreach (MAPIUploadSlot slot in slots)
                while (slot.UploadThread.IsAlive && slot.TempUploadStore == null)
                    Thread.Sleep(200);
            try
            {
                foreach (KeyValuePair<string, string> kv in pfFolders)
                {
                    if (ApplicationStop)
                        break;
                    Utils.DebugLog("Processing Folder : " + kv.Value, true);
                    try
                    {
                        Folder ewsFolder = ewsFolders[kv.Value.ToLower()];
                        string targetId = ImportFolderProcessing.GetMapiFolderId(PR_Entry_Id, PR_SOURCE_KEY, ewsFolder, ewsFolders, pfFolders, kv.Key);
                        ImportFolderProcessing.ProcessItemsMapiUploadOnly(cred, null, targetId, ewsFolder, EWSUtils.GetCurrentItemHash(service, ewsFolder, UseKeys),
                            session.GetFolderFromID(kv.Key), session, ImportErrors, esb, service, false, importitem, importitem.ImportType != "PST", FilterString, kv.Value, Office365, DontExportOverSize.Checked, slots);
                    }
                    catch (Exception ex)
                    {
                        errorCount++;
                        Utils.DebugLog("##### Problems importing folder " + kv.Value + " " + ex.Message, false);
                    }
                }
            }
            finally
            {
                ImportFolderProcessing.ShutDownSlots(slots);
            }
        }
    }
}
