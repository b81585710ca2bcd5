/*
 * Shows a warning dialog with read-only text loaded from the form's resources; Ok and Cancel both
 * just close it, and a caller using ShowDialog learns which was pressed from each button's
 * DialogResult.
 */
using System;
using System.Windows.Forms;

namespace NorraDor.Forms
{
    public class DeltaWarning : Form
    {
        private System.ComponentModel.IContainer components;
        private Button deltaWarningOkay;
        private Button deltawarningCancel;
        private RichTextBox DeltaWarningText;

        public DeltaWarning()
        {
            InitializeComponent();
        }

        /// <summary>
        /// What to do when the warning has been acknlowledged
        /// </summary>
        /// <param name="sender">Button object</param>
        /// <param name="e">Event object</param>
        private void deltaWarningOkay_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel is reported through the button's DialogResult set in InitializeComponent, not by
        /// this handler.
        /// </summary>
        private void deltawarningCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The warning text and icon are read from resources stored under this form's type.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeltaWarning));
            this.deltaWarningOkay = new System.Windows.Forms.Button();
            this.deltawarningCancel = new System.Windows.Forms.Button();
            this.DeltaWarningText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // deltaWarningOkay
            // 
            this.deltaWarningOkay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.deltaWarningOkay.Location = new System.Drawing.Point(12, 328);
            this.deltaWarningOkay.Name = "deltaWarningOkay";
            this.deltaWarningOkay.Size = new System.Drawing.Size(86, 30);
            this.deltaWarningOkay.TabIndex = 0;
            this.deltaWarningOkay.Text = "Ok";
            this.deltaWarningOkay.UseVisualStyleBackColor = true;
            this.deltaWarningOkay.Click += new System.EventHandler(this.deltaWarningOkay_Click);
            // 
            // deltawarningCancel
            // 
            this.deltawarningCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.deltawarningCancel.Location = new System.Drawing.Point(104, 328);
            this.deltawarningCancel.Name = "deltawarningCancel";
            this.deltawarningCancel.Size = new System.Drawing.Size(107, 30);
            this.deltawarningCancel.TabIndex = 1;
            this.deltawarningCancel.Text = "Cancel";
            this.deltawarningCancel.UseVisualStyleBackColor = true;
            this.deltawarningCancel.Click += new System.EventHandler(this.deltawarningCancel_Click);
            // 
            // DeltaWarningText
            // 
            this.DeltaWarningText.BackColor = System.Drawing.SystemColors.Control;
            this.DeltaWarningText.Location = new System.Drawing.Point(13, 13);
            this.DeltaWarningText.Name = "DeltaWarningText";
            this.DeltaWarningText.ReadOnly = true;
            this.DeltaWarningText.Size = new System.Drawing.Size(542, 309);
            this.DeltaWarningText.TabIndex = 2;
            this.DeltaWarningText.Text = resources.GetString("DeltaWarningText.Text");
            // 
            // DeltaWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(567, 370);
            this.Controls.Add(this.DeltaWarningText);
            this.Controls.Add(this.deltawarningCancel);
            this.Controls.Add(this.deltaWarningOkay);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DeltaWarning";
            this.Text = "Delta Warning";
            this.ResumeLayout(false);
        }
    }
}
