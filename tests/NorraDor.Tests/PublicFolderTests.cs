using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using Xunit;

namespace NorraDor.Tests
{
    public class PublicFolderTests
    {
        [Fact]
        public void APublicFolderExportedToPstHoldsItsItemsWhenTheFileIsOpenedAgain()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var pf = Store.OpenPublicFolders();
                var sales = pf.Root.AddFolder("Sales", "IPF.Note");
                foreach (string subject in new[] { "Offer", "Order" })
                    TestStore.AddMail(sales, subject);
                pf.Save();
                string target = Path.Combine(store.Directory, "out");
                // As the wizard queues an online public folder: by its source key, neither mailbox nor archive.
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = @"\Sales", ExpMailbox = false, ExpArchive = false, DestinationDirectory = target, Folders = new List<string> { sales.Id } }
                };

                form.MainExportQueue(queue, "admin@contoso.test", "secret", false, "", false);

                Assert.Equal("Successful", queue["0"].Status);
                Assert.Equal(new[] { "Offer", "Order" }, TestStore.Subjects(TestStore.OpenPst(Path.Combine(target, "_Sales.pst")), @"\Sales").OrderBy(s => s));
            }
        }
    }
}
