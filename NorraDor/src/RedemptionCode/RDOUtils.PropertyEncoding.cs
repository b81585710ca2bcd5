/*
 * Turns one property value into a hex-string record whose layout depends on a four-hex-digit type
 * code. ProcessMapiProperty switches on that code and hex-encodes the value: UTF-16 or ASCII text,
 * little-endian integers, floating point, file times, booleans or raw bytes. It then prepends a
 * fixed tag, the property ID and, for named properties, the caller's GUID, kind and tag hex.
 * Variable-length values get a four-byte little-endian length, and multi-valued ones get a
 * four-byte count before their items. The binary type can also discard the whole record, returning
 * an empty string, depending on MainForm settings and the data's leading hex.
 */
using System;
using System.Text;
using Redemption;
using Microsoft.Exchange.WebServices.Data;

namespace NorraDor.RedemptionCode
{
    using Util = NorraDor.Utilities.Utils;
    partial class RDOUtils
    {
        /// <summary>
        /// Every argument except FieldValue and nameProp is pasted verbatim into the result, so
        /// ptPropID, MappedGUID, npNamedPropType and npNamedPropTag must already be hex in the
        /// order the consumer expects; the named parts are used only when nameProp is true.
        /// FieldValue's runtime type must match the case: casts such as (Int32) or (string) throw
        /// InvalidCastException otherwise, while cases using Convert accept any convertible value.
        /// The result is empty for an unmatched type code, and for a null value in the fixed-size
        /// cases and most multi-valued ones.
        /// </summary>
        internal static string ProcessMapiProperty(string ptPropDataType2, string ptPropID, object FieldValue, bool nameProp, string MappedGUID,string npNamedPropType, string npNamedPropTag)
        {

            string ptPropDataHex = "";
            string ptPropLenHex = "";
            string FieldHex = "";
            Int64 ptPropLen;            
            // Slice size for hex-converting a byte[] value in the 0201 branch; no other case reads
            // it. Example: 600,000 bytes are converted as 262,144 + 262,144 + 75,712.
            const int ChunkSize = 256 * 1024;


            // Case labels match ordinally and case-sensitively, so the type code must be
            // upper-case hex such as "1F00". Any code not listed, including a lower-case spelling
            // like "1f00", reaches default and returns "" unless it is "0201" or "0211".
            switch (ptPropDataType2)
            {
                case "1F00":
                    if (FieldValue != null)
                    {
                        // UTF-16LE bytes of the string as hex, plus a two-byte zero terminator.
                        // Example: "AB" gives 41004200 then 0000, which is 12 hex digits.
                        ptPropDataHex = BitConverter.ToString(Encoding.Unicode.GetBytes((string)FieldValue)).Replace("-", "") + "0000";
                    }
                    else
                    {
                        // A null string is encoded as just the terminator, so its length field
                        // becomes 02000000.
                        ptPropDataHex = "0000";
                    }
                    // Two hex digits make one byte, so "AB" gives 12 / 2 = 6 bytes, terminator
                    // included.
                    ptPropLen = ptPropDataHex.Length / 2;
                    ptPropLenHex = ptPropLen.ToString("X8");
                    // Reverses the byte pairs of the eight-digit hex to get little-endian order: 6
                    // → 00000006 → 06000000. The same reversal is used throughout the method, with
                    // X8 for four bytes and X16 for eight.
                    ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) +
                                ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                    // Layout is tag, property ID, named-property parts if any, length, then data.
                    // Example for an unnamed "AB", before lower-casing: B084 + ID + 06000000 +
                    // 410042000000.
                    if (nameProp) FieldHex = "B084" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex + ptPropDataHex;
                    else FieldHex = "B084" + ptPropID + ptPropLenHex + ptPropDataHex;

                    //2020 changes: hex shown in item.view (RDO) or attachment.ToHexString.ToLower appear to be all lower-case, changing FieldHex to lower case increases success rate
                    FieldHex = FieldHex.ToLower();
                    break;

                case "1F10":
                    if (FieldValue != null)
                    {
                        // A non-null value must be an object[] of strings. The element count comes
                        // first as a four-byte little-endian number, e.g. 2 → 02000000.
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        foreach (object x in (object[])FieldValue)
                        {
                            // Each element gets its own UTF-16 bytes and terminator. A null
                            // element passes the string cast, but Encoding.GetBytes then throws
                            // ArgumentNullException.
                            string x1 = BitConverter.ToString(Encoding.Unicode.GetBytes((string)x)).Replace("-", "") + "0000";
                            ptPropLen = x1.Length / 2;
                            ptPropLenHex = ptPropLen.ToString("X8");
                            ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) +
                                        ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                            // Each item is its four-byte length followed by its data, with no
                            // separator. Example for {"A"}: 01000000 (count) + 04000000 (length) +
                            // 41000000.
                            ptPropDataHex = ptPropDataHex + ptPropLenHex + x1;
                        }
                    }
                    else
                    {
                        // A null list gives only 0000 as data, with no count field.
                        ptPropDataHex = "0000";
                    }
                    // Unlike the single-string case, no overall length is written; the count and
                    // per-item lengths are the only size information.
                    if (nameProp) FieldHex = "B094" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                    else FieldHex = "B094" + ptPropID + ptPropDataHex;
                    FieldHex = FieldHex.ToLower();
                    break;
                case "1E00":
                    if (FieldValue != null)
                    {
                        // Same layout as 1F00, but with one byte per character via Encoding.ASCII,
                        // which replaces characters outside 0–127 with '?'; the appended 0000
                        // still adds two zero bytes. Example: "AB" → 41420000, length 04000000.
                        ptPropDataHex = BitConverter.ToString(Encoding.ASCII.GetBytes((string)FieldValue)).Replace("-", "") + "0000";
                    }
                    else
                    {
                        // Here a null gives a single zero byte, so the length field becomes
                        // 01000000.
                        ptPropDataHex = "00";
                    }
                    ptPropLen = ptPropDataHex.Length / 2;
                    ptPropLenHex = ptPropLen.ToString("X8");
                    ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) +
                                ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                    if (nameProp) FieldHex = "E484" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex + ptPropDataHex;
                    else FieldHex = "E484" + ptPropID + ptPropLenHex + ptPropDataHex;

