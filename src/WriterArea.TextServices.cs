/*
 * Converts a range of glyphs to paragraph markup, marks misspelt words through Hunspell or
 * WriterEnvironment.SpellEngine, and rewrites the case, Greek letters or character codes of the
 * selection or of the word at the caret. ToXMCD walks the glyphs once and compares each one with
 * the glyph before it to decide which inline tags to close and open. A stack of open tags keeps
 * the output nested. Unless the spell engine is used, InitSpellCheck must create the Hunspell
 * instance before UpdateSpellCheck can query it. Every text edit resizes the glyphs it touched,
 * rebuilds paragraphs and then raises OnTextChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Text.RegularExpressions;

using System.Windows.Forms;
using System.Xml.Serialization;

using System.IO;
using System.Web;

using NHunspell;
using SMath.Drawing;
using SMath.Controls;
using WriterManager;
using WriterManager.Glyphs;
using WriterManager.Fonts;
using WriterManager.Tools;
using WriterManager.Dialogs;
using SMath.Manager;

namespace WriterManager
{
    #region WriterArea class

    public partial class WriterArea : IDisposable
    {
        /// <summary>
        /// ToXMCD applies this mask to Alignments. When the masked value equals the alignment of
        /// the serialized paragraphs, text-align is written as inherit.
        /// </summary>
        private const int AlignmentMask = 0xF800;

        #region Events

        /// <summary>
        /// Carries a short message naming the operation, such as "ToUpper" or "ThesaurusSkip", to
        /// OnTextChanged and OnCanvasChanged.
        /// </summary>
        public class WriterAreaEventArgs : EventArgs
        {
            public string Message { get; set; }

            public WriterAreaEventArgs(string message)
            {
                this.Message = message;
            }
        }

        #endregion
        
        #region Serialization
        /// <summary>
        /// Serializes glyphs from start up to but not including end as one p element. Line breaks
        /// inside the range become br elements, and formatting becomes nested inline tags measured
        /// against a default glyph and against Fonts[0] as the base font.
        /// </summary>
        private string ToXMCD(int start, int end, string styleName = "Normal")
        {
            WriterEnvironment.LogInfo("> ToXMCD");

            #region Empty paragraph handling

            // Also covers start > end, so an inverted range gives an empty paragraph instead of
            // running the loop.
            if (start >= end) {
                return "<p></p>";
            }

            #endregion

            var openTagsStack = new Stack<string>();
            var textContent = new StringBuilder();
            // defaultGlyph is a default glyph with link -1, font 0 and colour 0. It is the
            // baseline that every run is compared against, and prevGlyph is reset to a clone of it
            // at each line break, because all tags are closed there.
            var defaultGlyph = new Glyph("", 0, 0, 1, Alignments, Paragraphs[GetParagraphIndex(start)]);

            #region Current paragraph alignment

            // If the paragraphs in the range disagree, the result falls back to left alignment.
            // For example, a range covering a centered and a right-aligned paragraph is written as
            // left, or as inherit when the masked Alignments value is left.
            Features currAlign = Paragraphs[GetParagraphIndex(start)].Alignment;
            for (int i = GetParagraphIndex(start); i <= GetParagraphIndex(end); i++) {
                if (Paragraphs[i].Alignment != currAlign) {
                    currAlign = Features.LeftAlignment;
                    break;
                }
            }

            #endregion

            #region Paragraph start-tag

            string pAlign = "";
            if ((int)currAlign == ((int)Alignments & AlignmentMask)) {
                pAlign = "inherit";
            }
            else if (currAlign == Features.CenterAlignment) {
                pAlign = "center";
            }
            else if (currAlign == Features.RightAlignment) {
                pAlign = "right";
            }
            else {
                pAlign = "left";
            }

            // Only style and text-align vary; the other paragraph attributes are always written as
            // inherit.
            textContent.AppendFormat(CultureInfo.InvariantCulture, "<p style=\"{0}\" margin-right=\"inherit\" " +
                "text-indent=\"inherit\" text-align=\"{1}\" list-style-type=\"inherit\" tabs=\"inherit\">", styleName, pAlign);
            // p stays at the bottom of the stack until the final closure. The wp entry pushed
            // above it marks where the current line's inline tags begin and is never written as a
            // tag.
            openTagsStack.Push("p");

            #endregion

            // Starting from the default glyph makes the first glyph open a tag for each way it
            // differs from the default.
            Glyph prevGlyph = defaultGlyph.Clone();

            openTagsStack.Push("wp");

            // Counts consecutive single-space glyphs so a run is written once as a single sp
            // element at its last space.
            int spacesLength = 0;

            for (int n = start; n < end; n++)
            {
                // Handling of the new line character.
                if (Glyphs[n].TextType == TextType.NewLine)
                {
                    #region Closure tags while wp tag

                    // Pops and closes every inline tag down to the wp marker, writing only the tag
                    // name, which is the text before the first space. It then writes br. p stays
                    // open, so all lines share one paragraph.
                    while (openTagsStack.Count > 0) {
                        string item = openTagsStack.Pop();
                        if (item.Equals("wp")) {
                            textContent.Append("<br/>");
                            break;
                        }
                        else {
                            textContent.AppendFormat("</{0}>", item.Split(' ')[0]);
                        }
                    }

                    #endregion

                    openTagsStack.Push("wp");

                    spacesLength = 0;

                    // All inline tags were closed at the break, so comparing against the default
                    // again makes the next line reopen whatever formatting it still has.
                    prevGlyph = defaultGlyph.Clone();
                    continue;
                }

                #region Styles processing

                // List of end-tags, that must be processed on the current glyph
                List<string> tagsToClose = new List<string>();

                // List of start-tags, that must be processed on the next glyph
                List<string> tagsToOpen = new List<string>();
                
                // tagsToClose holds tags to close before the current glyph, so it is filled from
                // prevGlyph's state. tagsToOpen holds tags to open, so it is filled from the current
                // glyph's state.
                if (Glyphs[n].LinkIndex != prevGlyph.LinkIndex) {
                    // The full tag string, attributes included, is pushed on the stack, and the
                    // closing step finds it with IndexOf. The close string must therefore be built
                    // exactly like the open string, from the same encoded hyperlink.
                    if (prevGlyph.LinkIndex != -1) {
                        tagsToClose.Add(string.Format("link href=\"{0}\" title=\"{0}\" popup=\"false\"", HttpUtility.HtmlAttributeEncode(Hyperlinks[prevGlyph.LinkIndex])));
                    }

                    if (Glyphs[n].LinkIndex != -1) {
                        tagsToOpen.Add(string.Format("link href=\"{0}\" title=\"{0}\" popup=\"false\"", HttpUtility.HtmlAttributeEncode(Hyperlinks[Glyphs[n].LinkIndex])));
                    }
                }

                // A sub tag is used only when the default glyph is not subscript. Otherwise the
                // baseline case below expresses the change.
                if (Glyphs[n].Subscript != prevGlyph.Subscript && !defaultGlyph.Subscript) {
                    if (prevGlyph.Subscript)
                        tagsToClose.Add("sub");
                    else
                        tagsToOpen.Add("sub");
                }

                if (Glyphs[n].Superscript != prevGlyph.Superscript && !defaultGlyph.Superscript) {
                    if (prevGlyph.Superscript)
                        tagsToClose.Add("sup");
                    else
                        tagsToOpen.Add("sup");
                }

                // When the default glyph sits above or below the baseline, returning to the
                // baseline is written as an inlineAttr tag opened on baseline glyphs, instead of a
                // sub or sup tag.
                if (defaultGlyph.Subscript || defaultGlyph.Superscript) {
                    bool prevOnBaseline = !prevGlyph.Subscript && !prevGlyph.Superscript;
                    bool curOnBaseline = !Glyphs[n].Subscript && !Glyphs[n].Superscript;
                    if (prevOnBaseline != curOnBaseline) {
                        if (curOnBaseline)
                            tagsToOpen.Add("inlineAttr vertical-align=\"baseline\"");
                        else
                            tagsToClose.Add("inlineAttr vertical-align=\"baseline\"");
                    }
                }
                                
                // Font attributes are compared only when the font index changes. A value equal to
                // Fonts[0] needs no tag, so the tag opened for a differing value is closed when
                // the text returns to the base value.
                if (Glyphs[n].FontIndex != prevGlyph.FontIndex) {
                    WFont curFont = Fonts[Glyphs[n].FontIndex];
                    WFont prevFont = Fonts[prevGlyph.FontIndex];

                    // A family tag is written only for families other than that of Fonts[0]. For
                    // example, switching from a non-base family to the base family closes the old
                    // tag and opens none.
                    if (!curFont.FamilyName.Equals(prevFont.FamilyName)) {
                        if (!prevFont.FamilyName.Equals(Fonts[0].FamilyName)) {
                            tagsToClose.Add(string.Format("f family=\"{0}\" charset=\"0\"", prevFont.FamilyName));
                        }

                        if (!curFont.FamilyName.Equals(Fonts[0].FamilyName)) {
                            tagsToOpen.Add(string.Format("f family=\"{0}\" charset=\"0\"", curFont.FamilyName));
                        }
                    }

                    // Sizes are rounded to whole points before comparing, so fonts of 11.6 and
                    // 12.4 points both give 12 and produce no size tag. The rounded value is also
                    // what gets written.
                    int prevSize = (int)Math.Round(prevFont.SizeInPoints), currSize = (int)Math.Round(curFont.SizeInPoints);
                    if (prevSize != currSize) {
                        if (prevSize != Math.Round(Fonts[0].SizeInPoints)) {
                            tagsToClose.Add(string.Format(CultureInfo.InvariantCulture, "f size=\"{0}\"", prevSize));
                        }

                        if (currSize != Math.Round(Fonts[0].SizeInPoints)) {
                            tagsToOpen.Add(string.Format(CultureInfo.InvariantCulture, "f size=\"{0}\"", currSize));
                        }
                    }

                    // With a bold base font, non-bold text is wrapped in font-weight normal, so
                    // that tag closes when bold returns. Otherwise bold text is wrapped in b. The
                    // same pattern follows for italic, underline and strikethrough.
                    if (prevFont.Bold != curFont.Bold) {
                        if (Fonts[0].Bold) {
                            string code = "inlineAttr font-weight=\"normal\"";
                            if (curFont.Bold)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                        else {
                            string code = "b";
                            if (prevFont.Bold)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                    }

                    if (prevFont.Italic != curFont.Italic) {
                        if (Fonts[0].Italic) {
                            string code = "inlineAttr font-style=\"normal\"";
                            if (curFont.Italic)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                        else {
                            string code = "i";
                            if (prevFont.Italic)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                    }

                    if (prevFont.Underline != curFont.Underline) {
                        if (Fonts[0].Underline) {
                            string code = "inlineAttr underline=\"none\"";
                            if (curFont.Underline)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                        else {
                            string code = "u";
                            if (prevFont.Underline)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                    }

                    // Strikethrough uses the so tag, or line-through false when the base font is
                    // already struck through.
                    if (prevFont.Strikethrough != curFont.Strikethrough) {
                        if (Fonts[0].Strikethrough) {
                            string code = "inlineAttr line-through=\"false\"";
                            if (curFont.Strikethrough)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                        else {
                            string code = "so";
                            if (prevFont.Strikethrough)
                                tagsToClose.Add(code);
                            else
                                tagsToOpen.Add(code);
                        }
                    }
                }

                // Colour index 0 is treated as the default colour and never gets a c tag.
                if (Glyphs[n].ForeColorIndex != prevGlyph.ForeColorIndex) {
                    if (prevGlyph.ForeColorIndex != 0) {
                        tagsToClose.Add(string.Format("c val=\"{0}\"", SMath.Drawing.Graphics.ColorToWebColor(Colors[prevGlyph.ForeColorIndex])));
                    }

                    if (Glyphs[n].ForeColorIndex != 0) {
                        tagsToOpen.Add(string.Format("c val=\"{0}\"", SMath.Drawing.Graphics.ColorToWebColor(Colors[Glyphs[n].ForeColorIndex])));
                    }
                }

                #endregion

                #region Text processing

                // Closing tags are inverted through the stack: every tag is popped until each tag
                // in tagsToClose has been closed. A tag that is popped but is not in tagsToClose
                // still applies to this glyph, so it is moved to tagsToOpen and reopened below. This
                // keeps the output properly nested.
                if (tagsToClose.Count > 0)
                {
                    // Tags are popped until every requested close is done. A popped tag that was
                    // not requested still applies, so it is reopened. For example, with a stack of
                    // p, wp, b, i and a request to close b, the code writes the closing i and b
                    // tags and then reopens i.
                    while (tagsToClose.Count > 0) {
                        string item = openTagsStack.Pop();
                        textContent.AppendFormat("</{0}>", item.Split(' ')[0]);

                        int index = tagsToClose.IndexOf(item);
                        if (index > -1)
                            tagsToClose.RemoveAt(index);
                        else
                            tagsToOpen.Add(item);
                    }
                }

                if (tagsToOpen.Count > 0)
                {
                    // Tags are opened in list order and pushed, so the last one opened is the
                    // first one closed later.
                    foreach (string item in tagsToOpen)
                    {
                        textContent.AppendFormat("<{0}>", item);
                        openTagsStack.Push(item);
                    }
                }

                // Handle MathRegion.
                if (Glyphs[n] is MathGlyph)
                {
                    // The math region is written as HTML-encoded text from its ToString, not as
                    // nested elements.
                    textContent.AppendFormat(CultureInfo.InvariantCulture, "{0}", HttpUtility.HtmlEncode((Glyphs[n] as MathGlyph).MathRegion.ToString()));
                }
                else if (Glyphs[n] is FieldGlyph) {
                    textContent.Append(HttpUtility.HtmlEncode(Glyphs[n].Text));
                }
                // Handle tabs.
                else if (Glyphs[n].TextType == TextType.WhiteSpace && Glyphs[n].Text == "\t") {
                    textContent.Append("<tab/>");
                }
                else
                {
                    // For example, three space glyphs raise spacesLength to 1, 2 and 3, and only
                    // the third writes sp with count 3. A single space writes a plain sp.
                    if (Glyphs[n].Text == " ")
                        ++spacesLength;

                    // Handle sequences of 2 or more spaces.
                    if (spacesLength > 0)
                    {
                        // Last space in sequence or in the range? Flush it.
                        if (n + 1 == end || Glyphs[n + 1].Text != " ") {
                            if (spacesLength == 1)
                                textContent.Append("<sp/>");
                            else
                                textContent.Append("<sp count=\"" + spacesLength + "\"/>");
                            spacesLength = 0;
                        }
                    }
                    // Normal glyph: let's push it.
                    else {
                        textContent.Append(HttpUtility.HtmlEncode(Glyphs[n].Text));
                    }
                }

                #endregion
                
                // The glyph itself becomes the comparison base; at line breaks a clone of the
                // default takes its place.
                prevGlyph = Glyphs[n];
            }

            #region Closure tags

            // Closes the remaining inline tags and finally p. The wp marker is skipped because it
            // was never written as an opening tag.
            while (openTagsStack.Count > 0) {
                string item = openTagsStack.Pop();
                if (item != "wp")
                    textContent.AppendFormat("</{0}>", item.Split(' ')[0]);
            }

            #endregion

            return textContent.ToString();
        }

        /// <summary>
        /// Returns a fresh ToHTML(false) result when the serialization cache is disabled, and
        /// otherwise the cached string as it stands.
        /// </summary>
        public string GetSerialization()
        {
            if (!SerializationContext.CacheEnabled)
                return ToHTML(false);
            else
                return SerializationContext.Cache;
        }

        #endregion

        #region Spell Check

        /// <summary>
        /// Creates a Hunspell instance only on Windows, and only when the spell engine is not in
        /// use. Any previous instance is disposed first, so calling this again after a language
        /// change replaces the dictionary.
        /// </summary>
        public void InitSpellCheck()
        {
            if (GlobalProfile.OS != OSType.Windows || WriterEnvironment.UseSpellEngine)
                return;

            DisposeSpellCheck();

            // If spell-checking is disabled for the current area then there is no point in 
            // allocating a Hunspell resource.
            if (DisableSpellCheck)
                return; 

            // An empty area language falls back to the session language. A language with no entry
            // in HunsLanguages leaves Hunspell null.
            var language = String.IsNullOrEmpty(CurrentLanguage) ? SessionProfile.CurrentLanguage.Abbr : CurrentLanguage;

            if (WriterEnvironment.HunsLanguages.ContainsKey(language))
            {
                try
                {
                    // The two stored entries for the language are passed as Hunspell's affix and
                    // dictionary arguments.
                    this.Hunspell = new Hunspell(WriterEnvironment.HunsLanguages[language][0], WriterEnvironment.HunsLanguages[language][1]);

                    // Each line of CustomWords.txt in the language's folder under SpellDirectory
                    // is added as an accepted word.
                    var customWordsFile = Path.Combine(Path.Combine(WriterEnvironment.SpellDirectory, language), "CustomWords.txt");
                    if (File.Exists(customWordsFile))
                    {
                        foreach (var word in File.ReadAllLines(customWordsFile))
                        { 
                            Hunspell.Add(word);
                        }
                    }
                }
                catch
                {
                    // On failure Hunspell is left null, so IsSpellCheckAvailable reports false
                    // unless the spell engine is used, and the exception is rethrown to the
                    // caller.
                    DisposeSpellCheck();

                    throw;
                }
            }
        }

        /// <summary>
        /// Rechecks every paragraph, from the first to the last.
        /// </summary>
        public void UpdateSpellCheck()
        {
            UpdateSpellCheck(0, Paragraphs.Count - 1);
        }

        /// <summary>
        /// Flips the global setting, which affects every area that reads
        /// WriterEnvironment.UseSpellCheck. Enabling it builds the dictionary and rechecks this
        /// area. Disabling it does not dispose Hunspell.
        /// </summary>
        public void ToggleSpellCheck()
        {
            WriterEnvironment.UseSpellCheck = !WriterEnvironment.UseSpellCheck;
            if (WriterEnvironment.UseSpellCheck) {
                InitSpellCheck();
                UpdateSpellCheck();
            }

            ShowSpellCheckWaves = Focused && WriterEnvironment.UseSpellCheck && !DisableSpellCheck && IsSpellCheckAvailable();
        }

        /// <summary>
        /// Safe to call repeatedly; after the first call Hunspell is null and the method returns at
        /// once.
        /// </summary>
        public void DisposeSpellCheck()
        {
            if (Hunspell == null)
                return;

            Hunspell.Dispose();
            Hunspell = null;
        }

        /// <summary>
        /// With no selection, selects the word at the caret and hides the caret. It then raises
        /// ThesaurusSelect and opens the thesaurus form. If the form is not accepted, a selection
        /// made here is cleared, the caret visibility is restored and ThesaurusSkip is raised.
        /// </summary>
        internal void ThesaurusDialog()
        {
            if (GlobalProfile.IsWebApplication)
                return;

            int prevSelectionLength = SelectionLength;
            bool prevCaretHide = Caret.Hide;

            if (SelectionLength == 0)
            {
                int selStart = 0, selEnd = 0, selLen = 0;
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);
                if (selLen > 0) {
                    SelectionStart = selStart;
                    SelectionEnd = selEnd;
                    SelectionLength = selLen;
                    Caret.Hide = true;
                }
            }
            else {
                Caret.Hide = true;
            }

            OnCanvasChanged(new WriterAreaEventArgs("ThesaurusSelect"));

            GetSelection();

            using (FormThesaurus form = new FormThesaurus(this))
                if (form.ShowDialog() != DialogResult.OK)
                {
                    if (prevSelectionLength == 0)
                        SelectNone();

                    Caret.Hide = prevCaretHide;
                    OnCanvasChanged(new WriterAreaEventArgs("ThesaurusSkip"));
                }
        }

        /// <summary>
        /// Does nothing in the web application; otherwise shows the spell-check form modally for
        /// this area.
        /// </summary>
        internal void SpellCheckDialog()
        {
            if (GlobalProfile.IsWebApplication)
                return;

            using (FormSpellCheck form = new FormSpellCheck(this))
                form.ShowDialog();
        }

        /// <summary>
        /// Needs a non-null CurrentLanguage that HunsLanguages knows. InitSpellCheck can fall back
        /// to the session language, but this check still returns false while CurrentLanguage is
        /// null.
        /// </summary>
        public bool IsSpellCheckAvailable() {
            return GlobalProfile.OS == OSType.Windows && CurrentLanguage != null && WriterEnvironment.HunsLanguages.ContainsKey(CurrentLanguage)
                && (Hunspell != null || WriterEnvironment.UseSpellEngine);
        }

        private void UpdateSpellCheck(int paragraph)
        {
            UpdateSpellCheck(paragraph, paragraph);
        }

        /// <summary>
        /// Clears the failure flags of the glyph range and sets them again for each word the
        /// checker rejects. The SpellCheckPlaceholder reset runs before the early return, so it
        /// happens even when checking is off.
        /// </summary>
        private void UpdateSpellCheck(int firstParagraph, int lastParagraph)
        {
            SpellCheckPlaceholder = -1;

            if (!Focused || DisableSpellCheck || !WriterEnvironment.UseSpellCheck || !IsSpellCheckAvailable())
                return;

            int start = Paragraphs[firstParagraph].FirstGlyph;
            int end = Paragraphs[lastParagraph].LastGlyph;

            var text = this.GlyphsToString(start, end);
            // A word is a run of ASCII letters, digits, underscores, apostrophes and characters
            // from À to ÿ. Other scripts produce no match and are never flagged.
            var matches = Regex.Matches(text, @"\b[a-zA-Z0-9_'À-ÿ]+\b");

            for (int i = start; i < end; i++)
                this.Glyphs[i].SpellCheckFailed = false;

            if (WriterEnvironment.UseSpellEngine)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    if (!WriterEnvironment.SpellEngine[this.CurrentLanguage].Spell(matches[i].Value))
                    {
                        // A match at character offset k of length L flags glyphs start + k up to
                        // start + k + L - 1. This mapping lines up only when each glyph adds one
                        // character to the text.
                        for (int j = start + matches[i].Index; j < start + matches[i].Index + matches[i].Value.Length; j++)
                            this.Glyphs[j].SpellCheckFailed = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    if (!this.Hunspell.Spell(matches[i].Value))
                    {
                        for (int j = start + matches[i].Index; j < start + matches[i].Index + matches[i].Value.Length; j++)
                            this.Glyphs[j].SpellCheckFailed = true;
                    }
                }
            }
        }

        #endregion

        #region Text Case

        /// <summary>
        /// Moves forward at least one glyph and stops at the first word boundary. A boundary is a
        /// line break on either side, an object, a letter after whitespace or a non-letter, or a
        /// non-space, non-letter glyph after a letter. For example, in "ab cd" from index 0 it
        /// returns 3. With no boundary it returns the last index.
        /// </summary>
        private int GetNextWordIndex(int index)
        {
            while (index < Glyphs.Count - 1)
            {
                index++;

                // Text[0] is read for every glyph of type Text, so such glyphs must have non-empty
                // text.
                bool curLetter = Glyphs[index].TextType == TextType.Text && Char.IsLetterOrDigit(Glyphs[index].Text[0]);
                bool prevLetter = Glyphs[index - 1].TextType == TextType.Text && Char.IsLetterOrDigit(Glyphs[index - 1].Text[0]);

                if (Glyphs[index].TextType == TextType.NewLine || Glyphs[index - 1].TextType == TextType.NewLine || Glyphs[index].IsObject ||
                    ((Glyphs[index - 1].TextType == TextType.WhiteSpace) && curLetter) ||
                    (!prevLetter && curLetter) ||
                    (prevLetter && !curLetter && Glyphs[index].TextType != TextType.WhiteSpace))
                {
                    return index;
                }
            }

            return index;
        }

        /// <summary>
        /// Uses the same boundary test as GetNextWordIndex, but checks the starting index before
        /// moving. An index already at a boundary is returned unchanged, and the walk stops at 0.
        /// </summary>
        private int GetPreviousWordIndex(int index)
        {
            while (index > 0)
            {
                bool curLetter = Glyphs[index].TextType == TextType.Text && Char.IsLetterOrDigit(Glyphs[index].Text[0]);
                bool prevLetter = Glyphs[index - 1].TextType == TextType.Text && Char.IsLetterOrDigit(Glyphs[index - 1].Text[0]);
                if (Glyphs[index].TextType == TextType.NewLine || Glyphs[index - 1].TextType == TextType.NewLine ||
                    Glyphs[index].IsObject || ((Glyphs[index - 1].TextType == TextType.WhiteSpace) && curLetter) 
                    || (!prevLetter && curLetter)
                    || (prevLetter && !curLetter && Glyphs[index].TextType != TextType.WhiteSpace))
                {
                    return index;
                }

                index--;
            }

            return index;
        }

        /// <summary>
        /// Works on the selection, or on the word around the caret when nothing is selected.
        /// Objects and whitespace are skipped, and letters are uppercased with invariant rules.
        /// Nothing changes and no event is raised when there is no word.
        /// </summary>
        internal void ToUpper()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++) {
                    if (!Glyphs[i].IsObject && Glyphs[i].TextType != TextType.WhiteSpace)
                        Glyphs[i].Text = Glyphs[i].Text.ToUpperInvariant();
                }

                // Changing case can change glyph widths, so the glyphs are measured again and the
                // paragraphs rebuilt before listeners are notified.
                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("ToUpper"));
            }
        }

        internal void ToLower()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++) {
                    if (!Glyphs[i].IsObject && Glyphs[i].TextType != TextType.WhiteSpace)
                        Glyphs[i].Text = Glyphs[i].Text.ToLowerInvariant();
                }

                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("ToLower"));
            }
        }

        /// <summary>
        /// A glyph is uppercased when it is at index 0 or follows whitespace, and lowercased
        /// otherwise. For example, "hello WORLD" becomes "Hello World". A glyph right after a line
        /// break is lowercased, because a line break is not whitespace.
        /// </summary>
        internal void CapitalizeWords()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++) {
                    if (!Glyphs[i].IsObject && Glyphs[i].TextType != TextType.WhiteSpace) {
                        if (i == 0 || Glyphs[i - 1].TextType == TextType.WhiteSpace)
                            Glyphs[i].Text = Glyphs[i].Text.ToUpperInvariant();
                        else
                            Glyphs[i].Text = Glyphs[i].Text.ToLowerInvariant();
                    }
                }

                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("CapitalizeWords"));
            }
        }

        /// <summary>
        /// A glyph is uppercased at index 0, right after a line break, or when the glyph two places
        /// back is a period, exclamation mark or question mark. For example, in "end. next" the n
        /// is uppercased. After two spaces, or in "a.b", the letter is lowercased.
        /// </summary>
        internal void SentenceCase()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++) {
                    if (!Glyphs[i].IsObject && Glyphs[i].TextType != TextType.WhiteSpace) {
                        if (i == 0 || Glyphs[i-1].TextType == TextType.NewLine || (i > 1 && 
                            (Glyphs[i - 2].Text.Equals(".") || Glyphs[i - 2].Text.Equals("!") || Glyphs[i - 2].Text.Equals("?"))))
                        {
                            Glyphs[i].Text = Glyphs[i].Text.ToUpperInvariant();
                        }
                        else
                            Glyphs[i].Text = Glyphs[i].Text.ToLowerInvariant();
                    }
                }

                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("SentenceCase"));
            }
        }

        /// <summary>
        /// Lowercase characters are uppercased and every other character is passed through
        /// ToLowerInvariant, so digits and punctuation stay the same.
        /// </summary>
        internal void ToggleCase()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++) {
                    if (!Glyphs[i].IsObject && Glyphs[i].TextType != TextType.WhiteSpace)
                    {
                        StringBuilder sb = new StringBuilder(Glyphs[i].Text);
                        for (int j = 0; j < sb.Length; j++) {
                            if (Char.IsLower(sb[j]))
                                sb[j] = Char.ToUpperInvariant(sb[j]);
                            else
                                sb[j] = Char.ToLowerInvariant(sb[j]);
                        }

                        Glyphs[i].Text = sb.ToString();
                    }
                }

                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("ToggleCase"));
            }
        }

        /// <summary>
        /// Only the first character of each glyph is replaced, and only when GreekTransliteration
        /// has a key for it. With no selection and no word at the caret, the method instead toggles
        /// the GreekTransliteration input mode.
        /// </summary>
        internal void ToggleGreek()
        {
            int selStart = SelectionStart, selEnd = SelectionEnd, selLen = SelectionLength;

            if (SelectionLength == 0)
                GetWordBounds(this.Caret.Index, ref selStart, ref selEnd, ref selLen);

            if (selLen != 0)
            {
                for (int i = selStart; i < selEnd; i++)
                {
                    if (!string.IsNullOrEmpty(Glyphs[i].Text) && Transliterator.GreekTransliteration.ContainsKey(Glyphs[i].Text[0]))
                    {
                        StringBuilder sb = new StringBuilder(Glyphs[i].Text);
                        sb[0] = Transliterator.GreekTransliteration[Glyphs[i].Text[0]];

                        Glyphs[i].Text = sb.ToString();
                    }
                }

                UpdateGlyphsSizes(selStart, selEnd);
                UpdateParagraphs(selStart, selEnd);

                OnTextChanged(new WriterAreaEventArgs("ToggleGreek"));
            }
            else
                GreekTransliteration = !GreekTransliteration;
        }

        /// <summary>
        /// Converts between a character and its four-digit hexadecimal code. Hex digits before the
        /// caret or in the selection become the character with that code. A single non-hex
        /// character becomes its code instead.
        /// </summary>
        internal void ToggleHexadecimal()
        {
            int start = SelectionStart, end = SelectionEnd, length = SelectionLength;
            bool doReverse = true;
            if (SelectionLength == 0)
            {
                end = Caret.Index;
                // Scans back at most four glyphs from the caret. It stops at the start of the
                // text, an object, a glyph of more than one character, whitespace or a line break.
                for (int i = Caret.Index - 1; i >= Caret.Index - 4; i--)
                {
                    if (i < 0 || this.Glyphs[i].IsObject || this.Glyphs[i].Text.Length > 1 ||
                        this.Glyphs[i].TextType == TextType.WhiteSpace || this.Glyphs[i].TextType == TextType.NewLine)
                    {
                        break;
                    }

                    bool isHexDigit = WriterEnvironment.IsHexDigit(this.Glyphs[i].Text[0]);
                    if (length > 0 && !isHexDigit)
                        break;

                    start = i;
                    length++;

                    // The glyph nearest the caret is not a hex digit, so that character alone is
                    // converted to its code. For example, Z becomes 005A.
                    if (length == 1 && !isHexDigit) {
                        doReverse = false;
                        break;
                    }
                }

                if (length == 0)
                    return;
            }
            else
            {
                // A selection longer than four glyphs is ignored. A single glyph is decoded if it
                // is a hex digit and encoded otherwise. A longer selection must be all hex digits.
                if (length > 4)
                    return;

                if (length == 1)
                {
                    if (this.Glyphs[SelectionStart].IsObject || this.Glyphs[SelectionStart].Text.Length > 1)
                        return;
                    
                    doReverse = WriterEnvironment.IsHexDigit(this.Glyphs[SelectionStart].Text[0]);
                }
                else
                {
                    for (int i = SelectionStart; i < SelectionEnd; i++)
                    {
                        if (this.Glyphs[i].IsObject || this.Glyphs[i].Text.Length > 1 || !WriterEnvironment.IsHexDigit(this.Glyphs[i].Text[0]))
                            return;
                    }
                }
            }
            
            string hex = this.ToString(start, end);
            // The source range is selected before InsertText is called with the converted text.
            this.Select(start, end);

            if (doReverse)
            {
                // At most four hex digits are parsed, so the value fits in a char. For example, 41
                // gives 65 and c0de gives 0xC0DE.
                char chr = (char)Int32.Parse(hex, NumberStyles.HexNumber);
                this.InsertText(chr.ToString());
            }
            else
            {
                char chr = hex[0];
                // Writes four uppercase hex digits with zero padding, so A becomes 0041.
                this.InsertText(((int)chr).ToString("X4"));
            }
        }

        /// <summary>
        /// Same flow as ToggleHexadecimal but with decimal codes. Digits are judged by
        /// WriterEnvironment.IsDigit, and at most four of them are taken, so the largest code that
        /// can be decoded is 9999.
        /// </summary>
        internal void ToggleDecimal()
        {
            int start = SelectionStart, end = SelectionEnd, length = SelectionLength;
            bool doReverse = true;
            if (SelectionLength == 0)
            {
                end = Caret.Index;
                for (int i = Caret.Index - 1; i >= Caret.Index - 4; i--)
                {
                    if (i < 0 || this.Glyphs[i].IsObject || this.Glyphs[i].Text.Length > 1 ||
                        this.Glyphs[i].TextType == TextType.WhiteSpace || this.Glyphs[i].TextType == TextType.NewLine)
                    {
                        break;
                    }

                    bool isDigit = WriterEnvironment.IsDigit(this.Glyphs[i].Text[0]);
                    if (length > 0 && !isDigit)
                        break;

                    start = i;
                    length++;

                    // The glyph nearest the caret is not a digit, so that character alone is
                    // converted to its decimal code.
                    if (length == 1 && !isDigit) {
                        doReverse = false;
                        break;
                    }
                }

                if (length == 0)
                    return;
            }
            else
            {
                if (length > 4)
                    return;

                if (length == 1)
                {
                    if (this.Glyphs[SelectionStart].IsObject || this.Glyphs[SelectionStart].Text.Length > 1)
                        return;

                    doReverse = WriterEnvironment.IsDigit(this.Glyphs[SelectionStart].Text[0]);
                }
                else
                {
                    for (int i = SelectionStart; i < SelectionEnd; i++)
                    {
                        if (this.Glyphs[i].IsObject || this.Glyphs[i].Text.Length > 1 || !WriterEnvironment.IsDigit(this.Glyphs[i].Text[0]))
                            return;
                    }
                }
            }

            string dec = this.ToString(start, end);
            this.Select(start, end);

            if (doReverse)
            {
                // For example, the digits 65 are parsed as 65 and replaced by the character with
                // code 65.
                char chr = (char)Int32.Parse(dec, NumberStyles.Integer);
                this.InsertText(chr.ToString());
            }
            else
            {
                char chr = dec[0];
                // Writes the code as at least four digits with zero padding, so A becomes 0065.
                this.InsertText(((int)chr).ToString("D4"));
            }
        }

        #endregion

        #region Tags processing

        /// <summary>
        /// Matches a whole string made of a backslash, [REGION[, digits, ]] and a final backslash.
        /// </summary>
        private static Regex ChildRegionRegex = new Regex(@"^\\\[REGION\[[0-9]+\]\]\\$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Captures each attribute name and its double-quoted value. Each attribute must be
        /// preceded by whitespace, and its value may not contain a quote or a closing angle
        /// bracket.
        /// </summary>
        private static Regex TagAttributeRegex = new Regex(@"\s+([a-z]+[a-z0-9-]*)=""([^"">]*)""", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures a style property name and its value from name: value pairs. The name may start
        /// with up to two hyphens, and the value ends at the next semicolon.
        /// </summary>
        private static Regex StyleValueRegex = new Regex(@"([-]{0,2}[a-z]+[a-z-]*)\s*:\s*([^;]*)\s*;?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches one or two CR or LF characters together with the whitespace around them.
        /// </summary>
        private static Regex TagIndentRegex = new Regex(@"\s*[\r\n]{1,2}\s*", RegexOptions.Compiled);
        #endregion
    }

    #endregion
}
