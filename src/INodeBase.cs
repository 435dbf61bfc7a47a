/*
 * Declares the contract for a node that can be fetched from the server by id, title, type or Uri,
 * loaded from XML, rendered as HTML, saved, bookmarked and auto-refreshed. It extends IDisposable,
 * so code that creates one should dispose it.
 */
using System;
using System.Net;
using System.Xml;

namespace E2Explorer
{
	public interface INodeBase : IDisposable
	{
		int NodeId { get; set; }
		int NodeTypeId { get; }
		E2Link Author { get; set; }
		string NodeType { get; set; }
		string Title { get; set; }
		DateTime CreateTime { get; set; }
		string Content { get; set; }

		HttpStatusCode RequestFromServer();
		HttpStatusCode RequestFromServer(int nodeId);
		/// <summary>
		/// Every fetch overload returns an HttpStatusCode, so callers check the outcome of each
		/// request from that value.
		/// </summary>
		HttpStatusCode RequestFromServer(int nodeId, int lastNodeId);
		HttpStatusCode RequestFromServer(string title);
		HttpStatusCode RequestFromServer(string title, int lastNodeId);
		HttpStatusCode RequestFromServer(string title, string nodeType);
		HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId);
		HttpStatusCode RequestFromServer(Uri uri);
		HttpStatusCode Create(string title);
		bool AddToFavorites(string folderName);
		HttpStatusCode Bookmark();
		HttpStatusCode Bookmark(int nodeId);
		void Clear();
		bool Equals(object node);
		bool LoadFromXml(XmlDocument xmlDocument);
		bool LoadFromXml(string xmlContent);
		bool LoadFromXml(Uri uri);
		string GetHtml();
		/// <summary>
		/// The refresher takes both a minimum and a maximum interval, so callers must supply both
		/// bounds.
		/// </summary>
		bool StartAutoRefresher(int minRefreshInterval, int maxRefreshInterval);
		bool StopAutoRefresher();
		bool SaveToDisk(string filePath, bool confirmOverwrite);
		bool GeneratePropertiesFromContent(string content);
		string GenerateContentFromProperties();
	}
}
