namespace NorraDor
{
    using System;
    public partial class MainForm : System.Windows.Forms.Form
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            this.BackButton = new System.Windows.Forms.Button();
            this.NextButton = new System.Windows.Forms.Button();
            this.pstImportGrid = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pstImportQueue2 = new System.Windows.Forms.DataGridView();
            this.PauseButton = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.ttCSVImportHelpTT = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.csvExportHelp = new System.Windows.Forms.PictureBox();
            this.expArchive = new System.Windows.Forms.CheckBox();
            this.CSVImportHelp = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.wizardPages1 = new NorraDor.WizardPages();
            this.HomePage1 = new System.Windows.Forms.TabPage();
            this.demoLabel = new System.Windows.Forms.Label();
            this.RunDebug = new System.Windows.Forms.CheckBox();
            this.LicInfoButton = new System.Windows.Forms.Button();
            this.DestinationOptions = new System.Windows.Forms.GroupBox();
            this.casServerTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.OnPremise = new System.Windows.Forms.RadioButton();
            this.Office365DestRadio = new System.Windows.Forms.RadioButton();
            this.MigrationOptionsGroupBox = new System.Windows.Forms.GroupBox();
            this.pfFilteredExport = new System.Windows.Forms.RadioButton();
            this.rbExportMetaDataOffice365 = new System.Windows.Forms.RadioButton();
            this.rbExportMetaData = new System.Windows.Forms.RadioButton();
            this.rbCopyMetaData = new System.Windows.Forms.RadioButton();
            this.eDiscoExport = new System.Windows.Forms.RadioButton();
            this.ImportPSTToPublicFolder = new System.Windows.Forms.RadioButton();
            this.ExportPFOnlineToPst = new System.Windows.Forms.RadioButton();
            this.OnPremExportPublicFolder = new System.Windows.Forms.RadioButton();
            this.FixContactItems = new System.Windows.Forms.RadioButton();
            this.Wave15ImportPF = new System.Windows.Forms.RadioButton();
            this.FixAttach15 = new System.Windows.Forms.RadioButton();
            this.ImportFromArchive = new System.Windows.Forms.RadioButton();
            this.ExportOnPremise = new System.Windows.Forms.RadioButton();
            this.CrossTennantCopyCheck = new System.Windows.Forms.RadioButton();
            this.ExportPSTFiltered = new System.Windows.Forms.RadioButton();
            this.ImportPSTFiltered = new System.Windows.Forms.RadioButton();
            this.ExportDumpster = new System.Windows.Forms.RadioButton();
            this.ExportSoftDelete = new System.Windows.Forms.RadioButton();
            this.SyncPSTwithMailbox = new System.Windows.Forms.RadioButton();
            this.exportToPST = new System.Windows.Forms.RadioButton();
            this.pfTreeRadio = new System.Windows.Forms.RadioButton();
            this.FromExchange = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.FromPSTRadio = new System.Windows.Forms.RadioButton();
            this.AuthenticationTab = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.prvTntbox = new System.Windows.Forms.GroupBox();
            this.prvAdminEmailAddress = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.PrvUseMapiOnly = new System.Windows.Forms.CheckBox();
            this.PrivatePSServerName = new System.Windows.Forms.TextBox();
            this.PrivateAutoDiscoServername = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.AutoDiscoverlbl = new System.Windows.Forms.Label();
            this.pnPassword = new System.Windows.Forms.TextBox();
            this.PasswordLable = new System.Windows.Forms.Label();
            this.UserNameLable = new System.Windows.Forms.Label();
            this.unUserName = new System.Windows.Forms.TextBox();
            this.authTabGroupBox = new System.Windows.Forms.GroupBox();
            this.UseClassic = new System.Windows.Forms.CheckBox();
            this.pfOptions = new System.Windows.Forms.GroupBox();
            this.pfrGrantRights = new System.Windows.Forms.CheckBox();
            this.pfrUseRemotePowershell = new System.Windows.Forms.RadioButton();
            this.pfrUseEWS = new System.Windows.Forms.RadioButton();
            this.groupBox22 = new System.Windows.Forms.GroupBox();
            this.pfOUnlimited = new System.Windows.Forms.RadioButton();
            this.pfoLimit = new System.Windows.Forms.RadioButton();
            this.pfoLimitNum = new System.Windows.Forms.NumericUpDown();
            this.GetMailboxCustomFilterTextBox = new System.Windows.Forms.TextBox();
            this.GetMailboxCustomFilterRadio = new System.Windows.Forms.RadioButton();
            this.GetMailobxDiscMailboxOnlyRadio = new System.Windows.Forms.RadioButton();
            this.authTABFilterGetMailbox = new System.Windows.Forms.CheckBox();
            this.prvTennant = new System.Windows.Forms.CheckBox();
            this.skSkipGetMailboxes = new System.Windows.Forms.CheckBox();
            this.UseMapiInstedofRP = new System.Windows.Forms.CheckBox();
            this.ShowMBSize = new System.Windows.Forms.CheckBox();
            this.authTabText = new System.Windows.Forms.RichTextBox();
            this.ProcessingPage = new System.Windows.Forms.TabPage();
            this.RateBox = new System.Windows.Forms.GroupBox();
            this.avRateItemVal = new System.Windows.Forms.Label();
            this.avRatembVal = new System.Windows.Forms.Label();
            this.avLablemin = new System.Windows.Forms.Label();
            this.avLableMb = new System.Windows.Forms.Label();
            this.groupBox18 = new System.Windows.Forms.GroupBox();
            this.FldSizeVal = new System.Windows.Forms.Label();
            this.fldSizeLable = new System.Windows.Forms.Label();
            this.FolderDataProcessedVal = new System.Windows.Forms.Label();
            this.FolderSizeLable = new System.Windows.Forms.Label();
            this.FolderCurrentItemProcessedVal = new System.Windows.Forms.Label();
            this.FolderTotalItemsVal = new System.Windows.Forms.Label();
            this.FolderItemsProcessed = new System.Windows.Forms.Label();
            this.FolderItemCount = new System.Windows.Forms.Label();
            this.FolderNameLable = new System.Windows.Forms.Label();
            this.ImportQueueBox = new System.Windows.Forms.GroupBox();
            this.ImpQueueNumb = new System.Windows.Forms.Label();
            this.ErrorGroup = new System.Windows.Forms.GroupBox();
            this.ErrorCountLabel = new System.Windows.Forms.Label();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.TotalItemsProcessed = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.MailboxTargetValue = new System.Windows.Forms.Label();
            this.PSTSizeValue = new System.Windows.Forms.Label();
            this.PstFileNameValue = new System.Windows.Forms.Label();
            this.TotalProgressBar = new System.Windows.Forms.ProgressBar();
            this.cpTargetName = new System.Windows.Forms.Label();
            this.CurrentPSTsize = new System.Windows.Forms.Label();
            this.cpSourceName = new System.Windows.Forms.Label();
            this.LogTextBox = new System.Windows.Forms.RichTextBox();
            this.ImportStreamBox = new System.Windows.Forms.GroupBox();
            this.uploadProgressBar5 = new System.Windows.Forms.ProgressBar();
            this.uploadProgressBar4 = new System.Windows.Forms.ProgressBar();
            this.uploadProgressBar3 = new System.Windows.Forms.ProgressBar();
            this.uploadProgressBar2 = new System.Windows.Forms.ProgressBar();
            this.uploadProgressBar1 = new System.Windows.Forms.ProgressBar();
            this.PSTQueueGroupBox = new System.Windows.Forms.GroupBox();
            this.pstImportGrid2 = new System.Windows.Forms.DataGridView();
            this.finishedTab = new System.Windows.Forms.TabPage();
            this.ExportDataTable = new System.Windows.Forms.Button();
            this.ImportFinishedGrid = new System.Windows.Forms.DataGridView();
            this.SourceAuthentication = new System.Windows.Forms.TabPage();
            this.PostMigGroup = new System.Windows.Forms.GroupBox();
            this.SetForwardPostMig = new System.Windows.Forms.CheckBox();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.label31 = new System.Windows.Forms.Label();
            this.saTestMapiConnectivity = new System.Windows.Forms.CheckBox();
            this.SourceDomain = new System.Windows.Forms.TextBox();
            this.SourcePassword = new System.Windows.Forms.TextBox();
            this.SourceUserName = new System.Windows.Forms.TextBox();
            this.ExchangeServerValue = new System.Windows.Forms.TextBox();
            this.dcServerNameValue = new System.Windows.Forms.TextBox();
            this.Domain = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.ExportTab = new System.Windows.Forms.TabPage();
            this.ExportNotifications = new System.Windows.Forms.GroupBox();
            this.ExportNotificationsEnabled = new System.Windows.Forms.CheckBox();
            this.ExportNotificationsText = new System.Windows.Forms.TextBox();
            this.PFExportGroupOptions = new System.Windows.Forms.GroupBox();
            this.pfExportUseEWSEnum = new System.Windows.Forms.CheckBox();
            this.pfExportRootLable = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.pfExportIncludeSubFolders = new System.Windows.Forms.CheckBox();
            this.SelectPFExport = new System.Windows.Forms.Button();
            this.FolderFilterExportGroup = new System.Windows.Forms.GroupBox();
            this.exportExcludeSubFolders = new System.Windows.Forms.CheckBox();
            this.exportResetFiltersAfterAdd = new System.Windows.Forms.CheckBox();
            this.exportSelectexcludeFolders = new System.Windows.Forms.Button();
            this.ExportExcludeStaticList = new System.Windows.Forms.Button();
            this.exportExcludeFolders = new System.Windows.Forms.CheckBox();
            this.resetFF = new System.Windows.Forms.CheckBox();
            this.FFIncludeSubFolders = new System.Windows.Forms.CheckBox();
            this.StaticListSelect = new System.Windows.Forms.Button();
            this.SelectFolderFromMailbox = new System.Windows.Forms.Button();
            this.FilterFolders = new System.Windows.Forms.CheckBox();
            this.ExportQueueGroup = new System.Windows.Forms.GroupBox();
            this.ExportQueueGrid = new System.Windows.Forms.DataGridView();
            this.exUseImpersonation = new System.Windows.Forms.CheckBox();
            this.RemovefromExportQueue = new System.Windows.Forms.Button();
            this.AddToExportQueue = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ExportSplitLable = new System.Windows.Forms.Label();
            this.SplitPoint = new System.Windows.Forms.NumericUpDown();
            this.UseExisting = new System.Windows.Forms.RadioButton();
            this.CreateNewFile = new System.Windows.Forms.RadioButton();
            this.DnDirectoryName = new System.Windows.Forms.Label();
            this.exportDirectoryLable = new System.Windows.Forms.Label();
            this.selectDirectory = new System.Windows.Forms.Button();
            this.SourceExportOptionsGroups = new System.Windows.Forms.GroupBox();
            this.ExportMapiOnly = new System.Windows.Forms.CheckBox();
            this.UseDirectDiscoverExport = new System.Windows.Forms.CheckBox();
            this.ExportFromCSV = new System.Windows.Forms.Button();
            this.exExportDumpsterCheck = new System.Windows.Forms.CheckBox();
            this.LoadFromHistory = new System.Windows.Forms.Button();
            this.autocachePassword = new System.Windows.Forms.CheckBox();
            this.ExportAutoGrant = new System.Windows.Forms.CheckBox();
            this.expMailbox = new System.Windows.Forms.CheckBox();
            this.srcMailboxName = new System.Windows.Forms.Label();
            this.seSourceMailbox = new System.Windows.Forms.Label();
            this.SelectSourceMailbox = new System.Windows.Forms.Button();
            this.FilterTab = new System.Windows.Forms.TabPage();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.label25 = new System.Windows.Forms.Label();
            this.SizeFilterNumber = new System.Windows.Forms.NumericUpDown();
            this.LessThanSizeRadio = new System.Windows.Forms.RadioButton();
            this.greatorThanSizeRadio = new System.Windows.Forms.RadioButton();
            this.SizeFilterEnabled = new System.Windows.Forms.CheckBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.DateTimeEnabled = new System.Windows.Forms.CheckBox();
            this.EndDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.StateDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.AttachmentContainsString = new System.Windows.Forms.RadioButton();
            this.AttachmentFilterSearchText = new System.Windows.Forms.TextBox();
            this.AttachmentExactMatch = new System.Windows.Forms.RadioButton();
            this.AttachmentSearchEnabled = new System.Windows.Forms.CheckBox();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.BodyFilterSearchText = new System.Windows.Forms.TextBox();
            this.BodyFilterEnabled = new System.Windows.Forms.CheckBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.SubjectContainsString = new System.Windows.Forms.RadioButton();
            this.SubjectExactMatch = new System.Windows.Forms.RadioButton();
            this.SubjectFilterSearchText = new System.Windows.Forms.TextBox();
            this.SubjectFilterEnable = new System.Windows.Forms.CheckBox();
            this.FilterGroup = new System.Windows.Forms.GroupBox();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.CustomFilterStringText = new System.Windows.Forms.TextBox();
            this.CustomFilterStringEnabled = new System.Windows.Forms.CheckBox();
            this.SrcTennant = new System.Windows.Forms.TabPage();
            this.groupBox17 = new System.Windows.Forms.GroupBox();
            this.SrcTntPassword = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.SrcTntUserName = new System.Windows.Forms.TextBox();
            this.srcTennantMBSize = new System.Windows.Forms.CheckBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.SourceOnPremExchange2010 = new System.Windows.Forms.TabPage();
            this.SourceServerGroup = new System.Windows.Forms.GroupBox();
            this.src2010UewsURLRadio = new System.Windows.Forms.RadioButton();
            this.src2010UseAutoDiscover = new System.Windows.Forms.RadioButton();
            this.src2010rpRemotePowershellServer = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.groupBox20 = new System.Windows.Forms.GroupBox();
            this.src2010adDomain = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.src2010UewsURL = new System.Windows.Forms.TextBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.src2010pnPassword = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.src2010unUserName = new System.Windows.Forms.TextBox();
            this.richTextBox3 = new System.Windows.Forms.RichTextBox();
            this.PublicFolderFrom = new System.Windows.Forms.TabPage();
            this.OpenLogSH = new System.Windows.Forms.Button();
            this.pfrMailEnabledMigrate = new System.Windows.Forms.GroupBox();
            this.pfrMigrateMailEnabled = new System.Windows.Forms.CheckBox();
            this.MailEnabledFolderReport = new System.Windows.Forms.GroupBox();
            this.MailEnableReport = new System.Windows.Forms.Button();
            this.label29 = new System.Windows.Forms.Label();
            this.pfSRCFolderReportButton = new System.Windows.Forms.Button();
            this.label28 = new System.Windows.Forms.Label();
            this.SkypHSync = new System.Windows.Forms.Button();
            this.groupBox25 = new System.Windows.Forms.GroupBox();
            this.hsHsyncLogText = new System.Windows.Forms.RichTextBox();
            this.PFStage2Group = new System.Windows.Forms.GroupBox();
            this.StartPfDataCopy = new System.Windows.Forms.Button();
            this.groupBox23 = new System.Windows.Forms.GroupBox();
            this.pfDstFldCount = new System.Windows.Forms.Label();
            this.pfSRCfolderCount = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.groupBox24 = new System.Windows.Forms.GroupBox();
            this.pfrUseMapiandEWS = new System.Windows.Forms.CheckBox();
            this.pfUseThrottleSwitching = new System.Windows.Forms.CheckBox();
            this.pfUseImpersonation = new System.Windows.Forms.CheckBox();
            this.pfSyncfirstGroup = new System.Windows.Forms.GroupBox();
            this.label24 = new System.Windows.Forms.Label();
            this.pfSyncFirstItemsNumber = new System.Windows.Forms.NumericUpDown();
            this.pfSyncFirst = new System.Windows.Forms.CheckBox();
            this.groupBox27 = new System.Windows.Forms.GroupBox();
            this.pfMigratePermissionsDisplayName = new System.Windows.Forms.RadioButton();
            this.pfMigratePermissionsSMTPAddress = new System.Windows.Forms.RadioButton();
            this.pfMigratePermissions = new System.Windows.Forms.CheckBox();
            this.groupBox26 = new System.Windows.Forms.GroupBox();
            this.pfAddressReWriteDisabled = new System.Windows.Forms.RadioButton();
            this.pfAddressReWriteEnable = new System.Windows.Forms.RadioButton();
            this.pfUseDirectDiscover = new System.Windows.Forms.CheckBox();
            this.npfDestinationFld = new System.Windows.Forms.Label();
            this.NpfSourceFolderPath = new System.Windows.Forms.Label();
            this.pfHfcStopSync = new System.Windows.Forms.Button();
            this.pfHfcStartSync = new System.Windows.Forms.Button();
            this.pfSelectDestinationPf = new System.Windows.Forms.Button();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.pfSourceRoot = new System.Windows.Forms.Button();
            this.pfrSingleFolderFilter = new System.Windows.Forms.CheckBox();
            this.FromPSTTab = new System.Windows.Forms.TabPage();
            this.label37 = new System.Windows.Forms.Label();
            this.ioMaxMessageSize = new System.Windows.Forms.NumericUpDown();
            this.ioMAPIOnlyUpload = new System.Windows.Forms.CheckBox();
            this.dupDetect = new System.Windows.Forms.GroupBox();
            this.importDelta = new System.Windows.Forms.CheckBox();
            this.PSTDupSource = new System.Windows.Forms.RadioButton();
            this.PSTImpDupId = new System.Windows.Forms.RadioButton();
            this.FolderFilterGroupBox = new System.Windows.Forms.GroupBox();
            this.frmPstExcludeSubFolders = new System.Windows.Forms.CheckBox();
            this.frmPstResetFilterAfterAdd = new System.Windows.Forms.CheckBox();
            this.frmPSTExcludeSelectFoldersButton = new System.Windows.Forms.Button();
            this.frmPSTExcludeStaticListButton = new System.Windows.Forms.Button();
            this.FrmPstResetFilter = new System.Windows.Forms.CheckBox();
            this.FrmPstIncludeSubFolders = new System.Windows.Forms.CheckBox();
            this.frmPSTExcludeFolders = new System.Windows.Forms.CheckBox();
            this.FrmPstStaticList = new System.Windows.Forms.Button();
            this.FrmPstSelectFolders = new System.Windows.Forms.Button();
            this.FrmPstFilterFolders = new System.Windows.Forms.CheckBox();
            this.UseDirectDiscoverImport = new System.Windows.Forms.CheckBox();
            this.UseMapiUpload = new System.Windows.Forms.CheckBox();
            this.emNotifications = new System.Windows.Forms.GroupBox();
            this.SendImportNotifications = new System.Windows.Forms.CheckBox();
            this.SendNotificationsCheck = new System.Windows.Forms.TextBox();
            this.groupBox19 = new System.Windows.Forms.GroupBox();
            this.DontImportDeletedItems = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.DontExportOverSize = new System.Windows.Forms.CheckBox();
            this.SinglePropErrors = new System.Windows.Forms.CheckBox();
            this.pstImportGrid3 = new System.Windows.Forms.DataGridView();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.BatchSizesLable = new System.Windows.Forms.Label();
            this.BatchSizeNumeric = new System.Windows.Forms.NumericUpDown();
            this.maxthreadbatchlable = new System.Windows.Forms.Label();
            this.MaxthreadBatch = new System.Windows.Forms.NumericUpDown();
            this.gbDestinationOptions = new System.Windows.Forms.GroupBox();
            this.TestNew = new System.Windows.Forms.Button();
            this.dsMailboxName = new System.Windows.Forms.Label();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.aoSkipAutoRemove = new System.Windows.Forms.CheckBox();
            this.useThrottleSwitching = new System.Windows.Forms.CheckBox();
            this.AutoGrantCheck = new System.Windows.Forms.CheckBox();
            this.UseEWSImpersonation = new System.Windows.Forms.CheckBox();
            this.specCredRadio = new System.Windows.Forms.RadioButton();
            this.UseAdminCredentialsRadio = new System.Windows.Forms.RadioButton();
            this.otPassword = new System.Windows.Forms.TextBox();
            this.otUserName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.DestinationRootOption = new System.Windows.Forms.GroupBox();
            this.RootOfMailbox = new System.Windows.Forms.RadioButton();
            this.UsePSTName = new System.Windows.Forms.RadioButton();
            this.DestinArchMbBox = new System.Windows.Forms.GroupBox();
            this.MailboxRadio = new System.Windows.Forms.RadioButton();
            this.ArchiveRadio = new System.Windows.Forms.RadioButton();
            this.lbMailboxName = new System.Windows.Forms.Label();
            this.SelectDestinationMailbox = new System.Windows.Forms.Button();
            this.QueueAdd = new System.Windows.Forms.Button();
            this.ImportDetailsGroup = new System.Windows.Forms.GroupBox();
            this.pstFullName = new System.Windows.Forms.Label();
            this.PstSize = new System.Windows.Forms.Label();
            this.PstFileName = new System.Windows.Forms.Label();
            this.PstSizeLable = new System.Windows.Forms.Label();
            this.fnFileNameLable = new System.Windows.Forms.Label();
            this.SourceOptionGroup = new System.Windows.Forms.GroupBox();
            this.Importyhistory = new System.Windows.Forms.Button();
            this.ImportFromCSV = new System.Windows.Forms.Button();
            this.adrWrite = new System.Windows.Forms.GroupBox();
            this.mbMigrateAutoComplete = new System.Windows.Forms.CheckBox();
            this.adrRewriteDisable = new System.Windows.Forms.RadioButton();
            this.adrReWriteRadio = new System.Windows.Forms.RadioButton();
            this.SelPST = new System.Windows.Forms.Button();
            this.ROHOptions = new System.Windows.Forms.GroupBox();
            this.mbUseROH = new System.Windows.Forms.CheckBox();
            this.FolderPermsGroup = new System.Windows.Forms.GroupBox();
            this.UseDisplayNameRadio = new System.Windows.Forms.RadioButton();
            this.UseSMTPAddress = new System.Windows.Forms.RadioButton();
            this.MigratePermissions = new System.Windows.Forms.CheckBox();
            this.eDiscoveryTab = new System.Windows.Forms.TabPage();
            this.eDiscoveryPreviewGroupBox = new System.Windows.Forms.GroupBox();
            this.eDiscprvPrev = new System.Windows.Forms.Button();
            this.eDiscprvNext = new System.Windows.Forms.Button();
            this.eDiscPreviewView = new System.Windows.Forms.DataGridView();
            this.eDiscoKeywordGroupBox = new System.Windows.Forms.GroupBox();
            this.exExportToPST = new System.Windows.Forms.Button();
            this.eDiscKeyWordStatsGView = new System.Windows.Forms.DataGridView();
            this.srcMailboxGroup = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.eDiscPreviewItemsPageCount = new System.Windows.Forms.NumericUpDown();
            this.eDiscQueryBuilder = new System.Windows.Forms.Button();
            this.eDiscBuild = new System.Windows.Forms.RadioButton();
            this.eDscCustom = new System.Windows.Forms.RadioButton();
            this.eDiscPreviewItems = new System.Windows.Forms.Button();
            this.eDiscShowKeyWordStats = new System.Windows.Forms.Button();
            this.eDscSelectedMailboxes = new System.Windows.Forms.Label();
            this.eDscKQLText = new System.Windows.Forms.TextBox();
            this.eDscSelectMailbox = new System.Windows.Forms.Button();
            this.MetaData = new System.Windows.Forms.TabPage();
            this.mdExportGroupBox = new System.Windows.Forms.GroupBox();
            this.mdExportDirectoryVal = new System.Windows.Forms.Label();
            this.mdExportDirectoryLabel = new System.Windows.Forms.Label();
            this.mdSelectExportDirectory = new System.Windows.Forms.Button();
            this.mdStopExport = new System.Windows.Forms.Button();
            this.mdStartExport = new System.Windows.Forms.Button();
            this.mdSelectedMailboxLable = new System.Windows.Forms.Label();
            this.mdSelectSourceMailbox = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mdOWAAutoComplete = new System.Windows.Forms.CheckBox();
            this.mdOWASignature = new System.Windows.Forms.CheckBox();
            this.mdOutlookAutoComplete = new System.Windows.Forms.CheckBox();
            this.ImportSelect = new System.Windows.Forms.TabPage();
            this.isDataGrid = new System.Windows.Forms.DataGridView();
            this.isRemoveFromQueue = new System.Windows.Forms.Button();
            this.isAddToQueue = new System.Windows.Forms.Button();
            this.groupBox21 = new System.Windows.Forms.GroupBox();
            this.isMailboxNameValue = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.isImportOptions = new System.Windows.Forms.PictureBox();
            this.label35 = new System.Windows.Forms.Label();
            this.isTargetFolder = new NorraDor.Custom_Objects.DoubleButton();
            this.label34 = new System.Windows.Forms.Label();
            this.isTargetStore = new NorraDor.Custom_Objects.DoubleButton();
            this.isSelectDestination = new System.Windows.Forms.Button();
            this.isDetailsGroup = new System.Windows.Forms.GroupBox();
            this.pstImportDetailsPanel = new System.Windows.Forms.Panel();
            this.pstItemNumberValue = new System.Windows.Forms.Label();
            this.pstFolderNumberValue = new System.Windows.Forms.Label();
            this.pstNumbItems = new System.Windows.Forms.Label();
            this.pstNumbFolders = new System.Windows.Forms.Label();
            this.pstFileSizeValue = new System.Windows.Forms.Label();
            this.pstFileNamelable = new System.Windows.Forms.Label();
            this.pstFileSizeLable = new System.Windows.Forms.Label();
            this.pstFileNameVal = new System.Windows.Forms.Label();
            this.pstImpTypeVal = new System.Windows.Forms.Label();
            this.pstImpType = new System.Windows.Forms.Label();
            this.isImportSource = new System.Windows.Forms.GroupBox();
            this.isSkipDeleteItems = new NorraDor.Custom_Objects.ToggleSwitch();
            this.isExcludeFolderDoubleButton = new NorraDor.Custom_Objects.DoubleButton();
            this.isFolderFilterDoubleButton = new NorraDor.Custom_Objects.DoubleButton();
            this.isHistory = new System.Windows.Forms.PictureBox();
            this.isCSVImportButton = new System.Windows.Forms.PictureBox();
            this.isExcludeFolders = new NorraDor.Custom_Objects.ToggleSwitch();
            this.label36 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.folderFilterLable = new System.Windows.Forms.Label();
            this.isFolderFiltering = new NorraDor.Custom_Objects.ToggleSwitch();
            this.isSelectSource = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportQueue2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.csvExportHelp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CSVImportHelp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.wizardPages1.SuspendLayout();
            this.HomePage1.SuspendLayout();
            this.DestinationOptions.SuspendLayout();
            this.MigrationOptionsGroupBox.SuspendLayout();
            this.AuthenticationTab.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.prvTntbox.SuspendLayout();
            this.authTabGroupBox.SuspendLayout();
            this.pfOptions.SuspendLayout();
            this.groupBox22.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pfoLimitNum)).BeginInit();
            this.ProcessingPage.SuspendLayout();
            this.RateBox.SuspendLayout();
            this.groupBox18.SuspendLayout();
            this.ImportQueueBox.SuspendLayout();
            this.ErrorGroup.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.ImportStreamBox.SuspendLayout();
            this.PSTQueueGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid2)).BeginInit();
            this.finishedTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImportFinishedGrid)).BeginInit();
            this.SourceAuthentication.SuspendLayout();
            this.PostMigGroup.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.ExportTab.SuspendLayout();
            this.ExportNotifications.SuspendLayout();
            this.PFExportGroupOptions.SuspendLayout();
            this.FolderFilterExportGroup.SuspendLayout();
            this.ExportQueueGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ExportQueueGrid)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitPoint)).BeginInit();
            this.SourceExportOptionsGroups.SuspendLayout();
            this.FilterTab.SuspendLayout();
            this.groupBox15.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SizeFilterNumber)).BeginInit();
            this.groupBox14.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.FilterGroup.SuspendLayout();
            this.groupBox16.SuspendLayout();
            this.SrcTennant.SuspendLayout();
            this.groupBox17.SuspendLayout();
            this.SourceOnPremExchange2010.SuspendLayout();
            this.SourceServerGroup.SuspendLayout();
            this.groupBox20.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.PublicFolderFrom.SuspendLayout();
            this.pfrMailEnabledMigrate.SuspendLayout();
            this.MailEnabledFolderReport.SuspendLayout();
            this.groupBox25.SuspendLayout();
            this.PFStage2Group.SuspendLayout();
            this.groupBox23.SuspendLayout();
            this.groupBox24.SuspendLayout();
            this.pfSyncfirstGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pfSyncFirstItemsNumber)).BeginInit();
            this.groupBox27.SuspendLayout();
            this.groupBox26.SuspendLayout();
            this.FromPSTTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ioMaxMessageSize)).BeginInit();
            this.dupDetect.SuspendLayout();
            this.FolderFilterGroupBox.SuspendLayout();
            this.emNotifications.SuspendLayout();
            this.groupBox19.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid3)).BeginInit();
            this.groupBox9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BatchSizeNumeric)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxthreadBatch)).BeginInit();
            this.gbDestinationOptions.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.DestinationRootOption.SuspendLayout();
            this.DestinArchMbBox.SuspendLayout();
            this.ImportDetailsGroup.SuspendLayout();
            this.SourceOptionGroup.SuspendLayout();
            this.adrWrite.SuspendLayout();
            this.ROHOptions.SuspendLayout();
            this.FolderPermsGroup.SuspendLayout();
            this.eDiscoveryTab.SuspendLayout();
            this.eDiscoveryPreviewGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eDiscPreviewView)).BeginInit();
            this.eDiscoKeywordGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eDiscKeyWordStatsGView)).BeginInit();
            this.srcMailboxGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eDiscPreviewItemsPageCount)).BeginInit();
            this.MetaData.SuspendLayout();
            this.mdExportGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.ImportSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isDataGrid)).BeginInit();
            this.groupBox21.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isImportOptions)).BeginInit();
            this.isDetailsGroup.SuspendLayout();
            this.pstImportDetailsPanel.SuspendLayout();
            this.isImportSource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isCSVImportButton)).BeginInit();
            this.SuspendLayout();
            // 
            // BackButton
            // 
            this.BackButton.Enabled = false;
            this.BackButton.Location = new System.Drawing.Point(3, 710);
            this.BackButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.BackButton.Name = "BackButton";
            this.BackButton.Size = new System.Drawing.Size(143, 34);
            this.BackButton.TabIndex = 2;
            this.BackButton.Text = "Back";
            this.BackButton.UseVisualStyleBackColor = true;
            this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.Location = new System.Drawing.Point(152, 710);
            this.NextButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(141, 34);
            this.NextButton.TabIndex = 3;
            this.NextButton.Text = "Next";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            // 
            // pstImportGrid
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.pstImportGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.pstImportGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.pstImportGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.pstImportGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.pstImportGrid.GridColor = System.Drawing.SystemColors.ActiveBorder;
            this.pstImportGrid.Location = new System.Drawing.Point(6, 25);
            this.pstImportGrid.Name = "pstImportGrid";
            this.pstImportGrid.ReadOnly = true;
            this.pstImportGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.pstImportGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.pstImportGrid.RowHeadersVisible = false;
            this.pstImportGrid.RowTemplate.Height = 28;
            this.pstImportGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.pstImportGrid.Size = new System.Drawing.Size(832, 234);
            this.pstImportGrid.TabIndex = 11;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 3000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // pstImportQueue2
            // 
            this.pstImportQueue2.AllowUserToAddRows = false;
            this.pstImportQueue2.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.pstImportQueue2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.pstImportQueue2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.pstImportQueue2.DefaultCellStyle = dataGridViewCellStyle6;
            this.pstImportQueue2.Location = new System.Drawing.Point(7, 26);
            this.pstImportQueue2.MultiSelect = false;
            this.pstImportQueue2.Name = "pstImportQueue2";
            this.pstImportQueue2.ReadOnly = true;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle7.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.pstImportQueue2.RowHeadersDefaultCellStyle = dataGridViewCellStyle7;
            this.pstImportQueue2.RowHeadersVisible = false;
            this.pstImportQueue2.RowTemplate.Height = 28;
            this.pstImportQueue2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.pstImportQueue2.Size = new System.Drawing.Size(841, 229);
            this.pstImportQueue2.TabIndex = 0;
            // 
            // PauseButton
            // 
            this.PauseButton.Location = new System.Drawing.Point(299, 708);
            this.PauseButton.Name = "PauseButton";
            this.PauseButton.Size = new System.Drawing.Size(141, 34);
            this.PauseButton.TabIndex = 5;
            this.PauseButton.Text = "Pause";
            this.PauseButton.UseVisualStyleBackColor = true;
            this.PauseButton.Visible = false;
            this.PauseButton.Click += new System.EventHandler(this.PauseButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pictureBox2
            // 
            this.pictureBox2.InitialImage = null;
            this.pictureBox2.Location = new System.Drawing.Point(547, 62);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(20, 20);
            this.pictureBox2.TabIndex = 7;
            this.pictureBox2.TabStop = false;
            this.ttCSVImportHelpTT.SetToolTip(this.pictureBox2, "Click to show CSV format help");
            // 
            // csvExportHelp
            // 
            this.csvExportHelp.Location = new System.Drawing.Point(195, 70);
            this.csvExportHelp.Name = "csvExportHelp";
            this.csvExportHelp.Size = new System.Drawing.Size(20, 20);
            this.csvExportHelp.TabIndex = 20;
            this.csvExportHelp.TabStop = false;
            this.ttCSVImportHelpTT.SetToolTip(this.csvExportHelp, "Click to show CSV format help");
            this.csvExportHelp.Click += new System.EventHandler(this.csvExportHelp_Click);
            // 
            // expArchive
            // 
            this.expArchive.AutoSize = true;
            this.expArchive.Location = new System.Drawing.Point(9, 150);
            this.expArchive.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.expArchive.Name = "expArchive";
            this.expArchive.Size = new System.Drawing.Size(95, 17);
            this.expArchive.TabIndex = 5;
            this.expArchive.Text = "Export Archive";
            this.ttCSVImportHelpTT.SetToolTip(this.expArchive, "Export the Mailboxes personal Archive");
            this.expArchive.UseVisualStyleBackColor = true;
            // 
            // CSVImportHelp
            // 
            this.CSVImportHelp.Image = global::NorraDor.Properties.Resources.Help_icon;
            this.CSVImportHelp.InitialImage = null;
            this.CSVImportHelp.Location = new System.Drawing.Point(137, 18);
            this.CSVImportHelp.Name = "CSVImportHelp";
            this.CSVImportHelp.Size = new System.Drawing.Size(20, 20);
            this.CSVImportHelp.TabIndex = 4;
            this.CSVImportHelp.TabStop = false;
            this.ttCSVImportHelpTT.SetToolTip(this.CSVImportHelp, "Click to show CSV format help");
            this.CSVImportHelp.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::NorraDor.Properties.Resources.Help_icon;
            this.pictureBox3.InitialImage = null;
            this.pictureBox3.Location = new System.Drawing.Point(143, 68);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(20, 20);
            this.pictureBox3.TabIndex = 9;
            this.pictureBox3.TabStop = false;
            this.ttCSVImportHelpTT.SetToolTip(this.pictureBox3, "Click to show CSV format help");
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // wizardPages1
            // 
            this.wizardPages1.Controls.Add(this.HomePage1);
            this.wizardPages1.Controls.Add(this.AuthenticationTab);
            this.wizardPages1.Controls.Add(this.ProcessingPage);
            this.wizardPages1.Controls.Add(this.finishedTab);
            this.wizardPages1.Controls.Add(this.SourceAuthentication);
            this.wizardPages1.Controls.Add(this.ExportTab);
            this.wizardPages1.Controls.Add(this.FilterTab);
            this.wizardPages1.Controls.Add(this.SrcTennant);
            this.wizardPages1.Controls.Add(this.SourceOnPremExchange2010);
            this.wizardPages1.Controls.Add(this.PublicFolderFrom);
            this.wizardPages1.Controls.Add(this.FromPSTTab);
            this.wizardPages1.Controls.Add(this.eDiscoveryTab);
            this.wizardPages1.Controls.Add(this.MetaData);
            this.wizardPages1.Controls.Add(this.ImportSelect);
            this.wizardPages1.Location = new System.Drawing.Point(-1, 0);
            this.wizardPages1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.wizardPages1.Name = "wizardPages1";
            this.wizardPages1.SelectedIndex = 0;
            this.wizardPages1.Size = new System.Drawing.Size(777, 708);
            this.wizardPages1.TabIndex = 4;
            this.wizardPages1.SelectedIndexChanged += new System.EventHandler(this.wizardPages1_SelectedIndexChanged);
            // 
            // HomePage1
            // 
            this.HomePage1.Controls.Add(this.demoLabel);
            this.HomePage1.Controls.Add(this.RunDebug);
            this.HomePage1.Controls.Add(this.LicInfoButton);
            this.HomePage1.Controls.Add(this.DestinationOptions);
            this.HomePage1.Controls.Add(this.MigrationOptionsGroupBox);
            this.HomePage1.Location = new System.Drawing.Point(4, 22);
            this.HomePage1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.HomePage1.Name = "HomePage1";
            this.HomePage1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.HomePage1.Size = new System.Drawing.Size(769, 682);
            this.HomePage1.TabIndex = 0;
            this.HomePage1.Text = "HomeTab";
            this.HomePage1.UseVisualStyleBackColor = true;
            this.HomePage1.Click += new System.EventHandler(this.HomePage1_Click);
            // 
            // demoLabel
            // 
            this.demoLabel.AutoSize = true;
            this.demoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.demoLabel.Location = new System.Drawing.Point(678, 51);
            this.demoLabel.Name = "demoLabel";
            this.demoLabel.Size = new System.Drawing.Size(67, 24);
            this.demoLabel.TabIndex = 4;
            this.demoLabel.Text = "DEMO";
            this.demoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.demoLabel.Click += new System.EventHandler(this.LicInfoButton_Click);
            // 
            // RunDebug
            // 
            this.RunDebug.AutoSize = true;
            this.RunDebug.Location = new System.Drawing.Point(672, 660);
            this.RunDebug.Name = "RunDebug";
            this.RunDebug.Size = new System.Drawing.Size(88, 17);
            this.RunDebug.TabIndex = 3;
            this.RunDebug.Text = "Debug Mode";
            this.RunDebug.UseVisualStyleBackColor = true;
            this.RunDebug.CheckedChanged += new System.EventHandler(this.RunDebug_CheckedChanged);
            // 
            // LicInfoButton
            // 
            this.LicInfoButton.Location = new System.Drawing.Point(661, 22);
            this.LicInfoButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LicInfoButton.Name = "LicInfoButton";
            this.LicInfoButton.Size = new System.Drawing.Size(103, 27);
            this.LicInfoButton.TabIndex = 2;
            this.LicInfoButton.Text = "License Info";
            this.LicInfoButton.UseVisualStyleBackColor = true;
            this.LicInfoButton.Click += new System.EventHandler(this.LicInfoButton_Click);
            // 
            // DestinationOptions
            // 
            this.DestinationOptions.Controls.Add(this.casServerTextBox);
            this.DestinationOptions.Controls.Add(this.label8);
            this.DestinationOptions.Controls.Add(this.OnPremise);
            this.DestinationOptions.Controls.Add(this.Office365DestRadio);
            this.DestinationOptions.Location = new System.Drawing.Point(8, 416);
            this.DestinationOptions.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DestinationOptions.Name = "DestinationOptions";
            this.DestinationOptions.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DestinationOptions.Size = new System.Drawing.Size(652, 162);
            this.DestinationOptions.TabIndex = 1;
            this.DestinationOptions.TabStop = false;
            this.DestinationOptions.Text = "Destination ";
            this.DestinationOptions.Visible = false;
            // 
            // casServerTextBox
            // 
            this.casServerTextBox.Enabled = false;
            this.casServerTextBox.Location = new System.Drawing.Point(26, 122);
            this.casServerTextBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.casServerTextBox.Name = "casServerTextBox";
            this.casServerTextBox.Size = new System.Drawing.Size(403, 20);
            this.casServerTextBox.TabIndex = 4;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(22, 32);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(220, 13);
            this.label8.TabIndex = 3;
            this.label8.Text = "Select the destination Exchange organization";
            // 
            // OnPremise
            // 
            this.OnPremise.AutoSize = true;
            this.OnPremise.Location = new System.Drawing.Point(26, 96);
            this.OnPremise.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.OnPremise.Name = "OnPremise";
            this.OnPremise.Size = new System.Drawing.Size(403, 17);
            this.OnPremise.TabIndex = 1;
            this.OnPremise.TabStop = true;
            this.OnPremise.Text = "On Premise (Specifiy Exchange ServerName for Remote Powershell connection)";
            this.OnPremise.UseVisualStyleBackColor = true;
            this.OnPremise.CheckedChanged += new System.EventHandler(this.OnPremise_CheckedChanged);
            // 
            // Office365DestRadio
            // 
            this.Office365DestRadio.AutoSize = true;
            this.Office365DestRadio.Checked = true;
            this.Office365DestRadio.Location = new System.Drawing.Point(26, 64);
            this.Office365DestRadio.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Office365DestRadio.Name = "Office365DestRadio";
            this.Office365DestRadio.Size = new System.Drawing.Size(74, 17);
            this.Office365DestRadio.TabIndex = 0;
            this.Office365DestRadio.TabStop = true;
            this.Office365DestRadio.Text = "Office 365";
            this.Office365DestRadio.UseVisualStyleBackColor = true;
            this.Office365DestRadio.CheckedChanged += new System.EventHandler(this.Office365DestRadio_CheckedChanged);
            // 
            // MigrationOptionsGroupBox
            // 
            this.MigrationOptionsGroupBox.Controls.Add(this.pfFilteredExport);
            this.MigrationOptionsGroupBox.Controls.Add(this.rbExportMetaDataOffice365);
            this.MigrationOptionsGroupBox.Controls.Add(this.rbExportMetaData);
            this.MigrationOptionsGroupBox.Controls.Add(this.rbCopyMetaData);
            this.MigrationOptionsGroupBox.Controls.Add(this.eDiscoExport);
            this.MigrationOptionsGroupBox.Controls.Add(this.ImportPSTToPublicFolder);
            this.MigrationOptionsGroupBox.Controls.Add(this.ExportPFOnlineToPst);
            this.MigrationOptionsGroupBox.Controls.Add(this.OnPremExportPublicFolder);
            this.MigrationOptionsGroupBox.Controls.Add(this.FixContactItems);
            this.MigrationOptionsGroupBox.Controls.Add(this.Wave15ImportPF);
            this.MigrationOptionsGroupBox.Controls.Add(this.FixAttach15);
            this.MigrationOptionsGroupBox.Controls.Add(this.ImportFromArchive);
            this.MigrationOptionsGroupBox.Controls.Add(this.ExportOnPremise);
            this.MigrationOptionsGroupBox.Controls.Add(this.CrossTennantCopyCheck);
            this.MigrationOptionsGroupBox.Controls.Add(this.ExportPSTFiltered);
            this.MigrationOptionsGroupBox.Controls.Add(this.ImportPSTFiltered);
            this.MigrationOptionsGroupBox.Controls.Add(this.ExportDumpster);
            this.MigrationOptionsGroupBox.Controls.Add(this.ExportSoftDelete);
            this.MigrationOptionsGroupBox.Controls.Add(this.SyncPSTwithMailbox);
            this.MigrationOptionsGroupBox.Controls.Add(this.exportToPST);
            this.MigrationOptionsGroupBox.Controls.Add(this.pfTreeRadio);
            this.MigrationOptionsGroupBox.Controls.Add(this.FromExchange);
            this.MigrationOptionsGroupBox.Controls.Add(this.label7);
            this.MigrationOptionsGroupBox.Controls.Add(this.FromPSTRadio);
            this.MigrationOptionsGroupBox.Location = new System.Drawing.Point(8, 14);
            this.MigrationOptionsGroupBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MigrationOptionsGroupBox.Name = "MigrationOptionsGroupBox";
            this.MigrationOptionsGroupBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MigrationOptionsGroupBox.Size = new System.Drawing.Size(648, 398);
            this.MigrationOptionsGroupBox.TabIndex = 0;
            this.MigrationOptionsGroupBox.TabStop = false;
            this.MigrationOptionsGroupBox.Text = "Migration Options";
            // 
            // pfFilteredExport
            // 
            this.pfFilteredExport.AutoSize = true;
            this.pfFilteredExport.Location = new System.Drawing.Point(399, 215);
            this.pfFilteredExport.Name = "pfFilteredExport";
            this.pfFilteredExport.Size = new System.Drawing.Size(183, 17);
            this.pfFilteredExport.TabIndex = 25;
            this.pfFilteredExport.TabStop = true;
            this.pfFilteredExport.Text = "Filtered Public Folder to PST Files";
            this.pfFilteredExport.UseVisualStyleBackColor = true;
            // 
            // rbExportMetaDataOffice365
            // 
            this.rbExportMetaDataOffice365.AutoSize = true;
            this.rbExportMetaDataOffice365.Location = new System.Drawing.Point(399, 365);
            this.rbExportMetaDataOffice365.Name = "rbExportMetaDataOffice365";
            this.rbExportMetaDataOffice365.Size = new System.Drawing.Size(178, 17);
            this.rbExportMetaDataOffice365.TabIndex = 24;
            this.rbExportMetaDataOffice365.TabStop = true;
            this.rbExportMetaDataOffice365.Text = "Export Mailbox Metadata (Cloud)";
            this.rbExportMetaDataOffice365.UseVisualStyleBackColor = true;
            this.rbExportMetaDataOffice365.Visible = false;
            // 
            // rbExportMetaData
            // 
            this.rbExportMetaData.AutoSize = true;
            this.rbExportMetaData.Location = new System.Drawing.Point(20, 365);
            this.rbExportMetaData.Name = "rbExportMetaData";
            this.rbExportMetaData.Size = new System.Drawing.Size(202, 17);
            this.rbExportMetaData.TabIndex = 23;
            this.rbExportMetaData.TabStop = true;
            this.rbExportMetaData.Text = "Export Mailbox Metadata (OnPremise)";
            this.rbExportMetaData.UseVisualStyleBackColor = true;
            this.rbExportMetaData.Visible = false;
            // 
            // rbCopyMetaData
            // 
            this.rbCopyMetaData.AutoSize = true;
            this.rbCopyMetaData.Location = new System.Drawing.Point(400, 312);
            this.rbCopyMetaData.Name = "rbCopyMetaData";
            this.rbCopyMetaData.Size = new System.Drawing.Size(136, 17);
            this.rbCopyMetaData.TabIndex = 22;
            this.rbCopyMetaData.TabStop = true;
            this.rbCopyMetaData.Text = "Copy Mailbox Metadata";
            this.rbCopyMetaData.UseVisualStyleBackColor = true;
            this.rbCopyMetaData.Visible = false;
            // 
            // eDiscoExport
            // 
            this.eDiscoExport.AutoSize = true;
            this.eDiscoExport.Location = new System.Drawing.Point(20, 315);
            this.eDiscoExport.Name = "eDiscoExport";
            this.eDiscoExport.Size = new System.Drawing.Size(142, 17);
            this.eDiscoExport.TabIndex = 21;
            this.eDiscoExport.TabStop = true;
            this.eDiscoExport.Text = "eDiscovery Export (Beta)";
            this.eDiscoExport.UseVisualStyleBackColor = true;
            // 
            // ImportPSTToPublicFolder
            // 
            this.ImportPSTToPublicFolder.AutoSize = true;
            this.ImportPSTToPublicFolder.Location = new System.Drawing.Point(20, 140);
            this.ImportPSTToPublicFolder.Name = "ImportPSTToPublicFolder";
            this.ImportPSTToPublicFolder.Size = new System.Drawing.Size(158, 17);
            this.ImportPSTToPublicFolder.TabIndex = 20;
            this.ImportPSTToPublicFolder.TabStop = true;
            this.ImportPSTToPublicFolder.Text = "Import PST To Public Folder";
            this.ImportPSTToPublicFolder.UseVisualStyleBackColor = true;
            this.ImportPSTToPublicFolder.CheckedChanged += new System.EventHandler(this.ImportPSTToPublicFolder_CheckedChanged);
            // 
            // ExportPFOnlineToPst
            // 
            this.ExportPFOnlineToPst.AutoSize = true;
            this.ExportPFOnlineToPst.Location = new System.Drawing.Point(20, 190);
            this.ExportPFOnlineToPst.Name = "ExportPFOnlineToPst";
            this.ExportPFOnlineToPst.Size = new System.Drawing.Size(262, 17);
            this.ExportPFOnlineToPst.TabIndex = 19;
            this.ExportPFOnlineToPst.TabStop = true;
            this.ExportPFOnlineToPst.Text = "Export Public Folder to PST from Exchange Online";
            this.ExportPFOnlineToPst.UseVisualStyleBackColor = true;
            this.ExportPFOnlineToPst.CheckedChanged += new System.EventHandler(this.ExportPFOnlineToPst_CheckedChanged);
            // 
            // OnPremExportPublicFolder
            // 
            this.OnPremExportPublicFolder.AutoSize = true;
            this.OnPremExportPublicFolder.Location = new System.Drawing.Point(20, 240);
            this.OnPremExportPublicFolder.Name = "OnPremExportPublicFolder";
            this.OnPremExportPublicFolder.Size = new System.Drawing.Size(283, 17);
            this.OnPremExportPublicFolder.TabIndex = 18;
            this.OnPremExportPublicFolder.TabStop = true;
            this.OnPremExportPublicFolder.Text = "Export Public Folder to PST from OnPremise Exchange";
            this.OnPremExportPublicFolder.UseVisualStyleBackColor = true;
            this.OnPremExportPublicFolder.CheckedChanged += new System.EventHandler(this.OnPremExportPublicFolder_CheckedChanged);
            // 
            // FixContactItems
            // 
            this.FixContactItems.AutoSize = true;
            this.FixContactItems.Location = new System.Drawing.Point(20, 290);
            this.FixContactItems.Name = "FixContactItems";
            this.FixContactItems.Size = new System.Drawing.Size(181, 17);
            this.FixContactItems.TabIndex = 17;
            this.FixContactItems.TabStop = true;
            this.FixContactItems.Text = "Fix Contact DisplayNames (2013)";
            this.FixContactItems.UseVisualStyleBackColor = true;
            this.FixContactItems.CheckedChanged += new System.EventHandler(this.FixContactItems_CheckedChanged);
            // 
            // Wave15ImportPF
            // 
            this.Wave15ImportPF.AutoSize = true;
            this.Wave15ImportPF.Location = new System.Drawing.Point(392, 169);
            this.Wave15ImportPF.Name = "Wave15ImportPF";
            this.Wave15ImportPF.Size = new System.Drawing.Size(273, 17);
            this.Wave15ImportPF.TabIndex = 16;
            this.Wave15ImportPF.TabStop = true;
            this.Wave15ImportPF.Text = "Import - On Premise to Wave15 Public Folders (Beta)";
            this.Wave15ImportPF.UseVisualStyleBackColor = true;
            this.Wave15ImportPF.Visible = false;
            // 
            // FixAttach15
            // 
            this.FixAttach15.AutoSize = true;
            this.FixAttach15.Location = new System.Drawing.Point(395, 142);
            this.FixAttach15.Name = "FixAttach15";
            this.FixAttach15.Size = new System.Drawing.Size(156, 17);
            this.FixAttach15.TabIndex = 15;
            this.FixAttach15.Text = "Fix Attachment Items (2013)";
            this.FixAttach15.UseVisualStyleBackColor = true;
            this.FixAttach15.Visible = false;
            this.FixAttach15.CheckedChanged += new System.EventHandler(this.FixAttach15_CheckedChanged);
            // 
            // ImportFromArchive
            // 
            this.ImportFromArchive.AutoSize = true;
            this.ImportFromArchive.Enabled = false;
            this.ImportFromArchive.Location = new System.Drawing.Point(395, 285);
            this.ImportFromArchive.Name = "ImportFromArchive";
            this.ImportFromArchive.Size = new System.Drawing.Size(248, 17);
            this.ImportFromArchive.TabIndex = 14;
            this.ImportFromArchive.Text = "Import from OnPremise Exchange 2010 Archive";
            this.ImportFromArchive.UseVisualStyleBackColor = true;
            this.ImportFromArchive.Visible = false;
            // 
            // ExportOnPremise
            // 
            this.ExportOnPremise.AutoSize = true;
            this.ExportOnPremise.Location = new System.Drawing.Point(20, 215);
            this.ExportOnPremise.Name = "ExportOnPremise";
            this.ExportOnPremise.Size = new System.Drawing.Size(258, 17);
            this.ExportOnPremise.TabIndex = 13;
            this.ExportOnPremise.Text = "Export Mailbox to PST from OnPremise Exchange";
            this.ExportOnPremise.UseVisualStyleBackColor = true;
            this.ExportOnPremise.CheckedChanged += new System.EventHandler(this.ExportOnPremise_CheckedChanged);
            // 
            // CrossTennantCopyCheck
            // 
            this.CrossTennantCopyCheck.AutoSize = true;
            this.CrossTennantCopyCheck.Location = new System.Drawing.Point(399, 242);
            this.CrossTennantCopyCheck.Name = "CrossTennantCopyCheck";
            this.CrossTennantCopyCheck.Size = new System.Drawing.Size(160, 17);
            this.CrossTennantCopyCheck.TabIndex = 12;
            this.CrossTennantCopyCheck.Text = "Cross Tennant Mailbox Copy";
            this.CrossTennantCopyCheck.UseVisualStyleBackColor = true;
            this.CrossTennantCopyCheck.Visible = false;
            // 
            // ExportPSTFiltered
            // 
            this.ExportPSTFiltered.AutoSize = true;
            this.ExportPSTFiltered.Location = new System.Drawing.Point(399, 190);
            this.ExportPSTFiltered.Name = "ExportPSTFiltered";
            this.ExportPSTFiltered.Size = new System.Drawing.Size(151, 17);
            this.ExportPSTFiltered.TabIndex = 11;
            this.ExportPSTFiltered.Text = "Filtered export to PST Files";
            this.ExportPSTFiltered.UseVisualStyleBackColor = true;
            // 
            // ImportPSTFiltered
            // 
            this.ImportPSTFiltered.AutoSize = true;
            this.ImportPSTFiltered.Location = new System.Drawing.Point(399, 65);
            this.ImportPSTFiltered.Name = "ImportPSTFiltered";
            this.ImportPSTFiltered.Size = new System.Drawing.Size(161, 17);
            this.ImportPSTFiltered.TabIndex = 10;
            this.ImportPSTFiltered.Text = "Filtered import from PST Files";
            this.ImportPSTFiltered.UseVisualStyleBackColor = true;
            // 
            // ExportDumpster
            // 
            this.ExportDumpster.AutoSize = true;
            this.ExportDumpster.Location = new System.Drawing.Point(20, 265);
            this.ExportDumpster.Name = "ExportDumpster";
            this.ExportDumpster.Size = new System.Drawing.Size(215, 17);
            this.ExportDumpster.TabIndex = 9;
            this.InitializeComponentPart2();
            this.InitializeComponentPart3();
            this.InitializeComponentPart4();
            this.InitializeComponentPart5();
        }
    }
}
