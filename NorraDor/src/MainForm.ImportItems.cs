/*
 * Takes each item row of one source MAPI folder, skips items already at the destination, rewrites
 * non-SMTP addresses to SMTP, turns each message into a byte stream and sends it to an EWS folder.
 * TrackErrors picks one of two modes: a first pass that gathers items into batches and uploads
 * them asynchronously, and a retry pass that uploads item by item and saves failed and oversize
 * items as .msg files. Each batch is a list in ulUploadBatch under the shared key cnCurrentGuid.
 * It is passed to UploadBatchData through BeginInvoke and recorded in CallbackDelegates, whose
 * size limits how many uploads run at once. Resolved addresses are stored in the shared
 * exAddressList, so later items with the same address need no EWS lookup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Net;
using System.Net.Mail;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Reflection;

using Redemption;
using ADODB;
using System.Threading;
using NorraDor.RedemptionCode;
using NorraDor.EWSCode;
using Microsoft.Exchange.WebServices.Data;
using NorraDor;
using NorraDor.EWSProxy;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using System.Xml;
using System.Web.Services.Protocols;
using System.Web;
using System.Xml.Serialization;
using System.Security.Authentication;
using System.Linq;

namespace NorraDor
{
    /// <summary>
    /// Main form where GUI is.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Reconnections assign new objects to ewsFolder and esExchangeService. Both are plain
        /// parameters, so the caller keeps its old references. esExchangeServiceBinding is an
        /// object shared with the caller, and the changes made here to its Url and CookieContainer
        /// stay in place after the call. cnCurrentItemHash holds the keys of items already at the
        /// destination. TempUploadStore may be null, and this only turns off the temp-folder round
        /// trip. A non-empty FilterString is pasted unchanged after Where in the table query, so it
        /// must be valid ExecSQL text.
        /// </summary>
        void ProcessItems(NetworkCredential ncCredentials,RDOPstStore TempUploadStore, Folder ewsFolder, EWSFolderItemHash cnCurrentItemHash, RDOFolder cnCurrentFolder, RDOSession rdRDOSession, string ImportErrors, ExchangeServiceBinding esExchangeServiceBinding, ExchangeService esExchangeService,bool TrackErrors,ImportQueueItem QueuetItem, bool Exchange, string FilterString, RDOFolder ImportFolder)
        {
            CurrentFolderDataProccessed = 0;

            // dtUploadBackoff records the time of the last EWS reconnection. Every upload point
            // reconnects once this time is more than ten minutes old.
            DateTime dtUploadBackoff = DateTime.Now;
            // In the first pass the time is set ten minutes back. The check at the first item
            // compares it with a slightly later "now minus ten minutes", so it is already true,
            // and a fresh service and folder binding are made before anything is sent. In the
            // retry pass the time starts at now, so the first reconnection waits ten minutes.
            if (!TrackErrors) { dtUploadBackoff = DateTime.Now.AddMinutes(-10); }

            // cnCurrentGuid is the key of the batch being filled. Each time a batch is handed to
            // an uploader the key is replaced with a new GUID, so this method never adds to a list
            // that has already been dispatched.
            cnCurrentGuid = System.Guid.NewGuid().ToString();
            
                ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());

            // adoItems is the ADODB recordset that Redemption's ExecSQL returns for the folder's
            // contents table, one row per item. The loop below reads its columns by the same names
            // and quoted tag URLs used in the SELECT text.
            ADODB.Recordset adoItems = null;
            if (UseKeys)
                if (FilterString == "")

                    adoItems = cnCurrentFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder");
                else
                    adoItems = cnCurrentFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);
            else
                if (FilterString == "")
                adoItems = cnCurrentFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder");
            else
                    adoItems = cnCurrentFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);

            RDOFolder TempRDOFolder = null;
            // The temp folder is used only for Mailbox and PublicFolder imports, only when
            // Office365Version is 15 or above, and only when a temp store was passed in.
            if (QueuetItem.ImportType == "Mailbox" || QueuetItem.ImportType == "PublicFolder")
            {
                if (Office365Version >= 15 && TempUploadStore != null)
                {
                    RDOFolders rdFolders = TempUploadStore.IPMRootFolder.Folders;
                    // The folder gets a new GUID name under the temp store's IPM root, so it can't
                    // clash with an existing folder. Passing System.Type.Missing leaves the second
                    // argument of Add at its default.
                    TempRDOFolder = rdFolders.Add(System.Guid.NewGuid().ToString(), System.Type.Missing);
                }
            }
            string TempMessage = WorkingDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";
            // i counts the rows that get past the licence check. It is used by that check and by
            // the debug memory log in the finally block.
            int i = 0;
            while (!adoItems.EOF)
            {
                try
                {
                    bool SkipItem = false;
                    if (IsLicenced == false && i >= 15)
                        break;
                    i++;
                    if (!ulUploadBatch.ContainsKey(cnCurrentGuid))
                        ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());

                    // sMessageSize is used only in log lines. It stays empty when the Size column
                    // is null or not an int, and in that case no size limit applies.
                    string sMessageSize = "";
                    if (adoItems.Fields["Size"].Value != null && adoItems.Fields["Size"].Value is int )
                    {
                        // The byte size is divided by BUFFER_SIZE with integer division. The log
                        // line calls the quotient KB.
                        int iSize = ((int)adoItems.Fields["Size"].Value) / BUFFER_SIZE;
                        sMessageSize = iSize.ToString();
                        if (this.Office365DestRadio.Checked && ((int)adoItems.Fields["Size"].Value) > MaxMessageSizeLimit * BUFFER_SIZE * BUFFER_SIZE)
                            SkipItem = true;
                    }

                    if (pstProccessedSized < pstTotalSize && adoItems.Fields["Size"].Value != null && adoItems.Fields["Size"].Value is int && TrackErrors == false)
                    {
                        CurrentFolderDataProccessed = CurrentFolderDataProccessed + ((int)adoItems.Fields["Size"].Value) / BUFFER_SIZE;
                        pstProccessedSized = pstProccessedSized + ((int)adoItems.Fields["Size"].Value) / BUFFER_SIZE;
                    }

                    // The subject is used only for logging. A value that is not a string leaves it
                    // empty.
                    string sSubject = "";
                    if (adoItems.Fields["Subject"].Value != null)
                    {
                        Object SubjectObj = adoItems.Fields["Subject"].Value;
                        if (SubjectObj is string)
                            sSubject = (string)SubjectObj;
                    }

                   

                    string sEntryID = "";
                    if (Exchange)
                    {
                        if ((string)adoItems.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value != null)
                            sEntryID = (string)adoItems.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value;
                    }
                    else if (adoItems.Fields["EntryId"].Value != null)
                       
                        sEntryID = (string) adoItems.Fields["EntryID"].Value;

                    // The received time is used only in log lines. It is formatted with
                    // DateTime.ToString, so the current culture decides how it looks.
                    string sRecvTime = "";
                    if (adoItems.Fields["ReceivedTime"].Value != null)
                    {
                        Object ReceivedObj = adoItems.Fields["ReceivedTime"].Value;
                        if (ReceivedObj is DateTime)
                        {
                           DateTime dtRecv = (DateTime)ReceivedObj;
                            sRecvTime = dtRecv.ToString();

                        }
                    }
                    if (TrackErrors == false)
                    {
                        Utils.DebugLog("Processing Message " + sRecvTime + "   " + sSubject + " Size : " + sMessageSize + " KB", false);
                    }

                    // An item whose entry ID is in cnCurrentItemHash.PSTCustomKeys counts as
                    // already present. It is skipped without being opened.
                    bool DupKeyMatch = false;
                    if (cnCurrentItemHash.PSTCustomKeys.Contains(sEntryID))
                    {
                       DupKeyMatch = true;
                        
                    }
                    // Under UseKeys, the source key and search key columns are lowercased and
                    // looked up in SourceKeys and SearchKeys, and a match on either one marks a
                    // duplicate. Null, empty or non-string values are ignored. If reading a column
                    // fails, the error is logged and the item is treated as new.
                    if (UseKeys && !DupKeyMatch)
                    {
                        try
                        {
                            Object SourceKeyObj = adoItems.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value; ;
                            if (SourceKeyObj != null)
                                if (SourceKeyObj is string && SourceKeyObj.ToString() != "")
                                    if(cnCurrentItemHash.SourceKeys.Contains(SourceKeyObj.ToString().ToLower()))
                                        DupKeyMatch = true;
                            Object SearchKeyObj = adoItems.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value; ;
                            if (SearchKeyObj != null)
                                if (SearchKeyObj is string && SearchKeyObj.ToString() != "")
                                    if (cnCurrentItemHash.SearchKeys.Contains(SearchKeyObj.ToString().ToLower()))
                                        DupKeyMatch = true;
                        }
                        catch (Exception ex)
                        {
                            Utils.DebugLog ("##### Duplicate Check Error " + ex.Message,false);
                        }

                    }
                    // Each row has one of three outcomes: a duplicate is only logged, an item with
                    // SkipItem set goes to the oversize branch, and every other item is converted
                    // and uploaded.
                    if (DupKeyMatch==false)
                    {
                        if (SkipItem == false)
                        {

                            if (TrackErrors)
                            {
                                Utils.DebugLog("Retry Processing Message " + sRecvTime + "   " + sSubject + " Size : " + sMessageSize + " KB", false);
                            }

                            if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                            {
                                try
                                {
                                    // The timestamp is reset before the attempt, so a failed
                                    // attempt also pushes the next check ten minutes away.
                                    dtUploadBackoff = DateTime.Now;
                                    // if its 10 minutes ensure we have a new connection to EWS
                                    esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress,Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                    // Copying the new service's URL into the proxy binding keeps
                                    // both clients pointed at the same endpoint.
                                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                    // Folder.Bind returns a folder tied to the new service. The
                                    // later resolveName calls use ewsFolder.Service, so address
                                    // lookups also switch to the new connection.
                                    ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                }
                                catch (Exception)
                                {

                                    Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge", false);
                                    // This block always waits the fixed sixty seconds, whatever
                                    // the exception type. The later blocks ask
                                    // Utils.ProcessBackoff first.
                                    System.Threading.Thread.Sleep(60000);
                                    dtUploadBackoff = DateTime.Now;
                                    // if its 10 minutes ensure we have a new connection to EWS
                                    esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                    ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                }

                                // SharedCookies is set on the binding after both the normal path
                                // and the fallback path, but only when a reconnection took place.
                                esExchangeServiceBinding.CookieContainer = SharedCookies;
                               
                            }
                            RDOMail cnMapiMessage = default(RDOMail);
                            cnMapiMessage = rdRDOSession.GetMessageFromID(sEntryID);

                            string strData = "";
                            byte[] strData2 = null;
                            bool LargeUpload = false;
                            if (cnMapiMessage.Size > 0x200000)
                            {
                                LargeUpload = true;
                                Utils.DebugLog("....Large Upload in Progress....", false);
                            }

                            // The leftover scratch file is removed before SaveAs writes a new one.
                            // If the delete fails, for example because the file is still open, a
                            // new GUID path is used for this item and all later ones.
                            if (File.Exists(TempMessage))
                            {
                                try
                                {
                                    File.Delete(TempMessage);
                                }
                                catch
                                {

                                    TempMessage = WorkingDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";  

                                }
                            }

                            String cnEntryId = cnMapiMessage.EntryID;
                            // The source item is written to the scratch .msg with save type 9, the
                            // type used for every .msg written in this method. All the edits below
                            // are made to the copy loaded from that file, not to the source store
                            // item.
                            cnMapiMessage.SaveAs(TempMessage, 9);
                            // FinalReleaseComObject releases the runtime wrapper of the store item
                            // at once, instead of waiting for garbage collection.
                            Marshal.FinalReleaseComObject(cnMapiMessage);
                            cnMapiMessage = null;

                            MemoryStream cnMemoryStream;
                            try
                            {
                                // The .msg copy is opened with one retry after a one-second pause.
                                // If the second attempt fails, the error is logged and a plain
                                // "File error" exception goes to the per-item catch.
                                cnMapiMessage = rdRDOSession.GetMessageFromMsgFile(TempMessage);
                            }
                            catch // try a single retry
                            {
                                Thread.Sleep(1000);
                                try
                                {
                                    cnMapiMessage = rdRDOSession.GetMessageFromMsgFile(TempMessage);
                                }
                                catch (Exception rdoerror)
                                {
                                    Utils.DebugLog ("File Error " + TempMessage + " " + rdoerror.Message,false);
 
                                    throw new Exception("File error");
                                }
                            }

                            //Set the Message EntryID in the EXchange service for the Finder to work
                            cnMapiMessage.set_Fields("http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/pstImportEntryID", sEntryID);



                            // Failures in this block are only logged, and the conversion carries
                            // on with the receipt flags as they were.
                            try
                            {
                                // Clear message read receipts as they confuse Exchange and send spurious Non Read notices around
                                Boolean ReadReceiptRequested = cnMapiMessage.ReadReceiptRequested;
                                if  (cnMapiMessage.ReadReceiptRequested == true)
                                    cnMapiMessage.ReadReceiptRequested = false;

                                // The boolean field 0x0C06000B is also cleared when it is true.
                                // Values that are not bool are left unchanged.
                                Object d = cnMapiMessage.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B");
                               
                                if (d is bool && (bool)d ==true)
                                {
                                    cnMapiMessage.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B",false);
                                }
                                d = null;
                            }
                            catch (Exception ex)
                            {
                                Utils.DebugLog("error with read recipients" + ex.Message,false);
                            }

                            //Fix for EX, SMTP, NGW
                            if (QueuetItem.useAddressReWrite)
                            {
                                try
                                {

                                    // check if this message exceeds our max address rewrite setting
                                    bool LetRewrite = false;
                                    // LetRewrite becomes true when maxAddressRewrite is positive
                                    // and the recipient count is above it, and then the loop below
                                    // breaks on its first pass. Example: with a limit of 500 and
                                    // 600 recipients, no recipient is rewritten. With a limit of
                                    // 0, every recipient is processed.
                                    if (maxAddressRewrite >0 && cnMapiMessage.Recipients.Count > maxAddressRewrite)
                                    {
                                        LetRewrite = true;
                                    }
                                    //Fix Message recipients
                                    foreach (RDORecipient rdrrRecvers in cnMapiMessage.Recipients)
                                    {
                                        if (LetRewrite == true)
                                            break;


                                        // Field 805437470 is read as the recipient's address type
                                        // and drives the switch. Recipients where it is null are
                                        // skipped. Types without a case, SMTP among them, pass
                                        // through unchanged.
                                        if (rdrrRecvers.get_Fields(805437470) != null)
                                        {
                                            String AddressType = (string)rdrrRecvers.get_Fields(805437470);

                                            switch (AddressType)
                                            {
                                                // EX case. When field 972947486 holds a non-empty
                                                // string, that string becomes the recipient's SMTP
                                                // address and is added to the cache. When the field
                                                // is null, only a one-off entry ID is built from the
                                                // existing name and address. When it is an empty
                                                // string, neither branch runs and the recipient
                                                // stays EX.
                                                case "EX":
                                                    {
                                                        // lookup in cache exaddresses
                                                        Object exVal = rdrrRecvers.get_Fields(972947486);
                                                        if (exVal != null && (string)exVal != "")
                                                        {
                                                            string strEXName = ".";
                                                            if (rdrrRecvers.Name != "" && rdrrRecvers.Name != null)
                                                                strEXName = rdrrRecvers.Name;
                                                            else
                                                                strEXName = rdrrRecvers.Address;

                                                            // The cache key is the recipient's current address
                                                            // (field 805503006) in lowercase. Later sender and
                                                            // received-by lookups with the same address then
                                                            // find it without asking EWS. If the key already
                                                            // exists, the first value stored is kept.
                                                            if (QueuetItem.useAddressReWrite && !exAddressList.ContainsKey(((string)rdrrRecvers.get_Fields(805503006)).ToLower()))
                                                                exAddressList.Add(((string)rdrrRecvers.get_Fields(805503006)).ToLower(), (string)exVal);

                                                            // The type is switched to SMTP and field 805503006
                                                            // is given the new address. The message is then
                                                            // saved before the one-off entry ID is attached.
                                                            rdrrRecvers.set_Fields(805437470, "SMTP");
                                                            rdrrRecvers.set_Fields(805503006, exVal);
                                                            cnMapiMessage.Save();
                                                            try
                                                            {
                                                                // The one-off entry ID is built from the display
                                                                // name, the type "SMTP" and the new address. It is
                                                                // written to both the "0x0FFF0102" and "0x5FF70102"
                                                                // fields. If building it fails, the old entry IDs
                                                                // stay as they were.
                                                                string strEntryID = rdRDOSession.CreateOneOffEntryID(strEXName, "SMTP", (string)exVal, false, false);
                                                                rdrrRecvers.set_Fields("0x0FFF0102", strEntryID);
                                                                rdrrRecvers.set_Fields("0x5FF70102", strEntryID);
                                                            }
                                                            catch { }

                                                        }
                                                        else if (exVal == null)
                                                        {
                                                            // If any step in this branch fails, the exception is
                                                            // swallowed and the recipient keeps its EX type.
                                                            try
                                                            {
                                                                string AdrName = ".";
                                                                if (rdrrRecvers.Name != "" && rdrrRecvers.Name != null)
                                                                    AdrName = rdrrRecvers.Name;
                                                                else
                                                                    AdrName = rdrrRecvers.Address;

                                                                string EmailAdr = rdrrRecvers.Address;
                                                                if (EmailAdr != "" && EmailAdr != null)
                                                                    EmailAdr = AdrName;

                                                                cnMapiMessage.Save();
                                                                try
                                                                {
                                                                    string strEntryID = rdRDOSession.CreateOneOffEntryID(AdrName, "SMTP", EmailAdr, false, false);
                                                                    rdrrRecvers.set_Fields("0x0FFF0102", strEntryID);
                                                                    rdrrRecvers.set_Fields("0x5FF70102", strEntryID);
                                                                }
                                                                catch { }
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                    break;
                                                // NGW case: only the type is changed to SMTP. The
                                                // address is kept as it is, and the one-off entry ID
                                                // is built from the display name and that address.
                                                case "NGW": //Some SMTP provider others NAB searches
                                                    //set exchange display name properties
                                                    {
                                                        string AdrName = ".";
                                                        if (rdrrRecvers.Name != "" && rdrrRecvers.Name != null)
                                                            AdrName = rdrrRecvers.Name;
                                                        else
                                                            AdrName = rdrrRecvers.Address;

                                                        rdrrRecvers.set_Fields(805437470, "SMTP");
                                                        cnMapiMessage.Save();
                                                    try
                                                    {
                                                        // If building the one-off entry ID fails, the type
                                                        // has already been set to SMTP and saved, but the
                                                        // old entry IDs remain.
                                                        string strEntryID = rdRDOSession.CreateOneOffEntryID(AdrName, "SMTP", rdrrRecvers.Address, false, false);
                                                        rdrrRecvers.set_Fields("0x0FFF0102", strEntryID);
                                                        rdrrRecvers.set_Fields("0x5FF70102", strEntryID);
                                                    }
                                                    catch
                                                    {
                                                    }
                                    }
                                                    break;
                                              
                                                // NOTES case. The address is looked up in the cache
                                                // first by the lowercased address, then by the
                                                // lowercased display name, and only then through
                                                // EWS. A name such as "Name/Unit/Org" is resolved as
                                                // "Name". A successful EWS result is cached under
                                                // the full lowercased display name.
                                                case "NOTES":
                                                    {
                                                        // lookup adrname from notes to exch rw table
                                                        if (QueuetItem.useAddressReWrite && rdrrRecvers.get_Fields(805503006) != null)
                                                        {
                                                            // The double cast (string)(object) turns the field
                                                            // value into a string. A null value is caught by the
                                                            // outer if, so ToLower is only called on a real
                                                            // string.
                                                            if (exAddressList.ContainsKey(((string)(object)rdrrRecvers.get_Fields(805503006)).ToLower()))
                                                                rdrrRecvers.set_Fields(805503006, exAddressList[((string)(object)rdrrRecvers.get_Fields(805503006)).ToLower()]);
                                                            else if (exAddressList.ContainsKey(rdrrRecvers.Name.ToLower()))
                                                                rdrrRecvers.set_Fields(805503006, exAddressList[rdrrRecvers.Name.ToLower()]);
                                                            else
                                                            {
                                                                string strEmail = "";
                                                                if (rdrrRecvers.Name.Contains("/"))
                                                                    strEmail = EWSUtils.resolveName(ewsFolder.Service, rdrrRecvers.Name.Substring(0, rdrrRecvers.Name.IndexOf("/")));
                                                                else
                                                                    strEmail = EWSUtils.resolveName(ewsFolder.Service, rdrrRecvers.Name);

                                                                // An empty or null EWS result leaves the address as
                                                                // it was, and nothing is cached. The lookup is tried
                                                                // again for the next recipient with the same name.
                                                                if (strEmail != null && strEmail != "")
                                                                {
                                                                    exAddressList.Add(rdrrRecvers.Name.ToLower(), strEmail);
                                                                    rdrrRecvers.set_Fields(805503006, strEmail);
                                                                }
                                                            }
                                                        }

                                                        rdrrRecvers.set_Fields(805437470, "SMTP");
                                                        cnMapiMessage.Save();
                                                        // The display name is trimmed at its first slash
                                                        // only after the cache key was stored under the full
                                                        // name. Later lookups with the full name still find
                                                        // the cached address.
                                                        if (rdrrRecvers.Name.Contains("/"))
                                                            rdrrRecvers.Name = rdrrRecvers.Name.Substring(0, rdrrRecvers.Name.IndexOf("/"));
                                                        try
                                                        {
                                                            // The one-off entry ID is built from the trimmed
                                                            // name and the recipient's current address, which is
                                                            // either the resolved one or the original.
                                                            string strEntryID = rdRDOSession.CreateOneOffEntryID(rdrrRecvers.Name, "SMTP", rdrrRecvers.Address, false, false);
                                                            rdrrRecvers.set_Fields("0x0FFF0102", strEntryID);
                                                            rdrrRecvers.set_Fields("0x5FF70102", strEntryID);
                                                        }
                                                        catch { }
                                                    }
                                                    break;
                                                case "UNKNOWN":
                                                    //Unsupported PST
                                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.",false);
                                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                            }
                                            // The message is saved after each recipient that had
                                            // an address type, so a failure on a later recipient
                                            // does not undo the changes already made.
                                            cnMapiMessage.Save();
                                        }
                                    }


                                    //Fix Message Entryid
                                    bool bSentBySetAddress = false;
                                    // The sender is rewritten only when SenderEmailType is set and
                                    // is not SMTP. The "." placeholder below means there is no
                                    // display name and is later replaced by an address.
                                    if (cnMapiMessage.SenderEmailType != "SMTP" && cnMapiMessage.SenderEmailType != null)
                                    {
                                        //Get EXEmail

                                        String strSenderName = ".";
                                        if (cnMapiMessage.SenderName != null && cnMapiMessage.SenderName != "")
                                            strSenderName = cnMapiMessage.SenderName;

                                        if (cnMapiMessage.SenderEmailType=="EX" || cnMapiMessage.SenderEmailType == "NGW")
                                        {
                                         
                                            string strSenderEmailAddress = "";
                                           

                                            // For EX and NGW senders the cache is checked first,
                                            // keyed by the current sender address in lowercase.
                                            if (exAddressList.ContainsKey(cnMapiMessage.SenderEmailAddress.ToLower()))
                                                strSenderEmailAddress = exAddressList[cnMapiMessage.SenderEmailAddress.ToLower()];
                                            else
                                            {
                                                //is it in cached exmappings - get this into the generic list

                                                if (cnMapiMessage.get_Fields(1560346655) != null && (string)cnMapiMessage.get_Fields(1560346655) !="")
                                                {
                                                    strSenderEmailAddress = (string)cnMapiMessage.get_Fields(1560346655);
                                                    exAddressList.Add(cnMapiMessage.SenderEmailAddress.ToLower(), strSenderEmailAddress);
                                                }
                                                if (strSenderEmailAddress == "")
                                                {
                                                    // Last, the sender's display name is resolved
                                                    // through EWS. Any result that is not null is
                                                    // cached, even an empty string. An empty result
                                                    // therefore also stops later EWS lookups for that
                                                    // address, and those senders stay unresolved.
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SenderName);
                                                    if(strSenderEmailAddress!=null)
                                                        exAddressList.Add(cnMapiMessage.SenderEmailAddress.ToLower(), strSenderEmailAddress);
                                                }
                                            }

                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                            // When nothing was resolved and the sent-on-behalf
                                            // type is NGW, the sender's existing address is used
                                            // as the SMTP address.
                                            if (cnMapiMessage.SentOnBehalfOfEmailType=="NGW" && strSenderEmailAddress=="" && cnMapiMessage.SenderEmailAddress !=null)
                                                strSenderEmailAddress =cnMapiMessage.SenderEmailAddress;

                                            if (strSenderEmailAddress != "")
                                            {

                                                cnMapiMessage.SenderEmailType = "SMTP";
                                                cnMapiMessage.SenderEmailAddress = strSenderEmailAddress;
                                                if (strSenderName == ".")
                                                    strSenderName = strSenderEmailAddress;

                                                if (strSenderEmailAddress != null)
                                                {
                                                    try
                                                    {
                                                        cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false);
                                                    }
                                                    catch { }

                                                    bSentBySetAddress = true;
                                                }
                                            }

                                        }
                                        else if (cnMapiMessage.SenderEmailType == "NOTES")
                                        {
                                            //Use NAB lookup to get resolved Name
                                           
                                            string strSenderEmailAddress = "";
                                            // NOTES sender: the cache is checked first, and then
                                            // the display name, cut at its first slash, is
                                            // resolved through EWS. Any result that is not null is
                                            // cached, including an empty one.
                                            if (exAddressList.ContainsKey(cnMapiMessage.SenderEmailAddress.ToLower()))
                                                strSenderEmailAddress = exAddressList[cnMapiMessage.SenderEmailAddress.ToLower()];
                                            else
                                            {


                                                // Use Cached adr book objects.....
                                              
                                                if (cnMapiMessage.SenderName.Contains("/"))
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SenderName.Substring(0, cnMapiMessage.SenderName.IndexOf("/")));

                                                }
                                                else
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SenderName);

                                                }
                                                if(strSenderEmailAddress != null)
                                                    exAddressList.Add(cnMapiMessage.SenderEmailAddress.ToLower(),strSenderEmailAddress);
                                                
                                            }
                                            if (cnMapiMessage.SenderName.Contains("/"))
                                                cnMapiMessage.SenderName = cnMapiMessage.SenderName.Substring(0, cnMapiMessage.SenderName.IndexOf("/"));
                                            
                                            // The type is set to SMTP even when nothing was
                                            // resolved. The address is replaced only when a
                                            // resolved value exists.
                                            cnMapiMessage.SenderEmailType = "SMTP";
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";

                                            if (strSenderEmailAddress != "")
                                                cnMapiMessage.SenderEmailAddress = strSenderEmailAddress;
                                          
                                            if (strSenderName == "." && cnMapiMessage.SenderEmailAddress != null)
                                                strSenderName = cnMapiMessage.SenderEmailAddress;

                                            // Both branches build a one-off sender entry ID and
                                            // set the flag. The else branch uses the sender's
                                            // existing address.
                                            if (strSenderEmailAddress != null && strSenderEmailAddress != "")
                                            {
                                                try
                                                {
                                                    cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false);
                                                }
                                                catch { }
                                                bSentBySetAddress = true;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", cnMapiMessage.SenderEmailAddress, false, false);
                                                }
                                                catch { }
                                                bSentBySetAddress = true;
                                            }
                                        }
                                        else if (cnMapiMessage.SenderEmailType == "UNKNOWN")
                                        {

                                            //Unsupported PST
                                            Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                        }
                                        // For types without a branch above, and for EX or NGW
                                        // senders that stayed unresolved, the entry ID is built
                                        // again from the current type and address so it matches
                                        // them. An empty name is replaced by the address.
                                        if(bSentBySetAddress==false)
                                        {
                                            if (strSenderName == ".")
                                                strSenderName= cnMapiMessage.SenderEmailAddress;
                                            try
                                            {
                                                cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, cnMapiMessage.SenderEmailType, cnMapiMessage.SenderEmailAddress, false, false);
                                            }
                                            catch { }
                                        }
                                    }
                                   
                                    //Fix SentBy Address
                                    bool bSentRepBySetAddress = false;
                                    // The sent-on-behalf fields are rewritten the same way as the
                                    // sender fields, using the sent-on-behalf name, address and
                                    // type, and field 1560412191 as the second lookup source.
                                    if (cnMapiMessage.SentOnBehalfOfEmailType != "SMTP" && cnMapiMessage.SentOnBehalfOfEmailType != null)
                                    {
                                        String strSenderName = ".";
                                        if (cnMapiMessage.SentOnBehalfOfName != null && cnMapiMessage.SentOnBehalfOfName != "")
                                            strSenderName = cnMapiMessage.SentOnBehalfOfName;

                                        if (cnMapiMessage.SentOnBehalfOfEmailType == "EX" || cnMapiMessage.SentOnBehalfOfEmailType == "NGW")
                                        {
                                            //Get EXEmail
                                            
                                            string strSenderEmailAddress = "";
                                            if (exAddressList.ContainsKey(cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower()))
                                                strSenderEmailAddress = exAddressList[cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower()];
                                            else
                                            {
                                                //is it in cached exmappings - get this into the generic list

                                                if (cnMapiMessage.get_Fields(1560412191)!=null && (string)cnMapiMessage.get_Fields(1560412191) != "")
                                                {
                                                    strSenderEmailAddress = (string)cnMapiMessage.get_Fields(1560412191);
                                                    exAddressList.Add(cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower(), strSenderEmailAddress);

                                                }
                                                if (strSenderEmailAddress == "")
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SentOnBehalfOfName);
                                                    if(strSenderEmailAddress!=null)
                                                        exAddressList.Add(cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower(), strSenderEmailAddress);
                                                }

                                            }

                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                            if (cnMapiMessage.SentOnBehalfOfEmailType == "NGW" && strSenderEmailAddress == "" && cnMapiMessage.SentOnBehalfOfEmailAddress != null)
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = cnMapiMessage.SentOnBehalfOfEmailAddress;
                                                strSenderEmailAddress = cnMapiMessage.SentOnBehalfOfEmailAddress;
                                                try
                                                {
                                                    cnMapiMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false);
                                                }
                                                catch { }
                                                bSentRepBySetAddress = true;
                                            }
                                            // With an address, the type becomes SMTP, the address
                                            // is replaced and a one-off entry ID is built. An
                                            // empty name falls back to the address.
                                            if (strSenderEmailAddress != "")
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = strSenderEmailAddress;
                                                cnMapiMessage.SentOnBehalfOfEmailType = "SMTP";
                                                cnMapiMessage.SentOnBehalfOfEmailAddress = strSenderEmailAddress;
                                                try
                                                {
                                                    cnMapiMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false);
                                                }
                                                catch { }
                                                bSentRepBySetAddress = true;
                                            }
                                        }
                                        else if (cnMapiMessage.SentOnBehalfOfEmailType == "NOTES")
                                        {
                                            //Use NAB lookup to get resolved Name
                                            
                                            string strSenderEmailAddress = "";
                                            // NOTES representative: the cache is checked, then EWS
                                            // is asked with the name cut at its first slash. Any
                                            // result that is not null is cached.
                                            if (exAddressList.ContainsKey(cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower()))
                                                strSenderEmailAddress = exAddressList[cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower()];
                                            else
                                            {
                                                // Use Cached adr book objects.....
                                               
                                                if (cnMapiMessage.SentOnBehalfOfName.Contains("/"))
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SentOnBehalfOfName.Substring(0, cnMapiMessage.SentOnBehalfOfName.IndexOf("/")));

                                                }
                                                else
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.SentOnBehalfOfName);

                                                }
                                                if(strSenderEmailAddress != null)
                                                    exAddressList.Add(cnMapiMessage.SentOnBehalfOfEmailAddress.ToLower(),strSenderEmailAddress);
                                                
                                            }
                                            if (cnMapiMessage.SentOnBehalfOfName.Contains("/"))
                                                cnMapiMessage.SentOnBehalfOfName = cnMapiMessage.SentOnBehalfOfName.Substring(0, cnMapiMessage.SentOnBehalfOfName.IndexOf("/"));
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                           
                                            // The type is set to SMTP even when nothing resolved.
                                            // The address is replaced only with a non-empty
                                            // result.
                                            cnMapiMessage.SentOnBehalfOfEmailType = "SMTP";
                                           if(strSenderEmailAddress!="")
                                                cnMapiMessage.SentOnBehalfOfEmailAddress = strSenderEmailAddress;
                                            
                                            if (strSenderEmailAddress != null && strSenderEmailAddress != "")
                                            {

                                                if (strSenderName == "." && cnMapiMessage.SentOnBehalfOfEmailAddress != null)
                                                    strSenderName = cnMapiMessage.SentOnBehalfOfEmailAddress;
                                                try
                                                {
                                                    cnMapiMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false);
                                                    // When the sender block did not set an entry ID, the
                                                    // sender entry ID is built again here from its
                                                    // current fields, next to the new sent-on-behalf
                                                    // entry ID.
                                                    if (bSentBySetAddress == false)
                                                        cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(cnMapiMessage.SenderName, cnMapiMessage.SenderEmailType, cnMapiMessage.SenderEmailAddress, false, false);
                                                }
                                                catch { }
                                                
                                                    
                                                bSentRepBySetAddress = true;
                                            }
                                        }
                                        else if (cnMapiMessage.SentOnBehalfOfEmailType == "UNKNOWN")
                                        {
                                            //Unsupported PST
                                            Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                        }

                                        // Fallback: when no branch set the sent-on-behalf entry
                                        // ID, it is built from the current type and address. The
                                        // sender entry ID is also rebuilt if the sender block did
                                        // not set one.
                                        if(bSentRepBySetAddress==false)
                                        {
                                            if (strSenderName == ".")
                                                strSenderName = cnMapiMessage.SentOnBehalfOfEmailAddress;
                                            try
                                            {
                                                cnMapiMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(strSenderName, cnMapiMessage.SentOnBehalfOfEmailType, cnMapiMessage.SentOnBehalfOfEmailAddress, false, false);
                                                if(bSentBySetAddress==false)
                                                    cnMapiMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(cnMapiMessage.SenderName, cnMapiMessage.SenderEmailType, cnMapiMessage.SenderEmailAddress, false, false);
                                            }
                                            catch { }

                                        }
                                    }
                                    //Fix Received By Address
                                    bool recbySet = false;
                                    Object recvbytype = cnMapiMessage.get_Fields(7667743);
                                    if (recvbytype != null && (string)recvbytype != "SMTP")
                                    {
                                        String strSenderName = ".";
                                        if (cnMapiMessage.ReceivedByName != "" && cnMapiMessage.ReceivedByName != null)
                                            strSenderName = cnMapiMessage.ReceivedByName;

                                        if ((string)recvbytype == "EX" || (string)recvbytype == "NGW")
                                        {
                                           
                                            string strSenderEmailAddress = "";
                                            // Unlike the sender path, no second message field is
                                            // checked. A cache miss goes straight to EWS with
                                            // ReceivedByName, and any result that is not null is
                                            // cached.
                                            if (exAddressList.ContainsKey(((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower()))
                                                strSenderEmailAddress = exAddressList[((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower()];
                                            else
                                            {
                                                strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedByName);
                                                if(strSenderEmailAddress!=null)
                                                    exAddressList.Add(((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower(), strSenderEmailAddress);
                                            }

                                           
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                            if (strSenderEmailAddress == "" && (string)recvbytype == "NGW")
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = (string)cnMapiMessage.get_Fields(7733279);

                                                cnMapiMessage.set_Fields(7667743, "SMTP");
                                                try
                                                {
                                                    cnMapiMessage.set_Fields(4129026, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", (string)cnMapiMessage.get_Fields(7733279), false, false));
                                                }
                                                catch { }
                                            }

                                            if (strSenderEmailAddress != "")
                                            {

                                                if (strSenderName == ".")
                                                    strSenderName = strSenderEmailAddress;

                                                cnMapiMessage.set_Fields(7667743, "SMTP");
                                                cnMapiMessage.set_Fields(7733279, strSenderEmailAddress);
                                                try
                                                {

                                                    cnMapiMessage.set_Fields(4129026, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false));
                                                }
                                                catch { }
                                                recbySet = true;
                                            }
                                        }
                                        else if ((string)recvbytype == "NOTES")
                                        {
                                            //Use NAB lookup to get resolved Name
                                            
                                            string strSenderEmailAddress = "";
                                            // NOTES received-by: the cache is checked, then EWS is
                                            // asked with ReceivedByName cut at its first slash
                                            // when it has one. Any result that is not null is
                                            // cached.
                                            if (exAddressList.ContainsKey(((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower()))
                                                strSenderEmailAddress = exAddressList[((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower()];
                                            else
                                            {
                                                // Use Cached adr book objects.....
                                                
                                                if (cnMapiMessage.ReceivedByName != null && cnMapiMessage.ReceivedByName.Contains("/"))
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedByName.Substring(0, cnMapiMessage.ReceivedByName.IndexOf("/")));
                                                }
                                                else
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedByName);

                                                }
                                              
                                                if(strSenderEmailAddress != null)
                                                    exAddressList.Add(((string)(object)cnMapiMessage.get_Fields(7733279)).ToLower(),strSenderEmailAddress);
                                                
                                            }
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";

                                            // A missing name falls back first to the resolved
                                            // address and then to the existing address field.
                                            if (strSenderName == ".")
                                            {
                                                if (strSenderEmailAddress != "")
                                                    strSenderName = strSenderEmailAddress;
                                                else if (cnMapiMessage.get_Fields(7733279) != null)
                                                    strSenderName = (string)cnMapiMessage.get_Fields(7733279);

                                            }

                                            // The type becomes SMTP and the address is replaced
                                            // only when something resolved. The entry ID is built
                                            // from strSenderEmailAddress even when that is empty.
                                            cnMapiMessage.set_Fields(7667743, "SMTP");
                                            if (strSenderEmailAddress != "")
                                                cnMapiMessage.set_Fields(7733279, strSenderEmailAddress);
                                            
                                            try
                                            {
                                                cnMapiMessage.set_Fields(4129026, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false));

                                            }
                                            catch { }

                                            recbySet = true;
                                        }
                                        else if ((string)recvbytype == "UNKNOWN")
                                        {
                                            //Unsupported PST
                                            Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                        }

                                        // Fallback when no branch set the entry ID: it is built
                                        // from the original type held in recvbytype and the
                                        // current address, and only when that address is not
                                        // empty.
                                        if (recbySet == false)
                                        {
                                            if ((string)cnMapiMessage.get_Fields(7733279) != null && (string)cnMapiMessage.get_Fields(7733279) != "")
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = (string)cnMapiMessage.get_Fields(7733279);
                                                try
                                                {
                                                    cnMapiMessage.set_Fields(4129026, rdRDOSession.CreateOneOffEntryID(strSenderName, (string)recvbytype, (string)cnMapiMessage.get_Fields(7733279), false, false));
                                                }
                                                catch { }
                                            }
                                        }
                                    }

                                    //Fix Received By On Behalf Of Address
                                    bool recbyproxySet = false;
                                    // Received-on-behalf rewrite, the same as the received-by
                                    // rewrite. Field 7798815 is read as the type, 7864351 as the
                                    // address, and 4391170 receives the one-off entry ID.
                                    Object recbyproxytype = cnMapiMessage.get_Fields(7798815);
                                    if (recbyproxytype != null && (string)recbyproxytype != "SMTP")
                                    {
                                        String strSenderName = ".";
                                        if (cnMapiMessage.ReceivedOnBehalfOfName != null && cnMapiMessage.ReceivedOnBehalfOfName != "")
                                            strSenderName = cnMapiMessage.ReceivedOnBehalfOfName;

                                        if ((string)recbyproxytype == "EX" || (string)recbyproxytype == "NGW")
                                        {
                                            //Get EXEmail
                                          
                                            string strSenderEmailAddress = "";
                                            if (exAddressList.ContainsKey(((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower()))
                                                strSenderEmailAddress = exAddressList[((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower()];
                                            else
                                            {
                                               
                                                strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedOnBehalfOfName);
                                                if(strSenderEmailAddress!=null)
                                                    exAddressList.Add(((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower(), strSenderEmailAddress);
                                                
                                            }

                                           
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                            if (strSenderEmailAddress == "" && (string)recbyproxytype == "NGW")
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = (string)cnMapiMessage.get_Fields(7864351);

                                                cnMapiMessage.set_Fields(7798815, "SMTP");
                                                try
                                                {

                                                    cnMapiMessage.set_Fields(4391170, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", (string)cnMapiMessage.get_Fields(7864351), false, false));
                                                }
                                                catch { }
                                            }

                                            if (strSenderEmailAddress != "")
                                            {

                                                if (strSenderName == ".")
                                                    strSenderName = strSenderEmailAddress;

                                                cnMapiMessage.set_Fields(7798815, "SMTP");
                                                cnMapiMessage.set_Fields(7864351, strSenderEmailAddress);
                                                try
                                                {

                                                    cnMapiMessage.set_Fields(4391170, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false));
                                                }
                                                catch { }
                                                recbyproxySet = true;
                                            }
                                        }
                                        else if ((string)recbyproxytype == "NOTES")
                                        {
                                            //Use NAB lookup to get resolved Name
                                            
                                            string strSenderEmailAddress = "";
                                            // NOTES branch: the cache is checked, then EWS is
                                            // asked with ReceivedOnBehalfOfName cut at its first
                                            // slash. Any result that is not null is cached.
                                            if (exAddressList.ContainsKey(((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower()))
                                                strSenderEmailAddress = exAddressList[((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower()];
                                            else
                                            {
                                                // Use Cached adr book objects.....
                                                
                                                if (cnMapiMessage.ReceivedOnBehalfOfName != null && cnMapiMessage.ReceivedOnBehalfOfName.Contains("/"))
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedOnBehalfOfName.Substring(0, cnMapiMessage.ReceivedOnBehalfOfName.IndexOf("/")));

                                                }
                                                else
                                                {
                                                    strSenderEmailAddress = EWSUtils.resolveName(ewsFolder.Service, cnMapiMessage.ReceivedOnBehalfOfName);

                                                }
                                                if(strSenderEmailAddress != null)
                                                    exAddressList.Add(((string)(object)cnMapiMessage.get_Fields(7864351)).ToLower(),strSenderEmailAddress);
                                                
                                            }
                                            if (strSenderEmailAddress == null)
                                                strSenderEmailAddress = "";
                                            // The name falls back to the resolved address, which
                                            // may be empty when nothing resolved.
                                            if (strSenderName == ".")
                                                strSenderName = strSenderEmailAddress;
                                            cnMapiMessage.set_Fields(7798815, "SMTP");
                                            if (strSenderEmailAddress != "")
                                                cnMapiMessage.set_Fields(7864351, strSenderEmailAddress);
                                           
                                            try
                                            {
                                                cnMapiMessage.set_Fields(4391170, rdRDOSession.CreateOneOffEntryID(strSenderName, "SMTP", strSenderEmailAddress, false, false));

                                            }
                                            catch { }

                                            recbyproxySet = true;
                                        }
                                        else if ((string)recbyproxytype == "UNKNOWN")
                                        {
                                            //Unsupported PST
                                            Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                        }

                                        // Fallback with the original type from recbyproxytype,
                                        // only when the address field is not empty.
                                        if (recbyproxySet == false)
                                        {
                                            if ((string)cnMapiMessage.get_Fields(7864351) != null && (string)cnMapiMessage.get_Fields(7864351) != "")
                                            {
                                                if (strSenderName == ".")
                                                    strSenderName = (string)cnMapiMessage.get_Fields(7864351);
                                                try
                                                {
                                                    cnMapiMessage.set_Fields(4391170, rdRDOSession.CreateOneOffEntryID(strSenderName, (string)recbyproxytype, (string)cnMapiMessage.get_Fields(7864351), false, false));
                                                }
                                                catch { }
                                            }
                                        }
                                    }

                                    if (QueuetItem.useAddressReWrite)
                                    {
                                        if (cnMapiMessage.MessageClass == "IPM.Contact")
                                        {
                                            RDOContactItem cnMapiContact = (RDOContactItem)cnMapiMessage;

                                            //Fix EXEmails And Notes Email Address
                                            if (cnMapiContact.Email1AddressType != null && cnMapiContact.Email1AddressType != "SMTP")
                                            {
                                                if (cnMapiContact.Email1AddressType == "EX" || cnMapiContact.Email1AddressType == "NGW" || cnMapiContact.Email1AddressType == "NOTES")
                                                {
                                                    // Contact addresses are looked up in exMappings, not
                                                    // in exAddressList, using the lowercased address. On
                                                    // a hit, the type, address and entry ID change to
                                                    // the mapped SMTPAddress, which also serves as the
                                                    // display name of the one-off entry ID.
                                                    if (exMappings.ContainsKey(cnMapiContact.Email1Address.ToLower()))
                                                    {
                                                        cnMapiContact.Email1AddressType = "SMTP";
                                                        string strEmail1Smtp = exMappings[cnMapiContact.Email1Address.ToLower()].SMTPAddress;
                                                        cnMapiContact.Email1Address = strEmail1Smtp;
                                                        try
                                                        {
                                                            cnMapiContact.Email1EntryID = rdRDOSession.CreateOneOffEntryID(strEmail1Smtp, "SMTP", strEmail1Smtp, false, false);
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        // On a miss, NGW and NOTES entries are only
                                                        // relabelled SMTP and keep their address, while EX
                                                        // entries are left unchanged.
                                                        if (cnMapiContact.Email1AddressType == "NGW")
                                                            cnMapiContact.Email1AddressType = "SMTP";
                                                        if (cnMapiContact.Email1AddressType == "NOTES")
                                                            cnMapiContact.Email1AddressType = "SMTP";
                                                    }
                                                }
                                            }
                                            // Email2 follows the same lookup and relabelling rules
                                            // as Email1.
                                            if (cnMapiContact.Email2AddressType != null && cnMapiContact.Email2AddressType != "SMTP")
                                            {
                                                if (cnMapiContact.Email2AddressType == "EX" || cnMapiContact.Email2AddressType == "NGW" || cnMapiContact.Email2AddressType == "NOTES")
                                                {
                                                    if (exMappings.ContainsKey(cnMapiContact.Email2Address.ToLower()))
                                                    {
                                                        cnMapiContact.Email2AddressType = "SMTP";
                                                        string strEmail2Smtp = exMappings[cnMapiContact.Email2Address.ToLower()].SMTPAddress;
                                                        cnMapiContact.Email2Address = strEmail2Smtp;
                                                        try
                                                        {
                                                            cnMapiContact.Email2EntryID = rdRDOSession.CreateOneOffEntryID(strEmail2Smtp, "SMTP", strEmail2Smtp, false, false);
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        if (cnMapiContact.Email2AddressType == "NGW")
                                                            cnMapiContact.Email2AddressType = "SMTP";
                                                        if (cnMapiContact.Email2AddressType == "NOTES")
                                                            cnMapiContact.Email2AddressType = "SMTP";
                                                    }
                                                }
                                            }
                                            // Email3 follows the same lookup and relabelling rules
                                            // as Email1.
                                            if (cnMapiContact.Email3AddressType != null && cnMapiContact.Email3AddressType != "SMTP")
                                            {
                                                if (cnMapiContact.Email3AddressType == "EX" || cnMapiContact.Email3AddressType == "NGW" || cnMapiContact.Email3AddressType == "NOTES")
                                                {
                                                    if (exMappings.ContainsKey(cnMapiContact.Email3Address.ToLower()))
                                                    {
                                                        cnMapiContact.Email3AddressType = "SMTP";
                                                        string strEmail3Smtp = exMappings[cnMapiContact.Email3Address.ToLower()].SMTPAddress;
                                                        cnMapiContact.Email3Address = strEmail3Smtp;
                                                        try
                                                        {
                                                            cnMapiContact.Email3EntryID = rdRDOSession.CreateOneOffEntryID(strEmail3Smtp, "SMTP", strEmail3Smtp, false, false);
                                                        }
                                                        catch { }
                                                    }
                                                    else
                                                    {
                                                        if (cnMapiContact.Email3AddressType == "NGW")
                                                            cnMapiContact.Email3AddressType = "SMTP";
                                                        if (cnMapiContact.Email3AddressType == "NOTES")
                                                            cnMapiContact.Email3AddressType = "SMTP";
                                                    }
                                                }
                                            }
                                        }
                                        if (cnMapiMessage.MessageClass == "IPM.DistList")
                                        {
                                            // oneoffEmails maps each one-off member's address to
                                            // its name. For duplicate addresses the first name is
                                            // kept. It is filled before UpdateMembers so the
                                            // one-off list can be compared with the members that
                                            // list afterwards.
                                            Dictionary<string, string> oneoffEmails = new Dictionary<string, string>();

                                            RDODistListItem cnMapiDL = (RDODistListItem)cnMapiMessage;
                                            {
                                                foreach (RDOAddressEntry NotesMember in cnMapiDL.OneOffMembers)
                                                {
                                                    if (!oneoffEmails.ContainsKey(NotesMember.Address))
                                                        oneoffEmails.Add(NotesMember.Address, NotesMember.Name);
                                                }
                                                // Redemption's UpdateMembers refreshes the member
                                                // list before it is compared with the saved one-off
                                                // addresses.
                                                cnMapiDL.UpdateMembers(true, false, false);


                                                {
                                                    Dictionary<string, string> exoneoffEmails = new Dictionary<string, string>();
                                                    if (cnMapiDL.Members != null)
                                                    {
                                                        // After the update, every address in the saved
                                                        // one-off list that is missing from Members is added
                                                        // back as an SMTP member with its saved name.
                                                        // Example: one-offs a@x and b@x, and members only
                                                        // a@x, so b@x is added.
                                                        foreach (RDOAddressEntry ExMember in cnMapiDL.Members)
                                                        {
                                                            if (!exoneoffEmails.ContainsKey(ExMember.Address))
                                                                exoneoffEmails.Add(ExMember.Address, ExMember.Name);
                                                        }

                                                    }
                                                    //Add EX
                                                    foreach (string EmailAddress in oneoffEmails.Keys)
                                                        if (!exoneoffEmails.ContainsKey(EmailAddress))
                                                            cnMapiDL.AddMemberEx(oneoffEmails[EmailAddress], EmailAddress, "SMTP");

                                                }
                                                cnMapiDL.Save();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex.Message.Contains("##### The current PST is unsupported"))
                                        throw new Exception(ex.Message);
                                }
                            }
                            
                            // Saves every change to the .msg copy. Both the temp-folder round trip
                            // and the serializer below read the saved state.
                            cnMapiMessage.Save();


                            // Office 365 target create temp folder create message there then copy and delete temp folder. EWS Fix
                            if (QueuetItem.ImportType == "Mailbox" || QueuetItem.ImportType == "PublicFolder")
                            {
                                // On Office 365 version 15 or above, the copy is placed in the
                                // empty temp folder. Items[1] is read back, which is the only item
                                // because the folder was empty. It is saved over the scratch .msg,
                                // removed from the folder, and opened again from that file, and
                                // the serializer works on this reopened copy.
                                if (Office365Version >= 15 && TempRDOFolder != null)
                                {
                                    if (TempRDOFolder.Items.Count == 0)
                                    {
                                        cnMapiMessage.CopyTo(TempRDOFolder);
                                        cnMapiMessage = TempRDOFolder.Items[1];
                                        cnMapiMessage.SaveAs(TempMessage, 9);
                                        TempRDOFolder.Items.Remove(1,0);
                                        cnMapiMessage = rdRDOSession.GetMessageFromMsgFile(TempMessage);

                                    }
                                    else // Something failed attempt the remove again
                                    {
                                        // A folder that is not empty means an earlier round trip
                                        // left an item in it. The folder is deleted and a new
                                        // GUID-named one is created in its place, and then the
                                        // same round trip runs.
                                        TempRDOFolder.Delete();
                                        RDOFolders rdFolders = TempUploadStore.IPMRootFolder.Folders;
                                        TempRDOFolder = rdFolders.Add(System.Guid.NewGuid().ToString(), System.Type.Missing);
                                        cnMapiMessage.CopyTo(TempRDOFolder);
                                        cnMapiMessage = TempRDOFolder.Items[1];
                                        cnMapiMessage.SaveAs(TempMessage, 9);
                                        TempRDOFolder.Items.Remove(1, 0);
                                        cnMapiMessage = rdRDOSession.GetMessageFromMsgFile(TempMessage);

                                    }
                                }
                            }
                            // load into a memory stream for later use
                            cnMemoryStream = new MemoryStream();

                            // Out_BUFFER_SIZE limits how long the pending hex string strData may
                            // grow before it is flushed. It counts hex characters, and each byte
                            // takes two.
                            int Out_BUFFER_SIZE = 63360;

                            // A fixed hex header is written first in every item's stream, before
                            // any property data.
                            byte[] start = Utils.StringToByteArray("010000000800000000000000010000000300000018000000010000000703020000000000c000000000000046002400800400000006000000010ee1803800");
                            cnMemoryStream.Write(start, 0, start.Length);
                            // ProcessMessage writes property data to the stream. It returns the
                            // hex text still pending, which the code below either adds to or
                            // flushes.
                            strData = RedemptionCode.RDOUtils.ProcessMessage(cnMapiMessage, cnMemoryStream, strData, SinglePropErrors.Checked);

                            //Check if we exceed buffer is so flush
                            if (strData.Length + 8 <= Out_BUFFER_SIZE)
                                strData += "030016400d00120e";
                            else
                            {
                                //buffer needed flush
                                string flag = "02000000";
                                // Flush record: the flag "02000000", then the byte count as eight
                                // hex digits with the byte order reversed, then the data. Example:
                                // 600 hex characters make 300 bytes, "0000012C" becomes
                                // "2C010000".
                                int len = strData.Length;
                                len /= 2;
                                string LenStr = len.ToString("X8");
                                LenStr = (LenStr.Substring(6, 2) + LenStr.Substring(4, 2) + LenStr.Substring(2, 2) + LenStr.Substring(0, 2));
                                strData2 = Utils.StringToByteArray(flag + LenStr + strData);
                                cnMemoryStream.Write(strData2, 0, strData2.Length);
                                strData2 = null;
                                strData = "";
                                strData = "030016400d00120e";
                            }

                            // process recepients
                            if (cnMapiMessage.Recipients.Count > 0)
                            {
                                // Recipients are serialized only when the message has any. The
                                // function picks up the pending text and returns the new pending
                                // text.
                                strData = RedemptionCode.RDOUtils.ProcessRecipients(cnMapiMessage, cnMemoryStream, strData, SinglePropErrors.Checked);
                            }

                            //Check if we exceed buffer is so flush
                            if (strData.Length + 8 <= Out_BUFFER_SIZE)
                                strData += "030016400d00130e";
                            else
                            {
                                //buffer needed flush
                                string flag = "02000000";
                                int len = strData.Length;
                                len /= 2;
                                string LenStr = len.ToString("X8");
                                LenStr = (LenStr.Substring(6, 2) + LenStr.Substring(4, 2) + LenStr.Substring(2, 2) + LenStr.Substring(0, 2));
                                strData2 = Utils.StringToByteArray(flag + LenStr + strData);
                                cnMemoryStream.Write(strData2, 0, strData2.Length);
                                strData2 = null;
                                strData = "";
                                strData = "030016400d00130e";
                            }
                            // Process attachments
                            RedemptionCode.RDOUtils.ProcessAttachments(cnMapiMessage, cnMemoryStream, strData, WorkingDirectory, SinglePropErrors.Checked, TempMessage, QueuetItem);

                            // The stream is moved back to the start, so ReadFully copies the whole
                            // serialized item into cnData before the stream is closed.
                            cnMemoryStream.Position = 0;
                            byte[] cnData = Utils.ReadFully(cnMemoryStream);
                            cnMemoryStream.Close();
                            cnMemoryStream.Dispose();
                            GC.Collect();
                            // Large items in the retry pass are uploaded directly with UploadData.
                            // In the first pass they close the current batch and are then sent as
                            // a batch of their own.
                            if (LargeUpload == true)
                            {
                                if (TrackErrors)
                                {
                                    // Reconnection pattern again. Here the exception is passed to
                                    // Utils.ProcessBackoff when it is a ServiceResponseException,
                                    // and a true result skips the sixty-second wait. The
                                    // reconnection is then tried once more without a catch.
                                    if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                    {
                                        try
                                        {
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress,Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            //check if ex
                                            bool bBackoff = false;
                                            if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                            {
                                                bBackoff = Utils.ProcessBackoff(ex);
                                            }
                                            if (!bBackoff)
                                            {
                                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                            Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                            }
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress,Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                                        
                                    }
                                    // A synchronous upload of this one item. LargeUpload and
                                    // ImportFolder are passed through, and nothing is added to a
                                    // batch.
                                    UploadData(ncCredentials, ewsFolder, cnData, cnMapiMessage, ImportErrors, LargeUpload, TrackErrors, QueuetItem,ImportFolder);
                                }
                                else
                                {
                                    //1st close any existing upload batches
                                    if (ulUploadBatch[cnCurrentGuid].Count > 0)
                                    {
                                        // Blocks this thread in one-second steps while the number
                                        // of uploads in flight is at or above MaxthreadBatch. This
                                        // method only adds entries to CallbackDelegates, so the
                                        // loop ends only when entries are removed somewhere else.
                                        while (CallbackDelegates.Count >= (int)MaxthreadBatch.Value)
                                        {
                                            Thread.Sleep(1000);
                                        }
                                        if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                        {
                                            try
                                            {
                                                dtUploadBackoff = DateTime.Now;
                                                // if its 10 minutes ensure we have a new connection to EWS
                                                esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress,Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                            }
                                            catch (Exception ex)
                                            {
                                                //check if ex
                                                bool bBackoff = false;
                                                if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                                {
                                                    bBackoff = Utils.ProcessBackoff(ex);
                                                }
                                                if (!bBackoff)
                                                {
                                                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                                    Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                                }
                                                dtUploadBackoff = DateTime.Now;
                                                // if its 10 minutes ensure we have a new connection to EWS
                                                esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                            }
                                            
                                            esExchangeServiceBinding.CookieContainer = SharedCookies;
                                        }
                                        Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                        // The first free progress bar is given the batch's byte
                                        // total as its maximum. It is tied to the batch key unless
                                        // one is already tied, and then taken off the free list.
                                        if (freeProgBars.Count > 0)
                                        {
                                            ProgressMax(BatchSize, freeProgBars[0]);
                                            if (!UsedProgBars.ContainsKey(cnCurrentGuid))
                                                UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                            freeProgBars.RemoveAt(0);
                                            
                                        }
                                        UploadBatchDataDelegate BatchUploadDelegate = new UploadBatchDataDelegate(UploadBatchData);
                                        CallbackDelegates.Add(cnCurrentGuid, BatchUploadDelegate);

                                        // BeginInvoke runs UploadBatchData on a thread-pool
                                        // thread, and UploadDataBatchCompleted is called when it
                                        // finishes, with the key as state. The key string is taken
                                        // at the moment of the call, so the reassignment on the
                                        // next line does not change which batch is uploaded.
                                        BatchUploadDelegate.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                        cnCurrentGuid = System.Guid.NewGuid().ToString();
                                        // A new key with an empty list. The large item is added to
                                        // this list next.
                                        ulUploadBatch.Add(cnCurrentGuid, new List<UploadItem>());

                                        BatchSize = 0;
                                    }
                                    // A free progress bar, if there is one, is tied to the new key
                                    // before the large item is added.
                                    if (freeProgBars.Count > 0)
                                    {
                                        ProgressMax(BatchSize, freeProgBars[0]);
                                        if (!UsedProgBars.ContainsKey(cnCurrentGuid))
                                            UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);

                                        freeProgBars.RemoveAt(0);
                                        

                                    }
                                    //open a batch
                                    BatchSize = BatchSize + cnData.Length;
                                    UploadItemType uploadEWSItem = new UploadItemType();
                                    uploadEWSItem.CreateAction = CreateActionType.CreateNew;
                                    uploadEWSItem.Data = cnData;
                                    FolderIdType EWSparentFolder = new FolderIdType();
                                    EWSparentFolder.Id = ewsFolder.Id.UniqueId;
                                    uploadEWSItem.ParentFolderId = EWSparentFolder;
                                    // UploadItem carries the subject and the source entry ID along
                                    // with the EWS request.
                                    UploadItem ulItem = new UploadItem();
                                    ulItem.UploadItemType = uploadEWSItem;
                                    ulItem.Subject = cnMapiMessage.Subject;
                                    ulItem.PSTEntryid = sEntryID;
                                    ulUploadBatch[cnCurrentGuid].Add(ulItem);
                                    // close the batch and upload


                                    Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                    // The single-item batch is sent with the same wait,
                                    // reconnection and dispatch steps as above.
                                    while (CallbackDelegates.Count >= (int)MaxthreadBatch.Value)
                                    {
                                        Thread.Sleep(1000);
                                    }
                                    if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                    {
                                        try
                                        {
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            //check if ex
                                            bool bBackoff = false;
                                            if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                            {
                                                bBackoff = Utils.ProcessBackoff(ex);
                                            }
                                            if (!bBackoff)
                                            {
                                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                                Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                            }
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                                        
                                    }
                                   
                                    UploadBatchDataDelegate UploadDelegate = new UploadBatchDataDelegate(UploadBatchData);
                                    CallbackDelegates.Add(cnCurrentGuid, UploadDelegate);
                                    UploadDelegate.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(), QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                    cnCurrentGuid = System.Guid.NewGuid().ToString();
                                    BatchSize = 0;
                                }
                            }
                            else
                            { // this is a small upload
                                // Small items: the retry pass uploads them directly. The first
                                // pass adds them to the current batch and sends the batch when it
                                // reaches its item or size limit.
                                if (TrackErrors)
                                {
                                    if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                    {
                                        try
                                        {
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            //check if ex
                                            bool bBackoff = false;
                                            if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                            {
                                                bBackoff = Utils.ProcessBackoff(ex);
                                            }
                                            if (!bBackoff)
                                            {
                                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                                Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                            }
                                            dtUploadBackoff = DateTime.Now;
                                            // if its 10 minutes ensure we have a new connection to EWS
                                            esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                                      
                                    }
                                    UploadData(ncCredentials, ewsFolder, cnData, cnMapiMessage, ImportErrors, LargeUpload,TrackErrors, QueuetItem, ImportFolder);
                                }
                                else
                                {
                                    BatchSize = BatchSize + cnData.Length;
                                    UploadItemType uploadEWSItem = new UploadItemType();
                                    uploadEWSItem.CreateAction = CreateActionType.CreateNew;
                                    uploadEWSItem.Data = cnData;
                                    FolderIdType EWSparentFolder = new FolderIdType();
                                    EWSparentFolder.Id = ewsFolder.Id.UniqueId;
                                    uploadEWSItem.ParentFolderId = EWSparentFolder;
                                    UploadItem ulItem = new UploadItem();
                                    ulItem.UploadItemType = uploadEWSItem;
                                    ulItem.Subject = cnMapiMessage.Subject;
                                    ulItem.PSTEntryid = sEntryID;
                                    ulUploadBatch[cnCurrentGuid].Add(ulItem);
                                    // The batch is sent once it holds more than BatchCount items.
                                    // Example: with BatchCount 50 it is sent when the 51st item is
                                    // added.
                                    if (ulUploadBatch[cnCurrentGuid].Count > BatchCount)
                                    {
                                        Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                        // Waits for a free upload slot, then reconnects if needed,
                                        // as before the other batch sends.
                                        while (CallbackDelegates.Count >= (int)MaxthreadBatch.Value)
                                        {
                                            Thread.Sleep(1000);
                                        }

                                        if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                        {
                                            try
                                            {
                                                dtUploadBackoff = DateTime.Now;
                                                // if its 10 minutes ensure we have a new connection to EWS
                                                esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                            }
                                            catch (Exception ex)
                                            {
                                                //check if ex
                                                bool bBackoff = false;
                                                if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                                {
                                                    bBackoff = Utils.ProcessBackoff(ex);
                                                }
                                                if (!bBackoff)
                                                {
                                                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                                    Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                                }
                                                dtUploadBackoff = DateTime.Now;
                                                // if its 10 minutes ensure we have a new connection to EWS
                                                esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                            }
                                            esExchangeServiceBinding.CookieContainer = SharedCookies;
                                           
                                        }

                                        // The progress bar is tied to the key of the batch about
                                        // to be sent. The key changes right after the dispatch.
                                        if (freeProgBars.Count > 0)
                                        {
                                            ProgressMax(BatchSize, freeProgBars[0]);
                                            if (!UsedProgBars.ContainsKey(cnCurrentGuid))
                                                UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                            freeProgBars.RemoveAt(0);


                                        }

                                        UploadBatchDataDelegate UploadDelegate = new UploadBatchDataDelegate(UploadBatchData);
                                        CallbackDelegates.Add(cnCurrentGuid, UploadDelegate);
                                        UploadDelegate.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(), QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                        cnCurrentGuid = System.Guid.NewGuid().ToString();
                                        BatchSize = 0;
                                    }
                                    else
                                    {
                                        // A batch below the item limit is still sent once its
                                        // bytes exceed 4,194,304 (4 × 1024 × 1024). Example: three
                                        // items of 1,500,000 bytes make 4,500,000, so the batch
                                        // goes out after the third item.
                                        if (BatchSize > 4194304)
                                        {
                                            Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                            // Same slot wait, reconnection check, progress-bar
                                            // setup and dispatch as for the item-count limit.
                                            while (CallbackDelegates.Count >= (int)MaxthreadBatch.Value)
                                            {
                                                Thread.Sleep(1000);
                                            }
                                            if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                                            {
                                                try
                                                {
                                                    dtUploadBackoff = DateTime.Now;
                                                    // if its 10 minutes ensure we have a new connection to EWS
                                                    esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                    ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                                }
                                                catch (Exception ex)
                                                {
                                                    //check if ex
                                                    bool bBackoff = false;
                                                    if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                                                    {
                                                        bBackoff = Utils.ProcessBackoff(ex);
                                                    }
                                                    if (!bBackoff)
                                                    {
                                                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                                        Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                                                    }
                                                    dtUploadBackoff = DateTime.Now;
                                                    // if its 10 minutes ensure we have a new connection to EWS
                                                    esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                                    esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                                    ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                                }
                                                esExchangeServiceBinding.CookieContainer = SharedCookies;
                                                
                                            }
                                            if (freeProgBars.Count > 0)
                                            {
                                                ProgressMax(BatchSize, freeProgBars[0]);
                                                if (!UsedProgBars.ContainsKey(cnCurrentGuid))
                                                    UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                                freeProgBars.RemoveAt(0);


                                            }
                                            UploadBatchDataDelegate UploadDelegate = new UploadBatchDataDelegate(UploadBatchData);
                                            CallbackDelegates.Add(cnCurrentGuid, UploadDelegate);
                                            UploadDelegate.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(), QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                            cnCurrentGuid = System.Guid.NewGuid().ToString();
                                            BatchSize = 0;


                                        }

                                    }

                                }
                            }

                            // The byte array is not needed once it has been uploaded or added to a
                            // batch.
                            cnData = null;    



                            Marshal.FinalReleaseComObject(cnMapiMessage);
                            cnMapiMessage = null;
                            GC.Collect();
                        }
                        else
                        {
                            //Oversize but we will try to export it
                            if (TrackErrors)
                            {
                                try
                                {
                                    if (!DontExportOverSize.Checked)
                                    {
                                        // The oversize item is opened from the source store by
                                        // entry ID and written out unchanged, with no address
                                        // rewrite.
                                        RDOMail cnMapiMessage = rdRDOSession.GetMessageFromID(sEntryID);

                                        //move it to the specified oversize directory
                                        string OverSizeMessage;
                                        // PSTOverSizeDirectory is used when it is not empty.
                                        // Otherwise OverSizeDirectory is used, and the file always
                                        // gets a new GUID name.
                                        if(PSTOverSizeDirectory =="")
                                            OverSizeMessage = OverSizeDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";
                                        else // use the per pst message location if it is specified
                                            OverSizeMessage = PSTOverSizeDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";

                                        Utils.DebugLog("Saving Message to OverSize Directory - " + OverSizeMessage, false);

                                        cnMapiMessage.SaveAs(OverSizeMessage, 9);
                                        Marshal.FinalReleaseComObject(cnMapiMessage);
                                        GC.Collect();
                                    }
                                }
                                catch
                                {
                                    // An export failure is only logged and counted in errorCount,
                                    // and the loop goes on to the next row.
                                    Utils.DebugLog("***** Error processing OverSize Message *****", false);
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
                        if (TrackErrors == false)
                        {
                            // Duplicates are logged only in the first pass, to keep the retry log
                            // short.
                            Utils.DebugLog("Skipping Message Exists ", false);
                        }
                    }
                catch (Exception ex)
                {
                   // Any exception from an item ends up here, and the loop goes on to the next
                   // row. In the retry pass, errorCount is incremented and the original message is
                   // saved to ImportErrors.
                   Utils.DebugLog("Error proccessing message : " + ex.Message, false);
                    if (TrackErrors)
                   {
                       errorCount++;
                        // The ImportErrors directory is created on first use, before the failed
                        // message is saved.
                        if (!Directory.Exists(ImportErrors))
                            Directory.CreateDirectory(ImportErrors);
                        try
                        {
                            if (adoItems.Fields["EntryID"] != null)
                            {
                                // The message is opened again with the EntryID column, even for
                                // Exchange sources whose upload ID came from the 0x66700102
                                // column. It is saved under a new GUID name.
                                string EntryId = (string)adoItems.Fields["EntryID"].Value;
                                string filename = ImportErrors + "\\" + System.Guid.NewGuid().ToString() + ".msg";

                                RDOMail msg = rdRDOSession.GetMessageFromID(EntryId);
                                msg.SaveAs(filename, 9);
                                Utils.DebugLog("Message with error " + msg.Subject + " : filename " + filename, false);
                                Marshal.FinalReleaseComObject(msg);
                                GC.Collect();
                            }
                        }
                        catch { }
                    }

                }

                finally
                {
                    // Runs for every row, whether it succeeded, failed, was skipped or hit the
                    // licence break, so the loop always moves forward.
                    adoItems.MoveNext();
                    // When DebugVer is set, every 1000th counted item forces a collection and logs
                    // the private memory size of the process.
                    if (DebugVer && i % 1000 == 0)
                    {
                        GC.Collect();
                        Process CurrentProc = Process.GetCurrentProcess();
                        Utils.DebugLog("%%%%% - Debug Memory : " + CurrentProc.PrivateMemorySize64.ToString(), false);

                    }
                }
            }


            // After the loop, any items still in the current batch are sent. The ContainsKey test
            // is needed because the last dispatch may have left the key without a list.
            if (ulUploadBatch.ContainsKey(cnCurrentGuid) && ulUploadBatch[cnCurrentGuid].Count > 0)
            {
                Utils.DebugLog("....Large Batch Upload in Progress....", false);
                // Same slot wait, reconnection check, progress-bar setup and dispatch as the sends
                // inside the loop.
                while (CallbackDelegates.Count >= (int)MaxthreadBatch.Value)
                {
                    Thread.Sleep(1000);
                }
                if (dtUploadBackoff < DateTime.Now.AddMinutes(-10))
                {
                    try
                    {
                        dtUploadBackoff = DateTime.Now;
                        // if its 10 minutes ensure we have a new connection to EWS
                        esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                    }
                    catch (Exception ex)
                    {
                        //check if ex
                        bool bBackoff = false;
                        if (ex is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                        {
                            bBackoff = Utils.ProcessBackoff(ex);
                        }
                        if (!bBackoff)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                            Thread.Sleep(60000); // wait for a minute so EX goes pop in the head
                        }
                        dtUploadBackoff = DateTime.Now;
                        // if its 10 minutes ensure we have a new connection to EWS
                        esExchangeService = EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                        ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                    }
                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                    
                }
                if (freeProgBars.Count > 0)
                {
                    ProgressMax(BatchSize, freeProgBars[0]);
                    if (!UsedProgBars.ContainsKey(cnCurrentGuid))
                        UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                    freeProgBars.RemoveAt(0);


                }

                UploadBatchDataDelegate UploadDelegate = new UploadBatchDataDelegate(UploadBatchData);
                CallbackDelegates.Add(cnCurrentGuid, UploadDelegate);
                UploadDelegate.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(), QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                cnCurrentGuid = System.Guid.NewGuid().ToString();
                BatchSize = 0;
            }
            // Deletes every file in WorkingDirectory, not only this method's scratch .msg. Files
            // that can't be deleted are left in place and the error is ignored.
            foreach (string strOldFile in Directory.GetFiles(WorkingDirectory))
            {
                try
                {
                    File.Delete(strOldFile);
                }
                catch
                { }
            }


            // For Office365Version 15 or above with a contacts folder as the destination,
            // FixContactsDisplayName runs on that folder. Batches dispatched with BeginInvoke may
            // still be running at this point.
            if (Office365Version >= 15)
            {
                if (ewsFolder is ContactsFolder)
                    EWSUtils.FixContactsDisplayName((ContactsFolder)ewsFolder);
            }

            // The temp folder is removed from the temp store only when it was created, along with
            // any item left in it.
            if (TempRDOFolder != null)
                TempRDOFolder.Delete();

        }
    }
}    
