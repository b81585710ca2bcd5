using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using LocalStore;
using Xunit;

namespace NorraDor.Tests
{
    /// <summary>Each cmdlet run in PowerShell 7 as its users run it, against the local store of the test.</summary>
    public class CmdletTests
    {
        /// <summary>
        /// Runs the script in /tmp/pwsh/pwsh with the built module imported, $cred signed in as user and the location the
        /// test's folder, which is also the home (Mono's registry) of PowerShell and of the NorraDor.exe it starts; returns
        /// the result object the script writes. NorraDor.exe is started through a mono that keeps its command line, where
        /// the signed-in password must not be, even in Base64.
        /// </summary>
        static Dictionary<string, object> Pwsh(TestStore store, string user, string script)
        {
            string module = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "NorraDor.Tests"), "NorraDor");
            string run = "Import-Module '" + Path.Combine(module, "NorraDor.Cmdlets.dll") + "'; Set-Location '" + store.Directory + "'\n" +
                "$cred = [PSCredential]::new('" + user + "', (ConvertTo-SecureString secret -AsPlainText -Force))\n" +
                "& { " + script + " } | ConvertTo-Json -Compress";
            var start = new ProcessStartInfo("/tmp/pwsh/pwsh", "-NoProfile -NonInteractive -OutputFormat Text -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(run)))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["HOME"] = store.Directory;
            string commandLine = Path.Combine(store.Directory, "mono-args");
            File.WriteAllText(Path.Combine(store.Directory, "mono"), "#!/bin/sh\nprintf '%s\\n' \"$@\" >> '" + commandLine + "'\nexec /usr/bin/mono \"$@\"\n");
            Process.Start("chmod", "+x " + Path.Combine(store.Directory, "mono")).WaitForExit();
            start.EnvironmentVariables["PATH"] = store.Directory + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process pwsh = Process.Start(start))
            {
                var errors = pwsh.StandardError.ReadToEndAsync();
                string output = pwsh.StandardOutput.ReadToEnd() + errors.Result;
                string result = output.Split('\n').LastOrDefault(l => l.StartsWith("{"));
                Assert.True(result != null, output);
                foreach (string argument in File.ReadAllLines(commandLine).Where(a => a.Length % 4 == 0 && Regex.IsMatch(a, "^[A-Za-z0-9+/]+=*$")))
                    Assert.DoesNotContain("secret", Encoding.UTF8.GetString(Convert.FromBase64String(argument)));
                return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(result);
            }
        }

        static Store MailboxWithInbox(TestStore store, string smtp, params string[] subjects)
        {
            Store mailbox = store.Mailbox(smtp);
            StoreFolder inbox = mailbox.Root.AddFolder("Inbox", "IPF.Note");
            foreach (string subject in subjects)
                TestStore.AddMail(inbox, subject);
            mailbox.Save();
            return mailbox;
        }

        static IEnumerable<string> MailboxSubjects(string smtp)
        {
            return Store.OpenMailbox(smtp).Root.Descendants().SelectMany(f => f.Items).Select(i => i.GetString("Subject")).OrderBy(s => s);
        }

        [Fact]
        public void ExportToPstWritesTheMailboxUnderTheCurrentLocation()
        {
            using (var store = new TestStore())
            {
                MailboxWithInbox(store, "anna@contoso.test", "Budget", "Plan");
                string pst = Path.Combine(store.Directory, "out", "anna@contoso.test.pst");

                var result = Pwsh(store, "anna@contoso.test", "Export-CyleRia.ToPST out anna@contoso.test -Credential $cred");

                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(2, result["TotalItemsProcessed"]);
                Assert.Equal(pst, result["FileName"]);
                Assert.Equal(new[] { "Budget", "Plan" }, TestStore.Subjects(TestStore.OpenPst(pst), @"\Inbox"));
            }
        }

        [Fact]
        public void FilteredExportWritesOnlyTheItemsWithTheSubject()
        {
            using (var store = new TestStore())
            {
                MailboxWithInbox(store, "anna@contoso.test", "Invoice March", "Invoice April", "Holiday plans");
                string pst = Path.Combine(store.Directory, "out", "anna@contoso.test.pst");

                var result = Pwsh(store, "anna@contoso.test", "Export-CyleRia.FilteredToPST out anna@contoso.test -Credential $cred -Subject 'Invoice*'");

                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(pst, result["FileName"]);
                Assert.Equal(new[] { "Invoice March", "Invoice April" }, TestStore.Subjects(TestStore.OpenPst(pst), @"\Inbox"));
            }
        }

        [Fact]
        public void PublicFolderExportWritesTheFolderFoundByItsPath()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("anna@contoso.test");
                var publicFolders = Store.OpenPublicFolders();
                var sales = publicFolders.Root.AddFolder("Sales", "IPF.Note");
                TestStore.AddMail(sales, "Quarterly figures");
                TestStore.AddMail(sales, "Price list");
                publicFolders.Save();
                string pst = Path.Combine(store.Directory, "out", "Sales.pst");

                var result = Pwsh(store, "anna@contoso.test", @"Export-CyleRia.PublicFolder out '\Sales' -Credential $cred");

                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(2, result["TotalItemsProcessed"]);
                Assert.Equal(pst, result["FileName"]);
                Assert.Equal(new[] { "Quarterly figures", "Price list" }, TestStore.Subjects(TestStore.OpenPst(pst), @"\Sales"));
            }
        }

        [Fact]
        public void ImportFromPstPutsThePstItemsIntoTheMailbox()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("ben@contoso.test");
                ImportTests.Pst(store, new[] { "Budget", "Plan" });

                var result = Pwsh(store, "ben@contoso.test", "Import-CyleRia.FromPST old.pst ben@contoso.test -Credential $cred");

                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(2, result["TotalItemsProcessed"]);
                Assert.Equal(new[] { "Budget", "Plan" }, MailboxSubjects("ben@contoso.test"));
            }
        }

        [Fact]
        public void FilteredImportWithAWildcardOrAnApostropheInTheSubjectImportsTheMatchingItems()
        {
            using (var store = new TestStore())
            {
                store.Mailbox("ben@contoso.test");
                ImportTests.Pst(store, new[] { "Invoice March", "Invoice April", "Holiday plans", "Ann's notes" });

                var result = Pwsh(store, "ben@contoso.test", "Import-CyleRia.FilteredFromPST old.pst ben@contoso.test -Credential $cred -Subject 'Invoice*'");

                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(new[] { "Invoice April", "Invoice March" }, MailboxSubjects("ben@contoso.test"));
                // A subject with an apostrophe.
                result = Pwsh(store, "ben@contoso.test", "Import-CyleRia.FilteredFromPST old.pst ben@contoso.test -Credential $cred -Subject \"Ann's notes\"");
                Assert.Equal("Successful", result["Result"]);
                Assert.Equal(new[] { "Ann's notes", "Invoice April", "Invoice March" }, MailboxSubjects("ben@contoso.test"));
            }
        }

        [Fact]
        public void ALicenceSetByTheCmdletRefusesAnExportForADomainItDoesNotList()
        {
            using (var store = new TestStore())
            {
                MailboxWithInbox(store, "anna@contoso.test", "Budget");
                string licence = Path.Combine(store.Directory, "licence.xml");
                File.WriteAllText(licence, "<Domains></Domains>");

                var result = Pwsh(store, "anna@contoso.test", "Set-CyleRia.MigratorLicense '" + licence + "'; Export-CyleRia.ToPST out anna@contoso.test -Credential $cred");

                Assert.Equal("Failed", result["Result"]);
                Assert.Equal("There is no license for the domain contoso.test. Please contact info@pridavex.com to obtain a license key for this domain.", result["Log"]);
                Assert.False(Directory.Exists(Path.Combine(store.Directory, "out")));
            }
        }
    }
}
