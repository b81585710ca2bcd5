using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using Xunit;

namespace NorraDor.Tests
{
    public class FilterTests
    {
        static StoreFolder Fill(StoreFolder folder)
        {
            foreach (var mail in new[] { Tuple.Create("Budget small", 2000, new DateTime(2024, 3, 2)), Tuple.Create("Budget big", 50000, new DateTime(2024, 3, 3)),
                Tuple.Create("Budget old", 50000, new DateTime(2023, 1, 5)), Tuple.Create("Lunch", 50000, new DateTime(2024, 3, 2)) })
            {
                var item = TestStore.AddMail(folder, mail.Item1);
                item.Set("Size", mail.Item2);
                item.Set("DateTimeReceived", mail.Item3);
            }
            return folder;
        }

        /// <summary>Sets the filter tab as the user would and builds its query as the Next button does.</summary>
        static string FilterTab(MainForm form, Action<MainForm> set)
        {
            set(form);
            TestStore.Call(form, "buildAQSString");
            return form.AQSString;
        }

        static string[] Exported(string pstPath, string folderPath)
        {
            return TestStore.Subjects(TestStore.OpenPst(pstPath), folderPath).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void AFilteredMailboxExportKeepsOnlyItemsOverTheSize()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                var mailbox = store.Mailbox("anna@contoso.test");
                Fill(mailbox.Root.AddFolder("Inbox", "IPF.Note"));
                mailbox.Save();
                string query = FilterTab(form, f =>
                {
                    TestStore.Control<CheckBox>(f, "SizeFilterEnabled").Checked = true;
                    TestStore.Control<RadioButton>(f, "greatorThanSizeRadio").Checked = true;
                    TestStore.Control<NumericUpDown>(f, "SizeFilterNumber").Value = 10;
                });
                string target = Path.Combine(store.Directory, "out");
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = "anna@contoso.test", ExpMailbox = true, DestinationDirectory = target }
                };

                form.MainExportQueue(queue, "anna@contoso.test", "secret", true, query, false);

                Assert.Equal("Successful", queue["0"].Status);
                Assert.Equal(new[] { "Budget big", "Budget old", "Lunch" }, Exported(Path.Combine(target, "anna@contoso.test.pst"), @"\Inbox"));
            }
        }

        [Fact]
        public void AFilteredPublicFolderExportKeepsOnlyItemsWithTheSubjectInTheDateRange()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("admin@contoso.test");
                var pf = Store.OpenPublicFolders();
                var sales = Fill(pf.Root.AddFolder("Sales", "IPF.Note"));
                pf.Save();
                string query = FilterTab(form, f =>
                {
                    TestStore.Control<CheckBox>(f, "SubjectFilterEnable").Checked = true;
                    TestStore.Control<RadioButton>(f, "SubjectContainsString").Checked = true;
                    TestStore.Control<TextBox>(f, "SubjectFilterSearchText").Text = "Budget";
                    TestStore.Control<CheckBox>(f, "DateTimeEnabled").Checked = true;
                    TestStore.Control<DateTimePicker>(f, "StateDateTimePicker").Value = new DateTime(2024, 3, 1);
                    TestStore.Control<DateTimePicker>(f, "EndDateTimePicker").Value = new DateTime(2024, 3, 3);
                });
                string target = Path.Combine(store.Directory, "out");
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["0"] = new ExportQueueItem { QueueNumber = "0", ExportMailbox = @"\Sales", ExpMailbox = false, ExpArchive = false, DestinationDirectory = target, Folders = new List<string> { sales.Id } }
                };

                form.MainExportQueue(queue, "admin@contoso.test", "secret", false, query, false);

                Assert.Equal("Successful", queue["0"].Status);
                Assert.Equal(new[] { "Budget big", "Budget small" }, Exported(Path.Combine(target, "_Sales.pst"), @"\Sales"));
            }
        }
    }
}
