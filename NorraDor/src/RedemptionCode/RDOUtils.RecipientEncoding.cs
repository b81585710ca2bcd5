/*
 * Encodes a message's recipient table as hex text and writes it to a stream in size-limited
 * chunks. ProcessRecipients walks the Redemption recipients in order. For each one it first
 * records Exchange-to-SMTP address pairs in the shared MainForm.exMappings table. It then appends
 * to the BufferSlot hex string a start marker with the recipient's index, one encoded value per
 * recipient property from ProcessMapiProperty, and an end marker. Whenever BufferSlot would grow
 * past RpcHeap hex characters, it is written to Buffers as a chunk whose eight-byte header is
 * "02000000" followed by the payload's byte count in little-endian order.
 */
using System;
using System.Text;
using System.Windows.Forms;
using NorraDor.Custom_Objects;

namespace NorraDor.RedemptionCode
{
    partial class RDOUtils
    {

        /// <summary>
        /// Whatever BufferSlot already holds becomes the start of the first chunk. The method
        /// always flushes BufferSlot before returning and then returns an empty string. With no
        /// recipients, the incoming BufferSlot is still written as one chunk.
        /// </summary>
        internal static string ProcessRecipients(Redemption.RDOMail rdoMail, System.IO.Stream Buffers, string BufferSlot, bool SinglePropErrors)
        {
            int length = 0;

            string lengthCalc = "";


            byte[] mniStream = null;

            // Upper limit on BufferSlot's length in hex characters. Each chunk therefore carries
            // at most half this many payload bytes.
            var RpcHeap = 63360;

            // Keys are compared against the byte-swapped property ID. For example, "3000" matches
            // a tag whose ID is 0x0030, and "F90F" matches ID 0x0FF9.
            var propsToSkip = new System.Collections.Hashtable();

            propsToSkip.Add("3000", 1);
            propsToSkip.Add("F90F", 1);

            // Maps the friendly field names that ExecSQL may return to full property tags, so
            // every column can be encoded as a numeric tag.
            var substitute = new System.Collections.Hashtable();
            substitute.Add("EntryID", "0x0FFF0102");
            substitute.Add("FullName", "0x3001001F");
            substitute.Add("AddressType", "0x3002001F");
            substitute.Add("DisplayName", "0x3001001F");
            substitute.Add("SenderName", "0x0C1A000A");
            substitute.Add("SenderEntryID", "0x0C19000A");
            substitute.Add("SentOn", "0x0039000A");
            substitute.Add("Address", "0x3003001F");
            substitute.Add("urn:schemas:calendar:attendeestatus", "0x5FFF0003");
            substitute.Add("urn:schemas:calendar:replytime", "0x5FFB0040");
            substitute.Add("ContactAccount", "0x3A00001E");
            substitute.Add("HomeTelephoneNumber", "0x3A09000A");
            substitute.Add("BusinessTelephoneNumber", "0x3A08001E");
            substitute.Add("OfficeLocation", "0x3A19001E");
            substitute.Add("MobileTelephoneNumber", "0x3A1C001E");
            substitute.Add("urn:schemas:httpmail:normalizedsubject", "0x0E1D001E");
            substitute.Add("MessageClass", "0x001A001E");

            // Only the recordset's column names are used. Each name is looked up again on every
            // recipient below.
            var propList = (ADODB.Recordset)(object)rdoMail.Recipients.MAPITable.ExecSQL("Select * From Recipients");

            var sentTo = new System.Collections.Hashtable();

            var ii = 0;

            foreach (Redemption.RDORecipient rdoRecipient in rdoMail.Recipients)
            {
                // Any failure while reading address fields, such as a missing address making
                // ToLower throw, is swallowed so that encoding still proceeds for this recipient.
                try
                {
                    // Track Exchange Mail addresses for later remapping//
                    var recipType = rdoRecipient.Fields[0x3002001E];
                    if ((recipType != null) && (string)recipType == "EX")
                    {
                        var emailAddress = (string) rdoRecipient.Fields[0x3003001E];
                        // Keys are lower-cased, so an address is stored once however its case
                        // varies. The first recipient seen for an address keeps its entry.
                        if (!MainForm.exMappings.ContainsKey(emailAddress.ToLower()))
                        {
                            var prmAddress = rdoRecipient.Fields[0x39FE001E];
                            if (prmAddress != null)
                            {
                                var item = new AddressItem
                                    {
                                        exAddress = emailAddress,
                                        SMTPAddress = (string) prmAddress,
                                        RecievedDate = rdoMail.ReceivedTime
                                    };
                                MainForm.exMappings.Add(emailAddress.ToLower(), item);
                            }
                        }
                    }
                }
                catch
                {
                }
        
                //Write the recipient indexer.

                var ss = ii.ToString("X8");
                // The index is written little-endian. For example, ii = 1 gives "00000001", which
                // becomes "01000000".
                var sCalc = "03000030" + ss.Substring(6, 2) + ss.Substring(4, 2) + ss.Substring(2, 2) +
                            ss.Substring(0, 2);

                // The marker and index are 24 hex characters, but the check reserves 32. If they
                // don't fit, the current content is flushed and the marker opens the next chunk,
                // so it is never split across chunks.
                if ((BufferSlot.Length + 32) <= RpcHeap)
                {
                    BufferSlot += "03000340" + sCalc;
                }
                else
                {
                    var headerType = "02000000";
                    // The header length is in bytes, two hex characters each. For example, 200 hex
                    // characters give 100, then "00000064", which is byte-reversed to "64000000".
                    length = (BufferSlot.Length/2);
                    lengthCalc = length.ToString("X8");
                    lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);
                    mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerType + lengthCalc + BufferSlot);
                    Buffers.Write(mniStream, 0, mniStream.Length);
                    mniStream = null;
                    BufferSlot = "";
                    BufferSlot = "03000340" + sCalc;
                }

