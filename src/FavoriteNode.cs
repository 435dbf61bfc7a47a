namespace E2Explorer
{
	/// <summary>
	/// A node kept in one of the user's favorites folders.
	/// </summary>
	public class FavoriteNode
	{
		private E2Client client;
		private int favoriteNodeId;
		private int nodeId;
		private string title = string.Empty;

		public FavoriteNode(E2Client client)
		{
			this.client = client;
		}

		public int FavoriteNodeId
		{
			get { return favoriteNodeId; }
			set { favoriteNodeId = value; }
		}

		public int NodeId
		{
			get { return nodeId; }
			set { nodeId = value; }
		}

		public string Title
		{
			get { return title; }
			set { if (value != null) title = value; }
		}
	}
}
