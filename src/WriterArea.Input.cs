/*
 * Handles keyboard and mouse-down input for the writer area, turning key combinations and clicks
 * into caret moves, selections, edits, formatting and object activation. OnKeyDown first hands a
 * few shortcuts to a focused, active math region and returns. Otherwise it tests e.KeyData against
 * KeyboardCommands in one if/else chain, so at most one command runs per key press; the
 * line-selection commands and the statistics dialog run even when ReadOnly is set, and the rest
 * only when it is not. The selection commands share Selection* fields, a pivot and ObjectFocused,
 * and each derives SelectionLength as SelectionEnd - SelectionStart. Local flags decide at the end
 * whether TextChanged or CanvasChanged is raised. OnKeyUp re-lays out the paragraph of a focused
 * math region, and OnMouseDown hit-tests list markers, math and field glyphs, using the
 * DoubleClick timer to tell a first click from a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;

using WriterManager.Dialogs;
using WriterManager.Glyphs;
using WriterManager.Lists;
using WriterManager.Tools;

namespace WriterManager
{
    public partial class WriterArea : IDisposable
    {
        #region Public Members
        #region Events

        #region OnKeyDown
        /// <summary>
        /// Every branch that does not return early falls through to a shared tail that makes the
        /// caret visible and raises at most one event. Early returns, such as the math path,
        /// web-only dialogs, ReadOnly checks and ignored list toggles, skip that tail, so they
        /// raise no KeyDown event and leave blink visibility unchanged.
        /// </summary>
        public void OnKeyDown(KeyEventOptions e)
        {
            // At the end, canvasChanged decides whether any event is raised, and textChanged picks
            // TextChanged over CanvasChanged. Only the quote commands set textChanged, and they
            // also set canvasChanged.
            bool textChanged, canvasChanged;

            // Math region has focus - if we're here, it's ObjectFocused's event
            if (IsMathFocusedAndActive())
            {
                // The cast assumes that the glyph at ObjectFocused is a MathGlyph whenever
                // IsMathFocusedAndActive returns true.
                MathRegion math = ((MathGlyph)Glyphs[ObjectFocused]).MathRegion;
                // Leaving math editing raises its own CanvasChanged event so the host repaints. It
                // returns before the shared tail.
                if (e.KeyData == (InputKeys.Control | InputKeys.Shift | InputKeys.M))
                {
                    MathEditExit();
                    OnCanvasChanged(new WriterAreaEventArgs("MathEditExit"));
                    return;
                }
                else if (e.KeyData == (InputKeys.Control | InputKeys.G))
                {
                    // The region is viewed through IRegionWithEditableText to reach the
                    // previous-character accessors. The && chain short-circuits, so the region is
                    // repainted only if a character exists before the cursor, has an entry in the
                    // Greek transliteration table, and was replaced. The same c is used as the out
                    // value for both the read and the table lookup.
                    IRegionWithEditableText textmath = math;
                    char c;
                    if (textmath.TryGetPreviousChar(out c) && Transliterator.GreekTransliteration.TryGetValue(c, out c) && textmath.SetPreviousChar(c))
                    {
                        math.PrePainter();
                        math.Invalidate();
                    }
                }
                else if (e.KeyData == (InputKeys.Control | InputKeys.K))
                {
                    // Ctrl+K flips the region's special-characters mode on each press.
                    math.SetSpecCharsMode(!math.IsSpecCharsMode);
                }
                else if (e.KeyData == InputKeys.F8)
                {
                    // F8 toggles rename mode: it stops renaming if renaming is active and starts
                    // it otherwise.
                    if (math.Rename)
                    {
                        math.StopRename();
                    }
                    else
                    {
                        math.StartRename();
                    }
                }
                // Any key in math mode stops here, whether or not it matched. The writer area then
                // does no selection or editing for it and raises no KeyDown event.
                return;
            }
            
            // Both flags start false for the writer-area path, so commands that do not set them
            // cause no event at the end.
            textChanged = false;
            canvasChanged = false;

            // Write Area

            // Trigger mouse-over which breaks when clicking within link
            if (e.KeyCode == (int)InputKeys.ControlKey) // Control key
            {
                ForceCursorChange();
            }
            // Selection
            else if (e.KeyData == KeyboardCommands.SelectToCurrentLineBegin.InputKeys)
            {
                // With nothing selected, InitSelection runs first so that the pivot and selection
                // fields describe the current caret before they are read below.
                if (SelectionLength == 0)
                {
                    InitSelection();
                }

                // With no object focused, the pivot is kept and the end is pulled back to it, so
                // repeated presses still anchor at the same point. With an object focused, the
                // object's SelectionEnd becomes the new pivot and focus is dropped. For example,
                // an object selected as 5..6 gives pivot 6, so the selection runs from the line
                // start to 6 and includes the object.
                if (ObjectFocused == -1)
                {
                    SelectionEnd = SelectionPivot;
                }
                else
                {
                    SelectionPivot = SelectionEnd;
                    ObjectFocused = -1;
                }
                // The start jumps to the first glyph of the line that holds the current start.
                // Example: the line holds glyphs 10..25 and the start is 17, so the start becomes
                // 10; with an end of 17 the length is 7.
                SelectionStart = Lines[Glyphs[SelectionStart].Line].FirstGlyph;
                SelectionLength = SelectionEnd - SelectionStart;
                HideSelection = false;
                Caret.Hide = false; // Unhide the Caret

                MoveCaretToIndex(SelectionStart, false);

                // Only the canvas changed, so the tail raises CanvasChanged and not TextChanged.
                canvasChanged = true;
            }
            else if (e.KeyData == KeyboardCommands.SelectToCurrentLineEnd.InputKeys)
            {
                if (SelectionLength == 0)
                {
                    InitSelection();
                }

                // This mirrors SelectToCurrentLineBegin, but the pivot becomes the start and the
                // end moves forward.
                if (ObjectFocused == -1)
                {
                    SelectionStart = SelectionPivot;
                }
                else
                {
                    SelectionPivot = SelectionStart;
                    ObjectFocused = -1;
                }

                // The line is taken from SelectionEnd, the line where the selection currently
                // ends, and not from the caret.
                LineMetrics currentLine = Lines[Glyphs[SelectionEnd].Line];
                SelectionEnd = currentLine.LastGlyph;
                if (SelectionEnd == currentLine.LastGlyph && currentLine.LastGlyph != Paragraphs[currentLine.ParentIndex].LastGlyph)
                {
                    SelectionEnd += 1;
                }
                SelectionLength = SelectionEnd - SelectionStart;
                HideSelection = false;
                Caret.Hide = false; // Unhide the Caret

                MoveCaretToIndex(SelectionEnd, false);

                canvasChanged = true;
            }
            else if (e.KeyData == KeyboardCommands.SelectToPreviousLine.InputKeys)
            {
                if (SelectionLength == 0)
                {
                    InitSelection();
                }

                // The pivot changes only when an object was focused. Otherwise the anchor from
                // earlier presses is kept, so each press extends or shrinks the selection around
                // it.
                if (ObjectFocused > -1)
                {
                    SelectionPivot = SelectionEnd;
                    ObjectFocused = -1;
                }
                // This is the pivot's column inside its own line. It keeps the horizontal position
                // when the selection jumps to another line.
                int currentPivotOffset = SelectionPivot - Lines[Glyphs[SelectionPivot].Line].FirstGlyph;
                // The target line is counted from the caret's line, so each press moves one more
                // line up from where the caret ended last time.
                int target = Glyphs[Caret.Index].Line - 1;                
                int targetGlyph = target < 0 ? 0 : Math.Min(Lines[target].LastGlyph, Lines[target].FirstGlyph + currentPivotOffset);

                // Start and end are ordered so that SelectionStart <= SelectionEnd, whichever side
                // of the pivot the target lies on.
                if (targetGlyph < SelectionPivot)
                {
                    SelectionStart = targetGlyph;
                    SelectionEnd = SelectionPivot;
                }
                else
                {
                    SelectionStart = SelectionPivot;
                    SelectionEnd = targetGlyph;
                }
                SelectionLength = SelectionEnd - SelectionStart;
                HideSelection = false;
                Caret.Hide = false; // Unhide the Caret

                MoveCaretToIndex(targetGlyph, false);
                Parent.Parent.Insert(string.Empty);
                canvasChanged = true;
            }
            else if (e.KeyData == KeyboardCommands.SelectToNextLine.InputKeys)
            {
                if (SelectionLength == 0)
                {
                    InitSelection();
                }

                if (ObjectFocused > -1)
                {
                    SelectionPivot = SelectionStart;
                    ObjectFocused = -1;
                }
                // The column and pivot logic mirrors SelectToPreviousLine, but the target is the
                // line below the caret.
                int currentPivotOffset = SelectionPivot - Lines[Glyphs[SelectionPivot].Line].FirstGlyph;
                int target = Glyphs[Caret.Index].Line + 1;
                int targetGlyph = target == Lines.Count ? Glyphs.Count - 1 : Math.Min(Lines[target].LastGlyph, Lines[target].FirstGlyph + currentPivotOffset);

                if (targetGlyph < SelectionPivot)
                {
                    SelectionStart = targetGlyph;
                    SelectionEnd = SelectionPivot;
                }
                else
                {
                    SelectionStart = SelectionPivot;
                    SelectionEnd = targetGlyph;
                }
                SelectionLength = SelectionEnd - SelectionStart;
                HideSelection = false;
                Caret.Hide = false; // Unhide the Caret

                MoveCaretToIndex(targetGlyph, false);
                Parent.Parent.Insert(string.Empty);

                canvasChanged = true;
            }
            // Application
            else if (e.KeyData == KeyboardCommands.ShowStatistics.InputKeys)
            {
                // The statistics dialog is desktop-only. In a web application the method returns
                // before the shared tail.
                if (GlobalProfile.IsWebApplication) { return; }
                // The dialog is modal and is disposed by the using block once it closes.
                using (FormStatistics statistics = new FormStatistics(this))
                    statistics.ShowDialog();
            }
            // Document
            else if (!ReadOnly)
            {
                // Caret and selection  moves (non keys reserved for math editing)
                if (e.KeyData == KeyboardCommands.CaretToStart.InputKeys)
                {
                    // The selection is cleared first, so the move that follows is a plain caret
                    // move and not an extension.
                    SelectNone();
                    MoveCaretToStart();
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.CaretToEnd.InputKeys)
                {
                    SelectNone();
                    MoveCaretToEnd();
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.CaretToPreviousParagraph.InputKeys)
                {
                    SelectNone();
                    // The paragraph that contains the caret decides the target.
                    int currentParagraph = GetParagraphIndex(Caret.Index);
                    // In the first paragraph there is no earlier paragraph, so the caret goes to
                    // the document start.
                    if (currentParagraph == 0)
                    {
                        MoveCaretToStart();
                    }
                    else
                    {
                        int target = Paragraphs[currentParagraph].FirstGlyph;
                        // If the caret is not at its paragraph's start, it goes to that start. If
                        // it is already there, it goes to the previous paragraph's start. Example:
                        // paragraph 2 starts at 40 and the caret is at 47, so the caret goes to
                        // 40; from 40 it goes to paragraph 1's first glyph.
                        if (Caret.Index == target)
                        {
                            target = Paragraphs[currentParagraph - 1].FirstGlyph;
                        }
                        // When the target glyph is a line owner, SkipLineOwnerIndex searching
                        // backwards gives another index, and the caret goes to the first glyph of
                        // the paragraph containing that index.
                        if (Glyphs[target].IsLineOwner)
                        {
                            target = Paragraphs[GetParagraphIndex(SkipLineOwnerIndex(target, false))].FirstGlyph;
                        }
                        MoveCaretToIndex(target, false);
                    }

                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.CaretToNextParagraph.InputKeys)
                {
                    SelectNone();
                    int currentParagraph = GetParagraphIndex(Caret.Index);
                    // In the last paragraph there is no next paragraph, so the caret goes to the
                    // end.
                    if (currentParagraph == Paragraphs.Count - 1)
                    {
                        MoveCaretToEnd();
                    }
                    else
                    {
                        // The next paragraph's first glyph is passed through SkipLineOwnerIndex
                        // with true, the forward counterpart of the false used when moving to the
                        // previous paragraph.
                        MoveCaretToIndex(SkipLineOwnerIndex(Paragraphs[currentParagraph + 1].FirstGlyph, true), false);
                    }
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SelectToStart.InputKeys)
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    // The pivot logic matches SelectToCurrentLineBegin, but the start becomes 0,
                    // so the selection covers everything from the document start to the pivot.
                    if (ObjectFocused == -1)
                    {
                        SelectionEnd = SelectionPivot;
                    }
                    else
                    {
                        SelectionPivot = SelectionEnd;
                        ObjectFocused = -1;
                    }
                    SelectionStart = 0;
                    SelectionLength = SelectionEnd - SelectionStart;
                    HideSelection = false;
                    Caret.Hide = false; // Unhide the Caret

                    MoveCaretToStart();

                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SelectToEnd.InputKeys)
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    // The pivot logic matches SelectToCurrentLineEnd.
                    if (ObjectFocused == -1)
                    {
                        SelectionStart = SelectionPivot;
                    }
                    else
                    {
                        SelectionPivot = SelectionStart;
                        ObjectFocused = -1;
                    }

                    // The end is the last glyph index, the same bound that SelectToNextLine uses
                    // on the last line.
                    SelectionEnd = Glyphs.Count - 1;
                    SelectionLength = SelectionEnd - SelectionStart;
                    HideSelection = false;
                    Caret.Hide = false; // Unhide the Caret

                    MoveCaretToEnd();

                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SelectToPreviousParagraphBegin.InputKeys)
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    // The pivot moves only when an object was focused, so repeated presses keep
                    // their anchor.
                    if (ObjectFocused > -1)
                    {
                        SelectionPivot = SelectionEnd;
                        ObjectFocused = -1;
                    }

                    // The caret moves as in CaretToPreviousParagraph, without the line-owner skip,
                    // and the selection is then built from the caret's new index.
                    int currentParagraph = GetParagraphIndex(Caret.Index);
                    if (currentParagraph == 0)
                    {
                        MoveCaretToStart();
                    }
                    else
                    {
                        int target = Paragraphs[currentParagraph].FirstGlyph;
                        if (Caret.Index == target)
                        {
                            MoveCaretToIndex(Paragraphs[currentParagraph - 1].FirstGlyph, false);
                        }
                        else
                        {
                            MoveCaretToIndex(target, false);
                        }
                    }
                    // The selection spans the caret and the pivot in index order. Example: pivot
                    // 50 and caret 12 give start 12, end 50 and length 38.
                    if (Caret.Index < SelectionPivot)
                    {
                        SelectionStart = Caret.Index;
                        SelectionEnd = SelectionPivot;
                    }
                    else
                    {
                        SelectionStart = SelectionPivot;
                        SelectionEnd = Caret.Index;
                    }
                    SelectionLength = SelectionEnd - SelectionStart;

                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SelectToNextParagraphBegin.InputKeys)
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    if (ObjectFocused > -1)
                    {
                        SelectionPivot = SelectionStart;
                        ObjectFocused = -1;
                    }

                    // The caret moves as in CaretToNextParagraph, without the line-owner skip, and
                    // the selection is built around the pivot from the new caret index.
                    int currentParagraph = GetParagraphIndex(Caret.Index);
                    if (currentParagraph == Paragraphs.Count - 1)
                    {
                        MoveCaretToEnd();
                    }
                    else
                    {
                        MoveCaretToIndex(Paragraphs[currentParagraph + 1].FirstGlyph, false);
                    }

                    if (Caret.Index < SelectionPivot)
                    {
                        SelectionStart = Caret.Index;
                        SelectionEnd = SelectionPivot;
                    }
                    else
                    {
                        SelectionStart = SelectionPivot;
                        SelectionEnd = Caret.Index;
                    }
                    SelectionLength = SelectionEnd - SelectionStart;

                    canvasChanged = true;
                }
                // Editing
                else if (e.KeyData == KeyboardCommands.RemoveWord.InputKeys) // Removes a word backwards
                {
                    if (SelectionLength == 0)
                    {
                        // Deletion is bounded by the caret's paragraph. The scans below never pass
                        // its FirstGlyph or its LastGlyph.
                        LineMetrics currentParagraph = Paragraphs[GetParagraphIndex(Caret.Index)];

                        int initialIndex = Caret.Index;
                        // At the start of a paragraph, delete a single unit instead.
                        if (initialIndex == currentParagraph.FirstGlyph)
                        {
                            // At the paragraph start, only the one glyph before the caret is
                            // selected and deleted. At index 0 nothing happens.
                            if (initialIndex > 0)
                            {
                                SelectionStart = initialIndex - 1;
                                SelectionEnd = initialIndex;
                                SelectionLength = 1;
                                OnCommandSend("DELETE");
                            }
                        }
                        else
                        {
                            // The backward scan first passes over whitespace, punctuation,
                            // separator and symbol glyphs just before the caret. spaceMet becomes
                            // true at the first other character, and the scan stops at the next
                            // such glyph, leaving initialIndex at the word start. Only the first
                            // character of each glyph's Text is tested. Example: for "ab cd, "
                            // with the caret at 7, the scan passes the space and comma, then "d"
                            // and "c", and stops before the space, giving 3.
                            bool spaceMet = false;
                            for (; initialIndex > currentParagraph.FirstGlyph; --initialIndex)
                            {
                                char c = Glyphs[initialIndex-1].Text[0];
                                if (char.IsWhiteSpace(c) 
                                    || char.IsPunctuation(c)
                                    || char.IsSeparator(c)
                                    || char.IsSymbol(c))
                                {
                                    if (spaceMet)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    spaceMet = true;
                                }
                            }
                            // If only separators lie between the caret and the paragraph start, no
                            // word was found and nothing is deleted.
                            if (spaceMet)
                            {
                                // The forward scan removes the rest of the word and any whitespace
                                // after it. It stops at the first glyph that is not whitespace and
                                // follows whitespace, or at punctuation, separator or symbol
                                // glyphs. The flag starts true when a space precedes the caret, so
                                // a word that starts at the caret is kept. Example: in "ab|cd ef"
                                // the scan runs to 5, so 0..5 ("abcd ") is deleted.
                                int currentIndex = Caret.Index;
                                bool spaceActingBefore = currentIndex > 0 && Glyphs[currentIndex-1].TextType == TextType.WhiteSpace;
                                for (; currentIndex < currentParagraph.LastGlyph; ++currentIndex)
                                {
                                    if (Glyphs[currentIndex].TextType == TextType.WhiteSpace)
                                    {
                                        spaceActingBefore = true;
                                    }
                                    else
                                    {
                                        char c = Glyphs[currentIndex].Text[0];
                                        if (spaceActingBefore
                                            || char.IsPunctuation(c)
                                            || char.IsSeparator(c)
                                            || char.IsSymbol(c))
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (initialIndex == currentIndex && currentIndex < currentParagraph.LastGlyph)
                                {
                                    currentIndex += 1;
                                }
                                // The range initialIndex..currentIndex becomes the selection, and
                                // DELETE removes it through the normal command path.
                                SelectionStart = initialIndex;
                                SelectionEnd = currentIndex;
                                SelectionLength = currentIndex - initialIndex;
                                OnCommandSend("DELETE");
                            }
                        }
                    }
                    else
                    {
                        // An existing selection is deleted as it is, with no word scan.
                        OnCommandSend("DELETE");
                    }
                }
                // Format
                else if (e.KeyData == KeyboardCommands.Bold.InputKeys)
                {
                    // Format commands leave canvasChanged false, so the shared tail raises no
                    // KeyDown event for them.
                    ChangeFontStyle(Features.Bold);
                }
                else if (e.KeyData == KeyboardCommands.Italic.InputKeys)
                {
                    ChangeFontStyle(Features.Italic);
                }
                else if (e.KeyData == KeyboardCommands.Underline.InputKeys)
                {
                    ChangeFontStyle(Features.Underline);
                }
                else if (e.KeyData == KeyboardCommands.Strikethrough.InputKeys)
                {
                    ChangeFontStyle(Features.Strikethrough);
                }
                else if (e.KeyData == KeyboardCommands.Overline.InputKeys)
                {
                    ChangeFontStyle(Features.Overline);
                }
                else if (e.KeyData == KeyboardCommands.Subscript.InputKeys)
                {
                    ChangeFontStyle(Features.Subscript);
                }
                else if (e.KeyData == KeyboardCommands.Superscript.InputKeys)
                {
                    ChangeFontStyle(Features.Superscript);
                }
                else if (e.KeyData == KeyboardCommands.FontShrink.InputKeys)
                {
                    // FontShrink and FontShrinkOne call the same helper and differ only in the
                    // flag passed; FontGrow and FontGrowOne are paired the same way.
                    FontSizeShrink(true);
                }
                else if (e.KeyData == KeyboardCommands.FontGrow.InputKeys)
                {
                    FontSizeGrow(true);
                }
                else if (e.KeyData == KeyboardCommands.FontShrinkOne.InputKeys)
                {
                    FontSizeShrink(false);
                }
                else if (e.KeyData == KeyboardCommands.FontGrowOne.InputKeys)
                {
                    FontSizeGrow(false);
                }
                else if (e.KeyData == KeyboardCommands.LeftAlignment.InputKeys)
                {
                    ChangeAlignment(Features.LeftAlignment);
                }
                else if (e.KeyData == KeyboardCommands.CenterAlignment.InputKeys)
                {
                    ChangeAlignment(Features.CenterAlignment);
                }
                else if (e.KeyData == KeyboardCommands.RightAlignment.InputKeys)
                {
                    ChangeAlignment(Features.RightAlignment);
                }
                else if (e.KeyData == KeyboardCommands.JustifyAlignment.InputKeys)
                {
                    ChangeAlignment(Features.JustifyAlignment);
                }
                else if (e.KeyData == KeyboardCommands.IndentDecrease.InputKeys)
                {
                    if (ReadOnly) { return; }
                    IndentDecrease();
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.IndentIncrease.InputKeys)
                {
                    if (ReadOnly) { return; }
                    IndentIncrease();
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.OrderedList.InputKeys)
                {
                    // While a single list item (not a branch) is active, the toggle is ignored and
                    // the method returns early. Otherwise the first configured ordered style is
                    // used.
                    if (ActiveListItem != null && !IsListBranchActive) { return; }
                    ToggleList<OrderedListStyle>(WriterEnvironment.OrderedListStyles[0], true);
                }
                else if (e.KeyData == KeyboardCommands.OrderedListDialog.InputKeys)
                {
                    this.ListEdit<OrderedListStyle>();
                }
                else if (e.KeyData == KeyboardCommands.OrderedListIndexDialog.InputKeys)
                {
                    ListIndexEdit();
                }
                else if (e.KeyData == KeyboardCommands.UnorderedList.InputKeys)
                {
                    if (ActiveListItem != null && !IsListBranchActive) { return; }
                    // The guard and style choice match the ordered-list toggle, using the first
                    // unordered style.
                    ToggleList<UnorderedListStyle>(WriterEnvironment.UnorderedListStyles[0], true);
                }
                else if (e.KeyData == KeyboardCommands.UnorderedListDialog.InputKeys)
                {
                    this.ListEdit<UnorderedListStyle>();
                }
                else if (e.KeyData == KeyboardCommands.ListMarkerSelect.InputKeys)
                {
                    // The paragraph is taken from the selection start when text is selected, and
                    // from the caret otherwise.
                    int pi = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
                    ListNode node = Paragraphs[pi].ListAttributes;
                    if (node != null)
                    {
                        // Branch state is read before the selection changes, so that each press
                        // flips it.
                        bool wasBranchActive = IsListBranchActive;
                        // An existing selection collapses to its start; otherwise only the
                        // template style is refreshed. This matches a click on a list marker in
                        // OnMouseDown.
                        if (SelectionLength > 0)
                        {
                            MoveCaretToIndex(SelectionStart, false);
                            SelectNone();
                        }
                        else
                        {
                            UpdateTemplateStyle();
                        }
                        ActiveListItem = node;
                        // Each press toggles between the whole branch and the single item.
                        // Example: with no marker active, the first press activates the branch.
                        IsListBranchActive = !wasBranchActive;
                        // The caret is hidden while a list marker is active, as in the
                        // marker-click path.
                        Caret.Hide = true;
                        canvasChanged = true;
                    }
                }
                else if (e.KeyData == KeyboardCommands.CleanFormat.InputKeys)
                {
                    CleanFormat();
                }
                else if (e.KeyData == KeyboardCommands.CopyFormat.InputKeys)
                {
                    // Only sets a flag. The copied format is applied to the next selection made
                    // with the mouse (OnMouseUp), or on the next click on a list marker
                    // (OnMouseDown).
                    CopyFormat = true;
                }
                else if (e.KeyData == KeyboardCommands.HyperlinkEdit.InputKeys)
                {
                    HyperlinkDialog();
                }
                else if (e.KeyData == KeyboardCommands.GreekTransliteration.InputKeys)
                {
                    ToggleGreek();
                }
                else if (e.KeyData == KeyboardCommands.DecimalConverter.InputKeys)
                {
                    ToggleDecimal();
                }
                else if (e.KeyData == KeyboardCommands.HexadecimalConverter.InputKeys)
                {
                    ToggleHexadecimal();
                }
                else if (e.KeyData == KeyboardCommands.SpellCheckDialog.InputKeys)
                {
                    SpellCheckDialog();
                }
                else if (e.KeyData == KeyboardCommands.SpellCheckWaves.InputKeys)
                {
                    ToggleSpellCheck();
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SpellCheckThesaurus.InputKeys)
                {
                    ThesaurusDialog();
                }
                else if (e.KeyData == KeyboardCommands.MathEdit.InputKeys)
                {
                    MathEdit();
                }
                else if (e.KeyData == KeyboardCommands.CopyMathML.InputKeys
                    && ObjectFocused > -1
                    && Glyphs[ObjectFocused] is MathGlyph)
                {
                    // This branch is reached only when an object is focused and it is a MathGlyph;
                    // && short-circuits, so Glyphs is never indexed with -1. Otherwise the key
                    // falls through to the later branches.
                    MathRegion math = ((MathGlyph)Glyphs[ObjectFocused]).MathRegion;
                    // The clipboard text is an XML document: a declaration, a math root in the
                    // MathML namespace, the region's ToString() text inside an XML comment, the
                    // converted terms, and the closing tag.
                    StringBuilder MathML = new StringBuilder();
                    MathML.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    MathML.AppendLine("<math xmlns=\"http://www.w3.org/1998/Math/MathML\">");
                    MathML.AppendLine(String.Format("<!-- {0} -->", math.ToString()));
                    MathML.AppendLine(Tools.MathML.ToMathML(math.Terms, SessionProfile));
                    MathML.Append("</math>");

                    // The text is placed on the Windows Forms clipboard directly, not through an
                    // IClipboardManager.
                    System.Windows.Forms.Clipboard.SetText(MathML.ToString());
                }
                else if (e.KeyData == KeyboardCommands.FieldEdit.InputKeys)
                {
                    FieldDialog();
                }
                else if (e.KeyData == KeyboardCommands.Tabulation.InputKeys)
                {
                    // Tab and the two dashes go through OnCommandSend like typed input, so they
                    // follow the same insertion path.
                    OnCommandSend("TAB");
                }
                else if (e.KeyData == KeyboardCommands.EnDash.InputKeys)
                {
                    OnCommandSend("–");
                }
                else if (e.KeyData == KeyboardCommands.EmDash.InputKeys)
                {
                    OnCommandSend("—");
                }
                else if (e.KeyData == KeyboardCommands.PrimaryQuotes.InputKeys)
                {
                    if (SelectionLength > 0)
                    {
                        int oldStart = SelectionStart;
                        int oldEnd = SelectionEnd;

                        List<Glyph> open = StringToGlyphs(WriterEnvironment.PrimaryQuotes[0]);
                        List<Glyph> close = StringToGlyphs(WriterEnvironment.PrimaryQuotes[1]);

                        // Expected shift of the old end after both quotes are inserted. Each list
                        // ends with a terminator that InsertGlyphs drops, hence the -2. For
                        // example, with one glyph each, newLength = 2 + 2 - 2 = 2, so the caret
                        // goes after the closing quote.
                        int newLength = open.Count + close.Count - 2;

                        // A combining first glyph placed after a Normal glyph counts one less
                        // toward the shift. Example: with one-glyph quotes and a combining opening
                        // quote after a letter, newLength = 2 - 1 = 1. The closing quote's test
                        // reads the glyph before oldEnd before anything is inserted.
                        if (open.Count > 0
                            && open[0].TextType == TextType.Combining
                            && oldStart > 0
                            && Glyphs[oldStart-1].TextType == TextType.Normal)
                        {
                            newLength -= 1;
                        }
                        if (close.Count > 0
                            && close[0].TextType == TextType.Combining
                            && oldEnd > 0
                            && Glyphs[oldEnd-1].TextType == TextType.Normal)
                        {
                            newLength -= 1;
                        }

                        // The closing quote is inserted first, at oldEnd, and the opening quote
                        // second, at oldStart. Insertion at oldEnd leaves oldStart unchanged,
                        // whereas inserting the opening quote first would shift oldEnd.
                        SelectNone();
                        Caret.Index = oldEnd;
                        InsertGlyphs(close);
                        Caret.Index = oldStart;
                        InsertGlyphs(open);

                        // The caret ends after the closing quote, at the old end plus the computed
                        // shift.
                        MoveCaretToIndex(oldEnd + newLength, false);
                    }
                    else
                    {
                        // With no selection, both quotes are inserted together, and the caret
                        // moves back by the closing string's Length so it sits between them.
                        // Example: one-character quotes leave the caret just after the opening
                        // quote.
                        InsertPlainText(WriterEnvironment.PrimaryQuotes[0] + WriterEnvironment.PrimaryQuotes[1]);
                        Caret.Index -= WriterEnvironment.PrimaryQuotes[1].Length;
                    }
                    // Both flags are set, so the tail raises TextChanged.
                    textChanged = true;
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.SecondaryQuotes.InputKeys)
                {
                    if (SelectionLength > 0)
                    {
                        int oldStart = SelectionStart;
                        int oldEnd = SelectionEnd;

                        List<Glyph> open = StringToGlyphs(WriterEnvironment.SecondaryQuotes[0]);
                        List<Glyph> close = StringToGlyphs(WriterEnvironment.SecondaryQuotes[1]);

                        // The shift computation, insertion order and caret placement are the same
                        // as for primary quotes, using the secondary pair.
                        int newLength = open.Count + close.Count - 2;
                        if (open.Count > 0
                            && open[0].TextType == TextType.Combining
                            && oldStart > 0
                            && Glyphs[oldStart-1].TextType == TextType.Normal)
                        {
                            newLength -= 1;
                        }
                        if (close.Count > 0
                            && close[0].TextType == TextType.Combining
                            && oldEnd > 0
                            && Glyphs[oldEnd-1].TextType == TextType.Normal)
                        {
                            newLength -= 1;
                        }
                        SelectNone();
                        Caret.Index = oldEnd;
                        InsertGlyphs(close);
                        Caret.Index = oldStart;
                        InsertGlyphs(open);

                        MoveCaretToIndex(oldEnd + newLength, false);
                    }
                    else
                    {
                        InsertPlainText(WriterEnvironment.SecondaryQuotes[0] + WriterEnvironment.SecondaryQuotes[1]);
                        Caret.Index -= WriterEnvironment.SecondaryQuotes[1].Length;
                    }
                    textChanged = true;
                    canvasChanged = true;
                }
                else if (e.KeyData == KeyboardCommands.ShowCommands.InputKeys)
                {
                    // Like the statistics dialog, the commands dialog and toolbar are desktop-only
                    // and return early in a web application.
                    if (GlobalProfile.IsWebApplication) { return; }
                    using (FormCommands commands = new FormCommands())
                        commands.ShowDialog();
                }
                else if (e.KeyData == KeyboardCommands.ShowToolbar.InputKeys)
                {
                    if (GlobalProfile.IsWebApplication) { return; }
                    WriterEnvironment.ShowToolbar(this);
                }
            }
            // Every key press that reaches this point makes the caret visible immediately.
            Caret.IsBlinkVisible = true;
            // At most one event is raised per key press, and TextChanged takes precedence over
            // CanvasChanged.
            if (canvasChanged)
            {
                if (textChanged)
                {
                    OnTextChanged(new WriterAreaEventArgs("KeyDown"));
                }
                else
                {
                    OnCanvasChanged(new WriterAreaEventArgs("KeyDown"));
                }
            }
        }
        #endregion
        #region OnKeyUp
        /// <summary>
        /// In math mode, every key release is forwarded to the region. The math glyph is then
        /// re-measured and its paragraph re-laid out, and TextChanged is raised whether or not the
        /// key changed anything.
        /// </summary>
        public void OnKeyUp(KeyEventOptions e)
        {
            if (IsMathFocusedAndActive())
            {
                MathGlyph mathGlyph = (MathGlyph)Glyphs[ObjectFocused];
                mathGlyph.MathRegion.OnKeyUp(e);
                UpdateGlyphSize(ObjectFocused);
                // The paragraph is found through the glyph's line, whose ParentIndex is the owning
                // paragraph.
                int paragraphIndex = Lines[Glyphs[ObjectFocused].Line].ParentIndex;
                // The same index is passed as both bounds, so only the math glyph's paragraph is
                // updated.
                UpdateParagraphs(paragraphIndex, paragraphIndex, 0);
                OnTextChanged(new WriterAreaEventArgs("MathKeyUp"));
                return;
            }

            // This restarts the blink timer that OnMouseDown stops.
            Caret.Blink.Start();
            // Control key fix to hide the math border whenever this key is released
            if (e.KeyCode == (int)InputKeys.ControlKey) // Control key
            {
                ForceCursorChange();
            }
        }
        #endregion
        #region OnMouseDown
        /// <summary>
        /// Sets the active text location
        /// </summary>
        /// <param name="e">Event args</param>
        public void OnMouseDown(MouseEventOptions e)
        {
            // A pending spell-check placeholder has its paragraph rechecked before the click moves
            // the caret.
            if (SpellCheckPlaceholder > -1)
            {
                int paragraphIndex = GetParagraphIndex(SpellCheckPlaceholder);
                UpdateSpellCheck(paragraphIndex, paragraphIndex);
            }

            // With DisableOuterClicks set, a click outside BoundingBox only removes focus,
            // repaints and returns.
            if (DisableOuterClicks)
            {
                if (!BoundingBox.Contains((int)e.Location.X, (int)e.Location.Y))
                {
                    Focused = false;
                    OnCanvasChanged(new WriterAreaEventArgs("MouseDown"));
                    return;
                }
            }

            // MouseDown records a press only if the area was already focused before this click;
            // Focused is set true later.
            MouseDown = focused;
            DragText = false;
            HideSelection = false;
            Caret.Hide = false; // Unhide the Caret
            // Stopping the timer keeps the caret shown while the button is held. OnKeyUp restarts
            // it.
            Caret.Blink.Stop(); // Stop the timer so the user can see it
            Caret.IsBlinkVisible = true;

            // The click is converted to area-local coordinates by removing the bounding-box
            // origin, padding and margin. Example: e.X 120, box X 100, padding 4 and margin 6 give
            // x = 10.
            float x = e.Location.X - BoundingBox.Location.X - Padding.Left - Margin.Left;
            float y = e.Location.Y - BoundingBox.Location.Y - Padding.Top - Margin.Top;

            // The previous list item and its branch state are saved before the caret moves,
            // because CopyFormat applies that item's style to the marker clicked now.
            ListNode previousListItem = ActiveListItem;
            bool wasBranchActive = IsListBranchActive;

            MoveCaretToPoint(x, y);

            // The caret index after the move is kept as caretIndex. The drag check below compares
            // it with the selection.
            int caretIndex = this.Caret.Index;
            // Check to see if marker was selected
            LineMetrics cl = Lines[this.Caret.Line];
            // A marker can be hit only when the caret's paragraph is a list item and x lies left
            // of the right bound of the line's first glyph.
            if (Paragraphs[cl.ParentIndex].ListAttributes != null && x < this.Glyphs[cl.FirstGlyph].VisibleRightBound)
            {
                // Marker selection code
                ListNode ln = Paragraphs[cl.ParentIndex].ListAttributes;
                // The marker's hit area is its stored location and the size of its marker.
                System.Drawing.RectangleF marker = new System.Drawing.RectangleF(ln.MarkerLocation, ln.Marker.Size);
                // If we are within the marker boundaries, enter editing (Blink effect does not apply here)
                if (marker.Contains(x, y))
                {
                    bool textChanged = false;
                    // End text and selection intialization for list selection
                    if (SelectionLength > 0)
                    {
                        // As with the keyboard marker command, an existing selection collapses to
                        // its start; otherwise only the template style is refreshed.
                        MoveCaretToIndex(SelectionStart, false);
                        SelectNone();
                    }
                    else
                    {
                        UpdateTemplateStyle();
                    }
                    // Set the list marker
                    ActiveListItem = ln;
                    // Manage single- or double-clicks
                    if (!DoubleClick.Enabled)
                    {
                        // A click while the DoubleClick timer is off activates the whole branch
                        // and starts the timer. A click while the timer is still running selects
                        // only this item.
                        IsListBranchActive = true;
                        DoubleClick.Start();
                    }
                    else
                    {
                        IsListBranchActive = false;
                    }
                    // Apply style of active list item
                    if (CopyFormat && previousListItem != null)
                    {
                        // If the previous item was active alone, its Style is cloned and its
                        // context removed. If its branch was active, its Style.Context is cloned.
                        // The copy's context is then set to a clone of itself.
                        ListMarkerStyle mrk = !wasBranchActive ? previousListItem.Style.Clone() : previousListItem.Style.Context.Clone();
                        if (!wasBranchActive)
                        {
                            mrk.RemoveContext();
                        }
                        mrk.SetContext(mrk.Clone());
                        // A single item gets the style directly. For a branch, every sibling that
                        // has a paragraph (ParagraphIndex > -1) gets its own clone, and
                        // ListBranchSync then updates the branch.
                        if (!IsListBranchActive)
                        {
                            ActiveListItem.Style = mrk;
                        }
                        else
                        {
                            foreach (ListNode sibling in ln.Parent.Children)
                            {
                                if (sibling.ParagraphIndex > -1)
                                {
                                    sibling.Style = mrk.Clone();
                                }
                            }
                        }
                        ListBranchSync(ln.ParagraphIndex);
                        textChanged = true;
                    }
                    // Always gain focus
                    Focused = true;
                    // After a marker click the caret is hidden, MouseDown is cleared so no drag
                    // starts, and the CopyFormat flag is used up.
                    Caret.Hide = true;
                    MouseDown = false;
                    CopyFormat = false;
                    if (textChanged)
                    {
                        OnTextChanged(new WriterAreaEventArgs("MouseDownListMarker"));
                    }
                    else
                    {
                        OnCanvasChanged(new WriterAreaEventArgs("MouseDownListMarker"));
                    }
                    return;
                }
            }
            // Any click off a marker clears the active list item.
            ActiveListItem = null;
            IsListBranchActive = false;

            // Intialize Object selection
            int previousObjectFocused = this.ObjectFocused;
            // glyphAtPoint is the glyph under the point and is used to hit-test objects. It may
            // differ from caretIndex.
            int glyphAtPoint = GetGlyphFromPoint(x, y);
            // Reset object selection
            int foHandle = -1;

            // Check for math - this will handle when a MathGlyph exists in the specified index and if the mouse location exists where there is a MathGlyph
            if (Glyphs[glyphAtPoint] is MathGlyph)
            {
                // The math hit box starts one pixel right of the glyph and is 4 pixels smaller
                // than BaseSize in each dimension. Example: a glyph at (50, 20) with a base of
                // 40x30 gives Rectangle(51, 20, 36, 26).
                MathRegion mr = ((MathGlyph)Glyphs[glyphAtPoint]).MathRegion;
                // Inverse of the main mathglyph drawing bounding box
                System.Drawing.Rectangle mrbb = new System.Drawing.Rectangle(Glyphs[glyphAtPoint].X + 1, Glyphs[glyphAtPoint].Y, mr.BaseSize.Width - 4, mr.BaseSize.Height - 4);
                // If new index (glyphAtPoint) has a math glyph and contains the mouse's coordinates, set the object focused index
                if (mrbb.Contains((int)x, (int)y))
                {
                    foHandle = glyphAtPoint;
                }
            }
            else if (Glyphs[glyphAtPoint] is FieldGlyph)
            {
                // The field hit box is the glyph inflated by one pixel on every side.
                System.Drawing.Rectangle fgrb = new System.Drawing.Rectangle(Glyphs[glyphAtPoint].X - 1, Glyphs[glyphAtPoint].Y - 1, Glyphs[glyphAtPoint].Width + 2, Glyphs[glyphAtPoint].Height + 2);
                if (fgrb.Contains((int)x, (int)y))
                {
                    foHandle = glyphAtPoint;
                }
            }
            // Break double-click task if we're clicking off math
            if (previousObjectFocused != -1 && foHandle != previousObjectFocused)
            {
                // When focus leaves an object, the timer is stopped and the selection cleared, so
                // a quick second click elsewhere does not count as a double click.
                DoubleClick.Stop();
                SelectNone();
            }
            // We are entering text space, no longer focused on math glyph - decides an object target
            ObjectFocused = foHandle;
            // Double click action
            if (DoubleClick.Enabled)
            {
                // Run the math region double-click
                if (foHandle > -1)
                {
                    // The object is activated on the second click: the caret is hidden and the
                    // template style refreshed before the object is handled.
                    this.Caret.Hide = true;
                    HideSelection = true; // Hide the Selection markers
                    UpdateTemplateStyle();
                    if (Glyphs[foHandle] is MathGlyph)
                    {
                        // Pass the same mouse down event to the math region
                        RegionBase mr = ((MathGlyph)Glyphs[foHandle]).MathRegion;
                        mr.Focused = true;
                        // The X/Y needs to be modified not by fl.X/fl.Y, but foHandle.X/Y instead
                        // The X/Y also needs to be modified for offsets that might result from toolbox handles at the writer area
                        float new_x = e.X - this.Glyphs[foHandle].X - this.Padding.Left - this.Margin.Left;
                        float new_y = e.Y - this.Glyphs[foHandle].Y - this.Padding.Top - this.Margin.Top;
                        if (this.DockPoint != WriterManager.DockPoint.TopLeftBoundingBox)
                        {
                            System.Drawing.PointF off = Handles[this.DockPoint];
                            new_x += off.X;
                            new_y += off.Y;
                        }
                        // The math region receives the click with the same button and click count,
                        // in coordinates relative to the glyph.
                        mr.OnMouseDown(new MouseEventOptions(e.Button, e.Clicks, new_x, new_y, 0));
                        // Shift variables in an artificial expanded selection of one object 
                        ObjectActive = ObjectFocused;
                        // The math glyph becomes a one-glyph selection [ObjectFocused,
                        // ObjectFocused + 1), with the pivot at its start and the caret after it.
                        SelectionStart = ObjectFocused;
                        SelectionEnd = SelectionStart + 1;
                        SelectionLength = 1;
                        SelectionPivot = SelectionStart;
                        this.Caret.Index = SelectionEnd;
                    }
                    else if (Glyphs[foHandle] is FieldGlyph)
                    {
                        // Double-clicking a field opens its dialog, then clears the selection and
                        // puts the caret after the field.
                        FieldDialog();
                        SelectNone();
                        this.Caret.Index = glyphAtPoint + 1;
                    }
                    DragText = false;
                    MouseDown = false;
                    OnCanvasChanged(new WriterAreaEventArgs("DoubleClickObject"));
                }// Run the text box double-click
                else if (Glyphs.Count > 1)
                {
                    // A text double-click selects through DoubleClickSelect only when more than
                    // one glyph exists.
                    DoubleClickSelect();
                }
            }// Run the single-click
            else
            {
                // Start the timer for double-click on single-click
                DoubleClick.Start();
                // Run the math box click - only when a math box has a non-negative value
                if (foHandle > -1)
                {
                    // IsMathFocusedAndActive below already sees the new ObjectFocused, so only a
                    // click on an active math region is forwarded.
                    this.Caret.Hide = true;
                    // Checks to see if we are actively editing math and that math has focus
                    if (IsMathFocusedAndActive())
                    {
                        MathRegion mr = ((MathGlyph)Glyphs[ObjectFocused]).MathRegion;
                        HideSelection = true; // Hide the Selection markers

                        // The X/Y needs to be modified not by fl.X/fl.Y, but foHandle.X/Y instead
                        // The X/Y also needs to be modified for offsets that might result from toolbox handles at the writer area
                        float new_x = e.X - this.Glyphs[foHandle].X - this.Padding.Left - this.Margin.Left;
                        float new_y = e.Y - this.Glyphs[foHandle].Y - this.Padding.Top - this.Margin.Top;
                        if (this.DockPoint != WriterManager.DockPoint.TopLeftBoundingBox)
                        {
                            System.Drawing.PointF off = Handles[this.DockPoint];
                            new_x += off.X;
                            new_y += off.Y;
                        }
                        mr.OnMouseDown(new MouseEventOptions(e.Button, e.Clicks, new_x, new_y, 0));
                        UpdateTemplateStyle();
                        OnCanvasChanged(new WriterAreaEventArgs("MouseDownMath")); // This Event only later leads to draw the new highlighted item
                        return;
                    }
                    // Object - Target selection - only applied if setting pivot point
                    DragText = focused; // Do not drag if the control was not already focused
                    // The object becomes a fresh one-glyph selection when nothing is selected,
                    // when the same object is clicked again, or when the click lies outside the
                    // current selection. A click on an object inside a larger selection keeps that
                    // selection for dragging.
                    if (SelectionLength == 0 || previousObjectFocused == foHandle || glyphAtPoint < SelectionStart || glyphAtPoint >= SelectionEnd)
                    {
                        SelectionStart = glyphAtPoint;
                        SelectionEnd = glyphAtPoint + 1;
                        this.Caret.Index = SelectionEnd; // Setting the Pivot to the New Index only causes "reverse" selection
                        SelectionLength = 1;
                        HideSelection = true; // Hide the Selection markers
                    }
                }// Run the text box click
                else
                {
                    if (previousObjectFocused != -1)
                    {
                        // Leaving an object clears its one-glyph selection.
                        SelectNone();
                    }
                    // Hyper link intialization for the mouse down event
                    if (focused && !Glyphs[glyphAtPoint].IsObject && HoverLink < 0 && Hyperlinks.Count > 0 && glyphAtPoint != Lines[Glyphs[glyphAtPoint].Line].LastGlyph)
                    {
                        // The clicked glyph's link is recorded as HoverLink only when the area is
                        // focused, the glyph is not an object, no link is hovered yet, links
                        // exist, and the glyph is not its line's last glyph.
                        HoverLink = Glyphs[glyphAtPoint].LinkIndex;
                    }

                    // A click inside an existing selection (both ends inclusive, using the caret
                    // index after the move) starts a text drag. Any other click starts a new
                    // selection at the caret.
                    if (SelectionLength != 0 && caretIndex >= SelectionStart && caretIndex <= SelectionEnd)
                    {
                        DragText = true;
                    }
                    else
                    {
                        InitSelection();
                    }
                }
            }
            // Every click that reaches this point focuses the area, refreshes the template style
            // and raises CanvasChanged.
            Focused = true;
            UpdateTemplateStyle();
            OnCanvasChanged(new WriterAreaEventArgs("MouseDown"));
        }
        #endregion
        #endregion
        #endregion
    }
}
