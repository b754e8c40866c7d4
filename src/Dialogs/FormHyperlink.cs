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
			DialogLayout.Build(this, "Hyperlink", OkButton,
				new Label { Text = "Text", AutoSize = true }, LinkTextBox,
				new Label { Text = "Address", AutoSize = true }, AddressBox);

			string address;
			LinkTextBox.Text = area.SelectLink(out address);
			AddressBox.Text = address;
			OkButton.Click += (s, e) => area.ApplyHyperlink(LinkTextBox.Text, AddressBox.Text);
		}
	}
}
