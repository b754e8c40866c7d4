/*
 * Drives WriterRegion on a 200×40 bitmap and lays the text out with a paint before any mouse
 * input. Region builds a focused region with text and paints it once. At turns a glyph index into
 * a press point, and Drag paints, stops the DoubleClick timer and sends a press, a move and a
 * release. Clipboard calls go through FormsClipboard, which passes each format straight to the
 * WinForms clipboard.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SMath.Drawing;
using SMath.Manager;
using Xunit;

namespace WriterManager.Tests
{
    /// <summary>
    /// Drives a WriterRegion the way the host does: paint, keys and command tokens, mouse,
    /// context menu, clipboard and history.
    /// </summary>
    public class StartTests
    {
        /// <summary>The host's clipboard manager over the WinForms clipboard.</summary>
        internal class FormsClipboard : IClipboardManager
        {
            public bool Contains(string format) => Clipboard.ContainsData(format);
            public object GetData(string format) => Clipboard.GetData(format);
        }

        private static WriterRegion Region(string text)
        {
            var region = new WriterRegion(new SessionProfile()) { Focused = true };
            region.Area.SetText(text);
            // The bitmap is disposed at once, because the paint is done only for its effect on the
            // region's layout.
            Paint(region).Dispose();
            return region;
        }

        private static Bitmap Paint(WriterRegion region)
        {
            var bitmap = new Bitmap(200, 40);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // The white background means the brightness count sees only pixels that were
                // drawn.
                g.Clear(Color.White);
                region.OnPaint(new PaintEventOptions(new GraphicsWrapper(g), new RectangleF(0, 0, 200, 40)));
            }
            return bitmap;
        }

        /// <summary>A mouse event on the left edge of a glyph, in the region's coordinates.</summary>
        private static MouseEventOptions At(WriterRegion region, int glyph)
        {
            WriterArea area = region.Area;
            // X is the glyph's left edge plus padding, and Y goes 4 pixels below the glyph's top,
            // so the point falls inside the line.
            return new MouseEventOptions(MouseButtons.Left, 1, area.Glyphs[glyph].X + area.Padding.Left, area.Glyphs[glyph].Y + area.Padding.Top + 4, 0);
        }

        /// <summary>Press, move and release, painted first as the host paints after every change.</summary>
        private static void Drag(WriterRegion region, int from, int to)
        {
            Paint(region).Dispose();
            // DoubleClick is stopped before the press, so the press does not pair with an earlier
            // click in the same test.
            region.Area.DoubleClick.Stop();
            region.OnMouseDown(At(region, from));
            region.OnMouseMove(At(region, to));
            region.OnMouseUp(At(region, to));
        }

        [Fact]
        public void PaintLeavesTextPixels()
        {
            var region = new WriterRegion(new SessionProfile());
            // Dark counts pixels with brightness below 0.5, walking the bitmap row by row with i %
            // Width as x and i / Width as y.
            int Dark(Bitmap b) => Enumerable.Range(0, b.Width * b.Height).Count(i => b.GetPixel(i % b.Width, i / b.Width).GetBrightness() < 0.5f);
            using (Bitmap empty = Paint(region))
                Assert.Equal(0, Dark(empty));
            region.SetWriterData("<span><div>Hello</div></span>");
            // Loading writer data resizes the region to fit its text.
            Assert.True(region.Size.Width > 20);
            using (Bitmap text = Paint(region))
                Assert.True(Dark(text) > 20);
        }

        [Fact]
        public void KeysAndTokensEditAndFormat()
        {
            var region = Region(string.Empty);
            // "\b" deletes "c" and SLEFT extends a selection over "b", so Ctrl+B bolds only "b".
            foreach (string token in new[] { "a", "b", "c", "\b", "SLEFT" })
                region.OnCommandSend(token);
            region.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.B));
            Assert.Contains("a<strong>b</strong>", region.GetSerialization());
        }

        [Fact]
        public void ClickPlacesCaretAndDragSelects()
        {
            var region = Region("hello world");
            // A press and release at the left edge of glyph 6 put the caret before "w".
            region.OnMouseDown(At(region, 6));
            region.OnMouseUp(At(region, 6));
            Assert.Equal(6, region.Area.Caret.Index);
            Drag(region, 0, 5);
            Assert.Equal(new[] { 0, 5 }, new[] { region.Area.SelectionStart, region.Area.SelectionEnd });
            Assert.Equal(SMath.Controls.RegionSelectionStatus.Full, region.GetSelectionStatus());
        }

        [Fact]
        public void DraggingSelectedTextMovesIt()
        {
            var region = Region("hello world");
            region.Area.Select(0, 5);
            // The drag starts inside the selected "hello" and ends at the text's end, so "hello"
            // moves there: " world" plus "hello". The selection follows the moved text to 6..11.
            Drag(region, 2, 11);
            Assert.Equal(" worldhello", region.Area.PlainText);
            Assert.Equal(new[] { 6, 11 }, new[] { region.Area.SelectionStart, region.Area.SelectionEnd });
        }

        [Fact]
        public void ReleasingInsideTheSelectionOnlyPlacesTheCaret()
        {
            var region = Region("hello world");
            region.Area.Select(0, 5);
            // Releasing inside the selection moves nothing, and the click drops the selection,
            // leaving the caret at 3.
            Drag(region, 2, 3);
            Assert.Equal("hello world", region.Area.PlainText);
            Assert.Equal(0, region.Area.SelectionLength);
            Assert.Equal(3, region.Area.Caret.Index);
        }

        [Fact]
        public void CopiedFormatGoesToTheMouseSelection()
        {
            var region = Region("hello world");
            region.Area.Select(0, 5);
            region.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.B));
            // Copy format takes the bold from "hello", the next drag applies it to "world", and
            // the copy-format mode then turns off.
            region.OnKeyDown(new KeyEventOptions(KeyboardCommands.CopyFormat.InputKeys));
            Drag(region, 6, 11);
            Assert.Contains("<strong>hello</strong> <strong>world</strong>", region.GetSerialization());
            Assert.False(region.Area.CopyFormat);
        }

        [Fact]
        public void HoverTracksTheLinkUnderThePointer()
        {
            var region = Region(string.Empty);
            region.SetWriterData("<span><div>go <a href=\"http://example.org\">there</a> now</div></span>");
            Paint(region).Dispose();
            // Glyph 4 lies inside "there", so HoverLink gives that link's index, 0. Over glyph 1
            // it gives -1 while HoverGlyph still follows the pointer.
            region.OnMouseMove(At(region, 4));
            Assert.Equal(0, region.Area.HoverLink);
            region.OnMouseMove(At(region, 1));
            Assert.Equal(-1, region.Area.HoverLink);
            Assert.Equal(1, region.Area.HoverGlyph);
        }

        [Fact]
        public void ContextMenuItemRunsItsAction()
        {
            var region = Region("hello world");
            region.Area.Select(6, 11);
            var character = region.GetContextMenuItems(new MenuContext()).Single(b => b.Text == "Character");
            character.Children.Single(b => b.Text == "Italic").Click(new MenuContext());
            Assert.Contains("hello <em>world</em>", region.GetSerialization());
        }

        [Fact]
        public void CopyThenPasteThroughTheClipboard()
        {
            var region = Region("hello world");
            region.Area.Select(0, 5);
            Assert.True(region.Copy(new FormsClipboard()));
            // RIGHT collapses the selection to its end at 5. The typed space and the pasted
            // "hello" then give "hello hello world".
            region.OnCommandSend("RIGHT");
            region.OnCommandSend(" ");
            Assert.True(region.Paste(new FormsClipboard()));
            Assert.Equal("hello hello world", region.Area.PlainText);
        }

        [Fact]
        public void HistoryStepRestoresTextAndSelection()
        {
            var region = Region("hello world");
            region.Area.Select(6, 11);
            // The step captures both the text and the selection, and typing "x" replaces the
            // selected "world".
            var step = region.GetHistoryStep();
            region.OnCommandSend("x");
            Assert.Equal("hello x", region.Area.PlainText);
            step.Restore();
            Assert.Equal("hello world", region.Area.PlainText);
            Assert.Equal(new[] { 6, 11 }, new[] { region.Area.SelectionStart, region.Area.SelectionEnd });
        }
    }
}
