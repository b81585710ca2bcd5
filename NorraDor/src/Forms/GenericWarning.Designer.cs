namespace NorraDor.Forms
{
    partial class GenericWarning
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericWarning));
            this.gwOkayButton = new System.Windows.Forms.Button();
            this.gwCancelButton = new System.Windows.Forms.Button();
            this.gnWarningText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // gwOkayButton
            // 
            this.gwOkayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.gwOkayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.gwOkayButton.Location = new System.Drawing.Point(14, 215);
            this.gwOkayButton.Name = "gwOkayButton";
            this.gwOkayButton.Size = new System.Drawing.Size(86, 30);
            this.gwOkayButton.TabIndex = 0;
            this.gwOkayButton.Text = "Ok";
            this.gwOkayButton.UseVisualStyleBackColor = true;
            this.gwOkayButton.Visible = false;
            this.gwOkayButton.Click += new System.EventHandler(this.gwOkayButton_Click);
            // 
            // gwCancelButton
            // 
            this.gwCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.gwCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.gwCancelButton.Location = new System.Drawing.Point(107, 215);
            this.gwCancelButton.Name = "gwCancelButton";
            this.gwCancelButton.Size = new System.Drawing.Size(86, 30);
            this.gwCancelButton.TabIndex = 1;
            this.gwCancelButton.Text = "Cancel";
            this.gwCancelButton.UseVisualStyleBackColor = true;
            this.gwCancelButton.Visible = false;
            // 
            // gnWarningText
            // 
            this.gnWarningText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gnWarningText.BackColor = System.Drawing.SystemColors.Control;
            this.gnWarningText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gnWarningText.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gnWarningText.Location = new System.Drawing.Point(14, 8);
            this.gnWarningText.Name = "gnWarningText";
            this.gnWarningText.ReadOnly = true;
            this.gnWarningText.Size = new System.Drawing.Size(709, 197);
            this.gnWarningText.TabIndex = 3;
            this.gnWarningText.Text = "";
            // 
            // GenericWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(733, 255);
            this.Controls.Add(this.gnWarningText);
            this.Controls.Add(this.gwCancelButton);
            this.Controls.Add(this.gwOkayButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GenericWarning";
            this.Text = "GenericWarning";
            this.Load += new System.EventHandler(this.GenericWarning_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button gwOkayButton;
        private System.Windows.Forms.Button gwCancelButton;
        private System.Windows.Forms.RichTextBox gnWarningText;
    }
}
