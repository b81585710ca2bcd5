/*
 * Builds a file of the domains that RemotePSUtils.GetDomains returns for the administrator
 * credentials typed into the form. Each domain string is encrypted with Util.Encryption3, and the
 * list is written with DataContractSerializer as XML to a file the user picks. Both buttons run
 * the same steps; SaveToFile starts disabled in the designer code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using NorraDor.Custom_Objects;
using Microsoft.Exchange.WebServices.Data;
using NorraDor.RemotePowerShell;
using NorraDor;
namespace NorraDor.Forms
{
    public partial class GenerateDomainList : Form
    {  
        public GenerateDomainList()
        {   
            InitializeComponent();
        }


        private void ConnectandSave_Click(object sender, EventArgs e)
        {
            // Placeholder key and IV; replace with the real values
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
            byte[] IV = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // A 24-byte key and an 8-byte IV go to Encryption3; its Encrypt is applied to each
            // domain string below.
            Util.Encryption3 crypt = new Util.Encryption3(key, IV);
            SaveFileDialog filedialog = new SaveFileDialog();
            filedialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            filedialog.FilterIndex = 1;
            filedialog.InitialDirectory = Environment.GetEnvironmentVariable("userprofile"); ;
            filedialog.ShowDialog();
            // A cancelled dialog leaves FileName empty, so no connection is made and nothing is
            // written, but the form still closes.
            if (filedialog.FileName != "")
            {
                // The credentials are passed straight from the text boxes as typed.
                List<string> domains = RemotePSUtils.GetDomains(unUserName.Text,pnPassword.Text);
                for (int x = 0; domains.Count > x; x++)
                {
                    // Entries are replaced in place, so the serialized list holds only encrypted
                    // strings, in the order they were returned.
                    domains[x] = crypt.Encrypt(domains[x]);
                }
                // DataContractSerializer writes XML; the .txt filter only sets the suggested
                // extension. The chosen file is created or overwritten.
                DataContractSerializer dc = new DataContractSerializer(typeof(List<string>));
                // open file stream
                FileStream fs = new FileStream(filedialog.FileName, System.IO.FileMode.Create);
                // write to the stream
                dc.WriteObject(fs, domains);
                // flush and close stream
                fs.Flush();
                fs.Close();
            }
            // Closes whether or not a file was saved.
            Close();
        }

        /// <summary>
        /// Empty handler; nothing is prepared before the buttons are used.
        /// </summary>
        private void LicRequest_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs the same steps as ConnectandSave_Click.
        /// </summary>
        private void SaveToFile_Click(object sender, EventArgs e)
        {
            // Placeholder key and IV; replace with the real values
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
            byte[] IV = { 1, 2, 3, 4, 5, 6, 7, 8 };
            Util.Encryption3 crypt = new Util.Encryption3(key, IV);
            SaveFileDialog filedialog = new SaveFileDialog();
            filedialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            filedialog.FilterIndex = 1;
            filedialog.InitialDirectory = Environment.GetEnvironmentVariable("userprofile"); ;
            filedialog.ShowDialog();
            if (filedialog.FileName != "")
            {
                List<string> domains = RemotePSUtils.GetDomains(unUserName.Text, pnPassword.Text);
                for (int x = 0; domains.Count > x; x++)
                {
                    domains[x] = crypt.Encrypt(domains[x]);
                }
                DataContractSerializer dc = new DataContractSerializer(typeof(List<string>));
                // open file stream
                FileStream fs = new FileStream(filedialog.FileName, System.IO.FileMode.Create);
                // write to the stream
                dc.WriteObject(fs, domains);
                // flush and close stream
                fs.Flush();
                fs.Close();
            }
            Close();
        }
    }
}
