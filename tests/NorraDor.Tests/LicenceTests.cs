using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NorraDor.Forms;
using Xunit;

namespace NorraDor.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void ALicenceFileChosenInTheLicenceFormIsReadAtTheNextStart()
        {
            // Mono keeps the current user's registry in the home folder, which other runs share: the value is put back, through
            // the key named as the program names it (Mono holds a key's unsaved values under that name).
            const string key = @"Software\CyleRia\ExchangeMigrator\";
            object before = Registry.CurrentUser.OpenSubKey(key)?.GetValue("LicenceKeyPath");
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                try
                {
                    string licence = Path.Combine(store.Directory, "licence.xml");
                    File.WriteAllText(licence, "<Domains></Domains>");
                    TestStore.Call(form, "MainForm_Load");
                    TestStore.WhenOpen(f => f is LicenseForm, dialog =>
                    {
                        TestStore.AnswerFileDialog(licence);
                        ((Button)dialog.Controls.Find("selectLicFile", true)[0]).PerformClick();
                        ((Button)dialog.Controls.Find("LicenseFormOk", true)[0]).PerformClick();
                    });
                    TestStore.Call(form, "LicInfoButton_Click");
                    // The next start is a new process, which begins unlicensed.
                    MainForm.IsLicenced = false;

                    using (var next = new MainForm())
                    {
                        TestStore.Call(next, "MainForm_Load");
                        Assert.DoesNotContain("Demo", next.Text);
                    }
                }
                finally
                {
                    RegistryKey saved = Registry.CurrentUser.OpenSubKey(key, true);
                    if (before != null) saved.SetValue("LicenceKeyPath", before);
                    else saved?.DeleteValue("LicenceKeyPath", false);
                }
            }
        }
    }
}
