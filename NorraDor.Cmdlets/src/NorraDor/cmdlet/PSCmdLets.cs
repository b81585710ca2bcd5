using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using NorraDor.Custom_Objects;
using Microsoft.Exchange.WebServices.Data;
using System.IO.Pipes;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Net;
using System.Resources;
using System.Reflection;
using Microsoft.Win32;
using ZalraRa;



namespace NorraDor.cmdlet
{
    /// <summary>
    /// Cmdlet Export-CyleRia.PublicFolder. It resolves a public folder by path and reads its
    /// source key. It then starts NorraDor.exe to export the folder to PST and writes each
    /// ExportResults line the exporter sends back to the pipeline until "End".
    /// </summary>
    [Cmdlet(VerbsData.Export,"CyleRia.PublicFolder")]
    public class CyleRiaPublicFolderExport: PSCmdlet
    {
        private String intDestinationDirectory = "";
        [Parameter(Mandatory = true, Position = 1, HelpMessage="Specify the Destination directory to export the PST to")]
        public String DestinationDirectory
        {
            set { intDestinationDirectory = value; }
            get { return intDestinationDirectory; }
        }
        private String intSourceFolder = "";
        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the Source FolderPath eg \\folder1\\folder2")]
        public String SourceFolderPath
        {
            set { intSourceFolder = value; }
            get { return intSourceFolder; }
        }
        private PSCredential intMsOnlineCredentials;
        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials")]
        public PSCredential Credential
        {
            set { intMsOnlineCredentials = value; }
            get { return intMsOnlineCredentials; }
        }
        private SwitchParameter intIncludeSubFolder;
        [Parameter(Mandatory = false, HelpMessage = "Specify to include the Subfolder of the Public Folder in the Export")]
        public SwitchParameter IncludeSubFolder
        {
            set { intIncludeSubFolder = value; }
            get { return intIncludeSubFolder; }
        }
        private SwitchParameter intUseDirectDiscover;
        [Parameter(Mandatory = false, HelpMessage = "Use Direct Discover")]
        public SwitchParameter UseDirectDiscover
        {
            set { intUseDirectDiscover = value; }
            get { return intUseDirectDiscover; }
        }
        private SwitchParameter intUseExistingPST;
        [Parameter(Mandatory = false, HelpMessage = "Use existing PST File")]
        public SwitchParameter UseExistingPST
        {
            set { intUseExistingPST = value; }
            get { return intUseExistingPST; }
        }

