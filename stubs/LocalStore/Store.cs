// Stand-in: the local mailbox store behind the EWS and Redemption replacements in stubs/.
// A store (one mailbox, the public folders or one PST file) is a single XML file holding its folder tree:
//   $NORRADOR_STORE/<smtp address>/mailbox.xml   a mailbox (archive.xml beside it for its archive)
//   $NORRADOR_STORE/PublicFolders/mailbox.xml   the public folders
//   <any path>.pst                              a PST file
// A mailbox exists when its folder exists; password.txt in that folder, when present, holds its password.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace LocalStore
{
    public class StoreProp
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Type;
        [XmlText] public string Value;
    }

    public class StoreEntry
    {
        [XmlAttribute] public string Id = NewId();
        [XmlAttribute] public string Class;
        public List<StoreProp> Props = new List<StoreProp>();

        public static string NewId() { return Guid.NewGuid().ToString("N").ToUpperInvariant(); }

        public object Get(string name)
        {
            StoreProp p = Props.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (p == null) return null;
            switch (p.Type)
            {
                case "Int32": return int.Parse(p.Value, CultureInfo.InvariantCulture);
                case "Int64": return long.Parse(p.Value, CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(p.Value);
                case "Double": return double.Parse(p.Value, CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(p.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Byte[]": return Convert.FromBase64String(p.Value);
                case "String[]": return p.Value.Length == 0 ? new string[0] : p.Value.Split('\n');
                default: return p.Value;
            }
        }

        public string GetString(string name) { object v = Get(name); return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture); }

        public void Set(string name, object value)
        {
            Props.RemoveAll(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (value == null) return;
            string text;
            if (value is DateTime d) text = d.ToString("o", CultureInfo.InvariantCulture);
            else if (value is byte[] b) text = Convert.ToBase64String(b);
            else if (value is string[] a) text = string.Join("\n", a);
            else if (value is IFormattable f) text = f.ToString(null, CultureInfo.InvariantCulture);
            else text = value.ToString();
            Props.Add(new StoreProp { Name = name, Type = value.GetType().Name, Value = text });
        }
    }

    public class StoreItem : StoreEntry
    {
        public List<StoreItem> Attachments = new List<StoreItem>();
        public List<StoreEntry> Recipients = new List<StoreEntry>();

        /// <summary>Stored Size when present, else the length of the stored values and attachments.</summary>
        public int SizeOf()
        {
            object s = Get("Size");
            return s != null ? Convert.ToInt32(s) : Props.Sum(p => (p.Value ?? "").Length) + Attachments.Sum(a => a.SizeOf());
        }

        public StoreItem Copy()
        {
            var s = new XmlSerializer(typeof(StoreItem));
            using (var w = new StringWriter()) { s.Serialize(w, this); var c = (StoreItem)s.Deserialize(new StringReader(w.ToString())); c.Id = NewId(); return c; }
        }
    }

    public class StorePermission
    {
        [XmlAttribute] public string User;
        [XmlAttribute] public string Level;
        [XmlAttribute] public int Rights;
    }

    public class StoreFolder : StoreEntry
    {
        [XmlAttribute] public string Name;
        public List<StoreFolder> Folders = new List<StoreFolder>();
        public List<StoreItem> Items = new List<StoreItem>();
        public List<StorePermission> Permissions = new List<StorePermission>();
        [XmlIgnore] public StoreFolder Parent;
        [XmlIgnore] public Store Store;

        public StoreFolder AddFolder(string name, string folderClass)
        {
            var f = new StoreFolder { Name = name, Class = folderClass, Parent = this, Store = Store };
            Folders.Add(f);
            return f;
        }

        public StoreFolder Child(string name) { return Folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }

        /// <summary>Path below the store's root, "\a\b"; the root itself is "".</summary>
        public string Path { get { return Parent == null ? "" : Parent.Path + "\\" + Name; } }

        public IEnumerable<StoreFolder> Descendants() { foreach (var f in Folders) { yield return f; foreach (var d in f.Descendants()) yield return d; } }

        internal void Link(Store store, StoreFolder parent)
        {
            Store = store; Parent = parent;
            foreach (var f in Folders) f.Link(store, this);
        }
    }

    /// <summary>One store file, shared by every caller in the process that opens the same path.</summary>
    public class Store
    {
        static readonly Dictionary<string, Store> open = new Dictionary<string, Store>(StringComparer.OrdinalIgnoreCase);
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(StoreFolder), new XmlRootAttribute("Store"));

        public string FilePath { get; private set; }
        public string DisplayName;
        DateTime loaded;
        StoreFolder root;

        /// <summary>The folder under which mailbox folders lie: NORRADOR_STORE, else NorraDorStore in the user's home.</summary>
        public static string RootDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("NORRADOR_STORE");
                if (string.IsNullOrEmpty(dir)) dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NorraDorStore");
                return dir;
            }
        }

        public const string PublicFoldersName = "PublicFolders";

        public static string MailboxDirectory(string smtp) { return System.IO.Path.Combine(RootDirectory, smtp.Trim()); }
        public static bool MailboxExists(string smtp) { return !string.IsNullOrWhiteSpace(smtp) && Directory.Exists(MailboxDirectory(smtp)); }
        public static IEnumerable<string> Mailboxes()
        {
            if (!Directory.Exists(RootDirectory)) return new string[0];
            return Directory.GetDirectories(RootDirectory).Select(System.IO.Path.GetFileName).Where(n => n != PublicFoldersName);
        }

        /// <summary>
        /// The mailbox a sign-in name names: its address, DOMAIN\user with DOMAIN the first label of the mailbox's domain, or the
        /// user alone (its alias); null when none.
        /// </summary>
        public static string Account(string name)
        {
            int slash = name.IndexOf('\\');
            bool prefix = slash > 0 || !name.Contains("@");
            name = slash > 0 ? name.Substring(slash + 1) + "@" + name.Substring(0, slash) + "." : prefix ? name + "@" : name;
            return Mailboxes().Where(m => m.Contains("@")).FirstOrDefault(m => m.Equals(name, StringComparison.OrdinalIgnoreCase)
                || prefix && m.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>True when the mailbox exists and its password.txt, if any, holds this password.</summary>
        public static bool CheckPassword(string smtp, string password)
        {
            if (!MailboxExists(smtp)) return false;
            string file = System.IO.Path.Combine(MailboxDirectory(smtp), "password.txt");
            return !File.Exists(file) || File.ReadAllText(file).Trim() == (password ?? "");
        }

        public static Store OpenMailbox(string smtp, bool archive = false)
        {
            if (!MailboxExists(smtp)) throw new IOException("Mailbox not found in local store: " + smtp);
            return Open(System.IO.Path.Combine(MailboxDirectory(smtp), archive ? "archive.xml" : "mailbox.xml"), smtp);
        }

        public static Store OpenPublicFolders()
        {
            Directory.CreateDirectory(MailboxDirectory(PublicFoldersName));
            return Open(System.IO.Path.Combine(MailboxDirectory(PublicFoldersName), "mailbox.xml"), "Public Folders");
        }

        /// <summary>Opens the store file at path, creating an empty one when there is none.</summary>
        public static Store Open(string path, string displayName = null)
        {
            path = System.IO.Path.GetFullPath(path);
            lock (open)
            {
                Store s;
                if (!open.TryGetValue(path, out s) || !File.Exists(path)) { s = new Store { FilePath = path }; open[path] = s; }
                if (displayName != null) s.DisplayName = displayName;
                if (s.DisplayName == null) s.DisplayName = System.IO.Path.GetFileNameWithoutExtension(path);
                s.Refresh();
                return s;
            }
        }

        void Refresh()
        {
            if (!File.Exists(FilePath))
            {
                if (root == null) { root = new StoreFolder { Name = "" }; root.Link(this, null); Save(); }
                return;
            }
            DateTime stamp = File.GetLastWriteTimeUtc(FilePath);
            if (root != null && stamp <= loaded) return;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        root = (StoreFolder)serializer.Deserialize(fs);
                    break;
                }
                catch (IOException) when (attempt < 20) { System.Threading.Thread.Sleep(50); }
            }
            root.Link(this, null);
            loaded = stamp;
        }

        public StoreFolder Root { get { lock (open) { Refresh(); return root; } } }

        public void Save()
        {
            lock (open)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
                string tmp = FilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                using (var fs = File.Create(tmp)) serializer.Serialize(fs, root);
                // Replaced in one step, so another process never finds the file gone and starts it anew.
                if (File.Exists(FilePath)) File.Replace(tmp, FilePath, null);
                else File.Move(tmp, FilePath);
                loaded = File.GetLastWriteTimeUtc(FilePath);
            }
        }

        public StoreFolder FindFolder(string id) { var r = Root; return r.Id == id ? r : r.Descendants().FirstOrDefault(f => f.Id == id); }

        public StoreItem FindItem(string id, out StoreFolder folder)
        {
            foreach (var f in new[] { Root }.Concat(Root.Descendants()))
            {
                var i = f.Items.FirstOrDefault(x => x.Id == id);
                if (i != null) { folder = f; return i; }
            }
            folder = null;
            return null;
        }

        /// <summary>Finds a folder or item by id in every open store and every mailbox of the store root.</summary>
        public static Store Locate(string id)
        {
            lock (open)
                foreach (var s in open.Values.ToList())
                {
                    StoreFolder f;
                    if (s.FindFolder(id) != null || s.FindItem(id, out f) != null) return s;
                }
            return null;
        }
    }
}
