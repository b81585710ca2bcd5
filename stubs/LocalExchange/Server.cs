// Stand-in for the Exchange server: POX autodiscover, the EWS SOAP operations NorraDor sends and (Shell.cs) its remote PowerShell cmdlets, served over local HTTP from LocalStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LocalStore;

namespace LocalExchange
{
    public static partial class Server
    {
        const string M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        const string T = "http://schemas.microsoft.com/exchange/services/2006/types";

        /// <summary>Port from NORRADOR_EXCHANGE_PORT, default 8080.</summary>
        public static int Port
        {
            get { int p; return int.TryParse(Environment.GetEnvironmentVariable("NORRADOR_EXCHANGE_PORT"), out p) ? p : 8080; }
        }

        public static void Main()
        {
            Start(Port);
            Ldap.Start(Ldap.Port);
            Console.WriteLine("LocalExchange listening on port " + Port + ", its directory (LDAP) on port " + Ldap.Port + ", store " + Store.RootDirectory);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Accept, listener);
            return listener;
        }

        static void Accept(IAsyncResult ar)
        {
            var listener = (HttpListener)ar.AsyncState;
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); } catch { return; }
            listener.BeginGetContext(Accept, listener);
            try { Handle(ctx); }
            catch (Exception ex) { Reply(ctx, 500, Envelope("<s:Fault><faultcode>s:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></s:Fault>")); }
        }

        static void Handle(HttpListenerContext ctx)
        {
            // Basic authentication against the mailbox passwords of the local store.
            string user = null, password = null, auth = ctx.Request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon > 0) { user = pair.Substring(0, colon); password = pair.Substring(colon + 1); }
            }
            if (user == null || !Store.CheckPassword(user, password))
            {
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"LocalExchange\"");
                Reply(ctx, 401, "");
                return;
            }
            string path = ctx.Request.Url.AbsolutePath.ToLowerInvariant();
            if (ctx.Request.HttpMethod != "POST") { Reply(ctx, 200, ""); return; }
            if (path.Contains("/powershell")) { Reply(ctx, 200, Shell(user, System.Xml.Linq.XElement.Load(ctx.Request.InputStream))); return; }
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(ctx.Request.InputStream);
            if (path.EndsWith("/autodiscover/autodiscover.xml")) { Reply(ctx, 200, Autodiscover(ctx, doc)); return; }
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("m", M);
            ns.AddNamespace("t", T);
            var request = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            string body;
            switch (request == null ? "" : request.LocalName)
            {
                case "CreateFolder": body = CreateFolder(request, ns); break;
                case "ExportItems": body = ExportItems(request, ns); break;
                case "SearchMailboxes": body = SearchMailboxes(request, ns); break;
                default: Reply(ctx, 400, ""); return;
            }
            Reply(ctx, 200, Envelope("<m:" + request.LocalName + "Response xmlns:m=\"" + M + "\" xmlns:t=\"" + T + "\"><m:ResponseMessages>" + body + "</m:ResponseMessages></m:" + request.LocalName + "Response>"));
        }

        static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + body + "</s:Body></s:Envelope>";
        }

        static void Reply(HttpListenerContext ctx, int status, string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            ctx.Response.StatusCode = status;
            if (data.Length > 0) ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>POX autodiscover: the mailbox's user settings with EXCH and EXHTTP protocols pointing at this server.</summary>
        static string Autodiscover(HttpListenerContext ctx, XmlDocument request)
        {
            string email = request.GetElementsByTagName("EMailAddress").Cast<XmlNode>().Select(n => n.InnerText.Trim()).FirstOrDefault();
            string head = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006\">";
            if (!Store.MailboxExists(email))
                return head + "<Response><Error><ErrorCode>500</ErrorCode><Message>The email address can't be found.</Message></Error></Response></Autodiscover>";
            string host = ctx.Request.Url.Host, e = SecurityElement.Escape(email);
            string ews = "http://" + ctx.Request.Url.Authority + "/EWS/Exchange.asmx";
            return head + "<Response xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\">" +
                "<User><DisplayName>" + e + "</DisplayName><AutoDiscoverSMTPAddress>" + e + "</AutoDiscoverSMTPAddress></User>" +
                "<Account><AccountType>email</AccountType><Action>settings</Action>" +
                "<Protocol><Type>EXCH</Type><Server>" + host + "</Server><EwsUrl>" + ews + "</EwsUrl></Protocol>" +
                "<Protocol><Type>EXHTTP</Type><Server>" + host + "</Server><EwsUrl>" + ews + "</EwsUrl></Protocol>" +
                "</Account></Response></Autodiscover>";
        }

        /// <summary>Opens every mailbox (and archive) and the public folders, then finds the store holding the id.</summary>
        static Store Locate(string id)
        {
            foreach (string smtp in Store.Mailboxes())
            {
                Store.OpenMailbox(smtp);
                if (File.Exists(Path.Combine(Store.MailboxDirectory(smtp), "archive.xml"))) Store.OpenMailbox(smtp, true);
            }
            if (Store.MailboxExists(Store.PublicFoldersName)) Store.OpenPublicFolders();
            return id == null ? null : Store.Locate(id);
        }

        static string Text(XmlNode node, string xpath, XmlNamespaceManager ns)
        {
            XmlNode n = node.SelectSingleNode(xpath, ns);
            return n == null ? null : n.InnerText;
        }

        static string Error(string element, string code, string text)
        {
            return "<m:" + element + " ResponseClass=\"Error\"><m:MessageText>" + SecurityElement.Escape(text) + "</m:MessageText><m:ResponseCode>" + code + "</m:ResponseCode></m:" + element + ">";
        }

        static readonly Dictionary<string, string> DefaultClass = new Dictionary<string, string>
        {
            { "Folder", "IPF.Note" }, { "CalendarFolder", "IPF.Appointment" }, { "ContactsFolder", "IPF.Contact" }, { "TasksFolder", "IPF.Task" }
        };

        static string CreateFolder(XmlElement request, XmlNamespaceManager ns)
        {
            string parentId = Text(request, "m:ParentFolderId/t:FolderId/@Id", ns);
            Store store = Locate(parentId);
            StoreFolder parent = store == null ? null : store.FindFolder(parentId);
            var sb = new StringBuilder();
            foreach (XmlElement f in request.SelectNodes("m:Folders/*", ns))
            {
                string name = Text(f, "t:DisplayName", ns);
                if (parent == null) { sb.Append(Error("CreateFolderResponseMessage", "ErrorParentFolderNotFound", "The parent folder was not found.")); continue; }
                if (string.IsNullOrEmpty(name) || parent.Child(name) != null) { sb.Append(Error("CreateFolderResponseMessage", "ErrorFolderExists", "A folder with the specified name already exists.")); continue; }
                string cls;
                DefaultClass.TryGetValue(f.LocalName, out cls);
                StoreFolder folder = parent.AddFolder(name, Text(f, "t:FolderClass", ns) ?? cls ?? "IPF.Note");
                // Named extended properties are kept under their property name (e.g. "pstEntryID").
                foreach (XmlElement p in f.SelectNodes("t:ExtendedProperty", ns))
                    folder.Set(Text(p, "t:ExtendedFieldURI/@PropertyName", ns), Text(p, "t:Value", ns));
                foreach (XmlElement p in f.SelectNodes("t:PermissionSet/t:Permissions/t:Permission|t:PermissionSet/t:CalendarPermissions/t:CalendarPermission", ns))
                    folder.Permissions.Add(Permission(p, ns));
                sb.Append("<m:CreateFolderResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode><m:Folders><t:" + f.LocalName +
                    "><t:FolderId Id=\"" + folder.Id + "\"/></t:" + f.LocalName + "></m:Folders></m:CreateFolderResponseMessage>");
            }
            if (parent != null) store.Save();
            return sb.ToString();
        }

        /// <summary>MAPI rights of the named permission levels; other levels are built from the individual rights.</summary>
        static readonly Dictionary<string, int> RoleRights = new Dictionary<string, int>
        {
            { "Reviewer", 1025 }, { "Contributor", 1026 }, { "NoneditingAuthor", 1043 }, { "Author", 1051 },
            { "Editor", 1147 }, { "PublishingAuthor", 1179 }, { "PublishingEditor", 1275 }, { "Owner", 2043 }
        };

        static StorePermission Permission(XmlElement p, XmlNamespaceManager ns)
        {
            string level = Text(p, "t:PermissionLevel|t:CalendarPermissionLevel", ns) ?? "None";
            int rights;
            if (!RoleRights.TryGetValue(level, out rights))
            {
                Func<string, bool> yes = name => Text(p, "t:" + name, ns) == "true";
                string edit = Text(p, "t:EditItems", ns), delete = Text(p, "t:DeleteItems", ns);
                rights = (Text(p, "t:ReadItems", ns) == "FullDetails" ? 0x1 : 0) | (yes("CanCreateItems") ? 0x2 : 0)
                    | (edit == "Owned" ? 0x8 : edit == "All" ? 0x28 : 0) | (delete == "Owned" ? 0x10 : delete == "All" ? 0x50 : 0)
                    | (yes("CanCreateSubFolders") ? 0x80 : 0) | (yes("IsFolderOwner") ? 0x100 : 0)
                    | (yes("IsFolderContact") ? 0x200 : 0) | (yes("IsFolderVisible") ? 0x400 : 0);
            }
            string user = Text(p, "t:UserId/t:PrimarySmtpAddress", ns) ?? Text(p, "t:UserId/t:DistinguishedUser", ns);
            return new StorePermission { User = user, Level = level, Rights = rights };
        }

        static readonly XmlSerializer ItemSerializer = new XmlSerializer(typeof(StoreItem));

        /// <summary>Each item's data is its store XML, base64-encoded.</summary>
        static string ExportItems(XmlElement request, XmlNamespaceManager ns)
        {
            var sb = new StringBuilder();
            foreach (XmlElement i in request.SelectNodes("m:ItemIds/t:ItemId", ns))
            {
                string id = i.GetAttribute("Id");
                Store store = Locate(id);
                StoreFolder folder;
                StoreItem item = store == null ? null : store.FindItem(id, out folder);
                if (item == null) { sb.Append(Error("ExportItemsResponseMessage", "ErrorItemNotFound", "The specified object was not found in the store.")); continue; }
                string data;
                using (var w = new StringWriter()) { ItemSerializer.Serialize(w, item); data = Convert.ToBase64String(Encoding.UTF8.GetBytes(w.ToString())); }
                sb.Append("<m:ExportItemsResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode><m:ItemId Id=\"" + item.Id +
                    "\"/><m:Data>" + data + "</m:Data></m:ExportItemsResponseMessage>");
            }
            return sb.ToString();
        }

        static string X(object v) { return SecurityElement.Escape(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? ""); }

        /// <summary>eDiscovery search of the scoped mailboxes: totals, keyword statistics (one per OR alternative),
        /// mailbox statistics and, for PreviewOnly, one page of preview items after PageItemReference.</summary>
        static string SearchMailboxes(XmlElement request, XmlNamespaceManager ns)
        {
            string query = Text(request, "m:SearchQueries/t:MailboxQuery/t:Query", ns) ?? "";
            string type = Text(request, "m:ResultType", ns);
            int pageSize = int.Parse(Text(request, "m:PageSize", ns) ?? "0");
            string reference = Text(request, "m:PageItemReference", ns);
            Func<StoreItem, bool> matches = StoreQuery.Parse(query);
            var hits = new List<Tuple<string, StoreFolder, StoreItem>>();
            var stats = new StringBuilder();
            foreach (XmlElement scope in request.SelectNodes("m:SearchQueries/t:MailboxQuery/t:MailboxSearchScopes/t:MailboxSearchScope", ns))
            {
                string smtp = Text(scope, "t:Mailbox", ns);
                if (!Store.MailboxExists(smtp)) return Error("SearchMailboxesResponseMessage", "ErrorSearchableObjectNotFound", "The mailbox was not found: " + smtp);
                Store st = Store.OpenMailbox(smtp);
                int before = hits.Count;
                foreach (StoreFolder f in st.Root.Descendants())
                    foreach (StoreItem i in f.Items)
                        if (matches(i)) hits.Add(Tuple.Create(smtp, f, i));
                stats.Append("<t:MailboxStat><t:Mailbox><t:MailboxId>" + X(smtp) + "</t:MailboxId><t:DisplayName>" + X(st.Root.GetString("DisplayName") ?? smtp) +
                    "</t:DisplayName></t:Mailbox><t:ItemCount>" + (hits.Count - before) + "</t:ItemCount><t:Size>" + hits.Skip(before).Sum(h => h.Item3.SizeOf()) + "</t:Size></t:MailboxStat>");
            }
            var keywords = new StringBuilder();
            foreach (string alt in query.Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Distinct())
            {
                Func<StoreItem, bool> hit = StoreQuery.Parse(alt);
                var k = hits.Where(h => hit(h.Item3)).ToList();
                keywords.Append("<t:KeywordStat><t:Keyword>" + X(alt) + "</t:Keyword><t:ItemHits>" + k.Count + "</t:ItemHits><t:Size>" + k.Sum(h => h.Item3.SizeOf()) + "</t:Size></t:KeywordStat>");
            }
            var page = type == "PreviewOnly" ? hits.SkipWhile(h => reference != null && h.Item3.Id != reference).Skip(reference != null ? 1 : 0).Take(pageSize).ToList() : hits.Take(0).ToList();
            var items = new StringBuilder();
            foreach (var h in page)
            {
                StoreItem i = h.Item3;
                items.Append("<t:SearchPreviewItem><t:Id Id=\"" + i.Id + "\"/><t:Mailbox><t:MailboxId>" + X(h.Item1) + "</t:MailboxId><t:PrimarySmtpAddress>" + X(h.Item1) +
                    "</t:PrimarySmtpAddress></t:Mailbox><t:ParentId Id=\"" + h.Item2.Id + "\"/><t:ItemClass>" + X(i.Class) + "</t:ItemClass><t:UniqueHash>" + i.Id +
                    "</t:UniqueHash><t:SortValue>" + i.Id + "</t:SortValue><t:Sender>" + X(i.GetString("From")) + "</t:Sender><t:ReceivedTime>" + X(i.GetString("DateTimeReceived")) +
                    "</t:ReceivedTime><t:Subject>" + X(i.GetString("Subject")) + "</t:Subject><t:Size>" + i.SizeOf() + "</t:Size><t:Read>" + (i.GetString("IsRead") == "True" ? "true" : "false") + "</t:Read></t:SearchPreviewItem>");
            }
            return "<m:SearchMailboxesResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode><m:SearchMailboxesResult><t:ResultType>" + X(type) +
                "</t:ResultType><t:ItemCount>" + hits.Count + "</t:ItemCount><t:Size>" + hits.Sum(h => h.Item3.SizeOf()) + "</t:Size><t:PageItemCount>" + page.Count +
                "</t:PageItemCount><t:PageItemSize>" + page.Sum(h => h.Item3.SizeOf()) + "</t:PageItemSize><t:KeywordStats>" + keywords + "</t:KeywordStats><t:Items>" + items +
                "</t:Items><t:MailboxStats>" + stats + "</t:MailboxStats></m:SearchMailboxesResult></m:SearchMailboxesResponseMessage>";
        }
    }
}
