using System.Linq;
using System.Windows.Forms;
using LocalStore;
using Xunit;

namespace NorraDor.Tests
{
    public class SyncTests
    {
        [Fact]
        public void HierarchySyncCreatesTheSourceFolderWithItsPermissionUnderTheDestination()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                store.Mailbox("bert@contoso.test");
                store.Mailbox("carl@contoso.test");
                var pf = Store.OpenPublicFolders();
                var target = pf.Root.AddFolder("Migrated", "IPF.Note");
                var sales = pf.Root.AddFolder("Sales", "IPF.Note");
                sales.Permissions.Add(new StorePermission { User = "bert@contoso.test", Rights = 0x401 });
                // A custom right, no role's: read, create, and edit and delete all items (each with its own-items flag).
                sales.Permissions.Add(new StorePermission { User = "carl@contoso.test", Rights = 0x7B });
                pf.Save();
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Control<RadioButton>(form, "pfrUseEWS").Checked = true;
                TestStore.Control<CheckBox>(form, "pfMigratePermissions").Checked = true;
                TestStore.Control<RadioButton>(form, "pfMigratePermissionsSMTPAddress").Checked = true;
                // The source is picked in the dialog that SelectPublicFolder shows, as in the window.
                TestStore.AnswerPublicFolderPicker("Sales");
                form.SelectPublicFolder();
                MainForm.SelectedPublicFolderDestination = new[] { @"\Migrated", target.Id };

                TestStore.Call(form, "pfHfcStartSync_Click");
                while (!TestStore.Control<Button>(form, "pfHfcStartSync").Enabled)
                    Application.DoEvents();

                // The admin is made owner of the destination over remote PowerShell before the folders are created.
                var destination = Store.OpenPublicFolders().Root.Child("Migrated");
                Assert.Equal("Owner", destination.Permissions.Single(p => p.User == "admin@contoso.test").Level);
                var created = destination.Child("Sales");
                Assert.NotNull(created);
                Assert.Equal(new[] { "bert@contoso.test", "carl@contoso.test" }, created.Permissions.Select(p => p.User));
                Assert.Equal("Reviewer", created.Permissions[0].Level);
                Assert.Equal(0x7B, created.Permissions[1].Rights);
            }
        }
    }
}
