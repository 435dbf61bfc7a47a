using System;
using System.Xml;

namespace E2Explorer
{
  // SKELETON: to be written.
  public class AvailableRoomsTicker : Ticker
  {
    private E2LinkCollection rooms;
    public E2LinkCollection Rooms { get { return rooms; } }
    public override void Clear() { rooms = new E2LinkCollection(Client); base.Clear(); }
    public AvailableRoomsTicker(E2Client client, XmlInterfacesTicker interfacesTicker, bool doLoadFromCache)
      : base(client, interfacesTicker, doLoadFromCache) { }
    public override string GenerateContentFromProperties() { return Content; }
    public override bool LoadFromXml(XmlDocument xmlDocument) { return false; }
  }
}
