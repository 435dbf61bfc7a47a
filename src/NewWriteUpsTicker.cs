using System;
using System.Xml;

namespace E2Explorer
{
  // SKELETON: to be written.
  public class NewWriteUpsTicker : Ticker
  {
    private NewWriteUpsCollection newWriteUps;
    public NewWriteUpsCollection NewWriteUps { get { return newWriteUps; } }
    public override void Clear() { newWriteUps = new NewWriteUpsCollection(Client); base.Clear(); }
    public NewWriteUpsTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
      : base(client, interfacesTicker, doLoadFromCache) { }
    public override string GenerateContentFromProperties() { return Content; }
    public override bool LoadFromXml(XmlDocument xmlDocument) { return false; }
  }
}
