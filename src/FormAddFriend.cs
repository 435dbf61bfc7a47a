/*
 * Confirmation dialog for putting one user on the friends list or on the foes list. The
 * constructor words the message and caption from the isFriend flag. On OK, AddFriend looks up the
 * user's node id, fetches the user node from the server and stores it in the database. It then
 * puts the name on the matching configuration list and takes it off the other one. Cancel only
 * closes the dialog, through the form's CancelButton.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace E2Explorer
{
    /// <summary>
    /// Dialog that asks whether to put a user on the friends or the foes list, and does it on OK.
    /// </summary>
    public class FormAddFriend : System.Windows.Forms.Form
    {
        private E2Client client;
        private string userName;
        /// <summary>
        /// True chooses the friends list, false the foes list, for the message, the caption, the
        /// database row and the configuration lists.
        /// </summary>
        private bool isFriend;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button cmdOk;
        private System.Windows.Forms.Button cmdCancel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormAddFriend(E2Client client, string userName, bool isFriend)
        {
            InitializeComponent();
            this.client = client;
            this.userName = userName;
            this.isFriend = isFriend;
            string list = isFriend ? "friends" : "foes";
            lblMessage.Text = "Add [" + userName + "] to your " + list + " list?";
            Text = isFriend ? "Add Friend" : "Add Foe";
        }

        private void AddFriend()
        {
            // The user node is filled in with its title, its type and its looked-up id, then
            // requested from the server before it is written, so the database gets the fetched
            // node.
            Node user = NodeBase.CreateInstance(client);
            user.Title = userName;
            user.NodeType = "user";
            user.NodeId = client.GetNodeId(userName, "user", true);
            user.RequestFromServer();
            client.Database.InsertFriendOrFoe(user, isFriend);

            // The same user cannot be on both lists, as the database keeps one row per user.
            ArrayList addTo = isFriend ? client.Configurations.Friends : client.Configurations.Foes;
            ArrayList removeFrom = isFriend ? client.Configurations.Foes : client.Configurations.Friends;
            // The Contains check keeps the name on the target list only once, and Remove does
            // nothing when the name was not on the other list.
            if (!addTo.Contains(userName))
                addTo.Add(userName);
            removeFrom.Remove(userName);
        }

        private void cmdOk_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers AddFriend, which blocks on the server request.
            this.Cursor = Cursors.WaitCursor;
            AddFriend();
            this.Cursor = Cursors.Default;
            // Setting DialogResult is what tells the caller of ShowDialog that the user was added.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.lblMessage = new System.Windows.Forms.Label();
            this.cmdOk = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(276, 40);
            this.lblMessage.TabIndex = 2;
            // 
            // cmdOk
            // 
            this.cmdOk.Location = new System.Drawing.Point(132, 60);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(75, 23);
            this.cmdOk.TabIndex = 0;
            this.cmdOk.Text = "OK";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(213, 60);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // FormAddFriend
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(300, 95);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAddFriend";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
