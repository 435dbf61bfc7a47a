/*
 * Runs the client's session: it sets up local storage, the node cache and background tickers for a
 * guest session at construction, then handles log-on against both the local database and the
 * remote server. After a successful server log-on, a second background thread adds per-user
 * tickers and fills the local cache with cools, parent nodes and blank nodes, then submits node
 * statistics. The constructor must run first, because it creates the database, the cache and the
 * guest user that every later call reads. The pre-login thread must register the Interfaces and
 * ClientVersions tickers before the post-login work, which casts both out of Tickers. Server calls
 * use the cookies captured by LoginToServer and carry a randomly chosen lastnode_id.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Windows.Forms;

namespace E2Explorer {
	public class E2Client {
		/// <summary>
		/// Shared formatting culture for the whole process; it starts as en-US and is the same for
		/// every E2Client instance.
		/// </summary>
		public static CultureInfo CultureInfo {
			get { return cultureInfo; }
			set { cultureInfo = value; }
		}
		private static CultureInfo cultureInfo = new CultureInfo("en-US");
		public const string CreatorUserName = "sampleauthor";
		public const int CreatorNodeId = 1323377;
		public const string CreatorFullName = "Sample Author";
		public const string CreatorEmail = "author@mail.example";
		public const int MajorVersion = 0;
		public const int MinorVersion = 9;
		public const int Revision = 20071128;
		public const string VersionDescriptor = "beta";
		public const string ClientName = "E2 Explorer";
		public const string Homepage = "http://www.clientsite.example/E2/EverythingExplorer/";
		public const string NodeStatisticsSubmitPage = "http://www.clientsite.example/e2/receive.aspx";
		public const string ResourceSiteUrl = "http://www.clientsite.example/e2/";
		private NodeCache cache;
		private IDataStore database;
		private IConfigurations configurations;
		private IUserInterface userInterface;
		public NodeCache Cache { get { return cache; } }
		public bool IsFirstLogOn {
			get { return isFirstLogOn; }
			set { isFirstLogOn = value; }
		}
		public IUserInterface UserInterface { get { return userInterface; } }
		/// <summary>
		/// Base address for links inside generated HTML; notifications append an "?op=..." query to
		/// it so the user interface can route the click.
		/// </summary>
		public static string BlankDocumentHtmlPath {
			get { return "myapp:///blank.htm"; }
		}
		private string currentDirectory = Directory.GetCurrentDirectory();
		public string CurrentDirectory {
			get { return currentDirectory; }
		}
		/// <summary>
		/// Each directory property builds its path from the start-up directory and creates the
		/// folder on first read, so callers can write files into it without checking.
		/// </summary>
		public string SkinsDirectory {
			get {
				string result = currentDirectory + @"\Skins\";
				if (!Directory.Exists(result)) Directory.CreateDirectory(result);
				return result;
			}
		}
		public string CacheDirectory {
			get {
				string result = currentDirectory + @"\Cache\";
				if (!Directory.Exists(result)) Directory.CreateDirectory(result);
				return result;
			}
		}
		private NotificationCollection clientNotifications;
		public NotificationCollection ClientNotifications {
			get { return clientNotifications; }
		}
		private NotificationCollection sessionNotifications;
		public NotificationCollection SessionNotifications {
			get { return sessionNotifications; }
		}
		private NotificationCollection userSearchNotifications;
		public NotificationCollection UserSearchNotifications {
			get { return userSearchNotifications; }
		}
		private NotificationCollection trackedNodesNotifications;
		public NotificationCollection TrackedNodesNotifications {
			get { return trackedNodesNotifications; }
		}
		private long serverTimeOffset;
		public long ServerTimeOffset {
			get { return serverTimeOffset; }
			set { serverTimeOffset = value; }
		}
		/// <summary>
		/// Starts a century in the past so the first LoadLastNodeIds call always counts as stale
		/// and loads the list.
		/// </summary>
		private DateTime lastNodeIdUpdateTime = DateTime.Now.AddYears(-100);
		/// <summary>
		/// Author node ids used to fill the lastnode_id query value; it stays empty until the
		/// background load in LoadLastNodeIds has finished.
		/// </summary>
		private ArrayList lastNodeIds = new ArrayList();
		/// <summary>
		/// ODBC connection string for an Access database file in the start-up directory; it is
		/// fixed when the instance is created, so a later change of working directory does not move
		/// the database.
		/// </summary>
		private string dbConnectionString = "Driver={Microsoft Access Driver (*.mdb)};" +
			"Dbq=" + Directory.GetCurrentDirectory() + "\\E2ExplorerDB.mdb" +
			";Uid=admin;Pwd=";
		private bool isFirstLogOn = true;

		private AuthenticationStatus logOnStatus = AuthenticationStatus.NotLoggedOn;
		public AuthenticationStatus LogOnStatus { get { return logOnStatus; } }

		/// <summary>
		/// Cookies from the most recent server log-on attempt; LogOn copies them onto the new
		/// ClientUser.
		/// </summary>
		private CookieCollection currentCookies = new CookieCollection();

		private TickerCollection tickers = new TickerCollection();
		public TickerCollection Tickers { get { return tickers; } }
		public string TranscriptDirectory {
			get {
				string result = currentDirectory + @"\Transcripts\";
				if (!Directory.Exists(result)) Directory.CreateDirectory(result);
				return result;
			}
		}

		/// <summary>
		/// Uses a per-user folder named from the user name after it passes through
		/// DataFormatter.GetValidFileName; the "Guest User" folder applies only while User is still
		/// null.
		/// </summary>
		public string WorkingDirectory {
			get {
				string result = currentDirectory + @"\Guest User\";
				if (User != null) result = currentDirectory + @"\" + DataFormatter.GetValidFileName(User.UserName) + @"\";
				if (!Directory.Exists(result)) Directory.CreateDirectory(result);
				return result;
			}
		}
		public string SavedDocumentsDirectory {
			get {
				string result = WorkingDirectory + @"Saved Documents\";
				if (!Directory.Exists(result)) Directory.CreateDirectory(result);
				return result;
			}
		}

		private ClientUser user = null;
		public ClientUser User { get { return user; } }
		public IConfigurations Configurations { get { return configurations; } }
		public IDataStore Database { get { return database; } }
		/// <summary>
		/// The order matters: the cache needs the database, the guest lookup needs the cache, and
		/// Configurations needs the user's id, so each object is created only after the ones it
		/// reads. The pre-login thread starts before the notification collections exist.
		/// </summary>
		public E2Client(IUserInterface userInterface) {
			this.database = new MicrosoftAccess2003Database(this, dbConnectionString);
			this.userInterface = userInterface;

			logOnStatus = AuthenticationStatus.NotLoggedOn;
			this.cache = new NodeCache(this);

			GetNodeId("Guest User", "user", true);
			this.user = new ClientUser(this);
			configurations = new Configurations(user.UserId, this);

			StartPreLoginThread();

			this.sessionNotifications = new NotificationCollection(this);
			this.userSearchNotifications = new NotificationCollection(this);
			this.trackedNodesNotifications = new NotificationCollection(this);
			this.clientNotifications = new NotificationCollection(this);
		}

		/// <summary>
		/// Shows a single year during the starting year and a range ending at the current year
		/// after that.
		/// </summary>
		public static string CopyrightNotice {
			get {
				if (DateTime.Now.Year == 2007)
					return "(C) 2007 Sample Author. All Rights Reserved.";
				else
					return "(C) 2007-" + DateTime.Now.Year + " Sample Author. All Rights Reserved.";
			}
		}
		/// <summary>
		/// Joins major, minor and revision with dots and appends the descriptor; Trim removes the
		/// trailing space when the descriptor is empty.
		/// </summary>
		public static string Version {
			get { return (MajorVersion + "." + MinorVersion + "." + Revision + " " + VersionDescriptor).Trim(); }
		}

		/// <summary>
		/// Appends a plain-text entry to error.log in the start-up directory. Null arguments are
		/// replaced, so callers may pass null for any of them.
		/// </summary>
		public void LogError(string customMessage, int nodeId, string title, Exception ex) {
			if (customMessage == null) customMessage = string.Empty;
			if (title == null) title = string.Empty;
			if (ex == null) ex = new ApplicationException("No exception thrown");

			StringBuilder errorEntry = new StringBuilder();
			errorEntry.Append("Date:             \t" + DateTime.Now.ToString()
				+ "\r\n" + "Node ID:          \t" + nodeId
				+ "\r\n" + "Title:            \t" + title
				+ "\r\n" + "Custom Message:   \t" + customMessage
				+ "\r\n" + "Exception Message:\t" + ex.Message
				+ "\r\n" + "Stack Trace:\r\n" + ex.StackTrace + "\r\n");

			Exception tempException = ex;
			int exceptionLevel = 0;

			// Walks the InnerException chain, numbering each level from 1; an exception with two
			// nested causes adds "Level 1" and "Level 2" blocks beneath the outer one.
			while (tempException.InnerException != null) {
				exceptionLevel++;
				tempException = tempException.InnerException;
				errorEntry.Append("\r\n\t"
					+ "Inner Exception: Level " + exceptionLevel
					+ "\r\n" + "------------------------------------------"
					+ "\r\n" + "Exception Message:\t" + tempException.Message
					+ "\r\n" + "Stack Trace:\r\n" + (tempException.StackTrace ?? string.Empty).Replace("\r\n","\t\r\n"));
			}
			errorEntry.Append("--------------------------------------------------------------------------------\r\n\r\n");

			// A failed write to the log is swallowed so that logging never raises a second error.
			try { File.AppendAllText(CurrentDirectory + @"\error.log", errorEntry.ToString()); }
			catch (Exception) { }
		}

		/// <summary>
		/// Resolves the user's node id, retrying up to 10 times, and returns LogOnError if it is
		/// still not positive. It then checks local and server credentials separately, and the pair
		/// of results picks the status and the ClientUser that gets built.
		/// </summary>
		public AuthenticationStatus LogOn(string userName, string password, bool rememberPassword, Uri server) {
			int nodeId = 0;
			int tries = 0;
			while (nodeId <= 0 && tries < 10) {
				nodeId = GetNodeId(userName, "user", true);
				tries++;
			}
			if (nodeId <= 0) return AuthenticationStatus.LogOnError;

			bool clientLogin = this.LoginToClient(userName, password, server);
			bool e2Login = this.LoginToServer(userName, password, server);
			// When the server accepts credentials the local database rejects, the user is stored
			// locally and the local check is repeated, so the next branch can treat it as a full
			// log-on.
			if (!clientLogin && e2Login) {
				this.database.InsertUser(userName, password, rememberPassword, server, nodeId);
				clientLogin = this.LoginToClient(userName, password, server);
			}

			// Only a full log-on or a guest log-on with a server session starts the post-login
			// thread; local-only log-ons build the user and configurations without any server
			// work.
			if (clientLogin && e2Login && DataFormatter.IsEqual(userName, "guest user")) {
				logOnStatus = AuthenticationStatus.GuestLoggedOn;
				this.user = new ClientUser(this, "Guest User");
				this.User.Cookies = currentCookies;
				this.User.Server = server;
				this.configurations = new Configurations(this.User.UserId, this);
				this.StartPostLoginThread();
			} else if (clientLogin && e2Login) {
				logOnStatus = AuthenticationStatus.LoggedOn;
				// InsertUser is called here as well, with the same arguments, for every full
				// non-guest log-on.
				this.database.InsertUser(userName, password, rememberPassword, server, nodeId);
				this.user = new ClientUser(this, userName);
				this.User.Cookies = currentCookies;
				this.User.Server = server;
				this.configurations = new Configurations(this.User.UserId, this);
				this.StartPostLoginThread();
			} else if (clientLogin && !e2Login && DataFormatter.IsEqual(userName, "guest user")) {
				logOnStatus = AuthenticationStatus.GuestLoggedOnLocally;
				this.user = new ClientUser(this, "Guest User");
				this.User.Cookies = currentCookies;
				this.User.Server = server;
				this.configurations = new Configurations(this.User.UserId, this);
			} else if (clientLogin && !e2Login) {
				logOnStatus = AuthenticationStatus.LoggedOnLocally;
				this.user = new ClientUser(this, userName);
				this.User.Cookies = currentCookies;
				this.User.Server = server;
				this.configurations = new Configurations(this.User.UserId, this);
			} else if (!clientLogin && e2Login) {
				logOnStatus = AuthenticationStatus.LogOnError;
			} else logOnStatus = AuthenticationStatus.NotLoggedOn;

			return this.logOnStatus;
		}

		/// <summary>
		/// A guest always passes the local check; anyone else is checked against the stored user
		/// table.
		/// </summary>
		private bool LoginToClient(string user, string pwd, Uri server) {
			if (DataFormatter.IsEqual(user, "guest user")) return true;
			return (this.database.LogOn(user, pwd, server));
		}
		/// <summary>
		/// Sends the credentials as URL-encoded query values. Success means the response carried at
		/// least one cookie; a guest also succeeds with an empty cookie set. Any exception clears
		/// the cookies and returns false.
		/// </summary>
		private bool LoginToServer(string user, string pwd, Uri server) {
			bool result = false;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server + "?op=login&user="
				+ HttpUtility.UrlEncode(user) + "&passwd=" + HttpUtility.UrlEncode(pwd));
			request.CookieContainer = new CookieContainer();
			request.Proxy = this.Configurations.Proxy;
			request.Referer = E2Client.Homepage;
			request.Timeout = this.Configurations.RequestTimeout * 1000;
			request.UserAgent = "Mozilla/4.0 (IE compatible; E2 Explorer " + E2Client.Version + ")";
			HttpWebResponse response = null;
			try {
				response = (HttpWebResponse)request.GetResponse();
				if (response.Cookies.Count > 0) {
					currentCookies = response.Cookies;
					result = true;
				} else if (DataFormatter.IsEqual(user, "guest user")) {
					currentCookies = new CookieCollection();
					result = true;
				}
				response.Close();
			} catch (Exception ex) {
				// Exceptions whose message contains "connection was closed" are not written to the
				// error log.
				if (ex.Message.IndexOf("connection was closed") < 0) LogError("", 0, "", ex);
				currentCookies = new CookieCollection();
				result = false;
			}
			request = null;
			response = null;

			return result;
		}
		/// <summary>
		/// Runs on the pre-login thread. It registers the Interfaces ticker first because every
		/// other ticker is built with it, then adds the rest under their TickerType keys.
		/// </summary>
		private void DoPreLoginUpdates() {
			XmlInterfacesTicker interfacesTicker = new XmlInterfacesTicker(this);
			this.Tickers.Add(Ticker.TickerType.Interfaces, interfacesTicker);

			MaintenanceNodesTicker maintenanceTicker =
				new MaintenanceNodesTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Maintenance, maintenanceTicker);

			UniversalMessageTicker messageQueueTicker =
				new UniversalMessageTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Chatterbox, messageQueueTicker);

			OtherUsersTicker otherUsersTicker =
				new OtherUsersTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.OtherUsers, otherUsersTicker);

			NewWriteUpsTicker newWriteUpsTicker =
				new NewWriteUpsTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.NewWriteUps, newWriteUpsTicker);

			AvailableRoomsTicker roomsTicker =
				new AvailableRoomsTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Rooms, roomsTicker);

			CoolNodesTicker coolNodesTicker =
				new CoolNodesTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.CoolNodes, coolNodesTicker);

			EditorCoolsTicker editorCoolsTicker =
				new EditorCoolsTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.EditorCools, editorCoolsTicker);

			ClientVersionTicker clientVersionsTicker =
				new ClientVersionTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.ClientVersions, clientVersionsTicker);

			RandomNodesTicker randomTicker =
				new RandomNodesTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Random, randomTicker);

			BestUsersTicker bestUsersTicker =
				new BestUsersTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.BestUsers, bestUsersTicker);

			TimeSinceTicker timeSinceTicker =
				new TimeSinceTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.TimeSince, timeSinceTicker);

			SearchInterfaceTicker searchTicker =
				new SearchInterfaceTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Search, searchTicker);

			// Auto-refresh starts one ticker at a time, each with its own pair of arguments, and
			// Thread.Sleep(0) between starts yields the processor to other threads.
			newWriteUpsTicker.StartAutoRefresher(60, 60 * 15);
			Thread.Sleep(0);
			otherUsersTicker.StartAutoRefresher(60, 60 * 15);
			Thread.Sleep(0);
			roomsTicker.StartAutoRefresher(60 * 5, 60 * 60);
			Thread.Sleep(0);
			messageQueueTicker.StartAutoRefresher(10, 60 * 2);
			Thread.Sleep(0);
			coolNodesTicker.StartAutoRefresher(60, 60 * 5);
			Thread.Sleep(0);
			editorCoolsTicker.StartAutoRefresher(120, 60 * 30);
			Thread.Sleep(0);
			interfacesTicker.StartAutoRefresher(60 * 20, int.MaxValue);
			Thread.Sleep(0);
			maintenanceTicker.StartAutoRefresher(60 * 60, int.MaxValue);
			Thread.Sleep(0);
			// ClientVersions is requested once rather than auto-refreshed; CheckForUpdate reads
			// its Clients list later on the post-login thread.
			clientVersionsTicker.RequestFromServer();
			Thread.Sleep(0);
			randomTicker.StartAutoRefresher(60 * 5, 60 * 60);
			Thread.Sleep(0);
			bestUsersTicker.StartAutoRefresher(60 * 15, int.MaxValue);
			Thread.Sleep(0);
			GetNodeId(E2Client.CreatorUserName, "user", true);
			Thread.Sleep(0);
			GetNodeId(E2Client.ClientName, "e2node", true);
			Thread.Sleep(0);

			// Puts the client's own node in the "Favorites" group, using the node id looked up
			// just before.
			NodeBase thisClient = NodeBase.CreateInstance(this);
			thisClient.NodeId = GetNodeId(E2Client.ClientName, "e2node", true);
			thisClient.AddToFavorites("Favorites");
			Thread.Sleep(0);

			// Loads every write-up by the creator account (ParameterNoLimit = 0) without
			// auto-refresh and stores each one as a cached write-up. Fields the search does not
			// supply are set to zero, empty or DateTime.MinValue, and a 50 ms pause follows each
			// insert.
			UserSearchTicker creator = new UserSearchTicker(this, interfacesTicker, false);
			creator.ParameterSearchUser = E2Client.CreatorUserName;
			creator.ParameterNoLimit = 0;
			creator.RequestFromServer();
			foreach (UserSearchWriteUp writeup in creator.WriteUps) {
				CachedNode cachedNode = new CachedNode();
				cachedNode.AuthorId = E2Client.CreatorNodeId;
				cachedNode.Cools = writeup.Cools;
				cachedNode.CreateTime = writeup.CreateTime;
				cachedNode.DocText = string.Empty;
				cachedNode.DownVotes = writeup.DownVotes;
				cachedNode.Experience = 0;
				cachedNode.IsDeleted = false;
				cachedNode.LastSeen = DateTime.MinValue;
				cachedNode.NodeId = writeup.WriteUp.NodeId;
				cachedNode.NodeType = "writeup";
				cachedNode.ParentNodeId = writeup.Parent.NodeId;
				cachedNode.Reputation = writeup.Reputation;
				cachedNode.Title = writeup.WriteUp.Title;
				cachedNode.UpVotes = writeup.UpVotes;
				cachedNode.UserLevel = 0;
				cachedNode.WriteUpCount = 0;
				this.Database.InsertCachedNode(cachedNode);
				Thread.Sleep(50);
			}
		}
		/// <summary>
		/// Runs on the post-login thread. It needs the Interfaces ticker from the pre-login thread,
		/// adds the session-specific tickers, loads the user's own node, and then works through the
		/// caching, crawling and submission steps in order.
		/// </summary>
		private void DoPostLoginUpdates() {
			Thread.Sleep(0);
			// Makes sure the logged-on user is always in their own friends list.
			if (!this.Configurations.Friends.Contains(this.User.UserName))
				this.Configurations.Friends.Add(this.User.UserName);
			Thread.Sleep(0);

			XmlInterfacesTicker interfacesTicker = (XmlInterfacesTicker)this.Tickers[Ticker.TickerType.Interfaces];
			PersonalSessionTicker sessionTicker =
				new PersonalSessionTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Session, sessionTicker);

			// Fetches the user's node by id and stores it in the cache. The cast to User below
			// succeeds only if Node.CreateInstance returned that subtype.
			Node user = NodeBase.CreateInstance(this);
			user.NodeId = GetNodeId(this.User.UserName, "user", true);
			user.RequestFromServer();
			user = Node.CreateInstance(this, user);
			this.Cache.Add(user, false);
			
			try {
				this.User.Level = ((User)user).Level;
				sessionTicker.Level = this.User.Level;
			} catch (Exception ex) {
				try {
					sessionTicker.Level = this.User.Level;
				} catch (Exception) {
					this.LogError("Could not load current user", 0, "", ex);
				}
			}

			UniversalMessageTicker messageInboxTicker =
				new UniversalMessageTicker(this, interfacesTicker, true);
			// The inbox is a UniversalMessageTicker limited to "me", kept apart from the
			// Chatterbox ticker.
			messageInboxTicker.ParameterForNode = "me";
			this.Tickers.Add(Ticker.TickerType.MessageInbox, messageInboxTicker);

			TrackedNodesTicker trackedTicker =
				new TrackedNodesTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.TrackedNodes, trackedTicker);

			UserSearchTicker userSearchTicker =
				new UserSearchTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.UserSearch, userSearchTicker);

			ScratchpadTicker scratchpadTicker =
				new ScratchpadTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.Scratchpad, scratchpadTicker);

			RawVarsTicker rawVarsTicker =
				new RawVarsTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.RawVars, rawVarsTicker);

			NodeHeavenTicker nodeHeavenTicker =
				new NodeHeavenTicker(this, interfacesTicker, true);
			this.Tickers.Add(Ticker.TickerType.NodeHeaven, nodeHeavenTicker);
			Thread.Sleep(0);

			// Restores the inbox saved for this user from MessageInbox_<user>.xml in the working
			// directory, if that file exists.
			if (File.Exists(this.WorkingDirectory
				+ "MessageInbox_" + DataFormatter.GetValidFileName(this.User.UserName) + ".xml")) {
				messageInboxTicker.LoadFromXml(
					new Uri("file:///" + this.WorkingDirectory + "MessageInbox_"
					+ DataFormatter.GetValidFileName(this.User.UserName) + ".xml"));
			}

			// Copies node ids from the interface list onto the registered tickers, matching them
			// by title; the first ticker whose title matches takes the id.
			foreach (E2Link internalTicker in interfacesTicker.Tickers) {
				foreach (Ticker.TickerType thisTicker in this.Tickers.GetKeys()) {
					if (DataFormatter.IsEqual(internalTicker.Title, this.Tickers[thisTicker].Title)) {
						this.Tickers[thisTicker].NodeId = internalTicker.NodeId;
						break;
					}
				}
			}
			Thread.Sleep(0);

			sessionTicker.StartAutoRefresher(30, 60 * 10);
			Thread.Sleep(0);
			userSearchTicker.StartAutoRefresher(120, 60 * 15);
			Thread.Sleep(0);
			messageInboxTicker.StartAutoRefresher(60, 60 * 15);
			Thread.Sleep(0);
			trackedTicker.StartAutoRefresher(60 * 10, 60 * 60);
			Thread.Sleep(0);
			nodeHeavenTicker.StartAutoRefresher(60 * 5, 60 * 60);
			Thread.Sleep(0);
			rawVarsTicker.RequestFromServer();
			Thread.Sleep(0);

			// An empty string from CheckForUpdate means no newer version, so a notification is
			// added only when there is text.
			string updateMessage = CheckForUpdate();
			if (updateMessage.Length > 0)
				this.ClientNotifications.Add(new Notification(updateMessage, Notification.NotificationType.Good));

			Thread.Sleep(0);
			// Removes the error log once it grows past 2 MB (2 × 1024 × 1024 = 2,097,152 bytes); a
			// missing file raises an exception here, which is ignored.
			try {
				FileInfo errorlog = new FileInfo(currentDirectory + @"\error.log");
				if (errorlog.Length > 1024 * 1024 * 2) File.Delete(currentDirectory + @"\error.log");
			} catch (Exception) { }

			if (this.Configurations.NodeStatisticsParticipation == NodeStatisticsParticipation.Undecided) {
				Notification nodeNotification = new Notification("Would you like to participate in the <a href=\""
					+ E2Client.BlankDocumentHtmlPath + "?op=nodestatistics"
					+ "\">Node Statistics Project</a>?", Notification.NotificationType.Neutral);
				// Setting EditTime one hour ahead gives the participation prompt a time set in the
				// future.
				nodeNotification.EditTime = DateTime.Now.AddHours(1);
				ClientNotifications.Add(nodeNotification);
			}

			// Only the crawl level starts the random-node downloader, as a low-priority background
			// thread.
			if (this.Configurations.NodeStatisticsParticipation == NodeStatisticsParticipation.FullParticipationPlusCrawl) {
				Thread crawler = new Thread(new ThreadStart(this.StartNodeStatisticsDownload));
				crawler.Name = "Node Statistics Downloader";
				crawler.IsBackground = true;
				crawler.Priority = ThreadPriority.Lowest;
				crawler.Start();
			}

			// On first log-on, stores the creator account as a friend and the client's own e2node
			// as a favorite. The same node object is reused; setting NodeId to 0 and filling Title
			// makes the second request look up by title instead.
			if (IsFirstLogOn) {
				user.NodeId = E2Client.CreatorNodeId;
				user.RequestFromServer();
				user = Node.CreateInstance(this, user);
				this.Database.InsertFriendOrFoe(user, true);
				user.NodeId = 0;
				user.Title = E2Client.ClientName;
				user.RequestFromServer();
				user = Node.CreateInstance(this, user);
				if (user is E2Node) this.Database.InsertFavorite(string.Empty, user.NodeId, user.Title, "e2node");
			}

			// These steps run in order on this one thread, and each one can make many server
			// requests with pauses between them, so SubmitStatistics runs last.
			CachedCoolsSpent();
			CachedCoolsReceived();
			CacheE2Nodes();
			DownloadBlankNodes();
			SubmitStatistics();
		}

		/// <summary>
		/// Sends pending node statistics in XML groups of at most 1000 nodes. It does nothing when
		/// fewer than 25 are pending, and afterwards marks the nodes with the time captured at the
		/// start.
		/// </summary>
		public void SubmitStatistics() {
			DateTime submissionDate = DateTime.Now;
			ArrayList nodeData = this.Database.GetNodeStatisticsToSubmit();
			if (nodeData.Count < 25) {
				// don't bother sending this small amount of data.
				return;
			}
			try {
				StringBuilder xml = new StringBuilder();
				int i = 0;
				foreach (CachedNode node in nodeData) {
					// Opens a new group at i = 0 and at each multiple of 1000, closing and sending
					// the previous one first. With 2500 nodes, groups of 1000 are sent at i = 1000
					// and i = 2000, and the last 500 are sent after the loop.
					if (i % 1000 == 0 || i == 0) {
						// max node count per submission is 1000.
						if (i > 0) {
							xml.Append("</nodes>");
							SubmitStatisticsGroup(xml.ToString());
						}
						xml.Length = 0;
						xml.Append("<?xml version=\"1.0\"?><nodes>");
					}

					// Titles and types are HTML-encoded, and each date is turned into an integer
					// by DataFormatter.ConvertDateTimeToInt64.
					xml.Append("<node><nodelink id=\"" + node.NodeId
						+ "\" parent=\"" + node.ParentNodeId
						+ "\" author=\"" + node.AuthorId + "\">"
						+ HttpUtility.HtmlEncode(node.Title) + "</nodelink><type>"
						+ HttpUtility.HtmlEncode(node.NodeType) + "</type><created>"
						+ DataFormatter.ConvertDateTimeToInt64(node.CreateTime) + "</created><modified>"
						+ DataFormatter.ConvertDateTimeToInt64(node.DateModified) + "</modified><cools>"
						+ node.Cools + "</cools><writeups>"
						+ node.WriteUpCount + "</writeups><rep up=\"" + node.UpVotes
						+ "\" down=\"" + node.DownVotes + "\">"
						+ node.Reputation + "</rep><lastseen>"
						+ DataFormatter.ConvertDateTimeToInt64(node.LastSeen) + "</lastseen><level>"
						+ node.UserLevel + "</level><xp>" + node.Experience + "</xp><length>"
						+ node.ContentLength + "</length></node>");
					i++;
				}
				if (xml.Length > 0) {
					xml.Append("</nodes>");
					SubmitStatisticsGroup(xml.ToString());
				}

				if (i > 0) {
					this.ClientNotifications.Add(new Notification("Your node data has been submitted to the <a href=\""
						+ E2Client.BlankDocumentHtmlPath + "?op=nodestatistics"
						+ "\">Node Statistics Project</a>. Thank you for your participation!",
						Notification.NotificationType.Good));
					this.UserInterface.DisplayNotificationWindow(
						"Your node data has been submitted to the Node Statistics Project. Thank you for your participation!");
				}
				// Skipped when any group upload throws, so nodes that were not confirmed stay
				// pending and are sent again next time.
				this.Database.SetSubmitDateForSubmittedNodes(submissionDate);
			} catch (Exception ex) {
				this.LogError("Could not submit Node Statistics", 0, "", ex);
			}
		}
		/// <summary>
		/// Encrypts one group with a key taken from the checksum of the user name, wraps it with
		/// the user id, name and server, writes it to NodeStatisticsSubmission.xml, and uploads
		/// that file. Each group overwrites the same file, and the 10-second wait spaces out
		/// uploads.
		/// </summary>
		private void SubmitStatisticsGroup(string content) {
			string encrypted = DataFormatter.Encrypt(content, DataFormatter.GetChecksum(this.User.UserName));
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\"?><stats><user id=\""
				+ this.User.NodeId + "\">" + HttpUtility.HtmlEncode(this.User.UserName) + "</user><url>"
				+ HttpUtility.HtmlEncode(this.User.Server.ToString()) + "</url><submission>"
				+ HttpUtility.HtmlEncode(encrypted) + "</submission></stats>");
			FileCreator.CreateFile(this, this.WorkingDirectory + "NodeStatisticsSubmission.xml",
				xml.ToString(), false);

			WebClient wc = new WebClient();
			wc.UploadFile(E2Client.NodeStatisticsSubmitPage,
				this.WorkingDirectory + "NodeStatisticsSubmission.xml");
			Thread.Sleep(10000);
		}
		/// <summary>
		/// Fills in cached nodes that have no content yet. The first pass covers up to 5000 of them
		/// but fetches only the user's own; the second pass pages through all of them, 25 at a
		/// time.
		/// </summary>
		private void DownloadBlankNodes() {
			// nodes written by the current user first
			int loadCount = 1;
			ArrayList blankNodes;
			Node currentNode;
			int delay = 3000;
			blankNodes = this.Database.GetBlankNodes(5000, 0);
			// The pause per node is the smaller of 3000 ms and the blank-node count; with 1200
			// blank nodes each fetch is followed by a 1200 ms wait.
			if (blankNodes.Count < 3000) delay = blankNodes.Count;

			foreach (CachedNode blankNode in blankNodes) {
				if (blankNode.AuthorId != this.User.NodeId) continue;

				currentNode = NodeBase.CreateInstance(this);
				currentNode.NodeId = blankNode.NodeId;
				currentNode.RequestFromServer();
				currentNode = Node.CreateInstance(this, currentNode);
				this.Database.InsertCachedNode(new CachedNode(this, currentNode));
				loadCount++;
				Thread.Sleep(delay);
			}

			delay = 2000;
			loadCount = 1;
			int startId = 0;
			// Each page starts one past the last id fetched, and the loop ends when a page comes
			// back empty.
			while (loadCount > 0) {
				blankNodes = this.Database.GetBlankNodes(25, startId);
				loadCount = blankNodes.Count;
				foreach (CachedNode blankNode in blankNodes) {
					currentNode = NodeBase.CreateInstance(this);
					currentNode.NodeId = blankNode.NodeId;
					startId = currentNode.NodeId + 1;
					currentNode.RequestFromServer();
					currentNode = Node.CreateInstance(this, currentNode);
					this.Database.InsertCachedNode(new CachedNode(this, currentNode));
					Thread.Sleep(delay);
				}
			}
		}

		/// <summary>
		/// Adds the missing parent e2nodes of the user's own write-ups (by node id) and of
		/// write-ups they voted on or cooled (by user id).
		/// </summary>
		private void CacheE2Nodes() {
			this.Database.InsertMissingE2NodesOfUserWriteups(this.User.NodeId);
			this.Database.InsertMissingE2NodesOfVotedWriteups(this.User.UserId);
			this.Database.InsertMissingE2NodesOfCooledWriteups(this.User.UserId);
		}

		/// <summary>
		/// Pages through the write-ups this user has cooled, oldest cool first, 50 at a time,
		/// resuming at the saved offset. The offset grows by the number received, and the loop ends
		/// on an empty page.
		/// </summary>
		private void CachedCoolsSpent() {
			CoolNodesTicker ticker = new CoolNodesTicker(this,
				(XmlInterfacesTicker)this.Tickers[Ticker.TickerType.Interfaces], false);
			int limit = 50;
			int startAt;
			// A single CachedNode is reused for every insert, with only author, id and type
			// changed each time.
			CachedNode cachedWriteUp = new CachedNode();
			bool gotToEnd = false;
			for (int tries = 0; !gotToEnd; tries++) {
				startAt = this.Configurations.LastCoolSpentStartAtValue;
				ticker.ParameterStartAt = startAt;
				ticker.ParameterLimit = limit;
				ticker.ParameterCooledBy = this.User.UserName;
				ticker.ParameterSort = CoolNodesTicker.SortOrder.CoolDateAscending;

				ticker.RequestFromServer();
				if (ticker.CoolNodes.Count == 0) gotToEnd = true;

				startAt = 0;
				foreach (CoolNode cn in ticker.CoolNodes) {
					cachedWriteUp.AuthorId = cn.Author.NodeId;
					cachedWriteUp.NodeId = cn.WriteUp.NodeId;
					cachedWriteUp.NodeType = "writeup";
					this.database.InsertCachedNode(cachedWriteUp);
					Thread.Sleep(100);
					startAt++;
				}
				this.Configurations.LastCoolSpentStartAtValue += startAt;
			}
			// Rewinds the saved offset by 10 (never below 0) so the next run re-reads the last
			// few. Starting at 120 and receiving 50, 50, 7 and then 0 nodes gives 227, which is
			// saved as 217.
			int newStart = this.Configurations.LastCoolSpentStartAtValue - 10;
			if (newStart < 0) newStart = 0;
			this.Configurations.LastCoolSpentStartAtValue = newStart;
		}
		/// <summary>
		/// Same paging as CachedCoolsSpent, but for cools received on write-ups by this user; it
		/// also stores each write-up's title and uses its own saved offset.
		/// </summary>
		private void CachedCoolsReceived() {
			CoolNodesTicker ticker = new CoolNodesTicker(this,
				(XmlInterfacesTicker)this.Tickers[Ticker.TickerType.Interfaces], false);
			int limit = 50;
			int startAt;
			CachedNode cachedWriteUp = new CachedNode();
			bool gotToEnd = false;
			for (int tries = 0; !gotToEnd; tries++) {
				startAt = this.Configurations.LastCoolReceivedStartAtValue;
				ticker.ParameterStartAt = startAt;
				ticker.ParameterLimit = limit;
				ticker.ParameterWrittenBy = this.User.UserName;
				ticker.ParameterSort = CoolNodesTicker.SortOrder.CoolDateAscending;

				ticker.RequestFromServer();
				if (ticker.CoolNodes.Count == 0) gotToEnd = true;

				startAt = 0;
				foreach (CoolNode cn in ticker.CoolNodes) {
					cachedWriteUp.AuthorId = cn.Author.NodeId;
					cachedWriteUp.NodeId = cn.WriteUp.NodeId;
					cachedWriteUp.Title = cn.WriteUp.Title;
					cachedWriteUp.NodeType = "writeup";
					this.database.InsertCachedNode(cachedWriteUp);
					Thread.Sleep(100);
					startAt++;
				}
				this.Configurations.LastCoolReceivedStartAtValue += startAt;
			}
			int newStart = this.Configurations.LastCoolReceivedStartAtValue - 10;
			if (newStart < 0) newStart = 0;
			this.Configurations.LastCoolReceivedStartAtValue = newStart;
		}

		/// <summary>
		/// Crawler loop for the crawl participation level. It polls once a minute until the
		/// NewWriteUps ticker is registered, then requests random node ids for as long as the
		/// process runs.
		/// </summary>
		private void StartNodeStatisticsDownload() {
			Random random = new Random();
			int nodeId;
			NewWriteUpsTicker ticker = null;
			Node blankNode = new Node(this);
			while (ticker == null) {
				ticker = (NewWriteUpsTicker)this.Tickers[Ticker.TickerType.NewWriteUps];
				Thread.Sleep(1 * 60 * 1000);
			}

			while (true) {
				if (ticker.NewWriteUps.Count > 0) {
					// Random.Next excludes its upper bound, so the id falls between 1 and one less
					// than the node id of the last entry in the new write-ups list.
					nodeId = random.Next(1, ticker.NewWriteUps[ticker.NewWriteUps.Count - 1].WriteUp.NodeId);
					if (nodeId > 0) {
						blankNode.NodeId = nodeId;
						blankNode.RequestFromServer();
					}
				}
				// NodeStatisticsDownloadInterval is multiplied by 1000 for Thread.Sleep, which
				// takes milliseconds.
				Thread.Sleep(this.Configurations.NodeStatisticsDownloadInterval * 1000);
			}
		}

		/// <summary>
		/// Both start helpers run their work on background threads, so those threads do not keep
		/// the process alive when the main window closes.
		/// </summary>
		private void StartPreLoginThread() {
			Thread updatesStarter = new Thread(new ThreadStart(this.DoPreLoginUpdates));
			updatesStarter.Priority = ThreadPriority.BelowNormal;
			updatesStarter.IsBackground = true;
			updatesStarter.Start();
		}
		private void StartPostLoginThread() {
			Thread updatesStarter = new Thread(new ThreadStart(this.DoPostLoginUpdates));
			updatesStarter.Priority = ThreadPriority.Normal;
			updatesStarter.IsBackground = true;
			updatesStarter.Start();
		}

		/// <summary>
		/// Sends a one-off GET to the server with the session cookies. A null uri means the user's
		/// server, and a null query becomes empty. The status code is returned, or
		/// ServiceUnavailable when the request throws, which HttpWebRequest also does for error
		/// statuses.
		/// </summary>
		public HttpStatusCode TellServer(Uri uri, Hashtable query) {
			if (uri == null) uri = this.User.Server;
			if (query == null) query = new Hashtable();
			string queryString = "?";
			// Hashtable keys come out in no fixed order. A table holding only op=vote gives
			// "?op=vote" before lastnode_id is added.
			foreach (string key in query.Keys) {
				queryString += key + "=" + HttpUtility.UrlEncode(query[key].ToString()) + "&";
			}
			if (queryString.EndsWith("&")) queryString = queryString.Substring(0, queryString.Length - 1);

			// Adds a lastnode_id unless the caller supplied one. For an empty query the string
			// becomes "?&lastnode_id=N".
			if (queryString.IndexOf("lastnode_id") < 0)
				queryString += "&lastnode_id=" + this.GetLastNodeId();

			HttpWebRequest request =
				(HttpWebRequest)WebRequest.Create(uri.ToString() + queryString);
			request.CookieContainer = new CookieContainer();
			request.CookieContainer.Add(this.User.Cookies);
			request.Proxy = this.Configurations.Proxy;
			request.Referer = E2Client.Homepage;
			request.Timeout = this.Configurations.RequestTimeout * 1000;
			request.UserAgent = "Mozilla/4.0 (IE compatible; E2 Explorer " + E2Client.Version + ")";

			HttpWebResponse response = null;
			HttpStatusCode result = HttpStatusCode.ServiceUnavailable;
			try {
				response = (HttpWebResponse)request.GetResponse();
				result = response.StatusCode;
				response.Close();
			} catch (Exception ex) {
				LogError("", 0, "", ex);
			}
			response = null;
			request = null;

			return result;
		}

		/// <summary>
		/// While the id list is empty, this starts a background load and returns 0. After the load,
		/// each call picks one stored author id at random.
		/// </summary>
		public int GetLastNodeId() {
			lock (lastNodeIds) {
				if (lastNodeIds.Count == 0) {
					// background load of lastnode ids
					Thread daemon = new Thread(new ThreadStart(this.LoadLastNodeIds));
					daemon.Priority = ThreadPriority.BelowNormal;
					daemon.IsBackground = true;
					daemon.Start();
				}
			}
			if (lastNodeIds.Count == 0) return 0;
			Random random = new Random();
			return (int)lastNodeIds[random.Next(lastNodeIds.Count)];
		}
		/// <summary>
		/// Reloads the author ids at most once an hour; the timestamp is set before the load, so
		/// calls that arrive during the load do not start another one.
		/// </summary>
		private void LoadLastNodeIds() {
			if (lastNodeIdUpdateTime < DateTime.Now.AddMinutes(-60)) {
				lastNodeIdUpdateTime = DateTime.Now;
				lastNodeIds = database.GetAuthorsNodeIds();
			}
		}

		/// <summary>
		/// Checks the local cache by title and type, then asks the server. A found node is cached,
		/// with the second argument of Cache.Add set to the opposite of forceCache. The method
		/// returns 0 when nothing comes back, or when the returned title or a non-empty requested
		/// type does not match.
		/// </summary>
		public int GetNodeId(string title, string type, bool forceCache) {
			ArrayList cachedItems = this.Cache.GetNodes(title, type);
			if (cachedItems.Count > 0) return ((CachedNode)cachedItems[0]).NodeId;

			// request from server
			Node currentNode = NodeBase.CreateInstance(this);
			currentNode.RequestFromServer(title, type);
			currentNode = Node.CreateInstance(this, currentNode);
			if (currentNode.NodeId > 0) {
				currentNode = Node.CreateInstance(this, currentNode);
				if (forceCache) this.Cache.Add(currentNode, false);
				else this.Cache.Add(currentNode, true);
			}
			if (!DataFormatter.IsEqual(currentNode.Title, title)) return 0;
			if (type != null && type.Length > 0 && !DataFormatter.IsEqual(currentNode.NodeType, type)) return 0;
			return currentNode.NodeId;
		}

		/// <summary>
		/// Returns HTML indicating updates are available, if any. An empty string is returned if no updates are found.
		/// </summary>
		public string CheckForUpdate() {
			// Looks only at entries whose client class is "E2 Explorer.net". An entry that shows
			// no newer version lets the loop go on to the next one.
			ClientVersionTicker versionTicker = (ClientVersionTicker)this.Tickers[Ticker.TickerType.ClientVersions];
			foreach (ClientVersion thisVer in versionTicker.Clients) {
				if (DataFormatter.IsEqual(thisVer.ClientClass, "E2 Explorer.net")) {
					int major = int.MinValue;
					int minor = int.MinValue;
					int rev = int.MinValue;
					// Needs three dot-separated numbers at the start of the version; "1.0 beta"
					// does not match and the method returns an empty string at once.
					Regex verRegex =
						new Regex("([0-9]+)\\.([0-9]+)\\.([0-9]+)[\\s\\S]*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
					Match m = verRegex.Match(thisVer.Version);
					if (m.Success) {
						major = DataFormatter.ConvertToInt32(m.Groups[1].ToString());
						minor = DataFormatter.ConvertToInt32(m.Groups[2].ToString());
						rev = DataFormatter.ConvertToInt32(m.Groups[3].ToString());
					} else return "";

					string versionMessage = "Newest Version: " + HttpUtility.HtmlEncode(thisVer.Version) + "<br />" +
						"Your Version:   " + E2Client.Version;
					string result = string.Empty;
					// Compares versions field by field. For a server version of "1.0.3", major 1
					// is above 0, so the major release message is chosen.
					if (major > E2Client.MajorVersion) {
						result = "There is a new major release update available for the <a class=\"HardLink\" href=\""
							+ E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName)
							+ "\" title=\"" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName) + "\">"
							+ HttpUtility.HtmlEncode(E2Client.ClientName)
							+ "</a>.<br />" + versionMessage;
					} else if (major == E2Client.MajorVersion && minor > E2Client.MinorVersion) {
						result = "There is a featured release update available for the <a class=\"HardLink\" href=\""
							+ E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName)
							+ "\" title=\"" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName) + "\">"
							+ HttpUtility.HtmlEncode(E2Client.ClientName)
							+ "</a>.<br />" + versionMessage;
					} else if (major == E2Client.MajorVersion && minor == E2Client.MinorVersion && rev > E2Client.Revision) {
						result = "There is a minor update available for the <a class=\"HardLink\" href=\""
							+ E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName)
							+ "\" title=\"" + HttpUtility.HtmlAttributeEncode(E2Client.ClientName) + "\">"
							+ HttpUtility.HtmlEncode(E2Client.ClientName)
							+ "</a>.<br />" + versionMessage;
					} else result = string.Empty;

					// Adds a download link that passes through the internal op=url handler, with
					// the location attribute-encoded.
					if (result.Length > 0)
						return result
							+ "<br /><a class=\"ExternalUri\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=url&amp;url="
							+ HttpUtility.HtmlAttributeEncode(thisVer.DownloadLocation) + "\" title=\"External URL: "
							+ HttpUtility.HtmlAttributeEncode(thisVer.DownloadLocation) + "\">Download Here</a>";
				}
			}
			return "";
		}

		/// <summary>
		/// Both dialog helpers forward to the user interface given to the constructor.
		/// </summary>
		public void DisplayErrorMessage(string message, string caption) {
			userInterface.DisplayErrorMessage(message, caption);
		}
		public DialogResult DisplayYesNoDialog(string message, string caption) {
			return userInterface.DisplayYesNoDialog(message, caption);
		}

		public enum AuthenticationStatus { LogOnError, NotLoggedOn, LoggedOnLocally, LoggedOn, GuestLoggedOnLocally, GuestLoggedOn }
		/// <summary>
		/// Undecided follows DoNotParticipate = -1, so it is 0; MinimalParticipation,
		/// FullParticipation and FullParticipationPlusCrawl are 1, 2 and 3.
		/// </summary>
		public enum NodeStatisticsParticipation {
			DoNotParticipate = -1,
			Undecided,
			MinimalParticipation,
			FullParticipation,
			FullParticipationPlusCrawl
		}
	}
}
