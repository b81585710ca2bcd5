// Stand-in for the Exchange management shell that remote PowerShell reaches (any path with /powershell): the cmdlets
// NorraDor's RemotePSUtils sends, carried here by stubs/PowerShell (wire format in its Runspaces.cs) and run on
// LocalStore. Mailbox rights and management role assignments are lists kept as properties of the mailbox's root folder
// ("FullAccess", "ManagementRoles"); public folder client permissions are the folders' own permission lists. A command
// not written here answers as an unknown command does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using LocalStore;

namespace LocalExchange
{
    public static partial class Server
    {
        /// <summary>A cmdlet: its parameters, the identities piped into it and the signed-in user; errors it adds are non-terminating.</summary>
        delegate IEnumerable<XElement> Cmdlet(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors);

        static readonly Dictionary<string, Cmdlet> Cmdlets = new Dictionary<string, Cmdlet>(StringComparer.OrdinalIgnoreCase)
        {
            { "Get-Mailbox", GetMailbox },
            { "Get-MailboxStatistics", GetMailboxStatistics },
            { "Get-MailboxFolderStatistics", GetMailboxFolderStatistics },
            { "Get-MailboxPermission", (a, i, u, e) => Mailboxes(a, i, e).SelectMany(m => Listed(Root(m), "FullAccess", Arg(a, "User")).Select(p => Permission(m, p, "FullAccess"))).ToList() },
            { "Add-MailboxPermission", (a, i, u, e) => Mailboxes(a, i, e).Select(m => { Change(Root(m), Arg(a, "AccessRights"), Arg(a, "User"), true); return Permission(m, Arg(a, "User"), Arg(a, "AccessRights")); }).ToList() },
            { "Remove-MailboxPermission", (a, i, u, e) => { foreach (string m in Mailboxes(a, i, e)) Change(Root(m), Arg(a, "AccessRights"), Arg(a, "User"), false); return new XElement[0]; } },
            { "Get-CASMailbox", (a, i, u, e) => Mailboxes(a, i, e).Select(m => Obj("Identity", m, "EwsEnabled", true, "MAPIEnabled", true)).ToList() },
            { "Get-ManagementRoleAssignment", (a, i, u, e) => Listed(Root(Arg(a, "RoleAssignee") ?? u), "ManagementRoles", Arg(a, "Role"))
                .Select(r => Obj("Role", r, "RoleAssigneeName", Arg(a, "RoleAssignee") ?? u, "RoleAssignmentDelegationType", "Regular")).ToList() },
            { "New-ManagementRoleAssignment", (a, i, u, e) => { Change(Root(Arg(a, "User")), "ManagementRoles", Arg(a, "Role"), true);
                return new[] { Obj("Role", Arg(a, "Role"), "RoleAssigneeName", Arg(a, "User"), "RoleAssignmentDelegationType", "Regular") }; } },
            // The organization here has nothing to customize.
            { "Enable-OrganizationCustomization", (a, i, u, e) => new XElement[0] },
            { "Test-MAPIConnectivity", (a, i, u, e) => Mailboxes(a, i, e).Select(m => Archive(m, a) == null ? Obj("Result", "Failure", "Error", "The mailbox has no archive.") : Obj("Result", "Success", "Error", null)).ToList() },
            { "Get-AcceptedDomain", (a, i, u, e) => Store.Mailboxes().Where(m => m.Contains("@")).Select(m => m.Substring(m.IndexOf('@') + 1).ToLowerInvariant()).Distinct().Select(d => Obj("DomainName", d, "Name", d)).ToList() },
            { "Get-Command", (a, i, u, e) => Cmdlets.ContainsKey(Arg(a, "Name")) ? new[] { Obj("Name", Arg(a, "Name")) }
                : new[] { Error(e, "CommandNotFoundException", "The term '" + Arg(a, "Name") + "' is not recognized as the name of a cmdlet.") }.Where(o => o != null) },
            { "Get-PublicFolder", GetPublicFolder },
            { "Get-PublicFolderClientPermission", GetPublicFolderClientPermission },
            { "Add-PublicFolderClientPermission", AddPublicFolderClientPermission },
            { "Remove-PublicFolderClientPermission", (a, i, u, e) => { foreach (StoreFolder f in PublicFolders(a, i, e)) { f.Permissions.RemoveAll(p => Same(p.User, Arg(a, "User"))); f.Store.Save(); } return new XElement[0]; } },
            // All public folders lie in one store here, so there is no hierarchy to synchronize.
            { "Update-PublicFolderMailbox", (a, i, u, e) => new XElement[0] },
        };

