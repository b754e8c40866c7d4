/*
 * Runs spell checking and the thesaurus against a test language, TST, in a settings folder that
 * belongs to this test instance. Every WriterEnvironment value the tests touch is captured in
 * fields before the constructor changes SettingsDirectory, and Dispose writes those values back.
 * Start has to run before an area is made, because InitSpellDirectory fills the language tables
 * that the area checks against. Results are read two ways: Flags shows SpellCheckFailed per glyph,
 * and WavePixels counts red pixels in a painted bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SMath.Manager;
using WriterManager.Dialogs;
using Xunit;

namespace WriterManager.Tests
{
    /// <summary>
    /// Spell check with the tiny dictionary and thesaurus of Data/Dictionaries/TST, copied into a
    /// settings folder of the test's own. The global spell-check state is restored after each test.
    /// </summary>
    public class SpellCheckTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs from sharing one folder.
        /// </summary>
        readonly string settings = Path.Combine(Path.GetTempPath(), "WriterManagerSpell" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the values from
        /// before SettingsDirectory is pointed at the copy.
        /// </summary>
        readonly string settingsDirectory = WriterEnvironment.SettingsDirectory, spellDirectory = WriterEnvironment.SpellDirectory;
        readonly bool useSpellCheck = WriterEnvironment.UseSpellCheck, useSpellEngine = WriterEnvironment.UseSpellEngine;
        /// <summary>
        /// The language tables are copied rather than referenced, because Restore later clears the
        /// live dictionaries in place.
        /// </summary>
        readonly Dictionary<string, string[]> huns = new Dictionary<string, string[]>(WriterEnvironment.HunsLanguages);
        readonly Dictionary<string, string[]> thes = new Dictionary<string, string[]>(WriterEnvironment.ThesLanguages);

        public SpellCheckTests()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Dictionaries", "TST");
            string target = Path.Combine(settings, "Dictionaries", "TST");
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            WriterEnvironment.SettingsDirectory = settings;
        }

        public void Dispose()
        {
            // Each engine is disposed before the dictionary is cleared, since after clearing the
            // dictionary no longer holds them.
            foreach (var engine in WriterEnvironment.SpellEngine.Values)
                engine.Dispose();
            WriterEnvironment.SpellEngine.Clear();
            WriterEnvironment.SettingsDirectory = settingsDirectory;
            WriterEnvironment.SpellDirectory = spellDirectory;
            WriterEnvironment.UseSpellCheck = useSpellCheck;
            WriterEnvironment.UseSpellEngine = useSpellEngine;
            Restore(WriterEnvironment.HunsLanguages, huns);
            Restore(WriterEnvironment.ThesLanguages, thes);
            // The recursive delete also removes CustomWords.txt, which the dialog's Add writes
            // into the copied TST folder.
            Directory.Delete(settings, true);
        }

        static void Restore(Dictionary<string, string[]> target, Dictionary<string, string[]> saved)
        {
            // Restore refills the live dictionary instance rather than assigning a new one, so
            // anything holding that instance sees the restored entries.
            target.Clear();
            foreach (var pair in saved)
                target[pair.Key] = pair.Value;
        }

        /// <summary>Finds the dictionaries, then gives an area in language TST with the focus.</summary>
        static WriterArea Start(bool useSpellEngine = false)
        {
            // UseSpellEngine is set before InitSpellDirectory, so discovery runs with the chosen
            // mode.
            WriterEnvironment.UseSpellEngine = useSpellEngine;
            WriterEnvironment.InitSpellDirectory();
            var area = new WriterArea(new SessionProfile("TST"));
            area.CurrentLanguage = "TST";
            area.Focused = true;
            return area;
        }

        static void Type(WriterArea area, string text)
        {
            foreach (char c in text)
                area.OnCommandSend(c.ToString());
        }

        /// <summary>One character a glyph: x where the spell check failed.</summary>
        static string Flags(WriterArea area)
        {
            // Leaving out the last glyph makes the string one character per typed character.
            // Example: "the quik fox" gives "....xxxx....".
            return new string(area.Glyphs.Take(area.Glyphs.Count - 1).Select(g => g.SpellCheckFailed ? 'x' : '.').ToArray());
        }

        /// <summary>Paints the area and counts the red pixels of the waves.</summary>
        static int WavePixels(WriterArea area)
        {
            // Only pixels that exactly match Color.Red are counted.
            using (var bitmap = new Bitmap(200, 40))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    area.OnPaint(new PaintEventOptions(SMath.Drawing.Graphics.Specifics.GraphicsFromNativeCanvas(g), new RectangleF(0, 0, 200, 40)));
                int count = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
                            count++;
                return count;
            }
        }

        [Fact]
        public void DiscoveryTakesEachLanguageFolderWithItsPairAndThesaurus()
        {
            // NOD has an .aff file but no .dic, and discovery leaves it out, so TST is the only
            // language listed.
            Directory.CreateDirectory(Path.Combine(settings, "Dictionaries", "NOD"));
            File.WriteAllText(Path.Combine(settings, "Dictionaries", "NOD", "nod.aff"), "SET UTF-8\n");
            WriterEnvironment.InitSpellDirectory();

            string folder = Path.Combine(settings, "Dictionaries", "TST");
            Assert.Equal(Path.Combine(settings, "Dictionaries"), WriterEnvironment.SpellDirectory);
            Assert.Equal(new[] { "TST" }, WriterEnvironment.HunsLanguages.Keys);
            // The pair is listed with the .aff file first and the .dic file second.
            Assert.Equal(new[] { Path.Combine(folder, "tst.aff"), Path.Combine(folder, "tst.dic") }, WriterEnvironment.HunsLanguages["TST"]);
            Assert.Equal(new[] { Path.Combine(folder, "th_tst.dat") }, WriterEnvironment.ThesLanguages["TST"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MisspeltWordsAreFlaggedAndWavedUntilCorrected(bool useSpellEngine)
        {
            var area = Start(useSpellEngine);
            Type(area, "the quik fox");
            Assert.Equal("....xxxx....", Flags(area));
            Assert.True(WavePixels(area) > 0);

            // Five LEFT moves from the end of the 12-character text put the caret at index 7,
            // between "qui" and "k", so typing "c" makes "quick".
            for (int i = 0; i < 5; i++)
                area.OnCommandSend("LEFT");
            Type(area, "c");
            Assert.Equal("the quick fox", area.PlainText);
            Assert.Equal(".............", Flags(area));
            Assert.Equal(0, WavePixels(area));
        }

        /// <summary>
        /// Both paths flip the same global WriterEnvironment.UseSpellCheck, so the same checks
        /// apply to each.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CtrlF7AndTheMenuSwitchCheckingOffAndOn(bool throughMenu)
        {
            var area = Start();
            Action toggle = () =>
            {
                if (throughMenu)
                    area.GetContextMenuItems(new MenuContext()).Single(b => b.Text == "Spellcheck")
                        .Children.Single(b => b.Text == "Activate as you type").Click(new MenuContext());
                else
                    area.OnKeyDown(new KeyEventOptions(KeyboardCommands.SpellCheckWaves.InputKeys));
            };
            // With checking off, "quik" keeps its flag, but the new word "zork" is not checked at
            // all.
            Type(area, "quik ");
            toggle();
            Assert.False(WriterEnvironment.UseSpellCheck);
            Assert.Equal(0, WavePixels(area));
            Type(area, "zork ");
            Assert.Equal("xxxx......", Flags(area));

            toggle();
            Assert.True(WriterEnvironment.UseSpellCheck);
            // Turning checking back on rechecks the whole text, so "zork" is now flagged as well.
            Assert.Equal("xxxx.xxxx.", Flags(area));
            Assert.True(WavePixels(area) > 0);
        }

        [Fact]
        public void SpellingDialogChangesAddsIgnoresAndChangesAll()
        {
            var area = Start();
            area.InsertText("quik zork brwn quik brwn zork");
            // The dialog opens on the first unknown word, lists suggestions and fills ChangeTo
            // with "quick".
            var form = new FormSpellCheck(area);
            form.Show();

            Assert.Equal("quik", form.NotInDictionary.Text);
            Assert.Contains("quick", form.Suggestions.Items.Cast<string>());
            Assert.Equal("quick", form.ChangeTo.Text);
            // Change replaces only the current occurrence, so the second "quik" stays as it was.
            form.ChangeButton.PerformClick();
            Assert.Equal("quick zork brwn quik brwn zork", area.PlainText);

            Assert.Equal("zork", form.NotInDictionary.Text);
            // Add writes the word to CustomWords.txt in the language folder, and the dialog then
            // skips the later "zork".
            form.AddButton.PerformClick();
            Assert.Equal("zork", File.ReadAllText(Path.Combine(settings, "Dictionaries", "TST", "CustomWords.txt")).Trim());

            Assert.Equal("brwn", form.NotInDictionary.Text);
            form.ChangeTo.Text = "brown";
            // ChangeAll replaces both occurrences of "brwn" with the edited ChangeTo text.
            form.ChangeAllButton.PerformClick();
            Assert.Equal("quick zork brown quik brown zork", area.PlainText);

            Assert.Equal("quik", form.NotInDictionary.Text);
            // Ignore on the last unknown word ends the run: the word box empties and Change is
            // disabled.
            form.IgnoreButton.PerformClick();
            Assert.Equal("", form.NotInDictionary.Text);
            Assert.False(form.ChangeButton.Enabled);
            Assert.Equal("quick zork brown quik brown zork", area.PlainText);
            form.Close();

            // A fresh area accepts the added "zork" but still flags "quik", so Ignore does not
            // carry past the dialog.
            var other = Start();
            Type(other, "zork quik ");
            Assert.Equal(".....xxxx.", Flags(other));
        }

        [Fact]
        public void ThesaurusOkReplacesTheSelectedWord()
        {
            var area = Start();
            area.InsertText("the quick fox");
            area.Select(4, 10); // "quick " as a double-click takes it, with the space after
            var form = new FormThesaurus(area);
            form.Show();

            Assert.Equal("quick", form.LookedUp.Text);
            // The first meaning is selected when the dialog opens.
            Assert.Equal("(adj) fast", ((NHunspell.ThesMeaning)form.Meanings.SelectedItem).Description);
            Assert.Equal(new[] { "fast", "rapid (similar term)" }, form.Synonyms.Items.Cast<string>());
            form.Synonyms.SelectedIndex = 1;
            // Choosing "rapid (similar term)" puts just "rapid" in ReplaceWith, without the
            // suffix.
            Assert.Equal("rapid", form.ReplaceWith.Text);
            form.OkButton.PerformClick();
            Assert.Equal(System.Windows.Forms.DialogResult.OK, form.DialogResult);
            Assert.Equal("the rapid fox", area.PlainText);
            form.Close();
        }

        [Fact]
        public void ALanguageWithoutDictionaryTurnsCheckingOffAndBackOn()
        {
            var area = Start();
            // "XXX" has no dictionary, so checking is unavailable and typed words get no flags.
            area.CurrentLanguage = "XXX";
            Type(area, "zork ");
            Assert.False(area.IsSpellCheckAvailable());
            Assert.Equal(".....", Flags(area));

            // Switching back to TST rechecks the existing text, and switching away again removes
            // the waves.
            area.CurrentLanguage = "TST";
            Assert.Equal("xxxx.", Flags(area));
            Assert.True(WavePixels(area) > 0);

            area.CurrentLanguage = "XXX";
            Assert.Equal(0, WavePixels(area));
        }
    }
}
