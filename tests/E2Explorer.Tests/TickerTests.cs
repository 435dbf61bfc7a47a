using System;
using System.Collections;
using System.IO;
using System.Net;
using Xunit;

namespace E2Explorer.Tests
{
  public class TickerTests
  {
    /// <summary>
    /// Requests a ticker as its refresher does, repeating a request the transport drops (the
    /// refresher itself would only try again minutes later).
    /// </summary>
    private static void Fetch(NodeBase ticker)
    {
      TestEnvironment.WaitFor(() => ticker.RequestFromServer() == HttpStatusCode.OK);
    }

    /// <summary>
    /// The tickers the client starts before logon fetch from the stand-in; each nodelet shows what
    /// was served, in GetHtml and in the .dat file that NodeletRefresher.js reads.
    /// </summary>
    [Theory]
    [InlineData(Ticker.TickerType.NewWriteUps, "NewWriteupsNodelet", "?op=load&amp;node_id=3031\" title=\"Ada Lovelace (person)\">person</a>")]
    [InlineData(Ticker.TickerType.Rooms, "RoomsNodelet", "?op=load&amp;node_id=3301\">The Lounge</a>")]
    [InlineData(Ticker.TickerType.Random, "RandomNodelet", "?op=load&amp;node_id=30")]
    public void SiteTickerNodeletShowsWhatTheSiteServed(Ticker.TickerType type, string nodeletId, string expectedHtml)
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.NewClient(site);
        Fetch(client.Tickers[type]);

        // The ticker's own refresher may be rewriting the file at the same moment.
        TestEnvironment.WaitFor(() => File.ReadAllText(client.CacheDirectory + nodeletId + ".dat").Contains(expectedHtml));
        Assert.Contains("id=\"" + nodeletId + "\"", client.Tickers[type].GetHtml());
        Assert.Contains(expectedHtml, client.Tickers[type].GetHtml());
      }
    }

    [Fact]
    public void ClientVersionTickerReadsTheRegistry()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        ClientVersionTicker ticker = (ClientVersionTicker)TestEnvironment.NewClient(site).Tickers[Ticker.TickerType.ClientVersions];
        Fetch(ticker);

        IEnumerator clients = ticker.Clients.GetEnumerator();
        Assert.True(clients.MoveNext());
        Assert.Equal("0.9.20071128 beta", ((ClientVersion)clients.Current).Version);
      }
    }

    /// <summary>
    /// A user who has moved to a room shows up in Other Users with the room and the group flags.
    /// </summary>
    [Fact]
    public void OtherUsersListsALoggedOnUserInTheRoom()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.LoggedOnClient(site, "alice", "secret");
        TestEnvironment.WaitFor(() => client.TellServer(null, new Hashtable { { "node_id", 3301 }, { "changeroom", 3301 } }) == HttpStatusCode.OK);
        OtherUsersTicker ticker = (OtherUsersTicker)client.Tickers[Ticker.TickerType.OtherUsers];
        Fetch(ticker);

        OtherUser alice = ticker.OtherUsers[0];
        Assert.Equal("alice", alice.User.Title);
        Assert.Equal("The Lounge", alice.Room.Title);
        Assert.Equal(1200, alice.Experience);
        Assert.True(alice.IsEdevite);
        Assert.False(alice.IsE2God);
      }
    }

    /// <summary>
    /// A C! on one of alice's writeups reaches her Node Tracker, which shows her new average of
    /// cools per writeup.
    /// </summary>
    [Fact]
    public void ANewCoolShowsTheNewAverageCoolsPerWriteup()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        DateTime start = DateTime.Now;
        E2Client client = TestEnvironment.LoggedOnClient(site, "alice", "secret");
        UserSearchTicker ticker = (UserSearchTicker)client.Tickers[Ticker.TickerType.UserSearch];
        // The ticker's refresher makes its first request at once, then waits two minutes.
        TestEnvironment.WaitFor(() => ticker.LastUpdate > start);
        site.GetAs("bob", "hunter2", "?op=cool&cool_id=3021");
        Fetch(ticker);

        Assert.Contains("Average Cools per Writeup: 1 (+0.5)", client.UserSearchNotifications.GetHtml("Your Writeups"));
      }
    }

    /// <summary>
    /// Tracking a node (op=track) stores it; the tracked nodes ticker reads it back from the store
    /// and lists it, and a date before it was tracked does not give it.
    /// </summary>
    [Fact]
    public void TrackedNodesTickerLoadsTheUsersTrackedNodesByDate()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.LoggedOnClient(site, "alice", "secret");
        Node lighthouse = NodeBase.CreateInstance(client);
        TestEnvironment.WaitFor(() => lighthouse.RequestFromServer("Lighthouse") == HttpStatusCode.OK);
        Node.CreateInstance(client, lighthouse).Track();

        TrackedNodesTicker ticker = (TrackedNodesTicker)client.Tickers[Ticker.TickerType.TrackedNodes];
        Assert.Contains("?op=load&amp;node_id=3010\" title=\"Lighthouse\"", ticker.GetHtml());
        TrackedNodesTicker before = new TrackedNodesTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);
        before.LoadNodes(DateTime.Now.AddDays(-1));
        Assert.Empty(before.TrackedNodes);
      }
    }
  }
}
