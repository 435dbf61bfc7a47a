/*
 * Stores one nodeangel record (node id, reputation, title, text and creation time). It reads the
 * record from a nodeangel XML element and writes it back as one, with the title and text encoded.
 */
using System;
using System.Data.OleDb;
using System.Data.Sql;
using System.Media;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web;
using System.Xml;

namespace E2Explorer
{
	public class NodeAngel
	{
		private int nodeId;
		private int reputation;
		private string title = String.Empty;
		private string docText = String.Empty;
		private DateTime createTime = DateTime.MinValue;

		public NodeAngel()
		{
		}

		public int NodeId
		{
			get {  return nodeId; }
			set { nodeId = value; }
		}

		public int Reputation
		{
			get { return reputation; }
			set { reputation = value; }
		}

		public string Title
		{
			get { return title; }
			set { if (value != null) this.title = value; }
		}

		public string DocText
		{
			get { return docText; }
			set { if (value != null) this.docText = value; }
		}

		public DateTime CreateTime
		{
			get { return createTime; }
			set { createTime = value; }
		}

		public String GenerateContentFromProperties()
		{
			// The creation time uses the "U" universal full date/time pattern in the client
			// culture. The title is attribute-encoded and the text element-encoded.
			return "<nodeangel node_id=\"" + NodeId + "\" title=\"" + HttpUtility.HtmlAttributeEncode(Title) +
				"\" reputation=\"" + Reputation + "\" createtime=\"" + CreateTime.ToString("U", E2Client.CultureInfo) +
				"\">" + HttpUtility.HtmlEncode(DocText) + "</nodeangel>\r\n";
		}

		public void LoadFromXml(XmlNode node, int visitNodeId)
		{
			if (node == null)
				return;

			// The createtime, node_id, reputation and title attributes must each be present,
			// because a missing attribute yields null before .Value is read.
			CreateTime = DataFormatter.ConvertToDateTime(node.Attributes["createtime"].Value);
			// Empty text is stored only when visitNodeId is positive; otherwise DocText keeps its
			// earlier value. Stored text always gets a trailing space.
			if (visitNodeId > 0 || node.InnerText.Length > 0)
				DocText = node.InnerText + " ";
			NodeId = DataFormatter.ConvertToInt32(node.Attributes["node_id"].Value);
			Reputation = DataFormatter.ConvertToInt32(node.Attributes["reputation"].Value);
			Title = node.Attributes["title"].Value;
		}
	}
}
