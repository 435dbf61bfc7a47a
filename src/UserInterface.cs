using System.Windows.Forms;

namespace E2Explorer {
  /// <summary>
  /// The base interface object has no browser; subclasses override WebBrowser to supply one.
  /// </summary>
  public class UserInterface : IUserInterface {
    public virtual WebBrowser WebBrowser {
      get { return null; }
    }
  }
}
