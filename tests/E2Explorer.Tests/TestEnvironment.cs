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
      string dir = AppDomain.CurrentDomain.BaseDirectory;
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
    /// A client in a new working directory whose requests before logon reach the site stand-in
    /// through the Proxy setting, as the README's start command sets it.
    /// </summary>
    public static E2Client NewClient(SiteStandIn site, IUserInterface ui)
    {
      NewWorkingDirectory();
      Execute("INSERT INTO Configuration (UserId, Name, TextValue) VALUES (0, 'Proxy', ?)", site.Server.ToString());
      E2Client client = new E2Client(ui);
      WaitFor(() => client.Tickers[Ticker.TickerType.Search] != null);
      return client;
    }

    public static E2Client LogOn(SiteStandIn site, IUserInterface ui, string userName, string password)
    {
      E2Client client = NewClient(site, ui);
      Assert.Equal(E2Client.AuthenticationStatus.LoggedOn, client.LogOn(userName, password, true, site.Server));
      WaitFor(() => client.Tickers[Ticker.TickerType.NodeHeaven] != null);
      return client;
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
