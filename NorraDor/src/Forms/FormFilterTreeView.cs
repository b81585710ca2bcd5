using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;
using Microsoft.Exchange.WebServices.Data;
using System.Management.Automation;

namespace NorraDor.Forms
{
    public partial class FormFilterTreeView : Form
    {
        /// <summary>
        /// Picks which MainForm list and subfolder flag this dialog reads and writes.
        /// </summary>
        public Boolean ExcludeFolders;
        public TreeNode tnRoot;
        public Dictionary<String, String> MbffResults;

        public FormFilterTreeView(TreeNode tnNode, bool Exclude)
        {
            InitializeComponent();
            this.tnRoot = tnNode;
            this.ExcludeFolders = Exclude;

            // The toggle starts On from the designer and is switched Off only when the saved flag
            // is false, so the dialog reopens with the last choice for that mode.
            if (ExcludeFolders == true)
            {
                Text = "Exclude Folders";
                if (MainForm.isffExcludeSubFolder == false)
                    ffSubFolderToggle.Status = Custom_Objects.ToggleSwitch.SwitchStatus.Off;
            }
            else
            {
                if (MainForm.isffIncludeSubFolder == false)
                    ffSubFolderToggle.Status = Custom_Objects.ToggleSwitch.SwitchStatus.Off;
            }
        }

        private void FormFilterTreeView_Load(object sender, EventArgs e)
        {
            folderTreeView.Nodes.Clear();
            folderTreeView.Nodes.Add(tnRoot);
        }

        private void FldTreeViewSaveAndClose_Click(object sender, EventArgs e)
        {
            try
            {
                if (ExcludeFolders == true)
                {
                    // Cleared first so the list holds exactly the boxes ticked now. Only children
                    // of top nodes are walked, so a ticked top node is never added.
                    MainForm.SkipFilterList.Clear();

                    foreach (TreeNode tnRootItem in folderTreeView.Nodes)
                    {
                        if (tnRootItem.Nodes.Count > 0)
                        {
                            ProcessChildNode(tnRootItem.Nodes);
                        }

                    }

                }
                else
                {
                    MainForm.FolderFilterList.Clear();
                    
                    foreach (TreeNode tnRootItem in folderTreeView.Nodes)
                    {
                        if (tnRootItem.Nodes.Count > 0)
                        {
                            ProcessChildNode(tnRootItem.Nodes);
                        }

                    }
                }
            }
            catch (Exception er)
            {
                // The form still closes after an error, and the list may be partly filled.
                MessageBox.Show("Error saving selection : " + er.Message);
            }
            this.Close();
        }
       
        private void ProcessChildNode(TreeNodeCollection trTreeNode)
        {
            // Every level is walked whether or not the parent is ticked. Each ticked node adds its
            // own path.
            foreach (TreeNode tnChild in trTreeNode)
            {
                if (ExcludeFolders == true)
                {

                    if (tnChild.Checked)
                        MainForm.SkipFilterList.Add(tnChild.Tag.ToString().Replace(@"/", @"\").Replace("\uF8FF", @"/"));

                }
                else
                {
                   
                        if (tnChild.Checked)
                            MainForm.FolderFilterList.Add(tnChild.Tag.ToString().Replace(@"/", @"\").Replace("\uF8FF", @"/"));
               
                }
                if (tnChild.Nodes.Count > 0)
                {
                    ProcessChildNode(tnChild.Nodes);
                }
            }
        }

        private void ffScreenSwitch_Load(object sender, EventArgs e)
        {

        }

        private void ffSubFolderToggle_Load(object sender, EventArgs e)
        {
            // These handlers write the MainForm flags at once, so a toggle change stays even if
            // the form closes without Save.
            ffSubFolderToggle.SwitchOff += ffSubFolderToggle_SwitchOff;
            ffSubFolderToggle.SwitchOn += ffSubFolderToggle_SwitchOn;
        }

        private void ffSubFolderToggle_SwitchOn(object sender, EventArgs e)
        {
            if (ExcludeFolders == true)
                MainForm.isffExcludeSubFolder = true;
            else
                MainForm.isffIncludeSubFolder = true;
        }

        private void ffSubFolderToggle_SwitchOff(object sender, EventArgs e)
        {
            if (ExcludeFolders == true)
                MainForm.isffExcludeSubFolder = false;
            else
                MainForm.isffIncludeSubFolder = false;

        }
    }
}
