namespace NorraDor.EWSCode
{
    using Microsoft.Exchange.WebServices.Data;
    using NorraDor.Custom_Objects;
    using NorraDor.EWSCode;
    using NorraDor.EWSProxy;
    using NorraDor.Utilities;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    internal class EWSFactor
    {
        /// <summary>
        /// The property set asks only for the item id plus the two receipt-request flags. Items
        /// bound with it are ready for processReadRecipients or processReadUpdates.
        /// </summary>
        internal static PropertySet getReadRecpPropertySet()
        {
            var Readset = new PropertySet(BasePropertySet.IdOnly);

            var pR_NON_RECEIPT_NOTIFICATION_REQUESTED = new ExtendedPropertyDefinition(3078, MapiPropertyType.Boolean);
            var pR_READ_RECEIPT_REQUESTED = new ExtendedPropertyDefinition(41, MapiPropertyType.Boolean);

            Readset.Add(pR_NON_RECEIPT_NOTIFICATION_REQUESTED);
            Readset.Add(pR_READ_RECEIPT_REQUESTED);

            return Readset;
        }

        /// <summary>
        /// Clears both receipt-request flags when either one is true, then marks the message
        /// read. This costs up to two server updates per item.
        /// </summary>
        internal static void processReadUpdates(Item dnItem, string ReceivedTime, string msSubject)
        {
            var pR_NON_RECEIPT_NOTIFICATION_REQUESTED = new ExtendedPropertyDefinition(3078, MapiPropertyType.Boolean);
            var pR_READ_RECEIPT_REQUESTED = new ExtendedPropertyDefinition(41, MapiPropertyType.Boolean);
            bool flgUpdateItem = false;

            object pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue = null;
            // TryGetProperty returns false when the item does not carry the property, so an absent
            // flag counts as false.
            if (dnItem.TryGetProperty(pR_NON_RECEIPT_NOTIFICATION_REQUESTED, out pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue))
            {
                if ((bool)pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue)
                {
                    flgUpdateItem = true;
                }
            }

            object pR_READ_RECEIPT_REQUESTEDValue = null;
            if (dnItem.TryGetProperty(pR_READ_RECEIPT_REQUESTED, out pR_READ_RECEIPT_REQUESTEDValue))
            {
                if ((bool)pR_READ_RECEIPT_REQUESTEDValue)
                {
                    flgUpdateItem = true;
                }
            }

            // Both flags are written together, so one left set cannot survive beside the cleared
            // one.
            if (flgUpdateItem)
            {
                dnItem.SetExtendedProperty(pR_NON_RECEIPT_NOTIFICATION_REQUESTED, false);
                dnItem.SetExtendedProperty(pR_READ_RECEIPT_REQUESTED, false);
                dnItem.Update(ConflictResolutionMode.AlwaysOverwrite);
            }

            ((EmailMessage)dnItem).IsRead = true;
            Utils.DebugLog("Updated Read Status - " + ReceivedTime + "   " + msSubject, false);
            // Runs even when the flags were untouched, so every item gets at least this one
            // update.
            dnItem.Update(ConflictResolutionMode.AlwaysOverwrite);
        }

        /// <summary>
        /// Same flag clearing as processReadUpdates, but the read state is left as it is.
        /// </summary>
        internal static void processReadRecipients(Item dnItem)
        {
            var pR_NON_RECEIPT_NOTIFICATION_REQUESTED = new ExtendedPropertyDefinition(3078, MapiPropertyType.Boolean);
            var pR_READ_RECEIPT_REQUESTED = new ExtendedPropertyDefinition(41, MapiPropertyType.Boolean);
            object pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue = null;
            bool flgUpdateItem = false;

            if (dnItem.TryGetProperty(pR_NON_RECEIPT_NOTIFICATION_REQUESTED, out pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue))
            {
                if ((bool)pR_NON_RECEIPT_NOTIFICATION_REQUESTEDValue)
                {
                    flgUpdateItem = true;
                }
            }

            object pR_READ_RECEIPT_REQUESTEDValue = null;
            if (dnItem.TryGetProperty(pR_READ_RECEIPT_REQUESTED, out pR_READ_RECEIPT_REQUESTEDValue))
            {
                if ((bool)pR_READ_RECEIPT_REQUESTEDValue)
                {
                    flgUpdateItem = true;
                }
            }

            if (flgUpdateItem)
            {
                dnItem.SetExtendedProperty(pR_NON_RECEIPT_NOTIFICATION_REQUESTED, false);
                dnItem.SetExtendedProperty(pR_READ_RECEIPT_REQUESTED, false);
                dnItem.Update(ConflictResolutionMode.AlwaysOverwrite);
            }
        }
        /// <summary>
        /// Appends the recoverable-items root and its subfolders to ffResults when the queue item
        /// asks for the dumpster. On failure it logs, counts the error and returns ffResults with
        /// whatever was already added. It rethrows only when a stop has been requested.
        /// </summary>
        internal static Microsoft.Exchange.WebServices.Data.FindFoldersResults AddDumpsterFolders(ExchangeService esExchangeService, ExportQueueItem exQueueItem, FindFoldersResults ffResults)
        {
            try
            {
                var pR_ENTRYID = new ExtendedPropertyDefinition(4095, MapiPropertyType.Binary);
                var pR_FOLDER_PATH = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);

                var psFolderTreePropSet = new PropertySet(BasePropertySet.FirstClassProperties);
                psFolderTreePropSet.Add(pR_FOLDER_PATH);
                psFolderTreePropSet.Add(pR_ENTRYID);

                if (exQueueItem.ExportDumpster)
                {
                    FolderId fiRootFolderid = null;
                    FindFoldersResults ffSubFolders = null;
                    Microsoft.Exchange.WebServices.Data.Folder fRootFolder;
                    // ExpMailbox picks the primary mailbox's recoverable items; otherwise the
                    // archive's are used.
                    if (exQueueItem.ExpMailbox)
                    {
                        fiRootFolderid = new FolderId(WellKnownFolderName.RecoverableItemsRoot, exQueueItem.ExportMailbox);
                        try
                        {
                            ffSubFolders = EWSUtils.GetFolderHierarchy(esExchangeService, fiRootFolderid);
                        }
                        catch (Exception f)
                        {
                            // When ProcessBackoff returns false, a fixed 60 second wait is used
                            // before the single retry. A second failure goes to the outer catch.
                            bool flgBackoff = false;
                            if (f is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                            {
                                flgBackoff = Utils.ProcessBackoff((Microsoft.Exchange.WebServices.Data.ServiceResponseException)f);
                            }
                            if (!flgBackoff)
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                System.Threading.Thread.Sleep(60000);
                            }
                            ffSubFolders = EWSUtils.GetFolderHierarchy(esExchangeService, fiRootFolderid);
                        }
                    }
                    else
                    {
                        fiRootFolderid = new FolderId(WellKnownFolderName.ArchiveRecoverableItemsRoot, exQueueItem.ExportMailbox);
                        try
                        {
                            ffSubFolders = EWSUtils.GetFolderHierarchy(esExchangeService, fiRootFolderid);
                        }
                        catch (Exception f)
                        {
                            if (MainForm.ApplicationStop)
                            {
                                throw new Exception("Application stop requested by user");
                            }
                            bool flgBackoff = false;
                            if (f is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                            {
                                flgBackoff = Utils.ProcessBackoff((Microsoft.Exchange.WebServices.Data.ServiceResponseException)f);
                            }
                            if (!flgBackoff)
                            {
                                Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                                System.Threading.Thread.Sleep(60000);
                            }
                            ffSubFolders = EWSUtils.GetFolderHierarchy(esExchangeService, fiRootFolderid);
                        }
                    }

                    fRootFolder = null;
                    try
                    {
                        // Bind alone gives no folder from a FindFolders result, so the root is
                        // found again by display name under its parent. It is added only when that
                        // name matches exactly one folder.
                        fRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, fiRootFolderid);
                        FolderView flFolderView = new FolderView(1);
                        flFolderView.Traversal = FolderTraversal.Shallow;
                        flFolderView.PropertySet = psFolderTreePropSet;
                        SearchFilter sfSearchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, fRootFolder.DisplayName);
                        // The view holds at most one result, but TotalCount still reports every
                        // match. A name shared by two folders therefore adds nothing.
                        FindFoldersResults tmpFfResults = esExchangeService.FindFolders(fRootFolder.ParentFolderId, sfSearchFilter, flFolderView);
                        if (tmpFfResults.TotalCount == 1)
                        {
                            ffResults.Folders.Add(tmpFfResults.Folders[0]);
                        }
                    }
                    catch (Exception f)
                    {
                        if (MainForm.ApplicationStop)
                        {
                            throw new Exception("Application stop requested by user");
                        }
                        bool flgBackoff = false;
                        if (f is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                        {
                            flgBackoff = Utils.ProcessBackoff((Microsoft.Exchange.WebServices.Data.ServiceResponseException)f);
                        }
                        if (!flgBackoff)
                        {
                            Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                            System.Threading.Thread.Sleep(60000);
                        }
                        fRootFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(esExchangeService, fiRootFolderid);
                        FolderView flFolderView = new FolderView(1);
                        flFolderView.Traversal = FolderTraversal.Shallow;
                        flFolderView.PropertySet = psFolderTreePropSet;
                        SearchFilter sfSearchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, fRootFolder.DisplayName);
                        FindFoldersResults tmpFfResults = esExchangeService.FindFolders(fRootFolder.ParentFolderId, sfSearchFilter, flFolderView);
                        if (tmpFfResults.TotalCount == 1)
                        {
                            ffResults.Folders.Add(tmpFfResults.Folders[0]);
                        }
                    }

                    if (ffSubFolders != null)
                    {
                        foreach (Microsoft.Exchange.WebServices.Data.Folder fFolder in ffSubFolders.Folders)
                        {
                            string fPath = "";
                            object objPath = null;
                            // fPath is used only for the log line. A folder without the path
                            // property is still added, with an empty path logged.
                            if (fFolder.TryGetProperty(pR_FOLDER_PATH, out objPath))
                            {
                                if (fFolder.DisplayName == "Top of Information Store" && objPath == null)
                                {
                                    fPath = "\\";
                                }
                                else
                                {
                                    // The path is re-encoded as UTF-16 bytes, each FE-FF byte pair
                                    // is swapped for 5C-00 (a backslash), and the bytes are
                                    // decoded back, which turns the stored separators into "\".
                                    fPath = "\\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)objPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                }
                            }

                            Utils.DebugLog("Adding Dumpster Folder for processing : " + fPath, false);
                            ffResults.Folders.Add(fFolder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainForm.errorCount++;
                Utils.DebugLog("##### Problems processing Dumpster folders" + ex.Message, false);
                if (MainForm.ApplicationStop)
                {
                    throw new Exception("Application stop requested by user");
                }
            }
            return ffResults;
        }
        /// <summary>
        /// The binding targets Exchange2010_SP1, sends credentials on the first request and shares
        /// the form's cookie container. The timeout is 900000 ms, which is 15 minutes.
        /// </summary>
        internal static ExchangeServiceBinding GetExchangeServiceBinding(ExchangeService esExchangeService, string unUserName, string pnPassword)
        {
            ExchangeServiceBinding esb = new ExchangeServiceBinding();
            esb.Url = esExchangeService.Url.ToString();
            esb.PreAuthenticate = true;
            esb.RequestServerVersionValue = new RequestServerVersion();
            esb.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2010_SP1;
            NetworkCredential esCred = new NetworkCredential(unUserName, pnPassword);
            esb.Credentials = esCred;
            esb.CookieContainer = MainForm.SharedCookies;
            esb.Timeout = 900000;
            return esb;
        }

        /// <summary>
        /// Builds an HTML-style summary and sends it only when NotificationAddress is non-empty.
        /// Size details are added only when the export file exists and is not empty.
        /// </summary>
        internal static void SendNotificaiton(ExchangeService esExchangeService, string NotificationAddress, string MailboxSMTP, int ErrorCount, string Result, string ExportTime, string FileName)
        {
            string sMessage = "Export of Mailbox " + MailboxSMTP + " " + Result;
            string sMessageBody = "";
            sMessageBody = sMessageBody + "Export ran for " + ExportTime + " minutes<br>" + Environment.NewLine;
            try
            {
                FileInfo FI = new FileInfo(FileName);
                if (FI.Length > 0)
                {
                    // Integer division truncates, so a 1.9 MB file reports 1 MB and anything under
                    // 1 MB reports 0.
                    int size = Convert.ToInt32(FI.Length / 1024 / 1024);
                    sMessageBody = sMessageBody + "Export file size " + size.ToString() + " MB<br>" + Environment.NewLine;
                    sMessageBody = sMessageBody + "Average Item Transfer Rate " + MainForm.MailboxStats.AverageTransferRateItems.ToString() + "<br>"; ;
                    sMessageBody = sMessageBody + "Average MB Transfer Rate " + MainForm.MailboxStats.AverageTransferRateMB.ToString() + "<br>";
                    if (ErrorCount != 0)
                    {
                        sMessageBody = sMessageBody + "Number of Errors " + ErrorCount.ToString() + Environment.NewLine + "<br>";
                    }
                }
            }
            catch
            {
            }

            if (NotificationAddress != null && NotificationAddress != "")
            {
                EWSUtils.SendNotification(esExchangeService, sMessage, sMessageBody, NotificationAddress);
            }
        }
        /// <summary>
        /// Makes one retry after a backoff or a 60 second wait. If the retry fails, the exception
        /// reaches the caller.
        /// </summary>
        internal static Microsoft.Exchange.WebServices.Data.ExchangeService GetExchangeService(string unUserName, string pnPassword, ExportQueueItem exQueueItem, bool Office365, bool exUseImpersonation)
        {
            ExchangeService esExchangeService = null;
            try
            {
                esExchangeService = EWSUtils.GetExchangeService(unUserName, pnPassword, exQueueItem.ExportMailbox, Office365, exUseImpersonation);
            }
            catch (Exception f)
            {
                if (MainForm.ApplicationStop)
                {
                    throw new Exception("Application stop requested by user");
                }
                bool flgBackoff = false;
                if (f is Microsoft.Exchange.WebServices.Data.ServiceResponseException)
                {
                    flgBackoff = Utils.ProcessBackoff((Microsoft.Exchange.WebServices.Data.ServiceResponseException)f);
                }
                if (!flgBackoff)
                {
                    Utils.DebugLog("Throttle exception wait 60 seconds ", false);
                    Thread.Sleep(60000);
                }
                esExchangeService = EWSUtils.GetExchangeService(unUserName, pnPassword, exQueueItem.ExportMailbox, Office365, exUseImpersonation);
            }

            return esExchangeService;
        }
    }
}
