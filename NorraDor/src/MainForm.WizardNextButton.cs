/*
 * Drives the migration wizard forward. Each press of Next reads the name of the selected wizard
 * tab and, from the radio buttons and check boxes chosen so far, decides which tab comes next,
 * which controls to show or relabel, and which credentials to test or mailbox lists to fetch.
 * Earlier tabs fill shared form fields such as smSourceMailboxList, dmDestinationMailboxList,
 * FilterString and AQSString, which later tabs and the export thread read, so the tabs must be
 * passed in wizard order. The ExportTab case prepares the queue grid, network settings and working
 * paths, then starts ProcessThread. The ProcessingPage case stops that thread and marks unfinished
 * rows Cancelled, and while appExpired is set no navigation happens.
 */
using System;
using System.IO;
using System.Net;
using System.Data;
using System.Linq;
using System.Threading;
using System.Net.Security;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.DirectoryServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Win32;
using System.Management.Automation.Runspaces;

using Util;
using NorraDor;
using NorraDor.EWSCode;
using NorraDor.Forms;
using NorraDor.Utilities;
using NorraDor.RemotePowerShell;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using NorraDor.EWSProxy;

using Console = System.Console;
using Net = System.Net;
using System.Management.Automation;
using Security = System.Net.Security;
using Redemption;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Web.Services.Description;
using System.Security;
using Microsoft.Exchange.WebServices.Data;

