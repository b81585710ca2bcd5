using System.IO;
using System.Linq;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.Migrator;
using Xunit;

namespace NorraDor.Tests
{
    public class ImportTests
    {
        /// <summary>Resets the import pages, queues the PST as the queue add button does and runs the import routine.</summary>
        static ImportQueueItem Import(MainForm form, string smtp, string pstPath, string filter = "", bool office365 = false)
        {
            TestStore.Call(form, "ResetImportGUI");
            ImportQueueItem item = MigratorFactor.AddPSTToQueue(smtp, "", pstPath, smtp, "secret", false, false, false, 0, new ImportOptionsConfig());
            MainForm.pstImportList.Add("0", item);
            form.pstImportdt.Rows.Add(0, item.ImportType, smtp, Path.GetFileName(pstPath), Path.GetDirectoryName(pstPath), "Mailbox", "Queued");
            TestStore.Call(form, "MainImportRoutineOnPrem2010", smtp, "secret", office365, filter);
            return item;
        }

        /// <summary>old.pst in the test's folder, its \Projects folder holding a mail per subject; property, when given, is set on each mail to the value in turn.</summary>
        internal static string Pst(TestStore store, string[] subjects, string property = null, params object[] values)
        {
            string pstPath = Path.Combine(store.Directory, "old.pst");
            var pst = Store.Open(pstPath);
            var projects = pst.Root.AddFolder("Projects", "IPF.Note");
            for (int i = 0; i < subjects.Length; i++)
            {
                var mail = TestStore.AddMail(projects, subjects[i]);
                if (property != null)
                    mail.Set(property, values[i]);
            }
            pst.Save();
            return pstPath;
        }

        [Fact]
        public void APstImportedTwiceHoldsItsFolderWithEachItemOnceInTheMailbox()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                string pstPath = Pst(store, new[] { "Budget", "Plan" });

                ImportQueueItem item = Import(form, "ben@contoso.test", pstPath);
                Assert.Equal("Successful", item.Status);
                Assert.Equal("Successful", form.pstImportdt.Rows[0][6]);
                // A second run of the same PST (delta) finds the items already imported.
                Assert.Equal("Successful", Import(form, "ben@contoso.test", pstPath).Status);

