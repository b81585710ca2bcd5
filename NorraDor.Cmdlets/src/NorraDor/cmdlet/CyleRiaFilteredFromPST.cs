/*
 * Imports a PST into a mailbox or its archive, optionally keeping only items that match folder and
 * content filters, by handing the work to a separate executable. ProcessRecord first folds the
 * Subject, Attachments, Body, received-date and size parameters into one filter string. It then
 * resolves the PST path and requires the file to exist. Next it builds one import queue item,
 * checks the credentials and starts the executable. The queue goes to the child on standard input,
 * and an options object carrying the filter string and an anonymous pipe handle goes on its
 * command line. Results come back as Base64 lines on the pipe and are written to the pipeline
 * until an End line arrives or the pipe closes.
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
    [Cmdlet("Import", "CyleRia.FilteredFromPST")]
    public class CyleRiaFilteredFromPST : PSCmdlet
    {
        private string intFileName = "";
        private string intDstMailbox = "";
        private PSCredential intMsOnlineCredentials;
        private Collection<PSObject> intFolders = new Collection<PSObject>();
        private Collection<PSObject> intExcludeFolders = new Collection<PSObject>();

        /// <summary>
        /// Address rewriting and the PST-named subfolder default to on. They are bool parameters
        /// rather than switches, so turning them off takes an explicit $false.
        /// </summary>
        private bool intAddressReWrite = true;
        private bool intUsePSTRoot = true;
        private bool intMAPIUpload = false;
        private string intFilterString = "";
        private string intSubject = "";
        private string intBody = "";
        private string intAttachments = "";

        /// <summary>
        /// Left unset, both dates keep DateTime's default minimum value, and ProcessRecord skips
        /// them through its day-distance test.
        /// </summary>
        private DateTime intStartDate;
        private DateTime intEndDate;

        /// <summary>
        /// Sizes are taken in megabytes. Zero, which is the unset value, or any negative number
        /// adds no size clause.
        /// </summary>
        private int intSizeGreaterThan;
        private int intSizeLessThan;

        private SwitchParameter intArchive = false;
        private SwitchParameter intMailbox = false;
        private SwitchParameter intSkipDeletedItems = false;

        private SwitchParameter intIncludeSubFolder;
        private SwitchParameter intUseDirectDiscover;
        private SwitchParameter intExcludeSubFolder;

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Specify the FileName of the PST to Import from")]
        public string FileName
        {
            get { return intFileName; }
            set { intFileName = value; }
        }

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "Specify the PrimarySMTP Address of the Destination Mailbox")]
        public string DestinationMailbox
        {
            get { return intDstMailbox; }
            set { intDstMailbox = value; }
        }

        [Parameter(Mandatory = true, HelpMessage = "Specify the User Credentials to use for the Import")]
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

        [Parameter(Mandatory= false, HelpMessage="Specify to FolderList to Exclude in the Import")]
        public Collection<PSObject> ExcludeFolders
        {
            get { return intExcludeFolders; }
            set { intExcludeFolders = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify whether to use the Address Rewriting (default is True)")]
        public bool AddressReWrite
        {
            get { return intAddressReWrite; }
            set { intAddressReWrite = value; }
        }

        /// <summary>
        /// Stored in intUsePSTRoot and passed on as usePSTRootName.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Specify whether to create a subfolder for the name of the PST (this is the default)")]
        public bool ImportIntoSubFolderOfMailbox
        {
            get { return intUsePSTRoot; }
            set { intUsePSTRoot = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to use MAPI and EWS for upload")]
        public bool MAPIUpload
        {
            get { return intMAPIUpload; }
            set { intMAPIUpload = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify Mapi Table Filter String for Export")]
        public string FilterString
        {
            get { return intFilterString; }
            set { intFilterString = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify Subject to Search for")]
        public string Subject
        {
            get { return intSubject; }
            set { intSubject = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify Body Text to Search for")]
        public string Body
        {
            get { return intBody; }
            set { intBody = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify Attachment FileName,Extension or DisplayName")]
        public string Attachments
        {
            get { return intAttachments; }
            set { intAttachments = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify the DateReceived to Import From")]
        public DateTime ReceivedDateFrom
        {
            get { return intStartDate; }
            set { intStartDate = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify the DateReceived to Import To")]
        public DateTime ReceivedDateTo
        {
            get { return intEndDate; }
            set { intEndDate = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify the Size Greator then to Import")]
        public int SizeGreaterThan
        {
            get { return intSizeGreaterThan; }
            set { intSizeGreaterThan = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify the Size Less then to Import")]
        public int SizeLessThan
        {
            get { return intSizeLessThan; }
            set { intSizeLessThan = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify whether to use the Archive as the destination")]
        public SwitchParameter Archive
        {
            get { return intArchive; }
            set { intArchive = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Specify whether to use the Mailbox as the destination")]
        public SwitchParameter Mailbox
        {
            get { return intMailbox; }
            set { intMailbox = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to skip importing deleted Items")]
        public SwitchParameter SkipDeletedItems
        {
            get { return intSkipDeletedItems; }
            set { intSkipDeletedItems = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to Include Subfolder with Filtered Folder list")]
        public SwitchParameter FilterIncludeSubFolder
        {
            get { return intIncludeSubFolder; }
            set { intIncludeSubFolder = value; }
        }

        [Parameter(Mandatory=false,HelpMessage="Use Direct Discover")]
        public SwitchParameter UseDirectDiscover
        {
            get { return intUseDirectDiscover; }
            set { intUseDirectDiscover = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "Specify to Exclude Subfolders within Excluded Folder list")]
        public SwitchParameter ExcludeSubFolder
        {
            get { return intExcludeSubFolder; }
            set { intExcludeSubFolder = value; }
        }

        protected override void ProcessRecord()
        {


            // Each criterion appends a clause that ends in a space. When the filter already has
            // text, the next clause starts directly with "and" and relies on that trailing space.
            // A FilterString given by the caller is extended, not replaced. Example: Subject "Re:
            // Q*" alone gives "Subject like 'Re: Q*' ".
            if (Subject != "")
            {
                if (FilterString != "")
                {
                    // A * or % anywhere in the value switches from exact match to like, and the
                    // wildcard characters pass through unchanged. Single quotes are doubled so the
                    // value stays inside its quoted literal, for example it's becomes it''s.
                    if (this.Subject.Contains("*") || this.Subject.Contains("%"))
                    {
                        FilterString = FilterString + "and Subject like '" + this.Subject.Replace("'", "''") + "' ";
                    }
                    else
                    {
                        FilterString = FilterString + "and Subject = '" + this.Subject.Replace("'", "''") + "' ";
                    }
                }
                else
                {
                    if ( this.Subject.Contains("*") || this.Subject.Contains("%") )
                    {
                        FilterString = "Subject like '" + this.Subject.Replace("'", "''") + "' ";
                    }
                    else
                    {
                        FilterString = "Subject = '" + this.Subject.Replace("'", "''") + "' ";
                    }
                }
            }


            // Attachments follows the same rules as Subject. The doubled space before like or = is
            // part of the emitted text.
            if (Attachments != "")
            {
                if (FilterString != "")
                {
                    if ( this.Attachments.Contains("*") || this.Attachments.Contains("%") )
                    {
                        FilterString = FilterString + "and Attachments  like '" + this.Attachments.Replace("'", "''") + "' ";
                    }
                    else
                    {
                        FilterString = FilterString + "and Attachments  = '" + this.Attachments.Replace("'", "''") + "' ";
                    }
                }
                else
                {
                    if (this.Attachments.Contains("*") || this.Attachments.Contains("%") )
                    {
                        FilterString = "Attachments  like '" + this.Attachments.Replace("'", "''") + "' ";
                    }
                    else
                    {
                        FilterString = "Attachments  = '" + this.Attachments.Replace("'", "''") + "' ";
                    }
                }
            }

            // Body always uses like with % on both sides, so the text matches anywhere in the
            // body. Wildcards inside the value are not inspected.
            if (Body != "")
            {
                if (FilterString != "")
                {
                    FilterString = FilterString + "and Body like '%" + this.Body.Replace("'", "''") + "%' ";
                }
                else
                {
                    FilterString = "Body like '%" + this.Body.Replace("'", "''") + "%' ";
                }
            }

            if (ReceivedDateTo != null)
            {
                // An unset date is DateTime's minimum value, hundreds of thousands of days before
                // now, so it fails this test and adds no clause. Any date in the future, or less
                // than 20000 days (about 54 years) in the past, passes.
                if (((ReceivedDateTo.Subtract(System.DateTime.Now)).Days) > -20000)
                {
                    if (FilterString != "")
                    {
                        // Adding one day to the date part makes the To date cover its whole day.
                        // Day D at any time of day becomes ReceivedTime < D+1, written as
                        // yyyy-MM-dd inside quotes.
                        FilterString = FilterString + "and ReceivedTime <'" + ReceivedDateTo.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ";
                    }
                    else
                    {
                        FilterString = "ReceivedTime <'" + ReceivedDateTo.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ";
                    }
                }
            }



            if (ReceivedDateFrom != null)
            {
                if (((ReceivedDateFrom.Subtract(System.DateTime.Now)).Days) > -20000)
                {
                    if (FilterString != "")
                    {
                        // The From date is written as its own day with no time, so the strict >
                        // compares against that day's text. Because the blocks run in this order,
                        // this clause follows any To clause.
                        FilterString = FilterString + "and ReceivedTime >'" + ReceivedDateFrom.ToString("yyyy-MM-dd") + "' ";
                    }
                    else
                    {
                        FilterString = "ReceivedTime >'" + ReceivedDateFrom.ToString("yyyy-MM-dd") + "' ";
                    }
                }
            }

            if (this.SizeGreaterThan > 0)
            {
                if (FilterString != "")
                {
                    // Megabytes become bytes: 5 becomes 5 * 1024 * 1024 = 5242880, giving "Size >
                    // 5242880 ". The int product stays in range only for values up to 2047.
                    FilterString = FilterString + "and Size > " + (this.SizeGreaterThan * 1024 * 1024).ToString() + " ";
                }
                else
                {
                    FilterString = "Size > " + (this.SizeGreaterThan * 1024 * 1024).ToString() + " ";
                }
            }

            if (this.SizeLessThan > 0)
            {
                if (FilterString != "")
                {
                    // The upper bound uses the same conversion. With SizeGreaterThan 1 and
                    // SizeLessThan 10, the filter ends "Size > 1048576 and Size < 10485760 ".
                    FilterString = FilterString + "and Size < " + (this.SizeLessThan * 1024 * 1024).ToString() + " ";
                }
                else
                {
                    FilterString = "Size < " + (this.SizeLessThan * 1024 * 1024).ToString() + " ";
                }
            }

            // The path is resolved before the existence check below, which reads the same value
            // through the backing field intFileName.
            FileName = GetUnresolvedProviderPathFromPSPath(FileName);

            // This conflict is checked only after the filter string is built, but it still fails
            // before any process starts. -Mailbox has no other effect, and without -Archive the
            // mailbox is the destination.
            if (Archive.IsPresent & Mailbox.IsPresent)
            {
                throw new Exception("You can't Import to both the Mailbox and Archive you need to Import to one at a time");
            }


            ImportQueueItem imitem = new ImportQueueItem();

            // A missing PST goes to the else branch and throws, so no credentials are checked and
            // no process is started.
            if (File.Exists(intFileName))
            {

                imitem.Credentials = new NetworkCredential(Credential.UserName, ConvertToUnsecureString(Credential.Password));
                if (SkipDeletedItems.IsPresent)
                {
                    // DontImportDeletedItems is only ever set to true here; otherwise it keeps the
                    // value the new ImportQueueItem starts with.
                    imitem.DontImportDeletedItems = true;
                }
                // These settings are fixed for this cmdlet: PST import, no permission migration
                // and EWS impersonation on. Queue number "1" matches the dictionary key below.
                imitem.ImportType = "PST";
                imitem.MigratePerms = false;
                imitem.PrimarySMTPAddress = DestinationMailbox;
                // PSTFileName gets the resolved path. The FileName declared later inside the
                // credential block is a separate local that names the executable.
                imitem.PSTFileName = FileName;
                imitem.QueueNumber = "1";
                imitem.Status = "Queued";
                imitem.useAddressReWrite = AddressReWrite;

                if (Archive.IsPresent)
                {
                    imitem.useArchive = true;
                }
                else
                {
                    imitem.useArchive = false;
                }
                imitem.useEWSImpersonation = true;
                imitem.usePSTRootName = ImportIntoSubFolderOfMailbox;

                // Folder objects are copied by their ToString form, and each subfolder flag is set
                // only when its own list is non-empty.
                if (this.FolderFilter.Count > 0)
                {
                    imitem.FilterFolders = true;
                    foreach (PSObject item in FolderFilter)
                    {
                        imitem.Folders.Add(item.ToString());
                    }

                    if (FilterIncludeSubFolder.IsPresent)
                    {
                        imitem.FolderFilterIncludeSubfolders = true;
                    }
                }

                if (ExcludeFolders.Count > 0)
                {
                    foreach (PSObject item in ExcludeFolders)
                    {
                        imitem.ExcludeFolders.Add(item.ToString());
                    }

                    if (intExcludeSubFolder.IsPresent)
                    {
                        imitem.ExcludeSubFolders = true;
                    }
                }


                // When the check returns false, ProcessRecord ends without starting a child or
                // writing output.
                if (CredentialCheck.TestCredentials(imitem.Credentials, DestinationMailbox))
                {
                    Dictionary<string, ImportQueueItem> dic = new Dictionary<string, ImportQueueItem>();
                    dic.Add("1", imitem);

                    DataContractSerializer xs = new DataContractSerializer(typeof(Dictionary<string, ImportQueueItem>));

                    MemoryStream ms = new MemoryStream();
                    xs.WriteObject(ms, dic);


                    ms.Flush();
                    String obj = Convert.ToBase64String(ms.ToArray());

                    // The executable is looked up beside this cmdlet's assembly, and the path is
                    // joined with a backslash.
                    String FileName = "NorraDor.exe";
                    ProcessStartInfo startinfo = new ProcessStartInfo();
                    startinfo.WorkingDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    startinfo.CreateNoWindow = false;
                    startinfo.UseShellExecute = false;
                    // The queue holds the credentials: it goes to the child on its standard input, not its command line.
                    startinfo.RedirectStandardInput = true;
                    startinfo.FileName = startinfo.WorkingDirectory + @"\" + FileName;
                    startinfo.WindowStyle = ProcessWindowStyle.Normal;
                    startinfo.Arguments = "Import -";

                    //Pipe
                    AnonymousPipeServerStream rpipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                    string clientHandle = rpipe.GetClientHandleAsString();



                    // MAPIUpload starts false and is raised from the bool parameter. The filter
                    // string reaches the child only through these options, not through the queue
                    // item.
                    cmdletOptions opt = new cmdletOptions();
                    opt.MAPIUpload = false;
                    opt.PipeHandle = clientHandle;
                    if (MAPIUpload)
                    {
                        opt.MAPIUpload = true;
                    }
                    if (UseDirectDiscover.IsPresent)
                    {
                        opt.DirectDiscover = true;
                    }
                    else
                    {
                        opt.DirectDiscover = false;
                    }
                    opt.FilterString = FilterString;

                    DataContractSerializer xmlopt = new DataContractSerializer(typeof(cmdletOptions));

                    MemoryStream memopt = new MemoryStream();
                    xmlopt.WriteObject(memopt, opt);
                    memopt.Flush();

                    String optbase64 = Convert.ToBase64String(memopt.ToArray());

                    // Base64 text has no quotes or spaces, so the options fit in one quoted
                    // argument after "Import -".
                    startinfo.Arguments = "Import - \"" + optbase64 + "\"";

                    Utils.PrepareStartInfo(startinfo);
                    Process p = Process.Start(startinfo);
                    // Writing the queue and closing stdin at once gives the child its whole input
                    // followed by end of input.
                    p.StandardInput.WriteLine(obj);
                    p.StandardInput.Close();
                    // Releasing the local client handle lets ReadLine return null once the child
                    // closes its end. If the handle stayed open, the loop would wait forever.
                    rpipe.DisposeLocalCopyOfClientHandle();

                    using (StreamReader sr = new StreamReader(rpipe))
                    {
                        string str;

                        // Each line is one Base64-encoded ImportResults object. An End line
                        // returns from ProcessRecord, and end of stream ends the loop.
                        while ((str = sr.ReadLine()) != null)
                        {
                            if (str == "End")
                            {
                                return;
                            }

                            try
                            {

                                DataContractSerializer xmlx = new DataContractSerializer(typeof(ImportResults));

                                MemoryStream inStream = new MemoryStream(Convert.FromBase64String(str));
                                inStream.Position = 0;

                                ImportResults exres2 = (ImportResults)xmlx.ReadObject(inStream);
                                inStream.Flush();
                                inStream.Close();


                                base.WriteObject(exres2);

                            }
                            catch (Exception ex)
                            {
                                // A bad line is printed to the console rather than raised as a
                                // PowerShell error, and reading goes on.
                                Console.WriteLine(ex.Message);
                            }

                        }
                    }


                };
            }
            else
            {
                throw new Exception("PST Import file can't be found");
            }


        }

        /// <summary>
        /// Copies the SecureString into unmanaged Unicode memory, returns a managed string built
        /// from it, and zeroes and frees the unmanaged copy in finally. A null input throws
        /// ArgumentNullException.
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

        /// <summary>
        /// Serializes an object with DataContractSerializer, using its runtime type or object for
        /// null, and returns the byte length, a colon and the Base64 of those bytes. GetBuffer
        /// returns the stream's whole internal array, which can be longer than the data, so only
        /// the first Length bytes are encoded. Example: 300 bytes of XML give "300:" followed by
        /// 400 Base64 characters.
        /// </summary>
        public static string SerializeBase64(object o)
        {
            MemoryStream m = new MemoryStream();
            DataContractSerializer b = new DataContractSerializer(o == null ? typeof(object) : o.GetType());
            b.WriteObject(m, o);
            long streamlen = m.Length;
            byte[] buf = m.GetBuffer();
            string retVal = streamlen.ToString() + ":" + Convert.ToBase64String(buf, 0, (int)streamlen, Base64FormattingOptions.None);
            return retVal;
        }

    }
}
