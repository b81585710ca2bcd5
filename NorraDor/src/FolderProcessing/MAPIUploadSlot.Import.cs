using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using NorraDor.Utilities;

namespace NorraDor.FolderProcessing
{
    public partial class MAPIUploadSlot
    {
        /// <summary>
        /// Thread body started by Start: logs the slot's own session on to the target mailbox, opens ImportStore and a
        /// temporary staging PST, then uploads the batches queued on ImportQueue until RunOkay is cleared.
        /// </summary>
        private void RunImport(string unUserName, string pnPassword, bool DirectDiscover, ImportQueueItem QueuetItem, Dictionary<string, string> ssStoreSettings)
        {
            try
            {
                // Direct discover builds a profile from autodiscover (CreateProfile); otherwise a plain hosted logon.
                RDOSession = RDOUtils.LoadRedemptionDlls();
                if (DirectDiscover)
                    RDOSession = RDOUtils.CreateProfile(RDOSession, new NetworkCredential(unUserName, pnPassword), QueuetItem.PrimarySMTPAddress);
                else
                    RDOSession.LogonHostedExchangeMailbox(QueuetItem.PrimarySMTPAddress, unUserName, pnPassword);
                LoggedOn = true;
                ImportStore = QueuetItem.PublicFolderDestination ? RDOSession.Stores.FindExchangePublicFoldersStore() : RDOSession.Stores.DefaultStore;
                if (QueuetItem.useArchive && !QueuetItem.PublicFolderDestination)
                {
                    // The archive is the profile's other Exchange store: neither the mailbox nor the public folders.
                    RDOStore publicFolders = RDOSession.Stores.FindExchangePublicFoldersStore();
                    ImportStore = RDOSession.Stores.Cast<RDOStore>().First(st => st.EntryID != ImportStore.EntryID && (publicFolders == null || st.EntryID != publicFolders.EntryID));
                }
                TempPstFile = Path.Combine(Path.GetTempPath(), "Slot" + SlotNumber + "-" + Guid.NewGuid().ToString() + ".pst");
                TempUploadStore = RDOSession.Stores.AddPSTStore(TempPstFile, 2, "Upload Slot " + SlotNumber);
                Utils.DebugLog("Slot " + SlotNumber + " logged on to " + QueuetItem.PrimarySMTPAddress, false);
                while (RunOkay)
                {
                    if (ImportQueue.Count > 0)
                    {
                        try
                        {
                            UploadItems(ImportQueue[0]);
                        }
                        catch (Exception ex)
                        {
                            // A failed batch is dropped so callers waiting for an empty queue go on.
                            Utils.DebugLog("##### Slot " + SlotNumber + " upload error " + ex.Message, false);
                            ImportQueue.Clear();
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.DebugLog("##### Slot " + SlotNumber + " logon error " + ex.Message, false);
                ImportQueue.Clear();
            }
            finally
            {
                if (RDOSession != null && RDOSession.LoggedOn)
                    RDOSession.Logoff();
                LoggedOn = false;
                try
                {
                    if (TempPstFile != null)
                        File.Delete(TempPstFile);
                }
                catch { }
            }
        }
    }
}
