using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LocalStore;
using NorraDor.Custom_Objects;
using Xunit;

namespace NorraDor.Tests
{
    public class MetaDataTests
    {
        [Fact]
        public void MetaDataExportWritesTheAutoCompleteEntriesAndTheOwaSignature()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var mailbox = store.Mailbox("anna@contoso.test");
                var nicknames = new StoreItem { Class = "IPM.Configuration.Autocomplete" };
                nicknames.Set("Associated", true);
                var nickname = new StoreEntry();
                nickname.Set("DisplayName", "Bert");
                nickname.Set("EmailAddress", "bert@contoso.test");
                nicknames.Recipients.Add(nickname);
                var options = new StoreItem { Class = "IPM.Configuration.OWA.UserOptions" };
                options.Set("Associated", true);
                options.Set("http://schemas.microsoft.com/mapi/proptag/0x7C070102", Encoding.UTF8.GetBytes(
                    "<UserConfiguration><Data><e k=\"18-signaturehtml\" v=\"18-&lt;b&gt;Anna&lt;/b&gt;\"/><e k=\"18-signaturetext\" v=\"18-Anna\"/></Data></UserConfiguration>"));
                mailbox.Root.Items.Add(nicknames);
                mailbox.Root.Items.Add(options);
                mailbox.Save();
                TestStore.SignIn(form, "admin@contoso.test");
                TestStore.Control<RadioButton>(form, "rbExportMetaDataOffice365").Checked = true;
                TestStore.Control<CheckBox>(form, "mdOutlookAutoComplete").Checked = true;
                TestStore.Control<CheckBox>(form, "mdOWASignature").Checked = true;
                TestStore.Control<Label>(form, "mdExportDirectoryVal").Text = store.Directory;
                MainForm.SelectedMailboxes = new List<GMMailbox> { new GMMailbox { PrimarySMTPAddress = "anna@contoso.test" } };

                TestStore.Call(form, "mdStartExport_Click");
                while (!TestStore.Control<Button>(form, "mdStartExport").Enabled)
                    Application.DoEvents();

                string file = Path.Combine(store.Directory, "anna@contoso.test");
                Assert.Contains("\"bert@contoso.test\",\"Bert\"", File.ReadAllText(file + "-OutlookAutoComplete.csv"));
                Assert.Contains("value=\"Anna\"", File.ReadAllText(file + "-OWASignature.xml"));
            }
        }
    }
}
