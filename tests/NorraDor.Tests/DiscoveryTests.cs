using System;
using System.Linq;
using System.Windows.Forms;
using LocalStore;
using NorraDor.Custom_Objects;
using Xunit;

namespace NorraDor.Tests
{
    public class DiscoveryTests
    {
        static MainForm SearchForm(TestStore store, string query)
        {
            var mailbox = store.Mailbox("anna@contoso.test");
            var inbox = mailbox.Root.AddFolder("Inbox", "IPF.Note");
            foreach (string subject in new[] { "Budget 2026", "Holiday plans", "Budget review", "Lunch" })
                TestStore.AddMail(inbox, subject).Set("Size", 100);
            mailbox.Save();
            var form = new MainForm();
            TestStore.SignIn(form, "anna@contoso.test");
            TestStore.Control<RadioButton>(form, "Office365DestRadio").Checked = false;
            TestStore.Control<Label>(form, "eDscSelectedMailboxes").Text = "anna@contoso.test";
            TestStore.Control<RadioButton>(form, "eDscCustom").Checked = true;
            TestStore.Control<TextBox>(form, "eDscKQLText").Text = query;
            return form;
        }

        [Fact]
        public void KeywordStatisticsCountTheHitsOfEachKeyword()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, "budget OR holiday"))
            {
                TestStore.Call(form, "eDiscShowKeyWordStats_Click");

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
                TestStore.Control<NumericUpDown>(form, "eDiscPreviewItemsPageCount").Value = 1;
                Func<string[]> shown = () => MainForm.LastDiscoveryResult.eDiscoveryItems.Values.SelectMany(l => l).Select(i => i.Subject).ToArray();

                TestStore.Call(form, "eDiscPreviewItems_Click");
                string first = shown().Single();
                Assert.True(TestStore.Control<Button>(form, "eDiscprvNext").Enabled);
                TestStore.Call(form, "eDiscprvNext_Click");
                string second = shown().Single();
                Assert.False(TestStore.Control<Button>(form, "eDiscprvNext").Enabled);
                TestStore.Call(form, "eDiscprvPrev_Click");

                Assert.Equal(first, shown().Single());
                Assert.Equal(new[] { "Budget 2026", "Budget review" }, new[] { first, second }.OrderBy(s => s));
            }
        }

        [Fact]
        public void TheQueryBuilderConditionsAreJoinedIntoTheSearchAndItsExportHoldsWhatThePreviewFound()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, ""))
            {
                MainForm.eDiscoveryQuerys.Clear();
                // Subject budget, then NOT subject review, then OR subject "holiday plans", added in the builder as a user would.
                TestStore.WhenOpen(f => f is NorraDor.Forms.eDiscoveryQueryBuilder, dialog =>
                {
                    var lists = dialog.Controls.OfType<ComboBox>().ToList();
                    var value = dialog.Controls.OfType<TextBox>().Single();
                    var add = dialog.Controls.OfType<Button>().Single(b => b.Name == "AddQuery");
                    value.Text = "budget";
                    add.PerformClick();
                    lists[2].SelectedItem = "NOT";
                    value.Text = "review";
                    add.PerformClick();
                    lists[2].SelectedItem = "OR";
                    value.Text = "holiday plans";
                    add.PerformClick();
                    dialog.Controls.OfType<Button>().Single(b => b.Name == "QueryOK").PerformClick();
                });
                TestStore.Call(form, "eDiscQueryBuilder_Click");
                Assert.True(TestStore.Control<RadioButton>(form, "eDiscBuild").Checked);

                TestStore.Call(form, "eDiscPreviewItems_Click");
                string target = System.IO.Path.Combine(store.Directory, "out");
                TestStore.Control<Label>(form, "DnDirectoryName").Text = target;
                MainForm.SelectedMailboxes = new System.Collections.Generic.List<GMMailbox> { new GMMailbox { PrimarySMTPAddress = "anna@contoso.test" } };
                TestStore.Call(form, "edExportToMSG_Click");
                TestStore.Call(form, "NextButton_Click");
                TestStore.WaitForJob(form);

                var previewed = MainForm.LastDiscoveryResult.eDiscoveryItems.Values.SelectMany(l => l).Select(i => i.Subject).OrderBy(x => x).ToArray();
                Assert.Equal(new[] { "Budget 2026", "Holiday plans" }, previewed);
                Assert.Equal(previewed, TestStore.Subjects(TestStore.OpenPst(System.IO.Path.Combine(target, "anna@contoso.test.pst")), @"\Inbox").OrderBy(x => x));
            }
        }

        [Fact]
        public void ExportOfTheSearchWritesOnlyTheMatchingItemsToThePst()
        {
            using (var store = new TestStore())
            using (var form = SearchForm(store, "budget"))
            {
                string target = System.IO.Path.Combine(store.Directory, "out");
                TestStore.Control<Label>(form, "DnDirectoryName").Text = target;
                MainForm.SelectedMailboxes = new System.Collections.Generic.List<GMMailbox> { new GMMailbox { PrimarySMTPAddress = "anna@contoso.test" } };

                TestStore.Call(form, "edExportToMSG_Click");
                form.MainExportQueue(MainForm.pstExportList, "anna@contoso.test", "secret", false, "", false);

                Assert.Equal(new[] { "Budget 2026", "Budget review" }, TestStore.Subjects(TestStore.OpenPst(System.IO.Path.Combine(target, "anna@contoso.test.pst")), @"\Inbox").OrderBy(x => x));
            }
        }
    }
}
