/*
 * Keeps the signed-in user's session state, reads it from a server XML session document, and turns
 * it back into XML, an HTML nodelet and saved session records. LoadFromXml walks the document's
 * top-level elements and fills the fields. It then builds a request identifier from level,
 * experience, writeups, karma, votes, cools and the cached vote count, and when that identifier
 * changes it stores a session row on a background thread. Clear resets every value and creates
 * currentUser and currentRoom, which LoadFromXml writes into, so Clear must run before the first
 * load. OutputHtml renders the nodelet and, when the identifier differs from the previous one,
 * writes it to the disk cache.
 */
using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Web;
using System.Text;
using System.Threading;

namespace E2Explorer
{
	public class PersonalSessionTicker : Ticker
	{
		/// <summary>
		/// Server clock as seconds since the 1970 epoch; its setter also derives the client's clock
		/// offset.
		/// </summary>
		private long serverTimeValue = 0;
		private int borgStatusValue = 0;
		private int coolsLeft = 0;
		private int votesLeft = 0;
		private int karma = 0;
		private int experience = 0;
		private int writeUpCount = 0;
		/// <summary>
		/// Experience gained or lost on the latest load, either computed from the previous
		/// experience or taken from the server's xpchange element.
		/// </summary>
		private int xpChange = 0;
		/// <summary>
		/// These three, like level, are -1 after Clear to mean unknown, and OutputHtml hides their
		/// rows in that case.
		/// </summary>
		private int experienceRequiredForNextLevel = 0;
		private int writeUpsRequiredForNextLevel = 0;
		private int nextLevel = 0;
		private string forbiddanceMessage = string.Empty;
		private string borgStatus = string.Empty;
		private DateTime serverTime;
		private E2Link currentUser;
		private E2Link currentRoom;
		private ArrayList personalNodes;
		/// <summary>
		/// Only set to -1 by Clear or through the Level property; it feeds the request identifier
		/// and the saved session row.
		/// </summary>
		private int level = 0;



		public PersonalSessionTicker (E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) : base(client, tickerInterfaces, doLoadFromCache)
		{
		}

		/// <summary>
		/// Average experience per writeup, for example 1000 XP over 40 writeups gives 25; it
		/// returns 0 when there are no writeups, so it never divides by zero.
		/// </summary>
		public decimal NodeFu
		{
			get
			{
				if (this.WriteUpCount > 0)
					return (decimal) this.XP / this.WriteUpCount;
				else
					return (decimal) 0;
			}
		}

		#region Properties
		public long ServerTimeValue
		{
			get
			{
				return serverTimeValue;
			}
			set
			{
				this.serverTimeValue = value;

				// The local clock is turned into seconds since the epoch, and the offset is local
				// minus server: with local 1,000,100 and server 1,000,000 the offset is 100.
				// GenerateContentFromProperties subtracts this offset to estimate the server's
				// current time.
				DateTime timeDt = new DateTime(1970, 1, 1, 0, 0, 0);
				TimeSpan elapsedTime = new TimeSpan ( DateTime.Now.Ticks - timeDt.Ticks);

				base.Client.ServerTimeOffset = (long) elapsedTime.TotalSeconds - serverTimeValue;
			}
		}

		public int BorgStatusValue
		{
			get
			{
				return borgStatusValue;
			}
			set
			{
				this.borgStatusValue = value;
			}
		}

		public int CoolsLeft
		{
			get
			{
				return coolsLeft;
			}
			set
			{
				this.coolsLeft = value;
			}
		}

		public int VotesLeft
		{
			get
			{
				return votesLeft;
			}
			set
			{
				this.votesLeft = value;
			}
		}

		public int Karma
		{
			get
			{
				return karma;
			}
			set
			{
				this.karma = value;
			}
		}

		/// <summary>
		/// Another name for karma; reading or writing it changes the same field.
		/// </summary>
		public int GoldenTrinkets
		{
			get
			{
				return karma;
			}
			set
			{
				this.karma = value;
			}
		}

		public int Experience
		{
			get
			{
				return experience;
			}
			set
			{
				this.experience = value;
			}
		}

