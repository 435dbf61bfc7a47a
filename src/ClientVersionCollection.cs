using System;
using System.Collections;
using System.Xml;

namespace E2Explorer
{
  /// <summary>
  /// The clients listed in the client registry, in document order.
  /// </summary>
  public class ClientVersionCollection
  {
    private E2Client client;
    private ArrayList clientVersions;

    public ClientVersionCollection(E2Client client)
    {
      this.client = client;
      clientVersions = new ArrayList();
    }

    public int Count
    {
      get { return clientVersions.Count; }
    }

    public void Clear()
    {
      clientVersions.Clear();
    }

    public IEnumerator GetEnumerator()
    {
      return clientVersions.GetEnumerator();
    }

    /// <summary>
    /// Replaces the contents with the client children of the given element (clientregistry).
    /// Unknown tags are logged and skipped; an exception keeps the entries read so far and returns
    /// false.
    /// </summary>
    public bool LoadFromXml(XmlNode xml)
    {
      if (xml == null)
        return false;

      Clear();
      try
      {
        foreach (XmlNode node in xml.ChildNodes)
        {
          if (DataFormatter.IsEqual(node.Name, "client"))
          {
            ClientVersion clientVersion = new ClientVersion(client);
            clientVersion.LoadFromXml(node);
            clientVersions.Add(clientVersion);
          }
          else
            client.LogError("Invalid xml tag found in ClientVersions <" + node.Name + ">", 0, "", new XmlException());
        }
      }
      catch (Exception e)
      {
        client.LogError("", 0, "", e);
        return false;
      }

      return true;
    }
  }
}
