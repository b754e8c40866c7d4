/*
 * Lays out the writer area's glyphs and applies font changes to them. UpdateParagraphs groups
 * glyphs into paragraph metrics, keeps the existing wrapped Lines in step with them, and then has
 * Wrap rebuild lines only for the changed paragraphs. UpdateLinesAlignments turns lines into pixel
 * positions for glyphs and list markers, and records each glyph's line so GetParagraphIndex can
 * map a glyph back to its paragraph. Fonts and colors are shared palettes addressed by index,
 * grown on demand by GetFontIndex and GetColorIndex. The ChangeFont methods edit the active list
 * marker style, the caret template, or the glyphs of the selection or of the word under the caret,
 * then rerun layout for that range.
 */
using SMath.Controls;
using SMath.Manager;
using System;
using System.Collections.Generic;
using System.Drawing;
using SMath.Drawing;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;
namespace WriterManager
{
	public partial class WriterArea : IDisposable
	{
		/// <summary>
		/// Rebuilds the paragraph metrics for old paragraphs firstParagraph..lastParagraph and
		/// keeps those before and after. glyphsShift is the number of glyphs inserted (or, if
		/// negative, removed) inside the range since the old metrics were built. Paragraphs after
		/// the range are reused as the same objects and moved in place by that shift.
		/// </summary>
		private void UpdateParagraphs(int firstParagraph, int lastParagraph, int glyphsShift)
		{
			WriterEnvironment.LogInfo("> UpdateParagraphs");
			int firstGlyph = 0;
			int lastGlyph = this.Glyphs.Count - 1;
			// With at most one paragraph the range is the whole current glyph list, so glyphsShift
			// is not added here.
			if (this.Paragraphs.Count > 1)
			{
				firstGlyph = this.Paragraphs[firstParagraph].FirstGlyph;
				// Old paragraph bounds predate the edit; adding the shift maps the old end onto
				// the current glyph list. Example: the range ended at glyph 40 and 5 glyphs were
				// typed, so lastGlyph is 45.
				lastGlyph = this.Paragraphs[lastParagraph].LastGlyph + glyphsShift;
			}
			List<LineMetrics> newParagraphs = new List<LineMetrics>();
			List<int> listRunStarts = new List<int>();
			for (int i = 0; i < firstParagraph; i++)
			{
				newParagraphs.Add(this.Paragraphs[i]);
				// A list run starts at a list paragraph that is first or follows a non-list
				// paragraph; these indices are collected here, in the rebuilt range and after it,
				// for the ListSync calls at the end.
				if (this.Paragraphs[i].ListAttributes != null && (i == 0 || this.Paragraphs[i - 1].ListAttributes == null))
				{
					listRunStarts.Add(i);
				}
			}
			// With no paragraphs yet, the walk starts at glyph 0; if the glyph list is also empty,
			// lastGlyph is -1 and the loop does not run.
			int j = (this.Paragraphs.Count == 0) ? 0 : firstGlyph;
			while (j <= lastGlyph)
			{
				LineMetrics lineMetrics = new LineMetrics(j);
				// Paragraph settings come from the Paragraph referenced by the paragraph's first
				// glyph, which UpdateLinesAlignments assigns to every glyph it places.
				lineMetrics.Alignment = this.Glyphs[j].Paragraph.Alignment;
				lineMetrics.Indent = this.Glyphs[j].Paragraph.Indent;
				lineMetrics.TextIndent = this.Glyphs[j].Paragraph.TextIndent;
				lineMetrics.SeparatorStyle = this.Glyphs[j].Paragraph.SeparatorStyle;
				lineMetrics.SeparatorThickness = this.Glyphs[j].Paragraph.SeparatorThickness;
				lineMetrics.ListAttributes = this.Glyphs[j].Paragraph.ListAttributes;
				if (lineMetrics.ListAttributes != null)
				{
					// Each rebuilt paragraph gets a clone rather than the instance held by the
					// glyph's paragraph.
					lineMetrics.ListAttributes = lineMetrics.ListAttributes.Clone();
					if (newParagraphs.Count == 0 || newParagraphs[newParagraphs.Count - 1].ListAttributes == null)
					{
						listRunStarts.Add(newParagraphs.Count);
					}
				}
				// UpdateLineMetrics measures one paragraph from glyph j and sets its LastGlyph,
				// which decides where the next one starts. A nonzero return changes the glyph
				// count, so it is added to lastGlyph to keep the loop ending at the range's real
				// last glyph, and to glyphsShift so later paragraphs move by the same amount.
				int addedGlyphs = this.UpdateLineMetrics(lineMetrics, true, 0);
				newParagraphs.Add(lineMetrics);
				if (addedGlyphs != 0)
				{
					glyphsShift += addedGlyphs;
					lastGlyph += addedGlyphs;
				}
				j = lineMetrics.LastGlyph + 1;
			}
			// After the walk, j should sit just past lastGlyph. If it does not, the measured
			// paragraphs did not end on the expected boundary. The j > 0 test leaves out the empty
			// case where the loop never ran.
			if (j > 0 && j != lastGlyph + 1)
			{
				WriterEnvironment.LogInfo("Wrong shift applied.");
				// The rebuild then continues to the end of the glyph list, ignoring any further
				// glyph count changes.
				lastGlyph = this.Glyphs.Count - 1;
				while (j <= lastGlyph)
				{
					LineMetrics lineMetrics = new LineMetrics(j);
					lineMetrics.Alignment = this.Glyphs[j].Paragraph.Alignment;
					lineMetrics.Indent = this.Glyphs[j].Paragraph.Indent;
					lineMetrics.TextIndent = this.Glyphs[j].Paragraph.TextIndent;
					lineMetrics.SeparatorStyle = this.Glyphs[j].Paragraph.SeparatorStyle;
					lineMetrics.SeparatorThickness = this.Glyphs[j].Paragraph.SeparatorThickness;
					lineMetrics.ListAttributes = this.Glyphs[j].Paragraph.ListAttributes;
					if (lineMetrics.ListAttributes != null)
					{
						lineMetrics.ListAttributes = lineMetrics.ListAttributes.Clone();
						if (newParagraphs.Count == 0 || newParagraphs[newParagraphs.Count - 1].ListAttributes == null)
						{
							listRunStarts.Add(newParagraphs.Count);
						}
					}
					this.UpdateLineMetrics(lineMetrics, true, 0);
					newParagraphs.Add(lineMetrics);
					j = lineMetrics.LastGlyph + 1;
				}
				// Treating every old paragraph as replaced means the copy loop below adds nothing.
				// It also means the Lines patch finds no line past lastParagraph and points every
				// line after firstParagraph at firstParagraph.
				lastParagraph = this.Paragraphs.Count - 1;
			}
			// Index of the last rebuilt paragraph, taken before the later paragraphs are appended;
			// it bounds the range Wrap rebuilds.
			int newLastParagraph = newParagraphs.Count - 1;
			for (int k = lastParagraph + 1; k < this.Paragraphs.Count; k++)
			{
				if (glyphsShift != 0)
				{
					// Example: with glyphsShift 3, a later paragraph spanning glyphs 50..80
					// becomes 53..83.
					this.Paragraphs[k].FirstGlyph += glyphsShift;
					this.Paragraphs[k].LastGlyph += glyphsShift;
				}
				if (this.Paragraphs[k].ListAttributes != null && (newParagraphs.Count == 0 || newParagraphs[newParagraphs.Count - 1].ListAttributes == null))
				{
					listRunStarts.Add(newParagraphs.Count);
				}
				newParagraphs.Add(this.Paragraphs[k]);
			}
			// Wrapped lines are patched in place before Wrap runs. Lines are walked from the end.
			// Lines of later paragraphs take the change in paragraph count (paragraphCountChange)
			// and the glyph shift. Lines inside the range are pointed at firstParagraph, so Wrap
			// only looks up their indices and rebuilds them. The walk stops at the first line at or
			// before firstParagraph, since earlier lines are untouched.
			if (this.WrapWidth > 0)
			{
				// paragraphCountChange is the change in paragraph count. If two old paragraphs became
				// three, newLastParagraph - lastParagraph is 1.
				int paragraphCountChange = newLastParagraph - lastParagraph;
				for (int l = this.Lines.Count - 1; l > -1; l--)
				{
					if (this.Lines[l].ParentIndex > lastParagraph)
					{
						this.Lines[l].ParentIndex += paragraphCountChange;
						this.Lines[l].FirstGlyph += glyphsShift;
						this.Lines[l].LastGlyph += glyphsShift;
					}
					else
					{
						if (this.Lines[l].ParentIndex <= firstParagraph)
						{
							break;
						}
						this.Lines[l].ParentIndex = firstParagraph;
					}
				}
			}
			// ListSync and Wrap read this.Paragraphs, so the new list has to be in place before
			// they run.
			this.Paragraphs = newParagraphs;
			foreach (int listRunStart in listRunStarts)
			{
				this.ListSync(listRunStart, false);
			}
			// Wrap rebuilds lines only for firstParagraph..newLastParagraph and reuses other lines
			// by ParentIndex. That is why ParentIndex and glyph bounds were patched above, before
			// this call.
			this.Wrap(firstParagraph, newLastParagraph);
			this.UpdateSizes();
		}

