/*
 * Keeps the NodeSuggest entries read from a sametitles XML element and turns them back into XML or
 * into an HTML list of links. LoadFromXml clears the list and fills it with one NodeSuggest per
 * sametitle child, each built with the shared client. GenerateContentFromProperties and GetHtml
 * only walk the list. Contains and Remove go through IndexOf, so they match by NodeSuggest.Equals
 * rather than by reference. Add and Remove are explicit interface members, reachable only through
 * an ICollection<NodeSuggest> reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// The same-title suggestions of an e2node (its sametitles element), backed by an ArrayList.
    /// </summary>
    public class NodeSuggestCollection : ICollection<NodeSuggest>
    {
        /// <summary>
        /// Handed to every NodeSuggest that LoadFromXml creates, and used to log bad tags and
        /// exceptions.
        /// </summary>
        private E2Client client;
        /// <summary>
        /// Untyped list; items enter only as NodeSuggest (through Add and LoadFromXml), which keeps
        /// the casts in IndexOf and the foreach loops valid.
        /// </summary>
        private ArrayList collection;

        public NodeSuggestCollection(E2Client client)
        {
            this.client = client;
            collection = new ArrayList();
        }

        public int Count
        {
            get { return collection.Count; }
        }

        public bool Contains(NodeSuggest item)
        {
            return IndexOf(item) >= 0;
        }

        public int IndexOf(NodeSuggest item)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                // Linear scan that returns the first match, so with duplicates only the lowest
                // index is ever found.
                if (((NodeSuggest)collection[i]).Equals(item))
                    return i;
            }
            // Contains and Remove treat any negative result as not found.
            return -1;
        }

        public void Clear()
        {
            collection.Clear();
        }

        /// <summary>
        /// The sametitle elements; the caller writes the enclosing sametitles element.
        /// </summary>
        public string GenerateContentFromProperties()
        {
            StringBuilder b = new StringBuilder();
            // An empty collection appends nothing and yields an empty string.
            foreach (NodeSuggest suggest in collection)
                b.Append(suggest.GenerateContentFromProperties());
            return b.ToString();
        }

        /// <summary>
        /// A link per suggestion, to its node or, for a user alias, to the user. An empty
        /// collection renders as an empty string.
        /// </summary>
        public string GetHtml()
        {
            if (collection.Count == 0) return String.Empty;

            StringBuilder b = new StringBuilder();
            b.Append("    <div class=\"SameTitles\">\r\n      <h2>Other nodes with this title</h2>\r\n      <ul>\r\n");
            foreach (NodeSuggest suggest in collection)
            {
                // A suggestion whose own link has no positive node id (0, for example) links to
                // its UserAlias instead, so a user alias with link id 0 and alias id 42 renders as
                // node_id=42.
                E2Link link = suggest.E2Link.NodeId > 0 ? suggest.E2Link : suggest.UserAlias;
                // The title is attribute-encoded inside title="" and HTML-encoded as link text;
                // the node id is an int and needs no encoding.
                b.Append("        <li><a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + link.NodeId + "\" " +
                    "title=\"" + HttpUtility.HtmlAttributeEncode(link.Title) + "\">" + HttpUtility.HtmlEncode(link.Title) + "</a> (" +
                    HttpUtility.HtmlEncode(suggest.SuggestType) + ")</li>\r\n");
            }
            b.Append("      </ul>\r\n    </div>\r\n");
            return b.ToString();
        }

        /// <summary>
        /// Replaces the contents with the sametitle children of the given element. Unknown tags
        /// are logged and skipped; an exception keeps the items read so far and returns false.
        /// </summary>
        public bool LoadFromXml(XmlNode xml)
        {
            // A null element returns before Clear, so the previous contents stay in place.
            if (xml == null) return false;
            // Clearing happens before the try, so a later exception still leaves the old items
            // gone.
            Clear();

            try
            {
                foreach (XmlNode node in xml.ChildNodes)
                {
                    if (DataFormatter.IsEqual(node.Name, "sametitle"))
                    {
                        NodeSuggest suggest = new NodeSuggest(client);
                        suggest.LoadFromXml(node);
                        collection.Add(suggest);
                    }
                    else
                        client.LogError("Invalid xml tag found in sametitles <" + node.Name + ">", 0, String.Empty, new XmlException());
                }
            }
            catch (Exception ex)
            {
                // Logged with node id 0 and empty strings because the failure is not tied to one
                // node.
                client.LogError(String.Empty, 0, String.Empty, ex);
                return false;
            }

            return true;
        }

        #region ICollection<NodeSuggest> Members

        /// <summary>
        /// No duplicate check: the same suggestion can be added twice, and Remove then takes out
        /// only the first copy.
        /// </summary>
        void ICollection<NodeSuggest>.Add(NodeSuggest item)
        {
            collection.Add(item);
        }

        public void CopyTo(NodeSuggest[] array, int arrayIndex)
        {
            // ArrayList.CopyTo throws when the target array is null, the index is negative or
            // there is too little room.
            collection.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            // Writable, since Add, Remove and Clear all change the list.
            get { return false; }
        }

        bool ICollection<NodeSuggest>.Remove(NodeSuggest item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            // RemoveAt shifts the later items down one place.
            collection.RemoveAt(index);
            return true;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator<NodeSuggest> IEnumerable<NodeSuggest>.GetEnumerator()
        {
            // Generic enumeration goes through an iterator that casts each element on the way out.
            foreach (NodeSuggest suggest in collection)
                yield return suggest;
        }

        public IEnumerator GetEnumerator()
        {
            // The non-generic enumerator comes straight from the ArrayList and throws if the list
            // changes while it is being enumerated.
            return collection.GetEnumerator();
        }

        #endregion
    }
}
