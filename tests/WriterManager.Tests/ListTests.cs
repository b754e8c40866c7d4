/*
 * Tests lists in the writer area. Shortcut chords toggle ordered and unordered lists and change
 * nesting levels. The list and index dialogs restyle markers or restart numbering. A marker click
 * selects either a whole branch or a single marker. Each structure must round-trip through ToHTML
 * or GetSerialization and SetWriterData. Markers shows each paragraph's marker text joined by
 * spaces, with "-" for a paragraph outside any list, so expectations read like "1. 1.1. 2.".
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SMath.Manager;
using WriterManager.Dialogs;
using WriterManager.Lists;
using Xunit;

namespace WriterManager.Tests
{
    public class ListTests
    {
        /// <summary>
        /// Chords used below: Ctrl+Shift+N toggles an ordered list, Ctrl+Shift+L an unordered one,
        /// and Alt+Shift+Right and Alt+Shift+Left move a paragraph one level deeper or higher.
        /// </summary>
        const InputKeys Ordered = InputKeys.Control | InputKeys.Shift | InputKeys.N;
        const InputKeys Unordered = InputKeys.Control | InputKeys.Shift | InputKeys.L;
        const InputKeys Deeper = InputKeys.Alt | InputKeys.Shift | InputKeys.Right;
        const InputKeys Higher = InputKeys.Alt | InputKeys.Shift | InputKeys.Left;

        /// <summary>
        /// SelectAll makes the chord turn every paragraph of the text into one list. Select(0,0)
        /// then collapses the selection to the start, so later keys act on the caret's paragraph
        /// only.
        /// </summary>
        static WriterArea Area(string text, InputKeys list)
        {
            var area = new WriterArea(new SessionProfile()) { Focused = true };
            area.SetText(text);
            area.SelectAll();
            area.OnKeyDown(new KeyEventOptions(list));
            area.Select(0, 0);
            return area;
        }

        /// <summary>The marker drawn before each paragraph, "-" for none.</summary>
        static string Markers(WriterArea area)
        {
            return string.Join(" ", area.Paragraphs.Select(p => p.ListAttributes == null ? "-" : p.ListAttributes.Marker.PlainText));
        }

        /// <summary>
        /// With a paragraph index the caret is first collapsed onto that paragraph's first glyph,
        /// so the key acts on that paragraph alone; the default -1 keeps the current selection.
        /// </summary>
        static void Key(WriterArea area, InputKeys key, int paragraph = -1)
        {
            if (paragraph >= 0)
                area.Select(area.Paragraphs[paragraph].FirstGlyph, area.Paragraphs[paragraph].FirstGlyph);
            area.OnKeyDown(new KeyEventOptions(key));
        }

        /// <summary>
        /// Looks up an item of the Paragraph submenu by its text; First throws when the item is
        /// absent, which fails the test.
        /// </summary>
        static MenuButton ParagraphMenu(WriterArea area, string text)
        {
            return area.GetContextMenuItems(new MenuContext()).First(b => b.Text == "Paragraph").Children.First(b => b.Text == text);
        }

        static void ClickMarker(WriterArea area, int paragraph)
        {
            // The host paints before it clicks: painting finds the visible glyphs of each line.
            using (var bitmap = new Bitmap(300, 200))
            using (var graphics = Graphics.FromImage(bitmap))
                area.OnPaint(new PaintEventOptions(SMath.Drawing.Graphics.Specifics.GraphicsFromNativeCanvas(graphics), new RectangleF(0, 0, 300, 200)));
            // MarkerLocation is measured inside the area, so the click adds the bounding box
            // origin and padding, plus 2 and 4 to land inside the marker rather than on its
            // corner.
            var location = area.Paragraphs[paragraph].ListAttributes.MarkerLocation;
            area.OnMouseDown(new MouseEventOptions(MouseButtons.Left, 1, area.BoundingBox.X + area.Padding.Left + location.X + 2,
                area.BoundingBox.Y + area.Padding.Top + location.Y + 4, 0));
        }

        [Fact]
        public void KeysTurnParagraphsIntoListsAndBack()
        {
            // An ordered list indents its text, so PlainText shows four spaces and the marker
            // before each line.
            var area = Area("one\ntwo", Ordered);
            Assert.Equal("1. 2.", Markers(area));
            Assert.Equal("    1. one\n    2. two", area.PlainText.Replace("\r", ""));
            area.SelectAll();
            // The unordered chord turns an ordered list into bullets; pressed again on bullets, it
            // removes the list and plain text loses the indent and markers.
            Key(area, Unordered);
            Assert.Equal("● ●", Markers(area));
            Key(area, Unordered);
            Assert.Equal("- -", Markers(area));
            Assert.Equal("one\ntwo", area.PlainText.Replace("\r", ""));
        }

        [Fact]
        public void RemoveListsAttributesMenuItem()
        {
            var area = Area("one\ntwo", Unordered);
            area.SelectAll();
            // Removing list attributes clears the markers and resets the indent to 0; with no list
            // left the item is disabled, and Toggle ordered list makes both paragraphs numbered
            // again.
            ParagraphMenu(area, "Remove lists' attributes").Click(new MenuContext());
            Assert.Equal("- -", Markers(area));
            Assert.Equal(0f, area.Paragraphs[1].Indent);
            Assert.False(ParagraphMenu(area, "Remove lists' attributes").Enabled);
            ParagraphMenu(area, "Toggle ordered list").Click(new MenuContext());
            Assert.Equal("1. 2.", Markers(area));
        }

        [Fact]
        public void IndentMakesNestedLevelsNumberedAgainWithFullCount()
        {
            var area = Area("a\nb\nc\nd", Ordered);
            // The dialog edits a clone of the first predefined ordered style; Apply sets Full
            // counting, so nested items show their parents' numbers.
            var form = new FormList(area, WriterEnvironment.OrderedListStyles[0].Clone());
            form.CountBox.SelectedItem = OrderedListCountType.Full;
            form.Apply();
            area.Select(area.Paragraphs[1].FirstGlyph, area.Paragraphs[2].FirstGlyph);
            // b and c indented under a become 1.1. and 1.2., and d continues the top level as 2.;
            // both nested items share one style context object.
            Key(area, Deeper);
            Assert.Equal("1. 1.1. 1.2. 2.", Markers(area));
            Assert.True(area.Paragraphs[1].Indent > area.Paragraphs[0].Indent);
            Assert.Same(area.Paragraphs[1].ListAttributes.Style.Context, area.Paragraphs[2].ListAttributes.Style.Context);
            // Moving c back up makes it 2. and renumbers d to 3.; moving a higher still takes it
            // out of the list with indent 0, while b keeps 1.1.
            Key(area, Higher, 2);
            Assert.Equal("1. 1.1. 2. 3.", Markers(area));
            Key(area, Higher, 0);
            Assert.Equal("- 1.1. 2. 3.", Markers(area));
            Assert.Equal(0f, area.Paragraphs[0].Indent);
        }

        [Fact]
        public void EnterOnAnEmptyItemEndsTheList()
        {
            var area = Area("a", Unordered);
            area.Select(1, 1);
            // Enter at the end of "a" adds an empty bullet item.
            area.OnCommandSend("ENTER");
            Assert.Equal("● ●", Markers(area));
            // Enter on that empty item ends the list, so the paragraph has no marker and b typed
            // there is plain text.
            area.OnCommandSend("ENTER");
            Assert.Equal("● -", Markers(area));
            area.OnCommandSend("b");
            Assert.Equal("    ● a\nb", area.PlainText.Replace("\r", ""));

            // Enter at the end, reached after a select all, makes a paragraph like the last one.
            foreach (string command in new[] { "SELECTALL", "END", "ENTER" })
                area.OnCommandSend(command);
            Assert.Equal("● - -", Markers(area));
        }

        [Fact]
        public void ListDialogSetsTypeAffixesAndMarkerFont()
        {
            var area = Area("a\nb", Ordered);
            // Ctrl+Alt+M activates the whole list branch before the dialog, which gets a clone of
            // the first paragraph's style context.
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.Alt | InputKeys.M));
            var form = new FormList(area, ((OrderedListStyle)area.Paragraphs[0].ListAttributes.Style.Context).Clone());
            form.TypeBox.SelectedItem = OrderedListStyleType.UpperRoman;
            form.PrefixBox.Text = "(";
            form.SuffixBox.Text = ")";
            form.BoldBox.Checked = true;
            form.SizeBox.Value = 14;
            form.Apply();
            // Upper Roman with the prefix ( and suffix ) gives (I) and (II), and bold and size 14
            // land on the marker's own font.
            Assert.Equal("(I) (II)", Markers(area));
            var marker = area.Paragraphs[1].ListAttributes.Marker;
            Assert.True(marker.Fonts[marker.Glyphs[0].FontIndex].Bold);
            Assert.Equal(14f, marker.Fonts[marker.Glyphs[0].FontIndex].SizeInPoints);
            string html = area.ToHTML(false);
            // ToHTML(false) writes the prefix and suffix as custom CSS properties next to
            // list-style-type.
            Assert.Contains("list-style-type: upper-roman; --marker-prefix: '('; --marker-suffix: ')'", html);

            // A new unordered style of the symbol type replaces the ordered numbering on both
            // items.
            var unordered = new FormList(area, new UnorderedListStyle());
            unordered.TypeBox.SelectedItem = UnorderedListStyleType.Symbol;
            unordered.SymbolBox.Text = "»";
            unordered.Apply();
            Assert.Equal("» »", Markers(area));
        }

        [Fact]
        public void IndexDialogRestartsNumberingAtTheChosenIndex()
        {
            var area = Area("a\nb\nc", Ordered);
            area.Select(area.Paragraphs[1].FirstGlyph, area.Paragraphs[1].FirstGlyph);
            Assert.Equal("List item index", ParagraphMenu(area, "List item index").Text);
            var form = new FormListIndex(area, area.Paragraphs[1].ListAttributes, false);
            // Restart starts unchecked on a middle item, which keeps StartBox disabled until
            // RestartBox is checked.
            Assert.False(form.StartBox.Enabled);
            form.RestartBox.Checked = true;
            form.StartBox.Value = 7;
            form.Apply();
            // Restarting b at 7 renumbers the items after it too, so c becomes 8.; the restart is
            // stored as a value attribute on b's li.
            Assert.Equal("1. 7. 8.", Markers(area));
            Assert.Contains("<li value=\"7\">b", area.ToHTML(false));

            // A first marker click selects the branch, and with it the same menu entry reads List
            // start index.
            ClickMarker(area, 2);
            Assert.Equal("List start index", ParagraphMenu(area, "List start index").Text);
        }

        [Fact]
        public void MarkerClicksSelectBranchOrMarkerForFontChanges()
        {
            var area = Area("a\nb\nc", Ordered);
            // A first click on a marker selects the whole branch, so Ctrl+B bolds every marker.
            ClickMarker(area, 1);
            Assert.True(area.IsListBranchActive);
            Key(area, InputKeys.Control | InputKeys.B);
            Assert.All(area.Paragraphs, p => Assert.True(p.ListAttributes.Marker.Fonts[p.ListAttributes.Marker.Glyphs[0].FontIndex].Bold));

            // A second click on the same marker selects that marker alone, so Ctrl+] grows only
            // b's marker from 10 to 11 points, which is stored per item as data-marker-style.
            ClickMarker(area, 1);
            Assert.False(area.IsListBranchActive);
            Key(area, InputKeys.Control | InputKeys.OemCloseBrackets);
            Assert.Equal(new[] { 10f, 11f, 10f }, area.Paragraphs.Select(p => p.ListAttributes.Style.MarkerFontStyle.FontSize));
            Assert.Contains("<li data-marker-style=\"font-size: 11pt\">b", area.ToHTML(false));

            // Ctrl+Alt+M selects the branch again from the single-marker state.
            Key(area, InputKeys.Control | InputKeys.Alt | InputKeys.M);
            Assert.True(area.IsListBranchActive);
        }

        [Fact]
        public void CopyFormatCopiesOneListsMarkerStyleOntoAnother()
        {
            var area = Area("a\nb\nx\nc\nd", Ordered);
            // Paragraph x is moved out of the list, splitting it into a, b and c, d, each numbered
            // from 1.
            Key(area, InputKeys.Alt | InputKeys.Shift | InputKeys.Left, 2);
            ClickMarker(area, 0);
            Key(area, InputKeys.Control | InputKeys.B);
            // After the first list's markers are bolded through a branch click, Ctrl+Shift+C
            // copies that format, and the click on c's marker applies it to the second list, which
            // keeps its own numbering but gains bold.
            Key(area, InputKeys.Control | InputKeys.Shift | InputKeys.C);
            System.Threading.Thread.Sleep(400);
            ClickMarker(area, 3);
            Assert.Equal("1. 2. - 1. 2.", Markers(area));
            Assert.True(area.Paragraphs[4].ListAttributes.Style.MarkerFontStyle.FontStyle.HasFlag(Features.Bold));
        }

        [Fact]
        public void NestedListsSurviveToHtmlThenSetWriterData()
        {
            var area = Area("a\nb\nc\nd\ne", Ordered);
            // b goes to level 2 and c, indented twice, to level 3; clicking b's marker selects its
            // branch, so the unordered chord turns b and c into bullets, and d and e continue the
            // top-level count as 2. and 3.
            Key(area, Deeper, 1);
            Key(area, Deeper, 2);
            Key(area, Deeper, 2);
            ClickMarker(area, 1);
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.Shift | InputKeys.L));
            string html = area.ToHTML(false);
            var copy = new WriterArea(new SessionProfile());
            copy.SetWriterData(html);
            Assert.Equal("1. ● ● 2. 3.", Markers(copy));
            Assert.Equal(new[] { 1, 2, 3, 1, 1 }, copy.Paragraphs.Select(p => p.ListAttributes.Level));
            // The reloaded area must serialize to exactly the original HTML, nesting and levels
            // included.
            Assert.Equal(html, copy.ToHTML(false));
        }

        [Fact]
        public void NeighbouringListsOfTwoKindsOrStylesAreStoredAsTwoLists()
        {
            var typed = new WriterArea(new SessionProfile()) { Focused = true };
            typed.OnCommandSend("a");
            // Typing builds an ordered list a, b; the second Enter ends it, c becomes a bullet
            // through the unordered chord, and Enter carries the bullet on to d.
            Key(typed, Ordered);
            foreach (string command in new[] { "ENTER", "b", "ENTER", "ENTER", "c" })
                typed.OnCommandSend(command);
            Key(typed, Unordered);
            typed.OnCommandSend("ENTER");
            typed.OnCommandSend("d");

            var custom = new WriterArea(new SessionProfile());
            // Item-level styles override their list: beta gets the suffix ], d gets three digits,
            // and bullet two the + symbol.
            custom.SetWriterData("<span style=\"font-family: 'Arial'; font-size: 10pt\"><ol style=\"list-style-type: upper-latin; --marker-prefix: '('; --marker-suffix: ')'\"><li>alpha</li><li style=\"--marker-suffix: ']'\">beta</li></ol>" +
                "<ol style=\"list-style-type: decimal-leading-zero; --list-digits: 2\"><li>c</li><li style=\"list-style-type: decimal-leading-zero; --list-digits: 3\">d</li></ol>" +
                "<ul style=\"list-style-type: symbol;--marker-symbol: '*'\"><li>bullet one</li><li style=\"list-style-type: symbol; --marker-symbol: '+'\">bullet two</li></ul><div>x</div></span>");
            // The list dialog on the paragraph after the lists makes a list of its own.
            custom.Select(custom.Paragraphs[6].FirstGlyph, custom.Paragraphs[6].FirstGlyph);
            var dialog = new FormList(custom, new OrderedListStyle());
            dialog.TypeBox.SelectedItem = OrderedListStyleType.LowerRoman;
            dialog.Apply();

            var copy = new WriterArea(new SessionProfile());
            // The copy area is reused; SetWriterData replaces its contents for each case, and the
            // markers and serialization must come back unchanged, so neighbouring lists of
            // different kinds or styles stay separate.
            foreach (var (area, shown) in new[] { (typed, "1. 2. ● ●"), (custom, "(A) (B] 03. 004. * + vii.") })
            {
                Assert.Equal(shown, Markers(area));
                copy.SetWriterData(area.GetSerialization());
                Assert.Equal(shown, Markers(copy));
                Assert.Equal(area.GetSerialization(), copy.GetSerialization());
            }
        }

        [Fact]
        public void NumberingRestartsAfterAParagraphThatInterruptsTheList()
        {
            var area = Area("a\nb\nx\nc", Ordered);
            // Moving x out of the list restarts c at 1.; turning x back into an ordered item joins
            // all four into one list numbered 1. to 4.
            Key(area, Higher, 2);
            Assert.Equal("1. 2. - 1.", Markers(area));
            area.Select(area.Paragraphs[2].FirstGlyph, area.Paragraphs[2].FirstGlyph);
            Key(area, Ordered);
            Assert.Equal("1. 2. 3. 4.", Markers(area));
        }

        [Theory]
        [InlineData(OrderedListCountType.Single, "1.")]
        [InlineData(OrderedListCountType.Full, "1.1.1.")]
        [InlineData(OrderedListCountType.HideEmptyLevels, "1.1.")]
        public void CountTypeNumbersTheLevelsAbove(OrderedListCountType count, string marker)
        {
            var area = Area("a\nb", Ordered);
            var form = new FormList(area, new OrderedListStyle());
            form.CountBox.SelectedItem = count;
            form.Apply();
            // Two Deeper presses put b at level 3 directly under a, with no item at level 2:
            // Single shows only b's own number, Full all three levels, and HideEmptyLevels gives
            // 1.1.
            Key(area, Deeper, 1);
            Key(area, Deeper, 1);
            Assert.Equal(3, area.Paragraphs[1].ListAttributes.Level);
            Assert.Equal(marker, area.Paragraphs[1].ListAttributes.Marker.PlainText);
        }

        [Fact]
        public void SetContextKeepsWhatTheStyleSetItself()
        {
            var list = new OrderedListStyle();
            var item = new OrderedListStyle { Suffix = ")" };
            // SetContext copies the context's values over the item, including the ) suffix set
            // before the first call, which becomes the default ".".
            item.SetContext(list);
            Assert.Equal(".", item.Suffix);
            item.Suffix = ")";
            item.MarkerFontStyle.FontSize = 12f;
            var other = new OrderedListStyle { Type = OrderedListStyleType.LowerRoman, Suffix = "-", TextMargin = 9f };
            other.MarkerFontStyle.FontFamily = "Courier New";
            // Values the item sets after a SetContext survive the next one: the ) suffix stays,
            // and the marker font keeps its family even though only its size was set. Type and
            // TextMargin still come from other, and Context refers to other itself.
            item.SetContext(other);
            Assert.Equal(OrderedListStyleType.LowerRoman, item.Type);
            Assert.Equal(")", item.Suffix);
            Assert.Equal(9f, item.TextMargin);
            Assert.Equal("Arial", item.MarkerFontStyle.FontFamily);
            Assert.Same(other, item.Context);
        }
    }
}