		/// <summary>
		/// Maps glyph indices to paragraphs through each glyph's Line and that line's ParentIndex,
		/// so glyph Line values must be current. No shift is passed.
		/// </summary>
		private void UpdateParagraphs(int firstGlyph, int lastGlyph)
		{
			WriterEnvironment.LogInfo("> UpdateParagraphs(2)");
			int firstParagraph = this.GetParagraphIndex(firstGlyph);
			int lastParagraph = this.GetParagraphIndex(lastGlyph);
			this.UpdateParagraphs(firstParagraph, lastParagraph, 0);
		}

		private void UpdateParagraphs()
		{
			WriterEnvironment.LogInfo("> UpdateParagraphs(0)");
			// With no paragraphs this passes (0, -1), and the callee's whole-glyph-list branch
			// still covers every glyph.
			this.UpdateParagraphs(0, this.Paragraphs.Count - 1, 0);
		}

		/// <summary>
		/// Rebuilds this.Lines from Paragraphs. Lines of paragraphs outside
		/// firstParagraph..lastParagraph are kept as they are, matched by ParentIndex; those inside
		/// are cloned whole or broken at breakWidth.
		/// </summary>
		private void Wrap(int firstParagraph, int lastParagraph)
		{
			WriterEnvironment.LogInfo("> Wrap");
			// Without a wrap width, every paragraph becomes one line, whatever range was asked
			// for.
			if (this.WrapWidth == 0)
			{
				this.Lines = new List<LineMetrics>();
				for (int i = 0; i < this.Paragraphs.Count; i++)
				{
					this.Lines.Add(this.Paragraphs[i].Clone());
					this.Lines[i].ParentIndex = i;
				}
				return;
			}
			List<LineMetrics> newLines = new List<LineMetrics>();
			// MinWidth is recomputed over all paragraphs as the largest indent in pixels plus
			// paragraph MinWidth, with 10 as the floor.
			this.MinWidth = 10;
			for (int j = 0; j < this.Paragraphs.Count; j++)
			{
				this.MinWidth = Math.Max(WriterEnvironment.PointsToPixels(this.Paragraphs[j].Indent) + this.Paragraphs[j].MinWidth, this.MinWidth);
			}
			// Lines never break narrower than MinWidth. Example: WrapWidth 200 and a paragraph
			// with a 30 px indent and MinWidth 250 give MinWidth 280, so breakWidth is 280.
			int breakWidth = Math.Max(this.WrapWidth, this.MinWidth);
			for (int k = 0; k < this.Paragraphs.Count; k++)
			{
				if (k < firstParagraph || k > lastParagraph)
				{
					// This scans all old lines for each kept paragraph, so kept lines come out in
					// paragraph order.
					for (int l = 0; l < this.Lines.Count; l++)
					{
						if (this.Lines[l].ParentIndex == k)
						{
							newLines.Add(this.Lines[l]);
						}
					}
				}
				else if (this.Paragraphs[k].FirstGlyph == this.Paragraphs[k].LastGlyph || this.Paragraphs[k].Width < breakWidth)
				{
					// A one-glyph paragraph or one narrower than breakWidth stays a single line.
					LineMetrics lineMetrics = this.Paragraphs[k].Clone();
					lineMetrics.ParentIndex = k;
					newLines.Add(lineMetrics);
				}
				else
				{
					int lineStart = this.Paragraphs[k].FirstGlyph;
					while (lineStart < this.Paragraphs[k].LastGlyph)
					{
						// Wrapped lines copy only alignment and indents. UpdateLinesAlignments
						// reads list and other settings from the parent paragraph through
						// ParentIndex.
						LineMetrics lineMetrics = new LineMetrics(lineStart);
						lineMetrics.ParentIndex = k;
						lineMetrics.Alignment = this.Paragraphs[k].Alignment;
						lineMetrics.Indent = this.Paragraphs[k].Indent;
						lineMetrics.TextIndent = this.Paragraphs[k].TextIndent;
						// With false and breakWidth, UpdateLineMetrics ends the line where it fits
						// and sets LastGlyph, and the next line starts right after it.
						this.UpdateLineMetrics(lineMetrics, false, breakWidth);
						newLines.Add(lineMetrics);
						lineStart = lineMetrics.LastGlyph + 1;
					}
				}
			}
			this.Lines = newLines;
		}

