// Stand-in for Redemption (RDO, the Extended MAPI object library): folders, items, recipients, attachments, address entries
// and folder ACLs, kept in LocalStore stores. MAPI properties are StoreEntry props named by their property URL
// ("http://schemas.microsoft.com/mapi/proptag/0x0037001F"); common ones share the names the EWS stand-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LocalStore;

namespace Redemption
{
    public enum rdoSaveAsType { olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7, olICal = 8, olMSGUnicode = 9, olRFC822 = 1024 }
    /// <summary>Same values as rdoSaveAsType (the callers use both names).</summary>
    public enum rdSaveAsType { olTXT = 0, olRTF = 1, olTemplate = 2, olMSG = 3, olDoc = 4, olHTML = 5, olVCard = 6, olVCal = 7, olICal = 8, olMSGUnicode = 9, olRFC822 = 1024 }
    public enum rdoAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    public enum rdoDefaultFolders { olFolderDeletedItems = 3 }
    public enum rdoAccessRights
    {
        ROLE_REVIEWER = 1025, ROLE_CONTRIBUTOR = 1026, ROLE_NONEDITING_AUTHOR = 1043, ROLE_AUTHOR = 1051,
        ROLE_EDITOR = 1147, ROLE_PUBLISH_AUTHOR = 1179, ROLE_PUBLISH_EDITOR = 1275, ROLE_OWNER = 2043
    }

    /// <summary>Indexed property access: obj.Fields[tag or URL].</summary>
    public class RDOFields
    {
        readonly RDOObject o;
        internal RDOFields(RDOObject owner) { o = owner; }
        public object this[object tag] { get { return o.get_Fields(tag); } set { o.set_Fields(tag, value); } }
    }

    /// <summary>Base of every object with MAPI properties backed by a StoreEntry.</summary>
    public abstract class RDOObject
    {
        internal const string TagUrl = "http://schemas.microsoft.com/mapi/proptag/0x";
        internal StoreEntry E;
        internal RDOSession Sess;

        // Properties kept under the names the EWS stand-in uses (full tag -> name; looked up by property id).
        static readonly Dictionary<int, string> aliases = new Dictionary<int, string>
        {
            { 0x0037001F, "Subject" }, { 0x1000001F, "Body" }, { 0x0E060040, "DateTimeReceived" }, { 0x00390040, "DateTimeSent" }, { 0x0E080003, "Size" },
            { 0x1035001F, "InternetMessageId" }, { 0x0C1F001F, "From" }, { 0x3001001F, "DisplayName" }, { 0x3003001F, "EmailAddress" }, { 0x30080040, "LastModifiedTime" }
        };
        static string Alias(int tag) { return aliases.Where(a => (uint)a.Key >> 16 == (uint)tag >> 16).Select(a => a.Value).FirstOrDefault(); }

        /// <summary>Writes the object's store (or file) after a change.</summary>
        internal abstract void Persist();

        public RDOFields Fields { get { return new RDOFields(this); } }
        /// <summary>Property value; binary values come as an array of boxed bytes.</summary>
        public dynamic get_Fields(object tag)
        {
            string key = Key(tag);
            object v = Read(key);
            if ((TagOf(key) & 0xFFFF) == 0x0102 && v is string) v = Bytes((string)v) ?? v;
            return v is byte[] ? ((byte[])v).Cast<object>().ToArray() : v;
        }
        public void set_Fields(object tag, object value) { Write(Key(tag), value is object[] ? ((object[])value).Select(Convert.ToByte).ToArray() : value); }
        public virtual string EntryID { get { return E.Id; } }
        public RDOSession Session { get { return Sess; } }

        /// <summary>Property URL for an int tag, "0x..." or a URL (quotes allowed); string types 001E/101E become 001F/101F.</summary>
        internal static string Key(object tag)
        {
            string s = tag as string;
            if (s == null) return TagUrl + Norm(Convert.ToInt32(tag)).ToString("X8");
            s = s.Trim('"');
            string h = s.StartsWith(TagUrl, StringComparison.OrdinalIgnoreCase) ? s.Substring(TagUrl.Length) : s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : null;
            int t;
            return h != null && int.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out t) ? TagUrl + Norm(t).ToString("X8") : s;
        }
        static int Norm(int t) { return (t & 0xFFF) == 0x01E ? t + 1 : t; }
        internal static int TagOf(string key)
        {
            int t;
            return key.StartsWith(TagUrl) && int.TryParse(key.Substring(TagUrl.Length), System.Globalization.NumberStyles.HexNumber, null, out t) ? t : 0;
        }

