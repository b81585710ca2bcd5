/*
 * Wraps Exchange remote PowerShell for a mailbox migration tool. It lists mailboxes, archives,
 * accepted domains, folders, public folders and recipients, grants and revokes the admin's
 * FullAccess and impersonation rights, and mail-enables public folders. Most methods build their
 * own WSMan runspace from the admin user name and password, aimed at MainForm.PSServerName or, for
 * on-premises calls, at a given server's /PowerShell endpoint; they run one cmdlet per pipeline
 * and close the runspace before returning. A few methods work on a runspace the caller already
 * opened and leave closing it to the caller. Counters, address caches and the current mailbox plan
 * are written to static MainForm fields that other code reads, and the queue grant methods return
 * the mailboxes they changed so that RemoveAllRights can revoke exactly those. Failures are mostly
 * logged through Utils.DebugLog or shown in a message box, and whatever was gathered so far is
 * returned.
 */
using Microsoft.Exchange.WebServices.Data;
using NorraDor.Custom_Objects;
using NorraDor.Migrator;
using NorraDor.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace NorraDor.RemotePowerShell
{
    using Utils = NorraDor.Utilities.Utils;

    /// <summary>
    /// Holds only static methods and no state of its own. Each method either opens a runspace from
    /// credentials or uses one passed in. Results go back as dictionaries, lists, strings or flags,
    /// while side data lands in static MainForm fields.
    /// </summary>
    internal class RemotePSUtils
    {
        /// <summary>
        /// Opens one runspace through GetRunspace and walks the export queue. On each distinct
        /// ExportMailbox where the admin has no non-deny permission entry yet, it grants FullAccess
        /// without automapping. The return value maps each mailbox this call actually granted,
        /// lowercased, to the time of the grant, and that dictionary is the input RemoveAllRights
        /// expects for cleanup.
        /// </summary>
        internal static Dictionary<string, DateTime> GrantAllRightsExport(string unUserName, string pnPassword, Dictionary<string, ExportQueueItem> expList)
        {
            Runspace runspace = null;
            Dictionary<string, DateTime> rlRightsList = new Dictionary<string, DateTime>();
            try
            {
                // GetRunspace catches its own errors, so a bad connection does not throw here. It
                // shows up later, when the first pipeline is created or invoked.
                runspace = RemotePSUtils.GetRunspace(unUserName, pnPassword);
                foreach (ExportQueueItem value in expList.Values)
                {
                    // Keys are lowercased so that the same mailbox written with a different case
                    // is handled only once.
                    if (!rlRightsList.ContainsKey(value.ExportMailbox.ToLower()))
                    {
                        // This try starts after the duplicate check. A null ExportMailbox
                        // therefore throws in ToLower outside it, and the outer catch ends the
                        // loop for all remaining items. From here on, any error is logged against
                        // this one mailbox and the loop moves on. With a null runspace,
                        // CreatePipeline throws inside this try, so each non-empty mailbox logs an
                        // error and nothing is recorded.
                        try
                        {
                            // An empty address is skipped with no command and no log entry.
                            if (!(value.ExportMailbox == ""))
                            {
                                // Filtering by User returns only the admin's own entries on this
                                // mailbox, so an empty result means the admin has no entry there
                                // at all.
                                Command command = new Command("Get-MailboxPermission");
                                command.Parameters.Add("Identity", value.ExportMailbox);
                                command.Parameters.Add("User", unUserName);
                                Pipeline pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);
                                bool flag = false;
                                foreach (PSObject result in pipeline.Invoke())
                                {
                                    // Any existing entry that is not a deny counts as access
                                    // already present. In that case nothing is added or recorded,
                                    // so RemoveAllRights leaves that access in place.
                                    if (result.Properties["Deny"].Value.ToString() == "False")
                                    {
                                        flag = true;
                                    }
                                }
                                pipeline.Stop();
                                // The grant also runs when the only entries found are deny
                                // entries, because only a non-deny entry sets the flag.
                                if (!flag)
                                {
                                    Utils.DebugLog("Adding permissions for user on Mailbox " + value.ExpMailbox.ToString(), false);
                                    Command command2 = new Command("Add-MailboxPermission");
                                    command2.Parameters.Add("Identity", value.ExportMailbox);
                                    command2.Parameters.Add("User", unUserName);
                                    command2.Parameters.Add("AccessRights", "FullAccess");
                                    // AutoMapping false keeps the mailbox from being added
                                    // automatically to the admin's Outlook profile while the
                                    // migration holds the right.
                                    command2.Parameters.Add("AutoMapping", false);
                                    // A pipeline can be invoked only once, so the add command gets
                                    // a fresh pipeline from the same runspace.
                                    pipeline = runspace.CreatePipeline();
                                    pipeline.Commands.Add(command2);
                                    foreach (PSObject result2 in pipeline.Invoke())
                                    {
                                        // A mailbox is recorded, with the time of the grant, only
                                        // when this call added the right. This list is what
                                        // RemoveAllRights later revokes.
                                        rlRightsList.Add(value.ExportMailbox.ToLower(), DateTime.Now);
                                    }
                                    pipeline.Stop();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message includes the mailbox, so a failed grant can be traced in
                            // the debug log while the remaining queue items are still processed.
                            Utils.DebugLog("Error granting rights on Mailbox " + value.ExportMailbox + " : " + ex.Message, false);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                Utils.DebugLog("Error granting all rights   : " + ex2.Message, false);
            }
            // Cleanup runs after both the normal path and the outer catch, because neither of them
            // rethrows.
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
            // Mailboxes that already had access, were empty, failed, or produced no output from
            // Add-MailboxPermission are absent. Revoking the returned keys therefore touches only
            // grants made in this call.
            return rlRightsList;
        }

        /// <summary>
        /// Does the same work as GrantAllRightsExport for the import queue. Each item is identified
        /// by its PrimarySMTPAddress instead of an export mailbox, and the returned dictionary
        /// feeds RemoveAllRights in the same way.
        /// </summary>
        internal static Dictionary<string, DateTime> GrantAllRightsImport(string unUserName, string pnPassword, Dictionary<string, ImportQueueItem> impList)
        {
            Runspace runspace = null;
            Dictionary<string, DateTime> rlRightsList = new Dictionary<string, DateTime>();
            try
            {
                runspace = RemotePSUtils.GetRunspace(unUserName, pnPassword);
                foreach (ImportQueueItem value in impList.Values)
                {
                    if (!rlRightsList.ContainsKey(value.PrimarySMTPAddress.ToLower()))
                    {
                        // As on the export path, a null PrimarySMTPAddress fails in ToLower before
                        // this try and stops the remaining items through the outer catch. Errors
                        // after this point stay with the current item.
                        try
                        {
                            if (!(value.PrimarySMTPAddress == ""))
                            {
                                // Only the admin's own entries are requested, so an empty result,
                                // or one holding only deny entries, leads to a grant below.
                                Command command = new Command("Get-MailboxPermission");
                                command.Parameters.Add("Identity", value.PrimarySMTPAddress);
                                command.Parameters.Add("User", unUserName);
                                Pipeline pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);
                                bool flag = false;
                                foreach (PSObject result in pipeline.Invoke())
                                {
                                    if (result.Properties["Deny"].Value.ToString() == "False")
                                    {
                                        flag = true;
                                    }
                                }
                                pipeline.Stop();
                                if (!flag)
                                {
                                    // The address is passed to the cmdlet unchanged, while the key
                                    // recorded on success is its lowercased form.
                                    Utils.DebugLog("Adding permissions for user on Mailbox " + value.PrimarySMTPAddress, false);
                                    Command command2 = new Command("Add-MailboxPermission");
                                    command2.Parameters.Add("Identity", value.PrimarySMTPAddress);
                                    command2.Parameters.Add("User", unUserName);
                                    command2.Parameters.Add("AccessRights", "FullAccess");
                                    command2.Parameters.Add("AutoMapping", false);
                                    pipeline = runspace.CreatePipeline();
                                    pipeline.Commands.Add(command2);
                                    foreach (PSObject result2 in pipeline.Invoke())
                                    {
                                        // Same rule as the export path: only grants made here are
                                        // recorded, keyed by the lowercased primary address.
                                        rlRightsList.Add(value.PrimarySMTPAddress.ToLower(), DateTime.Now);
                                    }
                                    pipeline.Stop();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.DebugLog("Error granting rights on Mailbox " + value.PrimarySMTPAddress + " : " + ex.Message, false);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Reached only for failures outside the per-item try, such as a null address or a
                // problem while iterating the queue.
                Utils.DebugLog("Error granting all rights   : " + ex2.Message, false);
            }
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
            return rlRightsList;
        }

        /// <summary>
        /// Revokes the admin's FullAccess on every key of a dictionary built by
        /// GrantAllRightsExport or GrantAllRightsImport, using one shared runspace. An empty
        /// dictionary opens and closes a runspace without running any command. No result is
        /// returned, and a failed revoke is not reported.
        /// </summary>
        internal static void RemoveAllRights(string unUserName, string pnPassword, Dictionary<string, DateTime> rlRightsList)
        {
            Runspace runspace = null;
            try
            {
                // When GetRunspace returns null, CreatePipeline throws inside the per-mailbox try
                // below, so every removal is skipped without a log entry.
                runspace = RemotePSUtils.GetRunspace(unUserName, pnPassword);
                // Each removal is tried on its own, and a failure for one mailbox is ignored so
                // that the others are still processed.
                foreach (string current in rlRightsList.Keys)
                {
                    try
                    {
                        Command command = new Command("Remove-MailboxPermission");
                        // The key is the lowercased address stored by the grant methods, and it is
                        // passed as the identity as it stands.
                        command.Parameters.Add("Identity", current);
                        command.Parameters.Add("User", unUserName);
                        command.Parameters.Add("AccessRights", "FullAccess");
                        // Confirm set to false keeps the cmdlet from stopping to ask for
                        // confirmation on each mailbox.
                        command.Parameters.Add("Confirm", false);
                        Pipeline pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command);
                        // The output is enumerated and discarded, because only the permission
                        // change matters.
                        foreach (PSObject pSObject in pipeline.Invoke())
                        {
                        }
                        pipeline.Stop();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-mailbox loop reach this log line.
                Utils.DebugLog("Error removing all rights   : " + ex.Message, false);
            }
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
        }

        /// <summary>
        /// Connects to MainForm.PSServerName and returns every mailbox matching the optional
        /// filter, keyed by ExchangeGuid, optionally including soft-deleted ones. It warns when the
        /// admin account has no mailbox of its own. With ShowSizes it adds mailbox and archive
        /// sizes in megabytes and the latest logon time seen. It also reads the mailbox plan into
        /// MainForm.CurrentMailboxPlan. Any failure is shown in a message box, and the entries
        /// gathered so far are still returned.
        /// </summary>
        internal static Dictionary<string, GMMailbox> GetMailboxesOffice365(string unUserName, string pnPassword, bool ShowSizes, bool SoftDeleted, string FilterString)
        {
            // The count is reset before connecting, so a call that fails early leaves MailboxCount
            // at zero rather than at a value from an earlier listing.
            MainForm.MailboxCount = 0;
            Dictionary<string, GMMailbox> dictionary = new Dictionary<string, GMMailbox>();
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every other HTTPS connection the process makes afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character. An empty password yields an empty SecureString.
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    // Only transport exceptions are turned into messages, mapped the same way as
                    // in GetRunspace. Any other exception from Open is dropped here. The unopened
                    // runspace then fails on its first Invoke, and that failure lands in the outer
                    // catch and its message box.
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                // The admin's user name doubles as the mailbox identity for this check.
                Command command = new Command("Get-Mailbox");
                command.Parameters.Add("Identity", unUserName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                // No mailbox was found for the admin account itself. The user is warned: choosing
                // Cancel carries on with the listing, and any other choice aborts it silently
                // through the "NonMailbox" message.
                if (pipeline.Invoke().Count == 0)
                {
                    string coment = Utils.Messages.NoOffice365Mailbox();
                    Forms.GenericWarning genericWarning = new Forms.GenericWarning("Non Mailbox Account being used", 200, 1000, coment, true, true);
                    if (genericWarning.ShowDialog() != DialogResult.Cancel)
                    {
                        // The runspace is closed here before throwing, because the outer catch
                        // only decides whether to show a message.
                        runspace.Close();
                        runspace.Dispose();
                        throw new Exception("NonMailbox");
                    }
                }
                command = new Command("Get-Mailbox");
                // ResultSize Unlimited lifts the cmdlet's default cap on returned objects, so
                // large organisations are listed completely.
                command.Parameters.Add("ResultSize", "Unlimited");
                // An empty FilterString means no filter. Any other text is passed to the cmdlet's
                // Filter parameter as it stands.
                if (FilterString != "")
                {
                    command.Parameters.Add("Filter", FilterString);
                }
                if (SoftDeleted)
                {
                    // A switch is passed through Command.Parameters as a SwitchParameter set to
                    // true.
                    SwitchParameter value2 = new SwitchParameter(true);
                    command.Parameters.Add("SoftDeleted", value2);
                }
                pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    // A fresh GMMailbox is built for each returned row. A failure in the outer try
                    // below skips the row, so the listing continues with the next mailbox.
                    GMMailbox gMMailbox = new GMMailbox();
                    try
                    {
                        if (pSObject.Properties["ArchiveStatus"].Value.ToString() != "None")
                        {
                            // Maps ArchiveGuid to ExchangeGuid so that the archive statistics
                            // further down, which carry the archive's guid, can be routed back to
                            // the owning mailbox. A duplicate ArchiveGuid throws here, and the
                            // inner catch then skips this mailbox entirely.
                            dictionary2.Add(pSObject.Properties["ArchiveGuid"].Value.ToString(), pSObject.Properties["ExchangeGuid"].Value.ToString());
                        }
                        // Only UserMailbox recipients are counted. Mailboxes with other
                        // RecipientTypeDetails values are still listed but do not raise
                        // MailboxCount.
                        if (pSObject.Properties["RecipientTypeDetails"].Value != null && pSObject.Properties["RecipientTypeDetails"].Value.ToString() == "UserMailbox")
                        {
                            MainForm.MailboxCount++;
                        }
                        // A null DisplayName or PrimarySmtpAddress throws before the Add below, so
                        // such a mailbox is left out of the result entirely. A duplicate
                        // ExchangeGuid is dropped the same way.
                        gMMailbox.DisplayName = pSObject.Properties["DisplayName"].Value.ToString();
                        gMMailbox.PrimarySMTPAddress = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                        // The mailbox is added to the result before its optional properties are
                        // read. A failure in the nested try below therefore leaves an entry with
                        // only the name and address filled in.
                        dictionary.Add(pSObject.Properties["ExchangeGuid"].Value.ToString(), gMMailbox);
                        try
                        {
                            // The cast throws if the property is null or not a bool. That ends the
                            // optional block, while the entry already added stays in place.
                            bool hidden = (bool)pSObject.Properties["HiddenFromAddressListsEnabled"].Value;
                            gMMailbox.Hidden = hidden;
                            // The address list arrives as a PSObject wrapping an ArrayList. A
                            // different underlying type makes the cast throw, which also ends the
                            // optional block for this mailbox.
                            ArrayList arrayList = (ArrayList)((PSObject)pSObject.Properties["Emailaddresses"].Value).BaseObject;
                            foreach (string text3 in arrayList)
                            {
                                // The check is case-insensitive and uses Contains, so both "SMTP:"
                                // (primary) and "smtp:" (secondary) entries match. When several
                                // addresses match, the last one wins.
                                if (text3.ToString().ToLower().Contains("smtp:") && text3.ToString().ToLower().Contains(".onmicrosoft.com"))
                                {
                                    gMMailbox.OnMicrosoftAddress = text3.ToString();
                                }
                            }
                            // The same cast rule applies to ProtocolSettings. MAPIEnabled is only
                            // ever set to false here, so mailboxes without the marker keep the
                            // value they had when the object was created.
                            arrayList = (ArrayList)((PSObject)pSObject.Properties["ProtocolSettings"].Value).BaseObject;
                            foreach (object obj in arrayList)
                            {
                                // A protocol setting containing "MAPI§0§0" marks MAPI as disabled
                                // for the mailbox.
                                if (((string)obj).Contains("MAPI§0§0"))
                                {
                                    gMMailbox.MAPIEnabled = false;
                                }
                            }
                            if (pSObject.Properties["ArchiveDatabase"].Value != null && pSObject.Properties["ArchiveDatabase"].Value != (object)"")
                            {
                                // ArchiveEnabled is only ever set to true here. A mailbox whose
                                // ArchiveDatabase is null keeps its initial value.
                                gMMailbox.ArchiveEnabled = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        continue;
                    }
                    catch
                    {
                        continue;
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                // The permission-cmdlet check runs only when exactly one mailbox came back, which
                // is typically just the admin's own mailbox.
                if (dictionary.Count == 1)
                {
                    // The check may show a modal warning, but its return value is not used here.
                    RemotePSUtils.CheckPermissionsCmdlets(runspace);
                }
                // Sizes come from a second remote pipeline that feeds each mailbox matching the
                // same filter into Get-MailboxStatistics. The listing above has already filled the
                // dictionary the rows are matched against.
                if (ShowSizes)
                {
                    Command command2 = new Command("Get-Mailbox");
                    command2.Parameters.Add("ResultSize", "Unlimited");
                    if (FilterString != "")
                    {
                        command2.Parameters.Add("Filter", FilterString);
                    }
                    Pipeline pipeline2 = runspace.CreatePipeline();
                    Command command3 = new Command("Get-MailboxStatistics");
                    pipeline2.Commands.Add(command2);
                    pipeline2.Commands.Add(command3);
                    foreach (PSObject pSObject2 in pipeline2.Invoke())
                    {
                        // Statistics rows are matched to mailboxes by MailboxGuid, which is looked
                        // up in the ExchangeGuid-keyed dictionary. This lookup sits outside the
                        // inner try, so an unknown guid throws KeyNotFoundException. That
                        // exception ends the whole listing through the outer catch.
                        GMMailbox gMMailbox2 = dictionary[pSObject2.Properties["MailboxGuid"].Value.ToString()];
                        try
                        {
                            string input = pSObject2.Properties["TotalItemSize"].Value.ToString();
                            string pattern = "(?=\\().*(?=bytes)";
                            // TotalItemSize text looks like "1.5 GB (1,610,612,736 bytes)". The
                            // lookaheads make the match start at "(" and stop just before "bytes".
                            // Stripping "(" and "," leaves "1610612736 ", and long.Parse accepts
                            // the trailing space. Dividing by 1048576 gives 1536 MB, and the
                            // integer division truncates any partial megabyte.
                            long num = long.Parse(Regex.Matches(input, pattern)[0].Value.Replace("(", "").Replace(",", ""));
                            gMMailbox2.MailboxSize = num / 1048576L;
                            // A mailbox that never logged on has no usable LastLogonTime, so the
                            // cast throws and is caught. Its size has already been stored by then.
                            // MainForm.LastLogonUser keeps the latest logon seen across all
                            // mailboxes processed so far.
                            DateTime dateTime = (DateTime)pSObject2.Properties["LastLogonTime"].Value;
                            if (MainForm.LastLogonUser < dateTime)
                            {
                                MainForm.LastLogonUser = dateTime;
                            }
                        }
                        catch
                        {
                        }
                    }
                    pipeline2.Stop();
                    pipeline2.Dispose();
                    // Archive sizes are read only when ShowSizes is set. Get-Mailbox with Archive
                    // lists mailboxes that have an archive, and these are piped into archive
                    // statistics. Any failure of this whole pass is ignored, so mailbox sizes
                    // gathered above are kept.
                    try
                    {
                        Command command4 = new Command("Get-Mailbox");
                        SwitchParameter value3 = new SwitchParameter(true);
                        if (FilterString != "")
                        {
                            command4.Parameters.Add("Filter", FilterString);
                        }
                        command4.Parameters.Add("Archive", value3);
                        Pipeline pipeline3 = runspace.CreatePipeline();
                        Command command5 = new Command("Get-MailboxStatistics");
                        // The same SwitchParameter value is reused for both commands, which is
                        // enough because a switch carries only its on state.
                        command5.Parameters.Add("Archive", value3);
                        pipeline3.Commands.Add(command4);
                        pipeline3.Commands.Add(command5);
                        foreach (PSObject pSObject3 in pipeline3.Invoke())
                        {
                            try
                            {
                                // Archive statistics report the ArchiveGuid, so the lookup goes
                                // through the archive-to-mailbox map first. A row with no mapping
                                // throws, and only that row is skipped.
                                GMMailbox gMMailbox3 = dictionary[dictionary2[pSObject3.Properties["MailboxGuid"].Value.ToString()]];
                                string input2 = pSObject3.Properties["TotalItemSize"].Value.ToString();
                                string pattern2 = "(?=\\().*(?=bytes)";
                                long num = long.Parse(Regex.Matches(input2, pattern2)[0].Value.Replace("(", "").Replace(",", ""));
                                gMMailbox3.ArchiveSize = num / 1048576L;
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    // A failure to read the plan is ignored, and CurrentMailboxPlan then keeps its
                    // previous value.
                    MainForm.CurrentMailboxPlan = RemotePSUtils.GetMailboxPlan(runspace);
                }
                catch (Exception)
                {
                }
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                // Forces a full collection after the runspace and pipeline references are dropped.
                // The other connection methods in this class end the same way.
                GC.Collect();
            }
            catch (Exception ex2)
            {
                // The "NonMailbox" abort has already been shown to the user through the dialog, so
                // it is not reported a second time.
                if (!(ex2.Message == "NonMailbox"))
                {
                    // A failure anywhere above still returns the dictionary as filled so far, so
                    // callers can receive a partial listing without sizes.
                    MessageBox.Show(ex2.Message);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Connects to an on-premises server's /PowerShell endpoint with Basic authentication and
        /// lists every mailbox by ExchangeGuid, with display name, primary address and size in
        /// megabytes. Unlike the hosted listing it sets no counters, reads no archives and no plan.
        /// Any failure is reported as a destination-mailbox problem in a message box, and the
        /// partial dictionary is returned.
        /// </summary>
        internal static Dictionary<string, GMMailbox> GetMailboxesOnPrem(string unUserName, string pnPassword, string snServerName)
        {
            Dictionary<string, GMMailbox> dictionary = new Dictionary<string, GMMailbox>();
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + snServerName + "/PowerShell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    NoEncryption = false,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                // No filter is applied here, so every mailbox on the server is listed.
                Command command = new Command("Get-Mailbox");
                command.Parameters.Add("ResultSize", "Unlimited");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    GMMailbox gMMailbox = new GMMailbox();
                    try
                    {
                        // A row with a null name or address, or with a duplicate ExchangeGuid, is
                        // skipped silently.
                        gMMailbox.DisplayName = pSObject.Properties["DisplayName"].Value.ToString();
                        gMMailbox.PrimarySMTPAddress = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                        dictionary.Add(pSObject.Properties["ExchangeGuid"].Value.ToString(), gMMailbox);
                    }
                    catch
                    {
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                // Statistics are read in one remote pipeline, matched back by MailboxGuid and
                // stored in megabytes using the same "(n bytes)" extraction as the hosted listing.
                Command command2 = new Command("Get-Mailbox");
                command2.Parameters.Add("ResultSize", "Unlimited");
                Pipeline pipeline2 = runspace.CreatePipeline();
                Command command3 = new Command("Get-MailboxStatistics");
                pipeline2.Commands.Add(command2);
                pipeline2.Commands.Add(command3);
                foreach (PSObject pSObject2 in pipeline2.Invoke())
                {
                    // This lookup sits outside the inner try. A statistics row whose MailboxGuid
                    // was not listed above throws KeyNotFoundException, which ends the size pass
                    // through the outer catch and its message box.
                    GMMailbox gMMailbox2 = dictionary[pSObject2.Properties["MailboxGuid"].Value.ToString()];
                    try
                    {
                        string input = pSObject2.Properties["TotalItemSize"].Value.ToString();
                        string pattern = "(?=\\().*(?=bytes)";
                        long num = long.Parse(Regex.Matches(input, pattern)[0].Value.Replace("(", "").Replace(",", ""));
                        gMMailbox2.MailboxSize = num / 1048576L;
                    }
                    catch
                    {
                    }
                }
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting destination mailboxes " + ex2.Message);
            }
            return dictionary;
        }

        /// <summary>
        /// Lists, from an on-premises server, the mailboxes that have an archive, returning only
        /// display names and primary addresses. A list is used rather than a keyed dictionary, so
        /// no ExchangeGuid is kept and repeated rows are not rejected. Failures are shown in a
        /// message box, and the partial list is returned.
        /// </summary>
        internal static List<GMMailbox> GetArchivesOnPrem(string unUserName, string pnPassword, string snServerName)
        {
            List<GMMailbox> list = new List<GMMailbox>();
            try
            {
                // This method does not set ServicePointManager.SecurityProtocol, so the
                // process-wide value left by earlier calls applies to this connection.
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + snServerName + "/PowerShell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    NoEncryption = false,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                SwitchParameter value2 = new SwitchParameter(true);
                Command command = new Command("Get-Mailbox");
                command.Parameters.Add("ResultSize", "Unlimited");
                // The Archive switch restricts Get-Mailbox to mailboxes that have an archive.
                command.Parameters.Add("Archive", value2);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    GMMailbox gMMailbox = new GMMailbox();
                    try
                    {
                        gMMailbox.DisplayName = pSObject.Properties["DisplayName"].Value.ToString();
                        gMMailbox.PrimarySMTPAddress = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                        list.Add(gMMailbox);
                    }
                    catch
                    {
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting destination mailboxes " + ex2.Message);
            }
            return list;
        }

        /// <summary>
        /// Asks an on-premises server which Autodiscover URI its client access servers publish
        /// internally and returns it. The result is "" when no server reports a value or the
        /// connection fails. Failures are shown in a message box.
        /// </summary>
        internal static string GetAutodiscoverURL(string unUserName, string pnPassword, string snServerName)
        {
            Runspace runspace = null;
            // The empty string stays the result when nothing is found or an error occurs, so
            // callers must treat "" as not found.
            string result = "";
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                // Unlike the other connections, this one uses plain http with Kerberos, so it
                // depends on domain-joined credentials.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("http://" + snServerName + "/PowerShell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Kerberos,
                    NoEncryption = false,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                // Get-ClientAccessServer returns one object per client access server in the
                // organisation, each carrying its internal Autodiscover URI.
                Command command = new Command("Get-ClientAccessServer");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    try
                    {
                        // With several client access servers, the last URI read is returned. A
                        // server without one is skipped.
                        result = pSObject.Properties["AutoDiscoverServiceInternalUri"].Value.ToString();
                    }
                    catch
                    {
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting WebServicesVirtualDirectory " + ex2.Message);
                // The success path closes the runspace above. This branch closes it only when an
                // exception was raised after it was created.
                if (runspace != null)
                {
                    runspace.Close();
                    runspace.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Prepares one hosted mailbox for migration with the admin account. It checks that EWS and
        /// MAPI are on, makes sure the admin holds FullAccess without automapping, and can assign
        /// ApplicationImpersonation. It then runs a MAPI connectivity test, optionally on the
        /// archive, waiting five minutes when the mailbox looks uninitialised. It returns true only
        /// when this call made a fresh grant. EWS and MAPI problems and a missing archive are
        /// thrown to the caller, and other failures are logged.
        /// </summary>
        internal static bool GrantFullAccessOffice365(string unUserName, string pnPassword, string mbMailbox, bool Archive, bool CheckImpersonation)
        {
            bool result = false;
            // Records the missing-archive case so it can be thrown after the try, once normal
            // cleanup of the runspace has already happened.
            bool flag = false;
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Utils.DebugLog("Check to ensure EWS and MAPI are enabled", false);
                // Get-CASMailbox exposes the per-mailbox protocol switches that an EWS-based copy
                // depends on.
                Command command = new Command("Get-CASMailbox");
                command.Parameters.Add("Identity", mbMailbox);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                // When no CAS mailbox row comes back, the EWS and MAPI checks are skipped and the
                // method carries on to the permission steps.
                Collection<PSObject> collection = pipeline.Invoke();
                foreach (PSObject pSObject in collection)
                {
                    // An EWS or MAPI check that is off aborts the whole grant. The outer catch
                    // rethrows these as typed exceptions, while every other failure is only
                    // logged.
                    bool flag2 = (bool)pSObject.Properties["EwsEnabled"].Value;
                    bool flag3 = (bool)pSObject.Properties["MAPIEnabled"].Value;
                    Utils.DebugLog("CAS Mailbox EWS setting : " + flag2, false);
                    Utils.DebugLog("CAS Mailbox MAPI setting : " + flag3, false);
                    // EWS is checked before MAPI, so a mailbox with both turned off is reported as
                    // an EWS problem.
                    if (!flag2)
                    {
                        throw new EWSNotEnabledException("EWS not enabled");
                    }
                    if (!flag3)
                    {
                        throw new MAPINotEnabledException("MAPI not enabled");
                    }
                }
                Command command2 = new Command("Get-MailboxPermission");
                command2.Parameters.Add("Identity", mbMailbox);
                command2.Parameters.Add("User", unUserName);
                pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command2);
                collection = pipeline.Invoke();
                // Set when any non-deny entry exists, which suppresses the fresh grant below and
                // leaves the result false.
                bool flag4 = false;
                foreach (PSObject pSObject2 in collection)
                {
                    // When a non-deny entry already exists, Add-MailboxPermission is still run
                    // again to refresh it. In that case the result stays false, because only a
                    // fresh grant sets it true.
                    if (pSObject2.Properties["Deny"].Value.ToString() == "False")
                    {
                        Utils.DebugLog("User has rights", false);
                        flag4 = true;
                        Utils.DebugLog("refresh permissions for user", false);
                        // The refresh runs once for each non-deny entry returned, so several
                        // entries lead to several identical add calls.
                        Command command3 = new Command("Add-MailboxPermission");
                        command3.Parameters.Add("Identity", mbMailbox);
                        command3.Parameters.Add("User", unUserName);
                        command3.Parameters.Add("AccessRights", "FullAccess");
                        command3.Parameters.Add("AutoMapping", false);
                        pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command3);
                        collection = pipeline.Invoke();
                        pipeline.Stop();
                    }
                }
                pipeline.Stop();
                // With no usable entry, FullAccess is added without automapping. Any returned row
                // marks the grant as made, and that makes the method return true.
                if (!flag4)
                {
                    Utils.DebugLog("Adding permissions for user", false);
                    Command command4 = new Command("Add-MailboxPermission");
                    command4.Parameters.Add("Identity", mbMailbox);
                    command4.Parameters.Add("User", unUserName);
                    command4.Parameters.Add("AccessRights", "FullAccess");
                    command4.Parameters.Add("AutoMapping", false);
                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(command4);
                    collection = pipeline.Invoke();
                    foreach (PSObject pSObject3 in collection)
                    {
                        result = true;
                    }
                    pipeline.Stop();
                }
                // Impersonation failures are only logged, so the connectivity test below still
                // runs when the role could not be assigned.
                if (CheckImpersonation)
                {
                    try
                    {
                        bool flag5 = false;
                        Command command5 = new Command("Get-ManagementRoleAssignment");
                        command5.Parameters.Add("RoleAssignee", unUserName);
                        command5.Parameters.Add("Role", "ApplicationImpersonation");
                        pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command5);
                        collection = pipeline.Invoke();
                        foreach (PSObject pSObject4 in collection)
                        {
                            // Only a Regular assignment counts as already holding the role.
                            // Delegating assignments alone still lead to a new assignment below.
                            if (pSObject4.Properties["RoleAssignmentDelegationType"].Value.ToString() == "Regular")
                            {
                                flag5 = true;
                            }
                        }
                        pipeline.Stop();
                        if (!flag5)
                        {
                            // Uses the same two-step sequence as AddPublicFolderPermissions:
                            // customization first, then the ApplicationImpersonation assignment
                            // for the admin.
                            Command command6 = new Command("Enable-OrganizationCustomization");
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command6);
                            collection = pipeline.Invoke();
                            pipeline.Stop();
                            Command command7 = new Command("New-ManagementRoleAssignment");
                            command7.Parameters.Add("Role", "ApplicationImpersonation");
                            command7.Parameters.Add("User", unUserName);
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command7);
                            collection = pipeline.Invoke();
                            foreach (PSObject psobject in collection)
                            {
                                Utils.DebugLog("Impersonation rights granted", false);
                            }
                            pipeline.Stop();
                        }
                    }
                    catch (Exception ex2)
                    {
                        Utils.DebugLog("Problem granting impersonation rights " + ex2.Message, false);
                    }
                }
                pipeline = runspace.CreatePipeline();
                Command command8 = new Command("Test-MAPIConnectivity");
                command8.Parameters.Add("Identity", mbMailbox);
                // With Archive set, the connectivity test targets the archive mailbox instead of
                // the primary one.
                if (Archive)
                {
                    SwitchParameter value2 = new SwitchParameter(true);
                    command8.Parameters.Add("Archive", value2);
                }
                pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command8);
                collection = pipeline.Invoke();
                // Exactly one error from the connectivity test is treated as a failed test. If
                // that error does not say the archive is missing, the method waits 300000 ms (5
                // minutes) and runs the test once more.
                if (pipeline.Error.Count == 1)
                {
                    // Read gives the one error, wrapped in a PSObject when it comes from a remote runspace.
                    object errorObject = pipeline.Error.Read();
                    ErrorRecord errorRecord = (errorObject is PSObject ? ((PSObject)errorObject).BaseObject : errorObject) as ErrorRecord;
                    if (errorRecord != null)
                    {
                        Utils.DebugLog(errorRecord.Exception.Message, false);
                        // The archive case is recognised only by this text inside the error
                        // message. Any other error, or an error record that is not an ErrorRecord,
                        // goes to the wait-and-retry path.
                        if (errorRecord.Exception.Message.Contains("Archive Mailbox is not enabled"))
                        {
                            // A missing archive is remembered and raised only after cleanup,
                            // as "Archive Mailbox not enabled".
                            flag = true;
                        }
                    }
                    if (!flag)
                    {
                        Utils.DebugLog("Connectivity Test failed Mailbox may not be initialized delay 5 minutes", false);
                        // Sleeping blocks the calling thread for the full 300000 ms before the
                        // single retry.
                        Thread.Sleep(300000);
                        pipeline.Stop();
                        pipeline = runspace.CreatePipeline();
                        // The same command object is run again in a new pipeline. The outcome of
                        // the retry is not checked, and the method continues to cleanup either
                        // way.
                        pipeline.Commands.Add(command8);
                        collection = pipeline.Invoke();
                    }
                }
                else
                {
                    // Reached with zero errors or with more than one. The result rows are then
                    // inspected instead of the error stream.
                    bool flag6 = false;
                    string text3 = "";
                    foreach (PSObject pSObject5 in collection)
                    {
                        // The text is reset for each row, so the log line below shows only the
                        // last row's result and error. For example, Result "Failure" with a
                        // 250-character error becomes "Failure : " followed by the first 100
                        // characters of that error.
                        text3 = pSObject5.Properties["Result"].Value.ToString();
                        // A non-Success result that has a non-trivial error text triggers the
                        // 5-minute wait before statistics are read.
                        if (pSObject5.Properties["Result"].Value.ToString() != "Success" && pSObject5.Properties["Error"].Value != null && pSObject5.Properties["Error"].Value.ToString().Length > 1)
                        {
                            flag6 = true;
                        }
                        try
                        {
                            if (pSObject5.Properties["Error"].Value != null)
                            {
                                // Error text is cut to its first 100 characters for the log line.
                                if (pSObject5.Properties["Error"].Value.ToString().Length > 100)
                                {
                                    text3 = text3 + " : " + pSObject5.Properties["Error"].Value.ToString().Substring(0, 100);
                                }
                                else
                                {
                                    text3 = text3 + " : " + pSObject5.Properties["Error"].Value.ToString();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Waits once when any row failed with error text. No retry of the test
                    // follows. Reading statistics comes next either way.
                    if (flag6)
                    {
                        Utils.DebugLog("Connectivity Test failed Mailbox may not be initialized delay 5 minutes : Reponse - " + text3, false);
                        Thread.Sleep(300000);
                    }
                    // Reading statistics after the test gives the mailbox a chance to finish
                    // initialising. The output is not used.
                    Command command9 = new Command("Get-MailboxStatistics");
                    command9.Parameters.Add("Identity", mbMailbox);
                    if (Archive)
                    {
                        SwitchParameter value2 = new SwitchParameter(true);
                        command9.Parameters.Add("Archive", value2);
                    }
                    pipeline.Stop();
                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(command9);
                    collection = pipeline.Invoke();
                }
                // Closing here, inside the try, means a missing archive still leaves the runspace
                // closed before the deferred exception below is thrown.
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex3)
            {
                // EWS and MAPI failures are rethrown as new exceptions of the same types with "on
                // Mailbox" messages, so callers can tell them apart from the logged generic
                // failures.
                if (ex3 is EWSNotEnabledException || ex3 is MAPINotEnabledException)
                {
                    if (ex3 is EWSNotEnabledException)
                    {
                        throw new EWSNotEnabledException("EWS not enabled on Mailbox");
                    }
                    if (ex3 is MAPINotEnabledException)
                    {
                        throw new MAPINotEnabledException("MAPI not enabled on Mailbox");
                    }
                }
                else
                {
                    // If the grant had already succeeded and a later step failed, result is still
                    // true when the method returns.
                    Utils.DebugLog("Problem adding permissions " + ex3.Message, false);
                    if (runspace != null)
                    {
                        try
                        {
                            runspace.Close();
                        }
                        catch
                        {
                        }
                        runspace.Dispose();
                    }
                }
            }
            // The deferred archive error is thrown even when a later step failed and was logged,
            // because the flag is checked outside the try.
            if (flag)
            {
                throw new Exception("Archive Mailbox not enabled");
            }
            // False means either that the admin already had access, that the add returned no rows,
            // or that the failure happened before the grant.
            return result;
        }

        /// <summary>
        /// Revokes the admin's FullAccess on one hosted mailbox through its own runspace. Errors
        /// are only logged, so the caller cannot tell whether the revoke succeeded.
        /// </summary>
        internal static void RemoveFullAccessOffice365(string unUserName, string pnPassword, string mbMailbox)
        {
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Remove-MailboxPermission");
                command.Parameters.Add("Identity", mbMailbox);
                command.Parameters.Add("User", unUserName);
                command.Parameters.Add("AccessRights", "FullAccess");
                command.Parameters.Add("Confirm", false);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                // The output is enumerated and discarded, because only the removal matters.
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                // On failure the runspace is closed here if it was created. On success it was
                // already closed above.
                Utils.DebugLog("Problem removing permissions " + ex2.Message, false);
                if (runspace != null)
                {
                    runspace.Close();
                    runspace.Dispose();
                }
            }
        }

        /// <summary>
        /// On-premises counterpart of the hosted grant. It checks for an existing non-deny entry
        /// and adds FullAccess only when none exists, with no EWS or MAPI check, no refresh and no
        /// connectivity test. It returns true only when the add returned rows, and failures are
        /// logged and give false.
        /// </summary>
        internal static bool GrantFullAccessOnPrem(string unUserName, string pnPassword, string mbMailbox, string snServerName)
        {
            bool result = false;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                // Unlike the other on-premises listings, this connection does not set
                // NoEncryption, so the connection info's default applies.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + snServerName + "/PowerShell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-MailboxPermission");
                command.Parameters.Add("Identity", mbMailbox);
                command.Parameters.Add("User", unUserName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> collection = pipeline.Invoke();
                bool flag = false;
                foreach (PSObject pSObject in collection)
                {
                    // Any non-deny entry for the admin counts as existing access. Deny entries
                    // alone still lead to a grant.
                    if (pSObject.Properties["Deny"].Value.ToString() == "False")
                    {
                        Utils.DebugLog("User has rights", false);
                        flag = true;
                    }
                }
                pipeline.Stop();
                if (!flag)
                {
                    Utils.DebugLog("Adding permissions for user", false);
                    Command command2 = new Command("Add-MailboxPermission");
                    command2.Parameters.Add("Identity", mbMailbox);
                    command2.Parameters.Add("User", unUserName);
                    command2.Parameters.Add("AccessRights", "FullAccess");
                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(command2);
                    collection = pipeline.Invoke();
                    foreach (PSObject pSObject2 in collection)
                    {
                        // Any row returned by the add marks the grant as made.
                        result = true;
                    }
                    pipeline.Stop();
                }
                // On-premises grants do not pass AutoMapping, so the server default applies there.
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                Utils.DebugLog("Problem adding permissions " + ex2.Message, false);
            }
            return result;
        }

        /// <summary>
        /// Revokes the admin's FullAccess on one mailbox on an on-premises server, with
        /// confirmation suppressed. Errors go only to the debug log.
        /// </summary>
        internal static void RemoveFullAccessOnPrem(string unUserName, string pnPassword, string mbMailbox, string snServerName)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + snServerName + "/PowerShell"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Remove-MailboxPermission");
                command.Parameters.Add("Identity", mbMailbox);
                command.Parameters.Add("User", unUserName);
                command.Parameters.Add("AccessRights", "FullAccess");
                command.Parameters.Add("Confirm", false);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                Utils.DebugLog("Problem adding permissions " + ex2.Message, false);
            }
        }

        /// <summary>
        /// Restores a deleted cloud user with the MSOnline module in a local runspace. It signs in
        /// with Connect-MsolService, then calls Restore-MsolUser with proxy conflicts reconciled
        /// and the user principal name given a "Restored-" prefix. It returns true when no error
        /// records were written.
        /// </summary>
        internal static bool RecoverMailbox(string unUserName, string pnPassword, string mbMailbox)
        {
            bool flag = false;
            // A default session state is used, and MSOnline is imported into it, so the module's
            // cmdlets resolve when the runspace opens.
            InitialSessionState initialSessionState = InitialSessionState.CreateDefault();
            // This runs in a local runspace and depends on the MSOnline module being installed on
            // this machine.
            initialSessionState.ImportPSModule(new string[]
            {
                "MSOnline"
            });
            using (Runspace runspace = RunspaceFactory.CreateRunspace(initialSessionState))
            {
                // Open has no surrounding try, so a missing module or a failure to open propagates
                // to the caller.
                runspace.Open();
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.Runspace = runspace;
                    // Commands are cleared before each AddCommand. Otherwise the added commands
                    // would form a single pipeline, with the output of one piped into the next.
                    powerShell.Commands.Clear();
                    Command command = new Command("Connect-MsolService");
                    SecureString secureString = new SecureString();
                    foreach (char value in pnPassword)
                    {
                        secureString.AppendChar(value);
                    }
                    // The credential is passed as a parameter of Connect-MsolService, and the
                    // local session stays signed in for the restore that follows.
                    command.Parameters.Add("Credential", new PSCredential(unUserName, secureString));
                    powerShell.Commands.AddCommand(command);
                    powerShell.Invoke();
                    powerShell.Commands.Clear();
                    Command command2 = new Command("Restore-MsolUser");
                    command2.Parameters.Add("UserPrincipalName", mbMailbox);
                    SwitchParameter value2 = new SwitchParameter(true);
                    command2.Parameters.Add("AutoReconcileProxyConflicts", value2);
                    command2.Parameters.Add("NewUserPrincipalName", "Restored-" + mbMailbox);
                    powerShell.Commands.AddCommand(command2);
                    powerShell.Invoke();
                    // Success means no error records were written. Errors thrown as exceptions are
                    // not caught here and reach the caller.
                    if (powerShell.Streams.Error.ReadAll().Count > 0)
                    {
                        flag = false;
                    }
                    else
                    {
                        flag = true;
                    }
                    return flag;
                }
            }
        }

        /// <summary>
        /// Reads the accepted domain names from the hosted organisation at MainForm.PSServerName,
        /// in the order the cmdlet returns them. A failure shows a message box and returns the
        /// domains read so far, possibly none.
        /// </summary>
        internal static List<string> GetDomains(string unUserName, string pnPassword)
        {
            List<string> list = new List<string>();
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-AcceptedDomain");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    // A row with a null DomainName throws here and ends the listing through the
                    // outer catch.
                    list.Add(pSObject.Properties["DomainName"].Value.ToString());
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting Accepted Domans " + ex2.Message);
            }
            return list;
        }

        /// <summary>
        /// Lists the folders of one hosted mailbox, or of its archive, keyed by FolderPath with a
        /// display value of name and size. Failures show a message box, and the entries gathered so
        /// far are returned.
        /// </summary>
        internal static Dictionary<string, string> GetFolderListFromMailbox(string unUserName, string pnPassword, string mbMailboxName, bool Archive)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-MailboxFolderStatistics");
                Pipeline pipeline = runspace.CreatePipeline();
                // Semicolons are removed from the identity before it is passed to the cmdlet.
                command.Parameters.Add("Identity", mbMailboxName.Replace(";", ""));
                if (Archive)
                {
                    SwitchParameter value2 = new SwitchParameter(true);
                    command.Parameters.Add("Archive", value2);
                }
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    // The Root folder entry is skipped. FolderPath is the key, so two folders with
                    // the same path throw.
                    if (pSObject.Properties["FolderType"].Value.ToString() != "Root")
                    {
                        // The size text comes from MigratorFactor.GetFolderSize and is placed into
                        // the label as it stands.
                        string folderSize = MigratorFactor.GetFolderSize(pSObject);
                        // A folder named "Inbox" whose size text is "12" is stored under its
                        // FolderPath with the value "Inbox (12 MB)".
                        dictionary.Add(pSObject.Properties["FolderPath"].Value.ToString(), pSObject.Properties["Name"].Value.ToString() + " (" + folderSize + " MB)");
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                runspace.Close();
                runspace.Dispose();
                runspace = null;
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting Folder List " + ex2.Message);
            }
            return dictionary;
        }

        /// <summary>
        /// Lists hosted public folders recursively from the root, keyed by Identity. Each value is
        /// an array of two items: the name, or "\\" for the root, followed by the EntryId. A
        /// failure shows a message box and returns the entries gathered so far.
        /// </summary>
        internal static Dictionary<string, string[]> GetPublicFolderList(string unUserName, string pnPassword, bool PfUnlimited, int pfTotalCount)
        {
            Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-PublicFolder");
                Pipeline pipeline = runspace.CreatePipeline();
                SwitchParameter value2 = new SwitchParameter(true);
                // Recurse makes Get-PublicFolder return the whole hierarchy under the root in one
                // call, not just the root itself.
                command.Parameters.Add("Recurse", value2);
                if (PfUnlimited)
                {
                    command.Parameters.Add("ResultSize", "Unlimited");
                }
                else
                {
                    // When the list is not unlimited, pfTotalCount caps how many folders come
                    // back.
                    command.Parameters.Add("ResultSize", pfTotalCount);
                }
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    // The root folder's identity is "\\", and it is stored with "\\" as its name.
                    // Identities are keys, so a duplicate throws and the catch shows an error.
                    if (pSObject.Properties["Identity"].Value.ToString() != "\\")
                    {
                        // The array layout is fixed: index 0 is the name and index 1 is the
                        // EntryId.
                        string[] value3 = new string[]
                        {
                            pSObject.Properties["Name"].Value.ToString(),
                            pSObject.Properties["EntryId"].Value.ToString()
                        };
                        dictionary.Add(pSObject.Properties["Identity"].Value.ToString(), value3);
                    }
                    else
                    {
                        string[] value4 = new string[]
                        {
                            "\\",
                            pSObject.Properties["EntryId"].Value.ToString()
                        };
                        dictionary.Add(pSObject.Properties["Identity"].Value.ToString(), value4);
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                // The runspace stays open past the try and is closed below, after any catch has
                // run.
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                MessageBox.Show("Problem getting Folder List " + ex2.Message);
                if (runspace != null)
                {
                    try
                    {
                        runspace.Close();
                    }
                    catch
                    {
                    }
                    runspace.Dispose();
                }
            }
            // Close is wrapped in its own try so that a runspace already closed by the catch above
            // does not throw here.
            if (runspace != null)
            {
                try
                {
                    runspace.Close();
                }
                catch
                {
                }
                runspace.Dispose();
                runspace = null;
                GC.Collect();
            }
            return dictionary;
        }

        /// <summary>
        /// Makes sure the admin holds Owner on the public folder identified by FolderId. An
        /// existing entry without Owner is removed first, then Owner is added, and
        /// ApplicationImpersonation can be assigned as well. Errors are logged and not rethrown,
        /// and the runspace is released in the finally block.
        /// </summary>
        internal static bool AddPublicFolderPermissions(string unUserName, string pnPassword, string mbMailbox, string FolderId, bool CheckImpersonation)
        {
            bool result = false;
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-PublicFolderClientPermission");
                // FolderId is used as the identity for each permission cmdlet here.
                command.Parameters.Add("Identity", FolderId);
                command.Parameters.Add("User", unUserName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                // The flag starts out true and is only ever set to true, so the Owner grant is
                // always attempted.
                bool flag = true;
                Collection<PSObject> collection = pipeline.Invoke();
                if (pipeline.Error.Count > 0)
                {
                    Collection<ErrorRecord> collection2 = pipeline.Error.Read() as Collection<ErrorRecord>;
                    if (collection2 != null)
                    {
                        foreach (ErrorRecord errorRecord in collection2)
                        {
                            Utils.DebugLog(errorRecord.Exception.Message, false);
                            // This reason means the admin has no entry on the folder yet. Other
                            // reasons are logged as problems.
                            if (errorRecord.CategoryInfo.Reason == "UserNotFoundInPermissionEntryException")
                            {
                                flag = true;
                            }
                            else
                            {
                                Utils.DebugLog("Problem adding permission to the Root Folder : " + errorRecord.Exception.Message, false);
                            }
                        }
                    }
                }
                pipeline.Stop();
                // Each entry returned for the admin is checked for Owner. When no entry came back,
                // this loop does nothing.
                foreach (PSObject pSObject in collection)
                {
                    bool flag2 = false;
                    // AccessRights arrives wrapped in a PSObject. When it does not wrap an
                    // ArrayList, no Owner is found, and the entry is removed below.
                    PSObject psobject = (PSObject)pSObject.Properties["AccessRights"].Value;
                    // An existing entry for the admin that does not include Owner is removed
                    // first, so the add below can set Owner instead of failing because the entry
                    // exists.
                    if (psobject.ImmediateBaseObject is ArrayList)
                    {
                        foreach (object obj in ((ArrayList)psobject.BaseObject))
                        {
                            // The comparison is exact and case-sensitive, so only the literal
                            // value "Owner" counts.
                            if ((string)obj == "Owner")
                            {
                                flag2 = true;
                            }
                        }
                    }
                    if (!flag2)
                    {
                        Command command2 = new Command("Remove-PublicFolderClientPermission");
                        command2.Parameters.Add("Identity", FolderId);
                        command2.Parameters.Add("User", unUserName);
                        command2.Parameters.Add("Confirm", false);
                        pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command2);
                        collection = pipeline.Invoke();
                        if (pipeline.Error.Count > 0)
                        {
                            Collection<ErrorRecord> collection3 = pipeline.Error.Read() as Collection<ErrorRecord>;
                            if (collection3 != null)
                            {
                                foreach (ErrorRecord errorRecord2 in collection3)
                                {
                                    Utils.DebugLog("Problem removing permissions from the Root Folder : " + errorRecord2.Exception.Message, false);
                                }
                            }
                        }
                        pipeline.Stop();
                    }
                }
                if (flag)
                {
                    Command command3 = new Command("Add-PublicFolderClientPermission");
                    command3.Parameters.Add("Identity", FolderId);
                    command3.Parameters.Add("User", unUserName);
                    // Owner is requested as a single access-rights value for the admin.
                    command3.Parameters.Add("AccessRights", "Owner");
                    pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(command3);
                    collection = pipeline.Invoke();
                    if (pipeline.Error.Count > 0)
                    {
                        Collection<ErrorRecord> collection4 = pipeline.Error.Read() as Collection<ErrorRecord>;
                        if (collection4 != null)
                        {
                            foreach (ErrorRecord errorRecord3 in collection4)
                            {
                                Utils.DebugLog(errorRecord3.Exception.Message, false);
                                // "Already exists" is treated as success and is logged without
                                // being counted as a problem.
                                if (errorRecord3.CategoryInfo.Reason == "UserAlreadyExistsInPermissionEntryException")
                                {
                                    Utils.DebugLog("Permissions already exists", false);
                                    continue;
                                }
                                Utils.DebugLog("Problem adding permission to the Root Folder : " + errorRecord3.Exception.Message, false);
                            }
                        }
                    }
                    foreach (PSObject psObject in collection)
                    {
                    }
                    pipeline.Stop();
                }
                if (CheckImpersonation)
                {
                    try
                    {
                        bool flag3 = false;
                        // ApplicationImpersonation is assigned only when no Regular assignment
                        // exists for the admin. Enable-OrganizationCustomization has to run before
                        // a new role assignment can be created in the hosted organisation.
                        Command command4 = new Command("Get-ManagementRoleAssignment");
                        command4.Parameters.Add("RoleAssignee", unUserName);
                        command4.Parameters.Add("Role", "ApplicationImpersonation");
                        pipeline = runspace.CreatePipeline();
                        pipeline.Commands.Add(command4);
                        collection = pipeline.Invoke();
                        foreach (PSObject pSObject2 in collection)
                        {
                            if (pSObject2.Properties["RoleAssignmentDelegationType"].Value.ToString() == "Regular")
                            {
                                flag3 = true;
                            }
                        }
                        pipeline.Stop();
                        if (!flag3)
                        {
                            Command command5 = new Command("Enable-OrganizationCustomization");
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command5);
                            collection = pipeline.Invoke();
                            pipeline.Stop();
                            Command command6 = new Command("New-ManagementRoleAssignment");
                            command6.Parameters.Add("Role", "ApplicationImpersonation");
                            command6.Parameters.Add("User", unUserName);
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command6);
                            collection = pipeline.Invoke();
                            foreach (PSObject psobject2 in collection)
                            {
                                Utils.DebugLog("Impersonation rights granted", false);
                            }
                            pipeline.Stop();
                        }
                    }
                    catch (Exception ex2)
                    {
                        Utils.DebugLog("Problem granting impersonation rights " + ex2.Message, false);
                    }
                }
                // Only the pipeline is released here. The runspace is handled in the finally
                // block.
                pipeline.Dispose();
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex3)
            {
                Utils.DebugLog("Problem adding permissions " + ex3.Message, false);
                if (runspace != null)
                {
                    try
                    {
                        runspace.Close();
                    }
                    catch
                    {
                    }
                    runspace.Dispose();
                }
            }
            finally
            {
                // The runspace is closed here on success as well. In the catch path it may already
                // be closed and disposed and is then closed again.
                if (runspace != null)
                {
                    runspace.Close();
                    runspace.Dispose();
                    runspace = null;
                }
                GC.Collect();
            }
            return result;
        }

        /// <summary>
        /// Lists the hosted public folder mailboxes and, when at least two of them are secondary,
        /// asks each secondary one to run its hierarchy synchronizer. Errors are written to the
        /// debug log. The runspace is closed in the finally block.
        /// </summary>
        internal static bool PublicFolderInvokeSync(string unUserName, string pnPassword)
        {
            bool result = false;
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-Mailbox");
                // The same switch value is used both for PublicFolder here and for SuppressStatus
                // below.
                SwitchParameter value2 = new SwitchParameter(true);
                command.Parameters.Add("PublicFolder", value2);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                List<string> list = new List<string>();
                Collection<PSObject> collection = pipeline.Invoke();
                foreach (PSObject pSObject in collection)
                {
                    // The root public folder mailbox is excluded, and synchronisation is requested
                    // for the secondary mailboxes only.
                    if (!(bool)pSObject.Properties["IsRootPublicFolderMailbox"].Value)
                    {
                        list.Add(pSObject.Properties["Identity"].Value.ToString());
                    }
                }
                pipeline.Stop();
                pipeline = runspace.CreatePipeline();
                // With a single secondary mailbox, or none, no synchronisation is requested, and
                // the method only cleans up.
                if (list.Count > 1)
                {
                    foreach (string input in list)
                    {
                        // Each identity is written to the pipeline input, so
                        // Update-PublicFolderMailbox runs once per mailbox in a single pipeline.
                        // This happens only when there are at least two secondary mailboxes.
                        pipeline.Input.Write(input);
                    }
                    Command command2 = new Command("Update-PublicFolderMailbox");
                    // InvokeSynchronizer is passed as a plain true value, while SuppressStatus is
                    // passed as a switch.
                    command2.Parameters.Add("InvokeSynchronizer", true);
                    command2.Parameters.Add("SuppressStatus", value2);
                    pipeline.Commands.Add(command2);
                    collection = pipeline.Invoke();
                    if (pipeline.Error.Count > 0)
                    {
                        Collection<ErrorRecord> collection2 = pipeline.Error.Read() as Collection<ErrorRecord>;
                        if (collection2 != null)
                        {
                            foreach (ErrorRecord errorRecord in collection2)
                            {
                                Utils.DebugLog(errorRecord.Exception.Message, false);
                            }
                        }
                    }
                    foreach (PSObject psObject in collection)
                    {
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex2)
            {
                // A failure is logged and the runspace is closed here. The finally block then
                // closes it again if it is still referenced.
                Utils.DebugLog("Problem invoking Sync " + ex2.Message, false);
                if (runspace != null)
                {
                    try
                    {
                        runspace.Close();
                    }
                    catch
                    {
                    }
                    runspace.Dispose();
                }
            }
            finally
            {
                if (runspace != null)
                {
                    runspace.Close();
                    runspace.Dispose();
                }
                runspace = null;
                GC.Collect();
            }
            return result;
        }

        /// <summary>
        /// Returns the primary SMTP address of the hosted root public folder mailbox, or "" when
        /// none is flagged or the call fails. Errors are logged only.
        /// </summary>
        internal static string GetRootPublicFolderAddress(string unUserName, string pnPassword)
        {
            string result = "";
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-Mailbox");
                SwitchParameter value2 = new SwitchParameter(true);
                command.Parameters.Add("PublicFolder", value2);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> collection = pipeline.Invoke();
                foreach (PSObject pSObject in collection)
                {
                    // If more than one mailbox is flagged as root, the last one's address is
                    // returned. If none is flagged, the result is "".
                    if ((bool)pSObject.Properties["IsRootPublicFolderMailbox"].Value)
                    {
                        result = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
            }
            catch (Exception ex2)
            {
                Utils.DebugLog("##### Errors geting Public folder mailboxes : " + ex2.Message, false);
            }
            // The runspace is closed after the try, so both the normal path and a logged failure
            // release it.
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
            runspace = null;
            GC.Collect();
            return result;
        }

        /// <summary>
        /// Reads every mail-enabled public folder through a runspace the caller already opened,
        /// keyed by primary SMTP address. It also refills MainForm.pfEmailAddressCache, mapping
        /// each lowercased SMTP address to the primary address of the folder that claims it. Unlike
        /// most methods here, a failure is thrown to the caller as a generic exception. The
        /// runspace is left open for the caller to close.
        /// </summary>
        internal static Dictionary<string, PublicFolderRemotePowershellProxy> GetMailEnabledPublicFolders(Runspace runspace)
        {
            // The shared cache is replaced on every call, so it reflects only the most recent
            // listing.
            MainForm.pfEmailAddressCache = new Dictionary<string, string>();
            Dictionary<string, PublicFolderRemotePowershellProxy> dictionary = new Dictionary<string, PublicFolderRemotePowershellProxy>();
            try
            {
                Command command = new Command("Get-MailPublicFolder");
                Pipeline pipeline = runspace.CreatePipeline();
                // ResultSize Unlimited makes sure every mail-enabled folder is returned rather
                // than only the first batch.
                command.Parameters.Add("ResultSize", "Unlimited");
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    PublicFolderRemotePowershellProxy publicFolderRemotePowershellProxy = new PublicFolderRemotePowershellProxy();
                    publicFolderRemotePowershellProxy.DisplayName = pSObject.Properties["DisplayName"].Value.ToString();
                    publicFolderRemotePowershellProxy.PrimarySMTPAddress = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                    // For the Guid "00112233-4455-6677-8899-aabbccddeeff", ToByteArray gives 33 22
                    // 11 00 55 44 77 66 88 99 AA BB CC DD EE FF, so the stored value is
                    // "33221100554477668899AABBCCDDEEFF".
                    Guid guid = new Guid(pSObject.Properties["Guid"].Value.ToString());
                    // ToByteArray uses the Guid's internal byte order, in which the first three
                    // groups are little-endian. The hex string therefore differs from
                    // Guid.ToString with the dashes removed, and any code comparing against this
                    // value must produce it the same way.
                    publicFolderRemotePowershellProxy.GUID = BitConverter.ToString(guid.ToByteArray()).Replace("-", "");
                    publicFolderRemotePowershellProxy.EntryID = pSObject.Properties["EntryId"].Value.ToString();
                    publicFolderRemotePowershellProxy.EmailAddresses = new List<string>();
                    // The cast throws when the value is null, and the catch below then fails the
                    // whole call.
                    publicFolderRemotePowershellProxy.HideFromAddressList = (bool)pSObject.Properties["HiddenFromAddressListsEnabled"].Value;
                    PSObject psobject = (PSObject)pSObject.Properties["EmailAddresses"].Value;
                    // When the addresses are not an ArrayList, the folder keeps an empty address
                    // list and adds nothing to the cache.
                    if (psobject.ImmediateBaseObject is ArrayList)
                    {
                        ArrayList value = (ArrayList)psobject.BaseObject;
                        foreach (string text in value)
                        {
                            if (text.ToLower().Contains("smtp:"))
                            {
                                // Substring(5) removes the five-character "smtp:" or "SMTP:"
                                // prefix. Only the first folder that claims an address gets the
                                // address in the cache.
                                publicFolderRemotePowershellProxy.EmailAddresses.Add(text.Substring(5));
                                if (!MainForm.pfEmailAddressCache.ContainsKey(text.Substring(5).ToLower()))
                                {
                                    MainForm.pfEmailAddressCache.Add(text.Substring(5).ToLower(), publicFolderRemotePowershellProxy.PrimarySMTPAddress);
                                }
                            }
                        }
                    }
                    // A duplicate primary address throws here, and the catch turns it into a
                    // generic error for the whole call.
                    dictionary.Add(publicFolderRemotePowershellProxy.PrimarySMTPAddress, publicFolderRemotePowershellProxy);
                }
                pipeline.Stop();
                pipeline.Dispose();
                pipeline = null;
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Errors getting current Mail-Enable Settting : " + ex.Message, false);
                // The detailed message goes to the debug log, while the caller only sees this
                // generic text.
                throw new Exception("Error getting Mail-Enabled settings");
            }
            GC.Collect();
            return dictionary;
        }

        /// <summary>
        /// Reads every hosted recipient and returns a map from each of its SMTP addresses,
        /// lowercased and without the prefix, to that recipient's primary address and display name.
        /// As a side effect it adds entries to MainForm.exAddressList, which this method does not
        /// reset, so entries from earlier calls are kept. Errors are logged, and the entries
        /// gathered so far are returned.
        /// </summary>
        internal static Dictionary<string, RcpObject> GetRecipientAddresses(string unUserName, string pnPassword)
        {
            Dictionary<string, RcpObject> dictionary = new Dictionary<string, RcpObject>();
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-Recipient");
                Pipeline pipeline = runspace.CreatePipeline();
                // Unlimited result size makes sure recipients beyond the cmdlet's default cap are
                // included.
                command.Parameters.Add("ResultSize", "Unlimited");
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    PSObject psobject = (PSObject)pSObject.Properties["EmailAddresses"].Value;
                    // A recipient whose addresses are not wrapped as an ArrayList contributes no
                    // entries.
                    if (psobject.ImmediateBaseObject is ArrayList)
                    {
                        foreach (string address in ((ArrayList)psobject.BaseObject))
                        {
                            // A new RcpObject is built for each address, so all addresses of one
                            // recipient map to separate objects with the same contents.
                            RcpObject rcpObject = new RcpObject();
                            rcpObject.PrimaryEmailAddress = pSObject.Properties["PrimarySmtpAddress"].Value.ToString();
                            rcpObject.DisplayName = pSObject.Properties["DisplayName"].Value.ToString();
                            if (address.ToLower().Contains("smtp:"))
                            {
                                // Keys are lowercased addresses without the prefix. An address
                                // held by two recipients throws on Add, and the outer catch then
                                // stops the listing at that point.
                                dictionary.Add(address.Substring(5).ToLower(), rcpObject);
                                // exAddressList serves two lookups in one table: each address maps
                                // to itself, and each display name maps to an address.
                                if (!MainForm.exAddressList.ContainsKey(address.Substring(5).ToLower()))
                                {
                                    MainForm.exAddressList.Add(address.Substring(5).ToLower(), address.Substring(5).ToLower());
                                }
                                // A display name is mapped to the first address seen under it.
                                // Later recipients that share the same name do not overwrite it.
                                if (rcpObject.DisplayName != null && rcpObject.DisplayName != "" && !MainForm.exAddressList.ContainsKey(rcpObject.DisplayName))
                                {
                                    MainForm.exAddressList.Add(rcpObject.DisplayName, address.Substring(5).ToLower());
                                }
                            }
                        }
                    }
                }
                pipeline.Stop();
                pipeline.Dispose();
                pipeline = null;
            }
            catch (Exception ex2)
            {
                // A duplicate address or a null display name or primary address ends the listing
                // here, and later recipients are not read.
                Utils.DebugLog("##### Errors geting recipients : " + ex2.Message, false);
            }
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
            runspace = null;
            GC.Collect();
            return dictionary;
        }

        /// <summary>
        /// Mail-enables one public folder through a runspace the caller already opened. It
        /// normalises the identity, reads the accepted domains and enables mail, optionally hiding
        /// the folder from address lists. It reads the folder's addresses back into
        /// MainForm.rcpAddresses, forces the source primary address when it differs, and appends
        /// source proxy addresses whose domain is accepted. Error records are logged and counted in
        /// MainForm.errorCount, exceptions are logged, and the runspace is left open.
        /// </summary>
        internal static bool MailEnableFolder(Runspace runspace, string folderId, string PrimaryEmailAddress, List<string> ProxyAddresses, bool HideFromAddressList)
        {
            // Used as a set of lowercased accepted domain names, so the values are empty strings.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            bool result = false;
            try
            {
                // An identity starting with two backslashes is cut to one, so "\\\\Sales" becomes
                // "\\Sales". An identity shorter than two characters throws here, and the catch at
                // the end logs it.
                if (folderId.Substring(0, 2) == "\\\\")
                {
                    folderId = folderId.Substring(1);
                }
                // The accepted domains are read before the folder is enabled, because the proxy
                // step near the end checks each address against them.
                Command command = new Command("Get-AcceptedDomain");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> collection = pipeline.Invoke();
                // Only an error count of exactly one is logged. Any other count is not logged
                // here.
                if (pipeline.Error.Count == 1)
                {
                    Collection<ErrorRecord> collection2 = pipeline.Error.Read() as Collection<ErrorRecord>;
                    if (collection2 != null)
                    {
                        foreach (ErrorRecord errorRecord in collection2)
                        {
                            Utils.DebugLog("##### MailEnable Error " + errorRecord.Exception.Message, false);
                            // MainForm.errorCount is shared, so errors from this method add to the
                            // total that other code reads.
                            MainForm.errorCount++;
                        }
                    }
                }
                pipeline.Stop();
                foreach (PSObject pSObject in collection)
                {
                    // The accepted domains are kept lowercased so that the host of each proxy
                    // address can be checked before the address is added.
                    if (!dictionary.ContainsKey(pSObject.Properties["DomainName"].Value.ToString().ToLower()))
                    {
                        dictionary.Add(pSObject.Properties["DomainName"].Value.ToString().ToLower(), "");
                    }
                }
                // Enabling mail makes Exchange assign the folder an address of its own. That
                // address is read back next and compared with the source address.
                Command command2 = new Command("Enable-MailPublicFolder");
                pipeline = runspace.CreatePipeline();
                command2.Parameters.Add("Identity", folderId);
                // The hidden flag is passed only when it is true. A false value leaves the server
                // default in place.
                if (HideFromAddressList)
                {
                    command2.Parameters.Add("HiddenFromAddressListsEnabled", HideFromAddressList);
                }
                pipeline.Commands.Add(command2);
                collection = pipeline.Invoke();
                if (pipeline.Error.Count == 1)
                {
                    Collection<ErrorRecord> collection3 = pipeline.Error.Read() as Collection<ErrorRecord>;
                    if (collection3 != null)
                    {
                        foreach (ErrorRecord errorRecord2 in collection3)
                        {
                            Utils.DebugLog("##### MailEnable Error Enable-MailPublicFolder" + errorRecord2.Exception.Message, false);
                            MainForm.errorCount++;
                        }
                    }
                }
                pipeline.Stop();
                pipeline = runspace.CreatePipeline();
                // The folder is read back after enabling to learn the primary address Exchange
                // assigned to it.
                Command command3 = new Command("Get-MailPublicFolder");
                command3.Parameters.Add("Identity", folderId);
                pipeline.Commands.Add(command3);
                collection = pipeline.Invoke();
                if (pipeline.Error.Count == 1)
                {
                    Collection<ErrorRecord> collection4 = pipeline.Error.Read() as Collection<ErrorRecord>;
                    if (collection4 != null)
                    {
                        foreach (ErrorRecord errorRecord3 in collection4)
                        {
                            Utils.DebugLog("##### MailEnable Error " + errorRecord3.Exception.Message, false);
                            MainForm.errorCount++;
                        }
                    }
                }
                string text = "";
                foreach (PSObject pSObject2 in collection)
                {
                    // With several rows, the last primary address read wins. When no row comes
                    // back, the text stays "", and the address steps below are skipped.
                    text = pSObject2.Properties["PrimarySmtpAddress"].Value.ToString();
                    PSObject psobject = (PSObject)pSObject2.Properties["EmailAddresses"].Value;
                    if (psobject.ImmediateBaseObject is ArrayList)
                    {
                        foreach (string text2 in ((ArrayList)psobject.BaseObject))
                        {
                            RcpObject rcpObject = new RcpObject();
                            rcpObject.PrimaryEmailAddress = pSObject2.Properties["PrimarySmtpAddress"].Value.ToString();
                            rcpObject.DisplayName = pSObject2.Properties["DisplayName"].Value.ToString();
                            // Each of the folder's own addresses is registered in rcpAddresses.
                            // This stops the proxy step below from re-adding an address that
                            // already exists.
                            if (text2.ToLower().Contains("smtp:") && !MainForm.rcpAddresses.ContainsKey(text2.Substring(5).ToLower()))
                            {
                                MainForm.rcpAddresses.Add(text2.Substring(5).ToLower(), rcpObject);
                            }
                        }
                    }
                }
                pipeline.Stop();
                if (text == "")
                {
                    Utils.DebugLog("Primary Email Address Not found", false);
                }
                // Hiding is applied again with Set-MailPublicFolder after the folder has been
                // enabled.
                if (HideFromAddressList)
                {
                    pipeline = runspace.CreatePipeline();
                    Command command4 = new Command("Set-MailPublicFolder");
                    command4.Parameters.Add("Identity", folderId);
                    command4.Parameters.Add("HiddenFromAddressListsEnabled", HideFromAddressList);
                    pipeline.Commands.Add(command4);
                    collection = pipeline.Invoke();
                    if (pipeline.Error.Count == 1)
                    {
                        Collection<ErrorRecord> collection5 = pipeline.Error.Read() as Collection<ErrorRecord>;
                        if (collection5 != null)
                        {
                            foreach (ErrorRecord errorRecord4 in collection5)
                            {
                                Utils.DebugLog("##### MailEnable Error Setting HidefromAddressList " + errorRecord4.Exception.Message, false);
                                MainForm.errorCount++;
                            }
                        }
                    }
                }
                if (text != "")
                {
                    // The comparison ignores case. On a mismatch, the source address is forced as
                    // primary and the email address policy is turned off so the policy does not
                    // rewrite it.
                    if (text.ToLower() != PrimaryEmailAddress.ToLower())
                    {
                        Utils.DebugLog(string.Concat(new string[]
                        {
                            "Email Address of Public Folder does not match Source : ",
                            PrimaryEmailAddress,
                            " Destination : ",
                            text
                        }), false);
                        pipeline = runspace.CreatePipeline();
                        Command command5 = new Command("Set-MailPublicFolder");
                        command5.Parameters.Add("Identity", folderId);
                        // The source address is passed as given. Only the comparison above ignores
                        // case.
                        command5.Parameters.Add("PrimarySmtpAddress", PrimaryEmailAddress);
                        // EmailAddressPolicyEnabled set to false stops the policy from rewriting
                        // the primary address back to a generated one.
                        command5.Parameters.Add("EmailAddressPolicyEnabled", false);
                        pipeline.Commands.Add(command5);
                        collection = pipeline.Invoke();
                        if (pipeline.Error.Count == 1)
                        {
                            Collection<ErrorRecord> collection6 = pipeline.Error.Read() as Collection<ErrorRecord>;
                            if (collection6 != null)
                            {
                                foreach (ErrorRecord errorRecord5 in collection6)
                                {
                                    Utils.DebugLog("##### MailEnable Error Setting PrimaryEmailAddress " + errorRecord5.Exception.Message, false);
                                    MainForm.errorCount++;
                                }
                            }
                        }
                        pipeline.Stop();
                    }
                    // A list with a single entry is skipped. Only extra addresses beyond one lead
                    // to an update.
                    if (ProxyAddresses.Count > 1)
                    {
                        Utils.DebugLog("Add ProxyAddresses if domain is in Accepted Domains", false);
                        pipeline = runspace.CreatePipeline();
                        // The folder is read again so that its current address list, which may
                        // include a primary address just changed above, is the base for the
                        // update.
                        Command command6 = new Command("Get-MailPublicFolder");
                        command6.Parameters.Add("Identity", folderId);
                        pipeline.Commands.Add(command6);
                        collection = pipeline.Invoke();
                        if (pipeline.Error.Count == 1)
                        {
                            Collection<ErrorRecord> collection7 = pipeline.Error.Read() as Collection<ErrorRecord>;
                            if (collection7 != null)
                            {
                                foreach (ErrorRecord errorRecord6 in collection7)
                                {
                                    Utils.DebugLog("##### MailEnable Error " + errorRecord6.Exception.Message, false);
                                    MainForm.errorCount++;
                                }
                            }
                        }
                        // When the re-read returns no rows, the list stays null and the flag stays
                        // false, so no update is sent.
                        ArrayList arrayList = null;
                        bool flag = false;
                        foreach (PSObject pSObject3 in collection)
                        {
                            PSObject psobject = (PSObject)pSObject3.Properties["EmailAddresses"].Value;
                            if (psobject.ImmediateBaseObject is ArrayList)
                            {
                                arrayList = (ArrayList)psobject.BaseObject;
                                foreach (string text3 in ProxyAddresses)
                                {
                                    // An address equal to the source primary, ignoring case, is
                                    // skipped because it is already the primary.
                                    if (text3.ToLower() != PrimaryEmailAddress.ToLower())
                                    {
                                        // MailAddress throws FormatException on a malformed
                                        // address, which aborts the remaining steps through the
                                        // outer catch.
                                        MailAddress mailAddress = new MailAddress(text3);
                                        if (dictionary.ContainsKey(mailAddress.Host.ToLower()))
                                        {
                                            // An address is added only when its domain is accepted
                                            // and no known recipient already holds it. The flag
                                            // ensures Set-MailPublicFolder runs only when
                                            // something was actually appended.
                                            if (!MainForm.rcpAddresses.ContainsKey(text3.ToLower()))
                                            {
                                                // The lowercase "smtp:" prefix marks the entry as a
                                                // secondary address, leaving the primary one
                                                // unchanged.
                                                arrayList.Add("smtp:" + text3);
                                                flag = true;
                                            }
                                        }
                                        else
                                        {
                                            Utils.DebugLog("**** Skipping address domain not in Acccepted domains : " + text3, false);
                                        }
                                    }
                                }
                            }
                        }
                        pipeline.Stop();
                        if (flag)
                        {
                            pipeline = runspace.CreatePipeline();
                            Command command7 = new Command("Set-MailPublicFolder");
                            command7.Parameters.Add("Identity", folderId);
                            // The complete list is written back, made up of the existing addresses
                            // plus the appended ones. Using only the new entries would replace the
                            // folder's current addresses.
                            command7.Parameters.Add("EmailAddresses", arrayList);
                            pipeline.Commands.Add(command7);
                            collection = pipeline.Invoke();
                            if (pipeline.Error.Count == 1)
                            {
                                Collection<ErrorRecord> collection8 = pipeline.Error.Read() as Collection<ErrorRecord>;
                                if (collection8 != null)
                                {
                                    foreach (ErrorRecord errorRecord7 in collection8)
                                    {
                                        Utils.DebugLog("##### MailEnable Error Setting PrimaryEmailAddress " + errorRecord7.Exception.Message, false);
                                        MainForm.errorCount++;
                                    }
                                }
                            }
                            pipeline.Stop();
                        }
                    }
                }
                pipeline.Dispose();
                pipeline = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining steps and is only logged, so the caller learns
                // nothing from the return value.
                Utils.DebugLog("##### Errors in Set-MailPublicFolder command : " + ex.Message, false);
            }
            return result;
        }

        /// <summary>
        /// Turns a public folder EntryId into its folder Identity path on the hosted organisation.
        /// A failure is logged and then rethrown as a generic "Error getting PublicFolderId"
        /// exception. An unknown id that yields no rows returns "".
        /// </summary>
        internal static string GetPublicFolderPath(string unUserName, string pnPassword, string fldEntryID)
        {
            string result = "";
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
                Command command = new Command("Get-PublicFolder");
                Pipeline pipeline = runspace.CreatePipeline();
                // The EntryId is passed as the identity, so Get-PublicFolder looks the folder up
                // by its id.
                command.Parameters.Add("Identity", fldEntryID);
                pipeline.Commands.Add(command);
                foreach (PSObject pSObject in pipeline.Invoke())
                {
                    // The returned Identity is the folder's path, for example "\\Sales\\Reports"
                    // for a nested folder.
                    result = pSObject.Properties["Identity"].Value.ToString();
                }
                pipeline.Stop();
                pipeline.Dispose();
                pipeline = null;
            }
            catch (Exception ex2)
            {
                Utils.DebugLog("Errors getting PublicFolderId : " + ex2.Message, false);
                throw new Exception("Error getting PublicFolderId");
            }
            if (runspace != null)
            {
                try
                {
                    runspace.Close();
                    runspace.Dispose();
                }
                catch
                {
                }
            }
            runspace = null;
            GC.Collect();
            return result;
        }

        /// <summary>
        /// Reports whether the hosted organisation has at least one public folder mailbox. It
        /// returns false only when the query succeeds and returns nothing.
        /// </summary>
        internal static bool CheckPublicFolderMailbox(string unUserName, string pnPassword)
        {
            Runspace runspace = null;
            bool result = true;
            try
            {
                // With a null runspace from GetRunspace, CreatePipeline throws, the empty catch
                // below absorbs it, and true is returned.
                runspace = RemotePSUtils.GetRunspace(unUserName, pnPassword);
                Command command = new Command("Get-Mailbox");
                SwitchParameter value = new SwitchParameter(true);
                command.Parameters.Add("PublicFolder", value);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> collection = pipeline.Invoke();
                // An empty result means there is no public folder mailbox. A connection failure
                // leaves the result true.
                if (collection.Count == 0)
                {
                    result = false;
                }
                pipeline.Stop();
                pipeline.Dispose();
            }
            catch (Exception)
            {
            }
            if (runspace != null)
            {
                runspace.Close();
                runspace.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Checks whether the account in the given runspace can see Get-MailboxPermission, and
        /// shows a non-administrator warning when it cannot. The runspace stays open for the
        /// caller.
        /// </summary>
        internal static bool CheckPermissionsCmdlets(Runspace rnRunSpace)
        {
            bool result = true;
            // Get-Command for a name that is not available writes an error record rather than
            // throwing, and the error count below relies on that.
            Command command = new Command("Get-Command");
            command.Parameters.Add("Name", "Get-MailboxPermission");
            Pipeline pipeline = rnRunSpace.CreatePipeline();
            pipeline.Commands.Add(command);
            foreach (PSObject pSObject in pipeline.Invoke())
            {
            }
            // A failing Get-Command for Get-MailboxPermission means the account cannot see the
            // permission cmdlets, and a non-admin warning is shown. The method always returns
            // true.
            if (pipeline.Error.Count > 0)
            {
                // The dialog is modal, so the calling listing waits until the user closes it.
                Forms.GenericWarning genericWarning = new Forms.GenericWarning("Non Administrator account issue", 220, 1000, Utils.Messages.NonAdminAccount(), true, false);
                genericWarning.ShowDialog();
            }
            pipeline.Stop();
            return result;
        }

        /// <summary>
        /// Returns true when the user holds a Regular assignment of the Mailbox Search role in the
        /// given runspace. An empty result or only delegating assignments give false, and
        /// exceptions propagate to the caller.
        /// </summary>
        internal static bool CheckDiscoveryRole(Runspace rnRunSpace, string unUserName)
        {
            bool result = false;
            Command command = new Command("Get-ManagementRoleAssignment");
            command.Parameters.Add("RoleAssignee", unUserName);
            command.Parameters.Add("Role", "Mailbox Search");
            Pipeline pipeline = rnRunSpace.CreatePipeline();
            pipeline.Commands.Add(command);
            foreach (PSObject pSObject in pipeline.Invoke())
            {
                // Only a Regular assignment of Mailbox Search counts as the role being held.
                if (pSObject.Properties["RoleAssignmentDelegationType"].Value.ToString() == "Regular")
                {
                    result = true;
                }
            }
            pipeline.Stop();
            return result;
        }

        /// <summary>
        /// Reads the mailbox plans from the given runspace into a MailboxPlan, with sizes in
        /// megabytes. When no plan is returned, the new MailboxPlan is returned as it was created.
        /// </summary>
        internal static MailboxPlan GetMailboxPlan(Runspace rnRunSpace)
        {
            MailboxPlan mailboxPlan = new MailboxPlan();
            Command command = new Command("Get-MailboxPlan");
            Pipeline pipeline = rnRunSpace.CreatePipeline();
            pipeline.Commands.Add(command);
            Collection<PSObject> collection = pipeline.Invoke();
            if (collection.Count > 0)
            {
                // With several plans, the sizes from the last plan returned are the ones kept.
                foreach (PSObject psobject in collection)
                {
                    // Same "(n bytes)" extraction as for mailbox sizes, for example "35 MB
                    // (36,700,160 bytes)" gives 35. A value with no bytes part, such as
                    // "Unlimited", makes the [0] index throw, and this method does not catch that.
                    string input = psobject.Properties["MaxSendSize"].Value.ToString();
                    string pattern = "(?=\\().*(?=bytes)";
                    long num = long.Parse(Regex.Matches(input, pattern)[0].Value.Replace("(", "").Replace(",", ""));
                    // Integer division truncates, so 36,700,160 bytes gives exactly 35 MB, while
                    // 36,700,159 bytes would give 34.
                    mailboxPlan.MaxSendSize = num / 1048576L;
                    num = long.Parse(Regex.Matches(psobject.Properties["MaxReceiveSize"].Value.ToString(), pattern)[0].Value.Replace("(", "").Replace(",", ""));
                    mailboxPlan.MaxReceiveSize = num / 1048576L;
                }
            }
            pipeline.Stop();
            pipeline.Dispose();
            return mailboxPlan;
        }

        /// <summary>
        /// Builds and opens a remote Exchange runspace against MainForm.PSServerName over HTTPS
        /// with Basic authentication. Any failure is logged and swallowed, so the caller gets null
        /// or an unopened runspace. A caller that then calls CreatePipeline on null throws, and
        /// that lands in the caller's own outer catch.
        /// </summary>
        internal static Runspace GetRunspace(string unUserName, string pnPassword)
        {
            Runspace runspace = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                string text = unUserName;
                string text2 = pnPassword;
                SecureString secureString = new SecureString();
                foreach (char value in text2)
                {
                    secureString.AppendChar(value);
                }
                PSCredential credential = new PSCredential(text, secureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://" + MainForm.PSServerName), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic,
                    MaximumConnectionRedirectionCount = 4
                };
                // The runspace is assigned before Open is called, which is how an unopened
                // runspace can be returned when Open fails.
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                try
                {
                    runspace.Open();
                }
                catch (Exception ex)
                {
                    if (ex is PSRemotingTransportException)
                    {
                        int errorCode = ((PSRemotingTransportException)ex).ErrorCode;
                        // The transport error codes are turned into readable messages. This
                        // specific code is reported as a bad URL, and code 5 is reported as bad
                        // credentials. Every other transport error is rethrown with its original
                        // message, and exceptions of any other type are swallowed here.
                        if (errorCode != -2144108526)
                        {
                            if (errorCode == 5)
                            {
                                throw new Exception("Error connecting to Remote PowerShell.  Please check your Admin Username and Password and try again.");
                            }
                        }
                        else
                        {
                            throw new Exception("Issue with Remote Powershell URL.  Please check the CAS URL and try again");
                        }
                        throw new Exception(ex.Message);
                    }
                }
            }
            catch (Exception ex2)
            {
                // Failures are only logged here. The caller finds out when the next command on the
                // returned runspace fails.
                Utils.DebugLog("Exception createing Runspace : " + ex2.Message, false);
            }
            return runspace;
        }
    }
}
