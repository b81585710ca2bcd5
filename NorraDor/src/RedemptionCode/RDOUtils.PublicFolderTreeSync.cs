/*
 * Creates, through Exchange Web Services, the public folders that exist in a source tree but are
 * missing from a destination tree, and can also copy each folder's permission entries. One method
 * does this in two stages. First it sends a single CreateFolder request for every missing
 * top-level folder other than configuration folders, with the destination public-folder root as
 * parent. Then it makes repeated passes, each creating the missing folders that share one parent
 * already present in the destination. Each created folder is tagged with its source key in a named
 * extended property, and that key maps each positional response back to its source entry, whose
 * lower-cased path becomes the new key in the destination index. Permission holders are resolved
 * to addresses through a cache shared on MainForm, and the destination folder count there is
 * refreshed after the root request and after every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Web.Services.Protocols;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.CompilerServices;
using Microsoft.Exchange.WebServices.Data;
using System.DirectoryServices;

using Redemption;
using Microsoft.Win32;
using System.Threading.Tasks;

using NorraDor.Utilities;
using NorraDor.EWSCode;
using NorraDor.Custom_Objects;
using NorraDor.EWSProxy;


namespace NorraDor.RedemptionCode
{
    partial class RDOUtils
    {
        /// <summary>
        /// Masks that the permission switches compare with each entry's Rights value. An exact
        /// match maps to the EWS role of the same name, and any other mask falls through to the
        /// default branch, which copies the individual rights instead. Both stages use these same
        /// eight constants, so a change here affects both.
        /// </summary>
        private const rdoAccessRights AceRoleReviewer = (rdoAccessRights)1025;
        private const rdoAccessRights AceRoleContributor = (rdoAccessRights)1026;
        private const rdoAccessRights AceRoleNoneditingAuthor = (rdoAccessRights)1043;
        private const rdoAccessRights AceRoleAuthor = (rdoAccessRights)1051;
        private const rdoAccessRights AceRoleEditor = (rdoAccessRights)1147;
        private const rdoAccessRights AceRolePublishingAuthor = (rdoAccessRights)1179;
        private const rdoAccessRights AceRolePublishingEditor = (rdoAccessRights)1275;
        private const rdoAccessRights AceRoleOwner = (rdoAccessRights)2043;

        /// <summary>
        /// srcFolders is looked up by source key, and its entries give each folder's path, class,
        /// parent source key and permissions. New destination entries are keyed by lower-cased
        /// path. pfRootFolder is read only for one property check, and rfPublicFolderRoot supplies
        /// the parent id for top-level folders. esExchangeServiceBinding sends the CreateFolder
        /// requests, while esExchangeService is used for name resolution and id conversion.
        /// SourceRootSourceKey decides which folders count as top level, MigratePerms turns
        /// permission copying on, and UseSMTPAddress chooses the resolver.
        /// </summary>
        internal static void SyncExchangeToPublicFoldersNew(Dictionary<string, FolderSync> srcFolders
            ,Dictionary<string, FolderSync> dstFolders,RDOStore ImportStore, RDOFolder pfRootFolder
            , RDOSession rdRDOSession, string SourceRootSourceKey, bool MigratePerms,bool UseSMTPAddress,
             ExchangeService esExchangeService,ExchangeServiceBinding esExchangeServiceBinding,Folder rfPublicFolderRoot)
        {
            // Any exception in the body reaches the catch at the end, which logs it and rethrows
            // with a fixed prefix. That includes a failed request, a missing dictionary key and a
            // duplicate add. Folders created before the failure stay created, and the remaining
            // ones are not attempted.
            try
            {
                // The property is read from pfRootFolder through its MAPI property tag, passed as
                // a string field name. A missing property gives null and stops the whole sync
                // before any folder is created.
                object idata = pfRootFolder.Fields["http://schemas.microsoft.com/mapi/proptag/0x65E00102"];

                if (idata == null)
                {
                    // This is caught by the method's own handler, so the caller sees "Error
                    // Syncing Public Folder : Root Folder Property issue".
                    throw new System.Exception("Root Folder Property issue");
                }

                // The binary value arrives as an object array and is copied element by element
                // into a byte array of the same length. A value of another type fails the cast,
                // and an element outside 0 to 255 makes Convert.ToByte throw; both end up in the
                // outer catch.
                byte[] pfid = new byte[((Object[])idata).Length];

                for (int jj = 0; jj < pfid.Length; jj++)
                {
                    pfid[jj] = Convert.ToByte(((Object[])idata)[jj]);
                }

                // Both collections go through the same helper, so keys from the source index can
                // be tested directly against the destination index. Folders created below are
                // added to dstPublicFolders under their lower-cased path, so later lookups rely on
                // its keys being paths in that form.
                Dictionary<string, FolderSync> srcPublicFolders = IndexPublicFolders(srcFolders);
                Dictionary<string, FolderSync> dstPublicFolders = IndexPublicFolders(dstFolders);
                // Holds the folders of the current request in the same order as the request's
                // Folders array. After each CreateFolder call, the response at position i is
                // matched to hfolders[i]. The loop further down clears and reuses this list for
                // each pass.
                List<BaseFolderType> hfolders = new List<BaseFolderType>();
                

                // Root stage. Only folders whose parent source key equals SourceRootSourceKey are
                // built here, so all of them can share rfPublicFolderRoot as the one parent of a
                // single request.
                foreach (string srcpf in srcPublicFolders.Keys)
                {
                    // Here the key is tested as it stands, while the loop below tests
                    // srcpf.ToLower(). A folder already present in the destination is only logged.
                    if (!dstPublicFolders.ContainsKey(srcpf))
                    {
                        string folderClass = srcPublicFolders[srcpf].FolderClass;
                        // A null or empty class is treated as IPF.Note. It then falls into the
                        // default case of the switch below and gets a plain FolderType with that
                        // class set.
                        if (folderClass == null) folderClass = "IPF.Note";
                        if (folderClass == "") folderClass = "IPF.Note";
                        string folderName = srcPublicFolders[srcpf].FolderName;
                        string parentSourceKey = srcPublicFolders[srcpf].ParentSourceKey;
                        // Configuration folders are never created in either stage. Non-top-level
                        // folders are left for the loop, because they need a parent other than the
                        // public-folder root to exist in the destination first.
                        if (folderClass != "IPF.Configuration" && parentSourceKey == SourceRootSourceKey)
                        {

                            Utils.DebugLog("Processing Root Folder " + srcpf, true);

                            BaseFolderType bfAssistants = null;

                            // The EWS folder type follows the class: calendar, task and contact
                            // classes get their typed folder, and everything else gets a plain
                            // FolderType whose FolderClass carries the class string. The
                            // PermissionSet is created only when MigratePerms is set. It is
                            // written to further down only under the same flag, so it is never
                            // dereferenced while null.
                            switch (folderClass)
                            {
                                // Calendar folders are the only ones that use
                                // CalendarPermissionSetType. Every later permission step branches
                                // on IPF.Appointment, building CalendarPermissionType entries for
                                // this set and PermissionType entries for all other classes.
                                case "IPF.Appointment":
                                    bfAssistants = new CalendarFolderType();
                                    if (MigratePerms)
                                    {
                                        ((CalendarFolderType)bfAssistants).PermissionSet = new CalendarPermissionSetType();
                                    }
                                    break;
                                // Task folders, like contact folders below, get their typed folder
                                // object with a plain PermissionSetType, and no FolderClass is
                                // assigned to them here.
                                case "IPF.Task":
                                    bfAssistants = new TasksFolderType();
                                    if (MigratePerms)
                                    {
                                        ((TasksFolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                    }
                                    break;
                                case "IPF.Contact":
                                    bfAssistants = new ContactsFolderType();
                                    if (MigratePerms)
                                    {
                                        ((ContactsFolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                    }
                                    break;
                                // The StickyNote, Journal and default cases build the same
                                // FolderType; only the class string differs. That string is copied
                                // as it came from the source, for example IPF.Note for a folder
                                // whose class was empty.
                                case "IPF.StickyNote":
                                    bfAssistants = new FolderType();
                                    bfAssistants.FolderClass = folderClass;
                                    if (MigratePerms)
                                    {
                                        ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                    }
                                    break;
                                case "IPF.Journal":
                                    bfAssistants = new FolderType();
                                    bfAssistants.FolderClass = folderClass;
                                    if (MigratePerms)
                                    {
                                        ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                    }
                                    break;
                                default:
                                    bfAssistants = new FolderType();
                                    bfAssistants.FolderClass = folderClass;
                                    if (MigratePerms)
                                    {
                                        ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                    }
                                    break;
                            }

                            // Backslashes in the source name are replaced with hyphens, so a
                            // source folder named "Sales\EMEA" is created as "Sales-EMEA"; the
                            // rest of the name is kept.
                            bfAssistants.DisplayName = folderName.Replace("\\", "-");
                            // A string property named pstEntryID in the PublicStrings set is
                            // attached to the new folder and carries the source key. It links a
                            // response back to its source: after CreateFolder,
                            // ExtendedProperty[0].Item is used as the srcFolders key, so it must
                            // stay the first extended property on each folder built here.
                            PathToExtendedFieldType pathToProp = new PathToExtendedFieldType();
                            pathToProp.DistinguishedPropertySetId = NorraDor.EWSProxy.DistinguishedPropertySetType.PublicStrings;
                            pathToProp.DistinguishedPropertySetIdSpecified = true;
                            pathToProp.PropertyName = "pstEntryID";
                            pathToProp.PropertyType = NorraDor.EWSProxy.MapiPropertyTypeType.String;
                            ExtendedPropertyType pRec = new ExtendedPropertyType();
                            pRec.ExtendedFieldURI = pathToProp;
                            pRec.Item = srcPublicFolders[srcpf].SourceKey;
                            bfAssistants.ExtendedProperty = new ExtendedPropertyType[1];
                            bfAssistants.ExtendedProperty[0] = pRec;

                            // Each source permission entry becomes at most one EWS permission.
                            // Entries whose holder cannot be resolved are left out, and a folder
                            // whose entries are all left out still gets an empty permission array.
                            if (MigratePerms)
                            {
                                // Holds either CalendarPermissionType or PermissionType objects,
                                // never both, because the type is chosen by the folder class,
                                // which is fixed for the folder. The copy into a typed array below
                                // depends on that.
                                List<object> calPerms = new List<object>();
                                // The key is the holder's name as stored in the source permissions
                                // and is the starting value for the address. The entry behind it
                                // supplies the flags and the Rights mask.
                                foreach (string key in srcPublicFolders[srcpf].Permissions.Keys)
                                {
                                    object cp;
                                    if (folderClass == "IPF.Appointment")
                                    {
                                       cp = new CalendarPermissionType();
                                    }
                                    else
                                    {
                                       cp = new PermissionType();
                                    }
                                    // _SMTPAddress starts as the holder's key. Below it is
                                    // replaced by a marker for distinguished users, by a cached or
                                    // resolved address, or by null.
                                    string _SMTPAddress = "";
                                    _SMTPAddress = key;
                                    // The UserIdType is attached to the permission before it is
                                    // filled in. The same object later receives either a
                                    // distinguished user or a PrimarySmtpAddress, so the
                                    // permission sees those values without reassignment.
                                    UserIdType userId = new UserIdType();

                                    if (folderClass == "IPF.Appointment")
                                    {
                                        ((CalendarPermissionType)cp).UserId = userId;
                                    }
                                    else
                                    {
                                        ((PermissionType)cp).UserId = userId;
                                    }
                                    
                                    // Default and Anonymous map to EWS distinguished users rather
                                    // than addresses. _SMTPAddress gets a non-null marker only so
                                    // that the rights switch below runs for them. If an entry has
                                    // both flags, the anonymous branch runs second and wins:
                                    // IsDefault and IsAnonymous both true gives DistinguishedUser
                                    // Anonymous.
                                    if (srcPublicFolders[srcpf].Permissions[key].IsDefault || srcPublicFolders[srcpf].Permissions[key].IsAnonymous)
                                    {
                                        if (srcPublicFolders[srcpf].Permissions[key].IsDefault)
                                        {
                                            _SMTPAddress = "default";
                                            userId.DistinguishedUserSpecified = true;
                                            userId.DistinguishedUser = DistinguishedUserType.Default;
                                        }
                                        if (srcPublicFolders[srcpf].Permissions[key].IsAnonymous)
                                        {
                                            _SMTPAddress = "Anonymous";
                                            userId.DistinguishedUserSpecified = true;
                                            userId.DistinguishedUser = DistinguishedUserType.Anonymous;
                                        }
                                    }
                                    else
                                    {

                                        // fullName keeps the original key as the cache key, so the
                                        // cache maps the name seen in the source to the address
                                        // resolved for it.
                                        string fullName = "";
                                        if (_SMTPAddress != null)
                                        {
                                            // A holder whose name contains "nt user:" in any
                                            // casing gets a null address. That skips both the
                                            // cache and the rights switch, so no permission is
                                            // written for them.
                                            if (_SMTPAddress.ToLower().Contains("nt user:")) _SMTPAddress = null;
                                            else
                                            {
                                                fullName = _SMTPAddress;
                                                // MainForm.exAddressList is a cache that outlives
                                                // this method. A hit avoids a resolver call for a
                                                // name already seen on an earlier folder, in an
                                                // earlier pass or in an earlier call.
                                                if (MainForm.exAddressList.ContainsKey(fullName))
                                                {
                                                    _SMTPAddress = MainForm.exAddressList[fullName];
                                                }
                                                else
                                                {
                                                    // UseSMTPAddress chooses which EWSUtils resolver
                                                    // turns the name into the value used as
                                                    // PrimarySmtpAddress. A null result drops this entry
                                                    // at the check below.
                                                    if (UseSMTPAddress)
                                                        _SMTPAddress = EWSUtils.resolveNameSMTP(esExchangeService, _SMTPAddress);
                                                    else
                                                        _SMTPAddress = EWSUtils.resolveName(esExchangeService, _SMTPAddress);
                                                }
                                            }
                                        }
                                        if (_SMTPAddress != null)
                                        {
                                            // Only non-null results are cached, and an existing
                                            // mapping is never overwritten, so the first address
                                            // found for a name is kept for the rest of the run.
                                            // After a cache hit the key is already present and
                                            // nothing is added.
                                            if (!MainForm.exAddressList.ContainsKey(fullName))
                                            {
                                                MainForm.exAddressList.Add(fullName, _SMTPAddress);
                                            }
                                            // The resolved address identifies the holder. The
                                            // UserId reassignment that follows sets the same
                                            // object that was attached earlier.
                                            userId.PrimarySmtpAddress = _SMTPAddress;
                                            if(folderClass == "IPF.Appointment")
                                            {
                                                ((CalendarPermissionType)cp).UserId = userId;
                                            }
                                            else
                                            {
                                                 ((PermissionType)cp).UserId = userId;
                                            }
                                        }
                                    }
                                    // Permissions are added only for distinguished users and
                                    // resolved holders. When the address is null, the permission
                                    // object built above is discarded.
                                    if(_SMTPAddress != null)
                                    {
                                        // A Rights value equal to one of the role masks sets only
                                        // the matching permission level. Any other value goes to
                                        // the default branch, which sets each right separately.
                                        switch(srcPublicFolders[srcpf].Permissions[key].Rights)
                                        {
                                            case AceRoleReviewer:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Reviewer;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.Reviewer;
                                                    }
                                                    break;
                                            case AceRolePublishingEditor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingEditor;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.PublishingEditor;
                                                    }
                                                    break;
                                            case AceRolePublishingAuthor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingAuthor;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.PublishingAuthor;
                                                    }
                                                    break;
                                            case AceRoleOwner:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Owner;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.Owner;
                                                    }
                                                    break;
                                            case AceRoleNoneditingAuthor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.NoneditingAuthor;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.NoneditingAuthor;
                                                    }
                                                    break;
                                            case AceRoleEditor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Editor;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.Editor;
                                                    }
                                                    break;
                                            case AceRoleContributor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Contributor;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.Contributor;
                                                    }
                                                    break;
                                            case AceRoleAuthor:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Author;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).PermissionLevel = PermissionLevelType.Author;
                                                    }
                                                    break;
                                            // For a mask that matches no named role, the rights
                                            // are copied individually. Each Specified flag must be
                                            // set, or the serializer omits the value. If both own
                                            // and all are set, All overrides Owned because it is
                                            // assigned last, so {CanDeleteAll, CanDeleteOwn}
                                            // becomes All. Reading is either none or full
                                            // details.
                                            default:
                                                    if (folderClass == "IPF.Appointment")
                                                    {
                                                        ((CalendarPermissionType)cp).CanCreateItems = srcPublicFolders[srcpf].Permissions[key].CanCreateItems;
                                                        ((CalendarPermissionType)cp).CanCreateItemsSpecified = true;
                                                        ((CalendarPermissionType)cp).CanCreateSubFolders = srcPublicFolders[srcpf].Permissions[key].CanCreateSubFolders;
                                                        ((CalendarPermissionType)cp).CanCreateSubFoldersSpecified = true;
                                                        ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.None;
                                                        ((CalendarPermissionType)cp).DeleteItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanDeleteOwn)
                                                            ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.Owned;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanDeleteAll)
                                                            ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.All;
                                                        ((CalendarPermissionType)cp).EditItems = PermissionActionType.None;
                                                        ((CalendarPermissionType)cp).EditItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanEditOwn)
                                                            ((CalendarPermissionType)cp).EditItems = PermissionActionType.Owned;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanEditAll)
                                                            ((CalendarPermissionType)cp).EditItems = PermissionActionType.All;
                                                        ((CalendarPermissionType)cp).ReadItems = CalendarPermissionReadAccessType.None;
                                                        ((CalendarPermissionType)cp).ReadItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanReadItems)
                                                            ((CalendarPermissionType)cp).ReadItems = CalendarPermissionReadAccessType.FullDetails;
                                                        ((CalendarPermissionType)cp).IsFolderContact = srcPublicFolders[srcpf].Permissions[key].IsFolderContact;
                                                        ((CalendarPermissionType)cp).IsFolderContactSpecified = true;
                                                        ((CalendarPermissionType)cp).IsFolderOwner = srcPublicFolders[srcpf].Permissions[key].IsFolderOwner;
                                                        ((CalendarPermissionType)cp).IsFolderOwnerSpecified = true;
                                                        ((CalendarPermissionType)cp).IsFolderVisible = srcPublicFolders[srcpf].Permissions[key].IsFolderVisible;
                                                        ((CalendarPermissionType)cp).IsFolderVisibleSpecified = true;
                                                    }
                                                    else
                                                    {
                                                        ((PermissionType)cp).CanCreateItems = srcPublicFolders[srcpf].Permissions[key].CanCreateItems;
                                                        ((PermissionType)cp).CanCreateItemsSpecified = true;
                                                        ((PermissionType)cp).CanCreateSubFolders = srcPublicFolders[srcpf].Permissions[key].CanCreateSubFolders;
                                                        ((PermissionType)cp).CanCreateSubFoldersSpecified = true;
                                                        ((PermissionType)cp).DeleteItems = PermissionActionType.None;
                                                        ((PermissionType)cp).DeleteItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanDeleteOwn)
                                                            ((PermissionType)cp).DeleteItems = PermissionActionType.Owned;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanDeleteAll)
                                                            ((PermissionType)cp).DeleteItems = PermissionActionType.All;
                                                        ((PermissionType)cp).EditItems = PermissionActionType.None;
                                                        ((PermissionType)cp).EditItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanEditOwn)
                                                            ((PermissionType)cp).EditItems = PermissionActionType.Owned;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanEditAll)
                                                            ((PermissionType)cp).EditItems = PermissionActionType.All;
                                                        ((PermissionType)cp).ReadItems = PermissionReadAccessType.None;
                                                        ((PermissionType)cp).ReadItemsSpecified = true;
                                                        if (srcPublicFolders[srcpf].Permissions[key].CanReadItems)
                                                            ((PermissionType)cp).ReadItems = PermissionReadAccessType.FullDetails;
                                                        ((PermissionType)cp).IsFolderContact = srcPublicFolders[srcpf].Permissions[key].IsFolderContact;
                                                        ((PermissionType)cp).IsFolderContactSpecified = true;
                                                        ((PermissionType)cp).IsFolderOwner = srcPublicFolders[srcpf].Permissions[key].IsFolderOwner;
                                                        ((PermissionType)cp).IsFolderOwnerSpecified = true;
                                                        ((PermissionType)cp).IsFolderVisible = srcPublicFolders[srcpf].Permissions[key].IsFolderVisible;
                                                        ((PermissionType)cp).IsFolderVisibleSpecified = true;
                                                    }
                                                    break;
                                        }
                                        // This sits inside the null check, so the calPerms count
                                        // equals the number of entries that were resolved or
                                        // distinguished.
                                        calPerms.Add(cp);
                                    }

                                }
                                // The list is copied into a typed array because the calendar set
                                // takes CalendarPermissionType[] and the others take
                                // PermissionType[]. The foreach cast would throw if the list held
                                // the other type.
                                if(folderClass == "IPF.Appointment")
                                {
                                    CalendarPermissionType[] perms = new CalendarPermissionType[calPerms.Count];
                                    int i = 0;
                                    foreach(CalendarPermissionType cptype in calPerms)
                                    {
                                        perms[i] = cptype;
                                        i++;
                                    }
                                    ((CalendarFolderType)bfAssistants).PermissionSet.CalendarPermissions = perms;                                  
                                }
                                else
                                {
                                    PermissionType[] perms = new PermissionType[calPerms.Count];
                                    int i = 0;
                                    foreach (PermissionType cptype in calPerms)
                                    {
                                        perms[i] = cptype;
                                        i++;
                                    }

                                    // Every non-calendar case writes the same Permissions
                                    // property. The switch only changes the cast to match the type
                                    // created in the first switch, so the two switches must stay
                                    // in step.
                                    switch(folderClass)
                                    {
                                        case "IPF.Task":
                                                ((TasksFolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                break;
                                        case "IPF.Contact":
                                                ((ContactsFolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                break;
                                        case "IPF.StickyNote":
                                                ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                break;
                                        case "IPF.Journal":
                                                ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                break;
                                        default:
                                                ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                break;
                                   }

                                    
                                }
                            }
                            // The folder is queued whether or not permissions were built. With
                            // MigratePerms off it goes out with only its name, its class where
                            // set, and the pstEntryID property.
                            hfolders.Add(bfAssistants);


                        }
                    }
                    else
                    {

                        // Existing folders are neither updated nor given new permissions.
                        Utils.DebugLog("Folder exists " + srcpf, false);

                    }

                }

                Utils.DebugLog("Root Folder Processing done", false);


                // The request's Folders array is filled in the same order as hfolders, which is
                // what makes the positional matching of responses possible.
                CreateFolderType hcreateFolder = new CreateFolderType();
                hcreateFolder.Folders = new BaseFolderType[hfolders.Count];
                int hCounter = 0;
                foreach (BaseFolderType type in hfolders)
                {
                    hcreateFolder.Folders[hCounter] = type;
                    hCounter++;
                }

                // No request is sent when no top-level folder is missing, and dstFldCount is then
                // left unchanged until the loop.
                if (hfolders.Count != 0)
                {


                    // Top-level folders are created directly under rfPublicFolderRoot using both
                    // its UniqueId and its ChangeKey. The loop's requests carry only the Id of
                    // their parent.
                    FolderIdType parentID = new FolderIdType();
                    parentID.ChangeKey = rfPublicFolderRoot.Id.ChangeKey;
                    parentID.Id = rfPublicFolderRoot.Id.UniqueId;
                    hcreateFolder.ParentFolderId = new TargetFolderIdType();
                    hcreateFolder.ParentFolderId.Item = parentID;


                    // One CreateFolder call creates all queued top-level folders. The loop below
                    // reads its response messages as one per requested folder, in request order.
                    ResponseMessageType[] hrms = esExchangeServiceBinding.CreateFolder(hcreateFolder).ResponseMessages.Items;
                    hCounter = 0;
                    // hCounter pairs each response with the hfolders entry at the same index. For
                    // example, for folders [A, B, C] with responses [Success, Error, Success], A
                    // and C are added to dstPublicFolders and B is only logged.
                    foreach (ResponseMessageType rm in hrms)
                    {
                        if (rm.ResponseClass == NorraDor.EWSProxy.ResponseClassType.Success)
                        {
                            // The returned id is wrapped in a managed-API FolderId, the same type
                            // the loop gets from ConvertIdPF, so a created folder can later serve
                            // as a parent without conversion.
                            FolderId newFolderId = new FolderId(((FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                            // The source key stored in the pstEntryID property is looked up in
                            // srcFolders to recover the folder's path.
                            Utils.DebugLog("Created Folder : " + srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath, false);
                            FolderSync ptemFold = new FolderSync();
                            ptemFold.EWSFolderId = newFolderId;
                            ptemFold.FolderPath = srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath.ToLower();
                            // The new entry is keyed by the lower-cased source path, which is how
                            // the loop finds parents. Dictionary.Add throws on a key already
                            // present, for example two source folders whose paths differ only in
                            // case, and that ends the whole sync through the outer catch.
                            dstPublicFolders.Add(srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath.ToLower(), ptemFold);
                        }
                        else
                        {
                            // A failed top-level folder is not retried, because the loop collects
                            // only folders whose parent is not the source root. Its subfolders
                            // never find their parent in dstPublicFolders, so the loop never
                            // creates them.
                            Utils.DebugLog("#### Error creating folder " + rm.MessageText, false);
                        }
                        hCounter++;
                    }
                    // dstFldCount on MainForm is overwritten with the size of the destination
                    // index, which now counts both the folders that existed before and those just
                    // created.
                    MainForm.dstFldCount = dstPublicFolders.Count;
                }
        
              // Each pass builds one CreateFolder request, and all its folders must share one
              // parent because the request carries a single ParentFolderId. The first missing
              // folder whose parent exists fixes that parent for the pass, and folders under other
              // parents wait for a later pass. The loop ends when a pass collects nothing, either
              // because everything exists or because the remaining folders have no created parent
              // or have already failed.
              HashSet<string> failedKeys = new HashSet<string>();
              // This is a do-while, so at least one pass runs even when the root stage created
              // nothing. The condition is the hfolders count, so a pass that queues no folder is
              // the last.
              do
               {        
                    // A fresh request each pass means ParentFolderId starts as null, and the first
                    // qualifying folder of this pass chooses it.
                    CreateFolderType createFolder = new CreateFolderType();
                    // Clearing hfolders drops the previous request's folders. Their results have
                    // already been recorded in dstPublicFolders or failedKeys.
                    hfolders.Clear();
                    foreach (string srcpf in srcPublicFolders.Keys)
                    {
                        // Here the destination test lower-cases srcpf, matching the form in which
                        // created entries are keyed. failedKeys holds the source keys of folders
                        // the server refused in an earlier pass.
                        if (!dstPublicFolders.ContainsKey(srcpf.ToLower()) && !failedKeys.Contains(srcPublicFolders[srcpf].SourceKey.ToString()))
                        {
                            string folderClass = srcPublicFolders[srcpf].FolderClass;
                            if (folderClass == null) folderClass = "IPF.Note";
                            if (folderClass == "") folderClass = "IPF.Note";
                            string folderName = srcPublicFolders[srcpf].FolderName;
                            string parentSourceKey = srcPublicFolders[srcpf].ParentSourceKey;
                            // Top-level and configuration folders are excluded, so a top-level
                            // folder that failed in the root stage is never picked up here.
                            if (folderClass != "IPF.Configuration" && parentSourceKey != SourceRootSourceKey)
                            {
                                // The parent is looked up by source key in the unindexed
                                // srcFolders. The destination lookup then uses that parent's path
                                // lower-cased, the same way created entries are keyed.
                                string source = srcFolders[srcPublicFolders[srcpf].ParentSourceKey].FolderPath.ToLower();
                                // A folder whose parent is not yet in the destination is skipped
                                // this pass and considered again once the parent has been created.
                                // A parent source key missing from srcFolders makes the lookup
                                // above throw KeyNotFoundException, which ends the sync.
                                if(dstPublicFolders.ContainsKey(source))
                                {
                                    // Worked example: missing folders X, Y and Z whose parents are
                                    // A, B and A, with A and B already in the destination. The
                                    // first pass meets X first, fixes A as parent and collects X
                                    // and Z, skipping Y. The next pass fixes B and creates Y, and
                                    // the third pass finds nothing and ends the loop.
                                    if (createFolder.ParentFolderId == null)
                                    {
                                        FolderId folderIdEWS = null;
                                        // Some destination entries have no EWSFolderId, for
                                        // example ones that were not created in this method. Their
                                        // EntryId is converted through ConvertIdPF once and stored
                                        // back on the entry, so siblings and later passes reuse
                                        // it.
                                        if(dstPublicFolders[source].EWSFolderId == null)
                                        {
                                            folderIdEWS = new FolderId(EWSUtils.ConvertIdPF(esExchangeService, dstPublicFolders[source].EntryId).FolderId);
                                            dstPublicFolders[source].EWSFolderId = folderIdEWS;
                                        }
                                        else
                                        {
                                            folderIdEWS = dstPublicFolders[source].EWSFolderId;
                                        }
                                        // Only the Id is set on the parent reference, without a
                                        // ChangeKey.
                                        FolderIdType parentID = new FolderIdType();
                                        createFolder.ParentFolderId = new TargetFolderIdType();
                                        parentID.Id = folderIdEWS.UniqueId;
                                        createFolder.ParentFolderId.Item = parentID;
                                    }
                                    // The folder is collected only when its parent's EWS id equals
                                    // the id chosen for this pass. A parent whose EWSFolderId is
                                    // still null fails this test, and its children wait until a
                                    // pass reaches one of them first and converts that parent's
                                    // id.
                                    if (dstPublicFolders[source].EWSFolderId != null && dstPublicFolders[source].EWSFolderId.UniqueId == ((FolderIdType)createFolder.ParentFolderId.Item).Id)
                                    {
                                        Utils.DebugLog("Processing Folder " + srcpf, false);
                                        BaseFolderType bfAssistants = null;

                                        // Same folder-type choice as in the root stage; the two
                                        // copies must be changed together.
                                        switch (folderClass)
                                        {
                                            case "IPF.Appointment":
                                                bfAssistants = new CalendarFolderType();
                                                if (MigratePerms)
                                                {
                                                    ((CalendarFolderType)bfAssistants).PermissionSet = new CalendarPermissionSetType();
                                                }
                                                break;
                                            case "IPF.Task":
                                                bfAssistants = new TasksFolderType();
                                                if (MigratePerms)
                                                {
                                                    ((TasksFolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                                }
                                                break;
                                            case "IPF.Contact":
                                                bfAssistants = new ContactsFolderType();
                                                if (MigratePerms)
                                                {
                                                    ((ContactsFolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                                }
                                                break;
                                            case "IPF.StickyNote":
                                                bfAssistants = new FolderType();
                                                bfAssistants.FolderClass = folderClass;
                                                if (MigratePerms)
                                                {
                                                    ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                                }
                                                break;
                                            case "IPF.Journal":
                                                bfAssistants = new FolderType();
                                                bfAssistants.FolderClass = folderClass;
                                                if (MigratePerms)
                                                {
                                                    ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                                }
                                                break;
                                            default:
                                                bfAssistants = new FolderType();
                                                bfAssistants.FolderClass = folderClass;
                                                if (MigratePerms)
                                                {
                                                    ((FolderType)bfAssistants).PermissionSet = new PermissionSetType();
                                                }
                                                break;
                                        }

                                        // As in the root stage, backslashes become hyphens, and
                                        // the pstEntryID property carries the source key that maps
                                        // the response back to its source entry.
                                        bfAssistants.DisplayName = folderName.Replace("\\", "-");
                                        PathToExtendedFieldType pathToProp = new PathToExtendedFieldType();
                                        pathToProp.DistinguishedPropertySetId = NorraDor.EWSProxy.DistinguishedPropertySetType.PublicStrings;
                                        pathToProp.DistinguishedPropertySetIdSpecified = true;
                                        pathToProp.PropertyName = "pstEntryID";
                                        pathToProp.PropertyType = NorraDor.EWSProxy.MapiPropertyTypeType.String;
                                        ExtendedPropertyType pRec = new ExtendedPropertyType();
                                        pRec.ExtendedFieldURI = pathToProp;
                                        pRec.Item = srcPublicFolders[srcpf].SourceKey;
                                        bfAssistants.ExtendedProperty = new ExtendedPropertyType[1];
                                        bfAssistants.ExtendedProperty[0] = pRec;

                                        // Permission building repeats the root stage, with one
                                        // difference in how holder names are handled, noted where
                                        // the address is resolved.
                                        if (MigratePerms)
                                        {
                                            List<object> calPerms = new List<object>();
                                            foreach (string key in srcPublicFolders[srcpf].Permissions.Keys)
                                            {
                                                object cp;
                                                if (folderClass == "IPF.Appointment")
                                                {
                                                    cp = new CalendarPermissionType();
                                                }
                                                else
                                                {
                                                    cp = new PermissionType();
                                                }
                                                string _SMTPAddress = "";
                                                _SMTPAddress = key;
                                                UserIdType userId = new UserIdType();

                                                if (folderClass == "IPF.Appointment")
                                                {
                                                    ((CalendarPermissionType)cp).UserId = userId;
                                                }
                                                else
                                                {
                                                    ((PermissionType)cp).UserId = userId;
                                                }

                                                // Distinguished users are handled as in the root
                                                // stage, and when both flags are set, Anonymous
                                                // wins.
                                                if (srcPublicFolders[srcpf].Permissions[key].IsDefault || srcPublicFolders[srcpf].Permissions[key].IsAnonymous)
                                                {
                                                    if (srcPublicFolders[srcpf].Permissions[key].IsDefault)
                                                    {
                                                        _SMTPAddress = "default";
                                                        userId.DistinguishedUserSpecified = true;
                                                        userId.DistinguishedUser = DistinguishedUserType.Default;
                                                    }
                                                    if (srcPublicFolders[srcpf].Permissions[key].IsAnonymous)
                                                    {
                                                        _SMTPAddress = "Anonymous";
                                                        userId.DistinguishedUserSpecified = true;
                                                        userId.DistinguishedUser = DistinguishedUserType.Anonymous;
                                                    }
                                                }
                                                else
                                                {

                                                    // Unlike the root stage, the name goes to the cache
                                                    // and resolver without the "nt user:" test. Such
                                                    // names are passed to the resolver and dropped only
                                                    // if it returns null.
                                                    string fullName = _SMTPAddress;
                                                    if (MainForm.exAddressList.ContainsKey(fullName))
                                                    {
                                                        _SMTPAddress = MainForm.exAddressList[fullName];
                                                    }
                                                    else
                                                    {
                                                        if (UseSMTPAddress)
                                                            _SMTPAddress = EWSUtils.resolveNameSMTP(esExchangeService, _SMTPAddress);
                                                        else
                                                            _SMTPAddress = EWSUtils.resolveName(esExchangeService, _SMTPAddress);
                                                    }
                                                    // A non-null result is cached under the original
                                                    // name and written as PrimarySmtpAddress; a null
                                                    // result leaves the entry out.
                                                    if (_SMTPAddress != null)
                                                    {
                                                        if (!MainForm.exAddressList.ContainsKey(fullName))
                                                        {
                                                            MainForm.exAddressList.Add(fullName, _SMTPAddress);
                                                        }
                                                        userId.PrimarySmtpAddress = _SMTPAddress;
                                                        if (folderClass == "IPF.Appointment")
                                                        {
                                                            ((CalendarPermissionType)cp).UserId = userId;
                                                        }
                                                        else
                                                        {
                                                            ((PermissionType)cp).UserId = userId;
                                                        }
                                                    }
                                                }
                                                // Distinguished users reach this check carrying
                                                // their marker string, so they always get a
                                                // permission.
                                                if (_SMTPAddress != null)
                                                {
                                                    // For the named roles, a Rights value equal to
                                                    // AceRoleEditor sets PermissionLevel Editor on a
                                                    // PermissionType, or CalendarPermissionLevel Editor
                                                    // on a calendar permission. No individual rights are
                                                    // set in that case.
                                                    switch (srcPublicFolders[srcpf].Permissions[key].Rights)
                                                    {
                                                        case AceRoleReviewer:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Reviewer;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.Reviewer;
                                                            }
                                                            break;
                                                        case AceRolePublishingEditor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingEditor;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.PublishingEditor;
                                                            }
                                                            break;
                                                        case AceRolePublishingAuthor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.PublishingAuthor;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.PublishingAuthor;
                                                            }
                                                            break;
                                                        case AceRoleOwner:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Owner;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.Owner;
                                                            }
                                                            break;
                                                        case AceRoleNoneditingAuthor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.NoneditingAuthor;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.NoneditingAuthor;
                                                            }
                                                            break;
                                                        case AceRoleEditor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Editor;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.Editor;
                                                            }
                                                            break;
                                                        case AceRoleContributor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Contributor;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.Contributor;
                                                            }
                                                            break;
                                                        case AceRoleAuthor:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CalendarPermissionLevel = CalendarPermissionLevelType.Author;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).PermissionLevel = PermissionLevelType.Author;
                                                            }
                                                            break;
                                                        // Worked example for a mask that matches no role:
                                                        // CanReadItems and CanEditOwn true and everything
                                                        // else false gives ReadItems FullDetails, EditItems
                                                        // Owned, DeleteItems None and both create flags
                                                        // false. Each of these has its Specified flag set,
                                                        // and the three folder flags are copied as they are.
                                                        default:
                                                            if (folderClass == "IPF.Appointment")
                                                            {
                                                                ((CalendarPermissionType)cp).CanCreateItems = srcPublicFolders[srcpf].Permissions[key].CanCreateItems;
                                                                ((CalendarPermissionType)cp).CanCreateItemsSpecified = true;
                                                                ((CalendarPermissionType)cp).CanCreateSubFolders = srcPublicFolders[srcpf].Permissions[key].CanCreateSubFolders;
                                                                ((CalendarPermissionType)cp).CanCreateSubFoldersSpecified = true;
                                                                ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.None;
                                                                ((CalendarPermissionType)cp).DeleteItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanDeleteOwn)
                                                                    ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.Owned;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanDeleteAll)
                                                                    ((CalendarPermissionType)cp).DeleteItems = PermissionActionType.All;
                                                                ((CalendarPermissionType)cp).EditItems = PermissionActionType.None;
                                                                ((CalendarPermissionType)cp).EditItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanEditOwn)
                                                                    ((CalendarPermissionType)cp).EditItems = PermissionActionType.Owned;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanEditAll)
                                                                    ((CalendarPermissionType)cp).EditItems = PermissionActionType.All;
                                                                ((CalendarPermissionType)cp).ReadItems = CalendarPermissionReadAccessType.None;
                                                                ((CalendarPermissionType)cp).ReadItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanReadItems)
                                                                    ((CalendarPermissionType)cp).ReadItems = CalendarPermissionReadAccessType.FullDetails;
                                                                ((CalendarPermissionType)cp).IsFolderContact = srcPublicFolders[srcpf].Permissions[key].IsFolderContact;
                                                                ((CalendarPermissionType)cp).IsFolderContactSpecified = true;
                                                                ((CalendarPermissionType)cp).IsFolderOwner = srcPublicFolders[srcpf].Permissions[key].IsFolderOwner;
                                                                ((CalendarPermissionType)cp).IsFolderOwnerSpecified = true;
                                                                ((CalendarPermissionType)cp).IsFolderVisible = srcPublicFolders[srcpf].Permissions[key].IsFolderVisible;
                                                                ((CalendarPermissionType)cp).IsFolderVisibleSpecified = true;
                                                            }
                                                            else
                                                            {
                                                                ((PermissionType)cp).CanCreateItems = srcPublicFolders[srcpf].Permissions[key].CanCreateItems;
                                                                ((PermissionType)cp).CanCreateItemsSpecified = true;
                                                                ((PermissionType)cp).CanCreateSubFolders = srcPublicFolders[srcpf].Permissions[key].CanCreateSubFolders;
                                                                ((PermissionType)cp).CanCreateSubFoldersSpecified = true;
                                                                ((PermissionType)cp).DeleteItems = PermissionActionType.None;
                                                                ((PermissionType)cp).DeleteItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanDeleteOwn)
                                                                    ((PermissionType)cp).DeleteItems = PermissionActionType.Owned;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanDeleteAll)
                                                                    ((PermissionType)cp).DeleteItems = PermissionActionType.All;
                                                                ((PermissionType)cp).EditItems = PermissionActionType.None;
                                                                ((PermissionType)cp).EditItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanEditOwn)
                                                                    ((PermissionType)cp).EditItems = PermissionActionType.Owned;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanEditAll)
                                                                    ((PermissionType)cp).EditItems = PermissionActionType.All;
                                                                ((PermissionType)cp).ReadItems = PermissionReadAccessType.None;
                                                                ((PermissionType)cp).ReadItemsSpecified = true;
                                                                if (srcPublicFolders[srcpf].Permissions[key].CanReadItems)
                                                                    ((PermissionType)cp).ReadItems = PermissionReadAccessType.FullDetails;
                                                                ((PermissionType)cp).IsFolderContact = srcPublicFolders[srcpf].Permissions[key].IsFolderContact;
                                                                ((PermissionType)cp).IsFolderContactSpecified = true;
                                                                ((PermissionType)cp).IsFolderOwner = srcPublicFolders[srcpf].Permissions[key].IsFolderOwner;
                                                                ((PermissionType)cp).IsFolderOwnerSpecified = true;
                                                                ((PermissionType)cp).IsFolderVisible = srcPublicFolders[srcpf].Permissions[key].IsFolderVisible;
                                                                ((PermissionType)cp).IsFolderVisibleSpecified = true;
                                                            }
                                                            break;
                                                    }
                                                    // Only entries with a resolved address or a
                                                    // distinguished user are collected.
                                                    calPerms.Add(cp);
                                                }

                                            }
                                            // The typed-array copy and the per-class assignment
                                            // mirror the root stage. The cast in the foreach
                                            // depends on the list holding only the type chosen for
                                            // this folder class.
                                            if (folderClass == "IPF.Appointment")
                                            {
                                                CalendarPermissionType[] perms = new CalendarPermissionType[calPerms.Count];
                                                int i = 0;
                                                foreach (CalendarPermissionType cptype in calPerms)
                                                {
                                                    perms[i] = cptype;
                                                    i++;
                                                }
                                                ((CalendarFolderType)bfAssistants).PermissionSet.CalendarPermissions = perms;
                                            }
                                            else
                                            {
                                                PermissionType[] perms = new PermissionType[calPerms.Count];
                                                int i = 0;
                                                foreach (PermissionType cptype in calPerms)
                                                {
                                                    perms[i] = cptype;
                                                    i++;
                                                }

                                                switch (folderClass)
                                                {
                                                    case "IPF.Task":
                                                        ((TasksFolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                        break;
                                                    case "IPF.Contact":
                                                        ((ContactsFolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                        break;
                                                    case "IPF.StickyNote":
                                                        ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                        break;
                                                    case "IPF.Journal":
                                                        ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                        break;
                                                    default:
                                                        ((FolderType)bfAssistants).PermissionSet.Permissions = perms;
                                                        break;
                                                }

                                            }
                                        }
                                        // Queued for this pass's request under the shared parent.
                                        hfolders.Add(bfAssistants);

                                    }
                                }

                            }
                        }

                    }

                    // The Folders array is built in hfolders order even when it is empty; only the
                    // count check below decides whether a request goes out.
                    createFolder.Folders = new BaseFolderType[hfolders.Count];
                    hCounter = 0;
                    foreach (BaseFolderType type in hfolders)
                    {
                        createFolder.Folders[hCounter] = type;
                        hCounter++;
                    }
                    // An empty pass sends nothing and, through the loop condition, ends the loop.
                    if (hfolders.Count != 0)
                    {
                        // All folders of this pass go out in one request under the single parent
                        // chosen above.
                        ResponseMessageType[] rms = esExchangeServiceBinding.CreateFolder(createFolder).ResponseMessages.Items;
                        hCounter = 0;
                        // Positional matching as in the first batch. Failures here are not logged,
                        // but a failed folder is remembered and not collected again on a later
                        // pass, so the loop ends even if the server keeps refusing it.
                        foreach (ResponseMessageType rm in rms)
                        {
                            if (rm.ResponseClass == NorraDor.EWSProxy.ResponseClassType.Success)
                            {
                                FolderId newFolderId = new FolderId(((FolderInfoResponseMessageType)rm).Folders[0].FolderId.Id);
                                Utils.DebugLog("Created Folder : " + srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath, false);

                                FolderSync ptemFold = new FolderSync();
                                ptemFold.EWSFolderId = newFolderId;
                                ptemFold.FolderPath = srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath.ToLower();
                                // Adding the created folder under its lower-cased path lets the
                                // next pass find it as a parent, which is how deeper levels are
                                // reached one pass at a time. A duplicate key throws and ends the
                                // sync.
                                dstPublicFolders.Add(srcFolders[hfolders[hCounter].ExtendedProperty[0].Item.ToString()].FolderPath.ToLower(), ptemFold);
                            }
                            else
                            {
                                // The source key from pstEntryID goes into failedKeys, so the test
                                // at the top of the loop skips this folder from now on. Its
                                // subfolders never find their parent and are not created.
                                failedKeys.Add(hfolders[hCounter].ExtendedProperty[0].Item.ToString());
                            }
                            hCounter++;
                        }
                    }
                    // Updated after every pass, including the final one that sends nothing.
                    MainForm.dstFldCount = dstPublicFolders.Count;
                } while (hfolders.Count > 0);

               

            }
            catch (System.Exception ex)
            {
                // The message is logged, and a new exception carrying only that message text is
                // thrown, so the caller gets neither the original exception type nor its stack
                // trace.
                Utils.DebugLog("Error Syncing Public Folder : " + ex.Message, false);
                throw new System.Exception("Error Syncing Public Folder : " + ex.Message);
            }

        }
    }
}