        static string Shell(string user, XElement pipeline)
        {
            var result = new XElement("Result");
            var errors = new List<XElement>();
            List<string> input = pipeline.Elements("Input").Select(i => i.Value).ToList();
            List<XElement> output = new List<XElement>();
            foreach (XElement command in pipeline.Elements("Command"))
            {
                string name = (string)command.Attribute("Name");
                Cmdlet cmdlet;
                if (!Cmdlets.TryGetValue(name, out cmdlet))
                {
                    result.Add(new XElement("Fault", "The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program."));
                    return result.ToString();
                }
                var args = command.Elements("Parameter").ToDictionary(p => (string)p.Attribute("Name"), ArgValue, StringComparer.OrdinalIgnoreCase);
                // The objects of the command before are piped into this one by their Identity.
                if (command.ElementsBeforeSelf("Command").Any())
                    input = output.Select(o => o.Elements("Property").Where(p => (string)p.Attribute("Name") == "Identity").Select(p => p.Value).FirstOrDefault()).ToList();
                output = cmdlet(args, input, user, errors).ToList();
            }
            result.Add(output, errors);
            return result.ToString();
        }

        static object ArgValue(XElement p)
        {
            switch ((string)p.Attribute("Type"))
            {
                case "Boolean": return bool.Parse(p.Value);
                case "List": return p.Elements("Item").Select(i => i.Value).ToList();
                default: return p.Value;
            }
        }

