using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Exchange.WebServices.Autodiscover;
using System.Resources;

namespace NorraDor.cmdlet
{
    class Utils
    {
        /// <summary>
        /// The autodiscover host used when the Office 365 path is chosen in GetExchangeService.
        /// </summary>
        public static String AutoDiscoServerName = "autodiscover-s.outlook.com";

        /// <summary>
        /// Returns a plain managed copy of the password. The unmanaged buffer is zeroed and freed
        /// in finally, even if copying throws.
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
        /// Off Windows, NorraDor.exe runs under Mono: its backslash path becomes a native one and mono starts it.
        /// </summary>
        internal static void PrepareStartInfo(System.Diagnostics.ProcessStartInfo startInfo)
        {
            if (System.IO.Path.DirectorySeparatorChar == '\\') return;
            startInfo.Arguments = "\"" + startInfo.FileName.Replace('\\', '/') + "\" " + startInfo.Arguments;
            startInfo.FileName = "mono";
        }
        #region Folder Methods
        /// <summary>
        /// Walks a backslash path one display name at a time from the root folder. It returns null
        /// when a segment is missing, a segment is empty, or the path resolves to the root itself.
        /// </summary>
        internal static Folder FolderFromPath(ExchangeService esExchangeService,String fpFolderPath, Folder rfRootFolder)
        {
            Console.WriteLine(fpFolderPath);
            Folder ffiFoundFolder;
            // By default the first two split entries are skipped. "\publicfolderroot\a" gives "",
            // "publicfolderroot", "a", so the walk starts at "a".
            int iSkipNum = 2;
            // The literal needs two leading backslashes. "\\publicfolderroot\a" splits to "", "",
            // "publicfolderroot", "a", which is why three entries are skipped here.
            if (fpFolderPath.ToLower().Contains(@"\\publicfolderroot\"))
            {
                iSkipNum = 3;
                rfRootFolder = Folder.Bind(esExchangeService, WellKnownFolderName.PublicFoldersRoot);
            }
            if (fpFolderPath.ToLower().Contains(@"\\non_ipm_subtree\"))
            {
                iSkipNum = 3;
                // The non-IPM subtree is reached through the parent of the supplied root.
                rfRootFolder = Folder.Bind(esExchangeService, rfRootFolder.ParentFolderId);
            }
            ExtendedPropertyDefinition PR_MESSAGE_SIZE_EXTENDED = new ExtendedPropertyDefinition(0x0E08, MapiPropertyType.Long);
            ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            ExtendedPropertyDefinition PR_FOLDER_SOURCE_KEY = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
            String[] SubFolders = fpFolderPath.Split('\\');
            Folder rfResultFolder = rfRootFolder;
            for (int intCounter = iSkipNum; intCounter < SubFolders.Length; intCounter++)
            {
                if (SubFolders[intCounter].Length > 0)
                {
                    // The page size is 1, so only the first match is used. With duplicate display
                    // names, whichever folder the server returns first wins.
                    FolderView fvFolderView = new FolderView(1);
                    PropertySet propSet = new PropertySet(BasePropertySet.FirstClassProperties);
                    propSet.Add(PR_MESSAGE_SIZE_EXTENDED);
                    propSet.Add(PR_FOLDER_PATH);
                    propSet.Add(PR_FOLDER_SOURCE_KEY);
                    fvFolderView.PropertySet = propSet;
                    SearchFilter sfFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, SubFolders[intCounter]);
                    FindFoldersResults ffrResult = esExchangeService.FindFolders(rfResultFolder.Id, sfFilter, fvFolderView);

                    //if we don't return a folder then this path doesn't exist
                    if (ffrResult.TotalCount == 0)
                    {
                        Console.WriteLine("Folder Not Found");
                        rfResultFolder = null;
                        break;
                    }
                    else
                    {
                        rfResultFolder = ffrResult.Folders[0];
                    }
                }
                else
                {
                    Console.WriteLine("Folder Not Found");
                    rfResultFolder = null;
                    break;
                }
            }
            if (rfResultFolder != null)
            {
                // A path whose segments were all skipped leaves the result on the root. That case
                // is reported as not found.
                if (rfRootFolder.Id.UniqueId == rfResultFolder.Id.UniqueId)
                {
                    //This shouldn exist but let's make sure it can't and return null
                    ffiFoundFolder = null;
                }
                else
                {
                    ffiFoundFolder = rfResultFolder;
                }
            }
            else
            {
                //return null
                ffiFoundFolder = null;
            }
            return ffiFoundFolder;
        }
        #endregion
        #region Ews Methods
        /// <summary>
        /// Builds an EWS client targeting Exchange2010_SP2. Any failure is rethrown as a single
        /// Exception whose message includes the original.
        /// </summary>
        internal static ExchangeService GetExchangeService(String unUserName, String pnPassword, String emEmailAddress, Boolean Office365Radio, Boolean Impersonation)
        {
            ExchangeVersion exVersion = ExchangeVersion.Exchange2010_SP2;
            ExchangeService esExchangeService = new ExchangeService(exVersion);
            try
            {
                esExchangeService.Credentials = new NetworkCredential(unUserName, pnPassword);
                esExchangeService.PreAuthenticate = true;
                esExchangeService.KeepAlive = false;
                // The timeout is 300000 ms, which is 5 minutes per request.
                esExchangeService.Timeout = 300000;
                if (Office365Radio == true)
                {
                    AutodiscoverService adService = new AutodiscoverService(exVersion);
                    adService.Url = new System.Uri(" https://" + AutoDiscoServerName + "/autodiscover/autodiscover.svc");
                    adService.Credentials = new NetworkCredential(unUserName, pnPassword);
                    adService.EnableScpLookup = false;
                    adService.RedirectionUrlValidationCallback = adAutoDiscoCallBack;
                    adService.PreAuthenticate = true;
                    adService.KeepAlive = false;
                    // Only ExternalEwsUrl is requested. An empty settings list is treated as a
                    // licensing or autodiscover failure.
                    GetUserSettingsResponse response = adService.GetUserSettings(emEmailAddress, UserSettingName.ExternalEwsUrl);
                    if (response.Settings.Count >= 1)
                    {
                        String externalUrl = (String)response.Settings[UserSettingName.ExternalEwsUrl];
                        esExchangeService.Url = new System.Uri(externalUrl);
                    }
                    else
                    {
                        if (response.ErrorMessage != null)
                        {
                            Console.WriteLine(response.ErrorMessage);
                        }
                        Console.WriteLine("##### Issue detected with Office365 license for the Mailbox being accessed, ensure a full license is assigned to the Mailbox being accessed. Mailboxes that are using Kiosk licenses are not supported.");
                        throw new Exception("AutoDiscover Failed for user " + emEmailAddress + " with username " + unUserName);
                    }
                }
                else
                {
                    esExchangeService.AutodiscoverUrl(emEmailAddress, adAutoDiscoCallBack);
                }

                if (Impersonation == true)
                {
                    //SetImpersonationHeaders
                    ImpersonatedUserId iImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, emEmailAddress);
                    esExchangeService.ImpersonatedUserId = iImpersonatedUserId;
                }
                Console.WriteLine("Connected to CAS Server : " + esExchangeService.Url.ToString());
                // X-AnchorMailbox routes requests to the mailbox named by the address.
                esExchangeService.HttpHeaders.Add("X-AnchorMailbox", emEmailAddress);
            }
            catch (Exception Ex)
            {

                bool unauth = Ex.Message.ToLower().Contains("unauthorized");
                throw new Exception("problems connecting to Exchange Web Services " + Ex.Message);
            }
            return esExchangeService;
        }
        /// <summary>
        /// A redirection is accepted only when its URL uses the https scheme. Every other scheme is
        /// refused.
        /// </summary>
        internal static bool adAutoDiscoCallBack(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }
        #endregion
    }
}
