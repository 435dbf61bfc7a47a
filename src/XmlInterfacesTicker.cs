/*
 * Keeps the server's list of XML ticker nodes, mapping each ticker title to a node id. On
 * construction the list is loaded from a cache file in the client's cache directory if one exists;
 * otherwise it is requested from the server and then saved there. LoadFromXml turns this and
 * xmlexport elements into E2Link entries, appends a Tracked Nodes Ticker entry and sets a
 * fingerprint. GetNodeId looks up a title, and GenerateContentFromProperties writes the list back
 * out as XML.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
	/// <summary>
	/// Provides interface to the file E2: XML Interfaces.
	/// </summary>
	public class XmlInterfacesTicker : Ticker
	{
		#region Declarations
		E2LinkCollection	tickers;
		#endregion

		#region Constructors
		public XmlInterfacesTicker ( E2Client client )
			: base( client, null, true )
		{
			if ( client == null ) throw new ArgumentException( "Client is null", "client" );

		    // The cache file name is the fixed Title passed through
		    // DataFormatter.GetValidFileName, plus .xml.
		    string sFullCacheFilePath = client.CacheDirectory + DataFormatter.GetValidFileName(Title) + ".xml";

            if (File.Exists(sFullCacheFilePath))
			    this.LoadFromXml(new Uri("file:///" + client.CacheDirectory.Replace( "\\", "/") + DataFormatter.GetValidFileName(Title) + ".xml"));
			else
			{
				RequestFromServer();
                SaveToDisk(sFullCacheFilePath, false);
			}
		}
		#endregion

		#region Properties
		public E2LinkCollection Tickers
		{
			get { return tickers; }
		}

		public override string Title
		{
			get { return "XML Interfaces Ticker"; }
			// The setter discards values, so Title stays fixed even where Clear or other code
			// assigns it.
			set{}
		}
		#endregion

		#region Overridden Methods

		public override void Clear ()
		{
			this.tickers	= new E2LinkCollection( Client );
			base.Clear ();
			this.Title		= "XML Interfaces Ticker";
		}

		public int GetNodeId ( string tickerTitle )
		{
			try
			{
				foreach ( E2Link node in this.Tickers )
				{
					// Returns 0 when no title matches or the lookup throws, so callers must treat
					// 0 as not found.
					if ( DataFormatter.IsEqual(node.Title, tickerTitle) ) return node.NodeId;
				}
			}
			catch ( Exception e )
			{
				Client.LogError( "Could not get nodeId", NodeId, Title, e );
			}

			return 0;
		}

		public override string GenerateContentFromProperties ()
		{
			System.Text.StringBuilder builder	= new System.Text.StringBuilder();

			builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<xmlcaps>\r\n");

			foreach ( E2Link node in this.Tickers )
			{
				// The entry matching this ticker's own title is written twice, once as this and
				// once as xmlexport.
				if ( DataFormatter.IsEqual( node.Title, Title ) ) builder.Append("\t<this node_id=\"" + node.NodeId + "\">" + HttpUtility.HtmlEncode(node.Title) + "</this>\r\n");
				builder.Append("\t<xmlexport node_id=\"" + node.NodeId + "\">" + HttpUtility.HtmlEncode(node.Title) + "</xmlexport>\r\n");
			}

			builder.Append("</xmlcaps>\r\n");

			Content	= builder.ToString();
			return Content;
		}

		public override bool LoadFromXml(XmlDocument xmlDocument)
		{
			if ( xmlDocument == null ) return false;

			this.Clear();

			E2Link	e2link;
			// Declared outside the loop, so an xmlexport with no node_id reuses the id of the one
			// before it.
			int		exportNodeId = 0;
			foreach ( XmlNode node in xmlDocument.DocumentElement.ChildNodes )
			{
				try
				{
					if ( DataFormatter.IsEqual( node.Name, "this" ) )
					{
						foreach ( XmlAttribute attribute in node.Attributes )
						{
							if ( DataFormatter.IsEqual( attribute.Name, "node_id" ) ) this.NodeId = DataFormatter.ConvertToInt32( attribute.Value );
							else Client.LogError(
									"Invalid xml attribute found in XmlInterfaces: " + attribute.Name,
									NodeId, this.Title, new XmlException() );
						}
		
						e2link	= new E2Link( Client, this.NodeId, node.InnerText );
						this.Tickers.Add( e2link );
					}
					else if ( DataFormatter.IsEqual( node.Name, "xmlexport" ) )
					{
						foreach ( XmlAttribute attribute in node.Attributes )
						{
							if ( DataFormatter.IsEqual( attribute.Name, "iface" ) ) { }
							else if ( DataFormatter.IsEqual( attribute.Name, "node_id" ) )
								exportNodeId = DataFormatter.ConvertToInt32( attribute.Value );
							else Client.LogError(
								"Invalid xml attribute found in XmlInterfaces.xmlexport: " + attribute.Name,
								NodeId, this.Title, new XmlException() );
						}

						e2link	= new E2Link( Client, exportNodeId, node.InnerText );
						this.Tickers.Add( e2link );
					}
					else Client.LogError( "Invalid xml tag found in XmlInterfaces <" + node.Name + ">"
						, NodeId, Title, new XmlException() );
				}
				catch ( Exception e )
				{
					Client.LogError( "", NodeId, Title, e );
					// One bad element stops the load with the list partly filled; the Tracked
					// Nodes entry, fingerprint and timestamp are then not set.
					return false;
				}
			}

			// Also, add the special tracked nodes ticker
			e2link	= new E2Link( Client, 0, "Tracked Nodes Ticker" );
			// Appended with node id 0 on every load that reaches this point.
			this.Tickers.Add( e2link );

			// The fingerprint joins the last export id with the entry count: id 1234 and 9 entries
			// give "12349".
			this.RequestIdentifier	= exportNodeId.ToString( E2Client.CultureInfo ) + this.Tickers.Count.ToString( E2Client.CultureInfo );
			this.LastUpdate			= DateTime.Now;

			return true;
		}
		#endregion

	}
}
