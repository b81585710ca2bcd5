namespace NorraDor.Forms
{
    partial class FormFilterTreeView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormFilterTreeView));
            this.folderTreeView = new System.Windows.Forms.TreeView();
            this.FldTreeViewSaveAndClose = new System.Windows.Forms.Button();
            this.SubFolderSelect = new System.Windows.Forms.Label();
            this.ffSubFolderToggle = new NorraDor.Custom_Objects.ToggleSwitch();
            this.SuspendLayout();
            // 
            // folderTreeView
            // 
            this.folderTreeView.CheckBoxes = true;
            this.folderTreeView.Location = new System.Drawing.Point(13, 13);
            this.folderTreeView.Name = "folderTreeView";
            this.folderTreeView.Size = new System.Drawing.Size(1142, 635);
            this.folderTreeView.TabIndex = 0;
            // 
            // FldTreeViewSaveAndClose
            // 
            this.FldTreeViewSaveAndClose.Location = new System.Drawing.Point(13, 655);
            this.FldTreeViewSaveAndClose.Name = "FldTreeViewSaveAndClose";
            this.FldTreeViewSaveAndClose.Size = new System.Drawing.Size(161, 30);
            this.FldTreeViewSaveAndClose.TabIndex = 1;
            this.FldTreeViewSaveAndClose.Text = "Save And Close ";
            this.FldTreeViewSaveAndClose.UseVisualStyleBackColor = true;
            this.FldTreeViewSaveAndClose.Click += new System.EventHandler(this.FldTreeViewSaveAndClose_Click);
            // 
            // SubFolderSelect
            // 
            this.SubFolderSelect.AutoSize = true;
            this.SubFolderSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubFolderSelect.Location = new System.Drawing.Point(286, 661);
            this.SubFolderSelect.Name = "SubFolderSelect";
            this.SubFolderSelect.Size = new System.Drawing.Size(335, 20);
            this.SubFolderSelect.TabIndex = 3;
            this.SubFolderSelect.Text = "Include Subfolders of Selected Folders";
            // 
            // ffSubFolderToggle
            // 
            this.ffSubFolderToggle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ffSubFolderToggle.ColorToggleOn = System.Drawing.Color.Empty;
            this.ffSubFolderToggle.ForeColor = System.Drawing.Color.White;
            this.ffSubFolderToggle.Location = new System.Drawing.Point(200, 661);
            this.ffSubFolderToggle.MaximumSize = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.MinimumSize = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.Name = "ffSubFolderToggle";
            this.ffSubFolderToggle.Size = new System.Drawing.Size(80, 20);
            this.ffSubFolderToggle.Status = NorraDor.Custom_Objects.ToggleSwitch.SwitchStatus.On;
            this.ffSubFolderToggle.TabIndex = 4;
            this.ffSubFolderToggle.Load += new System.EventHandler(this.ffSubFolderToggle_Load);
            // 
            // FormFilterTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1167, 706);
            this.Controls.Add(this.ffSubFolderToggle);
            this.Controls.Add(this.SubFolderSelect);
            this.Controls.Add(this.FldTreeViewSaveAndClose);
            this.Controls.Add(this.folderTreeView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormFilterTreeView";
            this.Text = "Folder Filter";
            this.Load += new System.EventHandler(this.FormFilterTreeView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TreeView folderTreeView;
        private System.Windows.Forms.Button FldTreeViewSaveAndClose;
        private System.Windows.Forms.Label SubFolderSelect;
        private NorraDor.Custom_Objects.ToggleSwitch ffSubFolderToggle;
    }
}
