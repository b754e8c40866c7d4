using WriterManager.Glyphs;
using WriterManager.Lists;
using Xunit;

namespace WriterManager.Tests
{
    public class RulesTests
    {
        [Theory]
        [InlineData("\n", TextType.NewLine)]
        [InlineData(" ", TextType.WhiteSpace)]
        [InlineData("\u0301", TextType.Combining)]
        [InlineData("\u0007", TextType.Control)]
        [InlineData("[-]", TextType.Terminator)]
        [InlineData("ab", TextType.Characters)]
        public void GlyphClassifiesItsText(string text, TextType expected)
        {
            Assert.Equal(expected, new Glyph(text).TextType);
        }
    }
}
