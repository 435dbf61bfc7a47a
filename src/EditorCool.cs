using System.Xml;

namespace E2Explorer
{
	/// <summary>
	/// The person who nominated this page for Editor's Cool, and a link to it
	/// </summary>
	public class EditorCool
	{
		private E2Client client;
		private E2Link node;
		private E2Link endorsedBy;

		/// <summary>
		/// Main Constructor
		/// </summary>
		/// <param name="client">The main client of the application (For logging errors)</param>
		public EditorCool(E2Client client)
		{
			this.client = client;
		}

		/// <summary>
		/// The E2Link to this publically endorsed node
		/// </summary>
		public E2Link Node
		{
			get
			{
				return node;
			}
			set
			{
				if (value != null)
					node = value;
			}
		}

		/// <summary>
		/// The link to the user who endorsed this node.
		/// </summary>
		public E2Link EndorsedBy
		{
			get
			{
				return endorsedBy;
			}
			set
			{
				if (value != null)
					endorsedBy = value;
			}
		}

		/// <summary>
		/// Clears all saved data
		/// </summary>
		public void Clear()
		{
			// Clear goes through the setters, which ignore null, so Node and EndorsedBy are
			// replaced with fresh empty links rather than left null.
			this.Node = new E2Link(client);
			this.EndorsedBy = new E2Link(client);
		}

		/// <summary>
		/// Saves the members of this class from the given xml node
		/// </summary>
		/// <param name="xml">the node to load from</param>
		/// <returns>true, if successful. </returns>
		public bool LoadFromXml(XmlNode xml)
		{
			if (xml == null)
				return false;

			// Clearing first means a tag missing from this xml leaves an empty link instead of
			// data from a previous load.
			Clear();

			bool success = true;

			// Unrecognised children are logged and skipped; success stays true, so false is only
			// returned for a null node.
			foreach (XmlNode childNode in xml.ChildNodes)
			{
				if (DataFormatter.IsEqual(childNode.Name, "endorsed"))
					this.EndorsedBy.LoadFromXml(childNode);
				else if (DataFormatter.IsEqual(childNode.Name, "e2link"))
				{
					this.Node.LoadFromXml(childNode);
				}
				else
					client.LogError("Invalid xml tag found in EditorCool.edselection <" + childNode.Name + ">", 0, "", new XmlException());
			}

			return success;
		}
	}
}
