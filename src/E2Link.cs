using System;
using System.Web;
using System.Xml;

namespace E2Explorer
{
    /// <summary>
    /// Class that represents a text: e2:<pre>[node|user id]</pre> type link, 
    /// ie [node|user id] or [node|node id]
    /// </summary>
    public class E2Link
    {
        private E2Client client;
        private int nodeId;
        private string title = string.Empty;
    
        /// <summary>
        ///  Instantiate an instance of this link with the default constructor
        /// </summary>
        /// <param name="client"> The client </param>
        public E2Link(E2Client client)
        {
            this.client = client;
        }

        /// <summary>
        /// Instantiate an instance of this link
        /// </summary>
        /// <param name="client"> The client </param>
        /// <param name="e2LinkNodeId"> The id of the node that this link points to (pay no attention to the parameter name)</param>
        /// <param name="e2LinkTitle"> The title of the node that this link points to </param>
        public E2Link(E2Client client, int e2LinkNodeId, string e2LinkTitle) : this(client)
        {
            // The title is assigned directly here, so a null title is stored, which the Title
            // setter would have refused.
            nodeId = e2LinkNodeId;
            title = e2LinkTitle;
        }

        /// <summary>
        /// The client that is being used
        /// </summary>
        protected E2Client Client
        {
            get { return client; }
        }

        /// <summary>
        /// The id of the node that this link points to 
        /// </summary>
        public int NodeId
        {
            get { return nodeId; }
            set { nodeId = value; }
        }

        /// <summary>
        /// The title of the node that this link points to
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                // A null value is ignored and the previous title kept, so Title is never null
                // after construction unless it was set through the constructor.
                if (value != null)
                    title = value;
            }
        }

        /// <summary>
        /// Clear out the information stored in this object
        /// </summary>
        public void Clear()
        {
            nodeId = 0;
            title = string.Empty;
        }

        /// <summary>
        /// Generate the xml for this object, based on the attributes and values stored in this instance.
        /// If this object has not been populated yet, the results are undefined.
        /// </summary>
        /// <returns> a string representing the xml for this object </returns>
        public string GenerateContentFromProperties()
        {
            // The title is HTML-encoded for the element text; the node id is an int and needs no
            // escaping. Example: id 42 with title "a&b" gives <e2link
            // node_id="42">a&amp;b</e2link>.
            return "\t\t<e2link node_id=\"" + nodeId + "\">" + System.Web.HttpUtility.HtmlEncode(title) + "</e2link>\r\n";
        }

        /// <summary>
        /// Determines whether an object is equal to this object
        /// </summary>
        /// <param name="obj"> The object to compare with this object </param>
        /// <returns> TRUE if and only if this E2Link object is the same as the specified object. </returns>
        public override bool Equals(object obj)
        {
            E2Link tmp = obj as E2Link;
            if (tmp != null)
            {
                // Titles are compared with DataFormatter.IsEqual here, while the typed overload
                // below uses ==, so the two overloads can disagree for the same pair.
                if (DataFormatter.IsEqual(Title, tmp.Title) && this.NodeId == tmp.NodeId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether this E2Link object is the same as the specified object.
        /// </summary>
        /// <param name="e2link"> The E2Link object with which to check for equality </param>
        /// <returns> TRUE if and only if the E2Link objects are the same </returns>
        public bool Equals(E2Link e2link)
        {
            if (e2link == null)
                return false;
            else if (e2link.NodeId == this.nodeId && e2link.Title == this.title)
                return true;
            else
                return false;
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <returns> An integer that represents this object's HashCode </returns>
        public override int GetHashCode()
        {
            // The node id alone: both Equals overloads require equal ids, while they compare the
            // titles differently, so links that are Equal always hash the same.
            return nodeId;
        }

        /// <summary>
        /// Load this e2link with information from the specified xml
        /// </summary>
        /// <param name="xml"> The e2link xml </param>
        /// <returns> TRUE if and only if the load was successful.  Data in this object will most likely be corrupt if the return value is FALSE </returns>
        public bool LoadFromXml(XmlNode xml)
        {
            if (xml == null)
                return false;

            try
            {
                // Only node_id is read; any other attribute is logged and skipped, and loading
                // goes on.
                foreach (XmlAttribute xa in xml.Attributes)
                {
                    if (DataFormatter.IsEqual(xa.Name, "node_id"))
                    {
                        try
                        {
                            // An unconvertible node_id is swallowed, and nodeId keeps its previous
                            // value.
                            nodeId = DataFormatter.ConvertToInt32(xa.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                        Client.LogError("Invalid xml attribute found in e2link (" + xa.Value + ")", NodeId, Title, new XmlException());
                }

                try
                {
                    // The title comes from the decoded inner text, which matches the encoding used
                    // when the XML is written.
                    title = xml.InnerText;
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                Client.LogError("", NodeId, Title, ex);
                // On failure the fields may be partly overwritten; Clear resets them before reuse.
                return false;
            }

            return true;
        }
    }
}