		/// <summary>
		/// Sets Y for every line by stacking line heights plus LineGapPx. X, list marker positions
		/// and glyph coordinates are recomputed only for lines whose paragraph lies in
		/// firstParagraph..lastParagraph.
		/// </summary>
		private void UpdateLinesAlignments(int firstParagraph, int lastParagraph)
		{
			WriterEnvironment.LogInfo("> UpdateLinesAlignment");
			// The last line of a justified paragraph is stretched only when wider than 80% of the
			// inner width; for an inner width of 500 that is 400.
			int lastLineJustifyWidth = (int)(this.InnerSize.Width * 0.8);
			int y = 0;
			for (int i = 0; i < this.Lines.Count; i++)
			{
				LineMetrics lineMetrics = this.Lines[i];
				lineMetrics.Y = y;
				y += lineMetrics.HeightWithSpacing + this.LineGapPx;
				if (lineMetrics.ParentIndex >= firstParagraph && lineMetrics.ParentIndex <= lastParagraph)
				{
					LineMetrics paragraph = this.Paragraphs[lineMetrics.ParentIndex];
					// The text indent applies only to a paragraph's first line.
					int textIndent = (lineMetrics.FirstGlyph == paragraph.FirstGlyph) ? WriterEnvironment.PointsToPixels(paragraph.TextIndent) : 0;
					int lineX = WriterEnvironment.PointsToPixels(paragraph.Indent) + textIndent;
					int gapPadding = 0;
					int gapRemainder = 0;
					if ((paragraph.Alignment & Features.HorizontalAlignments) == Features.RightAlignment)
					{
						lineX += this.InnerSize.Width - lineMetrics.Width;
					}
					else if ((paragraph.Alignment & Features.HorizontalAlignments) == Features.CenterAlignment)
					{
						// Example: inner width 500, line width 300, indent and text indent 0, so
						// the line starts at 100.
						lineX += (this.InnerSize.Width - lineMetrics.Width + textIndent) / 2;
					}
					else if ((paragraph.Alignment & Features.HorizontalAlignments) == Features.JustifyAlignment)
					{
						// Only gaps before the trailing whitespace are stretched. The remainder is
						// handed out one pixel per gap from the left. Example: inner 500, width
						// 473, 5 gaps give padding 5 and remainder 2, so the first two gaps get 6,
						// the rest 5, 27 in all.
						int gapCount = lineMetrics.Whitespaces - lineMetrics.TrailingWhitespacesCount;
						if (gapCount > 0)
						{
							gapPadding = (this.InnerSize.Width - lineMetrics.Width) / gapCount;
							gapRemainder = (this.InnerSize.Width - lineMetrics.Width) % gapCount;
						}
						else
						{
							gapPadding = 0;
							gapRemainder = 0;
						}
					}
					lineMetrics.X = lineX;
					if (paragraph.ListAttributes != null && lineMetrics.FirstGlyph == paragraph.FirstGlyph)
					{
						// The marker sits left of the line start by the marker's width, or by the
						// parent's MaxChildWidth for far-aligned markers, and by the style's text
						// margin in pixels.
						float x = -0.5f + lineMetrics.X - ((paragraph.ListAttributes.Style.Alignment == MarkerAlignment.Far) ? paragraph.ListAttributes.Parent.MaxChildWidth : paragraph.ListAttributes.Marker.Width) - WriterEnvironment.PointsToPixels(paragraph.ListAttributes.Style.TextMargin);
						// Puts the marker's first-line baseline, below its top padding and margin,
						// on the text line's baseline.
						int markerY = lineMetrics.Y + lineMetrics.Ascent - (paragraph.ListAttributes.Marker.Lines[0].Ascent + paragraph.ListAttributes.Marker.Padding.Top + paragraph.ListAttributes.Marker.Margin.Top);
						paragraph.ListAttributes.MarkerLocation = new PointF(x, markerY);
					}
					int glyphX = lineX;
					if (GlobalProfile.OS != OSType.Windows)
					{
						glyphX -= 2;
					}
					for (int k = lineMetrics.FirstGlyph; k <= lineMetrics.LastGlyph; k++)
					{
						Glyph glyph = this.Glyphs[k];
						// Line and Paragraph are written on every glyph here; GetParagraphIndex
						// and the paragraph rebuild depend on them.
						glyph.Line = i;
						glyph.Paragraph = paragraph;
						glyph.JustifyPadding = 0;
						// Justify padding goes to a whitespace glyph only when there is padding to
						// give, the line is not the paragraph's last line or is wider than the 80%
						// limit, and the glyph comes before any trailing whitespace.
						if (glyph.TextType == TextType.WhiteSpace && (gapPadding > 0 || gapRemainder > 0) && (lineMetrics.LastGlyph != paragraph.LastGlyph || lineMetrics.Width > lastLineJustifyWidth) && (lineMetrics.TrailingWhitespacesCount == 0 || k < lineMetrics.TrailingWhitespacesIndex))
						{
							glyph.JustifyPadding = gapPadding;
							if (gapRemainder > 0)
							{
								glyph.JustifyPadding++;
								gapRemainder--;
							}
						}
						glyph.X = glyphX + glyph.LeftPadding + glyph.JustifyPadding;
						glyph.Y = lineMetrics.Y;
						if (glyph is MathGlyph)
						{
							MathRegion mathRegion = ((MathGlyph)glyph).MathRegion;
							glyph.X++;
							// Shifts the math region so that its baseline, found from its middle
							// line, lands on the line's baseline.
							glyph.Y += lineMetrics.Ascent - (int)mathRegion.MiddleLine - WriterEnvironment.MiddleToBaselineOffset(mathRegion);
						}
						else if (glyph is ChildRegionGlyph)
						{
							ChildRegionGlyph childRegionGlyph = glyph as ChildRegionGlyph;
							glyph.X++;
							glyph.Y += (int)(lineMetrics.Ascent - childRegionGlyph.MiddleLine - childRegionGlyph.MiddleToBaseLine) + 1;
							if (!string.IsNullOrEmpty(childRegionGlyph.ChildID))
							{
								// A child region with an ID also has its stored position in the
								// parent's Children moved to follow the glyph.
								this.Parent.Children.ReviseByRef(childRegionGlyph.ChildCode, new PointF(glyph.X + 1, glyph.Y), null, null, null);
							}
						}
						else if (!(glyph is TableGlyph) && glyph.TextType != TextType.NewLine)
						{
							// Text is aligned on the line baseline by the ascent difference; sub-
							// and superscripts use the smaller ChildFont.
							FontMetrics fontMetrics = (glyph.Subscript || glyph.Superscript) ? this.Fonts[glyph.FontIndex].ChildFont : this.Fonts[glyph.FontIndex].BaseFont;
							int yOffset = lineMetrics.Ascent - fontMetrics.Ascent;
							if (glyph.Subscript)
							{
								// Example: line ascent 20 and child ascent 10 give offset 10; a
								// superscript with base ascent 16 then moves up by 6, to 4.
								yOffset += this.Fonts[glyph.FontIndex].BaseFont.Descent - this.Fonts[glyph.FontIndex].ChildFont.Descent;
							}
							else if (glyph.Superscript)
							{
								yOffset -= this.Fonts[glyph.FontIndex].BaseFont.Ascent - this.Fonts[glyph.FontIndex].ChildFont.Ascent;
							}
							glyph.Y += yOffset;
						}
						glyph.UpdateCoordinates();
						glyphX += glyph.VisibleWidth;
					}
				}
			}
			// Line numbers may have changed, so the caret's line is read again from the glyph at
			// the caret.
			this.Caret.Line = this.Glyphs[this.Caret.Index].Line;
		}

