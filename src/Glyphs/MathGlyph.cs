/*
 * Wraps a MathRegion as a single "#" glyph inside text. It reports IsObject as true and passes
 * ToString on to the region when one is set.
 */
using System;
using SMath.Controls;

namespace WriterManager.Glyphs
{
    public class MathGlyph : Glyph
    {
        public override bool IsObject
        {
            get
            {
                return true;
            }
        }

        #region CONSTRUCTORS
        public MathGlyph(MathRegion mr)
			: base("#")
        {
            this.MathRegion = mr;
        }

        public MathGlyph(Glyph glyphTemplate)
            : base("#", glyphTemplate)
        {
        }

        #endregion

        #region MEMBERS

        public MathRegion MathRegion
        {
            get;
            set;
        }

        #endregion

        #region METHODS

        #region INHERIT

        public override Glyph Clone()
        {
            // MemberwiseClone copies all fields, including the visible bounds, and
            // UpdateCoordinates is not called; the clone refers to the same MathRegion object.
            MathGlyph clone = (MathGlyph)this.MemberwiseClone();
            clone.MathRegion = this.MathRegion;
            return clone;
        }

        public override bool Equals(object obj)
        {
            MathGlyph glyph = obj as MathGlyph;
            if (glyph == null)
                return false;
            // The template constructor leaves MathRegion unset.
            return base.Equals(obj) && object.Equals(this.MathRegion, glyph.MathRegion);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Updates the location and size information for this Glyph. For internal use only
        /// </summary>
        public override void UpdateCoordinates()
        {
            // Example: base bounds 4, 33, 5, 17 (left, right, top, bottom) become 3, 32, 4, 16;
            // VisibleWidth and VerticalCenterLine are not shifted.
            base.UpdateCoordinates();
            this.VisibleLeftBound -= 1;
            this.VisibleRightBound -= 1;
            this.VisibleTopBound -= 1;
            this.VisibleBottomBound -= 1;
        }

        public override string ToString()
        {
            // Without a region this falls back to the glyph text, which is "#" for both
            // constructors here.
            if (this.MathRegion != null)
                return this.MathRegion.ToString();
            return base.ToString();
        }

        #endregion

        #endregion
    }
}
