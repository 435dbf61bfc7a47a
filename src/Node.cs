/*
 * Node holds four request parameters that Clear resets, and builds the request URL from them. The
 * two public RequestFromServer overloads start the query with a title or a node id plus the
 * display type. The private overload appends lastnode_id and the flags, then calls
 * RequestFromServer with a Uri. LoadFromXml reads id, create time, type id, type, title and author
 * from the root element, and GenerateContentFromProperties writes those same fields back as XML.
 * CreateInstance picks the subclass from the NodeType string.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer
{
  /// <summary>
  /// The generic node every page starts as: it fetches a node by id or by title and reads the
  /// fields every node has. CreateInstance then makes the class that fits the node's type.
  /// </summary>
  public class Node : NodeBase
  {
    #region Member Variables
    string parameterDisplayType;
    bool parameterLinksNoParse;
    bool parameterNoFindings;
    bool parameterNoSuperDocs;
    #endregion

    #region Constructors

    public Node(E2Client client) : base(client)
    {
    }

    public Node(E2Client client, NodeBase node) : base(client, node)
    {
    }

    #endregion

    #region Properties
    public string ParameterDisplayType
    {
      get { return parameterDisplayType; }
      // A null value is ignored, so the display type keeps its previous value, "xmltrue" after
      // Clear.
      set { if (value != null) parameterDisplayType = value; }
    }

    public bool ParameterLinksNoParse
    {
      get { return parameterLinksNoParse; }
      set { parameterLinksNoParse = value; }
    }

    public bool ParameterNoFindings
    {
      get { return parameterNoFindings; }
      set { parameterNoFindings = value; }
    }

    public bool ParameterNoSuperDocs
    {
      get { return parameterNoSuperDocs; }
      set { parameterNoSuperDocs = value; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Makes the class that fits the node's type. A node with no type, such as one whose request
    /// failed, stays a generic Node.
    /// </summary>
    public static new Node CreateInstance(E2Client client, NodeBase node)
    {
      // A null node gives an empty Node, and a node with an empty type gives a Node copied from
      // it.
      if (node == null) return new Node(client);
      string nodeType = node.NodeType;
      if (String.IsNullOrEmpty(nodeType)) return new Node(client, node);
      // E2node and writeup pages both become E2Node; any other non-empty type not listed below
      // becomes UnsupportedNodeType.
      if (DataFormatter.IsEqual(nodeType, "e2node") || DataFormatter.IsEqual(nodeType, "writeup"))
        return new E2Node(client, node);
      if (DataFormatter.IsEqual(nodeType, "user")) return new User(client, node);
      if (DataFormatter.IsEqual(nodeType, "superdoc")) return new SuperDoc(client, node);
      if (DataFormatter.IsEqual(nodeType, "usergroup")) return new UserGroup(client, node);
      if (DataFormatter.IsEqual(nodeType, "room")) return new Room(client, node);
      return new UnsupportedNodeType(client, node);
    }

    public override void Clear()
    {
      // Defaults: display type xmltrue, links_noparse on, no_findings and no_superdocs off.
      parameterDisplayType = "xmltrue";
      parameterLinksNoParse = true;
      parameterNoFindings = false;
      parameterNoSuperDocs = false;
      base.Clear();
    }

    public override HttpStatusCode RequestFromServer(string title, string nodeType, int lastNodeId)
    {
      // Before the constructor of E2Client has made its user there is no server to ask.
      if (Client.User == null) return HttpStatusCode.ServiceUnavailable;
      // For example, title "foo" with type "user" gives the server followed by
      // "?node=foo&displaytype=xmltrue&type=user" before the common parameters are added.
      string request = Client.User.Server + "?node=" + title + "&displaytype=" + ParameterDisplayType;
      // The type parameter is added only when nodeType is non-empty.
      if (!String.IsNullOrEmpty(nodeType)) request += "&type=" + nodeType;
      return RequestFromServer(request, lastNodeId);
    }

    public override HttpStatusCode RequestFromServer(int nodeId, int lastNodeId)
    {
      if (Client.User == null) return HttpStatusCode.ServiceUnavailable;
      return RequestFromServer(Client.User.Server + "?node_id=" + nodeId + "&displaytype=" + ParameterDisplayType, lastNodeId);
    }

    private HttpStatusCode RequestFromServer(string request, int lastNodeId)
    {
      // A positive lastNodeId is sent as given; zero or a negative value falls back to
      // Client.GetLastNodeId().
      if (lastNodeId > 0)
        request += "&lastnode_id=" + lastNodeId;
      else
        request += "&lastnode_id=" + Client.GetLastNodeId();
      // Each flag adds its parameter with value 1 only when true; a false flag adds nothing.
      if (ParameterLinksNoParse) request += "&links_noparse=1";
      if (ParameterNoFindings) request += "&no_findings=1";
      if (ParameterNoSuperDocs) request += "&no_superdocs=1";
      // The Uri constructor throws a UriFormatException if the built string is not a valid URI.
      return RequestFromServer(new Uri(request));
    }

    public override bool GeneratePropertiesFromContent(string content)
    {
      // Content is parsed as XML through LoadFromXml, so its result is this method's result.
      return LoadFromXml(content);
    }

    public override string GenerateContentFromProperties()
    {
      StringBuilder docXml = new StringBuilder();
      // Text values are HTML-encoded, and the create time uses the sortable "s" format with
      // E2Client.CultureInfo, which is the form read back by LoadFromXml.
      docXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n" +
        "<node node_id=\"" + NodeId + "\" createtime=\"" + HttpUtility.HtmlAttributeEncode(CreateTime.ToString("s", E2Client.CultureInfo)) + "\" type_nodetype=\"" + NodeTypeId + "\">\r\n" +
        "\t<type>" + HttpUtility.HtmlEncode(NodeType) + "</type>\r\n" +
        "\t<title>" + HttpUtility.HtmlEncode(Title) + "</title>\r\n" +
        "\t<author user_id=\"" + Author.NodeId + "\">" + HttpUtility.HtmlEncode(Author.Title) + "</author>\r\n" +
        "</node>");

      Content = docXml.ToString();
      return Content;
    }

    /// <summary>
    /// Reads the fields every node has; the children only a subclass knows are left to it.
    /// </summary>
    public override bool LoadFromXml(XmlDocument xmlDocument)
    {
      if (xmlDocument == null) return false;

      XmlNode nodeNode = xmlDocument.DocumentElement;
      // Each attribute is read only if present, so a missing one leaves the field unchanged.
      if (nodeNode.Attributes["node_id"] != null)
        NodeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["node_id"].Value);
      if (nodeNode.Attributes["createtime"] != null)
        CreateTime = DataFormatter.ConvertToDateTime(nodeNode.Attributes["createtime"].Value);
      if (nodeNode.Attributes["type_nodetype"] != null)
        NodeTypeId = DataFormatter.ConvertToInt32(nodeNode.Attributes["type_nodetype"].Value);

      // Children other than type, title and author are skipped here.
      foreach (XmlNode xn in nodeNode.ChildNodes)
      {
        if (DataFormatter.IsEqual(xn.Name, "type"))
          NodeType = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "title"))
          Title = xn.InnerText;
        else if (DataFormatter.IsEqual(xn.Name, "author"))
        {
          // The author's id is set only when the attribute exists, but the author's title is
          // always replaced by the element's text.
          if (xn.Attributes["user_id"] != null)
            Author.NodeId = DataFormatter.ConvertToInt32(xn.Attributes["user_id"].Value);
          Author.Title = xn.InnerText;
        }
      }
      // True for any non-null document, whichever fields were found.
      return true;
    }
    #endregion
  }
}
