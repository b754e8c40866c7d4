/*
 * Checks three small rules in isolation: how a Glyph classifies its text, how OrderedListStyle
 * turns an index into a list marker for each numbering type, and how FieldDictionary finds entries
 * and falls back when it cannot.
 */
using System;
using WriterManager.Glyphs;
using WriterManager.Lists;
using Xunit;

namespace WriterManager.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Each TextType has one sample, and the three-character "[-]" is the text that classifies
        /// as Terminator.
        /// </summary>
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

        /// <summary>
        /// The count sets the width of DecimalLeadingZero: 7 of 30 gives two digits and 7 of 150
        /// gives three. Letter types go past the last letter into pairs, so 28 gives "AB" and 25 in
        /// upper Greek gives "ΑΑ"; Roman 5000 of 6000 gives "i".
        /// </summary>
        [Theory]
        [InlineData(OrderedListStyleType.Decimal, 28, 30, "28")]
        [InlineData(OrderedListStyleType.DecimalLeadingZero, 7, 30, "07")]
        [InlineData(OrderedListStyleType.DecimalLeadingZero, 7, 150, "007")]
        [InlineData(OrderedListStyleType.UpperLatin, 28, 30, "AB")]
        [InlineData(OrderedListStyleType.LowerLatin, 26, 30, "z")]
        [InlineData(OrderedListStyleType.UpperGreek, 25, 30, "ΑΑ")]
        [InlineData(OrderedListStyleType.LowerGreek, 3, 30, "γ")]
        [InlineData(OrderedListStyleType.UpperRussian, 34, 40, "АА")]
        [InlineData(OrderedListStyleType.LowerRussian, 7, 30, "ё")]
        [InlineData(OrderedListStyleType.UpperRoman, 1994, 2000, "MCMXCIV")]
        [InlineData(OrderedListStyleType.LowerRoman, 5000, 6000, "i")]
        public void OrderedListNumbersInEachType(OrderedListStyleType type, int index, int count, string expected)
        {
            Assert.Equal(expected, new OrderedListStyle().GetIndexTransliteration(index, count, type));
        }

        [Fact]
        public void FieldDictionaryFindsEntriesByCategoryAndType()
        {
            var dictionary = new FieldDictionary();
            dictionary.AddEntry(new FieldDictionaryEntry("Doc", "Title", new[] { "" }, false, false, f => "First"));
            dictionary.AddEntry(new FieldDictionaryEntry("Doc", "Title", new[] { "" }, false, false, f => "Second"));
            dictionary.AddEntry(new FieldDictionaryEntry("Doc", "Broken", new[] { "" }, false, false, f => { throw new InvalidOperationException(); }));

            // Of the two "Title" entries, the first one added is the one that answers.
            Assert.Equal("First", dictionary.GetValue(new FieldItem("Doc", "Title", "", true)));
            // The category appears once, although three entries share it.
            Assert.Equal(new[] { "Doc" }, dictionary.GetCategories());
            Assert.Null(dictionary.GetEntry("Title", "Doc"));
            // A missing entry and an entry whose function throws both give "#" instead of an
            // exception.
            Assert.Equal("#", dictionary.GetValue("Doc", "Missing", ""));
            Assert.Equal("#", dictionary.GetValue("Doc", "Broken", ""));
        }
    }
}
