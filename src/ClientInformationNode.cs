namespace E2Explorer
{
  /// <summary>
  /// A node that carries information about the client. It has no fields of its own, so a cached
  /// copy keeps only the fields every node has (CachedNode).
  /// </summary>
  public class ClientInformationNode : Node
  {
    public ClientInformationNode(E2Client client) : base(client)
    {
    }

    public ClientInformationNode(E2Client client, NodeBase node) : base(client, node)
    {
    }
  }
}
