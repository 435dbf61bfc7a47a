/*
 * Looks up one user's writeups and shows them in a grid, with a second grid of summary statistics
 * worked out from them. Opening the form and the "Get Writeup List" button both start LoadTicker
 * on a background thread. LoadTicker fetches the writeup list through a UserSearchTicker, fills
 * the writeup grid, then calls SetEstimatedReputations. That method lays cached vote data over the
 * rows, fills the gaps with estimated reputations and rewrites the statistics grid. The "Download
 * Writeups" button starts a second thread that fetches each row still holding an estimate, waiting
 * between requests, and then recomputes. Worker threads touch controls only through the Set_/Get_
 * helpers, which hand each call to the UI thread, and the isLoading/isClosing pair keeps the form
 * open until the loader has made its last UI call.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Threading;

namespace E2Explorer {
	/// <summary>
	/// Grid columns and statistics rows are addressed by fixed index throughout, so
	/// SetWriteupsGrid, SetStatisticsGrid and every Set_/Get_ call that names a row or column must
	/// change together.
	/// </summary>
	public class FormUserSearch: Form {
		
		/// <summary>
		/// Milliseconds. DownloadWriteups sleeps this long after each fetch, and LoadTicker uses it
		/// to estimate how long a full download takes.
		/// </summary>
		public const int WaitTimeBetweenDownloads = 2000;
		
		/// <summary>
		/// Supplies the tickers, the request configuration, the database and cache of writeups and
		/// users, and the web browser that the context menu drives.
		/// </summary>
		private E2Client client = null;
		private IContainer components = null;
		private DataGridView gridUserSearch;
		private Label label1;
		private TextBox txtUserName;
		private Button cmdGetUserSearch;
		private TextBox txtDownloadWriteups;
		private Button cmdDownloadWriteups;
		private Panel panel1;
		private Label label6;
		private Label label5;
		private Label label4;
		private Label label3;
		private Label label2;
		private UserSearchTicker ticker;
		private ContextMenuStrip contextMenuStripLinks;
		private ToolStripMenuItem toolStripMenuItemVisitNode;
		private ToolStripMenuItem toolStripMenuItemVisitWriteup;
		/// <summary>
		/// Cell under the last right-click inside the writeup grid. The context menu handlers read
		/// its row and return early while it is null.
		/// </summary>
		private DataGridViewCell clickedCell;
		private ToolStripMenuItem downloadWriteupToolStripMenuItem;
		/// <summary>
		/// Assigned only when the download button is clicked; FormUserSearch_FormClosing aborts it.
		/// </summary>
		private Thread downloadThread;
		/// <summary>
		/// True from the moment a load thread is started until End_Load runs on the UI thread; read
		/// by FormUserSearch_FormClosing.
		/// </summary>
		private bool isLoading;
		/// <summary>
		/// Set when the user closes the form during a load; End_Load then finishes the close.
		/// </summary>
		private bool isClosing;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private TabPage tabPage2;
		private DataGridView gridStatistics;
		private TextBox txtWaitMessage;

		/// <summary>
		/// InitializeComponent must run first, because SetWriteupsGrid and SetStatisticsGrid
		/// configure grids that it creates. All of this runs on the UI thread, so the helpers used
		/// here act directly.
		/// </summary>
		private FormUserSearch(E2Client client) {
			this.InitializeComponent();

			this.client = client;
			
			this.SetWriteupsGrid();
			this.SetStatisticsGrid();
		}

		/// <summary>
		/// The name is in place before the Load event fires, so the first LoadTicker searches for
		/// this user.
		/// </summary>
		public FormUserSearch(E2Client client, string userName) : this(client) {
			this.txtUserName.Text = userName;
		}

		/// <summary>
		/// Builds three columns and sixteen rows with zero values. SetEstimatedReputations writes
		/// by row index: XP 0, Writeups 1, Level 2, Node-Fu 3, Writeup Node-Fu 4, Merit 5, Devotion
		/// 6, Addiction 7, and then Total/Average pairs for Reputation (8, 9), Upvotes (10, 11),
		/// Downvotes (12, 13) and Cools (14, 15). Adding or reordering rows shifts all of these.
		/// </summary>
		private void SetStatisticsGrid() {
			this.gridStatistics.ColumnCount = 3;
			this.gridStatistics.EditMode = DataGridViewEditMode.EditOnEnter;
			this.gridStatistics.AllowUserToAddRows = false;
			this.gridStatistics.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.gridStatistics.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
			this.gridStatistics.CellBorderStyle = DataGridViewCellBorderStyle.Single;
			this.gridStatistics.GridColor = SystemColors.ActiveBorder;
			this.gridStatistics.RowHeadersVisible = true;

			this.gridStatistics.Columns[0].Name = "Statistic";
			this.gridStatistics.Columns[0].ValueType = typeof(System.String);
			
			this.gridStatistics.Columns[1].Name = "Value";
			this.gridStatistics.Columns[1].ValueType = typeof(decimal);
			this.gridStatistics.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridStatistics.Columns[2].Name = "Percent Accuracy";
			this.gridStatistics.Columns[2].ValueType = typeof(decimal);
			this.gridStatistics.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			
			this.gridStatistics.SelectionMode = DataGridViewSelectionMode.CellSelect;
			this.gridStatistics.MultiSelect = false;

			// ReadOnly together with EditOnEnter leaves the cells selectable but not editable.
			this.gridStatistics.ReadOnly = true;
			
			this.GridStatistics_Rows_Add(new object[]{
				"XP",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Writeups",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Level",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Node-Fu",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Writeup Node-Fu",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Merit",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Devotion",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Addiction",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Total Reputation",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Average Reputation",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Total Upvotes",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Average Upvotes",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Total Downvotes",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Average Downvotes",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Total Cools",
				0,
				0.00
			});

			this.GridStatistics_Rows_Add(new object[]{
				"Average Cools",
				0,
				0.00
			});
		}

		/// <summary>
		/// Column indexes used elsewhere are 2 reputation, 3 upvotes, 4 downvotes, 6 node id, 7
		/// writeup id. Column 2 is decimal so that estimates can carry a fractional part.
		/// </summary>
		private void SetWriteupsGrid() {
			this.gridUserSearch.ColumnCount = 9;
			this.gridUserSearch.EditMode = DataGridViewEditMode.EditOnEnter;
			this.gridUserSearch.AllowUserToAddRows = false;
			this.gridUserSearch.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.gridUserSearch.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
			this.gridUserSearch.CellBorderStyle = DataGridViewCellBorderStyle.Single;
			this.gridUserSearch.GridColor = SystemColors.ActiveBorder;
			this.gridUserSearch.RowHeadersVisible = true;

			this.gridUserSearch.Columns[0].Name = "Title";

			this.gridUserSearch.Columns[1].Name = "Type";

			this.gridUserSearch.Columns[2].Name = "Reputation";
			this.gridUserSearch.Columns[2].ValueType = typeof(decimal);
			this.gridUserSearch.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[3].Name = "Upvotes";
			this.gridUserSearch.Columns[3].ValueType = typeof(int);
			this.gridUserSearch.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[4].Name = "Downvotes";
			this.gridUserSearch.Columns[4].ValueType = typeof(int);
			this.gridUserSearch.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[5].Name = "C!s";
			this.gridUserSearch.Columns[5].ValueType = typeof(int);
			this.gridUserSearch.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[6].Name = "Node ID";
			this.gridUserSearch.Columns[6].ValueType = typeof(int);
			this.gridUserSearch.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[7].Name = "Writeup ID";
			this.gridUserSearch.Columns[7].ValueType = typeof(int);
			this.gridUserSearch.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			this.gridUserSearch.Columns[8].Name = "Create Time";
			this.gridUserSearch.Columns[8].ValueType = typeof(DateTime);
			this.gridUserSearch.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			
			this.gridUserSearch.SelectionMode = DataGridViewSelectionMode.CellSelect;
			this.gridUserSearch.MultiSelect = false;

			this.gridUserSearch.ReadOnly = true;
		}

		/// <summary>
		/// Runs on a background thread, so every control access goes through the marshalling
		/// helpers. Controls are disabled and the wait message is shown before the server request,
		/// and they are restored afterwards.
		/// </summary>
		private void LoadTicker() {
			this.Set_Cursor(Cursors.WaitCursor);
			this.Set_CmdGetUserSearch_Enabled(false);
			this.Set_CmdDownloadWriteups_Enabled(false);
			this.Set_GridUserSearch_Enabled(false);
			this.Set_TxtUserName_Enabled(false);
			this.Set_TxtWaitMessage_Visible(true);
			
			this.GridUserSearch_Rows_Clear();

			// The search covers the name currently in the text box, sorted by "rep".
			this.ticker = new UserSearchTicker(this.client, (XmlInterfacesTicker) this.client.Tickers[Ticker.TickerType.Interfaces], false);
			this.ticker.ParameterNoLimit = 0;
			this.ticker.ParameterSort = "rep";
			this.ticker.ParameterSearchUser = this.txtUserName.Text;
			
			// The request timeout is tripled for this request only and put back straight after it.
			// The configuration object is shared through the client, so other requests see the
			// longer timeout while this one runs.
			int oldRequestTimeout = this.client.Configurations.RequestTimeout;
			this.client.Configurations.RequestTimeout = oldRequestTimeout * 3;
			
			this.ticker.RequestFromServer();
			
			this.client.Configurations.RequestTimeout = oldRequestTimeout;

			this.Set_GridUserSearch_Enabled(false);
			this.Set_GridUserSearch_Enabled(false);
			
			object[] newRow;
			int minReputation = Int32.MaxValue;
			int maxReputation = Int32.MinValue;
			
			int index = 0;
			// Each writeup becomes one row in the column order set up by SetWriteupsGrid.
			// Reputation and vote counts come straight from the ticker, and
			// SetEstimatedReputations may replace them right after.
			foreach(UserSearchWriteUp userSearchWriteUp in this.ticker.WriteUps) {
				newRow = new object[]{
					userSearchWriteUp.WriteUp.Title,
					userSearchWriteUp.WriteUpType,
					DataFormatter.ConvertToDecimal(userSearchWriteUp.ReputationWithoutLookup),
					userSearchWriteUp.UpVotesWithoutLookup,
					userSearchWriteUp.DownVotesWithoutLookup,
					userSearchWriteUp.Cools,
					userSearchWriteUp.Parent.NodeId,
					userSearchWriteUp.WriteUp.NodeId,
					userSearchWriteUp.CreateTime
				};
				
				this.GridUserSearch_Rows_Add(newRow);
				this.Set_GridUserSearch_Rows_Selected(index, 2, true);

				// Writeups are counted toward the range only when both vote counts are
				// non-negative.
				if( (userSearchWriteUp.ReputationWithoutLookup > maxReputation) && (userSearchWriteUp.UpVotesWithoutLookup >= 0) && (userSearchWriteUp.DownVotesWithoutLookup >= 0) ) {
					maxReputation = userSearchWriteUp.ReputationWithoutLookup;
				}

				if( (userSearchWriteUp.ReputationWithoutLookup < minReputation) && (userSearchWriteUp.UpVotesWithoutLookup >= 0) && (userSearchWriteUp.DownVotesWithoutLookup >= 0) ) {
					minReputation = userSearchWriteUp.ReputationWithoutLookup;
				}

				index++;
			}
			
			// Runs after every row is added, because it walks the whole grid and matches rows to
			// cached writeups by writeup id.
			this.SetEstimatedReputations();

			// Seconds for a full download: rows × 1.1 × the wait between downloads. For example,
			// 120 rows × 1.1 × 2000 / 1000 = 264 seconds, which Set_TxtDownloadWriteUps shows as 5
			// minutes.
			this.Set_TxtDownloadWriteUps(((decimal) this.ticker.WriteUps.Count) * ((decimal) 1.1) * ((decimal) FormUserSearch.WaitTimeBetweenDownloads) / ((decimal) 1000));
			this.Set_CmdGetUserSearch_Enabled(true);
			this.Set_CmdDownloadWriteups_Enabled(true);
			this.Set_GridUserSearch_Enabled(true);
			this.Set_TxtUserName_Enabled(true);
			this.Set_TxtWaitMessage_Visible(false);

			this.Grid_UserSearch_AutoResizeColumns();
			
			this.Set_Cursor(Cursors.Default);
			// Comes last so that a close requested during the load happens only after all the UI
			// calls above have finished.
			this.End_Load();
		}

		/// <summary>
		/// Builds the reputation column and the statistics grid from the writeups that the local
		/// database holds for the user named in the text box. A cached node counts as "voted" when
		/// it has any upvotes or downvotes, and only voted nodes feed the rep range, totals and
		/// averages. Cools are summed over all cached nodes. Called by LoadTicker, by
		/// DownloadWriteups and by the single-writeup download.
		/// </summary>
		private void SetEstimatedReputations() {
			int minReputation = Int32.MaxValue;
			int maxReputation = Int32.MinValue;
			
			int totalNodes = 0;
			int totalNodesWithVotes = 0;
			int totalRep = 0;
			int totalUpVotes = 0;
			int totalDownVotes = 0;
			int totalCools = 0;
			
			decimal meanReputation = 0;
			
			ArrayList userWriteUps = this.client.Database.GetWriteUpsByUser(this.txtUserName.Text);
			foreach(CachedNode cachedNode in userWriteUps) {

				// The min and max range ignores unvoted cached nodes, because their reputation
				// carries no vote data.
				if( (cachedNode.Reputation < minReputation) && ((cachedNode.UpVotes > 0) || (cachedNode.DownVotes > 0)) ) {
					minReputation = cachedNode.Reputation;
				}
				
				if( (cachedNode.Reputation > maxReputation) && ((cachedNode.UpVotes > 0) || (cachedNode.DownVotes > 0)) ) {
					maxReputation = cachedNode.Reputation;
				}

				if( (cachedNode.UpVotes > 0) || (cachedNode.DownVotes > 0) ) {
					totalNodesWithVotes++;
					totalRep += cachedNode.Reputation;
					totalUpVotes += cachedNode.UpVotes;
					totalDownVotes += cachedNode.DownVotes;
				}
				
				totalCools += cachedNode.Cools;
				
				totalNodes++;
			}
			
			// With no voted cached nodes the minimum defaults to 1, so estimates start at 0.0001.
			if(minReputation == Int32.MaxValue) {
				minReputation = 1;
			}
			
			if(maxReputation == Int32.MinValue) {
				maxReputation = 2;
			}
			
			// Estimates start just below the lowest known reputation and grow by 0.0001 per row.
			decimal lastReputation = (decimal) (minReputation - 1);
			
			// Walks from the last row up. A known row resets the running value to its own
			// reputation. For example, with a minimum of 3, the last row (unknown) gets 2.0001,
			// the row above it (unknown) gets 2.0002, a known row of 5 resets the value to 5, and
			// the next unknown row up gets 5.0001.
			for(int i=this.gridUserSearch.Rows.Count - 1; i>=0; i--) {
				// Any exception on a row, such as a failed cast of the writeup id, leaves that row
				// as it was and moves on to the next.
				try {
					this.Set_GridUserSearch_Rows_Selected(i, 2, true);

					lastReputation += DataFormatter.ConvertToDecimal(0.0001);
					
					// Writeup id, column 7, is the key used to match cached nodes.
					int nodeId = (int) this.Get_GridUserSearch_Cell(i, 7);
					
					// The first cached node with this id overwrites reputation and votes. Rows
					// with no match keep the ticker values.
					foreach(CachedNode cachedNode in userWriteUps) {
						if(cachedNode.NodeId == nodeId) {
							this.Set_GridUserSearch_Cell(i, 2, DataFormatter.ConvertToDecimal(cachedNode.Reputation));
							this.Set_GridUserSearch_Cell(i, 3, cachedNode.UpVotes);
							this.Set_GridUserSearch_Cell(i, 4, cachedNode.DownVotes);
							break;
						}
					}

					// if we've downloaded this
					//
					if( 
						( (DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(i, 3)) > 0) &&
						  (0 == DataFormatter.ConvertToDecimal(DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(i, 3))) - DataFormatter.ConvertToDecimal(this.Get_GridUserSearch_Cell(i, 3)))
						) ||
						( (DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(i, 4)) > 0) &&
						  (0 == DataFormatter.ConvertToDecimal(DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(i, 4)) - DataFormatter.ConvertToDecimal(this.Get_GridUserSearch_Cell(i, 4))))
						)
					  )
					{
						// A row whose upvote or downvote cell holds a positive whole number counts
						// as known. Its reputation becomes the base for the estimates above it,
						// and the white background matches the key panel's "Last Known Rep".
						lastReputation = DataFormatter.ConvertToDecimal(this.Get_GridUserSearch_Cell(i, 2));
					
						this.Set_GridUserSearch_Cell_BackColor(i, 2, Color.White);
					}
					else {
						// The fractional estimate marks the row as not yet known, and
						// DownloadWriteups picks rows by exactly that fractional part. The pink
						// background matches "Estimated Rep" in the key panel.
						this.Set_GridUserSearch_Cell(i, 2, lastReputation);

						this.Set_GridUserSearch_Cell_BackColor(i, 2, Color.LightPink);
					}
				}
				catch(Exception) {
				}
			}
			
			// correct anomalous +0.5 values
			//
			if(this.gridUserSearch.Rows.Count > 0) {
				// Goes through the upvote column from top to bottom. A fractional value greater
				// than the last whole value seen is replaced by that whole value, and only whole
				// values become the new comparison value. For example, 4, 4.5, 3 becomes 4, 4, 3.
				decimal lastValue = this.Get_GridUserSearch_Cell(0, 3);
				
				for(int i=1; i<this.gridUserSearch.Rows.Count; i++) {
					decimal currentValue = this.Get_GridUserSearch_Cell(i, 3);
					if( (currentValue > lastValue) && (currentValue != System.Math.Floor(currentValue)) ) {
						this.Set_GridUserSearch_Cell(i, 3, lastValue);
					}
					
					if(currentValue == System.Math.Floor(currentValue)) {
						lastValue = currentValue;
					}
				}
			}

			decimal writeupsPercent = 0;
			decimal averageReputationPercent = 0;
			
			// Profile data comes from the cache entry of type "user" with this name. If there is
			// none, or its NodeId is not positive, the node is fetched from the server by title
			// and wrapped in a CachedNode.
			CachedNode userBaselineNode = new CachedNode();
			ArrayList cachedUserBaselineNodes = this.client.Cache.GetNodes(this.txtUserName.Text, "user");
			if(cachedUserBaselineNodes.Count > 0 ) {
				userBaselineNode = (CachedNode) cachedUserBaselineNodes[0];
			}
			if(userBaselineNode.NodeId <= 0) {
				Node nUserBaselineNode = new Node(this.client);
				nUserBaselineNode.Title = this.txtUserName.Text;
				nUserBaselineNode.RequestFromServer();
				
				nUserBaselineNode = Node.CreateInstance(this.client, nUserBaselineNode);

				userBaselineNode = new CachedNode(this.client, nUserBaselineNode);
			}
			
			if(userBaselineNode.NodeId > 0) {
				if(userBaselineNode.WriteUpCount > 0) {
					// Share of the profile's writeup count covered by cache. For example, 30 voted
					// cached nodes of 120 writeups gives 25. averageReputationPercent counts all
					// cached nodes, voted or not.
					writeupsPercent           = ((decimal) totalNodesWithVotes / (decimal) userBaselineNode.WriteUpCount) * (decimal) 100;
					averageReputationPercent  = ((decimal) totalNodes / (decimal) userBaselineNode.WriteUpCount) * (decimal) 100;
				}

				this.Set_GridStatistics_Cell(0, 1, userBaselineNode.Experience);
				this.Set_GridStatistics_Cell(0, 2, (decimal) 100.00);
				this.Set_GridStatistics_Cell(1, 1, userBaselineNode.WriteUpCount);
				this.Set_GridStatistics_Cell(1, 2, (decimal) 100.00);
				this.Set_GridStatistics_Cell(2, 1, userBaselineNode.UserLevel);
				this.Set_GridStatistics_Cell(2, 2, (decimal) 100.00);
				if(userBaselineNode.WriteUpCount > 0) {
					// Node-Fu is XP divided by writeup count, rounded to 2 places. For example,
					// 1500 / 120 gives 12.5.
					this.Set_GridStatistics_Cell(3, 1, Math.Round( ((decimal) userBaselineNode.Experience) / ((decimal) userBaselineNode.WriteUpCount), 2));
					this.Set_GridStatistics_Cell(3, 2, (decimal) 100.00);
				}
				else {
					this.Set_GridStatistics_Cell(3, 1, (decimal) 0.00);
					this.Set_GridStatistics_Cell(3, 2, (decimal) 0.00);
				}
			}
			else {
				// With no user node, Level is shown as 1 and its percent column as 1/12 × 100,
				// rounded to 8.33.
				this.Set_GridStatistics_Cell(0, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(0, 2, (decimal) 0.00);
				this.Set_GridStatistics_Cell(1, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(1, 2, (decimal) 0.00);
				this.Set_GridStatistics_Cell(2, 1, 1);
				this.Set_GridStatistics_Cell(2, 2, Math.Round(((decimal) 1 / (decimal) 12) * (decimal) 100, 2));
				this.Set_GridStatistics_Cell(3, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(3, 2, (decimal) 0.00);
			}
			
			if(totalNodesWithVotes > 0) {
				// Reputation plus 10 per cool, divided by the number of voted nodes, to 4 places.
				// For example, rep 60 and 3 cools over 20 voted nodes gives (60 + 30) / 20 = 4.5.
				this.Set_GridStatistics_Cell(4, 1, (Math.Round(((decimal) totalRep + ((decimal) 10) * ((decimal) totalCools)) / ((decimal) totalNodesWithVotes), 4)));
				this.Set_GridStatistics_Cell(4, 2, Math.Round(writeupsPercent, 2));
			}
			else {
				this.Set_GridStatistics_Cell(4, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(4, 2, (decimal) 0.00);
			}
			
			// Each voted reputation is added four times, and then entries are removed from both
			// ends of the list in the order the database returned them. The loop limit Count/4 is
			// recomputed after each removal. For example, reps 2, 5, 8 make 12 entries. The first
			// pass (12/4 = 3) removes one from each end, leaving 10; the second pass (10/4 = 2)
			// leaves 8; the third stops, since 8/4 = 2. The remaining 2, 2, 5, 5, 5, 5, 8, 8
			// average 5.
			ArrayList allReputations = new ArrayList();
			foreach(CachedNode cachedNode in userWriteUps) {
				if( (cachedNode.UpVotes > 0) || (cachedNode.DownVotes > 0) ) {
					for(int i=0; i<4; i++) {
						allReputations.Add(cachedNode.Reputation);
					}
				}
			}
			
			for(int i=0; i<allReputations.Count/4; i++) {
				allReputations.RemoveAt(0);
				allReputations.RemoveAt(allReputations.Count-1);
			}
			
			if(allReputations.Count > 0) {
				int reputationSum = 0;
				foreach(int reputation in allReputations) {
					reputationSum += reputation;
				}
				
				// meanReputation stays 0 when no voted nodes exist, which makes the Devotion and
				// Addiction rows below come out as 0.
				meanReputation = Math.Round( ((decimal) reputationSum) / ((decimal) allReputations.Count), 2);
				this.Set_GridStatistics_Cell(5, 1, Math.Round(meanReputation, 2));
				this.Set_GridStatistics_Cell(5, 2, Math.Round(writeupsPercent, 2));
			}
			else {
				this.Set_GridStatistics_Cell(5, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(5, 2, (decimal) 0.00);
			}
			
			// Devotion is the trimmed mean times the number of voted nodes.
			this.Set_GridStatistics_Cell(6, 1, Math.Round(meanReputation * ((decimal) totalNodesWithVotes), 2));
			this.Set_GridStatistics_Cell(6, 2, Math.Round(writeupsPercent, 2));

			if(userBaselineNode.NodeId > 0) {
				TimeSpan numberOfDays = DateTime.Now - userBaselineNode.CreateTime;
				// Addiction is Devotion spread over the days since the user node's CreateTime. For
				// example, 100 over 50 days gives 2.
				decimal meritPerDay = (meanReputation * ((decimal) totalNodesWithVotes)) / ((decimal) numberOfDays.TotalDays);
				
				this.Set_GridStatistics_Cell(7, 1, Math.Round(meritPerDay, 2));
				this.Set_GridStatistics_Cell(7, 2, Math.Round(writeupsPercent, 2));
			}
			else {
				this.Set_GridStatistics_Cell(7, 1, (decimal) 0.00);
				this.Set_GridStatistics_Cell(7, 2, (decimal) 0.00);
			}
			
			// Rows 8 to 13 total and average over voted nodes only. Their percent column is
			// writeupsPercent, and averages fall back to 0 when nothing was voted.
			this.Set_GridStatistics_Cell(8, 1, totalRep);
			this.Set_GridStatistics_Cell(8, 2, Math.Round(writeupsPercent, 2));
			
			this.Set_GridStatistics_Cell(9, 1, (totalNodesWithVotes > 0) ? Math.Round(((decimal) totalRep) / ((decimal) totalNodesWithVotes), 2) : (decimal) 0.00);
			this.Set_GridStatistics_Cell(9, 2, Math.Round(writeupsPercent, 2));
			
			this.Set_GridStatistics_Cell(10, 1, totalUpVotes);
			this.Set_GridStatistics_Cell(10, 2, Math.Round(writeupsPercent, 2));
			
			this.Set_GridStatistics_Cell(11, 1, (totalNodesWithVotes > 0) ? Math.Round(((decimal) totalUpVotes) / ((decimal) totalNodesWithVotes), 2) : (decimal) 0.00);
			this.Set_GridStatistics_Cell(11, 2, Math.Round(writeupsPercent, 2));
			
			this.Set_GridStatistics_Cell(12, 1, totalDownVotes);
			this.Set_GridStatistics_Cell(12, 2, Math.Round(writeupsPercent, 2));
			
			this.Set_GridStatistics_Cell(13, 1, (totalNodesWithVotes > 0) ? Math.Round(((decimal) totalDownVotes) / ((decimal) totalNodesWithVotes), 2) : (decimal) 0.00);
			this.Set_GridStatistics_Cell(13, 2, Math.Round(writeupsPercent, 2));
			
			// Cools are counted over every cached node, so these two rows use
			// averageReputationPercent and divide by totalNodes.
			this.Set_GridStatistics_Cell(14, 1, totalCools);
			this.Set_GridStatistics_Cell(14, 2, Math.Round(averageReputationPercent, 2));
			
			this.Set_GridStatistics_Cell(15, 1, (totalNodes > 0) ? Math.Round(((decimal) totalCools) / ((decimal) totalNodes), 2) : (decimal) 0.00);
			this.Set_GridStatistics_Cell(15, 2, Math.Round(averageReputationPercent, 2));
		}

		/// <summary>
		/// isLoading is set on the UI thread before the thread starts, so a close that arrives at
		/// any point during the load is deferred. The background flag keeps this thread from
		/// holding the process open.
		/// </summary>
		private void formUserSearch_Load(object sender, EventArgs e) {
			this.isLoading = true;
			Thread loadTicker = new Thread(new ThreadStart(this.LoadTicker));
			loadTicker.Priority = ThreadPriority.AboveNormal;
			loadTicker.IsBackground = true;
			loadTicker.Start();
		}

		/// <summary>
		/// Every helper below follows one pattern. Called off the UI thread, it re-invokes itself
		/// through Invoke, which blocks until the UI thread has run it; on the UI thread, it
		/// touches the control directly.
		/// </summary>
		private delegate void GridUserSearch_Rows_Clear_Callback();
		private void GridUserSearch_Rows_Clear() {
			if( this.gridUserSearch.InvokeRequired ) {
				GridUserSearch_Rows_Clear_Callback d = new GridUserSearch_Rows_Clear_Callback(GridUserSearch_Rows_Clear);
				this.Invoke(d);
			} else {
				this.gridUserSearch.Rows.Clear();
				// The cell right-clicked before is gone with its row.
				this.clickedCell = null;
			}
		}

		private delegate void End_Load_Callback();
		/// <summary>
		/// The loader's last call: a close asked for while it ran is carried out now.
		/// </summary>
		private void End_Load() {
			// Runs on the UI thread, so the flag change and the close do not race
			// FormUserSearch_FormClosing.
			if( this.InvokeRequired ) {
				End_Load_Callback d = new End_Load_Callback(End_Load);
				this.Invoke(d);
			} else {
				this.isLoading = false;
				if( this.isClosing ) this.Close();
			}
		}

		private delegate void Set_TxtDownloadWriteUps_Callback(decimal waitSeconds);
		private void Set_TxtDownloadWriteUps(decimal waitSeconds) {
			if( this.txtDownloadWriteups.InvokeRequired ) {
				Set_TxtDownloadWriteUps_Callback d = new Set_TxtDownloadWriteUps_Callback(Set_TxtDownloadWriteUps);
				this.Invoke(d, new object[]{waitSeconds});
			} else {
				// Minutes are rounded up, so for example 264 seconds is shown as 5.
				this.txtDownloadWriteups.Text = "Click the 'Download Writeups' button below to see if you've voted on any of this user's writeups. If so, the reputations and vote information will be filled in or updated for you. NOTE: This may take " + Math.Ceiling(waitSeconds / 60) + " or more minutes to complete.";
			}
		}

		private delegate decimal Get_GridUserSearch_Cell_Callback(int row, int column);
		/// <summary>
		/// Both the direct path and the marshalled path return the cell value converted by
		/// DataFormatter.ConvertToDecimal. The marshalled path unboxes the decimal that Invoke
		/// returns.
		/// </summary>
		private decimal Get_GridUserSearch_Cell(int row, int column) {
			if( this.gridUserSearch.InvokeRequired ) {
				Get_GridUserSearch_Cell_Callback d = new Get_GridUserSearch_Cell_Callback(Get_GridUserSearch_Cell);
				return (decimal) this.Invoke(d, new object[]{row, column});
			} else {
				return DataFormatter.ConvertToDecimal(this.gridUserSearch.Rows[row].Cells[column].Value);
			}
		}

		private delegate void Set_GridUserSearch_Cell_BackColor_Callback(int row, int column, Color color);
		private void Set_GridUserSearch_Cell_BackColor(int row, int column, Color color) {
			if( this.gridUserSearch.InvokeRequired ) {
				Set_GridUserSearch_Cell_BackColor_Callback d = new Set_GridUserSearch_Cell_BackColor_Callback(Set_GridUserSearch_Cell_BackColor);
				this.Invoke(d, new object[]{row, column, color});
			} else {
				 this.gridUserSearch.Rows[row].Cells[column].Style.BackColor = color;
			}
		}

		private delegate void Set_GridStatistics_Cell_Callback(int row, int column, object value);
		private void Set_GridStatistics_Cell(int row, int column, object value) {
			if( this.gridStatistics.InvokeRequired ) {
				Set_GridStatistics_Cell_Callback d = new Set_GridStatistics_Cell_Callback(Set_GridStatistics_Cell);
				this.Invoke(d, new object[]{row, column, value});
			} else {
				// Only int, decimal, double and string values are written. A value of any other
				// type leaves the cell unchanged.
				if(value is System.Int32)
					this.gridStatistics.Rows[row].Cells[column].Value = value as System.Int32? ;
				else if(value is System.Decimal)
					this.gridStatistics.Rows[row].Cells[column].Value = value as System.Decimal? ;
				else if(value is System.Double)
					this.gridStatistics.Rows[row].Cells[column].Value = value as System.Double? ;
				else if(value is System.String)
					this.gridStatistics.Rows[row].Cells[column].Value = value as System.String;
			}
		}

		private delegate void Set_GridUserSearch_Cell_Callback(int row, int column, object value);
		private void Set_GridUserSearch_Cell(int row, int column, object value) {
			if( this.gridUserSearch.InvokeRequired ) {
				Set_GridUserSearch_Cell_Callback d = new Set_GridUserSearch_Cell_Callback(Set_GridUserSearch_Cell);
				this.Invoke(d, new object[]{row, column, value});
			} else {
				// Only int and decimal values are written, and any other type is dropped. Writing
				// a decimal into the int-typed vote columns is how the fractional values reach
				// them.
				if(value is System.Int32)
					this.gridUserSearch.Rows[row].Cells[column].Value = value as System.Int32? ;
				else if(value is System.Decimal)
					this.gridUserSearch.Rows[row].Cells[column].Value = value as System.Decimal? ;
			}
		}

		private delegate void Grid_UserSearch_AutoResizeColumns_Callback();
		private void Grid_UserSearch_AutoResizeColumns() {
			if( this.gridUserSearch.InvokeRequired ) {
				Grid_UserSearch_AutoResizeColumns_Callback d = new Grid_UserSearch_AutoResizeColumns_Callback(Grid_UserSearch_AutoResizeColumns);
				// Resizing columns to content runs after all rows are filled, as the last step of
				// LoadTicker.
				this.gridUserSearch.Invoke(d);
			} else {
				this.gridUserSearch.AutoResizeColumns();
			}
		}

		private delegate void Set_GridUserSearch_Enabled_Callback(bool isEnabled);
		private void Set_GridUserSearch_Enabled(bool isEnabled) {
			if( this.gridUserSearch.InvokeRequired ) {
				Set_GridUserSearch_Enabled_Callback d = new Set_GridUserSearch_Enabled_Callback(Set_GridUserSearch_Enabled);
				this.gridUserSearch.Invoke(d, new object[]{isEnabled});
			} else {
				this.gridUserSearch.Enabled = isEnabled;
			}
		}

		private delegate void Set_TxtUserName_Enabled_Callback(bool isEnabled);
		private void Set_TxtUserName_Enabled(bool isEnabled) {
			if( this.txtUserName.InvokeRequired ) {
				Set_TxtUserName_Enabled_Callback d = new Set_TxtUserName_Enabled_Callback(Set_TxtUserName_Enabled);
				this.txtUserName.Invoke(d, new object[]{isEnabled});
			} else {
				this.txtUserName.Enabled = isEnabled;
			}
		}

		private delegate void Set_CmdGetUserSearch_Enabled_Callback(bool isEnabled);
		private void Set_CmdGetUserSearch_Enabled(bool isEnabled) {
			if( this.cmdGetUserSearch.InvokeRequired ) {
				Set_CmdGetUserSearch_Enabled_Callback d = new Set_CmdGetUserSearch_Enabled_Callback(Set_CmdGetUserSearch_Enabled);
				this.cmdGetUserSearch.Invoke(d, new object[]{isEnabled});
			} else {
				this.cmdGetUserSearch.Enabled = isEnabled;
			}
		}

		private delegate void Set_CmdDownloadWriteups_Enabled_Callback(bool isEnabled);
		private void Set_CmdDownloadWriteups_Enabled(bool isEnabled) {
			if( this.cmdDownloadWriteups.InvokeRequired ) {
				Set_CmdDownloadWriteups_Enabled_Callback d = new Set_CmdDownloadWriteups_Enabled_Callback(Set_CmdDownloadWriteups_Enabled);
				this.cmdDownloadWriteups.Invoke(d, new object[]{isEnabled});
			} else {
				this.cmdDownloadWriteups.Enabled = isEnabled;
			}
		}

		private delegate void Set_Cursor_Callback(Cursor cursor);
		private void Set_Cursor(Cursor cursor) {
			if( this.InvokeRequired ) {
				Set_Cursor_Callback d = new Set_Cursor_Callback(Set_Cursor);
				this.Invoke(d, new object[]{cursor});
			} else {
				this.Cursor = cursor;
			}
		}

		private delegate void Set_TxtWaitMessage_Visible_Callback(bool isVisible);
		private void Set_TxtWaitMessage_Visible(bool isVisible) {
			// Checks and invokes through the grid control, which lives on the same UI thread as
			// the wait message box.
			if( this.gridUserSearch.InvokeRequired ) {
				Set_TxtWaitMessage_Visible_Callback d = new Set_TxtWaitMessage_Visible_Callback(Set_TxtWaitMessage_Visible);
				this.gridUserSearch.Invoke(d, new object[]{isVisible});
			} else {
				this.txtWaitMessage.Visible = isVisible;
			}
		}

		private delegate void Set_GridUserSearch_Rows_Selected_Callback(int row, int column, bool isSelected);
		private void Set_GridUserSearch_Rows_Selected(int row, int column, bool isSelected) {
			if( this.gridUserSearch.InvokeRequired ) {
				Set_GridUserSearch_Rows_Selected_Callback d = new Set_GridUserSearch_Rows_Selected_Callback(Set_GridUserSearch_Rows_Selected);
				this.gridUserSearch.Invoke(d, new object[]{row, column, isSelected});
			} else {
				this.gridUserSearch.Rows[row].Cells[column].Selected = isSelected;
			}
		}

		private delegate void GridUserSearch_Rows_Add_Callback(object[] row);
		private void GridUserSearch_Rows_Add(object[] row) {
			if( this.gridUserSearch.InvokeRequired ) {
				GridUserSearch_Rows_Add_Callback d = new GridUserSearch_Rows_Add_Callback(GridUserSearch_Rows_Add);
				this.gridUserSearch.Invoke(d, new object[]{row});
			} else {
				this.gridUserSearch.Rows.Add(row);
			}
		}

		private delegate void GridStatistics_Rows_Add_Callback(object[] row);
		private void GridStatistics_Rows_Add(object[] row) {
			if( this.gridUserSearch.InvokeRequired ) {
				GridStatistics_Rows_Add_Callback d = new GridStatistics_Rows_Add_Callback(GridStatistics_Rows_Add);
				this.gridStatistics.Invoke(d, new object[]{row});
			} else {
				this.gridStatistics.Rows.Add(row);
			}
		}

		private void txtUserName_TextChanged(object sender, EventArgs e) {
			// The rows on screen still belong to the previous search. The button comes back on
			// only when LoadTicker or DownloadWriteups finishes.
			this.cmdDownloadWriteups.Enabled = false;
		}

		private void cmdGetUserSearch_Click(object sender, EventArgs e) {
			// Does the same as the Load handler, for the name now in the text box.
			this.isLoading = true;
			Thread loadTicker = new Thread(new ThreadStart(this.LoadTicker));
			loadTicker.Priority = ThreadPriority.AboveNormal;
			loadTicker.IsBackground = true;
			loadTicker.Start();
		}

		private void cmdDownloadWriteups_Click(object sender, EventArgs e) {
			// This thread does not set isLoading, so closing the form during a download goes
			// through the abort in FormUserSearch_FormClosing.
			this.downloadThread = new Thread(new ThreadStart(this.DownloadWriteups));
			this.downloadThread.Priority = ThreadPriority.Normal;
			this.downloadThread.IsBackground = true;
			this.downloadThread.Start();
		}
		
		/// <summary>
		/// Background pass over every row. Only rows whose reputation has a fractional part,
		/// meaning estimates, are fetched. Whole reputations are skipped with no wait.
		/// </summary>
		private void DownloadWriteups() {
			this.Set_GridUserSearch_Enabled(false);
			this.Set_TxtUserName_Enabled(false);
			this.Set_CmdDownloadWriteups_Enabled(false);
			this.Set_CmdGetUserSearch_Enabled(false);

			for(int i=0; i<this.gridUserSearch.Rows.Count; i++) {
				try {
					this.Set_GridUserSearch_Rows_Selected(i, 2, true);

					decimal rep = DataFormatter.ConvertToDecimal(this.Get_GridUserSearch_Cell(i, 2));
					if( 0 != (rep - System.Math.Floor(rep)) ) {
						int nodeId = DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(i, 7));
						
						Node n = NodeBase.CreateInstance(this.client);
						n.NodeId = nodeId;
						n.RequestFromServer();
						
						// Values are updated only when the first writeup of the fetched node has
						// votes. Otherwise the row keeps its pink estimate.
						E2Node e2Node = Node.CreateInstance(this.client, n) as E2Node;
						
						if(e2Node != null) {
							if( (e2Node.WriteUps[0].UpVotes > 0) || (e2Node.WriteUps[0].DownVotes > 0) ) {
								this.Set_GridUserSearch_Cell(i, 2, DataFormatter.ConvertToDecimal(e2Node.WriteUps[0].Reputation));
								this.Set_GridUserSearch_Cell(i, 3, e2Node.WriteUps[0].UpVotes);
								this.Set_GridUserSearch_Cell(i, 4, e2Node.WriteUps[0].DownVotes);
								this.Set_GridUserSearch_Cell_BackColor(i, 2, Color.White);
							}
						}
						
						// The pause follows each fetch that completes. An exception during the
						// fetch goes to the catch and skips the pause.
						Thread.Sleep(FormUserSearch.WaitTimeBetweenDownloads);
					}
				}
				catch(Exception) {
				}
			}
			
			// Re-estimates after the loop, so rows fetched with votes become bases for their
			// unknown neighbours.
			this.SetEstimatedReputations();
			
			this.Set_GridUserSearch_Enabled(true);
			this.Set_TxtUserName_Enabled(true);
			this.Set_CmdDownloadWriteups_Enabled(true);
			this.Set_CmdGetUserSearch_Enabled(true);
		}

		private void toolStripMenuItemVisitNode_Click(object sender, EventArgs e) {
			if( this.clickedCell == null ) return;
			int rowIndex = this.clickedCell.RowIndex;
			
			// Visit Node uses the node id in column 6. Visit Writeup uses the writeup id in column
			// 7 with the same URL form.
			int nodeId = DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(rowIndex, 6));

			this.client.UserInterface.WebBrowser.Navigate("myapp://blank.htm?op=load&node_id=" + nodeId);
		}

		private void toolStripMenuItemVisitWriteup_Click(object sender, EventArgs e) {
			if( this.clickedCell == null ) return;
			int rowIndex = this.clickedCell.RowIndex;
				
			int writeupId = DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(rowIndex, 7));

			this.client.UserInterface.WebBrowser.Navigate("myapp://blank.htm?op=load&node_id=" + writeupId);
		}

		private void downloadWriteupToolStripMenuItem_Click(object sender, EventArgs e) {
			if( this.clickedCell == null ) return;
			int rowIndex = this.clickedCell.RowIndex;
			
			int writeupId = DataFormatter.ConvertToInt32(this.Get_GridUserSearch_Cell(rowIndex, 7));

			// Runs on the UI thread, so the form waits while the server request is made. Estimates
			// are recomputed only when the fetched writeup has votes.
			Node n = NodeBase.CreateInstance(this.client);
			n.NodeId = writeupId;
			n.RequestFromServer();
			
			E2Node e2Node = Node.CreateInstance(this.client, n) as E2Node;
						
			if(e2Node != null) {
				if( (e2Node.WriteUps[0].UpVotes > 0) || (e2Node.WriteUps[0].DownVotes > 0) ) {
					this.Set_GridUserSearch_Cell(rowIndex, 2, DataFormatter.ConvertToDecimal(e2Node.WriteUps[0].Reputation));
					this.Set_GridUserSearch_Cell(rowIndex, 3, e2Node.WriteUps[0].UpVotes);
					this.Set_GridUserSearch_Cell(rowIndex, 4, e2Node.WriteUps[0].DownVotes);
					this.Set_GridUserSearch_Cell_BackColor(rowIndex, 2, Color.White);
					this.SetEstimatedReputations();
				}
			}
		}

		private void gridUserSearch_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
			if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0) {
				// The right-clicked cell is stored so the context menu handlers know which row to
				// act on. Header clicks have index -1.
				this.clickedCell = this.gridUserSearch.Rows[e.RowIndex].Cells[e.ColumnIndex];
			}
		}
		
		/// <summary>
		/// A right-click outside every cell clears clickedCell, so the menu items do nothing.
		/// </summary>
		private void gridUserSearch_MouseDown(object sender, MouseEventArgs e) {
			// Raised before CellMouseDown: a right-click outside the cells leaves no cell to act on.
			if (e.Button == MouseButtons.Right) {
				this.clickedCell = null;
			}
		}
		
		private void FormUserSearch_FormClosing(object sender, FormClosingEventArgs e) {
			if( this.isLoading && e.CloseReason == CloseReason.UserClosing ) {
				// The loader still calls into the form, so the form is hidden and the loader closes
				// it when it has finished.
				this.isClosing = true;
				this.Hide();
				e.Cancel = true;
				return;
			}
			// Aborts a running download. If no download was ever started, downloadThread is null,
			// and the empty catch absorbs the exception that follows.
			try {
				this.downloadThread.Abort();
			}
			catch {
			}
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Disposes only the designer-created components container when disposing; the base
			// form disposes its controls.
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(E2Explorer.FormUserSearch));
			this.gridUserSearch = new System.Windows.Forms.DataGridView();
			this.contextMenuStripLinks = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemVisitNode = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemVisitWriteup = new System.Windows.Forms.ToolStripMenuItem();
			this.downloadWriteupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.cmdGetUserSearch = new System.Windows.Forms.Button();
			this.txtDownloadWriteups = new System.Windows.Forms.TextBox();
			this.cmdDownloadWriteups = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.txtWaitMessage = new System.Windows.Forms.TextBox();
			this.gridStatistics = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.gridUserSearch)).BeginInit();
			this.contextMenuStripLinks.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridStatistics)).BeginInit();
			this.SuspendLayout();
			// 
			// gridUserSearch
			// 
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.gridUserSearch.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.gridUserSearch.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridUserSearch.ContextMenuStrip = this.contextMenuStripLinks;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.gridUserSearch.DefaultCellStyle = dataGridViewCellStyle2;
			this.gridUserSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridUserSearch.Location = new System.Drawing.Point(3, 3);
			this.gridUserSearch.Name = "gridUserSearch";
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.gridUserSearch.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.gridUserSearch.Size = new System.Drawing.Size(448, 389);
			this.gridUserSearch.TabIndex = 3;
			this.gridUserSearch.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridUserSearch_CellMouseDown);
			this.gridUserSearch.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridUserSearch_MouseDown);
			// 
			// contextMenuStripLinks
			// 
			this.contextMenuStripLinks.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.toolStripMenuItemVisitNode,
						this.toolStripMenuItemVisitWriteup,
						this.downloadWriteupToolStripMenuItem});
			this.contextMenuStripLinks.Name = "contextMenuStripLinks";
			this.contextMenuStripLinks.Size = new System.Drawing.Size(174, 70);
			// 
			// toolStripMenuItemVisitNode
			// 
			this.toolStripMenuItemVisitNode.Name = "toolStripMenuItemVisitNode";
			this.toolStripMenuItemVisitNode.Size = new System.Drawing.Size(173, 22);
			this.toolStripMenuItemVisitNode.Text = "Visit Node";
			this.toolStripMenuItemVisitNode.Click += new System.EventHandler(this.toolStripMenuItemVisitNode_Click);
			// 
			// toolStripMenuItemVisitWriteup
			// 
			this.toolStripMenuItemVisitWriteup.Name = "toolStripMenuItemVisitWriteup";
			this.toolStripMenuItemVisitWriteup.Size = new System.Drawing.Size(173, 22);
			this.toolStripMenuItemVisitWriteup.Text = "Visit Writeup";
			this.toolStripMenuItemVisitWriteup.Click += new System.EventHandler(this.toolStripMenuItemVisitWriteup_Click);
			// 
			// downloadWriteupToolStripMenuItem
			// 
			this.downloadWriteupToolStripMenuItem.Name = "downloadWriteupToolStripMenuItem";
			this.downloadWriteupToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.downloadWriteupToolStripMenuItem.Text = "Download Writeup";
			this.downloadWriteupToolStripMenuItem.Click += new System.EventHandler(this.downloadWriteupToolStripMenuItem_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(480, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(57, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "UserName";
			// 
			// txtUserName
			// 
			this.txtUserName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserName.Location = new System.Drawing.Point(483, 28);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(137, 20);
			this.txtUserName.TabIndex = 0;
			this.txtUserName.TextChanged += new System.EventHandler(this.txtUserName_TextChanged);
			// 
			// cmdGetUserSearch
			// 
			this.cmdGetUserSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdGetUserSearch.Location = new System.Drawing.Point(483, 54);
			this.cmdGetUserSearch.Name = "cmdGetUserSearch";
			this.cmdGetUserSearch.Size = new System.Drawing.Size(137, 23);
			this.cmdGetUserSearch.TabIndex = 1;
			this.cmdGetUserSearch.Text = "Get Writeup List";
			this.cmdGetUserSearch.UseVisualStyleBackColor = true;
			this.cmdGetUserSearch.Click += new System.EventHandler(this.cmdGetUserSearch_Click);
			// 
			// txtDownloadWriteups
			// 
			this.txtDownloadWriteups.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.txtDownloadWriteups.BackColor = System.Drawing.SystemColors.Control;
			this.txtDownloadWriteups.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDownloadWriteups.Enabled = false;
			this.txtDownloadWriteups.Location = new System.Drawing.Point(483, 277);
			this.txtDownloadWriteups.Multiline = true;
			this.txtDownloadWriteups.Name = "txtDownloadWriteups";
			this.txtDownloadWriteups.ReadOnly = true;
			this.txtDownloadWriteups.Size = new System.Drawing.Size(137, 127);
			this.txtDownloadWriteups.TabIndex = 6;
			this.txtDownloadWriteups.Text = resources.GetString("txtDownloadWriteups.Text");
			// 
			// cmdDownloadWriteups
			// 
			this.cmdDownloadWriteups.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdDownloadWriteups.Location = new System.Drawing.Point(483, 410);
			this.cmdDownloadWriteups.Name = "cmdDownloadWriteups";
			this.cmdDownloadWriteups.Size = new System.Drawing.Size(137, 23);
			this.cmdDownloadWriteups.TabIndex = 2;
			this.cmdDownloadWriteups.Text = "Download Writeups";
			this.cmdDownloadWriteups.UseVisualStyleBackColor = true;
			this.cmdDownloadWriteups.Click += new System.EventHandler(this.cmdDownloadWriteups_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Location = new System.Drawing.Point(483, 101);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(137, 68);
			this.panel1.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.BackColor = System.Drawing.Color.White;
			this.label6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label6.Location = new System.Drawing.Point(116, 41);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(15, 15);
			this.label6.TabIndex = 4;
			this.label6.Text = "0";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.BackColor = System.Drawing.Color.LightPink;
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label5.Location = new System.Drawing.Point(89, 26);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(42, 15);
			this.label5.TabIndex = 3;
			this.label5.Text = "0.0000";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(4, 43);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(89, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Last Known Rep:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(4, 26);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(79, 13);
			this.label3.TabIndex = 1;
			this.label3.Text = "Estimated Rep:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(4, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(28, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "Key";
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
									| System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(462, 421);
			this.tabControl1.TabIndex = 8;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.txtWaitMessage);
			this.tabPage1.Controls.Add(this.gridUserSearch);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(454, 395);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Writeup List";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.gridStatistics);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(454, 395);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Statistics";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// txtWaitMessage
			// 
			this.txtWaitMessage.BackColor = System.Drawing.SystemColors.Info;
			this.txtWaitMessage.Enabled = false;
			this.txtWaitMessage.ForeColor = System.Drawing.SystemColors.InfoText;
			this.txtWaitMessage.Location = new System.Drawing.Point(35, 65);
			this.txtWaitMessage.Multiline = true;
			this.txtWaitMessage.Name = "txtWaitMessage";
			this.txtWaitMessage.ReadOnly = true;
			this.txtWaitMessage.Size = new System.Drawing.Size(377, 70);
			this.txtWaitMessage.TabIndex = 5;
			this.txtWaitMessage.Text = "\r\n\r\nUser writeups are being loaded. Please wait...";
			this.txtWaitMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// gridStatistics
			// 
			this.gridStatistics.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridStatistics.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridStatistics.Location = new System.Drawing.Point(3, 3);
			this.gridStatistics.Name = "gridStatistics";
			this.gridStatistics.Size = new System.Drawing.Size(448, 389);
			this.gridStatistics.TabIndex = 0;
			// 
			// FormUserSearch
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(632, 446);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.cmdDownloadWriteups);
			this.Controls.Add(this.txtDownloadWriteups);
			this.Controls.Add(this.cmdGetUserSearch);
			this.Controls.Add(this.txtUserName);
			this.Controls.Add(this.label1);
			this.MinimumSize = new System.Drawing.Size(493, 379);
			this.Name = "FormUserSearch";
			this.Text = "User Search";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUserSearch_FormClosing);
			this.Load += new System.EventHandler(this.formUserSearch_Load);
			((System.ComponentModel.ISupportInitialize)(this.gridUserSearch)).EndInit();
			this.contextMenuStripLinks.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridStatistics)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
