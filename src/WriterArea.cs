using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;
using SMath.Controls;
using SMath.Manager;
using WriterManager.Tools;
using WriterManager.TextLogic;

namespace WriterManager {
	public partial class WriterArea : IDisposable {

		#region Properties

		internal Style         Style { get { return GetMainStyle(); } set { SetMainStyle(value); } }
		internal int           ObjectActive = -1;

		public string PlainText
		{
			get
			{
				// The text is rebuilt on every get. The cached copy only lets the setter skip a
				// SetText when the value is unchanged.
				plainText = ToString(0, this.Glyphs.Count - 1);
				return plainText;
			}
			set
			{
				if (value != plainText)
				{
					WriterEnvironment.LogInfo("> PlainText");
					SetText(value);
					plainText = value;
				}
			}
		}

		public string CurrentLanguage {
			get {
				return currentLanguage; 
			}
			set {
				// Changing the language reloads the dictionary and re-checks all text. Setting the
				// same value does nothing.
				if (value != currentLanguage)
				{
					currentLanguage = value;
					InitSpellCheck();
					UpdateSpellCheck();
					// A language without a dictionary hides the waves, one with a dictionary shows them again.
					ShowSpellCheckWaves = Focused && WriterEnvironment.UseSpellCheck && !DisableSpellCheck && IsSpellCheckAvailable();
					OnCanvasChanged(new WriterAreaEventArgs("Language"));
				}
			}
		}

		public int[] SelectionIndices { get { return new int[] { this.SelectionStart, this.SelectionEnd, this.SelectionPivot }; } }

		public int LinesCount { get { return Lines == null ? 0 : Lines.Count; } }
		public int ParagraphsCount { get { return Paragraphs == null ? 0 : Paragraphs.Count; } }

		private int TabMinWidthPx = 2; //Min distance from present position to the next tab stop, before moving to the tab stop after it
		private int TabWidthPx = WriterEnvironment.PointsToPixels(36); //36 points = 0.5 inch

		public RegionBase Parent { get; set; }
		public SMath.Manager.SessionProfile SessionProfile { get; set; }
		public PreviewMode PreviewMode { get; set; }

		#endregion

		#region Methods

		#region Constructors

		public WriterArea(SMath.Manager.SessionProfile sessionProfile)
		{
			WriterEnvironment.LogInfo("> WriterArea()");

			this.Caret = new Caret();
			this.Caret.Blink.Elapsed += BlinkElapsed;

			Init();

			SessionProfile = sessionProfile;
			Location = new Point(0, 0);
			Margin   = new Tools.Spacing(0);
			Padding  = new Tools.Spacing(0, 2); //let there be some default visible padding above and below
			DockPoint = DockPoint.TopLeftBoundingBox;
			RotationAngle = 0;
			WrapWidth = 0;
			TabWidth = 36f; //36 points = 0.5 inch
			BackColor = Color.Transparent;
			Alignments = Features.LeftAlignment;
			Indent = 0f;
			DisabledStyles = Features.None;
			DisableOuterClicks = false;
			DisableSpellCheck = false;
			LineSpacing = 1.15f;
			IsExactLineSpacing = false;
			LineGapPx = 0;
			Multiline = true;
			ReadOnly = false;
			SerializationContext = new SerializationContext();

			SettingsRead();
		}

		public WriterArea(WriterArea region)
		{
			WriterEnvironment.LogInfo("> WriterArea(clone)");

			Parent = region.Parent;
			SessionProfile = region.SessionProfile;

			//initialize all the collections
			this.Caret = new Caret();
			this.Caret.Blink.Elapsed += BlinkElapsed;

			Init();

			Location = new Point(region.Location.X, region.Location.Y);
			Margin = new Tools.Spacing(region.Margin);
			Padding = new Tools.Spacing(region.Padding);
			DockPoint = region.DockPoint;
			RotationAngle = region.RotationAngle;
			WrapWidth = region.WrapWidth;
			TabWidth = region.TabWidth;

			//clone everything from region:
			this.Fonts = new List<WFont>();
			for (int i = 0; i < 1; i++)
				this.Fonts.Add(region.Fonts[i].Clone());
			BackColor = region.BackColor;
			SelectColor = region.SelectColor;
			Colors = new List<Color>();
			for (int i = 0; i < 3; i++)
				Colors.Add(region.Colors[i]);
			Alignments = region.Alignments;
			Indent = region.Indent;
			DisabledStyles = region.DisabledStyles;
			DisableOuterClicks = region.DisableOuterClicks;
			LineSpacing = region.LineSpacing;
			IsExactLineSpacing = region.IsExactLineSpacing;
			LineGapPx = region.LineGapPx;
			Multiline = region.Multiline;
			ReadOnly = region.ReadOnly;
			FileName = region.FileName;
			SerializationContext = new SerializationContext(region.SerializationContext);

			// Contents are copied through an HTML round trip rather than by sharing glyphs, so the
			// clone has its own glyph, line and paragraph objects.
			SetWriterData(region.ToHTML(false));
		}

