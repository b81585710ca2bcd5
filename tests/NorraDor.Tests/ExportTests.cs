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
        static void AddMail(StoreFolder folder, string subject)
        {
            var item = new StoreItem { Class = "IPM.Note" };
            item.Set("Subject", subject);
            folder.Items.Add(item);
        }

        [Fact]
        public void AMailboxExportedToPstHoldsItsItemsWhenTheFileIsOpenedAgain()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                var inbox = mailbox.Root.AddFolder("Inbox", "IPF.Note");
                AddMail(inbox, "Budget");
                AddMail(inbox.AddFolder("Projects", "IPF.Note"), "Plan");
                mailbox.Save();
                string target = Path.Combine(store.Directory, "out");
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, DestinationDirectory = target }
                };

                form.MainExportQueue(queue, "anna@contoso.test", "secret", true, "", false);

                Assert.Equal("Successful", queue["0"].Status);
                var session = RDOUtils.LoadRedemptionDlls();
                var pst = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test.pst"));
                var exported = RDOUtils.GetRDOFolderFromPath(@"\Inbox", pst.IPMRootFolder, false);
                Assert.Equal(new[] { "Budget" }, exported.Items.Cast<Redemption.RDOMail>().Select(m => m.Subject));
                var projects = RDOUtils.GetRDOFolderFromPath(@"\Inbox\Projects", pst.IPMRootFolder, false);
                Assert.Equal(new[] { "Plan" }, projects.Items.Cast<Redemption.RDOMail>().Select(m => m.Subject));
            }
        }

        static string[] Subjects(Redemption.RDOStore pst, string path)
        {
            var folder = RDOUtils.GetRDOFolderFromPath(path, pst.IPMRootFolder, false);
            return folder == null ? null : folder.Items.Cast<Redemption.RDOMail>().Select(m => m.Subject).ToArray();
        }

        [Fact]
        public void ArchiveDumpsterAndExcludedFoldersEachEndUpAsAsked()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                AddMail(mailbox.Root.AddFolder("Inbox", "IPF.Note"), "Budget");
                var junk = mailbox.Root.AddFolder("Junk", "IPF.Note");
                AddMail(junk, "Spam");
                AddMail(junk.AddFolder("Old", "IPF.Note"), "Old spam");
                var dumpster = mailbox.Root.AddFolder("Recoverable Items", "IPF.Note");
                dumpster.Set("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
                AddMail(dumpster.AddFolder("Deletions", "IPF.Note"), "Deleted");
                mailbox.Save();
                var archive = Store.OpenMailbox("anna@contoso.test", archive: true);
                AddMail(archive.Root.AddFolder("Old Mail", "IPF.Note"), "From 2019");
                var archiveDumpster = archive.Root.AddFolder("Recoverable Items", "IPF.Note");
                archiveDumpster.Set("http://schemas.microsoft.com/mapi/proptag/0x10F4000B", true);
                AddMail(archiveDumpster.AddFolder("Deletions", "IPF.Note"), "Deleted 2019");
                archive.Save();
                string target = Path.Combine(store.Directory, "out");
                // As the wizard queues a mailbox with its archive: a mailbox-only item, then an archive-only item.
                var item = new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, ExportDumpster = true, DestinationDirectory = target };
                item.ExcludeFolders.Add("Junk");
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = item,
                    ["1"] = new ExportQueueItem { QueueNumber = "1", ExportMailbox = "anna@contoso.test", ExpArchive = true, ExportDumpster = true, DestinationDirectory = target }
                };

                form.MainExportQueue(queue, "anna@contoso.test", "secret", true, "", false);

                Assert.Equal(new[] { "Successful", "Successful" }, queue.Values.Select(q => q.Status));
                var session = RDOUtils.LoadRedemptionDlls();
                var pst = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test.pst"));
                Assert.Equal(new[] { "Budget" }, Subjects(pst, @"\Inbox"));
                Assert.Equal(new[] { "Deleted" }, Subjects(pst, @"\Recoverable Items\Deletions"));
                Assert.Null(Subjects(pst, @"\Junk"));
                Assert.Null(Subjects(pst, @"\Junk\Old"));
                var archivePst = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test-Archive.pst"));
                Assert.Equal(new[] { "From 2019" }, Subjects(archivePst, @"\Old Mail"));
                Assert.Equal(new[] { "Deleted 2019" }, Subjects(archivePst, @"\Recoverable Items\Deletions"));
                Assert.Null(Subjects(archivePst, @"\Inbox"));
            }
        }

        [Fact]
        public void APstReachingTheSplitPointGoesOnInANewPart()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                var big = new StoreItem { Class = "IPM.Note" };
                big.Set("Subject", "Big");
                big.Set("Body", new string('x', 1500000));
                mailbox.Root.AddFolder("Inbox", "IPF.Note").Items.Add(big);
                AddMail(mailbox.Root.AddFolder("Later", "IPF.Note"), "After");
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
                Assert.Equal(new[] { "Big" }, Subjects(first, @"\Inbox"));
                Assert.Empty(Subjects(first, @"\Later"));
                var second = session.Stores.AddPSTStore(Path.Combine(target, "anna@contoso.test (1).pst"));
                Assert.Equal(new[] { "After" }, Subjects(second, @"\Later"));
            }
        }
    }
}
