/*
 * Fetches a chat or private-message feed from the server as XML, keeps its room, topic and
 * messages, and renders them as HTML nodelets. UniversalMessageTicker builds a request URL from
 * its parameter fields and passes it to the Uri overload of RequestFromServer.
 * GeneratePropertiesFromContent hands content to LoadFromXml, which fills Room, Topic and
 * Messages, advances RequestIdentifier and then calls OutputHtml. ParameterForNode equal to "me"
 * switches everything to inbox mode: private rendering, inbox cache and save file names, no
 * backtime, and new-message notifications. Static Send methods post outgoing messages, and
 * SavedVote is a separate holder for one writeup's vote data.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Net;
using System.Web;
using System.Windows.Forms;

namespace E2Explorer
{
	/// <summary>
	/// RequestIdentifier starts as "0" and is later rebuilt from the message count and last message
	/// id, so a change in it marks newly arrived messages.
	/// </summary>
	public class UniversalMessageTicker : Ticker
	{
		E2Link room;
		string topic;
		MessageCollection messages;
		
		/// <summary>
		/// Zero means no limit is known yet; LoadFromXml replaces it with the newest message id.
		/// </summary>
		int parameterMessageLimit;
		/// <summary>
		/// Clear sets this to 10; it is sent as backtime only when positive and not in inbox mode.
		/// </summary>
		int parameterBackTime;
		/// <summary>
		/// Holds "me" in inbox mode; Clear does not reset it, so a cleared ticker keeps its mode.
		/// </summary>
		string parameterForNode = string.Empty;
		bool parameterNoSort;
		
		/// <summary>
		/// Clear runs first so every field has its default before the "0" identifier is set, which
		/// LoadFromXml treats as never loaded.
		/// </summary>
		public UniversalMessageTicker(E2Client client, XmlInterfacesTicker tickerInterface, bool doLoadFromCache) : base(client, tickerInterface, doLoadFromCache)
		{
			Clear();
			
			this.parameterForNode = string.Empty;
			
			this.RequestIdentifier = "0";
			
		}
		
		public MessageCollection Messages
		{
			get { return this.messages ;}
		}
		
		public E2Link Room
		{
			get { return this.room ;}
			// Null is ignored, so once Clear has run Room is never null for the rendering code.
			set { if (value != null) this.room = value; }
		}
		
		public string Topic
		{
			get { return this.topic ;}
			set { if (value != null) this.topic = value; }
		}
		
		public int ParameterBackTime
		{
			get { return this.parameterBackTime ;}
			set { this.parameterBackTime = value; }
		}

		public bool ParameterNoSort
		{
			get { return this.parameterNoSort ;}
			set { this.parameterNoSort = value; }
		}

		public int ParameterMessageLimit
		{
			get { return this.parameterMessageLimit ;}
			set { this.parameterMessageLimit = value; }
		}

		public string ParameterForNode
		{
			get { return this.parameterForNode ;}
			set { if (value != null) this.parameterForNode = value; }
		}
		
		/// <summary>
		/// Resets to a limit of 0, a backtime of 10 and sorting on, with a fresh empty room, topic
		/// and message collection. Title is assigned after base.Clear, so this title is the one
		/// left in place.
		/// </summary>
		public override void Clear()
		{
			this.parameterMessageLimit 				= 0;
			this.parameterBackTime 					= 10;
			this.parameterNoSort					= false;
			
			this.Room					= new E2Link(this.Client);
			
			this.Topic					= string.Empty;
			
			this.messages 				= new MessageCollection(this.Client);
			
			base.Clear();
			
			this.Title					= @"Universal Message XML Ticker";
		}
		
		/// <summary>
		/// Removes only the first message with this id; nothing happens when none matches.
		/// </summary>
		public void ClearMessage(int messageId)
		{
			for (int i = 0; i < this.Messages.Count; i++)
			{
				if (this.Messages[i].MessageId == messageId)
				{
					this.Messages.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// With the Clear defaults, a lastNodeId of 5 and no other options set, the query is
		/// "?node=" + title + "&amp;lastnode_id=5&amp;backtime=10". A lastNodeId of 0 or less uses
		/// the client's GetLastNodeId instead. Unlike the node-id overload, msglimit is left out
		/// entirely while the limit is 0.
		/// </summary>
		public override HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId)
		{
			string requestString = this.Client.User.Server.ToString() + "?node=" + title;
   
			if (lastNodeId > 0) requestString += "&lastnode_id=" + lastNodeId;
			else requestString += "&lastnode_id=" + this.Client.GetLastNodeId();
			
			if (this.ParameterBackTime > 0 && !DataFormatter.IsEqual(parameterForNode, "me")) requestString += "&backtime=" + parameterBackTime;
			if (!string.IsNullOrEmpty(this.ParameterForNode)) requestString += "&for_node=" + parameterForNode;
			if (ParameterLinksNoParse) requestString += "&links_noparse=1";
			if (parameterMessageLimit > 0) requestString += "&msglimit=" + this.parameterMessageLimit;
			if (ParameterNoSort) requestString += "&nosort=1";
			
			Uri url = new Uri(requestString);

			return RequestFromServer(url);
		}
		
		/// <summary>
		/// Same query rules as the title overload, but addressed by node_id, and msglimit is always
		/// present: "&amp;msglimit=0" until a load sets the limit to the newest message id.
		/// </summary>
		public override HttpStatusCode RequestFromServer(int nodeId, int lastNodeId)
		{
			string requestString = this.Client.User.Server.ToString() + "?node_id=" + nodeId;
   
			if (lastNodeId > 0) requestString += "&lastnode_id=" + lastNodeId;
			else requestString += "&lastnode_id=" + this.Client.GetLastNodeId();
			
			if (this.ParameterBackTime > 0 && !DataFormatter.IsEqual(parameterForNode, "me")) requestString += "&backtime=" + parameterBackTime;
			
			if (!string.IsNullOrEmpty(this.ParameterForNode)) requestString += "&for_node=" + parameterForNode;
			
			if (ParameterLinksNoParse) requestString += "&links_noparse=1";
			
			if (parameterMessageLimit > 0) requestString += "&msglimit=" + this.parameterMessageLimit;
			else requestString += "&msglimit=0";
			
			if (ParameterNoSort) requestString += "&nosort=1";
			
			Uri url = new Uri(requestString);
			
			return RequestFromServer(url);
		}

		/// <summary>
		/// Writes the same shape LoadFromXml reads: a room element with room_id, a topic, then the
		/// message collection's own XML. The room title and topic are HTML-encoded. The result is
		/// stored in Content as well as returned.
		/// </summary>
		public override string GenerateContentFromProperties()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<?xml version=\"1.0\"?>\r\n" +
                      "<messages>\r\n" +
		              "<room room_id=\"" + this.Room.NodeId + "\">" + HttpUtility.HtmlEncode(this.Room.Title) + "</room>\r\n" +
		              "<topic>" + HttpUtility.HtmlEncode(this.Topic) + " </topic>\r\n" + Messages.GenerateContentFromProperties() + "</messages>\r\n");
			
			this.Content = sb.ToString();
			
			return this.Content;
		}

		/// <summary>
		/// Inbox mode saves under a per-user MessageInbox file name; otherwise the file name comes
		/// from the ticker title. Both names pass through GetValidFileName.
		/// </summary>
		public override bool GeneratePropertiesFromContent(string content)
		{
			if (LastCache < DateTime.Now.AddMinutes(-15)) //force save at least every 15 minutes
			{
				if (ParameterForNode == "me") this.SaveToDisk(this.Client.WorkingDirectory + @"MessageInbox_" + DataFormatter.GetValidFileName(Client.User.UserName) + @".xml", false);
				else this.SaveToDisk(this.Client.WorkingDirectory + DataFormatter.GetValidFileName(this.Title) + @".xml", false);
			}	
			
			return LoadFromXml(content);
		}
		
		/// <summary>
		/// Wraps the markup from OutputHtml in an outer div whose id depends on the mode, showing
		/// at most 15 messages.
		/// </summary>
		public override string GetHtml()
		{
			if (DataFormatter.IsEqual(parameterForNode, "me")) return GetHtmlAsPrivate(15);
			else return GetHtmlAsPublic(15);
		}

		/// <summary>
		/// Same as GetHtml but with a caller-chosen message count.
		/// </summary>
		public string GetHtml(int messageCount)
		{
			if (DataFormatter.IsEqual(parameterForNode, "me")) return GetHtmlAsPrivate(messageCount);
			else return GetHtmlAsPublic(messageCount);
		}
		
		string GetHtmlAsPublic(int messagecount)
		{			
			return "  <div class=\"Nodelet\" id=\"ChatterboxNodelet\">\r\n" + OutputHtmlAsPublic(messagecount) + "  </div>\r\n";
		}

		/// <summary>
		/// Returns the inner nodelet markup without the wrapping div.
		/// </summary>
		public override string OutputHtml()
		{
			if (DataFormatter.IsEqual(parameterForNode, "me")) return OutputHtmlAsPrivate(15);
			else return OutputHtmlAsPublic(15);
		}

		/// <summary>
		/// Builds the title with the room name, the topic with its links parsed, the messages, and
		/// a last-updated line with a refresh link.
		/// </summary>
		string OutputHtmlAsPublic(int messagecount)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<h3 class=\"NodeletTitle\">Chatterbox: " + HttpUtility.HtmlEncode(this.Room.Title) + "</h3>\r\n" +
			          "<div class=\"NodeletDescription\">" + DataFormatter.ParseAllLinks(this.Client, this.Topic) + "</div>\r\n" +
			          "<hr>\r\n" +
			          Messages.GetHtmlAsPublic(messagecount) +
			          "<div class=\"LastTickerUpdate\">\r\n" +
			          "  Last Updated: " + this.LastUpdate.ToLongTimeString() + "<br />\r\n" +
			          "  <a href=\"" + E2Client.BlankDocumentHtmlPath + @"?op=refresh&amp;ticker=chatterbox"">Refresh</a>\r\n" +
			          "</div>\r\n");
			     
			// The cache file is rewritten only when the last load changed RequestIdentifier, so
			// polls with no new messages skip the disk write.
			if (this.PreviousRequestIdentifier != this.RequestIdentifier) SaveToDiskCache(@"ChatterboxNodelet.dat", sb.ToString());
			
			return sb.ToString();
		}

		string GetHtmlAsPrivate(int messagecount)
		{			
			return "  <div class=\"Nodelet\" id=\"MessageInboxNodelet\">\r\n" + OutputHtmlAsPrivate(messagecount) + "  </div>\r\n";
		}

		/// <summary>
		/// The inbox variant has no topic section and caches to its own file.
		/// </summary>
		string OutputHtmlAsPrivate(int messagecount)
		{
			string message = "<h3 class=\"NodeletTitle\">Message Inbox</h3>\r\n" + 
				              Messages.GetHtmlAsPrivate(messagecount) +
			                  "<div class=\"LastTickerUpdate\">\r\n" + 
			                  "  Last Updated: " + this.LastUpdate.ToLongTimeString() + "<br />\r\n" +
			                  "  <a href=\"" + E2Client.BlankDocumentHtmlPath + @"?op=refresh&amp;ticker=messageinbox"">Refresh</a>\r\n" +
			                  "</div>\r\n";
			
			if (this.PreviousRequestIdentifier != this.RequestIdentifier) SaveToDiskCache(@"MessageInboxNodelet.dat", message);
			
			return message;
		}
		
		/// <summary>
		/// Reads room, topic and msglist children of the root element. Unknown tags and room
		/// attributes are logged and skipped. An exception while reading one child is logged and
		/// turns the result false, but the loop goes on so the other children still load.
		/// </summary>
		public override bool LoadFromXml(XmlDocument xmlDocument)
		{
			if (xmlDocument == null) return false;

			bool success = true;

			foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes) 
			{
				try
				{
					if (DataFormatter.IsEqual(node.Name, "room"))
					{
						foreach (XmlAttribute attrib in node.Attributes)
						{
							if (DataFormatter.IsEqual(attrib.Name, "room_id")) this.Room.NodeId = DataFormatter.ConvertToInt32(attrib.Value);
							else this.Client.LogError("Invalid xml attribute found int MessageTicker.room: " + attrib.Name + "=" + attrib.Value, this.NodeId, Title, new XmlException());
						}
					}
					else if (DataFormatter.IsEqual(node.Name, "topic")) this.Topic = node.InnerText;
					else if (DataFormatter.IsEqual(node.Name, "msglist")) Messages.LoadFromXml(node);
					else this.Client.LogError("Invalid xml tag found in MessageTicker <" + node.Name + ">", this.NodeId, this.Title, new XmlException());
				}
				catch(Exception ex)
				{
					this.Client.LogError("", this.NodeId, this.Title, ex);
					success = false;
				}
			}
			
			// LastUpdate is set even when some children failed.
			LastUpdate = DateTime.Now;
			
			// Identifiers change only when messages exist. For example, 3 messages whose last id
			// is 120 give "3_120".
			if (this.Messages.Count > 0) 
			{
				this.PreviousRequestIdentifier = this.RequestIdentifier;
				this.RequestIdentifier = Messages.Count + "_" + Messages[Messages.Count - 1].MessageId.ToString(E2Client.CultureInfo);
        
				// The "0" check keeps the first load after construction from raising a
				// notification for messages that were already there.
				if (ParameterForNode == "me" && PreviousRequestIdentifier != RequestIdentifier && PreviousRequestIdentifier != "0")
				{
					Client.SessionNotifications.Add(new Notification("You have a new private message.", Notification.NotificationType.Good));
				}
				
				// The last message id becomes the msglimit for the next request, in place of the 0
				// sent while no message is known.
				ParameterMessageLimit = Messages[Messages.Count - 1].MessageId;
				
			}
			
			// Called for its cache side effect, so the nodelet file on disk tracks the newly
			// loaded state.
			this.OutputHtml();
			
			return success;
		}
		
		/// <summary>
		/// A null client returns PreconditionFailed instead of throwing, while a blank message
		/// throws. The untrimmed text is stored in the local database before the server is told, so
		/// it is recorded whatever the server returns. The server receives op=message with the
		/// trimmed text.
		/// </summary>
		public static HttpStatusCode SendMsg(E2Client client, string msg)
		{
			if (client == null) return HttpStatusCode.PreconditionFailed;
			if (string.IsNullOrEmpty(msg)) throw new ArgumentOutOfRangeException("msg", msg, "You cannot send a blank msg.");
			
			Hashtable tagsToSet = new Hashtable();

			tagsToSet.Add("op", "message");
			tagsToSet.Add("message", msg.Trim());
			
			int user_id = client.GetNodeId(client.User.UserName, "user", true);
			
			client.Database.InsertMsg(DateTime.Now, client.User.UserName, user_id, msg, true);

			return client.TellServer(client.User.Server, tagsToSet);
		}

		/// <summary>
		/// Spaces in the recipient become underscores, so "some user" and "hi" give "/msg some_user
		/// hi". The client null check is left to SendMsg.
		/// </summary>
		public static HttpStatusCode SendPrivateMsg(E2Client client, string to, string msg)
		{
			if (string.IsNullOrEmpty(to)) throw new ArgumentOutOfRangeException("to", to, "You must specify who the /msg will be sent to.");
			if (string.IsNullOrEmpty(msg)) throw new ArgumentOutOfRangeException("msg", msg, "You cannot send a blank msg.");
			
			string text = "/msg " + to.Trim().Replace(" ", "_") + " " + msg;
			
			return SendMsg(client, text);
		}

		/// <summary>
		/// The recipient, title and text are formatted as "/msg bob re: [Title] - text", with the
		/// recipient and title trimmed and the recipient's spaces replaced by underscores.
		/// </summary>
		public static HttpStatusCode SendFeedbackMsg(E2Client client, string to, string re, string msg)
		{
			if (string.IsNullOrEmpty(to)) throw new ArgumentOutOfRangeException("to", to, "You must specify who the /msg will be sent to.");
			if (string.IsNullOrEmpty(re)) throw new ArgumentOutOfRangeException("re", re, "You must specify a re: (writeup title) that this message is referring to.");
			if (string.IsNullOrEmpty(msg)) throw new ArgumentOutOfRangeException("msg", msg, "You cannot send a blank msg.");
			
			string text = "/msg " + to.Trim().Replace(" ", "_") + " re: [" + re.Trim() + "] - " + msg;
			
			return SendMsg(client, text);
		}

		/// <summary>
		/// A new list is built on each call, so callers may change it freely.
		/// </summary>
		public static ArrayList GetSupportedCommands()
		{
			ArrayList list = new ArrayList();

			list.Add("/msg");
			list.Add("/me");
			list.Add("/msg?");
			list.Add("/invite");
			list.Add("/egg");
			list.Add("/eggs");
			list.Add("/hugg");
			list.Add("/huggs");
			list.Add("/smite");
			list.Add("/smites");
			list.Add("/tell");
			list.Add("/chatteroff");
			list.Add("/chatteron");
			list.Add("/ignore");
			list.Add("/unignore");
			list.Add("/borg");
			list.Add("/fakeborg");
			list.Add("/macro");
			list.Add("/sayas");
			list.Add("/topic");
			list.Add("/toss");

			return list;
		}
	}
	
	/// <summary>
	/// A plain holder for one writeup's vote data. Title and Author ignore null, and DateModified
	/// starts two years before construction time.
	/// </summary>
	public class SavedVote
	{
		bool isSubmitted;
		
		string title		 	= string.Empty;
		string author		   	= string.Empty;

		int parentNodeId;
		int writeUpNodeId;
		
		int reputation;
		int upVotes;
		int downVotes;
		int cast;
		
		int authorId;
		
		DateTime dateModified = DateTime.Now.AddYears(-2);

		public SavedVote()
		{
		}
		
		public bool IsSubmitted
		{
			get { return this.isSubmitted; }
			set { this.isSubmitted = value; }
		}

		public int AuthorId
		{
			get { return this.authorId;}
			set { this.authorId = value;}
		}

		public int UpVotes
		{
			get { return this.upVotes;}
			set { this.upVotes = value;}
		}

		public int DownVotes
		{
			get { return this.downVotes;}
			set { this.downVotes = value;}
		}

		public int Cast
		{
			get { return this.cast;}
			set { this.cast = value;}
		}

		public int ParentNodeId
		{
			get { return this.parentNodeId;}
			set { this.parentNodeId = value;}
		}

		public int WriteUpNodeId
		{
			get { return this.writeUpNodeId;}
			set { this.writeUpNodeId = value;}
		}

		public int Reputation
		{
			get { return this.reputation;}
			set { this.reputation = value;}
		}

		public string Title
		{
			get { return this.title;}
			set { if(value != null) this.title = value;}
		}

		public string Author
		{
			get { return this.author;}
			set { if(value != null) this.author = value;}
		}

		public DateTime DateModified
		{
			get { return this.dateModified;}
			set { this.dateModified = value;}
		}

	}
}