namespace NorraDor
{
	/// <summary>
	/// Description of MainForm.
	/// </summary>
	public partial class MainForm : Form
	{			
		#region Button/Event Handlers
		/// <summary>
		/// One switch on the selected tab's Name handles Next for every tab. Inside a case, several
		/// independent ifs may each assign SelectedTab, and the last one that runs decides the tab
		/// shown. The case strings must match the tab control names exactly, or the press does
		/// nothing.
		/// </summary>
		void NextButton_Click(object sender, EventArgs e)
		{
			// appExpired blocks the whole wizard. The else branch at the end shows the licence
			// warning and recomputes the flag from the expiry date each time Next is pressed while
			// it is set.
			if (!appExpired) {
				//Main navigation through the GUI, when next button is pressed decides which panels/tabs to skip
				string TabName = wizardPages1.SelectedTab.Name;
				switch (TabName) {
					case "HomePage1":			//If home name selected then its means that we are about to enter migration settings
						// The three PST import modes skip the source pages and go straight to the
						// destination credentials on AuthenticationTab.
						if (this.FromPSTRadio.Checked || this.ImportPSTFiltered.Checked || ImportPSTToPublicFolder.Checked) {
							//If the migration is from a PST to a mailbox then skip a bunch controls and go to the settings
							this.UseMapiUpload.Visible = true;
							this.ImportFromCSV.Visible = true;
							this.wizardPages1.SelectedTab = this.AuthenticationTab;
                            // This caption also acts as a flag. The AuthenticationTab case
                            // compares it with "Source Administration Credentials" to choose the
                            // export path over the import path, so the import caption must differ
                            // from that string.
                            this.authTabGroupBox.Text = "Administration Credentials";
                            //if there is a seat count greater than 1000 then show the option to not query the full 
                            //list of mailboxes from office365. This is done because this call can take a considerable amount of time
                            //for very large tenants
                            if (Licence != null && Licence.SeatCount > 1000) {
                                // Above 1000 seats the option to skip the mailbox list is shown,
                                // and above 10000 it is also pre-checked. For example, 5000 seats
                                // shows it unchecked and 20000 shows it checked. At 1000 or fewer,
                                // or with no Licence, it is left as it was.
                                this.skSkipGetMailboxes.Visible = true;
                                if (Licence.SeatCount <= 10000) {
                                } 
                                else {
                                    this.skSkipGetMailboxes.Checked = true;
                                }
                            }
                            // Public folder import relabels the destination controls, and the else
                            // branch undoes each of these changes. Going Back and choosing a
                            // mailbox import therefore restores the mailbox wording and controls.
                            if (ImportPSTToPublicFolder.Checked) {                                
                                string PSTToPFWarnings = Utils.Messages.PublicFolderPSTImportWarning();
                                GenericWarning psIW = new GenericWarning("Public Folder Import warning", 200, 1000, PSTToPFWarnings, true, true);
                                psIW.ShowDialog();                                
                                // Replace only acts when the word is present, so running either
                                // branch again leaves the text unchanged.
                                this.authTabText.Text = this.authTabText.Text.Replace("mailboxes", "Public Folders");
                                this.SelectDestinationMailbox.Text = "Select Public Folder" ;
                                DestinArchMbBox.Visible = false;
                                DestinationRootOption.Visible = false;
                                lbMailboxName.Text = "Public Folder : ";
                                gbDestinationOptions.Text = "Destination Public Folder options";
                                pfOptions.Visible = true;
                            } 
                            else {
                                this.authTabText.Text = this.authTabText.Text.Replace("Public Folders", "mailboxes");
                                this.SelectDestinationMailbox.Text = "Select Mailbox";
                                DestinArchMbBox.Visible = true;
                                DestinationRootOption.Visible = true;
                                lbMailboxName.Text = "Mailbox Name : ";
                                pfOptions.Visible = false;
                                gbDestinationOptions.Text = "Destination Mailbox options";
                            }
						} else {
						// Source-side migrations need credentials for the source Exchange first,
						// so they go to SourceAuthentication. Folder filtering is hidden for the
						// public folder tree mode.
						if (this.FromExchange.Checked || this.pfTreeRadio.Checked || rbCopyMetaData.Checked || rbExportMetaData.Checked) {
							//go to the source credentials form
							this.UseMapiUpload.Visible = true;
							if (this.FromExchange.Checked) {
								this.ImportFromCSV.Visible = true;
							}
							if (this.pfTreeRadio.Checked) {
								this.FolderFilterGroupBox.Visible = false;
							}
							// The export check that follows is a separate if, not an else. When
							// both hold, its assignment of AuthenticationTab replaces
							// SourceAuthentication.
							this.wizardPages1.SelectedTab = this.SourceAuthentication;
						} if (this.exportToPST.Checked || this.ExportDumpster.Checked||this.pfFilteredExport.Checked||this.ExportPSTFiltered.Checked || this.FixContactItems.Checked || this.ExportPFOnlineToPst.Checked||eDiscoExport.Checked || rbExportMetaDataOffice365.Checked) {
							//depending on the type of export go to the log on page					
                            if (this.ExportDumpster.Checked) {
                                // Dumpster export hides exExportDumpsterCheck on the export tab,
                                // and every other export mode shows it.
                                exExportDumpsterCheck.Visible = false;
                            } else {
                                exExportDumpsterCheck.Visible = true;
                            }
							wizardPages1.SelectedTab = AuthenticationTab;
                            // This caption is what later sends the AuthenticationTab case down the
                            // export branch rather than the import branch.
                            this.authTabGroupBox.Text = "Source Administration Credentials";
                            //if there is a seat count greater than 1000 then show the option to not query the full 
                            //list of mailboxes from office365. This is done because this call can take a considerable amount of time
                            //for very large tenants
                            if (Licence != null && Licence.SeatCount > 1000)
                            {
                                skSkipGetMailboxes.Visible = true;
                                if (Licence.SeatCount <= 10000)
                                {
                                }
                                else
                                {
                                    skSkipGetMailboxes.Checked = true;
                                }
                            }
                        }
						// These checks run after the export block, so each one that holds
						// overrides the tab chosen above for the same press. Cross-tenant copy,
						// checked last among them, wins over the archive and sync choices.
						if (this.ImportFromArchive.Checked) {
							wizardPages1.SelectedTab = SourceOnPremExchange2010;
						}
                        if (this.SyncPSTwithMailbox.Checked)
                        {
                            wizardPages1.SelectedTab = AuthenticationTab;
                        }

                        if (this.CrossTennantCopyCheck.Checked)
                        {
                            this.wizardPages1.SelectedTab = SrcTennant;
                        } 
                        
                        // Public folder exports reuse the authentication text with the noun
                        // swapped. Replace does nothing if the text was already changed.
                        if (ExportPFOnlineToPst.Checked || this.pfFilteredExport.Checked) {
                            authTabText.Text = authTabText.Text.Replace("mailboxes", "Public Folders");
                        }
						//if an on prem exchange is selected then skip the third page and go straight to
						//the logon as you will not be collecting any PST files - they will just be dumped in to a datatable
                        if (ExportOnPremise.Checked || OnPremExportPublicFolder.Checked) {							
                            // For on-premises exports, blank source fields are prefilled from the
                            // current Windows session. The DNS domain fills the domain controller
                            // and domain fields, and the logged-on user name fills the account
                            // field. Values already typed are kept.
                            if (string.IsNullOrEmpty(dcServerNameValue.Text)) {							
                                dcServerNameValue.Text = Environment.GetEnvironmentVariable("UserDNSDomain");							
                            }							
                            if (string.IsNullOrEmpty(SourceUserName.Text)) {							
                                SourceUserName.Text = Environment.GetEnvironmentVariable("Username");							
                            }
                            if (string.IsNullOrEmpty(SourceDomain.Text)) {							
                                SourceDomain.Text = Environment.GetEnvironmentVariable("UserDNSDomain");							
                            }
                            this.wizardPages1.SelectedTab = SourceAuthentication;							
                            this.PostMigGroup.Visible = false;
						}

                        // Wave15ImportPF shows its warning as a modal dialog before moving on,
                        // then hides the tenant, MAPI and post-migration options for this mode.
                        if (Wave15ImportPF.Checked) {
                            string PubFolderOnPremToExchangeWarnings = Utils.Messages.PublicFolderBetaPSTImportWarning();
                            GenericWarning pfIW = new GenericWarning("Public Folder Import warning", 210, 1000, PubFolderOnPremToExchangeWarnings, true, true);
                            pfIW.ShowDialog();
                            wizardPages1.SelectedTab = SourceAuthentication;
                            prvTennant.Visible = false;
                            UseMapiInstedofRP.Visible = false;
                            this.PostMigGroup.Visible = false;
                        }
					}
                    // Back is enabled after any home page choice, whichever branch ran above.
                    this.BackButton.Enabled = true; 
                    break;
                case "SourceAuthentication":
                    {
                        // ROHOptions starts hidden and is shown again only after a source mailbox
                        // list loads.
                        this.ROHOptions.Visible = false;
                        //when entering credentials in the source authentication form, this click can be for a bunch of types so need to check them all here
                        if (this.FromExchange.Checked
                            || this.ImportFromArchive.Checked
                            || rbCopyMetaData.Checked
                            || rbExportMetaData.Checked) {
                            // Source credentials are checked against AD first. If TestAdCreds
                            // returns false, the tab stays where it is and nothing else in this
                            // branch runs.
                            mbMigrateAutoComplete.Visible = true;
                            //if migrating from an archive of on prem or a source on prem exchange then follow this code path
                            if (Utilities.Utils.TestAdCreds(
                                    this.dcServerNameValue.Text
                                   , this.ExchangeServerValue.Text
                                   , this.SourceUserName.Text
                                   , this.SourcePassword.Text
                                   )) {
                                //Create a profile for all mailboxes - mapi is must less flaky than webdav
                                if (saTestMapiConnectivity.Checked) {
                                    // When saTestMapiConnectivity is checked, an on-premises MAPI
                                    // profile is created with the source account before any
                                    // mailboxes are listed. mbUseROH is passed through to that
                                    // call.
                                    RDOUtils.OnPremProfileCreate(
                                        RDOUtils.LoadRedemptionDlls()
                                        , mbUseROH.Checked
                                        , this.SourceUserName.Text
                                        , this.SourcePassword.Text
                                        , this.SourceDomain.Text
                                        , ExchangeServerValue.Text
                                        , SourceUserName.Text
                                        );
                                }
                                //THis gets the list of ALL MAILBOXES
                                if (!ImportFromArchive.Checked) {
                                    // Archive imports skip this AD lookup and keep the current
                                    // contents of smSourceMailboxList.
                                    smSourceMailboxList = Utilities.Utils.GetMailboxesFromAd(
                                                                         this.dcServerNameValue.Text
                                                                       , this.ExchangeServerValue.Text
                                                                       , this.SourceUserName.Text
                                                                       , this.SourcePassword.Text
                                                                       );
                                }
                                // An empty list leaves the user on this tab. A non-empty one moves
                                // on to the destination credentials with the mailbox root and
                                // mailbox mode preselected.
                                if (smSourceMailboxList.Count > 0) {
                                    SelPST.Text = "Select Mailbox";
                                    wizardPages1.SelectedTab = AuthenticationTab;
                                    this.ImportDetailsGroup.Text = "Mailbox Details";
                                    this.RootOfMailbox.Checked = true;
                                    this.MailboxRadio.Checked = true;
                                    ROHOptions.Visible = true;
                                    if (SetForwardPostMig.Checked) {
                                        UseMapiInstedofRP.Visible = false;
                                    }
                                    // Metadata export jumps past the destination to MetaData and
                                    // disables Next. This method has no case for the MetaData tab.
                                    if (rbExportMetaData.Checked) {
                                        wizardPages1.SelectedTab = MetaData;
                                        NextButton.Enabled = false;
                                    }
                                }
                            }
                        } else if (ExportOnPremise.Checked || OnPremExportPublicFolder.Checked) {
                            // On-premises mailbox export lists the source mailboxes and goes
                            // straight to ExportTab, with no destination credentials step.
                            FolderFilterExportGroup.Visible = true;
                            SourceExportOptionsGroups.Visible = true;
                            if (ExportOnPremise.Checked) {
                                smSourceMailboxList = Utilities.Utils.GetMailboxesFromAd(
                                                              this.dcServerNameValue.Text
                                                            , this.ExchangeServerValue.Text
                                                            , this.SourceUserName.Text
                                                            , this.SourcePassword.Text
                                                            );
                                if (smSourceMailboxList.Count > 0) {
                                    dmDestinationMailboxList = new Dictionary<string, GMMailbox>();
                                    foreach (GMMailbox GM in smSourceMailboxList) {
                                        if (GM.PrimarySMTPAddress != null && GM.PrimarySMTPAddress != "") {
                                            if (!dmDestinationMailboxList.ContainsKey(GM.PrimarySMTPAddress)) {
                                                dmDestinationMailboxList.Add(GM.PrimarySMTPAddress, GM);
                                            } else {
                                                System.Windows.Forms.MessageBox.Show(
                                                      "Duplicate Object detected for SMTPAddress : "
                                                    + GM.PrimarySMTPAddress
                                                    + "Object will be skipped"
                                                    , "Duplicate SMTPAdddress Detected Warning"
                                                    );
                                            }
                                        }
                                    }
                                    wizardPages1.SelectedTab = ExportTab;
                                    NextButton.Text = "Start Export";
                                }
                            } else {
                                // On-premises public folder export checks the AD credentials, then
                                // copies them into the admin fields that the export thread later
                                // reads.
                                if (Utilities.Utils.TestAdCreds(
                                        this.dcServerNameValue.Text
                                       , this.ExchangeServerValue.Text
                                       , this.SourceUserName.Text
                                       , this.SourcePassword.Text
                                       )) {
                                    // The public folder picker signs in with the admin fields, which this path skips; an account without
                                    // its domain gets the UPN domain, as the export's EWS sign-in does.
                                    unUserName.Text = SourceUserName.Text.Contains("@") ? SourceUserName.Text : SourceUserName.Text + "@" + SourceDomain.Text;
                                    pnPassword.Text = SourcePassword.Text;
                                    wizardPages1.SelectedTab = ExportTab;
                                    PFExportGroupOptions.Visible = true;
                                    SourceExportOptionsGroups.Visible = false;
                                    FolderFilterExportGroup.Visible = false;
                                    NextButton.Text = "Start Export";
                                }
                            }
                        } else {
                            this.SelPST.Text = "Select Folder";
                            // Wave15ImportPF advances only when the AD credentials test passes,
                            // but the relabelling below runs either way.
                            if (Wave15ImportPF.Checked ) {
                                if (Utilities.Utils.TestAdCreds(
                                        this.dcServerNameValue.Text
                                       , this.ExchangeServerValue.Text
                                       , this.SourceUserName.Text
                                       , this.SourcePassword.Text
                                       )) {
                                    wizardPages1.SelectedTab = AuthenticationTab;
                                }
                                ShowMBSize.Visible = false;
                                pfOptions.Visible = true;                  
                                authTabText.Text = authTabText.Text.Replace("mailboxes", "Public Folders");
                            } else {                                
                                wizardPages1.SelectedTab = AuthenticationTab;
                                this.ShowMBSize.Visible = true;
                                pfOptions.Visible = false;
                            }
                            this.ImportDetailsGroup.Text = "Folder Details";
                            this.MailboxRadio.Checked = true;
                            this.FolderPermsGroup.Visible = true;
                        }
                        // These label resets run after every branch of this case, whether or not
                        // the tab changed.
                        PstSizeLable.Visible = false;
                        fnFileNameLable.Text = "Name : ";
                        cpSourceName.Text = "Source :";
                        UsePSTName.Text = "Seperate Folder";
                        break;
                    }
                case "SrcTennant": {             
                        // exitWait is cleared while the wait dialog is up and set again once it
                        // closes. AuthenticationTab follows the same pattern.
                        exitWait = false;
                        Forms.waitdiag wdG = new Forms.waitdiag("Mailbox", "", "");
                        wdG.Show();
                        // The source tenant's mailboxes come back as a dictionary. Only its values
                        // are kept, copied into a new list that replaces smSourceMailboxList.
                        System.Collections.Generic.Dictionary<string, GMMailbox> d = 
                            RemotePowerShell.RemotePSUtils.GetMailboxesOffice365(
                              SrcTntUserName.Text
                            , SrcTntPassword.Text
                            , srcTennantMBSize.Checked
                            , false
                            , "");
                        List<GMMailbox> mbl = new List<GMMailbox>();
                        foreach (GMMailbox gm in d.Values) {
                            mbl.Add(gm);
                        }
                        smSourceMailboxList = mbl;
                        // With zero mailboxes the wait dialog still closes, but the wizard stays
                        // on SrcTennant.
                        if (smSourceMailboxList.Count > 0) {
                            SelPST.Text = "Select Mailbox";
                            wizardPages1.SelectedTab = AuthenticationTab;
                            this.ImportDetailsGroup.Text = "Mailbox Details";
                            this.RootOfMailbox.Checked = true;
                            this.MailboxRadio.Checked = true;
                        }
                        wdG.Close();
                        exitWait = true;
                        break;
                    }
                case "SourceOnPremExchange2010":
                    {
                        //get the on prem settings
                        this.Cursor = Cursors.WaitCursor;
                        // The wait cursor is reset after the try/catch, so it is restored whether
                        // or not the remote calls throw.
                        try {
                            SelPST.Text = "Select Mailbox";
                            // Archives are listed through remote PowerShell on the server named in
                            // src2010rpRemotePowershellServer.
                            smSourceMailboxList = RemotePSUtils.GetArchivesOnPrem(
                                    this.src2010unUserName.Text
                                   , this.src2010pnPassword.Text
                                   , this.src2010rpRemotePowershellServer.Text
                                   );
                            if (smSourceMailboxList.Count > 0) {
                                SelPST.Text = "Select Mailbox";
                                wizardPages1.SelectedTab = AuthenticationTab;
                                ImportDetailsGroup.Text = "Mailbox Details";
                            }
                            // OnPremEWSURL comes either from Autodiscover, as the Url of the
                            // service that EWSUtils returns, or from the URL the user typed.
                            if (src2010UseAutoDiscover.Checked) {
                                OnPremEWSURL = EWSUtils.GetExchangeService(
                                          src2010unUserName.Text
                                        , src2010pnPassword.Text
                                        , src2010adDomain.Text
                                        , false
                                        , false
                                        ).Url.ToString();
                            } else {
                                OnPremEWSURL = src2010UewsURL.Text;
                            }
                            // This moves to AuthenticationTab even when the archive list was
                            // empty. An exception from either remote call skips the move and
                            // leaves the tab unchanged.
                            wizardPages1.SelectedTab = AuthenticationTab;
                        } catch (Exception er) {
                            MessageBox.Show("Error getting Onprem Settings : " + er.Message);
                        }
                        this.Cursor = Cursors.Default;
                        break;
                    }
				case "AuthenticationTab":
					// Only blank fields are rejected here. The return happens before the wait
					// dialog opens and before exitWait is touched.
					if (this.unUserName.Text.Length == 0 || this.pnPassword.Text.Length == 0) {
						//poor mans validation need to do this everywhere
						MessageBox.Show("You have entered a blank username or password check credentials and try again", "Blank credentials error");
						return;
					}
					ResetImportGUI();
					// showWarningNoLicence is set only when a public folder lookup fails with a
					// message containing 401. Later it stops Wave15ImportPF from moving on to
					// PublicFolderFrom.
					bool showWarningNoLicence = false;					
					exitWait = false;
                    // The wait dialog's wording depends on the mode. It says Public Folder for the
                    // four public folder modes, with an EWS message and title only when pfrUseEWS
                    // is checked.
                    string controlText = "Mailbox";
                    string waitTitle = "";
                    string waitMessage = "";
                    // SplitPoint and its label are shown for the three public folder export modes,
                    // and the EWS enumeration option only for the two online ones.
                    if (ExportPFOnlineToPst.Checked || OnPremExportPublicFolder.Checked || pfFilteredExport.Checked) {
                        if (ExportPFOnlineToPst.Checked|| pfFilteredExport.Checked) {
                            pfExportUseEWSEnum.Visible = true;
                        } else {
                            pfExportUseEWSEnum.Visible = false;
                        }
                        this.SplitPoint.Visible = true;
                        ExportSplitLable.Visible = true;
                    }
                    if (Wave15ImportPF.Checked || ExportPFOnlineToPst.Checked || pfFilteredExport.Checked || ImportPSTToPublicFolder.Checked) {
                        controlText = "Public Folder";
                        if (this.pfrUseEWS.Checked) {
                            waitMessage = "EWS Connection";
                            waitTitle = "Connecting via EWS and retrieving Public Folders";
                        }
                    }
					Forms.waitdiag wd = new Forms.waitdiag(controlText, waitMessage, waitTitle);
					wd.Show();
					if (Wave15ImportPF.Checked) {
                        // Wave15ImportPF first checks for a public folder mailbox. If there is
                        // none, a warning is shown and no folder list is loaded on this press.
                        if (!RemotePSUtils.CheckPublicFolderMailbox(unUserName.Text, pnPassword.Text)) {
                            GenericWarning NPFMB = new GenericWarning("No Public Folder Mailbox", 200, 900, Utils.Messages.NoPublicFolderMailboxWarning(), true, false);
                            NPFMB.ShowDialog();
                        } else if (pfrUseEWS.Checked) {
							try {
                                if (pfrGrantRights.Checked) {
                                    // With pfrGrantRights checked, the admin account is granted
                                    // rights from the public folder root "\" before the folders
                                    // are read.
                                    RemotePowerShell.RemotePSUtils.AddPublicFolderPermissions(unUserName.Text, pnPassword.Text, unUserName.Text, @"\", false);
                                }
                                // Calling BeginInvoke and then EndInvoke straight away runs
                                // GetPublicFolderViaEWS on a pool thread, but this UI thread still
                                // waits for it to finish. EndInvoke rethrows any exception from
                                // the call, so the catch below sees it.
                                SelectPublicFolderEWSDelegate del = new SelectPublicFolderEWSDelegate(EWSUtils.GetPublicFolderViaEWS);
								IAsyncResult ar = del.BeginInvoke(unUserName.Text, pnPassword.Text, unUserName.Text,  null, null);
								del.EndInvoke(ar);
							} catch (System.Exception ex) {
								// Only errors whose message contains 401 are reported. Any other
								// exception is dropped and the case carries on to the common code
								// below.
								if (ex.Message.Contains("401")) {
									MessageBox.Show("Authentication error check username and password");
									showWarningNoLicence = true;
								}
							}
						} else {
				            // Without EWS, the folder list comes from remote PowerShell. It is
				            // limited to pfoLimitNum entries unless pfOUnlimited is checked, and
				            // Decimal.ToInt32 drops any fraction of that value.
				            DestinationPublicFolder = RemotePSUtils.GetPublicFolderList(unUserName.Text, pnPassword.Text, pfOUnlimited.Checked, Decimal.ToInt32( pfoLimitNum.Value));
						}
					} else if (ExportPFOnlineToPst.Checked || pfFilteredExport.Checked || ImportPSTToPublicFolder.Checked) {
						try {
                            if (ImportPSTToPublicFolder.Checked) {
                                // Unlike the Wave15 path, a missing public folder mailbox here
                                // only produces a warning, and the EWS lookup still runs.
                                if (!RemotePSUtils.CheckPublicFolderMailbox(unUserName.Text, pnPassword.Text)) {
                                    GenericWarning NPFMB = new GenericWarning("No Public Folder Mailbox", 200, 900, Utils.Messages.NoPublicFolderMailboxWarning(), true, false);
                                    NPFMB.ShowDialog();
                                }
                            }
                            if (pfrGrantRights.Checked) {
                                RemotePowerShell.RemotePSUtils.AddPublicFolderPermissions(unUserName.Text, pnPassword.Text, unUserName.Text, @"\", false);
                            }                            
                            SelectPublicFolderEWSDelegate del = new SelectPublicFolderEWSDelegate(EWSUtils.GetPublicFolderViaEWS);
                            IAsyncResult ar = del.BeginInvoke(unUserName.Text, pnPassword.Text, unUserName.Text, null, null);
                            del.EndInvoke(ar);
                            // After the folders load, an import goes to FromPSTTab with throttle
                            // switching and impersonation on. An export picks eDiscoveryTab,
                            // FilterTab or ExportTab in that order of precedence.
                            if (ImportPSTToPublicFolder.Checked) {
                                this.wizardPages1.SelectedTab = FromPSTTab;
                                useThrottleSwitching.Visible = true;
                                useThrottleSwitching.Checked = true;
                                UseEWSImpersonation.Checked = true;
                                NextButton.Text = "Start Import";
                            } else { 
                                if (this.eDiscoExport.Checked) {
                                    wizardPages1.SelectedTab = eDiscoveryTab;
                                } else if (this.pfFilteredExport.Checked) {
                                    FilterGroup.Text = "Export Fitler";
                                    wizardPages1.SelectedTab = this.FilterTab;
                                } else {
                                    this.wizardPages1.SelectedTab = this.ExportTab;
                                }
                                PFExportGroupOptions.Visible = true;
                                SourceExportOptionsGroups.Visible = false;
                                FolderFilterExportGroup.Visible = false;
                                // Filtered export keeps the current Next text, because the
                                // FilterTab case sets it on the following press.
                                if (!this.pfFilteredExport.Checked) {
                                    this.NextButton.Text = "Start Export";
                                }
                            }
                        } catch (System.Exception ex) {
							if (ex.Message.Contains("401")) {
								MessageBox.Show("Authentication error check username and password");
								showWarningNoLicence = true;
							}
						}
					} else {
						// DetectVersion runs on a background thread, so the UI is not blocked and
						// the thread does not keep the process alive on exit. Nothing in this
						// method waits for it.
						if (Office365DestRadio.Checked) {							
                            Thread versionDetectThread = new Thread(() => {
                                DetectVersion();
                            });
                            versionDetectThread.IsBackground = true;
                            versionDetectThread.Start();                            
						}
						if (this.Office365DestRadio.Checked) {
                            // With skSkipGetMailboxes checked, dmDestinationMailboxList is left as
                            // it was. The later check still lets the wizard advance because the
                            // box is checked.
                            if (!skSkipGetMailboxes.Checked) {
                                if (this.UseMapiInstedofRP.Checked) {
                                    this.Cursor = Cursors.WaitCursor;
                                    // BeginInvoke returns at once, and the result goes to
                                    // AfterMailboxesFromGal with "stateval" as the state object.
                                    // This method does not wait for that callback.
                                    MailboxesFromGalDelegate del = new MailboxesFromGalDelegate(MailboxesFromGal);
                                    IAsyncResult r = del.BeginInvoke(unUserName.Text, pnPassword.Text, unUserName.Text, true, new AsyncCallback(AfterMailboxesFromGal), "stateval");
                                } else {
                                    // A custom filter longer than one character is wrapped in
                                    // braces when it does not start with "{". For example, Name
                                    // -like 'a*' becomes {Name -like 'a*'}, while a one-character
                                    // filter is passed unchanged. The discovery-only radio,
                                    // checked after it, replaces any custom text.
                                    string filter = "";
                                    if (this.authTABFilterGetMailbox.Checked) {
                                        if (GetMailboxCustomFilterRadio.Checked) {
                                            filter = GetMailboxCustomFilterTextBox.Text;
                                            if (filter.Length > 1) {
                                                if (filter.Substring(0, 1) != "{") {
                                                    filter = "{" + filter  + "}";
                                                }
                                            }
                                        }
                                        if (GetMailobxDiscMailboxOnlyRadio.Checked) {
                                            filter = "{Recipienttypedetails -eq 'DiscoveryMailbox'}";
                                        }
                                    }
                                    // The fourth argument is true only for soft-deleted export;
                                    // otherwise the two calls are identical.
                                    if (ExportSoftDelete.Checked) {
                                        dmDestinationMailboxList = RemotePSUtils.GetMailboxesOffice365(
                                                                        unUserName.Text
                                                                     ,pnPassword.Text
                                                                     ,this.ShowMBSize.Checked
                                                                     ,true
                                                                     , filter);
                                    } else {
                                        dmDestinationMailboxList = RemotePSUtils.GetMailboxesOffice365(
                                                                        unUserName.Text
                                                                     , pnPassword.Text
                                                                     , this.ShowMBSize.Checked
                                                                     , false
                                                                     , filter);
                                    }
                                }
                            }
						} else {
							// Destinations other than Office 365 list mailboxes through the
							// on-premises server named in casServerTextBox.
							dmDestinationMailboxList = RemotePSUtils.GetMailboxesOnPrem(
                                    unUserName.Text
							      , pnPassword.Text
							      , this.casServerTextBox.Text
							      );
						}
					}
				    // For eDiscovery export, a separate runspace checks the discovery role and
				    // shows a warning if it is missing. The runspace is then closed and disposed.
				    // Any exception in this block is ignored, so the check never stops the wizard.
				    if (eDiscoExport.Checked) {
				        try {
				            Runspace rsTest = RemotePSUtils.GetRunspace(unUserName.Text, pnPassword.Text);
				            if (!RemotePSUtils.CheckDiscoveryRole(rsTest, unUserName.Text)) {
				                string DiscoPermWarnings = Utils.Messages.DiscoveryManagementRoleNotAssigned();
				                GenericWarning psIW = new GenericWarning("Discover Management Role warning", 200, 900, DiscoPermWarnings, true, true);
				                psIW.ShowDialog();
				            }
				            if (rsTest!=null) {
				                rsTest.Close();
				                rsTest.Dispose();
				                rsTest = null;
                                System.GC.Collect();
				            }
				        } 
                        catch (Exception ) { }
                    }
				    // The wait dialog closes here on every path that reaches this point, including
				    // lookups that failed and were caught above.
				    wd.Close();
					exitWait = true;					
					// pstImportdt is cleared and rebound before the columns are sized. Indices 0
					// to 6 require the bound table to have at least seven columns.
					pstImportdt.Clear();
                    //moved here for new import as well
                    pstImportGrid2.DataSource = pstImportdt;					
					pstImportGrid2.Columns[0].Visible = false;
					pstImportGrid2.Columns[1].Width = 50;
					pstImportGrid2.Columns[2].Width = 180;
					pstImportGrid2.Columns[3].Width = 180;
					pstImportGrid2.Columns[4].Width = 70;
					pstImportGrid2.Columns[5].Width = 70;
					pstImportGrid2.Columns[6].Width = 70;
					pstImportGrid2.Refresh();
					ImportFinishedGrid.Refresh();					        
					// The wizard advances only when there is at least one destination mailbox or
					// the lookup was skipped. Otherwise it stays on this tab, apart from the
					// Wave15ImportPF and metadata jumps below.
					if (dmDestinationMailboxList.Count > 0 || skSkipGetMailboxes.Checked) {
                        //we are moving TO Office365/Exchange OnPrem SOURCE and need to do work on the Export of PST files
                        if (this.authTabGroupBox.Text == "Source Administration Credentials") //this is the export path
                        {
                            //if it is a filtered export
                            if (ExportPSTFiltered.Checked || pfFilteredExport.Checked) {
                                // Filtered exports go to FilterTab, where this caption becomes the
                                // visible heading.
                                FilterGroup.Text = "Export Fitler";
                                wizardPages1.SelectedTab = FilterTab;
                            } else {
                                //if it is not move right along to the export tab
                                wizardPages1.SelectedTab = ExportTab;
                                // Contact fix reuses the export tab with relabelled queue controls
                                // and hides the dumpster and impersonation options.
                                if (FixContactItems.Checked) {
                                    this.NextButton.Text = "Start Fix";
                                    exExportDumpsterCheck.Visible = false;
                                    exUseImpersonation.Visible = false;
                                    expMailbox.Text = "Process Mailbox";
                                    expArchive.Text = "Process Archive";
                                    AddToExportQueue.Text = "Add to Fix Queue";
                                    this.ExportQueueGroup.Text = "Fix Queue";
                                } else {
                                    // eDiscoExport goes to eDiscoveryTab without relabelling Next.
                                    // rbExportMetaDataOffice365 then replaces whatever tab was
                                    // chosen with MetaData.
                                    if (eDiscoExport.Checked) {
                                        wizardPages1.SelectedTab = eDiscoveryTab;
                                    } else {
                                        this.NextButton.Text = "Start Export";
                                    }
                                    if (rbExportMetaDataOffice365.Checked) {
                                        wizardPages1.SelectedTab = MetaData;
                                    }
                                }

                            }
                        } else {
                            //we are moving FROM Office365/Exchange OnPrem SOURCE and need to do work on the Import of mailboxes/folders
                            FilterString = "";
                            // FilterString is cleared before either import path so that a filter
                            // built on an earlier pass does not carry over. FilterTab rebuilds it
                            // when a filtered import is chosen.
                            if (ImportPSTFiltered.Checked) {
                                FilterGroup.Text = "Import Fitler";
                                wizardPages1.SelectedTab = FilterTab;
                            } 
                            else {
                                // With pstNewInterface, a plain PST import goes to ImportSelect
                                // with throttle switching and impersonation on; other imports use
                                // FromPSTTab. Both tabs call FromPSTStart on the next press.
                                if (pstNewInterface && FromPSTRadio.Checked) {
                                    wizardPages1.SelectedTab = ImportSelect;
                                    useThrottleSwitching.Visible = true;
                                    useThrottleSwitching.Checked = true;
                                    UseEWSImpersonation.Checked = true;
                                } else {
                                    this.wizardPages1.SelectedTab = this.FromPSTTab;
                                }
                                this.NextButton.Text = "Start Import";
                            }
                        }
					}
					// Wave15ImportPF moves to PublicFolderFrom unless a 401 was seen above,
					// overriding any tab chosen earlier in this case.
					if (Wave15ImportPF.Checked&& !showWarningNoLicence) {
						wizardPages1.SelectedTab = PublicFolderFrom;
						disableStopButton(false, NextButton);
						useThrottleSwitching.Checked = true;
						UseEWSImpersonation.Checked = true;
					}
					// With a licence, more than 120% of the seat count shows a warning and closes
					// the form. For example, 100 seats allows 120 mailboxes and 121 triggers it.
					// Contact fix is exempt from the check.
					if (IsLicenced && Licence != null) {
					    if (!FixContactItems.Checked) {
					        if (MailboxCount > Licence.SeatCount*1.2) {
					            LicenseWarning LW =
					                new LicenseWarning("You have exceeded your seat count for this licence Seat Count : " +
					                                   Licence.SeatCount + "  number of Mailboxes : " +
					                                   dmDestinationMailboxList.Count +
					                                   ". Please contact info@pridavex.com to obtain an updated license for your seat count", true);
					            LW.ShowDialog();
					            this.Close();
					        }
					    } else {
					        //we don't want this limited in the contact scrub tool
					    }
                    } else {
						// Without a licence, the title is marked as a demo. The Contains check
						// stops the suffix from being appended again on later presses.
						if (!FixContactItems.Checked) {
							if (!this.Text.Contains("Demo")) {
								this.Text = this.Text + " Demo only 15 Items per folder supported";
							}
						}
					}
                    // Metadata copy or export ends on MetaData with Next disabled, overriding any
                    // tab chosen above.
                    if (rbCopyMetaData.Checked || rbExportMetaData.Checked) {
                        wizardPages1.SelectedTab = MetaData;
                        NextButton.Enabled = false;

                    }					
					break;
				case "FilterTab":
					// Imports and private-tenant exports use FilterString, built by
					// buildFilterString. All other exports use AQSString, which is emptied before
					// buildAQSString rebuilds it.
					if (ImportPSTFiltered.Checked || prvTennant.Checked) {
						buildFilterString();
						if (prvTennant.Checked) {
							wizardPages1.SelectedTab = ExportTab;
							NextButton.Text = "Start Export";
						} else {
							if (pstNewInterface && this.ImportPSTFiltered.Checked) {
								wizardPages1.SelectedTab = ImportSelect;
								useThrottleSwitching.Visible = true;
								useThrottleSwitching.Checked = true;
								UseEWSImpersonation.Checked = true;
							} else {
								wizardPages1.SelectedTab = FromPSTTab;
							}
							this.NextButton.Text = "Start Import";
						}
					} else {
						AQSString = "";
						buildAQSString();
						wizardPages1.SelectedTab = ExportTab;
						if (FixContactItems.Checked) {
                            this.NextButton.Text = "Start Fix";
                        } else {
							this.NextButton.Text = "Start Export";
						}
					}
					break;
				// Both PST import tabs start the same import routine.
				case "FromPSTTab":                    
					FromPSTStart();
					break;
                case "ImportSelect":
                    FromPSTStart();
                    break;
                // On ProcessingPage, Next acts as Stop. The two flags tell the worker to stop,
                // then the thread is aborted if it is still alive.
                case "ProcessingPage":
					//cancel button turn off the import threads and enumerate the success stats on datatable
					if (ProcessThread != null) {
						ApplicationStop = true;
						RunThreadOkay = false;
						if (ProcessThread.IsAlive) {
                            ProcessThread.Abort();
						}	
						try {
							ApplicationStop = true;
                            RunThreadOkay = false;
                        } catch { }
						//set the datasource to the datatable for the import/export
						Utilities.Utils.DebugLog("User initated cancel - finalizing processes", false);
						// Rows that are not already Successful are marked Cancelled. pstExportdt
						// being non-null selects the export table. The status column is index 6 in
						// the export table and in the ordinary import table, but index 4 in the
						// Wave15ImportPF import table.
						if (pstExportdt != null) {
							foreach (DataRow dr in pstExportdt.Rows) {
								if (dr[6].ToString() != "Successful") {
									dr[6] = "Cancelled";
								}
							}
						} else if (Wave15ImportPF.Checked) {
							foreach (DataRow dr in pstImportdt.Rows) {
								if (dr[4].ToString() != "Successful") {
									dr[4] = "Cancelled";
								}
							}
						} else {
							foreach (DataRow dr in pstImportdt.Rows) {
								if (dr[6].ToString() != "Successful") {
									dr[6] = "Cancelled";
								}
							}
						}
					}
					// Next stays disabled after cancelling, so the run cannot be stopped a second
					// time from here.
					NextButton.Enabled = false;

					break;
				// ExportTab is where a run starts. ApplicationStop is cleared so the worker
				// threads may run.
				case "ExportTab":
                    //this is the import PST part of the program or the export EXCHNAGE part					
					ApplicationStop = false;
					SetFolderSizeVisablity(true);
					LogTextBox.ResetText();
					// An empty queue shows a message and stays on this tab.
					if (this.pstExportdt.Rows.Count > 0) {
						//serialize the Queue so that there is a backup of this in case the application breaks. It is deserialized and run
						//from here manually.
						if (!Directory.Exists(Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ExportHistory")) {
							Directory.CreateDirectory(Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ExportHistory");
						}
						// A backup of pstExportList is written as XML by DataContractSerializer to
						// a file named from the row count and the current time to the minute. A
						// second run in the same minute with the same count overwrites it. A
						// failure here is only logged, and the export still starts.
						string FilePath = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ExportHistory\" + this.pstExportdt.Rows.Count.ToString() + " Mailboxes on " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".exp";
						try {
							DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, ExportQueueItem>));
							FileStream writer = new FileStream(FilePath, FileMode.Create);
							ser.WriteObject(writer, pstExportList);
							writer.Flush();
							writer.Close();
						} catch (Exception ex) {
							Utilities.Utils.DebugLog("Problems with History file serialization can be ignored : " + ex.Message, false);
						}
						ImportQueueBox.Text = "Import Queue";
						// The working directory and debug log paths carry a timestamp to the
						// second, so each run gets its own.
						WorkingDirectory = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\Working\" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss");
                        LogPath = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\Logs\DebugLog" + DateTime.Now.ToString("yyyy-MM-ddHH-mm-ss") + ".log";
                        ExportErrorsRoot = Environment.GetEnvironmentVariable("userprofile") + @"\Pridavex\ExchangeMigrator\ExportErrors";
						ExportErrors = ExportErrorsRoot;					
						bool return1 = false;
						if (!Beta) {
							if (!FixContactItems.Checked && IsLicenced) {
								if (!ExportOnPremise.Checked && !OnPremExportPublicFolder.Checked) {									
									//if our domain is not on the list then if not beta then give them a chance to buy it
									string domain = unUserName.Text.Substring(unUserName.Text.IndexOf('@') + 1);
									if (!LicencedDomains.ContainsKey(domain.ToLower())) {
										if (!Freebie) {
											System.Windows.Forms.MessageBox.Show("There is no license for the domain " + domain + ". Please contact info@pridavex.com to obtain a license key for this domain.");
											return1 = true;
										}
									}
								}
							}
						}
						// This break leaves the switch with nothing started and Back still
						// enabled.
						if (return1)
							break;
						//we are good from here - the license has been checked
						this.BackButton.Enabled = false;
						RunThreadOkay = true;
						if (FixContactItems.Checked) {
							this.NextButton.Text = "Stop Fix";
						} else {
							this.NextButton.Text = "Stop Export";
						}
						PSTQueueGroupBox.Text = "Export Queue";
						cpSourceName.Text = "Source :";
						cpTargetName.Text = "PST Name : ";
						ImportStreamBox.Visible = false;
						ImportQueueBox.Visible = true;
						// Status is added only when the table has its six base columns, so
						// re-entering this tab does not add it twice.
						if (pstExportdt.Columns.Count == 6) {
							pstExportdt.Columns.Add("Status");
						}
						// Bound once Status is in the table: a grid bound before does not show a column added
						// later under Mono, and the Sort below reads Columns[6].
						pstImportGrid2.DataSource = pstExportdt;
						// Every row is reset to Queued, including rows left Cancelled or
						// Successful by an earlier run.
						foreach (DataRow dr in pstExportdt.Rows) {
							dr[6] = "Queued";
						}
                        // The log link column binds to PublicFolder or Mailbox depending on the
                        // mode. The double-click handler is attached together with the column.
                        if (pstImportGrid2.Columns.Count == 7)
                        {
                            DataGridViewLinkColumn linkColumn = new DataGridViewLinkColumn();
                            if (OnPremExportPublicFolder.Checked || ExportPFOnlineToPst.Checked || pfFilteredExport.Checked) {
                                linkColumn.DataPropertyName = "PublicFolder";
                            } else {
                                linkColumn.DataPropertyName = "Mailbox";
                            }
                            linkColumn.HeaderText = "LogLink";
                            linkColumn.Width = 260;
                            if (!pstImportGrid2.Columns.Contains(linkColumn))
                            {
                                pstImportGrid2.Columns.Add(linkColumn);
                                this.pstImportGrid2.CellContentDoubleClick += ImportGrid_CellContentClick;
                            }
                        }
						pstImportGrid2.Columns[0].Visible = false;
						pstImportGrid2.Columns[1].Width = 170;
						pstImportGrid2.Columns[2].Width = 100;
						pstImportGrid2.Columns[3].Width = 100;
						pstImportGrid2.Columns[4].Visible = false;
						pstImportGrid2.Columns[5].Width = 138;
						// Sorting ascending on Status orders rows by their state text.
						pstImportGrid2.Sort(pstImportGrid2.Columns[6], ListSortDirection.Ascending);
						pstImportGrid2.Columns[6].Width = 80;
						pstImportGrid2.Refresh();
						// These are process-wide HTTP settings for the worker. They allow up to 10
						// connections per endpoint, drop idle connections after 5000 ms, allow TLS
						// 1.0 to 1.2, and accept a server certificate only when the SSL policy
						// reports no errors. They apply to every later web request in the process.
						ServicePointManager.DefaultConnectionLimit = 10;
						ServicePointManager.MaxServicePointIdleTime = 5000;						
						ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
						System.Net.ServicePointManager.ServerCertificateValidationCallback = ((Security.RemoteCertificateValidationCallback)((object certSender, X509Certificate cert, X509Chain chain, Security.SslPolicyErrors error) => { return error == Security.SslPolicyErrors.None; }));
						wizardPages1.SelectedTab = ProcessingPage;
                        // exportBatches starts empty for each run.
                        exportBatches = new Dictionary<string, List<ItemIdType>>();
						// The MAPI-only routine serves on-premises export, public folder export
						// and PrvUseMapiOnly, with inputs that depend on the mode. PrvUseMapiOnly
						// uses the admin fields with FilterString, online public folders use the
						// admin fields with AQSString, and on-premises uses the source fields with
						// FilterString. Every other mode uses the EWS and MAPI routine with
						// AQSString.
						if (ExportOnPremise.Checked || PrvUseMapiOnly.Checked || OnPremExportPublicFolder.Checked || ExportPFOnlineToPst.Checked || pfFilteredExport.Checked) {
							//if an onprem exchange then use MAPI - MAPI is faster
							if (PrvUseMapiOnly.Checked) {
								//route MAPI via EWS
								ProcessThread = new Thread(() => MainExportMAPIOnly(unUserName.Text, pnPassword.Text, true, FilterString, false));
							} else if (ExportPFOnlineToPst.Checked || pfFilteredExport.Checked) {
                                // Public folder items are found through EWS, so the filter tab's AQS query is handed in.
                                ProcessThread = new Thread(() => MainExportMAPIOnly(unUserName.Text, pnPassword.Text, false, AQSString, false));
							} else {
								//should get a list of mailboxes here as they have not been entered by hand we have a list ready to go for this case
								ProcessThread = new Thread(() => MainExportMAPIOnly(SourceUserName.Text, SourcePassword.Text, false, FilterString, false));
							}
						} else {
							//EWS Export
							//work with queue
							ProcessThread = new Thread(() => MainExportEWSAndMAPI(unUserName.Text, pnPassword.Text, Office365DestRadio.Checked, AQSString));
						}

						// The thread is a background thread, so closing the form does not wait for
						// it. The ProcessingPage case stops it on demand.
						ProcessThread.IsBackground = true;
						ProcessThread.Start();
					} else {
						MessageBox.Show("There is nothing to export please add mailboxes to export to the Queue");
					}
					break;
				// On the last tab, Next closes the form.
				case "finishedTab":
					Close();
					break;

			}
			} else {
				// The warning is shown on each press while expired. appExpired is then set from
				// whether ApplicationExpriy has already passed, so an expiry date still in the
				// future unlocks the wizard for the next press.
				LicenseWarning LW = new LicenseWarning("Your license key expired on " + Licence.ApplicationExpriy.ToLongDateString() + "  Your grace period has also expired.  Please contact info@pridavex.com to obtain an updated license.", true);
				LW.ShowDialog();
				if (Licence.ApplicationExpriy < DateTime.Now) {
					appExpired = true;
				} else {
					appExpired = false;
				}
			}
		}
		#endregion
    }
}
