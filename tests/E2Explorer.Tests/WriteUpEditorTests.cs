/*
 * Drives the writeup editor as a user would: each test logs alice on, opens an editor for a node
 * fetched by title, fills in its controls and clicks its buttons, then checks the site's pages or
 * the local files. xUnit builds the class anew for each test, so every test gets its own site and
 * working directory.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace E2Explorer.Tests
{
  /// <summary>
  /// The writeup editor that op=open opens, with alice logged on to the site stand-in.
  /// </summary>
  public class WriteUpEditorTests : IDisposable
  {
    /// <summary>
    /// Started as a field initializer, so the site is running before the constructor logs on to it.
    /// </summary>
    private SiteStandIn site = new SiteStandIn();
    private E2Client client;

    public WriteUpEditorTests()
    {
      client = TestEnvironment.LoggedOnClient(site, "alice", "secret");
    }

    public void Dispose()
    {
      TestEnvironment.HideWindows();
      site.Dispose();
    }

    private FormWriteUpEditor Editor(string title)
    {
      Node node = NodeBase.CreateInstance(client);
      // The status is not checked; the editor is built from whatever this request loaded.
      node.RequestFromServer(title);
      FormWriteUpEditor editor = new FormWriteUpEditor(client, (E2Node)Node.CreateInstance(client, node));
      editor.Show();
      return editor;
    }

    [Fact]
    public void ANewWriteupAndAnUpdateReachTheSite()
    {
      FormWriteUpEditor editor = Editor("Harbor");
      TestEnvironment.Find(editor, "txtDocText").Text = "Boats sleep here.";
      ((ComboBox)TestEnvironment.Find(editor, "lstWriteUpType")).SelectedItem = WriteUp.WriteUpTypes.Place;
      TestEnvironment.Click("cmdSubmit")(editor);
      TestEnvironment.Click("cmdSave")(editor);
      Assert.Equal("Boats sleep here.", System.IO.File.ReadAllText(client.SavedDocumentsDirectory + "Harbor.txt"));
      string harbor = site.Get("?node=Harbor");
      Assert.Contains("Boats sleep here.", harbor);
      Assert.Contains("<writeuptype>place</writeuptype>", harbor);

      // Fog keeps the editor's default writeup type, so only its text is checked on the site.
      editor = Editor("Fog");
      TestEnvironment.Find(editor, "txtDocText").Text = "Thick, grey and wet.";
      TestEnvironment.Click("cmdSubmit")(editor);
      Assert.Contains("Thick, grey and wet.", site.Get("?node=Fog"));
    }

    [Fact]
    public void TheScratchPadSavedComesBackOnTheNextLoad()
    {
      FormWriteUpEditor editor = Editor("Harbor");
      TestEnvironment.Find(editor, "txtDocText").Text = "draft about harbors";
      TestEnvironment.Click("cmdSaveScratchpad")(editor);

      // A second editor for the same title, so the text can only come back from the saved scratch
      // pad.
      editor = Editor("Harbor");
      TestEnvironment.Click("cmdLoadScratchpad")(editor);
      Assert.Equal("draft about harbors", TestEnvironment.Find(editor, "txtDocText").Text);
    }
  }
}
