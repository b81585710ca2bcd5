/*
 * Repairs recipient data in Redemption messages, mirrors an Exchange folder tree into a PST, and
 * logs a Redemption session on to an Exchange mailbox. UpdateRecp and UpdateRecpCld walk a
 * message's recipients, build a one-off entry ID from each recipient's name and address, save the
 * message, then recurse into every embedded message attachment. UpdateRecp also rewrites non-SMTP
 * recipient types to SMTP and shares an address map through MainForm.exAddressList, so EX
 * recipients seen earlier can fix NOTES recipients seen later. SyncPSTFolders turns each EWS
 * folder into a backslash path and creates any PST folder whose path is not yet in pfFoldersIDs,
 * keeping pfFoldersIDs and pfFolders in step. CreateProfile posts an Autodiscover request, reads
 * server names from the reply, then either builds and edits a MAPI profile in the registry and
 * logs on with it, or calls the hosted Exchange logon directly.
 */
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace NorraDor.RedemptionCode
{
    partial class RDOUtils
    {
        #region Recipients

        /// <summary>
        /// If no SMTP Address for a recp in the mail text - create it - done for EX folders where there is no resolution for the SMTP Address
        /// </summary>
        /// <param name="emEmbeedMail"></param>
        internal static void UpdateRecp(Redemption.RDOMail emEmbeedMail)
        {

            // Any exception inside this block stops work on the rest of this message and its
            // attachments. The catch below passes on only the unsupported-PST error, with the same
            // message text; every other error is swallowed, so callers never see it.
            try
            {

                #region Recipients

                // Recipients are changed one at a time. The message is saved after each changed
                // recipient, so a failure part way through leaves the earlier recipients already
                // saved.
                foreach (Redemption.RDORecipient item in emEmbeedMail.Recipients)
                {
                    // Recipients whose type field 0x3002001E is null are skipped entirely: no
                    // cache update, no rewrite and no save.
                    if (item.get_Fields(0x3002001E) != null)
                    {
                        string recpType = item.get_Fields(0x3002001E);
                        // The type string must match a case exactly. Lowercase values or types not
                        // listed here fall through with no change, and are only saved at the end
                        // of the loop body.
                        switch (recpType)
                        {
                            case "SMTP":
                                {
                                    // A one-off ID is built only when field 0x5FF70102 exists but
                                    // is empty. A null field or one already holding bytes leaves
                                    // the SMTP recipient untouched.
                                    if (item.get_Fields("0x5FF70102") != null && item.get_Fields("0x5FF70102").Length == 0)
                                    {
                                        // The display name wins when it is non-empty; otherwise
                                        // the address itself is used as the name in the one-off
                                        // ID.
                                        string RecipEmailAddress = ".";
                                        if (item.Name != "" && item.Name != null)
                                        {
                                            RecipEmailAddress = item.Name;
                                        }
                                        else
                                        {
                                            RecipEmailAddress = item.Address;
                                        }
                                        try
                                        {
                                            // A failure to create or store the one-off ID is
                                            // ignored, and the recipient keeps its empty field.
                                            // The same ID is written to both fields so they stay
                                            // in agreement.
                                            string oneOffEID = emEmbeedMail.Session.CreateOneOffEntryID(RecipEmailAddress, "SMTP", (string)item.Address);
                                            item.set_Fields("0x5FF70102", oneOffEID);
                                            item.set_Fields("0x0FFF0102", oneOffEID);
                                        }
                                        catch { }
                                        // Saving here and again after the switch writes the
                                        // message twice for this case.
                                        emEmbeedMail.Save();
                                    }
                                    break;
                                }
                            // EX recipients are rewritten to SMTP, using the string in field
                            // 0x39FE001E as the new address. An EX recipient whose value there is
                            // null or empty keeps its EX type and current address.
                            case "EX":
                                {
                                    // The value is cast to string later. Each of those casts
                                    // assumes the field holds a string, or else it throws and ends
                                    // processing of this message.
                                    object ExEntryID = item.get_Fields(0x39FE001E);
                                    if (ExEntryID != null && (string)ExEntryID != "")
                                    {
                                        string RecipEmailAddress = ".";
                                        if (item.Name != "" && item.Name != null)
                                        {
                                            RecipEmailAddress = item.Name;
                                        }
                                        else
                                        {
                                            RecipEmailAddress = (string)ExEntryID;
                                        }
                                        // The old address, lowercased, is cached against the new
                                        // value in the shared MainForm.exAddressList. The first
                                        // mapping for an address wins and later ones are not
                                        // stored. NOTES recipients in this or later messages read
                                        // this map.
                                        if (!MainForm.exAddressList.ContainsKey(((string)item.get_Fields(0x3003001E)).ToLower()))
                                        {
                                            MainForm.exAddressList.Add(((string)item.get_Fields(0x3003001E)).ToLower(), (string)ExEntryID);
                                        }
                                        // The cache key is taken above, before the address field
                                        // is overwritten on the next line. Reordering these steps
                                        // would cache the new value under itself.
                                        item.set_Fields(0x3002001E, "SMTP");
                                        item.set_Fields(0x3003001E, ExEntryID);
                                        try
                                        {
                                            // The one-off ID uses the new address, so it matches
                                            // the rewritten recipient.
                                            string oneOffEID = emEmbeedMail.Session.CreateOneOffEntryID(RecipEmailAddress, "SMTP", (string)ExEntryID);
                                            item.set_Fields("0x0FFF0102", oneOffEID);
                                            item.set_Fields("0x5FF70102", oneOffEID);
                                        }
                                        catch { }
                                        emEmbeedMail.Save();
                                    }
                                    break;
                                }
                            // NGW recipients are switched to SMTP unconditionally and keep their
                            // current address. Unlike EX, nothing is added to the shared address
                            // map.
                            case "NGW":
                                {
                                    if (recpType == "NGW")
                                    {
                                        string RecipEmailAddress = ".";
                                        if (item.Name != "" && item.Name != null)
                                        {
                                            RecipEmailAddress = item.Name;
                                        }
                                        else
                                        {
                                            RecipEmailAddress = item.Address;
                                        }
                                        // The type is changed before the one-off ID is tried, so a
                                        // failed ID still leaves the recipient marked SMTP.
                                        item.set_Fields(0x3002001E, "SMTP");
                                        try
                                        {
                                            string oneOffEID = emEmbeedMail.Session.CreateOneOffEntryID(RecipEmailAddress, "SMTP", (string)item.Address);
                                            item.set_Fields("0x0FFF0102", oneOffEID);
                                            item.set_Fields("0x5FF70102", oneOffEID);
                                        }
                                        catch { }
                                    }
                                    break;
                                }
                            // NOTES recipients take their address from the shared map when either
                            // their lowercased address or lowercased display name was cached
                            // earlier by an EX recipient. The address lookup is tried first. With
                            // no match, the address is left as it is.
                            case "NOTES":
                                {
                                    if (recpType == "NOTES")
                                    {
                                        // A null display name reaches ToLower or Contains below
                                        // and throws. That ends processing of this message without
                                        // any report to the caller.
                                        if (item.get_Fields(0x3003001E) != null)
                                        {
                                            if (MainForm.exAddressList.ContainsKey(((string)item.get_Fields(0x3003001E)).ToLower()))
                                            {
                                                item.set_Fields(0x3003001E, MainForm.exAddressList[((string)item.get_Fields(0x3003001E)).ToLower()]);
                                            }
                                            else if (MainForm.exAddressList.ContainsKey(item.Name.ToLower()))
                                            {
                                                item.set_Fields(0x3003001E, MainForm.exAddressList[item.Name.ToLower()]);
                                            }
                                        }
                                        item.set_Fields(0x3002001E, "SMTP");
                                        // Everything from the first slash on is dropped from the
                                        // display name, for example "A B/Unit/Org" becomes "A B".
                                        // A name without a slash is kept whole.
                                        if (item.Name.Contains("/"))
                                        {
                                            item.Name = item.Name.Substring(0, item.Name.IndexOf("/"));
                                        }
                                        try
                                        {
                                            // Here the cleaned display name is used directly, with
                                            // no fallback to the address when it is empty.
                                            string oneOffEID = emEmbeedMail.Session.CreateOneOffEntryID(item.Name, "SMTP", item.Address);
                                            item.set_Fields("0x0FFF0102", oneOffEID);
                                            item.set_Fields("0x5FF70102", oneOffEID);
                                        }
                                        catch { }
                                    }
                                    break;
                                }
                            // UNKNOWN aborts the whole call. The exception is thrown, caught by
                            // the outer handler, and rethrown because its message carries the
                            // marker text checked there.
                            case "UNKNOWN":
                                {
                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new System.Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                }

                        }
                        // This save runs for every recipient that has a type field, including
                        // unchanged ones and types not listed in the switch.
                        emEmbeedMail.Save();
                    }
                }

                #endregion Recipients

                // Attachment indexes are 1-based, so the loop runs from 1 to Count inclusive. Only
                // attachments with an embedded message are visited, and each is processed by the
                // same rules, recursively.
                if (emEmbeedMail.Attachments.Count > 0)
                {
                    for (int i = 1; i <= emEmbeedMail.Attachments.Count; i++)
                    {
                        Redemption.RDOMail RDOMailAtt = ((Redemption.RDOAttachment)emEmbeedMail.Attachments[i]).EmbeddedMsg;
                        if (RDOMailAtt != null)
                        {
                            UpdateRecp(RDOMailAtt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the unsupported-PST marker is passed on, as a new exception with the same
                // text; the original stack trace is lost. Every other failure ends silently here.
                if (ex.Message.Contains("##### The current PST is unsupported"))
                {
                    throw new System.Exception(ex.Message);
                }
            }

        }

        /// <summary>
        /// If no SMTP Address for a recp in the mail text - create it - done for cloud folders where there is no existing profile for the user in this case with addressbook is available so can only build a onme off EntryID for the recipient
        /// </summary>
        /// <param name="emEmbeedMail"></param>
        internal static void UpdateRecpCld(Redemption.RDOMail emEmbeedMail)
        {

            // Every exception is swallowed here, including failures in recursive calls that escape
            // their own handlers. A failure on one recipient skips the rest of this message and
            // its attachments.
            try
            {
                #region Recipients

                foreach (Redemption.RDORecipient item in emEmbeedMail.Recipients)
                {
                    // Unlike UpdateRecp, this applies to every recipient regardless of type: any
                    // recipient whose field 0x5FF70102 exists but is empty gets a one-off ID. The
                    // recipient's type and address are not changed.
                    if (item.get_Fields("0x5FF70102") != null && item.get_Fields("0x5FF70102").Length == 0)
                    {
                        string RecipEmailAddress = ".";
                        if (item.Name != "" && item.Name != null)
                        {
                            RecipEmailAddress = item.Name;
                        }
                        else
                        {
                            RecipEmailAddress = item.Address;
                        }
                        try
                        {
                            Utils.DebugLog("Updating attachment", false);
                            // The recipient's own type string is passed as the address type, so
                            // non-SMTP recipients get one-off IDs of that type. A null type field
                            // makes ToString throw; that error is caught just below, leaving the
                            // recipient without an ID.
                            string oneOffEID = emEmbeedMail.Session.CreateOneOffEntryID(RecipEmailAddress, item.get_Fields(0x3002001E).ToString(), item.Address);
                            item.set_Fields("0x5FF70102", oneOffEID);
                            item.set_Fields("0x0FFF0102", oneOffEID);
                        }
                        catch { }
                        // The message is saved after each recipient that needed an ID, whether or
                        // not the ID was created.
                        emEmbeedMail.Save();
                    }
                }

                #endregion Recipients
                // Embedded messages are handled recursively with the same cloud rules, using
                // 1-based attachment indexes.
                if (emEmbeedMail.Attachments.Count > 0)
                {
                    for (int i = 1; i <= emEmbeedMail.Attachments.Count; i++)
                    {
                        Redemption.RDOMail RDOMailAtt = ((Redemption.RDOAttachment)emEmbeedMail.Attachments[i]).EmbeddedMsg;
                        if (RDOMailAtt != null)
                        {
                            UpdateRecpCld(RDOMailAtt);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        #endregion Recipients

        /// <summary>
        /// Sync folders between source PST and the folders in Exchange Online - creates the exchange folders missing from the PST
        /// and logs each folder created
        /// </summary>
        /// <param name="ffResults"></param>
        /// <param name="pfFoldersIDs"></param>
        /// <param name="dsFoldersIds"></param>
        /// <param name="pstFile"></param>
        /// <param name="pfFolders"></param>
        /// <param name="rdRDOSession"></param>
        internal static void SyncPSTFolders(FindFoldersResults ffResults, Dictionary<string, string> pfFoldersIDs, Dictionary<string, Folder> dsFoldersIds, Redemption.RDOPstStore pstFile, Dictionary<string, string> pfFolders, Redemption.RDOSession rdRDOSession)
        {
            // Maps each EWS folder's UniqueId to the backslash path built for it. Children look up
            // their parent's path here, so parents must be processed before their children for
            // paths to chain.
            Dictionary<string, string> RecursivePath = new Dictionary<string, string>();

            #region Folders

            // The code names this property PidTagNewFolderPath and reads it as a string. It holds
            // the folder's path with a separator character the code converts below.
            ExtendedPropertyDefinition PidTagNewFolderPath = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            foreach (Folder f in ffResults.Folders)
            {
                // One folder with a null display name aborts the whole sync. First every folder's
                // id or name is logged to help find it, then the exception is thrown; folders
                // created before this point stay in the PST.
                if (f.DisplayName == null)
                {
                    Utils.DebugLog("#### Error in Export folders dump folder names", false);
                    foreach (Folder f2 in ffResults.Folders)
                    {
                        if (f2.DisplayName == null)
                        {
                            Utils.DebugLog("Null folder Id " + f2.Id.UniqueId, false);
                            if (f2.FolderClass != null)
                            {
                                Utils.DebugLog("Null folder FolderClass : " + f2.FolderClass, false); ;
                            }
                        }
                        else
                        {
                            Utils.DebugLog("FolderName " + f2.DisplayName, false);
                        }
                    }
                    throw new System.Exception("Blank Folder error, export source has a folder with a Blank name");
                }
                Utils.DebugLog("Processing Folder : " + f.DisplayName, false);
                object NewPathObjFolderExport = null;
                string FolderPathExport = "";
                // When the property cannot be read, FolderPathExport stays empty, nothing is added
                // to RecursivePath, and the empty string is used as the lookup key below.
                if (f.TryGetProperty(PidTagNewFolderPath, out NewPathObjFolderExport))
                {
                    // The root is recognised by its display name together with a null property,
                    // and gets the single-backslash path that child paths are built on.
                    if (f.DisplayName == "Top of Information Store" && NewPathObjFolderExport == null)
                    {
                        FolderPathExport = @"\";
                        if (!RecursivePath.ContainsKey(f.Id.UniqueId))
                        {
                            RecursivePath.Add(f.Id.UniqueId, FolderPathExport);
                        }
                    }
                    else
                    {
                        // The first non-root folder has no parent path to build on, so its path
                        // comes from the property itself.
                        if (RecursivePath.Count == 0)
                        {
                            // The text is turned into UTF-16LE hex, each byte pair FE FF (the
                            // character U+FFFE) becomes 5C 00 (a backslash), and the result is
                            // decoded back and prefixed with a backslash. For example, "Inbox" +
                            // U+FFFE + "Sub" becomes "\Inbox\Sub".
                            FolderPathExport = @"\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)NewPathObjFolderExport)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            if (f.DisplayName.Contains(@"\"))
                            {
                                FolderPathExport = FolderPathExport.Replace(f.DisplayName, f.DisplayName.Replace(@"\", "-"));
                            }
                            if (!RecursivePath.ContainsKey(f.Id.UniqueId))
                            {
                                RecursivePath.Add(f.Id.UniqueId, FolderPathExport);
                            }
                        }
                        else
                        {
                            // When the parent already has a path, the child's path is the parent's
                            // path plus its own name. TrimEnd stops a double backslash under the
                            // root: "\" + "Inbox" gives "\Inbox", and "\Inbox" + "Sub" gives
                            // "\Inbox\Sub".
                            if (RecursivePath.ContainsKey(f.ParentFolderId.UniqueId))
                            {
                                string PrntFolderPathExport = RecursivePath[f.ParentFolderId.UniqueId];
                                if (f.DisplayName.Contains(@"\"))
                                {
                                    // A backslash inside a folder name would read as a separator,
                                    // so it becomes a dash, for example "A\B" becomes "A-B". The
                                    // same dash form is used as the PST folder name on creation.
                                    FolderPathExport = PrntFolderPathExport.TrimEnd('\\') + @"\" + f.DisplayName.Replace(@"\", "-");
                                }
                                else
                                {
                                    FolderPathExport = PrntFolderPathExport.TrimEnd('\\') + @"\" + f.DisplayName;
                                }

                            }
                            else
                            {
                                // With no parent path recorded, the path falls back to the
                                // property value, decoded the same way as the first folder.
                                FolderPathExport = @"\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)NewPathObjFolderExport)).Replace("FE-FF", "5C-00").Replace("-", ""))); ;
                                if (f.DisplayName.Contains(@"\"))
                                {
                                    FolderPathExport = FolderPathExport.Replace(f.DisplayName, f.DisplayName.Replace(@"\", "-"));
                                }
                            }
                            if (!RecursivePath.ContainsKey(f.Id.UniqueId))
                            {
                                RecursivePath.Add(f.Id.UniqueId, FolderPathExport);
                            }
                        }
                    }
                }
                // Paths are compared lowercased, so a folder whose path differs only in case from
                // an existing entry is treated as already present and is not created.
                if (!pfFoldersIDs.ContainsKey(FolderPathExport.ToLower()))
                {
                    // A folder is created only when its parent's UniqueId is a key in
                    // dsFoldersIds. Other missing folders are skipped without a log entry.
                    if (dsFoldersIds.ContainsKey(f.ParentFolderId.UniqueId))
                    {
                        object NewPathObjFolderPstprnt = null;
                        string PrntFolderPathPst = "";
                        // The parent's PST path comes from RecursivePath when known; otherwise it
                        // is computed from the parent's own property. It stays empty if that
                        // property cannot be read.
                        if (RecursivePath.ContainsKey(f.ParentFolderId.UniqueId))
                        {
                            PrntFolderPathPst = RecursivePath[f.ParentFolderId.UniqueId];
                        }
                        else
                        {
                            // Unlike the child paths above, this fallback does not replace
                            // backslashes in display names with dashes.
                            if (dsFoldersIds[f.ParentFolderId.UniqueId].TryGetProperty(PidTagNewFolderPath, out NewPathObjFolderPstprnt))
                            {
                                if (dsFoldersIds[f.ParentFolderId.UniqueId].DisplayName == "Top of Information Store" && NewPathObjFolderPstprnt == null)
                                {
                                    PrntFolderPathPst = @"\";
                                }
                                else
                                {
                                    PrntFolderPathPst = @"\" + Encoding.Unicode.GetString(Utils.HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)NewPathObjFolderPstprnt)).Replace("FE-FF", "5C-00").Replace("-", "")));
                                }
                            }
                        }
                        // An empty parent path puts the new folder directly under the PST's IPM
                        // root.
                        if (PrntFolderPathPst == "")
                        {
                            Utils.DebugLog("Creating Folder " + FolderPathExport, false);
                            // The new folder takes the source's folder class through field
                            // 0x3613001E. Both maps get the new EntryID and lowercased path, so
                            // later children can find it as a parent. Add on either map throws if
                            // the key already exists.
                            Redemption.RDOFolder newFolderCompare = pstFile.IPMRootFolder.Folders.Add(f.DisplayName.Replace(@"\", "-"), Type.Missing);
                            pfFolders.Add(newFolderCompare.EntryID, FolderPathExport.ToLower());
                            newFolderCompare.set_Fields(0x3613001E, f.FolderClass);
                            pfFoldersIDs.Add(FolderPathExport.ToLower(), newFolderCompare.EntryID);
                            newFolderCompare.Save();
                        }
                        else
                        {
                            // The parent's path must already be a key in pfFoldersIDs, either from
                            // before or from a folder created earlier in this loop. Otherwise the
                            // indexer throws and the sync stops at this folder.
                            Redemption.RDOFolder prntFolderPst = rdRDOSession.GetFolderFromID(pfFoldersIDs[PrntFolderPathPst.ToLower()]);
                            Redemption.RDOFolder newFolderCompare = prntFolderPst.Folders.Add(f.DisplayName.Replace(@"\", "-"), Type.Missing);
                            newFolderCompare.set_Fields(0x3613001E, f.FolderClass);
                            Utils.DebugLog("Creating Folder " + FolderPathExport, false);
                            pfFolders.Add(newFolderCompare.EntryID, FolderPathExport.ToLower());
                            pfFoldersIDs.Add(FolderPathExport.ToLower(), newFolderCompare.EntryID);
                            newFolderCompare.Save();
                        }
                    }
                }
            }

            #endregion Folders
        }

        /// <summary>
        /// Always returns the session that was passed in, now logged on. Errors from the HTTP
        /// calls, XML parsing, registry or logon are not caught here and reach the caller.
        /// </summary>
        public static Redemption.RDOSession CreateProfile(Redemption.RDOSession rsRDOSession, NetworkCredential Credential, string emEmailAddress)
        {
            // These ServicePointManager settings apply to every later HTTP connection in the
            // process, not only the Autodiscover calls below.
            ServicePointManager.DefaultConnectionLimit = 10;
            ServicePointManager.MaxServicePointIdleTime = 5000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            // The NORRADOR_AUTODISCOVER_URL environment variable, when set, replaces the URL built
            // from MainForm.AutoDiscoServerName.
            string AutoDiscUrl = Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? "https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.xml";
            string RedirectMailboxServerName = "";
            string MailboxServerName = "";
            string CertPrincipalName = "";
            string MailboxServerNameHTTP = "";
            string MailboxServerNameEXHTTP = "";
            // The email address is inserted into the request XML as given, without escaping.
            string xmlStr = @"<Autodiscover xmlns=""http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006""><Request><EMailAddress>" + emEmailAddress + @"</EMailAddress><AcceptableResponseSchema>http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a</AcceptableResponseSchema></Request></Autodiscover>";
            HttpWebRequest webreq = (HttpWebRequest)System.Net.WebRequest.Create(AutoDiscUrl);
            NetworkCredential Credentialhttp = Credential;
            byte[] bdated = Encoding.UTF8.GetBytes(xmlStr);
            webreq.ContentLength = bdated.Length;
            webreq.ContentType = "text/xml";
            webreq.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
            webreq.Headers.Add("Translate", "F");
            webreq.Method = "POST";
            webreq.Credentials = Credentialhttp;
            webreq.KeepAlive = false;
            webreq.ServicePoint.MaxIdleTime = 5000;
            webreq.ServicePoint.ConnectionLimit = 10;
            // The body is written before the response is requested; ContentLength was set first to
            // match the byte count exactly.
            Stream Str = webreq.GetRequestStream();
            Str.Write(bdated, 0, bdated.Length);
            Str.Close();
            Str.Dispose();
            // Automatic redirects are turned off so a redirect's Location header can be read here
            // and followed by hand.
            webreq.AllowAutoRedirect = false;
            WebResponse httpWRsp = (HttpWebResponse)webreq.GetResponse();
            // Only one redirect hop is followed. The same body and credentials are posted to the
            // Location URL, and that second response is parsed whatever it contains.
            string strRsp = httpWRsp.Headers.Get("Location");
            if (strRsp != null)
            {
                httpWRsp.Close();
                httpWRsp = null;
                GC.Collect();
                HttpWebRequest webreq2 = (HttpWebRequest)System.Net.WebRequest.Create(strRsp);
                webreq2.KeepAlive = false;
                webreq2.ServicePoint.MaxIdleTime = 5000;
                webreq2.ServicePoint.ConnectionLimit = 10;
                webreq2.ContentLength = bdated.Length;
                webreq2.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
                webreq2.ContentType = "text/xml";
                webreq2.Headers.Add("Translate", "F");
                webreq2.Method = "POST";
                webreq2.Credentials = Credentialhttp;
                Stream Str2 = webreq2.GetRequestStream();
                Str2.Write(bdated, 0, bdated.Length);
                Str2.Close();
                Str2.Dispose();
                GC.Collect();
                httpWRsp = (HttpWebResponse)webreq2.GetResponse();
            }
            Thread.Sleep(500);
            Stream receiveStream = httpWRsp.GetResponseStream();
            XmlDocument doc = new XmlDocument();
            // With no resolver, the XML loader does not fetch external resources referenced by the
            // response.
            doc.XmlResolver = null;
            doc.Load(receiveStream); // holds the entire XML document
            // When the reply has an AutoDiscoverSMTPAddress, it replaces the address for the rest
            // of the method, including the profile name and the logon.
            foreach (XmlNode node in doc.GetElementsByTagName("User"))   // path to the node containing the InnerText
            {
                foreach (XmlNode u in node.ChildNodes)
                {
                    string ParmName = u.Name;
                    switch (ParmName)
                    {
                        case "AutoDiscoverSMTPAddress":
                            {
                                emEmailAddress = u.InnerText;
                                break;
                            }

                    }
                }
            }
            // ProtocolType is not reset between Protocol nodes, and a Server child is interpreted
            // using the most recent Type seen. CertPrincipalName keeps the last value found across
            // all nodes.
            XmlNodeList nodeList = doc.GetElementsByTagName("Protocol");
            string ProtocolType = "";
            foreach (XmlNode node in nodeList)
            {
                foreach (XmlNode u in node.ChildNodes)
                {
                    string ParmName = u.Name;
                    switch (ParmName)
                    {
                        case "Type":
                            {
                                ProtocolType = u.InnerText;
                                break;
                            }
                        case "CertPrincipalName":
                            {
                                CertPrincipalName = u.InnerText;
                                break;
                            }
                        // EXCH servers go to MailboxServerName, and only the first EXHTTP server
                        // is kept. Every server that is not EXHTTP, including EXCH, overwrites
                        // RedirectMailboxServerName, so the last such server wins. For example,
                        // EXCH "A", another type "B", EXHTTP "C", EXHTTP "D" gives A, B and C.
                        case "Server":
                            {
                                if (ProtocolType == "EXCH")
                                {
                                    MailboxServerName = u.InnerText;
                                }
                                if (ProtocolType == "EXHTTP")
                                {
                                    if (MailboxServerNameHTTP == "")
                                    {
                                        MailboxServerNameHTTP = u.InnerText;
                                    }
                                }
                                else
                                {
                                    RedirectMailboxServerName = u.InnerText;
                                }
                                break;
                            }
                    }
                }

            }
            // For MainForm.Office365Version 15 or later, the principal names are rebuilt with the
            // "msstd:" prefix, and any CertPrincipalName from the reply is discarded.
            if (MainForm.Office365Version >= 15)
            {
                CertPrincipalName = "msstd:" + RedirectMailboxServerName;
                MailboxServerNameEXHTTP = "msstd:" + MailboxServerNameHTTP;
            }
            receiveStream.Close();
            receiveStream.Dispose();
            httpWRsp.Close();
            httpWRsp = null;
            doc = null;

            // The direct-discover branch deletes and rebuilds a named MAPI profile, then logs on
            // with it. The other branch skips profiles and logs on with the credentials.
            if (MainForm.UseDirectDiscover)
            {
                string ProfileName = emEmailAddress + "-ObneRio";
                #region CreateOutlookProfile

                #region CreateProfile

                string path = "";
                Microsoft.Win32.RegistryKey prflKey = null;
                // Any profile with this name is removed from the Office 16.0 key, or from the 15.0
                // key when the 16.0 key cannot be opened, and from the Windows Messaging Subsystem
                // key. The new profile then starts empty.
                path = @"Software\Microsoft\Office\16.0\Outlook\Profiles";
                Microsoft.Win32.RegistryKey prfls = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                if (prfls == null)
                {
                    path = @"Software\Microsoft\Office\15.0\Outlook\Profiles";
                    prfls = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                }
                if (prfls != null)
                {
                    if (prfls != null)
                    {
                        if (prfls.OpenSubKey(ProfileName) != null)
                        {
                            prfls.DeleteSubKeyTree(ProfileName);
                        }
                    }

                }
                // Both locations are checked because the profile can live under either one.
                path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
                prfls = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                if (prfls != null)
                {
                    if (prfls.OpenSubKey(ProfileName) != null)
                    {
                        prfls.DeleteSubKeyTree(ProfileName);
                    }
                }
                // The profile is created with a single MSEMS service. Its settings key is then
                // edited directly in the registry instead of through the service.
                ProfMan.Profiles pr = new ProfMan.Profiles();
                // The strings below are stored as UTF-16LE bytes with a trailing NUL. For example,
                // "ab" becomes 61 00 62 00 00 00, six bytes, and SetValue writes a byte array as a
                // binary value.
                byte[] emailBytes = System.Text.Encoding.Unicode.GetBytes(emEmailAddress + "\0");
                byte[] msExchMailboxServerName = new byte[RedirectMailboxServerName.Length];
                msExchMailboxServerName = System.Text.Encoding.Unicode.GetBytes(RedirectMailboxServerName + "\0");
                byte[] CertificatePrincipalName = new byte[CertPrincipalName.Length];
                CertificatePrincipalName = System.Text.Encoding.Unicode.GetBytes(CertPrincipalName + "\0");
                byte[] x500LegacyDN = new byte[emEmailAddress.Length];
                x500LegacyDN = System.Text.Encoding.Unicode.GetBytes(emEmailAddress + "\0");
                // Creation fails if a profile with this name still exists, which is why the
                // registry deletions above come first.
                ProfMan.Profile profile = (ProfMan.Profile)pr.Add(ProfileName, false, false, 0); //CreateProfile
                ProfMan.Services profileServices = (ProfMan.Services)profile.Services;
                // The returned service object is not used. The service's settings are found below
                // by scanning the profile's subkeys.
                object resultObject = profileServices.Add("MSEMS", "Microsoft Exchange", false, 0);
                #endregion
                #region EditProfile
                prflKey = null;

                // The new profile's key is searched in the same order: Office 16.0, then 15.0,
                // then Windows Messaging Subsystem. If none can be opened, prflKey stays null and
                // GetSubKeyNames throws.
                path = @"Software\Microsoft\Office\16.0\Outlook\Profiles\" + ProfileName;
                prflKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                if (prflKey == null)
                {
                    path = @"Software\Microsoft\Office\15.0\Outlook\Profiles\" + ProfileName;
                    prflKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                    if (prflKey == null)
                    {
                        path = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles\" + ProfileName;
                        prflKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path, true);
                    }
                    else
                    {
                        Utils.DebugLog("Outlook 2013 Detected", false);
                    }
                }
                else
                {
                    Utils.DebugLog("Outlook 2013 Detected", false);
                }
                // Only subkeys that contain a value named "00036600" are edited. The values
                // written are fixed by this code and are not derived here.
                string existingGUID = "00036600";
                string[] profileSubKeys = prflKey.GetSubKeyNames();
                foreach (string s in profileSubKeys)
                {
                    // Each subkey is reopened writable by its full path under HKCU. That path is
                    // built from whichever of the three locations matched above.
                    Microsoft.Win32.RegistryKey prflSettingsKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path + @"\" + s, true);
                    string[] valuNames = prflSettingsKey.GetValueNames();

                    foreach (string v in valuNames)
                    {
                        // Every subkey with the marker value is edited, so two such subkeys both
                        // receive the same settings.
                        if (v == existingGUID)
                        {
                            prflSettingsKey.SetValue("001e6608", MailboxServerName);
                            prflSettingsKey.SetValue("001e6607", emEmailAddress);
                            prflSettingsKey.SetValue("001f6622", msExchMailboxServerName);
                            prflSettingsKey.SetValue("001f6625", CertificatePrincipalName);
                            prflSettingsKey.SetValue("00036601", new Byte[] { 0x04, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                            prflSettingsKey.SetValue("00036623", new Byte[] { 0x2f, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                            prflSettingsKey.SetValue("00036627", new Byte[] { 0x01, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                            // For version 15 or later, several values written just above are
                            // replaced. 00036623 gets a different byte pattern, and
                            // 001f6622/001f6625 get the EXHTTP server and its "msstd:" name. The
                            // earlier server and principal name move to 001f664c/001f664d.
                            if (MainForm.Office365Version >= 15)
                            {
                                byte[] msExchMailboxServerNameEXEX = new byte[MailboxServerNameHTTP.Length];
                                msExchMailboxServerNameEXEX = System.Text.Encoding.Unicode.GetBytes(MailboxServerNameHTTP + "\0");
                                byte[] CertificatePrincipalNameEXEX = new byte[MailboxServerNameEXHTTP.Length];
                                CertificatePrincipalNameEXEX = System.Text.Encoding.Unicode.GetBytes(MailboxServerNameEXHTTP + "\0");
                                // This overwrites the 00036623 value set a few lines earlier; the
                                // later write is the one kept.
                                prflSettingsKey.SetValue("00036623", new Byte[] { 0x2d, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("00036627", new Byte[] { 0x01, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

                                prflSettingsKey.SetValue("001f6607", x500LegacyDN);
                                prflSettingsKey.SetValue("001f3d16", emailBytes);
                                prflSettingsKey.SetValue("001f6620", emailBytes);
                                prflSettingsKey.SetValue("001f663d", emailBytes);
                                prflSettingsKey.SetValue("001f663c", emailBytes);

                                // This takes the place of the 001f6622/001f6625 values written
                                // before the version check.
                                prflSettingsKey.SetValue("001f6622", msExchMailboxServerNameEXEX);
                                prflSettingsKey.SetValue("001f6625", CertificatePrincipalNameEXEX);

                                // The earlier server name and certificate principal name are kept
                                // here under separate value names.
                                prflSettingsKey.SetValue("001f664c", msExchMailboxServerName);
                                prflSettingsKey.SetValue("001f664d", CertificatePrincipalName);

                                prflSettingsKey.SetValue("000365eb", new byte[] { 0x59, 0x03, 0xc9, 0x01 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("001f3d17", new byte[2], Microsoft.Win32.RegistryValueKind.Binary);

                                prflSettingsKey.SetValue("00036600", new byte[] { 0x01, 0x05, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("00036606", new byte[4], Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("00036605", new byte[] { 0x03, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("00036604", new byte[4], Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("0003664b", new byte[] { 0x2d, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("0003664e", new byte[] { 0x01, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
                                prflSettingsKey.SetValue("00036619", new byte[] { 0x01, 0xf0, 0x00, 0x80 }, Microsoft.Win32.RegistryValueKind.Binary);
                            }
                        }
                    }

                }
                #endregion EditProfile
                #endregion

                // Waits 500 ms, then logs on to the profile just built by name with short MAPI
                // timeouts off, and sets the session online.
                Thread.Sleep(500);
                rsRDOSession.MAPITimeoutShort = false;
                rsRDOSession.Logon(ProfileName, Type.Missing, Type.Missing, true, 0);
                rsRDOSession.Offline = false;//Added for Outlook 2016
            }
            else
            {
                // Without direct discovery, the session logs on to the hosted Exchange mailbox
                // with the discovered address and the credential's user name and password, and no
                // profile is created.
                rsRDOSession.MAPITimeoutShort = false;
                rsRDOSession.LogonHostedExchangeMailbox(emEmailAddress, Credential.UserName, Credential.Password);
            }
            // The same session object is returned in both branches, now logged on.
            return rsRDOSession;
        }

    }
}
