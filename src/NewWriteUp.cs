/*
 * Holds one New Writeups Ticker entry: a writeup type plus E2Link values for the writeup, its
 * author and its parent. LoadFromXml resets the entry with Clear, then fills it from one XML
 * element's wrtype attribute and its e2link, author and parent children. Problems are logged
 * through the client instead of being thrown.
 */
using System;
using System.Xml;

namespace E2Explorer
{
	/// <summary>
	/// Used by the New Writeups Ticker.
	/// </summary>
	public class NewWriteUp
	{
		private E2Client client;
		private string writeUpType;
		private E2Link writeUp;
		private E2Link author;
		private E2Link parent;



		public NewWriteUp(E2Client client)
		{
			this.client = client;
		}



		#region Properties
		public string WriteUpType
		{
			get
			{
				return writeUpType;
			}
			set
			{
				// The setters ignore null, so a property can only be reset by assigning a new
				// value. For that reason Clear uses String.Empty and fresh links rather than null.
				if (value != null)
					this.writeUpType = value;
			}
		}

		public E2Link WriteUp
		{
			get
			{
				return writeUp;
			}
			set
			{
				if (value != null)
					this.writeUp = value;
			}
		}

		public E2Link Author
		{
			get
			{
				return author;
			}
			set
			{
				if (value != null)
					this.author = value;
			}
		}

		public E2Link Parent
		{
			get
			{
				return parent;
			}
			set
			{
				if (value != null)
					this.parent = value;
			}
		}
		#endregion



		public void Clear()
		{
			WriteUpType = String.Empty;
			WriteUp = new E2Link(client);
			Author = new E2Link(client);
			Parent = new E2Link(client);
		}

		public bool LoadFromXml(XmlNode xml)
		{
			if (xml == null)
				return false;

			// Clears first so values from an earlier load do not survive when the new XML lacks an
			// attribute or tag.
			Clear();
			bool ok = true;

			// -------------------- Attributes

			foreach (XmlAttribute attribute in xml.Attributes)
			{
				// Each attribute and each child sits in its own try, so one failure is logged and
				// the rest still load. Unknown names are only logged and leave ok true, so false
				// means an exception was caught.
				try
				{
					if (DataFormatter.IsEqual(attribute.Name, "wrtype"))
						WriteUpType = attribute.Value;

					else
						client.LogError("Invalid xml attribute found in NewWriteupsTicker.wu: " + attribute.Name + "=" + attribute.Value, 0, "", new XmlException());
				}
				catch (Exception exc)
				{
					client.LogError("", 0, "", exc);
					ok = false;
				}
			}


			// -------------------- Child Nodes

			foreach (XmlNode node in xml.ChildNodes)
			{
				try
				{
					if (DataFormatter.IsEqual(node.Name, "e2link"))
						this.WriteUp.LoadFromXml(node);


					else if (DataFormatter.IsEqual(node.Name, "author"))
					{
						foreach (XmlNode childnode in node.ChildNodes)
							if (DataFormatter.IsEqual(childnode.Name, "e2link"))
								Author.LoadFromXml(childnode);

							else
								client.LogError("Invalid xml tag found in NewWriteupsTicker.wu.author <" + childnode.Name + ">", 0, "", new XmlException());
					}


					else if (DataFormatter.IsEqual(node.Name, "parent"))
					{
						foreach (XmlNode childnode in node.ChildNodes)
							if (DataFormatter.IsEqual(childnode.Name, "e2link"))
								Parent.LoadFromXml(childnode);

							else
								client.LogError("Invalid xml tag found in NewWriteupsTicker.wu.parent <" + childnode.Name + ">", 0, "", new XmlException());
					}


					else
						client.LogError("Invalid xml tag found in NewWriteupsTicker.wu <" + node.Name + ">", 0, "", new XmlException());
				}
				catch (Exception exc)
				{
					client.LogError("", 0, "", exc);
					ok = false;
				}
			}

			return ok;
		}
	}
}
