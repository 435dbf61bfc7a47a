/*
 * Represents one message: its id, time, sender link, optional usergroup link, text and archive
 * flag. LoadFromXml fills it from a msg element, and GenerateContentFromProperties writes the same
 * attribute and element names back out as XML. GetHtmlAsPublic renders it as a chat line, with
 * friend or foe styling, "/me" actions and a Clear link. GetHtmlAsPrivate renders it as a private
 * message with reply links to the sender and, when there is one, the group. Clear runs from the
 * constructor and at the start of each load, and the reference setters ignore null, so the
 * renderers always find strings and links to work with.
 */
using System;
using System.Xml;
using System.Text;
using System.Web;

namespace E2Explorer {

	public class Message {

        private E2Client client;
        private int messageId;
        /// <summary>
        /// Kept as read; GetHtmlAsPublic shifts it by the client's ServerTimeOffset seconds for
        /// display, and GetHtmlAsPrivate does not.
        /// </summary>
        private DateTime messageTime;
        private E2Link from;
        /// <summary>
        /// A group link whose NodeId is 0 or less means there is no usergroup, and every builder
        /// checks NodeId &gt; 0 before writing group parts.
        /// </summary>
        private E2Link group;
        private string text;
        private bool isArchived;

        public Message(E2Client client)
        {
            this.client = client;
            this.Clear();
        }

        public bool IsArchived
        {
            get {return this.isArchived;}
            set {this.isArchived = value;}
        }

        public string Text 
        {
            get {return this.text;}
            set
            {
                // Null is ignored here and in the link setters, keeping the previous value.
                if(value != null)
                    this.text = value;
            }
        }

        public E2Link Group 
        {
            get {return this.group;}
            set
            {
                if(value != null)
                    this.group = value;
            }
        }

        public E2Link From 
        {
            get {return this.from;}
            set
            {
                if(value != null)
                    this.from = value;
            }
        }

        public DateTime MessageTime 
        {
            get {return this.messageTime;}
            set {this.messageTime = value;}
        }

        public int MessageId 
        {
            get {return this.messageId;}
            set	{this.messageId = value;}
        }

        public void Clear()
        {
            this.MessageId = 0;
            this.MessageTime = DateTime.MinValue;
            // New link objects on every clear, so a reload never writes into links that earlier
            // callers may still hold.
            this.From = new E2Link(this.client);
            this.Group = new E2Link(this.client);
            this.Text = String.Empty;
            this.IsArchived = false;
        }

        public string GetHtmlAsPublic()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("      <li class=\"Message\">\r\n");
            bool isMe = false;

