/*
 * Keeps OtherUser entries in an untyped ArrayList and exposes them as a generic ICollection. It
 * fills the list from user elements in XML and renders it as an HTML list. LoadFromXml clears the
 * list first, creates one OtherUser per user child and logs any other tag. GetHtml walks the list
 * in order, picks a link class from the client's friend and foe lists, and appends symbol links
 * for each user's flags and room. Lookups by item use Equals and a linear scan, so their cost
 * grows with Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;

namespace E2Explorer
{
  public class OtherUsersCollection : System.Collections.Generic.ICollection<OtherUser>
  {
    private E2Client client;
    private ArrayList otherUsers;

    public OtherUsersCollection(E2Client client)
    {
      this.client = client;
      otherUsers = new ArrayList();
    }

    /// <summary>
    /// An out-of-range index throws from the ArrayList, unlike RemoveAt, which ignores indexes that
    /// are too large.
    /// </summary>
    public OtherUser this[int index]
    {
      get { return (OtherUser)otherUsers[index]; }
      set { otherUsers[index] = value; }
    }

    public int Count
    {
      get { return otherUsers.Count; }
    }

    /// <summary>
    /// Returns the new item's position, which is Count minus one after the add. Duplicates are
    /// accepted.
    /// </summary>
    public int Add(OtherUser otherUser)
    {
      return otherUsers.Add(otherUser);
    }

    public bool Contains(OtherUser item)
    {
      if(IndexOf(item)<0)
        return false;

      return true;
    }

    /// <summary>
    /// Matches by the user's title through DataFormatter.IsEqual, not by object equality, and stops
    /// at the first hit.
    /// </summary>
    public bool Contains(string title)
    {
      foreach(OtherUser ou in otherUsers)
        if(DataFormatter.IsEqual(ou.User.Title, title))
          return true;

      return false;
    }

    /// <summary>
    /// Scans from the front and returns the first match, or -1 if none is found. With duplicates,
    /// only the earliest is found.
    /// </summary>
    public int IndexOf(OtherUser otherUser)
    {
      for(int i=0; i<otherUsers.Count; i++)
        if(((OtherUser)otherUsers[i]).Equals(otherUser))
          return i;

      return -1;
    }

    /// <summary>
    /// Removes only the first equal entry, and a missing item is ignored without any signal.
    /// </summary>
    public void Remove(OtherUser otherUser)
    {
      int index = IndexOf(otherUser);
      if(index >= 0)
        RemoveAt(index);
    }

    /// <summary>
    /// An index at or above Count is ignored, but a negative index still reaches ArrayList.RemoveAt
    /// and throws there.
    /// </summary>
    public void RemoveAt(int index)
    {
      if(index < otherUsers.Count)
        otherUsers.RemoveAt(index);
    }

    public void Clear()
    {
      otherUsers.Clear();
    }

    public bool LoadFromXml(XmlNode xml)
    {
      if(xml==null)
        return false;

      // Because the list is cleared before parsing, an exception partway through leaves only the
      // users read before it.
      Clear();

      try
      {
        foreach(XmlNode xn in xml.ChildNodes)
        {
          if(DataFormatter.IsEqual(xn.Name, "user"))
          {
            // Each user element becomes a new entry in document order, added after its own
            // LoadFromXml call returns.
            OtherUser otherUser = new OtherUser(client);
            otherUser.LoadFromXml(xn);
            Add(otherUser);
          }
          else
          {
            // Other tags are logged with node id 0 and an empty title, and parsing continues with
            // the next child.
            client.LogError("Invalid xml tag found in OtherUsersCollection <"+xn.Name+">", 0, "", new System.Xml.XmlException());
          }
        }
      }
      catch(Exception ex)
      {
        client.LogError("", 0, "", ex);
        return false;
      }

      return true;
    }

    public string GetHtml()
    {
      StringBuilder contentBuilder = new StringBuilder();
      StringBuilder pipeStringBuilder = new StringBuilder();
      string alternatingClassName;
      int namesCount = 0;

      contentBuilder.Append("    <ul class=\"NodeletList\">\r\n");

      foreach(OtherUser otherUser in otherUsers)
      {
        namesCount++;

        // namesCount is incremented first, so row 1 gets OddRow, row 2 gets EvenRow, and so on.
        if((namesCount%2)==0)
          alternatingClassName = "EvenRow";
        else
          alternatingClassName = "OddRow";


        // Friends is checked before Foes, so a title found in both lists is shown with the Friend
        // class.
        if(client.Configurations.Friends.Contains(otherUser.User.Title))
        {
          contentBuilder.Append("      <li class=\"NodeletItem "+alternatingClassName+"\">\r\n        <a class=\"Friend\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;node_id="+otherUser.User.NodeId+"\" title=\""+HttpUtility.HtmlEncode(otherUser.User.Title)+"\">"+HttpUtility.HtmlEncode(otherUser.User.Title)+"</a>\r\n");
        }
        else if(client.Configurations.Foes.Contains(otherUser.User.Title))
        {
          contentBuilder.Append("      <li class=\"NodeletItem "+alternatingClassName+"\">\r\n        <a class=\"Foe\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;node_id="+otherUser.User.NodeId+"\" title=\""+HttpUtility.HtmlEncode(otherUser.User.Title)+"\">"+HttpUtility.HtmlEncode(otherUser.User.Title)+"</a>\r\n");
        }
        else
        {
          contentBuilder.Append("      <li class=\"NodeletItem "+alternatingClassName+"\">\r\n        <a class=\"HardLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;node_id="+otherUser.User.NodeId+"\" title=\""+HttpUtility.HtmlEncode(otherUser.User.Title)+"\">"+HttpUtility.HtmlEncode(otherUser.User.Title)+"</a>\r\n");
        }

        // Resetting Length lets one builder be reused for each user without carrying over links
        // from the previous user.
        pipeStringBuilder.Length = 0;

        if(otherUser.IsE2God)
          pipeStringBuilder.Append("        <a class=\"PipeLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.UrlEncode("The Power Structure of Everything2")+"\" title=\"Administrator\">@</a>\r\n");
        if(otherUser.IsContentEditor)
          pipeStringBuilder.Append("        <a class=\"PipeLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.UrlEncode("The Power Structure of Everything2")+"\" title=\"Content Editor\">$</a>\r\n");
        if(otherUser.IsEdevite)
          pipeStringBuilder.Append("        <a class=\"PipeLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.UrlEncode("edev")+"\" title=\"Everything Developer\">%</a>\r\n");
        if(otherUser.IsBorged)
          pipeStringBuilder.Append("        <a class=\"PipeLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;title="+HttpUtility.UrlEncode("EDB")+"\" title=\"Borged\">&Oslash;</a>\r\n");
        // The room link appears only when the room has a nonzero node id. For example, a room id
        // of 0 adds nothing.
        if(otherUser.Room.NodeId!=0)
          pipeStringBuilder.Append("        <a class=\"PipeLink\" href=\""+E2Client.BlankDocumentHtmlPath+"?op=load&amp;node_id="+otherUser.Room.NodeId+"\" title=\"Join "+HttpUtility.HtmlEncode(otherUser.User.Title)+" in "+HttpUtility.HtmlEncode(otherUser.Room.Title)+"\">~</a>\r\n");

        // Braces are written only when at least one flag or room link exists. A user with none
        // gets just the name link.
        if(pipeStringBuilder.Length>0)
          contentBuilder.Append("        {\r\n"+pipeStringBuilder.ToString()+"        }\r\n");

        contentBuilder.Append("      </li>\r\n");
      }

      contentBuilder.Append("    </ul>\r\n");

      return contentBuilder.ToString();
    }

    // Implement the IEnumerable interface:

    public object SyncRoot
    {
      get { return otherUsers.SyncRoot; }
    }

    /// <summary>
    /// The non-generic enumerator comes straight from the ArrayList, so changing the list while
    /// enumerating throws.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return otherUsers.GetEnumerator();
    }



    /// <summary>
    /// Discards the index returned by the public Add so the method matches the void signature of
    /// ICollection.
    /// </summary>
    void ICollection<OtherUser>.Add(OtherUser item)
    {
      Add(item);
    }

    /// <summary>
    /// Delegates to ArrayList.CopyTo, which copies all Count items starting at arrayIndex and
    /// throws if the array is too small.
    /// </summary>
    public void CopyTo (OtherUser[] array, int arrayIndex)
    {
      otherUsers.CopyTo(array, arrayIndex);
    }

    public bool IsReadOnly {
      get { return false; }
    }

    /// <summary>
    /// Unlike the public Remove, this reports whether a matching item was found and removed.
    /// </summary>
    bool ICollection<OtherUser>.Remove (OtherUser item)
    {
      int index = IndexOf(item);
      if(index < 0)
        return false;

      RemoveAt(index);
      return true;
    }

    /// <summary>
    /// Each element is cast by the foreach and yielded lazily in list order.
    /// </summary>
    System.Collections.Generic.IEnumerator<OtherUser> System.Collections.Generic.IEnumerable<OtherUser>.GetEnumerator ()
    {
      foreach(OtherUser ou in otherUsers)
        yield return ou;
    }
  }
}
