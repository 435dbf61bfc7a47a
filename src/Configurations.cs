/*
 * Holds one user's client settings in memory and writes each accepted change through to the
 * client's database, stored under a setting name and client.User.UserId. The constructor stores
 * the client, resets the fields to their defaults with SetDefaults, then calls Load, which passes
 * this object and the given user id to the database's LoadConfigurations. Most setters check a
 * range or a format first and silently ignore values outside it, which leaves both the field and
 * the stored row unchanged. A few setters clamp the value instead of rejecting it. Friends and
 * Foes are read from the database the first time they are used and then kept in memory.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;

namespace E2Explorer
{
  public class Configurations : IConfigurations
  {
    #region HomeNodeList enum

    /// <summary>
    /// The kinds of home node list that can be produced. SetDefaults adds every member to
    /// homeNodeListsToGenerate, so a member added here is switched on by default.
    /// </summary>
    public enum HomeNodeList
    {
      UserStatistics,
      WriteUpsWithTheHighestReputation,
      WriteUpsWithTheLowestReputation,

      WriteUpsWithTheMostUpVotes,
      WriteUpsWithTheLeastUpVotes,

      WriteUpsWithTheMostDownVotes,
      WriteUpsWithTheLeastDownVotes,

      WriteUpsWithTheMostTotalVotes,
      WriteUpsWithTheLeastTotalVotes,

      WriteUpsWithTheHighestUpVotePercentage,
      WriteUpsWithTheHighestDownVotePercentage,

      CooledWriteUpsWithTheHighestReputation,
      CooledWriteUpsWithTheLowestReputation,
      NonCooledWriteUpsWithTheHighestReputation,

      WriteUpsWithTheMostCools,
      CoolsGivenTo,
      CoolsReceivedBy
    }

    #endregion

    #region Private variables

    /// <summary>
    /// Every setter goes through client.Database and client.User, so both must be usable before any
    /// property is assigned, including during Load.
    /// </summary>
    private E2Client client;

    // max number of messages to show
    private int maxMessageCount = 1000;

    // duration (in seconds) to show notifications
    private int notificationDuration = 120;

    // max node cache
    private int nodeCacheSize = 1000;

    // how long to wait before request times out
    private int requestTimeout = 45;

    private WebProxy proxy = new WebProxy();

    // how to best handle the opt-out messages in the message inbox
    private E2Client.NodeStatisticsParticipation nodeStatisticsParticipation = E2Client.NodeStatisticsParticipation.Undecided;

    // the interval (in seconds) to download node statistics
    private int nodeStatisticsDownloadInterval = 60;

    /// <summary>
    /// Has no initializer, so it starts as false; SetDefaults also sets it to false.
    /// </summary>
    private bool cacheVotesByDefault;

    // the name of the active skin
    private string skin = "default";

    /// <summary>
    /// The setter clamps negative values to 0 before the value is kept or stored.
    /// </summary>
    private int lastCoolSpentStartAtValue = 0;

    private int lastCoolReceivedStartAtValue = 0;

    /// <summary>
    /// Stays null until the Friends getter first reads it from the database; SetDefaults puts it
    /// back to null.
    /// </summary>
    private ArrayList friends;

    private ArrayList foes;

    /// <summary>
    /// Colours are stored as three separate byte entries, one each for red, green and blue, so
    /// alpha is not kept.
    /// </summary>
    private Color softLinkStartColor = Color.FromArgb(63, 76, 108);

    private Color softLinkEndColor = Color.FromArgb(228, 236, 236);

    private Font scratchpadFont = new Font("Courier New", 10);

    private DateTime lastNodeTrackDate = DateTime.MinValue;

    /// <summary>
    /// Can only be replaced by a value that passes IsValidHomeNodeListPoint: one visible character,
    /// or text shaped like an entity from '&amp;' to ';'.
    /// </summary>
    private string nodeGelGraphPointDefault = "&clubs;";

    private string nodeGelGraphPointCool = "&copy;";

    private string nodeGelGraphPointDayLog = "&hearts;";

    /// <summary>
    /// Starts empty from this initializer; SetDefaults then appends every HomeNodeList member to
    /// it.
    /// </summary>
    private ArrayList homeNodeListsToGenerate = new ArrayList();

    private bool countHomeNodeListTiesAsOne = false;

    private int numberOfWriteUpsPerHomeNodeList = 5;

    private DateTime lastTrackedNodesDate = DateTime.MinValue;

    private int userSearchCountParameter = 150;

    /// <summary>
    /// The setter accepts only values from 16 to 255.
    /// </summary>
    private int nodeGelGraphHeight = 25;

    /// <summary>
    /// The setter accepts only values from 14 to 255.
    /// </summary>
    private int nodeGelGraphWidth = 72;

    #endregion

    /// <summary>
    /// The order of steps matters. client is assigned first because Load uses client.Database.
    /// SetDefaults runs before Load so that Load starts from the default values.
    /// </summary>
    public Configurations( int userId, E2Client client )
    {
      this.client = client;

      SetDefaults();

      Load( userId );
    }

    #region IConfigurations Members

    public int NodeGelGraphHeight
    {
      get { return nodeGelGraphHeight; }
      set
      {
        // For example, 10 or 300 is ignored and the old height stays, while 25 is kept and stored.
        if ( value >= 16 && value <= 255 )
        {
          nodeGelGraphHeight = value;
          client.Database.InsertConfiguration( "NodeGelGraphHeight", value,
                                               client.User.UserId );
        }
      }
    }

    public int NodeGelGraphWidth
    {
      get { return nodeGelGraphWidth; }
      set
      {
        if ( value >= 14 && value <= 255 )
        {
          nodeGelGraphWidth = value;
          client.Database.InsertConfiguration( "NodeGelGraphWidth", value,
                                               client.User.UserId );
        }
      }
    }

    public int UserSearchCountParameter
    {
      get { return userSearchCountParameter; }
      set
      {
        // Has no upper bound. The value is stored under the key "UserSearchCountParam", not under
        // the property's name.
        if ( value >= 50 )
        {
          userSearchCountParameter = value;
          client.Database.InsertConfiguration(
          "UserSearchCountParam", value, client.User.UserId );
        }
      }
    }

    public DateTime LastTrackedNodesDate
    {
      get { return lastTrackedNodesDate; }
      set
      {
        lastTrackedNodesDate = value;
        client.Database.InsertConfiguration( "LastTrackedNodesDate", value,
                                             client.User.UserId );
      }
    }

    public int LastCoolReceivedStartAtValue
    {
      get { return lastCoolReceivedStartAtValue; }
      set
      {
        // For example, -5 is kept and stored as 0.
        if ( value < 0 )
          value = 0;
        lastCoolReceivedStartAtValue = value;
        client.Database.InsertConfiguration( "LastCoolReceivedStartAtValue",
                                             value, client.User.UserId );
      }
    }

    public int LastCoolSpentStartAtValue
    {
      get { return lastCoolSpentStartAtValue; }
      set
      {
        if ( value < 0 )
          value = 0;
        lastCoolSpentStartAtValue = value;
        client.Database.InsertConfiguration( "LastCoolSpentStartAtValue", value,
                                             client.User.UserId );
      }
    }

    public bool CacheVotesByDefault
    {
      get { return cacheVotesByDefault; }
      set
      {
        cacheVotesByDefault = value;
        client.Database.InsertConfiguration( "CacheVotesByDefault", value,
                                             client.User.UserId );
      }
    }

    public int NodeStatisticsDownloadInterval
    {
      get { return nodeStatisticsDownloadInterval; }
      set
      {
        // Clamps the value to 60 through 300 instead of rejecting it. For example, 30 becomes 60,
        // 600 becomes 300 and 120 stays 120. The clamped value is the one that gets stored.
        if ( value < 60 )
          nodeStatisticsDownloadInterval = 60;
        else if ( value > 300 )
          nodeStatisticsDownloadInterval = 300;
        else
          nodeStatisticsDownloadInterval = value;

        client.Database.InsertConfiguration( "NodeStatisticsDownloadInterval", nodeStatisticsDownloadInterval,
                                             client.User.UserId );
      }
    }

    public E2Client.NodeStatisticsParticipation NodeStatisticsParticipation
    {
      get { return nodeStatisticsParticipation; }
      set
      {
        nodeStatisticsParticipation = value;
        // The enum is stored as its integer value.
        client.Database.InsertConfiguration( "NodeStatisticsParticipation",
                                             ( int ) value, client.User.UserId );
      }
    }

    public bool CountHomeNodeListTiesAsOne
    {
      get { return countHomeNodeListTiesAsOne; }
      set
      {
        countHomeNodeListTiesAsOne = value;
        client.Database.InsertConfiguration( "CountHomeNodeListTiesAsOne", value,
                                             client.User.UserId );
      }
    }

    public virtual int NumberOfWriteUpsPerHomeNodeList
    {
      get { return numberOfWriteUpsPerHomeNodeList; }
      set
      {
        // Accepts 1 through 100; 0 and 101 are ignored.
        if ( value > 0 && value <= 100 )
        {
          numberOfWriteUpsPerHomeNodeList = value;
          client.Database.InsertConfiguration( "NumberOfWriteUpsPerHomeNodeList",
                                               value, client.User.UserId );
        }
      }
    }

    public virtual string NodeGelGraphPointDefault
    {
      get { return nodeGelGraphPointDefault; }
      set
      {
        // For example, "*" and "&spades;" are accepted, while "ab" or an empty string leaves the
        // current point unchanged.
        if ( IsValidHomeNodeListPoint( value ) )
        {
          nodeGelGraphPointDefault = value.Trim();
          client.Database.InsertConfiguration( "NodeGelGraphPointDefault", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual string NodeGelGraphPointCool
    {
      get { return nodeGelGraphPointCool; }
      set
      {
        if ( IsValidHomeNodeListPoint( value ) )
        {
          nodeGelGraphPointCool = value.Trim();
          client.Database.InsertConfiguration( "NodeGelGraphPointCool", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual string NodeGelGraphPointDayLog
    {
      get { return nodeGelGraphPointDayLog; }
      set
      {
        if ( IsValidHomeNodeListPoint( value ) )
        {
          nodeGelGraphPointDayLog = value.Trim();
          client.Database.InsertConfiguration( "NodeGelGraphPointDayLog", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual Font ScratchpadFont
    {
      get { return scratchpadFont; }
      set
      {
        if ( value != null )
        {
          scratchpadFont = value;
          client.Database.InsertConfiguration( "ScratchpadFontFamily",
                                               value.FontFamily.Name, client.User.UserId );

          // The family is stored for any font that is not null, but the size is stored only when
          // it is between 8 and 20. A size-24 font is used now, but its size is not saved.
          if ( value.Size <= 20 && value.Size >= 8 )
            client.Database.InsertConfiguration( "ScratchpadFontSize", value.Size,
                                                 client.User.UserId );
        }
      }
    }

    public virtual DateTime LastNodeTrackDate
    {
      get { return lastNodeTrackDate; }
      set
      {
        lastNodeTrackDate = value;
        client.Database.InsertConfiguration( "LastNodeTrackDate", value,
                                             client.User.UserId );
      }
    }

    public virtual Color SoftLinkStartColor
    {
      get { return softLinkStartColor; }
      set
      {
        softLinkStartColor = value;
        // Writes three separate rows, one per channel; for the default colour these are 63, 76 and
        // 108.
        client.Database.InsertConfiguration( "SoftLinkStartColorRed", value.R,
                                             client.User.UserId );
        client.Database.InsertConfiguration( "SoftLinkStartColorGreen", value.G,
                                             client.User.UserId );
        client.Database.InsertConfiguration( "SoftLinkStartColorBlue", value.B,
                                             client.User.UserId );
      }
    }

    public virtual Color SoftLinkEndColor
    {
      get { return softLinkEndColor; }
      set
      {
        softLinkEndColor = value;
        client.Database.InsertConfiguration( "SoftLinkEndColorRed", value.R,
                                             client.User.UserId );
        client.Database.InsertConfiguration( "SoftLinkEndColorGreen", value.G,
                                             client.User.UserId );
        client.Database.InsertConfiguration( "SoftLinkEndColorBlue", value.B,
                                             client.User.UserId );
      }
    }

    public virtual string Skin
    {
      // Reading this property has a side effect on the file system: it creates the skin's folder
      // when it is missing. The path is SkinsDirectory joined to the name by plain concatenation,
      // with no separator added.
      get
      {
        //if directory not present, create it
        if ( !System.IO.Directory.Exists( client.SkinsDirectory + skin ) )
          System.IO.Directory.CreateDirectory( client.SkinsDirectory + skin );
        return skin;
      }
      set
      {
        if ( value != null )
        {
          // Unlike the getter, the setter does not create the folder, so a name with no existing
          // folder is ignored.
          if ( System.IO.Directory.Exists( client.SkinsDirectory + value ) )
          {
            skin = value;
            client.Database.InsertConfiguration( "Skin", value, client.User.UserId );
          }
        }
      }
    }

    public virtual int MaxMessageCount
    {
      get { return maxMessageCount; }
      set
      {
        // Values below 20 are ignored.
        if ( value >= 20 )
        {
          maxMessageCount = value;
          client.Database.InsertConfiguration( "MaxMessageCount", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual int NodeCacheSize
    {
      get { return nodeCacheSize; }
      set
      {
        // Values below 100 are ignored.
        if ( value >= 100 )
        {
          nodeCacheSize = value;
          client.Database.InsertConfiguration( "NodeCacheSize", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual int RequestTimeout
    {
      get { return requestTimeout; }
      set
      {
        // Values below 10 (seconds, per the field's comment) are ignored.
        if ( value >= 10 )
        {
          requestTimeout = value;
          client.Database.InsertConfiguration( "RequestTimeout", value,
                                               client.User.UserId );
        }
      }
    }

    public virtual ArrayList Friends
    {
      get
      {
        // The list is fetched from the database once. After that, each call returns the same
        // ArrayList instance.
        if ( friends == null )
          friends = client.Database.GetFriends();
        return friends;
      }
    }

    public virtual ArrayList Foes
    {
      get
      {
        if ( foes == null )
          foes = client.Database.GetFoes();
        return foes;
      }
    }

    // maximum duration (in seconds) to show notifications
    public int NotificationDuration
    {
      get { return notificationDuration; }
      set
      {
        // Values below 10 seconds are ignored.
        if ( value >= 10 )
        {
          notificationDuration = value;
          client.Database.InsertConfiguration( "NotificationDuration", value,
                                               client.User.UserId );
        }
      }
    }

    // the proxy server info (will contain nulls if none is supplied)
    public virtual WebProxy Proxy
    {
      get { return proxy; }
      set
      {
        // A null proxy is ignored. Only the address is stored, turned into a string by
        // Convert.ToString, so a proxy with no address is stored as an empty string.
        if ( value != null )
        {
          proxy = value;
          client.Database.InsertConfiguration( "Proxy", Convert.ToString( value.Address ), client.User.UserId );
        }
      }
    }

    /// <summary>
    /// There is no setter. Callers change the list's contents directly, and nothing in this class
    /// writes the list to the database.
    /// </summary>
    public ArrayList HomeNodeListsToGenerate
    {
      get { return homeNodeListsToGenerate; }
    }

    /// <summary>
    /// Hands this object and the given user id to the database's LoadConfigurations. Any properties
    /// that call sets pass through the same validating setters.
    /// </summary>
    public void Load( int userId )
    {
      client.Database.LoadConfigurations( this, userId );
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Assigns the fields directly and does not go through the setters, so nothing is written to
    /// the database. The graph sizes, the start-at values, the tracking dates and the participation
    /// choice are not reset here.
    /// </summary>
    private void SetDefaults()
    {
      maxMessageCount = 1000;
      notificationDuration = 120;
      nodeCacheSize = 1000;
      requestTimeout = 45;
      proxy = new WebProxy();
      friends = null;
      foes = null;
      nodeStatisticsDownloadInterval = 60;
      cacheVotesByDefault = false;
      skin = "default";
      softLinkStartColor = Color.FromArgb( 63, 76, 108 );
      softLinkEndColor = Color.FromArgb( 228, 236, 236 );
      scratchpadFont = new Font( "Courier New", 10 );
      nodeGelGraphPointDefault = "&clubs;";
      nodeGelGraphPointCool = "&copy;";
      nodeGelGraphPointDayLog = "&hearts;";
      countHomeNodeListTiesAsOne = false;
      numberOfWriteUpsPerHomeNodeList = 5;
      userSearchCountParameter = 150;

      // Appends the members in declaration order without clearing the list first, so the list only
      // matches the enum while it starts empty.
      foreach ( HomeNodeList list in Enum.GetValues( typeof( HomeNodeList ) ) )
      {
        homeNodeListsToGenerate.Add( list );
      }
    }

    /// <summary>
    /// Accepts either one non-whitespace character, or text that starts with '&amp;', ends with ';'
    /// and is not just "&amp;;". For example, "*" and "&amp;hearts;" pass, while "ab", " ",
    /// "&amp;;" and null fail.
    /// </summary>
    private static bool IsValidHomeNodeListPoint( string point )
    {
      if ( point == null )
        return false;
      else if ( point.Length <= 0 )
        return false;
      else if ( point.Trim().Length <= 0 )
        return false;
      else if ( point.Length == 1 )
        return true;
      else if ( point.IndexOf( "&" ) == 0 && point.LastIndexOf( ";" ) == point.Length - 1 &&
           point != "&;" )
        return true;
      else
        return false;
    }

    #endregion
  }
}
