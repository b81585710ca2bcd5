/*
 * Builds Outlook/MAPI Exchange profiles for a Redemption RDOSession and logs the session on, then
 * copies folder trees and recipient data from an Exchange store into a PST. CreateExchangeProfile
 * can write a profile through ProfMan, patch its registry values and log on with it. When
 * Autodiscover is true, or when that profile logon throws, it instead logs on straight to the
 * mailbox over RPC over HTTP. CreateProfilePRV first posts an Autodiscover request, reads server
 * names from the XML reply, and writes them into the new profile's registry subkeys before logon.
 * The PST helpers work on a session that is already logged on: the two sync methods fill a
 * path-to-EntryID dictionary that later steps use to find parent folders, and DeepInspection
 * rewrites embedded messages whose recipients have empty provider ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Security;
using System.Management.Automation;
using Microsoft.Win32;
using NorraDor.Utilities;
using ProfMan;
using Redemption;
using System.Threading;

namespace NorraDor.RedemptionCode
{
	partial class RDOUtils
	{

		/// <summary>
		/// Returns the session it was given, logged on either through a named profile or, on the
		/// fallback path, directly to the mailbox. Credential is only passed along to the recursive
		/// call. SourceUserName and SourePassword are the values that reach
		/// ExchangeConnectionProperties. unUserName and ServerName are the unresolved name and
		/// server written into the profile.
		/// </summary>
		public static RDOSession CreateExchangeProfile (RDOSession rsRDOSession, NetworkCredential Credential, string unUserName, string SourceUserName, string SourePassword, string ServerName, bool Autodiscover) {

			// Property tags used as keys in the ProfMan property bag when the MSEMS service is
			// configured; each name says which unresolved field it fills.
			int PR_PROFILE_UNRESOLVED_NAME = 1711734814;

			int PR_PROFILE_UNRESOLVED_SERVER = 1711800350;

			// The profile name is the source user plus a fixed suffix, e.g. mailbox1 gives
			// mailbox1-MOExport. Any profile with this name is removed first, so each call starts
			// from a fresh profile.
			string lpszProfileName = SourceUserName + "-MOExport";

			string NamedRegistryProfile = "";

			Microsoft.Win32.RegistryKey nameKey = null;

			// Profile path: delete any old profile, create and configure it, patch its registry,
			// then log on. If the logon throws, the catch retries with Autodiscover true.
			if (!Autodiscover) {

				NamedRegistryProfile = "Software\\Microsoft\\Office\\16.0\\Outlook\\Profiles";

				// Opened writable because DeleteSubKeyTree needs write access. The Office 16.0 key
				// is tried first, and 15.0 only when 16.0 is absent.
				Microsoft.Win32.RegistryKey rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

				if (rKey1 == null) {
					NamedRegistryProfile = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles";

					rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);
				}

				if (rKey1 != null)
					if (rKey1 != null)
						if (rKey1.OpenSubKey(lpszProfileName) != null) {
							rKey1.DeleteSubKeyTree(lpszProfileName);
						}

				// The Windows Messaging Subsystem location is cleaned as well, so a leftover
				// profile under either root cannot clash with the name.
				NamedRegistryProfile = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";

				rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

				if (rKey1 != null)
					if (rKey1.OpenSubKey(lpszProfileName) != null) {
						rKey1.DeleteSubKeyTree(lpszProfileName);
					}

				// Do the initial creation.

				ProfMan.IProfiles pIProfiles = new ProfMan.ProfilesClass();

				// Adds the empty profile and an Exchange (MSEMS) service to it. Configure then
				// writes the unresolved name and server from the property bag.
				ProfMan.IProfile pIProfile = pIProfiles.Add(lpszProfileName, false, false);

				ProfMan.IService pIMailService = pIProfile.Services.Add("MSEMS", "Microsoft Exchange", false);

				ProfMan.PropertyBag pIPropertyBag = new ProfMan.PropertyBagClass();

				pIPropertyBag.Add(PR_PROFILE_UNRESOLVED_NAME, unUserName);

				pIPropertyBag.Add(PR_PROFILE_UNRESOLVED_SERVER, ServerName);

				pIMailService.Configure(0, 0, pIPropertyBag);

				nameKey = null;

				// Finds where ProfMan wrote the profile by probing the same three roots in order:
				// 16.0, then 15.0, then the messaging subsystem. NamedRegistryProfile ends up
				// holding the last path probed, and the loop below builds its subkey paths from
				// it.
				NamedRegistryProfile = "Software\\Microsoft\\Office\\16.0\\Outlook\\Profiles\\" + lpszProfileName;

				nameKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

				if (nameKey == null) {
					NamedRegistryProfile = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles\\" + lpszProfileName;

					nameKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

				}

				if (nameKey == null) {
					NamedRegistryProfile = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles\\" + lpszProfileName;

					nameKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);
				} else {
					// Reached when the profile was found under one of the Office keys rather than
					// the messaging subsystem root.
					Utils.DebugLog("Outlook 2013 Detected");
				}


				// Each service subkey of the profile that holds a value named 00036600 gets
				// 00036601 set to the four bytes shown. Subkeys without that value are left alone.
				string ValueName = "00036600";

				// Iterates the subkeys by name and reopens each one by full path with write
				// access, because SetValue needs a writable handle.
				foreach (string skeys in nameKey.GetSubKeyNames()) {
					Microsoft.Win32.RegistryKey nKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile + "\\" + skeys, true);


					foreach (string valuenames in nKey1.GetValueNames()) {
						if (valuenames == ValueName) {
							nKey1.SetValue("00036601", new Byte[] { 0x04, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
						}
					}
				}

				// Waits half a second between the registry writes and the logon.
				System.Threading.Thread.Sleep(500);

				// The credentials are set on the connection properties before Logon so that the
				// profile logon can use them.
				rsRDOSession.ExchangeConnectionProperties.Credentials_UserName = SourceUserName;
				rsRDOSession.ExchangeConnectionProperties.Credentials_Password = SourePassword;
				try {
					rsRDOSession.MAPITimeoutShort = false;
					// Logon by profile name; Type.Missing leaves those optional COM parameters at
					// their defaults.
					rsRDOSession.Logon(lpszProfileName, Type.Missing, true, true, 0, Type.Missing);

					rsRDOSession.Offline = false;

				} catch {
					// Any exception from the logon lands here. A half-open session is logged off
					// first. The method then calls itself with Autodiscover true, which takes the
					// else branch, and that branch makes no further recursive call.
					if (rsRDOSession.LoggedOn) {
						rsRDOSession.Logoff();
					}
					Utils.DebugLog("Retry with ROH Profile");
					rsRDOSession = CreateExchangeProfile(rsRDOSession, Credential, unUserName, SourceUserName, SourePassword, ServerName, true);
				}
			} else {
				// Autodiscover Profile
				rsRDOSession.ExchangeConnectionProperties.UseROH = true;

				// As with UseROH, the credentials and MAPITimeoutShort must be set before
				// LogonExchangeMailbox, which connects to unUserName directly without any saved
				// profile.
				rsRDOSession.ExchangeConnectionProperties.Credentials_UserName = SourceUserName;

				rsRDOSession.ExchangeConnectionProperties.Credentials_Password = SourePassword;

				rsRDOSession.MAPITimeoutShort = false;

				rsRDOSession.LogonExchangeMailbox(unUserName, "");

				rsRDOSession.Offline = false;
			}

			// On the retry path this is the session returned by the recursive call.
			return rsRDOSession;
		}

		/// <summary>
		/// Builds an Exchange profile from an Autodiscover reply and logs the session on with it.
		/// The POST goes to NORRADOR_AUTODISCOVER_URL when that variable is set, and otherwise to
		/// the autodiscover.xml path on MainForm.AutoDiscoServerName, with Credential as the HTTP
		/// credentials. emEmailAddress may be replaced by the reply's AutoDiscoverSMTPAddress, and
		/// the final address names the profile.
		/// </summary>
		public static RDOSession CreateProfilePRV (RDOSession rsRDOSession, NetworkCredential Credential, String emEmailAddress) {
			// These are process-wide ServicePointManager settings, so they affect every later
			// HttpWebRequest in the process, not just this one.
			ServicePointManager.DefaultConnectionLimit = 10;
			ServicePointManager.MaxServicePointIdleTime = 5000;

			string postData;

			string URL = Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? "https://" + MainForm.AutoDiscoServerName + "/autodiscover/autodiscover.xml";

			string ExchangeMailbox = "", HTTPServerAddress = "", CredPrincipal = "", ServerRDN = "", UserTrustedCAs = "", ServerLegacyDN = "";

			// The request body uses the 2006 request schema and asks for the 2006a response
			// schema; the address is inserted as given.
			postData = "<Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006\"><Request>" +
								"<EMailAddress>" + emEmailAddress + "</EMailAddress>" + "<AcceptableResponseSchema>http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a</AcceptableResponseSchema>" +
							  "</Request></Autodiscover>";
			HttpWebRequest WebRequestObject = (HttpWebRequest)WebRequest.Create(URL);
			NetworkCredential WebRequestCredentials = Credential;

			// Encoded once and reused, so the redirected request sends the same bytes and the same
			// ContentLength.
			byte[] buffer = Encoding.UTF8.GetBytes(postData);

			WebRequestObject.ContentLength = buffer.Length;

			WebRequestObject.ContentType = "text/xml";
			WebRequestObject.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
			WebRequestObject.Headers.Add("Translate", "F");

			WebRequestObject.Method = "POST";
			WebRequestObject.Credentials = WebRequestCredentials;
			WebRequestObject.KeepAlive = false;
			WebRequestObject.ServicePoint.MaxIdleTime = 5000;
			WebRequestObject.ServicePoint.ConnectionLimit = 10;

			// The body is written and the stream closed before GetResponse is called.
			Stream ResponseIOStream = WebRequestObject.GetRequestStream();

			ResponseIOStream.Write(buffer, 0, buffer.Length);
			ResponseIOStream.Close();
			ResponseIOStream.Dispose();

			// Redirects are not followed automatically; a Location header is handled below.
			WebRequestObject.AllowAutoRedirect = false;

			WebResponse URLResponse = WebRequestObject.GetResponse();

			string redirectURL = URLResponse.Headers.Get("Location");

			// The Location value is resolved against the original request URI, so a relative
			// target such as /autodiscover/autodiscover.xml stays on the original host. A target
			// that is not https closes the first response and throws a WebException.
			if (redirectURL != null) {
				Uri redirectUri;
				if (!Uri.TryCreate(WebRequestObject.RequestUri, redirectURL, out redirectUri) || redirectUri.Scheme != Uri.UriSchemeHttps) {
					URLResponse.Close();
					throw new WebException("Autodiscover redirect does not point to an HTTPS location: " + redirectURL);
				}

				// continue sending the request at the redirected URL
				URLResponse.Close();
				URLResponse = null;
				GC.Collect();

				// The second request repeats the headers, credentials and body of the first at the
				// redirect URI. Only one redirect is followed, because a Location header on this
				// second response is not checked.
				WebRequestObject = (HttpWebRequest)WebRequest.Create(redirectUri);
				WebRequestObject.KeepAlive = false;
				WebRequestObject.ServicePoint.MaxIdleTime = 5000;
				WebRequestObject.ServicePoint.ConnectionLimit = 10;

				WebRequestObject.ContentLength = buffer.Length;
				WebRequestObject.ContentType = "text/xml";
				WebRequestObject.Headers.Add("Translate", "F");
				WebRequestObject.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";

				WebRequestObject.Method = "POST";
				WebRequestObject.Credentials = WebRequestCredentials;
				Stream requestStream = WebRequestObject.GetRequestStream();

				requestStream.Write(buffer, 0, buffer.Length);
				requestStream.Close();
				requestStream.Dispose();
				GC.Collect();
				URLResponse = WebRequestObject.GetResponse();
			}
			// Half-second wait before the reply is read.
			System.Threading.Thread.Sleep(500);
			Stream ResponseStream = URLResponse.GetResponseStream();

			XmlDocument response = new XmlDocument();
			// A null XmlResolver stops Load from fetching any external DTDs or entities referenced
			// in the reply.
			response.XmlResolver = null;

			response.Load(ResponseStream);

			Utils.DebugLog(response.InnerXml);

			// Every User element is scanned. If several carry AutoDiscoverSMTPAddress, the last
			// one replaces emEmailAddress.
			foreach (XmlNode item in response.GetElementsByTagName("User")) {
				foreach (XmlNode node in item.ChildNodes) {
					string nName = node.Name;
					switch (nName) {
						case "AutoDiscoverSMTPAddress":
							emEmailAddress = node.InnerText;
							break;
					}
				}
			}

			// Walks each Protocol element's children in document order. val holds the last Type
			// seen, so each Server is classed by the Type that came before it, even across
			// Protocol elements.
			XmlNodeList AccountList = response.GetElementsByTagName("Protocol");

			string val = "";

			foreach (XmlNode protocolnode in AccountList) {
				foreach (XmlNode node in protocolnode.ChildNodes) {
					switch (node.Name) {
						case "Type":
							val = node.InnerText;

							break;
						case "CertPrincipalName":
							CredPrincipal = node.InnerText;

							break;

						// For EXCH the server fills both ServerRDN and ExchangeMailbox. For
						// EXHTTP, only the first server seen fills HTTPServerAddress. Any other
						// type also overwrites ExchangeMailbox, so the last non-EXHTTP server is
						// the one kept.
						case "Server":

							if (val == "EXCH") {
								ServerRDN = node.InnerText;
							}

							if (val == "EXHTTP") {
								if (HTTPServerAddress == "") {
									HTTPServerAddress = node.InnerText;
								}
							} else {
								ExchangeMailbox = node.InnerText;
							}

							break;
					}
				}
			}

			// The CertPrincipalName value read above is replaced here: both values become msstd:
			// plus a server name, e.g. msstd:mail.example.org.
			CredPrincipal = "msstd:" + ExchangeMailbox;
			UserTrustedCAs = "msstd:" + HTTPServerAddress;

			ResponseStream.Close();
			ResponseStream.Dispose();
			URLResponse.Close();
			URLResponse = null;
			response = null;
			byte[] destinationbyte;
			destinationbyte = new Byte[emEmailAddress.Length];

			string SourceUserName = emEmailAddress;

			// The profile name follows the same rule as in CreateExchangeProfile, using the
			// address left after Autodiscover.
			string lpszProfileName = SourceUserName + "-MOExport";

			string SubProfile = "";

			Microsoft.Win32.RegistryKey nKey;

			// Removes any old profile of this name under Office 16.0 or 15.0 and under the
			// messaging subsystem key, as CreateExchangeProfile does.
			string NamedRegistryProfile = "Software\\Microsoft\\Office\\16.0\\Outlook\\Profiles";

			Microsoft.Win32.RegistryKey rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

			if (rKey1 == null) {
				NamedRegistryProfile = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles";

				rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);
			}

			if (rKey1 != null)
				if (rKey1 != null)
					if (rKey1.OpenSubKey(lpszProfileName) != null) {
						rKey1.DeleteSubKeyTree(lpszProfileName);
					}

			NamedRegistryProfile = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";

			rKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(NamedRegistryProfile, true);

			if (rKey1 != null)
				if (rKey1.OpenSubKey(lpszProfileName) != null) {
					rKey1.DeleteSubKeyTree(lpszProfileName);
				}

			ProfilesClass objProfiles = new ProfilesClass();

			// Registry strings are stored as UTF-16 bytes with a trailing null, e.g. "ab" gives 61
			// 00 62 00 00 00. Despite its name, HTTPServerAddressPROP holds ExchangeMailbox.
			byte[] HTTPServerAddressPROP = new byte[ExchangeMailbox.Length];

			HTTPServerAddressPROP = System.Text.Encoding.Unicode.GetBytes(ExchangeMailbox + "\0");

			byte[] CredPrincipalPROP = new Byte[CredPrincipal.Length];

			CredPrincipalPROP = System.Text.Encoding.Unicode.GetBytes(CredPrincipal + "\0");

			byte[] EmailAddress = new byte[emEmailAddress.Length];

			EmailAddress = System.Text.Encoding.Unicode.GetBytes(emEmailAddress + "\0");

			// Creates the profile and its Exchange service but, unlike CreateExchangeProfile,
			// configures nothing through ProfMan; every setting comes from the registry writes
			// below.
			Service objService = objProfiles.Add(lpszProfileName, false, false).Services.Add("MSEMS", "Microsoft Exchange", false);

			nKey = null;

			// Uses the same three-root probe for the new profile; SubProfile ends up as the path
			// of the last root tried.
			SubProfile = "Software\\Microsoft\\Office\\16.0\\Outlook\\Profiles\\" + lpszProfileName;

			nKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubProfile, true);

			if (nKey == null) {
				SubProfile = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles\\" + lpszProfileName;

				nKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubProfile, true);

			}

			if (nKey == null) {
				SubProfile = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles\\" + lpszProfileName;

				nKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubProfile, true);
			} else {
				Utils.DebugLog("Outlook 2013 Detected");
			}

			// Only service subkeys that hold 00036600 are rewritten. ServerRDN and the address go
			// in as plain strings, and the 001f values go in as UTF-16 byte arrays.
			string ValueName = "00036600";

			foreach (string skeys in nKey.GetSubKeyNames()) {
				Microsoft.Win32.RegistryKey nKey1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubProfile + "\\" + skeys, true);


				foreach (string valuenames in nKey1.GetValueNames()) {
					if (valuenames == ValueName) {
						nKey1.SetValue("001e6608", ServerRDN);

						nKey1.SetValue("001e6607", emEmailAddress);

						nKey1.SetValue("001f6622", HTTPServerAddressPROP);

						nKey1.SetValue("001f6625", CredPrincipalPROP);
						nKey1.SetValue("00036601", new Byte[] { 0x04, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
						nKey1.SetValue("00036623", new Byte[] { 0x27, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
						nKey1.SetValue("00036627", new Byte[] { 0x02, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

						// When MainForm.Office365Version is 15 or more, a second set of values is
						// written. It overwrites 00036623, 00036627, 001f6622 and 001f6625 from
						// above; the last two now hold HTTPServerAddress and UserTrustedCAs.
						if (MainForm.Office365Version >= 15) {
							byte[] HTTPServerPROP = new Byte[HTTPServerAddress.Length];

							HTTPServerPROP = System.Text.Encoding.Unicode.GetBytes(HTTPServerAddress + "\0");

							byte[] UMCredPrincipalPROP = new Byte[UserTrustedCAs.Length];

							UMCredPrincipalPROP = System.Text.Encoding.Unicode.GetBytes(UserTrustedCAs + "\0");

							nKey1.SetValue("00036623", new Byte[] { 0x2d, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
							nKey1.SetValue("00036627", new Byte[] { 0x01, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

							// The same null-terminated address bytes go into each of these five
							// values.
							nKey1.SetValue("001f6607", EmailAddress);

							nKey1.SetValue("001f3d16", EmailAddress);
							nKey1.SetValue("001f6620", EmailAddress);
							nKey1.SetValue("001f663d", EmailAddress);
							nKey1.SetValue("001f663c", EmailAddress);

							nKey1.SetValue("001f6622", HTTPServerPROP);
							nKey1.SetValue("001f6625", UMCredPrincipalPROP);

							// The ExchangeMailbox and msstd: bytes first written to 001f6622 and
							// 001f6625 are stored under these two value names instead.
							nKey1.SetValue("001f664c", HTTPServerAddressPROP);
							nKey1.SetValue("001f664d", CredPrincipalPROP);
							nKey1.SetValue("000365eb", new Byte[] { 0x59, 0x03, 0xc9, 0x01 }, Microsoft.Win32.RegistryValueKind.Binary);

							nKey1.SetValue("001f3d17", new Byte[] { 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

							// Overwrites 00036600, the value this loop tests for. The value-name
							// list was read before the loop started, so the match for this subkey
							// is unaffected.
							nKey1.SetValue("00036600", new Byte[] { 0x01, 0x05, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

							nKey1.SetValue("00036606", new Byte[] { 0x00, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
							nKey1.SetValue("00036605", new Byte[] { 0x03, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
							nKey1.SetValue("00036604", new Byte[] { 0x00, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

							nKey1.SetValue("0003664b", new Byte[] { 0x2d, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);
							nKey1.SetValue("0003664e", new Byte[] { 0x01, 0x00, 0x00, 0x00 }, Microsoft.Win32.RegistryValueKind.Binary);

							nKey1.SetValue("00036619", new Byte[] { 0x01, 0xf0, 0x00, 0x80 }, Microsoft.Win32.RegistryValueKind.Binary);

						}
					}
				}
			}

			// Half-second wait after the writes, then logon with the new profile name.
			System.Threading.Thread.Sleep(500);

			rsRDOSession.MAPITimeoutShort = false;

			// Unlike CreateExchangeProfile, there is no catch here, so a logon failure propagates
			// to the caller.
			rsRDOSession.Logon(lpszProfileName, Type.Missing, Type.Missing, true, 0, Type.Missing);

			rsRDOSession.Offline = false;

			return rsRDOSession;
		}

		/// <summary>
		/// Returns the session unchanged; no profile is created and no logon is done.
		/// </summary>
		public static RDOSession CreateOnPremiseProfile (RDOSession rsRDOSession) {
			return rsRDOSession;
		}
		#region PST Mover
		/// <summary>
		/// Performs Deep Inspection of an embedded message
		/// </summary>
		internal static void DeepInspection (RDOMail rdMail) {
			// Any exception ends the whole inspection and is only logged, so attachments after the
			// failing one are left as they are.
			try {
				// Indexes run from Count down to 1, so deleting and re-adding an attachment
				// touches only indexes that have already been visited.
				for (int i = rdMail.Attachments.Count; i > 0; i--) {
					if (rdMail.Attachments[i].Type == rdoAttachmentType.olEmbeddeditem) {
						bool UpdateRequired = false;
						if (rdMail.Attachments[i].EmbeddedMsg != null) {
							// The first pass only checks. A recipient whose pr_ab_provider_id or
							// pr_ab_provider_ids field exists but is an empty array marks the
							// message for rewriting; a null field does not.
							for (int rcnt = rdMail.Attachments[i].EmbeddedMsg.Recipients.Count; rcnt > 0; rcnt--) {
								RDORecipient r = rdMail.Attachments[i].EmbeddedMsg.Recipients[rcnt];
								object pr_ab_provider_id = r.Fields[0x0FF80102];
								object pr_ab_provider_ids = r.Fields[0x60070102];

								if (pr_ab_provider_id != null)
									if (((object[])pr_ab_provider_id).Length == 0) {
										UpdateRequired = true;
									}

								if (pr_ab_provider_ids != null)
									if (((object[])pr_ab_provider_ids).Length == 0) {
										UpdateRequired = true;
									}
							}

							if (UpdateRequired) {
								// The embedded message is saved as a uniquely named Unicode .msg
								// in MainForm.WorkingDirectory and reopened, so its recipients can
								// be edited and saved on their own.
								string NewFileName = MainForm.WorkingDirectory + "\\" + System.Guid.NewGuid() + ".msg";

								rdMail.Attachments[i].EmbeddedMsg.SaveAs(NewFileName, rdoSaveAsType.olMSGUnicode);
								RDOMail objMail = rdMail.Session.GetMessageFromMsgFile(NewFileName, false);

								// The second pass fills each empty provider field with a one-off
								// entry ID. It is built from the recipient's name (or its address
								// when the name is null), the value of field 805437470 (or SMTP
								// when that is null), and the address.
								for (int rcnt = objMail.Recipients.Count; rcnt > 0; rcnt--) {
									bool MailUpdateReq = false;
									RDORecipient r = objMail.Recipients[rcnt];
									object pr_ab_provider_id = r.Fields[0x0FF80102];
									object pr_ab_provider_ids = r.Fields[0x60070102];

									if (pr_ab_provider_id != null)
										if (((object[])pr_ab_provider_id).Length == 0) {
											string RecipName = r.Name;

											if (RecipName == null) {
												RecipName = r.Address;
											}

											object recipValue = r.Fields[805437470];

											if (recipValue == null) {
												recipValue = "SMTP";
											}

											string srcStr = r.Address;

											r.Fields[0x0FF80102] = rdMail.Session.CreateOneOffEntryID(RecipName, recipValue.ToString(), srcStr);

											MailUpdateReq = true;
										}

									if (pr_ab_provider_ids != null)
										if (((object[])pr_ab_provider_ids).Length == 0) {
											string RecipName1 = r.Name;

											if (RecipName1 == null) {
												RecipName1 = r.Address;
											}

											object recipValue = r.Fields[805437470];

											if (recipValue == null) {
												recipValue = "SMTP";
											}

											string srcStr = r.Address;

											r.Fields[0x60070102] = rdMail.Session.CreateOneOffEntryID(RecipName1, recipValue.ToString(), srcStr);

											MailUpdateReq = true;
										}

									// objMail is saved once for each recipient that changed.
									if (MailUpdateReq)
										objMail.Save();
								}

								Utils.DebugLog("Updated attachment");

								// Recurses when the reopened message has attachments of its own,
								// so nested embedded messages are repaired before it is
								// re-attached.
								if (objMail.Attachments.Count > 0) {
									Utils.DebugLog("Perform Deep inspection");
									DeepInspection(objMail);
								}


								// The old attachment is deleted, the repaired message is added
								// back, and then the outer message is saved.
								rdMail.Attachments[i].Delete();

								rdMail.Attachments.Add(objMail);

								rdMail.Save();
							}
						}
					}
				}
			} catch (Exception oex) {
				Utils.DebugLog("#### Deep inspection problem " + oex.Message);
			}
		}


		/// <summary>
		/// srcFolders maps a source EntryID to a folder path; dstFolders collects
		/// path-to-PST-EntryID pairs. Keys are visited in dictionary order, and a child whose
		/// parent path is not yet in dstFolders is skipped.
		/// </summary>
		internal static void SyncExchangeToPSTFolders (Dictionary<string, string> srcFolders, Dictionary<string, string> dstFolders, RDOPstStore exportpst, RDOSession rdRDOSession, RDOStore ExportStore) {
			try {
				// The Exchange Deleted Items EntryID is read once, so that folder can be mapped to
				// the PST's own Deleted Items instead of a new folder being created.
				string DelFolderEntryID = ExportStore.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems).EntryID;
				Utils.DebugLog("Deleted Items Mapping : " + DelFolderEntryID);

				foreach (string key in srcFolders.Keys) {
					RDOFolder srcFolder = rdRDOSession.GetFolderFromID(key, Type.Missing, Type.Missing);

					Utils.DebugLog("Creating Folder " + srcFolders[key]);

					// A path with no backslash after its first two characters is treated as top
					// level; for a path such as \\Inbox that holds, and for \\Inbox\Sub it does
					// not.
					if (!srcFolders[key].Substring(2).Contains("\\")) {
						if (srcFolder.EntryID != DelFolderEntryID) {
							bool ishidden = false;

							string folderType = "";

							// The string read into folderType and the boolean read into ishidden
							// decide skipping. IPF.Configuration folders and hidden folders are
							// not created, so their children are skipped later.
							if (srcFolder.Fields[0x3613001E] is string) {
								folderType = srcFolder.Fields[0x3613001E].ToString();
							}

							if (srcFolder.Fields[0x10F4000B] is bool) {
								ishidden = (bool)srcFolder.Fields[0x10F4000B];
							}

							if (folderType != "IPF.Configuration" && !ishidden) {
								RDOFolder pstFolder = exportpst.IPMRootFolder.Folders.Add(srcFolder.Name);

								dstFolders.Add(srcFolders[key], pstFolder.EntryID);

								// The new PST folder gets the source's value of the same field,
								// which carries the folder class over.
								pstFolder.Fields[0x3613001E] = srcFolder.Fields[0x3613001E];
								pstFolder.Save();
							} else {
								Utils.DebugLog("***** Skipping hidden folder : " + srcFolder.Name + " folderclass : " + folderType);
							}
						} else {
							Utils.DebugLog("Added Mapped Deleted Items Folder");
							dstFolders.Add(srcFolders[key], exportpst.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems).EntryID);
						}
					} else if (!dstFolders.ContainsKey(srcFolders[srcFolder.Parent.EntryID])) {
						Utils.DebugLog("***** Skipping folder under skipped parent : " + srcFolder.Name);
					} else {
						// The parent's PST EntryID is opened through the same session, which
						// therefore needs the PST store open. The new folder's class is copied as
						// in the top-level case.
						RDOFolder parentFolder = rdRDOSession.GetFolderFromID(dstFolders[srcFolders[srcFolder.Parent.EntryID]], Type.Missing, Type.Missing);
						RDOFolder pstFolder = parentFolder.Folders.Add(srcFolder.Name);

						dstFolders.Add(srcFolders[key], pstFolder.EntryID);
						pstFolder.Fields[0x3613001E] = srcFolder.Fields[0x3613001E];
						pstFolder.Save();
					}
				}
			} catch (Exception ex) {
				// Any error is logged with its message and rethrown as a generic exception, which
				// ends the sync at the first failure. dstFolders keeps the entries added so far.
				Utils.DebugLog("Error Syncing PST Folder : " + ex.Message);
				throw new Exception("Error Syncing PST Folder");
			}
		}

		/// <summary>
		/// Public-folder variant. The sources are FolderSync records, and paths are compared in
		/// lowercase. dstFoldersId is first indexed into a path lookup, and folders whose
		/// lowercased path is already present are not created again.
		/// </summary>
		internal static void SyncExchangePFToPSTFolders (Dictionary<string, NorraDor.Custom_Objects.FolderSync> srcFolders, Dictionary<string, string> dstFoldersId, RDOPstStore exportpst, RDOSession rdRDOSession) {
			try {
				// Index PST Folders to improve speed
				Dictionary<string, string> dstFolders = IndexPSTFolders(dstFoldersId);

				foreach (NorraDor.Custom_Objects.FolderSync objFolder in srcFolders.Values) {
					if (!dstFolders.ContainsKey(objFolder.FolderPath.ToLower())) {
						Utils.DebugLog("Creating Folder " + objFolder.FolderPath);

						// Uses the same top-level test as SyncExchangeToPSTFolders. A folder named
						// Deleted Items is mapped to the PST's default Deleted Items instead of
						// being created.
						if (!objFolder.FolderPath.Substring(2).Contains("\\")) {
							if (objFolder.FolderName != "Deleted Items") {
								// ishidden is never set here, so only the IPF.Configuration class
								// causes a folder to be skipped.
								bool ishidden = false;

								string folderType = "";

								if (objFolder.FolderClass != null) {
									folderType = objFolder.FolderClass;
								}

								if (folderType != "IPF.Configuration" && !ishidden) {
									RDOFolder pstFolder = exportpst.IPMRootFolder.Folders.Add(objFolder.FolderName);

									dstFolders.Add(objFolder.FolderPath.ToLower(), pstFolder.EntryID);

									pstFolder.Fields[0x3613001E] = folderType;
									pstFolder.Save();
								} else {
									Utils.DebugLog("***** Skipping hidden folder : " + objFolder.FolderName + " folderclass : " + folderType);
								}
							} else {
								if (!dstFolders.ContainsKey(objFolder.FolderPath.ToLower())) {
									dstFolders.Add(objFolder.FolderPath.ToLower(), exportpst.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems).EntryID);
								}
							}
						} else {
							// Finds the parent by a linear scan for a record whose SourceKey
							// equals ParentSourceKey; the last match wins. If there is no match,
							// or the parent was skipped, the dstFolders lookup below throws and
							// ends the sync.
							string tempString = "";
							foreach (NorraDor.Custom_Objects.FolderSync objFolder1 in srcFolders.Values) {
								if (objFolder1.SourceKey == objFolder.ParentSourceKey) {
									tempString = objFolder1.FolderPath.ToLower();
								}
							}

							// The child is created under the parent's PST folder and recorded
							// under its lowercased path, so its own children can find it.
							RDOFolder pstFolder = ((RDOFolder)rdRDOSession.GetFolderFromID(dstFolders[tempString], Type.Missing, Type.Missing)).Folders.Add(objFolder.FolderName);
							dstFolders.Add(objFolder.FolderPath.ToLower(), pstFolder.EntryID);
							pstFolder.Fields[0x3613001E] = objFolder.FolderClass;
							pstFolder.Save();
						}
					}
				}
			} catch (Exception ex) {
				Utils.DebugLog("Error Syncing PST Folder : " + ex.Message);
				throw new Exception("Error Syncing PST Folder");
			}
		}
		#endregion

		#region ProxyAddress Compare
		/// <summary>
		/// Builds a lookup from the store's nickname entries, keyed by lowercased address. With
		/// SMTPAddress true the key is the SMTP address, and entries without one are skipped. With
		/// it false the key is the Address property, and entries with a null SMTP address are still
		/// added by Address.
		/// </summary>
		internal static Dictionary<string, object> GetAutoCompleteOutlook (RDOStore Store, RDOSession rdSession, bool SMTPAddress) {

			Dictionary<string, object> AutoCompleteMapping = new Dictionary<string, object>();

			foreach (RDONickName myNickNames in rdSession.GetNicknames(Store)) {
				try {
					if (myNickNames.SMTPAddress != null) {
						if (myNickNames.SMTPAddress != "") {

							string smtpAddress = myNickNames.SMTPAddress.ToLower();

							// Even with SMTPAddress false, an entry reaching this branch has a
							// non-empty SMTP address; only the key switches to Address.
							if (!SMTPAddress) {
								smtpAddress = myNickNames.Address;
							}

							// The first entry for a key wins; later duplicates are only logged.
							if (!AutoCompleteMapping.ContainsKey(smtpAddress.ToLower())) {
								AutoCompleteMapping.Add(smtpAddress.ToLower(), myNickNames);
							} else {
								Utils.DebugLog("Duplicate SMTP Address for entry : " + myNickNames.Name);
							}
						} else {
							Utils.DebugLog("Blank SMTP Address for entry : " + myNickNames.Name);
						}
					} else if (SMTPAddress) {
						Utils.DebugLog("Null SMTP Address for entry : " + myNickNames.Name);
					} else if (!AutoCompleteMapping.ContainsKey(myNickNames.Address.ToLower())) {
						AutoCompleteMapping.Add(myNickNames.Address.ToLower(), myNickNames);
					}
				} catch (Exception autocompleteException) {
					// A failing entry, e.g. a null Address when SMTPAddress is false, is logged
					// and skipped without stopping the loop.
					Utils.DebugLog("AutoCompleteCache Entry problem " + autocompleteException.Message);
				}
			}

			return AutoCompleteMapping;
		}
		#endregion
	}
}
