/*
 * Main window of the program. It creates the client, runs the log-on dialog and shows every page
 * by writing a complete HTML file into the cache directory and pointing the embedded browser at
 * it. Links in those pages that use the myapp scheme are stopped in the Navigating event and
 * passed to HandleOp. HandleOp parses the link's query and dispatches on its op value, acting on
 * currentNode or on a writeup within it. Menus open owned tool windows, and the favorites menu is
 * rebuilt from the database after log-on and after each change. Ticker threads reach the window
 * through MainWindowInterface, which marshals each call to the window's thread.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace E2Explorer
{
    /// <summary>
    /// The main window: it creates the client, logs on, shows pages in its browser and carries out
    /// the ops that the pages link to as myapp:///blank.htm?op=NAME&amp;...
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        private E2Client client;
        /// <summary>
        /// The node the page now shows, which ops act on; null after log-on and on the Node Heaven
        /// page, so the ops that need it check it first.
        /// </summary>
        private Node currentNode;
        /// <summary>
        /// Set only while a "Findings:" page is shown, holding the title that was asked for, so the
        /// "open" op can create that node.
        /// </summary>
        private string findingsTitle;
        /// <summary>
        /// Appended as an id query value so each navigation to the same page.htm gets a different
        /// address.
        /// </summary>
        private int pageCounter;
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem menuFile;
        private System.Windows.Forms.ToolStripMenuItem menuLogOn;
        private System.Windows.Forms.ToolStripMenuItem menuExit;
        private System.Windows.Forms.ToolStripMenuItem menuTools;
        private System.Windows.Forms.ToolStripMenuItem menuChatterbox;
        private System.Windows.Forms.ToolStripMenuItem menuUserSearch;
        private System.Windows.Forms.ToolStripMenuItem menuTrackedNodes;
        private System.Windows.Forms.ToolStripMenuItem menuNodeHeaven;
        private System.Windows.Forms.ToolStripMenuItem menuSubmitVotes;
        private System.Windows.Forms.ToolStripMenuItem menuSubmitCools;
        private System.Windows.Forms.ToolStripMenuItem menuFavorites;
        private System.Windows.Forms.Panel panelTitle;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Button cmdGo;
        private System.Windows.Forms.Button cmdSearch;
        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormMain()
        {
            InitializeComponent();
            // The handle must exist before the client's threads marshal calls to this window.
            CreateHandle();
            // The client is handed the interface object that lets its threads call back into this
            // window.
            client = new E2Client(new MainWindowInterface(this));
        }

        internal E2Client Client
        {
            get { return client; }
        }

        private void formMain_Load(object sender, EventArgs e)
        {
            // If log-on is cancelled, the window closes during its own Load.
            if (!LogOn()) Close();
        }

        /// <summary>
        /// Shows FormLogOn until it answers OK, opening it again on Retry; false on Cancel.
        /// </summary>
        private bool LogOn()
        {
            // Each Retry shows a new FormLogOn, and each one is disposed after it has been shown.
            DialogResult result;
            do
            {
                using (FormLogOn logOn = new FormLogOn(client))
                    result = logOn.ShowDialog(this);
            } while (result == DialogResult.Retry);
            if (result != DialogResult.OK) return false;
            LoggedOn();
            return true;
        }

        internal void LoggedOn()
        {
            // Called only after a log-on answered OK. It sets the caption to the client name and
            // the user name, clears currentNode, shows an HTML-encoded welcome and rebuilds the
            // favorites menu.
            FileCreator.CreateRequiredFiles(client);
            Text = E2Client.ClientName + " - " + client.User.UserName;
            currentNode = null;
            ShowPage("<h1 class=\"NodeTitle\">Welcome, " + HttpUtility.HtmlEncode(client.User.UserName) + "</h1>\r\n");
            BuildFavoritesMenu();
        }

        #region Pages
        /// <summary>
        /// Writes the page to a file in the cache directory, beside the nodelet files and the
        /// script that refreshes them, and sends the browser there.
        /// </summary>
        private void ShowPage(string content)
        {
            // The page is built in a fixed order: head with the skin stylesheet at
            // SkinsDirectory/Skin/Skin.css, the four notification groups, the main content, then
            // the nodelets in the order listed below. Any ticker missing from client.Tickers is
            // left out.
            StringBuilder page = new StringBuilder();
            page.Append("<html>\r\n<head>\r\n<title>" + E2Client.ClientName + "</title>\r\n" +
                "<link rel=\"stylesheet\" href=\"file://" + client.SkinsDirectory.Replace("\\", "/") + client.Configurations.Skin + "/" + client.Configurations.Skin + ".css\" type=\"text/css\" />\r\n" +
                "<script type=\"text/javascript\" src=\"NodeletRefresher.js\"></script>\r\n</head>\r\n" +
                "<body onload=\"Initialize()\">\r\n<div id=\"PopupMessage\" style=\"display:none\"></div>\r\n<div class=\"Notifications\">\r\n" +
                client.ClientNotifications.GetHtml("Client") + client.SessionNotifications.GetHtml("Session") +
                client.UserSearchNotifications.GetHtml("Your Writeups") + client.TrackedNodesNotifications.GetHtml("Tracked Nodes") +
                "</div>\r\n<div class=\"MainContent\">\r\n" + content + "</div>\r\n<div class=\"Nodelets\">\r\n");
            foreach (Ticker.TickerType type in new Ticker.TickerType[] { Ticker.TickerType.Session, Ticker.TickerType.NewWriteUps,
                Ticker.TickerType.OtherUsers, Ticker.TickerType.Rooms, Ticker.TickerType.Chatterbox, Ticker.TickerType.MessageInbox,
                Ticker.TickerType.CoolNodes, Ticker.TickerType.EditorCools, Ticker.TickerType.Random })
            {
                if (client.Tickers[type] != null) page.Append(client.Tickers[type].GetHtml());
            }
            page.Append("<div class=\"Nodelet\" id=\"LogCalendar\"></div>\r\n</div>\r\n</body>\r\n</html>\r\n");
            string path = client.CacheDirectory + "page.htm";
            FileCreator.CreateFile(client, path, page.ToString(), false);
            pageCounter++;
            webBrowser.Navigate(new Uri("file:///" + path.Replace('\\', '/').TrimStart('/') + "?id=" + pageCounter));
        }

        private void ShowNode(Node node)
        {
            // A page titled "Findings:" keeps the title that was requested; any other page resets
            // it to null.
            findingsTitle = node.Title == "Findings:" ? node.RequestedTitle : null;
            currentNode = node;
            txtTitle.Text = node.RequestedTitle;
            ShowPage(node.GetHtml());
        }

        private void LoadNode(int nodeId, string title)
        {
            // Sends the id of the node now shown, or 0 if none. A positive nodeId is requested by
            // id, anything else by title. The loaded node is then turned into its typed Node
            // subclass before it is shown.
            int lastNodeId = currentNode == null ? 0 : currentNode.NodeId;
            Node node = NodeBase.CreateInstance(client);
            if (nodeId > 0) node.RequestFromServer(nodeId, lastNodeId);
            else node.RequestFromServer(title, lastNodeId);
            ShowNode(Node.CreateInstance(client, node));
        }

        private void cmdGo_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only title does nothing.
            if (txtTitle.Text.Trim().Length > 0) LoadNode(0, txtTitle.Text.Trim());
        }

        private void cmdSearch_Click(object sender, EventArgs e)
        {
            // The Search ticker must be a SearchInterfaceTicker. currentNode is not changed here,
            // so ops from the results page still see the node shown before.
            SearchInterfaceTicker search = (SearchInterfaceTicker)client.Tickers[Ticker.TickerType.Search];
            search.ParameterKeywords = txtTitle.Text.Trim();
            search.RequestFromServer();
            ShowPage(search.GetHtml());
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Links with any other scheme navigate as usual; myapp links never leave the window.
            if (e.Url.Scheme != "myapp") return;
            e.Cancel = true;
            HandleOp(e.Url);
        }
        #endregion

        #region Ops
        /// <summary>
        /// Parses the query as FormChatterbox does, with keys lower-cased and a leading "amp;"
        /// (from a literal &amp;amp; in the address) dropped, and carries out the op.
        /// </summary>
        internal void HandleOp(Uri url)
        {
            // Pairs without '=' or with an empty key are skipped, and repeated keys are joined
            // with commas: "?op=msg&amp;author=Bob%20X&a=1&a=2" gives op "msg", author "Bob X" and
            // a "1,2".
            StringDictionary sd = new StringDictionary();
            foreach (string pair in url.Query.TrimStart('?').Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i <= 0) continue;
                string key = pair.Substring(0, i).ToLower(E2Client.CultureInfo);
                if (key.StartsWith("amp;")) key = key.Substring(4);
                string value = HttpUtility.UrlDecode(pair.Substring(i + 1));
                if (sd.ContainsKey(key)) sd[key] += "," + value;
                else sd.Add(key, value);
            }
            // A link without an op does nothing.
            if (!sd.ContainsKey("op")) return;
            int nodeId = DataFormatter.ConvertToInt32(sd["node_id"]);
            // A writeup is looked up only when an E2Node is shown. The target is that writeup as a
            // node unless its id is the shown node's own, in which case it is the shown node.
            WriteUp writeUp = currentNode is E2Node ? ((E2Node)currentNode).GetWriteUpById(nodeId) : null;
            // A writeup's own button acts on that writeup alone, a node's on the node shown.
            Node target = writeUp != null && writeUp.NodeId != currentNode.NodeId ? writeUp.ConvertToNode() : currentNode;

            // The op is matched without regard to case, and an unknown op is ignored.
            switch (sd["op"].ToLower(E2Client.CultureInfo))
            {
                case "load":
                    if (nodeId > 0 || !string.IsNullOrEmpty(sd["title"])) LoadNode(nodeId, sd["title"]);
                    break;
                case "refresh":
                    // Ticker names go through GetTickerType, so an unknown name refreshes the
                    // chatterbox. The identifier is reset before the background request starts.
                    Ticker ticker = client.Tickers[GetTickerType(sd["ticker"])];
                    if (ticker != null)
                    {
                        ticker.ResetRequestIdentifier();
                        ticker.RequestInBackground();
                    }
                    break;
                case "msg":
                    // Cancelling or sending empty text sends nothing. With a "re" value the text
                    // goes as feedback on that item, otherwise as a private message.
                    string text = AskForText("/msg " + sd["author"], "Your message to " + sd["author"] + ":");
                    if (string.IsNullOrEmpty(text)) break;
                    if (string.IsNullOrEmpty(sd["re"])) UniversalMessageTicker.SendPrivateMsg(client, sd["author"], text);
                    else UniversalMessageTicker.SendFeedbackMsg(client, sd["author"], sd["re"], text);
                    break;
                case "friend":
                    // A value equal to "true" adds a friend; any other value, or none, adds a foe.
                    using (FormAddFriend friend = new FormAddFriend(client, sd["author"], DataFormatter.IsEqual(sd["value"], "true")))
                        friend.ShowDialog(this);
                    break;
                case "save":
                    // Saved as SavedDocumentsDirectory plus the title made into a valid file name
                    // plus ".xml".
                    if (target != null)
                        target.SaveToDisk(client.SavedDocumentsDirectory + DataFormatter.GetValidFileName(target.Title) + ".xml", true);
                    break;
                case "track":
                    if (target != null) target.Track();
                    break;
                case "softlink":
                    if (currentNode != null) ShowOwned(new FormSoftLinker(client, currentNode, nodeId));
                    break;
                case "bookmark":
                    // A writeup found by node_id bookmarks itself; otherwise the shown node is
                    // asked to bookmark that node_id.
                    if (writeUp != null) writeUp.Bookmark();
                    else if (currentNode != null) currentNode.Bookmark(nodeId);
                    break;
                case "favorite":
                    // The menu is rebuilt even when there was no target.
                    if (target != null) target.AddToFavorites(string.Empty);
                    BuildFavoritesMenu();
                    break;
                case "vote":
                    if (writeUp == null) break;
                    // With CacheVotesByDefault the vote is kept for later submission through
                    // FormVoteCacheSubmitter; otherwise it is sent at once.
                    if (client.Configurations.CacheVotesByDefault) writeUp.CacheVote(DataFormatter.ConvertToInt32(sd["vote"]), string.Empty);
                    else writeUp.Vote(DataFormatter.ConvertToInt32(sd["vote"]), string.Empty);
                    // The node is reloaded by id so the page shows the state after the vote; the
                    // cool op below does the same.
                    LoadNode(currentNode.NodeId, null);
                    break;
                case "cool":
                    if (writeUp == null) break;
                    writeUp.Cool();
                    LoadNode(currentNode.NodeId, null);
                    break;
                case "usevotes":
                    ShowOwned(new FormVoteCacheSubmitter(client));
                    break;
                case "usecools":
                    ShowOwned(new FormCoolCacheSubmitter(client));
                    break;
                // The Chatterbox ticker must be a UniversalMessageTicker, and the id names the
                // message to clear.
                case "clearmsg":
                    ((UniversalMessageTicker)client.Tickers[Ticker.TickerType.Chatterbox]).ClearMessage(DataFormatter.ConvertToInt32(sd["id"]));
                    break;
                case "delnot":
                    // The link does not say which group owns the notification, so the guid is
                    // removed from all four.
                    client.ClientNotifications.Remove(sd["guid"]);
                    client.SessionNotifications.Remove(sd["guid"]);
                    client.UserSearchNotifications.Remove(sd["guid"]);
                    client.TrackedNodesNotifications.Remove(sd["guid"]);
                    break;
                case "url":
                    // The address is handed to the shell; a failure is logged instead of being
                    // thrown out of the handler.
                    try { Process.Start(sd["url"]); }
                    catch (Exception ex) { client.LogError("Could not open " + sd["url"], 0, "", ex); }
                    break;
                case "nodestatistics":
                    // Only Yes chooses full participation; any other answer sets the choice to not
                    // participate.
                    if (client.DisplayYesNoDialog("Would you like to take part in the Node Statistics Project? The statistics of the nodes you read are then sent to it from time to time.", "Node Statistics Project") == DialogResult.Yes)
                        client.Configurations.NodeStatisticsParticipation = E2Client.NodeStatisticsParticipation.FullParticipation;
                    else
                        client.Configurations.NodeStatisticsParticipation = E2Client.NodeStatisticsParticipation.DoNotParticipate;
                    break;
                case "nodetracker":
                    ShowOwned(new FormUserSearch(client, client.User.UserName));
                    break;
                case "open":
                    Open();
                    break;
            }
        }

        private static Ticker.TickerType GetTickerType(string name)
        {
            // Names must match exactly, since HandleOp does not lower-case values. Any other name,
            // null included, falls to the chatterbox.
            switch (name)
            {
                case "coolnodes": return Ticker.TickerType.CoolNodes;
                case "edcools": return Ticker.TickerType.EditorCools;
                case "otherusers": return Ticker.TickerType.OtherUsers;
                case "session": return Ticker.TickerType.Session;
                case "messageinbox": return Ticker.TickerType.MessageInbox;
                default: return Ticker.TickerType.Chatterbox;
            }
        }

        /// <summary>
        /// A "Findings:" page creates the node it didn't find, a room is left, and a writeup or
        /// node opens in the writeup editor.
        /// </summary>
        private void Open()
        {
            // Checked in this order: a "Findings:" page creates an e2node with the requested title
            // and loads it by that title, a Room is left, and an E2Node opens in the writeup
            // editor. Anything else does nothing.
            if (findingsTitle != null)
            {
                NodeBase node = NodeBase.CreateInstance(client);
                node.NodeType = "e2node";
                node.Create(findingsTitle);
                LoadNode(0, findingsTitle);
            }
            else if (currentNode is Room)
            {
                // The server is told to change to room 0. The session ticker's current room and
                // the chatterbox's node parameter are then set to 0 to match, without waiting for
                // a refresh.
                Hashtable query = new Hashtable();
                query.Add("node_id", "0");
                query.Add("changeroom", "0");
                client.TellServer(client.User.Server, query);
                if (client.Tickers[Ticker.TickerType.Session] != null)
                    ((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.NodeId = 0;
                ((UniversalMessageTicker)client.Tickers[Ticker.TickerType.Chatterbox]).ParameterForNode = "0";
            }
            else if (currentNode is E2Node)
                ShowOwned(new FormWriteUpEditor(client, (E2Node)currentNode));
        }

        /// <summary>
        /// A small modal prompt; null when the user cancels.
        /// </summary>
        private string AskForText(string caption, string prompt)
        {
            // The dialog and its controls are disposed when it closes. OK with blank text returns
            // "", which callers treat as cancel through IsNullOrEmpty.
            using (Form form = new Form())
            {
                Label label = new Label();
                TextBox text = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();
                label.Text = prompt;
                label.SetBounds(10, 10, 370, 20);
                text.SetBounds(10, 35, 370, 20);
                text.Name = "txtText";
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(224, 65, 75, 23);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(305, 65, 75, 23);
                form.Text = caption;
                form.ClientSize = new Size(390, 98);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.Controls.AddRange(new Control[] { label, text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog(this) == DialogResult.OK ? text.Text.Trim() : null;
            }
        }
        #endregion

        #region Menus
        /// <summary>
        /// The folders are read from the database on each call, and the menu is emptied first, so
        /// items are never doubled.
        /// </summary>
        private void BuildFavoritesMenu()
        {
            menuFavorites.DropDownItems.Clear();
            foreach (FavoriteFolder folder in new Favorites(client).Folders)
            {
                ToolStripMenuItem folderItem = new ToolStripMenuItem(folder.Name);
                folderItem.Name = folder.Name;
                foreach (FavoriteNode node in folder.Nodes)
                {
                    ToolStripMenuItem nodeItem = new ToolStripMenuItem(node.Title);
                    nodeItem.Name = node.Title;
                    // Copied into locals declared inside the loop so each delegate keeps its own
                    // node's values rather than a variable shared across iterations.
                    int nodeId = node.NodeId;
                    string folderName = folder.Name;
                    // The database delete names the favorite as title and id, for example "Foo
                    // (42)".
                    string nodeName = node.Title + " (" + node.NodeId + ")";
                    nodeItem.DropDownItems.Add("Open", null, delegate { LoadNode(nodeId, null); });
                    nodeItem.DropDownItems.Add("Remove from Favorites", null, delegate
                    {
                        client.Database.DeleteFavorite(folderName, nodeName);
                        BuildFavoritesMenu();
                    });
                    folderItem.DropDownItems.Add(nodeItem);
                }
                // Copied for the same reason, so each folder's Remove Folder item deletes its own
                // folder.
                string name = folder.Name;
                folderItem.DropDownItems.Add(new ToolStripSeparator());
                folderItem.DropDownItems.Add("Remove Folder", null, delegate
                {
                    client.Database.DeleteFavoritesFolder(name);
                    BuildFavoritesMenu();
                });
                menuFavorites.DropDownItems.Add(folderItem);
            }
        }

        private void menuLogOn_Click(object sender, EventArgs e)
        {
            LogOn();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows a window owned by this one. Its handle is made before it is shown: under Mono a
        /// window shown without one runs its Load before it knows its own thread, and a loader
        /// thread started there then takes each of its Invoke calls for its own, for ever.
        /// </summary>
        private void ShowOwned(Form form)
        {
            // Reading Handle creates the window handle; the value itself is not used.
            IntPtr handle = form.Handle;
            form.Show(this);
        }

        private void menuChatterbox_Click(object sender, EventArgs e)
        {
            ShowOwned(new FormChatterbox(client));
        }

        private void menuUserSearch_Click(object sender, EventArgs e)
        {
            string userName = AskForText("User Search", "Search the writeups of user:");
            if (!string.IsNullOrEmpty(userName)) ShowOwned(new FormUserSearch(client, userName));
        }

        private void menuTrackedNodes_Click(object sender, EventArgs e)
        {
            ShowOwned(new FormTrackedNodes(client));
        }

        private void menuNodeHeaven_Click(object sender, EventArgs e)
        {
            // currentNode is cleared so node ops cannot act on the node shown before.
            if (client.Tickers[Ticker.TickerType.NodeHeaven] == null) return;
            currentNode = null;
            ShowPage(client.Tickers[Ticker.TickerType.NodeHeaven].GetHtml());
        }

        private void menuSubmitVotes_Click(object sender, EventArgs e)
        {
            ShowOwned(new FormVoteCacheSubmitter(client));
        }

        private void menuSubmitCools_Click(object sender, EventArgs e)
        {
            ShowOwned(new FormCoolCacheSubmitter(client));
        }

        private void formMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every ticker's auto refresher is stopped before the cache is disposed.
            foreach (Ticker.TickerType type in client.Tickers.GetKeys())
                client.Tickers[type].StopAutoRefresher();
            client.Cache.Dispose();
        }
        #endregion

        #region IUserInterface
        /// <summary>
        /// The program's interface: the main window's browser, message boxes, notifications and
        /// ops, each carried to the window's thread, since ticker threads call them.
        /// </summary>
        private class MainWindowInterface : UserInterface
        {
            /// <summary>
            /// Invoke blocks the calling thread until the window's thread has run the call. The
            /// notification call uses BeginInvoke, so its caller does not wait.
            /// </summary>
            private FormMain form;

            public MainWindowInterface(FormMain form)
            {
                this.form = form;
            }

            public override WebBrowser WebBrowser
            {
                get { return form.webBrowser; }
            }

            public override void DisplayErrorMessage(string message, string caption)
            {
                form.Invoke((MethodInvoker)delegate { MessageBox.Show(form, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error); });
            }

            public override DialogResult DisplayYesNoDialog(string message, string caption)
            {
                // Invoke returns object, so the answer of the message box is cast back to a
                // DialogResult.
                return (DialogResult)form.Invoke((Func<DialogResult>)delegate
                {
                    return MessageBox.Show(form, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                });
            }

            public override void Navigate(object url)
            {
                // Accepts a Uri or anything whose ToString is an absolute address. HandleOp does
                // not check the scheme, so any address with an op value is carried out.
                Uri uri = url as Uri ?? new Uri(url.ToString());
                form.Invoke((MethodInvoker)delegate { form.HandleOp(uri); });
            }

            public override void DisplayNotificationWindow(string message)
            {
                form.BeginInvoke((MethodInvoker)delegate { form.ShowNotification(message); });
            }
        }

        /// <summary>
        /// Shows the text in a small window that closes itself after the configured duration.
        /// </summary>
        private void ShowNotification(string message)
        {
            // The popup is owned by this window and closes itself when its timer first ticks.
            Form popup = new Form();
            Label label = new Label();
            Timer timer = new Timer();
            label.Dock = DockStyle.Fill;
            label.Text = message;
            popup.Controls.Add(label);
            popup.Text = E2Client.ClientName;
            popup.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            popup.ShowInTaskbar = false;
            popup.StartPosition = FormStartPosition.Manual;
            popup.Size = new Size(300, 110);
            // With a 300 by 110 size, this leaves 10 pixels between the popup and the window's
            // right and bottom edges.
            popup.Location = new Point(Right - 310, Bottom - 120);
            // The configured duration is in seconds, so 5 gives 5000 ms.
            timer.Interval = client.Configurations.NotificationDuration * 1000;
            // The timer is disposed on its first tick, so it fires only once.
            timer.Tick += delegate
            {
                timer.Dispose();
                popup.Close();
            };
            timer.Start();
            popup.Show(this);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuLogOn = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuChatterbox = new System.Windows.Forms.ToolStripMenuItem();
            this.menuUserSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTrackedNodes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuNodeHeaven = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSubmitVotes = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSubmitCools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFavorites = new System.Windows.Forms.ToolStripMenuItem();
            this.panelTitle = new System.Windows.Forms.Panel();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.cmdGo = new System.Windows.Forms.Button();
            this.cmdSearch = new System.Windows.Forms.Button();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.menuMain.SuspendLayout();
            this.panelTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.menuTools,
            this.menuFavorites});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(800, 24);
            this.menuMain.TabIndex = 0;
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuLogOn,
            this.menuExit});
            this.menuFile.Name = "menuFile";
            this.menuFile.Text = "&File";
            // 
            // menuLogOn
            // 
            this.menuLogOn.Name = "menuLogOn";
            this.menuLogOn.Text = "&Log On Again...";
            this.menuLogOn.Click += new System.EventHandler(this.menuLogOn_Click);
            // 
            // menuExit
            // 
            this.menuExit.Name = "menuExit";
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuTools
            // 
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuChatterbox,
            this.menuUserSearch,
            this.menuTrackedNodes,
            this.menuNodeHeaven,
            this.menuSubmitVotes,
            this.menuSubmitCools});
            this.menuTools.Name = "menuTools";
            this.menuTools.Text = "&Tools";
            // 
            // menuChatterbox
            // 
            this.menuChatterbox.Name = "menuChatterbox";
            this.menuChatterbox.Text = "&Chatterbox";
            this.menuChatterbox.Click += new System.EventHandler(this.menuChatterbox_Click);
            // 
            // menuUserSearch
            // 
            this.menuUserSearch.Name = "menuUserSearch";
            this.menuUserSearch.Text = "&User Search...";
            this.menuUserSearch.Click += new System.EventHandler(this.menuUserSearch_Click);
            // 
            // menuTrackedNodes
            // 
            this.menuTrackedNodes.Name = "menuTrackedNodes";
            this.menuTrackedNodes.Text = "&Tracked Nodes";
            this.menuTrackedNodes.Click += new System.EventHandler(this.menuTrackedNodes_Click);
            // 
            // menuNodeHeaven
            // 
            this.menuNodeHeaven.Name = "menuNodeHeaven";
            this.menuNodeHeaven.Text = "Node &Heaven";
            this.menuNodeHeaven.Click += new System.EventHandler(this.menuNodeHeaven_Click);
            // 
            // menuSubmitVotes
            // 
            this.menuSubmitVotes.Name = "menuSubmitVotes";
            this.menuSubmitVotes.Text = "Submit Saved &Votes...";
            this.menuSubmitVotes.Click += new System.EventHandler(this.menuSubmitVotes_Click);
            // 
            // menuSubmitCools
            // 
            this.menuSubmitCools.Name = "menuSubmitCools";
            this.menuSubmitCools.Text = "Submit Saved C&!s...";
            this.menuSubmitCools.Click += new System.EventHandler(this.menuSubmitCools_Click);
            // 
            // menuFavorites
            // 
            this.menuFavorites.Name = "menuFavorites";
            this.menuFavorites.Text = "F&avorites";
            // 
            // panelTitle
            // 
            this.panelTitle.Controls.Add(this.cmdSearch);
            this.panelTitle.Controls.Add(this.cmdGo);
            this.panelTitle.Controls.Add(this.txtTitle);
            this.panelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitle.Location = new System.Drawing.Point(0, 24);
            this.panelTitle.Name = "panelTitle";
            this.panelTitle.Size = new System.Drawing.Size(800, 30);
            this.panelTitle.TabIndex = 1;
            // 
            // txtTitle
            // 
            this.txtTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTitle.Location = new System.Drawing.Point(5, 5);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(628, 20);
            this.txtTitle.TabIndex = 0;
            // 
            // cmdGo
            // 
            this.cmdGo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdGo.Location = new System.Drawing.Point(639, 3);
            this.cmdGo.Name = "cmdGo";
            this.cmdGo.Size = new System.Drawing.Size(75, 23);
            this.cmdGo.TabIndex = 1;
            this.cmdGo.Text = "Go";
            this.cmdGo.UseVisualStyleBackColor = true;
            this.cmdGo.Click += new System.EventHandler(this.cmdGo_Click);
            // 
            // cmdSearch
            // 
            this.cmdSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSearch.Location = new System.Drawing.Point(720, 3);
            this.cmdSearch.Name = "cmdSearch";
            this.cmdSearch.Size = new System.Drawing.Size(75, 23);
            this.cmdSearch.TabIndex = 2;
            this.cmdSearch.Text = "Search";
            this.cmdSearch.UseVisualStyleBackColor = true;
            this.cmdSearch.Click += new System.EventHandler(this.cmdSearch_Click);
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 54);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(800, 546);
            this.webBrowser.TabIndex = 2;
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            // 
            // FormMain
            // 
            this.AcceptButton = this.cmdGo;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.panelTitle);
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "E2 Explorer";
            this.Load += new System.EventHandler(this.formMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formMain_FormClosing);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.panelTitle.ResumeLayout(false);
            this.panelTitle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
