/*
 * Tests drive a WriterArea through the key bindings of KeyboardCommands and check the caret,
 * selection, text, fonts, paragraphs and two dialogs. Area builds a focused area inside a
 * RegionBase on a Worksheet. Info fetches a command's CommandInfo by field name, and Key presses
 * that command's InputKeys through OnKeyDown, so each case covers both the binding and the action.
 * Text tokens go through OnCommandSend instead. Quotes changes the static
 * WriterEnvironment.SecondaryQuotes and puts it back in finally, so later tests see the usual
 * quotes.
 */
using System.Linq;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;
using WriterManager.Dialogs;
using WriterManager.Glyphs;
using Xunit;

namespace WriterManager.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// A negative caret skips MoveCaretToIndex and leaves the caret where SetText put it.
        /// </summary>
        static WriterArea Area(string text, int caret = -1)
        {
            var area = new WriterArea(new SessionProfile()) { Parent = new RegionBase { Parent = new Worksheet() } };
            area.SetText(text);
            area.Focused = true;
            if (caret >= 0) area.MoveCaretToIndex(caret, false);
            return area;
        }

        /// <summary>
        /// Reads the public static field by reflection; a name with no such field makes GetField
        /// return null, so GetValue throws.
        /// </summary>
        static CommandInfo Info(string command) => (CommandInfo)typeof(KeyboardCommands).GetField(command).GetValue(null);

        static void Key(WriterArea area, string command) => area.OnKeyDown(new KeyEventOptions(Info(command).InputKeys));

        /// <summary>
        /// The text is "one two" (0-6), a newline at 7, "three four" (8-17), a newline at 18 and
        /// "five" (19-22), 23 in all. From 10, which is column 2 of the second line,
        /// SelectToPreviousLine selects 2..10 and leaves the caret at 2. From 8, already a
        /// paragraph start, CaretToPreviousParagraph goes on to 0. Commands that leave no selection
        /// are expected to report 0..0.
        /// </summary>
        [Theory]
        [InlineData("SelectToCurrentLineBegin", 5, 0, 5, 0)]
        [InlineData("SelectToCurrentLineEnd", 5, 5, 7, 7)]
        [InlineData("SelectToPreviousLine", 10, 2, 10, 2)]
        [InlineData("SelectToNextLine", 2, 2, 10, 10)]
        [InlineData("SelectToStart", 10, 0, 10, 0)]
        [InlineData("SelectToEnd", 10, 10, 23, 23)]
        [InlineData("SelectToPreviousParagraphBegin", 10, 8, 10, 8)]
        [InlineData("SelectToNextParagraphBegin", 10, 10, 19, 19)]
        [InlineData("CaretToStart", 10, 0, 0, 0)]
        [InlineData("CaretToEnd", 10, 0, 0, 23)]
        [InlineData("CaretToPreviousParagraph", 10, 0, 0, 8)]
        [InlineData("CaretToPreviousParagraph", 8, 0, 0, 0)]
        [InlineData("CaretToNextParagraph", 10, 0, 0, 19)]
        public void CaretAndSelectionCommands(string command, int caret, int start, int end, int caretAfter)
        {
            var area = Area("one two\nthree four\nfive", caret);
            Key(area, command);
            Assert.Equal(new[] { start, end, caretAfter }, new[] { area.SelectionStart, area.SelectionEnd, area.Caret.Index });
        }

        /// <summary>
        /// Styles "two" (4..7) and looks for each style's mark in the HTML: a CSS property or
        /// value, or a sub or sup tag.
        /// </summary>
        [Theory]
        [InlineData("Bold", "font-weight")]
        [InlineData("Italic", "font-style")]
        [InlineData("Underline", "underline")]
        [InlineData("Strikethrough", "line-through")]
        [InlineData("Overline", "overline")]
        [InlineData("Subscript", "<sub>")]
        [InlineData("Superscript", "<sup>")]
        public void FontStyleCommands(string command, string css)
        {
            var area = Area("one two");
            area.Select(4, 7);
            Key(area, command);
            Assert.Contains(css, area.ToHTML());
        }

        [Fact]
        public void FontSizeCommands()
        {
            var area = Area("one two");
            area.Select(0, 3);
            // Select is lazy, so the keys are pressed only when ToArray runs, once per element and
            // in order. From 10 pt, FontGrowOne adds 1 each time, FontGrow then goes from 12 to
            // 14, FontShrink goes back to 12 and FontShrinkOne to 11.
            var sizes = new[] { "FontGrowOne", "FontGrowOne", "FontGrow", "FontShrink", "FontShrinkOne" }.Select(c =>
            {
                Key(area, c);
                return area.Fonts[area.Glyphs[0].FontIndex].SizeInPoints;
            });
            Assert.Equal(new[] { 11f, 12f, 14f, 12f, 11f }, sizes.ToArray());
        }

        [Theory]
        [InlineData("LeftAlignment", Features.LeftAlignment)]
        [InlineData("CenterAlignment", Features.CenterAlignment)]
        [InlineData("RightAlignment", Features.RightAlignment)]
        [InlineData("JustifyAlignment", Features.JustifyAlignment)]
        public void AlignmentCommands(string command, Features expected)
        {
            // Caret 5 lies in "two", the second paragraph; the mask drops every flag except
            // horizontal alignment.
            var area = Area("one\ntwo", 5);
            Key(area, command);
            Assert.Equal(expected, area.Paragraphs[1].Alignment & Features.HorizontalAlignments);
        }

        [Fact]
        public void IndentCommands()
        {
            // 72 after two steps and 36 after one step back means each step is 36 points, starting
            // from an indent of 0.
            var area = Area("one\ntwo", 5);
            Key(area, "IndentIncrease");
            Key(area, "IndentIncrease");
            Assert.Equal(72f, area.Paragraphs[1].Indent);
            Key(area, "IndentDecrease");
            Assert.Equal(36f, area.Paragraphs[1].Indent);
        }

        [Fact]
        public void CleanFormat()
        {
            var area = Area("one two");
            area.Select(0, 7);
            Key(area, "Bold");
            Key(area, "CleanFormat");
            Assert.Equal(Features.None, area.Fonts[area.Glyphs[1].FontIndex].FontStyle & Features.Bold);
        }

        [Fact]
        public void CopyFormat()
        {
            var area = Area("one two");
            area.Select(0, 3);
            Key(area, "Bold");
            // The caret sits inside the bold "one" with nothing selected, so CopyFormat takes that
            // format; glyph 5 is the w of "two".
            area.MoveCaretToIndex(2, false);
            area.SelectNone();
            Key(area, "CopyFormat");
            area.Select(4, 7);
            area.CopyTemplateFormat();
            Assert.Equal(Features.Bold, area.Fonts[area.Glyphs[5].FontIndex].FontStyle & Features.Bold);
        }

        [Theory]
        [InlineData("Tabulation", "a\tb")]
        [InlineData("EnDash", "a–b")]
        [InlineData("EmDash", "a—b")]
        public void InsertionCommands(string command, string expected)
        {
            var area = Area("ab", 1);
            Key(area, command);
            Assert.Equal(expected, area.PlainText);
        }

        [Theory]
        [InlineData("PrimaryQuotes", "one two", 0, 0, "“”one two", 1)]
        [InlineData("SecondaryQuotes", "one two", 4, 7, "one ‘two’", 9)]
        [InlineData("PrimaryQuotes", "e\u0301x", 1, 2, "e\u0301“x”", 4)]
        [InlineData("SecondaryQuotes", "abc", 1, 2, "a\u0301b\u0300c", 2, "\u0301\u0300")]
        public void Quotes(string command, string text, int start, int end, string expected, int caret, string combining = null)
        {
            var quotes = WriterEnvironment.SecondaryQuotes;
            if (combining != null) WriterEnvironment.SecondaryQuotes = new[] { combining.Substring(0, 1), combining.Substring(1) };
            try
            {
                var area = Area(text, start);
                if (end > start) area.Select(start, end);
                Key(area, command);
                Assert.Equal(expected, area.PlainText);
                Assert.Equal(caret, area.Caret.Index);
            }
            finally
            {
                WriterEnvironment.SecondaryQuotes = quotes;
            }
        }

        /// <summary>
        /// The caret is at the end, so only the code before it changes and the x stays. 3B1 becomes
        /// α, and α becomes 03B1, padded to four digits; DecimalConverter does the same with
        /// decimal codes.
        /// </summary>
        [Theory]
        [InlineData("HexadecimalConverter", "x3B1", "xα")]
        [InlineData("HexadecimalConverter", "xα", "x03B1")]
        [InlineData("DecimalConverter", "x65", "xA")]
        [InlineData("DecimalConverter", "xA", "x0065")]
        public void CodeToggles(string command, string text, string expected)
        {
            var area = Area(text, text.Length);
            Key(area, command);
            Assert.Equal(expected, area.PlainText);
        }

        /// <summary>
        /// With a selection the command transliterates it. With empty text it is expected to switch
        /// the input, so the next typed a comes out as α.
        /// </summary>
        [Fact]
        public void GreekToggle()
        {
            var area = Area("abg");
            area.Select(0, 3);
            Key(area, "GreekTransliteration");
            Assert.Equal("αβγ", area.PlainText);
            area.SetText("");
            Key(area, "GreekTransliteration");
            area.OnCommandSend("a");
            Assert.Equal("α", area.PlainText);
        }

        [Fact]
        public void EncodedTerm()
        {
            var area = Area("");
            // The literal is \a\\b\ once unescaped: the outer backslashes go and the doubled one
            // becomes a single backslash, giving a\b.
            area.OnCommandSend("\\a\\\\b\\");
            Assert.Equal("a\\b", area.PlainText);
        }

        /// <summary>
        /// In "foo, bar" word moves stop at 3, the end of foo, and at 5, the start of bar, in both
        /// directions.
        /// </summary>
        [Theory]
        [InlineData("CRIGHT", 0, 3)]
        [InlineData("CRIGHT", 3, 5)]
        [InlineData("CLEFT", 8, 5)]
        [InlineData("CLEFT", 5, 3)]
        public void WordNavigation(string token, int caret, int expected)
        {
            var area = Area("foo, bar", caret);
            area.OnCommandSend(token);
            Assert.Equal(expected, area.Caret.Index);
        }

        /// <summary>
        /// From 8 "bar" goes, and from 5 "foo, " goes. From 2, inside foo, the whole word goes, not
        /// just "fo".
        /// </summary>
        [Theory]
        [InlineData(8, "foo, ")]
        [InlineData(5, "bar")]
        [InlineData(2, ", bar")]
        public void RemoveWord(int caret, string expected)
        {
            var area = Area("foo, bar", caret);
            Key(area, "RemoveWord");
            Assert.Equal(expected, area.PlainText);
        }

        /// <summary>
        /// A command's row is taken at that command's index in GetFields, so the dialog is expected
        /// to list the commands in that order; each row's sub-items are keys, description and hint.
        /// </summary>
        [Theory]
        [InlineData("OrderedList", "Ctrl+Shift+N", "")]
        [InlineData("Subscript", "Ctrl+=", "")]
        [InlineData("IndentIncrease", "Alt+Shift+Right", "a list item goes one level deeper")]
        [InlineData("RemoveWord", "Ctrl+Backspace", "")]
        public void CommandsDialogListsEveryCommand(string command, string keys, string hint)
        {
            using (var form = new FormCommands())
            {
                var items = form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().ToList();
                var fields = typeof(KeyboardCommands).GetFields();
                Assert.Equal(fields.Length, items.Count);
                var item = items[System.Array.FindIndex(fields, f => f.Name == command)];
                Assert.Equal(new[] { keys, Info(command).Description, hint }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            }
        }

        /// <summary>
        /// In "one two\nthree" the newline is not counted, which gives 12 characters and 11 without
        /// the space. The selection 4..9 is "two\nt": 4 characters and 2 words over 2 paragraphs
        /// and 2 lines. Scope names which of the two was counted.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "Whole text", 12, 11, 3, 2, 2)]
        [InlineData(4, 9, "Selection", 4, 4, 2, 2, 2)]
        public void StatisticsDialogCounts(int start, int end, string title, int characters, int noSpaces, int words, int paragraphs, int lines)
        {
            var area = Area("one two\nthree");
            if (end > start) area.Select(start, end);
            using (var form = new FormStatistics(area))
            {
                string Value(string name) => form.Controls.Find(name, true).Single().Text;
                Assert.Equal(new[] { title }.Concat(new[] { characters, noSpaces, words, paragraphs, lines }.Select(v => v.ToString())),
                    new[] { "Scope", "Characters", "CharactersNoSpaces", "Words", "Paragraphs", "Lines" }.Select(Value));
            }
        }
    }
}
