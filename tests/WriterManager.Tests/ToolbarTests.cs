/*
 * These tests drive a text area's formatting toolbar only through its public surface. Each test
 * builds a WriterArea, sets text and a selection, and opens the shared toolbar with Open. It then
 * finds controls by text or tool tip with Item, clicks or selects them, and checks the resulting
 * fonts, colours, paragraphs or plain text. The toolbar lives in the static WriterEnvironment, so
 * every area reaches the same window. One test points the settings at a temporary folder and puts
 * the static settings back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SMath.Manager;
using WriterManager.Controls;
using Xunit;

namespace WriterManager.Tests
{
    public class ToolbarTests : IDisposable
    {
        /// <summary>
        /// Closes the toolbar after each test: left to the finalizers when the test domain unloads,
        /// its hosted controls can outlive their fonts and crash the runner.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional covers tests that never open the toolbar, such as the grid
            // test, which builds its own control.
            WriterEnvironment.Toolbar?.Dispose();
        }

        /// <summary>
        /// Sets the text, focuses the area as the host does, selects glyphs start..end and shows
        /// the toolbar with its key.
        /// </summary>
        static ToolStrip Open(WriterArea area, string text, int start, int end)
        {
            area.SetText(text);
            area.Focused = true;
            area.Select(start, end);
            area.OnKeyDown(new KeyEventOptions(InputKeys.Control | InputKeys.Shift | InputKeys.T));
            // The strip is read from the static environment after the key press, so every area
            // gets the same toolbar window rather than one of its own.
            return WriterEnvironment.Toolbar.ToolStrip;
        }

        /// <summary>
        /// The item with this text or tool tip, on the strip or in one of its drop-downs.
        /// </summary>
        static ToolStripItem Item(ToolStrip strip, string text)
        {
            var items = strip.Items.Cast<ToolStripItem>();
            // Only the strip and one level of drop-downs are searched. First throws when nothing
            // matches, so a missing item fails the test at this point.
            return items.Concat(items.OfType<ToolStripDropDownItem>().SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()))
                .First(i => i.Text == text || i.ToolTipText == text);
        }

        /// <summary>
        /// Folds one glyph's font style, the area's alignment and the sub- and superscript flags
        /// into a single Features value, so one mask can test any format button. For example, a
        /// bold glyph in a centred paragraph gives Bold | CenterAlignment. Masking with
        /// HorizontalAlignments keeps any other bits of GetAlignment out.
        /// </summary>
        static Features Format(WriterArea area, int index)
        {
            var glyph = area.Glyphs[index];
            return area.Fonts[glyph.FontIndex].FontStyle | (area.GetAlignment() & Features.HorizontalAlignments)
                | (glyph.Subscript ? Features.Subscript : Features.None) | (glyph.Superscript ? Features.Superscript : Features.None);
        }

        [Fact]
        public void CtrlShiftTShowsOneToolbarForTheLastArea()
        {
            var first = new WriterArea(new SessionProfile());
            Open(first, "one", 0, 3);
            ToolbarWindow window = WriterEnvironment.Toolbar;
            var second = new WriterArea(new SessionProfile());
            ToolStrip strip = Open(second, "two", 0, 3);

            // Assert.Same shows the second Open reused the window. The bold click then reaches
            // only the second area, the last one opened.
            Assert.Same(window, WriterEnvironment.Toolbar);
            Assert.True(window.Visible);
            Item(strip, "B").PerformClick();
            Assert.True(second.GetSelectionFontInfo().Bold);
            Assert.False(first.GetSelectionFontInfo().Bold);
        }

        [Fact]
        public void FontFamilyAndSizeApplyToTheSelectionAndFollowTheCaret()
        {
            var area = new WriterArea(new SessionProfile());
            ToolStrip strip = Open(area, "hello world", 0, 5);
            var family = (ToolStripDropDownButton)Item(strip, "Font family");
            var size = (ToolStripComboBox)Item(strip, "Font size");
            // The family list is a ListBox hosted as the drop-down's first item. A distinct count
            // equal to the full count means no family is listed twice.
            var families = (ListBox)((ToolStripControlHost)family.DropDown.Items[0]).Control;
            Assert.Equal(families.Items.Count, families.Items.Cast<string>().Distinct().Count());
            families.SelectedItem = "Liberation Mono";
            size.SelectedItem = "14";

            // The selection 0..5 is "hello", so glyph 4 ('o') is inside it. Glyph 6 ('w') is
            // outside it and keeps the default 10 pt.
            Assert.Equal("Liberation Mono", area.Fonts[area.Glyphs[4].FontIndex].FamilyName);
            Assert.Equal(14f, area.Fonts[area.Glyphs[4].FontIndex].SizeInPoints);
            Assert.Equal(10f, area.Fonts[area.Glyphs[6].FontIndex].SizeInPoints);
            Assert.Equal("Liberation Mono", family.Text);
            // END moves the caret past the selection, so the size box and family button follow the
            // caret's font back to the defaults.
            area.OnCommandSend("END");
            Assert.Equal("10", size.Text);
            Assert.NotEqual("Liberation Mono", family.Text);
        }

        [Theory]
        [InlineData("B", Features.Bold)]
        [InlineData("I", Features.Italic)]
        [InlineData("U", Features.Underline)]
        [InlineData("S", Features.Strikethrough)]
        [InlineData("O", Features.Overline)]
        [InlineData("x₂", Features.Subscript)]
        [InlineData("x²", Features.Superscript)]
        [InlineData("Center", Features.CenterAlignment)]
        [InlineData("Right", Features.RightAlignment)]
        [InlineData("Justify", Features.JustifyAlignment)]
        public void FormatButtonSetsItsFormatAndIsChecked(string text, Features feature)
        {
            var area = new WriterArea(new SessionProfile());
            ToolStrip strip = Open(area, "hello world", 0, 5);
            var button = (ToolStripButton)Item(strip, text);
            // Checking that the button starts unchecked proves the click, not the initial state,
            // sets it.
            Assert.False(button.Checked);

            button.PerformClick();
            // Masking with the feature compares only that bit, so other flags on glyph 0, such as
            // the default alignment, don't matter.
            Assert.Equal(feature, Format(area, 0) & feature);
            Assert.True(button.Checked);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ColourCellPreviewsOnHoverRestoresOnLeaveAndAppliesOnClick(bool isBackground)
        {
            var area = new WriterArea(new SessionProfile());
            ToolStrip strip = Open(area, "hello world", 0, 5);
            var grid = (ToolStripMenuGrid)((ToolStripDropDownButton)Item(strip, isBackground ? "Highlight colour" : "Text colour")).DropDown;
            ToolStripMenuGridButtonEventArgs red = grid.Buttons.First(cell => (Color)cell.Tag == Color.Red);
            // Reads the glyph's background or foreground colour index, depending on the case, and
            // looks it up in the area's colour table.
            Func<int, Color> color = i => area.Colors[isBackground ? area.Glyphs[i].BackColorIndex : area.Glyphs[i].ForeColorIndex];
            Color before = color(0);

            // Hovering applies red as a preview and hides the selection so the preview is visible.
            // Leaving restores the old colour and shows the selection again.
            red.OnItemHover(EventArgs.Empty);
            Assert.Equal(Color.Red, color(0));
            Assert.True(area.HideSelection);
            red.OnItemLeave(EventArgs.Empty);
            Assert.Equal(before, color(0));
            Assert.False(area.HideSelection);

            red.OnItemHover(EventArgs.Empty);
            red.OnItemClick(EventArgs.Empty);
            // After a click, leaving no longer undoes anything. Glyph 4, inside the selection,
            // stays red, and glyph 6, outside it, is unchanged.
            red.OnItemLeave(EventArgs.Empty);
            Assert.Equal(Color.Red, color(4));
            Assert.Equal(before, color(6));
        }

        class Grid : ToolStripMenuGrid
        {
            public Grid() : base(2, new Size(20, 20)) { }

            /// <summary>
            /// Both helpers use y = 14. The expected log shows that x = 14 lands on the first cell
            /// and x = 36 on the second. MoveTo presses no buttons, while Release is a single left
            /// click.
            /// </summary>
            public void MoveTo(int x) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, 14, 0)); }

            public void Release(int x) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 14, 0)); }
        }

        [Fact]
        public void GridRaisesHoverLeaveAndClickOfTheEnabledCellUnderThePointer()
        {
            var grid = new Grid();
            var log = new List<string>();
            foreach (string name in new[] { "a", "b" })
            {
                var cell = grid.AddButton(new ToolStripMenuGridButtonEventArgs { Text = name, Enabled = name == "a" });
                cell.Hover += (s, e) => log.Add("hover " + name);
                cell.Leave += (s, e) => log.Add("leave " + name);
                cell.Click += (s, e) => log.Add("click " + name);
            }

            // Trace: hovering "a" logs hover. Moving to the disabled "b" logs only leave a, and
            // releasing there logs nothing. Returning to "a" hovers it again, and releasing logs
            // click a.
            grid.MoveTo(14);
            grid.MoveTo(36);
            grid.Release(36);
            grid.MoveTo(14);
            grid.Release(14);
            Assert.Equal(new[] { "hover a", "leave a", "hover a", "click a" }, log);
        }

        [Theory]
        [InlineData("Sentence case", "Hello world. This is a test")]
        [InlineData("lowercase", "hello world. this is a test")]
        [InlineData("UPPERCASE", "HELLO WORLD. THIS IS A TEST")]
        [InlineData("Capitalize Each Word", "Hello World. This Is A Test")]
        [InlineData("tOGGLE cASE", "HELLO WORLD. THIS IS a TEST")]
        public void CaseItemChangesTheSentence(string text, string expected)
        {
            var area = new WriterArea(new SessionProfile());
            // 27 glyphs covers the whole sentence. The capital A shows Sentence case and lowercase
            // lowering it, and tOGGLE cASE turning it into 'a'.
            ToolStrip strip = Open(area, "hello world. this is A test", 0, 27);
            Item(strip, text).PerformClick();
            Assert.Equal(expected, area.PlainText);
        }

        [Fact]
        public void IndentCopyAndCleanFormatItemsRunTheirOperations()
        {
            var area = new WriterArea(new SessionProfile());
            ToolStrip strip = Open(area, "hello world", 0, 5);
            Item(strip, "Indent +").PerformClick();
            Assert.True(area.Paragraphs[0].Indent > 0);
            // One step in and one step out returns the indent to exactly zero.
            Item(strip, "Indent -").PerformClick();
            Assert.Equal(0f, area.Paragraphs[0].Indent);

            Item(strip, "B").PerformClick();
            // Clean format after Bold must clear bold from glyph 0.
            Item(strip, "Clean format").PerformClick();
            Assert.Equal(Features.None, Format(area, 0) & Features.Bold);

            var copy = (ToolStripButton)Item(strip, "Copy format");
            // Copy format is a toggle: the click arms the area's CopyFormat and leaves the button
            // checked.
            copy.PerformClick();
            Assert.True(area.CopyFormat);
            Assert.True(copy.Checked);
        }

        [Fact]
        public void SaveAsDefaultWritesTheStyleThatANewAreaOpensWith()
        {
            // The static paths and style list are kept so the finally block can restore them. A
            // random temporary folder keeps the real settings file untouched.
            string directory = WriterEnvironment.SettingsDirectory, file = WriterEnvironment.SettingsFile;
            List<Style> styles = WriterEnvironment.ParagraphStyles;
            Style normal = styles[0];
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            try
            {
                WriterEnvironment.SettingsDirectory = temp;
                WriterEnvironment.SettingsFile = Path.Combine(temp, "settings.xml");
                var area = new WriterArea(new SessionProfile());
                ToolStrip strip = Open(area, "hello world", 0, 5);
                ((ToolStripComboBox)Item(strip, "Font size")).SelectedItem = "14";
                Item(strip, "I").PerformClick();
                Item(strip, "Save as default").PerformClick();

                // The next start reads the settings file back.
                WriterEnvironment.ParagraphStyles = new List<Style> { new Style("Normal", "normal") };
                WriterEnvironment.Init();
                // A new empty area reports the default style's font.
                var info = new WriterArea(new SessionProfile()).GetSelectionFontInfo();
                Assert.Equal(14f, info.SizeInPoints);
                Assert.True(info.Italic);
            }
            finally
            {
                // The original first style object is put back before the list and paths are
                // restored and the temporary folder is deleted.
                styles[0] = normal;
                WriterEnvironment.ParagraphStyles = styles;
                WriterEnvironment.SettingsDirectory = directory;
                WriterEnvironment.SettingsFile = file;
                Directory.Delete(temp, true);
            }
        }
    }
}
