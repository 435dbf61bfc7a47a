/*
 * Represents a superdoc node whose body text lives in DocText, converting between that text and
 * the node's XML Content and rendering it as HTML with a toolbar. GenerateContentFromProperties
 * and LoadFromXml use the same element names (type, title, author with user_id, superdoctext), so
 * text written by one can be read by the other. After reading, LoadFromXml adds the node to the
 * client cache and then replaces each form element in DocText with a notice box. GetHtml joins the
 * base HTML, the toolbar and the link-processed DocText, and adds a node_id suggestion when the
 * requested title is a positive integer.
 */
using System;
using System.Text;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;


namespace E2Explorer
{
  /// <summary>
  /// This is a node for a SuperDoc.
  /// </summary>
  public class SuperDoc : Node
  {
    #region Constructors

    public SuperDoc(E2Client client) : base(client)
    {
      // Sets the type string that GenerateContentFromProperties writes into the type element.
      this.NodeType = "superdoc";
    }

    /// <summary>
    /// DocText is copied only when the source is itself a SuperDoc. Then, if Content is empty after
    /// base setup, Content is built from properties; otherwise properties are parsed from the
    /// source node's Content.
    /// </summary>
    public SuperDoc(E2Client client, NodeBase node) : base(client, node)
    {
      SuperDoc e2SuperDoc = node as SuperDoc;
      if (e2SuperDoc != null)
      {
        this.DocText = e2SuperDoc.DocText;
      }

      if (string.IsNullOrEmpty(this.Content))
        this.GenerateContentFromProperties();
      else
      {
        // Without a client no parsing happens, and the object keeps what the base constructor and
        // the DocText copy gave it.
        if (client == null)
          return;

        // A null source is replaced by a fresh SuperDoc so that node.Content can be read below.
        if (node == null)
          node = new SuperDoc(client);
        
        this.GeneratePropertiesFromContent(node.Content);
      }
    }

    #endregion

    /// <summary>
    /// Resets DocText before base.Clear so the subclass field is cleared along with the base
    /// properties.
    /// </summary>
    public override void Clear()
    {
      this.DocText = string.Empty;
      base.Clear();
    }

    /// <summary>
    /// Builds the XML by string concatenation. Text elements go through HtmlEncode, createtime is
    /// formatted with the sortable "s" pattern under E2Client.CultureInfo and attribute-encoded,
    /// and ids are written as plain numbers. The result is stored in Content and also returned.
    /// </summary>
    public override string GenerateContentFromProperties()
    {
      StringBuilder docXml = new StringBuilder();
      docXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" +
        "<node node_id=\"" + this.NodeId + "\" createtime=\"" + HttpUtility.HtmlAttributeEncode(this.CreateTime.ToString("s", E2Client.CultureInfo)) + "\" type_nodetype=\"" + this.NodeTypeId +
          "\" xmlns=\"http://www.everything2.com\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.everything2.com/?node_id=1259759\">\r\n" +
        "\t<type>" + HttpUtility.HtmlEncode(this.NodeType) + "</type>\r\n" +
        "\t<title>" + HttpUtility.HtmlEncode(this.Title) + "</title>\r\n" +
        "\t<author user_id=\"" + this.Author.NodeId + "\">" + HttpUtility.HtmlEncode(this.Author.Title) + "</author>\r\n" +
        "\t<superdoctext>" + HttpUtility.HtmlEncode(this.DocText) + "</superdoctext>\r\n" +
        "</node>");

      this.Content = docXml.ToString();
      return this.Content;
    }

