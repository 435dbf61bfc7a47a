/*
 * Renders a best-users ticker as an HTML nodelet: GetHtml wraps whatever OutputHtml builds in a
 * div with id BestUsersNodelet. OutputHtml writes that same text to a disk cache file when the
 * previous and current request identifiers match. Clear resets the base ticker state, empties the
 * user list and restores the title.
 */
using System.Xml;
using System.Text;
using System.Web;

namespace E2Explorer
{
  public class BestUsersTicker : Ticker
  {
    System.Collections.ArrayList bestUsers = new System.Collections.ArrayList();


    // Constructor
    public BestUsersTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) : base(client, tickerInterfaces, doLoadFromCache) {}


    override public void Clear()
    {
      base.Clear();
      bestUsers.Clear();
      Title = "Everything's Best Users XML Ticker";
    }

    override public string GenerateContentFromProperties()
    {
      return "";
    }

    /// <summary>
    /// Writes out the content as HTML:
    /// </summary>
    override public string GetHtml()
    {
      return "  <div class=\"Nodelet\" id=\"BestUsersNodelet\">\r\n"+OutputHtml()+"  </div>\r\n";
    }

    override public string OutputHtml()
    {
      System.Text.StringBuilder html = new System.Text.StringBuilder();

      // The cache write happens before returning, so the file holds the same string the caller
      // receives.
      if(PreviousRequestIdentifier==RequestIdentifier)
        SaveToDiskCache("BestUsersNodelet.dat", html.ToString());

      return html.ToString();
    }

    override public bool LoadFromXml(XmlDocument xmlDocument)
    {
      if(xmlDocument==null)
        return false;

      return false;
    }
  }
}
