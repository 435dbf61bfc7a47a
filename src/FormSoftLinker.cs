/*
 * Dialog that gathers the bracketed links from a node's write-ups and, on a background thread,
 * posts each link's target to the server with lastnode_id set to the parent node. On load it
 * resolves a write-up id to its own node and parent, then extracts, sorts and de-duplicates the
 * links into the list box. The Soft Link button starts SoftLink on a worker thread, which updates
 * the list through Invoke-based helpers and closes the form when done. The isRunning and isAborted
 * flags, shared between the UI thread and the worker, coordinate cancelling and closing.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;
using System.Threading;
using System.Collections;

namespace E2Explorer {
	public class FormSoftLinker : Form {
		#region Variables
		#region Threadsafe Delegates
		delegate void SetLstLinksEnabledCallback(bool isEnabled);
		delegate void SetCursorCallback(Cursor cursor);
		delegate void SetLstLinksSelectedIndexCallback(int selectedIndex);
		delegate void AddLstLinksItemCallback(string value);
		delegate void SetLstLinksItemCallback(int index, string value);
		delegate void CloseFormCallback();
		#endregion

		#region Form Variables
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.ListBox lstLinks;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button cmdSoftLink;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.TextBox txtMessage;
		#endregion
		private E2Client client;
		private Node node;
		/// <summary>
		/// Sent as lastnode_id; it starts equal to nodeId and becomes the write-up's parent id when
		/// nodeId names a write-up.
		/// </summary>
		private int parentId;
		private int nodeId;
		/// <summary>
		/// Set on the UI thread and read by the worker before each link; once true, every remaining
		/// link is marked skipped.
		/// </summary>
		private bool isAborted;
		/// <summary>
		/// True from the Soft Link click until CloseForm runs; while it is true, Cancel and user
		/// closing only set isAborted.
		/// </summary>
		private bool isRunning;
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lstLinks = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmdSoftLink = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 10, 47 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 106, 13 );
			this.label1.TabIndex = 4;
			this.label1.Text = "You are Soft Linking:";
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
			this.lblTitle.Location = new System.Drawing.Point( 10, 60 );
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size( 109, 16 );
			this.lblTitle.TabIndex = 5;
			this.lblTitle.Text = "[Enter Title Here]";
			// 
			// lstLinks
			// 
			this.lstLinks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lstLinks.FormattingEnabled = true;
			this.lstLinks.Location = new System.Drawing.Point( 12, 102 );
			this.lstLinks.Name = "lstLinks";
			this.lstLinks.Size = new System.Drawing.Size( 388, 186 );
			this.lstLinks.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point( 9, 86 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 193, 13 );
			this.label2.TabIndex = 6;
			this.label2.Text = "Hard Links and Pipe Links in this Node:";
			// 
			// cmdSoftLink
			// 
			this.cmdSoftLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdSoftLink.Location = new System.Drawing.Point( 243, 295 );
			this.cmdSoftLink.Name = "cmdSoftLink";
			this.cmdSoftLink.Size = new System.Drawing.Size( 75, 23 );
			this.cmdSoftLink.TabIndex = 0;
			this.cmdSoftLink.Text = "Soft Link";
			this.cmdSoftLink.UseVisualStyleBackColor = true;
			this.cmdSoftLink.Click += new System.EventHandler( this.cmdSoftLink_Click );
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point( 324, 295 );
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size( 75, 23 );
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new System.EventHandler( this.cmdCancel_Click );
			// 
			// txtMessage
			// 
			this.txtMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtMessage.BackColor = System.Drawing.SystemColors.Info;
			this.txtMessage.Enabled = false;
			this.txtMessage.ForeColor = System.Drawing.SystemColors.InfoText;
			this.txtMessage.Location = new System.Drawing.Point( 14, 10 );
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.Size = new System.Drawing.Size( 386, 34 );
			this.txtMessage.TabIndex = 3;
			this.txtMessage.Text = "Click the \"Soft Link\" button to start. You can continue to browse E2 while the Sof" +
				"t Linker works. This window will automatically close when it has finished.";
			// 
			// FormSoftLinker
			// 
			this.AcceptButton = this.cmdSoftLink;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size( 412, 330 );
			this.Controls.Add( this.txtMessage );
			this.Controls.Add( this.cmdCancel );
			this.Controls.Add( this.cmdSoftLink );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.lstLinks );
			this.Controls.Add( this.lblTitle );
			this.Controls.Add( this.label1 );
			this.Name = "formSoftLinker";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Soft Linker";
			this.Load += new System.EventHandler( this.formSoftLinker_Load );
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.formSoftLinker_FormClosing );
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion
		private System.ComponentModel.IContainer components = null;


		public FormSoftLinker( E2Client client, Node node, int nodeId ) {
			InitializeComponent();
			this.client = client;
			this.node = node;
			parentId = nodeId;
			this.nodeId = nodeId;
		}

		#region GUI Events
		private void formSoftLinker_Load( object sender, EventArgs e ) {
			// A nodeId that differs from the shown node's id is treated as a write-up id inside an
			// E2Node. Any failure there, or a node that is not an E2Node, shows an error and
			// closes the form.
			if ( node.NodeId != nodeId ) {
				bool isAllowed = false;
				if ( node is E2Node ) {
					try {
						parentId = ( (E2Node)node ).GetWriteUpById( nodeId ).Parent.NodeId;
						node = ( (E2Node)node ).GetWriteUpById( nodeId ).CreateNode();
						isAllowed = true;
					} catch ( Exception ) { }
				}
				if ( !isAllowed ) {
					MessageBox.Show( this, "This node cannot currently be soft linked.", "Cannot Soft Link", MessageBoxButtons.OK, MessageBoxIcon.Error );
					this.Close();
					return;
				}
			}


			lblTitle.Text = node.Title;

			ArrayList links = new ArrayList();
			// The lazy match splits "[a] and [b]" into two links, and [\s\S] lets one link span
			// line breaks.
			Regex r = new Regex( @"\[[\s\S]+?\]", RegexOptions.IgnoreCase | RegexOptions.Compiled );
			Match m;
			if ( node is E2Node ) foreach ( WriteUp wu in ( (E2Node)node ).WriteUps ) {
					for ( m = r.Match( wu.DocText ); m.Success; m = m.NextMatch() ) {
						// Removes spaces just inside the brackets and around the pipe, so "[ foo |
						// bar ]" becomes "[foo|bar]" before sorting and de-duplication.
						links.Add( m.Groups[0].ToString().Replace( "[ ", "[" ).Replace( " |", "|" ).Replace( "| ", "|" ).Replace( " ]", "]" ) );
					}
				}
			//sort the links
			ArrayList sortedLinks = new ArrayList();
			string lowest;
			int lowestIndex;
			// Selection sort by culture-sensitive string.CompareTo: each pass appends the lowest
			// remaining link to sortedLinks and removes it from links.
			while ( links.Count > 0 ) {
				lowestIndex = 0;
				lowest = "zzz";
				for ( int i = 0; i < links.Count; i++ )
					if ( links[i].ToString().CompareTo( lowest ) < 0 ) {
						lowest = links[i].ToString();
						lowestIndex = i;
					}
				sortedLinks.Add( lowest );
				links.RemoveAt( lowestIndex );
			}
			// Sorting makes duplicates adjacent, so comparing each link with the previous one
			// through DataFormatter.IsEqual is enough to drop them.
			string lastLink = string.Empty;
			foreach ( string s in sortedLinks ) {
				if ( !DataFormatter.IsEqual( s, lastLink ) ) lstLinks.Items.Add( s );
				lastLink = s;
			}
			cmdSoftLink.Select();
		}

		private void cmdCancel_Click( object sender, EventArgs e ) {
			isAborted = true;
			// A running worker skips the links left and then closes the form itself.
			if ( !isRunning ) CloseForm();
		}

		private void formSoftLinker_FormClosing( object sender, FormClosingEventArgs e ) {
			// Closing the window while the worker runs cancels the run as Cancel does; the worker
			// closes the form when it has finished.
			if ( isRunning && e.CloseReason == CloseReason.UserClosing ) {
				isAborted = true;
				e.Cancel = true;
			}
		}


		/// <summary>
		/// Each helper re-invokes itself on the UI thread when called from the worker, because
		/// controls must be changed on the thread that created them; Invoke blocks the worker until
		/// the change is done.
		/// </summary>
		private void SetLstLinksEnabled( bool isEnabled ) {
			if ( this.InvokeRequired )
				this.Invoke( new SetLstLinksEnabledCallback( SetLstLinksEnabled ), new object[] { isEnabled } );
			else
				lstLinks.Enabled = isEnabled;
		}
		private void SetCursor( Cursor cursor ) {
			if ( this.InvokeRequired )
				this.Invoke( new SetCursorCallback( SetCursor ), new object[] { cursor } );
			else
				this.Cursor = cursor;
		}
		private void SetLstLinksSelectedIndex( int selectedIndex ) {
			if ( this.InvokeRequired )
				this.Invoke( new SetLstLinksSelectedIndexCallback( SetLstLinksSelectedIndex ), new object[] { selectedIndex } );
			else
				lstLinks.SelectedIndex = selectedIndex;
		}
		private void AddLstLinksItem( string value ) {
			if ( lstLinks.InvokeRequired )
				this.Invoke( new AddLstLinksItemCallback( AddLstLinksItem ), new object[] { value } );
			else lstLinks.Items.Add( value );
		}
		private void SetLstLinksItem( int index, string value ) {
			if ( lstLinks.InvokeRequired )
				this.Invoke( new SetLstLinksItemCallback( SetLstLinksItem ), new object[] { index, value } );
			else lstLinks.Items[index] = value;
		}
		private void CloseForm() {
			if ( this.InvokeRequired )
				this.Invoke( new CloseFormCallback( CloseForm ) );
			else {
				// Dispose follows Close so the form is released even when it was shown
				// non-modally. The worker's run is over once it gets here.
				isRunning = false;
				this.Close();
				this.Dispose();
			}
		}
		#endregion

		#region Soft Linking
		/// <summary>
		/// Runs on the worker thread and walks the list in order, posting one link per item unless
		/// the run has been aborted.
		/// </summary>
		private void SoftLink() {
			SetCursor( Cursors.WaitCursor );
			SetLstLinksEnabled( false );
			isAborted = false;

			HttpStatusCode status;
			Hashtable post = new Hashtable();
			// One table is reused for every post; only the "node" entry changes per link.
			post.Add( "lastnode_id", parentId );
			post.Add( "node", "" );
			string link;
			for ( int i = 0; i < lstLinks.Items.Count; i++ ) {
				SetLstLinksSelectedIndex( i );
				if ( !isAborted ) {
					//exclude pipe
					link = lstLinks.Items[i].ToString().Replace( "[", "" ).Replace( "]", "" );
					if ( link.IndexOf( "|" ) >= 0 ) link = link.Substring( 0, link.IndexOf( "|" ) );
					//post to server
					post["node"] = link;
					// The item first gets "Soft Linking..." appended, then the status name once
					// TellServer returns, for example "[foo]\tSoft Linking... OK".
					SetLstLinksItem( i, lstLinks.Items[i] + "\tSoft Linking... " );
					status = client.TellServer( client.User.Server, post );
					SetLstLinksItem( i, lstLinks.Items[i] + status.ToString() );
					// A one-second pause between posts; skipped items get neither a post nor a
					// pause.
					Thread.Sleep( 1000 );
				} else SetLstLinksItem( i, lstLinks.Items[i] + "\tSkipped!" );
			}
			// After the loop a final item is added and selected, and the form closes itself
			// whether or not the run was aborted.
			AddLstLinksItem( "Finished Soft Linking!" );
			SetLstLinksSelectedIndex( lstLinks.Items.Count - 1 );
			SetLstLinksEnabled( false );
			SetCursor( Cursors.Default );
			CloseForm();
		}

		private void cmdSoftLink_Click( object sender, EventArgs e ) {
			// One run at a time: a second click or Enter would post every link again.
			if ( isRunning ) return;
			isRunning = true;
			// A background thread does not keep the process alive if the application exits
			// mid-run.
			Thread t = new Thread( SoftLink );
			t.Name = "Soft Linker";
			t.IsBackground = true;
			t.Start();
		}
		#endregion
	}
}