		private int GetGlyphFromPoint(float x, float y)
		{
			int lineIndex = this.Lines.Count - 1;
			int halfGap = this.LineGapPx / 2;
			while (lineIndex > 0 && this.Lines[lineIndex].Y - halfGap >= y)
			{
				lineIndex--;
			}
			// x is nudged one pixel right before it is compared with glyph right bounds.
			x += 1f;
			if (this.Lines[lineIndex].FirstGlyph == this.Lines[lineIndex].LastGlyph)
			{
				return this.Lines[lineIndex].FirstGlyph;
			}
			int i;
			// Returns the first visible glyph whose right bound lies past x, or LastVisibleGlyph
			// when x is beyond them all.
			for (i = this.Lines[lineIndex].FirstVisibleGlyph; i < this.Lines[lineIndex].LastVisibleGlyph; i++)
			{
				if (x < this.Glyphs[i].VisibleRightBound)
				{
					break;
				}
			}
			return i;
		}

		/// <summary>
		/// Collapses the selection onto the caret index, with that index as pivot.
		/// </summary>
		private void InitSelection()
		{
			int index = this.Caret.Index;
			this.SelectionPivot = index;
			this.SelectionStart = index;
			this.SelectionEnd = index;
			this.SelectionLength = 0;
		}

		/// <summary>
		/// Colors is a shared palette; a color is added once and then addressed by its index.
		/// </summary>
		internal int GetColorIndex(Color color)
		{
			int index = this.Colors.IndexOf(color);
			if (index == -1)
			{
				index = this.Colors.Count;
				this.Colors.Add(color);
			}
			return index;
		}

