/*
 * Pairs two FontMetrics built from the same family and style: a base font at the requested size
 * and a child font at that size divided by 1.6. Every style and size property reads only the base
 * font. Each constructor builds both metrics objects, Clone copies both, and Dispose releases
 * both. Equality compares the base fonts plus Overline, and the hash uses only the base font.
 */
using System;
using System.Drawing;

namespace WriterManager.Fonts
{
    public class WFont : IDisposable
    {
        #region Properties

        public FontMetrics BaseFont { get; private set; }

        public FontMetrics ChildFont { get; private set; }

        public String FamilyName { get { return this.BaseFont.FamilyName; } }

        public Single SizeInPoints { get { return this.BaseFont.SizeInPoints; } }

        public Features FontStyle { get { return this.BaseFont.Style; } }

        public Boolean Bold { get { return this.BaseFont.Bold; } }

        public Boolean Italic { get { return this.BaseFont.Italic; } }

        public Boolean Underline { get { return this.BaseFont.Underline; } }

        public Boolean Strikethrough { get { return this.BaseFont.Strikeout; } }
        
        public Boolean Overline { get { return this.BaseFont.Overline; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Used by Clone, whose object initializer sets both properties; on its own it leaves
        /// BaseFont and ChildFont null.
        /// </summary>
        private WFont() { }

        public WFont(Font font)
        {
            this.BaseFont = new FontMetrics(font);
            // Same family and style at 1/1.6 of the size, so a 16 pt base gives a 10 pt child.
            this.ChildFont = new FontMetrics(new Font(font.FontFamily, font.SizeInPoints / 1.6f, font.Style));
        }

        /// <summary>
        /// calculateMetrics is passed to both metrics objects; when it is false, call
        /// CalculateMetrics before the metrics are needed.
        /// </summary>
        public WFont(String familyName, Single sizeInPoints, Features styleType, Boolean calculateMetrics = true)
        {
            this.BaseFont = new FontMetrics(familyName, sizeInPoints, styleType, calculateMetrics);
            this.ChildFont = new FontMetrics(familyName, sizeInPoints / 1.6f, styleType, calculateMetrics);
        }

        /// <summary>
        /// Always asks for metrics, so both fonts are measured at construction.
        /// </summary>
        public WFont(WFontInfo font) : this(font.FamilyName, font.SizeInPoints, font.FontStyle, true) { }

        #endregion

        #region Public methods
        
        public void CalculateMetrics()
        {
            this.BaseFont.CalculateMetrics();
            this.ChildFont.CalculateMetrics();
        }

        public WFont Clone()
        {
            return new WFont
            {
                BaseFont = this.BaseFont.Clone(),
                ChildFont = this.ChildFont.Clone()
            };
        }

        #endregion

        #region Object members

        public override String ToString()
        {
            return this.BaseFont.ToString();
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// The null checks let Dispose run even when a property was never assigned.
        /// </summary>
        public void Dispose()
        {
            if (this.BaseFont != null)
            {
                this.BaseFont.Dispose();
            }

            if (this.ChildFont != null)
            {
                this.ChildFont.Dispose();
            }
        }

        #endregion

        #region Object overrides

        public override Boolean Equals(Object obj)
        {
            WFont font = obj as WFont;

            if (font == null)
            {
                return false;
            }

            // Overline also reads BaseFont, so both halves compare base-font state; ChildFont
            // plays no part in equality.
            return Object.Equals(this.BaseFont, font.BaseFont) && this.Overline == font.Overline;
        }

        public override Int32 GetHashCode()
        {
            // Objects that Equals treats as equal have equal BaseFont values, so hashing BaseFont
            // alone keeps the two methods consistent.
            return this.BaseFont.GetHashCode();
        }

        #endregion
    }
}
