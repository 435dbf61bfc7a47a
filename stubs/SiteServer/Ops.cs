using System;
using System.Collections.Generic;
using System.Text;

namespace SiteServer
{
	/// <summary>The answer to one request.</summary>
	public class Reply
	{
		public int Status = 200;
		public string Body = "";
		public string Cookie;
	}

	/// <summary>Request handling: who is asking, the ops that change the state, and which page answers.</summary>
	public partial class Site
	{
		public static string Arg(Dictionary<string, string> q, string key)
		{
			string v;
			return q.TryGetValue(key, out v) ? v ?? "" : "";
		}

		public Reply Handle(Dictionary<string, string> q, string cookie)
		{
			SiteNode me = UserFromCookie(cookie);
			if (me != null)
				me.LastActive = me.LastSeen = DateTime.Now;
			string op = Arg(q, "op").ToLowerInvariant();
			if (op == "login")
				return Login(q);

			List<string> results = new List<string>();
			SiteNode show = null;
			if (me != null)
				show = Apply(q, op, me, results);
			else if (op != "")
				results.Add("You must log in first.");

			string title = Arg(q, "node");
			if (show == null && (q.ContainsKey("node_id") || title != ""))
			{
				show = Target(q);
				if (show == null)
					return new Reply { Body = Findings(q.ContainsKey("node_id") ? "" : title) };
			}
			if (show == null)
			{
				StringBuilder b = new StringBuilder("<opresult op=\"" + X(op) + "\">");
				foreach (string r in results)
					b.Append(El("result", r));
				return new Reply { Body = b.Append("</opresult>").ToString() };
			}
			// Visiting an enterable room puts the user in it.
			if (me != null && show.Type == "room" && show.CanEnter == 1)
				me.Room = show.Id;
			return new Reply { Body = Render(show, q, me) };
		}

		/// <summary>The node the request names by node_id or by title (and type).</summary>
		SiteNode Target(Dictionary<string, string> q)
		{
			string id = Arg(q, "node_id");
			if (id != "")
				return Get(Int(id));
			string title = Arg(q, "node");
			int at = title.IndexOf("node_id=");
			if (title.StartsWith("http", StringComparison.OrdinalIgnoreCase) && at > 0)
				return Get(Int(title.Substring(at + 8)));
			return Find(title, Arg(q, "type"));
		}

		Reply Login(Dictionary<string, string> q)
		{
			SiteNode u = Find(Arg(q, "user"), "user");
			Reply r = new Reply();
			if (u != null && u != Guest && u.Password == Arg(q, "passwd"))
			{
				r.Cookie = CookieFor(u);
				u.LastActive = u.LastSeen = DateTime.Now;
				r.Body = "<login user=\"" + X(u.Title) + "\" user_id=\"" + u.Id + "\">ok</login>";
			}
			else
				r.Body = "<login user=\"" + X(Arg(q, "user")) + "\">" + (u == Guest && u != null ? "guest" : "failed") + "</login>";
			return r;
		}

		/// <summary>Runs the write ops of a request. Returns a node made by the op, if any, to answer with.</summary>
		SiteNode Apply(Dictionary<string, string> q, string op, SiteNode me, List<string> results)
		{
			switch (op)
			{
				case "message":
					results.Add(Message(me, Arg(q, "message")));
					return null;
				case "vote":
					foreach (KeyValuePair<string, string> kv in q)
						if (kv.Key.StartsWith("vote__"))
							results.Add(CastVote(me, Int(kv.Key.Substring(6)), Int(kv.Value)));
						else if (kv.Key.StartsWith("msgwuauthor_") && kv.Value.Trim() != "")
						{
							SiteNode w = Get(Int(kv.Key.Substring(12)), "writeup");
							if (w != null)
								results.Add(SendPrivate(me, Get(w.Author), kv.Value.Trim()));
						}
					return null;
				case "cool":
					results.Add(GiveCool(me, Int(Arg(q, "cool_id") != "" ? Arg(q, "cool_id") : Arg(q, "node_id"))));
					return null;
				case "bookmark":
					SiteNode n = Get(Int(Arg(q, "node_id")));
					if (n != null && !me.Bookmarks.Contains(n.Id))
						me.Bookmarks.Add(n.Id);
					results.Add(n == null ? "No such node." : "Bookmarked " + TitleOf(n) + ".");
					return null;
				case "new":
					return CreateNode(q, me, results);
				case "":
					break;
				default:
					results.Add("Unknown op.");
					return null;
			}

			// Requests without an op: writeup submit and update, room change, messages to authors, and soft links
			// (a visit of an e2node by title from the e2node in lastnode_id).
			SiteNode made = null;
			if (q.ContainsKey("writeup_doctext") && q.ContainsKey("writeup_parent_e2node"))
			{
				if (q.ContainsKey("node_id"))
					results.Add(UpdateWriteup(me, Get(Int(Arg(q, "node_id")), "writeup"), q));
				else
					made = CreateWriteup(me, Int(Arg(q, "writeup_parent_e2node")), Arg(q, "writeuptype"), Arg(q, "writeup_doctext"), results);
			}
			if (q.ContainsKey("changeroom"))
			{
				int r = Int(Arg(q, "changeroom"));
				SiteNode room = Get(r, "room");
				if (r == 0 || r == OutsideId)
					me.Room = 0;
				else if (room != null && room.CanEnter == 1)
					me.Room = r;
				results.Add(me.Room == 0 ? "You are outside." : "You are in " + Get(me.Room).Title + ".");
			}
			foreach (KeyValuePair<string, string> kv in q)
			{
				if (!kv.Key.StartsWith("msguser_") || kv.Value.Trim() == "")
					continue;
				string id = kv.Key.Substring(8);
				results.Add(SendPrivate(me, Get(Int(id)), kv.Value.Trim()));
				if (Arg(q, "ccmsguser_" + id) == "1" && Int(id) != me.Id)
					NewMsg(me.Id, 0, me.Id, 0, kv.Value.Trim());
			}
			SiteNode from = Get(Int(Arg(q, "lastnode_id")), "e2node");
			SiteNode to = Find(Arg(q, "node"), "e2node");
			if (from != null && to != null && to != from)
			{
				int[] link = from.Soft.Find(s => s[0] == to.Id);
				if (link == null)
					from.Soft.Add(new int[] { to.Id, 1 });
				else
					link[1]++;
			}
			return made;
		}

