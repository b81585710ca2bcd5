using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;
using NorraDor.Forms;
using NorraDor.RemotePowerShell;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// Runs beside profile creation (see MailboxesFromGal and the thread wrappers): answers the
        /// credential prompt that signing in can raise with the admin credentials.
        /// </summary>
        public void auth()
        {
            AnswerCredentialPrompt(unUserName.Text, pnPassword.Text);
        }

        /// <summary>Same for an import: the admin credentials or the ones given for the import.</summary>
        public void authmbImport()
        {
            if (UseAdminCredentialsRadio.Checked)
                auth();
            else
                AnswerCredentialPrompt(otUserName.Text, otPassword.Text);
        }

        /// <summary>Same for the source tenant's credentials.</summary>
        public void authSrcTnt()
        {
            AnswerCredentialPrompt(SrcTntUserName.Text, SrcTntPassword.Text);
        }

        // Kept apart from WatchCredentialPrompt so that a missing UI Automation library (as off
        // Windows) fails inside this try instead of ending the thread.
        private void AnswerCredentialPrompt(string user, string password)
        {
            try
            {
                WatchCredentialPrompt(user, password);
            }
            catch (Exception ex)
            {
                Utilities.Utils.DebugLog("Credential prompt not answered : " + ex.Message, false);
            }
        }

        /// <summary>
        /// For up to two minutes, or until exitAuthTread is set or the thread is aborted, looks once a
        /// second for a "Windows Security" window and fills its user name and password, ticks its
        /// check box (remember credentials) and presses OK through SetAuth, ToggleAuth and ClickOkay.
        /// </summary>
        private void WatchCredentialPrompt(string user, string password)
        {
            Condition edit = new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit);
            for (int i = 0; i < 120 && !exitAuthTread; i++)
            {
                AutomationElement prompt = AutomationElement.RootElement.FindFirst(TreeScope.Children,
                    new PropertyCondition(AutomationElement.NameProperty, "Windows Security"));
                if (prompt != null)
                {
                    AutomationElementCollection edits = prompt.FindAll(TreeScope.Descendants, edit);
                    if (edits.Count >= 2)
                    {
                        SetFocus(edits[0], user);
                        SetAuth(edits[0], user);
                        SetAuth(edits[1], password);
                        AutomationElement remember = prompt.FindFirst(TreeScope.Descendants,
                            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.CheckBox));
                        if (remember != null)
                            ToggleAuth(remember, "");
                        AutomationElement ok = prompt.FindFirst(TreeScope.Descendants, new AndCondition(
                            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
                            new PropertyCondition(AutomationElement.NameProperty, "OK")));
                        if (ok != null)
                            ClickOkay(ok, "");
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Reads the destination's Exchange major version (Office365Version, 15 when unknown) through
        /// Autodiscover, and the installed Outlook version for the import log.
        /// </summary>
        public void DetectVersion()
        {
            int version = EWSUtils.GetExchangeVersion(unUserName.Text, pnPassword.Text, unUserName.Text);
            if (version > 0)
                Office365Version = version;
            try
            {
                object outlook = Registry.GetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "", null);
                if (outlook != null)
                    OutlookVersionDetected = outlook.ToString();
            }
            catch (Exception ex)
            {
                Utilities.Utils.DebugLog("Outlook version not read : " + ex.Message, false);
            }
        }

        /// <summary>
        /// Shows the DEMO mark and the 15 items notice in the title while there is no valid licence,
        /// and removes them once there is one.
        /// </summary>
        public void CheckForDemoMode()
        {
            const string demoNotice = " Demo only 15 Items per folder supported";
            demoLabel.Visible = !IsLicenced;
            if (IsLicenced)
                Text = Text.Replace(demoNotice, "");
            else if (!Text.Contains("Demo"))
                Text = Text + demoNotice;
        }

        /// <summary>
        /// Public folder tree for SelectPublicFolderDestination. With EWS the nodes carry Folder
        /// objects (subfolders load when a node is expanded); otherwise string[] {path, entry id} from
        /// the Remote PowerShell list. Either list is loaded here if the sign-in step did not.
        /// </summary>
        public TreeNode BuildTreePubilicFolder(string rootName)
        {
            TreeNode root = new TreeNode(rootName);
            if (pfrUseEWS.Checked)
            {
                if (DestinationPublicFolderEWS == null)
                    EWSUtils.GetPublicFolderViaEWS(unUserName.Text, pnPassword.Text, unUserName.Text);
                foreach (KeyValuePair<string, Folder> pf in DestinationPublicFolderEWS)
                {
                    if (pf.Key == "\\")
                    {
                        root.Tag = pf.Value;
                        continue;
                    }
                    TreeNode node = root.Nodes.Add(pf.Value.DisplayName, pf.Value.DisplayName);
                    node.Tag = pf.Value;
                    if (pf.Value.ChildFolderCount > 0)
                        node.Nodes.Add("__BlankFill");
                }
            }
            else
            {
                if (DestinationPublicFolder == null)
                    DestinationPublicFolder = RemotePSUtils.GetPublicFolderList(unUserName.Text, pnPassword.Text, pfOUnlimited.Checked, Decimal.ToInt32(pfoLimitNum.Value));
                // Sorted paths put each parent before its children.
                foreach (KeyValuePair<string, string[]> pf in DestinationPublicFolder.OrderBy(p => p.Key))
                {
                    TreeNode node = root;
                    foreach (string part in pf.Key.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                        node = node.Nodes[part] ?? node.Nodes.Add(part, part);
                    node.Tag = new string[] { pf.Key, pf.Value[1] };
                }
            }
            root.Expand();
            return root;
        }

        /// <summary>
        /// Source folder for the public folder migration page (run through SelectPublicFolderDelegate
        /// off the UI thread, so the label is set with updatePSTLable).
        /// </summary>
        public void SelectPublicFolder()
        {
            SelectedPublicFolderSource = null;
            new SelectPublicFolderDestination(BuildTreePubilicFolder("Public Folder Root"), pfrUseEWS.Checked, true).ShowDialog();
            if (SelectedPublicFolderSource != null)
            {
                string path = SelectedPublicFolderSource.FolderPath;
                SelectedPublicFolderSource.FolderName = path.Substring(path.TrimEnd('\\').LastIndexOf('\\') + 1);
                updatePSTLable(path, NpfSourceFolderPath);
            }
        }
    }

    /// <summary>No licence authority exists here, so no licence file can be verified: every file gives
    /// a licence that is not valid and the program stays in demo mode.</summary>
    public static class LicenseAuthority
    {
        public static CyleRiaLicense GetLicence(string file, string product)
        {
            return new CyleRiaLicense { isValid = false };
        }
    }

    /// <summary>
    /// Finds mailboxes by name in the directory (EWS ResolveName) when the full list was not loaded
    /// (skSkipGetMailboxes); the chosen ones go to MainForm.SelectedMailboxes.
    /// </summary>
    public class MailBoxSearch : Form
    {
        private readonly string user, password;
        private readonly bool office365;
        private ExchangeService service;
        private readonly TextBox searchText = new TextBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 20) };
        private readonly Button searchButton = new Button { Location = new System.Drawing.Point(380, 10), Size = new System.Drawing.Size(90, 24), Text = "Search" };
        private readonly DataGridView results = new DataGridView { Location = new System.Drawing.Point(12, 42), Size = new System.Drawing.Size(458, 260), ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly Button selectButton = new Button { Location = new System.Drawing.Point(380, 310), Size = new System.Drawing.Size(90, 26), Text = "Select" };

        public MailBoxSearch(string user, string password, bool office365)
        {
            this.user = user;
            this.password = password;
            this.office365 = office365;
            Text = "Search Mailboxes";
            ClientSize = new System.Drawing.Size(482, 346);
            Controls.AddRange(new Control[] { searchText, searchButton, results, selectButton });
            AcceptButton = searchButton;
            searchButton.Click += Search_Click;
            selectButton.Click += Select_Click;
        }

        private void Search_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                if (service == null)
                    service = EWSUtils.GetExchangeService(user, password, user, office365, false);
                results.DataSource = EWSUtils.SearchGALEWS(service, searchText.Text)
                    .Select(m => new { m.DisplayName, m.PrimarySMTPAddress }).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Search Error : " + ex.Message, "Mailbox search error");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void Select_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in results.SelectedRows)
                MainForm.SelectedMailboxes.Add(new GMMailbox { DisplayName = (string)row.Cells[0].Value, PrimarySMTPAddress = (string)row.Cells[1].Value });
            Close();
        }
    }
}
