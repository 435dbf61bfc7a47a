/*
 * A typed list of NewWriteUp entries kept in an ArrayList, filled from a ticker XML node and
 * rendered as an HTML nodelet list. LoadFromXml clears the list and builds one entry for each wu
 * child. GetHtml then walks the entries in order, linking each parent node, writeup and author,
 * and styles each author by the client's Friends and Foes lists. Entries are matched two ways:
 * Contains(item), IndexOf and the public Remove use Equals, while Contains(int) and the explicit
 * ICollection Remove match by WriteUp.NodeId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace E2Explorer
{
    public class NewWriteUpsCollection : ICollection<NewWriteUp>
    {
        /// <summary>
        /// Supplies the friend and foe lists used by GetHtml and the error log used by LoadFromXml,
        /// and is passed to each NewWriteUp it creates.
        /// </summary>
        private E2Client client;
        private ArrayList collection;

        public NewWriteUpsCollection(E2Client client)
        {
            this.client = client;
            collection = new ArrayList();
        }

        public NewWriteUp this[int index]
        {
            get { return (NewWriteUp)collection[index]; }
            set { collection[index] = value; }
        }

        public int Count
        {
            get { return collection.Count; }
        }

        public bool Contains(NewWriteUp item)
        {
            if (IndexOf(item) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// Matches by the writeup's node id rather than by Equals, so it finds an entry even when a
        /// different NewWriteUp object describes the same writeup.
        /// </summary>
        public bool Contains(int nodeId)
        {
            foreach (NewWriteUp writeUp in collection)
            {
                if (writeUp.WriteUp.NodeId == nodeId)
                    return true;
            }
            return false;
        }

        public int IndexOf(NewWriteUp item)
        {
            for (int j = 0; j < collection.Count; j++)
            {
                if (((NewWriteUp)collection[j]).Equals(item))
                    return j;
            }
            return -1;
        }

        public void Remove(NewWriteUp newWriteUp)
        {
            int index = IndexOf(newWriteUp);
            // A missing item is ignored and no error is reported.
            if (index >= 0) RemoveAt(index);
        }

        public void RemoveAt(Int32 index)
        {
            // Indexes at or past Count are ignored without raising an error.
            if (index < collection.Count) collection.RemoveAt(index);
        }

        public void Clear()
        {
            collection.Clear();
        }

        public String GetHtml()
        {
            StringBuilder b = new StringBuilder();
            // Counting starts at 1, so the first row is OddRow, the second EvenRow, and so on.
            int count = 0;

            // An empty collection yields an empty string with no list element.
            if (collection.Count > 0)
                b.Append("    <ul class=\"NodeletList\">\r\n");
            String itemCssClass;

            foreach (NewWriteUp newWriteUp in collection)
            {
                count++;
                if (count % 2 == 0)
                    itemCssClass = "EvenRow";
                else
                    itemCssClass = "OddRow";

                // The parent node's title is the main link. The writeup link in parentheses shows
                // the writeup type, with the writeup title as its tooltip. All text is
                // HTML-encoded.
                b.Append(
                    "      <li class=\"NodeletItem " + itemCssClass + "\">\r\n" +
                    "        <div class=\"NodeletItemNode\"><a class=\"HardLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + newWriteUp.Parent.NodeId + "\"" +
                    " title=\"" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Parent.Title) + "\">" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Parent.Title) + "</a> " +
                    "(<a class=\"PipeLink\" href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + newWriteUp.WriteUp.NodeId + "\" " +
                    "title=\"" + System.Web.HttpUtility.HtmlEncode(newWriteUp.WriteUp.Title) + "\">" + System.Web.HttpUtility.HtmlEncode(newWriteUp.WriteUpType) + "</a>)</div>\r\n");
                // Friends are checked first, so an author on both lists gets the Friend class.
                // Authors on neither list get the plain HardLink class.
                if (client.Configurations.Friends.Contains(newWriteUp.Author.Title))
                {
                    b.Append(
                        "        <div class=\"NodeletItemAuthor\">by <a class=\"Friend\" " +
                        "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + newWriteUp.Author.NodeId + "\" " +
                        "title=\"" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "\">" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "</a></div>\r\n");
                }
                else if (client.Configurations.Foes.Contains(newWriteUp.Author.Title))
                {
                    b.Append(
                        "        <div class=\"NodeletItemAuthor\">by <a class=\"Foe\" " +
                        "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + newWriteUp.Author.NodeId + "\" " +
                        "title=\"" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "\">" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "</a></div>\r\n");
                }
                else
                {
                    b.Append(
                        "        <div class=\"NodeletItemAuthor\">by <a class=\"HardLink\" " +
                        "href=\"" + E2Client.BlankDocumentHtmlPath + "?op=load&amp;node_id=" + newWriteUp.Author.NodeId + "\" " +
                        "title=\"" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "\">" + System.Web.HttpUtility.HtmlEncode(newWriteUp.Author.Title) + "</a></div>\r\n");
                }
                b.Append("      </li>\r\n");
            }

            if (collection.Count > 0)
                b.Append("    </ul>\r\n");

            return b.ToString();
        }

        public bool LoadFromXml(XmlNode xml)
        {
            if (xml == null) return false;
            // Clears first, so each load replaces the list instead of adding to it.
            Clear();

            try
            {
                NewWriteUp newWriteUp;
                foreach (XmlNode node in xml.ChildNodes)
                {
                    // Children other than wu are logged and skipped without failing the load.
                    if (DataFormatter.IsEqual(node.Name, "wu"))
                    {
                        newWriteUp = new NewWriteUp(client);
                        newWriteUp.LoadFromXml(node);
                        collection.Add(newWriteUp);
                    }
                    else
                        client.LogError("Invalid xml tag found in NewWriteupsTicker.newwriteups " +
                            "<" + node.Name + ">", 0, String.Empty, new XmlException());
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the load with false; entries added before the exception stay
                // in the list.
                client.LogError(String.Empty, 0, String.Empty, ex);
                return false;
            }

            return true;
        }

        #region ICollection<NewWriteUp> Members

        /// <summary>
        /// Because this is an explicit implementation, Add is reachable only through the
        /// ICollection interface. Items are appended without any duplicate check.
        /// </summary>
        void ICollection<NewWriteUp>.Add(NewWriteUp item)
        {
            collection.Add(item);
        }

        public void CopyTo(NewWriteUp[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            // Reports the underlying ArrayList's flag, which is false for the list created in the
            // constructor.
            get { return collection.IsReadOnly; }
        }

        /// <summary>
        /// Removes only the first entry whose WriteUp.NodeId matches. This can remove a different
        /// object than the public Remove, which matches by Equals.
        /// </summary>
        bool ICollection<NewWriteUp>.Remove(NewWriteUp item)
        {
            int count = 0;
            foreach (NewWriteUp newWriteUp in collection)
            {
                if (item.WriteUp.NodeId == newWriteUp.WriteUp.NodeId)
                {
                    collection.RemoveAt(count);
                    return true;
                }
                count++;
            }
            return false;
        }

        #endregion

        #region IEnumerable<NewWriteUp> Members

        /// <summary>
        /// Gives generic enumeration through ICollection&lt;NewWriteUp&gt; typed entries in list
        /// order.
        /// </summary>
        IEnumerator<NewWriteUp> IEnumerable<NewWriteUp>.GetEnumerator()
        {
            foreach (NewWriteUp newWriteUp in collection)
                yield return newWriteUp;
        }

        #endregion

        #region IEnumerable Members


        /// <summary>
        /// foreach over the class itself binds to this public non-generic enumerator, so items come
        /// back as object and the loop variable casts them.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        #endregion
    }
}
