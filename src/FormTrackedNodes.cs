/*
 * Shows how each tracked node changed between two chosen days, as a grid with one row per node. On
 * load the form sets up the grid and date pickers, then runs LoadTrackedNodes on a background
 * thread. That method loads a node snapshot for the 'from' day and for the 'to' day, pairs the
 * nodes by id and adds one row of current values and differences per node. It reaches the controls
 * only through the Invoke-based helpers. The isLoading and isClosing flags hold off a user close
 * until End_Load runs, and the right-clicked cell drives the context menu's visit and delete
 * actions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace E2Explorer
{
	/// <summary>
	/// Summary description for formTrackedNodes.
	/// </summary>
	public class FormTrackedNodes : Form
	{
		/// <summary>
		/// Gives access to configuration, tickers, the current user, the database and the web
		/// browser; it is set once in the constructor.
		/// </summary>
		E2Client				client;
		/// <summary>
		/// Cell under the last right-click on the grid, or null when the click missed the cells or
		/// the rows were cleared; both context-menu handlers return at once when it is null.
		/// </summary>
		DataGridViewCell		clickedCell;
		/// <summary>
		/// Set to true before the loader thread starts and cleared only by End_Load, so a close
		/// requested in between is deferred.
		/// </summary>
		bool					isLoading;
		/// <summary>
		/// Set when a user close arrives during a load; End_Load then closes the hidden form.
		/// </summary>
		bool					isClosing;

		#region WinForm Components

		private DataGridView gridNodes;
		private Label label1;
		private Label label2;
		private Label label3;
		private DateTimePicker dtFrom;
		private DateTimePicker dtTo;
		private Button cmdDisplay;
		private ProgressBar progressBar;
		private Label lblStatus;
		private TextBox txtWaitMessage;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem toolStripMenuItemVisitNode;
		private ToolStripMenuItem toolStripMenuItemDelete;
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Delegates

		/// <summary>
		/// One delegate per UI helper below, with the same signature, so a helper called off the UI
		/// thread can pass itself to Invoke and run again on the UI thread.
		/// </summary>
		private delegate object Get_GridNodes_Cell_Callback(int row, int column);
		private delegate int Get_ProgressBar_Value_Callback();
		private delegate void GridNodes_AutoResizeColumns_Callback();
		private delegate void GridNodes_Rows_Add_Callback(object[] row);
		private delegate void GridNodes_Rows_Clear_Callback();
		private delegate void Set_CmdDisplay_Enabled_Callback(bool value);
		private delegate void Set_GridNodes_Cell_BackColor_Callback(int row, int column);
		private delegate void Set_LblStatus_Text_Callback(string value);
		private delegate void Set_ProgressBar_Maximum_Callback(int value);
		private delegate void Set_ProgressBar_Value_Callback(int value);
		private delegate void Set_TxtWaitMessage_Visible_Callback(bool value);
		private delegate void End_Load_Callback();

		#endregion

		#region Contructors

		/// <summary>
		/// The designer controls must exist before anything else touches them, so
		/// InitializeComponent runs first.
		/// </summary>
		public FormTrackedNodes(E2Client client)
		{
			InitializeComponent();
			this.client = client;
		}

		/// <summary>
		/// Both pickers get the range from the start of 2000 to one day past now; Value must lie
		/// inside that range.
		/// </summary>
		private void formTrackedNodes_Load(object sender, System.EventArgs e)
		{
			SetNodeGrid();

			dtFrom.MinDate = new DateTime(2000, 1, 1, 0, 0, 0);
			dtFrom.MaxDate = DateTime.Now.AddDays(1);
			try
			{
				// Any exception, such as a stored date outside the picker range, falls back to the
				// earliest allowed date.
				dtFrom.Value = client.Configurations.LastTrackedNodesDate;
			}
			catch (Exception)
			{
				dtFrom.Value = dtFrom.MinDate;
			}

			dtTo.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
			dtTo.MinDate = new DateTime(2000, 1, 1, 0, 0, 0);
			dtTo.MaxDate = DateTime.Now.AddDays(1);

			// Set before the thread starts, so a close that comes at once is already deferred.
			isLoading = true;
			Thread thread = new Thread(new ThreadStart(LoadTrackedNodes));
			thread.Priority = ThreadPriority.AboveNormal;
			// As a background thread it does not keep the process alive once the foreground
			// threads end.
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Lays out 19 columns whose index order must match the row array built in
		/// LoadTrackedNodes: index 18 holds the node id read by the context menu, and the even
		/// indexes 4 to 16 hold the change values that get coloured.
		/// </summary>
		private void SetNodeGrid()
		{
			gridNodes.ColumnCount = 19;
			gridNodes.EditMode = DataGridViewEditMode.EditOnEnter;
			gridNodes.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			gridNodes.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
			gridNodes.CellBorderStyle = DataGridViewCellBorderStyle.Single;
			gridNodes.GridColor = SystemColors.ActiveBorder;
			gridNodes.RowHeadersVisible = true;
			// Without the new-row placeholder, Rows.Count counts only data rows, so the colouring
			// loop never unboxes a null Value to int.
			gridNodes.AllowUserToAddRows = false;

			gridNodes.Columns[0].Name = "Status";

			gridNodes.Columns[1].Name = "Title";

			gridNodes.Columns[2].Name = "Type";

			gridNodes.Columns[3].Name = "Reputation";
			gridNodes.Columns[3].ValueType = typeof(int);
			gridNodes.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[4].Name = "Rep Change";
			gridNodes.Columns[4].ValueType = typeof(int);
			gridNodes.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[5].Name = "Upvotes";
			gridNodes.Columns[5].ValueType = typeof(int);
			gridNodes.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[6].Name = "UV Change";
			gridNodes.Columns[6].ValueType = typeof(int);
			gridNodes.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[7].Name = "Downvotes";
			gridNodes.Columns[7].ValueType = typeof(int);
			gridNodes.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[8].Name = "DV Change";
			gridNodes.Columns[8].ValueType = typeof(int);
			gridNodes.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[9].Name = "C!s";
			gridNodes.Columns[9].ValueType = typeof(int);
			gridNodes.Columns[9].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[10].Name = "C! Change";
			gridNodes.Columns[10].ValueType = typeof(int);
			gridNodes.Columns[10].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[11].Name = "XP";
			gridNodes.Columns[11].ValueType = typeof(int);
			gridNodes.Columns[11].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[12].Name = "XP Change";
			gridNodes.Columns[12].ValueType = typeof(int);
			gridNodes.Columns[12].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[13].Name = "Writeups";
			gridNodes.Columns[13].ValueType = typeof(int);
			gridNodes.Columns[13].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[14].Name = "WU Change";
			gridNodes.Columns[14].ValueType = typeof(int);
			gridNodes.Columns[14].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[15].Name = "Level";
			gridNodes.Columns[15].ValueType = typeof(int);
			gridNodes.Columns[15].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[16].Name = "Level Change";
			gridNodes.Columns[16].ValueType = typeof(int);
			gridNodes.Columns[16].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[17].Name = "Create Time";
			gridNodes.Columns[17].ValueType = typeof(DateTime);
			gridNodes.Columns[17].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			gridNodes.Columns[18].Name = "Node ID";
			gridNodes.Columns[18].ValueType = typeof(int);
			gridNodes.Columns[18].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

			// Single-cell selection with MultiSelect off keeps one current cell.
			gridNodes.SelectionMode = DataGridViewSelectionMode.CellSelect;
			gridNodes.MultiSelect = false;
		}

		#endregion

		#region Tracked Node Loader

		private void LoadTrackedNodes()
		{
			// While loading, the button stays disabled so the user cannot start a second load from
			// it.
			Set_CmdDisplay_Enabled(false);
			Set_TxtWaitMessage_Visible(true);

			// Set the two dates.
			DateTime fromDate = new DateTime(dtFrom.Value.Year, dtFrom.Value.Month, dtFrom.Value.Day, 0, 0, 0);
			// The 'from' day starts at midnight and the 'to' day ends at 23:59:59, so both days
			// are taken whole whatever time the pickers hold.
			DateTime toDate = new DateTime(dtTo.Value.Year, dtTo.Value.Month, dtTo.Value.Day, 23, 59, 59);
			
			// Clear our display pane.
			GridNodes_Rows_Clear();

			// Save the 'to' day record.
			client.Configurations.LastTrackedNodesDate = DateTime.Now;

			// Load the 'from' date.
			Set_LblStatus_Text("Getting 'From' Nodes");
			// The first phase has three steps: build the 'from' ticker, load it, then build and
			// load the 'to' ticker.
			Set_ProgressBar_Maximum(3);
			Set_ProgressBar_Value(0);
			TrackedNodesTicker from = new TrackedNodesTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);
			Set_ProgressBar_Value(1);
			from.LoadNodes(fromDate);

			// Load the 'to' date.
			Set_LblStatus_Text("Getting 'To' Nodes");
			Set_ProgressBar_Value(2);
			TrackedNodesTicker to = new TrackedNodesTicker(client, (XmlInterfacesTicker)client.Tickers[Ticker.TickerType.Interfaces], false);
			to.LoadNodes(toDate);
			Set_ProgressBar_Value(3);

			Set_LblStatus_Text("Calculating Changes");
			// The second phase advances one step per 'to' node.
			Set_ProgressBar_Maximum(to.TrackedNodes.Count + 1);
			Set_ProgressBar_Value(0);
			
			// Calculate all the 'to' nodes differences.
			CachedNode fromCn;
			string status;
			bool addNode;
			// Only nodes in the 'to' snapshot produce rows; a node that is found only in the
			// 'from' snapshot is never shown.
			foreach (CachedNode toCn in to.TrackedNodes)
			{
				// Find the node in the 'from' node list.
				fromCn = null;

				// Linear search by NodeId. Each match is removed, so later searches scan a shorter
				// list and one 'from' node pairs with at most one 'to' node.
				for (int i = 0; i < from.TrackedNodes.Count; ++i)
				{
					if (((CachedNode)from.TrackedNodes[i]).NodeId == toCn.NodeId)
					{
						fromCn = (CachedNode)from.TrackedNodes[i];
						from.TrackedNodes.RemoveAt(i);
						break;
					}
				}

				addNode = true;
				// If there is no 'from' node, then make a dummy.
				status = "Current";
				if (fromCn == null)
				{
					status = "Newly Tracked";
					fromCn = new CachedNode();
					fromCn.Cools = 0;
					fromCn.DownVotes = 0;
					fromCn.Experience = 0;
					fromCn.UpVotes = 0;
					fromCn.UserLevel = 0;
					fromCn.WriteUpCount = 0;
					fromCn.Reputation = 0;
				}

				// A node deleted on both days has nothing to report and gets no row. A deletion on
				// only one side marks the row Deleted or Resurected, with a New/ prefix when there
				// was no 'from' record.
				if (toCn.IsDeleted == true && fromCn.IsDeleted == true)
				{
					addNode = false;
				}
				else
				{
					if (toCn.IsDeleted == true)
					{
						if (status == "Newly Tracked")
							status = "New/Deleted";
						else
							status = "Deleted";
					}
					else if (fromCn.IsDeleted == true)
					{
						if (status == "Newly Tracked")
							status = "New/Resurected";
						else
							status = "Resurected";
					}
				}

				// Writeups whose author is the current user are left out of the grid.
				if (toCn.AuthorId == client.User.NodeId && toCn.NodeType == "writeup")
					addNode = false;

				if (addNode)
				{
					// Order matches the columns from SetNodeGrid: each value is followed by its
					// difference from the 'from' record, with the create time and node id last.
					object[] row = { status,
										toCn.Title,
										toCn.NodeType,
										toCn.Reputation,
										toCn.Reputation - fromCn.Reputation,
										toCn.UpVotes,
										toCn.UpVotes - fromCn.UpVotes,
										toCn.DownVotes,
										toCn.DownVotes - fromCn.DownVotes,
										toCn.Cools,
										toCn.Cools - fromCn.Cools,
										toCn.Experience,
										toCn.Experience - fromCn.Experience,
										toCn.WriteUpCount,
										toCn.WriteUpCount - fromCn.WriteUpCount,
										toCn.UserLevel,
										toCn.UserLevel - fromCn.UserLevel,
										toCn.CreateTime,
										toCn.NodeId
								   };

					GridNodes_Rows_Add(row);
				}

				// Reads and then writes the bar, so each node costs two Invoke round trips when
				// this runs on the worker thread.
				Set_ProgressBar_Value(Get_ProgressBar_Value() + 1);
			}

			// Colours only the change columns, after all rows exist.
			for (int i = 0; i < gridNodes.Rows.Count; ++i)
			{
				Set_GridNodes_Cell_BackColor(i, 4);
				Set_GridNodes_Cell_BackColor(i, 6);
				Set_GridNodes_Cell_BackColor(i, 8);
				Set_GridNodes_Cell_BackColor(i, 10);
				Set_GridNodes_Cell_BackColor(i, 12);
				Set_GridNodes_Cell_BackColor(i, 14);
				Set_GridNodes_Cell_BackColor(i, 16);
			}
			
			// End_Load comes last, so a deferred close happens only after every other UI call has
			// finished.
			GridNodes_AutoResizeColumns();
			Set_LblStatus_Text("Complete");
			Set_ProgressBar_Value(0);
			Set_TxtWaitMessage_Visible(false);
			Set_CmdDisplay_Enabled(true);
			End_Load();
		}

		/// <summary>
		/// Each helper below follows one pattern: off the UI thread, it Invokes itself and blocks
		/// until the UI thread has run it; on the UI thread, it acts directly. When
		/// cmdDisplay_Click calls the loader on the UI thread, every helper therefore takes the
		/// direct branch.
		/// </summary>
		private void Set_GridNodes_Cell_BackColor(int row, int column)
		{
			if (this.gridNodes.InvokeRequired)
			{
				Set_GridNodes_Cell_BackColor_Callback d = new Set_GridNodes_Cell_BackColor_Callback(Set_GridNodes_Cell_BackColor);
				this.Invoke(d, new object[] { row, column });
			}
			else
			{
				// The unboxing cast relies on the change cells holding int values: a change of -3
				// gives pink, 5 gives green and 0 gives white.
				if ((int)gridNodes.Rows[row].Cells[column].Value > 0)
					gridNodes.Rows[row].Cells[column].Style.BackColor = Color.LightGreen;
				else if ((int)gridNodes.Rows[row].Cells[column].Value < 0)
					gridNodes.Rows[row].Cells[column].Style.BackColor = Color.LightPink;
				else
					gridNodes.Rows[row].Cells[column].Style.BackColor = Color.White;
			}
		}

		private void GridNodes_AutoResizeColumns()
		{
			if (this.gridNodes.InvokeRequired)
			{
				GridNodes_AutoResizeColumns_Callback d = new GridNodes_AutoResizeColumns_Callback(GridNodes_AutoResizeColumns);
				this.Invoke(d);
			}
			else
			{
				gridNodes.AutoResizeColumns();
			}
		}

		private void GridNodes_Rows_Clear()
		{
			if (this.gridNodes.InvokeRequired)
			{
				GridNodes_Rows_Clear_Callback d = new GridNodes_Rows_Clear_Callback(GridNodes_Rows_Clear);
				this.Invoke(d);
			}
			else
			{
				gridNodes.Rows.Clear();
				// The cell right-clicked before is gone with its row.
				clickedCell = null;
			}
		}

		private void GridNodes_Rows_Add(object[] row)
		{
			if (this.gridNodes.InvokeRequired)
			{
				GridNodes_Rows_Add_Callback d = new GridNodes_Rows_Add_Callback(GridNodes_Rows_Add);
				this.Invoke(d, new object[] { row });
			}
			else
			{
				gridNodes.Rows.Add(row);
			}
		}

		private void Set_CmdDisplay_Enabled(bool value)
		{
			if (this.cmdDisplay.InvokeRequired)
			{
				Set_CmdDisplay_Enabled_Callback d = new Set_CmdDisplay_Enabled_Callback(Set_CmdDisplay_Enabled);
				this.Invoke(d, new object[] { value } );
			}
			else
			{
				cmdDisplay.Enabled = value;
			}
		}

		private void Set_LblStatus_Text(string value)
		{
			if (this.lblStatus.InvokeRequired)
			{
				Set_LblStatus_Text_Callback d = new Set_LblStatus_Text_Callback(Set_LblStatus_Text);
				this.Invoke(d, new object[] { value } );
			}
			else
			{
				lblStatus.Text = value;
			}
		}

		private int Get_ProgressBar_Value()
		{
			if (this.progressBar.InvokeRequired)
			{
				Get_ProgressBar_Value_Callback d = new Get_ProgressBar_Value_Callback(Get_ProgressBar_Value);
				// Invoke returns the callee's result as object, so it is unboxed back to int.
				return (int)this.Invoke(d);
			}
			else
			{
				return progressBar.Value;
			}
		}

		private void Set_ProgressBar_Value(int value)
		{
			if (this.progressBar.InvokeRequired)
			{
				Set_ProgressBar_Value_Callback d = new Set_ProgressBar_Value_Callback(Set_ProgressBar_Value);
				this.Invoke(d, new object[] { value } );
			}
			else
			{
				progressBar.Value = value;
			}
		}

		private void Set_ProgressBar_Maximum(int value)
		{
			if (this.progressBar.InvokeRequired)
			{
				Set_ProgressBar_Maximum_Callback d = new Set_ProgressBar_Maximum_Callback(Set_ProgressBar_Maximum);
				this.Invoke(d, new object[] { value } );
			}
			else
			{
				progressBar.Maximum = value;
			}
		}

		private object Get_GridNodes_Cell(int row, int column)
		{
			if (this.gridNodes.InvokeRequired)
			{
				Get_GridNodes_Cell_Callback d = new Get_GridNodes_Cell_Callback(Get_GridNodes_Cell);
				return this.Invoke(d, new object[] { row, column, });
			}
			else
			{
				return gridNodes.Rows[row].Cells[column].Value;
			}
		}

		private void Set_TxtWaitMessage_Visible(bool value)
		{
			if (this.txtWaitMessage.InvokeRequired)
			{
				Set_TxtWaitMessage_Visible_Callback d = new Set_TxtWaitMessage_Visible_Callback(Set_TxtWaitMessage_Visible);
				this.Invoke(d, new object[] { value } );
			}
			else
			{
				txtWaitMessage.Visible = value;
			}
		}

		/// <summary>
		/// The loader's last call: a close asked for while it ran is carried out now.
		/// </summary>
		private void End_Load()
		{
			if (this.InvokeRequired)
			{
				End_Load_Callback d = new End_Load_Callback(End_Load);
				this.Invoke(d);
			}
			else
			{
				// Cleared before Close, so the FormClosing handler no longer cancels this close.
				isLoading = false;
				if (isClosing)
					this.Close();
			}
		}

		#endregion

		#region Event Handlers

		private void cmdDisplay_Click(object sender, System.EventArgs e)
		{
			// Runs the load synchronously on the UI thread, unlike the threaded load started from
			// the Load event.
			LoadTrackedNodes();
		}

		private void toolStripMenuItemVisitNode_Click(object sender, EventArgs e)
		{
			if (clickedCell == null)
				return;

			int row = clickedCell.RowIndex;
			// The id comes from column 18 of the clicked row, whichever column was clicked.
			int nodeId = DataFormatter.ConvertToInt32(Get_GridNodes_Cell(row, 18));

			// Sends the browser to the application's internal page with op=load and this node's
			// id.
			client.UserInterface.WebBrowser.Navigate("myapp://blank.htm?op=load&node_id=" + nodeId);
		}

		private void gridNodes_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
			{
				// Header clicks report a row or column index of -1 and are ignored.
				clickedCell = gridNodes.Rows[e.RowIndex].Cells[e.ColumnIndex];
			}
		}

		private void gridNodes_MouseDown(object sender, MouseEventArgs e)
		{
			// Raised before CellMouseDown: a right-click outside the cells leaves no cell to act on.
			if (e.Button == MouseButtons.Right)
				clickedCell = null;
		}

		private void formTrackedNodes_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only closes started by the user are deferred; a close for any other reason goes
			// ahead during a load.
			if (isLoading && e.CloseReason == CloseReason.UserClosing)
			{
				// The loader still calls into the form, so the form is hidden and the loader closes
				// it when it has finished.
				isClosing = true;
				this.Hide();
				e.Cancel = true;
			}
		}

		private void toolStripMenuItemDelete_Click(object sender, EventArgs e)
		{
			if (clickedCell == null)
				return;

			int row = clickedCell.RowIndex;
			// Asks for confirmation before deleting anything.
			DialogResult response = MessageBox.Show(this,
													"Are you sure you want to delete this node from your tracked nodes list?\n\nAll current and past tracked information about this node will be deleted.",
													"Delete Tracked Node",
													MessageBoxButtons.YesNo,
													MessageBoxIcon.Exclamation);

			if (response == DialogResult.Yes)
			{
				// Deletes by the row's node id and then reloads the grid synchronously, so the
				// removed node drops out of the display.
				client.Database.DeleteTrackedNodes(DataFormatter.ConvertToInt32(gridNodes.Rows[row].Cells[18].Value));
				LoadTrackedNodes();
			}
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposes the component container that owns the context menu before the base form cleans
		/// up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls. It makes the grid read-only, attaches the context menu and wires
		/// the mouse, menu, button, Load and FormClosing handlers that the code above depends on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gridNodes = new System.Windows.Forms.DataGridView();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemVisitNode = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dtFrom = new System.Windows.Forms.DateTimePicker();
			this.dtTo = new System.Windows.Forms.DateTimePicker();
			this.cmdDisplay = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lblStatus = new System.Windows.Forms.Label();
			this.txtWaitMessage = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.gridNodes)).BeginInit();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridNodes
			// 
			this.gridNodes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.gridNodes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridNodes.ContextMenuStrip = this.contextMenu;
			this.gridNodes.Location = new System.Drawing.Point(12, 12);
			this.gridNodes.Name = "gridNodes";
			this.gridNodes.ReadOnly = true;
			this.gridNodes.Size = new System.Drawing.Size(477, 422);
			this.gridNodes.TabIndex = 3;
			this.gridNodes.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridNodes_CellMouseDown);
			this.gridNodes.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridNodes_MouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemVisitNode,
			this.toolStripMenuItemDelete});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(186, 48);
			// 
			// toolStripMenuItemVisitNode
			// 
			this.toolStripMenuItemVisitNode.Name = "toolStripMenuItemVisitNode";
			this.toolStripMenuItemVisitNode.Size = new System.Drawing.Size(185, 22);
			this.toolStripMenuItemVisitNode.Text = "Visit Node";
			this.toolStripMenuItemVisitNode.Click += new System.EventHandler(this.toolStripMenuItemVisitNode_Click);
			// 
			// toolStripMenuItemDelete
			// 
			this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
			this.toolStripMenuItemDelete.Size = new System.Drawing.Size(185, 22);
			this.toolStripMenuItemDelete.Text = "Delete Tracked Node";
			this.toolStripMenuItemDelete.Click += new System.EventHandler(this.toolStripMenuItemDelete_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(495, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(101, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Display Changes";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(495, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(33, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "From:";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(495, 69);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(23, 13);
			this.label3.TabIndex = 7;
			this.label3.Text = "To:";
			// 
			// dtFrom
			// 
			this.dtFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dtFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtFrom.Location = new System.Drawing.Point(534, 38);
			this.dtFrom.Name = "dtFrom";
			this.dtFrom.Size = new System.Drawing.Size(86, 20);
			this.dtFrom.TabIndex = 0;
			// 
			// dtTo
			// 
			this.dtTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dtTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtTo.Location = new System.Drawing.Point(534, 65);
			this.dtTo.Name = "dtTo";
			this.dtTo.Size = new System.Drawing.Size(86, 20);
			this.dtTo.TabIndex = 1;
			// 
			// cmdDisplay
			// 
			this.cmdDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdDisplay.Location = new System.Drawing.Point(498, 92);
			this.cmdDisplay.Name = "cmdDisplay";
			this.cmdDisplay.Size = new System.Drawing.Size(122, 23);
			this.cmdDisplay.TabIndex = 2;
			this.cmdDisplay.Text = "Display Changes";
			this.cmdDisplay.UseVisualStyleBackColor = true;
			this.cmdDisplay.Click += new System.EventHandler(this.cmdDisplay_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(498, 410);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(122, 23);
			this.progressBar.TabIndex = 9;
			// 
			// lblStatus
			// 
			this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(495, 394);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(131, 13);
			this.lblStatus.TabIndex = 8;
			this.lblStatus.Text = "Loading Tracked Nodes...";
			// 
			// txtWaitMessage
			// 
			this.txtWaitMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtWaitMessage.BackColor = System.Drawing.SystemColors.Info;
			this.txtWaitMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtWaitMessage.Enabled = false;
			this.txtWaitMessage.ForeColor = System.Drawing.SystemColors.InfoText;
			this.txtWaitMessage.Location = new System.Drawing.Point(63, 62);
			this.txtWaitMessage.Multiline = true;
			this.txtWaitMessage.Name = "txtWaitMessage";
			this.txtWaitMessage.ReadOnly = true;
			this.txtWaitMessage.Size = new System.Drawing.Size(374, 72);
			this.txtWaitMessage.TabIndex = 4;
			this.txtWaitMessage.Text = "\r\n\r\nYour tracked nodes are being loaded. Please wait...";
			this.txtWaitMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// formTrackedNodes
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(632, 446);
			this.Controls.Add(this.txtWaitMessage);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.cmdDisplay);
			this.Controls.Add(this.dtTo);
			this.Controls.Add(this.dtFrom);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.gridNodes);
			this.Name = "formTrackedNodes";
			this.Text = "Tracked Nodes";
			this.Load += new System.EventHandler(this.formTrackedNodes_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formTrackedNodes_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.gridNodes)).EndInit();
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