                ii += 1;



                var propArrayList = new System.Collections.ArrayList();
                var recipProps = new System.Collections.Hashtable();

                foreach (ADODB.Field prop in propList.Fields)
                {
                    try
                    {
                        // A null value means the recipient lacks this column, and the column is
                        // skipped for that recipient.
                        var rpVal = rdoRecipient.Fields[prop.Name];
                        if (rpVal != null)
                        {
                            var uuidCalc = "";
                            var entryName = "";
                            var prefixType = "";
                            var ifCustomProp = false;

                            // Strips the proptag namespace prefix, so such column names become
                            // bare "0x..." tags.
                            var convertedPropName = prop.Name.Replace("http://schemas.microsoft.com/mapi/proptag/", "");

                            if (substitute.Contains(convertedPropName))
                            {
                                convertedPropName = (string)substitute[convertedPropName];
                            }

                            // Names that are neither tags nor keys in substitute contain no "0x"
                            // and produce no output.
                            if (convertedPropName.Contains("0x"))
                            {
                                // Characters 6 to 9 are the type part of "0xIIIITTTT". A type of
                                // 001E is rewritten to 001F before encoding.
                                if (convertedPropName.Substring(6, 4).ToUpper() == "001E")
                                {
                                    convertedPropName = convertedPropName.Substring(0, 6) + "001F";
                                }
                                // Convert.ToInt64 with base 16 accepts the "0x" prefix. rpVal1 is
                                // the full tag and rpVal2 only its ID.
                                var rpVal1 = System.Convert.ToInt64(convertedPropName, 16);
                                var rpVal2 = System.Convert.ToInt64(convertedPropName.Substring(0, 6), 16);

                                propArrayList.Add(rpVal2);

                                // Tags above 0x80000000 have IDs in the named-property range. They
                                // are resolved through GetNamesFromIDs to a GUID plus a string or
                                // numeric name.
                                if (rpVal1 > 2147483648)
                                {
                                    var nameById = rdoMail.GetNamesFromIDs(null, (int)rpVal1);
                                    var uuidName = nameById.GUID.ToString().Replace("-", "").Replace("{", "").Replace("}", "");
                                    ifCustomProp = true;

                                    // "01" marks a string name and "00" a numeric ID.
                                    prefixType = nameById.ID is string ? "01" : "00";
                                    // A string name becomes UTF-16 hex followed by "0000" as a
                                    // terminator. A numeric ID becomes four little-endian bytes.
                                    // For example, 0x8233 gives "33820000".
                                    entryName = nameById.ID is string ? BitConverter.ToString(Encoding.Unicode.GetBytes((string)nameById.ID)).Replace("-", "") + "0000" : ((int)nameById.ID).ToString("X8").Substring(6, 2) + ((int)nameById.ID).ToString("X8").Substring(4, 2) + ((int)nameById.ID).ToString("X8").Substring(2, 2) + ((int)nameById.ID).ToString("X8").Substring(0, 2);

                                    // Reorders the GUID into its byte layout, with the first three
                                    // groups byte-reversed. For example, AABBCCDD-EEFF-1122-...
                                    // becomes "DDCCBBAA" "FFEE" "2211" followed by the remaining
                                    // 16 hex characters unchanged.
                                    uuidCalc = uuidName.Substring(6, 2) + uuidName.Substring(4, 2) + uuidName.Substring(2, 2) + uuidName.Substring(0, 2) + uuidName.Substring(10, 2) + uuidName.Substring(8, 2) + uuidName.Substring(14, 2) + uuidName.Substring(12, 2) + uuidName.Substring(16, 4) + uuidName.Substring(20, 12);

                                }
                                // X8 pads to at least eight digits, so scalc is the four-digit
                                // type and calc the ID.
                                var propString1 = rpVal1.ToString("X8");
                                var scalc = propString1.Substring(propString1.Length - 4, 4);
                                var calc = propString1.Substring(0, propString1.Length - 4);

                                switch (calc.Length)
                                {
                                    case 2:
                                        calc += "00";
                                        break;
                                    case 3:
                                        calc = calc.Substring(1, 2) + calc.Substring(0, 1) + "0";
                                        break;
                                    case 4:
                                        // Swaps the ID's two bytes. For example, 0x3001001F gives
                                        // calc "3001", which becomes "0130", and scalc "001F" is
                                        // passed below as "1F00".
                                        calc = calc.Substring(2, 2) + calc.Substring(0, 2);
                                        break;
                                }
                               

                                var dataOut = "";
                                var val = rpVal;
                                dataOut = ProcessMapiProperty(scalc.Substring(2, 2) + scalc.Substring(0, 2), calc, val,
                                                              ifCustomProp, uuidCalc, prefixType, entryName);

                                // An empty result from ProcessMapiProperty means nothing is
                                // written for this property.
                                if (dataOut != "")
                                {
                                    var check = calc;
                                    if (!propsToSkip.Contains(check))
                                    {
                                        var wipCheck = BufferSlot + dataOut;

                                        // Flushes ahead of time when fewer than 256 hex characters
                                        // of room remain, so short values are not split. After
                                        // this flush wipCheck holds only dataOut.
                                        if ((BufferSlot.Length + 256) >= RpcHeap)
                                        {
                                            //write to new mni substream
                                            var headerType =
                                                "02000000";
                                            length = (BufferSlot.Length/2);
                                            lengthCalc = length.ToString("X8");
                                            lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);

                                            mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerType + lengthCalc + BufferSlot);

                                            Buffers.Write(mniStream, 0, mniStream.Length);
                                            mniStream = null;
                                            BufferSlot = "";
                                            wipCheck = BufferSlot + dataOut;
                                        }

                                        // A value that still overflows is spread over several
                                        // chunks. Worked example: BufferSlot has 1000 characters
                                        // and dataOut has 130000. Then diff = 62360, the filled
                                        // 63360-character chunk is flushed, one more full chunk
                                        // leaves the loop, and the last 4280 characters stay in
                                        // BufferSlot.
                                        if (wipCheck.Length > RpcHeap)
                                        {
                                            var diff = RpcHeap
                                                       - BufferSlot.Length;

                                            // The first part fills BufferSlot to exactly RpcHeap,
                                            // so that chunk is written completely full.
                                            var curResultPart1 = dataOut.Substring(0, (int)diff);
                                            var curResultPart2 = dataOut.Substring((int)diff,
                                                                                     dataOut.Length - (int)diff);

                                            BufferSlot += curResultPart1;

                                            //write to new mni substream
                                            var headerType =
                                                "02000000";
                                            length = (BufferSlot.Length/2);
                                            lengthCalc = length.ToString("X8");
                                            lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);

                                            mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerType + lengthCalc + BufferSlot);

                                            Buffers.Write(mniStream, 0, mniStream.Length);
                                            mniStream = null;
                                            BufferSlot = "";

                                            // Each pass writes one chunk of exactly RpcHeap
                                            // characters. The loop stops once the remainder fits,
                                            // even if it is exactly RpcHeap long.
                                            while (curResultPart2.Length > RpcHeap)
                                            {
                                                var curResultPart2Indv =
                                                    curResultPart2.Substring(0, RpcHeap);
                                                curResultPart2 = curResultPart2.Substring(RpcHeap,
                                                                                                  curResultPart2.Length -
                                                                                                  RpcHeap);
                                                BufferSlot += curResultPart2Indv;

                                                //write to new mni substream
                                                var headerType2 =
                                                    "02000000";
                                                length = (BufferSlot.Length/2);
                                                lengthCalc = length.ToString("X8");
                                                lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);

                                                mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerType2 + lengthCalc + BufferSlot);

                                                Buffers.Write(mniStream, 0, mniStream.Length);
                                                mniStream = null;
                                                BufferSlot = "";
                                            }
                                            // The remainder starts the next chunk, and later
                                            // properties are appended after it.
                                            BufferSlot = curResultPart2;
                                        }
                                        else
                                        {
                                            BufferSlot += dataOut;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // With SinglePropErrors set, a failing property is logged and skipped and
                        // the remaining properties are still encoded. Otherwise the error ends the
                        // whole call, and chunks already written stay in Buffers.
                        if (SinglePropErrors == true)
                        {
                            Utilities.Utils.DebugLog("Single Property Error " + ex.Message, false);
                        }
                        else
                        {
                            throw new Exception("Single Property Error " + ex.Message);
                        }
                    }
                }

