/*
 * Fetches the other-users ticker, parses it into an OtherUsersCollection, sorts the users by
 * experience, and renders the list as XML or as an HTML nodelet. Clear resets the room and sort
 * options and replaces the collection, and the three RequestFromServer variants build the query.
 * LoadFromXml rebuilds the list, stamps a RequestIdentifier and LastUpdate, sorts, and calls
 * OutputHtml, which saves to the disk cache when the identifier has changed.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;

namespace E2Explorer
{
    public class OtherUsersTicker : Ticker
    {
        private OtherUsersCollection otherUsers;
        private int parameterInRoom;
        private bool parameterNoSort;

        public OtherUsersTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) :
            base(client, tickerInterfaces, doLoadFromCache)
        {
        }

        public OtherUsersCollection OtherUsers
        {
            get { return otherUsers; }
        }

        public int ParameterInRoom
        {
            get { return parameterInRoom; }
            set { parameterInRoom = value; }
        }

        public bool ParameterNoSort
        {
            get { return parameterNoSort; }
            set { parameterNoSort = value; }
        }

        public override HttpStatusCode RequestFromServer()
        {
            String uriQuery = "?";

            if (NodeId > 0)
                uriQuery += "node_id=" + NodeId + "&";
            else
                uriQuery += "node=" + Title + "&";

            // As in the overloads below, nosort=1 is sent when ParameterNoSort is true.
            if (parameterNoSort)
                uriQuery += "nosort=1&";

            // Room 0 is left out here, while the two overloads below send in_room for any value of
            // 0 or more.
            if (parameterInRoom != 0)
                uriQuery += "in_room=" + parameterInRoom + "&";

            // Removes the trailing '&' after the last parameter.
            if (uriQuery.IndexOf("&") >= 0)
                uriQuery = uriQuery.Substring(0, uriQuery.Length - 1);

            return RequestFromServer(new Uri(Client.User.Server.ToString() + uriQuery));
        }

        public override void Clear()
        {
            parameterNoSort = false;
            parameterInRoom = 0;

            // Replacing the collection instead of clearing it leaves any earlier reference to the
            // old list unchanged.
            otherUsers = new OtherUsersCollection(Client);

            base.Clear();
            Title = "Other Users XML Ticker II";
        }

        public override HttpStatusCode RequestFromServer(String title, String nodeType, Int32 lastNodeId)
        {
            String uriQuery = Client.User.Server.ToString() +
                "?node=" + title +
                "&displaytype=" + ParameterDisplayType;
            // A lastNodeId of zero or less falls back to the client's own last node id.
            if (lastNodeId > 0) uriQuery += "&lastnode_id=" + lastNodeId;
            else uriQuery += "&lastnode_id=" + Client.GetLastNodeId();
            if (ParameterLinksNoParse)
                uriQuery += "&links_noparse=1";
            // in_room is sent whenever the room is 0 or more, so only a negative room leaves it
            // out.
            if (ParameterInRoom >= 0)
                uriQuery += "&in_room=" + parameterInRoom;
            if (ParameterNoSort)
                uriQuery += "&nosort=1";
            Uri uri = new Uri(uriQuery);

            return RequestFromServer(uri);
        }

        /// <summary>
        /// Builds the same query as the title overload but addresses the ticker by node id.
        /// </summary>
        public override HttpStatusCode RequestFromServer(Int32 nodeId, Int32 lastNodeId)
        {
            String uriQuery = Client.User.Server.ToString() +
                "?node_id=" + nodeId +
                "&displaytype=" + ParameterDisplayType;
            if (lastNodeId > 0) uriQuery += "&lastnode_id=" + lastNodeId;
            else uriQuery += "&lastnode_id=" + Client.GetLastNodeId();
            if (ParameterLinksNoParse)
                uriQuery += "&links_noparse=1";
            if (ParameterInRoom >= 0)
                uriQuery += "&in_room=" + parameterInRoom;
            if (ParameterNoSort)
                uriQuery += "&nosort=1";
            Uri uri = new Uri(uriQuery);

            return RequestFromServer(uri);
        }

        public override String GenerateContentFromProperties()
        {
            StringBuilder b = new StringBuilder();

            b.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<otherusers>\r\n");
            // Each user becomes one user element whose e2god, ce, edev and borged flags are
            // written as 1 or 0, with xp and the nested user XML inside.
            foreach (OtherUser user in OtherUsers)
            {
                b.Append("<user e2god=\"");
                if (user.IsE2God) b.Append("1");
                else b.Append("0");
                b.Append("\" ce=\"");
                if (user.IsContentEditor)
                    b.Append("1");
                else
                    b.Append("0");
                b.Append("\" edev=\"");
                if (user.IsEdevite)
                    b.Append("1");
                else
                    b.Append("0");
                b.Append("\" xp=\"" + user.Experience + "\" borged=\"");
                if (user.IsBorged)
                    b.Append("1");
                else
                    b.Append("0");
                b.Append("\">\r\n" + user.User.GenerateContentFromProperties() + "</user>\r\n");
            }
            b.Append("</otherusers>\r\n");

            Content = b.ToString();
            return Content;
        }

        public override String GetHtml()
        {
            return "  <div class=\"Nodelet\" id=\"OtherUsersNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
        }

        public override String OutputHtml()
        {
            StringBuilder b = new StringBuilder();
            b.Append("<h3 class=\"NodeletTitle\">Other Users</h3>\r\n" +
                "<div class=\"NodeletDescription\">Your fellow noders (" + OtherUsers.Count + "):</div>\r\n" +
                OtherUsers.GetHtml() +
                "<div class=\"LastTickerUpdate\">\r\n" +
                "  Last Updated: " + LastUpdate.ToLongTimeString() + "<br />\r\n" +
                "  <a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=refresh&amp;ticker=otherusers\">Refresh</a>\r\n" +
                "</div>\r\n");

            // Saves to disk only when the identifier has changed since the previous request.
            if (PreviousRequestIdentifier != RequestIdentifier)
                SaveToDiskCache("OtherUsersNodelet.dat", b.ToString());

            return b.ToString();
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null) return false;
            Clear();
            // The parse result is returned, but the identifier, time and HTML are updated even
            // when it is false.
            bool result = OtherUsers.LoadFromXml(xmlDocument.DocumentElement);

            int checksum = 0;
            foreach (OtherUser user in OtherUsers)
                checksum += user.User.NodeId + user.Room.NodeId;
            RequestIdentifier = checksum.ToString(E2Client.CultureInfo);

            LastUpdate = DateTime.Now;

            // Sort runs before OutputHtml so the cached HTML is already ordered. Unlike the
            // cool-nodes ticker, every load renders.
            Sort();
            OutputHtml();
            return result;
        }

        /// <summary>
        /// A bubble sort by descending experience that restarts from the front after each swap,
        /// because setting i to -1 makes the next iteration 0. Example 10, 30, 20: swap to 30, 10,
        /// 20 and restart, swap to 30, 20, 10 and restart, and a pass with no swap ends it. Equal
        /// values are never swapped.
        /// </summary>
        private void Sort()
        {
            OtherUser tempUser;
            for (int i = 0; i < OtherUsers.Count - 1; i++)
            {
                if (OtherUsers[i].Experience < OtherUsers[i + 1].Experience)
                {
                    tempUser = OtherUsers[i];
                    OtherUsers[i] = OtherUsers[i + 1];
                    OtherUsers[i + 1] = tempUser;
                    i = -1;
                }
            }
        }
    }
}
