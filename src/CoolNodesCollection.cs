/*
 * Holds an ordered list of CoolNode entries for one E2Client, fills it from XML and renders it as
 * an HTML list. LoadFromXml clears the list and builds a CoolNode from each "cool" child element.
 * GetHtml walks the same list to write one list item per entry, with alternating row classes and
 * author links styled by the client's friend and foe lists. Contains, IndexOf and Remove match
 * entries by the write-up's NodeId, not by object reference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using System.Net;

namespace E2Explorer {
	public class CoolNodesCollection : ICollection<CoolNode> {
		#region Variables
		private E2Client client;
		/// <summary>
		/// Untyped list whose entries are cast to CoolNode when read, so anything stored here must
		/// be a CoolNode.
		/// </summary>
		private ArrayList coolNodes;
		#endregion

		#region Constructors
		public CoolNodesCollection( E2Client client ) {
			this.client = client;
			coolNodes = new ArrayList();
		}
		#endregion

		#region Properties
		public CoolNode this[int index] {
			get { return (CoolNode)coolNodes[index]; }
			set { coolNodes[index] = value; }
		}
		public int Count {
			get { return coolNodes.Count; }
		}
		#endregion

		#region Public Methods
		public int Add( CoolNode coolNode ) {
			return coolNodes.Add( coolNode );
		}
		/// <summary>
		/// Goes through IndexOf, so a different CoolNode instance with the same write-up NodeId
		/// counts as contained.
		/// </summary>
		public bool Contains( CoolNode item ) {
			if ( IndexOf( item ) >= 0 ) return true;
			else return false;
		}
		public bool Contains( int nodeId ) {
			foreach ( CoolNode cn in coolNodes ) {
				if ( cn.WriteUp.NodeId == nodeId ) return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the first position whose write-up NodeId equals the argument's, or -1 for a null
		/// argument or no match; both the stored entries and the argument need a non-null WriteUp.
		/// </summary>
		public int IndexOf( CoolNode coolNode ) {
			if ( coolNode == null ) return -1;
			for ( int i = 0; i < coolNodes.Count; i++ ) {
				if ( ( (CoolNode)coolNodes[i] ).WriteUp.NodeId == coolNode.WriteUp.NodeId ) return i;
			}
			return -1;
		}
		public void Remove( CoolNode coolNode ) {
			int index = IndexOf( coolNode );
			if ( index >= 0 ) RemoveAt( index );
		}
		/// <summary>
		/// An index at or above Count is ignored instead of throwing.
		/// </summary>
		public void RemoveAt( int index ) {
			if ( index < coolNodes.Count ) coolNodes.RemoveAt( index );
		}
		public void Clear() {
			coolNodes.Clear();
		}

		#region To/From HTML and XML Methods
		/// <summary>
		/// Returns an empty string for an empty list, since the ul tags are written only when Count
		/// is above zero.
		/// </summary>
		public string GetHtml() {
			StringBuilder sb = new StringBuilder();
			int i = 0;
			if ( coolNodes.Count > 0 ) sb.Append( "    <ul class=\"NodeletList\">\r\n" );
			string rowClass;
			foreach ( CoolNode cn in coolNodes ) {
				// The counter goes up before the test, so the first item gets OddRow, the second
				// EvenRow, and so on.
				i++;
				if ( i % 2 == 0 ) rowClass = "EvenRow";
				else rowClass = "OddRow";
				sb.Append( "      <li class=\"NodeletItem " + rowClass + "\">\r\n" );
				//Node
				string nodeTitle = WebUtility.HtmlEncode( cn.WriteUp.Title );
				// The author link gets class Friend if the author's title is in the client's
				// Friends list, otherwise Foe if it is in Foes, otherwise HardLink; a name in both
				// lists renders as Friend.
				string authorTitle = WebUtility.HtmlEncode( cn.Author.Title );
				sb.Append( "        <div class=\"NodeletItemNode\"><a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + cn.WriteUp.NodeId + "\" title=\"" + nodeTitle + "\">" + nodeTitle + "</a></div>\r\n" );
				//Author
				if ( client.Configurations.Friends.Contains( cn.Author.Title ) ) sb.Append( "        <div class=\"NodeletItemAuthor\">by <a class=\"Friend\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + cn.Author.NodeId + "\" title=\"" + authorTitle + "\">" + authorTitle + "</a></div>\r\n" );
				else if ( client.Configurations.Foes.Contains( cn.Author.Title ) ) sb.Append( "        <div class=\"NodeletItemAuthor\">by <a class=\"Foe\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + cn.Author.NodeId + "\" title=\"" + authorTitle + "\">" + authorTitle + "</a></div>\r\n" );
				else sb.Append( "        <div class=\"NodeletItemAuthor\">by <a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + cn.Author.NodeId + "\" title=\"" + authorTitle + "\">" + authorTitle + "</a></div>\r\n" );
				sb.Append( "      </li>\r\n" );
			}
			if ( coolNodes.Count > 0 ) sb.Append( "    </ul>\r\n" );
			return sb.ToString();
		}
		/// <summary>
		/// Returns false for null input without touching the list; otherwise existing entries are
		/// cleared first. If a CoolNode fails to load, the method returns false at once and keeps
		/// the entries added before it.
		/// </summary>
		public bool LoadFromXml( XmlNode xml ) {
			if ( xml == null ) return false;

			Clear();
			try {
				CoolNode cn;
				foreach ( XmlNode node in xml.ChildNodes ) {
					// Children with any other tag are logged and skipped without failing the load.
					if ( DataFormatter.IsEqual( node.Name, "cool" ) ) {
						cn = new CoolNode( client );
						if ( !cn.LoadFromXml( node ) ) return false;
						coolNodes.Add( cn );
					} else client.LogError( "Invalid xml tag found in CoolNodesTicker.cool <" + node.Name + ">", 0, "", new XmlException() );
				}
			} catch ( Exception ex ) {
				// Any exception is logged and reported as false, leaving whatever entries were
				// already added.
				client.LogError( "", 0, "", ex );
				return false;
			}
			return true;
		}
		#endregion
		#endregion

		#region Interface Implementation
		//Iterator
		public IEnumerator GetEnumerator() {
			// A plain foreach over this class binds to this public non-generic method, so it
			// yields object; the typed enumerator below is reached only through
			// IEnumerable<CoolNode>.
			return coolNodes.GetEnumerator();
		}
		//Interface Functions
		void ICollection<CoolNode>.Add( CoolNode item ) {
			// Discards the index that the public Add returns.
			coolNodes.Add( item );
		}
		public void CopyTo( CoolNode[] array, int arrayIndex ) {
			coolNodes.CopyTo( array, arrayIndex );
		}
		public bool IsReadOnly {
			get { return coolNodes.IsReadOnly; }
		}
		/// <summary>
		/// Reports whether a NodeId match was found and removed.
		/// </summary>
		bool ICollection<CoolNode>.Remove( CoolNode item ) {
			int index = IndexOf( item );
			if ( index < 0 ) return false;
			RemoveAt( index );
			return true;
		}
		IEnumerator<CoolNode> IEnumerable<CoolNode>.GetEnumerator() {
			foreach ( CoolNode cn in coolNodes ) yield return cn;
		}
		#endregion
	}
}