		/// <summary>
		/// Another name for experience, used by NodeFu.
		/// </summary>
		public int XP
		{
			get
			{
				return experience;
			}
			set
			{
				this.experience = value;
			}
		}

		public int WriteUpCount
		{
			get
			{
				return writeUpCount;
			}
			set
			{
				this.writeUpCount = value;
			}
		}

		public int XPChange
		{
			get
			{
				return xpChange;
			}
			set
			{
				this.xpChange = value;
			}
		}

		public int ExperienceRequiredForNextLevel
		{
			get
			{
				return experienceRequiredForNextLevel;
			}
			set
			{
				this.experienceRequiredForNextLevel = value;
			}
		}

		public int WriteUpsRequiredForNextLevel
		{
			get
			{
				return writeUpsRequiredForNextLevel;
			}
			set
			{
				this.writeUpsRequiredForNextLevel = value;
			}
		}

		public int NextLevel
		{
			get
			{
				return nextLevel;
			}
			set
			{
				this.nextLevel =value;
			}
		}	

		public string ForbiddanceMessage
		{
			get
			{
				return forbiddanceMessage;
			}
			set
			{
				// A null value is ignored and the old message is kept, so the field never becomes
				// null through this setter; OutputHtml calls Trim on it.
				if (value != null)
					this.forbiddanceMessage = value;
			}
		}

		public string BorgStatus
		{
			get
			{
				return borgStatus;
			}
			set
			{
				if (value != null)
					this.borgStatus = value;
			}
		}

		public DateTime ServerTime
		{
			get
			{
				return serverTime;
			}
			set
			{
				this.serverTime = value;
			}
		}

		/// <summary>
		/// Read-only; Clear replaces this object, and LoadFromXml only changes its title and id.
		/// </summary>
		public E2Link CurrentUser
		{
			get
			{
				return currentUser;
			}
		}

		public E2Link CurrentRoom
		{
			get
			{
				return currentRoom;
			}
		}

		/// <summary>
		/// Clear and each personalnodes element replace the list, so a caller still holding an
		/// older reference keeps the old list.
		/// </summary>
		public ArrayList PersonalNodes
		{
			get
			{
				return personalNodes;
			}
		}

		#endregion

		#region Overridden Parser Methods
		public override void Clear()
		{
			// Goes through the property so the client's server time offset is reset as well.
			ServerTimeValue = 0;
			borgStatusValue = 0;
			coolsLeft = 0;
			votesLeft = 0;
			karma = 0;
			experience = 0;
			writeUpCount = 0;
			xpChange = 0;
			level = -1;
			experienceRequiredForNextLevel = -1;
			writeUpsRequiredForNextLevel = -1;
			nextLevel = -1;

			forbiddanceMessage = String.Empty;
			borgStatus = String.Empty;
			// Without a logged-in client user the title falls back to a guest label.
			currentUser = new E2Link(Client);
			if (base.Client.User != null)
				currentUser.Title = base.Client.User.UserName;
			else
				currentUser.Title = "Guest User";

			// Personal nodes and the room are reset here; LoadFromXml also replaces personalNodes
			// with each list the server sends.
			this.ServerTime = DateTime.Now;
			personalNodes = new ArrayList();
			currentRoom = new E2Link(Client);
			currentRoom.Title = "Outside";

			// Title is set after base.Clear so that the base reset cannot overwrite it.
			base.Clear ();
			Title = "Personal Session XML Ticker";
		}

		public int Level
		{
			get{ return level; }
			set { level = value; }
		}

