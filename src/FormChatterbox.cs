/*
 * Runs a chat window that mirrors tickers held by the client into a web view, a room drop-down
 * list and a grid of other users. On load it waits until four tickers exist. It then starts a
 * low-priority background loop that, every ten seconds, writes the chatterbox or inbox page to the
 * working directory and refreshes messages, users and rooms. Each of those three redraws only when
 * a fingerprint built from node or message ids changes. Control updates from that loop go through
 * helpers that re-invoke themselves on the UI thread. Links clicked in the page are cancelled and
 * turned into ops, and setting a flag on close ends the loop.
 */
namespace E2Explorer
{
    using System;
    using System.Text;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Web;

    public class FormChatterbox : Form
    {
        E2Client client;
        /// <summary>
        /// Fingerprint of the last message set shown. It starts at 1, so the first pass differs
        /// even when no messages exist (the computed value is 0) and the page is loaded once.
        /// </summary>
        private ulong previousMessageIdentifier = 1;
        /// <summary>
        /// Same start-at-1 rule as the message fingerprint, so the first pass always fills the
        /// grid.
        /// </summary>
        private ulong prevOtherUsersIdentifier = 1;
        /// <summary>
        /// Same start-at-1 rule, so the first pass always fills the room list.
        /// </summary>
        private ulong previousRoomsIdentifier = 1;
        /// <summary>
        /// Set when the form closes and read by the refresh loop only between sleeps, so up to one
        /// more pass can run after closing.
        /// </summary>
        private bool isAborted;
        UniversalMessageTicker messageInbox;
        UniversalMessageTicker chatterbox;
        OtherUsersTicker otherUsers;
        AvailableRoomsTicker rooms;
        /// <summary>
        /// Cell under the last right-click in the grid. Every user-menu handler acts on its row and
        /// does nothing while it is null.
        /// </summary>
        private DataGridViewCell clickedCell = null;

        private TextBox txtMessage;
        private Button cmdTalk;
        private SplitContainer splitContainer1;
        private WebBrowser webMessages;
        private CheckBox chkMessageInbox;
        private CheckBox chkChatterbox;
        private ComboBox lstRooms;
        private DataGridView gridOtherUsers;
        private ContextMenuStrip menuOtherUsers;
        private ToolStripMenuItem menuItem_Heading;
        private ToolStripMenuItem menuItem_Msg;
        private ToolStripMenuItem menuItem_HomeNode;
        private ToolStripMenuItem menuItem_Friend;
        private ToolStripMenuItem menuItem_Foe;
        private ToolStripMenuItem joinInEnterRoomToolStripMenuItem;
        private ContextMenuStrip contextMenuChatterboxCommands;
        private ToolTip toolTip;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each delegate matches one marshalling helper below, so that helper can pass itself to
        /// Invoke and run again on the UI thread.
        /// </summary>
        private delegate void GridOtherUsers_AutoResize_Callback();
        private delegate void GridOtherUsers_Rows_Add_Callback(string[] row);
        private delegate void GridOtherUsers_Rows_Clear_Callback();
        private delegate int LstRooms_GetSelectedIndex_Callback();
        private delegate string LstRooms_GetText_Callback();
        private delegate void LstRooms_Items_Add_Callback(string listItem);
        private delegate void LstRooms_Items_Clear_Callback();
        private delegate void LstRooms_SelectedIndex_Callback(int selectedIndex);
        private delegate void WebMessages_Navigate_Callback(string url);

        /// <summary>
        /// The five columns set here are read by index elsewhere. Rows from DoOtherUsersRefresh
        /// follow this order, and the menu handlers read 0 for the user, 2 for the room and 4 for
        /// the node id.
        /// </summary>
        public FormChatterbox(E2Client client)
        {
            InitializeComponent();
            this.client = client;

            webMessages.AllowNavigation = true;
            webMessages.Navigating += new WebBrowserNavigatingEventHandler(webMessagesNavigating);

            gridOtherUsers.ColumnCount = 5;
            gridOtherUsers.ColumnHeadersVisible = true;

            DataGridViewCellStyle columnHeaderStyle = new DataGridViewCellStyle();
            columnHeaderStyle.BackColor = Color.Gray;
            gridOtherUsers.ColumnHeadersDefaultCellStyle = columnHeaderStyle;

            gridOtherUsers.Columns[0].Name = "User";
            gridOtherUsers.Columns[1].Name = "Member";
            gridOtherUsers.Columns[2].Name = "Room";
            gridOtherUsers.Columns[3].Name = "Experience";
            gridOtherUsers.Columns[4].Name = "Node ID";
        }

