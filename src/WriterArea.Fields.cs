using System;
using System.Collections.Generic;
using SMath.Manager;
using WriterManager.Dialogs;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea
	{
		#region Fields and hyperlinks

		/// <summary>
		/// The area's own fields: the worksheet's metadata, read when the value is asked for, as
		/// the area has no worksheet yet while it is built.
		/// </summary>
		private void InitFieldDictionaryInternal()
		{
			FieldDictionary = new FieldDictionary();
			FieldDictionary.AddEntry(new FieldDictionaryEntry("Worksheet", "Title", new string[0], false, false, f => GetWorksheetInfo().Title));
			FieldDictionary.AddEntry(new FieldDictionaryEntry("Worksheet", "Author", new string[0], false, false, f => GetWorksheetInfo().Author));
		}

		/// <summary>
		/// Opens the hyperlink dialog, which links the selection or the link at the caret.
		/// </summary>
		internal void HyperlinkDialog()
		{
			if (GlobalProfile.IsWebApplication)
				return;

			using (FormHyperlink form = new FormHyperlink(this))
				form.ShowDialog();
		}

		/// <summary>
		/// Selects the whole link at the caret, if there is one, and gives its address. Returns
		/// the selected text.
		/// </summary>
		internal string SelectLink(out string address)
		{
			address = string.Empty;
			if (IsLinkSelected())
			{
				int index = SelectionLength > 0 ? SelectionStart : Caret.Index;
				if (Glyphs[index].LinkIndex == -1)
					index--;
				int link = Glyphs[index].LinkIndex;
				int start = index, end = index + 1;
				while (start > 0 && Glyphs[start - 1].LinkIndex == link)
					start--;
				while (end < Glyphs.Count - 1 && Glyphs[end].LinkIndex == link)
					end++;
				Select(start, end);
				address = Hyperlinks[link];
			}
			return SelectionLength > 0 ? GetSelection() : string.Empty;
		}

		/// <summary>
		/// Links the selection to the address; a text other than the selected one replaces it
		/// first. An empty address removes the link.
		/// </summary>
		internal void ApplyHyperlink(string text, string address)
		{
			int start = SelectionLength > 0 ? SelectionStart : Caret.Index;
			int end = SelectionLength > 0 ? SelectionEnd : Caret.Index;
			if (text != (SelectionLength > 0 ? GetSelection() : string.Empty))
			{
				InsertPlainText(text);
				end = Caret.Index;
			}
			int link = -1;
			if (!string.IsNullOrEmpty(address))
			{
				// Addresses are stored once, as FromWriterDataToGlyphs does.
				link = Hyperlinks.IndexOf(address);
				if (link == -1)
				{
					Hyperlinks.Add(address);
					link = Hyperlinks.Count - 1;
				}
			}
			for (int i = start; i < end; i++)
				Glyphs[i].LinkIndex = link;
			SelectNone();
			MoveCaretToIndex(end, false);
			OnTextChanged(new WriterAreaEventArgs("Hyperlink"));
		}

		/// <summary>
		/// Opens the address of the link HoverLink points at with the system's handler.
		/// </summary>
		internal void ProcessHyperlink()
		{
			if (HoverLink > -1)
				OpenHyperlink(Hyperlinks[HoverLink]);
		}

		/// <summary>
		/// Hands an address to the system's handler (tests put a recorder in its place).
		/// </summary>
		internal static Action<string> OpenHyperlink = address => System.Diagnostics.Process.Start(address);

		/// <summary>
		/// Opens the field dialog, which inserts a field at the caret or changes the selected one.
		/// </summary>
		internal void FieldDialog()
		{
			if (GlobalProfile.IsWebApplication)
				return;

			using (FormField form = new FormField(this))
				form.ShowDialog();
		}

		/// <summary>
		/// Gives the selected field the item, or inserts a new field with it at the caret, and
		/// shows the field's value.
		/// </summary>
		internal void ApplyField(FieldItem item)
		{
			if (IsFieldSelected())
			{
				var glyph = (FieldGlyph)Glyphs[ObjectFocused];
				glyph.FieldItem = item;
				// An empty field always takes its value again.
				glyph.Text = string.Empty;
				UpdateFieldText(glyph, true);
			}
			else
			{
				var glyph = new FieldGlyph(Caret.Template) { FieldItem = item };
				UpdateFieldText(glyph, false);
				InsertGlyph(glyph);
				OnTextChanged(new WriterAreaEventArgs("InsertField"));
			}
		}

		internal void UpdateSelectedField()
		{
			if (!IsFieldSelectedAndUpdatable())
				return;
			var glyph = (FieldGlyph)Glyphs[ObjectFocused];
			glyph.Text = string.Empty;
			UpdateFieldText(glyph, true);
		}

		/// <summary>
		/// Replaces the selected field with plain glyphs of its text, in the field's style.
		/// </summary>
		internal void FieldToGlyphs()
		{
			if (!IsFieldSelected())
				return;
			int index = ObjectFocused;
			string text = Glyphs[index].Text;
			Caret.Template = new Glyph(Glyphs[index]);
			SelectionStart = index;
			SelectionEnd = index + 1;
			SelectionLength = 1;
			InsertGlyphs(StringToGlyphs(text));
			OnTextChanged(new WriterAreaEventArgs("FieldToGlyphs"));
		}

		#endregion
	}
}
