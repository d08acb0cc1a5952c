/*
 * Drives the helper tool's WinForms windows. One test runs the whole create-and-query flow against
 * the shared host, with a timer answering each modal dialog the tool opens. The others check the
 * main window's buttons and images, how SetCacheForm turns text into typed property values, and
 * what CreateSchemaForm reads back from its grids. Entry is a plain class for SetCacheForm. Goods
 * is a contract with two cache members that serves as the data of the created region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Callevio.Cache.Client;
using Callevio.Cache.Client.Attribute;
using Callevio.Cache.HelperTool;
using Callevio.Cache.HelperTool.SubForm;
using Xunit;

namespace Callevio.Cache.Tests
{
    /// <summary>
    /// Has no CacheContract; its property types are the targets SetCacheForm converts strings into.
    /// </summary>
    public class Entry
    {
        public int Age { get; set; }
        public DateTime Born { get; set; }
        public decimal Price { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
    }

    [CacheContract]
    public class Goods
    {
        [CacheMember] public string Name { get; set; }
        [CacheMember] public string Description { get; set; }
    }

    /// <summary>
    /// The tool's forms as it joins them; needs a display (xvfb-run), and the started host for
    /// Create and Query.
    /// </summary>
    [Collection("host")]
    public class HelperToolTests
    {
        readonly string _address;

        public HelperToolTests(Host host)
        {
            _address = host.Address;
        }

        /// <summary>
        /// Create a region with a view on Description, first with a wrong view and then corrected,
        /// and Query it through that view. A timer answers the tool's dialogs: the schema form
        /// with the given view, the code with OK, and each message box, whose caption is kept.
        /// </summary>
        [Fact]
        public void CreateAgainAfterAWrongViewThenQueryShowsEmptyValues()
        {
            // A fresh region name keeps reruns from meeting a region left on the host.
            string region = "t" + Guid.NewGuid().ToString("N");
            // The first Create gets a view sorting on a field that does not exist, and the second
            // gets the corrected one.
            var views = new Queue<string>(new[] { "Nope desc", "Description desc" });
            var boxes = new List<string>();
            // HashSet.Add returns false for a form already handled, so a dialog still open on a
            // later tick is neither refilled nor counted again.
            var answered = new HashSet<Form>();
            using (var tool = new CacheHelperTool())
            using (var timer = new Timer { Interval = 100 })
            {
                // A Windows Forms timer ticks through the message loop, which keeps running inside
                // a modal dialog, so it answers while PerformClick is blocked in that dialog.
                timer.Tick += (sender, e) =>
                {
                    // The list is copied first because closing a form by setting DialogResult
                    // changes Application.OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && answered.Add(f)).ToList())
                    {
                        var schema = form as CreateSchemaForm;
                        if (schema != null)
                        {
                            // Fills the schema form with the region name, two string fields, the
                            // next view from the queue, and sending to the server switched on.
                            schema.tstbRegion.Text = region;
                            var fields = (DataGridView)schema.Controls.Find("dgvSchema", true).Single();
                            fields.Rows.Add("Name", "string");
                            fields.Rows.Add("Description", "string");
                            ((DataGridView)schema.Controls.Find("dgvView", true).Single()).Rows.Add("byDescription", views.Dequeue());
                            ((CheckBox)schema.Controls.Find("chkSendToServer", true).Single()).Checked = true;
                        }
                        else if (!(form is ConfirmSchemaForm))
                        {
                            // Any other modal form is taken as a message box, and only its caption
                            // is recorded.
                            boxes.Add(form.Text);
                        }
                        // Setting DialogResult on a modal form closes it and hands OK back to the
                        // tool's waiting call.
                        form.DialogResult = DialogResult.OK;
                    }
                };
                // The timer starts before any click because each click blocks until its dialogs
                // are closed.
                timer.Start();
                tool.Show();
                var items = tool.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).ToList();

                // The wrong view ends with exactly one message box, captioned "Error".
                items.Single(i => i.Text == "Create").PerformClick();
                Assert.Equal(new[] { "Error" }, boxes);
                // The corrected view raises no further message box, and the tool then selects the
                // new region.
                items.Single(i => i.Text == "Create").PerformClick();
                Assert.Equal(new[] { "Error" }, boxes);
                Assert.Equal(region, ((ToolStripComboBox)items.Single(i => i.Name == "tscbRegion")).SelectedItem);

                var client = new CacheClient(new[] { _address }, RAIM.Mode1);
                client.Add(region, "a", new Goods { Name = "a", Description = "first" }, TimeSpan.FromMinutes(5));
                // Added through a separate client; "n" has no Description, which the query must
                // still show.
                client.Add(region, "n", new Goods { Name = "n" }, TimeSpan.FromMinutes(5));
                ((ToolStripComboBox)items.Single(i => i.Name == "tscbView")).SelectedItem = "byDescription";
                items.Single(i => i.Text == "Query").PerformClick();

                Assert.Equal(new[] { "Error" }, boxes);
                // The grid's placeholder row for new entries is not data and is skipped.
                var rows = tool.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow);
                // Cells 0 and 2 hold Name and Description here; "a" with "first" comes before "n",
                // whose empty value joins as "n ".
                Assert.Equal(new[] { "a first", "n " }, rows.Select(r => r.Cells[0].Value + " " + r.Cells[2].Value));
                tool.Close();
            }
        }

        [Fact]
        public void MainWindowOpensWithItsImages()
        {
            using (var tool = new CacheHelperTool())
            {
                tool.Show();
                // Lets the window finish showing before its state is read.
                Application.DoEvents();
                Assert.True(tool.Visible);

                var buttons = tool.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).ToList();
                // Only ToolStripButton items are taken, so the region and view combo boxes are not
                // among the nine sorted texts.
                Assert.Equal(new[] { "Add", "Count", "Create", "Drop", "Memory", "Query", "Remove", "Set", "Statistics" }, buttons.Select(b => b.Text).OrderBy(t => t));
                // Each button image is 16 pixels wide.
                Assert.All(buttons, b => Assert.Equal(16, b.Image.Width));
                tool.Close();
            }
        }

        [Fact]
        public void SetCacheFormTurnsTextIntoThePropertyTypes()
        {
            // Whole seconds only, because the default DateTime text drops fractions and would not
            // compare equal after the round trip.
            var born = new DateTime(1990, 5, 17, 8, 30, 0);
            // Each value is the ToString text of a typed value, so the test does not depend on the
            // machine's date or decimal format; "_key" sits alongside the fields.
            var data = new Dictionary<string, string>
            {
                { "_key", "ann" }, { "Age", "30" }, { "Born", born.ToString() }, { "Price", 12.5m.ToString() }, { "Active", true.ToString() }, { "Name", "Ann" }
            };
            // The constructor already builds CacheObject from the text, and the key is shown in
            // tstbKey.
            using (var form = new SetCacheForm("ann", typeof(Entry), data))
            {
                var entry = Assert.IsType<Entry>(form.CacheObject);
                Assert.Equal("ann", form.tstbKey.Text);
                Assert.Equal(30, entry.Age);
                Assert.Equal(born, entry.Born);
                Assert.Equal(12.5m, entry.Price);
                Assert.True(entry.Active);
                Assert.Equal("Ann", entry.Name);
            }
        }

        [Fact]
        public void CreateSchemaFormHoldsWhatWasEntered()
        {
            using (var form = new CreateSchemaForm())
            {
                // A new form starts with no view and sending switched off.
                Assert.Empty(form.View);
                Assert.False(form.SendToServer);

                var schema = (DataGridView)form.Controls.Find("dgvSchema", true).Single();
                schema.Rows.Add("Name", "string");
                // The padded name comes back trimmed, and a row with an empty name is dropped from
                // Schema.
                schema.Rows.Add(" Age ", "int");
                schema.Rows.Add("", "long");
                ((DataGridView)form.Controls.Find("dgvView", true).Single()).Rows.Add("byAge", "Age desc, Name");
                ((CheckBox)form.Controls.Find("chkSendToServer", true).Single()).Checked = true;

                Assert.Equal(new Dictionary<string, string> { { "Name", "string" }, { "Age", "int" } }, form.Schema);
                Assert.Equal(new Dictionary<string, string> { { "byAge", "Age desc, Name" } }, form.View);
                Assert.True(form.SendToServer);
            }
        }
    }
}
