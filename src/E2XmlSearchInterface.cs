/*
 * Holds the result of a keyword search. LoadFromXml fills the keywords, node type and result links
 * from a searchinterface document, and GetHtml renders them below a toolbar and the base node's
 * HTML. Clear runs at the start of every load, so each load starts from fresh defaults and a new
 * empty result collection rather than merging with earlier data. Unknown tags and attributes are
 * logged through the client and skipped. Any exception ends the load and makes it return false.
 */
using System;
using System.Xml;
using System.Text;
using System.Web;

namespace E2Explorer
{
  public class E2XmlSearchInterface : Node
  {
    string parameterKeywords;
    string parameterTypeRestrict;
    string keywords;
    string searchNodeType;
    int    searchNodeTypeId;
    
    E2LinkCollection searchResults;



    // Constructors

    public E2XmlSearchInterface(E2Client client) : base(client) { }



    // Properties

    public E2LinkCollection SearchResults
    {
      get { return searchResults; }
      set{ searchResults=value; }
    }

    public int SearchNodeTypeId
    {
      get { return searchNodeTypeId; }
      set { searchNodeTypeId=value; }
    }

    public string SearchNodeType
    {
      get { return searchNodeType; }
      // Null is ignored and the previous value is kept, so after Clear these strings stay empty
      // rather than null.
      set { if(value!=null) searchNodeType=value; }
    }

    public string Keywords
    {
      get { return keywords; }
      set { if(value!=null) keywords=value; }
    }
  
    public string ParameterTypeRestrict
    {
      get { return parameterTypeRestrict; }
      set { if(value!=null) parameterTypeRestrict=value; }
    }

    public string ParameterKeywords
    {
      get { return parameterKeywords; }
      set { if(value!=null) parameterKeywords=value;
      }
    }



    // Member functions

    public override void Clear() 
    {
      // Sets fixed author and title defaults. CreateTime takes the local clock at the moment of
      // clearing, so every reload changes it.
      Author.Title    = "sample_noder";
      Author.NodeId   = E2Client.CreatorNodeId;
      CreateTime      = System.DateTime.Now;
      Title           = "Findings:";

      ParameterKeywords=string.Empty;
      ParameterTypeRestrict=string.Empty;
      Keywords        = string.Empty;

      SearchNodeType  = string.Empty;
      SearchNodeTypeId= 0;

      // A new collection is created rather than emptied, so a reference obtained earlier through
      // SearchResults keeps its old links.
      SearchResults   = new E2LinkCollection(Client);
    }


    /// <summary>
    /// Load the \"searchinterface\" node from an XML file:
    /// </summary>
    public override bool LoadFromXml(XmlDocument xmlDocument)
    {
      // Cancel operation if the XmlDocument parameter is null:
      if(xmlDocument==null)
        return false;

      // Clear old data before loading new:
      Clear();

      // Load from the \"searchinterface\" xml node:
      try
      {
        // Only direct children of the root element are inspected, and tag names are compared
        // case-insensitively with the client's culture. A document without a root element throws
        // here, and the catch turns that into a false return.
        foreach(System.Xml.XmlNode xn in xmlDocument.DocumentElement.ChildNodes)
        {
          if(string.Compare(xn.Name, "searchinfo", true, E2Client.CultureInfo)==0)
          {
            foreach(System.Xml.XmlNode xn2 in xn.ChildNodes)
            {
              if(string.Compare(xn2.Name, "keywords", true, E2Client.CultureInfo)==0)
              {
                Keywords = xn2.InnerText;
              }
              else if(string.Compare(xn2.Name, "search_nodetype", true, E2Client.CultureInfo)==0)
              {
                // node_id is the only accepted attribute and is converted through
                // DataFormatter.ConvertToInt32. Any other attribute is logged but does not stop
                // the load.
                foreach(System.Xml.XmlAttribute xa in xn2.Attributes)
                {
                  if(string.Compare(xa.Name, "node_id", true, E2Client.CultureInfo)==0)
                    SearchNodeTypeId = DataFormatter.ConvertToInt32(xa.Value);
                  else
                    Client.LogError("Invalid xml attribute found in searchinterface.searchinfo.search_nodetype:"+xa.Name, NodeId, Title, new System.Xml.XmlException());
                }

                // The element text becomes the type name, kept separately from the numeric id read
                // from the attribute.
                SearchNodeType = xn2.InnerText;
              }
              else
              {
                Client.LogError("Invalid xml tag found in searchinterface.searchinfo <"+xn2.Name+">", NodeId, Title, new System.Xml.XmlException());
              }
            }
          }
          else if(string.Compare(xn.Name, "searchresults", true, E2Client.CultureInfo)==0)
          {
            // Parsing of the result links is handed to the collection that Clear created just
            // before the loop.
            SearchResults.LoadFromXml(xn);
          }
          else
          {
            Client.LogError("Invalid xml tag found in searchinterface <"+xn.Name+">", NodeId, Title, new System.Xml.XmlException());
          }
        }
      }
      catch(Exception ex)
      {
        // Fields already filled before the exception stay in place, since Clear ran before the
        // loop began.
        Client.LogError("", NodeId, Title, ex);
        return false;
      }

      return true;
    }



    /// <summary>
    /// Builds a fixed row of five toolbar links, each pointing at the blank document path with an
    /// op query value. None of it depends on this node's data.
    /// </summary>
    string GetHtmlToolbar()
    {
      return "<div class=\"NodeToolbar\">\r\n" +
               "<a href=\""+E2Client.BlankDocumentHtmlPath+"?op=ITEM1\"><img src=\"ITEM1\" alt=\"ITEM1DESCRIPTION\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">ITEM1DESCRIPTION</span></a>" +
               "<a href=\""+E2Client.BlankDocumentHtmlPath+"?op=ITEM2\"><img src=\"ITEM2\" alt=\"ITEM2DESCRIPTION\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">ITEM2DESCRIPTION</span></a>" +
               "<a href=\""+E2Client.BlankDocumentHtmlPath+"?op=ITEM3\"><img src=\"ITEM3\" alt=\"ITEM3DESCRIPTION\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">ITEM3DESCRIPTION</span></a>" +
               "<a href=\""+E2Client.BlankDocumentHtmlPath+"?op=ITEM4\"><img src=\"ITEM4\" alt=\"ITEM4DESCRIPTION\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">ITEM4DESCRIPTION</span></a>" +
               "<a href=\""+E2Client.BlankDocumentHtmlPath+"?op=ITEM5\"><img src=\"ITEM5\" alt=\"ITEM5DESCRIPTION\" height=\"16\" width=\"16\"><span class=\"ToolbarButtonText\">ITEM5DESCRIPTION</span></a>\r\n" +
               "</div>\r\n";
    }


    public override string GetHtml()
    {
      StringBuilder content = new StringBuilder();

      content.Append(GetHtmlToolbar());
      // Order sets the layout: toolbar first, then the base node markup, then the results block.
      content.Append(base.GetHtml());

      // Keywords are HTML-encoded because they can come from loaded XML text. The markup from
      // SearchResults.GetHtml is inserted as it is.
      content.Append("<div class=\"SubNodeContent\">\r\n  <p>Here are the nodes that were found when searching for &quot;<em>"+HttpUtility.HtmlEncode(Keywords)+"&quot;</em>:</p>\r\n  <div class=\"SearchResults\">\r\n"+SearchResults.GetHtml()+"  </div>\r\n</div>\r\n");

      return content.ToString();
    }
  }
}
