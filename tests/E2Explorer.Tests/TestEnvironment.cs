using System;
using System.Collections;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace E2Explorer.Tests
{
  /// <summary>
  /// What the tests share: a fresh working directory holding an empty local store (the program
  /// keeps its files in the current directory), and clients made the way the program makes them.
  /// </summary>
  public static class TestEnvironment
  {
    public static readonly string RepositoryRoot = FindRepositoryRoot();

    static string FindRepositoryRoot()
    {
      string dir = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
      while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
      return dir;
    }

    public static string NewWorkingDirectory()
    {
      string dir = Path.Combine(Path.GetTempPath(), "e2x-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      Process sqlite = Process.Start(new ProcessStartInfo("sh", "-c \"sqlite3 E2ExplorerDB.mdb < '"
        + Path.Combine(RepositoryRoot, "src", "E2ExplorerDB.sql") + "'\"") { WorkingDirectory = dir, UseShellExecute = false });
      sqlite.WaitForExit();
      Directory.SetCurrentDirectory(dir);
      return dir;
    }

    /// <summary>
    /// Runs a statement on the store of the current directory, its values as parameters.
    /// </summary>
    public static void Execute(string sql, params object[] values)
    {
      using (OdbcConnection cn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq="
        + Directory.GetCurrentDirectory() + "\\E2ExplorerDB.mdb"))
      using (OdbcCommand cmd = new OdbcCommand(sql, cn))
      {
        foreach (object value in values) cmd.Parameters.AddWithValue("", value);
        cn.Open();
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// A new working directory whose client sends its requests before logon to the site stand-in
    /// through the Proxy setting, as run.sh sets it.
    /// </summary>
    public static void NewWorkingDirectory(SiteStandIn site)
    {
      NewWorkingDirectory();
      Execute("INSERT INTO Configuration (UserId, Name, TextValue) VALUES (0, 'Proxy', ?)", site.Server.ToString());
    }

    public static E2Client NewClient(SiteStandIn site)
    {
      NewWorkingDirectory(site);
      E2Client client = new E2Client(new TestUserInterface());
      WaitFor(() => client.Tickers[Ticker.TickerType.Search] != null);
      return client;
    }

    /// <summary>
    /// Logs on as FormLogOn does, and waits for the tickers that logon starts.
    /// </summary>
    public static E2Client.AuthenticationStatus LogOn(E2Client client, SiteStandIn site, string userName, string password)
    {
      client.IsFirstLogOn = client.Database.IsNewUser(userName);
      E2Client.AuthenticationStatus status = client.LogOn(userName, password, true, site.Server);
      if (status == E2Client.AuthenticationStatus.LoggedOn) WaitFor(() => client.Tickers[Ticker.TickerType.NodeHeaven] != null);
      return status;
    }

    public static E2Client LoggedOnClient(SiteStandIn site, string userName, string password)
    {
      E2Client client = NewClient(site);
      Assert.Equal(E2Client.AuthenticationStatus.LoggedOn, LogOn(client, site, userName, password));
      return client;
    }

    /// <summary>
    /// Answers the modal windows that open next, one answer each in turn, while the caller's own
    /// call shows them. Disposing the timer returned withdraws a first answer no window took.
    /// </summary>
    public static System.Windows.Forms.Timer Answer(params Action<Form>[] answers)
    {
      if (answers.Length == 0) return null;
      ArrayList before = new ArrayList(Application.OpenForms);
      System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
      timer.Interval = 100;
      timer.Tick += delegate
      {
        foreach (Form form in Application.OpenForms)
        {
          if (form.Modal && !before.Contains(form))
          {
            timer.Dispose();
            Action<Form>[] rest = new Action<Form>[answers.Length - 1];
            Array.Copy(answers, 1, rest, 0, rest.Length);
            Answer(rest);
            answers[0](form);
            return;
          }
        }
      };
      timer.Start();
      return timer;
    }

    public static Action<Form> Click(string nameOrText)
    {
      return form => ((Button)Find(form, nameOrText)).PerformClick();
    }

    /// <summary>
    /// The first control of that name, or with that text, anywhere on the form.
    /// </summary>
    public static Control Find(Control parent, string nameOrText)
    {
      foreach (Control control in parent.Controls)
      {
        if (control.Name == nameOrText || control.Text == nameOrText) return control;
        Control found = Find(control, nameOrText);
        if (found != null) return found;
      }
      return null;
    }

    /// <summary>
    /// Hides the windows a test left open. They are not closed: their loader threads still call
    /// into them, and a call into a closed window throws on that thread and ends the test host.
    /// </summary>
    public static void HideWindows()
    {
      foreach (Form form in new ArrayList(Application.OpenForms)) form.Hide();
    }

    public static void WaitFor(Func<bool> condition)
    {
      DateTime end = DateTime.Now.AddSeconds(60);
      while (!condition())
      {
        Assert.True(DateTime.Now < end, "timed out");
        Application.DoEvents();
        Thread.Sleep(50);
      }
    }
  }

  /// <summary>
  /// The site stand-in of stubs/SiteServer on a free port, with its own copy of the data file.
  /// </summary>
  public sealed class SiteStandIn : IDisposable
  {
    private Process process;
    public readonly Uri Server;
    public readonly string DataDirectory;

    public SiteStandIn()
    {
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      DataDirectory = Path.Combine(Path.GetTempPath(), "e2site-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(DataDirectory);
      string data = Path.Combine(DataDirectory, "site-data.xml");
      File.Copy(Path.Combine(TestEnvironment.RepositoryRoot, "stubs", "SiteServer", "site-data.xml"), data);
      process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.RepositoryRoot,
        "stubs", "SiteServer", "bin", "Debug", "net48", "SiteServer.exe") + "\" " + port + " \"" + data + "\"")
        { UseShellExecute = false, RedirectStandardOutput = true });
      process.StandardOutput.ReadLine();
      Server = new Uri("http://127.0.0.1:" + port + "/");
    }

    public string Get(string query)
    {
      return new WebClient().DownloadString(Server + query);
    }

    /// <summary>
    /// A page as the site shows it to that user, with the cookie of a logon of its own.
    /// </summary>
    public string GetAs(string userName, string password, string query)
    {
      WebClient web = new WebClient();
      web.DownloadString(Server + "?op=login&user=" + userName + "&passwd=" + password);
      web.Headers.Add("Cookie", web.ResponseHeaders["Set-Cookie"].Split(';')[0]);
      return web.DownloadString(Server + query);
    }

    public void Dispose()
    {
      try { process.Kill(); } catch (Exception) { }
    }
  }

  /// <summary>
  /// An interface with no browser that keeps what the program showed and answers Yes.
  /// </summary>
  public class TestUserInterface : UserInterface
  {
    public readonly ArrayList Messages = ArrayList.Synchronized(new ArrayList());

    public override void DisplayErrorMessage(string message, string caption) { Messages.Add(message); }
    public override DialogResult DisplayYesNoDialog(string message, string caption) { Messages.Add(message); return DialogResult.Yes; }
    public override void Navigate(object url) { Messages.Add(url); }
    public override void DisplayNotificationWindow(string message) { Messages.Add(message); }
  }
}
