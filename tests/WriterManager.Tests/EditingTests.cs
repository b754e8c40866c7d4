/*
 * Tests type into a bare WriterArea the way the host sends tokens, format it by key, write and
 * read it back as HTML, load a sample, and check automatic replacements, separators, painting,
 * wrapping, tab stops and style toggles. Send feeds '|'-separated tokens to OnCommandSend while
 * Shift and Control are set in Mono's keyboard state table, which it reaches by reflection and
 * clears afterwards. Press presses the keys of each CommandInfo. Formatted builds the formatted
 * area that two tests share, and PaintedRows turns a paint into dark-pixel counts per row.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SMath.Manager;
using WriterManager.Glyphs;
using Xunit;

namespace WriterManager.Tests
{
    public class EditingTests
    {
        /// <summary>
        /// Unlike the area in CommandTests, this one gets no parent region and no focus; null text
        /// skips SetText.
        /// </summary>
        static WriterArea NewArea(string text = null)
        {
            var area = new WriterArea(new SessionProfile());
            if (text != null)
                area.SetText(text);
            return area;
        }

        /// <summary>
        /// Sends the tokens separated by '|' the way the host does, holding the modifier keys the
        /// area reads live from the keyboard (Mono keeps their state in its X11 keyboard table).
        /// </summary>
        static void Send(WriterArea area, string commands, Keys held = Keys.None)
        {
            // Each lookup goes by name, so a missing type or field gives null and the next call in
            // the chain throws.
            var driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var keyboard = driver.GetType().GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(driver);
            var state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            // The table is indexed by virtual key code; 0x80 marks a key as down and 0 as up.
            state[(int)Keys.ShiftKey] = (byte)((held & Keys.Shift) != 0 ? 0x80 : 0);
            state[(int)Keys.ControlKey] = (byte)((held & Keys.Control) != 0 ? 0x80 : 0);
            try
            {
                foreach (string command in commands.Split('|'))
                    area.OnCommandSend(command);
            }
            finally
            {
                // Both keys are released even when a command throws, so no case leaves them held
                // for the next one.
                state[(int)Keys.ShiftKey] = state[(int)Keys.ControlKey] = 0;
            }
        }

        static void Press(WriterArea area, params CommandInfo[] commands)
        {
            foreach (CommandInfo command in commands)
                area.OnKeyDown(new KeyEventOptions(command.InputKeys));
        }

        [Fact]
        public void SetTextThenPlainText()
        {
            var area = NewArea("one\ntwo\nthree");
            Assert.Equal("one\ntwo\nthree", area.PlainText);
            Assert.Equal(3, area.ParagraphsCount);
        }

        /// <summary>
        /// Carets are glyph indices, and SetText leaves the caret at the end, so "\b" on "abc"
        /// gives "ab" with the caret at 2. With Control held, SLEFT on "one two" selects the whole
        /// word two, so DELETE leaves "one ". A typed accent joins the e before it, so x lands at
        /// caret 2.
        /// </summary>
        [Theory]
        [InlineData("", "a|b|c", Keys.None, "abc", 3)]
        [InlineData("abc", "\b", Keys.None, "ab", 2)]
        [InlineData("abc", "LEFT|LEFT|DELETE", Keys.None, "ac", 1)]
        [InlineData("abc", "LEFT|RIGHT|x", Keys.None, "abcx", 4)]
        [InlineData("abcd", "LEFT|LEFT|ENTER", Keys.None, "ab\ncd", 3)]
        [InlineData("ab", "LEFT|TAB", Keys.None, "a\tb", 2)]
        [InlineData("abc", "SLEFT|SLEFT|x", Keys.None, "ax", 2)]
        [InlineData("abc", "HOME|SRIGHT|SRIGHT|\b", Keys.None, "c", 0)]
        [InlineData("one two", "SLEFT|DELETE", Keys.Control, "one ", 4)]
        [InlineData("one two", "CLEFT|x", Keys.None, "one xtwo", 5)]
        [InlineData("one two", "HOME|CRIGHT|x", Keys.None, "one xtwo", 5)]
        [InlineData("ab\ncd", "HOME|x|END|y", Keys.None, "ab\nxcdy", 7)]
        [InlineData("ab\ncd", "SELECTALL|z", Keys.None, "z", 1)]
        [InlineData("e", "\u0301|x", Keys.None, "e\u0301x", 2)]
        public void TypingEditsTheText(string text, string commands, Keys held, string expected, int caret)
        {
            var area = NewArea(text);
            Send(area, commands, held);
            Assert.Equal(expected, area.PlainText);
            Assert.Equal(caret, area.Caret.Index);
        }

        static WriterArea Formatted()
        {
            // Selects "bold" (6..10); the alignment and indent commands act on paragraph 0, which
            // holds the selection.
            var area = NewArea("plain bold");
            area.Select(6, 10);
            Press(area, KeyboardCommands.Bold, KeyboardCommands.Italic, KeyboardCommands.CenterAlignment,
                KeyboardCommands.IndentIncrease, KeyboardCommands.FontGrow);
            return area;
        }

        [Fact]
        public void KeysFormatTheSelection()
        {
            var area = Formatted();
            var plain = area.Fonts[area.Glyphs[0].FontIndex];
            // Glyph 0 is the p of plain and glyph 6 the b of bold. FontGrow takes 10 pt to 11
            // here, while CommandTests sees it take 12 to 14.
            var bold = area.Fonts[area.Glyphs[6].FontIndex];
            Assert.Equal(Features.None, plain.FontStyle);
            Assert.Equal(10f, plain.SizeInPoints);
            Assert.Equal(Features.Bold | Features.Italic, bold.FontStyle);
            Assert.Equal(11f, bold.SizeInPoints);
            Assert.Equal(Features.CenterAlignment, area.Paragraphs[0].Alignment & Features.HorizontalAlignments);
            Assert.True(area.Paragraphs[0].Indent > 0);
        }

        [Fact]
        public void HtmlRoundTripKeepsTextAndFormat()
        {
            var area = Formatted();
            string html = area.ToHTML(false);
            var copy = NewArea();
            copy.SetWriterData(html);
            Assert.Equal(area.PlainText, copy.PlainText);
            // The second HTML matching the first shows that reading keeps everything writing puts
            // out.
            Assert.Equal(html, copy.ToHTML(false));
            Assert.Equal(Features.Bold | Features.Italic, copy.Fonts[copy.Glyphs[6].FontIndex].FontStyle);
            Assert.Equal(area.Paragraphs[0].Indent, copy.Paragraphs[0].Indent);
        }

        [Fact]
        public void SampleDocumentLoads()
        {
            const string sample = @"<span style=""font-family: 'Arial'; font-size: 20pt; font-weight: normal; font-style: normal; text-decoration: underline line-through overline; color: Black; background-color: Transparent; text-align: left; line-height: 115%""><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ù ú û ũ ū u̅ ŭ u̇ ü ủ ů ű ǔ u̍ u̎ ȕ</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̐ ȗ u̒ u̓ u̔ u̕ u̖ u̗ u̘ u̙ u̚ ư u̜ u̝ u̞ u̟</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̠ u̡ u̢ ụ ṳ u̥ u̦ u̧ ų u̩ u̪ u̫ u̬ ṷ u̮ u̯</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ṵ u̱ u̲ u̳ u̴ u̵ u̶ u̷ u̸ u̹ u̺ u̻ u̼ u̽ u̾ u̿</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> ù ú u͂ u̓ ǘ uͅ u͆ u͇ u͈ u͉ u͊ u͋ u͌ u͍ u͎ u͏</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u͐ u͑ u͒ u͓ u͔ u͕ u͖ u͗ u͘ u͙ u͚ u͛ u͜o u͝o u͞o u͟o</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u͠o u͡o u͢o uͣ uͤ uͥ uͦ uͧ uͨ uͩ uͪ uͫ uͬ uͭ uͮ uͯ</span></span></span></div><div><span style=""font-family: 'Times New Roman'""><span style=""font-size: 24pt""><span style=""text-decoration: none""> u̅̈</span></span></span></div></span>";
            var area = NewArea();
            // Multiline is switched on before loading, and the test then expects each of the eight
            // div blocks as a paragraph.
            area.SerializationContext.Multiline = true;
            area.SetWriterData(sample);
            Assert.Equal(8, area.ParagraphsCount);
            Assert.EndsWith(" u̅̈", area.PlainText);
            // Glyph 2 is in the first div. Its size comes from the inner 24pt span rather than the
            // outer 20pt, and it is expected to have no style flags, though the outer span sets
            // three text decorations, because an inner span sets text-decoration to none.
            var font = area.Fonts[area.Glyphs[2].FontIndex];
            Assert.Equal(24f, font.SizeInPoints);
            Assert.Equal(Features.None, font.FontStyle);
            // u with its two combining marks is expected as one glyph, second from the end of
            // Glyphs.
            Assert.Equal("u̅̈", area.Glyphs[area.Glyphs.Count - 2].Text);
        }

        /// <summary>
        /// A shortcut is replaced only once a space follows: "(c)" plus a space gives "© ", while
        /// "(c)" alone stays as typed.
        /// </summary>
        [Theory]
        [InlineData("(|c|)| ", "© ")]
        [InlineData("a|-|>| ", "a→ ")]
        [InlineData("(|c|)", "(c)")]
        public void ShortcutAndSpaceAreConverted(string commands, string expected)
        {
            var area = NewArea();
            Send(area, commands);
            Assert.Equal(expected, area.PlainText);
        }

        /// <summary>
        /// A line of --- or === followed by ENTER is dropped from the text and sets the separator
        /// style of paragraph 0: Solid for -, Double for =.
        /// </summary>
        [Theory]
        [InlineData("a|b|ENTER|-|-|-|ENTER", "ab\n", BorderStyles.Solid)]
        [InlineData("=|=|=|ENTER", "\n", BorderStyles.Double)]
        public void LineCodeAndEnterBecomeASeparator(string commands, string expected, BorderStyles style)
        {
            var area = NewArea();
            Send(area, commands);
            Assert.Equal(expected, area.PlainText);
            Assert.Equal(style, area.Paragraphs[0].SeparatorStyle);
        }

        /// <summary>
        /// Paints the area the way the host does and counts the dark pixels of each row.
        /// </summary>
        static int[] PaintedRows(WriterArea area, Rectangle? clip = null)
        {
            using (var bitmap = new Bitmap(100, 40))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    if (clip != null)
                        graphics.SetClip(clip.Value);
                    area.OnPaint(new PaintEventOptions(SMath.Drawing.Graphics.Specifics.GraphicsFromNativeCanvas(graphics), new RectangleF(0, 0, 100, 40)));
                }
                return Enumerable.Range(0, bitmap.Height).Select(y => Enumerable.Range(0, bitmap.Width).Count(x => bitmap.GetPixel(x, y).GetBrightness() < 0.5f)).ToArray();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PaintDrawsTheText(bool overline)
        {
            var area = NewArea("HH");
            if (overline)
            {
                area.SelectAll();
                Press(area, KeyboardCommands.Overline);
            }
            int[] rows = PaintedRows(area);
            // More than 20 dark pixels shows that the glyphs were drawn at all.
            Assert.True(rows.Sum() > 20);
            // The top inked row is the tops of the stems, or the overline above them.
            Assert.Equal(overline, rows.First(n => n > 0) > area.Glyphs[0].Width);
            // A repaint right of the text finds no glyph there, with or without a selection.
            area.Focused = true;
            Assert.Equal(0, PaintedRows(area, new Rectangle(60, 0, 40, 40)).Sum());
        }

        [Theory]
        [InlineData("aaa bbb ccc", 0, "aaa bbb ccc")]
        [InlineData("aaa bbb ccc", 60, "aaa bbb |ccc")]
        [InlineData("aaa bbb ccc", 30, "aaa |bbb |ccc")]
        [InlineData("aaaaaaaaaa", 30, "aaaa|aaaa|aa")]
        public void LinesWrapAtWrapWidth(string text, int wrapWidth, string lines)
        {
            var area = NewArea();
            // WrapWidth is set before SetText; the case with 0 expects no wrapping.
            area.WrapWidth = wrapWidth;
            area.SetText(text);
            // Each line is cut from the text between its first and last glyph. Min keeps the slice
            // inside the text where a line's last glyph index reaches the text's length. A space
            // stays at the end of the line it ends, and a word wider than the width is split: ten
            // a's at 30 give 4, 4 and 2.
            Assert.Equal(lines, string.Join("|", area.Lines.Select(l => text.Substring(l.FirstGlyph, Math.Min(l.LastGlyph + 1, text.Length) - l.FirstGlyph))));
            Assert.All(area.Lines, line => Assert.True(wrapWidth == 0 || line.Width <= wrapWidth));
        }

        [Theory]
        [InlineData("\tx", 1)]
        [InlineData("a\tx", 1)]
        [InlineData("aaaaaa \tx", 2)]
        [InlineData("aaaaaaaaaaa\tx", 2)]
        public void TabsStopAtTabWidth(string text, int stops)
        {
            var area = NewArea(text);
            // The tab is the glyph before x. Its right edge must fall on a whole multiple of
            // TabWidth, converted from points to pixels, and x must start there. Text that does
            // not end before the first stop sends the tab on to the second.
            Glyph tab = area.Glyphs[text.Length - 2];
            Assert.Equal(stops * WriterEnvironment.PointsToPixels(area.TabWidth), tab.X + tab.Width);
            Assert.Equal(area.Glyphs[text.Length - 1].X, tab.X + tab.Width);
        }

        /// <summary>
        /// Bold|Italic on a plain glyph is expected to give only Bold. Over the mixed selection of
        /// a bold-italic glyph and a plain one, Bold is then added to the plain glyph, and the
        /// bold-italic glyph keeps both flags.
        /// </summary>
        [Fact]
        public void FontStyleTogglesOneFlagOverAMixedSelection()
        {
            using (var area = NewArea("ab"))
            {
                area.Focused = true;
                area.Select(0, 1);
                area.ChangeFontStyle(Features.Bold | Features.Italic);
                Assert.Equal(Features.Bold, area.Fonts[area.Glyphs[0].FontIndex].FontStyle);
                area.ChangeFontStyle(Features.Italic);
                area.Select(0, 2);
                area.ChangeFontStyle(Features.Bold);
                Assert.Equal(Features.Bold | Features.Italic, area.Fonts[area.Glyphs[0].FontIndex].FontStyle);
                Assert.Equal(Features.Bold, area.Fonts[area.Glyphs[1].FontIndex].FontStyle);
            }
        }
    }
}