        /// <summary>
        /// The steps run in a fixed order. First the path is resolved through EWS, then the source
        /// key is read, then the credentials are tested, and only then is the exporter started. A
        /// failure in an earlier step means no process is launched.
        /// </summary>
        protected override void ProcessRecord()
        {
            Console.WriteLine("Validating folder path using EWS");
            ExchangeService _service = Utils.GetExchangeService(Credential.UserName, Utils.ConvertToUnsecureString(Credential.Password), Credential.UserName, true, false);
            Folder rootFolder = Folder.Bind(_service, WellKnownFolderName.PublicFoldersRoot);
            // With SourceFolderPath "\folder1\folder2" the built path is
            // "\publicfolderroot\folder1\folder2". It splits on '\' into "", "publicfolderroot",
            // "folder1", "folder2". FolderFromPath skips the first two entries by default, so the
            // walk starts at "folder1" under the root bound above.
            Folder soFolder = Utils.FolderFromPath(_service, @"\publicfolderroot" + this.SourceFolderPath, rootFolder);
            if (soFolder == null) {
                throw new Exception("No folder found check path and try again");
            }
            // The folder's binary source key identifies it to the exporter instead of its display
            // path.
            ExtendedPropertyDefinition pidTagFolderSourceKey = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            String sourceKey = "";
            byte[] sk = null;
            if (soFolder.TryGetProperty(pidTagFolderSourceKey, out sk))
            {
                // The key is stored as hex with no separators. For example, bytes 0x0A,0xFF become
                // "0AFF".
                sourceKey = BitConverter.ToString(sk).Replace("-", "");
            }
            Console.WriteLine("Folder Soure Key : " + sourceKey);
            // An empty key means the property could not be read, and nothing is queued.
            if (sourceKey != "")
            {
                ExportQueueItem eqQueue = new ExportQueueItem();
                eqQueue.Credentials = new NetworkCredential(Credential.UserName, Utils.ConvertToUnsecureString(Credential.Password));
                eqQueue.DestinationDirectory = GetUnresolvedProviderPathFromPSPath(DestinationDirectory);
                eqQueue.ExportMailbox = soFolder.DisplayName;
                eqQueue.ExpArchive = false;
                eqQueue.ExpMailbox = false;
                eqQueue.ExportDumpster = false;
                eqQueue.Folders = new List<String>();
                eqQueue.Folders.Add(sourceKey);
                if (IncludeSubFolder.IsPresent)
                {
                    eqQueue.FolderFilterIncludeSubfolders = true;
                }
                else
                {
                    eqQueue.FolderFilterIncludeSubfolders = false;
                }
                // This is a single-entry queue. Its dictionary key "1" below matches QueueNumber.
                eqQueue.QueueNumber = "1";
                eqQueue.Status = "Queued";

                // The credentials are checked against Office 365 autodiscover before launching. If
                // the check fails, the method returns without writing any output.
                if (CredentialCheck.TestCredentials(eqQueue.Credentials, eqQueue.Credentials.UserName))
                {
                    Dictionary<String, ExportQueueItem> queued = new Dictionary<string, ExportQueueItem>();
                    queued.Add("1", eqQueue);
                    DataContractSerializer dcs = new DataContractSerializer(typeof(Dictionary<String, ExportQueueItem>));
                    MemoryStream msqueue = new MemoryStream();
                    dcs.WriteObject(msqueue, queued);
                    msqueue.Flush();
                    // The XML is Base64-encoded so it can travel as one line without escaping.
                    var queueArgument = Convert.ToBase64String(msqueue.ToArray());

                    // Setup the process.
                    String Command = "NorraDor.exe";

                    System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo();
                    // The exporter is expected in the same directory as this cmdlet's assembly.
                    si.WorkingDirectory = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
                    si.CreateNoWindow = false;
                    // UseShellExecute must be false so the child process can inherit the pipe
                    // handle passed to it.
                    si.UseShellExecute = false;
                    // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                    si.RedirectStandardInput = true;
                    si.FileName = si.WorkingDirectory + "\\" + Command;
                    si.WindowStyle = ProcessWindowStyle.Normal;
                    si.Arguments = "Export -";
                    // This is an inbound pipe. The cmdlet only reads, and the child writes one
                    // line per result.
                    AnonymousPipeServerStream pipeServer =
                   new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                    //Pass the client process a handle to the server.
                    String clientHandle = pipeServer.GetClientHandleAsString();

                    cmdletOptions co = new cmdletOptions();
                    co.MAPIUpload = false;
                    co.PipeHandle = clientHandle;
                    if (UseDirectDiscover.IsPresent)
                    {
                        co.DirectDiscover = true;
                    }
                    else
                    {
                        co.DirectDiscover = false;
                    }
                    if (UseExistingPST.IsPresent)
                    {
                        co.UseExistingPST = true;
                    }
                    else
                    {
                        co.UseExistingPST = false;
                    }
                    DataContractSerializer dcs2 = new DataContractSerializer(typeof(cmdletOptions));
                    MemoryStream ms2 = new MemoryStream();
                    dcs2.WriteObject(ms2, co);
                    ms2.Flush();
                    var optionsArgument = Convert.ToBase64String(ms2.ToArray());

                    // This replaces the arguments set earlier. The second quoted argument carries
                    // the options, including the pipe handle.
                    si.Arguments = "Export - " + "\"" + optionsArgument + "\"";
                    Utils.PrepareStartInfo(si);
                    Process p = Process.Start(si);
                    p.StandardInput.WriteLine(queueArgument);
                    p.StandardInput.Close();
                    pipeServer.DisposeLocalCopyOfClientHandle();
                    using (StreamReader sr = new StreamReader(pipeServer))
                    {
                        String temp;

                        // We read the data until the client sends us the "End" message
                        while ((temp = sr.ReadLine()) != null)
                        {
                            if (temp == "End")
                            {
                                return;
                            }
                            // Each line is a Base64 DataContract ExportResults. A line that fails
                            // to decode is printed and skipped, and reading continues.
                            try
                            {
                                DataContractSerializer dhd = new DataContractSerializer(typeof(ExportResults));
                                MemoryStream getMemoryStream2 = new MemoryStream(Convert.FromBase64String(temp));
                                getMemoryStream2.Position = 0;
                                ExportResults exLog = (ExportResults)dhd.ReadObject(getMemoryStream2);
                                getMemoryStream2.Flush();
                                getMemoryStream2.Close();
                                WriteObject(exLog);
                            }
                            catch (Exception eDesializeException)
                            {
                                Console.WriteLine(eDesializeException.Message);
                            }
                        }
                    }
                }
            }
            else
            {
                new Exception("No folder found check path and enter in the format \\folder1\\folder2\\folder3");
            }
        }
    }
    /// <summary>
    /// Cmdlet Set-CyleRia.MigratorLicense. It stores the licence file path under
    /// HKCU\Software\CyleRia\ExchangeMigrator as the value LicenceKeyPath.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "CyleRia.MigratorLicense")]
    public class CyleRiaSetLicense : PSCmdlet
    {
        private String intLicenseFile = "";
        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the FileName of the PST to Import from")]
        public String LicenseFile
        {
            set { intLicenseFile = value; }
            get { return intLicenseFile; }
        }
        protected override void ProcessRecord()
        {
            // Only existence is checked. A relative path resolves against the process's current
            // directory, not the PowerShell location, hence the full-path message below.
            if (File.Exists(this.LicenseFile))
            {
                String subKey = "Software\\CyleRia\\ExchangeMigrator\\";
                // The key is opened writable so SetValue can succeed. It returns null when the key
                // is missing.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (rk != null)
                {
                    // Key exists
                    rk.SetValue("LicenceKeyPath", this.LicenseFile);
                }
                else
                {
                    // Create Key
                    // check that CyleRia and then ExchangeMigrator Exists
                    subKey = "Software\\CyleRia\\";
                    // The parent key may exist without ExchangeMigrator, so the parent is checked
                    // next.
                    rk = Registry.CurrentUser.OpenSubKey(subKey, true);
                    if (rk == null)
                    {
                        subKey = "Software\\";
                        rk = Registry.CurrentUser.OpenSubKey(subKey, true);
                        // Each missing level is created in turn. CreateSubKey also opens a key
                        // that already exists.
                        rk = rk.CreateSubKey("CyleRia");
                        rk = rk.CreateSubKey("ExchangeMigrator");
                        rk.SetValue("LicenceKeyPath", this.LicenseFile);
                    }
                    else
                    {
                        // Create ExchangeMigrator
                        rk = rk.CreateSubKey("ExchangeMigrator");
                        rk.SetValue("LicenceKeyPath", this.LicenseFile);
                    }
                }
                Console.WriteLine("License set");
            }
            else
            {
                throw new Exception("Licence file not found make sure you are using the full FilePath");
            }
        }
    }
}