		public WriterArea Clone()
		{
			return new WriterArea(this);
		}

		internal void Init()
		{
			this.Fonts = new List<WFont>();
			this.Fonts.Add(new WFont("Arial", 10f, Features.None, true));

			Colors = new List<Color>();
			Colors.Add(Color.Black); 
			Colors.Add(Color.Transparent);
			Colors.Add(Color.DarkBlue);

			Hyperlinks = new List<string>();

			Paragraphs = new List<LineMetrics>();
			Paragraphs.Add(new LineMetrics(0) { Alignment = this.Alignments & Features.HorizontalAlignments, Indent = this.Indent });
			Lines = new List<LineMetrics>();
			Lines.Add(Paragraphs[0].Clone());
			// Lines and Paragraphs are never empty, and Glyphs always ends with a terminator. Much
			// code indexes [0] and Count - 1 on that basis.
			Lines[0].ParentIndex = 0;//add the first (empty) line - it'll save us so many if (Lines != null && index >= 0 && index < Lines.Count) checks

			this.Glyphs = new List<Glyph>();
			this.Glyphs.Add(new TerminatorGlyph(0, 0, 1, Alignments, Paragraphs[0]));
			SelectColor = Color.FromArgb(70, 0x33, 0x99, 0xFF);

			CopyFormat = false;
			HideSelection = false;

			InitFieldDictionaryInternal();

			PreviewMode = PreviewMode.Disabled;
			this.SizeOutdated = false;
			HoverGlyph = -1;
			HoverLink = -1;
			ObjectFocused = -1;
			GreekTransliteration = false;
			ShowSpellCheckWaves = false;

			this.Caret.Template = new Glyph(this.Glyphs[0]); //a local copy of the glyph used for typing with selected style
			this.Caret.Init();
			SelectionPivot = 0;
			SelectionStart = 0;
			SelectionEnd = 0;
			SelectionLength = 0;
			DoubleClick = new Timer();
			DoubleClick.Interval = 300;
			DoubleClick.Elapsed += DoubleClickElapsed;
			KeyboardInput = new Timer();
			KeyboardInput.Interval = 2000;
			KeyboardInput.Elapsed += KeyboardInputElapsed;
			KeyboardBuffer = string.Empty;
		}

		#endregion

		public void Dispose()
		{
			DisposeSpellCheck();
			for (int i = 0; i < this.Fonts.Count; i++)
				this.Fonts[i].Dispose();
			if (this.Caret != null)
				this.Caret.Dispose();
			this.DoubleClick.Dispose();
			this.KeyboardInput.Dispose();
		}

		public RegionSelectionStatus GetSelectionStatus()
		{
			if (IsMathFocusedAndActive())
				return (this.Glyphs[ObjectFocused] as MathGlyph).MathRegion.GetSelectionStatus();
			else
				return SelectionLength > 0 ? RegionSelectionStatus.Full : RegionSelectionStatus.Empty;
		}

		public bool HasSelection()
		{
			return !(SelectionStart == SelectionEnd);
		}

		public bool IsEmpty()
		{
			// An area holding only its terminator counts as empty.
			return Glyphs.Count < 2;
		}

		public bool IsObjectFocused()
		{
			return ObjectFocused > -1;
		}

		/// <summary>
		/// Selects the glyphs in the specified range and moves the caret to its end
		/// </summary>
		/// <param name="start">First index of the selection</param>
		/// <param name="end">Last index of the selection</param>
		public void Select(int start, int end)
		{
			// With only the terminator present there is nothing to select, and the call is
			// ignored.
			if (Glyphs.Count > 1) {
				SelectionStart = start;
				SelectionEnd = end;
				SelectionLength = end - start;
				SelectionPivot = start;
				Caret.Index = end;
				Caret.Line = Glyphs[Caret.Index].Line;
				Caret.Hide = true;

				UpdateTemplateStyle();
			}
		}

