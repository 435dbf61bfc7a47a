namespace E2Explorer
{
	using System.Collections;
	using System.Web;
	using System.Windows.Forms;

	/// <summary>
	/// This class keeps track of the favorites used by E2 Explorer
	/// </summary>
	public class Favorites
	{
		private E2Client client;
		private ArrayList folders;

		/// <summary>
		/// Favorites constructor
		/// </summary>
		public Favorites(E2Client client) {
			this.client = client;
		}

		/// <summary>
		/// Favorite Nodes and folders where they are located
		/// </summary>
		public ArrayList Folders {
			get {
				// Folders are fetched from the client database on the first read only, and the
				// same list is returned for the life of this object.
				if (folders==null)
					folders=client.Database.GetFavoriteFolders();
				return folders;
			}
		}
	}
}
