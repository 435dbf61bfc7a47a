/*
 * Keeps the client's local data in a Microsoft Access database reached through ODBC: users and
 * their settings, a cache of nodes, votes, cools, favorites, friends and foes, messages, sessions
 * and dated snapshots of tracked nodes. Every method builds a SQL string and runs it through
 * ExecuteQuery or ExecuteNonQuery, which open a fresh connection for each call and report failures
 * through the client's LogError instead of throwing. Many writes first make sure the referenced
 * node has a NodeCache row by calling InsertCachedNode, then insert or update the dependent row
 * and read its id back with a second SELECT. A large share of the queries filter on
 * client.User.UserId, so the current user has to be loaded before they run. Private row helpers
 * turn each result's first table into ArrayLists of CachedNode, FavoriteFolder, SavedVote,
 * SavedMessage and similar objects.
 */
using System;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Net;
using System.Collections;
using System.Data.SqlClient;

namespace E2Explorer
{
	/// <summary>
	/// IDataStore implementation over an ODBC connection string. It holds no open connection or
	/// cached data between calls, so every method works directly against the database's current
	/// state.
	/// </summary>
	public class MicrosoftAccess2003Database : IDataStore
	{
		/// <summary>
		/// Supplies error logging, the current user's id, the ticker table, the configuration
		/// object and node id lookups to the methods below.
		/// </summary>
		private E2Client client;
		/// <summary>
		/// ODBC connection string. A new OdbcConnection is built from it for each statement, and
		/// none is kept open between calls.
		/// </summary>
		private string connectionString;

		public MicrosoftAccess2003Database(E2Client client, string connectionString)
		{
			this.client = client;
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Runs one non-query statement on its own connection and returns the number of affected
		/// rows. The result is 0 both when nothing matched and when opening or executing failed,
		/// and InsertCachedNode treats that 0 as "no existing row", so a failed UPDATE there is
		/// followed by an INSERT attempt.
		/// </summary>
		public int ExecuteNonQuery(string sql)
		{
			int rows = 0;

			OdbcConnection cn = null;
			OdbcCommand cmd = null;
			try
			{
				cn = new OdbcConnection(this.connectionString);
				cmd = new OdbcCommand(sql, cn);
				cmd.Connection.Open();

				// The execute call has its own try/catch so that a failing statement is logged and
				// execution still reaches Close below, instead of jumping past it to the outer
				// handler.
				try
				{
					rows = cmd.ExecuteNonQuery();
				}
				catch (Exception exex)
				{
					client.LogError("SQL Statement: " + sql, 0, "", exex);
				}

				//if there is an active transaction, this must end too!
				cmd.Connection.Close();
			}
			catch (Exception ex)
			{
				// Reached when the connection could not be built or opened; rows is still 0 here.
				client.LogError("SQL Statement: " + sql, 0, "", ex);
			}
			finally
			{
				cn = null;
				cmd = null;
			}
			return rows;
		}

		/// <summary>
		/// Runs a SELECT and returns its rows in a DataSet. Failures are logged, and ds is then
		/// either null or a DataSet left incomplete by Fill. Callers index Tables[0] directly, so a
		/// failed query shows up there as an exception, which callers with their own try/catch log
		/// and the others pass up.
		/// </summary>
		public DataSet ExecuteQuery(string sql)
		{
			OdbcConnection cn = null;
			OdbcCommand cmd = null;
            OdbcDataAdapter adapter = null;

			DataSet ds = null;
			try
			{
				cn = new OdbcConnection(this.connectionString);
				cmd = new OdbcCommand(sql, cn);
                adapter = new OdbcDataAdapter(cmd);
				ds = new DataSet();
				// The DataSet's locale governs culture-sensitive string comparison and sorting
				// inside the DataSet, so it is set to the client's culture before any rows are
				// loaded.
				ds.Locale = E2Client.CultureInfo;

				// Fill opens the closed connection itself and closes it again when done, which is
				// why Open is never called in this method.
				adapter.Fill(ds);
				cn.Close();
			}
			catch (Exception ex)
			{
				client.LogError("SQL Statement: " + sql, 0, "", ex);
			}
			finally
			{
				cn = null;
				cmd = null;
                adapter = null;
			}

			return ds;
		}

		/// <summary>
		/// Returns the user's latest recorded session at or before dt, counting only rows with
		/// UserLevel above 0. When no such row exists the returned ticker carries zero for
		/// experience, level, write-up count and karma rather than null.
		/// </summary>
		public PersonalSessionTicker GetMyPersonalSessionByDate(DateTime dt, int userId)
		{
			// SessionDate is stored in the Int64 form produced by ConvertDateTimeToInt64, so dt
			// goes through the same conversion before the comparison; TOP 1 together with the
			// descending sort picks the newest qualifying row.
			DataSet ds = this.ExecuteQuery("SELECT TOP 1 * FROM Session WHERE SessionDate<='" + DataFormatter.ConvertDateTimeToInt64(dt) + "' AND UserId=" + userId + " AND UserLevel>0 ORDER BY SessionDate DESC");
			// A new ticker is built on every call and linked to the client's Interfaces ticker,
			// which must be registered under that key for the cast to succeed.
			PersonalSessionTicker n = new PersonalSessionTicker(this.client, (XmlInterfacesTicker)this.client.Tickers[Ticker.TickerType.Interfaces], false);
			if (ds.Tables[0].Rows.Count > 0)
			{
				DataRow row = ds.Tables[0].Rows[0];
				n.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
				n.Level = DataFormatter.ConvertToInt32(row["UserLevel"]);
				n.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);
				n.Karma = DataFormatter.ConvertToInt32(row["Karma"]);
			}
			else
			{
				n.Experience = 0;
				n.Level = 0;
				n.WriteUpCount = 0;
				n.Karma = 0;
			}

			return n;
		}

		/// <summary>
		/// Copies the stored level, node id, user id, name and account creation time into
		/// clientUser. The guest account is created on demand, so that looking up a guest never
		/// fails for lack of a row.
		/// </summary>
		public void LoadClientUser(ClientUser clientUser, string userName)
		{
			// A replacement object is created locally when clientUser is null; the data loaded
			// below then goes only into that local object.
			if (clientUser == null) clientUser = new ClientUser(client, "Guest User");
			if (userName == null) userName = "Guest User";

			//sometimes a new gues user pops up that person is not available in the database
			if (DataFormatter.IsEqual(userName, "guest user"))
			{
                // For the guest name only, a missing account is inserted with an empty password,
                // remembered password and the default server before the lookup runs.
                if (IsNewUser(userName))
				{
					int nodeId = this.client.GetNodeId(userName, "user", true);
					this.InsertUser(userName, "", true, new Uri("http://www.everything2.com/"), nodeId);
				}
			}

			try
			{
				// Joins User to NodeCache on NodeCacheId and matches the name against
				// NodeCache.Title with NodeType 'user'; single quotes in the name are doubled so
				// they stay inside the SQL literal.
				DataSet ds = this.ExecuteQuery("SELECT User.*,NodeCache.NodeCacheId,NodeId,CreateTime,LastSeen,Title,UserLevel FROM User, NodeCache WHERE User.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "' AND NodeCache.NodeType='user'");
				if (ds.Tables[0].Rows.Count > 0)
				{
					// When several rows match, only the first is used.
					clientUser.Level = DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["UserLevel"]);
					clientUser.NodeId = DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["NodeId"]);
					clientUser.UserId = DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["UserId"]);
					clientUser.UserName = ds.Tables[0].Rows[0]["Title"].ToString();
					// LastStatusUpdate is set to the current time, not read from the database.
					clientUser.LastStatusUpdate = DateTime.Now;
					clientUser.UserSince = DataFormatter.ConvertToDateTime(ds.Tables[0].Rows[0]["CreateTime"]);
				}
				else
				{
					// A missing row is logged for every name except the guest, whose absence is
					// expected before the insert above has taken effect.
					if (!DataFormatter.IsEqual(userName, "guest user")) this.client.LogError("Unable to get user/nodecache combination (" + userName + ")", 0, userName, new DataException());
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not load client user (" + userName + ")", 0, userName, ex);
			}
		}

