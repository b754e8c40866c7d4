using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NHunspell;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Shows the meanings and synonyms of the area's selected word from the language's MyThes
	/// thesaurus; OK puts the "Replace with" text in place of the selection.
	/// </summary>
	public class FormThesaurus : Form
	{
		internal readonly TextBox LookedUp = new TextBox { Location = new Point(12, 30), Width = 352, ReadOnly = true, TabStop = false };
		internal readonly ListBox Meanings = new ListBox { Location = new Point(12, 78), Size = new Size(170, 134), DisplayMember = "Description" };
		internal readonly ListBox Synonyms = new ListBox { Location = new Point(194, 78), Size = new Size(170, 134) };
		internal readonly TextBox ReplaceWith = new TextBox { Location = new Point(12, 238), Width = 352 };
		internal readonly Button OkButton = new Button { Text = "OK", Location = new Point(208, 272), DialogResult = DialogResult.OK };
		internal readonly Button CancelButtonControl = new Button { Text = "Cancel", Location = new Point(289, 272), DialogResult = DialogResult.Cancel };

		public FormThesaurus(WriterArea area)
		{
			Text = "Thesaurus";
			ClientSize = new Size(376, 306);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = OkButton;
			CancelButton = CancelButtonControl;
			Controls.AddRange(new Control[] {
				new Label { Text = "Looked up:", Location = new Point(12, 12), AutoSize = true }, LookedUp,
				new Label { Text = "Meanings:", Location = new Point(12, 60), AutoSize = true }, Meanings,
				new Label { Text = "Synonyms:", Location = new Point(194, 60), AutoSize = true }, Synonyms,
				new Label { Text = "Replace with:", Location = new Point(12, 220), AutoSize = true }, ReplaceWith,
				OkButton, CancelButtonControl });

			Meanings.SelectedIndexChanged += (s, e) =>
			{
				Synonyms.Items.Clear();
				if (Meanings.SelectedItem != null)
					Synonyms.Items.AddRange(((ThesMeaning)Meanings.SelectedItem).Synonyms.ToArray());
			};
			// A note in brackets after a synonym, such as "(similar term)", is not part of the word.
			Synonyms.SelectedIndexChanged += (s, e) => { if (Synonyms.SelectedItem != null) ReplaceWith.Text = Regex.Replace((string)Synonyms.SelectedItem, @"\s*\([^()]*\)$", ""); };
			ReplaceWith.TextChanged += (s, e) => OkButton.Enabled = ReplaceWith.Text.Length > 0;
			// The spaces around the looked-up word in the selection stay around its replacement.
			string selection = area.GetSelection();
			int wordStart = selection.Length - selection.TrimStart().Length;
			OkButton.Click += (s, e) => area.InsertText(selection.Substring(0, wordStart) + ReplaceWith.Text + selection.Substring(wordStart + selection.Trim().Length));

			LookedUp.Text = selection.Trim();
			ReplaceWith.Text = LookedUp.Text;
			OkButton.Enabled = ReplaceWith.Text.Length > 0;
			// The area's language falls back to the session's, as for the dictionary.
			string language = String.IsNullOrEmpty(area.CurrentLanguage) ? area.SessionProfile.CurrentLanguage.Abbr : area.CurrentLanguage;
			ThesResult result = WriterEnvironment.ThesLanguages.ContainsKey(language)
				? new MyThes(WriterEnvironment.ThesLanguages[language][0]).Lookup(LookedUp.Text) : null;
			if (result != null)
				Meanings.Items.AddRange(result.Meanings.ToArray());
			if (Meanings.Items.Count > 0)
				Meanings.SelectedIndex = 0;
		}
	}
}
