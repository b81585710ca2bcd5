/*
 * Shows and changes the application's licence state, which lives in static members of MainForm
 * (IsLicenced, Licence, LicencedDomains, LicenceFileName, appExpired). On load, LicenseForm copies
 * that state into labels and a domain grid. Selecting a file saves its path in the current user's
 * registry, rebuilds the domain list from the file and warns through LicenseWarning when the
 * licence end dates have passed. Clear License deletes the registry tree and resets the shared
 * state, and Ok asks MainForm to re-check demo mode before closing. LicenseWarning shows a message
 * with clickable links and can open a new LicenseForm.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Util;
using System.Xml;
using Microsoft.Win32;

namespace NorraDor.Forms
{
    public class LicenseForm : Form
    {
        public LicenseForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Licence is null after Clear License or before any file is loaded, so the seat and expiry
        /// labels stay blank in that case.
        /// </summary>
        private void LicenseForm_Load(object sender, EventArgs e)
        {
            if (!MainForm.IsLicenced)
            {
                DemoRadio.Checked = true;
            }

            if (MainForm.Licence != null)
            {
                LicSeatCountVal.Text = MainForm.Licence.SeatCount.ToString();
                LicExpriationDate.Text = MainForm.Licence.ValidEnd.ToShortDateString();
            }
            DataTable licenceData = new DataTable();
            licenceData.Columns.Add("Domain");
            foreach (string domain in MainForm.LicencedDomains.Keys)
            {
                licenceData.Rows.Add(new object[] { domain });
            }
            LicDomainGrid.DataSource = licenceData;
            LicFileNameText.Text = MainForm.LicenceFileName;


        }

        /// <summary>
        /// Handler for the Select File button; it does the whole load sequence and writes its
        /// results straight into MainForm's static state.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                // If DemoRadio was checked, this unchecks it, and its CheckedChanged handler then
                // sets IsLicenced to false; the branches below set it back when a file loads.
                LicViewRadio.Checked = true;

                // The domain collection is emptied before the dialog opens, so cancelling the
                // dialog still leaves it empty.
                MainForm.LicencedDomains.Clear();

                byte[] performa = new byte[24];

                byte[] deception = new byte[8];
                // Used only in the non-.elic branch, to decrypt the text of each Domain element.
                NorraDor.Custom_Objects.Encryption oEncryption = new NorraDor.Custom_Objects.Encryption(performa, deception);

                DataTable licenceData = new DataTable();
                licenceData.Columns.Add("Domain");

                OpenFileDialog newLicenseDialog = new OpenFileDialog();
                newLicenseDialog.Filter = "elic files (*.elic)|*.elic|All files (*.*)|*.*";
                newLicenseDialog.FilterIndex = 1;
                newLicenseDialog.Multiselect = false;
                newLicenseDialog.InitialDirectory = Environment.GetEnvironmentVariable("userprofile");
                // The dialog result is not checked; a cancelled dialog leaves FileName empty, and
                // the test below skips all loading.
                newLicenseDialog.ShowDialog();
                if (newLicenseDialog.FileName != "")
                {
                    MainForm.LicenceFileName = newLicenseDialog.FileName;


							 LicFileNameText.Text = newLicenseDialog.FileName;
							   //Now save the licence path to the reg

							 string regPath = @"Software\CyleRia\ExchangeMigrator\";

							 // CreateSubKey opens the full path or creates it. The else branch is
							 // a fallback that builds the same path one level at a time under
							 // Software.
							 RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regPath);

							 if (regKey != null)
							 {
								  regKey.SetValue("LicenceKeyPath", newLicenseDialog.FileName);
							 }
							 else
							 {
								  regPath = @"Software\CyleRia\";

								  regKey = Registry.CurrentUser.OpenSubKey(regPath, true);

								  if (regKey == null)
								  {

										regPath = @"Software\";

										regKey = Registry.CurrentUser.OpenSubKey(regPath, true);

										regKey = regKey.CreateSubKey("CyleRia");
										regKey = regKey.CreateSubKey("ExchangeMigrator");

										regKey.SetValue("LicenceKeyPath", newLicenseDialog.FileName);


								  }
								  else
								  {
										regKey = regKey.CreateSubKey("ExchangeMigrator");
										regKey.SetValue("LicenceKeyPath", newLicenseDialog.FileName);
								  }

							 }

							 FileInfo fileInfo = new FileInfo(newLicenseDialog.FileName);
							 // The extension is lowercased, so ".ELIC" is also treated as a
							 // licence file.
							 if (fileInfo.Extension.ToLower() == ".elic")
							 {
								  // Domain names are lowercased and trimmed before they are stored
								  // as keys, so "Contoso.com " and "contoso.com" give the same
								  // key.
								  MainForm.Licence = LicenseAuthority.GetLicence(newLicenseDialog.FileName, "Exchange Migrator");
								  if (MainForm.Licence.isValid)
								  {
										MainForm.IsLicenced = true;

										foreach (string domainName in MainForm.Licence.Domains)
										{
											 MainForm.LicencedDomains.Add(domainName.ToLower().Trim(), 0);
										}
								  }
								  else
								  {
										MessageBox.Show("License is invalid");
								  }

							 }
							 else
							 {
								  // For any other extension, a licence object is built in code
								  // with a fixed seat count and end dates, IsLicenced is set, and
								  // only the domain list is read from the file as XML.
								  MainForm.Licence = new CyleRiaLicense();
								  MainForm.Licence.ApplicationExpriy = DateTime.Now.AddYears(1);
								  MainForm.Licence.ValidEnd = new DateTime(2014, 1, 1);
								  MainForm.Licence.ValidStart = DateTime.Now;
								  MainForm.Licence.SeatCount = 1000000;

								  XmlDocument xmlDoc = new XmlDocument();
								  // With no resolver, the loader does not fetch external DTDs or
								  // entities named in the file.
								  xmlDoc.XmlResolver = null;
								  MainForm.IsLicenced = true;


								  if (File.Exists(newLicenseDialog.FileName))
								  {
										xmlDoc.Load(newLicenseDialog.FileName);
										// SelectNodes("Domains") on the document matches only a
										// root element named Domains. Each child named Domain is
										// decrypted and added, and other child names are ignored.
										foreach (XmlElement licDataEle in xmlDoc.SelectNodes("Domains"))
										{
											 foreach (XmlElement nodeEle in licDataEle.ChildNodes)
											 {

												  string licName = nodeEle.Name;
												  switch (licName)
												  {
														case "Domain":
															 MainForm.LicencedDomains.Add(oEncryption.Decrypt(nodeEle.InnerText.ToString()).ToLower().Trim(), 0);
															 break;
														default:
															 break;
												  }
											 }
										}
								  }
								  xmlDoc = null;
							 }
                }

                GC.Collect();

                // The grid and labels are refreshed only when a valid licence is present;
                // otherwise they keep their earlier values.
                if (MainForm.Licence != null && MainForm.Licence.isValid)
                {
                    foreach (string domain in MainForm.LicencedDomains.Keys)
                    {
                        licenceData.Rows.Add(new object[] { domain });
                    }
                    LicDomainGrid.DataSource = licenceData;
                    if (MainForm.Licence != null)
                    {
                        LicSeatCountVal.Text = MainForm.Licence.SeatCount.ToString();
                        LicExpriationDate.Text = MainForm.Licence.ValidEnd.ToShortDateString();
                    }
                    LicFileNameText.Text = MainForm.LicenceFileName;

                    // There are two tiers. If ApplicationExpriy has passed, the grace period is
                    // over and appExpired is set. Otherwise, a past ValidEnd only shows a warning.
                    // For a licence built in the non-.elic branch, ApplicationExpriy is one year
                    // from now, so only ValidEnd decides.
                    if (MainForm.Licence.ApplicationExpriy < DateTime.Now)
                    {
                        // Passing false makes LicenseWarning hide its Select License File button.
                        LicenseWarning expiredWarning = new LicenseWarning("Your license key expired on " + MainForm.Licence.ApplicationExpriy.ToLongDateString() + "  Your grace period has also expired.  Please go to http://pridavex.com to obtain an updated license.", false);
                        expiredWarning.ShowDialog();
                        MainForm.appExpired = true;
                    }
                    else
                    {
                        MainForm.appExpired = false;
                        if (MainForm.Licence.ValidEnd < DateTime.Now)
                        {
                            LicenseWarning expiredWarning = new LicenseWarning("Your license key expired on " + MainForm.Licence.ValidEnd.ToLongDateString() + "  you are still within the grace period.  Please go to http://pridavex.com to obtain an updated license.", false);
                            expiredWarning.ShowDialog();
                        }
                    }

                }

                // If no licence was accepted, the form falls back to showing demo mode.
                if (!MainForm.IsLicenced)
                {
                    DemoRadio.Checked = true;
                }
            }

            catch (Exception ex)
            {
                // Registry, XML, decryption and licence errors all end here; any changes already
                // made to MainForm's state stay in place.
                MessageBox.Show("Problem processing license information " + ex.Message);
            }


        }

        /// <summary>
        /// CheckedChanged fires when DemoRadio is checked and when it is unchecked, so choosing
        /// either radio button by hand clears IsLicenced.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            MainForm.IsLicenced = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ok handler: MainForm re-evaluates demo mode from the shared state before this form
        /// closes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (MainForm.TheMainForm != null)
            {
                (MainForm.TheMainForm as MainForm).CheckForDemoMode();
            }
            Close();
            this.Dispose();
        }

        /// <summary>
        /// Cancel handler: changes already written to MainForm's static state are not undone.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Close();
            this.Dispose();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            // Opens GenerateDomainList modally and waits until it closes.
            GenerateDomainList genDomainList = new GenerateDomainList();
            genDomainList.ShowDialog();
        }

        /// <summary>
        /// Deletes the whole registry tree under this key, which includes any sibling subkeys. If
        /// the delete throws, for example because the key is missing, the in-memory reset inside
        /// the try is skipped, but IsLicenced is still cleared afterwards.
        /// </summary>
        private void clearLicense_Click(object sender, EventArgs e)
        {
            string regPath = @"Software\CyleRia\";
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(regPath);
                MainForm.IsLicenced = false;
                MainForm.Licence = null;
                MainForm.LicencedDomains.Clear();
                LicDomainGrid.DataSource = null;
                DemoRadio.Checked = true;
            }
            catch
            {
            }
            MainForm.IsLicenced = false;
            if (MainForm.TheMainForm != null)
            {
                (MainForm.TheMainForm as MainForm).CheckForDemoMode();
            }
            Close();
            this.Dispose();
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.clearLicense = new System.Windows.Forms.Button();
            this.selectLicFile = new System.Windows.Forms.Button();
            this.DemoRadio = new System.Windows.Forms.RadioButton();
            this.LicViewRadio = new System.Windows.Forms.RadioButton();
            this.LicencedDomains = new System.Windows.Forms.GroupBox();
            this.LicDomainGrid = new System.Windows.Forms.DataGridView();
            this.LicenseFormOk = new System.Windows.Forms.Button();
            this.LicenseFormClose = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.LicExpriationDate = new System.Windows.Forms.Label();
            this.LicSeatCountVal = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.LicFileNameText = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LicDomainGrid)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.clearLicense);
            this.groupBox1.Controls.Add(this.selectLicFile);
            this.groupBox1.Controls.Add(this.DemoRadio);
            this.groupBox1.Controls.Add(this.LicViewRadio);
            this.groupBox1.Location = new System.Drawing.Point(9, 8);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(314, 93);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "License Mode Select";
            // 
            // clearLicense
            // 
            this.clearLicense.Location = new System.Drawing.Point(176, 56);
            this.clearLicense.Margin = new System.Windows.Forms.Padding(2);
            this.clearLicense.Name = "clearLicense";
            this.clearLicense.Size = new System.Drawing.Size(129, 21);
            this.clearLicense.TabIndex = 4;
            this.clearLicense.Text = "Clear License";
            this.clearLicense.UseVisualStyleBackColor = true;
            this.clearLicense.Click += new System.EventHandler(this.clearLicense_Click);
            // 
            // selectLicFile
            // 
            this.selectLicFile.Location = new System.Drawing.Point(176, 26);
            this.selectLicFile.Margin = new System.Windows.Forms.Padding(2);
            this.selectLicFile.Name = "selectLicFile";
            this.selectLicFile.Size = new System.Drawing.Size(129, 21);
            this.selectLicFile.TabIndex = 2;
            this.selectLicFile.Text = "Select File";
            this.selectLicFile.UseVisualStyleBackColor = true;
            this.selectLicFile.Click += new System.EventHandler(this.button3_Click);
            // 
            // DemoRadio
            // 
            this.DemoRadio.AutoSize = true;
            this.DemoRadio.Location = new System.Drawing.Point(4, 60);
            this.DemoRadio.Margin = new System.Windows.Forms.Padding(2);
            this.DemoRadio.Name = "DemoRadio";
            this.DemoRadio.Size = new System.Drawing.Size(117, 17);
            this.DemoRadio.TabIndex = 1;
            this.DemoRadio.Text = "Demo (15 Item limit)";
            this.DemoRadio.UseVisualStyleBackColor = true;
            this.DemoRadio.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // LicViewRadio
            // 
            this.LicViewRadio.AutoSize = true;
            this.LicViewRadio.Checked = true;
            this.LicViewRadio.Location = new System.Drawing.Point(4, 30);
            this.LicViewRadio.Margin = new System.Windows.Forms.Padding(2);
            this.LicViewRadio.Name = "LicViewRadio";
            this.LicViewRadio.Size = new System.Drawing.Size(68, 17);
            this.LicViewRadio.TabIndex = 0;
            this.LicViewRadio.TabStop = true;
            this.LicViewRadio.Text = "Licensed";
            this.LicViewRadio.UseVisualStyleBackColor = true;
            // 
            // LicencedDomains
            // 
            this.LicencedDomains.Location = new System.Drawing.Point(9, 193);
            this.LicencedDomains.Margin = new System.Windows.Forms.Padding(2);
            this.LicencedDomains.Name = "LicencedDomains";
            this.LicencedDomains.Padding = new System.Windows.Forms.Padding(2);
            this.LicencedDomains.Size = new System.Drawing.Size(314, 193);
            this.LicencedDomains.TabIndex = 1;
            this.LicencedDomains.TabStop = false;
            this.LicencedDomains.Text = "Licensed Domains";
            // 
            // LicDomainGrid
            // 
            this.LicDomainGrid.AllowUserToAddRows = false;
            this.LicDomainGrid.AllowUserToDeleteRows = false;
            this.LicDomainGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.LicDomainGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.LicDomainGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.LicDomainGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.LicDomainGrid.Location = new System.Drawing.Point(9, 219);
            this.LicDomainGrid.Margin = new System.Windows.Forms.Padding(2);
            this.LicDomainGrid.Name = "LicDomainGrid";
            this.LicDomainGrid.ReadOnly = true;
            this.LicDomainGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.LicDomainGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.LicDomainGrid.RowHeadersVisible = false;
            this.LicDomainGrid.RowTemplate.Height = 28;
            this.LicDomainGrid.Size = new System.Drawing.Size(305, 162);
            this.LicDomainGrid.TabIndex = 0;
            // 
            // LicenseFormOk
            // 
            this.LicenseFormOk.Location = new System.Drawing.Point(8, 390);
            this.LicenseFormOk.Margin = new System.Windows.Forms.Padding(2);
            this.LicenseFormOk.Name = "LicenseFormOk";
            this.LicenseFormOk.Size = new System.Drawing.Size(122, 23);
            this.LicenseFormOk.TabIndex = 2;
            this.LicenseFormOk.Text = "Ok";
            this.LicenseFormOk.UseVisualStyleBackColor = true;
            this.LicenseFormOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // LicenseFormClose
            // 
            this.LicenseFormClose.Location = new System.Drawing.Point(185, 390);
            this.LicenseFormClose.Margin = new System.Windows.Forms.Padding(2);
            this.LicenseFormClose.Name = "LicenseFormClose";
            this.LicenseFormClose.Size = new System.Drawing.Size(129, 23);
            this.LicenseFormClose.TabIndex = 3;
            this.LicenseFormClose.Text = "Cancel";
            this.LicenseFormClose.UseVisualStyleBackColor = true;
            this.LicenseFormClose.Click += new System.EventHandler(this.button2_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.LicExpriationDate);
            this.groupBox2.Controls.Add(this.LicSeatCountVal);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.LicFileNameText);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(8, 100);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(315, 90);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            // 
            // LicExpriationDate
            // 
            this.LicExpriationDate.AutoSize = true;
            this.LicExpriationDate.Location = new System.Drawing.Point(107, 63);
            this.LicExpriationDate.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LicExpriationDate.Name = "LicExpriationDate";
            this.LicExpriationDate.Size = new System.Drawing.Size(0, 13);
            this.LicExpriationDate.TabIndex = 4;
            // 
            // LicSeatCountVal
            // 
            this.LicSeatCountVal.AutoSize = true;
            this.LicSeatCountVal.Location = new System.Drawing.Point(74, 40);
            this.LicSeatCountVal.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LicSeatCountVal.Name = "LicSeatCountVal";
            this.LicSeatCountVal.Size = new System.Drawing.Size(0, 13);
            this.LicSeatCountVal.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 63);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(99, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "License Expiration :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 40);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Seat Count :";
            // 
            // LicFileNameText
            // 
            this.LicFileNameText.AutoSize = true;
            this.LicFileNameText.Location = new System.Drawing.Point(107, 14);
            this.LicFileNameText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LicFileNameText.Name = "LicFileNameText";
            this.LicFileNameText.Size = new System.Drawing.Size(0, 13);
            this.LicFileNameText.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "License File Name :";
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(331, 416);
            this.Controls.Add(this.LicDomainGrid);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.LicenseFormClose);
            this.Controls.Add(this.LicenseFormOk);
            this.Controls.Add(this.LicencedDomains);
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "LicenseForm";
            this.Text = "License Form";
            this.Load += new System.EventHandler(this.LicenseForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LicDomainGrid)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Never assigned in InitializeComponent, so it stays null and Dispose passes straight to
        /// the base class.
        /// </summary>
        private IContainer components;
        private GroupBox groupBox1;
        private RadioButton DemoRadio;
        private RadioButton LicViewRadio;
        private GroupBox LicencedDomains;
        private Button LicenseFormOk;
        private DataGridView LicDomainGrid;
        private Button LicenseFormClose;
        private Button selectLicFile;
        private GroupBox groupBox2;
        private Label LicFileNameText;
        private Label label1;
        private Label LicExpriationDate;
        private Label LicSeatCountVal;
        private Label label3;
        private Label label2;
        private Button clearLicense;        
    }

    /// <summary>
    /// Modal message box for licence expiry. The AppExpired flag decides whether the user is
    /// offered a way to pick a new licence file.
    /// </summary>
    public class LicenseWarning : Form
    {
        private string WarningMessageText = "";
        private bool AppExpiredValue;
        /// <summary>
        /// The values are only stored here and applied in the Load handler, after the controls
        /// exist.
        /// </summary>
        public LicenseWarning(string WarningMessage,bool AppExpired)
        {
            InitializeComponent();
            WarningMessageText = WarningMessage;
            AppExpiredValue = AppExpired;
            LicMessage.LinkClicked += new LinkClickedEventHandler(LicMessage_LinkClicked);
        }

        /// <summary>
        /// Opens a new LicenseForm modally. Disabling the button after it returns only matters for
        /// the brief moment before this form closes.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            LicenseForm newLicense = new LicenseForm();
            newLicense.ShowDialog();
            if (AppExpiredValue)
            {
                SelectLicense.Enabled = false;
            }
            this.Close();
        }

        private void Continue_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LicenseWarning_Load(object sender, EventArgs e)
        {
            LicMessage.Text = WarningMessageText;
            // When the caller passes false, only the Close button remains usable.
            if (!AppExpiredValue)
            {
                SelectLicense.Enabled = false;
                SelectLicense.Visible = false;
            }

        }

        private void LicMessage_TextChanged(object sender, EventArgs e)
        {

        }

        private void LicMessage_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // RichTextBox detects URLs in its text by default, so links in the warning message
            // arrive here and open with the shell's default handler.
            System.Diagnostics.Process.Start(e.LinkText);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseWarning));
            this.SelectLicense = new System.Windows.Forms.Button();
            this.Continue = new System.Windows.Forms.Button();
            this.LicMessage = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // SelectLicense
            // 
            this.SelectLicense.Location = new System.Drawing.Point(13, 158);
            this.SelectLicense.Name = "SelectLicense";
            this.SelectLicense.Size = new System.Drawing.Size(152, 32);
            this.SelectLicense.TabIndex = 1;
            this.SelectLicense.Text = "Select License File";
            this.SelectLicense.UseVisualStyleBackColor = true;
            this.SelectLicense.Click += new System.EventHandler(this.button1_Click);
            // 
            // Continue
            // 
            this.Continue.Location = new System.Drawing.Point(171, 158);
            this.Continue.Name = "Continue";
            this.Continue.Size = new System.Drawing.Size(152, 32);
            this.Continue.TabIndex = 1;
            this.Continue.Text = "Close";
            this.Continue.UseVisualStyleBackColor = true;
            this.Continue.Click += new System.EventHandler(this.Continue_Click);
            // 
            // LicMessage
            // 
            this.LicMessage.BackColor = System.Drawing.SystemColors.Control;
            this.LicMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.LicMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LicMessage.Location = new System.Drawing.Point(12, 6);
            this.LicMessage.Name = "LicMessage";
            this.LicMessage.Size = new System.Drawing.Size(569, 135);
            this.LicMessage.TabIndex = 2;
            this.LicMessage.Text = "";
            this.LicMessage.TextChanged += new System.EventHandler(this.LicMessage_TextChanged);
            // 
            // LicenseWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 197);
            this.Controls.Add(this.LicMessage);
            this.Controls.Add(this.Continue);
            this.Controls.Add(this.SelectLicense);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 230);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 230);
            this.Name = "LicenseWarning";
            this.Text = "License Warning";
            this.Load += new System.EventHandler(this.LicenseWarning_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Never assigned in InitializeComponent, so Dispose skips disposing it.
        /// </summary>
        private IContainer components;
        private Button SelectLicense;
        private Button Continue;
        private RichTextBox LicMessage;        
    }
}
