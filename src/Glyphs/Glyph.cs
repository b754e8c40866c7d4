/*
 * Models one positioned unit of text for layout: its text and derived TextType, style indices for
 * font, colors and link, sub/superscript flags, a paragraph's LineMetrics, and its position, size
 * and padding. Layout code sets X, Y, Width, Height and the paddings, then UpdateCoordinates turns
 * them into the visible bounds and the center line, which have internal setters. Constructors
 * either derive TextType from the text or copy style from a template glyph. Subclasses that stand
 * for embedded objects override IsObject, Clone, Equals and UpdateCoordinates.
 */
using System;
using System.Globalization;
using SMath.Controls;

namespace WriterManager.Glyphs
{
    public class Glyph : IDisposable
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Used by Clone, so the copy takes over TextType instead of deriving it again from the
        /// text.
        /// </summary>
        private Glyph()
        {
        }

        /// <summary>
        /// Indices start at 0, except BackColorIndex at 1 and LinkIndex at -1. TextType comes from
        /// GetTextType, which reads text.Length, so text must not be null.
        /// </summary>
        public Glyph(string text)
            : this()
        {
            this.Text = text;
            this.Subscript = false;
            this.Superscript = false;
            this.IsLineOwner = false;
            this.FontIndex = 0;
            this.ForeColorIndex = 0;
            this.BackColorIndex = 1;
            this.LinkIndex = -1;
            this.TextType = GetTextType(text);
            this.SpellCheckFailed = false;
            this.Paragraph = new LineMetrics(0);
        }

        /// <summary>
        /// Copies style, height, link and paragraph from the template. It starts with empty text,
        /// zero width and paddings, and sets TextType to Characters directly instead of deriving
        /// it. IsLineOwner stays false.
        /// </summary>
        public Glyph(Glyph glyphTemplate)
            : this()
        {
            this.Text = string.Empty;
            this.Subscript = glyphTemplate.Subscript;
            this.Superscript = glyphTemplate.Superscript;
            this.FontIndex = glyphTemplate.FontIndex;
            this.ForeColorIndex = glyphTemplate.ForeColorIndex;
            this.BackColorIndex = glyphTemplate.BackColorIndex;
            this.Width = 0;
            this.Height = glyphTemplate.Height;
            this.LeftPadding = 0;
            this.RightPadding = 0;
            this.JustifyPadding = 0;
            this.LinkIndex = glyphTemplate.LinkIndex;
            this.TextType = TextType.Characters;
            this.SpellCheckFailed = glyphTemplate.SpellCheckFailed;
            this.Paragraph = glyphTemplate.Paragraph;
        }
        
        public Glyph(string text, Glyph glyphTemplate)
            : this(text)
        {
            // InheritStyle does not copy SpellCheckFailed, so it is taken over separately.
            this.InheritStyle(glyphTemplate);
            this.SpellCheckFailed = glyphTemplate.SpellCheckFailed;
        }

        public Glyph(string text, int fontIndex, int foreColor, int backColor, Features vertAligns, LineMetrics paragraph)
            : this(text)
        {
            // Each flag is tested on its own, so a value that carries both bits sets Subscript and
            // Superscript together.
            this.Subscript = (vertAligns & Features.Subscript) == Features.Subscript;
            this.Superscript = (vertAligns & Features.Superscript) == Features.Superscript;
            this.FontIndex = fontIndex;
            this.ForeColorIndex = foreColor;
            this.BackColorIndex = backColor;
            this.Paragraph = paragraph;
        }

        #endregion

        #region MEMBERS
        
        public string Text
        {
            get;
            set;
        }

        public TextType TextType
        {
            get;
            set;
        }

        public bool Subscript
        {
            get;
            set;
        }

        public bool Superscript
        {
            get;
            set;
        }

        public bool IsLineOwner
        {
            get;
            set;
        }

        public bool SpellCheckFailed
        {
            get;
            set;
        }

        public int FontIndex
        {
            get;
            set;
        }

        public int LinkIndex
        {
            get;
            set;
        }

        public int BackColorIndex
        {
            get;
            set;
        }