        /// <summary>
        /// The two generated pages load normally, and any other target is cancelled and its query
        /// becomes a dictionary. Example: "...?op=reply&amp;user=Some%20One" gives op=reply and
        /// user=some%20one, because the whole URL is lowercased first.
        /// </summary>
        private void webMessagesNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.AbsolutePath.IndexOf("chatterbox.htm") < 0 && e.Url.AbsolutePath.IndexOf("messageinbox.htm") < 0)
            {
                e.Cancel = true;
                // After lowercasing, an encoded question mark "%3f" becomes "?", so it still opens
                // the query that Uri.Query returns.
                Uri u = new Uri(e.Url.ToString().ToLower(E2Client.CultureInfo).Replace("%3f", "?"));
                string qs = u.Query;
                // Query returns a leading "?", which is dropped so the first name is clean. A
                // leading "&" is dropped too.
                if (qs.Length > 0)
                    if (qs[0] == '?' || qs[0] == '&')
                        qs = qs.Substring(1);
                string[] split = qs.Split('&');
                StringDictionary sd = new StringDictionary();
                StringBuilder joinBuilder = new StringBuilder();
                foreach (string s in split)
                {
                    // A piece with exactly one "=" is stored directly. A repeated name joins its
                    // values with commas, so "a=1&a=2" gives a = "1,2". Pieces with no "=" are
                    // dropped.
                    string[] nvp = s.Split('=');
                    if (nvp.Length == 2)
                        if (sd.ContainsKey(nvp[0]))
                            sd[nvp[0]] += "," + nvp[1];
                        else
                            sd.Add(nvp[0], nvp[1]);
                    else if (nvp.Length > 2)
                    {
                        // A value that itself contains "=" is rebuilt. For "x=a=b", the parts "a"
                        // and "b" are rejoined as "a=b" under key x.
                        joinBuilder.Length = 0;
                        for (int i = 1; i < nvp.Length; i++)
                        {
                            if (i > 1)
                                joinBuilder.Append("=");
                            joinBuilder.Append(nvp[i]);
                        }
                        if (sd.ContainsKey(nvp[0]))
                            sd[nvp[0]] += "," + joinBuilder.ToString();
                        else
                            sd.Add(nvp[0], joinBuilder.ToString());
                    }
                }

                HandleOp(sd, e.Url);
            }
        }

        /// <summary>
        /// Without an "op" key the click does nothing beyond the cancel already applied.
        /// </summary>
        private void HandleOp(StringDictionary sd, Uri url)
        {
            if(sd.ContainsKey("op"))
            {
                string op = sd["op"];
                switch(op)
                {
                    case "reply":
                        // The user value is URL-decoded and spaces become underscores. For example
                        // "some%20one" becomes "/msg some_one ", ready for the message text.
                        txtMessage.Text = "/msg " + HttpUtility.UrlDecode(sd["user"]).Replace(" ", "_") + " ";
                        try
                        {
                            // This puts the caret after the trailing space, where the message
                            // goes. An out-of-range position is ignored rather than raised.
                            txtMessage.Select(txtMessage.Text.Length, 0);
                        }
                        catch (ArgumentOutOfRangeException)
                        { }
                        break;
                    default:
                        // Every op other than reply passes the original, un-lowercased Url on to
                        // the main interface.
                        MainNavigate(url);
                        break;
                }
            }
        }

        /// <summary>
        /// Navigate runs on its own background thread, so the navigating handler returns at once
        /// and the thread does not keep the process alive.
        /// </summary>
        private void MainNavigate(Uri url)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(client.UserInterface.Navigate));
            thread.IsBackground = true;
            thread.Start(url);
        }

        private void formChatterbox_Load(object sender, EventArgs e)
        {
            gridOtherUsers.ContextMenuStrip = menuOtherUsers;

            isAborted = false;
            // Blocks the UI thread, polling every 100 ms, until all four tickers are registered.
            // The casts below and every refresh method depend on them being present.
            while (client.Tickers[Ticker.TickerType.Chatterbox] == null ||
                client.Tickers[Ticker.TickerType.MessageInbox] == null ||
                client.Tickers[Ticker.TickerType.OtherUsers] == null ||
                client.Tickers[Ticker.TickerType.Rooms] == null)
            {
                System.Threading.Thread.Sleep(100);
            }

            chatterbox = (UniversalMessageTicker)client.Tickers[Ticker.TickerType.Chatterbox];
            messageInbox = (UniversalMessageTicker)client.Tickers[Ticker.TickerType.MessageInbox];
            otherUsers = (OtherUsersTicker)client.Tickers[Ticker.TickerType.OtherUsers];
            rooms = (AvailableRoomsTicker)client.Tickers[Ticker.TickerType.Rooms];

            // One menu item is added per supported command, and each uses InsertCommand to put its
            // text in front of the message.
            foreach (string s in UniversalMessageTicker.GetSupportedCommands())
            {
                ToolStripMenuItem smi = new ToolStripMenuItem(s);
                smi.Click += new EventHandler(InsertCommand);
                contextMenuChatterboxCommands.Items.Add(smi);
            }
            txtMessage.ContextMenuStrip = contextMenuChatterboxCommands;

            // The refresh thread starts only after the ticker fields are set, because every
            // refresh method reads them.
            System.Threading.Thread thrRefresh = new System.Threading.Thread(new System.Threading.ThreadStart(Refresher));
            thrRefresh.IsBackground = true;
            thrRefresh.Priority = System.Threading.ThreadPriority.BelowNormal;
            thrRefresh.Start();
        }

        /// <summary>
        /// Puts the chosen command before any text already typed. Item "/msg" with text "hi" gives
        /// "/msg hi".
        /// </summary>
        private void InsertCommand(object sender, EventArgs e)
        {
            ToolStripMenuItem smi = (ToolStripMenuItem)sender;
            txtMessage.Text = smi.Text + " " + txtMessage.Text;
        }

        /// <summary>
        /// The page file is written before DoMessagesRefresh, so a navigation in the same pass
        /// loads current content. A full ten-second sleep follows every pass.
        /// </summary>
        private void Refresher()
        {
            while (!isAborted)
            {
                OutputHtml();
                DoRefresh();
                System.Threading.Thread.Sleep(10000);
            }
        }

        // used to output static versions of the chatterbox and message inbox.
        private void OutputHtml()
        {
            // The inbox page is written only while its toggle is checked. Otherwise the chatterbox
            // page is written, or a placeholder while the chatterbox ticker is null. Each page
            // links the skin stylesheet at ../skins/<skin>/<skin>.css and ends with the "jump"
            // anchor that the chatterbox URL's #jump fragment scrolls to.
            if (chkMessageInbox.Checked && messageInbox != null)
            {
                FileCreator.CreateFile(client, client.WorkingDirectory + "messageinbox.htm", "<html><head><link rel=\"stylesheet\" href=\"../skins/" + client.Configurations.Skin + "/" + client.Configurations.Skin + ".css\" type=\"text/css\" /></head><body class=\"ChatterboxClient\">" + messageInbox.GetHtml(int.MaxValue) + "<a id=\"jump\" class=\"clear\">&nbsp;</a></body></html>", false);
            }
            else if (chatterbox != null)
            {
                FileCreator.CreateFile(client, client.WorkingDirectory + "chatterbox.htm", "<html><head><link rel=\"stylesheet\" href=\"../skins/" + client.Configurations.Skin + "/" + client.Configurations.Skin + ".css\" type=\"text/css\" /></head><body class=\"ChatterboxClient\">" + chatterbox.GetHtml(int.MaxValue) + "<a id=\"jump\" class=\"clear\">&nbsp;</a></body></html>", false);
            }
            else
            {
                FileCreator.CreateFile(client, client.WorkingDirectory + "chatterbox.htm", "<html><head><link rel=\"stylesheet\" href=\"../skins/" + client.Configurations.Skin + "/" + client.Configurations.Skin + ".css\" type=\"text/css\" /></head><body class=\"ChatterboxClient\"><p>Please wait for the chatterbox to load...</p><a id=\"jump\" class=\"clear\">&nbsp;</a></body></html>", false);
            }
        }

        // used to refresh the data in the separate pieces (other users, rooms, messages)
        private void DoRefresh()
        {
            // Messages are refreshed first, then users, then rooms. Each step compares against its
            // own stored fingerprint.
            DoMessagesRefresh();
            DoOtherUsersRefresh();
            DoRoomsRefresh();

            // reset the identifiers of the chatterbox, message inbox, and other users every once in awhile
            // just in case it ever gets out of whack (especially important if clients change from computer to computer)
            if (chatterbox.RefreshInterval > 60)
                chatterbox.ResetRequestIdentifier();
            if (messageInbox.RefreshInterval > 300)
                messageInbox.ResetRequestIdentifier();
            if (otherUsers.RefreshInterval > 300)
                otherUsers.ResetRequestIdentifier();
            if (rooms.RefreshInterval > 300)
                rooms.ResetRequestIdentifier();
        }

        private void DoRoomsRefresh()
        {
            if (rooms != null)
            {
                // Stays -1 when nothing is selected or the text has no "(", so no room then
                // matches by this id.
                int index = -1;

                int selectedIndex = LstRooms_GetSelectedIndex();
                if (selectedIndex >= 0)
                {
                    int j = LstRooms_GetText().LastIndexOf("(");
                    if (j >= 0)
                    {
                        // Takes the number between the last "(" and the final character. "Lobby
                        // (42)" gives j = 6 and Substring(7, 2) = "42". Each LstRooms_GetText call
                        // is a separate UI-thread read.
                        index = DataFormatter.ConvertToInt32(LstRooms_GetText().Substring(j + 1, LstRooms_GetText().Length - j - 2));
                        // Entries starting with "outside (" are mapped to id 0. That matches the
                        // "Outside" label given to the "go outside" room below.
                        if (LstRooms_GetText().IndexOf("outside (", StringComparison.OrdinalIgnoreCase) == 0)
                            index = 0;
                    }
                }

                ulong currentRoomsIdentifier = 0;
                foreach (E2Link l in rooms.Rooms)
                {
                    // The room fingerprint is the sum of all room node ids, so the list is rebuilt
                    // only when that sum changes.
                    currentRoomsIdentifier += (ulong)l.NodeId;
                }

                if (currentRoomsIdentifier != previousRoomsIdentifier)
                {
                    // Rebuilding clears the selection, so one is set again below. Setting it
                    // raises lstRooms_SelectedIndexChanged on the UI thread, which contacts the
                    // server for that room.
                    LstRooms_Items_Clear();
                    int i = 0;
                    foreach (E2Link l in rooms.Rooms)
                    {
                        LstRooms_Items_Add(l.Title.Replace("go outside", "Outside") + " (" + l.NodeId + ")");
                        // An entry is selected when it matches the previously selected id, the
                        // session's current room id, or an "outside" current room against "go
                        // outside". When several entries match, the last one wins because each
                        // match sets the index again.
                        if (l.NodeId == index || ((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.NodeId == l.NodeId || (String.Compare(((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.Title, "outside", true, E2Client.CultureInfo) == 0 && String.Compare(l.Title, "go outside", true, E2Client.CultureInfo) == 0))
                            LstRooms_SelectedIndex(i);
                        i++;
                    }
                }

                previousRoomsIdentifier = currentRoomsIdentifier;
            }
        }


        /// <summary>
        /// refresh the list of other users
        /// </summary>
        private void DoOtherUsersRefresh()
        {
            // get the current connected users
            if (otherUsers != null)
            {
                ulong currentOtherUsersIdentifier = 0;
                foreach (OtherUser ou in otherUsers.OtherUsers)
                {
                    // The user fingerprint adds each user's id and room id, so the sum changes
                    // when a listed user moves to another room.
                    currentOtherUsersIdentifier += (ulong)ou.User.NodeId + (ulong)ou.Room.NodeId;
                }

                // if the identifier has changed, then the other users list has been updated so its worth processing to update the grid
                if (currentOtherUsersIdentifier != prevOtherUsersIdentifier)
                {
                    GridOtherUsers_Rows_Clear();
                    StringBuilder levelOut = new StringBuilder();

                    foreach (OtherUser ou in otherUsers.OtherUsers)
                    {
                        levelOut.Length = 0;
                        // Flags become symbol characters joined in a fixed order. An editor who is
                        // also a god shows "@$".
                        if (ou.IsE2God) levelOut.Append("@");
                        if (ou.IsContentEditor) levelOut.Append("$");
                        if (ou.IsEdevite) levelOut.Append("%");
                        if (ou.IsBorged) levelOut.Append("Ø");
                        string[] row = new String[] { ou.User.Title, levelOut.ToString(), ou.Room.Title, ou.Experience.ToString(E2Client.CultureInfo), ou.User.NodeId.ToString(E2Client.CultureInfo) };
                        GridOtherUsers_Rows_Add(row);
                    }
                    // Sizing is done once after all rows are added, not once per row.
                    GridOtherUsers_AutoResize();
                }
                prevOtherUsersIdentifier = currentOtherUsersIdentifier;
            }
        }

        /// <summary>
        /// Refresh the current set of messages
        /// </summary>
        private void DoMessagesRefresh()
        {
            ulong currentMessageIdentifier = 0;
            // This default is kept when the selected ticker is null, but it is navigated to only
            // if the fingerprint differs.
            string src = client.WorkingDirectory + "chatterbox.htm?id=" + previousMessageIdentifier + "#jump";
            if (chkChatterbox.Checked)
            {
                if (chatterbox != null)
                {
                    src = client.WorkingDirectory + "chatterbox.htm?id=" + previousMessageIdentifier + "#jump";
                    if (chatterbox.Messages.Count > 0)
                        currentMessageIdentifier = (ulong)chatterbox.Messages[chatterbox.Messages.Count - 1].MessageId;
                }
            }
            else
            {
                if (messageInbox != null)
                {
                    // The inbox URL has no #jump, so the inbox page opens at its top. Its
                    // fingerprint is the sum of all message ids, so a deletion changes it as well
                    // as an arrival.
                    src = client.WorkingDirectory + "messageinbox.htm?id=" + previousMessageIdentifier;
                    currentMessageIdentifier = 0;
                    foreach (Message m in messageInbox.Messages)
                    {
                        currentMessageIdentifier += (ulong)m.MessageId;
                    }
                }
            }

            if (previousMessageIdentifier != currentMessageIdentifier)
            {
                src = "file:///" + src.Replace("\\", "/");
                WebMessages_Navigate(src);
            }
            // The id query carries the fingerprint from the previous pass, so consecutive reload
            // URLs differ. This method runs on both the UI thread and the refresh thread.
            previousMessageIdentifier = currentMessageIdentifier;
        }

        private void formChatterbox_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only ends the refresh loop. The loop thread is a background thread and is not waited
            // for.
            isAborted = true;
        }

        /// <summary>
        /// The two toggles act as an exclusive pair. Checking one unchecks the other, which fires
        /// the other's handler with nothing left to do. Unchecking the last checked one re-checks
        /// the other, so one view is always selected. The designer sets this box checked before
        /// attaching the handler, so no request runs at construction.
        /// </summary>
        private void chkChatterbox_CheckedChanged(object sender, EventArgs e)
        {
            if (chkChatterbox.Checked)
            {
                chkMessageInbox.Checked = false;
                chatterbox.RequestInBackground();
                DoMessagesRefresh();
                chkChatterbox.BackColor = Color.FromKnownColor(KnownColor.ButtonHighlight);
                chkMessageInbox.BackColor = Color.FromKnownColor(KnownColor.ButtonFace);
            }
            if (!chkMessageInbox.Checked && !chkChatterbox.Checked)
            {
                chkMessageInbox.Checked = true;
            }
        }

        /// <summary>
        /// Mirrors chkChatterbox_CheckedChanged: clicking the checked inbox button off re-checks
        /// the chatterbox, and its handler then unchecks the inbox and requests the chatterbox.
        /// </summary>
        private void chkMessageInbox_CheckedChanged(object sender, EventArgs e)
        {
            if (chkMessageInbox.Checked)
            {
                chkChatterbox.Checked = false;
                messageInbox.RequestInBackground();
                DoMessagesRefresh();
                chkMessageInbox.BackColor = Color.FromKnownColor(KnownColor.ButtonHighlight);
                chkChatterbox.BackColor = Color.FromKnownColor(KnownColor.ButtonFace);
            }
            if (!chkMessageInbox.Checked && !chkChatterbox.Checked)
            {
                chkChatterbox.Checked = true;
            }
        }

        /// <summary>
        /// Each marshalling helper checks InvokeRequired and, from the refresh thread, calls itself
        /// through Invoke. The caller waits until the UI thread has finished the update.
        /// </summary>
        private void GridOtherUsers_Rows_Add(string[] row)
        {
            if (this.gridOtherUsers.InvokeRequired)
            {
                GridOtherUsers_Rows_Add_Callback d = new GridOtherUsers_Rows_Add_Callback(GridOtherUsers_Rows_Add);
                this.Invoke(d, new object[] { row });
            }
            else
            {
                gridOtherUsers.Rows.Add(row);
            }
        }

        private void GridOtherUsers_Rows_Clear()
        {
            if (this.gridOtherUsers.InvokeRequired)
            {
                GridOtherUsers_Rows_Clear_Callback d = new GridOtherUsers_Rows_Clear_Callback(GridOtherUsers_Rows_Clear);
                this.Invoke(d, null);
            }
            else
            {
                gridOtherUsers.Rows.Clear();
                // The cell right-clicked before is gone with its row.
                clickedCell = null;
            }
        }

        private void GridOtherUsers_AutoResize()
        {
            if (this.gridOtherUsers.InvokeRequired)
            {
                GridOtherUsers_AutoResize_Callback d = new GridOtherUsers_AutoResize_Callback(GridOtherUsers_AutoResize);
                this.Invoke(d, null);
            }
            else
            {
                gridOtherUsers.AutoResizeRows();
                gridOtherUsers.AutoResizeColumns();
            }
        }

        private void LstRooms_Items_Clear()
        {
            if (this.lstRooms.InvokeRequired)
            {
                LstRooms_Items_Clear_Callback d = new LstRooms_Items_Clear_Callback(LstRooms_Items_Clear);
                this.Invoke(d, null);
            }
            else
            {
                lstRooms.Items.Clear();
            }
        }

        private void LstRooms_Items_Add(string listItem)
        {
            if (this.lstRooms.InvokeRequired)
            {
                LstRooms_Items_Add_Callback d = new LstRooms_Items_Add_Callback(LstRooms_Items_Add);
                this.Invoke(d, new object[] { listItem });
            }
            else
            {
                lstRooms.Items.Add(listItem);
            }
        }

        private void LstRooms_SelectedIndex(int selectedIndex)
        {
            if (this.lstRooms.InvokeRequired)
            {
                LstRooms_SelectedIndex_Callback d = new LstRooms_SelectedIndex_Callback(LstRooms_SelectedIndex);
                this.Invoke(d, new object[] { selectedIndex });
            }
            else
            {
                lstRooms.SelectedIndex = selectedIndex;
            }
        }

        private void WebMessages_Navigate(string url)
        {
            if (this.webMessages.InvokeRequired)
            {
                WebMessages_Navigate_Callback d = new WebMessages_Navigate_Callback(WebMessages_Navigate);
                this.Invoke(d, new object[] { url });
            }
            else
            {
                webMessages.Navigate(url);
            }
        }

        /// <summary>
        /// Any failure is logged and returns "". For an empty string LastIndexOf gives -1, so
        /// DoRoomsRefresh keeps index at -1.
        /// </summary>
        private string LstRooms_GetText()
        {
            try
            {
                if (this.lstRooms.InvokeRequired)
                {
                    LstRooms_GetText_Callback d = new LstRooms_GetText_Callback(LstRooms_GetText);
                    return (string)this.Invoke(d, null);
                }
                else
                {
                    return lstRooms.Text;
                }
            }
            catch(Exception ex)
            {
                client.LogError("", 0, "", ex);
                return "";
            }
        }

        /// <summary>
        /// A failure returns 0, which DoRoomsRefresh treats as a selected item and goes on to read
        /// its text.
        /// </summary>
        private int LstRooms_GetSelectedIndex()
        {
            try
            {
                if (this.lstRooms.InvokeRequired)
                {
                    LstRooms_GetSelectedIndex_Callback d = new LstRooms_GetSelectedIndex_Callback(LstRooms_GetSelectedIndex);
                    return (int)this.Invoke(d, null);
                }
                else
                {
                    return lstRooms.SelectedIndex;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Blank or whitespace-only text sends nothing, but the box is still cleared and messages
        /// are refreshed.
        /// </summary>
        private void cmdTalk_Click(object sender, EventArgs e)
        {
            if (txtMessage.Text.Trim().Length > 0)
            {
                this.Cursor = Cursors.WaitCursor;
                // The command check uses the untrimmed first character. Text with a leading space,
                // such as " /msg", goes to the plain-send branch without the check.
                if (txtMessage.Text[0] == '/')
                {
                    string[] args = txtMessage.Text.Split(new char[]{' '});
                    // The first space-separated word is looked up. "/mgs bob hi" gives "/mgs",
                    // which is not listed, so a Yes/No prompt appears. No returns early and leaves
                    // the text for editing.
                    if (!UniversalMessageTicker.GetSupportedCommands().Contains(args[0]))
                    {
                        DialogResult dr = MessageBox.Show(this, "\"" + args[0] + "\" is not a known chatterbox command.  Do you still want to send your message?" + "\n\n" + "Click \"Yes\" to send your message." + "\n" + "Click \"No\" to fix your message.", "Typo alert", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (dr == DialogResult.No)
                        {
                            this.Cursor = Cursors.Default;
                            return;
                        }
                    }
                    this.Cursor = Cursors.WaitCursor;
                    UniversalMessageTicker.SendMsg(client, txtMessage.Text.Trim());
                    this.Cursor = Cursors.Default;
                }
                else
                {
                    this.Cursor = Cursors.WaitCursor;
                    UniversalMessageTicker.SendMsg(client, txtMessage.Text.Trim());
                    this.Cursor = Cursors.Default;
                }
                this.Cursor = Cursors.Default;
            }
            // After sending, the box is cleared. The chatterbox is re-requested only while it is
            // shown, and the page is refreshed.
            txtMessage.Text = String.Empty;
            if(chkChatterbox.Checked)
                chatterbox.RequestInBackground();
            DoMessagesRefresh();
        }

        private void lstRooms_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            // The session's room before the change, used to return an entry on refusal and to skip
            // a request when the room is unchanged.
            int cur = ((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.NodeId;
            int i = lstRooms.Text.LastIndexOf("(");
            // Parses the id from the entry's trailing "(id)" the same way DoRoomsRefresh does.
            // "Lobby (42)" gives 42.
            int newRoom = DataFormatter.ConvertToInt32(lstRooms.Text.Substring(i + 1, lstRooms.Text.Length - i - 2));

            // check to see if we're angling for an alpha room or another room we have no access for.
            Node n = NodeBase.CreateInstance(client);
            n.NodeId = newRoom;
            // The node is fetched from the server and then recreated as its specific type, so the
            // "as Room" test below can succeed.
            n.RequestFromServer();
            n = Node.CreateInstance(client, n);
            Room r = n as Room;
            if (r != null)
            {
                if (!r.CanEnter)
                {
                    int counter = 0;
                    MessageBox.Show(this, "You are not allowed in this room.\n\nYou are being sent back to where you came from.", "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Re-selects the entry holding the previous room id. That raises this handler
                    // again for the old room.
                    foreach (string s in lstRooms.Items)
                    {
                        if (s.IndexOf("(" + cur + ")") >= 0)
                        {
                            lstRooms.SelectedIndex = counter;
                            break;
                        }
                        counter++;
                    }
                }
                else
                {
                    // The chatterbox is pointed at the new room and the session's room id is
                    // updated. The chatterbox is re-requested only if the room changed and the
                    // chatterbox view is shown.
                    chatterbox.ParameterForNode = newRoom.ToString(E2Client.CultureInfo);
                    ((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.NodeId = newRoom;
                    if (cur != newRoom && chkChatterbox.Checked)
                        chatterbox.RequestInBackground();
                }
            }
            else
            {
                // When the node is not a Room, a change-room request is sent to the server with
                // node_id and changeroom both set to the new id.
                Hashtable ht = new Hashtable();
                ht.Add("node_id", newRoom.ToString(E2Client.CultureInfo));
                ht.Add("changeroom", newRoom.ToString(E2Client.CultureInfo));
                client.TellServer(client.User.Server, ht);
            }

            this.Cursor = Cursors.Default;
        }

        private void menuItem_Msg_Click(object sender, EventArgs e)
        {
            if (clickedCell != null)
            {
                // Builds "/msg " plus the clicked row's user name with underscores for spaces, and
                // puts the caret after the trailing space.
                txtMessage.Text = "/msg " + gridOtherUsers.Rows[clickedCell.RowIndex].Cells[0].Value.ToString().Replace(" ", "_") + " ";
                txtMessage.Select(txtMessage.Text.Length, 0);
            }
        }

        private void gridOtherUsers_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only right-clicks on real cells count. Header clicks have index -1, and the grid's
            // blank last row holds no user.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0 && !gridOtherUsers.Rows[e.RowIndex].IsNewRow)
            {
                clickedCell = gridOtherUsers.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Items[0] is the heading and Items[2] the join entry, by the order set in
                // InitializeComponent. The join entry is hidden when DataFormatter.IsEqual matches
                // the user's room with the session's current room title.
                menuOtherUsers.Show();
                menuOtherUsers.Items[0].Text = "Options for [" + gridOtherUsers.Rows[e.RowIndex].Cells[0].Value.ToString() + "]";
                menuOtherUsers.Items[2].Text = "Join in [" + gridOtherUsers.Rows[e.RowIndex].Cells[2].Value.ToString() + "]";
                menuOtherUsers.Items[2].Visible = true;
                if (DataFormatter.IsEqual(gridOtherUsers.Rows[e.RowIndex].Cells[2].Value.ToString(), ((PersonalSessionTicker)client.Tickers[Ticker.TickerType.Session]).CurrentRoom.Title))
                    menuOtherUsers.Items[2].Visible = false;
            }
        }

        private void gridOtherUsers_MouseDown(object sender, MouseEventArgs e)
        {
            // Raised before CellMouseDown: a right-click outside the cells leaves no cell to act on.
            if (e.Button == MouseButtons.Right)
                clickedCell = null;
        }

        private void menuItem_HomeNode_Click(object sender, EventArgs e)
        {
            if (clickedCell == null)
                return;
            client.UserInterface.WebBrowser.Navigate("myapp://blank.htm?op=load&node_id=" + gridOtherUsers.Rows[clickedCell.RowIndex].Cells[4].Value.ToString());
        }

        private void menuItem_Friend_Click(object sender, EventArgs e)
        {
            if (clickedCell == null)
                return;
            // The same dialog serves both menus: true here for friend, false in the foe handler.
            // It is shown modally and disposed once closed.
            FormAddFriend f = new FormAddFriend(client, gridOtherUsers.Rows[clickedCell.RowIndex].Cells[0].Value.ToString(), true);
            f.ShowDialog(this);
            f.Dispose();
        }

        private void menuItem_Foe_Click(object sender, EventArgs e)
        {
            if (clickedCell == null)
                return;
            FormAddFriend f = new FormAddFriend(client, gridOtherUsers.Rows[clickedCell.RowIndex].Cells[0].Value.ToString(), false);
            f.ShowDialog(this);
            f.Dispose();
        }

        private void joinInEnterRoomToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (clickedCell == null)
                return;
            // Room title of the clicked user, matched against the start of each list entry.
            string roomToEnter = gridOtherUsers.Rows[clickedCell.RowIndex].Cells[2].Value.ToString();

            int counter = 0;
            foreach (string s in lstRooms.Items)
            {
                // The first entry whose text begins with the title, ignoring case, is selected.
                // That fires lstRooms_SelectedIndexChanged to move rooms. If none matches, nothing
                // changes.
                if (s.IndexOf(roomToEnter, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lstRooms.SelectedIndex = counter;
                    break;
                }
                counter++;
            }
        }

        private void txtMessage_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Enter sends through the same path as the Talk button, including the
                // unknown-command prompt.
                cmdTalk_Click(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the two context menus and the tooltip created with it, so
            // disposing it releases them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires every event. The order of the user menu items fixes the
        /// indices 0 and 2 used in gridOtherUsers_CellMouseDown, and Load and FormClosing are
        /// attached here, which starts and stops the refresh loop.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtMessage = new TextBox();
            this.cmdTalk = new Button();
            this.splitContainer1 = new SplitContainer();
            this.lstRooms = new ComboBox();
            this.chkMessageInbox = new CheckBox();
            this.chkChatterbox = new CheckBox();
            this.webMessages = new WebBrowser();
            this.gridOtherUsers = new DataGridView();
            this.menuOtherUsers = new ContextMenuStrip(this.components);
            this.menuItem_Heading = new ToolStripMenuItem();
            this.menuItem_Msg = new ToolStripMenuItem();
            this.joinInEnterRoomToolStripMenuItem = new ToolStripMenuItem();
            this.menuItem_HomeNode = new ToolStripMenuItem();
            this.menuItem_Friend = new ToolStripMenuItem();
            this.menuItem_Foe = new ToolStripMenuItem();
            this.contextMenuChatterboxCommands = new ContextMenuStrip(this.components);
            this.toolTip = new ToolTip(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOtherUsers)).BeginInit();
            this.menuOtherUsers.SuspendLayout();
            this.SuspendLayout();
            //
            // txtMessage
            //
            this.txtMessage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtMessage.Location = new Point(12, 395);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new Size(540, 39);
            this.txtMessage.TabIndex = 0;
            this.toolTip.SetToolTip(this.txtMessage, "Right-click to choose from a list of chatterbox commands.");
            this.txtMessage.KeyPress += new KeyPressEventHandler(this.txtMessage_KeyPress);
            //
            // cmdTalk
            //
            this.cmdTalk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdTalk.Location = new Point(558, 395);
            this.cmdTalk.Name = "cmdTalk";
            this.cmdTalk.Size = new Size(62, 39);
            this.cmdTalk.TabIndex = 1;
            this.cmdTalk.Text = "Talk";
            this.cmdTalk.UseVisualStyleBackColor = true;
            this.cmdTalk.Click += new EventHandler(this.cmdTalk_Click);
            //
            // splitContainer1
            //
            this.splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splitContainer1.Location = new Point(12, 12);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.lstRooms);
            this.splitContainer1.Panel1.Controls.Add(this.chkMessageInbox);
            this.splitContainer1.Panel1.Controls.Add(this.chkChatterbox);
            this.splitContainer1.Panel1.Controls.Add(this.webMessages);
            this.splitContainer1.Panel2.Controls.Add(this.gridOtherUsers);
            this.splitContainer1.Size = new Size(608, 377);
            this.splitContainer1.SplitterDistance = 450;
            this.splitContainer1.TabIndex = 2;
            //
            // lstRooms
            //
            this.lstRooms.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lstRooms.DropDownStyle = ComboBoxStyle.DropDownList;
            this.lstRooms.FormattingEnabled = true;
            this.lstRooms.Location = new Point(4, 4);
            this.lstRooms.Name = "lstRooms";
            this.lstRooms.Size = new Size(274, 21);
            this.lstRooms.TabIndex = 0;
            this.lstRooms.SelectedIndexChanged += new EventHandler(this.lstRooms_SelectedIndexChanged);
            //
            // chkMessageInbox
            //
            this.chkMessageInbox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkMessageInbox.Appearance = Appearance.Button;
            this.chkMessageInbox.AutoSize = true;
            this.chkMessageInbox.Location = new Point(358, 3);
            this.chkMessageInbox.Name = "chkMessageInbox";
            this.chkMessageInbox.Size = new Size(89, 23);
            this.chkMessageInbox.TabIndex = 2;
            this.chkMessageInbox.Text = "Message Inbox";
            this.chkMessageInbox.UseVisualStyleBackColor = true;
            this.chkMessageInbox.CheckedChanged += new EventHandler(this.chkMessageInbox_CheckedChanged);
            //
            // chkChatterbox
            //
            this.chkChatterbox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkChatterbox.Appearance = Appearance.Button;
            this.chkChatterbox.AutoSize = true;
            this.chkChatterbox.Checked = true;
            this.chkChatterbox.CheckState = CheckState.Checked;
            this.chkChatterbox.Location = new Point(284, 2);
            this.chkChatterbox.Name = "chkChatterbox";
            this.chkChatterbox.Size = new Size(68, 23);
            this.chkChatterbox.TabIndex = 1;
            this.chkChatterbox.Text = "Chatterbox";
            this.chkChatterbox.UseVisualStyleBackColor = true;
            this.chkChatterbox.CheckedChanged += new EventHandler(this.chkChatterbox_CheckedChanged);
            //
            // webMessages
            //
            this.webMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webMessages.Location = new Point(0, 32);
            this.webMessages.MinimumSize = new Size(20, 20);
            this.webMessages.Name = "webMessages";
            this.webMessages.Size = new Size(447, 345);
            this.webMessages.TabIndex = 3;
            //
            // gridOtherUsers
            //
            this.gridOtherUsers.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridOtherUsers.Dock = DockStyle.Fill;
            this.gridOtherUsers.Location = new Point(0, 0);
            this.gridOtherUsers.Name = "gridOtherUsers";
            this.gridOtherUsers.ShowCellToolTips = false;
            this.gridOtherUsers.Size = new Size(154, 377);
            this.gridOtherUsers.TabIndex = 0;
            this.toolTip.SetToolTip(this.gridOtherUsers, "Right-click on a name for more options.");
            this.gridOtherUsers.CellMouseDown += new DataGridViewCellMouseEventHandler(this.gridOtherUsers_CellMouseDown);
            this.gridOtherUsers.MouseDown += new MouseEventHandler(this.gridOtherUsers_MouseDown);
            //
            // menuOtherUsers
            //
            this.menuOtherUsers.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.menuOtherUsers.Items.AddRange(new ToolStripItem[] {
                this.menuItem_Heading,
                this.menuItem_Msg,
                this.joinInEnterRoomToolStripMenuItem,
                this.menuItem_HomeNode,
                this.menuItem_Friend,
                this.menuItem_Foe});
            this.menuOtherUsers.Name = "menuOtherUsers";
            this.menuOtherUsers.Size = new Size(252, 136);
            //
            // menuItem_Heading
            //
            this.menuItem_Heading.Enabled = false;
            this.menuItem_Heading.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.menuItem_Heading.Name = "menuItem_Heading";
            this.menuItem_Heading.Size = new Size(251, 22);
            this.menuItem_Heading.Text = "Options for [Enter UserName]";
            //
            // menuItem_Msg
            //
            this.menuItem_Msg.Name = "menuItem_Msg";
            this.menuItem_Msg.Size = new Size(251, 22);
            this.menuItem_Msg.Text = "Send Private Message";
            this.menuItem_Msg.Click += new EventHandler(this.menuItem_Msg_Click);
            //
            // joinInEnterRoomToolStripMenuItem
            //
            this.joinInEnterRoomToolStripMenuItem.Name = "joinInEnterRoomToolStripMenuItem";
            this.joinInEnterRoomToolStripMenuItem.Size = new Size(251, 22);
            this.joinInEnterRoomToolStripMenuItem.Text = "Join in [Enter Room]";
            this.joinInEnterRoomToolStripMenuItem.Click += new EventHandler(this.joinInEnterRoomToolStripMenuItem_Click);
            //
            // menuItem_HomeNode
            //
            this.menuItem_HomeNode.Name = "menuItem_HomeNode";
            this.menuItem_HomeNode.Size = new Size(251, 22);
            this.menuItem_HomeNode.Text = "Visit Homenode";
            this.menuItem_HomeNode.Click += new EventHandler(this.menuItem_HomeNode_Click);
            //
            // menuItem_Friend
            //
            this.menuItem_Friend.Name = "menuItem_Friend";
            this.menuItem_Friend.Size = new Size(251, 22);
            this.menuItem_Friend.Text = "Add as Friend";
            this.menuItem_Friend.Click += new EventHandler(this.menuItem_Friend_Click);
            //
            // menuItem_Foe
            //
            this.menuItem_Foe.Name = "menuItem_Foe";
            this.menuItem_Foe.Size = new Size(251, 22);
            this.menuItem_Foe.Text = "Add as Foe";
            this.menuItem_Foe.Click += new EventHandler(this.menuItem_Foe_Click);
            //
            // contextMenuChatterboxCommands
            //
            this.contextMenuChatterboxCommands.Name = "contextMenuChatterboxCommands";
            this.contextMenuChatterboxCommands.Size = new Size(61, 4);
            //
            // toolTip
            //
            this.toolTip.AutoPopDelay = 10000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.IsBalloon = true;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.ToolTipIcon = ToolTipIcon.Info;
            this.toolTip.ToolTipTitle = "Hint!";
            //
            // FormChatterbox
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(632, 446);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.cmdTalk);
            this.Controls.Add(this.txtMessage);
            this.Name = "formChatterbox";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Chatterbox Client";
            this.FormClosing += new FormClosingEventHandler(this.formChatterbox_FormClosing);
            this.Load += new EventHandler(this.formChatterbox_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridOtherUsers)).EndInit();
            this.menuOtherUsers.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
