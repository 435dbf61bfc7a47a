/*
 * Holds a cooled node's id, title and author. Both strings start empty, and their setters trim the
 * input and ignore null, so neither property ever returns null.
 */
using System;

namespace E2Explorer
{
	public class CachedCool
	{
		private int nodeId;
		private string title = String.Empty;
		private string author = String.Empty;

		public CachedCool()
		{
		}

		public int NodeId
		{
			get { return nodeId; }
			set { nodeId = value; }
		}

		public string Title
		{
			get { return title; }
			set { if (value != null) title = value.Trim(); }
		}

		public string Author
		{
			get { return author; }
			set { if (value != null) author = value.Trim(); }
		}
	}
}