		string Message(SiteNode me, string text)
		{
			text = text.Trim();
			if (text == "")
				return "Nothing to say.";
			string lower = text.ToLowerInvariant();
			if (!lower.StartsWith("/msg ") && !lower.StartsWith("/tell "))
			{
				NewMsg(me.Id, me.Room, 0, 0, text);
				return "Said.";
			}
			string rest = text.Substring(text.IndexOf(' ') + 1).TrimStart();
			int space = rest.IndexOf(' ');
			if (space < 0)
				return "Nothing to send.";
			string name = rest.Substring(0, space).Replace('_', ' ');
			return SendPrivate(me, Find(name, "user") ?? Find(name, "usergroup"), rest.Substring(space + 1).Trim());
		}

		/// <summary>A private message to a user, or to each member of a usergroup.</summary>
		string SendPrivate(SiteNode me, SiteNode to, string text)
		{
			if (to == null || (to.Type != "user" && to.Type != "usergroup"))
				return "No such user.";
			if (to.Type == "usergroup")
				foreach (int member in to.Members)
					NewMsg(me.Id, 0, member, to.Id, text);
			else
				NewMsg(me.Id, 0, to.Id, 0, text);
			return "Sent to " + to.Title + ".";
		}

		string CastVote(SiteNode me, int id, int cast)
		{
			SiteNode w = Get(id, "writeup");
			if (w == null)
				return "No such writeup.";
			if (w.Author == me.Id)
				return "You cannot vote on your own writeup.";
			if (VoteOf(me.Id, id) != null)
				return "You have already voted on this writeup.";
			if (me.VotesLeft <= 0)
				return "You have no votes left.";
			SiteNode author = Get(w.Author);
			if (cast > 0)
			{
				w.Up++;
				if (author != null)
					author.Experience++;
			}
			else
				w.Down++;
			Votes.Add(new Vote { User = me.Id, Writeup = id, Cast = cast > 0 ? 1 : -1 });
			me.VotesLeft--;
			return "Voted.";
		}

		string GiveCool(SiteNode me, int id)
		{
			SiteNode w = Get(id, "writeup");
			if (w == null)
				return "No such writeup.";
			if (w.Author == me.Id)
				return "You cannot C! your own writeup.";
			if (Cools.Exists(c => c.User == me.Id && c.Writeup == id))
				return "You have already C!ed this writeup.";
			if (me.CoolsLeft <= 0)
				return "You have no C!s left.";
			Cools.Add(new Cool { User = me.Id, Writeup = id, Time = DateTime.Now });
			me.CoolsLeft--;
			SiteNode author = Get(w.Author);
			if (author != null)
				author.Experience += 20;
			return "C!ed.";
		}

		SiteNode CreateNode(Dictionary<string, string> q, SiteNode me, List<string> results)
		{
			string type = Arg(q, "type").Trim().ToLowerInvariant();
			string title = Arg(q, "node").Trim();
			if (type == "writeup")
			{
				int parent = Int(Arg(q, "writeup_parent_e2node"));
				if (parent == 0 && title.StartsWith("new writeup,"))
					parent = Int(title.Substring(12).Trim());
				return CreateWriteup(me, parent, Arg(q, "writeuptype"), Arg(q, "writeup_doctext"), results);
			}
			if (title == "" || type == "" || type == "user" || type == "ticker")
			{
				results.Add("Cannot create that.");
				return null;
			}
			SiteNode n = Find(title, type);
			if (n != null)
				return n;
			n = new SiteNode { Type = type, Title = title, Author = me.Id, Created = DateTime.Now, CanEnter = 1 };
			Add(n);
			return n;
		}

		/// <summary>A new writeup by the user in an e2node; a user who already has one there gets it updated.</summary>
		SiteNode CreateWriteup(SiteNode me, int parentId, string wrtype, string doctext, List<string> results)
		{
			SiteNode parent = Get(parentId, "e2node");
			if (parent == null)
			{
				results.Add("No such e2node.");
				return null;
			}
			string type = WrTypeName(wrtype) ?? "thing";
			SiteNode w = WriteupsIn(parentId).Find(x => x.Author == me.Id);
			if (w == null)
			{
				w = new SiteNode { Type = "writeup", Parent = parentId, Author = me.Id, Created = DateTime.Now };
				Add(w);
			}
			w.WrType = type;
			w.Text = doctext;
			return w;
		}

		string UpdateWriteup(SiteNode me, SiteNode w, Dictionary<string, string> q)
		{
			if (w == null || w.Author != me.Id)
				return "You can only update your own writeups.";
			w.Text = Arg(q, "writeup_doctext");
			string type = WrTypeName(Arg(q, "writeup_wrtype_writeuptype")) ?? WrTypeName(Arg(q, "writeuptype"));
			if (type != null)
				w.WrType = type;
			return "Updated.";
		}
	}
}