        static string Arg(Dictionary<string, object> args, string name)
        {
            object v;
            return args.TryGetValue(name, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        static bool Switch(Dictionary<string, object> args, string name) { object v; return args.TryGetValue(name, out v) && v is bool && (bool)v; }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        /// <summary>An output object from name/value pairs; a list value is written as Type="List".</summary>
        static XElement Obj(params object[] pairs)
        {
            var obj = new XElement("Object");
            for (int n = 0; n < pairs.Length; n += 2)
            {
                var property = new XElement("Property", new XAttribute("Name", pairs[n]));
                object value = pairs[n + 1];
                if (value is IEnumerable && !(value is string))
                    property.Add(new XAttribute("Type", "List"), ((IEnumerable)value).Cast<object>().Select(v => new XElement("Item", v)));
                else if (value != null)
                    property.Add(new XAttribute("Type", value.GetType().Name), value is DateTime ? ((DateTime)value).ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture));
                obj.Add(property);
            }
            return obj;
        }

        /// <summary>Adds a non-terminating error and returns null, so a cmdlet can yield it in place of an object.</summary>
        static XElement Error(List<XElement> errors, string reason, string message)
        {
            errors.Add(new XElement("Error", new XAttribute("Reason", reason), message));
            return null;
        }

        static bool IsMailbox(string smtp) { return !Same(smtp, Store.PublicFoldersName) && Store.MailboxExists(smtp); }

        static StoreFolder Root(string smtp) { return IsMailbox(smtp) ? Store.OpenMailbox(smtp).Root : null; }

        static StoreFolder ArchiveRoot(string smtp)
        {
            return File.Exists(Path.Combine(Store.MailboxDirectory(smtp), "archive.xml")) ? Store.OpenMailbox(smtp, true).Root : null;
        }

        /// <summary>The mailbox's archive root when the Archive switch is set (null without an archive), else its own root.</summary>
        static StoreFolder Archive(string smtp, Dictionary<string, object> args) { return Switch(args, "Archive") ? ArchiveRoot(smtp) : Root(smtp); }

        /// <summary>The mailboxes named by Identity, else the ones piped in; an unknown one is an error.</summary>
        static List<string> Mailboxes(Dictionary<string, object> args, List<string> input, List<XElement> errors)
        {
            string identity = Arg(args, "Identity");
            var found = new List<string>();
            foreach (string m in identity != null ? new List<string> { identity } : input)
            {
                if (IsMailbox(m)) found.Add(Store.Mailboxes().First(x => Same(x, m.Trim())));
                else Error(errors, "ManagementObjectNotFoundException", "The operation couldn't be performed because object '" + m + "' couldn't be found.");
            }
            return found;
        }

        static List<string> Listed(StoreFolder root, string list, string value)
        {
            if (root == null) return new List<string>();
            return (root.GetString(list) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(v => value == null || Same(v, value)).ToList();
        }

        static void Change(StoreFolder root, string list, string value, bool add)
        {
            List<string> values = Listed(root, list, null);
            values.RemoveAll(v => Same(v, value));
            if (add) values.Add(value);
            root.Set(list, string.Join(";", values));
            root.Store.Save();
        }

        static XElement Permission(string mailbox, string user, string right)
        {
            return Obj("Identity", mailbox, "User", user, "AccessRights", new[] { right }, "Deny", false, "IsInherited", false);
        }

        static string Size(long bytes)
        {
            return (bytes / 1048576.0).ToString("0.##", CultureInfo.InvariantCulture) + " MB (" + bytes.ToString("N0", CultureInfo.InvariantCulture) + " bytes)";
        }

        static long Bytes(StoreFolder folder) { return new[] { folder }.Concat(folder.Descendants()).SelectMany(f => f.Items).Sum(i => (long)i.SizeOf()); }

        static IEnumerable<XElement> GetMailbox(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            if (Switch(args, "PublicFolder"))
            {
                if (!Store.MailboxExists(Store.PublicFoldersName)) return new XElement[0];
                string domain = user.Substring(user.IndexOf('@') + 1);
                return new[] { Obj("Identity", Store.PublicFoldersName, "Name", Store.PublicFoldersName, "PrimarySmtpAddress", Store.PublicFoldersName + "@" + domain,
                    "ExchangeGuid", new Guid(Store.OpenPublicFolders().Root.Id).ToString(), "IsRootPublicFolderMailbox", true) };
            }
            // No mailbox is ever deleted into a recoverable state here.
            if (Switch(args, "SoftDeleted")) return new XElement[0];
            IEnumerable<string> names = args.ContainsKey("Identity") ? Mailboxes(args, input, errors) : Store.Mailboxes();
            var list = new List<XElement>();
            foreach (string smtp in names)
            {
                StoreFolder root = Root(smtp), archive = ArchiveRoot(smtp);
                if (Switch(args, "Archive") && archive == null) continue;
                XElement mailbox = Obj("Identity", smtp, "Name", smtp, "DisplayName", root.GetString("DisplayName") ?? smtp, "PrimarySmtpAddress", smtp,
                    "ExchangeGuid", new Guid(root.Id).ToString(), "ArchiveGuid", archive == null ? Guid.Empty.ToString() : new Guid(archive.Id).ToString(),
                    "ArchiveStatus", archive == null ? "None" : "Active", "ArchiveDatabase", archive == null ? null : archive.Store.FilePath,
                    "RecipientTypeDetails", "UserMailbox", "HiddenFromAddressListsEnabled", false,
                    "EmailAddresses", new[] { "SMTP:" + smtp }, "ProtocolSettings", new string[0]);
                if (Filter(mailbox, Arg(args, "Filter"))) list.Add(mailbox);
            }
            int size;
            return int.TryParse(Arg(args, "ResultSize"), out size) ? list.Take(size) : list;
        }

        /// <summary>
        /// An OPATH filter such as {RecipientTypeDetails -eq 'UserMailbox' -and DisplayName -like 'A*'}: comparisons
        /// (-eq, -ne, -like, -notlike) of a property with a quoted value, joined by -and, then -or.
        /// </summary>
        static bool Filter(XElement obj, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;
            return Regex.Split(filter.Trim().Trim('{', '}'), @"\s+-or\s+", RegexOptions.IgnoreCase).Any(any =>
                Regex.Split(any, @"\s+-and\s+", RegexOptions.IgnoreCase).All(term =>
                {
                    Match m = Regex.Match(term.Trim().Trim('(', ')'), @"^(\w+)\s+-(eq|ne|like|notlike)\s+['""](.*)['""]$", RegexOptions.IgnoreCase);
                    if (!m.Success) throw new ArgumentException("Invalid filter syntax: " + filter);
                    string value = obj.Elements("Property").Where(p => Same((string)p.Attribute("Name"), m.Groups[1].Value)).Select(p => p.Value).FirstOrDefault() ?? "";
                    string op = m.Groups[2].Value.ToLowerInvariant();
                    bool match = op.EndsWith("like")
                        ? Regex.IsMatch(value, "^" + Regex.Escape(m.Groups[3].Value).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase)
                        : Same(value, m.Groups[3].Value);
                    return op == "eq" || op == "like" ? match : !match;
                }));
        }

        static IEnumerable<XElement> GetMailboxStatistics(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            foreach (string smtp in Mailboxes(args, input, errors))
            {
                StoreFolder root = Archive(smtp, args);
                if (root == null) { Error(errors, "ManagementObjectNotFoundException", "The mailbox '" + smtp + "' has no archive."); continue; }
                yield return Obj("Identity", smtp, "DisplayName", Root(smtp).GetString("DisplayName") ?? smtp, "MailboxGuid", new Guid(root.Id).ToString(),
                    "ItemCount", (long)new[] { root }.Concat(root.Descendants()).Sum(f => f.Items.Count), "TotalItemSize", Size(Bytes(root)),
                    "LastLogonTime", File.GetLastWriteTime(root.Store.FilePath));
            }
        }

        static IEnumerable<XElement> GetMailboxFolderStatistics(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            foreach (string smtp in Mailboxes(args, input, errors))
            {
                StoreFolder root = Archive(smtp, args);
                if (root == null) { Error(errors, "ManagementObjectNotFoundException", "The mailbox '" + smtp + "' has no archive."); continue; }
                foreach (StoreFolder f in new[] { root }.Concat(root.Descendants()))
                    yield return Obj("Identity", smtp + f.Path, "Name", f.Parent == null ? "Top of Information Store" : f.Name, "FolderPath", f.Parent == null ? "/" : f.Path.Replace('\\', '/'),
                        "FolderType", f.Parent == null ? "Root" : "User", "ItemsInFolder", f.Items.Count, "FolderAndSubfolderSize", Size(Bytes(f)));
            }
        }

        /// <summary>The public folder an Identity names: "\" or nothing for the root, a \path, or a folder's hex entry id.</summary>
        static StoreFolder PublicFolder(string identity)
        {
            if (!Store.MailboxExists(Store.PublicFoldersName)) return null;
            StoreFolder folder = Store.OpenPublicFolders().Root;
            if (!string.IsNullOrEmpty(identity) && !identity.StartsWith("\\"))
                return folder.Store.FindFolder(identity.ToUpperInvariant());
            foreach (string part in (identity ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                if ((folder = folder.Child(part)) == null) break;
            return folder;
        }

        static string PublicFolderPath(StoreFolder folder) { return folder.Parent == null ? "\\" : folder.Path; }

        static List<StoreFolder> PublicFolders(Dictionary<string, object> args, List<string> input, List<XElement> errors)
        {
            var found = new List<StoreFolder>();
            foreach (string identity in args.ContainsKey("Identity") ? new List<string> { Arg(args, "Identity") } : input)
            {
                StoreFolder folder = PublicFolder(identity);
                if (folder != null) found.Add(folder);
                else Error(errors, "ManagementObjectNotFoundException", "The operation couldn't be performed because object '" + identity + "' couldn't be found.");
            }
            return found;
        }

        static IEnumerable<XElement> GetPublicFolder(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            if (!args.ContainsKey("Identity") && input.Count == 0)
                input = new List<string> { "\\" };
            IEnumerable<StoreFolder> folders = PublicFolders(args, input, errors);
            if (Switch(args, "Recurse"))
                folders = folders.SelectMany(f => new[] { f }.Concat(f.Descendants()));
            int size;
            if (int.TryParse(Arg(args, "ResultSize"), out size))
                folders = folders.Take(size);
            return folders.Select(f => Obj("Identity", PublicFolderPath(f), "Name", f.Parent == null ? "IPM_SUBTREE" : f.Name, "ParentPath", f.Parent == null ? null : PublicFolderPath(f.Parent),
                "EntryId", f.Id, "FolderClass", f.Class)).ToList();
        }

        static IEnumerable<XElement> GetPublicFolderClientPermission(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            string who = Arg(args, "User");
            foreach (StoreFolder folder in PublicFolders(args, input, errors))
            {
                List<StorePermission> found = folder.Permissions.Where(p => who == null || Same(p.User, who)).ToList();
                if (found.Count == 0)
                    Error(errors, "UserNotFoundInPermissionEntryException", "There is no existing permission entry found for user: " + who + ".");
                foreach (StorePermission p in found)
                    yield return Obj("Identity", PublicFolderPath(folder), "User", p.User, "AccessRights", new[] { p.Level });
            }
        }

        static IEnumerable<XElement> AddPublicFolderClientPermission(Dictionary<string, object> args, List<string> input, string user, List<XElement> errors)
        {
            string who = Arg(args, "User"), level = Arg(args, "AccessRights");
            foreach (StoreFolder folder in PublicFolders(args, input, errors))
            {
                if (folder.Permissions.Any(p => Same(p.User, who)))
                {
                    Error(errors, "UserAlreadyExistsInPermissionEntryException", "An existing permission entry was found for user: " + who + ".");
                    continue;
                }
                int rights;
                RoleRights.TryGetValue(level, out rights);
                folder.Permissions.Add(new StorePermission { User = who, Level = level, Rights = rights });
                folder.Store.Save();
                yield return Obj("Identity", PublicFolderPath(folder), "User", who, "AccessRights", new[] { level });
            }
        }
    }
}
