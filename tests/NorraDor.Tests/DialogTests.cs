using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LocalStore;
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.Forms;
using Xunit;

namespace NorraDor.Tests
{
    public class DialogTests
    {
        static T Get<T>(Form form, string name) { return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form); }

        static T Open<T>(T form) where T : Form { form.Show(); Application.DoEvents(); return form; }

        static void Toggle(ToggleSwitch toggle)
        {
            typeof(ToggleSwitch).GetMethod("Side_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toggle, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        [Fact]
        public void FolderFilterFormSavesTheAddedPathsAndTheSubFolderToggle()
        {
            MainForm.FolderFilterList = new List<string> { @"\Old" };
            MainForm.SkipFilterList = new List<string>();
            MainForm.isffIncludeSubFolder = true;
            MainForm.isffExcludeSubFolder = true;
            foreach (bool exclude in new[] { false, true })
            {
                var form = Open(new FolderFilterForm(exclude));
                Get<TextBox>(form, "NewEntryBox").Text = @"\Inbox\Projects";
                Get<Button>(form, "AddFldPath").PerformClick();
                Toggle(Get<ToggleSwitch>(form, "ffSubFolderToggle"));
                Get<Button>(form, "SaveAndClose").PerformClick();
                Assert.False(form.Visible);
            }
            Assert.Equal(new[] { @"\Old", @"\Inbox\Projects" }, MainForm.FolderFilterList);
            Assert.Equal(new[] { @"\Inbox\Projects" }, MainForm.SkipFilterList);
            Assert.False(MainForm.isffIncludeSubFolder);
            Assert.False(MainForm.isffExcludeSubFolder);
        }

        [Fact]
        public void FormFilterTreeViewSavesTheCheckedFoldersAsPaths()
        {
            MainForm.FolderFilterList = new List<string> { @"\Old" };
            MainForm.isffIncludeSubFolder = true;
            var root = new TreeNode("Mailbox");
            var inbox = root.Nodes.Add("Inbox");
            inbox.Tag = "/Inbox";
            var projects = inbox.Nodes.Add("A/B");
            projects.Tag = "/Inbox/A\uF8FFB";
            projects.Checked = true;
            var form = Open(new FormFilterTreeView(root, false));
            Toggle(Get<ToggleSwitch>(form, "ffSubFolderToggle"));
            Get<Button>(form, "FldTreeViewSaveAndClose").PerformClick();

            Assert.Equal(new[] { @"\Inbox\A/B" }, MainForm.FolderFilterList);
            Assert.False(MainForm.isffIncludeSubFolder);
        }

        [Fact]
        public void ExportMailboxSelectFiltersAndAddsTheSelectedMailbox()
        {
            MainForm.SelectedMailboxes = new List<GMMailbox>();
            var mailboxes = new List<GMMailbox>
            {
                new GMMailbox { DisplayName = "Anna", PrimarySMTPAddress = "anna@contoso.test", MAPIEnabled = true, ArchiveEnabled = true },
                new GMMailbox { DisplayName = "Bert", PrimarySMTPAddress = "bert@contoso.test", MAPIEnabled = true },
            };
            var form = Open(new ExportMailboxSelect(mailboxes, false));
            Get<ComboBox>(form, "SearchMailboxSearchCombo").Text = "SMTPAddress";
            Get<TextBox>(form, "stSearchText").Text = "bert";
            var grid = Get<DataGridView>(form, "dnDestinationMailboxGrid");
            Assert.Single(form.dtDataTable.DefaultView);
            grid.ClearSelection();
            grid.Rows[0].Selected = true;
            Get<Button>(form, "SelectMailbox").PerformClick();

            Assert.Equal("bert@contoso.test", MainForm.SelectedMailboxes.Single().PrimarySMTPAddress);
            Assert.False(MainForm.SelectedMailboxes.Single().ArchiveEnabled);
        }

        [Fact]
        public void SelectPublicFolderDestinationSetsTheChosenFolder()
        {
            // Remote PowerShell list: the node carries {path, entry id}.
            var root = new TreeNode("Public Folder Root");
            var sales = root.Nodes.Add("Sales", "Sales");
            sales.Tag = new[] { @"\Sales", "00AB" };
            var form = Open(new SelectPublicFolderDestination(root, false, false));
            Get<TreeView>(form, "nfpPublicFolderSelectTree").SelectedNode = sales;
            Get<Button>(form, "ntfSelectFolder").PerformClick();
            Assert.Equal(new[] { @"\Sales", "00AB" }, MainForm.SelectedPublicFolderDestination);

            // EWS: subfolders load on expand, and the source choice records path and entry id.
            using (var store = new TestStore())
            {
                store.Mailbox("anna@contoso.test");
                var pf = Store.OpenPublicFolders();
                var hr = pf.Root.AddFolder("HR", "IPF.Note");
                hr.AddFolder("Policies", "IPF.Note");
                pf.Save();
                ExchangeService service = EWSUtils.GetExchangeService("anna@contoso.test", "secret", "anna@contoso.test", false, false);
                Folder hrFolder = Folder.Bind(service, new FolderId(hr.Id));
                var ewsRoot = new TreeNode("Public Folder Root");
                var hrNode = ewsRoot.Nodes.Add("HR", "HR");
                hrNode.Tag = hrFolder;
                hrNode.Nodes.Add("__BlankFill");
                MainForm.SelectedPublicFolderSource = null;
                form = Open(new SelectPublicFolderDestination(ewsRoot, true, true));
                var tree = Get<TreeView>(form, "nfpPublicFolderSelectTree");
                hrNode.Expand();
                Application.DoEvents();
                Assert.Equal(new[] { "Policies" }, hrNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
                tree.SelectedNode = hrNode.Nodes[0];
                Get<Button>(form, "ntfSelectFolder").PerformClick();
                Assert.EndsWith(@"HR\Policies", MainForm.SelectedPublicFolderSource.FolderPath);
                Assert.Equal(hr.Folders[0].Id, MainForm.SelectedPublicFolderSource.EntryId);
            }
        }

        [Fact]
        public void WarningsShowTheirTextAndAnswerWithTheButtonPressed()
        {
            var warning = Open(new GenericWarning("MAPI not Enabled warning", 300, 600, "Mailbox has no MAPI", true, false));
            Assert.Equal("MAPI not Enabled warning", warning.Text);
            Assert.Equal("Mailbox has no MAPI", Get<Control>(warning, "gnWarningText").Text);
            Assert.True(Get<Button>(warning, "gwOkayButton").Visible);
            Assert.False(Get<Button>(warning, "gwCancelButton").Visible);
            Get<Button>(warning, "gwOkayButton").PerformClick();
            Assert.Equal(DialogResult.OK, warning.DialogResult);

            var delta = Open(new DeltaWarning());
            Get<Button>(delta, "deltawarningCancel").PerformClick();
            Assert.Equal(DialogResult.Cancel, delta.DialogResult);
            Assert.False(delta.Visible);
        }

        [Fact]
        public void WaitDialogShowsTheMessageOfItsWaitType()
        {
            var pf = Open(new waitdiag("Public Folder", "", ""));
            Assert.Equal("Connecting to Remote Powershell and retrieving Public Folder details", Get<Label>(pf, "MessageLable").Text);
            var banner = Open(new waitdiag("Mailbox", "Please wait", "Loading mailboxes"));
            Assert.Equal("Please wait", banner.Text);
            Assert.Equal("Loading mailboxes", Get<Label>(banner, "MessageLable").Text);
            pf.Close();
            banner.Close();
        }

        [Fact]
        public void LicenseFormShowsDemoModeForAnUnlicensedUserAndCloses()
        {
            using (new TestStore())
            {
                MainForm.IsLicenced = false;
                var form = Open(new LicenseForm());
                Assert.True(Get<RadioButton>(form, "DemoRadio").Checked);
                Assert.Equal(MainForm.LicencedDomains.Count, ((System.Data.DataTable)Get<DataGridView>(form, "LicDomainGrid").DataSource).Rows.Count);
                Get<Button>(form, "LicenseFormClose").PerformClick();
                Assert.True(form.IsDisposed);
                Assert.False(MainForm.IsLicenced);

                // GenerateDomainList only opens here: both its buttons read the domains over Remote PowerShell.
                var domains = Open(new GenerateDomainList());
                Assert.True(domains.Visible);
                domains.Close();
            }
        }
    }
}
