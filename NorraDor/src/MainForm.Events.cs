using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using NorraDor.Custom_Objects;
using NorraDor.Forms;
using NorraDor.MetaDataOps;
using NorraDor.Migrator;
using NorraDor.RedemptionCode;
using Redemption;

namespace NorraDor
{
    public partial class MainForm
    {
        #region Form
        private void MainForm_Load(object sender, EventArgs e)
        {
            TheMainForm = this;
            FolderFilterList = new List<string>();
            SkipFilterList = new List<string>();
            getLicenceKey();
            appExpired = Licence != null && Licence.isValid && Licence.ApplicationExpriy < DateTime.Now;
            CheckForDemoMode();
            wizardPages1.SelectedTab = HomePage1;
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length > 1 && (args[0] == "Export" || args[0] == "Import"))
                RunCommandLine(args);
        }

        private void MainForm_Closing(object sender, FormClosingEventArgs e)
        {
            ApplicationStop = true;
            RunThreadOkay = false;
        }

        private void MainForm_Closed(object sender, FormClosedEventArgs e)
        {
            if (Logwriter != null)
            {
                Logwriter.Close();
                Logwriter = null;
            }
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            // Reverses the page choices NextButton_Click makes.
            TabPage back = HomePage1;
            switch (wizardPages1.SelectedTab.Name)
            {
                case "AuthenticationTab":
                    if (CrossTennantCopyCheck.Checked)
                        back = SrcTennant;
                    else if (ImportFromArchive.Checked)
                        back = SourceOnPremExchange2010;
                    else if (FromExchange.Checked || rbCopyMetaData.Checked || rbExportMetaData.Checked || Wave15ImportPF.Checked)
                        back = SourceAuthentication;
                    break;
                case "ExportTab":
                case "FilterTab":
                case "FromPSTTab":
                case "ImportSelect":
                case "eDiscoveryTab":
                case "MetaData":
                case "PublicFolderFrom":
                    back = AuthenticationTab;
                    if (ExportOnPremise.Checked || OnPremExportPublicFolder.Checked || rbExportMetaData.Checked)
                        back = SourceAuthentication;
                    else if (wizardPages1.SelectedTab != FilterTab && (ExportPSTFiltered.Checked || pfFilteredExport.Checked || ImportPSTFiltered.Checked))
                        back = FilterTab;
                    break;
            }
            wizardPages1.SelectedTab = back;
            NextButton.Text = "Next";
            NextButton.Enabled = true;
            BackButton.Enabled = back != HomePage1;
        }
        #endregion

        #region Import (classic and new interface)
        private bool SelectPstFile()
        {
            OpenFileDialog oFiles = new OpenFileDialog();
            oFiles.Filter = "PST files (*.pst)|*.pst|All files (*.*)|*.*";
            oFiles.InitialDirectory = defaultlocation;
            if (oFiles.ShowDialog() != DialogResult.OK)
                return false;
            FileInfo fi = new FileInfo(oFiles.FileName);
            pstFullName.Text = fi.FullName;
            PstFileName.Text = fi.Name;
            PstSize.Text = (fi.Length / 1048576).ToString();
            return true;
        }

        private List<GMMailbox> SelectMailboxes(List<GMMailbox> list)
        {
            SelectedMailboxes = new List<GMMailbox>();
            if (skSkipGetMailboxes.Checked)
                new MailBoxSearch(unUserName.Text, pnPassword.Text, true).ShowDialog();
            else
                new ExportMailboxSelect(list, ShowMBSize.Checked).ShowDialog();
            return SelectedMailboxes;
        }

        private void SelectDestination(Control nameLabel)
        {
            List<GMMailbox> picked = SelectMailboxes(dmDestinationMailboxList.Values.ToList());
            if (picked.Count > 0)
            {
                selectedMailbox = picked[0].PrimarySMTPAddress;
                GMMailbox gm = dmDestinationMailboxList.Values.FirstOrDefault(m => m.PrimarySMTPAddress == selectedMailbox);
                selectedOnMicrosoftAddress = gm != null ? gm.OnMicrosoftAddress : "";
            }
            nameLabel.Text = selectedMailbox;
        }

