/*
 * Holds the font, colour, alignment, indent and line spacing of a paragraph or character style.
 * FromCSS fills it from parsed CSS declarations, and ToCSS writes it back either in full or as the
 * differences from a context style. ParsePoints reads the numeric declarations and, since it
 * removes only pt and px, accepts only values in those units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using WriterManager.Fonts;

namespace WriterManager
{
	/// <summary>
	/// A paragraph and character style, read from and written to CSS declarations. Line spacing is
	/// a multiple of the line height, or points when IsExactLineSpacing is set.
	/// </summary>
	public class Style
	{
		public Style(string name, string className)
		{
			Name = name;
			ClassName = className;
			FontFamily = "Arial";
			FontSize = 10f;
			FontStyle = Features.None;
			VerticalAlignment = Features.None;
			HorizontalAlignment = Features.LeftAlignment;
			FontColor = Color.Black;
			HighlightColor = Color.Transparent;
			LineSpacing = 1.15f;
		}

		public string Name { get; set; }
		public string ClassName { get; set; }
		public string FontFamily { get; set; }
		public float FontSize { get; set; }
		public Features FontStyle { get; set; }
		public Features VerticalAlignment { get; set; }
		public Features HorizontalAlignment { get; set; }
		public Color FontColor { get; set; }
		public Color HighlightColor { get; set; }
		public float Indent { get; set; }
		public float TextIndent { get; set; }
		public float LineSpacing { get; set; }
		public bool IsExactLineSpacing { get; set; }

		/// <summary>
		/// A new font for this style; the caller owns it.
		/// </summary>
		public WFont Font { get { return new WFont(FontFamily, FontSize, FontStyle, true); } }

		public Style Clone()
		{
			// Every property is a string, number, enum, bool or Color, so the member-wise copy
			// shares nothing that can change.
			return (Style)MemberwiseClone();
		}

		/// <summary>
		/// Applies the declarations found; properties not named keep their values.
		/// </summary>
		public void FromCSS(Dictionary<string, string> css)
		{
			string value;
			if (css.TryGetValue("font-family", out value))
				FontFamily = value.Trim().Trim('\'', '"');
			if (css.TryGetValue("font-size", out value))
				FontSize = ParsePoints(value);
			if (css.TryGetValue("font-weight", out value))
				FontStyle = value.IndexOf("bold", StringComparison.OrdinalIgnoreCase) != -1 ? FontStyle | Features.Bold : FontStyle & ~Features.Bold;
			if (css.TryGetValue("font-style", out value))
				FontStyle = value.IndexOf("italic", StringComparison.OrdinalIgnoreCase) != -1 ? FontStyle | Features.Italic : FontStyle & ~Features.Italic;
			if (css.TryGetValue("text-decoration", out value))
			{
				// The three decorations are cleared first, so "none" removes them all and
				// "underline overline" sets exactly those two.
				FontStyle &= ~Features.TextDecorations;
				if (value.IndexOf("underline", StringComparison.OrdinalIgnoreCase) != -1) FontStyle |= Features.Underline;
				if (value.IndexOf("line-through", StringComparison.OrdinalIgnoreCase) != -1) FontStyle |= Features.Strikethrough;
				if (value.IndexOf("overline", StringComparison.OrdinalIgnoreCase) != -1) FontStyle |= Features.Overline;
			}
			if (css.TryGetValue("color", out value))
				FontColor = ColorTranslator.FromHtml(value.Trim());
			if (css.TryGetValue("background-color", out value))
				HighlightColor = ColorTranslator.FromHtml(value.Trim());
			if (css.TryGetValue("text-align", out value))
			{
				Features alignment;
				// The keyword plus "Alignment" is parsed ignoring case, so "Center" gives
				// CenterAlignment; an unknown keyword keeps the old alignment.
				if (Enum.TryParse(value.Trim() + "Alignment", true, out alignment))
					HorizontalAlignment = alignment;
			}
			if (css.TryGetValue("vertical-align", out value))
				VerticalAlignment = value.IndexOf("sub", StringComparison.OrdinalIgnoreCase) != -1 ? Features.Subscript
					: value.IndexOf("sup", StringComparison.OrdinalIgnoreCase) != -1 ? Features.Superscript : Features.None;
			if (css.TryGetValue("margin-left", out value))
				Indent = ParsePoints(value);
			if (css.TryGetValue("text-indent", out value))
				TextIndent = ParsePoints(value);
			if (css.TryGetValue("line-height", out value))
			{
				value = value.Trim();
				// A value ending in % is a multiple, so "115%" gives 1.15; any other value is
				// exact points, so "14pt" gives 14.
				IsExactLineSpacing = !value.EndsWith("%", StringComparison.Ordinal);
				LineSpacing = IsExactLineSpacing ? ParsePoints(value) : ParsePoints(value.TrimEnd('%')) / 100f;
			}
		}

		/// <summary>
		/// Writes the declarations that differ from the context, or all of them without one (an
		/// indent, text indent or vertical alignment only when set).
		/// </summary>
		public string ToCSS(Style context)
		{
			var sb = new StringBuilder();
			// Family names compare ignoring case, so Arial against arial writes nothing.
			if (context == null || !FontFamily.Equals(context.FontFamily, StringComparison.OrdinalIgnoreCase))
				sb.AppendFormat("font-family: '{0}'; ", FontFamily);
			if (context == null || FontSize != context.FontSize)
				sb.AppendFormat(CultureInfo.InvariantCulture, "font-size: {0}pt; ", FontSize);
			if (context == null || (FontStyle & Features.Bold) != (context.FontStyle & Features.Bold))
				sb.AppendFormat("font-weight: {0}; ", (FontStyle & Features.Bold) != 0 ? "bold" : "normal");
			if (context == null || (FontStyle & Features.Italic) != (context.FontStyle & Features.Italic))
				sb.AppendFormat("font-style: {0}; ", (FontStyle & Features.Italic) != 0 ? "italic" : "normal");
			if (context == null || (FontStyle & Features.TextDecorations) != (context.FontStyle & Features.TextDecorations))
			{
				var decorations = new StringBuilder();
				if ((FontStyle & Features.Underline) != 0) decorations.Append(" underline");
				if ((FontStyle & Features.Strikethrough) != 0) decorations.Append(" line-through");
				if ((FontStyle & Features.Overline) != 0) decorations.Append(" overline");
				// The decorations text keeps its leading space, giving for example
				// "text-decoration: underline line-through", or none when all are off.
				sb.AppendFormat("text-decoration:{0}; ", decorations.Length == 0 ? " none" : decorations.ToString());
			}
			if (context == null || FontColor != context.FontColor)
				sb.AppendFormat("color: {0}; ", ColorTranslator.ToHtml(FontColor));
			if (context == null || HighlightColor != context.HighlightColor)
				sb.AppendFormat("background-color: {0}; ", ColorTranslator.ToHtml(HighlightColor));
			if (context == null || HorizontalAlignment != context.HorizontalAlignment)
				sb.AppendFormat("text-align: {0}; ", HorizontalAlignment.ToString().Replace("Alignment", "").ToLowerInvariant());
			if (context == null ? VerticalAlignment != Features.None : VerticalAlignment != context.VerticalAlignment)
				sb.AppendFormat("vertical-align: {0}; ", VerticalAlignment == Features.Subscript ? "sub" : VerticalAlignment == Features.Superscript ? "super" : "baseline");
			if (context == null ? Indent != 0 : Indent != context.Indent)
				sb.AppendFormat(CultureInfo.InvariantCulture, "margin-left: {0}pt; ", Indent);
			if (context == null ? TextIndent != 0 : TextIndent != context.TextIndent)
				sb.AppendFormat(CultureInfo.InvariantCulture, "text-indent: {0}pt; ", TextIndent);
			if (context == null || LineSpacing != context.LineSpacing || IsExactLineSpacing != context.IsExactLineSpacing)
				sb.AppendFormat(CultureInfo.InvariantCulture, IsExactLineSpacing ? "line-height: {0}pt; " : "line-height: {0}%; ",
					IsExactLineSpacing ? LineSpacing : (float)Math.Round(LineSpacing * 100f, 2));
			// The trim drops the last separator, so an empty result means nothing differs, which
			// ListMarkerStyle's Equals and SetContext rely on.
			return sb.ToString().TrimEnd(' ', ';');
		}

		private static float ParsePoints(string value)
		{
			// Parses with the invariant culture, so "12px" reads as 12, while "1em" makes
			// Single.Parse throw.
			return Single.Parse(value.Trim().Replace("pt", "").Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
