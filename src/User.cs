/*
 * Node subclass for user pages that keeps level, experience, last-seen time and write-up count
 * alongside the base node fields. LoadFromXml reads these from the site's node XML and adds the
 * object to the client cache. GenerateContentFromProperties writes the same tags back into
 * Content. GetHtml puts together base.GetHtml, a toolbar of user actions and the homenode text
 * after link processing.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer
{
  /// <summary>
  /// A user's page: level, experience, last visit and writeup count, with the homenode text as
  /// DocText.
  /// </summary>
  public class User : Node
  {
    #region Member Variables
    /// <summary>
    /// Set only by LoadFromXml, the copying constructor and Clear; the public properties are
    /// read-only.
    /// </summary>
    int level;
    int experience;
    DateTime lastSeen;
    int writeUpCount;
    #endregion

    #region Constructors

    public User(E2Client client) : base(client)
    {
      // A blank User is typed "user" from the start.
      NodeType = "user";
    }

    /// <summary>
    /// Builds a User from any NodeBase; only a source that is itself a User brings these four
    /// fields, and any other leaves them at 0 and DateTime.MinValue.
    /// </summary>
    public User(E2Client client, NodeBase node) : base(client, node)
    {
      User user = node as User;
      if (user != null)
      {
        level = user.Level;
        experience = user.Experience;
        lastSeen = user.LastSeen;
        writeUpCount = user.WriteUpCount;
      }

      // With no Content from the base constructor, Content is built from the fields; otherwise the
      // fields are rebuilt from the source's Content.
      if (String.IsNullOrEmpty(Content))
        GenerateContentFromProperties();
      else
      {
        // Without a client the fields are left as copied and nothing is parsed.
        if (client == null)
          return;
        // A null source is replaced by a blank User, so node.Content below can be read without a
        // NullReferenceException.
        if (node == null)
          node = new User(client);
        // Parses the source node's Content, not this object's.
        GeneratePropertiesFromContent(node.Content);
      }
    }

    #endregion

    #region Properties
    public int Level
    {
      get { return level; }
    }

    public int Experience
    {
      get { return experience; }
    }

    public DateTime LastSeen
    {
      get { return lastSeen; }
    }

    public int WriteUpCount
    {
      get { return writeUpCount; }
    }
    #endregion

    #region Methods
    public override void Clear()
    {
      // Resets the user fields and DocText before the base fields.
      level = 0;
      experience = 0;
      lastSeen = DateTime.MinValue;
      writeUpCount = 0;
      DocText = string.Empty;
      base.Clear();
    }

    public override string GenerateContentFromProperties()
    {
      StringBuilder docXml = new StringBuilder();
      // Text values are HTML-encoded, which also escapes the XML special characters. createtime
      // uses the sortable "s" pattern with a T between date and time, while lasttime uses a space;
      // both are written with E2Client.CultureInfo.
      docXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" +
        "<node node_id=\"" + NodeId + "\" createtime=\"" + HttpUtility.HtmlAttributeEncode(CreateTime.ToString("s", E2Client.CultureInfo)) + "\" type_nodetype=\"" + NodeTypeId + "\">\r\n" +
        "\t<type>" + HttpUtility.HtmlEncode(NodeType) + "</type>\r\n" +
        "\t<title>" + HttpUtility.HtmlEncode(Title) + "</title>\r\n" +
        "\t<author user_id=\"" + Author.NodeId + "\">" + HttpUtility.HtmlEncode(Author.Title) + "</author>\r\n" +
        "\t<experience>" + experience + "</experience>\r\n" +
        "\t<level>" + level + "</level>\r\n" +
        "\t<lasttime>" + lastSeen.ToString("yyyy-MM-dd HH:mm:ss", E2Client.CultureInfo) + "</lasttime>\r\n" +
        "\t<numwriteups>" + writeUpCount + "</numwriteups>\r\n" +
        "\t<doctext>" + HttpUtility.HtmlEncode(DocText) + "</doctext>\r\n" +
        "</node>");

      // Stored in Content as well as returned.
      Content = docXml.ToString();
      return Content;
    }

    public override bool LoadFromXml(XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        return false;

      // A page that is not a user's (a User object reused for another request) leaves them at 0.
      level = experience = writeUpCount = 0;
      // Reset so that a page lacking lasttime does not show an older user's value.
      lastSeen = DateTime.MinValue;
      XmlNode nodeNode = xmlDocument.DocumentElement;
      // No try here: a root without node_id, createtime or type_nodetype gets null from the
      // Attributes indexer and throws NullReferenceException to the caller before any child is
      // read.
      NodeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["node_id"].Value);
      CreateTime = DataFormatter.ConvertToDateTime(nodeNode.Attributes["createtime"].Value);
      NodeTypeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["type_nodetype"].Value);

      foreach (XmlNode xn in nodeNode.ChildNodes)
      {
        if (DataFormatter.IsEqual(xn.Name, "type"))
          NodeType = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "title"))
          Title = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "author"))
        {
          // An author element without user_id throws the same way.
          Author.NodeId = DataFormatter.ConvertToInt32(xn.Attributes["user_id"].Value);
          Author.Title = xn.InnerText;
        }
        else if (DataFormatter.IsEqual(xn.Name, "experience"))
          experience = DataFormatter.ConvertToInt32(xn.InnerText);
        else if (DataFormatter.IsEqual(xn.Name, "level"))
          level = DataFormatter.ConvertToInt32(xn.InnerText);
        else if (DataFormatter.IsEqual(xn.Name, "lasttime"))
          lastSeen = DataFormatter.ConvertToDateTime(xn.InnerText);
        else if (DataFormatter.IsEqual(xn.Name, "numwriteups"))
          writeUpCount = DataFormatter.ConvertToInt32(xn.InnerText);
        else if (DataFormatter.IsEqual(xn.Name, "doctext"))
          DocText = xn.InnerText;
        else
          Client.LogError("Invalid xml tag found in User <" + xn.Name + ">", NodeId, Title, new XmlException());
      }
      // Reached only when every element was read without an exception; unknown tags are logged,
      // not fatal.
      Client.Cache.Add(this, true);

      return true;
    }

    #region Output Methods
    private string GetHtmlToolbar()
    {
      string skin = "file://" + Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin;
      // Encoded once and reused in link text, title attributes and the msg and friend query
      // strings; it is HTML-encoded, not URL-encoded.
      string name = HttpUtility.HtmlEncode(Title);
      StringBuilder buffer = new StringBuilder();
      buffer.Append("<div class=\"NodeToolbar\">\r\n  <ul>\r\n");
      buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=save&amp;node_id=" + NodeId +
        "\" title=\"Save this Node\"><img src=\"" + skin + "/save.gif\" alt=\"Save this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Save</span></a></li>\r\n");

      // Bookmark is a live link only when logged on; otherwise it is an inert span whose tooltip
      // gives the reason.
      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=bookmark&amp;node_id=" + NodeId +
          "\" title=\"Bookmark this Node\"><img src=\"" + skin + "/bookmark.gif\" alt=\"Bookmark this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></a></li>\r\n");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to bookmark this node\"><img src=\"" + skin +
          "/bookmark.gif\" alt=\"You must be remotely logged in to bookmark this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></span></li>\r\n");

      // Favorite needs a positive NodeId, so a user page with id 0 gets the inactive button.
      if (NodeId > 0)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=favorite&amp;node_id=" + NodeId +
          "\" title=\"Add this Node to your Favorites\"><img src=\"" + skin + "/favorite.gif\" alt=\"Add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></a></li>\r\n");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add this Node to your Favorites\"><img src=\"" + skin +
          "/favorite.gif\" alt=\"You cannot add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></span></li>\r\n");

      // A spacer image separates the node actions from the actions aimed at the user.
      buffer.Append("    <li><img src=\"" + skin + "/toolbarspacer.gif\" alt=\"|\" height=\"16\"></li>\r\n");

      // Sending a /msg also needs a remote log-on; otherwise an inactive button is shown.
      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=msg&amp;author=" + name +
          "\" title=\"Send " + name + " a /msg\"><img src=\"" + skin + "/msg.gif\" alt=\"Send " + name + " a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></a></li>\r\n");
      else
        buffer.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to send a /msg\"><img src=\"" + skin +
          "/msg.gif\" alt=\"You must be remotely logged in to send a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></span></li>\r\n");

      // Friend and Foe depend only on a positive NodeId, not on log-on status, and are left out
      // entirely otherwise.
      if (NodeId > 0)
      {
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=True&amp;author_id=" + NodeId + "&amp;author=" + name +
          "\" title=\"Add " + name + " to your Friends List\"><img src=\"" + skin + "/friendify.gif\" alt=\"Add " + name + " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></a></li>\r\n");
        buffer.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=False&amp;author_id=" + NodeId + "&amp;author=" + name +
          "\" title=\"Add " + name + " to your Foes List\"><img src=\"" + skin + "/foeify.gif\" alt=\"Add " + name + " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></a></li>\r\n");
      }

      // Closes the list and the toolbar div opened at the top.
      buffer.Append("          </ul>\r\n        </div>\r\n");
      return buffer.ToString();
    }

    public override string GetHtml()
    {
      string homeNode = DataFormatter.UnparseLinks(Client, DocText);
      homeNode = DataFormatter.ParseLinks(homeNode);

      // Page order: the base node header, then the toolbar, then the processed homenode text in
      // its own div.
      return base.GetHtml() + GetHtmlToolbar() + "<div class=\"SubNodeContent\">\r\n" + homeNode + "\r\n</div>\r\n";
    }
    #endregion
    #endregion
  }
}
