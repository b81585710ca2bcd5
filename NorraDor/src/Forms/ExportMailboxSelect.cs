/*
 * Shows the mailboxes passed to the constructor in a filterable, read-only grid and adds the rows
 * the user picks to the shared MainForm.SelectedMailboxes list before closing. The constructor
 * fills a DataTable bound to the grid, typing in the search box narrows it through the table's
 * default view, and the button or a double-click runs the selection with MAPI and hidden-mailbox
 * warnings.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using System.Data.SqlClient;
using Microsoft.Exchange.WebServices.Data;

namespace NorraDor.Forms
{
    public partial class ExportMailboxSelect : Form
    {
        public bool mbSizeCheck;
        public DataTable dtDataTable;
        /// <summary>
        /// The column order set here (DisplayName, SMTPAddress, MAPIEnabled, ArchiveEnabled,
        /// Hidden) is what button1_Click relies on when it reads cells by index.
        /// </summary>
        public ExportMailboxSelect(List<GMMailbox>  rtMailboxs,bool mbSize)
        {   
            // Font size is 990 divided by the horizontal DPI, so at 96 DPI it is about 10.3 points
            // and at 144 DPI about 6.9; it runs before InitializeComponent so the controls start
            // from this font.
            this.Font = new Font(this.Font.Name, 990 / this.CreateGraphics().DpiX, this.Font.Style, this.Font.Unit, this.Font.GdiCharSet, this.Font.GdiVerticalFont);
            mbSizeCheck = mbSize;
            InitializeComponent();
            dtDataTable = new DataTable("Mailboxes");
            dtDataTable.Columns.Add("DisplayName");
            dtDataTable.Columns.Add("SMTPAddress");
            dtDataTable.Columns.Add("MAPIEnabled");
            dtDataTable.Columns.Add("ArchiveEnabled");
            dtDataTable.Columns.Add("Hidden");
            if (mbSize)
            {
                dtDataTable.Columns.Add("Mailbox Size(MB)", System.Type.GetType("System.Int64"));
                dtDataTable.Columns.Add("Archive Size(MB)", System.Type.GetType("System.Int64"));
                foreach (GMMailbox mb in rtMailboxs)
                {

                    dtDataTable.Rows.Add(mb.DisplayName, mb.PrimarySMTPAddress, mb.MAPIEnabled.ToString(), mb.ArchiveEnabled.ToString(), mb.Hidden.ToString(), mb.MailboxSize, mb.ArchiveSize);  
                }
            }
            else
            {
                // The flags go in as bools here but the columns are untyped strings, so they are
                // stored as "True"/"False" just like the ToString branch above.
                foreach (GMMailbox mb in rtMailboxs)
                {
                    dtDataTable.Rows.Add(mb.DisplayName, mb.PrimarySMTPAddress, mb.MAPIEnabled, mb.ArchiveEnabled, mb.Hidden);

                }          
            }
            dnDestinationMailboxGrid.DataSource = dtDataTable;
            // The three flag columns are hidden from view but stay in the row, where button1_Click
            // still reads them.
            dnDestinationMailboxGrid.Columns[2].Visible = false;
            dnDestinationMailboxGrid.Columns[3].Visible = false;
            dnDestinationMailboxGrid.Columns[4].Visible = false;
        }

        /// <summary>
        /// Each selected row may raise up to two warning dialogs; cancelling either one leaves that
        /// mailbox out, even though both are still shown.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dnDestinationMailboxGrid.SelectedRows)
            {
                // True means "add this mailbox"; either warning dialog can clear it.
                bool missingMapi = true;
                //check sure the user has approved selection of mailboxes without MAPI
                if (row.Cells[2].Value.ToString() == "False")
                {
                   
                    string messageErr = Utils.Messages.MAPInotEnabled(row.Cells[1].Value.ToString());
                    GenericWarning wm = new GenericWarning("MAPI not Enabled warning", 300, 1000, messageErr, true, true);
                    if (wm.ShowDialog() == DialogResult.Cancel)
                    {
                        missingMapi = false;
                    }
                }
                if (row.Cells[4].Value.ToString() == "True")
                {
                    string messageErr = Utils.Messages.MailboxHidden();
                    GenericWarning wm = new GenericWarning("Mailbox is hidden", 175, 660, messageErr, true, true);
                    if (wm.ShowDialog() == DialogResult.Cancel)
                    {
                        missingMapi = false;
                    }
                }
                if (missingMapi)
                {
                    GMMailbox gma = new GMMailbox();
                    gma.PrimarySMTPAddress = row.Cells[1].Value.ToString();
                    //EM - 630 We need all of the original mailboxes otherwise the archives arnt handled correctly for resume
                    gma.ArchiveEnabled = Boolean.Parse(row.Cells[3].Value.ToString());
                    // Only the address and archive flag are copied into the new GMMailbox.
                    MainForm.SelectedMailboxes.Add(gma);
                }
            }

            // The form closes even when nothing was selected or every warning was cancelled.
            Close();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            try {
                string serachon = SearchMailboxSearchCombo.Text;
                // Doubling single quotes keeps them inside the filter literal, so typing O'Br
                // becomes 'O''Br*'.
                string searchText = stSearchText.Text.Replace("'", "''");
                // Any combo text other than "SMTPAddress" filters on DisplayName.
                if (serachon == "SMTPAddress")
                {
                    dtDataTable.DefaultView.RowFilter = "SMTPAddress like '" + searchText + "*'";
                }
                else
                {
                    dtDataTable.DefaultView.RowFilter = "DisplayName like '" + searchText + "*'";
                }
                dnDestinationMailboxGrid.DataSource = dtDataTable;

            }
            catch (Exception) {

                // A search text that makes the RowFilter expression invalid throws; the previous
                // filter stays in place.
                MessageBox.Show("The combination of characters your using is invalid", "Query format error");
                return;
            }
        }

        private void dnDestinationMailboxGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void ExportMailboxSelect_Load(object sender, EventArgs e)
        {

        }

        private void dnDestinationMailboxGrid_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on a cell acts like the button, taking the current row selection and
            // closing the form.
            button1_Click(this, e);
        }
    }
}
