// Stand-in for the FastReport designer (not the vendor's code): a window that shows the report definition
// for editing, beside the registered data and report functions, in the language it was given.
using System.Data;
using System.Linq;
using System.Windows.Forms;
using FastReport.Utils;

namespace FastReport
{
    internal class DesignerForm : Form
    {
        private readonly TextBox definitionBox;

        public DesignerForm(Report report)
        {
            Text = "FastReport Designer (stand-in) - " + Res.LocaleName;
            Width = 900;
            Height = 600;
            // Here the definition is edited as raw XML in a text box, whereas FastReport's own
            // designer edits the report's pages and objects visually.
            definitionBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = report.SaveToString() };
            var tree = new TreeView { Dock = DockStyle.Left, Width = 280 };
            var data = tree.Nodes.Add("Data");
            foreach (var registered in report.RegisteredData)
                foreach (DataTable table in registered.Value.Tables)
                    data.Nodes.Add(registered.Key + "." + table.TableName).Nodes.AddRange(table.Columns.Cast<DataColumn>().Select(c => new TreeNode(c.ColumnName)).ToArray());
            var functions = tree.Nodes.Add("Functions");
            foreach (var category in RegisteredObjects.Functions.GroupBy(f => f.Key))
                functions.Nodes.Add(category.Key).Nodes.AddRange(category.Select(f => new TreeNode(f.Value.Name)).ToArray());
            tree.ExpandAll();
            var close = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(definitionBox);
            Controls.Add(tree);
            Controls.Add(close);
            Controls.Add(new Label { Text = "Language: " + Res.LocaleName, Dock = DockStyle.Top });
            AcceptButton = close;
        }

        public string Definition => definitionBox.Text;
    }
}
