/*
 * Exports one mailbox, or its archive, to PST by handing the work to a separate executable.
 * ProcessRecord turns the bound parameters into a single queue item and checks the credentials. It
 * then serializes that item and a small options object with DataContractSerializer and Base64, and
 * starts the executable from this assembly's folder. The queue reaches the child on its standard
 * input. The options, which carry an anonymous pipe handle, go on its command line. Results come
 * back as Base64 lines on that pipe and are written to the pipeline until an End line arrives or
 * the pipe closes.
 */
using System;
using System.IO;
using System.Security;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Management.Automation;
using NorraDor.Custom_Objects;
using ZalraRa;

namespace NorraDor.cmdlet
{
    [Cmdlet("Export", "CyleRia.ToPST")]
    public class CyleRiaExportToPST : PSCmdlet
    {
        private string intDestinationDirectory = "";
        private string intSourceMailbox = "";
        /// <summary>
        /// Both folder lists start as empty collections, so when the parameter is omitted the Count
        /// checks in ProcessRecord see zero rather than null.
        /// </summary>
        private Collection<PSObject> intFolders = new Collection<PSObject>();
        private Collection<PSObject> intExcludeFolders = new Collection<PSObject>();
        private PSCredential intMsOnlineCredentials;
        private SwitchParameter intArchive = false;
        private SwitchParameter intMailbox = false;
        private SwitchParameter intIncludeSubFolder;
        private SwitchParameter intAutoCachePassword;
        private SwitchParameter intNoSplit;
        private SwitchParameter intExportDumpster;
        private SwitchParameter intUseDirectDiscover;
        private SwitchParameter intUseExistingPST;
        private SwitchParameter intExcludeSubFolder;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the Destination directory to export the PST to")]
        public string DestinationDirectory
        {
            get { return intDestinationDirectory; }
            set { intDestinationDirectory = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the PrimarySMTP Address of the source mailbox")]
        public string SourceMailbox
        {
            get { return intSourceMailbox; }
            set { intSourceMailbox = value; }
        }

        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials")]
        public PSCredential Credential
        {
            get { return intMsOnlineCredentials; }
            set { intMsOnlineCredentials = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to FolderList to Filter Export")]
        public Collection<PSObject> FolderFilter
        {
            get { return intFolders; }
            set { intFolders = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify to FolderList to Exclude in the Export")]
        public Collection<PSObject> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to Export the Archive")]
        public SwitchParameter Archive
        {
            get { return intArchive; }
            set { intArchive = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to Export the Mailbox")]
        public SwitchParameter Mailbox
        {
            get { return intMailbox; }
            set { intMailbox = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to Include Subfolder with Filtered Folder list")]
        public SwitchParameter IncludeSubFolder
        {
            get { return intIncludeSubFolder; }
            set { intIncludeSubFolder = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify AutoCachePassword")]
        public SwitchParameter AutoCachePasswordDisable
        {
            get { return intAutoCachePassword; }
            set { intAutoCachePassword = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Dont Split PST")]
        public SwitchParameter NoSplit
        {
            get { return intNoSplit; }
            set { intNoSplit = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Include Dumpster in Export")]
        public SwitchParameter ExportDumpster
        {
            get { return intExportDumpster; }
            set { intExportDumpster = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Use Direct Discover")]
        public SwitchParameter UseDirectDiscover
        {
            get { return intUseDirectDiscover; }
            set { intUseDirectDiscover = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Use existing PST File")]
        public SwitchParameter UseExistingPST
        {
            get { return intUseExistingPST; }
            set { intUseExistingPST = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify to Exclude Subfolders within Excluded Folder list")]
        public SwitchParameter ExcludeSubFolder
        {
            get { return intExcludeSubFolder; }
            set { intExcludeSubFolder = value; }
        }

        protected override void ProcessRecord()
        {


            // Giving both switches stops the cmdlet here, before anything is built or started.
            // -Mailbox is read only in this test, and when neither switch is given the mailbox is
            // exported.
            if (Archive.IsPresent & Mailbox.IsPresent)
            {
                throw new Exception("You can't export both the Mailbox and Archive you need to export one at a time");
            }


            // The locals are assigned crosswise below: exArchive goes into ExpMailbox and
            // exMailbox into ExpArchive. The net result is ExpMailbox true and ExpArchive false by
            // default, and the reverse when -Archive is given.
            bool exArchive = true;
            bool exMailbox = false;
            if (Archive.IsPresent)
            {
                exArchive = false;
                exMailbox = true;
            }

            ExportQueueItem excrit = new ExportQueueItem();

            // The password leaves the SecureString here as a plain managed string inside a
            // NetworkCredential, which is then serialized into the queue sent to the child.
            excrit.Credentials = new NetworkCredential(Credential.UserName, ConvertToUnsecureString(Credential.Password));

            // Resolves a PowerShell path, a relative one against the current location, to a
            // provider path without requiring it to exist, so the child receives a full directory
            // path.
            excrit.DestinationDirectory = GetUnresolvedProviderPathFromPSPath(DestinationDirectory);
            excrit.ExpArchive = exMailbox;
            excrit.ExpMailbox = exArchive;
            excrit.ExportMailbox = this.SourceMailbox;

            if (ExportDumpster.IsPresent)
            {
                excrit.ExportDumpster = true;
            }
            else
            {
                excrit.ExportDumpster = false;
            }

            // QueueNumber "1" matches the dictionary key used below, and only this one item is
            // queued per call.
            excrit.QueueNumber = "1";
            excrit.Status = "Queued";

            // Each folder object is reduced to its ToString form. The subfolder flag is set only
            // inside this block, so -IncludeSubFolder without a filter list has no effect.
            if (FolderFilter.Count > 0)
            {
                excrit.FilterFolders = true;
                foreach (PSObject item in FolderFilter)
                {
                    excrit.Folders.Add(item.ToString());
                }

                if (intIncludeSubFolder.IsPresent)
                {
                    excrit.FolderFilterIncludeSubfolders = true;
                }

            }

            // ExcludeSubFolders is likewise set only alongside a non-empty exclusion list.
            if (ExcludeFolders.Count > 0)
            {
                foreach (PSObject item in ExcludeFolders)
                {
                    excrit.ExcludeFolders.Add(item.ToString());
                }

                if (intExcludeSubFolder.IsPresent)
                {
                    excrit.ExcludeSubFolders = true;
                }
            }

            // When this check returns false, ProcessRecord ends without starting a child or
            // writing any output.
            if (CredentialCheck.TestCredentials(excrit.Credentials, this.SourceMailbox))
            {
                Dictionary<string, ExportQueueItem> dic = new Dictionary<string, ExportQueueItem>();
                dic.Add("1", excrit);

                // The single item is wrapped in a dictionary keyed by queue number, because that
                // dictionary type is what gets serialized for the child.
                DataContractSerializer xs = new DataContractSerializer(typeof(Dictionary<string, ExportQueueItem>));

                MemoryStream ms = new MemoryStream();
                xs.WriteObject(ms, dic);

                ms.Flush();

                // ToArray copies only the bytes written, so the Base64 text holds exactly the
                // serialized XML.
                String obj = Convert.ToBase64String(ms.ToArray());

                String FileName = "NorraDor.exe";
                ProcessStartInfo startinfo = new ProcessStartInfo();
                // The executable is looked up beside this cmdlet's assembly, not in the current
                // directory, and the path is joined with a backslash.
                startinfo.WorkingDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                startinfo.CreateNoWindow = false;
                startinfo.UseShellExecute = false;
                // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                startinfo.RedirectStandardInput = true;
                startinfo.FileName = startinfo.WorkingDirectory + @"\" + FileName;
                startinfo.WindowStyle = ProcessWindowStyle.Normal;
                startinfo.Arguments = "Export -";

                //Pipe
                AnonymousPipeServerStream rpipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                string clientHandle = rpipe.GetClientHandleAsString();

                cmdletOptions opt = new cmdletOptions();
                opt.MAPIUpload = false;
                opt.PipeHandle = clientHandle;
                if (UseDirectDiscover.IsPresent)
                {
                    opt.DirectDiscover = true;
                }
                else
                {
                    opt.DirectDiscover = false;
                }
                if (UseExistingPST.IsPresent)
                {
                    opt.UseExistingPST = true;
                }
                else
                {
                    opt.UseExistingPST = false;
                }


                // The options are serialized like the queue and passed as one quoted argument
                // after "Export -". Base64 text contains no quotes or spaces, so the quoting
                // holds.
                DataContractSerializer xsoptdc = new DataContractSerializer(typeof(cmdletOptions));
                MemoryStream moptdc = new MemoryStream();
                xsoptdc.WriteObject(moptdc, opt);
                moptdc.Flush();
                String optdc = Convert.ToBase64String(moptdc.ToArray());

                startinfo.Arguments = "Export - \"" + optdc + "\"";

                Utils.PrepareStartInfo(startinfo);
                Process p = Process.Start(startinfo);
                // The queue goes out as one line and stdin is closed at once, so the child sees
                // end of input right after it.
                p.StandardInput.WriteLine(obj);
                p.StandardInput.Close();
                // Drops this process's copy of the client handle once the child has inherited it.
                // Without this the pipe would never report end of stream, and ReadLine would block
                // after the child exits.
                rpipe.DisposeLocalCopyOfClientHandle();

                using (StreamReader sr = new StreamReader(rpipe))
                {
                    string str;

                    // The loop ends on an End line, which returns from ProcessRecord, or on end of
                    // stream when the child closes its end. Every other line is one Base64-encoded
                    // ExportResults object.
                    while ((str = sr.ReadLine()) != null)
                    {
                        if (str == "End")
                        {
                            return;
                        }

                        try
                        {

                            DataContractSerializer xmlx = new DataContractSerializer(typeof(ExportResults));
                            MemoryStream inStream = new MemoryStream(Convert.FromBase64String(str));
                            inStream.Position = 0;

                            ExportResults exres2 = (ExportResults)xmlx.ReadObject(inStream);
                            inStream.Flush();
                            inStream.Close();

                          base.WriteObject(exres2);

                        }
                        catch (Exception ex)
                        {
                            // A line that fails to decode or deserialize is printed to the console
                            // rather than raised as a PowerShell error, and reading continues with
                            // the next line.
                            Console.WriteLine(ex.Message);
                        }


                    }
                }

            }


        }

        /// <summary>
        /// Copies the SecureString into unmanaged Unicode memory and builds a managed string from
        /// it. The finally block zeroes and frees the unmanaged copy, but the returned managed
        /// string is not cleared. A null input throws ArgumentNullException.
        /// </summary>
        internal static string
        ConvertToUnsecureString(System.Security.SecureString securePassword)
        {
            if (securePassword == null)
            {
                throw new ArgumentNullException("securePassword");
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString =
                    Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }


    }
}
