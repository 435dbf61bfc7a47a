using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// The nodes the user tracks, read from the local store rather than the site. Each node is a
    /// CachedNode holding its latest snapshot at or before the date loaded.
    /// </summary>
    public class TrackedNodesTicker : Ticker
    {
        private ArrayList trackedNodes;

        public TrackedNodesTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
            : base(client, interfacesTicker, doLoadFromCache)
        {
        }

        public ArrayList TrackedNodes
        {
            get { return trackedNodes; }
        }

        public override void Clear()
        {
            trackedNodes = new ArrayList();
            base.Clear();
            Title = "Tracked Nodes Ticker";
        }

        /// <summary>
        /// Loads the user's tracked nodes as they stood at the given date. The list is replaced,
        /// not refilled, so code still enumerating the old list is not disturbed.
        /// </summary>
        public void LoadNodes(DateTime date)
        {
            trackedNodes = Client.Database.GetTrackedNodes(date);

            int checksum = 0;
            foreach (CachedNode node in trackedNodes)
                checksum += node.NodeId + node.Reputation;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);
            LastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Loads the current tracked nodes and hands them to the user, which reports what changed.
        /// </summary>
        public void RefreshNodes()
        {
            LoadNodes(DateTime.Now);
            OutputHtml();
            Client.User.TrackedNodesTicker = this;
        }

        public override HttpStatusCode RequestFromServer(int nodeId, int lastNodeId)
        {
            RefreshNodes();
            return HttpStatusCode.OK;
        }

        public override HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId)
        {
            RefreshNodes();
            return HttpStatusCode.OK;
        }

        public override String GenerateContentFromProperties()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<trackednodes>\r\n");
            foreach (CachedNode node in TrackedNodes)
                b.Append(new E2Link(Client, node.NodeId, node.Title).GenerateContentFromProperties());
            b.Append("</trackednodes>\r\n");
            Content = b.ToString();
            return Content;
        }

        /// <summary>
        /// The tracked nodes come from the store, never from XML.
        /// </summary>
        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            return false;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"TrackedNodesNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">Tracked Nodes</h3>\r\n");
            if (TrackedNodes.Count > 0)
            {
                b.Append("    <ul class=\"NodeletList\">\r\n");
                int i = 0;
                foreach (CachedNode node in TrackedNodes)
                {
                    i++;
                    string title = HttpUtility.HtmlEncode(node.Title);
                    b.Append("      <li class=\"NodeletItem " + (i % 2 == 0 ? "EvenRow" : "OddRow") + "\">" +
                        "<a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + node.NodeId + "\" title=\"" + title + "\">" + title + "</a>" +
                        " (" + HttpUtility.HtmlEncode(node.NodeType) + ")</li>\r\n");
                }
                b.Append("    </ul>\r\n");
            }
            b.Append("<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "\r\n" +
                "</div>\r\n");

            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("TrackedNodesNodelet.dat", b.ToString());

            return b.ToString();
        }
    }
}
