/*
 * Paints a text area onto a GDI+ Graphics and keeps the geometry (dock-point handles, size and
 * bounding box) that places the area on its surface, including when it is rotated. Draw moves the
 * origin to the inner text area, rotating it about the text centre when the area is unfocused and
 * has a non-zero angle. It then culls lines and glyphs against the clip, and draws in order:
 * backgrounds, paragraph separators, list markers, glyph content, selection and caret. Finally it
 * undoes its transform. Draw reads Handles[TextCenter] when rotated, so UpdateHandles must have
 * run for the current angle. DrawCaret relies on the per-line visible-glyph indices that Draw
 * stores.
 */
using System;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using SMath.Manager;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;
using WriterManager.Tools;

namespace WriterManager
{
	partial class WriterArea
	{
		/// <summary>
		/// X and Y are the area's outer origin on g. Every exit path must reverse the transform it
		/// applies, as the early return and the final lines both do, or later painting on the same
		/// Graphics would be shifted.
		/// </summary>
		private void Draw(Graphics g, float X, float Y)
		{
			// The origin moves to the text-centre handle, rotation is applied about it, then the
			// origin shifts back by half the inner size so the inner area's top-left is (0,0). For
			// example, with InnerSize 100x40 the final shift is (-50,-20).
			if(!focused && RotationAngle != 0)
			{
				PointF d = Handles[DockPoint.TextCenter];
				X += d.X; Y += d.Y;
				g.TranslateTransform(X, Y);
				g.RotateTransform(RotationAngle);
				g.TranslateTransform(-(InnerSize.Width / 2f), -(InnerSize.Height / 2f));
			}
			else
			{
				// Unrotated, the origin is the inner area's top-left; all glyph and line
				// coordinates below are relative to it.
				X += Margin.Left + Padding.Left; Y += Margin.Top + Padding.Top;
				g.TranslateTransform(X, Y);
			}
			// The fill starts at negative padding offsets so it also covers the padding; a fully
			// transparent colour draws nothing.
			if(BackColor.A != 0)
				using(Brush backBrush = new SolidBrush(BackColor))
					g.FillRectangle(backBrush, -Padding.Left, -Padding.Top, BaseSize.Width, BaseSize.Height);
			if(Focused)
				using(Brush focusBrush = new SolidBrush(Color.FromArgb(100, 220, 220, 220)))
				using(var pen = new Pen(Color.Black)
				      { DashStyle = DashStyle.Dot })
				{
					// Shaded strip with a dotted edge marks trailing spaces that extend past the
					// inner width.
					if(TrailingSpacesWidth > 0)
					{
						g.FillRectangle(focusBrush, InnerSize.Width - 0.5f, -0.5f, TrailingSpacesWidth + Padding.Right, InnerSize.Height);
						g.DrawLine(pen, InnerSize.Width, -0.5f, InnerSize.Width, InnerSize.Height);
					}
					// The caret paragraph's indent is stored in points and converted to pixels; an
					// indent of 0 draws no marker.
					if(Paragraphs[GetParagraphIndex(Caret.Index)].Indent > 0)
					{
						int indent = WriterEnvironment.PointsToPixels(Paragraphs[GetParagraphIndex(Caret.Index)].Indent);
						g.FillRectangle(focusBrush, -0.5f, -0.5f, indent, InnerSize.Height);
						int x = indent - 1;
						g.DrawLine(pen, x, -0.5f, x, InnerSize.Height);
					}
				}
			// Clip bounds are read after the translation, so they are compared directly with line
			// and glyph coordinates.
			RectangleF clip = g.ClipBounds;
			var right = clip.Right;
			var bottom = clip.Bottom;
			List<int> visibleGlyphs = new List<int>();
			int firstVisibleLine = -1, lastVisibleLine = -1;
			// When DpiX is not 96, vertical culling is skipped and every line is processed;
			// horizontal culling of glyphs still runs.
			bool isZoomableDevice = Math.Abs(g.DpiX - 96) > 0.01;
			for(int i = 0; i < Lines.Count; i++)
			{
				if(!isZoomableDevice)
				{
					// Lines are treated as ordered by Y: lines ending above the clip are skipped,
					// and the first line starting below it ends the scan.
					if(Lines[i].Y + Lines[i].HeightWithSpacing < clip.Y)
						continue;
					if(Lines[i].Y > bottom)
						break;
				}
				if(firstVisibleLine == -1)
					firstVisibleLine = i;
				lastVisibleLine = i;
				int firstVisibleGlyph = -1, lastVisibleGlyph = -1;
				// The glyph that first starts past the right edge is recorded as lastVisibleGlyph
				// but not added to visibleGlyphs, so LastVisibleGlyph can be one beyond what is
				// drawn.
				for(int j = Lines[i].FirstGlyph; j <= Lines[i].LastGlyph; j++)
				{
					if(Glyphs[j].VisibleRightBound < clip.X)
						continue;
					if(firstVisibleGlyph == -1)
						firstVisibleGlyph = j;
					lastVisibleGlyph = j;
					if(Glyphs[j].VisibleLeftBound > right)
						break;
					visibleGlyphs.Add(j);
				}
				if(firstVisibleGlyph > -1)
				{
					Lines[i].FirstVisibleGlyph = firstVisibleGlyph;
					Lines[i].LastVisibleGlyph = lastVisibleGlyph;
				}
				else
					Lines[i].FirstVisibleGlyph = Lines[i].LastVisibleGlyph = Lines[i].FirstGlyph;
			}
			// First pass: background fills for plain text glyphs only. Glyphs starting at or past
			// the inner width are skipped. A glyph of the hovered link gets a pale red fill even
			// when its own back colour is transparent.
			for(int i = 0; i < visibleGlyphs.Count; i++)
			{
				Glyph glyph = Glyphs[visibleGlyphs[i]];
				if(glyph is MathGlyph || glyph is ChildRegionGlyph || glyph is FieldGlyph || glyph.TextType == TextType.NewLine || glyph.TextType == TextType.Control || glyph is TableGlyph)
					continue;
				if(glyph.X >= InnerSize.Width)
					continue;
				bool hover = (Focused && HoverLink > -1 && glyph.LinkIndex == HoverLink);
				if(Colors[glyph.BackColorIndex].A == 0 && !hover && !(Focused && glyph is FieldGlyph))
					continue;
				using(Brush b = new SolidBrush(hover ? Color.FromArgb(255, 245, 245) : Colors[glyph.BackColorIndex]))
					g.FillRectangle(b, glyph.VisibleLeftBound - 0.5f, glyph.VisibleTopBound - 0.5f, glyph.VisibleWidth, glyph.VisibleHeight);
			}
			// With no line in the clip, the transform is undone in reverse order and nothing else
			// is drawn; FirstVisibleLine and LastVisibleLine keep their previous values.
			if(firstVisibleLine == -1)
			{
				if(!focused && RotationAngle != 0)
				{
					g.TranslateTransform(InnerSize.Width / 2f, InnerSize.Height / 2f);
					g.RotateTransform(-RotationAngle);
				}
				g.TranslateTransform(-X, -Y);
				return;
			}
			FirstVisibleLine = firstVisibleLine;
			LastVisibleLine = lastVisibleLine;
			// A separator is drawn once per paragraph, under its last line (the next line belongs
			// to another paragraph, or there is none), from the paragraph indent to the inner
			// width.
			for(int i = firstVisibleLine; i <= lastVisibleLine; i++)
			{
				LineMetrics paragraph = Paragraphs[Lines[i].ParentIndex];
				if(paragraph.SeparatorStyle == BorderStyles.None || paragraph.SeparatorThickness <= 0)
					continue;
				if(i != Lines.Count - 1 && Lines[i].ParentIndex == Lines[i+1].ParentIndex)
					continue;
				float y = Lines[i].Y + Lines[i].Height;
				float left = WriterEnvironment.PointsToPixels(paragraph.Indent);
				float separatorRight = InnerSize.Width;
				using(Pen p = new Pen(Color.Black, paragraph.SeparatorThickness))
				{
					if(paragraph.SeparatorStyle == BorderStyles.Dotted)
					{
						p.DashStyle = DashStyle.Dot;
						left -= 0.5f; separatorRight -= 0.5f;
					}
					else
						p.DashStyle = DashStyle.Solid;
					// Even pen widths are offset by half a pixel, the same adjustment the glyph
					// decoration lines use.
					if(p.Width % 2 == 0)
						y += .5f;
					g.DrawLine(p, left, y, separatorRight, y);
					// The double style repeats the same pen 2 pixels lower.
					if(paragraph.SeparatorStyle == BorderStyles.Double)
						g.DrawLine(p, left, y + 2, separatorRight, y + 2);
				}
			}
			// A list marker is drawn only on a paragraph's first line. The marker is itself an
			// area drawn by its own Draw, with its background taken from its first glyph's back
			// colour.
			for(int i = firstVisibleLine; i <= lastVisibleLine; i++)
			{
				LineMetrics paragraph = Paragraphs[Lines[i].ParentIndex];
				if(paragraph.ListAttributes == null || Lines[i].FirstGlyph != paragraph.FirstGlyph)
					continue;
				paragraph.ListAttributes.Marker.BackColor = paragraph.ListAttributes.Marker.Colors[paragraph.ListAttributes.Marker.Glyphs[0].BackColorIndex];
				paragraph.ListAttributes.Marker.Draw(g, paragraph.ListAttributes.MarkerLocation.X, paragraph.ListAttributes.MarkerLocation.Y);
				// The selection colour covers the marker when it is the active item, or when a
				// list branch is active and it shares the active item's parent.
				if(Focused && PreviewMode != PreviewMode.HideSelections)
				if(paragraph.ListAttributes == ActiveListItem || (IsListBranchActive && paragraph.ListAttributes.Parent == ActiveListItem.Parent))
				using(SolidBrush focusBrush = new SolidBrush(SelectColor))
					g.FillRectangle(focusBrush, paragraph.ListAttributes.MarkerLocation.X, paragraph.ListAttributes.MarkerLocation.Y, paragraph.ListAttributes.Marker.Size.Width, paragraph.ListAttributes.Marker.Size.Height);
			}
			// Second pass draws content in visibleGlyphs order; a Terminator glyph ends the pass.
			for(int i = 0; i < visibleGlyphs.Count; i++)
			{
				if(Glyphs[visibleGlyphs[i]].TextType == TextType.NewLine)
					continue;
				if(Glyphs[visibleGlyphs[i]].TextType == TextType.Terminator)
					break;
				var index = visibleGlyphs[i];
				if(Glyphs[index] is MathGlyph)
				{
					var region = ((MathGlyph)Glyphs[index]).MathRegion;
					// The region's location is computed from Location, margins, paddings and the
					// glyph offset rather than from g's current transform.
					region.Location = new Point(Location.X + Margin.Left + Padding.Left + Glyphs[index].X - 2, Margin.Top + Padding.Top + Location.Y + Glyphs[index].Y);
					region.OnPaint(new PaintEventOptions(SMath.Drawing.Graphics.Specifics.GraphicsFromNativeCanvas<Graphics>(g), new RectangleF(region.Location.X, region.Location.Y, region.BaseSize.Width - 8, region.BaseSize.Height - 8)));
					// A single selected math object that is not itself focused gets a dotted black
					// frame over a solid white one.
					if(ObjectFocused == index && SelectionLength == 1 && !region.Focused)
					{
						var w = region.BaseSize.Width - 5;
						var h = region.BaseSize.Height - 5;
						g.DrawRectangle(Pens.White, Glyphs[index].X - 1, Glyphs[index].Y - 1, w, h);
						using(var p = new Pen(Color.Black))
						{
							p.DashStyle = DashStyle.Dot;
							g.DrawRectangle(p, Glyphs[index].X - 1, Glyphs[index].Y - 1, w, h);
						}
					}
				}
				else if(Glyphs[index] is ChildRegionGlyph)
				{
					var childGlyph = (ChildRegionGlyph)Glyphs[index];
					// A child-region glyph with an empty ChildID is shown as a red block of its
					// size.
					if(string.IsNullOrEmpty(childGlyph.ChildID))
						g.FillRectangle(Brushes.Red, childGlyph.X, childGlyph.Y, childGlyph.Width + 1, childGlyph.Height + 1);
				}
				else if(Glyphs[index] is FieldGlyph)
				{
					// The field's nested area is drawn recursively at the glyph offset. Its
					// background is grey when either dictionary knows the field, pinkish when
					// neither does, and transparent when this area is unfocused.
					var fieldGlyph = Glyphs[index] as FieldGlyph;
					if(Focused)
					{
						Color c = WriterEnvironment.FieldDictionary.Exists(fieldGlyph.FieldItem) || FieldDictionary.Exists(fieldGlyph.FieldItem) ? Color.FromArgb(230, 230, 230) : Color.FromArgb(255, 230, 230);
						fieldGlyph.WriterArea.BackColor = c;
					}
					else
						fieldGlyph.WriterArea.BackColor = Color.Transparent;
					fieldGlyph.WriterArea.Draw(g, Glyphs[index].X, Glyphs[index].Y);
					if(Focused && ObjectFocused == index && SelectionLength == 1)
					{
						var x = Glyphs[index].X - 1;
						var y = Glyphs[index].Y - 1;
						g.DrawRectangle(Pens.White, x, y, Glyphs[index].Width + 1, Glyphs[index].Height + 1);
						using(var p = new Pen(Color.Black))
						{
							p.DashStyle = DashStyle.Dot;
							g.DrawRectangle(p, x, y, Glyphs[index].Width + 1, Glyphs[index].Height + 1);
						}	
					}
				}
				else if(Glyphs[index].TextType == TextType.Control)
				{
					// Control glyphs draw as a dark box with white text. A single character is
					// replaced by the Transliterator's readable name, padded with a space on each
					// side.
					FontMetrics fm = (Glyphs[index].Subscript || Glyphs[index].Superscript) ? Fonts[Glyphs[index].FontIndex].ChildFont : Fonts[Glyphs[index].FontIndex].BaseFont;
					var rect = new RectangleF(Glyphs[index].X, Glyphs[index].Y, Glyphs[index].Width, Glyphs[index].Height);
					using(Brush backBrush = new SolidBrush(Color.FromArgb(50, 50, 50)))
						g.FillRectangle(backBrush, rect);
					string ch = Glyphs[index].Text.Length == 1 ? Transliterator.GetReadableControlCharacter(Glyphs[index].Text[0]) : Glyphs[index].Text;
					g.DrawString(" " + ch + " ", fm.DrawingFont, Brushes.White, Glyphs[index].X, Glyphs[index].Y, StringFormat.GenericTypographic);
				}
				else
				{
					// A text glyph whose visible right edge passes the inner width is skipped
					// entirely rather than clipped.
					if(Glyphs[index].VisibleRightBound > InnerSize.Width)
						continue;
					FontMetrics fm = (Glyphs[index].Subscript || Glyphs[index].Superscript) ? Fonts[Glyphs[index].FontIndex].ChildFont : Fonts[Glyphs[index].FontIndex].BaseFont;
					bool hover = (Focused && HoverLink > -1 && Glyphs[index].LinkIndex == HoverLink);
					using(Brush glyphColor = new SolidBrush(hover ? Color.Red : Colors[Glyphs[index].ForeColorIndex]))
					{
						bool toAntiAlias = false;
						TextRenderingHint originalTextRenderingHint = g.TextRenderingHint;
						// Fonts over 20 points switch to AntiAliasGridFit for this glyph only; the
						// original hint is restored afterwards.
						if(fm.DrawingFont.SizeInPoints > 20)
						{
							g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
							toAntiAlias = true;
						}
						// A two-or-more-character Unknown glyph whose second character merges with
						// "o" into one text element is drawn in two parts. The tail is offset by
						// half the width, rounded: Width 9 gives 4.5, which Math.Round turns into
						// 4.
						if(Glyphs[index].TextType == TextType.Unknown && Glyphs[index].Text.Length > 1 && StringInfo.ParseCombiningCharacters("o" + Glyphs[index].Text[1]).Length == 1)
						{
							g.DrawString(Glyphs[index].Text[0].ToString(), fm.DrawingFont, glyphColor, Glyphs[index].X, Glyphs[index].Y, StringFormat.GenericTypographic);
							g.DrawString(Glyphs[index].Text.Substring(1), fm.DrawingFont, glyphColor, Glyphs[index].X + (int)Math.Round(Glyphs[index].Width / 2d), Glyphs[index].Y, StringFormat.GenericTypographic);
						}
						else
							g.DrawString(Glyphs[index].Text, fm.DrawingFont, glyphColor, Glyphs[index].X, Glyphs[index].Y, StringFormat.GenericTypographic);
						if(toAntiAlias)
							g.TextRenderingHint = originalTextRenderingHint;
					}
					// Over-, under- and strike lines sit at font-metric offsets from the glyph Y.
					// They span the visible bounds plus half a pixel on each side, and even
					// thicknesses are raised by half a pixel.
					if(fm.Overline)
						using(var p = new Pen(hover ? Color.Red : Colors[Glyphs[index].ForeColorIndex], fm.OverlineThickness))
						{
							float lineY = Glyphs[index].Y + fm.OverlineLocation;
							if(fm.OverlineThickness % 2 == 0)
								lineY -= 0.5f;
							g.DrawLine(p, Glyphs[index].VisibleLeftBound - 0.5f, lineY, Glyphs[index].VisibleRightBound + 0.5f, lineY);
						}
					if(fm.Underline)
					using(var p = new Pen(hover ? Color.Red : Colors[Glyphs[index].ForeColorIndex], fm.UnderlineThickness))
					{
						float lineY = Glyphs[index].Y + fm.UnderlineLocation;
						if(fm.UnderlineThickness % 2 == 0)
							lineY -= 0.5f;
						g.DrawLine(p, Glyphs[index].VisibleLeftBound - 0.5f, lineY, Glyphs[index].VisibleRightBound + 0.5f, lineY);
					}
					if(fm.Strikeout)
						using(var p = new Pen(hover ? Color.Red : Colors[Glyphs[index].ForeColorIndex], fm.StrikeoutThickness))
						{
							float lineY = Glyphs[index].Y + fm.StrikeoutLocation;
							if(fm.StrikeoutThickness % 2 == 0)
								lineY -= 0.5f;
							g.DrawLine(p, Glyphs[index].VisibleLeftBound - 0.5f, lineY, Glyphs[index].VisibleRightBound + 0.5f, lineY);
						}
					if(ShowSpellCheckWaves && Glyphs[index].SpellCheckFailed && Glyphs[index].TextType != TextType.WhiteSpace)
					{
						// The wave's left edge rounds down to even and its right edge rounds up to
						// even (X=5 gives left 4). Each 1-pixel dot drops by 1 when l%4 is 1 or 2,
						// giving a wave with a 4-pixel period.
						int left = Glyphs[index].X;
						if(left % 2 != 0) left--;
						int waveRight = Glyphs[index].VisibleRightBound;
						if(waveRight % 2 != 0) waveRight++;
						int waveY = Glyphs[index].Y + fm.UnderlineLocation;
						for(var l = left; l < waveRight; l++)
						{
							int step = (l % 4 == 1 || l % 4 == 2) ? 1 : 0;
							g.FillRectangle(Brushes.Red, l + 0.5f, waveY + step + 0.5f, 1, 1);
						}
					}
				}
			}
			if(Focused && !HideSelection && SelectionLength > 0)
			using(Brush focusBrush = new SolidBrush(SelectColor))
			{
				// Edge strips reach into the padding by at most 4 pixels. When the selection
				// starts at glyph 0 and that glyph is visible, a strip is also drawn to its left.
				int fL = Math.Min(4, Padding.Left), fR = Math.Min(4, Padding.Right);
				if(SelectionStart == 0 && visibleGlyphs.Count > 0 && visibleGlyphs[0] == 0)
					g.FillRectangle(focusBrush, Glyphs[0].VisibleLeftBound - fL, 0, fL, Lines[0].HeightWithSpacing);
				for(int i = 0; i < visibleGlyphs.Count; i++)
				{
					int index = visibleGlyphs[i];
					if(visibleGlyphs[i] < SelectionStart)
						continue;
					if(visibleGlyphs[i] >= SelectionEnd)
						break;
					// Each selected glyph is filled over its line's full height including spacing;
					// newline glyphs get no glyph-width fill.
					if(Glyphs[index].TextType != TextType.NewLine)
						g.FillRectangle(focusBrush, Glyphs[index].VisibleLeftBound, Lines[Glyphs[index].Line].Y, Glyphs[index].VisibleWidth, Lines[Glyphs[index].Line].HeightWithSpacing);
					// Only the last glyph of a line gets end-of-line strips. Newlines and
					// terminators get one at their left bound, whitespace after its right bound.
					// If the next glyph is still selected, a strip left of it bridges into the
					// following line's padding.
					if(index != Lines[Glyphs[index].Line].LastGlyph)
						continue;
					if(Glyphs[index].TextType == TextType.NewLine || Glyphs[index].TextType == TextType.Terminator)
						g.FillRectangle(focusBrush, Glyphs[index].VisibleLeftBound, Lines[Glyphs[index].Line].Y, fR, Lines[Glyphs[index].Line].HeightWithSpacing);
					if(Glyphs[index].TextType == TextType.WhiteSpace)
						g.FillRectangle(focusBrush, Glyphs[index].VisibleRightBound, Lines[Glyphs[index].Line].Y, fR, Lines[Glyphs[index].Line].HeightWithSpacing);
					int trailingIndex = index + 1;
					if(trailingIndex >= SelectionEnd)
						continue;
					g.FillRectangle(focusBrush, Glyphs[trailingIndex].VisibleLeftBound - fL, Lines[Glyphs[trailingIndex].Line].Y, fL, Lines[Glyphs[trailingIndex].Line].HeightWithSpacing);
				}
			}
			if(Focused && !Caret.Hide && Caret.IsBlinkVisible)
				DrawCaret(g);
			// Reverse order of the opening transform: undo the centring shift, then the rotation,
			// then the translation.
			if(!focused && RotationAngle != 0)
			{
				g.TranslateTransform(InnerSize.Width / 2f, InnerSize.Height / 2f);
				g.RotateTransform(-RotationAngle);
			}
			g.TranslateTransform(-X, -Y);
		}