    /// <summary>
    /// Expects the root element to carry node_id, createtime and type_nodetype attributes, and each
    /// author child to carry user_id. These are read directly, so a missing one throws instead of
    /// returning false; only a null document returns false.
    /// </summary>
    public override bool LoadFromXml(XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        return false;

      XmlNode parentNode = xmlDocument.DocumentElement;
      this.NodeId = DataFormatter.ConvertToInt32(parentNode.Attributes["node_id"].Value);
      this.CreateTime = DataFormatter.ConvertToDateTime(parentNode.Attributes["createtime"].Value);
      this.NodeTypeId = DataFormatter.ConvertToInt32(parentNode.Attributes["type_nodetype"].Value);

      // Unknown child elements are logged with this node's id and title and otherwise ignored. A
      // repeated known element overwrites the earlier value.
      foreach (XmlNode xmlNode in parentNode.ChildNodes)
      {
        if (DataFormatter.IsEqual(xmlNode.Name, "type"))
          this.NodeType = xmlNode.InnerText;
        else if (DataFormatter.IsEqual(xmlNode.Name, "title"))
          this.Title = xmlNode.InnerText;
        else if (DataFormatter.IsEqual(xmlNode.Name, "author"))
        {
          this.Author.NodeId = DataFormatter.ConvertToInt32(xmlNode.Attributes["user_id"].Value);
          this.Author.Title = xmlNode.InnerText;
        }
        else if (DataFormatter.IsEqual(xmlNode.Name, "superdoctext"))
          this.DocText = xmlNode.InnerText;
        else
          this.Client.LogError("Invalid xml tag found in Everything2Superdoc <" + xmlNode.Name + ">", this.NodeId, this.Title, new XmlException());
      }

      // The cache add happens before the form replacement below, while DocText still holds any
      // form markup.
      this.Client.Cache.Add(this, true);

      // Lazy quantifiers make each form element match on its own: two forms with a paragraph
      // between them give two notice boxes with the paragraph kept, not one box that swallows all
      // three. [\s\S] lets a match span line breaks.
      Regex removeForms = new Regex("<form[\\s\\S]*?>[\\s\\S]*?</form>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
      this.DocText = removeForms.Replace(this.DocText, "<div class=\"BoxHighlight\">Form removed. Please use features in toolbar above, or notify [lannolio] of any bugs with the client.</div>");

      return true;
    }

    #region Html Functions

    /// <summary>
    /// Builds a list of operation links to BlankDocumentHtmlPath that carry the node id. A button
    /// that needs a logon, a positive node id or a positive author id is rendered instead as an
    /// inactive span whose title explains why.
    /// </summary>
    protected virtual string GetHtmlToolBar()
    {
      StringBuilder htmlText = new StringBuilder();

      htmlText.Append("<div class=\"NodeToolbar\">\r\n  <ul>\r\n");

      // A title of exactly "Findings:" is replaced by RequestedTitle and a Create button is added.
      // This changes the node's own Title, so the later buttons and any later rendering use the
      // requested title.
      if (this.Title == "Findings:")
      {
        this.Title = this.RequestedTitle;
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
          "?op=open&amp;node_id=" + this.NodeId + "\" title=\"Create a new with this title\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/new.gif\" alt=\"Create a new writeup in this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Create</span></a></li>\r\n");
      }

      // Save is offered regardless of logon state or node id.
      htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
        "?op=save&amp;node_id=" + this.NodeId + "\" title=\"Save this Node\"><img src=\"file://" +
        this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
        "/save.gif\" alt=\"Save this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Save</span></a></li>\r\n");

