using System;
using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// The text and address of a hyperlink. Opening it selects the link at the caret; OK links the
	/// selection, or the text typed in at the caret.
	/// </summary>
	public class FormHyperlink : Form
	{
		internal readonly TextBox LinkTextBox = new TextBox { Width = 300 };
		internal readonly TextBox AddressBox = new TextBox { Width = 300 };
		internal readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

		public FormHyperlink(WriterArea area)
		{
			Text = "Hyperlink";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			table.Controls.AddRange(new Control[] {
				new Label { Text = "Text", AutoSize = true }, LinkTextBox,
				new Label { Text = "Address", AutoSize = true }, AddressBox });
			var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.AddRange(new Control[] { cancel, OkButton });
			table.Controls.Add(buttons);
			table.SetColumnSpan(buttons, 2);
			Controls.Add(table);
			AcceptButton = OkButton;
			CancelButton = cancel;

			string address;
			LinkTextBox.Text = area.SelectLink(out address);
			AddressBox.Text = address;
			OkButton.Click += (s, e) => area.ApplyHyperlink(LinkTextBox.Text, AddressBox.Text);
		}
	}
}
