using System;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class User : Node
  {
    public User(E2Client client) : base(client) { NodeType = "user"; }
    public User(E2Client client, NodeBase node) : base(client, node) { }
    public int Level { get { return 0; } }
    public int Experience { get { return 0; } }
    public DateTime LastSeen { get { return DateTime.MinValue; } }
    public int WriteUpCount { get { return 0; } }
  }
}
