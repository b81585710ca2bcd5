/*
 * Builds and maintains the PST export queue, and wires up the form's option controls.
 * AddToExportQueue_Click and the CSV handler button2_Click_1 turn selected mailboxes, a chosen
 * public folder or CSV rows into ExportQueueItem objects. Each item goes into pstExportList under
 * the string form of QueueNumber, a matching row goes into pstExportdt (the table bound to
 * ExportQueueGrid), and then QueueNumber is advanced. RemovefromExportQueue_Click reverses this
 * using the hidden first column, so the dictionary key and the row's first cell must always hold
 * the same number. The remaining handlers keep dependent checkboxes and server fields in step,
 * marshal button changes onto the UI thread and toggle the shared pause and debug flags.
 */
namespace NorraDor
{
    using Forms;
    using Custom_Objects;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Web;
    using System.Web.Services.Protocols;
    using System.Windows.Automation;
    using System.Windows.Forms;
    using Microsoft.Exchange.WebServices.Data;
    using NorraDor.Migrator;
    using static NorraDor.Utilities.Utils;
    using System.Security.Principal;
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Queues one export per selected mailbox, or two when both mailbox and archive are ticked,
        /// or one public folder export when a public folder PST mode is ticked. A pre-check first
        /// warns for each selected mailbox that has no archive, when archives are requested and the
        /// export is not on-premises; a Cancel on any of those dialogs blocks the whole batch. Any
        /// exception, such as a size that fails to parse, is shown in a message box, and items
        /// queued before it stay in the queue.
        /// </summary>
        private void AddToExportQueue_Click(object sender, EventArgs e)
        {
            try {
                bool checksOk = true;
                // The archive check runs only when a source mailbox name is shown; with an empty
                // name it is skipped, and the mailbox branch then reports the missing selection.
                if (expArchive.Checked && !(srcMailboxName.Text == ""))
                {
                    foreach(GMMailbox mb in SelectedMailboxes)
                    {
                        if(!mb.ArchiveEnabled)
                        {
                            if(!ExportOnPremise.Checked)
                            {
                                GenericWarning warn = new GenericWarning("No Archive warning " + mb.PrimarySMTPAddress , 200, 800, Messages.NoArchiveWarningExport(),true,true);
                                // checksOk only ever goes from true to false, so one Cancel is
                                // enough, but the loop still shows a warning for every later
                                // mailbox that lacks an archive.
                                if (warn.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    checksOk = false;
                                }
                            }
                        }
                    }
                }
                if(checksOk)
                {
                    // Any of the three public folder PST modes sends the click to the public
                    // folder branch instead of the mailbox branch.
                    bool isExportToPST = false;
                    if (OnPremExportPublicFolder.Checked || ExportPFOnlineToPst.Checked || pfFilteredExport.Checked)
                        isExportToPST = true;
                        // Only the assignment above belongs to the preceding if; this test runs on
                        // every click that passed the archive checks.
                        if (!isExportToPST)
                        {
                            // Both a mailbox selection and a destination directory are required;
                            // otherwise nothing is queued and a message is shown.
                            if (!(srcMailboxName.Text == "") && !(DnDirectoryName.Text == ""))
                            {

                                // With both boxes ticked, each mailbox is split into a
                                // mailbox-only item followed by an archive-only item. Starting at
                                // QueueNumber 5 with mailboxes A and B, the queue gets A mailbox
                                // 5, A archive 6, B mailbox 7 and B archive 8, and QueueNumber
                                // ends at 9.
                                if (expArchive.Checked && expMailbox.Checked)
                                {
                                    foreach (GMMailbox testMailbox in SelectedMailboxes)
                                    {
                                        ExportQueueItem item = new ExportQueueItem();
                                        item.ExportMailbox = testMailbox.PrimarySMTPAddress;
                                        item.DestinationDirectory = DnDirectoryName.Text;
                                        item.QueueNumber = QueueNumber.ToString();
                                        item.ExpArchive = false;
                                        // The size is turned into text and parsed back as a long;
                                        // a value whose text is not a whole number throws
                                        // FormatException and ends the batch through the outer
                                        // catch.
                                        item.MailboxSize = long.Parse(testMailbox.MailboxSize.ToString());
                                        item.ArchiveSize = long.Parse(testMailbox.ArchiveSize.ToString());
                                        item.ExpMailbox = expMailbox.Checked;
                                        item.msExchVersion = MigratorFactor.GetExchangeVersion(testMailbox.PrimarySMTPAddress, smSourceMailboxList);
                                        item.ExportDumpster = exExportDumpsterCheck.Checked;
                                        if (FilterFolders.Checked)
                                        {
                                            item.FilterFolders = true;
                                            // A fresh list is filled from FolderFilterList, so
                                            // clearing the shared list later when resetFF is
                                            // ticked leaves this item's folders intact.
                                            item.Folders = new List<string>();
                                            foreach (string filter in FolderFilterList)
                                            {
                                                item.Folders.Add(filter);
                                            }

                                        }
                                        else
                                        {
                                            FilterFolders.Checked = false;
                                        }
                                        // Exclusions are taken only when the exclude box is ticked
                                        // and at least one folder is listed; with an empty list
                                        // the item keeps its own ExcludeSubFolders value.
                                        if (exportExcludeFolders.Checked && SkipFilterList.Count > 0)
                                        {
                                            item.ExcludeSubFolders = exportExcludeSubFolders.Checked;
                                            foreach (string excludeFolder in SkipFilterList)
                                            {
                                                item.ExcludeFolders.Add(excludeFolder);
                                            }
                                        }
                                        item.FolderFilterIncludeSubfolders = FFIncludeSubFolders.Checked;

                                        // The key is the current QueueNumber as text and must
                                        // equal the first value of the row added next, because
                                        // removal matches the two.
                                        pstExportList.Add(QueueNumber.ToString(), item);
                                        // Row layout is queue number, mailbox address, mailbox
                                        // flag text, archive flag text, folder filter flag and
                                        // destination; the public folder branch reuses these
                                        // columns.
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                                        // Advancing here gives the archive item created next its
                                        // own number.
                                        QueueNumber = QueueNumber + 1;

                                        // The second item for the same mailbox carries only the
                                        // archive export, with the same filters and destination.
                                        item = new ExportQueueItem();
                                        item.ExportMailbox = testMailbox.PrimarySMTPAddress;
                                        item.DestinationDirectory = DnDirectoryName.Text;
                                        item.QueueNumber = QueueNumber.ToString();
                                        item.ExpArchive = expArchive.Checked;
                                        item.msExchVersion = MigratorFactor.GetExchangeVersion(testMailbox.PrimarySMTPAddress, smSourceMailboxList);
                                        item.MailboxSize = long.Parse(testMailbox.MailboxSize.ToString());
                                        item.ArchiveSize = long.Parse(testMailbox.ArchiveSize.ToString());
                                        item.ExportDumpster = exExportDumpsterCheck.Checked;
                                        item.ExpMailbox = false;
                                        if (FilterFolders.Checked)
                                        {
                                            item.FilterFolders = true;
                                            item.Folders = new List<string>();
                                            foreach (string filter in FolderFilterList)
                                            {
                                                item.Folders.Add(filter);
                                            }

                                        }
                                        else
                                        {
                                            FilterFolders.Checked = false;
                                        }
                                        // Same exclusion rule as for the mailbox item: only with
                                        // the box ticked and a non-empty SkipFilterList.
                                        if (exportExcludeFolders.Checked)
                                        {

                                            if (SkipFilterList.Count > 0)
                                            {
                                                item.ExcludeSubFolders = exportExcludeSubFolders.Checked;

                                                foreach (string excludeFolder in SkipFilterList)
                                                {
                                                    item.ExcludeFolders.Add(excludeFolder);
                                                }
                                            }
                                        }
                                        item.FolderFilterIncludeSubfolders = FFIncludeSubFolders.Checked;

                                        pstExportList.Add(QueueNumber.ToString(), item);
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                                        QueueNumber = QueueNumber + 1;



                                    }
                                    // Clearing the mailbox text after the whole batch means a
                                    // repeated click reports a missing selection instead of
                                    // queuing the same mailboxes again.
                                    selectedMailbox = null;
                                    srcMailboxName.Text = "";
                                    ExportQueueGrid.DataSource = pstExportdt;
                                    // Column 0 holds the queue number; it is hidden from view, but
                                    // RemovefromExportQueue_Click still reads it.
                                    ExportQueueGrid.Columns[0].Visible = false;
                                    ExportQueueGrid.Refresh();
                                }
                                else
                                {
                                    // One item per mailbox carries both checkbox values as they
                                    // are; for example, with only the archive box ticked the item
                                    // gets ExpMailbox false and ExpArchive true.
                                    foreach (GMMailbox testMailbox in SelectedMailboxes)
                                    {
                                        ExportQueueItem item = new ExportQueueItem();
                                        item.ExportMailbox = testMailbox.PrimarySMTPAddress;
                                        item.DestinationDirectory = DnDirectoryName.Text;
                                        item.QueueNumber = QueueNumber.ToString();
                                        item.ExpArchive = expArchive.Checked;
                                        item.msExchVersion = MigratorFactor.GetExchangeVersion(testMailbox.PrimarySMTPAddress, smSourceMailboxList);
                                        item.ExportDumpster = exExportDumpsterCheck.Checked;
                                        item.MailboxSize = long.Parse(testMailbox.MailboxSize.ToString());
                                        item.ArchiveSize = long.Parse(testMailbox.ArchiveSize.ToString());
                                        item.ExpMailbox = expMailbox.Checked;
                                        if (FilterFolders.Checked)
                                        {
                                            item.FilterFolders = true;
                                            item.Folders = new List<string>();
                                            foreach (string filter in FolderFilterList)
                                            {
                                                item.Folders.Add(filter);
                                            }

                                        }
                                        else
                                        {
                                            FilterFolders.Checked = false;
                                        }
                                        if (exportExcludeFolders.Checked)
                                        {

                                            if (SkipFilterList.Count > 0)
                                            {
                                                item.ExcludeSubFolders = exportExcludeSubFolders.Checked;

                                                foreach (string excludeFolder in SkipFilterList)
                                                {
                                                    item.ExcludeFolders.Add(excludeFolder);
                                                }
                                            }
                                        }
                                        item.FolderFilterIncludeSubfolders = FFIncludeSubFolders.Checked;

                                        pstExportList.Add(QueueNumber.ToString(), item);
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                                        QueueNumber = QueueNumber + 1;

                                    }
                                    selectedMailbox = null;
                                    srcMailboxName.Text = "";
                                    ExportQueueGrid.DataSource = pstExportdt;
                                    ExportQueueGrid.Columns[0].Visible = false;
                                    ExportQueueGrid.Refresh();
                                }
                                // Exclude options are reset only after all selected mailboxes
                                // are queued, so every mailbox in the batch gets them.
                                if (exportExcludeFolders.Checked && exportResetFiltersAfterAdd.Checked)
                                {
                                    // The reset box unticks itself, so exclusions are reset after
                                    // one add only, and the box must be ticked again for the next
                                    // batch.
                                    exportResetFiltersAfterAdd.Checked = false;
                                    exportExcludeFolders.Checked = false;
                                    exportExcludeSubFolders.Checked = false;
                                    SkipFilterList.Clear();
                                }
                                // Items already queued hold their own copies of the folder filter
                                // list, so clearing it here does not change them.
                                if (resetFF.Checked)
                                {
                                    FolderFilterList.Clear();
                                    FilterFolders.Checked = false;
                                    resetFF.Checked = false;
                                    FFIncludeSubFolders.Checked = false;
                                }
                                // TNRoot is rebuilt by pfSelectDestinationPf_Click the next time
                                // the public folder picker opens.
                                TNRoot = null;
                                fsList = null;

                            }
                            else
                            {
                                MessageBox.Show("Select a Mailbox and Destination directory for export");
                            }
                        }
                        else
                        {
                            // The public folder branch needs a chosen source folder and a
                            // destination directory.
                            if (SelectedPublicFolderSource != null && DnDirectoryName.Text != "")
                            {
                                // These renamed headings stay on pstExportdt for every later row,
                                // mailbox rows included.
                                pstExportdt.Columns[1].ColumnName = "PublicFolder";
                                pstExportdt.Columns[2].ColumnName = "IncludeSubFolders";
                                ExportQueueItem Item = new ExportQueueItem();
                                // The queued name is the root label's text, which
                                // pfSelectDestinationPf_Click fills with the selected folder's
                                // path.
                                Item.ExportMailbox = pfExportRootLable.Text;
                                Item.DestinationDirectory = DnDirectoryName.Text;
                                Item.QueueNumber = QueueNumber.ToString();
                                Item.ExpArchive = false;
                                Item.ExpMailbox = false;
                                Item.ExportDumpster = false;
                                Item.Folders = new List<string>();
                                // Online and filtered exports identify the folder by SourceKey,
                                // and the on-premises export by EntryId; the single entry in
                                // Folders carries that identifier.
                                if (ExportPFOnlineToPst.Checked || pfFilteredExport.Checked)
                                    Item.Folders.Add(SelectedPublicFolderSource.SourceKey);
                                else
                                    Item.Folders.Add(SelectedPublicFolderSource.EntryId);
                                Item.FolderFilterIncludeSubfolders = pfExportIncludeSubFolders.Checked;

                                pstExportList.Add(QueueNumber.ToString(), Item);
                                // Here column 2 holds the include-subfolders flag as a bool, in
                                // place of the mailbox flag text.
                                pstExportdt.Rows.Add(new object[] { QueueNumber, Item.ExportMailbox, Item.FolderFilterIncludeSubfolders, Item.ExpArchive.ToString(), Item.FilterFolders, Item.DestinationDirectory });
                                QueueNumber = QueueNumber + 1;
                                ExportQueueGrid.DataSource = pstExportdt;
                                ExportQueueGrid.Columns[0].Visible = false;
                                // The archive and filter columns carry no meaning for public
                                // folder rows, so they are hidden.
                                ExportQueueGrid.Columns[3].Visible = false;
                                ExportQueueGrid.Columns[4].Visible = false;
                                ExportQueueGrid.Refresh();
                                // Because the source is cleared, a second click without a new
                                // selection reports the missing folder.
                                SelectedPublicFolderSource = null;
                            
                            }
                            else
                            {
                                MessageBox.Show("Select a Public Folder and Destination directory for export");
                            }
                        }
                }
                

            }
            catch (Exception ex)
            {
                // Items added before the failure stay in both pstExportList and the grid.
                MessageBox.Show("Problem adding entry to Queue " + ex.Message);
            }
        }

