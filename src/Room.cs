/*
 * Models a room node that holds an entry flag and a description, and renders it as HTML. A room
 * gets its data in one of three ways: copied from another node, parsed from an XML document, or
 * reset by Clear. The copy constructor takes the room fields from the source node. It then either
 * rebuilds the properties from content or regenerates the content from the properties. LoadFromXml
 * reads the root element's attributes and child tags, then adds the room to the client cache.
 * GetHtml joins a toolbar, the base node HTML and the link-processed description.
 */
using System;
using System.Text;
using System.Xml;

namespace E2Explorer {
	public class Room : Node {
		#region Private Fields

		private bool canEnter;
		private string description = string.Empty;

		#endregion

		#region Constructors

		public Room(E2Client client) : base(client) {
			NodeType = "room";
		}

		public Room(E2Client client, NodeBase node) : base(client, node) {
			// Room fields are copied only when the source is itself a Room. Any other node kind
			// leaves canEnter false and the description empty.
			Room other = node as Room;
			if (other != null) {
				description = other.Description;
				canEnter = other.CanEnter;
			}

			// Setup document
			if (!string.IsNullOrEmpty(Content)) {
				// When content exists but there is no client, the constructor stops here and
				// parses nothing.
				if (client == null) return;
				if (node == null) node = new Room(client);
				GeneratePropertiesFromContent(node.Content);
			} else {
				GenerateContentFromProperties();
			}
		}

		#endregion

		#region Properties

		public override string DocText {
			// Joins the flag's text with the description, so false and "Hall" give "FalseHall".
			get { return canEnter.ToString() + description; }
		}

		public bool CanEnter {
			get { return canEnter; }
			set { canEnter = value; }
		}

		public string Description {
			get { return description; }
			// Null is ignored, so description is never null.
			set {
				if (value != null) {
					description = value;
				}
			}
		}

		#endregion

		#region Methods

		public override void Clear() {
			// Clear makes the room enterable, unlike the field default of false.
			canEnter = true;
			description = string.Empty;
			base.Clear();
		}

		public override bool LoadFromXml(XmlDocument xmlDocument) {
			if (xmlDocument == null) return false;

			XmlNode mainNode = xmlDocument.DocumentElement;
			// The node_id, createtime and type_nodetype attributes must exist, or reading Value
			// throws.
			NodeId = DataFormatter.ConvertToInt32(mainNode.Attributes["node_id"].Value);
			CreateTime = DataFormatter.ConvertToDateTime(mainNode.Attributes["createtime"].Value);
			NodeTypeId = DataFormatter.ConvertToInt32(mainNode.Attributes["type_nodetype"].Value);
			foreach (XmlNode xmlNode in mainNode.ChildNodes) {
				if (DataFormatter.IsEqual(xmlNode.Name, "type")) {
					NodeType = xmlNode.InnerText;
					continue;
				}
				if (DataFormatter.IsEqual(xmlNode.Name, "title")) {
					Title = xmlNode.InnerText;
					continue;
				}
				if (DataFormatter.IsEqual(xmlNode.Name, "author")) {
					Author.NodeId = DataFormatter.ConvertToInt32(xmlNode.Attributes["user_id"].Value);
					Author.Title = xmlNode.InnerText;
					continue;
				}
				if (DataFormatter.IsEqual(xmlNode.Name, "canenter")) {
					// The canenter text is read as an integer before it is turned into a flag.
					CanEnter = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(xmlNode.InnerText));
					continue;
				}
				if (DataFormatter.IsEqual(xmlNode.Name, "description")) {
					Description = xmlNode.InnerText;
					continue;
				}
				// An unknown child tag is logged and skipped, and parsing goes on.
				Client.LogError("Invalid xml tag found in Room (" + NodeId + ", " + Title + ") <" + xmlNode.Name + ">", NodeId, Title, new XmlException());
			}
			// The room is cached only after every field has been read.
			Client.Cache.Add(this, true);

			if (CanEnter == false) DocText = "<div class=\"BoxHighlight\">You are not allowed in this room.</div>" + DocText;

			return true;
		}

		private string GetHtmlToolbar() {
			StringBuilder sb = new StringBuilder();
			sb.Append("<div class=\"NodeToolbar\">\r\n");
			sb.Append("  <ul>\r\n");
			// Backslashes become forward slashes so the skin icon path works as a file URL.
			sb.Append("    <li class=\"NodeActiveToolbarButton\">" +
				"<a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=open&amp;node_id=" + NodeId + "\" " +
				"title=\"Go Outside\">" +
				"<img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/outside.gif\" " +
				"alt=\"Go Outside\" height=\"16\" width=\"16\">" +
				"<span class=\"ToolbarButtonText\">Go Outside</span>" +
				"</a></li>\r\n");
			sb.Append("  </ul>\r\n");
			sb.Append("</div>\r\n");
			return sb.ToString();
		}

		public override string GetHtml() {
			// The description is unparsed and then parsed again, so links are rebuilt in display
			// form.
			string docText = DataFormatter.UnparseLinks(Client, description);
			docText = DataFormatter.ParseLinks(docText);

			StringBuilder sb = new StringBuilder();
			sb.Append(GetHtmlToolbar());
			sb.Append(base.GetHtml());
			sb.Append("<div class=\"SubNodeContent\">\r\n");
			sb.Append(docText + "\r\n");
			// The permission notice sits inside the content block, after the description.
			if (canEnter == false)
				sb.Append("<div class=\"Highlight\">" +
					"You (" + Client.User.UserName + ") do not have permission to enter this room.</div>\r\n");
			sb.Append("</div>\r\n");

			return sb.ToString();
		}

		#endregion
	}
}
