using System.Drawing;
using System.Windows.Forms;
using WriterManager.Glyphs;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Counts the characters (with and without spaces), words, paragraphs and lines of the area,
	/// or of its selection when there is one.
	/// </summary>
	public class FormStatistics : Form
	{
		public FormStatistics(WriterArea area)
		{
			// Without a selection the range takes in the terminator too, so that the last
			// paragraph and line are those of the whole text; the terminator is not counted.
			bool selection = area.SelectionLength > 0;
			int start = selection ? area.SelectionStart : 0;
			int end = selection ? area.SelectionEnd : area.Glyphs.Count;

			// Characters are glyphs: a letter with its combining marks counts once, and a formula
			// or field counts as one character and one word.
			int characters = 0, spaces = 0, words = 0;
			bool inWord = false;
			for (int i = start; i < end; i++)
			{
				Glyph glyph = area.Glyphs[i];
				if (glyph.TextType == TextType.NewLine || glyph.TextType == TextType.Terminator)
				{
					inWord = false;
					continue;
				}
				characters++;
				if (glyph.TextType == TextType.WhiteSpace)
				{
					spaces++;
					inWord = false;
				}
				else if (!inWord)
				{
					words++;
					inWord = true;
				}
			}
			int firstLine = area.Glyphs[start].Line;
			int lastLine = area.Glyphs[end - 1].Line;
			int paragraphs = area.Lines[lastLine].ParentIndex - area.Lines[firstLine].ParentIndex + 1;

			Text = "Statistics";
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, RowCount = 7, AutoSize = true, Padding = new Padding(12) };
			// The labels that show results are named so that they can be found among the controls.
			Label title = new Label { Name = "Scope", Text = selection ? "Selection" : "Whole text", AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 3, 3, 9) };
			table.Controls.Add(title, 0, 0);
			table.SetColumnSpan(title, 2);
			string[] names = { "Characters", "CharactersNoSpaces", "Words", "Paragraphs", "Lines" };
			string[] captions = { "Characters (with spaces)", "Characters (no spaces)", "Words", "Paragraphs", "Lines" };
			int[] values = { characters, characters - spaces, words, paragraphs, lastLine - firstLine + 1 };
			for (int row = 0; row < names.Length; row++)
			{
				table.Controls.Add(new Label { Text = captions[row], AutoSize = true }, 0, row + 1);
				table.Controls.Add(new Label { Name = names[row], Text = values[row].ToString(), AutoSize = true, Anchor = AnchorStyles.Right }, 1, row + 1);
			}

			Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right, Margin = new Padding(3, 12, 3, 3) };
			table.Controls.Add(close, 1, 6);
			CancelButton = close;
			AcceptButton = close;
			Controls.Add(table);
		}
	}
}
