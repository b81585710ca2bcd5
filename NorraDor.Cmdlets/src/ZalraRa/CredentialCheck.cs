using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using NorraDor.Custom_Objects;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace ZalraRa
{
    public class CredentialCheck
    {
        /// <summary>
        /// Tests the credentials with a POX autodiscover request to Office 365. It returns true
        /// only if the response holds at least one Protocol with a Server element. Exceptions are
        /// caught and printed here and never propagate.
        /// </summary>
        public static bool TestCredentials(NetworkCredential Credential, String emEmailAddress)
        {
            bool returnValue = false;
            try
            {
                String targetURL = Environment.GetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL") ?? @"https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml";
                String casUrl = "";
                // The address is placed directly into the request XML.
                String soapRequest = @"<Autodiscover xmlns=""http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006""><Request><EMailAddress>" + emEmailAddress +
                    "</EMailAddress><AcceptableResponseSchema>http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a</AcceptableResponseSchema></Request></Autodiscover>";
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(targetURL);
                byte[] soapRequestBytes = System.Text.Encoding.UTF8.GetBytes(soapRequest);
                httpRequest.ContentLength = soapRequestBytes.Length;
                httpRequest.ContentType = "text/xml";
                httpRequest.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
                httpRequest.Headers.Add("Translate", "F");
                httpRequest.Method = "POST";
                httpRequest.Credentials = Credential;
                httpRequest.KeepAlive = false;

                httpRequest.ServicePoint.MaxIdleTime = 5000;
                httpRequest.ServicePoint.ConnectionLimit = 10;
                Stream stRequest = httpRequest.GetRequestStream();
                stRequest.Write(soapRequestBytes, 0, soapRequestBytes.Length);
                stRequest.Close();
                stRequest.Dispose();
                // Redirects are not followed automatically. A Location header is instead re-posted
                // once, by hand, with the same body and credentials.
                httpRequest.AllowAutoRedirect = false;
                WebResponse httpResponse = (WebResponse)httpRequest.GetResponse();
                String Redirection = httpResponse.Headers.Get("Location");
                if (Redirection != null)
                {
                    //use new location
                    httpResponse.Close();
                    httpResponse = null;
                    GC.Collect();
                    HttpWebRequest httpRequestRedirect = (HttpWebRequest)WebRequest.Create(Redirection);
                    httpRequestRedirect.KeepAlive = false;
                    httpRequestRedirect.ServicePoint.MaxIdleTime = 5000;
                    httpRequestRedirect.ServicePoint.ConnectionLimit = 10;
                    httpRequestRedirect.ContentLength = soapRequestBytes.Length;
                    httpRequestRedirect.UserAgent = "Microsoft Office/15.0 (Windows NT 6.2; Microsoft Outlook 15.0.4693; Pro)";
                    httpRequestRedirect.ContentType = "text/xml";
                    httpRequestRedirect.Headers.Add("Translate", "F");
                    httpRequestRedirect.Method = "POST";
                    httpRequestRedirect.Credentials = Credential;
                    Stream stRequestRedirect = httpRequestRedirect.GetRequestStream();
                    stRequestRedirect.Write(soapRequestBytes, 0, soapRequestBytes.Length);
                    stRequestRedirect.Close();
                    stRequestRedirect.Dispose();
                    GC.Collect();
                    httpResponse = (WebResponse)httpRequestRedirect.GetResponse();
                }
                Thread.Sleep(500);
                Stream stResponse = httpResponse.GetResponseStream();
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.Load(stResponse);
                foreach (XmlElement User in xmlResult.GetElementsByTagName("User"))
                {
                    foreach (XmlNode chUser in User.ChildNodes)
                    {
                        String Type = chUser.Name;
                        switch (Type)
                        {
                            case "AutoDiscoverSMTPAddress":
                                emEmailAddress = chUser.InnerText;
                                break;
                        }
                    }
                }
                XmlNodeList xmlProtocolList = xmlResult.GetElementsByTagName("Protocol");
                String ProtocolType = "";
                String seUri = "";
                foreach (XmlElement Protocol in xmlProtocolList)
                {
                    foreach (XmlNode chProtocol in Protocol.ChildNodes)
                    {
                        switch (chProtocol.Name)
                        {
                            case "Type":
                                ProtocolType = chProtocol.InnerText;

                                break;
                            case "CertPrincipalName":
                                seUri = chProtocol.InnerText;
                                break;
                            // The Server handling depends on the preceding Type. For EXHTTP only
                            // the first server is kept in casUrl, while any other type overwrites
                            // seUri. Any Server element at all makes the result true.
                            case "Server":
                                if (ProtocolType == "EXCH")
                                {
                                    // Save this for main string to use to connect
                                    seUri = chProtocol.InnerText;
                                }
                                if (ProtocolType == "EXHTTP")
                                {
                                    // Save this as backup URL only if EXCH hasn't been populated
                                    if (casUrl == "")
                                    {
                                        casUrl = chProtocol.InnerText;
                                    }
                                }
                                else
                                {
                                    seUri = chProtocol.InnerText;
                                }
                                returnValue = true;

                                break;
                        }
                    }
                }
                stResponse.Close();
                stResponse.Dispose();
                httpResponse.Close();
                httpResponse = null;
                xmlResult = null;
            }
            catch (Exception Ex)
            {
                // A 401 is recognised only from the exception message text.
                if (Ex.Message.Contains("401"))
                {
                    Console.WriteLine("Problems with UserName and Password or source/target email address, Recheck and try again");
                }
                else { Console.WriteLine(Ex.Message); }
            }
            // Reached both after an exception and after a response with no Server element.
            if (returnValue == false)
            {
                Console.WriteLine("Problem with source/target email address, Recheck and try again");
            }
            return returnValue;
        }
    }
}
