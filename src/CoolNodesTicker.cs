/*
 * Fetches the cool-nodes ticker from the server, parses it into a CoolNodesCollection, and renders
 * it back as XML or as an HTML nodelet. Clear resets the filters to their defaults and replaces
 * the collection. RequestFromServer turns the filter fields into a query string. LoadFromXml
 * rebuilds the collection, computes a RequestIdentifier and, for unfiltered results, calls
 * OutputHtml, which writes the HTML to the disk cache when the identifier differs from
 * PreviousRequestIdentifier. Each load resets the filters, so they must be set again before every
 * filtered request.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;

namespace E2Explorer
{
    public class CoolNodesTicker : Ticker
    {
        /// <summary>
        /// Each value maps to one server sort keyword in ParameterSort.
        /// </summary>
        public enum SortOrder {
            ReputationDescending,
            ReputationAscending,
            CoolDateDescending,
            CoolDateAscending
        }

        private CoolNodesCollection coolNodes;
        private String parameterWrittenBy;
        private String parameterCooledBy;
        private int parameterStartAt;
        private int parameterLimit;
        /// <summary>
        /// Holds the raw server keyword; an empty value means no sort parameter is sent.
        /// </summary>
        private String parameterSort;

        public CoolNodesTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) :
            base(client, tickerInterfaces, doLoadFromCache)
        {
        }

        public CoolNodesCollection CoolNodes
        {
            get { return coolNodes; }
        }

        public int ParameterStartAt
        {
            get { return parameterStartAt; }
            // Negative values are ignored, so the previous offset is kept.
            set { if (value >= 0) parameterStartAt = value; }
        }

        public int ParameterLimit
        {
            get { return parameterLimit; }
            // Clamps the value into 1..50: 0 becomes 1 and 80 becomes 50. A limit of exactly 50 is
            // left out of the query in RequestFromServer.
            set
            {
                if (value > 50)
                    parameterLimit = 50;
                else if (value < 1)
                    parameterLimit = 1;
                else
                    parameterLimit = value;
            }
        }

        public SortOrder ParameterSort
        {
            get
            {
                // An empty or unknown keyword reads as CoolDateDescending, so after Clear the
                // getter reports that order even though no sort parameter is sent.
                switch (parameterSort)
                {
                    case "highestrep": return SortOrder.ReputationDescending;
                    case "lowestrep": return SortOrder.ReputationAscending;
                    case "recentcool": return SortOrder.CoolDateDescending;
                    case "oldercool": return SortOrder.CoolDateAscending;
                    default: return SortOrder.CoolDateDescending;
                }
            }
            set
            {
                switch (value)
                {
                    case SortOrder.CoolDateAscending: parameterSort = "oldercool"; break;
                    case SortOrder.CoolDateDescending: parameterSort = "recentcool"; break;
                    case SortOrder.ReputationAscending: parameterSort = "lowestrep"; break;
                    case SortOrder.ReputationDescending: parameterSort = "highestrep"; break;
                }
            }
        }

        public String ParameterWrittenBy
        {
            get { return parameterWrittenBy; }
            set { if (value != null) parameterWrittenBy = value; }
        }

        public String ParameterCooledBy
        {
            get { return parameterCooledBy; }
            set { if (value != null) parameterCooledBy = value; }
        }

        /// <summary>
        /// The defaults are no filters, offset 0, limit 15 and no sort, and the collection is
        /// replaced with a new one.
        /// </summary>
        public override void Clear()
        {
            parameterWrittenBy = String.Empty;
            parameterCooledBy = String.Empty;
            parameterStartAt = 0;
            parameterLimit = 15;
            parameterSort = String.Empty;

            coolNodes = new CoolNodesCollection(Client);

            base.Clear();
            Title = "Cool Nodes XML Ticker II";
        }

        public override HttpStatusCode RequestFromServer()
        {
            String uriQuery = "?";

            // A positive NodeId selects the ticker by id; otherwise it is addressed by Title. With
            // the defaults and NodeId 0, the query becomes "?node=Cool Nodes XML Ticker
            // II&limit=15".
            if (NodeId > 0)
                uriQuery += "node_id=" + NodeId + "&";
            else
                uriQuery += "node=" + Title + "&";

            // The user names are URL-encoded, so each stays one value of the query.
            if (!String.IsNullOrEmpty(parameterWrittenBy))
                uriQuery += "writtenby=" + System.Web.HttpUtility.UrlEncode(parameterWrittenBy) + "&";

            if (!String.IsNullOrEmpty(parameterCooledBy))
                uriQuery += "cooledby=" + System.Web.HttpUtility.UrlEncode(parameterCooledBy) + "&";

            if (parameterStartAt != 0)
                uriQuery += "startat=" + parameterStartAt + "&";

            if (parameterLimit != 50)
                uriQuery += "limit=" + parameterLimit + "&";

            if (!String.IsNullOrEmpty(parameterSort))
                uriQuery += "sort=" + parameterSort + "&";

            // Drops the trailing '&' left by the last appended parameter.
            if (uriQuery.IndexOf("&") >= 0)
                uriQuery = uriQuery.Substring(0, uriQuery.Length - 1);

            return RequestFromServer(new Uri(Client.User.Server.ToString() + uriQuery));
        }

        public override String GenerateContentFromProperties()
        {
            // Emits one cool element per collection entry, each holding writeup, author and
            // cooledby links. Titles are HTML-encoded and ids are written as numbers. The result
            // is also stored in Content.
            StringBuilder b = new StringBuilder();
            b.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" +
                "<coolwriteups>\r\n");
            foreach (CoolNode node in CoolNodes)
                b.Append("<cool>\r\n" +
                    "<writeup>\r\n" +
                    "<e2link node_id=\"" + node.WriteUp.NodeId + "\">" + System.Web.HttpUtility.HtmlEncode(node.WriteUp.Title) + "</e2link>\r\n" +
                    "</writeup>\r\n" +
                    "<author>\r\n" +
                    "<e2link node_id=\"" + node.Author.NodeId + "\">" + System.Web.HttpUtility.HtmlEncode(node.Author.Title) + "</e2link>\r\n" +
                    "</author>\r\n" +
                    "<cooledby>\r\n" +
                    "<e2link node_id=\"" + node.CooledBy.NodeId + "\">" + System.Web.HttpUtility.HtmlEncode(node.CooledBy.Title) + "</e2link>\r\n" +
                    "</cooledby>\r\n" +
                    "</cool>\r\n");
            b.Append("</coolwriteups>\r\n");
            Content = b.ToString();
            return Content;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"CoolNodesNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">Cool Nodes</h3>\r\n" +
                CoolNodes.GetHtml() +
                "<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "<br />\r\n" +
                "  <a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=refresh&amp;ticker=coolnodes\">Refresh</a>\r\n" +
                "</div>\r\n");

            // Writes to the disk cache only when the data identifier has changed, so repeated
            // renders of the same list do not rewrite the file.
            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("CoolNodesNodelet.dat", b.ToString());

            return b.ToString();
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null) return false;
            // Captured before Clear resets both filters, so the check below still knows whether
            // this load answered a filtered request.
            String previousFilters = parameterCooledBy + parameterWrittenBy;
            Clear();
            bool result = true;
            // A parse exception is logged together with the full XML and yields false. The
            // identifier and LastUpdate are still set below.
            try { result = CoolNodes.LoadFromXml(xmlDocument.DocumentElement); }
            catch (Exception ex)
            {
                Client.LogError("Could not load from XML\r\n" + xmlDocument.OuterXml, NodeId, Title, ex);
                result = false;
            }

            // Sums the writeup node ids into a cheap identifier: ids 100, 205 and 7 give "312". A
            // change in the listed writeups usually changes the sum, and OutputHtml compares it
            // against PreviousRequestIdentifier.
            int checksum = 0;
            foreach (CoolNode n in CoolNodes)
                checksum += n.WriteUp.NodeId;

            LastUpdate = DateTime.Now;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);

            // Only unfiltered results are rendered and cached here, so a filtered query never
            // replaces the cached nodelet.
            if (previousFilters.Length == 0)
                OutputHtml();
            return result;
        }
    }
}
