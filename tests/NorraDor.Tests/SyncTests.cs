using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LocalStore;
using NorraDor.Custom_Objects;
using Xunit;

namespace NorraDor.Tests
{
    public class SyncTests
    {
        static T Control<T>(MainForm form, string name) { return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

        [Fact]
        public void HierarchySyncCreatesTheSourceFolderWithItsPermissionUnderTheDestination()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                store.Mailbox("bert@contoso.test");
                var pf = Store.OpenPublicFolders();
                var target = pf.Root.AddFolder("Migrated", "IPF.Note");
                pf.Save();
                Control<TextBox>(form, "unUserName").Text = "admin@contoso.test";
                Control<TextBox>(form, "pnPassword").Text = "secret";
                Control<CheckBox>(form, "pfMigratePermissions").Checked = true;
                Control<RadioButton>(form, "pfMigratePermissionsSMTPAddress").Checked = true;
                var source = new FolderSync { FolderName = "Sales", FolderPath = @"\Sales", FolderClass = "IPF.Note", EntryId = "00AB" };
                source.Permissions.Add("bert@contoso.test", new FLDACE { Rights = Redemption.rdoAccessRights.ROLE_REVIEWER });
                MainForm.SelectedPublicFolderSource = source;
                MainForm.SelectedPublicFolderDestination = new[] { @"\Migrated", target.Id };

                typeof(MainForm).GetMethod("pfHfcStartSync_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                while (!Control<Button>(form, "pfHfcStartSync").Enabled)
                    Application.DoEvents();

                var created = Store.OpenPublicFolders().Root.Child("Migrated").Child("Sales");
                Assert.NotNull(created);
                var permission = created.Permissions.Single();
                Assert.Equal("bert@contoso.test", permission.User);
                Assert.Equal("Reviewer", permission.Level);
            }
        }
    }
}