		private void DrawCaret(Graphics g)
		{
			// The caret is hidden while text is selected, unless a drag is in progress.
			if(SelectionLength != 0 && !DragText) return;
			// The caret uses the template's font (the child font for sub- or superscript). Its top
			// aligns that font's ascent to the line's baseline: line Y + line ascent - font
			// ascent.
			FontMetrics fm = (Caret.Template.Subscript || Caret.Template.Superscript) ? Fonts[Caret.Template.FontIndex].ChildFont : Fonts[Caret.Template.FontIndex].BaseFont;
			float topY = Lines[Caret.Line].Y + Lines[Caret.Line].Ascent - fm.Ascent;
			// When the caret glyph lies on another line, as at the end of a wrapped line, X is the
			// right bound of the caret line's last visible glyph as stored by Draw.
			float X = (Glyphs[Caret.Index].Line != Caret.Line) ? Glyphs[Lines[Caret.Line].LastVisibleGlyph].VisibleRightBound : Glyphs[Caret.Index].VisibleLeftBound;
			if(GlobalProfile.OS != OSType.Unix)
				X += 1;
			else if(Glyphs.Count == 1)
				X -= 1;
			if(fm.Italic)
				X += 1;
			// Sub- and superscript carets shift by the difference between base and child descent
			// or ascent.
			if(Caret.Template.Subscript)
				topY += (Fonts[Caret.Template.FontIndex].BaseFont.Descent - Fonts[Caret.Template.FontIndex].ChildFont.Descent);
			else if(Caret.Template.Superscript)
				topY -= (Fonts[Caret.Template.FontIndex].BaseFont.Ascent - Fonts[Caret.Template.FontIndex].ChildFont.Ascent);
			// Fonts of 20 points or more get a 2-pixel pen, and that even width moves X left by
			// half a pixel. The caret length is LineSpacing - 1.
			if(((fm.SizeInPoints < 20) ? 1 : 2) % 2 == 0)
				X -= 0.5f;
			using(var p = new Pen(Colors[Caret.Template.ForeColorIndex], fm.SizeInPoints < 20 ? 1 : 2))
				g.DrawLine(p, X, topY, X, topY + fm.LineSpacing - 1);
		}

