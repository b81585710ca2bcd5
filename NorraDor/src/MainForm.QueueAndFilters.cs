/*
 * Builds the form's import queue and message filters, and loads destination mailboxes from the
 * global address list. QueueAdd_Click reads the current selections into an ImportQueueItem. It
 * stores the item in pstImportList under the running QueueNumber and mirrors it as a row of
 * pstImportdt, which backs the queue grids. MailboxesFromGal fills dmDestinationMailboxList, which
 * the archive check in QueueAdd_Click and the routing in AfterMailboxesFromGal then read. The
 * filter panel is rendered three ways from the same checkboxes: an AQS query, a SQL-like
 * restriction in FilterString and a crawlFilter object. The remaining helpers re-post themselves
 * to the UI thread through BeginInvoke when called from another thread, so their effect happens
 * later.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using NorraDor.Utilities;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Adds one job to the import queue from the current form state. The archive check may
        /// cancel the add; otherwise the caption of SelPST picks one of three builders: PST file,
        /// public folder or source mailbox. Each builder validates its inputs and fills an
        /// ImportQueueItem. It adds the item to pstImportList keyed by the queue number and to
        /// pstImportdt as a "Queued" row. It then advances QueueNumber and clears the selection, so
        /// the next add starts empty.
        /// </summary>
        private void QueueAdd_Click(object sender, EventArgs e)
        {
            // Stays true unless the user cancels the archive warning; only then is nothing queued.
            bool selected = true;

            // check if mailbox has archive enabled
            if (ArchiveRadio.Checked == true && selectedMailbox != "")
            {

                // Every destination mailbox is scanned and matched on primary SMTP address, with
                // both sides lowercased. A match without an archive triggers the warning; a
                // selected address that is not in the list shows no warning at all.
                foreach (Custom_Objects.GMMailbox gmMailbox in dmDestinationMailboxList.Values)
                {
                    if (selectedMailbox.ToLower() == gmMailbox.PrimarySMTPAddress.ToLower() && gmMailbox.ArchiveEnabled == false)
                    {

                        Forms.GenericWarning warningW = new Forms.GenericWarning("No Archive warning", 200, 800, Utils.Messages.NoArchiveWarningImport(), true, true);
                        // Only Cancel stops the add; any other dialog result leaves selected true
                        // and the job is queued to the archive as chosen.
                        if (warningW.ShowDialog() == DialogResult.Cancel)

                        {
                            selected = false;

                        }

                    }

                }



            }


            if (selected == true)
            {

                Custom_Objects.ImportQueueItem newImportItem;
                // Branch on SelPST's caption: "Select PST File" queues a PST import, "Select
                // Folder" queues a public folder job, and any other caption queues a
                // mailbox-to-mailbox job.
                if (SelPST.Text == "Select PST File")
                {
                    // Both the destination mailbox and the full PST path must be set; otherwise a
                    // message box is shown and no state changes.
                    if (selectedMailbox != "" && pstFullName.Text != "")
                    {
                        newImportItem = new Custom_Objects.ImportQueueItem();
                        if (SelPST.Text == "Select PST File")
                            newImportItem.ImportType = "PST";
                        else
                        {
                            newImportItem.ImportType = "Mailbox";
                            newImportItem.msExchVersion = Migrator.MigratorFactor.GetExchangeVersion(PstFileName.Text, smSourceMailboxList);
                        }

                        newImportItem.PrimarySMTPAddress = selectedMailbox;
                        newImportItem.OnMicrosoftAddress = selectedOnMicrosoftAddress;
                        newImportItem.PSTFileName = pstFullName.Text;
                        // FileInfo supplies the PST's containing folder, which
                        // fi.Directory.FullName writes into the queue row further down.
                        var fi = new System.IO.FileInfo(pstFullName.Text);
                        newImportItem.useEWSImpersonation = UseEWSImpersonation.Checked;
                        newImportItem.useArchive = ArchiveRadio.Checked;
                        string destMailboxType = "Mailbox";
                        // This value only labels the queue row: Archive when the archive radio is
                        // set, replaced below by "Public Folder" for public folder imports.
                        if (ArchiveRadio.Checked == true)
                            destMailboxType = "Archive";
                        // Both arms copy the UsePSTName state, so usePSTRootName equals the
                        // checkbox whichever arm runs.
                        if (UsePSTName.Checked == true)
                        {
                            newImportItem.usePSTRootName = UsePSTName.Checked;
                        }
                        else
                        {
                            newImportItem.usePSTRootName = UsePSTName.Checked;

                        }

                        // Admin mode takes the admin user name and password boxes; otherwise the
                        // other credential boxes supply the NetworkCredential stored on the item.
                        if (UseAdminCredentialsRadio.Checked == true)
                        {
                            newImportItem.Credentials = new System.Net.NetworkCredential(unUserName.Text, pnPassword.Text);

                        }
                        else
                            newImportItem.Credentials = new System.Net.NetworkCredential(otUserName.Text, otPassword.Text);
                        if (adrReWriteRadio.Checked == true)
                        {
                            newImportItem.useAddressReWrite = true;
                        }
                        else
                        {
                            newImportItem.useAddressReWrite = false;
                        }

                        newImportItem.DontImportDeletedItems = DontImportDeletedItems.Checked;
                        // The queue number is kept as a string both here and as the pstImportList
                        // key, so the two match when the item is looked up.
                        newImportItem.QueueNumber = QueueNumber.ToString();


                        // Exclusions are copied only when the exclude box is checked and
                        // SkipFilterList has entries. ExcludeSubFolders is set only in that case
                        // and otherwise keeps the item's default.
                        if (frmPSTExcludeFolders.Checked == true)
                        {
                            if (SkipFilterList.Count > 0)
                            {
                                newImportItem.ExcludeSubFolders = frmPstExcludeSubFolders.Checked;

                                // Names are added one at a time to the item's own ExcludeFolders,
                                // so clearing SkipFilterList below leaves the queued item's
                                // exclusions in place.
                                foreach (string folder in SkipFilterList)
                                {
                                    newImportItem.ExcludeFolders.Add(folder);
                                }
                            }
                            // With reset-after-add checked, the exclusion list and its three
                            // checkboxes are cleared, so the next job starts without exclusions.
                            // Unchecked, they carry over to the next add.
                            if (frmPstResetFilterAfterAdd.Checked == true)
                            {
                                SkipFilterList.Clear();
                                frmPstResetFilterAfterAdd.Checked = false;
                                frmPSTExcludeFolders.Checked = false;
                                frmPstExcludeSubFolders.Checked = false;
                            }
                        }

                        // Include filtering copies FolderFilterList into the item's Folders, even
                        // when the list is empty, together with whether subfolders are included.
                        if (FrmPstFilterFolders.Checked == true)
                        {
                            newImportItem.FilterFolders = true;
                            foreach (string folder in FolderFilterList)
                            {
                                newImportItem.Folders.Add(folder);
                            }
                            newImportItem.FolderFilterIncludeSubfolders = FrmPstIncludeSubFolders.Checked;



                        }

                        // A public folder destination overrides the mailbox settings made above.
                        // The admin user name becomes the address, archive and PST-root naming are
                        // turned off, and the row's destination type reads "Public Folder".
                        if (ImportPSTToPublicFolder.Checked == true)
                        {
                            // The Contains check makes the header rename happen once. After that
                            // the column is named "Destination Root" and later adds skip it.
                            if (pstImportdt.Columns.Contains("DestinationMailbox"))
                                pstImportdt.Columns["DestinationMailbox"].ColumnName = "Destination Root";

                            newImportItem.PublicFolderDestination = true;
                            newImportItem.PrimarySMTPAddress = unUserName.Text;
                            newImportItem.useArchive = false;
                            newImportItem.usePSTRootName = false;
                            // SelectedPublicFolderDestination holds the chosen folder's path at
                            // index 0 and its id at index 1, stored under DestinationPath and
                            // DestinationId.
                            newImportItem.PublicFolders.Add("DestinationPath", SelectedPublicFolderDestination[0]);
                            newImportItem.PublicFolders.Add("DestinationId", SelectedPublicFolderDestination[1]);
                            destMailboxType = "Public Folder";
                        }
                        // Dictionary.Add throws if the key already exists. QueueNumber is
                        // incremented right after the row is added, so the next add in this method
                        // uses a new key.
                        pstImportList.Add(QueueNumber.ToString(), newImportItem);


                        // Values fill pstImportdt's columns in order: queue number, type,
                        // destination mailbox, PST file name, PST folder, destination type and
                        // status. The mailbox shown is selectedMailbox even when a public folder
                        // import stored the admin name on the item.
                        this.pstImportdt.Rows.Add(QueueNumber, newImportItem.ImportType, selectedMailbox, PstFileName.Text, fi.Directory.FullName, destMailboxType, "Queued");
                        QueueNumber++;
                        // Clearing selectedMailbox and the file fields means a second click
                        // without new selections shows the message box instead of queueing the
                        // same job again.
                        selectedMailbox = "";
                        this.pstFullName.Text = "";
                        this.PstFileName.Text = "";
                        this.PstSize.Text = "";
                        dsMailboxName.Text = "";
                        // Both queue grids are bound to the same table, so the new row appears in
                        // each.
                        this.pstImportQueue2.DataSource = this.pstImportdt;
                        this.pstImportGrid3.DataSource = this.pstImportdt;
                        // The first grid column receives the queue number from Rows.Add and is
                        // hidden; the next four get fixed widths, which requires at least five
                        // columns in the grid.
                        pstImportGrid3.Columns[0].Visible = false;
                        pstImportGrid3.Columns[1].Width = 50;
                        pstImportGrid3.Columns[2].Width = 180;
                        pstImportGrid3.Columns[3].Width = 180;
                        pstImportGrid3.Columns[4].Width = 100;
                        // The include filter has its own reset box, independent of the exclusion
                        // reset above. Unchecked, the folder list and its checkboxes carry over to
                        // the next job.
                        if (FrmPstResetFilter.Checked == true)
                        {
                            FolderFilterList.Clear();
                            FrmPstFilterFolders.Checked = false;
                            FrmPstResetFilter.Checked = false;

                            FrmPstIncludeSubFolders.Checked = false;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Make sure you select a Mailbox and PST file");
                    }
                }

                else if (SelPST.Text == "Select Folder")
                {
                    // Both the folder path in pstFullName.Text and the selected mailbox gate this
                    // branch.
                    if (pstFullName.Text != "" && selectedMailbox != "")
                    {
                        // A public folder job carries the folder name and path, the permission and
                        // SMTP options, and SourceUserName in PSTFileName. No credentials or
                        // folder filters are set on it.
                        newImportItem = new Custom_Objects.ImportQueueItem();
                        newImportItem.ImportType = "PublicFolder";
                        newImportItem.PrimarySMTPAddress = selectedMailbox;
                        newImportItem.OnMicrosoftAddress = selectedOnMicrosoftAddress;
                        newImportItem.PSTFileName = SourceUserName.Text;
                        newImportItem.useEWSImpersonation = UseEWSImpersonation.Checked;
                        newImportItem.useArchive = ArchiveRadio.Checked;
                        newImportItem.usePSTRootName = UsePSTName.Checked;
                        newImportItem.PublicFolderName = PstFileName.Text;
                        newImportItem.PublicFolder = pstFullName.Text;
                        newImportItem.MigratePerms = MigratePermissions.Checked;
                        newImportItem.SMTPRes = UseSMTPAddress.Checked;

                        if (adrReWriteRadio.Checked == true)
                        {
                            newImportItem.useAddressReWrite = true;
                        }
                        else
                        {
                            newImportItem.useAddressReWrite = false;
                        }
                        // Only the archive radio changes the destination type here; the row's
                        // source-location column shows "Public Folder" instead of a path.
                        string destMailboxType = "Mailbox";
                        if (ArchiveRadio.Checked == true)
                            destMailboxType = "Archive";

                        newImportItem.DontImportDeletedItems = DontImportDeletedItems.Checked;
                        newImportItem.QueueNumber = QueueNumber.ToString();
                        pstImportList.Add(QueueNumber.ToString(), newImportItem);


                        this.pstImportdt.Rows.Add(QueueNumber, newImportItem.ImportType, selectedMailbox, PstFileName.Text, "Public Folder", destMailboxType, "Queued");
                        QueueNumber++;
                        selectedMailbox = "";
                        this.pstFullName.Text = "";
                        this.PstFileName.Text = "";
                        this.PstSize.Text = "";
                        dsMailboxName.Text = "";

                        // Only pstImportGrid3 is rebound in this branch, and its column widths are
                        // left as they are.
                        this.pstImportGrid3.DataSource = this.pstImportdt;

                        // The filter lists are reset by the same checkboxes as in the PST branch,
                        // but nothing from them is copied into this item.
                        if (frmPstResetFilterAfterAdd.Checked == true)
                        {
                            frmPstResetFilterAfterAdd.Checked = false;
                            frmPSTExcludeFolders.Checked = false;
                            frmPstExcludeSubFolders.Checked = false;
                            SkipFilterList.Clear();
                        }

                        if (FrmPstResetFilter.Checked == true)
                        {
                            FolderFilterList.Clear();
                            FrmPstFilterFolders.Checked = false;
                            FrmPstResetFilter.Checked = false;

                            FrmPstIncludeSubFolders.Checked = false;
                        }
                    }
                }
                else
                {
                    // The source mailbox name comes from PstFileName and must be set along with
                    // the destination mailbox; the message below names both.
                    if (selectedMailbox != "" && PstFileName.Text != "")
                    {
                        newImportItem = new Custom_Objects.ImportQueueItem();

                        // SelPST's caption is neither label in this branch, so the else arm runs:
                        // the item is typed Mailbox and its Exchange version is looked up by
                        // source name in smSourceMailboxList.
                        if (SelPST.Text == "Select PST File")
                            newImportItem.ImportType = "PST";
                        else
                        {
                            newImportItem.ImportType = "Mailbox";
                            newImportItem.msExchVersion = Migrator.MigratorFactor.GetExchangeVersion(PstFileName.Text, smSourceMailboxList);
                        }

                        newImportItem.PrimarySMTPAddress = selectedMailbox;
                        newImportItem.OnMicrosoftAddress = selectedOnMicrosoftAddress;
                        // PSTFileName here holds the source mailbox name, not a file path.
                        newImportItem.PSTFileName = PstFileName.Text;
                        newImportItem.useEWSImpersonation = UseEWSImpersonation.Checked;
                        newImportItem.useArchive = ArchiveRadio.Checked;


                        string destMailboxType = "Mailbox";
                        if (ArchiveRadio.Checked == true)
                            destMailboxType = "Archive";

                        if (UsePSTName.Checked == true)

                        {
                            newImportItem.usePSTRootName = UsePSTName.Checked;
                        }
                        else
                        {
                            newImportItem.usePSTRootName = UsePSTName.Checked;

                        }
                        if (UseAdminCredentialsRadio.Checked == true)
                        {
                            newImportItem.Credentials = new System.Net.NetworkCredential(unUserName.Text, pnPassword.Text);

                        }
                        else
                            newImportItem.Credentials = new System.Net.NetworkCredential(otUserName.Text, otPassword.Text);

                        if (adrReWriteRadio.Checked == true)
                        {
                            newImportItem.useAddressReWrite = true;
                        }
                        else
                        {
                            newImportItem.useAddressReWrite = false;
                        }
                        newImportItem.DontImportDeletedItems = DontImportDeletedItems.Checked;


                        if (frmPSTExcludeFolders.Checked == true)
                        {
                            if (SkipFilterList.Count > 0)
                            {
                                newImportItem.ExcludeSubFolders = frmPstExcludeSubFolders.Checked;

                                foreach (string folder in SkipFilterList)
                                {
                                    newImportItem.ExcludeFolders.Add(folder);
                                }
                            }
                            if (frmPstResetFilterAfterAdd.Checked == true)
                            {
                                frmPstResetFilterAfterAdd.Checked = false;
                                frmPSTExcludeFolders.Checked = false;
                                frmPstExcludeSubFolders.Checked = false;
                                SkipFilterList.Clear();
                            }
                        }

                        if (FrmPstFilterFolders.Checked == true)
                        {
                            newImportItem.FilterFolders = true;
                            foreach (string folder in FolderFilterList)
                            {
                                newImportItem.Folders.Add(folder);
                            }
                            newImportItem.FolderFilterIncludeSubfolders = FrmPstIncludeSubFolders.Checked;



                        }

                        // The queue number is set after the filters are copied; nothing above
                        // reads it, so the order has no effect.
                        newImportItem.QueueNumber = QueueNumber.ToString();
                        pstImportList.Add(QueueNumber.ToString(), newImportItem);
                        // The fifth column shows "Mailbox" as the source location rather than a
                        // folder path.
                        this.pstImportdt.Rows.Add(QueueNumber, newImportItem.ImportType, selectedMailbox, PstFileName.Text, "Mailbox", destMailboxType, "Queued");
                        QueueNumber++;
                        selectedMailbox = "";
                        this.pstFullName.Text = "";
                        this.PstFileName.Text = "";
                        this.PstSize.Text = "";
                        dsMailboxName.Text = "";
                        this.pstImportGrid3.DataSource = this.pstImportdt;
                        this.pstImportQueue2.DataSource = this.pstImportdt;

                        this.pstImportGrid3.DataSource = this.pstImportdt;
                        pstImportGrid3.Columns[0].Visible = false;
                        pstImportGrid3.Columns[1].Width = 50;
                        pstImportGrid3.Columns[2].Width = 180;
                        pstImportGrid3.Columns[3].Width = 180;
                        pstImportGrid3.Columns[4].Width = 100;
                        if (FrmPstResetFilter.Checked == true)
                        {
                            FolderFilterList.Clear();
                            FrmPstFilterFolders.Checked = false;
                            FrmPstResetFilter.Checked = false;

                            FrmPstIncludeSubFolders.Checked = false;
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Make sure you select a source and destination Mailbox");
                    }



                }
            }
        }

        /// <summary>
        /// Reads the global address list through an RDO session logged on with the given
        /// credentials. It replaces dmDestinationMailboxList with the mailboxes found, keyed by
        /// Exchange GUID. A failure before that assignment shows a message box and leaves the
        /// previous list in place; the cursor is reset either way. The parameters unUserName and
        /// pnPassword shadow the form's fields of the same names, so the credentials come from the
        /// arguments.
        /// </summary>
        public void MailboxesFromGal(string unUserName, string pnPassword, string SourceMailbox, bool AutoCachePassword)
        {
            try
            {
                Dictionary<string, Custom_Objects.GMMailbox> MBList = new Dictionary<string, Custom_Objects.GMMailbox>();

                // Each DLL path is made by replacing the executable's file name in the running
                // assembly's location, so both DLLs are looked for beside it.
                string dllLocation32 = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe", "ExRedemption.dll");
                string dllLocation64 = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("ExchangeMigrator.exe", "ExRedemption64.dll");
                Redemption.RedemptionLoader.DllLocation32Bit = dllLocation32;
                Redemption.RedemptionLoader.DllLocation64Bit = dllLocation64;

                Redemption.RDOSession rdoSession = Redemption.RedemptionLoader.new_RDOSession();
                rdoSession.MAPITimeoutShort = false;

                System.Net.NetworkCredential creds = new System.Net.NetworkCredential(unUserName, pnPassword);
                // auth runs on a separate thread while CreateProfile blocks this one. Because it
                // is a background thread, it cannot keep the process alive on its own.
                System.Threading.Thread authThread = new System.Threading.Thread(delegate ()
                {
                    auth();
                });

                authThread.IsBackground = true;
                authThread.Start();

                // CreateProfile returns the session used from here on, replacing the one created
                // above.
                rdoSession = RedemptionCode.RDOUtils.CreateProfile(rdoSession, creds, creds.UserName);

                try
                {
                    // Once the profile exists, the helper thread is stopped if still running; an
                    // exception from Abort is logged and not raised.
                    if (authThread.IsAlive)
                    {
                        authThread.Abort();
                    }
                }
                catch (Exception ex)
                {
                    Utilities.Utils.DebugLog("Auth Thread Exception " + ex.Message, false);
                }

                ADODB.Recordset rs = null;

                rs = null;

                // The query reads FullName and three property columns, each named by its property
                // tag URL. The field lookups below must use exactly the same names, wrapped in
                // double quotes.
                string sql = @"Select FullName,""http://schemas.microsoft.com/mapi/proptag/0x39FE001F"",""http://schemas.microsoft.com/mapi/proptag/0x39000003"",""http://schemas.microsoft.com/mapi/proptag/0x8C730102"" from Folder";


                // ExecSQL's result is cast to an ADODB recordset and walked row by row until EOF.
                rs = (ADODB.Recordset)rdoSession.AddressBook.GAL.AddressEntries.MAPITable.ExecSQL(sql);
                while (rs.EOF == false)
                {
                    // A failing row is skipped by the empty catch. MoveNext sits outside the try,
                    // so the loop still advances past a bad row.
                    try

                    {
                        string primarysmtpaddress = "";

                        // A missing or non-string value leaves the address empty; such a mailbox
                        // can still be added with an empty address.
                        if (rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x39FE001F\""].Value != null)
                        {
                            object data = rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x39FE001F\""].Value;

                            if (data is string)
                            {
                                primarysmtpaddress = (string)data;
                            }
                        }

                        // 99 is the fallback when the column is missing or not an int. It fails
                        // the objecttype == 0 test below, so such rows are dropped.
                        int objecttype = 99;

                        if (rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x39000003\""].Value != null)
                        {
                            object data = rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x39000003\""].Value;

                            if (data is int)
                            {
                                objecttype = (int)data;
                            }
                        }

                        string exchangeguid = "";

                        if (rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x8C730102\""].Value != null)
                        {
                            exchangeguid = rs.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x8C730102\""].Value.ToString();

                            if (exchangeguid != "")
                            {
                                // The hex string is regrouped into GUID form with the first three
                                // groups byte-reversed: 00112233445566778899AABBCCDDEEFF becomes
                                // 33221100-5544-7766-8899-AABBCCDDEEFF. A value shorter than 32
                                // characters makes Substring throw, and the row is skipped.
                                exchangeguid = exchangeguid.Substring(6, 2) + exchangeguid.Substring(4, 2) + exchangeguid.Substring(2, 2) + exchangeguid.Substring(0, 2) + "-" + exchangeguid.Substring(10, 2) + exchangeguid.Substring(8, 2) + "-" + exchangeguid.Substring(14, 2) + exchangeguid.Substring(12, 2) + "-" + exchangeguid.Substring(16, 4) + "-" + exchangeguid.Substring(20, 12);
                            }
                        }


                        // Only rows with a GUID and object type 0 become mailboxes. A duplicate
                        // GUID makes Add throw; the catch skips the row and the first entry stays.
                        if (exchangeguid != "" && objecttype == 0)
                        {
                            Custom_Objects.GMMailbox newMailbox = new Custom_Objects.GMMailbox();
                            newMailbox.ExchangeGuid = exchangeguid;
                            newMailbox.DisplayName = rs.Fields["FullName"].Value.ToString();
                            newMailbox.PrimarySMTPAddress = primarysmtpaddress;
                            MBList.Add(exchangeguid, newMailbox);
                        }
                    }
                    catch
                    {
                    }

                    rs.MoveNext();
                }



                // The field switches from the old list to the complete new one in a single
                // assignment, made after every row has been read.
                dmDestinationMailboxList = MBList;
                // Logoff, FinalReleaseComObject and GC.Collect release the COM session. They run
                // only on success, because an exception jumps straight to the catch.
                rdoSession.Logoff();
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(rdoSession);
                rdoSession = null;
                GC.Collect();

            }
            catch (Exception)

            {
                System.Windows.Forms.MessageBox.Show("Error trying to Mailboxes from GAL try using Remote Powershell instead");
            }

            // Runs after success and after the error message alike.
            this.Cursor = Cursors.Default;
        }


        /// <summary>
        /// Completion callback for a public folder selection; it hands the form's cursor to
        /// UpdateCursor, which re-posts itself to the UI thread when needed.
        /// </summary>
        private void AfterPublicFolderSelect(IAsyncResult result)
        {
            UpdateCursor(Cursor);
        }

        /// <summary>
        /// Completion callback once the mailbox list is loaded. It sets exitWait, empties the queue
        /// table and rebinds pstImportGrid2. It moves the wizard on only if mailboxes were found,
        /// then applies the licence rules.
        /// </summary>
        private void AfterMailboxesFromGal(IAsyncResult result)
        {
            exitWait = true;
            // Clear removes every queued row from pstImportdt, the same table QueueAdd_Click binds
            // to the other queue grids.
            pstImportdt.Clear();
            this.pstImportGrid2.DataSource = this.pstImportdt;

            pstImportGrid2.Columns[0].Visible = false;
            pstImportGrid2.Columns[1].Width = 50;
            pstImportGrid2.Columns[2].Width = 180;
            pstImportGrid2.Columns[3].Width = 180;
            pstImportGrid2.Columns[4].Width = 100;
            pstImportGrid2.Refresh();
            // An empty list leaves the wizard on its current page; the licence check below still
            // runs.
            if (dmDestinationMailboxList.Count > 0)
            {
                // The group box caption separates export from import. The source caption leads to
                // the export pages and anything else to the import pages; the filter page comes
                // first when filtering was chosen.
                if (authTabGroupBox.Text == "Source Administration Credentials")
                {
                    if (ExportPSTFiltered.Checked == true)
                    {
                        UpdateWizardPage(FilterTab);
                    }
                    else
                    {
                        UpdateWizardPage(ExportTab);
                        updateButtonText("Start Export", NextButton);

                    }

                }
                else
                {
                    // On the import path FilterString is emptied before the next page is shown, so
                    // a value from an earlier build is not kept.
                    FilterString = "";
                    if (ImportPSTFiltered.Checked == true)
                    {
                        wizardPages1.SelectedTab = FilterTab;
                        UpdateWizardPage(FilterTab);
                    }
                    else
                    {
                        UpdateWizardPage(FromPSTTab);
                        updateButtonText("Start Import", NextButton);
                    }
                }
            }

            // Licensed runs close the form when MailboxCount exceeds the seat count by more than
            // 20 percent, unless FixContactItems is checked. With 100 seats, 120 mailboxes pass
            // and 121 close it. The message shows the destination list count, while the test uses
            // MailboxCount.
            if (IsLicenced == true && Licence != null)
            {
                if (FixContactItems.Checked == false)
                    if (MailboxCount > Licence.SeatCount * 1.2)
                    {
                        MessageBox.Show("You have exceeded your seat count for this licence Seat Count : " + Licence.SeatCount + "  number of Mailboxes : " + dmDestinationMailboxList.Count + " please contact sales@vendor.example to obtain an updated license for your seat count");
                        this.Close();
                    }
            }
            else
            {
                // Unlicensed runs get the demo note added to the caption; the Contains check stops
                // it being appended again on later loads.
                if (!this.Text.Contains("Demo"))
                {
                    this.Text = this.Text + " Demo only 15 Items per folder supported";

                }
            }
        }


        /// <summary>
        /// Renders the enabled filter boxes into AQSString in a fixed order: subject, attachment,
        /// body, date, size, custom. Each clause ends in a space, and every clause after the first
        /// is prefixed with "and". A subject containing report plus size greater than 100 gives
        /// System.Subject:~="report" and Size:&gt;100kb, with a trailing space.
        /// </summary>
        private void buildAQSString()

        {
            AQSString = "";


            if (SubjectFilterEnable.Checked == true)
            {
                if (AQSString != "")
                {
                    // The contains box puts ~= before the quoted subject; unchecked, the quoted
                    // text follows the colon directly. Subject text is double-quoted here,
                    // attachment and body text single-quoted.
                    if (SubjectContainsString.Checked == true)
                    {
                        AQSString = AQSString + "and System.Subject:~=\"" + SubjectFilterSearchText.Text + "\" ";
                    }
                    else
                    {
                        AQSString = AQSString + "and System.Subject:\"" + SubjectFilterSearchText.Text + "\" ";
                    }
                }
                else
                {
                    if (SubjectContainsString.Checked == true)
                    {
                        AQSString = "System.Subject:~=\"" + SubjectFilterSearchText.Text + "\" ";
                    }
                    else
                    {
                        AQSString = "System.Subject:\"" + SubjectFilterSearchText.Text + "\" ";
                    }
                }
            }

            if (AttachmentSearchEnabled.Checked == true)
            {
                if (AQSString != "")
                {
                    if (AttachmentContainsString.Checked == true)
                    {
                        AQSString = AQSString + "and System.Message.AttachmentContents:~='" + AttachmentFilterSearchText.Text + "' ";
                    }
                    else
                    {
                        AQSString = AQSString + "and System.Message.AttachmentContents:'" + AttachmentFilterSearchText.Text + "' ";
                    }
                }
                else
                {
                    if (AttachmentContainsString.Checked == true)
                    {
                        AQSString = "System.Message.AttachmentContents:~='" + AttachmentFilterSearchText.Text + "' ";
                    }
                    else
                    {
                        AQSString = "System.Message.AttachmentContents:'" + AttachmentFilterSearchText.Text + "' ";
                    }
                }
            }



            if (BodyFilterEnabled.Checked == true)
            {
                if (AQSString != "")

                {
                    AQSString = AQSString + "and System.body:'" + BodyFilterSearchText.Text + "' ";
                }
                else
                {
                    AQSString = "System.body:'" + BodyFilterSearchText.Text + "' ";
                }
            }


            if (DateTimeEnabled.Checked == true)
            {

                // days.Days counts whole days and is negative for past dates. The date clause is
                // added only when the end date is less than 20000 days (about 55 years) in the
                // past. Both pickers are formatted yyyy-MM-dd into a single start..end range.
                TimeSpan days = EndDateTimePicker.Value.Subtract(DateTime.Now);
                if (days.Days > -20000)
                {
                    if (AQSString != "")
                    {

                        AQSString = AQSString + "and System.Message.DateReceived:" + StateDateTimePicker.Value.ToString("yyyy-MM-dd") + ".." + EndDateTimePicker.Value.ToString("yyyy-MM-dd") + " ";
                    }
                    else
                    {
                        AQSString = "System.Message.DateReceived:" + StateDateTimePicker.Value.ToString("yyyy-MM-dd") + ".." + EndDateTimePicker.Value.ToString("yyyy-MM-dd") + " ";
                    }
                }


            }


            if (SizeFilterEnabled.Checked == true)
            {
                // Greater and less are checked separately, and with neither radio checked no size
                // clause is added. The box value is written followed by kb.
                if (greatorThanSizeRadio.Checked == true)
                {
                    if (AQSString != "")
                    {
                        AQSString = AQSString + "and Size:>" + SizeFilterNumber.Value.ToString() + "kb ";

                    }
                    else
                    {
                        AQSString = "Size:>" + SizeFilterNumber.Value.ToString() + "kb ";

                    }
                }
                if (LessThanSizeRadio.Checked == true)
                {
                    if (AQSString != "")
                    {
                        AQSString = AQSString + "and Size:<" + SizeFilterNumber.Value.ToString() + "kb ";
                    }
                    else
                    {
                        AQSString = "Size:<" + SizeFilterNumber.Value.ToString() + "kb ";
                    }
                }
            }

            // Custom text is appended exactly as typed, with no "and" put in front of it.
            if (CustomFilterStringEnabled.Checked == true)
            {
                if (AQSString != "")

                {
                    AQSString = AQSString + CustomFilterStringText.Text + " ";

                }
                else
                {
                    AQSString = CustomFilterStringText.Text + " ";
                }
            }
        }

        /// <summary>
        /// Renders the same filter boxes into FilterString as a SQL-like restriction, prefixing
        /// each clause after the first with "and". Single quotes in typed text are doubled, so
        /// don't becomes don''t inside the quoted literal. Contains options use like with % on both
        /// sides, and the date range becomes two separate bounds.
        /// </summary>
        private void buildFilterString()
        {
            FilterString = "";

            if (SubjectFilterEnable.Checked == true)
            {
                if (FilterString != "")
                {
                    if (SubjectContainsString.Checked == true)
                    {
                        FilterString = FilterString + "and Subject like '%" + SubjectFilterSearchText.Text.Replace("'", "''") + "%' ";
                    }
                    else
                    {
                        FilterString = FilterString + "and Subject = '" + SubjectFilterSearchText.Text.Replace("'", "''") + "' ";
                    }
                }
                else
                {
                    if (SubjectContainsString.Checked == true)
                    {
                        FilterString = "Subject like '%" + SubjectFilterSearchText.Text.Replace("'", "''") + "%' ";
                    }
                    else
                    {
                        FilterString = "Subject = '" + SubjectFilterSearchText.Text.Replace("'", "''") + "' ";
                    }
                }
            }

            if (AttachmentSearchEnabled.Checked == true)
            {
                if (FilterString != "")
                {
                    if (AttachmentContainsString.Checked == true)
                    {
                        // Attachment clauses use the column name Attachments followed by two
                        // spaces, matched with like or = in the same way as the subject.
                        FilterString = FilterString + "and Attachments  like '%" + AttachmentFilterSearchText.Text.Replace("'", "''") + "%' ";
                    }
                    else
                    {
                        FilterString = FilterString + "and Attachments  = '" + AttachmentFilterSearchText.Text.Replace("'", "''") + "' ";
                    }
                }
                else
                {
                    if (AttachmentContainsString.Checked == true)
                    {
                        FilterString = "Attachments  like '%" + AttachmentFilterSearchText.Text.Replace("'", "''") + "%' ";
                    }
                    else
                    {
                        FilterString = "Attachments  = '" + AttachmentFilterSearchText.Text.Replace("'", "''") + "' ";
                    }
                }
            }



            // Body filtering always uses like '%text%'; there is no exact-match form.
            if (BodyFilterEnabled.Checked == true)
            {
                if (FilterString != "")

                {
                    FilterString = FilterString + "and Body like '%" + BodyFilterSearchText.Text.Replace("'", "''") + "%' ";
                }
                else
                {
                    FilterString = "Body like '%" + BodyFilterSearchText.Text.Replace("'", "''") + "%' ";
                }
            }


            if (DateTimeEnabled.Checked == true)
            {

                // The upper bound is tested against the end picker alone, and the start bound
                // below has its own 20000-day test, so either bound can be emitted without the
                // other.
                TimeSpan days = EndDateTimePicker.Value.Subtract(DateTime.Now);
                if (days.Days > -20000)
                {
                    if (FilterString != "")
                    {

                        // The comparison is strict against midnight of the day after the end
                        // date, so items received on the end date itself are included.
                        FilterString = FilterString + "and ReceivedTime <'" + EndDateTimePicker.Value.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ";
                    }
                    else
                    {
                        FilterString = "ReceivedTime <'" + EndDateTimePicker.Value.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ";
                    }
                }


            }

            if (DateTimeEnabled.Checked == true)

            {

                TimeSpan days = StateDateTimePicker.Value.Subtract(DateTime.Now);
                if (days.Days > -20000)
                {
                    if (FilterString != "")
                    {

                        // The start bound is strictly greater than midnight of the start date, so
                        // an item stamped exactly at that midnight falls outside.
                        FilterString = FilterString + "and ReceivedTime >'" + StateDateTimePicker.Value.ToString("yyyy-MM-dd") + "' ";
                    }
                    else
                    {
                        FilterString = "ReceivedTime >'" + StateDateTimePicker.Value.ToString("yyyy-MM-dd") + "' ";
                    }
                }


            }

            if (SizeFilterEnabled.Checked == true)
            {
                if (greatorThanSizeRadio.Checked == true)
                {
                    if (FilterString != "")
                    {
                        // The box value is multiplied by BUFFER_SIZE as a decimal and written
                        // unquoted; with 100 in the box the bound is 100 times BUFFER_SIZE. Unlike
                        // the AQS form, no kb suffix is added.
                        FilterString = FilterString + "and Size > " + ((SizeFilterNumber.Value) * (decimal)BUFFER_SIZE).ToString() + " ";

                    }
                    else
                    {
                        FilterString = "Size > " + ((SizeFilterNumber.Value) * (decimal)BUFFER_SIZE).ToString() + " ";

                    }
                }
                if (LessThanSizeRadio.Checked == true)
                {
                    if (FilterString != "")
                    {
                        FilterString = FilterString + "and Size < " + ((SizeFilterNumber.Value) * (decimal)BUFFER_SIZE).ToString() + " ";
                    }
                    else
                    {
                        FilterString = "Size < " + ((SizeFilterNumber.Value) * (decimal)BUFFER_SIZE).ToString() + " ";
                    }
                }
            }

            if (CustomFilterStringEnabled.Checked == true)
            {
                if (FilterString != "")

                {
                    FilterString = FilterString + CustomFilterStringText.Text + " ";

                }
                else
                {
                    FilterString = CustomFilterStringText.Text + " ";
                }
            }
        }


        /// <summary>
        /// Builds a new crawlFilter from the same boxes and empties FilterString. Subject, date and
        /// size map onto its fields. Attachment, body and custom filters each set ApplicationStop
        /// and show a warning, while the supported filters are still filled in.
        /// </summary>
        private void buildCrawlFitler()
        {
            CrawlFilter = new Custom_Objects.crawlFilter();
            FilterString = "";

            if (SubjectFilterEnable.Checked == true)
            {
                CrawlFilter.SubjectFitler = true;
                CrawlFilter.Subject = SubjectFilterSearchText.Text;

                // Without the contains box, SubjectContains keeps the new object's default value.
                if (SubjectContainsString.Checked == true)
                {
                    CrawlFilter.SubjectContains = true;

                }
            }

            if (AttachmentSearchEnabled.Checked == true)
            {
                // This method only ever sets ApplicationStop to true and never resets it; the flag
                // is how the caller learns that the chosen filters cannot all be applied.
                ApplicationStop = true;
                MessageBox.Show("Attachment Filtering not supported in MAPI only exports", "Filter Warning");
            }

            if (BodyFilterEnabled.Checked == true)
            {
                ApplicationStop = true;
                MessageBox.Show("Body Filtering not supported in MAPI only exports", "Filter Warning");
            }

            if (DateTimeEnabled.Checked == true)

            {

                // The range runs from midnight of the start date to midnight after the end date,
                // so the whole end day is covered. Unlike the string builders, no 20000-day test
                // applies.
                CrawlFilter.ReceivedTimeFilter = true;
                CrawlFilter.LowDateTime = StateDateTimePicker.Value.Date;
                CrawlFilter.HighDateTime = EndDateTimePicker.Value.Date.AddDays(1);

            }

            if (SizeFilterEnabled.Checked == true)

            {
                CrawlFilter.SizeFilter = true;
                // The raw box value is stored, without the BUFFER_SIZE scaling used in
                // FilterString.
                CrawlFilter.Size = SizeFilterNumber.Value;

                // With neither radio checked, SizeCheckType keeps its default while SizeFilter is
                // still true.
                if (greatorThanSizeRadio.Checked == true)
                {
                    CrawlFilter.SizeCheckType = Custom_Objects.SizeCheckType.GreatorThan;

                }
                if (LessThanSizeRadio.Checked == true)
                {

                    CrawlFilter.SizeCheckType = Custom_Objects.SizeCheckType.LessThan;
                }
            }

            if (CustomFilterStringEnabled.Checked == true)
            {

                ApplicationStop = true;
                MessageBox.Show("Custom Filtering not supported in MAPI only exports", "Filter Warning");
            }



        }


        /// <summary>
        /// When called off the UI thread, it posts itself through BeginInvoke and returns at once,
        /// before the posted call has run.
        /// </summary>
        public void UpdateCursor(Cursor crs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateCursorDelegate(UpdateCursor), new object[] { crs });
                return;
            }

            crs = Cursors.Default;
        }

        public void UpdateCursorWait(Cursor crs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateCursorDelegate(UpdateCursor), new object[] { crs });
                return;
            }

            crs = Cursors.WaitCursor;
        }

        /// <summary>
        /// Sets the cursor on the given grid, first moving the call to the UI thread when needed,
        /// so the control is only touched from the thread that owns it.
        /// </summary>
        public void UpdateCursorDataGrid(Cursor crs, DataGridView dgView)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateCursorDelegateDateGrid(UpdateCursorDataGrid), new object[] { crs, dgView });
                return;
            }

            dgView.Cursor = crs;
        }

        /// <summary>
        /// Sets the bar's Minimum on the UI thread; from another thread, the update is queued and
        /// happens after this method returns.
        /// </summary>
        public void ProgressMin(int value, System.Windows.Forms.ProgressBar pgBar)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ProgressIntergerParameterDelegate(ProgressMin), new object[] { value, pgBar });
                return;
            }

            pgBar.Minimum = value;
        }

        /// <summary>
        /// Writes vnValue into a UI Automation element through its ValuePattern. Any failure,
        /// including an element without that pattern, is swallowed, so callers get no sign that the
        /// value was not set.
        /// </summary>
        public void SetAuth(System.Windows.Automation.AutomationElement appElement, string vnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new updateAuth(SetAuth), new object[] { appElement, vnValue });
                return;
            }

            try
            {
                string vnValue2 = vnValue;
                System.Windows.Automation.ValuePattern valuePat1 = appElement.GetCurrentPattern(System.Windows.Automation.ValuePattern.Pattern) as System.Windows.Automation.ValuePattern;
                valuePat1.SetValue(vnValue2);
            }
            catch
            {
            }
        }

        /// <summary>
        /// vnValue is not used here; the parameter keeps the updateAuth delegate's signature so the
        /// method can re-post itself through it.
        /// </summary>
        public void SetFocus(System.Windows.Automation.AutomationElement appElement, string vnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new updateAuth(SetFocus), new object[] { appElement, vnValue });
                return;
            }

            try
            {
                appElement.SetFocus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles a control through UI Automation. If the state still reads Off afterwards, it
        /// focuses the control and sends a space key, then waits in one-second steps until the
        /// state reads On, at most ten seconds.
        /// </summary>
        public void ToggleAuth(System.Windows.Automation.AutomationElement appElement, string vnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new updateAuth(ToggleAuth), new object[] { appElement, vnValue });
                return;
            }

            try
            {
                // An element without TogglePattern makes this step fail inside the try, and the
                // whole call then ends silently.
                var t = appElement.GetCurrentPattern(System.Windows.Automation.TogglePattern.Pattern) as System.Windows.Automation.TogglePattern;
                t.Toggle();

                // The state is read right after Toggle; only if it still reports Off, and only for
                // a keyboard-focusable element, is the keyboard fallback tried.
                if (t.Current.ToggleState == System.Windows.Automation.ToggleState.Off)
                {
                    if (appElement.Current.IsKeyboardFocusable)
                    {
                        appElement.SetFocus();

                        // A second SetFocus and a one-second pause follow when the first attempt
                        // did not take. SendKeys goes to whatever holds focus, so the space
                        // reaches this element only if focus was gained.
                        if (appElement.Current.HasKeyboardFocus == false)
                        {
                            appElement.SetFocus();
                            Thread.Sleep(1000);
                        }

                        // send <space> to toggle button
                        System.Windows.Forms.SendKeys.SendWait(" ");

                        // wait for the toggle state to be on, for at most ten seconds
                        for (int wait = 0; wait < 10 && t.Current.ToggleState == System.Windows.Automation.ToggleState.Off; wait++)
                        {
                            // These sleeps run on the form's thread after the InvokeRequired
                            // check, so the form processes no messages while waiting: up to ten
                            // seconds here, plus the one-second focus pause.
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