        private void SelPST_Click(object sender, EventArgs e)
        {
            if (SelPST.Text == "Select PST File")
            {
                SelectPstFile();
            }
            else if (SelPST.Text == "Select Folder")
            {
                new SelectPublicFolderDestination(BuildTreePubilicFolder("Public Folder Root"), pfrUseEWS.Checked, true).ShowDialog();
                if (SelectedPublicFolderSource != null)
                {
                    pstFullName.Text = SelectedPublicFolderSource.EntryId;
                    PstFileName.Text = SelectedPublicFolderSource.FolderPath;
                }
            }
            else
            {
                List<GMMailbox> picked = SelectMailboxes(smSourceMailboxList);
                if (picked.Count > 0)
                    pstFullName.Text = PstFileName.Text = picked[0].PrimarySMTPAddress;
            }
        }

        private void SelectDestinationMailbox_Click(object sender, EventArgs e)
        {
            if (ImportPSTToPublicFolder.Checked)
            {
                pfSelectDestinationPf_Click(sender, e);
                if (SelectedPublicFolderDestination != null)
                {
                    selectedMailbox = unUserName.Text;
                    dsMailboxName.Text = SelectedPublicFolderDestination[0];
                }
            }
            else
            {
                SelectDestination(dsMailboxName);
            }
        }

        private void isSelectSource_Click(object sender, EventArgs e)
        {
            if (SelectPstFile())
            {
                pstFileNameVal.Text = PstFileName.Text;
                pstFileSizeValue.Text = PstSize.Text + " MB";
                pstImportDetailsPanel.Visible = true;
            }
        }

        private void isSelectDestination_Click(object sender, EventArgs e)
        {
            SelectDestination(isMailboxNameValue);
        }

        private void isAddToQueue_Click(object sender, EventArgs e)
        {
            if (!MigratorFactor.CheckArchive(isTargetStore, isMailboxNameValue.Text, dmDestinationMailboxList, true))
                return;
            ImportOptionsConfig ioConfig = new ImportOptionsConfig();
            ioConfig.UseEWSImpersonation = UseEWSImpersonation.Checked;
            ioConfig.UseAddressReWriting = adrReWriteRadio.Checked;
            ImportQueueItem item = MigratorFactor.AddPSTToQueue(selectedMailbox, selectedOnMicrosoftAddress, pstFullName.Text, unUserName.Text, pnPassword.Text,
                isTargetStore.RightToggle, isTargetFolder.RightToggle, isSkipDeleteItems.Status == ToggleSwitch.SwitchStatus.On, QueueNumber, ioConfig);
            if (item == null)
                return;
            FilterConfig filter = new FilterConfig();
            filter.FilterEnabled = isFolderFiltering.Status == ToggleSwitch.SwitchStatus.On;
            filter.FilterIncludeSubFolders = isffIncludeSubFolder;
            filter.IncludeFolders = FolderFilterList;
            filter.ExcludeEnabled = isExcludeFolders.Status == ToggleSwitch.SwitchStatus.On;
            filter.ExcludeIncludeSubFolders = isffExcludeSubFolder;
            filter.ExcludeFolders = SkipFilterList;
            item = MigratorFactor.AddFiltering(item, filter);
            pstImportList.Add(QueueNumber.ToString(), item);
            FileInfo fi = new FileInfo(pstFullName.Text);
            pstImportdt.Rows.Add(QueueNumber, item.ImportType, selectedMailbox, fi.Name, fi.Directory.FullName, item.useArchive ? "Archive" : "Mailbox", "Queued");
            QueueNumber++;
            selectedMailbox = "";
            pstFullName.Text = "";
            isMailboxNameValue.Text = "";
            pstImportDetailsPanel.Visible = false;
            isDataGrid.DataSource = pstImportdt;
        }