		/// <summary>
		/// Rebuilds the 18 dock points and Size, then always refreshes the bounding box. Unrotated
		/// (or focused), box and bounding-box handles coincide, and Size is FullSize when focused
		/// or BaseSize otherwise.
		/// </summary>
		public void UpdateHandles()
		{
			Handles = new Dictionary<DockPoint, PointF>(18);
			if(focused || RotationAngle == 0)
			{
				// TextCenter is the centre of the inner text area. It differs from the box centre
				// boxCenter when the margins or paddings are unequal.
				PointF textCenter = new PointF(Margin.Left + Padding.Left + InnerSize.Width / 2f, Margin.Top + Padding.Top + InnerSize.Height / 2f);
				PointF boxCenter = new PointF(BaseSize.Width / 2f, BaseSize.Height / 2f);
				Handles.Add(DockPoint.TopLeft, new PointF(0f, 0f));
				Handles.Add(DockPoint.TopCenter, new PointF(boxCenter.X, 0f));
				Handles.Add(DockPoint.TopRight, new PointF(BaseSize.Width, 0f));
				Handles.Add(DockPoint.MiddleLeft, new PointF(0f, boxCenter.Y));
				Handles.Add(DockPoint.TextCenter, textCenter);
				Handles.Add(DockPoint.MiddleRight, new PointF(BaseSize.Width, boxCenter.Y));
				Handles.Add(DockPoint.BottomLeft, new PointF(0f, BaseSize.Height));
				Handles.Add(DockPoint.BottomCenter, new PointF(boxCenter.X, BaseSize.Height));
				Handles.Add(DockPoint.BottomRight, new PointF(BaseSize.Width, BaseSize.Height));
				Handles.Add(DockPoint.TopLeftBoundingBox, new PointF(0f, 0f));
				Handles.Add(DockPoint.TopCenterBoundingBox, new PointF(boxCenter.X, 0f));
				Handles.Add(DockPoint.TopRightBoundingBox, new PointF(BaseSize.Width, 0f));
				Handles.Add(DockPoint.MiddleLeftBoundingBox, new PointF(0f, boxCenter.Y));
				Handles.Add(DockPoint.CenterBoundingBox, boxCenter);
				Handles.Add(DockPoint.MiddleRightBoundingBox, new PointF(BaseSize.Width, boxCenter.Y));
				Handles.Add(DockPoint.BottomLeftBoundingBox, new PointF(0f, BaseSize.Height));
				Handles.Add(DockPoint.BottomCenterBoundingBox, new PointF(boxCenter.X, BaseSize.Height));
				Handles.Add(DockPoint.BottomRightBoundingBox, new PointF(BaseSize.Width, BaseSize.Height));
				if(focused)
					Size = new Size(FullSize.Width, FullSize.Height);
				else
					Size = new Size(BaseSize.Width, BaseSize.Height);
			}
			else
			{
				// Corners are rotated about the top-left, then shifted by the smallest x and y so
				// the bounding box starts at (0,0). At 90° with BaseSize 100x40, the corners
				// become (0,0), (0,100), (-40,0) and (-40,100). The shift is (-40,0), and the
				// corners then span 40 by 100.
				double radians = RotationAngle * Math.PI / 180f;
				float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
				PointF topLeft = new PointF(0, 0);
				PointF bottomRight = Rotate(BaseSize.Width, BaseSize.Height, cos, sin);
				PointF topRight = Rotate(BaseSize.Width, 0, cos, sin);
				PointF bottomLeft = Rotate(0, BaseSize.Height, cos, sin);
				PointF center = Rotate(Margin.Left + Padding.Left + InnerSize.Width / 2f, Margin.Top + Padding.Top + InnerSize.Height / 2f, cos, sin);
				SizeF size = GetBoundsSize(GetBoundsSize(topLeft, bottomRight), GetBoundsSize(topRight, bottomLeft));
				// Size is rounded to whole pixels. Edge handles are midpoints of the rotated
				// corners, while bounding-box handles use the rounded size.
				int newHeight = (int)Math.Round(size.Height);
				int newWidth = (int)Math.Round(size.Width);
				PointF shift = new PointF(Math.Min(topLeft.X, Math.Min(topRight.X, Math.Min(bottomLeft.X, bottomRight.X))), Math.Min(topLeft.Y, Math.Min(topRight.Y, Math.Min(bottomLeft.Y, bottomRight.Y))));
				PointF newCenter = new PointF(newWidth / 2f, newHeight / 2f);
				topLeft = Difference(topLeft, shift);
				bottomRight = Difference(bottomRight, shift);
				topRight = Difference(topRight, shift);
				bottomLeft = Difference(bottomLeft, shift);
				center = Difference(center, shift);
				Handles.Add(DockPoint.TopLeft, topLeft);
				Handles.Add(DockPoint.TopCenter, Average(topLeft, topRight));
				Handles.Add(DockPoint.TopRight, topRight);
				Handles.Add(DockPoint.MiddleLeft, Average(topLeft, bottomLeft));
				Handles.Add(DockPoint.TextCenter, center);
				Handles.Add(DockPoint.MiddleRight, Average(topRight, bottomRight));
				Handles.Add(DockPoint.BottomLeft, bottomLeft);
				Handles.Add(DockPoint.BottomCenter, Average(bottomLeft, bottomRight));
				Handles.Add(DockPoint.BottomRight, bottomRight);
				Handles.Add(DockPoint.TopLeftBoundingBox, new PointF(0f, 0f));
				Handles.Add(DockPoint.TopCenterBoundingBox, new PointF(newCenter.X, 0f));
				Handles.Add(DockPoint.TopRightBoundingBox, new PointF(newWidth, 0f));
				Handles.Add(DockPoint.MiddleLeftBoundingBox, new PointF(0f, newCenter.Y));
				Handles.Add(DockPoint.CenterBoundingBox, new PointF(newCenter.X, newCenter.Y));
				Handles.Add(DockPoint.MiddleRightBoundingBox, new PointF(newWidth, newCenter.Y));
				Handles.Add(DockPoint.BottomLeftBoundingBox, new PointF(0f, newHeight));
				Handles.Add(DockPoint.BottomCenterBoundingBox, new PointF(newCenter.X, newHeight));
				Handles.Add(DockPoint.BottomRightBoundingBox, new PointF(newWidth, newHeight));
				Size = new Size(newWidth, newHeight);
			}
			UpdateBoundingBox();
		}

