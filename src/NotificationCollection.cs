/*
 * Keeps Notification objects newest first and renders them as one HTML block. Each insertion goes
 * to index 0. Enumeration and GetHtml both first prune notifications that are displayed and older
 * than the configured duration, so Count can include stale items until one of those runs.
 */
using System;
using System.Collections;
using System.Web;
using System.Text;
using System.Collections.Generic;


namespace E2Explorer
{
  /// <summary>
  /// This will maintain the collection of Notification objects.
  /// </summary>
  public class NotificationCollection
  {
    #region Constructors and Members

    private E2Client client;

    public NotificationCollection(E2Client client)
    {
      this.client = client;
    }

    private ArrayList collection = new ArrayList();

    #endregion

    #region Collection Functionality

    public int Count
    {
      get
      {
        return this.collection.Count;
      }
    }

    public IEnumerator GetEnumerator()
    {
      this.FilterOldNotifications();

      return this.collection.GetEnumerator();
    }

    public void Add(Notification notification)
    {
      // Inserting at 0 keeps the newest notification first in enumeration and in the HTML.
      this.collection.Insert(0, notification);
    }

    /// <summary>
    /// An item is removed only when it was edited more than NotificationDuration seconds ago and
    /// has been displayed; an undisplayed one stays however old it is. With a duration of 30, a
    /// displayed item edited 40 seconds ago is removed.
    /// </summary>
    private void FilterOldNotifications()
    {
      for (int count = 0; count < this.collection.Count; count++)
      {
        if (((Notification)this.collection[count]).EditTime < DateTime.Now.AddSeconds(-this.client.Configurations.NotificationDuration) && ((Notification)this.collection[count]).IsDisplayed)
        {
          this.collection.RemoveAt(count);
          // Steps back so the item shifted into the freed slot is checked too.
          count--;
        }
      }
    }

    #endregion

    #region Html Render Functions

    public string GetHtml(string heading)
    {
      this.FilterOldNotifications();

      StringBuilder htmlText = new StringBuilder();
      // Returns an empty string when nothing survives pruning, so no empty nodelet is drawn.
      if (this.Count > 0)
      {
        htmlText.Append("<div class=\"Nodelet Notifications\">\r\n<h3>" + heading + "</h3>\r\n<ul>\r\n");
        lock (this.collection.SyncRoot)
        {
          foreach (Notification alert in this.collection)
            htmlText.Append(alert.GetHtml());
        }
        htmlText.Append("</ul>\r\n</div>");
      }
      return htmlText.ToString();
    }

    #endregion

    #region Public Functions

    public void Clear()
    {
      collection.Clear();
    }

    /// <summary>
    /// Removes only the first notification whose Guid equals the given string; with no match the
    /// list is unchanged.
    /// </summary>
    public void Remove(string guidToRemove)
    {
      for (int count = 0; count < collection.Count; count++)
      {
        if (((Notification)collection[count]).Guid == guidToRemove)
        {
          collection.RemoveAt(count);
          return;
        }
      }
    }

    #endregion
  }
}
