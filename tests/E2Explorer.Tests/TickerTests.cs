using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;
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

    /// <summary>
    /// A chatterbox message written back as XML (Message.GenerateContentFromProperties) reads back
    /// with its time.
    /// </summary>
    [Fact]
    public void ChatterboxMessageWrittenBackAsXmlKeepsItsTime()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.NewClient(site);
        Message sent = new Message(client);
        sent.MessageTime = new DateTime(2007, 11, 28, 13, 50, 30);
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(sent.GenerateContentFromProperties());

        Message read = new Message(client);
        read.LoadFromXml(xml.DocumentElement);
        Assert.Equal(sent.MessageTime, read.MessageTime);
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

    private static string UserSearchWriteUp(int nodeId, int up, int down)
    {
      return "<wu createtime=\"2006-05-05 06:10:00\" marked=\"0\" hidden=\"0\" cools=\"0\" wrtype=\"thing\"><rep up=\"" + up
        + "\" down=\"" + down + "\">" + (up - down) + "</rep><e2link node_id=\"" + nodeId + "\">Writeup " + nodeId
        + "</e2link><parent><e2link node_id=\"3010\">Lighthouse</e2link></parent></wu>";
    }

    /// <summary>
    /// A user's writeups come newest first, as the site sends them and the ticker caches them;
    /// the median is that of their reputations, not the middle writeup's.
    /// </summary>
    [Fact]
    public void UserSearchMedianReputationIsTakenOverTheSortedReputations()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.NewClient(site);
        File.WriteAllText(client.WorkingDirectory + "User Search XML Ticker II.xml", "<usersearch user=\"bob\" writeupCount=\"3\">"
          + UserSearchWriteUp(3031, 4, 0) + UserSearchWriteUp(3012, 1, 0) + UserSearchWriteUp(3002, 7, 0) + "</usersearch>");

        UserSearchTicker ticker = new UserSearchTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], true);
        Assert.Equal(3, ticker.WriteUps.Count);
        Assert.Equal(4m, ticker.MedianReputation);
      }
    }

    /// <summary>
    /// A user search whose site answers each page without the writeupCount of the list.
    /// </summary>
    private class UserSearchWithoutCount : UserSearchTicker
    {
      public int Requests;

      public UserSearchWithoutCount(E2Client client) : base(client, null, false) { }

      public override HttpStatusCode RequestFromServer(Uri uri)
      {
        Assert.True(++Requests <= 4, "page requested " + Requests + " times");
        // A document that does not load is reported as NodeBase.RequestFromServer(Uri) does.
        return GeneratePropertiesFromContent("<usersearch user=\"alice\"></usersearch>") ? HttpStatusCode.OK : HttpStatusCode.UnsupportedMediaType;
      }
    }

    /// <summary>
    /// Pages that never tell the total count as failures, so paging stops after four of them.
    /// </summary>
    [Fact]
    public void UserSearchStopsPagingWhenTheSiteGivesNoCount()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        UserSearchWithoutCount ticker = new UserSearchWithoutCount(TestEnvironment.LoggedOnClient(site, "alice", "secret"));
        ticker.ParameterSearchUser = "alice";

        Assert.NotEqual(HttpStatusCode.OK, ticker.RequestFromServer());
        Assert.Equal(4, ticker.Requests);
      }
    }

    /// <summary>
    /// The session's personal nodes are the list of the last load, not every list loaded.
    /// </summary>
    [Fact]
    public void SessionRefreshKeepsOneCopyOfThePersonalNodes()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        E2Client client = TestEnvironment.NewClient(site);
        PersonalSessionTicker ticker = new PersonalSessionTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);
        string session = "<e2session><personalnodes><pn>Lighthouse</pn><pn>Fog</pn></personalnodes></e2session>";
        Assert.True(ticker.LoadFromXml(session));
        Assert.True(ticker.LoadFromXml(session));

        Assert.Equal(new object[] { "Lighthouse", "Fog" }, ticker.PersonalNodes.ToArray());
      }
    }

    /// <summary>
    /// A chatterbox that keeps the address of its request instead of sending it.
    /// </summary>
    private class ChatterboxRequest : UniversalMessageTicker
    {
      public Uri Requested;

      public ChatterboxRequest(E2Client client) : base(client, null, false) { }

      public override HttpStatusCode RequestFromServer(Uri uri)
      {
        Requested = uri;
        return HttpStatusCode.OK;
      }
    }

    /// <summary>
    /// Refreshing a chatterbox that has no message yet asks for the messages after id 0.
    /// </summary>
    [Fact]
    public void ChatterboxRefreshWithNoMessageAsksFromMessageZero()
    {
      using (SiteStandIn site = new SiteStandIn())
      {
        ChatterboxRequest ticker = new ChatterboxRequest(TestEnvironment.LoggedOnClient(site, "alice", "secret"));
        ticker.ResetRequestIdentifier();
        ticker.RequestFromServer(4004, 0);

        Assert.Matches("[?&]msglimit=0(&|$)", ticker.Requested.Query);
      }
    }
  }
}
