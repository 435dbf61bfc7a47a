using System.Xml;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class NodeSuggestCollection
  {
    public NodeSuggestCollection(E2Client client) { }
    public int Count { get { return 0; } }
    public bool LoadFromXml(XmlNode xml) { return true; }
    public string GenerateContentFromProperties() { return ""; }
    public string GetHtml() { return ""; }
  }
}
