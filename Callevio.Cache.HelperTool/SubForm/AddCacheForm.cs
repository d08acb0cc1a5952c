/*
 * Builds a dialog that holds a new instance of a given type in a property grid, with a key box
 * above it and OK and Cancel buttons below. The property grid is set up in the constructor, so
 * every edit goes straight into CacheObject. tstbKey and CacheObject are public, so whoever opens
 * the dialog can read both after it closes.
 */
using System;
using System.Windows.Forms;

namespace Callevio.Cache.HelperTool.SubForm
{
    /// <summary>
    /// Edits a new instance of the region's contract type; the property grid writes each entered
    /// value straight into CacheObject.
    /// </summary>
    public class AddCacheForm : Form
    {
        public object CacheObject { get; private set; }

        public AddCacheForm(Type type)
        {
            InitializeComponent();

            // Activator.CreateInstance needs a public parameterless constructor on the type.
            // Without one it throws, and the form is never built.
            CacheObject = Activator.CreateInstance(type);
            pgCache.SelectedObject = CacheObject;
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
            this.tstbKey = new System.Windows.Forms.ToolStripTextBox();
            this.pgCache = new System.Windows.Forms.PropertyGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.tstbKey});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(384, 25);
            this.toolStrip1.TabIndex = 0;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Text = "Key：";
            // 
            // tstbKey
            // 
            this.tstbKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tstbKey.Name = "tstbKey";
            this.tstbKey.Size = new System.Drawing.Size(250, 25);
            this.tstbKey.TextBox.MinimumSize = new System.Drawing.Size(250, 0);
            // 
            // pgCache
            // 
            this.pgCache.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgCache.Name = "pgCache";
            this.pgCache.TabIndex = 1;
            this.pgCache.ToolbarVisible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(384, 35);
            this.panel1.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(216, 6);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(297, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // AddCacheForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 362);
            this.Controls.Add(this.pgCache);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "AddCacheForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AddCache";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        public System.Windows.Forms.ToolStripTextBox tstbKey;
        /// <summary>
        /// pgCache is protected so that SetCacheForm can refresh the grid after it fills in the
        /// values.
        /// </summary>
        protected System.Windows.Forms.PropertyGrid pgCache;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
