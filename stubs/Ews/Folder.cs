// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): folders and folder permissions,
// backed by LocalStore folders (StoreFolder) and their permission lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LocalStore;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A folder or item: the store entry it reads and writes, and the store that holds it (null until saved).</summary>
    public abstract class ServiceObject
    {
        internal ExchangeService svc;
        internal Store store;
        internal StoreEntry e;

        public ExchangeService Service { get { return svc; } }

        internal object Get(PropertyDefinitionBase p)
        {
            var x = p as ExtendedPropertyDefinition;
            object v = x != null && x.Tag.HasValue ? Computed(x.Tag.Value) : null;
            return v ?? (x == null ? Named(p.Key) : e.Get(p.Key));
        }

        internal virtual object Named(string name) { return e.Get(name); }
        internal virtual object Computed(int tag) { return null; }

        internal static byte[] Bytes(string hex)
        {
            var b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            return b;
        }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            object v = Get(propertyDefinition);
            propertyValue = v == null ? default(T) : v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            return v != null;
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value) { e.Set(extendedPropertyDefinition.Key, value); }

        internal void Require()
        {
            if (store == null) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
        }
    }

    public class Folder : ServiceObject
    {
        FolderPermissionCollection permissions;

        public Folder(ExchangeService service) { svc = service; e = new StoreFolder(); }
        internal StoreFolder F { get { return (StoreFolder)e; } }

        internal static Folder Wrap(ExchangeService service, Store st, StoreFolder f)
        {
            string c = f.Class ?? "";
            Folder r = c.StartsWith("IPF.Appointment") ? new CalendarFolder(service) : c.StartsWith("IPF.Contact") ? new ContactsFolder(service)
                : c.StartsWith("IPF.Task") ? new TasksFolder(service) : new Folder(service);
            r.store = st; r.e = f;
            return r;
        }

        public static Folder Bind(ExchangeService service, FolderId id) { return Bind(service, id, null); }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            Store st;
            StoreFolder f = service.Resolve(id, out st);
            return Wrap(service, st, f);
        }

        public FolderId Id { get { return store == null ? null : new FolderId(e.Id); } }

        /// <summary>The parent folder; a store root is its own parent.</summary>
        public FolderId ParentFolderId { get { return store == null ? null : new FolderId((F.Parent ?? F).Id); } }

        /// <summary>A store root has no name of its own and shows as "Top of Information Store".</summary>
        public string DisplayName
        {
            get { return F.Parent == null && store != null && string.IsNullOrEmpty(F.Name) ? "Top of Information Store" : F.Name; }
            set { F.Name = value; }
        }

        public string FolderClass { get { return F.Class; } set { F.Class = value; } }
        public int TotalCount { get { return F.Items.Count; } }
        public int ChildFolderCount { get { return F.Folders.Count; } }

        public FolderPermissionCollection Permissions
        {
            get { return permissions ?? (permissions = new FolderPermissionCollection(F.Permissions.Select(p => new FolderPermission(p)))); }
        }

        internal override object Named(string name)
        {
            switch (name)
            {
                case "DisplayName": return DisplayName;
                case "FolderClass": return FolderClass;
                case "TotalCount": return TotalCount;
                case "ChildFolderCount": return ChildFolderCount;
                default: return base.Named(name);
            }
        }

        /// <summary>MAPI properties the server computes: entry id, source key, folder path (separated by U+FFFE, relative to the
        /// store root), folder type, sizes, counts, name, class.</summary>
        internal override object Computed(int tag)
        {
            switch (tag)
            {
                case 0x0FFF: return store == null ? null : Bytes(e.Id);
                case 0x65E0: return e.Get(ExtendedPropertyDefinition.TagKey(tag, MapiPropertyType.Binary)) ?? (store == null ? null : Bytes(e.Id));
                case 0x66B5: return store == null || F.Parent == null ? null : F.Path.Replace('\\', '\uFFFE');
                case 0x3601: return 1;
                case 0x3602: return TotalCount;
                case 0x0E08: return F.Items.Sum(i => (long)i.SizeOf());
                case 0x669B: return 0L;
                case 0x6640: return 0;
                case 0x3001: return DisplayName;
                case 0x3613: return FolderClass;
                default: return null;
            }
        }

        public void Load() { Load(null); }

        /// <summary>Reads the folder again from the store, dropping unsaved permission changes.</summary>
        public void Load(PropertySet propertySet)
        {
            Require();
            Store st;
            e = svc.Resolve(Id, out st);
            store = st;
            permissions = null;
        }

        /// <summary>Creates the folder under the given parent; a sibling with the same name is an error, as on the server.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (store != null) throw new ServiceLocalException("This operation can't be performed because this service object already has an ID.");
            Store st;
            StoreFolder p = svc.Resolve(parentFolderId, out st);
            if (p.Child(F.Name) != null) throw new ServiceResponseException("A folder with the specified name already exists.");
            if (F.Class == null) F.Class = "IPF.Note";
            F.Parent = p; F.Store = st;
            p.Folders.Add(F);
            store = st;
            Update();
        }

        public void Update()
        {
            Require();
            if (permissions != null) { F.Permissions.Clear(); F.Permissions.AddRange(permissions.Select(p => p.ToStore())); }
            store.Save();
        }

        /// <summary>Removes the folder and everything in it from the store.</summary>
        public void Delete(DeleteMode deleteMode)
        {
            Require();
            if (F.Parent == null) throw new ServiceResponseException("Distinguished folders cannot be deleted.");
            F.Parent.Folders.Remove(F);
            store.Save();
        }

        public FindFoldersResults FindFolders(FolderView view) { return svc.FindFolders(Id, null, view); }
        public FindFoldersResults FindFolders(SearchFilter searchFilter, FolderView view) { return svc.FindFolders(Id, searchFilter, view); }
        public FindItemsResults<Item> FindItems(ItemView view) { return svc.FindItems(Id, view); }
        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view) { return svc.FindItems(Id, searchFilter, view); }
        public FindItemsResults<Item> FindItems(string queryString, ItemView view) { return svc.FindItems(Id, queryString, view); }
    }

    public class CalendarFolder : Folder { public CalendarFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Appointment"; } }
    public class ContactsFolder : Folder { public ContactsFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Contact"; } }
    public class TasksFolder : Folder { public TasksFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Task"; } }

    public enum StandardUser { Default, Anonymous }
    public enum FolderPermissionLevel { None, Owner, PublishingEditor, Editor, PublishingAuthor, Author, NoneditingAuthor, Reviewer, Contributor, Custom }
    public enum PermissionScope { None, Owned, All }
    public enum FolderPermissionReadAccess { None, FullDetails }

    public class UserId
    {
        public UserId(string primarySmtpAddress) { PrimarySmtpAddress = primarySmtpAddress; }
        public UserId(StandardUser standardUser) { StandardUser = standardUser; }
        public string PrimarySmtpAddress { get; private set; }
        public StandardUser? StandardUser { get; private set; }
    }

    public class FolderPermissionCollection : List<FolderPermission>
    {
        internal FolderPermissionCollection(IEnumerable<FolderPermission> items) : base(items) { }
    }

    /// <summary>One access-list entry. Rights are the MAPI rights bits, stored with the level name in StoreFolder.Permissions
    /// (User = "Default", "Anonymous" or the SMTP address).</summary>
    public class FolderPermission
    {
        const int Read = 0x1, Create = 0x2, EditOwn = 0x8, DeleteOwn = 0x10, EditAll = 0x20, DeleteAll = 0x40, SubFolders = 0x80, Owner = 0x100, Contact = 0x200, Visible = 0x400;
        static readonly Dictionary<FolderPermissionLevel, int> roles = new Dictionary<FolderPermissionLevel, int>
        {
            { FolderPermissionLevel.None, Visible }, { FolderPermissionLevel.Owner, 0x7FB }, { FolderPermissionLevel.PublishingEditor, 0x4FB },
            { FolderPermissionLevel.Editor, 0x47B }, { FolderPermissionLevel.PublishingAuthor, 0x49B }, { FolderPermissionLevel.Author, 0x41B },
            { FolderPermissionLevel.NoneditingAuthor, 0x413 }, { FolderPermissionLevel.Reviewer, 0x401 }, { FolderPermissionLevel.Contributor, 0x402 },
        };
        int rights = Visible;
        FolderPermissionLevel level;

        public FolderPermission() { }

        internal FolderPermission(StorePermission p)
        {
            StandardUser s;
            UserId = Enum.TryParse(p.User, true, out s) ? new UserId(s) : new UserId(p.User);
            rights = p.Rights;
            if (!Enum.TryParse(p.Level, true, out level)) Match();
        }

        internal StorePermission ToStore()
        {
            return new StorePermission { User = UserId.StandardUser.HasValue ? UserId.StandardUser.ToString() : UserId.PrimarySmtpAddress, Level = level.ToString(), Rights = rights };
        }

        void Match() { level = roles.Where(r => r.Value == rights).Select(r => (FolderPermissionLevel?)r.Key).FirstOrDefault() ?? FolderPermissionLevel.Custom; }
        bool Has(int bit) { return (rights & bit) != 0; }
        void Set(int bit, bool on) { rights = on ? rights | bit : rights & ~bit; Match(); }
        PermissionScope Scope(int all, int own) { return Has(all) ? PermissionScope.All : Has(own) ? PermissionScope.Owned : PermissionScope.None; }
        void Scope(int all, int own, PermissionScope? s) { rights &= ~(all | own); Set(s == PermissionScope.All ? all | own : s == PermissionScope.Owned ? own : 0, true); }

        public UserId UserId { get; set; }

        public FolderPermissionLevel PermissionLevel
        {
            get { return level; }
            set { level = value; int r; if (roles.TryGetValue(value, out r)) rights = r; }
        }

        public FolderPermissionReadAccess? ReadItems { get { return Has(Read) ? FolderPermissionReadAccess.FullDetails : FolderPermissionReadAccess.None; } set { Set(Read, value == FolderPermissionReadAccess.FullDetails); } }
        public PermissionScope? EditItems { get { return Scope(EditAll, EditOwn); } set { Scope(EditAll, EditOwn, value); } }
        public PermissionScope? DeleteItems { get { return Scope(DeleteAll, DeleteOwn); } set { Scope(DeleteAll, DeleteOwn, value); } }
        public bool? CanCreateItems { get { return Has(Create); } set { Set(Create, value == true); } }
        public bool? CanCreateSubFolders { get { return Has(SubFolders); } set { Set(SubFolders, value == true); } }
        public bool? IsFolderOwner { get { return Has(Owner); } set { Set(Owner, value == true); } }
        public bool? IsFolderContact { get { return Has(Contact); } set { Set(Contact, value == true); } }
        public bool? IsFolderVisible { get { return Has(Visible); } set { Set(Visible, value == true); } }
    }
}
