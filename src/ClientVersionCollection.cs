using System.Collections;
using System.Xml;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class ClientVersionCollection
  {
    private ArrayList list = new ArrayList();
    public ClientVersionCollection(E2Client client) { }
    public int Count { get { return list.Count; } }
    public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    public bool LoadFromXml(XmlNode xml) { return true; }
  }
}
