/*
 * Keeps a list of EditorCool entries and treats two entries as the same when their Node.NodeId
 * values match, not when they are the same object; Contains, IndexOf and Remove all work this way.
 * LoadFromXml replaces the contents with one entry for each edselection child of an XML element.
 * GetHtml renders the list as an HTML list with alternating row classes and marks each endorser as
 * a friend, a foe or a plain link, using the client's configurations. The generic and non-generic
 * enumerators both walk the same ArrayList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
  /// <summary>
  /// Wrapper to arraylist to avoid iterative duplications per item
  /// </summary>
  public class EditorCoolsCollection : ICollection<EditorCool>
  {
    /// <summary>
    /// Holds only EditorCool objects; the indexer and IndexOf cast each item without checking.
    /// </summary>
    private ArrayList coolNodes;
    private E2Client client;

    public EditorCoolsCollection( E2Client client )
    {
      this.client = client;
      coolNodes = new ArrayList();
    }

    #region ICollection Members

    public EditorCool this[ int index ]
    {
      get
      {
        return ( EditorCool ) coolNodes[ index ];
      }
      set
      {
        coolNodes[ index ] = value;
      }
    }

    public int Count
    {
      get
      {
        return coolNodes.Count;
      }
    }

    /// <summary>
    /// Returns the new item's position. It does not check for duplicates, so two entries for the
    /// same node id can exist together, and IndexOf then finds only the first.
    /// </summary>
    public int Add( EditorCool coolNode )
    {
      return coolNodes.Add( coolNode );
    }

    public bool Contains( EditorCool item )
    {
      //it would be slow but has to be done to 
      //avoid confusion with the native arraylist.contains which 
      //compares references
      if ( IndexOf( item ) >= 0 )
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool Contains( int nodeId )
    {
      // Compares against each entry's Node.NodeId; other fields such as the endorser are not
      // looked at.
      foreach ( EditorCool item in coolNodes )
      {
        if ( item.Node.NodeId == nodeId )
          return true;
      }

      return false;
    }

    /// <summary>
    /// Instead of relying on the native arraylist, determine if
    /// the nodeid is present regardless of date added
    /// </summary>
    /// <param name="coolNode"></param>
    /// <returns></returns>
    public int IndexOf( EditorCool coolNode )
    {
      // A null argument gives -1 instead of throwing.
      if ( coolNode == null )
        return -1;

      for ( int i = 0; i < coolNodes.Count; i++ )
      {
        // A linear scan; the first entry whose node id matches wins.
        if ( ( ( EditorCool ) coolNodes[ i ] ).Node.NodeId ==
          coolNode.Node.NodeId )
        {
          return i;
        }

      }

      return -1;
    }

    public void Remove( EditorCool coolNode )
    {
      // Removes only the first entry with a matching node id.
      int index = IndexOf( coolNode );
      if ( index >= 0 )
        RemoveAt( index );
    }

    public void RemoveAt( int index )
    {
      // An index at or above Count is ignored. A negative index still reaches ArrayList.RemoveAt,
      // which throws ArgumentOutOfRangeException.
      if ( index < coolNodes.Count )
        coolNodes.RemoveAt( index );
    }

    public void Clear()
    {
      coolNodes.Clear();
    }


    #endregion

    #region HTML Related Methods
    public string GetHtml()
    {

      StringBuilder output = new StringBuilder();
      int count = 0;

      // An empty collection produces an empty string, with no list wrapper at all.
      if ( coolNodes.Count > 0 )
        output.Append( "    <ul class=\"NodeletList\">\r\n" );

      foreach ( EditorCool coolNode in coolNodes )
      {
        count++;
        string rowStyle;
        // count goes up before this test, so the first item is an OddRow and the second an
        // EvenRow.
        if ( ( count % 2 ) == 0 )
        {
          rowStyle = "EvenRow";
        }
        else
        {
          rowStyle = "OddRow";
        }
        output.Append( "      <li class=\"NodeletItem " + rowStyle + "\">\r\n" );

        output.Append
        ( "        <div class=\"NodeletItemNode\"><a class=\"HardLink\" " +
          "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + coolNode.Node.NodeId +
          "\" title=\"" + HttpUtility.HtmlAttributeEncode( coolNode.Node.Title ) + "\">" +
          HttpUtility.HtmlEncode( coolNode.Node.Title ) + "</a></div>\r\n" );

        // Endorsers are matched by title string, not by id. A name that is in both lists is shown
        // as a friend, because the friend test comes first.
        if ( client.Configurations.Friends.Contains( coolNode.EndorsedBy.Title ) )
        {
          output.Append
          ( "        <div class=\"EditorCoolEndorser\">cooled by <a class=\"Friend\" " +
            "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + coolNode.EndorsedBy.NodeId + "\"" +
            " title=\"" + HttpUtility.HtmlAttributeEncode( coolNode.EndorsedBy.Title ) + "\">" +
            HttpUtility.HtmlEncode( coolNode.EndorsedBy.Title ) + "</a></div>\r\n" );
        }
        else if ( client.Configurations.Foes.Contains( coolNode.EndorsedBy.Title ) )
        {
          output.Append
          ( "        <div class=\"EditorCoolEndorser\">cooled by <a class=\"Foe\" " +
            "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + coolNode.EndorsedBy.NodeId + "\"" +
            " title=\"" + HttpUtility.HtmlAttributeEncode( coolNode.EndorsedBy.Title ) + "\">" +
            HttpUtility.HtmlEncode( coolNode.EndorsedBy.Title ) + "</a></div>\r\n" );
        }
        else
        {
          output.Append
          ( "        <div class=\"EditorCoolEndorser\">cooled by <a class=\"HardLink\" " +
            "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + coolNode.EndorsedBy.NodeId + "\"" +
            " title=\"" + HttpUtility.HtmlAttributeEncode( coolNode.EndorsedBy.Title ) + "\">" +
            HttpUtility.HtmlEncode( coolNode.EndorsedBy.Title ) + "</a></div>\r\n" );
        }

        output.Append( "      </li>\r\n" );
      }

      if ( coolNodes.Count > 0 )
        output.Append( "    </ul>\r\n" );

      return output.ToString();
    }
    #endregion

    #region ICollection Members


    /// <summary>
    /// A null argument returns false and leaves the contents as they were. Otherwise the collection
    /// is cleared first, so if an exception is thrown partway through, it keeps the entries added
    /// before that point.
    /// </summary>
    public bool LoadFromXml( XmlNode xml )
    {
      if ( xml == null )
        return false;

      Clear();

      try
      {
        foreach ( XmlNode node in xml.ChildNodes )
        {

          if ( DataFormatter.IsEqual( node.Name, "edselection" ) )
          {
            EditorCool cool = new EditorCool( client );
            cool.LoadFromXml( node );
            coolNodes.Add( cool );
          }
          else
            client.LogError( "Invalid xml tag found in EditorCoolsTicker.cool <" + node.Name + ">",
              0, "", new XmlException() );
        }
      }
      catch ( Exception err )
      {
        client.LogError( "", 0, "", err );
        return false;
      }

      return true;
    }

    #endregion

    #region IEnumerable Members

    public IEnumerator GetEnumerator()
    {
      return coolNodes.GetEnumerator();
    }

    #endregion

    #region ICollection<EditorCool> Members

    /// <summary>
    /// The explicit interface version throws away the index that ArrayList.Add returns.
    /// </summary>
    void ICollection<EditorCool>.Add( EditorCool item )
    {
      coolNodes.Add( item );
    }

    public void CopyTo( EditorCool[] array, int arrayIndex )
    {
      coolNodes.CopyTo( array, arrayIndex );
    }

    public bool IsReadOnly
    {
      get { return false; }
    }


    /// <summary>
    /// Uses the same match by node id as IndexOf. It returns false when no entry matches, and
    /// otherwise removes only the first match.
    /// </summary>
    bool ICollection<EditorCool>.Remove( EditorCool item )
    {
      int index = IndexOf( item );
      if ( index < 0 )
        return false;

      RemoveAt( index );
      return true;
    }

    #endregion

    #region IEnumerable<EditorCool> Members

    IEnumerator<EditorCool> IEnumerable<EditorCool>.GetEnumerator()
    {
      // Each item is cast to EditorCool as it is yielded.
      foreach ( EditorCool coolNode in coolNodes )
        yield return coolNode;
    }

    #endregion
  }
}
