/*
 * Flattens a parsed node of any of several kinds into one flat record of ids, counters, text and
 * dates, so the record can be cached whatever the node's concrete type. The constructor first
 * copies the fields every node has. It then picks a branch by exact runtime type and fills in the
 * counts or totals that make sense for that kind. A type no branch names is reported through
 * client.LogError. Counters a branch leaves alone keep their field defaults.
 * CachedNodeCoolReceived adds a CooledBy link created from the client.
 */
using System;

namespace E2Explorer {
    public class CachedNode {
        private bool isDeleted = false;
        private int authorId = 0;
        /// <summary>
        /// Cools, DownVotes, UpVotes, UserLevel and WriteUpCount start at -1 rather than 0, and
        /// only some constructor branches overwrite them, so a record built by any other branch
        /// keeps -1.
        /// </summary>
        private int cools = -1;
        private int downVotes = -1;
        private int experience = 0;
        private int nodeCacheId = 0;
        private int nodeId = 0;
        private int parentNodeId = 0;
        private int reputation = 0;
        private int upVotes = -1;
        private int userLevel = -1;
        private int contentLength = 0;
        private int writeUpCount = -1;
        private string docText = string.Empty;
        private string nodeType = string.Empty;
        private string title = string.Empty;
        private DateTime createTime = DateTime.MinValue;
        private DateTime lastSeen = DateTime.MinValue;
        private DateTime dateModified = DateTime.MinValue;
        public CachedNode() { }
        /// <summary>
        /// With a null client or a null node nothing is copied, and every field keeps its default.
        /// </summary>
        public CachedNode(E2Client client, NodeBase node)
            : this() {
            if (client == null) return;
            if (node != null) {
                this.AuthorId = node.Author.NodeId;
                this.NodeId = node.NodeId;
                this.NodeType = node.NodeType;
                // The parent starts equal to the node itself; only the single-writeup case in the
                // E2Node branch replaces it.
                this.ParentNodeId = node.NodeId;
                this.Title = node.Title;
                this.CreateTime = node.CreateTime;
                this.DocText = node.DocText;
                // The setter trims, so a null, empty or whitespace-only DocText leaves
                // this.DocText empty, and node.Content is used instead.
                if (string.IsNullOrEmpty(this.DocText)) this.DocText = node.Content;
                // The chain compares exact types rather than using is, so a subclass of a listed
                // type matches none of these branches and reaches the final LogError.
                // ClientInformationNode and BestUsersTicker, like RandomNodesTicker,
                // UnsupportedNodeType and a plain Node typed empty or e2node, match on purpose and
                // set nothing.
                Type nodeType = node.GetType();
                if (nodeType == typeof(ClientInformationNode)) { }
                else if (nodeType == typeof(AvailableRoomsTicker)) this.WriteUpCount = ((AvailableRoomsTicker) node).Rooms.Count;
                else if (nodeType == typeof(BestUsersTicker)) { }
                else if (nodeType == typeof(ClientVersionTicker)) this.WriteUpCount = ((ClientVersionTicker) node).Clients.Count;
                else if (nodeType == typeof(CoolNodesTicker)) this.WriteUpCount = ((CoolNodesTicker) node).CoolNodes.Count;
                else if (nodeType == typeof(EditorCoolsTicker)) this.WriteUpCount = ((EditorCoolsTicker) node).EditorCools.Count;
                else if (nodeType == typeof(E2Node)) {
                    E2Node e2Node = node as E2Node;
                    int reputation = 0;
                    int upVotes = 0;
                    int downVotes = 0;
                    int coolCount = 0;
                    // Exactly one writeup carrying the requested node id means the request named
                    // the writeup itself. The record is then retyped as writeup and hangs under
                    // that writeup's parent.
                    if (e2Node.WriteUps.Count == 1) {
                        if (e2Node.WriteUps[0].NodeId == node.NodeId) {
                            this.NodeType = "writeup";
                            this.ParentNodeId = e2Node.WriteUps[0].Parent.NodeId;
                        }
                    }
                    // Totals cover every writeup. For example, reputations 5 and -2 with up votes
                    // 6 and 1 give Reputation 3 and UpVotes 7. With no writeups all four totals
                    // and WriteUpCount become 0, replacing the -1 defaults.
                    foreach (WriteUp wu in e2Node.WriteUps) {
                        reputation += wu.Reputation;
                        upVotes += wu.UpVotes;
                        downVotes += wu.DownVotes;
                        coolCount += wu.CooledByNoders.Count;
                    }
                    this.Reputation = reputation;
                    this.UpVotes = upVotes;
                    this.DownVotes = downVotes;
                    this.Cools = coolCount;
                    this.WriteUpCount = e2Node.WriteUps.Count;
                }
                else if (nodeType == typeof(MaintenanceNodesTicker)) this.WriteUpCount = ((MaintenanceNodesTicker) node).MaintenanceNodes.Count;
                else if (nodeType == typeof(NewWriteUpsTicker)) this.WriteUpCount = ((NewWriteUpsTicker) node).NewWriteUps.Count;
                else if (nodeType == typeof(NodeHeavenTicker)) {
                    // Reputation becomes the sum over all angels and WriteUpCount their number.
                    // For example, angels of 4 and 10 give 14 and 2.
                    int totalRep = 0;
                    int count = 0;
                    foreach (NodeAngel na in ((NodeHeavenTicker) node).NodeAngels) {
                        totalRep += na.Reputation;
                        count++;
                    }
                    this.Reputation = totalRep;
                    this.WriteUpCount = count;
                }
                else if (nodeType == typeof(OtherUsersTicker)) {
                    OtherUsersTicker otherUsersTicker = (OtherUsersTicker) node;
                    // Experience holds the summed experience of all listed users, and WriteUpCount
                    // holds how many there are.
                    int totalXP = 0;
                    foreach (OtherUser ou in otherUsersTicker.OtherUsers) {
                        totalXP += ou.Experience;
                    }
                    this.Experience = totalXP;
                    this.WriteUpCount = otherUsersTicker.OtherUsers.Count;
                }
                else if (nodeType == typeof(PersonalSessionTicker)) {
                    // Author, experience, level and write-up count come from the session ticker.
                    PersonalSessionTicker pst = (PersonalSessionTicker) node;
                    this.AuthorId = pst.Author.NodeId;
                    this.Experience = pst.Experience;
                    this.UserLevel = pst.Level;
                    this.WriteUpCount = pst.WriteUpCount;
                }
                else if (nodeType == typeof(RandomNodesTicker)) { /* Too random to cache */ }
                else if (nodeType == typeof(RawVarsTicker)) this.WriteUpCount = ((RawVarsTicker) node).RawVars.Count;
                else if (nodeType == typeof(Room)) this.WriteUpCount = 1;
                else if (nodeType == typeof(ScratchpadTicker)) this.WriteUpCount = 1;
                else if (nodeType == typeof(SuperDoc)) this.WriteUpCount = 1;
                else if (nodeType == typeof(UniversalMessageTicker)) {
                    // The message count is kept only when the ticker was requested for me; for any
                    // other parameter WriteUpCount stays -1.
                    if (((UniversalMessageTicker) node).ParameterForNode == "me") this.WriteUpCount = ((UniversalMessageTicker) node).Messages.Count;
                }
                else if (nodeType == typeof(User)) {
                    User user = node as User;
                    this.Experience = user.Experience;
                    this.LastSeen = user.LastSeen;
                    this.UserLevel = user.Level;
                    this.WriteUpCount = user.WriteUpCount;
                }
                else if (nodeType == typeof(UserGroup)) {
                    // For a user group the count is its weblog entries. The description replaces
                    // the doc text, though a null description leaves the earlier text, because the
                    // setter ignores null.
                    UserGroup userGroup = node as UserGroup;
                    this.WriteUpCount = userGroup.WebLog.Count;
                    this.DocText = userGroup.Description;
                }
                else if (nodeType == typeof(XmlInterfacesTicker)) this.WriteUpCount = ((XmlInterfacesTicker) node).Tickers.Count;
                else if (nodeType == typeof(UnsupportedNodeType)) { /* Unsupported xml node type */ }
                else if (nodeType == typeof(Node) && (string.IsNullOrEmpty(node.NodeType) || DataFormatter.IsEqual(node.NodeType, "e2node"))) { /* Unsupported e2node type */ }
                else client.LogError("Unknown CachedNode conversion requested (" + node.NodeType + ")", node.NodeId, node.Title, new InvalidCastException());
            }
        }
        public int AuthorId { get { return this.authorId; } set { this.authorId = value; } }
        public int Cools { get { return this.cools; } set { this.cools = value; } }
        public int DownVotes { get { return this.downVotes; } set { this.downVotes = value; } }
        public int Experience { get { return this.experience; } set { this.experience = value; } }
        /// <summary>
        /// NodeCacheId, ContentLength, IsDeleted and DateModified are never set by the constructor,
        /// so callers fill them in.
        /// </summary>
        public int NodeCacheId { get { return this.nodeCacheId; } set { this.nodeCacheId = value; } }
        public int NodeId { get { return this.nodeId; } set { this.nodeId = value; } }
        public int ParentNodeId { get { return this.parentNodeId; } set { this.parentNodeId = value; } }
        public int Reputation { get { return this.reputation; } set { this.reputation = value; } }
        public int UpVotes { get { return this.upVotes; } set { this.upVotes = value; } }
        public int UserLevel { get { return this.userLevel; } set { this.userLevel = value; } }
        public int ContentLength { get { return this.contentLength; } set { this.contentLength = value; } }
        public int WriteUpCount { get { return this.writeUpCount; } set { this.writeUpCount = value; } }

