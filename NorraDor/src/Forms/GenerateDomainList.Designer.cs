namespace NorraDor.Forms
{
    partial class GenerateDomainList
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenerateDomainList));
            this.authTabGroupBox = new System.Windows.Forms.GroupBox();
            this.pnPassword = new System.Windows.Forms.TextBox();
            this.PasswordLable = new System.Windows.Forms.Label();
            this.UserNameLable = new System.Windows.Forms.Label();
            this.unUserName = new System.Windows.Forms.TextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SaveToFile = new System.Windows.Forms.Button();
            this.ConnectandSave = new System.Windows.Forms.Button();
            this.authTabGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // authTabGroupBox
            // 
            this.authTabGroupBox.Controls.Add(this.pnPassword);
            this.authTabGroupBox.Controls.Add(this.PasswordLable);
            this.authTabGroupBox.Controls.Add(this.UserNameLable);
            this.authTabGroupBox.Controls.Add(this.unUserName);
            this.authTabGroupBox.Controls.Add(this.richTextBox1);
            this.authTabGroupBox.Location = new System.Drawing.Point(12, 11);
            this.authTabGroupBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.authTabGroupBox.Name = "authTabGroupBox";
            this.authTabGroupBox.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.authTabGroupBox.Size = new System.Drawing.Size(662, 182);
            this.authTabGroupBox.TabIndex = 5;
            this.authTabGroupBox.TabStop = false;
            this.authTabGroupBox.Text = "Administration Credentials";
            // 
            // pnPassword
            // 
            this.pnPassword.Location = new System.Drawing.Point(101, 130);
            this.pnPassword.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pnPassword.Name = "pnPassword";
            this.pnPassword.Size = new System.Drawing.Size(352, 22);
            this.pnPassword.TabIndex = 7;
            this.pnPassword.UseSystemPasswordChar = true;
            // 
            // PasswordLable
            // 
            this.PasswordLable.AutoSize = true;
            this.PasswordLable.Location = new System.Drawing.Point(9, 132);
            this.PasswordLable.Name = "PasswordLable";
            this.PasswordLable.Size = new System.Drawing.Size(77, 17);
            this.PasswordLable.TabIndex = 6;
            this.PasswordLable.Text = "Password :";
            // 
            // UserNameLable
            // 
            this.UserNameLable.AutoSize = true;
            this.UserNameLable.Location = new System.Drawing.Point(9, 102);
            this.UserNameLable.Name = "UserNameLable";
            this.UserNameLable.Size = new System.Drawing.Size(87, 17);
            this.UserNameLable.TabIndex = 5;
            this.UserNameLable.Text = "UserName : ";
            // 
            // unUserName
            // 
            this.unUserName.Location = new System.Drawing.Point(101, 100);
            this.unUserName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.unUserName.Name = "unUserName";
            this.unUserName.Size = new System.Drawing.Size(352, 22);
            this.unUserName.TabIndex = 4;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Location = new System.Drawing.Point(12, 31);
            this.richTextBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(636, 50);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // SaveToFile
            // 
            this.SaveToFile.Enabled = false;
            this.SaveToFile.Location = new System.Drawing.Point(12, 240);
            this.SaveToFile.Name = "SaveToFile";
            this.SaveToFile.Size = new System.Drawing.Size(414, 25);
            this.SaveToFile.TabIndex = 7;
            this.SaveToFile.Text = "Just save domains to file that I can email";
            this.SaveToFile.UseVisualStyleBackColor = true;
            this.SaveToFile.Click += new System.EventHandler(this.SaveToFile_Click);
            // 
            // ConnectandSave
            // 
            this.ConnectandSave.Location = new System.Drawing.Point(12, 209);
            this.ConnectandSave.Name = "ConnectandSave";
            this.ConnectandSave.Size = new System.Drawing.Size(302, 25);
            this.ConnectandSave.TabIndex = 6;
            this.ConnectandSave.Text = "Connect and create license request file";
            this.ConnectandSave.UseVisualStyleBackColor = true;
            this.ConnectandSave.Click += new System.EventHandler(this.ConnectandSave_Click);
            // 
            // GenerateDomainList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(680, 240);
            this.Controls.Add(this.SaveToFile);
            this.Controls.Add(this.ConnectandSave);
            this.Controls.Add(this.authTabGroupBox);
            this.Name = "GenerateDomainList";
            this.Text = "Create License Request";
            this.Load += new System.EventHandler(this.LicRequest_Load);
            this.authTabGroupBox.ResumeLayout(false);
            this.authTabGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox authTabGroupBox;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.TextBox pnPassword;
        private System.Windows.Forms.Label PasswordLable;
        private System.Windows.Forms.Label UserNameLable;
        private System.Windows.Forms.TextBox unUserName;
        private System.Windows.Forms.Button SaveToFile;
        private System.Windows.Forms.Button ConnectandSave;
    }
}
