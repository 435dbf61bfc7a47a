using System;
using System.Xml;

namespace E2Explorer
{
  // SKELETON: to be written.
  public class RandomNodesTicker : Ticker
  {

    public RandomNodesTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
      : base(client, interfacesTicker, doLoadFromCache) { }
    public override string GenerateContentFromProperties() { return Content; }
    public override bool LoadFromXml(XmlDocument xmlDocument) { return false; }
  }
}
