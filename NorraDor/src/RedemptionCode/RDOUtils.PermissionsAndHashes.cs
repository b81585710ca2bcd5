/*
 * Copies folder access rights read through Redemption onto Exchange Web Services folders, and
 * builds key sets from a folder's item table. Each of the three permission methods walks the same
 * Redemption ACL. Default and anonymous entries become distinguished users, and other entries are
 * resolved to a name through the folder's EWS service. The rights value is then mapped to a named
 * permission level, or to individual flags when it matches none. ProcessPermissions applies the
 * result to a loaded managed-API Folder and saves it only when something changed, while the other
 * two return arrays of proxy permission types and share the name cache in MainForm.exAddressList.
 * The GetFolderHash methods query the item table with ExecSQL into an ADODB recordset and collect
 * column values as Hashtable keys, with a dummy value of 0.
 */
namespace NorraDor.RedemptionCode
{
    using EWSCode;
    using EWSProxy;
    using NorraDor;
    using NorraDor.Utilities;
    using Microsoft.Exchange.WebServices.Data;
    using Redemption;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal partial class RDOUtils
    {
        /// <summary>
        /// Whole rights values that the switch statements below compare for exact equality with an
        /// ACE's Rights. A value equal to none of them falls through to the per-flag mapping in
        /// each default branch.
        /// </summary>
        private const int RoleReviewer = 1025;
        private const int RoleContributor = 1026;
        private const int RoleNoneditingAuthor = 1043;
        private const int RoleAuthor = 1051;
        private const int RoleEditor = 1147;
        private const int RolePublishingAuthor = 1179;
        private const int RolePublishingEditor = 1275;
        private const int RoleOwner = 2043;

        /// <summary>
        /// Brings the EWS folder's permissions in line with the Redemption folder's ACL. Matched
        /// entries are edited field by field, unmatched ones are added, and the folder is saved
        /// once at the end only if anything changed. Errors are logged rather than thrown, so the
        /// caller gets no signal of failure.
        /// </summary>
        internal static void ProcessPermissions(RDOFolder cnCurrentFolder, Folder ewsFolder, bool UseSMTPAddress)
        {
            try
            {
                // Fetches the folder's current state so the comparison below works against what
                // the server already holds.
                ewsFolder.Load();
                // Existing permissions, looked up below by primarySmtpAddress. A match therefore
                // needs the same form of key: the resolved name, or the literal markers "default"
                // and "anonymous" used for distinguished users.
                Dictionary<string, FolderPermission> dictionary = EWSUtils.PermissionToDictionary(ewsFolder);
                // Set when any entry is added or any field differs; it decides whether the single
                // Update call after the loop is made.
                bool flag2 = false;
                foreach (RDOACE rdoace in (IRDOACL)cnCurrentFolder.ACL)
                {
                    // A failure on one ACE, such as an address entry that cannot be read or
                    // resolved, is logged in the catch below and the loop moves on to the next
                    // ACE.
                    try
                    {
                        FolderPermission item = new FolderPermission();
                        // Marks default and anonymous entries, which are kept without any name
                        // resolution.
                        bool flag = false;
                        string primarySmtpAddress = "";
                        if (rdoace.IsDefault || rdoace.IsAnonymous)
                        {
                            flag = true;
                            if (rdoace.IsDefault)
                            {
                                primarySmtpAddress = "default";
                                item.UserId = new UserId(StandardUser.Default);
                            }
                            else
                            {
                                primarySmtpAddress = "anonymous";
                                item.UserId = new UserId(StandardUser.Anonymous);
                            }
                        }
                        else
                        {
                            RDOAddressEntry addressEntry = rdoace.AddressEntry;
                            // UseSMTPAddress picks the lookup string: the entry's SMTP address
                            // when true, its display name otherwise.
                            if (UseSMTPAddress)
                            {
                                primarySmtpAddress = addressEntry.SMTPAddress;
                            }
                            else
                            {
                                primarySmtpAddress = addressEntry.Name;
                            }
                            // A null result means the name did not resolve. That ACE is then
                            // dropped entirely, because neither condition of the check below
                            // holds.
                            primarySmtpAddress = EWSUtils.resolveName(ewsFolder.Service, primarySmtpAddress);
                            if (primarySmtpAddress != null)
                            {
                                item.UserId = new UserId(primarySmtpAddress);
                            }
                        }
                        if (flag || (primarySmtpAddress != null))
                        {
                            // Exact match on the whole rights value. An ACE equal to a named role
                            // gets only PermissionLevel set, and its other FolderPermission fields
                            // keep their constructor values. Any other combination of bits takes
                            // the default branch.
                            switch ((int)rdoace.Rights)
                            {
                                case RoleOwner:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.Owner;
                                    break;

                                case RoleAuthor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.Author;
                                    break;

                                case RoleEditor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.Editor;
                                    break;

                                case RoleContributor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.Contributor;
                                    break;

                                case RoleNoneditingAuthor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.NoneditingAuthor;
                                    break;

                                case RoleReviewer:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.Reviewer;
                                    break;

                                case RolePublishingEditor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.PublishingEditor;
                                    break;

                                case RolePublishingAuthor:
                                    item.PermissionLevel = Microsoft.Exchange.WebServices.Data.FolderPermissionLevel.PublishingAuthor;
                                    break;

                                default:
                                    // Custom rights are copied flag by flag. For example,
                                    // CanReadItems true, CanEditAll false and CanEditOwn true give
                                    // ReadItems FullDetails and EditItems Owned.
                                    item.CanCreateItems = rdoace.CanCreateItems;
                                    item.CanCreateSubFolders = rdoace.CanCreateSubFolders;
                                    item.DeleteItems = PermissionScope.None;
                                    if (rdoace.CanDeleteAll)
                                    {
                                        item.DeleteItems = PermissionScope.All;
                                    }
                                    // This check applies only when delete-all is not set, so when
                                    // both flags are set the result is All. The edit flags below
                                    // follow the same order.
                                    else if (rdoace.CanDeleteOwn)
                                    {
                                        item.DeleteItems = PermissionScope.Owned;
                                    }
                                    item.EditItems = PermissionScope.None;
                                    if (rdoace.CanEditAll)
                                    {
                                        item.EditItems = PermissionScope.All;
                                    }
                                    else if (rdoace.CanEditOwn)
                                    {
                                        item.EditItems = PermissionScope.Owned;
                                    }
                                    // Read access is either None or FullDetails here; no
                                    // intermediate level is produced from the ACE.
                                    item.ReadItems = FolderPermissionReadAccess.None;
                                    if (rdoace.CanReadItems)
                                    {
                                        item.ReadItems = FolderPermissionReadAccess.FullDetails;
                                    }
                                    item.IsFolderContact = rdoace.IsFolderContact;
                                    item.IsFolderOwner = rdoace.IsFolderOwner;
                                    item.IsFolderVisible = rdoace.IsFolderVisible;
                                    item.CanCreateItems = rdoace.CanCreateItems;
                                    break;
                            }
                            // For an existing entry, each field is compared separately and copied
                            // only when it differs. Only a difference sets flag2, so an ACL that
                            // already matches the server leads to no Update call.
                            if (dictionary.ContainsKey(primarySmtpAddress))
                            {
                                if (dictionary[primarySmtpAddress].CanCreateItems != item.CanCreateItems)
                                {
                                    dictionary[primarySmtpAddress].CanCreateItems = item.CanCreateItems;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].CanCreateSubFolders != item.CanCreateSubFolders)
                                {
                                    dictionary[primarySmtpAddress].CanCreateSubFolders = item.CanCreateSubFolders;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].DeleteItems != item.DeleteItems)
                                {
                                    dictionary[primarySmtpAddress].DeleteItems = item.DeleteItems;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].EditItems != item.EditItems)
                                {
                                    dictionary[primarySmtpAddress].EditItems = item.EditItems;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].IsFolderContact != item.IsFolderContact)
                                {
                                    dictionary[primarySmtpAddress].IsFolderContact = item.IsFolderContact;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].IsFolderOwner != item.IsFolderOwner)
                                {
                                    dictionary[primarySmtpAddress].IsFolderOwner = item.IsFolderOwner;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].IsFolderVisible != item.IsFolderVisible)
                                {
                                    dictionary[primarySmtpAddress].IsFolderVisible = item.IsFolderVisible;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].PermissionLevel != item.PermissionLevel)
                                {
                                    dictionary[primarySmtpAddress].PermissionLevel = item.PermissionLevel;
                                    flag2 = true;
                                }
                                if (dictionary[primarySmtpAddress].ReadItems != item.ReadItems)
                                {
                                    dictionary[primarySmtpAddress].ReadItems = item.ReadItems;
                                    flag2 = true;
                                }
                                if ((object)dictionary[primarySmtpAddress].UserId != (object)item.UserId)
                                {
                                    dictionary[primarySmtpAddress].UserId = item.UserId;
                                    flag2 = true;
                                }
                            }
                            else
                            {
                                // No existing entry under this key, so the new permission is
                                // appended and the folder counts as changed.
                                ewsFolder.Permissions.Add(item);
                                flag2 = true;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Utils.DebugLog("Problems processing ACE  " + exception.Message, false);
                    }
                }
                // All edits and additions are sent in one Update after every ACE has been
                // processed, rather than once per entry.
                if (flag2)
                {
                    ewsFolder.Update();
                    Utils.DebugLog("Updating Folder", false);
                }
                dictionary = null;
                ewsFolder = null;
                GC.Collect();
            }
            catch (Exception exception2)
            {
                // Reached if Load, building the dictionary or Update throws. The error is only
                // logged and no further work is done for this folder.
                Utils.DebugLog("Problems processing permissions " + exception2.Message, false);
            }
        }

        /// <summary>
        /// Builds an array of proxy PermissionType entries from the Redemption ACL for use with the
        /// generated EWS proxy classes. Names are resolved through a cache shared with
        /// ProcessCalendarFolderPermissions, and nothing is written to the server here.
        /// </summary>
        internal static PermissionType[] ProcessFolderPermissions(RDOFolder cnCurrentFolder, Folder ewsFolder, bool UseSMTPAddress)
        {
            // Sized to the full ACL count, but num advances only for kept entries, so slots for
            // skipped or failed ACEs stay null at the end. Example: five ACEs with one unresolved
            // name fill indices 0 to 3 and leave index 4 null.
            PermissionType[] typeArray = new PermissionType[cnCurrentFolder.ACL.Count];
            int num = 0;
            try
            {
                foreach (RDOACE rdoace in (IRDOACL)cnCurrentFolder.ACL)
                {
                    try
                    {
                        PermissionType type = new PermissionType();
                        bool flag = false;
                        string primarySmtpAddress = "";
                        // Attached before the branch so default and anonymous entries carry it
                        // too. Those entries fill only the distinguished-user fields, and resolved
                        // entries fill only PrimarySmtpAddress.
                        UserIdType type2 = new UserIdType();
                        type.UserId = type2;
                        if (rdoace.IsDefault || rdoace.IsAnonymous)
                        {
                            flag = true;
                            if (rdoace.IsDefault)
                            {
                                primarySmtpAddress = "default";
                                // With the Specified pattern of XML-serialized proxy classes,
                                // DistinguishedUser is written only when this flag is true.
                                type2.DistinguishedUserSpecified = true;
                                type2.DistinguishedUser = DistinguishedUserType.Default;
                            }
                            else
                            {
                                primarySmtpAddress = "anonymous";
                                type2.DistinguishedUserSpecified = true;
                                type2.DistinguishedUser = DistinguishedUserType.Anonymous;
                            }
                        }
                        else
                        {
                            RDOAddressEntry addressEntry = rdoace.AddressEntry;
                            if (UseSMTPAddress)
                            {
                                primarySmtpAddress = addressEntry.SMTPAddress;
                            }
                            else
                            {
                                primarySmtpAddress = addressEntry.Name;
                            }
                            // The raw name or address is kept as the cache key, since
                            // primarySmtpAddress is overwritten by the resolved value.
                            string key = primarySmtpAddress;
                            // Cache hits skip the call to the server. Because the dictionary is
                            // static on MainForm, results carry over between folders and between
                            // this method and the calendar version.
                            if (MainForm.exAddressList.ContainsKey(key))
                            {
                                primarySmtpAddress = MainForm.exAddressList[key];
                            }
                            else if (UseSMTPAddress)
                            {
                                primarySmtpAddress = EWSUtils.resolveNameSMTP(ewsFolder.Service, primarySmtpAddress);
                            }
                            else
                            {
                                primarySmtpAddress = EWSUtils.resolveName(ewsFolder.Service, primarySmtpAddress);
                            }
                            if (primarySmtpAddress != null)
                            {
                                // Only successful resolutions are cached. A name that fails is not
                                // stored and is resolved again each time it appears in a later ACE
                                // or folder. The ContainsKey check keeps the cache-hit path from
                                // adding a duplicate key.
                                if (!MainForm.exAddressList.ContainsKey(key))
                                {
                                    MainForm.exAddressList.Add(key, primarySmtpAddress);
                                }
                                type2.PrimarySmtpAddress = primarySmtpAddress;
                                type.UserId = type2;
                            }
                        }
                        if (flag || (primarySmtpAddress != null))
                        {
                            // Same mapping as in ProcessPermissions, here onto
                            // PermissionLevelType. Named roles set only PermissionLevel, and the
                            // flag fields stay at their defaults.
                            switch ((int)rdoace.Rights)
                            {
                                case RoleOwner:
                                    type.PermissionLevel = PermissionLevelType.Owner;
                                    break;

                                case RoleAuthor:
                                    type.PermissionLevel = PermissionLevelType.Author;
                                    break;

                                case RoleEditor:
                                    type.PermissionLevel = PermissionLevelType.Editor;
                                    break;

                                case RoleContributor:
                                    type.PermissionLevel = PermissionLevelType.Contributor;
                                    break;

                                case RoleNoneditingAuthor:
                                    type.PermissionLevel = PermissionLevelType.NoneditingAuthor;
                                    break;

                                case RoleReviewer:
                                    type.PermissionLevel = PermissionLevelType.Reviewer;
                                    break;

                                case RolePublishingEditor:
                                    type.PermissionLevel = PermissionLevelType.PublishingEditor;
                                    break;

                                case RolePublishingAuthor:
                                    type.PermissionLevel = PermissionLevelType.PublishingAuthor;
                                    break;

                                default:
                                    // Custom rights path. Each delete and edit scope is None,
                                    // Owned or All, and read access is None or FullDetails.
                                    type.CanCreateItems = rdoace.CanCreateItems;
                                    type.CanCreateSubFolders = rdoace.CanCreateSubFolders;
                                    type.DeleteItems = PermissionActionType.None;
                                    if (rdoace.CanDeleteAll)
                                    {
                                        type.DeleteItems = PermissionActionType.All;
                                    }
                                    // This check applies only when delete-all is not set, so when
                                    // both flags are set the result is All. The edit flags below
                                    // follow the same order.
                                    else if (rdoace.CanDeleteOwn)
                                    {
                                        type.DeleteItems = PermissionActionType.Owned;
                                    }
                                    type.EditItems = PermissionActionType.None;
                                    if (rdoace.CanEditAll)
                                    {
                                        type.EditItems = PermissionActionType.All;
                                    }
                                    else if (rdoace.CanEditOwn)
                                    {
                                        type.EditItems = PermissionActionType.Owned;
                                    }
                                    type.ReadItems = PermissionReadAccessType.None;
                                    if (rdoace.CanReadItems)
                                    {
                                        type.ReadItems = PermissionReadAccessType.FullDetails;
                                    }
                                    type.IsFolderContact = rdoace.IsFolderContact;
                                    type.IsFolderOwner = rdoace.IsFolderOwner;
                                    type.IsFolderVisible = rdoace.IsFolderVisible;
                                    type.CanCreateItems = rdoace.CanCreateItems;
                                    break;
                            }
                            // Written at the next free slot, so kept entries stay contiguous from
                            // index 0 in ACL order.
                            typeArray[num] = type;
                            num++;
                        }
                    }
                    catch (Exception exception)
                    {
                        // The failed ACE is logged and its slot is not used, which adds one more
                        // trailing null.
                        Utils.DebugLog("Problems processing ACE  " + exception.Message, false);
                    }
                }
                ewsFolder = null;
                GC.Collect();
            }
            catch (Exception exception2)
            {
                // The array is still returned below with whatever entries were filled before the
                // failure.
                Utils.DebugLog("Problems processing permissions " + exception2.Message, false);
            }
            return typeArray;
        }

        /// <summary>
        /// Calendar counterpart of ProcessFolderPermissions. It follows the same resolution,
        /// caching and array-filling rules, but produces CalendarPermissionType entries with
        /// CalendarPermissionLevel and calendar read-access values.
        /// </summary>
        internal static CalendarPermissionType[] ProcessCalendarFolderPermissions(RDOFolder cnCurrentFolder, Folder ewsFolder, bool UseSMTPAddress)
        {
            // As in ProcessFolderPermissions, unfilled slots for dropped or failed ACEs remain
            // null at the end of the returned array.
            CalendarPermissionType[] typeArray = new CalendarPermissionType[cnCurrentFolder.ACL.Count];
            int num = 0;
            try
            {
                foreach (RDOACE rdoace in (IRDOACL)cnCurrentFolder.ACL)
                {
                    try
                    {
                        CalendarPermissionType type = new CalendarPermissionType();
                        bool flag = false;
                        string primarySmtpAddress = "";
                        UserIdType type2 = new UserIdType();
                        type.UserId = type2;
                        if (rdoace.IsDefault || rdoace.IsAnonymous)
                        {
                            flag = true;
                            if (rdoace.IsDefault)
                            {
                                primarySmtpAddress = "default";
                                type2.DistinguishedUserSpecified = true;
                                type2.DistinguishedUser = DistinguishedUserType.Default;
                            }
                            else
                            {
                                primarySmtpAddress = "anonymous";
                                type2.DistinguishedUserSpecified = true;
                                type2.DistinguishedUser = DistinguishedUserType.Anonymous;
                            }
                        }
                        else
                        {
                            RDOAddressEntry addressEntry = rdoace.AddressEntry;
                            if (UseSMTPAddress)
                            {
                                primarySmtpAddress = addressEntry.SMTPAddress;
                            }
                            else
                            {
                                primarySmtpAddress = addressEntry.Name;
                            }
                            string key = primarySmtpAddress;
                            // Same shared cache as ProcessFolderPermissions, so a name resolved
                            // for a mail folder is reused here without another server call.
                            if (MainForm.exAddressList.ContainsKey(key))
                            {
                                primarySmtpAddress = MainForm.exAddressList[key];
                            }
                            else if (UseSMTPAddress)
                            {
                                primarySmtpAddress = EWSUtils.resolveNameSMTP(ewsFolder.Service, primarySmtpAddress);
                            }
                            else
                            {
                                primarySmtpAddress = EWSUtils.resolveName(ewsFolder.Service, primarySmtpAddress);
                            }
                            if (primarySmtpAddress != null)
                            {
                                if (!MainForm.exAddressList.ContainsKey(key))
                                {
                                    MainForm.exAddressList.Add(key, primarySmtpAddress);
                                }
                                type2.PrimarySmtpAddress = primarySmtpAddress;
                                type.UserId = type2;
                            }
                        }
                        if (flag || (primarySmtpAddress != null))
                        {
                            // Same exact-match mapping of rights values, onto
                            // CalendarPermissionLevelType.
                            switch ((int)rdoace.Rights)
                            {
                                case RoleOwner:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.Owner;
                                    break;

                                case RoleAuthor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.Author;
                                    break;

                                case RoleEditor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.Editor;
                                    break;

                                case RoleContributor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.Contributor;
                                    break;

                                case RoleNoneditingAuthor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.NoneditingAuthor;
                                    break;

                                case RoleReviewer:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.Reviewer;
                                    break;

                                case RolePublishingEditor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.PublishingEditor;
                                    break;

                                case RolePublishingAuthor:
                                    type.CalendarPermissionLevel = CalendarPermissionLevelType.PublishingAuthor;
                                    break;

                                default:
                                    type.CanCreateItems = rdoace.CanCreateItems;
                                    type.CanCreateSubFolders = rdoace.CanCreateSubFolders;
                                    type.DeleteItems = PermissionActionType.None;
                                    // Example: an ACE with both CanDeleteAll and CanDeleteOwn true
                                    // gets All, because All is tested first. With only
                                    // CanDeleteOwn true it gets Owned, and with neither it stays
                                    // None. Edit scope works the same way.
                                    if (rdoace.CanDeleteAll)
                                    {
                                        type.DeleteItems = PermissionActionType.All;
                                    }
                                    else if (rdoace.CanDeleteOwn)
                                    {
                                        type.DeleteItems = PermissionActionType.Owned;
                                    }
                                    type.EditItems = PermissionActionType.None;
                                    if (rdoace.CanEditAll)
                                    {
                                        type.EditItems = PermissionActionType.All;
                                    }
                                    else if (rdoace.CanEditOwn)
                                    {
                                        type.EditItems = PermissionActionType.Owned;
                                    }
                                    // Only None or FullDetails is produced. No other calendar
                                    // read-access value is derived from the ACE.
                                    type.ReadItems = CalendarPermissionReadAccessType.None;
                                    if (rdoace.CanReadItems)
                                    {
                                        type.ReadItems = CalendarPermissionReadAccessType.FullDetails;
                                    }
                                    type.IsFolderContact = rdoace.IsFolderContact;
                                    type.IsFolderOwner = rdoace.IsFolderOwner;
                                    type.IsFolderVisible = rdoace.IsFolderVisible;
                                    type.CanCreateItems = rdoace.CanCreateItems;
                                    break;
                            }
                            // Kept entries are packed from index 0 in ACL order, exactly as in the
                            // non-calendar version.
                            typeArray[num] = type;
                            num++;
                        }
                    }
                    catch (Exception exception)
                    {
                        Utils.DebugLog("Problems processing ACE  " + exception.Message, false);
                    }
                }
                ewsFolder = null;
                GC.Collect();
            }
            catch (Exception exception2)
            {
                Utils.DebugLog("Problems processing permissions " + exception2.Message, false);
            }
            return typeArray;
        }

        /// <summary>
        /// Returns the set of values of one item-table column for every item in the folder, as
        /// Hashtable keys. Rows whose value is null, or whose Add throws, are left out.
        /// </summary>
        internal static Hashtable GetFolderHash(RDOFolder rdRDOFolder)
        {
            Hashtable hashtable = new Hashtable();
            // ExecSQL runs a SQL-style query over the folder's item table and returns an ADODB
            // Recordset. The single column is named by its property-tag URL.
            var adoR = (ADODB.Recordset) rdRDOFolder.Items.MAPITable.ExecSQL(
                $"Select \"http://schemas.microsoft.com/mapi/proptag/0x65E00102\" from Items");
            // MoveNext sits outside the try, so a row that throws is still passed over and the
            // loop cannot stall on it.
            while (!adoR.EOF)
            {
                try
                {
                    var entryId = adoR.Fields[0].Value;
                    // Hashtable.Add throws on a duplicate key. The empty catch swallows that, so
                    // the first occurrence is kept and later duplicates are silently skipped.
                    if (entryId != null)
                        hashtable.Add(entryId, 0);
                }
                catch
                {
                }
                adoR.MoveNext();
            }
            adoR = null;
            return hashtable;
        }

        /// <summary>
        /// Reads two property columns in one pass and returns two sets in a list. Index 0 holds the
        /// values read into entryId and index 1 the values read into searchKey.
        /// </summary>
        internal static List<Hashtable> GetFolderHashOp(RDOFolder rdRDOFolder)
        {
            var listHastables = new List<Hashtable>();
            Hashtable entryhashtable = new Hashtable();
            Hashtable encodedhashtable = new Hashtable();
            // Both columns are requested in one query so the table is walked only once for both
            // sets.
            var adoR = (ADODB.Recordset) rdRDOFolder.Items.MAPITable.ExecSQL(
                $"Select \"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\" from Items");
            while (!adoR.EOF)
            {
                try
                {
                    // Fields are looked up by name, and the name includes the double quotes
                    // exactly as written in the query's select list.
                    var entryId = adoR.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value;
                    // Null, empty and already-present values are filtered before Add. Each set is
                    // checked separately, so a row can contribute to one set but not the other.
                    if (entryId != null && entryId != "" && !entryhashtable.ContainsKey(entryId))
                        entryhashtable.Add(entryId, 0);

                    var searchKey = adoR.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value;
                    if (searchKey != null && searchKey != "" && !encodedhashtable.ContainsKey(searchKey))
                        encodedhashtable.Add(searchKey, 0);
                }
                catch
                {
                }
                adoR.MoveNext();
            }
            adoR = null;
            // Callers depend on this order: the entryId set first, then the searchKey set.
            listHastables.Add(entryhashtable);
            listHastables.Add(encodedhashtable);
            return listHastables;
        }

        /// <summary>
        /// Like GetFolderHashOp, but the second set holds an int built from each item's searchKey,
        /// subject and received time rather than the raw searchKey. Index 0 is the entryId set and
        /// index 1 the combined-hash set.
        /// </summary>
        internal static List<Hashtable> GetFolderHashDup(RDOFolder rdRDOFolder)
        {
            var listHashtables = new List<Hashtable>();
            Hashtable entryHashtable = new Hashtable();
            Hashtable encodedHashtable = new Hashtable();
            var adoR = (ADODB.Recordset) rdRDOFolder.Items.MAPITable.ExecSQL(
                $"Select \"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject from Items");
            while (!adoR.EOF)
            {
                try
                {
                    // Read by position: column 0 is the first property in the select list, and
                    // column 1 further down is the second.
                    var entryId = adoR.Fields[0].Value;
                    if (entryId != null && entryId != "" && !entryHashtable.ContainsKey(entryId))
                        entryHashtable.Add(entryId, 0);
                    // Stays empty when Subject is null or not a string, so such items still
                    // contribute a key built from the other parts.
                    var subject = "";
                    if (adoR.Fields["Subject"].Value != null)
                    {
                        object oSubject = adoR.Fields["Subject"].Value;
                        if (oSubject is string)
                            subject = (string) oSubject;
                    }
                    // DateTime.ToString() uses the current culture, so the same time can give
                    // different text, and a different hash, under another culture setting.
                    var receivedTime = "";
                    if (adoR.Fields["ReceivedTime"].Value != null)
                    {
                        object oReceivedTime = adoR.Fields["ReceivedTime"].Value;
                        if (oReceivedTime is DateTime)
                            receivedTime = ((DateTime) oReceivedTime).ToString();
                    }
                    var searchKey = adoR.Fields[1].Value;
                    // The parts are joined with no separator before hashing. For example,
                    // searchKey text "AB" with subject "C" gives the same string, and the same
                    // hash, as "A" with "BC" when receivedTime is empty. string.GetHashCode should
                    // only be compared with values computed the same way in the same process.
                    var hash = (searchKey + subject + receivedTime).GetHashCode();
                    // The hash is computed first, but rows with a null searchKey are not added.
                    // Keys are ints, so different items whose combined strings hash alike collapse
                    // into one key.
                    if (searchKey != null && !encodedHashtable.ContainsKey(hash))
                        encodedHashtable.Add(hash, 0);
                }
                catch
                {
                }
                adoR.MoveNext();
            }
            adoR = null;
            // Order matters to callers: the entryId set at index 0, the combined-hash set at index
            // 1.
            listHashtables.Add(entryHashtable);
            listHashtables.Add(encodedHashtable);
            return listHashtables;
        }
    }
}
