/*
 * Sets up the main migration window and reads the user's licence. The constructor builds the
 * import and export column tables, checks prerequisites, points RedemptionLoader at its 32-bit and
 * 64-bit DLLs beside the executable, picks a font scaling mode from the screen height, and makes
 * sure the log folder exists. getLicenceKey reads a licence file path from the current user's
 * registry. It fills the static Licence, IsLicenced and LicencedDomains, and turns form controls
 * on or off to match the licensed domains.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using Util;
using System.Xml;
using Redemption;
using NorraDor.Migrator;
using NorraDor.Utilities;
using ProfMan;
using System.Security;
using System.Security.Cryptography;

namespace NorraDor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        public string pipeserverHandle = "";
        public string FilterString = "";
        public string AQSString = "";
        public string defaultlocation = Environment.GetEnvironmentVariable("userprofile");
        /// <summary>
        /// Each table gets its columns in the constructor before the form is built, so later code
        /// can add rows to them directly.
        /// </summary>
        public DataTable pstImportdt = new System.Data.DataTable();
        public DataTable pstExportdt = new System.Data.DataTable();
        public MainForm()
        {
            // LicencedDomains is static, so a new form replaces any domain set that was filled
            // before.
            LicencedDomains = new System.Collections.Hashtable();
            pstImportdt = NorraDor.Migrator.MigratorFactor.PopulateImportColumns(pstImportdt);
            pstExportdt = NorraDor.Migrator.MigratorFactor.PopulateExportColumns(pstExportdt);           
            Utils.CheckPreReq();
            string redemptionDllPath32 = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"ExRedemption.dll");
            string redemptionDllPath = Assembly.GetExecutingAssembly().Location.Replace(@"ExchangeMigrator.exe", @"ExRedemption.dll");
            string redemptionDllPath64 = Assembly.GetExecutingAssembly().Location.Replace(@"ExchangeMigrator.exe", @"ExRedemption64.dll");
            // The loader must know both paths before anything creates a Redemption object. Each
            // path is built by replacing the executable's file name in the assembly location.
            RedemptionLoader.DllLocation32Bit = redemptionDllPath;
            RedemptionLoader.DllLocation64Bit = redemptionDllPath64;
            InitializeComponent();
            // Screens with at least 800 pixels of usable height get a fixed font size; smaller
            // screens let WinForms scale by font.
            if (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height >= 800)
            {
                AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
                // 960 divided by the horizontal DPI gives the point size. At 96 DPI that is 10 pt,
                // and at 120 DPI it is 8 pt.
                Font = new System.Drawing.Font(Font.Name, ((float)(960.0 / this.CreateGraphics().DpiX)), Font.Style, Font.Unit, Font.GdiCharSet, Font.GdiVerticalFont);
                AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            }
            else
            {
                AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
                AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            }
            Refresh();
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\Logs"))
            {
                Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + "\\Pridavex\\ExchangeMigrator\\Logs");
            }
        }

        /// <summary>
        /// Errors are not passed up: any exception is logged and shown, and processing stops at
        /// that point. Domains already added stay in LicencedDomains.
        /// </summary>
        private void getLicenceKey()
        {
            try
            {
                // Create a new key for encryption/decryption
                byte[] keyptr = new byte[24];
                byte[] IVptr = new byte[8];
                // This same instance later decrypts the Domain entries of non-.elic licence files.
                Util.Encryption3 encrpt = new Util.Encryption3(keyptr, IVptr);

                //get licence file location
                string keyname = @"Software\CyleRia\ExchangeMigrator\";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyname, true);
                if (key != null)
                {
                    object LicenceKey = key.GetValue("LicenceKeyPath");
                    // A stored path that no longer exists is reported and then treated as if no
                    // licence were configured.
                    if (LicenceKey != null && !File.Exists(LicenceKey.ToString()))
                    {
                        MessageBox.Show("Can't find the license file " + LicenceKey.ToString(), "License not found");
                        LicenceKey = null;

                    }
                    if (LicenceKey != null)
                    {
                        FileInfo file = new FileInfo(LicenceKey.ToString());
                        // The extension decides the path: .elic files go through LicenseAuthority,
                        // and any other file is read as XML.
                        if (file.Extension.ToLower() == ".elic")
                        {
                            MainForm.Licence = LicenseAuthority.GetLicence(LicenceKey.ToString(), "Exchange Migrator");
                            if (MainForm.Licence.isValid)
                            {
                                MainForm.IsLicenced = true;

                                // Hashtable.Add throws on a duplicate key. Domain names are
                                // lowercased and trimmed, so "Foo" and "foo " would clash and end
                                // up in the catch block.
                                foreach (string domain in MainForm.Licence.Domains)
                                {
                                    MainForm.LicencedDomains.Add(domain.ToLower().Trim(), 0);

                                    if (domain.ToLower() == "publicfolders")
                                    {
                                        this.Wave15ImportPF.Enabled = true;
                                    }
                                    // Export-only licences turn off every import source and force
                                    // the export option on.
                                    if (domain.ToLower() == "exportonly")
                                    {
                                        this.FromPSTRadio.Enabled = false;
                                        this.FromExchange.Enabled = false;
                                        this.pfTreeRadio.Enabled = false;
                                        this.ImportPSTFiltered.Enabled = false;
                                        this.exportToPST.Checked = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For other files, the licence values are set here in code instead of
                            // being read from the file.
                            Licence = new CyleRiaLicense();
                            Licence.ApplicationExpriy = DateTime.Now.AddYears(1);
                            Licence.ValidEnd = new DateTime(2014, 1, 1);
                            Licence.ValidStart = DateTime.Now;
                            Licence.SeatCount = 1000000;
                            Licence.isValid = true;
                            XmlDocument doc = new XmlDocument();
                            //import all the domains
                            MainForm.IsLicenced = true;
                            if (File.Exists(((string)LicenceKey)))
                            {
                                doc.Load((string)LicenceKey);
                                // SelectNodes runs against the document node, so it only matches a
                                // root element named Domains.
                                foreach (XmlElement domains in doc.SelectNodes("Domains"))
                                {
                                    foreach (XmlElement node in domains.ChildNodes)
                                        switch (node.Name)
                                        {
                                            case "Domain":

                                                // Each Domain element holds encrypted text. It is
                                                // decrypted, lowercased and trimmed before it is
                                                // added.
                                                MainForm.LicencedDomains.Add(encrpt.Decrypt(node.InnerText.ToString()).ToLower().Trim(), 0);
                                                break;
                                        }
                                }
                            }


                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.DebugLog("Problems processing licensing information " + ex.Message, false);
                MessageBox.Show("Problems processing licensing information " + ex.Message);
            }
        }
    }
}
