/*
 * Drives FormMain end to end. Start builds the window, waits until the Search ticker exists,
 * queues the answers for the dialogs that logon raises, and shows the window. Generated pages are
 * read from page.htm in the client's cache directory, and menus and grid context menus are clicked
 * by item name. Right-clicks are raised by reflection on Control's protected mouse handlers.
 * LoggedOnWindow and OpenForm are also used by OpTests. Dispose hides the windows a test left open
 * rather than closing them, so OpenForm takes the last matching form in Application.OpenForms.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace E2Explorer.Tests
{
  /// <summary>
  /// The main window as the program starts it, with the database and site stand-ins: logon, the
  /// pages it writes, the title box and search.
  /// </summary>
  public class MainWindowTests : IDisposable
  {
    private SiteStandIn site = new SiteStandIn();

    public void Dispose()
    {
      TestEnvironment.HideWindows();
      site.Dispose();
    }

    public static string Page(FormMain form)
    {
      // The window writes the page it shows to this file, so tests read the HTML from disk.
      return File.ReadAllText(form.Client.CacheDirectory + "page.htm");
    }

    /// <summary>
    /// Shows a new main window in the current directory, answering the windows of its logon.
    /// </summary>
    public static FormMain Start(params Action<Form>[] answers)
    {
      FormMain form = new FormMain();
      // Answers are queued only once the Search ticker exists. They are given in the order the
      // logon's windows appear.
      TestEnvironment.WaitFor(() => form.Client.Tickers[Ticker.TickerType.Search] != null);
      TestEnvironment.Answer(answers);
      form.Show();
      return form;
    }

    public static Action<Form> LogOnAs(SiteStandIn site, string userName, string password)
    {
      // Returns a handler rather than acting now: Answer calls it with the logon window once that
      // window opens. The server box takes the site's address as text.
      return logOn =>
      {
        TestEnvironment.Find(logOn, "lstUserName").Text = userName;
        TestEnvironment.Find(logOn, "txtPassword").Text = password;
        TestEnvironment.Find(logOn, "lstServer").Text = site.Server.ToString();
        ((Button)TestEnvironment.Find(logOn, "cmdLogin")).PerformClick();
      };
    }

    /// <summary>
    /// A main window logged on with a new profile: create it (Yes), don't /msg the author (No).
    /// </summary>
    public static FormMain LoggedOnWindow(SiteStandIn site, string userName, string password)
    {
      // A fresh working directory has no profile, so logon asks to create one and is answered Yes.
      // The following No declines the /msg to the author.
      TestEnvironment.NewWorkingDirectory(site);
      FormMain form = Start(LogOnAs(site, userName, password), TestEnvironment.Click("Yes"), TestEnvironment.Click("No"));
      Assert.Equal(E2Client.AuthenticationStatus.LoggedOn, form.Client.LogOnStatus);
      // Waiting for the NodeHeaven ticker means callers find it already set.
      TestEnvironment.WaitFor(() => form.Client.Tickers[Ticker.TickerType.NodeHeaven] != null);
      return form;
    }

    [Fact]
    public void NewProfileLogsOnToTheHomePageAndTheTitleBoxAndSearchLoadNodes()
    {
      FormMain form = LoggedOnWindow(site, "alice", "secret");
      // Once logon has created the profile, the user no longer counts as new.
      Assert.False(form.Client.Database.IsNewUser("alice"));
      string home = Page(form);
      Assert.Contains("Welcome, alice", home);
      Assert.Contains("NodeletRefresher.js", home);
      Assert.Contains("onload=\"Initialize()\"", home);
      Assert.Contains("id=\"LogCalendar\"", home);

      // Go loads a node by the title in the box. Search with the same box lists matches, whose
      // links carry node 3020 with & escaped as &amp; in the HTML.
      TestEnvironment.Find(form, "txtTitle").Text = "Lighthouse";
      ((Button)TestEnvironment.Find(form, "cmdGo")).PerformClick();
      Assert.Contains("A tower that keeps ships off the rocks", Page(form));

      TestEnvironment.Find(form, "txtTitle").Text = "fog";
      ((Button)TestEnvironment.Find(form, "cmdSearch")).PerformClick();
      Assert.Contains("op=load&amp;node_id=3020", Page(form));
    }

    [Fact]
    public void AFirstLogOnThatAnswersYesAtWelcomeMessagesTheCreator()
    {
      TestEnvironment.NewWorkingDirectory(site);
      Start(LogOnAs(site, "alice", "secret"), TestEnvironment.Click("Yes"), TestEnvironment.Click("Yes"));
      // The second Yes sends a message to the creator, and reading the creator's messages from the
      // site confirms it was posted.
      Assert.Contains("[alice] has logged into the [E2 Explorer]", site.GetAs(E2Client.CreatorUserName, "sample", "?node_id=4002&for_node=me"));
    }

    [Fact]
    public void TheGuestLogsOnToTheHomePage()
    {
      TestEnvironment.NewWorkingDirectory(site);
      // The guest needs only the logon answer; no profile question is answered here.
      FormMain form = Start(LogOnAs(site, "Guest User", ""));
      Assert.Equal(E2Client.AuthenticationStatus.GuestLoggedOn, form.Client.LogOnStatus);
      Assert.Contains("Welcome, Guest User", Page(form));
    }

    [Fact]
    public void MenusOpenTheirWindows()
    {
      FormMain form = LoggedOnWindow(site, "alice", "secret");
      MenuStrip menu = (MenuStrip)TestEnvironment.Find(form, "menuMain");
      ToolStripMenuItem tools = (ToolStripMenuItem)menu.Items["menuTools"];
      tools.DropDownItems["menuChatterbox"].PerformClick();
      tools.DropDownItems["menuTrackedNodes"].PerformClick();
      // The user search first asks for a name in a modal text box, so this answer, which fills in
      // the name and presses OK, is queued before the menu click.
      TestEnvironment.Answer(box =>
      {
        TestEnvironment.Find(box, "txtText").Text = "bob";
        TestEnvironment.Click("OK")(box);
      });
      tools.DropDownItems["menuUserSearch"].PerformClick();
      tools.DropDownItems["menuSubmitCools"].PerformClick();
      foreach (Type type in new Type[] { typeof(FormChatterbox), typeof(FormTrackedNodes), typeof(FormUserSearch), typeof(FormCoolCacheSubmitter) })
        Assert.True(OpenFormTypes().Contains(type), type.Name);

      NodeHeavenTicker heaven = (NodeHeavenTicker)form.Client.Tickers[Ticker.TickerType.NodeHeaven];
      // Node Heaven is opened only after the ticker holds angels, so the page it writes contains
      // "Old Thoughts".
      TestEnvironment.WaitFor(() => heaven.NodeAngels.Count > 0);
      tools.DropDownItems["menuNodeHeaven"].PerformClick();
      Assert.Contains("Old Thoughts", Page(form));

      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=load&title=Lighthouse"));
      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=favorite&node_id=3010"));
      ToolStripMenuItem folders = (ToolStripMenuItem)menu.Items["menuFavorites"];
      ToolStripMenuItem folder = (ToolStripMenuItem)folders.DropDownItems["Uncategorized"];
      folder.DropDownItems[folder.DropDownItems.Count - 1].PerformClick();
      Assert.Null(folders.DropDownItems["Uncategorized"]);
    }

    [Fact]
    public void GridMenusActOnlyOnACellRightClickedSinceTheGridWasFilled()
    {
      FormMain form = LoggedOnWindow(site, "alice", "secret");
      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=load&title=Lighthouse"));
      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=track&node_id=3010"));
      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=load&node_id=3030"));
      form.Client.UserInterface.Navigate(new Uri(E2Client.BlankDocumentHtmlPath + "?op=track&node_id=3030"));
      ToolStripMenuItem tools = (ToolStripMenuItem)((MenuStrip)TestEnvironment.Find(form, "menuMain")).Items["menuTools"];

      OtherUsersTicker others = (OtherUsersTicker)form.Client.Tickers[Ticker.TickerType.OtherUsers];
      // RequestFromServer is repeated until it answers OK, so the chatterbox opens with users to
      // list.
      TestEnvironment.WaitFor(() => others.RequestFromServer() == System.Net.HttpStatusCode.OK);
      tools.DropDownItems["menuChatterbox"].PerformClick();
      Form chatterbox = OpenForm(typeof(FormChatterbox));
      DataGridView users = (DataGridView)TestEnvironment.Find(chatterbox, "gridOtherUsers");
      // Waits until the first row holds data rather than being the grid's new-row placeholder.
      TestEnvironment.WaitFor(() => !users.Rows[0].IsNewRow);
      // Home Node is pressed before any cell is right-clicked. Then the last row is right-clicked,
      // then the first row, and finally an empty point near the bottom. Msg after that last click
      // must act on nothing, so the message box stays empty.
      users.ContextMenuStrip.Items["menuItem_HomeNode"].PerformClick();
      RightClick(users, users.GetCellDisplayRectangle(0, users.Rows.Count - 1, false).Location);
      RightClick(users, users.GetCellDisplayRectangle(0, 0, false).Location);
      RightClick(users, new Point(5, users.Height - 5));
      users.ContextMenuStrip.Items["menuItem_Msg"].PerformClick();
      users.ContextMenuStrip.Close();
      Assert.Equal("", TestEnvironment.Find(chatterbox, "txtMessage").Text);

      TestEnvironment.Answer(box =>
      {
        TestEnvironment.Find(box, "txtText").Text = "bob";
        TestEnvironment.Click("OK")(box);
      });
      tools.DropDownItems["menuUserSearch"].PerformClick();
      DataGridView writeups = (DataGridView)TestEnvironment.Find(OpenForm(typeof(FormUserSearch)), "gridUserSearch");
      // Visit Node is pressed with no cell right-clicked since the grid filled.
      writeups.ContextMenuStrip.Items["toolStripMenuItemVisitNode"].PerformClick();

      tools.DropDownItems["menuTrackedNodes"].PerformClick();
      Form tracked = OpenForm(typeof(FormTrackedNodes));
      // The grid is used only once lblStatus reads Complete, after the tracked nodes have loaded.
      TestEnvironment.WaitFor(() => TestEnvironment.Find(tracked, "lblStatus").Text == "Complete");
      DataGridView nodes = (DataGridView)TestEnvironment.Find(tracked, "gridNodes");
      ToolStripItem delete = nodes.ContextMenuStrip.Items["toolStripMenuItemDelete"];
      // The first right-click hits a cell. The second, 5 pixels from the top of the grid, lands
      // outside the cells and cancels it, so the Delete that follows must leave both nodes
      // tracked. After a cell right-click one Delete removes a node, and a further Delete without
      // a new right-click removes nothing.
      RightClick(nodes, nodes.GetCellDisplayRectangle(1, 0, false).Location);
      RightClick(nodes, new Point(nodes.GetCellDisplayRectangle(1, 0, false).X + 5, 5));
      using (TestEnvironment.Answer(TestEnvironment.Click("Yes"))) delete.PerformClick();
      Assert.Equal(2, Tracked(form, 3010, 3030));
      RightClick(nodes, nodes.GetCellDisplayRectangle(1, 0, false).Location);
      using (TestEnvironment.Answer(TestEnvironment.Click("Yes"))) delete.PerformClick();
      Assert.Equal(1, Tracked(form, 3010, 3030));
      using (TestEnvironment.Answer(TestEnvironment.Click("Yes"))) delete.PerformClick();
      Assert.Equal(1, Tracked(form, 3010, 3030));
    }

    [Fact]
    public void ClosingTheUserSearchOrTrackedNodesWhileTheyLoadLetsTheLoaderFinish()
    {
      FormMain form = LoggedOnWindow(site, "alice", "secret");
      ToolStripMenuItem tools = (ToolStripMenuItem)((MenuStrip)TestEnvironment.Find(form, "menuMain")).Items["menuTools"];
      TestEnvironment.Answer(box =>
      {
        TestEnvironment.Find(box, "txtText").Text = "bob";
        TestEnvironment.Click("OK")(box);
      });
      tools.DropDownItems["menuUserSearch"].PerformClick();
      Form search = OpenForm(typeof(FormUserSearch));
      Control hint = TestEnvironment.Find(search, "txtDownloadWriteups");
      // Closing while the loader runs hides the form at once. The form is disposed only later, and
      // by then the loader has set its final texts, which the asserts read from the controls kept
      // beforehand.
      search.Close();
      Assert.False(search.Visible);
      TestEnvironment.WaitFor(() => search.IsDisposed);
      Assert.Contains("This may take 1 or more minutes", hint.Text);

      tools.DropDownItems["menuTrackedNodes"].PerformClick();
      Form tracked = OpenForm(typeof(FormTrackedNodes));
      Control status = TestEnvironment.Find(tracked, "lblStatus");
      tracked.Close();
      Assert.False(tracked.Visible);
      TestEnvironment.WaitFor(() => tracked.IsDisposed);
      Assert.Equal("Complete", status.Text);
    }

    private static int Tracked(FormMain form, params int[] nodeIds)
    {
      int count = 0;
      // Counts only the given ids among the nodes tracked as of now, so nodes tracked by other
      // steps are not counted.
      foreach (CachedNode node in form.Client.Database.GetTrackedNodes(DateTime.Now))
        if (Array.IndexOf(nodeIds, node.NodeId) >= 0) count++;
      return count;
    }

    /// <summary>
    /// A right-click at that point of the control, raised as the mouse raises it.
    /// </summary>
    private static void RightClick(Control control, Point point)
    {
      // OnMouseDown and OnMouseUp are protected, so they are invoked by reflection in the order a
      // real click raises them. The point is moved 2 pixels right and down, so a cell's top-left
      // corner from GetCellDisplayRectangle lands inside the cell.
      foreach (string raise in new string[] { "OnMouseDown", "OnMouseUp" })
        typeof(Control).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Right, 1, point.X + 2, point.Y + 2, 0) });
    }

    /// <summary>
    /// The newest open window of that type (earlier tests leave theirs hidden).
    /// </summary>
    public static Form OpenForm(Type type)
    {
      Form newest = null;
      // The loop keeps the last match in Application.OpenForms.
      foreach (Form open in Application.OpenForms)
        if (open.GetType() == type) newest = open;
      return newest;
    }

    private static ArrayList OpenFormTypes()
    {
      ArrayList types = new ArrayList();
      foreach (Form open in Application.OpenForms) types.Add(open.GetType());
      return types;
    }

    [Fact]
    public void AWrongPasswordOpensTheLogOnAgainAndCancelEndsTheProgram()
    {
      TestEnvironment.NewWorkingDirectory(site);
      // Yes answers the profile question, OK closes the failure message, and cmdCancel ends the
      // logon window that opens again.
      FormMain form = Start(LogOnAs(site, "alice", "wrong"), TestEnvironment.Click("Yes"), TestEnvironment.Click("OK"),
        TestEnvironment.Click("cmdCancel"));
      Assert.Equal(E2Client.AuthenticationStatus.NotLoggedOn, form.Client.LogOnStatus);
      // Once cancel ends the program, the window may be either disposed or only hidden, so both
      // pass.
      Assert.True(form.IsDisposed || !form.Visible);
    }

    /// <summary>
    /// The error log takes an exception whose inner exception was made but never thrown, and so
    /// has no stack trace.
    /// </summary>
    [Fact]
    public void TheErrorLogTakesAnInnerExceptionThatWasNeverThrown()
    {
      E2Client client = TestEnvironment.NewClient(site);
      // The inner exception is made but never thrown, so its StackTrace is null. The log must
      // still contain its message.
      client.LogError("", 0, "", new ApplicationException("outer", new ApplicationException("never thrown")));
      Assert.Contains("never thrown", File.ReadAllText(client.CurrentDirectory + @"\error.log"));
    }

    [Fact]
    public void AStoredUserLogsOnLocallyWhenTheSiteIsDownButNotWithAWrongPassword()
    {
      E2Client first = TestEnvironment.LoggedOnClient(site, "alice", "secret");
      // The site is taken down while the first client's store keeps the user saved at logon, so
      // LogOn can only check against the stored password.
      site.Dispose();
      Assert.True(first.Database.LogOn("alice", "secret", site.Server));
      Assert.False(first.Database.LogOn("alice", "wrong", site.Server));

      // The wrong password gets OK on its failure message. The logon then opens again, and the
      // right password followed by Yes logs on locally.
      FormMain form = Start(LogOnAs(site, "alice", "wrong"), TestEnvironment.Click("OK"),
        LogOnAs(site, "alice", "secret"), TestEnvironment.Click("Yes"));
      Assert.Equal(E2Client.AuthenticationStatus.LoggedOnLocally, form.Client.LogOnStatus);
      Assert.Contains("Welcome, alice", Page(form));
    }
  }
}
