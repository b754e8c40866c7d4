namespace WriterManager.Glyphs
{
    /// <summary>
    /// Glyph that shows the value of a field as one object; its text is laid out in a nested
    /// WriterArea with the glyph's style.
    /// </summary>
    public class FieldGlyph : Glyph
    {
        public FieldGlyph(Glyph glyphTemplate)
            : base(glyphTemplate)
        {
        }

        public override bool IsObject
        {
            get
            {
                return true;
            }
        }

        public FieldItem FieldItem
        {
            get;
            set;
        }

        public WriterArea WriterArea
        {
            get;
            set;
        }
    }
}
