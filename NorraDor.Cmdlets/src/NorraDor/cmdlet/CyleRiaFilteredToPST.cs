using System;
using System.Net;
using System.Collections.Generic;
using System.Security;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Management;
using System.Security.Principal;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NorraDor.Custom_Objects;
using ZalraRa;
namespace NorraDor.cmdlet
{
    /// <summary>
    /// Cmdlet that builds one export job and an AQS filter string, hands both to NorraDor.exe in the
    /// assembly folder, and writes each ExportResults the helper sends back.
    /// </summary>
    [Cmdlet(VerbsData.Export, "CyleRia.FilteredToPST")]
    public class CyleRiaFilteredToPST: PSCmdlet
    { 
        private PSCredential intMsOnlineCredentials;
        private string intDestinationDirectory = "";
        private string intSourceMailbox = "";
        private string intAQSString = "";
        private string intSubject = "";
        private string intBody = "";
        private string intAttachments = "";
        private DateTime intStartDate;
        private DateTime intEndDate;
        private Int32 intSizeGreaterThan;
        private Collection<PSObject> intFolders = new Collection<PSObject>();
        private SwitchParameter intArchive = false;
        private SwitchParameter intMailbox = false;
        private SwitchParameter intAutoCachePassword;
        private SwitchParameter intNoSplit;
        private SwitchParameter intExportDumpster;
        private SwitchParameter intUseDirectDiscover;
        private SwitchParameter intIncludeSubFolder;
        private SwitchParameter intUseExistingPST;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the Destination directory to export the PST to")]
        public String DestinationDirectory
        {
            get { return this.intDestinationDirectory; }
            set { this.intDestinationDirectory = value; }
        }
        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the PrimarySMTP Address of the source mailbox")]
        public String SourceMailbox
        {
            get { return this.intSourceMailbox; }
            set { this.intSourceMailbox = value; }
        }
        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials")]
        public PSCredential Credential
        {
            get { return this.intMsOnlineCredentials; }
            set { this.intMsOnlineCredentials = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify EWS AQS Filter String for Export")]
        public String AQSString
        {
            get { return this.intAQSString; }
            set { this.intAQSString = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify Subject to Search for")]
        public String Subject
        {
            get { return this.intSubject; }
            set { this.intSubject = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify Body Text to Search for")]
        public String Body
        {
            get { return this.intBody; }
            set { this.intBody = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify Attachment FileName,Extension or DisplayName")]
        public String Attachments
        {
            get { return this.intAttachments; }
            set { this.intAttachments = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify the DateReceived to Import From")]
        public DateTime ReceivedDateFrom
        {
            get { return this.intStartDate; }
            set { this.intStartDate = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify the DateReceived to Import To")]
        public DateTime ReceivedDateTo
        {
            get { return this.intEndDate; }
            set { this.intEndDate = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify the Size in MB to search for")]
        public Int32 SizeGreaterThan
        {
            get { return this.intSizeGreaterThan; }
            set { this.intSizeGreaterThan = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify to FolderList to Filter Export")]
        public Collection<PSObject> FolderFilter
        {
            get { return this.intFolders; }
            set { this.intFolders = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify to Export the Archive")]
        public SwitchParameter Archive
        {
            get { return this.intArchive; }
            set { this.intArchive = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify to Export the Mailbox")]
        public SwitchParameter Mailbox
        {
            get { return this.intMailbox; }
            set { this.intMailbox = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify AutoCachePassword")]
        public SwitchParameter AutoCachePasswordDisable
        {
            get { return this.intAutoCachePassword; }
            set { this.intAutoCachePassword = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Dont Split PST")]
        public SwitchParameter NoSplit
        {
            get { return this.intNoSplit; }
            set { this.intNoSplit = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Include Dumpster in Export")]
        public SwitchParameter ExportDumpster
        {
            get { return this.intExportDumpster; }
            set { this.intExportDumpster = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Use Direct Discover")]
        public SwitchParameter UseDirectDiscover
        {
            get { return this.intUseDirectDiscover; }
            set { this.intUseDirectDiscover = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Specify to Include Subfolder with Filtered Folder list")]
        public SwitchParameter IncludeSubFolder
        {
            get { return this.intIncludeSubFolder; }
            set { this.intIncludeSubFolder = value; }
        }
        [Parameter(Mandatory = false, HelpMessage = "Use existing PST File")]
        public SwitchParameter UseExistingPST
        {
            get { return this.intUseExistingPST; }
            set { this.intUseExistingPST = value; }
        }
       
        /// <summary>
        /// The filter clauses are always joined in the order subject, attachments, body, received
        /// date, size; each clause ends in a space so the next "and" stays separated.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (Subject != "")
            {
                if (AQSString != "")
                {

                    // A subject with * or % gets a contains-style match; otherwise ":=" asks for
                    // an exact subject match.
                    if (Subject.Contains("*") || Subject.Contains("%"))
                    {
                        AQSString = AQSString + "and System.Subject:\"" + Subject + "\" ";
                    }
                    else
                    {
                        AQSString = AQSString + "and System.Subject:=\"" + Subject + "\" ";
                    }
                }
                else
                {
                    if (Subject.Contains("*") || Subject.Contains("%"))
                    {
                        AQSString = "System.Subject:\"" + Subject + "\" ";
                    }
                    else
                    {
                        AQSString = "System.Subject:=\"" + Subject + "\" ";
                    }
                }
            }
            if (Attachments != "")
            {
                if (AQSString != "")
                {

                    // Both branches append the same clause, so wildcards in the attachment text
                    // are passed through unchanged.
                    if (Attachments.Contains("*") || Attachments.Contains("%"))
                    {
                        AQSString = AQSString + "and System.Message.AttachmentContents:'" + Attachments + "' ";
                    }
                    else
                    {
                        AQSString = AQSString + "and System.Message.AttachmentContents:'" + Attachments + "' ";
                    }
                }
                else
                {
                    if (Attachments.Contains("*") || Attachments.Contains("%"))
                    {
                        AQSString = "System.Message.AttachmentContents:'" + Attachments + "' ";
                    }
                    else
                    {
                        AQSString = "System.Message.AttachmentContents:'" + Attachments + "' ";
                    }
                }
            }
            if (Body != "")
            {
                if (AQSString != "")
                {
                    AQSString = AQSString + "and System.body:'" + Body + "' ";
                }
                else
                {
                    AQSString = "System.body:'" + Body + "' ";
                }
            }

            // An unset DateTime parameter is DateTime.MinValue, which lies far more than 20000
            // days (about 55 years) in the past, so "Days > -20000" is the test for whether a date
            // was supplied.
            TimeSpan dt2 = ReceivedDateTo.Subtract(DateTime.Now);
            TimeSpan dt1 = ReceivedDateFrom.Subtract(DateTime.Now);
            // With both dates supplied a range clause is used, e.g. 2020-01-01..2020-06-30.
            if (dt2.Days > -20000 && dt1.Days > -20000)
            {
                if (AQSString != "")
                {
                    AQSString = AQSString + "and System.Message.DateReceived:" + ReceivedDateFrom.ToString("yyyy-MM-dd") + ".." + ReceivedDateTo.ToString("yyyy-MM-dd") + " ";

                }
                else
                {
                    AQSString = "System.Message.DateReceived:" + ReceivedDateFrom.ToString("yyyy-MM-dd") + ".." + ReceivedDateTo.ToString("yyyy-MM-dd") + " ";

                }
            }
            else
            {
                // With at most one date supplied, each bound that was given becomes its own
                // open-ended comparison.
                TimeSpan toSpan = ReceivedDateTo.Subtract(DateTime.Now);
                if (toSpan.Days > -20000)
                {
                    if (AQSString != "")
                    {
                        AQSString = AQSString + "and System.Message.DateReceived:<" + ReceivedDateTo.ToString("yyyy-MM-dd") + " ";

                    }
                    else
                    {
                        AQSString = "System.Message.DateReceived:<" + ReceivedDateTo.ToString("yyyy-MM-dd") + " ";

                    }
                }
                //need to check From Date
                TimeSpan fromSpan = ReceivedDateFrom.Subtract(DateTime.Now);
                if (fromSpan.Days > -20000)
                {
                    if (AQSString != "")
                    {
                        AQSString = AQSString + "and System.Message.DateReceived:>" + ReceivedDateFrom.ToString("yyyy-MM-dd") + " ";

                    }
                    else
                    {
                        AQSString = "System.Message.DateReceived:>" + ReceivedDateFrom.ToString("yyyy-MM-dd") + " ";

                    }
                }
            }
            // Zero or negative means no size filter; the value is in megabytes, so 5 gives
            // "Size:>5mb".
            if (SizeGreaterThan > 0)
            {
                if (AQSString != "")
                {
                    AQSString = AQSString + "and Size:>" + SizeGreaterThan.ToString() + "mb ";
                }
                else
                {
                    AQSString = "Size:>" + SizeGreaterThan.ToString() + "mb ";
                }
            }

           
            // Archive and Mailbox together are rejected before any work starts; passing neither
            // falls through to a mailbox export.
            if (Archive.IsPresent)
            {
                if((Mailbox.IsPresent == true))
                {
                    throw new System.Exception("You can't export both the Mailbox and Archive you need to export one at a time");
                }
            }
           

            bool exMailbox = true;
            bool exArchive = false;
           

            // Only Archive switches the target; Mailbox has no effect of its own beyond the check
            // above.
            if (Archive.IsPresent == true)
            {
                exMailbox = false;
                exArchive = true;
            }

            // Queue number "1" and status "Queued" match the single-entry dictionary key used
            // below.
            ExportQueueItem intExport = new ExportQueueItem();

            intExport.Credentials = new System.Net.NetworkCredential(Credential.UserName, CyleRiaFilteredToPST.ConvertToUnsecureString(Credential.Password));
            intExport.DestinationDirectory = GetUnresolvedProviderPathFromPSPath(DestinationDirectory);
            intExport.ExpArchive = exArchive;
            intExport.ExpMailbox = exMailbox;
            intExport.ExportMailbox = SourceMailbox;
            if(ExportDumpster.IsPresent==true)
            {
                intExport.ExportDumpster = true;
            }
            else
            {
                intExport.ExportDumpster = false;
            }
            intExport.QueueNumber = "1";
            intExport.Status = "Queued";
            // An empty FolderFilter leaves folder filtering off, and IncludeSubFolder then has no
            // effect.
            if (FolderFilter.Count > 0)
            {
                intExport.FilterFolders= true;
                foreach(PSObject fld in FolderFilter)
                {
                  
                    intExport.Folders.Add(fld.ToString());
                }
                if (intIncludeSubFolder.IsPresent==true)
                {
                    intExport.FolderFilterIncludeSubfolders = true;
                }
            }


            // Nothing is started when the credential check fails, and the cmdlet returns without
            // output or error.
            if (CredentialCheck.TestCredentials(intExport.Credentials, SourceMailbox)==true)
            {
               Dictionary<string, ExportQueueItem> intExportList = new Dictionary<string, ExportQueueItem>();
                intExportList.Add("1", intExport);
                        
                // The job dictionary is sent as base64 of its DataContract XML, so it can travel as
                // one line.
                DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string,ExportQueueItem>));
                MemoryStream stream1 = new MemoryStream();
               
                ser.WriteObject(stream1, intExportList);
                               
                stream1.Flush();
               string serString = Convert.ToBase64String(stream1.ToArray());

                string intFile = "NorraDor.exe";
                ProcessStartInfo intUPLoad = new ProcessStartInfo();
                intUPLoad.WorkingDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                intUPLoad.CreateNoWindow = false;
                intUPLoad.UseShellExecute = false;
                // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                intUPLoad.RedirectStandardInput = true;
                intUPLoad.FileName = intUPLoad.WorkingDirectory + "\\" + intFile;
                intUPLoad.WindowStyle = ProcessWindowStyle.Normal;

                intUPLoad.Arguments = "Export" + " " + "-";
                // The helper writes results into this inheritable pipe; its client handle is
                // passed to it inside the options blob.
                AnonymousPipeServerStream resultStream = new AnonymousPipeServerStream(PipeDirection.In,HandleInheritability.Inheritable);
                string resultPipeHandle = resultStream.GetClientHandleAsString();


                cmdletOptions options = new cmdletOptions();
                options.MAPIUpload = false;
                options.PipeHandle = resultPipeHandle;
                if (UseDirectDiscover.IsPresent==true)
                {
                    options.DirectDiscover = true;

                }
                else
                {
                    options.DirectDiscover = false;
                }

                if(UseExistingPST.IsPresent==true)
                {
                    options.UseExistingPST = true;
                }
                else
                {
                    options.UseExistingPST = false;

                }
                options.FilterString = AQSString;
                 DataContractSerializer ser1 = new DataContractSerializer(typeof(cmdletOptions));
                MemoryStream stream2 = new MemoryStream();

                ser1.WriteObject(stream2, options);

                stream2.Flush();
                string serString1 = Convert.ToBase64String(stream2.ToArray());

                // This replaces the earlier argument string, adding the options blob as a second
                // quoted argument.
                intUPLoad.Arguments = "Export" + " " + "-" + " " + "\"" + serString1 + "\"";

                Utils.PrepareStartInfo(intUPLoad);
                Process p = Process.Start(intUPLoad);
                p.StandardInput.WriteLine(serString);
                p.StandardInput.Close();
                resultStream.DisposeLocalCopyOfClientHandle();
                // Each line from the helper is one base64-encoded ExportResults; a line "End" or
                // the pipe closing ends the read.
                using (StreamReader reader = new StreamReader(resultStream))
                {
                    string temp;
                    // Wait for 'sync results' from the remote host.
                    while ((temp = reader.ReadLine()) != null)
                    {
                        if (temp == "End")
                        {
                            return;
                        }
                        else
                        {
                            try
                            {

                                DataContractSerializer ser2 = new DataContractSerializer(typeof(ExportResults));
                               
                                

                                MemoryStream stream3 = new MemoryStream(Convert.FromBase64String(temp));
                                stream3.Position = 0;

                               ExportResults exRes = (ExportResults)ser2.ReadObject(stream3);
                                stream3.Flush();
                                stream3.Close();
                                WriteObject(exRes);
                            }
                            catch (Exception ex)
                            {

                                System.Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
                
            }
            

            
        }
        /// <summary>
        /// Copies the password into unmanaged memory only long enough to build a managed string,
        /// and the finally block zeroes and frees that memory even when conversion throws.
        /// </summary>
        internal static string ConvertToUnsecureString(System.Security.SecureString securePassword)
        {
            if (securePassword == null)
                throw new System.ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
