/*
 * Drives the writer area's fields and hyperlinks the way the host would, then checks the resulting
 * glyphs, plain text and serialized HTML or XMCD. Each test builds an area from plain text or
 * stored HTML. It accepts dialogs through their OK button, clicks glyph centres, picks context
 * menu items or sends typed commands. The helpers Area, InsertField, Ok, Click and Menu are shared
 * by the tests. A field must be clicked before a dialog or menu item is expected to act on it
 * rather than insert a new one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;
using WriterManager.Dialogs;
using WriterManager.Glyphs;
using Xunit;

namespace WriterManager.Tests
{
    public class FieldTests
    {
        /// <summary>
        /// Stored HTML for a System Date field with format D and data-update False, so loading
        /// keeps its text "stale" instead of the current date; the update and make-static tests
        /// depend on that frozen text.
        /// </summary>
        const string Stale = "<span><div><span class=\"object-field\" data-category=\"System\" data-type=\"Date\" data-format=\"D\" data-update=\"False\">stale</span></div></span>";

        /// <summary>
        /// Each area gets its own session profile, and glyph indices in the tests count from the
        /// given text: with "Today " the first glyph inserted after it is glyph 6.
        /// </summary>
        static WriterArea Area(string text)
        {
            var area = new WriterArea(new SessionProfile());
            area.SetText(text);
            return area;
        }

        /// <summary>Inserts a field at the caret through the field dialog.</summary>
        static void InsertField(WriterArea area, string category, string type, string format)
        {
            // The dialog reads the area's caret and selection when it is built, so it acts at the
            // caret as it stands at this point.
            var form = new FormField(area);
            form.CategoryBox.SelectedItem = category;
            form.TypeBox.SelectedItem = type;
            form.FormatBox.Text = format;
            Ok(form);
        }

        /// <summary>Clicks OK; a button clicks only on a form that is shown.</summary>
        static void Ok(Form form)
        {
            // Disposing only after the click is fine because the dialog's effect on the area is
            // already in place, as the assertions that follow each Ok show.
            form.Show();
            ((Button)form.AcceptButton).PerformClick();
            form.Dispose();
        }

        /// <summary>Clicks the glyph at index the way the host sends a click, which focuses a field.</summary>
        static void Click(WriterArea area, int index)
        {
            // The click point is the centre of the glyph's box: a glyph at X 10 with Width 8 is
            // clicked at X 14.
            Glyph glyph = area.Glyphs[index];
            area.OnMouseDown(new MouseEventOptions(MouseButtons.Left, 1, glyph.X + glyph.Width / 2f, glyph.Y + glyph.Height / 2f, 0));
        }

        /// <summary>
        /// Walks the context menu by visible text: path[0] picks a top-level item and each further
        /// string a child, so Menu(area, "Hyperlink", "Activate") returns the Activate child of
        /// Hyperlink. First throws when a step has no match, which fails the test.
        /// </summary>
        static MenuButton Menu(WriterArea area, params string[] path)
        {
            MenuButton[] items = area.GetContextMenuItems(null);
            MenuButton item = items.First(x => x.Text == path[0]);
            foreach (string text in path.Skip(1))
                item = item.Children.First(x => x.Text == text);
            return item;
        }

        [Fact]
        public void FieldDialogInsertsTodaysDateInTheChosenFormat()
        {
            // The caret ends up after the six characters of "Today ", which is why the new field
            // is glyph 6.
            var area = Area("Today ");
            InsertField(area, "System", "Date", "D");
            var field = Assert.IsType<FieldGlyph>(area.Glyphs[6]);
            Assert.Equal(DateTime.Now.ToString("D"), field.Text);
            // The stored span keeps category, type and format with the rendered date as its
            // content; the closing > right after data-format shows that no data-update attribute
            // is written for a field that updates on load.
            Assert.Contains("data-category=\"System\" data-type=\"Date\" data-format=\"D\">" + DateTime.Now.ToString("D") + "</span>", area.ToHTML());
        }

        [Fact]
        public void WorksheetFieldShowsTheWorksheetTitle()
        {
            var area = Area("");
            var worksheet = new Worksheet();
            // The Worksheet category resolves through the parent chain area, RegionBase,
            // Worksheet, whose metadata entry under key ENG supplies the title.
            worksheet.MetaData["ENG"] = new WorksheetInfo("Beam design");
            area.Parent = new RegionBase { Parent = worksheet };
            InsertField(area, "Worksheet", "Title", "");
            Assert.Equal("Beam design", area.Glyphs[0].Text);
        }

        [Fact]
        public void FieldDialogChangesTheFormatOfTheSelectedField()
        {
            var area = Area("");
            InsertField(area, "System", "Date", "D");
            // Clicking the field focuses it, so the dialog built next edits that field instead of
            // inserting another, and its format box starts at the field's current format.
            Click(area, 0);
            var form = new FormField(area);
            Assert.Equal("D", form.FormatBox.Text);
            form.FormatBox.Text = "yyyy";
            Ok(form);
            var field = Assert.IsType<FieldGlyph>(area.Glyphs[0]);
            Assert.Equal(DateTime.Now.ToString("yyyy"), field.Text);
            // The new format is both rendered and kept in FieldItem.Format, so it survives
            // storage.
            Assert.Equal("yyyy", field.FieldItem.Format);
        }

        [Fact]
        public void UpdateRefreshesAFieldThatIsNotUpdatedOnLoad()
        {
            var area = Area("");
            area.SetWriterData(Stale);
            Assert.Equal("stale", area.Glyphs[0].Text);
            // Focus and the click on glyph 0 make the field the target of the Update menu item.
            area.Focused = true;
            Click(area, 0);
            Menu(area, "Update").Click(null);
            // Update renders the current date in format D even though the field carries
            // data-update False.
            Assert.Equal(DateTime.Now.ToString("D"), area.Glyphs[0].Text);
        }

        [Fact]
        public void MakeItStaticTurnsTheFieldIntoPlainGlyphs()
        {
            var area = Area("");
            area.SetWriterData(Stale);
            area.Focused = true;
            Click(area, 0);
            Menu(area, "Make it static").Click(null);
            Assert.DoesNotContain(area.Glyphs, g => g is FieldGlyph);
            // The plain glyphs keep the field's last text rather than a fresh date.
            Assert.Equal("stale", area.PlainText);
            Assert.DoesNotContain("object-field", area.ToHTML());
        }

        [Theory]
        [InlineData("System", "Date", 230, 230, 230)]
        [InlineData("Worksheet", "Author", 230, 230, 230)]
        [InlineData("Nowhere", "Date", 255, 230, 230)]
        public void FieldInNeitherDictionaryIsDrawnTinted(string category, string type, int r, int g, int b)
        {
            // A known category and type are drawn with background 230,230,230, the unknown
            // category Nowhere with 255,230,230. BackColor is set while painting, so the test
            // paints once into a 200 by 50 bitmap before reading it.
            var area = Area("");
            area.SetWriterData("<span><div><span class=\"object-field\" data-category=\"" + category + "\" data-type=\"" + type + "\">x</span></div></span>");
            area.Focused = true;
            using (var bitmap = new Bitmap(200, 50))
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                area.OnPaint(new PaintEventOptions(new SMath.Drawing.GraphicsWrapper(graphics), new RectangleF(0, 0, 200, 50)));
            Assert.Equal(Color.FromArgb(r, g, b), ((FieldGlyph)area.Glyphs[0]).WriterArea.BackColor);
        }

        [Theory]
        [InlineData("", "2000")]
        [InlineData(" data-update=\"False\"", "1999")]
        public void FieldsSurviveStorageAndAutoUpdatingOnesAreRefreshedOnLoad(string update, string year)
        {
            // Without a data-update attribute the field updates itself, so after the round trip
            // through ToHTML and SetWriterData its 1999 becomes the current year; with data-update
            // False it keeps 1999. The year value 2000 only marks the case that expects the
            // current year.
            var area = Area("");
            area.SetWriterData("<span><div><span class=\"object-field\" data-category=\"System\" data-type=\"Date\" data-format=\"yyyy\"" + update + ">1999</span></div></span>");
            var copy = Area("");
            copy.SetWriterData(area.ToHTML());
            var field = Assert.IsType<FieldGlyph>(copy.Glyphs[0]);
            Assert.Equal("yyyy", field.FieldItem.Format);
            Assert.Equal(update == "", field.FieldItem.AutoUpdate);
            Assert.Equal(year == "2000" ? DateTime.Now.ToString("yyyy") : year, field.Text);
        }

        [Fact]
        public void HyperlinkDialogInsertsLinkedTextThatIsStoredAndExported()
        {
            // The address contains an ampersand, which ToHTML escapes as &amp; inside href;
            // reloading that HTML must reproduce it exactly, and XMCD export writes a link element
            // carrying the address as both href and title with popup false.
            var area = Area("see ");
            var form = new FormHyperlink(area);
            form.LinkTextBox.Text = "site";
            form.AddressBox.Text = "http://example.org/a?b=1&c=2";
            Ok(form);
            Assert.Equal("see site", area.PlainText);
            Assert.Contains("<a href=\"http://example.org/a?b=1&amp;c=2\">site</a>", area.ToHTML());
            var copy = Area("");
            copy.SetWriterData(area.ToHTML());
            Assert.Equal(area.ToHTML(), copy.ToHTML());
            Assert.Contains("<link href=\"http://example.org/a?b=1&amp;c=2\" title=\"http://example.org/a?b=1&amp;c=2\" popup=\"false\">site</link>", copy.ToXMCD());
        }

        [Fact]
        public void HyperlinkDialogLinksTheSelectionAndEditsTheLinkAtTheCaret()
        {
            // The dialog prefills LinkTextBox with the selected text; "two" is linked first, then
            // "one" with the same address.
            var area = Area("one two");
            area.Select(4, 7);
            var form = new FormHyperlink(area);
            Assert.Equal("two", form.LinkTextBox.Text);
            form.AddressBox.Text = "http://a.org";
            Ok(form);
            area.Select(0, 3);
            form = new FormHyperlink(area);
            form.AddressBox.Text = "http://a.org";
            Ok(form);

            // The caret inside the second link: the dialog selects that link alone.
            area.OnCommandSend("END");
            area.OnCommandSend("LEFT");
            form = new FormHyperlink(area);
            Assert.Equal(new[] { "two", "http://a.org" }, new[] { form.LinkTextBox.Text, form.AddressBox.Text });
            form.AddressBox.Text = "http://b.org";
            Ok(form);
            Assert.Equal("one two", area.PlainText);
            // The two links stay separate anchors: editing the second changes only its address,
            // and the space between them stays unlinked.
            Assert.Equal("<a href=\"http://a.org\">one</a> <a href=\"http://b.org\">two</a>", System.Text.RegularExpressions.Regex.Match(area.ToHTML(), "<a.*</a>").Value);
        }

        [Fact]
        public void TextTypedAfterALinkAtTheLineEndStaysOutOfItAndTextTypedInsideJoinsIt()
        {
            // After "docs" is linked, LEFT then END leaves the caret at the line end after the
            // link, and " more" typed there stays outside the anchor.
            var area = Area("see docs");
            area.Focused = true;
            area.Select(4, 8);
            var form = new FormHyperlink(area);
            form.AddressBox.Text = "http://x.org";
            Ok(form);
            foreach (string command in new[] { "LEFT", "END", " ", "m", "o", "r", "e" })
                area.OnCommandSend(command);
            // Offset 6 lies inside "docs" ("see " takes offsets 0 to 3), so x lands between "do"
            // and "cs" and becomes part of the link text.
            area.Select(6, 6);
            area.OnCommandSend("x");
            Assert.Equal("see <a href=\"http://x.org\">doxcs</a> more", System.Text.RegularExpressions.Regex.Match(area.GetSerialization(), "see.*more").Value);
        }

        [Fact]
        public void ActivateHandsTheLinkAddressOn()
        {
            var area = Area("");
            area.SetWriterData("<span><div><a href=\"http://a.org\">one</a> <a href=\"http://b.org\">two</a></div></span>");
            area.Focused = true;
            // Offset 5 falls inside "two" ("one" is 0 to 2, the space 3), so Activate picks the
            // second link.
            area.Select(5, 5);
            string opened = null;
            // OpenHyperlink is a static hook shared by every area; the test records the address
            // through it and restores the previous delegate in finally, so a failure here leaves
            // other tests with the opener they had.
            Action<string> open = WriterArea.OpenHyperlink;
            WriterArea.OpenHyperlink = address => opened = address;
            try
            {
                Menu(area, "Hyperlink", "Activate").Click(null);
            }
            finally
            {
                WriterArea.OpenHyperlink = open;
            }
            Assert.Equal("http://b.org", opened);
            Assert.Equal(-1, area.HoverLink);
        }
    }
}