		public void UpdateBoundingBox()
		{
			// Location is where the chosen DockPoint sits, so that handle's offset is subtracted
			// to get the top-left. With the CenterBoundingBox handle at (50,20) and Location
			// (200,100), the box starts at (150,80).
			PointF location = DockPoint == DockPoint.TopLeftBoundingBox ? Location : Difference(Location, Handles[DockPoint]);
			BoundingBox = new RectangleF(location, Size);
		}

		/// <summary>
		/// Re-measures every ChildRegionGlyph on lines flagged HasChildrenRegions. It then reflows
		/// the whole paragraph range from the first to the last such line in a single
		/// UpdateParagraphs call. Null or empty Lines returns at once.
		/// </summary>
		public void UpdateChildrenRegions()
		{
			if(Lines == null || Lines.Count == 0)
				return;
			int toUpdateStart = -1, toUpdateEnd = -1;
			for(int i = 0; i < Lines.Count; i++)
			{
				if(!Lines[i].HasChildrenRegions)
					continue;
				toUpdateEnd = i;
				if(toUpdateStart < 0)
					toUpdateStart = i;
				for(int j = Lines[i].FirstGlyph; j <= Lines[i].LastGlyph; j++)
					if(Glyphs[j] is ChildRegionGlyph)
						((ChildRegionGlyph)Glyphs[j]).GetSize(Parent);
			}
			if(toUpdateStart > -1)
				UpdateParagraphs(Lines[toUpdateStart].ParentIndex, Lines[toUpdateEnd].ParentIndex, 0);
		}

