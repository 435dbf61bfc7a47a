/*
 * Keeps the list of chat rooms read from the rooms ticker's XML and renders it two ways: back into
 * an availablerooms XML document, and as an HTML nodelet with its last update time. LoadFromXml
 * resets the ticker, reloads the rooms, derives a request identifier from the rooms' node ids,
 * stamps the update time and then renders the HTML. Rendering writes the nodelet to the disk cache
 * only when that identifier differs from the previous one, so a reload whose rooms sum to the same
 * value leaves the cached file as it was.
 */
using System;
using System.Text;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// Ticker for the chat rooms a user can go to, "go outside" included.
    /// </summary>
    public class AvailableRoomsTicker : Ticker
    {
        /// <summary>
        /// Replaced by a new collection on each Clear, so a caller still holding an earlier Rooms
        /// value keeps the old list after a reload.
        /// </summary>
        private E2LinkCollection rooms;

        public AvailableRoomsTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
            : base(client, interfacesTicker, doLoadFromCache)
        {
        }

        public E2LinkCollection Rooms
        {
            get { return rooms; }
        }

        public override void Clear()
        {
            rooms = new E2LinkCollection(Client);
            base.Clear();
            Title = "Available Rooms XML Ticker";
        }

        public override String GenerateContentFromProperties()
        {
            Content = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<availablerooms>\r\n" +
                Rooms.GenerateContentFromProperties() + "</availablerooms>\r\n";
            return Content;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"RoomsNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">Available Rooms</h3>\r\n" +
                Rooms.GetHtml() +
                "<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "\r\n" +
                "</div>\r\n");

            // The disk file is rewritten only when the identifier differs from the previous one;
            // otherwise the HTML is still returned.
            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("RoomsNodelet.dat", b.ToString());

            return b.ToString();
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null) return false;
            Clear();
            bool result = Rooms.LoadFromXml(xmlDocument.DocumentElement);

            // The identifier is the sum of the room node ids, so order is ignored: rooms 100 and
            // 250 give "350" either way.
            int checksum = 0;
            foreach (E2Link room in Rooms)
                checksum += room.NodeId;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);
            LastUpdate = DateTime.Now;

            // Called for its side effect of updating the disk cache; the returned HTML is
            // discarded here.
            OutputHtml();
            return result;
        }
    }
}
