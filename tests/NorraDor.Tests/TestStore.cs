using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LocalStore;
using NorraDor.RedemptionCode;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorraDor.Tests
{
    /// <summary>A fresh temporary folder for the test's length: the user profile (userprofile), and in its "store" folder the local mailbox store (NORRADOR_STORE).</summary>
    public sealed class TestStore : IDisposable
    {
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "norrador-" + Guid.NewGuid().ToString("N"));

        /// <summary>The local Exchange stand-in, started once on a free port for the autodiscover, EWS and remote PowerShell calls.</summary>
        static readonly int Port = StartExchange();

        static int StartExchange()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            LocalExchange.Server.Start(port);
            return port;
        }

        /// <summary>The directory stand-in, started once on a free port: the DC server an on-premises Source page names.</summary>
        public static readonly string DomainController = "localhost:" + ((System.Net.IPEndPoint)LocalExchange.Ldap.Start(0).LocalEndpoint).Port;

        public TestStore()
        {
            Environment.SetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL", "http://localhost:" + Port + "/autodiscover/autodiscover.xml");
            Environment.SetEnvironmentVariable("NORRADOR_EWS_URL", "http://localhost:" + Port + "/EWS/Exchange.asmx");
            MainForm.PSServerName = "localhost:" + Port + "/PowerShell";
            System.IO.Directory.CreateDirectory(Directory);
            Environment.SetEnvironmentVariable("NORRADOR_STORE", Path.Combine(Directory, "store"));
            Environment.SetEnvironmentVariable("userprofile", Directory);
            // A form closed by an earlier test stops every later job, as quitting the program would.
            MainForm.ApplicationStop = false;
            // The queues, the mailbox list and the public folder list live as long as the program: a fresh start has none.
            MainForm.pstExportList.Clear();
            MainForm.pstImportList.Clear();
            MainForm.dmDestinationMailboxList.Clear();
            MainForm.DestinationPublicFolderEWS = null;
            // A fresh start is unlicensed until it reads the licence file.
            MainForm.IsLicenced = false;
            MainForm.Licence = null;
            MainForm.LicencedDomains.Clear();
        }

        /// <summary>Makes a mailbox with this password and returns its store.</summary>
        public Store Mailbox(string smtp, string password = "secret")
        {
            System.IO.Directory.CreateDirectory(Store.MailboxDirectory(smtp));
            File.WriteAllText(Path.Combine(Store.MailboxDirectory(smtp), "password.txt"), password);
            return Store.OpenMailbox(smtp);
        }

        /// <summary>Puts a message with this subject into the folder and returns it.</summary>
        public static StoreItem AddMail(StoreFolder folder, string subject)
        {
            var item = new StoreItem { Class = "IPM.Note" };
            item.Set("Subject", subject);
            folder.Items.Add(item);
            return item;
        }

        /// <summary>The subjects in a PST folder, read through RDOUtils in store order; null when the folder is not there.</summary>
        public static string[] Subjects(Redemption.RDOStore pst, string path)
        {
            var folder = RDOUtils.GetRDOFolderFromPath(path, pst.IPMRootFolder, false);
            return folder == null ? null : folder.Items.Cast<Redemption.RDOMail>().Select(m => m.Subject).ToArray();
        }

        public static Redemption.RDOStore OpenPst(string path)
        {
            return RDOUtils.LoadRedemptionDlls().Stores.AddPSTStore(path);
        }

        /// <summary>A control or field of the main window, as the wizard's own code sees it.</summary>
        public static T Control<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Calls a private method of the main window, as its own code does; a click handler (sender, EventArgs) given no
        /// arguments gets a null sender and empty event arguments.
        /// </summary>
        public static object Call(MainForm form, string method, params object[] args)
        {
            MethodInfo m = typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            return m.Invoke(form, args.Length == 0 && m.GetParameters().Length == 2 ? new object[] { null, EventArgs.Empty } : args);
        }

        /// <summary>Fills the admin credentials on the main window's sign-in page.</summary>
        public static void SignIn(MainForm form, string user, string password = "secret")
        {
            Control<System.Windows.Forms.TextBox>(form, "unUserName").Text = user;
            Control<System.Windows.Forms.TextBox>(form, "pnPassword").Text = password;
        }

        /// <summary>Waits, keeping the window's messages flowing, until the job the window started on ProcessThread ends.</summary>
        public static void WaitForJob(MainForm form)
        {
            while (Control<System.Threading.Thread>(form, "ProcessThread").IsAlive)
                System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>Once a window that isIt picks is open (a modal dialog the code under test shows), acts on it as a user would.</summary>
        public static void WhenOpen(Func<System.Windows.Forms.Form, bool> isIt, Action<System.Windows.Forms.Form> act)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(isIt);
                if (dialog == null) return;
                System.Windows.Forms.Application.Idle -= idle;
                act(dialog);
            };
            System.Windows.Forms.Application.Idle += idle;
        }

        /// <summary>Answers the next file dialog with this path, as a user typing it and pressing Open.</summary>
        public static void AnswerFileDialog(string path)
        {
            WhenOpen(f => f.Text == "Open", dialog =>
            {
                dialog.Controls.OfType<System.Windows.Forms.ComboBox>().First(c => c.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == "Open").PerformClick();
            });
        }

        /// <summary>
        /// The export tab's last steps: this directory as the folder dialog leaves it, the chosen source added to the queue,
        /// then Start Export, waiting for the export to end.
        /// </summary>
        public static void StartExport(MainForm form, string directory)
        {
            Control<System.Windows.Forms.Label>(form, "DnDirectoryName").Text = directory;
            Call(form, "AddToExportQueue_Click");
            Call(form, "NextButton_Click");
            WaitForJob(form);
        }

        /// <summary>Answers the next mailbox list: this mailbox selected, then Select Mailbox.</summary>
        public static void AnswerMailboxSelect(string smtp)
        {
            WhenOpen(f => f is NorraDor.Forms.ExportMailboxSelect, dialog =>
            {
                var grid = (System.Windows.Forms.DataGridView)dialog.Controls.Find("dnDestinationMailboxGrid", true)[0];
                grid.ClearSelection();
                grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().First(r => r.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Any(c => smtp.Equals(c.Value))).Selected = true;
                ((System.Windows.Forms.Button)dialog.Controls.Find("SelectMailbox", true)[0]).PerformClick();
            });
        }

        /// <summary>Answers the next public folder picker: this folder below the public folder root selected, then Select Folder.</summary>
        public static void AnswerPublicFolderPicker(string name)
        {
            WhenOpen(f => f is NorraDor.Forms.SelectPublicFolderDestination, dialog =>
            {
                var tree = (System.Windows.Forms.TreeView)dialog.Controls.Find("nfpPublicFolderSelectTree", true)[0];
                tree.SelectedNode = name == null ? tree.Nodes[0] : tree.Nodes[0].Nodes[name];
                ((System.Windows.Forms.Button)dialog.Controls.Find("ntfSelectFolder", true)[0]).PerformClick();
            });
        }

        public void Dispose()
        {
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
