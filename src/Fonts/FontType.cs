/*
 * Pairs a base font, which all the name and style properties read, with a smaller child font
 * scaled from it. Both constructors build the pair together, Clone copies each half and Dispose
 * releases both.
 */
namespace WriterManager.Fonts
{
	using System;
	using System.Drawing;

	public class FontType : IDisposable
	{
		public FontMetrics BaseFont { get; private set; }
		public FontMetrics ChildFont { get; private set; }

		public string FontFamily { get { return this.BaseFont.FontFamily.Name; } }
		public float SizeInPoints { get { return this.BaseFont.SizeInPoints; } }
		public bool Bold { get { return this.BaseFont.Bold; } }
		public bool Italic { get { return this.BaseFont.Italic; } }
		public bool Underline { get { return this.BaseFont.Underline; } }
		public bool Strikethrough { get { return this.BaseFont.Strikeout; } }

		private FontType()
		{ }

		public FontType(Font font)
		{
			this.BaseFont = new FontMetrics(font);
			// The child size is the base size divided by 1.6, so a 16-point font gets a 10-point
			// child with the same family and style.
			this.ChildFont = new FontMetrics(new Font(font.FontFamily, font.SizeInPoints / 1.6f, font.Style));
		}

		public FontType(string familyName, float emSizeInPoints, StyleType styleType)
		{
			this.BaseFont = new FontMetrics(familyName, emSizeInPoints, styleType);
			this.ChildFont = new FontMetrics(familyName, emSizeInPoints / 1.6f, styleType);
		}

		/// <summary>
		/// Folds the base font's four style flags into one StyleType; a bold italic font yields
		/// Bold | Italic.
		/// </summary>
		public StyleType GetFontStyle()
		{
			StyleType styleType = StyleType.None;

			if (this.BaseFont.Bold)
				styleType |= StyleType.Bold;

			if (this.BaseFont.Italic)
				styleType |= StyleType.Italic;

			if (this.BaseFont.Underline)
				styleType |= StyleType.Underline;

			if (this.BaseFont.Strikeout)
				styleType |= StyleType.Strikethrough;

			return styleType;
		}

		public FontType Clone()
		{
			// The private constructor lets the copies be set directly instead of recomputing the
			// child size.
			return new FontType { BaseFont = this.BaseFont.Clone(), ChildFont = this.ChildFont.Clone() };
		}

		public override string ToString()
		{
			return this.BaseFont.ToString();
		}

		public void Dispose()
		{
			if (this.BaseFont != null)
				this.BaseFont.Dispose();

			if (this.ChildFont != null)
				this.ChildFont.Dispose();
		}

		/// <summary>
		/// Only base fonts are compared, matching GetHashCode; the child font is ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			FontType fontType = obj as FontType;

			if (fontType == null)
				return false;

			return object.Equals(this.BaseFont, fontType.BaseFont);
		}

		public override int GetHashCode()
		{
			return this.BaseFont.GetHashCode();
		}
	}
}