        private void isRemoveFromQueue_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow selRow in isDataGrid.SelectedRows)
            {
                string key = selRow.Cells[0].Value.ToString();
                pstImportList.Remove(key);
                foreach (DataRow row in pstImportdt.Rows)
                {
                    if (row[0].ToString() == key)
                    {
                        pstImportdt.Rows.Remove(row);
                        break;
                    }
                }
            }
        }

        private void isCSVImportButton_Click(object sender, EventArgs e)
        {
            ImportFromCSV_Click(sender, e);
            isDataGrid.DataSource = pstImportdt;
        }

        /// <summary>
        /// The queue items of a history file picked in folder (under ExchangeMigrator), saved as DataContract XML
        /// when an import or export starts; none when the dialog is cancelled or the file can't be read.
        /// </summary>
        private List<T> ReadHistory<T>(string folder)
        {
            OpenFileDialog oFiles = new OpenFileDialog();
            oFiles.InitialDirectory = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\" + folder;
            if (oFiles.ShowDialog() != DialogResult.OK)
                return new List<T>();
            try
            {
                using (FileStream fs = File.OpenRead(oFiles.FileName))
                    return ((Dictionary<string, T>)new DataContractSerializer(typeof(Dictionary<string, T>)).ReadObject(fs)).Values.ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem loading history file " + ex.Message);
                return new List<T>();
            }
        }

        private void LoadImportHistory()
        {
            foreach (ImportQueueItem item in ReadHistory<ImportQueueItem>("ImportHistory"))
            {
                item.QueueNumber = QueueNumber.ToString();
                pstImportList.Add(item.QueueNumber, item);
                pstImportdt.Rows.Add(QueueNumber, item.ImportType, item.PrimarySMTPAddress, Path.GetFileName(item.PSTFileName), Path.GetDirectoryName(item.PSTFileName), item.useArchive ? "Archive" : "Mailbox", "Queued");
                QueueNumber++;
            }
            pstImportGrid3.DataSource = pstImportdt;
            isDataGrid.DataSource = pstImportdt;
        }

        /// <summary>Export tab's Load from History: queues again the mailboxes of an export that the tab's Next saved in ExportHistory.</summary>
        private void LoadFromHistory_Click(object sender, EventArgs e)
        {
            foreach (ExportQueueItem item in ReadHistory<ExportQueueItem>("ExportHistory"))
            {
                item.QueueNumber = QueueNumber.ToString();
                pstExportList.Add(item.QueueNumber, item);
                pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                QueueNumber++;
            }
            ExportQueueGrid.DataSource = pstExportdt;
        }

        private void Importyhistory_Click(object sender, EventArgs e)
        {
            LoadImportHistory();
        }

        private void isHistory_Click(object sender, EventArgs e)
        {
            LoadImportHistory();
        }

        private void isFolderFiltering_Load(object sender, EventArgs e)
        {
            isFolderFiltering.SwitchOn += (s, a) => isFolderFilterDoubleButton.Enabled = true;
            isFolderFiltering.SwitchOff += (s, a) => isFolderFilterDoubleButton.Enabled = false;
        }

        private void isExcludeFolders_Load(object sender, EventArgs e)
        {
            isExcludeFolders.SwitchOn += (s, a) => isExcludeFolderDoubleButton.Enabled = true;
            isExcludeFolders.SwitchOff += (s, a) => isExcludeFolderDoubleButton.Enabled = false;
        }

        private void isFolderFilterDoubleButton_Load(object sender, EventArgs e)
        {
            isFolderFilterDoubleButton.LeftButtonClick += (s, a) => new FolderFilterForm(false).ShowDialog();
            isFolderFilterDoubleButton.RightButtonClick += (s, a) => ShowFolderTree(PstFolderTree(), false);
        }

        private void isExcludeFolderDoubleButton_Load(object sender, EventArgs e)
        {
            isExcludeFolderDoubleButton.LeftButtonClick += (s, a) => new FolderFilterForm(true).ShowDialog();
            isExcludeFolderDoubleButton.RightButtonClick += (s, a) => ShowFolderTree(PstFolderTree(), true);
        }
        #endregion

        #region Folder filters
        private Dictionary<string, string> PstFolderTree()
        {
            RDOSession session = RDOUtils.LoadRedemptionDlls();
            return RDOUtils.GetRDOFolderTree(session.Stores.AddPSTStore(pstFullName.Text, 2, PstFileName.Text));
        }

        private RDOSession MailboxSession(string mailbox)
        {
            if (ExportOnPremise.Checked || rbExportMetaData.Checked)
                return RDOUtils.OnPremProfileCreate(RDOUtils.LoadRedemptionDlls(), mbUseROH.Checked, SourceUserName.Text, SourcePassword.Text, SourceDomain.Text, ExchangeServerValue.Text, mailbox);
            return RDOUtils.CreateProfile(RDOUtils.LoadRedemptionDlls(), new NetworkCredential(unUserName.Text, pnPassword.Text), mailbox);
        }

        private void ShowMailboxFolderTree(bool exclude)
        {
            if (SelectedMailboxes == null || SelectedMailboxes.Count == 0)
            {
                MessageBox.Show("Select a Mailbox first");
                return;
            }
            // fsList caches the tree until AddToExportQueue_Click clears it.
            if (fsList == null)
                fsList = RDOUtils.GetRDOFolderTree(MailboxSession(SelectedMailboxes[0].PrimarySMTPAddress).Stores.DefaultStore);
            ShowFolderTree(fsList, exclude);
        }

        private void ShowFolderTree(Dictionary<string, string> folders, bool exclude)
        {
            // Keys are "Parent/Child" paths as GetRDOFolderTree returns them, parents first.
            TreeNode root = new TreeNode("Folders");
            Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>();
            foreach (KeyValuePair<string, string> folder in folders)
            {
                int cut = folder.Key.LastIndexOf('/');
                TreeNode parent;
                if (cut < 0 || !nodes.TryGetValue(folder.Key.Substring(0, cut), out parent))
                    parent = root;
                TreeNode node = parent.Nodes.Add(folder.Value);
                node.Tag = folder.Key;
                nodes[folder.Key] = node;
            }
            new FormFilterTreeView(root, exclude).ShowDialog();
        }

        private void SelectFolderFromMailbox_Click(object sender, EventArgs e)
        {
            ShowMailboxFolderTree(false);
        }

        private void exportSelectexcludeFolders_Click(object sender, EventArgs e)
        {
            ShowMailboxFolderTree(true);
        }

        private void ExportExcludeStaticList_Click(object sender, EventArgs e)
        {
            exportExcludeFolders.Checked = true;
            new FolderFilterForm(true).ShowDialog();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            ShowFolderTree(PstFolderTree(), false);
        }

        private void frmPSTExcludeSelectFoldersButton_Click(object sender, EventArgs e)
        {
            ShowFolderTree(PstFolderTree(), true);
        }

        private void FrmPstStaticList_Click(object sender, EventArgs e)
        {
            FrmPstFilterFolders.Checked = true;
            new FolderFilterForm(false).ShowDialog();
        }

        private void frmPSTExcludeStaticListButton_Click(object sender, EventArgs e)
        {
            frmPSTExcludeFolders.Checked = true;
            new FolderFilterForm(true).ShowDialog();
        }

        private void FilterFolders_CheckedChanged(object sender, EventArgs e)
        {
            SelectFolderFromMailbox.Enabled = StaticListSelect.Enabled = FFIncludeSubFolders.Enabled = resetFF.Enabled = FilterFolders.Checked;
        }

        private void exportExcludeFolders_CheckedChanged(object sender, EventArgs e)
        {
            exportSelectexcludeFolders.Enabled = ExportExcludeStaticList.Enabled = exportExcludeSubFolders.Enabled = exportExcludeFolders.Checked;
        }

        private void FrmPstFilterFolders_CheckedChanged(object sender, EventArgs e)
        {
            FrmPstSelectFolders.Enabled = FrmPstStaticList.Enabled = FrmPstIncludeSubFolders.Enabled = FrmPstResetFilter.Enabled = FrmPstFilterFolders.Checked;
        }

        private void frmPSTExcludeFolders_CheckedChanged(object sender, EventArgs e)
        {
            frmPSTExcludeSelectFoldersButton.Enabled = frmPSTExcludeStaticListButton.Enabled = frmPstExcludeSubFolders.Enabled = frmPstResetFilterAfterAdd.Enabled = frmPSTExcludeFolders.Checked;
        }

        private void SelectPFExport_Click(object sender, EventArgs e)
        {
            pfSelectDestinationPf_Click(sender, e);
        }
        #endregion

        #region eDiscovery
        private void eDscSelectMailbox_Click(object sender, EventArgs e)
        {
            eDscSelectedMailboxes.Text = string.Join(";", SelectMailboxes(dmDestinationMailboxList.Values.ToList()).Select(m => m.PrimarySMTPAddress));
        }

        private void eDscCustom_CheckedChanged(object sender, EventArgs e)
        {
            eDscKQLText.Enabled = eDscCustom.Checked;
        }

        private void edExportToMSG_Click(object sender, EventArgs e)
        {
            // Queues the selected mailboxes as eDiscovery exports (ExportQueueItem.IseDiscovery).
            if (DnDirectoryName.Text == "")
                selectDirectory_Click(sender, e);
            string query = eDscCustom.Checked ? eDscKQLText.Text : string.Join(" ", eDiscoveryQuerys.Select(q => q.KQL));
            foreach (GMMailbox mb in SelectedMailboxes ?? new List<GMMailbox>())
            {
                ExportQueueItem item = new ExportQueueItem();
                item.ExportMailbox = mb.PrimarySMTPAddress;
                item.DestinationDirectory = DnDirectoryName.Text;
                item.QueueNumber = QueueNumber.ToString();
                item.ExpMailbox = true;
                item.IseDiscovery = true;
                item.eDiscoveryQuery = query;
                item.msExchVersion = MigratorFactor.GetExchangeVersion(mb.PrimarySMTPAddress, smSourceMailboxList);
                pstExportList.Add(item.QueueNumber, item);
                pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                QueueNumber++;
            }
            ExportQueueGrid.DataSource = pstExportdt;
            wizardPages1.SelectedTab = ExportTab;
            NextButton.Text = "Start Export";
        }

        private void eDiscQueryBuilder_Click(object sender, EventArgs e)
        {
            new eDiscoveryQueryBuilder().ShowDialog();
            if (eDiscoveryQuerys.Count > 0)
                eDiscBuild.Checked = true;
        }
        private void eDiscShowKeyWordStats_Click(object sender, EventArgs e) { ShowDiscoveryKeyWordStats(); }
        private void eDiscPreviewItems_Click(object sender, EventArgs e) { eDiscoveryResultPages = new Dictionary<string, eDiscoveryResults>(); eDiscoveryResultPageNumber = 0; ShowDiscoveryPreviewPage(); }
        private void eDiscprvNext_Click(object sender, EventArgs e) { eDiscoveryResultPageNumber++; ShowDiscoveryPreviewPage(); }
        private void eDiscprvPrev_Click(object sender, EventArgs e) { eDiscoveryResultPageNumber--; ShowDiscoveryPreviewPage(); }
        private void eDscKQLText_TextChanged(object sender, EventArgs e) { }
        private void eDiscKeyWordStatsGView_CellContentClick(object sender, DataGridViewCellEventArgs e) { }
        private void eDiscoveryPreviewGroupBox_Enter(object sender, EventArgs e) { }
        #endregion

        #region MetaData
        private void mdSelectSourceMailbox_Click(object sender, EventArgs e)
        {
            List<GMMailbox> list = rbExportMetaData.Checked ? smSourceMailboxList : dmDestinationMailboxList.Values.ToList();
            mdSelectedMailboxLable.Text = string.Join(";", SelectMailboxes(list).Select(m => m.PrimarySMTPAddress));
        }

        private void mdSelectExportDirectory_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
            folderBrowser.Description = "Select MetaData export folder";
            folderBrowser.ShowDialog();
            mdExportDirectoryVal.Text = folderBrowser.SelectedPath;
        }

        private void mdStartExport_Click(object sender, EventArgs e)
        {
            if (SelectedMailboxes == null || SelectedMailboxes.Count == 0 || mdExportDirectoryVal.Text == "")
            {
                MessageBox.Show("Select a Mailbox and Export directory");
                return;
            }
            List<GMMailbox> mailboxes = new List<GMMailbox>(SelectedMailboxes);
            string dir = mdExportDirectoryVal.Text;
            bool outlookAC = mdOutlookAutoComplete.Checked, owaAC = mdOWAAutoComplete.Checked, owaSig = mdOWASignature.Checked;
            mdStartExport.Enabled = false;
            mdStopExport.Enabled = true;
            RunThreadOkay = true;
            ProcessThread = new Thread(() =>
            {
                foreach (GMMailbox mb in mailboxes)
                {
                    if (!RunThreadOkay)
                        break;
                    try
                    {
                        RDOSession session = MailboxSession(mb.PrimarySMTPAddress);
                        string file = Path.Combine(dir, mb.PrimarySMTPAddress);
                        if (outlookAC)
                            MetaOpsMain.ExportOutlookAutoComplete(file + "-OutlookAutoComplete.csv", RDOUtils.GetAutoCompleteOutlook(session.Stores.DefaultStore, session, true));
                        if (owaAC)
                            MetaOpsMain.ExportOWAAutoComplete(session, file + "-OWAAutoComplete.xml");
                        if (owaSig)
                            MetaOpsMain.ExportOWASignature(session, file + "-OWASignature.xml");
                        session.Logoff();
                    }
                    catch (Exception ex)
                    {
                        Utilities.Utils.DebugLog("MetaData export error " + mb.PrimarySMTPAddress + " : " + ex.Message, false);
                    }
                }
                disableStopButton(true, mdStartExport);
                disableStopButton(false, mdStopExport);
            });
            ProcessThread.IsBackground = true;
            ProcessThread.Start();
        }

        private void mdStopExport_Click(object sender, EventArgs e)
        {
            RunThreadOkay = false;
            mdStopExport.Enabled = false;
        }
        #endregion

        #region Options
        private void UseClassic_CheckedChanged(object sender, EventArgs e)
        {
            pstNewInterface = !UseClassic.Checked;
        }

        private void UseMapiUpload_CheckedChanged(object sender, EventArgs e)
        {
            MapiUpload = UseMapiUpload.Checked;
        }

        private void ioMaxMessageSize_ValueChanged(object sender, EventArgs e)
        {
            MaxMessageSizeLimit = (int)ioMaxMessageSize.Value;
        }

        private void PSTImpDupId_CheckedChanged(object sender, EventArgs e)
        {
            // The other choice, PSTDupSource, matches duplicates on source keys.
            UseKeys = !PSTImpDupId.Checked;
        }

        private void importDelta_CheckedChanged(object sender, EventArgs e)
        {
            if (importDelta.Checked && new DeltaWarning().ShowDialog() == DialogResult.Cancel)
                importDelta.Checked = false;
        }

        private void ExportNotificationsEnabled_CheckedChanged(object sender, EventArgs e)
        {
            ExportNotificationsText.Enabled = ExportNotificationsEnabled.Checked;
        }

        private void specCredRadio_CheckedChanged(object sender, EventArgs e)
        {
            otUserName.Enabled = otPassword.Enabled = specCredRadio.Checked;
        }

        private void UseAdminCredentialsRadio_CheckedChanged(object sender, EventArgs e)
        {
            otUserName.Enabled = otPassword.Enabled = specCredRadio.Checked;
        }

        private void authTABFilterGetMailbox_CheckedChanged(object sender, EventArgs e)
        {
            GetMailboxCustomFilterRadio.Enabled = GetMailobxDiscMailboxOnlyRadio.Enabled = authTABFilterGetMailbox.Checked;
            GetMailboxCustomFilterTextBox.Enabled = authTABFilterGetMailbox.Checked && GetMailboxCustomFilterRadio.Checked;
        }

        private void GetMailboxCustomFilterRadio_CheckedChanged(object sender, EventArgs e)
        {
            GetMailboxCustomFilterTextBox.Enabled = GetMailboxCustomFilterRadio.Checked;
        }

        private void OnPremise_CheckedChanged(object sender, EventArgs e)
        {
            casServerTextBox.Enabled = OnPremise.Checked;
        }

        private void DontExportOverSize_CheckedChanged(object sender, EventArgs e) { }
        private void FixContactItems_CheckedChanged(object sender, EventArgs e) { }
        private void ImportPSTToPublicFolder_CheckedChanged(object sender, EventArgs e) { }
        private void SetForwardPostMig_CheckedChanged(object sender, EventArgs e) { }
        private void mbMigrateAutoComplete_CheckedChanged(object sender, EventArgs e) { }
        private void exportExcludeSubFolders_CheckedChanged(object sender, EventArgs e) { }
        private void exportResetFiltersAfterAdd_CheckedChanged(object sender, EventArgs e) { }
        #endregion

        #region Decoration
        private void wizardPages1_SelectedIndexChanged(object sender, EventArgs e) { }
        private void ImportSelect_Click(object sender, EventArgs e) { }
        private void isImportOptions_Click(object sender, EventArgs e) { }
        private void TestNew_Click(object sender, EventArgs e) { }
        private void finishedTab_Click(object sender, EventArgs e) { }
        private void csvExportHelp_Click(object sender, EventArgs e) { }
        private void pictureBox1_Click(object sender, EventArgs e) { }
        private void pictureBox3_Click(object sender, EventArgs e) { }
        private void label2_Click(object sender, EventArgs e) { }
        private void label32_Click(object sender, EventArgs e) { }
        private void groupBox3_Enter_1(object sender, EventArgs e) { }
        private void groupBox4_Enter(object sender, EventArgs e) { }
        private void groupBox10_Enter(object sender, EventArgs e) { }
        private void PFExportGroupOptions_Enter(object sender, EventArgs e) { }
        private void pstImportDetailsPanel_Paint(object sender, PaintEventArgs e) { }
        private void pstImportGrid2_CellContentClick(object sender, DataGridViewCellEventArgs e) { }
        private void isTargetStore_Load(object sender, EventArgs e) { }
        private void isTargetFolder_Load(object sender, EventArgs e) { }
        private void isSkipDeleteItems_Load_2(object sender, EventArgs e) { }
        #endregion
    }
}
