/*
 * Defines the data objects passed between the PowerShell cmdlets and the worker process, plus a
 * small Triple DES helper. ImportQueueItem and ExportQueueItem describe one job each,
 * cmdletOptions carries launch settings, and ImportResults and ExportResults carry outcomes back.
 * The import cmdlet serializes these with DataContractSerializer, which picks up their public
 * get/set properties. Almost every type is a set of field-backed properties with no checks, so
 * null, empty or negative values are stored exactly as given. Encryption keeps a key and IV, and
 * every encrypt or decrypt call goes through one stream-based Transform.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using Microsoft.Exchange.WebServices.Data;
using System.Net;

namespace NorraDor.Custom_Objects
{
    class CustomObjects
    {
    }

    /// <summary>
    /// Summary of one mailbox: names, addresses, the GUID held as a string, and mailbox and archive
    /// sizes as plain long values whose unit is not fixed here.
    /// </summary>
    public class GMMailbox
    {
        long intMailboxSize;
        long intArchiveSize;
        string intDisplayName;
        string intPrimarySMTPAddress;
        string intExchangeGuid;
        string intOnMicrosoftAddress;

        public string DisplayName
        {
            get { return intDisplayName; }
            set { intDisplayName = value; }
        }
        public string PrimarySMTPAddress
        {
            get { return intPrimarySMTPAddress; }
            set { intPrimarySMTPAddress = value; }
        }
        public string ExchangeGuid
        {
            get { return intExchangeGuid; }
            set { intExchangeGuid = value; }
        }
        public string OnMicrosoftAddress
        {
            get { return intOnMicrosoftAddress; }
            set { intOnMicrosoftAddress = value; }
        }
        public long MailboxSize
        {
            get { return intMailboxSize; }
            set { intMailboxSize = value; }
        }
        public long ArchiveSize
        {
            get { return intArchiveSize; }
            set { intArchiveSize = value; }
        }
    }

    /// <summary>
    /// One import job. The import cmdlet fills it in and stores it under key "1" in a dictionary,
    /// then serializes that dictionary to the worker process. A new property therefore reaches the
    /// worker only if it is public with both get and set.
    /// </summary>
    public class ImportQueueItem
    {
        bool intUseArchive;
        bool intusePSTRootName;
        bool intuseEWSImpersonation;
        bool intuseAddressReWrite;
        bool intSMTPRes;
        bool intExportDumpster;
        bool intDontImportDeletedItems;
        bool intUseSourceKey;
        string intPSTFileName;
        string intImportType;
        string intPrimarySMTPAddress;
        string intQueueNumber;
        NetworkCredential intCredentials;
        bool intFolderFilterIncludeSubfolders;
        bool intPublicFolderDestination;
        string intPublicFolder;
        string intPublicFolderName;
        bool intMigratePerms;
        string intOnMicrosoftAddress;
        string intStatus;
        /// <summary>
        /// FilterFolders is false unless a caller sets it; the import cmdlet sets it only when
        /// IncludeFolders is non-empty.
        /// </summary>
        bool intFilterFolders = false;
        int intFolderItemCount;
        /// <summary>
        /// The collections are created together with the object, so callers such as the cmdlet can
        /// call Add at once. A setter can still replace them with null.
        /// </summary>
        Dictionary<string, string> intPublicFolders = new Dictionary<string,string>();
        List<string> intFolders = new List<string>();
        List<string> intExcludeFolders = new List<string>();
        bool intExcludeSubFolders;

        public string PSTFileName
        {
            get { return intPSTFileName; }
            set { intPSTFileName = value; }
        }

        public string ImportType
        {
            get { return intImportType; }
            set { intImportType = value; }
        }

        public string PrimarySMTPAddress
        {
            get { return intPrimarySMTPAddress; }
            set { intPrimarySMTPAddress = value; }
        }

        /// <summary>
        /// Holds the user name and plain-text password, which the cmdlet builds from a
        /// PSCredential.
        /// </summary>
        public NetworkCredential Credentials
        {
            get { return intCredentials; }
            set { intCredentials = value; }
        }

        public Dictionary<string, string> PublicFolders
        {
            get { return intPublicFolders; }
            set { intPublicFolders = value; }
        }
        /// <summary>
        /// The cmdlet sets this to true only when -Archive is given, so a mailbox import is
        /// represented by false.
        /// </summary>
        public bool useArchive
        {
            get { return intUseArchive; }
            set { intUseArchive = value; }
        }
        /// <summary>
        /// Filled from the cmdlet's ImportIntoSubFolderOfMailbox, which defaults to true.
        /// </summary>
        public bool usePSTRootName
        {
            get { return intusePSTRootName; }
            set { intusePSTRootName = value; }
        }
        /// <summary>
        /// The import cmdlet always sets this to true.
        /// </summary>
        public bool useEWSImpersonation
        {
            get { return intuseEWSImpersonation; }
            set { intuseEWSImpersonation = value; }
        }
        public bool useAddressReWrite
        {
            get { return intuseAddressReWrite; }
            set { intuseAddressReWrite = value; }
        }
        public bool MigratePerms
        {
            get { return intMigratePerms; }
            set { intMigratePerms = value; }
        }
        public bool SMTPRes
        {
            get { return intSMTPRes; }
            set { intSMTPRes = value; }
        }
        public bool DontImportDeletedItems
        {
            get { return intDontImportDeletedItems; }
            set { intDontImportDeletedItems = value; }
        }
        public bool FilterFolders
        {
            get { return intFilterFolders; }
            set { intFilterFolders = value; }
        }
        public bool FolderFilterIncludeSubfolders
        {
            get { return intFolderFilterIncludeSubfolders; }
            set { intFolderFilterIncludeSubfolders = value; }
        }
        public bool UseSourceKey
        {
            get { return intUseSourceKey; }
            set { intUseSourceKey = value; }
        }
        public bool PublicFolderDestination
        {
            get { return intPublicFolderDestination; }
            set { intPublicFolderDestination = value; }
        }
        /// <summary>
        /// Folder names to include. The cmdlet adds one entry per IncludeFolders value, taken from
        /// that value's ToString().
        /// </summary>
        public List<string> Folders
        {
            get { return intFolders; }
            set { intFolders = value; }
        }
        /// <summary>
        /// Folder names to leave out. Unlike Folders, filling this list does not make the cmdlet
        /// set FilterFolders.
        /// </summary>
        public List<string> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }
        /// <summary>
        /// Defaults to false here. In ExportQueueItem the same setting defaults to true.
        /// </summary>
        public bool ExcludeSubFolders
        {
            get { return intExcludeSubFolders; }
            set { intExcludeSubFolders = value; }
        }
        /// <summary>
        /// The cmdlet sets "1", the same string it uses as this item's dictionary key.
        /// </summary>
        public string QueueNumber
        {
            get { return intQueueNumber; }
            set { intQueueNumber = value; }
        }
        public string PublicFolder
        {
            get { return intPublicFolder; }
            set { intPublicFolder = value; }
        }
        public string PublicFolderName
        {
            get { return intPublicFolderName; }
            set { intPublicFolderName = value; }
        }
        public string OnMicrosoftAddress
        {
            get { return intOnMicrosoftAddress; }
            set { intOnMicrosoftAddress = value; }
        }
        /// <summary>
        /// Free-text state. The cmdlet starts it as "Queued".
        /// </summary>
        public string Status
        {
            get { return intStatus; }
            set { intStatus = value; }
        }
        public int FolderItemCount
        {
            get { return intFolderItemCount; }
            set { intFolderItemCount = value; }
        }

    }

    /// <summary>
    /// Pairs a PST entry id with the item's subject, both as strings.
    /// </summary>
    public class UploadItem
    {
        string intPSTEntryid;
        string intSubject;
        public string PSTEntryid
        {
            get { return intPSTEntryid; }
            set { intPSTEntryid = value; }
        }
        public string Subject
        {
            get { return intSubject; }
            set { intSubject = value; }
        }
    }

    /// <summary>
    /// Pairs a folder id with an upload folder name, both as strings.
    /// </summary>
    public class LargeUpload
    {
        string intFolderId;
        string intExUploadFolder;

        public string FolderId
        {
            get { return intFolderId; }
            set { intFolderId = value; }
        }
        public string ExUploadFolder
        {
            get { return intExUploadFolder; }
            set { intExUploadFolder = value; }
        }
    }

    /// <summary>
    /// Links an address in ex format to an SMTP address, with the date it was received.
    /// </summary>
    public class AddressItem
    {   
        string intexAddress;
        string intSMTPAddress;
        DateTime intRecievedDate;
        public string exAddress
        {
            get { return intexAddress; }
            set { intexAddress = value; }

        }
        public string SMTPAddress
        {
            get { return intSMTPAddress; }
            set { intSMTPAddress = value; }
        }
        public DateTime RecievedDate
        {
            get { return intRecievedDate; }
            set { intRecievedDate = value; }
        }
    }

    /// <summary>
    /// Triple DES with a key and IV that the caller supplies. The string overloads pair UTF-8 with
    /// Base64, so text from Encrypt(string) is exactly what Decrypt(string) accepts. With the
    /// provider's default padding, input grows to the next multiple of 8 bytes: 5 bytes become 8,
    /// and 8 bytes become 16.
    /// </summary>
    public class Encryption
    {
        byte[] keyValue;
        byte[] iVValue;
        /// <summary>
        /// Each call builds a new transform from the current Key and iV fields, so replacing them
        /// after construction changes later results.
        /// </summary>
        public byte[] Key
        {
            get { return keyValue; }
            set { keyValue = value; }
        }
        public byte[] iV
        {
            get { return iVValue; }
            set { iVValue = value; }
        }   

        /// <summary>
        /// Used only to create transforms, and each call passes the stored key and IV, so the
        /// provider's own generated key plays no part. The library expects a 16 or 24 byte key and
        /// an 8 byte IV and throws for other sizes.
        /// </summary>
        TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

        UTF8Encoding utf8 = new UTF8Encoding();

        /// <summary>
        /// Stores the arrays as given, without copying or checking them.
        /// </summary>
        public Encryption(byte[] key, byte[] iV)
        {
            keyValue = key;
            iVValue = iV;
        }

        public byte[] Decrypt(byte[] bytes)
        {
            return Transform(bytes, des.CreateDecryptor(keyValue, iVValue));
        }

        public byte[] Encrypt(byte[] bytes)
        {
            return Transform(bytes, des.CreateEncryptor(keyValue, iVValue));
        }

        /// <summary>
        /// The text must be valid Base64, or Convert throws FormatException. A wrong key or IV
        /// usually shows up as a CryptographicException during padding removal.
        /// </summary>
        public string Decrypt(string text)
        {
            byte[] input = Convert.FromBase64String(text);
            byte[] output = Transform(input, des.CreateDecryptor(keyValue, iVValue));

            return utf8.GetString(output);
        }

        /// <summary>
        /// For example, "hello" becomes 5 UTF-8 bytes, then 8 cipher bytes, then 12 Base64
        /// characters.
        /// </summary>
        public string Encrypt(string text)
        {
            byte[] input = utf8.GetBytes(text);
            return Convert.ToBase64String(Transform(input, des.CreateEncryptor(keyValue, iVValue)));
        }

        /// <summary>
        /// Writes all of the input through a CryptoStream into memory and returns the whole
        /// transformed buffer. It serves both directions, depending on which transform is passed
        /// in.
        /// </summary>
        private byte[] Transform(byte[] input, ICryptoTransform cryptoTransform)
        {
            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(memStream, cryptoTransform, CryptoStreamMode.Write);
            cryptStream.Write(input, 0, input.Length);
            // Emits the last block, with padding on encrypt or padding removed on decrypt. Without
            // this step the result would be missing its final block.
            cryptStream.FlushFinalBlock();
            // Writing left the position at the end. It must be rewound before Read can copy the
            // bytes out.
            memStream.Position = 0;
            byte[] result = new byte[memStream.Length];
            memStream.Read(result, 0, result.Length);

            memStream.Close();
            cryptStream.Close();

            return result;
        }
    }

    /// <summary>
    /// One export job: the source mailbox, the target directory, the mailbox and archive switches,
    /// folder filters, and an optional query or eDiscovery search.
    /// </summary>
    public class ExportQueueItem
    {
        string intExportMailbox;
        string intDestinationDirectory;
        string intQueueNumber;
        bool intExportDumpster;
        long intMailboxSize;
        long intArchiveSize;
        bool intExpMailbox;
        bool intExpArchive;
        bool intFilterFolders = false;
        string intStatus;
        string intQueryString;
        bool intFolderFilterIncludeSubfolders;
        bool intIseDiscovery;
        List<string> intFolders = new List<string>();
        List<string> intExcludeFolders = new List<string>();
            /// <summary>
            /// Defaults to true, unlike ImportQueueItem, so subfolders of excluded folders are
            /// covered unless a caller turns this off.
            /// </summary>
            bool intExcludeSubFolders = true;
        NetworkCredential intCredentials;

        public string ExportMailbox
        {
            get { return intExportMailbox; }
            set { intExportMailbox = value; }
        }
        public string DestinationDirectory
        {
            get { return intDestinationDirectory; }
            set { intDestinationDirectory = value; }
        }
        public bool ExportDumpster
        {
            get { return intExportDumpster; }
            set { intExportDumpster = value; }
        }
        public string QueueNumber
        {
            get { return intQueueNumber; }
            set { intQueueNumber = value; }
        }
        public bool ExpMailbox
        {
            get { return intExpMailbox; }
            set { intExpMailbox = value; }
        }
        public bool ExpArchive
        {
            get { return intExpArchive; }
            set { intExpArchive = value; }
        }
        public bool FilterFolders
        {
            get { return intFilterFolders; }
            set { intFilterFolders = value; }
        }
        public bool FolderFilterIncludeSubfolders
        {
            get { return intFolderFilterIncludeSubfolders; }
            set { intFolderFilterIncludeSubfolders = value; }
        }
        public List<string> Folders
        {
            get { return intFolders; }
            set { intFolders = value; }
        }
        public List<string> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }
        public bool ExcludeSubFolders
        {
            get { return intExcludeSubFolders; }
            set { intExcludeSubFolders = value; }
        }
        public long MailboxSize
        {
            get { return intMailboxSize; }
            set { intMailboxSize = value; }
        }
        public long ArchiveSize
        {
             get { return intArchiveSize; }
            set { intArchiveSize = value; }
        }
        public string Status
        {
            get { return intStatus; }
            set { intStatus = value; }
        }
        public string QueryString
        {
             get { return intQueryString; }
            set { intQueryString = value; }
        }
        public NetworkCredential Credentials
        {
             get { return intCredentials; }
            set { intCredentials = value; }
        }
        /// <summary>
        /// An auto-property with no backing field here, kept beside IseDiscovery for the search
        /// text.
        /// </summary>
        public string eDiscoveryQuery { get; set; }
        public bool IseDiscovery
        {
             get { return intIseDiscovery; }
            set { intIseDiscovery = value; }
        }

    }

    /// <summary>
    /// Bundles what one upload worker needs: credentials, an error-tracking flag, a GUID string,
    /// the queue item and a batch size.
    /// </summary>
    public class UploadItemThread
    {
        System.Net.NetworkCredential intncCredentials;
        bool intTrackError;
        string intGuid;
        ImportQueueItem intQueuetItem;
        int intBatchSize;
        public System.Net.NetworkCredential Credentials 
        {
            get { return intncCredentials; }
            set { intncCredentials = value; }
        }        
        public bool TrackError
        {
            get { return intTrackError; }
            set { intTrackError = value; }
        }
        public string Guid
        {
            get { return intGuid; }
            set { intGuid = value; }
        }
        public ImportQueueItem QueuetItem
        {
            get { return intQueuetItem; }
            set { intQueuetItem = value; }
        }
        public int BatchSize
        {
            get { return intBatchSize; }
            set { intBatchSize = value; }
        }
    }


    /// <summary>
    /// The outcome of an import. The worker sends each one as Base64 DataContract XML on a single
    /// pipe line, and the import cmdlet writes it to the pipeline.
    /// </summary>
    public class ImportResults
    {
        string intResult;
        string intLog;
        int intTotalItemsProcessed;
        int intTotalMinutes;
        int intOverSizeCount;
        int intErrorCount;

        public string Result
        {
            get { return intResult; }
            set { intResult = value; }
        }
        public string Log
        {
            get { return intLog; }
            set { intLog = value; }
        }
        public int TotalItemsProcessed
        {
            get { return intTotalItemsProcessed; }
            set { intTotalItemsProcessed = value; }
        }
        public int TotalMinutes
        {
            get { return intTotalMinutes; }
            set { intTotalMinutes = value; }
        }
        public int OverSizeCount
        {
            get { return intOverSizeCount; }
            set { intOverSizeCount = value; }
        }
        public int ErrorCount
        {
            get { return intErrorCount; }
            set { intErrorCount = value; }
        }

    }

    /// <summary>
    /// The outcome of an export, including the name of the file written.
    /// </summary>
    public class ExportResults
    {
        string intResult;
        string intLog;
        string intFileName;
        int intTotalItemsProcessed;
        int intTotalMinutes;
        int intErrorCount;

        public string Result
        {
            get { return intResult; }
            set { intResult = value; }
        }
        public string Log
        {
            get { return intLog; }
            set { intLog = value; }
        }
        public string FileName
        {
            get { return intFileName; }
            set { intFileName = value; }
        }
        public int TotalItemsProcessed
        {
            get { return intTotalItemsProcessed; }
            set { intTotalItemsProcessed = value; }
        }
        public int TotalMinutes
        {
            get { return intTotalMinutes; }
            set { intTotalMinutes = value; }
        }
        public int ErrorCount
        {
            get { return intErrorCount; }
            set { intErrorCount = value; }
        }
    }

    /// <summary>
    /// Launch settings for the worker process. The import cmdlet serializes them to Base64 and
    /// passes them as a command-line argument.
    /// </summary>
    public class cmdletOptions
    {
        bool intMAPIUpload;
        /// <summary>
        /// The client-end handle of an anonymous pipe, as the string from GetClientHandleAsString.
        /// The worker's results come back through this pipe.
        /// </summary>
        string intPipeHandle;
        /// <summary>
        /// Starts as an empty string rather than null. The import cmdlet also sets it to ""
        /// explicitly.
        /// </summary>
        string intFilterString = "";
        bool intDirectDiscover;
        bool intUseExistingPST;
        public bool MAPIUpload
        {
            get { return intMAPIUpload; }
            set { intMAPIUpload = value; }
        }
        public string PipeHandle
        {
            get { return intPipeHandle; }
            set { intPipeHandle = value; }
        }
        public string FilterString
        {
            get { return intFilterString; }
            set { intFilterString = value; }
        }
        public bool DirectDiscover
        {
            get { return intDirectDiscover; }
            set { intDirectDiscover = value; }
        }
        public bool UseExistingPST
        {
            get { return intUseExistingPST; }
            set { intUseExistingPST = value; }
        }
    }


    

}
