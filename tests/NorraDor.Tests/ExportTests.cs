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
    }
}