      // Bookmark needs a logged-on session; otherwise a greyed span explains why.
      if (this.Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
      {
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=bookmark&amp;node_id=" + this.NodeId +
          "\" title=\"Bookmark this Node\"><img src=\"file://" + this.Client.SkinsDirectory.Replace("\\", "/") +
          this.Client.Configurations.Skin + "/bookmark.gif\" alt=\"Bookmark this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></a></li>\r\n");
      }
      else
        htmlText.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to bookmark this node\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/bookmark.gif\" alt=\"You must be remotely logged in to bookmark this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></span></li>\r\n");

      // Only a positive NodeId gets the active Favorite link; zero or negative gets the inactive
      // variant.
      if (this.NodeId > 0)
      {
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=favorite&amp;node_id=" + this.NodeId +
          "\" title=\"Add this Node to your Favorites\"><img src=\"file://" + this.Client.SkinsDirectory.Replace("\\", "/") +
          this.Client.Configurations.Skin +
          "/favorite.gif\" alt=\"Add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></a></li>\r\n");
      }
      else
        htmlText.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add this Node to your Favorites\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/favorite.gif\" alt=\"You cannot add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></span></li>\r\n");

      htmlText.Append("    <li><img src=\"file://" + this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
        "/toolbarspacer.gif\" alt=\"|\" height=\"16\"></li>\r\n");

      // Author and title are UrlEncoded in the query string but HtmlEncoded in the visible title
      // and alt text.
      if (this.Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
      {
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=msg&amp;author=" + HttpUtility.UrlEncode(this.Author.Title) + "&amp;re=" + HttpUtility.UrlEncode(this.Title) +
          "\" title=\"Send " + HttpUtility.HtmlEncode(this.Author.Title) + " a /msg\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/msg.gif\" alt=\"Send " + HttpUtility.HtmlEncode(this.Author.Title) + " a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></a></li>");
      }
      else
        htmlText.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to send a /msg\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/msg.gif\" alt=\"You must be remotely logged in to send a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></span></li>");

      // Friend and Foe build the same link and differ only in value=True or value=False; both need
      // a positive author id.
      if (this.Author.NodeId > 0)
      {
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=True&amp;author_id=" + this.Author.NodeId + "&amp;author=" +
          HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) +
          " to your Friends List\"><img src=\"file://" + this.Client.SkinsDirectory.Replace("\\", "/") +
          this.Client.Configurations.Skin +
          "/friendify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) +
          " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></a></li>\r\n");
      }
      else
        htmlText.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add " +
          HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/friendify.gif\" alt=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></span></li>\r\n");

      if (this.Author.NodeId > 0)
      {
        htmlText.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=friend&amp;value=False&amp;author_id=" + this.Author.NodeId + "&amp;author=" +
          HttpUtility.UrlEncode(this.Author.Title) + "\" title=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) +
          " to your Foes List\"><img src=\"file://" + this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/foeify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(this.Author.Title) +
          " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></a></li>\r\n");
      }
      else
        htmlText.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add " +
          HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\"><img src=\"file://" +
          this.Client.SkinsDirectory.Replace("\\", "/") + this.Client.Configurations.Skin +
          "/foeify.gif\" alt=\"You cannot add " + HttpUtility.HtmlEncode(this.Author.Title) + " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></span></li>\r\n");

      htmlText.Append("          </ul>\r\n        </div>\r\n");

      return htmlText.ToString();
    }

    /// <summary>
    /// Treats RequestedTitle as a node id only if it round-trips exactly. "42" gives 42, while
    /// "0042" (it parses to 42 but prints differently), "-5" and non-numeric text all leave nodeID
    /// at 0. Exceptions from Convert are swallowed to the same effect.
    /// </summary>
    public override string GetHtml()
    {
      int nodeID = 0;
      try
      {
        nodeID = Convert.ToInt32(this.RequestedTitle);
        if (nodeID.ToString() != this.RequestedTitle || nodeID <= 0)
        {
          nodeID = 0;
        }
      }
      catch
      {
      }

      string htmlDocText = this.DocText;
      // Links are unparsed first and then parsed, in that order, before the text is wrapped.
      htmlDocText = DataFormatter.UnparseLinks(this.Client, htmlDocText);
      htmlDocText = DataFormatter.ParseLinks(htmlDocText);

      StringBuilder htmlText = new StringBuilder();
      // base.GetHtml() is evaluated before GetHtmlToolBar, so any Title swap made by the toolbar
      // happens after the base HTML is produced.
      htmlText.Append(base.GetHtml() + this.GetHtmlToolBar());

      // The suggestion link appears only for a positive, round-tripped id, letting the user load
      // the node by id instead of by title.
      if (nodeID > 0)
      {
        htmlText.Append("<p><b>Were you looking for <a href=\"" +
          E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + nodeID + "\">node_id #" + nodeID + "</a>?</b></p>\r\n");
      }

      htmlText.Append("<div class=\"SubNodeContent\">\r\n" + htmlDocText + "\r\n</div>\r\n");

      return htmlText.ToString();
    }

    #endregion
  }
}
