using System.IO;
using System.Linq;
using System.Windows.Forms;
using LocalStore;
using Xunit;

namespace NorraDor.Tests
{
    public class OnPremiseTests
    {
        /// <summary>Chooses the home page's job and fills the Source page as the README says: DC server, Exchange server, account, domain.</summary>
        static void SourcePage(MainForm form, string job, string password)
        {
            TestStore.Control<RadioButton>(form, job).Checked = true;
            TestStore.Call(form, "NextButton_Click");
            TestStore.Control<TextBox>(form, "dcServerNameValue").Text = TestStore.DomainController;
            TestStore.Control<TextBox>(form, "ExchangeServerValue").Text = System.Environment.MachineName;
            TestStore.Control<TextBox>(form, "SourceUserName").Text = "admin";
            TestStore.Control<TextBox>(form, "SourcePassword").Text = password;
            TestStore.Control<TextBox>(form, "SourceDomain").Text = "contoso.test";
            TestStore.Call(form, "NextButton_Click");
        }

        [Fact]
        public void TheSourcePageListsTheDirectorysMailboxesAndTheExportWritesTheQueuedMailboxToPst()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("anna@contoso.test");
                TestStore.AddMail(mailbox.Root.AddFolder("Inbox", "IPF.Note"), "Budget");
                mailbox.Save();
                string target = Path.Combine(store.Directory, "out");

                SourcePage(form, "ExportOnPremise", "secret");

                Assert.Equal("ExportTab", TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab.Name);
                Assert.Equal(new[] { "admin@contoso.test", "anna@contoso.test" }, MainForm.dmDestinationMailboxList.Keys.OrderBy(k => k));
                TestStore.AnswerMailboxSelect("anna@contoso.test");
                TestStore.Call(form, "SelectSourceMailbox_Click");
                TestStore.StartExport(form, target);

                Assert.Equal(new[] { "Budget" }, TestStore.Subjects(TestStore.OpenPst(Path.Combine(target, "anna@contoso.test.pst")), @"\Inbox"));
            }
        }

        [Fact]
        public void AWrongPasswordKeepsTheWizardOnTheSourcePage()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");

                SourcePage(form, "OnPremExportPublicFolder", "wrong");

                Assert.Equal("SourceAuthentication", TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab.Name);
            }
        }

        [Fact]
        public void APublicFolderChosenAfterTheSourcePageIsExportedToPst()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var pf = Store.OpenPublicFolders();
                TestStore.AddMail(pf.Root.AddFolder("Sales", "IPF.Note"), "Offer");
                TestStore.AddMail(pf.Root.AddFolder("HR", "IPF.Note"), "Policy");
                pf.Save();
                string target = Path.Combine(store.Directory, "out");

                SourcePage(form, "OnPremExportPublicFolder", "secret");
                TestStore.AnswerPublicFolderPicker("Sales");
                TestStore.Call(form, "pfSelectDestinationPf_Click");
                TestStore.StartExport(form, target);

                // The PST is named after the folder picked, as the online public folder export names it.
                Assert.Equal(new[] { "Offer" }, TestStore.Subjects(TestStore.OpenPst(Path.Combine(target, "_Sales.pst")), @"\Sales"));
            }
        }
    }
}