		public void SelectAll()
		{
			if (Glyphs.Count > 1) {
				SelectionStart = 0;
				SelectionEnd = Glyphs.Count - 1;
				SelectionLength = Glyphs.Count - 1;
				SelectionPivot = 0;
				Caret.Hide = true;

				//avoid excess scroll
				MoveCaretToEnd();
			}
		}

		public void SelectNone()
		{
			MathEditExit();
			SelectionPivot = 0;
			SelectionStart = 0;
			SelectionEnd = 0;
			SelectionLength = 0;
			SelectionPivot = 0;
			ObjectFocused = -1;
			ObjectActive = -1;
			Caret.Hide = false;
			HideSelection = false;
			ActiveListItem = null;
			IsListBranchActive = false;
		}

		public void SetWriterData(string writerData)
		{
			WriterEnvironment.LogInfo("> SetWriterData");

			Clear();

			if (string.IsNullOrEmpty(writerData))
				UpdateParagraphs();
			else {
				InsertGlyphs(FromWriterDataToGlyphs(writerData));
			}
			UpdateSpellCheck();

			OnTextChanged(new WriterAreaEventArgs("SetWriterData"));
		}

		public void SetText(string plainText, Style style = null)
		{
			WriterEnvironment.LogInfo("> SetText");

			Clear();

			if (style != null)
				SetMainStyle(style);

			if (!string.IsNullOrEmpty(plainText))
				InsertPlainText(plainText);

			OnTextChanged(new WriterAreaEventArgs("SetText"));
		}

		/// <summary>
		/// Text insertion with spell check on the effected paragraphs
		/// </summary>
		public void InsertText(string text)
		{
			// Paragraph indices are taken before and after insertion, so spell check covers every
			// paragraph the new text spans.
			int startParagraphIndex = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);

			InsertPlainText(text);
			SelectNone();

			int endParagraphIndex = GetParagraphIndex(Caret.Index);
			UpdateSpellCheck(startParagraphIndex, endParagraphIndex);

			OnTextChanged(new WriterAreaEventArgs("InsertText"));
		}
		
		public WriterAreaHistoryStep GetHistoryStep() {
			return new WriterAreaHistoryStep(this);
		}

		public ParallelList<int> GetLineBreaks()
		{
			ParallelList<int> lineBreaks = new ParallelList<int>();
			// The first line has no break above it. Breaks are reported as line tops in outer
			// coordinates, which adds the top margin and padding.
			if (Lines == null || Lines.Count == 1)
				return lineBreaks;
			
			int writerMarginPaddingTop = Margin.Top + Padding.Top;
			for (int i = 1; i < Lines.Count; i++)
				lineBreaks.Add(Lines[i].Y + writerMarginPaddingTop);
			return lineBreaks;
		}

		#region Private methods

		#region Edit methods

		private void InsertGlyph(Glyph glyph)
		{
			InsertGlyphs(new List<Glyph>(new Glyph[] { glyph, new TerminatorGlyph(Caret.Template) }));
		}

