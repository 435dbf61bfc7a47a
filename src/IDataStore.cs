/*
 * Declares the persistence contract behind the client: inserts for favorites, friends and foes,
 * messages, cached and tracked nodes, votes, cools, sessions, users and configuration values, plus
 * lookups and deletions over the same records. Logon and user lookups are keyed by user name, with
 * a server Uri given alongside, while history queries take a user or author id. Most queries
 * return untyped ArrayList results, so callers must know the element type each one holds.
 */
using System.Collections;
using System.Windows.Forms;
using System;

namespace E2Explorer
{
	public interface IDataStore
	{
		int InsertFavorite(string folderName, int nodeId, string title, string type);
		int InsertFavoriteFolder(string folderName);
		int InsertFriendOrFoe(NodeBase userNode, bool isFriend);
		int InsertMsg(DateTime msgTime, string from, int fromNodeId, string msg, bool isPrivate);
		int InsertCachedNode(CachedNode node);
		void InsertSession(int level, int experience, int writeUpCount, int karma);
		int InsertTrackedNode(CachedNode node);
		int InsertVote(int nodeId, int vote, bool isSubmitted, string msg);
		int InsertCool(int nodeId, bool isSubmitted);
		void InsertCoolReceived(int cooledByNodeCacheId, int writeupNodeCacheId);
		int InsertUser(string userName, string password, bool rememberPassword, Uri server, int nodeId);
		bool LogOn(string userName, string password, Uri server);
		/// <summary>
		/// Fills a Configurations object the caller passes in rather than returning a new one;
		/// LoadClientUser works the same way for a ClientUser.
		/// </summary>
		void LoadConfigurations(Configurations configurations, int userId);
		void LoadClientUser(ClientUser clientUser, string userName);
		bool IsNewUser(string userName);
		ArrayList GetMySentMessages();
		ArrayList GetMySubmittedVotes(string sortOrder);
		ArrayList GetMyTrackedWriteUpsByDate(DateTime date, int authorId, int userId);
		ArrayList GetAuthorsNodeIds();
		int GetCachedVoteCount();
		int GetCachedCoolCount();
		string GetServer(string userName);
		ArrayList GetServers();
		ArrayList GetCachedVotes(int votesLeft);
		ArrayList GetCachedCools(int coolsLeft);
		CachedNode GetNodeFromCache(int nodeId, bool insertUnknownNodes);
		ArrayList GetNodesFromCache(string title, string nodeType);
		ArrayList GetFavoriteFolders();
		ArrayList GetFavoriteNodesByFolder(int favoriteFolderId);
		ArrayList GetFriends();
		ArrayList GetFoes();
		ArrayList GetChangedTrackedNodes();
		ArrayList GetTrackedNodes(DateTime dt);
		ArrayList GetUsers();
		UserDetails GetUserDetails(string userName);
		string GetPassword(string userName);
		void MarkCachedNodeAsDeleted(int nodeId);
		PersonalSessionTicker GetMyPersonalSessionByDate(DateTime dt, int userId);
		/// <summary>
		/// The value is typed as object, so a setting of any type can be passed; the user id ties
		/// it to one user.
		/// </summary>
		void InsertConfiguration(string name, object value, int userId);
		void DeleteFavorite(string folderName, string nodeName);
		void DeleteFavoritesFolder(string folderName);
		ArrayList GetWriteUpsByUser(string userName);
		void DeleteTrackedNodes(int nodeId);
		void InsertMissingE2NodesOfUserWriteups(int authorId);
		void InsertMissingE2NodesOfVotedWriteups(int userId);
		void InsertMissingE2NodesOfCooledWriteups(int userId);
		/// <summary>
		/// Takes a count and a start offset, so callers can page through blank nodes in slices.
		/// </summary>
		ArrayList GetBlankNodes(int count, int startAt);
		ArrayList GetCoolsSpent(int userId);
		ArrayList GetCoolsReceived(int userId);
		void MarkNodeAsBlank(int nodeId);
		ArrayList GetNodeStatisticsToSubmit();
		void SetSubmitDateForSubmittedNodes(DateTime cutoffDate);
	}
}
