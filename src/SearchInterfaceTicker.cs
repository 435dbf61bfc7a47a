/*
 * Runs a keyword search as a ticker. RequestFromServer sends the node id or title with optional
 * keywords and type restriction. LoadFromXml reads back the searched keywords, the node type and a
 * searchresults list, and GetHtml renders a toolbar, the base ticker HTML and a paragraph with the
 * results. The parameter fields are inputs for the request, while Keywords, SearchNodeType,
 * SearchNodeTypeId and SearchResults hold what the server returned. Clear resets both groups and
 * is called at the start of each load.
 */
using System;
using System.Web;
using System.Xml;
using System.Net;

namespace E2Explorer
{
    /// <summary>
    /// Summary description for SearchInterface.
    /// </summary>
    public class SearchInterfaceTicker : Ticker
    {
        /// <summary>
        /// Public input for the next request. Clear empties it, so it has to be set after any load
        /// and before the request that should use it.
        /// </summary>
        public string ParameterKeywords;
        string ParameterTypeRestrict;

        string Keywords;
        string SearchNodeType;
        int SearchNodeTypeId;
        /// <summary>
        /// Replaced with a new collection on each Clear, so results from a previous load never
        /// carry over.
        /// </summary>
        E2LinkCollection SearchResults;

        #region Constructor
        public SearchInterfaceTicker(E2Client client, XmlInterfacesTicker tickerInterface, bool doLoadFromCache)
            : base(client, tickerInterface, doLoadFromCache)
        {
        }
        #endregion
        #region Properties

        #endregion
        #region Methods
        public override void Clear()
        {
            base.Clear();
            Title = "E2 XML Search Interface";
            ParameterKeywords = string.Empty;
            ParameterTypeRestrict = string.Empty;
            Keywords = string.Empty;
            SearchNodeType = string.Empty;
            SearchNodeTypeId = 0;
            SearchResults = new E2LinkCollection(Client);
        }

        /// <summary>
        /// Uses node_id for a positive NodeId and the Title as the node name otherwise, then adds
        /// keywords and typerestrict, URL-encoded, when they are non-empty.
        /// </summary>
        public override HttpStatusCode RequestFromServer()
        {
            string parameters = "?";
            if (NodeId>0)
                parameters += "node_id=" + NodeId + "&";
            else 
                parameters += "node=" + Title + "&";

            if (!string.IsNullOrEmpty(ParameterKeywords))
                parameters += "keywords=" + HttpUtility.UrlEncode(ParameterKeywords) + "&";

            // The trailing ampersand is trimmed after this step. Because node_id or node is always
            // appended with one, that check always holds, so for example ?node_id=42&keywords=cat&
            // becomes ?node_id=42&keywords=cat.
            if (!string.IsNullOrEmpty(ParameterTypeRestrict))
                parameters += "typerestrict=" + HttpUtility.UrlEncode(ParameterTypeRestrict) + "&";

            // remove extra trailing &
            if(parameters.IndexOf("&")>=0)
                parameters = parameters.Substring(0, parameters.Length - 1);

            return RequestFromServer(new Uri(Client.User.Server.ToString() + parameters));
        }
        public override string GenerateContentFromProperties()
        {
            return "";/* not dynamic */
        }

        /// <summary>
        /// Unknown elements at either level are logged and skipped rather than failing the load.
        /// The method returns true whenever the document is non-null.
        /// </summary>
        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                return false;

            Clear();
            foreach (XmlNode xmlChildNode in xmlDocument.DocumentElement.ChildNodes)
            {
                if (DataFormatter.IsEqual(xmlChildNode.Name, "searchinfo"))
                {
                    foreach (XmlNode xmlSearchInfoChildNode in xmlChildNode.ChildNodes)
                    {
                        if (DataFormatter.IsEqual(xmlSearchInfoChildNode.Name, "keywords"))
                        {
                            Keywords = xmlSearchInfoChildNode.InnerText;
                        }

                        else if (DataFormatter.IsEqual(xmlSearchInfoChildNode.Name, "search_nodetype"))
                        {
                            // Only a node_id attribute is read and any other attribute is logged.
                            // The element's text is still taken as the node type name either way.
                            foreach (XmlAttribute xmlAttribute in xmlSearchInfoChildNode.Attributes)
                            {
                                if (DataFormatter.IsEqual(xmlAttribute.Name, "node_id"))
                                    SearchNodeTypeId = DataFormatter.ConvertToInt32(xmlAttribute.Value);
                                else
                                    Client.LogError("Invalid xml attribute found in searchinterface.searchinfo.search_nodetype: " + xmlAttribute.Name, NodeId, Title, new XmlException()); 
                            }
                            SearchNodeType = xmlSearchInfoChildNode.InnerText;
                        }
                        else
                        {
                            Client.LogError("Invalid xml tag found in searchinterface.searchinfo <" + xmlSearchInfoChildNode.Name + ">", NodeId, Title, new XmlException()); 
                        }
                    }
                }
                else if (DataFormatter.IsEqual(xmlChildNode.Name, "searchresults"))
                {
                    // Parsing of the result links is handed to the collection created by Clear.
                    SearchResults.LoadFromXml(xmlChildNode);
                }
                else
                    Client.LogError("Invalid xml tag found in searchinterface <" + xmlChildNode.Name + ">", NodeId, Title, new XmlException());
            }
            return true;
        }

    /// <summary>
    /// Builds a fixed toolbar block of five links, each pointing at the client's blank document
    /// path with an op query and showing a 16 by 16 icon and a label.
    /// </summary>
    private string GetHtmlToolbar()
    {
        return @"<div class=""NodeToolbar"">
  <a href=""" + E2Client.BlankDocumentHtmlPath + @"?op=ITEM1""><img src=""ITEM1"" alt=""ITEM1DESCRIPTION"" height=""16"" width=""16""><span class=""ToolbarButtonText"">ITEM1DESCRIPTION</span></a><a href=""" + E2Client.BlankDocumentHtmlPath + @"?op=ITEM2""><img src=""ITEM2"" alt=""ITEM2DESCRIPTION"" height=""16"" width=""16""><span class=""ToolbarButtonText"">ITEM2DESCRIPTION</span></a><a href=""" + E2Client.BlankDocumentHtmlPath + @"?op=ITEM3""><img src=""ITEM3"" alt=""ITEM3DESCRIPTION"" height=""16"" width=""16""><span class=""ToolbarButtonText"">ITEM3DESCRIPTION</span></a><a href=""" + E2Client.BlankDocumentHtmlPath + @"?op=ITEM4""><img src=""ITEM4"" alt=""ITEM4DESCRIPTION"" height=""16"" width=""16""><span class=""ToolbarButtonText"">ITEM4DESCRIPTION</span></a><a href=""" + E2Client.BlankDocumentHtmlPath + @"?op=ITEM5""><img src=""ITEM5"" alt=""ITEM5DESCRIPTION"" height=""16"" width=""16""><span class=""ToolbarButtonText"">ITEM5DESCRIPTION</span></a>
</div>
";
    }

    public override string GetHtml()
    {
        // The parts come in this order: toolbar, base ticker HTML, then the results section.
        // Keywords is HTML-encoded, so a search such as a<b shows as typed instead of being read
        // as markup.
        return GetHtmlToolbar() +
            base.GetHtml() +  
            @"<div class=""SubNodeContent"">
  <p>Here are the nodes that were found when searching for &quot;<em>" + HttpUtility.HtmlEncode(Keywords) + @"&quot;</em>:</p>
  <div class=""SearchResults"">
" + SearchResults.GetHtml() + @"  </div>
</div>
";

    }
    #endregion
    }
}
