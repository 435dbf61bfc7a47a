using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SiteServer
{
	/// <summary>
	/// One node of the site. A single class holds the fields of every type; each type uses its own part.
	/// </summary>
	public class SiteNode
	{
		public int Id;
		public string Type;
		public string Title = "";
		public int Author;
		public DateTime Created;
		public string Text = "";          // doctext, homenode, superdoctext, description or info
		public bool Maint;

		// writeup
		public int Parent;
		public string WrType = "";
		public int Up, Down;

		// user
		public string Password;
		public int Experience, VotesLeft, CoolsLeft, Room;
		public DateTime LastSeen, LastActive;
		public bool God, Editor;
		public string Scratch = "";
		public bool ScratchPublic;
		public List<KeyValuePair<string, string>> Vars = new List<KeyValuePair<string, string>>();
		public List<int> Bookmarks = new List<int>();

		// e2node: firm links and soft links (target id, hits); usergroup: members and weblog
		public List<int> Firm = new List<int>();
		public List<int[]> Soft = new List<int[]>();
		public List<int> Members = new List<int>();
		public List<int> Weblog = new List<int>();

		// room
		public int CanEnter;
		public string Topic = "";
	}

	public class Vote { public int User, Writeup, Cast; }
	public class Cool { public int User, Writeup; public DateTime Time; }
	public class Msg { public int Id, From, Room, To, Group; public DateTime Time; public string Text; }
	public class Angel { public int Id, User, Rep; public string Title, Text; public DateTime Created; }
	public class EdCool { public int User, Node; }
	public class ClientEntry { public string Id, Class, Version, Homepage, Download; public int Maintainer; }

	/// <summary>
	/// The whole state of the site, loaded from the data file, and the operations that change it.
	/// Callers lock the instance around each request.
	/// </summary>
	public partial class Site
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public List<SiteNode> Nodes = new List<SiteNode>();
		Dictionary<int, SiteNode> byId = new Dictionary<int, SiteNode>();
		public List<Vote> Votes = new List<Vote>();
		public List<Cool> Cools = new List<Cool>();
		public List<Msg> Msgs = new List<Msg>();
		public List<Angel> Angels = new List<Angel>();
		public List<EdCool> EdCools = new List<EdCool>();
		public List<ClientEntry> Clients = new List<ClientEntry>();
		public string Topic = "";
		public int OutsideId, FindingsId;
		public string DataDir;
		int nextId = 1;
		int nextMsg = 1;

		public static readonly string[] WrTypeNames = { "idea", "person", "thing", "place", "definition", "essay", "event",
			"fiction", "log", "personal", "poetry", "recipe", "review", "lede" };
		public static readonly int[] WrTypeIds = { 251, 249, 250, 252, 177599, 1873013, 1882121,
			1871558, 1871573, 1721675, 1871559, 1871705, 1871572, 1795854 };

		// Experience and writeups needed for levels 1, 2, 3...
		static readonly int[] LevelXp = { 0, 100, 500, 1500, 3000, 6000 };
		static readonly int[] LevelWu = { 0, 1, 2, 10, 25, 50 };

		public static Site Load(string path)
		{
			Site s = new Site();
			s.DataDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			XmlElement root = doc.DocumentElement;
			s.Topic = root.GetAttribute("topic");
			s.OutsideId = Int(root.GetAttribute("outside"));
			s.FindingsId = Int(root.GetAttribute("findings"));
			foreach (XmlNode xn in root.ChildNodes)
			{
				XmlElement x = xn as XmlElement;
				if (x == null)
					continue;
				switch (x.Name)
				{
					case "vote":
						s.Votes.Add(new Vote { User = Int(x.GetAttribute("user")), Writeup = Int(x.GetAttribute("writeup")), Cast = Int(x.GetAttribute("cast")) });
						break;
					case "cool":
						s.Cools.Add(new Cool { User = Int(x.GetAttribute("user")), Writeup = Int(x.GetAttribute("writeup")), Time = Date(x.GetAttribute("time")) });
						break;
					case "edcool":
						s.EdCools.Add(new EdCool { User = Int(x.GetAttribute("user")), Node = Int(x.GetAttribute("node")) });
						break;
					case "msg":
						Msg m = new Msg { Id = Int(x.GetAttribute("id")), From = Int(x.GetAttribute("from")), Room = Int(x.GetAttribute("room")),
							To = Int(x.GetAttribute("to")), Group = Int(x.GetAttribute("group")), Time = Date(x.GetAttribute("time")), Text = x.InnerText };
						s.Msgs.Add(m);
						s.nextMsg = Math.Max(s.nextMsg, m.Id + 1);
						break;
					case "angel":
						s.Angels.Add(new Angel { Id = Int(x.GetAttribute("id")), User = Int(x.GetAttribute("user")), Title = x.GetAttribute("title"),
							Rep = Int(x.GetAttribute("rep")), Created = Date(x.GetAttribute("created")), Text = x.InnerText });
						break;
					case "client":
						s.Clients.Add(new ClientEntry { Id = x.GetAttribute("id"), Class = x.GetAttribute("class"), Version = x.GetAttribute("version"),
							Homepage = x.GetAttribute("homepage"), Download = x.GetAttribute("download"), Maintainer = Int(x.GetAttribute("maintainer")) });
						break;
					default:
						s.Add(LoadNode(x));
						break;
				}
			}
			return s;
		}

		static SiteNode LoadNode(XmlElement x)
		{
			SiteNode n = new SiteNode();
			n.Type = x.Name;
			n.Id = Int(x.GetAttribute("id"));
			n.Title = x.GetAttribute("title");
			n.Author = Int(x.GetAttribute("author"));
			n.Created = Date(x.GetAttribute("created"));
			n.Maint = x.GetAttribute("maint") == "1";
			n.Parent = Int(x.GetAttribute("parent"));
			n.WrType = x.GetAttribute("wrtype");
			n.Up = Int(x.GetAttribute("up"));
			n.Down = Int(x.GetAttribute("down"));
			n.CanEnter = Int(x.GetAttribute("canenter"));
			n.Topic = x.GetAttribute("topic");
			if (n.Type == "user")
			{
				n.Author = n.Id;
				n.Password = x.GetAttribute("password");
				n.Experience = Int(x.GetAttribute("experience"));
				n.LastSeen = Date(x.GetAttribute("lastseen"));
				n.VotesLeft = Int(x.GetAttribute("votes"));
				n.CoolsLeft = Int(x.GetAttribute("cools"));
				n.God = x.GetAttribute("god") == "1";
				n.Editor = x.GetAttribute("editor") == "1";
			}
			if (n.Type == "writeup")
				n.Text = x.InnerText;
			foreach (XmlNode cn in x.ChildNodes)
			{
				XmlElement c = cn as XmlElement;
				if (c == null)
					continue;
				int node = Int(c.GetAttribute("node"));
				switch (c.Name)
				{
					case "text": n.Text = c.InnerText; break;
					case "scratch": n.Scratch = c.InnerText; n.ScratchPublic = c.GetAttribute("public") == "true"; break;
					case "var": n.Vars.Add(new KeyValuePair<string, string>(c.GetAttribute("name"), c.InnerText)); break;
					case "bookmark": n.Bookmarks.Add(node); break;
					case "firmlink": n.Firm.Add(node); break;
					case "softlink": n.Soft.Add(new int[] { node, Int(c.GetAttribute("hits")) }); break;
					case "member": n.Members.Add(node); break;
					case "weblog": n.Weblog.Add(node); break;
				}
			}
			return n;
		}

		public void Add(SiteNode n)
		{
			if (n.Id <= 0)
				n.Id = nextId;
			Nodes.Add(n);
			byId[n.Id] = n;
			nextId = Math.Max(nextId, n.Id + 1);
		}

		public static int Int(string s)
		{
			int i;
			return int.TryParse(s, NumberStyles.Integer, Inv, out i) ? i : 0;
		}

		public static DateTime Date(string s)
		{
			DateTime d;
			return DateTime.TryParseExact(s, DateFormat, Inv, DateTimeStyles.None, out d) ? d : DateTime.Now;
		}

		// ---- lookups ----

		public SiteNode Get(int id)
		{
			SiteNode n;
			return byId.TryGetValue(id, out n) ? n : null;
		}

		public SiteNode Get(int id, string type)
		{
			SiteNode n = Get(id);
			return n != null && n.Type == type ? n : null;
		}

		/// <summary>Title of a node as the site shows it; a writeup is "Parent (type)".</summary>
		public string TitleOf(SiteNode n)
		{
			if (n.Type != "writeup")
				return n.Title;
			SiteNode p = Get(n.Parent);
			return (p == null ? "" : p.Title) + " (" + n.WrType + ")";
		}

		/// <summary>First node whose title matches, case-insensitively, of the given type when there is one.</summary>
		public SiteNode Find(string title, string type)
		{
			if (title == null)
				return null;
			title = title.Trim();
			foreach (SiteNode n in Nodes)
				if ((string.IsNullOrEmpty(type) || Same(n.Type, type)) && Same(TitleOf(n), title))
					return n;
			return null;
		}

		public static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public List<SiteNode> OfType(string type)
		{
			return Nodes.FindAll(n => n.Type == type);
		}

		public List<SiteNode> WriteupsOf(int userId)
		{
			return Nodes.FindAll(n => n.Type == "writeup" && n.Author == userId);
		}

		public List<SiteNode> WriteupsIn(int parentId)
		{
			return Nodes.FindAll(n => n.Type == "writeup" && n.Parent == parentId);
		}

		/// <summary>Nodes whose titles contain every word, case-insensitively (no writeups, tickers or the findings page).</summary>
		public List<SiteNode> Search(string words, string type)
		{
			List<string> parts = new List<string>();
			foreach (string w in (words ?? "").Replace("*", " ").Split(' '))
				if (w.Trim().Length > 0)
					parts.Add(w.Trim().ToLowerInvariant());
			List<SiteNode> found = new List<SiteNode>();
			if (parts.Count == 0)
				return found;
			foreach (SiteNode n in Nodes)
			{
				if (n.Type == "writeup" || n.Type == "ticker" || n.Id == FindingsId)
					continue;
				if (!string.IsNullOrEmpty(type) && !Same(n.Type, type))
					continue;
				string t = n.Title.ToLowerInvariant();
				if (parts.TrueForAll(p => t.Contains(p)))
					found.Add(n);
			}
			return found;
		}

		public Vote VoteOf(int user, int writeup)
		{
			return Votes.Find(v => v.User == user && v.Writeup == writeup);
		}

		public List<int> CoolersOf(int writeup)
		{
			return Cools.FindAll(c => c.Writeup == writeup).ConvertAll(c => c.User);
		}

		public int Level(SiteNode user)
		{
			int wus = WriteupsOf(user.Id).Count;
			int level = 1;
			for (int i = 1; i < LevelXp.Length; i++)
				if (user.Experience >= LevelXp[i] && wus >= LevelWu[i])
					level = i + 1;
			return level;
		}

		/// <summary>Experience and writeups needed for the next level, or the last level's when at the top.</summary>
		public int[] NextLevel(SiteNode user)
		{
			int i = Math.Min(Level(user), LevelXp.Length - 1);
			return new int[] { LevelXp[i], LevelWu[i], i + 1 };
		}

		public static string WrTypeName(string value)
		{
			int id = Int(value);
			for (int i = 0; i < WrTypeIds.Length; i++)
				if (WrTypeIds[i] == id || Same(WrTypeNames[i], (value ?? "").Trim()))
					return WrTypeNames[i];
			return null;
		}

		// ---- sessions ----

		/// <summary>The cookie value of a user: the id and a hash of the id and password.</summary>
		public static string CookieFor(SiteNode user)
		{
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("stand-in:" + user.Id + ":" + user.Password));
			StringBuilder b = new StringBuilder(user.Id + "x");
			for (int i = 0; i < 8; i++)
				b.Append(hash[i].ToString("x2"));
			return b.ToString();
		}

		public SiteNode UserFromCookie(string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOf('x') < 0)
				return null;
			SiteNode u = Get(Int(value.Substring(0, value.IndexOf('x'))), "user");
			return u != null && CookieFor(u) == value ? u : null;
		}

		public SiteNode Guest
		{
			get { return Find("Guest User", "user"); }
		}

		public void NewMsg(int from, int room, int to, int group, string text)
		{
			Msgs.Add(new Msg { Id = nextMsg++, From = from, Room = room, To = to, Group = group, Time = DateTime.Now, Text = text });
		}
	}
}
