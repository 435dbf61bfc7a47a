/*
 * Ticker that reads a randomnodes XML document into an E2LinkCollection, shows it as a nodelet and
 * can rebuild the XML. LoadFromXml clears, loads, sets RequestIdentifier from the node ids and
 * stamps LastUpdate, then renders the HTML so the disk cache is refreshed whenever that identifier
 * changed.
 */
using System;
using System.Text;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// Ticker for a handful of random nodes.
    /// </summary>
    public class RandomNodesTicker : Ticker
    {
        private E2LinkCollection randomNodes;

        public RandomNodesTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
            : base(client, interfacesTicker, doLoadFromCache)
        {
        }

        public E2LinkCollection RandomNodes
        {
            get { return randomNodes; }
        }

        public override void Clear()
        {
            // The collection is replaced, not emptied, so a caller holding the old one keeps its
            // items.
            randomNodes = new E2LinkCollection(Client);
            base.Clear();
            Title = "Random Nodes XML Ticker";
        }

        public override String GenerateContentFromProperties()
        {
            Content = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<randomnodes>\r\n" +
                RandomNodes.GenerateContentFromProperties() + "</randomnodes>\r\n";
            return Content;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"RandomNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">Random Nodes</h3>\r\n" +
                RandomNodes.GetHtml() +
                "<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "\r\n" +
                "</div>\r\n");

            // The disk cache is written only when the identifier differs from the previous
            // request's.
            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("RandomNodelet.dat", b.ToString());

            return b.ToString();
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null) return false;
            Clear();
            bool result = RandomNodes.LoadFromXml(xmlDocument.DocumentElement);

            // Ids 100 and 200 give "300". The sum ignores order, so the same nodes in another
            // order give the same identifier; int addition wraps on overflow instead of throwing.
            int checksum = 0;
            foreach (E2Link node in RandomNodes)
                checksum += node.NodeId;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);
            LastUpdate = DateTime.Now;

            // The HTML is discarded here; the call is made so that OutputHtml writes the disk
            // cache.
            OutputHtml();
            return result;
        }
    }
}
