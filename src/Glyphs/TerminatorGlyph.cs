/*
 * Creates glyphs whose text "[-]" makes the base constructor assign TextType.Terminator: plain,
 * styled from a template, or from explicit font, color, alignment and paragraph values.
 */
namespace WriterManager.Glyphs
{
    public class TerminatorGlyph : Glyph
    {
        public TerminatorGlyph()
            : base("[-]")
        {
        }

        public TerminatorGlyph(Glyph template)
            : base("[-]", template)
        {
        }

        public TerminatorGlyph(int fontIndex, int foreColor, int backColor, Features vertAligns, LineMetrics paragraph)
            : base("[-]", fontIndex, foreColor, backColor, vertAligns, paragraph)
        {
        }
    }
}