		private int GetFontIndex(string fontFamily, float sizeInPoints, Features fontStyle)
		{
			// A font is reused only on an exact match of family name (case-sensitive), point size
			// and style; otherwise a new WFont is appended and its index returned.
			int index = this.Fonts.FindIndex((WFont x) => x.FamilyName.Equals(fontFamily) && x.SizeInPoints == sizeInPoints && x.FontStyle == fontStyle);
			if (index < 0)
			{
				index = this.Fonts.Count;
				this.Fonts.Add(new WFont(fontFamily, sizeInPoints, fontStyle, true));
			}
			return index;
		}

		/// <summary>
		/// Looks up the parent's metadata by the area's language, then the session profile's
		/// language, then "ENG". Any failed lookup, including a missing key, falls through to the
		/// next, and an empty WorksheetInfo is the last resort.
		/// </summary>
		private WorksheetInfo GetWorksheetInfo()
		{
			if (this.Parent.Parent != null)
			{
				Dictionary<string, WorksheetInfo> metaData = this.Parent.Parent.MetaData;
				try
				{
					return metaData[this.CurrentLanguage];
				}
				catch
				{
					try
					{
						return metaData[this.SessionProfile.CurrentLanguage.Abbr];
					}
					catch
					{
						try
						{
							return metaData["ENG"];
						}
						catch
						{
						}
					}
				}
			}
			return new WorksheetInfo("");
		}

		/// <summary>
		/// The font shown for the selection comes first from a focused math region, then the active
		/// list marker, then a factory default when no fonts exist, and otherwise the caret
		/// template's font.
		/// </summary>
		internal WFontInfo GetSelectionFontInfo()
		{
			if (this.ObjectFocused > -1 && this.Glyphs[this.ObjectFocused] is MathGlyph)
			{
				return new WFontInfo(((MathGlyph)this.Glyphs[this.ObjectFocused]).MathRegion.Font);
			}
			if (this.ActiveListItem != null)
			{
				return new WFontInfo(this.ActiveListItem.Marker.Fonts[0]);
			}
			if (this.Fonts == null || this.Fonts.Count == 0)
			{
				return new WFontInfo(WriterEnvironment.FactoryParagraphStyles[0].Font);
			}
			return new WFontInfo(this.Fonts[this.Caret.Template.FontIndex]);
		}

		internal Glyph GetSelectionTemplate()
		{
			if (this.ObjectFocused > -1 && this.Glyphs[this.ObjectFocused] is MathGlyph)
			{
				MathRegion mathRegion = ((MathGlyph)this.Glyphs[this.ObjectFocused]).MathRegion;
				Features fontStyle = Features.None;
				// Each FontfaceStyle flag of the math font is mapped to the matching Features
				// flag, so the region's font can be found or added in Fonts.
				if (((int)mathRegion.Font.Style & (int)FontfaceStyle.Bold) == (int)FontfaceStyle.Bold)
				{
					fontStyle |= Features.Bold;
				}
				if (((int)mathRegion.Font.Style & (int)FontfaceStyle.Italic) == (int)FontfaceStyle.Italic)
				{
					fontStyle |= Features.Italic;
				}
				if (((int)mathRegion.Font.Style & (int)FontfaceStyle.Underline) == (int)FontfaceStyle.Underline)
				{
					fontStyle |= Features.Underline;
				}
				if (((int)mathRegion.Font.Style & (int)FontfaceStyle.Strikethrough) == (int)FontfaceStyle.Strikethrough)
				{
					fontStyle |= Features.Strikethrough;
				}
				int fontIndex = this.GetFontIndex(mathRegion.Font.FontFamily.Name, mathRegion.Font.Size, fontStyle);
				int foregroundColorIndex = this.GetColorIndex(mathRegion.TextColor);
				int backgroundColorIndex = this.GetColorIndex(mathRegion.BackColor);
				// Registering the font and colors can grow Fonts and Colors. The returned glyph
				// has empty text and shares the caret template's paragraph.
				return new Glyph("", fontIndex, foregroundColorIndex, backgroundColorIndex, Features.None, this.Caret.Template.Paragraph);
			}
			if (this.ActiveListItem != null)
			{
				return new Glyph("", this.ActiveListItem.Marker.Glyphs[0]);
			}
			// This is the caret template object itself, so changes a caller makes to it apply to
			// the caret.
			return this.Caret.Template;
		}

		internal Color GetColor(int i)
		{
			return this.Colors[i];
		}

		internal int GetParagraphIndex(int glyphIndex)
		{
			return this.Lines[this.Glyphs[glyphIndex].Line].ParentIndex;
		}

		/// <summary>
		/// Fills start, end (exclusive) and length only when the glyphs on both sides of index
		/// start with a letter or digit and index is before the last glyph; otherwise the refs are
		/// left as passed. Example: in "hello world" with index 2, start walks back to 0, end stops
		/// at the space at 5, length 5.
		/// </summary>
		internal void GetWordBounds(int index, ref int start, ref int end, ref int length)
		{
			if (index > 0 && index < this.Glyphs.Count - 1 && char.IsLetterOrDigit(this.Glyphs[index - 1].Text[0]) && char.IsLetterOrDigit(this.Glyphs[index].Text[0]))
			{
				start = index - 1;
				while (start > 0 && char.IsLetterOrDigit(this.Glyphs[start - 1].Text[0]))
				{
					start--;
				}
				end = index;
				while (end < this.Glyphs.Count - 1 && char.IsLetterOrDigit(this.Glyphs[end].Text[0]))
				{
					end++;
				}
				length = end - start;
			}
		}

