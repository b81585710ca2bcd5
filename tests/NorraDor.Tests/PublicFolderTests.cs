using System.IO;
using System.Linq;
using LocalStore;
using Xunit;

namespace NorraDor.Tests
{
    public class PublicFolderTests
    {
        [Fact]
        public void APublicFolderPickedInTheWindowIsExportedToAPstNamedAfterIt()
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
                TestStore.Control<System.Windows.Forms.RadioButton>(form, "ExportPFOnlineToPst").Checked = true;
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");
                // Sales picked in the program's public folder picker, the directory as its dialog leaves it; then queued and started.
                TestStore.AnswerPublicFolderPicker("Sales");
                TestStore.Call(form, "pfSelectDestinationPf_Click");
                TestStore.StartExport(form, store.Directory);

                Assert.Equal("Successful", MainForm.pstExportList.Values.Single().Status);
                Assert.Equal(new[] { "Offer", "Order" }, TestStore.Subjects(TestStore.OpenPst(Path.Combine(store.Directory, "_Sales.pst")), @"\Sales").OrderBy(s => s));
            }
        }
    }
}
