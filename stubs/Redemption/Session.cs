// Stand-in for Redemption (RDO): the session, its stores, the loader and MAPI tables (ExecSQL) over LocalStore.
// An Exchange logon opens the local mailbox store (Store.OpenMailbox), a PST logon the XML store file at the given path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LocalStore;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static string DllLocation32Bit { get; set; }
        public static string DllLocation64Bit { get; set; }
        public static RDOSession new_RDOSession() { return new RDOSession(); }
    }

    public class RDOExchangeConnectionProperties
    {
        public string Credentials_UserName { get; set; }
        public string Credentials_Password { get; set; }
        public bool UseROH { get; set; }
        public string ROH_ProxyServer { get; set; }
        public bool ROH_HttpFirstOnFast { get; set; }
        public bool ROH_HttpFirstOnSlow { get; set; }
    }

    public class RDOSession
    {
        internal readonly List<RDOStore> StoreList = new List<RDOStore>();
        internal string Mailbox;

        public RDOExchangeConnectionProperties ExchangeConnectionProperties { get; } = new RDOExchangeConnectionProperties();
        public bool MAPITimeoutShort { get; set; }
        public bool Offline { get; set; }
        public bool LoggedOn { get { return StoreList.Count > 0; } }
        public string ExchangeMailboxServerName { get { return Mailbox == null ? null : Environment.MachineName; } }
        public RDOStores Stores { get { return new RDOStores(this); } }
        public RDOAddressBook AddressBook { get { return new RDOAddressBook { Sess = this }; } }

        /// <summary>The logged-on mailbox as an address entry.</summary>
        public RDOAddressEntry CurrentUser
        {
            get
            {
                var e = new StoreEntry();
                e.Set("EmailAddress", Mailbox);
                e.Set("DisplayName", Mailbox == null ? null : Store.OpenMailbox(Mailbox).Root.GetString("DisplayName") ?? Mailbox);
                return new RDOAddressEntry(e, this, null);
            }
        }

        internal RDOStore Wrap(Store s)
        {
            RDOStore r = StoreList.FirstOrDefault(x => x.S == s);
            return r ?? (s.FilePath.EndsWith(".pst", StringComparison.OrdinalIgnoreCase) ? new RDOPstStore(s, this) : new RDOStore(s, this));
        }

        internal RDOStore Add(Store s)
        {
            RDOStore r = Wrap(s);
            if (!StoreList.Contains(r)) StoreList.Add(r);
            return r;
        }

        /// <summary>Logs on to the mailbox named in the profile's Exchange service (ProfMan).</summary>
        public void Logon(object profileName = null, object password = null, object showDialog = null, object newSession = null, object parentWindowHandle = null, object noMail = null)
        {
            string smtp = ProfMan.Profiles.MailboxOf(Convert.ToString(profileName));
            if (smtp == null) throw new InvalidOperationException("MAPI_E_NOT_FOUND: profile " + profileName + " has no mailbox");
            LogonExchangeMailbox(smtp, "");
        }

        /// <summary>Opens the local mailbox store; the credentials, when given for a store mailbox, must match its password.</summary>
        public void LogonExchangeMailbox(string user, string serverName)
        {
            string login = ExchangeConnectionProperties.Credentials_UserName;
            if (Store.MailboxExists(login) && !Store.CheckPassword(login, ExchangeConnectionProperties.Credentials_Password))
                throw new UnauthorizedAccessException("MAPI_E_LOGON_FAILED: wrong password for " + login);
            // A mailbox may be named by its alias (the user name without a domain).
            if (user != null)
                user = Store.Account(user) ?? user;
            if (!Store.MailboxExists(user)) throw new InvalidOperationException("MAPI_E_NOT_FOUND: no mailbox " + user);
            Logoff();
            Mailbox = user;
            Add(Store.OpenMailbox(user, false));
            Add(Store.OpenPublicFolders());
            if (File.Exists(Path.Combine(Store.MailboxDirectory(user), "archive.xml"))) Add(Store.OpenMailbox(user, true));
        }

        public void LogonHostedExchangeMailbox(string smtpAddress, string userName, string password)
        {
            ExchangeConnectionProperties.Credentials_UserName = userName;
            ExchangeConnectionProperties.Credentials_Password = password;
            LogonExchangeMailbox(smtpAddress, "");
        }

        public void Logoff() { StoreList.Clear(); Mailbox = null; }

        IEnumerable<Store> Candidates(string id)
        {
            foreach (var s in StoreList) yield return s.S;
            Store o = Store.Locate(id);
            if (o != null) yield return o;
        }

        public RDOFolder GetFolderFromID(string entryIDFolder, object entryIDStore = null, object flags = null)
        {
            foreach (Store s in Candidates(entryIDFolder))
            {
                StoreFolder f = s.FindFolder(entryIDFolder);
                if (f != null) return new RDOFolder(s, f, this);
            }
            throw new ArgumentException("MAPI_E_NOT_FOUND: folder " + entryIDFolder);
        }

        public RDOMail GetMessageFromID(string entryIDItem, object entryIDStore = null, object flags = null)
        {
            // A long-term entry id (flags, provider uid and id type: 21 bytes) names the message by the id after it.
            if (entryIDItem.Length > 42)
                entryIDItem = entryIDItem.Substring(42);
            foreach (Store s in Candidates(entryIDItem))
            {
                StoreFolder f;
                StoreItem i = s.FindItem(entryIDItem, out f);
                if (i != null) return RDOMail.Wrap(new RDOFolder(s, f, this), i);
            }
            throw new ArgumentException("MAPI_E_NOT_FOUND: message " + entryIDItem);
        }

        /// <summary>Opens a message file written by SaveAs (the serialized item); with create, a missing file gives a new empty item.</summary>
        public RDOMail GetMessageFromMsgFile(string fileName, object createNew = null)
        {
            StoreItem i;
            if (File.Exists(fileName) && !true.Equals(createNew))
                using (var f = File.OpenRead(fileName)) i = (StoreItem)RDOMail.Serializer.Deserialize(f);
            else if (true.Equals(createNew)) { i = new StoreItem { Class = "IPM.Note" }; RDOMail.WriteFile(i, fileName); }
            else throw new FileNotFoundException("Message file not found", fileName);
            RDOMail m = RDOMail.Make(i);
            m.MsgFile = fileName; m.Sess = this;
            return m;
        }

        /// <summary>A MAPI one-off entry id (hex): flags, the one-off provider UID and the UTF-16 name, type and address.</summary>
        public string CreateOneOffEntryID(string name, string addressType, string address, object sendRichInfo = null, object unicode = null)
        {
            byte[] text = Encoding.Unicode.GetBytes(name + "\0" + addressType + "\0" + address + "\0");
            return "00000000812B1FA4BEA310199D6E00DD010F540200000180" + RDOObject.Hex(text);
        }

        /// <summary>Outlook nicknames: the recipients of the store root's hidden IPM.Configuration.Autocomplete item.</summary>
        public IEnumerable GetNicknames(object store = null)
        {
            RDOStore s = store as RDOStore ?? Stores.DefaultStore;
            return s.RootFolder.HiddenItems.Cast<RDOMail>().Where(m => m.MessageClass == "IPM.Configuration.Autocomplete")
                .SelectMany(m => m.I.Recipients.Select(r => new RDONickName(r))).ToList();
        }
    }

    public class RDOStores : IEnumerable
    {
        readonly RDOSession sess;
        internal RDOStores(RDOSession session) { sess = session; }
        public int Count { get { return sess.StoreList.Count; } }
        public RDOStore DefaultStore { get { return sess.StoreList.FirstOrDefault(); } }
        public IEnumerator GetEnumerator() { return sess.StoreList.ToList().GetEnumerator(); }
        /// <summary>The session's public folder store (opened by the mailbox logon), or null.</summary>
        public RDOStore FindExchangePublicFoldersStore() { return sess.StoreList.FirstOrDefault(x => System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(x.S.FilePath)) == Store.PublicFoldersName); }

        /// <summary>Adds (creating it if needed) the PST store file at path.</summary>
        public RDOPstStore AddPSTStore(string path, object format = null, object displayName = null, object password = null, object encryption = null)
        {
            return (RDOPstStore)sess.Add(Store.Open(path, displayName as string));
        }
    }

    public interface IRDONickName
    {
        string Name { get; }
        string Address { get; }
        string SMTPAddress { get; }
        string AddressType { get; }
        string DisplayAs { get; }
        int Weight { get; }
        int RecipientType { get; }
    }

    public class RDONickName : IRDONickName
    {
        readonly StoreEntry e;
        internal RDONickName(StoreEntry entry) { e = entry; }
        public string Name { get { return e.GetString("DisplayName"); } }
        public string Address { get { return e.GetString("EmailAddress"); } }
        public string SMTPAddress { get { return e.GetString("SMTPAddress") ?? Address; } }
        public string AddressType { get { return e.GetString("AddressType") ?? "SMTP"; } }
        public string DisplayAs { get { return e.GetString("DisplayAs") ?? Name; } }
        public int Weight { get { object w = e.Get("Weight"); return w == null ? 0 : Convert.ToInt32(w); } }
        public int RecipientType { get { object t = e.Get("RecipientType"); return t == null ? 1 : Convert.ToInt32(t); } }
    }

    public interface _IMAPITable { ADODB.Recordset ExecSQL(string sql); }

    /// <summary>A table over the rows (folders, items, recipients, attachments, address entries) of its owner.</summary>
    public class MAPITable : _IMAPITable
    {
        readonly Func<IEnumerable<RDOObject>> rows;
        internal MAPITable(Func<IEnumerable<RDOObject>> source) { rows = source; }

        static readonly Regex select = new Regex(@"^\s*select\s+(?<c>.+?)\s+from\s+\w+(\s+where\s+(?<w>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex cond = new Regex(@"\G\s*(and\s+)?(?<c>""[^""]+""|\w+)\s*(?<op>like|<=|>=|<>|=|<|>)\s*'(?<v>(?:[^']|'')*)'\s*", RegexOptions.IgnoreCase);

        /// <summary>Runs "Select cols|* from X [where col op 'value' [and ...]]"; ops: = &lt;&gt; &lt; &gt; &lt;= &gt;= like (% or *, and _).</summary>
        public ADODB.Recordset ExecSQL(string sql)
        {
            Match m = select.Match(sql);
            if (!m.Success) throw new ArgumentException("Unsupported SQL: " + sql);
            var conds = new List<Match>();
            string w = m.Groups["w"].Value;
            for (Match c = cond.Match(w); c.Success && c.Length > 0; c = c.NextMatch()) conds.Add(c);
            if (conds.Sum(c => c.Length) != w.Length) throw new ArgumentException("Unsupported SQL condition: " + w);
            List<RDOObject> list = rows().Where(r => conds.All(c => Test(r.Column(c.Groups["c"].Value), c.Groups["op"].Value.ToLowerInvariant(), c.Groups["v"].Value.Replace("''", "'")))).ToList();
            string cols = m.Groups["c"].Value.Trim();
            List<string> names = cols == "*" ? list.SelectMany(r => r.PropNames()).Distinct().ToList() : cols.Split(',').Select(c => c.Trim()).ToList();
            return new ADODB.Recordset(names, list.Select(r => names.Select(r.Cell).ToArray()).ToList());
        }

        static bool Test(object value, string op, string text)
        {
            if (op == "like")
                return value != null && Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), "^" + Regex.Escape(text).Replace("%", ".*").Replace(@"\*", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            int cmp;
            if (value == null) return op == "<>";
            if (value is DateTime) cmp = ((DateTime)value).CompareTo(DateTime.Parse(text, CultureInfo.InvariantCulture));
            else if (value is bool) cmp = ((bool)value).CompareTo(bool.Parse(text));
            else if (value is int || value is long || value is double) cmp = Convert.ToDouble(value).CompareTo(double.Parse(text, CultureInfo.InvariantCulture));
            else cmp = string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return cmp == 0;
                case "<>": return cmp != 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                default: return cmp >= 0;
            }
        }
    }
}
