using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Callevio.Cache.HelperTool;
using Callevio.Cache.HelperTool.SubForm;
using Xunit;

namespace Callevio.Cache.Tests
{
    public class Entry
    {
        public int Age { get; set; }
        public DateTime Born { get; set; }
        public decimal Price { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The tool's forms as it joins them; needs a display (xvfb-run).
    /// </summary>
    public class HelperToolTests
    {
        [Fact]
        public void MainWindowOpensWithItsImages()
        {
            using (var tool = new CacheHelperTool())
            {
                tool.Show();
                Application.DoEvents();
                Assert.True(tool.Visible);

                var buttons = tool.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).ToList();
                Assert.Equal(new[] { "Add", "Count", "Create", "Drop", "Memory", "Query", "Remove", "Set", "Statistics" }, buttons.Select(b => b.Text).OrderBy(t => t));
                Assert.All(buttons, b => Assert.Equal(16, b.Image.Width));
                tool.Close();
            }
        }

        [Fact]
        public void SetCacheFormTurnsTextIntoThePropertyTypes()
        {
            var born = new DateTime(1990, 5, 17, 8, 30, 0);
            var data = new Dictionary<string, string>
            {
                { "_key", "ann" }, { "Age", "30" }, { "Born", born.ToString() }, { "Price", 12.5m.ToString() }, { "Active", true.ToString() }, { "Name", "Ann" }
            };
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
                Assert.Empty(form.View);
                Assert.False(form.SendToServer);

                var schema = (DataGridView)form.Controls.Find("dgvSchema", true).Single();
                schema.Rows.Add("Name", "string");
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
