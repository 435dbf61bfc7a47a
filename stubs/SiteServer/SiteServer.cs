// SiteServer: a stand-in for the community writing site, for local runs and tests of the client.
// It answers the client's requests (nodes in the XML display, the XML tickers, the write ops and the
// node-statistics upload) from a small state read at start from a data file (site-data.xml) and changed
// by the ops in memory. It listens on 127.0.0.1 only and also works as the client's HTTP proxy, taking
// absolute-URI request lines for any host.
//
// Usage: SiteServer.exe <port> <datafile>

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace SiteServer
{
	public static class Program
	{
		static Site site;

		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SiteServer.exe <port> <datafile>");
				return 2;
			}
			int port = int.Parse(args[0]);
			site = Site.Load(args[1]);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.Out.WriteLine("listening on 127.0.0.1:" + port);
			Console.Out.Flush();
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(Serve, client);
			}
		}

		static void Serve(object state)
		{
			using (TcpClient client = (TcpClient)state)
			{
				try
				{
					client.ReceiveTimeout = 30000;
					NetworkStream stream = client.GetStream();
					Reply reply = Process(stream);
					Write(stream, reply);
					client.Client.Shutdown(SocketShutdown.Send);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("request failed: " + ex.Message);
				}
			}
		}

		/// <summary>Reads one request and answers it.</summary>
		static Reply Process(NetworkStream stream)
		{
			string head = ReadHead(stream);
			string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] first = lines[0].Split(' ');
			if (first.Length < 2)
				return new Reply { Status = 400, Body = "<error>bad request</error>" };
			string method = first[0].ToUpperInvariant();
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0)
					headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}

			// An absolute URI (the stand-in used as a proxy) is reduced to its path and query.
			string target = first[1];
			int scheme = target.IndexOf("://");
			if (scheme >= 0)
			{
				int slash = target.IndexOf('/', scheme + 3);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int mark = target.IndexOf('?');
			string path = mark < 0 ? target : target.Substring(0, mark);
			Dictionary<string, string> query = ParseQuery(mark < 0 ? "" : target.Substring(mark + 1));

			byte[] body = new byte[0];
			string length;
			if (headers.TryGetValue("Content-Length", out length))
			{
				string expect;
				if (headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant().Contains("100-continue"))
				{
					byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
					stream.Write(cont, 0, cont.Length);
				}
				body = ReadBody(stream, int.Parse(length));
			}
			string type;
			headers.TryGetValue("Content-Type", out type);
			type = type ?? "";

			if (method == "POST" && path.EndsWith("/receive.aspx", StringComparison.OrdinalIgnoreCase))
				return Upload(body, type);
			if (method != "GET" && method != "POST")
				return new Reply { Status = 405, Body = "<error>method not allowed</error>" };
			if (method == "POST" && type.StartsWith("application/x-www-form-urlencoded"))
				foreach (KeyValuePair<string, string> kv in ParseQuery(Encoding.ASCII.GetString(body)))
					if (!query.ContainsKey(kv.Key))
						query[kv.Key] = kv.Value;

			string cookie;
			headers.TryGetValue("Cookie", out cookie);
			lock (site)
				return site.Handle(query, CookieValue(cookie, "userpass"));
		}

		static string ReadHead(Stream stream)
		{
			StringBuilder b = new StringBuilder();
			while (b.Length < 4 || b[b.Length - 1] != '\n' || b[b.Length - 3] != '\n')
			{
				int c = stream.ReadByte();
				if (c < 0)
					break;
				b.Append((char)c);
			}
			return b.ToString().TrimEnd();
		}

		static byte[] ReadBody(Stream stream, int length)
		{
			byte[] body = new byte[length];
			int read = 0;
			while (read < length)
			{
				int n = stream.Read(body, read, length - read);
				if (n <= 0)
					break;
				read += n;
			}
			return body;
		}

		/// <summary>Splits a query on & and =, decodes + and %XX, and reads the key "amp;X" as X. The first value of a key wins.</summary>
		public static Dictionary<string, string> ParseQuery(string query)
		{
			Dictionary<string, string> q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string key = HttpUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq), Encoding.UTF8);
				string value = eq < 0 ? "" : HttpUtility.UrlDecode(pair.Substring(eq + 1), Encoding.UTF8);
				if (key.StartsWith("amp;"))
					key = key.Substring(4);
				if (key.Length > 0 && !q.ContainsKey(key))
					q[key] = value;
			}
			return q;
		}

		static string CookieValue(string header, string name)
		{
			if (header == null)
				return null;
			foreach (string part in header.Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim() == name)
					return part.Substring(eq + 1).Trim();
			}
			return null;
		}

		/// <summary>Stores the file of a multipart upload (or the whole body) as received-N.xml beside the data file.</summary>
		static Reply Upload(byte[] body, string type)
		{
			byte[] data = body;
			int b = type.IndexOf("boundary=");
			if (b >= 0)
			{
				string boundary = "--" + type.Substring(b + 9).Trim('"', ' ');
				string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
				int start = text.IndexOf(boundary);
				int headEnd = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start);
				if (headEnd >= 0)
				{
					int end = text.IndexOf("\r\n" + boundary, headEnd + 4);
					if (end < 0)
						end = text.Length;
					data = new byte[end - headEnd - 4];
					Array.Copy(body, headEnd + 4, data, 0, data.Length);
				}
			}
			string file;
			lock (site)
			{
				int n = 1;
				while (File.Exists(Path.Combine(site.DataDir, "received-" + n + ".xml")))
					n++;
				file = Path.Combine(site.DataDir, "received-" + n + ".xml");
				File.WriteAllBytes(file, data);
			}
			return new Reply { Body = "<received file=\"" + Site.X(Path.GetFileName(file)) + "\" bytes=\"" + data.Length + "\"/>" };
		}

		static void Write(Stream stream, Reply reply)
		{
			byte[] body = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\n" + reply.Body);
			StringBuilder h = new StringBuilder();
			h.Append("HTTP/1.1 " + reply.Status + " " + (reply.Status == 200 ? "OK" : "Error") + "\r\n");
			h.Append("Content-Type: text/xml; charset=ISO-8859-1\r\n");
			h.Append("Content-Length: " + body.Length + "\r\n");
			if (reply.Cookie != null)
				h.Append("Set-Cookie: userpass=" + reply.Cookie + "; Path=/\r\n");
			h.Append("Connection: close\r\n\r\n");
			byte[] head = Encoding.ASCII.GetBytes(h.ToString());
			stream.Write(head, 0, head.Length);
			stream.Write(body, 0, body.Length);
			stream.Flush();
		}
	}
}
