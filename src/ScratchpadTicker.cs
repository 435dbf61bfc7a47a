/*
 * Holds one user's scratch pad as a ticker: its owner, a public flag and its text. A request is
 * built from the node id or title, plus an optional scratch value. LoadFromXml reads the returned
 * XML: it resets all fields through Clear, takes values from scratchtxt elements and then renders
 * HTML. GenerateContentFromProperties goes the other way and writes the current fields back into
 * the same XML shape as Content.
 */
using System;
using System.Net;
using System.Web;
using System.Xml;

namespace E2Explorer
{
    public class ScratchpadTicker : Ticker
    {
        #region Properties
        public string Text
        {
            get { return text; }
            set
            {
                // A null assignment is ignored and the earlier text is kept, so Text never becomes
                // null.
                if (value != null)
                    text = value;
            }
        }
        string text = string.Empty;
        //---------------------------------------------
        public bool IsPublic
        {
            get { return isPublic; }
            set
            {
                if (value != isPublic &&
                    DataFormatter.IsEqual(userName, Client.User.UserName))
                {
                }
                isPublic = value;
            }
        }
        bool isPublic = false;
        //---------------------------------------------
        public string UserName
        {
            get { return userName; }
        }
        string userName = string.Empty;
        //---------------------------------------------
        public string ParameterScratch
        {
            get { return parameterScratch; }
            set
            {
                if (value != null)
                    parameterScratch = value;
            }
        }
        string parameterScratch = string.Empty;
        #endregion
        #region Constructor
        public ScratchpadTicker(E2Client client, XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache)
            : base(client, tickerInterfaces, doLoadFromCache)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets the fields to their empty defaults and restores the default title. LoadFromXml
        /// calls this first, so a ParameterScratch set before a load is emptied as well and must be
        /// set again for the next request.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            userName = string.Empty;
            text = string.Empty;
            ParameterScratch = string.Empty;
            isPublic = false;
            Title = "Scratch Pad XML Ticker";
        }

        public override string GenerateContentFromProperties()
        {
            // The public flag is written as 1 or 0. For example, user "bob", public and text "a<b"
            // gives user="bob" public="1" with the text "a&lt;b".
            int isPublicInt = 0;
            if (IsPublic) isPublicInt = 1;
            Content = @"<?xml version=""1.0""?>
<scratchpad>
<scratchtxt user=""" + HttpUtility.HtmlAttributeEncode(UserName) + @""" public=""" + isPublicInt + @""">" +
HttpUtility.HtmlEncode(Text) + @"</scratchtxt>
</scratchpad>
";
            return Content;
        }

        /// <summary>
        /// Uses node_id when NodeId is positive and otherwise names the node by Title. The scratch
        /// value is URL-encoded and added only when non-empty, and each pair keeps its trailing
        /// ampersand.
        /// </summary>
        public override HttpStatusCode RequestFromServer()
        {
            string parameters = "?";
            if (NodeId>0)
                parameters += "node_id=" + NodeId + "&";
            else 
                parameters += "node=" + Title + "&";

            if (!string.IsNullOrEmpty(ParameterScratch))
                parameters += "scratch=" + HttpUtility.UrlEncode(ParameterScratch) + "&";

            return RequestFromServer(new Uri(Client.User.Server.ToString() + parameters));
        }

        public override bool LoadFromXml(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                return false;

            Clear();

            bool success = true;
            // If several scratchtxt elements appear, each one overwrites the fields set by the one
            // before, so the last one wins.
            foreach (XmlNode xmlChildNode in xmlDocument.DocumentElement.ChildNodes)
            {
                try
                {
                    if (DataFormatter.IsEqual(xmlChildNode.Name, "scratchtxt"))
                    {
                        // A missing user or public attribute makes the indexer return null and the
                        // Value access throw. The catch below logs it, marks the load as failed
                        // and moves on to the next child.
                        userName = xmlChildNode.Attributes["user"].Value;
                        isPublic = DataFormatter.ConvertToBoolean(xmlChildNode.Attributes["public"].Value);
                        text = HttpUtility.HtmlDecode(xmlChildNode.InnerText);
                    }
                    else
                        Client.LogError("Invalid xml tag found in ScratchpadTicker <" + xmlChildNode.Name + ">", NodeId, Title, new System.Xml.XmlException());
                }
                catch (Exception e)
                {
                    Client.LogError("", NodeId, Title, e);
                    success = false;
                }
            }
            // The time stamp and HTML output run even when some children failed, so the display
            // shows whatever was read.
            LastUpdate = DateTime.Now;
            OutputHtml();
            return success;
        }
        #endregion
    }
}
