/*
 * Checks the client's local store by writing through E2Client's Configurations and Database
 * members and reading the values back, either through a second Configurations object or through
 * database queries. The constructor logs a client on through TestEnvironment.LoggedOnClient
 * against a new SiteStandIn, and Dispose disposes that site. xUnit builds a new class instance for
 * every test, so these fields are never shared between tests.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Threading;
using Xunit;

namespace E2Explorer.Tests
{
  /// <summary>
  /// The local store through MicrosoftAccess2003Database as E2Client joins it, on the Access driver
  /// stand-in. Friends and foes, favorites, cached votes and the local logon are tested through the
  /// jobs that use them (OpTests, MainWindowTests).
  /// </summary>
  public class DatabaseTests : IDisposable
  {
    private SiteStandIn site = new SiteStandIn();
    private E2Client client;

    public DatabaseTests()
    {
      // The Configurations objects built below are keyed on client.User.UserId, which this logon
      // sets.
      client = TestEnvironment.LoggedOnClient(site, "alice", "secret");
    }

    public void Dispose()
    {
      site.Dispose();
    }

    [Fact]
    public void ConfigurationValuesAreReadBack()
    {
      client.Configurations.Proxy = new WebProxy("http://127.0.0.1:9/");
      client.Configurations.NotificationDuration = 30;
      client.Configurations.ScratchpadFont = new Font("Courier New", 12);
      Assert.Equal("default", client.Configurations.Skin);
      System.IO.Directory.CreateDirectory(client.SkinsDirectory + "plain");
      client.Configurations.Skin = "plain";

      // A second Configurations built on the same user id reads the stored values, not the ones
      // still held by client.Configurations, so these asserts test the round trip through the
      // store.
      Configurations loaded = new Configurations(client.User.UserId, client);
      Assert.Equal(new Uri("http://127.0.0.1:9/"), loaded.Proxy.Address);
      Assert.Equal(30, loaded.NotificationDuration);
      Assert.Equal(12, loaded.ScratchpadFont.Size);
      Assert.Equal("plain", loaded.Skin);
    }

    [Fact]
    public void AFractionalSettingIsSavedWhereTheCultureWritesADecimalComma()
    {
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // Under de-DE, 10.5 is printed as "10,5". The font is saved while that culture is active,
      // and the culture is restored in finally before the read. A read under the test's normal
      // culture must therefore still give 10.5.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        client.Configurations.ScratchpadFont = new Font("Courier New", 10.5f);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
      Assert.Equal(10.5f, new Configurations(client.User.UserId, client).ScratchpadFont.Size);
    }

    [Fact]
    public void ARememberedPasswordReadsBackAsTyped()
    {
      Assert.Equal("secret", client.Database.GetPassword("alice"));
    }

    [Fact]
    public void ACachedNodeIsUpdatedInPlace()
    {
      CachedNode node = new CachedNode();
      node.NodeId = 9001;
      node.Title = "Cached Once";
      node.NodeType = "e2node";
      int first = client.Database.InsertCachedNode(node);
      node.Reputation = 7;
      // Inserting the same NodeId a second time returns the first insert's result. As the next
      // asserts check, it leaves one row for the title, now with Reputation 7.
      Assert.Equal(first, client.Database.InsertCachedNode(node));
      Assert.Equal(1, client.Database.GetNodesFromCache("Cached Once", "e2node").Count);
      Assert.Equal(7, client.Database.GetNodeFromCache(9001, false).Reputation);
    }

    [Fact]
    public void ACoolAndAVoteOnANodeNotYetCachedAreRecorded()
    {
      Assert.NotEqual(-1, client.Database.InsertCool(9201, false));
      Assert.NotEqual(-1, client.Database.InsertVote(9202, 1, false, ""));
    }

    [Fact]
    public void QueriesWithTopGiveTheFirstRows()
    {
      client.Database.InsertSession(3, 1200, 2, 0);
      // The query time is one minute after now, which is later than the session just inserted.
      PersonalSessionTicker session = client.Database.GetMyPersonalSessionByDate(DateTime.Now.AddMinutes(1), client.User.UserId);
      Assert.Equal(new int[] { 3, 1200, 2 }, new int[] { session.Level, session.Experience, session.WriteUpCount });

      for (int i = 0; i < 30; i++)
      {
        CachedNode node = new CachedNode();
        node.NodeId = 9100 + i;
        node.AuthorId = E2Client.CreatorNodeId;
        node.Title = "Writeup " + i;
        node.NodeType = "writeup";
        client.Database.InsertCachedNode(node);
      }
      // 30 writeups are inserted, but 26 ids are expected, written as 25 + 1, so the query returns
      // a capped number of rows rather than all of them.
      Assert.Equal(25 + 1, client.Database.GetAuthorsNodeIds().Count);
      // Asks for 3 blank nodes from id 9100 and expects 9100, 9101 and 9102 in that order, the
      // lowest ids of the inserted run.
      ArrayList blank = client.Database.GetBlankNodes(3, 9100);
      Assert.Equal(new int[] { 9100, 9101, 9102 }, new int[] { ((CachedNode)blank[0]).NodeId, ((CachedNode)blank[1]).NodeId, ((CachedNode)blank[2]).NodeId });
    }
  }
}
