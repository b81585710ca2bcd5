/*
 * Finds Exchange items whose embedded item attachments carry recipients with empty entry-ID fields
 * and rebuilds those attachments with new one-off entry IDs. FixAttachItemsEWS pages through an
 * EWS folder with a "has attachments" query, maps each hit to a Redemption message by its binary
 * entry ID, copies the untouched message to the target folder once, then exports, repairs and
 * re-attaches each affected embedded message. checkEmbeeded walks a Redemption message's
 * attachment table, recursing into nested embedded messages, and reports whether any embedded
 * recipient lacks those fields. Both methods use Redemption MAPI tables queried through ExecSQL,
 * which return ADODB recordsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using NorraDor.EWSProxy;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using ADODB;
using NorraDor.RedemptionCode;
using NorraDor.Utilities;
using Microsoft.Exchange.WebServices.Data;

using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using TextBody = Microsoft.Exchange.WebServices.Data.TextBody;
using WebCredentials = Microsoft.Exchange.WebServices.Data.WebCredentials;

namespace NorraDor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns true when updateAttachment is already true on entry or any embedded message at
        /// any depth has a recipient with a missing or empty entry-ID column; the flag is threaded
        /// through recursion so one hit short-circuits deeper scans.
        /// </summary>
        public bool checkEmbeeded(Redemption.RDOMail rdMail, bool updateAttachment)
        {
            Hashtable embeededProps = new Hashtable();

            _Recordset embeededMail = null;
            // Reads one column per attachment row; only rows whose value is 5 are treated as
            // embedded messages below.
            embeededMail =
                (Recordset)
                    rdMail.Attachments.MAPITable.ExecSQL(
                        "Select \"http://schemas.microsoft.com/mapi/proptag/0x37050003\" From Folders");

            // count starts at the row total and is used as the 1-based Attachments index, so the
            // recordset is walked from its last row while count falls in step, e.g. 3 rows give
            // indexes 3, 2, 1.
            int count = embeededMail.RecordCount;

            embeededMail.MoveLast();

            // BOF turns true after MovePrevious passes the first row, which ends the loop; an
            // empty recordset starts at BOF and is skipped entirely.
            while (embeededMail.BOF == false)
            {
                try
                {

                    // The null check comes first so the int cast is not applied to an absent
                    // value.
                    if (
                        embeededMail.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x37050003\""].Value != null &&
                        (int) embeededMail.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x37050003\""].Value == 5)
                    {


                        // Recipient fields are only examined when the embedded message has at
                        // least one recipient.
                        if ((((Redemption.RDOMail) rdMail.Attachments[count].EmbeddedMsg).Recipients).Count > 0)
                        {
                            _Recordset recipients = null;

                            int i = 1;

                            recipients =
                                (Recordset)
                                    ((Redemption.RDOMail) rdMail.Attachments[count].EmbeddedMsg).Recipients.MAPITable
                                        .ExecSQL(
                                            "Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x3001001E\",\"http://schemas.microsoft.com/mapi/proptag/0x3002001E\",\"http://schemas.microsoft.com/mapi/proptag/0x3003001E\",\"http://schemas.microsoft.com/mapi/proptag/0x0FF90102\",\"http://schemas.microsoft.com/mapi/proptag/0x5FF70102\" from Folder");

                            // Holds the column names the recipient query actually returned, so a
                            // requested column that the provider left out can be detected by name.
                            Hashtable attachFields = new Hashtable();

                            for (int x = 0; x < recipients.Fields.Count; x++)
                            {
                                attachFields.Add(recipients.Fields[x].Name, 0);
                            }

                            while (recipients.EOF != true)
                            {
                                try
                                {
                                    // An empty value in this column marks the embedded message for
                                    // update.
                                    if (recipients.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x5FF70102\""].Value != null && recipients.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x5FF70102\""].Value.ToString() == "")
                                    {
                                        updateAttachment = true;
                                    }

                                    // A missing column counts the same as an empty value.
                                    if (!attachFields.ContainsKey("\"http://schemas.microsoft.com/mapi/proptag/0x0FF90102\""))
                                    {
                                        updateAttachment = true;
                                    }
                                    else if (recipients.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x0FF90102\""].Value != null && recipients.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x0FF90102\""].Value.ToString() == "")
                                    {
                                        updateAttachment = true;
                                    }
                                }
                                catch { }
                                finally
                                {
                                    // The move sits in finally so a row that throws still advances
                                    // and the loop reaches EOF.
                                    recipients.MoveNext();
                                    i++;
                                }
                            }
                        }

                        // Nested attachments are only searched while nothing has been found, and
                        // the recursive call receives the current flag so it can return early with
                        // the same answer.
                        if (updateAttachment == false &&
                            (((Redemption.RDOMail) rdMail.Attachments[count].EmbeddedMsg).Attachments).Count > 0)
                        {
                            updateAttachment =
                                checkEmbeeded(rdMail.Attachments[count].EmbeddedMsg, updateAttachment);
                        }
                    }
                }
                catch {}
                finally
                {
                    // Stepping back in finally keeps count aligned with the current row even when
                    // a row's checks throw, since the empty catch swallows errors.
                    embeededMail.MovePrevious();
                    count--;
                }
            }

            return updateAttachment;
        }


        /// <summary>
        /// Pages through ewsFolder in blocks of 100, repairs qualifying items in place through
        /// rdRDOSession and saves a pre-repair copy of each changed message into tfTargetFolder;
        /// TrackErrors suppresses the folder-progress fields and thread-count logging.
        /// </summary>
        public void FixAttachItemsEWS(Folder ewsFolder, Redemption.RDOFolder tfTargetFolder,
            Redemption.RDOFolder srSourceFolder, Redemption.RDOSession rdRDOSession, bool TrackErrors, string FolderPath)
        {
            // With this query string the filtered FindItems overload is used on every page.
            string filterText = "hasattachment:true";
            Stopwatch stFolderStats = new Stopwatch();
            stFolderStats.Start();


            var bsrProcessedItems = new List<string>();


            var hashArray = RDOUtils.GetFolderHashOp(tfTargetFolder);
            var h1 = hashArray[0];
            var h2 = hashArray[1];

            bool isCurrentFolder = false;

            // Progress counters are cleared before SourceItems may set them, so a folder with no
            // matches reports zero.
            CurrentFolderItemCountProcessedVal = 0;
            CurrentFolderItemCountCVal = 0;

            CurrentFolderName = "";

            Recordset SourceItems = null;
            // The MAPI-side query only runs when the FilterString field is empty; its row count
            // feeds the progress display and nothing else here.
            if (FilterString == "")
            {
                SourceItems =
                    (Recordset)
                        srSourceFolder.Items.MAPITable.ExecSQL(
                            "Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/pstImportEntryID\",ReceivedTime,Subject,Size from Folder where \"http://schemas.microsoft.com/mapi/proptag/0x0E1B000B\" = 'true'");
            }


            // isCurrentFolder records whether this call set the progress fields, so only that case
            // clears them at the end.
            if (SourceItems != null && SourceItems.RecordCount > 0 && (!TrackErrors))
            {
                CurrentFolderName = FolderPath;
                CurrentFolderItemCountCVal = SourceItems.RecordCount;
                isCurrentFolder = true;
            }

            // The view fetches the binary sourceKeyProp and entryIdProp plus size and subject;
            // attachments are loaded separately per page below.
            ItemView itemView = new ItemView(100);
            ExtendedPropertyDefinition sourceKeyProp = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            ExtendedPropertyDefinition entryIdProp = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
            PropertySet propertySet = new PropertySet(BasePropertySet.IdOnly);
            propertySet.Add(sourceKeyProp);
            propertySet.Add(entryIdProp);
            propertySet.Add(ItemSchema.Size);
            propertySet.Add(ItemSchema.Subject);
            itemView.PropertySet = propertySet;

            FindItemsResults<Item> findResults = null;

            do
            {
                 // The stopwatch is restarted per page, so the final Stop and Reset only affect
                 // the last page's timer.
                 stFolderStats = new Stopwatch();
                stFolderStats.Start();


                findResults = null;
                GC.Collect();
              

                if (!TrackErrors)
                {
                    Utils.DebugLog("Current thread count " + exportBatches.Count,false);
                }

                try
                {
                    if(filterText=="")
                    {
                        findResults = ewsFolder.FindItems(itemView);
                    }

                    else
                    {
                        findResults = ewsFolder.FindItems(filterText, itemView);
                    }
                    
                }
                catch (Exception FindItemException
                    )
                {
                    // Utils.ProcessBackoff decides for service errors; any other exception, or a
                    // false result, falls back to a fixed 60 second wait.
                    bool throttlingexception = false;
                    if (FindItemException is ServiceResponseException)
                    {
                        throttlingexception = Utils.ProcessBackoff(FindItemException);
                    }
                    if (throttlingexception == false)
                    {
                        Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                        Thread.Sleep(60000);
                    }
                    Utils.DebugLog("FindItems Error : " + FindItemException.Message, false);

                    // The retry sits outside the try, so a second failure is not caught here and
                    // leaves the method.
                    if (filterText == "")
                    {
                        findResults = ewsFolder.FindItems(itemView);
                    }

                    else
                    {
                        findResults = ewsFolder.FindItems(filterText, itemView);
                    }
                }


                // findResults is non-null here because either the first call or the retry returned
                // it.
                if (findResults.Items.Count > 0)
                {

                    PropertySet psItemGet = new PropertySet(BasePropertySet.IdOnly);
                    psItemGet.Add(entryIdProp);
                    psItemGet.Add(ItemSchema.Subject);
                    psItemGet.Add(ItemSchema.Attachments);

                    try
                    {
                        // A batched load adds the entry ID, subject and attachment collection to
                        // every item of the page in one request.
                        ewsFolder.Service.LoadPropertiesForItems(findResults.Items, psItemGet);
                    }
                    catch (Exception Ex)
                    {
                        // After a failed load the page is still walked; items whose attachments
                        // did not load fail inside the per-item try and are logged there.
                        bool throttlingexception = false;
                        if (Ex is ServiceResponseException)
                        {
                            throttlingexception = Utils.ProcessBackoff(Ex);
                        }
                        if (throttlingexception == false)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                            Thread.Sleep(60000);
                        }
                    }


                    Utils.DebugLog("Processing " + findResults.Items.Count + " Items with Attachments", false);

                    foreach (Item rm in findResults.Items)
                    {
                        // Counters grow for every item on the page, whether or not it ends up
                        // being repaired.
                        TotalItemCount++;
                        CurrentFolderItemCountCVal++;
                        try
                        {
                            bool hasitemAttachments = false;

                            // Only ItemAttachment entries (embedded items) trigger the Redemption
                            // work; file attachments alone skip the item.
                            foreach (Attachment it in rm.Attachments)
                            {
                                if (it is ItemAttachment)
                                {
                                    hasitemAttachments = true;
                                }
                            }

                            if (hasitemAttachments)
                            {

                                Utils.DebugLog("Processing Items Attachments on : " + rm.Subject, false);

                                object objEntryID = null;


                                if (rm.TryGetProperty(entryIdProp, out objEntryID))
                                {

                                    bool ResaveNeeded = false;

                                    // The entry ID bytes become an uppercase hex string without
                                    // separators, e.g. bytes 0A 1B give "0A1B", which is the form
                                    // passed to GetMessageFromID.
                                    var rdSRMail =
                                        rdRDOSession.GetMessageFromID(
                                            BitConverter.ToString((byte[]) objEntryID).Replace("-", ""));


                                    // Attachments are visited from the highest 1-based index down,
                                    // so the Delete and Add at index c only append at the end and
                                    // never shift an index still to be visited.
                                    for (int c = rdSRMail.Attachments.Count; c > 0; c--)
                                    {
                                        if (rdSRMail.Attachments[c].Type == Redemption.rdoAttachmentType.olEmbeddeditem)
                                        {
                                            bool processattachment = false;

                                            if ((rdSRMail.Attachments[c].EmbeddedMsg) != null)
                                            {

                                                for (int rn = rdSRMail.Attachments[c].EmbeddedMsg.Recipients.Count; rn > 0;
                                                    rn--)
                                                {

                                                    var rdrn =
                                                        rdSRMail.Attachments[c].EmbeddedMsg.Recipients[rn];

                                                    // Field values are read as object arrays; an array
                                                    // of length 0 counts as empty, while a null value
                                                    // leaves processattachment unchanged.
                                                    var rPST_MSGone = rdrn.Fields[0x0FF90102];
                                                    var rPST_MSGtwo = rdrn.Fields[0x5FF70102];

                                                    if (rPST_MSGone!=null && ((object[]) rPST_MSGone).Length == 0)
                                                    {
                                                        processattachment = true;
                                                    }

                                                    if (rPST_MSGtwo!=null && ((object[])rPST_MSGtwo).Length == 0)
                                                    {
                                                        processattachment = true;
                                                    }
                                                }


                                                if (processattachment)
                                                {
                                                    // ResaveNeeded limits the copy to one per message,
                                                    // taken before its first attachment is replaced, so
                                                    // tfTargetFolder gets the pre-repair state even when
                                                    // several attachments are rebuilt.
                                                    if (!ResaveNeeded)
                                                    {
                                                        rdSRMail.CopyTo(tfTargetFolder);
                                                        ResaveNeeded = true;
                                                    }

                                                    // A GUID file name keeps each exported attachment
                                                    // distinct within WorkingDirectory.
                                                    var workingfilename = WorkingDirectory + "\\" + Guid.NewGuid() +
                                                                          ".msg";
                                                    rdSRMail.Attachments[c].EmbeddedMsg.SaveAs(workingfilename, 9);

                                                    // Reopening the exported file gives a standalone
                                                    // message whose recipients can be edited and saved
                                                    // without touching the parent.
                                                    var rdAmail =
                                                        rdRDOSession.GetMessageFromMsgFile(workingfilename, false);

                                                    for (int rn = rdAmail.Recipients.Count; rn > 0;
                                                        rn--)
                                                    {
                                                        bool isResaveNeeded = false;
                                                        var rdrn =
                                                            rdAmail.Recipients[rn];


                                                        var rPST_MSGone = rdrn.Fields[0x0FF90102];
                                                        var rPST_MSGtwo = rdrn.Fields[0x5FF70102];

                                                        if (rPST_MSGone != null && ((object[])rPST_MSGone).Length == 0)
                                                        {
                                                            // Name falls back to the address, then "."; the
                                                            // address below falls back to that name, so the
                                                            // one-off ID always gets non-null strings, e.g. a
                                                            // recipient with only an address uses it for both.
                                                            var name = rdrn.Name ?? (rdrn.Address ?? ".");
                                                            // The address type comes from the recipient's own
                                                            // field when present, otherwise "SMTP".
                                                            var addrType = rdrn.Fields[0x3002001E] ?? "SMTP";

                                                            string addrType1 = addrType.ToString();

                                                            var address = rdrn.Address;
                                                            address = address ?? name;

                                                            rdrn.Fields[0x0FF90102] =
                                                                rdRDOSession.CreateOneOffEntryID(name, addrType1, address, false, false);

                                                            isResaveNeeded = true;
                                                        }

                                                        // Same rebuild for the second entry-ID field, using
                                                        // the same name, type and address fallbacks.
                                                        if (rPST_MSGtwo != null && ((object[])rPST_MSGtwo).Length == 0)
                                                        {
                                                            var name = rdrn.Name ?? (rdrn.Address ?? ".");
                                                            var addrType = rdrn.Fields[0x3002001E] ?? "SMTP";

                                                            string addrType1 = addrType.ToString();


                                                            var address = rdrn.Address;
                                                            address = address ?? name;

                                                            rdrn.Fields[0x5FF70102] =
                                                                rdRDOSession.CreateOneOffEntryID(name, addrType1, address, false, false);

                                                            isResaveNeeded = true;
                                                        }

                                                        // Saving happens per recipient, but only when one of
                                                        // its two fields was rewritten.
                                                        if (isResaveNeeded)
                                                        {
                                                            rdAmail.Save();
                                                        }
                                                    }

                                                    Utils.DebugLog("Updated attachment", false);
                                                    // The original embedded attachment is removed and
                                                    // the repaired message appended in its place, then
                                                    // the parent is saved so both changes persist.
                                                    rdSRMail.Attachments[c].Delete();

                                                    rdSRMail.Attachments.Add(rdAmail);

                                                    rdSRMail.Save();

                                                }

                                            }

                                        }
                                    }
                                    // Dropping the reference lets the Redemption object be
                                    // released before the next item.
                                    rdSRMail = null;

                                }

                            }
                        }
                        catch (System.Exception ex)
                        {
                            Utils.DebugLog("#### Error processing Message " + ex.Message, false);
                        }
                    }
                }

                // The offset advances by the number of items returned, so a short final page still
                // lands correctly before MoreAvailable ends the loop.
                itemView.Offset = itemView.Offset + findResults.Items.Count;
            } while (findResults.MoreAvailable);


            // Clears the progress fields only when this call set them.
            if (isCurrentFolder)
            {
                CurrentFolderName = "";
                CurrentFolderItemCountCVal = 0;
            }

            if (!TrackErrors)
            {
                stFolderStats.Stop();
                stFolderStats.Reset();
            }
            // Forces a collection so Redemption and EWS objects from the last page can be released
            // before returning.
            GC.Collect();
        }


    }
}
