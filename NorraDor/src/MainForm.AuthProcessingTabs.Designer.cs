// System references
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.AccessControl;
using System.DirectoryServices;
using NorraDor.Properties;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Principal;
using System.Management;
using System.Security.Cryptography;
namespace NorraDor
{
    /// <summary>
    /// Pulic MainForm Class
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {



        /// <summary>
        /// Sets layout, defaults and handlers on controls it never creates, so every referenced
        /// field must be constructed before this runs.
        /// </summary>
        private void InitializeComponentPart2()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.ExportDumpster.Text = "Export Dumpster/Retained Items to PST";
            this.ExportDumpster.UseVisualStyleBackColor = true;
            this.ExportDumpster.CheckedChanged += new System.EventHandler(this.ExportDumpster_CheckedChanged);
            // 
            // ExportSoftDelete
            // 
            this.ExportSoftDelete.AutoSize = true;
            this.ExportSoftDelete.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ExportSoftDelete.Location = new System.Drawing.Point(395, 115);
            this.ExportSoftDelete.Name = "ExportSoftDelete";
            this.ExportSoftDelete.Size = new System.Drawing.Size(192, 17);
            this.ExportSoftDelete.TabIndex = 8;
            this.ExportSoftDelete.Text = "Export Soft Deleted Mailbox to PST";
            this.ExportSoftDelete.UseVisualStyleBackColor = true;
            this.ExportSoftDelete.Visible = false;
            // 
            // SyncPSTwithMailbox
            // 
            this.SyncPSTwithMailbox.AutoSize = true;
            this.SyncPSTwithMailbox.Location = new System.Drawing.Point(395, 259);
            this.SyncPSTwithMailbox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SyncPSTwithMailbox.Name = "SyncPSTwithMailbox";
            this.SyncPSTwithMailbox.Size = new System.Drawing.Size(272, 17);
            this.SyncPSTwithMailbox.TabIndex = 7;
            this.SyncPSTwithMailbox.Text = "Syncronize Mailbox from PST Content (Experimental)";
            this.SyncPSTwithMailbox.UseVisualStyleBackColor = true;
            this.SyncPSTwithMailbox.Visible = false;
            this.SyncPSTwithMailbox.CheckedChanged += new System.EventHandler(this.SyncPSTwithMailbox_CheckedChanged);
            // 
            // exportToPST
            // 
            this.exportToPST.AutoSize = true;
            this.exportToPST.Location = new System.Drawing.Point(20, 165);
            this.exportToPST.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.exportToPST.Name = "exportToPST";
            this.exportToPST.Size = new System.Drawing.Size(237, 17);
            this.exportToPST.TabIndex = 6;
            this.exportToPST.Text = "Export Mailbox to PST from Exchange Online";
            this.exportToPST.UseVisualStyleBackColor = true;
            this.exportToPST.CheckedChanged += new System.EventHandler(this.exportToPST_CheckedChanged);
            // 
            // pfTreeRadio
            // 
            this.pfTreeRadio.AutoSize = true;
            this.pfTreeRadio.Location = new System.Drawing.Point(20, 115);
            this.pfTreeRadio.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pfTreeRadio.Name = "pfTreeRadio";
            this.pfTreeRadio.Size = new System.Drawing.Size(223, 17);
            this.pfTreeRadio.TabIndex = 5;
            this.pfTreeRadio.Text = "Import from On Premise Public Folder Tree";
            this.pfTreeRadio.UseVisualStyleBackColor = true;
            // 
            // FromExchange
            // 
            this.FromExchange.AutoSize = true;
            this.FromExchange.Location = new System.Drawing.Point(20, 90);
            this.FromExchange.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.FromExchange.Name = "FromExchange";
            this.FromExchange.Size = new System.Drawing.Size(185, 17);
            this.FromExchange.TabIndex = 4;
            this.FromExchange.Text = "Import from On Premise Exchange";
            this.FromExchange.UseVisualStyleBackColor = true;
            this.FromExchange.CheckedChanged += new System.EventHandler(this.FromExchange_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(18, 31);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(253, 13);
            this.label7.TabIndex = 3;
            this.label7.Text = "Select the type of Migration that you want to perform";
            // 
            // FromPSTRadio
            // 
            this.FromPSTRadio.AutoSize = true;
            this.FromPSTRadio.Checked = true;
            this.FromPSTRadio.Location = new System.Drawing.Point(20, 65);
            this.FromPSTRadio.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.FromPSTRadio.Name = "FromPSTRadio";
            this.FromPSTRadio.Size = new System.Drawing.Size(163, 17);
            this.FromPSTRadio.TabIndex = 0;
            this.FromPSTRadio.TabStop = true;
            this.FromPSTRadio.Text = "Import PST Files to Office365";
            this.FromPSTRadio.UseVisualStyleBackColor = true;

            // 
            // AuthenticationTab
            // 
            this.AuthenticationTab.Controls.Add(this.groupBox3);
            this.AuthenticationTab.Controls.Add(this.prvTntbox);
            this.AuthenticationTab.Controls.Add(this.pnPassword);
            this.AuthenticationTab.Controls.Add(this.PasswordLable);
            this.AuthenticationTab.Controls.Add(this.UserNameLable);
            this.AuthenticationTab.Controls.Add(this.unUserName);
            this.AuthenticationTab.Controls.Add(this.authTabGroupBox);
            this.AuthenticationTab.Location = new System.Drawing.Point(4, 22);
            this.AuthenticationTab.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.AuthenticationTab.Name = "AuthenticationTab";
            this.AuthenticationTab.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.AuthenticationTab.Size = new System.Drawing.Size(769, 682);
            this.AuthenticationTab.TabIndex = 1;
            this.AuthenticationTab.Text = "AuthenticationTab";
            this.AuthenticationTab.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.richTextBox1);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.pictureBox1);
            this.groupBox3.Location = new System.Drawing.Point(9, 492);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(754, 121);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Migrator Tip";
            this.groupBox3.Enter += new System.EventHandler(this.groupBox3_Enter_1);
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.Color.White;
            this.richTextBox1.ForeColor = System.Drawing.Color.Black;
            
