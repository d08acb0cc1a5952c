/*
 * Collects a region definition from a name box, a field grid, a view grid and a check box. The
 * region name is read through the public tstbRegion. Schema, View and SendToServer are worked out
 * afresh on every read from what the controls hold at that moment. Schema and View both go through
 * ReadRows, which turns a two-column grid into a map from name to text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Callevio.Cache.HelperTool.SubForm
{
    /// <summary>
    /// Asks for a region name, its fields (name and C# type, of the types CacheClient.GetSchema
    /// takes), its views (name and sort text such as "Age desc, Name") and whether to send it to
    /// the servers. Rows whose name is blank are passed over.
    /// </summary>
    public class CreateSchemaForm : Form
    {
        public CreateSchemaForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps each field name to its type text. For example, rows (" Age ", "int") and ("Name",
        /// "string") give {"Age": "int", "Name": "string"}.
        /// </summary>
        public Dictionary<string, string> Schema
        {
            get { return ReadRows(dgvSchema); }
        }

        public Dictionary<string, string> View
        {
            get { return ReadRows(dgvView); }
        }

        public bool SendToServer
        {
            get { return chkSendToServer.Checked; }
        }

        /// <summary>
        /// Uses the first cell as the key and the second as the value, and trims both. An empty
        /// second cell becomes an empty string rather than null.
        /// </summary>
        static Dictionary<string, string> ReadRows(DataGridView grid)
        {
            var rows = new Dictionary<string, string>();

            foreach (DataGridViewRow row in grid.Rows)
            {
                // The "as string" cast gives null for an empty cell, and IsNullOrWhiteSpace then
                // skips it. The new-row placeholder at the bottom of the grid is skipped as well.
                var name = row.Cells[0].Value as string;

                if (!row.IsNewRow && !string.IsNullOrWhiteSpace(name))
                {
                    // Assigning through the indexer, rather than calling Add, means a repeated
                    // name does not throw; the last row wins. For example, "Age"/"int" followed by
                    // " Age"/"long" gives {"Age": "long"}.
                    rows[name.Trim()] = (row.Cells[1].Value as string ?? string.Empty).Trim();
                }
            }

            return rows;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tstbRegion = new System.Windows.Forms.ToolStripTextBox();
            this.dgvSchema = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dgvView = new System.Windows.Forms.DataGridView();
            this.colView = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkSendToServer = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSchema)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvView)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.tstbRegion});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(434, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Region：";
            // 
            // tstbRegion
            // 
            this.tstbRegion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tstbRegion.Name = "tstbRegion";
            this.tstbRegion.Size = new System.Drawing.Size(200, 25);
            this.tstbRegion.TextBox.MinimumSize = new System.Drawing.Size(200, 0);
            // 
            // dgvSchema
            // 
            this.dgvSchema.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colType});
            this.dgvSchema.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSchema.Name = "dgvSchema";
            this.dgvSchema.TabIndex = 1;
            // 
            // colName
            // 
            this.colName.HeaderText = "Field";
            this.colName.Name = "colName";
            this.colName.Width = 180;
            // 
            // colType
            // 
            this.colType.HeaderText = "Type";
            this.colType.Items.AddRange(new object[] {
            "bool",
            "byte",
            "char",
            "DateTime",
            "decimal",
            "double",
            "short",
            "int",
            "long",
            "sbyte",
            "float",
            "string",
            "TimeSpan",
            "ushort",
            "uint",
            "ulong"});
            this.colType.Name = "colType";
            this.colType.Width = 150;
            // 
            // dgvView
            // 
            this.dgvView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colView,
            this.colSort});
            this.dgvView.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dgvView.Name = "dgvView";
            this.dgvView.Size = new System.Drawing.Size(434, 120);
            this.dgvView.TabIndex = 2;
            // 
            // colView
            // 
            this.colView.HeaderText = "View";
            this.colView.Name = "colView";
            this.colView.Width = 130;
            // 
            // colSort
            // 
            this.colSort.HeaderText = "Sort";
            this.colSort.Name = "colSort";
            this.colSort.Width = 200;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.chkSendToServer);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(434, 35);
            this.panel1.TabIndex = 3;
            // 
            // chkSendToServer
            // 
            this.chkSendToServer.AutoSize = true;
            this.chkSendToServer.Location = new System.Drawing.Point(12, 9);
            this.chkSendToServer.Name = "chkSendToServer";
            this.chkSendToServer.TabIndex = 0;
            this.chkSendToServer.Text = "SendToServer";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(266, 6);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(347, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // CreateSchemaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(434, 412);
            this.Controls.Add(this.dgvSchema);
            this.Controls.Add(this.dgvView);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "CreateSchemaForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CreateSchema";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSchema)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        public System.Windows.Forms.ToolStripTextBox tstbRegion;
        private System.Windows.Forms.DataGridView dgvSchema;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewComboBoxColumn colType;
        private System.Windows.Forms.DataGridView dgvView;
        private System.Windows.Forms.DataGridViewTextBoxColumn colView;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSort;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox chkSendToServer;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
