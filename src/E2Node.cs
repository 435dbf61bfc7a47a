/*
 * Represents a titled node that groups writeups, firm links, soft links, same-title suggestions
 * and an optional lock message, and moves that data between server XML, regenerated XML content
 * and HTML for the browser. LoadFromXml clears all collections, fills them by matching element
 * names under the root and then adds the node to the client cache. GenerateContentFromProperties
 * writes the same elements back into Content in a fixed order. GetHtml assembles the page from the
 * base HTML, a toolbar whose buttons depend on log-on status and ids, the firm links, an author
 * index, the writeups, a colour-graded soft link table and the lock text.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Web;

namespace E2Explorer
{

  /// <summary>
  /// Node subclass whose extra state lives in the collection fields below; LoadFromXml appends into
  /// these collections, so they must be reset by Clear before each parse.
  /// </summary>
  public class E2Node : Node {
    /// <summary>
    /// Links shown under the "Were you looking for this instead?" heading; GetHtml may add one
    /// itself when the title is a number.
    /// </summary>
    private E2LinkCollection firmLinks;
    private WriteUpCollection writeUps;
    private E2LinkCollection softLinks;
    /// <summary>
    /// Lock text; when it is null or empty, no lock section is rendered.
    /// </summary>
    private string nodeLock;
    private NodeSuggestCollection sameTitles;
    private E2Link parent;

    #region Constructors
    //Default Constructor
    public E2Node(E2Client client) : base(client) {
      // New nodes are tagged with the "e2node" type name, which GetHtml puts into the NodeType_
      // CSS class.
      NodeType = "e2node";
    }


    //Copy Constructor
    public E2Node(E2Client client, NodeBase node) : base(client, node) {
      // Without a client nothing is copied or generated, and the collection fields stay null.
      if (client == null) return;
      //If we have a null value, create a new node and treat it like a
      //new e2node
      if (node == null) node = new E2Node(client);
      //Get any parsed values that might not be in the Content XML
      E2Node originalNode = node as E2Node;
      // Only a source that is itself an E2Node carries these parsed collections; each field is
      // assigned whatever the matching getter of the source returns.
      if (originalNode != null) {
        firmLinks = originalNode.FirmLinks;
        writeUps = originalNode.WriteUps;
        softLinks = originalNode.SoftLinks;
        nodeLock = originalNode.NodeLock;
        sameTitles = originalNode.SameTitles;
        parent = new E2Link(client, node.NodeId, node.Title);
      }
      // Content here is whatever the base copy constructor left; when it is empty the XML is built
      // from the copied properties, otherwise the source node's Content is handed to
      // GeneratePropertiesFromContent.
      if (String.IsNullOrEmpty(Content)) GenerateContentFromProperties();
      else GeneratePropertiesFromContent(node.Content);
    }
    #endregion

    #region Properties
    public E2LinkCollection FirmLinks {
      get { return firmLinks; }
      set { firmLinks = value; }
    }
    /// <summary>
    /// Concatenates every writeup's DocText in list order with no separator; an empty writeup list
    /// yields an empty string.
    /// </summary>
    public override string DocText {
      get {
        StringBuilder docText = new StringBuilder("");
        foreach (WriteUp writeUp in writeUps) docText.Append(writeUp.DocText);
        return docText.ToString();
      }

    }

    /// <summary>
    /// Null assignments are ignored here and in the next three setters, so these fields keep their
    /// last collection or string; FirmLinks alone accepts null.
    /// </summary>
    public WriteUpCollection WriteUps {
      get { return writeUps; }
      set { if (value != null) writeUps = value; }
    }

    public E2LinkCollection SoftLinks {
      get { return softLinks; }
      set { if (value != null) softLinks = value; }
    }

    public string NodeLock {
      get { return nodeLock; }
      set { if (value != null) nodeLock = value; }
    }

    public NodeSuggestCollection SameTitles {
      get { return sameTitles; }
      set { if (value != null) sameTitles = value; }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Replaces every collection with a new empty one and blanks the lock before the base class
    /// resets its own fields; LoadFromXml depends on this so a reload does not append to the
    /// writeups from the previous load.
    /// </summary>
    public override void Clear() {
      firmLinks = new E2LinkCollection(Client);
      writeUps = new WriteUpCollection();
      softLinks = new E2LinkCollection(Client);
      nodeLock = string.Empty;
      sameTitles = new NodeSuggestCollection(Client);
      base.Clear();
    }
    /// <summary>
    /// Looks up the writeup whose author matches the logged-in user's name; GetHtmlToolbar uses a
    /// null result to offer Create instead of Open.
    /// </summary>
    public WriteUp GetMyWriteUp() { return GetWriteUpByAuthor(Client.User.UserName); }
    /// <summary>
    /// Linear scan returning the first writeup with the given id, or null when none matches or the
    /// list is empty.
    /// </summary>
    public WriteUp GetWriteUpById(int nodeId) {
      for (int i = 0; i < writeUps.Count; i++)
        if (writeUps[i].NodeId == nodeId) return writeUps[i];
      return null;
    }

    /// <summary>
    /// Returns the first writeup whose author title DataFormatter.IsEqual matches author, or null
    /// if there is none.
    /// </summary>
    public WriteUp GetWriteUpByAuthor(string author) {
      for (int i = 0; i < writeUps.Count; i++)
        if (DataFormatter.IsEqual(writeUps[i].Author.Title, author)) return writeUps[i];
      return null;
    }

    /// <summary>
    /// A null writeup returns PreconditionFailed without contacting the server; otherwise the
    /// parent id, text and writeup type are sent as form fields through TellServer to the user's
    /// server, and that call's status is returned.
    /// </summary>
    public HttpStatusCode SubmitNewWriteUp(WriteUp writeUp) {
      if (writeUp == null) return HttpStatusCode.PreconditionFailed;
      Hashtable input = new Hashtable();
      // The parent id is formatted with E2Client.CultureInfo rather than the current thread
      // culture.
      input.Add("writeup_parent_e2node", NodeId.ToString(E2Client.CultureInfo));
      input.Add("writeup_doctext", writeUp.DocText);
      input.Add("writeuptype", writeUp.WriteUpType);
      return Client.TellServer(Client.User.Server, input);
    }
    #endregion

    #region Protected Functions
    /// <summary>
    /// Parses the server XML for this node; returns false for a null document or when handling any
    /// child element throws, and in that case the node is not added to the cache.
    /// </summary>
    public override bool LoadFromXml(XmlDocument xmlDocument) {
      if (xmlDocument == null) return false;
      // Clearing first gives fresh empty collections for the branches below to fill.
      Clear();

      XmlNode rootNode = xmlDocument.DocumentElement;
      // A missing or malformed root attribute is logged and parsing still goes on to the child
      // elements; the failing value and those after it keep whatever Clear left.
      try {
        NodeId = DataFormatter.ConvertToInt32(rootNode.Attributes["node_id"].Value);
        NodeTypeId = DataFormatter.ConvertToInt32(rootNode.Attributes["type_nodetype"].Value);
        CreateTime = DataFormatter.ConvertToDateTime(rootNode.Attributes["createtime"].Value);
      }
      catch (Exception ex) {
        Client.LogError("", NodeId, Title, ex);
      }

      // Each child is dispatched by element name; an unknown name is only logged, but an exception
      // from any branch stops the loop and returns false, keeping whatever was parsed up to that
      // point.
      foreach (XmlNode childNode in rootNode.ChildNodes) {
        try {
          //Set the respective Node Variables
          if (DataFormatter.IsEqual(childNode.Name, "type"))
            NodeType = childNode.InnerText;

          else if (DataFormatter.IsEqual(childNode.Name, "title"))
            Title = childNode.InnerText;

          else if (DataFormatter.IsEqual(childNode.Name, "author")) {
            // The name is set before the id is parsed, so a bad user_id attribute still leaves the
            // author name in place.
            Author.Title = childNode.InnerText;
            try {
              Author.NodeId = DataFormatter.ConvertToInt32(childNode.Attributes["user_id"].Value);
            }
            catch (Exception ex) {
              //If there is an error parsing the userId, weird stuff might happen later, but that's no reason to stop parsing
              Client.LogError("", NodeId, Title, ex);
            }
          }
          else if (DataFormatter.IsEqual(childNode.Name, "firmlinks"))
            firmLinks.LoadFromXml(childNode);
          else if (DataFormatter.IsEqual(childNode.Name, "writeup")) {
            // Each writeup element becomes its own WriteUp, appended in document order; GetHtml
            // lists authors and DocText joins text in this same order.
            WriteUp writeUp = new WriteUp(Client);
            writeUp.LoadFromXml(childNode);
            writeUps.Add(writeUp);
          }
          else if (DataFormatter.IsEqual(childNode.Name, "softlinks"))
            softLinks.LoadFromXml(childNode);
          else if (DataFormatter.IsEqual(childNode.Name, "nodelock"))
            nodeLock = childNode.InnerText;
          else if (DataFormatter.IsEqual(childNode.Name, "sametitles"))
            sameTitles.LoadFromXml(childNode);
          else
            Client.LogError("Invalid xml tag found in E2Node <" + childNode.Name + ">", NodeId, Title,
              new XmlException());
        }
        catch (Exception ex) {
          Client.LogError("", NodeId, Title, ex);
          return false;
        }
      }
      // Reached only when every child element was handled without an exception; the node is then
      // registered in the client cache.
      Client.Cache.Add(this, true);
      return true;
    }

    #region Output Generation
    /// <summary>
    /// Builds the toolbar as a list of buttons: active ones are links to the blank document page
    /// carrying an op and the node id, and inactive ones are plain spans with an explanatory
    /// tooltip.
    /// </summary>
    private string GetHtmlToolbar() {
      StringBuilder output = new StringBuilder();
      output.Append("<div class=\"NodeToolbar\">\r\n  <ul>\r\n");

      if (GetMyWriteUp() == null)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=open&amp;node_id=" + NodeId +
                      "\" title=\"Create a new Writeup in this Node\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin +
                      "/new.gif\" alt=\"Create a new writeup in this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Create</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=open&amp;node_id=" + NodeId +
                      "\" title=\"Open Your Writeup in this Node\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin +
                      "/open.gif\" alt=\"Open Your writeup in this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Open</span></a></li>\r\n");

      // Save is always active, whatever the node id or log-on status.
      output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                    "?op=save&amp;node_id=" + NodeId +
                    "\" title=\"Save this Node\"><img src=\"file://" +
                    Client.SkinsDirectory.Replace("\\", "/") + Client.Configurations.Skin +
                    "/save.gif\" alt=\"Save this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Save</span></a></li>\r\n");

      // Tracking needs a node id above zero; any other id gets a disabled button.
      if (NodeId > 0)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=track&amp;node_id=" + NodeId +
                      "\" title=\"Track this Node\"><img src=\"file://" + Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/track.gif\" alt=\"Track this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Track</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot Track this Node\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/track.gif\" alt=\"You cannot Track this Node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Track</span></span></li>\r\n");

      // SoftLink, Bookmark and /msg are enabled only while the client's status is LoggedOn.
      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=softlink&amp;node_id=" + NodeId +
                      "\" title=\"Run the Auto-Softlinker on all the writeups in this node\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/softlink.gif\" alt=\"Run the Auto-Softlinker on all the writeup in this node\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">SoftLink</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to run the auto-softlinker\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/softlink.gif\" alt=\"You must be remotely logged in to run the auto-softlinker\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">SoftLink</span></span></li>\r\n");

      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=bookmark&amp;node_id=" + NodeId +
                      "\" title=\"Bookmark this Writeup\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/bookmark.gif\" alt=\"Bookmark this Writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to bookmark this writeup\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/bookmark.gif\" alt=\"You must be remotely logged in to bookmark this writeup\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Bookmark</span></span></li>\r\n");


      // Favorite follows the same id rule as Track.
      if (NodeId > 0)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=favorite&amp;node_id=" + NodeId +
                      "\" title=\"Add this Node to your Favorites\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/favorite.gif\" alt=\"Add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add this Node to your Favorites\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/favorite.gif\" alt=\"You cannot add this Node to your Favorites\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Favorite</span></span></li>\r\n");

      // A spacer image separates the node buttons from the buttons aimed at the author.
      output.Append("    <li><img src=\"file://" +
                    Client.SkinsDirectory.Replace("\\", "/") +
                    Client.Configurations.Skin +
                    "/toolbarspacer.gif\" alt=\"|\" height=\"16\"></li>\r\n");


      // The author name is URL-encoded inside the query string and HTML-encoded inside attributes;
      // the &amp; separators are the escaped form of & that an HTML attribute needs.
      if (Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOn)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=msg&amp;author=" + HttpUtility.UrlEncode(Author.Title) + "&amp;re=" + HttpUtility.UrlEncode(Title) +
                      "\" title=\"Send " + HttpUtility.HtmlEncode(Author.Title) + " a /msg\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/msg.gif\" alt=\"Send " + HttpUtility.HtmlEncode(Author.Title) +
                      " a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></a></li>");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You must be remotely logged in to send a /msg\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/msg.gif\" alt=\"You must be remotely logged in to send a /msg\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">/msg</span></span></li>");

      // Friend and Foe both use op=friend, with value=True or value=False, and are enabled only
      // for an author id above zero.
      if (Author.NodeId > 0)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=friend&amp;value=True&amp;author_id=" + Author.NodeId +
                      "&amp;author=" + HttpUtility.UrlEncode(Author.Title) +
                      "\" title=\"Add " + HttpUtility.HtmlEncode(Author.Title) +
                      " to your Friends List\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/friendify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(Author.Title) +
                      " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add " +
                      HttpUtility.HtmlEncode(Author.Title) +
                      " to your Friends List\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/friendify.gif\" alt=\"You cannot add " +
                      HttpUtility.HtmlEncode(Author.Title) +
                      " to your Friends List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Friend</span></span></li>\r\n");
      // Same as the Friend button except for value=False and the foe wording.
      if (Author.NodeId > 0)
        output.Append("    <li class=\"NodeActiveToolbarButton\"><a href=\"" + E2Client.BlankDocumentHtmlPath +
                      "?op=friend&amp;value=False&amp;author_id=" + Author.NodeId +
                      "&amp;author=" + HttpUtility.UrlEncode(Author.Title) +
                      "\" title=\"Add " + HttpUtility.HtmlEncode(Author.Title) + " to your Foes List\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/foeify.gif\" alt=\"Add " + HttpUtility.HtmlEncode(Author.Title) +
                      " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></a></li>\r\n");
      else
        output.Append("    <li class=\"NodeInactiveToolbarButton\"><span title=\"You cannot add " +
                      HttpUtility.HtmlEncode(Author.Title) +
                      " to your Foes List\"><img src=\"file://" +
                      Client.SkinsDirectory.Replace("\\", "/") +
                      Client.Configurations.Skin +
                      "/foeify.gif\" alt=\"You cannot add " +
                      HttpUtility.HtmlEncode(Author.Title) +
                      " to your Foes List\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">Foe</span></span></li>\r\n");

      output.Append("          </ul>\r\n        </div>\r\n");
      return output.ToString();
    }

    /// <summary>
    /// Writes the node back as XML using the element names LoadFromXml reads, in the order type,
    /// title, author, firmlinks, writeups, softlinks, nodelock, sametitles, and stores the result
    /// in Content before returning it.
    /// </summary>
    public override string GenerateContentFromProperties() {
      StringBuilder content = new StringBuilder();

      // createtime uses the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss); text values are escaped
      // with HtmlEncode, and writeup elements go directly under the root with no wrapper, matching
      // the writeup branch of LoadFromXml.
      content.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" +
                     "<node node_id=\"" + NodeId +
                     "\" createtime=\"" + CreateTime.ToString("s", E2Client.CultureInfo) +
                     "\" type_nodetype=\"" + NodeTypeId + "\" xmlns=\"http://www.everything2.com\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.everything2.com/?node_id=1259759\">\r\n" +
                     "\t<type>" + HttpUtility.HtmlEncode(NodeType) +
                     "</type>\r\n" +
                     "\t<title>" + HttpUtility.HtmlEncode(Title) +
                     "</title>\r\n" +
                     "\t<author user_id=\"" + Author.NodeId + "\">" + HttpUtility.HtmlEncode(Author.Title) +
                     "</author>\r\n" +
                     "\t<firmlinks>\r\n" +
                     firmLinks.GenerateContentFromProperties() +
                     "\t</firmlinks>\r\n" +
                     writeUps.GenerateContentFromProperties() +
                     "\t<softlinks>\r\n" +
                     softLinks.GenerateContentFromProperties() +
                     "\t</softlinks>\r\n" +
                     "<nodelock>" + HttpUtility.HtmlEncode(nodeLock) + "</nodelock>\r\n" +
                     "\t<sametitles>\r\n" +
                     sameTitles.GenerateContentFromProperties() +
                     "\t</sametitles>\r\n" +
                     "</node>");

      Content = content.ToString();
      return Content;
    }

    /// <summary>
    /// Assembles the HTML section for the node; it may first add a firm link, so calling it can
    /// change firmLinks.
    /// </summary>
    public override string GetHtml() {
      int value;
      // A title written as a plain positive whole number, such as "123", gets a firm link labelled
      // "node_id #123" unless firmLinks already contains that id. "0123" converts to 123 but fails
      // the round-trip string check, and non-numeric titles throw and are ignored by the empty
      // catch.
      try {
        value = Convert.ToInt32(Title);
        if (value.ToString() == Title && value > 0) {
          if (!firmLinks.Contains(value)) {
            firmLinks.Add(new E2Link(Client, value, "node_id #" + value));
          }
        }
      }
      catch { }

      StringBuilder output = new StringBuilder();
      // The NodeType goes into a CSS class name, followed by the base class's HTML and then the
      // toolbar.
      output.Append("  <div class=\"Node NodeType_" + HttpUtility.HtmlEncode(NodeType) + "\">\r\n" + base.GetHtml() + GetHtmlToolbar());
      if (firmLinks.Count > 0) {
        output.Append("    <div class=\"FirmLinks\">\r\n" +
                      "      <h2>Were you looking for this instead?</h2>\r\n" +
                      firmLinks.GetHtml() +
                      "    </div>\r\n");
      }

      //Handle Same Titles here.
      if (sameTitles.Count > 0) output.Append(sameTitles.GetHtml());

      // A single writeup on a node typed "writeup" gets a note naming its author and parent, plus
      // a link that loads the parent node; any other non-empty list gets a writeup count and an
      // author index.
      if (writeUps.Count == 1 && DataFormatter.IsEqual(NodeType, "writeup")) {
        output.Append("    <div class=\"NodeAuthors\">\r\n" +
                      "      You are only viewing 1 writeup by <cite>" + HttpUtility.HtmlEncode(writeUps[0].Author.Title) + "</cite> in <cite>" +
                      HttpUtility.HtmlEncode(writeUps[0].Parent.Title) +
                      "</cite>.<br />\r\n" +
                      "      <a class=\"PipeLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" +
                      writeUps[0].Parent.NodeId + "\" title=\"" + HttpUtility.HtmlEncode(writeUps[0].Parent.Title) +
                      "\">View all writeups in this node</a>\r\n    </div>\r\n");
      }
      else if (writeUps.Count > 0) {
        output.Append("    <div class=\"NodeAuthors\">\r\n");
        // Singular wording for exactly one writeup, which is reached only when the node type is
        // not "writeup".
        if (writeUps.Count == 1)
          output.Append("      This node contains 1 writeup by:\r\n");
        else
          output.Append("      This node contains " + writeUps.Count + " writeups by:\r\n");
        output.Append("      <ul>\r\n");
        // Each author links to the in-page #author_ anchor; Friends is checked before Foes, so a
        // name on both lists is styled as a friend.
        foreach (WriteUp writeUp in writeUps) {
          string authorTitle = HttpUtility.HtmlEncode(writeUp.Author.Title);
          if (Client.Configurations.Friends.Contains(writeUp.Author.Title))
            output.Append("        <li><a class=\"Friend\" href=\"#author_" + authorTitle +
                          "\" title=\"Jump to the writeup by " + authorTitle + "\">" + authorTitle +
                          "</a></li>\r\n");
          else if (Client.Configurations.Foes.Contains(writeUp.Author.Title))
            output.Append("        <li><a class=\"Foe\" href=\"#author_" + authorTitle +
                          "\" title=\"Jump to the writeup by " + authorTitle + "\">" + authorTitle +
                          "</a></li>\r\n");
          else
            output.Append("        <li><a href=\"#author_" + authorTitle + "\" title=\"Jump to the writeup by " +
                          authorTitle + "\">" + authorTitle + "</a></li>\r\n");
        }
        output.Append("      </ul>\r\n    </div>\r\n");
      }

      // Writeups follow the author index, then comes the soft link table, coloured between the
      // configured start and end colours.
      output.Append(writeUps.GetHtml() + "\r\n" + GetSoftLinkHtml(Client.Configurations.SoftLinkStartColor, Client.Configurations.SoftLinkEndColor));
      // The lock text goes through UnparseLinks and then ParseLinks before being wrapped in its
      // div.
      if (!String.IsNullOrEmpty(nodeLock)) {
        string lockHtml;
        lockHtml = DataFormatter.UnparseLinks(Client, nodeLock);
        lockHtml = DataFormatter.ParseLinks(lockHtml);
        output.Append("    <div class=\"NodeLock\">" + lockHtml + "</div>\r\n");
      }
      output.Append("  </div>\r\n");
      return output.ToString();
    }

    /// <summary>
    /// Renders soft links as a centred table with four cells per row and background colours
    /// stepping linearly from start towards end; returns an empty string when there are no soft
    /// links.
    /// </summary>
    public string GetSoftLinkHtml(Color start, Color end) {
      byte r = start.R;
      byte g = start.G;
      byte b = start.B;
      float rStep = 0;
      float gStep = 0;
      float bStep = 0;

      if (SoftLinks.Count > 0) {
        // The channel difference is divided as integers before being stored as a float, so each
        // step is truncated toward zero. For example, start R 0, end R 255 and 4 links give a step
        // of 63 and reds 0, 63, 126, 189, so the last cell stops short of end.
        rStep = (end.R - start.R)/SoftLinks.Count;
        gStep = (end.G - start.G)/SoftLinks.Count;
        bStep = (end.B - start.B)/SoftLinks.Count;
      }
      else return "";

      string fontColor = "#000000";
      StringBuilder output = new StringBuilder();

      output.Append("  <div class=\"SoftLinks\">\r\n    <table align=\"center\">\r\n");

      //Start a new row every 4 items
      for (int i = 0; i < softLinks.Count; i++) {
        // Index 0 opens the first row; each later multiple of 4 closes the previous row and opens
        // the next. For example, 6 links make rows of 4 and 2, and the last row is closed after
        // the loop.
        if (i%4 == 0) {
          if (i != 0) output.Append("      </tr>\r\n");
          output.Append("      <tr>\r\n");
        }

        r = (byte) (start.R + rStep*i);
        g = (byte) (start.G + gStep*i);
        b = (byte) (start.B + bStep*i);
        // Channels whose sum is above 0x17F are treated as light and get black text; darker
        // backgrounds get white text.
        if ((r + g + b) > 0x17F) fontColor = "#000000";
        else fontColor = "#FFFFFF";
        // Each channel is written in hex and padded with "0" to two characters, so the three
        // channels together form a six-digit colour code.
        output.Append("        <td align=\"center\" style=\"background-color:#" + DataFormatter.PadString(r.ToString("X", E2Client.CultureInfo), "0", 2) +
                      DataFormatter.PadString(g.ToString("X", E2Client.CultureInfo), "0", 2) +
                      DataFormatter.PadString(b.ToString("X", E2Client.CultureInfo), "0", 2) + "\">\r\n          <a style=\"color:" + fontColor +
                      "\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" +
                      softLinks[i].NodeId + "\">" + HttpUtility.HtmlEncode(softLinks[i].Title) + "</a>\r\n        </td>\r\n");
      }

      output.Append("      </tr>\r\n    </table>\r\n  </div>\r\n");

      return output.ToString();
    }
    #endregion
    #endregion
  }
}
