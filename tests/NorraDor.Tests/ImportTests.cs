using System.IO;
using System.Linq;
using System.Reflection;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.Migrator;
using Xunit;

namespace NorraDor.Tests
{
    public class ImportTests
    {
        /// <summary>Resets the import pages, queues the PST as the queue add button does and runs the import routine.</summary>
        static ImportQueueItem Import(MainForm form, string smtp, string pstPath)
        {
            typeof(MainForm).GetMethod("ResetImportGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            ImportQueueItem item = MigratorFactor.AddPSTToQueue(smtp, "", pstPath, smtp, "secret", false, false, false, 0, new ImportOptionsConfig());
            MainForm.pstImportList.Add("0", item);
            form.pstImportdt.Rows.Add(0, item.ImportType, smtp, Path.GetFileName(pstPath), Path.GetDirectoryName(pstPath), "Mailbox", "Queued");
            typeof(MainForm).GetMethod("MainImportRoutineOnPrem2010", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { smtp, "secret", false, "" });
            return item;
        }

        [Fact]
        public void APstImportedTwiceHoldsItsFolderWithEachItemOnceInTheMailbox()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("ben@contoso.test");
                string pstPath = Path.Combine(store.Directory, "old.pst");
                var pst = Store.Open(pstPath);
                var projects = pst.Root.AddFolder("Projects", "IPF.Note");
                TestStore.AddMail(projects, "Budget");
                TestStore.AddMail(projects, "Plan");
                pst.Save();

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
        public void APstImportedToAPublicFolderHoldsItsItemsInThePublicFolderStore()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var pf = Store.OpenPublicFolders();
                string sharedId = pf.Root.AddFolder("Shared", "IPF.Note").Id;
                pf.Save();
                string pstPath = Path.Combine(store.Directory, "team.pst");
                var pst = Store.Open(pstPath);
                TestStore.AddMail(pst.Root.AddFolder("Projects", "IPF.Note"), "Budget");
                pst.Save();

                // As QueueAdd_Click queues a PST for a public folder destination.
                typeof(MainForm).GetMethod("ResetImportGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                ImportQueueItem item = MigratorFactor.AddPSTToQueue("admin@contoso.test", "", pstPath, "admin@contoso.test", "secret", false, false, false, 0, new ImportOptionsConfig());
                item.PublicFolderDestination = true;
                item.PublicFolders.Add("DestinationPath", "\\Shared");
                item.PublicFolders.Add("DestinationId", sharedId);
                MainForm.pstImportList.Add("0", item);
                form.pstImportdt.Rows.Add(0, item.ImportType, "admin@contoso.test", "team.pst", store.Directory, "Public Folder", "Queued");
                typeof(MainForm).GetMethod("MainImportRoutineOnPrem2010", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { "admin@contoso.test", "secret", false, "" });

                Assert.Equal("Successful", item.Status);
                var imported = Store.OpenPublicFolders().Root.Child("Shared").Child("Projects");
                Assert.Equal(new[] { "Budget" }, imported.Items.Select(i => i.GetString("Subject")));
                Assert.Null(Store.OpenMailbox("admin@contoso.test").Root.Child("Projects"));
            }
        }
    }
}
