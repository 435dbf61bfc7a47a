using System.Xml;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class OtherUser
  {
    private E2Link user; private E2Link room;
    public OtherUser(E2Client client) { user = new E2Link(client); room = new E2Link(client); }
    public E2Link User { get { return user; } }
    public E2Link Room { get { return room; } }
    public int Experience { get { return 0; } }
    public bool IsE2God { get { return false; } }
    public bool IsContentEditor { get { return false; } }
    public bool IsEdevite { get { return false; } }
    public bool IsBorged { get { return false; } }
    public bool LoadFromXml(XmlNode xml) { return true; }
  }
}