		internal void ChangeFontFamily(FontFamily fontFamily)
		{
			this.ChangeFontFamily(fontFamily.Name);
		}

		internal void ChangeFontFamily(string fontFamily)
		{
			// For a list item the marker style is changed instead of text. With a branch active, a
			// clone of the style's context is edited and set back; otherwise the style is edited
			// directly. ListBranchSync then applies it.
			if (this.ActiveListItem != null)
			{
				ListMarkerStyle listMarkerStyle = this.IsListBranchActive ? this.ActiveListItem.Style.Context.Clone() : this.ActiveListItem.Style;
				listMarkerStyle.MarkerFontStyle.FontFamily = fontFamily;
				if (this.IsListBranchActive)
				{
					this.ActiveListItem.Style.SetContext(listMarkerStyle);
				}
				this.ListBranchSync(this.ActiveListItem.ParagraphIndex);
				this.OnTextChanged(new WriterArea.WriterAreaEventArgs("ListFontFamily"));
				return;
			}
			int min = this.SelectionStart;
			int max = this.SelectionEnd;
			int length = this.SelectionLength;
			// With no selection the word around the caret is used; length stays 0 when the caret
			// is not inside a word.
			if (this.SelectionLength == 0)
			{
				this.GetWordBounds(this.Caret.Index, ref min, ref max, ref length);
			}
			// With nothing to change, only the caret template takes the new family, so text typed
			// next uses it.
			if (length == 0)
			{
				WFont wFont = this.Fonts[this.Caret.Template.FontIndex];
				if (!wFont.FamilyName.Equals(fontFamily))
				{
					this.Caret.Template.FontIndex = this.GetFontIndex(fontFamily, wFont.SizeInPoints, wFont.FontStyle);
					this.Caret.Template.Paragraph.ParentIndex = this.GetParagraphIndex(this.Caret.Index);
					this.Caret.HasCustomStyle = true;
					this.Caret.HoldStyle = true;
					// A line of a single glyph also gets the font on that glyph so the line is
					// measured with it.
					if (this.Lines[this.Caret.Line].FirstGlyph == this.Lines[this.Caret.Line].LastGlyph)
					{
						this.Glyphs[this.Caret.Index].FontIndex = this.Caret.Template.FontIndex;
					}
					// HoldStyle stays set only while layout runs here.
					this.UpdateParagraphs(this.Caret.Index, this.Caret.Index);
					this.Caret.HoldStyle = false;
				}
			}
			else
			{
				// A focused math region starting the range gets a new font and is prepainted
				// instead of glyph edits.
				if (this.ObjectFocused == min && this.Glyphs[min] is MathGlyph)
				{
					MathRegion mathRegion = ((MathGlyph)this.Glyphs[min]).MathRegion;
					if (mathRegion.Font.FontFamily.Name != fontFamily)
					{
						mathRegion.Font = new FontInfo(fontFamily, mathRegion.Font.Size, mathRegion.Font.Style);
						mathRegion.PrePainter();
					}
				}
				else
				{
					for (int i = min; i < max; i++)
					{
						// Each glyph keeps its size and style and only switches family, through a
						// looked-up or new font index.
						WFont glyphFont = this.Fonts[this.Glyphs[i].FontIndex];
						if (!glyphFont.FamilyName.Equals(fontFamily))
						{
							this.Glyphs[i].FontIndex = this.GetFontIndex(fontFamily, glyphFont.SizeInPoints, glyphFont.FontStyle);
						}
					}
				}
				this.UpdateTemplateStyle();
				// Glyph sizes are recomputed before the paragraph rebuild, which measures with
				// them.
				this.UpdateGlyphsSizes(min, max);
				this.UpdateParagraphs(min, max);
			}
			this.OnTextChanged(new WriterArea.WriterAreaEventArgs("FontFamily"));
		}

