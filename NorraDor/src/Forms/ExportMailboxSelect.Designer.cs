namespace NorraDor.Forms
{
    partial class ExportMailboxSelect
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportMailboxSelect));
            this.label1 = new System.Windows.Forms.Label();
            this.stSearchText = new System.Windows.Forms.TextBox();
            this.SelectMailbox = new System.Windows.Forms.Button();
            this.dnDestinationMailboxGrid = new System.Windows.Forms.DataGridView();
            this.SearchMailboxSearchCombo = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.dnDestinationMailboxGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 27);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Search";
            // 
            // stSearchText
            // 
            this.stSearchText.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stSearchText.Location = new System.Drawing.Point(52, 24);
            this.stSearchText.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.stSearchText.Name = "stSearchText";
            this.stSearchText.Size = new System.Drawing.Size(317, 23);
            this.stSearchText.TabIndex = 2;
            this.stSearchText.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // SelectMailbox
            // 
            this.SelectMailbox.Location = new System.Drawing.Point(8, 371);
            this.SelectMailbox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SelectMailbox.Name = "SelectMailbox";
            this.SelectMailbox.Size = new System.Drawing.Size(103, 21);
            this.SelectMailbox.TabIndex = 3;
            this.SelectMailbox.Text = "Select Mailbox";
            this.SelectMailbox.UseVisualStyleBackColor = true;
            this.SelectMailbox.Click += new System.EventHandler(this.button1_Click);
            // 
            // dnDestinationMailboxGrid
            // 
            this.dnDestinationMailboxGrid.AllowUserToAddRows = false;
            this.dnDestinationMailboxGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dnDestinationMailboxGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dnDestinationMailboxGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dnDestinationMailboxGrid.Location = new System.Drawing.Point(10, 57);
            this.dnDestinationMailboxGrid.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.dnDestinationMailboxGrid.Name = "dnDestinationMailboxGrid";
            this.dnDestinationMailboxGrid.ReadOnly = true;
            this.dnDestinationMailboxGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dnDestinationMailboxGrid.RowHeadersVisible = false;
            this.dnDestinationMailboxGrid.RowTemplate.Height = 28;
            this.dnDestinationMailboxGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dnDestinationMailboxGrid.Size = new System.Drawing.Size(477, 297);
            this.dnDestinationMailboxGrid.TabIndex = 4;
            this.dnDestinationMailboxGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dnDestinationMailboxGrid_CellContentClick);
            this.dnDestinationMailboxGrid.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dnDestinationMailboxGrid_CellContentDoubleClick);
            // 
            // SearchMailboxSearchCombo
            // 
            this.SearchMailboxSearchCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SearchMailboxSearchCombo.FormattingEnabled = true;
            this.SearchMailboxSearchCombo.Items.AddRange(new object[] {
            "DisplayName",
            "SMTPAddress"});
            this.SearchMailboxSearchCombo.Location = new System.Drawing.Point(376, 24);
            this.SearchMailboxSearchCombo.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.SearchMailboxSearchCombo.Name = "SearchMailboxSearchCombo";
            this.SearchMailboxSearchCombo.Size = new System.Drawing.Size(113, 25);
            this.SearchMailboxSearchCombo.TabIndex = 6;
            this.SearchMailboxSearchCombo.Text = "DisplayName";
            // 
            // ExportMailboxSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 405);
            this.Controls.Add(this.SearchMailboxSearchCombo);
            this.Controls.Add(this.dnDestinationMailboxGrid);
            this.Controls.Add(this.SelectMailbox);
            this.Controls.Add(this.stSearchText);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "ExportMailboxSelect";
            this.Text = "Select Mailboxs to Export";
            this.Load += new System.EventHandler(this.ExportMailboxSelect_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dnDestinationMailboxGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox stSearchText;
        private System.Windows.Forms.Button SelectMailbox;
        private System.Windows.Forms.DataGridView dnDestinationMailboxGrid;
        private System.Windows.Forms.ComboBox SearchMailboxSearchCombo;
    }
}
