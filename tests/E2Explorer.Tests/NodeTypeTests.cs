using System;
using System.Net;
using Xunit;

namespace E2Explorer.Tests
{
  /// <summary>
  /// One stand-in and one client (not logged on) for all the node pages.
  /// </summary>
  public sealed class SiteClient : IDisposable
  {
    public readonly SiteStandIn Site = new SiteStandIn();
    public readonly E2Client Client;

    public SiteClient()
    {
      Client = TestEnvironment.NewClient(Site);
    }

    public void Dispose()
    {
      Site.Dispose();
    }
  }

  public class NodeTypeTests : IClassFixture<SiteClient>
  {
    private readonly E2Client client;

    public NodeTypeTests(SiteClient fixture)
    {
      client = fixture.Client;
    }

    /// <summary>
    /// Fetches a page as FormMain.LoadNode does: a generic node by id or title, then the class
    /// that fits its type. A request the transport drops is repeated.
    /// </summary>
    private Node Load(string titleOrId)
    {
      Node node = NodeBase.CreateInstance(client);
      int nodeId;
      bool byId = int.TryParse(titleOrId, out nodeId);
      TestEnvironment.WaitFor(() => (byId ? node.RequestFromServer(nodeId) : node.RequestFromServer(titleOrId)) == HttpStatusCode.OK);
      return Node.CreateInstance(client, node);
    }

    [Theory]
    [InlineData("Lighthouse", typeof(E2Node), "A tower that keeps ships off the rocks")]
    [InlineData("3011", typeof(E2Node), "You are only viewing 1 writeup by <cite>alice</cite>")]
    [InlineData("alice", typeof(User), "Hello, I am <b>alice</b>.")]
    [InlineData("Everything FAQ", typeof(SuperDoc), "Write a writeup in an e2node.")]
    [InlineData("edev", typeof(UserGroup), "node_id=1323377\">sampleauthor</a>")]
    [InlineData("The Lounge", typeof(Room), "A quiet room with armchairs.")]
    [InlineData("Site Rules", typeof(UnsupportedNodeType), "This node type (document) is either not supported")]
    [InlineData("No Such Node", typeof(SuperDoc), "?op=open&amp;node_id=3199\" title=\"Create a new with this title\"")]
    public void PageLandsInItsClassAndShowsItsContent(string titleOrId, Type expectedClass, string expectedHtml)
    {
      Node node = Load(titleOrId);

      Assert.Equal(expectedClass, node.GetType());
      Assert.Contains(expectedHtml, node.GetHtml());
    }

    /// <summary>
    /// A fetched link is turned back into its [link] form, also when its text holds a pipe.
    /// </summary>
    [Fact]
    public void AFetchedLinkWithAPipeInItsTextTurnsBackIntoOneLink()
    {
      Assert.Equal("[Black|White]", DataFormatter.UnparseLinks(client, "<a href=\"/index.pl?node=Black%7CWhite\">Black|White</a>"));
    }

    [Fact]
    public void UserPageGivesTheFiguresTheCacheKeepsAndItsToolbar()
    {
      User alice = (User)Load("alice");

      CachedNode cached = new CachedNode(client, alice);
      Assert.Equal(3, cached.UserLevel);
      Assert.Equal(1200, cached.Experience);
      Assert.Equal(2, cached.WriteUpCount);
      Assert.Equal(new DateTime(2007, 11, 28, 14, 3, 22), cached.LastSeen);
      Assert.Contains("?op=friend&amp;value=False&amp;author_id=2001&amp;author=alice\"", alice.GetHtml());
    }

    /// <summary>
    /// Logon reads the user's own page for the level (E2Client.DoPostLoginUpdates).
    /// </summary>
    [Fact]
    public void LogOnTakesTheLevelFromTheUsersPage()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        Assert.Equal(3, TestEnvironment.LoggedOnClient(site, "alice", "secret").User.Level);
      }
    }
  }
}