                // Closes the recipient with the end marker. If it does not fit, the marker starts
                // a new chunk after a flush, so it is never split.
                if ((BufferSlot.Length + 8) <= RpcHeap)
                {
                    BufferSlot += "03000440";
                }
                else
                {
                    //write to new mni substream
                    var headerType = "02000000";
                    length = (BufferSlot.Length/2);
                    lengthCalc = length.ToString("X8");
                    lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);
                    mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerType + lengthCalc + BufferSlot);
                    Buffers.Write(mniStream, 0, mniStream.Length);
                    mniStream = null;
                    BufferSlot = "";
                    BufferSlot = "03000440";
                }
            }
            // The final flush runs even when BufferSlot is empty, which writes a header with a
            // zero length.
            var headerT = "02000000";
            length = (BufferSlot.Length/2);
            lengthCalc = length.ToString("X8");
            lengthCalc = lengthCalc.Substring(6, 2) + lengthCalc.Substring(4, 2) + lengthCalc.Substring(2, 2) + lengthCalc.Substring(0, 2);
            mniStream = NorraDor.Utilities.Utils.StringToByteArray(headerT + lengthCalc + BufferSlot);
            Buffers.Write(mniStream, 0, mniStream.Length);
            mniStream = null;
            BufferSlot = "";
            BufferSlot = "";
            // BufferSlot is always empty here. The caller receives an empty string and starts from
            // an empty buffer.
            return BufferSlot;
        }
    }
}
