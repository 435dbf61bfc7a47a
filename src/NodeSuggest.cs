using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace E2Explorer
{
	/// <summary>
	/// Data to hold a node suggestion for the most recent nodes
	/// </summary>
	public class NodeSuggest
	{
		#region Private Variables

		private E2Client	client;
		private string		suggestType;
		private E2Link		e2link;
		private E2Link		userAlias;

		#endregion Private Variables

		#region Constructor

		public NodeSuggest(E2Client client)
		{
			this.client = client;
			// Clearing here means the links are never null, and the null-ignoring setters keep it
			// that way.
			Clear();

		} // End Constructor

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// Gets/Sets overflow/underflow suggestions
		/// </summary>
		public string SuggestType
		{
			get { return suggestType; }
			set { if (value != null) suggestType = value; }
		} // End SuggestType property

		/// <summary>
		/// Gets/Sets the node link object
		/// </summary>
		public E2Link E2Link
		{
			get { return e2link; }
			set { if (value != null) e2link = value; }
		} // End E2Link property

		/// <summary>
		/// Gets/Sets Alias user name
		/// </summary>
		public E2Link UserAlias
		{
			get { return userAlias; }
			set { if (value != null) userAlias = value; }
		} // End UserAlias property

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Clear all fields and collections to their default state
		/// </summary>
		public void Clear()
		{
			suggestType = String.Empty;
			e2link = new E2Link(client);
			userAlias = new E2Link(client);
		} // End Clear method

		public override bool Equals(object obj)
		{
			// Null or any other type is unequal. SuggestType compares case-sensitively, and the
			// links are compared with E2Link's == operator.
			NodeSuggest suggest = obj as NodeSuggest;
			if (suggest != null)
			{
				if (suggestType == suggest.SuggestType && 
					e2link == suggest.E2Link && 
					userAlias == suggest.UserAlias)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Used to populate the __NEWNODE__ form for creating a new node
		/// Returns data in the format
		///		<sametitle type="overflow">
		///			<e2link nodetype="1" nodeid="445322">Title</e2link>
		///		</sametitle>
		/// </summary>
		public string GenerateContentFromProperties()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\t\t<sametitle type=\"" + SuggestType + "\">\r\n");

			// The node link wins when both are set. If neither NodeId is above 0, an empty
			// sametitle element is written.
			if (this.e2link.NodeId > 0)
				sb.Append(this.e2link.GenerateContentFromProperties());
			else if (this.userAlias.NodeId > 0)
			{
				sb.Append("\t\t\t<useralias>\r\n" + this.userAlias.GenerateContentFromProperties() + "\t\t\t</useralias>\r\n");
			}
			sb.Append("\t\t</sametitle>\r\n");

			return sb.ToString();
		} // End GenerateContentFromProperties method 

		/// <summary>
		/// Populate this object based on the xml data passed to it
		/// Parses XML in the following format:
		///		<sametitle type="dupe">
		///			<e2link nodeid="1"><e2link>
		///			OR
		///			<useralias>
		///				<e2link nodeid="1"><e2link>
		///			</useralias>
		///		</sametitle>
		/// </summary>
		/// <param name="xml">XML String with cool node information to parse</param>
		public bool LoadFromXml(XmlNode xml)
		{
			if (xml == null)
				return false;

			// This does not call Clear first, so a field missing from the xml keeps its earlier
			// value; with no type attribute, SuggestType stays as it was.
			try
			{
				// Attributes is null for non-element nodes, and the resulting exception is caught
				// below and reported as false. Unknown attributes and tags are only logged.
				foreach (XmlAttribute attrib in xml.Attributes)
				{
					if (DataFormatter.IsEqual(attrib.Name, "type"))
						this.SuggestType = attrib.Value;
					else
						client.LogError("Invalid xml attribute found in sametitles: " + attrib.Name, 0, "", new XmlException());
				}

				foreach (XmlNode innerField in xml.ChildNodes)
				{
					if (DataFormatter.IsEqual(innerField.Name, "e2link"))
						this.e2link.LoadFromXml(innerField);
					else if (DataFormatter.IsEqual(innerField.Name, "useralias"))
					{
						foreach (XmlNode innerChildField in innerField.ChildNodes)
						{
							if (DataFormatter.IsEqual(innerChildField.Name, "e2link"))
								this.userAlias.LoadFromXml(innerChildField);
							else
								client.LogError("Invalid xml tag found in sametitles/useralias <" + innerChildField.Name + ">", 0, "", new XmlException());
						}
					}
					else
						client.LogError("Invalid xml tag found in sametitles <" + innerField.Name + ">", 0, "", new XmlException());
				} // Next
			}
			catch (Exception e)
			{
            // Any exception stops parsing at once, and fields read before it stay loaded.
            client.LogError("", 0, "", e);
				return false;
			}

			return true;
		} // End LoadFromXml method

      public override int GetHashCode()
      {
          return base.GetHashCode();
      }

      #endregion Public Methods
   } // End NodeSuggest class

} // End E2Explorer namespace
