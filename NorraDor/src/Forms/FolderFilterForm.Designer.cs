namespace NorraDor.Forms
{
    partial class FolderFilterForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderFilterForm));
            this.fldLable = new System.Windows.Forms.Label();
            this.NewEntryBox = new System.Windows.Forms.TextBox();
            this.AddFldPath = new System.Windows.Forms.Button();
            this.RemoveFldPath = new System.Windows.Forms.Button();
            this.fpGrid = new System.Windows.Forms.DataGridView();
            this.SaveAndClose = new System.Windows.Forms.Button();
            this.SubFolderSelect = new System.Windows.Forms.Label();
            this.ffSubFolderToggle = new NorraDor.Custom_Objects.ToggleSwitch();
            ((System.ComponentModel.ISupportInitialize)(this.fpGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // fldLable
            // 
            this.fldLable.AutoSize = true;
            this.fldLable.Location = new System.Drawing.Point(13, 27);
            this.fldLable.Name = "fldLable";
            this.fldLable.Size = new System.Drawing.Size(175, 17);
            this.fldLable.TabIndex = 0;
            this.fldLable.Text = "FolderPath (eg \\Inbox\\test)";
            // 
            // NewEntryBox
            // 
            this.NewEntryBox.Location = new System.Drawing.Point(194, 27);
            this.NewEntryBox.Name = "NewEntryBox";
            this.NewEntryBox.Size = new System.Drawing.Size(797, 22);
            this.NewEntryBox.TabIndex = 1;
            // 
            // AddFldPath
            // 
            this.AddFldPath.Location = new System.Drawing.Point(16, 68);
            this.AddFldPath.Name = "AddFldPath";
            this.AddFldPath.Size = new System.Drawing.Size(161, 30);
            this.AddFldPath.TabIndex = 2;
            this.AddFldPath.Text = "Add Folder Path";
            this.AddFldPath.UseVisualStyleBackColor = true;
            this.AddFldPath.Click += new System.EventHandler(this.AddFldPath_Click);
            // 
            // RemoveFldPath
            // 
            this.RemoveFldPath.Location = new System.Drawing.Point(183, 68);
            this.RemoveFldPath.Name = "RemoveFldPath";
            this.RemoveFldPath.Size = new System.Drawing.Size(161, 30);
            this.RemoveFldPath.TabIndex = 2;
            this.RemoveFldPath.Text = "Remove Folder Path";
            this.RemoveFldPath.UseVisualStyleBackColor = true;
            this.RemoveFldPath.Click += new System.EventHandler(this.RemoveFldPath_Click);
            // 
            // fpGrid
            // 
            this.fpGrid.AllowUserToAddRows = false;
            this.fpGrid.AllowUserToDeleteRows = false;
            this.fpGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.fpGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fpGrid.ColumnHeadersVisible = false;
            this.fpGrid.Location = new System.Drawing.Point(16, 104);
            this.fpGrid.Name = "fpGrid";
            this.fpGrid.RowHeadersVisible = false;
            this.fpGrid.RowTemplate.Height = 24;
            this.fpGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.fpGrid.Size = new System.Drawing.Size(975, 321);
            this.fpGrid.TabIndex = 3;
            // 
            // SaveAndClose
            // 
            this.SaveAndClose.Location = new System.Drawing.Point(16, 434);
            this.SaveAndClose.Name = "SaveAndClose";
            this.SaveAndClose.Size = new System.Drawing.Size(161, 30);
            this.SaveAndClose.TabIndex = 4;
            this.SaveAndClose.Text = "Save and Close";
            this.SaveAndClose.UseVisualStyleBackColor = true;
            this.SaveAndClose.Click += new System.EventHandler(this.SaveAndClose_Click);
            // 
            // SubFolderSelect
            // 
            this.SubFolderSelect.AutoSize = true;
            this.SubFolderSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubFolderSelect.Location = new System.Drawing.Point(280, 438);
            this.SubFolderSelect.Name = "SubFolderSelect";
            this.SubFolderSelect.Size = new System.Drawing.Size(335, 20);
            this.SubFolderSelect.TabIndex = 5;
            this.SubFolderSelect.Text = "Include Subfolders of Selected Folders";
            // 
            // ffSubFolderToggle
            // 
            this.ffSubFolderToggle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ffSubFolderToggle.ColorToggleOn = System.Drawing.Color.Empty;
            this.ffSubFolderToggle.ForeColor = System.Drawing.Color.White;
            this.ffSubFolderToggle.Location = new System.Drawing.Point(194, 439);
            this.ffSubFolderToggle.MaximumSize = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.MinimumSize = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.Name = "ffSubFolderToggle";
            this.ffSubFolderToggle.Size = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.Status = NorraDor.Custom_Objects.ToggleSwitch.SwitchStatus.On;
            this.ffSubFolderToggle.TabIndex = 6;
            this.ffSubFolderToggle.Load += new System.EventHandler(this.ffSubFolderToggle_Load);
            // 
            // FolderFilterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 469);
            this.Controls.Add(this.ffSubFolderToggle);
            this.Controls.Add(this.SubFolderSelect);
            this.Controls.Add(this.SaveAndClose);
            this.Controls.Add(this.fpGrid);
            this.Controls.Add(this.RemoveFldPath);
            this.Controls.Add(this.AddFldPath);
            this.Controls.Add(this.NewEntryBox);
            this.Controls.Add(this.fldLable);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FolderFilterForm";
            this.Text = "Select Folder Filter";
            this.Load += new System.EventHandler(this.FolderFilter_Load);
            ((System.ComponentModel.ISupportInitialize)(this.fpGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label fldLable;
        private System.Windows.Forms.TextBox NewEntryBox;
        private System.Windows.Forms.Button AddFldPath;
        private System.Windows.Forms.Button RemoveFldPath;
        private System.Windows.Forms.DataGridView fpGrid;
        private System.Windows.Forms.Button SaveAndClose;
        private System.Windows.Forms.Label SubFolderSelect;
        private NorraDor.Custom_Objects.ToggleSwitch ffSubFolderToggle;
    }
}
