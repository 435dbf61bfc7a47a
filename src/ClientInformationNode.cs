namespace E2Explorer
{
  // SKELETON: to be written.
  public class ClientInformationNode : Node
  {
    public ClientInformationNode(E2Client client) : base(client) { }
  }
}