        internal static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
        internal static byte[] Bytes(string hex)
        {
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit)) return null;
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>Values the object computes rather than stores (entry id, class, size, ...); null when stored.</summary>
        internal virtual object Computed(int id) { return id == 0x0FFF ? EntryID : null; }

        internal object Read(string key)
        {
            int tag = TagOf(key), id = (int)((uint)tag >> 16);
            object v = tag == 0 ? null : Computed(id);
            return v ?? E.Get((tag != 0 ? Alias(tag) : null) ?? key);
        }

        internal virtual void Write(string key, object value)
        {
            int tag = TagOf(key), id = (int)((uint)tag >> 16);
            if (id == 0x001A || id == 0x3613) { E.Class = value as string; return; }
            if ((tag & 0xFFFF) == 0x0102 && value is string) value = Bytes((string)value) ?? value;
            E.Set((tag != 0 ? Alias(tag) : null) ?? key, value);
        }

        internal string Str(int tag) { object v = Read(Key(tag)); return v is byte[] ? Hex((byte[])v) : v as string; }

        /// <summary>Value of a MAPITable column (property URL, EntryID or a named column such as Subject); binary as hex.</summary>
        internal object Cell(string name) { object v = Column(name); return v is byte[] ? Hex((byte[])v) : v; }
        internal virtual object Column(string name)
        {
            switch (name.Trim('"').ToLowerInvariant())
            {
                case "entryid": return EntryID;
                case "subject": return Read(Key(0x0037001F));
                case "body": return Read(Key(0x1000001F));
                case "receivedtime": return Read(Key(0x0E060040));
                case "lastmodificationtime": return Read(Key(0x30080040));
                case "size": return Read(Key(0x0E080003));
                case "fullname": case "name": return Read(Key(0x3001001F));
                case "messageclass": return Read(Key(0x001A001F));
                default: return Read(Key(name));
            }
        }

        /// <summary>Property URLs this object holds (for "Select *").</summary>
        internal IEnumerable<string> PropNames()
        {
            return E.Props.Select(p => aliases.Where(a => a.Value == p.Name).Select(a => TagUrl + a.Key.ToString("X8")).FirstOrDefault() ?? p.Name).Where(n => n.StartsWith("http:"));
        }
    }

    public class RDOStore
    {
        internal Store S;
        internal RDOSession Sess;
        internal RDOStore(Store s, RDOSession session) { S = s; Sess = session; }
        public string Name { get { return S.DisplayName; } }
        /// <summary>The store's file path, hex encoded.</summary>
        public string EntryID { get { return RDOObject.Hex(System.Text.Encoding.UTF8.GetBytes(S.FilePath)); } }
        public RDOFolder GetFolderFromID(string entryID) { return new RDOFolder(S, S.FindFolder(entryID) ?? throw new ArgumentException("MAPI_E_NOT_FOUND: folder " + entryID), Sess); }
        public RDOFolder RootFolder { get { return new RDOFolder(S, S.Root, Sess); } }
        public RDOFolder IPMRootFolder { get { return RootFolder; } }


        /// <summary>The default folder ("Deleted Items") under the root, created on first use.</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            StoreFolder f = S.Root.Child("Deleted Items");
            if (f == null) { f = S.Root.AddFolder("Deleted Items", "IPF.Note"); S.Save(); }
            return new RDOFolder(S, f, Sess);
        }
    }

    public interface IRDOPstStore { string PstPath { get; } string Name { get; } }

    public class RDOPstStore : RDOStore, IRDOPstStore
    {
        internal RDOPstStore(Store s, RDOSession session) : base(s, session) { }
        public string PstPath { get { return S.FilePath; } }
    }

    public interface IRDOFolder { RDOItems Items { get; } }

    public class RDOFolder : RDOObject, IRDOFolder
    {
        internal Store S;
        internal StoreFolder F { get { return (StoreFolder)E; } }
        internal RDOFolder(Store s, StoreFolder f, RDOSession session) { S = s; E = f; Sess = session; }
        internal override void Persist() { S.Save(); }

        public string Name { get { return F.Name; } set { F.Name = value; Persist(); } }
        public RDOFolder Parent { get { return F.Parent == null ? null : new RDOFolder(S, F.Parent, Sess); } }
        public RDOStore Store { get { return Sess.Wrap(S); } }
        public RDOFolders Folders { get { return new RDOFolders(this); } }
        public RDOItems Items { get { return new RDOItems(this, false); } }
        public RDOItems HiddenItems { get { return new RDOItems(this, true); } }
        public RDOACL ACL { get { return new RDOACL(this); } }

        internal override object Computed(int id)
        {
            switch (id)
            {
                case 0x3001: return F.Name;
                case 0x3613: return F.Class;
                case 0x3602: return F.Items.Count;
                case 0x360A: return F.Folders.Count > 0;
                case 0x0E08: return (long)F.Items.Sum(i => i.SizeOf());
                default: return base.Computed(id);
            }
        }
        internal override void Write(string key, object value)
        {
            if (TagOf(key) >> 16 == 0x3001) F.Name = value as string; else base.Write(key, value);
            Persist();
        }

        public void Save() { Persist(); }
        public void Delete() { F.Parent.Folders.Remove(F); Persist(); }

    }

    public class RDOFolders : IEnumerable
    {
        readonly RDOFolder owner;
        internal RDOFolders(RDOFolder folder) { owner = folder; }
        internal RDOFolder Wrap(StoreFolder f) { f.Store = owner.S; return new RDOFolder(owner.S, f, owner.Sess); }
        public int Count { get { return owner.F.Folders.Count; } }
        /// <summary>1-based index or folder name.</summary>
        public RDOFolder this[object index]
        {
            get
            {
                StoreFolder f = index is string ? owner.F.Child((string)index) : owner.F.Folders[Convert.ToInt32(index) - 1];
                return f == null ? null : Wrap(f);
            }
        }
        public RDOFolder Add(string name, object type = null)
        {
            string cls = owner.F.Class ?? "IPF.Note";
            var f = owner.F.AddFolder(name, cls.StartsWith("IPF") ? cls : "IPF.Note");
            owner.Persist();
            return Wrap(f);
        }
        public IEnumerator GetEnumerator() { return owner.F.Folders.ToList().Select(Wrap).GetEnumerator(); }
        public MAPITable MAPITable { get { return new MAPITable(() => owner.F.Folders.Select(Wrap)); } }
    }

    public class RDOItems : IEnumerable
    {
        readonly RDOFolder owner;
        readonly bool hidden;
        internal RDOItems(RDOFolder folder, bool hiddenItems) { owner = folder; hidden = hiddenItems; }
        List<StoreItem> List { get { return owner.F.Items.Where(i => true.Equals(i.Get("Associated")) == hidden).ToList(); } }
        public int Count { get { return List.Count; } }
        public RDOMail this[object index] { get { return RDOMail.Wrap(owner, List[Convert.ToInt32(index) - 1]); } }

        public void Remove(int index, object flags = null) { owner.F.Items.Remove(List[index - 1]); owner.Persist(); }

        /// <summary>Copies the items with these entry ids (from any open store) into the target folder.</summary>
        public void CopyMultiple(object entryIDs, RDOFolder destFolder)
        {
            foreach (string id in entryIDs as IEnumerable<string> ?? ((string)entryIDs).Split(',')) owner.Sess.GetMessageFromID(id).CopyTo(destFolder);
        }

        public IEnumerator GetEnumerator() { return List.Select(i => RDOMail.Wrap(owner, i)).GetEnumerator(); }
        public MAPITable MAPITable { get { return new MAPITable(() => List.Select(i => RDOMail.Wrap(owner, i))); } }
    }

    public class RDOMail : RDOObject
    {
        internal RDOFolder Folder;      // holding folder, when stored
        internal RDOObject Container;   // owning attachment's item, when embedded
        internal string MsgFile;        // backing .msg file, when opened from one
        internal StoreItem I { get { return (StoreItem)E; } }

        internal static RDOMail Wrap(RDOFolder folder, StoreItem i) { var m = Make(i); m.Folder = folder; m.Sess = folder.Sess; return m; }
        internal static RDOMail Make(StoreItem i)
        {
            string c = i.Class ?? "";
            RDOMail m = c.StartsWith("IPM.Contact") ? new RDOContactItem() : c.StartsWith("IPM.DistList") ? new RDODistListItem() : new RDOMail();
            m.E = i;
            return m;
        }

        internal override void Persist()
        {
            if (Folder != null) Folder.Persist();
            else if (Container != null) Container.Persist();
            else if (MsgFile != null) WriteFile(I, MsgFile);
        }

        internal static readonly XmlSerializer Serializer = new XmlSerializer(typeof(StoreItem), new XmlRootAttribute("Message"));
        internal static void WriteFile(StoreItem i, string path) { using (var f = File.Create(path)) Serializer.Serialize(f, i); }

        internal override object Computed(int id)
        {
            switch (id)
            {
                case 0x001A: return E.Class;
                case 0x0E08: return I.SizeOf();
                case 0x0E1B: return I.Attachments.Count > 0;
                // PR_LONGTERM_ENTRYID_FROM_TABLE of a stored item: flags, provider uid and id type (21 bytes) before its id, as GetMessageFromID reads it.
                case 0x6670: return Folder == null ? null : Bytes("000000005494A1C0297F101BA58708002B2A251707" + E.Id);
                default: return base.Computed(id);
            }
        }
        internal override object Column(string name)
        {
            return name.Trim('"').ToLowerInvariant() == "attachments" ? string.Join(";", I.Attachments.Select(a => a.GetString("FileName"))) : base.Column(name);
        }

        public string Subject { get { return Str(0x0037001F); } set { set_Fields(0x0037001F, value); } }
        public string MessageClass { get { return E.Class; } set { E.Class = value; } }
        public int Size { get { return I.SizeOf(); } }
        public DateTime ReceivedTime { get { return Date(0x0E060040); } set { set_Fields(0x0E060040, value); } }
        DateTime Date(int tag) { object d = Read(Key(tag)); return d is DateTime ? (DateTime)d : DateTime.MinValue; }
        public bool ReadReceiptRequested { get { return true.Equals(Read(Key(0x0029000B))); } set { set_Fields(0x0029000B, value); } }
        public string SenderName { get { return Str(0x0C1A001F); } set { set_Fields(0x0C1A001F, value); } }
        public string SenderEmailAddress { get { return Str(0x0C1F001F); } set { set_Fields(0x0C1F001F, value); } }
        public string SenderEmailType { get { return Str(0x0C1E001F); } set { set_Fields(0x0C1E001F, value); } }
        public string SenderEntryID { get { return Str(0x0C190102); } set { set_Fields(0x0C190102, value); } }
        public string SentOnBehalfOfName { get { return Str(0x0042001F); } set { set_Fields(0x0042001F, value); } }
        public string SentOnBehalfOfEmailAddress { get { return Str(0x0065001F); } set { set_Fields(0x0065001F, value); } }
        public string SentOnBehalfOfEmailType { get { return Str(0x0064001F); } set { set_Fields(0x0064001F, value); } }
        public string SentOnBehalfOfEntryID { get { return Str(0x00410102); } set { set_Fields(0x00410102, value); } }
        public string ReceivedByName { get { return Str(0x0040001F); } set { set_Fields(0x0040001F, value); } }
        public string ReceivedOnBehalfOfName { get { return Str(0x0044001F); } set { set_Fields(0x0044001F, value); } }

        public RDORecipients Recipients { get { return new RDORecipients(this); } }
        public RDOAttachments Attachments { get { return new RDOAttachments(this); } }

        public void Save() { E.Set("LastModifiedTime", DateTime.UtcNow); Persist(); }


        /// <summary>Copies the item (recipients and attachments too) into a folder; returns the copy.</summary>
        public RDOMail CopyTo(RDOFolder destFolder)
        {
            StoreItem c = I.Copy();
            destFolder.F.Items.Add(c);
            destFolder.Persist();
            return Wrap(destFolder, c);
        }


        /// <summary>Writes the item to a file as the serialized item (readable by GetMessageFromMsgFile); callers save as MSG only.</summary>
        public void SaveAs(string path, object Type = null) { WriteFile(I, path); }

        /// <summary>Property URLs the item holds, as a 1-based list of tags.</summary>
        public PropList GetPropList(object flags = null, object useUnicode = null) { return new PropList(PropNames()); }

        /// <summary>Name of a property tag: only the numeric id is known for tags kept by number (PS_PUBLIC_STRINGS set).</summary>
        public NamedProperty GetNamesFromIDs(object mapiProp, int propTag) { return new NamedProperty { ID = (int)((uint)propTag >> 16) }; }
    }

    public class PropList
    {
        readonly List<string> names;
        internal PropList(IEnumerable<string> n) { names = n.ToList(); }
        public int Count { get { return names.Count; } }
        public int this[int index] { get { return RDOObject.TagOf(names[index - 1]); } }
    }

    public class NamedProperty
    {
        public string GUID { get; internal set; } = "{00020329-0000-0000-C000-000000000046}";
        public object ID { get; internal set; }
    }

    public class RDOContactItem : RDOMail
    {
        public string Email1Address { get { return E.GetString("Email1Address"); } set { E.Set("Email1Address", value); } }
        public string Email2Address { get { return E.GetString("Email2Address"); } set { E.Set("Email2Address", value); } }
        public string Email3Address { get { return E.GetString("Email3Address"); } set { E.Set("Email3Address", value); } }
        public string Email1AddressType { get { return E.GetString("Email1AddressType"); } set { E.Set("Email1AddressType", value); } }
        public string Email2AddressType { get { return E.GetString("Email2AddressType"); } set { E.Set("Email2AddressType", value); } }
        public string Email3AddressType { get { return E.GetString("Email3AddressType"); } set { E.Set("Email3AddressType", value); } }
        public string Email1EntryID { get { return E.GetString("Email1EntryID"); } set { E.Set("Email1EntryID", value); } }
        public string Email2EntryID { get { return E.GetString("Email2EntryID"); } set { E.Set("Email2EntryID", value); } }
        public string Email3EntryID { get { return E.GetString("Email3EntryID"); } set { E.Set("Email3EntryID", value); } }
    }

    /// <summary>A distribution list; its members are the item's recipient entries.</summary>
    public class RDODistListItem : RDOMail
    {
        IEnumerable<RDOAddressEntry> All { get { return I.Recipients.Select(r => new RDOAddressEntry(r, Sess, this)); } }
        public IEnumerable Members { get { return All.ToList(); } }
        /// <summary>Members whose address is not a mailbox of the local store.</summary>
        public IEnumerable OneOffMembers { get { return All.Where(a => !Store.MailboxExists(a.Address)).ToList(); } }
        public void AddMemberEx(string name, string address, string addressType = "SMTP")
        {
            var r = new StoreEntry();
            r.Set("DisplayName", name); r.Set("EmailAddress", address); r.Set("AddressType", addressType);
            I.Recipients.Add(r);
        }
        /// <summary>Members are stored once, so there is nothing to rebuild.</summary>
        public void UpdateMembers(object a = null, object b = null, object c = null, object d = null) { }
    }

    public interface IRDOAddressEntry { string Name { get; } string Address { get; } }

    /// <summary>An address: a mailbox of the local store (GAL), a list member or a recipient's entry.</summary>
    public class RDOAddressEntry : RDOObject, IRDOAddressEntry
    {
        readonly RDOObject owner;
        internal RDOAddressEntry(StoreEntry e, RDOSession session, RDOObject holder) { E = e; Sess = session; owner = holder; }
        internal override void Persist() { if (owner != null) owner.Persist(); }
        public string Name { get { return Str(0x3001001F) ?? Address; } }
        public string Address { get { return Str(0x3003001F); } }
        public string Type { get { return E.GetString("AddressType") ?? "SMTP"; } }
        public string SMTPAddress { get { return Address; } }
        internal override object Computed(int id) { return id == 0x39FE ? Address : id == 0x3002 ? Type : id == 0x3900 ? (object)0 : base.Computed(id); }
    }

    public class RDOAddressEntries : IEnumerable
    {
        readonly RDOSession sess;
        internal RDOAddressEntries(RDOSession session) { sess = session; }
        /// <summary>Every mailbox of the local store, named by its DisplayName property.</summary>
        IEnumerable<RDOAddressEntry> All
        {
            get
            {
                foreach (string smtp in Store.Mailboxes())
                {
                    var e = new StoreEntry { Id = RDOObject.Hex(System.Text.Encoding.UTF8.GetBytes(smtp)) };
                    e.Set("EmailAddress", smtp);
                    e.Set("DisplayName", Store.OpenMailbox(smtp).Root.GetString("DisplayName") ?? smtp);
                    yield return new RDOAddressEntry(e, sess, null);
                }
            }
        }
        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
        public MAPITable MAPITable { get { return new MAPITable(() => All); } }
    }

    public class RDOAddressList { internal RDOSession Sess; public RDOAddressEntries AddressEntries { get { return new RDOAddressEntries(Sess); } } }
    public class RDOAddressBook { internal RDOSession Sess; public RDOAddressList GAL { get { return new RDOAddressList { Sess = Sess }; } } }

    public class RDORecipient : RDOObject
    {
        readonly RDOMail msg;
        internal RDORecipient(RDOMail m, StoreEntry e) { msg = m; E = e; Sess = m.Sess; }
        internal override void Persist() { msg.Persist(); }
        public string Name { get { return Str(0x3001001F) ?? Address; } set { set_Fields(0x3001001F, value); } }
        public string Address { get { return Str(0x3003001F); } set { set_Fields(0x3003001F, value); } }
    }

    public class RDORecipients : IEnumerable
    {
        readonly RDOMail msg;
        internal RDORecipients(RDOMail m) { msg = m; }
        public int Count { get { return msg.I.Recipients.Count; } }
        public RDORecipient this[int index] { get { return new RDORecipient(msg, msg.I.Recipients[index - 1]); } }
        public IEnumerator GetEnumerator() { return msg.I.Recipients.ToList().Select(e => new RDORecipient(msg, e)).GetEnumerator(); }
        public MAPITable MAPITable { get { return new MAPITable(() => msg.I.Recipients.Select(e => new RDORecipient(msg, e))); } }
    }

    /// <summary>An attachment: its StoreItem holds FileName and the data (Data prop); an embedded message keeps its item
    /// as the attachment's only child in Attachments.</summary>
    public class RDOAttachment : RDOObject
    {
        readonly RDOMail msg;
        internal StoreItem A { get { return (StoreItem)E; } }
        internal RDOAttachment(RDOMail m, StoreItem a) { msg = m; E = a; Sess = m.Sess; }
        internal override void Persist() { msg.Persist(); }
        public string FileName { get { return E.GetString("FileName"); } set { E.Set("FileName", value); } }
        public rdoAttachmentType Type
        {
            get { object t = E.Get("AttachType"); return t != null ? (rdoAttachmentType)Convert.ToInt32(t) : A.Attachments.Count > 0 ? rdoAttachmentType.olEmbeddeditem : rdoAttachmentType.olByValue; }
        }
        public int Size { get { return AsArray == null ? A.SizeOf() : ((byte[])AsArray).Length; } }
        internal override object Computed(int id)
        {
            switch (id)
            {
                case 0x3705: return (int)Type;
                case 0x3704: case 0x3707: return FileName;
                case 0x0E20: return Size;
                default: return base.Computed(id);
            }
        }
        public object AsArray { get { return E.Get("Data") as byte[]; } set { E.Set("Data", value as byte[]); } }
        public RDOMail EmbeddedMsg
        {
            get
            {
                if (A.Attachments.Count == 0) return null;
                RDOMail m = RDOMail.Make(A.Attachments[0]);
                m.Container = msg; m.Sess = Sess;
                return m;
            }
        }
        public PropList GetPropList(object flags = null, object useUnicode = null) { return new PropList(PropNames()); }
        public void Delete() { msg.I.Attachments.Remove(A); }
    }

    public class RDOAttachments : IEnumerable
    {
        readonly RDOMail msg;
        internal RDOAttachments(RDOMail m) { msg = m; }
        public int Count { get { return msg.I.Attachments.Count; } }
        public RDOAttachment this[int index] { get { return new RDOAttachment(msg, msg.I.Attachments[index - 1]); } }
        /// <summary>Adds a file (path), an item (RDOMail, embedded) or bytes.</summary>
        public RDOAttachment Add(object source, object type = null, object position = null, object displayName = null)
        {
            var a = new StoreItem { Class = "Attachment" };
            if (source is RDOMail) { StoreItem c = ((RDOMail)source).I.Copy(); a.Attachments.Add(c); a.Set("AttachType", (int)rdoAttachmentType.olEmbeddeditem); a.Set("FileName", c.GetString("Subject")); }
            else if (source is string) { a.Set("FileName", Path.GetFileName((string)source)); a.Set("Data", File.ReadAllBytes((string)source)); }
            else if (source is byte[]) a.Set("Data", source);
            if (displayName is string) a.Set("DisplayName", displayName);
            msg.I.Attachments.Add(a);
            return new RDOAttachment(msg, a);
        }
        public IEnumerator GetEnumerator() { return msg.I.Attachments.ToList().Select(a => new RDOAttachment(msg, a)).GetEnumerator(); }
        public MAPITable MAPITable { get { return new MAPITable(() => msg.I.Attachments.Select(a => new RDOAttachment(msg, a))); } }
    }

    public interface IRDOACL : IEnumerable { int Count { get; } }

    /// <summary>A folder's access list, kept in StoreFolder.Permissions (user "Default"/"Anonymous" or an SMTP address).</summary>
    public class RDOACL : IRDOACL
    {
        readonly RDOFolder folder;
        internal RDOACL(RDOFolder f) { folder = f; }
        public int Count { get { return folder.F.Permissions.Count; } }
        public IEnumerator GetEnumerator() { return folder.F.Permissions.ToList().Select(p => new RDOACE(folder, p)).GetEnumerator(); }
    }

    public class RDOACE
    {
        readonly RDOFolder folder;
        internal StorePermission P;
        internal RDOACE(RDOFolder f, StorePermission p) { folder = f; P = p; }
        public bool IsDefault { get { return string.Equals(P.User, "Default", StringComparison.OrdinalIgnoreCase); } }
        public bool IsAnonymous { get { return string.Equals(P.User, "Anonymous", StringComparison.OrdinalIgnoreCase); } }
        public RDOAddressEntry AddressEntry
        {
            get
            {
                var e = new StoreEntry();
                e.Set("EmailAddress", P.User);
                e.Set("DisplayName", Store.MailboxExists(P.User) ? Store.OpenMailbox(P.User).Root.GetString("DisplayName") ?? P.User : P.User);
                return new RDOAddressEntry(e, folder.Sess, null);
            }
        }
        public rdoAccessRights Rights { get { return (rdoAccessRights)P.Rights; } set { P.Rights = (int)value; P.Level = null; folder.Persist(); } }
        bool Bit(int b) { return (P.Rights & b) != 0; }
        public bool CanReadItems { get { return Bit(0x1); } }
        public bool CanCreateItems { get { return Bit(0x2); } }
        public bool CanEditOwn { get { return Bit(0x8); } }
        public bool CanDeleteOwn { get { return Bit(0x10); } }
        public bool CanEditAll { get { return Bit(0x20); } }
        public bool CanDeleteAll { get { return Bit(0x40); } }
        public bool CanCreateSubFolders { get { return Bit(0x80); } }
        public bool IsFolderOwner { get { return Bit(0x100); } }
        public bool IsFolderContact { get { return Bit(0x200); } }
        public bool IsFolderVisible { get { return Bit(0x400); } }
    }
}
