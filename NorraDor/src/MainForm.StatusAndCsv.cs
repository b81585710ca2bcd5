/*
 * Marshals status updates from worker threads onto the UI thread and manages the import queue.
 * Most helpers check InvokeRequired and re-post themselves with BeginInvoke before touching
 * controls. timer1_Tick drains the shared LogString buffer and pushes counters (errorCount,
 * TotalItemCount, folder values, MailboxStats rates) into labels, log boxes and the progress bar
 * on each tick. The queue lives in two places kept in step: pstImportList, keyed by queue number
 * string, and the pstImportdt table that the grids bind to. The queue is loaded from a CSV file
 * with a quote-aware parser, removed row by row, and saved back out as CSV, with link-cell
 * handlers opening files recorded in LogLink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorraDor;
using System.Collections;
using System.Threading;
using System.Data;
using System.Net;

using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using System.Windows.Automation;
using NorraDor.Migrator;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;
using NorraDor.Forms;
using static NorraDor.Utilities.Utils;
using Microsoft.Exchange.WebServices.Data;
using System.Web;
using Microsoft.Win32;
using System.Security.Principal;
using Redemption;


namespace NorraDor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Finds the Invoke pattern on a UI Automation element and passes it to ClickOkayClick to
        /// press it. If the element does not support the pattern, GetCurrentPattern throws and the
        /// catch ignores it, so nothing is clicked and no error reaches the caller.
        /// </summary>
        public void ClickOkay(AutomationElement appElement, string vnValue)
        {
            if (InvokeRequired)
            {
                // BeginInvoke is asynchronous: the calling thread does not wait, and the same
                // method runs again later on the UI thread, where InvokeRequired is false.
                this.BeginInvoke(new updateAuth(ClickOkay), new object[] { appElement, vnValue });
                return;
            }

            try
            {
                InvokePattern ivPattern = (InvokePattern)appElement.GetCurrentPattern(InvokePattern.Pattern);

                ClickOkayClick(ivPattern);
            }
            catch
            {
                // Do Nothing
            }
        }

        /// <summary>
        /// Presses the control behind an already obtained InvokePattern, on the UI thread.
        /// </summary>
        public void ClickOkayClick(InvokePattern ivPattern)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new ClickOkayDelegate(ClickOkayClick), new object[] { ivPattern });
                return;
            }

            try
            {
                // Invoke acts like a user click on the element; any failure, such as the element
                // having closed, is swallowed.
                ivPattern.Invoke();
            }
            catch
            {
                //Do Nothing
            }

        }

        /// <summary>
        /// Sets the bar's Maximum 1000 above the expected total. Example: value 5000 gives Maximum
        /// 6000, so ProgressVal still accepts counts from 5000 to 5999 that run past the estimate.
        /// </summary>
        public void ProgressMax(int value, ProgressBar pgBar)
        {
            IAsyncResult invoke = null;
            if (InvokeRequired)
            {
                invoke = this.BeginInvoke(new ProgressIntergerParameterDelegate(ProgressMax), new object[] { value, pgBar });
                return;
            }

            pgBar.Maximum = value + 1000;

            if (invoke != null)
            {
                this.EndInvoke(invoke);
            }
        }

        /// <summary>
        /// Moves the bar only while the value stays below Maximum. A value at or above Maximum is
        /// dropped instead of reaching the setter, which would throw. Example: with Maximum 6000,
        /// 5999 is shown and 6000 is ignored, leaving the bar at its previous position.
        /// </summary>
        public void ProgressVal(int value, ProgressBar pgBar)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new ProgressIntergerParameterDelegate(ProgressVal), new object[] { value, pgBar });
                return;
            }

            // Strictly greater, so a value equal to Maximum is also skipped.
            if (pgBar.Maximum > value)
            {
                pgBar.Value = value;
            }
        }

        /// <summary>
        /// Adds a link column to a grid only when the grid's last column has a different header
        /// text. This stops repeated calls from stacking copies of the same column at the end.
        /// </summary>
        public void AddGridRow(DataGridViewLinkColumn value, DataGridView dgView)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new AddGridRowDelegate(AddGridRow), new object[] { value, dgView });
                return;
            }

            // Only the last column is compared, so a matching header elsewhere in the grid does
            // not block the add.
            if (dgView.Columns[dgView.Columns.Count - 1].HeaderText != value.HeaderText)
            {
                dgView.Columns.Add(value);
                // The double-click handler is attached in the same branch, once for each time a
                // column is actually added.
                dgView.CellContentDoubleClick += new DataGridViewCellEventHandler(ImportFinishedGrid_CellContentClick);
            }
        }

        /// <summary>
        /// Sets any label's text on the UI thread. timer1_Tick uses it for most of its counter
        /// labels.
        /// </summary>
        public void updatePSTLable(string value, Label label)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new PSTNameParameterDelegate(updatePSTLable), new object[] { value, label });
                return;
            }

            label.Text = value;
        }

        /// <summary>
        /// Runs on each timer tick. It takes the text gathered in LogString since the previous tick
        /// and empties the buffer, so each tick prepends only new text. It then refreshes the error
        /// count, progress bar, item and folder counters and the transfer-rate labels from shared
        /// fields.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            string mystring = LogString;
            LogString = "";
            try
            {
                // In hierarchy-sync mode the log goes to the sync text box and the destination
                // folder count is shown. Otherwise it goes to the main log box.
                if (pfHFSyncLog)
                {
                    UpdateSyncLogTextBox(mystring);
                    updatePSTLable(dstFldCount.ToString(), pfDstFldCount);
                }
                else
                {
                    UpdateLogTextBox(mystring);
                }

                UpdateErrorCountLabel(errorCount.ToString());

                // When cleanup is flagged and the process thread is alive, lastcleanup is reset to
                // now only if it is older than one minute. Example: last set at 10:00:00, tick at
                // 10:00:30 leaves it, tick at 10:01:05 resets it.
                if (startcleanup)
                {
                    if (ProcessThread != null)
                    {
                       
                        if (ProcessThread.IsAlive)
                        {
                            if (lastcleanup < DateTime.Now.AddMinutes(-1))
                            {
                                lastcleanup = DateTime.Now;
                            }
                        }
                    }
                   
                }

                // Compares the processed-size counter against the Maximum that ProgressMax set.
                // Values past it are ignored by ProgressVal.
                ProgressVal(pstProccessedSized, TotalProgressBar);
                updatePSTLable(TotalItemCount.ToString(), TotalItemsProcessed);
                updatePSTLable(CurrentFolderName, FolderNameLable);
                updatePSTLable(CurrentFolderItemCountCVal.ToString(), FolderTotalItemsVal);
                updatePSTLable(CurrentFolderItemCountProcessedVal.ToString(), FolderCurrentItemProcessedVal);
                // Positive values are divided by 1024 and shown with an " MB" suffix. Zero or
                // negative values are shown as-is, with no suffix.
                if (CurrentFolderDataProccessed > 0)
                {
                    updatePSTLable((CurrentFolderDataProccessed / 1024).ToString() + " MB", FolderDataProcessedVal);
                }
                else
                {
                    updatePSTLable(CurrentFolderDataProccessed.ToString(), FolderDataProcessedVal);
                }
                // The queue label shows overSizeCount rather than a queue length.
                updatePSTLable(overSizeCount.ToString(), ImpQueueNumb);
                updatePSTLable(errorCount.ToString(), ErrorCountLabel);
                // CalculateStatistics on MigratorFactor runs before the two averages are read from
                // MailboxStats on each tick where stats exist.
                if (MailboxStats != null)
                {
                    

                    MigratorFactor.CalculateStatistics();
                    updatePSTLable(MailboxStats.AverageTransferRateItems.ToString(), avRateItemVal);
                    updatePSTLable(MailboxStats.AverageTransferRateMB.ToString(), avRatembVal);
                }

            }
            catch (Exception Ex)
            {
                // Any exception in the tick is logged and swallowed, so the timer keeps firing and
                // the next tick tries again. The text taken from LogString at the start of this
                // tick is not put back.
                Utilities.Utils.DebugLog("Problems with timer " + Ex.Message, false);
            }
        }

        /// <summary>
        /// Prepends new text so the newest entries are at the top. Once the existing text is over
        /// 10000 characters, only its first 10000 are kept below the new value, dropping the oldest
        /// lines at the bottom. Example: 12000 existing plus 200 new gives 10200 characters.
        /// </summary>
        public void UpdateLogTextBox(string value)
        {
            IAsyncResult invoke = null;
            if (InvokeRequired)
            {
                invoke = this.BeginInvoke(new StatusStringParameterDelegate(UpdateLogTextBox), new object[] { value });
                return;
            }

            if (LogTextBox.Text.Length > 10000)
            {
                LogTextBox.Text =  value + LogTextBox.Text.Substring(0, 10000);
            }
            else
            {
                LogTextBox.Text = value + LogTextBox.Text;
            }
          
            if (invoke != null)
            {
                this.EndInvoke(invoke);
            }
        }

        /// <summary>
        /// Same newest-first, 10000-character trim as UpdateLogTextBox, applied to the
        /// hierarchy-sync log box that timer1_Tick picks when pfHFSyncLog is set.
        /// </summary>
        public void UpdateSyncLogTextBox(string value)
        {
            IAsyncResult invoke = null;
            if (InvokeRequired)
            {
                invoke = this.BeginInvoke(new StatusStringParameterDelegate(UpdateSyncLogTextBox), new object[] { value });
                return;
            }

            if (hsHsyncLogText.Text.Length > 10000)
            {
                hsHsyncLogText.Text = value + hsHsyncLogText.Text.Substring(0, 10000);
            }
            else
            {
                hsHsyncLogText.Text = value + hsHsyncLogText.Text;
            }

            if (invoke != null)
            {
                this.EndInvoke(invoke);
            }
        }

        /// <summary>
        /// Sets the error count label from a worker thread. timer1_Tick also sets the same label
        /// through updatePSTLable.
        /// </summary>
        public void UpdateErrorCountLabel(string value)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new StatusStringParameterDelegate(UpdateErrorCountLabel), new object[] { value });
                return;
            }

            ErrorCountLabel.Text = value;
        }

        /// <summary>
        /// Switches the wizard tab control to the given page, so worker code can move the wizard
        /// forward.
        /// </summary>
        public void UpdateWizardPage(TabPage value)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new UpdateWizardPageDelgate(UpdateWizardPage), new object[] { value });
                return;
            }

            wizardPages1.SelectedTab = value;
        }

        /// <summary>
        /// Removes the selected queue rows. For each selected grid row, it finds the first table
        /// row whose column 0 (the queue number) matches the grid's first cell. It then removes
        /// that entry from pstImportList, which is keyed by the same string, and deletes the row
        /// from pstImportdt. Because the grid is bound to that table, the grid updates too.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow selRow in pstImportGrid3.SelectedRows)
            {
                foreach (DataRow deleteRow in pstImportdt.Rows)
                {
                    if (deleteRow[0].ToString() == selRow.Cells[0].Value.ToString())
                    {
                        // The ContainsKey check lets a table row with no dictionary entry still be
                        // deleted without an exception.
                        if (pstImportList.ContainsKey(deleteRow[0].ToString()))
                        {
                            pstImportList.Remove(deleteRow[0].ToString());
                        }

                        pstImportdt.Rows.Remove(deleteRow);
                        // Leaving the inner loop right after Rows.Remove is needed: moving on
                        // through the row collection after changing it would throw. It also means
                        // only one table row is removed for each selected grid row.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the import and export queue tables into one comma-separated file. The import
        /// table comes first, then the export table, each with its own line of column names; a
        /// table with no rows writes nothing. Any exception, such as a write-protected path or a
        /// cancelled dialog, is swallowed and nothing is reported.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                // The dialog opens in the folder named by the TEMP environment variable.
                saveFileDialog1.InitialDirectory = Environment.GetEnvironmentVariable("temp");
                saveFileDialog1.ShowHelp = true;
                saveFileDialog1.ShowDialog();

                if (saveFileDialog1.FileName != null)
                {
                    StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false);
                    if (pstImportdt.Rows.Count > 0)
                    {
                        int iColCount = pstImportdt.Columns.Count;
                        for (int i = 0; i < iColCount; i++)
                        {
                            // Writing a DataColumn writes its ToString, which gives the column
                            // name for header use.
                            sw.Write(pstImportdt.Columns[i]);
                            // A comma goes between fields but none after the last, so each line
                            // has exactly Columns.Count - 1 separators.
                            if (i < iColCount - 1)
                            {
                                sw.Write(",");
                            }
                        }
                        sw.Write(sw.NewLine);

                        foreach (DataRow dr in pstImportdt.Rows)
                        {
                            for (int i = 0; i < iColCount; i++)
                            {
                                // DBNull cells leave an empty field, and the separator is still
                                // written so later columns stay aligned. Values are written as-is,
                                // with no quoting.
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i].ToString());
                                }
                                if (i < iColCount - 1)
                                {
                                    sw.Write(",");
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }

                    // The export table reuses the same writer, so its header line follows straight
                    // after the last import row.
                    if (pstExportdt.Rows.Count > 0)
                    {
                        int iColCount = pstExportdt.Columns.Count;
                        for (int i = 0; i < iColCount; i++)
                        {
                            sw.Write(pstExportdt.Columns[i]);
                            if (i < iColCount - 1)
                            {
                                sw.Write(",");
                            }
                        }
                        sw.Write(sw.NewLine);

                        foreach (DataRow dr in pstExportdt.Rows)
                        {
                            for (int i = 0; i < iColCount; i++)
                            {
                                if (!Convert.IsDBNull(dr[i]))
                                {
                                    sw.Write(dr[i].ToString());
                                }
                                if (i < iColCount - 1)
                                {
                                    sw.Write(",");
                                }
                            }
                            sw.Write(sw.NewLine);
                        }
                    }
                    // Close flushes the buffered text to disk. An exception before this line skips
                    // it, since the writer is not in a using block.
                    sw.Close();
                }
            }
            catch
            {

            }


        }

        private void adrReWriteRadio_CheckedChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Starts a fresh CSV load. It clears the queue dictionary and restarts queue numbers at 0,
        /// then parses the file and rebinds both grids to pstImportdt. Only the dictionary and
        /// counter are reset here; rows already in the table are left as they are.
        /// </summary>
        private void ImportFromCSV_Click(object sender, EventArgs e)
        {
            pstImportList = new Dictionary<string, ImportQueueItem>();
            QueueNumber = 0;

            ImportFromCSV_ClickOld(sender, e);
            

            pstImportQueue2.DataSource = pstImportdt;
            pstImportGrid3.DataSource = pstImportdt;
            // Column 0 holds the internal queue number, which stays hidden. It is still what
            // button1_Click matches on.
            pstImportGrid3.Columns[0].Visible = false;
            pstImportGrid3.Columns[1].Width = 50;
            pstImportGrid3.Columns[2].Width = 180;
            pstImportGrid3.Columns[3].Width = 180;
            pstImportGrid3.Columns[4].Width = 100;
            
            
        }
        /// <summary>
        /// Reads a queue CSV chosen by the user. Its first line is the header row and must contain
        /// "destination" (any case). Every following line longer than 3 characters becomes one
        /// ImportQueueItem. Each optional column overrides the matching form control, and the form
        /// value is the default when the column is absent.
        /// </summary>
        private void ImportFromCSV_ClickOld(object sender, EventArgs e)
        {
            OpenFileDialog oFiles = new OpenFileDialog();
            oFiles.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            oFiles.FilterIndex = 1;
            oFiles.Multiselect = false;
            oFiles.InitialDirectory = defaultlocation;

            oFiles.ShowDialog();

            // An empty FileName means the dialog was cancelled, so nothing is read.
            if (oFiles.FileName != "")
            {

                try
                {
                    FileInfo finfo = new FileInfo(oFiles.FileName);
                    bool headerRow = true;
                    using (StreamReader csvfile = new StreamReader(oFiles.FileName))
                    {
                        string line;
                        string[] row;
                        // Maps each lower-cased header name to its column index. Example:
                        // "Mailbox,PSTFileName,Destination" gives mailbox=0, pstfilename=1,
                        // destination=2. A repeated header name makes Add throw, and the load ends
                        // with a parse-error message.
                        Dictionary<string, int> headerList = new Dictionary<string, int>();

                        while ((line = csvfile.ReadLine()) != null)
                        {
                            // The header check is a substring test on the raw line. A header such
                            // as "DestinationMailbox" passes it even though no "destination" key
                            // is created, so later rows fall back to the ArchiveRadio setting.
                            if (headerRow && !line.ToLower().Contains("destination"))
                            {
                                string headerWarning = Messages.ImportCSVHeaderMissing();

                                GenericWarning tmpWindow = new GenericWarning("CSV Header Row missing", 530, 1000, headerWarning, true, false);
                                tmpWindow.ShowDialog();

                                // This message is matched in the catch block so that no second
                                // error box appears after the warning.
                                throw new Exception("HeaderWarning");

                            }

                            // Lines of 3 characters or fewer, such as blank lines or ",,", are
                            // skipped without changing the header state.
                            if (line.Length > 3)
                            {
                                if (headerRow)
                                {
                                    // The header row is split on commas with no quote handling or
                                    // trimming, so a header written as " Mailbox" is stored as "
                                    // mailbox" and will not match.
                                    row = line.Split(',');
                                    headerRow = false;
                                    int icount = 0;
                                    foreach (string header in row)
                                    {
                                        headerList.Add(header.ToLower(), icount);
                                        icount += 1;
                                    }
                                }
                                else
                                {
                                    // The array is sized to the header count. A data line with
                                    // more fields than headers indexes past the end and aborts the
                                    // load through the catch. A line with fewer fields leaves the
                                    // remaining entries null.
                                    row = new string[headerList.Count];

                                    bool inquote = false;
                                    string splitstring = "";
                                    int columnnumber = 0;

                                    //parse the line
                                    for (int i = 0; i <= line.Length; i++)
                                    {
                                        // The loop runs one step past the last character, so the
                                        // final field is written here because no trailing comma
                                        // ends it.
                                        if (i == line.Length)
                                        {
                                            //write last item into the array                                            
                                            row[columnnumber] = splitstring.Trim();
                                        }
                                        else
                                        {
                                            // Character-by-character state machine. A comma
                                            // outside quotes ends a field, a comma inside quotes
                                            // is kept, and each quote character flips inquote and
                                            // is dropped. Example: a,"b,c",d gives a / b,c / d.
                                            // Doubled quotes vanish: "x""y" gives xy.
                                            string tmpstr = line.Substring(i, 1);
                                            if (tmpstr == ",")
                                            {
                                                //this is a column split if we are not in a quote so write the column
                                                if (!inquote)
                                                {
                                                    //write the column
                                                    row[columnnumber] = splitstring.Trim();

                                                    splitstring = "";
                                                    columnnumber += 1;
                                                    continue;
                                                }
                                                else
                                                {
                                                    splitstring += tmpstr;
                                                    continue;
                                                }
                                            }


                                            if (tmpstr == "\"")
                                            {
                                                if (!inquote)
                                                {
                                                    inquote = true;
                                                    continue;
                                                }
                                                else
                                                {
                                                    inquote = false;
                                                    continue;
                                                }
                                            }

                                            splitstring += tmpstr;
                                        }

                                    }

                                    ImportQueueItem newitem = new ImportQueueItem();

                                    // The PST picker's placeholder text selects PST mode, which
                                    // needs a pstfilename column. Any other text means
                                    // mailbox-to-mailbox mode, which needs sourcemailbox and
                                    // stores the source address in PSTFileName as well.
                                    if (SelPST.Text == "Select PST File")
                                    {
                                        //Make sure there is a pstfilename column in the file
                                        if (!headerList.ContainsKey("pstfilename"))
                                        {
                                            MessageBox.Show("Error the CSV file must have a PSTFileName column");
                                            // break leaves the reading loop. Rows queued before
                                            // this line stay in the queue and the rest of the file
                                            // is ignored.
                                            break;
                                        }

                                        newitem.ImportType = "PST";
                                        string filename = row[headerList["pstfilename"]];
                                        newitem.PSTFileName = row[headerList["pstfilename"]];

                                    }
                                    else
                                    {
                                        //make sure there is a sourcemailbox column in the file
                                        if (!headerList.ContainsKey("sourcemailbox"))
                                        {
                                            MessageBox.Show("Error the CSV file must have a SourceMailbox column");
                                            break;
                                        }

                                        newitem.ImportType = "Mailbox";
                                        string mailboxsource = row[headerList["sourcemailbox"]];
                                        newitem.PSTFileName = row[headerList["sourcemailbox"]];
                                    }


                                    //Make sure there is a mailbox Column in the file
                                    if (!headerList.ContainsKey("mailbox"))
                                    {
                                        MessageBox.Show("Error the CSV file must have a Mailbox column");
                                        break;
                                    }


                                    newitem.PrimarySMTPAddress = row[headerList["mailbox"]];

                                    // With forwarding on, the target address comes from a
                                    // targetaddress column if present. Otherwise it is looked up
                                    // in the destination mailbox list by case-insensitive primary
                                    // SMTP match. The loop does not stop at the first match, so
                                    // the last matching mailbox wins.
                                    if (SetForwardPostMig.Checked)
                                    {
                                        if (headerList.ContainsKey("targetaddress"))
                                        {
                                            newitem.OnMicrosoftAddress = row[headerList["targetaddress"]];

                                        }
                                        else
                                        {
                                            // found starts true and is cleared on a match, so true
                                            // after the loop means no mailbox matched.
                                            bool found = true;
                                            foreach (GMMailbox destmailbox in dmDestinationMailboxList.Values)
                                            {
                                                if (destmailbox.PrimarySMTPAddress.ToLower() == newitem.PrimarySMTPAddress.ToLower())
                                                {
                                                    newitem.OnMicrosoftAddress = destmailbox.OnMicrosoftAddress;
                                                    found = false;
                                                }

                                            }

                                            if (found)
                                            {
                                                MessageBox.Show("No target address found for " + newitem.PrimarySMTPAddress);
                                                // This exception ends the whole load through the
                                                // catch, so the user sees this message and then a
                                                // second "Error parsing CSV file" box.
                                                throw new Exception("No target address found for " + newitem.PrimarySMTPAddress);

                                            }


                                        }
                                    }

                                    if (headerList.ContainsKey("useewsimpersonation"))
                                    {
                                        // Only the text "true" (any case) enables impersonation;
                                        // any other value, including empty, disables it.
                                        if (row[headerList["useewsimpersonation"]].ToLower() == "true")
                                        {
                                            newitem.useEWSImpersonation = true;

                                        }
                                        else
                                        {
                                            newitem.useEWSImpersonation = false;
                                        }
                                    }
                                    else
                                    {
                                        newitem.useEWSImpersonation = UseEWSImpersonation.Checked;
                                    }



                                    // The default label is "Archive". A destination cell of
                                    // "mailbox" (any case) means the primary mailbox; any other
                                    // value, empty included, means the archive.
                                    string Destination = "Archive";
                                    if (headerList.ContainsKey("destination"))
                                    {
                                        if (row[headerList["destination"]].ToLower() == "mailbox")
                                        {
                                            Destination = "Mailbox";
                                            newitem.useArchive = false;


                                        }
                                        else
                                        {
                                            newitem.useArchive = true;
                                        }
                                    }
                                    else
                                    {
                                        // With no destination column, both the label and
                                        // useArchive follow ArchiveRadio.
                                        if (!ArchiveRadio.Checked)
                                        {
                                            Destination = "Mailbox";
                                        }

                                        newitem.useArchive = ArchiveRadio.Checked;

                                    }

                                    if (headerList.ContainsKey("usepstrootname"))
                                    {
                                        // This and the later yes/no columns use the opposite rule
                                        // to useewsimpersonation: only "false" turns the option
                                        // off, and any other text, including empty, turns it on.
                                        if (row[headerList["usepstrootname"]].ToLower() == "false")
                                        {
                                            newitem.usePSTRootName = false;

                                        }
                                        else
                                        {
                                            newitem.usePSTRootName = true;
                                        }
                                    }
                                    else
                                    {
                                        newitem.usePSTRootName = UsePSTName.Checked;
                                    }

                                    // Every queued item gets credentials built from the current
                                    // user name and password boxes at load time.
                                    newitem.Credentials = new NetworkCredential(unUserName.Text, pnPassword.Text);

                                    if (headerList.ContainsKey("useaddressrewrite"))
                                    {
                                        if (row[headerList["useaddressrewrite"]].ToLower() == "false")
                                        {
                                            newitem.useAddressReWrite = false;

                                        }
                                        else
                                        {
                                            newitem.useAddressReWrite = true;
                                        }
                                    }
                                    else
                                    {
                                        newitem.useAddressReWrite = adrReWriteRadio.Checked;
                                    }

                                    if (headerList.ContainsKey("dontimportdeleteditems"))
                                    {
                                        if (row[headerList["dontimportdeleteditems"]].ToLower() == "false")
                                        {
                                            newitem.DontImportDeletedItems = false;

                                        }
                                        else
                                        {
                                            newitem.DontImportDeletedItems = true;
                                        }
                                    }
                                    else
                                    {
                                        newitem.DontImportDeletedItems = DontImportDeletedItems.Checked;
                                    }

                                    if (headerList.ContainsKey("includefolders"))
                                    {
                                        // Folder lists are separated by ';' and empty entries are
                                        // skipped. Example: "Inbox;;Sent" adds Inbox and Sent.
                                        // Split always returns at least one entry, so
                                        // FilterFolders becomes true whenever the column exists,
                                        // even for an empty cell. A null cell from a short line
                                        // makes Split throw.
                                        string[] folderlist = row[headerList["includefolders"]].Split(';');
                                        foreach (string folderitem in folderlist)
                                        {
                                            newitem.FilterFolders = true;
                                            if (folderitem != "") { newitem.Folders.Add(folderitem); }

                                        }
                                    }

                                    if (headerList.ContainsKey("includesubfolders"))
                                    {
                                        if (row[headerList["includesubfolders"]].ToLower() == "false")
                                        {
                                            newitem.FolderFilterIncludeSubfolders = false;
                                        }
                                        else
                                        {
                                            newitem.FolderFilterIncludeSubfolders = true;
                                        }
                                    }

                                    if (headerList.ContainsKey("excludefolders"))
                                    {
                                        // Because FilterFolders is set whenever an includefolders
                                        // column exists, a file with both columns aborts on its
                                        // first data row, even if one cell is empty.
                                        if (newitem.FilterFolders) { throw new Exception("You can't use IncludeFolder with ExcludeFolder these are mutually exclusive"); }
                                        string[] folderlist = row[headerList["excludefolders"]].Split(';');
                                        foreach (string folderitem in folderlist)
                                        {
                                            if (folderitem != "") { newitem.ExcludeFolders.Add(folderitem); }

                                        }
                                    }

                                    if (headerList.ContainsKey("excludesubfolders"))
                                    {

                                        if (row[headerList["excludesubfolders"]].ToLower() == "false")
                                        {
                                            newitem.ExcludeSubFolders = false;
                                        }
                                        else
                                        {
                                            newitem.ExcludeSubFolders = true;
                                        }
                                    }


                                    // The queue number string is both the item's QueueNumber and
                                    // its dictionary key, which lets button1_Click match grid rows
                                    // back to items.
                                    newitem.QueueNumber = QueueNumber.ToString();

                                    pstImportList.Add(QueueNumber.ToString(), newitem);


                                    // FileInfo splits a PST path into its Name and DirectoryName
                                    // for the grid's file and folder columns.
                                    FileInfo filei = new FileInfo(newitem.PSTFileName);
                                    if (newitem.ImportType == "Mailbox")
                                    {
                                        // Row layout: queue number, type, destination mailbox,
                                        // source (file name or mailbox), location (folder or
                                        // "Mailbox"), destination label, status "Queued".
                                        pstImportdt.Rows.Add(new object[] { QueueNumber, newitem.ImportType, newitem.PrimarySMTPAddress, newitem.PSTFileName, "Mailbox", Destination, "Queued" });
                                    }
                                    else
                                    {
                                        pstImportdt.Rows.Add(new object[] { QueueNumber, newitem.ImportType, newitem.PrimarySMTPAddress, filei.Name, filei.DirectoryName, Destination, "Queued" });
                                    }

                                    QueueNumber++;


                                    // Clears the single-item selection fields on the form so
                                    // manual entry starts empty after a CSV load.
                                    selectedMailbox = "";

                                    pstFullName.Text = "";
                                    PstFileName.Text = "";
                                    PstSize.Text = "";
                                    dsMailboxName.Text = "";
                                    pstImportQueue2.DataSource = pstImportdt;
                                    pstImportGrid3.DataSource = pstImportdt;
                                    pstImportGrid3.Columns[0].Visible = false;
                                    pstImportGrid3.Columns[1].Width = 50;
                                    pstImportGrid3.Columns[2].Width = 180;
                                    pstImportGrid3.Columns[3].Width = 180;
                                    pstImportGrid3.Columns[4].Width = 100;
                                }

                            }


                        }
                    }

                }
                catch (Exception Ex)
                {
                    // For the header case the warning dialog was already shown, so only other
                    // errors get a message box and console output.
                    if (Ex.Message != "HeaderWarning")
                    {
                        MessageBox.Show("Error parsing CSV file " + Ex.Message, "CSV Parse Error");
                        Console.WriteLine(Ex.Message);
                    }

                }
            }
        }

        /// <summary>
        /// The permission-mapping radios, display name or SMTP address, are usable only while
        /// MigratePermissions is checked.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (MigratePermissions.Checked)
            {
                UseDisplayNameRadio.Enabled = true;
                UseSMTPAddress.Enabled = true;
            }
            else
            {
                UseDisplayNameRadio.Enabled = false;
                UseSMTPAddress.Enabled = false;
            }
        }

        /// <summary>
        /// After the license dialog closes, the licensed keys are scanned case-insensitively.
        /// "publicfolders" enables the public-folder import option. "exportonly" disables every
        /// import source and forces export to PST. Nothing here turns an option back on or off, so
        /// earlier settings persist.
        /// </summary>
        private void LicInfoButton_Click(object sender, EventArgs e)
        {
            LicenseForm license = new LicenseForm();
            license.ShowDialog();

            foreach (string licStr in LicencedDomains.Keys)
            {
                if (licStr.ToLower() == "publicfolders")
                {
                    Wave15ImportPF.Enabled = true;
                }

                if (licStr.ToLower() == "exportonly")
                {
                    FromPSTRadio.Enabled = false;
                    FromExchange.Enabled = false;
                    pfTreeRadio.Enabled = false;
                    ImportPSTFiltered.Enabled = false;

                    exportToPST.Checked = true;
                }
            }
        }

        /// <summary>
        /// Handles link clicks in the finished-jobs grid. Columns 5 to 7 open the path stored in
        /// LogLink under the row's first-cell value. Any other link column looks up "Rp" plus that
        /// value and opens that file from a reports folder under the user profile. Clicks on
        /// non-link columns do nothing.
        /// </summary>
        private void ImportFinishedGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (ImportFinishedGrid.Columns[e.ColumnIndex] is DataGridViewLinkColumn)
            {
                //Check to see if this is the log file column
                if (e.ColumnIndex == 7 || e.ColumnIndex == 6 || e.ColumnIndex == 5)
                {
                    string fileclick = ImportFinishedGrid[0, e.RowIndex].Value.ToString();

                    if (LogLink.Contains(fileclick))
                    {
                        // Process.Start hands the stored path to the shell, which opens it with
                        // the program associated with its file type.
                        Process.Start(LogLink[fileclick].ToString());
                    }
                }
                else
                {
                    string fileclick = ImportFinishedGrid[0, e.RowIndex].Value.ToString();
                    if (LogLink.Contains("Rp" + fileclick))
                    {
                        // The full path is the USERPROFILE environment variable plus a fixed
                        // reports subfolder plus the file name stored in LogLink.
                        Process.Start(Environment.GetEnvironmentVariable("userprofile") + @"\Kaseya\ExchangeMigrator\Reports\" + LogLink["Rp" + fileclick].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Any link column in this import grid opens the LogLink entry keyed by the row's
        /// first-cell value. If no entry exists, the click does nothing.
        /// </summary>
        private void ImportGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (pstImportGrid2.Columns[e.ColumnIndex] is DataGridViewLinkColumn)
            {
                string fileclick = pstImportGrid2[0, e.RowIndex].Value.ToString();

                if (LogLink.Contains(fileclick))
                {
                    Process.Start(LogLink[fileclick].ToString());
                }
            }
        }

        private void exportToPST_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets fsList and SelectedMailboxes, then opens a search dialog or a picker over the
        /// destination mailbox list, depending on skSkipGetMailboxes. After the dialog closes, the
        /// addresses are read from SelectedMailboxes and joined with a trailing semicolon. Example:
        /// two mailboxes give "a@x;b@y;". If nothing was chosen, the box is cleared.
        /// </summary>
        private void SelectSourceMailbox_Click(object sender, EventArgs e)
        {
            fsList = null;

            SelectedMailboxes = new List<GMMailbox>();
            if (skSkipGetMailboxes.Checked)
            {
                MailBoxSearch findUsers = new MailBoxSearch(unUserName.Text, pnPassword.Text, true);
                selectedMailbox = "";
                findUsers.ShowDialog();
            }
            else
            {
                // The picker gets a copy of the destination mailbox values and the show-size
                // setting.
                ExportMailboxSelect expressSM = new ExportMailboxSelect(dmDestinationMailboxList.Values.ToList(), ShowMBSize.Checked);
                selectedMailbox = "";
                expressSM.ShowDialog();
            }

            foreach (GMMailbox mb in SelectedMailboxes)
            {
                selectedMailbox = selectedMailbox + mb.PrimarySMTPAddress + ";";
            }
            srcMailboxName.Text = selectedMailbox;
        }

        /// <summary>
        /// Asks for the folder where PST files will be written, starting from the My Computer root.
        /// ShowDialog's result is not checked, so the text box takes whatever SelectedPath holds
        /// when the dialog closes.
        /// </summary>
        private void selectDirectory_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog2 = new FolderBrowserDialog();
            folderBrowserDialog2.Description = "Select PST destination folder";
            folderBrowserDialog2.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog2.ShowDialog();
            DnDirectoryName.Text = folderBrowserDialog2.SelectedPath;
        }
    }
}