		/// <summary>
		/// Same flow as ChangeFontFamily, with point size as the changed value.
		/// </summary>
		internal void ChangeFontSize(float sizeInPoints)
		{
			if (this.ActiveListItem != null)
			{
				ListMarkerStyle listMarkerStyle = this.IsListBranchActive ? this.ActiveListItem.Style.Context.Clone() : this.ActiveListItem.Style;
				listMarkerStyle.MarkerFontStyle.FontSize = sizeInPoints;
				if (this.IsListBranchActive)
				{
					this.ActiveListItem.Style.SetContext(listMarkerStyle);
				}
				this.ListBranchSync(this.ActiveListItem.ParagraphIndex);
				this.OnTextChanged(new WriterArea.WriterAreaEventArgs("ListFontSize"));
				return;
			}
			int min = this.SelectionStart;
			int max = this.SelectionEnd;
			int length = this.SelectionLength;
			if (this.SelectionLength == 0)
			{
				this.GetWordBounds(this.Caret.Index, ref min, ref max, ref length);
			}
			if (length == 0)
			{
				WFont wFont = this.Fonts[this.Caret.Template.FontIndex];
				if (wFont.SizeInPoints != sizeInPoints)
				{
					this.Caret.Template.FontIndex = this.GetFontIndex(wFont.FamilyName, sizeInPoints, wFont.FontStyle);
					this.Caret.Template.Paragraph.ParentIndex = this.GetParagraphIndex(this.Caret.Index);
					this.Caret.HasCustomStyle = true;
					this.Caret.HoldStyle = true;
					if (this.Lines[this.Caret.Line].FirstGlyph == this.Lines[this.Caret.Line].LastGlyph)
					{
						this.Glyphs[this.Caret.Index].FontIndex = this.Caret.Template.FontIndex;
					}
					this.UpdateParagraphs(this.Caret.Index, this.Caret.Index);
					this.Caret.HoldStyle = false;
				}
			}
			else
			{
				if (this.ObjectFocused == min && this.Glyphs[min] is MathGlyph)
				{
					MathRegion mathRegion = ((MathGlyph)this.Glyphs[min]).MathRegion;
					if (mathRegion.Font.Size != sizeInPoints)
					{
						mathRegion.Font = new FontInfo(mathRegion.Font.FontFamily.Name, sizeInPoints, mathRegion.Font.Style);
						mathRegion.PrePainter();
					}
				}
				else
				{
					for (int i = min; i < max; i++)
					{
						WFont glyphFont = this.Fonts[this.Glyphs[i].FontIndex];
						if (glyphFont.SizeInPoints != sizeInPoints)
						{
							this.Glyphs[i].FontIndex = this.GetFontIndex(glyphFont.FamilyName, sizeInPoints, glyphFont.FontStyle);
						}
					}
				}
				this.UpdateTemplateStyle();
				this.UpdateGlyphsSizes(min, max);
				this.UpdateParagraphs(min, max);
			}
			this.OnTextChanged(new WriterArea.WriterAreaEventArgs("FontSize"));
		}

