/*
 * Holds predicates that decide whether a font description matches a target font. Family names
 * match ordinally and ignore case, while point size and style must be exactly equal. The two glyph
 * matchers take their target from cache.fonts at the glyph's FontIndex, so both public fields must
 * be set before MatchesFont is called.
 */
namespace WriterManager {
    public partial class WriterArea : System.IDisposable  {
        private sealed partial class FontInfoMatcher {
            internal bool MatchesFontInfo(WriterManager.Fonts.WFontInfo x) {
                // Size uses == with no tolerance, so any difference in points gives false.
                return x.FamilyName.Equals(this.fontFamily, System.StringComparison.OrdinalIgnoreCase) && x.SizeInPoints == this.fontSize && x.FontStyle == this.fontStyle;
            }
        }

        private sealed class MathGlyphFontMatcher {
            public WriterManager.Glyphs.MathGlyph glyph;
            public FontCache cache;

            public MathGlyphFontMatcher() {
            }

            /// <summary>
            /// If glyph or cache is still null when this runs, the member access throws
            /// NullReferenceException instead of returning false.
            /// </summary>
            internal bool MatchesFont(WriterManager.Fonts.WFont x) {
                return x.FamilyName.Equals(this.cache.fonts[this.glyph.FontIndex].FamilyName, System.StringComparison.OrdinalIgnoreCase) && x.SizeInPoints == this.cache.fonts[this.glyph.FontIndex].SizeInPoints && x.FontStyle == this.cache.fonts[this.glyph.FontIndex].FontStyle;
            }
        }

        private sealed class ChildRegionGlyphFontMatcher {
            public WriterManager.Glyphs.ChildRegionGlyph glyph;
            public FontCache cache;

            public ChildRegionGlyphFontMatcher() {
            }

            /// <summary>
            /// Uses the same three-part test as MathGlyphFontMatcher, but takes the font index from
            /// a child region glyph.
            /// </summary>
            internal bool MatchesFont(WriterManager.Fonts.WFont x) {
                return x.FamilyName.Equals(this.cache.fonts[this.glyph.FontIndex].FamilyName, System.StringComparison.OrdinalIgnoreCase) && x.SizeInPoints == this.cache.fonts[this.glyph.FontIndex].SizeInPoints && x.FontStyle == this.cache.fonts[this.glyph.FontIndex].FontStyle;
            }
        }

        /// <summary>
        /// Handlers receive the raising WriterArea already typed, so they need no cast from object.
        /// </summary>
        public delegate void WriterAreaEventHandler(WriterArea sender, WriterAreaEventArgs e);
    }
}
