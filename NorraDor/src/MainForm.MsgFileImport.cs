using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.IO;
using Redemption;
using System.Runtime.InteropServices;
using System.Web;
using System.Net;
using ADODB;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Net.Security;

using System.Threading;
using Microsoft.Exchange.WebServices.Data;

using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using System.Xml.Serialization;
using NorraDor.Utilities;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the whole import of cnCurrentFolder into the destination described by ewsFolder and
        /// tfTargetFolder, and returns only after every queued upload has drained and both helper
        /// threads have been aborted. TempUploadStore, the credentials, both bindings and
        /// lastRefreshTime are passed on to ConvertAndUploadItems. esExchangeService and ewsFolder
        /// are reassigned locally when the EWS session is refreshed, so the caller's own references
        /// are not changed. A non-empty FilterString is appended verbatim after Where in the table
        /// query. Any exception that escapes the item loop stops both threads and is rethrown
        /// wrapped.
        /// </summary>
        private void ProcessItemsExpWithMapi(RDOPstStore TempUploadStore, RDOFolder tfTargetFolder, NetworkCredential ncCredentials, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, EWSFolderItemHash cnCurrentItemHash, RDOFolder cnCurrentFolder, RDOSession rdRDOSession, string ImportErrors, NorraDor.EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, Microsoft.Exchange.WebServices.Data.ExchangeService esExchangeService, bool TrackErrors, ImportQueueItem QueuetItem, bool Exchange, string FilterString, string fnFolderName)
        {
            // In debug builds a forced collection runs before PrivateMemorySize64 is read, so the
            // logged figure leaves out garbage still awaiting collection. The same probe repeats
            // every 1000 processed rows in the finally block of the loop.
            if (DebugVer)
            {
                System.GC.Collect();
                Process pProc = Process.GetCurrentProcess();
                Utils.DebugLog("%%%%% - Debug Memory : " + pProc.PrivateMemorySize64.ToString(), false);
            }


            // rlLimitEnabled latches. Once the measured rate exceeds RateLimitMaxItems it stays
            // true for the rest of this folder, and every later new item with an even processed
            // count sleeps ThrottleDelaySleepTime.
            Boolean rlLimitEnabled = false;
            // The per-folder progress counters are reset for this folder.
            // CurrentFolderItemCountProcessedVal also drives the rate check on every 10th row, the
            // throttle sleep on every 2nd row and the debug memory probe on every 1000th row.
            CurrentFolderDataProccessed = 0;
            CurrentFolderItemCountProcessedVal = 0;
            CurrentFolderItemCountCVal = 0;
            ActualItemCount = 0;
            // stWatch times the whole folder from before the helper threads start. Its elapsed
            // seconds are the denominator of the items-per-minute estimate in the rate-limit
            // check.
            Stopwatch stWatch = new Stopwatch();
            stWatch.Start();

            // uploadThreadRun is set true before the threads start, and it is cleared again just
            // before each thread is aborted. Both threads are marked as background threads, so
            // they do not keep the process alive when the foreground threads end.
            uploadThreadRun = true;
            Boolean doSleep = true;
            // Each lambda reads tfTargetFolder, ewsFolder and QueuetItem when its thread begins to
            // run. Later reassignments of ewsFolder in this method reach the upload path only
            // through the arguments of the ConvertAndUploadItems calls.
            Thread mapiUploadThread = new Thread(() => uploadThreadMAPI(tfTargetFolder, ewsFolder, QueuetItem));
            mapiUploadThread.IsBackground = true;
            mapiUploadThread.Start();
            // uploadThread receives only the EWS folder and the queue item. uploadThreadMAPI also
            // receives the MAPI target folder.
            Thread ewsUploadThread = new Thread(() => uploadThread(ewsFolder, QueuetItem));
            ewsUploadThread.IsBackground = true;
            ewsUploadThread.Start();

            // Everything from here to the end of the import is covered by one handler that aborts
            // both upload threads and rethrows. A failure therefore cannot leave them running
            // after this method exits.
            try
            {

                // miscHash maps each written MSG file path to the source fEntryID. It is the batch
                // buffer that ConvertAndUploadItems consumes, and it is cleared only after a call
                // completes without throwing.
                Hashtable miscHash = new Hashtable();
                DateTime lastRefreshTime = DateTime.Now;
                // Outside retry mode, lastRefreshTime starts exactly ten minutes in the past, so
                // the first new item already passes the ten-minute test and refreshes the EWS
                // session before anything is uploaded. In retry mode the first refresh comes ten
                // minutes after the start.
                if (!TrackErrors)
                {
                    lastRefreshTime = DateTime.Now.AddMinutes(-10);
                }
                // A fresh cnCurrentGuid opens a new, empty list in ulUploadBatch for this folder.
                // The same key is re-created inside the loop if it is missing when an item is
                // prepared.
                cnCurrentGuid = Guid.NewGuid().ToString();
                ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());
                // The recordset is produced by ExecSQL on the folder's MAPI contents table and
                // cast to an ADO Recordset. Fields are then read by column name for each row.
                ADODB.Recordset rdRecordSet = null;
                // With UseKeys the query also returns the two key columns read at the duplicate
                // check. Without UseKeys those columns are absent from the query, and they are
                // read only inside an if (UseKeys) block. Every variant returns EntryId, the
                // 0x66700102 column, ReceivedTime, Subject and Size.
                if (UseKeys)
                {
                    // An empty FilterString means no Where clause. Any other value is concatenated
                    // unchanged after "Where", so it must already be a valid restriction in the
                    // syntax ExecSQL accepts.
                    if (FilterString == "")
                    {
                        rdRecordSet = (ADODB.Recordset)((Redemption._IMAPITable)((Redemption.IRDOFolder)cnCurrentFolder).Items.MAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder");
                    }
                    else
                    {
                        rdRecordSet = (ADODB.Recordset)((Redemption._IMAPITable)((Redemption.IRDOFolder)cnCurrentFolder).Items.MAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);
                    }
                }
                else
                {
                    if (FilterString == "")
                    {
                        rdRecordSet = (ADODB.Recordset)((Redemption._IMAPITable)((Redemption.IRDOFolder)cnCurrentFolder).Items.MAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder");
                    }
                    else
                    {
                        rdRecordSet = (ADODB.Recordset)((Redemption._IMAPITable)((Redemption.IRDOFolder)cnCurrentFolder).Items.MAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);
                    }

                }

                // fName is only a placeholder here; each new item replaces it with a path built
                // from that item's entry ID.
                string fName = WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                // Iloop counts every row visited, duplicates and oversize rows included, and it is
                // the counter the licence limit tests.
                long Iloop = 0;
                // Records whether this folder published its name and item total to the progress
                // fields, so the cleanup after the loop knows to clear them. An empty folder
                // leaves those fields as they were.
                Boolean ConvertFolderHeaderSet = false;

                // stDownload measures the time spent reading and rewriting items between uploads.
                // It is logged and restarted after each batch of 50.
                Stopwatch stDownload = new Stopwatch();
                
                stDownload.Start();
                // Both counts are logged before the loop: the rows matched by the query and the
                // keys already known for the destination folder.
                Utils.DebugLog("Import Folder Item Count : " + rdRecordSet.RecordCount.ToString(),false);
                Utils.DebugLog("Existing Mailbox Folder Item Count : " + cnCurrentItemHash.PSTCustomKeys.Count.ToString(), false);
                if (rdRecordSet.RecordCount > 0)
                {
                    CurrentFolderName = fnFolderName;
                    // The folder total shown in progress comes from RecordCount. It is set only
                    // when the query returned at least one row.
                    CurrentFolderItemCountCVal = rdRecordSet.RecordCount;
                    ConvertFolderHeaderSet = true;

                }
                
                // One iteration handles one table row. The try block prepares a single item, the
                // finally always advances the cursor, and the code after it flushes a batch once
                // 50 MSG files are waiting.
                while (!rdRecordSet.EOF)
                {
                    try
                    {
                        // While PauseUpload is set, the loop polls every three seconds before
                        // touching the current row. A pause therefore holds the cursor on an item
                        // that has not yet been counted.
                        while (PauseUpload)
                        {
                            Thread.Sleep(3000);

                        }
                        Boolean oversize = false;
                        // Without a licence the loop stops once 15 rows have been visited. Iloop
                        // is tested before it is incremented, so rows 0 to 14 are handled and the
                        // 16th breaks. The finally still moves the cursor, the break skips the
                        // in-loop flush, and any leftovers go to the flush after the loop.
                        if (!IsLicenced && Iloop >= 15) { break; }
                        Iloop++;
                        // TotalItemCount and CurrentFolderItemCountProcessedVal rise for every
                        // row, including duplicates and oversize items. ActualItemCount counts
                        // only new items in normal mode.
                        TotalItemCount++;
                        CurrentFolderItemCountProcessedVal++;

                        // ulUploadBatch must hold an entry for cnCurrentGuid before an item is
                        // prepared. If the key is no longer present, it is added again with an
                        // empty list.
                        if (!ulUploadBatch.ContainsKey(cnCurrentGuid))
                        {
                            ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());
                        }


                        // fSize is used only in the log lines: the byte size divided by
                        // BUFFER_SIZE with integer division and logged with a KB suffix. It stays
                        // empty when Size is not an Int32.
                        string fSize = "";
                        if (rdRecordSet.Fields["Size"].Value != null && rdRecordSet.Fields["Size"].Value is Int32)
                        {
                            fSize = (((int)rdRecordSet.Fields["Size"].Value / BUFFER_SIZE)).ToString();

                            // Only the Office 365 destination enforces a size cap, computed as
                            // MaxMessageSizeLimit * BUFFER_SIZE * BUFFER_SIZE bytes. For example,
                            // with BUFFER_SIZE 1024 and a limit of 25 the cutoff is 26,214,400
                            // bytes; a row of 26,214,401 bytes is marked oversize, and one of
                            // exactly 26,214,400 bytes is not.
                            if (Office365DestRadio.Checked)
                            {
                                if (((int)rdRecordSet.Fields["Size"].Value) > (MaxMessageSizeLimit * BUFFER_SIZE * BUFFER_SIZE))
                                {
                                    oversize = true;
                                }
                            }
                        }
                        // Data progress grows by the same scaled size only while
                        // pstProccessedSized is below pstTotalSize and the pass is not a retry. A
                        // retry pass adds nothing to it, and once the running total reaches
                        // pstTotalSize no further sizes are added.
                        if ((pstProccessedSized < (pstTotalSize)) && rdRecordSet.Fields["Size"].Value != null && rdRecordSet.Fields["Size"].Value is Int32 && (!TrackErrors))
                        {

                           
                                CurrentFolderDataProccessed = CurrentFolderDataProccessed + ((int)rdRecordSet.Fields["Size"].Value / BUFFER_SIZE);
                                pstProccessedSized = pstProccessedSized + ((int)rdRecordSet.Fields["Size"].Value / BUFFER_SIZE);
                            
                        }


                        // Subject and ReceivedTime are read defensively: a null value, or a value
                        // of another type, leaves the string empty. Both strings feed only the log
                        // lines.
                        string fSubject = "";
                        if (rdRecordSet.Fields["Subject"].Value != null)
                        {
                            object o = rdRecordSet.Fields["Subject"].Value;
                            if (o is string)
                            {
                                fSubject = (string)o;   
                            }
                            
                        }

                        string fEntryID = "";

                        // For Exchange sources the identifier comes from the 0x66700102 column
                        // instead of EntryId, and a null column leaves fEntryID empty. fEntryID is
                        // the value later opened with GetMessageFromID, used in the MSG file name,
                        // stamped on the copy and looked up in PSTCustomKeys.
                        if (Exchange)
                        {
                            if (rdRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value != null)
                            {
                                fEntryID = (string)rdRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value;
                            }
                        }
                        else
                        {
                            if (rdRecordSet.Fields["EntryId"].Value != null)
                            {
                                fEntryID = (string)rdRecordSet.Fields["EntryID"].Value;
                            }
                        }

                        string fRecvTime = "";
                        if (rdRecordSet.Fields["ReceivedTime"].Value != null)
                        {
                            object o = rdRecordSet.Fields["ReceivedTime"].Value;
                            if (o is DateTime)
                            {
                                DateTime dt = (DateTime)o;
                                   // dt.ToString() uses the current culture's format, so the
                                   // logged time varies with the machine's locale.
                                   fRecvTime = dt.ToString();
                            } 
                        }
                        if (!TrackErrors)
                        {
                            Utils.DebugLog("Processing Message " + fRecvTime + "   " + fSubject + " Size : " + fSize + " KB", false);
                        }
                        // A row counts as already imported when its fEntryID is in
                        // cnCurrentItemHash.PSTCustomKeys. With UseKeys on, the source-key and
                        // search-key checks below give it two more chances to match.
                        Boolean sourceFound = false;
                        if (cnCurrentItemHash.PSTCustomKeys.Contains(fEntryID))
                        {
                            sourceFound = true;
                        }

                        //When using Keys check for an item with the same key
                        if (UseKeys && !sourceFound)
                        {
                            // Both key values are lowercased before the lookup, so the SourceKeys
                            // and SearchKeys sets are expected to hold lowercase strings. An empty
                            // string or a value that is not a string never matches. A match on
                            // either key marks the row as found.
                            try
                            {
                                object kSourceKey = rdRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value;
                                if (kSourceKey != null)
                                {
                                    if (kSourceKey is string)
                                    {
                                        if (kSourceKey.ToString() != "" && cnCurrentItemHash.SourceKeys.Contains(kSourceKey.ToString().ToLower()))
                                        {

                                            sourceFound = true;


                                        }
                                    }
                                }

                                object kSearchKey = rdRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value;
                                if (kSearchKey != null)
                                {
                                    if (kSearchKey is string)
                                    {
                                        if (kSearchKey.ToString() != "" && cnCurrentItemHash.SearchKeys.Contains(kSearchKey.ToString().ToLower()))
                                        {

                                            sourceFound = true;


                                        }
                                    }
                                }


                            }
                            catch (Exception ex)
                            {
                                // A failure while reading the key columns is only logged.
                                // sourceFound keeps the value it had, so the row is treated as new
                                // unless the entry-ID check already matched.
                                Utils.DebugLog("##### Duplicate Check Error " + ex.Message, false);
                            }

                        }

                        // Three outcomes follow. A new item under the size cap is copied and
                        // rewritten; a new oversize item is exported or counted; a found item is
                        // only logged.
                        if (!sourceFound)
                        {
                            if (!oversize)
                            {
                                // In retry mode the item is logged but neither counted nor
                                // throttled. In normal mode ActualItemCount counts it and rate
                                // limiting may apply.
                                if (TrackErrors)
                                {
                                    Utils.DebugLog("Retry Processing Message " + fRecvTime + "   " + fSubject + " Size : " + fSize + " KB", false);
                                }
                                else
                                {
                                    ActualItemCount++;
                                    // The rate is sampled only on every 10th processed row, and
                                    // only until the limit latches. Elapsed seconds are rounded by
                                    // Convert.ToInt64, so anything under half a second counts as
                                    // zero, and in that case the raw count is compared with
                                    // RateLimitMaxItems. Otherwise the items-per-second figure, as
                                    // a whole number, is multiplied by 60. Example: 300 items
                                    // after 20 seconds gives 15 per second, or 900 per minute,
                                    // which exceeds a limit of 600.
                                    if (!(rlLimitEnabled) && RateLimit && CurrentFolderItemCountProcessedVal % 10 == 0)
                                    {
                                        long tt = Convert.ToInt64(stWatch.Elapsed.TotalSeconds);
                                        if (tt < 1)
                                        {
                                            //less than a second
                                            if(Convert.ToInt64(ActualItemCount) > RateLimitMaxItems){
                                                rlLimitEnabled = true;
                                                Utils.DebugLog("** Rate Limit enabled " + ActualItemCount.ToString(), false);
                                            }

                                        }
                                        else
                                        {
                                            long ln = Convert.ToInt64(ActualItemCount / tt) * 60;
                                            if ( ln > RateLimitMaxItems)
                                            {
                                                rlLimitEnabled = true;
                                                Utils.DebugLog("** Rate Limit enabled " + (object)ln, false);
                                            }
                                        }
                                    }

                                    // Throttling applies when the fixed-delay option is on or the
                                    // rate limit has latched. The sleep happens only when the
                                    // folder-wide processed count is even, and that count includes
                                    // skipped rows, so which new items wait depends on every row
                                    // seen so far.
                                    if (EnableThrottleRateDelay | rlLimitEnabled)
                                    {
                                        if (CurrentFolderItemCountProcessedVal % 2 == 0)
                                        {
                                            Thread.Sleep(ThrottleDelaySleepTime);
                                        }
                                    }
                                     
                                }

                               
                                // Every ten minutes the EWS service is rebuilt from the stored
                                // credentials and the target folder is rebound by its Id. With
                                // MapiUpload set, the normal path only resets the timer.
                                // lastRefreshTime is updated before the attempt, so a failure does
                                // not trigger another attempt on every following item.
                                if (lastRefreshTime < DateTime.Now.AddMinutes(-10) )
                                {
                                    try
                                    {
                                        lastRefreshTime = DateTime.Now;
                                        if (!MapiUpload)
                                        {
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password,
                                            QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            // The proxy binding's Url is copied from the new
                                            // service, so both ways of calling EWS point at the
                                            // same endpoint after a refresh.
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        // A thread abort is rethrown so that the per-item catch
                                        // can rethrow it again. For other errors, a
                                        // ServiceResponseException goes to Utils.ProcessBackoff.
                                        // If no backoff is reported, or the error is of another
                                        // type, the thread waits 60 seconds. The rebuild is then
                                        // tried once more, this time regardless of MapiUpload. An
                                        // exception from that second attempt reaches the per-item
                                        // catch, and the item counts as failed.
                                        if (ex1 is System.Threading.ThreadAbortException)
                                        {
                                            throw ex1;
                                        }
                                        Boolean backoff = false;
                                        if (ex1 is ServiceResponseException)
                                        {
                                            backoff = Utils.ProcessBackoff(ex1);
                                        }
                                        if (!(backoff))
                                        {
                                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                            Thread.Sleep(60000);
                                        }
                                        lastRefreshTime = DateTime.Now;
                                        esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password,
                                        QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                       }
                                    // SharedCookies is attached to the binding after every refresh
                                    // attempt, including the MapiUpload case, where the service
                                    // was not rebuilt.
                                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                                }



                                RDOMail rdMessage = null;
                                // The source item is opened by entry ID and saved as a Unicode MSG
                                // file named after that entry ID. All later edits go to the copy
                                // reopened from that file, and rdMessage.Save writes to the copy
                                // rather than to the source store.
                                rdMessage = rdRDOSession.GetMessageFromID(fEntryID);
                                fName = WorkingDirectory + "\\" + fEntryID + ".msg";
                                int al = rdMessage.Size;

                                // A leftover file with the same name is deleted first. If it
                                // cannot be deleted, the item falls back to a GUID file name so
                                // that SaveAs still gets a fresh path.
                                if (File.Exists(fName))
                                {
                                    try
                                    {
                                        File.Delete(fName);
                                    }
                                    catch
                                    {
                                        fName = WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                                    }
                                }

                                string kEntryID = rdMessage.EntryID;

                                rdMessage.SaveAs(fName, rdSaveAsType.olMSGUnicode);
                                rdMessage = null;


                                // Reopening the MSG can fail right after SaveAs, so it is tried
                                // again once after one second. A second failure is logged and
                                // turned into a generic "File error" for the per-item catch, and
                                // the file stays on disk until the next cleanup sweep.
                                try
                                {
                                    rdMessage = rdRDOSession.GetMessageFromMsgFile(fName,false);
                                }
                                catch
                                {

                                    Thread.Sleep(1000);

                                    try
                                    {
                                        rdMessage = rdRDOSession.GetMessageFromMsgFile(fName, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.DebugLog("File Error " + fName + " " + ex.Message, false);
                                        throw new Exception("File error");
                                    }
                                }




                                // The copy is stamped with the source fEntryID in a named string
                                // property. This is the same value the duplicate check looks up in
                                // PSTCustomKeys.
                                rdMessage.set_Fields("http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/pstImportEntryID", fEntryID);

                                // Both forms of the read-receipt request are cleared on the copy:
                                // the ReadReceiptRequested flag, and the boolean property
                                // 0x0C06000B when it is true. Failures here are only logged, and
                                // the item carries on.
                                try
                                { bool jk = rdMessage.ReadReceiptRequested;
                                    if (rdMessage.ReadReceiptRequested)
                                    {
                                        rdMessage.ReadReceiptRequested = false;
                                    }

                                    object readRec = rdMessage.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B");
                                    if (readRec is bool)
                                    {
                                        if((bool)readRec)
                                        {
                                            rdMessage.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B", false);
                                        }
                                    }
                                    readRec = null;
                                }
                                catch (Exception rrex)
                                {
                                    Utils.DebugLog("error with read recipients" + rrex.Message, false);
                                }
                                // Address Rewrite Logic


                                if (QueuetItem.useAddressReWrite)
                                {
                                    try
                                    {

                                        // A maxAddressRewrite of zero or less means there is no
                                        // cap. Above the cap, the recipient loop breaks on its
                                        // first pass, so no recipient is rewritten, while the
                                        // sender and later steps still run. Example: with a cap of
                                        // 500, a message with 501 recipients keeps every recipient
                                        // unchanged.
                                        Boolean skipReWrite = false;
                                        if(maxAddressRewrite > 0)
                                        {
                                            if (rdMessage.Recipients.Count > maxAddressRewrite)
                                            {
                                                skipReWrite = true;
                                            }
                                        }

                                        foreach (RDORecipient rd in rdMessage.Recipients)
                                        {
                                            if (skipReWrite)
                                            {
                                                break;
                                         
                                            }
                                            // Recipients are dispatched on their address-type
                                            // property 0x3002001E. A null type skips the
                                            // recipient. Types not listed in the switch, SMTP
                                            // included, fall to default and are saved unchanged.
                                            var AddressTypeObj = rd.get_Fields(0x3002001E);
                                            if (AddressTypeObj != null)
                                            {


                                                var recAddrType = (string)AddressTypeObj;

                                                switch (recAddrType)
                                                {
                                                    // For EX recipients, a non-empty value in property
                                                    // 0x39FE001E replaces both the type and the address.
                                                    // The old address is cached, lowercased, in
                                                    // exAddressList so that later NOTES and sender
                                                    // lookups can reuse it. A one-off entry ID is built
                                                    // from the display name, or from the address when
                                                    // the name is empty, and written to both entry-ID
                                                    // properties.
                                                    case "EX":
                                                        var address = rd.get_Fields(0x39FE001E);
                                                        if (address != null)
                                                        {
                                                            if((string)address != "")
                                                            {
                                                                string searchStr = ".";
                                                                if (rd.Name != "" && rd.Name != null)
                                                                {
                                                                    searchStr = rd.Name;
                                                                }
                                                                else
                                                                {
                                                                    searchStr = rd.Address;
                                                                }

                                                                // The cache is filled only on the first sighting of
                                                                // an old address; a later EX recipient with the same
                                                                // address keeps the earlier mapping.
                                                                if (QueuetItem.useAddressReWrite && !exAddressList.ContainsKey(((string)rd.get_Fields(0x3003001E)).ToLower()))
                                                                {
                                                                    exAddressList.Add(((string)rd.get_Fields(0x3003001E)).ToLower(), (string)address);
                                                                }

                                                                // The message is saved after the type and address
                                                                // change and before the one-off entry ID is written.
                                                                // The entry-ID step has its own empty catch, so a
                                                                // failure there keeps the new SMTP type and address.
                                                                rd.set_Fields(0x3002001E, "SMTP");
                                                                rd.set_Fields(0x3003001E, address);
                                                                rdMessage.Save();

                                                                try
                                                                {
                                                                    string eid1 = rdRDOSession.CreateOneOffEntryID(searchStr, "SMTP", (string)address, false, false);
                                                                    rd.set_Fields("0x0FFF0102", eid1);
                                                                    rd.set_Fields("0x5FF70102", eid1);

                                                                }
                                                                catch
                                                                {

                                                                }
                                                            }

                                                        }
                                                        else
                                                        {
                                                            // With no 0x39FE001E value, the recipient keeps its
                                                            // EX type and address, and only a one-off entry ID
                                                            // is attempted. Because regAddress is overwritten
                                                            // with searchStr whenever rd.Address is non-empty,
                                                            // the address argument is then the display name. Any
                                                            // error in this branch is ignored.
                                                            try
                                                            {
                                                               
                                                                string searchStr = ".";
                                                                if (rd.Name != "" && rd.Name != null)
                                                                {
                                                                    searchStr = rd.Name;
                                                                }
                                                                else
                                                                {
                                                                    searchStr = rd.Address;
                                                                }
                                                                string regAddress = rd.Address;
                                                                if (regAddress != "" && regAddress != null)
                                                                {
                                                                    regAddress = searchStr;
                                                                }

                                                                rdMessage.Save();
                                                                try
                                                                {
                                                                    string eid = rdRDOSession.CreateOneOffEntryID(searchStr, "SMTP", regAddress, false, false);
                                                                    rd.set_Fields("0x0FFF0102", eid);
                                                                    rd.set_Fields("0x5FF70102", eid);

                                                                }
                                                                catch
                                                                {
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }

                                                        }
                                                        break;
                                                    // NGW recipients keep their address. Only the type
                                                    // becomes SMTP, and a one-off entry ID is built from
                                                    // the name, or from the address when the name is
                                                    // empty.
                                                    case "NGW":
                                                        if((string)AddressTypeObj != "NGW"){
                                                            break;
                                                        }
                                                            string ngAddress = ".";
                                                            if (rd.Name != "" && rd.Name != null)
                                                            {
                                                                ngAddress = rd.Name;


                                                            }
                                                            else
                                                            {
                                                                ngAddress = rd.Address;
                                                            }

                                                            rd.set_Fields(0x3002001E, "SMTP");
                                                                rdMessage.Save();
                                                                try
                                                                {

                                                                    string eid1 = rdRDOSession.CreateOneOffEntryID(ngAddress , "SMTP", rd.Address, false, false);
                                                                    rd.set_Fields("0x0FFF0102", eid1);
                                                                    rd.set_Fields("0x5FF70102", eid1);

                                                                }
                                                                catch
                                                                {
                                                                    //error creating eid
                                                                }

                                                        
                                                        break;

                                            
                                                    // NOTES recipients resolve their SMTP address in a
                                                    // fixed order: exAddressList by the current address,
                                                    // then exAddressList by the lowercased display name,
                                                    // then EWSUtils.resolveName on the part of the name
                                                    // before the first slash. A non-empty result is
                                                    // cached under the full lowercased name. Example:
                                                    // the name "Name/OU/O" is resolved as "Name" and
                                                    // cached under "name/ou/o".
                                                    case "NOTES":
                                                        if ((string)AddressTypeObj != "NOTES") { break; }


                                                            if (QueuetItem.useAddressReWrite && rd.get_Fields(0x3003001E) != null)
                                                            {
                                                                if (exAddressList.ContainsKey(((string)rd.get_Fields(0x3003001E)).ToLower()))
                                                                {
                                                                    rd.set_Fields(0x3003001E, exAddressList[((string)rd.get_Fields(0x3003001E)).ToLower()]);
                                                                }
                                                                else
                                                                {
                                                                    if (exAddressList.ContainsKey(rd.Name.ToLower()))
                                                                    {
                                                                        rd.set_Fields(0x3003001E, exAddressList[rd.Name.ToLower()]);
                                                                    }
                                                                    else
                                                                    {
                                                                        string nAdd = "";
                                                                        if (rd.Name.Contains("/"))
                                                                        {
                                                                            // resolveName goes through the service of the
                                                                            // current ewsFolder, which is the one rebound at the
                                                                            // last session refresh.
                                                                            nAdd = EWSUtils.resolveName(ewsFolder.Service, rd.Name.Substring(0, rd.Name.IndexOf("/")));
                                                                        }
                                                                        else
                                                                        {
                                                                            nAdd = EWSUtils.resolveName(ewsFolder.Service, rd.Name);
                                                                        }

                                                                        if (nAdd != null && nAdd != "")
                                                                        {
                                                                            exAddressList.Add(rd.Name.ToLower(), nAdd);
                                                                            rd.set_Fields(0x3003001E, nAdd);
                                                                        }
                                                                    }
                                                                }

                                                            }

                                                            // After resolution the type is set to SMTP even when
                                                            // no address was found. The name is then cut at the
                                                            // first slash, and the one-off entry ID is built
                                                            // from the shortened name and whatever address the
                                                            // recipient now holds.
                                                            rd.set_Fields(0x3002001E, "SMTP");
                                                            rdMessage.Save();

                                                            if (rd.Name.Contains("/"))
                                                            {
                                                                rd.Name = rd.Name.Substring(0, rd.Name.IndexOf("/"));

                                                            }
                                                                               try {
                                                                                string eid2 = rdRDOSession.CreateOneOffEntryID(rd.Name, "SMTP", rd.Address, false, false);
                                                                                rd.set_Fields("0x0FFF0102", eid2);
                                                                                rd.set_Fields("0x5FF70102", eid2);
                                                            }
                                                                                catch
                                                                {

                                                                }

                                                        break;

                                                    // An UNKNOWN address type stops this item. The
                                                    // exception carries the marker text that the outer
                                                    // rewrite catch rethrows, and the per-item catch
                                                    // then logs it and, in retry mode, saves the item to
                                                    // ImportErrors. The folder loop continues with the
                                                    // next row.
                                                    case "UNKNOWN":


                                                        Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                                        throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                                    default:
                                                        break;
                                                }

                                                // Each recipient with a non-null type is saved after
                                                // its case, whether or not anything changed.
                                                rdMessage.Save();
                                            }
                                        }

                                        // senderFixed records whether the sender received a
                                        // rebuilt SMTP entry. While it stays false, the
                                        // sent-on-behalf paths below also rebuild SenderEntryID
                                        // from the sender's current name, type and address.
                                        Boolean senderFixed = false;
                                        var SenderAddrType = rdMessage.SenderEmailType;
                                        // A sender whose type is already SMTP, or who has no type,
                                        // is left alone. fromAddress is the display name used for
                                        // the one-off entry ID; "." marks that there was no name,
                                        // and a found address replaces it later.
                                        if (SenderAddrType != "SMTP" && SenderAddrType != null)
                                        {
                                            string fromAddress = ".";
                                            if (rdMessage.SenderName != null && rdMessage.SenderName != "")
                                            {
                                                fromAddress = rdMessage.SenderName;
                                            }

                                            //Original Sender Resolution
                                            if (SenderAddrType == "EX" || SenderAddrType == "NGW")
                                            {

                                                // EX and NGW senders are looked up in exAddressList
                                                // by lowercased address, then read from property
                                                // 0x5D01001F, then resolved through resolveName on
                                                // the sender name. Each new result is cached under
                                                // the lowercased sender address, and a null from
                                                // resolveName becomes an empty string just below.
                                                string ofnAddress = "";
                                                if (exAddressList.ContainsKey(rdMessage.SenderEmailAddress.ToLower()))
                                                {

                                                    ofnAddress = exAddressList[rdMessage.SenderEmailAddress.ToLower()];
                                                }
                                                else
                                                {
                                                    if (rdMessage.get_Fields(0x5D01001F) != null && ((string)rdMessage.get_Fields(0x5D01001F)) != "")
                                                    {
                                                        ofnAddress = (string)rdMessage.get_Fields(0x5D01001F);
                                                        exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), ofnAddress);
                                                    }


                                                    if (ofnAddress == "")
                                                    {
                                                        ofnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName);


                                                        if (ofnAddress != null)
                                                        {
                                                            exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), ofnAddress);
                                                        }
                                                    }


                                                }


                                                if (ofnAddress == null)
                                                {
                                                    ofnAddress = "";
                                                }
                                                // When nothing resolved and the sent-on-behalf type
                                                // is NGW, the sender's existing address is reused as
                                                // its SMTP address. This test reads
                                                // SentOnBehalfOfEmailType, not SenderEmailType.
                                                if (rdMessage.SentOnBehalfOfEmailType == "NGW" && ofnAddress == "" && rdMessage.SenderEmailAddress != null)
                                                {

                                                    ofnAddress = rdMessage.SenderEmailAddress;
                                                }
                                                // A resolved address switches the sender to SMTP,
                                                // fills fromAddress when there was no name, and
                                                // replaces SenderEntryID with a one-off. senderFixed
                                                // is set even if creating that entry ID fails.
                                                if (ofnAddress != "")
                                                {
                                                    rdMessage.SenderEmailType = "SMTP";
                                                    rdMessage.SenderEmailAddress = ofnAddress;
                                                    if (fromAddress == ".")
                                                    {
                                                        fromAddress = ofnAddress;
                                                    }
                                                    if (ofnAddress != null)
                                                    {
                                                        try
                                                        {
                                                            rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(fromAddress, "SMTP", ofnAddress, false, false);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        senderFixed = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // NOTES senders follow the recipient rules: a cache
                                                // lookup by lowercased address, otherwise
                                                // resolveName on the name before the first slash.
                                                // The name is then trimmed at the slash and the type
                                                // set to SMTP unconditionally. The address changes
                                                // only when one was resolved; otherwise the one-off
                                                // uses the existing address. In both cases
                                                // senderFixed becomes true.
                                                if (SenderAddrType == "NOTES")
                                                {

                                                    string ofnAddress = "";
                                                    if (exAddressList.ContainsKey(rdMessage.SenderEmailAddress.ToLower()))
                                                    {

                                                        ofnAddress = exAddressList[rdMessage.SenderEmailAddress.ToLower()];
                                                    }
                                                    else
                                                    {
                                                        if (rdMessage.SenderName.Contains("/"))
                                                        {

                                                            ofnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName.Substring(0, rdMessage.SenderName.IndexOf("/")));
                                                        }
                                                        else
                                                        {
                                                            ofnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName);
                                                        }
                                                        if (ofnAddress != null)
                                                        {
                                                            exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), ofnAddress);
                                                        }

                                                    }

                                                    if (rdMessage.SenderName.Contains("/"))
                                                    {
                                                        rdMessage.SenderName = rdMessage.SenderName.Substring(0, rdMessage.SenderName.IndexOf("/"));
                                                      
                                                    }
                                                    if (ofnAddress == null)
                                                    {
                                                        ofnAddress = "";
                                                    }
                                                    rdMessage.SenderEmailType = "SMTP";
                                                    if(ofnAddress != "")
                                                    {
                                                        rdMessage.SenderEmailAddress = ofnAddress;
                                                    }
                                                    if (fromAddress == "." && rdMessage.SenderEmailAddress != null)
                                                    {
                                                        fromAddress = rdMessage.SenderEmailAddress;
                                                    }
                                                    if (ofnAddress != null && ofnAddress != "")
                                                    {
                                                        try
                                                        {
                                                            rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(fromAddress, "SMTP", ofnAddress, false, false);
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        senderFixed = true;
                                                    }
                                                    else
                                                    {

                                                        try
                                                        {

                                                            rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(fromAddress, "SMTP", rdMessage.SenderEmailAddress, false, false);

                                                        }
                                                        catch
                                                        {
                                                        }

                                                        senderFixed = true;


                                                    }


                                                }

                                                // The UNKNOWN check sits in the branch for types
                                                // other than EX and NGW, after the NOTES handling,
                                                // and aborts the item in the same way as the
                                                // recipient case.
                                                if (SenderAddrType == "UNKNOWN")
                                                {

                                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                                }
                                            }
                                            // Any other sender type, or an EX or NGW sender that
                                            // could not be resolved, still gets a one-off entry ID
                                            // rebuilt from its current type and address. The
                                            // address serves as the name when no name existed.
                                            if (!senderFixed)
                                            {
                                                {
                                                    if (fromAddress == ".")
                                                    {
                                                        fromAddress = rdMessage.SenderEmailAddress;
                                                    }
                                                    try
                                                    {
                                                        rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(fromAddress, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress, false, false);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }

                                            }

                                        }
                                        // The sent-on-behalf block follows the sender block, using
                                        // property 0x5D02001F as the stored fallback address and
                                        // SentOnBehalfOfEntryID as the target.
                                        Boolean bhSenderFixed = false;
                                        var bhSenderAddrType = rdMessage.SentOnBehalfOfEmailType;

                                        if (bhSenderAddrType != "SMTP" && bhSenderAddrType != null)
                                        {
                                            string bhfromAddress = ".";
                                            if (rdMessage.SentOnBehalfOfName != null && rdMessage.SentOnBehalfOfName != "")
                                            {
                                                bhfromAddress = rdMessage.SentOnBehalfOfName;
                                            }

                                            //Behalf of Resolution
                                            if (bhSenderAddrType == "EX" || bhSenderAddrType == "NGW")
                                            {

                                                string nbhnAddress = "";
                                                if (exAddressList.ContainsKey(rdMessage.SentOnBehalfOfEmailAddress.ToLower()))
                                                {

                                                    nbhnAddress = exAddressList[rdMessage.SentOnBehalfOfEmailAddress.ToLower()];
                                                }
                                                else
                                                {
                                                    if (rdMessage.get_Fields(0x5D02001F) != null && ((string)rdMessage.get_Fields(0x5D02001F)) != "")
                                                    {
                                                        nbhnAddress = (string)rdMessage.get_Fields(0x5D02001F);
                                                        exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), nbhnAddress);
                                                    }

                                                    if (nbhnAddress == "")
                                                    {
                                                        nbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName);


                                                        if (nbhnAddress != null)
                                                        {
                                                            exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), nbhnAddress);
                                                        }
                                                    }
                                                }

                                                if (nbhnAddress == null)
                                                {
                                                    nbhnAddress = "";
                                                }
                                                // An unresolved NGW on-behalf address is reused as
                                                // it is. A one-off is written, and nbhnAddress then
                                                // holds that address, so the next block also runs:
                                                // it sets the type to SMTP and writes the one-off a
                                                // second time.
                                                if (rdMessage.SentOnBehalfOfEmailType == "NGW" && nbhnAddress == "" && rdMessage.SentOnBehalfOfEmailAddress != null)
                                                {
                                                    if (bhfromAddress == ".")
                                                    {
                                                        bhfromAddress = rdMessage.SentOnBehalfOfEmailAddress;
                                                    }
                                                    nbhnAddress = rdMessage.SentOnBehalfOfEmailAddress;
                                                    {
                                                        try
                                                        {
                                                        rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(bhfromAddress, "SMTP", nbhnAddress, false, false);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    bhSenderFixed = true;
                                                }
                                                if (nbhnAddress != "")
                                                {
                                                    if (bhfromAddress == ".")
                                                    {
                                                        bhfromAddress = nbhnAddress;
                                                    }
                                                    rdMessage.SentOnBehalfOfEmailType = "SMTP";
                                                    rdMessage.SentOnBehalfOfEmailAddress = nbhnAddress;
                                                    try
                                                    {
                                                        rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(bhfromAddress, "SMTP", nbhnAddress, false, false);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    bhSenderFixed = true;
                                                }
                                            }
                                            else
                                            {
                                                // NOTES on-behalf senders resolve the same way as
                                                // NOTES senders. When a one-off is created and the
                                                // sender was not rebuilt above, SenderEntryID is
                                                // rebuilt too, inside the same try, so a failure on
                                                // the first call skips the second.
                                                if (bhSenderAddrType == "NOTES")
                                                {

                                                    string nbhnAddress = "";
                                                    if (exAddressList.ContainsKey(rdMessage.SentOnBehalfOfEmailAddress.ToLower()))
                                                    {

                                                        nbhnAddress = exAddressList[rdMessage.SentOnBehalfOfEmailAddress.ToLower()];
                                                    }
                                                    else
                                                    {
                                                        if (rdMessage.SentOnBehalfOfName.Contains("/"))
                                                        {

                                                            nbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName.Substring(0, rdMessage.SentOnBehalfOfName.IndexOf("/")));
                                                        }
                                                        else
                                                        {
                                                            nbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName);
                                                        }
                                                        if (nbhnAddress != null)
                                                        {
                                                            exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), nbhnAddress);
                                                        }
                                                    }
                                                    if (rdMessage.SentOnBehalfOfName.Contains("/"))
                                                    {
                                                        rdMessage.SentOnBehalfOfName = rdMessage.SentOnBehalfOfName.Substring(0, rdMessage.SentOnBehalfOfName.IndexOf("/"));
                                                    } 
                                                    if (nbhnAddress == null)
                                                    {
                                                        nbhnAddress = "";
                                                    }
                                                    rdMessage.SentOnBehalfOfEmailType = "SMTP";
                                                    
                                                    if(nbhnAddress != ""){
                                                        rdMessage.SentOnBehalfOfEmailAddress = nbhnAddress;
                                                    }
                                                    // Unlike the NOTES sender path, nothing is written
                                                    // here when resolution fails. bhSenderFixed stays
                                                    // false, and the fallback below rebuilds the entry
                                                    // from the current values, which by then carry type
                                                    // SMTP.
                                                    if (nbhnAddress != null && nbhnAddress != "")
                                                    {
                                                        if (bhfromAddress == "." && rdMessage.SentOnBehalfOfEmailAddress != null)
                                                        {
                                                            bhfromAddress = rdMessage.SentOnBehalfOfEmailAddress;
                                                        }
                                                        try
                                                        {
                                                            rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(bhfromAddress, "SMTP", nbhnAddress, false, false);
                                                            if (!senderFixed)
                                                            {
                                                                rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(rdMessage.SenderName, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress, false, false);
                                                            }
                                                        }
                                                        catch
                                                        {
                                                        }

                                                        bhSenderFixed = true;
                                                    }
                                                    

                                                }

                                                if (bhSenderAddrType == "UNKNOWN")
                                                {

                                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                                }
                                            }
                                            // The fallback uses whatever type and address the
                                            // on-behalf fields hold at this point. It also
                                            // refreshes SenderEntryID when the sender was not
                                            // rebuilt earlier.
                                            if (!bhSenderFixed)
                                            {
                                                {
                                                    if (bhfromAddress == ".")
                                                    {
                                                        bhfromAddress = rdMessage.SentOnBehalfOfEmailAddress;
                                                    }
                                                    try
                                                    {
                                                        rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(bhfromAddress, rdMessage.SentOnBehalfOfEmailType, rdMessage.SentOnBehalfOfEmailAddress, false, false);
                                                        if (!senderFixed)
                                                        {
                                                            rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(rdMessage.SenderName, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress, false, false);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }

                                            }

                                        }



                                        // Received-by data is read through raw properties.
                                        // 0x0075001F is compared against address-type strings,
                                        // 0x0076001F holds the address used as the exAddressList
                                        // key, and the one-off entry ID is written to 0x003F0102.
                                        // A null type skips the block.
                                        Boolean rebSenderFixed = false;
                                        var rebSenderAddrType = rdMessage.get_Fields(0x0075001F);
                                        if (rebSenderAddrType != null)
                                        {
                                            if ((string)rebSenderAddrType != "SMTP")
                                            {
                                                string rebfromAddress = ".";
                                                if (rdMessage.ReceivedByName != "" && rdMessage.ReceivedByName != null)
                                                {
                                                    rebfromAddress = rdMessage.ReceivedByName;
                                                }

                                                //Received By Resolution
                                                if ((string)rebSenderAddrType == "EX" || (string)rebSenderAddrType == "NGW")
                                                {

                                                    // The cache key here is the lowercased 0x0076001F
                                                    // value. If that property is null, the cast followed
                                                    // by ToLower throws, and the outer rewrite catch
                                                    // absorbs the error, ending the rewrites for this
                                                    // item.
                                                    string rebnAddress = "";
                                                    if (exAddressList.ContainsKey(((string)rdMessage.get_Fields(0x0076001F)).ToLower()))
                                                    {

                                                        rebnAddress = exAddressList[((string)rdMessage.get_Fields(0x0076001F)).ToLower()];
                                                    }
                                                    else
                                                    {
                                                        // rebnAddress is always empty at this check, so
                                                        // resolveName runs on ReceivedByName whenever the
                                                        // cache misses. Unlike the sender path, there is no
                                                        // stored-property fallback.
                                                        if (rebnAddress == "")
                                                        {
                                                            rebnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName);


                                                            if (rebnAddress != null)
                                                            {
                                                                exAddressList.Add(((string)rdMessage.get_Fields(0x0076001F)).ToLower(), rebnAddress);
                                                            }
                                                        }
                                                    }

                                                    if (rebnAddress == null)
                                                    {
                                                        rebnAddress = "";
                                                    }
                                                    // An unresolved NGW received-by address gets type
                                                    // SMTP and a one-off built from its existing
                                                    // address. rebSenderFixed stays false, so the
                                                    // fallback below writes the entry ID again from the
                                                    // same address and the new SMTP type.
                                                    if ((string)rebSenderAddrType == "NGW" && rebnAddress == "")
                                                    {
                                                        if (rebfromAddress == ".")
                                                        {
                                                            rebfromAddress = (string)rdMessage.get_Fields(0x0076001F);
                                                        }
                                                        rdMessage.set_Fields(0x0075001F, "SMTP");
                                            
                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(rebfromAddress, "SMTP",(string)rdMessage.get_Fields(0x0076001F), false, false));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    if (rebnAddress != "")
                                                    {
                                                        if (rebfromAddress == ".")
                                                        {
                                                            rebfromAddress = rebnAddress;
                                                        }
                                                        rdMessage.set_Fields(0x0075001F,"SMTP");
                                                        rdMessage.set_Fields(0x0076001F, rebnAddress);
                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(rebfromAddress, "SMTP", rebnAddress, false, false));
                                                        }
                                                        catch {
                                                        }
                                                        rebSenderFixed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // For NOTES, the display name falls back first to
                                                    // the resolved address and then to the existing one.
                                                    // The one-off always uses rebnAddress as its
                                                    // address, which is empty when nothing was resolved.
                                                    if ((string)rebSenderAddrType == "NOTES")
                                                    {

                                                        string rebnAddress = "";
                                                        if (exAddressList.ContainsKey(((string)rdMessage.get_Fields(0x0076001F)).ToLower()))
                                                        {

                                                            rebnAddress = exAddressList[((string)rdMessage.get_Fields(0x0076001F)).ToLower()];
                                                        }
                                                        else
                                                        {
                                                            if (rdMessage.ReceivedByName != null && rdMessage.ReceivedByName.Contains("/"))
                                                            {

                                                                rebnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName.Substring(0, rdMessage.ReceivedByName.IndexOf("/")));
                                                            }
                                                            else
                                                            {
                                                                rebnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName);
                                                            }
                                                            if (rebnAddress != null)
                                                            {
                                                                exAddressList.Add(((string)rdMessage.get_Fields(0x0076001F)).ToLower(), rebnAddress);
                                                            }
                                                        }
                                                        if (rebnAddress == null)
                                                        {
                                                            rebnAddress = "";
                                                        }
                                                        if (rebfromAddress == ".")
                                                        {
                                                            if (rebnAddress != "")
                                                            {
                                                                rebfromAddress = rebnAddress;
                                                            }
                                                            else
                                                            {
                                                                if (rdMessage.get_Fields(0x0076001F) != null)
                                                                {
                                                                    rebfromAddress = (string)rdMessage.get_Fields(0x0076001F);
                                                                }
                                                            }
                                                        }
                                                        rdMessage.set_Fields(0x0075001F, "SMTP");
                                                        if (rebnAddress != "")
                                                        {
                                                            rdMessage.set_Fields(0x0076001F, rebnAddress);
                                                        }

                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(rebfromAddress, "SMTP", rebnAddress, false, false));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        rebSenderFixed = true;


                                                    }

                                                    if ((string)rebSenderAddrType == "UNKNOWN")
                                                    {

                                                        Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                                        throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                                    }
                                                }
                                                // The fallback runs only when the existing address
                                                // is non-empty, and it keeps the original address
                                                // type in the new one-off entry ID.
                                                if (!rebSenderFixed)
                                                {
                                                    if (rdMessage.get_Fields(0x0076001F) != null)
                                                    {
                                                        if ((string)rdMessage.get_Fields(0x0076001F) != "")
                                                        {
                                                            if (rebfromAddress == ".")
                                                            {
                                                                rebfromAddress = (string)rdMessage.get_Fields(0x0076001F);
                                                            }
                                                            try
                                                            {
                                                                rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(rebfromAddress, (string)rebSenderAddrType, (string)rdMessage.get_Fields(0x0076001F), false, false));
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }



                                        // Received-on-behalf uses 0x0077001F as the type,
                                        // 0x0078001F as the address and cache key, and 0x00430102
                                        // for the entry ID, following the received-by rules. After
                                        // a cache miss, EX and NGW go straight to resolveName on
                                        // ReceivedOnBehalfOfName.
                                        Boolean rbhSenderFixed = false;
                                        var rbhSenderAddrType = rdMessage.get_Fields(0x0077001F);
                                        if (rbhSenderAddrType != null)
                                        {
                                            if ((string)rbhSenderAddrType != "SMTP")
                                            {
                                                string rbhfromAddress = ".";
                                                if (rdMessage.ReceivedOnBehalfOfName != null && rdMessage.ReceivedOnBehalfOfName != "")
                                                {
                                                    rbhfromAddress = rdMessage.ReceivedOnBehalfOfName;
                                                }

                                                //Received on Behalf of Resolution
                                                if ((string)rbhSenderAddrType == "EX" || (string)rbhSenderAddrType == "NGW")
                                                {

                                                    string rbhnAddress = "";
                                                    if (exAddressList.ContainsKey(((string)rdMessage.get_Fields(0x0078001F)).ToLower()))
                                                    {

                                                        rbhnAddress = exAddressList[((string)rdMessage.get_Fields(0x0078001F)).ToLower()];
                                                    }
                                                    else
                                                    {
                                                        rbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName);


                                                        if (rbhnAddress != null)
                                                        {
                                                            exAddressList.Add(((string)rdMessage.get_Fields(0x0078001F)).ToLower(), rbhnAddress);
                                                        }
                                                    }

                                                    if (rbhnAddress == null)
                                                    {
                                                        rbhnAddress = "";
                                                    }
                                                    if ((string)rbhSenderAddrType == "NGW" && rbhnAddress == "")
                                                    {
                                                        if (rbhfromAddress == ".")
                                                        {
                                                            rbhfromAddress = (string)rdMessage.get_Fields(0x0078001F);
                                                        }
                                                        rdMessage.set_Fields(0x0077001F, "SMTP");

                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(rbhfromAddress, "SMTP", (string)rdMessage.get_Fields(0x0078001F), false, false));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    if (rbhnAddress != "")
                                                    {
                                                        if (rbhfromAddress == ".")
                                                        {
                                                            rbhfromAddress = rbhnAddress;
                                                        }
                                                        rdMessage.set_Fields(0x0077001F, "SMTP");
                                                        rdMessage.set_Fields(0x0078001F, rbhnAddress);
                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(rbhfromAddress, "SMTP", rbhnAddress, false, false));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        rbhSenderFixed = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if ((string)rbhSenderAddrType == "NOTES")
                                                    {

                                                        string rbhnAddress = "";
                                                        if (exAddressList.ContainsKey(((string)rdMessage.get_Fields(0x0078001F)).ToLower()))
                                                        {

                                                            rbhnAddress = exAddressList[((string)rdMessage.get_Fields(0x0078001F)).ToLower()];
                                                        }
                                                        else
                                                        {
                                                            if (rdMessage.ReceivedOnBehalfOfName != null && rdMessage.ReceivedOnBehalfOfName.Contains("/"))
                                                            {

                                                                rbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName.Substring(0, rdMessage.ReceivedOnBehalfOfName.IndexOf("/")));
                                                            }
                                                            else
                                                            {
                                                                rbhnAddress = EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName);
                                                            }
                                                            if (rbhnAddress != null)
                                                            {
                                                                exAddressList.Add(((string)rdMessage.get_Fields(0x0078001F)).ToLower(), rbhnAddress);
                                                            }
                                                        }
                                                        if (rbhnAddress == null)
                                                        {
                                                            rbhnAddress = "";
                                                        }
                                                        // For NOTES, the display-name fallback here is the
                                                        // resolved address only. When nothing resolved, both
                                                        // name and address passed to CreateOneOffEntryID are
                                                        // empty strings, inside the try.
                                                        if (rbhfromAddress == ".")
                                                        {
                                                            rbhfromAddress = rbhnAddress;
                                                        }
                                                        rdMessage.set_Fields(0x0077001F, "SMTP");
                                                        if (rbhnAddress != "")
                                                        {
                                                            rdMessage.set_Fields(0x0078001F, rbhnAddress);
                                                        }

                                                        try
                                                        {
                                                            rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(rbhfromAddress, "SMTP", rbhnAddress, false, false));
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        rbhSenderFixed = true;
                                                    }

                                                    if ((string)rbhSenderAddrType == "UNKNOWN")
                                                    {

                                                        Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                                        throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                                    }
                                                }
                                                if (!rbhSenderFixed)
                                                {
                                                    if (rdMessage.get_Fields(0x0078001F) != null)
                                                    {
                                                        if ((string)rdMessage.get_Fields(0x0078001F) != "")
                                                        {
                                                            if (rbhfromAddress == ".")
                                                            {
                                                                rbhfromAddress = (string)rdMessage.get_Fields(0x0078001F);
                                                            }
                                                            try
                                                            {
                                                                rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(rbhfromAddress, (string)rbhSenderAddrType, (string)rdMessage.get_Fields(0x0078001F), false, false));
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }







                                        // Contacts and distribution lists need extra handling. The
                                        // MessageClass tests are exact string comparisons, so a
                                        // class with a suffix after "IPM.Contact" or
                                        // "IPM.DistList" is not handled here.
                                        if (QueuetItem.useAddressReWrite)
                                        {
                                            if (rdMessage.MessageClass == "IPM.Contact")
                                            {
                                                // Each of the three contact addresses is handled the
                                                // same way. A non-SMTP EX, NGW or NOTES address
                                                // found, lowercased, in exMappings is replaced by
                                                // its SMTPAddress, with a one-off entry ID.
                                                // Otherwise NGW and NOTES types are relabelled SMTP
                                                // and keep their old address, and EX addresses stay
                                                // as they are.
                                                RDOContactItem ci = (RDOContactItem)rdMessage;


                                                if (ci.Email1AddressType != null && ci.Email1AddressType != "SMTP")
                                                {
                                                    if (ci.Email1AddressType == "EX" || ci.Email1AddressType == "NGW" || ci.Email1AddressType == "NOTES")
                                                    {

                                                        // exMappings is a separate table from exAddressList.
                                                        // Its values carry an SMTPAddress, and only that
                                                        // table is consulted for contacts.
                                                        if (exMappings.ContainsKey(ci.Email1Address.ToLower()))
                                                        {
                                                            ci.Email1AddressType = "SMTP";
                                                            ci.Email1Address = exMappings[ci.Email1Address.ToLower()].SMTPAddress;
                                                            try
                                                            {
                                                                ci.Email1EntryID = rdRDOSession.CreateOneOffEntryID(exMappings[ci.Email1Address.ToLower()].SMTPAddress, "SMTP", exMappings[ci.Email1Address.ToLower()].SMTPAddress, false, false);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {
                                                         
                                                            if (ci.Email1AddressType == "NGW")
                                                            {
                                                                ci.Email1AddressType = "SMTP";
                                                            }
                                                            if (ci.Email1AddressType == "NOTES")
                                                            {
                                                                ci.Email1AddressType = "SMTP";
                                                            }

                                                        }
                                                    }
                                                }
                                                if (ci.Email2AddressType != null && ci.Email2AddressType != "SMTP")
                                                {
                                                    if (ci.Email2AddressType == "EX" || ci.Email2AddressType == "NGW" || ci.Email2AddressType == "NOTES")
                                                    {


                                                        if (exMappings.ContainsKey(ci.Email2Address.ToLower()))
                                                        {
                                                            ci.Email2AddressType = "SMTP";
                                                            ci.Email2Address = exMappings[ci.Email2Address.ToLower()].SMTPAddress;

                                                            try
                                                            {
                                                                ci.Email2EntryID = rdRDOSession.CreateOneOffEntryID(exMappings[ci.Email2Address.ToLower()].SMTPAddress, "SMTP", exMappings[ci.Email2Address.ToLower()].SMTPAddress, false, false);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {

                                                            if (ci.Email2AddressType == "NGW")
                                                            {
                                                                ci.Email2AddressType = "SMTP";
                                                            } 
                                                            if (ci.Email2AddressType == "NOTES")
                                                            {
                                                                ci.Email2AddressType = "SMTP";
                                                            }
                                                        }
                                                    }
                                                }

                                                if (ci.Email3AddressType != null && ci.Email3AddressType != "SMTP")
                                                {
                                                    if (ci.Email3AddressType == "EX" || ci.Email3AddressType == "NGW" || ci.Email3AddressType == "NOTES")
                                                    {


                                                        if (exMappings.ContainsKey(ci.Email3Address.ToLower()))
                                                        {
                                                            ci.Email3AddressType = "SMTP";
                                                            ci.Email3Address = exMappings[ci.Email3Address.ToLower()].SMTPAddress;
                                                            try
                                                            {
                                                                ci.Email3EntryID = rdRDOSession.CreateOneOffEntryID(exMappings[ci.Email3Address.ToLower()].SMTPAddress, "SMTP", exMappings[ci.Email3Address.ToLower()].SMTPAddress, false, false);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        else
                                                        {

                                                            if (ci.Email3AddressType == "NGW")
                                                            {
                                                                ci.Email3AddressType = "SMTP";
                                                            }
                                                            if (ci.Email3AddressType == "NOTES")
                                                            {
                                                                ci.Email3AddressType = "SMTP";
                                                            }
                                                        }
                                                    }
                                                }
                                            }


                                            if (rdMessage.MessageClass == "IPM.DistList")
                                            {
                                                // Distribution lists: one-off members are first
                                                // remembered by address, with duplicate addresses
                                                // keeping the first name. After UpdateMembers, the
                                                // current member addresses are gathered, and every
                                                // remembered one-off whose address is no longer
                                                // among them is added back as an SMTP member before
                                                // the list is saved.
                                                Dictionary<string, string> oneOffs = new Dictionary<string, string>();
                                                RDODistListItem dl = (RDODistListItem)rdMessage;
                                                foreach (IRDOAddressEntry m in dl.OneOffMembers)
                                                {
                                                    if (!oneOffs.ContainsKey(m.Address))
                                                    {
                                                        oneOffs.Add(m.Address, m.Name);
                                                    }


                                                }

                                                // UpdateMembers is called with (true, false, false).
                                                // The member list is read only after this call, and
                                                // the snapshot taken before it lets any one-off
                                                // missing afterwards be restored.
                                                dl.UpdateMembers(true, false, false);

                                                Dictionary<string, string> members = new Dictionary<string, string>();





                                                if (dl.Members != null)
                                                {
                                                    foreach (IRDOAddressEntry m in dl.Members)
                                                    {
                                                        // Both dictionaries use the default string
                                                        // comparison, so addresses differing only in case
                                                        // count as different members.
                                                        if (!members.ContainsKey(m.Address))
                                                        {
                                                            members.Add(m.Address, m.Name);
                                                        }
                                                    }
                                                }
                                                foreach (string m in oneOffs.Keys)
                                                {
                                                    if (!members.ContainsKey(m))
                                                    {
                                                        dl.AddMemberEx(oneOffs[m], m, "SMTP");
                                                    }


                                                }

                                                dl.Save();


                                            }
                                        }

                                    }
                                    catch (Exception inex)
                                    {
                                        // Rethrowing with only the message keeps the marker text
                                        // for the per-item log, but the original stack trace is
                                        // not carried along.
                                        if (inex.Message.Contains("##### The current PST is unsupported"))
                                        {

                                            throw new Exception(inex.Message);


                                        }

                                    }
                                }


                              


                                // The finished copy is saved once more, and its path is queued in
                                // miscHash with the source entry ID. Hashtable.Add throws on a
                                // path already present, and the per-item catch reports that as an
                                // item error.
                                rdMessage.Save();
                                miscHash.Add((object)fName, fEntryID);
                                rdMessage = null;
                                
                            }
                            else
                            {
                                // Oversize items are never uploaded. In retry mode they are
                                // exported as MSG files to PSTOverSizeDirectory, or to
                                // OverSizeDirectory when that is empty, unless DontExportOverSize
                                // is checked. In normal mode they are only counted in
                                // overSizeCount.
                                if (TrackErrors)
                                {
                                    try
                                    {
                                        if (!(DontExportOverSize.Checked))
                                        {
                                            RDOMail rdMessage = rdRDOSession.GetMessageFromID(fEntryID);
                                            if (PSTOverSizeDirectory == "")
                                            {
                                                fName = OverSizeDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                                            }
                                            else
                                            {
                                                fName = PSTOverSizeDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                                            }
                                            Utils.DebugLog("Saving Message to OverSize Directory - " + fName, false);
                                            rdMessage.SaveAs(fName, rdSaveAsType.olMSGUnicode);
                                            // The COM object is released and a collection forced
                                            // right after SaveAs, so the Redemption object for
                                            // this row is let go before the next row is read.
                                            Marshal.FinalReleaseComObject(rdMessage);
                                            System.GC.Collect();
                                        }


                                    }
                                    catch
                                    {
                                        Utils.DebugLog("***** Error processing OverSize Message *****", false);
                                        // A failed export is counted in errorCount but is not
                                        // written to ImportErrors.
                                        errorCount++;
                                    }
                                }
                                else
                                {
                                    Utils.DebugLog("##### OverSize Message Detected Skipping #####", false);
                                    overSizeCount++;
                                }                                
                            }
                        }
                        else
                        {
                            if (!TrackErrors)
                            {
                                // Found rows are logged only outside retry mode; a retry pass
                                // skips them silently.
                                Utils.DebugLog("Skipping Message Exists ", false);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Every item failure lands here. Thread aborts are rethrown so that the
                        // outer handler can stop the helper threads. Everything else is logged; in
                        // retry mode it is also counted, and the source item is saved under a GUID
                        // name in ImportErrors, with the directory created on first use. Failures
                        // while saving that copy are ignored.
                        Utils.DebugLog("##### - Error proccessing message : " + ex.Message, false);
                        if (ex is System.Threading.ThreadAbortException)
                        {
                            throw ex;
                        }

                        if (TrackErrors)
                        {
                            errorCount++;
                            if (!Directory.Exists(ImportErrors))
                            {
                                Directory.CreateDirectory(ImportErrors);
                            }

                            try
                            {
                                // This copy is read from the EntryID column even for Exchange
                                // sources, where fEntryID came from the 0x66700102 column.
                                if (rdRecordSet.Fields["EntryID"] != null)
                                {
                                    string sentryid = (string)rdRecordSet.Fields["EntryID"].Value;
                                    string siFile = ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";
                                    RDOMail rdm = rdRDOSession.GetMessageFromID(sentryid);
                                    rdm.SaveAs(siFile, rdSaveAsType.olMSGUnicode);
                                    Utils.DebugLog("##### - Message with error " + rdm.Subject + " : filename " + siFile, false);


                                    Marshal.FinalReleaseComObject(rdm);
                                    System.GC.Collect();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        // MoveNext sits in the finally so that every exit from the item advances
                        // the cursor: success, skip, error, the licence break or a rethrown abort.
                        // Without it, a failing row would be processed again on every pass.
                        rdRecordSet.MoveNext();
                        if (DebugVer)
                        {
                            if (CurrentFolderItemCountProcessedVal % 1000 == 0)
                            {
                                System.GC.Collect();
                                Process pProc = Process.GetCurrentProcess();
                                Utils.DebugLog("%%%%% - Debug Memory : " + pProc.PrivateMemorySize64.ToString(), false);
                            }
                        }
                    }
                    // The batch check runs after every row, skipped ones included, but never after
                    // the licence break. ilargeda is 50 in both debug and normal builds.
                    try
                    {

                        //Upload 50 items every insert
                        int ilargeda = 50;

                        if (DebugVer)
                        {
                            ilargeda = 50;
                        }

                        // When 50 paths are waiting, they are converted and uploaded, the buffer
                        // is cleared, and every file in WorkingDirectory is deleted. A file that
                        // cannot be deleted is left for the next sweep.
                        if (miscHash.Count >= ilargeda)
                        {
                            stDownload.Stop();
                            Utils.DebugLog("----- Download Processing Time : " + stDownload.Elapsed.TotalSeconds, true);
                            stDownload.Reset();
                            stDownload.Start();
                            Stopwatch stWatch2 = new Stopwatch();
                            stWatch2.Start();



                            // lastRefreshTime is passed by value, so any session refresh done
                            // inside ConvertAndUploadItems does not move the ten-minute timer kept
                            // in this method.
                            ConvertAndUploadItems(rdRDOSession, TempUploadStore, tfTargetFolder, "Inline ", miscHash, QueuetItem, ewsFolder, esExchangeServiceBinding, esExchangeService, TrackErrors, ncCredentials, lastRefreshTime);
                            miscHash.Clear();
                            try
                            {
                                foreach (string fileKey in Directory.GetFiles(WorkingDirectory))
                                {
                                    try
                                    {
                                        File.Delete(fileKey);
                                    }
                                    catch
                                    {
                                     
                                    }
                                }
                            }
                            catch (Exception exd)
                            {
                                Utils.DebugLog("##### - Error in cleanup  " + exd.Message, false);
                            }
                            stWatch2.Stop();
                            Utils.DebugLog("----- 50 Item Processing Time : " + stWatch2.Elapsed.TotalSeconds, true);
                            System.GC.Collect();
                            doSleep = true;
                            // After each batch the loop waits, in two-second steps, until
                            // uploadThreadQueue holds at most waitVal items: 20 normally, or 10
                            // when Office365Version is 15 or higher or in debug builds. doSleep
                            // limits the log line to once per wait. Example: with 23 items queued
                            // and waitVal 20, the loop sleeps until the count drops to 20.
                            int waitVal = 20;
                            if (Office365Version >= 15)
                            {
                                waitVal = 10;
                            }
                            if (DebugVer)
                            {
                                waitVal = 10;
                            }

                            while (uploadThreadQueue.Count > waitVal)
                            {
                                if (doSleep)
                                {
                                    Utils.DebugLog("Wait on uploadthread queue over 10 : current Value : " + uploadThreadQueue.Count + " EWSTime : " +ewsTime.ToString() + " EWSDelTime " +DelEWSTime + " : EWSImpTime : " + ImpEWSTime, false);
                                    doSleep = false;
                                }
                                Thread.Sleep(2000);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A batch error is only logged, and the buffer is not cleared on that
                        // path. Its paths therefore stay in miscHash, and the next row triggers
                        // another attempt that includes them.
                        Utils.DebugLog("##### -Error in Conversion Process " + ex.Message, false);
                    }
                }

                //Upload the stragglers after every item has been processed

                if (miscHash.Count > 0)
                {
                    // The fewer than 50 leftover paths are uploaded after the last row. Unlike the
                    // in-loop flush, an error here goes to the outer handler.
                    stDownload.Stop();
                    Utils.DebugLog("----- Download Processing Time : " + stDownload.Elapsed.TotalSeconds, true);
                    ConvertAndUploadItems(rdRDOSession, TempUploadStore, tfTargetFolder, "Inline ", miscHash, QueuetItem, ewsFolder, esExchangeServiceBinding, esExchangeService, TrackErrors, ncCredentials, lastRefreshTime);


                }
                miscHash.Clear();

                // The method returns only after uploadThreadQueue is empty and both
                // CallbackDelegates and MapiUploadQueue are empty, polling every two seconds and
                // every second respectively. There is no timeout on either wait.
                while (uploadThreadQueue.Count > 0)
                {
                    Thread.Sleep(2000);
                }
                doSleep = true;

                while (CallbackDelegates.Count > 0 || MapiUploadQueue.Count > 0)
                {
                    if (doSleep)
                    {
                        Utils.DebugLog("Wait for uploads to finish for folders ", false);
                        doSleep = false;

                    }
                    Thread.Sleep(1000);
                }
                try
                {
                    // Only after the queues drain is uploadThreadRun cleared and each thread
                    // aborted, each abort in its own try so that a failure on one does not skip
                    // the other. The folder stopwatch is stopped in the same step.
                    uploadThreadRun = false;
                    ewsUploadThread.Abort();
                    if (stWatch.IsRunning)
                    {
                        stWatch.Stop();
                        stWatch = null;
                    }


                }
                catch
                {
                }

                try
                {
                    mapiUploadThread.Abort();
                }
                catch
                {

                }


                // The final sweep removes every file in WorkingDirectory, including any left
                // behind after a failed reopen or a failed batch.
                foreach (string fileKey in Directory.GetFiles(WorkingDirectory))
                {
                    try
                    {
                        File.Delete(fileKey);
                    }
                    catch
                    {
                        
                    }

                }

                // The progress fields are cleared only if this folder set them, so an empty folder
                // leaves them as they were.
                if (ConvertFolderHeaderSet)
                {
                    CurrentFolderName = "";
                    CurrentFolderItemCountCVal = 0;
                    CurrentFolderItemCountProcessedVal = 0;
                }
                // For Office 365 version 15 or later with a contacts target,
                // EWSUtils.FixContactsDisplayName runs on the last bound folder, after all uploads
                // have finished.
                if (Office365Version >= 15 && (ewsFolder is Microsoft.Exchange.WebServices.Data.ContactsFolder))
                {
                    EWSUtils.FixContactsDisplayName((ContactsFolder)ewsFolder);
                   

                }
            }

            catch (Exception ex)
            {
                // On any escaping error, both threads are stopped before the exception is
                // rethrown. The null checks always pass, because both threads are created before
                // the try.
                if (ewsUploadThread != null)
                {
                    try
                    {
                        uploadThreadRun = false;
                        ewsUploadThread.Abort();
                    }
                    catch
                    {

                    }
                }
                if (mapiUploadThread != null)
                {
                    try
                    {
                        uploadThreadRun = false;
                        mapiUploadThread.Abort();
                    }
                    catch
                    {
                    }
                }
                // The rethrow wraps the error in a new exception with the same message and keeps
                // the original as InnerException.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
