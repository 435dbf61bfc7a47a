/*
 * Fetches, stores and renders the list of nodes picked by editors. EditorCoolsTicker builds the
 * request query, loads the returned XML into an EditorCoolsCollection and fingerprints it by
 * summing node ids. It then renders an HTML nodelet, which is written to the disk cache only when
 * the fingerprint changes. E2LinkCollection is an ArrayList-backed list of E2Link entries: it
 * loads them from e2link child elements, writes them back to XML and renders a link list styled
 * from the client's friend and foe lists. AmzItem holds an item id, title, target address and
 * image details, and renders them as one linked image with a caption.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
	/// <summary>
	/// Allows maintenance of the Editor Cools.
	/// </summary>
	public class EditorCoolsTicker : Ticker
	{
		#region Declarations
		/// <summary>
		/// Replaced with a new empty collection on every Clear, so references taken before a reload
		/// keep pointing to the old list.
		/// </summary>
		private EditorCoolsCollection	editorCools;
		/// <summary>
		/// Number of entries to ask the server for; Clear resets it to 10, which is also the value
		/// RequestFromServer leaves out of the query.
		/// </summary>
		private int						parameterCount;
		#endregion

		#region Constructors
		public EditorCoolsTicker( E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache )
			: base( client, tickerInterfaces, doLoadFromCache )
		{
		}
		#endregion

		#region Properties
		public EditorCoolsCollection EditorCools
		{
			get { return editorCools; }
		}

		/// <summary>
		/// In a range from 1 to 50.
		/// </summary>
		public int ParameterCount
		{
			get { return parameterCount; }
			set
			{
				// Clamps rather than rejects: 75 becomes 50, 0 or -3 becomes 1, and 20 is kept as
				// is. Clear assigns the field directly and does not pass through here.
				if ( value > 50 ) parameterCount = 50;
				else if ( value <= 0 ) parameterCount = 1;
				else parameterCount = value;
			}
		}
		#endregion

		#region Overridden Methods
		public override void Clear ()
		{
			// LoadFromXml calls Clear first, so each load starts from a fresh collection and the
			// default count.
			editorCools	= new EditorCoolsCollection( Client );

			parameterCount = 10;

			base.Clear ();
			// Assigned after base.Clear, so this is the title in effect once Clear returns.
			Title	= "Editor Cools XML Ticker";
		}

		public override HttpStatusCode RequestFromServer ()
		{
			string request = "?";
			// A positive NodeId is preferred; otherwise the node is addressed by Title. Either
			// branch appends a trailing '&', so the strip below always runs. Example: NodeId 123
			// and count 20 give "?node_id=123&count=20", while NodeId 0 with count 10 gives
			// "?node=" followed by the title.
			if ( NodeId > 0 ) request += "node_id=" + NodeId + "&";
			else request += "node=" + Title + "&";
			if ( parameterCount != 10 ) request += "count=" + parameterCount + "&";
			if ( request.IndexOf( "&" ) >= 0 ) request = request.Substring( 0, request.Length - 1 ); // strip off the last '&'

			// The query is appended directly to the user's server address and handed to the base
			// overload that takes a Uri.
			return this.RequestFromServer( new Uri( Client.User.Server.ToString() + request ) );
		}

		public override string GenerateContentFromProperties ()
		{
			StringBuilder builder	= new StringBuilder();

			// Rebuilds the XML from the loaded entries as edselection elements holding endorsed
			// and e2link children, with titles HTML-encoded and ids written as plain numbers.
			builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<editorcools>\r\n");

			foreach ( EditorCool editorCool in this.EditorCools )
			{
				builder.Append("<edselection>\r\n<endorsed node_id=\"" + editorCool.EndorsedBy.NodeId + "\">" + HttpUtility.HtmlEncode(editorCool.EndorsedBy.Title) + "</endorsed>\r\n<e2link node_id=\"" + editorCool.Node.NodeId + "\">" + HttpUtility.HtmlEncode(editorCool.Node.Title) + "</e2link>\r\n</edselection>\r\n");
			}

			builder.Append("</editorcools>\r\n");

			// The result is also stored in Content before being returned.
			Content	= builder.ToString();
			return Content;
		}

		/// <summary>
		/// Generate the html for just this ticker.
		/// </summary>
		public override string GetHtml	()
		{
			// Wraps OutputHtml in the nodelet div, so calling this can also refresh the disk cache
			// as a side effect.
			return
				"  <div class=\"Nodelet\" id=\"EdCoolsNodelet\">\r\n" +
				this.OutputHtml() +
				"  </div>\r\n";
		}

		/// <summary>
		/// Generate the html for this ticker, and cache it to the disk
		/// so it can be loaded easily with other tickers.
		/// </summary>
		public override string OutputHtml()
		{
			StringBuilder builder	= new StringBuilder();

			// The refresh link points at the blank document with op=refresh and ticker=edcools;
			// the ampersand is written as &amp; because it sits inside an HTML attribute.
			builder.Append(
				"<h3 class=\"NodeletTitle\">Editor Cools</h3>\r\n" +
				this.EditorCools.GetHtml() +
				"<div class=\"LastTickerUpdate\">\r\n" +
				"  Last Updated: " + this.LastUpdate.ToLongTimeString() + "<br />\r\n" +
				"  <a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=refresh&amp;ticker=edcools\">Refresh</a>\r\n" +
				"</div>\r\n"
				);

			// Writes the cache only when the current fingerprint differs from the previous one;
			// LoadFromXml sets RequestIdentifier before calling here, so an unchanged list is not
			// rewritten.
			if ( this.PreviousRequestIdentifier != this.RequestIdentifier )
				this.SaveToDiskCache( "EdCoolsNodelet.dat", builder.ToString() );

			return builder.ToString();
		}

		public override bool LoadFromXml ( XmlDocument xmlDocument )
		{
			if ( xmlDocument == null ) return false;

			// Clearing first means a failed parse leaves an empty or partly filled collection
			// rather than the previous one.
			this.Clear();

			bool success	= true;

			try
			{
				success = this.EditorCools.LoadFromXml( xmlDocument.DocumentElement );
			}
			catch ( Exception e )
			{
				// Exceptions from the collection are logged and turned into a false result; the
				// fingerprint, timestamp and HTML steps below still run.
				Client.LogError( "", NodeId, Title, e );
				success = false;
			}

			// Fingerprint is the sum of the listed node ids: nodes 100 and 250 give "350". Lists
			// with the same sum, including a reordering of the same nodes, give the same
			// fingerprint.
			int	checksum	= 0;

			foreach ( EditorCool editorCool in this.EditorCools )
				checksum += editorCool.Node.NodeId;

			this.RequestIdentifier	= checksum.ToString( E2Client.CultureInfo );

			this.LastUpdate			= DateTime.Now;
			// Called for its side effect of writing the disk cache when the fingerprint changed;
			// the returned HTML is discarded.
			this.OutputHtml();
			return success;
		}
		#endregion
	}

	
	/// <summary>
	/// A gateway to managing an E2Node in a list of E2Nodes.
	/// </summary>
	public class E2LinkCollection : System.Collections.Generic.ICollection< E2Link >
	{
		#region Declarations
		/// <summary>
		/// Passed to each E2Link created while loading, and used for error logging and for the
		/// friend and foe lookups in GetHtml.
		/// </summary>
		private E2Client	client;
		/// <summary>
		/// Untyped store; every read casts to E2Link, which holds because the indexer and Add
		/// accept only E2Link values.
		/// </summary>
		private ArrayList	e2links;
		#endregion

		#region Constructors
		public E2LinkCollection( E2Client client )
		{
			this.client		= client;
			e2links			= new ArrayList();
		}
		#endregion

		#region Properties
		public E2Link this[ int index ]
		{
			get { return ( E2Link )e2links[ index ]; }
			set { e2links[ index ] = value; }
		}

		public int Count
		{
			get { return e2links.Count; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the zero-based position the link was stored at; duplicates are allowed.
		/// </summary>
		public int Add ( E2Link e2link )
		{
			return e2links.Add( e2link );
		}

		public bool Contains ( E2Link item )
		{
			if ( IndexOf( item ) >= 0 ) return true;
			return false;
		}

		/// <summary>
		/// Determines if this collection contains the title specified.
		/// </summary>
		/// <param name="title">The title to search for.</param>
		/// <returns>True if a node in the list has the title specified.</returns>
		public bool Contains ( string title )
		{
			// Title comparison is left to DataFormatter.IsEqual; returns true on the first match.
			foreach ( E2Link node in e2links )
			{
				if (DataFormatter.IsEqual(node.Title, title) ) return true;
			}

			return false;
		}

		public bool Contains ( int nodeId )
		{
			foreach ( E2Link node in e2links )
			{
				if ( node.NodeId == nodeId ) return true;
			}

			return false;
		}

		public string GenerateContentFromProperties ()
		{
			StringBuilder	builder	= new StringBuilder();

			foreach ( E2Link node in e2links )
				builder.Append( node.GenerateContentFromProperties() );

			return builder.ToString();
		}

		/// <summary>
		/// Linear scan using each stored link's Equals, returning the first matching position or
		/// -1.
		/// </summary>
		public int IndexOf ( E2Link e2link )
		{
			for ( int i = 0; i < e2links.Count; i++ )
			{
				if ( ( ( E2Link )e2links[ i ] ).Equals( e2link ) ) return i;
			}

			return -1;
		}

		public void Remove ( E2Link e2link )
		{
			int index = this.IndexOf( e2link );
			if ( index >= 0 ) this.RemoveAt( index );
		}

		public void RemoveAt ( int index )
		{
			// Indexes at or past the end are ignored; a negative index is passed on to
			// ArrayList.RemoveAt, which throws ArgumentOutOfRangeException.
			if ( index >= e2links.Count ) return;
			e2links.RemoveAt( index );
		}

		/// <summary>
		/// Removes all nodes from this collection.
		/// </summary>
		public void Clear ()
		{
			e2links.Clear();
		}

		/// <summary>
		/// Loads this object from the information provided in the xml collection provided.
		/// Expected format is:
		/// <e2links>
		///		<e2link node_id="14411">Recipes</e2link>
		///		<e2link node_id="898909">Get the latest version of PHP here</e2link>
		/// </e2links>
		/// </summary>
		/// <param name="xml">An xml document containing a collectio node as the root,
		/// with e2link elements in its child nodes.</param>
		public bool LoadFromXml ( XmlNode xml )
		{
			if ( xml == null ) return false;

			// Previous entries are dropped first, so if an exception stops the loop, the
			// collection holds only the links read before it.
			this.Clear();

			try
			{
				E2Link node;
				foreach ( XmlNode xmlNode in xml.ChildNodes )
				{
					// Elements other than e2link are logged and skipped without ending the load.
					if ( DataFormatter.IsEqual( xmlNode.Name, "e2link" ) )
					{
						node = new E2Link( client	);
						node.LoadFromXml( xmlNode );
						this.Add( node );
					}
					else client.LogError( "Invalid xml tag found in e2 link collection <" + xmlNode.Name + ">"
						, 0, "", new XmlException() );
				}
			}
			catch ( Exception e )
			{
				client.LogError( "", 0, "", e );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Outputs the urls in this collection as links to appear in the document.
		/// </summary>
		public string GetHtml ()
		{
			StringBuilder	builder = new StringBuilder();

			builder.Append("");
			// An empty collection yields an empty string rather than an empty list element.
			if ( e2links.Count > 0 )
			{
				builder.Append(
					"<div class=\"LinkCollection\">\r\n" +
					"  <ul>\r\n" );

				foreach ( E2Link node in e2links )
				{
					// The friends and foes lists decide the CSS class. Titles are HTML-encoded;
					// node ids are integers.
					if (client.Configurations.Friends.Contains( node.Title ) )
						builder.Append(
							"    <li><a class=\"Friend\" href=\"" +E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + node.NodeId + "\">" + HttpUtility.HtmlEncode( node.Title ) + "</a></li>\r\n" );
					else if (client.Configurations.Foes.Contains( node.Title ) )
						builder.Append(
							"    <li><a class=\"Foe\" href=\"" +E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + node.NodeId + "\">" + HttpUtility.HtmlEncode( node.Title ) + "</a></li>\r\n" );
					else
						builder.Append(
							"    <li><a class=\"HardLink\" href=\"" +E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + node.NodeId + "\">" + HttpUtility.HtmlEncode( node.Title ) + "</a></li>\r\n" );
				}

				builder.Append(
					"  </ul>\r\n" +
					"</div>\r\n" );
			}

			return builder.ToString();
		}
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Non-generic enumerator taken straight from the ArrayList; changing the collection during
		/// enumeration makes it throw.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.e2links.GetEnumerator();
		}

		#endregion


		#region ICollection Members

		/// <summary>
		/// Explicit interface form that discards the index returned by the public Add.
		/// </summary>
		void System.Collections.Generic.ICollection< E2Link >.Add ( E2Link item )
		{
			this.Add( item );
		}

		/// <summary>
		/// Copies into a typed array; ArrayList.CopyTo throws if the array has too little room from
		/// arrayIndex onward.
		/// </summary>
		public void CopyTo ( E2Link[] array, int arrayIndex )
		{
			e2links.CopyTo( array, arrayIndex );
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Unlike the public Remove, reports whether a matching link was found and removed.
		/// </summary>
		bool System.Collections.Generic.ICollection< E2Link >.Remove ( E2Link item )
		{
			int index = this.IndexOf( item );
			if ( index < 0 ) return false;
			this.RemoveAt( index );
			return true;
		}

		#endregion

		#region IEnumerable<E2Link> Members

		/// <summary>
		/// Typed enumerator; each element is cast to E2Link as the foreach walks the ArrayList.
		/// </summary>
		System.Collections.Generic.IEnumerator< E2Link >
			System.Collections.Generic.IEnumerable< E2Link >.GetEnumerator ()
		{
			foreach ( E2Link e2link in e2links )
				yield return e2link;
		}

		#endregion
	}
	
	public class AmzItem
	{
		#region Declarations
		string	asin		= string.Empty;
		string	title		= string.Empty;

		/// <summary>
		/// Default address used until Url or ImageUrl is set; both setters ignore null, so these
		/// fields are never null.
		/// </summary>
		System.Uri	url			= new Uri( "http://www.amazon.com" );
		System.Uri	imageUrl	= new Uri( "http://www.amazon.com" );

		int		imageHeight;
		int		imageWidth;
		#endregion

		#region Constructors
		public AmzItem()
		{}
		#endregion

		#region Properties
		public string AmazonId
		{
			get { return asin; }
			// Null clears the id, an empty string leaves the old value, and anything else is
			// trimmed, so " X1 " becomes "X1" and "  " becomes empty.
			set
			{
				if ( value == null ) asin = string.Empty;
				else
				{
					if ( value.Length > 0 )
						asin = value.Trim();
				}
			}
		}
		/// <summary>
		/// The title of the item.
		/// </summary>		
		public string Title
		{
			get { return title; }
			set
			{
				// Null is ignored, so Title is never null.
				if ( value != null ) title = value;
			}
		}

		/// <summary>
		/// Url to the e2 node this item is linked to.
		/// </summary>		
		public Uri ImageUrl
		{
			get { return imageUrl; }
			set
			{
				if ( value != null ) imageUrl = value;
			}
		}

		public int ImageHeight
		{
			get { return imageHeight; }
			set { imageHeight = value; }
		}

		public int ImageWidth
		{
			get { return imageWidth; }
			set { imageWidth = value; }
		}

		public Uri Url
		{
			get { return url; }
			set
			{
				if ( value != null ) url = value;
			}
		}

		public string Html
		{
			get
			{
				return
					"<a href=\"myapp://blank.htm?op=url&amp;url="
					+ HttpUtility.UrlEncode( this.Url.ToString() ) +
					"&noload=true\" target=\"_parent\"><img src=\"" + this.ImageUrl.ToString() + "\" height=\"" + this.ImageHeight + "\" width=\"" + this.ImageWidth + "\" alt=\"" +
					HttpUtility.HtmlAttributeEncode( this.Title ) +
					"\" /><br />" + HttpUtility.HtmlEncode( this.Title ) + "</a>";
			}
		}
		#endregion
	}
}
