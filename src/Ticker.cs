/*
 * Abstract base for ticker nodes, which report a fixed type "ticker", a fixed author and the
 * current time as creation time. They refuse creation, bookmarking and favorites. Requests are
 * built from a title or node_id plus an explicit lastnode_id and passed to
 * NodeBase.RequestFromServer(Uri). Parsed content is written to an XML file in the working
 * directory at most every 30 minutes, and that file is reloaded at construction when asked. NodeId
 * is resolved lazily by title through the XmlInterfacesTicker.
 */
using System;
using System.Net;

namespace E2Explorer
{
	public abstract class Ticker : NodeBase
	{
		private XmlInterfacesTicker xmlInterface;

		private int invalidLookupCount;

		private bool parameterLinksNoParse;

		private string parameterDisplayType;

		private DateTime lastUpdate = DateTime.MinValue;

		/// <summary>
		/// Starts a century back so the first parse always writes the disk copy.
		/// </summary>
		private DateTime lastCache = DateTime.Now.AddYears(-100);

		/// <summary>
		/// Separate from NodeBase's own id field; only this one is used by the overridden NodeId.
		/// </summary>
		private int nodeId = 0;

		public DateTime LastUpdate
		{
			get
			{
				return this.lastUpdate;
			}
			set
			{
				this.lastUpdate = value;
			}
		}

		public DateTime LastCache
		{
			get
			{
				return this.lastCache;
			}
			set
			{
				this.lastCache = value;
			}
		}

		/// <summary>
		/// Returns a new link on each read, so changes made to the returned object are not kept.
		/// </summary>
		public override E2Link Author
		{
			get
			{
				return new E2Link(base.Client, E2Client.CreatorNodeId, "lannolio");
			}
			set
			{
			}
		}

		public override DateTime CreateTime
		{
			get
			{
				return DateTime.Now;
			}
			set
			{
			}
		}

		public string ParameterDisplayType
		{
			get
			{
				return this.parameterDisplayType;
			}
			set
			{
				if (value != null)
				{
					this.parameterDisplayType = value;
				}
			}
		}

		public bool ParameterLinksNoParse
		{
			get
			{
				return this.parameterLinksNoParse;
			}
			set
			{
				this.parameterLinksNoParse = value;
			}
		}

		/// <summary>
		/// A non-positive id triggers a lookup by title on each read until one succeeds, after
		/// which it is cached. Once a fourth consecutive read fails, every later failure is logged,
		/// except for the "Tracked Nodes Ticker" title.
		/// </summary>
		public override int NodeId
		{
			get
			{
				if (this.nodeId <= 0)
				{
					if (this.xmlInterface != null)
					{
						this.nodeId = this.xmlInterface.GetNodeId(this.Title);
					}
					if (this.nodeId <= 0)
					{
						this.invalidLookupCount++;
					}
					else
					{
						this.invalidLookupCount = 0;
					}
					if (this.invalidLookupCount > 3 && this.Title != "Tracked Nodes Ticker")
					{
						base.Client.LogError(string.Concat("Unable to find the node_id for ", this.Title, " after ", this.invalidLookupCount.ToString(), " attempts."), this.nodeId, this.Title, new OperationCanceledException());
					}
				}
				return this.nodeId;
			}
			set
			{
				this.nodeId = value;
			}
		}

		public override string NodeType
		{
			get
			{
				return "ticker";
			}
			set
			{
			}
		}

		/// <summary>
		/// The base constructor has already run Clear, so xmlInterface is still null at that point.
		/// The cache file path is the sanitized Title with ".xml" in WorkingDirectory.
		/// </summary>
		protected Ticker(E2Client client, XmlInterfacesTicker tickerInterface, bool doLoadFromCache) : base(client)
		{
			this.xmlInterface = tickerInterface;
			if (!doLoadFromCache || client == null)
			{
				return;
			}
			if (System.IO.File.Exists(string.Concat(client.WorkingDirectory, DataFormatter.GetValidFileName(this.Title), ".xml")))
			{
				this.LoadFromXml(new Uri(string.Concat("file:///", base.Client.WorkingDirectory.Replace("\\", "/"), DataFormatter.GetValidFileName(this.Title), ".xml")));
			}
		}

		public override bool AddToFavorites(string folderName)
		{
			return false;
		}

		public override HttpStatusCode Bookmark()
		{
			return HttpStatusCode.Forbidden;
		}

		public override void Clear()
		{
			base.Clear();
			this.parameterLinksNoParse = true;
			this.ParameterDisplayType = string.Empty;
			this.invalidLookupCount = 0;
			this.NodeType = "ticker";
			this.Author.Title = "lannolio";
			this.Author.NodeId = E2Client.CreatorNodeId;
			this.CreateTime = DateTime.Now;
		}

		public override HttpStatusCode Create(string title)
		{
			return HttpStatusCode.Forbidden;
		}

		public override bool GeneratePropertiesFromContent(string content)
		{
			// Saves whenever the last save is over 30 minutes old or no refresher loop is running,
			// then parses the text as XML.
			if (this.lastCache.AddMinutes(30) < DateTime.Now || base.IsAborted)
			{
				this.SaveToDisk(string.Concat(base.Client.WorkingDirectory, DataFormatter.GetValidFileName(this.Title), ".xml"), false);
				this.lastCache = DateTime.Now;
			}
			return this.LoadFromXml(content);
		}

		public override HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId)
		{
			// The title goes into the query as given and nodeType is ignored; lastnode_id is
			// always added, so the base method does not append a second one.
			string serverAddress = string.Concat(base.Client.User.Server.ToString(), "?node=", title);
			if (lastNodeId > 0)
			{
				serverAddress = string.Concat(serverAddress, "&lastnode_id=", lastNodeId);
			}
			else
			{
				serverAddress = string.Concat(serverAddress, "&lastnode_id=", base.Client.GetLastNodeId());
			}
			Uri uri = new Uri(serverAddress);
			return this.RequestFromServer(uri);
		}

		public override HttpStatusCode RequestFromServer(int nodeId, int lastNodeId)
		{
			string serverAddress = string.Concat(base.Client.User.Server.ToString(), "?node_id=", nodeId);
			if (lastNodeId > 0)
			{
				serverAddress = string.Concat(serverAddress, "&lastnode_id=", lastNodeId);
			}
			else
			{
				serverAddress = string.Concat(serverAddress, "&lastnode_id=", base.Client.GetLastNodeId());
			}
			Uri uri = new Uri(serverAddress);
			return this.RequestFromServer(uri);
		}

		/// <summary>
		/// Leaves the two identifiers different, so the next AutoRefresh pass counts as changed and
		/// shortens the interval.
		/// </summary>
		public void ResetRequestIdentifier()
		{
			this.PreviousRequestIdentifier = DateTime.Now.AddHours(-1).ToString();
			this.RequestIdentifier = DateTime.Now.ToString();
		}

		public virtual string OutputHtml()
		{
			return "";
		}

		public enum TickerType
		{
			Interfaces,
			ClientVersions,
			NewWriteUps,
			OtherUsers,
			Rooms,
			Chatterbox,
			MessageInbox,
			Session,
			Random,
			Search,
			Maintenance,
			Scratchpad,
			CoolNodes,
			EditorCools,
			BestUsers,
			NodeHeaven,
			UserSearch,
			RawVars,
			TimeSince,
			TrackedNodes
		}
	}
}
