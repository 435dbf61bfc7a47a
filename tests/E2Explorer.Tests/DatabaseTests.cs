using System;
using Xunit;

namespace E2Explorer.Tests
{
  public class DatabaseTests
  {
    [Fact]
    public void StoreOpensThroughTheAccessDriverStandIn()
    {
      TestEnvironment.NewWorkingDirectory();
      MicrosoftAccess2003Database db = new MicrosoftAccess2003Database(null, "Driver={Microsoft Access Driver (*.mdb)};Dbq="
        + System.IO.Directory.GetCurrentDirectory() + "\\E2ExplorerDB.mdb;Uid=admin;Pwd=");
      Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO Vote (UserId, NodeCacheId, Cast) VALUES (1, 2, -1)"));
      Assert.Equal(-1L, Convert.ToInt64(db.ExecuteQuery("SELECT TOP 1 Vote.Cast FROM Vote").Tables[0].Rows[0][0]));
    }
  }
}
