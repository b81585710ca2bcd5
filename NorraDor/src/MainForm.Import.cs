// Import driver: starts the PST import queue, resets the import pages, converts exported .msg batches for upload and completes EWS batch uploads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Redemption;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// Start Import on FromPSTTab and ImportSelect: keeps a copy of the queue in ImportHistory (read back by
        /// LoadImportHistory), switches to the processing page and runs MainImportRoutineOnPrem2010 on ProcessThread.
        /// </summary>
        private void FromPSTStart()
        {
            if (pstImportList.Count == 0 || pstImportdt.Rows.Count == 0)
            {
                MessageBox.Show("There is nothing to import please add PST files to the Import Queue");
                return;
            }
            ApplicationStop = false;
            LogTextBox.ResetText();
            string historyDir = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ImportHistory";
            try
            {
                Directory.CreateDirectory(historyDir);
                using (FileStream writer = new FileStream(historyDir + "\\" + pstImportList.Count + " PST files on " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".imp", FileMode.Create))
                    new DataContractSerializer(typeof(Dictionary<string, ImportQueueItem>)).WriteObject(writer, pstImportList);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Problems with History file serialization can be ignored : " + ex.Message, false);
            }
            LogPath = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\Logs\DebugLog" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") + ".log";
            ImportErrorsRoot = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ImportErrors";
            ImportErrors = ImportErrorsRoot;
            UseDirectDiscover = UseDirectDiscoverImport.Checked;
            BackButton.Enabled = false;
            RunThreadOkay = true;
            NextButton.Text = "Stop Import";
            PSTQueueGroupBox.Text = "Import Queue";
            ImportStreamBox.Visible = true;
            ImportQueueBox.Visible = true;
            pstImportGrid2.DataSource = pstImportdt;
            wizardPages1.SelectedTab = ProcessingPage;
            // The form values are read here, on the UI thread, before the worker starts.
            string userName = unUserName.Text, password = pnPassword.Text, filter = FilterString;
            bool office365 = Office365DestRadio.Checked;
            ProcessThread = new Thread(() => MainImportRoutineOnPrem2010(userName, password, office365, filter));
            ProcessThread.IsBackground = true;
            ProcessThread.Start();
        }

        /// <summary>Empties the import queue, its grids and the per-run counters before a new import is set up.</summary>
        private void ResetImportGUI()
        {
            pstImportList.Clear();
            pstImportdt.Clear();
            QueueNumber = 0;
            selectedMailbox = "";
            pstFullName.Text = "";
            pstImportDetailsPanel.Visible = false;
            isDataGrid.DataSource = pstImportdt;
            pstImportGrid3.DataSource = pstImportdt;
            pstImportQueue2.DataSource = pstImportdt;
            // MainImportRoutineOnPrem2010 adds the same idProps keys on every run.
            idProps.Clear();
            errorCount = 0;
            overSizeCount = 0;
            // The import reads this label back with int.Parse for the oversize count.
            ImpQueueNumb.Text = "0";
        }

        /// <summary>
        /// Hands the .msg files in prProcessItems (file name to source entry id) to the upload threads before the
        /// caller clears the working directory. With MapiUpload the messages are staged in a new folder of
        /// TempUploadStore that uploadThreadMAPI copies into the target folder; otherwise each message is serialised
        /// into ulUploadBatch and every closed batch is queued on uploadThreadQueue for uploadThread.
        /// </summary>
        private void ConvertAndUploadItems(RDOSession rdRDOSession, RDOPstStore TempUploadStore, RDOFolder tfTargetFolder, string ThreadDesc, Hashtable prProcessItems, ImportQueueItem QueuetItem, Folder ewsFolder, EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, ExchangeService esExchangeService, bool TrackErrors, NetworkCredential ncCredentials, DateTime LastDiscover)
        {
            Utils.DebugLog(ThreadDesc + "Converting batch of " + prProcessItems.Count + " Items", false);
            RDOFolder stageFolder = MapiUpload ? TempUploadStore.IPMRootFolder.Folders.Add(Guid.NewGuid().ToString()) : null;
            // Closes the open batch: it is queued for uploadThread and a new guid with an empty list is opened.
            Action queueBatch = () =>
            {
                uploadThreadQueue.Add(new UploadItemThread { Guid = cnCurrentGuid, Credentials = ncCredentials, ewsFolder = ewsFolder, TrackError = TrackErrors, QueuetItem = QueuetItem, BatchSize = BatchSize });
                cnCurrentGuid = Guid.NewGuid().ToString();
                ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());
                BatchSize = 0;
            };
            if (!ulUploadBatch.ContainsKey(cnCurrentGuid))
                ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());
            foreach (DictionaryEntry deItem in prProcessItems)
            {
                string msgFile = (string)deItem.Key;
                try
                {
                    RDOMail cnMapiMessage = rdRDOSession.GetMessageFromMsgFile(msgFile);
                    if (MapiUpload)
                    {
                        cnMapiMessage.CopyTo(stageFolder);
                    }
                    else
                    {
                        // Same upload stream as ProcessItems: fixed prefix, message properties, recipients, then
                        // attachments, flushing pending hex text as "02000000" + little-endian length blocks.
                        MemoryStream cnMemoryStream = new MemoryStream();
                        byte[] start = Utils.StringToByteArray("010000000800000000000000010000000300000018000000010000000703020000000000c000000000000046002400800400000006000000010ee1803800");
                        cnMemoryStream.Write(start, 0, start.Length);
                        string strData = RedemptionCode.RDOUtils.ProcessMessage(cnMapiMessage, cnMemoryStream, "", SinglePropErrors.Checked);
                        strData = FlushUploadData(cnMemoryStream, strData, "030016400d00120e");
                        if (cnMapiMessage.Recipients.Count > 0)
                            strData = RedemptionCode.RDOUtils.ProcessRecipients(cnMapiMessage, cnMemoryStream, strData, SinglePropErrors.Checked);
                        strData = FlushUploadData(cnMemoryStream, strData, "030016400d00130e");
                        RedemptionCode.RDOUtils.ProcessAttachments(cnMapiMessage, cnMemoryStream, strData, WorkingDirectory, SinglePropErrors.Checked, msgFile, QueuetItem);
                        cnMemoryStream.Position = 0;
                        byte[] cnData = Utils.ReadFully(cnMemoryStream);
                        cnMemoryStream.Close();

                        EWSProxy.UploadItemType uploadEWSItem = new EWSProxy.UploadItemType();
                        uploadEWSItem.CreateAction = EWSProxy.CreateActionType.CreateNew;
                        uploadEWSItem.Data = cnData;
                        uploadEWSItem.ParentFolderId = new EWSProxy.FolderIdType { Id = ewsFolder.Id.UniqueId };
                        ulUploadBatch[cnCurrentGuid].Add(new UploadItem { UploadItemType = uploadEWSItem, Subject = cnMapiMessage.Subject, PSTEntryid = (string)deItem.Value });
                        BatchSize = BatchSize + cnData.Length;
                        // Same limits as ProcessItems: more than BatchCount items or over 4 MiB closes the batch.
                        if (ulUploadBatch[cnCurrentGuid].Count > BatchCount || BatchSize > 4194304)
                            queueBatch();
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugLog("##### - Error proccessing message : " + ex.Message, false);
                    if (TrackErrors)
                    {
                        errorCount++;
                        try
                        {
                            Directory.CreateDirectory(ImportErrors);
                            File.Copy(msgFile, ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg");
                        }
                        catch { }
                    }
                }
            }
            if (MapiUpload)
                MapiUploadQueue.Add(stageFolder);
            else if (ulUploadBatch[cnCurrentGuid].Count > 0)
                queueBatch();
            GC.Collect();
        }

        /// <summary>Appends marker to the pending hex text, or first writes the text to the stream as one block when it would pass 63360 characters.</summary>
        private static string FlushUploadData(MemoryStream cnMemoryStream, string strData, string marker)
        {
            if (strData.Length + 8 <= 63360)
                return strData + marker;
            string LenStr = (strData.Length / 2).ToString("X8");
            LenStr = LenStr.Substring(6, 2) + LenStr.Substring(4, 2) + LenStr.Substring(2, 2) + LenStr.Substring(0, 2);
            byte[] block = Utils.StringToByteArray("02000000" + LenStr + strData);
            cnMemoryStream.Write(block, 0, block.Length);
            return marker;
        }

        /// <summary>
        /// Completion of an UploadBatchData BeginInvoke. The async state is the batch guid: its delegate is ended
        /// and removed from CallbackDelegates, which frees the batch slot. UploadBatchData itself has already
        /// released the batch list, progress bar and commit entry and counted any errors.
        /// </summary>
        private void UploadDataBatchCompleted(IAsyncResult ar)
        {
            string guid = (string)ar.AsyncState;
            try
            {
                object uploadDelegate;
                if (CallbackDelegates.TryGetValue(guid, out uploadDelegate))
                    ((UploadBatchDataDelegate)uploadDelegate).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("##### - Upload batch " + guid + " ended with error : " + ex.Message, false);
            }
            finally
            {
                CallbackDelegates.Remove(guid);
            }
        }
    }
}