            this.richTextBox1.Location = new System.Drawing.Point(34, 25);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(702, 81);
            this.richTextBox1.TabIndex = 2;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(41, 33);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 13);
            this.label3.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = NorraDor.Properties.Resources.Help_icon;
            this.pictureBox1.Location = new System.Drawing.Point(7, 32);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(18, 19);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // prvTntbox
            // 
            this.prvTntbox.Controls.Add(this.prvAdminEmailAddress);
            this.prvTntbox.Controls.Add(this.label21);
            this.prvTntbox.Controls.Add(this.PrvUseMapiOnly);
            this.prvTntbox.Controls.Add(this.PrivatePSServerName);
            this.prvTntbox.Controls.Add(this.PrivateAutoDiscoServername);
            this.prvTntbox.Controls.Add(this.label20);
            this.prvTntbox.Controls.Add(this.AutoDiscoverlbl);
            this.prvTntbox.Location = new System.Drawing.Point(9, 322);
            this.prvTntbox.Name = "prvTntbox";
            this.prvTntbox.Size = new System.Drawing.Size(754, 163);
            this.prvTntbox.TabIndex = 5;
            this.prvTntbox.TabStop = false;
            this.prvTntbox.Text = "Private Tennant Settings";
            this.prvTntbox.Visible = false;
            // 
            // prvAdminEmailAddress
            // 
            this.prvAdminEmailAddress.Location = new System.Drawing.Point(199, 92);
            this.prvAdminEmailAddress.Name = "prvAdminEmailAddress";
            this.prvAdminEmailAddress.Size = new System.Drawing.Size(449, 20);
            this.prvAdminEmailAddress.TabIndex = 6;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(20, 94);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(102, 13);
            this.label21.TabIndex = 5;
            this.label21.Text = "Admin EmailAddress";
            // 
            // PrvUseMapiOnly
            // 
            this.PrvUseMapiOnly.AutoSize = true;
            this.PrvUseMapiOnly.Location = new System.Drawing.Point(20, 124);
            this.PrvUseMapiOnly.Name = "PrvUseMapiOnly";
            this.PrvUseMapiOnly.Size = new System.Drawing.Size(95, 17);
            this.PrvUseMapiOnly.TabIndex = 4;
            this.PrvUseMapiOnly.Text = "Use Mapi Only";
            this.PrvUseMapiOnly.UseVisualStyleBackColor = true;
            this.PrvUseMapiOnly.CheckedChanged += new System.EventHandler(this.PrvUseMapiOnly_CheckedChanged);
            // 
            // PrivatePSServerName
            // 
            this.PrivatePSServerName.Location = new System.Drawing.Point(199, 63);
            this.PrivatePSServerName.Name = "PrivatePSServerName";
            this.PrivatePSServerName.Size = new System.Drawing.Size(449, 20);
            this.PrivatePSServerName.TabIndex = 3;
            this.PrivatePSServerName.TextChanged += new System.EventHandler(this.PrivatePSServerName_TextChanged);
            // 
            // PrivateAutoDiscoServername
            // 
            this.PrivateAutoDiscoServername.Location = new System.Drawing.Point(199, 32);
            this.PrivateAutoDiscoServername.Name = "PrivateAutoDiscoServername";
            this.PrivateAutoDiscoServername.Size = new System.Drawing.Size(449, 20);
            this.PrivateAutoDiscoServername.TabIndex = 2;
            this.PrivateAutoDiscoServername.TextChanged += new System.EventHandler(this.PrivateAutoDiscoServername_TextChanged);
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(17, 63);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(120, 13);
            this.label20.TabIndex = 1;
            this.label20.Text = "Powershell ServerName";
            // 
            // AutoDiscoverlbl
            // 
            this.AutoDiscoverlbl.AutoSize = true;
            this.AutoDiscoverlbl.Location = new System.Drawing.Point(17, 32);
            this.AutoDiscoverlbl.Name = "AutoDiscoverlbl";
            this.AutoDiscoverlbl.Size = new System.Drawing.Size(133, 13);
            this.AutoDiscoverlbl.TabIndex = 0;
            this.AutoDiscoverlbl.Text = "AutoDiscover ServerName";
            // 
            // pnPassword
            // 
            this.pnPassword.Location = new System.Drawing.Point(115, 142);
            this.pnPassword.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pnPassword.Name = "pnPassword";
            this.pnPassword.Size = new System.Drawing.Size(352, 20);
            this.pnPassword.TabIndex = 3;
            this.pnPassword.UseSystemPasswordChar = true;
            // 
            // PasswordLable
            // 
            this.PasswordLable.AutoSize = true;
            this.PasswordLable.Location = new System.Drawing.Point(23, 144);
            this.PasswordLable.Name = "PasswordLable";
            this.PasswordLable.Size = new System.Drawing.Size(59, 13);
            this.PasswordLable.TabIndex = 2;
            this.PasswordLable.Text = "Password :";
            // 
            // UserNameLable
            // 
            this.UserNameLable.AutoSize = true;
            this.UserNameLable.Location = new System.Drawing.Point(23, 114);
            this.UserNameLable.Name = "UserNameLable";
            this.UserNameLable.Size = new System.Drawing.Size(66, 13);
            this.UserNameLable.TabIndex = 1;
            this.UserNameLable.Text = "UserName : ";
            // 
            // unUserName
            // 
            this.unUserName.Location = new System.Drawing.Point(115, 112);
            this.unUserName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.unUserName.Name = "unUserName";
            this.unUserName.Size = new System.Drawing.Size(352, 20);
            this.unUserName.TabIndex = 0;
            // 
            // authTabGroupBox
            // 
            this.authTabGroupBox.Controls.Add(this.UseClassic);
            this.authTabGroupBox.Controls.Add(this.pfOptions);
            this.authTabGroupBox.Controls.Add(this.GetMailboxCustomFilterTextBox);
            this.authTabGroupBox.Controls.Add(this.GetMailboxCustomFilterRadio);
            this.authTabGroupBox.Controls.Add(this.GetMailobxDiscMailboxOnlyRadio);
            this.authTabGroupBox.Controls.Add(this.authTABFilterGetMailbox);
            this.authTabGroupBox.Controls.Add(this.prvTennant);
            this.authTabGroupBox.Controls.Add(this.skSkipGetMailboxes);
            this.authTabGroupBox.Controls.Add(this.UseMapiInstedofRP);
            this.authTabGroupBox.Controls.Add(this.ShowMBSize);
            this.authTabGroupBox.Controls.Add(this.authTabText);
            this.authTabGroupBox.Location = new System.Drawing.Point(9, 16);
            this.authTabGroupBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.authTabGroupBox.Name = "authTabGroupBox";
            this.authTabGroupBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.authTabGroupBox.Size = new System.Drawing.Size(754, 301);
            this.authTabGroupBox.TabIndex = 4;
            this.authTabGroupBox.TabStop = false;
            this.authTabGroupBox.Text = "Administration Credentials";
            // 
            // UseClassic
            // 
            this.UseClassic.AutoSize = true;
            this.UseClassic.Location = new System.Drawing.Point(496, 97);
            this.UseClassic.Name = "UseClassic";
            this.UseClassic.Size = new System.Drawing.Size(126, 17);
            this.UseClassic.TabIndex = 9;
            this.UseClassic.Text = "Use Classic Interface";
            this.UseClassic.UseVisualStyleBackColor = true;
            this.UseClassic.CheckedChanged += new System.EventHandler(this.UseClassic_CheckedChanged);
            // 
            // pfOptions
            // 
            this.pfOptions.Controls.Add(this.pfrGrantRights);
            this.pfOptions.Controls.Add(this.pfrUseRemotePowershell);
            this.pfOptions.Controls.Add(this.pfrUseEWS);
            this.pfOptions.Controls.Add(this.groupBox22);
            this.pfOptions.Location = new System.Drawing.Point(0, 162);
            this.pfOptions.Name = "pfOptions";
            this.pfOptions.Size = new System.Drawing.Size(754, 139);
            this.pfOptions.TabIndex = 5;
            this.pfOptions.TabStop = false;
            this.pfOptions.Text = "Public Folder Retrieval Options";
            this.pfOptions.Visible = false;
            // 
            // pfrGrantRights
            // 
            this.pfrGrantRights.AutoSize = true;
            this.pfrGrantRights.Location = new System.Drawing.Point(32, 47);
            this.pfrGrantRights.Name = "pfrGrantRights";
            this.pfrGrantRights.Size = new System.Drawing.Size(184, 17);
            this.pfrGrantRights.TabIndex = 6;
            this.pfrGrantRights.Text = "Grant Rights to Root Public folder";
            this.pfrGrantRights.UseVisualStyleBackColor = true;
            // 
            // pfrUseRemotePowershell
            // 
            this.pfrUseRemotePowershell.AutoSize = true;
            this.pfrUseRemotePowershell.Location = new System.Drawing.Point(5, 73);
            this.pfrUseRemotePowershell.Name = "pfrUseRemotePowershell";
            this.pfrUseRemotePowershell.Size = new System.Drawing.Size(216, 17);
            this.pfrUseRemotePowershell.TabIndex = 5;
            this.pfrUseRemotePowershell.Text = "Use Remote Powershell to get Hierarchy";
            this.pfrUseRemotePowershell.UseVisualStyleBackColor = true;
            // 
            // pfrUseEWS
            // 
            this.pfrUseEWS.AutoSize = true;
            this.pfrUseEWS.Checked = true;
            this.pfrUseEWS.Location = new System.Drawing.Point(5, 21);
            this.pfrUseEWS.Name = "pfrUseEWS";
            this.pfrUseEWS.Size = new System.Drawing.Size(150, 17);
            this.pfrUseEWS.TabIndex = 4;
            this.pfrUseEWS.TabStop = true;
            this.pfrUseEWS.Text = "Use EWS to get Hierarchy";
            this.pfrUseEWS.UseVisualStyleBackColor = true;
            // 
            // groupBox22
            // 
            this.groupBox22.Controls.Add(this.pfOUnlimited);
            this.groupBox22.Controls.Add(this.pfoLimit);
            this.groupBox22.Controls.Add(this.pfoLimitNum);
            this.groupBox22.Location = new System.Drawing.Point(295, 16);
            this.groupBox22.Name = "groupBox22";
            this.groupBox22.Size = new System.Drawing.Size(305, 92);
            this.groupBox22.TabIndex = 3;
            this.groupBox22.TabStop = false;
            this.groupBox22.Text = "Remote PowerShell";
            // 
            // pfOUnlimited
            // 
            this.pfOUnlimited.AutoSize = true;
            this.pfOUnlimited.Checked = true;
            this.pfOUnlimited.Location = new System.Drawing.Point(6, 19);
            this.pfOUnlimited.Name = "pfOUnlimited";
            this.pfOUnlimited.Size = new System.Drawing.Size(68, 17);
            this.pfOUnlimited.TabIndex = 0;
            this.pfOUnlimited.TabStop = true;
            this.pfOUnlimited.Text = "Unlimited";
            this.pfOUnlimited.UseVisualStyleBackColor = true;
            // 
            // pfoLimit
            // 
            this.pfoLimit.AutoSize = true;
            this.pfoLimit.Location = new System.Drawing.Point(6, 40);
            this.pfoLimit.Name = "pfoLimit";
            this.pfoLimit.Size = new System.Drawing.Size(62, 17);
            this.pfoLimit.TabIndex = 1;
            this.pfoLimit.Text = "Limit To";
            this.pfoLimit.UseVisualStyleBackColor = true;
            // 
            // pfoLimitNum
            // 
            this.pfoLimitNum.Location = new System.Drawing.Point(6, 64);
            this.pfoLimitNum.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.pfoLimitNum.Name = "pfoLimitNum";
            this.pfoLimitNum.Size = new System.Drawing.Size(111, 20);
            this.pfoLimitNum.TabIndex = 2;
            this.pfoLimitNum.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // GetMailboxCustomFilterTextBox
            // 
            this.GetMailboxCustomFilterTextBox.Enabled = false;
            this.GetMailboxCustomFilterTextBox.Location = new System.Drawing.Point(327, 274);
            this.GetMailboxCustomFilterTextBox.Name = "GetMailboxCustomFilterTextBox";
            this.GetMailboxCustomFilterTextBox.Size = new System.Drawing.Size(420, 20);
            this.GetMailboxCustomFilterTextBox.TabIndex = 8;
            // 
            // GetMailboxCustomFilterRadio
            // 
            this.GetMailboxCustomFilterRadio.AutoSize = true;
            this.GetMailboxCustomFilterRadio.Enabled = false;
            this.GetMailboxCustomFilterRadio.Location = new System.Drawing.Point(211, 275);
            this.GetMailboxCustomFilterRadio.Name = "GetMailboxCustomFilterRadio";
            this.GetMailboxCustomFilterRadio.Size = new System.Drawing.Size(85, 17);
            this.GetMailboxCustomFilterRadio.TabIndex = 7;
            this.GetMailboxCustomFilterRadio.Text = "Custom Filter";
            this.GetMailboxCustomFilterRadio.UseVisualStyleBackColor = true;
            this.GetMailboxCustomFilterRadio.CheckedChanged += new System.EventHandler(this.GetMailboxCustomFilterRadio_CheckedChanged);
            // 
            // GetMailobxDiscMailboxOnlyRadio
            // 
            this.GetMailobxDiscMailboxOnlyRadio.AutoSize = true;
            this.GetMailobxDiscMailboxOnlyRadio.Checked = true;
            this.GetMailobxDiscMailboxOnlyRadio.Enabled = false;
            this.GetMailobxDiscMailboxOnlyRadio.Location = new System.Drawing.Point(211, 250);
            this.GetMailobxDiscMailboxOnlyRadio.Name = "GetMailobxDiscMailboxOnlyRadio";
            this.GetMailobxDiscMailboxOnlyRadio.Size = new System.Drawing.Size(165, 17);
            this.GetMailobxDiscMailboxOnlyRadio.TabIndex = 6;
            this.GetMailobxDiscMailboxOnlyRadio.TabStop = true;
            this.GetMailobxDiscMailboxOnlyRadio.Text = "Select DiscoveryMailbox Only";
            this.GetMailobxDiscMailboxOnlyRadio.UseVisualStyleBackColor = true;
            // 
            // authTABFilterGetMailbox
            // 
            this.authTABFilterGetMailbox.AutoSize = true;
            this.authTABFilterGetMailbox.Location = new System.Drawing.Point(12, 254);
            this.authTABFilterGetMailbox.Name = "authTABFilterGetMailbox";
            this.authTABFilterGetMailbox.Size = new System.Drawing.Size(145, 17);
            this.authTABFilterGetMailbox.TabIndex = 5;
            this.authTABFilterGetMailbox.Text = "Filter Get-Mailbox request";
            this.authTABFilterGetMailbox.UseVisualStyleBackColor = true;
            this.authTABFilterGetMailbox.CheckedChanged += new System.EventHandler(this.authTABFilterGetMailbox_CheckedChanged);
            // 
            // prvTennant
            // 
            this.prvTennant.AutoSize = true;
            this.prvTennant.Location = new System.Drawing.Point(12, 226);
            this.prvTennant.Name = "prvTennant";
            this.prvTennant.Size = new System.Drawing.Size(102, 17);
            this.prvTennant.TabIndex = 4;
            this.prvTennant.Text = "Private Tennant";
            this.prvTennant.UseVisualStyleBackColor = true;
            this.prvTennant.CheckedChanged += new System.EventHandler(this.prvTennant_CheckedChanged);
            // 
            // skSkipGetMailboxes
            // 
            this.skSkipGetMailboxes.AutoSize = true;
            this.skSkipGetMailboxes.Location = new System.Drawing.Point(12, 199);
            this.skSkipGetMailboxes.Name = "skSkipGetMailboxes";
            this.skSkipGetMailboxes.Size = new System.Drawing.Size(259, 17);
            this.skSkipGetMailboxes.TabIndex = 3;
            this.skSkipGetMailboxes.Text = "Skip Getting All Mailboxes via Remote Powershell";
            this.skSkipGetMailboxes.UseVisualStyleBackColor = true;
            this.skSkipGetMailboxes.Visible = false;
            // 
            // UseMapiInstedofRP
            // 
            this.UseMapiInstedofRP.AutoSize = true;
            this.UseMapiInstedofRP.Location = new System.Drawing.Point(12, 171);
            this.UseMapiInstedofRP.Name = "UseMapiInstedofRP";
            this.UseMapiInstedofRP.Size = new System.Drawing.Size(346, 17);
            this.UseMapiInstedofRP.TabIndex = 2;
            this.UseMapiInstedofRP.Text = "Use MAPI to Get Mailboxes from GAL instead of Remote Powershell";
            this.UseMapiInstedofRP.UseVisualStyleBackColor = true;
            this.UseMapiInstedofRP.CheckedChanged += new System.EventHandler(this.UseMapiInstedofRP_CheckedChanged);
            // 
            // ShowMBSize
            // 
            this.ShowMBSize.AutoSize = true;
            this.ShowMBSize.Location = new System.Drawing.Point(496, 126);
            this.ShowMBSize.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ShowMBSize.Name = "ShowMBSize";
            this.ShowMBSize.Size = new System.Drawing.Size(115, 17);
            this.ShowMBSize.TabIndex = 1;
            this.ShowMBSize.Text = "Show Mailbox Size";
            this.ShowMBSize.UseVisualStyleBackColor = true;
            // 
            // authTabText
            // 
            this.authTabText.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.authTabText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.authTabText.Location = new System.Drawing.Point(12, 31);
            this.authTabText.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.authTabText.Name = "authTabText";
            this.authTabText.ReadOnly = true;
            this.authTabText.Size = new System.Drawing.Size(636, 43);
            this.authTabText.TabIndex = 0;
            this.authTabText.Text = "Enter the Administrator credentials that will be used to connect to Office365.  " +
                "These credentials will be used to connect to Remote PowerShell and retrieve the " +
                "list of mailboxes.";
            // 
            // ProcessingPage
            // 
            this.ProcessingPage.Controls.Add(this.RateBox);
            this.ProcessingPage.Controls.Add(this.groupBox18);
            this.ProcessingPage.Controls.Add(this.ImportQueueBox);
            this.ProcessingPage.Controls.Add(this.ErrorGroup);
            this.ProcessingPage.Controls.Add(this.groupBox10);
            this.ProcessingPage.Controls.Add(this.LogTextBox);
            this.ProcessingPage.Controls.Add(this.ImportStreamBox);
            this.ProcessingPage.Controls.Add(this.PSTQueueGroupBox);
            this.ProcessingPage.Location = new System.Drawing.Point(4, 22);
            this.ProcessingPage.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ProcessingPage.Name = "ProcessingPage";
            this.ProcessingPage.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ProcessingPage.Size = new System.Drawing.Size(769, 682);
            this.ProcessingPage.TabIndex = 3;
            this.ProcessingPage.Text = "ProcessingPage";
            this.ProcessingPage.UseVisualStyleBackColor = true;
            // 
            // RateBox
            // 
            this.RateBox.Controls.Add(this.avRateItemVal);
            this.RateBox.Controls.Add(this.avRatembVal);
            this.RateBox.Controls.Add(this.avLablemin);
            this.RateBox.Controls.Add(this.avLableMb);
            this.RateBox.Location = new System.Drawing.Point(12, 349);
            this.RateBox.Name = "RateBox";
            this.RateBox.Size = new System.Drawing.Size(751, 41);
            this.RateBox.TabIndex = 5;
            this.RateBox.TabStop = false;
            // 
            // avRateItemVal
            // 
            this.avRateItemVal.AutoSize = true;
            this.avRateItemVal.Location = new System.Drawing.Point(372, 16);
            this.avRateItemVal.Name = "avRateItemVal";
            this.avRateItemVal.Size = new System.Drawing.Size(0, 13);
            this.avRateItemVal.TabIndex = 2;
            // 
            // avRatembVal
            // 
            this.avRatembVal.AutoSize = true;
            this.avRatembVal.Location = new System.Drawing.Point(155, 16);
            this.avRatembVal.Name = "avRatembVal";
            this.avRatembVal.Size = new System.Drawing.Size(0, 13);
            this.avRatembVal.TabIndex = 1;
            // 
            // avLablemin
            // 
            this.avLablemin.AutoSize = true;
            this.avLablemin.Location = new System.Drawing.Point(210, 16);
            this.avLablemin.Name = "avLablemin";
            this.avLablemin.Size = new System.Drawing.Size(122, 13);
            this.avLablemin.TabIndex = 0;
            this.avLablemin.Text = "Average Rate Items/min";
            // 
            // avLableMb
            // 
            this.avLableMb.AutoSize = true;
            this.avLableMb.Location = new System.Drawing.Point(6, 16);
            this.avLableMb.Name = "avLableMb";
            this.avLableMb.Size = new System.Drawing.Size(113, 13);
            this.avLableMb.TabIndex = 0;
            this.avLableMb.Text = "Average Rate MB/min";
            // 
            // groupBox18
            // 
            this.groupBox18.Controls.Add(this.FldSizeVal);
            this.groupBox18.Controls.Add(this.fldSizeLable);
            this.groupBox18.Controls.Add(this.FolderDataProcessedVal);
            this.groupBox18.Controls.Add(this.FolderSizeLable);
            this.groupBox18.Controls.Add(this.FolderCurrentItemProcessedVal);
            this.groupBox18.Controls.Add(this.FolderTotalItemsVal);
            this.groupBox18.Controls.Add(this.FolderItemsProcessed);
            this.groupBox18.Controls.Add(this.FolderItemCount);
            this.groupBox18.Controls.Add(this.FolderNameLable);
            this.groupBox18.Location = new System.Drawing.Point(12, 396);
            this.groupBox18.Name = "groupBox18";
            this.groupBox18.Size = new System.Drawing.Size(751, 84);
            this.groupBox18.TabIndex = 4;
            this.groupBox18.TabStop = false;
            this.groupBox18.Text = "Current Folder";
            // 
            // FldSizeVal
            // 
            this.FldSizeVal.AutoSize = true;
            this.FldSizeVal.Location = new System.Drawing.Point(100, 42);
            this.FldSizeVal.Name = "FldSizeVal";
            this.FldSizeVal.Size = new System.Drawing.Size(0, 13);
            this.FldSizeVal.TabIndex = 8;
            this.FldSizeVal.Visible = false;
            // 
            // fldSizeLable
            // 
            this.fldSizeLable.AutoSize = true;
            this.fldSizeLable.Location = new System.Drawing.Point(7, 42);
            this.fldSizeLable.Name = "fldSizeLable";
            this.fldSizeLable.Size = new System.Drawing.Size(65, 13);
            this.fldSizeLable.TabIndex = 7;
            this.fldSizeLable.Text = "Folder Size :";
            this.fldSizeLable.Visible = false;
            // 
            // FolderDataProcessedVal
            // 
            this.FolderDataProcessedVal.AutoSize = true;
            this.FolderDataProcessedVal.Location = new System.Drawing.Point(616, 42);
            this.FolderDataProcessedVal.Name = "FolderDataProcessedVal";
            this.FolderDataProcessedVal.Size = new System.Drawing.Size(0, 13);
            this.FolderDataProcessedVal.TabIndex = 6;
            this.FolderDataProcessedVal.Click += new System.EventHandler(this.label32_Click);
            // 
            // FolderSizeLable
            // 
            this.FolderSizeLable.AutoSize = true;
            this.FolderSizeLable.Location = new System.Drawing.Point(501, 42);
            this.FolderSizeLable.Name = "FolderSizeLable";
            this.FolderSizeLable.Size = new System.Drawing.Size(89, 13);
            this.FolderSizeLable.TabIndex = 5;
            this.FolderSizeLable.Text = "Data Processed :";
            // 
            // FolderCurrentItemProcessedVal
            // 
            this.FolderCurrentItemProcessedVal.AutoSize = true;
            this.FolderCurrentItemProcessedVal.Location = new System.Drawing.Point(615, 14);
            this.FolderCurrentItemProcessedVal.Name = "FolderCurrentItemProcessedVal";
            this.FolderCurrentItemProcessedVal.Size = new System.Drawing.Size(0, 13);
            this.FolderCurrentItemProcessedVal.TabIndex = 4;
            // 
            // FolderTotalItemsVal
            // 
            this.FolderTotalItemsVal.AutoSize = true;
            this.FolderTotalItemsVal.Location = new System.Drawing.Point(388, 14);
            this.FolderTotalItemsVal.Name = "FolderTotalItemsVal";
            this.FolderTotalItemsVal.Size = new System.Drawing.Size(0, 13);
            this.FolderTotalItemsVal.TabIndex = 3;
            // 
            // FolderItemsProcessed
            // 
            this.FolderItemsProcessed.AutoSize = true;
            this.FolderItemsProcessed.Location = new System.Drawing.Point(485, 13);
            this.FolderItemsProcessed.Name = "FolderItemsProcessed";
            this.FolderItemsProcessed.Size = new System.Drawing.Size(101, 13);
            this.FolderItemsProcessed.TabIndex = 2;
            this.FolderItemsProcessed.Text = "# Items Processed :";
            // 
            // FolderItemCount
            // 
            this.FolderItemCount.AutoSize = true;
            this.FolderItemCount.Location = new System.Drawing.Point(304, 14);
            this.FolderItemCount.Name = "FolderItemCount";
            this.FolderItemCount.Size = new System.Drawing.Size(65, 13);
            this.FolderItemCount.TabIndex = 1;
            this.FolderItemCount.Text = "Total Items :";
            // 
            // FolderNameLable
            // 
            this.FolderNameLable.AutoSize = true;
            this.FolderNameLable.Location = new System.Drawing.Point(6, 15);
            this.FolderNameLable.MaximumSize = new System.Drawing.Size(320, 17);
            this.FolderNameLable.Name = "FolderNameLable";
            this.FolderNameLable.Size = new System.Drawing.Size(0, 13);
            this.FolderNameLable.TabIndex = 0;
            // 
            // ImportQueueBox
            // 
            this.ImportQueueBox.Controls.Add(this.ImpQueueNumb);
            this.ImportQueueBox.Location = new System.Drawing.Point(253, 285);
            this.ImportQueueBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ImportQueueBox.Name = "ImportQueueBox";
            this.ImportQueueBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ImportQueueBox.Size = new System.Drawing.Size(132, 65);
            this.ImportQueueBox.TabIndex = 3;
            this.ImportQueueBox.TabStop = false;
            this.ImportQueueBox.Text = "Import Queue";
            this.ImportQueueBox.Visible = false;
            // 
            // ImpQueueNumb
            // 
            this.ImpQueueNumb.AutoSize = true;
            this.ImpQueueNumb.Location = new System.Drawing.Point(9, 29);
            this.ImpQueueNumb.Name = "ImpQueueNumb";
            this.ImpQueueNumb.Size = new System.Drawing.Size(0, 13);
            this.ImpQueueNumb.TabIndex = 0;
            // 
            // ErrorGroup
            // 
            this.ErrorGroup.Controls.Add(this.ErrorCountLabel);
            this.ErrorGroup.Location = new System.Drawing.Point(252, 223);
            this.ErrorGroup.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ErrorGroup.Name = "ErrorGroup";
            this.ErrorGroup.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ErrorGroup.Size = new System.Drawing.Size(133, 58);
            this.ErrorGroup.TabIndex = 1;
            this.ErrorGroup.TabStop = false;
            this.ErrorGroup.Text = "Error Count";
            // 
            // ErrorCountLabel
            // 
            this.ErrorCountLabel.AutoSize = true;
            this.ErrorCountLabel.Location = new System.Drawing.Point(13, 28);
            this.ErrorCountLabel.Name = "ErrorCountLabel";
            this.ErrorCountLabel.Size = new System.Drawing.Size(0, 13);
            this.ErrorCountLabel.TabIndex = 0;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.TotalItemsProcessed);
            this.groupBox10.Controls.Add(this.label15);
            this.groupBox10.Controls.Add(this.MailboxTargetValue);
            this.groupBox10.Controls.Add(this.PSTSizeValue);
            this.groupBox10.Controls.Add(this.PstFileNameValue);
            this.groupBox10.Controls.Add(this.TotalProgressBar);
            this.groupBox10.Controls.Add(this.cpTargetName);
            this.groupBox10.Controls.Add(this.CurrentPSTsize);
            this.groupBox10.Controls.Add(this.cpSourceName);
            this.groupBox10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox10.Location = new System.Drawing.Point(391, 223);
            this.groupBox10.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox10.Size = new System.Drawing.Size(373, 128);
            this.groupBox10.TabIndex = 2;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Currently processing ";
            this.groupBox10.Enter += new System.EventHandler(this.groupBox10_Enter);
            // 
            // TotalItemsProcessed
            // 
            this.TotalItemsProcessed.AutoSize = true;
            this.TotalItemsProcessed.Location = new System.Drawing.Point(143, 85);
            this.TotalItemsProcessed.Name = "TotalItemsProcessed";
            this.TotalItemsProcessed.Size = new System.Drawing.Size(0, 15);
            this.TotalItemsProcessed.TabIndex = 7;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(9, 84);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(117, 15);
            this.label15.TabIndex = 6;
            this.label15.Text = "# Items Processed : ";
            // 
            // MailboxTargetValue
            // 
            this.MailboxTargetValue.AutoSize = true;
            this.MailboxTargetValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MailboxTargetValue.Location = new System.Drawing.Point(118, 63);
            this.MailboxTargetValue.Margin = new System.Windows.Forms.Padding(0);
            this.MailboxTargetValue.Name = "MailboxTargetValue";
            this.MailboxTargetValue.Size = new System.Drawing.Size(0, 15);
            this.MailboxTargetValue.TabIndex = 5;
            this.MailboxTargetValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PSTSizeValue
            // 
            this.PSTSizeValue.AutoSize = true;
            this.PSTSizeValue.Location = new System.Drawing.Point(48, 42);
            this.PSTSizeValue.Name = "PSTSizeValue";
            this.PSTSizeValue.Size = new System.Drawing.Size(0, 15);
            this.PSTSizeValue.TabIndex = 4;
            // 
            // PstFileNameValue
            // 
            this.PstFileNameValue.AutoSize = true;
            this.PstFileNameValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PstFileNameValue.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.PstFileNameValue.Location = new System.Drawing.Point(94, 21);
            this.PstFileNameValue.Margin = new System.Windows.Forms.Padding(0);
            this.PstFileNameValue.Name = "PstFileNameValue";
            this.PstFileNameValue.Size = new System.Drawing.Size(0, 15);
            this.PstFileNameValue.TabIndex = 3;
            this.PstFileNameValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TotalProgressBar
            // 
            this.TotalProgressBar.Location = new System.Drawing.Point(9, 103);
            this.TotalProgressBar.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.TotalProgressBar.Name = "TotalProgressBar";
            this.TotalProgressBar.Size = new System.Drawing.Size(332, 14);
            this.TotalProgressBar.TabIndex = 2;
            // 
            // cpTargetName
            // 
            this.cpTargetName.AutoSize = true;
            this.cpTargetName.Location = new System.Drawing.Point(6, 63);
            this.cpTargetName.Margin = new System.Windows.Forms.Padding(0);
            this.cpTargetName.Name = "cpTargetName";
            this.cpTargetName.Size = new System.Drawing.Size(95, 15);
            this.cpTargetName.TabIndex = 1;
            this.cpTargetName.Text = "Target Mailbox :";
            // 
            // CurrentPSTsize
            // 
            this.CurrentPSTsize.AutoSize = true;
            this.CurrentPSTsize.Location = new System.Drawing.Point(6, 42);
            this.CurrentPSTsize.Name = "CurrentPSTsize";
            this.CurrentPSTsize.Size = new System.Drawing.Size(37, 15);
            this.CurrentPSTsize.TabIndex = 1;
            this.CurrentPSTsize.Text = "Size :";
            // 
            // cpSourceName
            // 
            this.cpSourceName.AutoSize = true;
            this.cpSourceName.Location = new System.Drawing.Point(6, 21);
            this.cpSourceName.Margin = new System.Windows.Forms.Padding(0);
            this.cpSourceName.Name = "cpSourceName";
            this.cpSourceName.Size = new System.Drawing.Size(73, 15);
            this.cpSourceName.TabIndex = 0;
            this.cpSourceName.Text = "PST Name :";
            // 
            // LogTextBox
            // 
            this.LogTextBox.BackColor = System.Drawing.Color.White;
            this.LogTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LogTextBox.Location = new System.Drawing.Point(5, 485);
            this.LogTextBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.ReadOnly = true;
            this.LogTextBox.Size = new System.Drawing.Size(760, 187);
            this.LogTextBox.TabIndex = 2;
            this.LogTextBox.TabStop = false;
            this.LogTextBox.Text = "";
            // 
            // ImportStreamBox
            // 
            this.ImportStreamBox.Controls.Add(this.uploadProgressBar5);
            this.ImportStreamBox.Controls.Add(this.uploadProgressBar4);
            this.ImportStreamBox.Controls.Add(this.uploadProgressBar3);
            this.ImportStreamBox.Controls.Add(this.uploadProgressBar2);
            this.ImportStreamBox.Controls.Add(this.uploadProgressBar1);
            this.ImportStreamBox.Location = new System.Drawing.Point(12, 223);
            this.ImportStreamBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ImportStreamBox.Name = "ImportStreamBox";
            this.ImportStreamBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ImportStreamBox.Size = new System.Drawing.Size(236, 126);
            this.ImportStreamBox.TabIndex = 1;
            this.ImportStreamBox.TabStop = false;
            this.ImportStreamBox.Text = "Import stream progress";
            // 
            // uploadProgressBar5
            // 
            this.uploadProgressBar5.Location = new System.Drawing.Point(5, 103);
            this.uploadProgressBar5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.uploadProgressBar5.Name = "uploadProgressBar5";
            this.uploadProgressBar5.Size = new System.Drawing.Size(222, 16);
            this.uploadProgressBar5.TabIndex = 0;
            // 
            // uploadProgressBar4
            // 
            this.uploadProgressBar4.Location = new System.Drawing.Point(5, 82);
            this.uploadProgressBar4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.uploadProgressBar4.Name = "uploadProgressBar4";
            this.uploadProgressBar4.Size = new System.Drawing.Size(222, 16);
            this.uploadProgressBar4.TabIndex = 0;
            // 
            // uploadProgressBar3
            // 
            this.uploadProgressBar3.Location = new System.Drawing.Point(5, 62);
            this.uploadProgressBar3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.uploadProgressBar3.Name = "uploadProgressBar3";
            this.uploadProgressBar3.Size = new System.Drawing.Size(222, 16);
            this.uploadProgressBar3.TabIndex = 0;
            // 
            // uploadProgressBar2
            // 
            this.uploadProgressBar2.Location = new System.Drawing.Point(5, 41);
            this.uploadProgressBar2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.uploadProgressBar2.Name = "uploadProgressBar2";
            this.uploadProgressBar2.Size = new System.Drawing.Size(222, 16);
            this.uploadProgressBar2.TabIndex = 0;
            // 
            // uploadProgressBar1
            // 
            this.uploadProgressBar1.Location = new System.Drawing.Point(5, 20);
            this.uploadProgressBar1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.uploadProgressBar1.Name = "uploadProgressBar1";
            this.uploadProgressBar1.Size = new System.Drawing.Size(222, 16);
            this.uploadProgressBar1.TabIndex = 0;
            // 
            // PSTQueueGroupBox
            // 
            this.PSTQueueGroupBox.Controls.Add(this.pstImportGrid2);
            this.PSTQueueGroupBox.Location = new System.Drawing.Point(6, 5);
            this.PSTQueueGroupBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.PSTQueueGroupBox.Name = "PSTQueueGroupBox";
            this.PSTQueueGroupBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.PSTQueueGroupBox.Size = new System.Drawing.Size(758, 214);
            this.PSTQueueGroupBox.TabIndex = 0;
            this.PSTQueueGroupBox.TabStop = false;
            this.PSTQueueGroupBox.Text = "Import Queue";
            // 
            // pstImportGrid2
            // 
            this.pstImportGrid2.AllowUserToAddRows = false;
            this.pstImportGrid2.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.pstImportGrid2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.pstImportGrid2.Location = new System.Drawing.Point(5, 20);
            this.pstImportGrid2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pstImportGrid2.Name = "pstImportGrid2";
            this.pstImportGrid2.ReadOnly = true;
            this.pstImportGrid2.RowHeadersVisible = false;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
            this.pstImportGrid2.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.pstImportGrid2.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.pstImportGrid2.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pstImportGrid2.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
            this.pstImportGrid2.RowTemplate.Height = 28;
            this.pstImportGrid2.Size = new System.Drawing.Size(748, 186);
            this.pstImportGrid2.TabIndex = 0;
            this.pstImportGrid2.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.pstImportGrid2_CellContentClick);
            // 
            // finishedTab
            // 
            this.finishedTab.Controls.Add(this.ExportDataTable);
            this.finishedTab.Controls.Add(this.ImportFinishedGrid);
            this.finishedTab.Location = new System.Drawing.Point(4, 22);
            this.finishedTab.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.finishedTab.Name = "finishedTab";
            this.finishedTab.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.finishedTab.Size = new System.Drawing.Size(769, 682);
            this.finishedTab.TabIndex = 4;
            this.finishedTab.Text = "FinishedTab";
            this.finishedTab.UseVisualStyleBackColor = true;
            this.finishedTab.Click += new System.EventHandler(this.finishedTab_Click);
            // 
            // ExportDataTable
            // 
            this.ExportDataTable.Location = new System.Drawing.Point(623, 423);
            this.ExportDataTable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExportDataTable.Name = "ExportDataTable";
            this.ExportDataTable.Size = new System.Drawing.Size(141, 34);
            this.ExportDataTable.TabIndex = 1;
            this.ExportDataTable.Text = "Export Results";
            this.ExportDataTable.UseVisualStyleBackColor = true;
            this.ExportDataTable.Click += new System.EventHandler(this.button2_Click);
            // 
            // ImportFinishedGrid
            // 
            this.ImportFinishedGrid.AllowUserToAddRows = false;
            this.ImportFinishedGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.ImportFinishedGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ImportFinishedGrid.Location = new System.Drawing.Point(3, 5);
            this.ImportFinishedGrid.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ImportFinishedGrid.Name = "ImportFinishedGrid";
            this.ImportFinishedGrid.ReadOnly = true;
            this.ImportFinishedGrid.RowHeadersVisible = false;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.ImportFinishedGrid.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.ImportFinishedGrid.RowTemplate.Height = 28;
            this.ImportFinishedGrid.Size = new System.Drawing.Size(762, 417);
            this.ImportFinishedGrid.TabIndex = 0;
            this.ImportFinishedGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ImportFinishedGrid_CellContentClick);
            // 
            // SourceAuthentication
            // 
            this.SourceAuthentication.Controls.Add(this.PostMigGroup);
            this.SourceAuthentication.Controls.Add(this.groupBox11);
            this.SourceAuthentication.Location = new System.Drawing.Point(4, 22);
            this.SourceAuthentication.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SourceAuthentication.Name = "SourceAuthentication";
            this.SourceAuthentication.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SourceAuthentication.Size = new System.Drawing.Size(769, 682);
            this.SourceAuthentication.TabIndex = 5;
            this.SourceAuthentication.Text = "SourceAuthentication";
            this.SourceAuthentication.UseVisualStyleBackColor = true;
            // 
            // PostMigGroup
            // 
            this.PostMigGroup.Controls.Add(this.SetForwardPostMig);
            this.PostMigGroup.Location = new System.Drawing.Point(8, 205);
            this.PostMigGroup.Name = "PostMigGroup";
            this.PostMigGroup.Size = new System.Drawing.Size(755, 60);
            this.PostMigGroup.TabIndex = 1;
            this.PostMigGroup.TabStop = false;
            this.PostMigGroup.Text = "Post Migration";
            // 
            // SetForwardPostMig
            // 
            this.SetForwardPostMig.AutoSize = true;
            this.SetForwardPostMig.Location = new System.Drawing.Point(7, 22);
            this.SetForwardPostMig.Name = "SetForwardPostMig";
            this.SetForwardPostMig.Size = new System.Drawing.Size(378, 17);
            this.SetForwardPostMig.TabIndex = 0;
            this.SetForwardPostMig.Text = "Set Target Address post migration (Using the PrimarySMTP from Office365)";
            this.SetForwardPostMig.UseVisualStyleBackColor = true;
            this.SetForwardPostMig.CheckedChanged += new System.EventHandler(this.SetForwardPostMig_CheckedChanged);
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.label31);
            this.groupBox11.Controls.Add(this.pictureBox2);
            this.groupBox11.Controls.Add(this.saTestMapiConnectivity);
            this.groupBox11.Controls.Add(this.SourceDomain);
            this.groupBox11.Controls.Add(this.SourcePassword);
            this.groupBox11.Controls.Add(this.SourceUserName);
            this.groupBox11.Controls.Add(this.ExchangeServerValue);
            this.groupBox11.Controls.Add(this.dcServerNameValue);
            this.groupBox11.Controls.Add(this.Domain);
            this.groupBox11.Controls.Add(this.label12);
            this.groupBox11.Controls.Add(this.label11);
            this.groupBox11.Controls.Add(this.label10);
            this.groupBox11.Controls.Add(this.label9);
            this.groupBox11.Location = new System.Drawing.Point(8, 18);
            this.groupBox11.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox11.Size = new System.Drawing.Size(755, 181);
            this.groupBox11.TabIndex = 0;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Source Exchange Details";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(569, 62);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(102, 13);
            this.label31.TabIndex = 8;
            this.label31.Text = "Use NetBIOS Name";
            // 
            // saTestMapiConnectivity
            // 
            this.saTestMapiConnectivity.AutoSize = true;
            this.saTestMapiConnectivity.Location = new System.Drawing.Point(16, 157);
            this.saTestMapiConnectivity.Name = "saTestMapiConnectivity";
            this.saTestMapiConnectivity.Size = new System.Drawing.Size(186, 17);
            this.saTestMapiConnectivity.TabIndex = 6;
            this.saTestMapiConnectivity.Text = "Test MAPI Connectivty to Mailbox";
            this.saTestMapiConnectivity.UseVisualStyleBackColor = true;
            // 
            // SourceDomain
            // 
            this.SourceDomain.Location = new System.Drawing.Point(149, 103);
            this.SourceDomain.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SourceDomain.Name = "SourceDomain";
            this.SourceDomain.Size = new System.Drawing.Size(392, 20);
            this.SourceDomain.TabIndex = 4;
            // 
            // SourcePassword
            // 
            this.SourcePassword.Location = new System.Drawing.Point(149, 127);
            this.SourcePassword.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SourcePassword.Name = "SourcePassword";
            this.SourcePassword.Size = new System.Drawing.Size(392, 20);
            this.SourcePassword.TabIndex = 5;
            this.SourcePassword.UseSystemPasswordChar = true;
            // 
            // SourceUserName
            // 
            this.SourceUserName.Location = new System.Drawing.Point(149, 79);
            this.SourceUserName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SourceUserName.Name = "SourceUserName";
            this.SourceUserName.Size = new System.Drawing.Size(392, 20);
            this.SourceUserName.TabIndex = 3;
            // 
            // ExchangeServerValue
            // 
            this.ExchangeServerValue.Location = new System.Drawing.Point(149, 57);
            this.ExchangeServerValue.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExchangeServerValue.Name = "ExchangeServerValue";
            this.ExchangeServerValue.Size = new System.Drawing.Size(392, 20);
            this.ExchangeServerValue.TabIndex = 2;
            // 
            // dcServerNameValue
            // 
            this.dcServerNameValue.Location = new System.Drawing.Point(149, 34);
            this.dcServerNameValue.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.dcServerNameValue.Name = "dcServerNameValue";
            this.dcServerNameValue.Size = new System.Drawing.Size(392, 20);
            this.dcServerNameValue.TabIndex = 1;
            // 
            // Domain
            // 
            this.Domain.AutoSize = true;
            this.Domain.Location = new System.Drawing.Point(13, 108);
            this.Domain.Name = "Domain";
            this.Domain.Size = new System.Drawing.Size(69, 13);
            this.Domain.TabIndex = 0;
            this.Domain.Text = "UPN Domain";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(13, 131);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(53, 13);
            this.label12.TabIndex = 0;
            this.label12.Text = "Password";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(13, 84);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(57, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "UserName";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(13, 62);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(89, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Exchange Server";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(13, 38);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(90, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Domain Controller";
            // 
            // ExportTab
            // 
            this.ExportTab.Controls.Add(this.ExportNotifications);
            this.ExportTab.Controls.Add(this.PFExportGroupOptions);
            this.ExportTab.Controls.Add(this.FolderFilterExportGroup);
            this.ExportTab.Controls.Add(this.ExportQueueGroup);
            this.ExportTab.Controls.Add(this.exUseImpersonation);
            this.ExportTab.Controls.Add(this.RemovefromExportQueue);
            this.ExportTab.Controls.Add(this.AddToExportQueue);
            this.ExportTab.Controls.Add(this.groupBox2);
            this.ExportTab.Controls.Add(this.SourceExportOptionsGroups);
            this.ExportTab.Location = new System.Drawing.Point(4, 22);
            this.ExportTab.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExportTab.Name = "ExportTab";
            this.ExportTab.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExportTab.Size = new System.Drawing.Size(769, 682);
            this.ExportTab.TabIndex = 6;
            this.ExportTab.Text = "ExportTab";
            this.ExportTab.UseVisualStyleBackColor = true;
            // 
            // ExportNotifications
            // 
            this.ExportNotifications.Controls.Add(this.ExportNotificationsEnabled);
            this.ExportNotifications.Controls.Add(this.ExportNotificationsText);
            this.ExportNotifications.Location = new System.Drawing.Point(376, 329);
            this.ExportNotifications.Name = "ExportNotifications";
            this.ExportNotifications.Size = new System.Drawing.Size(382, 47);
            this.ExportNotifications.TabIndex = 21;
            this.ExportNotifications.TabStop = false;
            this.ExportNotifications.Text = "Email Status Notifications";
            // 
            // ExportNotificationsEnabled
            // 
            this.ExportNotificationsEnabled.AutoSize = true;
            this.ExportNotificationsEnabled.Location = new System.Drawing.Point(11, 21);
            this.ExportNotificationsEnabled.Name = "ExportNotificationsEnabled";
            this.ExportNotificationsEnabled.Size = new System.Drawing.Size(15, 14);
            this.ExportNotificationsEnabled.TabIndex = 1;
            this.ExportNotificationsEnabled.UseVisualStyleBackColor = true;
            this.ExportNotificationsEnabled.CheckedChanged += new System.EventHandler(this.ExportNotificationsEnabled_CheckedChanged);
            // 
            // ExportNotificationsText
            // 
            this.ExportNotificationsText.Enabled = false;
            this.ExportNotificationsText.Location = new System.Drawing.Point(37, 19);
            this.ExportNotificationsText.Name = "ExportNotificationsText";
            this.ExportNotificationsText.Size = new System.Drawing.Size(337, 20);
            this.ExportNotificationsText.TabIndex = 0;
            // 
            // PFExportGroupOptions
            // 
            this.PFExportGroupOptions.Controls.Add(this.pfExportUseEWSEnum);
            this.PFExportGroupOptions.Controls.Add(this.pfExportRootLable);
            this.PFExportGroupOptions.Controls.Add(this.label30);
            this.PFExportGroupOptions.Controls.Add(this.pfExportIncludeSubFolders);
            this.PFExportGroupOptions.Controls.Add(this.SelectPFExport);
            this.PFExportGroupOptions.Location = new System.Drawing.Point(3, 5);
            this.PFExportGroupOptions.Name = "PFExportGroupOptions";
            this.PFExportGroupOptions.Size = new System.Drawing.Size(388, 317);
            this.PFExportGroupOptions.TabIndex = 20;
            this.PFExportGroupOptions.TabStop = false;
            this.PFExportGroupOptions.Text = "Public Folder Export Options";
            this.PFExportGroupOptions.Visible = false;
            this.PFExportGroupOptions.Enter += new System.EventHandler(this.PFExportGroupOptions_Enter);
            // 
            // pfExportUseEWSEnum
            // 
            this.pfExportUseEWSEnum.AutoSize = true;
            this.pfExportUseEWSEnum.Checked = true;
            this.pfExportUseEWSEnum.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pfExportUseEWSEnum.Location = new System.Drawing.Point(11, 109);
            this.pfExportUseEWSEnum.Name = "pfExportUseEWSEnum";
            this.pfExportUseEWSEnum.Size = new System.Drawing.Size(125, 17);
            this.pfExportUseEWSEnum.TabIndex = 4;
            this.pfExportUseEWSEnum.Text = "Use EWS Item enum";
            this.pfExportUseEWSEnum.UseVisualStyleBackColor = true;
            this.pfExportUseEWSEnum.Visible = false;
            // 
            // pfExportRootLable
            // 
            this.pfExportRootLable.AutoSize = true;
            this.pfExportRootLable.Location = new System.Drawing.Point(145, 59);
            this.pfExportRootLable.Name = "pfExportRootLable";
            this.pfExportRootLable.Size = new System.Drawing.Size(0, 13);
            this.pfExportRootLable.TabIndex = 3;
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(8, 58);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(100, 13);
            this.label30.TabIndex = 2;
            this.label30.Text = "Public Folder Root :";
            // 
            // pfExportIncludeSubFolders
            // 
            this.pfExportIncludeSubFolders.AutoSize = true;
            this.pfExportIncludeSubFolders.Checked = true;
            this.pfExportIncludeSubFolders.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pfExportIncludeSubFolders.Location = new System.Drawing.Point(11, 82);
            this.pfExportIncludeSubFolders.Name = "pfExportIncludeSubFolders";
            this.pfExportIncludeSubFolders.Size = new System.Drawing.Size(117, 17);
            this.pfExportIncludeSubFolders.TabIndex = 1;
            this.pfExportIncludeSubFolders.Text = "Include SubFolders";
            this.pfExportIncludeSubFolders.UseVisualStyleBackColor = true;
            // 
            // SelectPFExport
            // 
            this.SelectPFExport.Location = new System.Drawing.Point(7, 22);
            this.SelectPFExport.Name = "SelectPFExport";
            this.SelectPFExport.Size = new System.Drawing.Size(163, 29);
            this.SelectPFExport.TabIndex = 0;
            this.SelectPFExport.Text = "Select Root Folder";
            this.SelectPFExport.UseVisualStyleBackColor = true;
            this.SelectPFExport.Click += new System.EventHandler(this.SelectPFExport_Click);
            // 
            // FolderFilterExportGroup
            // 
            this.FolderFilterExportGroup.Controls.Add(this.exportExcludeSubFolders);
            this.FolderFilterExportGroup.Controls.Add(this.exportResetFiltersAfterAdd);
            this.FolderFilterExportGroup.Controls.Add(this.exportSelectexcludeFolders);
            this.FolderFilterExportGroup.Controls.Add(this.ExportExcludeStaticList);
            this.FolderFilterExportGroup.Controls.Add(this.exportExcludeFolders);
            this.FolderFilterExportGroup.Controls.Add(this.resetFF);
            this.FolderFilterExportGroup.Controls.Add(this.FFIncludeSubFolders);
            this.FolderFilterExportGroup.Controls.Add(this.StaticListSelect);
            this.FolderFilterExportGroup.Controls.Add(this.SelectFolderFromMailbox);
            this.FolderFilterExportGroup.Controls.Add(this.FilterFolders);
            this.FolderFilterExportGroup.Location = new System.Drawing.Point(6, 237);
            this.FolderFilterExportGroup.Name = "FolderFilterExportGroup";
            this.FolderFilterExportGroup.Size = new System.Drawing.Size(757, 88);
            this.FolderFilterExportGroup.TabIndex = 19;
            this.FolderFilterExportGroup.TabStop = false;
            this.FolderFilterExportGroup.Text = "Folder Filtering";
            // 
            // exportExcludeSubFolders
            // 
            this.exportExcludeSubFolders.AutoSize = true;
            this.exportExcludeSubFolders.Enabled = false;
            this.exportExcludeSubFolders.Location = new System.Drawing.Point(392, 45);
            this.exportExcludeSubFolders.Name = "exportExcludeSubFolders";
            this.exportExcludeSubFolders.Size = new System.Drawing.Size(120, 17);
            this.exportExcludeSubFolders.TabIndex = 32;
            this.exportExcludeSubFolders.Text = "Exclude SubFolders";
            this.exportExcludeSubFolders.UseVisualStyleBackColor = true;
            this.exportExcludeSubFolders.CheckedChanged += new System.EventHandler(this.exportExcludeSubFolders_CheckedChanged);
            // 
            // exportResetFiltersAfterAdd
            // 
            this.exportResetFiltersAfterAdd.AutoSize = true;
            this.exportResetFiltersAfterAdd.Enabled = false;
            this.exportResetFiltersAfterAdd.Location = new System.Drawing.Point(392, 64);
            this.exportResetFiltersAfterAdd.Name = "exportResetFiltersAfterAdd";
            this.exportResetFiltersAfterAdd.Size = new System.Drawing.Size(124, 17);
            this.exportResetFiltersAfterAdd.TabIndex = 31;
            this.exportResetFiltersAfterAdd.Text = "Reset Filter after add";
            this.exportResetFiltersAfterAdd.UseVisualStyleBackColor = true;
            this.exportResetFiltersAfterAdd.CheckedChanged += new System.EventHandler(this.exportResetFiltersAfterAdd_CheckedChanged);
            // 
            // exportSelectexcludeFolders
            // 
            this.exportSelectexcludeFolders.Enabled = false;
            this.exportSelectexcludeFolders.Location = new System.Drawing.Point(555, 9);
            this.exportSelectexcludeFolders.Name = "exportSelectexcludeFolders";
            this.exportSelectexcludeFolders.Size = new System.Drawing.Size(199, 27);
            this.exportSelectexcludeFolders.TabIndex = 30;
            this.exportSelectexcludeFolders.Text = "Select Folders from Mailbox";
            this.exportSelectexcludeFolders.UseVisualStyleBackColor = true;
            this.exportSelectexcludeFolders.Click += new System.EventHandler(this.exportSelectexcludeFolders_Click);
            // 
            // ExportExcludeStaticList
            // 
            this.ExportExcludeStaticList.Enabled = false;
            this.ExportExcludeStaticList.Location = new System.Drawing.Point(555, 38);
            this.ExportExcludeStaticList.Name = "ExportExcludeStaticList";
            this.ExportExcludeStaticList.Size = new System.Drawing.Size(199, 27);
            this.ExportExcludeStaticList.TabIndex = 29;
            this.ExportExcludeStaticList.Text = "Use Static Folder List";
            this.ExportExcludeStaticList.UseVisualStyleBackColor = true;
            this.ExportExcludeStaticList.Click += new System.EventHandler(this.ExportExcludeStaticList_Click);
            // 
            // exportExcludeFolders
            // 
            this.exportExcludeFolders.AutoSize = true;
            this.exportExcludeFolders.Location = new System.Drawing.Point(388, 21);
            this.exportExcludeFolders.Name = "exportExcludeFolders";
            this.exportExcludeFolders.Size = new System.Drawing.Size(101, 17);
            this.exportExcludeFolders.TabIndex = 28;
            this.exportExcludeFolders.Text = "Exclude Folders";
            this.exportExcludeFolders.UseVisualStyleBackColor = true;
            this.exportExcludeFolders.CheckedChanged += new System.EventHandler(this.exportExcludeFolders_CheckedChanged);
            // 
            // resetFF
            // 
            this.resetFF.AutoSize = true;
            this.resetFF.Enabled = false;
            this.resetFF.Location = new System.Drawing.Point(25, 64);
            this.resetFF.Name = "resetFF";
            this.resetFF.Size = new System.Drawing.Size(124, 17);
            this.resetFF.TabIndex = 4;
            this.resetFF.Text = "Reset Filter after add";
            this.resetFF.UseVisualStyleBackColor = true;
            // 
            // FFIncludeSubFolders
            // 
            this.FFIncludeSubFolders.AutoSize = true;
            this.FFIncludeSubFolders.Enabled = false;
            this.FFIncludeSubFolders.Location = new System.Drawing.Point(25, 45);
            this.FFIncludeSubFolders.Name = "FFIncludeSubFolders";
            this.FFIncludeSubFolders.Size = new System.Drawing.Size(117, 17);
            this.FFIncludeSubFolders.TabIndex = 3;
            this.FFIncludeSubFolders.Text = "Include SubFolders";
            this.FFIncludeSubFolders.UseVisualStyleBackColor = true;
            // 
            // StaticListSelect
            // 
            this.StaticListSelect.Enabled = false;
            this.StaticListSelect.Location = new System.Drawing.Point(182, 38);
            this.StaticListSelect.Name = "StaticListSelect";
            this.StaticListSelect.Size = new System.Drawing.Size(199, 27);
            this.StaticListSelect.TabIndex = 2;
            this.StaticListSelect.Text = "Use Static Folder List";
            this.StaticListSelect.UseVisualStyleBackColor = true;
            this.StaticListSelect.Click += new System.EventHandler(this.StaticListSelect_Click);
            // 
            // SelectFolderFromMailbox
            // 
            this.SelectFolderFromMailbox.Enabled = false;
            this.SelectFolderFromMailbox.Location = new System.Drawing.Point(183, 9);
            this.SelectFolderFromMailbox.Name = "SelectFolderFromMailbox";
            this.SelectFolderFromMailbox.Size = new System.Drawing.Size(199, 27);
            this.SelectFolderFromMailbox.TabIndex = 1;
            this.SelectFolderFromMailbox.Text = "Select Folders from Mailbox";
            this.SelectFolderFromMailbox.UseVisualStyleBackColor = true;
            this.SelectFolderFromMailbox.Click += new System.EventHandler(this.SelectFolderFromMailbox_Click);
            // 
            // FilterFolders
            // 
            this.FilterFolders.AutoSize = true;
            this.FilterFolders.Location = new System.Drawing.Point(7, 21);
            this.FilterFolders.Name = "FilterFolders";
            this.FilterFolders.Size = new System.Drawing.Size(129, 17);
            this.FilterFolders.TabIndex = 0;
            this.FilterFolders.Text = "Filter Folders (Include)";
            this.FilterFolders.UseVisualStyleBackColor = true;
            this.FilterFolders.CheckedChanged += new System.EventHandler(this.FilterFolders_CheckedChanged);
            // 
            // ExportQueueGroup
            // 
            this.ExportQueueGroup.Controls.Add(this.ExportQueueGrid);
            this.ExportQueueGroup.Location = new System.Drawing.Point(6, 372);
            this.ExportQueueGroup.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExportQueueGroup.Name = "ExportQueueGroup";
            this.ExportQueueGroup.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ExportQueueGroup.Size = new System.Drawing.Size(761, 303);
        }
    }
}
