/*
 * Edits one of two shared path lists on MainForm, chosen by the constructor flag: the exclude list
 * SkipFilterList or the include list FolderFilterList. On load the chosen list is copied into the
 * static Folderpaths table shown in fpGrid. The add and remove buttons change only that table, and
 * Save and Close writes the table back over the list. The subfolder toggle works differently: its
 * switch events write MainForm's matching flag at once, so a toggle change stays even if the form
 * is closed without saving.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using NorraDor.Custom_Objects;


namespace NorraDor.Forms
{
    public partial class FolderFilterForm : Form
    {
        public bool ExcludeFolders;
        /// <summary>
        /// Static, so every instance shares one table; each constructor replaces it with a new
        /// one-column table.
        /// </summary>
        static public DataTable Folderpaths;
        public FolderFilterForm(bool Exclude)
        {
            
            InitializeComponent();
            Folderpaths = new DataTable();
            Folderpaths.Columns.Add("FolderPaths");
            ExcludeFolders = Exclude;
            if (ExcludeFolders) {
                this.Text = "Exclude Folders";
            }
        }

        private void FolderFilter_Load(object sender, EventArgs e)
        {
            // Cleared so that rows left by an earlier load are not shown twice.
            Folderpaths.Clear();
            if (ExcludeFolders)
            {
                // A null list is replaced by an empty one, which Save and Close relies on later;
                // in that case the grid is not bound here and first shows data after an add.
                if (MainForm.SkipFilterList == null)
                {
                    MainForm.SkipFilterList = new List<string>();
                }
                else
                {
                    foreach (string a in MainForm.SkipFilterList)
                    {
                        Folderpaths.Rows.Add(a);
                    }
                    fpGrid.DataSource = Folderpaths;
                }
                
                if (!MainForm.isffExcludeSubFolder)
                {
                    this.ffSubFolderToggle.Status = ToggleSwitch.SwitchStatus.Off;
                }
            }
            else
            {
                if (MainForm.FolderFilterList == null)
                {
                    MainForm.FolderFilterList = new List<string>();
                }
                else
                {
                    foreach (string a in MainForm.FolderFilterList)
                    {
                        Folderpaths.Rows.Add(a);
                    }
                    fpGrid.DataSource = Folderpaths;
                }
                if (!MainForm.isffIncludeSubFolder)
                {
                    this.ffSubFolderToggle.Status = ToggleSwitch.SwitchStatus.Off;
                }
            }
        }

        private void AddFldPath_Click(object sender, EventArgs e)
        {
            bool found = true;
            foreach (DataRow row in Folderpaths.Rows) 
            { 
                // The compare ignores case: with "\Inbox\test" in the table, typing "\INBOX\TEST"
                // shows the message and adds nothing. Any other text, including empty text, is
                // added.
                if (row[0].ToString().ToLower() == NewEntryBox.Text.ToLower()){
                    found = false;
                    MessageBox.Show(NewEntryBox.Text + " FolderPath alread added");
                }
            }
            if (found) {
                Folderpaths.Rows.Add(NewEntryBox.Text);
                NewEntryBox.Text = "";
                fpGrid.DataSource = Folderpaths;
            }
        }

        private void RemoveFldPath_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in fpGrid.SelectedRows)
            {
                for (int a = 0; a < Folderpaths.Rows.Count;a++ ) {
                    // Matches by exact, case-sensitive text and removes only the first equal table
                    // row for each selected grid row.
                    if (Folderpaths.Rows[a][0].ToString() == row.Cells[0].Value.ToString()) {
                        Folderpaths.Rows.RemoveAt(a);
                        break;
                    }
                }
            }
        }

        private void SaveAndClose_Click(object sender, EventArgs e)
        {
            if (ExcludeFolders) {
                // Replaces the list's contents rather than the list object, so any code holding
                // the same list sees the new paths.
                MainForm.SkipFilterList.Clear();
                foreach (DataRow row in Folderpaths.Rows) {
                    MainForm.SkipFilterList.Add(row[0].ToString());
                }
            }

            else
            {
                MainForm.FolderFilterList.Clear();
                foreach (DataRow row in Folderpaths.Rows)
                {
                    MainForm.FolderFilterList.Add(row[0].ToString());
                }
            }
            Close();
        }

        private void ffSubFolderToggle_Load(object sender, EventArgs e)
        {
            // The switch handlers are attached when the toggle loads, not in the designer code.
            this.ffSubFolderToggle.SwitchOff += new System.EventHandler(this.ffSubFolderToggle_SwitchOff);
            this.ffSubFolderToggle.SwitchOn += new System.EventHandler(this.ffSubFolderToggle_SwitchOn);
        }

        private void ffSubFolderToggle_SwitchOn(object sender, EventArgs e)
        {
            if (ExcludeFolders)
            {
                MainForm.isffExcludeSubFolder = true;
            }
            else
            {
                MainForm.isffIncludeSubFolder = true;
            }
        }

        private void ffSubFolderToggle_SwitchOff(object sender, EventArgs e)
        {
            if (ExcludeFolders)
            {
                MainForm.isffExcludeSubFolder = false;
            }
            else
            {
                MainForm.isffIncludeSubFolder = false;
            }
        }
    }
}
