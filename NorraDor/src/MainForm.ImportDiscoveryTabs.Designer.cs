namespace NorraDor {
  using System.Windows.Forms;


  public partial class MainForm : Form {
    private void InitializeComponentPart4() {
      this.FromPSTTab.Margin = new Padding(3, 2, 3, 2);
      this.FromPSTTab.Name = "FromPSTTab";
      this.FromPSTTab.Padding = new Padding(3, 2, 3, 2);
      this.FromPSTTab.Size = new System.Drawing.Size(769, 682);
      this.FromPSTTab.TabIndex = 2;
      this.FromPSTTab.Text = "FromPST";
      this.FromPSTTab.UseVisualStyleBackColor = true;
      // 
      // label37
      // 
      this.label37.AutoSize = true;
      this.label37.Location = new System.Drawing.Point(392, 502);
      this.label37.Name = "label37";
      this.label37.Size = new System.Drawing.Size(157, 13);
      this.label37.TabIndex = 25;
      this.label37.Text = "OverSize Message Setting (MB)";
      this.label37.Visible = false;
      // 
      // ioMaxMessageSize
      // 
      this.ioMaxMessageSize.Location = new System.Drawing.Point(336, 500);
      this.ioMaxMessageSize.Name = "ioMaxMessageSize";
      this.ioMaxMessageSize.Size = new System.Drawing.Size(50, 20);
      this.ioMaxMessageSize.TabIndex = 24;
      this.ioMaxMessageSize.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
      this.ioMaxMessageSize.Visible = false;
      this.ioMaxMessageSize.ValueChanged += new System.EventHandler(this.ioMaxMessageSize_ValueChanged);
      // 
      // ioMAPIOnlyUpload
      // 
      this.ioMAPIOnlyUpload.AutoSize = true;
      this.ioMAPIOnlyUpload.Location = new System.Drawing.Point(607, 502);
      this.ioMAPIOnlyUpload.Name = "ioMAPIOnlyUpload";
      this.ioMAPIOnlyUpload.Size = new System.Drawing.Size(139, 17);
      this.ioMAPIOnlyUpload.TabIndex = 23;
      this.ioMAPIOnlyUpload.Text = "User Mapi Only (hidden)";
      this.ioMAPIOnlyUpload.UseVisualStyleBackColor = true;
      this.ioMAPIOnlyUpload.Visible = false;
      // 
      // dupDetect
      // 
      this.dupDetect.Controls.Add(this.importDelta);
      this.dupDetect.Controls.Add(this.PSTDupSource);
      this.dupDetect.Controls.Add(this.PSTImpDupId);
      this.dupDetect.Location = new System.Drawing.Point(3, 422);
      this.dupDetect.Name = "dupDetect";
      this.dupDetect.Size = new System.Drawing.Size(320, 44);
      this.dupDetect.TabIndex = 22;
      this.dupDetect.TabStop = false;
      this.dupDetect.Text = "Duplicate Detection";
      // 
      // importDelta
      // 
      this.importDelta.AutoSize = true;
      this.importDelta.Location = new System.Drawing.Point(225, 21);
      this.importDelta.Name = "importDelta";
      this.importDelta.Size = new System.Drawing.Size(75, 17);
      this.importDelta.TabIndex = 2;
      this.importDelta.Text = "DeltaSync";
      this.importDelta.UseVisualStyleBackColor = true;
      this.importDelta.Visible = false;
      this.importDelta.CheckedChanged += new System.EventHandler(this.importDelta_CheckedChanged);
      // 
      // PSTDupSource
      // 
      this.PSTDupSource.AutoSize = true;
      this.PSTDupSource.Location = new System.Drawing.Point(125, 20);
      this.PSTDupSource.Name = "PSTDupSource";
      this.PSTDupSource.Size = new System.Drawing.Size(77, 17);
      this.PSTDupSource.TabIndex = 1;
      this.PSTDupSource.Text = "SourceKey";
      this.PSTDupSource.UseVisualStyleBackColor = true;
      // 
      // PSTImpDupId
      // 
      this.PSTImpDupId.AutoSize = true;
      this.PSTImpDupId.Checked = true;
      this.PSTImpDupId.Location = new System.Drawing.Point(8, 20);
      this.PSTImpDupId.Name = "PSTImpDupId";
      this.PSTImpDupId.Size = new System.Drawing.Size(85, 17);
      this.PSTImpDupId.TabIndex = 0;
      this.PSTImpDupId.TabStop = true;
      this.PSTImpDupId.Text = "CustId (Best)";
      this.PSTImpDupId.UseVisualStyleBackColor = true;
      this.PSTImpDupId.CheckedChanged += new System.EventHandler(this.PSTImpDupId_CheckedChanged);
      // 
      // FolderFilterGroupBox
      // 
      this.FolderFilterGroupBox.Controls.Add(this.frmPstExcludeSubFolders);
      this.FolderFilterGroupBox.Controls.Add(this.frmPstResetFilterAfterAdd);
      this.FolderFilterGroupBox.Controls.Add(this.frmPSTExcludeSelectFoldersButton);
      this.FolderFilterGroupBox.Controls.Add(this.frmPSTExcludeStaticListButton);
      this.FolderFilterGroupBox.Controls.Add(this.FrmPstResetFilter);
      this.FolderFilterGroupBox.Controls.Add(this.FrmPstIncludeSubFolders);
      this.FolderFilterGroupBox.Controls.Add(this.frmPSTExcludeFolders);
      this.FolderFilterGroupBox.Controls.Add(this.FrmPstStaticList);
      this.FolderFilterGroupBox.Controls.Add(this.FrmPstSelectFolders);
      this.FolderFilterGroupBox.Controls.Add(this.FrmPstFilterFolders);
      this.FolderFilterGroupBox.Location = new System.Drawing.Point(3, 346);
      this.FolderFilterGroupBox.Name = "FolderFilterGroupBox";
      this.FolderFilterGroupBox.Size = new System.Drawing.Size(758, 77);
      this.FolderFilterGroupBox.TabIndex = 20;
      this.FolderFilterGroupBox.TabStop = false;
      this.FolderFilterGroupBox.Text = "Folder Filtering";
      // 
      // frmPstExcludeSubFolders
      // 
      this.frmPstExcludeSubFolders.AutoSize = true;
      this.frmPstExcludeSubFolders.Enabled = false;
      this.frmPstExcludeSubFolders.Location = new System.Drawing.Point(342, 34);
      this.frmPstExcludeSubFolders.Name = "frmPstExcludeSubFolders";
      this.frmPstExcludeSubFolders.Size = new System.Drawing.Size(120, 17);
      this.frmPstExcludeSubFolders.TabIndex = 27;
      this.frmPstExcludeSubFolders.Text = "Exclude SubFolders";
      this.frmPstExcludeSubFolders.UseVisualStyleBackColor = true;
      // 
      // frmPstResetFilterAfterAdd
      // 
      this.frmPstResetFilterAfterAdd.AutoSize = true;
      this.frmPstResetFilterAfterAdd.Enabled = false;
      this.frmPstResetFilterAfterAdd.Location = new System.Drawing.Point(342, 55);
      this.frmPstResetFilterAfterAdd.Name = "frmPstResetFilterAfterAdd";
      this.frmPstResetFilterAfterAdd.Size = new System.Drawing.Size(124, 17);
      this.frmPstResetFilterAfterAdd.TabIndex = 26;
      this.frmPstResetFilterAfterAdd.Text = "Reset Filter after add";
      this.frmPstResetFilterAfterAdd.UseVisualStyleBackColor = true;
      // 
      // frmPSTExcludeSelectFoldersButton
      // 
      this.frmPSTExcludeSelectFoldersButton.Enabled = false;
      this.frmPSTExcludeSelectFoldersButton.Location = new System.Drawing.Point(519, 11);
      this.frmPSTExcludeSelectFoldersButton.Name = "frmPSTExcludeSelectFoldersButton";
      this.frmPSTExcludeSelectFoldersButton.Size = new System.Drawing.Size(124, 27);
      this.frmPSTExcludeSelectFoldersButton.TabIndex = 25;
      this.frmPSTExcludeSelectFoldersButton.Text = "Select Folders";
      this.frmPSTExcludeSelectFoldersButton.UseVisualStyleBackColor = true;
      this.frmPSTExcludeSelectFoldersButton.Click += new System.EventHandler(this.frmPSTExcludeSelectFoldersButton_Click);
      // 
      // frmPSTExcludeStaticListButton
      // 
      this.frmPSTExcludeStaticListButton.Enabled = false;
      this.frmPSTExcludeStaticListButton.Location = new System.Drawing.Point(519, 41);
      this.frmPSTExcludeStaticListButton.Name = "frmPSTExcludeStaticListButton";
      this.frmPSTExcludeStaticListButton.Size = new System.Drawing.Size(124, 27);
      this.frmPSTExcludeStaticListButton.TabIndex = 24;
      this.frmPSTExcludeStaticListButton.Text = "Static List";
      this.frmPSTExcludeStaticListButton.UseVisualStyleBackColor = true;
      this.frmPSTExcludeStaticListButton.Click += new System.EventHandler(this.frmPSTExcludeStaticListButton_Click);
      // 
      // FrmPstResetFilter
      // 
      this.FrmPstResetFilter.AutoSize = true;
      this.FrmPstResetFilter.Enabled = false;
      this.FrmPstResetFilter.Location = new System.Drawing.Point(19, 55);
      this.FrmPstResetFilter.Name = "FrmPstResetFilter";
      this.FrmPstResetFilter.Size = new System.Drawing.Size(124, 17);
      this.FrmPstResetFilter.TabIndex = 4;
      this.FrmPstResetFilter.Text = "Reset Filter after add";
      this.FrmPstResetFilter.UseVisualStyleBackColor = true;
      // 
      // FrmPstIncludeSubFolders
      // 
      this.FrmPstIncludeSubFolders.AutoSize = true;
      this.FrmPstIncludeSubFolders.Enabled = false;
      this.FrmPstIncludeSubFolders.Location = new System.Drawing.Point(19, 34);
      this.FrmPstIncludeSubFolders.Name = "FrmPstIncludeSubFolders";
      this.FrmPstIncludeSubFolders.Size = new System.Drawing.Size(117, 17);
      this.FrmPstIncludeSubFolders.TabIndex = 3;
      this.FrmPstIncludeSubFolders.Text = "Include SubFolders";
      this.FrmPstIncludeSubFolders.UseVisualStyleBackColor = true;
      // 
      // frmPSTExcludeFolders
      // 
      this.frmPSTExcludeFolders.AutoSize = true;
      this.frmPSTExcludeFolders.Location = new System.Drawing.Point(334, 16);
      this.frmPSTExcludeFolders.Name = "frmPSTExcludeFolders";
      this.frmPSTExcludeFolders.Size = new System.Drawing.Size(101, 17);
      this.frmPSTExcludeFolders.TabIndex = 23;
      this.frmPSTExcludeFolders.Text = "Exclude Folders";
      this.frmPSTExcludeFolders.UseVisualStyleBackColor = true;
      this.frmPSTExcludeFolders.CheckedChanged += new System.EventHandler(this.frmPSTExcludeFolders_CheckedChanged);
      // 
      // FrmPstStaticList
      // 
      this.FrmPstStaticList.Enabled = false;
      this.FrmPstStaticList.Location = new System.Drawing.Point(193, 41);
      this.FrmPstStaticList.Name = "FrmPstStaticList";
      this.FrmPstStaticList.Size = new System.Drawing.Size(124, 27);
      this.FrmPstStaticList.TabIndex = 2;
      this.FrmPstStaticList.Text = "Static List";
      this.FrmPstStaticList.UseVisualStyleBackColor = true;
      this.FrmPstStaticList.Click += new System.EventHandler(this.FrmPstStaticList_Click);
      // 
      // FrmPstSelectFolders
      // 
      this.FrmPstSelectFolders.Enabled = false;
      this.FrmPstSelectFolders.Location = new System.Drawing.Point(193, 11);
      this.FrmPstSelectFolders.Name = "FrmPstSelectFolders";
      this.FrmPstSelectFolders.Size = new System.Drawing.Size(123, 27);
      this.FrmPstSelectFolders.TabIndex = 1;
      this.FrmPstSelectFolders.Text = "Select Folders";
      this.FrmPstSelectFolders.UseVisualStyleBackColor = true;
      this.FrmPstSelectFolders.Click += new System.EventHandler(this.button3_Click);
      // 
      // FrmPstFilterFolders
      // 
      this.FrmPstFilterFolders.AutoSize = true;
      this.FrmPstFilterFolders.Location = new System.Drawing.Point(7, 16);
      this.FrmPstFilterFolders.Name = "FrmPstFilterFolders";
      this.FrmPstFilterFolders.Size = new System.Drawing.Size(129, 17);
      this.FrmPstFilterFolders.TabIndex = 0;
      this.FrmPstFilterFolders.Text = "Filter Folders (Include)";
      this.FrmPstFilterFolders.UseVisualStyleBackColor = true;
      this.FrmPstFilterFolders.CheckedChanged += new System.EventHandler(this.FrmPstFilterFolders_CheckedChanged);
      // 
      // UseDirectDiscoverImport
      // 
      this.UseDirectDiscoverImport.AutoSize = true;
      this.UseDirectDiscoverImport.Location = new System.Drawing.Point(562, 476);
      this.UseDirectDiscoverImport.Name = "UseDirectDiscoverImport";
      this.UseDirectDiscoverImport.Size = new System.Drawing.Size(121, 17);
      this.UseDirectDiscoverImport.TabIndex = 17;
      this.UseDirectDiscoverImport.Text = "Use Direct Discover";
      this.UseDirectDiscoverImport.UseVisualStyleBackColor = true;
      // 
      // UseMapiUpload
      // 
      this.UseMapiUpload.AutoSize = true;
      this.UseMapiUpload.Location = new System.Drawing.Point(336, 476);
      this.UseMapiUpload.Name = "UseMapiUpload";
      this.UseMapiUpload.Size = new System.Drawing.Size(173, 17);
      this.UseMapiUpload.TabIndex = 15;
      this.UseMapiUpload.Text = "Use MAPI and EWS for upload";
      this.UseMapiUpload.UseVisualStyleBackColor = true;
      this.UseMapiUpload.Visible = false;
      this.UseMapiUpload.CheckedChanged += new System.EventHandler(this.UseMapiUpload_CheckedChanged);
      // 
      // emNotifications
      // 
      this.emNotifications.Controls.Add(this.SendImportNotifications);
      this.emNotifications.Controls.Add(this.SendNotificationsCheck);
      this.emNotifications.Location = new System.Drawing.Point(332, 423);
      this.emNotifications.Name = "emNotifications";
      this.emNotifications.Size = new System.Drawing.Size(433, 47);
      this.emNotifications.TabIndex = 14;
      this.emNotifications.TabStop = false;
      this.emNotifications.Text = "Email Status Notifications";
      // 
      // SendImportNotifications
      // 
      this.SendImportNotifications.AutoSize = true;
      this.SendImportNotifications.Location = new System.Drawing.Point(11, 21);
      this.SendImportNotifications.Name = "SendImportNotifications";
      this.SendImportNotifications.Size = new System.Drawing.Size(15, 14);
      this.SendImportNotifications.TabIndex = 1;
      this.SendImportNotifications.UseVisualStyleBackColor = true;
      this.SendImportNotifications.CheckedChanged += new System.EventHandler(this.SendImportNotifications_CheckedChanged);
      // 
      // SendNotificationsCheck
      // 
      this.SendNotificationsCheck.Enabled = false;
      this.SendNotificationsCheck.Location = new System.Drawing.Point(37, 19);
      this.SendNotificationsCheck.Name = "SendNotificationsCheck";
      this.SendNotificationsCheck.Size = new System.Drawing.Size(390, 20);
      this.SendNotificationsCheck.TabIndex = 0;
      // 
      // groupBox19
      // 
      this.groupBox19.Controls.Add(this.DontImportDeletedItems);
      this.groupBox19.Location = new System.Drawing.Point(3, 302);
      this.groupBox19.Margin = new Padding(3, 2, 3, 2);
      this.groupBox19.Name = "groupBox19";
      this.groupBox19.Padding = new Padding(3, 2, 3, 2);
      this.groupBox19.Size = new System.Drawing.Size(317, 45);
      this.groupBox19.TabIndex = 13;
      this.groupBox19.TabStop = false;
      this.groupBox19.Text = "Deleted Items Setting";
      // 
      // DontImportDeletedItems
      // 
      this.DontImportDeletedItems.AutoSize = true;
      this.DontImportDeletedItems.Location = new System.Drawing.Point(9, 18);
      this.DontImportDeletedItems.Margin = new Padding(3, 2, 3, 2);
      this.DontImportDeletedItems.Name = "DontImportDeletedItems";
      this.DontImportDeletedItems.Size = new System.Drawing.Size(235, 17);
      this.DontImportDeletedItems.TabIndex = 0;
      this.DontImportDeletedItems.Text = "Dont import items from Deleted Items Folders";
      this.DontImportDeletedItems.UseVisualStyleBackColor = true;
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.Add(this.DontExportOverSize);
      this.groupBox4.Controls.Add(this.SinglePropErrors);
      this.groupBox4.Location = new System.Drawing.Point(328, 308);
      this.groupBox4.Margin = new Padding(3, 2, 3, 2);
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.Padding = new Padding(3, 2, 3, 2);
      this.groupBox4.Size = new System.Drawing.Size(439, 39);
      this.groupBox4.TabIndex = 13;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Error processing";
      this.groupBox4.Enter += new System.EventHandler(this.groupBox4_Enter);
      // 
      // DontExportOverSize
      // 
      this.DontExportOverSize.AutoSize = true;
      this.DontExportOverSize.Location = new System.Drawing.Point(216, 18);
      this.DontExportOverSize.Name = "DontExportOverSize";
      this.DontExportOverSize.Size = new System.Drawing.Size(174, 17);
      this.DontExportOverSize.TabIndex = 1;
      this.DontExportOverSize.Text = "Dont Save OverSize Messages";
      this.DontExportOverSize.UseVisualStyleBackColor = true;
      this.DontExportOverSize.CheckedChanged += new System.EventHandler(this.DontExportOverSize_CheckedChanged);
      // 
      // SinglePropErrors
      // 
      this.SinglePropErrors.AutoSize = true;
      this.SinglePropErrors.Checked = true;
      this.SinglePropErrors.CheckState = System.Windows.Forms.CheckState.Checked;
      this.SinglePropErrors.Location = new System.Drawing.Point(9, 18);
      this.SinglePropErrors.Margin = new Padding(3, 2, 3, 2);
      this.SinglePropErrors.Name = "SinglePropErrors";
      this.SinglePropErrors.Size = new System.Drawing.Size(156, 17);
      this.SinglePropErrors.TabIndex = 0;
      this.SinglePropErrors.Text = "Ignore single property errors";
      this.SinglePropErrors.UseVisualStyleBackColor = true;
      // 
      // pstImportGrid3
      // 
      this.pstImportGrid3.AllowUserToAddRows = false;
      this.pstImportGrid3.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.pstImportGrid3.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
      this.pstImportGrid3.Location = new System.Drawing.Point(4, 527);
      this.pstImportGrid3.Margin = new Padding(3, 2, 3, 2);
      this.pstImportGrid3.Name = "pstImportGrid3";
      this.pstImportGrid3.RowHeadersVisible = false;
      this.pstImportGrid3.RowTemplate.Height = 28;
      this.pstImportGrid3.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.pstImportGrid3.Size = new System.Drawing.Size(761, 148);
      this.pstImportGrid3.TabIndex = 12;
      this.pstImportGrid3.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.pstImportGrid3_CellContentClick);
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(167, 469);
      this.button1.Margin = new Padding(3, 2, 3, 2);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(151, 28);
      this.button1.TabIndex = 10;
      this.button1.Text = "Remove from Queue";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // groupBox9
      // 
      this.groupBox9.Controls.Add(this.BatchSizesLable);
      this.groupBox9.Controls.Add(this.BatchSizeNumeric);
      this.groupBox9.Controls.Add(this.maxthreadbatchlable);
      this.groupBox9.Controls.Add(this.MaxthreadBatch);
      this.groupBox9.Location = new System.Drawing.Point(5, 191);
      this.groupBox9.Margin = new Padding(3, 2, 3, 2);
      this.groupBox9.Name = "groupBox9";
      this.groupBox9.Padding = new Padding(3, 2, 3, 2);
      this.groupBox9.Size = new System.Drawing.Size(315, 51);
      this.groupBox9.TabIndex = 9;
      this.groupBox9.TabStop = false;
      this.groupBox9.Text = "Thread Settings";
      // 
      // BatchSizesLable
      // 
      this.BatchSizesLable.AutoSize = true;
      this.BatchSizesLable.Location = new System.Drawing.Point(226, 22);
      this.BatchSizesLable.Name = "BatchSizesLable";
      this.BatchSizesLable.Size = new System.Drawing.Size(58, 13);
      this.BatchSizesLable.TabIndex = 5;
      this.BatchSizesLable.Text = "Batch Size";
      // 
      // BatchSizeNumeric
      // 
      this.BatchSizeNumeric.Location = new System.Drawing.Point(170, 20);
      this.BatchSizeNumeric.Margin = new Padding(3, 2, 3, 2);
      this.BatchSizeNumeric.Name = "BatchSizeNumeric";
      this.BatchSizeNumeric.Size = new System.Drawing.Size(51, 20);
      this.BatchSizeNumeric.TabIndex = 4;
      this.BatchSizeNumeric.Value = new decimal(new int[] {
            49,
            0,
            0,
            0});
      // 
      // maxthreadbatchlable
      // 
      this.maxthreadbatchlable.AutoSize = true;
      this.maxthreadbatchlable.Location = new System.Drawing.Point(62, 22);
      this.maxthreadbatchlable.Name = "maxthreadbatchlable";
      this.maxthreadbatchlable.Size = new System.Drawing.Size(69, 13);
      this.maxthreadbatchlable.TabIndex = 3;
      this.maxthreadbatchlable.Text = "Max Threads";
      // 
      // MaxthreadBatch
      // 
      this.MaxthreadBatch.Location = new System.Drawing.Point(6, 20);
      this.MaxthreadBatch.Margin = new Padding(3, 2, 3, 2);
      this.MaxthreadBatch.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
      this.MaxthreadBatch.Name = "MaxthreadBatch";
      this.MaxthreadBatch.Size = new System.Drawing.Size(51, 20);
      this.MaxthreadBatch.TabIndex = 1;
      this.MaxthreadBatch.Value = new decimal(new int[] {
            6,
            0,
            0,
            0});
      // 
      // gbDestinationOptions
      // 
      this.gbDestinationOptions.Controls.Add(this.TestNew);
      this.gbDestinationOptions.Controls.Add(this.dsMailboxName);
      this.gbDestinationOptions.Controls.Add(this.groupBox7);
      this.gbDestinationOptions.Controls.Add(this.DestinationRootOption);
      this.gbDestinationOptions.Controls.Add(this.DestinArchMbBox);
      this.gbDestinationOptions.Controls.Add(this.lbMailboxName);
      this.gbDestinationOptions.Controls.Add(this.SelectDestinationMailbox);
      this.gbDestinationOptions.Location = new System.Drawing.Point(325, -1);
      this.gbDestinationOptions.Margin = new Padding(3, 2, 3, 2);
      this.gbDestinationOptions.Name = "gbDestinationOptions";
      this.gbDestinationOptions.Padding = new Padding(3, 2, 3, 2);
      this.gbDestinationOptions.Size = new System.Drawing.Size(439, 310);
      this.gbDestinationOptions.TabIndex = 6;
      this.gbDestinationOptions.TabStop = false;
      this.gbDestinationOptions.Text = "Destination Mailbox options";
      this.gbDestinationOptions.Enter += new System.EventHandler(this.groupBox3_Enter);
      // 
      // TestNew
      // 
      this.TestNew.Location = new System.Drawing.Point(388, 121);
      this.TestNew.Name = "TestNew";
      this.TestNew.Size = new System.Drawing.Size(39, 23);
      this.TestNew.TabIndex = 11;
      this.TestNew.Text = "T";
      this.TestNew.UseVisualStyleBackColor = true;
      this.TestNew.Visible = false;
      this.TestNew.Click += new System.EventHandler(this.TestNew_Click);
      // 
      // dsMailboxName
      // 
      this.dsMailboxName.AutoSize = true;
      this.dsMailboxName.Location = new System.Drawing.Point(114, 58);
      this.dsMailboxName.Name = "dsMailboxName";
      this.dsMailboxName.Size = new System.Drawing.Size(0, 13);
      this.dsMailboxName.TabIndex = 10;
      // 
      // groupBox7
      // 
      this.groupBox7.Controls.Add(this.aoSkipAutoRemove);
      this.groupBox7.Controls.Add(this.useThrottleSwitching);
      this.groupBox7.Controls.Add(this.AutoGrantCheck);
      this.groupBox7.Controls.Add(this.UseEWSImpersonation);
      this.groupBox7.Controls.Add(this.specCredRadio);
      this.groupBox7.Controls.Add(this.UseAdminCredentialsRadio);
      this.groupBox7.Controls.Add(this.otPassword);
      this.groupBox7.Controls.Add(this.otUserName);
      this.groupBox7.Controls.Add(this.label5);
      this.groupBox7.Controls.Add(this.label4);
      this.groupBox7.Location = new System.Drawing.Point(9, 158);
      this.groupBox7.Margin = new Padding(3, 2, 3, 2);
      this.groupBox7.Name = "groupBox7";
      this.groupBox7.Padding = new Padding(3, 2, 3, 2);
      this.groupBox7.Size = new System.Drawing.Size(425, 150);
      this.groupBox7.TabIndex = 9;
      this.groupBox7.TabStop = false;
      this.groupBox7.Text = "Destination Authentication Options";
      // 
      // aoSkipAutoRemove
      // 
      this.aoSkipAutoRemove.AutoSize = true;
      this.aoSkipAutoRemove.Location = new System.Drawing.Point(230, 47);
      this.aoSkipAutoRemove.Name = "aoSkipAutoRemove";
      this.aoSkipAutoRemove.Size = new System.Drawing.Size(153, 17);
      this.aoSkipAutoRemove.TabIndex = 9;
      this.aoSkipAutoRemove.Text = "Skip Auto Remove Access";
      this.aoSkipAutoRemove.UseVisualStyleBackColor = true;
      // 
      // useThrottleSwitching
      // 
      this.useThrottleSwitching.AutoSize = true;
      this.useThrottleSwitching.Location = new System.Drawing.Point(230, 72);
      this.useThrottleSwitching.Name = "useThrottleSwitching";
      this.useThrottleSwitching.Size = new System.Drawing.Size(133, 17);
      this.useThrottleSwitching.TabIndex = 8;
      this.useThrottleSwitching.Text = "Use Throttle Switching";
      this.useThrottleSwitching.UseVisualStyleBackColor = true;
      this.useThrottleSwitching.Visible = false;
      // 
      // AutoGrantCheck
      // 
      this.AutoGrantCheck.AutoSize = true;
      this.AutoGrantCheck.Checked = true;
      this.AutoGrantCheck.CheckState = System.Windows.Forms.CheckState.Checked;
      this.AutoGrantCheck.Location = new System.Drawing.Point(230, 23);
      this.AutoGrantCheck.Margin = new Padding(3, 2, 3, 2);
      this.AutoGrantCheck.Name = "AutoGrantCheck";
      this.AutoGrantCheck.Size = new System.Drawing.Size(134, 17);
      this.AutoGrantCheck.TabIndex = 7;
      this.AutoGrantCheck.Text = "Auto Grant Full Access";
      this.AutoGrantCheck.UseVisualStyleBackColor = true;
      // 
      // UseEWSImpersonation
      // 
      this.UseEWSImpersonation.AutoSize = true;
      this.UseEWSImpersonation.Location = new System.Drawing.Point(5, 71);
      this.UseEWSImpersonation.Margin = new Padding(3, 2, 3, 2);
      this.UseEWSImpersonation.Name = "UseEWSImpersonation";
      this.UseEWSImpersonation.Size = new System.Drawing.Size(142, 17);
      this.UseEWSImpersonation.TabIndex = 6;
      this.UseEWSImpersonation.Text = "Use EWS Impersonation";
      this.UseEWSImpersonation.UseVisualStyleBackColor = true;
      this.UseEWSImpersonation.CheckedChanged += new System.EventHandler(this.UseEWSImpersonation_CheckedChanged);
      // 
      // specCredRadio
      // 
      this.specCredRadio.AutoSize = true;
      this.specCredRadio.Location = new System.Drawing.Point(5, 46);
      this.specCredRadio.Margin = new Padding(3, 2, 3, 2);
      this.specCredRadio.Name = "specCredRadio";
      this.specCredRadio.Size = new System.Drawing.Size(114, 17);
      this.specCredRadio.TabIndex = 5;
      this.specCredRadio.TabStop = true;
      this.specCredRadio.Text = "Specify credentials";
      this.specCredRadio.UseVisualStyleBackColor = true;
      this.specCredRadio.CheckedChanged += new System.EventHandler(this.specCredRadio_CheckedChanged);
      // 
      // UseAdminCredentialsRadio
      // 
      this.UseAdminCredentialsRadio.AutoSize = true;
      this.UseAdminCredentialsRadio.Checked = true;
      this.UseAdminCredentialsRadio.Location = new System.Drawing.Point(5, 22);
      this.UseAdminCredentialsRadio.Margin = new Padding(3, 2, 3, 2);
      this.UseAdminCredentialsRadio.Name = "UseAdminCredentialsRadio";
      this.UseAdminCredentialsRadio.Size = new System.Drawing.Size(164, 17);
      this.UseAdminCredentialsRadio.TabIndex = 4;
      this.UseAdminCredentialsRadio.TabStop = true;
      this.UseAdminCredentialsRadio.Text = "Use Adminstration credentials";
      this.UseAdminCredentialsRadio.UseVisualStyleBackColor = true;
      this.UseAdminCredentialsRadio.CheckedChanged += new System.EventHandler(this.UseAdminCredentialsRadio_CheckedChanged);
      // 
      // otPassword
      // 
      this.otPassword.Enabled = false;
      this.otPassword.Location = new System.Drawing.Point(85, 121);
      this.otPassword.Margin = new Padding(3, 2, 3, 2);
      this.otPassword.Name = "otPassword";
      this.otPassword.Size = new System.Drawing.Size(333, 20);
      this.otPassword.TabIndex = 3;
      this.otPassword.UseSystemPasswordChar = true;
      // 
      // otUserName
      // 
      this.otUserName.Enabled = false;
      this.otUserName.Location = new System.Drawing.Point(85, 95);
      this.otUserName.Margin = new Padding(3, 2, 3, 2);
      this.otUserName.Name = "otUserName";
      this.otUserName.Size = new System.Drawing.Size(333, 20);
      this.otUserName.TabIndex = 2;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(6, 123);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(53, 13);
      this.label5.TabIndex = 1;
      this.label5.Text = "Password";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(6, 98);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(57, 13);
      this.label4.TabIndex = 0;
      this.label4.Text = "UserName";
      // 
      // DestinationRootOption
      // 
      this.DestinationRootOption.Controls.Add(this.RootOfMailbox);
      this.DestinationRootOption.Controls.Add(this.UsePSTName);
      this.DestinationRootOption.Location = new System.Drawing.Point(189, 86);
      this.DestinationRootOption.Margin = new Padding(3, 2, 3, 2);
      this.DestinationRootOption.Name = "DestinationRootOption";
      this.DestinationRootOption.Padding = new Padding(3, 2, 3, 2);
      this.DestinationRootOption.Size = new System.Drawing.Size(178, 72);
      this.DestinationRootOption.TabIndex = 8;
      this.DestinationRootOption.TabStop = false;
      this.DestinationRootOption.Text = "Destination root name";
      // 
      // RootOfMailbox
      // 
      this.RootOfMailbox.AutoSize = true;
      this.RootOfMailbox.Location = new System.Drawing.Point(6, 45);
      this.RootOfMailbox.Margin = new Padding(3, 2, 3, 2);
      this.RootOfMailbox.Name = "RootOfMailbox";
      this.RootOfMailbox.Size = new System.Drawing.Size(99, 17);
      this.RootOfMailbox.TabIndex = 1;
      this.RootOfMailbox.TabStop = true;
      this.RootOfMailbox.Text = "Root of Mailbox";
      this.RootOfMailbox.UseVisualStyleBackColor = true;
      // 
      // UsePSTName
      // 
      this.UsePSTName.AutoSize = true;
      this.UsePSTName.Checked = true;
      this.UsePSTName.Location = new System.Drawing.Point(6, 20);
      this.UsePSTName.Margin = new Padding(3, 2, 3, 2);
      this.UsePSTName.Name = "UsePSTName";
      this.UsePSTName.Size = new System.Drawing.Size(97, 17);
      this.UsePSTName.TabIndex = 0;
      this.UsePSTName.TabStop = true;
      this.UsePSTName.Text = "Use PST name";
      this.UsePSTName.UseVisualStyleBackColor = true;
      // 
      // DestinArchMbBox
      // 
      this.DestinArchMbBox.Controls.Add(this.MailboxRadio);
      this.DestinArchMbBox.Controls.Add(this.ArchiveRadio);
      this.DestinArchMbBox.Location = new System.Drawing.Point(9, 86);
      this.DestinArchMbBox.Margin = new Padding(3, 2, 3, 2);
      this.DestinArchMbBox.Name = "DestinArchMbBox";
      this.DestinArchMbBox.Padding = new Padding(3, 2, 3, 2);
      this.DestinArchMbBox.Size = new System.Drawing.Size(174, 72);
      this.DestinArchMbBox.TabIndex = 7;
      this.DestinArchMbBox.TabStop = false;
      this.DestinArchMbBox.Text = "Destination";
      // 
      // MailboxRadio
      // 
      this.MailboxRadio.AutoSize = true;
      this.MailboxRadio.Location = new System.Drawing.Point(5, 46);
      this.MailboxRadio.Margin = new Padding(3, 2, 3, 2);
      this.MailboxRadio.Name = "MailboxRadio";
      this.MailboxRadio.Size = new System.Drawing.Size(61, 17);
      this.MailboxRadio.TabIndex = 1;
      this.MailboxRadio.Text = "Mailbox";
      this.MailboxRadio.UseVisualStyleBackColor = true;
      // 
      // ArchiveRadio
      // 
      this.ArchiveRadio.AutoSize = true;
      this.ArchiveRadio.Checked = true;
      this.ArchiveRadio.Location = new System.Drawing.Point(5, 21);
      this.ArchiveRadio.Margin = new Padding(3, 2, 3, 2);
      this.ArchiveRadio.Name = "ArchiveRadio";
      this.ArchiveRadio.Size = new System.Drawing.Size(61, 17);
      this.ArchiveRadio.TabIndex = 0;
      this.ArchiveRadio.TabStop = true;
      this.ArchiveRadio.Text = "Archive";
      this.ArchiveRadio.UseVisualStyleBackColor = true;
      // 
      // lbMailboxName
      // 
      this.lbMailboxName.AutoSize = true;
      this.lbMailboxName.Location = new System.Drawing.Point(5, 58);
      this.lbMailboxName.Name = "lbMailboxName";
      this.lbMailboxName.Size = new System.Drawing.Size(80, 13);
      this.lbMailboxName.TabIndex = 6;
      this.lbMailboxName.Text = "Mailbox Name :";
      // 
      // SelectDestinationMailbox
      // 
      this.SelectDestinationMailbox.Location = new System.Drawing.Point(5, 26);
      this.SelectDestinationMailbox.Margin = new Padding(3, 2, 3, 2);
      this.SelectDestinationMailbox.Name = "SelectDestinationMailbox";
      this.SelectDestinationMailbox.Size = new System.Drawing.Size(152, 27);
      this.SelectDestinationMailbox.TabIndex = 5;
      this.SelectDestinationMailbox.Text = "Select Mailbox";
      this.SelectDestinationMailbox.UseVisualStyleBackColor = true;
      this.SelectDestinationMailbox.Click += new System.EventHandler(this.SelectDestinationMailbox_Click);
      // 
      // QueueAdd
      // 
      this.QueueAdd.Location = new System.Drawing.Point(4, 469);
      this.QueueAdd.Margin = new Padding(3, 2, 3, 2);
      this.QueueAdd.Name = "QueueAdd";
      this.QueueAdd.Size = new System.Drawing.Size(151, 28);
      this.QueueAdd.TabIndex = 4;
      this.QueueAdd.Text = "Add to Import Queue";
      this.QueueAdd.UseVisualStyleBackColor = true;
      this.QueueAdd.Click += new System.EventHandler(this.QueueAdd_Click);
      // 
      // ImportDetailsGroup
      // 
      this.ImportDetailsGroup.Controls.Add(this.pstFullName);
      this.ImportDetailsGroup.Controls.Add(this.PstSize);
      this.ImportDetailsGroup.Controls.Add(this.PstFileName);
      this.ImportDetailsGroup.Controls.Add(this.PstSizeLable);
      this.ImportDetailsGroup.Controls.Add(this.fnFileNameLable);
      this.ImportDetailsGroup.Location = new System.Drawing.Point(9, 71);
      this.ImportDetailsGroup.Margin = new Padding(3, 2, 3, 2);
      this.ImportDetailsGroup.Name = "ImportDetailsGroup";
      this.ImportDetailsGroup.Padding = new Padding(3, 2, 3, 2);
      this.ImportDetailsGroup.Size = new System.Drawing.Size(311, 76);
      this.ImportDetailsGroup.TabIndex = 3;
      this.ImportDetailsGroup.TabStop = false;
      this.ImportDetailsGroup.Text = "PST details";
      // 
      // pstFullName
      // 
      this.pstFullName.AutoSize = true;
      this.pstFullName.Location = new System.Drawing.Point(211, 59);
      this.pstFullName.Name = "pstFullName";
      this.pstFullName.Size = new System.Drawing.Size(0, 13);
      this.pstFullName.TabIndex = 4;
      this.pstFullName.Visible = false;
      // 
      // PstSize
      // 
      this.PstSize.AutoSize = true;
      this.PstSize.Location = new System.Drawing.Point(90, 55);
      this.PstSize.Name = "PstSize";
      this.PstSize.Size = new System.Drawing.Size(0, 13);
      this.PstSize.TabIndex = 3;
      // 
      // PstFileName
      // 
      this.PstFileName.AutoSize = true;
      this.PstFileName.Location = new System.Drawing.Point(90, 30);
      this.PstFileName.Name = "PstFileName";
      this.PstFileName.Size = new System.Drawing.Size(0, 13);
      this.PstFileName.TabIndex = 2;
      // 
      // PstSizeLable
      // 
      this.PstSizeLable.AutoSize = true;
      this.PstSizeLable.Location = new System.Drawing.Point(7, 56);
      this.PstSizeLable.Name = "PstSizeLable";
      this.PstSizeLable.Size = new System.Drawing.Size(58, 13);
      this.PstSizeLable.TabIndex = 1;
      this.PstSizeLable.Text = "Size (MB) :";
      this.PstSizeLable.Click += new System.EventHandler(this.label2_Click);
      // 
      // fnFileNameLable
      // 
      this.fnFileNameLable.AutoSize = true;
      this.fnFileNameLable.Location = new System.Drawing.Point(5, 29);
      this.fnFileNameLable.Name = "fnFileNameLable";
      this.fnFileNameLable.Size = new System.Drawing.Size(60, 13);
      this.fnFileNameLable.TabIndex = 0;
      this.fnFileNameLable.Text = "File Name :";
      // 
      // SourceOptionGroup
      // 
      this.SourceOptionGroup.Controls.Add(this.CSVImportHelp);
      this.SourceOptionGroup.Controls.Add(this.Importyhistory);
      this.SourceOptionGroup.Controls.Add(this.ImportFromCSV);
      this.SourceOptionGroup.Controls.Add(this.adrWrite);
      this.SourceOptionGroup.Controls.Add(this.SelPST);
      this.SourceOptionGroup.Location = new System.Drawing.Point(5, 0);
      this.SourceOptionGroup.Margin = new Padding(3, 2, 3, 2);
      this.SourceOptionGroup.Name = "SourceOptionGroup";
      this.SourceOptionGroup.Padding = new Padding(3, 2, 3, 2);
      this.SourceOptionGroup.Size = new System.Drawing.Size(315, 192);
      this.SourceOptionGroup.TabIndex = 7;
      this.SourceOptionGroup.TabStop = false;
      this.SourceOptionGroup.Text = "Import Source options";
      // 
      // Importyhistory
      // 
      this.Importyhistory.Location = new System.Drawing.Point(159, 43);
      this.Importyhistory.Name = "Importyhistory";
      this.Importyhistory.Size = new System.Drawing.Size(150, 26);
      this.Importyhistory.TabIndex = 3;
      this.Importyhistory.Text = "Import from history";
      this.Importyhistory.UseVisualStyleBackColor = true;
      this.Importyhistory.Click += new System.EventHandler(this.Importyhistory_Click);
      // 
      // ImportFromCSV
      // 
      this.ImportFromCSV.Location = new System.Drawing.Point(159, 12);
      this.ImportFromCSV.Margin = new Padding(3, 2, 3, 2);
      this.ImportFromCSV.Name = "ImportFromCSV";
      this.ImportFromCSV.Size = new System.Drawing.Size(150, 26);
      this.ImportFromCSV.TabIndex = 2;
      this.ImportFromCSV.Text = "Use CSV Import List";
      this.ImportFromCSV.UseVisualStyleBackColor = true;
      this.ImportFromCSV.Visible = false;
      this.ImportFromCSV.Click += new System.EventHandler(this.ImportFromCSV_Click);
      // 
      // adrWrite
      // 
      this.adrWrite.Controls.Add(this.mbMigrateAutoComplete);
      this.adrWrite.Controls.Add(this.adrRewriteDisable);
      this.adrWrite.Controls.Add(this.adrReWriteRadio);
      this.adrWrite.Location = new System.Drawing.Point(3, 146);
      this.adrWrite.Margin = new Padding(3, 2, 3, 2);
      this.adrWrite.Name = "adrWrite";
      this.adrWrite.Padding = new Padding(3, 2, 3, 2);
      this.adrWrite.Size = new System.Drawing.Size(311, 46);
      this.adrWrite.TabIndex = 1;
      this.adrWrite.TabStop = false;
      this.adrWrite.Text = "Address Rewriting";
      // 
      // mbMigrateAutoComplete
      // 
      this.mbMigrateAutoComplete.AutoSize = true;
      this.mbMigrateAutoComplete.Location = new System.Drawing.Point(154, 21);
      this.mbMigrateAutoComplete.Name = "mbMigrateAutoComplete";
      this.mbMigrateAutoComplete.Size = new System.Drawing.Size(124, 17);
      this.mbMigrateAutoComplete.TabIndex = 2;
      this.mbMigrateAutoComplete.Text = "Import AutoComplete";
      this.mbMigrateAutoComplete.UseVisualStyleBackColor = true;
      this.mbMigrateAutoComplete.Visible = false;
      this.mbMigrateAutoComplete.CheckedChanged += new System.EventHandler(this.mbMigrateAutoComplete_CheckedChanged);
      // 
      // adrRewriteDisable
      // 
      this.adrRewriteDisable.AutoSize = true;
      this.adrRewriteDisable.Location = new System.Drawing.Point(78, 20);
      this.adrRewriteDisable.Margin = new Padding(3, 2, 3, 2);
      this.adrRewriteDisable.Name = "adrRewriteDisable";
      this.adrRewriteDisable.Size = new System.Drawing.Size(60, 17);
      this.adrRewriteDisable.TabIndex = 1;
      this.adrRewriteDisable.TabStop = true;
      this.adrRewriteDisable.Text = "Disable";
      this.adrRewriteDisable.UseVisualStyleBackColor = true;
      // 
      // adrReWriteRadio
      // 
      this.adrReWriteRadio.AutoSize = true;
      this.adrReWriteRadio.Checked = true;
      this.adrReWriteRadio.Location = new System.Drawing.Point(5, 20);
      this.adrReWriteRadio.Margin = new Padding(3, 2, 3, 2);
      this.adrReWriteRadio.Name = "adrReWriteRadio";
      this.adrReWriteRadio.Size = new System.Drawing.Size(58, 17);
      this.adrReWriteRadio.TabIndex = 0;
      this.adrReWriteRadio.TabStop = true;
      this.adrReWriteRadio.Text = "Enable";
      this.adrReWriteRadio.UseVisualStyleBackColor = true;
      this.adrReWriteRadio.CheckedChanged += new System.EventHandler(this.adrReWriteRadio_CheckedChanged);
      // 
      // SelPST
      // 
      this.SelPST.Location = new System.Drawing.Point(3, 25);
      this.SelPST.Margin = new Padding(3, 2, 3, 2);
      this.SelPST.Name = "SelPST";
      this.SelPST.Size = new System.Drawing.Size(124, 27);
      this.SelPST.TabIndex = 0;
      this.SelPST.Text = "Select PST File";
      this.SelPST.UseVisualStyleBackColor = true;
      this.SelPST.Click += new System.EventHandler(this.SelPST_Click);
      // 
      // ROHOptions
      // 
      this.ROHOptions.Controls.Add(this.mbUseROH);
      this.ROHOptions.Location = new System.Drawing.Point(3, 242);
      this.ROHOptions.Margin = new Padding(3, 2, 3, 2);
      this.ROHOptions.Name = "ROHOptions";
      this.ROHOptions.Padding = new Padding(3, 2, 3, 2);
      this.ROHOptions.Size = new System.Drawing.Size(315, 46);
      this.ROHOptions.TabIndex = 21;
      this.ROHOptions.TabStop = false;
      this.ROHOptions.Text = "Outlook Anywhere Settings";
      this.ROHOptions.Visible = false;
      // 
      // mbUseROH
      // 
      this.mbUseROH.AutoSize = true;
      this.mbUseROH.Location = new System.Drawing.Point(6, 20);
      this.mbUseROH.Margin = new Padding(3, 2, 3, 2);
      this.mbUseROH.Name = "mbUseROH";
      this.mbUseROH.Size = new System.Drawing.Size(138, 17);
      this.mbUseROH.TabIndex = 0;
      this.mbUseROH.Text = "Use Outlook AnyWhere";
      this.mbUseROH.UseVisualStyleBackColor = true;
      // 
      // FolderPermsGroup
      // 
      this.FolderPermsGroup.Controls.Add(this.UseDisplayNameRadio);
      this.FolderPermsGroup.Controls.Add(this.UseSMTPAddress);
      this.FolderPermsGroup.Controls.Add(this.MigratePermissions);
      this.FolderPermsGroup.Location = new System.Drawing.Point(5, 239);
      this.FolderPermsGroup.Margin = new Padding(3, 2, 3, 2);
      this.FolderPermsGroup.Name = "FolderPermsGroup";
      this.FolderPermsGroup.Padding = new Padding(3, 2, 3, 2);
      this.FolderPermsGroup.Size = new System.Drawing.Size(315, 63);
      this.FolderPermsGroup.TabIndex = 11;
      this.FolderPermsGroup.TabStop = false;
      this.FolderPermsGroup.Text = "Folder Permissions";
      this.FolderPermsGroup.Visible = false;
      // 
      // UseDisplayNameRadio
      // 
      this.UseDisplayNameRadio.AutoSize = true;
      this.UseDisplayNameRadio.Location = new System.Drawing.Point(164, 42);
      this.UseDisplayNameRadio.Margin = new Padding(3, 2, 3, 2);
      this.UseDisplayNameRadio.Name = "UseDisplayNameRadio";
      this.UseDisplayNameRadio.Size = new System.Drawing.Size(109, 17);
      this.UseDisplayNameRadio.TabIndex = 2;
      this.UseDisplayNameRadio.Text = "Use DisplayName";
      this.UseDisplayNameRadio.UseVisualStyleBackColor = true;
      // 
      // UseSMTPAddress
      // 
      this.UseSMTPAddress.AutoSize = true;
      this.UseSMTPAddress.Checked = true;
      this.UseSMTPAddress.Location = new System.Drawing.Point(5, 42);
      this.UseSMTPAddress.Margin = new Padding(3, 2, 3, 2);
      this.UseSMTPAddress.Name = "UseSMTPAddress";
      this.UseSMTPAddress.Size = new System.Drawing.Size(118, 17);
      this.UseSMTPAddress.TabIndex = 1;
      this.UseSMTPAddress.TabStop = true;
      this.UseSMTPAddress.Text = "Use SMTP Address";
      this.UseSMTPAddress.UseVisualStyleBackColor = true;
      // 
      // MigratePermissions
      // 
      this.MigratePermissions.AutoSize = true;
      this.MigratePermissions.Checked = true;
      this.MigratePermissions.CheckState = System.Windows.Forms.CheckState.Checked;
      this.MigratePermissions.Location = new System.Drawing.Point(6, 20);
      this.MigratePermissions.Margin = new Padding(3, 2, 3, 2);
      this.MigratePermissions.Name = "MigratePermissions";
      this.MigratePermissions.Size = new System.Drawing.Size(119, 17);
      this.MigratePermissions.TabIndex = 0;
      this.MigratePermissions.Text = "Migrate Permissions";
      this.MigratePermissions.UseVisualStyleBackColor = true;
      this.MigratePermissions.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
      // 
      // eDiscoveryTab
      // 
      this.eDiscoveryTab.Controls.Add(this.eDiscoveryPreviewGroupBox);
      this.eDiscoveryTab.Controls.Add(this.eDiscoKeywordGroupBox);
      this.eDiscoveryTab.Controls.Add(this.srcMailboxGroup);
      this.eDiscoveryTab.Location = new System.Drawing.Point(4, 22);
      this.eDiscoveryTab.Name = "eDiscoveryTab";
      this.eDiscoveryTab.Padding = new Padding(3);
      this.eDiscoveryTab.Size = new System.Drawing.Size(769, 682);
      this.eDiscoveryTab.TabIndex = 11;
      this.eDiscoveryTab.Text = "eDiscovery";
      this.eDiscoveryTab.UseVisualStyleBackColor = true;
      // 
      // eDiscoveryPreviewGroupBox
      // 
      this.eDiscoveryPreviewGroupBox.Controls.Add(this.eDiscprvPrev);
      this.eDiscoveryPreviewGroupBox.Controls.Add(this.eDiscprvNext);
      this.eDiscoveryPreviewGroupBox.Controls.Add(this.eDiscPreviewView);
      this.eDiscoveryPreviewGroupBox.Location = new System.Drawing.Point(10, 369);
      this.eDiscoveryPreviewGroupBox.Name = "eDiscoveryPreviewGroupBox";
      this.eDiscoveryPreviewGroupBox.Size = new System.Drawing.Size(753, 254);
      this.eDiscoveryPreviewGroupBox.TabIndex = 2;
      this.eDiscoveryPreviewGroupBox.TabStop = false;
      this.eDiscoveryPreviewGroupBox.Text = "Preview Items ";
      this.eDiscoveryPreviewGroupBox.Visible = false;
      this.eDiscoveryPreviewGroupBox.Enter += new System.EventHandler(this.eDiscoveryPreviewGroupBox_Enter);
      // 
      // eDiscprvPrev
      // 
      this.eDiscprvPrev.Enabled = false;
      this.eDiscprvPrev.Location = new System.Drawing.Point(7, 228);
      this.eDiscprvPrev.Name = "eDiscprvPrev";
      this.eDiscprvPrev.Size = new System.Drawing.Size(110, 26);
      this.eDiscprvPrev.TabIndex = 2;
      this.eDiscprvPrev.Text = "Previous Page";
      this.eDiscprvPrev.UseVisualStyleBackColor = true;
      this.eDiscprvPrev.Click += new System.EventHandler(this.eDiscprvPrev_Click);
      // 
      // eDiscprvNext
      // 
      this.eDiscprvNext.Enabled = false;
      this.eDiscprvNext.Location = new System.Drawing.Point(123, 228);
      this.eDiscprvNext.Name = "eDiscprvNext";
      this.eDiscprvNext.Size = new System.Drawing.Size(110, 26);
      this.eDiscprvNext.TabIndex = 1;
      this.eDiscprvNext.Text = "Next Page";
      this.eDiscprvNext.UseVisualStyleBackColor = true;
      this.eDiscprvNext.Click += new System.EventHandler(this.eDiscprvNext_Click);
      // 
      // eDiscPreviewView
      // 
      this.eDiscPreviewView.AllowUserToAddRows = false;
      this.eDiscPreviewView.AllowUserToDeleteRows = false;
      this.eDiscPreviewView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.eDiscPreviewView.Location = new System.Drawing.Point(6, 21);
      this.eDiscPreviewView.Name = "eDiscPreviewView";
      this.eDiscPreviewView.RowHeadersVisible = false;
      this.eDiscPreviewView.RowTemplate.Height = 24;
      this.eDiscPreviewView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.eDiscPreviewView.Size = new System.Drawing.Size(744, 203);
      this.eDiscPreviewView.TabIndex = 0;
      // 
      // eDiscoKeywordGroupBox
      // 
      this.eDiscoKeywordGroupBox.Controls.Add(this.exExportToPST);
      this.eDiscoKeywordGroupBox.Controls.Add(this.eDiscKeyWordStatsGView);
      this.eDiscoKeywordGroupBox.Location = new System.Drawing.Point(10, 202);
      this.eDiscoKeywordGroupBox.Name = "eDiscoKeywordGroupBox";
      this.eDiscoKeywordGroupBox.Size = new System.Drawing.Size(756, 161);
      this.eDiscoKeywordGroupBox.TabIndex = 1;
      this.eDiscoKeywordGroupBox.TabStop = false;
      this.eDiscoKeywordGroupBox.Text = "Keyword Query Statistics";
      this.eDiscoKeywordGroupBox.Visible = false;
      // 
      // exExportToPST
      // 
      this.exExportToPST.Location = new System.Drawing.Point(6, 129);
      this.exExportToPST.Name = "exExportToPST";
      this.exExportToPST.Size = new System.Drawing.Size(161, 26);
      this.exExportToPST.TabIndex = 3;
      this.exExportToPST.Text = "Export To PST";
      this.exExportToPST.UseVisualStyleBackColor = true;
      this.exExportToPST.Click += new System.EventHandler(this.edExportToMSG_Click);
      // 
      // eDiscKeyWordStatsGView
      // 
      this.eDiscKeyWordStatsGView.AllowUserToAddRows = false;
      this.eDiscKeyWordStatsGView.AllowUserToDeleteRows = false;
      this.eDiscKeyWordStatsGView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.eDiscKeyWordStatsGView.Location = new System.Drawing.Point(6, 22);
      this.eDiscKeyWordStatsGView.Name = "eDiscKeyWordStatsGView";
      this.eDiscKeyWordStatsGView.RowHeadersVisible = false;
      this.eDiscKeyWordStatsGView.RowTemplate.Height = 24;
      this.eDiscKeyWordStatsGView.Size = new System.Drawing.Size(744, 103);
      this.eDiscKeyWordStatsGView.TabIndex = 0;
      this.eDiscKeyWordStatsGView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.eDiscKeyWordStatsGView_CellContentClick);
      // 
      // srcMailboxGroup
      // 
      this.srcMailboxGroup.Controls.Add(this.label1);
      this.srcMailboxGroup.Controls.Add(this.eDiscPreviewItemsPageCount);
      this.srcMailboxGroup.Controls.Add(this.eDiscQueryBuilder);
      this.srcMailboxGroup.Controls.Add(this.eDiscBuild);
      this.srcMailboxGroup.Controls.Add(this.eDscCustom);
      this.srcMailboxGroup.Controls.Add(this.eDiscPreviewItems);
      this.srcMailboxGroup.Controls.Add(this.eDiscShowKeyWordStats);
      this.srcMailboxGroup.Controls.Add(this.eDscSelectedMailboxes);
      this.srcMailboxGroup.Controls.Add(this.eDscKQLText);
      this.srcMailboxGroup.Controls.Add(this.eDscSelectMailbox);
      this.srcMailboxGroup.Location = new System.Drawing.Point(10, 6);
      this.srcMailboxGroup.Name = "srcMailboxGroup";
      this.srcMailboxGroup.Size = new System.Drawing.Size(753, 190);
      this.srcMailboxGroup.TabIndex = 0;
      this.srcMailboxGroup.TabStop = false;
      this.srcMailboxGroup.Text = "SourceMailboxes";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(567, 160);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(127, 13);
      this.label1.TabIndex = 10;
      this.label1.Text = "Preview Item Page Count";
      // 
      // eDiscPreviewItemsPageCount
      // 
      this.eDiscPreviewItemsPageCount.Location = new System.Drawing.Point(506, 158);
      this.eDiscPreviewItemsPageCount.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.eDiscPreviewItemsPageCount.Name = "eDiscPreviewItemsPageCount";
      this.eDiscPreviewItemsPageCount.Size = new System.Drawing.Size(55, 20);
      this.eDiscPreviewItemsPageCount.TabIndex = 9;
      this.eDiscPreviewItemsPageCount.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      // 
      // eDiscQueryBuilder
      // 
      this.eDiscQueryBuilder.Location = new System.Drawing.Point(191, 62);
      this.eDiscQueryBuilder.Name = "eDiscQueryBuilder";
      this.eDiscQueryBuilder.Size = new System.Drawing.Size(169, 24);
      this.eDiscQueryBuilder.TabIndex = 8;
      this.eDiscQueryBuilder.Text = "Open Query Builder";
      this.eDiscQueryBuilder.UseVisualStyleBackColor = true;
      this.eDiscQueryBuilder.Click += new System.EventHandler(this.eDiscQueryBuilder_Click);
      // 
      // eDiscBuild
      // 
      this.eDiscBuild.AutoSize = true;
      this.eDiscBuild.Checked = true;
      this.eDiscBuild.Location = new System.Drawing.Point(16, 64);
      this.eDiscBuild.Name = "eDiscBuild";
      this.eDiscBuild.Size = new System.Drawing.Size(129, 17);
      this.eDiscBuild.TabIndex = 7;
      this.eDiscBuild.TabStop = true;
      this.eDiscBuild.Text = "Build Discovery Query";
      this.eDiscBuild.UseVisualStyleBackColor = true;
      // 
      // eDscCustom
      // 
      this.eDscCustom.AutoSize = true;
      this.eDscCustom.Location = new System.Drawing.Point(16, 117);
      this.eDscCustom.Name = "eDscCustom";
      this.eDscCustom.Size = new System.Drawing.Size(115, 17);
      this.eDscCustom.TabIndex = 6;
      this.eDscCustom.Text = "Custom KQL Query";
      this.eDscCustom.UseVisualStyleBackColor = true;
      this.eDscCustom.CheckedChanged += new System.EventHandler(this.eDscCustom_CheckedChanged);
      // 
      // eDiscPreviewItems
      // 
      this.eDiscPreviewItems.Location = new System.Drawing.Point(175, 154);
      this.eDiscPreviewItems.Name = "eDiscPreviewItems";
      this.eDiscPreviewItems.Size = new System.Drawing.Size(163, 29);
      this.eDiscPreviewItems.TabIndex = 5;
      this.eDiscPreviewItems.Text = "Get Preview Items";
      this.eDiscPreviewItems.UseVisualStyleBackColor = true;
      this.eDiscPreviewItems.Click += new System.EventHandler(this.eDiscPreviewItems_Click);
      // 
      // eDiscShowKeyWordStats
      // 
      this.eDiscShowKeyWordStats.Location = new System.Drawing.Point(7, 154);
      this.eDiscShowKeyWordStats.Name = "eDiscShowKeyWordStats";
      this.eDiscShowKeyWordStats.Size = new System.Drawing.Size(163, 29);
      this.eDiscShowKeyWordStats.TabIndex = 4;
      this.eDiscShowKeyWordStats.Text = "Show KeywordStats";
      this.eDiscShowKeyWordStats.UseVisualStyleBackColor = true;
      this.eDiscShowKeyWordStats.Click += new System.EventHandler(this.eDiscShowKeyWordStats_Click);
      // 
      // eDscSelectedMailboxes
      // 
      this.eDscSelectedMailboxes.AutoSize = true;
      this.eDscSelectedMailboxes.Location = new System.Drawing.Point(137, 36);
      this.eDscSelectedMailboxes.Name = "eDscSelectedMailboxes";
      this.eDscSelectedMailboxes.Size = new System.Drawing.Size(0, 13);
      this.eDscSelectedMailboxes.TabIndex = 3;
      // 
      // eDscKQLText
      // 
      this.eDscKQLText.Enabled = false;
      this.eDscKQLText.Location = new System.Drawing.Point(175, 117);
      this.eDscKQLText.Name = "eDscKQLText";
      this.eDscKQLText.Size = new System.Drawing.Size(575, 20);
      this.eDscKQLText.TabIndex = 2;
      this.eDscKQLText.TextChanged += new System.EventHandler(this.eDscKQLText_TextChanged);
      // 
      // eDscSelectMailbox
      // 
      this.eDscSelectMailbox.Location = new System.Drawing.Point(7, 31);
      this.eDscSelectMailbox.Name = "eDscSelectMailbox";
      this.eDscSelectMailbox.Size = new System.Drawing.Size(124, 27);
      this.eDscSelectMailbox.TabIndex = 0;
      this.eDscSelectMailbox.Text = "Select Mailboxes";
      this.eDscSelectMailbox.UseVisualStyleBackColor = true;
      this.eDscSelectMailbox.Click += new System.EventHandler(this.eDscSelectMailbox_Click);
      // 
      // MetaData
      // 
      this.MetaData.Controls.Add(this.mdExportGroupBox);
      this.MetaData.Controls.Add(this.mdStopExport);
      this.MetaData.Controls.Add(this.mdStartExport);
      this.MetaData.Controls.Add(this.mdSelectedMailboxLable);
      this.MetaData.Controls.Add(this.mdSelectSourceMailbox);
      this.MetaData.Controls.Add(this.groupBox1);
      this.MetaData.Location = new System.Drawing.Point(4, 22);
      this.MetaData.Name = "MetaData";
      this.MetaData.Padding = new Padding(3);
      this.MetaData.Size = new System.Drawing.Size(769, 682);
      this.MetaData.TabIndex = 12;
      this.MetaData.Text = "MetaData";
      this.MetaData.UseVisualStyleBackColor = true;
      // 
      // mdExportGroupBox
      // 
      this.mdExportGroupBox.Controls.Add(this.mdExportDirectoryVal);
      this.mdExportGroupBox.Controls.Add(this.mdExportDirectoryLabel);
      this.mdExportGroupBox.Controls.Add(this.mdSelectExportDirectory);
      this.mdExportGroupBox.Location = new System.Drawing.Point(395, 5);
      this.mdExportGroupBox.Margin = new Padding(3, 2, 3, 2);
      this.mdExportGroupBox.Name = "mdExportGroupBox";
      this.mdExportGroupBox.Padding = new Padding(3, 2, 3, 2);
      this.mdExportGroupBox.Size = new System.Drawing.Size(368, 151);
      this.mdExportGroupBox.TabIndex = 8;
      this.mdExportGroupBox.TabStop = false;
      this.mdExportGroupBox.Text = "Export File Options";
      // 
      // mdExportDirectoryVal
      // 
      this.mdExportDirectoryVal.AutoSize = true;
      this.mdExportDirectoryVal.Location = new System.Drawing.Point(5, 102);
      this.mdExportDirectoryVal.Name = "mdExportDirectoryVal";
      this.mdExportDirectoryVal.Size = new System.Drawing.Size(0, 13);
      this.mdExportDirectoryVal.TabIndex = 6;
      // 
      // mdExportDirectoryLabel
      // 
      this.mdExportDirectoryLabel.AutoSize = true;
      this.mdExportDirectoryLabel.Location = new System.Drawing.Point(5, 78);
      this.mdExportDirectoryLabel.Name = "mdExportDirectoryLabel";
      this.mdExportDirectoryLabel.Size = new System.Drawing.Size(88, 13);
      this.mdExportDirectoryLabel.TabIndex = 5;
      this.mdExportDirectoryLabel.Text = "Export Directory :";
      // 
      // mdSelectExportDirectory
      // 
      this.mdSelectExportDirectory.Location = new System.Drawing.Point(9, 30);
      this.mdSelectExportDirectory.Margin = new Padding(3, 2, 3, 2);
      this.mdSelectExportDirectory.Name = "mdSelectExportDirectory";
      this.mdSelectExportDirectory.Size = new System.Drawing.Size(164, 29);
      this.mdSelectExportDirectory.TabIndex = 4;
      this.mdSelectExportDirectory.Text = "Select Export Directory";
      this.mdSelectExportDirectory.UseVisualStyleBackColor = true;
      this.mdSelectExportDirectory.Click += new System.EventHandler(this.mdSelectExportDirectory_Click);
      // 
      // mdStopExport
      // 
      this.mdStopExport.Enabled = false;
      this.mdStopExport.Location = new System.Drawing.Point(139, 240);
      this.mdStopExport.Name = "mdStopExport";
      this.mdStopExport.Size = new System.Drawing.Size(123, 31);
      this.mdStopExport.TabIndex = 7;
      this.mdStopExport.Text = "Stop Export";
      this.mdStopExport.UseVisualStyleBackColor = true;
      this.mdStopExport.Click += new System.EventHandler(this.mdStopExport_Click);
      // 
      // mdStartExport
      // 
      this.mdStartExport.Location = new System.Drawing.Point(10, 240);
      this.mdStartExport.Name = "mdStartExport";
      this.mdStartExport.Size = new System.Drawing.Size(123, 31);
      this.mdStartExport.TabIndex = 6;
      this.mdStartExport.Text = "Start Export";
      this.mdStartExport.UseVisualStyleBackColor = true;
      this.mdStartExport.Click += new System.EventHandler(this.mdStartExport_Click);
      // 
      // mdSelectedMailboxLable
      // 
      this.mdSelectedMailboxLable.AutoSize = true;
      this.mdSelectedMailboxLable.Location = new System.Drawing.Point(13, 58);
      this.mdSelectedMailboxLable.Name = "mdSelectedMailboxLable";
      this.mdSelectedMailboxLable.Size = new System.Drawing.Size(0, 13);
      this.mdSelectedMailboxLable.TabIndex = 5;
      // 
      // mdSelectSourceMailbox
      // 
      this.mdSelectSourceMailbox.Location = new System.Drawing.Point(9, 21);
      this.mdSelectSourceMailbox.Name = "mdSelectSourceMailbox";
      this.mdSelectSourceMailbox.Size = new System.Drawing.Size(124, 27);
      this.mdSelectSourceMailbox.TabIndex = 3;
      this.mdSelectSourceMailbox.Text = "Select Mailboxs";
      this.mdSelectSourceMailbox.UseVisualStyleBackColor = true;
      this.mdSelectSourceMailbox.Click += new System.EventHandler(this.mdSelectSourceMailbox_Click);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.mdOWAAutoComplete);
      this.groupBox1.Controls.Add(this.mdOWASignature);
      this.groupBox1.Controls.Add(this.mdOutlookAutoComplete);
      this.groupBox1.Location = new System.Drawing.Point(9, 125);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(281, 108);
      this.groupBox1.TabIndex = 4;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "MetaData Settings";
      // 
      // mdOWAAutoComplete
      // 
      this.mdOWAAutoComplete.AutoSize = true;
      this.mdOWAAutoComplete.Location = new System.Drawing.Point(11, 21);
      this.mdOWAAutoComplete.Name = "mdOWAAutoComplete";
      this.mdOWAAutoComplete.Size = new System.Drawing.Size(121, 17);
      this.mdOWAAutoComplete.TabIndex = 0;
      this.mdOWAAutoComplete.Text = "OWA AutoComplete";
      this.mdOWAAutoComplete.UseVisualStyleBackColor = true;
      // 
      // mdOWASignature
      // 
      this.mdOWASignature.AutoSize = true;
      this.mdOWASignature.Location = new System.Drawing.Point(11, 76);
      this.mdOWASignature.Name = "mdOWASignature";
      this.mdOWASignature.Size = new System.Drawing.Size(100, 17);
      this.mdOWASignature.TabIndex = 2;
      this.mdOWASignature.Text = "OWA Signature";
      this.mdOWASignature.UseVisualStyleBackColor = true;
      // 
      // mdOutlookAutoComplete
      // 
      this.mdOutlookAutoComplete.AutoSize = true;
      this.mdOutlookAutoComplete.Location = new System.Drawing.Point(11, 48);
      this.mdOutlookAutoComplete.Name = "mdOutlookAutoComplete";
      this.mdOutlookAutoComplete.Size = new System.Drawing.Size(132, 17);
      this.mdOutlookAutoComplete.TabIndex = 1;
      this.mdOutlookAutoComplete.Text = "Outlook AutoComplete";
      this.mdOutlookAutoComplete.UseVisualStyleBackColor = true;
      // 
      // ImportSelect
      // 
      this.ImportSelect.BackColor = System.Drawing.Color.White;
      this.ImportSelect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.ImportSelect.Controls.Add(this.isDataGrid);
      this.ImportSelect.Controls.Add(this.isRemoveFromQueue);
      this.ImportSelect.Controls.Add(this.isAddToQueue);
      this.ImportSelect.Controls.Add(this.groupBox21);
      this.ImportSelect.Controls.Add(this.groupBox5);
      this.ImportSelect.Controls.Add(this.isDetailsGroup);
      this.ImportSelect.Controls.Add(this.isImportSource);
      this.ImportSelect.Location = new System.Drawing.Point(4, 22);
      this.ImportSelect.Name = "ImportSelect";
      this.ImportSelect.Padding = new Padding(3);
      this.ImportSelect.Size = new System.Drawing.Size(769, 682);
      this.ImportSelect.TabIndex = 13;
      this.ImportSelect.Text = "ImportSelect";
      this.ImportSelect.Click += new System.EventHandler(this.ImportSelect_Click);
      // 
      // isDataGrid
      // 
      this.isDataGrid.AllowUserToAddRows = false;
      this.isDataGrid.AllowUserToDeleteRows = false;
      this.isDataGrid.BackgroundColor = System.Drawing.Color.White;
      this.isDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.isDataGrid.GridColor = System.Drawing.Color.White;
      this.isDataGrid.Location = new System.Drawing.Point(10, 506);
      this.isDataGrid.Name = "isDataGrid";
      this.isDataGrid.ReadOnly = true;
      this.isDataGrid.RowHeadersVisible = false;
      this.isDataGrid.RowTemplate.Height = 24;
      this.isDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.isDataGrid.Size = new System.Drawing.Size(751, 165);
      this.isDataGrid.TabIndex = 13;
      // 
      // isRemoveFromQueue
      // 
      this.isRemoveFromQueue.BackColor = System.Drawing.Color.Gainsboro;
      this.isRemoveFromQueue.Location = new System.Drawing.Point(167, 473);
      this.isRemoveFromQueue.Margin = new Padding(3, 2, 3, 2);
      this.isRemoveFromQueue.Name = "isRemoveFromQueue";
      this.isRemoveFromQueue.Size = new System.Drawing.Size(151, 28);
      this.isRemoveFromQueue.TabIndex = 12;
      this.isRemoveFromQueue.Text = "Remove from Queue";
      this.isRemoveFromQueue.UseVisualStyleBackColor = false;
      this.isRemoveFromQueue.Click += new System.EventHandler(this.isRemoveFromQueue_Click);
      // 
      // isAddToQueue
      // 
      this.isAddToQueue.BackColor = System.Drawing.Color.Gainsboro;
      this.isAddToQueue.Location = new System.Drawing.Point(10, 473);
      this.isAddToQueue.Margin = new Padding(3, 2, 3, 2);
      this.isAddToQueue.Name = "isAddToQueue";
      this.isAddToQueue.Size = new System.Drawing.Size(151, 28);
      this.isAddToQueue.TabIndex = 11;
      this.isAddToQueue.Text = "Add to Import Queue";
      this.isAddToQueue.UseVisualStyleBackColor = false;
      this.isAddToQueue.Click += new System.EventHandler(this.isAddToQueue_Click);
      // 
      // groupBox21
      // 
      this.groupBox21.Controls.Add(this.isMailboxNameValue);
      this.groupBox21.Controls.Add(this.label32);
      this.groupBox21.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.groupBox21.Location = new System.Drawing.Point(2, 406);
      this.groupBox21.Name = "groupBox21";
      this.groupBox21.Size = new System.Drawing.Size(764, 62);
      this.groupBox21.TabIndex = 3;
      this.groupBox21.TabStop = false;
      this.groupBox21.Text = "Destination Details";
      // 
      // isMailboxNameValue
      // 
      this.isMailboxNameValue.AutoSize = true;
      this.isMailboxNameValue.Location = new System.Drawing.Point(135, 23);
      this.isMailboxNameValue.Name = "isMailboxNameValue";
      this.isMailboxNameValue.Size = new System.Drawing.Size(0, 17);
      this.isMailboxNameValue.TabIndex = 1;
      // 
      // label32
      // 
      this.label32.AutoSize = true;
      this.label32.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    }
  }
}
