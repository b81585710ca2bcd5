using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorraDor.Custom_Objects;

namespace NorraDor.Forms
{
    /// <summary>
    /// Opened by the eDiscovery tab's Open Query Builder: each Add puts one condition (item type, indexed property and
    /// value, joined to the ones before by AND, OR or NOT) into MainForm.eDiscoveryQuerys, whose KQL the search uses
    /// when the built query is chosen instead of the custom text.
    /// </summary>
    public class eDiscoveryQueryBuilder : Form
    {
        private readonly ComboBox ItemType = List(10, "All", "Email", "Meetings", "Contacts", "Tasks", "Notes");
        private readonly ComboBox IndexedProperty = List(130, "Subject", "Body", "From", "To", "Participants", "Attachment", "Category");
        private readonly TextBox PropertyValue = new TextBox { Location = new Point(250, 30), Width = 160 };
        private readonly ComboBox BooleanList = List(420, "AND", "OR", "NOT");
        private readonly ListBox QueryList = new ListBox { Location = new Point(10, 65), Size = new Size(490, 150) };

        public eDiscoveryQueryBuilder()
        {
            Text = "eDiscovery Query Builder";
            ClientSize = new Size(510, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            foreach (var label in new[] { Tuple.Create("Item type", 10), Tuple.Create("Property", 130), Tuple.Create("Value", 250), Tuple.Create("Join", 420) })
                Controls.Add(new Label { Text = label.Item1, Location = new Point(label.Item2, 10), AutoSize = true });
            Button add = new Button { Name = "AddQuery", Text = "Add", Location = new Point(10, 225) };
            Button remove = new Button { Name = "RemoveQuery", Text = "Remove", Location = new Point(95, 225) };
            Button ok = new Button { Name = "QueryOK", Text = "OK", Location = new Point(425, 225), DialogResult = DialogResult.OK };
            add.Click += AddQuery_Click;
            remove.Click += RemoveQuery_Click;
            Controls.AddRange(new Control[] { ItemType, IndexedProperty, PropertyValue, BooleanList, QueryList, add, remove, ok });
            AcceptButton = ok;
            ShowQueries();
        }

        private static ComboBox List(int left, params string[] values)
        {
            ComboBox box = new ComboBox { Location = new Point(left, 30), Width = 110, DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(values);
            box.SelectedIndex = 0;
            return box;
        }

        private void ShowQueries()
        {
            QueryList.Items.Clear();
            QueryList.Items.AddRange(MainForm.eDiscoveryQuerys.Select(q => (object)q.KQL).ToArray());
        }

        /// <summary>
        /// Adds the condition as KQL: (property:"value"), with kind:type AND before it for one item type, and its join
        /// word before that for every condition but the first.
        /// </summary>
        private void AddQuery_Click(object sender, EventArgs e)
        {
            if (PropertyValue.Text.Trim() == "")
                return;
            eDiscoveryQuery query = new eDiscoveryQuery
            {
                ItemType = ItemType.Text,
                IndexedProperty = IndexedProperty.Text,
                PropertyValue = PropertyValue.Text.Trim(),
                Boolean = BooleanList.Text
            };
            string term = query.IndexedProperty.ToLower() + ":\"" + query.PropertyValue + "\"";
            if (query.ItemType != "All")
                term = "kind:" + query.ItemType.ToLower() + " AND " + term;
            query.KQL = (MainForm.eDiscoveryQuerys.Count > 0 ? query.Boolean + " " : "") + "(" + term + ")";
            MainForm.eDiscoveryQuerys.Add(query);
            PropertyValue.Text = "";
            ShowQueries();
        }

        private void RemoveQuery_Click(object sender, EventArgs e)
        {
            if (QueryList.SelectedIndex < 0)
                return;
            MainForm.eDiscoveryQuerys.RemoveAt(QueryList.SelectedIndex);
            // The condition that becomes the first loses its join word.
            eDiscoveryQuery first = MainForm.eDiscoveryQuerys.FirstOrDefault();
            if (first != null && first.KQL.StartsWith(first.Boolean + " "))
                first.KQL = first.KQL.Substring(first.Boolean.Length + 1);
            ShowQueries();
        }
    }
}
