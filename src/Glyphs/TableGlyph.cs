namespace WriterManager.Glyphs
{
    /// <summary>
    /// Placeholder of a table in the text; it is stored and drawn as a horizontal rule.
    /// </summary>
    public class TableGlyph : Glyph
    {
        public TableGlyph()
            : base("#")
        {
        }
    }
}
