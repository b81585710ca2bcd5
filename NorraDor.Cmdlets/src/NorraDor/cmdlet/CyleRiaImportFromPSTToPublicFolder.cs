using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NorraDor.Custom_Objects;

namespace NorraDor.cmdlet
{
    /// <summary>
    /// Cmdlet that imports a PST file into a public folder: it looks up the folder's EntryId over
    /// remote PowerShell, then passes an import job to NorraDor.exe and writes each ImportResults it
    /// returns.
    /// </summary>
    [Cmdlet(VerbsData.Import, "CyleRia.FromPSTToPublicFolder")]
    public class CyleRiaImportFromPSTToPublicFolder: PSCmdlet
    {
        private string intFileName = "";
        private string intPublicFolderRoot = "";
        private PSCredential intMsOnlineCredentials;
        private bool intAddressReWrite = true;
        private SwitchParameter intUseDirectDiscover;
        private SwitchParameter intIncludeSubFolder;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the FileName of the PST to Import from")]
        public String FileName
        {
            get { return this.intFileName; }
            set { this.intFileName = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the Public Folder Root")]
        public String PublicFolderRoot
        {
            get { return this.intPublicFolderRoot; }
            set { this.intPublicFolderRoot = value; }
        }

        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials to use for the Import")]
        public PSCredential Credential
        {
            get { return this.intMsOnlineCredentials; }
            set { this.intMsOnlineCredentials = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify whether to use the Address Rewriting (default is True)")]
        public Boolean AddressReWrite
        {
            get { return this.intAddressReWrite; }
            set { this.intAddressReWrite = value; }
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

        protected override void ProcessRecord()
        {
            // Resolving against the current PowerShell location lets relative paths work;
            // File.Exists below checks this resolved path.
            FileName = GetUnresolvedProviderPathFromPSPath(FileName);
            Console.WriteLine("Get Public folder Id");
            // The folder lookup runs before the file check, so a missing PST still costs a remote
            // session first.
            string result = CyleRiaImportFromPSTToPublicFolder.GetPublicFolderID(Credential.UserName, CyleRiaImportFromPSTToPublicFolder.ConvertToUnsecureString(Credential.Password), PublicFolderRoot);

            ImportQueueItem intImport = new ImportQueueItem();
            if(File.Exists(intFileName))
            {


                intImport.Credentials = new System.Net.NetworkCredential(Credential.UserName, CyleRiaImportFromPSTToPublicFolder.ConvertToUnsecureString(Credential.Password));
                intImport.DontImportDeletedItems = false;
                intImport.ImportType = "PST";
                intImport.MigratePerms = false;
                // The importing account's user name stands in as the target address, since the
                // destination is the public folder rather than a mailbox.
                intImport.PrimarySMTPAddress = Credential.UserName;
                intImport.PSTFileName = FileName;
                intImport.QueueNumber = "1";
                intImport.Status = "Queued";
                intImport.useAddressReWrite = AddressReWrite;
                intImport.useArchive = false;
                intImport.PublicFolderDestination = true;
                intImport.usePSTRootName = false;
                // The path gets a leading backslash, e.g. "Sales" becomes "\Sales"; the id comes
                // from the Get-PublicFolder lookup above.
                intImport.PublicFolders.Add("DestinationPath", @"\" + PublicFolderRoot);
                intImport.PublicFolders.Add("DestinationId", result);
                intImport.useEWSImpersonation = false;
                intImport.usePSTRootName = false;

                Dictionary<string, ImportQueueItem> intImportList = new Dictionary<string, ImportQueueItem>();
                intImportList.Add("1", intImport);

                DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, ImportQueueItem>));
                MemoryStream stream1 = new MemoryStream();

                ser.WriteObject(stream1, intImportList);
                stream1.Flush();
                String serString = Convert.ToBase64String(stream1.ToArray());

                String intFile = "NorraDor.exe";
                ProcessStartInfo intUPLoad = new ProcessStartInfo();
                intUPLoad.WorkingDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                intUPLoad.CreateNoWindow = false;
                intUPLoad.UseShellExecute = false;
                // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                intUPLoad.RedirectStandardInput = true;
                intUPLoad.FileName = intUPLoad.WorkingDirectory + "\\" + intFile;
                intUPLoad.WindowStyle = ProcessWindowStyle.Normal;

                intUPLoad.Arguments = "Import" + " " + "-";
                AnonymousPipeServerStream resultStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                String resultPipeHandle = resultStream.GetClientHandleAsString();

                cmdletOptions options = new cmdletOptions();

                options.MAPIUpload = false;
                options.PipeHandle = resultPipeHandle;
                if (UseDirectDiscover.IsPresent == true)
                {
                    options.DirectDiscover = true;

                }
                else
                {
                    options.DirectDiscover = false;
                }

                options.FilterString = "";
                DataContractSerializer ser1 = new DataContractSerializer(typeof(cmdletOptions));
                MemoryStream stream2 = new MemoryStream();

                ser1.WriteObject(stream2, options);

                stream2.Flush();
                String serString1 = Convert.ToBase64String(stream2.ToArray());

                // Replaces the first argument string, adding the options blob; the filter string
                // is empty because imports are not filtered.
                intUPLoad.Arguments = "Import" + " " + "-" + " " + "\"" + serString1 + "\"";

                Utils.PrepareStartInfo(intUPLoad);
                Process p = Process.Start(intUPLoad);
                p.StandardInput.WriteLine(serString);
                p.StandardInput.Close();
                resultStream.DisposeLocalCopyOfClientHandle();

                using (StreamReader reader = new StreamReader(resultStream))
                {
                    string temp;
                    // Wait for 'sync results' from the remote host.
                    while ((temp = reader.ReadLine()) != null)
                    {
                        // "End" stops reading, but unlike the export cmdlet this uses break and
                        // then leaves the method normally.
                        if (temp == "End")
                        {
                            break;
                        }
                        else
                        {
                            try
                            {

                                DataContractSerializer ser2 = new DataContractSerializer(typeof(ImportResults));
                               
                                

                                MemoryStream stream3 = new MemoryStream(Convert.FromBase64String(temp));
                                stream3.Position = 0;

                               ImportResults ImpRes = (ImportResults)ser2.ReadObject(stream3);
                                stream3.Flush();
                                stream3.Close();
                                WriteObject(ImpRes);
                            }
                            catch (Exception ex)
                            {

                                System.Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }

            }
            else
            {
                throw new Exception("PST Import file can't be found");
            }
        }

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
        /// <summary>
        /// Output has the form "&lt;byte count&gt;:&lt;base64&gt;"; the count is needed because
        /// GetBuffer can return a buffer longer than the data written.
        /// </summary>
        public static string SerializeBase64(object o)
        {
            MemoryStream stream = new MemoryStream();
        BinaryFormatter bFormatter = new BinaryFormatter();
        bFormatter.Serialize(stream, o);
        int byteArraySize = (int)stream.Length;
        byte[] byteArray = stream.GetBuffer();

        return byteArraySize + ":" +
            Convert.ToBase64String(byteArray, 0, byteArraySize,
            Base64FormattingOptions.None);
        }

        #region Remote Power Shell Session
        /// <summary>
        /// Opens a remote Exchange PowerShell session with Basic authentication, runs
        /// Get-PublicFolder for the path and returns its EntryId, or "" when nothing matches.
        /// </summary>
        internal static String GetPublicFolderID(String unUserName, String pnPassword, String fldPath)
        {
            string UriString = Environment.GetEnvironmentVariable("NORRADOR_PS_SERVER") ?? "ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";

            String fEntryID = "";

            Runspace myRunSpace = null;

            try
            {
                // TLS 1.1 and 1.2 are added to the protocols already enabled rather than replacing
                // them.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                String strUserName = unUserName;
                String strPassword = pnPassword;
                System.Security.SecureString secureStringPassword = new System.Security.SecureString();

                foreach (char c in strPassword)
                {

                    secureStringPassword.AppendChar(c);

                }
                PSCredential psCredential = new PSCredential(strUserName, secureStringPassword);


                WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://" + UriString),
                            @"http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                            psCredential);

                connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connInfo.MaximumConnectionRedirectionCount = 4;
                myRunSpace = RunspaceFactory.CreateRunspace(connInfo);
                try
                {
                    myRunSpace.Open();
                   
                }
                catch (Exception ex)
                {
                    // Only transport errors are translated here; any other failure to open is
                    // ignored and surfaces when the pipeline runs.
                    if (ex is System.Management.Automation.Remoting.PSRemotingTransportException)
                    {
                        System.Management.Automation.Remoting.PSRemotingTransportException psREx = ((System.Management.Automation.Remoting.PSRemotingTransportException)ex);
                        int ErrorCode = psREx.ErrorCode;
                        switch (ErrorCode)
                        {
                            case -2144108526:
                                throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                            case 5:
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command testCommand = new Command("Get-PublicFolder");
                Pipeline testPipeLine = myRunSpace.CreatePipeline();
                testCommand.Parameters.Add("Identity", fldPath);
                testPipeLine.Commands.Add(testCommand);
                Collection<PSObject> testResults = testPipeLine.Invoke();
                // When several folders match, the EntryId of the last one is returned.
                foreach (PSObject results in testResults)
                {
                    fEntryID = ((PSMemberInfo)results.Properties["EntryId"]).Value.ToString();

                }
                testPipeLine.Stop();
                testPipeLine.Dispose();
                testPipeLine = null;


            }
            catch (Exception ex)
            {
                Console.WriteLine("Errors getting PublicFolderId : " + ex.Message, false);

                throw new Exception("Error getting PublicFolderId");
            }
            // The runspace is closed only on the success path, since the catch above always
            // throws.
            if (myRunSpace != null)
            {
                try
                {
                    myRunSpace.Close();
                    myRunSpace.Dispose();
                }
                catch { }
            }
            myRunSpace = null;
            GC.Collect();
            return fEntryID;
        }
        #endregion
    }
}
