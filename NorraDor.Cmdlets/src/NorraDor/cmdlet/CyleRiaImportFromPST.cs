/*
 * Implements the Import-CyleRia.FromPST cmdlet, which imports one PST file into a mailbox or
 * archive through a separate NorraDor.exe process. ProcessRecord checks the switches, resolves the
 * path, and builds one ImportQueueItem from the parameters. The import proceeds only if
 * ZalraRa.CredentialCheck.TestCredentials returns true. The child process gets the job on standard
 * input and the options on its command line, then reports back over an anonymous pipe. Each
 * ImportResults line is decoded and written to the pipeline until the line "End" arrives or the
 * stream ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using NorraDor.Custom_Objects;
using NorraDor;
using System.Collections.ObjectModel;
using System.Security;


namespace NorraDor.cmdlet
{
    [Cmdlet(VerbsData.Import, "CyleRia.FromPST")]
    public class CyleRiaImportFromPST : PSCmdlet
    {


        /// <summary>
        /// Backs FileName. ProcessRecord overwrites it with the resolved path, and File.Exists
        /// reads this field directly.
        /// </summary>
        string intFileName = "";
        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the FileName of the PST to Import from")]
        public string FileName
        {
            get { return intFileName; }
            set { intFileName = value; }
        }

        string intDstMailbox = "";
        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the PrimarySMTP Address of the Destination Mailbox")]
        public string DestinationMailbox
        {
            get { return intDstMailbox; }
            set { intDstMailbox = value; }
        }

        PSCredential intMsOnlineCredentials;
        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials to use for the Import")]
        public PSCredential Credential
        {
            get { return intMsOnlineCredentials; }
            set { intMsOnlineCredentials = value; }
        }

        /// <summary>
        /// Defaults to true, so address rewriting is on unless the caller passes $false.
        /// </summary>
        bool intAddressReWrite = true;
        [Parameter(Mandatory = false, HelpMessage = "Specify whether to use the Address Rewriting (default is True)")]
        public bool AddressReWrite
        {
            get { return intAddressReWrite; }
            set { intAddressReWrite = value; }
        }

        /// <summary>
        /// Copied into the queue item's usePSTRootName.
        /// </summary>
        bool intUsePSTRoot = true;
        [Parameter(Mandatory = false, HelpMessage = "Specify whether to create a subfolder for the name of the PST (this is the default)")]
        public bool ImportIntoSubFolderOfMailbox
        {
            get { return intUsePSTRoot; }
            set { intUsePSTRoot = value; }
        }

        bool intMAPIUpload = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify to use MAPI and EWS for upload")]
        public bool MAPIUpload
        {
            get { return intMAPIUpload; }
            set { intMAPIUpload = value; }
        }

        /// <summary>
        /// Each element becomes a folder name through ToString(). An empty collection means no
        /// include filter.
        /// </summary>
        Collection<PSObject> intFolders = new Collection<PSObject>();
        [Parameter(Mandatory = false, HelpMessage = "Specify to FolderList to Filter Import")]
        public Collection<PSObject> IncludeFolders
        {
            get { return intFolders; }
            set { intFolders = value; }
        }

        Collection<PSObject> intExcludeFolders = new Collection<PSObject>();
        [Parameter(Mandatory = false, HelpMessage = "Specify to FolderList to Exclude in the Import")]
        public Collection<PSObject> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }

        /// <summary>
        /// Only Archive affects the destination. Mailbox is read just for the check that rejects
        /// having both switches, and leaving out both means a mailbox import.
        /// </summary>
        SwitchParameter intArchive = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify whether to use the Archive as the destination")]
        public SwitchParameter Archive
        {
            get { return intArchive; }
            set { intArchive = value; }
        }

        SwitchParameter intMailbox = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify whether to use the Mailbox as the destination")]
        public SwitchParameter Mailbox
        {
            get { return intMailbox; }
            set { intMailbox = value; }
        }

        SwitchParameter intSkipDeletedItems = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify to skip importing deleted Items")]
        public SwitchParameter SkipDeletedItems
        {
            get { return intSkipDeletedItems; }
            set { intSkipDeletedItems = value; }
        }

        SwitchParameter intUseDirectDiscover = false;
        [Parameter(Mandatory = false, HelpMessage = "Use Direct Discover")]
        public SwitchParameter UseDirectDiscover
        {
            get { return intUseDirectDiscover; }
            set { intUseDirectDiscover = value; }
        }

        /// <summary>
        /// Has effect only when IncludeFolders is non-empty.
        /// </summary>
        SwitchParameter intIncludeSubFolder = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify to Include Subfolder with Filtered Folder list")]
        public SwitchParameter IncludeSubFolder
        {
            get { return intIncludeSubFolder; }
            set { intIncludeSubFolder = value; }
        }

        /// <summary>
        /// Has effect only when ExcludeFolders is non-empty. Without it, the queue item keeps its
        /// default of false.
        /// </summary>
        SwitchParameter intExcludeSubFolder = false;
        [Parameter(Mandatory = false, HelpMessage = "Specify to Exclude Subfolders within Excluded Folder list")]
        public SwitchParameter ExcludeSubFolder
        {
            get { return intExcludeSubFolder; }
            set { intExcludeSubFolder = value; }
        }

        protected override void ProcessRecord()
        {
            // Resolves a relative path such as .\a.pst against the current PowerShell location.
            // This matters because the child process runs with a different working directory.
            FileName = this.GetUnresolvedProviderPathFromPSPath(FileName);
            // Rejects having both destinations before any file or network work starts.
            if (Archive.IsPresent)
            {
                if (Mailbox.IsPresent)
                {
                    throw new Exception("You can't Import to both the Mailbox and Archive you need to Import to one at a time");
                }
            }

            ImportQueueItem intQueueItem = new ImportQueueItem();
            
            if (File.Exists(intFileName))
            {
                // Credential is mandatory, so Password is expected to be set.
                // ConvertToUnsecureString throws ArgumentNullException if it is null.
                intQueueItem.Credentials = new NetworkCredential(Credential.UserName, ConvertToUnsecureString(Credential.Password));
                if (SkipDeletedItems.IsPresent)
                {
                    intQueueItem.DontImportDeletedItems = true;
                }
                intQueueItem.ImportType = "PST";
                intQueueItem.MigratePerms = false;
                intQueueItem.PrimarySMTPAddress = DestinationMailbox;
                intQueueItem.PSTFileName = FileName;
                intQueueItem.QueueNumber = "1";
                intQueueItem.Status = "Queued";
                intQueueItem.useAddressReWrite = AddressReWrite;
                if (Archive.IsPresent)
                {
                    intQueueItem.useArchive = true;
                }
                else
                {
                    intQueueItem.useArchive = false;
                }
                // Impersonation is always requested. No parameter changes this.
                intQueueItem.useEWSImpersonation = true;
                intQueueItem.usePSTRootName = ImportIntoSubFolderOfMailbox;
                // The include filter is turned on only when at least one folder is given.
                if (IncludeFolders.Count > 0)
                {
                    intQueueItem.FilterFolders = true;
                    foreach (PSObject intFolder in IncludeFolders)
                    {
                        intQueueItem.Folders.Add(intFolder.ToString());
                    }
                    if (intIncludeSubFolder.IsPresent)
                    {
                        intQueueItem.FolderFilterIncludeSubfolders = true;
                    }
                }
                if (ExcludeFolders.Count > 0)
                {
                    foreach (PSObject intFolder in ExcludeFolders)
                    {
                        intQueueItem.ExcludeFolders.Add(intFolder.ToString());
                    }
                    if (intExcludeSubFolder.IsPresent)
                    {
                        intQueueItem.ExcludeSubFolders = true;
                    }
                }
                // When the check returns false, the method returns without launching the child,
                // writing output or throwing.
                if (ZalraRa.CredentialCheck.TestCredentials(intQueueItem.Credentials, DestinationMailbox))
                {
                    // The child receives a dictionary keyed by QueueNumber, here holding the
                    // single entry "1".
                    Dictionary<string, ImportQueueItem> intQueueList = new Dictionary<string, ImportQueueItem>();
                    intQueueList.Add("1", intQueueItem);
                    DataContractSerializer intSerializer = new DataContractSerializer(typeof(Dictionary<string, ImportQueueItem>));

                    MemoryStream memStream = new MemoryStream();
                    intSerializer.WriteObject(memStream, intQueueList);
                    memStream.Flush();
                    // Base64 holds the serialized XML on one line, so a single WriteLine on
                    // standard input carries the whole queue.
                    string intSendObject = Convert.ToBase64String(memStream.ToArray());

                    // File setup
                    string fileName = "NorraDor.exe";
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // NorraDor.exe is expected in the same folder as this cmdlet's assembly.
                    startInfo.WorkingDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    startInfo.CreateNoWindow = false;
                    startInfo.UseShellExecute = false;
                    // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                    startInfo.RedirectStandardInput = true;
                    startInfo.FileName = startInfo.WorkingDirectory + "\\" + fileName;
                    startInfo.WindowStyle = ProcessWindowStyle.Normal;
                    startInfo.Arguments = "Import -";
                    // The pipe is inbound for this process. The client handle is inheritable so
                    // the child can open it from the handle string in the options.
                    AnonymousPipeServerStream pipeStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                    string clientHandle = pipeStream.GetClientHandleAsString();


                    cmdletOptions Options = new cmdletOptions();
                    Options.MAPIUpload = false;
                    Options.PipeHandle = clientHandle;
                    if (MAPIUpload)
                    {
                        Options.MAPIUpload = true;
                    }
                    if (UseDirectDiscover.IsPresent)
                    {
                        Options.DirectDiscover = true;
                    }
                    else
                    {
                        Options.DirectDiscover = false;
                    }
                    // No filter string is passed for this import.
                    Options.FilterString = "";



                    DataContractSerializer OptionsSerializer = new DataContractSerializer(typeof(cmdletOptions));

                    MemoryStream memStreamOptions = new MemoryStream();
                    OptionsSerializer.WriteObject(memStreamOptions, Options);
                    memStreamOptions.Flush();
                    // Despite its name, ForceMAPI holds the whole serialized options object,
                    // including the pipe handle.
                    string ForceMAPI = Convert.ToBase64String(memStreamOptions.ToArray());

                    // The final command line is Import - "<options>". Base64 has no spaces or
                    // quotes, so the quotes keep it one argument.
                    startInfo.Arguments = "Import - \""+ ForceMAPI + "\"";
                    // Start process and get output
                    Utils.PrepareStartInfo(startInfo);
                    Process p = Process.Start(startInfo);
                    // Closing standard input after one line marks the end of the queue data.
                    p.StandardInput.WriteLine(intSendObject);
                    p.StandardInput.Close();
                    // Once the child holds the inherited handle, this process must release its own
                    // copy. Otherwise the pipe never reaches end of stream and ReadLine could wait
                    // forever after the child exits.
                    pipeStream.DisposeLocalCopyOfClientHandle();

                    int count = 0;
                    // Disposing the reader also disposes the pipe.
                    using (StreamReader sr = new StreamReader(pipeStream))
                    {
                        string line;
                        // Display the results and send back 

                        while ((line = sr.ReadLine()) != null)
                        {
                            // "End" stops the reading before the stream closes. A child that exits
                            // without sending it ends the loop through null instead.
                            if (line == "End")
                            {
                                break;
                            }
                            else
                            {
                                try
                                {


                                    DataContractSerializer intReceivedSerializer = new DataContractSerializer(typeof(ImportResults));

                                    // Each line must be Base64 of an ImportResults written by
                                    // DataContractSerializer. A malformed line throws and is
                                    // handled by the catch below.
                                    MemoryStream memStreamR = new MemoryStream(Convert.FromBase64String(line));
                                    memStreamR.Position = 0;
                                    //  Deserialize
                                    ImportResults intResultsObject = (ImportResults)intReceivedSerializer.ReadObject(memStreamR);

                                    memStreamR.Flush();
                                    memStreamR.Close();

                                    // Each decoded result goes to the PowerShell pipeline as it
                                    // arrives, not all at the end.
                                    WriteObject(intResultsObject);
                                }
                                catch (Exception e) { Console.WriteLine(e.Message); };
                            }

                        }
                        count++;
                    }
                }

            }
            else
            {
                throw new Exception("PST Import file can't be found");
            }
        }

        /// <summary>
        /// Copies the SecureString into unmanaged memory, reads it into a managed string, and then
        /// zeroes and frees the unmanaged copy in finally, even when the read fails.
        /// </summary>
        internal static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
        /// <summary>
        /// Returns the byte length, a colon, and the Base64 of the DataContract XML. For example,
        /// 300 bytes become "300:" followed by 400 Base64 characters. A null argument is serialized
        /// as type object.
        /// </summary>
        public static string SerializeBase64(object o)
        {
            byte[] ba;
            MemoryStream ms = new MemoryStream();
            DataContractSerializer serializer = new DataContractSerializer(o == null ? typeof(object) : o.GetType());
            serializer.WriteObject(ms, o);
            long l = ms.Length;
            ba = ms.ToArray();
            return (ba.Length + ":" +
              System.Convert.ToBase64String(ba, 0, ba.Length,
              Base64FormattingOptions.None));
        }
    }

}
