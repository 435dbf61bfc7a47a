/*
 * Fetches a user's writeups from the search page one page at a time, keeps them as a list and
 * derives vote, reputation and cool statistics from that list; a second, smaller ticker only sets
 * a fixed title. LoadFromXml calls Clear and then refills temporaryWriteups and writeUpCount from
 * one usersearch document. RequestFromServer reads those two fields after each page request and
 * copies each good page into a list that replaces WriteUps once paging ends. The statistics cache
 * their values in fields that Clear resets to zero or null, with zero also meaning "not yet
 * computed". When the searched user is the client's own user, loading inserts untracked writeups
 * into the database, and refreshing saves the XML to disk and raises notifications.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

using System.Data;

namespace E2Explorer
{
  /*********************************************************************************************************
   * UserSearchStatistics
   *********************************************************************************************************/
  public class UserSearchTicker : Ticker
  {
    #region Private Fields

    /// <summary>
    /// The list that every statistic, the HTML, the XML output and the DataTable read;
    /// RequestFromServer replaces it with all the pages gathered in one refresh.
    /// </summary>
    private ArrayList writeUps = new ArrayList();
    /// <summary>
    /// Per-page list: Clear gives it a fresh ArrayList, LoadFromXml adds the writeups that pass the
    /// maintenance check, and RequestFromServer copies it after each successful page.
    /// </summary>
    private ArrayList temporaryWriteups;
    /// <summary>
    /// Root writeupCount attribute of the last loaded document; -1 means unknown, and while it is
    /// negative RequestFromServer keeps requesting pages.
    /// </summary>
    private int writeUpCount = -1;
    /// <summary>
    /// Root user attribute of the last loaded document, compared to the client's user to decide
    /// whether this ticker belongs to that user.
    /// </summary>
    private string userName;
    /// <summary>
    /// Cached Merit; 0 means not computed, so a true merit of 0 is recomputed on every read.
    /// </summary>
    private decimal merit = (decimal)0;
    private int totalUpVotes;
    private int totalDownVotes;
    private int totalReputation;
    private int totalTrueReputation;
    private int totalCools;
    private ArrayList reputationModes;
    private int maximumReputation;
    private int maximumUpVotes;
    private int maximumDownVotes;
    private int maximumTotalVotes;
    private int maximumCools;
    private int minimumReputation;
    private int minimumUpVotes;
    private int minimumDownVotes;
    private int minimumTotalVotes;
    private int minimumCools;
    /// <summary>
    /// Set only as a side effect of computing Merit, holding the lowest and highest reputations
    /// kept after trimming, such as "2-3".
    /// </summary>
    private string meritRange = string.Empty;
  
    /// <summary>
    /// Falls back to the client's user name through the property getter when empty.
    /// </summary>
    private string parameterSearchUser;
    private int parameterStartAt;
    private int parameterNoLimit;
    private string parameterSort;
    private string parameterNoSort;

    public UserSearchTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache)
      : base(client, tickerInterfaces, doLoadFromCache)
    {
      if (client != null)
      {
        // Field initializers run before the base constructor, so this swaps the initializer's
        // empty list for temporaryWriteups, the list Clear and LoadFromXml fill. When the loaded
        // user is the client's own and loading from cache was asked for, this instance is
        // registered as that user's ticker.
        writeUps = temporaryWriteups;
        if ((client.User != null) && (doLoadFromCache == true) && (client.User.UserName == userName))
          client.User.UserSearchTicker = this;
      }
    }
    #endregion

    #region Properties
    [TickerGeneratable(false)]
    public int WriteUpCount
    {
      get { return writeUpCount; }
    }
    public decimal Addiction
    {
      get
      {
        // Uses the join date of the client's logged-in user, whoever was searched. Decimal
        // division by zero days throws DivideByZeroException; Devotion 500 over 250 days gives 2.
        TimeSpan daysSinceMemberSince = DateTime.Now - Client.User.UserSince;
        return Devotion / ((decimal)daysSinceMemberSince.TotalDays);
      }
    }
    public decimal AverageTotalVotesPerWriteUp
    {
      get
      {
        // An empty list gives 0 instead of dividing; 30 up and 10 down over 8 writeups give 5.
        if (WriteUps.Count > 0)
          return ((decimal)this.TotalUpVotes + (decimal)this.TotalDownVotes) / (decimal)WriteUps.Count;
        else return (decimal)0;
      }
    }
    public decimal AverageUpVotesPerWriteUp
    {
      get
      {
        if (WriteUps.Count > 0)
          return (decimal)this.TotalUpVotes / (decimal)WriteUps.Count;
        else return (decimal)0;
      }
    }
    public decimal AverageCoolsPerWriteUp
    {
      get
      {
        if(writeUps.Count > 0)
        {
          return (decimal)this.TotalCools / (decimal)WriteUps.Count;
        }
        else return new decimal(0);
      }
    }
    public decimal AverageDownVotesPerWriteUp
    {
      get
      {
        if (WriteUps.Count > 0)
          return (decimal)this.TotalDownVotes / (decimal)WriteUps.Count;
        else return (decimal)0;
      }
    }
    public decimal AverageWriteUpReputation
    {
      get
      {
        if (WriteUps.Count > 0)
          return (decimal)this.TotalReputation / (decimal)WriteUps.Count;
        else return (decimal)0;
      }
    }
    public decimal AverageWriteUpTrueReputation
    {
      get
      {
        if (WriteUps.Count > 0)
          return (decimal)this.TotalTrueReputation / (decimal)WriteUps.Count;
        else return (decimal)0;
      }
    }
    /// <summary>
    /// Merit scaled by writeup count: a merit of 12.5 over 40 writeups gives 500.
    /// </summary>
    public decimal Devotion
    {
      get
      {
        return Merit * (decimal)WriteUps.Count;
      }
    }
    public int MaximumReputation
    {
      get
      {
        // 0 marks the cache as empty, so a true maximum of 0 is rescanned on each read until Clear
        // resets it. All the minimum and maximum properties below follow the same pattern.
        if (maximumReputation == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          // Starting at int.MinValue lets any reputation, negative ones included, replace it;
          // reputations 5, -2 and 9 give 9.
          maximumReputation = int.MinValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.Reputation > maximumReputation)
              maximumReputation = w.Reputation;
          }
        }
        return maximumReputation;
      }
    }
    public int MinimumReputation
    {
      get
      {
        if (minimumReputation == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          // Starting at int.MaxValue lets the first writeup set the minimum; reputations 5, -2 and
          // 9 give -2.
          minimumReputation = int.MaxValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.Reputation < minimumReputation)
              minimumReputation = w.Reputation;
          }
        }
        return minimumReputation;
      }
    }
    public int MaximumUpVotes
    {
      get
      {
        if (maximumUpVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          maximumUpVotes = int.MinValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.UpVotes > maximumUpVotes)
              maximumUpVotes = w.UpVotes;
          }
        }
        return maximumUpVotes;
      }
    }
    public int MinimumUpVotes
    {
      get
      {
        if (minimumUpVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          minimumUpVotes = int.MaxValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.UpVotes < minimumUpVotes)
              minimumUpVotes = w.UpVotes;
          }
        }
        return minimumUpVotes;
      }
    }
    public int MaximumDownVotes
    {
      get
      {
        if (maximumDownVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          maximumDownVotes = int.MinValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.DownVotes > maximumDownVotes)
              maximumDownVotes = w.DownVotes;
          }
        }
        return maximumDownVotes;
      }
    }
    public int MinimumDownVotes
    {
      get
      {
        if (minimumDownVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          minimumDownVotes = int.MaxValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.DownVotes < minimumDownVotes)
              minimumDownVotes = w.DownVotes;
          }
        }
        return minimumDownVotes;
      }
    }
    public int MaximumTotalVotes
    {
      get
      {
        if (maximumTotalVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          maximumTotalVotes = int.MinValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            // Total votes are up plus down for each writeup, so 6 up and 2 down count as 8.
            if ((w.UpVotes + w.DownVotes) > maximumTotalVotes)
              maximumTotalVotes = (w.UpVotes + w.DownVotes);
          }
        }
        return maximumTotalVotes;
      }
    }
    public int MinimumTotalVotes
    {
      get
      {
        if (minimumTotalVotes == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          minimumTotalVotes = int.MaxValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if ((w.UpVotes + w.DownVotes) < minimumTotalVotes)
              minimumTotalVotes = (w.UpVotes + w.DownVotes);
          }
        }
        return minimumTotalVotes;
      }
    }
    public int MaximumCools
    {
      get
      {
        if (maximumCools == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          maximumCools = int.MinValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.Cools > maximumCools)
              maximumCools = w.Cools;
          }
        }
        return maximumCools;
      }
    }
    public int MinimumCools
    {
      get
      {
        if (minimumCools == 0)
        {
          if (WriteUps.Count == 0)
            return 0;
          minimumCools = int.MaxValue;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (w.Cools < minimumCools)
              minimumCools = w.Cools;
          }
        }
        return minimumCools;
      }
    }
    public decimal MedianReputation
    {
      get
      {
        // This takes the middle of the reputations sorted by value, whatever the order of
        // WriteUps.
        ArrayList reputations = new ArrayList();
        foreach (UserSearchWriteUp w in WriteUps)
          reputations.Add(w.Reputation);
        reputations.Sort();
        if (reputations.Count == 0)
          return (decimal)0;
        else if (reputations.Count == 1)
          return (decimal)(int)reputations[0];
        else if ((reputations.Count % 2) == 0)
        {
          int v1 = (int)reputations[(reputations.Count / 2) - 1];
          int v2 = (int)reputations[reputations.Count / 2];
          // The two middle values are averaged in decimal arithmetic. For example, 3 and 4 give
          // 3.5.
          return ((decimal)v1 + v2) / 2;
        }
        else
        {
          // Odd counts take the single middle entry: 1, 5 and 9 give 5.
          return (decimal)(int)reputations[reputations.Count / 2];
        }
      }
    }
    public ArrayList ReputationModes
    {
      get
      {
        // Cached on first read and reset to null by Clear. An empty list yields no keys, so the
        // result is an empty list.
        if (reputationModes == null)
        {
          // Construct hashtable with reputation counts
          Hashtable repToCountTable = new Hashtable();
          foreach (UserSearchWriteUp w in WriteUps)
          {
            if (repToCountTable.ContainsKey(w.Reputation))
              repToCountTable[w.Reputation] = (int)repToCountTable[w.Reputation] + 1;
            else
              repToCountTable.Add(w.Reputation, 1);
          }
          // Find maximum rep count
          int countMaximum = 0;
          foreach (int rep in repToCountTable.Keys)
          {
            if ((int)repToCountTable[rep] > countMaximum)
              countMaximum = (int)repToCountTable[rep];
          }
          // Find all reps corresponding to maximum count
          ArrayList modes = new ArrayList();
          // Ties all count: reputations 3, 3, 7, 7 and 1 give modes 3 and 7, in Hashtable key
          // order rather than by value.
          foreach (int rep in repToCountTable.Keys)
          {
            if ((int)repToCountTable[rep] == countMaximum)
              modes.Add(rep);
          }
          reputationModes = modes;
        }
        return reputationModes;
      }
    }
    public string MeritRange
    {
      get
      {
        // Reading Merit fills meritRange whenever merit is being recomputed; the local itself is
        // not used.
        decimal m = this.Merit;
        return meritRange;
      }
    }
    public decimal Merit
    {
      get
      {
        if (merit == (decimal)0)
        {
          ArrayList activeWriteUps = new ArrayList();
          foreach (UserSearchWriteUp writeup in WriteUps)
          {
            // Only writeups with either vote count above -1 take part in merit.
            if (writeup.UpVotes > -1 || writeup.DownVotes > -1)
            {
              // Each reputation goes in four times so that a quarter of the list covers whole
              // writeups at each end. For reputations 1, 2, 3 and 10 the list has 16 entries; 4
              // are dropped from each end, and the 2s and 3s remain.
              for (int i = 1; i <= 4; i++)
              {
                activeWriteUps.Add(writeup.Reputation);
              }
            }
          }
          activeWriteUps.Sort();
          // Removes the lowest and highest quarters, leaving the middle half. With one writeup of
          // 7, the entries 7, 7, 7, 7 lose one at each end, giving merit 7 and range "7-7".
          int numberToRemove = activeWriteUps.Count / 4;
          for (int i = 0; i < numberToRemove; i++)
          {
            activeWriteUps.RemoveAt(0);
            activeWriteUps.RemoveAt(activeWriteUps.Count - 1);
          }

          try
          {
            // With no active writeups, the indexing throws ArgumentOutOfRangeException and the
            // range becomes empty; merit then stays 0 below.
            meritRange = activeWriteUps[0] + "-" + activeWriteUps[activeWriteUps.Count - 1];
          }
          catch (Exception)
          {
            meritRange = string.Empty;
          }

          int summedReps = 0;
          foreach (int rep in activeWriteUps)
          {
            summedReps += rep;
          }
          // Mean of the middle half: 2, 2, 2, 2, 3, 3, 3, 3 gives 2.5.
          if (activeWriteUps.Count > 0)
            merit = (decimal)summedReps / (decimal)activeWriteUps.Count;
          else
            merit = (decimal)0;
        }
        return merit;
      }
    }
    public int TotalUpVotes
    {
      get
      {
        // Same zero-as-empty cache as the other totals, so a real sum of 0 is recomputed on each
        // read.
        if (totalUpVotes == 0)
        {
          int upVotes = 0;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            upVotes += w.UpVotes;
          }
          totalUpVotes = upVotes;
        }
        return totalUpVotes;
      }
    }
    public int TotalDownVotes
    {
      get
      {
        if (totalDownVotes == 0)
        {
          int downVotes = 0;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            downVotes += w.DownVotes;
          }
          totalDownVotes = downVotes;
        }
        return totalDownVotes;
      }
    }
    public int TotalReputation
    {
      get
      {
        if (totalReputation == 0)
        {
          int reputation = 0;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            reputation += w.Reputation;
          }
          totalReputation = reputation;
        }
        return totalReputation;
      }
    }
    public int TotalTrueReputation
    {
      get
      {
        if (totalTrueReputation == 0)
        {
          int reputation = 0;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            // Net votes per writeup, so 7 up and 2 down add 5 whatever the stored reputation is.
            reputation += w.UpVotes - w.DownVotes;
          }
          totalTrueReputation = reputation;
        }
        return totalTrueReputation;
      }
    }
    public int TotalCools
    {
      get
      {
        if (totalCools == 0)
        {
          int cools = 0;
          foreach (UserSearchWriteUp w in WriteUps)
          {
            cools += w.Cools;
          }
          totalCools = cools;
        }
        return totalCools;
      }
    }

    [TickerGeneratable(ParameterType.UserName)]
    public string ParameterSearchUser
    {
      get
      {
        // A null or empty value falls back to the client's user name and keeps it, so later reads
        // return that stored name.
        if (string.IsNullOrEmpty(parameterSearchUser))
          parameterSearchUser = Client.User.UserName;
        return parameterSearchUser;
      }
      set
      {
        // Null is ignored and the previous value kept; an empty string is accepted, but the getter
        // then replaces it.
        if (value != null)
          parameterSearchUser = value;
      }
    }
    [TickerGeneratable(ParameterType.UserSearchOption)]
    public string ParameterSort
    {
      get { return parameterSort; }
      set
      {
        if (value != null)
          parameterSort = value;
      }
    }
    [TickerGeneratable(ParameterType.UserSearchOption)]
    public string ParameterNoSort
    {
      get { return parameterNoSort; }
      set
      {
        if (value != null)
          parameterNoSort = value;
      }
    }
    [TickerGeneratable(ParameterType.UserSearchOption)]
    public int ParameterStartAt
    {
      get { return parameterStartAt; }
      set { parameterStartAt = value; }
    }
    [TickerGeneratable(ParameterType.UserSearchOption)]
    public int ParameterNoLimit
    {
      get { return parameterNoLimit; }
      set { parameterNoLimit = value; }
    }

    public decimal WriteUpNodeFu
    {
      get
      {
        if (WriteUps.Count == 0)
          return (decimal)0;
        // Each cool weighs as 10 reputation: reputation 100 and 3 cools over 10 writeups give (100
        // + 30) / 10 = 13, divided as decimal because the sum is decimal.
        return (TotalReputation + ((decimal)10 * TotalCools)) / WriteUps.Count;
      }
    }
    #endregion

    #region Public Methods
    public ArrayList WriteUps
    {
      get { return writeUps; }
    }
    override public void Clear()
    {
      // A new list rather than clearing the old one, so a list already assigned to writeUps or
      // copied by RequestFromServer keeps its contents.
      temporaryWriteups = new ArrayList();
      writeUpCount = -1;
      userName = string.Empty;
      merit = (decimal)0;
      // Zero and null mark every cached statistic as not computed, so the next reads rescan
      // WriteUps.
      totalUpVotes = 0;
      totalDownVotes = 0;
      totalReputation = 0;
      totalTrueReputation = 0;
      totalCools = 0;
      reputationModes = null;
      maximumReputation = 0;
      minimumReputation = 0;
      maximumUpVotes = 0;
      minimumUpVotes = 0;
      maximumDownVotes = 0;
      minimumDownVotes = 0;
      maximumTotalVotes = 0;
      minimumTotalVotes = 0;
      maximumCools = 0;
      minimumCools = 0;
      base.Clear();
      // Set after base.Clear, so this is the title the ticker keeps. RequestFromServer sends Title
      // as the node name when NodeId is not positive and uses it as the base of the cache file
      // name.
      Title = "User Search XML Ticker II";
    }
    override public bool GeneratePropertiesFromContent(string content)
    {
      // Delegates to the string overload of LoadFromXml.
      return LoadFromXml(content);
    }
    override public string GenerateContentFromProperties()
    {
      StringBuilder s = new StringBuilder();
      // The root carries the user and writeupCount attributes that LoadFromXml reads back, and
      // each writeup's own XML follows as a child. The name is attribute-encoded so quotes and
      // ampersands don't break the attribute.
      s.Append("<?xml version=\"1.0\"?>\r\n<usersearch user=\"" + HttpUtility.HtmlAttributeEncode(ParameterSearchUser) + "\" writeupCount=\"" + WriteUps.Count + "\">\r\n");
      foreach (UserSearchWriteUp wu in WriteUps)
      {
        s.Append(wu.GenerateContentFromProperties());
      }
      s.Append("</usersearch>\r\n");
      // Stored in Content as well as returned.
      Content = s.ToString();
      return Content;
    }
    override public string GetHtml()
    {
      StringBuilder s = new StringBuilder();
      s.Append("<div class=\"UserSearch\">\r\n");
      // The searched name is HTML-encoded before it goes into the heading.
      s.Append("<h3 class=\"NodeletTitle\">User Search - " + HttpUtility.HtmlEncode(ParameterSearchUser) + "</h3>\r\n");
      s.Append("<table>\r\n");
      s.Append("<tr>\r\n");
      s.Append("<th>Parent</th>\r\n");
      s.Append("<th>Title</th>\r\n");
      s.Append("<th>Type</th>\r\n");
      s.Append("<th>Reputation</th>\r\n");
      s.Append("<th>Upvotes</th>\r\n");
      s.Append("<th>Downvotes</th>\r\n");
      s.Append("<th>Cools</th>\r\n");
      s.Append("<th>Marked For Destruction</th>\r\n");
      s.Append("<th>Created Hidden</th>\r\n");
      s.Append("</tr>\r\n");
      // Each writeup supplies its own row markup under the nine headers.
      foreach (UserSearchWriteUp w in writeUps)
      {
        s.Append(w.GetHtml());
      }
      s.Append("</table>\r\n");
      s.Append("</div>\r\n");
      return s.ToString();
    }
    override public bool LoadFromXml(XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        return false;

      // Clear runs first, so the previous page's writeups, count and cached statistics are dropped
      // before this document is read.
      Clear();
      ArrayList cachedNodes;
      bool returnValue = true;
      bool isWriteupInDb;
      bool isWriteupMarkedForNuking;
      UserSearchWriteUp writeUp;
      CachedNode cachedNode;
      try
      {
        // If either root attribute is missing, the error is logged and loading goes on, but the
        // load counts as failed. writeUpCount then stays at -1 and userName stays empty.
        try
        {
          writeUpCount = DataFormatter.ConvertToInt32(xmlDocument.DocumentElement.Attributes["writeupCount"].Value);
          userName = xmlDocument.DocumentElement.Attributes["user"].Value;
        }
        catch (Exception ex)
        {
          Client.LogError("", NodeId, Title, ex);
          returnValue = false;
        }

        // temporaryWriteups is filled under the WriteUps sync root, the same lock the DataTable
        // property takes.
        lock (WriteUps.SyncRoot)
        {
          foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
          {
            try
            {
              // Fetched again for every child. If the lookup or cast throws, an empty list is
              // used, so every writeup counts as untracked.
              cachedNodes = ((TrackedNodesTicker)Client.Tickers[TickerType.TrackedNodes]).TrackedNodes;
            }
            catch (Exception)
            {
              cachedNodes = new ArrayList();
            }
            try
            {
              // Children other than wu are logged with a new XmlException and skipped.
              if (DataFormatter.IsEqual(node.Name, "wu"))
              {
                isWriteupMarkedForNuking = false;
                writeUp = new UserSearchWriteUp(Client);
                writeUp.LoadFromXml(node);

                // A writeup whose parent the maintenance ticker contains is left out of the list
                // and not tracked; without a maintenance ticker, every writeup is kept.
                if (Client.Tickers.ContainsKey(TickerType.Maintenance))
                {
                  if (!((MaintenanceNodesTicker)Client.Tickers[TickerType.Maintenance]).Contains(writeUp.Parent.NodeId))
                    temporaryWriteups.Add(writeUp);
                  else
                    isWriteupMarkedForNuking = true;
                }
                else
                  temporaryWriteups.Add(writeUp);

                if (Client.User != null)
                {
                  if (!isWriteupMarkedForNuking)
                  {
                    // Only the client's own writeups are stored as tracked nodes.
                    if (DataFormatter.IsEqual(userName, Client.User.UserName))
                    {
                      isWriteupInDb = false;
                      // A linear search by node id keeps an already tracked writeup from being
                      // inserted twice.
                      foreach (CachedNode n in cachedNodes)
                      {
                        if (n.NodeId == writeUp.WriteUp.NodeId)
                        {
                          isWriteupInDb = true;
                          break;
                        }
                      }
                      if (isWriteupInDb == false)
                      {
                        // The writeup is already in temporaryWriteups at this point, so a failure
                        // while building or inserting this record is logged below without losing
                        // it.
                        cachedNode = new CachedNode();
                        cachedNode.AuthorId = Client.GetNodeId(userName, "user", true);
                        cachedNode.Cools = writeUp.Cools;
                        cachedNode.CreateTime = writeUp.CreateTime;
                        cachedNode.DownVotes = writeUp.DownVotes;
                        cachedNode.NodeId = writeUp.WriteUp.NodeId;
                        cachedNode.NodeType = "writeup";
                        cachedNode.ParentNodeId = writeUp.Parent.NodeId;
                        cachedNode.Reputation = writeUp.Reputation;
                        cachedNode.Title = writeUp.WriteUp.Title;
                        cachedNode.UpVotes = writeUp.UpVotes;
                        cachedNode.WriteUpCount = 1;
                        Client.Database.InsertTrackedNode(cachedNode);
                      }
                    }
                  }
                }
              }
              else
                Client.LogError("Invalid xml tag found in UserSearchTicker <" + node.Name + ">", NodeId, Title, new XmlException());
            }
            catch (Exception ex)
            {
              // A failing child is logged and skipped; the method still returns true for it.
              Client.LogError("Error getting writeup info", NodeId, Title, ex);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Client.LogError("", NodeId, Title, ex);
        returnValue = false;
      }
      return returnValue;
    }
    override public HttpStatusCode RequestFromServer()
    {
      StringBuilder parameterString = new StringBuilder();
      HttpStatusCode statusCode = HttpStatusCode.OK;
      ArrayList childNodeList = new ArrayList();
      int startAtIterator = 0;
      int resultConnectionErrors = 0;
      int searchCountParameter = Client.Configurations.UserSearchCountParameter;

      // Keeps paging while writeUpCount is negative, while the last page held writeups, or while
      // the offset has not passed writeUpCount. With writeUpCount 250 and a count of 100, pages
      // start at 0, 100, 200 and 300, and the empty page at 300 moves the offset to 400, which
      // ends the loop.
      while (!((temporaryWriteups.Count <= 0) && (startAtIterator > writeUpCount)) || (writeUpCount < 0))
      {
        parameterString.Length = 0;
        parameterString.Append("?");
        if (NodeId > 0)
          parameterString.Append("node_id=" + NodeId + "&");
        else
          parameterString.Append("node=" + Title + "&");
        // ParameterSearchUser's getter already falls back to the client's user, so the else branch
        // runs only if that name is empty too.
        if (!string.IsNullOrEmpty(ParameterSearchUser))
          parameterString.Append("searchuser=" + HttpUtility.UrlEncode(ParameterSearchUser) + "&");
        else
          parameterString.Append("searchuser=" + HttpUtility.UrlEncode(Client.User.UserName) + "&");
        // The page offset comes from startAtIterator, and the page size from the client
        // configuration.
        parameterString.Append("startat=" + startAtIterator + "&count=" + searchCountParameter + "&");
        // nolimit, sort and nosort are appended only when positive or non-empty.
        if (parameterNoLimit > 0)
          parameterString.Append("nolimit=" + parameterNoLimit + "&");
        if (!string.IsNullOrEmpty(parameterSort))
          parameterString.Append("sort=" + parameterSort + "&");
        if (!string.IsNullOrEmpty(parameterNoSort))
          parameterString.Append("nosort=" + parameterNoSort + "&");

        // temporaryWriteups and writeUpCount are read after this call as the result of the page.
        statusCode = RequestFromServer(new Uri(Client.User.Server.ToString() + parameterString.ToString()));
        if (statusCode == HttpStatusCode.OK)
        {
          // Only successful pages are copied into the accumulating list and advance the offset.
          foreach (UserSearchWriteUp n in temporaryWriteups)
          {
            childNodeList.Add(n);
          }
          startAtIterator += searchCountParameter;
          resultConnectionErrors = 0;
        }
        else
        {
          // Each failure waits one second and retries the same offset. The fourth failure in a row
          // leaves the loop, keeping the pages gathered so far, and that failing status is what
          // the method returns.
          resultConnectionErrors++;
          System.Threading.Thread.Sleep(1000);
          if (resultConnectionErrors > 3)
          {
            break;
          }
        }
        // A 100 ms pause follows every request, successful or not.
        System.Threading.Thread.Sleep(100);
      }

      // Taken before the swap so that a previous count of 0 marks the first load.
      int oldWriteUpCount = writeUps.Count;
      // The whole gathered list replaces WriteUps in one assignment.
      writeUps = childNodeList;
      int reputationAndVotes = 0;
      if (Client.User != null)
      {
        // Saving, registering and announcing happen only when the searched user is the client's
        // own.
        if (userName == Client.User.UserName)
        {
          //first check am I the author and is this actually my ticker?

          foreach (UserSearchWriteUp w in WriteUps) reputationAndVotes += w.Reputation + w.UpVotes + w.DownVotes;
          
          // Content is regenerated from the new list before it is written to the working directory
          // under a file name derived from Title.
          GenerateContentFromProperties();
          SaveToDisk(Client.WorkingDirectory + DataFormatter.GetValidFileName(Title) + ".xml", false);
          LastCache = DateTime.Now;
          Client.User.UserSearchTicker = this;

          if (oldWriteUpCount == 0)
          {
            //this must be the first refresh of our data.
            Client.UserInterface.DisplayNotificationWindow("The Node Tracker has been updated (" + DateTime.Now.ToString() + "). You can view your most recent writeup statistics now.");
          }

          // The same rep-plus-votes-plus-count value that becomes RequestIdentifier below, so the
          // notification is added only when it differs from the previous request's value.
          int newRepAndVotes = reputationAndVotes + writeUps.Count;

          if(newRepAndVotes.ToString(E2Client.CultureInfo) != PreviousRequestIdentifier)
            Client.ClientNotifications.Add(new Notification("The Node Tracker has been updated. Your current writeup statistics are now available.<br /><a href=\"" + E2Client.BlankDocumentHtmlPath + "?op=nodetracker\">Open Node Tracker</a>", Notification.NotificationType.Good));
        }
      }
      // For other users reputationAndVotes stays 0, so the marker is just the writeup count.
      int totalRepAndVotes = reputationAndVotes + writeUps.Count;
      // For two writeups with reputation 5, 7 up, 2 down and reputation 3, 3 up, 0 down, the sum
      // is 20, plus a count of 2, giving "22".
      RequestIdentifier = (totalRepAndVotes).ToString(E2Client.CultureInfo);
      LastUpdate = DateTime.Now;
      return statusCode;
    }
    /// <summary>
    /// Joins the modes with a comma and space, such as "3, 7"; no modes give an empty string.
    /// </summary>
    public string GetReputationModesString()
    {
      StringBuilder s = new StringBuilder();
      int iter = 0;
      foreach (int rep in ReputationModes)
      {
        if (iter > 0)
          s.Append(", ");
        s.Append(rep);
        iter++;
      }
      return s.ToString();
    }
    public DataTable DataTable
    {
      get
      {
        // Built under the WriteUps sync root that LoadFromXml also locks.
        lock (WriteUps.SyncRoot)
        {
          DataTable wut = new DataTable();

          wut.Locale = E2Client.CultureInfo;
          DataRow row;
          wut.Columns.Add(new DataColumn("CreateTime", typeof(DateTime)));
          wut.Columns.Add(new DataColumn("Cools", typeof(int)));
          wut.Columns.Add(new DataColumn("WriteupType", typeof(string)));
          wut.Columns.Add(new DataColumn("Reputation", typeof(int)));
          wut.Columns.Add(new DataColumn("Upvotes", typeof(int)));
          wut.Columns.Add(new DataColumn("Downvotes", typeof(int)));
          wut.Columns.Add(new DataColumn("ParentTitle", typeof(string)));
          wut.Columns.Add(new DataColumn("Title", typeof(string)));
          wut.Columns.Add(new DataColumn("ParentNodeId", typeof(int)));
          wut.Columns.Add(new DataColumn("NodeId", typeof(int)));

          foreach (UserSearchWriteUp w in WriteUps)
          {
            // A writeup whose row cannot be filled is logged and left out of the table.
            try
            {
              row = wut.NewRow();
              row["CreateTime"] = w.CreateTime;
              row["Cools"] = w.Cools;
              row["WriteupType"] = w.WriteUpType;
              row["Reputation"] = w.Reputation;
              row["Upvotes"] = w.UpVotes;
              row["Downvotes"] = w.DownVotes;
              row["ParentTitle"] = w.Parent.Title;
              row["Title"] = w.WriteUp.Title;
              row["ParentNodeId"] = w.Parent.NodeId;
              row["NodeId"] = w.WriteUp.NodeId;
              wut.Rows.Add(row);
            }
            catch (Exception e)
            {
              Client.LogError("Could not add row to UserSearchTicker DataTable", NodeId, Title, e);
            }
          }

          // Added after the rows; the ratio expressions below name TotalVotes, so that column has
          // to exist first.
          try
          {
            DataColumn newCol = new DataColumn("TotalVotes", typeof(decimal));
            newCol.Expression = "Upvotes+Downvotes";
            wut.Columns.Add(newCol);
          }
          catch (Exception e)
          {
            Client.LogError("Could not add TotalVotes column to UserSearchTicker DataTable", NodeId, Title, e);
          }
          try
          {
            DataColumn ratioCol = new DataColumn("DownvoteRatio", typeof(decimal));
            // IIF gives 0 for writeups with no votes; 6 up and 2 down give a down ratio of 0.25
            // and an up ratio of 0.75.
            ratioCol.Expression = "IIF(TotalVotes = 0, 0, Downvotes/TotalVotes)";
            wut.Columns.Add(ratioCol);
          }
          catch (Exception e)
          {
            Client.LogError("Could not add DownvoteRatio column to UserSearchTicker DataTable", NodeId, Title, e);
          }
          try
          {
            DataColumn ratioCol = new DataColumn("UpvoteRatio", typeof(decimal));
            ratioCol.Expression = "IIF(TotalVotes = 0, 0, Upvotes/TotalVotes)";
            wut.Columns.Add(ratioCol);
          }
          catch (Exception e)
          {
            Client.LogError("Could not add UpvoteRatio column to UserSearchTicker DataTable", NodeId, Title, e);
          }

          return wut;
        }
      }
    }
    #endregion
  }

  /*********************************************************************************************************
   * TimeSince Ticker
   *********************************************************************************************************/
  public class TimeSinceTicker : Ticker
  {
    /// <summary>
    /// Adds no state of its own; all setup is in the base constructor.
    /// </summary>
    public TimeSinceTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache) :
      base(client, tickerInterfaces, doLoadFromCache)
    {
    }
    override public void Clear()
    {
      base.Clear();
      // Set after base.Clear, so this is the title the ticker keeps.
      Title = "Time Since XML Ticker";
    }
    override public string GenerateContentFromProperties()
    {
      return "";
    }
    override public bool LoadFromXml(XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
        return false;
      
      // Returns false for any document, null or not.
      return false;
    }
  }
}
