/*
 * Applies formatting commands to the writer area (horizontal alignment, text and highlight colors,
 * font size steps, format cleaning and copy-format, indent changes) and recomputes the area's
 * layout size. Most text commands pick their target the same way: the current selection, or the
 * word around the caret from GetWordBounds when nothing is selected, with min inclusive and max
 * exclusive. In the color, font-size and clean commands an active list item takes priority and
 * only its marker style changes. Caret.Template is shared state holding the style that new typing
 * receives; UpdateTemplateStyle refreshes it from nearby glyphs unless CopyFormat or
 * Caret.HoldStyle is set. Glyph fonts and colors are indices into Fonts and Colors, whose slot 0
 * (and Colors slot 1) hold the area's main style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;
using SMath.Controls;
using SMath.Drawing;
using WG = WriterManager.Glyphs;
using WL = WriterManager.Lists;
using WF = WriterManager.Fonts;
using WT = WriterManager.Tools;

namespace WriterManager
{
    public partial class WriterArea : IDisposable
    {
        #region My.Area Format Section

        //*************************************
        // change alignment of whole paragraph
        //*************************************

        public void ChangeAlignment(Features alignment)
        {
            // By default the range is the single paragraph that holds the caret, reached through
            // glyph, then line, then the line's ParentIndex.
            int liBeg = Lines[Glyphs[Caret.Index].Line].ParentIndex;
            int liEnd = Lines[Glyphs[Caret.Index].Line].ParentIndex;
            if (SelectionLength > 0) 
            {
                // SelectionEnd is used as a glyph index here, so the paragraph holding the glyph
                // at SelectionEnd is also part of the range.
                liBeg = Lines[Glyphs[SelectionStart].Line].ParentIndex;
                liEnd = Lines[Glyphs[SelectionEnd].Line].ParentIndex;
            } 
            else if (ActiveListItem != null && IsListBranchActive)
            {
                // With no selection but an active list branch, the whole branch's paragraph span
                // is changed together.
                GetListBranchBounds(ActiveListItem.ParagraphIndex, out liBeg, out liEnd);
            }
            
            // Only the first paragraph decides whether this is a toggle. If it already has the
            // requested alignment, every paragraph in the range falls back to the area-wide
            // default. Example: first paragraph centered, second right-aligned, Center requested;
            // both revert to the default. hzOld holds only horizontal bits, so the toggle fires
            // only when the alignment argument carries no other flags.
            Features hzOld = Paragraphs[liBeg].Alignment & Features.HorizontalAlignments;
            for (int paragraphIndex = liBeg; paragraphIndex <= liEnd; paragraphIndex++)
            {
                // Only the horizontal bits are replaced; any other bits stored in the paragraph's
                // Alignment are kept.
                Features align = Paragraphs[paragraphIndex].Alignment;
                if (hzOld == alignment)
                { 
                    // reset - inherit from global
                    align &= ~Features.HorizontalAlignments;
                    align |= this.Alignments & Features.HorizontalAlignments;
                }
                else
                {
                    align &= ~Features.HorizontalAlignments;
                    align |= alignment;
                }
                Paragraphs[paragraphIndex].Alignment = align;
            }

            // With a single glyph in the area, paragraph 0's alignment becomes the area-wide
            // Alignments as well, so the choice becomes the default for the area.
            if (Glyphs.Count == 1) 
            {
                Alignments = Paragraphs[0].Alignment;
            }

            // UpdateSizes re-runs UpdateLinesAlignments over all paragraphs, which is what moves
            // the lines to their new positions.
            UpdateSizes();
            OnTextChanged(new WriterAreaEventArgs("HzAlignment"));
        } // end of make alignment

        private void ChangeLineSpacing(float lineSpacing, bool exactLineSpacing, float spacingAfter, float spacingBefore)
        {
        } // end of change paragraph spaces

        //*************************************************************************
        // routines to manage color or font settings for selected text (global area)
        //*************************************************************************

        internal void ChangeColor(Color color, bool isBackground, bool isPreview)
        {

            // The preview flag is stored first, so a preview and a real change run through the
            // same code below.
            PreviewMode = isPreview ? PreviewMode.HasPreview : PreviewMode.NonePreview;

            // menu color change

            if (ActiveListItem != null)
            {
                // In a list branch, the shared Context is cloned and the edited clone is pushed to
                // the branch by ListStyleSync. For a single item, the item's own Style object is
                // edited in place and the item updated. Either way the method returns before
                // touching any text glyphs.
                WL.ListMarkerStyle attrs = IsListBranchActive 
                    ? ActiveListItem.Style.Context.Clone() 
                    : ActiveListItem.Style;
                if (isBackground)
                { attrs.MarkerFontStyle.HighlightColor = color; }
                else
                { attrs.MarkerFontStyle.FontColor = color; }
                
                if (IsListBranchActive)
                {
                    ListStyleSync(ActiveListItem, ActiveListItem.Style.Context, attrs);
                }
                else
                { ActiveListItem.Update(); }

                OnTextChanged(new WriterAreaEventArgs("ListColor" + (isBackground ? "Bg" : "Fg")));
                return;
            }

            // Target range: the selection, or with none the word around the caret; min is
            // inclusive and max exclusive.
            int min = SelectionStart;
            int max = SelectionEnd;
            int length = SelectionLength;
            if (SelectionLength == 0)
            {
                GetWordBounds(Caret.Index, ref min, ref max, ref length);
            }

            if (length > 0)
            {
                // During a preview, or while an embedded object has focus, the caret and selection
                // highlight are hidden so the colored text itself stays visible. These flags are
                // only assigned when there is a range.
                Caret.Hide = isPreview || IsObjectFocused();
                HideSelection = isPreview || IsObjectFocused();
            }

            // format glyphs
            int colorIndex = GetColorIndex(color);
            // The caret template is recolored even when the range is empty, so text typed next
            // uses the new color.
            if (isBackground)
            {
                Caret.Template.BackColorIndex = colorIndex;
            }
            else
            {
                Caret.Template.ForeColorIndex = colorIndex;
            }

            if (length > 0)
            {
                for (int index = min; index < max; index++)
                {
                    // format math colors 
                    if (Glyphs[index] is WG.MathGlyph)
                    {
                        MathRegion mathRegion = ((WG.MathGlyph)Glyphs[index]).MathRegion;
                        if (isBackground) { mathRegion.BackColor = color; }
                        else { mathRegion.TextColor = color; }
                    }
                    // format inline colors
                    else
                    {
                        if (isBackground)
                        { Glyphs[index].BackColorIndex = colorIndex; }
                        else
                        { Glyphs[index].ForeColorIndex = colorIndex; }

                        // A field glyph holds a nested WriterArea. After the recolor, its main
                        // style is rebuilt from this glyph's full style through GetStyle, so the
                        // nested content matches.
                        WG.FieldGlyph field = Glyphs[index] as WG.FieldGlyph;
                        if (field != null)
                        {
                            Style cstyle = GetStyle(index);
                            field.WriterArea.SetMainStyle(cstyle);
                        }
                    }
                }
            }
            // handle switch from previous formatted symbol on caret region change
            if (Caret.Index == Lines[Caret.Line].LastGlyph)
            {
                // When the caret is on the last glyph of its line, that end glyph takes the
                // template colors, so the end of the line matches what will be typed there.
                Glyphs[Caret.Index].ForeColorIndex = Caret.Template.ForeColorIndex;
                Glyphs[Caret.Index].BackColorIndex = Caret.Template.BackColorIndex;
            }

            // The event tag names the channel, giving "ColorBg" or "ColorFg".
            OnTextChanged(new WriterAreaEventArgs("Color" + (isBackground ? "Bg" : "Fg")));
        }

        internal void FontSizeGrow(bool useMenuValues = true)
        {
            // min, max and length are filled either from the selection or by GetWordBounds below.
            int min, max, length;

            // menu font grow

            if (ActiveListItem != null)
            { 
                // In branch mode the edited clone is written back with SetContext. For a single
                // item, attrs is the item's own Style and is edited in place. ListBranchSync then
                // refreshes the branch in both cases.
                WL.ListMarkerStyle attrs = IsListBranchActive
                    ? ActiveListItem.Style.Context.Clone()
                    : ActiveListItem.Style;
                // Menu mode steps through WriterEnvironment.FontSizeGrow; otherwise the marker
                // grows by exactly one point.
                attrs.MarkerFontStyle.FontSize = useMenuValues
                    ? WriterEnvironment.FontSizeGrow(attrs.MarkerFontStyle.FontSize)
                    : attrs.MarkerFontStyle.FontSize + 1f;
                if (IsListBranchActive)
                { ActiveListItem.Style.SetContext(attrs); }
                ListBranchSync(ActiveListItem.ParagraphIndex);
                OnTextChanged(new WriterAreaEventArgs("ListFontSize"));
                return;
            }

            min = SelectionStart;
            max = SelectionEnd;
            length = SelectionLength;
            if (SelectionLength == 0)
            {
                GetWordBounds(Caret.Index, ref min, ref max, ref length);
            }
            // on single selected field that is direct MathRegion
            if (length > 0)
            {
                // When the focused object is the first glyph of the range and is a math glyph,
                // only its MathRegion font is resized and the rest of the range is left alone.
                if (ObjectFocused == min && Glyphs[min] is WG.MathGlyph)
                {
                    MathRegion mreg = ((WG.MathGlyph)Glyphs[min]).MathRegion;
                    float fontSize = useMenuValues
                        ? WriterEnvironment.FontSizeGrow(mreg.Font.Size)
                        : mreg.Font.Size + 1f;
                    // The font is rebuilt and PrePainter re-run only when the size really changes,
                    // for example when a menu step is already at its limit.
                    if (mreg.Font.Size != fontSize)
                    {
                        mreg.Font = new FontInfo(mreg.Font.FontFamily.Name, fontSize, mreg.Font.Style);
                        mreg.PrePainter();
                    }
                }
                else
                {
                    // change font in text selection
                    for (int i = min; i < max; i++)
                    {
                        // Each glyph grows from its own size, so mixed sizes stay mixed. In
                        // plus-one mode, 10pt and 12pt glyphs become 11pt and 13pt. GetFontIndex
                        // supplies the table entry with the same family and style at the new size.
                        WF.WFont wfont = Fonts[Glyphs[i].FontIndex];
                        float size = useMenuValues ? WriterEnvironment.FontSizeGrow(wfont.SizeInPoints) : wfont.SizeInPoints + 1f;
                        if (wfont.SizeInPoints != size)
                        {
                            Glyphs[i].FontIndex = GetFontIndex(wfont.FamilyName, size, wfont.FontStyle);
                        }
                    }
                }
                // The template is refreshed first, then the changed glyphs are re-measured, then
                // their paragraphs are laid out again.
                UpdateTemplateStyle();
                UpdateGlyphsSizes(min, max);
                UpdateParagraphs(min, max);
            }
            // The event is raised even when there was nothing to resize.
            OnTextChanged(new WriterAreaEventArgs("FontSize"));
        } // end of font size grow

        internal void FontSizeShrink(bool useMenuValues = true)
        {
            int min, max, length;

            // menu font shrink

            if (ActiveListItem != null)
            {
                // Same list handling as growing: the branch Context is cloned and set back, or the
                // item's own Style is edited directly, and then the branch is synced.
                WL.ListMarkerStyle attrs = IsListBranchActive
                    ? ActiveListItem.Style.Context.Clone()
                    : ActiveListItem.Style;
                // In plus-one mode the marker shrinks by one point but never below 1. For example,
                // 1.5pt gives 1 and not 0.5.
                attrs.MarkerFontStyle.FontSize = useMenuValues
                    ? WriterEnvironment.FontSizeShrink(attrs.MarkerFontStyle.FontSize)
                    : Math.Max(1, attrs.MarkerFontStyle.FontSize - 1f);
                if (IsListBranchActive)
                { ActiveListItem.Style.SetContext(attrs); }
                ListBranchSync(ActiveListItem.ParagraphIndex);
                OnTextChanged(new WriterAreaEventArgs("ListFontSize"));
                return;
            }

            min = SelectionStart;
            max = SelectionEnd;
            length = SelectionLength;
            if (SelectionLength == 0)
            {
                GetWordBounds(Caret.Index, ref min, ref max, ref length);
            }
            // on single selected field that is direct MathRegion
            if (length > 0)
            {
                // A focused math object as the first glyph of the range is the only thing resized
                // in that case.
                if (ObjectFocused == min && Glyphs[min] is WG.MathGlyph)
                {
                    MathRegion mreg = ((WG.MathGlyph)Glyphs[min]).MathRegion;
                    // Same floor of 1 point for a math region when menu steps are not used.
                    float fontSize = useMenuValues ? WriterEnvironment.FontSizeShrink(mreg.Font.Size) : Math.Max(1, mreg.Font.Size - 1f);
                    if (mreg.Font.Size != fontSize)
                    {
                        mreg.Font = new FontInfo(mreg.Font.FontFamily.Name, fontSize, mreg.Font.Style);
                        mreg.PrePainter();
                    }
                }
                // change font in text selection
                else
                {
                    for (int i = min; i < max; i++)
                    {
                        // Each glyph shrinks from its own size and keeps its family and style
                        // through GetFontIndex. The non-menu step cannot go below 1 point.
                        WF.WFont wfont = Fonts[Glyphs[i].FontIndex];
                        float size = useMenuValues ? WriterEnvironment.FontSizeShrink(wfont.SizeInPoints) : Math.Max(1, wfont.SizeInPoints - 1f);
                        if (wfont.SizeInPoints != size)
                        {
                            Glyphs[i].FontIndex = GetFontIndex(wfont.FamilyName, size, wfont.FontStyle);
                        }
                    }
                }
                // Refresh the template, re-measure, then re-lay out, in the same order as growing.
                UpdateTemplateStyle();
                UpdateGlyphsSizes(min, max);
                UpdateParagraphs(min, max);
            }
            OnTextChanged(new WriterAreaEventArgs("FontSize"));
        } // end of font size shrink

        #endregion

        #region My.Area Methods

        //*******************
        // clear all content
        //*******************

        internal void Clear()
        {
            // Removes all content and returns the area to its initial settings.
            WriterEnvironment.LogInfo("> Clear");

            plainText = String.Empty;
            // Fonts from index 1 onward are disposed. Slot 0 holds the main font and is left
            // alone. This happens before Init, while the old entries can still be reached through
            // Fonts.
            if (Fonts != null && Fonts.Count > 0) 
            {
                for (int fi = 1; fi < Fonts.Count; fi++)
                {
                    Fonts[fi].Dispose();
                }
            }
            // Init rebuilds the area, SettingsRead reloads settings, and SelectNone drops any
            // selection.
            Init();
            SettingsRead();
            SelectNone();
        } // end of clear

        //*********************************
        // clean region format out of text
        //*********************************

        internal void CleanFormat()
        {
            // Range bounds filled from the selection or from the word around the caret.
            int min, max, length;

            // menu format cleaning

            if (ActiveListItem != null)
            {
                // Resets a list marker style to its branch default: a clone of the shared Context,
                // itself linked back to that Context.
                WL.ListMarkerStyle attrs = ActiveListItem.Style.Context.Clone();
                attrs.SetContext(ActiveListItem.Style.Context);
                // A single item gets the reset style. In branch mode, every sibling that has a
                // paragraph (ParagraphIndex > -1) gets its own clone, so the siblings do not share
                // one object.
                if (!IsListBranchActive)
                { ActiveListItem.Style = attrs; }
                else
                {
                    foreach (WL.ListNode child in ActiveListItem.Parent.Children)
                    {
                        if (child.ParagraphIndex > -1)
                        {
                            child.Style = attrs.Clone();
                        }
                    }
                }
                ListBranchSync(ActiveListItem.ParagraphIndex);
                // The event tag is "ListFontFamily" even though the whole marker style was reset.
                OnTextChanged(new WriterAreaEventArgs("ListFontFamily"));
                return;
            }

            // Target range: the selection, or the word around the caret.
            min = SelectionStart;
            max = SelectionEnd;
            length = SelectionLength;
            if (SelectionLength == 0)
            {
                GetWordBounds(Caret.Index, ref min, ref max, ref length);
            }

            // clean caret on empty selection

            if (length == 0)
            {
                // With nothing to clean, the caret template is replaced by a plain glyph built
                // from the area defaults (Alignments and Indent), tied to the caret's paragraph.
                Caret.Template = new WG.Glyph(
                    "", 0, 0, 1,
                    Alignments,
                    new LineMetrics(0)
                    {
                        Alignment = this.Alignments & Features.HorizontalAlignments,
                        Indent = this.Indent,
                        ParentIndex = GetParagraphIndex(Caret.Index)
                    }
                );
                // HasCustomStyle makes the next UpdateTemplateStyle keep this template once
                // instead of copying a neighbor. HoldStyle blocks UpdateTemplateStyle completely
                // until it is cleared below.
                Caret.HasCustomStyle = true;
                Caret.HoldStyle = true;
                // At the start of a line, the paragraph itself is also reset: default alignment
                // and indent, and no separator.
                if (Caret.Index == Lines[Caret.Line].FirstGlyph)
                {
                    LineMetrics paragraph = Paragraphs[Lines[Caret.Line].ParentIndex];
                    paragraph.Alignment = this.Alignments & Features.HorizontalAlignments;
                    paragraph.Indent = this.Indent;
                    paragraph.SeparatorStyle = BorderStyles.None;
                    paragraph.SeparatorThickness = 0;
                }
                // At the end of a line, the end glyph takes the clean template, so the reset shows
                // up there too.
                if (Caret.Index == Lines[Caret.Line].LastGlyph)
                {
                    Glyphs[Caret.Index].InheritStyle(Caret.Template);
                }
                // The paragraph is re-laid out while HoldStyle is still set, so this relayout
                // cannot overwrite the new template.
                UpdateParagraphs(Caret.Index, Caret.Index);
                Caret.HoldStyle = false;
            }
            else if (ObjectFocused > -1 && SelectionLength == 1)
            {
                // A single focused math object is reset to the generic monospace family at 10pt,
                // black text on a transparent background. Other single objects are only
                // re-measured.
                if (Glyphs[ObjectFocused] is WG.MathGlyph)
                {
                    var mreg = ((WG.MathGlyph)Glyphs[ObjectFocused]).MathRegion;
                    mreg.Font = new FontInfo(FontFamily.GenericMonospace.Name, 10, FontfaceStyle.Regular);
                    mreg.TextColor = Color.Black;
                    mreg.BackColor = Color.Transparent;
                    mreg.PrePainter();
                }
                UpdateGlyphsSizes(min, max);
                UpdateParagraphs(min, max);
                UpdateTemplateStyle();
            }
            else
            {
                // reset arguments to original
                ChangeAlignment(Alignments);
                // Template of area defaults that every glyph in the range inherits.
                WG.Glyph template = new WG.Glyph(
                    "", 0, 0, 1, this.Alignments,
                    new LineMetrics(0)
                    {
                        Alignment = Alignments & Features.HorizontalAlignments,
                        Indent = Indent
                    }
                );
                for (int index = min; index < max; index++)
                {
                    // The spell-check flag is saved before InheritStyle and restored after it, so
                    // misspelling marks survive the reset.
                    bool hasSpellCheck = Glyphs[index].SpellCheckFailed;
                    Glyphs[index].InheritStyle(template);
                    Glyphs[index].SpellCheckFailed = hasSpellCheck;
                }
                UpdateGlyphsSizes(min, max);
                UpdateParagraphs(min, max);
                UpdateTemplateStyle();
            }

            OnTextChanged(new WriterAreaEventArgs("CleanFormat"));
        } // end of clean format

        //*****************************************
        // attaching region template format 
        //*****************************************

        internal void CopyTemplateFormat()
        {
            // Runs only when copy-format mode is armed. The flag is cleared before any work
            // because UpdateTemplateStyle returns early while CopyFormat is set. Clearing it first
            // lets the calls below refresh the template, and means each arming applies once.
            if (!this.CopyFormat)
            {
                return;
            }

            this.CopyFormat = false;

            // Target of the paste: the selection, or with none the word around the caret.
            int selectionmin = SelectionStart;
            int selectionmax = SelectionEnd;
            int selectionlength = SelectionLength;

            if (SelectionLength == 0)
            {
                GetWordBounds(Caret.Index, ref selectionmin, ref selectionmax, ref selectionlength);
            }

            // With no target range, the template is simply refreshed from the caret's
            // surroundings.
            if (selectionlength == 0)
            {
                UpdateTemplateStyle();
            }
            else
            {
                // A single focused math object receives the template's font and colors.
                if (ObjectFocused > -1 && SelectionLength == 1)
                {
                    if (Glyphs[ObjectFocused] is WG.MathGlyph)
                    {
                        MathRegion mreg = ((WG.MathGlyph)Glyphs[ObjectFocused]).MathRegion;
                        // The source is either the template's own MathRegion, or, for a text
                        // template, the base font from Fonts and the colors from GetColor.
                        if (Caret.Template is WG.MathGlyph) 
                        {
                            MathRegion tmpl = ((WG.MathGlyph)Caret.Template).MathRegion;
                            mreg.Font = new FontInfo(tmpl.Font.FontFamily.Name, tmpl.Font.Size, tmpl.Font.Style);
                            mreg.TextColor = tmpl.TextColor;
                            mreg.BackColor = tmpl.BackColor;
                        }
                        else
                        {
                            mreg.Font = new FontInfo(Fonts[Caret.Template.FontIndex].BaseFont.Font.FontFamily.Name, Fonts[Caret.Template.FontIndex].BaseFont.Font.Size, Fonts[Caret.Template.FontIndex].BaseFont.Font.Style);
                            mreg.TextColor = GetColor(Caret.Template.ForeColorIndex);
                            mreg.BackColor = GetColor(Caret.Template.BackColorIndex);
                        }
                        mreg.PrePainter();
                    }
                }
                else 
                {
                    // In a text range, every glyph takes the full template style.
                    for (int i = selectionmin; i < selectionmax; i++)
                    {
                        Glyphs[i].InheritStyle(Caret.Template);
                    }
                }
                
                UpdateGlyphsSizes(selectionmin, selectionmax);
                UpdateParagraphs(selectionmin, selectionmax);
                UpdateTemplateStyle();
                // The selection is dropped once the format has been pasted.
                SelectNone();
            }

            OnTextChanged(new WriterAreaEventArgs("CopyFormat"));
        } // end of make copy format

        //****************************
        // wrap all paragraphs
        //****************************

        internal void Wrap()
        {
            // Wraps every paragraph, from index 0 through the last.
            WriterEnvironment.LogInfo("> Wrap(0)");
            Wrap(0, Paragraphs.Count - 1);
        }

        /// <summary>
        /// Sets Caret.Template, the style that newly typed text will get, and keeps end-of-line
        /// glyphs in step with it.
        /// </summary>
        internal void UpdateTemplateStyle()
        {
            WriterEnvironment.LogInfo("> UpdateTemplateStyle");

            // Left alone while copy-format is armed, because the template is the format waiting to
            // be pasted, and while HoldStyle is set.
            if (CopyFormat || Caret.HoldStyle)
            {
                return;
            }
            // Without focus, the template is a copy of the first glyph.
            if (!Focused)
            {
                Caret.Template = new WG.Glyph(Glyphs[0]);
                return;
            }
            // A custom template set by another command is kept exactly once. The flag is cleared
            // and only that template's paragraph is laid out again.
            if (Caret.HasCustomStyle)
            {
                Caret.HasCustomStyle = false;
                UpdateParagraphs(Caret.Template.Paragraph.ParentIndex,
                    Caret.Template.Paragraph.ParentIndex, 0);
                return;
            }

            // Normally the template is the glyph before the caret, so typing continues the style
            // to its left. At the start of a line, the caret's own glyph is used instead. For
            // example, caret 5 mid-line uses glyph 4, and caret 0 uses glyph 0.
            int min = (Caret.Index == 0 ? 0 : Caret.Index - 1);
            if (Caret.Index == Lines[Caret.Line].FirstGlyph)
                min = Caret.Index;
            // The caret glyph is used instead when the glyph to the left is part of a link and the
            // caret glyph is not, so typing after a link does not extend it. It is also used when
            // a selection starts at the caret. && binds tighter than ||.
            if (Glyphs[min].LinkIndex > -1 && Glyphs[Caret.Index].LinkIndex == -1 || 
                (SelectionLength > 0 && Caret.Index == SelectionStart))
            {
                Caret.Template = new WG.Glyph(Glyphs[Caret.Index]);
            }
            else
            {
                Caret.Template = new WG.Glyph(Glyphs[min]);
            }

            if (SelectionLength > 0)
            {
                // When a selection ends on a newline or on the final glyph, that end glyph takes
                // the style of the selection's first glyph.
                if (Glyphs[SelectionEnd].TextType == WG.TextType.NewLine || SelectionEnd == Glyphs.Count - 1)
                {
                    Glyphs[SelectionEnd].InheritStyle(Glyphs[SelectionStart]);
                }
            }
            else if (Glyphs[Caret.Index].TextType == WG.TextType.NewLine || Caret.Index == Glyphs.Count - 1)
            {
                // An end-of-line glyph on an empty line (previous is a newline, or nothing before)
                // takes the template; otherwise it takes the preceding character, but not its
                // link, so that the end of a line never counts as inside a link.
                if (Caret.Index > 0 && Glyphs[Caret.Index - 1].TextType != WG.TextType.NewLine)
                {
                    Glyphs[Caret.Index].InheritStyle(Glyphs[Caret.Index - 1]);
                    Glyphs[Caret.Index].LinkIndex = -1;
                }
                else
                {
                    Glyphs[Caret.Index].InheritStyle(Caret.Template);
                }
            }
        }

        /// <summary>
        /// Works out the content size from the lines, stretches table lines to that width, updates
        /// line alignments and derives BaseSize and FullSize.
        /// </summary>
        internal void UpdateSizes()
        {
            WriterEnvironment.LogInfo("> UpdateSizes");

            int Width = 0;
            int Height = 0;
            int TrailingWidth = 0;
            // In exact mode, LineSpacing is in points and is added as pixels. Otherwise it is a
            // multiplier. For example, a 20px line with multiplier 1.5 becomes 30px, while exact
            // 6pt adds PointsToPixels(6).
            float spacing = IsExactLineSpacing ? WriterEnvironment.PointsToPixels(LineSpacing) : this.LineSpacing;

            List<int> GlobalLines = new List<int>();
            // Every line except the last. Table lines are kept out of the width maximum and listed
            // so they can be stretched later. Each line adds its spaced height plus LineGapPx.
            for (int lineIndex = 0; lineIndex < Lines.Count - 1; lineIndex++)
            {
                LineMetrics line = Lines[lineIndex];
                if (Glyphs[line.FirstGlyph] is WG.TableGlyph)
                {
                    GlobalLines.Add(lineIndex);
                }
                else
                {
                    Width = Math.Max(Width, line.Width);
                }

                line.HeightWithSpacing = IsExactLineSpacing ? line.Height + (int)spacing : (int)(line.Height * spacing);
                Height += (line.HeightWithSpacing + LineGapPx);
            }
            // The last line adds only its raw height, with no spacing or gap. Three 20px lines at
            // multiplier 1.5 with a 2px gap give 32 + 32 + 20 = 84.
            Width = Math.Max(Width, Lines[Lines.Count - 1].Width);
            Lines[Lines.Count - 1].HeightWithSpacing = Lines[Lines.Count - 1].Height;
            Height += Lines[Lines.Count - 1].Height;

            // A nonzero wrap width replaces the measured width, but never goes below MinWidth.
            if (WrapWidth != 0)
            {
                Width = Math.Max(WrapWidth, MinWidth);
            }

            // Table lines and their table glyphs take the final content width.
            foreach (int gi in GlobalLines)
            {
                Lines[gi].Width = Width;
                Glyphs[Lines[gi].FirstGlyph].Width = Width;
            }

            // With a single glyph, the width is reduced by 1 pixel, or by 2 when the template font
            // is 20pt or larger.
            int dx = this.Glyphs.Count > 1 ? 0 : (Fonts[Caret.Template.FontIndex].SizeInPoints < 20 ? -1 : -2);

            InnerSize = new Size(Width, Height);

            // Line alignments are updated after InnerSize is set and over every paragraph.
            UpdateLinesAlignments(0, Paragraphs.Count - 1);

            // Finds the farthest right edge of the last glyph on any line that ends in trailing
            // whitespace.
            foreach (LineMetrics line in Lines)
            {
                if (line.TrailingWhitespacesCount > 0)
                {
                    TrailingWidth = Math.Max(TrailingWidth, Glyphs[line.LastGlyph].VisibleRightBound);
                }
            }

            // Only the overhang past the content width counts. An edge at 530 with width 500 gives
            // 30; any edge within the width gives 0.
            TrailingWidth = Math.Max(0, TrailingWidth - Width);

            // The base size adds padding, margin and the single-glyph adjustment. The full size
            // also adds the trailing-whitespace overhang.
            Size baseSize = new Size(Width + Padding.Horizontal + Margin.Horizontal + dx, Height + Padding.Vertical + Margin.Vertical);
            Size fullSize = new Size(baseSize.Width + TrailingWidth, baseSize.Height);

            // SizeOutdated is raised when the size that applies to the current focus state
            // changed: the base size when unfocused, the full size when focused. It is never
            // cleared here.
            if (!focused && baseSize != BaseSize)
            {
                SizeOutdated = true;
            }
            if (focused && fullSize != FullSize)
            {
                SizeOutdated = true;
            }

            BaseSize = baseSize;
            FullSize = fullSize;
            TrailingSpacesWidth = TrailingWidth;

            // Handles are updated for the new size, then the caret template is refreshed.
            UpdateHandles();
            UpdateTemplateStyle();
        }

        internal void Refresh()
        {
            Refresh(false);
        }

        /// <summary>
        /// Recomputes the layout, optionally re-wrapping every paragraph first.
        /// </summary>
        internal void Refresh(bool wrap)
        {
            WriterEnvironment.LogInfo("> Refresh");

            if (wrap) { Wrap(); }
            UpdateSizes();
            // A wrap is reported as a canvas change, and a plain refresh as a text change.
            if (wrap)
            {
                OnCanvasChanged(new WriterAreaEventArgs("Wrap"));
            }
            else
            {
                OnTextChanged(new WriterAreaEventArgs("Refresh"));
            }
        }

        #endregion

        #region area dissector views

        /// <summary>
        /// Returns the text from SelectionStart to SelectionEnd.
        /// </summary>
        internal string GetSelection()
        {
            return ToString(SelectionStart, SelectionEnd);
        }

        /// <summary>
        /// Combines the horizontal alignment bits of every paragraph in the caret or selection
        /// range. Mixed paragraphs give several bits, so Left plus Center shows both. Unlike
        /// ChangeAlignment, a list branch does not widen the range.
        /// </summary>
        internal Features GetAlignment()
        {
            Features hz = Features.None;
            int liBeg = Lines[Glyphs[Caret.Index].Line].ParentIndex;
            int liEnd = Lines[Glyphs[Caret.Index].Line].ParentIndex;
            if (SelectionLength > 0)
            {
                liBeg = Lines[Glyphs[SelectionStart].Line].ParentIndex;
                liEnd = Lines[Glyphs[SelectionEnd].Line].ParentIndex;
            }
            for (int paragraphIndex = liBeg; paragraphIndex <= liEnd; paragraphIndex++)
            {
                hz |= (Paragraphs[paragraphIndex].Alignment & Features.HorizontalAlignments);
            }
            return hz;
        }

        #endregion

        #region area style views

        internal void IndentIncrease()
        {
            // Paragraphs are found through GetParagraphIndex, from the caret or from both
            // selection ends, or from the active list branch.
            int liBeg = GetParagraphIndex(Caret.Index);
            int liEnd = liBeg;

            if (SelectionLength > 0)
            {
                liBeg = GetParagraphIndex(SelectionStart);
                liEnd = GetParagraphIndex(SelectionEnd);
            }
            else if (ActiveListItem != null && IsListBranchActive)
            {
                GetListBranchBounds(ActiveListItem.ParagraphIndex, out liBeg, out liEnd);
            }

            // TabWidth is in points. Indent is stored in points, while Width is in pixels, so both
            // units are kept.
            int tabWidth = WriterEnvironment.PointsToPixels(TabWidth);
            List<int> bases = new List<int>();
            for (int paragraphIndex = liBeg; paragraphIndex <= liEnd; paragraphIndex++)
            {
                // A list paragraph goes up one level and has its list style shifted. The first
                // paragraph of each run of list paragraphs in the range is recorded so it can be
                // synced once after the loop.
                if (Paragraphs[paragraphIndex].ListAttributes != null)
                {
                    Paragraphs[paragraphIndex].ListAttributes.Level++;
                    ShiftBaseListStyle(Paragraphs[paragraphIndex].ListAttributes);
                    if (paragraphIndex == liBeg || Paragraphs[paragraphIndex - 1].ListAttributes == null)
                    {
                        bases.Add(paragraphIndex);
                    }
                    continue;
                }

                // this is not a list, check for bounds
                if (WrapWidth > 0)
                    if (WriterEnvironment.PointsToPixels(Paragraphs[paragraphIndex].Indent) + Paragraphs[paragraphIndex].MinWidth + tabWidth > InnerSize.Width)
                        continue;

                // The indent is applied to the paragraph and to each of its lines directly, so
                // indents and widths agree before any rewrap.
                Paragraphs[paragraphIndex].Indent += TabWidth;
                Paragraphs[paragraphIndex].Width += tabWidth;
                for (int lineIndex = Glyphs[Paragraphs[paragraphIndex].FirstGlyph].Line;
                    lineIndex <= Glyphs[Paragraphs[paragraphIndex].LastGlyph].Line; lineIndex++)
                {
                    Lines[lineIndex].Indent = Paragraphs[paragraphIndex].Indent;
                    Lines[lineIndex].Width += tabWidth;
                }
            }
            // Lists are synced only after all levels have changed, so each run is renumbered once
            // from its start.
            foreach (int paragraphIndex in bases)
            {
                ListSync(paragraphIndex, true);
            }
            // Only the affected paragraphs are re-wrapped.
            if (WrapWidth > 0)
            {
                Wrap(liBeg, liEnd);
            }
            UpdateSizes();
            OnTextChanged(new WriterAreaEventArgs("IndentIncrease"));
        }

        internal void IndentDecrease()
        {
            // Same range choice as IndentIncrease: caret paragraph, selection ends, or active list
            // branch.
            int liBeg = GetParagraphIndex(Caret.Index);
            int liEnd = liBeg;

            if (SelectionLength > 0)
            {
                liBeg = GetParagraphIndex(SelectionStart);
                liEnd = GetParagraphIndex(SelectionEnd);
            }
            else if (ActiveListItem != null && IsListBranchActive)
            {
                GetListBranchBounds(ActiveListItem.ParagraphIndex, out liBeg, out liEnd);
            }

            // The tab width in pixels is used for widths, while indents stay in points.
            int tabWidth = WriterEnvironment.PointsToPixels(TabWidth);
            List<int> bases = new List<int>();
            for (int paragraphIndex = liBeg; paragraphIndex <= liEnd; paragraphIndex++)
            {
                if (Paragraphs[paragraphIndex].ListAttributes != null)
                {
                    // A level-1 list paragraph leaves the list completely: attributes removed,
                    // indents set to zero and line metrics rebuilt. If it was the last paragraph
                    // in the range and the next one is still a list item, that next item becomes a
                    // base to sync.
                    if (Paragraphs[paragraphIndex].ListAttributes.Level <= 1)
                    {
                        Paragraphs[paragraphIndex].ListAttributes = null;
                        Paragraphs[paragraphIndex].Indent = 0;
                        Paragraphs[paragraphIndex].TextIndent = 0;
                        UpdateLineMetrics(Paragraphs[paragraphIndex], false);
                        if (paragraphIndex == liEnd && paragraphIndex < Paragraphs.Count - 1 && 
                            Paragraphs[paragraphIndex + 1].ListAttributes != null)
                        {
                            bases.Add(paragraphIndex + 1);
                        }
                    }
                    else
                    {
                        // A deeper item moves up one level. The first item of each run of list
                        // paragraphs is recorded for syncing.
                        Paragraphs[paragraphIndex].ListAttributes.Level--;
                        ShiftBaseListStyle(Paragraphs[paragraphIndex].ListAttributes);
                        if (paragraphIndex == liBeg || Paragraphs[paragraphIndex - 1].ListAttributes == null)
                        {
                            bases.Add(paragraphIndex);
                        }
                    }
                    continue;
                }

                // this is not a list, check for bounds
                if (Paragraphs[paragraphIndex].Indent <= 0)
                {
                    continue;
                }

                // The step is clamped so the indent never goes negative. A 10pt indent with a 36pt
                // tab loses 10pt and ends at 0.
                float subtractor = Math.Min(TabWidth, Paragraphs[paragraphIndex].Indent);
                Paragraphs[paragraphIndex].Indent -= subtractor;
                Paragraphs[paragraphIndex].Width -= WriterEnvironment.PointsToPixels(subtractor);
                for (int lineIndex = Glyphs[Paragraphs[paragraphIndex].FirstGlyph].Line;
                    lineIndex <= Glyphs[Paragraphs[paragraphIndex].LastGlyph].Line; lineIndex++)
                {
                    Lines[lineIndex].Indent -= subtractor;
                    Lines[lineIndex].Width -= WriterEnvironment.PointsToPixels(subtractor);
                }
            }

            // If no paragraph in the range still shares a parent with the active list item, the
            // selection is dropped.
            if (ActiveListItem != null)
            {
                bool shouldClose = true;
                for (int paragraphIndex = liBeg; paragraphIndex <= liEnd; paragraphIndex++)
                {
                    if (Paragraphs[paragraphIndex].ListAttributes != null &&
                        Paragraphs[paragraphIndex].ListAttributes.Parent == ActiveListItem.Parent)
                    {
                        shouldClose = false;
                        break;
                    }
                }
                if (shouldClose)
                { SelectNone(); }
            }
            // List runs are synced after all level changes.
            foreach (int paragraphIndex in bases)
            {
                ListSync(paragraphIndex, true);
            }
            if (WrapWidth > 0)
            {
                // When the wrap width is below the inner width, every paragraph is re-wrapped;
                // otherwise only the changed range.
                if (WrapWidth < InnerSize.Width)
                {
                    Wrap();
                }
                else
                {
                    Wrap(liBeg, liEnd);
                }
            }
            UpdateSizes();
            OnTextChanged(new WriterAreaEventArgs("IndentDecrease"));
        }

        /// <summary>
        /// Makes the given style the area's default. Fonts[0], Colors[0] and Colors[1] hold it, so
        /// glyphs that point at those slots take it on.
        /// </summary>
        internal void SetMainStyle(Style style)
        {
            TextColor = style.FontColor;
            HighlightColor = style.HighlightColor;
            Fonts[0] = style.Font;
            Colors[0] = style.FontColor;
            Colors[1] = style.HighlightColor;
            Alignments = style.HorizontalAlignment | style.VerticalAlignment;
            Indent = style.Indent;
            // An area with a single glyph gets a fresh terminator glyph, and paragraph 0 takes the
            // new default alignment and indent.
            if (Glyphs.Count == 1)
            {
                Glyphs[0] = new WG.TerminatorGlyph(0, 0, 1, Alignments,
                    new LineMetrics(0)
                    {
                        Alignment = Alignments & Features.HorizontalAlignments,
                        Indent = Indent
                    });
                Paragraphs[0].Alignment = style.HorizontalAlignment;
                Paragraphs[0].Indent = Indent;
            }
            this.LineSpacing = style.LineSpacing;
            this.IsExactLineSpacing = style.IsExactLineSpacing;
            // Glyphs are re-measured first, then the template is refreshed, then the paragraphs
            // are laid out again.
            UpdateGlyphsSizes();
            UpdateTemplateStyle();
            UpdateParagraphs();
        }

        /// <summary>
        /// Captures the caret template's style under the name and class of the first paragraph
        /// style, for example to show in menus.
        /// </summary>
        internal Style GetCurrentStyle()
        {
            Style s = new Style(WriterEnvironment.ParagraphStyles[0].Name, WriterEnvironment.ParagraphStyles[0].ClassName);
            s.FontFamily = Fonts[Caret.Template.FontIndex].FamilyName;
            s.FontSize = Fonts[Caret.Template.FontIndex].SizeInPoints;
            s.FontStyle = Features.None;
            // Font flags are rebuilt one by one from the template font's properties.
            if (Fonts[Caret.Template.FontIndex].Bold) { s.FontStyle |= Features.Bold; }
            if (Fonts[Caret.Template.FontIndex].Italic) { s.FontStyle |= Features.Italic; }
            if (Fonts[Caret.Template.FontIndex].Underline) { s.FontStyle |= Features.Underline; }
            if (Fonts[Caret.Template.FontIndex].Strikethrough) { s.FontStyle |= Features.Strikethrough; }
            if (Fonts[Caret.Template.FontIndex].Overline) { s.FontStyle |= Features.Overline; }
            // Subscript is checked before superscript, so it wins if both are set.
            if (Caret.Template.Subscript)
            {
                s.VerticalAlignment = Features.Subscript;
            } 
            else if (Caret.Template.Superscript)
            {
                s.VerticalAlignment = Features.Superscript;
            }
            else
            {
                s.VerticalAlignment = Features.None;
            }
            s.FontColor = Colors[Caret.Template.ForeColorIndex];
            s.HighlightColor = Colors[Caret.Template.BackColorIndex];
            // Any horizontal alignment other than center, right or justify, including none, is
            // reported as left.
            s.HorizontalAlignment = Features.LeftAlignment;
            if ((Paragraphs[GetParagraphIndex(Caret.Index)].Alignment & Features.HorizontalAlignments) == Features.CenterAlignment)
            {
                s.HorizontalAlignment = Features.CenterAlignment;
            }
            else if ((Paragraphs[GetParagraphIndex(Caret.Index)].Alignment & Features.HorizontalAlignments) == Features.RightAlignment)
            {
                s.HorizontalAlignment = Features.RightAlignment;
            }
            else if ((Paragraphs[GetParagraphIndex(Caret.Index)].Alignment & Features.HorizontalAlignments) == Features.JustifyAlignment)
            {
                s.HorizontalAlignment = Features.JustifyAlignment;
            }
            // The indent comes from the template's paragraph. Line spacing is area-wide.
            s.Indent = Caret.Template.Paragraph.Indent;
            s.LineSpacing = LineSpacing;
            s.IsExactLineSpacing = IsExactLineSpacing;
            return s;
        }

        /// <summary>
        /// Builds the area's default style from Fonts[0], Colors[0] and Colors[1], and from the
        /// area-wide Alignments and Indent.
        /// </summary>
        internal Style GetMainStyle()
        {
            Style s = new Style(WriterEnvironment.ParagraphStyles[0].Name, WriterEnvironment.ParagraphStyles[0].ClassName);
            s.FontFamily = Fonts[0].FamilyName;
            s.FontSize = Fonts[0].SizeInPoints;
            s.FontStyle = Features.None;
            if (Fonts[0].Bold) { s.FontStyle |= Features.Bold; }
            if (Fonts[0].Italic) { s.FontStyle |= Features.Italic; }
            if (Fonts[0].Underline) { s.FontStyle |= Features.Underline; }
            if (Fonts[0].Strikethrough) { s.FontStyle |= Features.Strikethrough; }
            if (Fonts[0].Overline) { s.FontStyle |= Features.Overline; }
            s.VerticalAlignment = (Alignments & Features.VerticalAlignments);
            s.FontColor = Colors[0];
            s.HighlightColor = Colors[1];
            // If no horizontal alignment bit is set, left is reported.
            if ((Alignments & Features.HorizontalAlignments) == 0)
            {
                s.HorizontalAlignment = Features.LeftAlignment;
            }
            else
            {
                s.HorizontalAlignment = (Alignments & Features.HorizontalAlignments);
            }
            s.Indent = Indent;
            s.LineSpacing = LineSpacing;
            s.IsExactLineSpacing = IsExactLineSpacing;
            return s;
        }

        /// <summary>
        /// Describes one glyph's style, with an empty name and class, for example to give a field's
        /// nested area.
        /// </summary>
        internal Style GetStyle(int glyphIndex)
        {
            Style cstyle = new Style("", "");
            cstyle.FontColor = Colors[Glyphs[glyphIndex].ForeColorIndex];
            cstyle.FontFamily = Fonts[Glyphs[glyphIndex].FontIndex].FamilyName;
            cstyle.FontSize = Fonts[Glyphs[glyphIndex].FontIndex].SizeInPoints;
            cstyle.FontStyle = Fonts[Glyphs[glyphIndex].FontIndex].FontStyle;
            cstyle.HighlightColor = Colors[Glyphs[glyphIndex].BackColorIndex];
            // The paragraph's full Alignment value is copied without masking out non-horizontal
            // bits. Line spacing comes from the area, not the glyph.
            cstyle.HorizontalAlignment = Glyphs[glyphIndex].Paragraph.Alignment;
            cstyle.Indent = Glyphs[glyphIndex].Paragraph.Indent;
            cstyle.IsExactLineSpacing = IsExactLineSpacing;
            cstyle.LineSpacing = LineSpacing;
            // As in GetCurrentStyle, subscript takes precedence over superscript.
            if (Glyphs[glyphIndex].Subscript)
            {
                cstyle.VerticalAlignment = Features.Subscript;
            }
            else if (Glyphs[glyphIndex].Superscript)
            {
                cstyle.VerticalAlignment = Features.Superscript;
            }
            else
            {
                cstyle.VerticalAlignment = Features.None;
            }
            return cstyle;
        }

        #endregion
    } // end of class
} // end of namespace
