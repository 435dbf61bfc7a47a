/*
 * Holds one writeup's fields, fills them from an XML element and writes them back as the same XML
 * shape, renders them as an HTML block with an action toolbar, and sends the user's actions to the
 * server. LoadFromXml calls Clear first, fills every field, then hands the user's own vote and
 * cool, and any cools the user has received, to background threads that write them into
 * client.Database. Vote and Cool record the action locally through CacheVote or CacheCool before
 * calling client.TellServer. The E2Client passed to the constructor is shared by every link, node
 * and cached record this class creates.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace E2Explorer
{
  /// <summary>
  /// Summary description for WriteUp.
  /// </summary>
  public class WriteUp
	{
		#region Enums

		/// <summary>
		/// Each member's numeric value is the value Update sends to the server as
		/// writeup_wrtype_writeuptype. Error is the only zero member.
		/// </summary>
		public enum WriteUpTypes
		{
			Essay=1873013,
			Event=1882121,
			Fiction=1871558,
			Idea=251,
			Log=1871573,
			Person=249,
			Personal=1721675,
			Place=252,
			Poetry=1871559,
			Recipe=1871705,
			Review=1871572,
			Thing=250,
			Definition=177599,
			Lede=1795854,
			Error=0
		}

		#endregion Enums
		
		#region Public Properties

		#region NodeId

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

		#endregion NodeId

		#region CreateTime

		public DateTime CreateTime
		{
			get
			{
				return createTime;
			}
			
			set
			{
				createTime = value;
			}
		}

		#endregion CreateTime

		#region NodeTypeId

		public int NodeTypeId
		{
			get
			{
				return nodeTypeId;
			}
			
			set
			{
				nodeTypeId = value;
			}
		}

		#endregion NodeTypeId

		#region IsMarkedForDestruction

		public bool IsMarkedForDestruction
		{
			get
			{
				return isMarkedForDestruction;
			}
			
			set
			{
				isMarkedForDestruction = value;
			}
		}

		#endregion IsMarkedForDestruction

		#region MyVote

		/// <summary>
		/// Holds the current user's vote on this writeup as -1, 0 or 1.
		/// </summary>
		public int MyVote
		{
			get
			{
				return myVote;
			}
			
			set
			{
				// Any positive input becomes 1 and any negative input becomes -1, so a set of 5
				// stores 1 and a set of -3 stores -1.
				if (value > 0)
					myVote = 1;
				else if (value < 0)
					myVote = -1;
				else
					myVote = 0;
			}
		}

		#endregion MyVote

		#region WriteupType Properties

		/// <summary>
		/// Like the other reference-typed setters below, a null value is ignored and the previous
		/// object or string is kept.
		/// </summary>
		public E2Link Parent
		{
			get
			{
				return parent;
			}
			
			set
			{
				if (value != null)
				parent = value;
			}
		}

		public string WriteUpType
		{
			get
			{
				return writeUpType;
			}

			set
			{
				if (value != null)
					writeUpType = value;
			}
		}

		/// <summary>
		/// Reputation, UpVotes and DownVotes are filled from the reputation element in LoadFromXml
		/// and written back to it in GenerateContentFromProperties.
		/// </summary>
		public int Reputation
		{
			get
			{
				return reputation;
			}
			
			set
			{
				reputation = value;
			}
		}

		public int UpVotes
		{
			get
			{
				return upVotes;
			}
			
			set
			{
				upVotes = value;
			}
		}

		public int DownVotes
		{
			get
			{
				return downVotes;
			}
			
			set
			{
				downVotes = value;
			}
		}

		/// <summary>
		/// The list of users who cooled this writeup. LoadFromXml and ThreadedSaveCoolsReceived
		/// look the current user up in it by node id, while GetHtmlToolbar looks the user up by
		/// user name.
		/// </summary>
		public E2LinkCollection CooledByNoders
		{
			get
			{
				return cooledByNoders;
			}
			
			set
			{
				if (value != null)
					cooledByNoders = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			
			set
			{
				if (value != null)
					title = value;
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
					author = value;
			}
		}

		public string DocText
		{
			get
			{
				return docText;
			}
			
			set
			{
				if (value != null)
					docText = value;
			}
		}
		#endregion
		#endregion Public Properties
		#region Private Variables
		
		/// <summary>
		/// Passed on to every E2Link, E2LinkCollection, E2Node and CachedNode built here, and used
		/// for server calls, database writes, error display and configuration.
		/// </summary>
		private E2Client client;

		// node
		private int nodeId;
		private DateTime createTime;
		private int nodeTypeId;

		private bool isMarkedForDestruction;

		/// <summary>
		/// Clear replaces this with a new, empty link each time it runs, so a reference taken
		/// before a reload points to the old parent.
		/// </summary>
		private E2Link parent;

		private string writeUpType;
		private int reputation;
		private int upVotes;
		private int downVotes;
		private int myVote;
		private E2LinkCollection cooledByNoders;

		private string title;
		/// <summary>
		/// Created once in the constructor and never replaced. Clear only blanks its Title and
		/// NodeId, so the same E2Link instance lives as long as the writeup.
		/// </summary>
		private E2Link author;
		private string docText;

		#endregion Private Variables

		#region Constructor

		/// <summary>
		/// The author link must exist before Clear runs, because Clear writes to Author.Title and
		/// Author.NodeId and does not create the author.
		/// </summary>
		public WriteUp(E2Client client)
		{
			this.client = client;

			author = new E2Link(client, 0, "");

			Clear();
		}

		#endregion Constructor

		#region Public Functions
		
		/// <summary>
		/// Resets every field to its empty state: ids and vote counts become 0, strings become
		/// empty and the create time becomes DateTime.MinValue. Parent and the cooler list get new
		/// empty objects, while the author keeps its instance and has its values reset.
		/// </summary>
		public void Clear()
		{
			nodeId = 0;
			createTime = DateTime.MinValue;

			nodeTypeId = 0;

			isMarkedForDestruction = false;

			parent = new E2Link(client);

			this.writeUpType = string.Empty;
			this.reputation = 0;
			this.upVotes = 0;
			this.downVotes = 0;
			this.myVote = 0;
			// A fresh collection is created here, so coolers from an earlier load never carry over
			// into the next LoadFromXml.
			this.cooledByNoders = new E2LinkCollection(client);

			this.title = string.Empty;

			Author.Title = string.Empty;
			Author.NodeId = 0;
			this.docText = string.Empty;
		}

		/// <summary>
		/// Two writeups are equal only if NodeId, Title, WriteUpType, DocText and Author all match.
		/// Reputation, votes, cools, parent and create time are not compared. Any object that is
		/// not a WriteUp compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			WriteUp writeUp = obj as WriteUp;

			if (writeUp != null)
			{
				if ((writeUp.NodeId == this.NodeId) &&
					(writeUp.Title == this.Title) &&
					(writeUp.WriteUpType == this.WriteUpType) &&
					(writeUp.DocText == this.DocText) &&
					(writeUp.Author == this.Author))
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Builds a tab-indented writeup element whose attributes and child elements use the same
		/// names that LoadFromXml reads, so its output can be parsed back by that method.
		/// </summary>
		public string GenerateContentFromProperties()
		{
		   StringBuilder writeUpDoc = new StringBuilder();

		   // The create time is assembled from its separate components without zero padding, so a
		   // month of 3 and a minute of 5 come out as 3 and 5, not 03 and 05. Title, type, author
		   // name and doctext are HTML-encoded so their markup characters cannot break the
		   // element. The parent and cooler contents come from their own
		   // GenerateContentFromProperties methods.
		   writeUpDoc.Append(
			  "\t<writeup node_id=\"" + NodeId +
			  "\" createtime=\"" + createTime.Year +
			  "-" + createTime.Month +
			  "-" + createTime.Day +
			  " " + createTime.Hour +
			  ":" + createTime.Minute +
			  ":" + createTime.Second +
			  "\" type_nodetype=\"117\" marked=\"" + DataFormatter.ConvertToInt32(isMarkedForDestruction) + "\">\r\n" +
			  "\t\t<parent>\r\n" + 
			  parent.GenerateContentFromProperties() +
			  "\t\t</parent>\r\n" +
			  "\t\t<writeuptype>" + HttpUtility.HtmlEncode(writeUpType) + "</writeuptype>\r\n" +
			  "\t\t<reputation up=\"" + upVotes + "\" down=\"" + downVotes + "\" cast=\"" + myVote + "\">" + reputation + "</reputation>\r\n" +
			  "\t\t<cools>\r\n" +
			  cooledByNoders.GenerateContentFromProperties() +
			  "\t\t</cools>\r\n" +
			  "\t\t<title>" + HttpUtility.HtmlEncode(title) + "</title>\r\n" +
			  "\t\t<author user_id=\"" + Author.NodeId + "\">" + HttpUtility.HtmlEncode(Author.Title) + "</author>\r\n" +
			  "\t\t<doctext>" + HttpUtility.HtmlEncode(docText) + "</doctext>\r\n" +
			  "\t</writeup>\r\n"
		   );

		   return writeUpDoc.ToString();
		}

		/// <summary>
		/// Wraps this writeup in a new E2Node that copies its author, time, text, id and title and
		/// lists this writeup as its only entry. ThreadedSaveVote, ThreadedSaveCool and the
		/// LoadFromXml cache step use this node.
		/// </summary>
		public E2Node CreateNode()
		{
			E2Node node = new E2Node(client);

			node.Author = this.Author;
			node.CreateTime = this.createTime;
			node.DocText = this.docText;
			node.NodeId = this.NodeId;
			node.Title = this.title;

			node.WriteUps.Add(this);

			return node;
		}

		/// <summary>
		/// Posts a new writeup under Parent.NodeId. The HTTP status returned by TellServer is
		/// discarded, so callers cannot see whether the server accepted it.
		/// </summary>
		public void Create(bool createHidden)
		{
			Hashtable parameters = new Hashtable();

			// The node value joins the text "new writeup," and the parent id, so a parent id of 42
			// gives "new writeup,42".
			parameters.Add("node", "new writeup," + this.Parent.NodeId);
			parameters.Add("op", "new");
			parameters.Add("type", "writeup");
			// The writeup_notnew flag is only added when a hidden writeup is requested. Otherwise
			// the key is absent from the request.
			if (createHidden)
				parameters.Add("writeup_notnew", "1");
			parameters.Add("writeup_doctext", this.DocText);
			parameters.Add("writeup_parent_e2node", this.Parent.NodeId.ToString(E2Client.CultureInfo));
			// The type name is lower-cased with E2Client.CultureInfo, so "Idea" is sent as "idea".
			parameters.Add("writeuptype", writeUpType.ToLower(E2Client.CultureInfo));

			client.TellServer(client.User.Server, parameters);
		}

        public override int GetHashCode() {
            return base.GetHashCode();
        }

		/// <summary>
		/// Unlike CreateNode, this node takes the type "writeup" and this writeup's node type id,
		/// and it leaves DocText unset. Its title is built from the parent title, so a parent
		/// titled "Foo" with type "idea" gives "Foo (idea)". CacheCool and CacheVote cache this
		/// node.
		/// </summary>
		public Node ConvertToNode()
		{
			E2Node node = new E2Node(client);

			node.Author = this.author;
			node.CreateTime = this.createTime;
			node.NodeId = this.NodeId;
			node.NodeType = "writeup";
			node.NodeTypeId = this.nodeTypeId;
			node.Title = this.parent.Title + " (" + this.writeUpType + ")";
    
			node.WriteUps.Add(this);

			return node;
		}
		#region Functions That Modify Things
		/// <summary>
		/// Returns PreconditionFailed and shows an error dialog without contacting the server when
		/// NodeId is zero or negative. Otherwise it returns the status from TellServer.
		/// </summary>
		public HttpStatusCode Bookmark()
		{
			if (this.NodeId <= 0)
			{
				client.DisplayErrorMessage("No NodeId was specified to bookmark.  A Bookmark cannot be created without a valid NodeId.", "Missing NodeId");

				return HttpStatusCode.PreconditionFailed;
			}
			else
			{
				Hashtable parameters = new Hashtable();
				
				parameters.Add("op", "bookmark");
				parameters.Add("node_id", this.NodeId);
				
				return client.TellServer(client.User.Server, parameters);
			}
		}

		/// <summary>
		/// Records a cool in the local database and returns InsertCool's result. The writeup's node
		/// is cached first. If the author has no cache entry, meaning its NodeCacheId is zero or
		/// less, the author is fetched from the server and cached too. The cool is inserted only
		/// after that.
		/// </summary>
		public int CacheCool()
		{
            client.Database.InsertCachedNode(new CachedNode(client, this.ConvertToNode()));
			if (client.Database.GetNodeFromCache(this.Author.NodeId, true).NodeCacheId <= 0)
			{
				NodeBase author;
				Node node;
				CachedNode cachedNode;

				author = NodeBase.CreateInstance(client);
				author.NodeId = this.Author.NodeId;
				author.Title = this.Author.Title;
				// This fetch blocks the caller until the server answers, because it runs on the
				// caller's thread.
				author.RequestFromServer();
				node = Node.CreateInstance(client, author);
				cachedNode = new CachedNode(client, node);
				client.Database.InsertCachedNode(cachedNode);
			}

			// After the insert, the session ticker's request identifier is reset. The cast
			// requires the ticker stored under TickerType.Session to be a PersonalSessionTicker,
			// or the call throws an InvalidCastException.
			int retVal = client.Database.InsertCool(this.NodeId, false);

			((PersonalSessionTicker) client.Tickers[Ticker.TickerType.Session]).ResetRequestIdentifier();
			return retVal;
		}

		/// <summary>
		/// The local record is written before the request is sent, and it is kept even if the
		/// server then rejects the cool.
		/// </summary>
		public HttpStatusCode Cool()
		{
			this.CacheCool();

			Hashtable parameters = new Hashtable();
				
			parameters.Add("op", "cool");
			parameters.Add("node_id", this.NodeId);
			// Both node_id and cool_id carry this writeup's own id.
			parameters.Add("cool_id", this.NodeId);
				
			return client.TellServer(client.User.Server, parameters);
		}

		/// <summary>
		/// Records the vote locally, then posts it. For a cast of 0, CacheVote returns -1 without
		/// touching the database and this method returns PreconditionFailed without sending
		/// anything.
		/// </summary>
		public HttpStatusCode Vote(int cast, string msg)
		{
			CacheVote(cast, msg);

			// Only the sign of the cast is kept, so a cast of 7 is sent as 1 and a cast of -2 is
			// sent as -1.
			if (cast > 0)
				cast = 1;
			else if (cast < 0)
				cast = -1;
			else // cast == 0
				return HttpStatusCode.PreconditionFailed;

			Hashtable parameters = new Hashtable();
				
			parameters.Add("op", "vote");
			parameters.Add("node_id", this.NodeId);
			// The vote field's key carries the writeup id, so node 42 uses "vote__42".
			parameters.Add("vote__" + this.NodeId, cast);
			// A message to the author is sent only when msg has text. This copy of the message is
			// not cut to 1500 characters, unlike the one CacheVote stores.
			if (!string.IsNullOrEmpty(msg))
				parameters.Add("msgwuauthor_" + this.NodeId, msg);
			// The lastnode_id value comes from client.GetLastNodeId and is sent with every vote.
			parameters.Add("lastnode_id", client.GetLastNodeId());
            
			return client.TellServer(client.User.Server, parameters);
		}

		/// <summary>
		/// Stores a vote and an optional message in the local database and returns InsertVote's
		/// result, or -1 for a vote of 0. It follows the same caching steps as CacheCool.
		/// </summary>
		public int CacheVote(int vote, string msg) {
			if (vote > 0)
				vote = 1;
			else if (vote < 0)
				vote = -1;
			else // vote == 0
				return -1;
			// A null message is stored as an empty string.
			if (msg == null)
				msg = string.Empty;
			// A 2000-character message is cut to its first 1500 characters and trailing whitespace
			// is then trimmed, so the stored text can be shorter than 1500 characters.
			if (msg.Length > 1500)
				msg = msg.Substring(0, 1500).Trim();
            // The writeup node and, if missing, its author are cached before InsertVote, in the
            // same order and with the same blocking server fetch as in CacheCool.
            client.Database.InsertCachedNode(new CachedNode(client, this.ConvertToNode()));
			if (client.Database.GetNodeFromCache(this.Author.NodeId, true).NodeCacheId <= 0)
			{
				NodeBase author;
				Node node;
				CachedNode cachedNode;

				author = NodeBase.CreateInstance(client);
				author.NodeId = this.Author.NodeId;
				author.Title = this.Author.Title;
				author.RequestFromServer();
				node = Node.CreateInstance(client, author);
				cachedNode = new CachedNode(client, node);
				client.Database.InsertCachedNode(cachedNode);
			}

			int retVal = client.Database.InsertVote(this.NodeId, vote, false, msg);

			((PersonalSessionTicker) client.Tickers[Ticker.TickerType.Session]).ResetRequestIdentifier();
			return retVal;
		}

		/// <summary>
		/// Sends the node id, parent id, type and current doctext as the new content. The type goes
		/// out as the enum's integer value, formatted with E2Client.CultureInfo.
		/// </summary>
		public HttpStatusCode Update(WriteUpTypes type)
		{
			// The request is refused locally, with an error dialog and PreconditionFailed, unless
			// the author's title matches the logged-on user's name under DataFormatter.IsEqual.
			if (!DataFormatter.IsEqual(this.Author.Title, client.User.UserName)) {
				client.DisplayErrorMessage("You (" + client.User.UserName + ") cannot update someone else's (" + HttpUtility.HtmlEncode(this.Author.Title) + ") writeup.", "Writeup Not Found");
				return HttpStatusCode.PreconditionFailed;
			}
			Hashtable parameters = new Hashtable();
			parameters.Add("node_id", this.NodeId.ToString(E2Client.CultureInfo));
			parameters.Add("writeup_parent_e2node", this.parent.NodeId.ToString(E2Client.CultureInfo));
			parameters.Add("writeup_wrtype_writeuptype", ((int)type).ToString(E2Client.CultureInfo));
			parameters.Add("writeup_doctext", this.docText);

			return client.TellServer(client.User.Server, parameters);
		}

		/// <summary>
		/// Sends msg to the writeup's author, keyed by the author's node id. When cc is true, a
		/// second key asks for a copy of the message as well.
		/// </summary>
		public HttpStatusCode Blab(string msg, bool cc)
		{
			Hashtable parameters = new Hashtable();

			parameters.Add("msguser_" + this.Author.NodeId, msg);
			if (cc)
				parameters.Add("ccmsguser_" + this.Author.NodeId, "1");

			return client.TellServer(client.User.Server, parameters);
		}

		/// <summary>
		/// Returns false only for a null element. Otherwise it returns true, even when unknown
		/// attributes or child tags were found, because those are passed to client.LogError and
		/// skipped rather than stopping the parse.
		/// </summary>
		public bool LoadFromXml(XmlNode xml)
		{
			if (xml == null)
				return false;

			// Clearing first means any field missing from the XML ends up at its empty default and
			// not at a value from an earlier load.
			Clear();

			// Attribute names are matched with DataFormatter.IsEqual. The marked attribute is read
			// as an integer and then converted to a boolean.
			foreach (XmlAttribute xmlAttribute in xml.Attributes)
			{
				if (DataFormatter.IsEqual(xmlAttribute.Name, "node_id"))
					this.NodeId = DataFormatter.ConvertToInt32(xmlAttribute.Value);
				else if (DataFormatter.IsEqual(xmlAttribute.Name, "createtime"))
					this.createTime = DataFormatter.ConvertToDateTime(xmlAttribute.Value);
				else if (DataFormatter.IsEqual(xmlAttribute.Name, "type_nodetype"))
					this.nodeTypeId = DataFormatter.ConvertToInt32(xmlAttribute.Value);
				else if (DataFormatter.IsEqual(xmlAttribute.Name, "marked"))
					this.isMarkedForDestruction = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(xmlAttribute.Value));
				else
				   client.LogError("Invalid xml attribute found in writeup tag: " + xmlAttribute.Name, this.NodeId, this.Title, new XmlException());
			}

			foreach (XmlNode childNode in xml.ChildNodes)
			{
				if (DataFormatter.IsEqual(childNode.Name, "parent"))
				{
               // Every child of the parent element is passed to the same parent link in turn, so
               // when there are several children, the link ends with the values of the last one.
               foreach (XmlNode linkNode in childNode.ChildNodes)
                  this.parent.LoadFromXml(linkNode);
            }
				else if (DataFormatter.IsEqual(childNode.Name, "writeuptype"))
					this.writeUpType = childNode.InnerText;
				else if (DataFormatter.IsEqual(childNode.Name, "reputation"))
				{
					// The up, down and cast attributes fill the vote counts and myVote, and the
					// element's text fills the reputation.
					foreach (XmlAttribute xmlAttribute in childNode.Attributes)
					{
						if (DataFormatter.IsEqual(xmlAttribute.Name, "up"))
							this.upVotes = DataFormatter.ConvertToInt32(xmlAttribute.Value);
						else if (DataFormatter.IsEqual(xmlAttribute.Name, "down"))
							this.downVotes = DataFormatter.ConvertToInt32(xmlAttribute.Value);
						else if (DataFormatter.IsEqual(xmlAttribute.Name, "cast"))
							this.myVote = DataFormatter.ConvertToInt32(xmlAttribute.Value);
						else
							client.LogError("Invalid xml attribute found in writeup reputation tag: " + xmlAttribute.Name, this.NodeId, this.Title, new XmlException());
					}

					// The reputation total is taken from the element text after its attributes
					// have been read.
					this.reputation = DataFormatter.ConvertToInt32(childNode.InnerText);
				}
				else if (DataFormatter.IsEqual(childNode.Name, "cools"))
					this.cooledByNoders.LoadFromXml(childNode);
				else if (DataFormatter.IsEqual(childNode.Name, "title"))
					this.title = childNode.InnerText;
				else if (DataFormatter.IsEqual(childNode.Name, "author"))
				{
					// The author's user_id attribute becomes Author.NodeId and the element text
					// becomes Author.Title. Both are written onto the existing author link.
					foreach (XmlAttribute xmlAttribute in childNode.Attributes)
					{
						if (DataFormatter.IsEqual(xmlAttribute.Name, "user_id"))
							this.Author.NodeId = DataFormatter.ConvertToInt32(xmlAttribute.Value);
						else
							client.LogError("Invalid xml attribute found in writeup author tag: " + xmlAttribute.Name, this.NodeId, this.Title, new XmlException());
					}
					
					this.Author.Title = childNode.InnerText;
				}
				else if (DataFormatter.IsEqual(childNode.Name, "doctext"))
					this.docText = childNode.InnerText;
				else
					client.LogError("Invalid xml child tag found in writeup writeup tag <" + childNode.Name + ">", this.NodeId, this.Title, new XmlException());
			}
				
			// Acquire Vote/Cool information from my Writeup
			if ((myVote != 0) || (cooledByNoders.Contains(client.User.NodeId)))
			{
				// Runs only when the user has voted on or cooled this writeup. The node goes into
				// the in-memory cache before the background saves start.
				this.client.Cache.Add(CreateNode(), false);
				
				if (myVote != 0)
					SaveVote();

				if (cooledByNoders.Contains(client.User.NodeId))
					SaveCool();
			}

			// When the logged-on user wrote this writeup, the cools it has received are recorded
			// on a separate background thread.
			if (Author.NodeId == client.User.NodeId)
			{
				SaveCoolsReceived();
			}

			return true;
		}
		/// <summary>
		/// SaveCool, SaveCoolsReceived and SaveVote each start a background thread named with the
		/// writeup id and return at once, so LoadFromXml does not wait for the database. Background
		/// threads do not keep the process alive when it exits.
		/// </summary>
		private void SaveCool()
		{
			Thread coolThread = new Thread(new ThreadStart(ThreadedSaveCool));
			coolThread.Name = "Cool Thread: " + this.NodeId;
			coolThread.IsBackground = true;
			coolThread.Start();
		}

		private void SaveCoolsReceived()
		{
			Thread coolThread = new Thread(new ThreadStart(ThreadedSaveCoolsReceived));
			coolThread.Name = "Cool Received Thread: " + this.NodeId;
			coolThread.IsBackground = true;
			coolThread.Start();
		}

		private void SaveVote()
		{
			Thread voteThread = new Thread(new ThreadStart(ThreadedSaveVote));
			voteThread.Name = "Vote Thread: " + this.NodeId;
			voteThread.IsBackground = true;
			voteThread.Start();
		}

		/// <summary>
		/// The thread reads this writeup's fields when it runs, not when it was started, so a Clear
		/// or LoadFromXml on the same object in the meantime changes what it saves.
		/// </summary>
		private void ThreadedSaveVote()
		{
			// Sleep(0) gives up the rest of the thread's time slice before the database work
			// starts.
			Thread.Sleep(0);

            client.Database.InsertCachedNode(new CachedNode(client, this.CreateNode()));
			// Passes true where CacheVote passes false, so records saved from loaded XML can be
			// told apart from votes cast through CacheVote. The stored message is empty.
			client.Database.InsertVote(this.NodeId, this.myVote, true, string.Empty);
		}

		/// <summary>
		/// Caches the node built by CreateNode, then records the cool with the flag set to true, in
		/// contrast to CacheCool's false.
		/// </summary>
		private void ThreadedSaveCool()
		{
			Thread.Sleep(0);

            client.Database.InsertCachedNode(new CachedNode(client, this.CreateNode()));
			client.Database.InsertCool(this.NodeId, true);
		}

		/// <summary>
		/// For each cooler, stores a minimal user-type cache record and links it to this writeup's
		/// cache record through InsertCoolReceived.
		/// </summary>
		private void ThreadedSaveCoolsReceived()
		{
			Thread.Sleep(0);
			
			CachedNode cachedNode;
			int cachedNodeId;
			
			foreach (E2Link cool in this.cooledByNoders)
			{
				// The record has only its author id and node id set, both to the cooler's id, and
				// its type set to "user". The id returned by InsertCachedNode is the one linked
				// below.
				cachedNode = new CachedNode();
				cachedNode.AuthorId = cool.NodeId;
				cachedNode.NodeId = cool.NodeId;
				cachedNode.NodeType = "user";

				cachedNodeId = client.Database.InsertCachedNode(cachedNode);

                // The in-memory cache is checked first. A NodeCacheId of 0 means the writeup is
                // not there, so the database cache is asked instead. The lookup is repeated for
                // every cooler.
                CachedNode node = client.Cache.GetNode(this.NodeId, true);
                if (node.NodeCacheId == 0)
                    node = client.Database.GetNodeFromCache(this.NodeId, true);

                client.Database.InsertCoolReceived(cachedNodeId, node.NodeCacheId);
			}
		}

		#endregion Functions That Modify Things
		#region Functions That Generate Things

		/// <summary>
		/// Builds the toolbar as an HTML list. Every button is either an active link to
		/// BlankDocumentHtmlPath carrying an op query value and the node id, or an inactive span
		/// whose title explains why the action is not available. Icon paths join SkinsDirectory,
		/// with backslashes turned into forward slashes, and the configured skin name.
		/// </summary>
		private string GetHtmlToolbar()
		{
			StringBuilder htmlToolbar = new StringBuilder();

			htmlToolbar.Append(
				"        <div class=\"SubNodeToolbar\">\r\n" +
				"          <ul>\r\n" +
				"            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=open&amp;node_id=" + this.NodeId + "\" title=\"Open Writeup in Offline Scratch Pad\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/open.gif\" alt=\"Open Writeup in Offline Scratch Pad\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Open</span></a></li>\r\n" +
				"            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=save&amp;node_id=" + this.NodeId + "\" title=\"Save Writeup to Disk\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/save.gif\" alt=\"Save Writeup to Disk\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Save</span></a></li>\r\n"
			);
			
			// Track is inactive for the user's own writeups. It is active for any other writeup
			// with a positive NodeId and inactive otherwise.
			if (DataFormatter.IsEqual(this.Author.Title, client.User.UserName))
			   htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"Your own writeups are automatically tracked by the Node Tracker\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/track.gif\" alt=\"Your own writeups are automatically tracked by the Node Tracker\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Track</span></span></li>\r\n");
			else if (this.NodeId > 0)
				htmlToolbar.Append(
				   "            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=track&amp;node_id=" + this.NodeId + "\" title=\"Track this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/track.gif\" alt=\"Track this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Track</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot track this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/track.gif\" alt=\"You cannot track this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Track</span></span></li>\r\n");

			// SoftLink, Bookmark and /msg become active only when LogOnStatus is LoggedOn.
			if (client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
				htmlToolbar.Append(
					"            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=softlink&amp;node_id=" + this.NodeId + "\" title=\"Run the Auto-Softlinker on this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/softlink.gif\" alt=\"Run the Auto-Softlinker on this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">SoftLink</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to run the auto-softlinker\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/softlink.gif\" alt=\"You must be remotely logged in to run the auto-softlinker\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">SoftLink</span></span></li>\r\n");

			if (this.NodeId <= 0)
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot vote on this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/upvote.gif\" alt=\"You cannot vote on this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Upvote</span></span></li>\r\n");
			else if (DataFormatter.IsEqual(this.Author.Title, client.User.UserName))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot vote on your own writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/upvote.gif\" alt=\"You cannot vote on your own writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Upvote</span></span></li>\r\n");
			else if ((this.reputation != 0) || (this.upVotes != 0) || (this.downVotes != 0))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You have already voted on this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/upvote.gif\" alt=\"You have already voted on this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Upvote</span></span></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=vote&amp;vote=1&amp;node_id=" + this.NodeId + "&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Upvote this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/upvote.gif\" alt=\"Upvote this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Upvote</span></a></li>\r\n");

			// The downvote checks run in order: no valid id first, then the user's own writeup,
			// then an existing vote of 1 or -1. Only when none of these applies is the active link
			// written.
			if (this.NodeId <= 0)
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot vote on this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/downvote.gif\" alt=\"You cannot vote on this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Downvote</span></span></li>\r\n");
			else if (DataFormatter.IsEqual(this.Author.Title, client.User.UserName))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot vote on your own writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/downvote.gif\" alt=\"You cannot vote on your own writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Downvote</span></span></li>\r\n");
			else if ((this.myVote == 1) || (this.myVote == -1))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You have already voted on this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/downvote.gif\" alt=\"You have already voted on this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Downvote</span></span></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=vote&amp;vote=-1&amp;node_id=" + this.NodeId + "&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Downvote this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/downvote.gif\" alt=\"Downvote this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Downvote</span></a></li>\r\n");

			// Cool follows the same order of checks, but it treats the user's name appearing in
			// the cooler list as an earlier cool.
			if (this.NodeId <= 0)
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot cool this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/cool.gif\" alt=\"You cannot Cool this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">C!</span></span></li>\r\n");
			else if (DataFormatter.IsEqual(this.Author.Title, client.User.UserName))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot cool your own writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/cool.gif\" alt=\"You cannot cool your own writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">C!</span></span></li>\r\n");
			else if (this.cooledByNoders.Contains(client.User.UserName))
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You have already cooled this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/cool.gif\" alt=\"You have already cooled this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">C!</span></span></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=cool&amp;node_id=" + this.NodeId + "\" title=\"Cool this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/cool.gif\" alt=\"Cool this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">C!</span></a></li>\r\n");

			if (client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=bookmark&amp;node_id=" + this.NodeId + "\" title=\"Bookmark this Writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/bookmark.gif\" alt=\"Bookmark this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to bookmark this writeup\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/bookmark.gif\" alt=\"You must be remotely logged in to bookmark this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></span></li>\r\n");

			if (this.NodeId > 0)
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=favorite&amp;node_id=" + this.NodeId + "\" title=\"Add this Writeup to your Favorites\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/favorite.gif\" alt=\"Add this Writeup to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot add this Writeup to your Favorites\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/favorite.gif\" alt=\"You cannot add this Writeup to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></span></li>\r\n");

			// A spacer image separates the writeup actions above from the actions aimed at the
			// author below.
			htmlToolbar.Append("            <li><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/toolbarspacer.gif\" alt=\"|\" height=\"16\"></li>\r\n");

			// The /msg link carries the author name and the parent title, both URL-encoded, as its
			// author and re values.
			if (client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
				htmlToolbar.Append("            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath  + "?op=msg&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "&amp;re=" + HttpUtility.UrlEncode(parent.Title) + "\" title=\"Send " + HttpUtility.HtmlEncode(this.Author.Title) + " a /msg\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/msg.gif\" alt=\"Send " + HttpUtility.HtmlEncode(this.Author.Title) + " a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></a></li>");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to send a /msg\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/msg.gif\" alt=\"You must be remotely logged in to send a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></span></li>");

			// Friend and Foe use the same friend operation, with value=True for friend and
			// value=False for foe. They are active only when the author has a positive node id.
			if (this.Author.NodeId > 0)
				htmlToolbar.Append(
				   "            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=True&amp;author_id=" + this.Author.NodeId + "&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/friendify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/friendify.gif\" alt=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></span></li>\r\n");

			if (this.Author.NodeId > 0)
				htmlToolbar.Append(
				   "            <li class=\"SubNodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=False&amp;author_id=" + this.Author.NodeId + "&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/foeify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></a></li>\r\n");
			else
				htmlToolbar.Append("            <li class=\"SubNodeInactiveToolbarButton\"><span title=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\"><img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/foeify.gif\" alt=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></span></li>\r\n");
		   
			htmlToolbar.Append(
				"          </ul>\r\n" +
				"        </div>\r\n"
			);

		   return htmlToolbar.ToString();
		}
		
		/// <summary>
		/// Renders the writeup as a SubNode block. The block holds a heading that links to the
		/// writeup and its author, the toolbar from GetHtmlToolbar, a details list, and the body
		/// text.
		/// </summary>
		public string GetHtml()
		{
			StringBuilder writeUpHtml = new StringBuilder();
			writeUpHtml.Append(
				"      <div class=\"SubNode\">\r\n" +
				"        <h2 class=\"SubNodeTitle\">\r\n" +
				"          <a name=\"author_" + HttpUtility.HtmlAttributeEncode(this.Author.Title) + "\" id=\"author_" + HttpUtility.HtmlAttributeEncode(this.Author.Title) + "\" class=\"NodeIdLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(this.Title) + "\">" + HttpUtility.HtmlEncode(this.WriteUpType) + "</a>\r\n");

			// Friends are checked before Foes, so an author in both lists gets the Friend style.
			// An author in neither list gets the plain NodeIdLink style.
			if (client.Configurations.Friends.Contains(this.author.Title))
				writeUpHtml.Append("          by <a class=\"Friend\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.Author.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(this.Author.Title) + "\">" + HttpUtility.HtmlEncode(this.Author.Title) + "</a>\r\n");
			else if (client.Configurations.Foes.Contains(this.author.Title))
				writeUpHtml.Append("          by <a class=\"Foe\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.Author.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(this.Author.Title) + "\">" + HttpUtility.HtmlEncode(this.Author.Title) + "</a>\r\n");
			else
				writeUpHtml.Append("          by <a class=\"NodeIdLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.Author.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(this.Author.Title) + "\">" + HttpUtility.HtmlEncode(this.Author.Title) + "</a>\r\n");

			writeUpHtml.Append(
				"        </h2>\r\n" +
				GetHtmlToolbar() +
				"        <div class=\"SubNodeDetails\">\r\n" +
				"          <ul>\r\n" +
				"            <li id=\"SubNodeCreateTime\">Created: " + this.createTime.ToLongDateString() + " " + this.createTime.ToLongTimeString() + "</li>\r\n"
			);

			// The reputation item is shown when the writeup is marked for destruction, was written
			// by the user, or has any nonzero reputation or vote count.
			if ((this.isMarkedForDestruction) || (DataFormatter.IsEqual(this.Author.Title, client.User.UserName)) || ((this.reputation != 0) || (this.upVotes != 0) || (this.downVotes != 0)))
			{
				writeUpHtml.Append("            <li id=\"SubNodeReputation\">");
				
				if (this.isMarkedForDestruction)
					writeUpHtml.Append("<span class=\"Highlight\">(Marked for Destruction)</span><br />");

				// The numbers are shown only for the user's own writeup or when there is nonzero
				// reputation data. For example, a reputation of 3 with 5 up and 2 down renders as
				// "Rep: 3 (+5 / -2)", followed by an icon when myVote is not 0.
				if ((DataFormatter.IsEqual(this.Author.Title, client.User.UserName)) || ((this.reputation != 0) || (this.upVotes != 0) || (this.downVotes != 0)))
				{
					writeUpHtml.Append("Rep: " + this.reputation + " (+" + this.upVotes + " / -" + this.downVotes + ") ");
				
					if (this.myVote > 0)
						writeUpHtml.Append("<img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/upvote.gif\" alt=\"You upvoted this\" height=\"16\" width=\"16\">");
					else if (this.myVote < 0)
						writeUpHtml.Append("<img src=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/downvote.gif\" alt=\"You downvoted this\">");
				}

				writeUpHtml.Append("</li>\r\n");
			}

			// The Cooled by item is left out entirely when nobody has cooled the writeup.
			if (this.cooledByNoders.Count > 0)
				writeUpHtml.Append("            <li class=\"Cools\">Cooled by: " + this.cooledByNoders.GetHtml() + "</li>\r\n");

			writeUpHtml.Append(
				"          </ul>\r\n" +
				"        </div>\r\n" +
                "        <div class=\"SubNodeContent\"><table border=\"0\"><tr><td>\r\n");

			// The body is not HTML-encoded. docText goes through UnparseLinks with the client,
			// then through ParseLinks, and the result is appended as markup inside a single-cell
			// table.
			string content = DataFormatter.UnparseLinks(client, docText);
			content = DataFormatter.ParseLinks(content);
			writeUpHtml.Append(content);

			writeUpHtml.Append("\r\n      </td></tr></table></div>\r\n    </div>\r\n");

			return writeUpHtml.ToString();
		}

		#endregion Functions That Generate Things
		#endregion Other Public Functions
	}
}
