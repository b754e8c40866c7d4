/*
 * Shows a restart check box and an index for one node of an ordered list; the constructor casts
 * the node's style to OrderedListStyle. The title and label read "start" for a branch and "item"
 * otherwise, and OK passes the node, the check state and the value to ApplyListIndex.
 */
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
			DialogLayout.Build(this, branch ? "List start index" : "List item index", OkButton,
				RestartBox, new Label(),
				new Label { Text = branch ? "Start index" : "Item index", AutoSize = true }, StartBox);

			RestartBox.CheckedChanged += (s, e) => StartBox.Enabled = RestartBox.Checked;
			RestartBox.Checked = style.RestartIndexing;
			// Setting Checked to false when it is already false raises no CheckedChanged, so the
			// enabled state is also set here directly.
			StartBox.Enabled = style.RestartIndexing;
			// Without a restart, the box shows the node's current index.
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
