using System;
using System.Windows.Forms;

namespace NorraDor.Forms
{
    public partial class GenericWarning : Form
    {
       public GenericWarning(String CaptionText, int SizeHeight, int SizeWidth, String MessageText, Boolean ShowOk, Boolean ShowCancel)
        {
            InitializeComponent();

            // Both buttons are hidden in the designer and appear only when asked for.
            if (ShowOk)
                gwOkayButton.Visible = true;
            if (ShowCancel)
                gwCancelButton.Visible=true;

            // This size replaces the designer's size.
            this.Width = SizeWidth;
            this.Height = SizeHeight;
            this.Text = CaptionText;
            gnWarningText.Text = MessageText;


        }

        private void GenericWarning_Load(object sender, EventArgs e)
        {
            
        }

        private void gwOkayButton_Click(object sender, EventArgs e)
        {

            // Cancel has no handler and closes only through its DialogResult when shown with
            // ShowDialog.
            this.Close();
        }
    }
}
