/*
 * Log-on dialog that fills its user and server boxes from the client's database, then passes the
 * entered name, password, remember flag and server URI to client.LogOn. The outcome is reported
 * only through DialogResult. OK follows a remote log-on or an accepted local one. Retry follows a
 * refused or declined attempt. Cancel follows a log-on error or the Cancel button. Choosing a
 * saved user fills in that user's stored password, remember flag and server. On a first successful
 * remote log-on, the dialog offers to message the creator account and adds that account as a
 * friend.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Web;


namespace E2Explorer
{
    /// <summary>
    /// Dialog that prompts for the user name, password and server used to log on.
    /// </summary>
    public class FormLogOn : System.Windows.Forms.Form
    {
        private E2Client client;
        private System.Windows.Forms.TextBox txtWelcome;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkRememberMe;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox lstUserName;
        private System.Windows.Forms.ComboBox lstServer;
        private System.Windows.Forms.Button cmdLogin;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdHelp;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Instantiates a new FormLogOn
        /// </summary>
        /// <param name="client"> The client whose settings will be modified </param>
        public FormLogOn(E2Client client)
        {
            // InitializeComponent must run first because the loaders fill its combo boxes. The
            // client must be set before the loaders because both read client.Database.
            InitializeComponent();
            this.client = client;
            LoadServers();
            LoadUsers();
        }

        private void formLogin_Load(object sender, System.EventArgs e)
        {
            // Replaces the welcome text set at design time and puts focus in the user name box.
            txtWelcome.Text = "Welcome to the E2 Explorer client. You can log in by using your E2 userName and password, and selecting or entering a server.";
            lstUserName.Focus();
            lstUserName.Select();
            cmdLogin.Enabled = true;
            cmdCancel.Enabled = true;
        }

        private void LoadServers()
        {
            // When the database lists servers, the first one becomes the box text and replaces the
            // default server set at design time; with no servers listed, that default stays.
            ArrayList servers = client.Database.GetServers();
            foreach (string server in servers)
            {
                lstServer.Items.Add(server);
            }
            if (lstServer.Items.Count > 0)
                lstServer.Text = lstServer.Items[0].ToString();
        }

        private void LoadUsers()
        {
            ArrayList users = client.Database.GetUsers();

            foreach (string user in users)
            {
                // The guest user name is kept off the list, but it can still be typed, and
                // cmdLogin_Click handles it.
                if (!DataFormatter.IsEqual(user, "guest user"))
                    lstUserName.Items.Add( user );
            }

            if (lstUserName.Items.Count > 0)
                lstUserName.Text = lstUserName.Items[0].ToString();
        }

        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void cmdLogin_Click(object sender, System.EventArgs e)
        {
            // Both buttons stay disabled while LogOn runs on the UI thread, so a second click
            // cannot start another attempt. Every path below re-enables them.
            this.Cursor = Cursors.WaitCursor;
            cmdLogin.Enabled = false;
            cmdCancel.Enabled = false;

            Uri url;
            try
            {
                // The Uri constructor accepts only absolute addresses, so a host name typed
                // without a scheme throws and the user is returned to the form.
                url = new Uri(lstServer.Text);
            }
            catch (Exception)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show("The server address you entered is not a valid URL.\n\nCommon errors include forgetting the \"http://\" in front of the URL.", "Invalid Server",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                cmdLogin.Enabled = true;
                cmdCancel.Enabled = true;
                return;
            }

            // IsNewUser decides whether a profile must be created for this name. Declining returns
            // Retry without attempting a log-on.
            bool firstLogOn = client.Database.IsNewUser(lstUserName.Text);
            if (firstLogOn)
            {
                string maybeItIsGuestUser = string.Empty;
                // The extra note is added only for the guest name, whose profile is created the
                // same way as any other.
                if (DataFormatter.IsEqual(lstUserName.Text, "guest user"))
                    maybeItIsGuestUser = " (this includes creating a profile for \"Guest User\")";

                DialogResult answer = MessageBox.Show("Your user information was not found in the client database.  Would you like to create a new profile for use with the E2 Explorer?\n\n(If this is not your first time logging in, click \"No\" and make sure you enter the same server address that you logged in with last time.)\n\nYou must be connected to the internet to create a new profile" + maybeItIsGuestUser + ".\n\nClick \"Yes\" to create a new profile.", "Create New Profile?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (answer == DialogResult.No)
                {
                    DialogResult = DialogResult.Retry;
                    cmdLogin.Enabled = true;
                    cmdCancel.Enabled = true;
                    this.Close();
                    return;
                }
            }

            // The first-log-on flag is stored on the client before LogOn runs.
            client.IsFirstLogOn = firstLogOn;
            E2Client.AuthenticationStatus status = client.LogOn(lstUserName.Text, txtPassword.Text, chkRememberMe.Checked, url);
            
            // When the form is shown with ShowDialog, setting DialogResult alone closes it, so
            // this Retry also ends the dialog.
            if (status == E2Client.AuthenticationStatus.NotLoggedOn)
            {
                MessageBox.Show("Unable to login with the information you provided.\n\nThis problem is typically occurs because you have typed the wrong password, or you are logging in for the first time and are not connected to the Internet.", "Unable to login remotely", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.Retry;
            }
            else if (status == E2Client.AuthenticationStatus.LoggedOnLocally || status == E2Client.AuthenticationStatus.GuestLoggedOnLocally)
            {
                // A local log-on needs the user's consent to limited functionality: No gives
                // Retry, and Yes gives OK.
                DialogResult answer = MessageBox.Show("You have been logged in locally, but the client was not able to confirm your login information with " + lstServer.Text + ".  The client will be running with limited functionality.\n\nThis problem typically occurs because you are not connected to the internet, or you have recently changed your password on E2.  If you have recently changed your password, please log into the client with your new password for remote functionality.\n\nWould you like to continue with limited functionality?", "Unable to login", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                if (answer == DialogResult.No)
                    DialogResult = DialogResult.Retry;
                else
                {
                    DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            else if (status == E2Client.AuthenticationStatus.LoggedOn || status == E2Client.AuthenticationStatus.GuestLoggedOn)
            {
                // Only a first successful remote log-on reaches this block. The creator is added
                // as a friend whether or not the message was sent, and the friend node copies its
                // id from its author, so both carry CreatorNodeId.
                if (firstLogOn)
                {
                    string extraInfo = "[" + lstUserName.Text + "] has logged into the [E2 Explorer] (v" + E2Client.Version + ") for the first time.";
                    DialogResult answer = MessageBox.Show("Congratulations!  Your new client account has been created and your credentials have been confirmed with " + lstServer.Text + ".\n\nWould you like to notify the creator of this application (" + E2Client.CreatorUserName + ") that you have decided to try it out?  Notifying the author simply sends the following private message\n\n\t/msg " + E2Client.CreatorUserName + " " + extraInfo + "\"\n\nNo private information is collected - it is simply a way to let the author know that the client is being used by the E2 community.\n\nClick \"Yes\" to /msg the author.", "Welcome!", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.Yes)
                    {
                        UniversalMessageTicker.SendPrivateMsg(client, E2Client.CreatorUserName, extraInfo);
                    }
                    
                    // add to friends
                    Node friend = NodeBase.CreateInstance(client);
                    friend.Author.Title = E2Client.CreatorUserName;
                    friend.Author.NodeId = E2Client.CreatorNodeId;
                    friend.NodeId = friend.Author.NodeId;
                    friend.NodeType = "user";
                    friend.Title = E2Client.CreatorUserName;
                    client.Database.InsertFriendOrFoe(friend, true);
                }

                DialogResult = DialogResult.OK;
                this.Close();
            }
            else if (status == E2Client.AuthenticationStatus.LogOnError)
            {
                // Cancel tells the caller to stop rather than show the dialog again.
                MessageBox.Show("An error occurred while logging in.\n\nThis usually occurs because you are logging in for the first time and are not connected to the internet or because of a problem connecting to the database.  Details are in the error log.\n\nThe application cannot continue.  Click OK to close.", "Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
                this.Close();
            }

            // A status that matches none of the branches leaves DialogResult unchanged and the
            // dialog open for another try.
            cmdLogin.Enabled = true;
            cmdCancel.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        private void lstUserName_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A saved password is filled in and ticks the remember box; an empty one clears it. A
            // stored server that is missing or not a valid absolute URI is replaced by the first
            // listed server.
            txtPassword.Text = client.Database.GetPassword(lstUserName.Text);
            chkRememberMe.Checked = (txtPassword.Text.Length > 0);
            lstServer.Text = client.Database.GetServer(lstUserName.Text);
            try
            {
                Uri url = new Uri(lstServer.Text);
            }
            catch (UriFormatException)
            {
                lstServer.Text = lstServer.Items[0].ToString();
            }
            catch (ArgumentNullException)
            {
                lstServer.Text = lstServer.Items[0].ToString();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on the managed dispose path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.txtWelcome = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkRememberMe = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lstUserName = new System.Windows.Forms.ComboBox();
            this.lstServer = new System.Windows.Forms.ComboBox();
            this.cmdLogin = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtWelcome
            // 
            this.txtWelcome.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWelcome.BackColor = System.Drawing.SystemColors.Info;
            this.txtWelcome.Enabled = false;
            this.txtWelcome.ForeColor = System.Drawing.SystemColors.InfoText;
            this.txtWelcome.Location = new System.Drawing.Point(12, 12);
            this.txtWelcome.Multiline = true;
            this.txtWelcome.Name = "txtWelcome";
            this.txtWelcome.ReadOnly = true;
            this.txtWelcome.Size = new System.Drawing.Size(279, 75);
            this.txtWelcome.TabIndex = 7;
            this.txtWelcome.Text = "Welcome to the __________________. You can log in by using your E2 userName and " +
                "password, or by entering \"Guest User\" for your userName and leaving the passwor" +
                "d blank.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 90);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "UserName:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 138);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.Location = new System.Drawing.Point(15, 154);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(276, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // chkRememberMe
            // 
            this.chkRememberMe.AutoSize = true;
            this.chkRememberMe.Location = new System.Drawing.Point(15, 181);
            this.chkRememberMe.Name = "chkRememberMe";
            this.chkRememberMe.Size = new System.Drawing.Size(143, 17);
            this.chkRememberMe.TabIndex = 2;
            this.chkRememberMe.Text = "Remember My Password";
            this.chkRememberMe.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 214);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Server:";
            // 
            // lstUserName
            // 
            this.lstUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstUserName.FormattingEnabled = true;
            this.lstUserName.Location = new System.Drawing.Point(15, 107);
            this.lstUserName.Name = "lstUserName";
            this.lstUserName.Size = new System.Drawing.Size(275, 21);
            this.lstUserName.TabIndex = 0;
            this.lstUserName.SelectedIndexChanged += new System.EventHandler(this.lstUserName_SelectedIndexChanged);
            // 
            // lstServer
            // 
            this.lstServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstServer.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.lstServer.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.lstServer.FormattingEnabled = true;
            this.lstServer.Location = new System.Drawing.Point(15, 231);
            this.lstServer.Name = "lstServer";
            this.lstServer.Size = new System.Drawing.Size(276, 21);
            this.lstServer.TabIndex = 3;
            this.lstServer.Text = "http://www.everything2.com";
            // 
            // cmdLogin
            // 
            this.cmdLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdLogin.Location = new System.Drawing.Point(134, 261);
            this.cmdLogin.Name = "cmdLogin";
            this.cmdLogin.Size = new System.Drawing.Size(75, 23);
            this.cmdLogin.TabIndex = 4;
            this.cmdLogin.Text = "Login";
            this.cmdLogin.UseVisualStyleBackColor = true;
            this.cmdLogin.Click += new System.EventHandler(this.cmdLogin_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(215, 261);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdHelp
            // 
            this.cmdHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdHelp.Location = new System.Drawing.Point(15, 261);
            this.cmdHelp.Name = "cmdHelp";
            this.cmdHelp.Size = new System.Drawing.Size(75, 23);
            this.cmdHelp.TabIndex = 6;
            this.cmdHelp.Text = "Help";
            this.cmdHelp.UseVisualStyleBackColor = true;
            // 
            // FormLogOn
            // 
            this.AcceptButton = this.cmdLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(303, 296);
            this.Controls.Add(this.cmdHelp);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdLogin);
            this.Controls.Add(this.lstServer);
            this.Controls.Add(this.lstUserName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chkRememberMe);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtWelcome);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(311, 330);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(311, 330);
            this.Name = "formLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.Load += new System.EventHandler(this.formLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
