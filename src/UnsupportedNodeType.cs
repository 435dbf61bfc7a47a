/*
 * Holds a node whose type the client has no dedicated class for, keeping the basic node fields
 * plus an info text. LoadFromXml reads the id, create time and type id attributes, then the type,
 * title, author and info child elements, and adds the node to the client cache when it succeeds.
 * GetHtml takes the base HTML and adds a highlighted notice box. Whether that box offers a title
 * search or explains the offline state depends on the log-on status.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
  public class UnsupportedNodeType : SuperDoc
  {
    private string info = string.Empty;

    public UnsupportedNodeType( E2Client client )
      : base(client )
    {
      NodeType = "UnsupportedNodeType";
    }

    public UnsupportedNodeType( E2Client client, NodeBase node )
      : base(client, node )
    {
      // When Content is empty, the content is built from the properties; otherwise the properties
      // are parsed from the content of the node that was passed in.
      if ( string.IsNullOrEmpty( Content ) )
        GenerateContentFromProperties();
      else
      {
        // A null client stops the constructor here and leaves the properties unparsed.
        if ( client == null )
          return;

        if ( node == null )
          node = new UnsupportedNodeType(client );

        GeneratePropertiesFromContent( node.Content );
      }
    }

    public string Info
    {
      get { return info; }
      set
      {
        // A null value is ignored; anything else is trimmed before it is kept.
        if ( value != null )
          info = value.Trim();
      }
    }

    public override void Clear()
    {
      info = string.Empty;

      base.Clear();
    }

    #region Node Modification Methods

    protected override string GetHtmlToolBar()
    {
      // This node type gets an empty toolbar, so no modification actions are offered for it.
      return "";
    }

    #endregion

    #region XML-related Methods

    public override bool LoadFromXml( XmlDocument xmlDocument )
    {
      if ( xmlDocument == null )
        return false;

      try
      {
        XmlNode documentNode = xmlDocument.DocumentElement;

        // A missing attribute makes .Value throw a NullReferenceException. The catch below logs it
        // and returns false, and the node is not cached.
        NodeId = DataFormatter.ConvertToInt32( documentNode.Attributes[ "node_id" ].Value );
        CreateTime = DataFormatter.ConvertToDateTime( documentNode.Attributes[ "createtime" ].Value );
        NodeTypeId = DataFormatter.ConvertToInt32( documentNode.Attributes[ "type_nodetype" ].Value );

        foreach ( XmlNode documentSubNode in documentNode.ChildNodes )
        {
          if ( DataFormatter.IsEqual( documentSubNode.Name, "type" ) )
            NodeType = documentSubNode.InnerText;
          else if ( DataFormatter.IsEqual( documentSubNode.Name, "title" ) )
            Title = documentSubNode.InnerText;
          else if ( DataFormatter.IsEqual( documentSubNode.Name, "author" ) )
          {
            // The author element must carry a user_id attribute; if it does not, the whole load
            // fails through the catch.
            Author.NodeId = DataFormatter.ConvertToInt32( documentSubNode.Attributes[ "user_id" ].Value );
            Author.Title = documentSubNode.InnerText;
          }
          else if ( DataFormatter.IsEqual( documentSubNode.Name, "info" ) )
            Info = documentSubNode.InnerText;
          else
            Client.LogError( "Invalid xml tag found in unsupported node type (" + NodeType + ") <" + documentSubNode.Name + ">",
                             NodeId, Title, new XmlException() );
        }

        // Runs only after every child element has been read without an exception.
        Client.Cache.Add( this, true );

        return true;
      }
      catch ( Exception err )
      {
        Client.LogError( "", NodeId, Title, err );

        return false;
      }
    }

    #endregion

    public override string GetHtml()
    {
      string doctext = DocText;
      // DocText and Info both go through UnparseLinks and then ParseLinks before they are placed
      // into the HTML.
      doctext = DataFormatter.UnparseLinks( Client, doctext );
      doctext = DataFormatter.ParseLinks( doctext );

      string info = Info;
      info = DataFormatter.UnparseLinks( Client, info );
      info = DataFormatter.ParseLinks( info );

      StringBuilder output = new StringBuilder();
      output.Append( base.GetHtml() +
      "<div class=\"BoxHighlight\">\r\n" +
      "<p><big><b>NOTE: This node type (" + HttpUtility.HtmlEncode( NodeType ) + ") is either not supported by E2's [xmltrue] interface, is not supported by " +
      "the E2 Explorer, or you are not online and therefore this content may not display correctly.</b></big></p>\r\n" );

      // The test uses the raw Info property, but the text it appends is the link-processed copy
      // held in the local variable.
      if ( Info.Length > 0 )
      {
        output.Append( "<p><b>Informational Notice from E2</b></p>\r\n" +
        "<div>" + info + "</div>\r\n" );
      }

      // When the client is logged on only locally, the notice explains that it could not reach the
      // server. Otherwise the notice offers a search link built from RequestedTitle, URL-encoded
      // and with "%20*" appended, so a title like "foo" is searched as "foo *".
      if ( Client.LogOnStatus == E2Client.AuthenticationStatus.LoggedOnLocally )
      {
        output.Append( "<p><b>Informational Notice from the E2 Explorer</b></p>\r\n" +
        "<p>Because you were not able to log into the server, this node could not be displayed properly.</p>\r\n" );
      }
      else
      {
        output.Append( "<p><b>Options</b></p>\r\n" +
        "<ul>\r\n" +
          "<li><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;title=" + HttpUtility.UrlEncode( RequestedTitle ) +
            "%20*\">Search for nodes containing &quot;" + HttpUtility.HtmlEncode( RequestedTitle ) + "&quot;</a></li>\r\n" +
          "<li>Try using different search keywords</li>\r\n" +
        "</ul>" );
      }

      output.Append( "</div>\r\n" +
      "<div class=\"SubNodeContent\">\r\n" + doctext + "\r\n" +
      "</div>\r\n" );

      return output.ToString();
    }
  }
}
