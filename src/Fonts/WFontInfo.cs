/*
 * Holds a family name, a point size and a Features flag set. It can be built from raw values, from
 * a FontfaceStyle flag set, from a WFont or from a FontInfo. Both FontfaceStyle paths map Bold,
 * Italic, Underline and Strikethrough one-to-one onto Features flags and drop every other bit, so
 * Overline never comes from them. Equals and GetHashCode both treat the family name
 * case-insensitively, which lets instances act as dictionary keys. Sync overwrites the name and
 * size from a WFont and leaves the style unchanged.
 */
using System;
using SMath.Drawing;

namespace WriterManager.Fonts
{
    public class WFontInfo
    {
        #region Properties

        public String FamilyName { get; private set; }

        public Single SizeInPoints { get; private set; }

        public Features FontStyle { get; private set; }

        /// <summary>
        /// True when FontStyle shares no bit with the Features.FontStyle mask, whatever other bits
        /// are set.
        /// </summary>
        public Boolean Regular { get { return (this.FontStyle & Features.FontStyle) == 0; } }

        public Boolean Bold { get { return (this.FontStyle & Features.Bold) == Features.Bold; } }

        public Boolean Italic { get { return (this.FontStyle & Features.Italic) == Features.Italic; } }

        public Boolean Underline { get { return (this.FontStyle & Features.Underline) == Features.Underline; } }

        public Boolean Overline { get { return (this.FontStyle & Features.Overline) == Features.Overline; } }

        public Boolean Strikethrough { get { return (this.FontStyle & Features.Strikethrough) == Features.Strikethrough; } }

        #endregion

        #region Constructors

        public WFontInfo(String familyName, Single sizeInPoints, Features style)
        {
            this.FamilyName = familyName;
            this.SizeInPoints = sizeInPoints;
            this.FontStyle = style;
        }

        /// <summary>
        /// Each flag is tested separately, so Bold|Italic becomes Features.Bold|Features.Italic,
        /// and bits outside the four tested ones are lost.
        /// </summary>
        public WFontInfo(String familyName, Single sizeInPoints, FontfaceStyle style)
        {
            this.FamilyName = familyName;
            this.SizeInPoints = sizeInPoints;

            Features fStyle = Features.None;

            // Both sides are cast to int because the value is a FontfaceStyle and it is being
            // compared with FontfaceStyle constants, not with Features.
            if (((int)style & (int)FontfaceStyle.Bold) == (int)FontfaceStyle.Bold)
            {
                fStyle |= Features.Bold;
            }

            if (((int)style & (int)FontfaceStyle.Italic) == (int)FontfaceStyle.Italic)
            {
                fStyle |= Features.Italic;
            }

            if (((int)style & (int)FontfaceStyle.Underline) == (int)FontfaceStyle.Underline)
            {
                fStyle |= Features.Underline;
            }

            if (((int)style & (int)FontfaceStyle.Strikethrough) == (int)FontfaceStyle.Strikethrough)
            {
                fStyle |= Features.Strikethrough;
            }

            this.FontStyle = fStyle;
        }

        /// <summary>
        /// Copies the base font's values, so the WFont's child font is not captured.
        /// </summary>
        public WFontInfo(WFont font)
        {
            this.FamilyName = font.FamilyName;
            this.SizeInPoints = font.SizeInPoints;
            this.FontStyle = font.FontStyle;
        }

        /// <summary>
        /// Applies the same four-flag mapping as the FontfaceStyle constructor to fontInfo.Style,
        /// with the name and size taken straight from fontInfo.
        /// </summary>
        public WFontInfo(FontInfo fontInfo)
        {
            this.FamilyName = fontInfo.Name;
            this.SizeInPoints = fontInfo.Size;

            Features fStyle = Features.None;

            if (((int)fontInfo.Style & (int)FontfaceStyle.Bold) == (int)FontfaceStyle.Bold)
            {
                fStyle |= Features.Bold;
            }

            if (((int)fontInfo.Style & (int)FontfaceStyle.Italic) == (int)FontfaceStyle.Italic)
            {
                fStyle |= Features.Italic;
            }

            if (((int)fontInfo.Style & (int)FontfaceStyle.Underline) == (int)FontfaceStyle.Underline)
            {
                fStyle |= Features.Underline;
            }

            if (((int)fontInfo.Style & (int)FontfaceStyle.Strikethrough) == (int)FontfaceStyle.Strikethrough)
            {
                fStyle |= Features.Strikethrough;
            }

            this.FontStyle = fStyle;
        }

        #endregion

        #region Public methods

        public void Sync(WFont font)
        {
            if(font.FamilyName.Equals(font.FamilyName, StringComparison.OrdinalIgnoreCase))
            {
                this.FamilyName = font.FamilyName;
            }

            // The size is assigned only when it differs; either way the result equals
            // font.SizeInPoints.
            if(font.SizeInPoints != this.SizeInPoints)
            {
                this.SizeInPoints = font.SizeInPoints;
            }
        }

        #endregion

        #region Object overrides

        public override Boolean Equals(Object obj)
        {
            WFontInfo fontInfo = obj as WFontInfo;

            if (fontInfo == null)
            {
                return false;
            }

            // Sizes use exact float equality, so 12f and 12.0001f are unequal, while "Arial" and
            // "ARIAL" match.
            return this.FamilyName.Equals(fontInfo.FamilyName, StringComparison.OrdinalIgnoreCase) && (this.SizeInPoints == fontInfo.SizeInPoints) && (this.FontStyle == fontInfo.FontStyle);
        }

        public override Int32 GetHashCode()
        {
            // The OrdinalIgnoreCase hash gives "Arial" and "ARIAL" the same value, which matches
            // Equals; XOR combines the three parts.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.FamilyName) ^ this.SizeInPoints.GetHashCode() ^ this.FontStyle.GetHashCode();
        }

        #endregion
    }
}