		private void InsertGlyphs(List<Glyph> glyphs)
		{
			WriterEnvironment.LogInfo("> InsertGlyphs");
			
			if (glyphs.Count < 2) //there must be at least one character and the necessary terminator
				return;
			
			// A selection is replaced, so insertion starts at SelectionStart and the selected
			// glyphs are removed first.
			int caretIndex = SelectionLength != 0 ? SelectionStart : Caret.Index; //if selection, the pasted text will replace the selected area
			int rangeStartPi = 0, rangeEndPi = 0; //needed for updating paragraphs after calling SetGlyphs
			// The count of glyphs removed. It is raised again when a combining
			// mark merges with its base, so UpdateParagraphs gets the correct net change.
			int removedGlyphsCount = SelectionLength;
			if (Paragraphs.Count > 0)
			{
				rangeStartPi = SelectionLength > 0 ? GetParagraphIndex(SelectionStart) : GetParagraphIndex(Caret.Index);
				rangeEndPi = SelectionLength > 0 ? GetParagraphIndex(SelectionEnd) : GetParagraphIndex(Caret.Index);
			}
			
			//delete the current selection
			if (removedGlyphsCount > 0)
				Glyphs.RemoveRange(caretIndex, removedGlyphsCount);
			
			//combine diacritics with the base character (if any) by modifying the first added glyph
			if (caretIndex > 0 && Glyphs[caretIndex - 1].TextType != TextType.NewLine) {
				// A combining mark is merged into the previous character's text and replaces that
				// glyph. Objects and newlines are never combined with.
				if (glyphs[0].TextType == TextType.Combining && !Glyphs[caretIndex - 1].IsObject) {
					glyphs[0].Text = Glyphs[caretIndex - 1].Text + glyphs[0].Text;
					glyphs[0].TextType = TextType.Characters;
					++removedGlyphsCount;
					--caretIndex;
					Glyphs.RemoveAt(caretIndex);
				} else if (glyphs[0].IsLineOwner && Glyphs[caretIndex - 1].TextType != TextType.NewLine && !Glyphs[caretIndex - 1].IsLineOwner) {
					//break line when inserting child regions when previous glyph isn't line owner
					glyphs.Insert(0, new Glyph("\n", Glyphs[caretIndex - 1]));
				}
			}
			
			//if the writer area is not multiline, strip all glyphs following the first newline
			if (!Multiline) {
				List<Glyph> strippedGlyphs = new List<Glyph>();
				foreach (Glyph glyph in glyphs) {
					if (glyph.TextType == TextType.NewLine || glyph.IsLineOwner) {
						// Single-line mode keeps only the glyphs before the first newline or line
						// owner, plus the terminator from the end of the incoming list.
						strippedGlyphs.Add(glyphs[glyphs.Count - 1]); //add the terminator
						break;
					}
					strippedGlyphs.Add(glyph);
				}
				glyphs = strippedGlyphs;
			}
			
			//handle terminators (they need to be kept separate from the inserted rest)
			if (caretIndex == Glyphs.Count - 1)
				Glyphs[caretIndex] = new TerminatorGlyph(glyphs[glyphs.Count - 1]);
			else if (Glyphs[caretIndex].TextType == TextType.NewLine) { //replacing the newline happens when pasting
				Glyphs[caretIndex] = new Glyph("\n", glyphs[glyphs.Count - 1]);
			}
			glyphs.RemoveAt(glyphs.Count - 1);
			
			Glyphs.InsertRange(caretIndex, glyphs);
			
			SelectNone();
			// Indices must be taken after SelectNone resets the selection, and before sizes and
			// paragraphs are rebuilt over the new range.
			Caret.Index = caretIndex + glyphs.Count;
			
			UpdateGlyphsSizes(caretIndex, caretIndex + glyphs.Count - 1);
			UpdateParagraphs(rangeStartPi, rangeEndPi, glyphs.Count - removedGlyphsCount);
		}

		private void InsertPlainText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;
			
			//normalize new lines
			text = text.Replace("\r\n", "\n").Replace("\r", "\n");
			
			//strip off any extra lines if the writer is not multiline
			if (!Multiline && text.Contains("\n"))
				text = text.Substring(0, text.IndexOf('\n'));

