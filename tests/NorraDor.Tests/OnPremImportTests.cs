using System;
using System.Linq;
using System.Windows.Forms;
using LocalStore;
using Xunit;

namespace NorraDor.Tests
{
    public class OnPremImportTests
    {
        /// <summary>The Source page filled as a user does for the store's admin (the on-premises MAPI logon is user@domain).</summary>
        static void FillSourcePage(MainForm form)
        {
            TestStore.Control<TextBox>(form, "dcServerNameValue").Text = TestStore.DomainController;
            TestStore.Control<TextBox>(form, "ExchangeServerValue").Text = Environment.MachineName;
            TestStore.Control<TextBox>(form, "SourceUserName").Text = "admin";
            TestStore.Control<TextBox>(form, "SourceDomain").Text = "contoso.test";
            TestStore.Control<TextBox>(form, "SourcePassword").Text = "secret";
        }

        /// <summary>
        /// The import job of this home page option through the wizard, in a newly started program: the Source page filled
        /// and left, the admin signed in, the source picked with answerSource ready, the destination mailbox picked, queued
        /// and started.
        /// </summary>
        static void Import(string option, Action answerSource, string destination)
        {
            using (var form = new MainForm())
            {
                form.Show();
                TestStore.Control<RadioButton>(form, option).Checked = true;
                TestStore.Call(form, "NextButton_Click");
                FillSourcePage(form);
                TestStore.Call(form, "NextButton_Click");
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Call(form, "NextButton_Click");
                Assert.Equal("FromPSTTab", TestStore.Control<WizardPages>(form, "wizardPages1").SelectedTab.Name);

                answerSource();
                TestStore.Call(form, "SelPST_Click");
                TestStore.AnswerMailboxSelect(destination);
                TestStore.Call(form, "SelectDestinationMailbox_Click");
                TestStore.Call(form, "QueueAdd_Click");
                TestStore.Call(form, "NextButton_Click");
                TestStore.WaitForJob(form);

                Assert.Equal("Successful", MainForm.pstImportList.Values.Single().Status);
            }
        }

        [Fact]
        public void AMailboxImportedTwiceFromExchangeHoldsItsItemsOnceInTheSameFolders()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("admin@contoso.test");
                var anna = store.Mailbox("anna@contoso.test");
                var inbox = anna.Root.AddFolder("Inbox", "IPF.Note");
                TestStore.AddMail(inbox, "Budget");
                TestStore.AddMail(inbox.AddFolder("Projects", "IPF.Note"), "Plan");
                anna.Save();
                var ben = store.Mailbox("ben@contoso.test");
                ben.Root.AddFolder("Inbox", "IPF.Note");
                ben.Save();

                // Run again, the program started anew: the items already imported are found and not added twice.
                for (int run = 0; run < 2; run++)
                    Import("FromExchange", () => TestStore.AnswerMailboxSelect("anna@contoso.test"), "ben@contoso.test");

                var benInbox = Store.OpenMailbox("ben@contoso.test").Root.Child("Inbox");
                Assert.Equal(new[] { "Budget" }, benInbox.Items.Select(i => i.GetString("Subject")));
                Assert.Equal(new[] { "Plan" }, benInbox.Child("Projects").Items.Select(i => i.GetString("Subject")));
            }
        }

        [Fact]
        public void APublicFolderTreeImportedTwiceHoldsThePostsOnceInTheMailbox()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("admin@contoso.test");
                store.Mailbox("alice@contoso.test");
                var pf = Store.OpenPublicFolders();
                var sales = pf.Root.AddFolder("Sales PF", "IPF.Note");
                TestStore.AddMail(sales, "PF price list").Class = "IPM.Post";
                TestStore.AddMail(sales, "PF customer notes").Class = "IPM.Post";
                pf.Save();

                // Run again, the program started anew: the posts already imported are found and not added twice.
                for (int run = 0; run < 2; run++)
                    Import("pfTreeRadio", () => TestStore.AnswerPublicFolderPicker("Sales PF"), "alice@contoso.test");

                // "Seperate Folder" (the default) puts the chosen folder below a folder named after its store.
                var imported = Store.OpenMailbox("alice@contoso.test").Root.Child("Public Folders").Child("Sales PF");
                Assert.Equal(new[] { "PF customer notes", "PF price list" }, imported.Items.Select(i => i.GetString("Subject")).OrderBy(s => s));
            }
        }
    }
}
