/*
 * Parses one user entry of the Other Users ticker into read-only fields: the flags and experience
 * come from attributes, and the user's link plus an optional room link come from child elements.
 * LoadFromXml starts with Clear, so anything the element leaves out keeps its default (false, 0 or
 * an empty link). Equality and the hash code look only at the user link, so two entries for the
 * same user in different rooms compare equal.
 */
using System;
using System.Xml;

namespace E2Explorer
{
  /// <summary>
  /// A user in the Other Users ticker: the user, the room the user is in, experience and the
  /// group flags.
  /// </summary>
  public class OtherUser
  {
    /// <summary>
    /// Passed to both E2Link objects and used to log unknown attributes and tags.
    /// </summary>
    private E2Client client;
    private E2Link user;
    private E2Link room;
    private int experience;
    private bool isE2God;
    private bool isContentEditor;
    private bool isEdevite;
    private bool isBorged;

    public OtherUser(E2Client client)
    {
      this.client = client;
      // Clear also creates the two links, so User and Room never return null.
      Clear();
    }

    public E2Link User { get { return user; } }
    public E2Link Room { get { return room; } }
    public int Experience { get { return experience; } }
    public bool IsE2God { get { return isE2God; } }
    public bool IsContentEditor { get { return isContentEditor; } }
    public bool IsEdevite { get { return isEdevite; } }
    public bool IsBorged { get { return isBorged; } }

    public void Clear()
    {
      user = new E2Link(client);
      room = new E2Link(client);
      experience = 0;
      isE2God = false;
      isContentEditor = false;
      isEdevite = false;
      isBorged = false;
    }

    /// <summary>
    /// Reads a user element as OtherUsersTicker writes it, plus an optional room element holding
    /// the room's e2link. Flags are 0 or 1.
    /// </summary>
    public bool LoadFromXml(XmlNode xml)
    {
      if (xml == null)
        return false;

      // Reset first so that a reused object keeps no flags or room from an earlier entry.
      Clear();
      try
      {
        foreach (XmlAttribute attrib in xml.Attributes)
        {
          // Each flag is converted to an int first and then to a bool. The order of the attributes
          // does not matter, and unknown names are logged without stopping the loop.
          if (DataFormatter.IsEqual(attrib.Name, "e2god"))
            isE2God = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(attrib.Value));
          else if (DataFormatter.IsEqual(attrib.Name, "ce"))
            isContentEditor = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(attrib.Value));
          else if (DataFormatter.IsEqual(attrib.Name, "edev"))
            isEdevite = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(attrib.Value));
          else if (DataFormatter.IsEqual(attrib.Name, "xp"))
            experience = DataFormatter.ConvertToInt32(attrib.Value);
          else if (DataFormatter.IsEqual(attrib.Name, "borged"))
            isBorged = DataFormatter.ConvertToBoolean(DataFormatter.ConvertToInt32(attrib.Value));
          else
            client.LogError("Invalid xml attribute found in otherusers.user: " + attrib.Name, 0, "", new XmlException());
        }

        foreach (XmlNode node in xml.ChildNodes)
        {
          if (DataFormatter.IsEqual(node.Name, "e2link"))
            user.LoadFromXml(node);
          else if (DataFormatter.IsEqual(node.Name, "room"))
          {
            // Only an e2link inside the room element fills Room; without a room element Room stays
            // the empty link made by Clear.
            foreach (XmlNode roomNode in node.ChildNodes)
            {
              if (DataFormatter.IsEqual(roomNode.Name, "e2link"))
                room.LoadFromXml(roomNode);
              else
                client.LogError("Invalid xml tag found in otherusers.user.room <" + roomNode.Name + ">", 0, "", new XmlException());
            }
          }
          else
            client.LogError("Invalid xml tag found in otherusers.user <" + node.Name + ">", 0, "", new XmlException());
        }
      }
      catch (Exception e)
      {
        // Values read before the exception stay set, and the caller gets false.
        client.LogError("", 0, "", e);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Two entries are equal when they name the same user (id and title).
    /// </summary>
    public override bool Equals(object obj)
    {
      OtherUser other = obj as OtherUser;
      if (other == null)
        return false;
      // Compares only the user links, through E2Link.Equals; room, experience and flags are
      // ignored.
      return user.Equals(other.User);
    }

    public override int GetHashCode()
    {
      // Uses the user's node id, so entries with the same id hash alike whatever their room.
      return user.NodeId;
    }
  }
}
