/*
 * Checks the calls a host makes on WriterArea besides editing, mostly against one sample document
 * with bold, coloured, subscript and linked runs in two paragraphs. Area loads writer data into a
 * fresh area. OnSta runs clipboard and window work on an STA thread and rethrows any failure on
 * the test's own thread. SavedDefaultStyleOpensNewAreas changes WriterEnvironment globals and
 * resets them in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;
using Xunit;

namespace WriterManager.Tests
{
    /// <summary>
    /// The public calls a host makes besides editing: storage, export, clipboard, layout, child
    /// regions and settings.
    /// </summary>
    public class StorageTests
    {
        const string Document = "<span style=\"font-family: 'Arial'; font-size: 10pt\"><div style=\"text-align: center\">A <strong>bold</strong> <span style=\"color: #FF0000\">red</span> H<sub>2</sub>O <a href=\"http://x.org\">link</a></div><div>Two</div></span>";

        static WriterArea Area(string writerData = Document)
        {
            var area = new WriterArea(new SessionProfile());
            area.SetWriterData(writerData);
            return area;
        }

        /// <summary>
        /// Runs a clipboard or message box action on a thread of its own, as WinForms wants.
        /// </summary>
        static void OnSta(Action action)
        {
            Exception error = null;
            // The exception is caught on the worker thread and kept, because an unhandled
            // exception on a thread of its own would end the process instead of failing the test.
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // After 30 seconds the assert fails, so a hung clipboard or window call does not block
            // the run.
            Assert.True(thread.Join(30000));
            if (error != null) throw new Exception("On the STA thread", error);
        }

        /// <summary>
        /// An empty RegionBase subclass is enough to act as the parent that holds child regions.
        /// </summary>
        class Host : RegionBase { }

        [Fact]
        public void XmcdHasRunsLinksAndBreaks()
        {
            string xmcd = Area().ToXMCD("Body");
            Assert.StartsWith("<p style=\"Body\"", xmcd);
            // In XMCD each space becomes <sp/>, colours are written in lower case, and the second
            // paragraph follows a <br/>.
            Assert.Contains("A<sp/><b>bold</b><sp/><c val=\"#ff0000\">red</c><sp/>H<sub>2</sub>O<sp/><link href=\"http://x.org\" title=\"http://x.org\" popup=\"false\">link</link><br/>Two</p>", xmcd);
        }

        [Fact]
        public void SerializationCacheFollowsEveryChange()
        {
            var area = Area();
            // With the cache on, the serialization still has to equal a fresh ToHTML after SetText
            // and a typed character, so each change has to update the cache.
            area.SerializationContext.CacheEnabled = true;
            area.SetText("abc");
            area.OnCommandSend("x");
            Assert.Equal(area.ToHTML(false), area.GetSerialization());
            Assert.Contains(">abcx<", area.GetSerialization());
        }

        [Fact]
        public void MultilineSerializationPutsEachParagraphOnAnIndentedLine()
        {
            var area = Area();
            area.SerializationContext.Multiline = true;
            area.SerializationContext.IndentOffset = 4;
            area.SerializationContext.IndentSpaces = 2;
            // The output splits into four lines. Both divs are indented 6 spaces, the offset of 4
            // plus one 2-space level, and the closing span sits at 4; loading the output again
            // gives the same text.
            string[] lines = area.GetSerialization().Split('\n');
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("      <div style=\"text-align: center\">", lines[1]);
            Assert.StartsWith("      <div>Two", lines[2]);
            Assert.Equal("    </span>", lines[3]);
            Assert.Equal("A bold red H2O link\nTwo", Area(area.GetSerialization()).PlainText);
        }

        [Fact]
        public void StoredTextComesBackWithItsFormatting()
        {
            var area = Area();
            var copy = area.Clone();
            Assert.Equal(area.ToHTML(false), copy.ToHTML(false));
            Assert.Equal("A bold red H2O link\nTwo", copy.PlainText);

            var plain = new WriterArea(new SessionProfile());
            var style = new Style("Big", "big") { FontSize = 20f, HorizontalAlignment = Features.RightAlignment };
            plain.SetText("one", style);
            plain.InsertText("two ");
            // InsertText adds after the "one" that SetText put in, which gives "onetwo ".
            Assert.Equal("onetwo ", plain.PlainText);
            Assert.Contains("font-size: 20pt", plain.ToHTML(false));
            Assert.Contains("text-align: right", plain.ToHTML(false));

            // An anchor without an address, and a control character and a nested list's line
            // break, each under a font that only the stored styles name.
            var mixed = Area("<span style=\"font-family: 'Arial'; font-size: 10pt\"><div style=\"font-size: 12pt\"><strong>b<a name=\"n\">x</a>y</strong>" +
                "<span style=\"font-family: 'Courier New'\">c<span class=\"control-character\">&#x0007;</span></span></div>" +
                "<ul><li style=\"font-family: 'Times New Roman'\"><strong>one</strong> two<ul><li>three</li></ul></li></ul></span>");
            // Fonts of "bxy", "c" and the control character, the paragraph end, "one", " two" and
            // the line break before the nested list.
            Assert.Equal("1 1 1 2 2 3 4 4 4 5 5 5 5 5", string.Join(" ", mixed.Glyphs.Take(14).Select(g => g.FontIndex)));
            // Index 1, index 2 and index 5 are the fonts named by the outer span, the Courier New
            // span and the list item.
            Assert.Equal(new[] { "Arial", "Courier New", "Times New Roman" }, new[] { 1, 2, 5 }.Select(i => mixed.Fonts[i].FamilyName));
        }

        [Fact]
        public void CopyPutsTextWriterDataAndHtmlWithByteOffsets()
        {
            OnSta(() =>
            {
                var area = Area();
                // Indices 2 to 6 cover "bold" in "A bold ...".
                area.Select(2, 6);
                Assert.True(area.Copy(new StartTests.FormsClipboard()));
                Assert.Equal("bold", Clipboard.GetText());
                string writerData = (string)Clipboard.GetData("SMath.WriterData");
                Assert.Contains("<strong>bold</strong>", writerData);

                object html = Clipboard.GetData(DataFormats.Html);
                byte[] bytes = html is MemoryStream ? ((MemoryStream)html).ToArray() : Encoding.UTF8.GetBytes((string)html);
                // The HTML clipboard data starts with a header of name:value lines whose offsets
                // count UTF-8 bytes. The fragment is therefore cut out of the byte array, not the
                // string, and EndHTML has to equal the total byte length.
                string header = Encoding.UTF8.GetString(bytes, 0, 200);
                Func<string, int> offset = name => int.Parse(header.Split('\n').First(l => l.StartsWith(name)).Split(':')[1]);
                Assert.Equal(writerData, Encoding.UTF8.GetString(bytes, offset("StartFragment"), offset("EndFragment") - offset("StartFragment")));
                Assert.Equal(bytes.Length, offset("EndHTML"));

                var target = Area("");
                Assert.True(target.Paste(new StartTests.FormsClipboard()));
                Assert.Contains("<strong>bold</strong>", target.ToHTML(false));
                // With Bold disabled, a paste keeps the text but drops the strong markup.
                target.DisabledStyles = Features.Bold;
                target.SetText("");
                Assert.True(target.Paste(new StartTests.FormsClipboard()));
                Assert.Equal("bold", target.PlainText);
                Assert.DoesNotContain("strong", target.ToHTML(false));

                target.Focused = true;
                MenuButton special = target.GetContextMenuItems(new MenuContext()).Single(b => b.Text == "Paste Special...");
                special.Children.Single(b => b.Text == "Formatted text").Click(new MenuContext());
                special.Children.Single(b => b.Text == "Plain text").Click(new MenuContext());
                // The formatted paste adds a bold "bold" and the plain paste adds an unformatted
                // one after it, giving three words in a row.
                Assert.Equal("boldboldbold", target.PlainText);
                Assert.Contains(">bold<strong>bold", target.ToHTML(false));
            });
        }

        [Fact]
        public void ReadOnlyAndSingleLineAreasKeepTheirRules()
        {
            OnSta(() =>
            {
                Clipboard.SetText("pasted");
                var area = Area("");
                area.ReadOnly = true;
                // A read-only area refuses the paste and ignores typed text.
                Assert.False(area.Paste(new StartTests.FormsClipboard()));
                area.OnCommandSend("x");
                Assert.Equal("", area.PlainText);
            });
            var single = new WriterArea(new SessionProfile()) { Multiline = false };
            single.SetText("one\ntwo");
            // A single-line area keeps only the text before the first newline.
            Assert.Equal("one", single.PlainText);
        }

        [Fact]
        public void WrapWidthBreaksLinesAndReportsThem()
        {
            var area = Area("");
            area.SetText("many words that will not fit on a narrow line");
            Assert.Empty(area.GetLineBreaks());
            area.WrapWidth = 60;
            // Refresh(true) lays the text out again at the new wrap width. Without a wrap width
            // there are no breaks.
            area.Refresh(true);
            Assert.True(area.LinesCount > 3);
            // Each line except the last ends in one reported break.
            Assert.Equal(area.LinesCount - 1, area.GetLineBreaks().Count);
            Assert.All(area.Lines, line => Assert.True(line.Width <= 60));
        }

        [Fact]
        public void RotationAndDockPointMoveTheBoundingBox()
        {
            var area = Area();
            Size size = area.Size;
            // -270 comes out as 90, and a quarter turn swaps the width and the height.
            area.SetRotation(-270);
            Assert.Equal(90, area.RotationAngle);
            Assert.Equal(new Size(size.Height, size.Width), area.Size);
            area.SetLocation(new Point(100, 100), DockPoint.CenterBoundingBox);
            // The center dock point puts the box's middle at (100, 100), using the rotated size.
            // Example: a 100×40 area turns to 40×100, so X is 100 - 20 = 80.
            Assert.Equal(new PointF(100 - size.Height / 2f, 100 - size.Width / 2f), area.BoundingBox.Location);
        }

        [Fact]
        public void OuterClicksOnlyDropFocusWhenDisabled()
        {
            var area = Area();
            area.DisableOuterClicks = true;
            area.Focused = true;
            // A press far outside the area drops the focus.
            area.OnMouseDown(new MouseEventOptions(MouseButtons.Left, 1, 5000, 5000, 0));
            Assert.False(area.Focused);
        }

        [Fact]
        public void ChildRegionsResolveThroughTheHost()
        {
            var host = new Host();
            var child = new MathRegion(new SessionProfile());
            host.Children.Add("\\\\[REGION[5]]\\", child);
            var area = new WriterArea(new SessionProfile()) { Parent = host };
            area.SetWriterData("<span style=\"font-family: 'Arial'\"><div>a<child-region data-id=\"5\" /><child-region data-id=\"6\" />b</div></span>");

            // The host's Children has an entry for id 5 only. That glyph takes the child's width,
            // and the child sits 1 pixel to the right of it.
            Assert.Equal(child.Size.Width, area.Glyphs[1].Width);
            Assert.Equal(area.Glyphs[1].X + 1, child.Location.X);
            // Id 6 has no entry and gets a glyph 9 wide.
            Assert.Equal(9, area.Glyphs[2].Width);
            Assert.Equal("5", ((Glyphs.ChildRegionGlyph)area.Glyphs[1].Clone()).ChildID);
            // Both child references survive in the HTML, the one with no entry as well.
            Assert.Contains("<child-region data-id=\"5\" /><child-region data-id=\"6\" />", area.ToHTML(false));
            // Each child glyph appears in the text as U+FFFC.
            Assert.Equal("a\uFFFC\uFFFCb", area.GlyphsToString());

            child.Terms = TermsConverter.ToTerms("a+b+c+d+e");
            child.PrePainter();
            // After the child's terms change and PrePainter runs, UpdateChildrenRegions resizes
            // the glyph to the child's new width.
            area.UpdateChildrenRegions();
            Assert.Equal(child.Size.Width, area.Glyphs[1].Width);
        }

        [Fact]
        public void SavedDefaultStyleOpensNewAreas()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var saved = WriterEnvironment.ParagraphStyles[0];
            WriterEnvironment.SettingsDirectory = folder;
            WriterEnvironment.SettingsFile = Path.Combine(folder, "settings.xml");
            try
            {
                var area = Area("");
                area.Style = new Style("Normal", "normal") { FontFamily = "Courier New", FontSize = 14f };
                area.SettingsSave();
                // The in-memory default is put back before Init, so Courier New can only come from
                // the saved settings file.
                WriterEnvironment.ParagraphStyles[0] = saved;
                WriterEnvironment.Init();
                Assert.Equal("Courier New", new WriterArea(new SessionProfile()).Fonts[0].FamilyName);
            }
            finally
            {
                WriterEnvironment.ParagraphStyles[0] = saved;
                // The globals are reset to empty strings whether the test passes or fails.
                WriterEnvironment.SettingsDirectory = WriterEnvironment.SettingsFile = string.Empty;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PerformanceTestLoadsItsSampleAndReports()
        {
            bool reported = false;
            OnSta(() =>
            {
                // A WinForms Timer ticks only while this thread processes messages, which it does
                // while the report window is open. The tick closes that window, so
                // TestSerialization can get on to timer.Stop.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Only a window of this thread is the report; other tests' windows live elsewhere.
                    foreach (Form form in Application.OpenForms)
                        if (!form.InvokeRequired) { reported = true; form.Close(); break; }
                };
                timer.Start();
                TestPerformances.TestSerialization(new SessionProfile());
                timer.Stop();
            });
            Assert.True(reported);
        }
    }
}