		/// <summary>
		/// Moves the area while keeping the anchor and handles; only the bounding box is
		/// recomputed.
		/// </summary>
		public void SetLocation(Point location)
		{
			Location = location;
			UpdateBoundingBox();
		}

		/// <summary>
		/// Also changes which handle Location refers to.
		/// </summary>
		public void SetLocation(Point location, DockPoint dockPoint)
		{
			Location = location;
			DockPoint = dockPoint;
			UpdateBoundingBox();
		}

		public void SetRotation(int rotationAngle)
		{
			// Normalises to 0–359: -90 % 360 = -90, plus 360 gives 270, and 270 % 360 stays 270;
			// 450 becomes 90. Handles are then rebuilt, the size is marked outdated, and a
			// "Rotation" change is raised.
			rotationAngle %= 360;
			RotationAngle = (rotationAngle + 360) % 360;
			UpdateHandles();
			SizeOutdated = true;
			OnCanvasChanged(new WriterArea.WriterAreaEventArgs("Rotation"));
		}

		private PointF Rotate(float x, float y, float cos, float sin)
		{
			// Rotation about the origin; with y pointing down, positive angles turn clockwise,
			// like RotateTransform.
			return new PointF(x * cos - y * sin, x * sin + y * cos);
		}

		private PointF Mirror(PointF p)
		{
			return new PointF(-p.X, -p.Y);
		}

		PointF Sum(PointF p1, PointF p2)
		{
			return new PointF(p1.X + p2.X, p1.Y + p2.Y);
		}

		PointF Difference(PointF p1, PointF p2)
		{
			// Component-wise subtraction, used to shift rotated points and to turn Location into a
			// top-left corner.
			return new PointF(p1.X - p2.X, p1.Y - p2.Y);
		}

		PointF Average(PointF p1, PointF p2)
		{
			// Midpoint of two points, used for the edge handles of a rotated box.
			return new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
		}
	}
}