			InsertGlyphs(StringToGlyphs(text));
		}

		private void DoubleClickSelect()
		{
			if (Glyphs[Caret.Index].Text.Equals("\t")) {
				SelectionStart = Caret.Index;
				SelectionEnd = Caret.Index + 1;
				SelectionLength = 1;
				SelectionPivot = Caret.Index;
				Caret.Hide = true;
				return;
			}
			
			//double-clicking should only select glyphs from the current line
			LineMetrics thisParagraph = Paragraphs[GetParagraphIndex(Caret.Index)];
			
			int startIndex = Caret.Index;
			// Starting on a non-whitespace glyph makes the backward scan stop at the first
			// separator. Starting on whitespace lets it pass back over whitespace and separators,
			// then take the word before.
			bool selectAlphaNumericOnly = !Char.IsWhiteSpace(Glyphs[startIndex].Text[0]);
			for (; startIndex > thisParagraph.FirstGlyph; --startIndex) {
				char c = Glyphs[startIndex - 1].Text[0];
				if (Char.IsWhiteSpace(c) || Char.IsPunctuation(c) || Char.IsSeparator(c) || Char.IsSymbol(c)) {
					if (!selectAlphaNumericOnly)
						continue;
					break;
				}
				selectAlphaNumericOnly = true;
			}
			int endIndex = Caret.Index;
			bool whitespaceEncountered = false; //the outcome needs to be different if we're selecting whitespace and text
			// Going forward takes word characters, then any following spaces, and stops at
			// punctuation or a tab. A tab is always a selection of its own.
			while (endIndex < thisParagraph.LastGlyph) {
				char currentChar = Glyphs[endIndex].Text[0];
				if (Char.IsWhiteSpace(currentChar)) {
					if (Glyphs[endIndex].Text.Equals("\t")) //treat the tab as a separate character
						break;
					whitespaceEncountered = true;
				} else if (whitespaceEncountered || Char.IsPunctuation(currentChar) || Char.IsSeparator(currentChar) || Char.IsSymbol(currentChar)) {
					break;
				}
				++endIndex;
			}
			//when selecting whitespace after text, endIndex is equal to startIndex and so no selection
			//happens, so when that sequence is encountered, it increments the end position:
			if (endIndex == startIndex && endIndex < Lines[Caret.Line].LastGlyph)
				++endIndex;
			
			SelectionStart = startIndex;
			SelectionEnd = endIndex;
			SelectionLength = endIndex - startIndex;
			SelectionPivot = startIndex;
			Caret.Index = endIndex;
			Caret.Line = Glyphs[Caret.Index].Line;
			if (SelectionLength > 0)
				Caret.Hide = true;

			OnCanvasChanged(new WriterAreaEventArgs("DoubleClickSelect"));
		}

		#endregion

		#region Size methods

		private Size MeasureGlyphSize(Graphics g, int glyphIndex)
		{
			Glyph glyph = Glyphs[glyphIndex];

			FontMetrics fontMetrics = glyph.Subscript || glyph.Superscript ? Fonts[glyph.FontIndex].ChildFont : Fonts[glyph.FontIndex].BaseFont;
							
			// The terminator, newlines and tabs measure as zero width and keep only the font
			// height. Tab width is set later, during line layout.
			if (glyphIndex == Glyphs.Count - 1 || glyph.TextType == TextType.NewLine || glyph.Text.Equals("\t"))
				return new Size(0, fontMetrics.FontHeight);
			if (glyph is TableGlyph)
				return new Size(1, 11);
			if (glyph is ChildRegionGlyph)
				return (glyph as ChildRegionGlyph).GetSize(Parent);
			if (glyph is MathGlyph) {
				Size childSize = (glyph as MathGlyph).MathRegion.Size;
				return new Size(childSize.Width - 5, childSize.Height - 5);
			}
			// A field glyph is measured by laying out its text in a fresh nested WriterArea with
			// the glyph's style. Any previous nested area is disposed first. Sub/superscript uses
			// the smaller child font size and no vertical shift.
			if (glyph is FieldGlyph) {
				if ((glyph as FieldGlyph).WriterArea != null)
					(glyph as FieldGlyph).WriterArea.Dispose();
				WriterArea r = new WriterArea(SessionProfile);
				Style fieldStyle = GetStyle(glyphIndex);
				fieldStyle.Indent = 0f;
				if (glyph.Subscript || glyph.Superscript) {
					fieldStyle.FontSize = Fonts[glyph.FontIndex].ChildFont.SizeInPoints;						
					fieldStyle.VerticalAlignment = Features.None;
				}
				r.SetMainStyle(fieldStyle);
				r.InsertPlainText(glyph.Text);
				(glyph as FieldGlyph).WriterArea = r;
				return r.Size;
			}
			if (glyph.TextType == TextType.Control) {
				string readableChar = glyph.Text.Length == 1 ? Tools.Transliterator.GetReadableControlCharacter(glyph.Text[0]) : glyph.Text;
				// Control characters are drawn as a readable token with a space on each side and
				// measured that way.
				return fontMetrics.MeasurePreciseStringSize(g, " " + readableChar + " ");
			}
			return fontMetrics.MeasurePreciseStringSize(g, glyph.Text); //returns sizes including left and right bearings
		}

		private void UpdateGlyphSize(int index)
		{
			UpdateGlyphsSizes(index, index);
		}

		private void UpdateGlyphsSizes()
		{
			UpdateGlyphsSizes(0, Glyphs.Count - 1);
		}

		private void UpdateGlyphsSizes(int first, int last)
		{
			// A 1x1 bitmap gives a Graphics object for measuring only. Nothing is drawn.
			using (var bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
				for (int i = first; i <= last; i++) {
					Size size = MeasureGlyphSize(g, i);
					Glyphs[i].Width = size.Width;
					Glyphs[i].Height = size.Height;
				}
		}

		/// <summary>
		/// Returns the number of glyphs added during the update.
		/// </summary>
		/// <returns>The number of added glyphs</returns>
		private int UpdateLineMetrics(LineMetrics lineMetrics, bool updateGlyphs = false, int wrapWidth = 0)
		{
			lineMetrics.MinWidth = 0;
			lineMetrics.Height = 0;
			lineMetrics.Whitespaces = 0;
			lineMetrics.LastGlyph = Glyphs.Count - 1;
			int descent = 0;
			int addedGlyphs = 0;
			int trailingWhitespacesIndex = -1, trailingWhitespacesWidth = 0, trailingWhitespacesCount = 0;
			if (lineMetrics.ListAttributes != null) {
				lineMetrics.Width = lineMetrics.ListAttributes.RequiredIndent;
				lineMetrics.Indent = WriterEnvironment.PixelsToPoints(lineMetrics.Width);
				if (lineMetrics.ListAttributes.Style.Position == ListPosition.Inside) //Inside - text indent is not relative to list, but relative to margin, which is equal to list marker
					lineMetrics.TextIndent = WriterEnvironment.PixelsToPoints(lineMetrics.ListAttributes.RequiredTextIndent);
				else
					lineMetrics.TextIndent = 0;
				// For list items the baseline comes from the marker's first line plus its top
				// padding and margin, so text lines up with the marker.
				int listLineBaseline = lineMetrics.ListAttributes.Marker.Lines[0].Ascent + lineMetrics.ListAttributes.Marker.Padding.Top + lineMetrics.ListAttributes.Marker.Margin.Top;
				lineMetrics.Ascent = listLineBaseline;
				descent = lineMetrics.ListAttributes.Marker.Height - listLineBaseline;
			} else {
				lineMetrics.Width = WriterEnvironment.PointsToPixels(lineMetrics.Indent);
				lineMetrics.Ascent = 0;
			}
			// The first-line TextIndent applies only on a line that starts its paragraph. Wrapped
			// continuation lines get 0.
			if (lineMetrics.ParentIndex >= 0 && Paragraphs[lineMetrics.ParentIndex].FirstGlyph != lineMetrics.FirstGlyph)
				lineMetrics.TextIndent = 0; //once per regular paragraph only
			else
				lineMetrics.Width += WriterEnvironment.PointsToPixels(lineMetrics.TextIndent); 
			
			int wrapPointIndex = 0, wrapPointWidth =  0, wrapPointAscent = 0, wrapPointDescent = 0, wrapPointWhitespaces = 0;
			bool wrapPointHadChildrenRegions = false;
			
			// Scans from the line's first glyph up to the terminator and stops at the first
			// newline, terminator, line owner or wrap point, so one call measures exactly one
			// line.
			for (int i = lineMetrics.FirstGlyph; i <= Glyphs.Count - 1; i++)
			{
				Glyph glyph = Glyphs[i];
				
				if (updateGlyphs && i < Glyphs.Count - 1)
				{
					glyph.LeftPadding = 0;
					glyph.RightPadding = 0;
					// Italic padding moves glyphs on screen only. A non-italic to italic step
					// shifts left by a third of WidthCorrection. An italic glyph gets full
					// WidthCorrection before a line end and two thirds before a non-italic glyph.
					if (Fonts[glyph.FontIndex].BaseFont.Italic)
					{
						if (i > 0 && !Fonts[Glyphs[i - 1].FontIndex].BaseFont.Italic)
						{//move text to avoid clipping (0% - 33%) - purely a visual adjustment that should not affect text measurement or positioning
							if (glyph.Superscript || glyph.Subscript)
								glyph.LeftPadding = -(Fonts[glyph.FontIndex].ChildFont.WidthCorrection / 3);
							else
								glyph.LeftPadding = -(Fonts[glyph.FontIndex].BaseFont.WidthCorrection / 3);
						}
						if (!(glyph is FieldGlyph)) {
							int nextIndex = i + 1;
							FontMetrics fontMetrics = glyph.Superscript || glyph.Subscript ? Fonts[glyph.FontIndex].ChildFont : Fonts[glyph.FontIndex].BaseFont;
							// nextIndex is always valid here, because updateGlyphs processing
							// skips the terminator (i < Count - 1).
							if (Glyphs[nextIndex].TextType == TextType.NewLine || nextIndex == Glyphs.Count - 1)
								glyph.RightPadding = fontMetrics.WidthCorrection; //full padding at the end of line
							else if (!Fonts[Glyphs[nextIndex].FontIndex].BaseFont.Italic)
								glyph.RightPadding = fontMetrics.WidthCorrection * 2 / 3; //2/3 in-between italic characters of same size

							if (!glyph.Subscript && !glyph.Superscript) { //compensate for potential glyph shift above or below the baseline
								if (Glyphs[nextIndex].Superscript)
									glyph.RightPadding += (fontMetrics.WidthCorrection / 5);
								else if (Glyphs[nextIndex].Subscript)
									glyph.RightPadding -= (fontMetrics.WidthCorrection / 4); //remove the padding (avoid bigger gaps)
							}
						}
					}
					if (glyph is FieldGlyph) {
						glyph.LeftPadding += 1;
						glyph.RightPadding  = 1;
					}
				}
				FontMetrics baseFont = Fonts[glyph.FontIndex].BaseFont;
				int fontAscent       = Math.Max(lineMetrics.Ascent, baseFont.Ascent);
				descent              = Math.Max(descent,            baseFont.FontHeight - baseFont.Ascent);
				
				if (glyph.TextType == TextType.WhiteSpace) {
					++lineMetrics.Whitespaces;
					if (glyph.Text.Equals("\t")) { //Tab padding
						// Tab example: with Width 100 and TabWidthPx 48, the next stop is 144 and
						// the tab becomes 44 wide. At Width 143 the gap of 1 is not more than
						// TabMinWidthPx, so the tab jumps to 192 and is 49 wide.
						int tabStop = WriterEnvironment.RoundUp(lineMetrics.Width, TabWidthPx);
						if (tabStop - lineMetrics.Width <= TabMinWidthPx)
							tabStop += TabWidthPx;
						glyph.Width = tabStop - lineMetrics.Width;
					}
					// A whitespace that follows a non-whitespace glyph starts a new trailing run,
					// so only the last run before the line end is kept.
					if (i > 0 && Glyphs[i - 1].TextType != TextType.WhiteSpace) { //reset trailing white spaces
						trailingWhitespacesIndex = -1; trailingWhitespacesWidth = 0;  trailingWhitespacesCount = 0;
					}
					if (trailingWhitespacesIndex < 0) //gather trailing white spaces
						trailingWhitespacesIndex = i;
					trailingWhitespacesWidth += glyph.Width;
					trailingWhitespacesCount++;
				} else {
					//Block of code for handling word wrap
					int prevIndex = i - 1;
					// Records the last whitespace before a non-whitespace glyph as a wrap point,
					// together with the line state at that moment, so an overflow can roll the
					// line back to it. The first glyph of the line is never used, so a line can't
					// wrap to empty.
					if (wrapWidth > 0 && prevIndex > lineMetrics.FirstGlyph && Glyphs[prevIndex].TextType == TextType.WhiteSpace) {
						wrapPointIndex = prevIndex
						;
						wrapPointWidth = lineMetrics.Width;
						wrapPointAscent = lineMetrics.Ascent;
						wrapPointDescent = descent;
						wrapPointWhitespaces = lineMetrics.Whitespaces;
						wrapPointHadChildrenRegions = lineMetrics.HasChildrenRegions;
					}

					if (glyph is MathGlyph) {
						MathRegion mathRegion = (glyph as MathGlyph).MathRegion;
						int middleToBaseline = WriterEnvironment.MiddleToBaselineOffset(mathRegion);
						// The extra 4 pixels are part of this vertical placement of math regions
						// relative to the text baseline.
						int childMiddleToBaseline = (int)mathRegion.MiddleLine + middleToBaseline + 4;
						fontAscent = Math.Max(fontAscent, childMiddleToBaseline);
						descent = Math.Max(descent,  mathRegion.Size.Height - childMiddleToBaseline);
					} else if (glyph is ChildRegionGlyph) {
						ChildRegionGlyph childRegion = glyph as ChildRegionGlyph;
						childRegion.MiddleToBaseLine = baseFont.CapHeight / 2;
						float childMiddleToBaseline = childRegion.MiddleLine + childRegion.MiddleToBaseLine - 1;
						fontAscent = Math.Max(fontAscent, (int)childMiddleToBaseline);
						descent = Math.Max(descent, childRegion.Height - (int)childMiddleToBaseline);
						lineMetrics.HasChildrenRegions = true;
					} else if (glyph.IsLineOwner) { //(render / measure) need to be separate here - we need the rendering to be always in sync
						// A line owner must start its own line. A newline glyph is inserted in
						// front of it and every index after i (caret, selection ends, pivot)
						// shifts by one; a caret at i stays before the newline, at the line end.
						// The caller gets 1 back so its glyph count stays in sync.
						if (i > 0 && !Glyphs[prevIndex].IsLineOwner && Glyphs[prevIndex].TextType != TextType.NewLine) {
							//we need to insert a new line otherwise if previous glyph is not a new line (glyph might be the caret)
							Glyphs.Insert(i, new Glyph("\n", Glyphs[prevIndex]));
							UpdateGlyphSize(i);
							if (i < Caret.Index)
								Caret.Index++;
							if (SelectionLength > 0) { //adjust selection indices
								if (i < SelectionStart)
									SelectionStart++;
								if (i < SelectionEnd)
									SelectionEnd++;
								if (i < SelectionPivot)
									SelectionPivot++;
								SelectionLength = SelectionEnd - SelectionStart;
							}
							// Glyphs[i] is now the inserted newline. The loop goes on with it,
							// which ends this line just before the line owner.
							glyph = Glyphs[i];
							addedGlyphs = 1;
						} else {
							fontAscent = glyph.Height; //graphical param
							descent = 0; //graphical param
						}
					}
				}
				//avoid breaking a line on a special character (allow the target application to do that for us):
				int glyphWidth = glyph.LeftPadding + glyph.Width + glyph.RightPadding;
				// Whitespace, newlines, terminators and line owners never trigger a wrap, so
				// trailing spaces can hang past the wrap width.
				if (wrapWidth > 0 && glyph.TextType != TextType.WhiteSpace && glyph.TextType != TextType.NewLine && glyph.TextType != TextType.Terminator && !glyph.IsLineOwner && lineMetrics.Width + glyphWidth > wrapWidth) {
					// Zero means no wrap point was recorded, which covers a single long word. That
					// case falls to a hard break before the current glyph.
					if (wrapPointIndex > 0) {
						lineMetrics.LastGlyph = wrapPointIndex;
						lineMetrics.Width = wrapPointWidth;
						lineMetrics.Ascent = wrapPointAscent;
						descent = wrapPointDescent;
						lineMetrics.Whitespaces = wrapPointWhitespaces;
						lineMetrics.HasChildrenRegions = wrapPointHadChildrenRegions;
						// Breaks before the Width/MinWidth update, so the overflowing glyph never
						// counts toward this line.
						break; //need to break out of the loop like this, otherwise MinWidth may be larger than the init point
					} else {
						lineMetrics.LastGlyph = i - 1; //word wrap at the position of the current glyph
						break; //in this case we need to set the point to the last glyph entered and break
					}
				}
				lineMetrics.Width += glyphWidth;
				lineMetrics.MinWidth = Math.Max(lineMetrics.MinWidth, glyphWidth);
				lineMetrics.Ascent = fontAscent;
				glyph.Paragraph = lineMetrics.ParentIndex < 0 ? lineMetrics : Paragraphs[lineMetrics.ParentIndex];

				if (glyph.TextType == TextType.NewLine || glyph.TextType == TextType.Terminator || glyph.IsLineOwner) {
					// A line ending right after a non-whitespace glyph has no trailing whitespace.
					// This clears any run counted earlier in the line.
					if (!glyph.IsLineOwner && i > 0 && Glyphs[i - 1].TextType != TextType.WhiteSpace) {
						trailingWhitespacesIndex = -1; trailingWhitespacesWidth = 0;  trailingWhitespacesCount = 0; //reset trailing spaces counter
					}
					lineMetrics.LastGlyph = i;
					break;
				}
			}
			
			//account for text indentation after glyph sizes have been measured
			if (lineMetrics.TextIndent != 0)
				lineMetrics.MinWidth = Math.Max(lineMetrics.MinWidth, WriterEnvironment.PointsToPixels(lineMetrics.TextIndent) + Glyphs[lineMetrics.FirstGlyph].LeftPadding + Glyphs[lineMetrics.FirstGlyph].Width + Glyphs[lineMetrics.FirstGlyph].RightPadding);

			//caret might make the line both taller as well as more wide
			if (Focused && Caret.HasCustomStyle && Caret.Index >= lineMetrics.FirstGlyph && Caret.Index <= lineMetrics.LastGlyph) {
				lineMetrics.Ascent = Math.Max(Fonts[Caret.Template.FontIndex].BaseFont.Ascent, lineMetrics.Ascent);
				descent = Math.Max(Fonts[Caret.Template.FontIndex].BaseFont.FontHeight - Fonts[Caret.Template.FontIndex].BaseFont.Ascent, descent);
			}
			
			lineMetrics.Height = lineMetrics.Ascent + descent;
			// Trailing whitespace is measured but taken off the width, so alignment ignores spaces
			// at the end of a line. The index, width and count are kept for rendering.
			lineMetrics.Width -= trailingWhitespacesWidth;
			lineMetrics.TrailingWhitespacesIndex = trailingWhitespacesIndex;
			lineMetrics.TrailingWhitespacesWidth = trailingWhitespacesWidth;
			lineMetrics.TrailingWhitespacesCount = trailingWhitespacesCount;
			return addedGlyphs;
		}

		#endregion

		#endregion

		#endregion
		
	}
}
