// Stand-in for the Active Directory domain controller that the on-premises jobs read (Utilities.Utils through
// System.DirectoryServices): LDAP v3 over TCP on NORRADOR_LDAP_PORT (default 3890), the PDUs Mono's directory client
// sends (simple bind, search, unbind) in BER. A bind name is user@domain, DOMAIN\user (DOMAIN the first label of the
// mailbox's domain) or the user alone, its password the one LocalStore holds for that mailbox. The entries come from LocalStore: a user
// per mailbox with its Exchange attributes, and a publicFolder per mail-enabled public folder (one whose PR_PF_PROXY,
// 0x671D, holds its object GUID), mail-enabled under the signed-in domain as Exchange does by default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LocalStore;

namespace LocalExchange
{
    public static class Ldap
    {
        /// <summary>Port from NORRADOR_LDAP_PORT, default 3890.</summary>
        public static int Port
        {
            get { int p; return int.TryParse(Environment.GetEnvironmentVariable("NORRADOR_LDAP_PORT"), out p) ? p : 3890; }
        }

        public static TcpListener Start(int port)
        {
            TcpListener listener = TcpListener.Create(port);
            listener.Start();
            new Thread(() =>
            {
                for (;;)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>A BER element: its tag, its content and, when constructed, the elements inside.</summary>
        class Ber
        {
            public int Tag;
            public byte[] Data;
            public List<Ber> Items = new List<Ber>();
            public Ber this[int i] { get { return Items[i]; } }
            public string Text { get { return Encoding.UTF8.GetString(Data); } }
            public int Int { get { return Data.Aggregate(0, (n, b) => n << 8 | b); } }

            /// <summary>The next element of the stream; null at its end.</summary>
            public static Ber Read(Stream s)
            {
                int tag = s.ReadByte(), length = s.ReadByte();
                if (tag < 0 || length < 0) return null;
                if (length > 0x80)
                    length = Exactly(s, length & 0x7F).Aggregate(0, (n, b) => n << 8 | b);
                var e = new Ber { Tag = tag, Data = Exactly(s, length) };
                if ((tag & 0x20) != 0)
                    for (var inner = new MemoryStream(e.Data); inner.Position < inner.Length; )
                        e.Items.Add(Read(inner));
                return e;
            }

            static byte[] Exactly(Stream s, int n)
            {
                var b = new byte[n];
                for (int got = 0, r; got < n; got += r)
                    if ((r = s.Read(b, got, n - got)) == 0) throw new EndOfStreamException();
                return b;
            }
        }

        static byte[] Tlv(int tag, params byte[][] content)
        {
            byte[] data = content.SelectMany(c => c).ToArray();
            // Short form up to 127, else 0x80 + the count of length bytes, then the length itself.
            var length = new List<byte>();
            for (int n = data.Length; n > 0 && data.Length > 0x7F; n >>= 8) length.Insert(0, (byte)n);
            length.Insert(0, (byte)(length.Count > 0 ? 0x80 | length.Count : data.Length));
            return new[] { (byte)tag }.Concat(length).Concat(data).ToArray();
        }

        /// <summary>A non-negative integer in the fewest bytes that keep its sign bit clear.</summary>
        static byte[] Int(int tag, int n)
        {
            var b = new List<byte> { (byte)n };
            for (; n > 0x7F; n >>= 8) b.Insert(0, (byte)(n >> 8));
            return Tlv(tag, b.ToArray());
        }

        static byte[] Str(string s) { return Tlv(0x04, Encoding.UTF8.GetBytes(s)); }

        /// <summary>LDAPResult: result code, matched DN, diagnostic message.</summary>
        static byte[] Result(int op, int code, string message) { return Tlv(op, Int(0x0A, code), Str(""), Str(message)); }

        static void Send(Stream s, int id, byte[] op)
        {
            byte[] pdu = Tlv(0x30, Int(0x02, id), op);
            s.Write(pdu, 0, pdu.Length);
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (Stream s = client.GetStream())
            {
                string account = null;
                try
                {
                    for (Ber message; (message = Ber.Read(s)) != null; )
                    {
                        int id = message[0].Int;
                        Ber op = message[1];
                        switch (op.Tag)
                        {
                            case 0x60:
                                // BindRequest: version, name, [0] simple password.
                                account = Store.Account(op[1].Text);
                                if (account == null || !Store.CheckPassword(account, op[2].Text))
                                {
                                    account = null;
                                    Send(s, id, Result(0x61, 49, "Invalid credentials"));
                                }
                                else
                                    Send(s, id, Result(0x61, 0, ""));
                                break;
                            case 0x42:
                                return;
                            case 0x63:
                                // SearchRequest: base, scope, aliases, size limit, time limit, types only, filter, attributes.
                                if (account == null)
                                {
                                    Send(s, id, Result(0x65, 1, "A successful bind must come first"));
                                    break;
                                }
                                List<KeyValuePair<string, Dictionary<string, List<byte[]>>>> found;
                                try
                                {
                                    found = Entries(account.Substring(account.IndexOf('@') + 1))
                                        .Where(e => e.Key.EndsWith(op[0].Text, StringComparison.OrdinalIgnoreCase) && Matches(op[6], e.Value)).ToList();
                                }
                                catch (NotSupportedException ex)
                                {
                                    Send(s, id, Result(0x65, 53, ex.Message));
                                    break;
                                }
                                List<string> wanted = op[7].Items.Select(a => a.Text).ToList();
                                foreach (var entry in found)
                                {
                                    Send(s, id, Tlv(0x64, Str(entry.Key), Tlv(0x30, entry.Value
                                        .Where(a => wanted.Count == 0 || wanted.Contains(a.Key, StringComparer.OrdinalIgnoreCase))
                                        .Select(a => Tlv(0x30, Str(a.Key), Tlv(0x31, a.Value.Select(v => Tlv(0x04, v)).ToArray()))).ToArray())));
                                }
                                Send(s, id, Result(0x65, 0, ""));
                                break;
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Filter: and [0], or [1], not [2], equalityMatch [3] (values compared ignoring case), present [7].</summary>
        static bool Matches(Ber filter, Dictionary<string, List<byte[]>> entry)
        {
            List<byte[]> values;
            switch (filter.Tag)
            {
                case 0xA0: return filter.Items.All(f => Matches(f, entry));
                case 0xA1: return filter.Items.Any(f => Matches(f, entry));
                case 0xA2: return !Matches(filter[0], entry);
                case 0xA3: return entry.TryGetValue(filter[0].Text, out values) && values.Any(v => Encoding.UTF8.GetString(v).Equals(filter[1].Text, StringComparison.OrdinalIgnoreCase));
                case 0x87: return entry.ContainsKey(filter.Text);
                default: throw new NotSupportedException("LDAP filter choice " + filter.Tag.ToString("X2"));
            }
        }

        static string Dc(string domain) { return string.Join(",", domain.Split('.').Select(p => "DC=" + p)); }

        /// <summary>Every entry by its DN, each attribute's values as sent.</summary>
        static Dictionary<string, Dictionary<string, List<byte[]>>> Entries(string domain)
        {
            const string group = "Exchange Administrative Group (FYDIBOHF23SPDLT)";
            string organization = domain.Split('.')[0];
            var entries = new Dictionary<string, Dictionary<string, List<byte[]>>>(StringComparer.OrdinalIgnoreCase);
            Func<object[], Dictionary<string, List<byte[]>>> entry = pairs =>
            {
                var e = new Dictionary<string, List<byte[]>>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < pairs.Length; i += 2)
                    e[(string)pairs[i]] = (pairs[i + 1] as string[] ?? new[] { pairs[i + 1] }).Select(v => v as byte[] ?? Encoding.UTF8.GetBytes((string)v)).ToList();
                return e;
            };
            foreach (string smtp in Store.Mailboxes().Where(m => m.Contains("@")))
            {
                string user = smtp.Substring(0, smtp.IndexOf('@')), dc = Dc(smtp.Substring(smtp.IndexOf('@') + 1));
                StoreFolder root = Store.OpenMailbox(smtp).Root;
                entries["CN=" + user + ",CN=Users," + dc] = entry(new object[] {
                    "objectClass", new[] { "top", "person", "organizationalPerson", "user" }, "cn", user, "sAMAccountName", user, "userPrincipalName", smtp,
                    "mail", smtp, "displayName", root.GetString("DisplayName") ?? smtp, "proxyAddresses", "SMTP:" + smtp,
                    "homeMDB", "CN=Mailbox Database,CN=Databases,CN=" + group + ",CN=Administrative Groups,CN=" + organization + ",CN=Microsoft Exchange,CN=Services,CN=Configuration," + dc,
                    "msExchHomeServerName", "/o=" + organization + "/ou=" + group + "/cn=Configuration/cn=Servers/cn=" + Environment.MachineName,
                    "msExchMailboxGuid", new Guid(root.Id).ToByteArray(), "msExchVersion", "88218628259840", "msExchHideFromAddressLists", "FALSE" });
            }
            if (Store.MailboxExists(Store.PublicFoldersName))
                foreach (StoreFolder f in Store.OpenPublicFolders().Root.Descendants())
                {
                    var guid = f.Get("http://schemas.microsoft.com/mapi/proptag/0x671D0102") as byte[];
                    if (guid == null)
                        continue;
                    string mail = Regex.Replace(f.Name, @"[^\w.-]", "") + "@" + domain;
                    entries["CN=" + f.Name + ",CN=Microsoft Exchange System Objects," + Dc(domain)] = entry(new object[] {
                        "objectClass", new[] { "top", "publicFolder" }, "cn", f.Name, "displayName", f.Name, "objectGUID", guid,
                        "mail", mail, "proxyAddresses", "SMTP:" + mail, "msExchHideFromAddressLists", "TRUE" });
                }
            return entries;
        }
    }
}
