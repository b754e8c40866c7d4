using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using NHunspell;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	/// <summary>
	/// The state of the area: its text model, selection, settings and timers, and the small
	/// members the other parts rely on.
	/// </summary>
	public partial class WriterArea : IDisposable
	{
		#region Text model

		public List<Glyph> Glyphs { get; set; }
		public List<LineMetrics> Paragraphs { get; set; }
		public List<LineMetrics> Lines { get; set; }
		public List<WFont> Fonts { get; set; }
		public List<Color> Colors { get; set; }
		public List<string> Hyperlinks { get; set; }
		public Caret Caret { get; set; }

		#endregion

		#region Selection, focus and hover

		public int SelectionStart { get; set; }
		public int SelectionEnd { get; set; }
		public int SelectionLength { get; set; }
		public int SelectionPivot { get; set; }
		public int ObjectFocused { get; set; }
		public int HoverLink { get; set; }
		public int HoverGlyph { get; set; }
		internal bool HideSelection { get; set; }
		internal bool DragText { get; set; }
		internal bool MouseDown { get; set; }
		internal bool CopyFormat { get; set; }
		internal ListNode ActiveListItem { get; set; }
		internal bool IsListBranchActive { get; set; }
		internal int FirstVisibleLine { get; set; }
		internal int LastVisibleLine { get; set; }

		private bool focused;

		/// <summary>
		/// The caret blinks, and the spell-check waves show, only while the area has focus. Text
		/// is spell checked only while focused, so gaining focus checks it all.
		/// </summary>
		public bool Focused
		{
			get { return focused; }
			set
			{
				bool gained = value && !focused;
				focused = value;
				if (focused)
					Caret.Blink.Start();
				else
					Caret.Blink.Stop();
				ShowSpellCheckWaves = focused && WriterEnvironment.UseSpellCheck && !DisableSpellCheck && IsSpellCheckAvailable();
				if (gained)
					UpdateSpellCheck();
			}
		}

		#endregion

		#region Settings

		public Features Alignments { get; set; }
		public Features DisabledStyles { get; set; }
		public float Indent { get; set; }

		private float tabWidth;

		/// <summary>
		/// Tab width in points.
		/// </summary>
		public float TabWidth
		{
			get { return tabWidth; }
			set
			{
				tabWidth = value;
				TabWidthPx = WriterEnvironment.PointsToPixels(value);
			}
		}

		public float LineSpacing { get; set; }
		public bool IsExactLineSpacing { get; set; }
		public int WrapWidth { get; set; }
		public int MinWidth { get; set; }
		public int LineGapPx { get; set; }
		public bool Multiline { get; set; }
		public bool ReadOnly { get; set; }
		public bool DisableOuterClicks { get; set; }
		public bool DisableSpellCheck { get; set; }
		internal bool SizeOutdated { get; set; }
		internal bool GreekTransliteration { get; set; }
		internal bool ShowSpellCheckWaves { get; set; }
		public Color BackColor { get; set; }
		public Color SelectColor { get; set; }
		public Color TextColor { get; set; }
		public Color HighlightColor { get; set; }
		public string FileName { get; set; }
		public SerializationContext SerializationContext { get; set; }

		private string plainText;
		private string currentLanguage;

		#endregion

		#region Timers and keyboard buffer

		internal System.Timers.Timer DoubleClick { get; set; }
		internal System.Timers.Timer KeyboardInput { get; set; }
		internal string KeyboardBuffer { get; set; }

		private void BlinkElapsed(object sender, ElapsedEventArgs e)
		{
			Caret.IsBlinkVisible = !Caret.IsBlinkVisible;
			OnCanvasChanged(new WriterAreaEventArgs("Blink"));
		}

		/// <summary>
		/// The double-click window is over: the next click is a single click again.
		/// </summary>
		private void DoubleClickElapsed(object sender, ElapsedEventArgs e)
		{
			DoubleClick.Stop();
		}

		/// <summary>
		/// A pause in typing empties the buffer that the auto-converter reads.
		/// </summary>
		private void KeyboardInputElapsed(object sender, ElapsedEventArgs e)
		{
			KeyboardInput.Stop();
			KeyboardBuffer = string.Empty;
		}

		#endregion

		#region Spell check and fields

		internal Hunspell Hunspell { get; set; }
		internal int SpellCheckPlaceholder { get; set; }
		public FieldDictionary FieldDictionary { get; set; }

		internal bool IsFieldSelected()
		{
			return ObjectFocused > -1 && ObjectFocused < Glyphs.Count && Glyphs[ObjectFocused] is FieldGlyph;
		}

		internal bool IsFieldSelectedAndUpdatable()
		{
			return IsFieldSelected() && (WriterEnvironment.FieldDictionary.Exists(((FieldGlyph)Glyphs[ObjectFocused]).FieldItem) ||
				FieldDictionary.Exists(((FieldGlyph)Glyphs[ObjectFocused]).FieldItem));
		}

		/// <summary>
		/// Takes the field's value from the dictionary that knows it, the global one first. With
		/// notify the glyph is measured again and the change reported.
		/// </summary>
		internal void UpdateFieldText(FieldGlyph glyph, bool notify)
		{
			FieldDictionary dictionary = WriterEnvironment.FieldDictionary.Exists(glyph.FieldItem) ? WriterEnvironment.FieldDictionary : FieldDictionary;
			if ((glyph.FieldItem.AutoUpdate || string.IsNullOrEmpty(glyph.Text)) && dictionary.Exists(glyph.FieldItem))
				glyph.Text = dictionary.GetValue(glyph.FieldItem);
			if (notify)
			{
				int index = Glyphs.IndexOf(glyph);
				UpdateGlyphSize(index);
				int paragraphIndex = GetParagraphIndex(index);
				UpdateParagraphs(paragraphIndex, paragraphIndex, 0);
				OnTextChanged(new WriterAreaEventArgs("FieldUpdate"));
			}
		}

		#endregion

		#region Caret movement

		/// <summary>
		/// Moves the caret before the glyph at index, clamped to the text; with select the
		/// selection then runs from the pivot to the caret.
		/// </summary>
		internal void MoveCaretToIndex(int index, bool select)
		{
			index = Math.Max(0, Math.Min(index, Glyphs.Count - 1));
			Caret.Index = index;
			Caret.Line = Glyphs[index].Line;
			if (select)
			{
				SelectionStart = Math.Min(SelectionPivot, index);
				SelectionEnd = Math.Max(SelectionPivot, index);
				SelectionLength = SelectionEnd - SelectionStart;
			}
			UpdateTemplateStyle();
		}

		internal void MoveCaretToStart()
		{
			MoveCaretToIndex(0, false);
		}

		internal void MoveCaretToEnd()
		{
			MoveCaretToIndex(Glyphs.Count - 1, false);
		}

		/// <summary>
		/// Puts the caret at the glyph edge nearest to a point in area coordinates.
		/// </summary>
		internal void MoveCaretToPoint(float x, float y)
		{
			int index = GetGlyphFromPoint(x, y);
			if (index < Lines[Glyphs[index].Line].LastGlyph && x > Glyphs[index].VerticalCenterLine)
				index++;
			MoveCaretToIndex(index, false);
		}

		/// <summary>
		/// Steps over line-owner glyphs (child regions on a line of their own) in the direction
		/// of travel.
		/// </summary>
		internal int SkipLineOwnerIndex(int index, bool forward)
		{
			index = Math.Max(0, Math.Min(index, Glyphs.Count - 1));
			while (Glyphs[index].IsLineOwner && (forward ? index < Glyphs.Count - 1 : index > 0))
				index += forward ? 1 : -1;
			return index;
		}

		#endregion

		#region Math and hyperlinks

		internal bool IsLinkSelected()
		{
			int index = SelectionLength > 0 ? SelectionStart : Caret.Index;
			return Glyphs[index].LinkIndex > -1 || (index > 0 && SelectionLength == 0 && Glyphs[index - 1].LinkIndex > -1);
		}

		#endregion

		#region Markup helpers

		/// <summary>
		/// The attributes of a tag's inside ("span style=\"...\""), names lowered, values as
		/// written.
		/// </summary>
		internal static Dictionary<string, string> ParseTagAttributes(string tag)
		{
			var attributes = new Dictionary<string, string>();
			foreach (Match match in TagAttributeRegex.Matches(tag))
				attributes[match.Groups[1].Value.ToLowerInvariant()] = match.Groups[2].Value;
			return attributes;
		}

		/// <summary>
		/// The declarations of a CSS style value, names lowered, values trimmed.
		/// </summary>
		internal static Dictionary<string, string> ParseStyleValue(string style)
		{
			var declarations = new Dictionary<string, string>();
			foreach (Match match in StyleValueRegex.Matches(style))
				declarations[match.Groups[1].Value.ToLowerInvariant()] = match.Groups[2].Value.Trim();
			return declarations;
		}

		#endregion

		private sealed partial class FontInfoMatcher
		{
			public string fontFamily;
			public float fontSize;
			public Features fontStyle;
		}
	}

	/// <summary>
	/// The font cache the old font matchers of WriterArea.FontMatchers.cs read.
	/// </summary>
	internal class FontCache
	{
		public List<WFont> fonts = new List<WFont>();
	}
}
