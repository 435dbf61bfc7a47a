/*
 * Abstract base for a node downloaded from the server over HTTP and parsed from its text.
 * Subclasses turn an id or title into a request URI and then call RequestFromServer(Uri). That
 * method sends the request, cleans the body, stores it in content and hands it to
 * GeneratePropertiesFromContent. Content is rebuilt lazily through GenerateContentFromProperties
 * whenever it is empty. StartAutoRefresher runs AutoRefresh on a background thread, which
 * re-requests the node and adapts its sleep between the min and max intervals depending on whether
 * RequestIdentifier changed. It ends once StopAutoRefresher or Dispose sets isAborted. Other
 * members post create and bookmark operations through Client.TellServer, render an HTML header and
 * write content to disk.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace E2Explorer
{
	public abstract class NodeBase : INodeBase, IDisposable
	{
		/// <summary>
		/// Shared with subclasses through Client; supplies the user, configuration, database and
		/// logging used by almost every method.
		/// </summary>
		private E2Client client;

		private int nodeId;

		private E2Link author;

		private string docText;

		private int nodeTypeId;

		private string nodeType;

		private string title;

		private DateTime createTime;

		private string content;

		private string requestedTitle;

		private AmzContent amazonContent;

		private bool doGenerateAmazonContent;

		private int minRefreshInterval;

		private int maxRefreshInterval;

		/// <summary>
		/// Starts true and is only cleared when AutoRefresh begins, so it is true whenever no
		/// refresher loop is running.
		/// </summary>
		private bool isAborted;

		/// <summary>
		/// Compared by AutoRefresh with previousRequestIdentifier after each request to decide
		/// whether the node changed. The constructor seeds the two with different timestamps.
		/// </summary>
		private string requestIdentifier;

		private string previousRequestIdentifier;

		/// <summary>
		/// Seconds slept between refresh passes; AutoRefresh writes the field directly, so its
		/// values are not limited to the 10–3600 range the property setters enforce.
		/// </summary>
		private int currentRefreshInterval;

		/// <summary>
		/// One-shot flag consumed by AutoRefresh, which clears it after skipping a pass.
		/// </summary>
		private bool isPaused;

		private Thread refresher;

		protected E2Client Client
		{
			get
			{
				return this.client;
			}
		}

		/// <summary>
		/// Values outside 10–3600 are ignored silently, leaving the previous interval; e.g. setting
		/// 5 keeps the current value.
		/// </summary>
		public int CurrentRefreshInterval
		{
			get
			{
				return this.currentRefreshInterval;
			}
			set
			{
				if (value >= 10 && value <= 3600)
				{
					this.currentRefreshInterval = value;
				}
			}
		}

		public string RequestIdentifier
		{
			get
			{
				return this.requestIdentifier;
			}
			set
			{
				if (value != null)
				{
					this.requestIdentifier = value;
				}
			}
		}

		public string PreviousRequestIdentifier
		{
			get
			{
				return this.previousRequestIdentifier;
			}
			set
			{
				if (value != null)
				{
					this.previousRequestIdentifier = value;
				}
			}
		}

		public bool IsAborted
		{
			get
			{
				return this.isAborted;
			}
			set
			{
				this.isAborted = value;
			}
		}

		public int MinRefreshInterval
		{
			get
			{
				return this.minRefreshInterval;
			}
			set
			{
				this.minRefreshInterval = value;
			}
		}

		public int MaxRefreshInterval
		{
			get
			{
				return this.maxRefreshInterval;
			}
			set
			{
				this.maxRefreshInterval = value;
			}
		}

		public AmzContent AmazonContent
		{
			get
			{
				return this.amazonContent;
			}
			set
			{
				this.amazonContent = value;
			}
		}

		public bool DoGenerateAmazonContent
		{
			get
			{
				return this.doGenerateAmazonContent;
			}
			set
			{
				this.doGenerateAmazonContent = value;
			}
		}

		/// <summary>
		/// Same backing field and range check as CurrentRefreshInterval.
		/// </summary>
		public int RefreshInterval
		{
			get
			{
				return this.currentRefreshInterval;
			}
			set
			{
				if (value >= 10 && value <= 3600)
				{
					this.currentRefreshInterval = value;
				}
			}
		}

		public virtual int NodeId
		{
			get
			{
				return this.nodeId;
			}
			set
			{
				this.nodeId = value;
			}
		}

		public virtual int NodeTypeId
		{
			get
			{
				return this.nodeTypeId;
			}
			set
			{
				this.nodeTypeId = value;
			}
		}

		public virtual E2Link Author
		{
			get
			{
				return this.author;
			}
			set
			{
				if (value != null)
				{
					this.author = value;
				}
			}
		}

		public virtual string DocText
		{
			get
			{
				return this.docText;
			}
			set
			{
				if (value != null)
				{
					this.docText = value;
				}
			}
		}

		public virtual string NodeType
		{
			get
			{
				return this.nodeType;
			}
			set
			{
				if (value != null)
				{
					this.nodeType = value;
				}
			}
		}

		public virtual string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if (value != null)
				{
					this.title = value;
				}
			}
		}

		public virtual DateTime CreateTime
		{
			get
			{
				return this.createTime;
			}
			set
			{
				this.createTime = value;
			}
		}

		/// <summary>
		/// An empty value is never returned while GenerateContentFromProperties produces text: the
		/// first read of empty content generates it and caches the result.
		/// </summary>
		public virtual string Content
		{
			get
			{
				if (string.IsNullOrEmpty(this.content))
				{
					this.content = this.GenerateContentFromProperties();
				}
				return this.content;
			}
			set
			{
				if (value != null)
				{
					this.content = value;
				}
			}
		}

		/// <summary>
		/// Falls back to the current title when empty and caches it; RequestFromServer(Uri)
		/// overwrites it with the node= query value.
		/// </summary>
		public virtual string RequestedTitle
		{
			get
			{
				if (string.IsNullOrEmpty(this.requestedTitle))
				{
					this.requestedTitle = this.title;
				}
				return this.requestedTitle;
			}
			set
			{
				if (value != null)
				{
					this.requestedTitle = value;
				}
			}
		}

		/// <summary>
		/// Clear is virtual and runs here, so a subclass override executes before that subclass's
		/// constructor body. Author is assigned afterwards through the virtual setter, which a
		/// subclass may ignore.
		/// </summary>
		protected NodeBase(E2Client client)
		{
			this.docText = string.Empty;
			this.nodeType = string.Empty;
			this.title = string.Empty;
			this.createTime = DateTime.MinValue;
			this.content = string.Empty;
			this.requestedTitle = string.Empty;
			this.isAborted = true;
			this.requestIdentifier = DateTime.Now.AddYears(-10).ToString(E2Client.CultureInfo);
			this.previousRequestIdentifier = DateTime.Now.AddDays(-5).ToString(E2Client.CultureInfo);
			this.currentRefreshInterval = 60;
			this.client = client;
			this.Clear();
			this.minRefreshInterval = 10;
			this.maxRefreshInterval = 600;
			this.isAborted = true;
			this.Author = new E2Link(client, 0, "");
		}

		/// <summary>
		/// A null client leaves only the defaults from the chained constructor. A null node is
		/// replaced by a fresh Node, so the copy yields empty values. nodeType, docText aside, and
		/// refresh state are not copied except the bounds and requestIdentifier. Reading
		/// node.Content may trigger content generation on the source node.
		/// </summary>
		protected NodeBase(E2Client client, NodeBase node) : this(client)
		{
			if (client == null)
			{
				return;
			}
			if (node == null)
			{
				node = NodeBase.CreateInstance(client);
			}
			this.author = node.Author;
			this.content = node.Content;
			this.createTime = node.CreateTime;
			this.maxRefreshInterval = node.maxRefreshInterval;
			this.minRefreshInterval = node.minRefreshInterval;
			this.nodeId = node.NodeId;
			this.nodeTypeId = node.NodeTypeId;
			this.requestIdentifier = node.requestIdentifier;
			this.title = node.Title;
			this.docText = node.DocText;
			this.requestedTitle = node.requestedTitle;
			this.amazonContent = node.amazonContent;
		}

		public HttpStatusCode RequestFromServer(int nodeId)
		{
			return this.RequestFromServer(nodeId, 0);
		}

		/// <summary>
		/// Implementations build the request URI; a lastNodeId of 0 means no explicit value.
		/// </summary>
		public abstract HttpStatusCode RequestFromServer(int nodeId, int lastNodeId);

		public HttpStatusCode RequestFromServer(string title)
		{
			return this.RequestFromServer(title, "", 0);
		}

		public HttpStatusCode RequestFromServer(string title, int lastNodeId)
		{
			return this.RequestFromServer(title, "", lastNodeId);
		}

		public HttpStatusCode RequestFromServer(string title, string nodeType)
		{
			return this.RequestFromServer(title, nodeType, 0);
		}

		public abstract HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId);

		public abstract string GenerateContentFromProperties();

		public abstract bool GeneratePropertiesFromContent(string content);

		/// <summary>
		/// Returns false on null or empty input. XmlResolver is null so external DTDs and entities
		/// are not fetched. Any parse failure is logged with the full text and reported as false
		/// instead of thrown.
		/// </summary>
		public virtual bool LoadFromXml(string xmlContent)
		{
			if (string.IsNullOrEmpty(xmlContent))
			{
				return false;
			}
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(xmlContent);
				return this.LoadFromXml(xmlDocument);
			}
			catch (XmlException xmlException)
			{
				this.Client.LogError(string.Concat("Could not load content from XML\r\n", xmlContent), this.NodeId, this.Title, xmlException);
				return false;
			}
			catch (Exception exception)
			{
				this.Client.LogError(string.Concat("Coule not load XML content\r\n", xmlContent), this.NodeId, this.Title, exception);
				return false;
			}
		}

		public abstract bool LoadFromXml(XmlDocument xmlDocument);

		/// <summary>
		/// Fire-and-forget: the status code is discarded, and IsBackground keeps the thread from
		/// holding the process open.
		/// </summary>
		public virtual void RequestInBackground()
		{
			Thread thread = new Thread(new ThreadStart(this.DoRequestInBackground))
			{
				Priority = ThreadPriority.BelowNormal,
				IsBackground = true
			};
			thread.Start();
		}

		private void DoRequestInBackground()
		{
			this.RequestFromServer();
		}

		public void PauseRefresher()
		{
			this.isPaused = true;
		}

		/// <summary>
		/// NodeId wins when positive; otherwise the title is used, and with neither the request is
		/// not sent.
		/// </summary>
		public virtual HttpStatusCode RequestFromServer()
		{
			if (this.NodeId > 0)
			{
				return this.RequestFromServer(this.NodeId);
			}
			if (string.IsNullOrEmpty(this.Title))
			{
				return HttpStatusCode.PreconditionFailed;
			}
			return this.RequestFromServer(this.Title);
		}

		/// <summary>
		/// Core download path shared by the id and title overloads. It returns ServiceUnavailable
		/// when no response arrives. It returns UnsupportedMediaType when the body is empty or
		/// cannot be parsed. Otherwise it returns the server's status.
		/// </summary>
		public virtual HttpStatusCode RequestFromServer(Uri uri)
		{
			if (uri == null)
			{
				return HttpStatusCode.PreconditionFailed;
			}
			// The parameter is appended with '&', so the URI is expected to carry a query string
			// already.
			if (uri.ToString().IndexOf("lastnode_id=") < 0)
			{
				uri = new Uri(string.Concat(uri.ToString(), "&lastnode_id=", this.Client.GetLastNodeId()));
			}
			// Records the text after node= up to the next '&' as the requested title; node_id= and
			// lastnode_id= do not match this pattern.
			if (uri.ToString().IndexOf("node=") >= 0)
			{
				string[] queryParts = uri.ToString().Substring(uri.ToString().IndexOf("node=") + 5).Split(new char[] { '&' });
				this.requestedTitle = queryParts[0];
			}
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			// A fresh container per request, filled with the signed-in user's cookies when there
			// is a user.
			request.CookieContainer = new CookieContainer();
			if (this.Client.User != null)
			{
				request.CookieContainer.Add(this.Client.User.Cookies);
			}
			if (this.Client.Configurations != null)
			{
				request.Proxy = this.Client.Configurations.Proxy;
			}
			request.Referer = "http://www.e2client.example/E2/EverythingExplorer/";
			int requestTimeout = 60;
			if (this.Client.Configurations != null)
			{
				requestTimeout = this.Client.Configurations.RequestTimeout;
			}
			// The configured timeout in seconds is multiplied by 1500 to give milliseconds; the
			// default 60 yields 90000 ms.
			request.Timeout = requestTimeout * 1500;
			request.UserAgent = string.Concat("Mozilla/4.0 (IE compatible; E2 Explorer ", E2Client.Version, ")");
			HttpWebResponse response = null;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (Exception exception)
			{
				// Failures whose message mentions a closed connection are not logged, but every
				// failure still returns ServiceUnavailable.
				if (exception.Message.IndexOf("connection was closed") < 0)
				{
					this.Client.LogError(string.Concat("Could not get response from server (", uri.ToString(), ")"), this.NodeId, this.Title, exception);
				}
				return HttpStatusCode.ServiceUnavailable;
			}
			request = null;
			long contentLength = response.ContentLength;
			HttpStatusCode statusCode = response.StatusCode;
			StringBuilder stringBuilder = new StringBuilder();
			Stream responseStream = response.GetResponseStream();
			// ISO-8859-1 maps each byte to one char, so bytes 0x80–0x9F arrive as U+0080–U+009F;
			// the true argument lets a byte order mark override the encoding.
			StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("iso-8859-1"), true);
			int charsRead = 1;
			char[] buffer = new char[8192];
			// When the URI names this node_id, NodeId is set to it before parsing.
			if (uri.ToString().IndexOf("node_id=1868850") > 0)
			{
				this.NodeId = 1868850;
			}
			try
			{
				// Bodies up to 384 KB, and those of unknown length (-1), are read in one call;
				// larger bodies are read in 8192-char chunks.
				if (contentLength <= 393216)
				{
					stringBuilder.Append(streamReader.ReadToEnd());
				}
				else
				{
					while (charsRead > 0)
					{
						charsRead = streamReader.Read(buffer, 0, buffer.Length);
						stringBuilder.Append(buffer, 0, charsRead);
					}
				}
			}
			catch (Exception exception)
			{
				// A read failure is logged but not returned; whatever was read so far is still
				// cleaned and parsed.
				this.Client.LogError(string.Concat("Could not read response buffer (Length=", contentLength, ",", uri.ToString(), ")"), this.NodeId, this.Title, exception);
			}
			streamReader.Close();
			responseStream.Close();
			response.Close();
			response = null;
			// Removes most C0 control characters and U+FFFE/U+FFFF, which XML 1.0 forbids; tab,
			// line feed and carriage return are kept.
			stringBuilder = stringBuilder.Replace("\0", "");
			stringBuilder = stringBuilder.Replace("\u0001", "");
			stringBuilder = stringBuilder.Replace("\u0002", "");
			stringBuilder = stringBuilder.Replace("\u0003", "");
			stringBuilder = stringBuilder.Replace("\u0004", "");
			stringBuilder = stringBuilder.Replace("\u0005", "");
			stringBuilder = stringBuilder.Replace("\u0006", "");
			stringBuilder = stringBuilder.Replace("\u0007", "");
			stringBuilder = stringBuilder.Replace("\u0008", "");
			stringBuilder = stringBuilder.Replace("\v", "");
			stringBuilder = stringBuilder.Replace("\f", "");
			stringBuilder = stringBuilder.Replace("\u000E", "");
			stringBuilder = stringBuilder.Replace("\u000F", "");
			stringBuilder = stringBuilder.Replace("\u0010", "");
			stringBuilder = stringBuilder.Replace("\u0011", "");
			stringBuilder = stringBuilder.Replace("\u0012", "");
			stringBuilder = stringBuilder.Replace("\u0014", "");
			stringBuilder = stringBuilder.Replace("\u0015", "");
			stringBuilder = stringBuilder.Replace("\u0016", "");
			stringBuilder = stringBuilder.Replace("\u0017", "");
			stringBuilder = stringBuilder.Replace("\u0018", "");
			stringBuilder = stringBuilder.Replace("\u0019", "");
			stringBuilder = stringBuilder.Replace("\u001A", "");
			stringBuilder = stringBuilder.Replace("\u001B", "");
			stringBuilder = stringBuilder.Replace("\u001C", "");
			stringBuilder = stringBuilder.Replace("\u001D", "");
			stringBuilder = stringBuilder.Replace("\u001E", "");
			stringBuilder = stringBuilder.Replace("\u001F", "");
			stringBuilder = stringBuilder.Replace("\uFFFE", "");
			stringBuilder = stringBuilder.Replace("\uFFFF", "");
			// Windows-1252 punctuation bytes read as ISO-8859-1 become C1 controls, so they are
			// turned into character references. For example, byte 0x93 becomes "&#x201C;", a left
			// double quote.
			stringBuilder = stringBuilder.Replace("\u0085", "&#x2026;");
			stringBuilder = stringBuilder.Replace("\u0091", "&#x2018;");
			stringBuilder = stringBuilder.Replace("\u0092", "&#x2019;");
			stringBuilder = stringBuilder.Replace("\u0093", "&#x201C;");
			stringBuilder = stringBuilder.Replace("\u0094", "&#x201D;");
			stringBuilder = stringBuilder.Replace("\u0095", "&#x2022;");
			stringBuilder = stringBuilder.Replace("\u0096", "&#x2013;");
			stringBuilder = stringBuilder.Replace("\u0097", "&#x2014;");
			// These accented letters are written as numeric references so they survive whatever
			// encoding the parser assumes.
			stringBuilder = stringBuilder.Replace("ü", "&#xFC;");
			stringBuilder = stringBuilder.Replace("æ", "&#xE6;");
			stringBuilder = stringBuilder.Replace("é", "&#xE9;");
			stringBuilder = stringBuilder.Replace("Æ", "&#xC6;");
			// This server error text ends with </node> and no </p>. The body is retyped as a
			// superdoc, and a superdoctext element is opened after the author and closed before
			// </node>, so the result parses as XML.
			if (stringBuilder.ToString().IndexOf("<p>An error has occured.  Please contact the site administrator with the Error Id.  Thank you.</node>") >= 0)
			{
				stringBuilder = stringBuilder.Replace("<type>user</type>", "<type>superdoc</type>");
				stringBuilder = stringBuilder.Replace("</author>", "</author>\r\n<superdoctext>");
				stringBuilder = stringBuilder.Replace("<p>An error has occured.  Please contact the site administrator with the Error Id.  Thank you.</node>", "<p>An error has occured.  Please contact the site administrator with the Error Id.  Thank you.</p></superdoctext></node>");
			}
			// Collapses a linked cool count to its number, e.g. "<cools><a href=...>3</a></cools>"
			// becomes "<cools>3</cools>".
			this.content = Regex.Replace(stringBuilder.ToString(), "<cools>[\\s]*?<A[\\s\\S]+?>[\\s]*?([0-9]+)[\\s]*?</a>[\\s]*?</cools>", new MatchEvaluator(this.ReplaceCoolsSpent), RegexOptions.Compiled | RegexOptions.IgnoreCase);
			bool isParsed = false;
			// An empty body stores a placeholder message and is reported as UnsupportedMediaType
			// without calling the parser.
			if (this.content.Length <= 0)
			{
				this.content = "Unable to download/parse node";
			}
			else
			{
				isParsed = this.GeneratePropertiesFromContent(this.content);
			}
			if (!isParsed)
			{
				statusCode = HttpStatusCode.UnsupportedMediaType;
			}
			return statusCode;
		}

		private string ReplaceCoolsSpent(Match m)
		{
			return string.Concat("<cools>", m.Groups[1].ToString(), "</cools>");
		}

		/// <summary>
		/// A null title or an unset node type stop before any request. Title keeps the untrimmed
		/// value, while the server receives it trimmed. Client.User must be non-null.
		/// </summary>
		public virtual HttpStatusCode Create(string title)
		{
			if (title == null)
			{
				return HttpStatusCode.PreconditionFailed;
			}
			if (string.IsNullOrEmpty(this.nodeType))
			{
				this.Client.DisplayErrorMessage("You must specify a NodeType before you can create a node on the server", "Missing NodeType");
				return HttpStatusCode.PreconditionFailed;
			}
			this.Title = title;
			Hashtable parameters = new Hashtable()
			{
				{ "node", title.Trim() },
				{ "op", "new" },
				{ "type", this.nodeType },
				{ "e2node_createdby_user", this.Client.User.NodeId.ToString(E2Client.CultureInfo) }
			};
			return this.Client.TellServer(this.Client.User.Server, parameters);
		}

		public virtual bool AddToFavorites(string folderName)
		{
			// A NodeId of 0 passes this check; only negative ids or an empty title are refused.
			// Success means the database insert returned a positive value.
			if (this.NodeId < 0 || string.IsNullOrEmpty(this.title))
			{
				return false;
			}
			return this.Client.Database.InsertFavorite(folderName, this.NodeId, this.Title, this.nodeType) > 0;
		}

		public virtual HttpStatusCode Bookmark()
		{
			return this.Bookmark(this.NodeId);
		}

		/// <summary>
		/// Non-positive ids show a message box and return PreconditionFailed without contacting the
		/// server.
		/// </summary>
		public virtual HttpStatusCode Bookmark(int nodeId)
		{
			if (nodeId <= 0)
			{
				this.Client.DisplayErrorMessage("No NodeId was specified to bookmark.  A Bookmark cannot be created without a valid NodeId.", "Missing NodeId");
				return HttpStatusCode.PreconditionFailed;
			}
			Hashtable parameters = new Hashtable()
			{
				{ "op", "bookmark" },
				{ "node_id", nodeId }
			};
			return this.Client.TellServer(this.Client.User.Server, parameters);
		}

		/// <summary>
		/// Resets identity and content only; refresh settings, requestedTitle, docText and request
		/// identifiers are kept.
		/// </summary>
		public virtual void Clear()
		{
			this.nodeId = 0;
			this.nodeTypeId = 0;
			this.author = new E2Link(this.client, 0, "");
			this.content = string.Empty;
			this.nodeType = string.Empty;
			this.title = string.Empty;
			this.createTime = DateTime.MinValue;
		}

		public override bool Equals(object obj)
		{
			NodeBase nodeBase = obj as NodeBase;
			if (nodeBase == null)
			{
				return false;
			}
			// Reading nodeBase.Content may generate content on the other node if its content is
			// empty.
			if (this.author == nodeBase.Author && this.content == nodeBase.Content && this.createTime == nodeBase.CreateTime && this.nodeId == nodeBase.NodeId && this.nodeTypeId == nodeBase.NodeTypeId && this.title == nodeBase.Title)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only XmlException is caught and logged; other exceptions from loading the URI reach the
		/// caller.
		/// </summary>
		public virtual bool LoadFromXml(Uri uri)
		{
			if (uri == null)
			{
				return false;
			}
			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				xmlDocument.Load(uri.ToString());
				return this.LoadFromXml(xmlDocument);
			}
			catch (XmlException xmlException)
			{
				this.Client.LogError(string.Concat("Could not load XML (", uri.ToString(), ")"), this.NodeId, this.Title, xmlException);
			}
			return false;
		}

		/// <summary>
		/// Intervals are in seconds. Min is raised to at least 10, and a max below min becomes min
		/// + 10, e.g. (5, 8) gives 10 and 20. Each call starts a new thread and replaces the
		/// reference to the previous one.
		/// </summary>
		public virtual bool StartAutoRefresher(int minRefreshInterval, int maxRefreshInterval)
		{
			if (minRefreshInterval < 10)
			{
				minRefreshInterval = 10;
			}
			if (maxRefreshInterval < minRefreshInterval)
			{
				maxRefreshInterval = minRefreshInterval + 10;
			}
			this.minRefreshInterval = minRefreshInterval;
			this.maxRefreshInterval = maxRefreshInterval;
			this.refresher = new Thread(new ThreadStart(this.AutoRefresh));
			this.refresher.Name = string.Concat(this.Title, " Refresher");
			this.refresher.IsBackground = true;
			this.refresher.Priority = ThreadPriority.BelowNormal;
			this.refresher.Start();
			return true;
		}

		/// <summary>
		/// isAborted makes the loop exit on its next check. Any exception from Abort, including
		/// when no refresher was started, is ignored.
		/// </summary>
		public virtual bool StopAutoRefresher()
		{
			this.isAborted = true;
			try
			{
				this.refresher.Abort();
			}
			catch (Exception)
			{
			}
			return true;
		}

		public virtual string GetAmazonHtml()
		{
			if (this.amazonContent == null)
			{
				return "";
			}
			return string.Concat("<div class=\"Nodelet\" id=\"Amazon\" style=\"visibility:visible;display:block;width:99%;\">\r\n<h3 class=\"NodeletTitle\">Help Feed a Starving E2 Hacker</h3>\r\n<div class=\"NodeletDescription\">Consider making your online purchases from this client. All links will open in your default browser.</div>\r\n<iframe style=\"visibility:visible;display:block;width:98%;\" id=\"AmazonIframe\" align=\"center\" src=\"file:///", this.amazonContent.FilePath.Replace("\\", "/"), "\" onLoad=\"ChangeHeight('AmazonIframe')\" scrolling=\"auto\" height=\"100%\" frameborder=\"0\"></iframe>\r\n</div>\r\n");
		}

		public virtual string GetHtml()
		{
			// Title, type and author title are HTML-encoded. The creator link points at
			// BlankDocumentHtmlPath with op=load and the author's node_id.
			return string.Concat(new object[] { "    <div class=\"NodeHeading\">\r\n      <h1 class=\"NodeTitle\">", HttpUtility.HtmlEncode(this.title), " <span class=\"NodeType\">(", HttpUtility.HtmlEncode(this.nodeType), ")</span></h1>\r\n      <div class=\"NodeDetails\">\r\n        <ul>\r\n          <li id=\"NodeId\">Node ID: ", this.NodeId, "</li>\r\n          <li id=\"NodeAuthor\">Creator: <a class=\"HardLink\" href=\"", E2Client.BlankDocumentHtmlPath, "?op=load&amp;node_id=", this.Author.NodeId, "\">", HttpUtility.HtmlEncode(this.Author.Title), "</a></li>\r\n          <li id=\"NodeCreateTime\">Created: ", this.createTime.ToLongDateString(), " ", this.createTime.ToLongTimeString(), "</li>\r\n        </ul>\r\n      </div>\r\n    </div>\r\n" });
		}

		/// <summary>
		/// Makes sure the author's node is in the cache before the node itself is recorded as
		/// tracked. A missing author is fetched synchronously, and any failure is logged and stops
		/// the tracking.
		/// </summary>
		public virtual void Track()
		{
			try
			{
				CachedNode nodeFromCache = this.Client.Database.GetNodeFromCache(this.Author.NodeId, true);
				if (nodeFromCache.NodeCacheId <= 0)
				{
					NodeBase nodeBase = NodeBase.CreateInstance(this.Client);
					nodeBase.NodeId = this.Author.NodeId;
					nodeBase.Title = this.Author.Title;
					nodeBase.RequestFromServer();
					CachedNode cachedNode = new CachedNode(this.Client, Node.CreateInstance(this.Client, nodeBase));
					this.Client.Database.InsertCachedNode(cachedNode);
				}
				this.Client.Database.InsertTrackedNode(new CachedNode(this.Client, this));
			}
			catch (Exception exception)
			{
				this.Client.LogError("Could not add tracked node", this.NodeId, this.Title, exception);
			}
		}

		/// <summary>
		/// The refresher is stopped before Clear resets the node's identity and content.
		/// </summary>
		public void Dispose()
		{
			this.minRefreshInterval = 1;
			this.maxRefreshInterval = 1;
			this.StopAutoRefresher();
			this.Clear();
		}

		public virtual bool SaveToDiskCache(string fileName, string data)
		{
			// The name is passed through GetValidFileName and placed in the cache directory; no
			// overwrite confirmation is asked.
			return FileCreator.CreateFile(this.Client, string.Concat(this.Client.CacheDirectory, DataFormatter.GetValidFileName(fileName)), data, false);
		}

		public virtual bool SaveHtmlToDisk(string filePath, bool confirmOverwrite)
		{
			return FileCreator.CreateFile(this.Client, filePath, this.GetHtml(), confirmOverwrite);
		}

		public virtual bool SaveToDisk(string filePath, bool confirmOverwrite)
		{
			return FileCreator.CreateFile(this.Client, filePath, this.Content, confirmOverwrite);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Starts at 120 s. A changed RequestIdentifier divides the interval by 2.5, otherwise it
		/// grows by min, and it is clamped to [min, max]. Example with min 10: the first pass
		/// always counts as changed (120 to 48), an unchanged pass gives 58, and a changed one then
		/// gives 23. A pause skips one request and sleeps an extra 60 s.
		/// </summary>
		protected virtual void AutoRefresh()
		{
			Thread.Sleep(0);
			this.isAborted = false;
			this.currentRefreshInterval = 120;
			this.previousRequestIdentifier = DateTime.Now.ToString(E2Client.CultureInfo);
			while (!this.isAborted)
			{
				if (!this.isPaused)
				{
					this.RequestFromServer();
					if (this.requestIdentifier != this.previousRequestIdentifier)
					{
						this.currentRefreshInterval = (int)(this.currentRefreshInterval / 2.5);
					}
					else
					{
						this.currentRefreshInterval += this.minRefreshInterval;
					}
					if (this.currentRefreshInterval < this.minRefreshInterval)
					{
						this.currentRefreshInterval = this.minRefreshInterval;
					}
					else if (this.currentRefreshInterval > this.maxRefreshInterval)
					{
						this.currentRefreshInterval = this.maxRefreshInterval;
					}
					this.previousRequestIdentifier = this.requestIdentifier;
				}
				else
				{
					this.isPaused = false;
					Thread.Sleep(60000);
				}
				Thread.Sleep(this.currentRefreshInterval * 1000);
			}
		}

		/// <summary>
		/// Node is the concrete type used wherever a plain node instance is needed.
		/// </summary>
		public static Node CreateInstance(E2Client client)
		{
			return new Node(client);
		}

		public static Node CreateInstance(E2Client client, NodeBase node)
		{
			return Node.CreateInstance(client, node);
		}
	}
}
