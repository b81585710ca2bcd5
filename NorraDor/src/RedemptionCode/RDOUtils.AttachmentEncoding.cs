/*
 * Serializes every attachment of a Redemption mail item into Buffers as a series of sections, and
 * recurses into embedded messages. Output builds up as hex text in BufferSlot. A flush writes
 * 02000000, then the four-byte little-endian byte count, then the slot converted by
 * Utils.StringToByteArray. For each attachment the code writes a start marker and an index record,
 * then each property, then an end marker. An embedded message is saved to a .msg file and reopened
 * from it. Its non-SMTP addresses can be rewritten through the shared MainForm caches, and it is
 * then written inline through ProcessMessage, ProcessRecipients and a recursive call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Data;
using System.Reflection;
using Redemption;
using System.IO;
using System.Runtime.InteropServices;
using OleMailproc;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using ProfMan;

namespace NorraDor.RedemptionCode
{
    partial class RDOUtils
    {
        /// <summary>
        /// BufferSlot holds pending hex text from the caller and is received by value. Whatever is
        /// still in it at the end is flushed here, so the caller must not write its own copy
        /// afterwards. ExportfileName is the file from which OLE attachments are pulled by index.
        /// QueuetItem.useAddressReWrite turns on address rewriting of embedded messages.
        /// SinglePropErrors chooses between logging and aborting when one property fails.
        /// </summary>
        internal static void ProcessAttachments(RDOMail rdoMail, Stream Buffers, string BufferSlot, string WorkingDirectory, bool SinglePropErrors, string ExportfileName, ImportQueueItem QueuetItem)
        {
            // Looks for OleRedemption.dll in the folder of the running executable. This only works
            // when the assembly file is named exactly "NorraDor.exe"; with any other name, Replace
            // leaves the path unchanged.
            string OleRedemptionDRLLocation = Assembly.GetExecutingAssembly().Location.Replace("NorraDor.exe", "OleRedemption.dll");
            // Buffer, t and ByteLength are scratch values reused by every flush. t is the slot
            // length in bytes, that is hex characters divided by two, and ByteLength is that count
            // as little-endian hex. Example: a 600-character slot gives t = 300, formatted
            // "0000012C" and swapped to "2C010000".
            byte[] Buffer;
            int t;
            string ByteLength = "";

            // Keys are property IDs in the byte-swapped form built below. A property whose swapped
            // ID matches is still converted by ProcessMapiProperty but is never appended to the
            // output. Only key presence is checked; the value 1 is never read.
            Hashtable NotAllowed = new Hashtable();
            // Zero-based number written into each attachment's index record. It is separate from
            // the one-based loop index i that Redemption uses.
            int AttachmentOffset = 0;


            NotAllowed.Add("E265", 1);
            NotAllowed.Add("E210", 1);

            // The limit counts hex characters, not bytes: 63360 characters is 31680 bytes of
            // section body. Every fragment added to the slot is made of whole byte pairs. The slot
            // length therefore stays even, and the split points below never cut a byte in half.
            int bufferSize = 63360;

            // Redemption's Attachments collection is one-based, and Count is read again on every
            // pass.
            for (int i = 1; i <= rdoMail.Attachments.Count; i++)
            {
                RDOAttachment rdoAttachment = rdoMail.Attachments[i];
                // The index goes out as four little-endian bytes by reversing the byte pairs of
                // its eight-digit hex form. Example: AttachmentOffset 1 gives "00000001", then
                // "01000000", then the record "0300210E01000000".
                string attachNumHex = AttachmentOffset.ToString("X8");
                string attachNumRecord = "0300210E" + attachNumHex.Substring(6, 2) + attachNumHex.Substring(4, 2) + attachNumHex.Substring(2, 2) + attachNumHex.Substring(0, 2);
                // Each attachment block opens with marker 03000040 and the 16-character index
                // record. If the slot lacks room, it is flushed first and the block starts a fresh
                // slot, so this header never straddles two sections.
                if ((BufferSlot.Length + 32) <= bufferSize)
                {
                    BufferSlot += "03000040" + attachNumRecord;
                }
                else
                {
                    // Flush step, repeated at every flush point in this method: section header,
                    // byte count of the slot, then the converted slot written to Buffers.
                    // Afterwards the slot restarts with the block header.
                    string SectionStart = "02000000";
                    t = BufferSlot.Length / 2;
                    ByteLength = t.ToString("X8");
                    ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                    Buffer = Utils.StringToByteArray(SectionStart + ByteLength + BufferSlot);
                    Buffers.Write(Buffer, 0, Buffer.Length);
                    Buffer = null;
                    BufferSlot = "";

                    BufferSlot = ("03000040" + attachNumRecord);
                }
                // The offset advances after its record is written, so the first attachment is
                // numbered 0, the second 1, and so on.
                AttachmentOffset += 1;
                //loop through properties
                PropList Properties = rdoAttachment.GetPropList(0, true);
                Hashtable customProperties = new Hashtable();

                ArrayList proplist = new ArrayList();
                // The property list is also one-based. Each property runs inside its own try. With
                // SinglePropErrors set, one bad property is logged and skipped while the rest of
                // the attachment is still written.
                for (int j = 1; j <= Properties.Count; ++j)
                {
                    try
                    {
                        string MapiID = "";
                        string Map_MapiID = "";
                        string propertyType = "";
                        bool isNamed = false;
                        // Formatting the tag as hex and parsing it back into 64 bits treats the
                        // signed 32-bit tag as unsigned. Example: a tag whose hex form is 8006001F
                        // becomes 2147876895 instead of a negative number, so it passes the test
                        // below.
                        Int64 propID = Convert.ToInt64(Properties[j].ToString("X"), 16);
                        proplist.Add(propID);
                        // A tag above 0x80000000, meaning a property ID of 0x8000 or more, is
                        // resolved through the parent message to its property-set GUID and its
                        // name or number. These feed ProcessMapiProperty as the named-property
                        // part of the record.
                        if (propID > 2147483648)
                        {
                            NamedProperty namedProp = rdoMail.GetNamesFromIDs(null, Properties[j]);
                            string MS_PSTAGUID = namedProp.GUID.ToString().Replace("-", "").Replace("{", "").Replace("}", "");
                            isNamed = true;
                            Object nonstandardmapitag = namedProp.ID;

                            if (nonstandardmapitag is string)
                            {
                                // A string name is written as UTF-16LE hex plus a two-byte zero
                                // terminator, with kind flag 01. Example: the name "ab" becomes
                                // "61006200" followed by "0000".
                                propertyType = "01";
                                Map_MapiID = BitConverter.ToString(Encoding.Unicode.GetBytes((string)(nonstandardmapitag))).Replace("-", "") + "0000";
                            }
                            else
                            {
                                // A numeric name gets kind flag 00 and its value as four
                                // little-endian bytes. Example: 5 becomes "00000005" and then
                                // "05000000".
                                propertyType = "00";
                                int num = (int)nonstandardmapitag;
                                Map_MapiID = num.ToString("X8");
                                Map_MapiID = Map_MapiID.Substring(6, 2) + Map_MapiID.Substring(4, 2) + Map_MapiID.Substring(2, 2) + Map_MapiID.Substring(0, 2);
                            }
                            // The GUID's 32 hex digits are put into binary layout. The first
                            // four-byte group and the following two two-byte groups are
                            // byte-reversed, and the final eight bytes keep their order. This is
                            // the same byte order that Guid.ToByteArray produces.
                            MapiID = MS_PSTAGUID.Substring(6, 2) + MS_PSTAGUID.Substring(4, 2) +
                                MS_PSTAGUID.Substring(2, 2) + MS_PSTAGUID.Substring(0, 2) +
                                MS_PSTAGUID.Substring(10, 2) + MS_PSTAGUID.Substring(8, 2) +
                                MS_PSTAGUID.Substring(14, 2) + MS_PSTAGUID.Substring(12, 2) +
                                MS_PSTAGUID.Substring(16, 4) + MS_PSTAGUID.Substring(20, 12);
                        }
                        string prstPropertyTag = "";
                        string prstFlags = "";
                        string prstValueCount = "";

                        prstPropertyTag = "";
                        prstFlags = "";
                        // The eight-digit tag splits into a high half (the property ID) and a low
                        // half (kept in prstFlags), and each half is byte-swapped. Example: tag
                        // 37010102 gives ID "3701", which becomes "0137", and flags "0102", which
                        // become prstValueCount "0201".
                        prstPropertyTag = Properties[j].ToString("X8");

                        prstFlags = prstPropertyTag.Substring(prstPropertyTag.Length - 4, 4);
                        prstPropertyTag = prstPropertyTag.Substring(0, prstPropertyTag.Length - 4);

                        switch (prstPropertyTag.Length)
                        {
                            case 2:
                                prstPropertyTag = prstPropertyTag + "00";
                                break;
                            case 3:
                                prstPropertyTag = prstPropertyTag.Substring(1, 2) + prstPropertyTag.Substring(0, 1) + "0";
                                break;
                            case 4:
                                prstPropertyTag = prstPropertyTag.Substring(2, 2) + prstPropertyTag.Substring(0, 2);
                                break;
                        }
                        prstValueCount = prstFlags.Substring(2, 2) + prstFlags.Substring(0, 2);
                        string prstPropertyMap;
                        // The swapped ID "0137" selects the attachment's content. It is not added
                        // as a normal record but streamed into its own sections. The pending slot
                        // is flushed, a header with the content length is built, and the bytes
                        // follow in chunks. Any failure on this path falls back to ordinary
                        // property conversion in the catch.
                        if (prstPropertyTag == "0137")
                        {
                            try
                            {
                                object bitdata = null;
                                if (rdoAttachment.Type == rdoAttachmentType.olOLE)
                                {
                                    // OLE attachments are extracted from ExportfileName, by
                                    // attachment index i, into a new GUID-named .msg file in
                                    // WorkingDirectory, and then read back whole. If no file
                                    // appears, bitdata stays null, the length read below throws,
                                    // and control passes to the catch.
                                    string filePath = WorkingDirectory + @"\" + Guid.NewGuid().ToString() + ".msg";
                                    OleStorage.SaveOLEStreamTofile(ExportfileName, filePath, WorkingDirectory, i, OleRedemptionDRLLocation);
                                    if (File.Exists(filePath))
                                    {
                                        bitdata = File.ReadAllBytes(filePath);
                                    }

                                }
                                else
                                {
                                    // All other attachment types supply their content through
                                    // AsArray, which is cast to a byte array below.
                                    bitdata = rdoAttachment.AsArray;
                                }
                                // The pending slot is flushed before the header is built, so the
                                // content starts its own section. In the null-data case this flush
                                // has already happened, so the fallback in the catch appends to an
                                // empty slot.
                                string SectionStart2 = "02000000";
                                t = BufferSlot.Length / 2;
                                ByteLength = t.ToString("X8");
                                ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                                Buffer = Utils.StringToByteArray(SectionStart2 + ByteLength + BufferSlot);
                                Buffers.Write(Buffer, 0, Buffer.Length);
                                Buffer = null;
                                BufferSlot = "";
                                BufferSlot = "";
                                // The header is a two-byte prefix, the swapped ID and the content
                                // length as four little-endian bytes. The prefix is "0d00" for OLE
                                // attachments and "0201" for the rest.
                                int bitdatalength = ((byte[])bitdata).Length;
                                string bitdatalengthstring = bitdatalength.ToString("X8");
                                bitdatalengthstring = bitdatalengthstring.Substring(6, 2) + bitdatalengthstring.Substring(4, 2) + bitdatalengthstring.Substring(2, 2) + bitdatalengthstring.Substring(0, 2);
                                if (rdoAttachment.Type == rdoAttachmentType.olOLE)
                                {
                                    BufferSlot = ("0d00" + prstPropertyTag + bitdatalengthstring);
                                }
                                else
                                {
                                    BufferSlot = ("0201" + prstPropertyTag + bitdatalengthstring);
                                }
                                // Content goes out in chunks of at most 30000 bytes (60000 hex
                                // characters), each written as its own section, and only the first
                                // chunk carries the header. Each section stays under bufferSize.
                                // Example: 70000 bytes give chunks of 30000, 30000 and 10000. With
                                // zero bytes, the loop runs once with length 0 and writes one
                                // section that holds only the header.
                                int startPosition = 0;
                                int length = 30000;

                                do
                                {
                                    // The last chunk is clipped to the bytes left, so
                                    // startPosition reaches the total exactly and the loop
                                    // condition ends it.
                                    if ((startPosition + length) > bitdatalength)
                                    {
                                        length = bitdatalength - startPosition;
                                    }
                                    bitdatalengthstring = bitdatalengthstring.Substring(6, 2) + bitdatalengthstring.Substring(4, 2) + bitdatalengthstring.Substring(2, 2) + bitdatalengthstring.Substring(0, 2);
                                    string SectionStart3 = "02000000";
                                    // BitConverter.ToString gives dash-separated byte pairs.
                                    // Removing the dashes leaves the plain hex that the flush
                                    // expects.
                                    BufferSlot += BitConverter.ToString((byte[])bitdata, startPosition, length).Replace("-", "");
                                    t = BufferSlot.Length / 2;
                                    ByteLength = t.ToString("X8");
                                    ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                                    Buffer = Utils.StringToByteArray(SectionStart3 + ByteLength + BufferSlot);
                                    Buffers.Write(Buffer, 0, Buffer.Length);
                                    Buffer = null;
                                    BufferSlot = "";
                                    BufferSlot = "";
                                    startPosition += length;
                                } while (startPosition != bitdatalength);
                                bitdata = null;
                                // continue skips the NotAllowed check and the slot-append logic
                                // below, because the content is already in the stream.
                                continue;
                            }
                            catch (Exception)
                            {
                                // If content streaming fails, the property is converted like any
                                // other, so the attachment can still get a content record.
                                prstPropertyMap = ProcessMapiProperty(prstValueCount, prstPropertyTag, rdoAttachment.get_Fields(Properties[j]), isNamed, MapiID, propertyType, Map_MapiID);
                            }
                        }
                        else
                        {
                            prstPropertyMap = ProcessMapiProperty(prstValueCount, prstPropertyTag, rdoAttachment.get_Fields(Properties[j]), isNamed, MapiID, propertyType, Map_MapiID);
                        }

                        // An empty string from ProcessMapiProperty means nothing is written for
                        // this property.
                        if (prstPropertyMap != "")
                        {
                            if (!NotAllowed.Contains(prstPropertyTag))
                            {
                                string Bytes = BufferSlot + prstPropertyMap;
                                // When fewer than 256 characters of room are left, the slot is
                                // flushed first so the record starts in a fresh section. Bytes is
                                // rebuilt because the slot is now empty.
                                if ((BufferSlot.Length + 256) >= bufferSize)
                                {
                                    string SectionStart2 = "02000000";
                                    t = BufferSlot.Length / 2;
                                    ByteLength = t.ToString("X8");
                                    ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                                    Buffer = Utils.StringToByteArray(SectionStart2 + ByteLength + BufferSlot);
                                    Buffers.Write(Buffer, 0, Buffer.Length);
                                    Buffer = null;
                                    BufferSlot = "";
                                    BufferSlot = "";
                                    Bytes = BufferSlot + prstPropertyMap;
                                }

                                // A record too large for the room left is split. The slot is
                                // filled to exactly bufferSize characters and flushed. Full
                                // bufferSize pieces are then flushed while more than that remains,
                                // and the last piece stays pending. So a record can span sections:
                                // sections frame the byte stream, not record boundaries.
                                if (Bytes.Length > bufferSize)
                                {
                                    long RemainingBytesInBufferSlot = bufferSize - BufferSlot.Length;
                                    // Worked example: with an empty slot and a 150000-character
                                    // record, Part1 is 63360 and Part2 is 86640. The loop then
                                    // writes 63360 more and leaves 23280 characters in the slot.
                                    string Part1OfString = prstPropertyMap.Substring(0, (int)RemainingBytesInBufferSlot);
                                    string Part2OfString = prstPropertyMap.Substring((int)RemainingBytesInBufferSlot, prstPropertyMap.Length - (int)RemainingBytesInBufferSlot);
                                    BufferSlot += Part1OfString;
                                    string SectionStart2 = "02000000";
                                    t = BufferSlot.Length / 2;
                                    ByteLength = t.ToString("X8");
                                    ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                                    Buffer = Utils.StringToByteArray(SectionStart2 + ByteLength + BufferSlot);
                                    Buffers.Write(Buffer, 0, Buffer.Length);
                                    Buffer = null;
                                    BufferSlot = "";
                                    BufferSlot = "";

                                    bool isGCNeeded = false;
                                    // When the combined text is over 4048576 characters,
                                    // GC.Collect runs after each flushed piece. This frees the
                                    // large substrings that every split of Part2OfString creates.
                                    if (Bytes.Length > 4048576)
                                    {
                                        isGCNeeded = true;
                                    }


                                    while (Part2OfString.Length > bufferSize)
                                    {
                                        string substr = Part2OfString.Substring(0, bufferSize);
                                        Part2OfString = Part2OfString.Substring(bufferSize, Part2OfString.Length - bufferSize);
                                        BufferSlot += substr;
                                        SectionStart2 = "02000000";
                                        t = BufferSlot.Length / 2;
                                        ByteLength = t.ToString("X8");
                                        ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                                        Buffer = Utils.StringToByteArray(SectionStart2 + ByteLength + BufferSlot);
                                        Buffers.Write(Buffer, 0, Buffer.Length);
                                        Buffer = null;
                                        BufferSlot = "";
                                        BufferSlot = "";
                                        if (isGCNeeded)
                                        {
                                            GC.Collect();
                                        }
                                    }
                                    // The remainder is never longer than bufferSize here, so it
                                    // starts the next slot without overflowing it.
                                    BufferSlot = Part2OfString;
                                }
                                else
                                {
                                    // A record that fits is simply appended, and the slot is
                                    // flushed at a later check or at the end.
                                    BufferSlot += prstPropertyMap;
                                }
                            }
                        }

                    }
                    catch (Exception e2)
                    {
                        // With SinglePropErrors the failure is only logged and the loop moves to
                        // the next property. Otherwise a new exception carrying the message ends
                        // the export of this mail, including all outer recursion levels.
                        if (SinglePropErrors)
                        {
                            Utils.DebugLog("Single Property Error " + e2.Message, false);
                        }
                        else
                        {
                            throw new Exception("Single Property Error " + e2.Message);
                        }
                    }
                }
                // The attachment's COM wrapper is released once its properties are written. The
                // embedded message is therefore read from Attachments[i], fetched again, below.
                Marshal.FinalReleaseComObject(rdoAttachment);
                rdoAttachment = null;

                RDOMail EmbeddedMsg = rdoMail.Attachments[i].EmbeddedMsg;
                // A non-null EmbeddedMsg marks a message attachment. Its block opens with marker
                // 03000140 and a fixed 12-byte sequence. If the 8-character marker does not fit,
                // the slot is flushed first.
                if (EmbeddedMsg != null)
                {
                    if ((BufferSlot.Length + 8) <= bufferSize)
                    {
                        BufferSlot += "03000140";
                    }
                    else
                    {
                        string SectionStart = "02000000";
                        t = BufferSlot.Length / 2;
                        ByteLength = t.ToString("X8");
                        ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                        Buffer = Utils.StringToByteArray(SectionStart + ByteLength + BufferSlot);
                        Buffers.Write(Buffer, 0, Buffer.Length);
                        Buffer = null;
                        BufferSlot = "";
                        BufferSlot = "03000140";
                    }
                    BufferSlot += "14004a67bf33000000bc1a8c";

                    // The embedded message is saved as a Unicode MSG under a new GUID name and
                    // reopened from that file through the parent's session. Every later edit and
                    // Save applies to that file copy. The path is also passed as ExportfileName to
                    // the recursive call, so nested OLE attachments are extracted from it.
                    string ExportMessagepath = WorkingDirectory + @"\" + Guid.NewGuid().ToString() + ".msg";
                    EmbeddedMsg.SaveAs(ExportMessagepath, rdoSaveAsType.olMSGUnicode);
                    EmbeddedMsg = null;
                    try
                    {
                        EmbeddedMsg = rdoMail.Session.GetMessageFromMsgFile(ExportMessagepath, false);
                    }
                    catch
                    {
                        // Reopening is retried once after a one-second pause. A second failure
                        // logs the path and aborts with a generic "File error".
                        Thread.Sleep(1000);
                        try
                        {
                            EmbeddedMsg = rdoMail.Session.GetMessageFromMsgFile(ExportMessagepath, false);
                        }
                        catch (Exception exp)
                        {
                            Utils.DebugLog("File Error " + ExportMessagepath + " " + exp.Message, false);
                            throw new Exception("File error");
                        }
                    }

                    // Each non-SMTP address on the copy is converted to SMTP. The code reads and
                    // fills MainForm.exAddressList, a shared map from lowercased address to SMTP
                    // address that lasts across messages. All of it sits in one try: only the
                    // unsupported-PST exception escapes. Any other failure ends the rewrite
                    // quietly, and export continues with what has been saved so far.
                    if (QueuetItem.useAddressReWrite)
                    {
                        try
                        {

                            foreach (RDORecipient rdoRecipient in EmbeddedMsg.Recipients)
                            {
                                // Field 805437470 holds the recipient's address type, which is
                                // compared with SMTP, EX, NGW, NOTES and UNKNOWN. A recipient
                                // without this field is left unchanged and not saved here.
                                object recipientType = rdoRecipient.get_Fields(805437470);
                                if (recipientType != null)
                                {
                                    string recType = (string)recipientType;
                                    switch (recType)
                                    {
                                        case "SMTP":
                                            // An SMTP recipient gets new one-off entry IDs only
                                            // when the entry-ID field compares equal to the empty
                                            // string. Both 0x5FF70102 and 0x0FFF0102 receive the
                                            // same ID.
                                            if (rdoRecipient.get_Fields("\"http://schemas.microsoft.com/mapi/proptag/0x5FF70102\"") != null && rdoRecipient.get_Fields("\"http://schemas.microsoft.com/mapi/proptag/0x5FF70102\"") == "")
                                            {
                                                // The display name passed to CreateOneOffEntryID is
                                                // the recipient name, or the address when the name
                                                // is null or empty. The "." start value is always
                                                // overwritten in this branch.
                                                string emailName = ".";
                                                if (rdoRecipient.Name != "" && rdoRecipient.Name != null)
                                                {
                                                    emailName = rdoRecipient.Name;
                                                }
                                                else
                                                {
                                                    emailName = rdoRecipient.Address;
                                                }
                                                // A failure to create the entry ID is swallowed and
                                                // the old IDs stay, but the message is saved either
                                                // way.
                                                try
                                                {
                                                    string adEntryID = rdoMail.Session.CreateOneOffEntryID(emailName, "SMTP", rdoRecipient.Address, false, false);
                                                    rdoRecipient.set_Fields("0x5FF70102", adEntryID);
                                                    rdoRecipient.set_Fields("0x0FFF0102", adEntryID); 

                                                }
                                                catch
                                                { 
                                                }
                                                EmbeddedMsg.Save();
                                            }
                                            break;
                                        case "EX":
                                            // For EX recipients, field 972947486 supplies the SMTP
                                            // address. When it is present, the lowercased current
                                            // address (field 805503006) is mapped to it in
                                            // exAddressList if not already there. Type, address
                                            // and both entry IDs are then switched to SMTP. When
                                            // the field is empty, the recipient stays as it was.
                                            object exSMTPAddr = rdoRecipient.get_Fields(972947486);
                                            if (exSMTPAddr != null && (string)exSMTPAddr != "")
                                            {
                                                string emailName = ".";
                                                if (rdoRecipient.Name != "" && rdoRecipient.Name != null)
                                                {
                                                    emailName = rdoRecipient.Name;
                                                }
                                                else
                                                {
                                                    emailName = (string)exSMTPAddr;
                                                }

                                                if (QueuetItem.useAddressReWrite && !MainForm.exAddressList.ContainsKey(((string)rdoRecipient.get_Fields(805503006)).ToLower()))
                                                {
                                                    MainForm.exAddressList.Add(((string)rdoRecipient.get_Fields(805503006)).ToLower(), (string)exSMTPAddr);
                                                }

                                                rdoRecipient.set_Fields(805437470, "SMTP");
                                                rdoRecipient.set_Fields(805503006, exSMTPAddr);
                                                try
                                                {

                                                    string adEntryID = rdoMail.Session.CreateOneOffEntryID(emailName, "SMTP", (string)exSMTPAddr, false, false);
                                                    rdoRecipient.set_Fields("0x0FFF0102", adEntryID);
                                                    rdoRecipient.set_Fields("0x5FF70102", adEntryID);
                                                }
                                                catch
                                                {
                                                }
                                                EmbeddedMsg.Save();
                                            }
                                            break;
                                        case "NGW":
                                            // NGW recipients keep their address. Only the type
                                            // field and the two entry IDs change to SMTP, nothing
                                            // is added to exAddressList, and no Save happens in
                                            // this branch.
                                            if (recType == "NGW")
                                            {
                                                string emailName = ".";
                                                if (rdoRecipient.Name != "" && rdoRecipient.Name != null)
                                                {
                                                    emailName = rdoRecipient.Name;
                                                }
                                                else
                                                {
                                                    emailName = rdoRecipient.Address;
                                                }
                                                rdoRecipient.set_Fields(805437470, "SMTP");
                                                try
                                                {
                                                    string adEntryID = rdoMail.Session.CreateOneOffEntryID(emailName, "SMTP", rdoRecipient.Address, false, false);
                                                    rdoRecipient.set_Fields("0x0FFF0102", adEntryID);
                                                    rdoRecipient.set_Fields("0x5FF70102", adEntryID);
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            }
                                            break;
                                        case "NOTES":
                                            if (recType == "NOTES")
                                            {
                                                // For NOTES, the lowercased current address is
                                                // looked up in exAddressList first, then the
                                                // lowercased display name. A hit replaces the
                                                // address; a miss leaves it as it is.
                                                if (QueuetItem.useAddressReWrite && rdoRecipient.get_Fields(805503006) != null)
                                                {
                                                    if (MainForm.exAddressList.ContainsKey(((string)rdoRecipient.get_Fields(805503006)).ToLower()))
                                                    {
                                                        rdoRecipient.set_Fields(805503006, MainForm.exAddressList[((string)rdoRecipient.get_Fields(805503006)).ToLower()]);
                                                    }
                                                    else
                                                    {
                                                        if (MainForm.exAddressList.ContainsKey(rdoRecipient.Name.ToLower()))
                                                        {
                                                            rdoRecipient.set_Fields(805503006, MainForm.exAddressList[rdoRecipient.Name.ToLower()]);
                                                        }
                                                        else
                                                        {
                                                            string securityExchangeAlias = "";
                                                            if (securityExchangeAlias != null && securityExchangeAlias != "")
                                                            {
                                                                MainForm.exAddressList.Add(rdoRecipient.Name.ToLower(), securityExchangeAlias);
                                                                rdoRecipient.set_Fields(805503006, securityExchangeAlias);
                                                            }
                                                        }
                                                    }
                                                }
                                                // The type becomes SMTP whatever the lookup gave,
                                                // and the display name is cut at the first slash.
                                                // Example: "Alpha/Unit/Org" becomes "Alpha". The
                                                // shortened name is then used for the entry ID.
                                                rdoRecipient.set_Fields(805437470, "SMTP");
                                                if (rdoRecipient.Name.Contains("/"))
                                                {
                                                    rdoRecipient.Name = rdoRecipient.Name.Substring(0, rdoRecipient.Name.IndexOf("/"));
                                                }
                                                try
                                                {
                                                    string adEntryID = rdoMail.Session.CreateOneOffEntryID(rdoRecipient.Name, "SMTP", rdoRecipient.Address, false, false);
                                                    rdoRecipient.set_Fields("0x0FFF0102", adEntryID);
                                                    rdoRecipient.set_Fields("0x5FF70102", adEntryID);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            break;
                                        case "UNKNOWN":
                                            // UNKNOWN aborts the export. The message carries the
                                            // marker text that the outer catch looks for, so it is
                                            // rethrown instead of swallowed.
                                            Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                            throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                        default:
                                            break;
                                    }

                                    // The copy is saved after every recipient that has a type
                                    // field, on top of the saves inside the branches.
                                    EmbeddedMsg.Save();
                                }

                            }


                            // "." stands for a missing display name and is later replaced by an
                            // address. The type checks run in order, and each one rereads
                            // SenderEmailType. Once EX or NGW handling sets SMTP, the NOTES and
                            // UNKNOWN checks no longer match.
                            bool SenderDone = false;
                            if (EmbeddedMsg.SenderEmailType != "SMTP" && EmbeddedMsg.SenderEmailType != null)
                            {
                                string senderName = ".";
                                if (EmbeddedMsg.SenderName != null && EmbeddedMsg.SenderName != "")
                                {
                                    senderName = EmbeddedMsg.SenderName;
                                }
                                // For EX and NGW, the SMTP address comes from exAddressList by
                                // lowercased sender address. Failing that, it comes from field
                                // 1560346655, which is then cached. If there is still none and the
                                // sent-on-behalf type is NGW, the sender address itself is used.
                                // Type, address and entry ID switch, and SenderDone is set, only
                                // when an address was found.
                                if (EmbeddedMsg.SenderEmailType == "EX" || EmbeddedMsg.SenderEmailType == "NGW")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(EmbeddedMsg.SenderEmailAddress.ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[EmbeddedMsg.SenderEmailAddress.ToLower()];
                                    }
                                    else
                                    {
                                        if (EmbeddedMsg.get_Fields(1560346655) != null && (string)EmbeddedMsg.get_Fields(1560346655) != "")
                                        {
                                            securityExchangeAlias = (string)EmbeddedMsg.get_Fields(1560346655);
                                            MainForm.exAddressList.Add(EmbeddedMsg.SenderEmailAddress.ToLower(), securityExchangeAlias);
                                        }
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    if (EmbeddedMsg.SentOnBehalfOfEmailType == "NGW" && securityExchangeAlias == "")
                                    {
                                        if (EmbeddedMsg.SenderEmailAddress != null)
                                        {
                                            securityExchangeAlias = EmbeddedMsg.SenderEmailAddress;
                                        }
                                    }
                                    if (securityExchangeAlias != "")
                                    {

                                        if (senderName == ".")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        EmbeddedMsg.SenderEmailType = "SMTP";
                                        EmbeddedMsg.SenderEmailAddress = securityExchangeAlias;
                                        if (securityExchangeAlias != null)
                                        {
                                            try
                                            {
                                                EmbeddedMsg.SenderEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false);
                                            }
                                            catch { }
                                            SenderDone = true;
                                        }
                                    }
                                }
                                // A NOTES sender gets type SMTP and a name cut at the first slash,
                                // whether or not a cached address exists. A cached address
                                // replaces SenderEmailAddress. Either way an SMTP one-off entry ID
                                // is built and SenderDone is set.
                                if (EmbeddedMsg.SenderEmailType == "NOTES")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(EmbeddedMsg.SenderEmailAddress.ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[EmbeddedMsg.SenderEmailAddress.ToLower()];
                                    }
                                    else if (!string.IsNullOrEmpty(securityExchangeAlias))
                                    {
                                        MainForm.exAddressList.Add(EmbeddedMsg.SenderEmailAddress.ToLower(), securityExchangeAlias);
                                    }
                                    if (EmbeddedMsg.SenderName.Contains("/"))
                                    {
                                        EmbeddedMsg.SenderName = EmbeddedMsg.SenderName.Substring(0, EmbeddedMsg.SenderName.IndexOf("/"));
                                    }
                                    EmbeddedMsg.SenderEmailType = "SMTP";
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    else if (securityExchangeAlias != "")
                                    {
                                        EmbeddedMsg.SenderEmailAddress = securityExchangeAlias;
                                    }
                                    if (senderName == ".")
                                    {
                                        senderName = EmbeddedMsg.SenderEmailAddress;
                                    }
                                    if (securityExchangeAlias != null && securityExchangeAlias != "")
                                    {
                                        try
                                        {
                                            EmbeddedMsg.SenderEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false);
                                        }
                                        catch { }
                                        SenderDone = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            EmbeddedMsg.SenderEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, "SMTP", EmbeddedMsg.SenderEmailAddress, false, false);
                                        }
                                        catch
                                        { }
                                        SenderDone = true;
                                    }
                                }
                                if (EmbeddedMsg.SenderEmailType == "UNKNOWN")
                                {
                                    MainForm.ApplicationStop = true;
                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                }

                                // Fallback when nothing above converted the sender, for example an
                                // EX sender with no cached or stored SMTP address. The entry ID is
                                // rebuilt from the unchanged type and address.
                                if (!SenderDone)
                                {
                                    if (senderName == ".")
                                    {
                                        senderName = EmbeddedMsg.SenderEmailAddress;
                                    }
                                    try
                                    {
                                        EmbeddedMsg.SenderEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, EmbeddedMsg.SenderEmailType, EmbeddedMsg.SenderEmailAddress, false, false);
                                    }
                                    catch { }
                                }
                            }

                            // Sent-on-behalf-of rewrite, following the sender pattern. The stored
                            // SMTP address is read from field 1560412191.
                            bool SentOnBehalfOfDone = false;
                            if (EmbeddedMsg.SentOnBehalfOfEmailType != "SMTP" && EmbeddedMsg.SentOnBehalfOfEmailType != null)
                            {
                                string senderName = ".";
                                if (EmbeddedMsg.SentOnBehalfOfName != null && EmbeddedMsg.SentOnBehalfOfName != "")
                                {
                                    senderName = EmbeddedMsg.SentOnBehalfOfName;
                                }
                                if (EmbeddedMsg.SentOnBehalfOfEmailType == "EX" || EmbeddedMsg.SentOnBehalfOfEmailType == "NGW")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(EmbeddedMsg.SentOnBehalfOfEmailAddress.ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[EmbeddedMsg.SentOnBehalfOfEmailAddress.ToLower()];
                                    }
                                    else
                                    {
                                        if (EmbeddedMsg.get_Fields(1560412191) != null && (string)EmbeddedMsg.get_Fields(1560412191) != "")
                                        {
                                            securityExchangeAlias = (string)EmbeddedMsg.get_Fields(1560412191);
                                            MainForm.exAddressList.Add(EmbeddedMsg.SentOnBehalfOfEmailAddress.ToLower(), securityExchangeAlias);
                                        }
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    // For NGW with no address found, the current address is taken
                                    // as the SMTP address. securityExchangeAlias is then
                                    // non-empty, so the next block also runs, switches type and
                                    // address, and builds the entry ID a second time.
                                    if (EmbeddedMsg.SentOnBehalfOfEmailType == "NGW" && securityExchangeAlias == "" && EmbeddedMsg.SentOnBehalfOfEmailAddress != null)
                                    {
                                        if (senderName == ".")
                                        {
                                            senderName = EmbeddedMsg.SentOnBehalfOfEmailAddress;
                                        }
                                        securityExchangeAlias = EmbeddedMsg.SentOnBehalfOfEmailAddress;
                                        try
                                        {
                                            EmbeddedMsg.SentOnBehalfOfEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false);
                                        }
                                        catch { }
                                        SentOnBehalfOfDone = true;
                                    }
                                    if (securityExchangeAlias != "")
                                    {
                                        EmbeddedMsg.SentOnBehalfOfEmailType = "SMTP";
                                        EmbeddedMsg.SentOnBehalfOfEmailAddress = securityExchangeAlias;
                                        if (senderName == ".")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        try
                                        {
                                            EmbeddedMsg.SentOnBehalfOfEntryID = rdoMail.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false);
                                        }
                                        catch { }
                                        SentOnBehalfOfDone = true;
                                    }
                                }
                                // NOTES: the type becomes SMTP and the name is cut at the first
                                // slash. SentOnBehalfOfDone is set only when a cached address
                                // exists. Otherwise the fallback below builds the entry ID from
                                // the now-SMTP type and the original address.
                                if (EmbeddedMsg.SentOnBehalfOfEmailType == "NOTES")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(EmbeddedMsg.SentOnBehalfOfEmailAddress.ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[EmbeddedMsg.SentOnBehalfOfEmailAddress.ToLower()];
                                    }
                                    if (EmbeddedMsg.SentOnBehalfOfName.Contains("/"))
                                    {
                                        EmbeddedMsg.SentOnBehalfOfName = EmbeddedMsg.SentOnBehalfOfName.Substring(0, EmbeddedMsg.SentOnBehalfOfName.IndexOf("/"));
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    EmbeddedMsg.SentOnBehalfOfEmailType = "SMTP";
                                    if (securityExchangeAlias != "")
                                    {
                                        EmbeddedMsg.SentOnBehalfOfEmailAddress = securityExchangeAlias;
                                    }
                                    if (senderName == ".")
                                    {
                                        if (EmbeddedMsg.SentOnBehalfOfEmailAddress != null)
                                        {
                                            senderName = EmbeddedMsg.SentOnBehalfOfEmailAddress;
                                        }
                                    }
                                    if (securityExchangeAlias != null && securityExchangeAlias != "")
                                    {
                                        try
                                        {
                                            EmbeddedMsg.SentOnBehalfOfEntryID = EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false);
                                        }
                                        catch { }
                                        SentOnBehalfOfDone = true;
                                    }
                                }
                                if (EmbeddedMsg.SentOnBehalfOfEmailType == "UNKNOWN")
                                {
                                    // For UNKNOWN, this check and the sender check set
                                    // MainForm.ApplicationStop before throwing; the recipient
                                    // branch does not.
                                    MainForm.ApplicationStop = true;
                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                }

                                if (!SentOnBehalfOfDone)
                                {
                                    if (senderName == ".")
                                    {
                                        senderName = EmbeddedMsg.SentOnBehalfOfEmailAddress;
                                    }
                                    try
                                    {
                                        EmbeddedMsg.SentOnBehalfOfEntryID = EmbeddedMsg.Session.CreateOneOffEntryID(senderName, EmbeddedMsg.SentOnBehalfOfEmailType, EmbeddedMsg.SentOnBehalfOfEmailAddress, false, false);
                                    }
                                    catch { }
                                }
                            }

                            bool ReceivedDone = false;
                            // The received-by rewrite works on raw fields, as their use shows:
                            // 7667743 is the type, 7733279 the address and 4129026 the entry ID.
                            // Here the SMTP address comes only from exAddressList, with no
                            // stored-field fallback.
                            object receiverType = EmbeddedMsg.get_Fields(7667743);
                            if (receiverType != null && (string)receiverType != "SMTP")
                            {
                                string senderName = ".";
                                if (EmbeddedMsg.ReceivedByName != "" && EmbeddedMsg.ReceivedByName != null)
                                {
                                    senderName = EmbeddedMsg.ReceivedByName;
                                }
                                if ((string)receiverType == "EX" || (string)receiverType == "NGW")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(((string)EmbeddedMsg.get_Fields(7733279)).ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[((string)EmbeddedMsg.get_Fields(7733279)).ToLower()];
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    // NGW with no cached address: the type is set to SMTP and the
                                    // entry ID is built from the current address. ReceivedDone
                                    // stays false here.
                                    if (securityExchangeAlias == "" && (string)receiverType == "NGW")
                                    {
                                        if (senderName == ".")
                                        {
                                            senderName = (string)EmbeddedMsg.get_Fields(7733279);
                                        }
                                        EmbeddedMsg.set_Fields(7667743, "SMTP");
                                        try
                                        {
                                            EmbeddedMsg.set_Fields(4129026, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", (string)EmbeddedMsg.get_Fields(7733279), false, false));
                                        }
                                        catch { }
                                    }
                                    if (securityExchangeAlias != "")
                                    {

                                        if (senderName == ".")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        EmbeddedMsg.set_Fields(7667743, "SMTP");
                                        EmbeddedMsg.set_Fields(7733279, securityExchangeAlias);
                                        try
                                        {
                                            EmbeddedMsg.set_Fields(4129026, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false));
                                        }
                                        catch { }
                                        ReceivedDone = true;
                                    }
                                }
                                else if ((string)receiverType == "NOTES")
                                {
                                    // NOTES: the type becomes SMTP and the entry ID is rebuilt. A
                                    // cached address replaces the current one, and it also becomes
                                    // the display name when none was set.
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(((string)EmbeddedMsg.get_Fields(7733279)).ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[((string)EmbeddedMsg.get_Fields(7733279)).ToLower()];
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    if (senderName == ".")
                                    {
                                        if (securityExchangeAlias != "")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        else
                                        {
                                            if (EmbeddedMsg.get_Fields(7733279) != null)
                                            {
                                                senderName = (string)EmbeddedMsg.get_Fields(7733279);
                                            }
                                        }
                                    }
                                    EmbeddedMsg.set_Fields(7667743, "SMTP");
                                    if (securityExchangeAlias != "")
                                    {
                                        EmbeddedMsg.set_Fields(7733279, securityExchangeAlias);
                                    }
                                    try
                                    {
                                        EmbeddedMsg.set_Fields(4129026, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false));
                                    }
                                    catch { }
                                    ReceivedDone = true;
                                }
                                else if ((string)receiverType == "UNKNOWN")
                                {
                                    MainForm.ApplicationStop = true;
                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                }
                                // Reached for types other than EX, NGW and NOTES, and for EX or
                                // NGW with no cached address. The entry ID is rebuilt from
                                // receiverType and the address, but only when an address exists.
                                if (!ReceivedDone)
                                {
                                    if (EmbeddedMsg.get_Fields(7733279) != null && (string)EmbeddedMsg.get_Fields(7733279) != "")
                                    {
                                        if (senderName == ".")
                                        {
                                            senderName = (string)EmbeddedMsg.get_Fields(7733279);
                                        }
                                        try
                                        {
                                            EmbeddedMsg.set_Fields(4129026, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, (string)receiverType, (string)EmbeddedMsg.get_Fields(7733279), false, false));
                                        }
                                        catch { }
                                    }

                                }

                            }

                            // Received-on-behalf-of follows the same shape, using fields 7798815
                            // (type), 7864351 (address) and 4391170 (entry ID). These
                            // CreateOneOffEntryID calls have no local try. A failure goes to the
                            // outer catch, and the contact and distribution-list steps are then
                            // skipped for this message.
                            bool ReceivedOnBehalfOfDone = false;
                            receiverType = EmbeddedMsg.get_Fields(7798815);
                            if (receiverType != null && (string)receiverType != "SMTP")
                            {
                                string senderName = ".";
                                if (EmbeddedMsg.ReceivedOnBehalfOfName != null && EmbeddedMsg.ReceivedOnBehalfOfName != "")
                                {
                                    senderName = EmbeddedMsg.ReceivedOnBehalfOfName;
                                }
                                if ((string)receiverType == "EX" || (string)receiverType == "NGW")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(((string)EmbeddedMsg.get_Fields(7864351)).ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[((string)EmbeddedMsg.get_Fields(7864351)).ToLower()];
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    if (securityExchangeAlias == "" && (string)receiverType == "NGW")
                                    {
                                        if (senderName == ".")
                                        {
                                            senderName = (string)EmbeddedMsg.get_Fields(7864351);
                                        }
                                        EmbeddedMsg.set_Fields(7798815, "SMTP");
                                        EmbeddedMsg.set_Fields(4391170, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", (string)EmbeddedMsg.get_Fields(7864351), false, false));
                                    }
                                    if (securityExchangeAlias != "")
                                    {

                                        if (senderName == ".")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        EmbeddedMsg.set_Fields(7798815, "SMTP");
                                        EmbeddedMsg.set_Fields(7864351, securityExchangeAlias);
                                        EmbeddedMsg.set_Fields(4391170, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false));
                                        ReceivedOnBehalfOfDone = true;
                                    }
                                }
                                else if ((string)receiverType == "NOTES")
                                {
                                    string securityExchangeAlias = "";
                                    if (MainForm.exAddressList.ContainsKey(((string)EmbeddedMsg.get_Fields(7864351)).ToLower()))
                                    {
                                        securityExchangeAlias = MainForm.exAddressList[((string)EmbeddedMsg.get_Fields(7864351)).ToLower()];
                                    }
                                    else
                                    {

                                        // For NOTES, an address missing from exAddressList falls
                                        // back to the stored address itself, so the address field
                                        // is written back with its own value.
                                        securityExchangeAlias = (string)EmbeddedMsg.get_Fields(7864351);
                                    }
                                    if (securityExchangeAlias == null)
                                    {
                                        securityExchangeAlias = "";
                                    }
                                    if (senderName == ".")
                                    {
                                        if (securityExchangeAlias != "")
                                        {
                                            senderName = securityExchangeAlias;
                                        }
                                        else
                                        {
                                            if (EmbeddedMsg.get_Fields(7864351) != null)
                                            {
                                                senderName = (string)EmbeddedMsg.get_Fields(7864351);
                                            }
                                        }
                                    }
                                    EmbeddedMsg.set_Fields(7798815, "SMTP");
                                    if (securityExchangeAlias != "")
                                    {
                                        EmbeddedMsg.set_Fields(7864351, securityExchangeAlias);
                                    }
                                    EmbeddedMsg.set_Fields(4391170, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, "SMTP", securityExchangeAlias, false, false));
                                    ReceivedOnBehalfOfDone = true;
                                }
                                else if ((string)receiverType == "UNKNOWN")
                                {
                                    MainForm.ApplicationStop = true;
                                    Utils.DebugLog("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.", false);
                                    throw new Exception("##### The current PST is unsupported - this PST has been converted by an unsupported conversion mechanism that cannot be imported successfully.");
                                }

                                if (!ReceivedOnBehalfOfDone)
                                {
                                    if (EmbeddedMsg.get_Fields(7864351) != null && (string)EmbeddedMsg.get_Fields(7864351) != "")
                                    {
                                        if (senderName == ".")
                                        {
                                            senderName = (string)EmbeddedMsg.get_Fields(7864351);
                                        }
                                        EmbeddedMsg.set_Fields(4391170, EmbeddedMsg.Session.CreateOneOffEntryID(senderName, (string)receiverType, (string)EmbeddedMsg.get_Fields(7864351), false, false));
                                    }

                                }
                            }

                            if (QueuetItem.useAddressReWrite)
                            {
                                // These fixes run only for the two message classes checked. Each
                                // cast relies on Redemption returning the matching item type; a
                                // failed cast lands in the outer catch.
                                if (EmbeddedMsg.MessageClass == "IPM.Contact")
                                {
                                    RDOContactItem rdoContact = (RDOContactItem)EmbeddedMsg;

                                    // The three e-mail slots are handled alike. An EX, NGW or
                                    // NOTES address found in MainForm.exMappings, keyed by
                                    // lowercased address, is replaced by the mapped SMTPAddress.
                                    // That address also serves as the display name in the new
                                    // entry ID. Unmapped NGW and NOTES slots only change type to
                                    // SMTP; unmapped EX slots are left as they are.
                                    if (rdoContact.Email1AddressType != null && rdoContact.Email1AddressType != "SMTP")
                                    {
                                        if (rdoContact.Email1AddressType == "EX" || rdoContact.Email1AddressType == "NGW" || rdoContact.Email1AddressType == "NOTES")
                                        {
                                            if (MainForm.exMappings.ContainsKey(rdoContact.Email1Address.ToLower()))
                                            {
                                                string mappedAddress = MainForm.exMappings[rdoContact.Email1Address.ToLower()].SMTPAddress;
                                                rdoContact.Email1AddressType = "SMTP";
                                                rdoContact.Email1Address = mappedAddress;
                                                rdoContact.Email1EntryID = EmbeddedMsg.Session.CreateOneOffEntryID(mappedAddress, "SMTP", mappedAddress, false, false);
                                            }
                                            else
                                            {
                                                if (rdoContact.Email1AddressType == "NGW")
                                                {
                                                    rdoContact.Email1AddressType = "SMTP";
                                                }
                                                if (rdoContact.Email1AddressType == "NOTES")
                                                {
                                                    rdoContact.Email1AddressType = "SMTP";
                                                }
                                            }
                                        }
                                    }
                                    if (rdoContact.Email2AddressType != null && rdoContact.Email2AddressType != "SMTP")
                                    {
                                        if (rdoContact.Email2AddressType == "EX" || rdoContact.Email2AddressType == "NGW" || rdoContact.Email2AddressType == "NOTES")
                                        {
                                            if (MainForm.exMappings.ContainsKey(rdoContact.Email2Address.ToLower()))
                                            {
                                                string mappedAddress = MainForm.exMappings[rdoContact.Email2Address.ToLower()].SMTPAddress;
                                                rdoContact.Email2AddressType = "SMTP";
                                                rdoContact.Email2Address = mappedAddress;
                                                rdoContact.Email2EntryID = EmbeddedMsg.Session.CreateOneOffEntryID(mappedAddress, "SMTP", mappedAddress, false, false);
                                            }
                                            else
                                            {
                                                if (rdoContact.Email2AddressType == "NGW")
                                                {
                                                    rdoContact.Email2AddressType = "SMTP";
                                                }
                                                if (rdoContact.Email2AddressType == "NOTES")
                                                {
                                                    rdoContact.Email2AddressType = "SMTP";
                                                }
                                            }
                                        }
                                    }
                                    if (rdoContact.Email3AddressType != null && rdoContact.Email3AddressType != "SMTP")
                                    {
                                        if (rdoContact.Email3AddressType == "EX" || rdoContact.Email3AddressType == "NGW" || rdoContact.Email3AddressType == "NOTES")
                                        {
                                            if (MainForm.exMappings.ContainsKey(rdoContact.Email3Address.ToLower()))
                                            {
                                                string mappedAddress = MainForm.exMappings[rdoContact.Email3Address.ToLower()].SMTPAddress;
                                                rdoContact.Email3AddressType = "SMTP";
                                                rdoContact.Email3Address = mappedAddress;
                                                rdoContact.Email3EntryID = EmbeddedMsg.Session.CreateOneOffEntryID(mappedAddress, "SMTP", mappedAddress, false, false);
                                            }
                                            else
                                            {
                                                if (rdoContact.Email3AddressType == "NGW")
                                                {
                                                    rdoContact.Email3AddressType = "SMTP";
                                                }
                                                if (rdoContact.Email3AddressType == "NOTES")
                                                {
                                                    rdoContact.Email3AddressType = "SMTP";
                                                }
                                            }
                                        }
                                    }
                                }

                                //Distribution Lists
                                if (EmbeddedMsg.MessageClass == "IPM.DistList")
                                {
                                    // One-off members are recorded as address to name before
                                    // UpdateMembers is called. For duplicate addresses the first
                                    // name wins.
                                    Dictionary<string, string> recipientList = new Dictionary<string, string>();
                                    RDODistListItem rdoDistrList = (RDODistListItem)EmbeddedMsg;

                                    // Get recipient list.
                                    foreach (RDOAddressEntry recipExisting in rdoDistrList.OneOffMembers)
                                    {
                                        if (!recipientList.ContainsKey(recipExisting.Address))
                                        {
                                            recipientList.Add(recipExisting.Address, recipExisting.Name);
                                        }
                                    }

                                    rdoDistrList.UpdateMembers(true, false, false, Type.Missing);

                                    // Save recipients.
                                    {
                                        Dictionary<string, string> recipAfterSave = new Dictionary<string, string>();
                                        // After the update, any recorded address missing from
                                        // Members is added back as an SMTP member. If Members is
                                        // null, every recorded address is added back. The list is
                                        // saved afterwards.
                                        if (rdoDistrList.Members != null)
                                        {
                                            foreach (RDOAddressEntry recipExisting in rdoDistrList.Members)
                                            {
                                                if (!recipAfterSave.ContainsKey(recipExisting.Address))
                                                {
                                                    recipAfterSave.Add(recipExisting.Address, recipExisting.Name);
                                                }
                                            }
                                        }

                                        foreach (string recipientKey in recipientList.Keys)
                                        {
                                            if (!recipAfterSave.ContainsKey(recipientKey))
                                            {
                                                rdoDistrList.AddMemberEx(recipientList[recipientKey], recipientKey, "SMTP");
                                            }
                                        }
                                        rdoDistrList.Save();
                                    }
                                }



                            }
                        }
                        catch (Exception SpecError)
                        {
                            // Only the unsupported-PST message escapes, rethrown with the same
                            // text so outer recursion levels can match it again. Every other error
                            // in the rewrite is ignored.
                            if (SpecError.Message.Contains("##### The current PST is unsupported"))
                            {
                                throw new Exception(SpecError.Message);
                            }
                        }
                    }
                    // The copy is saved before serialization, whether or not rewriting ran, so the
                    // data read next comes from the saved state.
                    EmbeddedMsg.Save();
                    // The embedded message's own properties, recipients and attachments are
                    // written inline into the same stream. ProcessMessage and ProcessRecipients
                    // return the updated slot, and ProcessRecipients is skipped when there are no
                    // recipients.
                    BufferSlot = ProcessMessage(EmbeddedMsg, Buffers, BufferSlot, SinglePropErrors);
                    if ((EmbeddedMsg.Recipients).Count > 0)
                    {
                        BufferSlot = ProcessRecipients(EmbeddedMsg, Buffers, BufferSlot, SinglePropErrors);
                    }
                    // The recursive call gets the slot by value and flushes whatever remains at
                    // its end: with attachments the slot always ends in a marker, and with none it
                    // holds what was passed in. The slot is therefore cleared here rather than
                    // flushed again, and 03000240 closes the embedded-message block.
                    ProcessAttachments(EmbeddedMsg, Buffers, BufferSlot, WorkingDirectory, SinglePropErrors, ExportMessagepath, QueuetItem);

                    BufferSlot = "";
                    BufferSlot += "03000240";
                }
                // 03000e40 closes every attachment block, whether or not it held a message.
                BufferSlot += "03000e40";
                proplist.Clear();
            }

            // Final flush, so nothing is left pending for the caller. When the mail has no
            // attachments, this writes the slot the caller passed in.
            if (BufferSlot != "")
            {
                string SectionStart = "02000000";
                t = BufferSlot.Length / 2;
                ByteLength = t.ToString("X8");
                ByteLength = ByteLength.Substring(6, 2) + ByteLength.Substring(4, 2) + ByteLength.Substring(2, 2) + ByteLength.Substring(0, 2);
                Buffer = Utils.StringToByteArray(SectionStart + ByteLength + BufferSlot);
                Buffers.Write(Buffer, 0, Buffer.Length);
                Buffer = null;
                BufferSlot = "";
            }
        }


    }


}
