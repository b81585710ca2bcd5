using NorraDor.Custom_Objects;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace NorraDor.Utilities
{
    /// <summary>
    /// Shared helpers of the program: the log, throttling back-off, hex conversion, files and the
    /// on-premises directory lookups.
    /// </summary>
    public static partial class Utils
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Writes a timestamped line to the run's log file when one is open; with display set the
        /// line is also queued for the log window, which timer1_Tick empties.
        /// </summary>
        public static void DebugLog(string message, bool display = false)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            lock (logLock)
            {
                if (MainForm.Logwriter != null)
                {
                    MainForm.Logwriter.WriteLine(line);
                    MainForm.Logwriter.Flush();
                }
                if (display)
                {
                    MainForm.LogString += line + Environment.NewLine;
                }
            }
        }

        public static void LogException(Exception ex)
        {
            DebugLog("##### - Exception : " + ex, false);
        }

        /// <summary>
        /// A throttled EWS call carries its wait in BackOffMilliseconds; when present the thread
        /// sleeps that long and true tells the caller the wait is done.
        /// </summary>
        public static bool ProcessBackoff(Exception ex)
        {
            object backOff = ex.Data["BackOffMilliseconds"];
            int milliseconds;
            if (backOff == null || !int.TryParse(backOff.ToString(), out milliseconds))
            {
                return false;
            }
            DebugLog("Server busy back off for " + milliseconds + " milliseconds", true);
            Thread.Sleep(milliseconds);
            return true;
        }

        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            return StringToByteArray(hex);
        }

        public static string ByteToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static void DisableFileIndexing(string path)
        {
            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.NotContentIndexed);
        }

        /// <summary>
        /// Returns the path unchanged when no file has it, else the first free "name (n).ext".
        /// </summary>
        public static string MakeUnique(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string unique = path;
            for (int i = 1; File.Exists(unique); i++)
            {
                unique = Path.Combine(directory, name + " (" + i + ")" + extension);
            }
            return unique;
        }

        /// <summary>
        /// The PST work needs the Redemption library beside the program; its absence is logged.
        /// </summary>
        public static void CheckPreReq()
        {
            string dir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (!File.Exists(Path.Combine(dir, "Interop.Redemption.dll")) && !File.Exists(Path.Combine(dir, "ExRedemption.dll")))
            {
                DebugLog("##### - Prerequisite missing : Redemption library not found in " + dir, true);
            }
        }

        private static DirectoryEntry AdRoot(string dcServer, string userName, string password)
        {
            return new DirectoryEntry("LDAP://" + dcServer, userName, password);
        }

        public static bool TestAdCreds(string dcServer, string exchangeServer, string userName, string password)
        {
            try
            {
                // A search binds with the credentials, on Windows as under Mono, whose DirectoryEntry.NativeObject is not implemented.
                using (DirectoryEntry root = AdRoot(dcServer, userName, password))
                using (DirectorySearcher searcher = new DirectorySearcher(root))
                {
                    searcher.FindOne();
                }
                return true;
            }
            catch (Exception ex)
            {
                DebugLog("##### - Active Directory logon to " + dcServer + " failed : " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Every mail-enabled user with a mailbox database, limited to the named Exchange server
        /// when one is given.
        /// </summary>
        public static List<GMMailbox> GetMailboxesFromAd(string dcServer, string exchangeServer, string userName, string password)
        {
            List<GMMailbox> mailboxes = new List<GMMailbox>();
            try
            {
                using (DirectoryEntry root = AdRoot(dcServer, userName, password))
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=user)(homeMDB=*)(mail=*))"))
                {
                    searcher.PageSize = 1000;
                    foreach (SearchResult result in searcher.FindAll())
                    {
                        string homeServer = AdValue(result, "msExchHomeServerName");
                        if (!string.IsNullOrEmpty(exchangeServer) && !homeServer.ToLower().EndsWith("cn=" + exchangeServer.ToLower()))
                        {
                            continue;
                        }
                        GMMailbox mailbox = new GMMailbox();
                        mailbox.DisplayName = AdValue(result, "displayName");
                        mailbox.PrimarySMTPAddress = AdValue(result, "mail");
                        mailbox.Hidden = AdValue(result, "msExchHideFromAddressLists").ToLower() == "true";
                        mailbox.ExchangeGuid = AdGuid(result, "msExchMailboxGuid");
                        long version;
                        if (long.TryParse(AdValue(result, "msExchVersion"), out version))
                        {
                            mailbox.msExchVersion = version;
                        }
                        mailboxes.Add(mailbox);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog("##### - Reading mailboxes from Active Directory failed : " + ex.Message, true);
            }
            return mailboxes;
        }

        /// <summary>
        /// The directory entries of mail-enabled public folders keyed by their object GUID.
        /// </summary>
        public static Dictionary<string, PublicFolderAdProxy> GetPublicFolderProxysFromAd(string dcServer, string exchangeServer, string userName, string password)
        {
            Dictionary<string, PublicFolderAdProxy> proxies = new Dictionary<string, PublicFolderAdProxy>();
            using (DirectoryEntry root = AdRoot(dcServer, userName, password))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(objectClass=publicFolder)"))
            {
                searcher.PageSize = 1000;
                foreach (SearchResult result in searcher.FindAll())
                {
                    PublicFolderAdProxy proxy = new PublicFolderAdProxy();
                    proxy.GUID = AdGuid(result, "objectGUID");
                    proxy.PrimarySMTPAddress = AdValue(result, "mail");
                    proxy.EmailAddresses = ((System.Collections.IEnumerable)result.Properties["proxyAddresses"] ?? new object[0]).Cast<object>().Select(a => a.ToString()).ToList();
                    proxy.HideFromAddressList = AdValue(result, "msExchHideFromAddressLists").ToLower() == "true";
                    proxies[proxy.GUID] = proxy;
                }
            }
            return proxies;
        }

        /// <summary>
        /// The attribute's first value, null when the entry has none (Mono's directory client gives null
        /// for a missing attribute, Windows an empty collection).
        /// </summary>
        private static object AdFirst(SearchResult result, string name)
        {
            ResultPropertyValueCollection values = result.Properties[name];
            return values != null && values.Count > 0 ? values[0] : null;
        }

        private static string AdValue(SearchResult result, string name)
        {
            object value = AdFirst(result, name);
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// A GUID attribute as text: Windows gives its 16 bytes; Mono's directory client gives every value
        /// as a string (the bytes read as UTF-8), which is kept as it comes.
        /// </summary>
        private static string AdGuid(SearchResult result, string name)
        {
            object value = AdFirst(result, name);
            return value is byte[] ? new Guid((byte[])value).ToString() : (string)value;
        }

        /// <summary>
        /// The texts of the warning windows.
        /// </summary>
        public static class Messages
        {
            public static string NoArchiveWarningImport()
            {
                return "One or more of the queued mailboxes has no archive enabled. Enable the archive on the mailbox before importing into it, or import into the mailbox instead.";
            }

            public static string NoArchiveWarningExport()
            {
                return "This mailbox has no archive enabled, so there is no archive to export. Clear the archive option or enable the archive first.";
            }

            public static string PSTCorrupted()
            {
                return "The PST file could not be opened because it is damaged. Run the Inbox Repair Tool (scanpst.exe) on the file and queue it again.";
            }

            public static string PSTPasswordProtected()
            {
                return "The PST file is password protected. Remove the password in Outlook and queue the file again.";
            }

            public static string PSTFileAccess()
            {
                return "The PST file could not be read. Check that no other program has it open and that this account may read the file and its folder.";
            }

            public static string GenericPSTWarning()
            {
                return "The PST file could not be opened. Check that it is a valid Outlook data file, that it is not open elsewhere and that it is not damaged.";
            }

            public static string NoOffice365Mailbox()
            {
                return "No Office 365 mailbox was found for this address.";
            }

            public static string NonAdminAccount()
            {
                return "The account used is not an Exchange administrator. Remote PowerShell calls need an account with the Organization Management role.";
            }

            public static string MAPInotEnabled(string mailbox)
            {
                return "MAPI is not enabled on " + mailbox + ". Enable MAPI on the mailbox before exporting it.";
            }

            public static string MailboxHidden()
            {
                return "This mailbox is hidden from the address lists, so it can't be resolved. Unhide it before exporting it.";
            }

            public static string PublicFolderPSTImportWarning()
            {
                return "Importing a PST into a public folder needs Owner rights on the target folder for this account, and the public folder mailbox must be reachable over EWS.";
            }

            public static string PublicFolderBetaPSTImportWarning()
            {
                return "Importing from on-premises public folders into Exchange public folders is a beta feature. Check the result before removing the source.";
            }

            public static string NoPublicFolderMailboxWarning()
            {
                return "No public folder mailbox was found. Create a public folder mailbox in the target organisation first.";
            }

            public static string DiscoveryManagementRoleNotAssigned()
            {
                return "The account is not a member of the Discovery Management role group, which eDiscovery searches need. Assign the role and sign in again.";
            }

            public static string ImportCSVHeaderMissing()
            {
                return "The CSV file has no header row. The first line must name the columns, for example: PSTFileName,Mailbox,Destination";
            }

            public static string ExportCSVHeaderMissing()
            {
                return "The CSV file has no header row. The first line must name the columns, for example: Mailbox,Destination";
            }
        }

        /// <summary>
        /// Resets the TCP connections of this process so that a hung MAPI call fails (Windows
        /// IP Helper API).
        /// </summary>
        public static class Diconnector
        {
            public class TcpRow
            {
                public int ProcessId { get; set; }
                public IPEndPoint RemoteEndPoint { get; set; }
                public IPEndPoint LocalEndPoint { get; set; }
                public int State { get; set; }
            }

            public class TcpTable
            {
                public List<TcpRow> Rows = new List<TcpRow>();
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct MIB_TCPROW_OWNER_PID
            {
                public int state;
                public uint localAddr;
                public int localPort;
                public uint remoteAddr;
                public int remotePort;
                public int owningPid;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct MIB_TCPROW
            {
                public int state;
                public uint localAddr;
                public int localPort;
                public uint remoteAddr;
                public int remotePort;
            }

            [DllImport("iphlpapi.dll", SetLastError = true)]
            private static extern uint GetExtendedTcpTable(IntPtr table, ref int size, bool sorted, int family, int tableClass, int reserved);

            [DllImport("iphlpapi.dll")]
            private static extern int SetTcpEntry(ref MIB_TCPROW row);

            private static int Port(int networkPort)
            {
                return ((networkPort & 0xFF) << 8) | ((networkPort >> 8) & 0xFF);
            }

            public static class ManagedIpHelper
            {
                private const int TCP_TABLE_OWNER_PID_ALL = 5;

                public static TcpTable GetExtendedTcpTable(bool sorted)
                {
                    TcpTable table = new TcpTable();
                    foreach (MIB_TCPROW_OWNER_PID row in ReadRows(sorted))
                    {
                        table.Rows.Add(new TcpRow
                        {
                            ProcessId = row.owningPid,
                            State = row.state,
                            LocalEndPoint = new IPEndPoint(row.localAddr, Port(row.localPort)),
                            RemoteEndPoint = new IPEndPoint(row.remoteAddr, Port(row.remotePort))
                        });
                    }
                    return table;
                }

                internal static List<MIB_TCPROW_OWNER_PID> ReadRows(bool sorted)
                {
                    List<MIB_TCPROW_OWNER_PID> rows = new List<MIB_TCPROW_OWNER_PID>();
                    int size = 0;
                    Diconnector.GetExtendedTcpTable(IntPtr.Zero, ref size, sorted, 2, TCP_TABLE_OWNER_PID_ALL, 0);
                    IntPtr buffer = Marshal.AllocHGlobal(size);
                    try
                    {
                        if (Diconnector.GetExtendedTcpTable(buffer, ref size, sorted, 2, TCP_TABLE_OWNER_PID_ALL, 0) != 0)
                        {
                            return rows;
                        }
                        int count = Marshal.ReadInt32(buffer);
                        IntPtr rowPtr = buffer + 4;
                        for (int i = 0; i < count; i++)
                        {
                            rows.Add((MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_TCPROW_OWNER_PID)));
                            rowPtr += Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                    return rows;
                }
            }

            public static class Disconnecter
            {
                private const int MIB_TCP_STATE_DELETE_TCB = 12;

                /// <summary>
                /// Sets every TCP connection to the remote address to the delete state.
                /// </summary>
                public static void CloseRemoteIP(string address)
                {
                    uint remote = BitConverter.ToUInt32(IPAddress.Parse(address).GetAddressBytes(), 0);
                    foreach (MIB_TCPROW_OWNER_PID row in ManagedIpHelper.ReadRows(false).Where(r => r.remoteAddr == remote))
                    {
                        MIB_TCPROW reset = new MIB_TCPROW { state = MIB_TCP_STATE_DELETE_TCB, localAddr = row.localAddr, localPort = row.localPort, remoteAddr = row.remoteAddr, remotePort = row.remotePort };
                        SetTcpEntry(ref reset);
                    }
                }
            }
        }
    }
}

namespace Util
{
    /// <summary>
    /// The Triple DES helper of the licence code under the name that its callers use.
    /// </summary>
    public class Encryption3 : NorraDor.Custom_Objects.Encryption
    {
        public Encryption3(byte[] key, byte[] iV) : base(key, iV)
        {
        }
    }
}