        public int ForeColorIndex
        {
            get;
            set;
        }

        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }

        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public int LeftPadding
        {
            get;
            set;
        }

        public int RightPadding
        {
            get;
            set;
        }

        public int JustifyPadding
        {
            get;
            set;
        }

        /// <summary>
        /// VisibleWidth through VerticalCenterLine are outputs of UpdateCoordinates. After X, Y,
        /// Width, Height or a padding changes, they keep their old values until it runs again.
        /// </summary>
        public int VisibleWidth
        {
            get;
            internal set;
        }

        public int VisibleHeight
        {
            get;
            internal set;
        }

        public int VisibleLeftBound
        {
            get;
            internal set;
        }

        public int VisibleTopBound
        {
            get;
            internal set;
        }

        public int VisibleRightBound
        {
            get;
            internal set;
        }

        public int VisibleBottomBound
        {
            get;
            internal set;
        }

        public int VerticalCenterLine
        {
            get;
            internal set;
        }

        public int Line
        {
            get;
            set;
        }

        public LineMetrics Paragraph
        {
            get;
            set;
        }

        public virtual bool IsObject
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns a copy of this Glyph object
        /// </summary>
        public virtual Glyph Clone()
        {
            // The visible values are not copied. UpdateCoordinates recomputes them from the copied
            // position, size and paddings, so they match those even if the original's values were
            // stale.
            Glyph clone = new Glyph()
            {
                Text = this.Text,
                Subscript = this.Subscript,
                Superscript = this.Superscript,
                IsLineOwner = this.IsLineOwner,
                FontIndex = this.FontIndex,
                LinkIndex = this.LinkIndex,
                ForeColorIndex = this.ForeColorIndex,
                BackColorIndex = this.BackColorIndex,
                X = this.X,
                Y = this.Y,
                Width = this.Width,
                Height = this.Height,
                LeftPadding = this.LeftPadding,
                RightPadding = this.RightPadding,
                JustifyPadding = this.JustifyPadding,
                Line = this.Line,
                TextType = this.TextType,
                SpellCheckFailed = this.SpellCheckFailed,
                Paragraph = this.Paragraph
            };
            clone.UpdateCoordinates();
            return clone;
        }

        /// <summary>
        /// Updates all style information to the specified values
        /// </summary>
        public void InheritStyle(Glyph template)
        {
            // Copies Height along with the style but leaves Text, TextType, Width, the paddings
            // and SpellCheckFailed alone.
            this.Subscript = template.Subscript;
            this.Superscript = template.Superscript;
            this.FontIndex = template.FontIndex;
            this.ForeColorIndex = template.ForeColorIndex;
            this.BackColorIndex = template.BackColorIndex;
            this.LinkIndex = template.LinkIndex;
            this.Height = template.Height;
            this.Paragraph = template.Paragraph;
        }

        /// <summary>
        /// Updates the location and size information for this Glyph. For internal use only
        /// </summary>
        public virtual void UpdateCoordinates()
        {
            // Example: X 10, Y 5, Width 20, Height 12, LeftPadding 2, RightPadding 3 and
            // JustifyPadding 4 give VisibleWidth 29, left 4, right 33, top 5, bottom 17 and center
            // 10 + 10 - 1 = 19. Justify padding widens only the left side, and right minus left
            // equals VisibleWidth.
            this.VisibleWidth = this.JustifyPadding + this.LeftPadding + this.Width + this.RightPadding;
            this.VisibleHeight = this.Height;
            this.VisibleTopBound = this.Y;
            this.VisibleLeftBound = this.X - this.LeftPadding - this.JustifyPadding;
            this.VisibleRightBound = this.X + this.Width + this.RightPadding;
            this.VisibleBottomBound = this.Y + this.Height;
            this.VerticalCenterLine = this.X + this.Width / 2 - 1;
        }

        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// Only one-character strings and "[-]" get a special type; an empty or longer string is
        /// Characters. A character counts as combining when StringInfo still finds a single text
        /// element after it is placed behind "o". The checks run in order, so "\n" is NewLine
        /// rather than WhiteSpace or Control.
        /// </summary>
        private TextType GetTextType(string text)
        {
            if (text.Length == 1)
            {
                if (text.Equals("\n"))
                    return TextType.NewLine;
                else if (Char.IsWhiteSpace(text[0]))
                    return TextType.WhiteSpace;
                else if (StringInfo.ParseCombiningCharacters("o" + text).Length == 1)
                    return TextType.Combining;
                else if (Char.IsControl(text[0]))
                {
                    return TextType.Control;
                }
            }
            else if (text == "[-]")
                return TextType.Terminator;
            return TextType.Characters;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Leaves out X, Y, IsLineOwner, SpellCheckFailed and the visible values, so two glyphs
        /// that differ only in those compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Glyph g = obj as Glyph;
            if (g == null)
                return false;
            return this.Text == g.Text && this.TextType == g.TextType && this.Subscript == g.Subscript &&
                this.Superscript == g.Superscript && this.Paragraph.Equals(g.Paragraph) &&
                this.FontIndex == g.FontIndex && this.LinkIndex == g.LinkIndex && this.BackColorIndex == g.BackColorIndex &&
                this.ForeColorIndex == g.ForeColorIndex && this.Width == g.Width && this.Height == g.Height &&
                this.LeftPadding == g.LeftPadding && this.JustifyPadding == g.JustifyPadding && 
                this.RightPadding == g.RightPadding && this.Line == g.Line;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
