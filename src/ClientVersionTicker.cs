/*
 * Turns the client registry XML into a collection of client version entries and can write the same
 * XML shape back out from that collection. LoadFromXml resets the ticker through Clear and hands
 * the document element to the collection. It then records the entry count as the request
 * identifier and stamps the update time. GenerateContentFromProperties walks the collection and
 * stores the rebuilt XML in Content.
 */
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer {
    public class ClientVersionTicker : Ticker {
        private ClientVersionCollection clients;
        public ClientVersionTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache)
            : base(client, tickerInterfaces, doLoadFromCache) { }
        public ClientVersionCollection Clients { get { return this.clients; } }
        /// <summary>
        /// An empty collection is created before base.Clear, and the title is set after it, so the
        /// title is the value left in place.
        /// </summary>
        public override void Clear() {
            this.clients = new ClientVersionCollection(base.Client);
            base.Clear();
            base.Title = "Client Version XML Ticker";
        }
        public override string GenerateContentFromProperties() {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\"?>\r\n<clientregistry>\r\n");
            foreach (ClientVersion clientVersion in this.Clients) {
                // Class, version, homepage, download and maintainer title are escaped, so an & in
                // a homepage is written as &amp;. The two ids are written as they are.
                sb.Append("<client client_id=\"" + clientVersion.ClientId + "\" client_class=\"" + HttpUtility.HtmlAttributeEncode(clientVersion.ClientClass) + "\">\r\n" +
                          "<version>" + HttpUtility.HtmlEncode(clientVersion.Version) + "</version>\r\n" +
                          "<homepage>" + HttpUtility.HtmlEncode(clientVersion.Homepage) + "</homepage>\r\n" +
                          "<download>" + HttpUtility.HtmlEncode(clientVersion.DownloadLocation) + "</download>\r\n" +
                          "<maintainer node_id=\"" + clientVersion.Maintainer.NodeId + "\">" + HttpUtility.HtmlEncode(clientVersion.Maintainer.Title) + "</maintainer>\r\n" +
                          "</client>\r\n");
            }
            sb.Append("</clientregistry>\r\n");
            base.Content = sb.ToString();
            return base.Content;
        }
        public override bool LoadFromXml(XmlDocument xmlDocument) {
            // A null document returns false before Clear, so the entries already loaded stay.
            if (xmlDocument == null) return false;
            this.Clear();
            bool returnValue = true;
            try {
                // A parse exception is logged and turns the result into false. The count and time
                // below are still set from whatever the collection then holds.
                returnValue = this.Clients.LoadFromXml(xmlDocument.DocumentElement);
            } catch (System.Exception ex) {
                Client.LogError("", this.NodeId, this.Title, ex);
                returnValue = false;
            }
            // The identifier is the entry count as text; for example, 12 clients give "12".
            base.RequestIdentifier = this.Clients.Count.ToString(E2Client.CultureInfo);
            base.LastUpdate = System.DateTime.Now;
            return returnValue;
        }
    }
}
