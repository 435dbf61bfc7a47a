using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace SiteServer
{
	/// <summary>The XML pages: nodes in the XML display, and the tickers. All computed from the state.</summary>
	public partial class Site
	{
		Random random = new Random();

		/// <summary>Escapes text for XML, writing anything outside ASCII as a numeric character reference.</summary>
		public static string X(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < (s ?? "").Length; i++)
			{
				char c = s[i];
				if (c == '&') b.Append("&amp;");
				else if (c == '<') b.Append("&lt;");
				else if (c == '>') b.Append("&gt;");
				else if (c == '"') b.Append("&quot;");
				else if (c < 32 && c != '\t' && c != '\n' && c != '\r') continue;
				else if (c < 127) b.Append(c);
				else if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
					b.Append("&#" + char.ConvertToUtf32(c, s[++i]) + ";");
				else if (char.IsSurrogate(c) || c == '\uFFFE' || c == '\uFFFF') continue;
				else b.Append("&#" + (int)c + ";");
			}
			return b.ToString();
		}

		static string El(string name, string text)
		{
			return "<" + name + ">" + X(text) + "</" + name + ">";
		}

		static string D(DateTime d)
		{
			return d.ToString(DateFormat, Inv);
		}

		static string Link(int id, string title)
		{
			return "<e2link node_id=\"" + id + "\">" + X(title) + "</e2link>";
		}

		string Link(SiteNode n)
		{
			return n == null ? Link(0, "") : Link(n.Id, TitleOf(n));
		}

		string Links(IEnumerable<int> ids)
		{
			StringBuilder b = new StringBuilder();
			foreach (int id in ids)
				if (Get(id) != null)
					b.Append(Link(Get(id)));
			return b.ToString();
		}

		static int TypeId(string type)
		{
			switch (type)
			{
				case "user": return 15;
				case "e2node": return 116;
				case "writeup": return 117;
				case "superdoc": return 14;
				case "usergroup": return 16;
				case "room": return 545;
				case "ticker": return 1252;
				case "document": return 3;
				default: return 1;
			}
		}

		/// <summary>Root element and the common children: type, title, author.</summary>
		string Head(SiteNode n, string type, string title)
		{
			SiteNode a = Get(n.Author);
			return "<node node_id=\"" + n.Id + "\" createtime=\"" + D(n.Created) + "\" type_nodetype=\"" + TypeId(type) + "\">"
				+ El("type", type) + El("title", title)
				+ "<author user_id=\"" + (a == null ? 0 : a.Id) + "\">" + X(a == null ? "" : a.Title) + "</author>";
		}

		public string Render(SiteNode n, Dictionary<string, string> q, SiteNode me)
		{
			switch (n.Type)
			{
				case "e2node": return E2Node(n, me);
				case "writeup": return Head(n, "writeup", TitleOf(n)) + Writeup(n, me) + "</node>";
				case "user": return User(n, q);
				case "superdoc": return n.Id == FindingsId ? Findings("") : Superdoc(n, n.Text);
				case "usergroup":
					return Head(n, "usergroup", n.Title) + El("description", n.Text) + "<weblog>" + Links(n.Weblog) + "</weblog>"
						+ "<usergroup>" + Links(n.Members) + "</usergroup></node>";
				case "room":
					return Head(n, "room", n.Title) + El("canenter", n.CanEnter.ToString()) + El("description", n.Text) + "</node>";
				case "ticker": return Ticker(n, q, me);
				default:
					return Head(n, n.Type, n.Title) + El("info", "Nodes of type " + n.Type + " have no XML display.") + "</node>";
			}
		}

		string E2Node(SiteNode n, SiteNode me)
		{
			StringBuilder b = new StringBuilder(Head(n, "e2node", n.Title));
			b.Append("<firmlinks>" + Links(n.Firm) + "</firmlinks>");
			foreach (SiteNode w in WriteupsIn(n.Id))
				b.Append(Writeup(w, me));
			b.Append("<softlinks>" + Links(n.Soft.OrderByDescending(s => s[1]).Select(s => s[0])) + "</softlinks>");
			b.Append("<nodelock></nodelock><sametitles>");
			foreach (SiteNode o in Nodes)
				if (o != n && o.Type != "writeup" && Same(o.Title, n.Title))
					b.Append("<sametitle type=\"" + X(o.Type) + "\">" + Link(o) + "</sametitle>");
			return b.Append("</sametitles></node>").ToString();
		}

		/// <summary>
		/// A writeup element. Reputation is shown only to its author and to users who voted on it,
		/// as the client takes a non-zero reputation to mean "already voted".
		/// </summary>
		string Writeup(SiteNode w, SiteNode me)
		{
			Vote v = me == null ? null : VoteOf(me.Id, w.Id);
			bool see = v != null || (me != null && me.Id == w.Author);
			SiteNode a = Get(w.Author);
			return "<writeup node_id=\"" + w.Id + "\" createtime=\"" + D(w.Created) + "\" type_nodetype=\"117\" marked=\"0\">"
				+ "<parent>" + Link(Get(w.Parent)) + "</parent>" + El("writeuptype", w.WrType)
				+ "<reputation up=\"" + (see ? w.Up : 0) + "\" down=\"" + (see ? w.Down : 0) + "\" cast=\"" + (v == null ? 0 : v.Cast) + "\">"
				+ (see ? w.Up - w.Down : 0) + "</reputation>"
				+ "<cools>" + Links(CoolersOf(w.Id)) + "</cools>" + El("title", TitleOf(w))
				+ "<author user_id=\"" + w.Author + "\">" + X(a == null ? "" : a.Title) + "</author>" + El("doctext", w.Text) + "</writeup>";
		}

		/// <summary>
		/// A user's node. Its bookmarks are listed only outside the client's display, which has no
		/// field for them; tests read them there.
		/// </summary>
		string User(SiteNode u, Dictionary<string, string> q)
		{
			return Head(u, "user", u.Title) + El("experience", u.Experience.ToString()) + El("level", Level(u).ToString())
				+ El("lasttime", D(u.LastSeen)) + El("numwriteups", WriteupsOf(u.Id).Count.ToString()) + El("doctext", u.Text)
				+ (q.ContainsKey("displaytype") ? "" : "<bookmarks>" + Links(u.Bookmarks) + "</bookmarks>") + "</node>";
		}

		string Superdoc(SiteNode n, string text)
		{
			return Head(n, "superdoc", n.Title) + El("superdoctext", text) + "</node>";
		}

		/// <summary>The answer for a title that is not there: a list of nodes whose titles hold its words.</summary>
		public string Findings(string title)
		{
			SiteNode f = Get(FindingsId) ?? new SiteNode { Type = "superdoc", Title = "Findings:", Created = DateTime.Now };
			List<SiteNode> found = Search(title, null);
			StringBuilder b = new StringBuilder();
			if (title.Trim() == "")
				b.Append("<p>Nothing found.</p>");
			else if (found.Count == 0)
				b.Append("<p>Nothing found for &quot;" + HttpUtility.HtmlEncode(title) + "&quot;.</p>");
			else
			{
				b.Append("<p>Nodes matching &quot;" + HttpUtility.HtmlEncode(title) + "&quot;:</p><ul>");
				foreach (SiteNode n in found)
					b.Append("<li>[" + HttpUtility.HtmlEncode(n.Title) + "] (" + n.Type + ")</li>");
				b.Append("</ul>");
			}
			return Superdoc(f, b.ToString());
		}

		// ---- tickers ----

		string Ticker(SiteNode n, Dictionary<string, string> q, SiteNode me)
		{
			switch (n.Title)
			{
				case "XML Interfaces Ticker": return Interfaces(n);
				case "Maintenance Nodes XML Ticker":
					return "<maintenance>" + Links(Nodes.Where(m => m.Maint).Select(m => m.Id)) + "</maintenance>";
				case "Universal Message XML Ticker": return Messages(q, me);
				case "Other Users XML Ticker II": return OtherUsers(q);
				case "Cool Nodes XML Ticker II": return CoolNodes(q);
				case "Editor Cools XML Ticker": return EditorCools(q);
				case "Client Version XML Ticker": return ClientVersions();
				case "Everything's Best Users XML Ticker": return BestUsers();
				case "Time Since XML Ticker": return TimeSince();
				case "E2 XML Search Interface": return SearchInterface(q);
				case "Personal Session XML Ticker": return Session(me);
				case "User Search XML Ticker II": return UserSearch(q, me);
				case "Scratch Pad XML Ticker": return Scratchpad(q, me);
				case "Raw Vars XML Ticker": return RawVars(me);
				case "Node Heaven XML Ticker": return NodeHeaven(q, me);
				case "New Writeups XML Ticker": return NewWriteups();
				case "Available Rooms XML Ticker":
					return "<availablerooms>" + Links(new[] { OutsideId }) + Links(OfType("room").Select(r => r.Id)) + "</availablerooms>";
				case "Random Nodes XML Ticker":
					return "<randomnodes>" + Links(OfType("e2node").OrderBy(e => random.Next()).Take(5).Select(e => e.Id)) + "</randomnodes>";
				default:
					return Head(n, "ticker", n.Title) + El("info", "This ticker has no XML display.") + "</node>";
			}
		}

		string Interfaces(SiteNode self)
		{
			StringBuilder b = new StringBuilder("<xmlcaps><this node_id=\"" + self.Id + "\">" + X(self.Title) + "</this>");
			foreach (SiteNode t in OfType("ticker"))
				if (t != self)
					b.Append("<xmlexport iface=\"" + X(t.Title.Split(' ')[0].ToLowerInvariant()) + "\" node_id=\"" + t.Id + "\">" + X(t.Title) + "</xmlexport>");
			return b.Append("</xmlcaps>").ToString();
		}

		/// <summary>Chatter of a room, or the private inbox for for_node=me; only messages after msglimit, oldest first.</summary>
		string Messages(Dictionary<string, string> q, SiteNode me)
		{
			string forNode = Arg(q, "for_node");
			int limit = Int(Arg(q, "msglimit"));
			bool inbox = Same(forNode, "me");
			int room = forNode == "" ? (me == null ? 0 : me.Room) : Int(forNode);
			List<Msg> list = Msgs.Where(m => m.Id > limit && (inbox ? me != null && m.To == me.Id : m.To == 0 && m.Room == room))
				.OrderBy(m => m.Id).ToList();
			StringBuilder b = new StringBuilder("<messages>");
			if (!inbox)
			{
				SiteNode r = Get(room, "room");
				b.Append("<room room_id=\"" + room + "\">" + X(r == null ? "outside" : r.Title) + "</room>" + El("topic", r == null ? Topic : r.Topic));
			}
			b.Append("<msglist>");
			foreach (Msg m in list.Skip(Math.Max(0, list.Count - 50)))
			{
				b.Append("<msg msg_id=\"" + m.Id + "\" msg_time=\"" + D(m.Time) + "\"><from>" + Link(Get(m.From)) + "</from>");
				if (m.Group != 0)
					b.Append("<grp type=\"usergroup\">" + Link(Get(m.Group)) + "</grp>");
				b.Append(El("txt", m.Text) + "</msg>");
			}
			return b.Append("</msglist></messages>").ToString();
		}

		/// <summary>Users who used their session in the last hour, with the room they are in.</summary>
		string OtherUsers(Dictionary<string, string> q)
		{
			int inRoom = Int(Arg(q, "in_room"));
			SiteNode edev = Find("edev", "usergroup");
			StringBuilder b = new StringBuilder("<otherusers>");
			foreach (SiteNode u in OfType("user").OrderByDescending(u => u.Experience))
			{
				if (u.LastActive < DateTime.Now.AddHours(-1) || u == Guest || (inRoom > 0 && u.Room != inRoom))
					continue;
				b.Append("<user e2god=\"" + (u.God ? 1 : 0) + "\" ce=\"" + (u.Editor ? 1 : 0) + "\" edev=\""
					+ (edev != null && edev.Members.Contains(u.Id) ? 1 : 0) + "\" xp=\"" + u.Experience + "\" borged=\"0\">" + Link(u));
				if (u.Room != 0)
					b.Append("<room>" + Link(Get(u.Room)) + "</room>");
				b.Append("</user>");
			}
			return b.Append("</otherusers>").ToString();
		}

		string CoolNodes(Dictionary<string, string> q)
		{
			IEnumerable<Cool> list = Cools;
			string by = Arg(q, "writtenby"), cooler = Arg(q, "cooledby");
			if (by != "")
			{
				SiteNode u = Find(by, "user");
				list = list.Where(c => u != null && Get(c.Writeup).Author == u.Id);
			}
			if (cooler != "")
			{
				SiteNode u = Find(cooler, "user");
				list = list.Where(c => u != null && c.User == u.Id);
			}
			switch (Arg(q, "sort"))
			{
				case "oldercool": list = list.OrderBy(c => c.Time); break;
				case "highestrep": list = list.OrderByDescending(c => Get(c.Writeup).Up - Get(c.Writeup).Down); break;
				case "lowestrep": list = list.OrderBy(c => Get(c.Writeup).Up - Get(c.Writeup).Down); break;
				default: list = list.Reverse().OrderByDescending(c => c.Time); break;
			}
			int limit = q.ContainsKey("limit") ? Int(Arg(q, "limit")) : 50;
			StringBuilder b = new StringBuilder("<coolwriteups>");
			foreach (Cool c in list.Skip(Int(Arg(q, "startat"))).Take(limit))
			{
				SiteNode w = Get(c.Writeup);
				b.Append("<cool><writeup>" + Link(w) + "</writeup><author>" + Link(Get(w.Author)) + "</author><cooledby>"
					+ Link(Get(c.User)) + "</cooledby></cool>");
			}
			return b.Append("</coolwriteups>").ToString();
		}

		string EditorCools(Dictionary<string, string> q)
		{
			int count = q.ContainsKey("count") ? Int(Arg(q, "count")) : 10;
			StringBuilder b = new StringBuilder("<editorcools>");
			foreach (EdCool e in Enumerable.Reverse(EdCools).Take(count))
			{
				SiteNode u = Get(e.User);
				b.Append("<edselection><endorsed node_id=\"" + e.User + "\">" + X(u == null ? "" : u.Title) + "</endorsed>"
					+ Link(Get(e.Node)) + "</edselection>");
			}
			return b.Append("</editorcools>").ToString();
		}

		string ClientVersions()
		{
			StringBuilder b = new StringBuilder("<clientregistry>");
			foreach (ClientEntry c in Clients)
			{
				SiteNode m = Get(c.Maintainer);
				b.Append("<client client_id=\"" + X(c.Id) + "\" client_class=\"" + X(c.Class) + "\">" + El("version", c.Version)
					+ El("homepage", c.Homepage) + El("download", c.Download)
					+ "<maintainer node_id=\"" + c.Maintainer + "\">" + X(m == null ? "" : m.Title) + "</maintainer></client>");
			}
			return b.Append("</clientregistry>").ToString();
		}

		string BestUsers()
		{
			StringBuilder b = new StringBuilder("<bestusers>");
			foreach (SiteNode u in OfType("user").Where(u => u != Guest).OrderByDescending(u => u.Experience))
				b.Append("<bestuser>" + El("experience", u.Experience.ToString()) + El("writeups", WriteupsOf(u.Id).Count.ToString())
					+ El("level", Level(u).ToString()) + Link(u) + "</bestuser>");
			return b.Append("</bestusers>").ToString();
		}

		string TimeSince()
		{
			StringBuilder b = new StringBuilder("<timesince>" + El("now", D(DateTime.Now)));
			foreach (SiteNode u in OfType("user").Where(u => u != Guest))
				b.Append("<user>" + Link(u) + El("lasttime", D(u.LastSeen)) + "</user>");
			return b.Append("</timesince>").ToString();
		}

		string SearchInterface(Dictionary<string, string> q)
		{
			string keywords = Arg(q, "keywords");
			string type = Arg(q, "typerestrict") == "" ? "e2node" : Arg(q, "typerestrict");
			return "<searchinterface><searchinfo>" + El("keywords", keywords) + "<search_nodetype node_id=\"" + TypeId(type) + "\">"
				+ X(type) + "</search_nodetype></searchinfo><searchresults>" + Links(Search(keywords, type).Select(n => n.Id))
				+ "</searchresults></searchinterface>";
		}

		/// <summary>The logged-on user's session; without a session, the guest user's with nothing left to spend.</summary>
		string Session(SiteNode me)
		{
			SiteNode u = me ?? Guest ?? new SiteNode { Type = "user", Title = "Guest User" };
			int secs = (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
			int[] next = NextLevel(u);
			SiteNode room = Get(u.Room, "room");
			return "<e2session><currentuser user_id=\"" + u.Id + "\">" + X(u.Title) + "</currentuser>"
				+ "<servertime time=\"" + secs + "\">" + D(DateTime.Now) + "</servertime><borgstatus value=\"0\"></borgstatus>"
				+ "<in_room>" + (room == null ? Link(0, "outside") : Link(room)) + "</in_room>"
				+ El("cools", (me == null ? 0 : u.CoolsLeft).ToString()) + El("votesleft", (me == null ? 0 : u.VotesLeft).ToString())
				+ El("karma", "0") + El("experience", u.Experience.ToString()) + El("numwriteups", WriteupsOf(u.Id).Count.ToString())
				+ "<forbiddance></forbiddance><xpinfo><nextlevel experience=\"" + next[0] + "\" writeups=\"" + next[1] + "\">"
				+ next[2] + "</nextlevel></xpinfo></e2session>";
		}

		string UserSearch(Dictionary<string, string> q, SiteNode me)
		{
			string name = Arg(q, "searchuser");
			SiteNode u = name == "" ? me ?? Guest : Find(name, "user");
			List<SiteNode> wus = u == null ? new List<SiteNode>() : WriteupsOf(u.Id);
			IEnumerable<SiteNode> list = Arg(q, "sort") == "rep"
				? wus.OrderByDescending(w => w.Up - w.Down) : wus.OrderByDescending(w => w.Created);
			list = list.Skip(Int(Arg(q, "startat")));
			if (!q.ContainsKey("nolimit"))
				list = list.Take(q.ContainsKey("count") ? Int(Arg(q, "count")) : 50);
			StringBuilder b = new StringBuilder("<usersearch user=\"" + X(u == null ? name : u.Title) + "\" writeupCount=\"" + wus.Count + "\">");
			foreach (SiteNode w in list)
			{
				bool see = me != null && (me.Id == w.Author || VoteOf(me.Id, w.Id) != null);
				b.Append("<wu createtime=\"" + D(w.Created) + "\" marked=\"0\" hidden=\"0\" cools=\"" + CoolersOf(w.Id).Count
					+ "\" wrtype=\"" + X(w.WrType) + "\"><rep up=\"" + (see ? w.Up : 0) + "\" down=\"" + (see ? w.Down : 0) + "\">"
					+ (see ? w.Up - w.Down : 0) + "</rep>" + Link(w) + "<parent>" + Link(Get(w.Parent)) + "</parent></wu>");
			}
			return b.Append("</usersearch>").ToString();
		}

		string Scratchpad(Dictionary<string, string> q, SiteNode me)
		{
			if (me == null)
				return "<scratchpad></scratchpad>";
			if (q.ContainsKey("scratch"))
				me.Scratch = Arg(q, "scratch");
			return "<scratchpad><scratchtxt user=\"" + X(me.Title) + "\" public=\"" + (me.ScratchPublic ? "true" : "false") + "\">"
				+ X(me.Scratch) + "</scratchtxt></scratchpad>";
		}

		string RawVars(SiteNode me)
		{
			StringBuilder b = new StringBuilder("<vars>");
			HashSet<string> seen = new HashSet<string>();
			if (me != null)
				foreach (KeyValuePair<string, string> kv in me.Vars)
					if (seen.Add(kv.Key))
						b.Append("<key name=\"" + X(kv.Key) + "\">" + X(kv.Value) + "</key>");
			return b.Append("</vars>").ToString();
		}

		string NodeHeaven(Dictionary<string, string> q, SiteNode me)
		{
			int visit = Int(Arg(q, "visitnode_id"));
			StringBuilder b = new StringBuilder("<nodeheaven>");
			foreach (Angel a in Angels.Where(a => me != null && a.User == me.Id))
				b.Append("<nodeangel node_id=\"" + a.Id + "\" title=\"" + X(a.Title) + "\" reputation=\"" + a.Rep + "\" createtime=\""
					+ D(a.Created) + "\">" + (a.Id == visit ? X(a.Text) : "") + "</nodeangel>");
			return b.Append("</nodeheaven>").ToString();
		}

		string NewWriteups()
		{
			StringBuilder b = new StringBuilder("<newwriteups>");
			foreach (SiteNode w in OfType("writeup").OrderByDescending(w => w.Id).Take(15))
				b.Append("<wu wrtype=\"" + X(w.WrType) + "\">" + Link(w) + "<author>" + Link(Get(w.Author)) + "</author><parent>"
					+ Link(Get(w.Parent)) + "</parent></wu>");
			return b.Append("</newwriteups>").ToString();
		}
	}
}
