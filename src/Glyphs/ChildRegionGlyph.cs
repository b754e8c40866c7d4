/*
 * Places an embedded child region in a line of text as a single glyph whose text is "#". ChildCode
 * is the key that GetSize passes to the parent's Children.TryResolveRef, and a successful lookup
 * copies the child's width, height and middle line onto the glyph. IsObject reports true, and
 * UpdateCoordinates moves each visible bound back by one after the base computation.
 */
using SMath.Controls;
using System.Drawing;

namespace WriterManager.Glyphs
{
    public class ChildRegionGlyph : Glyph
    {
        #region CONSTRUCTORS

        public ChildRegionGlyph(string code, string id)
            : base("#")
        {
            this.ChildCode = code;
            this.ChildID = id;
        }

        /// <summary>
        /// Builds ChildCode by wrapping the id in the "[REGION[...]]" reference form, so the lookup
        /// key comes from the id alone.
        /// </summary>
        public ChildRegionGlyph(string id)
            : base("#")
        {
            this.ChildCode = "\\\\[REGION[" + id + "]]\\";
            this.ChildID = id;
        }

        public ChildRegionGlyph(string code, string id, Glyph glyphTemplate)
            : base("#", glyphTemplate)
        {
            this.ChildCode = code;
            this.ChildID = id;
        }

        #endregion

        #region MEMBERS

        public string ChildID
        {
            get;
            set;
        }

        public string ChildCode
        {
            get;
            set;
        }

        public bool IsRevised
        {
            get;
            set;
        }

        public float MiddleLine
        {
            get;
            set;
        }

        public float MiddleToBaseLine
        {
            get;
            set;
        }

        public override bool IsObject
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region METHODS

        #region CHILD METHODS

        /// <summary>
        /// Returns the resolved size or 9x9. The visible bounds follow a new Width and Height only
        /// after UpdateCoordinates runs again, and MiddleToBaseLine is not touched here.
        /// </summary>
        public Size GetSize(RegionBase parent)
        {
            float middleLine = 5;

            // размеры ребенка
            Size size = new Size(9, 9);

            // ищем ссылку в дочерних областях хоста. В случае неудачи, задаются значения 9х9 и размер не обновляется
            if (parent.Children.TryResolveRef(this.ChildCode, ref size, ref middleLine))
            {
                this.Width = size.Width;
                this.Height = size.Height;
                this.MiddleLine = middleLine;
            }
            return size;
        }

        #endregion CHILD METHODS

        #region INHERIT

        /// <summary>
        /// MemberwiseClone copies every field, including the visible bounds and IsRevised. Unlike
        /// Glyph.Clone it does not call UpdateCoordinates, and the two string assignments leave the
        /// clone's values as they were.
        /// </summary>
        public override Glyph Clone()
        {
            ChildRegionGlyph clone = (ChildRegionGlyph)this.MemberwiseClone();
            clone.ChildID = this.ChildID;
            clone.ChildCode = this.ChildCode;
            return clone;
        }

        public override bool Equals(object obj)
        {
            ChildRegionGlyph glyph = obj as ChildRegionGlyph;
            if (glyph == null)
                return false;
            // Adds ChildID to the base checks; ChildCode, IsRevised and the middle-line values are
            // not compared.
            return base.Equals(obj) && this.ChildID.Equals(glyph.ChildID);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void UpdateCoordinates()
        {
            base.UpdateCoordinates();
            // Example: base bounds 4, 33, 5, 17 (left, right, top, bottom) become 3, 32, 4, 16;
            // VisibleWidth and VerticalCenterLine keep the base values.
            this.VisibleLeftBound -= 1;
            this.VisibleRightBound -= 1;
            this.VisibleTopBound -= 1;
            this.VisibleBottomBound -= 1;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        #endregion INHERIT

        #endregion METHODS
    }
}
