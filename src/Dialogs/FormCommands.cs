/*
 * Lists every CommandInfo found in the public static fields of KeyboardCommands as a row of a
 * details list view, with its keys, description and hint. KeysToString turns each key combination
 * into text by naming the pressed modifiers and then the key itself. The list fills the window
 * above a bottom panel whose Close button is also the cancel button, so Escape closes the window
 * too.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using SMath.Manager;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Lists the keyboard commands: keys, description and hint of every CommandInfo that
	/// KeyboardCommands declares, in the order of declaration.
	/// </summary>
	public class FormCommands : Form
	{
		/// <summary>
		/// Keys whose enum names are not what is printed on the key.
		/// </summary>
		private static readonly Dictionary<InputKeys, string> KeyNames = new Dictionary<InputKeys, string>
		{
			{ InputKeys.Back, "Backspace" },
			{ InputKeys.Oemplus, "=" },
			{ InputKeys.OemMinus, "-" },
			{ InputKeys.Oemcomma, "," },
			{ InputKeys.OemPeriod, "." },
			{ InputKeys.OemOpenBrackets, "[" },
			{ InputKeys.OemCloseBrackets, "]" },
			{ InputKeys.OemQuotes, "'" }
		};

		public FormCommands()
		{
			Text = "Keyboard commands";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(700, 480);

			ListView commands = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true, MultiSelect = false };
			commands.Columns.Add("Keys", 130);
			commands.Columns.Add("Command", 280);
			commands.Columns.Add("Hint", 260);
			// A field of any other type, or one holding null, fails the cast below and adds no
			// row.
			foreach (FieldInfo field in typeof(KeyboardCommands).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				CommandInfo command = field.GetValue(null) as CommandInfo;
				if (command != null)
				{
					commands.Items.Add(new ListViewItem(new[] { KeysToString(command.InputKeys), command.Description, command.CommandHint }));
				}
			}

			Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top };
			Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = close.Height + 16 };
			// The right anchor keeps this margin to the panel's right edge once docking widens the
			// panel to the window.
			close.Location = new System.Drawing.Point(bottom.Width - close.Width - 8, 8);
			bottom.Controls.Add(close);
			CancelButton = close;

			// The bottom panel is added last, so docking places it first and the list's Fill takes
			// only the space left above it.
			Controls.Add(commands);
			Controls.Add(bottom);
		}

		/// <summary>
		/// Readable form of a key with its modifiers, e.g. "Ctrl+Shift+N".
		/// </summary>
		internal static string KeysToString(InputKeys keys)
		{
			List<string> parts = new List<string>();
			// Each modifier adds its name in the fixed order Ctrl, Alt, Shift, whatever order the
			// flags were combined in.
			if ((keys & InputKeys.Control) == InputKeys.Control) parts.Add("Ctrl");
			if ((keys & InputKeys.Alt) == InputKeys.Alt) parts.Add("Alt");
			if ((keys & InputKeys.Shift) == InputKeys.Shift) parts.Add("Shift");
			// Masking with KeyCode drops the modifier bits, so the lookup and ToString see the
			// bare key; Control|Shift|N gives "Ctrl+Shift+N", and Back alone gives "Backspace".
			InputKeys key = keys & InputKeys.KeyCode;
			string name;
			parts.Add(KeyNames.TryGetValue(key, out name) ? name : key.ToString());
			return string.Join("+", parts);
		}
	}
}