        /// <summary>
        /// Removes each selected grid row's export by matching the hidden queue number in column 0
        /// against the table rows. It drops the dictionary entry when present and then the table
        /// row, and the bound grid reflects the change.
        /// </summary>
        private void RemovefromExportQueue_Click(object sender, EventArgs e)
        {
            foreach(DataGridViewRow row in ExportQueueGrid.SelectedRows)
            {
                foreach(DataRow item in pstExportdt.Rows)
                {
                    // Both the table cell and the grid cell are turned into strings, so the
                    // numbers are compared as text.
                    if(item[0].ToString()== row.Cells[0].Value.ToString())
                    {
                        if(pstExportList.ContainsKey(item[0].ToString()))
                        {
                            pstExportList.Remove(item[0].ToString());
                        }
                        pstExportdt.Rows.Remove(item);
                        // The scan of pstExportdt.Rows stops right after the matching row is
                        // removed from the collection being enumerated.
                        break;
                    }

                }
            }
        }
        /// <summary>
        /// Delegate whose signature matches disableStopButton, so the call can be posted to the UI
        /// thread.
        /// </summary>
        delegate void disableStopButtonDelegate(bool bvBoolValue, Button btButton);
        /// <summary>
        /// Sets a button's Enabled state from any thread. Off the UI thread it queues itself with
        /// BeginInvoke and returns at once, so the change happens later and the caller does not
        /// wait for it.
        /// </summary>
        private void disableStopButton(bool bvBoolValue, Button btButton)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new disableStopButtonDelegate(disableStopButton), new object[] { bvBoolValue, btButton });
            }
            else
            {
                btButton.Enabled = bvBoolValue;
            }
        }
        /// <summary>
        /// Delegate matching updateButtonText, used to post the call to the UI thread.
        /// </summary>
        delegate void updateButtonTextDelegate(string NameValue, Button btButton);
        /// <summary>
        /// Sets a button's text from any thread, using the same BeginInvoke re-entry as
        /// disableStopButton; when called off the UI thread, the text is applied asynchronously.
        /// </summary>
        private void updateButtonText(string NameValue, Button btButton)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new updateButtonTextDelegate(updateButtonText), new object[] { NameValue, btButton });
            }
            else
            {
                btButton.Text = NameValue;
            }
        }

        private void FromExchange_CheckedChanged(object sender, EventArgs e)
        {

        }





        private void ExportQueueGroup_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Any edit, including clearing the text, ticks the subject filter; nothing here unticks
        /// it.
        /// </summary>
        private void SubjectFilterSearchText_TextChanged(object sender, EventArgs e)
        {
            SubjectFilterEnable.Checked = true;
        }

        private void BodyFilterEnabled_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Editing the attachment search text ticks its filter, in the same way as the subject
        /// filter.
        /// </summary>
        private void AttachmentFilterSearchText_TextChanged(object sender, EventArgs e)
        {
            AttachmentSearchEnabled.Checked = true;
        }

        private void BodyFilterSearchText_TextChanged(object sender, EventArgs e)
        {
            BodyFilterEnabled.Checked = true;
        }

        /// <summary>
        /// Any change of the size value, even back to an earlier value, ticks the size filter.
        /// </summary>
        private void SizeFilterNumber_ValueChanged(object sender, EventArgs e)
        {
            SizeFilterEnabled.Checked = true;
        }

        private void CustomFilterStringText_TextChanged(object sender, EventArgs e)
        {
            CustomFilterStringEnabled.Checked = true;
        }

        private void HomePage1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The MAPI option unticks and locks ShowMBSize; unticking MAPI unlocks it but leaves it
        /// unticked.
        /// </summary>
        private void UseMapiInstedofRP_CheckedChanged(object sender, EventArgs e)
        {
            if(UseMapiInstedofRP.Checked)
            {
                ShowMBSize.Checked = false;
                ShowMBSize.Enabled = false;
            }
            else
            {
                ShowMBSize.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the size warning only the first time SplitPoint rises above 50000; largewarn is
        /// never reset here, so later changes stay silent.
        /// </summary>
        private void SplitPoint_ValueChanged(object sender, EventArgs e)
        {
            if (!largewarn)
            {
                if (SplitPoint.Value > 50000)
                {
                    MessageBox.Show("Warning the default maxiumn size of an Outlook PST is 50 GB, setting this value larger then 50 GB will cause the export to fail unless the registry has been change for Outlook to Support this see Microsoft KB Q832925");
                    largewarn = true;
                }
            }
        }

        private void richTextBox2_TextChanged(object sender, EventArgs e)
        {

        }

        private void SendImportNotifications_CheckedChanged(object sender, EventArgs e)
        {
            // SendNotificationsCheck is only enabled or disabled; its ticked state is left as it
            // was.
            if(SendImportNotifications.Checked)
            {
                SendNotificationsCheck.Enabled = true;
            }
            else
            {
                SendNotificationsCheck.Enabled = false;
            }

        }

        private void Office365DestRadio_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads export queue entries from a CSV file. The first line must name the columns, with
        /// SourceMailbox among them, and each later line becomes a queue item. A validation problem
        /// shows a message, and the break leaves the read loop, so rows queued before the bad one
        /// stay queued and the rest of the file is ignored.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = false;
            fileDialog.InitialDirectory = defaultlocation;
            fileDialog.ShowDialog();

            // A cancelled dialog leaves FileName empty, and the method does nothing.
            if (!(fileDialog.FileName == ""))
            {
                try
                {


                    System.IO.FileInfo file = new System.IO.FileInfo(fileDialog.FileName);
                    bool header = true;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fileDialog.FileName))
                    {
                        string currentLine;
                        string[] importLine;
                        Dictionary<string, int> headerlist = new Dictionary<string, int>();

                        // currentLine will be null when the StreamReader reaches the end of file
                        while ((currentLine = sr.ReadLine()) != null)
                        {
                            // header stays true until a line longer than three characters has been
                            // read as the header, so this check also rejects a short or blank
                            // first line. The throw leaves the reader and the loop, and the catch
                            // recognises the marker text and stays silent because the dialog has
                            // already been shown.
                            if (header && !currentLine.ToLower().Contains("sourcemailbox"))
                            {
                                string warnstring;
                                
                                warnstring = Messages.ExportCSVHeaderMissing();
                                
                                GenericWarning ht = new GenericWarning("CSV Header Row missing", 530, 1000, warnstring, true, false);
                                ht.ShowDialog();
                                throw new Exception("HeaderWarning");
                            }

                            // Lines of three characters or fewer, such as blank lines or ",,", are
                            // skipped.
                            if (currentLine.Length > 3)
                            {

                                if (header)
                                {
                                    // Header names are split on plain commas and lowercased but
                                    // not trimmed, so "SourceMailbox, ExportDirectory" stores "
                                    // exportdirectory" and fails the required column check. A
                                    // repeated name throws from Dictionary.Add, and the catch
                                    // reports it.
                                    importLine = currentLine.Split(',');
                                    header = false;
                                    int headerloc = 0;
                                    foreach (string headeritem in importLine)
                                    {
                                        headerlist.Add(headeritem.ToLower(), headerloc);
                                        headerloc = headerloc + 1;
                                    }
                                }
                                else
                                {
                                    // Fields are stored by position in an array sized to the
                                    // header; a row with more fields than header columns throws
                                    // IndexOutOfRangeException, which the catch shows, ending the
                                    // import.
                                    importLine = new string[headerlist.Count];
                                    bool inquotes = false;
                                    string currentstring = "";
                                    int itemcount = 0;
                                    // The loop runs one step past the last character, so the final
                                    // field is stored when i equals Length. For
                                    // box1,"D:\Out,2",true the fields are box1, D:\Out,2 and true:
                                    // quotes only toggle inquotes and are dropped, and the comma
                                    // inside them stays in the text.
                                    for (int i = 0; i <= currentLine.Length; i++)
                                    {

                                        if (i == currentLine.Length)
                                        {
                                            importLine[itemcount] = currentstring.Trim();
                                        }
                                        else
                                        {
                                            string current = currentLine.Substring(i, 1);
                                            switch (current)
                                            {
                                                case ",":
                                                    if (!inquotes)
                                                    {
                                                        importLine[itemcount] = currentstring.Trim();
                                                        currentstring = "";
                                                        itemcount++;



                                                    }
                                                    else
                                                    {
                                                        currentstring = currentstring + current;
                                                    }
                                                    break;
                                                // A doubled quote inside a quoted field toggles
                                                // twice and adds nothing, so a literal quote
                                                // character cannot appear in a field.
                                                case "\"":
                                                    if (!inquotes)
                                                    {
                                                        inquotes = true;
                                                    }
                                                    else
                                                    {
                                                        inquotes = false;
                                                    }
                                                    break;
                                                default:

                                                    currentstring = currentstring + current;
                                                    break;
                                            }
                                        }
                                    }
                                    ExportQueueItem item = new ExportQueueItem();
                                    // These column checks depend only on the header, so a missing
                                    // column stops the import at the first data row, before
                                    // anything is queued.
                                    if (!headerlist.ContainsKey("sourcemailbox"))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Error the CSV file must have a SourceMailbox column");
                                        break;
                                    }
                                    if (!headerlist.ContainsKey("exportdirectory"))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Error the CSV file must have a ExportDirectory column");
                                        break;
                                    }
                                    item.ExportMailbox = importLine[headerlist["sourcemailbox"]];
                                    item.DestinationDirectory = importLine[headerlist["exportdirectory"]];

                                    // At least one of the two export columns must exist; its value
                                    // is checked below.
                                    if (!headerlist.ContainsKey("exportmailbox") && !headerlist.ContainsKey("exportarchive"))
                                    {
                                        System.Windows.Forms.MessageBox.Show("Error the CSV file must contain either ExportMailbox or ExportArchive Column set to true of false");
                                        break;
                                    }
                                    if (headerlist.ContainsKey("exportmailbox"))
                                    {
                                        // Only true or false, in any letter case, is accepted; an
                                        // empty or other value stops the import here.
                                        if (importLine[headerlist["exportmailbox"]].ToLower() == "true")
                                        {
                                            item.ExpMailbox = true;
                                        }
                                        else if (importLine[headerlist["exportmailbox"]].ToLower() == "false")
                                        {
                                            item.ExpMailbox = false;
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show("Error the CSV file the ExportMailbox must be either set to true of false");
                                            break;
                                        }
                                    }
                                    if (headerlist.ContainsKey("exportarchive"))
                                    {
                                        if (importLine[headerlist["exportarchive"]].ToLower() == "true")
                                        {
                                            item.ExpArchive = true;
                                        }
                                        else if (importLine[headerlist["exportarchive"]].ToLower() == "false")
                                        {
                                            item.ExpArchive = false;
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show("Error the CSV file the ExportArchive must be either set to true of false");
                                            break;
                                        }
                                    }
                                    // ExportDumpster is optional; when the column is absent, the
                                    // item keeps its default.
                                    if (headerlist.ContainsKey("exportdumpster"))
                                    {
                                        if (importLine[headerlist["exportdumpster"]].ToLower() == "true")
                                        {
                                            item.ExportDumpster = true;
                                        }
                                        else if (importLine[headerlist["exportdumpster"]].ToLower() == "false")
                                        {
                                            item.ExportDumpster = false;
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show("Error the CSV file the ExportDumpster must be either set to true of false");
                                            break;
                                        }
                                    }
                                    // Both flags false only shows a message; there is no break, so
                                    // the row is still queued below.
                                    if (!item.ExpMailbox && !item.ExpArchive)
                                    {
                                        System.Windows.Forms.MessageBox.Show("Error the CSV file must contain either ExportMailbox or ExportArchive Column set to true of false");
                                    }
                                    // Folder names are separated by semicolons, so Inbox;Sent
                                    // Items gives two folders. FilterFolders is set once the
                                    // column exists, even for an empty cell: "" splits into one
                                    // empty string, the loop runs once, sets the flag and adds
                                    // nothing.
                                    if (headerlist.ContainsKey("includefolders"))
                                    {
                                        foreach (string includeFolder in importLine[headerlist["includefolders"]].Split(';'))
                                        {
                                            item.FilterFolders = true;
                                            if (includeFolder != "")
                                            {
                                                item.Folders.Add(includeFolder);
                                            }
                                        }
                                    }
                                    // Any value other than false, in any case and including an
                                    // empty cell, turns subfolder inclusion on.
                                    if (headerlist.ContainsKey("includesubfolders"))
                                    {
                                        if (importLine[headerlist["includesubfolders"]].ToLower() == "false")
                                        {
                                            item.FolderFilterIncludeSubfolders = false;
                                        }
                                        else
                                        {
                                            item.FolderFilterIncludeSubfolders = true;
                                        }
                                    }
                                    // Exclusions use the same semicolon list, and empty entries
                                    // are dropped.
                                    if (headerlist.ContainsKey("excludefolders"))
                                    {
                                        foreach (string excludeFolder in importLine[headerlist["excludefolders"]].Split(';'))
                                        {
                                            if (excludeFolder != "")
                                            {
                                                item.ExcludeFolders.Add(excludeFolder);
                                            }
                                        }
                                    }
                                    // Same rule as for includesubfolders: only false turns it off.
                                    if (headerlist.ContainsKey("excludesubfolders"))
                                    {
                                        if (importLine[headerlist["excludesubfolders"]].ToLower() == "false")
                                        {
                                            item.ExcludeSubFolders = false;
                                        }
                                        else
                                        {
                                            item.ExcludeSubFolders = true;
                                        }
                                    }

                                    // Both flags true split the row as the on-screen path does.
                                    // The item becomes mailbox-only with number N, the archive
                                    // copy gets N+1, and the increment after the branch leaves
                                    // QueueNumber at N+2. The copy is given the same Folders list
                                    // object, so the two items share it rather than holding
                                    // separate copies.
                                    if (item.ExpMailbox && item.ExpArchive)
                                    {
                                        item.ExpArchive = false;
                                        item.QueueNumber = QueueNumber.ToString();
                                        pstExportList.Add(QueueNumber.ToString(), item);
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                                        QueueNumber++;

                                        ExportQueueItem archiveItem = new ExportQueueItem();
                                        archiveItem.DestinationDirectory = item.DestinationDirectory;
                                        archiveItem.ExcludeFolders = item.ExcludeFolders;
                                        archiveItem.ExcludeSubFolders = item.ExcludeSubFolders;
                                        archiveItem.ExportDumpster = item.ExportDumpster;
                                        archiveItem.FilterFolders = item.FilterFolders;
                                        archiveItem.FolderFilterIncludeSubfolders = item.FolderFilterIncludeSubfolders;
                                        archiveItem.Folders = item.Folders;
                                        archiveItem.ExpArchive = true;
                                        archiveItem.ExpMailbox = false;
                                        archiveItem.ExportMailbox = item.ExportMailbox;
                                        archiveItem.QueueNumber = QueueNumber.ToString();
                                        pstExportList.Add(QueueNumber.ToString(), archiveItem);
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, archiveItem.ExportMailbox, archiveItem.ExpMailbox.ToString(), archiveItem.ExpArchive.ToString(), archiveItem.FilterFolders, archiveItem.DestinationDirectory });
                                    }
                                    else
                                    {
                                        // A single item takes the current number, and the shared
                                        // increment below advances it by one.
                                        item.QueueNumber = QueueNumber.ToString();
                                        pstExportList.Add(QueueNumber.ToString(), item);
                                        pstExportdt.Rows.Add(new object[] { QueueNumber, item.ExportMailbox, item.ExpMailbox.ToString(), item.ExpArchive.ToString(), item.FilterFolders, item.DestinationDirectory });
                                    }
                                    QueueNumber++;

                                    selectedMailbox = "";
                                    ExportQueueGrid.DataSource = pstExportdt;
                                    ExportQueueGrid.Columns[0].Visible = false;
                                    ExportQueueGrid.Refresh();
                                }
                            }
                        }

                    }
                }
                catch(Exception err)
                {
                    // The marker thrown after the header warning is swallowed here; any other
                    // error is shown and written to the console.
                    if (err.Message != "HeaderWarning")
                    {
                        MessageBox.Show(err.Message);
                        Console.WriteLine(err.Message);
                    }
                }
            }
        }



        private void ExportOnPremise_CheckedChanged(object sender, EventArgs e)
        {

        }





        private void pstImportGrid3_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void LogTextBox_TextChanged(object sender, EventArgs e)
        {

        }

        private void ExportDumpster_CheckedChanged(object sender, EventArgs e)
        {
            // The mode hides the export tab's dumpster box, whose value the queue items take.
            exExportDumpsterCheck.Checked = ExportDumpster.Checked;
        }

        /// <summary>
        /// The EWS URL box is editable only while its radio button is selected.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (src2010UewsURLRadio.Checked)
            {
                src2010UewsURL.Enabled = true;
            }
            else
            {
                src2010UewsURL.Enabled = false;
            }
        }

        private void src2010UseAutoDiscover_CheckedChanged(object sender, EventArgs e)
        {
            if (src2010UseAutoDiscover.Checked)
            {
                src2010adDomain.Enabled = true;
            }
            else
            {
                src2010adDomain.Enabled = false;
            }
        }

        private void src2010rpRemotePowershellServer_TextChanged(object sender, EventArgs e)
        {
            if(!src2010UewsURL.Enabled)
            {
                src2010UewsURL.Text = "https://" + src2010rpRemotePowershellServer.Text + "/ews/Exchange.asmx";
            }
        }

        /// <summary>
        /// Every edit of the user name overwrites the domain field with the full user name text.
        /// </summary>
        private void src2010unUserName_TextChanged(object sender, EventArgs e)
        {
            src2010adDomain.Text = src2010unUserName.Text;
        }

        /// <summary>
        /// The static DebugVer flag and DontExportOverSize follow RunDebug together, so unticking
        /// debug also unticks DontExportOverSize even if it was ticked on its own.
        /// </summary>
        private void RunDebug_CheckedChanged(object sender, EventArgs e)
        {
            if(RunDebug.Checked)
            {
                NorraDor.MainForm.DebugVer = true;
                DontExportOverSize.Checked = true;
            }
            else
            {
                NorraDor.MainForm.DebugVer = false;
                DontExportOverSize.Checked = false;
            }
        }

        /// <summary>
        /// The button colour is the pause state, and red means paused. Any colour other than red
        /// counts as running, so the first click pauses and turns the button red.
        /// </summary>
        private void PauseButton_Click(object sender, EventArgs e)
        {
            if (PauseButton.BackColor == Color.Red)
            {
                MainForm.PauseUpload = false;
                PauseButton.BackColor = Color.Green;
            }
            else
            {
                MainForm.PauseUpload = true;
                PauseButton.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// Throttle switching is shown and ticked with impersonation, and hidden and unticked
        /// without it, so any manual choice is lost on each toggle.
        /// </summary>
        private void UseEWSImpersonation_CheckedChanged(object sender, EventArgs e)
        {
            if(UseEWSImpersonation.Checked)
            {
                useThrottleSwitching.Visible = true;
                useThrottleSwitching.Checked = true;
            }
            else
            {
                useThrottleSwitching.Visible = false;
                useThrottleSwitching.Checked = false;
            }
        }



        private void SyncPSTwithMailbox_CheckedChanged(object sender, EventArgs e)
        {

        }


        private void FixAttach15_CheckedChanged(object sender, EventArgs e)
        {

        }



        /// <summary>
        /// Ticking shows the private tenant box. Unticking resets both server names to the fixed
        /// outlook.com hosts but leaves the box visible, and any later edit of its text fields
        /// overwrites the names again.
        /// </summary>
        private void prvTennant_CheckedChanged(object sender, EventArgs e)
        {
            if (prvTennant.Checked)
            {
                prvTntbox.Visible = true;
            }
            else
            {
                PSServerName = "ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
                AutoDiscoServerName = "autodiscover-s.outlook.com";
            }
        }

        /// <summary>
        /// AutoDiscoServerName follows this box on every keystroke, so a partly typed name is
        /// stored until typing finishes.
        /// </summary>
        private void PrivateAutoDiscoServername_TextChanged(object sender, EventArgs e)
        {
            AutoDiscoServerName = PrivateAutoDiscoServername.Text;
        }

        private void PrivatePSServerName_TextChanged(object sender, EventArgs e)
        {
            // PSServerName follows its box in the same way as the autodiscover name.
            PSServerName = PrivatePSServerName.Text;
        }

        /// <summary>
        /// Hiding the dumpster box keeps its ticked state, and queued mailbox items still copy
        /// exExportDumpsterCheck.Checked.
        /// </summary>
        private void PrvUseMapiOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (PrvUseMapiOnly.Checked)
            {
                exExportDumpsterCheck.Visible = false;

            }
            else
            {
                exExportDumpsterCheck.Visible = true;
            }
        }

        /// <summary>
        /// FilterFolders is ticked before the dialog opens and stays ticked whatever the dialog
        /// returns.
        /// </summary>
        private void StaticListSelect_Click(object sender, EventArgs e)
        {
            FilterFolders.Checked = true;
            FolderFilterForm filterselect = new FolderFilterForm(false);
            filterselect.ShowDialog();

        }





        private void OnPremExportPublicFolder_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void ExportPFOnlineToPst_CheckedChanged(object sender, EventArgs e)
        {

        }



        private void groupBox3_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs SelectPublicFolder through a delegate's BeginInvoke and then waits on EndInvoke, so
        /// the UI thread blocks until the selection finishes, while AfterPublicFolderSelect is
        /// called back on a pool thread. EndInvoke rethrows an error from SelectPublicFolder; the
        /// error is written to the sync log, and the cursor stays as the wait cursor because the
        /// reset is skipped.
        /// </summary>
        private void pfSourceRoot_Click(object sender, EventArgs e)
        {

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                SelectPublicFolderDelegate SelectERootTransferFold = new SelectPublicFolderDelegate(SelectPublicFolder);
               

                IAsyncResult asyncResult = SelectERootTransferFold.BeginInvoke(new AsyncCallback(AfterPublicFolderSelect), "");
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                SelectERootTransferFold.EndInvoke(asyncResult);
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                UpdateSyncLogTextBox("Sync Folder exeception : " + ex.Message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Opens the public folder picker over a freshly built tree, telling it whether a PST mode
        /// is ticked, and then shows the chosen destination path when one is set.
        /// </summary>
        private void pfSelectDestinationPf_Click(object sender, EventArgs e)
        {
            bool isExportToPST = false;
            if (ExportPFOnlineToPst.Checked || pfFilteredExport.Checked || OnPremExportPublicFolder.Checked)
                isExportToPST = true;
            TNRoot = BuildTreePubilicFolder("Public Folder Root");
         

            SelectPublicFolderDestination pfselectform= new SelectPublicFolderDestination(TNRoot, pfrUseEWS.Checked,isExportToPST);
            pfselectform.ShowDialog();

            // Only the first entry of SelectedPublicFolderDestination is shown; a null value
            // leaves the text box unchanged.
            if (!(SelectedPublicFolderDestination == null))
            {
                this.npfDestinationFld.Text = SelectedPublicFolderDestination[0];
            }
            // For PST exports the dialog keeps the chosen folder as the source; its path updates the
            // root label, which AddToExportQueue_Click uses as the queued name.
            if (isExportToPST && SelectedPublicFolderSource != null)
                updatePSTLable(SelectedPublicFolderSource.FolderPath, pfExportRootLable);

        }
    }
}
