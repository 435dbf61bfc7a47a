/*
 * Runs each op as a generated page's link would, through Navigate on blank.htm with op=... in the
 * query. The window is freshly logged on with a new profile by MainWindowTests.LoggedOnWindow in
 * the constructor. Effects are checked in the client's database, its saved-documents folder, the
 * menus and the open forms, or by fetching nodes from the site with Get or GetAs. Ops that raise
 * modal dialogs have their answers queued through TestEnvironment.Answer before the op runs.
 * Dispose hides the windows and disposes the site.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace E2Explorer.Tests
{
  /// <summary>
  /// The ops that generated pages link to, through IUserInterface.Navigate on a window logged on to
  /// the site stand-in as alice, each with its effect seen in the store or on the stand-in.
  /// </summary>
  public class OpTests : IDisposable
  {
    private SiteStandIn site = new SiteStandIn();
    private FormMain form;
    private E2Client client;

    public OpTests()
    {
      form = MainWindowTests.LoggedOnWindow(site, "alice", "secret");
      client = form.Client;
    }

    public void Dispose()
    {
      TestEnvironment.HideWindows();
      site.Dispose();
    }

    private void Op(string query)
    {
      // The op text is appended as it stands, so a caller's string carries its own & separators.
      client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=" + query));
    }

    private static bool IsOpen(Type type)
    {
      foreach (Form open in Application.OpenForms)
        if (open.GetType() == type) return true;
      return false;
    }

    [Fact]
    public void SaveTrackBookmarkAndFavoriteTheNodeShown()
    {
      Op("load&title=Lighthouse");
      // The node is loaded first, and saving it by id writes a file named after its title.
      Op("save&node_id=3010");
      Assert.True(File.Exists(client.SavedDocumentsDirectory + "Lighthouse.xml"));

      // The key is written as amp;node_id, as in HTML-escaped links, and must still be read as
      // node_id.
      Op("track&amp;node_id=3012");
      Assert.Contains(client.Database.GetTrackedNodes(DateTime.Now).ToArray(), n => ((CachedNode)n).NodeId == 3012);

      Op("bookmark&node_id=3010");
      // The user's page, as fetched from the site, lists an e2link to 3010 once the bookmark has
      // reached the site.
      Assert.Contains("<e2link node_id=\"3010\">", site.GetAs("alice", "secret", "?node=alice&type=user"));

      // The first logon's own favorite goes in the same folder from the post-login thread.
      TestEnvironment.WaitFor(() => FindFavorite(E2Client.ClientName).Length > 0);
      Op("favorite&node_id=3010");
      // The third main-menu item holds the favorite folders. In a favorite's submenu, index 0
      // opens the node and index 1 deletes the favorite.
      ToolStripMenuItem folder = (ToolStripMenuItem)((MenuStrip)TestEnvironment.Find(form, "menuMain")).Items[2];
      ToolStripMenuItem favorite = (ToolStripMenuItem)((ToolStripMenuItem)folder.DropDownItems["Uncategorized"]).DropDownItems["Lighthouse"];

      // Another node is loaded first, so the page shown after Open proves that the favorite's node
      // was loaded.
      Op("load&node_id=3050");
      favorite.DropDownItems[0].PerformClick();
      Assert.Contains("A tower that keeps ships off the rocks", MainWindowTests.Page(form));
      favorite.DropDownItems[1].PerformClick();
      Assert.Empty(FindFavorite("Lighthouse"));
    }

    /// <summary>
    /// A writeup saved from its node's page (op=save with the writeup's id) reads back as the
    /// writeup, with the type id and creation time the site gave it.
    /// </summary>
    [Fact]
    public void ASavedWriteupReadsBackWithItsTypeAndTime()
    {
      Op("load&title=Lighthouse");
      // 3011 is a writeup inside the loaded node, so the file read below holds the writeup rather
      // than the node.
      Op("save&node_id=3011");
      E2Node saved = new E2Node(client);
      Assert.True(saved.LoadFromXml(File.ReadAllText(client.SavedDocumentsDirectory + "Lighthouse (idea).xml")));
      Assert.Equal(117, saved.NodeTypeId);
      Assert.Equal(new DateTime(2006, 3, 18, 17, 46, 58), saved.CreateTime);
    }

    private object[] FindFavorite(string title)
    {
      // A new Favorites object reads what was stored rather than the menu. An object[] result
      // suits both Assert.Empty and the Length check.
      foreach (FavoriteFolder folder in new Favorites(client).Folders)
        foreach (FavoriteNode node in folder.Nodes)
          if (node.Title == title) return new object[] { node };
      return new object[0];
    }

    [Fact]
    public void VoteAndCoolReachTheSiteAndACachedVoteWaitsInTheStore()
    {
      Op("load&node_id=3030");
      Op("vote&vote=1&node_id=3031&author=bob");
      // cast="1" in the node as the voter fetches it shows the vote was recorded. The page then
      // says the user has already voted.
      Assert.Contains("cast=\"1\"", site.GetAs("alice", "secret", "?node_id=3031"));
      Assert.Contains("You have already voted on this writeup", MainWindowTests.Page(form));

      Op("cool&node_id=3031");
      Assert.Contains("<e2link node_id=\"2001\">alice</e2link>", site.Get("?node_id=3031"));

      // With votes cached by default, a vote stays in the store. The site shows cast 0 for 3002,
      // and the store holds one vote with node 3002 and cast -1.
      client.Configurations.CacheVotesByDefault = true;
      Op("load&node_id=3001");
      Op("vote&vote=-1&node_id=3002&author=sampleauthor");
      Assert.Contains("cast=\"0\"", site.GetAs("alice", "secret", "?node_id=3002"));
      Assert.Equal(1, client.Database.GetCachedVoteCount());
      CachedVote vote = (CachedVote)client.Database.GetCachedVotes(10)[0];
      Assert.Equal(new int[] { 3002, -1 }, new int[] { vote.NodeId, vote.Cast });
    }

    /// <summary>
    /// Submit stops at Cancel, pressed while the first saved vote or C! is sent.
    /// </summary>
    [Fact]
    public void SavedVotesAndCoolsStopAtCancelPressedWhileTheyAreSent()
    {
      client.Configurations.CacheVotesByDefault = true;
      Op("load&node_id=3001");
      // Two votes are cached, one on each node, and usevotes opens their submitter.
      Op("vote&vote=1&node_id=3002&author=sampleauthor");
      Op("load&node_id=3030");
      Op("vote&vote=1&node_id=3031&author=bob");
      Op("usevotes");
      SubmitAndCancelAtTheFirst(MainWindowTests.OpenForm(typeof(FormVoteCacheSubmitter)), "lstCachedVotes", "cmdSubmitVotes");
      Assert.Contains("cast=\"1\"", site.GetAs("alice", "secret", "?node_id=3002"));
      // Cancel comes as the first entry is selected, so the first vote, on 3002, is still sent
      // (cast 1) while the second, on 3031, is not (cast 0).
      Assert.Contains("cast=\"0\"", site.GetAs("alice", "secret", "?node_id=3031"));

      foreach (int nodeId in new int[] { 3001, 3030 })
      {
        Node node = NodeBase.CreateInstance(client);
        // Fetched directly so that the first writeup of each node can be cached as a C!, which
        // gives the cool submitter two entries. The same rule holds: only 3002 receives the C!.
        node.RequestFromServer(nodeId, 0);
        ((E2Node)Node.CreateInstance(client, node)).WriteUps[0].CacheCool();
      }
      Op("usecools");
      SubmitAndCancelAtTheFirst(MainWindowTests.OpenForm(typeof(FormCoolCacheSubmitter)), "lstCools", "cmdSubmit");
      Assert.Contains("<e2link node_id=\"2001\">alice</e2link>", site.Get("?node_id=3002"));
      Assert.DoesNotContain("<e2link node_id=\"2001\">alice</e2link>", site.Get("?node_id=3031"));
    }

    private static void SubmitAndCancelAtTheFirst(Form submitter, string list, string submit)
    {
      ListBox items = (ListBox)TestEnvironment.Find(submitter, list);
      // The handler fires when sending selects the first list entry. BeginInvoke queues the Cancel
      // click to run after the selection change has returned, not inside it.
      items.SelectedIndexChanged += delegate
      {
        if (items.SelectedIndex == 0)
          submitter.BeginInvoke((MethodInvoker)delegate { ((Button)TestEnvironment.Find(submitter, "cmdCancel")).PerformClick(); });
      };
      // OK is queued for a box that is shown during the submit.
      using (TestEnvironment.Answer(TestEnvironment.Click("OK")))
        ((Button)TestEnvironment.Find(submitter, submit)).PerformClick();
      // Cancel stops the sending, but the submitter window is left undisposed.
      Assert.False(submitter.IsDisposed);
    }

    /// <summary>
    /// The soft linker posts each link once however often Soft Link is pressed, and Cancel or
    /// closing the window skips the links left, after which the linker closes itself.
    /// </summary>
    [Fact]
    public void SoftLinkPostsEachLinkOnceAndStopsAtCancelOrClose()
    {
      Op("load&title=Lighthouse");
      foreach (bool cancel in new bool[] { true, false })
      {
        Op("softlink&node_id=3010");
        Form linker = MainWindowTests.OpenForm(typeof(FormSoftLinker));
        ListBox links = (ListBox)TestEnvironment.Find(linker, "lstLinks");
        Button softLink = (Button)TestEnvironment.Find(linker, "cmdSoftLink");
        // Soft Link is pressed twice, but the list must show the first link as sent only once.
        softLink.PerformClick();
        softLink.PerformClick();
        // Cancel (first pass) or Close (second pass) comes once the first link has started. Either
        // way the second link is skipped, and the linker disposes itself.
        TestEnvironment.WaitFor(() => links.Items[0].ToString().Contains("Soft Linking... "));
        if (cancel) ((Button)TestEnvironment.Find(linker, "cmdCancel")).PerformClick();
        else linker.Close();
        TestEnvironment.WaitFor(() => linker.IsDisposed);
        Assert.Equal(new string[] { "[Fog]\tSoft Linking... OK", "[Harbor]\tSkipped!", "Finished Soft Linking!" },
          new ArrayList(links.Items).ToArray(typeof(string)));
      }
    }

    [Fact]
    public void MsgAsksForTheTextAndSendsIt()
    {
      Op("load&title=Lighthouse");
      TestEnvironment.Answer(box =>
      {
        TestEnvironment.Find(box, "txtText").Text = "nice lamp";
        TestEnvironment.Click("OK")(box);
      });
      Op("msg&author=bob&re=Lighthouse");
      // The text arrives in the recipient's messages on the site as "re: [title] - text".
      Assert.Contains("re: [Lighthouse] - nice lamp", site.GetAs("bob", "hunter2", "?node_id=4002&for_node=me"));
    }

    [Fact]
    public void FriendThenFoeThroughTheFriendDialog()
    {
      // The friend dialog is modal, so its cmdOk answer is queued before the op that opens it.
      TestEnvironment.Answer(TestEnvironment.Click("cmdOk"));
      Op("friend&value=True&author_id=2002&author=bob");
      Assert.Contains("bob", client.Database.GetFriends().ToArray());
      Assert.Contains("bob", client.Configurations.Friends.ToArray());
      Op("load&title=Lighthouse");
      // As a friend, the author's link on the node page gets class Friend.
      Assert.Contains("by <a class=\"Friend\" href=\"myapp:///blank.htm?op=load&amp;node_id=2002\"", MainWindowTests.Page(form));

      TestEnvironment.Answer(TestEnvironment.Click("cmdOk"));
      Op("friend&value=False&author_id=2002&author=bob");
      Assert.Contains("bob", client.Database.GetFoes().ToArray());
      Assert.DoesNotContain("bob", client.Database.GetFriends().ToArray());
      Assert.DoesNotContain("bob", client.Configurations.Friends.ToArray());
      Op("load&title=Lighthouse");
      // As a foe, both the author's anchor and the author link get class Foe.
      Assert.Contains("<a class=\"Foe\" href=\"#author_bob\"", MainWindowTests.Page(form));
      Assert.Contains("by <a class=\"Foe\" href=\"myapp:///blank.htm?op=load&amp;node_id=2002\"", MainWindowTests.Page(form));
    }

    [Fact]
    public void OpenCreatesAMissingNodeLeavesARoomAndEditsAWriteup()
    {
      Op("load&title=Nowhere Special");
      // Fetching a missing title returns the Findings page. Opening the id 3199 listed there
      // creates the e2node on the site, so a second fetch by title returns type e2node.
      Assert.Contains("Findings:", site.Get("?node=Nowhere Special"));
      Op("open&node_id=3199");
      Assert.Contains("<type>e2node</type>", site.Get("?node=Nowhere Special"));
      Assert.Contains("Nowhere Special", MainWindowTests.Page(form));

      // Loading room 3301 puts the user in it, as user node 4010 on the site shows. Opening the
      // room then leaves it, so 4010 names room 0.
      Op("load&node_id=3301");
      Assert.Contains("node_id=\"3301\"", site.GetAs("alice", "secret", "?node_id=4010"));
      Op("open&node_id=3301");
      // Line breaks and spaces are stripped from the XML before matching, and the one space that
      // "<e2link node_id" needs is put back.
      Assert.Contains("<in_room><e2link node_id=\"0\"", site.GetAs("alice", "secret", "?node_id=4010").Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("<e2linknode_id", "<e2link node_id"));

      Op("load&title=Lighthouse");
      // Opening a node the user has written in opens the writeup editor.
      Op("open&node_id=3010");
      Assert.True(IsOpen(typeof(FormWriteUpEditor)));
    }

    /// <summary>
    /// With the Node Statistics Project taken up (op=nodestatistics), statistics that could not
    /// reach the project's site stay to be sent.
    /// </summary>
    [Fact]
    public void NodeStatisticsThatCouldNotBeSentStayToBeSent()
    {
      // Yes takes up full participation in the Node Statistics Project before any nodes are
      // cached.
      TestEnvironment.Answer(TestEnvironment.Click("Yes"));
      Op("nodestatistics");
      for (int i = 0; i < 30; i++)
      {
        CachedNode node = new CachedNode();
        node.NodeId = 9100 + i;
        node.Title = "Statistics " + i;
        node.NodeType = "e2node";
        client.Database.InsertCachedNode(node);
      }
      // The dates of change and of submission are kept to the second.
      Thread.Sleep(1100);

      // The default proxy is pointed at an address where the submission fails. It is restored in
      // finally so that later requests are unaffected.
      IWebProxy proxy = WebRequest.DefaultWebProxy;
      WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9/");
      try { client.SubmitStatistics(); }
      finally { WebRequest.DefaultWebProxy = proxy; }
      Assert.Contains(client.Database.GetNodeStatisticsToSubmit().ToArray(), n => ((CachedNode)n).NodeId == 9100);
    }

    [Fact]
    public void OpsOnTheClientItself()
    {
      Notification notification = new Notification("note", Notification.NotificationType.Good);
      client.SessionNotifications.Add(notification);
      // delnot removes the notification with the given Guid.
      Op("delnot&guid=" + notification.Guid);
      Assert.Equal(0, client.SessionNotifications.Count);

      UniversalMessageTicker chatterbox = (UniversalMessageTicker)client.Tickers[Ticker.TickerType.Chatterbox];
      TestEnvironment.WaitFor(() => chatterbox.Messages.Count > 0);
      int count = chatterbox.Messages.Count;
      // clearmsg removes the one chatterbox message with the given id.
      Op("clearmsg&id=" + chatterbox.Messages[0].MessageId);
      Assert.Equal(count - 1, chatterbox.Messages.Count);

      CoolNodesTicker coolNodes = (CoolNodesTicker)client.Tickers[Ticker.TickerType.CoolNodes];
      DateTime lastUpdate = coolNodes.LastUpdate;
      Op("refresh&ticker=coolnodes");
      // refresh reloads the ticker, and the test waits for LastUpdate to pass the value read
      // before.
      TestEnvironment.WaitFor(() => coolNodes.LastUpdate > lastUpdate);

      TestEnvironment.Answer(TestEnvironment.Click("Yes"));
      Op("nodestatistics");
      Assert.Equal(E2Client.NodeStatisticsParticipation.FullParticipation, client.Configurations.NodeStatisticsParticipation);

      // OK is queued for a box that one of the following ops shows. Of the forms these ops open,
      // three are checked to be open.
      TestEnvironment.Answer(TestEnvironment.Click("OK"));
      Op("usevotes");
      Op("usecools");
      Op("nodetracker");
      Op("load&title=Lighthouse");
      Op("softlink&node_id=3010");
      Assert.True(IsOpen(typeof(FormCoolCacheSubmitter)) && IsOpen(typeof(FormUserSearch)) && IsOpen(typeof(FormSoftLinker)));
    }
  }
}
