using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// The frame the small dialogs share: a fixed dialog around a two-column table of labels and
	/// controls, with OK and Cancel under it.
	/// </summary>
	internal static class DialogLayout
	{
		internal static void Build(Form form, string title, Button ok, params Control[] cells)
		{
			form.Text = title;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.AutoSize = true;
			form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			table.Controls.AddRange(cells);
			var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);
			form.Controls.Add(table);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
		}
	}
}
