using System;
using System.Collections.Generic;

namespace NorraDor.EWSCode
{
    /// <summary>
    /// Builds the raw SOAP body for an EWS SearchMailboxes call as plain strings, for sending
    /// outside the managed API.
    /// </summary>
    class eDiscoveryMessages
    {
        /// <summary>
        /// Only the keys of Mailboxes are used. Each key becomes one search scope, and the values
        /// are ignored. Every argument is concatenated into the XML as given, with nothing escaped.
        /// </summary>
        public static string GetEdiscoveryRequest(Dictionary<string, string> Mailboxes, int PageSize, string ResultType, string SearchScope, string KQLQueryString, bool PageItemReferanceSpecified, string PageItemReferance, string Shape)
        {
            string sRequest = SearchMailboxStart;

            // The KQL query goes into a single MailboxQuery that is shared by every mailbox scope
            // added below.
            sRequest += "<m:SearchQueries>" + Environment.NewLine +
                        "<t:MailboxQuery>" + Environment.NewLine +
                        "<t:Query>" + KQLQueryString + "</t:Query>" + Environment.NewLine +
                        "<t:MailboxSearchScopes>" + Environment.NewLine;

            // An empty dictionary still yields a request, but its MailboxSearchScopes element is
            // empty.
            foreach (string sMailbox in Mailboxes.Keys)
            {
                sRequest += "<t:MailboxSearchScope>" + Environment.NewLine;
                sRequest += "<t:Mailbox>" + sMailbox + "</t:Mailbox>" + Environment.NewLine;
                sRequest += "<t:SearchScope>" + SearchScope + "</t:SearchScope>" + Environment.NewLine;
                sRequest += "</t:MailboxSearchScope>" + Environment.NewLine;
            }

            // Deduplication is fixed at false, so the same item found in two mailboxes comes back
            // once per mailbox.
            sRequest += "</t:MailboxSearchScopes>" + Environment.NewLine +
                        "</t:MailboxQuery>" + Environment.NewLine +
                        "</m:SearchQueries>" + Environment.NewLine +
                        "<m:ResultType>" + ResultType + "</m:ResultType>" + Environment.NewLine +
                        "<m:PreviewItemResponseShape>" + Environment.NewLine +
                        "<t:BaseShape>" + Shape + "</t:BaseShape>" + Environment.NewLine +
                        "</m:PreviewItemResponseShape>" + Environment.NewLine +
                        "<m:Deduplication>false</m:Deduplication>" + Environment.NewLine +
                        "<m:PageSize>" + PageSize + "</m:PageSize>" + Environment.NewLine;

            // The first page is requested with no reference. Later pages pass the reference of the
            // last item seen, and paging always goes forward ("Next").
            if (PageItemReferanceSpecified)
            {
                sRequest += "<m:PageItemReference>" + PageItemReferance + "</m:PageItemReference>" + Environment.NewLine;
            }

            sRequest += "<m:PageDirection>Next</m:PageDirection>" + Environment.NewLine;
            sRequest += SearchMailboxEnd;
            return sRequest;
        }

        /// <summary>
        /// Envelope prefix with the "m" and "t" namespace prefixes the body relies on. It is a
        /// public static field rather than a constant, so any caller can replace it.
        /// </summary>
        public static string SearchMailboxStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?> " + Environment.NewLine +
                                                  "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\" " + Environment.NewLine +
                                                  "xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" + Environment.NewLine +
                                                  "<soap:Header>" + Environment.NewLine +
                                                  "<t:RequestServerVersion Version=\"Exchange2013\" />" + Environment.NewLine +
                                                  "</soap:Header>" + Environment.NewLine +
                                                  "<soap:Body>" + Environment.NewLine +
                                                  "<m:SearchMailboxes>";

        /// <summary>
        /// Closes exactly the elements opened in SearchMailboxStart, so the two must be changed
        /// together.
        /// </summary>
        public static string SearchMailboxEnd = "</m:SearchMailboxes>" + Environment.NewLine +
                                                "</soap:Body>" + Environment.NewLine +
                                                "</soap:Envelope>";

        public static string SearchMailboxStartRow = "Error with UserName or Password, Check the credentials and Account expiry and try again\n";
        public static string SearchMailboxEndRow = "Error with UserName or Password, Check the credentials and Account expiry and try again\n";
    }
}
