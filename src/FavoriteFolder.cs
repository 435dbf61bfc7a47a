namespace E2Explorer
{
	using System.Collections;

	/// <summary>
	/// One of the user's favorites folders; its FavoriteNode objects are read from the database
	/// the first time they are asked for, as Favorites reads its folders.
	/// </summary>
	public class FavoriteFolder
	{
		private E2Client client;
		private int favoriteFolderId;
		private string name = string.Empty;
		private ArrayList nodes;

		public FavoriteFolder(E2Client client)
		{
			this.client = client;
		}

		public int FavoriteFolderId
		{
			get { return favoriteFolderId; }
			set { favoriteFolderId = value; }
		}

		public string Name
		{
			get { return name; }
			set { if (value != null) name = value; }
		}

		public ArrayList Nodes
		{
			get {
				if (nodes==null)
					nodes=client.Database.GetFavoriteNodesByFolder(favoriteFolderId);
				return nodes;
			}
		}
	}
}
