/*
 * Records the measured layout of one line of text: its position, size, glyph range, whitespace
 * runs, alignment, indents, separator, list, heading and style data. A line is created from its
 * first glyph index, and every other field starts from the defaults that the private constructor
 * sets. Clone and Equals each cover only part of the fields, so a maintainer who adds a field must
 * decide whether to add it to both.
 */
using WriterManager.Lists;

namespace WriterManager {
	// Indent - left offset of the first line, paragraph and each new page (bullets, numbers, etc.)
	// Height - maximum height of all glyphs in the line;
	// Ascent - maximum ascent among all glyphs in the line;
	public class LineMetrics {

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int HeightWithSpacing { get; set; }
		public int Ascent { get; set; }
		public int FirstGlyph { get; set; }
		public int LastGlyph { get; set; }

		/// <summary>
		/// The constructor starts the index at -1, which lies outside any glyph index, and starts
		/// the width and count at 0.
		/// </summary>
		public int TrailingWhitespacesIndex { get; set; }
		public int TrailingWhitespacesWidth { get; set; }
		public int TrailingWhitespacesCount { get; set; }

		public int FirstVisibleGlyph { get; set; }
		public int LastVisibleGlyph { get; set; }

		/// <summary>
		/// Starts at -1 from the constructor.
		/// </summary>
		public int ParentIndex { get; set; }

		public Features Alignment { get; set; }
		public float Indent { get; set; }

		public float TextIndent { get; set; }
		public int Whitespaces { get; set; }

		public int MinWidth { get; set; }

		public BorderStyles SeparatorStyle { get; set; }
		public float SeparatorThickness { get; set; }

		public ListNode ListAttributes { get; set; }

		public string HeadingID { get; set; }

		public bool HasChildrenRegions { get; set; }

		public Style Style { get; set; }
		public int LeftEdgeWhitespacesStart { get; set; }
		public int LeftEdgeWhitespacesWidth { get; set; }
		public int RightEdgeWhitespacesStart { get; set; }
		public int RightEdgeWhitespacesWidth { get; set; }
		public float SpacingLine { get; set; }
		public float SpacingAfter { get; set; }
		public float SpacingBefore { get; set; }

		/// <summary>
		/// Shared by the public constructor and Clone. Fields it does not set keep their type
		/// defaults: Style, ListAttributes and HeadingID stay null, and the visible glyph range,
		/// edge whitespace and spacing fields stay 0.
		/// </summary>
		private LineMetrics() {
			this.FirstGlyph = 0;
			this.LastGlyph = 0;
			this.ParentIndex = -1;
			this.Whitespaces = 0;
			this.TrailingWhitespacesIndex = -1;
			this.TrailingWhitespacesWidth = 0;
            this.TrailingWhitespacesCount = 0;
			this.Width = 0;
			this.MinWidth = 0;
			this.Indent = 0;
			this.TextIndent = 0;
			this.Height = 0;
            this.HeightWithSpacing = 0;
			this.Ascent = 0;
			this.Alignment = Features.LeftAlignment;
			this.X = 0;
			this.Y = 0;
            this.SeparatorStyle = BorderStyles.None;
            this.SeparatorThickness = 0.0f;
		}

		/// <summary>
		/// This is the only public way to create a line. For example, new LineMetrics(5) gives
		/// FirstGlyph 5, LastGlyph 0 and ParentIndex -1.
		/// </summary>
		public LineMetrics( int firstGlyph ) : this() {
			this.FirstGlyph = firstGlyph;
		}

		/// <summary>
		/// Clone copies neither Style, HeadingID, the edge whitespace fields nor the three spacing
		/// values, so the copy holds the private constructor's defaults for them.
		/// </summary>
		public LineMetrics Clone() {

			return new LineMetrics() {
				Width = this.Width,
                MinWidth = this.MinWidth,
                Indent = this.Indent,
                TextIndent = this.TextIndent,
				Height = this.Height,
                HeightWithSpacing = this.HeightWithSpacing,
                Ascent = this.Ascent,
				FirstGlyph = this.FirstGlyph,
				LastGlyph = this.LastGlyph,
				FirstVisibleGlyph = this.FirstVisibleGlyph,
				LastVisibleGlyph = this.LastVisibleGlyph,
                ParentIndex = this.ParentIndex,
                Whitespaces = this.Whitespaces,
                TrailingWhitespacesIndex = this.TrailingWhitespacesIndex,
                TrailingWhitespacesWidth = this.TrailingWhitespacesWidth,
                TrailingWhitespacesCount = this.TrailingWhitespacesCount,
                Alignment = this.Alignment,
                X = this.X,
                Y = this.Y,
                SeparatorStyle = this.SeparatorStyle,
                SeparatorThickness = this.SeparatorThickness,
                ListAttributes = this.ListAttributes,
                HasChildrenRegions = this.HasChildrenRegions
            };
		}

        /// <summary>
        /// Equality ignores Y, the visible glyph range, Style, HeadingID, the edge whitespace
        /// fields and the spacing values. Two lines that differ only in Y, for example 0 and 40,
        /// therefore compare equal.
        /// </summary>
        public override bool Equals(object obj) {
            LineMetrics line = obj as LineMetrics;
            if (line == null)
                return false;
            bool sameOffsets = this.Width.Equals(line.Width) && this.Height.Equals(line.Height) &&
                this.HeightWithSpacing.Equals(line.HeightWithSpacing) &&
                this.Indent == line.Indent && 
                this.TextIndent == line.TextIndent &&
                this.Ascent.Equals(line.Ascent) &&
                this.FirstGlyph.Equals(line.FirstGlyph) && this.LastGlyph.Equals(line.LastGlyph) && this.ParentIndex.Equals(line.ParentIndex) &&
                this.X.Equals(line.X) &&
                this.Whitespaces.Equals(line.Whitespaces) && this.TrailingWhitespacesIndex.Equals(line.TrailingWhitespacesIndex) &&
                this.TrailingWhitespacesWidth.Equals(line.TrailingWhitespacesWidth) && this.TrailingWhitespacesCount.Equals(line.TrailingWhitespacesCount) &&
                this.MinWidth.Equals(line.MinWidth);
            // ListAttributes goes through object.Equals, so two null values count as equal, and
            // otherwise ListNode's own Equals decides.
            return sameOffsets && this.Alignment.Equals(line.Alignment)
                                && this.SeparatorStyle.Equals(line.SeparatorStyle)
                                && this.SeparatorThickness.Equals(line.SeparatorThickness)
                                && object.Equals(this.ListAttributes, line.ListAttributes)
                                && this.HasChildrenRegions.Equals(line.HasChildrenRegions);
        }

		/// <summary>
		/// This returns the identity-based hash from object.GetHashCode, not one built from the
		/// fields that Equals compares.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
