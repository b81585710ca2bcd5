/*
 * Copies the items of one local Redemption folder into an Exchange folder through EWS, reading one
 * row of a MAPI table query at a time. Each row whose ID is missing from the target, or whose
 * source copy is newer, goes through the same steps: it is saved to a scratch .msg file and
 * reopened, stamped with its source ID, optionally moved from EX to SMTP addresses, and serialised
 * into one byte array by the RDOUtils helpers. With TrackErrors set, that array is uploaded at
 * once through UploadData. Otherwise it is queued in the ulUploadBatch list keyed by cnCurrentGuid
 * and sent to UploadBatchData on a background delegate. The batch key, BatchSize,
 * CallbackDelegates, the progress bar lists and the exAddressList cache are form fields shared
 * with those uploads and across calls. After the last row, the open batch is flushed, a delete
 * pass may run through SyncDeleteItems, and the working folder is emptied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using Redemption;


namespace NorraDor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Walks every row of cnCurrentFolder and brings the target EWS folder in line with it.
        /// cnCurrentItemHash maps a source ID to the EWS Item already in the target. Exchange picks
        /// which column supplies that ID. TrackErrors, which the logs call a retry, changes three
        /// things: uploads become synchronous, progress accounting is skipped, and failing messages
        /// are saved into the ImportErrors folder. ewsFolder and esExchangeService are value
        /// parameters that are reassigned when the connection is refreshed, so the caller's own
        /// references keep pointing at the old objects.
        /// </summary>
        private void SyncItems(NetworkCredential ncCredentials, Folder ewsFolder, Hashtable cnCurrentItemHash, RDOFolder cnCurrentFolder, RDOSession rdRDOSession, string ImportErrors, EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, ExchangeService esExchangeService, bool TrackErrors, ImportQueueItem QueuetItem, bool Exchange)
        {
            // iterate though the items looking for sync differences
            DateTime AppStarted=DateTime.Now;
            // keepitems collects the ID of each row reached, and its count is later compared with
            // rowsReached. Hashtable.Add throws on a repeated key, so a second row with the same
            // ID goes to the error handler and the two counts then differ.
            Hashtable keepitems = new Hashtable();

            // Opens a fresh batch. Each batch is a list in ulUploadBatch under its own GUID key,
            // and the background upload is later given that key to find its items.
            cnCurrentGuid = Guid.NewGuid().ToString();
            ulUploadBatch.Add(cnCurrentGuid, new List<Custom_Objects.UploadItem>());

            // Returns one row per item in the folder. The row holds the local EntryId, the tagged
            // property column used as the ID in Exchange mode, and the fields used for logging,
            // progress and the newer-than check.
            ADODB.Recordset rsLocalRecordSet = (ADODB.Recordset)cnCurrentFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size,LastModificationTime from Folder");
            // One scratch .msg path is reused for every item. It gets a new GUID name only when
            // the old file cannot be deleted.
            string workingMsg = WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";

            // j counts rows started and serves only the unlicensed limit. rowsReached is
            // incremented in the finally block, so it also counts rows that threw or hit the
            // limit.
            int j = 0;
            int rowsReached = 0;
            
            while (!rsLocalRecordSet.EOF)
            {
                try
                {
                    // Resetting AppStarted before the rebuild means a failing refresh is not tried
                    // again on every following row. A new ExchangeService is built, its URL is
                    // copied to the proxy binding, and the folder is rebound by its ID so that
                    // later calls use the new connection.
                    if (AppStarted < DateTime.Now.AddMinutes(-10))
                    {
                        try
                        {
                            AppStarted = DateTime.Now;
                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                            ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged as throttling. The code waits 60,000 ms (one
                            // minute) and tries once more. A second failure is not caught here; it
                            // reaches the row's error handler, which abandons this row and moves
                            // on.
                            Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge : " + ex.Message, false);
                            System.Threading.Thread.Sleep(60000);
                            AppStarted = DateTime.Now;
                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                        }
                        // The proxy binding is given the form's shared cookie container again
                        // after every rebuild.
                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                    }
                    // Without a licence, processing stops after 15 rows. The trailing batch flush
                    // still runs afterwards; the delete step does not.
                    if (!IsLicenced && j >= 15)
                    {
                        // break still runs the finally block, so the 16th row is counted in
                        // rowsReached without adding a key. That leaves 16 rows reached against 15
                        // recorded IDs.
                        break;
                    }
                    j++;




                    // Several send branches below replace cnCurrentGuid without creating a list
                    // for the new key. The list is therefore created here, before this row can add
                    // to it.
                    if (!ulUploadBatch.ContainsKey(cnCurrentGuid))
                    {
                        ulUploadBatch.Add(cnCurrentGuid, new List<Custom_Objects.UploadItem>());
                    }


                    // sizeKb only feeds the log text. It is Size divided by BUFFER_SIZE with
                    // integer division, and stays empty when the column is not an int.
                    string sizeKb = "";
                    if (rsLocalRecordSet.Fields["Size"].Value != null && rsLocalRecordSet.Fields["Size"].Value is int)
                    {
                        sizeKb = ((int)rsLocalRecordSet.Fields["Size"].Value / BUFFER_SIZE).ToString();
                    }
                    // Progress grows by the same quotient and stops growing once
                    // pstProccessedSized reaches pstTotalSize. A retry pass does not add to it.
                    if (pstProccessedSized < pstTotalSize && rsLocalRecordSet.Fields["Size"].Value != null && rsLocalRecordSet.Fields["Size"].Value is int && !TrackErrors)
                    {
                        pstProccessedSized += (int)rsLocalRecordSet.Fields["Size"].Value / BUFFER_SIZE;
                    }
                    // A missing or non-string subject, like a missing received time, becomes an
                    // empty string. Both values only feed the log lines.
                    string subject = "";
                    if (rsLocalRecordSet.Fields["Subject"].Value != null)
                    {
                        object objSubject = rsLocalRecordSet.Fields["Subject"].Value;
                        if (objSubject is string)
                        {
                            subject = (string)objSubject;
                        }
                    }

                    // In Exchange mode the ID comes from the tagged property column instead of
                    // EntryId. When the chosen column is null, the ID stays an empty string.
                    string entryId = "";
                    if (Exchange)
                    {
                        if (rsLocalRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value != null)
                        {
                            entryId = (string)rsLocalRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value;
                        }
                    }
                    else
                    {
                        if (rsLocalRecordSet.Fields["EntryId"].Value != null)
                        {
                            entryId = (string)rsLocalRecordSet.Fields["EntryID"].Value;
                        }
                    }

                    


                    // The ID is recorded before any copy or upload work. A row that fails later
                    // still counts as present in the source for the delete step.
                    keepitems.Add(entryId, 0);
                    string receivedTime = "";
                    if (rsLocalRecordSet.Fields["ReceivedTime"].Value != null)
                    {
                        object objReceivedTime = rsLocalRecordSet.Fields["ReceivedTime"].Value;
                        if(objReceivedTime is DateTime)
                        {
                            receivedTime = ((DateTime)objReceivedTime).ToString();
                        }
                    }

                    if (!TrackErrors)
                    {
                        Utils.DebugLog("Processing Message " + receivedTime + "   " + subject + " Size : " + sizeKb + " KB", false);
                    }
                    // cnCurrentItemHash is looked up with the same source ID that was chosen
                    // above.
                    bool itemExists = cnCurrentItemHash.Contains(entryId);



                    // If the source was modified after the target item, the target copy is
                    // soft-deleted and the row is treated as new, so it is uploaded again. Casting
                    // an empty LastModificationTime to DateTime throws, which sends the row to the
                    // error handler.
                    if (itemExists && (DateTime)(rsLocalRecordSet.Fields["LastModificationTime"].Value) > ((Item)cnCurrentItemHash[entryId]).LastModifiedTime)
                    {
                        ((Item)cnCurrentItemHash[entryId]).Delete(DeleteMode.SoftDelete);
                        Utils.DebugLog("Deleted Older Item from Mailbox", false);
                        itemExists = false;
                    }

                    // From here on, the row is either missing from the target or stale there, and
                    // it is copied and uploaded.
                    if (!(itemExists))
                    {
                        if (TrackErrors)
                        {
                            Utils.DebugLog("Retry Processing Message " + receivedTime + "   " + subject + " Size : " + sizeKb + " KB", false);
                        }
                        RDOMail msgMail = null;
                        msgMail = rdRDOSession.GetMessageFromID(entryId);

                        // UploadLength, UploadLengthString and secureUpload are scratch values for
                        // the block writes further down.
                        int UploadLength = 0;
                        string UploadLengthString = "";
                        byte[] secureUpload = null;
                        bool Large = false;

                        // Items over 2,097,152 bytes (2 MiB) take the Large path. That path sends
                        // each such item on its own rather than adding it to a mixed batch.
                        if (msgMail.Size > 2097152)
                        {
                            Large = true;
                            Utils.DebugLog("....Large Upload in Progress....", false);
                        }

                        // A file left over from the previous item is removed first. If it is
                        // locked, the method switches to a new GUID name, and later rows keep
                        // using that name.
                        if (File.Exists(workingMsg))
                        {
                            try
                            {
                                File.Delete(workingMsg);
                            }
                            catch
                            {
                                workingMsg = WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                            }
                        }

                        // The source is saved to the scratch file, and its COM object is released
                        // and collected before the file is opened again. All later edits are made
                        // on the file copy, not on the source item.
                        msgMail.SaveAs(workingMsg, Type: 9);
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(msgMail);

                        msgMail = null;
                        GC.Collect();

                        // Opening the file is tried twice, with a one-second pause in between. A
                        // second failure is logged and raised as a generic exception, which the
                        // row's error handler catches.
                        try 
                        {
                            msgMail = rdRDOSession.GetMessageFromMsgFile(workingMsg, false);

                        }
                        catch 
                        {
                            System.Threading.Thread.Sleep(1000);
                            try
                            {
                                msgMail = rdRDOSession.GetMessageFromMsgFile(workingMsg, false);

                            }
                            catch (Exception ex2)
                            {
                                Utils.DebugLog("File Error " + workingMsg + " " + ex2.Message, false);
                                throw new Exception("File error");
                            }
                        }


                        // Stamps the source ID into a named property on the copy, so the uploaded
                        // item carries the ID it came from.
                        msgMail.set_Fields("http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/pstImportEntryID", entryId);

                        // Read receipt requests are cleared through both the property and the raw
                        // tag. Any failure here is only logged, and the item still goes on.
                        try
                        {
                            if (msgMail.ReadReceiptRequested)
                            {
                                msgMail.ReadReceiptRequested = false; 
                            }
                            object oMsg = msgMail.get_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B");
                            if (oMsg is bool && (bool) oMsg )
                            {
                                msgMail.set_Fields("http://schemas.microsoft.com/mapi/proptag/0x0C06000B", false);
                            }
                            oMsg = null;
                        }
                        catch (Exception ex5)
                        {
                            Utils.DebugLog("error with read recipients" + ex5.Message + "", false);
                        }

                        // Address rewriting runs only when the queue item asks for it. The empty
                        // catch at the end swallows any exception in this block, so a failure part
                        // way leaves the earlier changes in place and the item is still saved and
                        // uploaded.
                        if (QueuetItem.useAddressReWrite)
                        {
                            try
                            {
                                // Rewrites each recipient whose field 805437470 reads EX and whose
                                // field 972947486 is non-empty. Field 805437470 becomes SMTP,
                                // field 805503006 takes the 972947486 value, and fresh one-off
                                // entry IDs are built from the name and the new address.
                                foreach (RDORecipient rec in msgMail.Recipients)
                                {

                                    object AdEntry = rec.get_Fields(805437470);
                                    if (AdEntry != null && (string)AdEntry == "EX")
                                    {
                                        object SMTPEntry = rec.get_Fields(972947486);

                                        if (SMTPEntry != null && (string)SMTPEntry != "")
                                        {
                                            // exAddressList is a form field, so entries cached
                                            // here persist across items and calls. Keys are the
                                            // lower-cased old value, and the sender fields below
                                            // reuse these entries without a lookup.
                                            if (QueuetItem.useAddressReWrite && !exAddressList.ContainsKey(((string)rec.get_Fields(805503006)).ToLower()))
                                            {
                                                exAddressList.Add(((string)rec.get_Fields(805503006)).ToLower(), (string)SMTPEntry);
                                            }
                                            rec.set_Fields(805437470, "SMTP");
                                            rec.set_Fields(805503006, SMTPEntry);
                                            rec.set_Fields(268370178, rdRDOSession.CreateOneOffEntryID(rec.Name, "SMTP", rec.Address, false, false));
                                            // The second one-off ID field is rewritten only when
                                            // the recipient already carries it.
                                            if (rec.get_Fields(1610023170) != null)
                                            {
                                                rec.set_Fields(1610023170, rdRDOSession.CreateOneOffEntryID(rec.Name, "SMTP", rec.Address, false, false));
                                            }

                                            // The message is saved after each recipient that was
                                            // changed.
                                            msgMail.Save();
                                        }
                                    }
                                }

                                // Update Sender Address if from AD
                                if (msgMail.SenderEmailType == "EX")
                                {
                                    // Lookup order is the cached map first, then a name lookup
                                    // through the folder's current EWS service. A null result is
                                    // not cached, so the same name is resolved again for the next
                                    // item. An empty result is cached but changes nothing. Only a
                                    // non-empty address switches the sender to SMTP and clears its
                                    // entry ID.
                                    string cbAddress = "";
                                    if (exAddressList.ContainsKey(msgMail.SenderEmailAddress.ToLower()))
                                    {
                                        cbAddress = exAddressList[msgMail.SenderEmailAddress.ToLower()];
                                    }
                                    else
                                    {
                                        cbAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, msgMail.SenderName);
                                        if (cbAddress != null)
                                        {
                                            exAddressList.Add(msgMail.SenderEmailAddress.ToLower(), cbAddress);
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(cbAddress))
                                    {
                                        msgMail.SenderEmailType = "SMTP";
                                        msgMail.SenderEmailAddress = cbAddress;
                                        msgMail.SenderEntryID = null;
                                    }
                                }

                                // Update Send On Behalf Of Address if from AD
                                if (msgMail.SentOnBehalfOfEmailType == "EX")
                                {
                                    // Same order and rules as for the sender: check the cache,
                                    // then do an EWS lookup on SentOnBehalfOfName.
                                    string cbAddress = "";
                                    if (exAddressList.ContainsKey(msgMail.SentOnBehalfOfEmailAddress.ToLower()))
                                    {
                                        cbAddress = exAddressList[msgMail.SentOnBehalfOfEmailAddress.ToLower()];
                                    }
                                    else
                                    {
                                        cbAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, msgMail.SentOnBehalfOfName);
                                        if (cbAddress != null)
                                        {
                                            exAddressList.Add(msgMail.SentOnBehalfOfEmailAddress.ToLower(), cbAddress);
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(cbAddress))
                                    {
                                        msgMail.SentOnBehalfOfEmailType = "SMTP";
                                        msgMail.SentOnBehalfOfEmailAddress = cbAddress;
                                        msgMail.SentOnBehalfOfEntryID = null;
                                    }
                                }

                                // Same rewrite applied to the field trio 7667743, 7733279 and
                                // 4129026. It is resolved through ReceivedByName when the
                                // lower-cased 7733279 value is not yet cached.
                                object addressType = msgMail.get_Fields(7667743);
                                if (addressType != null && (string)addressType == "EX")
                                {
                                    string cbAddress = "";
                                    if (exAddressList.ContainsKey(((string)msgMail.get_Fields(7733279)).ToLower()))
                                    {
                                        cbAddress = exAddressList[((string)msgMail.get_Fields(7733279)).ToLower()];
                                    }
                                    else
                                    {
                                        cbAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, msgMail.ReceivedByName);
                                        if (cbAddress != null)
                                        {
                                            exAddressList.Add(((string)msgMail.get_Fields(7733279)).ToLower(), cbAddress);
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(cbAddress))
                                    {
                                        msgMail.set_Fields(7667743, "SMTP");
                                        msgMail.set_Fields(7733279, cbAddress);
                                        msgMail.set_Fields(4129026, null);
                                    }
                                }

                                // Same rewrite again for 7798815, 7864351 and 4391170, resolved
                                // through ReceivedOnBehalfOfName.
                                addressType = msgMail.get_Fields(7798815);
                                if (addressType != null && (string)addressType == "EX")
                                {
                                    string cbAddress = "";
                                    if (exAddressList.ContainsKey(((string)msgMail.get_Fields(7864351)).ToLower()))
                                    {
                                        cbAddress = exAddressList[((string)msgMail.get_Fields(7864351)).ToLower()];
                                    }
                                    else
                                    {
                                        cbAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, msgMail.ReceivedOnBehalfOfName);
                                        if (cbAddress != null)
                                        {
                                            exAddressList.Add(((string)msgMail.get_Fields(7864351)).ToLower(), cbAddress);
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(cbAddress))
                                    {
                                        msgMail.set_Fields(7798815, "SMTP");
                                        msgMail.set_Fields(7864351, cbAddress);
                                        msgMail.set_Fields(4391170, null);
                                    }
                                }

                                if (QueuetItem.useAddressReWrite)
                                {
                                    // For a contact, each of the three e-mail slots of type EX is
                                    // changed only when its lower-cased address is a key of
                                    // exMappings. The slot then takes the mapped SMTPAddress.
                                    if (msgMail.MessageClass == "IPM.Contact")
                                    {
                                        RDOContactItem conItem = (RDOContactItem)msgMail;

                                        if (conItem.Email1AddressType != null && conItem.Email1AddressType == "EX" && exMappings.ContainsKey(conItem.Email1Address.ToLower()))
                                        {
                                            conItem.Email1AddressType = "SMTP";
                                            conItem.Email1Address = exMappings[conItem.Email1Address.ToLower()].SMTPAddress;
                                        }

                                        if (conItem.Email2AddressType != null && conItem.Email2AddressType == "EX" && exMappings.ContainsKey(conItem.Email2Address.ToLower()))
                                        {
                                            conItem.Email2AddressType = "SMTP";
                                            conItem.Email2Address = exMappings[conItem.Email2Address.ToLower()].SMTPAddress;
                                        }

                                        if (conItem.Email3AddressType != null && conItem.Email3AddressType == "EX" && exMappings.ContainsKey(conItem.Email3Address.ToLower()))
                                        {
                                            conItem.Email3AddressType = "SMTP";
                                            conItem.Email3Address = exMappings[conItem.Email3Address.ToLower()].SMTPAddress;
                                        }
                                    }


                                    // For a distribution list, one-off members are recorded by
                                    // address before UpdateMembers, with the first name kept on
                                    // repeats. Any recorded address missing from Members
                                    // afterwards is added back as an SMTP member, and the list is
                                    // saved. Example: one-offs a and b, and after the update
                                    // Members holds only a, so b is added again.
                                    if (msgMail.MessageClass == "IPM.DistList")
                                    {
                                        var oneoffs = new Dictionary<string, string>();
                                        var DistList = (RDODistListItem)msgMail;

                                        foreach (RDOAddressEntry recipient in DistList.OneOffMembers)
                                        {
                                            if (!oneoffs.ContainsKey(recipient.Address))
                                                oneoffs.Add(recipient.Address, recipient.Name);
                                        }
                                        DistList.UpdateMembers(true, false, false);

                                        var exMembers = new Dictionary<string, string>();

                                        if (DistList.Members != null)
                                        {
                                            foreach (RDOAddressEntry member in DistList.Members)
                                            {
                                                if (!exMembers.ContainsKey(member.Address))
                                                    exMembers.Add(member.Address, member.Name);
                                            }
                                        }

                                        foreach (string curAddress in oneoffs.Keys)
                                        {
                                            if (!exMembers.ContainsKey(curAddress))
                                            {
                                                DistList.AddMemberEx(oneoffs[curAddress], curAddress, "SMTP");
                                            }
                                        }

                                        DistList.Save();
                                    }

                                }



                            }
                            catch
                            {
                                
                            }
                           
                            
                        }

                        // Persists all edits to the copy before it is serialised.
                        msgMail.Save();

                        // The cap is compared with the length of the pending hex string in
                        // characters. It decides when that text is carried into the next step and
                        // when it is written out as a block.
                        int max_secure_peek_buffer = 63360;

                        // temp collects the serialised item: the fixed leading bytes, then the
                        // output of the message, recipient and attachment helpers, in that order.
                        MemoryStream temp = new MemoryStream();


                        byte[] bvalue = NorraDor.Utilities.Utils.StringToByteArray("010000000800000000000000010000000300000018000000010000000703020000000000c000000000000046002400800400000006000000010ee1803800");
                        temp.Write(bvalue, 0, bvalue.Length);
                        string legacyExchangeDN = "";
                        // ProcessMessage is given the stream and an empty string, and
                        // SinglePropErrors passes the form's checkbox state through. It returns a
                        // hex string, which this method either extends with a marker or writes out
                        // as a block.
                        legacyExchangeDN = NorraDor.RedemptionCode.RDOUtils.ProcessMessage(msgMail, temp, legacyExchangeDN, SinglePropErrors.Checked);
                        // Example: 63,352 pending characters plus 8 gives 63,360, which is within
                        // the cap, so the marker is appended and the text carries on to the
                        // recipient step. At 63,353 the text is written out now, and the marker
                        // starts a new string.
                        if (legacyExchangeDN.Length + 8 <= max_secure_peek_buffer)
                        {
                            legacyExchangeDN += "030016400d00120e";
                        }
                        else
                        {
                            // A block is 02000000, then the byte count (hex length divided by 2)
                            // as eight hex digits with the byte pairs reversed, then the pending
                            // hex. Example: 140,000 characters give 70,000 bytes, which is
                            // 00011170 and is written as 70110100.
                            string blockHeader = "02000000";
                            UploadLength = legacyExchangeDN.Length / 2;
                            UploadLengthString = UploadLength.ToString("X8");
                            UploadLengthString = UploadLengthString.Substring(6, 2) + UploadLengthString.Substring(4, 2) + UploadLengthString.Substring(2, 2) + UploadLengthString.Substring(0, 2);
                            secureUpload = NorraDor.Utilities.Utils.StringToByteArray(blockHeader + UploadLengthString + legacyExchangeDN);
                            temp.Write(secureUpload, 0, secureUpload.Length);
                            // The buffers are dropped and a collection is forced so that a large
                            // block does not stay in memory during the next steps.
                            secureUpload = null;
                            legacyExchangeDN = "";
                            GC.Collect();

                            // After a block write, the marker alone becomes the pending text for
                            // the recipient step.
                            legacyExchangeDN = "030016400d00120e";
                        }

                        // A message with no recipients skips ProcessRecipients, and the pending
                        // string passes on unchanged.
                        if (msgMail.Recipients.Count > 0)
                        {
                            legacyExchangeDN = NorraDor.RedemptionCode.RDOUtils.ProcessRecipients(msgMail, temp, legacyExchangeDN, SinglePropErrors.Checked);
                        }


                        // Same cap and block rule as above, this time ending with the second
                        // marker before the attachments.
                        if (legacyExchangeDN.Length + 8 <= max_secure_peek_buffer)
                        {
                            legacyExchangeDN += "030016400d00130e";
                        }
                        else
                        {
                            string blockHeader = "02000000";
                            UploadLength = legacyExchangeDN.Length / 2;
                            UploadLengthString = UploadLength.ToString("X8");
                            UploadLengthString = UploadLengthString.Substring(6, 2) + UploadLengthString.Substring(4, 2) + UploadLengthString.Substring(2, 2) + UploadLengthString.Substring(0, 2);
                            secureUpload = NorraDor.Utilities.Utils.StringToByteArray(blockHeader + UploadLengthString + legacyExchangeDN);
                            temp.Write(secureUpload, 0, secureUpload.Length);
                            secureUpload = null;
                            legacyExchangeDN = "";
                            GC.Collect();

                            legacyExchangeDN = "030016400d00130e";
                        }


                        // ProcessAttachments receives the pending string, the working directory
                        // and the scratch file name. Nothing is read back from it here, so any
                        // remaining pending text reaches temp only through that call.
                        NorraDor.RedemptionCode.RDOUtils.ProcessAttachments(msgMail, temp, legacyExchangeDN, WorkingDirectory, SinglePropErrors.Checked,workingMsg,QueuetItem);
                        GC.Collect();

                        // The stream is rewound and copied into Tbytes. Every upload path below
                        // sends that array.
                        temp.Position = 0;

                        byte[] Tbytes = Utils.ReadFully(temp);

                        temp.Close();
                        temp.Dispose();

                        GC.Collect();

                        // There are four upload paths. With TrackErrors, a large item and a normal
                        // item are both uploaded at once through UploadData. Without it, a large
                        // item is sent as its own batch, and a normal item joins the open batch,
                        // which is sent once it passes BatchCount items or 4,194,304 bytes (4
                        // MiB).
                        if (Large)
                        {
                            if (TrackErrors)
                            {
                                // Uses the same ten-minute rebuild and one-minute retry as the top
                                // of the loop, so the direct upload runs on a fresh binding.
                                if (AppStarted < DateTime.Now.AddMinutes(-10))
                                {
                                    try
                                    {
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge : " + ex.Message, false);
                                        System.Threading.Thread.Sleep(60000);
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                                }
                                // Uploads this item at once on the current thread, passing the
                                // message object and the Large flag along with the bytes.
                                UploadData(ncCredentials, ewsFolder, Tbytes, msgMail, ImportErrors, Large, TrackErrors,QueuetItem, null);
                            }
                            else
                            {
                                // udd is reused for both sends in this branch: the flush of older
                                // items and the single-item batch.
                                MainForm.UploadBatchDataDelegate udd = null;
                                
                                

                                // Items already queued are flushed as their own batch first, so
                                // the large item is never combined with smaller ones.
                                if (ulUploadBatch[cnCurrentGuid].Count > 0)
                                {
                                    Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                    // Polls once a second until fewer than MaxthreadBatch batches
                                    // are registered in CallbackDelegates. Nothing here removes
                                    // entries, so the wait ends only as running batches leave that
                                    // table.
                                    while (CallbackDelegates.Count >= Convert.ToInt32(this.MaxthreadBatch.Value))
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    // A free progress bar, if there is one, is sized to BatchSize
                                    // and tied to the batch key in UsedProgBars. A batch can also
                                    // run without a bar.
                                    if (freeProgBars.Count > 0)
                                    {
                                        ProgressMax(BatchSize, freeProgBars[0]);
                                        UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                        freeProgBars.RemoveAt(0);
                                    }

                                    udd = new MainForm.UploadBatchDataDelegate(this.UploadBatchData);



                                    // The delegate is registered under its batch key before
                                    // BeginInvoke, so the thread limit counts it from the moment
                                    // it starts.
                                    CallbackDelegates.Add(cnCurrentGuid, udd);
                                    if (AppStarted < DateTime.Now.AddMinutes(-10))
                                    {
                                        try
                                        {
                                            AppStarted = DateTime.Now;
                                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge : " + ex.Message, false);
                                            System.Threading.Thread.Sleep(60000);
                                            AppStarted = DateTime.Now;
                                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                                    }

                                    // BeginInvoke runs UploadBatchData on a thread pool thread
                                    // with the batch key, and the same key is the callback state
                                    // for UploadDataBatchCompleted. cnCurrentGuid is replaced only
                                    // afterwards, so the old list stays under its key for the
                                    // running upload and new items go to a new list.
                                    udd.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                    cnCurrentGuid = Guid.NewGuid().ToString();
                                    ulUploadBatch.Add(cnCurrentGuid, new List<Custom_Objects.UploadItem>());
                                    BatchSize = 0;
                                }

                                if (freeProgBars.Count > 0)
                                {
                                    ProgressMax(BatchSize, freeProgBars[0]);
                                    UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                    freeProgBars.RemoveAt(0);
                                }
                                // The large item becomes the only member of the fresh batch.
                                BatchSize += Tbytes.Length;

                                // Each queued item is an EWS UploadItem with CreateNew, the
                                // serialised bytes and the target folder's unique ID. The wrapper
                                // also keeps the subject and source ID for the batch upload.
                                NorraDor.EWSProxy.UploadItemType oiuploadItemType = new NorraDor.EWSProxy.UploadItemType();

                                oiuploadItemType.CreateAction = NorraDor.EWSProxy.CreateActionType.CreateNew;
                                oiuploadItemType.Data = Tbytes;


                                NorraDor.EWSProxy.FolderIdType pfIdType = new NorraDor.EWSProxy.FolderIdType();
                                pfIdType.Id = ewsFolder.Id.UniqueId;

                                oiuploadItemType.ParentFolderId = pfIdType;

                                NorraDor.Custom_Objects.UploadItem oiitem = new NorraDor.Custom_Objects.UploadItem();

                                oiitem.UploadItemType = oiuploadItemType;
                                oiitem.Subject = msgMail.Subject;
                                oiitem.PSTEntryid = entryId;

                                ulUploadBatch[cnCurrentGuid].Add(oiitem);
                                Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                // The single-item batch is sent at once, with the same wait,
                                // refresh and BeginInvoke steps. No list is created for the new
                                // key here; the top of the loop makes it on the next row.
                                while (CallbackDelegates.Count >= Convert.ToInt32(this.MaxthreadBatch.Value))
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                
                                udd = new MainForm.UploadBatchDataDelegate(this.UploadBatchData);
                                CallbackDelegates.Add(cnCurrentGuid, udd);
                                if (AppStarted < DateTime.Now.AddMinutes(-10))
                                {
                                    try
                                    {
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge: " + ex.Message, false);
                                        System.Threading.Thread.Sleep(60000);
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                                }

                                udd.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                cnCurrentGuid = Guid.NewGuid().ToString();
                                BatchSize = 0;
                            }
                        }
                        else
                        {
                            // In a retry, a small item is also uploaded at once, after the same
                            // ten-minute refresh check.
                            if (TrackErrors)
                            {
                                if (AppStarted < DateTime.Now.AddMinutes(-10))
                                {
                                    try
                                    {
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    catch (Exception ex)
                                    {
                                        Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge: " + ex.Message, false);
                                        System.Threading.Thread.Sleep(60000);
                                        AppStarted = DateTime.Now;
                                        esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                        esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                        ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                    }
                                    esExchangeServiceBinding.CookieContainer = SharedCookies;
                                }
                                UploadData(ncCredentials, ewsFolder, Tbytes, msgMail, ImportErrors, Large, TrackErrors,QueuetItem, null);
                            }
                            else
                            {
                                // BatchSize totals the serialised bytes of the open batch and is
                                // reset to zero whenever that batch is sent.
                                BatchSize += Tbytes.Length;

                                NorraDor.EWSProxy.UploadItemType oiuploadItemType = new NorraDor.EWSProxy.UploadItemType();

                                oiuploadItemType.CreateAction = NorraDor.EWSProxy.CreateActionType.CreateNew;
                                oiuploadItemType.Data = Tbytes;


                                NorraDor.EWSProxy.FolderIdType pfIdType = new NorraDor.EWSProxy.FolderIdType();
                                pfIdType.Id = ewsFolder.Id.UniqueId;

                                oiuploadItemType.ParentFolderId = pfIdType;

                                NorraDor.Custom_Objects.UploadItem oiitem = new NorraDor.Custom_Objects.UploadItem();

                                oiitem.UploadItemType = oiuploadItemType;
                                oiitem.Subject = msgMail.Subject;
                                oiitem.PSTEntryid = entryId;

                                ulUploadBatch[cnCurrentGuid].Add(oiitem);

                                // The count test comes first: the batch is sent once it holds more
                                // than BatchCount items, so with a BatchCount of 10 it goes at the
                                // eleventh. Otherwise it is sent once its bytes pass 4,194,304.
                                // For example, three items of 1,572,864 bytes total 4,718,592,
                                // which triggers a send.
                                if (ulUploadBatch[cnCurrentGuid].Count > BatchCount)
                                {
                                    if (freeProgBars.Count > 0)
                                    {
                                        ProgressMax(BatchSize, freeProgBars[0]);
                                        UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                        freeProgBars.RemoveAt(0);
                                    }
                                    Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                    while (CallbackDelegates.Count >= Convert.ToInt32(this.MaxthreadBatch.Value))
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    MainForm.UploadBatchDataDelegate udd = new MainForm.UploadBatchDataDelegate(this.UploadBatchData);
                                    CallbackDelegates.Add(cnCurrentGuid, udd);

                                    if (AppStarted < DateTime.Now.AddMinutes(-10))
                                    {
                                        try
                                        {
                                            AppStarted = DateTime.Now;
                                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        catch (Exception ex)
                                        {
                                            Utils.DebugLog("Throttle limit exceeded waiting 1 minute for recharge: " + ex.Message, false);
                                            System.Threading.Thread.Sleep(60000);
                                            AppStarted = DateTime.Now;
                                            esExchangeService = NorraDor.EWSCode.EWSUtils.GetExchangeService(ncCredentials.UserName, ncCredentials.Password, QueuetItem.PrimarySMTPAddress, this.Office365DestRadio.Checked, QueuetItem.useEWSImpersonation);
                                            esExchangeServiceBinding.Url = esExchangeService.Url.ToString();
                                            ewsFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, ewsFolder.Id);
                                        }
                                        esExchangeServiceBinding.CookieContainer = SharedCookies;
                                    }

                                    // The full batch starts in the background under its key. A new
                                    // key is then drawn, and the top of the next row creates its
                                    // list.
                                    udd.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                    cnCurrentGuid = Guid.NewGuid().ToString();
                                    BatchSize = 0;
                                }
                                else if (BatchSize > 4194304)
                                {
                                    Utils.DebugLog("....Large Batch Upload in Progress....", false);
                                    while (CallbackDelegates.Count >= Convert.ToInt32(this.MaxthreadBatch.Value))
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    if (freeProgBars.Count > 0)
                                    {
                                        ProgressMax(BatchSize, freeProgBars[0]);
                                        UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                                        freeProgBars.RemoveAt(0);
                                    }
                                    MainForm.UploadBatchDataDelegate udd = new MainForm.UploadBatchDataDelegate(this.UploadBatchData);
                                    CallbackDelegates.Add(cnCurrentGuid, udd);

                                    // Same background send under the current key, followed by a
                                    // new key and a zeroed BatchSize.
                                    udd.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                                    cnCurrentGuid = Guid.NewGuid().ToString();
                                    BatchSize = 0;
                                }
                            }
                        }

                        // Queued UploadItems still reference the same byte array, so clearing
                        // Tbytes does not free a batch that is waiting. The COM message is
                        // released and collected before the next row.
                        Tbytes = null;

                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(msgMail);
                        msgMail = null;
                        GC.Collect();
                    }
                    else
                    {
                        // An item already present and not newer is skipped, but its ID was already
                        // recorded in keepitems.
                        if (!TrackErrors)
                        {
                            Utils.DebugLog("Skipping Message Exists ", false);
                        }
                    }

                }

                catch (Exception ex)
                {
                    // Any failure in a row ends up here. The finally block then moves on to the
                    // next row.
                    Utils.DebugLog("Error proccessing message : " + ex.Message, false);
                    
                    // In a retry pass, errorCount is raised and the failing source message is
                    // saved under a new GUID name in ImportErrors, which is created if missing.
                    // This step reads the EntryID column even in Exchange mode, and any failure
                    // while saving is ignored.
                    if (TrackErrors)
                    {
                        errorCount++;
                        if (!Directory.Exists(ImportErrors))
                        {
                            Directory.CreateDirectory(ImportErrors);
                        }
                        try
                        {
                            if (rsLocalRecordSet.Fields["EntryID"] != null)
                            {
                                string entryId = (string)rsLocalRecordSet.Fields["EntryID"].Value;
                                string errorFile = ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";

                                RDOMail msgMail = rdRDOSession.GetMessageFromID(entryId);
                                msgMail.SaveAs(errorFile, Type: 9);

                                Utils.DebugLog("Message with error " + msgMail.Subject + " : filename " + errorFile, false);

                                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(msgMail);
                                msgMail = null;
                                GC.Collect();
                            }
                        }
                        catch
                        {
                        }
                       
                    }
                }
                finally
                {
                    // Every row is counted here, including failed rows and the row that hits the
                    // licence limit. MoveNext here also advances past rows that threw.
                    rowsReached++;
                    rsLocalRecordSet.MoveNext();
                }
            }

            // Sends whatever is left in the open batch, with the same thread wait and progress bar
            // steps. ContainsKey is checked because the last send may have drawn a new key without
            // creating a list for it.
            if (ulUploadBatch.ContainsKey(cnCurrentGuid) && ulUploadBatch[cnCurrentGuid].Count > 0)
            {
                if (freeProgBars.Count > 0)
                {
                    ProgressMax(BatchSize, freeProgBars[0]);
                    UsedProgBars.Add(cnCurrentGuid, freeProgBars[0]);
                    freeProgBars.RemoveAt(0);
                }
                Utils.DebugLog("....Large Batch Upload in Progress....", false);
                while (CallbackDelegates.Count >= Convert.ToInt32(this.MaxthreadBatch.Value))
                {
                    System.Threading.Thread.Sleep(1000);
                }
                MainForm.UploadBatchDataDelegate udd = new MainForm.UploadBatchDataDelegate(this.UploadBatchData);
                CallbackDelegates.Add(cnCurrentGuid, udd);

                udd.BeginInvoke(ncCredentials, ewsFolder, ImportErrors, true, TrackErrors, cnCurrentGuid.ToString(),QueuetItem, new AsyncCallback(UploadDataBatchCompleted), cnCurrentGuid);
                cnCurrentGuid = Guid.NewGuid().ToString();
                BatchSize = 0;
            }
            // The delete step runs only when every row reached recorded its ID, so an empty
            // source, a row that failed early or the licence limit does not clear the target
            // folder.
            if (keepitems.Count > 0 && keepitems.Count == rowsReached)
            {
                // The service comes from ewsFolder, which may have been rebound during the loop.
                // It is passed together with every source ID recorded in keepitems.
                NorraDor.EWSCode.EWSUtils.SyncDeleteItems(ewsFolder.Service, ewsFolder, keepitems);
            }
            // Cleanup Working Folder
            foreach (string fileName in Directory.GetFiles(WorkingDirectory))
            {
                // Every file in WorkingDirectory is removed, including the scratch .msg file. Any
                // file that cannot be deleted is left in place without a message.
                try
                {
                    System.IO.File.Delete(fileName);
                }
                catch
                {
                }

            }
        }
    }
}
