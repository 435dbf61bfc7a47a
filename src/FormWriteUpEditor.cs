/*
 * The constructor picks what the form edits. It uses the user's own writeup on the node if there
 * is one. On a writeup page without one, it edits a copy of the shown writeup and disables Submit.
 * Otherwise it starts a new WriteUp whose parent links to the node. Each button calls one private
 * method that reads txtDocText and reports the outcome in lblStatus. The isNew flag chooses Create
 * or Update on submit, and both scratch pad methods share the client's ScratchpadTicker, setting
 * its ParameterScratch before each request.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace E2Explorer
{
    /// <summary>
    /// Window for writing a new writeup in an e2node or editing your own, with saving to disk and
    /// to the site's scratch pad.
    /// </summary>
    public class FormWriteUpEditor : System.Windows.Forms.Form
    {
        private E2Client client;
        private E2Node node;
        private WriteUp writeUp;
        /// <summary>
        /// True only when the node held no writeup of the user's and is not a writeup page; Submit
        /// then creates instead of updating.
        /// </summary>
        private bool isNew;
        /// <summary>
        /// Null when the client's ticker lookup gives no ScratchpadTicker; both scratch pad buttons
        /// are then disabled, so LoadScratchpad and SaveScratchpad are only reachable with a
        /// ticker.
        /// </summary>
        private ScratchpadTicker scratchpad;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox lstWriteUpType;
        private System.Windows.Forms.TextBox txtDocText;
        private System.Windows.Forms.Button cmdSubmit;
        private System.Windows.Forms.Button cmdSave;
        private System.Windows.Forms.Button cmdLoadScratchpad;
        private System.Windows.Forms.Button cmdSaveScratchpad;
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <param name="node"> The page shown: an e2node, or a writeup page (NodeType "writeup")
        /// whose WriteUps[0] is the writeup </param>
        public FormWriteUpEditor(E2Client client, E2Node node)
        {
            InitializeComponent();
            this.client = client;
            this.node = node;
            Text = "Writeup Editor - " + node.Title;
            txtDocText.Font = client.Configurations.ScratchpadFont;
            // Every enum member except Error is listed, so Error can never be chosen as a writeup
            // type.
            foreach (WriteUp.WriteUpTypes type in Enum.GetValues(typeof(WriteUp.WriteUpTypes)))
                if (type != WriteUp.WriteUpTypes.Error)
                    lstWriteUpType.Items.Add(type);

            writeUp = node.GetMyWriteUp();
            // GetMyWriteUp is tried first, so the user's own writeup wins over both the copy case
            // and the new-writeup case.
            if (writeUp == null && DataFormatter.IsEqual(node.NodeType, "writeup"))
            {
                // Someone else's writeup is only a copy to work on offline; it cannot be submitted.
                writeUp = node.WriteUps[0];
                cmdSubmit.Enabled = false;
            }
            else if (writeUp == null)
            {
                isNew = true;
                writeUp = new WriteUp(client);
                // A new writeup is tied to the shown node through a parent link built from the
                // node's id and title.
                writeUp.Parent = new E2Link(client, node.NodeId, node.Title);
            }
            txtDocText.Text = writeUp.DocText;
            WriteUp.WriteUpTypes current;
            // WriteUpType is a string, parsed ignoring case; if it names no member the list stays
            // unselected and Submit asks for a type.
            if (Enum.TryParse(writeUp.WriteUpType, true, out current))
                lstWriteUpType.SelectedItem = current;

            scratchpad = client.Tickers[Ticker.TickerType.Scratchpad] as ScratchpadTicker;
            cmdLoadScratchpad.Enabled = cmdSaveScratchpad.Enabled = (scratchpad != null);
        }

        private void Submit()
        {
            // The list is a DropDownList, so a null selection means nothing was picked yet, as for
            // a new writeup or an unparsable type.
            if (lstWriteUpType.SelectedItem == null)
            {
                lblStatus.Text = "Choose a writeup type first.";
                return;
            }
            WriteUp.WriteUpTypes type = (WriteUp.WriteUpTypes)lstWriteUpType.SelectedItem;
            writeUp.DocText = txtDocText.Text;
            // A new writeup gets the type written onto it before Create; an existing one gets the
            // type through Update, whose returned value is shown.
            if (isNew)
            {
                writeUp.WriteUpType = type.ToString();
                // Create does not return the server's status.
                writeUp.Create(false);
                lblStatus.Text = "Writeup sent";
            }
            else
                lblStatus.Text = "Submit: " + writeUp.Update(type);
        }

        private void SaveToDisk()
        {
            // The saved documents directory is concatenated directly with the file name made from
            // the node title, plus ".txt".
            string path = client.SavedDocumentsDirectory + DataFormatter.GetValidFileName(node.Title) + ".txt";
            if (FileCreator.CreateFile(client, path, txtDocText.Text, true))
                lblStatus.Text = "Saved to " + path;
            else
                lblStatus.Text = "Not saved";
        }

        private void LoadScratchpad()
        {
            // An empty scratch parameter reads the scratch pad without changing it.
            scratchpad.ParameterScratch = string.Empty;
            HttpStatusCode status = scratchpad.RequestFromServer();
            // The text box takes the scratch pad text whatever status came back; the status is
            // shown afterwards.
            txtDocText.Text = scratchpad.Text;
            lblStatus.Text = "Load scratch pad: " + status;
        }

        private void SaveScratchpad()
        {
            // Sending the editor text as the scratch parameter writes it to the scratch pad,
            // unlike the empty value used when loading.
            scratchpad.ParameterScratch = txtDocText.Text;
            lblStatus.Text = "Save scratch pad: " + scratchpad.RequestFromServer();
        }

        private void cmdSubmit_Click(object sender, System.EventArgs e)
        {
            Submit();
        }

        private void cmdSave_Click(object sender, System.EventArgs e)
        {
            SaveToDisk();
        }

        private void cmdLoadScratchpad_Click(object sender, System.EventArgs e)
        {
            LoadScratchpad();
        }

        private void cmdSaveScratchpad_Click(object sender, System.EventArgs e)
        {
            SaveScratchpad();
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
            this.label1 = new System.Windows.Forms.Label();
            this.lstWriteUpType = new System.Windows.Forms.ComboBox();
            this.txtDocText = new System.Windows.Forms.TextBox();
            this.cmdSubmit = new System.Windows.Forms.Button();
            this.cmdSave = new System.Windows.Forms.Button();
            this.cmdLoadScratchpad = new System.Windows.Forms.Button();
            this.cmdSaveScratchpad = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Writeup Type:";
            // 
            // lstWriteUpType
            // 
            this.lstWriteUpType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lstWriteUpType.FormattingEnabled = true;
            this.lstWriteUpType.Location = new System.Drawing.Point(92, 12);
            this.lstWriteUpType.Name = "lstWriteUpType";
            this.lstWriteUpType.Size = new System.Drawing.Size(150, 21);
            this.lstWriteUpType.TabIndex = 0;
            // 
            // txtDocText
            // 
            this.txtDocText.AcceptsReturn = true;
            this.txtDocText.AcceptsTab = true;
            this.txtDocText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDocText.Location = new System.Drawing.Point(12, 39);
            this.txtDocText.Multiline = true;
            this.txtDocText.Name = "txtDocText";
            this.txtDocText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDocText.Size = new System.Drawing.Size(560, 330);
            this.txtDocText.TabIndex = 1;
            // 
            // cmdSubmit
            // 
            this.cmdSubmit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdSubmit.Location = new System.Drawing.Point(12, 377);
            this.cmdSubmit.Name = "cmdSubmit";
            this.cmdSubmit.Size = new System.Drawing.Size(75, 23);
            this.cmdSubmit.TabIndex = 2;
            this.cmdSubmit.Text = "Submit";
            this.cmdSubmit.UseVisualStyleBackColor = true;
            this.cmdSubmit.Click += new System.EventHandler(this.cmdSubmit_Click);
            // 
            // cmdSave
            // 
            this.cmdSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdSave.Location = new System.Drawing.Point(93, 377);
            this.cmdSave.Name = "cmdSave";
            this.cmdSave.Size = new System.Drawing.Size(75, 23);
            this.cmdSave.TabIndex = 3;
            this.cmdSave.Text = "Save";
            this.cmdSave.UseVisualStyleBackColor = true;
            this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
            // 
            // cmdLoadScratchpad
            // 
            this.cmdLoadScratchpad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdLoadScratchpad.Location = new System.Drawing.Point(174, 377);
            this.cmdLoadScratchpad.Name = "cmdLoadScratchpad";
            this.cmdLoadScratchpad.Size = new System.Drawing.Size(110, 23);
            this.cmdLoadScratchpad.TabIndex = 4;
            this.cmdLoadScratchpad.Text = "Load Scratch Pad";
            this.cmdLoadScratchpad.UseVisualStyleBackColor = true;
            this.cmdLoadScratchpad.Click += new System.EventHandler(this.cmdLoadScratchpad_Click);
            // 
            // cmdSaveScratchpad
            // 
            this.cmdSaveScratchpad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdSaveScratchpad.Location = new System.Drawing.Point(290, 377);
            this.cmdSaveScratchpad.Name = "cmdSaveScratchpad";
            this.cmdSaveScratchpad.Size = new System.Drawing.Size(110, 23);
            this.cmdSaveScratchpad.TabIndex = 5;
            this.cmdSaveScratchpad.Text = "Save Scratch Pad";
            this.cmdSaveScratchpad.UseVisualStyleBackColor = true;
            this.cmdSaveScratchpad.Click += new System.EventHandler(this.cmdSaveScratchpad_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new System.Drawing.Point(406, 382);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(166, 13);
            this.lblStatus.TabIndex = 6;
            // 
            // FormWriteUpEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 412);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.cmdSaveScratchpad);
            this.Controls.Add(this.cmdLoadScratchpad);
            this.Controls.Add(this.cmdSave);
            this.Controls.Add(this.cmdSubmit);
            this.Controls.Add(this.txtDocText);
            this.Controls.Add(this.lstWriteUpType);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(600, 250);
            this.Name = "FormWriteUpEditor";
            this.Text = "Writeup Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
