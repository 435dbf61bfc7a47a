/*
 * Holds the state of the user this client runs as: identity fields, cookies, server address,
 * level, group memberships, and private snapshots of three tickers. Each ticker setter (tracked
 * nodes, personal session, user search) compares the incoming ticker with its snapshot. It builds
 * an HTML list of what changed, adds a Notification to the client's matching notification list,
 * and then refreshes the snapshot through its SetCached method. The first value given to a setter
 * seeds the snapshot and is then compared with that copy. Memberships are read lazily from the
 * client's OtherUsers ticker, and Level and UserName reload from the client database on demand.
 * The user-search setter also writes changed writeups to the database, soft-deletes vanished ones
 * and requests their parent nodes again in the background.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;

namespace E2Explorer
{
	/// <summary>
	/// Defines everything that should be known about a User (the verbose kind)
	/// </summary>
	public class ClientUser
	{
		/// <summary>
		/// Becomes true only when SetMemberships finds this user's NodeId among the other users.
		/// Until then, every read of IsAdmin, IsEditor or IsEDevMember repeats the search.
		/// </summary>
		private bool lookedUpMemberships = false;
		private bool isAdmin = false;
		private bool isEDevMember = false;
		private bool isEditor = false;

		private int userId = 0;
		private int nodeId = 0;
		private int level = 0;
		/// <summary>
		/// Shared by all three ticker setters. It is set to true the first time any snapshot is
		/// seeded and is not reset anywhere in this class.
		/// </summary>
		private bool allowSetCachedTickers = false;

		/// <summary>
		/// Snapshots built field by field by the SetCached methods, each holding its own node and
		/// writeup objects. They act as the baseline that the next ticker of the same kind is
		/// compared against.
		/// </summary>
		private UserSearchTicker cachedUserSearchTicker = null;
		private PersonalSessionTicker cachedPersonalSessionTicker = null;
		private TrackedNodesTicker cachedTrackedNodesTicker = null;
		private E2Client client = null;

		/// <summary>
		/// Default name, which the two-argument constructor also uses when it is given a null name.
		/// </summary>
		private string userName = "Guest User";

		private DateTime userSince = DateTime.Now;

		// We need a cookie store to be able to access the site to retrieve our log-in state and such
		private CookieCollection cookies = new CookieCollection();

		// The (E2) server on which this user resides
		private Uri server = new Uri("http://www.everything2.com");

		// We want to know how old this information is
		private DateTime lastStatusUpdate = DateTime.Now.AddYears(-1);


		/// <summary>
		/// Stores only the client; every other field keeps its initializer value until a loader or
		/// setter fills it.
		/// </summary>
		public ClientUser(E2Client client)
		{
			this.client = client;
		}

		
		/// <summary>
		/// The base constructor runs first, so a null client is still stored before the early
		/// return. The name is stored untrimmed here, unlike through the UserName setter, and is
		/// copied onto client.User before the database is asked to fill this object's fields.
		/// </summary>
		public ClientUser(E2Client client, string userName) : this(client)
		{
			if (client == null) return;
			if (userName == null) userName = "Guest User";

			this.userName = userName;
			client.User.UserName = userName;
			client.Database.LoadClientUser(this, userName);
		}


		public DateTime UserSince
		{
			get
			{
				return userSince;
			}
			set
			{
				userSince = value;
			}
		}

		/// <summary>
		/// Identifies this user when SetMemberships scans other users and when the Level setter
		/// builds the user node it requests.
		/// </summary>
		public int NodeId
		{
			get
			{
				return nodeId;
			}
			set
			{
				nodeId = value;
			}
		}

		/// <summary>
		/// Unlike Server, this setter accepts null.
		/// </summary>
		public CookieCollection Cookies
		{
			get
			{
				return cookies;
			}
			set
			{
				cookies = value;
			}
		}

		/// <summary>
		/// Lazily fills all three membership flags on first read. If the user is not in the
		/// OtherUsers list, the flag stays false and the lookup runs again on the next read.
		/// </summary>
		public bool IsAdmin
		{
			get
			{
				if (!lookedUpMemberships)
					SetMemberships();
				
				return isAdmin;
			}
		}

		public bool IsEditor
		{
			get
			{
				if (!lookedUpMemberships)
					SetMemberships();

				return isEditor;
			}
		}

		public bool IsEDevMember
		{
			get
			{
				if (!lookedUpMemberships)
					SetMemberships();

				return isEDevMember;
			}
		}

		/// <summary>
		/// Read by the UserName getter to decide whether the database copy is more than 15 minutes
		/// old.
		/// </summary>
		public DateTime LastStatusUpdate
		{
			get
			{
				return lastStatusUpdate;
			}
			set
			{
				lastStatusUpdate = value;
			}
		}


		/// <summary>
		/// A level of zero or below counts as not yet known.
		/// </summary>
		public int Level
		{
			get
			{
				// Reloads from the database first. If the level is still not positive, it assigns
				// -2 through the setter, which queries the server. For example, with level 0 and
				// no database value, the setter fetches the user node. If that lookup throws,
				// level stays 0 because it is not positive, and 0 is returned. Every such read
				// repeats both lookups.
				if (level <= 0)
				{
					client.Database.LoadClientUser(this, userName);

					if (level <= 0)
					{
						this.Level = -2;
					}
				}

				return level;
			}
			// Any value different from the current one triggers a server fetch of the user node,
			// and the level read from that node is what gets stored. The assigned value is kept
			// only when the fetch or cast throws and the current level is already positive.
			set
			{
				if (level != value)
				{
					Node n = NodeBase.CreateInstance(client);
					n.NodeType = "user";
					n.NodeId = this.NodeId;
					n.Title = this.UserName;
					// RequestFromServer fills the bare node, which is built from this user's
					// NodeId and name with type "user". Node.CreateInstance then returns a typed
					// node, which the cast below expects to be a User.
					n.RequestFromServer();

					n = Node.CreateInstance(client, n);

					// Any exception from the cast or the Level read is caught, so a failed lookup
					// never escapes the setter.
					try
					{
						level = ((User)n).Level;
					}
					catch (Exception)
					{
						if (level > 0)
							level = value;
					}
				}
			}
		}

		/// <summary>
		/// Null assignments are ignored, so Server always keeps a usable Uri starting from its
		/// default.
		/// </summary>
		public Uri Server
		{
			get
			{
				return server;
			}
			set
			{
				if (value != null)
					server = value;
			}
		}

		/// <summary>
		/// Set-only. For each incoming tracked node, the matching snapshot entry is found by
		/// NodeCacheId and each field is compared, producing one notification per changed node.
		/// Nodes with no snapshot match produce nothing here.
		/// </summary>
		public TrackedNodesTicker TrackedNodesTicker
		{
			set
			{
				if (value != null)
				{
					// The first ticker only seeds the snapshot and raises the shared flag, so the
					// comparison below then runs against an identical copy.
					if (cachedTrackedNodesTicker == null)
					{
						// Assign a copy of the value to our cache
						this.SetCachedTrackedNodesTicker(value);
						allowSetCachedTickers = true;
					}

					if (allowSetCachedTickers)
					{
						StringBuilder sb = new StringBuilder();
						Notification.NotificationType notifType = Notification.NotificationType.Neutral;
						int diff;

						// Compare to the cache
						foreach (CachedNode newCN in value.TrackedNodes)
						{
							// Reset for every node, so each notification carries only that node's
							// changes and its own combined mood.
							notifType = Notification.NotificationType.Neutral;
							sb.Length = 0;

							// The inner loop does not break on a match, so an id appearing twice
							// in the snapshot adds its differences twice.
							foreach (CachedNode cachedCN in cachedTrackedNodesTicker.TrackedNodes)
							{
								if (newCN.NodeCacheId == cachedCN.NodeCacheId)
								{
									if (newCN.Title != cachedCN.Title)
									{
										sb.Append("<li>Title has been changed from " + WebUtility.HtmlEncode(cachedCN.Title) + "</li>");
									}

									if (newCN.AuthorId != cachedCN.AuthorId)
									{
										sb.Append("<li>Author has changed.</li>");
									}

									if (newCN.Cools != cachedCN.Cools)
									{
										// For example, cools going from 3 to 5 gives diff 2, which
										// appends "Received 2 new C!s" and pushes the mood toward
										// Good.
										diff = newCN.Cools - cachedCN.Cools;
										if (diff == 1)
										{
											sb.Append("<li>Received 1 new C!</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff > 1)
										{
											sb.Append("<li>Received " + diff + " new C!s</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff == -1)
										{
											sb.Append("<li>Lost a C!</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										else if (diff < -1)
										{
											sb.Append("<li>Lost " + Math.Abs(diff) + " C!s</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
									}

									if (newCN.DocText != cachedCN.DocText)
									{
										sb.Append("Content has changed.");
									}

									// Compares net votes, meaning up minus down. For example, the
									// cached 5 up and 1 down (net 4) against a new 6 up and 1 down
									// (net 5) gives "Reputation increased by 1". The upvote block
									// below then adds "Received an upvote" for the same change.
									if ((newCN.UpVotes - newCN.DownVotes) != (cachedCN.UpVotes - cachedCN.DownVotes))
									{
										diff = (newCN.UpVotes - newCN.DownVotes) - (cachedCN.UpVotes - cachedCN.DownVotes);

										if (diff > 0)
										{
											sb.Append("<li>Reputation increased by " + diff + "</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff < 0)
										{
											sb.Append("<li>Reputation decreased by " + Math.Abs(diff) + "</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
									}

									if (newCN.UpVotes != cachedCN.UpVotes)
									{
										diff = newCN.UpVotes - cachedCN.UpVotes;
										if (diff == 1)
										{
											sb.Append("<li>Received an upvote</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff > 1)
										{
											sb.Append("<li>Received " + diff + " upvotes</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff == -1)
										{
											sb.Append("<li>Lost an upvote</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										else if (diff < -1)
										{
											sb.Append("<li>Lost " + Math.Abs(diff) + " upvotes</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
									}

									// Direction is inverted for downvotes: gaining one is Bad and
									// losing one is Good.
									if (newCN.DownVotes != cachedCN.DownVotes)
									{
										diff = newCN.DownVotes - cachedCN.DownVotes;
										if (diff == 1)
										{
											sb.Append("<li>Received a downvote</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										else if (diff > 1)
										{
											sb.Append("<li>Received " + diff + " downvotes</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										else if (diff == -1)
										{
											sb.Append("<li>Lost a downvote</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff < -1)
										{
											sb.Append("<li>Lost " + Math.Abs(diff) + " downvotes</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
									}

									if (newCN.Experience != cachedCN.Experience)
									{
										diff = newCN.Experience - cachedCN.Experience;
										if (diff > 0)
										{
											sb.Append("<li>Gained " + diff + " XP.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff < 0)
										{
											sb.Append("<li>Lost " + Math.Abs(diff) + " XP.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
									}

									// A change in last-seen time is listed but does not affect the
									// notification mood.
									if (newCN.LastSeen != cachedCN.LastSeen)
									{
										sb.Append("<li>Last seen " + newCN.LastSeen.ToString() + "</li>");
									}

									if (newCN.ParentNodeId != cachedCN.ParentNodeId)
									{
										sb.Append("<li>Node has been moved.</li>");
									}

									// Level changes are reported using the new level number, not
									// the size of the step.
									if (newCN.UserLevel != cachedCN.UserLevel)
									{
										diff = newCN.UserLevel - cachedCN.UserLevel;
										if (diff > 0)
										{
											sb.Append("<li>Moved up to level " + newCN.UserLevel + "</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff < 0)
										{
											sb.Append("<li>Moved down to level " + newCN.UserLevel + "</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										
									}

									if (newCN.WriteUpCount != cachedCN.WriteUpCount)
									{
										diff = newCN.WriteUpCount - cachedCN.WriteUpCount;
										if (diff == 1)
										{
											sb.Append("<li>Added a new writeup.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff > 1)
										{
											sb.Append("<li>Added " + diff + " new writeups.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
										}
										else if (diff == -1)
										{
											sb.Append("<li>Had a writeup deleted.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
										else if (diff < -1)
										{
											sb.Append("<li>Had " + Math.Abs(diff) + " writeups deleted.</li>");
											notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
										}
									}
								}
							}

							// If we have any changes, notify
							if (sb.Length > 0)
							{
								// Only nodes with at least one listed change are reported. The
								// title and node type are HTML-encoded, and the mood is whatever
								// GetNotificationType left after all of this node's comparisons.
								// The snapshot is refreshed after the loop, so the next ticker is
								// compared against this one.
								client.TrackedNodesNotifications.Add(new Notification("<b>" + WebUtility.HtmlEncode(newCN.Title) + " (" + WebUtility.HtmlEncode(newCN.NodeType) + ")</b><ul>" + sb.ToString() + "</ul>", notifType));
							}
						}

						// Sync up the cache to reflect what's actually been cached
						SetCachedTrackedNodesTicker(value);
					}
				}
			}
		}

		/// <summary>
		/// Creates the snapshot ticker on first use from the client's Interfaces ticker. It then
		/// copies the header fields and rebuilds the tracked-node list with fresh CachedNode
		/// objects, so the snapshot shares no node instances with the incoming ticker. Clearing
		/// before refilling keeps nodes dropped from the new ticker from lingering in the baseline.
		/// </summary>
		private void SetCachedTrackedNodesTicker(TrackedNodesTicker tnt)
		{
			if (cachedTrackedNodesTicker == null)
				cachedTrackedNodesTicker = new TrackedNodesTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);

			cachedTrackedNodesTicker.Author = tnt.Author;
			cachedTrackedNodesTicker.Content = tnt.Content;
			cachedTrackedNodesTicker.CreateTime = tnt.CreateTime;
			cachedTrackedNodesTicker.DocText = tnt.DocText;
			cachedTrackedNodesTicker.NodeId = tnt.NodeId;
			cachedTrackedNodesTicker.NodeType = tnt.NodeType;
			cachedTrackedNodesTicker.NodeTypeId = tnt.NodeTypeId;
			cachedTrackedNodesTicker.ParameterDisplayType = tnt.ParameterDisplayType;
			cachedTrackedNodesTicker.ParameterLinksNoParse = tnt.ParameterLinksNoParse;
			cachedTrackedNodesTicker.RequestedTitle = tnt.RequestedTitle;
			cachedTrackedNodesTicker.Title = tnt.Title;

			cachedTrackedNodesTicker.TrackedNodes.Clear();

			CachedNode cn;
			foreach (CachedNode trackedNode in tnt.TrackedNodes)
			{
				cn = new CachedNode();
				cn.AuthorId = trackedNode.AuthorId;
				cn.Cools = trackedNode.Cools;
				cn.CreateTime = trackedNode.CreateTime;
				cn.DocText = trackedNode.DocText;
				cn.DownVotes = trackedNode.DownVotes;
				cn.Experience = trackedNode.Experience;
				cn.LastSeen = trackedNode.LastSeen;
				cn.NodeCacheId = trackedNode.NodeCacheId;
				cn.NodeId = trackedNode.NodeId;
				cn.NodeType = trackedNode.NodeType;
				cn.ParentNodeId = trackedNode.ParentNodeId;
				cn.Reputation = trackedNode.Reputation;
				cn.Title = trackedNode.Title;
				cn.UpVotes = trackedNode.UpVotes;
				cn.UserLevel = trackedNode.UserLevel;
				cn.WriteUpCount = trackedNode.WriteUpCount;
				cachedTrackedNodesTicker.TrackedNodes.Add(cn);				
			}
		}

		/// <summary>
		/// Set-only. Compares the personal session ticker with its snapshot and gathers one "Status
		/// Updates" notification. XP, trinket-gain and level changes also pop a notification
		/// window. The snapshot is refreshed even when the notification is not added.
		/// </summary>
		public PersonalSessionTicker PersonalSessionTicker
		{
			set
			{
				if (value != null)
				{
					if (cachedPersonalSessionTicker == null)
					{
						// Assign a copy of the value to our cache
						this.SetCachedPersonalSessionTicker(value);
						allowSetCachedTickers = true;
					}

					if (allowSetCachedTickers)
					{
						StringBuilder sb = new StringBuilder();
						Notification.NotificationType notifType = Notification.NotificationType.Neutral;
						// Compare to the cached copy
						if (cachedPersonalSessionTicker.BorgStatus != value.BorgStatus)
						{
							sb.Append("<li>Borg Status Changed: " + value.BorgStatus + "</li>");
							// A BorgStatusValue of 0 counts as Good and any other value as Bad.
							if (value.BorgStatusValue == 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
						}

						if (cachedPersonalSessionTicker.Experience != value.Experience)
						{
							// The values are known to differ, so the else branch only handles a
							// strict loss. For example, 100 to 95 gives "Doh! You lost 5 XP!" with
							// a Bad mood.
							int diff = value.Experience - cachedPersonalSessionTicker.Experience;
							if (diff > 0)
							{
								sb.Append("<li>You gained " + diff + " XP!</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
								client.UserInterface.DisplayNotificationWindow("You gained " + diff + " XP!");
							}
							else
							{
								sb.Append("<li>Doh! You lost " + Math.Abs(diff) + " XP!</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
								client.UserInterface.DisplayNotificationWindow("You lost " + Math.Abs(diff) + " XP!");
							}
						}

						// Any change of the message is treated as Bad, including a change to a
						// different or empty text.
						if (cachedPersonalSessionTicker.ForbiddanceMessage != value.ForbiddanceMessage)
						{
							sb.Append("<li>The gods hath spoken: &quot;" + WebUtility.HtmlEncode(value.ForbiddanceMessage) + "&quot;</li>");
							notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
						}

						if (cachedPersonalSessionTicker.GoldenTrinkets != value.GoldenTrinkets)
						{
							int diff = value.GoldenTrinkets - cachedPersonalSessionTicker.GoldenTrinkets;
							// A loss of exactly one trinket is listed but leaves the mood
							// unchanged, while larger losses make it Bad.
							if (diff == 1)
							{
								sb.Append("<li>You have earned a shiny [Golden Trinket].</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
								client.UserInterface.DisplayNotificationWindow("You gained " + diff + " Karma!");
							}
							else if (diff > 1)
							{
								sb.Append("<li>You have received " + diff + " shiny [Golden Trinket]s.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
								client.UserInterface.DisplayNotificationWindow("You gained " + diff + " Karma!");
							}
							else if (diff == -1)
							{
								sb.Append("<li>You have lost a [Golden Trinket].</li>");
							}
							else if (diff < -1)
							{
								sb.Append("<li>You have lost " + Math.Abs(diff) + " [Golden Trinket]s.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							}
						}

						// The cached level must be positive, so moving from an unknown level of 0
						// to a real one is not reported. In that case Level is not set here
						// either.
						if (cachedPersonalSessionTicker.Level != value.Level && cachedPersonalSessionTicker.Level > 0)
						{
							int diff = value.Level - cachedPersonalSessionTicker.Level;
							if (diff > 0)
							{
								sb.Append("<li>You have moved up to level " + value.Level + "</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
								client.UserInterface.DisplayNotificationWindow("You have moved up to level " + value.Level);
							}
							else
							{
								sb.Append("<li>You dropped down to level " + value.Level + "</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
								client.UserInterface.DisplayNotificationWindow("You have dropped down to level " + value.Level);
							}
							// Goes through the Level setter, which, because the value differs,
							// fetches the user node from the server and stores the level found
							// there.
							this.Level = value.Level;
						}

						if (cachedPersonalSessionTicker.WriteUpCount != value.WriteUpCount)
						{
							int diff = value.WriteUpCount - cachedPersonalSessionTicker.WriteUpCount;
							if (diff == 1)
							{
								sb.Append("<li>A new writeup has been added.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							}
							else if (diff > 1)
							{
								sb.Append("<li>" + diff + " new writeups have been added.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							}
							else if (diff == -1)
							{
								sb.Append("<li>A writeup has been deleted.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							}
							else if (diff < -1)
							{
								sb.Append("<li>" + Math.Abs(diff) + " writeups have been deleted.</li>");
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							}
						}

						// If we have any changes, notify
						if (sb.Length > 0 && client.Tickers.ContainsKey(Ticker.TickerType.Session))
						{
							Notification n = new Notification("<b>Status Updates</b><ul>" + sb.ToString() + "</ul>", notifType);
							client.SessionNotifications.Add(n);
						}

						// Sync up the cache to reflect what's actually been cached
						SetCachedPersonalSessionTicker(value);
					}
				}
			}
		}

		/// <summary>
		/// Creates the snapshot on first use from the Interfaces ticker, then copies every listed
		/// property. The current room and user are copied by NodeId and Title into the snapshot's
		/// own objects rather than by replacing them. The personal node list is cleared and
		/// refilled so it mirrors the incoming list exactly.
		/// </summary>
		private void SetCachedPersonalSessionTicker(PersonalSessionTicker pst)
		{
			if (cachedPersonalSessionTicker == null)
				cachedPersonalSessionTicker = new PersonalSessionTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);

			cachedPersonalSessionTicker.Author = pst.Author;
			cachedPersonalSessionTicker.BorgStatus = pst.BorgStatus;
			cachedPersonalSessionTicker.BorgStatusValue = pst.BorgStatusValue;
			cachedPersonalSessionTicker.Content = pst.Content;
			cachedPersonalSessionTicker.CoolsLeft = pst.CoolsLeft;
			cachedPersonalSessionTicker.CreateTime = pst.CreateTime;

			cachedPersonalSessionTicker.CurrentRoom.NodeId = pst.CurrentRoom.NodeId;
			cachedPersonalSessionTicker.CurrentRoom.Title = pst.CurrentRoom.Title;

			cachedPersonalSessionTicker.CurrentUser.NodeId = pst.CurrentUser.NodeId;
			cachedPersonalSessionTicker.CurrentUser.Title = pst.CurrentUser.Title;

			cachedPersonalSessionTicker.DocText = pst.DocText;
			cachedPersonalSessionTicker.Experience = pst.Experience;
			cachedPersonalSessionTicker.ExperienceRequiredForNextLevel = pst.ExperienceRequiredForNextLevel;
			cachedPersonalSessionTicker.ForbiddanceMessage = pst.ForbiddanceMessage;
			cachedPersonalSessionTicker.GoldenTrinkets = pst.GoldenTrinkets;
			cachedPersonalSessionTicker.Karma = pst.Karma;
			cachedPersonalSessionTicker.Level = pst.Level;
			cachedPersonalSessionTicker.NextLevel = pst.NextLevel;
			cachedPersonalSessionTicker.NodeId = pst.NodeId;
			cachedPersonalSessionTicker.NodeType = pst.NodeType;
			cachedPersonalSessionTicker.NodeTypeId = pst.NodeTypeId;
			cachedPersonalSessionTicker.ParameterDisplayType = pst.ParameterDisplayType;
			cachedPersonalSessionTicker.ParameterLinksNoParse = pst.ParameterLinksNoParse;

			cachedPersonalSessionTicker.PersonalNodes.Clear();
			foreach (string s in pst.PersonalNodes)
			{
				cachedPersonalSessionTicker.PersonalNodes.Add(s);
			}

			cachedPersonalSessionTicker.RequestedTitle = pst.RequestedTitle;
			cachedPersonalSessionTicker.ServerTime = pst.ServerTime;
			cachedPersonalSessionTicker.ServerTimeValue = pst.ServerTimeValue;
			cachedPersonalSessionTicker.Title = pst.Title;
			cachedPersonalSessionTicker.VotesLeft = pst.VotesLeft;
			cachedPersonalSessionTicker.WriteUpCount = pst.WriteUpCount;
			cachedPersonalSessionTicker.WriteUpsRequiredForNextLevel = pst.WriteUpsRequiredForNextLevel;
			cachedPersonalSessionTicker.XP = pst.XP;
			cachedPersonalSessionTicker.XPChange = pst.XPChange;
		}

		/// <summary>
		/// Set-only. It runs in stages: the reputation statistics, upvotes, downvotes and cools
		/// each add their own notification when they change. Each writeup is then compared by
		/// NodeId, and writeups missing from the new list are soft-deleted. The snapshot is then
		/// refreshed, changed writeups are saved as tracked nodes, and the parents of some changed
		/// writeups are requested again.
		/// </summary>
		public UserSearchTicker UserSearchTicker
		{
			set
			{
				if (value != null)
				{
					if (cachedUserSearchTicker == null)
					{
						// Assign a copy of the value to our cache
						this.SetCachedUserSearchTicker(value);
						allowSetCachedTickers = true;
					}

					if (allowSetCachedTickers)
					{
						// Holds writeups whose cools changed or that were newly marked for
						// destruction. Their parent nodes are blanked and requested after the
						// snapshot is refreshed.
						ArrayList writeUpsToRequeue = new ArrayList();
						Notification n;
						// Holds the NodeIds of writeups with saved-worthy changes. These are
						// matched later against the refreshed snapshot, so the stored values are
						// the new ones.
						ArrayList trackedNodesToSave = new ArrayList();
						bool wasFound;
						bool shouldSave;
						StringBuilder sb = new StringBuilder();
						int diff;
						decimal decDiff;
						Notification.NotificationType notifType = Notification.NotificationType.Neutral;

						// Compare to the cached copy						
						// Weight the message based on the output (how good is it?)
						if ((value.AverageWriteUpReputation != cachedUserSearchTicker.AverageWriteUpReputation) ||
							(value.AverageWriteUpTrueReputation != cachedUserSearchTicker.AverageWriteUpTrueReputation) ||
							(value.MedianReputation != cachedUserSearchTicker.MedianReputation) ||
							(value.Merit != cachedUserSearchTicker.Merit) ||
							(value.GetReputationModesString() != cachedUserSearchTicker.GetReputationModesString()) ||
							(value.TotalReputation != cachedUserSearchTicker.TotalReputation) ||
							(value.TotalTrueReputation != cachedUserSearchTicker.TotalTrueReputation))
						{
							sb = new StringBuilder();
							notifType = Notification.NotificationType.Neutral;

							// In these statistic blocks a rise is combined through
							// GetNotificationType, but a fall sets Bad directly. For example,
							// merit up gives Good, an average drop forces Bad, and a median rise
							// then gives GetNotificationType(Bad, Good), which is Neutral.
							decDiff = value.Merit - cachedUserSearchTicker.Merit;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Merit: " + Math.Round(value.Merit, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = value.AverageWriteUpReputation - cachedUserSearchTicker.AverageWriteUpReputation;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Average Reputation: " + Math.Round(value.AverageWriteUpReputation, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = value.AverageWriteUpTrueReputation - cachedUserSearchTicker.AverageWriteUpTrueReputation;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							// The true-reputation line is left out when its change equals the
							// plain average's change. For example, if both rose by 0.5, only the
							// "Average Reputation" line appears. The mood is still adjusted either
							// way.
							if (decDiff != 0 && decDiff != value.AverageWriteUpReputation - cachedUserSearchTicker.AverageWriteUpReputation)
							{
								sb.Append("<li>Average <em>True</em> Reputation: " + Math.Round(value.AverageWriteUpTrueReputation, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = value.MedianReputation - cachedUserSearchTicker.MedianReputation;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Median Reputation: " + Math.Round(value.MedianReputation, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							if (value.GetReputationModesString() != cachedUserSearchTicker.GetReputationModesString())
							{
								// Shows the new modes, followed by the old modes in brackets.
								sb.Append("<li>Mode(s): " + value.GetReputationModesString() + " (" + cachedUserSearchTicker.GetReputationModesString() + ")</li>\r\n");
							}

							// The raw difference is converted to decimal so it can share decDiff
							// and the same rounding and sign formatting.
							decDiff = (decimal)(value.TotalReputation - cachedUserSearchTicker.TotalReputation);
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Total Reputation: " + value.TotalReputation + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = (decimal)(value.TotalTrueReputation - cachedUserSearchTicker.TotalTrueReputation);
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							// The total true reputation is suppressed on the same rule as the
							// average: it is hidden when its change equals the plain total's
							// change.
							if (decDiff != 0 && decDiff != (decimal)(value.TotalReputation - cachedUserSearchTicker.TotalReputation))
							{
								sb.Append("<li>Total <em>True</em> Reputation: " + value.TotalTrueReputation + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							n = new Notification("<ul>\r\n" + sb.ToString() + "</ul>\r\n", notifType);
							client.UserSearchNotifications.Add(n);
						}

						if (value.AverageUpVotesPerWriteUp != cachedUserSearchTicker.AverageUpVotesPerWriteUp ||
							value.TotalUpVotes != cachedUserSearchTicker.TotalUpVotes)
						{
							// The shared builder is emptied rather than replaced before each
							// following block.
							sb.Length = 0;
							notifType = Notification.NotificationType.Neutral;

							decDiff = value.AverageUpVotesPerWriteUp - cachedUserSearchTicker.AverageUpVotesPerWriteUp;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Average Upvotes: " + Math.Round(value.AverageUpVotesPerWriteUp, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = (decimal)(value.TotalUpVotes - cachedUserSearchTicker.TotalUpVotes);
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Total Upvotes: " + value.TotalUpVotes + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
								// The popup window appears only for gains. Losses are shown only
								// in the notification list.
								if (decDiff > 0)
									client.UserInterface.DisplayNotificationWindow("You gained " + decDiff + " upvote(s)");
							}

							n = new Notification("<ul>" + sb.ToString() + "</ul>\r\n", notifType);
							client.UserSearchNotifications.Add(n);
						}

						if (value.AverageDownVotesPerWriteUp != cachedUserSearchTicker.AverageDownVotesPerWriteUp ||
							value.TotalDownVotes != cachedUserSearchTicker.TotalDownVotes)
						{
							sb.Length = 0;
							notifType = Notification.NotificationType.Neutral;

							decDiff = value.AverageDownVotesPerWriteUp - cachedUserSearchTicker.AverageDownVotesPerWriteUp;
							// Inverted meaning: more downvotes is Bad and fewer is Good, with Good
							// set directly, mirroring how the other blocks force Bad.
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Good;
							if (decDiff != 0)
							{
								sb.Append("<li>Average Downvotes: " + Math.Round(value.AverageDownVotesPerWriteUp, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
							}

							decDiff = (decimal)(value.TotalDownVotes - cachedUserSearchTicker.TotalDownVotes);
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Good;
							if (decDiff != 0)
							{
								sb.Append("<li>Total Downvotes: " + value.TotalDownVotes + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>\r\n");
								if (decDiff > 0)
									client.UserInterface.DisplayNotificationWindow("You got " + decDiff + " downvote(s)");
							}

							n = new Notification("<ul>\r\n" + sb.ToString() + "</ul>\r\n", notifType);
							client.UserSearchNotifications.Add(n);
						}

						// Entered only when the cool total changes, so a shift in the average
						// alone is not reported. Here a falling average is combined through
						// GetNotificationType instead of being forced to Bad.
						if (value.TotalCools != cachedUserSearchTicker.TotalCools)
						{
							sb.Length = 0;
							notifType = Notification.NotificationType.Neutral;

							decDiff = value.AverageCoolsPerWriteUp - cachedUserSearchTicker.AverageCoolsPerWriteUp;
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
							if (decDiff != 0)
							{
								sb.Append("<li>Average Cools per Writeup: " + Math.Round(value.AverageCoolsPerWriteUp, 2) + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(value.AverageCoolsPerWriteUp - cachedUserSearchTicker.AverageCoolsPerWriteUp, 2) + ")</li>");
							}

							decDiff = (decimal)(value.TotalCools - cachedUserSearchTicker.TotalCools);
							if (decDiff > 0)
								notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
							else if (decDiff < 0)
								notifType = Notification.NotificationType.Bad;
							if (decDiff != 0)
							{
								sb.Append("<li>Total Cools: " + value.TotalCools + " (");
								if (decDiff > 0)
									sb.Append("+");
								sb.Append(Math.Round(decDiff, 2) + ")</li>");
								if (decDiff > 0)
									client.UserInterface.DisplayNotificationWindow("You got " + decDiff + " cools(s)");

							}

							n = new Notification("<ul>\r\n" + sb.ToString() + "</ul>\r\n", notifType);
							client.UserSearchNotifications.Add(n);
						}

						// Holds the incoming writeup list's SyncRoot while iterating, so code
						// locking the same root cannot change the list mid-loop.
						lock (value.WriteUps.SyncRoot)
						{
							// Loop through the current writeups list
							foreach (UserSearchWriteUp usw in value.WriteUps)
							{
								wasFound = false;
								shouldSave = false;
								sb.Length = 0;
								notifType = Notification.NotificationType.Neutral;

								// A linear search of the snapshot by writeup NodeId that stops at
								// the first match.
								foreach (UserSearchWriteUp usw2 in cachedUserSearchTicker.WriteUps)
								{
									if (usw.WriteUp.NodeId == usw2.WriteUp.NodeId)
									{
										wasFound = true;

										if (usw.WriteUp.Title != usw2.WriteUp.Title)
										{
											sb.Append("<li>Renamed from: " + WebUtility.HtmlEncode(usw2.WriteUp.Title) + "</li>");
										}

										if (usw.WriteUpType != usw2.WriteUpType)
										{
											sb.Append("<li>Type changed from: " + usw2.WriteUpType + "</li>");
										}

										if (usw.Cools != usw2.Cools)
										{
											writeUpsToRequeue.Add(usw);

											diff = usw.Cools - usw2.Cools;

											// Because diff is non-zero, the final else covers
											// every loss of two or more.
											if (diff == 1)
											{
												sb.Append("<li>You got a new C! (" + usw.Cools + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else if (diff > 1)
											{
												sb.Append("<li>You got " + diff + " new C!s (" + usw.Cools + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else if (diff == -1)
											{
												sb.Append("<li>You lost a C! (" + usw.Cools + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											else
											{
												sb.Append("<li>You lost " + Math.Abs(diff) + " C!s (" + usw.Cools + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}

											shouldSave = true;
										}

										// Reputation, vote, destruction and move changes all mark
										// the writeup for saving, but only cool changes and new
										// destruction marks queue its parent for a refresh.
										if (usw.Reputation != usw2.Reputation)
										{
											diff = usw.Reputation - usw2.Reputation;
											if (diff > 0)
											{
												sb.Append("<li>You gained " + diff + " in reputation (" + usw.Reputation + ").</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else if (diff < 0)
											{
												sb.Append("<li>You lost " + Math.Abs(diff) + " in reputation (" + usw.Reputation + ").</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											shouldSave = true;
										}

										if (usw.UpVotes != usw2.UpVotes)
										{
											diff = usw.UpVotes - usw2.UpVotes;
											if (diff == 1)
											{
												sb.Append("<li>You got 1 Upvote (" + usw.UpVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else if (diff > 1)
											{
												sb.Append("<li>You got " + diff + " Upvotes (" + usw.UpVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else if (diff == -1)
											{
												sb.Append("<li>You lost 1 Upvote (" + usw.UpVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											else
											{
												sb.Append("<li>You lost " + Math.Abs(diff) + " Upvotes (" + usw.UpVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											shouldSave = true;
										}

										if (usw.DownVotes != usw2.DownVotes)
										{
											diff = usw.DownVotes - usw2.DownVotes;
											if (diff == 1)
											{
												sb.Append("<li>You got 1 Downvote (" + usw.DownVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											else if (diff > 1)
											{
												sb.Append("<li>You got " + diff + " Downvotes (" + usw.DownVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Bad);
											}
											else if (diff == -1)
											{
												sb.Append("<li>You lost a Downvote (" + usw.DownVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											else
											{
												sb.Append("<li>You lost " + Math.Abs(diff) + " Downvotes (" + usw.DownVotes + ")</li>");
												notifType = GetNotificationType(notifType, Notification.NotificationType.Good);
											}
											shouldSave = true;
										}

										// Reported only on the transition from unmarked to marked,
										// so a writeup that stays marked is not announced again.
										if (usw.IsMarkedForDestruction && !usw2.IsMarkedForDestruction)
										{
											writeUpsToRequeue.Add(usw);
											sb.Append("<li>This is going to be deleted.</li>");
											shouldSave = true;
										}

										if (usw.Parent.NodeId != usw2.Parent.NodeId)
										{
											sb.Append("<li>This writeup has been moved.</li>");
											shouldSave = true;
										}

										// Something happened...
										if (sb.Length > 0)
										{
											n = new Notification("<b>" + WebUtility.HtmlEncode(usw.WriteUp.Title) + "</b><ul>" + sb.ToString() + "</ul>", notifType);
											client.UserSearchNotifications.Add(n);
										}

										if (shouldSave)
										{
											// Saving happens after the snapshot refresh below,
											// which is why only the id is recorded here.
											trackedNodesToSave.Add(usw.WriteUp.NodeId);
										}

										// No need to search any more - we found the one with the NodeId
										break;
									}
								}

								// This means that it wasn't found in our previous lineup of writeups (that we tracked)
								if (!wasFound)
								{
									// Writeups absent from the snapshot are announced as new but
									// are not saved or requeued in this pass.
									n = new Notification("New writeup added (" + WebUtility.HtmlEncode(usw.WriteUp.Title) + ")", Notification.NotificationType.Good);
									client.UserSearchNotifications.Add(n);
								}
							}
						}

						// Check for deleted writeups by our user - no need to track them anymore in the tracked nodes list
						if (cachedUserSearchTicker.WriteUps.Count > 0)
						{
							// The reverse pass: any snapshot writeup with no NodeId match in the
							// incoming list is reported as deleted and soft-deleted in the
							// database. The lock is taken again for each snapshot entry.
							foreach (UserSearchWriteUp usw2 in cachedUserSearchTicker.WriteUps)
							{
								wasFound = false;

								lock (value.WriteUps.SyncRoot)
								{
									foreach (UserSearchWriteUp usw in value.WriteUps)
									{
										if (usw.WriteUp.NodeId == usw2.WriteUp.NodeId)
										{
											wasFound = true;
											break;
										}
									}

									if (!wasFound)
									{
										n = new Notification("One of your writeups has been deleted (" + WebUtility.HtmlEncode(usw2.WriteUp.Title) + ")", Notification.NotificationType.Bad);
										client.UserSearchNotifications.Add(n);
										// Mark it as deleted in the database (soft delete)
										client.Database.MarkCachedNodeAsDeleted(usw2.WriteUp.NodeId);
									}
								}
							}
						}

						// Sync up the cache to reflect what's actually been cached
						this.SetCachedUserSearchTicker(value);

						// Save any changes to the database
						foreach (UserSearchWriteUp usw3 in cachedUserSearchTicker.WriteUps)
						{
							// Runs over the refreshed snapshot, so each saved CachedNode carries
							// the new counts. The author id is looked up from the searched user's
							// name once per saved writeup, and WriteUpCount is fixed at 1 for a
							// single writeup.
							if (trackedNodesToSave.Contains(usw3.WriteUp.NodeId))
							{
								CachedNode cachedNode = new CachedNode();
								cachedNode.AuthorId = client.GetNodeId(value.ParameterSearchUser, "user", true);
								cachedNode.Cools = usw3.Cools;
								cachedNode.CreateTime = usw3.CreateTime;
								cachedNode.DownVotes = usw3.DownVotes;
								cachedNode.NodeId = usw3.WriteUp.NodeId;
								cachedNode.NodeType = "writeup";
								cachedNode.ParentNodeId = usw3.Parent.NodeId;
								cachedNode.Reputation = usw3.Reputation;
								cachedNode.Title = usw3.WriteUp.Title;
								cachedNode.UpVotes = usw3.UpVotes;
								cachedNode.WriteUpCount = 1;
								client.Database.InsertTrackedNode(cachedNode);
							}
						}

						// Requeue stuff where they need to be (with updated info)
						foreach (UserSearchWriteUp usw4 in writeUpsToRequeue)
						{
							// Mark the parent node as blank, so it appears in the beginning of the RequestQueue
							client.Database.MarkNodeAsBlank(usw4.Parent.NodeId);
							// A bare node holding only the parent's id is requested in the
							// background, after the parent was marked blank in the database.
							Node n2 = NodeBase.CreateInstance(client);
							n2.NodeId = usw4.Parent.NodeId;
							n2.RequestInBackground();
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the snapshot on first use from the Interfaces ticker. It copies the header and
		/// search parameters, then rebuilds the writeup list with new UserSearchWriteUp objects,
		/// copying parent and writeup ids and titles into their own objects. The aggregate figures
		/// compared by the setter, such as Merit and the totals, are not assigned directly in this
		/// method.
		/// </summary>
		private void SetCachedUserSearchTicker(UserSearchTicker ust)
		{
			if (cachedUserSearchTicker == null)
				cachedUserSearchTicker = new UserSearchTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);

			cachedUserSearchTicker.Author = ust.Author;
			cachedUserSearchTicker.Content = ust.Content;
			cachedUserSearchTicker.CreateTime = ust.CreateTime;
			cachedUserSearchTicker.DocText = ust.DocText;
			cachedUserSearchTicker.NodeId = ust.NodeId;
			cachedUserSearchTicker.NodeType = ust.NodeType;
			cachedUserSearchTicker.NodeTypeId = ust.NodeTypeId;
			cachedUserSearchTicker.ParameterDisplayType = ust.ParameterDisplayType;
			cachedUserSearchTicker.ParameterLinksNoParse = ust.ParameterLinksNoParse;
			cachedUserSearchTicker.ParameterNoLimit = ust.ParameterNoLimit;
			cachedUserSearchTicker.ParameterNoSort = ust.ParameterNoSort;
			cachedUserSearchTicker.ParameterSearchUser = ust.ParameterSearchUser;
			cachedUserSearchTicker.ParameterSort = ust.ParameterSort;
			cachedUserSearchTicker.ParameterStartAt = ust.ParameterStartAt;
			cachedUserSearchTicker.RequestedTitle = ust.RequestedTitle;
			cachedUserSearchTicker.Title = ust.Title;

			cachedUserSearchTicker.WriteUps.Clear();
			UserSearchWriteUp uSWriteUp;
			foreach (UserSearchWriteUp usw in ust.WriteUps)
			{
				uSWriteUp = new UserSearchWriteUp(client);
				uSWriteUp.Cools = usw.Cools;
				uSWriteUp.CreateTime = usw.CreateTime;
				uSWriteUp.DownVotes = usw.DownVotes;
				uSWriteUp.IsCreatedHidden = usw.IsCreatedHidden;
				uSWriteUp.IsMarkedForDestruction = usw.IsMarkedForDestruction;
				uSWriteUp.Parent.NodeId = usw.Parent.NodeId;
				uSWriteUp.Parent.Title = usw.Parent.Title;
				uSWriteUp.Reputation = usw.Reputation;
				uSWriteUp.UpVotes = usw.UpVotes;
				uSWriteUp.WriteUp.NodeId = usw.WriteUp.NodeId;
				uSWriteUp.WriteUp.Title = usw.WriteUp.Title;
				uSWriteUp.WriteUpType = usw.WriteUpType;
				cachedUserSearchTicker.WriteUps.Add(uSWriteUp);
			}
		}

		public int UserId
		{
			get
			{
				return userId;
			}
			set
			{
				userId = value;
			}
		}

		/// <summary>
		/// The getter can reload this object from the database, and the setter trims its value and
		/// ignores null.
		/// </summary>
		public string UserName
		{
			get
			{
				// Reload from DB every 15 min (if the user is online, and status is checked)
				if (this.LastStatusUpdate < DateTime.Now.AddMinutes(-15.0d))
				{
					// The timestamp is stamped before the load, so a slow or failing load is not
					// retried on every read. The field starts a year in the past, so the first
					// read always loads, and later reads load again only once 15 minutes have
					// passed.
					this.LastStatusUpdate = DateTime.Now;
					client.Database.LoadClientUser(this, userName);
				}

				return userName;
			}
			set
			{
				if (value != null)
					userName = value.Trim();
			}
		}

		/// <summary>
		/// Merges the mood of one more change into the running mood. Neutral or identical current
		/// values take the new type, while a conflict yields Neutral. For example, (Neutral, Good)
		/// gives Good, (Good, Bad) gives Neutral, and a following Good turns that Neutral back into
		/// Good, so a later change can override an earlier mix.
		/// </summary>
		private static Notification.NotificationType GetNotificationType(Notification.NotificationType currentType, Notification.NotificationType newType)
		{
			// If it's the same as the new type, there's no conflict, so reset it
			// Neutral is Neutral, so if we're setting it to Neutral there's no conflict either
			if (currentType != Notification.NotificationType.Neutral && currentType != newType)
				return Notification.NotificationType.Neutral;

			return newType;
		}

		/// <summary>
		/// Reads the OtherUsers ticker from the client and takes the three flags from the first
		/// entry whose user NodeId equals this user's. When no entry matches, nothing changes and
		/// the lookup flag stays false.
		/// </summary>
		private void SetMemberships()
		{
			OtherUsersTicker otherUsersTicker = (OtherUsersTicker)client.Tickers[Ticker.TickerType.OtherUsers];
			foreach (OtherUser ou in otherUsersTicker.OtherUsers)
			{
				if (ou.User.NodeId == this.NodeId)
				{
					isAdmin = ou.IsE2God;
					isEDevMember = ou.IsEdevite;
					isEditor = ou.IsContentEditor;
					lookedUpMemberships = true;
					break;
				}
			}
		}
	}
}
