/*
 * Holds the client's list of Message objects in arrival order, fills it from an XML message list
 * and renders it back to XML or to HTML lists. LoadFromXml appends the parsed msg children and
 * then trims the oldest entries from the front down to the configured maximum. The two HTML
 * renderers show only the newest messageCount entries, while GenerateContentFromProperties writes
 * every stored message inside one msglist element. Lookups match either by Equals or by MessageId,
 * depending on the member.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Text;



namespace E2Explorer
{
  public class MessageCollection : ICollection<Message>, IEnumerable<Message>
  {
    #region Constructors and Members

    /// <summary>
    /// Passed to each Message built in LoadFromXml, and read for error logging and for
    /// MaxMessageCount.
    /// </summary>
    private E2Client client;
    /// <summary>
    /// Untyped list: every read casts back to Message, so only Message instances may be stored
    /// here.
    /// </summary>
    private ArrayList messages;

    public MessageCollection(E2Client client)
    {
      this.client = client;
      this.messages = new ArrayList();
    }

    #endregion

    #region Collection Members

    public Message this[int index]
    {
      get { return (Message)this.messages[index]; }
      set { this.messages[index] = value; }
    }

    public int Count
    {
      get
      {
        return this.messages.Count;
      }
    }

    public bool Contains(Message item)
    {
      return !(this.IndexOf(item) < 0);
    }

    /// <summary>
    /// Matches on MessageId rather than Equals, so a different Message object with the same id
    /// counts as contained.
    /// </summary>
    public bool Contains(int messageId)
    {
      foreach (Message myMessage in this.messages)
      {
        if (myMessage.MessageId == messageId)
          return true;
      }
      
      return false;
    }

    /// <summary>
    /// Linear scan using Message.Equals that returns the first matching position or -1;
    /// Contains(Message) tests this result.
    /// </summary>
    public int IndexOf(Message message)
    {
      for (int count = 0; count < this.messages.Count; count++)
      {
        if (((Message)this.messages[count]).Equals(message))
          return count;
      }

      return -1;
    }

    /// <summary>
    /// An index at or beyond Count is ignored instead of throwing.
    /// </summary>
    public void RemoveAt(int index)
    {
      if (index < this.messages.Count)
        this.messages.RemoveAt(index);
    }

    public void Clear()
    {
      this.messages.Clear();
    }

    #endregion

    #region XML Functions

    /// <summary>
    /// Does not clear first, so parsed messages are appended after those already held. Children
    /// other than msg are logged and skipped, and a null node returns false with nothing changed.
    /// </summary>
    public bool LoadFromXml(XmlNode xml)
    {
      if (xml == null)
        return false;

      Message message;

      foreach (XmlNode xmlNode in xml.ChildNodes)
      {
        if (DataFormatter.IsEqual(xmlNode.Name, "msg"))
        {
          message = new Message(this.client);
          message.LoadFromXml(xmlNode);
          this.messages.Add(message);
        }
        else
          this.client.LogError("Invalid xml tag found in EverythingMessageCollection <" + xmlNode.Name + ">", 0, "", new XmlException());
      }

      // Removes from the front, the oldest end. For example, with 3 held, 5 loaded and a maximum
      // of 6, the count is 8 and index 0 is removed twice, which keeps the newest 6.
      while (this.messages.Count > this.client.Configurations.MaxMessageCount)
        this.messages.RemoveAt(0);

      return true;
    }

    public string GetHtmlAsPublic(int messageCount)
    {
      StringBuilder htmlText = new StringBuilder();

      int start = 0;
      int stop = this.messages.Count;

      // Keeps only the newest messageCount entries: with 10 messages and messageCount 4, start
      // becomes 6 and indexes 6 to 9 render. If messageCount is at least Count, start stays 0.
      if (stop - start > messageCount)
        start = stop - messageCount;

      htmlText.Append("    <ul class=\"NodeletList\">\r\n");
      for (int count = start; count < stop; count++)
        htmlText.Append(this[count].GetHtmlAsPublic());
      // The placeholder item appears only for an empty list; GetHtmlAsPrivate has no such item and
      // emits an empty list.
      if (this.messages.Count == 0)
        htmlText.Append("<li>Not a creature was stirring...</li>\r\n");
      htmlText.Append("    </ul>\r\n");
      return htmlText.ToString();
    }

    public string GenerateContentFromProperties()
    {
      StringBuilder msgXml = new StringBuilder();
      msgXml.Append("<msglist>\r\n");
      foreach (Message myMessage in messages)
      {
        msgXml.Append(myMessage.GenerateContentFromProperties());
      }
      msgXml.Append("</msglist>\r\n");

      return msgXml.ToString();
    }

    public string GetHtmlAsPrivate(int messageCount)
    {
      StringBuilder htmlText = new StringBuilder();

      int start = 0;
      int stop = this.messages.Count;

      if (stop - start > messageCount)
        start = stop - messageCount;

      htmlText.Append("    <ul class=\"NodeletList\">\r\n");
      for (int count = start; count < stop; count++)
        htmlText.Append(this[count].GetHtmlAsPrivate());
      htmlText.Append("    </ul>\r\n");
      return htmlText.ToString();
    }

    #endregion

    #region IEnumerable<Message> Members

    /// <summary>
    /// Non-generic enumerator over the ArrayList; the typed enumerator below is reached only
    /// through an IEnumerable&lt;Message&gt; reference.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return this.messages.GetEnumerator();
    }

    /// <summary>
    /// Explicit implementation, so adding needs an ICollection&lt;Message&gt; reference, and it
    /// appends without the MaxMessageCount trim.
    /// </summary>
    void ICollection<Message>.Add(Message item)
    {
      this.messages.Add(item);
    }

    public void CopyTo(Message[] array, int arrayIndex)
    {
      this.messages.CopyTo(array, arrayIndex);
    }

    public bool IsReadOnly
    {
      get { return this.messages.IsReadOnly; }
    }

    /// <summary>
    /// Matches on MessageId and removes only the first match. The method returns right after
    /// RemoveAt, so the foreach never advances over the changed list.
    /// </summary>
    bool ICollection<Message>.Remove(Message item)
    {
      int count = 0;
      foreach (Message myMessage in this.messages)
      {
        if (item.MessageId == myMessage.MessageId)
        {
          this.messages.RemoveAt(count);
          return true;
        }
        count++;
      }
      return false;
    }

    #endregion

    #region IEnumerable<Message> Members


    IEnumerator<Message> IEnumerable<Message>.GetEnumerator()
    {
      foreach (Message myMessage in this.messages)
        yield return myMessage;
    }

    #endregion
  }
}