		public override string GenerateContentFromProperties()
		{
			// Estimates the current server time from the local clock and the stored offset, while
			// the time attribute below uses the last parsed ServerTime.
			DateTime newServerTime = DateTime.Now.AddSeconds(-Client.ServerTimeOffset);
			DateTime timeDt = new DateTime(1970, 1, 1, 0, 0, 0);
			TimeSpan elapsedTime = serverTime - timeDt;
			
			StringBuilder builtContent = new StringBuilder();
			// The readable time is written as a three-letter weekday, the month string, the day,
			// zero-padded hours, minutes and seconds, and the year.
			builtContent.Append("<?xml version=\"1.0\"?>\r\n<e2session>\r\n<currentuser user_id=\"" + CurrentUser.NodeId + "\">" + HttpUtility.HtmlEncode(CurrentUser.Title) + "</currentuser>\r\n<servertime time=\"" + elapsedTime.TotalSeconds + "\">" + newServerTime.DayOfWeek.ToString("G").Substring(0,3) + " " + DataFormatter.GetMonthAsString(newServerTime.Month) + " " + newServerTime.Day + " " + DataFormatter.PadString(newServerTime.Hour.ToString(E2Client.CultureInfo), "0", 2) + ":" + DataFormatter.PadString(newServerTime.Minute.ToString(E2Client.CultureInfo), "0", 2) + ":" + DataFormatter.PadString(newServerTime.Second.ToString(E2Client.CultureInfo), "0", 2) + " " + newServerTime.Year + "</servertime>\r\n<borgstatus value=\"" + BorgStatusValue + "\">" + HttpUtility.HtmlEncode(BorgStatus) + "</borgstatus>\r\n<in_room>\r\n<e2link node_id=\"" + CurrentRoom.NodeId + "\">" + HttpUtility.HtmlEncode(CurrentRoom.Title) + "</e2link>\r\n</in_room>\r\n<personalnodes>\r\n");

			// Each personal node title is HTML-encoded into its own pn element.
			foreach(string nodeString in personalNodes)
			{
				builtContent.Append("<pn>" + HttpUtility.HtmlEncode(nodeString) + "</pn>\r\n");
			}

			builtContent.Append("</personalnodes>\r\n<cools>" + CoolsLeft + "</cools>\r\n<votesleft>" + VotesLeft + "</votesleft>\r\n<karma>" + Karma + "</karma>\r\n<experience>" + Experience + "</experience>\r\n<numwriteups>" + WriteUpCount + "</numwriteups>\r\n<forbiddance>" + HttpUtility.HtmlEncode(ForbiddanceMessage) + "</forbiddance>\r\n</e2session>\r\n");
			// The result is stored in Content as well as returned.
			Content = builtContent.ToString();

			return Content;
		}
		/// <summary>
		/// Sets the properties of this parser from the specified xml.  If the
		/// specified xml is null, returns false, otherwise true.
		/// </summary>
		public override bool LoadFromXml(XmlDocument xmlDocument)
		{
			if (xmlDocument == null)
				return false;
	

			// Reset first, so a load that neither changes experience nor carries an xpchange
			// reports no change.
			xpChange = 0;

			// Each top-level element is matched by name; any name not listed is logged as an error
			// and skipped.
			foreach(XmlNode documentNode in xmlDocument.DocumentElement.ChildNodes)
			{
				// populate personal session information
				if (DataFormatter.IsEqual(documentNode.Name, "currentuser"))
				{
					currentUser.Title = documentNode.InnerText;
					currentUser.NodeId = DataFormatter.ConvertToInt32(documentNode.Attributes["user_id"].Value);
				}

				else if (DataFormatter.IsEqual(documentNode.Name, "servertime"))
				{
					ServerTime = DataFormatter.ConvertToDateTime(documentNode.InnerText);
					// Setting the property also updates Client.ServerTimeOffset.
					ServerTimeValue = DataFormatter.ConvertToInt32(documentNode.Attributes["time"].Value);
				
				}
				else if (DataFormatter.IsEqual(documentNode.Name, "borgstatus"))
				{
					borgStatus = documentNode.InnerText;
					borgStatusValue = DataFormatter.ConvertToInt32(documentNode.Attributes["value"].Value);
				}
				else if (DataFormatter.IsEqual(documentNode.Name, "in_room"))
				{
					foreach(XmlNode roomNodeData in documentNode.ChildNodes)
					{
						// Every child loads into the same room object, so the last child's values
						// win.
						currentRoom.LoadFromXml(roomNodeData);
					}
				}
				else if (DataFormatter.IsEqual(documentNode.Name, "personalnodes"))
				{
					// Each list sent replaces the one loaded before, so a refresh does not repeat it.
					personalNodes = new ArrayList();
					foreach(XmlNode personalNodeXml in documentNode.ChildNodes)
					{
						if (DataFormatter.IsEqual(personalNodeXml.Name, "pn"))
							personalNodes.Add(personalNodeXml.InnerText);
						else
							Client.LogError("Invalid xml tag found in personal nodes <" + personalNodeXml.Name + ">", 0, String.Empty, new XmlException());
					}
				}
				else if (DataFormatter.IsEqual(documentNode.Name, "cools"))
					coolsLeft = DataFormatter.ConvertToInt32(documentNode.InnerText);
				else if (DataFormatter.IsEqual(documentNode.Name, "votesleft"))
					votesLeft = DataFormatter.ConvertToInt32(documentNode.InnerText);
				else if (DataFormatter.IsEqual(documentNode.Name, "karma"))
					karma = DataFormatter.ConvertToInt32(documentNode.InnerText);
				else if (DataFormatter.IsEqual(documentNode.Name, "experience"))
				{
					// Only computed when an earlier experience is known: 1200 before and 1250 now
					// gives 50. The first load after Clear leaves the change at 0.
					if (experience != 0 && DataFormatter.ConvertToInt32(documentNode.InnerText) != experience)
						xpChange = DataFormatter.ConvertToInt32(documentNode.InnerText) - experience;
					experience = DataFormatter.ConvertToInt32(documentNode.InnerText);
				}
				
				else if (DataFormatter.IsEqual(documentNode.Name, "numwriteups"))
					writeUpCount = DataFormatter.ConvertToInt32(documentNode.InnerText);
				else if (DataFormatter.IsEqual(documentNode.Name, "forbiddance"))
					forbiddanceMessage = documentNode.InnerText;
				else if (DataFormatter.IsEqual(documentNode.Name, "xpinfo"))
				{
					// An xpchange element sets xpChange directly, so whichever of experience and
					// xpinfo comes later in the document decides the final value.
					foreach(XmlNode xpNode in documentNode.ChildNodes)
					{
						if (DataFormatter.IsEqual(xpNode.Name, "xpchange"))
							xpChange = DataFormatter.ConvertToInt32(xpNode.Attributes["value"].Value);
						if (DataFormatter.IsEqual(xpNode.Name, "nextlevel"))
						{
							experienceRequiredForNextLevel = DataFormatter.ConvertToInt32(xpNode.Attributes["experience"].Value);
							writeUpsRequiredForNextLevel = DataFormatter.ConvertToInt32(xpNode.Attributes["writeups"].Value);
							nextLevel = DataFormatter.ConvertToInt32(xpNode.InnerText);
						}
					}
				}
				else
					Client.LogError("Invalid xml tag found in Everything2PersonalSessionTicker.e2session <" + documentNode.Name + ">", NodeId, Title, new XmlException());
			}
			
			// The identifier captures the values that define a distinct session snapshot; a new
			// session row is stored only when it changes.
			string newIdentifier = Level + "_" + Experience + "_" + writeUpCount + "_" + Karma;
			int cachedVoteCount = Client.Database.GetCachedVoteCount();
			if (RequestIdentifier != newIdentifier + "_" + VotesLeft + "_" + CoolsLeft + "_" + cachedVoteCount) SaveSession();
      
			RequestIdentifier = newIdentifier + "_" + VotesLeft + "_" + CoolsLeft + "_" + cachedVoteCount; 
			LastUpdate = DateTime.Now;

			// Called for its disk caching; the returned HTML is discarded here.
			OutputHtml();
			
			// Registers this ticker as the user's current session ticker.
			Client.User.PersonalSessionTicker = this;

			return true;
		}