                var imported = Store.OpenMailbox("ben@contoso.test").Root.Child("Projects");
                Assert.Equal(new[] { "Budget", "Plan" }, imported.Items.Select(i => i.GetString("Subject")).OrderBy(s => s));
            }
        }

        [Fact]
        public void AQueueLoadedFromCsvImportsItsPstAndItsHistoryLoadsTheQueueAgain()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                string pstPath = Pst(store, new[] { "Budget" });
                string csv = Path.Combine(store.Directory, "queue.csv");
                File.WriteAllText(csv, "Mailbox,PSTFileName,Destination\nben@contoso.test,\"" + pstPath + "\",Mailbox\n");
                TestStore.SignIn(form, "ben@contoso.test");

                // As the credentials page's Next leaves the import pages.
                TestStore.Call(form, "ResetImportGUI");
                TestStore.AnswerFileDialog(csv);
                TestStore.Call(form, "ImportFromCSV_Click");
                Assert.Equal(pstPath, MainForm.pstImportList["0"].PSTFileName);
                TestStore.Call(form, "FromPSTStart");
                TestStore.WaitForJob(form);

                // Without a UsePSTRootName column the PST's folders go under a folder named after the file.
                Assert.Equal(new[] { "Budget" }, Store.OpenMailbox("ben@contoso.test").Root.Child("old").Child("Projects").Items.Select(i => i.GetString("Subject")));
                // The started import kept its queue in the history, which loads back into an empty queue.
                string history = Directory.GetFiles(store.Directory, "*.imp", SearchOption.AllDirectories).Single();
                TestStore.Call(form, "ResetImportGUI");
                TestStore.AnswerFileDialog(history);
                TestStore.Call(form, "Importyhistory_Click");
                Assert.Equal(new[] { "ben@contoso.test" }, MainForm.pstImportList.Values.Select(i => i.PrimarySMTPAddress));
                Assert.Equal(pstPath, MainForm.pstImportList.Values.Single().PSTFileName);
            }
        }

        [Fact]
        public void APstRemovedFromTheQueueIsNotImported()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                form.Show();
                TestStore.Call(form, "ResetImportGUI");
                TestStore.SignIn(form, "ben@contoso.test");
                foreach (string name in new[] { "first", "second" })
                {
                    string pstPath = Path.Combine(store.Directory, name + ".pst");
                    var pst = Store.Open(pstPath);
                    TestStore.AddMail(pst.Root.AddFolder(name, "IPF.Note"), "From " + name);
                    pst.Save();
                    // The import page's source and destination as its two select buttons leave them.
                    TestStore.Control<System.Windows.Forms.Label>(form, "pstFullName").Text = pstPath;
                    MainForm.selectedMailbox = "ben@contoso.test";
                    TestStore.Call(form, "isAddToQueue_Click");
                }
                var grid = TestStore.Control<System.Windows.Forms.DataGridView>(form, "isDataGrid");
                grid.ClearSelection();
                grid.Rows[0].Selected = true;

                TestStore.Call(form, "isRemoveFromQueue_Click");
                TestStore.Call(form, "FromPSTStart");
                TestStore.WaitForJob(form);

                Assert.Equal(new[] { "second" }, Store.OpenMailbox("ben@contoso.test").Root.Folders.Select(f => f.Name));
            }
        }

        [Fact]
        public void AnItemWhoseKeyIsAlreadyInTheMailboxIsNotImportedAgain()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                const string searchKey = "http://schemas.microsoft.com/mapi/proptag/0x300B0102";
                var mailbox = store.Mailbox("ben@contoso.test");
                // A copy of "Budget" reached the mailbox before, by another way than this import.
                TestStore.AddMail(mailbox.Root.AddFolder("Projects", "IPF.Note"), "Budget").Set(searchKey, new byte[] { 1, 2, 3 });
                mailbox.Save();
                string pstPath = Pst(store, new[] { "Budget", "Plan" }, searchKey, new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 6 });
                // The import page's duplicate option unticked: duplicates are found by their keys.
                MainForm.UseKeys = true;
                try
                {
                    Assert.Equal("Successful", Import(form, "ben@contoso.test", pstPath).Status);
                }
                finally
                {
                    MainForm.UseKeys = false;
                }

                var imported = Store.OpenMailbox("ben@contoso.test").Root.Child("Projects");
                Assert.Equal(new[] { "Budget", "Plan" }, imported.Items.Select(i => i.GetString("Subject")).OrderBy(x => x));
            }
        }

        [Fact]
        public void AFilteredPstImportBringsOnlyTheItemsWhoseSubjectMatchesInTheDateRange()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                string pstPath = Pst(store, new[] { "Budget 2024", "Budget 2023", "Lunch" }, "DateTimeReceived",
                    new System.DateTime(2024, 3, 3, 10, 0, 0), new System.DateTime(2023, 3, 3), new System.DateTime(2024, 3, 2));
                // The filter tab as the user fills it; its Next builds the import's restriction. The range ends on the
                // day the budget came in.
                TestStore.Control<System.Windows.Forms.CheckBox>(form, "SubjectFilterEnable").Checked = true;
                TestStore.Control<System.Windows.Forms.TextBox>(form, "SubjectFilterSearchText").Text = "Budget";
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "SubjectContainsString").Checked = true;
                TestStore.Control<System.Windows.Forms.CheckBox>(form, "DateTimeEnabled").Checked = true;
                TestStore.Control<System.Windows.Forms.DateTimePicker>(form, "StateDateTimePicker").Value = new System.DateTime(2024, 3, 1);
                TestStore.Control<System.Windows.Forms.DateTimePicker>(form, "EndDateTimePicker").Value = new System.DateTime(2024, 3, 3);
                TestStore.Call(form, "buildFilterString");

                Assert.Equal("Successful", Import(form, "ben@contoso.test", pstPath, form.FilterString).Status);

                var imported = Store.OpenMailbox("ben@contoso.test").Root.Child("Projects");
                Assert.Equal(new[] { "Budget 2024" }, imported.Items.Select(i => i.GetString("Subject")));
            }
        }

        [Fact]
        public void AnItemOverTheOffice365SizeLimitIsLeftOutOfTheImportAndCounted()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                string pstPath = Pst(store, new[] { "Plan", "Scan" }, "Size", 20000, 3 * 1024 * 1024);
                MainForm.MaxMessageSizeLimit = 2;
                try
                {
                    Assert.Equal("Successful", Import(form, "ben@contoso.test", pstPath, office365: true).Status);
                }
                finally
                {
                    MainForm.MaxMessageSizeLimit = 25;
                }

                Assert.Equal(1, MainForm.overSizeCount);
                Assert.Equal(new[] { "Plan" }, Store.OpenMailbox("ben@contoso.test").Root.Child("Projects").Items.Select(i => i.GetString("Subject")));
            }
        }

        [Fact]
        public void APstImportedToTheArchiveLandsInTheArchive()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                Store.OpenMailbox("ben@contoso.test", archive: true).Save();
                string pstPath = Pst(store, new[] { "Plan" });
                TestStore.Call(form, "ResetImportGUI");
                ImportQueueItem item = MigratorFactor.AddPSTToQueue("ben@contoso.test", "", pstPath, "ben@contoso.test", "secret", true, false, false, 0, new ImportOptionsConfig());
                MainForm.pstImportList.Add("0", item);
                form.pstImportdt.Rows.Add(0, item.ImportType, "ben@contoso.test", "old.pst", store.Directory, "Archive", "Queued");
                TestStore.Call(form, "MainImportRoutineOnPrem2010", "ben@contoso.test", "secret", false, "");

                Assert.True(item.useArchive);
                Assert.Equal("Successful", item.Status);
                Assert.Equal(new[] { "Plan" }, Store.OpenMailbox("ben@contoso.test", archive: true).Root.Child("Projects").Items.Select(i => i.GetString("Subject")));
                Assert.Null(Store.OpenMailbox("ben@contoso.test").Root.Child("Projects"));
            }
        }

        [Fact]
        public void APstImportedToThePublicFolderOrTheRootPickedInTheWindowHoldsItsItemsThere()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var pf = Store.OpenPublicFolders();
                pf.Root.AddFolder("Company", "IPF.Note");
                pf.Save();
                string pstPath = Pst(store, new[] { "Budget" });
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "ImportPSTToPublicFolder").Checked = true;
                TestStore.WhenOpen(f => f is NorraDor.Forms.GenericWarning, warning => ((System.Windows.Forms.Button)warning.Controls.Find("gwOkayButton", true)[0]).PerformClick());
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");

                // The PST chosen in the file dialog, the folder in the program's public folder picker; then the same PST into the root node kept in the picker.
                foreach (string folder in new[] { "Company", null })
                {
                    TestStore.AnswerFileDialog(pstPath);
                    TestStore.Call(form, "SelPST_Click");
                    TestStore.AnswerPublicFolderPicker(folder);
                    TestStore.Call(form, "SelectDestinationMailbox_Click");
                    TestStore.Call(form, "QueueAdd_Click");
                }
                TestStore.Call(form, "NextButton_Click");
                TestStore.WaitForJob(form);

                Assert.Equal(new[] { "Successful", "Successful" }, MainForm.pstImportList.Values.Select(i => i.Status));
                var imported = Store.OpenPublicFolders().Root.Child("Company").Child("Projects");
                Assert.Equal(new[] { "Budget" }, imported.Items.Select(i => i.GetString("Subject")));
                Assert.Equal(new[] { "Budget" }, Store.OpenPublicFolders().Root.Child("Projects").Items.Select(i => i.GetString("Subject")));
                Assert.Null(Store.OpenMailbox("admin@contoso.test").Root.Child("Projects"));
            }
        }
    }
}
