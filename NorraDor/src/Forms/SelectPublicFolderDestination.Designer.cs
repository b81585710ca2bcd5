namespace NorraDor.Forms
{
    partial class SelectPublicFolderDestination
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPublicFolderDestination));
            this.nfpPublicFolderSelectTree = new System.Windows.Forms.TreeView();
            this.ntfSelectFolder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // nfpPublicFolderSelectTree
            // 
            this.nfpPublicFolderSelectTree.Location = new System.Drawing.Point(13, 13);
            this.nfpPublicFolderSelectTree.Name = "nfpPublicFolderSelectTree";
            this.nfpPublicFolderSelectTree.Size = new System.Drawing.Size(1142, 643);
            this.nfpPublicFolderSelectTree.TabIndex = 0;
            this.nfpPublicFolderSelectTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.nfpPublicFolderSelectTree_AfterSelect);
            this.nfpPublicFolderSelectTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.nfpPublicFolderSelectTree_BeforeExpand);
            // 
            // ntfSelectFolder
            // 
            this.ntfSelectFolder.Location = new System.Drawing.Point(13, 663);
            this.ntfSelectFolder.Name = "ntfSelectFolder";
            this.ntfSelectFolder.Size = new System.Drawing.Size(179, 31);
            this.ntfSelectFolder.TabIndex = 1;
            this.ntfSelectFolder.Text = "Select Folder and Close";
            this.ntfSelectFolder.UseVisualStyleBackColor = true;
            this.ntfSelectFolder.Click += new System.EventHandler(this.ntfSelectFolder_Click);
            // 
            // SelectPublicFolderDestination
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1167, 706);
            this.Controls.Add(this.ntfSelectFolder);
            this.Controls.Add(this.nfpPublicFolderSelectTree);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(1185, 751);
            this.MinimumSize = new System.Drawing.Size(1185, 751);
            this.Name = "SelectPublicFolderDestination";
            this.Text = "Select Destination Public Folder";
            this.Load += new System.EventHandler(this.SelectPublicFolderDestination_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView nfpPublicFolderSelectTree;
        private System.Windows.Forms.Button ntfSelectFolder;
    }
}
