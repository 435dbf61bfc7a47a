/*
 * Holds one saved account's ids, name, password and last log-on time, all set in the constructor
 * and read-only afterwards.
 */
using System;

namespace E2Explorer
{
  public class UserDetails
  {
    private bool rememberPassword;
    private int userId;
    private int nodeId;
    private string userName;
    private string password;
    private DateTime lastSeen;

    public UserDetails(int userId, int authorId, string userName, string password, bool rememberPassword, DateTime lastLogOn) {
      this.userId = userId;
      nodeId = authorId;
      this.userName = userName;
      this.password = password;
      this.rememberPassword = rememberPassword;
      lastSeen = lastLogOn;
    }

    #region Properties
    public int UserClientId { get { return userId; } }
    public int AuthorId { get { return nodeId; } }
    public DateTime LastSeen { get { return lastSeen; } }

    public string UserName { get { return userName; } }

    /// <summary>
    /// The stored password is returned only when the user chose to remember it; otherwise callers
    /// get an empty string.
    /// </summary>
    public string Password {
      get { return rememberPassword ? password : ""; }
    }
    #endregion
  }
}