		/// <summary>
		/// Fills configurations from the user's Configuration rows, each of which holds its value
		/// in one of TextValue, NumericValue or DateValue depending on the setting. Font and colour
		/// settings are stored as separate parts, so they are collected into locals first and
		/// combined after all rows are read.
		/// </summary>
		public void LoadConfigurations(Configurations configurations, int userId)
		{
			DataSet ds = this.ExecuteQuery("SELECT * FROM Configuration WHERE UserId=" + userId);
			// Defaults for the scratchpad font and both soft-link colours; any part without a
			// stored row keeps its default, so a user with only SoftLinkStartColorRed saved gets
			// that red combined with the default green and blue.
			string scratchpadFontName = "Courier New";
			float scratchpadFontSize = 10;
			byte red = 63;
			byte green = 76;
			byte blue = 108;
			byte endred = 228;
			byte endgreen = 236;
			byte endblue = 236;

			foreach (DataRow row in ds.Tables[0].Rows)
			{
				// Each row has its own try/catch, so a value that fails to convert skips only that
				// setting and the rest still load; names not listed in the switch are ignored.
				try
				{
					// Names are upper-cased with the client's culture before matching, so "Skin",
					// "SKIN" and "skin" all select the same case.
					switch (row["Name"].ToString().ToUpper(E2Client.CultureInfo))
					{
						case "NODESTATISTICSDOWNLOADINTERVAL":
							configurations.NodeStatisticsDownloadInterval = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NODESTATISTICSPARTICIPATION":
							// The stored integer is cast straight to the enum; the cast itself
							// accepts any integer, even one with no named member.
							configurations.NodeStatisticsParticipation = (E2Client.NodeStatisticsParticipation)DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "COUNTHOMENODELISTTIESASONE":
							// Boolean settings are stored as numbers and pass through
							// ConvertToInt32 before ConvertToBoolean.
							configurations.CountHomeNodeListTiesAsOne = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(row["NumericValue"]));
							break;
						case "NUMBEROFWRITEUPSPERHOMENODELIST":
							configurations.NumberOfWriteUpsPerHomeNodeList = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NODEGELGRAPHPOINTDEFAULT":
							configurations.NodeGelGraphPointDefault = row["TextValue"].ToString() ;
							break;
						case "NODEGELGRAPHPOINTDAYLOG":
							configurations.NodeGelGraphPointDayLog = row["TextValue"].ToString();
							break;
						case "NODEGELGRAPHPOINTCOOL":
							configurations.NodeGelGraphPointCool = row["TextValue"].ToString();
							break;
						case "SCRATCHPADFONTFAMILY":
							scratchpadFontName = row["TextValue"].ToString();
							break;
						case "SCRATCHPADFONTSIZE":
							scratchpadFontSize = DataFormatter.ConvertToSingle(row["NumericValue"]);
							break;

						case "LASTNODETRACKDATE":
							configurations.LastNodeTrackDate = DataFormatter.ConvertToDateTime(row["DateValue"]);
							break;
						case "SOFTLINKSTARTCOLORRED":
							red = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;
						case "SOFTLINKSTARTCOLORGREEN":
							green = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;
						case "SOFTLINKSTARTCOLORBLUE":
							blue = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;
						case "SOFTLINKENDCOLORRED":
							endred = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;
						case "SOFTLINKENDCOLORGREEN":
							endgreen = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;
						case "SOFTLINKENDCOLORBLUE":
							endblue = DataFormatter.ConvertToByte(row["NumericValue"]);
							break;

						case "SKIN":
							configurations.Skin = row["TextValue"].ToString();
							break;
						case "MAXMESSAGECOUNT":
							configurations.MaxMessageCount = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NODECACHESIZE":
							configurations.NodeCacheSize = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "REQUESTTIMEOUT":
							configurations.RequestTimeout = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NOTIFICATIONDURATION":
							configurations.NotificationDuration = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "PROXY":
							// The proxy is built from the stored text; text the WebProxy
							// constructor rejects raises an exception that the row's catch
							// absorbs, leaving the proxy setting unchanged.
							configurations.Proxy = new WebProxy(row["TextValue"].ToString());
							break;
						case "CACHEVOTESBYDEFAULT":
							configurations.CacheVotesByDefault = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(row["NumericValue"]));
							break;
						case "LASTCOOLRECEIVEDSTARTATVALUE":
							configurations.LastCoolReceivedStartAtValue = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "LASTCOOLSPENTSTARTATVALUE":
							configurations.LastCoolSpentStartAtValue = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "LASTTRACKEDNODESDATE":
							configurations.LastTrackedNodesDate = DataFormatter.ConvertToDateTime(row["DateValue"]);
							break;
						case "USERSEARCHCOUNTPARAM":
							configurations.UserSearchCountParameter = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NODEGELGRAPHHEIGHT":
							configurations.NodeGelGraphHeight = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
						case "NODEGELGRAPHWIDTH":
							configurations.NodeGelGraphWidth = DataFormatter.ConvertToInt32(row["NumericValue"]);
							break;
					}
				}
				catch (Exception ex) { }
			}

			try
			{
				// Built only after the loop, so the family and size rows can arrive in any order;
				// if the Font constructor throws, ScratchpadFont keeps whatever value it had.
				configurations.ScratchpadFont = new Font(scratchpadFontName, scratchpadFontSize);
			}
			catch (Exception ex) { }

			try
			{
				// Color.FromArgb with three bytes produces a fully opaque colour.
				configurations.SoftLinkStartColor = Color.FromArgb(red, green, blue);
			}
			catch (Exception ex) { }

			try
			{
				configurations.SoftLinkEndColor = Color.FromArgb(endred, endgreen, endblue);
			}
			catch (Exception ex) { }
		}

		/// <summary>
		/// Checks a user name and password against the stored User row and, on a match, stamps
		/// LastLogin with the current time. Returns false for a null name or password, for an
		/// unknown name, for a wrong password and for any exception.
		/// </summary>
		public bool LogOn(string userName, string password, Uri server)
		{
			if (userName == null) return false;
			if (password == null) return false;
			if (server == null) server = new Uri("http://www.everything2.com/");

			// The key used for Encrypt and Decrypt is the name upper-cased followed by the name
			// lower-cased, so "Bob" gives "BOBbob"; the same derivation appears in GetUserDetails,
			// InsertUser and GetPassword, and all of them must agree for stored passwords to
			// decrypt.
			string cryptedPassword = DataFormatter.Encrypt(password, userName.ToUpper(E2Client.CultureInfo) + userName.ToLower(E2Client.CultureInfo));
			bool success = false;

			try
			{
				// This lookup does not restrict NodeType, so any cached node whose Title equals
				// the name and which is linked from a User row matches.
				DataSet ds = this.ExecuteQuery("SELECT User.UserId,User.Password FROM User, NodeCache WHERE User.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "'");
				if (ds.Tables[0].Rows.Count > 0)
				{
					// Both the freshly encrypted input and the stored value are decrypted with the
					// same key, and the two plain strings are compared with ==, which is ordinal
					// and case-sensitive.
					if (DataFormatter.Decrypt(cryptedPassword, userName.ToUpper(E2Client.CultureInfo) + userName.ToLower(E2Client.CultureInfo)) ==
						DataFormatter.Decrypt(ds.Tables[0].Rows[0]["Password"].ToString(), userName.ToUpper(E2Client.CultureInfo) + userName.ToLower(E2Client.CultureInfo)))
					{
						//we have a user with the correct password. Update the last logon date
						int userId = Convert.ToInt32(ds.Tables[0].Rows[0]["UserId"]);
						// LastLogin is written as the Int64 form of now; GetUsers and GetServers
						// sort by this column to put the most recent logins first.
						this.ExecuteNonQuery("UPDATE User SET LastLogin='" + DataFormatter.ConvertDateTimeToInt64(DateTime.Now).ToString(E2Client.CultureInfo) + "' WHERE UserId=" + userId);

						success = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not login", 0, "", ex);
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Sets IsDeleted on every cached row for this NodeId; the row itself stays in NodeCache.
		/// </summary>
		public void MarkCachedNodeAsDeleted(int nodeId)
		{
			this.ExecuteNonQuery("UPDATE NodeCache SET IsDeleted=1 WHERE NodeId=" + nodeId);
		}

		/// <summary>
		/// Reports whether no User row is linked to a cached node with this title. A null name
		/// yields false, and an exception yields true, so a database error makes callers treat the
		/// name as new.
		/// </summary>
		public bool IsNewUser(string userName)
		{
			if (userName == null) return false;

			bool isNewUser = true;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT User.UserId FROM User, NodeCache WHERE User.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "'");
				if (ds.Tables[0].Rows.Count > 0)
				{
					isNewUser = false;
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could determine if is new user", 0, "", ex);
				isNewUser = true;
			}

			return isNewUser;
		}

		/// <summary>
		/// Returns the titles of the current user's friends in alphabetical order; FriendFoe rows
		/// with a non-zero IsFriend count as friends.
		/// </summary>
		public ArrayList GetFriends()
		{
			ArrayList friends = new ArrayList();

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT NodeCache.Title FROM FriendFoe,NodeCache WHERE FriendFoe.NodeCacheId=NodeCache.NodeCacheId AND FriendFoe.UserId=" + this.client.User.UserId + " AND FriendFoe.IsFriend<>0 ORDER BY NodeCache.Title");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					friends.Add(row["Title"].ToString());
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve Friends", 0, "", ex);
			}
			return friends;
		}

		/// <summary>
		/// Counterpart of GetFriends: FriendFoe rows whose IsFriend is exactly 0 count as foes.
		/// </summary>
		public ArrayList GetFoes()
		{
			ArrayList foes = new ArrayList();

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT NodeCache.Title FROM FriendFoe,NodeCache WHERE FriendFoe.NodeCacheId=NodeCache.NodeCacheId AND FriendFoe.UserId=" + this.client.User.UserId + " AND FriendFoe.IsFriend=0 ORDER BY NodeCache.Title");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					foes.Add(row["Title"].ToString());
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve Foes", 0, "", ex);
			}
			return foes;
		}

		/// <summary>
		/// Looks the author up among cached 'user' nodes and returns that author's cached write-ups
		/// ordered by reputation, lowest first. When the name has no cached user node the result is
		/// an empty list.
		/// </summary>
		public ArrayList GetWriteUpsByUser(string userName)
		{
			ArrayList userNodes = this.GetNodesFromCache(userName, "user");
			if (userNodes.Count > 0)
			{
				// If more than one cached user node has the title, the one with the lowest NodeId
				// is used, because GetNodesFromCache sorts by NodeId.
				int authorId = ((CachedNode)userNodes[0]).NodeId;
				string sql = "SELECT NodeCache.NodeCacheId,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.Cools,NodeCache.CreateTime,NodeCache.DownVotes,NodeCache.Experience,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,NodeCache.Reputation,NodeCache.Title,NodeCache.Upvotes,NodeCache.UserLevel,NodeCache.WriteUpCount,NodeCache.IsDeleted,NodeCache.DateModified FROM NodeCache WHERE NodeCache.AuthorId=" + authorId + " AND NodeCache.NodeType='writeup' ORDER BY Reputation";
				DataSet ds = this.ExecuteQuery(sql);
				return this.GetCachedNodesFromDataSet(ds);
			}
			else return new ArrayList();
		}

		/// <summary>
		/// Counts the current user's votes still marked IsSubmitted=0; the COUNT query always
		/// returns one row, and the result stays 0 when the query fails.
		/// </summary>
		public int GetCachedVoteCount()
		{
			int unsubmittedVotes = 0;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT COUNT(*) AS UnsubmittedVotes FROM Vote WHERE UserId=" + this.client.User.UserId + " AND IsSubmitted=0");
				if (ds.Tables[0].Rows.Count > 0) unsubmittedVotes = Convert.ToInt32(ds.Tables[0].Rows[0]["UnsubmittedVotes"]);
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve unsubmitted votes", 0, "", ex);
			}

			return unsubmittedVotes;
		}

		/// <summary>
		/// Same as GetCachedVoteCount, applied to the CoolSpent table.
		/// </summary>
		public int GetCachedCoolCount()
		{
			int unsubmittedCools = 0;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT COUNT(*) AS UnsubmittedCools FROM CoolSpent WHERE UserId=" + this.client.User.UserId + " AND IsSubmitted=0");
				if (ds.Tables[0].Rows.Count > 0) unsubmittedCools = Convert.ToInt32(ds.Tables[0].Rows[0]["UnsubmittedCools"]);
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve unsubmitted cools", 0, "", ex);
			}

			return unsubmittedCools;
		}

		/// <summary>
		/// Lists the current user's unsubmitted cools with write-up node id, title and author name,
		/// ordered by write-up NodeId. NodeCache is joined twice under the aliases Writeup and
		/// Author, and as an inner join it drops any cool whose author has no cached row.
		/// </summary>
		public ArrayList GetCachedCools(int coolsLeft)
		{
			ArrayList nodes = new ArrayList();

			try
			{
				CachedCool cached;
				DataSet ds = this.ExecuteQuery("SELECT Writeup.NodeId, Writeup.Title, Author.Title AS Author FROM NodeCache Writeup, CoolSpent, NodeCache Author WHERE Writeup.NodeCacheId=CoolSpent.NodeCacheId AND Writeup.AuthorId=Author.NodeId AND CoolSpent.UserId=" + this.client.User.UserId + " AND CoolSpent.IsSubmitted=0 ORDER BY Writeup.NodeId");
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					cached = new CachedCool();
					cached.Author = dr["Author"].ToString();
					cached.NodeId = DataFormatter.ConvertToInt32(dr["NodeId"]);
					cached.Title = dr["Title"].ToString();
					nodes.Add(cached);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("", 0, "", ex);
			}

			return nodes;
		}

		/// <summary>
		/// Lists the current user's unsubmitted votes in VoteId order with the cast value, write-up
		/// id and title. The author's title is looked up separately for each row.
		/// </summary>
		public ArrayList GetCachedVotes(int votesLeft)
		{
			ArrayList nodes = new ArrayList();

			try
			{
				CachedVote cached;
				DataSet ds = this.ExecuteQuery("SELECT Writeup.NodeId, Writeup.AuthorId, Writeup.Title, Vote.Cast FROM NodeCache Writeup, Vote WHERE Writeup.NodeCacheId=Vote.NodeCacheId AND Vote.UserId=" + this.client.User.UserId + " AND Vote.IsSubmitted=0 ORDER BY Vote.VoteId");
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// Passing true makes GetNodeFromCache insert a bare cache row when the author
					// is unknown; it then returns a node whose NodeCacheId is -1, so the "???"
					// branch below is taken for that row.
					CachedNode node = this.GetNodeFromCache(Convert.ToInt32(dr["AuthorId"]), true);
					cached = new CachedVote();
					if (node.NodeCacheId <= 0)
					{
						cached.Author = "???";
					}
					else cached.Author = node.Title;

					cached.Cast = DataFormatter.ConvertToInt32(dr["Cast"]);
					cached.NodeId = DataFormatter.ConvertToInt32(dr["NodeId"]);
					cached.Title = dr["Title"].ToString();
					nodes.Add(cached);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("", 0, "", ex);
			}

			return nodes;
		}

		/// <summary>
		/// Returns the favorites stored in one folder, sorted by title and then node id, as
		/// FavoriteNode objects carrying the favorite id, node id and title.
		/// </summary>
		public ArrayList GetFavoriteNodesByFolder(int favoriteFolderId)
		{
			DataSet ds = this.ExecuteQuery("SELECT Favorite.FavoriteId,NodeCache.NodeId,NodeCache.Title FROM Favorite,NodeCache WHERE Favorite.NodeCacheId=NodeCache.NodeCacheId AND FavoriteFolderId=" + favoriteFolderId + " ORDER BY Title,NodeId");
			return this.GetFavoriteNodesFromDataSet(ds);
		}

		private ArrayList GetFavoriteNodesFromDataSet(DataSet ds)
		{
			ArrayList nodes = new ArrayList();
			foreach (DataRow row in ds.Tables[0].Rows) nodes.Add(this.GetFavoriteNodeFromDataRow(row));

			return nodes;
		}

		private FavoriteNode GetFavoriteNodeFromDataRow(DataRow row)
		{
			FavoriteNode node = new FavoriteNode(this.client);

			node.FavoriteNodeId = DataFormatter.ConvertToInt32(row["FavoriteId"]);
			node.NodeId = DataFormatter.ConvertToInt32(row["NodeId"]);
			node.Title = row["Title"].ToString();

			return node;
		}

		/// <summary>
		/// Returns the current user's favorite folders sorted by name, each built by
		/// GetFavoriteFolderFromDataRow.
		/// </summary>
		public ArrayList GetFavoriteFolders()
		{
			DataSet ds= this.ExecuteQuery("SELECT FavoriteFolderId,Name FROM FavoriteFolder WHERE UserId=" + this.client.User.UserId + " ORDER BY Name");
			return this.GetFavoriteFoldersFromDataSet(ds);
		}

		private ArrayList GetFavoriteFoldersFromDataSet(DataSet ds)
		{
			ArrayList folders = new ArrayList();

			foreach (DataRow row in ds.Tables[0].Rows) folders.Add(this.GetFavoriteFolderFromDataRow(row));

			return folders;
		}

		private FavoriteFolder GetFavoriteFolderFromDataRow(DataRow row)
		{
			FavoriteFolder folder = new FavoriteFolder(this.client);

			folder.FavoriteFolderId = DataFormatter.ConvertToInt32(row["FavoriteFolderId"]);
			folder.Name = row["Name"].ToString();

			// The folder with an empty name is shown as "Uncategorized"; InsertFavoriteFolder and
			// InsertFavorite store that folder under the empty name.
			if (folder.Name.Length == 0) folder.Name = "Uncategorized";

			return folder;
		}

		/// <summary>
		/// Marks a user node as friend or foe of the current user and returns the FriendFoe id, or
		/// -1 when the node is null, is not of type "user", could not be cached or an error
		/// occurred. An existing FriendFoe row is updated in place, so each user node has at most
		/// one such row per current user.
		/// </summary>
		public int InsertFriendOrFoe(NodeBase userNode, bool isFriend)
		{
			if (userNode == null) return -1;
			if (!DataFormatter.IsEqual(userNode.NodeType, "user")) return -1;

			int friendFoeId = -1;

			try
			{
				//insert cache of node first
				CachedNode cachedNode = new CachedNode();
				// For user nodes the author id is set to the node's own id, matching what
				// InsertUser and InsertMsg store.
				cachedNode.AuthorId = userNode.NodeId;
				cachedNode.NodeId = userNode.NodeId;
				cachedNode.NodeType = "user";
				cachedNode.Title = userNode.Title;
				cachedNode.CreateTime = userNode.CreateTime;
				int nodeCacheId = this.InsertCachedNode(cachedNode);

				// The FriendFoe row refers to the cache row through nodeCacheId, so nothing
				// further is written when caching failed.
				if (nodeCacheId == -1) return -1;

				//check if we already have a friend/foe record
				DataSet ds = this.ExecuteQuery("SELECT FriendFoeId FROM FriendFoe WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
				if (ds.Tables[0].Rows.Count > 0)
				{
					friendFoeId = Convert.ToInt32(ds.Tables[0].Rows[0]["FriendFoeId"]);
					// Only IsFriend changes here, which lets the same method turn a friend into a
					// foe and back.
					this.ExecuteNonQuery("UPDATE FriendFoe SET IsFriend=" + DataFormatter.ConvertToInt32(isFriend) + " WHERE FriendFoeId=" + friendFoeId);
				}
				else
				{
					this.ExecuteNonQuery("INSERT INTO FriendFoe (UserId, NodeCacheId, IsFriend) VALUES (" + this.client.User.UserId + ", " + nodeCacheId + ", " + DataFormatter.ConvertToInt32(isFriend) + ")");
					// The new id is not returned by the INSERT, so it is read back using the same
					// user and cache id.
					ds = this.ExecuteQuery("SELECT FriendFoeId FROM FriendFoe WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
					if (ds.Tables[0].Rows.Count > 0) friendFoeId = Convert.ToInt32(ds.Tables[0].Rows[0]["FriendFoeId"]);
				}
			}
			catch (Exception ex)
			{
				friendFoeId = -1;
				this.client.LogError("Could not add friend/foe", 0, "", ex);
			}

			return friendFoeId;
		}

		/// <summary>
		/// Finds or creates a favorite folder for the current user and returns its id, or -1 on
		/// error. A null name becomes empty, and the result of repeated calls with the same name is
		/// the same id.
		/// </summary>
		public int InsertFavoriteFolder(string folderName)
		{
			if (folderName == null) folderName = string.Empty;
			folderName = folderName.Trim();
			int favoriteFolderId = -1;

			// "Favorites", after trimming and in any case IsEqual accepts, maps to the empty name,
			// so it ends up in the same folder as the one displayed as "Uncategorized".
			if (DataFormatter.IsEqual(folderName.Trim(), "favorites")) folderName = string.Empty;

			try
			{
				//check if we already have this favorite
				DataSet ds = this.ExecuteQuery("SELECT FavoriteFolderId FROM FavoriteFolder WHERE UserId=" + this.client.User.UserId + " AND Name='" + folderName.Replace("'", "''") + "'");
				if (ds.Tables[0].Rows.Count > 0)
				{
					favoriteFolderId = Convert.ToInt32(ds.Tables[0].Rows[0]["FavoriteFolderId"]);
				}
				else
				{
					// The name was trimmed above, so the read-back finds the row just inserted.
					this.ExecuteNonQuery("INSERT INTO FavoriteFolder (UserId, Name) VALUES (" + this.client.User.UserId + ", '" + folderName.Replace("'", "''").Trim() + "')");
					ds = this.ExecuteQuery("SELECT FavoriteFolderId FROM FavoriteFolder WHERE UserId=" + this.client.User.UserId + " AND Name='" + folderName.Replace("'", "''") + "'");
					if (ds.Tables[0].Rows.Count > 0) favoriteFolderId = Convert.ToInt32(ds.Tables[0].Rows[0]["FavoriteFolderId"]);
				}
			}
			catch (Exception ex)
			{
				favoriteFolderId = -1;
				this.client.LogError("Could not create favorite folder", 0, "", ex);
			}

			return favoriteFolderId;
		}

		/// <summary>
		/// Records a snapshot of the current user's level, experience, write-up count and karma.
		/// Nothing is written when level is 0 or less, or when all four values equal the user's
		/// most recent Session row.
		/// </summary>
		public void InsertSession(int level, int experience, int writeUpCount, int karma)
		{
			if (level > 0)
			{
				try
				{
					//only insert session if something changes
					bool doInsert = true;
					DataSet ds = this.ExecuteQuery("SELECT TOP 1 * FROM Session WHERE UserId=" + this.client.User.UserId + " ORDER BY SessionDate DESC");
					if (ds.Tables[0].Rows.Count > 0)
					{
						// Example: if the newest row holds level 5, experience 1200, 40 write-ups
						// and karma 3, calling with exactly those values writes nothing, while a
						// change in any one value adds a new row.
						if (DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["UserLevel"]) == level && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Experience"]) == experience && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["WriteupCount"]) == writeUpCount && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Karma"]) == karma)
							doInsert = false;
					}

					// SessionDate uses the same Int64 form of now that GetMyPersonalSessionByDate
					// compares against.
					if (doInsert) this.ExecuteNonQuery("INSERT INTO Session (SessionDate, UserId, UserLevel, Experience, WriteupCount, Karma) VALUES ('" + DataFormatter.ConvertDateTimeToInt64(DateTime.Now) + "', " + this.client.User.UserId + ", " + level + ", " + experience + ", " + writeUpCount + ", " + karma + ")");
				}
				catch (Exception ex)
				{
					this.client.LogError("Cound not insert session", 0, "", ex);
				}
			}
		}

		/// <summary>
		/// Caches the node and appends a TrackedNode snapshot for the current user when something
		/// changed since the last snapshot. The node's NodeCacheId is set as a side effect, and
		/// trackedNodeId is not assigned anywhere after its initial -1.
		/// </summary>
		public int InsertTrackedNode(CachedNode node)
		{
			if (node == null) return -1;

			int trackedNodeId = -1;

			try
			{
				//insert cache of node first
				node.NodeCacheId = this.InsertCachedNode(node);
				if (node.NodeCacheId == -1) return -1;

				//insert new tracked node statistics
				string checksum = string.Empty;
				// The checksum of the document text stands in for the text; an empty or missing
				// DocText leaves the checksum empty.
				if (!string.IsNullOrEmpty(node.DocText)) checksum = DataFormatter.GetChecksum(node.DocText);

				bool doInsert = true;
				DataSet ds = this.ExecuteQuery("SELECT TOP 1 * FROM TrackedNode WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + node.NodeCacheId + " ORDER BY TrackedDate DESC");
				if (ds.Tables[0].Rows.Count > 0)
				{
					// The newest snapshot is kept when all seven counters match and either the
					// checksum matches or no new checksum was supplied; so a call without DocText
					// never adds a row just because the text is unknown.
					if (DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Reputation"]) == node.Reputation && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Upvotes"]) == node.UpVotes && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Downvotes"]) == node.DownVotes && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Cools"]) == node.Cools && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["Experience"]) == node.Experience && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["UserLevel"]) == node.UserLevel && DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["WriteupCount"]) == node.WriteUpCount && ((ds.Tables[0].Rows[0]["Checksum"].ToString() == checksum) || (string.IsNullOrEmpty(checksum))))
						doInsert = false;
				}

				if (doInsert)
				{
					this.ExecuteNonQuery("INSERT INTO TrackedNode (TrackedDate, UserId, NodeCacheId, Reputation, Upvotes, Downvotes, Cools, Experience, UserLevel, WriteupCount, Checksum) VALUES (" + DataFormatter.ConvertDateTimeToInt64(DateTime.Now) + ", " + this.client.User.UserId + ", " + node.NodeCacheId + ", " + node.Reputation + ", " + node.UpVotes + ", " + node.DownVotes + ", " + node.Cools + ", " + node.Experience + ", " + node.UserLevel + ", " + node.WriteUpCount + ", '" + checksum.Replace("'", "''") + "')");
					// After a new snapshot the TrackedNodes ticker, when one is registered, is
					// told to reload its list.
					if (this.client.Tickers[Ticker.TickerType.TrackedNodes] != null) ((TrackedNodesTicker)this.client.Tickers[Ticker.TickerType.TrackedNodes]).RefreshNodes();
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not insert tracked node", 0, "", ex);
				trackedNodeId = -1;
			}

			return trackedNodeId;
		}

		/// <summary>
		/// Returns the ServerUrl setting stored for the named user, or an empty string when there
		/// is none or the query fails; a null name is looked up as "Guest User".
		/// </summary>
		public string GetServer(string userName)
		{
			if (userName == null) userName = "Guest User";

			string server = string.Empty;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT Configuration.TextValue FROM Configuration,[User],NodeCache WHERE Configuration.UserId=[User].UserId AND User.NodeCacheId=NodeCache.NodeCacheId AND Configuration.Name='ServerUrl' AND NodeCache.Title='" + userName.Replace("'", "''") + "'");
				if (ds.Tables[0].Rows.Count > 0)
				{
					server = ds.Tables[0].Rows[0]["TextValue"].ToString();
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not get server for " + userName, 0, userName, ex);
			}

			return server;
		}

		/// <summary>
		/// Returns every distinct stored server address, lower-cased and ordered by the owning
		/// user's most recent login, followed by the built-in default addresses that are not
		/// already present.
		/// </summary>
		public ArrayList GetServers()
		{
			ArrayList servers = new ArrayList();

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT Configuration.TextValue FROM Configuration,[User] WHERE Configuration.UserId=[User].UserId AND Configuration.Name='ServerUrl' ORDER BY [User].LastLogin DESC,Configuration.TextValue");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					// Addresses are compared after lower-casing, so two entries differing only in
					// letter case appear once, at the position of the first one seen.
					if (!servers.Contains(row["TextValue"].ToString().ToLower(E2Client.CultureInfo))) servers.Add(row["TextValue"].ToString().ToLower(E2Client.CultureInfo));
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not get servers", 0, "", ex);
			}

			// The fixed defaults are added even when the query failed, so the list is never empty.
			if (!servers.Contains("http://www.everything2.com")) servers.Add("http://www.everything2.com");
			if (!servers.Contains("http://everything2.com")) servers.Add("http://everything2.com");
			if (!servers.Contains("http://www.everything2.org")) servers.Add("http://www.everything2.org");
			if (!servers.Contains("http://everything2.org")) servers.Add("http://everything2.org");
			if (!servers.Contains("http://www.everything2.net")) servers.Add("http://www.everything2.net");
			if (!servers.Contains("http://everything2.net")) servers.Add("http://everything2.net");

			return servers;
		}

		/// <summary>
		/// Returns the titles of all users with a User row, most recent login first and then by
		/// name.
		/// </summary>
		public ArrayList GetUsers()
		{
			ArrayList users = new ArrayList();

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT NodeCache.Title FROM NodeCache, User WHERE NodeCache.NodeCacheId=User.NodeCacheId ORDER BY User.LastLogin DESC, NodeCache.Title");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					users.Add(row["Title"].ToString());
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not get users", 0, "", ex);
			}

			return users;
		}

		/// <summary>
		/// Returns cached nodes whose current NodeCache values differ from at least one of the
		/// current user's snapshots in reputation, votes, cools, experience, level, write-up count
		/// or checksum, with one entry per NodeId.
		/// </summary>
		public ArrayList GetChangedTrackedNodes()
		{
			ArrayList nodes = new ArrayList();

			try
			{
				CachedNode node;
				// All node fields come from NodeCache, so every row for the same node carries the
				// same values and differs only in TrackedDate.
				DataSet ds = this.ExecuteQuery("SELECT DISTINCT NodeCache.*,TrackedNode.TrackedDate FROM NodeCache,TrackedNode WHERE TrackedNode.UserId=" + this.client.User.UserId + " AND NodeCache.NodeCacheId=TrackedNode.NodeCacheId AND (NodeCache.Reputation<>TrackedNode.Reputation OR NodeCache.Upvotes<>TrackedNode.Upvotes OR NodeCache.DownVotes<>TrackedNode.DownVotes OR NodeCache.Cools<>TrackedNode.Cools OR NodeCache.Experience<>TrackedNode.Experience OR NodeCache.UserLevel<>TrackedNode.UserLevel OR NodeCache.WriteUpCount<>TrackedNode.WriteUpCount OR NodeCache.Checksum<>TrackedNode.Checksum) ORDER BY Title,TrackedDate");
				bool doAdd;
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					node = new CachedNode();
					node.AuthorId = DataFormatter.ConvertToInt32(row["AuthorId"]);
					node.Cools = DataFormatter.ConvertToInt32(row["Cools"]);
					node.CreateTime = DataFormatter.ConvertToDateTime(row["CreateTime"]);
					node.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
					node.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
					node.LastSeen = DataFormatter.ConvertToDateTime(row["LastSeen"]);
					node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"]);
					node.NodeId = DataFormatter.ConvertToInt32(row["NodeId"]);
					node.NodeType = row["NodeType"].ToString();
					node.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
					node.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
					node.Title = row["Title"].ToString();
					node.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
					node.UserLevel = DataFormatter.ConvertToInt32(row["UserLevel"]);
					node.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);

					doAdd = true;
					// A later row with the same NodeId replaces the earlier entry in place; since
					// rows are sorted by Title and then TrackedDate ascending, the entry that
					// survives belongs to the latest differing snapshot while keeping the position
					// of the first one.
					for (int i = 0; i < nodes.Count; i++)
					{
						if (node.NodeId == ((CachedNode)nodes[i]).NodeId)
						{
							nodes[i] = node;
							doAdd = false;
							break;
						}
					}

					if (doAdd) nodes.Add(node);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("", 0, "", ex);
			}

			return nodes;
		}

		/// <summary>
		/// Returns, for each node the current user tracks, the newest snapshot taken at or before
		/// dt. The counters come from the TrackedNode row, and identity fields such as title, type
		/// and parent come from NodeCache.
		/// </summary>
		public ArrayList GetTrackedNodes(DateTime dt)
		{
			ArrayList nodes = new ArrayList();

			try
			{
				CachedNode node;
				bool doAdd;
				// TrackedDate is compared in its Int64 form, and the descending sort puts each
				// node's newest qualifying snapshot ahead of its older ones.
				DataSet ds = this.ExecuteQuery("SELECT TrackedNode.*,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.CreateTime,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,NodeCache.Title FROM NodeCache,TrackedNode WHERE TrackedNode.UserId=" + this.client.User.UserId + " AND NodeCache.NodeCacheId=TrackedNode.NodeCacheId AND TrackedDate<='" + DataFormatter.ConvertDateTimeToInt64(dt) + "' ORDER BY TrackedDate DESC,NodeCache.NodeId");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					node = new CachedNode();
					node.AuthorId = DataFormatter.ConvertToInt32(row["AuthorId"]);
					node.Cools = DataFormatter.ConvertToInt32(row["Cools"]);
					node.CreateTime = DataFormatter.ConvertToDateTime(row["CreateTime"]);
					node.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
					node.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
					node.LastSeen = DataFormatter.ConvertToDateTime(row["LastSeen"]);
					node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"]);
					node.NodeId = DataFormatter.ConvertToInt32(row["NodeId"]);
					node.NodeType = row["NodeType"].ToString();
					node.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
					node.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
					node.Title = row["Title"].ToString();
					node.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
					node.UserLevel = DataFormatter.ConvertToInt32(row["UserLevel"]);
					node.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);

					doAdd = true;
					// Unlike GetChangedTrackedNodes, a later row with a known NodeId is skipped
					// rather than replacing the entry, so the first and therefore newest row wins.
					for (int i = 0; i < nodes.Count; i++)
					{
						if (node.NodeId == ((CachedNode)nodes[i]).NodeId)
						{
							doAdd = false;
							break;
						}
					}

					if (doAdd) nodes.Add(node);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("", 0, "", ex);
			}

			return nodes;
		}

		/// <summary>
		/// Returns stored details for a user name, with the password already decrypted, or null
		/// when there is no such user or the query fails. A null name yields an empty details
		/// object rather than null.
		/// </summary>
		public UserDetails GetUserDetails(string userName)
		{
			if (userName == null) return new UserDetails(0, 0, "", "", false, DateTime.MinValue);

            UserDetails user = null;

			try
			{
				// Ordering by LastLogin descending makes the most recently logged-in row win when
				// several match the name.
				DataSet ds = this.ExecuteQuery("SELECT User.UserId, User.LastLogin, User.Password, User.RememberPassword, NodeCache.NodeId, NodeCache.Title FROM User, NodeCache WHERE User.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "' ORDER BY User.LastLogin DESC");
				if (ds.Tables[0].Rows.Count > 0)
				{
					// The decryption key is derived from the stored Title, not the argument.
					// RememberPassword is prefixed with "0" before conversion, so a stored 1
					// becomes "01" and then 1, while an empty or null value becomes "0" and then
					// false.
					user = new UserDetails(DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["UserId"]),
						DataFormatter.ConvertToInt32(ds.Tables[0].Rows[0]["NodeId"]),
						ds.Tables[0].Rows[0]["Title"].ToString(),
						DataFormatter.Decrypt(ds.Tables[0].Rows[0]["Password"].ToString(), ds.Tables[0].Rows[0]["Title"].ToString().ToUpper(E2Client.CultureInfo) + ds.Tables[0].Rows[0]["Title"].ToString().ToLower(E2Client.CultureInfo)),
						DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32("0" + ds.Tables[0].Rows[0]["RememberPassword"])),
						DataFormatter.ConvertInt64ToDateTime(Convert.ToInt64(ds.Tables[0].Rows[0]["LastLogin"], E2Client.CultureInfo))
						);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not get user details", 0, "", ex);
				user = null;
			}

			return user;
		}

		/// <summary>
		/// Creates a user or, when the name already exists, refreshes its password, remember flag,
		/// last login time and ServerUrl setting; returns the UserId, or -1 when the password is
		/// null, caching fails or an error occurs. A null name is stored as "Guest User" and a null
		/// server as the default one.
		/// </summary>
		public int InsertUser(string userName, string password, bool rememberPassword, Uri server, int nodeId)
		{
			if (userName == null) userName = "Guest User";
			if (password == null) return -1;
			if (server == null) server = new Uri("http://www.everything2.com/");

			string cryptedPassword = DataFormatter.Encrypt(password, userName.ToUpper(E2Client.CultureInfo) + userName.ToLower(E2Client.CultureInfo));
			int userId = -1;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT User.UserId FROM User, NodeCache WHERE User.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "'");
				// The existing-user path overwrites the stored password with the newly encrypted
				// one each time, so the last password passed in is what GetPassword and LogOn
				// compare against.
				if (ds.Tables[0].Rows.Count > 0)
				{
					userId = Convert.ToInt32(ds.Tables[0].Rows[0]["UserId"]);

					int intRemember = 1;
					if (!rememberPassword) intRemember = 0;

					this.ExecuteNonQuery("UPDATE User SET RememberPassword=" + intRemember + ", Password='" + cryptedPassword.Replace("'", "''") + "', LastLogin='" + DataFormatter.ConvertDateTimeToInt64(DateTime.Now).ToString(E2Client.CultureInfo) + "' WHERE UserId=" + userId);

					// The ServerUrl setting is written only when it is missing or differs from the
					// given server, as judged by IsEqual.
					ds = this.ExecuteQuery("SELECT TextValue FROM Configuration WHERE Name='ServerUrl' AND UserId=" + userId);
					if (ds.Tables[0].Rows.Count > 0)
					{
						if (!DataFormatter.IsEqual(ds.Tables[0].Rows[0]["TextValue"].ToString(), server.ToString()))
						{
							this.ExecuteNonQuery("UPDATE Configuration SET TextValue='" + server.ToString().Replace("'", "''") + "' WHERE UserId=" + userId + " AND Name='ServerUrl'");
						}
					}
					else
					{
						this.ExecuteNonQuery("INSERT INTO Configuration (UserId, Name, TextValue) VALUES (" + userId + ", 'ServerUrl', '" + server.ToString().Replace("'", "''") + "')");
					}
				}
				else
				{
					//insert cachenode first!
					CachedNode cachedNode = new CachedNode();
					// New user nodes are cached with their own node id as author id, like the
					// other user nodes in this class.
					cachedNode.AuthorId = nodeId;
					cachedNode.NodeId = nodeId;
					cachedNode.NodeType = "user";
					cachedNode.Title = userName;
					int nodeCacheId = this.InsertCachedNode(cachedNode);

					// The User row needs the cache id, so nothing is inserted if caching failed.
					if (nodeCacheId == -1) return -1;

					//create new user
					this.ExecuteNonQuery("INSERT INTO User (NodeCacheId, Password, RememberPassword) VALUES (" + nodeCacheId + ", '" + cryptedPassword.Replace("'", "''") + "', " + DataFormatter.ConvertToInt32(rememberPassword) + ")");
					// The new UserId is read back by cache id and encrypted password together; the
					// new-user path writes neither LastLogin nor ServerUrl.
					ds = this.ExecuteQuery("SELECT UserId FROM User WHERE NodeCacheId=" + nodeCacheId + " AND Password='" + cryptedPassword.Replace("'", "''") + "'");
					if (ds.Tables[0].Rows.Count > 0) userId = Convert.ToInt32(ds.Tables[0].Rows[0]["UserId"]);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not create new user", 0, "", ex);
				userId = -1;
			}

			return userId;
		}

		/// <summary>
		/// Upserts a node into NodeCache keyed by NodeId and returns its NodeCacheId, or -1 for a
		/// null node, a NodeId of -1 or an error. The UPDATE carries only fields holding usable
		/// values, so a partly filled node never blanks out data cached earlier.
		/// </summary>
		public int InsertCachedNode(CachedNode node)
		{
			if (node == null) return -1;
			if (node.NodeId == -1) return -1;

			int nodeCacheId = -1;

			try
			{
				// DateModified is set on every call; GetNodeStatisticsToSubmit and GetBlankNodes
				// rely on this column to find nodes that changed since submission or are stale.
				string sql = "UPDATE NodeCache SET DateModified='" + DateTime.Now.ToString() + "'";
				if (!string.IsNullOrEmpty(node.Title)) sql += ", Title='" + node.Title.Replace("'", "''") + "'";
				if (node.AuthorId > 0) sql += ", AuthorId=" + node.AuthorId;
				// The tests differ by field: counts such as Cools, Downvotes and Upvotes are
				// written when 0 or more, Reputation and Experience only when non-zero, UserLevel
				// and WriteupCount only when positive, AuthorId only when positive and
				// ParentNodeId only when non-zero.
				if (node.Cools >= 0) sql += ", Cools=" + node.Cools;
				if (node.DownVotes >= 0) sql += ", Downvotes=" + node.DownVotes;
				if (!string.IsNullOrEmpty(node.NodeType)) sql += ", NodeType='" + node.NodeType.Replace("'", "''") + "'";
				// ParentNodeId is written when non-zero, so the -1 set by MarkNodeAsBlank is
				// overwritten whenever a node with a real parent id is cached again.
				if (node.ParentNodeId != 0) sql += ", ParentNodeId=" + node.ParentNodeId;
				if (node.Reputation != 0) sql += ", Reputation=" + node.Reputation;
				if (node.UpVotes >= 0) sql += ", Upvotes=" + node.UpVotes;
				if (node.UserLevel > 0) sql += ", UserLevel=" + node.UserLevel;
				if (node.Experience != 0) sql += ", Experience=" + node.Experience;
				if (node.WriteUpCount > 0) sql += ", WriteupCount=" + node.WriteUpCount;
				// Example: a node with NodeId 42, Title "x" and LastSeen left at DateTime.MinValue
				// updates Title but leaves the stored LastSeen as it was.
				if (node.LastSeen > DateTime.MinValue) sql += ", LastSeen='" + node.LastSeen.ToString() + "'";
				if (node.CreateTime > DateTime.MinValue) sql += ", CreateTime='" + node.CreateTime.ToString() + "'";
				if (!string.IsNullOrEmpty(node.DocText)) sql += ", Checksum='" + DataFormatter.GetChecksum(node.DocText).Replace("'", "''") + "'";
				// IsDeleted is always written, so re-caching a node clears the flag set by
				// MarkCachedNodeAsDeleted unless the node itself says it is deleted.
				sql += ", IsDeleted=" + DataFormatter.ConvertToInt32(node.IsDeleted);

				int rows = this.ExecuteNonQuery(sql + " WHERE NodeId=" + node.NodeId);

					// Zero affected rows means no cached row for this NodeId, and then a full
					// INSERT writes every field, including the ones the UPDATE filter would have
					// skipped.
					if (rows <= 0)
					{
						this.ExecuteNonQuery("INSERT INTO NodeCache (NodeId, Title, CreateTime, NodeType, AuthorId, Cools, Downvotes, Experience, ParentNodeId, Reputation, Upvotes, UserLevel, Checksum, DateModified, IsDeleted) VALUES (" + node.NodeId + ", '" + node.Title.Replace("'", "''") + "', '" + node.CreateTime.ToString().Replace("'", "''") + "', '" + node.NodeType.Replace("'", "''") + "', " + node.AuthorId + ", " + node.Cools + ", " + node.DownVotes + ", " + node.Experience + ", " + node.ParentNodeId + ", " + node.Reputation + ", " + node.UpVotes + ", " + node.UserLevel + ", '" + DataFormatter.GetChecksum(node.DocText).Replace("'", "''") + "', '" + DateTime.Now.ToString() + "', " + DataFormatter.ConvertToInt32(node.IsDeleted) + ")");
					}

					// A caller that already knows the cache id gets it back unchanged; otherwise
					// the id is looked up by NodeId after the write.
					if (node.NodeCacheId <= 0)
					{
						DataSet ds = this.ExecuteQuery("SELECT NodeCacheId FROM NodeCache WHERE NodeId=" + node.NodeId);
						if (ds.Tables[0].Rows.Count > 0) nodeCacheId = Convert.ToInt32(ds.Tables[0].Rows[0]["NodeCacheId"]);
					}
					else nodeCacheId = node.NodeCacheId;
				}
				catch (Exception ex)
				{
					this.client.LogError("Could not insert new NodeCache", 0, "", ex);
					nodeCacheId = -1;
				}

			return nodeCacheId;
		}

		/// <summary>
		/// Returns the user's setting with this name as a string, choosing among its text, numeric
		/// and date columns, or null when no row exists. A null name returns "0".
		/// </summary>
		public string GetConfigurationByName(string name, int userId)
		{
			if (name == null) return "0";

			DataSet ds = this.ExecuteQuery("SELECT TextValue,NumericValue,DateValue FROM Configuration WHERE UserId=" + userId + " AND Name='" + name.Trim().Replace("'", "''") + "'");
			if (ds.Tables[0].Rows.Count > 0)
			{
				string textValue = null;
				// decimal.MinValue and DateTime.MinValue mark a column that failed to convert, so
				// they can be told apart from a real stored value below.
				decimal numValue = decimal.MinValue;
				DateTime dtValue = DateTime.MinValue;

				try
				{
					textValue = ds.Tables[0].Rows[0]["TextValue"].ToString();
				}
				catch (Exception ex)
				{
					textValue = string.Empty;
				}

				try
				{
					numValue = DataFormatter.ConvertToDecimal(ds.Tables[0].Rows[0]["NumericValue"]);
				}
				catch (Exception ex)
				{
					numValue = decimal.MinValue;
				}

				try
				{
					dtValue = DataFormatter.ConvertToDateTime(ds.Tables[0].Rows[0]["DateValue"]);
				}
				catch (Exception ex)
				{
					dtValue = DateTime.MinValue;
				}

				// The first three checks return a column when it is the only one set; e.g.
				// TextValue "Dark" with NumericValue 0 and no date returns "Dark", and
				// NumericValue 15 with empty text and no date returns "15".
				if (!string.IsNullOrEmpty(textValue) && (numValue == 0 || numValue == decimal.MinValue) && dtValue == DateTime.MinValue) return textValue;
				if (numValue != 0 && numValue > decimal.MinValue && string.IsNullOrEmpty(textValue) && dtValue == DateTime.MinValue) return numValue.ToString(E2Client.CultureInfo);
				if (dtValue != DateTime.MinValue && string.IsNullOrEmpty(textValue) && (numValue == 0 || numValue == decimal.MinValue)) return dtValue.ToString(E2Client.CultureInfo);

				// When several columns are set, text wins over a non-zero number, and a number
				// wins over a date.
				if (!string.IsNullOrEmpty(textValue)) return textValue;
				if (numValue != 0 && numValue > decimal.MinValue) return numValue.ToString(E2Client.CultureInfo);
				if (dtValue != DateTime.MinValue) return dtValue.ToString(E2Client.CultureInfo);
				// A row with empty text, no date and a numeric value of 0 reaches this line and
				// returns "0"; only when the numeric conversion failed as well does the method
				// fall through to null.
				if (numValue > decimal.MinValue) return numValue.ToString(E2Client.CultureInfo);
			}

			return null;
		}

		/// <summary>
		/// Stores a setting for the user, picking the column by the runtime type of value: DateTime
		/// goes to DateValue, whole and floating numbers and bool to NumericValue, and strings and
		/// any other type to TextValue. A null name does nothing, and a null value is stored as an
		/// empty string.
		/// </summary>
		public void InsertConfiguration(string name, object value, int userId)
		{
			if (name == null) return;
			if (value == null) value = string.Empty;

			string sql;

			// The current value decides both whether to write at all and whether to INSERT or
			// UPDATE; a null or empty result from GetConfigurationByName leads to an INSERT.
			string configurationValueString = this.GetConfigurationByName(name, userId);

			// The comparison is between strings, so a new value is skipped only when its
			// ToString() equals the string GetConfigurationByName produced for the stored row.
			if (configurationValueString == value.ToString()) return;

			if (value is DateTime)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, DateValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', '" + DataFormatter.ConvertToDateTime(value).ToString(E2Client.CultureInfo).Replace("'", "''") + "')";
				else
					sql = "UPDATE Configuration SET DateValue='" + ((DateTime)value).ToString(E2Client.CultureInfo).Replace("'", "''") + "' WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is int || value is bool || value is byte)
			{
				// int, bool and byte all pass through ConvertToInt32, so a bool is stored as a
				// number like the boolean settings LoadConfigurations reads.
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, NumericValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', " + DataFormatter.ConvertToInt32(value) + ")";
				else
					sql = "UPDATE Configuration SET NumericValue=" + DataFormatter.ConvertToInt32(value) + " WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is long)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, NumericValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', " + Convert.ToInt64(value, E2Client.CultureInfo) + ")";
				else
					sql = "UPDATE Configuration SET NumericValue=" + Convert.ToInt64(value, E2Client.CultureInfo) + " WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is float)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, NumericValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', " + DataFormatter.ConvertToSingle(value).ToString(E2Client.CultureInfo) + ")";
				else
					sql = "UPDATE Configuration SET NumericValue=" + DataFormatter.ConvertToSingle(value).ToString(E2Client.CultureInfo) + " WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is double)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, NumericValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', " + DataFormatter.ConvertToDouble(value).ToString(E2Client.CultureInfo) + ")";
				else
					sql = "UPDATE Configuration SET NumericValue=" + DataFormatter.ConvertToDouble(value).ToString(E2Client.CultureInfo) + " WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is decimal)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, NumericValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', " + DataFormatter.ConvertToDecimal(value).ToString(E2Client.CultureInfo) + ")";
				else
					sql = "UPDATE Configuration SET NumericValue=" + DataFormatter.ConvertToDecimal(value).ToString(E2Client.CultureInfo) + " WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else if (value is string)
			{
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, TextValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', '" + value.ToString().Replace("'", "''") + "')";
				else
					sql = "UPDATE Configuration SET TextValue='" + value.ToString().Replace("'", "''") + "' WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;
			}
			else
			{
				// Values of any other type are stored as text through ToString(), and the case is
				// logged as an error with an ArgumentException before the statement is still
				// executed.
				if (string.IsNullOrEmpty(configurationValueString))
					sql = "INSERT INTO Configuration (UserId, Name, TextValue) VALUES (" + userId + ", '" + name.Trim().Replace("'", "''") + "', '" + value.ToString().Replace("'", "''") + "')";
				else
					sql = "UPDATE Configuration SET TextValue='" + value.ToString().Replace("'", "''") + "' WHERE Name='" + name.Trim().Replace("'", "''") + "' AND UserId=" + userId;

				this.client.LogError("Invalid configuration Data Type: " + value.GetType().ToString() + " = " + value.ToString() + " (ADDED AS string)", 0, name, new ArgumentException("Invalid data type"));
			}

			// Only one of the statements built above is run, and its failure is logged by
			// ExecuteNonQuery rather than reported to the caller.
			this.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// Adds a node to the named favorite folder of the current user and returns the favorite
		/// id, or -1 for a null title or type, for failures of the folder or cache step and for
		/// errors. An existing favorite of the same node in the same folder returns its id without
		/// writing anything.
		/// </summary>
		public int InsertFavorite(string folderName, int nodeId, string title, string type)
		{
			if (folderName == null) folderName = string.Empty;
			if (title == null) return -1;
			if (type == null) return -1;

			// Both "Favorites" and "Uncategorized" map to the empty folder name, which is the
			// folder GetFavoriteFolders shows as "Uncategorized".
			if (DataFormatter.IsEqual(folderName.Trim(), "favorites") || DataFormatter.IsEqual(folderName.Trim(), "uncategorized")) folderName = string.Empty;

			int favoriteId = -1;

			try
			{
				//create favorite folder first (so we have a favoriteFolderId!)
				int favoriteFolderId = this.InsertFavoriteFolder(folderName);

				if (favoriteFolderId == -1) return -1;

				//first check if this favorite is already in the database
				DataSet ds = this.ExecuteQuery("SELECT Favorite.FavoriteId FROM Favorite,FavoriteFolder,NodeCache WHERE Favorite.NodeCacheId=NodeCache.NodeCacheId AND Favorite.FavoriteFolderId=FavoriteFolder.FavoriteFolderId AND FavoriteFolder.FavoriteFolderId=" + favoriteFolderId + " AND NodeCache.NodeId=" + nodeId + " AND Favorite.UserId=" + this.client.User.UserId);
				// The duplicate check matches on NodeId through NodeCache, so the same node can
				// still be saved in a different folder.
				if (ds.Tables[0].Rows.Count > 0) favoriteId = Convert.ToInt32(ds.Tables[0].Rows[0]["FavoriteId"]);
				else
				{
					//collect info from cached node
					CachedNode cachedNode = new CachedNode();
					cachedNode.NodeId = nodeId;
					cachedNode.NodeType = type;
					cachedNode.Title = title;
					// Only NodeId, NodeType and Title are filled, so InsertCachedNode's UPDATE
					// leaves any richer data already cached for this node untouched.
					int nodeCacheId = this.InsertCachedNode(cachedNode);

					if (nodeCacheId == -1) return -1;

					//we dont have this node as favorite yet
					this.ExecuteNonQuery("INSERT INTO Favorite (UserId, NodeCacheId, FavoriteFolderId) VALUES (" + this.client.User.UserId + ", " + nodeCacheId + ", " + favoriteFolderId + ")");
					// The new id is read back by user, cache id and folder, the same three values
					// just inserted.
					ds = this.ExecuteQuery("SELECT FavoriteId FROM Favorite WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId + " AND FavoriteFolderId=" + favoriteFolderId);
					if (ds.Tables[0].Rows.Count > 0) favoriteId = Convert.ToInt32(ds.Tables[0].Rows[0]["FavoriteId"]);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not create new user", 0, "", ex);
				favoriteId = -1;
			}

			return favoriteId;
		}

		/// <summary>
		/// Records that a cached user cooled a cached write-up, for the current user, once per pair
		/// of cache ids; a pair already present is left alone.
		/// </summary>
		public void InsertCoolReceived(int cooledByNodeCacheId, int writeupNodeCacheId)
		{
			DataSet ds = this.ExecuteQuery("SELECT CoolId FROM CoolReceived WHERE CooledByNodeCacheId=" + cooledByNodeCacheId + " AND WriteupNodeCacheId=" + writeupNodeCacheId);
			if (ds.Tables[0].Rows.Count == 0)
			{
				//cool could not be found in database
				this.ExecuteNonQuery("INSERT INTO CoolReceived (UserId, CooledByNodeCacheId, WriteupNodeCacheId) VALUES (" + this.client.User.UserId + ", " + cooledByNodeCacheId + ", " + writeupNodeCacheId + ")");
			}
		}

		/// <summary>
		/// Records a cool by the current user on a node, creating a bare cache row when the node is
		/// unknown, and returns the CoolSpent id or -1. Calling again for the same node only
		/// updates its IsSubmitted flag.
		/// </summary>
		public int InsertCool(int nodeId, bool isSubmitted)
		{
			int coolId = -1;

			try
			{
				//make sure this node exists!
				CachedNode node = this.GetNodeFromCache(nodeId, true);
				int nodeCacheId = node.NodeCacheId;
				// GetNodeFromCache returns -1 when it has only now inserted the row, so it is read again.
				if (nodeCacheId == -1) nodeCacheId = this.GetNodeFromCache(nodeId, false).NodeCacheId;

				if (nodeCacheId == -1) return -1;

				//SocialDB: check if this node was already cool
				DataSet ds = this.ExecuteQuery("SELECT CoolId FROM CoolSpent WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
				if (ds.Tables[0].Rows.Count > 0)
				{
					//cool already exists!
					coolId = Convert.ToInt32(ds.Tables[0].Rows[0]["CoolId"]);
					// An existing cool keeps its id and only its IsSubmitted flag changes, so
					// marking cached cools as sent goes through this branch.
					this.ExecuteNonQuery("UPDATE CoolSpent SET IsSubmitted=" + DataFormatter.ConvertToInt32(isSubmitted) + " WHERE CoolId=" + coolId);
				}
				else
				{
					//doesnt exist!
					int intSubmitted = 0;
					if (isSubmitted) intSubmitted = 1;
					this.ExecuteNonQuery("INSERT INTO CoolSpent (UserId, NodeCacheId, IsSubmitted) VALUES (" + this.client.User.UserId + ", " + nodeCacheId + ", " + intSubmitted + ")");
					ds = this.ExecuteQuery("SELECT CoolId FROM CoolSpent WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
					if (ds.Tables[0].Rows.Count > 0) coolId = Convert.ToInt32(ds.Tables[0].Rows[0]["CoolId"]);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not insert cool", 0, "", ex);
				coolId = -1;
			}

			return coolId;
		}

		/// <summary>
		/// Records the current user's vote on a node and returns the Vote id, or -1 for a vote of
		/// 0, a failed cache lookup or an error. Any positive value is stored as 1 and any negative
		/// value as -1.
		/// </summary>
		public int InsertVote(int nodeId, int vote, bool isSubmitted, string msg)
		{
			if (msg == null) msg = string.Empty;
			if (vote == 0) return -1;
			// Example: a vote of 5 is stored as 1, and a vote of -3 as -1.
			if (vote > 0) vote = 1;
			else if (vote < 0) vote = -1;

			int voteId = -1;

			try
			{
				//make sure this node exists!
				CachedNode node = this.GetNodeFromCache(nodeId, true);
				int nodeCacheId = node.NodeCacheId;
				// GetNodeFromCache returns -1 when it has only now inserted the row, so it is read again.
				if (nodeCacheId == -1) nodeCacheId = this.GetNodeFromCache(nodeId, false).NodeCacheId;

				if (nodeCacheId == -1) return -1;

				//SocialDB: check if this node was already voted on
				DataSet ds = this.ExecuteQuery("SELECT VoteId FROM Vote WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
				if (ds.Tables[0].Rows.Count > 0)
				{
					//vote already exists!
					voteId = Convert.ToInt32(ds.Tables[0].Rows[0]["VoteId"]);
					// For a node already voted on, only IsSubmitted changes; the stored Cast and
					// Msg stay as first written, even if vote and msg differ now.
					this.ExecuteNonQuery("UPDATE Vote SET IsSubmitted=" + DataFormatter.ConvertToInt32(isSubmitted) + " WHERE VoteId=" + voteId);
				}
				else
				{
					int intSubmitted = 0;
					if (isSubmitted) intSubmitted = 1;
					this.ExecuteNonQuery("INSERT INTO Vote (UserId, NodeCacheId, Cast, Msg, IsSubmitted) VALUES (" + this.client.User.UserId + ", " + nodeCacheId + ", " + vote + ", '" + msg.Replace("'", "''") + "', " + intSubmitted + ")");
					ds = this.ExecuteQuery("SELECT VoteId FROM Vote WHERE UserId=" + this.client.User.UserId + " AND NodeCacheId=" + nodeCacheId);
					if (ds.Tables[0].Rows.Count > 0) voteId = Convert.ToInt32(ds.Tables[0].Rows[0]["VoteId"]);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not insert vote", 0, "", ex);
				voteId = -1;
			}

			return voteId;
		}

		/// <summary>
		/// Caches the sender as a user node and stores the message, returning the new MsgId or -1
		/// when from or msg is null, caching fails or an error occurs.
		/// </summary>
		public int InsertMsg(DateTime msgTime, string from, int fromNodeId, string msg, bool isPrivate)
		{
			if (from == null) return -1;
			if (msg == null) return -1;

			int msgId = -1;

			try
			{
				//insert cache of node first
				CachedNode cachedNode = new CachedNode();
				cachedNode.AuthorId = fromNodeId;
				cachedNode.NodeId = fromNodeId;
				cachedNode.NodeType = "user";
				cachedNode.Title = from;
				int nodeCacheId = this.InsertCachedNode(cachedNode);

				if (nodeCacheId == -1) return -1;

				//insert it!
				this.ExecuteNonQuery("INSERT INTO Msg (MsgTime, FromNodeCacheId, Msg, IsPrivate) VALUES ('" + DataFormatter.ConvertDateTimeToInt64(msgTime) + "', " + nodeCacheId + ", '" + msg.Replace("'", "''") + "', " + DataFormatter.ConvertToInt32(isPrivate) + ")");
				// The id is read back by sender, time and text; if two identical messages share
				// that time, the first matching row's id is returned.
				DataSet ds = this.ExecuteQuery("SELECT MsgId FROM Msg WHERE FromNodeCacheId=" + nodeCacheId + " AND MsgTime='" + DataFormatter.ConvertDateTimeToInt64(msgTime) + "' AND Msg='" + msg.Replace("'", "''") + "'");
				if (ds.Tables[0].Rows.Count > 0) msgId = Convert.ToInt32(ds.Tables[0].Rows[0]["MsgId"]);
			}

			catch (Exception ex)
			{
				this.client.LogError("Could not create new user", 0, "", ex);
				msgId = -1;
			}

			return msgId;
		}

		/// <summary>
		/// Returns cached nodes with exactly this title and type, ordered by NodeId, carrying only
		/// NodeId, Title and NodeType. A null title gives an empty list and a null type searches
		/// for "e2node".
		/// </summary>
		public ArrayList GetNodesFromCache(string title, string nodeType)
		{
			ArrayList nodes = new ArrayList();

			if (title == null) return nodes;
			if (nodeType == null) nodeType = "e2node";

			CachedNode node = null;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT NodeId, Title, NodeType FROM NodeCache WHERE Title='" + title.Replace("'", "''") + "' AND NodeType='" + nodeType.Replace("'", "''") + "' ORDER BY NodeId");
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					node = new CachedNode();
					node.NodeId = DataFormatter.ConvertToInt32(dr["NodeId"]);
					node.Title = dr["Title"].ToString();
					node.NodeType = dr["NodeType"].ToString();
					nodes.Add(node);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve NodeCache", 0, "", ex);
			}

			return nodes;
		}

		/// <summary>
		/// Converts every row of the first table with GetCachedNodeFromDataRow, keeping the query's
		/// row order.
		/// </summary>
		private ArrayList GetCachedNodesFromDataSet(DataSet ds)
		{
			ArrayList nodes = new ArrayList();
			foreach (DataRow row in ds.Tables[0].Rows) nodes.Add(GetCachedNodeFromDataRow(row));

			return nodes;
		}

		/// <summary>
		/// Builds a CachedNode from a row, giving each numeric and date field a default when its
		/// column is missing or fails to convert, so it works with the differing column lists of
		/// the queries in this class. NodeType, Title and DateModified are read without that
		/// protection, so every query fed here has to return those three columns.
		/// </summary>
		private static CachedNode GetCachedNodeFromDataRow(DataRow row)
		{
			CachedNode node = new CachedNode();

			try
			{
				node.AuthorId = DataFormatter.ConvertToInt32(row["AuthorId"]);
			}
			catch (Exception ex)
			{
				node.AuthorId = 0;
			}

			try
			{
				node.Cools = DataFormatter.ConvertToInt32(row["Cools"]);
			}
			catch (Exception ex)
			{
				node.Cools = 0;
			}

			try
			{
				node.CreateTime = DataFormatter.ConvertToDateTime(row["CreateTime"]);
			}
			catch (Exception ex)
			{
				node.CreateTime = DateTime.MinValue;
			}

			// Document text is never stored in NodeCache, so nodes built from rows always have an
			// empty DocText.
			node.DocText = string.Empty;

			try
			{
				node.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
			}
			catch (Exception ex)
			{
				node.DownVotes = 0;
			}

			try
			{
				node.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
			}
			catch (Exception ex)
			{
				node.Experience = 0;
			}

			try
			{
				node.LastSeen = DataFormatter.ConvertToDateTime(row["LastSeen"]);
			}
			catch (Exception ex)
			{
				node.LastSeen = DateTime.MinValue;
			}

			try
			{
				node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"]);
			}
			catch (Exception ex)
			{
				node.NodeCacheId = 0;
			}

			try
			{
				node.NodeId = DataFormatter.ConvertToInt32(row["NodeId"]);
			}
			catch (Exception ex)
			{
				node.NodeId = 0;
			}
					
			node.NodeType = row["NodeType"].ToString();

			try
			{
				node.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
			}
			catch (Exception ex)
			{
				node.ParentNodeId = 0;
			}

			try
			{
				node.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
			}
			catch (Exception ex)
			{
				node.Reputation = 0;
			}

			node.Title = row["Title"].ToString();

			try
			{
				node.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
			}
			catch (Exception ex)
			{
				node.UpVotes = 0;
			}

			try
			{
				node.UserLevel = DataFormatter.ConvertToInt32(row["UserLevel"]);
			}
			catch (Exception ex)
			{
				node.UserLevel = 0;
			}

			try
			{
				node.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);
			}
			catch (Exception ex)
			{
				node.WriteUpCount = 0;
			}

			try
			{
				node.IsDeleted = DataFormatter.ConvertToBoolean(row["IsDeleted"]);
			}
			catch (Exception ex)
			{
				node.IsDeleted = false;
			}

			try
			{
				// None of the queries in this class list ContentLength by name, so for them this
				// falls back to 0; a SELECT * still picks up the column if the table has one.
				node.ContentLength = Convert.ToInt32(row["ContentLength"]);
			}
			catch
			{
				node.ContentLength = 0;
			}

			node.DateModified = Convert.ToDateTime(row["DateModified"]);

			return node;
		}

		/// <summary>
		/// Returns the cached nodes to submit as statistics according to the user's participation
		/// setting: none when declining or undecided, every node changed since its last submission
		/// for full participation, and only voted nodes among those for minimal participation.
		/// </summary>
		public ArrayList GetNodeStatisticsToSubmit()
		{
			ArrayList nodes = new ArrayList();
			string sql = null;

			if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.DoNotParticipate || this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.Undecided)
			{
				return nodes;
			}
			else
			{
				if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipation || this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipationPlusCrawl)
				{
					// A node qualifies when it was never submitted or was modified at or after its
					// last submission; the newest changes come first.
					sql = "SELECT * FROM NodeCache WHERE DateModified>=DateSubmitted OR DateSubmitted IS NULL ORDER BY DateModified DESC,Upvotes DESC,Downvotes DESC";
				}
				else if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.MinimalParticipation)
				{
					//only submit nodes that have at least 1 upvote or 1 downvote
					sql = "SELECT * FROM NodeCache WHERE (DateModified>=DateSubmitted OR DateSubmitted IS NULL) AND (Upvotes>0 OR Downvotes>0) ORDER BY DateModified DESC,Upvotes DESC,Downvotes DESC";
				}
			}

			DataSet ds = this.ExecuteQuery(sql);
			return this.GetCachedNodesFromDataSet(ds);
		}

		/// <summary>
		/// Stamps the nodes chosen by GetNodeStatisticsToSubmit with cutoffDate as their submission
		/// time, using the same participation branches so the two methods select the same set.
		/// </summary>
		public void SetSubmitDateForSubmittedNodes(DateTime cutoffDate)
		{
			string sql = null;
			if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.DoNotParticipate || this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.Undecided)
			{
			}
			else
			{
				if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipation || this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.FullParticipationPlusCrawl)
				{
					// Access date literals are delimited by '#' and read in US order, so they are
					// written in the invariant culture.
					sql = "UPDATE NodeCache SET DateSubmitted=#" + cutoffDate.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "# WHERE (DateModified>DateSubmitted OR DateSubmitted IS NULL)";
				}
				else if (this.client.Configurations.NodeStatisticsParticipation == E2Client.NodeStatisticsParticipation.MinimalParticipation)
				{
					//only submit nodes that have at least 1 upvote or 1 downvote
					sql = "UPDATE NodeCache SET DateSubmitted=#" + cutoffDate.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "# WHERE (DateModified>DateSubmitted OR DateSubmitted IS NULL) AND (Upvotes>0 OR Downvotes>0)";
				}

				// The update filter uses a strict DateModified>DateSubmitted, whereas the
				// selection above uses >=, so a node whose DateModified equals its DateSubmitted
				// is selected again next time but not re-stamped.
				this.ExecuteNonQuery(sql);
			}
		}

		/// <summary>
		/// Returns the messages whose sender's cache row belongs to the current user's User row.
		/// </summary>
		public ArrayList GetMySentMessages()
		{
			DataSet ds = this.ExecuteQuery("SELECT Msg.* FROM Msg,User WHERE Msg.FromNodeCacheId=User.NodeCacheId AND User.UserId=" + this.client.User.UserId);
			return GetSavedMessagesFromDataSet(ds);
		}

		private static ArrayList GetSavedMessagesFromDataSet(DataSet ds)
		{
			ArrayList nodes = new ArrayList();
			foreach (DataRow row in ds.Tables[0].Rows) nodes.Add(GetSavedMessageFromDataRow(row));

			return nodes;
		}

		/// <summary>
		/// MsgTime is stored in Int64 form and converted back to a DateTime here.
		/// </summary>
		private static SavedMessage GetSavedMessageFromDataRow(DataRow row)
		{
			SavedMessage message = new SavedMessage();

			message.DateSent = DataFormatter.ConvertInt64ToDateTime(Convert.ToInt64(row["MsgTime"]));
			message.IsPrivate = DataFormatter.ConvertToBoolean(row["IsPrivate"]);
			message.Message = row["Msg"].ToString();
			message.MessageId = DataFormatter.ConvertToInt32(row["MsgId"]);

			return message;
		}

		/// <summary>
		/// Returns all of the current user's votes, submitted or not, with the write-up's counts
		/// and its author's name. sortOrder chooses the leading sort key: "reputation", "cast" or
		/// "author"; any other value, including null, sorts by write-up title.
		/// </summary>
		public ArrayList GetMySubmittedVotes(string sortOrder)
		{
			string sortStr = "Writeup.Title,Writeup.Reputation,Writeup.Upvotes,Writeup.DownVotes DESC,Author.Title,Vote.Cast";

			if (DataFormatter.IsEqual(sortOrder, "reputation")) sortStr = "Writeup.Reputation,Writeup.Upvotes,Writeup.DownVotes DESC,Writeup.Title,Author.Title,Vote.Cast";
			else if (DataFormatter.IsEqual(sortOrder, "cast")) sortStr = "Vote.Cast,Writeup.Title,Writeup.Reputation,Writeup.Upvotes,Writeup.DownVotes DESC,Author.Title";
			else if (DataFormatter.IsEqual(sortOrder, "author")) sortStr = "Author.Title,Writeup.Title,Writeup.Reputation,Writeup.Upvotes,Writeup.DownVotes DESC,Vote.Cast";

			// The author is found by joining NodeCache a second time on
			// Writeup.AuthorId=Author.NodeId; as an inner join it drops votes whose write-up
			// author is not cached.
			DataSet ds = this.ExecuteQuery("SELECT Vote.*,Writeup.ParentNodeId,Writeup.NodeId,Writeup.Title,Writeup.Reputation,Writeup.Upvotes,Writeup.DownVotes,Writeup.DateModified,Author.Title AS AuthorName,Author.NodeId AS AuthorNodeId FROM Vote,NodeCache Writeup,NodeCache Author WHERE Vote.NodeCacheId=Writeup.NodeCacheId AND Writeup.AuthorId=Author.NodeId AND Vote.UserId=" + this.client.User.UserId + " ORDER BY " + sortStr);
			return GetSavedVotesFromDataSet(ds);
		}

		private static ArrayList GetSavedVotesFromDataSet(DataSet ds)
		{
			ArrayList nodes = new ArrayList();
			foreach (DataRow row in ds.Tables[0].Rows) nodes.Add(GetSavedVoteFromDataRow(row));

			return nodes;
		}

		/// <summary>
		/// Maps one vote row; AuthorName and AuthorNodeId are the aliases the query above gives to
		/// the author's title and node id.
		/// </summary>
		private static SavedVote GetSavedVoteFromDataRow(DataRow row)
		{
			SavedVote vote = new SavedVote();
			vote.Author = row["AuthorName"].ToString();
			vote.AuthorId = DataFormatter.ConvertToInt32(row["AuthorNodeId"]);
			vote.Cast = DataFormatter.ConvertToInt32(row["Cast"]);
			vote.DateModified = DataFormatter.ConvertToDateTime(row["DateModified"]);
			vote.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
			vote.IsSubmitted = DataFormatter.ConvertToBoolean(row["IsSubmitted"]);
			vote.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
			vote.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
			vote.Title = row["Title"].ToString();
			vote.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
			vote.WriteUpNodeId = DataFormatter.ConvertToInt32(row["NodeId"]);

			return vote;
		}

		/// <summary>
		/// Returns the given author's write-ups as tracked by userId, one entry per NodeId, with
		/// counts from the newest snapshot taken at or before date and identity fields from
		/// NodeCache.
		/// </summary>
		public ArrayList GetMyTrackedWriteUpsByDate(DateTime date, int authorId, int userId)
		{
			long trackedDate = DataFormatter.ConvertDateTimeToInt64(date);

			// Snapshots are sorted newest first so the de-duplication loop below keeps the latest
			// one per node.
			string sql = "SELECT NodeCache.NodeCacheId,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.DateModified,TrackedNode.Cools,NodeCache.CreateTime,TrackedNode.DownVotes,TrackedNode.Experience,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,TrackedNode.Reputation,NodeCache.Title,TrackedNode.Upvotes,TrackedNode.UserLevel,TrackedNode.WriteUpCount,NodeCache.IsDeleted FROM TrackedNode,NodeCache WHERE TrackedNode.NodeCacheId=NodeCache.NodeCacheId AND NodeCache.AuthorId=" + authorId + " AND TrackedNode.UserId=" + userId + " AND TrackedNode.TrackedDate<='" + trackedDate + "' AND NodeCache.NodeType='writeup' ORDER BY TrackedDate DESC,NodeCache.NodeId";
			DataSet ds = this.ExecuteQuery(sql);
			ArrayList original = this.GetCachedNodesFromDataSet(ds);
			ArrayList singleNodes = new ArrayList();

			bool isPresent;
			CachedNode node;

			// Keeps only the first, newest, row per NodeId from the descending query.
			while (original.Count > 0)
			{
				node = (CachedNode)original[0];

				isPresent = false;
				foreach (CachedNode n in singleNodes)
				{
					if (n.NodeId == node.NodeId)
					{
						isPresent = true;
						break;
					}
				}

				if (!isPresent)
				{
					singleNodes.Add(node);
				}

				original.RemoveAt(0);
			}

			return singleNodes;
		}

		/// <summary>
		/// Returns the cached node with this NodeId, or a node with NodeCacheId and NodeId of -1
		/// when it is not cached or the query fails. With insertUnknownNodes true a bare row is
		/// inserted for an unknown node, but the returned node still carries -1, which is why
		/// InsertCool and InsertVote look it up a second time.
		/// </summary>
		public CachedNode GetNodeFromCache(int nodeId, bool insertUnknownNodes)
		{
			CachedNode node = new CachedNode();
			node.NodeCacheId = -1;
			node.NodeId = -1;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT * FROM NodeCache WHERE NodeId=" + nodeId);
				if (ds.Tables[0].Rows.Count > 0)
				{
					DataRow row = ds.Tables[0].Rows[0];

					node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"].ToString());
					node.NodeId = nodeId;
					node.Title = row["Title"].ToString();
					node.NodeType = row["NodeType"].ToString();
					node.AuthorId = DataFormatter.ConvertToInt32(row["AuthorId"]);
					// DocText receives the stored checksum rather than document text, since
					// NodeCache keeps no text.
					node.DocText = row["Checksum"].ToString();
					node.Cools = DataFormatter.ConvertToInt32(row["Cools"]);
					node.CreateTime = DataFormatter.ConvertToDateTime(row["CreateTime"]);
					node.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
					node.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
					node.LastSeen = DataFormatter.ConvertToDateTime(row["LastSeen"]);
					node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"]);
					node.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
					node.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
					node.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
					node.UserLevel = DataFormatter.ConvertToInt32(row["UserLevel"]);
					node.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);
				}
				else
				{
					// The unknown node is cached with only its NodeId set, and this insert happens
					// whenever the row is missing, whatever the value of insertUnknownNodes.
					CachedNode n = new CachedNode();
					n.NodeId = nodeId;
					this.InsertCachedNode(n);
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve NodeCache", 0, "", ex);
			}

			return node;
		}

		/// <summary>
		/// Returns the decrypted stored password for the name, but only when RememberPassword is 1;
		/// otherwise, and on errors, the result is an empty string.
		/// </summary>
		public string GetPassword(string userName)
		{
			if (userName == null) return string.Empty;

			string pw = string.Empty;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT [User].Password FROM [User],NodeCache WHERE [User].NodeCacheId=NodeCache.NodeCacheId AND NodeCache.Title='" + userName.Replace("'", "''") + "' AND [User].RememberPassword=1");
				if (ds.Tables[0].Rows.Count > 0)
				{
					pw = DataFormatter.Decrypt(ds.Tables[0].Rows[0]["Password"].ToString(), userName.ToUpper(E2Client.CultureInfo) + userName.ToLower(E2Client.CultureInfo));
				}
			}
			catch (Exception ex)
			{
				this.client.LogError("Could not retrieve password for " + userName, 0, "", ex);
			}

			return pw;
		}

		/// <summary>
		/// Collects up to 25 cached node ids authored by E2Client.CreatorNodeId, lowest reputation
		/// first, plus the node id the client reports for "E2 Explorer". A CreatorNodeId of -1
		/// gives an empty list.
		/// </summary>
		public ArrayList GetAuthorsNodeIds()
		{
			ArrayList ids = new ArrayList();

			int authorId = E2Client.CreatorNodeId;

			if (authorId == -1) return ids;

			try
			{
				DataSet ds = this.ExecuteQuery("SELECT TOP 25 NodeId FROM NodeCache WHERE AuthorId=" + authorId + " ORDER BY Reputation");
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					ids.Add(DataFormatter.ConvertToInt32(row["NodeId"].ToString()));
				}
				// The extra id comes from the client rather than the cache and is appended after
				// the cached ones.
				ids.Add(this.client.GetNodeId("E2 Explorer", "", true));
			}
			catch (Exception ex)
			{
				this.client.LogError("", 0, "", ex);
			}

			return ids;

		}

		/// <summary>
		/// Deletes every TrackedNode snapshot of the current user for the node with this NodeId,
		/// found through GetTrackedNodes as of now; a node with no snapshot is left alone.
		/// </summary>
		public void DeleteTrackedNodes(int nodeId)
		{
			ArrayList nodes = this.GetTrackedNodes(DateTime.Now);
			foreach (CachedNode node in nodes)
			{
				if (node.NodeId == nodeId)
				{
					this.ExecuteNonQuery("DELETE FROM TrackedNode WHERE NodeCacheId=" + node.NodeCacheId + " AND UserId=" + this.client.User.UserId);
					break;
				}
			}
		}

		/// <summary>
		/// Deletes the current user's folder whose displayed name matches folderName, removing its
		/// Favorite rows before the folder row itself; with no match nothing is deleted.
		/// </summary>
		public void DeleteFavoritesFolder(string folderName)
		{
			ArrayList folders = this.GetFavoriteFolders();
			foreach (FavoriteFolder folder in folders)
			{
				if (DataFormatter.IsEqual(folder.Name, folderName))
				{
					if (!string.IsNullOrEmpty(folderName) || !DataFormatter.IsEqual(folderName, "uncategorized")) this.ExecuteNonQuery("DELETE FROM Favorite WHERE FavoriteFolderId=" + folder.FavoriteFolderId);
					this.ExecuteNonQuery("DELETE FROM FavoriteFolder WHERE FavoriteFolderId=" + folder.FavoriteFolderId);
					break;
				}
			}
		}

		/// <summary>
		/// Removes one favorite from a folder, identified by the text the list shows for it. An
		/// empty or null folder name means the "Uncategorized" folder, which is how the empty-named
		/// folder is displayed.
		/// </summary>
		public void DeleteFavorite(string folderName, string nodeName)
		{
			if (string.IsNullOrEmpty(folderName)) folderName = "Uncategorized";

			ArrayList folders = this.GetFavoriteFolders();
			int favoriteNodeId = 0;
			foreach (FavoriteFolder folder in folders)
			{
				if (DataFormatter.IsEqual(folder.Name, folderName))
				{
					foreach (FavoriteNode node in folder.Nodes)
					{
						// nodeName has to match the displayed form "Title (NodeId)", e.g. "Tea
						// (1234)" for a node titled "Tea" with id 1234.
						if (DataFormatter.IsEqual(node.Title + " (" + node.NodeId + ")", nodeName))
						{
							favoriteNodeId = node.FavoriteNodeId;
							break;
						}
					}

					break;
				}
			}

			if (favoriteNodeId > 0) this.ExecuteNonQuery("DELETE FROM Favorite WHERE FavoriteId=" + favoriteNodeId);
		}
		/// <summary>
		/// Inserts a bare e2node cache row for each parent node of the author's cached write-ups
		/// that is not cached yet, so later joins on ParentNodeId have a row to find.
		/// </summary>
		public void InsertMissingE2NodesOfUserWriteups(int authorId)
		{
			// The LEFT JOIN keeps write-ups whose parent is missing from the cache; for those
			// ParentNodeCacheId is empty, and DISTINCT limits the result to one row per parent.
			DataSet ds = this.ExecuteQuery("SELECT DISTINCT Writeup.ParentNodeId,Parent.NodeCacheId AS ParentNodeCacheId FROM NodeCache Writeup LEFT JOIN NodeCache Parent ON Writeup.ParentNodeId=Parent.NodeId WHERE Writeup.AuthorId=" + authorId + " AND Writeup.NodeType='writeup'");
			int nodeId;
			int nodeCacheId;
			CachedNode n;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				nodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
				nodeCacheId = DataFormatter.ConvertToInt32(row["ParentNodeCacheId"]);
				// A parent cache id of 0 or less is taken as not cached, and the placeholder
				// carries only the parent's NodeId and the type "e2node".
				if (nodeCacheId <= 0)
				{
					//node does not yet exist
					n = new CachedNode();
					n.NodeId = nodeId;
					n.NodeType = "e2node";
					this.InsertCachedNode(n);
				}
			}
		}

		/// <summary>
		/// Same as InsertMissingE2NodesOfUserWriteups, but for the parents of write-ups the user
		/// has voted on, reached through the Vote table.
		/// </summary>
		public void InsertMissingE2NodesOfVotedWriteups(int userId)
		{
			DataSet ds = this.ExecuteQuery("SELECT DISTINCT Writeup.ParentNodeId,Parent.NodeCacheId AS ParentNodeCacheId FROM (NodeCache Writeup INNER JOIN Vote ON Writeup.NodeCacheId=Vote.NodeCacheId) LEFT JOIN NodeCache Parent ON Writeup.ParentNodeId=Parent.NodeId WHERE Vote.UserId=" + userId);
			int nodeId;
			int nodeCacheId;
			CachedNode n;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				nodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
				nodeCacheId = DataFormatter.ConvertToInt32(row["ParentNodeCacheId"]);
				if (nodeCacheId <= 0)
				{
					//node does not yet exist
					n = new CachedNode();
					n.NodeId = nodeId;
					n.NodeType = "e2node";
					this.InsertCachedNode(n);
				}
			}
		}

		/// <summary>
		/// Same again, for the parents of write-ups the user has cooled, reached through the
		/// CoolSpent table.
		/// </summary>
		public void InsertMissingE2NodesOfCooledWriteups(int userId)
		{
			DataSet ds = this.ExecuteQuery("SELECT DISTINCT Writeup.ParentNodeId,Parent.NodeCacheId AS ParentNodeCacheId FROM (NodeCache Writeup INNER JOIN CoolSpent ON Writeup.NodeCacheId=CoolSpent.NodeCacheId) LEFT JOIN NodeCache Parent ON Writeup.ParentNodeId=Parent.NodeId WHERE CoolSpent.UserId=" + userId);
			int nodeId;
			int nodeCacheId;
			CachedNode n;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				nodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
				nodeCacheId = DataFormatter.ConvertToInt32(row["ParentNodeCacheId"]);
				if (nodeCacheId <= 0)
				{
					//node does not yet exist
					n = new CachedNode();
					n.NodeId = nodeId;
					n.NodeType = "e2node";
					this.InsertCachedNode(n);
				}
			}
		}

		/// <summary>
		/// Returns up to count cached nodes, in NodeId order starting at startAt, that need
		/// refetching: missing title or type, a negative parent id such as the -1 from
		/// MarkNodeAsBlank, no author, a write-up without parent, or a voted e2node not modified
		/// for over a month.
		/// </summary>
		public ArrayList GetBlankNodes(int count, int startAt)
		{
			// A negative count is turned positive and zero becomes 1; e.g. -25 gives 25 and 0
			// gives 1.
			if (count < 1) count = Math.Abs(count);
			if (count < 1) count = 1;

			//we want to query for 25 or 100 nodes at a time, starting from the bottom! All nodes that have empty Title or NodeType or ParentNodeId/AuthorId fields
			DataSet ds = this.ExecuteQuery("SELECT TOP " + count + " NodeCache.NodeCacheId,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.Cools,NodeCache.CreateTime,NodeCache.DownVotes,NodeCache.Experience,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,NodeCache.Reputation,NodeCache.Title,NodeCache.Upvotes,NodeCache.UserLevel,NodeCache.WriteUpCount,NodeCache.DateModified,NodeCache.IsDeleted FROM NodeCache WHERE (Title='' OR NodeType='' OR ParentNodeId<0 OR (DateModified<#" + DateTime.Now.AddMonths(-1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "# AND (Upvotes>0 OR Downvotes>0) AND NodeType='e2node') OR AuthorId<=0 OR (NodeType='writeup' AND ParentNodeId=0)) AND NodeId>=" + startAt + " ORDER BY NodeId");
			return this.GetCachedNodesFromDataSet(ds);
		}

		/// <summary>
		/// Returns the cached nodes the user has cooled and whose cool is marked submitted, sorted
		/// by title.
		/// </summary>
		public ArrayList GetCoolsSpent(int userId)
		{
			DataSet ds = this.ExecuteQuery("SELECT NodeCache.NodeCacheId,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.Cools,NodeCache.CreateTime,NodeCache.DownVotes,NodeCache.Experience,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,NodeCache.Reputation,NodeCache.Title,NodeCache.Upvotes,NodeCache.UserLevel,NodeCache.WriteUpCount,NodeCache.IsDeleted,NodeCache.DateModified FROM CoolSpent,NodeCache WHERE CoolSpent.NodeCacheId=NodeCache.NodeCacheId AND CoolSpent.UserId=" + userId + " AND CoolSpent.IsSubmitted=1 ORDER BY Title");
			return this.GetCachedNodesFromDataSet(ds);
		}

		/// <summary>
		/// Returns the write-ups recorded as cooled for the user, each with the node id and title
		/// of whoever cooled it, sorted by that person's title. Field mapping follows
		/// GetCachedNodeFromDataRow, except that DateModified and ContentLength are not set here.
		/// </summary>
		public ArrayList GetCoolsReceived(int userId)
		{
			DataSet ds = this.ExecuteQuery("SELECT NodeCache.NodeCacheId,NodeCache.NodeId,NodeCache.AuthorId,NodeCache.Cools,NodeCache.CreateTime,NodeCache.DownVotes,NodeCache.Experience,NodeCache.LastSeen,NodeCache.NodeType,NodeCache.ParentNodeId,NodeCache.Reputation,NodeCache.Title,NodeCache.Upvotes,NodeCache.UserLevel,NodeCache.WriteUpCount,NodeCache.IsDeleted,CooledBy.NodeId AS CooledByNodeId,CooledBy.Title AS CooledByTitle FROM CoolReceived,NodeCache,NodeCache CooledBy WHERE CoolReceived.WriteupNodeCacheId=NodeCache.NodeCacheId AND CoolReceived.CooledByNodeCacheId=CooledBy.NodeCacheId AND CoolReceived.UserId=" + userId + " ORDER BY CooledBy.Title");
			ArrayList nodes = new ArrayList();
			CachedNodeCoolReceived node;
			foreach (DataRow row in ds.Tables[0].Rows)
			{
				node = new CachedNodeCoolReceived(this.client);

				try
				{
					node.AuthorId = DataFormatter.ConvertToInt32(row["AuthorId"]);
				}
				catch (Exception ex)
				{
					node.AuthorId = 0;
				}

				try
				{
					node.Cools = DataFormatter.ConvertToInt32(row["Cools"]);
				}
				catch (Exception ex)
				{
					node.Cools = 0;
				}

				try
				{
					node.CreateTime = DataFormatter.ConvertToDateTime(row["CreateTime"]);
				}
				catch (Exception ex)
				{
					node.CreateTime = DateTime.MinValue;
				}

				node.DocText = string.Empty;

				try
				{
					node.DownVotes = DataFormatter.ConvertToInt32(row["Downvotes"]);
				}
				catch (Exception ex)
				{
					node.DownVotes = 0;
				}

				try
				{
					node.Experience = DataFormatter.ConvertToInt32(row["Experience"]);
				}
				catch (Exception ex)
				{
					node.Experience = 0;
				}

				try
				{
					node.LastSeen = DataFormatter.ConvertToDateTime(row["LastSeen"]);
				}
				catch (Exception ex)
				{
					node.LastSeen = DateTime.MinValue;
				}

				try
				{
					node.NodeCacheId = DataFormatter.ConvertToInt32(row["NodeCacheId"]);
				}
				catch (Exception ex)
				{
					node.NodeCacheId = 0;
				}

				try
				{
					node.NodeId = DataFormatter.ConvertToInt32(row["NodeId"]);
				}
				catch (Exception ex)
				{
					node.NodeId = 0;
				}
						
				node.NodeType = row["NodeType"].ToString();

				try
				{
					node.ParentNodeId = DataFormatter.ConvertToInt32(row["ParentNodeId"]);
				}
				catch (Exception ex)
				{
					node.ParentNodeId = 0;
				}

				try
				{
					node.Reputation = DataFormatter.ConvertToInt32(row["Reputation"]);
				}
				catch (Exception ex)
				{
					node.Reputation = 0;
				}

				node.Title = row["Title"].ToString();

				try
				{
					node.UpVotes = DataFormatter.ConvertToInt32(row["Upvotes"]);
				}
				catch (Exception ex)
				{
					node.UpVotes = 0;
				}

				try
				{
					node.UserLevel = DataFormatter.ConvertToInt32(row["UserLevel"]);
				}
				catch (Exception ex)
				{
					node.UserLevel = 0;
				}

				try
				{
					node.WriteUpCount = DataFormatter.ConvertToInt32(row["WriteupCount"]);
				}
				catch (Exception ex)
				{
					node.WriteUpCount = 0;
				}

				try
				{
					node.IsDeleted = DataFormatter.ConvertToBoolean(row["IsDeleted"]);
				}
				catch (Exception ex)
				{
					node.IsDeleted = false;
				}

				// The cooler's id and title are read without fallbacks; the inner join on
				// CooledByNodeCacheId guarantees a matching cache row for each result.
				node.CooledBy.NodeId = Convert.ToInt32(row["CooledByNodeId"]);
				node.CooledBy.Title = row["CooledByTitle"].ToString();

				nodes.Add(node);
			}

			return nodes;
		}

		/// <summary>
		/// Sets ParentNodeId to -1, which is the value GetBlankNodes picks up through its
		/// ParentNodeId&lt;0 test.
		/// </summary>
		public void MarkNodeAsBlank(int nodeId)
		{
			this.ExecuteNonQuery("UPDATE NodeCache SET ParentNodeId=-1 WHERE NodeId=" + nodeId);
		}
	}
}
