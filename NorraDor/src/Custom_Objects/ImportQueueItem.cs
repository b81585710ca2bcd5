namespace NorraDor.Custom_Objects
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Settings for one import job. Every flag defaults to false, the folder lists and the
    /// PublicFolders dictionary start empty rather than null, and the strings start as null.
    /// </summary>
    public class ImportQueueItem
    {
        private bool intUseArchive = false;
        private bool intusePSTRootName = false;
        private bool intuseEWSImpersonation = false;
        private bool intuseAddressReWrite = false;
        private bool intSMTPRes = false;
        private bool intExportDumpster = false;
        private bool intDontImportDeletedItems = false;
        private bool intUseSourceKey = false;



        private string intPSTFileName = null;
        private string intImportType = null;
        private string intPrimarySMTPAddress = null;

        /// <summary>
        /// The setter below can replace this dictionary with null, so readers cannot count on it
        /// being present.
        /// </summary>
        private Dictionary<string, string> intPublicFolders = new Dictionary<string, string>();

        private string intQueueNumber = null;
        private NetworkCredential intCredentials;

        private bool intFolderFilterIncludeSubfolders;

        private bool intPublicFolderDestination = false;

        private string intPublicFolder = null;

        public string PSTFileName
        {
            get
            {
                return this.intPSTFileName;
            }

            set
            {
                this.intPSTFileName = value;
            }
        }

        public string ImportType
        {
            get
            {
                return this.intImportType;
            }

            set
            {
                this.intImportType = value;
            }
        }

        public string PrimarySMTPAddress
        {
            get
            {
                return this.intPrimarySMTPAddress;
            }

            set
            {
                this.intPrimarySMTPAddress = value;
            }
        }

        public NetworkCredential Credentials
        {
            get
            {
                return this.intCredentials;
            }

            set
            {
                this.intCredentials = value;
            }
        }
        /// <summary>
        /// Used to add the node folder path to use
        /// </summary>
        public Dictionary<string, string> PublicFolders
        {
            get
            {
                return this.intPublicFolders;
            }

            set
            {
                this.intPublicFolders = value;
            }
        }

        /// <summary>
        /// Used to determine if we need to code for access to online archive if it exists
        /// </summary>
        public Boolean useArchive
        {
            get
            {
                return this.intUseArchive;
            }

            set
            {
                this.intUseArchive = value;
            }
        }
        /// <summary>
        /// Used to add the PST file Name and path as root folder in destination mailbox
        /// </summary>
        public Boolean usePSTRootName
        {
            get
            {
                return this.intusePSTRootName;
            }

            set
            {
                this.intusePSTRootName = value;
            }
        }
        /// <summary>
        /// Used to determine if we need to create impersonation rights for destination account
        /// </summary>
        public Boolean useEWSImpersonation
        {
            get
            {
                return this.intuseEWSImpersonation;
            }

            set
            {
                this.intuseEWSImpersonation = value;
            }
        }
        /// <summary>
        /// Off by default, like the other switches.
        /// </summary>
        public Boolean useAddressReWrite
        {
            get
            {
                return this.intuseAddressReWrite;
            }

            set
            {
                this.intuseAddressReWrite = value;
            }
        }
        /// <summary>
        /// Used to Migrate permissions on the destination folder
        /// </summary>
        public Boolean MigratePerms
        {
            get
            {
                return this.intMigratePerms;
            }

            set
            {
                this.intMigratePerms = value;
            }
        }

        /// <summary>
        /// Used to force a full resolution of recipients
        /// </summary>
        public Boolean SMTPRes
        {
            get
            {
                return this.intSMTPRes;
            }

            set
            {
                this.intSMTPRes = value;
            }
        }

        public Boolean DontImportDeletedItems
        {
            get
            {
                return this.intDontImportDeletedItems;
            }

            set
            {
                this.intDontImportDeletedItems = value;
            }
        }

        /// <summary>
        /// When false, the Folders and ExcludeFolders lists hold entries but do not limit the
        /// import.
        /// </summary>
        public Boolean FilterFolders
        {
            get
            {
                return this.intFilterFolders;
            }

            set
            {
                this.intFilterFolders = value;
            }
        }

        /// <summary>
        /// Used to set the include subfolders parameter in search for import folders
        /// </summary>
        public Boolean FolderFilterIncludeSubfolders
        {
            get
            {
                return this.intFolderFilterIncludeSubfolders;
            }

            set
            {
                this.intFolderFilterIncludeSubfolders = value;
            }
        }

        public Boolean UseSourceKey
        {
            get
            {
                return this.intUseSourceKey;
            }

            set
            {
                this.intUseSourceKey = value;
            }
        }

        public bool PublicFolderDestination
        {
            get
            {
                return this.intPublicFolderDestination;
            }

            set
            {
                this.intPublicFolderDestination = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list by reference, so later changes to that list show
        /// through here. The same holds for ExcludeFolders.
        /// </summary>
        public List<string> Folders
        {
            get
            {
                return this.intFolders;
            }

            set
            {
                this.intFolders = value;
            }
        }

        public List<string> ExcludeFolders
        {
            get
            {
                return this.intExcludeFolders;
            }

            set
            {
                this.intExcludeFolders = value;
            }
        }

        public Boolean ExcludeSubFolders
        {
            get
            {
                return this.intExcludeSubFolders;
            }

            set
            {
                this.intExcludeSubFolders = value;
            }
        }

        public string QueueNumber
        {
            get
            {
                return this.intQueueNumber;
            }

            set
            {
                this.intQueueNumber = value;
            }
        }

        public string PublicFolder
        {
            get
            {
                return this.intPublicFolder;
            }

            set
            {
                this.intPublicFolder = value;
            }
        }

        private string intPublicFolderName = null;

        public string PublicFolderName
        {
            get
            {
                return this.intPublicFolderName;
            }

            set
            {
                this.intPublicFolderName = value;
            }
        }
        /// <summary>
        /// This field backs MigratePerms, which is declared further up, and defaults to false.
        /// </summary>
        private bool intMigratePerms = false;
        private string intOnMicrosoftAddress = null;

        public string OnMicrosoftAddress
        {
            get
            {
                return this.intOnMicrosoftAddress;
            }

            set
            {
                this.intOnMicrosoftAddress = value;
            }
        }

        /// <summary>
        /// Starts empty rather than null so the list can be added to without a null check.
        /// </summary>
        private List<string> intFolders = new List<string>();
        private string intStatus = null;
        private bool intFilterFolders = false;
        private int intFolderItemCount = 0;
        private List<string> intExcludeFolders = new List<string>();
        private bool intExcludeSubFolders;

        public string Status
        {
            get
            {
                return intStatus;
            }

            set
            {
                intStatus = value;
            }
        }

        /// <summary>
        /// Used to give an idea of time it will take to import this
        /// </summary>
        public int FolderItemCount
        {
            get
            {
                return intFolderItemCount;
            }

            set
            {
                intFolderItemCount = value;
            }
        }

        public long msExchVersion { get; set; }
    }
}
