using System;
using System.Collections.Generic;
using SMath.Controls;
using SMath.Drawing;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea
	{
		#region Math

		internal bool IsMathFocusedAndActive()
		{
			return ObjectFocused > -1 && ObjectFocused < Glyphs.Count && ObjectActive == ObjectFocused && Glyphs[ObjectFocused] is MathGlyph;
		}

		internal bool IsMathSelectedOrFocused()
		{
			return (ObjectFocused > -1 && ObjectFocused < Glyphs.Count && Glyphs[ObjectFocused] is MathGlyph) ||
				(SelectionLength == 1 && Glyphs[SelectionStart] is MathGlyph);
		}

		/// <summary>
		/// Leaves the formula being edited; else enters the formula that is selected or focused;
		/// else inserts a new formula at the caret, in the caret's font and colours, and enters it.
		/// </summary>
		internal void MathEdit()
		{
			if (IsMathFocusedAndActive())
			{
				MathEditExit();
				OnCanvasChanged(new WriterAreaEventArgs("MathEditExit"));
				return;
			}
			int index;
			bool inserted = !IsMathSelectedOrFocused();
			if (!inserted)
			{
				index = ObjectFocused > -1 && Glyphs[ObjectFocused] is MathGlyph ? ObjectFocused : SelectionStart;
			}
			else
			{
				if (ReadOnly)
				{
					return;
				}
				System.Drawing.Font font = Fonts[Caret.Template.FontIndex].BaseFont.Font;
				MathGlyph glyph = new MathGlyph(Caret.Template);
				glyph.MathRegion = new MathRegion(SessionProfile);
				glyph.MathRegion.Font = new FontInfo(font.FontFamily.Name, font.Size, font.Style);
				glyph.MathRegion.TextColor = GetColor(Caret.Template.ForeColorIndex);
				glyph.MathRegion.BackColor = GetColor(Caret.Template.BackColorIndex);
				glyph.MathRegion.PrePainter();
				// InsertGlyphs replaces the selection and leaves the caret after the formula.
				InsertGlyphs(new List<Glyph> { glyph, new TerminatorGlyph(Caret.Template) });
				index = Caret.Index - 1;
			}
			// Entered as a double-click enters it: a one-glyph selection with the caret after it.
			ObjectFocused = index;
			ObjectActive = index;
			SelectionStart = index;
			SelectionEnd = index + 1;
			SelectionLength = 1;
			SelectionPivot = index;
			Caret.Index = SelectionEnd;
			Caret.Line = Glyphs[Caret.Index].Line;
			Caret.Hide = true;
			HideSelection = true;
			((MathGlyph)Glyphs[index]).MathRegion.Focused = true;
			if (inserted)
			{
				OnTextChanged(new WriterAreaEventArgs("MathEdit"));
			}
			else
			{
				OnCanvasChanged(new WriterAreaEventArgs("MathEdit"));
			}
		}

		/// <summary>
		/// Leaves the formula being edited, if any: it loses focus and the caret, which stands
		/// after it while it is edited, shows again there with nothing selected.
		/// </summary>
		internal void MathEditExit()
		{
			if (ObjectActive > -1 && ObjectActive < Glyphs.Count && Glyphs[ObjectActive] is MathGlyph)
			{
				((MathGlyph)Glyphs[ObjectActive]).MathRegion.Focused = false;
				SelectionStart = Caret.Index;
				SelectionEnd = Caret.Index;
				SelectionPivot = Caret.Index;
				SelectionLength = 0;
				ObjectFocused = -1;
				Caret.Hide = false;
				HideSelection = false;
			}
			ObjectActive = -1;
		}

		#endregion
	}
}
