/*
 * Creates one public folder, copied from the selected source folder, under the chosen destination
 * folder over EWS, and can also carry over its permissions and mail-enabled settings. The run
 * prepares the log and working directories, opens a log writer, picks an anchor mailbox and binds
 * the destination parent with the managed EWS API. It then builds the new folder as a raw EWS
 * proxy request. If a child with the same display name already exists, nothing is created. Shared
 * MainForm fields (errorCount, Logwriter, pfHFSyncLog, the selection fields) carry state, and the
 * finally block resets the UI, closes the log and releases the Redemption session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.EWSProxy;
using NorraDor.RemotePowerShell;
using NorraDor.Utilities;
using Redemption;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private void PfSyncHeirSyncThreadSingle()
        {
            // errorCount is zeroed here and again in finally, so the check near the end of the run
            // only sees errors counted during this run.
            errorCount = 0;

            startImportTime = DateTime.Now;

            // The address cache starts empty on every run, so resolved names are never reused
            // across runs.
            exAddressList = new Dictionary<string, string>();

            skSkipResolutionList = new Dictionary<string, string>();

            exRDOAddressLIst = new Dictionary<string, RDOAddressEntry>();

            // Both Redemption DLL paths come from the running executable's path by swapping its
            // file name, so the DLLs are expected in the same directory as the executable.
            var redLoc = Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe", "ExRedemption.dll");
            var redLoc64 = Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe", "ExRedemption64.dll");
            RedemptionLoader.DllLocation32Bit = redLoc;
            RedemptionLoader.DllLocation64Bit = redLoc64;
            // The session is created before the try block, so the finally block can always log it
            // off and release it without a null check.
            RDOSession rdoSession = RedemptionLoader.new_RDOSession();

            // This flag stays set for the whole run and is cleared in finally.
            pfHFSyncLog = true;

            try
            {
                // ImportErrorsRoot and ImportErrors get the same timestamped path. Only its parent
                // directory is created below; the timestamped folder itself is not created here.
                ImportErrorsRoot = Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\ImportErrors\" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");
                ImportErrors = ImportErrorsRoot;
                WorkingDirectory = Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Working\" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");
                LogPath = Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Logs\PublicFolder-Hierarchy-" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") + ".log";

                // Directory.CreateDirectory also creates missing parents and does nothing when the
                // directory exists, so each check only skips a call. The Logs directory must exist
                // before File.AppendText opens LogPath a few lines down.
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\ImportErrors"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\ImportErrors");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\OverSize"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\OverSize");
                }
                // Windows paths are not case-sensitive, so this lower-case "working" is the same
                // directory that WorkingDirectory points into.
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\working"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\working");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Reports"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Reports");
                }
                if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Logs"))
                {
                    Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Logs");
                }

                SharedCookies = new CookieContainer();
                // AppendText creates the log file if it is missing and appends to it otherwise.
                // The writer stays open for the whole run and is closed in finally.
                Logwriter = File.AppendText(LogPath);
                HierSyncLog = LogPath;
                disableStopButton(true, OpenLogSH);
                Utils.DebugLog("Start Public Folder Hierarchy Sync", true);
                Stopwatch PublicFolderCreateWatch = new Stopwatch();
                PublicFolderCreateWatch.Start();

                // The caller's primary SMTP address is kept as the fallback anchor mailbox when no
                // public folder root address can be found.
                string pfUserSMTPAddress = EWSUtils.GetUsersPrimarySTMPAddress(new NetworkCredential(unUserName.Text, pnPassword.Text), unUserName.Text);

                Utils.DebugLog("Primary SMTPAddress : " + pfUserSMTPAddress, false);

                PublicFolderRootAddress = "";
                // An empty result means no root address was found, and the check below then falls
                // back to the caller's own address.
                PublicFolderRootAddress = RemotePSUtils.GetRootPublicFolderAddress(unUserName.Text, pnPassword.Text);
                if (PublicFolderRootAddress == "")
                {
                    PublicFolderRootAddress = pfUserSMTPAddress;
                }

                //// Add rights to folder 
                Utils.DebugLog("Add Folder Permissions", false);
                // This runs before any EWS bind or create against the destination folder, so
                // whatever it grants is already in place when those calls are made.
                RemotePSUtils.AddPublicFolderPermissions(unUserName.Text, pnPassword.Text, "", SelectedPublicFolderDestination[1], pfUseImpersonation.Checked);

                Folder pfCreateRootFolder = null;

                Utils.DebugLog("Connect EWS to Office365", false);
                // The managed ExchangeService handles Bind, FindFolders and name resolution. The
                // proxy binding built next reuses its discovered URL, the same credentials and the
                // shared cookie container, and sends the anchor mailbox header. Its 900000 ms
                // timeout is 15 minutes.
                ExchangeService rootpfexService = EWSUtils.GetExchangeService(unUserName.Text, pnPassword.Text, unUserName.Text, true, false);

                //// create the binding
                var rootpfExchangeService = new ExchangeServiceBinding
                {
                    Url = rootpfexService.Url.ToString(),
                    PreAuthenticate = true,
                    RequestServerVersionValue = new RequestServerVersion
                    {
                        Version = ExchangeVersionType.Exchange2010_SP1
                    },
                    Credentials = new NetworkCredential(unUserName.Text, pnPassword.Text),
                    CookieContainer = SharedCookies,
                    Timeout = 900000,
                    XAnchorMailbox = PublicFolderRootAddress
                };

                Utils.DebugLog("CAS Server " + rootpfexService.Url.ToString(), false);

                // The destination's stored id is converted into a public folder id, which the bind
                // below uses.
                AlternatePublicFolderId eid2 = EWSUtils.ConvertIdPF(rootpfexService, SelectedPublicFolderDestination[1]);
                // The property set asks for first-class properties plus the two binary extended
                // properties named here. It is used again to load EntryIDPID on the newly created
                // folder when mail-enabling it.
                PropertySet spPublicFolder = new PropertySet(BasePropertySet.FirstClassProperties);
                ExtendedPropertyDefinition EntryIDPID = new ExtendedPropertyDefinition(0xFFF, MapiPropertyType.Binary);
                ExtendedPropertyDefinition SourceKeyPID = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
                spPublicFolder.Add(EntryIDPID);
                spPublicFolder.Add(SourceKeyPID);

                // This bound folder is the parent of the new folder. Its Id and ChangeKey become
                // the ParentFolderId in the create request.
                pfCreateRootFolder = Folder.Bind(rootpfexService, new FolderId(eid2.FolderId), spPublicFolder);

                // FindFolders searches only the direct children of the destination. FolderView(1)
                // returns at most one match, so a count of 1 means a folder with the same name
                // already exists, and then permissions and mail settings are left untouched too.
                SearchFilter sf = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, SelectedPublicFolderSource.FolderName);
                FolderView fv = new FolderView(1);

                if (pfCreateRootFolder.FindFolders(sf, fv).Folders.Count == 1)
                {
                    Utils.DebugLog("Folder Exists", false);
                }
                else
                {
                    //// EWS Folder Type
                    BaseFolderType baseFolderType = null;

                    //// Depending on the folder class the recreatePublicFolders need to instantiate a different object
                    switch (SelectedPublicFolderSource.FolderClass)
                    {
                        // Calendar, task and contact folders use their typed EWS classes. Every
                        // other class, including StickyNote and Journal, becomes a generic
                        // FolderType with FolderClass copied from the source.
                        case "IPF.Appointment":
                            baseFolderType = new CalendarFolderType();

                            // PermissionSet is created only when permission migration is on. The
                            // later code that fills it runs under the same checkbox test, so it
                            // never finds the set null.
                            if (pfMigratePermissions.Checked)
                            {
                                ((CalendarFolderType)baseFolderType).PermissionSet = new CalendarPermissionSetType();
                            }

                            break;

                        case "IPF.Task":
                            baseFolderType = new TasksFolderType();
                            if (pfMigratePermissions.Checked)
                            {
                                ((TasksFolderType)baseFolderType).PermissionSet = new PermissionSetType();
                            }
                            break;

                        case "IPF.Contact":
                            baseFolderType = new ContactsFolderType();

                            if (pfMigratePermissions.Checked)
                            {
                                ((ContactsFolderType)baseFolderType).PermissionSet = new PermissionSetType();
                            }

                            break;

                        case "IPF.StickyNote":
                            baseFolderType = new FolderType();
                            baseFolderType.FolderClass = SelectedPublicFolderSource.FolderClass;

                            if (pfMigratePermissions.Checked)
                            {
                                ((FolderType)baseFolderType).PermissionSet = new PermissionSetType();
                            }

                            break;

                        case "IPF.Journal":
                            baseFolderType = new FolderType();
                            baseFolderType.FolderClass = SelectedPublicFolderSource.FolderClass;

                            if (pfMigratePermissions.Checked)
                            {
                                ((FolderType)baseFolderType).PermissionSet = new PermissionSetType();
                            }
                            break;

                        default:
                            baseFolderType = new FolderType();

                            baseFolderType.FolderClass = SelectedPublicFolderSource.FolderClass;

                            if (pfMigratePermissions.Checked)
                            {
                                ((FolderType)baseFolderType).PermissionSet = new PermissionSetType();
                            }
                            break;
                    }

                    // Assign some common properties shared by all folder types
                    baseFolderType.DisplayName = SelectedPublicFolderSource.FolderName.Replace(@"\", "-");

                    // This records the source folder's EntryId on the created folder as a string
                    // named property "pstEntryID" in the PublicStrings property set.
                    var pathToExtendedField = new PathToExtendedFieldType();
                    pathToExtendedField.DistinguishedPropertySetId = DistinguishedPropertySetType.PublicStrings;
                    pathToExtendedField.DistinguishedPropertySetIdSpecified = true;
                    pathToExtendedField.PropertyName = "pstEntryID";
                    pathToExtendedField.PropertyType = MapiPropertyTypeType.String;

                    var extendedProperty = new ExtendedPropertyType();
                    extendedProperty.ExtendedFieldURI = pathToExtendedField;
                    extendedProperty.Item = SelectedPublicFolderSource.EntryId;

                    baseFolderType.ExtendedProperty = new ExtendedPropertyType[1];
                    baseFolderType.ExtendedProperty[0] = extendedProperty;

                    if (pfMigratePermissions.Checked)
                    {
                        // The list holds object because each entry is either a
                        // CalendarPermissionType or a PermissionType, depending on the folder
                        // class.
                        List<object> vPermisions = new List<object>();
                        int perms = 0;

                        foreach (string pfUserAccessKey in SelectedPublicFolderSource.Permissions.Keys)
                        {
                            object objectPermissions;

                            if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                            {
                                // Calendar folders need CalendarPermissionType. Every other class
                                // uses PermissionType, and the same FolderClass test picks the
                                // matching cast everywhere below.
                                objectPermissions = new CalendarPermissionType();
                            }
                            else
                            {
                                objectPermissions = new PermissionType();
                            }

                            string sPFUser = "";

                            sPFUser = pfUserAccessKey;

                            //// New User id type needed for the permission object
                            UserIdType pfNewUserType = new UserIdType();

                            if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                            {
                                ((CalendarPermissionType)objectPermissions).UserId = pfNewUserType;
                            }
                            else
                            {
                                ((PermissionType)objectPermissions).UserId = pfNewUserType;
                            }

                            FLDACE pfFolderACE = SelectedPublicFolderSource.Permissions[pfUserAccessKey];

                            // Default and Anonymous entries map to EWS distinguished users instead
                            // of addresses. If both flags are set, Anonymous wins because it is
                            // applied second. Both paths leave sPFUser non-null, so these entries
                            // are always kept.
                            if (pfFolderACE.IsDefault || pfFolderACE.IsAnonymous)
                            {
                                if (pfFolderACE.IsDefault)
                                {
                                    sPFUser = "default";
                                    pfNewUserType.DistinguishedUserSpecified = true;
                                    pfNewUserType.DistinguishedUser = DistinguishedUserType.Default;
                                }

                                if (pfFolderACE.IsAnonymous)
                                {
                                    sPFUser = "Anonymous";
                                    pfNewUserType.DistinguishedUserSpecified = true;
                                    pfNewUserType.DistinguishedUser = DistinguishedUserType.Anonymous;
                                }
                            }
                            else
                            {
                                // The original source key is kept in sPFAddress because sPFUser is
                                // overwritten by the resolved value.
                                var sPFAddress = sPFUser;
                                if (exAddressList.ContainsKey(sPFAddress))
                                {
                                    sPFUser = exAddressList[sPFAddress];
                                }
                                else
                                {
                                    // The checkbox chooses between SMTP-based resolution and plain
                                    // name resolution against the target server.
                                    if (pfMigratePermissionsSMTPAddress.Checked)
                                    {
                                        sPFUser = EWSUtils.resolveNameSMTP(rootpfexService, sPFUser);
                                    }
                                    else
                                    {
                                        sPFUser = EWSUtils.resolveName(rootpfexService, sPFUser);
                                    }
                                }

                                // A null resolution leaves sPFUser null, and the null check below
                                // then leaves this entry out of the permission set.
                                if (sPFUser != null)
                                {
                                    if (!exAddressList.ContainsKey(sPFUser))
                                    {
                                        // A successful resolution is cached under the original
                                        // source key, so the lookup above can answer the same key
                                        // without another EWS call.
                                        exAddressList.Add(sPFAddress, sPFUser);
                                    }

                                    pfNewUserType.PrimarySmtpAddress = sPFUser;
                                    if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                    {
                                        ((CalendarPermissionType)objectPermissions).UserId = pfNewUserType;
                                    }
                                    else
                                    {
                                        ((PermissionType)objectPermissions).UserId = pfNewUserType;
                                    }
                                }
                            }

                            //// The right enum from for redemption to ews is different we need to make the right choice
                            if (sPFUser != null)
                            {
                                // The eight named Redemption roles map one-to-one onto EWS
                                // permission levels. Any other rights value falls through to
                                // default, which rebuilds the entry from its individual flags.
                                switch (pfFolderACE.Rights)
                                {
                                    case rdoAccessRights.ROLE_REVIEWER: //1025
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.Reviewer;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.Reviewer;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_PUBLISH_EDITOR: //1275
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingEditor;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.PublishingEditor;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_PUBLISH_AUTHOR: //1179
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingAuthor;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.PublishingAuthor;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_OWNER: //2043
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.Owner;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.Owner;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_NONEDITING_AUTHOR: //1043
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.NoneditingAuthor;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.NoneditingAuthor;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_EDITOR: //1147
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.Editor;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.Editor;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_CONTRIBUTOR: //1026
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.Contributor;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.Contributor;
                                        }
                                        break;

                                    case rdoAccessRights.ROLE_AUTHOR:  //1051
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CalendarPermissionLevel = CalendarPermissionLevelType.Author;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).PermissionLevel = PermissionLevelType.Author;
                                        }
                                        break;

                                    // For a custom rights value, every field is written with its
                                    // Specified flag set to true. The XML serializer leaves out
                                    // value-type fields whose Specified flag is false, so without
                                    // these the server would never receive the values.
                                    default:
                                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                                        {
                                            ((CalendarPermissionType)objectPermissions).CanCreateItems = pfFolderACE.CanCreateItems;
                                            ((CalendarPermissionType)objectPermissions).CanCreateItemsSpecified = true;
                                            ((CalendarPermissionType)objectPermissions).CanCreateSubFolders = pfFolderACE.CanCreateSubFolders;
                                            ((CalendarPermissionType)objectPermissions).CanCreateSubFoldersSpecified = true;

                                            ((CalendarPermissionType)objectPermissions).DeleteItems = PermissionActionType.None;
                                            ((CalendarPermissionType)objectPermissions).DeleteItemsSpecified = true;
                                            // CanDeleteOwn applies only when CanDeleteAll is not set,
                                            // so All wins when both flags are set. The result is
                                            // None only when neither flag is set.
                                            if (pfFolderACE.CanDeleteAll)
                                            {
                                                ((CalendarPermissionType)objectPermissions).DeleteItems = PermissionActionType.All;
                                            }

                                            if (pfFolderACE.CanDeleteOwn && !pfFolderACE.CanDeleteAll)
                                            {
                                                ((CalendarPermissionType)objectPermissions).DeleteItems = PermissionActionType.Owned;
                                            }

                                            ((CalendarPermissionType)objectPermissions).EditItems = PermissionActionType.None;
                                            ((CalendarPermissionType)objectPermissions).EditItemsSpecified = true;
                                            // CanEditOwn applies only when CanEditAll is not set,
                                            // so All wins when both flags are set.
                                            if (pfFolderACE.CanEditAll)
                                            {
                                                ((CalendarPermissionType)objectPermissions).EditItems = PermissionActionType.All;
                                            }

                                            if (pfFolderACE.CanEditOwn && !pfFolderACE.CanEditAll)
                                            {
                                                ((CalendarPermissionType)objectPermissions).EditItems = PermissionActionType.Owned;
                                            }

                                            ((CalendarPermissionType)objectPermissions).ReadItems = CalendarPermissionReadAccessType.None;
                                            ((CalendarPermissionType)objectPermissions).ReadItemsSpecified = true;
                                            // Only two read levels are produced here: FullDetails
                                            // when CanReadItems is set, otherwise None.
                                            if (pfFolderACE.CanReadItems)
                                            {
                                                ((CalendarPermissionType)objectPermissions).ReadItems = CalendarPermissionReadAccessType.FullDetails;
                                            }

                                            ((CalendarPermissionType)objectPermissions).IsFolderContact = pfFolderACE.IsFolderContact;
                                            ((CalendarPermissionType)objectPermissions).IsFolderContactSpecified = true;
                                            ((CalendarPermissionType)objectPermissions).IsFolderOwner = pfFolderACE.IsFolderOwner;
                                            ((CalendarPermissionType)objectPermissions).IsFolderOwnerSpecified = true;
                                            ((CalendarPermissionType)objectPermissions).IsFolderVisible = pfFolderACE.IsFolderVisible;
                                            ((CalendarPermissionType)objectPermissions).IsFolderVisibleSpecified = true;
                                        }
                                        else
                                        {
                                            ((PermissionType)objectPermissions).CanCreateItems = pfFolderACE.CanCreateItems;
                                            ((PermissionType)objectPermissions).CanCreateItemsSpecified = true;
                                            ((PermissionType)objectPermissions).CanCreateSubFolders = pfFolderACE.CanCreateSubFolders;
                                            ((PermissionType)objectPermissions).CanCreateSubFoldersSpecified = true;

                                            ((PermissionType)objectPermissions).DeleteItems = PermissionActionType.None;
                                            ((PermissionType)objectPermissions).DeleteItemsSpecified = true;
                                            // CanDeleteOwn applies only when CanDeleteAll is not set,
                                            // so All wins when both are set.
                                            if (pfFolderACE.CanDeleteAll)
                                            {
                                                ((PermissionType)objectPermissions).DeleteItems = PermissionActionType.All;
                                            }

                                            if (pfFolderACE.CanDeleteOwn && !pfFolderACE.CanDeleteAll)
                                            {
                                                ((PermissionType)objectPermissions).DeleteItems = PermissionActionType.Owned;
                                            }

                                            ((PermissionType)objectPermissions).EditItems = PermissionActionType.None;
                                            ((PermissionType)objectPermissions).EditItemsSpecified = true;
                                            // CanEditOwn applies only when CanEditAll is not set,
                                            // so All wins when both are set.
                                            if (pfFolderACE.CanEditAll)
                                            {
                                                ((PermissionType)objectPermissions).EditItems = PermissionActionType.All;
                                            }

                                            if (pfFolderACE.CanEditOwn && !pfFolderACE.CanEditAll)
                                            {
                                                ((PermissionType)objectPermissions).EditItems = PermissionActionType.Owned;
                                            }

                                            ((PermissionType)objectPermissions).ReadItems = PermissionReadAccessType.None;
                                            ((PermissionType)objectPermissions).ReadItemsSpecified = true;
                                            // Same as the calendar branch: read access is either
                                            // FullDetails or None, with no intermediate level.
                                            if (pfFolderACE.CanReadItems)
                                            {
                                                ((PermissionType)objectPermissions).ReadItems = PermissionReadAccessType.FullDetails;
                                            }

                                            ((PermissionType)objectPermissions).IsFolderContact = pfFolderACE.IsFolderContact;
                                            ((PermissionType)objectPermissions).IsFolderContactSpecified = true;
                                            ((PermissionType)objectPermissions).IsFolderOwner = pfFolderACE.IsFolderOwner;
                                            ((PermissionType)objectPermissions).IsFolderOwnerSpecified = true;
                                            ((PermissionType)objectPermissions).IsFolderVisible = pfFolderACE.IsFolderVisible;
                                            ((PermissionType)objectPermissions).IsFolderVisibleSpecified = true;
                                        }
                                        break;
                                }

                                // Only entries whose user is non-null reach this point, so perms
                                // always equals vPermisions.Count.
                                vPermisions.Add(objectPermissions);
                                perms = perms + 1;
                            }
                        }

                        // This conversion from the list to a typed array uses the same FolderClass
                        // test that chose each entry's type, so the cast in each foreach always
                        // matches the objects in the list.
                        if (SelectedPublicFolderSource.FolderClass == "IPF.Appointment")
                        {
                            CalendarPermissionType[] pfpermarray = new CalendarPermissionType[vPermisions.Count];
                            int pfpi = 0;

                            foreach (CalendarPermissionType pfperm in vPermisions)
                            {
                                pfpermarray[pfpi] = pfperm;
                                pfpi = pfpi + 1;
                            }

                            ((CalendarFolderType)baseFolderType).PermissionSet.CalendarPermissions = pfpermarray;
                        }
                        else
                        {
                            PermissionType[] pfpermarray = new PermissionType[vPermisions.Count];
                            int pfpi = 0;

                            foreach (PermissionType pfperm in vPermisions)
                            {
                                pfpermarray[pfpi] = pfperm;
                                pfpi = pfpi + 1;
                            }

                            // The cast in each case must match the type the first switch created
                            // for the same class (Task to TasksFolderType, Contact to
                            // ContactsFolderType, all others to FolderType). Otherwise the cast
                            // would throw.
                            switch (SelectedPublicFolderSource.FolderClass)
                            {
                                case "IPF.Task":
                                    ((TasksFolderType)baseFolderType).PermissionSet.Permissions = pfpermarray;
                                    break;

                                case "IPF.Contact":
                                    ((ContactsFolderType)baseFolderType).PermissionSet.Permissions = pfpermarray;
                                    break;

                                case "IPF.StickyNote":
                                    ((FolderType)baseFolderType).PermissionSet.Permissions = pfpermarray;
                                    break;

                                case "IPF.Journal":
                                    ((FolderType)baseFolderType).PermissionSet.Permissions = pfpermarray;
                                    break;

                                default:
                                    ((FolderType)baseFolderType).PermissionSet.Permissions = pfpermarray;
                                    break;
                            }
                        }
                    }

                    // The request creates one folder under the bound destination folder, using the
                    // Id and ChangeKey returned by the earlier bind.
                    var createFolder = new CreateFolderType
                    {
                        Folders = new[] { baseFolderType },
                        ParentFolderId = new TargetFolderIdType
                        {
                            Item = new FolderIdType
                            {
                                ChangeKey = pfCreateRootFolder.Id.ChangeKey,
                                Id = pfCreateRootFolder.Id.UniqueId
                            }
                        }
                    };

                    // The folder is created through the raw proxy binding rather than the managed
                    // API. The raw binding carries the typed permission sets and the extended
                    // property built above.
                    EWSProxy.ResponseMessageType[] respMsg = rootpfExchangeService.CreateFolder(createFolder).ResponseMessages.Items;

                    FolderId newfolderId = null;

                    // Only a response with a Success class yields an id. If none succeeds,
                    // newfolderId stays null when it reaches the bind below.
                    foreach (EWSProxy.ResponseMessageType response in respMsg)
                    {
                        if (response.ResponseClass == ResponseClassType.Success)
                        {
                            // Each create response carries the new folder in Folders[0], and only
                            // its Id is kept. A fresh bind fetches the current folder.
                            newfolderId = new FolderId(((FolderInfoResponseMessageType)response).Folders[0].FolderId.Id);
                        }
                    }

                    Folder newFolder = Folder.Bind(rootpfexService, newfolderId);

                    Utils.DebugLog("New folder created", false);

                    // Mail-enabling runs only when the option is checked and the source folder
                    // itself was mail-enabled.
                    if (pfrMigrateMailEnabled.Checked && SelectedPublicFolderSource.MailEnabled)
                    {
                        newFolder.Load(spPublicFolder);
                        string wmPF_HexEntryId_temp = "";
                        Object objectEntryID = null;
                        if (newFolder.TryGetProperty(EntryIDPID, out objectEntryID))
                        {

                            // The binary entry id becomes a hex string without separators. For
                            // example, bytes 0A 1B FF give "0A-1B-FF" from BitConverter and then
                            // "0A1BFF". Despite its name, wmPF_HexEntryId_temp receives the folder
                            // path looked up from that hex id.
                            string pfEntryIdHex = BitConverter.ToString((Byte[])objectEntryID).Replace("-", "");

                            wmPF_HexEntryId_temp = RemotePSUtils.GetPublicFolderPath(unUserName.Text, pnPassword.Text, pfEntryIdHex);
                        }

                        // Without a path the folder cannot be mail-enabled, so the throw ends the
                        // run in the catch block. The new folder is kept, but it is not
                        // mail-enabled.
                        if (wmPF_HexEntryId_temp == "")
                        {
                            throw new System.Exception("Error getting folder path");
                        }

                        Utils.DebugLog("Folder Path : " + wmPF_HexEntryId_temp, false);

                        Utils.DebugLog("Migrate MailEnabled Settings Start", true);

                        Utils.DebugLog("Get Recipients addresses ", false);

                        rcpAddresses = RemotePSUtils.GetRecipientAddresses(unUserName.Text, pnPassword.Text);

                        Utils.DebugLog("Get MailEnable Folder Settings", false);

                        Runspace remoteRunspace = RemotePSUtils.GetRunspace(unUserName.Text, pnPassword.Text);

                        RemotePSUtils.GetMailEnabledPublicFolders(remoteRunspace);

                        // The proxy list is read from the source directory with the source server
                        // and source credentials, and is keyed by the proxy GUID.
                        Dictionary<string, PublicFolderAdProxy> pubFoldersProxyList = Utils.GetPublicFolderProxysFromAd(dcServerNameValue.Text, ExchangeServerValue.Text, SourceUserName.Text, SourcePassword.Text);

                        Utils.DebugLog("Migrate MailEnabled Settings End", true);

                        Utils.DebugLog("Mail Enable Folder ", false);



                        // The Dictionary indexer throws KeyNotFoundException if the source
                        // folder's ProxyGUID is not in the list, and that exception lands in the
                        // catch block.
                        RemotePSUtils.MailEnableFolder(remoteRunspace, wmPF_HexEntryId_temp, pubFoldersProxyList[SelectedPublicFolderSource.ProxyGUID].PrimarySMTPAddress, pubFoldersProxyList[SelectedPublicFolderSource.ProxyGUID].EmailAddresses, pubFoldersProxyList[SelectedPublicFolderSource.ProxyGUID].HideFromAddressList);


                        if (remoteRunspace != null)
                        {
                            remoteRunspace.Close();
                            remoteRunspace.Dispose();

                        }
                    }
                }

                // Duration covers the whole run from startImportTime. Math.Round uses
                // round-half-to-even, so 150 seconds (2.5 minutes) is logged as 2.
                TimeSpan Duration = DateTime.Now.Subtract(startImportTime);
                Utils.DebugLog("Total Sync Time : " + Math.Round(Duration.TotalMinutes, 0), false);

                // This method never increments errorCount in the code shown here, so the warning
                // box appears only if other code raised it during the run.
                if (errorCount > 0)
                {
                    Utils.DebugLog("Folder Sync Completed with Errors", true);
                    MessageBox.Show("There where errors as part of the synchronization check the log for details", "Sync errors warning");
                }
                else
                {
                    Utils.DebugLog("Folder Sync Completed Successfully", true);
                }

                updateGroupBoxVisablityVal(true, PFStage2Group);
            }
            catch (Exception ex)
            {
                // Every failure, from directory creation to mail-enabling, ends here. Only the
                // message is logged, nothing is rethrown, and the timing and completion log lines
                // are skipped.
                Utils.DebugLog("#### Error in Sync thread " + ex.Message, false);
            }
            finally
            {
                // This pauses the calling thread for 3000 ms (3 seconds) before the buttons and
                // group box are reset.
                System.Threading.Thread.Sleep(3000);
                disableStopButton(true, pfHfcStartSync);

                disableStopButton(false, pfHfcStopSync);
                updateGroupBoxVisablityVal(true, PFStage2Group);
                pfHFSyncLog = false;
                // Logwriter is null when the run failed before the log was opened. It is set to
                // null afterwards so a closed writer is not left in the field.
                if (Logwriter != null)
                {
                    Logwriter.Close();
                    Logwriter.Dispose();
                }
                // Logoff is called only if the session reports it is logged on.
                if (rdoSession.LoggedOn)
                {
                    rdoSession.Logoff();
                }
                Logwriter = null;
                GC.Collect();

                // FinalReleaseComObject drops every runtime reference to the COM session. The
                // empty catch ignores any failure while releasing it.
                try { Marshal.FinalReleaseComObject(rdoSession); } catch { }
                // This reset comes after the errorCount check in the try block, so the next run
                // starts from zero even if it does not reset the count itself.
                errorCount = 0;
            }
        }


    }
}
