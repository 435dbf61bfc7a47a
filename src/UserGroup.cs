/*
 * Represents a usergroup node. It builds server request URIs by title or id, loads its
 * description, web log links and member links from an XML document, and renders them as HTML under
 * a toolbar. The copy constructor copies fields from another UserGroup, then either builds Content
 * from those properties or parses properties from Content, depending on whether Content is empty.
 * LoadFromXml adds the finished node to the client cache.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{

  public class UserGroup : Node
  {
    #region Member Variables
    /// <summary>
    /// When true, both request builders append &amp;no_descrip=1. Clear resets it to false.
    /// </summary>
    bool parameterNoDescription = false;
    string description;
    /// <summary>
    /// These two collections are assigned in this class only by Clear and the copy constructor.
    /// DocText, GetHtml and LoadFromXml read them directly, so one of those assignments must have
    /// happened first.
    /// </summary>
    E2LinkCollection webLog;
    E2LinkCollection users;
    #endregion

    #region Constructors
    
    public UserGroup (E2Client client): base(client)
    {
      // The type name is set after the base constructor has run.
      NodeType = "usergroup";
    }

    public UserGroup (E2Client client, NodeBase node):base (client,node)
    {
      // The `as` cast yields null for any other node type, so only a UserGroup source has its
      // description and link collections taken over.
      UserGroup userGroup = node as UserGroup;

      if (userGroup != null)
      {
        description = userGroup.Description;
        webLog = userGroup.WebLog;
        users = userGroup.Users;
      }

      // Use Content there is anything, otherwise construct Content
      if (String.IsNullOrEmpty(Content))
      {
        // Content is still empty after the base constructor, so it is built from the properties
        // gathered above.
        GenerateContentFromProperties();
      }
      else
      {
        // With a null client the constructor stops here, and the existing Content is left
        // unparsed.
        if (client == null)
          return;
        // A null source is replaced by a new UserGroup, so the next line does not dereference
        // null.
        if (node == null)
          node = new UserGroup(client);
        GeneratePropertiesFromContent(node.Content);
      }
    }

    #endregion

    #region Properties
    public E2LinkCollection WebLog
    {
      get
      {
        return webLog;
      }
    }
    public E2LinkCollection Users
    {
      get
      {
        return users;
      }
    }
    public string Description
    {
      get
      {
        return description;
      }
      set
      {
        // A null value is ignored and the previous description stays. An empty string is accepted.
        if (value != null)
          description = value;
      }
    }

    /// <summary>
    /// Joins the description, the sum of member node ids and the sum of web log node ids, with
    /// numbers formatted by E2Client.CultureInfo. For example, description "abc", members 10 and 20
    /// and one web log id 5 give "abc305". In the default unchecked context, a sum past
    /// Int32.MaxValue wraps.
    /// </summary>
    public override string DocText
    {
      get
      {
        int userIdSum = 0;
        foreach (E2Link link in Users)
        {
          userIdSum += link.NodeId;
        }
        int webLogIdSum = 0;
        foreach (E2Link link in WebLog)
        {
          webLogIdSum += link.NodeId;
        }
        return description + userIdSum.ToString(E2Client.CultureInfo) + webLogIdSum.ToString(E2Client.CultureInfo);
      }
    }

    public bool ParameterNoDescription
    {
      get { return parameterNoDescription; }
      set { parameterNoDescription = value; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Sets an empty description and new empty collections bound to Client before base.Clear runs.
    /// </summary>
    public override void Clear()
    {
      parameterNoDescription = false;
      description = "";
      webLog = new E2LinkCollection(Client);
      users = new E2LinkCollection(Client);
      base.Clear();

    }

    public override HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId)
    {
      // The title is URL-encoded, so characters such as & or # in it stay part of the title.
      string request = Client.User.Server + "?node=" + HttpUtility.UrlEncode(title) + "&displaytype=" + ParameterDisplayType;

      // A positive lastNodeId is sent as given. Zero or a negative value falls back to
      // Client.GetLastNodeId().
      if (lastNodeId > 0)
        request += "&lastnode_id=" + lastNodeId;
      else
        request += "&lastnode_id=" + Client.GetLastNodeId();

      if (ParameterLinksNoParse) request += "&links_noparse=1";
      if (ParameterNoFindings) request += "&no_findings=1";
      if (ParameterNoSuperDocs) request += "&no_superdocs=1";
      if (ParameterNoDescription) request += "&no_descrip=1";
      // The Uri constructor throws UriFormatException if the server string plus query is not a
      // valid absolute URI.
      Uri uri = new Uri(request);
      return RequestFromServer(uri);
    }

    /// <summary>
    /// Works like the title overload but addresses the node by node_id. nodeId is not
    /// range-checked.
    /// </summary>
    public override HttpStatusCode RequestFromServer(int nodeId, int lastNodeId)
    {
      string request = Client.User.Server + "?node_id=" + nodeId + "&displaytype=" + ParameterDisplayType;
      if (lastNodeId > 0)
        request += "&lastnode_id=" + lastNodeId;
      else
        request += "&lastnode_id=" + Client.GetLastNodeId();
      if (ParameterLinksNoParse) request += "&links_noparse=1";
      if (ParameterNoFindings) request += "&no_findings=1";
      if (ParameterNoSuperDocs) request += "&no_superdocs=1";
      if (ParameterNoDescription) request += "&no_descrip=1";
      Uri uri = new Uri(request);
      return RequestFromServer(uri);
    }

    public override bool LoadFromXml(XmlDocument xmlDocument)
    {
      // A null document is the only case that returns false. Other malformed input throws instead.
      if (xmlDocument == null)
        return false;

      XmlNode nodeNode = xmlDocument.DocumentElement;

      // The root element must carry node_id, createtime and type_nodetype attributes. A missing
      // one makes the indexer return null, and reading Value throws.
      this.NodeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["node_id"].Value);
      this.CreateTime = DataFormatter.ConvertToDateTime(nodeNode.Attributes["createtime"].Value);
      this.NodeTypeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["type_nodetype"].Value);

      // Child elements are matched by name through DataFormatter.IsEqual. An unknown tag is logged
      // and skipped, and the loop goes on.
      foreach (XmlNode xn in nodeNode.ChildNodes)
      {
        if (DataFormatter.IsEqual(xn.Name, "type"))
          this.NodeType = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "title"))
          this.Title = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "author"))
        {
          // The author element must have a user_id attribute, for the same reason as the root
          // attributes.
          this.Author.NodeId = DataFormatter.ConvertToInt32(xn.Attributes["user_id"].Value);
          this.Author.Title = xn.InnerText;
        }
        else if (DataFormatter.IsEqual(xn.Name, "description"))
        {
          Description = xn.InnerText;
        }
        else if (DataFormatter.IsEqual(xn.Name, "weblog"))
        {
         // The weblog and usergroup children are loaded into the existing collections, so these
         // must not be null here.
         WebLog.LoadFromXml(xn);
        }
        else if (DataFormatter.IsEqual(xn.Name, "usergroup"))
        {
          Users.LoadFromXml(xn);
        }
        else
          Client.LogError("Invalid xml tag found in Everything2User <" + xn.Name + ">", NodeId, Title, new XmlException());
      }
      // The node is cached only after every child element has been processed.
      Client.Cache.Add(this, true);

      return true;
    }

    #region Output Methods
    private string GetHtmlToolbar()
    {
      StringBuilder buffer = new StringBuilder();
      buffer.Append("<div class=\"NodeToolbar\">\r\n  <ul>\r\n");
      buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
        "?op=save&amp;node_id=" + NodeId +
        "\" title=\"Save this Node\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/save.gif\" alt=\"Save this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Save</span></a></li>\r\n");

      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
          "?op=bookmark&amp;node_id=" + NodeId +
          "\" title=\"Bookmark this Node\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/bookmark.gif\" alt=\"Bookmark this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></a></li>\r\n");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to bookmark this node\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/bookmark.gif\" alt=\"You must be remotely logged in to bookmark this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></span></li>\r\n");

      if (NodeId > 0)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
          "?op=favorite&amp;node_id=" + NodeId +
          "\" title=\"Add this Node to your Favorites\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/favorite.gif\" alt=\"Add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></a></li>\r\n");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add this Node to your Favorites\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/favorite.gif\" alt=\"You cannot add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></span></li>\r\n");

      buffer.Append("    <li><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/toolbarspacer.gif\" alt=\"|\" height=\"16\"></li>\r\n");

      // The title is URL-encoded inside the link query and HTML-attribute-encoded inside the title
      // and alt text, so quotes or ampersands in it do not break the markup.
      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
          "?op=msg&amp;author=" + HttpUtility.UrlEncode(Title) +
          "\" title=\"Send " + HttpUtility.HtmlAttributeEncode(Title) + " a /msg\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/msg.gif\" alt=\"Send " + HttpUtility.HtmlAttributeEncode(Title) + " a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></a></li>");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to send a /msg\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin + "/msg.gif\" alt=\"You must be remotely logged in to send a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></span></li>");

      buffer.Append("          </ul>\r\n        </div>\r\n");

      return buffer.ToString();
    }

    /// <summary>
    /// Output order is the base HTML, the toolbar, the description after
    /// DataFormatter.ParseAllLinks has converted its links, then the web log heading and links,
    /// then the members heading and links.
    /// </summary>
    public override string GetHtml()
    {
      StringBuilder buffer = new StringBuilder();
      string parsedDescription = DataFormatter.ParseAllLinks(Client, description);
      buffer.Append(
      base.GetHtml() + GetHtmlToolbar() + "<div class=\"SubNodeContent\">\r\n" + parsedDescription + "\t<h2>Web Log</h2>\r\n" + WebLog.GetHtml() + "\t<h2>Group Members</h2>\r\n" + Users.GetHtml() + "</div>\r\n"
              );

      return buffer.ToString();
    }
    #endregion
    #endregion
  }
}
