/*
 * A dialog that lists saved cools from the client's database and sends them to the server one at a
 * time. On load it reads the saved count and the cools left on the session ticker, fetches the
 * saved entries and shows each one checked. Submit walks the list on the UI thread, sends one
 * request per checked item and marks each line Done or Skipped. Between items it pumps messages,
 * so Cancel or closing can set isAborted. isSubmitting blocks a second run and keeps the form open
 * until the loop ends.
 */
namespace E2Explorer {
    public class FormCoolCacheSubmitter : global::System.Windows.Forms.Form {
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The message text loaded from resources here is replaced with the counts on Load.
        /// </summary>
        private void InitializeComponent() {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(FormCoolCacheSubmitter));
            this.txtMessage = new global::System.Windows.Forms.TextBox();
            this.cmdSubmit = new global::System.Windows.Forms.Button();
            this.cmdCancel = new global::System.Windows.Forms.Button();
            this.lstCools = new global::System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            this.txtMessage.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.txtMessage.BackColor = global::System.Drawing.SystemColors.Info;
            this.txtMessage.Enabled = false;
            this.txtMessage.ForeColor = global::System.Drawing.SystemColors.InfoText;
            this.txtMessage.Location = new global::System.Drawing.Point(12, 12);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ReadOnly = true;
            this.txtMessage.Size = new global::System.Drawing.Size(468, 76);
            this.txtMessage.TabIndex = 3;
            this.txtMessage.Text = resources.GetString("txtMessage.Text");
            this.cmdSubmit.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.cmdSubmit.Location = new global::System.Drawing.Point(295, 231);
            this.cmdSubmit.Name = "cmdSubmit";
            this.cmdSubmit.Size = new global::System.Drawing.Size(103, 23);
            this.cmdSubmit.TabIndex = 1;
            this.cmdSubmit.Text = "Submit C!s";
            this.cmdSubmit.UseVisualStyleBackColor = true;
            this.cmdSubmit.Click += new global::System.EventHandler(this.cmdSubmit_Click);
            this.cmdCancel.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
            this.cmdCancel.Location = new global::System.Drawing.Point(404, 230);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new global::System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new global::System.EventHandler(this.cmdCancel_Click);
            this.lstCools.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
            this.lstCools.FormattingEnabled = true;
            this.lstCools.Location = new global::System.Drawing.Point(12, 94);
            this.lstCools.Name = "lstCools";
            this.lstCools.Size = new global::System.Drawing.Size(468, 124);
            this.lstCools.TabIndex = 0;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(492, 266);
            this.Controls.Add(this.lstCools);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSubmit);
            this.Controls.Add(this.txtMessage);
            this.MinimumSize = new global::System.Drawing.Size(336, 217);
            this.Name = "FormCoolCacheSubmitter";
            this.Text = "Saved Cool Submitter";
            this.Load += new global::System.EventHandler(this.formCoolCacheSubmitter_Load);
            this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.formCoolCacheSubmitter_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private global::System.Windows.Forms.TextBox txtMessage;
        private global::System.Windows.Forms.Button cmdSubmit;
        private global::System.Windows.Forms.Button cmdCancel;
        private global::System.Windows.Forms.CheckedListBox lstCools;
        private E2Client client;
        private bool isAborted;
        private bool isSubmitting;
        /// <summary>
        /// Kept in the same order as lstCools items. The submit loop reads both by the same index,
        /// so the list must not be reordered or changed between Load and Submit.
        /// </summary>
        private global::System.Collections.ArrayList cachedCools;
        private global::System.ComponentModel.IContainer components = null;
        public FormCoolCacheSubmitter(E2Client client) {
            this.InitializeComponent();
            this.client = client;
        }
        private void formCoolCacheSubmitter_Load(object sender, global::System.EventArgs e) {
            int numOfCachedCools = this.client.Database.GetCachedCoolCount();
            // The Session entry must be a PersonalSessionTicker, or this cast throws
            // InvalidCastException.
            int numOfCoolsLeft = ((PersonalSessionTicker) this.client.Tickers[Ticker.TickerType.Session]).CoolsLeft;
            if (numOfCachedCools > numOfCoolsLeft) {
                this.txtMessage.Text = "You have " + numOfCachedCools + " saved C!(s) and " + numOfCoolsLeft + " C!(s) to spend. All checked writeups will be C!ed starting from the top until all of your C!s are spent. You may uncheck any writeup you do not wish to C! at this time. Click the 'Submit C!s' button below to begin submitting your cools. You can continue to browse E2 while your cools are being submitted. You will be notified when the submission has finished.";
            } else {
                this.txtMessage.Text = "You have " + numOfCachedCools + " saved C!(s) and " + numOfCoolsLeft + " C!(s) to spend. All checked writeups will be C!ed starting from the top until all of your C!s are spent. You may uncheck any writeup you do not wish to C! at this time. Click the 'Submit C!s' button below to begin submitting your cools. You can continue to browse E2 while your cools are being submitted. You will be notified when the submission has finished.";
            }
            // The cools-left check comes first, so with 0 left and 0 saved the button reads "No
            // C!s Left Today".
            if (numOfCoolsLeft <= 0) {
                this.cmdSubmit.Enabled = false;
                this.cmdSubmit.Text = "No C!s Left Today";
            } else if (numOfCachedCools <= 0) {
                this.cmdSubmit.Enabled = false;
                this.cmdSubmit.Text = "No Saved C!s";
            }
            // Every entry starts checked; j tracks the index of the item just added, so
            // SetItemChecked marks that item.
            this.cachedCools = this.client.Database.GetCachedCools(numOfCoolsLeft);
            int j = 0;
            foreach (CachedCool cachedCool in this.cachedCools) {
                // Each line shows title, node id and author, for example "Title (123) by Author".
                this.lstCools.Items.Add(cachedCool.Title + " (" + cachedCool.NodeId + ") by " + cachedCool.Author);
                this.lstCools.SetItemChecked(j, true);
                j++;
            }
        }
        private void cmdSubmit_Click(object sender, global::System.EventArgs e) {
            // The loop lets other messages through, so a second click must not start it again.
            if (this.isSubmitting) return;
            this.isSubmitting = true;
            this.Cursor = global::System.Windows.Forms.Cursors.WaitCursor;
            this.isAborted = false;
            CachedCool cachedCool;
            Node node;
            global::System.Uri uri;
            // The count is read again here rather than reused from Load. The loop stops at the end
            // of the list, on abort, or when the count reaches 0.
            int numOfCoolsLeft = ((PersonalSessionTicker) this.client.Tickers[Ticker.TickerType.Session]).CoolsLeft;
            for (int i = 0; i < this.lstCools.Items.Count && !this.isAborted && numOfCoolsLeft > 0; i++) {
                cachedCool = (CachedCool) this.cachedCools[i];
                this.lstCools.SelectedIndex = i;
                if (numOfCoolsLeft > 0) {
                    if (this.lstCools.GetItemChecked(i)) {
                        node = NodeBase.CreateInstance(this.client);
                        // The request address is built from the user's server and the saved node
                        // id.
                        uri = new global::System.Uri(this.client.User.Server + "?op=cool&node_id=" + cachedCool.NodeId + "&cool_id=" + cachedCool.NodeId);
                        // Each request runs on the UI thread, one after another; pending messages
                        // are handled after each item, so Cancel and the main window still answer.
                        node.RequestFromServer(uri);
                        this.lstCools.Items[i] = this.lstCools.Items[i].ToString() + "... Done";
                        // Only sent items use up the count. With 2 left and items checked,
                        // unchecked, checked, checked, the first is Done, the second Skipped and
                        // the third Done, and the loop ends before the fourth, which keeps its
                        // plain text.
                        numOfCoolsLeft--;
                    } else {
                        this.lstCools.Items[i] = this.lstCools.Items[i].ToString() + "... Skipped";
                    }
                } else {
                    this.lstCools.Items[i] = this.lstCools.Items[i].ToString() + "... No Cools Left";
                }
                global::System.Windows.Forms.Application.DoEvents();
            }
            // The flag is cleared before the message box, so closing the form no longer gets
            // cancelled once the loop is over.
            this.isSubmitting = false;
            if (!this.isAborted) global::System.Windows.Forms.MessageBox.Show(this, "Finished submitting saved cools.", "Finished", global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk); else global::System.Windows.Forms.MessageBox.Show(this, "Cool submission aborted.", "Aborted", global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Warning);
            // After a run, the Cancel button's handler finds isSubmitting false and closes the
            // form.
            this.cmdCancel.Text = "Close";
            this.Cursor = global::System.Windows.Forms.Cursors.Default;
        }
        private void formCoolCacheSubmitter_FormClosing(object sender, global::System.Windows.Forms.FormClosingEventArgs e) {
            // Closing while cools are being sent stops the loop as Cancel does.
            if (this.isSubmitting) {
                this.isAborted = true;
                // The form stays open so the loop can finish its current item and then report the
                // abort.
                e.Cancel = true;
            }
        }
        private void cmdCancel_Click(object sender, global::System.EventArgs e) {
            // Setting isAborted lets a running submit loop see the cancel on its next check; the
            // loop then reports the abort and the form stays open.
            this.isAborted = true;
            // When no submission is running, the form closes and disposes itself at once.
            if (this.isSubmitting) return;
            this.Close();
            this.Dispose();
        }
    }
}
