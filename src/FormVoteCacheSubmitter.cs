/*
 * Shows the votes saved in the local database as a checked list. The user can uncheck any of them,
 * and the checked ones are then sent to the server one at a time as vote requests. Load fills the
 * list and the cachedVotes array in the same order, and the submit loop relies on that shared
 * index. The loop runs on the UI thread and pumps messages between votes. The isSubmitting and
 * isAborted flags let Cancel and closing the window stop the loop instead of tearing the form down
 * under it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

namespace E2Explorer{

    public class FormVoteCacheSubmitter : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txtMessage;
        private System.Windows.Forms.Button cmdSubmitVotes;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.CheckedListBox lstCachedVotes;

        // Required designer variable.
        private System.ComponentModel.Container components = null;

        private E2Client client = null;
        /// <summary>
        /// Set by Cancel or by closing the window, read by the loop before each item, and reset
        /// when a new submit starts.
        /// </summary>
        private bool isAborted = false;
        /// <summary>
        /// True only while the submit loop runs; Cancel and FormClosing use it to choose between
        /// stopping the loop and closing.
        /// </summary>
        private bool isSubmitting = false;
        /// <summary>
        /// Filled in Load in the same order the list items are added, so row i of the list box is
        /// the vote at index i here.
        /// </summary>
        private ArrayList cachedVotes = null;

		public FormVoteCacheSubmitter(E2Client client) {
            // initializes all UI components
			InitializeComponent();
            // assign reference to client
            this.client = client;			
		}

        private void cmdCancel_Click(object sender, System.EventArgs e) 
        {
            // Setting the flag stops the submit loop at its next check, since the loop reads it
            // before each item. While it runs, the loop ends and reports the abort, and the
            // form stays open.
            this.isAborted = true;
            if(this.isSubmitting)
                return;
            this.Close();
            this.Dispose();
        }

        private void formVoteCacheSubmitter_Load(object sender, System.EventArgs e)
        {
            // Votes remaining today come from the session ticker, and the cast expects that ticker
            // to be a PersonalSessionTicker.
            int votesLeft = ((PersonalSessionTicker)this.client.Tickers[Ticker.TickerType.Session]).VotesLeft;
            int cachedVotesCount = this.client.Database.GetCachedVoteCount();

            if( cachedVotesCount > votesLeft)
            {
                this.txtMessage.Text = "You have " + cachedVotesCount + " saved votes and " + votesLeft + " votes to spend. " +
                    "All checked writeups below will be voted on starting from the top until all of your votes are spent. " +
                    "You may uncheck any writeups you do not want to vote on at this time. " +
                    "Click the \"Submit Votes\" button to begin submitting your votes. " +
                    "You can continue to browse E2 while your votes are being submitted. " +
                    "You will be notified when all of your votes have been cast.";
            }else{
                this.txtMessage.Text = "You have " + cachedVotesCount + " saved votes and " + votesLeft + " votes to spend. " +
                    "All checked writeups below will be voted on starting from the top until all of your votes are spent. " +
                    "You may uncheck any writeups you do not want to vote on at this time. " +
                    "Click the \"Submit Votes\" button to begin submitting your votes. " +
                    "You can continue to browse E2 while your votes are being submitted. " +
                    "You will be notified when all of your votes have been cast.";
            }

            // The no-votes check comes first, so with zero votes left and zero saved votes the
            // button reads "No Votes Left Today".
            if(votesLeft <= 0)
            {
                this.cmdSubmitVotes.Enabled = false;
                this.cmdSubmitVotes.Text = "No Votes Left Today";
            }else if(cachedVotesCount <= 0){
                this.cmdSubmitVotes.Enabled = false;
                this.cmdSubmitVotes.Text = "No Saved Votes";
            }

            // The votes-left count is passed as the argument, and the returned order is the order
            // in which the loop later sends votes.
            this.cachedVotes = this.client.Database.GetCachedVotes(votesLeft);

            int pos = 0;
            foreach(CachedVote cachedVote in this.cachedVotes)
            {
                // The row label follows the sign of Cast: positive is an upvote, negative a
                // downvote and zero a nullvote. Every row starts checked, and pos supplies the
                // index that foreach lacks.
                if(cachedVote.Cast > 0)
                    this.lstCachedVotes.Items.Add("Upvote:   " + cachedVote.Title + " (" + cachedVote.NodeId + ") by " + cachedVote.Author);
                else if(cachedVote.Cast < 0)
                    this.lstCachedVotes.Items.Add("Downvote: " + cachedVote.Title + " (" + cachedVote.NodeId + ") by " + cachedVote.Author);
                else
                    this.lstCachedVotes.Items.Add("Nullvote: " + cachedVote.Title + " (" + cachedVote.NodeId + ") by " + cachedVote.Author);
                this.lstCachedVotes.SetItemChecked(pos, true);
                pos++;
            }

            // An empty list closes the dialog right after the notice.
            if(this.lstCachedVotes.Items.Count <= 0)
            {
                MessageBox.Show(this, "You have no saved votes.  Click OK to close.", "No Saved Votes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Close();
                this.Dispose();
            }
        }

        private void cmdSubmitVotes_Click(object sender, System.EventArgs e) 
        {
            // The loop lets other messages through, so a second click or Enter must not start
            // it again.
            if(this.isSubmitting)
                return;
            this.isSubmitting = true;
            this.Cursor = Cursors.WaitCursor;
            this.isAborted = false;

            Node n;
            E2Node e2n;
            Uri uri;
            CachedVote cachedVote;
            // Read again at click time and then counted down locally, one for each vote sent.
            int votesLeft = ((PersonalSessionTicker)this.client.Tickers[Ticker.TickerType.Session]).VotesLeft;
            for(int i = 0; i < this.lstCachedVotes.Items.Count && !this.isAborted; i++)
            {
                cachedVote = (CachedVote)this.cachedVotes[i];
                // Selecting the row highlights the vote currently being handled.
                this.lstCachedVotes.SelectedIndex = i;

                // Once votesLeft reaches zero the loop still visits the remaining rows, only
                // labelling them.
                if(votesLeft > 0)
                {
                    if(this.lstCachedVotes.GetItemChecked(i))
                    {
                        // make vote request
                        n = NodeBase.CreateInstance(this.client);
                        // For node 42 with Cast 1 this appends
                        // ?node_id=42&displaytype=xmltrue&op=vote&vote__42=1 to the user's server
                        // address.
                        uri = new Uri(this.client.User.Server +
                            "?node_id=" + cachedVote.NodeId + "&displaytype=xmltrue&op=vote&vote__" + cachedVote.NodeId + "=" + cachedVote.Cast);
                        n.RequestFromServer(uri);
                        // The raw response is turned into a typed node; when it is an E2Node, the
                        // first writeup's reputation and vote counts are added to the row.
                        n = Node.CreateInstance(this.client, n);
                        e2n = n as E2Node;
                        if(e2n != null)
                            this.lstCachedVotes.Items[i] = this.lstCachedVotes.Items[i].ToString() + "... Done: Rep " + 
                                e2n.WriteUps[0].Reputation + " (+" + 
                                e2n.WriteUps[0].UpVotes + " / -" + 
                                e2n.WriteUps[0].DownVotes + ")";
                        else this.lstCachedVotes.Items[i] = this.lstCachedVotes.Items[i].ToString() + "... Done";

                        votesLeft--;

                        // Unchecking a sent row means a later click on Submit marks it Skipped
                        // instead of sending it again.
                        this.lstCachedVotes.SetItemChecked(i, false);
                    }else{
                        // ignore writeup and mark as skipped
                        this.lstCachedVotes.Items[i] = this.lstCachedVotes.Items[i].ToString() + "... Skipped";
                    }
                }else{
                    // no votes left, stop processing
                    this.lstCachedVotes.Items[i] = this.lstCachedVotes.Items[i].ToString() + "... No votes left";
                }
                // Pending messages are handled between votes, so Cancel and the main window
                // answer while the votes are sent.
                Application.DoEvents();
            }
            // Cleared before the message boxes, so from here Cancel closes the form instead of
            // only flagging an abort.
            this.isSubmitting = false;

            if(!this.isAborted)
                MessageBox.Show(this, "Finished submitting saved votes.", "Finished", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            else
                MessageBox.Show(this, "Vote submission aborted.", "Aborted", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);


            // The button keeps the Cancel handler; with isSubmitting false, clicking it now closes
            // the form.
            this.cmdCancel.Text = "Close";
            this.Cursor = Cursors.Default;
        }

        private void formVoteCacheSubmitter_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing while votes are being sent stops the loop as Cancel does.
            if(this.isSubmitting)
            {
                this.isAborted = true;
                // The close is refused because the loop still reads and writes the list after its
                // DoEvents call returns; the window can be closed once the loop has stopped.
                e.Cancel = true;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// AcceptButton and CancelButton below map Enter to Submit and Escape to Cancel, and the
		/// resource text given to txtMessage is replaced in Load.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVoteCacheSubmitter));
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.cmdSubmitVotes = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.lstCachedVotes = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMessage.BackColor = System.Drawing.SystemColors.Info;
            this.txtMessage.ForeColor = System.Drawing.SystemColors.InfoText;
            this.txtMessage.Location = new System.Drawing.Point(12, 12);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ReadOnly = true;
            this.txtMessage.Size = new System.Drawing.Size(468, 77);
            this.txtMessage.TabIndex = 3;
            this.txtMessage.Text = resources.GetString("txtMessage.Text");
            // 
            // cmdSubmitVotes
            // 
            this.cmdSubmitVotes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdSubmitVotes.Location = new System.Drawing.Point(284, 231);
            this.cmdSubmitVotes.Name = "cmdSubmitVotes";
            this.cmdSubmitVotes.Size = new System.Drawing.Size(115, 23);
            this.cmdSubmitVotes.TabIndex = 1;
            this.cmdSubmitVotes.Text = "Submit Votes";
            this.cmdSubmitVotes.UseVisualStyleBackColor = true;
            this.cmdSubmitVotes.Click += new System.EventHandler(this.cmdSubmitVotes_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(405, 231);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // lstCachedVotes
            // 
            this.lstCachedVotes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstCachedVotes.FormattingEnabled = true;
            this.lstCachedVotes.Location = new System.Drawing.Point(12, 95);
            this.lstCachedVotes.Name = "lstCachedVotes";
            this.lstCachedVotes.Size = new System.Drawing.Size(468, 124);
            this.lstCachedVotes.TabIndex = 0;
            // 
            // FormVoteCacheSubmitter
            // 
            this.AcceptButton = this.cmdSubmitVotes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(492, 266);
            this.Controls.Add(this.lstCachedVotes);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSubmitVotes);
            this.Controls.Add(this.txtMessage);
            this.Name = "FormVoteCacheSubmitter";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Saved Votes Submitter";
            this.Load += new System.EventHandler(this.formVoteCacheSubmitter_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formVoteCacheSubmitter_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
		}

	}
}