            // "/me " is matched on the first four characters including the space, so the text
            // "/me" alone (length 3) is shown as ordinary speech.
            if( this.Text.Length >= 4 )
            {
                if( DataFormatter.IsEqual( this.Text.Substring(0,4), "/me " ) )
                {
                    sb.Append("        <em class=\"MeMessage\">\r\n");
                    // The sender's title picks the style, and Friends is checked before Foes, so a
                    // name in both lists is shown as a friend.
                    if( client.Configurations.Friends.Contains( this.From.Title ) )
                    {
                        // For "/me waves" the name link is followed by "waves"; the text is
                        // HTML-encoded before ParseLinks sees it.
                        sb.Append
                        (
                            "          <a class=\"Friend\" href=\"" +
                            E2Client.BlankDocumentHtmlPath +
                            "?op=load&amp;node_id=" +
                            this.From.NodeId + "\" title=\"" +
                            HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                            HttpUtility.HtmlEncode( this.From.Title ) +
                            "</a>\r\n          <span class=\"FriendText\">" +
                            DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text.Substring(4, this.Text.Length - 4 ) ) + "</span>\r\n" ) +
                            "        </em>\r\n"
                        );
                    }
                    else if( client.Configurations.Foes.Contains( this.From.Title ) )
                    {
                        sb.Append
                        (
                            "          <a class=\"Foe\" href=\"" +
                            E2Client.BlankDocumentHtmlPath +
                            "?op=load&amp;node_id=" +
                            this.From.NodeId + "\" title=\"" +
                            HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                            HttpUtility.HtmlEncode( this.From.Title ) +
                            "</a>\r\n          <span class=\"FoeText\">" +
                            DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text.Substring(4, this.Text.Length - 4 ) ) + "</span>\r\n" ) +
                            "        </em>\r\n"
                        );
                    }
                    else
                    {
                        sb.Append
                        (
                            "          <a class=\"HardLink\" href=\"" +
                            E2Client.BlankDocumentHtmlPath +
                            "?op=load&amp;node_id=" +
                            this.From.NodeId + "\" title=\"" +
                            HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                            HttpUtility.HtmlEncode( this.From.Title ) +
                            "</a>\r\n          " +
                            DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text.Substring(4, this.Text.Length - 4 ) ) + "\r\n" ) +
                            "        </em>\r\n"
                        );
                    }

                    isMe = true;
                }
            }

            // Ordinary messages show the sender as <name>, using encoded angle brackets, followed
            // by the whole text.
            if( !isMe )
            {
                if( client.Configurations.Friends.Contains( this.From.Title ) )
                {
                    sb.Append
                    (
                        "        &lt;<a class=\"Friend\" href=\"" +
                        E2Client.BlankDocumentHtmlPath +
                        "?op=load&amp;node_id=" +
                        this.From.NodeId + "\" title=\"" +
                        HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                        HttpUtility.HtmlEncode( this.From.Title ) +
                        "</a>&gt;\r\n        <span class=\"FriendText\">" +
                        DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text ) ) +
                        "</span>\r\n"
                    );
                }
                else if( client.Configurations.Foes.Contains( this.From.Title ) )
                {
                    sb.Append
                    (
                        "        &lt;<a class=\"Foe\" href=\"" +
                        E2Client.BlankDocumentHtmlPath +
                        "?op=load&amp;node_id=" +
                        this.From.NodeId + "\" title=\"" +
                        HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                        HttpUtility.HtmlEncode( this.From.Title ) +
                        "</a>&gt;\r\n        <span class=\"FoeText\">" +
                        DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text ) ) +
                        "</span>\r\n"
                    );
                }
                else
                {
                    sb.Append
                    (
                        "        &lt;<a class=\"HardLink\" href=\"" +
                        E2Client.BlankDocumentHtmlPath +
                        "?op=load&amp;node_id=" +
                        this.From.NodeId + "\" title=\"" +
                        HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                        HttpUtility.HtmlEncode( this.From.Title ) +
                        "</a>&gt;\r\n        " +
                        DataFormatter.ParseLinks( HttpUtility.HtmlEncode( this.Text ) ) +
                        "\r\n"
                    );
                }
            }

            // Both branches end with the time line and a Clear link carrying op=clearmsg and this
            // message's id; with an offset of 3600 the shown time is one hour later.
            sb.Append
            (
                "<div class=\"MsgTime\">" +
                this.MessageTime.AddSeconds( client.ServerTimeOffset ).ToLongTimeString() +
                " (<a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=clearmsg&amp;id=" + this.MessageId + "\">Clear</a>)" +
                "</div>" +
                "</li>\r\n"
            );

            return sb.ToString();
        }

        public string GenerateContentFromProperties()
        {
            StringBuilder sb = new StringBuilder();

            // msg_time is written as year-month-day hour:minute:second, with every part except the
            // year padded to two digits, so month 3 and minute 5 come out as 03 and 05.
            sb.Append
            (
                "<msg msg_id=\"" +
                this.MessageId +
                "\" msg_time=\"" +
                this.MessageTime.Year +
                "-" +
                DataFormatter.PadString(this.MessageTime.Month.ToString( E2Client.CultureInfo ), "0", 2) +
                "-" +
                DataFormatter.PadString(this.MessageTime.Day.ToString( E2Client.CultureInfo ), "0", 2) +
                " " +
                DataFormatter.PadString(this.MessageTime.Hour.ToString( E2Client.CultureInfo ), "0", 2) +
                ":" +
                DataFormatter.PadString(this.MessageTime.Minute.ToString( E2Client.CultureInfo ), "0", 2) +
                ":" +
                DataFormatter.PadString(this.MessageTime.Second.ToString( E2Client.CultureInfo ), "0", 2) +
                "\""
            );

            // archive is written only when set, as 1, and LoadFromXml reads it back as a number
            // turned into a boolean.
            if( this.IsArchived )
            {
                sb.Append(" archive=\"1\"");
            }

            sb.Append(">" + "\r\n" +
                "<from>\r\n" +
                this.From.GenerateContentFromProperties() +
                "</from>\r\n"
                );

            // The grp element is left out when there is no group, so a later load keeps the
            // cleared link.
            if( this.Group.NodeId > 0 )
            {
                sb.Append(
                    "<grp type=\"usergroup\">\r\n" +
                    this.Group.GenerateContentFromProperties() +
                    "</grp>\r\n"
                    );
            }

            // The text is HTML-encoded so characters such as < or & in a message do not break the
            // surrounding XML.
            sb.Append(
                "<txt>" + HttpUtility.HtmlEncode(this.Text) + "</txt>\r\n" +
                "</msg>\r\n"
                );

            return sb.ToString();
        }

        public string GetHtmlAsPrivate()
        {
            StringBuilder sb = new StringBuilder();
            // The reply target is the sender's title with spaces turned into underscores and then
            // URL-encoded, so "some user" is sent as some_user in the author parameter.
            sb.Append
            (
                "      <li class=\"Message\">\r\n" +
                "        <span class=\"MessageReplyLinks\">\r\n" +
                "          (<a href=\"" +
                E2Client.BlankDocumentHtmlPath +
                "?op=msg&amp;author=" +
                HttpUtility.UrlEncode( this.From.Title.Replace(" ", "_") ) +
                "\" title=\"Reply to User: " +
                HttpUtility.HtmlAttributeEncode( this.From.Title ) + "\">r</a>)\r\n"
            );

            // The ra reply link, to the group, is added only for messages sent to a usergroup.
            if( this.Group.NodeId > 0 )
            {
                sb.Append
                (
                    "          (<a href=\"" +
                    E2Client.BlankDocumentHtmlPath +
                    "?op=msg&amp;author=" +
                    HttpUtility.UrlEncode( this.Group.Title.Replace(" ", "_") ) +
                    "\" title=\"Reply to Group: " +
                    HttpUtility.HtmlAttributeEncode( this.Group.Title ) + "\">ra</a>)\r\n"
                );
            }
            // The time uses the default ToString form and, unlike the public view, no server
            // offset.
            sb.Append
            (
                "        </span>\r\n" +
                "        <span class=\"MessageTime\">" + this.MessageTime.ToString() + "</span>\r\n"
            );
            if( this.Group.NodeId > 0 )
            {
                sb.Append
                (
                    "        (<a href=\"" +
                    E2Client.BlankDocumentHtmlPath +
                    "?op=load&amp;node_id=" +
                    this.Group.NodeId + "\" title=\"" +
                    HttpUtility.HtmlEncode( this.Group.Title ) + "\">" +
                    HttpUtility.HtmlEncode( this.Group.Title ) + "</a>)\r\n"
                );
            }

            // The sender's name links to their node and is followed by the HTML-encoded text after
            // ParseLinks.
            sb.Append
            (
                "        <em><a href=\"" +
                E2Client.BlankDocumentHtmlPath +
                "?op=load&amp;node_id=" +
                this.From.NodeId + "\" title=\"" +
                HttpUtility.HtmlEncode( this.From.Title ) + "\">" +
                HttpUtility.HtmlEncode( this.From.Title ) + "</a> says</em>\r\n        " +
                DataFormatter.ParseLinks(HttpUtility.HtmlEncode(this.Text)) + "\r\n" +
                "      </li>\r\n"
            );
            
            return sb.ToString();
        }

        /// <summary>
        /// Each attribute and each child element is read inside its own try block, so a bad value
        /// is logged and makes the result false while the rest still load.
        /// </summary>
        public bool LoadFromXml( XmlNode xml )
        {
            if( xml == null )
                return false;

            this.Clear();

            bool success = true;

            foreach( XmlAttribute attribute in xml.Attributes )
            {
                try
                {
                    if( DataFormatter.IsEqual( attribute.Name, "msg_id" ) )
                        this.MessageId = DataFormatter.ConvertToInt32(attribute.Value);
                    else if (DataFormatter.IsEqual(attribute.Name, "msg_time"))
                    {
                        this.MessageTime = DataFormatter.ConvertToDateTime(attribute.Value);
                    }
                    else if( DataFormatter.IsEqual( attribute.Name, "archive" ) )
                            this.IsArchived = DataFormatter.ConvertToBoolean( DataFormatter.ConvertToInt32( attribute.Value ) );
                    else
                        this.client.LogError( "Invalid xml attribute in EverythingMessage: " +
                                              attribute.Name + "=" + attribute.Value, 0, "", new XmlException() );
                }
                catch( Exception ex )
                {
                    this.client.LogError( "", 0, "", ex );
                    success = false;
                }
            }

            foreach( XmlNode childNode in xml.ChildNodes )
            {
                try
                {
                    if( DataFormatter.IsEqual( childNode.Name, "from" ) )
                    {
                        // Each child of from is passed to the same link's LoadFromXml, so with
                        // several children each one loads into that link in turn.
                        foreach (XmlNode linkNode in childNode.ChildNodes)
                        {
                            this.From.LoadFromXml( linkNode );
                        }
                    }
                    else if( DataFormatter.IsEqual( childNode.Name, "grp" ) )
                    {
                        foreach (XmlNode linkNode in childNode.ChildNodes)
                        {
                            this.Group.LoadFromXml( linkNode );
                        }
                    }
                    else if( DataFormatter.IsEqual( childNode.Name, "txt" ) )
                        this.Text = childNode.InnerText;
                    else
                        this.client.LogError("Invalid xml tag found in Everything2Message <" + childNode.Name + ">", 
                                                0,"",new XmlException() );
                }
                catch( Exception ex )
                {
                    this.client.LogError( "", 0, "", ex );
                    success = false;
                }
            }

            // False only when a conversion or link load threw, or earlier when the node was null,
            // which returns before anything is cleared.
            return success;
        }
	}
}
