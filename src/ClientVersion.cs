/*
 * Holds the release details of one client program: its node id, class name, version, homepage,
 * download location and maintainer link. The details are read from an XML element and rendered as
 * an HTML fragment. Both construction and LoadFromXml go through Clear, so every string starts
 * empty and the maintainer starts as a fresh link bound to the same E2Client. LoadFromXml fills
 * the fields and GetHtml reads them afterward. The string and link setters ignore null, so GetHtml
 * never meets a null field of this object.
 */
using System;
using System.Xml;
using System.Web;

namespace E2Explorer {
	public class ClientVersion {

        /// <summary>
        /// Handed to each E2Link this object creates, and used to log unexpected XML content.
        /// </summary>
        private E2Client client;
        private int clientId;
        private string clientClass;
        private string version;     //<version
        private string homepage;    //<homepage
        private string downloadLocation; //<download
        private E2Link maintainer;

        public ClientVersion(E2Client client)
        {
            this.client = client;
            this.Clear();
        }

        public int ClientId 
        {
            get {return this.clientId;}
            set {this.clientId = value;}
        }

        public E2Link Maintainer 
        {
            get {return this.maintainer;}
            set
            {
                // Null is ignored here and in the string setters below, so once Clear has run
                // these fields hold a link or a string, never null.
                if(value != null)
                    this.maintainer = value;
            }
        }

        public string DownloadLocation 
        {
            get {return this.downloadLocation;}
            set
            {
                if(value != null)
                    this.downloadLocation = value;
            }
        }

        public string Homepage 
        {
            get {return this.homepage;}
            set
            {
                if(value != null)
                    this.homepage = value;
            }
        }

        public string Version 
        {
            get {return this.version;}
            set
            {
                if(value != null)
                    this.version = value;
            }
        }

        public string ClientClass 
        {
            get {return this.clientClass;}
            set
            {
                if(value != null)
                    this.clientClass = value;
            }
        }

        public void Clear()
        {
            this.ClientId = 0;
            this.ClientClass = String.Empty;
            this.Version = String.Empty;
            this.Homepage = String.Empty;
            this.DownloadLocation = String.Empty;
            // A new link object is made on every clear, so loading a maintainer never writes into
            // a link that an earlier caller may still hold.
            this.Maintainer = new E2Link(this.client);
        }

        public bool LoadFromXml( XmlNode xml )
        {
            if( xml == null )
                return false;

            // Clearing first means any field missing from this element ends up empty or zero
            // instead of keeping a value from an earlier load.
            this.Clear();

            foreach( XmlAttribute xatt in xml.Attributes )
            {
                if( DataFormatter.IsEqual(xatt.Name, "client_id") )
                    this.ClientId = DataFormatter.ConvertToInt32(xatt.Value);
                else if( DataFormatter.IsEqual(xatt.Name, "client_class") )
                    this.ClientClass = xatt.Value;
                else
                    this.client.LogError("Invalid xml attribute found int ClientVersions.client: " + xatt.Name + "=" + xatt.Value,
                        0,"",new XmlException());
            }

            foreach( XmlNode x in xml.ChildNodes )
            {
                if( DataFormatter.IsEqual(x.Name, "version") )
                    this.Version = x.InnerText;
                else if( DataFormatter.IsEqual(x.Name, "homepage") )
                    this.Homepage = x.InnerText;
                else if( DataFormatter.IsEqual(x.Name, "download") )
                    this.DownloadLocation = x.InnerText;
                else if( DataFormatter.IsEqual(x.Name, "maintainer") )
                {
                    // Only node_id is read from the maintainer's attributes and its text becomes
                    // the title, so <maintainer node_id="7">x</maintainer> gives NodeId 7 and
                    // Title "x".
                    foreach( XmlAttribute xatt in x.Attributes )
                    {
                        if( DataFormatter.IsEqual(xatt.Name, "node_id") )
                            this.Maintainer.NodeId = DataFormatter.ConvertToInt32(xatt.Value);
                        else
                            this.client.LogError("Invalid xml attribute found int ClientVersions.client.maintainer: " + xatt.Name + "=" + xatt.Value, 0, "", new XmlException());
                    }
                    this.Maintainer.Title = x.InnerText;
                }
                else
                    this.client.LogError("Invalid xml tag found int ClientVersions.client <" + x.Name + ">", 0, "", new XmlException());
            }

            // True only means the node was non-null; logged problems do not change it.
            return true;
        }

        public string GetHtml()
        {
            // Client and maintainer link to the local blank document with op=load, so ClientId 123
            // gives ?op=load&amp;node_id=123, with the ampersand escaped because it sits inside an
            // attribute. Homepage and download are themselves the href, attribute-encoded, and all
            // shown text is HTML-encoded.
            return
                "<b>Client:</b> <a href=\"" +
                E2Client.BlankDocumentHtmlPath +
                "?op=load&amp;node_id=" +
                this.ClientId + "\" class=\"HardLink\">" +
                HttpUtility.HtmlEncode(this.ClientClass) +
                "</a><br />\r\n" +
                "<b>Version:</b> " +
                HttpUtility.HtmlEncode(this.Version) +
                "<br />\r\n" +
                "<b>Author:</b> <a href=\"" +
                E2Client.BlankDocumentHtmlPath +
                "?op=load&amp;node_id=" +
                this.Maintainer.NodeId +
                "\" class=\"HardLink\">" +
                HttpUtility.HtmlEncode(this.Maintainer.Title) +
                "</a><br />\r\n" +
                "<b>Homepage:</b> <a href=\"" +
                HttpUtility.HtmlAttributeEncode(this.Homepage) +
                "\" class=\"ExternalUri\">" +
                HttpUtility.HtmlEncode(this.Homepage) +
                "</a><br />\r\n" +
                "<b>Download:</b> <a href=\"" +
                HttpUtility.HtmlAttributeEncode(this.DownloadLocation) +
                "\" class=\"ExternalUri\">" +
                HttpUtility.HtmlEncode(this.DownloadLocation) +
                "</a>\r\n";
        }
	}
}