		public void SaveSession()
		{
			// The database insert runs on a background thread so parsing does not wait for it and
			// the thread does not keep the process alive.
			Thread sessionSaverThread = new Thread(new ThreadStart(ThreadedSaveSession));
      sessionSaverThread.Name = "Session Saver Thread";
      sessionSaverThread.IsBackground = true;
      sessionSaverThread.Start();
		}

		public void ThreadedSaveSession()
		{
			// Yields the rest of the time slice; the properties are read only when the insert
			// runs, so a later load can change them first.
			Thread.Sleep(0);
			Client.Database.InsertSession(Level, Experience, WriteUpCount, Karma);
		}

		public override string GetHtml()
		{
			// Wraps the nodelet body in its container div.
			return "  <div class=\"Nodelet\" id=\"SessionNodelet\">\r\n" + OutputHtml() + "  </div>\r\n";
		}

		public override string OutputHtml()
		{
			StringBuilder html = new StringBuilder();
			html.Append("<h3 class=\"NodeletTitle\">My Info</h3>\r\n");

			if (!String.IsNullOrEmpty(forbiddanceMessage.Trim()))
				html.Append("<div id=\"Session_Forbiddance\">" + HttpUtility.HtmlEncode(forbiddanceMessage) + "</div>\r\n");

			html.Append("<ul>\r\n");
			html.Append("  <li><b>User:</b> <a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + currentUser.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(currentUser.Title) + "\">" + HttpUtility.HtmlEncode(currentUser.Title) + "</a></li>\r\n");
			if (borgStatusValue != 0)
				html.Append("  <li class=\"Session_Borged\"><b>Borg Status:</b> " + HttpUtility.HtmlEncode(borgStatus) + "</li>\r\n");
			// The shown level is one less than nextLevel, so nextLevel 5 shows Level 4; the row is
			// hidden while nextLevel is -1 after Clear.
			if (nextLevel > -1)
				html.Append("  <li>Level: " + (nextLevel-1) + "</li>\r\n");
			html.Append("  <li><b>XP:</b> " + experience + "</li>\r\n  <li><b>Writeups:</b> " + writeUpCount + "</li>\r\n  <li><b>Votes Left:</b> " + votesLeft);

			int cachedVoteCount = Client.Database.GetCachedVoteCount();
			// The submit link is offered only when there are both saved votes and votes left;
			// otherwise just the saved count is shown.
			if (cachedVoteCount > 0 && votesLeft > 0)
				html.Append(" (<a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=usevotes\">Submit " + cachedVoteCount + " saved votes</a>)");
			else if (cachedVoteCount > 0)
				html.Append(" (" + cachedVoteCount + " saved votes)");

			html.Append("</li>\r\n  <li><b>C!s Left:</b> " + CoolsLeft);
			int cachedCoolCount = Client.Database.GetCachedCoolCount();
			// Same rule as votes: a submit link only when cools remain, otherwise just the cached
			// count.
			if (cachedCoolCount > 0 && CoolsLeft > 0)
				html.Append(" (<a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=usecools\">Submit " + cachedCoolCount + " cached cools</a>)");
			else if (cachedCoolCount > 0)
				html.Append(" (" + cachedCoolCount + " saved cools)");
			
			html.Append("</li>\r\n  <li><b>Karma:</b> " + karma + "</li>\r\n  <li><b>Room:</b> " + HttpUtility.HtmlEncode(currentRoom.Title) + "</li>\r\n");
			
			// The requirement rows appear only when the server sent a positive requirement; after
			// Clear both are -1.
			if (experienceRequiredForNextLevel > 0 || writeUpsRequiredForNextLevel > 0)
				html.Append("  <li><b>XP Needed for Level " + nextLevel + ":</b> " + experienceRequiredForNextLevel + "</li>\r\n  <li><b>Writeups Needed for Level " + nextLevel + ":</b> " + writeUpsRequiredForNextLevel + "</li>\r\n");
			
			html.Append("</ul>\r\n");
			html.Append("<div class=\"LastTickerUpdate\">\r\n  Last Updated: " + LastUpdate.ToLongTimeString() + "<br />\r\n  <a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=refresh&amp;ticker=session\">Refresh</a>\r\n</div>\r\n");

			// The rendered nodelet is written to the disk cache only when the request identifier
			// differs from the previous one.
			if (PreviousRequestIdentifier != RequestIdentifier)
				SaveToDiskCache("SessionNodelet.dat", html.ToString());

			return html.ToString();
		}
		#endregion
	}
}
