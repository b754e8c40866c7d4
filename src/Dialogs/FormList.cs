/*
 * Builds a dialog for one list style, with ordered or unordered rows depending on the style's
 * type, and fills the controls from that style. Apply, which OK runs, writes the control values
 * back into the same style object and hands it to the area's ApplyListStyle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WriterManager.Lists;

namespace WriterManager.Dialogs
{
	/// <summary>
	/// Edits a list style: the marker type and, for ordered lists, prefix, separator, suffix,
	/// count type and digits, or for unordered lists the symbol; and the marker font. OK applies
	/// the style to the list at the caret.
	/// </summary>
	public class FormList : Form
	{
		readonly WriterArea area;
		readonly ListMarkerStyle style;
		internal readonly ComboBox TypeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		internal readonly TextBox SymbolBox = new TextBox { MaxLength = 1, Width = 40 };
		internal readonly TextBox PrefixBox = new TextBox { Width = 80 };
		internal readonly TextBox SeparatorBox = new TextBox { Width = 80 };
		internal readonly TextBox SuffixBox = new TextBox { Width = 80 };
		internal readonly ComboBox CountBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		internal readonly NumericUpDown DigitsBox = new NumericUpDown { Maximum = 9, Width = 60 };
		internal readonly ComboBox FontBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
		internal readonly NumericUpDown SizeBox = new NumericUpDown { Minimum = 1, Maximum = 400, DecimalPlaces = 1, Width = 60 };
		internal readonly CheckBox BoldBox = new CheckBox { Text = "Bold", AutoSize = true };
		internal readonly CheckBox ItalicBox = new CheckBox { Text = "Italic", AutoSize = true };
		internal readonly Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };

		public FormList(WriterArea area, ListMarkerStyle style)
		{
			this.area = area;
			this.style = style;
			// Any style that is not an OrderedListStyle takes the unordered rows and is read as an
			// UnorderedListStyle further down.
			OrderedListStyle ordered = style as OrderedListStyle;
			UnorderedListStyle unordered = style as UnorderedListStyle;
			// Cells go in label and control pairs that fill the two-column table row by row, so
			// any row added or moved must keep its pair together.
			var cells = new List<Control>();
			cells.AddRange(new Control[] { new Label { Text = "Type", AutoSize = true }, TypeBox });
			if (ordered != null)
				cells.AddRange(new Control[] {
					new Label { Text = "Prefix", AutoSize = true }, PrefixBox,
					new Label { Text = "Separator", AutoSize = true }, SeparatorBox,
					new Label { Text = "Suffix", AutoSize = true }, SuffixBox,
					new Label { Text = "Count", AutoSize = true }, CountBox,
					new Label { Text = "Digits (0: automatic)", AutoSize = true }, DigitsBox });
			else
				cells.AddRange(new Control[] { new Label { Text = "Symbol", AutoSize = true }, SymbolBox });
			// Size, Bold and Italic share one cell so they sit on the single row labelled Size.
			var fontStyles = new FlowLayoutPanel { AutoSize = true };
			fontStyles.Controls.AddRange(new Control[] { SizeBox, BoldBox, ItalicBox });
			cells.AddRange(new Control[] {
				new Label { Text = "Marker font", AutoSize = true }, FontBox,
				new Label { Text = "Size", AutoSize = true }, fontStyles });
			DialogLayout.Build(this, ordered != null ? "Ordered list" : "Unordered list", OkButton, cells.ToArray());

			Style font = style.MarkerFontStyle;
			// Union adds the style's own family even when it is not installed, so the selection on
			// the next line finds it; it also drops duplicate names.
			FontBox.Items.AddRange(FontFamily.Families.Select(f => f.Name).Union(new[] { font.FontFamily }).OrderBy(n => n).ToArray());
			FontBox.SelectedItem = font.FontFamily;
			// A font size outside 1 to 400 makes this assignment throw, because NumericUpDown
			// rejects values outside its range.
			SizeBox.Value = (decimal)font.FontSize;
			BoldBox.Checked = (font.FontStyle & Features.Bold) != 0;
			ItalicBox.Checked = (font.FontStyle & Features.Italic) != 0;
			if (ordered != null)
			{
				// The enum values are boxed into the items, and boxed enums compare by value, so
				// setting SelectedItem to the style's type finds the matching entry.
				TypeBox.Items.AddRange(Enum.GetValues(typeof(OrderedListStyleType)).Cast<object>().ToArray());
				TypeBox.SelectedItem = ordered.Type;
				PrefixBox.Text = ordered.Prefix;
				SeparatorBox.Text = ordered.Separator;
				SuffixBox.Text = ordered.Suffix;
				CountBox.Items.AddRange(Enum.GetValues(typeof(OrderedListCountType)).Cast<object>().ToArray());
				CountBox.SelectedItem = ordered.CountType;
				// The box runs from 0 to 9, and 0 stands for automatic, as its label says.
				DigitsBox.Value = ordered.Digits;
			}
			else
			{
				TypeBox.Items.AddRange(Enum.GetValues(typeof(UnorderedListStyleType)).Cast<object>().ToArray());
				TypeBox.SelectedItem = unordered.Type;
				SymbolBox.Text = unordered.Symbol;
			}
			OkButton.Click += (s, e) => Apply();
		}

		/// <summary>
		/// What OK does: the values of the controls go into the style, which the area applies.
		/// </summary>
		internal void Apply()
		{
			Style font = style.MarkerFontStyle;
			font.FontFamily = (string)FontBox.SelectedItem;
			font.FontSize = (float)SizeBox.Value;
			// Only the Bold and Italic bits are cleared and set again, so other flags survive:
			// Bold|Underline with Bold unchecked and Italic checked becomes Underline|Italic.
			font.FontStyle = (font.FontStyle & ~(Features.Bold | Features.Italic)) |
				(BoldBox.Checked ? Features.Bold : Features.None) | (ItalicBox.Checked ? Features.Italic : Features.None);
			OrderedListStyle ordered = style as OrderedListStyle;
			if (ordered != null)
			{
				// The selected items are the boxed enum values added in the constructor, so they
				// cast straight back.
				ordered.Type = (OrderedListStyleType)TypeBox.SelectedItem;
				ordered.Prefix = PrefixBox.Text;
				ordered.Separator = SeparatorBox.Text;
				ordered.Suffix = SuffixBox.Text;
				ordered.CountType = (OrderedListCountType)CountBox.SelectedItem;
				ordered.Digits = (int)DigitsBox.Value;
			}
			else
			{
				((UnorderedListStyle)style).Type = (UnorderedListStyleType)TypeBox.SelectedItem;
				((UnorderedListStyle)style).Symbol = SymbolBox.Text;
			}
			area.ApplyListStyle(style);
		}
	}
}
