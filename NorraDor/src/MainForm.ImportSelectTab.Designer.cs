using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.DirectoryServices;
using System.IO;
using System.Security;
using System.Security.Principal;
using Microsoft.Exchange.WebServices.Data;


using NorraDor.Utilities;

using ProfMan;





using DataTable = System.Data.DataTable;
using System.Windows.Automation;


using System.IO.Compression;


using NorraDor.Custom_Objects;

using System.Collections.Concurrent;

namespace NorraDor
{
    partial class MainForm
    {
        private void InitializeComponentPart5()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.label32.Location = new System.Drawing.Point(8, 23);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(108, 17);
            this.label32.TabIndex = 0;
            this.label32.Text = "Mailbox Name : ";
            this.groupBox5.Controls.Add(this.isImportOptions);
            this.groupBox5.Controls.Add(this.label35);
            this.groupBox5.Controls.Add(this.isTargetFolder);
            this.groupBox5.Controls.Add(this.label34);
            this.groupBox5.Controls.Add(this.isTargetStore);
            this.groupBox5.Controls.Add(this.isSelectDestination);
            this.groupBox5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox5.Location = new System.Drawing.Point(3, 293);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(763, 107);
            this.groupBox5.TabIndex = 2;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Import Destination";
            // 
            // isImportOptions
            // 
            this.isImportOptions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isImportOptions.Image = global::NorraDor.Properties.Resources.ImportOptions26;
            this.isImportOptions.Location = new System.Drawing.Point(534, 71);
            this.isImportOptions.Name = "isImportOptions";
            this.isImportOptions.Size = new System.Drawing.Size(220, 30);
            this.isImportOptions.TabIndex = 5;
            this.isImportOptions.TabStop = false;
            this.isImportOptions.Click += new System.EventHandler(this.isImportOptions_Click);
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label35.Location = new System.Drawing.Point(334, 44);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(157, 17);
            this.label35.TabIndex = 4;
            this.label35.Text = "Destination Root Folder";
            // 
            // isTargetFolder
            // 
            this.isTargetFolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isTargetFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isTargetFolder.LeftSideLable = "Root ";
            this.isTargetFolder.LeftToggle = false;
            this.isTargetFolder.Location = new System.Drawing.Point(535, 41);
            this.isTargetFolder.MaximumSize = new System.Drawing.Size(220, 25);
            this.isTargetFolder.MinimumSize = new System.Drawing.Size(220, 25);
            this.isTargetFolder.Name = "isTargetFolder";
            this.isTargetFolder.RightSideLable = "PST Name";
            this.isTargetFolder.RightToggle = false;
            this.isTargetFolder.Size = new System.Drawing.Size(220, 25);
            this.isTargetFolder.TabIndex = 3;
            this.isTargetFolder.Load += new System.EventHandler(this.isTargetFolder_Load);
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label34.Location = new System.Drawing.Point(381, 16);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(117, 17);
            this.label34.TabIndex = 2;
            this.label34.Text = "Destination Store";
            // 
            // isTargetStore
            // 
            this.isTargetStore.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isTargetStore.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isTargetStore.LeftSideLable = "Mailbox";
            this.isTargetStore.LeftToggle = false;
            this.isTargetStore.Location = new System.Drawing.Point(535, 14);
            this.isTargetStore.MaximumSize = new System.Drawing.Size(220, 25);
            this.isTargetStore.MinimumSize = new System.Drawing.Size(220, 25);
            this.isTargetStore.Name = "isTargetStore";
            this.isTargetStore.RightSideLable = "Archive";
            this.isTargetStore.RightToggle = false;
            this.isTargetStore.Size = new System.Drawing.Size(220, 25);
            this.isTargetStore.TabIndex = 1;
            this.isTargetStore.Load += new System.EventHandler(this.isTargetStore_Load);
            // 
            // isSelectDestination
            // 
            this.isSelectDestination.BackColor = System.Drawing.Color.Gainsboro;
            this.isSelectDestination.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isSelectDestination.Location = new System.Drawing.Point(6, 26);
            this.isSelectDestination.Name = "isSelectDestination";
            this.isSelectDestination.Size = new System.Drawing.Size(102, 30);
            this.isSelectDestination.TabIndex = 0;
            this.isSelectDestination.Text = "Select";
            this.isSelectDestination.UseVisualStyleBackColor = false;
            this.isSelectDestination.Click += new System.EventHandler(this.isSelectDestination_Click);
            // 
            // isDetailsGroup
            // 
            this.isDetailsGroup.Controls.Add(this.pstImportDetailsPanel);
            this.isDetailsGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isDetailsGroup.Location = new System.Drawing.Point(5, 153);
            this.isDetailsGroup.Name = "isDetailsGroup";
            this.isDetailsGroup.Size = new System.Drawing.Size(761, 134);
            this.isDetailsGroup.TabIndex = 1;
            this.isDetailsGroup.TabStop = false;
            this.isDetailsGroup.Text = "Source Details";
            // 
            // pstImportDetailsPanel
            // 
            this.pstImportDetailsPanel.Controls.Add(this.pstItemNumberValue);
            this.pstImportDetailsPanel.Controls.Add(this.pstFolderNumberValue);
            this.pstImportDetailsPanel.Controls.Add(this.pstNumbItems);
            this.pstImportDetailsPanel.Controls.Add(this.pstNumbFolders);
            this.pstImportDetailsPanel.Controls.Add(this.pstFileSizeValue);
            this.pstImportDetailsPanel.Controls.Add(this.pstFileNamelable);
            this.pstImportDetailsPanel.Controls.Add(this.pstFileSizeLable);
            this.pstImportDetailsPanel.Controls.Add(this.pstFileNameVal);
            this.pstImportDetailsPanel.Controls.Add(this.pstImpTypeVal);
            this.pstImportDetailsPanel.Controls.Add(this.pstImpType);
            this.pstImportDetailsPanel.Location = new System.Drawing.Point(-3, 27);
            this.pstImportDetailsPanel.Name = "pstImportDetailsPanel";
            this.pstImportDetailsPanel.Size = new System.Drawing.Size(755, 99);
            this.pstImportDetailsPanel.TabIndex = 0;
            this.pstImportDetailsPanel.Visible = false;
            this.pstImportDetailsPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.pstImportDetailsPanel_Paint);
            // 
            // pstItemNumberValue
            // 
            this.pstItemNumberValue.AutoSize = true;
            this.pstItemNumberValue.Location = new System.Drawing.Point(603, 37);
            this.pstItemNumberValue.Name = "pstItemNumberValue";
            this.pstItemNumberValue.Size = new System.Drawing.Size(0, 17);
            this.pstItemNumberValue.TabIndex = 5;
            // 
            // pstFolderNumberValue
            // 
            this.pstFolderNumberValue.AutoSize = true;
            this.pstFolderNumberValue.Location = new System.Drawing.Point(603, 7);
            this.pstFolderNumberValue.Name = "pstFolderNumberValue";
            this.pstFolderNumberValue.Size = new System.Drawing.Size(0, 17);
            this.pstFolderNumberValue.TabIndex = 5;
            // 
            // pstNumbItems
            // 
            this.pstNumbItems.AutoSize = true;
            this.pstNumbItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstNumbItems.Location = new System.Drawing.Point(397, 37);
            this.pstNumbItems.Name = "pstNumbItems";
            this.pstNumbItems.Size = new System.Drawing.Size(167, 17);
            this.pstNumbItems.TabIndex = 4;
            this.pstNumbItems.Text = "Total Number of Items    :";
            // 
            // pstNumbFolders
            // 
            this.pstNumbFolders.AutoSize = true;
            this.pstNumbFolders.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstNumbFolders.Location = new System.Drawing.Point(397, 7);
            this.pstNumbFolders.Name = "pstNumbFolders";
            this.pstNumbFolders.Size = new System.Drawing.Size(169, 17);
            this.pstNumbFolders.TabIndex = 4;
            this.pstNumbFolders.Text = "Total Number of Folders :";
            // 
            // pstFileSizeValue
            // 
            this.pstFileSizeValue.AutoSize = true;
            this.pstFileSizeValue.Location = new System.Drawing.Point(115, 37);
            this.pstFileSizeValue.Name = "pstFileSizeValue";
            this.pstFileSizeValue.Size = new System.Drawing.Size(0, 17);
            this.pstFileSizeValue.TabIndex = 3;
            // 
            // pstFileNamelable
            // 
            this.pstFileNamelable.AutoSize = true;
            this.pstFileNamelable.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstFileNamelable.Location = new System.Drawing.Point(8, 67);
            this.pstFileNamelable.Name = "pstFileNamelable";
            this.pstFileNamelable.Size = new System.Drawing.Size(87, 17);
            this.pstFileNamelable.TabIndex = 2;
            this.pstFileNamelable.Text = "File Name   :";
            // 
            // pstFileSizeLable
            // 
            this.pstFileSizeLable.AutoSize = true;
            this.pstFileSizeLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstFileSizeLable.Location = new System.Drawing.Point(9, 37);
            this.pstFileSizeLable.Name = "pstFileSizeLable";
            this.pstFileSizeLable.Size = new System.Drawing.Size(85, 17);
            this.pstFileSizeLable.TabIndex = 2;
            this.pstFileSizeLable.Text = "File Size     :";
            // 
            // pstFileNameVal
            // 
            this.pstFileNameVal.AutoSize = true;
            this.pstFileNameVal.Location = new System.Drawing.Point(113, 67);
            this.pstFileNameVal.Name = "pstFileNameVal";
            this.pstFileNameVal.Size = new System.Drawing.Size(0, 17);
            this.pstFileNameVal.TabIndex = 1;
            // 
            // pstImpTypeVal
            // 
            this.pstImpTypeVal.AutoSize = true;
            this.pstImpTypeVal.Location = new System.Drawing.Point(115, 7);
            this.pstImpTypeVal.Name = "pstImpTypeVal";
            this.pstImpTypeVal.Size = new System.Drawing.Size(69, 17);
            this.pstImpTypeVal.TabIndex = 1;
            this.pstImpTypeVal.Text = "PST File";
            // 
            // pstImpType
            // 
            this.pstImpType.AutoSize = true;
            this.pstImpType.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstImpType.Location = new System.Drawing.Point(8, 7);
            this.pstImpType.Name = "pstImpType";
            this.pstImpType.Size = new System.Drawing.Size(95, 17);
            this.pstImpType.TabIndex = 0;
            this.pstImpType.Text = "Import Type : ";
            // 
            // isImportSource
            // 
            this.isImportSource.Controls.Add(this.pictureBox3);
            this.isImportSource.Controls.Add(this.isSkipDeleteItems);
            this.isImportSource.Controls.Add(this.isExcludeFolderDoubleButton);
            this.isImportSource.Controls.Add(this.isFolderFilterDoubleButton);
            this.isImportSource.Controls.Add(this.isHistory);
            this.isImportSource.Controls.Add(this.isCSVImportButton);
            this.isImportSource.Controls.Add(this.isExcludeFolders);
            this.isImportSource.Controls.Add(this.label36);
            this.isImportSource.Controls.Add(this.label33);
            this.isImportSource.Controls.Add(this.folderFilterLable);
            this.isImportSource.Controls.Add(this.isFolderFiltering);
            this.isImportSource.Controls.Add(this.isSelectSource);
            this.isImportSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isImportSource.Location = new System.Drawing.Point(3, 6);
            this.isImportSource.Name = "isImportSource";
            this.isImportSource.Size = new System.Drawing.Size(763, 92);
            this.isImportSource.TabIndex = 0;
            this.isImportSource.TabStop = false;
            this.isImportSource.Text = "Import Source";
            // 
            // isSkipDeleteItems
            // 
            this.isSkipDeleteItems.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.isSkipDeleteItems.ColorToggleOn = new System.Drawing.Color();
            this.isSkipDeleteItems.ForeColor = System.Drawing.Color.White;
            this.isSkipDeleteItems.Location = new System.Drawing.Point(440, 66);
            this.isSkipDeleteItems.MaximumSize = new System.Drawing.Size(80, 20);
            this.isSkipDeleteItems.MinimumSize = new System.Drawing.Size(80, 20);
            this.isSkipDeleteItems.Name = "isSkipDeleteItems";
            this.isSkipDeleteItems.Size = new System.Drawing.Size(80, 20);
            this.isSkipDeleteItems.Status = NorraDor.Custom_Objects.ToggleSwitch.SwitchStatus.Off;
            this.isSkipDeleteItems.TabIndex = 8;
            this.isSkipDeleteItems.Load += new System.EventHandler(this.isSkipDeleteItems_Load_2);
            // 
            // isExcludeFolderDoubleButton
            // 
            this.isExcludeFolderDoubleButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isExcludeFolderDoubleButton.Enabled = false;
            this.isExcludeFolderDoubleButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isExcludeFolderDoubleButton.LeftSideLable = "Static List";
            this.isExcludeFolderDoubleButton.LeftToggle = false;
            this.isExcludeFolderDoubleButton.Location = new System.Drawing.Point(535, 40);
            this.isExcludeFolderDoubleButton.MaximumSize = new System.Drawing.Size(220, 25);
            this.isExcludeFolderDoubleButton.MinimumSize = new System.Drawing.Size(220, 25);
            this.isExcludeFolderDoubleButton.Name = "isExcludeFolderDoubleButton";
            this.isExcludeFolderDoubleButton.RightSideLable = "From PST";
            this.isExcludeFolderDoubleButton.RightToggle = false;
            this.isExcludeFolderDoubleButton.Size = new System.Drawing.Size(220, 25);
            this.isExcludeFolderDoubleButton.TabIndex = 7;
            this.isExcludeFolderDoubleButton.Load += new System.EventHandler(this.isExcludeFolderDoubleButton_Load);
            // 
            // isFolderFilterDoubleButton
            // 
            this.isFolderFilterDoubleButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isFolderFilterDoubleButton.Enabled = false;
            this.isFolderFilterDoubleButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isFolderFilterDoubleButton.LeftSideLable = "Static List";
            this.isFolderFilterDoubleButton.LeftToggle = false;
            this.isFolderFilterDoubleButton.Location = new System.Drawing.Point(535, 13);
            this.isFolderFilterDoubleButton.MaximumSize = new System.Drawing.Size(220, 25);
            this.isFolderFilterDoubleButton.MinimumSize = new System.Drawing.Size(220, 25);
            this.isFolderFilterDoubleButton.Name = "isFolderFilterDoubleButton";
            this.isFolderFilterDoubleButton.RightSideLable = "From PST";
            this.isFolderFilterDoubleButton.RightToggle = false;
            this.isFolderFilterDoubleButton.Size = new System.Drawing.Size(220, 25);
            this.isFolderFilterDoubleButton.TabIndex = 7;
            this.isFolderFilterDoubleButton.Load += new System.EventHandler(this.isFolderFilterDoubleButton_Load);
            // 
            // isHistory
            // 
            this.isHistory.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isHistory.Image = global::NorraDor.Properties.Resources.HistoryIcon38;
            this.isHistory.Location = new System.Drawing.Point(179, 23);
            this.isHistory.Name = "isHistory";
            this.isHistory.Size = new System.Drawing.Size(50, 40);
            this.isHistory.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.isHistory.TabIndex = 6;
            this.isHistory.TabStop = false;
            this.isHistory.Click += new System.EventHandler(this.isHistory_Click);
            // 
            // isCSVImportButton
            // 
            this.isCSVImportButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isCSVImportButton.Image = global::NorraDor.Properties.Resources.csvIcon40;
            this.isCSVImportButton.Location = new System.Drawing.Point(133, 23);
            this.isCSVImportButton.Name = "isCSVImportButton";
            this.isCSVImportButton.Size = new System.Drawing.Size(40, 40);
            this.isCSVImportButton.TabIndex = 5;
            this.isCSVImportButton.TabStop = false;
            this.isCSVImportButton.Click += new System.EventHandler(this.isCSVImportButton_Click);
            // 
            // isExcludeFolders
            // 
            this.isExcludeFolders.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.isExcludeFolders.ColorToggleOn = new System.Drawing.Color();
            this.isExcludeFolders.ForeColor = System.Drawing.Color.White;
            this.isExcludeFolders.Location = new System.Drawing.Point(440, 42);
            this.isExcludeFolders.MaximumSize = new System.Drawing.Size(80, 20);
            this.isExcludeFolders.MinimumSize = new System.Drawing.Size(80, 20);
            this.isExcludeFolders.Name = "isExcludeFolders";
            this.isExcludeFolders.Size = new System.Drawing.Size(80, 20);
            this.isExcludeFolders.Status = NorraDor.Custom_Objects.ToggleSwitch.SwitchStatus.Off;
            this.isExcludeFolders.TabIndex = 4;
            this.isExcludeFolders.Load += new System.EventHandler(this.isExcludeFolders_Load);
            // 
            // label36
            // 
            this.label36.AutoSize = true;
            this.label36.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label36.Location = new System.Drawing.Point(307, 67);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(110, 15);
            this.label36.TabIndex = 3;
            this.label36.Text = "Skip Deleted Items";
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label33.Location = new System.Drawing.Point(324, 43);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(95, 15);
            this.label33.TabIndex = 3;
            this.label33.Text = "Exclude Folders";
            // 
            // folderFilterLable
            // 
            this.folderFilterLable.AutoSize = true;
            this.folderFilterLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.folderFilterLable.Location = new System.Drawing.Point(330, 17);
            this.folderFilterLable.Name = "folderFilterLable";
            this.folderFilterLable.Size = new System.Drawing.Size(89, 15);
            this.folderFilterLable.TabIndex = 3;
            this.folderFilterLable.Text = "Folder Filtering";
            // 
            // isFolderFiltering
            // 
            this.isFolderFiltering.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.isFolderFiltering.ColorToggleOn = new System.Drawing.Color();
            this.isFolderFiltering.ForeColor = System.Drawing.Color.White;
            this.isFolderFiltering.Location = new System.Drawing.Point(440, 16);
            this.isFolderFiltering.MaximumSize = new System.Drawing.Size(80, 20);
            this.isFolderFiltering.MinimumSize = new System.Drawing.Size(80, 20);
            this.isFolderFiltering.Name = "isFolderFiltering";
            this.isFolderFiltering.Size = new System.Drawing.Size(80, 20);
            this.isFolderFiltering.Status = NorraDor.Custom_Objects.ToggleSwitch.SwitchStatus.Off;
            this.isFolderFiltering.TabIndex = 2;
            this.isFolderFiltering.Load += new System.EventHandler(this.isFolderFiltering_Load);
            // 
            // isSelectSource
            // 
            this.isSelectSource.BackColor = System.Drawing.Color.Gainsboro;
            this.isSelectSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.isSelectSource.Location = new System.Drawing.Point(7, 27);
            this.isSelectSource.Name = "isSelectSource";
            this.isSelectSource.Size = new System.Drawing.Size(102, 30);
            this.isSelectSource.TabIndex = 0;
            this.isSelectSource.Text = "Select";
            this.isSelectSource.UseVisualStyleBackColor = false;
            this.isSelectSource.Click += new System.EventHandler(this.isSelectSource_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(775, 757);
            this.Controls.Add(this.PauseButton);
            this.Controls.Add(this.wizardPages1);
            this.Controls.Add(this.NextButton);
            this.Controls.Add(this.BackButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(795, 800);
            this.MinimumSize = new System.Drawing.Size(795, 800);
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pridavex Exchange Migrator (4.0) ";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_Closing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_Closed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportQueue2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.csvExportHelp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CSVImportHelp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.wizardPages1.ResumeLayout(false);
            this.HomePage1.ResumeLayout(false);
            this.HomePage1.PerformLayout();
            this.DestinationOptions.ResumeLayout(false);
            this.DestinationOptions.PerformLayout();
            this.MigrationOptionsGroupBox.ResumeLayout(false);
            this.MigrationOptionsGroupBox.PerformLayout();
            this.AuthenticationTab.ResumeLayout(false);
            this.AuthenticationTab.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.prvTntbox.ResumeLayout(false);
            this.prvTntbox.PerformLayout();
            this.authTabGroupBox.ResumeLayout(false);
            this.authTabGroupBox.PerformLayout();
            this.pfOptions.ResumeLayout(false);
            this.pfOptions.PerformLayout();
            this.groupBox22.ResumeLayout(false);
            this.groupBox22.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pfoLimitNum)).EndInit();
            this.ProcessingPage.ResumeLayout(false);
            this.RateBox.ResumeLayout(false);
            this.RateBox.PerformLayout();
            this.groupBox18.ResumeLayout(false);
            this.groupBox18.PerformLayout();
            this.ImportQueueBox.ResumeLayout(false);
            this.ImportQueueBox.PerformLayout();
            this.ErrorGroup.ResumeLayout(false);
            this.ErrorGroup.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.ImportStreamBox.ResumeLayout(false);
            this.PSTQueueGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid2)).EndInit();
            this.finishedTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ImportFinishedGrid)).EndInit();
            this.SourceAuthentication.ResumeLayout(false);
            this.PostMigGroup.ResumeLayout(false);
            this.PostMigGroup.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.ExportTab.ResumeLayout(false);
            this.ExportTab.PerformLayout();
            this.ExportNotifications.ResumeLayout(false);
            this.ExportNotifications.PerformLayout();
            this.PFExportGroupOptions.ResumeLayout(false);
            this.PFExportGroupOptions.PerformLayout();
            this.FolderFilterExportGroup.ResumeLayout(false);
            this.FolderFilterExportGroup.PerformLayout();
            this.ExportQueueGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ExportQueueGrid)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitPoint)).EndInit();
            this.SourceExportOptionsGroups.ResumeLayout(false);
            this.SourceExportOptionsGroups.PerformLayout();
            this.FilterTab.ResumeLayout(false);
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SizeFilterNumber)).EndInit();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.FilterGroup.ResumeLayout(false);
            this.groupBox16.ResumeLayout(false);
            this.groupBox16.PerformLayout();
            this.SrcTennant.ResumeLayout(false);
            this.groupBox17.ResumeLayout(false);
            this.groupBox17.PerformLayout();
            this.SourceOnPremExchange2010.ResumeLayout(false);
            this.SourceServerGroup.ResumeLayout(false);
            this.SourceServerGroup.PerformLayout();
            this.groupBox20.ResumeLayout(false);
            this.groupBox20.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.PublicFolderFrom.ResumeLayout(false);
            this.pfrMailEnabledMigrate.ResumeLayout(false);
            this.pfrMailEnabledMigrate.PerformLayout();
            this.MailEnabledFolderReport.ResumeLayout(false);
            this.MailEnabledFolderReport.PerformLayout();
            this.groupBox25.ResumeLayout(false);
            this.PFStage2Group.ResumeLayout(false);
            this.groupBox23.ResumeLayout(false);
            this.groupBox23.PerformLayout();
            this.groupBox24.ResumeLayout(false);
            this.groupBox24.PerformLayout();
            this.pfSyncfirstGroup.ResumeLayout(false);
            this.pfSyncfirstGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pfSyncFirstItemsNumber)).EndInit();
            this.groupBox27.ResumeLayout(false);
            this.groupBox27.PerformLayout();
            this.groupBox26.ResumeLayout(false);
            this.groupBox26.PerformLayout();
            this.FromPSTTab.ResumeLayout(false);
            this.FromPSTTab.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ioMaxMessageSize)).EndInit();
            this.dupDetect.ResumeLayout(false);
            this.dupDetect.PerformLayout();
            this.FolderFilterGroupBox.ResumeLayout(false);
            this.FolderFilterGroupBox.PerformLayout();
            this.emNotifications.ResumeLayout(false);
            this.emNotifications.PerformLayout();
            this.groupBox19.ResumeLayout(false);
            this.groupBox19.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pstImportGrid3)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.BatchSizeNumeric)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxthreadBatch)).EndInit();
            this.gbDestinationOptions.ResumeLayout(false);
            this.gbDestinationOptions.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.DestinationRootOption.ResumeLayout(false);
            this.DestinationRootOption.PerformLayout();
            this.DestinArchMbBox.ResumeLayout(false);
            this.DestinArchMbBox.PerformLayout();
            this.ImportDetailsGroup.ResumeLayout(false);
            this.ImportDetailsGroup.PerformLayout();
            this.SourceOptionGroup.ResumeLayout(false);
            this.adrWrite.ResumeLayout(false);
            this.adrWrite.PerformLayout();
            this.ROHOptions.ResumeLayout(false);
            this.ROHOptions.PerformLayout();
            this.FolderPermsGroup.ResumeLayout(false);
            this.FolderPermsGroup.PerformLayout();
            this.eDiscoveryTab.ResumeLayout(false);
            this.eDiscoveryPreviewGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eDiscPreviewView)).EndInit();
            this.eDiscoKeywordGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eDiscKeyWordStatsGView)).EndInit();
            this.srcMailboxGroup.ResumeLayout(false);
            this.srcMailboxGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eDiscPreviewItemsPageCount)).EndInit();
            this.MetaData.ResumeLayout(false);
            this.MetaData.PerformLayout();
            this.mdExportGroupBox.ResumeLayout(false);
            this.mdExportGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ImportSelect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.isDataGrid)).EndInit();
            this.groupBox21.ResumeLayout(false);
            this.groupBox21.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isImportOptions)).EndInit();
            this.isDetailsGroup.ResumeLayout(false);
            this.pstImportDetailsPanel.ResumeLayout(false);
            this.pstImportDetailsPanel.PerformLayout();
            this.isImportSource.ResumeLayout(false);
            this.isImportSource.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.isCSVImportButton)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
