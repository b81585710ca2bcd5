/*
 * Carries the settings and progress of one mailbox export as plain get/set properties. These cover
 * which mailbox and parts to export (mailbox, archive, dumpster), where to write them, folder
 * include and exclude filters, an optional query or eDiscovery query, the credentials to use, and
 * the sizes and status recorded for the job. No property validates or derives anything; each
 * returns exactly what a caller last assigned.
 */
using System.Collections.Generic;

namespace NorraDor.Custom_Objects
{
    public class ExportQueueItem
    {
        private string intExportMailbox;
        public string ExportMailbox
        {
            get { return intExportMailbox; }
            set { intExportMailbox = value; }
        }
        private string intDestinationDirectory;
        public string DestinationDirectory
        {
            get { return intDestinationDirectory; }
            set { intDestinationDirectory = value; }
        }
        /// <summary>
        /// QueueNumber is held as a string, not a number, so if queue numbers are sorted as text,
        /// "10" comes before "9".
        /// </summary>
        private string intQueueNumber;
        private bool intExportDumpster;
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
        private bool intExpMailbox;
        public bool ExpMailbox
        {
            get { return intExpMailbox; }
            set { intExpMailbox = value; }
        }
        private bool intExpArchive;
        public bool ExpArchive
        {
            get { return intExpArchive; }
            set { intExpArchive = value; }
        }
        private bool intFilterFolders;
        public bool FilterFolders
        {
            get { return intFilterFolders; }
            set { intFilterFolders = value; }
        }
        private bool intFolderFilterIncludeSubfolders;
        public bool FolderFilterIncludeSubfolders
        {
            get { return intFolderFilterIncludeSubfolders; }
            set { intFolderFilterIncludeSubfolders = value; }
        }
        /// <summary>
        /// Both folder lists start empty rather than null so callers can Add at once, but the
        /// setters accept null.
        /// </summary>
        private List<string> intFolders = new List<string>();
        public List<string> Folders
        {
            get { return intFolders; }
            set { intFolders = value; }
        }
        private List<string> intExcludeFolders = new List<string>();
        public List<string> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }
        
        /// <summary>
        /// ExcludeSubFolders starts true, unlike the other flags, which start false.
        /// </summary>
        private bool intExcludeSubFolders = true;
        public bool ExcludeSubFolders
        {
            get { return intExcludeSubFolders; }
            set { intExcludeSubFolders = value; }
        }
        private long intMailboxSize;
        public long MailboxSize
        {
            get { return intMailboxSize; }
            set { intMailboxSize = value; }
        }
        private long intArchiveSize;
        public long ArchiveSize
        {
            get { return intArchiveSize; }
            set { intArchiveSize = value; }
        }
        private string intStatus;
        public string Status
        {
            get { return intStatus; }
            set { intStatus = value; }
        }
        private string intQueryString;
        public string QueryString
        {
            get { return intQueryString; }
            set { intQueryString = value; }
        }
        /// <summary>
        /// NetworkCredential is a class, so this stores a reference, and later changes the caller
        /// makes to that object are seen here too.
        /// </summary>
        private System.Net.NetworkCredential intCredentials;
        public System.Net.NetworkCredential Credentials
        {
            get { return intCredentials; }
            set { intCredentials = value; }
        }
        /// <summary>
        /// This eDiscoveryQuery is a string property, separate from the eDiscoveryQuery class in
        /// this namespace.
        /// </summary>
        public string eDiscoveryQuery { get; set; }
        private bool intIseDiscovery;
        public bool IseDiscovery
        {
            get { return intIseDiscovery; }
            set { intIseDiscovery = value; }
        }
        public long msExchVersion { get; set; }
    }
}
