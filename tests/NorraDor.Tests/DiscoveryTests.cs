using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LocalStore;
using NorraDor.Custom_Objects;
using Xunit;

namespace NorraDor.Tests
{
    public class DiscoveryTests
    {
        static T Control<T>(MainForm form, string name) { return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

        static void Click(MainForm form, string handler) { typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty }); }

        static MainForm SearchForm(TestStore store, string query)
        {
            var mailbox = store.Mailbox("anna@contoso.test");
            var inbox = mailbox.Root.AddFolder("Inbox", "IPF.Note");
            foreach (string subject in new[] { "Budget 2026", "Holiday plans", "Budget review", "Lunch" })
            {
                var item = new StoreItem { Class = "IPM.Note" };
                item.Set("Subject", subject);
                item.Set("Size", 100);
                inbox.Items.Add(item);
            }
            mailbox.Save();
            var form = new MainForm();
            Control<TextBox>(form, "unUserName").Text = "anna@contoso.test";
            Control<TextBox>(form, "pnPassword").Text = "secret";
            Control<RadioButton>(form, "Office365DestRadio").Checked = false;
            Control<Label>(form, "eDscSelectedMailboxes").Text = "anna@contoso.test";
            Control<RadioButton>(form, "eDscCustom").Checked = true;
            Control<TextBox>(form, "eDscKQLText").Text = query;
            return form;
        }

        [Fact]
        public void KeywordStatisticsCountTheHitsOfEachKeyword()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, "budget OR holiday"))
            {
                Click(form, "eDiscShowKeyWordStats_Click");

                Assert.Equal(3, MainForm.LastDiscoveryResult.ItemCount);
                Assert.Equal("2", MainForm.LastDiscoveryResult.KeyWordStats["budget"].ItemHits);
                Assert.Equal("1", MainForm.LastDiscoveryResult.KeyWordStats["holiday"].ItemHits);
                Assert.Equal("200", MainForm.LastDiscoveryResult.KeyWordStats["budget"].Size);
            }
        }

        [Fact]
        public void PreviewFindsOnlyTheMatchingItemsPageByPage()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, "budget"))
            {
                Control<NumericUpDown>(form, "eDiscPreviewItemsPageCount").Value = 1;
                Func<string[]> shown = () => MainForm.LastDiscoveryResult.eDiscoveryItems.Values.SelectMany(l => l).Select(i => i.Subject).ToArray();

                Click(form, "eDiscPreviewItems_Click");
                string first = shown().Single();
                Assert.True(Control<Button>(form, "eDiscprvNext").Enabled);
                Click(form, "eDiscprvNext_Click");
                string second = shown().Single();
                Assert.False(Control<Button>(form, "eDiscprvNext").Enabled);
                Click(form, "eDiscprvPrev_Click");

                Assert.Equal(first, shown().Single());
                Assert.Equal(new[] { "Budget 2026", "Budget review" }, new[] { first, second }.OrderBy(s => s));
            }
        }

        [Fact]
        public void ExportOfTheSearchWritesOnlyTheMatchingItemsToThePst()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, "budget"))
            {
                string target = System.IO.Path.Combine(store.Directory, "out");
                Control<Label>(form, "DnDirectoryName").Text = target;
                MainForm.SelectedMailboxes = new System.Collections.Generic.List<GMMailbox> { new GMMailbox { PrimarySMTPAddress = "anna@contoso.test" } };
                MainForm.pstExportList.Clear();

                Click(form, "edExportToMSG_Click");
                form.MainExportQueue(MainForm.pstExportList, "anna@contoso.test", "secret", false, "", false);

                var pst = NorraDor.RedemptionCode.RDOUtils.LoadRedemptionDlls().Stores.AddPSTStore(System.IO.Path.Combine(target, "anna@contoso.test.pst"));
                var inbox = NorraDor.RedemptionCode.RDOUtils.GetRDOFolderFromPath(@"\Inbox", pst.IPMRootFolder, false);
                Assert.Equal(new[] { "Budget 2026", "Budget review" }, inbox.Items.Cast<Redemption.RDOMail>().Select(m => m.Subject).OrderBy(x => x));
            }
        }
    }
}
