using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using NorraDor.Custom_Objects;
using NorraDor.EWSCode;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// Sends the SearchMailboxes request of eDiscoveryMessages for the selected mailboxes and the
        /// eDiscovery query (the same query edExportToMSG_Click queues) and reads the answer back.
        /// </summary>
        public eDiscoveryResults eDiscoverySearch(string ResultType, int PageSize, string PageItemReferance)
        {
            eDiscoveryResults edResults = new eDiscoveryResults();
            foreach (string mb in eDscSelectedMailboxes.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                edResults.SearchedMailboxes[mb] = mb;
            string query = eDscCustom.Checked ? eDscKQLText.Text : string.Join(" ", eDiscoveryQuerys.Select(q => q.KQL));
            edResults.esExchangeService = EWSUtils.GetExchangeService(unUserName.Text, pnPassword.Text, unUserName.Text, Office365DestRadio.Checked, false);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(edResults.esExchangeService.Url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Credentials = new NetworkCredential(unUserName.Text, pnPassword.Text);
            byte[] body = Encoding.UTF8.GetBytes(eDiscoveryMessages.GetEdiscoveryRequest(edResults.SearchedMailboxes, PageSize, ResultType, "All", query, PageItemReferance != null, PageItemReferance, "Default"));
            using (Stream rs = request.GetRequestStream())
                rs.Write(body, 0, body.Length);
            XmlDocument response = new XmlDocument();
            using (WebResponse wr = request.GetResponse())
                response.Load(wr.GetResponseStream());
            XmlNamespaceManager ns = new XmlNamespaceManager(response.NameTable);
            ns.AddNamespace("m", "http://schemas.microsoft.com/exchange/services/2006/messages");
            ns.AddNamespace("t", "http://schemas.microsoft.com/exchange/services/2006/types");
            XmlNode message = response.SelectSingleNode("//m:SearchMailboxesResponseMessage", ns);
            if (message.Attributes["ResponseClass"].Value != "Success")
                throw new Exception(message.SelectSingleNode("m:MessageText", ns).InnerText);
            XmlNode result = message.SelectSingleNode("m:SearchMailboxesResult", ns);
            Func<XmlNode, string, string> val = (n, x) => n.SelectSingleNode(x, ns) == null ? "" : n.SelectSingleNode(x, ns).InnerText;
            edResults.ResultsType = val(result, "t:ResultType");
            edResults.ItemCount = long.Parse(val(result, "t:ItemCount"));
            edResults.Size = long.Parse(val(result, "t:Size"));
            edResults.PageItemCount = int.Parse(val(result, "t:PageItemCount"));
            edResults.PageItemSize = long.Parse(val(result, "t:PageItemSize"));
            foreach (XmlNode ks in result.SelectNodes("t:KeywordStats/t:KeywordStat", ns))
                edResults.KeyWordStats[val(ks, "t:Keyword")] = new eDiscoveryKeyWordStat { Keyword = val(ks, "t:Keyword"), ItemHits = val(ks, "t:ItemHits"), Size = val(ks, "t:Size") };
            foreach (XmlNode ms in result.SelectNodes("t:MailboxStats/t:MailboxStat", ns))
                edResults.MailboxResults[val(ms, "t:Mailbox/t:MailboxId")] = new eDiscoveryMailboxStat { MailboxDn = val(ms, "t:Mailbox/t:MailboxId"), DisplayName = val(ms, "t:Mailbox/t:DisplayName"), ItemCount = int.Parse(val(ms, "t:ItemCount")), Size = int.Parse(val(ms, "t:Size")) };
            foreach (XmlNode pi in result.SelectNodes("t:Items/t:SearchPreviewItem", ns))
            {
                eDiscoveryItem item = new eDiscoveryItem { ewsId = pi.SelectSingleNode("t:Id/@Id", ns).Value, MailboxId = val(pi, "t:Mailbox/t:MailboxId"), MailboxPrimarySMTP = val(pi, "t:Mailbox/t:PrimarySmtpAddress"), ParentFolderId = pi.SelectSingleNode("t:ParentId/@Id", ns).Value, ItemClass = val(pi, "t:ItemClass"), UniqueHash = val(pi, "t:UniqueHash"), Sender = val(pi, "t:Sender"), Subject = val(pi, "t:Subject"), Size = long.Parse(val(pi, "t:Size")), Read = val(pi, "t:Read") == "true" };
                DateTime received;
                if (DateTime.TryParse(val(pi, "t:ReceivedTime"), out received))
                    item.ReceivedTime = received;
                if (!edResults.eDiscoveryItems.ContainsKey(item.MailboxPrimarySMTP))
                    edResults.eDiscoveryItems.Add(item.MailboxPrimarySMTP, new List<eDiscoveryItem>());
                edResults.eDiscoveryItems[item.MailboxPrimarySMTP].Add(item);
                edResults.LastPageItemReferance = val(pi, "t:SortValue");
            }
            return edResults;
        }

        private void ShowDiscoveryKeyWordStats()
        {
            LastDiscoveryResult = eDiscoverySearch("StatisticsOnly", 0, null);
            DataTable dt = new DataTable();
            dt.Columns.Add("Keyword");
            dt.Columns.Add("Item Hits");
            dt.Columns.Add("Size");
            foreach (eDiscoveryKeyWordStat ks in LastDiscoveryResult.KeyWordStats.Values)
                dt.Rows.Add(ks.Keyword, ks.ItemHits, ks.Size);
            eDiscKeyWordStatsGView.DataSource = dt;
            eDiscoKeywordGroupBox.Visible = true;
        }

        /// <summary>Shows preview page eDiscoveryResultPageNumber, asking the server for it the first time it is reached.</summary>
        private void ShowDiscoveryPreviewPage()
        {
            if (!eDiscoveryResultPages.ContainsKey(eDiscoveryResultPageNumber.ToString()))
                eDiscoveryResultPages[eDiscoveryResultPageNumber.ToString()] = eDiscoverySearch("PreviewOnly", (int)eDiscPreviewItemsPageCount.Value, eDiscoveryResultPageNumber == 0 ? null : LastDiscoveryResult.LastPageItemReferance);
            LastDiscoveryResult = eDiscoveryResultPages[eDiscoveryResultPageNumber.ToString()];
            eDiscoDataTable = new DataTable();
            eDiscoDataTable.Columns.Add("Mailbox");
            eDiscoDataTable.Columns.Add("Subject");
            eDiscoDataTable.Columns.Add("Sender");
            eDiscoDataTable.Columns.Add("Received", typeof(DateTime));
            eDiscoDataTable.Columns.Add("Size", typeof(long));
            foreach (eDiscoveryItem item in LastDiscoveryResult.eDiscoveryItems.Values.SelectMany(l => l))
                eDiscoDataTable.Rows.Add(item.MailboxPrimarySMTP, item.Subject, item.Sender, item.ReceivedTime, item.Size);
            eDiscPreviewView.DataSource = eDiscoDataTable;
            eDiscoveryPreviewGroupBox.Visible = true;
            eDiscprvPrev.Enabled = eDiscoveryResultPageNumber > 0;
            eDiscprvNext.Enabled = (eDiscoveryResultPageNumber + 1) * eDiscPreviewItemsPageCount.Value < LastDiscoveryResult.ItemCount;
        }

        /// <summary>Start Hierarchy Sync: creates the selected source public folder, with its permissions, under the selected destination.</summary>
        private void pfHfcStartSync_Click(object sender, EventArgs e)
        {
            pfHfcStartSync.Enabled = false;
            pfHfcStopSync.Enabled = true;
            ProcessThread = new System.Threading.Thread(PfSyncHeirSyncThreadSingle);
            ProcessThread.IsBackground = true;
            ProcessThread.Start();
        }
    }
}
