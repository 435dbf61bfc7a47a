using System;
using System.Xml;

namespace E2Explorer
{
  // SKELETON: to be written.
  public class TrackedNodesTicker : Ticker
  {
    private System.Collections.ArrayList trackedNodes = new System.Collections.ArrayList();
    public System.Collections.ArrayList TrackedNodes { get { return trackedNodes; } }
    public void LoadNodes(DateTime date) { }
    public void RefreshNodes() { }
    public TrackedNodesTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
      : base(client, interfacesTicker, doLoadFromCache) { }
    public override string GenerateContentFromProperties() { return Content; }
    public override bool LoadFromXml(XmlDocument xmlDocument) { return false; }
  }
}
