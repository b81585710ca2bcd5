// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): service, ids, credentials, enums, exceptions.
// Everything is served from the local mailbox store (stubs/LocalStore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LocalStore;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2010_SP1, Exchange2010_SP2 }
    public enum WellKnownFolderName { MsgFolderRoot, RecoverableItemsRoot, PublicFoldersRoot, ArchiveMsgFolderRoot, ArchiveRecoverableItemsRoot }
    public enum ConnectingIdType { SmtpAddress }
    public enum DeleteMode { HardDelete, SoftDelete }
    public enum ConflictResolutionMode { AlwaysOverwrite }
    public enum MessageDisposition { SaveOnly }
    public enum SendInvitationsOrCancellationsMode { SendToNone }
    public enum ResolveNameSearchLocation { DirectoryOnly }
    public enum IdFormat { EwsId, HexEntryId }
    public enum MailboxType { Mailbox }

    public abstract class ServiceId
    {
        public string UniqueId { get; protected set; }
        public string ChangeKey { get; protected set; }
        public override string ToString() { return UniqueId; }
    }

    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) { FolderName = folderName; Mailbox = mailbox; }
        public WellKnownFolderName? FolderName { get; private set; }
        public Mailbox Mailbox { get; private set; }
        public static implicit operator FolderId(WellKnownFolderName name) { return new FolderId(name); }
    }

    public class ItemId : ServiceId { public ItemId(string uniqueId) { UniqueId = uniqueId; } }

    public class Mailbox
    {
        public Mailbox(string address) { Address = address; }
        public string Address { get; private set; }
        public MailboxType? MailboxType { get; internal set; }
        public static implicit operator Mailbox(string address) { return new Mailbox(address); }
    }

    public class EmailAddress : Mailbox { public EmailAddress(string address) : base(address) { } }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { Id = id; }
        internal string Id;
    }

    public abstract class ExchangeCredentials
    {
        internal NetworkCredential Network;
        public static implicit operator ExchangeCredentials(NetworkCredential c) { return new WebCredentials(c); }
    }

    public class WebCredentials : ExchangeCredentials { public WebCredentials(NetworkCredential c) { Network = c; } }

    public class AlternatePublicFolderId
    {
        public IdFormat Format { get; set; }
        public string FolderId { get; set; }
    }

    public class NameResolution
    {
        public Mailbox Mailbox { get; internal set; }
        public Contact Contact { get; internal set; }
    }

    /// <summary>The version the local store reports as its server (the same as Autodiscover's CasVersion).</summary>
    public class ExchangeServerInfo
    {
        public int MajorVersion { get { return 15; } }
        public override string ToString() { return "15.01.2507.000"; }
    }

    public class ServiceLocalException : Exception { public ServiceLocalException(string message) : base(message) { } }
    public class ServiceResponseException : Exception { public ServiceResponseException(string message) : base(message) { } }
    public class ServiceRequestException : Exception { public ServiceRequestException(string message) : base(message) { } }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion version) { }
        public ExchangeCredentials Credentials { get; set; }
        public bool PreAuthenticate { get; set; }
        public bool KeepAlive { get; set; }
        public int Timeout { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public bool TraceEnabled { get; set; }
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();
        /// <summary>Headers of the last answer: only Date, the time the store answered.</summary>
        public IDictionary<string, string> HttpResponseHeaders { get; } = new Dictionary<string, string>();
        public ExchangeServerInfo ServerInfo { get; private set; }
        string discovered;
        bool checkedCredentials;

        /// <summary>The EWS URL every mailbox is served from: NORRADOR_EWS_URL, else the local default.</summary>
        internal static string EwsUrl
        {
            get { string u = Environment.GetEnvironmentVariable("NORRADOR_EWS_URL"); return string.IsNullOrEmpty(u) ? "http://localhost:8080/EWS/Exchange.asmx" : u; }
        }

        /// <summary>Throws unless the credentials, when given, name a store mailbox with that password.</summary>
        internal static void CheckCredentials(ExchangeCredentials c)
        {
            NetworkCredential n = c == null ? null : c.Network;
            if (n != null && !Store.CheckPassword(n.UserName, n.Password))
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
        }

        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            CheckCredentials(Credentials);
            if (!Store.MailboxExists(emailAddress))
                throw new Autodiscover.AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            discovered = emailAddress;
            Url = new Uri(EwsUrl);
        }

        /// <summary>The mailbox this service acts on: the impersonated user, else the signed-in user, else the anchor or discovered address.</summary>
        internal string MailboxAddress
        {
            get
            {
                Authenticate();
                if (ImpersonatedUserId != null) return ImpersonatedUserId.Id;
                string user = Credentials == null || Credentials.Network == null ? null : Credentials.Network.UserName;
                if (Store.MailboxExists(user)) return user;
                string anchor;
                return HttpHeaders.TryGetValue("X-AnchorMailbox", out anchor) ? anchor : discovered ?? user;
            }
        }

        /// <summary>Checks the credentials once per service.</summary>
        void Authenticate()
        {
            if (!checkedCredentials) CheckCredentials(Credentials);
            checkedCredentials = true;
        }

        internal static Store OpenMailbox(string smtp, bool archive)
        {
            if (!Store.MailboxExists(smtp)) throw new ServiceResponseException("The SMTP address has no mailbox associated with it: " + smtp);
            return Store.OpenMailbox(smtp, archive);
        }

        /// <summary>Finds (creating it on first use) a folder by name under the store root; "Recoverable Items" is created hidden.</summary>
        internal static StoreFolder WellKnown(Store st, string name)
        {
            StoreFolder f = st.Root.Child(name);
            if (f != null) return f;
            f = st.Root.AddFolder(name, "IPF.Note");
            if (name == "Recoverable Items") f.Set(ExtendedPropertyDefinition.TagKey(0x10F4, MapiPropertyType.Boolean), true);
            st.Save();
            return f;
        }

        internal StoreFolder Resolve(FolderId id, out Store st)
        {
            Authenticate();
            HttpResponseHeaders["Date"] = DateTime.UtcNow.ToString("R");
            ServerInfo = new ExchangeServerInfo();
            if (id.FolderName.HasValue)
            {
                WellKnownFolderName w = id.FolderName.Value;
                string smtp = id.Mailbox != null ? id.Mailbox.Address : MailboxAddress;
                if (w == WellKnownFolderName.PublicFoldersRoot) { st = Store.OpenPublicFolders(); return st.Root; }
                st = OpenMailbox(smtp, w.ToString().StartsWith("Archive"));
                return w.ToString().EndsWith("RecoverableItemsRoot") ? WellKnown(st, "Recoverable Items") : st.Root;
            }
            st = Locate(id.UniqueId);
            StoreFolder f = st == null ? null : st.FindFolder(id.UniqueId);
            if (f == null) throw new ServiceResponseException("The specified folder could not be found in the store.");
            return f;
        }

        internal StoreItem ResolveItem(ItemId id, out Store st, out StoreFolder folder)
        {
            Authenticate();
            st = Locate(id.UniqueId);
            folder = null;
            StoreItem i = st == null ? null : st.FindItem(id.UniqueId, out folder);
            if (i == null) throw new ServiceResponseException("The specified object was not found in the store.");
            return i;
        }

        /// <summary>Finds the store holding an id: any open store, else this service's mailbox, its archive, the public folders.</summary>
        internal Store Locate(string id)
        {
            Store s = Store.Locate(id);
            if (s != null) return s;
            string smtp = MailboxAddress;
            var candidates = new List<Func<Store>>();
            if (Store.MailboxExists(smtp))
            {
                candidates.Add(() => Store.OpenMailbox(smtp));
                if (File.Exists(Path.Combine(Store.MailboxDirectory(smtp), "archive.xml"))) candidates.Add(() => Store.OpenMailbox(smtp, true));
            }
            candidates.Add(Store.OpenPublicFolders);
            foreach (var c in candidates)
            {
                s = c();
                StoreFolder f;
                if (s.FindFolder(id) != null || s.FindItem(id, out f) != null) return s;
            }
            return null;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            Store st;
            StoreFolder f = Resolve(parentFolderId, out st);
            // The recoverable items lie outside the mailbox folder tree, so a deep search from the root leaves them and their subfolders out.
            var all = (view.Traversal == FolderTraversal.Deep ? f.Descendants().Where(x => f.Parent != null || !(x.Path + "\\").StartsWith("\\Recoverable Items\\", StringComparison.OrdinalIgnoreCase)) : f.Folders)
                .Select(x => Folder.Wrap(this, st, x)).Where(x => searchFilter == null || searchFilter.Matches(x)).ToList();
            var r = new FindFoldersResults();
            r.Fill(all, view);
            return r;
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view) { return FindItems(parentFolderId, (SearchFilter)null, view); }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ItemView view)
        {
            return FindItems(parentFolderId, string.IsNullOrWhiteSpace(queryString) ? null : new QueryStringFilter(queryString), view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            Store st;
            StoreFolder f = Resolve(parentFolderId, out st);
            var all = f.Items.Select(x => Item.Wrap(this, st, x)).Where(x => searchFilter == null || searchFilter.Matches(x))
                .OrderByDescending(x => x.DateTimeReceived).ToList();
            var r = new FindItemsResults<Item>();
            r.Fill(all, view);
            return r;
        }

        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet) { foreach (Item i in items) i.Load(); }

        public void UpdateItems(IEnumerable<Item> items, FolderId savedItemsDestinationFolderId, ConflictResolutionMode conflictResolution,
            MessageDisposition? messageDisposition, SendInvitationsOrCancellationsMode? sendInvitationsOrCancellationsMode)
        {
            foreach (Item i in items) i.Update(conflictResolution);
        }

        /// <summary>Resolves a name against the mailboxes of the store (the directory): address or display name containing it.</summary>
        public ICollection<NameResolution> ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            CheckCredentials(Credentials);
            var r = new List<NameResolution>();
            if (searchScope != ResolveNameSearchLocation.DirectoryOnly) return r;
            string n = (nameToResolve ?? "").Trim();
            if (n.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase)) n = n.Substring(5);
            foreach (string smtp in Store.Mailboxes())
            {
                string display = Store.OpenMailbox(smtp).Root.GetString("DisplayName") ?? smtp;
                if (n.Length == 0 || (smtp.IndexOf(n, StringComparison.OrdinalIgnoreCase) < 0 && display.IndexOf(n, StringComparison.OrdinalIgnoreCase) < 0)) continue;
                var c = returnContactDetails ? new Contact(this) : null;
                if (c != null) c.e.Set("DisplayName", display);
                r.Add(new NameResolution { Mailbox = new Mailbox(smtp) { MailboxType = Data.MailboxType.Mailbox }, Contact = c });
            }
            return r;
        }

        /// <summary>Ids are the same hex string in every format, so only the format tag changes.</summary>
        public AlternatePublicFolderId ConvertId(AlternatePublicFolderId id, IdFormat destinationFormat)
        {
            return new AlternatePublicFolderId { Format = destinationFormat, FolderId = id.FolderId };
        }
    }
}
