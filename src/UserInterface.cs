/*
 * Default IUserInterface that shows modal message boxes for errors, yes/no questions and
 * notifications, and navigates a browser supplied by a subclass.
 */
using System;
using System.Windows.Forms;

namespace E2Explorer {
  public class UserInterface : IUserInterface {
    /// <summary>
    /// Returns null here, which makes Navigate do nothing until a subclass overrides this property.
    /// </summary>
    public virtual WebBrowser WebBrowser {
      get { return null; }
    }

    public virtual void DisplayErrorMessage(string message, string caption) {
      MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public virtual DialogResult DisplayYesNoDialog(string message, string caption) {
      return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
    }

    /// <summary>
    /// Sends a Uri or an address string to the browser; without one there is nowhere to go.
    /// </summary>
    public virtual void Navigate(object url) {
      if (WebBrowser == null || url == null) return;
      if (url is Uri) WebBrowser.Navigate((Uri)url);
      else WebBrowser.Navigate(url.ToString());
    }

    /// <summary>
    /// Notifications use the client name as the caption and show an information icon.
    /// </summary>
    public virtual void DisplayNotificationWindow(string message) {
      MessageBox.Show(message, E2Client.ClientName, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
  }
}
