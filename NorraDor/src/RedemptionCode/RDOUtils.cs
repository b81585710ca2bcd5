/*
 * Walks Redemption RDO folder trees and serializes message properties. The path-index methods fill
 * a dictionary that maps each folder's EntryID to a backslash path. The top-level methods index
 * the root's direct children, then pass each one to a recursive subfolder helper that reads the
 * parent's path back out of the same dictionary, so a parent must be indexed before its children.
 * The public-folder variants reopen folders by EntryID and add their sizes to the shared
 * MainForm.PublicFolderTotalSize, while ProcessSubPublicFolders fills a TreeNode hierarchy
 * instead. ProcessMessage turns a message's properties into hex text and writes it to a stream as
 * length-prefixed frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Redemption;
using ADODB;
using NorraDor.Utilities;

namespace NorraDor.RedemptionCode
{
    internal partial class RDOUtils
    {
        #region "Utilities"

        /// <summary>
        /// Builds the EntryID-to-path index for the direct children of mailboxRoot and, through
        /// ProcessSubFolders, all their descendants. Configuration-class and hidden folders are
        /// logged and left out together with their whole subtree, because recursion only happens
        /// for indexed folders. With UserRoot a child named Inbox maps to \\Inbox; otherwise, with
        /// StoreName "PF", it maps to \\PF\Inbox. A folder with a null name stops the whole walk
        /// with an exception, and a repeated EntryID makes Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string,string> FolderFromPath(RDOFolder mailboxRoot, string StoreName, Boolean UserRoot)
        {
            Dictionary<String, string> fldIndex = new Dictionary<string, string>();

            // RDO collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int fldLoop = 1; fldLoop <= mailboxRoot.Folders.Count; fldLoop++)
            {
                RDOFolder folder = mailboxRoot.Folders[fldLoop];
                bool IsAssociated = false;
                // FolderClass stays empty when the container-class property is missing or not a
                // string, which lets such folders through the filter below.
                string FolderClass = "";
                //PR_CONTAINER_CLASS
                if (folder.get_Fields(0x3613001E) is string)
                {
                    FolderClass = folder.get_Fields(0x3613001E).ToString();
                }
                //PR_ATTR_HIDDEN
                if (folder.get_Fields(0x10F4000B) is bool)
                {
                    // A missing or non-boolean hidden flag leaves the folder counted as not
                    // hidden.
                    IsAssociated = (bool)folder.get_Fields(0x10F4000B);
                }

                if (FolderClass != "IPF.Configuration" && !IsAssociated)
                {
                    if (folder.Name == null)
                    {
                        Utils.DebugLog("Blank Folder error, Import source has a folder with a Blank name under the Root folders you need to rename of delete the folder to import successfully", false);
                        throw new Exception("Blank Folder error, Import source has a folder with a Blank name under the Root folders you need to rename of delete the folder to import successfully");
                    } 

                    //Add all of the subfolders to the index of paths/EntryIDs
                    if (UserRoot)
                    {
                        // Backslashes inside a name are replaced with "-" so they cannot be read
                        // as path separators; top-level names keep their case, while
                        // ProcessSubFolders lowercases deeper levels.
                        fldIndex.Add(folder.EntryID, "\\\\" + folder.Name.Replace("\\", "-"));
                    }
                    else //using alternative scenario where PFs have been put inside a Mailbox folder in reporting tool
                    {
                        fldIndex.Add(folder.EntryID, "\\\\" + StoreName + "\\" + folder.Name.Replace("\\", "-"));
                    }
                    if (folder.Folders.Count != 0)
                    {
                        // The folder must already be in fldIndex at this point, since
                        // ProcessSubFolders looks up each child's path by its parent's EntryID.
                        ProcessSubFolders(folder, fldIndex);
                    }
                }
                else
                {
                    Utils.DebugLog("***** Skipping Hidden folder : " + folder.Name + " : FolderClass " + FolderClass, false);
                }
                // Clearing the reference and forcing a collection after each folder reclaims
                // per-folder objects during the walk instead of after it.
                folder = null;
                GC.Collect();
            }
            return fldIndex;
        }

        /// <summary>
        /// Builds the same index as FolderFromPath, but every direct child of mailboxRoot is
        /// indexed with no class or hidden check. Subfolders still go through ProcessSubFolders, so
        /// configuration and hidden folders below the top level are skipped along with their
        /// subtrees.
        /// </summary>
        internal static Dictionary<string, string> FolderFromPathAll(RDOFolder mailboxRoot, string StoreName, Boolean UserRoot)
        {
            Dictionary<String, string> fldIndex = new Dictionary<string, string>();

            for (int fldLoop = 1; fldLoop <= mailboxRoot.Folders.Count; fldLoop++)
            {
                RDOFolder folder = mailboxRoot.Folders[fldLoop];
                string FolderClass = "";
                //PR_CONTAINER_CLASS
                if (folder.get_Fields(0x3613001E) is string)
                {
                    FolderClass = folder.get_Fields(0x3613001E).ToString();
                }
                //Add all of the subfolders to the index of paths/EntryIDs
                if (UserRoot)
                {
                    fldIndex.Add(folder.EntryID, "\\\\" + folder.Name.Replace("\\", "-"));
                }
                else //using alternative scenario where PFs have been put inside a Mailbox folder in reporting tool
                {
                    fldIndex.Add(folder.EntryID, "\\\\" + StoreName + "\\" + folder.Name.Replace("\\", "-"));
                }
                if (folder.Folders.Count != 0)
                {
                    ProcessSubFolders(folder, fldIndex);
                }
                folder = null;
                GC.Collect();
            }
            return fldIndex;
        }
        /// <summary>
        /// Recursively adds every visible descendant of cnCurrentFolder to fldIndex. Each child's
        /// path is its parent's path from the index, plus "\", plus the child's name lowercased
        /// with backslashes replaced by "-". For example, parent \\Inbox and child "Q1\Q2" give
        /// \\Inbox\q1-q2. Hidden and configuration folders are logged and their subtrees are not
        /// visited.
        /// </summary>
        internal static void ProcessSubFolders(RDOFolder cnCurrentFolder, Dictionary<String,string> fldIndex)
        {
            //Set the current folder as the current RDOFolder
            for (int j = 1; j <= cnCurrentFolder.Folders.Count; j++)
            {
                RDOFolder foldrss = cnCurrentFolder.Folders[j];
                bool IsAssocciated = false;
                string FolderClass = "";
                //PR_CONTAINER_CLASS
                if (foldrss.get_Fields(0x3613001E) is string)
                {
                    FolderClass = foldrss.get_Fields(0x3613001E).ToString();
                }
                //PR_ATTR_HIDDEN
                if (foldrss.get_Fields(0x10F4000B) is bool)
                {
                    IsAssocciated = (bool)foldrss.get_Fields(0x10F4000B);
                }
                if (FolderClass != "IPF.Configuration" && !IsAssocciated)
                {
                    // Relies on the parent's EntryID matching the key stored when the parent was
                    // indexed; a missing key throws KeyNotFoundException.
                    string currentPath = fldIndex[foldrss.Parent.EntryID];
                    if (foldrss.Name == null)
                    {                                             
                        // The error text includes the parent path so the blank-named folder can be
                        // located.
                        Utils.DebugLog("Blank Folder error, Import source has a folder with a Blank name under path " + currentPath + " you need to rename of delete the folder to import successfully", false);
                        throw new Exception("Blank Folder error, Import source has a folder with a Blank name under path " + currentPath + " you need to rename of delete the folder to import successfully");                       
                    }
                    fldIndex.Add(foldrss.EntryID, currentPath + "\\" + foldrss.Name.Replace("\\", "-").ToLower());

                    if (foldrss.Folders.Count > 0)
                    {   //See if the current folder has any children, and index them recursively
                        ProcessSubFolders(foldrss, fldIndex);
                    }
                }
                else
                {
                    // Skipped folders may have a null name, so the log falls back to "-".
                    string displayname = "-";
                    if (foldrss.Name != null)
                    {
                        displayname = foldrss.Name;
                    }
                    Utils.DebugLog("***** Skipping Hidden folder : " + displayname + " : FolderClass " + FolderClass, false);
                }
                foldrss = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Public-folder counterpart of FolderFromPath. Each child is looked up again through the
        /// session by EntryID before its properties are read. Its extended message size is added to
        /// MainForm.PublicFolderTotalSize whether or not the folder is later skipped as hidden or
        /// configuration. The total is only ever added to here, so it grows across calls.
        /// Subfolders go to PublicProcessSubFolders, which applies no hidden or class filter.
        /// </summary>
        internal static Dictionary<string, string> PublicFolderFromPath(RDOFolder mailboxRoot, string StoreName, Boolean UserRoot)
        {
            Dictionary<String, string> fldIndex = new Dictionary<string, string>();

            for (int fldLoop = 1; fldLoop <= mailboxRoot.Folders.Count; fldLoop++)
            {
                // A null Name on the folder returned by the session is treated as not found and
                // stops the walk, naming the folder from the original collection.
                RDOFolder folder = mailboxRoot.Session.GetFolderFromID(mailboxRoot.Folders[fldLoop].EntryID);
                
                if (folder.Name == null)
                {
                    throw new Exception("No Folder instance could be found for folder " + mailboxRoot.Folders[fldLoop].Name);
                }

                string FolderClass = "";
                //PR_CONTAINER_CLASS
                if (folder.get_Fields(0x3613001E) is String)
                {
                    FolderClass = folder.get_Fields(0x3613001E).ToString();
                }

                //PR_MESSAGE_SIZE_EXTENDED
                if (folder.get_Fields(0x0E080014) != null)
                {
                    // The boxed value is cast straight to long, so the size property is expected
                    // as a 64-bit integer whenever it is present.
                    MainForm.PublicFolderTotalSize = MainForm.PublicFolderTotalSize + (long)folder.get_Fields(0x0E080014);
                }
 
                bool IsAssociated = false;
                //PR_ATTR_HIDDEN
                if (folder.get_Fields(0x10F4000B) is bool)
                {
                    IsAssociated = (bool)folder.get_Fields(0x10F4000B);
                }

                if (FolderClass != "IPF.Configuration" && !IsAssociated)
                {
                    if (folder.Name == null)
                    {                                             
                        Utils.DebugLog("Blank Folder error, Import source has a folder with a Blank name under the Root folders you need to rename of delete the folder to import successfully", false);
                        throw new Exception("Blank Folder error, Import source has a folder with a Blank name under the Root folders you need to rename of delete the folder to import successfully");                       
                    }
                    //Add all of the subfolders to the index of paths/EntryIDs
                    if (UserRoot)
                    {
                        fldIndex.Add(folder.EntryID, "\\\\" + folder.Name.Replace("\\", "-"));
                    }
                    else
                    {
                        fldIndex.Add(folder.EntryID, "\\\\" + StoreName + "\\" + folder.Name.Replace("\\", "-"));
                    }
                    if (folder.Folders.Count != 0)
                    {
                        PublicProcessSubFolders(folder, fldIndex);
                    }
                }
                folder = null;
                GC.Collect();
            }
            return fldIndex;
        }
        /// <summary>
        /// Recursive public-folder counterpart of ProcessSubFolders. Every child is reopened by
        /// EntryID, its size is added to MainForm.PublicFolderTotalSize, and it is indexed and
        /// descended into with no hidden or configuration filter. Paths follow the same rule:
        /// parent path plus "\" plus the lowercased name, with "\" replaced by "-".
        /// </summary>
        internal static void PublicProcessSubFolders(RDOFolder cnCurrentFolder, Dictionary<String, string> fldIndex)
        {
            //Set the current folder as the current RDOFolder
            for (int j = 1; j <= cnCurrentFolder.Folders.Count; j++)
            {
                RDOFolder foldrss = cnCurrentFolder.Session.GetFolderFromID(cnCurrentFolder.Folders[j].EntryID);

                //PR_MESSAGE_SIZE_EXTENDED
                if (foldrss.get_Fields(0x0E080014) != null)
                {
                    MainForm.PublicFolderTotalSize = MainForm.PublicFolderTotalSize + (long)foldrss.get_Fields(0x0E080014);
                }

                // Requires the parent to be indexed already; PublicFolderFromPath and this method
                // both add a folder before recursing into it, and a missing key throws
                // KeyNotFoundException.
                string currentPath = fldIndex[foldrss.Parent.EntryID];
                
                if (foldrss.Name == null)
                {                                             
                    Utils.DebugLog("Blank Folder error, Import source has a folder with a Blank name under path " + currentPath + " you need to rename of delete the folder to import successfully", false);
                    throw new Exception("Blank Folder error, Import source has a folder with a Blank name under path " + currentPath + " you need to rename of delete the folder to import successfully");                       
                }
                fldIndex.Add(foldrss.EntryID, currentPath + "\\" + foldrss.Name.Replace("\\", "-").ToLower());

                if (foldrss.Folders.Count > 0)
                {   //See if the current folder has any children, and index them recursively
                    PublicProcessSubFolders(foldrss, fldIndex);
                }
                foldrss = null;
                GC.Collect();
            }
        }
        /// <summary>
        /// Adds one TreeNode per child folder of cnCurrentFolder under tnTreeNode, with the folder
        /// name as Text and Name and its EntryID as Tag. It then recurses into children that have
        /// subfolders of their own. Rows come from a MAPI table query rather than from opening each
        /// folder.
        /// </summary>
        internal static void ProcessSubPublicFolders(RDOFolder cnCurrentFolder, System.Windows.Forms.TreeNode tnTreeNode)
        {
            //SQL for listing Folders which would be used for populating the Tree
            Recordset oRs = (Recordset)cnCurrentFolder.Folders.MAPITable.ExecSQL("Select EntryID,\"http://schemas.microsoft.com/mapi/proptag/0x3001001F\" from Folders");

            while (!oRs.EOF)
            {
                // Values are captured before MoveNext, so the node can still be matched after the
                // cursor advances.
                object folderName = oRs.Fields[1].Value;
                object folderEntryID = oRs.Fields[0].Value;
                TreeNode tnNew = new TreeNode((string)folderName);
                TreeNode tnNewChild;
                tnNew.Name = (string)folderName;
                tnNew.Tag = (string)folderEntryID;

                tnTreeNode.Nodes.Add(tnNew);

                //Move onto the next SQL Folder record
                oRs.MoveNext();

                //Set the current folder as the current RDOFolder
                for (int j = 1; j <= cnCurrentFolder.Folders.Count; j++)
                {
                    RDOFolder folder = cnCurrentFolder.Folders[j];
                    tnNewChild = tnNew;

                    if (string.Equals(folder.EntryID, (string)folderEntryID, StringComparison.OrdinalIgnoreCase) && folder.Folders.Count > 0)
                    {   //See if the current folder has any children, and index them recursively
                        ProcessSubPublicFolders(folder, tnNewChild);
                    }
                    folder = null;
                    GC.Collect();
                }
            }
        }

        #endregion
        #region "Message Processing"
        /// <summary>
        /// Serializes every property of rdoMail as hex text and writes it to Buffers as frames.
        /// Each frame is the bytes of "02000000", then the payload byte count as a 4-byte
        /// little-endian value, then the payload. BufferSlot holds hex not yet written: the
        /// caller's value is its starting content, and it is flushed whenever it would grow past
        /// MAX_BUFFER_SIZE. A last frame is always written, even with an empty payload.
        /// </summary>
        internal static string ProcessMessage(RDOMail rdoMail, Stream Buffers, string BufferSlot, Boolean SinglePropErrors)
            {
            int Buffersize = 0;
            string BufferSize = "";
            byte[] BufferBitz = null;
            // The limit counts hex characters, two per byte, so a full frame carries 63360 / 2 =
            // 31680 payload bytes.
            int MAX_BUFFER_SIZE = 63360; //31680 bytes MAX (*2)
            // Keys are two-byte property IDs in the same byte-swapped hex form as pVals;
            // properties whose key is present are read but never appended to the slot.
            System.Collections.Hashtable dropprops = new Hashtable();

            dropprops.Add("E265", 1);//PR_SECURE_IN_SITE
            dropprops.Add("F23F", 1);//PR_MSG_EDITOR_FORMAT
            dropprops.Add("030E", 1);//PR_DEFERRED_DELIVERY_TIME
            dropprops.Add("020E", 1);//PR_BUSY_STATUS
            dropprops.Add("040E", 1);//PR_REMINDER_MINUTES_BEFORE_START 
       
            System.Collections.Hashtable msgProps = new Hashtable();
            PropList mapiprops = rdoMail.GetPropList(0, true);
            //Know processed
            ArrayList iProcessed = new ArrayList();

            //Process Message Properites
            for (int i = 1; i <= mapiprops.Count; i++)
            {
                // Each property is handled inside its own try, so with SinglePropErrors one bad
                // property is logged and the rest still go out.
                try
                {
                    bool CalendarItem = false;
                    string NamedGUID = "";
                    string NamedProps = "";
                    string NamedKind = "";
                    bool NamedProp = false;
                    //Temporary Len
                    long dlen;
                    //PropertyValue values
                    string pVals;
                    string vData;
                    string HexValue;
                    string PropFlags;
                    object rawdata;
                    string proptype;

                    int CurrentProp = mapiprops[i];
                    // Round-tripping the tag through hex reads it as unsigned. A tag such as
                    // 0x8005001F is negative as an int but becomes 2147811359 here, so the
                    // comparison below picks out named-property tags.
                    dlen = Convert.ToInt64(CurrentProp.ToString("X"), 16);
                    iProcessed.Add(dlen);
                    //Process Name props
                    if (dlen > 0x80000000)
                    {
                        // Named properties carry their property-set GUID, an ID kind ("00"
                        // numeric, "01" string) and the ID bytes, all passed on to
                        // ProcessMapiProperty. Properties from the set whose GUID is compared
                        // below are flagged CalendarItem and later left out of the slot.
                        NamedProperty nam = rdoMail.GetNamesFromIDs(null, mapiprops[i]);
                        string guid = nam.GUID.ToString().Replace("-", "").Replace("{", "").Replace("}", "");
                        if (guid == "0002038600000000C000000000000046")
                        {
                            CalendarItem = true;
                        }
                        NamedProp = true;
                        object ID = nam.ID;
                        if (ID is string)
                        {
                            NamedKind = "01";
                            // A string ID becomes its UTF-16LE bytes in hex followed by "0000" as
                            // a terminator; for example, "ab" gives "610062000000".
                            NamedProps = BitConverter.ToString(Encoding.Unicode.GetBytes((string)ID)).Replace("-", "") + "0000";
                        }
                        else
                        {
                            NamedKind = "00";
                            CurrentProp = (int)ID;
                            // A numeric ID is written as 4 bytes little-endian: 0x8501 gives
                            // "00008501" and, after reordering, "01850000".
                            NamedProps = CurrentProp.ToString("X8");
                            //Reorder for backwards writing
                            NamedProps = NamedProps.Substring(6, 2) + NamedProps.Substring(4, 2) + NamedProps.Substring(2, 2) + NamedProps.Substring(0, 2);
                        }
                        // Rebuilds the GUID's hex in its binary layout: the first 4-byte group and
                        // the two 2-byte groups are byte-reversed, and the last 8 bytes stay in
                        // order.
                        NamedGUID = guid.Substring(6, 2) + guid.Substring(4, 2) + guid.Substring(2, 2) + guid.Substring(0, 2) + guid.Substring(10, 2) + guid.Substring(8, 2) + guid.Substring(14, 2) + guid.Substring(12, 2) + guid.Substring(16, 4) + guid.Substring(20, 12);
                    }

                    pVals = "";
                    vData = "";
                    // Restores the full tag, since CurrentProp was overwritten with the numeric ID
                    // for named properties.
                    CurrentProp = mapiprops[i];
                    HexValue = CurrentProp.ToString("X8");
                    // X8 always yields 8 digits, so proptype is the low 16-bit type and pVals the
                    // 4-digit property ID; "0037001F" splits into "0037" and "001F".
                    proptype = HexValue.Substring(HexValue.Length - 4, 4);
                    pVals = HexValue.Substring(0, HexValue.Length - 4);

                    dlen = pVals.Length;
                    // With 4 digits the swap writes the ID little-endian, so "0037" becomes
                    // "3700". The type is swapped the same way into PropFlags, so "001F" becomes
                    // "1F00".
                    switch (dlen)
                    {
                        case 2:
                            pVals = pVals + "00";
                            break;
                        case 3:
                            pVals = pVals.Substring(1, 2) + pVals.Substring(0, 1) + "0";
                            break;
                        case 4:
                            pVals = pVals.Substring(2, 2) + pVals.Substring(0, 2);
                            break;
                    }
                    rawdata = rdoMail.get_Fields(mapiprops[i]);
                    PropFlags = proptype.Substring(2, 2) + proptype.Substring(0, 2);
                    
                    // The property with ID 0x1009 is not formatted through ProcessMapiProperty;
                    // its raw bytes are streamed in chunks here instead. ID 0x1013 is added to the
                    // drop list so it is left out of the output from then on.
                    if (pVals == "0910" )
                    {
                        if (!dropprops.ContainsKey("1310"))
                        {
                            dropprops.Add("1310", 1);
                        }                      
                        // rawdata comes back as an object array with one element per byte, so it
                        // is copied into a byte array first.
                        Byte[] bArrayBuffer = new byte[((object[])rawdata).Length];
                        for (int k = 0; k < bArrayBuffer.Length; k++)
                        {
                            bArrayBuffer[k] = Convert.ToByte(((object[])rawdata)[k]);
                        }
                        rawdata = null;
                        string followHeader = "02000000";
                        // Everything pending in the slot is flushed as its own frame before this
                        // property starts, so the property's header begins a fresh frame.
                        Buffersize = BufferSlot.Length / 2;
                        BufferSize = Buffersize.ToString("X8");
                        BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
                        BufferBitz = Utils.StringToByteArray(followHeader + BufferSize + BufferSlot);
                        Buffers.Write(BufferBitz, 0, BufferBitz.Length);
                        BufferBitz = null;
                        BufferSlot = "";
                        BufferSlot = "";

                        int len = bArrayBuffer.Length;
                        string byteLen = len.ToString("X8");
                        byteLen = byteLen.Substring(6, 2) + byteLen.Substring(4, 2) + byteLen.Substring(2, 2) + byteLen.Substring(0, 2);
                        // The property header is "0201", the swapped ID and the little-endian byte
                        // count; the first chunk is appended to it in the same frame.
                        BufferSlot = "0201" + pVals + byteLen;
                        int iStartpoint = 0;
                        int iBuffer = 30000;
                        // Writes the bytes in frames of up to 30000 bytes. With 70000 bytes the
                        // frames carry 30000, 30000 and 10000, the last chunk shrinking iBuffer to
                        // what is left, and the loop ends when iStartpoint reaches len. vData
                        // stays empty, so nothing more is appended for this property.
                        do
                        {
                            if (iStartpoint + iBuffer > len)
                            {
                                iBuffer = len - iStartpoint;
                            }
                            byteLen = byteLen.Substring(6, 2) + byteLen.Substring(4, 2) + byteLen.Substring(2, 2) + byteLen.Substring(0, 2);
                            string followHeader1 = "02000000";
                            BufferSlot = BufferSlot + BitConverter.ToString(bArrayBuffer, iStartpoint, iBuffer).Replace("-", "");
                            Buffersize = BufferSlot.Length / 2;
                            BufferSize = Buffersize.ToString("X8");
                            BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
                            BufferBitz = Utils.StringToByteArray(followHeader1 + BufferSize + BufferSlot);
                            Buffers.Write(BufferBitz, 0, BufferBitz.Length);
                            BufferBitz = null;
                            BufferSlot = "";
                            BufferSlot = "";
                            iStartpoint = iStartpoint + iBuffer;
                        } while (iStartpoint != len);
                        bArrayBuffer = null;
                    }
                    else
                    {
                        // ProcessMapiProperty returns the hex encoding for the property; an empty
                        // result means nothing is appended.
                        vData = ProcessMapiProperty(PropFlags, pVals, rawdata, NamedProp, NamedGUID, NamedKind, NamedProps);
                    }

                    if (vData != "" && !CalendarItem && !dropprops.Contains(pVals)) 
                    {
                        string combinedData = BufferSlot + vData;
                        // A slot within 256 hex characters of the limit, that is 63104 or more, is
                        // flushed before the new data is added.
                        if (BufferSlot.Length + 256 >= MAX_BUFFER_SIZE)
                        {
                            string followHeader = "02000000";
                            Buffersize = BufferSlot.Length / 2;
                            BufferSize = Buffersize.ToString("X8");
                            BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
                            BufferBitz = Utils.StringToByteArray(followHeader + BufferSize + BufferSlot);
                            Buffers.Write(BufferBitz, 0, BufferBitz.Length);
                            BufferBitz = null;
                            BufferSlot = "";
                            //New Combined data
                            combinedData = BufferSlot + vData;
                        }
                        //Subsplit here
                        if (combinedData.Length > MAX_BUFFER_SIZE)
                        {
                            // Splits oversized data. The first piece tops the slot up to exactly
                            // MAX_BUFFER_SIZE characters and is flushed, the remainder goes out in
                            // full 63360-character frames, and whatever is left stays in the slot.
                            // With a 1000-character slot and 140000 characters of vData, 62360
                            // fill the first frame, one 63360 frame follows, and 14280 remain.
                            long currentlen = MAX_BUFFER_SIZE - BufferSlot.Length;
                            string str1 = vData.Substring(0, (int)currentlen);
                            //Trim it the front where it has been sent
                            string str2 = vData.Substring((int)currentlen, vData.Length - (int)currentlen);
                            BufferSlot = BufferSlot + str1;
                            string followHeader = "02000000";
                            Buffersize = BufferSlot.Length / 2;
                            BufferSize = Buffersize.ToString("X8");
                            BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
                            BufferBitz = Utils.StringToByteArray(followHeader + BufferSize + BufferSlot);
                            Buffers.Write(BufferBitz, 0, BufferBitz.Length);
                            BufferBitz = null;
                            BufferSlot = "";
                            BufferSlot = "";
                            string tempstring = "";
                            bool gcuse = false;
                            // Above this many characters the loop forces a collection after each
                            // frame it writes.
                            if (combinedData.Length > 3048576)
                            {
                                gcuse = true;
                            }
                            //Loop through while the remaining is more than the buffer size
                            while (str2.Length > MAX_BUFFER_SIZE)
                            {
                                tempstring = str2.Substring(0, MAX_BUFFER_SIZE);
                                //Trim it the front where it has been sent
                                str2 = str2.Substring(MAX_BUFFER_SIZE, str2.Length - MAX_BUFFER_SIZE);
                                BufferSlot = BufferSlot + tempstring;
                                followHeader = "02000000";
                                Buffersize = BufferSlot.Length / 2;
                                BufferSize = Buffersize.ToString("X8");
                                BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
                                BufferBitz = Utils.StringToByteArray(followHeader + BufferSize + BufferSlot);
                                Buffers.Write(BufferBitz, 0, BufferBitz.Length);
                                BufferBitz = null;
                                BufferSize = "";
                                BufferSlot = "";
                                tempstring = "";
                                if (gcuse)
                                {
                                    GC.Collect();
                                }
                            }
                            BufferSlot = str2;
                        }
                        else
                        {
                            // Data that fits is just appended; it is written later by a flush or
                            // by the final frame.
                            BufferSlot = BufferSlot + vData;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // With SinglePropErrors the failure is only logged and the next property is
                    // processed. Otherwise the first failure aborts the whole message, keeping
                    // only the original exception's message text.
                    if (SinglePropErrors)
                    {
                        Utils.DebugLog("Single Property Error " + ex.Message, false);
                    }
                    else
                    {
                        throw new Exception("Single Property Error " + ex.Message);
                    }
                }
            }
            //Buffer end point always send next buffer
            string followHeader2 = "02000000";
            // Frame length worked through: a 200-character slot is 100 bytes, formatted as
            // "00000064" and written as "64000000".
            Buffersize = BufferSlot.Length / 2;
            BufferSize = Buffersize.ToString("X8");
            BufferSize = BufferSize.Substring(6, 2) + BufferSize.Substring(4, 2) + BufferSize.Substring(2, 2) + BufferSize.Substring(0, 2);
            BufferBitz = Utils.StringToByteArray(followHeader2 + BufferSize + BufferSlot);
            Buffers.Write(BufferBitz, 0, BufferBitz.Length);
            BufferBitz = null;
            BufferSlot = "";

            GC.Collect();

            // BufferSlot was just cleared, so the value returned is always an empty string.
            return BufferSlot;
        }
        #endregion
    }
}
