/*
 * Holds one writeup row from a user search: its flags, type, cool count, creation time, vote
 * counts, and links to the writeup and its parent. Vote counts start at -1, meaning unknown, and
 * the UpVotes, DownVotes and Reputation getters fill them from the client's node cache when that
 * cache knows both counts. LoadFromXml reads a wu element, GenerateContentFromProperties writes
 * the same shape back, and GetHtml renders a table row. The WithoutLookup properties read the raw
 * fields without touching the cache.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
	public class UserSearchWriteUp
	{
		bool isMarkedForDestruction;
		bool isCreatedHidden;
		
		/// <summary>
		/// -1 marks cools and both vote counts as unknown; reputation has no such marker and starts
		/// at 0.
		/// </summary>
		int cools = -1;
		int reputation;
		int upVotes = -1;
		int downVotes = -1;

		string writeUpType	= string.Empty;
		
		DateTime createTime		= DateTime.MinValue;

		E2Link writeUp 	= null;
		E2Link parent 	= null;
		
		/// <summary>
		/// Needed for the cache and database lookups and for error logging.
		/// </summary>
		E2Client client	= null;
		
		public UserSearchWriteUp(E2Client client)
		{
			this.client 				= client;
			
			this.writeUp 				= new E2Link(client);
			this.parent					= new E2Link(client);
		}
		
		// isMarkedForDestruction
		public bool IsMarkedForDestruction
		{
			get { return this.isMarkedForDestruction ;}
			set { this.isMarkedForDestruction = value; }
		}
		
		// isCreatedHidden
		public bool IsCreatedHidden
		{
			get { return this.isCreatedHidden ;}
			set { this.isCreatedHidden = value; }
		}

		// writeUpType
		public string WriteUpType
		{
			get { return this.writeUpType ;}
			set { if (value != null) this.writeUpType = value; }
		}

		// cools
		public int Cools
		{
			get { return this.cools ;}
			set { this.cools = value; }
		}

		// createTime
		public DateTime CreateTime
		{
			get { return this.createTime ;}
			set { this.createTime = value; }
		}

		// writeUp
		public E2Link WriteUp
		{
			get { return this.writeUp ;}
			set { if (value != null) this.writeUp = value; }
		}

		// parent
		public E2Link Parent
		{
			get { return this.parent ;}
			set { if (value != null) this.parent = value; }
		}

		// downVotes
		public int DownVotes
		{
			// Returns the field only when both counts are known; otherwise it looks up the writeup
			// in the cache and copies from it if both cached counts are known, so -1 can still
			// come back.
			get 
			{ 
				if (this.upVotes > -1 && this.downVotes > -1) return this.downVotes;
				else
				{
					CachedNode cachedNode = this.client.Cache.GetNode(this.WriteUp.NodeId, false);
			
					if (cachedNode.UpVotes > -1 && cachedNode.DownVotes> -1)SetFromCachedNode(cachedNode);
			
					return this.downVotes;
				}
			}
			set { this.downVotes = value; }
		}

		// upVotes
		public int UpVotes
		{
			get 
			{ 
				if (this.upVotes > -1 && this.downVotes > -1) return this.upVotes;
				else
				{
					CachedNode cachedNode = this.client.Cache.GetNode(this.WriteUp.NodeId, false);
			
					if (cachedNode.UpVotes > -1 && cachedNode.DownVotes> -1)SetFromCachedNode(cachedNode);
			
					return this.upVotes;
				}
			}
			set { this.upVotes = value; }
		}

		public int ReputationWithoutLookup
		{
			get { return this.reputation; }
		}

		public int UpVotesWithoutLookup
		{
			get { return this.upVotes; }
		}

		public int DownVotesWithoutLookup
		{
			get { return this.downVotes; }
		}

		// reputation
		public int Reputation
		{
			// The check goes through the UpVotes and DownVotes getters, so it can trigger cache
			// lookups itself before deciding whether a further lookup is needed.
			get 
			{ 
				if (this.UpVotes > -1 && this.DownVotes > -1) return this.reputation;
				else
				{
					CachedNode cachedNode = this.client.Cache.GetNode(this.WriteUp.NodeId, false);

					if (cachedNode.UpVotes > -1 && cachedNode.DownVotes> -1)SetFromCachedNode(cachedNode);
			
					return this.reputation;
				}
			}
			set { this.reputation = value; }
		}
		
		/// <summary>
		/// Writes through the property setters. Reputation is copied only when both cached counts
		/// are known, and each count is copied only when it is not -1.
		/// </summary>
		void SetFromCachedNode(CachedNode cachedNode)
		{
			if (cachedNode.DownVotes > - 1) DownVotes  = cachedNode.DownVotes;
			
			if (cachedNode.DownVotes > -1 && cachedNode.UpVotes > -1) Reputation = cachedNode.Reputation;
			
			if (cachedNode.UpVotes > - 1)	UpVotes   = cachedNode.UpVotes;
		}

		/// <summary>
		/// Date and time parts are zero-padded to two digits, so month 3 becomes "03" and the stamp
		/// reads year-month-day hour:minute:second. The flags are written as 1 or 0. Vote values
		/// are read through the lookup getters, so serializing can consult the cache.
		/// </summary>
		public string GenerateContentFromProperties()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("<wu createtime=\"" + CreateTime.Year + "-" + DataFormatter.PadString(CreateTime.Month.ToString(E2Client.CultureInfo), "0", 2) + "-" + DataFormatter.PadString(CreateTime.Day.ToString(E2Client.CultureInfo), "0", 2) + " " +
				DataFormatter.PadString(CreateTime.Hour.ToString(E2Client.CultureInfo), "0", 2) + ":" + DataFormatter.PadString(CreateTime.Minute.ToString(E2Client.CultureInfo), "0", 2) + ":" + DataFormatter.PadString(CreateTime.Second.ToString(E2Client.CultureInfo), "0", 2) + "\" marked=\"");

			if (this.IsMarkedForDestruction) sb.Append("1");
			else sb.Append("0");

			sb.Append("\" hidden=\"");
			
			if (this.IsCreatedHidden) sb.Append("1");
			else sb.Append("0");

			sb.Append("\" cools=\"" + this.Cools + "\" wrtype=\"" + this.WriteUpType + "\">" +
			                  "\r\n<rep up=\"" + this.UpVotes + "\" down=\"" + this.DownVotes + "\">" + this.Reputation + "</rep>\r\n");
			//<wu createtime="2006-03-18 17:46:58" marked="0" hidden="0" wrtype="clientdev">
			//<rep up="19" down="7">12</rep>
			sb.Append(this.WriteUp.GenerateContentFromProperties() +
						      "<parent>\r\n" + this.Parent.GenerateContentFromProperties() + "</parent>\r\n</wu>\r\n");
			
			return sb.ToString();
		}

		/// <summary>
		/// When reputation reads 0 but up minus down is not 0, for example 5 up and 2 down, all
		/// three values are reloaded from the database cache. The writeup link is labelled with the
		/// parent title, and the flags print as True or False.
		/// </summary>
		public string GetHtml()
		{
			CachedNode cachedNode;
			
			if (this.Reputation == 0 && (this.UpVotes - this.DownVotes) != 0)
			{
				cachedNode 	= this.client.Database.GetNodeFromCache(this.WriteUp.NodeId, false);
			
				this.Reputation 		= cachedNode.Reputation;
				this.UpVotes				= cachedNode.UpVotes;
				this.DownVotes			= cachedNode.DownVotes;
			}
			
			return "<tr>\r\n" + 
				"<td align=\"center\">(<a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.Parent.NodeId + "\">parent</a>)</td>\r\n" + 
				"<td align=\"center\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + this.WriteUp.NodeId + "\">" + HttpUtility.HtmlEncode(this.Parent.Title) + "</a></td>\r\n" + 
				"<td align=\"right\">" + HttpUtility.HtmlEncode(this.WriteUpType) + "</td>\r\n" + 
				"<td align=\"right\">" + this.Reputation + "</td>\r\n" + 
				"<td align=\"right\">" + this.UpVotes + "</td>\r\n" + 
				"<td align=\"right\">" + this.DownVotes + "</td>\r\n" + 
				"<td align=\"right\">" + this.Cools + "</td>\r\n" + 
				"<td align=\"right\">" + this.IsMarkedForDestruction + "</td>\r\n" +
				"<td align=\"right\">" + this.IsCreatedHidden + "</td>\r\n" +
				"</tr>\r\n";
		}
		
		/// <summary>
		/// Attributes are read before children; a missing createtime, cools or wrtype attribute
		/// throws on its Value. A rep child sets all three vote values. Each child of parent is
		/// loaded into the same Parent link, so a later child overwrites an earlier one. Unknown
		/// tags are logged and skipped.
		/// </summary>
		public void LoadFromXml(XmlNode xml)
		{
			if (xml == null) return;

			this.CreateTime = DataFormatter.ConvertToDateTime(xml.Attributes["createtime"].Value);
			
			this.IsMarkedForDestruction = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(xml.Attributes["marked"]));
			this.IsCreatedHidden = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(xml.Attributes["hidden"]));
			this.Cools = DataFormatter.ConvertToInt32(xml.Attributes["cools"].Value);
			
			this.WriteUpType = xml.Attributes["wrtype"].Value;

			foreach (XmlNode childNode in xml.ChildNodes)
			{
				if (DataFormatter.IsEqual(childNode.Name, "rep"))
				{
					this.UpVotes 	= DataFormatter.ConvertToInt32(childNode.Attributes["up"].Value);
					this.DownVotes 	= DataFormatter.ConvertToInt32(childNode.Attributes["down"].Value);
					this.Reputation 	= DataFormatter.ConvertToInt32(childNode.InnerText);
				}
				else if (DataFormatter.IsEqual(childNode.Name, "e2link")) 
					this.WriteUp.LoadFromXml(childNode);
				else if (DataFormatter.IsEqual(childNode.Name, "parent")) 
				{
					foreach (XmlNode linkNode in childNode.ChildNodes) 
						this.Parent.LoadFromXml(linkNode);
				}
				else 
					this.client.LogError("Invalid xml tag found in UserSearchTicker.wu <" + childNode.Name + ">", 0, "", new XmlException());
			}
		}
	}
}
