using System;

namespace E2Explorer
{
	/// <summary>
	/// Plain holder of a saved vote: the entry's id, title and author, and the vote cast (above 0
	/// up, below 0 down, 0 none); text setters trim and ignore null.
	/// </summary>
	public class CachedVote
	{
		private int nodeId;
		private int cast;
		private string title = String.Empty;
		private string author = String.Empty;

		public CachedVote()
		{
		}

		public int NodeId
		{
			get { return nodeId; }
			set { nodeId = value; }
		}

		public int Cast
		{
			get { return cast; }
			set { cast = value; }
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