        public bool IsDeleted { get { return this.isDeleted; } set { this.isDeleted = value; } }

        /// <summary>
        /// The string setters drop null and trim, so " Foo " is stored as "Foo", and assigning null
        /// keeps the previous value.
        /// </summary>
        public string Title { get { return this.title; } set { if (value != null) this.title = value.Trim(); } }
        public string NodeType { get { return this.nodeType; } set { if (value != null) this.nodeType = value.Trim(); } }
        public string DocText { get { return this.docText; } set { if (value != null) this.docText = value.Trim(); } }
        public DateTime CreateTime { get { return this.createTime; } set { this.createTime = value; } }
        public DateTime DateModified { get { return this.dateModified; } set { this.dateModified = value; } }
        public DateTime LastSeen { get { return this.lastSeen; } set { this.lastSeen = value; } }
        /// <summary>
        /// Equality and the hash code depend only on NodeId. An object that is not a CachedNode
        /// is not equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (!(obj is CachedNode)) return false;
            if (this.NodeId == ((CachedNode) obj).NodeId) return true;
            return false;
        }
        /// <summary>
        /// Hashing NodeId alone keeps hashing consistent with Equals. Two records both left at the
        /// default NodeId 0 compare equal and hash alike.
        /// </summary>
        public override int GetHashCode() { return this.NodeId.GetHashCode(); }
    }
    public class CachedNodeCoolReceived : CachedNode {
        private E2Client client;
        private E2Link cooledBy;

        /// <summary>
        /// The parameterless base constructor runs, so all inherited fields keep their defaults,
        /// and the CooledBy link is created fresh from the client.
        /// </summary>
        public CachedNodeCoolReceived(E2Client client) {
            this.client = client;
            this.cooledBy = new E2Link(client);
        }
        public E2Link CooledBy {
            get { return this.cooledBy; }
        }
    }
}
