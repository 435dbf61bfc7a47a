using System;
using System.Text;

namespace E2Explorer
{
  /// <summary>
  /// Loads an Maintenance Nodes Ticker
  /// </summary>
  public class MaintenanceNodesTicker : Ticker
  {
    #region Constructors

    /// <summary>
    /// Instantiates a new Maintenance Nodes Ticker
    /// </summary>
    /// <param name="tickerInterfaces">the tickerInterfaces contains a reference to the active client</param>
    /// <param name="doLoadFromCache">indicates if from the cache directory should be loaded.</param>
    public MaintenanceNodesTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache)
      : base(client, tickerInterfaces, doLoadFromCache)
    {
    }

    #endregion Constructors

    #region Properties

    private E2LinkCollection maintenanceNodes;
    /// <summary>
    /// Collection with links to maintenance nodes
    /// </summary>
    public E2LinkCollection MaintenanceNodes
    {
      get => maintenanceNodes;
    }
    #endregion Properties
    /// <summary>
    /// Clears the message and loaded settings of this class.
    /// </summary>
    public override void Clear()
    {
      // Collection is created before base.Clear so it is never null afterwards; the title is set
      // after base.Clear to keep this ticker's title.
      maintenanceNodes = new E2LinkCollection(Client);
      base.Clear();
      Title = "Maintenance Nodes XML Ticker";
    }
    /// <summary>
    /// returns true if the <paramref name="nodeId"/> is member of this collection
    /// </summary>
    /// <param name="nodeId">the node to lookup</param>
    public bool Contains(int nodeId)
    {
      foreach (E2Link link in MaintenanceNodes) {
        if (link.NodeId == nodeId)
          return true;
      }
      // Linear scan; an empty collection returns false.
      return false;
    }
    /// <summary>
    /// Generates the Content from a set of objects.
    /// </summary>
    public override string GenerateContentFromProperties()
    {
      StringBuilder content = new StringBuilder();
      // Each link writes its own element inside the maintenance root; with no links the output is
      // an empty root element.
      content.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<maintenance>\r\n");
      foreach (E2Link link in MaintenanceNodes) {
        content.Append(link.GenerateContentFromProperties());
      }
      content.Append("</maintenance>\r\n");
      Content = content.ToString();
      return Content;
    }
    /// <summary>
    /// loads the maintenance ticker from an xml document
    /// </summary>
    public override bool LoadFromXml(System.Xml.XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        return false;
      // Clear runs before parsing so links from an earlier load are dropped; it also creates the
      // collection that Add fills below.
      Clear();
      // Unknown child tags are logged and skipped without changing the returned result.
      foreach (System.Xml.XmlNode node in xmlDocument.DocumentElement.ChildNodes) {
        if (DataFormatter.IsEqual(node.Name, "e2link")) {
          E2Link link = new E2Link(Client);
          link.LoadFromXml(node);
          MaintenanceNodes.Add(link);
        } else
          Client.LogError("Invalid xml tag found in MaintenanceNodesTicker.maintenance <" + node.Name + ">", NodeId, Title, new System.Xml.XmlException());
      }
      int checksum = 0;
      foreach (E2Link link in MaintenanceNodes)
        checksum += link.NodeId;
      // RequestIdentifier is the sum of all link node ids, e.g. ids 120 and 35 give "155"; an
      // empty list gives "0", and different sets with the same sum give the same identifier.
      RequestIdentifier = checksum.ToString(E2Client.CultureInfo);
      LastUpdate = DateTime.Now;
      return true;
    }
  }
}
