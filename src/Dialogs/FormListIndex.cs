using System;
using System.Windows.Forms;
using WriterManager.Lists;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Restarts the numbering of an ordered list at an item, from a chosen index. OK applies it.
	/// </summary>
	public class FormListIndex : Form
	{
		readonly WriterArea area;
		readonly ListNode node;
		internal readonly CheckBox RestartBox = new CheckBox { Text = "Restart numbering", AutoSize = true };
		internal readonly NumericUpDown StartBox = new NumericUpDown { Maximum = 100000, Width = 80 };
		internal readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

		public FormListIndex(WriterArea area, ListNode node, bool branch)
		{
			this.area = area;
			this.node = node;
			OrderedListStyle style = (OrderedListStyle)node.Style;
			Text = branch ? "List start index" : "List item index";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			table.Controls.AddRange(new Control[] {
				RestartBox, new Label(),
				new Label { Text = branch ? "Start index" : "Item index", AutoSize = true }, StartBox });
			var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.AddRange(new Control[] { cancel, OkButton });
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);
			Controls.Add(table);
			AcceptButton = OkButton;
			CancelButton = cancel;

			RestartBox.CheckedChanged += (s, e) => StartBox.Enabled = RestartBox.Checked;
			RestartBox.Checked = style.RestartIndexing;
			StartBox.Enabled = style.RestartIndexing;
			StartBox.Value = style.RestartIndexing ? style.StartIndex : node.Index;
			OkButton.Click += (s, e) => Apply();
		}

		/// <summary>
		/// What OK does.
		/// </summary>
		internal void Apply()
		{
			area.ApplyListIndex(node, RestartBox.Checked, (int)StartBox.Value);
		}
	}
}