                    FieldHex = FieldHex.ToLower();
                    break;

                case "1E10":
                    if (FieldValue != null)
                    {
                        // Same as 1F10, except each string is encoded with Encoding.ASCII; the
                        // count and per-item length fields are built the same way.
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        foreach (object x in (object[])FieldValue)
                        {
                            string x1 = BitConverter.ToString(Encoding.ASCII.GetBytes((string)x)).Replace("-", "") + "0000";
                            ptPropLen = x1.Length / 2;
                            ptPropLenHex = ptPropLen.ToString("X8");
                            ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) +
                                        ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                            ptPropDataHex = ptPropDataHex + ptPropLenHex + x1;
                        }
                    }
                    else
                    {
                        ptPropDataHex = "0000";
                    }
                    if (nameProp) FieldHex = "E494" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                    else FieldHex = "E494" + ptPropID + ptPropDataHex;
                    FieldHex = FieldHex.ToLower();
                    break;

                case "0200":
                    if (FieldValue != null)
                    {
                        // Convert.ToInt32 accepts any convertible boxed number or numeric string,
                        // so this case is more lenient than the unboxing casts used below. X4
                        // gives four hex digits for 0 to 65,535, e.g. 258 → 0102, which the next
                        // line swaps to 0201.
                        int ll = Convert.ToInt32(FieldValue);
                        ptPropDataHex = ll.ToString("X4");
                        ptPropDataHex = ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);
                        // Two-byte values have no length field; a null value leaves FieldHex
                        // empty.
                        if (nameProp) FieldHex = "0200" + ptPropID + MappedGUID  +  npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0200" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0210":
                    if (FieldValue != null)
                    {
                        // Count prefix as in the string lists, then each item's two bytes with no
                        // per-item length.
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        // The foreach converts each element to Int16 by unboxing, so elements must
                        // be boxed shorts; boxed ints throw InvalidCastException. Example: 1 →
                        // 0001 → 0100.
                        foreach (Int16 x in (object[])FieldValue)
                        {
                            string x1 = x.ToString("X4");
                            x1 = x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0210" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0210" + ptPropID + ptPropDataHex;
                    }

                    break;

                case "0300":
                    if (FieldValue != null)
                    {
                        // Direct unbox, so FieldValue must be a boxed Int32. Example: 258 →
                        // 00000102 → 02010000 after the reversal.
                        Int32 ll = (Int32)FieldValue;
                        ptPropDataHex = ll.ToString("X8");
                        ptPropDataHex = ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);
                        if (nameProp) FieldHex = "0300" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0300" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0310":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        // Elements must be boxed Int32 values, and each adds four reversed bytes.
                        // A negative value formats as its two's-complement hex, e.g. -1 →
                        // FFFFFFFF.
                        foreach (Int32 x in (object[])FieldValue)
                        {
                            string x1 = x.ToString("X8");
                            x1 = x1.Substring(6, 2) + x1.Substring(4, 2) + x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0310" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0310" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0400":
                    if (FieldValue != null)
                    {
                        // FieldValue must be a boxed double. It is narrowed to a four-byte float
                        // by formatting it as text and parsing that text. The float's bytes are
                        // then written in BitConverter's machine order, which on little-endian
                        // hosts matches the reversed hex used elsewhere. Example: 1.0 → 0000803F.
                        double dubNum = (double)FieldValue;
                        ptPropDataHex = BitConverter.ToString(BitConverter.GetBytes(float.Parse(dubNum.ToString()))).Replace("-", "");
                        if (nameProp) FieldHex = "0400" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0400" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0410":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        foreach (double x in (object[])FieldValue)
                        {
                            // Each element takes the same text round trip to float and adds four
                            // bytes; elements must be boxed doubles for the foreach cast.
                            string x1 = BitConverter.ToString(BitConverter.GetBytes(float.Parse(x.ToString()))).Replace("-", "");
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0410" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0410" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0500":
                    if (FieldValue != null)
                    {
                        // Writes the double's eight bytes in machine order with no narrowing, so
                        // 1.0 gives 000000000000F03F.
                        ptPropDataHex = BitConverter.ToString(BitConverter.GetBytes((double)FieldValue)).Replace("-", "");
                        if (nameProp) FieldHex = "0500" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0500" + ptPropID + ptPropDataHex;
                    }
                    break;
                case "0510":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        // Elements must be boxed doubles; each adds eight bytes after the count.
                        foreach (double x in (object[])FieldValue)
                        {
                            string x1 = BitConverter.ToString(BitConverter.GetBytes((double)x)).Replace("-", "");
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0510" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0510" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0600":
                    if (FieldValue != null)
                    {
                        // FieldValue must be a boxed Int64; a boxed int or any other type throws
                        // InvalidCastException.
                        Int64 ll = (Int64)FieldValue;
                        ptPropDataHex = ll.ToString("X16");

                        // ptPropLenHex here holds the eight data bytes reversed, not a length: 1 →
                        // 0000000000000001 → 0100000000000000. Fixed eight-byte values carry no
                        // length field.
                        ptPropLenHex = ptPropDataHex.Substring(14, 2) + ptPropDataHex.Substring(12, 2) + ptPropDataHex.Substring(10, 2) + ptPropDataHex.Substring(8, 2) +
                            ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);
                        if (nameProp) FieldHex = "0600" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex;
                        else FieldHex = "0600" + ptPropID + ptPropLenHex;
                    }
                    break;
                case "0610":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;

                        foreach (object x in (object[])FieldValue)
                        {
                            // Convert.ToInt64 lets elements be any convertible number, unlike the
                            // single-value cast above.
                            string x1 = Convert.ToInt64(x).ToString("X16");
                            x1 = x1.Substring(14, 2) + x1.Substring(12, 2) + x1.Substring(10, 2) + x1.Substring(8, 2) +
                            x1.Substring(6, 2) + x1.Substring(4, 2) + x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0610" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0610" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "0700":
                    if (FieldValue != null)
                    {

                        // Must be a boxed DateTime. ToFileTimeUtc gives Windows file-time ticks of
                        // 100 nanoseconds: it converts Local-kind values to UTC first and treats
                        // Unspecified as UTC. It throws ArgumentOutOfRangeException for dates
                        // before the file-time epoch.
                        DateTime odate = (DateTime)FieldValue;
                        Int64 ll = odate.ToFileTimeUtc();

                        ptPropDataHex = ll.ToString("X16");
                        // The file time is stored as eight little-endian bytes, as in the 0600
                        // case.
                        ptPropLenHex = ptPropDataHex.Substring(14, 2) + ptPropDataHex.Substring(12, 2) + ptPropDataHex.Substring(10, 2) + ptPropDataHex.Substring(8, 2) + ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);
                        if (nameProp) FieldHex = "0700" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag +  ptPropLenHex;
                        else FieldHex = "0700" + ptPropID + ptPropLenHex;
                    }
                    break;

                case "0B00":
                    // A null FieldValue gives an empty result, as for the other fixed-size types.
                    if (FieldValue == null) break;
                    // FieldValue must be a boxed bool; true becomes the two bytes 01 00, false
                    // becomes 00 00.
                    if ((bool)FieldValue == true)
                    {
                        ptPropDataHex = "0100";
                    }
                    else
                    {
                        ptPropDataHex = "0000";
                    }
                    if (nameProp) FieldHex = "0B00" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag +  ptPropDataHex;
                    else FieldHex = "0B00" + ptPropID + ptPropDataHex;
                    break;

                case "0B10":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        // Elements must be boxed bools, and each adds two bytes, so {true, false}
                        // gives 02000000 + 0100 + 0000.
                        foreach (bool x in (object[])FieldValue)
                        {
                            string x1 = "";
                            if (x)
                            {
                                x1 = "0100";
                            }
                            else
                            {
                                x1 = "0000";
                            }
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "0B10" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0B10" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "1400":
                    if (FieldValue != null)
                    {
                        // Same boxed Int64 requirement and eight-byte little-endian encoding as
                        // 0600.
                        Int64 ll = (Int64)FieldValue;
                        ptPropDataHex = ll.ToString("X16");
                        ptPropLenHex = ptPropDataHex.Substring(14, 2) + ptPropDataHex.Substring(12, 2) + ptPropDataHex.Substring(10, 2) + ptPropDataHex.Substring(8, 2) +
                            ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);

                        if (nameProp) FieldHex = "1400" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag +  ptPropLenHex;
                        else FieldHex = "1400" + ptPropID + ptPropLenHex;
                    }
                    break;

                case "1410":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        foreach (object x in (object[])FieldValue)
                        {
                            // Elements may be any value Convert.ToInt64 accepts; each adds eight
                            // reversed bytes.
                            string x1 = Convert.ToInt64(x).ToString("X16");
                            x1 = x1.Substring(14, 2) + x1.Substring(12, 2) + x1.Substring(10, 2) + x1.Substring(8, 2) +
                            x1.Substring(6, 2) + x1.Substring(4, 2) + x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "1410" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "1410" + ptPropID + ptPropDataHex;
                    }
                    break;
                case "1600":
                    if (FieldValue != null)
                    {
                        // Same boxed Int64 requirement and eight-byte encoding as 0600 and 1400.
                        Int64 ll = (Int64)FieldValue;
                        ptPropDataHex = ll.ToString("X16");

                        ptPropLenHex = ptPropDataHex.Substring(14, 2) + ptPropDataHex.Substring(12, 2) + ptPropDataHex.Substring(10, 2) + ptPropDataHex.Substring(8, 2) +
                            ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);
                        if (nameProp) FieldHex = "1600" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex;
                        else FieldHex = "1600" + ptPropID + ptPropLenHex;
                    }

                    break;
                case "1610":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        foreach (object x in (object[])FieldValue)
                        {
                            string x1 = Convert.ToInt64(x).ToString("X16");
                            x1 = x1.Substring(14, 2) + x1.Substring(12, 2) + x1.Substring(10, 2) + x1.Substring(8, 2) +
                            x1.Substring(6, 2) + x1.Substring(4, 2) + x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "1610" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "1610" + ptPropID + ptPropDataHex;
                    }
                    break;

                case "4000":
                    if (FieldValue != null)
                    {
                        // Same file-time encoding and DateTime requirement as 0700.
                        DateTime odate = (DateTime)FieldValue;
                        Int64 ll = odate.ToFileTimeUtc();

                        ptPropDataHex = ll.ToString("X16");
                        ptPropLenHex = ptPropDataHex.Substring(14, 2) + ptPropDataHex.Substring(12, 2) + ptPropDataHex.Substring(10, 2) + ptPropDataHex.Substring(8, 2) +
                            ptPropDataHex.Substring(6, 2) + ptPropDataHex.Substring(4, 2) + ptPropDataHex.Substring(2, 2) + ptPropDataHex.Substring(0, 2);

                        if (nameProp) FieldHex = "4000" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex;
                        else FieldHex = "4000" + ptPropID + ptPropLenHex;
                    }
                    break;
                case "4010":
                    if (FieldValue != null)
                    {
                        int FieldValueLength = ((object[])FieldValue).Length;
                        string FieldValueL = FieldValueLength.ToString("X8");
                        FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                        ptPropDataHex = FieldValueL;
                        // Elements must be boxed DateTime values; each becomes eight reversed
                        // file-time bytes after the count.
                        foreach (DateTime x in (object[])FieldValue)
                        {
                            DateTime odate = x;
                            Int64 ll = odate.ToFileTimeUtc();
                            string x1 = ll.ToString("X16");
                            x1 = x1.Substring(14, 2) + x1.Substring(12, 2) + x1.Substring(10, 2) + x1.Substring(8, 2) +
                            x1.Substring(6, 2) + x1.Substring(4, 2) + x1.Substring(2, 2) + x1.Substring(0, 2);
                            ptPropDataHex += x1;
                        }
                        if (nameProp) FieldHex = "4010" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "4010" + ptPropID + ptPropDataHex;
                    }
                    break;
                case "4800":
                    if (FieldValue == null) break;
                    // FieldValue must be an object[] whose elements Convert.ToByte accepts; a
                    // value outside 0–255 throws OverflowException. The bytes are written raw,
                    // with no count or length field.
                    byte[] ptPropDataHexNew = new byte[((object[])FieldValue).Length];
                    for (int i = 0; i < ptPropDataHexNew.Length; i++)
                    {
                        ptPropDataHexNew[i] = Convert.ToByte(((object[])FieldValue)[i]);
                    }
                    ptPropDataHex = BitConverter.ToString(ptPropDataHexNew).Replace("-", "");
                    if (nameProp) FieldHex = "4800" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                    else FieldHex = "4800" + ptPropID + ptPropDataHex;
                    FieldHex = FieldHex.ToLower();
                    break;

                default:
                    // When set, the 0201 record is discarded and an empty string is returned.
                    bool idValue = false;
                    // Binary value, handled in default. FieldValue may be an object[] of
                    // byte-convertible values or a byte[]. A null value returns "" because
                    // FieldHex is never set.
                    if (ptPropDataType2 == "0201")
                    {
                        if (FieldValue != null)
                        {
                            if (FieldValue is System.Object[])
                            {
                                {
                                    byte[] ptPropDataHexNew1 = new byte[((object[])FieldValue).Length];
                                    for (int i = 0; i < ptPropDataHexNew1.Length; i++)
                                    {
                                        ptPropDataHexNew1[i] = Convert.ToByte(((object[])FieldValue)[i]);
                                    }
                                    FieldValue = null;
                                    // In the object[] path the hex text comes from Util.ByteToHex;
                                    // every check below reads only this string.
                                    ptPropDataHex = Util.ByteToHex(ptPropDataHexNew1);
                                    ptPropDataHexNew1 = null;
                                }
                            }
                            else
                            {
                                // Any other non-null value is cast to byte[], which throws
                                // InvalidCastException if it is not one, and is converted slice by
                                // slice.
                                int ptPropDataHexLength = ((byte[])FieldValue).Length;
                                int ptPropDataHexPosition = 0;
                                int ptPropDataHexStep = ChunkSize;
                                do
                                {
                                    // Shrinks the last slice to what remains. With an empty array
                                    // the step becomes 0, BitConverter.ToString returns "", and
                                    // the loop ends after one pass.
                                    if (ptPropDataHexPosition + ptPropDataHexStep > ptPropDataHexLength)
                                        ptPropDataHexStep = ptPropDataHexLength - ptPropDataHexPosition;
                                    ptPropDataHex = ptPropDataHex + BitConverter.ToString((byte[])FieldValue, ptPropDataHexPosition, ptPropDataHexStep).Replace("-", "");
                                    ptPropDataHexPosition = ptPropDataHexPosition + ptPropDataHexStep;
                                } while (ptPropDataHexPosition != ptPropDataHexLength);
                                FieldValue = null;
                            }

                            // Only when MainForm.Office365Version is 14, data starting with the
                            // literal below is dropped. ID F75F is the exception: it is kept
                            // unless the eight hex digits after the literal are all zero. That
                            // Substring needs at least eight digits after the prefix, or it throws
                            // ArgumentOutOfRangeException.
                            if (MainForm.Office365Version == 14)    //a property value we do not need
                            {
                                string S0 = "00000000812B1FA4BEA310199D6E00DD010F5402";
                                if (ptPropDataHex.IndexOf(S0) == 0)
                                {
                                    idValue = true;
                                    if (ptPropID == "F75F") idValue = false;
                                    if (ptPropDataHex.Substring(S0.Length, 8) == "00000000") idValue = true;
                                }
                            }
                            // For IDs listed in MainForm.idProps, data starting with the second
                            // literal is dropped. For F75F, FF0F or F90F, data under four bytes
                            // (fewer than eight hex digits) is dropped too. These checks only set
                            // idValue to true. The ID comparisons are case-sensitive, so ptPropID
                            // must be upper-case to match.
                            if (MainForm.idProps.ContainsKey(ptPropID))
                            {
                                string S0 = "6426D838A82A651D0CCD12006";
                                if (ptPropDataHex.IndexOf(S0) == 0)
                                {
                                    idValue = true;
                                }
                                try
                                {
                                    if (ptPropID == "F75F" || ptPropID == "FF0F" || ptPropID == "F90F")
                                    {
                                        if (ptPropDataHex.Length < 8)
                                        {
                                            idValue = true;
                                        }
                                    }
                                }
                                catch { }
                            }
                            // The length counts bytes of the whole binary value, e.g. 3 bytes → 6
                            // hex digits → 03000000.
                            ptPropLen = ptPropDataHex.Length / 2;
                            ptPropLenHex = ptPropLen.ToString("X8");
                            ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) + ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                            if (nameProp) FieldHex = "0201" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropLenHex + ptPropDataHex;
                            else FieldHex = "0201" + ptPropID + ptPropLenHex + ptPropDataHex;

                            // A dropped record returns "" even though FieldHex was just built.
                            if (idValue)
                            {
                                FieldHex = "";
                            }
                            else
                            {
                                //2020 changes: hex shown in item.view (RDO) or attachment.ToHexString.ToLower appear to be all lower-case, changing FieldHex to lower case increases success rate
                                FieldHex = FieldHex.ToLower();
                            }
                            ptPropDataHex = null;
                        }
                    }

                    // List of binary values. FieldValue must be an object[] whose elements are
                    // themselves object[] of byte-convertible values; a null list gives data 0000.
                    if (ptPropDataType2 == "0211")
                    {
                        if (FieldValue != null)
                        {
                            int FieldValueLength = ((object[])FieldValue).Length;
                            string FieldValueL = FieldValueLength.ToString("X8");
                            FieldValueL = FieldValueL.Substring(6, 2) + FieldValueL.Substring(4, 2) + FieldValueL.Substring(2, 2) + FieldValueL.Substring(0, 2);
                            ptPropDataHex = FieldValueL;
                            foreach (object x in (object[])FieldValue)
                            {
                                object[] x2 = (object[])x;
                                byte[] x2a = new byte[x2.Length];
                                for (int y = 0; y < x2a.Length; y++)
                                {
                                    x2a[y] = Convert.ToByte(x2[y]);
                                }
                                // Each item is written as a four-byte length and then its bytes,
                                // after the overall count. Example: {{1,2}} → 01000000 + 02000000
                                // + 0102.
                                string x1 = BitConverter.ToString(x2a).Replace("-", "");

                                ptPropLen = x1.Length / 2;
                                ptPropLenHex = ptPropLen.ToString("X8");
                                ptPropLenHex = ptPropLenHex.Substring(6, 2) + ptPropLenHex.Substring(4, 2) +
                                            ptPropLenHex.Substring(2, 2) + ptPropLenHex.Substring(0, 2);
                                ptPropDataHex = ptPropDataHex + ptPropLenHex + x1;
                            }
                        }
                        else
                        {
                            ptPropDataHex = "0000";
                        }
                        if (nameProp) FieldHex = "0211" + ptPropID + MappedGUID + npNamedPropType + npNamedPropTag + ptPropDataHex;
                        else FieldHex = "0211" + ptPropID + ptPropDataHex;
                        //2020 changes: hex shown in item.view (RDO) or attachment.ToHexString.ToLower appear to be all lower-case, changing FieldHex to lower case increases success rate
                        FieldHex = FieldHex.ToLower();
                    }
                    break;
            }
        // Empty when no case produced a record. Otherwise it is the tag, ID, optional named parts,
        // optional count or length, and data, joined with no separators.
        return FieldHex;
        }
    }
}
