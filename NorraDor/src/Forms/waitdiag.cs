/*
 * Shows a small wait dialog whose message and title are chosen from the three constructor strings
 * when the form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorraDor.Forms
{
    public partial class waitdiag : Form
    {
        private string intWaitType = "";
        private string intBannerText = "";
        private string intBanner = "";
        public waitdiag(string waitType, string BannerText, string Banner)
        {
            // The font size falls as screen DPI rises, such as 990 / 96 = about 10.31 at 96 DPI,
            // and it is set before InitializeComponent builds the label.
            float sizeMultiplier = 990f / this.CreateGraphics().DpiX;

            this.Font = new System.Drawing.Font(this.Font.Name, sizeMultiplier, this.Font.Style, this.Font.Unit, this.Font.GdiCharSet, this.Font.GdiVerticalFont);


            InitializeComponent();
            intWaitType = waitType;
            intBanner = Banner;
            intBannerText = BannerText;
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void waitdiag_Load(object sender, EventArgs e)
        {
            // Any wait type other than "Public Folder" gets the mailbox message.
            if (intWaitType == "Public Folder")
            {
                MessageLable.Text = "Connecting to Remote Powershell and retrieving Public Folder details";
            }
            else
            {
                MessageLable.Text = "Connecting to Remote Powershell and retrieving destination mailboxes";
            }
            // An empty string means keep the default; a non-empty Banner replaces the wait-type
            // message chosen above.
            if (intBannerText != "")
            {
                this.Text = intBannerText;
            }
            if (intBanner != "")
            {
                MessageLable.Text = intBanner;
            }
        }
    }
}
