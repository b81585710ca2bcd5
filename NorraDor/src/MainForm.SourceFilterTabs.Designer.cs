namespace NorraDor
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class MainForm
    {
        /// <summary>
        /// Third part of the designer code: the export tab's queue, source and destination groups,
        /// the FilterTab, SrcTennant, SourceOnPremExchange2010 and PublicFolderFrom pages, and the
        /// top-level groups of FromPSTTab.
        /// </summary>
        private void InitializeComponentPart3()
        {
            this.ExportQueueGroup.TabIndex = 3;
            this.ExportQueueGroup.TabStop = false;
            this.ExportQueueGroup.Text = "Export Queue";
            // The oversized-item count that the import and the PST split read back as a number.
            this.ImpQueueNumb.Text = "0";
            Lay(this.ExportQueueGrid, "ExportQueueGrid", this.ExportQueueGroup, 6, 17, 749, 280, null);
            this.ExportQueueGrid.AllowUserToAddRows = false;
            this.ExportQueueGrid.ReadOnly = true;
            this.ExportQueueGrid.RowHeadersVisible = false;
            this.ExportQueueGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // ExportTab already holds these five (Part2).
            Lay(this.SourceExportOptionsGroups, "SourceExportOptionsGroups", null, 6, 5, 370, 228, "Source Mailbox");
            Lay(this.groupBox2, "groupBox2", null, 382, 5, 381, 228, "PST Destination");
            Lay(this.AddToExportQueue, "AddToExportQueue", null, 6, 335, 115, 30, "Add to Export Queue");
            Lay(this.RemovefromExportQueue, "RemovefromExportQueue", null, 127, 335, 115, 30, "Remove from Queue");
            Lay(this.exUseImpersonation, "exUseImpersonation", null, 250, 342, 120, 17, "Use Impersonation");
            this.AddToExportQueue.Click += new System.EventHandler(this.AddToExportQueue_Click);
            this.RemovefromExportQueue.Click += new System.EventHandler(this.RemovefromExportQueue_Click);

            Lay(this.seSourceMailbox, "seSourceMailbox", this.SourceExportOptionsGroups, 9, 22, 60, 13, "Mailbox : ");
            Lay(this.srcMailboxName, "srcMailboxName", this.SourceExportOptionsGroups, 70, 22, 0, 13, "");
            Lay(this.SelectSourceMailbox, "SelectSourceMailbox", this.SourceExportOptionsGroups, 9, 40, 180, 25, "Select Mailbox");
            Lay(this.ExportFromCSV, "ExportFromCSV", this.SourceExportOptionsGroups, 9, 70, 180, 25, "Add from CSV");
            this.ExportFromCSV.Click += new System.EventHandler(this.button2_Click_1);
            this.LoadFromHistory.Click += new System.EventHandler(this.LoadFromHistory_Click);
            this.SourceExportOptionsGroups.Controls.Add(this.csvExportHelp);
            Lay(this.LoadFromHistory, "LoadFromHistory", this.SourceExportOptionsGroups, 9, 100, 180, 25, "Load from History");
            Lay(this.expMailbox, "expMailbox", this.SourceExportOptionsGroups, 9, 130, 95, 17, "Export Mailbox");
            this.expMailbox.Checked = true;
            this.SourceExportOptionsGroups.Controls.Add(this.expArchive);
            Lay(this.exExportDumpsterCheck, "exExportDumpsterCheck", this.SourceExportOptionsGroups, 9, 170, 105, 17, "Export Dumpster");
            Lay(this.ExportAutoGrant, "ExportAutoGrant", this.SourceExportOptionsGroups, 200, 130, 110, 17, "Auto Grant Rights");
            Lay(this.autocachePassword, "autocachePassword", this.SourceExportOptionsGroups, 200, 150, 105, 17, "Cache Password");
            Lay(this.UseDirectDiscoverExport, "UseDirectDiscoverExport", this.SourceExportOptionsGroups, 200, 170, 120, 17, "Use Direct Discover");
            Lay(this.ExportMapiOnly, "ExportMapiOnly", this.SourceExportOptionsGroups, 200, 190, 100, 17, "Use MAPI Only");
            this.SelectSourceMailbox.Click += new System.EventHandler(this.SelectSourceMailbox_Click);

            Lay(this.exportDirectoryLable, "exportDirectoryLable", this.groupBox2, 9, 22, 60, 13, "Directory : ");
            Lay(this.DnDirectoryName, "DnDirectoryName", this.groupBox2, 75, 22, 0, 13, "");
            Lay(this.selectDirectory, "selectDirectory", this.groupBox2, 9, 40, 180, 25, "Select Directory");
            Lay(this.CreateNewFile, "CreateNewFile", this.groupBox2, 9, 80, 110, 17, "Create New PST");
            this.CreateNewFile.Checked = true;
            Lay(this.UseExisting, "UseExisting", this.groupBox2, 9, 100, 110, 17, "Use Existing PST");
            Lay(this.ExportSplitLable, "ExportSplitLable", this.groupBox2, 9, 132, 110, 13, "Split PST at (MB) : ");
            Lay(this.SplitPoint, "SplitPoint", this.groupBox2, 130, 130, 80, 20, null);
            this.SplitPoint.Maximum = 1000000;
            this.SplitPoint.Value = 20000;
            this.selectDirectory.Click += new System.EventHandler(this.selectDirectory_Click);
            this.SplitPoint.ValueChanged += new System.EventHandler(this.SplitPoint_ValueChanged);

            // FilterTab
            Lay(this.FilterTab, "FilterTab", null, 4, 22, 769, 682, "FilterTab");
            this.FilterTab.TabIndex = 7;
            Lay(this.FilterGroup, "FilterGroup", this.FilterTab, 6, 6, 757, 360, "Filter");
            Lay(this.groupBox8, "groupBox8", this.FilterGroup, 10, 20, 360, 100, "Subject");
            Lay(this.SubjectFilterEnable, "SubjectFilterEnable", this.groupBox8, 10, 20, 110, 17, "Filter on Subject");
            Lay(this.SubjectFilterSearchText, "SubjectFilterSearchText", this.groupBox8, 10, 42, 340, 20, null);
            Lay(this.SubjectExactMatch, "SubjectExactMatch", this.groupBox8, 10, 70, 90, 17, "Exact Match");
            Lay(this.SubjectContainsString, "SubjectContainsString", this.groupBox8, 150, 70, 70, 17, "Contains");
            this.SubjectExactMatch.Checked = true;
            Lay(this.groupBox12, "groupBox12", this.FilterGroup, 385, 20, 360, 100, "Body");
            Lay(this.BodyFilterEnabled, "BodyFilterEnabled", this.groupBox12, 10, 20, 100, 17, "Filter on Body");
            Lay(this.BodyFilterSearchText, "BodyFilterSearchText", this.groupBox12, 10, 42, 340, 20, null);
            Lay(this.groupBox13, "groupBox13", this.FilterGroup, 10, 130, 360, 100, "Attachment");
            Lay(this.AttachmentSearchEnabled, "AttachmentSearchEnabled", this.groupBox13, 10, 20, 160, 17, "Filter on Attachment Name");
            Lay(this.AttachmentFilterSearchText, "AttachmentFilterSearchText", this.groupBox13, 10, 42, 340, 20, null);
            Lay(this.AttachmentExactMatch, "AttachmentExactMatch", this.groupBox13, 10, 70, 90, 17, "Exact Match");
            Lay(this.AttachmentContainsString, "AttachmentContainsString", this.groupBox13, 150, 70, 70, 17, "Contains");
            this.AttachmentExactMatch.Checked = true;
            Lay(this.groupBox14, "groupBox14", this.FilterGroup, 385, 130, 360, 100, "Date Received");
            Lay(this.DateTimeEnabled, "DateTimeEnabled", this.groupBox14, 10, 20, 100, 17, "Filter on Date");
            Lay(this.label2, "label2", this.groupBox14, 10, 46, 40, 13, "Start : ");
            Lay(this.StateDateTimePicker, "StateDateTimePicker", this.groupBox14, 60, 42, 200, 20, null);
            Lay(this.label6, "label6", this.groupBox14, 10, 72, 40, 13, "End : ");
            Lay(this.EndDateTimePicker, "EndDateTimePicker", this.groupBox14, 60, 68, 200, 20, null);
            Lay(this.groupBox15, "groupBox15", this.FilterGroup, 10, 240, 360, 100, "Size");
            Lay(this.SizeFilterEnabled, "SizeFilterEnabled", this.groupBox15, 10, 20, 100, 17, "Filter on Size");
            Lay(this.greatorThanSizeRadio, "greatorThanSizeRadio", this.groupBox15, 10, 44, 90, 17, "Greater than");
            Lay(this.LessThanSizeRadio, "LessThanSizeRadio", this.groupBox15, 150, 44, 80, 17, "Less than");
            Lay(this.SizeFilterNumber, "SizeFilterNumber", this.groupBox15, 10, 68, 100, 20, null);
            Lay(this.label25, "label25", this.groupBox15, 115, 70, 25, 13, "KB");
            this.greatorThanSizeRadio.Checked = true;
            this.SizeFilterNumber.Maximum = 10000000;
            Lay(this.groupBox16, "groupBox16", this.FilterGroup, 385, 240, 360, 100, "Custom Filter");
            Lay(this.CustomFilterStringEnabled, "CustomFilterStringEnabled", this.groupBox16, 10, 20, 110, 17, "Use Custom Filter");
            Lay(this.CustomFilterStringText, "CustomFilterStringText", this.groupBox16, 10, 42, 340, 20, null);
            this.SubjectFilterSearchText.TextChanged += new System.EventHandler(this.SubjectFilterSearchText_TextChanged);
            this.BodyFilterSearchText.TextChanged += new System.EventHandler(this.BodyFilterSearchText_TextChanged);
            this.AttachmentFilterSearchText.TextChanged += new System.EventHandler(this.AttachmentFilterSearchText_TextChanged);
            this.SizeFilterNumber.ValueChanged += new System.EventHandler(this.SizeFilterNumber_ValueChanged);
            this.CustomFilterStringText.TextChanged += new System.EventHandler(this.CustomFilterStringText_TextChanged);

            // SrcTennant
            Lay(this.SrcTennant, "SrcTennant", null, 4, 22, 769, 682, "SrcTennant");
            this.SrcTennant.TabIndex = 8;
            Lay(this.groupBox17, "groupBox17", this.SrcTennant, 9, 16, 754, 120, "Source Tenant Administration Credentials");
            Lay(this.label14, "label14", this.groupBox17, 10, 28, 70, 13, "Username : ");
            Lay(this.SrcTntUserName, "SrcTntUserName", this.groupBox17, 100, 25, 300, 20, null);
            Lay(this.label13, "label13", this.groupBox17, 10, 58, 70, 13, "Password : ");
            Lay(this.SrcTntPassword, "SrcTntPassword", this.groupBox17, 100, 55, 300, 20, null);
            Lay(this.srcTennantMBSize, "srcTennantMBSize", this.groupBox17, 100, 85, 120, 17, "Show Mailbox Sizes");
            this.SrcTntPassword.UseSystemPasswordChar = true;
            Lay(this.richTextBox2, "richTextBox2", this.SrcTennant, 9, 145, 754, 80,
                "Enter the administration credentials of the source tenant. Its mailboxes are listed as the sources on the next pages.");
            this.richTextBox2.ReadOnly = true;

            // SourceOnPremExchange2010
            Lay(this.SourceOnPremExchange2010, "SourceOnPremExchange2010", null, 4, 22, 769, 682, "SourceOnPremExchange2010");
            this.SourceOnPremExchange2010.TabIndex = 9;
            Lay(this.groupBox6, "groupBox6", this.SourceOnPremExchange2010, 9, 16, 754, 90, "Source Administration Credentials");
            Lay(this.label17, "label17", this.groupBox6, 10, 28, 70, 13, "Username : ");
            Lay(this.src2010unUserName, "src2010unUserName", this.groupBox6, 160, 25, 300, 20, null);
            Lay(this.label16, "label16", this.groupBox6, 10, 58, 70, 13, "Password : ");
            Lay(this.src2010pnPassword, "src2010pnPassword", this.groupBox6, 160, 55, 300, 20, null);
            this.src2010pnPassword.UseSystemPasswordChar = true;
            Lay(this.SourceServerGroup, "SourceServerGroup", this.SourceOnPremExchange2010, 9, 115, 754, 90, "Source Server");
            Lay(this.label18, "label18", this.SourceServerGroup, 10, 28, 140, 13, "Remote PowerShell Server : ");
            Lay(this.src2010rpRemotePowershellServer, "src2010rpRemotePowershellServer", this.SourceServerGroup, 160, 25, 300, 20, null);
            Lay(this.src2010UseAutoDiscover, "src2010UseAutoDiscover", this.SourceServerGroup, 10, 58, 110, 17, "Use AutoDiscover");
            Lay(this.src2010UewsURLRadio, "src2010UewsURLRadio", this.SourceServerGroup, 160, 58, 130, 17, "Use EWS URL (below)");
            this.src2010UseAutoDiscover.Checked = true;
            Lay(this.groupBox20, "groupBox20", this.SourceOnPremExchange2010, 9, 214, 754, 85, "Exchange Web Services");
            Lay(this.label19, "label19", this.groupBox20, 10, 28, 130, 13, "AutoDiscover Address : ");
            Lay(this.src2010adDomain, "src2010adDomain", this.groupBox20, 160, 25, 400, 20, null);
            Lay(this.src2010UewsURL, "src2010UewsURL", this.groupBox20, 160, 55, 400, 20, null);
            this.src2010UewsURL.Enabled = false;
            Lay(this.richTextBox3, "richTextBox3", this.SourceOnPremExchange2010, 9, 308, 754, 80,
                "Enter the credentials and server of the source Exchange 2010 organization whose archives are migrated.");
            this.richTextBox3.ReadOnly = true;
            this.src2010unUserName.TextChanged += new System.EventHandler(this.src2010unUserName_TextChanged);
            this.src2010rpRemotePowershellServer.TextChanged += new System.EventHandler(this.src2010rpRemotePowershellServer_TextChanged);
            this.src2010UseAutoDiscover.CheckedChanged += new System.EventHandler(this.src2010UseAutoDiscover_CheckedChanged);

            // PublicFolderFrom
            Lay(this.PublicFolderFrom, "PublicFolderFrom", null, 4, 22, 769, 682, "PublicFolderFrom");
            this.PublicFolderFrom.TabIndex = 10;
            Lay(this.label22, "label22", this.PublicFolderFrom, 10, 15, 60, 13, "Source : ");
            Lay(this.NpfSourceFolderPath, "NpfSourceFolderPath", this.PublicFolderFrom, 100, 15, 0, 13, "");
            Lay(this.pfSourceRoot, "pfSourceRoot", this.PublicFolderFrom, 560, 10, 200, 25, "Select Source Folder");
            Lay(this.label23, "label23", this.PublicFolderFrom, 10, 45, 75, 13, "Destination : ");
            Lay(this.npfDestinationFld, "npfDestinationFld", this.PublicFolderFrom, 100, 45, 0, 13, "");
            Lay(this.pfSelectDestinationPf, "pfSelectDestinationPf", this.PublicFolderFrom, 560, 40, 200, 25, "Select Destination Folder");
            Lay(this.pfrSingleFolderFilter, "pfrSingleFolderFilter", this.PublicFolderFrom, 10, 75, 120, 17, "Single Folder only");
            Lay(this.pfHfcStartSync, "pfHfcStartSync", this.PublicFolderFrom, 10, 100, 180, 28, "Start Hierarchy Sync");
            Lay(this.pfHfcStopSync, "pfHfcStopSync", this.PublicFolderFrom, 200, 100, 180, 28, "Stop Hierarchy Sync");
            Lay(this.SkypHSync, "SkypHSync", this.PublicFolderFrom, 390, 100, 180, 28, "Skip Hierarchy Sync");
            Lay(this.OpenLogSH, "OpenLogSH", this.PublicFolderFrom, 580, 100, 180, 28, "Open Log");
            this.pfSourceRoot.Click += new System.EventHandler(this.pfSourceRoot_Click);
            this.pfSelectDestinationPf.Click += new System.EventHandler(this.pfSelectDestinationPf_Click);
            this.pfHfcStartSync.Click += new System.EventHandler(this.pfHfcStartSync_Click);
            Lay(this.groupBox25, "groupBox25", this.PublicFolderFrom, 6, 135, 757, 150, "Hierarchy Sync Log");
            Lay(this.hsHsyncLogText, "hsHsyncLogText", this.groupBox25, 6, 18, 745, 125, "");
            Lay(this.MailEnabledFolderReport, "MailEnabledFolderReport", this.PublicFolderFrom, 6, 290, 370, 80, "Reports");
            Lay(this.label28, "label28", this.MailEnabledFolderReport, 10, 22, 90, 13, "Source Folders : ");
            Lay(this.pfSRCFolderReportButton, "pfSRCFolderReportButton", this.MailEnabledFolderReport, 180, 17, 180, 25, "Folder Report");
            Lay(this.label29, "label29", this.MailEnabledFolderReport, 10, 50, 80, 13, "Mail Enabled : ");
            Lay(this.MailEnableReport, "MailEnableReport", this.MailEnabledFolderReport, 180, 45, 180, 25, "Mail Enabled Report");
            Lay(this.pfrMailEnabledMigrate, "pfrMailEnabledMigrate", this.PublicFolderFrom, 385, 290, 378, 80, "Mail Enabled Folders");
            Lay(this.pfrMigrateMailEnabled, "pfrMigrateMailEnabled", this.pfrMailEnabledMigrate, 10, 22, 170, 17, "Migrate Mail Enabled Settings");
            Lay(this.PFStage2Group, "PFStage2Group", this.PublicFolderFrom, 6, 375, 757, 300, "Data Copy");
            Lay(this.groupBox23, "groupBox23", this.PFStage2Group, 10, 20, 360, 70, "Folder Count");
            Lay(this.label26, "label26", this.groupBox23, 10, 22, 50, 13, "Source : ");
            Lay(this.pfSRCfolderCount, "pfSRCfolderCount", this.groupBox23, 120, 22, 13, 13, "0");
            Lay(this.label27, "label27", this.groupBox23, 10, 44, 70, 13, "Destination : ");
            Lay(this.pfDstFldCount, "pfDstFldCount", this.groupBox23, 120, 44, 13, 13, "0");
            Lay(this.groupBox24, "groupBox24", this.PFStage2Group, 385, 20, 360, 90, "Connection");
            Lay(this.pfUseImpersonation, "pfUseImpersonation", this.groupBox24, 10, 20, 120, 17, "Use Impersonation");
            Lay(this.pfUseThrottleSwitching, "pfUseThrottleSwitching", this.groupBox24, 10, 42, 120, 17, "Throttle Switching");
            Lay(this.pfrUseMapiandEWS, "pfrUseMapiandEWS", this.groupBox24, 10, 64, 120, 17, "Use MAPI and EWS");
            Lay(this.pfSyncfirstGroup, "pfSyncfirstGroup", this.PFStage2Group, 10, 95, 360, 70, "Sync First");
            Lay(this.pfSyncFirst, "pfSyncFirst", this.pfSyncfirstGroup, 10, 22, 110, 17, "Sync first items");
            Lay(this.pfSyncFirstItemsNumber, "pfSyncFirstItemsNumber", this.pfSyncfirstGroup, 10, 44, 80, 20, null);
            Lay(this.label24, "label24", this.pfSyncfirstGroup, 95, 46, 35, 13, "Items");
            this.pfSyncFirstItemsNumber.Maximum = 1000000;
            Lay(this.groupBox27, "groupBox27", this.PFStage2Group, 385, 115, 360, 90, "Permissions");
            Lay(this.pfMigratePermissions, "pfMigratePermissions", this.groupBox27, 10, 20, 120, 17, "Migrate Permissions");
            Lay(this.pfMigratePermissionsSMTPAddress, "pfMigratePermissionsSMTPAddress", this.groupBox27, 10, 42, 95, 17, "SMTP Address");
            Lay(this.pfMigratePermissionsDisplayName, "pfMigratePermissionsDisplayName", this.groupBox27, 10, 64, 95, 17, "Display Name");
            this.pfMigratePermissionsSMTPAddress.Checked = true;
            Lay(this.groupBox26, "groupBox26", this.PFStage2Group, 10, 170, 360, 90, "Address Rewrite");
            Lay(this.pfAddressReWriteEnable, "pfAddressReWriteEnable", this.groupBox26, 10, 20, 70, 17, "Enabled");
            Lay(this.pfAddressReWriteDisabled, "pfAddressReWriteDisabled", this.groupBox26, 10, 42, 70, 17, "Disabled");
            Lay(this.pfUseDirectDiscover, "pfUseDirectDiscover", this.groupBox26, 10, 64, 120, 17, "Use Direct Discover");
            this.pfAddressReWriteDisabled.Checked = true;
            Lay(this.StartPfDataCopy, "StartPfDataCopy", this.PFStage2Group, 385, 225, 360, 30, "Start Data Copy");

            // FromPSTTab (the groups themselves are laid out in Part4)
            this.FromPSTTab.Controls.AddRange(new Control[] {
                this.label37, this.ioMaxMessageSize, this.ioMAPIOnlyUpload, this.dupDetect, this.FolderFilterGroupBox,
                this.UseDirectDiscoverImport, this.UseMapiUpload, this.emNotifications, this.groupBox19, this.groupBox4,
                this.pstImportGrid3, this.button1, this.groupBox9, this.gbDestinationOptions, this.QueueAdd,
                this.ImportDetailsGroup, this.SourceOptionGroup, this.ROHOptions, this.FolderPermsGroup });
        }

        // Name, place and caption a control; with a parent, the next TabIndex there and add it.
        private static void Lay(Control c, string name, Control parent, int x, int y, int w, int h, string text)
        {
            c.Name = name;
            c.Location = new Point(x, y);
            c.Size = new Size(w, h);
            if (text != null)
                c.Text = text;
            if (c is Label || c is CheckBox || c is RadioButton)
                c.AutoSize = true;
            if (parent != null)
            {
                c.TabIndex = parent.Controls.Count;
                parent.Controls.Add(c);
            }
        }
    }
}
