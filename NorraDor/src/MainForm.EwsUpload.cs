/*
 * Builds Exchange Web Services UploadItems SOAP envelopes by hand and posts them with
 * HttpWebRequest. UploadData sends a single message, and UploadBatchData sends every item queued
 * in ulUploadBatch under one GUID. Both methods first decide between impersonation and plain
 * access, using the ImpEWSTime and DelEWSTime totals that UploadBatchData accumulates. Each then
 * sends a preliminary HEAD request, streams the serialized envelope in chunks while feeding a
 * progress bar, and reads the m:ResponseCode results. Failures raise errorCount, and a
 * WebException carrying BackOffMilliseconds sets the shared PauseUpload and ResumeTime state.
 * UploadBatchData waits on PauseUpload before sending, and its finally block releases the batch's
 * ulUploadBatch, progress bar and commitThread entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Xml.Serialization;
using NorraDor.Utilities;
using NorraDor.Custom_Objects;
using NorraDor;
using Microsoft.Exchange.WebServices.Data;
using System.Diagnostics;

using Redemption;
using Microsoft.Exchange.WebServices.Auth;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace NorraDor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Uploads one message into ewsFolder; baByteArray is sent base64-encoded as the item's
        /// Data. rdoMail is used only on failure, either for a MAPI retry into ImportFolder or to
        /// be saved as a .msg under the ImportErrors directory. Most failures end in the outer
        /// catch, which logs them, counts them and applies any server backoff, rather than reaching
        /// the caller.
        /// </summary>
        private void UploadData(System.Net.NetworkCredential credential, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, byte[] baByteArray, Redemption.RDOMail rdoMail, string ImportErrors, bool largeUpload, bool TrackErrors, ImportQueueItem QueuetItem, Redemption.RDOFolder ImportFolder)
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this protocol set
                // applies to every later connection in the process, not only this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;


                // Starts from the queue item's impersonation choice; the switching below can only
                // turn impersonation off, never on.
                bool useImpersonation = QueuetItem.useEWSImpersonation;
                // Switching runs only when the checkbox is on and WaitonThrottleSwitch is false.
                // Impersonation is dropped when ImpEWSTime is more than about 91% of DelEWSTime.
                // For example, Imp 100 and Del 105 gives 110 > 105, so it switches; Imp 100 and
                // Del 115 keeps impersonation.
                if (useThrottleSwitching.Checked && WaitonThrottleSwitch == false)
                {
                    // For non-negative totals, ImpEWSTime > DelEWSTime already implies ImpEWSTime
                    // * 1.1 > DelEWSTime, so this branch reaches the same decision as the else
                    // branch.
                    if (ThrottleSwitchLastImp == true)
                    {
                        if (ImpEWSTime > DelEWSTime)
                        {
                            // Only messages of at most 917504 bytes are switched; larger ones keep
                            // the queue item's setting.
                            if (baByteArray.Length <= 917504)
                            {
                                useImpersonation = false;
                            }
                        }
                        else
                        {
                            if (ImpEWSTime * 1.1 > DelEWSTime)
                            {
                                if (baByteArray.Length <= 917504)
                                {
                                    useImpersonation = false;
                                }
                            }
                        }

                    }
                    else
                    {
                        if (ImpEWSTime * 1.1 > DelEWSTime)
                        {
                            if (baByteArray.Length <= 917504)
                            {
                                useImpersonation = false;
                            }
                        }
                    }
                }
                // Records the mode actually used so that the next call's comparison starts from
                // it.
                if (useImpersonation == true)
                {
                    ThrottleSwitchLastImp = true;
                }
                else
                {
                    ThrottleSwitchLastImp = false;
                }
                string uploadXmlUnicode;

                // With impersonation, the header carries an ExchangeImpersonation block naming the
                // mailbox by PrimarySMTPAddress. Without it, the request runs as the supplied
                // credential.
                if (useImpersonation == true)
                {
                    string connectingSID = "<t:ExchangeImpersonation><t:ConnectingSID><t:PrimarySmtpAddress>" + QueuetItem.PrimarySMTPAddress + "</t:PrimarySmtpAddress></t:ConnectingSID></t:ExchangeImpersonation>";
                    // String.Format below fills {0} and {1} with the folder id and change key. The
                    // envelope is left open after ParentFolderId so that the Data element can be
                    // written next.
                    uploadXmlUnicode = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">" +
                        "<s:Header><t:RequestServerVersion Version=\"Exchange2010_SP1\"/>" + connectingSID + "</s:Header>" +
                        "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<m:UploadItems><m:Items>\r\n" +
                        "<t:Item CreateAction=\"CreateNew\"><t:ParentFolderId Id=\"{0}\" ChangeKey=\"{1}\"/>\r\n";

                }
                else
                {
                    uploadXmlUnicode =
                        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">" +
                        "<s:Header><t:RequestServerVersion Version=\"Exchange2010_SP1\"/></s:Header>" +
                        "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<m:UploadItems><m:Items>\r\n" +
                        "<t:Item CreateAction=\"CreateNew\"><t:ParentFolderId Id=\"{0}\" ChangeKey=\"{1}\"/>\r\n";
                }



                // Closing tags written after the Data element to finish the item, the request and
                // the envelope.
                string uploadXmlPost =
                    "</t:Item>\r\n" +
                    "</m:Items></m:UploadItems>\r\n" +
                    "</s:Body></s:Envelope>";


                // Fills the two placeholders from ewsFolder.Id and its ChangeKey; the batch path
                // puts Id.UniqueId straight into each item instead.
                string uploadXmlEncoded = String.Format(uploadXmlUnicode, ewsFolder.Id, ewsFolder.Id.ChangeKey);


                MemoryStream reqStream = new MemoryStream();
                // The envelope pieces go in with WriteRaw, which the writer neither parses nor
                // escapes. Data is written as a real element so that the writer base64-encodes the
                // message bytes.
                XmlWriter writer = XmlWriter.Create(reqStream);

                writer.WriteRaw(uploadXmlEncoded);



                // The writer does not know the raw-written t: prefix, so it declares the types
                // namespace on this element itself.
                writer.WriteStartElement("Data", "http://schemas.microsoft.com/exchange/services/2006/types");
                writer.WriteBase64(baByteArray, 0, baByteArray.Length);
                writer.WriteEndElement();

                writer.WriteRaw(uploadXmlPost);

                // Flush and Close push all output into the MemoryStream, and Position is reset so
                // the body is read from its start when sending.
                writer.Flush();
                writer.Close();
                reqStream.Position = 0;

                // Drops only this method's reference to the message bytes, since reqStream now
                // holds the encoded copy; the caller's array stays reachable if the caller keeps
                // one.
                baByteArray = null;
                System.GC.Collect();

                // Preliminary HEAD request to the service URL with Exchange.asmx replaced by
                // Services.wsdl. It uses the service's CookieContainer, so any cookies the server
                // returns are stored there. Every failure, including an error status, is
                // swallowed, and the upload goes ahead either way.
                HttpWebRequest oCRequest = (HttpWebRequest)WebRequest.Create(new Uri((ewsFolder.Service.Url).ToString().Replace("Exchange.asmx", "Services.wsdl")));
                oCRequest.Credentials = credential;

                oCRequest.PreAuthenticate = true;
                oCRequest.KeepAlive = true;
                oCRequest.UnsafeAuthenticatedConnectionSharing = true;
                oCRequest.CookieContainer = ewsFolder.Service.CookieContainer;
                oCRequest.UserAgent = "Upload Agent";
                // X-AnchorMailbox names the target mailbox: the public folder root address for
                // public folder destinations, otherwise the queue item's address. The POST below
                // sets the same value.
                if (QueuetItem.PublicFolderDestination == true)
                {
                    oCRequest.Headers.Add("X-AnchorMailbox", PublicFolderRootAddress);
                }
                else
                {
                    oCRequest.Headers.Add("X-AnchorMailbox", QueuetItem.PrimarySMTPAddress);
                }
                oCRequest.Method = "HEAD";
                oCRequest.Headers.Add("Accept-Language:" + System.Globalization.CultureInfo.CurrentCulture.Name);
                // Timeout is in milliseconds, so 900000 is 15 minutes.
                oCRequest.Timeout = 900000;


                try
                {
                    HttpWebResponse oCResponse = (HttpWebResponse)oCRequest.GetResponse();
                    oCResponse.Close();
                }
                catch
                {

                }



                // The upload POST goes to the service URL itself, with the credential registered
                // in a CredentialCache for Basic authentication only.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ewsFolder.Service.Url);
                request.PreAuthenticate = true;
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(ewsFolder.Service.Url, "Basic", credential);
                request.Credentials = credentialCache;

                request.UnsafeAuthenticatedConnectionSharing = true;
                request.UserAgent = "Upload Agent";
                // Unlike the HEAD request, the POST uses SharedCookies rather than the service's
                // container.
                request.CookieContainer = SharedCookies;
                request.ContentType = "text/xml";
                request.Method = "POST";
                // With write buffering off, ContentLength must be set before GetRequestStream,
                // which is why it is taken from reqStream.Length first.
                request.AllowWriteStreamBuffering = false;
                if (QueuetItem.PublicFolderDestination == true)
                {
                    request.Headers.Add("X-AnchorMailbox", PublicFolderRootAddress);
                }
                else
                {
                    request.Headers.Add("X-AnchorMailbox", QueuetItem.PrimarySMTPAddress);
                }
                request.Timeout = 900000;
                //Larger messages may take a little longer to upload, so increase timeout setting for EWS connection

                request.KeepAlive = true;


                reqStream.Seek(0, SeekOrigin.Begin);
                request.ContentLength = reqStream.Length;
                // The progress bar maximum is set to the body length in bytes, and only for large
                // uploads.
                if (largeUpload == true)
                {
                    ProgressMax((int)request.ContentLength, uploadProgressBar1);
                }
                // buf is sized to the whole body, but each read uses at most len bytes of it.
                byte[] buf = new byte[reqStream.Length];
                int readbytes = 0;
                int done = 0, len;
                // Bodies under 409600 bytes go out in one write, larger ones in 102400-byte
                // chunks. For example, a 1,000,000-byte body is sent as nine full chunks plus one
                // of 78,400 bytes, and the next read of 0 ends the loop.
                if (request.ContentLength < 400 * 1024)
                {
                    len = (int)request.ContentLength;
                }
                else
                    len = 100 * 1024;

                Stream requestStream = request.GetRequestStream();
                do
                {
                    // done is advanced before the read, so it counts bytes about to be sent.
                    // Progress updates stop once done reaches ContentLength, which means a
                    // single-write body reports no progress at all.
                    done = done + len;
                    if (largeUpload == true && done < request.ContentLength)
                    {
                        ProgressVal(done, uploadProgressBar1);
                    }
                    readbytes = reqStream.Read(buf, 0, len);
                    if (readbytes > 0)
                    {
                        requestStream.Write(buf, 0, readbytes);
                        Array.Clear(buf, 0, len);
                    }
                } while (readbytes > 0);


                // From here Timeout governs the wait for the response; 300000 ms is 5 minutes.
                request.Timeout = 300000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream receiveStream = response.GetResponseStream();

                // With XmlResolver null, no external entities or DTDs are fetched while the
                // response loads.
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                StreamReader responseReader = new StreamReader(receiveStream);
                xDoc.LoadXml(responseReader.ReadToEnd());
                // Elements are matched by the literal qualified name, so only ones written with
                // the m: prefix count. Only the first match is examined, because one item was
                // sent. If nothing matches, no outcome is logged.
                XmlNodeList ResponseCodeList = xDoc.GetElementsByTagName("m:ResponseCode");
                if (ResponseCodeList.Count > 0)
                {
                    if (ResponseCodeList[0].InnerText != "NoError")
                    {
                        Utils.DebugLog("Upload of Message Failed : " + ResponseCodeList[0].InnerText, false);
                        // Without TrackErrors, a failed response is only logged.
                        if (TrackErrors == true)
                        {

                            // ErrorServerBusy with an ImportFolder gets a second attempt through
                            // MAPI by copying rdoMail into that folder. The message is counted and
                            // saved only if the copy throws.
                            if (ImportFolder != null && ResponseCodeList[0].InnerText == "ErrorServerBusy")
                            {
                                Utils.DebugLog("Retry upload with MAPI : " + ResponseCodeList[0].InnerText, false);
                                try
                                {
                                    rdoMail.CopyTo(ImportFolder);
                                }
                                catch (Exception ex)
                                {
                                    Utils.DebugLog("Upload of Message Failed MAPI : " + ex.Message, false);
                                    errorCount++;
                                    if (!Directory.Exists(ImportErrors))
                                    {
                                        Directory.CreateDirectory(ImportErrors);
                                    }
                                    // Each failed message is saved as a Unicode .msg under a fresh
                                    // GUID file name, and the GUID is logged with the subject so
                                    // that log lines can be matched to files.
                                    string fileguid = Guid.NewGuid().ToString();
                                    Utils.DebugLog("Message with error " + rdoMail.Subject + " : filename " + fileguid, false);
                                    rdoMail.SaveAs(ImportErrors + "\\" + fileguid + ".msg", rdoSaveAsType.olMSGUnicode);
                                    if (ResponseCodeList[0].InnerText == "ErrorServerBusy")
                                    {
                                        // ThrottleErrorCount carries over between calls. The
                                        // second busy error since the last reset sleeps this call
                                        // for 60 seconds and resets the count, so every second
                                        // busy error adds a minute's pause.
                                        ThrottleErrorCount++;
                                        if (ThrottleErrorCount > 1)
                                        {
                                            Utils.DebugLog("Throttle wait 60 Seconds", false);
                                            Thread.Sleep(60000);
                                            ThrottleErrorCount = 0;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // Any other error code, or a busy error with no ImportFolder, is
                                // counted, saved as a .msg and put through the same busy counter.
                                errorCount++;
                                if (!Directory.Exists(ImportErrors))
                                {
                                    Directory.CreateDirectory(ImportErrors);
                                }
                                string fileguid = Guid.NewGuid().ToString();
                                Utils.DebugLog("Message with error " + rdoMail.Subject + " : filename " + fileguid, false);
                                rdoMail.SaveAs(ImportErrors + "\\" + fileguid + ".msg", rdoSaveAsType.olMSGUnicode);
                                if (ResponseCodeList[0].InnerText == "ErrorServerBusy")
                                {
                                    ThrottleErrorCount++;
                                    if (ThrottleErrorCount > 1)
                                    {
                                        Utils.DebugLog("Throttle wait 60 Seconds", false);
                                        Thread.Sleep(60000);
                                        ThrottleErrorCount = 0;
                                    }
                                }
                            }

                        }


                    }
                    else
                    {
                        Utils.DebugLog("Upload successful", false);

                    }
                }

                // Closes the response and both streams before the forced collection.
                receiveStream.Close();
                receiveStream.Dispose();
                reqStream.Close();
                requestStream.Close();
                response.Close();
                response = null;
                request = null;
                requestStream.Dispose();
                reqStream.Dispose();
                requestStream = null;
                reqStream = null;
                receiveStream = null;
                System.GC.Collect();

            }
            catch (Exception mainex)
            {
                // Any exception from building, sending or reading lands here, including an HTTP
                // error status, which GetResponse raises as a WebException.
                Utils.DebugLog("Upload of Message Failed : " + mainex.Message, false);
                if (TrackErrors == true)
                {
                    errorCount++;
                    if (!Directory.Exists(ImportErrors))
                    {
                        Directory.CreateDirectory(ImportErrors);
                    }
                    // Saving the .msg is wrapped on its own so that a failure here does not stop
                    // the backoff handling below.
                    try
                    {
                        string fileguid = Guid.NewGuid().ToString();
                        Utils.DebugLog("Message with error " + rdoMail.Subject + " : filename " + fileguid, false);
                        rdoMail.SaveAs(ImportErrors + "\\" + fileguid + ".msg", rdoSaveAsType.olMSGUnicode);
                    }
                    catch
                    {

                    }
                }

                // The throttling response body is searched for a Value element named
                // BackOffMilliseconds. If the WebException carries no Response, the dereference
                // throws and the empty catch ends the handling.
                if (mainex is WebException)
                {
                    try
                    {
                        int BackOffMilliSeconds = 0;
                        System.IO.Stream receiveStream = ((WebException)mainex).Response.GetResponseStream();
                        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                        xDoc.XmlResolver = null;
                        StreamReader responseReader = new StreamReader(receiveStream);
                        string errorBody;
                        try
                        {
                            errorBody = responseReader.ReadToEnd();
                        }
                        finally
                        {
                            // The reader and the response are closed even when reading fails, and
                            // before the body is parsed.
                            responseReader.Close();
                            ((WebException)mainex).Response.Close();
                        }
                        xDoc.LoadXml(errorBody);
                        XmlNodeList BackOffList = xDoc.GetElementsByTagName("t:Value");
                        for (int bb = 0; bb < BackOffList.Count; bb++)
                        {
                            if (BackOffList[bb].Attributes["Name"] != null)
                            {
                                if (BackOffList[bb].Attributes["Name"].Value == "BackOffMilliseconds")
                                {
                                    // int.Parse throws on a non-numeric value, and the surrounding
                                    // catch absorbs that. When several elements match, the last
                                    // one wins.
                                    BackOffMilliSeconds = int.Parse(BackOffList[bb].InnerText);
                                    Utils.DebugLog("##### - EWS BackOff Time received : " + BackOffMilliSeconds.ToString() + " ", false);
                                }
                            }
                        }


                        // Backoff is honoured only when Office365Version is 15 or more and a
                        // nonzero value was found.
                        if (Office365Version >= 15)
                        {
                            if (BackOffMilliSeconds != 0)
                            {
                                // The first call to see a backoff while PauseUpload is false does
                                // the waiting. It sets the pause flags, cuts MaxThreadCountNum to
                                // 2 and raises ThrottleDelaySleepTime by 75 while that is under
                                // 500; for example, 450 becomes 525 and then stops rising.
                                if (!PauseUpload)
                                {
                                    PauseUpload = true;
                                    EnableThrottleRateDelay = true;
                                    MaxThreadCountNum = 2;
                                    if (ThrottleDelaySleepTime < 500)
                                    {
                                        ThrottleDelaySleepTime += 75;
                                    }
                                    // For example, 300000 ms sets ResumeTime 5 minutes ahead and
                                    // logs 5. The loop polls every 2 seconds. Now minus ResumeTime
                                    // is negative while waiting, and Convert.ToInt32 rounds to
                                    // nearest, so the logged count runs from about -5 up to 0.
                                    ResumeTime = DateTime.Now.AddMilliseconds(BackOffMilliSeconds);
                                    var t = TimeSpan.FromMilliseconds(BackOffMilliSeconds);
                                    double ts = Math.Round(t.TotalMinutes, 0);
                                    Utils.DebugLog("##### - EWS BackOff Time Minutes will wait : " + ts.ToString() + " Resume at " + ResumeTime, false);
                                    int lastMins = 0;
                                    while (DateTime.Now < ResumeTime)
                                    {
                                        TimeSpan result = DateTime.Now.Subtract(ResumeTime);
                                        int minuteDiff = Convert.ToInt32(result.TotalMinutes);
                                        if (minuteDiff != lastMins)
                                        {
                                            lastMins = minuteDiff;
                                            Utils.DebugLog("----- - EWS Resume count down minutes : " + lastMins.ToString(), false);
                                        }

                                        Thread.Sleep(2000);
                                    }
                                    // Clearing PauseUpload releases any UploadBatchData calls
                                    // polling it before they open their request stream.
                                    PauseUpload = false;
                                }
                                else
                                {
                                    // If a pause is already running, this call only resets
                                    // ResumeTime to its own backoff. The waiting call's loop
                                    // rereads ResumeTime on each pass, so its wait can be
                                    // lengthened or shortened.
                                    PauseUpload = true;
                                    ResumeTime = DateTime.Now.AddMilliseconds(BackOffMilliSeconds);
                                }

                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Sends every UploadItem in ulUploadBatch[GUID] to ewsFolder as one UploadItems request.
        /// GUID also keys the batch's progress bar in UsedProgBars, its CallbackDelegates entry and
        /// its commitThread entry. The elapsed time is added to ImpEWSTime or DelEWSTime, and those
        /// totals drive the mode switching in both methods.
        /// </summary>
        private void UploadBatchData(System.Net.NetworkCredential credential, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, string ImportErrors, bool largeUpload, bool TrackErrors, string GUID, ImportQueueItem QueuetItem)
        {
            HttpWebResponse response = null;
            bool useImpersonation = QueuetItem.useEWSImpersonation;
            // Timing starts before the request is built, so the recorded time covers
            // serialization, the HEAD request, any PauseUpload wait, the upload and the response.
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                stopWatch.Start();
                string uploadXmlUnicode = "";

                // Same switching rule as UploadData but with no size limit. For example, Imp 100
                // and Del 105 drops impersonation, while Imp 100 and Del 115 keeps it.
                if (useThrottleSwitching.Checked == true && WaitonThrottleSwitch == false)
                {
                    if (ThrottleSwitchLastImp == true)
                    {

                        if (ImpEWSTime > DelEWSTime)
                        {
                            useImpersonation = false;
                        }
                        else
                        {
                            if (ImpEWSTime * 1.1 > DelEWSTime)
                            {
                                useImpersonation = false;
                            }
                        }
                    }
                    else
                    {
                        if (ImpEWSTime * 1.1 > DelEWSTime)
                        {
                            useImpersonation = false;
                        }
                    }
                }
                if (useImpersonation == true)
                {
                    ThrottleSwitchLastImp = true;
                }
                else
                {
                    ThrottleSwitchLastImp = false;
                }


                // The batch envelope stops after UploadItems; the Items element and each t:Item
                // are written per batch entry below.
                if (useImpersonation == true)
                {
                    string connectingSID = "<t:ExchangeImpersonation><t:ConnectingSID><t:PrimarySmtpAddress>" + QueuetItem.PrimarySMTPAddress + "</t:PrimarySmtpAddress></t:ConnectingSID></t:ExchangeImpersonation>";
                    uploadXmlUnicode = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">" +
                        "<s:Header><t:RequestServerVersion Version=\"Exchange2010_SP1\"/>" + connectingSID + "</s:Header>" +
                        "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<m:UploadItems>";

                }
                else
                {
                    uploadXmlUnicode =
                        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">" +
                        "<s:Header><t:RequestServerVersion Version=\"Exchange2010_SP1\"/></s:Header>" +
                              "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                              "<m:UploadItems>";




                }
                string uploadXmlPost =
                    "</m:UploadItems>\r\n" +
                    "</s:Body></s:Envelope>";


                // Each item below gets the folder's UniqueId directly in its ParentFolderId,
                // without a ChangeKey.
                string uploadXmlEncoded = String.Format(uploadXmlUnicode, ewsFolder.Id, ewsFolder.Id.ChangeKey);
                MemoryStream reqStream = new MemoryStream();
                XmlWriter writer = XmlWriter.Create(reqStream);

                writer.WriteRaw(uploadXmlEncoded);
                // Items is written as a real element, so the writer declares the messages
                // namespace on it; it is closed after the loop.
                writer.WriteStartElement("Items", "http://schemas.microsoft.com/exchange/services/2006/messages");
                // If GUID has no entry in ulUploadBatch, this lookup throws; the catch handles it,
                // and the finally block still runs its cleanup.
                Utils.DebugLog("Uploading batch of " + ulUploadBatch[GUID].Count + " Items " + GUID, false);
                foreach (UploadItem uploadEle in ulUploadBatch[GUID])
                {
                    // Each item's raw opening and closing tags surround a Data element that holds
                    // the base64 of UploadItemType.Data.
                    writer.WriteRaw("<t:Item CreateAction=\"CreateNew\"><t:ParentFolderId Id=\"" + ewsFolder.Id.UniqueId + "\"/>\r\n");

                    writer.WriteStartElement("Data", "http://schemas.microsoft.com/exchange/services/2006/types");
                    writer.WriteBase64(uploadEle.UploadItemType.Data, 0, uploadEle.UploadItemType.Data.Length);
                    writer.WriteEndElement();
                    writer.WriteRaw("</t:Item>\r\n");

                }
                writer.WriteEndElement();
                writer.WriteRaw(uploadXmlPost);
                writer.Flush();
                writer.Close();
                writer = null;
                reqStream.Position = 0;

                System.GC.Collect();

                // Same preliminary HEAD request as in UploadData; its failures are ignored.
                HttpWebRequest oCRequest = (HttpWebRequest)WebRequest.Create(new Uri((ewsFolder.Service.Url).ToString().Replace("Exchange.asmx", "Services.wsdl")));
                oCRequest.Credentials = credential;

                oCRequest.PreAuthenticate = true;
                oCRequest.KeepAlive = true;
                oCRequest.UnsafeAuthenticatedConnectionSharing = true;
                oCRequest.UserAgent = "Upload Agent";
                oCRequest.CookieContainer = ewsFolder.Service.CookieContainer;
                oCRequest.Method = "HEAD";
                oCRequest.Headers.Add("Accept-Language:" + System.Globalization.CultureInfo.CurrentCulture.Name);

                if (QueuetItem.PublicFolderDestination == true)
                {
                    oCRequest.Headers.Add("X-AnchorMailbox", PublicFolderRootAddress);
                }
                else
                {
                    oCRequest.Headers.Add("X-AnchorMailbox", QueuetItem.PrimarySMTPAddress);
                }

                oCRequest.Timeout = 900000;


                try
                {
                    HttpWebResponse oCResponse = (HttpWebResponse)oCRequest.GetResponse();
                    oCResponse.Close();
                }
                catch (System.Exception)
                {

                }



                // Unlike UploadData, this POST reuses the service's CookieContainer, which holds
                // any cookies the HEAD request received.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ewsFolder.Service.Url);
                request.PreAuthenticate = true;
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(ewsFolder.Service.Url, "Basic", credential);
                request.Credentials = credentialCache;

                request.UnsafeAuthenticatedConnectionSharing = true;
                request.UserAgent = "Upload Agent";
                request.ContentType = "text/xml";
                request.CookieContainer = ewsFolder.Service.CookieContainer;
                request.Method = "POST";
                request.AllowWriteStreamBuffering = false;
                // Both branches set 900000 ms, which is 15 minutes.
                if (Office365Version >= 15)
                {
                    request.Timeout = 900000;
                }
                else
                {
                    request.Timeout = 900000;
                }
                request.KeepAlive = true;


                if (QueuetItem.PublicFolderDestination == true)
                {
                    request.Headers.Add("X-AnchorMailbox", PublicFolderRootAddress);
                }
                else
                {
                    request.Headers.Add("X-AnchorMailbox", QueuetItem.PrimarySMTPAddress);
                }


                reqStream.Seek(0, SeekOrigin.Begin);
                request.ContentLength = reqStream.Length;
                // The progress bar is touched only if this GUID still has one in UsedProgBars, and
                // any error from doing so is ignored.
                if (largeUpload == true)
                {
                    try
                    {
                        if (UsedProgBars.ContainsKey(GUID))
                        {
                            ProgressMax((int)request.ContentLength, UsedProgBars[GUID]);
                        }

                    }
                    catch
                    {

                    }
                }
                byte[] buf = new byte[reqStream.Length];
                int readbytes = 0;
                int done = 0, len;
                // Same chunking as UploadData: a body under 409600 bytes goes in one write,
                // otherwise 102400-byte chunks.
                if (request.ContentLength < 400 * 1024)
                {
                    len = (int)request.ContentLength;
                }
                else
                {
                    len = 100 * 1024;
                }
                // Waits out a backoff started by another call, polling PauseUpload every 2 seconds
                // before opening the request stream; there is no limit on this wait.
                while (PauseUpload == true)
                {
                    Thread.Sleep(2000);
                }

                Stream requestStream = request.GetRequestStream();
                do
                {
                    done = done + len;
                    if (largeUpload == true && done < request.ContentLength)
                    {
                        if (UsedProgBars.ContainsKey(GUID))
                        {
                            ProgressVal(done, UsedProgBars[GUID]);
                        }
                    }
                    readbytes = reqStream.Read(buf, 0, len);
                    if (readbytes > 0)
                    {
                        requestStream.Write(buf, 0, readbytes);
                        Array.Clear(buf, 0, len);
                    }
                } while (readbytes > 0);

                request.Timeout = 300000;
                // Allows 5 minutes for the response once the whole body has been written.
                response = (HttpWebResponse)request.GetResponse();
                Stream receiveStream = response.GetResponseStream();

                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.XmlResolver = null;
                StreamReader responseReader = new StreamReader(receiveStream);
                xDoc.LoadXml(responseReader.ReadToEnd());

                // Only a 200 OK response is timed and tallied here; error statuses are raised by
                // GetResponse and handled in the catch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    stopWatch.Stop();
                    if (useImpersonation == true)
                    {
                        // Elapsed seconds are rounded to a whole number (12.6 becomes 13) and
                        // added to the total for the mode used, which feeds the next switching
                        // decision.
                        ImpEWSTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                    }
                    else
                    {
                        DelEWSTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                    }


                    // Each m:ResponseCode is one item's result. NoError counts as a success and
                    // anything else as an error, and errorCount rises for each failed item when
                    // TrackErrors is set. A parse failure is logged and leaves the counts as they
                    // were.
                    int noofsuccess = 0, noOfErrors = 0;
                    try
                    {
                        XmlNodeList ResponseCodeList = xDoc.GetElementsByTagName("m:ResponseCode");
                        for (int rl = 0; rl < ResponseCodeList.Count; rl++)
                        {
                            if (ResponseCodeList[rl].InnerText == "NoError")
                            {
                                noofsuccess++;
                            }
                            else
                            {


                                if (TrackErrors == true)
                                {
                                    errorCount++;
                                }
                                noOfErrors++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.DebugLog("Result parse issue " + ex.Message, false);
                    }
                    // ewsTime receives the same rounded seconds either way; MAPITime appears in
                    // the log only when MapiUpload is set.
                    if (noOfErrors == 0)
                    {
                        ewsTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                        if (MapiUpload == true)
                        {
                            Utils.DebugLog("Import successful " + noofsuccess + " Items imported : Completion time : " + stopWatch.Elapsed.TotalSeconds.ToString() + " Seconds EWSDelTime " + DelEWSTime + " : EWSImpTime : " + ImpEWSTime + " : MAPITime : " + MAPITime, false);
                        }
                        else
                        {
                            Utils.DebugLog("Import successful " + noofsuccess + " Items imported : Completion time : " + stopWatch.Elapsed.TotalSeconds.ToString() + " Seconds EWSDelTime " + DelEWSTime + " : EWSImpTime : " + ImpEWSTime, false);
                        }

                    }
                    else
                    {
                        ewsTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                        if (MapiUpload == true)
                        {
                            Utils.DebugLog("##### - Imported : " + noofsuccess + " successful : " + noOfErrors + " Errors  : Completion time : " + stopWatch.Elapsed.TotalSeconds.ToString() + " Seconds EWSDelTime " + DelEWSTime + " : EWSImpTime : " + ImpEWSTime + " : MAPITime : " + MAPITime, false);
                        }
                        else
                        {
                            Utils.DebugLog("##### - Imported : " + noofsuccess + " successful : " + noOfErrors + " Errors  : Completion time : " + stopWatch.Elapsed.TotalSeconds.ToString() + " Seconds EWSDelTime " + DelEWSTime + " : EWSImpTime : " + ImpEWSTime, false);
                        }
                        // A batch with any failed items holds this call for 60 seconds before
                        // cleanup. Failed items are neither saved nor retried here.
                        Thread.Sleep(60000);
                    }
                }

                stopWatch = null;
                receiveStream.Close();
                receiveStream.Dispose();
                reqStream.Close();
                requestStream.Close();
                response.Close();
                response = null;
                request = null;
                requestStream.Dispose();
                reqStream.Dispose();
                requestStream = null;
                reqStream = null;
                receiveStream = null;
                System.GC.Collect();


            }
            catch (Exception ex)
            {
                // The batch's CallbackDelegates entry is removed only on failure. The elapsed time
                // is still credited to the mode used, so slow failed calls also count against that
                // mode when switching.
                if (CallbackDelegates.ContainsKey(GUID))
                {
                    CallbackDelegates.Remove(GUID);
                }
                stopWatch.Stop();
                if (useImpersonation == true)
                {
                    ImpEWSTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                }
                else
                {
                    DelEWSTime += Convert.ToInt64(stopWatch.Elapsed.TotalSeconds);
                }
                Utils.DebugLog("##### - Upload of Message Failed : " + ex.Message + " EWSDelTime " + DelEWSTime + " : EWSImpTime : " + ImpEWSTime, false);
                // Same BackOffMilliseconds handling as UploadData, except that
                // ThrottleDelaySleepTime is not raised. On version 15 or later, a WebException
                // without a backoff value sleeps 60 seconds instead. A missing Response or an
                // unparsable body throws into the empty catch and skips both waits.
                if (ex is WebException)
                {
                    try
                    {
                        int BackOffMilliSeconds = 0;
                        System.IO.Stream receiveStream = ((WebException)ex).Response.GetResponseStream();
                        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                        xDoc.XmlResolver = null;
                        StreamReader responseReader = new StreamReader(receiveStream);
                        string errorBody;
                        try
                        {
                            errorBody = responseReader.ReadToEnd();
                        }
                        finally
                        {
                            responseReader.Close();
                            ((WebException)ex).Response.Close();
                        }
                        xDoc.LoadXml(errorBody);
                        XmlNodeList BackOffList = xDoc.GetElementsByTagName("t:Value");
                        for (int bb = 0; bb < BackOffList.Count; bb++)
                        {
                            if (BackOffList[bb].Attributes["Name"] != null)
                            {
                                if (BackOffList[bb].Attributes["Name"].Value == "BackOffMilliseconds")
                                {
                                    BackOffMilliSeconds = int.Parse(BackOffList[bb].InnerText);
                                    Utils.DebugLog("##### - EWS BackOff Time received : " + BackOffMilliSeconds.ToString() + " " + useImpersonation.ToString() + " ", false);
                                }
                            }
                        }
                        if (Office365Version >= 15)
                        {
                            if (BackOffMilliSeconds != 0)
                            {
                                if (!PauseUpload)
                                {
                                    PauseUpload = true;
                                    EnableThrottleRateDelay = true;
                                    MaxThreadCountNum = 2;
                                    ResumeTime = DateTime.Now.AddMilliseconds(BackOffMilliSeconds);
                                    var t = TimeSpan.FromMilliseconds(BackOffMilliSeconds);
                                    double ts = Math.Round(t.TotalMinutes, 0);
                                    Utils.DebugLog("##### - EWS BackOff Time Minutes will wait : " + ts.ToString() + " Resume at " + ResumeTime, false);
                                    int lastMins = 0;
                                    while (DateTime.Now < ResumeTime)
                                    {
                                        TimeSpan result = DateTime.Now.Subtract(ResumeTime);
                                        int minuteDiff = Convert.ToInt32(result.TotalMinutes);
                                        if (minuteDiff != lastMins)
                                        {
                                            lastMins = minuteDiff;
                                            Utils.DebugLog("----- - EWS Resume count down minutes : " + lastMins.ToString(), false);
                                        }
                                        Thread.Sleep(2000);
                                    }
                                    PauseUpload = false;
                                }
                                else
                                {
                                    PauseUpload = true;
                                    ResumeTime = DateTime.Now.AddMilliseconds(BackOffMilliSeconds);
                                }
                            }
                            else
                            {
                                Thread.Sleep(60000);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                // With TrackErrors set, a failed batch adds a single error, however many items it
                // held.
                if (TrackErrors == true)
                {
                    errorCount++;
                }

            }
            finally
            {
                // Runs on success and on failure alike. It drops the batch, resets its progress
                // bar to 0, moves the bar from UsedProgBars back to freeProgBars and removes the
                // commitThread entry for GUID.
                ulUploadBatch.Remove(GUID);
                if (UsedProgBars.ContainsKey(GUID))
                {
                    ProgressVal(0, UsedProgBars[GUID]);
                    freeProgBars.Add(UsedProgBars[GUID]);
                    UsedProgBars.Remove(GUID);
                }
                commitThread.Remove(GUID);
            }
        }
    }
}
