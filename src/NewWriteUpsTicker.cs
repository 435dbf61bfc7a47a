/*
 * Holds the site's newest writeups in a NewWriteUpsCollection and turns them into XML and HTML.
 * LoadFromXml clears the ticker and fills the collection from the document root. It then sets
 * RequestIdentifier to a sum of writeup ids, stamps LastUpdate, and calls OutputHtml. OutputHtml
 * writes the HTML to the disk cache only when that identifier differs from
 * PreviousRequestIdentifier. GenerateContentFromProperties rebuilds the XML from the collection
 * and stores it in Content.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// Ticker for the site's newest writeups, newest first.
    /// </summary>
    public class NewWriteUpsTicker : Ticker
    {
        private NewWriteUpsCollection newWriteUps;

        public NewWriteUpsTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
            : base(client, interfacesTicker, doLoadFromCache)
        {
        }

        public NewWriteUpsCollection NewWriteUps
        {
            get { return newWriteUps; }
        }

        public override void Clear()
        {
            // A fresh empty collection replaces the old one before base.Clear runs, and the title
            // is set after it.
            newWriteUps = new NewWriteUpsCollection(Client);
            base.Clear();
            Title = "New Writeups XML Ticker";
        }

        public override String GenerateContentFromProperties()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<newwriteups>\r\n");
            // Each entry becomes a wu element with an encoded wrtype attribute, holding the
            // writeup's own XML and author and parent elements.
            foreach (NewWriteUp wu in NewWriteUps)
                b.Append("<wu wrtype=\"" + HttpUtility.HtmlAttributeEncode(wu.WriteUpType) + "\">\r\n" +
                    wu.WriteUp.GenerateContentFromProperties() +
                    "<author>\r\n" + wu.Author.GenerateContentFromProperties() + "</author>\r\n" +
                    "<parent>\r\n" + wu.Parent.GenerateContentFromProperties() + "</parent>\r\n" +
                    "</wu>\r\n");
            b.Append("</newwriteups>\r\n");
            Content = b.ToString();
            return Content;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"NewWriteupsNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">New Writeups</h3>\r\n" +
                NewWriteUps.GetHtml() +
                "<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "\r\n" +
                "</div>\r\n");

            // The cache file is rewritten only when the identifier changed, so an unchanged list
            // causes no disk write.
            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("NewWriteupsNodelet.dat", b.ToString());

            return b.ToString();
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            // A null document returns false before Clear, so the current collection is kept.
            if (xmlDocument == null) return false;
            Clear();
            bool result = NewWriteUps.LoadFromXml(xmlDocument.DocumentElement);

            // The identifier is the sum of the writeup ids, as in the other tickers.
            int checksum = 0;
            // For example, writeup ids 100, 250 and 7 give the identifier "357"; the int sum wraps
            // on overflow in the default unchecked context.
            foreach (NewWriteUp wu in NewWriteUps)
                checksum += wu.WriteUp.NodeId;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);
            LastUpdate = DateTime.Now;

            // OutputHtml is called here for its cache write; its returned HTML is discarded.
            OutputHtml();
            return result;
        }
    }
}
