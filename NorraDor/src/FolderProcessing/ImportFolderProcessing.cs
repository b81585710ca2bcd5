/*
 * Imports the items of one source folder, opened through Redemption. It lists them with a MAPI
 * table query, skips items already at the target, exports each remaining item to a Unicode .msg
 * file in MainForm.WorkingDirectory, rewrites its non-SMTP addresses and queues batches of file
 * names onto upload slots. ProcessItemsMapiUploadOnly drives this row by row: GetImportItem reads
 * the row, CheckDuplicateKeys filters it, ProcessMessage edits the exported copy and
 * ProcessMAPIUploads hands batches over. Shared state lives in static MainForm fields, notably the
 * progress counters, the stop flag and exAddressList, a cache of addresses resolved to SMTP that
 * persists across messages. TrackErrors selects a retry pass with different batching, logging and
 * error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorraDor.FolderProcessing
{
    /// <summary>
    /// Holds only internal static helpers and declares no fields, so every value that must last
    /// between calls is kept in MainForm or passed in, such as the Hashtable of pending files and
    /// the upload slot list.
    /// </summary>
    class ImportFolderProcessing
    {
        /// <summary>
        /// Zeroes the per-folder progress counters. ProcessItemsMapiUploadOnly calls it first
        /// because the loop only adds to these values (++ and +=), so without it the counts from
        /// the previous folder would carry into this one.
        /// </summary>
        internal static void ResetFolderStats()
        {
            MainForm.CurrentFolderItemCountProcessedVal = 0;
            MainForm.CurrentFolderItemCountCVal = 0;
            MainForm.CurrentFolderDataProccessed = 0;
        }

        /// <summary>
        /// Runs a SQL-like query through Redemption's ExecSQL on the folder's MAPI table and
        /// returns an ADO recordset with one row per item. The column list is fixed: EntryId, one
        /// named-property column, ReceivedTime, Subject and Size, plus two more property columns
        /// when MainForm.UseKeys is set. GetImportItem and CheckDuplicateKeys read these columns by
        /// name, so the select lists and those readers must be changed together.
        /// </summary>
        internal static ADODB.Recordset GetCurrentFolderItems(string FilterString, Redemption.RDOFolder cnCurrentFolder)
        {
            ADODB.Recordset rsItemRecordSet = null;

            // The two extra columns exist only in this branch. CheckDuplicateKeys reads them, and
            // ProcessItemsMapiUploadOnly calls it only when UseKeys is set, which keeps the reader
            // and the query in step.
            if (MainForm.UseKeys)
            {
                // An empty FilterString means no Where clause, so every item in the folder is
                // returned.
                if (FilterString == "")
                {
                    rsItemRecordSet = (ADODB.Recordset)(cnCurrentFolder.Items.MAPITable as Redemption._IMAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder");
                }
                else
                {
                    // FilterString is appended verbatim after "Where ", so it must already be a
                    // complete condition in the syntax ExecSQL accepts.
                    rsItemRecordSet = (ADODB.Recordset)(cnCurrentFolder.Items.MAPITable as Redemption._IMAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);
                }
            }
            else
            {
                if (FilterString == "")
                {
                    rsItemRecordSet = (ADODB.Recordset)(cnCurrentFolder.Items.MAPITable as Redemption._IMAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder");
                }
                else
                {
                    rsItemRecordSet = (ADODB.Recordset)(cnCurrentFolder.Items.MAPITable as Redemption._IMAPITable).ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x66700102\",ReceivedTime,Subject,Size from Folder Where " + FilterString);
                }
            }
            // The recordset starts on its first row. ProcessItemsMapiUploadOnly walks it with EOF
            // and MoveNext and uses RecordCount for the progress display.
            return rsItemRecordSet;
        }

        /// <summary>
        /// Writes the query's row count and the number of PSTCustomKeys entries to the debug log
        /// before the item loop. The log for a run then shows how many items were offered against
        /// how many keys were already known.
        /// </summary>
        internal static void LogFolderStartPoint(int ImportFolderItemCount, int ExistingMailboxFolderCount)
        {
            NorraDor.Utilities.Utils.DebugLog("Import Folder Item Count : " + ImportFolderItemCount.ToString(), false);
            NorraDor.Utilities.Utils.DebugLog("Existing Mailbox Folder Item Count : " + ExistingMailboxFolderCount.ToString(), false);
        }

        /// <summary>
        /// Copies the recordset's current row into a new ImportItem without moving the cursor. A
        /// null or wrongly typed value leaves the matching member at its default. The entry-id
        /// columns are the exception: they are cast to string directly, so a non-string value
        /// throws and the caller's per-item catch handles it. On the retry pass (TrackErrors) the
        /// row neither adds to the size progress totals nor gets logged here, so items are not
        /// counted twice.
        /// </summary>
        internal static NorraDor.Custom_Objects.ImportItem GetImportItem(ADODB.Recordset rsItemRecordSet,bool isOffice365, bool TrackErrors,bool Exchange)
        {
            NorraDor.Custom_Objects.ImportItem impItem = new Custom_Objects.ImportItem();

            if (rsItemRecordSet.Fields["Size"].Value != null)
            {
                object oValue = rsItemRecordSet.Fields["Size"].Value;
                if (oValue is Int32)
                {
                    // MessageSize is in whole kilobytes by integer division. A Size of 3,145,728
                    // bytes gives 3072, and a Size of 1,000 bytes gives 0.
                    impItem.MessageSize = (int)rsItemRecordSet.Fields["Size"].Value / 1024;
                    // The size cap applies only when isOffice365 is set. MaxMessageSizeLimit is
                    // taken as megabytes: with a limit of 2 the cap is 2 * 1024 * 1024 = 2,097,152
                    // bytes. The 3,145,728-byte item above is therefore flagged, and the loop
                    // routes it to ProcessOverSizeMessage instead of exporting it.
                    if (isOffice365 && (int)rsItemRecordSet.Fields["Size"].Value > MainForm.MaxMessageSizeLimit * 1024 * 1024)
                    {
                        impItem.SkipLargeSize = true;
                    }
                    // Progress grows in units of MainForm.BUFFER_SIZE bytes and is no longer added
                    // once pstProccessedSized has reached pstTotalSize. Both counters receive the
                    // same amount: CurrentFolderDataProccessed is reset by ResetFolderStats, while
                    // pstProccessedSized is not reset in this file.
                    if (MainForm.pstProccessedSized < MainForm.pstTotalSize && !TrackErrors)
                    {
                        MainForm.CurrentFolderDataProccessed += (int)oValue / MainForm.BUFFER_SIZE;
                        MainForm.pstProccessedSized += (int)oValue / MainForm.BUFFER_SIZE;
                    }
                }
            }
            if (rsItemRecordSet.Fields["Subject"].Value != null)
            {
                object oValue = rsItemRecordSet.Fields["Subject"].Value;
                if (oValue is string)
                {
                    impItem.Subject = (string)oValue;
                }
            }

            // The Exchange flag chooses which column becomes pstEntryId: the named-property column
            // instead of EntryId. This value is compared with PSTCustomKeys, reopened with
            // GetMessageFromID, used in the export file name and stamped into the exported copy by
            // ProcessMessage.
            if (Exchange)
            {
                if (rsItemRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value != null)
                {
                    impItem.pstEntryId = (string)rsItemRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x66700102\""].Value;
                }
            }
            else
            {
                if (rsItemRecordSet.Fields["EntryId"].Value != null)
                {
                    impItem.pstEntryId = (string)rsItemRecordSet.Fields["EntryID"].Value;
                }
            }
            if (rsItemRecordSet.Fields["ReceivedTime"].Value != null)
            {
                object oValue = rsItemRecordSet.Fields["ReceivedTime"].Value;
                if (oValue is DateTime)
                {
                    // The received time is kept only as text formatted by DateTime.ToString with
                    // the current culture. In this file it appears only in log lines.
                    impItem.ReceivedTime = ((DateTime)oValue).ToString();
                }
            }
            // Skipped on the retry pass, where the loop writes its own "Retry Processing" line for
            // the same item instead.
            if (!TrackErrors)
                NorraDor.Utilities.Utils.DebugLog("Processing Message " + impItem.ReceivedTime + "   " + impItem.Subject + " Size : " + impItem.MessageSize.ToString() + " KB",false);

            return impItem;
        }

        /// <summary>
        /// Returns true when either key column of the current row, lowercased, is already in the
        /// matching set of cnCurrentItemHash. Otherwise it returns the SkipItem value passed in,
        /// which is false at the only call site. Only non-empty string values are compared, so
        /// null, empty or non-string values never cause a skip. Any exception, such as a key column
        /// absent from the recordset, is logged and the incoming value is returned, so the item is
        /// imported rather than skipped.
        /// </summary>
        internal static bool CheckDuplicateKeys(bool SkipItem,NorraDor.Custom_Objects.EWSFolderItemHash cnCurrentItemHash, ADODB.Recordset rsItemRecordSet)
        {
            try
            {
                object oValue = rsItemRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value;
                if (oValue != null && oValue is string && oValue.ToString() != "")
                {
                    // Lookups use the lowercased key, so SourceKeys and SearchKeys must hold
                    // lowercase strings for a match. A row value "AB12" is looked up as "ab12".
                    if (cnCurrentItemHash.SourceKeys.Contains(oValue.ToString().ToLower()))
                    {
                        SkipItem = true;
                    }
                }
                // The second key is checked even when the first already matched. Either match
                // alone is enough to skip the item.
                oValue = rsItemRecordSet.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value;
                if (oValue != null && oValue is string && oValue.ToString() != "")
                {
                    if (cnCurrentItemHash.SearchKeys.Contains(oValue.ToString().ToLower()))
                    {
                        SkipItem = true;
                    }
                }
            }
            catch (Exception eDuplicate)
            {
                NorraDor.Utilities.Utils.DebugLog("##### Duplicate Check Error " + eDuplicate.Message, false);
            }
            return SkipItem;
        }

       
        /// <summary>
        /// Opens the .msg file the loop exported, stamps it with the source entry id and turns off
        /// read-receipt requests. When QueuetItem.useAddressReWrite is set, it converts recipient,
        /// sender, sent-on-behalf, received-by, received-on-behalf, contact and distribution list
        /// addresses of type EX, NGW or NOTES to SMTP, then saves the file. Addresses are looked up
        /// first in MainForm.exAddressList, then in fields of the message, then through
        /// EWSUtils.resolveName on the folder's service. Each new result is added to exAddressList
        /// for later messages. The changes are saved to the exported file, not to the source item.
        /// </summary>
        internal static void ProcessMessage(string exportFileName, Redemption.RDOSession rdRDOSession, NorraDor.Custom_Objects.ImportItem impItem,NorraDor.Custom_Objects.ImportQueueItem QueuetItem, Microsoft.Exchange.WebServices.Data.Folder ewsFolder)
        {
            Redemption.RDOMail rdMessage = null;
            try
            {
                // A failed open is retried once after one second. If the second attempt also
                // fails, the error is logged and a plain "File error" exception goes to the loop's
                // per-item catch, which counts it on the retry pass.
                rdMessage = rdRDOSession.GetMessageFromMsgFile(exportFileName);
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                try
                {
                    rdMessage = rdRDOSession.GetMessageFromMsgFile(exportFileName);
                }
                catch (Exception reFileLoad)
                {
                    NorraDor.Utilities.Utils.DebugLog("File Error " + exportFileName + " " + reFileLoad.Message, false);
                    throw new Exception("File error");
                }
            }
            // The source entry id goes into a named string property on the copy, so the uploaded
            // item carries the id of the item it came from. It is written before any rewriting and
            // persisted by the Saves that follow.
            rdMessage.Fields["http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/pstImportEntryID"] = impItem.pstEntryId;

            try
            {
                bool bdel = rdMessage.ReadReceiptRequested;
                // The ReadReceiptRequested property and the boolean field read into notif are each
                // cleared only when set. A failure here is logged and the rest of the method still
                // runs.
                if (rdMessage.ReadReceiptRequested)
                {
                    rdMessage.ReadReceiptRequested = false;
                }
                object notif = rdMessage.Fields["http://schemas.microsoft.com/mapi/proptag/0x0C06000B"];
                if (notif is bool)
                {
                    if ((bool)notif)
                    {
                        rdMessage.Fields["http://schemas.microsoft.com/mapi/proptag/0x0C06000B"] = false;
                    }
                }
                notif = null;
            }
            catch (Exception eReadRecipients)
            {
                NorraDor.Utilities.Utils.DebugLog("error with read recipients" + eReadRecipients.Message, false);
            }
            if (QueuetItem.useAddressReWrite)
            {
                // Any exception from here to the end of the rewrite stops the remaining rewrite
                // steps for this message and is swallowed by the catch below. The exception is the
                // unsupported-PST error, which is rethrown. In every other case the final Save
                // still runs.
                try
                {
                    bool DontReWriteAddresses = false;

                    // A maxAddressRewrite of zero or less means no limit. Otherwise a message with
                    // more recipients than the limit keeps all recipient addresses unchanged, for
                    // example 750 recipients against a limit of 500. The sender and receiver
                    // fields below are still rewritten.
                    if (MainForm.maxAddressRewrite > 0 && rdMessage.Recipients.Count > MainForm.maxAddressRewrite)
                    {
                        DontReWriteAddresses = true;
                    }
                    foreach (Redemption.RDORecipient cnRecipient in rdMessage.Recipients)
                    {
                        if (DontReWriteAddresses)
                        {
                            break;
                        }
                        // The address type is read from a raw recipient property rather than a
                        // typed member. A recipient with no value there is neither changed nor
                        // saved.
                        object oAddressType = cnRecipient.get_Fields(0x3002001E);
                        if (oAddressType != null)
                        {
                            string AddressType = (string)oAddressType;

                            switch (AddressType)
                            {
                                // EX recipient with a stored SMTP address: the old address,
                                // lowercased, is cached against that SMTP value, the type and
                                // address are replaced, and a one-off SMTP entry id is written to
                                // both entry-id properties. The display name falls back to the old
                                // address, which is read before it is overwritten. An empty but
                                // non-null SMTP value leaves the recipient as it is.
                                case "EX":
                                    object oSmtpAddress = cnRecipient.get_Fields(0x39FE001E);

                                    if (oSmtpAddress != null && (string)oSmtpAddress != "")
                                    {
                                        string sName = ".";
                                        if (cnRecipient.Name != "" && cnRecipient.Name != null)
                                            sName = cnRecipient.Name;
                                        else
                                            sName = cnRecipient.Address;

                                        // Only the first SMTP address seen for an address key is
                                        // cached. This cache lets a later sender, receiver or
                                        // recipient, in this message or a later one, resolve
                                        // without another EWS call.
                                        if (QueuetItem.useAddressReWrite && !MainForm.exAddressList.ContainsKey(((string)cnRecipient.get_Fields(0x3003001E)).ToLower()))
                                            MainForm.exAddressList.Add(((string)cnRecipient.get_Fields(0x3003001E)).ToLower(), (string)oSmtpAddress);

                                        cnRecipient.set_Fields(0x3002001E, "SMTP");
                                        cnRecipient.set_Fields(0x3003001E, oSmtpAddress);
                                        // The message is saved after the type and address change
                                        // but before the entry id is rebuilt. If
                                        // CreateOneOffEntryID fails, the failure is ignored and
                                        // the recipient keeps its new type and address with its
                                        // previous entry id.
                                        rdMessage.Save();
                                        try
                                        {
                                            string sEntryId = rdRDOSession.CreateOneOffEntryID(sName, "SMTP", (string)oSmtpAddress);
                                            cnRecipient.set_Fields("0x0FFF0102", sEntryId);
                                            cnRecipient.set_Fields("0x5FF70102", sEntryId);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (oSmtpAddress == null)
                                    {
                                        // No stored SMTP address at all: the type stays EX and
                                        // only the entry id is rebuilt, as a one-off SMTP entry
                                        // from the name and the address. The name is used as the
                                        // address when the address is empty. Errors here are
                                        // ignored for this recipient.
                                        try
                                        {
                                            string sName = ".";
                                            if (cnRecipient.Name != "" && cnRecipient.Name != null)
                                            {
                                                sName = cnRecipient.Name;
                                            }
                                            else
                                            {
                                                sName = cnRecipient.Address;
                                            }
                                            string sAddress = cnRecipient.Address;
                                            if (sAddress == "" || sAddress == null)
                                            {
                                                sAddress = sName;
                                            }
                                            rdMessage.Save();
                                            try
                                            {
                                                string sEntryId = rdRDOSession.CreateOneOffEntryID(sName, "SMTP", sAddress);
                                                cnRecipient.set_Fields("0x0FFF0102", sEntryId);
                                                cnRecipient.set_Fields("0x5FF70102", sEntryId);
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
                                // NGW recipients keep their address as it is. Only the type
                                // changes to SMTP, and a one-off entry id is built from the name
                                // (or the address when the name is empty) and that address.
                                case "NGW":
                                    string sNGWName = ".";
                                    if (cnRecipient.Name != "" && cnRecipient.Name != null)
                                    {
                                        sNGWName = cnRecipient.Name;
                                    }
                                    else
                                    {
                                        sNGWName = cnRecipient.Address;
                                    }
                                    cnRecipient.set_Fields(0x3002001E, "SMTP");
                                    rdMessage.Save();
                                    try
                                    {
                                        string sEntryId = rdRDOSession.CreateOneOffEntryID(sNGWName, "SMTP", cnRecipient.Address);
                                        cnRecipient.set_Fields("0x0FFF0102", sEntryId);
                                        cnRecipient.set_Fields("0x5FF70102", sEntryId);
                                    }
                                    catch
                                    {
                                    }
                                    break;
                                // NOTES recipients are looked up in exAddressList first by address
                                // and then by display name. When neither is cached, the name up to
                                // its first slash is resolved through EWS; for example
                                // "User/Unit/Org" becomes "User". A non-empty result becomes the
                                // new address. Unresolved recipients keep their old address but
                                // still get the SMTP type.
                                case "NOTES":
                                    if (QueuetItem.useAddressReWrite && cnRecipient.get_Fields(0x3003001E) != null)
                                    {
                                        if (MainForm.exAddressList.ContainsKey(((string)cnRecipient.get_Fields(0x3003001E)).ToLower()))
                                        {
                                            cnRecipient.set_Fields(0x3003001E, MainForm.exAddressList[((string)cnRecipient.get_Fields(0x3003001E)).ToLower()]);
                                        }
                                        else if (MainForm.exAddressList.ContainsKey(cnRecipient.Name.ToLower()))
                                        {
                                            cnRecipient.set_Fields(0x3003001E, MainForm.exAddressList[cnRecipient.Name.ToLower()]);
                                        }
                                        else
                                        {
                                            string sNotesAddress = "";
                                            if (cnRecipient.Name.Contains("/"))
                                            {
                                                sNotesAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, cnRecipient.Name.Substring(0, cnRecipient.Name.IndexOf("/")));
                                            }
                                            else
                                            {
                                                sNotesAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, cnRecipient.Name);
                                            }
                                            if (sNotesAddress != null && sNotesAddress != "")
                                            {
                                                // Cached under the lowercased full display name, not
                                                // the address, so a later NOTES recipient with the
                                                // same name is found by the second lookup above.
                                                MainForm.exAddressList.Add(cnRecipient.Name.ToLower(), sNotesAddress);
                                                cnRecipient.set_Fields(0x3003001E, sNotesAddress);
                                            }
                                        }
                                    }
                                    cnRecipient.set_Fields(0x3002001E, "SMTP");
                                    rdMessage.Save();
                                    // After saving, the display name itself is cut at the first
                                    // slash, and the one-off entry id is built from that short
                                    // name and the current address.
                                    if (cnRecipient.Name.Contains("/"))
                                    {
                                        cnRecipient.Name = cnRecipient.Name.Substring(0, cnRecipient.Name.IndexOf("/"));
                                    }
                                    try
                                    {
                                        string sEntryId = rdRDOSession.CreateOneOffEntryID(cnRecipient.Name, "SMTP", cnRecipient.Address);
                                        cnRecipient.set_Fields("0x0FFF0102", sEntryId);
                                        cnRecipient.set_Fields("0x5FF70102", sEntryId);
                                    }
                                    catch
                                    {
                                    }
                                    break;
                                // An UNKNOWN type aborts the whole message. The exception passes
                                // through the outer catch, which rethrows it because its message
                                // matches.
                                case "UNKNOWN":
                                    NorraDor.Utilities.Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                            }
                            // Saved after each recipient whose type could be read, including types
                            // the switch does not handle.
                            rdMessage.Save();
                        }
                    }
                    // bOverSet records whether the sender's entry id has already been rebuilt as
                    // SMTP. The sent-on-behalf block below uses it to decide whether to rebuild
                    // the sender entry id as well.
                    bool bOverSet = false;

                    // Senders that are already SMTP or have no type are left alone. The name "."
                    // marks an empty sender name and is replaced later by the best address found.
                    if (rdMessage.SenderEmailType != "SMTP" && rdMessage.SenderEmailType != null)
                    {
                        string sSenderName = ".";
                        if (rdMessage.SenderName != null && rdMessage.SenderName != "")
                            sSenderName = rdMessage.SenderName;
                        // For EX and NGW senders, the SMTP address comes from exAddressList by the
                        // lowercased old address. Failing that, it comes from the string field
                        // read at the next check, and failing that, from resolving the sender name
                        // through EWS; each hit from these last two sources is cached. A null
                        // result becomes empty. An NGW sender with nothing found keeps its own
                        // address, so it still becomes SMTP when that address is non-empty.
                        if (rdMessage.SenderEmailType == "EX" || rdMessage.SenderEmailType == "NGW")
                        {
                            string sOverAddress = "";

                            if (MainForm.exAddressList.ContainsKey(rdMessage.SenderEmailAddress.ToLower()))
                            {
                                sOverAddress = MainForm.exAddressList[rdMessage.SenderEmailAddress.ToLower()];
                            }
                            else
                            {
                                if (rdMessage.get_Fields(0x5D01001F) != null && (string)rdMessage.get_Fields(0x5D01001F) != "")
                                {
                                    sOverAddress = (string)rdMessage.get_Fields(0x5D01001F);
                                    MainForm.exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), sOverAddress);
                                }
                                if (sOverAddress == "")
                                {
                                    sOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName);
                                    if (sOverAddress != null)
                                    {
                                        MainForm.exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), sOverAddress);
                                    }
                                }
                            }
                            if (sOverAddress == null)
                            {
                                sOverAddress = "";
                            }
                            if (rdMessage.SenderEmailType == "NGW" && (sOverAddress == "" && rdMessage.SenderEmailAddress != null))
                            {
                                sOverAddress = rdMessage.SenderEmailAddress;
                            }
                            // With an address found, the sender becomes SMTP with a one-off entry
                            // id, and a "." name is replaced by the address. An EX sender with
                            // nothing found falls through to the fallback at the end of this
                            // block, which keeps its EX type.
                            if (sOverAddress != "")
                            {
                                rdMessage.SenderEmailType = "SMTP";
                                rdMessage.SenderEmailAddress = sOverAddress;
                                if (sSenderName == ".")
                                    sSenderName = sOverAddress;
                                if (sOverAddress != null)
                                {
                                    try
                                    {
                                        rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(sSenderName, "SMTP", sOverAddress);
                                    }
                                    catch { }
                                    bOverSet = true;
                                }
                            }
                        }
                        else if (rdMessage.SenderEmailType == "NOTES")
                        {
                            // NOTES senders always become SMTP. The address is replaced only when
                            // a lookup or resolveName gives a non-empty value, and the stored
                            // display name is cut at its first slash. The entry id uses the
                            // resolved address when there is one, otherwise the existing address.
                            // Its display name is the name as read before the cut.
                            string sOverAddress = "";
                            if (MainForm.exAddressList.ContainsKey(rdMessage.SenderEmailAddress.ToLower()))
                            {
                                sOverAddress = MainForm.exAddressList[rdMessage.SenderEmailAddress.ToLower()];
                            }
                            else
                            {
                                if(rdMessage.SenderName.Contains("/"))
                                {
                                    sOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName.Substring(0, rdMessage.SenderName.IndexOf("/")));
                                }
                                else 
                                { 
                                    sOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SenderName);
                                }
                                if (sOverAddress != null)
                                {
                                    MainForm.exAddressList.Add(rdMessage.SenderEmailAddress.ToLower(), sOverAddress);
                                }
                            }
                            if (rdMessage.SenderName.Contains("/"))
                            {
                                rdMessage.SenderName = rdMessage.SenderName.Substring(0, rdMessage.SenderName.IndexOf("/"));
                            }
                            rdMessage.SenderEmailType = "SMTP";
                            if (sOverAddress == null)
                            {
                                sOverAddress = "";
                            }
                            else if (sOverAddress != "")
                            {
                                rdMessage.SenderEmailAddress = sOverAddress;
                            }
                            if (sSenderName == "." && rdMessage.SenderEmailAddress != null)
                                sSenderName = rdMessage.SenderEmailAddress;

                            if (!(sOverAddress == null) && !(sOverAddress == ""))
                            {
                                try
                                {
                                    rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(sSenderName, "SMTP", sOverAddress);
                                }
                                catch { }
                                bOverSet = true;
                            }
                            else
                            {
                                try
                                {
                                    rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(sSenderName, "SMTP", rdMessage.SenderEmailAddress);
                                }
                                catch { }
                                bOverSet = true;
                            }
                        }
                        // Checked after both branches, neither of which handles UNKNOWN. This
                        // check and the other UNKNOWN checks throw the same message that
                        // ProcessMessage's catch lets through.
                        if (rdMessage.SenderEmailType == "UNKNOWN")
                        {
                            NorraDor.Utilities.Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                        }
                        // Fallback for senders not rebuilt above, such as an EX sender with no
                        // SMTP address found. The entry id is rebuilt as a one-off using the
                        // sender's current type and address.
                        if (!bOverSet)
                        {
                            if (sSenderName == ".")
                            {
                                sSenderName = rdMessage.SenderEmailAddress;
                            }
                            try
                            {
                                rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(sSenderName, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress);
                            }
                            catch { }
                        }
                    }

                    // Same sequence as the sender block, applied to the sent-on-behalf fields,
                    // with bReOverSet in the role of bOverSet.
                    bool bReOverSet = false;
                    if (rdMessage.SentOnBehalfOfEmailType != "SMTP" && rdMessage.SentOnBehalfOfEmailType != null)
                    {
                        string sOverName = ".";
                        if (rdMessage.SentOnBehalfOfName != null && rdMessage.SentOnBehalfOfName != "")
                        {
                            sOverName = rdMessage.SentOnBehalfOfName;
                        }
                        if (rdMessage.SentOnBehalfOfEmailType == "EX" || rdMessage.SentOnBehalfOfEmailType == "NGW")
                        {
                            string sReOverAddress = "";

                            if (MainForm.exAddressList.ContainsKey(rdMessage.SentOnBehalfOfEmailAddress.ToLower()))
                            {
                                sReOverAddress = MainForm.exAddressList[rdMessage.SentOnBehalfOfEmailAddress.ToLower()];
                            }
                            else
                            {
                                if (rdMessage.get_Fields(0x5D02001F) != null && (string)rdMessage.get_Fields(0x5D02001F) != "")
                                {
                                    sReOverAddress = (string)rdMessage.get_Fields(0x5D02001F);
                                    MainForm.exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), sReOverAddress);
                                }
                                if (sReOverAddress == "")
                                {
                                    sReOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName);
                                    if (sReOverAddress != null)
                                    {
                                        MainForm.exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), sReOverAddress);
                                    }
                                }
                            }
                            if (sReOverAddress == null)
                            {
                                sReOverAddress = "";
                            }
                            // NGW with nothing resolved: the existing address is taken as the SMTP
                            // address and the entry id is built from it. Because sReOverAddress is
                            // then non-empty, the next block also runs, setting the type to SMTP
                            // and rebuilding the entry id with the same values. If the existing
                            // address is the empty string, the entry id is built but the type
                            // stays NGW.
                            if(rdMessage.SentOnBehalfOfEmailType == "NGW" && (sReOverAddress == "" && rdMessage.SentOnBehalfOfEmailAddress != null))
                            {
                                if (sOverName == ".")
                                    sOverName = rdMessage.SentOnBehalfOfEmailAddress;
                                sReOverAddress = rdMessage.SentOnBehalfOfEmailAddress;
                                try
                                {
                                    rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(sOverName, "SMTP", sReOverAddress);
                                }
                                catch { }
                                bReOverSet = true;
                            }
                            if (sReOverAddress != "")
                            {
                                if (sOverName == ".")
                                    sOverName = sReOverAddress;
                                rdMessage.SentOnBehalfOfEmailType = "SMTP";
                                rdMessage.SentOnBehalfOfEmailAddress =sReOverAddress;

                                try
                                {
                                    rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(sOverName, "SMTP", sReOverAddress);
                                }
                                catch { }
                                bReOverSet = true;
                            }
                        }
                        else if (rdMessage.SentOnBehalfOfEmailType == "NOTES")
                        {
                            // NOTES sent-on-behalf follows the NOTES sender case, but here the
                            // entry id is rebuilt only when an address was resolved. Otherwise the
                            // type becomes SMTP with the old address, and the fallback below
                            // builds the entry id.
                            string sReOverAddress = "";
                            if (MainForm.exAddressList.ContainsKey(rdMessage.SentOnBehalfOfEmailAddress.ToLower()))
                            {
                                sReOverAddress = MainForm.exAddressList[rdMessage.SentOnBehalfOfEmailAddress.ToLower()];
                            }
                            else
                            {
                                if (rdMessage.SentOnBehalfOfName.Contains("/"))
                                {
                                    sReOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName.Substring(0, rdMessage.SentOnBehalfOfName.IndexOf("/")));
                                }
                                else
                                {
                                    sReOverAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.SentOnBehalfOfName);
                                }

                                if (sReOverAddress != null)
                                {
                                    MainForm.exAddressList.Add(rdMessage.SentOnBehalfOfEmailAddress.ToLower(), sReOverAddress);
                                }
                            }
                            if (rdMessage.SentOnBehalfOfName.Contains("/"))
                            {
                                rdMessage.SentOnBehalfOfName = rdMessage.SentOnBehalfOfName.Substring(0, rdMessage.SentOnBehalfOfName.IndexOf("/"));
                            }
                            if (sReOverAddress == null)
                            {
                                sReOverAddress = "";
                            }
                            rdMessage.SentOnBehalfOfEmailType = "SMTP";
                            if (sReOverAddress != "")
                            {
                                rdMessage.SentOnBehalfOfEmailAddress = sReOverAddress;
                            }
                            if (!(sReOverAddress == null) && !(sReOverAddress == ""))
                            {
                                if (sOverName == "." && rdMessage.SentOnBehalfOfEmailAddress != null)
                                    sOverName = rdMessage.SentOnBehalfOfEmailAddress;

                                try
                                {
                                    rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(sOverName, "SMTP", sReOverAddress);

                                    // When the sender block did not rebuild the sender entry id,
                                    // it is rebuilt here from the sender's current name, type and
                                    // address. This sits in the same try, so it is skipped if
                                    // building the sent-on-behalf entry id fails.
                                    if (!bOverSet)
                                    {
                                        rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(rdMessage.SenderName, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress);
                                    }

                                }
                                catch { }
                                bReOverSet = true;
                            }
                        }
                        if (rdMessage.SentOnBehalfOfEmailType == "UNKNOWN")
                        {
                            NorraDor.Utilities.Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.",false);
                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                        }
                        // Fallback for sent-on-behalf values not rebuilt above, with the same
                        // extra sender entry id step as in the NOTES case.
                        if (!bReOverSet)
                        {
                            if (sOverName == ".")
                            {
                                sOverName = rdMessage.SentOnBehalfOfEmailAddress;
                            }
                            try
                            {
                                rdMessage.SentOnBehalfOfEntryID = rdRDOSession.CreateOneOffEntryID(sOverName, rdMessage.SentOnBehalfOfEmailType, rdMessage.SentOnBehalfOfEmailAddress);
                                if (!bOverSet)
                                {
                                    rdMessage.SenderEntryID = rdRDOSession.CreateOneOffEntryID(rdMessage.SenderName, rdMessage.SenderEmailType, rdMessage.SenderEmailAddress);
                                }
                            }
                            catch { }
                        }
                    }


                    // Received-by fields are handled through raw properties: oType holds the type,
                    // a paired string property holds the address looked up in exAddressList, and a
                    // binary property receives the entry id. Unlike the sender, EX and NGW go
                    // straight from the cache to resolving ReceivedByName, with no stored-address
                    // field in between.
                    bool bRecevOver = false;
                    // oType is a snapshot taken before any change. The UNKNOWN check and the
                    // fallback below compare and use this original value even after the property
                    // has been set to SMTP.
                    object oType = rdMessage.get_Fields(0x0075001F);
                    if (oType != null && (string)oType != "SMTP")
                    {
                        string sRecevName = ".";
                        if (rdMessage.ReceivedByName != "" && rdMessage.ReceivedByName != null)
                            sRecevName = rdMessage.ReceivedByName;
                        if ((string)oType == "EX" || (string)oType == "NGW")
                        {
                            string sReceiveAddress = "";

                            if (MainForm.exAddressList.ContainsKey((((string)rdMessage.get_Fields(0x0076001F))).ToLower()))
                            {
                                sReceiveAddress = MainForm.exAddressList[(((string)rdMessage.get_Fields(0x0076001F))).ToLower()];
                            }
                            else
                            {
                                sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName);
                                if (sReceiveAddress != null)
                                {
                                    MainForm.exAddressList.Add(((string)rdMessage.get_Fields(0x0076001F)).ToLower(), sReceiveAddress);
                                }
                            }
                            if (sReceiveAddress == null)
                            {
                                sReceiveAddress = "";
                            }
                            // NGW with no resolved address: the type becomes SMTP, the old address
                            // is kept and a one-off entry id is built from it.
                            if (sReceiveAddress == "" && (string)oType == "NGW")
                            {
                                if (sRecevName == ".")
                                    sRecevName = (string)rdMessage.get_Fields(0x0076001F);
                                rdMessage.set_Fields(0x0075001F, "SMTP");
                                try
                                {
                                    rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", (string)rdMessage.get_Fields(0x0076001F)));
                                }
                                catch { }
                            }

                            if (sReceiveAddress != "")
                            {
                                if (sRecevName == ".")
                                    sRecevName = sReceiveAddress;
                                rdMessage.set_Fields(0x0075001F, "SMTP");
                                rdMessage.set_Fields(0x0076001F, sReceiveAddress);
                                try
                                {
                                    rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", sReceiveAddress));
                                }
                                catch { }
                                bRecevOver = true;
                            }
                        }
                        else if ((string)oType == "NOTES")
                        {
                            // NOTES received-by always becomes SMTP and sets bRecevOver. A "."
                            // name is replaced by the resolved address, or else by the stored
                            // address. The stored address is replaced only by a non-empty resolved
                            // one.
                            string sReceiveAddress = "";
                            if (MainForm.exAddressList.ContainsKey((((string)rdMessage.get_Fields(0x0076001F))).ToLower()))
                            {
                                sReceiveAddress = MainForm.exAddressList[(((string)rdMessage.get_Fields(0x0076001F))).ToLower()];
                            }
                            else
                            {
                                if (rdMessage.ReceivedByName.Contains("/"))
                                {
                                    sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName.Substring(0, rdMessage.ReceivedByName.IndexOf("/")));
                                }
                                else
                                {
                                    sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedByName);
                                }
                                if (sReceiveAddress != null)
                                {
                                    MainForm.exAddressList.Add(((string)rdMessage.get_Fields(0x0076001F)).ToLower(), sReceiveAddress);
                                }
                            }
                            if (sReceiveAddress == null)
                            {
                                sReceiveAddress = "";
                            }
                            if (sRecevName == ".")
                            {
                                if (sReceiveAddress != "")
                                {
                                    sRecevName = sReceiveAddress;
                                }
                                else if (rdMessage.get_Fields(0x0076001F) != null)
                                {
                                    sRecevName = (string)rdMessage.get_Fields(0x0076001F);
                                }
                            }
                            rdMessage.set_Fields(0x0075001F, "SMTP");
                            if (sReceiveAddress != "")
                            {
                                rdMessage.set_Fields(0x0076001F, sReceiveAddress);
                            }
                            try
                            {
                                rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", sReceiveAddress));
                            }
                            catch { }
                            bRecevOver = true;
                        }
                        if ((string)oType == "UNKNOWN")
                        {
                            NorraDor.Utilities.Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.",false);
                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                        }
                        // Fallback for received-by values that were not rebuilt. When the stored
                        // address is non-empty, the entry id is rebuilt using the original type
                        // held in oType.
                        if (!bRecevOver)
                        {
                            if (rdMessage.get_Fields(0x0076001F) != null && (string)rdMessage.get_Fields(0x0076001F) != "")
                            {
                                if (sRecevName == ".")
                                {
                                    sRecevName = (string)rdMessage.get_Fields(0x0076001F);
                                }
                                try
                                {
                                    rdMessage.set_Fields(0x003F0102, rdRDOSession.CreateOneOffEntryID(sRecevName, (string)oType, (string)rdMessage.get_Fields(0x0076001F)));
                                }
                                catch { }
                            }
                        }
                    }

                    // Same handling as received-by, applied to the received-on-behalf type,
                    // address and entry-id properties, with bRecevOnOver in place of bRecevOver.
                    bool bRecevOnOver = false;
                    oType = rdMessage.get_Fields(0x0077001F);
                    if (oType != null && (string)oType != "SMTP")
                    {
                        string sRecevName = ".";
                        if (rdMessage.ReceivedOnBehalfOfName != null && rdMessage.ReceivedOnBehalfOfName != "")
                            sRecevName = rdMessage.ReceivedOnBehalfOfName;
                        if ((string)oType == "EX" || (string)oType == "NGW")
                        {
                            string sReceiveAddress = "";

                            if (MainForm.exAddressList.ContainsKey(((string)rdMessage.get_Fields(0x0078001F)).ToLower()))
                            {
                                sReceiveAddress = MainForm.exAddressList[((string)rdMessage.get_Fields(0x0078001F)).ToLower()];
                            }
                            else
                            {
                                sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName);
                                if (sReceiveAddress != null)
                                {
                                    MainForm.exAddressList.Add(((string)rdMessage.get_Fields(0x0078001F)).ToLower(), sReceiveAddress);
                                }
                            }
                            if (sReceiveAddress == null)
                            {
                                sReceiveAddress = "";
                            }
                            if (sReceiveAddress == "" && (string)oType == "NGW")
                            {
                                if (sRecevName == ".")
                                    sRecevName = (string)rdMessage.get_Fields(0x0078001F);
                                rdMessage.set_Fields(0x0077001F, "SMTP");
                                try
                                {
                                    rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", (string)rdMessage.get_Fields(0x0078001F)));
                                }
                                catch { }
                            }

                            if (sReceiveAddress != "")
                            {
                                if (sRecevName == ".")
                                    sRecevName = sReceiveAddress;
                                rdMessage.set_Fields(0x0077001F, "SMTP");
                                rdMessage.set_Fields(0x0078001F, sReceiveAddress);
                                try
                                {
                                    rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", sReceiveAddress));
                                }
                                catch { }
                                bRecevOnOver = true;
                            }
                        }
                        else if ((string)oType == "NOTES")
                        {
                            string sReceiveAddress = "";
                            if (MainForm.exAddressList.ContainsKey((((string)rdMessage.get_Fields(0x0078001F))).ToLower()))
                            {
                                sReceiveAddress = MainForm.exAddressList[(((string)rdMessage.get_Fields(0x0078001F))).ToLower()];
                            }
                            else
                            {
                                if (rdMessage.ReceivedOnBehalfOfName.Contains("/"))
                                {
                                    sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName.Substring(0, rdMessage.ReceivedOnBehalfOfName.IndexOf("/")));
                                }
                                else
                                { 
                                    sReceiveAddress = NorraDor.EWSCode.EWSUtils.resolveName(ewsFolder.Service, rdMessage.ReceivedOnBehalfOfName);
                                }
                                if (sReceiveAddress != null)
                                {
                                    MainForm.exAddressList.Add(((string)rdMessage.get_Fields(0x0078001F)).ToLower(), sReceiveAddress);
                                }
                            }
                            if (sReceiveAddress == null)
                            {
                                sReceiveAddress = "";
                            }
                            // Unlike received-by, a "." name falls back only to the resolved
                            // address, which may be empty.
                            if (sRecevName == ".")
                                sRecevName = sReceiveAddress;
                            rdMessage.set_Fields(0x0077001F, "SMTP");
                            if (sReceiveAddress != "")
                            {
                                rdMessage.set_Fields(0x0078001F, sReceiveAddress);
                            }
                            try
                            {
                                rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(sRecevName, "SMTP", sReceiveAddress));
                            }
                            catch { }
                            bRecevOnOver = true;
                        }
                        if ((string)oType == "UNKNOWN")
                        {
                            NorraDor.Utilities.Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                        }
                        if (!bRecevOnOver)
                        {
                            if (rdMessage.get_Fields(0x0078001F) != null && (string)rdMessage.get_Fields(0x0078001F) != "")
                            {
                                if (sRecevName == ".")
                                {
                                    sRecevName = (string)rdMessage.get_Fields(0x0078001F);
                                }
                                try
                                {
                                    rdMessage.set_Fields(0x00430102, rdRDOSession.CreateOneOffEntryID(sRecevName, (string)oType, (string)rdMessage.get_Fields(0x0078001F)));
                                }
                                catch { }
                            }
                        }
                    }

                    // Contacts and distribution lists are rewritten only here. MessageClass is
                    // compared exactly, so any other class, including one that merely begins with
                    // these values, skips this block.
                    if (QueuetItem.useAddressReWrite)
                    {
                        if (rdMessage.MessageClass == "IPM.Contact")
                        {
                            // Each of the three contact addresses is looked up in
                            // MainForm.exMappings, a separate table from exAddressList, keyed by
                            // the lowercased address. A mapped address becomes SMTP. An unmapped
                            // NGW or NOTES address only has its type changed to SMTP, and an
                            // unmapped EX address is left unchanged.
                            Redemption.RDOContactItem rdContactMessage = (Redemption.RDOContactItem)rdMessage;

                            if (rdContactMessage.Email1AddressType != null && rdContactMessage.Email1AddressType != "SMTP")
                            {
                                if (rdContactMessage.Email1AddressType == "EX" || rdContactMessage.Email1AddressType == "NGW" || rdContactMessage.Email1AddressType == "NOTES")
                                {
                                    // The SMTP address is read from the mapping before the
                                    // address is replaced, and is then used for the one-off
                                    // entry id.
                                    if (MainForm.exMappings.ContainsKey(rdContactMessage.Email1Address.ToLower()))
                                    {
                                        string sContactSmtp1 = MainForm.exMappings[rdContactMessage.Email1Address.ToLower()].SMTPAddress;
                                        rdContactMessage.Email1AddressType = "SMTP";
                                        rdContactMessage.Email1Address = sContactSmtp1;
                                        try
                                        {
                                            rdContactMessage.Email1EntryID = rdRDOSession.CreateOneOffEntryID(sContactSmtp1, "SMTP", sContactSmtp1);
                                        }
                                        catch { }
                                    }
                                    else if (rdContactMessage.Email1AddressType == "NGW")
                                    {
                                        rdContactMessage.Email1AddressType = "SMTP";
                                    }
                                    // Runs after the mapping attempt. For a mapped address the
                                    // type is already SMTP and this does nothing, so it only
                                    // affects unmapped NOTES addresses.
                                    if (rdContactMessage.Email1AddressType == "NOTES")
                                    {
                                        rdContactMessage.Email1AddressType = "SMTP";
                                    }
                                }

                            }
                            // Same steps for the second contact address, and below for the third.
                            if (rdContactMessage.Email2AddressType != null && rdContactMessage.Email2AddressType != "SMTP")
                            {
                                if (rdContactMessage.Email2AddressType == "EX" || rdContactMessage.Email2AddressType == "NGW" || rdContactMessage.Email2AddressType == "NOTES")
                                {
                                    if (MainForm.exMappings.ContainsKey(rdContactMessage.Email2Address.ToLower()))
                                    {
                                        string sContactSmtp2 = MainForm.exMappings[rdContactMessage.Email2Address.ToLower()].SMTPAddress;
                                        rdContactMessage.Email2AddressType = "SMTP";
                                        rdContactMessage.Email2Address = sContactSmtp2;
                                        try
                                        {
                                            rdContactMessage.Email2EntryID = rdRDOSession.CreateOneOffEntryID(sContactSmtp2, "SMTP", sContactSmtp2);
                                        }
                                        catch { }
                                    }
                                    else if (rdContactMessage.Email2AddressType == "NGW")
                                    {
                                        rdContactMessage.Email2AddressType = "SMTP";
                                    }
                                    if (rdContactMessage.Email2AddressType == "NOTES")
                                    {
                                        rdContactMessage.Email2AddressType = "SMTP";
                                    }
                                }

                            }
                            if (rdContactMessage.Email3AddressType != null && rdContactMessage.Email3AddressType != "SMTP")
                            {
                                if (rdContactMessage.Email3AddressType == "EX" || rdContactMessage.Email3AddressType == "NGW" || rdContactMessage.Email3AddressType == "NOTES")
                                {
                                    if (MainForm.exMappings.ContainsKey(rdContactMessage.Email3Address.ToLower()))
                                    {
                                        string sContactSmtp3 = MainForm.exMappings[rdContactMessage.Email3Address.ToLower()].SMTPAddress;
                                        rdContactMessage.Email3AddressType = "SMTP";
                                        rdContactMessage.Email3Address = sContactSmtp3;
                                        try
                                        {
                                            rdContactMessage.Email3EntryID = rdRDOSession.CreateOneOffEntryID(sContactSmtp3, "SMTP", sContactSmtp3);
                                        }
                                        catch { }
                                    }
                                    else if (rdContactMessage.Email3AddressType == "NGW")
                                    {
                                        rdContactMessage.Email3AddressType = "SMTP";
                                    }
                                    if (rdContactMessage.Email3AddressType == "NOTES")
                                    {
                                        rdContactMessage.Email3AddressType = "SMTP";
                                    }
                                }
                            }
                        }
                        // For a distribution list, the one-off members are recorded by address
                        // before UpdateMembers is called, with the first name kept for each
                        // address. Any recorded address missing from Members afterwards is added
                        // back as an SMTP member under its recorded name, and the list is saved.
                        // Example: one-off members a and b, with only a present after the update,
                        // leads to one AddMemberEx call, for b.
                        if (rdMessage.MessageClass == "IPM.DistList")
                        {
                            Dictionary<string, string> sUMembers = new Dictionary<string, string>();

                            Redemption.RDODistListItem rdDistMessage = (Redemption.RDODistListItem)rdMessage;

                            foreach (Redemption.RDOAddressEntry oneOffEntry in rdDistMessage.OneOffMembers)
                            {
                                if (!sUMembers.ContainsKey(oneOffEntry.Address))
                                {
                                    sUMembers.Add(oneOffEntry.Address, oneOffEntry.Name);
                                }
                            }
                            rdDistMessage.UpdateMembers(true,false,false);
                            Dictionary<string, string> sMembers = new Dictionary<string, string>();
                            if (rdDistMessage.Members != null)
                            {
                                foreach (Redemption.RDOAddressEntry Entry in rdDistMessage.Members)
                                {
                                    if (!sMembers.ContainsKey(Entry.Address))
                                    {
                                        sMembers.Add(Entry.Address, Entry.Name);
                                    }
                                }
                            }
                            foreach (string sKey in sUMembers.Keys)
                            {
                                if (!sMembers.ContainsKey(sKey))
                                {
                                    rdDistMessage.AddMemberEx(sUMembers[sKey], sKey, "SMTP");
                                }
                            }
                            rdDistMessage.Save();
                        }
                    }

                }
                catch (Exception e)
                {
                    // Only the unsupported-PST error escapes, rethrown as a new Exception with the
                    // same message and without the original stack. Every other rewrite error is
                    // dropped and the message is still saved below.
                    if (e.Message.Contains("##### The current PST is unsupported"))
                    {
                        throw new Exception(e.Message);
                    }

                }
            }
            // Saves the copy in every case that reaches here, so the entry-id stamp and receipt
            // changes persist even when address rewriting is off or stopped part-way.
            rdMessage.Save();
        }

        /// <summary>
        /// On the normal pass, an oversize item is only logged and counted in overSizeCount. On the
        /// retry pass, unless DontExportOverSize is set, the source item is opened by pstEntryId
        /// and saved as a Unicode .msg under a new GUID name. It goes in PSTOverSizeDirectory, or
        /// in OverSizeDirectory when that is empty. A failure is logged and counted in errorCount.
        /// </summary>
        internal static void ProcessOverSizeMessage(bool TrackErrors, bool DontExportOverSize,Redemption.RDOSession rdRDOSession, string exportFileName, NorraDor.Custom_Objects.ImportItem impItem)
        {
            if (TrackErrors)
            {
                try
                {
                    if (!DontExportOverSize)
                    {
                        Redemption.RDOMail rdMessage = rdRDOSession.GetMessageFromID(impItem.pstEntryId);
                        NorraDor.Utilities.Utils.DebugLog("Saving Message to OverSize Directory", false);
                        if (MainForm.PSTOverSizeDirectory == "")
                        {
                            exportFileName = MainForm.OverSizeDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";
                        }
                        else
                        {
                            exportFileName = MainForm.PSTOverSizeDirectory + "\\" + System.Guid.NewGuid().ToString() + ".msg";
                        }
                        rdMessage.SaveAs(exportFileName, Redemption.rdoSaveAsType.olMSGUnicode);
                        // Releases the COM reference at once instead of waiting for finalization,
                        // then forces a collection.
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(rdMessage);
                        rdMessage = null;
                        GC.Collect();
                    }
                }
                catch
                {
                    NorraDor.Utilities.Utils.DebugLog("***** Error processing OverSize Message *****", false);
                    MainForm.errorCount++;
                }
            }
            else
            {
                NorraDor.Utilities.Utils.DebugLog("##### OverSize Message Detected Skipping #####", false);
                MainForm.overSizeCount++;
            }
        }
       


        /// <summary>
        /// Processes one source folder end to end. Each row is read and then skipped if its entry
        /// id or keys are known, routed to ProcessOverSizeMessage if flagged, or else exported to a
        /// .msg, rewritten by ProcessMessage and recorded in prProcessItems. Pending files go to
        /// ProcessMAPIUploads in batches. After the last row, the method waits for every slot queue
        /// to drain, clears uploadThreadRun, deletes all files in WorkingDirectory and resets
        /// progress. Any exception escaping the loop is rethrown, wrapped, with the same message.
        /// </summary>
        internal static void ProcessItemsMapiUploadOnly(System.Net.NetworkCredential ncCredentials, Redemption.RDOPstStore TempUploadStore, string tfTargetFolder, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, NorraDor.Custom_Objects.EWSFolderItemHash cnCurrentItemHash,Redemption.RDOFolder cnCurrentFolder, Redemption.RDOSession rdRDOSession, string ImportErrors,NorraDor.EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, Microsoft.Exchange.WebServices.Data.ExchangeService esExchangeService, bool TrackErrors, NorraDor.Custom_Objects.ImportQueueItem QueuetItem, bool Exchange, string FilterString, string fnFolderName, bool isOffice365, bool DontExportOverSize, List<MAPIUploadSlot> Slots)
        {
            bool bOut = true;
            int itemCounter = 0;
            ResetFolderStats();

            try
            {
                // prProcessItems maps each exported file name to its source entry id and holds the
                // files not yet handed to a slot. MessageSize sums the sizes of those items so a
                // large batch can be flushed early.
                System.Collections.Hashtable prProcessItems = new System.Collections.Hashtable();
                DateTime LastDiscover = DateTime.Now;
                string FileName = "";
                int MessageSize = 0;
                // Each call starts a new batch key, a fresh GUID, with an empty list in
                // ulUploadBatch.
                MainForm.cnCurrentGuid = Guid.NewGuid().ToString();
                MainForm.ulUploadBatch.Add(MainForm.cnCurrentGuid, new List<NorraDor.Custom_Objects.UploadItem>());
               
                ADODB.Recordset rsItemRecordSet = GetCurrentFolderItems(FilterString, cnCurrentFolder);

                FileName = MainForm.WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";

                int iProcessedItems = 0;
                bool DidSetProgressBar = false;

                System.Diagnostics.Stopwatch swMessageTiming = new System.Diagnostics.Stopwatch();
                swMessageTiming.Start();

                LogFolderStartPoint(rsItemRecordSet.RecordCount, cnCurrentItemHash.PSTCustomKeys.Count);
                // Progress is shown only for a non-empty folder. DidSetProgressBar makes the reset
                // at the end happen only when it was set here.
                if (rsItemRecordSet.RecordCount > 0)
                {
                    MainForm.CurrentFolderName = fnFolderName;
                    MainForm.CurrentFolderItemCountCVal = (int)rsItemRecordSet.RecordCount;
                    DidSetProgressBar = true;
                }

                while (!rsItemRecordSet.EOF)
                {
                    try
                    {
                        // The stop flag is checked once per row. The exception it raises goes to
                        // the per-item catch below like any other item failure.
                        if (MainForm.ApplicationStop)
                        {
                            throw new Exception("Application Stop");
                        }

                        // Unlicensed runs handle at most 15 rows per call, skipped rows included.
                        // On the 16th row the loop breaks, and the finally still moves the cursor.
                        // A folder of 20 rows leaves its last 5 unprocessed.
                        if (!MainForm.IsLicenced && iProcessedItems >= 15)
                        {
                            break;
                        }

                        iProcessedItems++;

                        // TotalItemCount is counted only on the first pass, so a retry does not
                        // count items twice. The folder counter is reset per call and counts on
                        // both passes.
                        if (!TrackErrors)
                        {
                            MainForm.TotalItemCount++;
                        }
                        

                        MainForm.CurrentFolderItemCountProcessedVal++;

                        // Recreates the list for the current batch key if it is missing.
                        if (!MainForm.ulUploadBatch.ContainsKey(MainForm.cnCurrentGuid))
                        {
                            MainForm.ulUploadBatch.Add(MainForm.cnCurrentGuid, new List<NorraDor.Custom_Objects.UploadItem>());
                        }

                        NorraDor.Custom_Objects.ImportItem impItem = GetImportItem(rsItemRecordSet,isOffice365,TrackErrors,Exchange);

                        bool SkipItem = false;

                        // Rows whose source entry id is in PSTCustomKeys are skipped without
                        // opening the item. The key comparison runs only when this test did not
                        // already skip the row and UseKeys is set.
                        if (cnCurrentItemHash.PSTCustomKeys.Contains(impItem.pstEntryId))
                        {
                            SkipItem = true;
                        }

                        if (MainForm.UseKeys && !SkipItem)
                        {
                            SkipItem = CheckDuplicateKeys(SkipItem,cnCurrentItemHash, rsItemRecordSet);
                        }
                      
                        if (! SkipItem)
                        {
                            if (!impItem.SkipLargeSize)
                            {
                                if (TrackErrors)
                                {
                                    NorraDor.Utilities.Utils.DebugLog("Retry Processing Message " + impItem.ReceivedTime + "   " + impItem.Subject + " Size : " + impItem.MessageSize.ToString() + " KB", false);
                                }

                                itemCounter++;

                                Redemption.RDOMail rdMessage = null;

                                // The item is reopened from the source store by entry id, and its
                                // Size is added to MessageSize for the batch size test. The export
                                // file is named after the entry id. An existing file of that name
                                // is deleted, or, if it cannot be deleted, a GUID name is used
                                // instead.
                                rdMessage = rdRDOSession.GetMessageFromID(impItem.pstEntryId);
                                FileName = MainForm.WorkingDirectory + "\\" + impItem.pstEntryId + ".msg";
                                MessageSize += rdMessage.Size;

                                if (System.IO.File.Exists(FileName))
                                {
                                    try
                                    {
                                        System.IO.File.Delete(FileName);
                                    }
                                    catch
                                    {
                                        FileName = MainForm.WorkingDirectory + "\\" + Guid.NewGuid().ToString() + ".msg";
                                    }
                                }

                                // ProcessMessage then works on this copy. The Hashtable key added
                                // below is the final file name, so when the GUID fallback was
                                // used, that name is what the upload slot receives.
                                rdMessage.SaveAs(FileName, Redemption.rdoSaveAsType.olMSGUnicode);
                                rdMessage = null;
                            
                                ProcessMessage(FileName, rdRDOSession, impItem, QueuetItem, ewsFolder);

                                // On the retry pass, the loop waits until the first slot's queue
                                // is empty before continuing. Together with a batch size of 1,
                                // this hands retried items over one at a time. Only Slots[0] is
                                // polled.
                                if (TrackErrors)
                                {
                                    while (Slots[0].ImportQueue.Count > 0)
                                    {
                                        System.Threading.Thread.Sleep(200);
                                    }
                                }

                                // Hashtable.Add throws if the same file name is already pending,
                                // and the per-item catch handles that exception.
                                prProcessItems.Add(FileName, impItem.pstEntryId);
                            
                                rdMessage = null;
                            }
                            else
                            {
                                ProcessOverSizeMessage(TrackErrors, DontExportOverSize, rdRDOSession, FileName, impItem);
                            }
                        }
                        else
                        {
                            if (!TrackErrors)
                            {
                                NorraDor.Utilities.Utils.DebugLog("Skipping Message Exists ", false);
                            }
                        }
                    }
                    catch (Exception eProcMsg)
                    {
                        // Item failures are logged and the loop moves on. On the retry pass, the
                        // failure is counted and the source item is saved under a GUID name in
                        // ImportErrors. MoveNext runs in the finally after this block, so the
                        // recordset still points at the failing row here. Errors while saving that
                        // copy are ignored.
                        NorraDor.Utilities.Utils.DebugLog("##### - Error proccessing message : " + eProcMsg.Message, false);

                        // ThreadAbortException is rethrown, so a thread abort ends the loop
                        // instead of being treated as an item failure.
                        if( eProcMsg is System.Threading.ThreadAbortException)
                        {
                            throw eProcMsg;
                        }

                        if (TrackErrors)
                        {
                            MainForm.errorCount++;
                            if (!System.IO.Directory.Exists(ImportErrors))
                            {
                                System.IO.Directory.CreateDirectory(ImportErrors);
                            }
                            try
                            {
                                
                                // This copy is located through the EntryID column, whichever
                                // column the Exchange flag chose for pstEntryId.
                                if(rsItemRecordSet.Fields["EntryID"]!=null)
                                {
                                    string sEntryId = (string)rsItemRecordSet.Fields["EntryID"].Value;
                                    string newfile = ImportErrors + "\\" + Guid.NewGuid().ToString() + ".msg";

                                    Redemption.RDOMail rdMessage = rdRDOSession.GetMessageFromID(sEntryId);
                                    rdMessage.SaveAs(newfile, Redemption.rdoSaveAsType.olMSGUnicode);
                                    NorraDor.Utilities.Utils.DebugLog("##### - Message with error " + rdMessage.Subject + " : filename " + newfile, false);
                                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(rdMessage);

                                    GC.Collect();
                                }

                            }
                            catch { }
                        }

                    }
                    finally
                    {
                        // Runs on success, failure and the licence break alike, so a failing row
                        // is never retried within this pass.
                        rsItemRecordSet.MoveNext();
                    }

                    // Flush check after every row: the batch goes to a slot when prProcessItems
                    // reaches upCount files or when MessageSize exceeds LargeUploadThreshold. With
                    // a BatchCount of 50, the 50th pending file triggers it, and a few large items
                    // can trigger it sooner. On the retry pass upCount is 1, so each exported item
                    // is sent alone.
                    try
                    {
                        int upCount = MainForm.BatchCount;
                        if (TrackErrors)
                        {
                            upCount = 1;
                        }

                        if(prProcessItems.Count >= upCount || MessageSize > MainForm.LargeUploadThreshold)
                        {
                            swMessageTiming.Stop();

                            if (!TrackErrors)
                            {
                                NorraDor.Utilities.Utils.DebugLog("----- Download Processing Time : " + swMessageTiming.Elapsed.TotalSeconds + " size " + MessageSize.ToString(), true);
                            }

                            MessageSize = 0;
                            swMessageTiming.Reset();
                            swMessageTiming.Start();

                            System.Diagnostics.Stopwatch swETime = new System.Diagnostics.Stopwatch();
                            swETime.Start();

                            // ProcessMAPIUploads blocks until a slot is idle and copies the file
                            // names into a new batch, which is why prProcessItems can be cleared
                            // right after.
                            ProcessMAPIUploads(Slots, TempUploadStore, tfTargetFolder, "Inline ", prProcessItems,  QueuetItem, ewsFolder, esExchangeServiceBinding, esExchangeService, TrackErrors, ncCredentials,LastDiscover);

                            prProcessItems.Clear();
                            swETime.Stop();
                            GC.Collect();
                            bOut = true;
                            // After a flush, the loop waits while more than 20 entries are in
                            // uploadThreadQueue, polling every 2 seconds. bOut limits the wait
                            // message to one log line per flush.
                            int RMxQueue = 20;
                            if (MainForm.Office365Version >= 15)
                            {
                                RMxQueue = 20;
                            }

                            while (MainForm.uploadThreadQueue.Count > RMxQueue)
                            {
                                if(bOut)
                                {
                                    NorraDor.Utilities.Utils.DebugLog("Wait on uploadthread queue over 20 : current Value : " + MainForm.uploadThreadQueue.Count + " EWSTime : " + MainForm.ewsTime.ToString() + " EWSDelTime " + MainForm.DelEWSTime + " : EWSImpTime : " + MainForm.ImpEWSTime, false);
                                    bOut = false;
                                }
                                   
                                System.Threading.Thread.Sleep(2000);
                            }
                        }

                    }
                    catch (Exception ePost)
                    {
                        
                        NorraDor.Utilities.Utils.DebugLog("##### -Error in Conversion Process " + ePost.Message, false);
                    }
                }

                // Files left over in the last partial batch are sent after the loop, followed by a
                // two-second pause.
                if (prProcessItems.Count > 0)
                {
                    swMessageTiming.Stop();
                    NorraDor.Utilities.Utils.DebugLog("----- Download Processing Time : " + swMessageTiming.Elapsed.TotalSeconds, true);
                    ProcessMAPIUploads(Slots, TempUploadStore, tfTargetFolder, "Inline ", prProcessItems, QueuetItem, ewsFolder, esExchangeServiceBinding, esExchangeService, TrackErrors, ncCredentials, LastDiscover);
                    System.Threading.Thread.Sleep(2000);
                }
                prProcessItems.Clear();
                // A further three-second pause happens only if at least one item was exported in
                // this call.
                if (itemCounter > 0)
                {
                    System.Threading.Thread.Sleep(3000);
                }
                NorraDor.Utilities.Utils.DebugLog("Wait for uploads to finish for folders ", false);
                
                // Waits until every slot queue is empty, polling every 2 seconds and logging once
                // per slot.
                foreach (MAPIUploadSlot oneslot in Slots)
                {
                    bOut = true;
                    while(oneslot.ImportQueue.Count > 0)
                    {
                        System.Threading.Thread.Sleep(2000);
                        if (bOut)
                        {
                            NorraDor.Utilities.Utils.DebugLog("Wait for uploads to finish for Slot " + oneslot.SlotNumber, false);
                            bOut = false;
                        }

                    }
                }
                
                bOut = true;
             
                try
                {
                    MainForm.uploadThreadRun = false;
                }
                catch { }

                // Deletes every file in WorkingDirectory and ignores files that cannot be deleted.
                // This runs only after the slot queues are empty, since the queued batches name
                // files in this directory.
                foreach(string sFileName in System.IO.Directory.GetFiles(MainForm.WorkingDirectory))
                {
                    try
                    {
                        System.IO.File.Delete(sFileName);
                    }
                    catch
                    { }
                }

                if (DidSetProgressBar)
                {
                    MainForm.CurrentFolderItemCountCVal = 0;
                    MainForm.CurrentFolderItemCountProcessedVal = 0;
                    MainForm.CurrentFolderDataProccessed = 0;
                    MainForm.CurrentFolderName = "";
                }

                // For a contacts folder, when Office365Version is 15 or higher,
                // EWSUtils.FixContactsDisplayName is applied to the target folder after the
                // import.
                if (MainForm.Office365Version >= 15 && ewsFolder is Microsoft.Exchange.WebServices.Data.ContactsFolder)
                {
                    NorraDor.EWSCode.EWSUtils.FixContactsDisplayName((Microsoft.Exchange.WebServices.Data.ContactsFolder)ewsFolder);
                }

            }
            catch (Exception eItemMain)
            {
                // Rethrows whatever escaped as a new Exception with the same message and the
                // original as its inner exception.
                throw new Exception(eItemMain.Message,eItemMain);
            }

        }

        /// <summary>
        /// Hands the pending files to an upload slot. It scans UploadSlots in order for one whose
        /// ImportQueue is empty, sleeping 2 seconds after each busy slot and repeating the scan
        /// until one is free. With three slots of which the first two are busy, the third is taken
        /// after 4 seconds. The chosen slot is pointed at tfTargetFolder if it has no target or a
        /// different one, then receives one MAPIUploadBatch listing the file names. The Hashtable
        /// itself is not kept.
        /// </summary>
        internal static void ProcessMAPIUploads(List<MAPIUploadSlot> UploadSlots,Redemption.IRDOPstStore TempUploadStore, string tfTargetFolder, string ThreadDesc, System.Collections.Hashtable prProcessItems, NorraDor.Custom_Objects.ImportQueueItem QueuetItem, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, NorraDor.EWSProxy.ExchangeServiceBinding esExchangeServiceBinding, Microsoft.Exchange.WebServices.Data.ExchangeService esExchangeService, bool TrackErrors, System.Net.NetworkCredential ncCredentials,DateTime LastDiscover)
        {
            // The stop flag is checked once, before any waiting for a slot.
            if (MainForm.ApplicationStop)
            {
                throw new Exception("Application Stop");
            }

            MAPIUploadSlot useSlot = null;
            
            while(useSlot ==null)
            {
                foreach(MAPIUploadSlot cnSlot in UploadSlots)
                {
                    if(cnSlot.ImportQueue.Count == 0)
                    {
                        useSlot = cnSlot;
                       
                        if(useSlot.TargetFolder == null)
                        {
                            useSlot.SetTargetFolder(tfTargetFolder);
                        }
                        // tfTargetFolder is compared with the slot's TargetFolder.EntryID, so it
                        // is an entry id string. SetTargetFolder is called again only when the two
                        // differ.
                        if (useSlot.TargetFolder.EntryID == tfTargetFolder)
                        {
                            break;
                        }
                        else
                        {
                            useSlot.SetTargetFolder(tfTargetFolder);
                        }
                        break;
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            }

            // The batch records TrackErrors and the target entry id along with the file names,
            // which are the keys of prProcessItems in Hashtable enumeration order.
            NorraDor.Custom_Objects.MAPIUploadBatch cnBatch = new Custom_Objects.MAPIUploadBatch();
            cnBatch.TrackErrors = TrackErrors;
            cnBatch.TargetFolderId = tfTargetFolder;
            foreach (string sMSG in prProcessItems.Keys)
            {
                cnBatch.ExportedMSGFile.Add(sMSG);
            }
            useSlot.ImportQueue.Add(cnBatch);

        }
        /// <summary>
        /// Clears RunOkay on every slot and returns at once, without waiting for queues to drain.
        /// </summary>
        internal static void ShutDownSlots(List<MAPIUploadSlot> UploadSlots)
        {
            foreach (MAPIUploadSlot oneSlot in UploadSlots)
            {
                oneSlot.RunOkay = false;
            }
        }
        /// <summary>
        /// Returns a folder's MAPI entry id as an uppercase hex string with no separators. It looks
        /// in EwsFolderList under the lowercased name that pfFolders gives for pfPSTFolder, and
        /// uses that folder's PR_Entry_Id if it already holds one. Otherwise cnCurrentEWSFolder,
        /// which may be a different folder object, is loaded with its first-class properties plus
        /// both definitions and read instead. The result is an empty string when neither has the
        /// property. A missing key in either dictionary throws KeyNotFoundException.
        /// </summary>
        internal static string GetMapiFolderId(Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition PR_Entry_Id, Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition PR_SOURCE_KEY, Microsoft.Exchange.WebServices.Data.Folder cnCurrentEWSFolder, Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder> EwsFolderList, Dictionary<string, string> pfFolders, string pfPSTFolder)
        {
            object objectTestValue = null;

            string PST_FolderId = "";

            if (EwsFolderList[pfFolders[pfPSTFolder].ToLower()].TryGetProperty(PR_Entry_Id, out objectTestValue))
            {
                // BitConverter.ToString gives "0A-1B-FF" for the bytes 0x0A, 0x1B, 0xFF, and
                // removing the dashes gives "0A1BFF".
                PST_FolderId = System.BitConverter.ToString((byte[])objectTestValue).Replace("-", "");
            }
            else
            {
                Microsoft.Exchange.WebServices.Data.PropertySet entryIdProperty = new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.PropertySet.FirstClassProperties);
                entryIdProperty.Add(PR_Entry_Id);
                entryIdProperty.Add(PR_SOURCE_KEY);
                // Load fetches the listed properties from the server before TryGetProperty checks
                // again.
                cnCurrentEWSFolder.Load(entryIdProperty);

                if (cnCurrentEWSFolder.TryGetProperty(PR_Entry_Id, out objectTestValue))
                {
                    PST_FolderId = System.BitConverter.ToString((byte[])objectTestValue).Replace("-", "");
                }
            }
            return PST_FolderId;
        }
    }
}