		internal void ChangeFontStyle(Features fontStyle)
		{
			if (this.ActiveListItem != null)
			{
				ListMarkerStyle listMarkerStyle = this.IsListBranchActive ? this.ActiveListItem.Style.Context.Clone() : this.ActiveListItem.Style;
				// Only the first flag matched, in the order Bold, Italic, Underline,
				// Strikethrough, Overline, Superscript, Subscript, is toggled. Turning superscript
				// or subscript on clears the other.
				if ((fontStyle & Features.Bold) == Features.Bold)
				{
					listMarkerStyle.MarkerFontStyle.FontStyle ^= Features.Bold;
				}
				else if ((fontStyle & Features.Italic) == Features.Italic)
				{
					listMarkerStyle.MarkerFontStyle.FontStyle ^= Features.Italic;
				}
				else if ((fontStyle & Features.Underline) == Features.Underline)
				{
					listMarkerStyle.MarkerFontStyle.FontStyle ^= Features.Underline;
				}
				else if ((fontStyle & Features.Strikethrough) == Features.Strikethrough)
				{
					listMarkerStyle.MarkerFontStyle.FontStyle ^= Features.Strikethrough;
				}
				else if ((fontStyle & Features.Overline) == Features.Overline)
				{
					listMarkerStyle.MarkerFontStyle.FontStyle ^= Features.Overline;
				}
				else if ((fontStyle & Features.Superscript) == Features.Superscript)
				{
					listMarkerStyle.MarkerFontStyle.VerticalAlignment ^= Features.Superscript;
					listMarkerStyle.MarkerFontStyle.VerticalAlignment &= ~Features.Subscript;
				}
				else if ((fontStyle & Features.Subscript) == Features.Subscript)
				{
					listMarkerStyle.MarkerFontStyle.VerticalAlignment ^= Features.Subscript;
					listMarkerStyle.MarkerFontStyle.VerticalAlignment &= ~Features.Superscript;
				}
				if (this.IsListBranchActive)
				{
					this.ActiveListItem.Style.SetContext(listMarkerStyle);
				}
				this.ListBranchSync(this.ActiveListItem.ParagraphIndex);
				this.OnTextChanged(new WriterArea.WriterAreaEventArgs("ListFontStyle"));
				return;
			}
			// Unless a math or field glyph at the caret is focused, the caret template is toggled
			// first. Its new state is the target for the glyph range below.
			if (this.ObjectFocused != this.Caret.Index || (!(this.Glyphs[this.Caret.Index] is MathGlyph) && !(this.Glyphs[this.Caret.Index] is FieldGlyph)))
			{
				if ((fontStyle & Features.FontStyle) != Features.None)
				{
					Features templateFontStyle = this.Fonts[this.Caret.Template.FontIndex].FontStyle;
					if ((fontStyle & Features.Bold) == Features.Bold)
					{
						templateFontStyle ^= Features.Bold;
					}
					else if ((fontStyle & Features.Italic) == Features.Italic)
					{
						templateFontStyle ^= Features.Italic;
					}
					else if ((fontStyle & Features.Underline) == Features.Underline)
					{
						templateFontStyle ^= Features.Underline;
					}
					else if ((fontStyle & Features.Strikethrough) == Features.Strikethrough)
					{
						templateFontStyle ^= Features.Strikethrough;
					}
					else if ((fontStyle & Features.Overline) == Features.Overline)
					{
						templateFontStyle ^= Features.Overline;
					}
					this.Caret.Template.FontIndex = this.GetFontIndex(this.Fonts[this.Caret.Template.FontIndex].FamilyName, this.Fonts[this.Caret.Template.FontIndex].SizeInPoints, templateFontStyle);
				}
				else if ((fontStyle & Features.Subscript) == Features.Subscript)
				{
					// Toggling subscript turns superscript off, and the reverse below.
					this.Caret.Template.Subscript = !this.Caret.Template.Subscript;
					this.Caret.Template.Superscript = false;
				}
				else if ((fontStyle & Features.Superscript) == Features.Superscript)
				{
					this.Caret.Template.Superscript = !this.Caret.Template.Superscript;
					this.Caret.Template.Subscript = false;
				}
			}
			int min = this.SelectionStart;
			int max = this.SelectionEnd;
			int length = this.SelectionLength;
			if (this.SelectionLength == 0)
			{
				this.GetWordBounds(this.Caret.Index, ref min, ref max, ref length);
			}
			// With no range, only a one-glyph line's glyph takes the template style, and the
			// method returns without relayout.
			if (length == 0)
			{
				if (this.Lines[this.Caret.Line].FirstGlyph == this.Lines[this.Caret.Line].LastGlyph)
				{
					this.Glyphs[this.Caret.Index].InheritStyle(this.Caret.Template);
				}
				this.OnTextChanged(new WriterArea.WriterAreaEventArgs("CaretStyle"));
				return;
			}
			if (this.ObjectFocused == min && this.Glyphs[min] is MathGlyph)
			{
				MathRegion mathRegion = ((MathGlyph)this.Glyphs[min]).MathRegion;
				FontfaceStyle fontfaceStyle = mathRegion.Font.Style;
				if ((fontStyle & Features.Bold) == Features.Bold)
				{
					// For a math region each flag is toggled from the region's own current style.
					fontfaceStyle = (((int)mathRegion.Font.Style & (int)FontfaceStyle.Bold) == (int)FontfaceStyle.Bold) ? (fontfaceStyle & ~FontfaceStyle.Bold) : (fontfaceStyle | FontfaceStyle.Bold);
				}
				else if ((fontStyle & Features.Italic) == Features.Italic)
				{
					fontfaceStyle = (((int)mathRegion.Font.Style & (int)FontfaceStyle.Italic) == (int)FontfaceStyle.Italic) ? (fontfaceStyle & ~FontfaceStyle.Italic) : (fontfaceStyle | FontfaceStyle.Italic);
				}
				else if ((fontStyle & Features.Underline) == Features.Underline)
				{
					fontfaceStyle = (((int)mathRegion.Font.Style & (int)FontfaceStyle.Underline) == (int)FontfaceStyle.Underline) ? (fontfaceStyle & ~FontfaceStyle.Underline) : (fontfaceStyle | FontfaceStyle.Underline);
				}
				else if ((fontStyle & Features.Strikethrough) == Features.Strikethrough)
				{
					fontfaceStyle = (((int)mathRegion.Font.Style & (int)FontfaceStyle.Strikethrough) == (int)FontfaceStyle.Strikethrough) ? (fontfaceStyle & ~FontfaceStyle.Strikethrough) : (fontfaceStyle | FontfaceStyle.Strikethrough);
				}
				mathRegion.Font = new FontInfo(mathRegion.Font, fontfaceStyle);
				mathRegion.PrePainter();
			}
			else
			{
				// Read after the template was toggled, so every glyph is set to the template's new
				// state instead of being toggled. Example: if the template became bold, already
				// bold glyphs stay bold and the rest become bold.
				WFont wFont = this.Fonts[this.Caret.Template.FontIndex];
				for (int i = min; i < max; i++)
				{
					if ((fontStyle & Features.FontStyle) != Features.None)
					{
						Features glyphFontStyle = this.Fonts[this.Glyphs[i].FontIndex].FontStyle;
						if ((fontStyle & Features.Bold) == Features.Bold)
						{
							glyphFontStyle = (wFont.Bold ? (glyphFontStyle | Features.Bold) : (glyphFontStyle & ~Features.Bold));
						}
						else if ((fontStyle & Features.Italic) == Features.Italic)
						{
							glyphFontStyle = (wFont.Italic ? (glyphFontStyle | Features.Italic) : (glyphFontStyle & ~Features.Italic));
						}
						else if ((fontStyle & Features.Underline) == Features.Underline)
						{
							glyphFontStyle = (wFont.Underline ? (glyphFontStyle | Features.Underline) : (glyphFontStyle & ~Features.Underline));
						}
						else if ((fontStyle & Features.Strikethrough) == Features.Strikethrough)
						{
							glyphFontStyle = (wFont.Strikethrough ? (glyphFontStyle | Features.Strikethrough) : (glyphFontStyle & ~Features.Strikethrough));
						}
						else if ((fontStyle & Features.Overline) == Features.Overline)
						{
							glyphFontStyle = (wFont.Overline ? (glyphFontStyle | Features.Overline) : (glyphFontStyle & ~Features.Overline));
						}
						this.Glyphs[i].FontIndex = this.GetFontIndex(this.Fonts[this.Glyphs[i].FontIndex].FamilyName, this.Fonts[this.Glyphs[i].FontIndex].SizeInPoints, glyphFontStyle);
					}
					else if ((fontStyle & Features.Subscript) == Features.Subscript)
					{
						// Math glyphs keep their vertical position; others copy the template's
						// sub- or superscript state.
						if (!(this.Glyphs[i] is MathGlyph))
						{
							this.Glyphs[i].Subscript = this.Caret.Template.Subscript;
							this.Glyphs[i].Superscript = false;
						}
					}
					else if ((fontStyle & Features.Superscript) == Features.Superscript && !(this.Glyphs[i] is MathGlyph))
					{
						this.Glyphs[i].Superscript = this.Caret.Template.Superscript;
						this.Glyphs[i].Subscript = false;
					}
				}
			}
			this.UpdateGlyphsSizes(min, max);
			// Glyph sizes are updated before paragraphs are rebuilt for the range.
			this.UpdateParagraphs(min, max);
			this.OnTextChanged(new WriterArea.WriterAreaEventArgs("FontStyle"));
		}
	}
}
