using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using Xunit;

namespace NorraDor.Tests
{
    public class ExportTests
    {
        [Fact]
        public void AMailboxExportedToPstHoldsItsItemsWhenTheFileIsOpenedAgain()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                var inbox = mailbox.Root.AddFolder("Inbox", "IPF.Note");
                TestStore.AddMail(inbox, "Budget");
                TestStore.AddMail(inbox.AddFolder("Projects", "IPF.Note"), "Plan");
                mailbox.Save();
                string target = Path.Combine(store.Directory, "out");
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, DestinationDirectory = target }
                };

                form.MainExportQueue(queue, "anna@contoso.test", "secret", true, "", false);

                Assert.Equal("Successful", queue["0"].Status);
                var pst = TestStore.OpenPst(Path.Combine(target, "anna@contoso.test.pst"));
                Assert.Equal(new[] { "Budget" }, TestStore.Subjects(pst, @"\Inbox"));
                Assert.Equal(new[] { "Plan" }, TestStore.Subjects(pst, @"\Inbox\Projects"));
            }
        }

        [Fact]
        public void TheWizardListsTheMailboxesOverRemotePowerShellAndMovesOnToTheExport()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                store.Mailbox("anna@contoso.test");
                Store.OpenMailbox("anna@contoso.test", archive: true).Save();
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "exportToPST").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Control<System.Windows.Forms.CheckBox>(form, "ShowMBSize").Checked = true;

                TestStore.Call(form, "NextButton_Click");

                Assert.Equal("ExportTab", TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab.Name);
                var listed = MainForm.dmDestinationMailboxList.Values.ToDictionary(m => m.PrimarySMTPAddress);
                Assert.Equal(new[] { "admin@contoso.test", "anna@contoso.test" }, listed.Keys.OrderBy(k => k));
                Assert.True(listed["anna@contoso.test"].ArchiveEnabled);
                Assert.False(listed["admin@contoso.test"].ArchiveEnabled);
            }
        }

        [Fact]
        public void TheWizardStaysOnTheCredentialsPageWhenRemotePowerShellRefusesThePassword()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "exportToPST").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test", "wrong");
                string shown = null;
                TestStore.WhenOpen(f => f.GetType().Name == "MessageBoxForm", box =>
                {
                    shown = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                    box.Close();
                });

                TestStore.Call(form, "NextButton_Click");

                Assert.Contains("check your Admin Username and Password", shown);
                Assert.Equal("AuthenticationTab", TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab.Name);
            }
        }

        [Fact]
        public void AnExportStartedOnTheExportTabIsKeptInItsHistoryAndLoadsBackIntoTheQueue()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("anna@contoso.test");
                TestStore.AddMail(mailbox.Root.AddFolder("Inbox", "IPF.Note"), "Budget");
                mailbox.Save();
                string target = Path.Combine(store.Directory, "out");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab = TestStore.Control<System.Windows.Forms.TabPage>(form, "ExportTab");
                // The queue as the export tab's add button leaves it.
                MainForm.pstExportList.Add("0", new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, DestinationDirectory = target });
                form.pstExportdt.Rows.Add(new object[] { 0, "anna@contoso.test", "True", "False", false, target });

                TestStore.Call(form, "NextButton_Click");
                TestStore.WaitForJob(form);

                Assert.Equal(new[] { "Budget" }, TestStore.Subjects(TestStore.OpenPst(Path.Combine(target, "anna@contoso.test.pst")), @"\Inbox"));
                string history = Directory.GetFiles(store.Directory, "*.exp", SearchOption.AllDirectories).Single();
                MainForm.pstExportList.Clear();
                form.pstExportdt.Rows.Clear();
                TestStore.AnswerFileDialog(history);
                TestStore.Call(form, "LoadFromHistory_Click");
                var queued = MainForm.pstExportList.Values.Single();
                Assert.Equal("anna@contoso.test", queued.ExportMailbox);
                Assert.Equal(target, queued.DestinationDirectory);
            }
        }

        [Fact]
        public void StartFixGivesTheContactsTheirFirstLastAndLastFirstNames()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("dave@contoso.test");
                var contacts = mailbox.Root.AddFolder("Contacts", "IPF.Contact");
                foreach (var names in new[] { new[] { "Anna", "Berg", "Wrong Name" }, new[] { "Ben", "Cole", "" }, new[] { null, null, "Chris Only" }, new[] { "Dora", null, null } })
                {
                    var contact = new StoreItem { Class = "IPM.Contact" };
                    contact.Set("GivenName", names[0]);
                    contact.Set("Surname", names[1]);
                    contact.Set("DisplayName", names[2]);
                    contacts.Items.Add(contact);
                }
                mailbox.Save();
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "FixContactItems").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");
                TestStore.AnswerMailboxSelect("dave@contoso.test");
                TestStore.Call(form, "SelectSourceMailbox_Click");
                TestStore.StartExport(form, Path.Combine(store.Directory, "out"));

                string name = "http://schemas.microsoft.com/mapi/string/{00062004-0000-0000-C000-000000000046}/DisplayName";
                Assert.Equal(new[] { "Anna Berg|Berg Anna", "Ben Cole|Cole Ben", "Chris Only|Chris Only", "|" },
                    Store.OpenMailbox("dave@contoso.test").Root.Child("Contacts").Items.Select(i => i.GetString(name + "FirstLast") + "|" + i.GetString(name + "LastFirst")));
            }
        }

        [Fact]
        public void SeveralQueuedExportsEndSuccessfulInTheProcessingGridSortedByStatus()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                string[] names = { "anna", "bert", "carl", "dora", "emil", "fred" };
                form.Show();
                TestStore.SignIn(form, "admin@contoso.test");
                // The queue as the export tab's add button leaves it.
                for (int i = 0; i < names.Length; i++)
                {
                    store.Mailbox(names[i] + "@contoso.test");
                    MainForm.pstExportList.Add(i.ToString(), new ExportQueueItem { QueueNumber = i.ToString(), ExportMailbox = names[i] + "@contoso.test", ExpMailbox = true, DestinationDirectory = store.Directory });
                    form.pstExportdt.Rows.Add(new object[] { i, names[i] + "@contoso.test", "True", "False", false, store.Directory });
                }
                var grid = TestStore.Control<System.Windows.Forms.DataGridView>(form, "pstImportGrid2");
                for (int run = 0; run < 4; run++)
                {
                    // The last run's PSTs moved away, as a user does: the next run writes them anew.
                    foreach (string pst in Directory.GetFiles(store.Directory, "*.pst"))
                        File.Delete(pst);
                    TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab = TestStore.Control<System.Windows.Forms.TabPage>(form, "ExportTab");

                    TestStore.Call(form, "NextButton_Click");
                    // The processing grid, bound to the queue's table and sorted by Status, is painted all along as on a
                    // screen while the export moves each row from Queued to Processing to Successful.
                    while (TestStore.Control<System.Threading.Thread>(form, "ProcessThread").IsAlive)
                    {
                        grid.Refresh();
                        System.Windows.Forms.Application.DoEvents();
                    }
                    System.Windows.Forms.Application.DoEvents();

                    Assert.Equal(names.Select(n => "Successful"), form.pstExportdt.Rows.Cast<System.Data.DataRow>().Select(r => r[6]));
                }
            }
        }

        [Fact]
        public void ArchiveDumpsterAndExcludedFoldersEachEndUpAsAsked()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("anna@contoso.test");
                TestStore.AddMail(mailbox.Root.AddFolder("Inbox", "IPF.Note"), "Budget");
                var junk = mailbox.Root.AddFolder("Junk", "IPF.Note");
                TestStore.AddMail(junk, "Spam");
                TestStore.AddMail(junk.AddFolder("Old", "IPF.Note"), "Old spam");
                var dumpster = mailbox.Root.AddFolder("Recoverable Items", "IPF.Note");
                dumpster.Set("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
                TestStore.AddMail(dumpster.AddFolder("Deletions", "IPF.Note"), "Deleted");
                mailbox.Save();
                var archive = Store.OpenMailbox("anna@contoso.test", archive: true);
                TestStore.AddMail(archive.Root.AddFolder("Old Mail", "IPF.Note"), "From 2019");
                var archiveDumpster = archive.Root.AddFolder("Recoverable Items", "IPF.Note");
                archiveDumpster.Set("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
                TestStore.AddMail(archiveDumpster.AddFolder("Deletions", "IPF.Note"), "Deleted 2019");
                archive.Save();
                string target = Path.Combine(store.Directory, "out");
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "exportToPST").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");
                // anna picked with her archive and dumpster, Junk typed into the exclude list; then queued and started.
                TestStore.AnswerMailboxSelect("anna@contoso.test");
                TestStore.Call(form, "SelectSourceMailbox_Click");
                TestStore.Control<System.Windows.Forms.CheckBox>(form, "expArchive").Checked = true;
                TestStore.Control<System.Windows.Forms.CheckBox>(form, "exExportDumpsterCheck").Checked = true;
                TestStore.WhenOpen(f => f is NorraDor.Forms.FolderFilterForm, dialog =>
                {
                    dialog.Controls.Find("NewEntryBox", true)[0].Text = "Junk";
                    ((System.Windows.Forms.Button)dialog.Controls.Find("AddFldPath", true)[0]).PerformClick();
                    ((System.Windows.Forms.Button)dialog.Controls.Find("SaveAndClose", true)[0]).PerformClick();
                });
                TestStore.Call(form, "ExportExcludeStaticList_Click");
                TestStore.StartExport(form, target);

                // A mailbox-only item, then an archive-only item, each with the exclusions.
                Assert.Equal(new[] { "Successful", "Successful" }, MainForm.pstExportList.Values.Select(q => q.Status));
                var session = RDOUtils.LoadRedemptionDlls();
                var pst = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test.pst"));
                Assert.Equal(new[] { "Budget" }, TestStore.Subjects(pst, @"\Inbox"));
                Assert.Equal(new[] { "Deleted" }, TestStore.Subjects(pst, @"\Recoverable Items\Deletions"));
                Assert.Null(TestStore.Subjects(pst, @"\Junk"));
                Assert.Null(TestStore.Subjects(pst, @"\Junk\Old"));
                var archivePst = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test-Archive.pst"));
                Assert.Equal(new[] { "From 2019" }, TestStore.Subjects(archivePst, @"\Old Mail"));
                Assert.Equal(new[] { "Deleted 2019" }, TestStore.Subjects(archivePst, @"\Recoverable Items\Deletions"));
                Assert.Null(TestStore.Subjects(archivePst, @"\Inbox"));
            }
        }

        [Fact]
        public void TheDumpsterExportModeWritesTheRecoverableItemsFoldersToThePst()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("anna@contoso.test");
                var dumpster = mailbox.Root.AddFolder("Recoverable Items", "IPF.Note");
                TestStore.AddMail(dumpster.AddFolder("Deletions", "IPF.Note"), "Deleted memo");
                TestStore.AddMail(dumpster.AddFolder("Purges", "IPF.Note"), "Purged draft");
                mailbox.Save();
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "ExportDumpster").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");
                // anna picked in the mailbox dialog, the directory as its dialog leaves it; then queued and started.
                TestStore.AnswerMailboxSelect("anna@contoso.test");
                TestStore.Call(form, "SelectSourceMailbox_Click");
                TestStore.StartExport(form, store.Directory);

                var pst = TestStore.OpenPst(Path.Combine(store.Directory, "anna@contoso.test.pst"));
                Assert.Equal(new[] { "Deleted memo" }, TestStore.Subjects(pst, @"\Recoverable Items\Deletions"));
                Assert.Equal(new[] { "Purged draft" }, TestStore.Subjects(pst, @"\Recoverable Items\Purges"));
            }
        }

        [Fact]
        public void APstReachingTheSplitPointGoesOnInANewPart()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                TestStore.AddMail(mailbox.Root.AddFolder("Inbox", "IPF.Note"), "Big").Set("Body", new string('x', 1500000));
                TestStore.AddMail(mailbox.Root.AddFolder("Later", "IPF.Note"), "After");
                mailbox.Save();
                string target = Path.Combine(store.Directory, "out");
                ((System.Windows.Forms.NumericUpDown)form.Controls.Find("SplitPoint", true)[0]).Value = 1;
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, DestinationDirectory = target }
                };

                form.MainExportQueue(queue, "anna@contoso.test", "secret", true, "", false);

                Assert.Equal("Successful", queue["0"].Status);
                var session = RDOUtils.LoadRedemptionDlls();
                var first = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test.pst"));
                Assert.Equal(new[] { "Big" }, TestStore.Subjects(first, @"\Inbox"));
                Assert.Empty(TestStore.Subjects(first, @"\Later"));
                var second = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test (1).pst"));
                Assert.Equal(new[] { "After" }, TestStore.Subjects(second, @"\Later"));
            }
        }
    }
}
