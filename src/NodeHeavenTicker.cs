namespace E2Explorer
{
	using System;
	using System.Collections;
	using System.Text;
	using System.Web;
	using System.Windows.Forms;
	using System.Xml;
	using System.Threading;
	using System.Net;

	/// <summary>
	/// Node Heaven XML ticker
	/// </summary>
	public class NodeHeavenTicker : Ticker {
		private int parameterVisitNodeId=0;
		private ArrayList nodeAngels=new ArrayList();

		/// <summary>
		/// Node Heaven XML ticker constructor
		/// </summary>
		/// <param name="client">parent E2 Client</param>
		/// <param name="tickerInterfaces">collection of possible xml interfaces</param>
		/// <param name="doLoadFromCache">whether or not to load the cached version of this ticker</param>
		public NodeHeavenTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) : base(client, tickerInterfaces, doLoadFromCache) {}
		
		/// <summary>
		/// Gets a collection of active node angels in E2
		/// </summary>
		public ArrayList NodeAngels {
			get {
				return nodeAngels;
			}
		}

		/// <summary>
		/// Set this value to a >0 value if you want to visit a node through REZ
		/// </summary>
		public int ParameterVisitNodeId {
			get {
				return parameterVisitNodeId;
			}
			set {
				parameterVisitNodeId=value;
			}
		}

		/// <summary>
		/// Overrides the Ticker::RequestFromServer to allow for 'node' instead of 'node_id'
		/// </summary>
		/// <returns>HttpStatusCode</returns>
		public override HttpStatusCode RequestFromServer() {
			string uriStr="?";
			// A positive NodeId is sent as node_id; otherwise the Title is appended as it stands
			// as the node parameter.
			if (NodeId>0) {
				uriStr += "node_id="+NodeId+"&";
			} else {
				uriStr += "node="+Title+"&";
			}

			// visitnode_id is added only for a positive id, so zero means a plain list request.
			if (ParameterVisitNodeId > 0) {
				uriStr += "visitnode_id=" + HttpUtility.UrlEncode(ParameterVisitNodeId.ToString(E2Client.CultureInfo)) + "&";
			}

			// make the request to the server
			return RequestFromServer(new Uri(Client.User.Server.ToString()+uriStr));
		}

		/// <summary>
		/// Overrides the Ticker::AutoRefresh to save the parent ticker, and then continue to load and save each node angels child node
		/// </summary>
		protected override void AutoRefresh() {
			// allow the thread to kill itself
			Thread.Sleep(0);

			// Cleared at the start so an abort left over from an earlier run does not end this
			// loop at once.
			IsAborted=false;
			CurrentRefreshInterval=MinRefreshInterval;
			// Seeded with a time string, which never equals the angel-count string that
			// LoadFromXml stores, so the first pass halves the interval.
			PreviousRequestIdentifier=DateTime.Now.ToString(E2Client.CultureInfo);
			while(!IsAborted) {

				// make the request
				ParameterVisitNodeId=0;
				// The visit id is reset first so the list request is not taken as a visit to the
				// last angel.
				RequestFromServer();

				// Only angels with no text yet are fetched. LoadFromXml appends a space to visited
				// text, so an angel is fetched once even if the server sends it empty.
				foreach (NodeAngel node in nodeAngels) {
					if (node.DocText.Length<=0) {
						parameterVisitNodeId=node.NodeId;
						RequestFromServer();
						// Spreads the visits over the interval plus one second each, e.g. a 60 s
						// interval with 5 angels waits 60000/6+1000 = 11000 ms.
						Thread.Sleep(CurrentRefreshInterval*1000/(nodeAngels.Count+1)+1000);
					}
				}

				// save this ticker to disk...
				SaveToDisk(Client.WorkingDirectory+DataFormatter.GetValidFileName(Title)+".xml", false);

				// A changed angel count halves the interval, e.g. 120 to 60 to 30, clamped at
				// MinRefreshInterval. No change jumps straight to MaxRefreshInterval.
				if (RequestIdentifier!=PreviousRequestIdentifier) {
					CurrentRefreshInterval/=2;
				} else {
					CurrentRefreshInterval=MaxRefreshInterval;
				}
				if (CurrentRefreshInterval < MinRefreshInterval)
					CurrentRefreshInterval=MinRefreshInterval;
				else if (CurrentRefreshInterval > MaxRefreshInterval)
					CurrentRefreshInterval=MaxRefreshInterval;
				PreviousRequestIdentifier=RequestIdentifier;
				Thread.Sleep(CurrentRefreshInterval*1000);
			}
		}

		/// <summary>
		/// Renders the XHTML of the Ticker for display in the Explorer
		/// </summary>
		/// <returns>XHTML String</returns>
		public override string GetHtml() {
			StringBuilder html = new StringBuilder();
				html.Append("<script type=\"text/javascript\"><!--\r\nfunction DisplayNodeAngel(nodeId){\r\n var content = document.getElementById('NodeAngelContent_'+nodeId);\r\n if (content.style.display=='none'){\r\n  content.style.display='block';\r\n  document.getElementById('NodeAngelLink_'+nodeId).innerHTML='Hide Content';\r\n }else{\r\n  content.style.display='none';\r\n  document.getElementById('NodeAngelLink_'+nodeId).innerHTML='Display Content';\r\n }\r\n}\r\n//-->\r\n</script>\r\n<h3>Node Heaven</h3>\r\n<div class=\"NodeHeaven\">\r\n");
				string content;
				// The Maintenance ticker must be a MaintenanceNodesTicker or this cast throws.
				MaintenanceNodesTicker tickerMaintenance=(MaintenanceNodesTicker)Client.Tickers[TickerType.Maintenance];
				// First pass lists angels whose parent title is not a maintenance node, and the
				// second pass lists the rest, so maintenance angels always come last.
				foreach (object node in nodeAngels) {
					NodeAngel nodeAngel=(NodeAngel) node;
					
					if (!tickerMaintenance.MaintenanceNodes.Contains(DataFormatter.GetParentTitle(nodeAngel.Title))) {
						content="<em>Node not loaded yet...</em>";
						if (nodeAngel.DocText.Length>0)
							content=nodeAngel.DocText;
						// The title must contain "(", or LastIndexOf gives -1 and Substring
						// throws. For example, "Foo (idea)" links to "Foo".
						html.Append("<div class=\"NodeAngel\">\r\n<b>Title:</b> "+HttpUtility.HtmlEncode(nodeAngel.Title)+
							" - <a href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.HtmlAttributeEncode(nodeAngel.Title.Substring(0,nodeAngel.Title.LastIndexOf("(")).Trim())+"\">Visit Existing Node</a><br />\r\n"+
							"<b>Create Time:</b> "+nodeAngel.CreateTime.ToString()+"<br />\r\n"+
							"<b>Node ID:</b> "+nodeAngel.NodeId+"<br />\r\n"+
							"<b>Reputation:</b> "+nodeAngel.Reputation+"<br />\r\n"+
							"<b>Content:</b> <a id=\"NodeAngelLink_"+nodeAngel.NodeId+"\" href=\"JavaScript:void(0);\" onclick=\"JavaScript:DisplayNodeAngel("+nodeAngel.NodeId+");\">Display Content</a>\r\n"+
							"<div class=\"NodeAngelContent\" id=\"NodeAngelContent_"+nodeAngel.NodeId+"\" style=\"display:none;\">"+
							"<table><tr><td>"+DataFormatter.UnparseLinks(Client, content)+"</td></tr></table>"+
							"<textarea style=\"width:99%\" rows=\"5\">"+HttpUtility.HtmlEncode(nodeAngel.DocText)+"</textarea>"+
							"</div>\r\n</div>\r\n");
					}
				}
				foreach (object node in nodeAngels) {
					NodeAngel nodeAngel=(NodeAngel) node;
					
					if (tickerMaintenance.MaintenanceNodes.Contains(DataFormatter.GetParentTitle(nodeAngel.Title))) {
						content="<em>Node not loaded yet...</em>";
						if (nodeAngel.DocText.Length>0)
							content=nodeAngel.DocText;
						html.Append("<div class=\"NodeAngel\">\r\n<b>Title:</b> "+HttpUtility.HtmlEncode(nodeAngel.Title)+
							" - <a href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.HtmlAttributeEncode(nodeAngel.Title.Substring(0,nodeAngel.Title.LastIndexOf("(")).Trim())+"\">Visit Existing Node</a><br />\r\n"+
							"<b>Create Time:</b> "+nodeAngel.CreateTime.ToString()+"<br />\r\n"+
							"<b>Node ID:</b> "+nodeAngel.NodeId+"<br />\r\n"+
							"<b>Reputation:</b> "+nodeAngel.Reputation+"<br />\r\n"+
							"<b>Content:</b> <a id=\"NodeAngelLink_"+nodeAngel.NodeId+"\" href=\"JavaScript:void(0);\" onclick=\"JavaScript:DisplayNodeAngel("+nodeAngel.NodeId+");\">Display Content</a>\r\n"+
							"<div class=\"NodeAngelContent\" id=\"NodeAngelContent_"+nodeAngel.NodeId+"\" style=\"display:none;\">"+
							"<table><tr><td>"+DataFormatter.UnparseLinks(Client, content)+"</td></tr></table>"+
							"<textarea style=\"width:99%\" rows=\"5\">"+HttpUtility.HtmlEncode(nodeAngel.DocText)+"</textarea>"+
							"</div>\r\n</div>\r\n");
					}
				}
				html.Append("</div>\r\n");
			return html.ToString();
		}

		/// <summary>
		/// Clears the ticker and resets its parameters
		/// </summary>
		public override void Clear() {
			base.Clear();
			ParameterVisitNodeId=0;
			// Runs after base.Clear so this default title is the one that remains.
			Title="Node Heaven XML Ticker";
		}

		/// <summary>
		/// Saves the current ticker to file on disk, clears the current content first
		/// </summary>
		/// <param name="filePath">Complete path to save file to</param>
		/// <param name="confirmOverwrite">Whether or not to ask before overwriting</param>
		/// <returns>Whether or not the ticker saved successfully</returns>
		public override bool SaveToDisk(string filePath, bool confirmOverwrite) {
			Content=String.Empty;
			return base.SaveToDisk(filePath, confirmOverwrite);
		}

		/// <summary>
		/// Generate XML content from properties
		/// </summary>
		/// <returns>Generated XML content</returns>
		public override string GenerateContentFromProperties() {
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<nodeheaven>\r\n");
			// get the contents of the nodes
			foreach (NodeAngel e2node in nodeAngels) {
				xml.Append(e2node.GenerateContentFromProperties());
			}
			xml.Append("</nodeheaven>\r\n");
			// The XML is kept in Content as well as returned.
			Content=xml.ToString();
			return Content;
		}

		/// <summary>
		/// Loads the properties of the ticker from the xml document
		/// </summary>
		/// <param name="xmlDocument">Xml document containing properties needed for this ticker</param>
		/// <returns>Whether or not the load succeeded</returns>
		public override bool LoadFromXml(XmlDocument xmlDocument) {
			// A null document returns false and leaves the angel list untouched.
			if (xmlDocument==null)
				return false;
			// found indicator
			bool foundAll=true;

			NodeAngel node=null;
			NodeAngel existingNode=null;
			// find all the nodes
			foreach (XmlNode tickerXmlNode in xmlDocument.DocumentElement.ChildNodes) {
				try {
					if (DataFormatter.IsEqual(tickerXmlNode.Name, "nodeangel")) {
						node=new NodeAngel();
						// The visit id tells the angel whether this response is a visit to it.
						node.LoadFromXml(tickerXmlNode, ParameterVisitNodeId);

						existingNode=null;
						// if node already exists, then update the contents
						foreach (NodeAngel nodeExists in nodeAngels) {
							// Angels are matched by NodeId and updated in place, so list order and
							// object identity survive a refresh.
							if (nodeExists.NodeId==node.NodeId) {
								existingNode=nodeExists;
								break;
							}
						}
						// assign the items
						if (existingNode==null) {
							nodeAngels.Add(node);
						} else {
							existingNode.CreateTime=node.CreateTime;
							// Empty text from a list response never wipes loaded text. The
							// trailing space makes visited text non-empty, which stops AutoRefresh
							// from fetching it again.
							if (node.DocText.Length>0 || ParameterVisitNodeId>0)
								existingNode.DocText=node.DocText+" ";
							existingNode.NodeId=node.NodeId;
							existingNode.Reputation=node.Reputation;
							existingNode.Title=node.Title;
						}
					} else {
						// Unknown tags are logged but do not make the load report failure.
						Client.LogError("Invalid xml tag found in NodeHeavenTicker <"+tickerXmlNode.Name+">", NodeId, Title, new XmlException());
					}
				} catch (Exception e) {
					// A bad element is logged and skipped, the rest still load, and the method
					// returns false.
					Client.LogError("", NodeId, Title, e);
					foundAll=false;
				}
			}

			LastUpdate=DateTime.Now;
			OutputHtml();
			// The angel count becomes the change marker AutoRefresh compares. This method only
			// adds angels, so the count never drops here.
			RequestIdentifier=nodeAngels.Count.ToString(E2Client.CultureInfo);
			return foundAll;
		}
	}
}
