using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NHunspell;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Walks the misspelt words of an area from its start, one at a time: each is selected in the
	/// area and shown with the dictionary's suggestions, to be changed, ignored or added to the
	/// language's CustomWords.txt.
	/// </summary>
	public class FormSpellCheck : Form
	{
		// The words that the area's spell check as you type looks at.
		private static readonly Regex WordRegex = new Regex(@"\b[a-zA-Z0-9_'À-ÿ]+\b");

		private readonly WriterArea area;
		private readonly Hunspell hunspell;
		// The glyph index where the search for the next misspelt word starts.
		private int position;
		private Match word;

		internal readonly TextBox NotInDictionary = new TextBox { Location = new Point(12, 30), Width = 240, ReadOnly = true, TabStop = false };
		internal readonly TextBox ChangeTo = new TextBox { Location = new Point(12, 78), Width = 240 };
		internal readonly ListBox Suggestions = new ListBox { Location = new Point(12, 126), Size = new Size(240, 108) };
		internal readonly Label Status = new Label { Location = new Point(12, 242), Size = new Size(352, 20) };
		internal readonly Button IgnoreButton = new Button { Text = "Ignore", Location = new Point(264, 28), Width = 100 };
		internal readonly Button ChangeButton = new Button { Text = "Change", Location = new Point(264, 76), Width = 100 };
		internal readonly Button ChangeAllButton = new Button { Text = "Change All", Location = new Point(264, 106), Width = 100 };
		internal readonly Button AddButton = new Button { Text = "Add", Location = new Point(264, 136), Width = 100 };
		internal readonly Button CloseButton = new Button { Text = "Close", Location = new Point(264, 208), Width = 100, DialogResult = DialogResult.Cancel };

		public FormSpellCheck(WriterArea area)
		{
			this.area = area;
			if (area.IsSpellCheckAvailable())
				hunspell = WriterEnvironment.UseSpellEngine ? WriterEnvironment.SpellEngine[area.CurrentLanguage] : area.Hunspell;

			Text = "Spelling";
			ClientSize = new Size(376, 270);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = CloseButton;
			Controls.AddRange(new Control[] {
				new Label { Text = "Not in dictionary:", Location = new Point(12, 12), AutoSize = true }, NotInDictionary,
				new Label { Text = "Change to:", Location = new Point(12, 60), AutoSize = true }, ChangeTo,
				new Label { Text = "Suggestions:", Location = new Point(12, 108), AutoSize = true }, Suggestions,
				Status, IgnoreButton, ChangeButton, ChangeAllButton, AddButton, CloseButton });

			Suggestions.SelectedIndexChanged += (s, e) => { if (Suggestions.SelectedItem != null) ChangeTo.Text = (string)Suggestions.SelectedItem; };
			IgnoreButton.Click += (s, e) => Next(word.Index + word.Length);
			ChangeButton.Click += (s, e) => { Replace(word.Index, word.Length); Next(word.Index + ChangeTo.Text.Length); };
			ChangeAllButton.Click += (s, e) => ChangeAll();
			AddButton.Click += (s, e) => Add();

			Next(0);
		}

		/// <summary>
		/// Finds and shows the first misspelt word from index on; without one the check is over.
		/// </summary>
		private void Next(int index)
		{
			position = index;
			word = null;
			if (hunspell != null)
				foreach (Match match in WordRegex.Matches(area.GlyphsToString()))
					if (match.Index >= position && !hunspell.Spell(match.Value))
					{
						word = match;
						break;
					}

			Suggestions.Items.Clear();
			NotInDictionary.Text = word == null ? string.Empty : word.Value;
			ChangeTo.Text = NotInDictionary.Text;
			IgnoreButton.Enabled = ChangeButton.Enabled = ChangeAllButton.Enabled = AddButton.Enabled = word != null;
			if (word == null)
			{
				Status.Text = hunspell == null ? "There is no dictionary for this language." : "The spelling check is complete.";
				return;
			}

			Status.Text = string.Empty;
			area.Select(word.Index, word.Index + word.Length);
			foreach (string suggestion in hunspell.Suggest(word.Value))
				Suggestions.Items.Add(suggestion);
			if (Suggestions.Items.Count > 0)
				Suggestions.SelectedIndex = 0;
		}

		/// <summary>
		/// Replaces the glyphs of a word with the "Change to" text.
		/// </summary>
		private void Replace(int index, int length)
		{
			area.Select(index, index + length);
			area.InsertText(ChangeTo.Text);
		}

		/// <summary>
		/// Changes the word shown and every later occurrence of it, from the last one back so
		/// that the indexes of the others hold.
		/// </summary>
		private void ChangeAll()
		{
			MatchCollection matches = WordRegex.Matches(area.GlyphsToString());
			for (int i = matches.Count - 1; i >= 0; i--)
				if (matches[i].Index >= word.Index && matches[i].Value == word.Value)
					Replace(matches[i].Index, matches[i].Length);
			Next(word.Index + ChangeTo.Text.Length);
		}

		/// <summary>
		/// Adds the word to the dictionary in use and to the language's CustomWords.txt, which
		/// every area reads when it loads the dictionary.
		/// </summary>
		private void Add()
		{
			string folder = Path.Combine(WriterEnvironment.SpellDirectory, area.CurrentLanguage);
			File.AppendAllText(Path.Combine(folder, "CustomWords.txt"), word.Value + Environment.NewLine);
			hunspell.Add(word.Value);
			area.UpdateSpellCheck();
			Next(word.Index + word.Length);
		}
	}
}
