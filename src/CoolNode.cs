using System;
using System.Windows.Forms;
using System.Xml;

namespace E2Explorer
{
	/// <summary>
	/// Data to hold a cool node for the most recent cool nodes ticker
	/// </summary>
	public class CoolNode
	{
		#region Private Variables

		private E2Client client;
		private E2Link writeUp;
		private E2Link author;
		private E2Link cooledBy;

		#endregion Private Variables

		#region Constructor

		/// <summary>
		/// All three links stay null until Clear or LoadFromXml runs, because the constructor only
		/// stores the client.
		/// </summary>
		public CoolNode(E2Client client)
		{
			this.client = client;
		} // End Constructor

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// Assigning null leaves the current link in place, so once Clear has run the getters never
		/// return null.
		/// </summary>
		public E2Link WriteUp
		{
			get { return writeUp; }
			set { if (value != null) writeUp = value; }
		} // End WriteUp property

		public E2Link Author
		{
			get { return author; }
			set { if (value != null) author = value; }
		} // End Author property

		public E2Link CooledBy
		{
			get { return cooledBy; }
			set { if (value != null) cooledBy = value; }
		} // End CooledBy property

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Clear all fields and collections to their default state
		/// </summary>
		public void Clear()
		{
			this.WriteUp	= new E2Link(client);
			this.Author		= new E2Link(client);
			this.CooledBy	= new E2Link(client);
		} // End Clear method

		/// <summary>
		/// Populate this object based on the xml data passed to it
		/// </summary>
		/// <param name="xml">XML String with cool node information to parse</param>
		public bool LoadFromXml(XmlNode xml)
		{
			// Null input returns false before Clear, so whatever was loaded earlier is kept.
			if (xml == null)
				return false;

			// Fresh links replace the ones from a previous load so no old values leak through, and
			// they give the loops below non-null objects to load into.
			Clear(); // Necessary to reset data structures

			bool loadSuccessful = true;

			// Tags are: WriteUp, Author, CooledBy
			foreach (XmlNode innerField in xml.ChildNodes)
			{
				// Each child is parsed in its own try, so an exception in one field logs and marks
				// the load as failed while the remaining fields are still read. Unknown tags are
				// only logged and do not change the result.
				try
				{
					if (DataFormatter.IsEqual(innerField.Name, "writeup"))
					{
						// Every e2link child is loaded into the same WriteUp object in turn; the
						// same holds for Author and CooledBy.
						foreach (XmlNode e2link in innerField)
						{
							if (DataFormatter.IsEqual(e2link.Name, "e2link"))
								this.WriteUp.LoadFromXml(e2link);
							else
								client.LogError("Invalid xml tag found in CoolNodesTicker.cool.writeup <" + e2link.Name + ">", 0, "", new XmlException());
						}
					}
					else if (DataFormatter.IsEqual(innerField.Name, "author"))
					{
						foreach (XmlNode e2link in innerField)
						{
							if (DataFormatter.IsEqual(e2link.Name, "e2link"))
								Author.LoadFromXml(e2link);
							else
								client.LogError("Invalid xml tag found in CoolNodesTicker.cool.author <" + e2link.Name + ">", 0, "", new XmlException());
						}
					}
					else if (DataFormatter.IsEqual(innerField.Name, "cooledby"))
					{
						foreach (XmlNode e2link in innerField)
						{
							if (DataFormatter.IsEqual(e2link.Name, "e2link"))
								CooledBy.LoadFromXml(e2link);
							else
								client.LogError("Invalid xml tag found in CoolNodesTicker.cool.cooledby <" + e2link.Name + ">", 0, "", new XmlException());
						}
					}
					else
						client.LogError("Invalid xml tag found in CoolNodeTicker.cool <" + innerField.Name + ">", 0, "", new XmlException());
				}
				catch (Exception e)
				{
               client.LogError("", 0, "", e);
					loadSuccessful = false;
				}
			} // Next

			return loadSuccessful;
		} // End LoadFromXml method

		#endregion Public Methods

	} // End CoolNode class

} // End E2Explorer namespace
