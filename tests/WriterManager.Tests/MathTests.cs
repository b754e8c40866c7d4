/*
 * Checks inline formulas in a WriterArea by driving it with keys, clicks and menu items. It covers
 * opening and leaving a formula, entering it with two clicks, formatting it, copying it, exporting
 * it to HTML and restoring it from serialized data. Type, AreaWithFormula and Click build the
 * state each test starts from, and Click paints before every press so that glyph positions are set
 * when they are read. The last two tests call the MathML converter directly, on postfix term lists
 * taken from TermsConverter or built by hand.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;
using WriterManager.Glyphs;
using Xunit;
using MathML = WriterManager.Tools.MathML;

namespace WriterManager.Tests
{
    public class MathTests
    {
        /// <summary>
        /// One key combination does both jobs: the tests press it once to open a formula at the
        /// caret and once more to leave the active one.
        /// </summary>
        const InputKeys MathKey = InputKeys.Control | InputKeys.Shift | InputKeys.M;

        static void Type(WriterArea area, string text)
        {
            // Each character goes in as its own command token, so "x^2" arrives as three separate
            // inputs, the same path that typing takes.
            foreach (char c in text) area.OnCommandSend(c.ToString());
        }

        /// <summary>
        /// The cast means an index that holds a text glyph throws InvalidCastException instead of
        /// giving null.
        /// </summary>
        static MathRegion Region(WriterArea area, int index) => ((MathGlyph)area.Glyphs[index]).MathRegion;

        /// <summary>An area holding "ab", the formula at index 2 and "c", the formula left.</summary>
        static WriterArea AreaWithFormula(string formula)
        {
            var area = new WriterArea(new SessionProfile()) { Focused = true };
            Type(area, "ab");
            // After "ab" the formula glyph sits at index 2. The second press leaves the formula,
            // so "c" goes into the text as glyph 3 instead of into the formula.
            area.OnKeyDown(new KeyEventOptions(MathKey));
            Type(area, formula);
            area.OnKeyDown(new KeyEventOptions(MathKey));
            Type(area, "c");
            return area;
        }

        /// <summary>A paint, then a mouse press on the middle of the glyph, in the host's coordinates.</summary>
        static void Click(WriterArea area, int index)
        {
            // The paint runs into a throwaway bitmap before glyph X, Y, Width and Height are read,
            // in the same order the host paints before a user can click.
            using (var bitmap = new Bitmap(200, 50))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
                area.OnPaint(new PaintEventOptions(SMath.Drawing.Graphics.Specifics.GraphicsFromNativeCanvas(g), new RectangleF(0, 0, 200, 50)));
            Glyph glyph = area.Glyphs[index];
            // Host coordinates add the bounding box origin, the padding, the margin and the
            // glyph's own offset, then half its size to hit the middle. Example: a glyph at X 20
            // with width 10, in a box at X 0 with no padding or margin, is pressed at X 25.
            area.OnMouseDown(new MouseEventOptions(MouseButtons.Left, 1,
                area.BoundingBox.X + area.Padding.Left + area.Margin.Left + glyph.X + glyph.Width / 2,
                area.BoundingBox.Y + area.Padding.Top + area.Margin.Top + glyph.Y + glyph.Height / 2, 0));
        }

        /// <summary>
        /// Opening at the caret after "ab" makes the new formula the active object at glyph index
        /// 2. It starts at 10 pt and takes every typed character until the same key is pressed
        /// again.
        /// </summary>
        [Fact]
        public void CtrlShiftMOpensAFormulaAtTheCaretThatTakesTheKeysAndTheSameKeyLeavesIt()
        {
            var area = new WriterArea(new SessionProfile()) { Focused = true };
            Type(area, "ab");
            area.OnKeyDown(new KeyEventOptions(MathKey));
            Assert.True(area.IsMathFocusedAndActive());
            Assert.Equal(2, area.ObjectActive);
            Assert.Equal(10f, Region(area, 2).Font.Size);
            // These record the empty formula's width and the X of the glyph after it, so the check
            // below can show that the next glyph shifts by exactly the formula's growth.
            int width = area.Glyphs[2].Width, next = area.Glyphs[3].X;

            Type(area, "x^2");
            Assert.Equal("x^2", Region(area, 2).ToString());
            Assert.True(area.Glyphs[2].Width > width);
            // Example: if the empty formula is 8 wide and "x^2" makes it 30, then the glyph after
            // it moves 22 to the right.
            Assert.Equal(next + area.Glyphs[2].Width - width, area.Glyphs[3].X);

            area.OnKeyDown(new KeyEventOptions(MathKey));
            Assert.False(area.IsMathFocusedAndActive());
            Assert.False(Region(area, 2).Focused);
            Type(area, "c");
            // PlainText carries the formula's source text in place, between the surrounding
            // characters.
            Assert.Equal("abx^2c", area.PlainText);
            var glyph = (MathGlyph)area.Glyphs[2];
            // Clone keeps the same MathRegion instance, so a cloned glyph and its source share one
            // formula. Two copies made with the MathGlyph copy constructor compare equal.
            Assert.Same(glyph.MathRegion, ((MathGlyph)glyph.Clone()).MathRegion);
            Assert.True(new MathGlyph(glyph).Equals(new MathGlyph(glyph)));
        }

        /// <summary>
        /// The first Click only selects the formula. A second Click in a row enters it, and from
        /// then on keys and command tokens go to the formula.
        /// </summary>
        [Fact]
        public void DoubleClickEntersAFormulaWhoseKeysGoToIt()
        {
            var area = AreaWithFormula("a");
            Click(area, 2);
            Assert.False(area.IsMathFocusedAndActive());
            Click(area, 2);
            Assert.True(area.IsMathFocusedAndActive());
            MathRegion region = Region(area, 2);
            Assert.True(region.Focused);

            // While the formula is active, Ctrl+G, Ctrl+K and F8 all go to it. After them the
            // token "1" comes out as "α1", spec-chars mode is on and Rename is set.
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.G));
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.K));
            area.OnKeyDown(new KeyEventOptions(InputKeys.F8));
            area.OnCommandSend("1");
            Assert.Equal("α1", region.ToString());
            Assert.True(region.IsSpecCharsMode);
            Assert.True(region.Rename);
            Assert.Equal("abα1c", area.PlainText);

            // A click on the text leaves the formula, with the caret where the click was.
            Click(area, 0);
            Assert.False(area.IsMathFocusedAndActive());
            Assert.False(region.Focused);
            // The press lands on the middle of glyph 0, so the caret may end up on either side of
            // it, at index 0 or 1.
            Assert.True(area.Caret.Index <= 1);
        }

        [Fact]
        public void TheMenuInsertsEntersAndLeavesAFormula()
        {
            var area = new WriterArea(new SessionProfile()) { Focused = true };
            Type(area, "ab");
            // With the caret in the text, the menu offers Insert > Math, which opens a formula
            // just as Ctrl+Shift+M does.
            area.GetContextMenuItems(null).Single(m => m.Text == "Insert").Children.Single(m => m.Text == "Math").Click(null);
            Assert.True(area.IsMathFocusedAndActive());
            Type(area, "1");

            // While a formula is active, the context menu holds only one item, "Back to text".
            MenuButton back = area.GetContextMenuItems(null).Single();
            Assert.Equal("Back to text", back.Text);
            back.Click(null);
            Assert.False(area.IsMathFocusedAndActive());

            // A single click selects the formula, and the menu then holds one item, "Edit math".
            Click(area, 2);
            MenuButton edit = area.GetContextMenuItems(null).Single();
            Assert.Equal("Edit math", edit.Text);
            edit.Click(null);
            Assert.True(area.IsMathFocusedAndActive());
            // Entering the formula again adds no glyph, so the count stays at four.
            Assert.Equal(4, area.Glyphs.Count);
        }

        [Fact]
        public void AFormulaSelectedOnItsOwnTakesSizeBoldAndColour()
        {
            var area = AreaWithFormula("x");
            Click(area, 2);
            // A single Click selects just the formula, so the selection runs from index 2 to index
            // 3.
            Assert.Equal(new[] { 2, 3 }, area.SelectionIndices.Take(2));
            int width = area.Glyphs[2].Width;

            // One press of Ctrl+] grows the formula's font from 10 pt to 11 pt, and Ctrl+B makes
            // it bold.
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.OemCloseBrackets));
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.B));
            area.ChangeColor(Color.Red, false, false);

            MathRegion region = Region(area, 2);
            Assert.Equal(11f, region.Font.Size);
            Assert.Equal(FontfaceStyle.Bold, region.Font.Style);
            Assert.Equal(Color.Red, region.TextColor);
            Assert.True(area.Glyphs[2].Width > width);
            // The text glyphs before the formula stay regular, so the bold applied to the selected
            // formula did not reach them.
            Assert.Equal(FontStyle.Regular, area.Fonts[area.Glyphs[0].FontIndex].BaseFont.Font.Style);
        }

        [Fact]
        public void CopyingASelectedFormulaPutsMathMLAnImageAndTheTextOnTheClipboard()
        {
            var area = AreaWithFormula("x^2");
            Click(area, 2);
            Assert.True(area.Copy(null));
            IDataObject data = Clipboard.GetDataObject();
            Assert.Equal("x^2", data.GetData(DataFormats.UnicodeText));
            // Mono's clipboard tells that an image is there, but gives none back in-process.
            Assert.True(Clipboard.ContainsImage());
            // The MathML format comes back as a stream and is read through to the end as text.
            string mathML = new StreamReader((Stream)data.GetData("MathML")).ReadToEnd();
            Assert.Contains("<msup><mi>x</mi><mn>2</mn></msup>", mathML);

            // The clipboard is cleared first, so the text read after the key press can only have
            // come from Ctrl+Alt+C.
            Clipboard.Clear();
            // Ctrl+Alt+C copies a complete XML MathML document as plain text, with the formula's
            // source written as a comment before the markup.
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.Alt | InputKeys.C));
            string text = Clipboard.GetText();
            Assert.StartsWith("<?xml", text);
            Assert.Contains("<!-- x^2 -->" + Environment.NewLine + "<msup><mi>x</mi><mn>2</mn></msup>" + Environment.NewLine + "</math>", text);
        }

        /// <summary>
        /// There are two cases. "x^2" parses and is exported with a data URI image. "2+" does not
        /// parse, is exported with a temporary file, and after the round trip through serialization
        /// comes back as "#" with an Invalid last term.
        /// </summary>
        [Theory]
        [InlineData("x^2", ImageSharingMode.DataURI, "src=\"data:image/png;base64,", "x^2")]
        [InlineData("2+", ImageSharingMode.TemporaryFile, "src=\"file:///", "#")]
        public void AFormulaSurvivesToHTMLAndSetWriterDataOrComesBackInvalid(string formula, ImageSharingMode mode, string source, string restored)
        {
            var area = AreaWithFormula(formula);
            Click(area, 2);
            area.ChangeColor(Color.Blue, false, false);
            // ClipboardImages is global, so it is saved here and put back in finally even when
            // ToHTML throws.
            ImageSharingMode before = WriterEnvironment.ClipboardImages;
            WriterEnvironment.ClipboardImages = mode;
            string html;
            try { html = area.ToHTML(); }
            finally { WriterEnvironment.ClipboardImages = before; }

            Assert.Contains(source, html);
            // The alt attribute holds the formula's source, and data-style holds its font and the
            // blue colour that was applied.
            Assert.Contains("alt=\"" + formula + "\" data-style=\"font-family: 'Liberation Sans'; font-size: 10pt; color: Blue;", html);
            if (mode == ImageSharingMode.TemporaryFile)
            {
                string file = html.Split(new[] { "file:///" }, 2, StringSplitOptions.None)[1].Split('"')[0];
                Assert.True(File.Exists(file));
                File.Delete(file);
            }

            var copy = new WriterArea(new SessionProfile());
            copy.SetWriterData(area.GetSerialization());
            MathRegion region = Region(copy, 2);
            Assert.Equal("ab" + restored + "c", copy.PlainText);
            Assert.Equal(Color.Blue.ToArgb(), region.TextColor.ToArgb());
            // ErrorTerm is 0, pointing at the first term, for the formula that does not parse, and
            // -1 when the formula has no error.
            Assert.Equal(restored == "#" ? 0 : -1, region.ErrorTerm);
            Assert.Equal(restored == "#" ? TermType.Invalid : TermType.Operator, region.Terms.Last().Type);
        }

        /// <summary>
        /// Each formula goes through the writer's parser into postfix terms, and the exact markup
        /// is compared: sums in mrow, powers in msup, division in mfrac, kept brackets as mo pairs,
        /// a function call, and a quoted string in ms with its "&lt;" escaped.
        /// </summary>
        [Theory]
        [InlineData("1+a", "<mrow><mn>1</mn><mo>+</mo><mi>a</mi></mrow>")]
        [InlineData("x^(n+1)", "<msup><mi>x</mi><mrow><mi>n</mi><mo>+</mo><mn>1</mn></mrow></msup>")]
        [InlineData("(a-b)/2", "<mfrac><mrow><mi>a</mi><mo>-</mo><mi>b</mi></mrow><mn>2</mn></mfrac>")]
        [InlineData("2*((a+b)*c)", "<mrow><mn>2</mn><mo>&#x22C5;</mo><mrow><mo>(</mo><mrow><mrow><mo>(</mo><mrow><mi>a</mi><mo>+</mo><mi>b</mi></mrow><mo>)</mo></mrow><mo>&#x22C5;</mo><mi>c</mi></mrow><mo>)</mo></mrow></mrow>")]
        [InlineData("f(-x,\"a<b\")", "<mrow><mi>f</mi><mo>&#x2061;</mo><mrow><mo>(</mo><mrow><mo>-</mo><mi>x</mi></mrow><mo>,</mo><ms>a&lt;b</ms><mo>)</mo></mrow></mrow>")]
        public void ToMathMLTurnsPostfixTermsIntoPresentationMarkup(string formula, string expected)
        {
            Assert.Equal(expected, MathML.ToMathML(TermsConverter.ToTerms(formula), new SessionProfile()));
        }

        [Fact]
        public void ToMathMLBracketsOperandsThatBindLessTightly()
        {
            // (a+b)*c and a-(b-c) as terms without the writer's brackets, then an unreadable text.
            Term a = new Term("a", TermType.Operand, 0), b = new Term("b", TermType.Operand, 0), c = new Term("c", TermType.Operand, 0);
            Term plus = new Term("+", TermType.Operator, 2), times = new Term("*", TermType.Operator, 2), minus = new Term("-", TermType.Operator, 2);
            // Postfix a b + c *: the sum binds less tightly than the product, so the converter
            // puts brackets around it.
            Assert.Equal("<mrow><mrow><mo>(</mo><mrow><mi>a</mi><mo>+</mo><mi>b</mi></mrow><mo>)</mo></mrow><mo>&#x22C5;</mo><mi>c</mi></mrow>",
                MathML.ToMathML(new[] { a, b, plus, c, times }, new SessionProfile()));
            // Postfix a b c - -: the right operand of the outer minus is itself a minus, so it
            // gets brackets even though both have the same precedence.
            Assert.Equal("<mrow><mi>a</mi><mo>-</mo><mrow><mo>(</mo><mrow><mi>b</mi><mo>-</mo><mi>c</mi></mrow><mo>)</mo></mrow></mrow>",
                MathML.ToMathML(new[] { a, b, c, minus, minus }, new SessionProfile()));
            // A lone Invalid term is written as mtext holding its raw text unchanged.
            Assert.Equal("<mtext>2+</mtext>", MathML.ToMathML(new[] { new Term("2+", TermType.Invalid, 0) }, new SessionProfile()));
        }
    }
}
