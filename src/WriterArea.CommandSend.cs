/*
 * Turns command strings and typed text into caret moves, selection changes and edits of the glyph
 * list, and raises the area's change events. OnCommandSend sends input to a focused active math
 * region if there is one. Otherwise it records the input in KeyboardBuffer and dispatches on named
 * commands such as SELECTALL, HOME, END, the shifted and Ctrl arrows, LEFT, RIGHT, backspace,
 * DELETE, ENTER and TAB; anything else is inserted as text. Edits that change glyphs call
 * UpdateParagraphs with the affected paragraph range and the change in glyph count, then
 * UpdateSpellCheck. Text-changing paths end in OnTextChanged, which refreshes the serialization
 * cache and then calls OnCanvasChanged; most paths that only move the caret or selection end in
 * OnCanvasChanged alone. OnCanvasChanged raises SizeChanged first whenever SizeOutdated is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using NHunspell;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;
using WriterManager;
using WriterManager.Glyphs;
using WriterManager.Lists;
using WriterManager.Tools;
using Keys = System.Windows.Forms.Keys;

namespace WriterManager
{
    #region WriterArea (Class)

    public partial class WriterArea : IDisposable
    {
        #region Private Methods
        /// <summary>
        /// Width and height are the absolute differences of the two points' coordinates, so the
        /// argument order does not matter; for (10,5) and (4,9) the size is 6 by 4.
        /// </summary>
        private SizeF GetBoundsSize(PointF p1, PointF p2)
        {
            return new SizeF(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }

        /// <summary>
        /// Takes the larger value in each dimension, giving a size that covers both inputs; 3x8 and
        /// 5x2 give 5x8.
        /// </summary>
        private SizeF GetBoundsSize(SizeF s1, SizeF s2)
        {
            return new SizeF(Math.Max(s1.Width, s2.Width), Math.Max(s1.Height, s2.Height));
        }
        #endregion


        #region Events
        /// <summary>
        /// Raised by OnCanvasChanged, which OnTextChanged also calls, so a text edit raises
        /// TextChanged and then this event.
        /// </summary>
        public event WriterAreaEventHandler CanvasChanged;
        /// <summary>
        /// Raised by OnSizeChanged, which OnCanvasChanged calls only while SizeOutdated is set.
        /// </summary>
        public event WriterAreaEventHandler SizeChanged;
        public event WriterAreaEventHandler TextChanged;
        #region Protected

        #region Events
        /// <summary>
        /// When the size is marked stale, SizeChanged fires before CanvasChanged, so CanvasChanged
        /// handlers already see SizeOutdated cleared.
        /// </summary>
        protected virtual void OnCanvasChanged(WriterAreaEventArgs e)
        {
            if (SizeOutdated)
            {
                OnSizeChanged(e);
            }

            CanvasChanged?.Invoke(this, e);
        }

        protected virtual void OnSizeChanged(WriterAreaEventArgs e)
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, e);
            }

            // Cleared even when no handler is attached, so a pending size notice is dropped rather
            // than kept for a later subscriber.
            SizeOutdated = false;
        }

        /// <summary>
        /// Refreshes the cached HTML before any handler runs, so a TextChanged handler that reads
        /// SerializationContext.Cache sees the edited text. It then raises CanvasChanged too, so
        /// callers raise only this one for text edits.
        /// </summary>
        protected virtual void OnTextChanged(WriterAreaEventArgs e)
        {
            if (this.SerializationContext.CacheEnabled)
            {
                // While caching is enabled, the whole area is serialized again on every text
                // change, including each typed character.
                this.SerializationContext.Cache = this.ToHTML(false); // serialize on demand            	
            }
            
            TextChanged?.Invoke(this, e);

            OnCanvasChanged(e);
        }
        #endregion
        #endregion

        #region Public

        #region Events
        #region Paint
        /// <summary>
        /// When the area is not focused, drawing is preceded by hiding the caret, switching off
        /// format copying and resetting HoverLink to -1, so an unfocused area paints without these
        /// interactive marks.
        /// </summary>
        public void OnPaint(SMath.Manager.PaintEventOptions e)
        {
            if (!Focused)
            {
                Caret.Hide = true;
                CopyFormat = false;
                HoverLink = -1;
            }

            // The drawing origin is the clip rectangle's corner shifted by the bounding box
            // position; a clip at (0,0) and a box at (20,30) start drawing at (20,30).
            float x = e.ClipRectangle.X + BoundingBox.Location.X;
            float y = e.ClipRectangle.Y + BoundingBox.Location.Y;
            // Draw works on a GDI+ Graphics, so it is taken out of the paint options with Unwrap.
            this.Draw(e.Graphics.Unwrap<System.Drawing.Graphics>(), x, y);
        }
        #endregion

        #region CommandSend
        /// <summary>
        /// Takes one keystroke or command string. Single characters are typed text. Upper-case
        /// words such as LEFT, SLEFT, CRIGHT, DELETE, ENTER, TAB and SELECTALL name editing
        /// commands, "\r" acts like ENTER and "\b" is backspace. Caret, selection and
        /// focused-object positions are indexes into Glyphs.
        /// </summary>
        public void OnCommandSend(String value)
        {
            WriterEnvironment.LogInfo("> OnCommandSend [ " + value + " ]");
            
            // Set by the edit branches that change glyphs; at the end it decides between
            // OnTextChanged and OnCanvasChanged alone.
            var textUpdated = false;
            
            //Ignore none-text keys
            if (value.Length == 1 && char.IsControl(value[0]) && value[0] != '\r' && value[0] != '\b')
            {
                // Carriage return and backspace pass this test because they are handled below as
                // ENTER and backspace. Any other single control character is dropped without
                // raising an event.
                return;
            }

            // Math Region
            if (IsMathFocusedAndActive())
            {
                ((MathGlyph)Glyphs[ObjectFocused]).MathRegion.OnCommandSend(value);

                // The math region handles the input itself. Afterwards the glyph at SelectionStart
                // is resized and its paragraph laid out again with a count change of 0, because
                // the outer glyph list keeps the same number of glyphs.
                UpdateGlyphSize(SelectionStart);

                // A line's ParentIndex is the index of its paragraph, found here through the
                // focused glyph's line.
                var index = this.Lines[this.Glyphs[this.ObjectFocused].Line].ParentIndex;
                UpdateParagraphs(index, index, 0);
                OnTextChanged(new WriterAreaEventArgs("CommandSendMath"));
                
                return;
            }

            ///Keyboard input
            // grab last user inputs           
            KeyboardInput.Start();
            // KeyboardBuffer holds recent input for the auto-converter and auto-line checks on
            // ENTER, TAB and space. Command words are appended as well. Once it is longer than 10
            // characters it restarts from the current value; after 11 typed characters, the next
            // key leaves only that key in the buffer.
            if (KeyboardInput.Enabled)
            {
                if (KeyboardBuffer.Length > 10)
                {
                    KeyboardBuffer = value;
                }
                else
                {
                    KeyboardBuffer += value;
                }
            }

            // Every command that reaches this point clears the active list item and the
            // list-branch flag.
            ActiveListItem = null;
            IsListBranchActive = false;
            if (value.Equals("SELECTALL")) //Ctrl-A
            {
                SelectAll();
            }
            else if (value.Equals("HOME")) //Home
            {
                // HOME puts the caret on the first glyph of its line and drops any selection.
                MoveCaretToIndex(Lines[Caret.Line].FirstGlyph, false);
                SelectNone();
            }
            else if (value.Equals("END")) // End
            {
                MoveCaretToIndex(Lines[Caret.Line].LastGlyph, false);
                // If the line's last glyph is not also its paragraph's last glyph, the line ends
                // by wrapping. The caret then steps one index further and the template style is
                // refreshed for that position.
                if (Caret.Index == Lines[Caret.Line].LastGlyph &&
                    Lines[Caret.Line].LastGlyph != Paragraphs[Lines[Caret.Line].ParentIndex].LastGlyph)
                {
                    Caret.Index++;
                    UpdateTemplateStyle();
                }
                SelectNone();
            }
            else if (value.Equals("SLEFT")) // Shift-Left or Shift-Ctrl-Left
            {
                // Shifted arrows show the selection and caret, then grow or shrink the selection
                // around SelectionPivot, the end that stays fixed.
                HideSelection = false;
                Caret.Hide = false;

                // With Ctrl held as well, the selection is extended by words. The caret goes to
                // the previous word index, and the selection runs between that index and the
                // pivot, ordered so that SelectionStart never exceeds SelectionEnd.
                if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    if (SelectionLength == 0)
                    {
                        // With nothing selected yet, InitSelection runs first so that the pivot
                        // compared below is set.
                        InitSelection();
                    }

                    // A focused object glyph counts as selected. Leaving it makes the selection's
                    // end the pivot and clears the focus.
                    if (ObjectFocused > -1)
                    {
                        SelectionPivot = SelectionEnd;
                        ObjectFocused = -1;
                    }

                    // At index 0 there is nothing to the left, so the start stays 0. Otherwise the
                    // word search starts from the glyph just left of the caret.
                    var startIndex = (Caret.Index > 0) ? GetPreviousWordIndex(Caret.Index - 1) : 0;


                    // With the pivot at 10, a new index of 6 gives a selection of 6 to 10 with
                    // length 4, and a new index of 14 gives 10 to 14.
                    if (startIndex < SelectionPivot)
                    {
                        SelectionStart = startIndex;
                        SelectionEnd = SelectionPivot;
                    }
                    else
                    {
                        SelectionStart = SelectionPivot;
                        SelectionEnd = startIndex;
                    }

                    SelectionLength = SelectionEnd - SelectionStart;
                    MoveCaretToIndex(startIndex, false);
                }
                else
                {
                    // Without Ctrl the selection moves by one glyph. Which bound moves depends on
                    // which side of the pivot the caret is on.
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    if (ObjectFocused == -1)
                    {
                        // When the pivot is SelectionEnd, the caret is at the start, so the start
                        // moves down by one. Otherwise the end moves down, shrinking the
                        // selection. Both clamp at 0; with the pivot and end at 10 and the caret
                        // at 7, the start becomes 6 and the length 4.
                        if (SelectionPivot == SelectionEnd)
                        {
                            SelectionStart = (Caret.Index > 0) ? Caret.Index - 1 : 0;
                        }
                        else
                        {
                            SelectionEnd = (Caret.Index > 0) ? Caret.Index - 1 : 0;
                        }

                        SelectionLength = SelectionEnd - SelectionStart;
                        MoveCaretToIndex(Caret.Index - 1, false);
                    }
                    else
                    {
                        // With an object focused, its selection is kept, its end becomes the pivot
                        // and the caret goes to its start, so the next Shift-Left extends from
                        // there.
                        SelectionPivot = SelectionEnd;
                        ObjectFocused = -1;
                        MoveCaretToIndex(SelectionStart, false);
                    }
                }
            }
            else if (value.Equals("SRIGHT")) // Shift-Right or Shift-Ctrl-Right
            {
                HideSelection = false;
                Caret.Hide = false;

                if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    // Mirror of the Shift-Ctrl-Left case: the object's start becomes the pivot,
                    // and the new index is the next word index from the caret.
                    if (ObjectFocused > -1)
                    {
                        SelectionPivot = SelectionStart;
                        ObjectFocused = -1;
                    }

                    var startIndex = GetNextWordIndex(Caret.Index);

                    if (startIndex < SelectionPivot)
                    {
                        SelectionStart = startIndex;
                        SelectionEnd = SelectionPivot;
                    }
                    else
                    {
                        SelectionStart = SelectionPivot;
                        SelectionEnd = startIndex;
                    }

                    SelectionLength = SelectionEnd - SelectionStart;
                    MoveCaretToIndex(startIndex, false);
                }
                else
                {
                    if (SelectionLength == 0)
                    {
                        InitSelection();
                    }

                    if (ObjectFocused == -1)
                    {
                        // Both bounds clamp at Glyphs.Count - 1, the last index; in a 20-glyph
                        // list with the caret at 19, the bound stays 19.
                        if (SelectionPivot == SelectionStart)
                        {
                            SelectionEnd = (Caret.Index < Glyphs.Count - 1) ? Caret.Index + 1 : Glyphs.Count - 1;
                        }
                        else
                        {
                            SelectionStart = (Caret.Index < Glyphs.Count - 1) ? Caret.Index + 1 : Glyphs.Count - 1;
                        }

                        SelectionLength = SelectionEnd - SelectionStart;
                        MoveCaretToIndex(Caret.Index + 1, false);
                    }
                    else
                    {
                        // Leaving a focused object to the right keeps its selection, makes its
                        // start the pivot and puts the caret at its end.
                        SelectionPivot = SelectionStart;
                        ObjectFocused = -1;
                        MoveCaretToIndex(SelectionEnd, false);
                    }
                }
            }
            else if (value.Equals("CLEFT")) // Ctrl-Left
            {
                // Ctrl arrows drop the selection and jump by words. The target index passes
                // through SkipLineOwnerIndex, with false for the leftward move and true for the
                // rightward one.
                SelectNone();
                MoveCaretToIndex(SkipLineOwnerIndex(GetPreviousWordIndex(Caret.Index - 1), false), false);
            }
            else if (value.Equals("CRIGHT")) // Ctrl-Right
            {
                SelectNone();
                MoveCaretToIndex(SkipLineOwnerIndex(GetNextWordIndex(Caret.Index), true), false);
            }
            else
            {
                Caret.Hide = false;

                // With a selection, plain LEFT and RIGHT collapse it to its start or end. Any
                // other command removes or replaces the selected glyphs.
                if (SelectionLength != 0)
                {
                    if (value.Equals("LEFT")) // Left
                    {
                        MoveCaretToIndex(SkipLineOwnerIndex(SelectionStart, false), false);
                        SelectNone();
                    }
                    else if (value.Equals("RIGHT")) // Right
                    {
                        MoveCaretToIndex(SkipLineOwnerIndex(SelectionEnd, true), false);
                        SelectNone();
                    }
                    else
                    {
                        // ReadOnly blocks edits but not the caret moves above, and it returns
                        // without raising any event.
                        if (ReadOnly)
                        {
                            return;
                        }
                        
                        ObjectFocused = -1;

                        // Paragraph indexes are read before any removal, while SelectionStart and
                        // SelectionEnd still address the old glyphs; UpdateParagraphs needs the
                        // range that the edit touched.
                        var paragraphStartIndex = Lines[Glyphs[SelectionStart].Line].ParentIndex;
                        var paragraphEndIndex = Lines[Glyphs[SelectionEnd].Line].ParentIndex;
                        // Kept in a local so the count change passed to UpdateParagraphs does not
                        // depend on SelectionLength after SelectNone has run.
                        var selectionLength = SelectionLength;

                        if (value.Equals("\b") || value.Equals("DELETE"))
                        {
                            // Backspace and DELETE act alike on a selection: the range is removed
                            // and the caret sits where it began. Removing 5 glyphs that span
                            // paragraphs 2 to 3 lays out those paragraphs again with a change of
                            // -5.
                            Glyphs.RemoveRange(SelectionStart, SelectionLength);
                            Caret.Index = SelectionStart;
                            SelectNone();
                            UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, -selectionLength);
                            UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex);
                            textUpdated = true;
                        }
                        else
                        {
                            if (value.Equals("\r") || value.Equals("ENTER"))
                            {
                                // Without Multiline, ENTER over a selection leaves text and
                                // selection unchanged; only the caret line is refreshed and
                                // CanvasChanged is raised.
                                if (Multiline)
                                {
                                    //Change to Line
                                    Glyphs.RemoveRange(SelectionStart, SelectionLength);
                                    // The selection becomes a single newline glyph in the caret's
                                    // template style, so the count change is 1 minus the removed
                                    // length; replacing 4 glyphs gives -3.
                                    Glyphs.Insert(SelectionStart, new Glyph("\n", Caret.Template));
                                    Caret.Index = SelectionStart + 1;
                                    SelectNone();
                                    UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 1 - selectionLength);
                                    UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex);
                                    textUpdated = true;
                                }
                            }
                            else if (value.Equals("TAB"))
                            {
                                // TAB replaces the selection in the same way, with a tab glyph.
                                Glyphs.RemoveRange(SelectionStart, SelectionLength);
                                Glyphs.Insert(SelectionStart, new Glyph("\t", Caret.Template));
                                Caret.Index = SelectionStart + 1;
                                SelectNone();
                                UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 1 - selectionLength);
                                UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex);
                                textUpdated = true;
                            }
                            else
                            {
                                //Greek chars as Latin chars if requested
                                if (GreekTransliteration && value.Length == 1 &&
                                    Transliterator.GreekTransliteration.ContainsKey(value[0]))
                                {
                                    // The lookup is by single character, so longer values are
                                    // inserted as given.
                                    value = Transliterator.GreekTransliteration[value[0]].ToString();
                                }

                                // No removal comes before this call, unlike the branches above, so
                                // handling the selected glyphs is left to InsertPlainText.
                                InsertPlainText(value);
                                
                                // The paragraph is checked at once when the glyph at or just
                                // before the caret is already marked as misspelled. It is also
                                // checked when a letter or digit is typed right before a word
                                // character, or when a non-word character follows a glyph that
                                // starts with a letter or digit, for example a space after a word.
                                // Any other input stores the caret in SpellCheckPlaceholder for a
                                // later check.
                                if (WriterEnvironment.UseSpellCheck && !DisableSpellCheck)
                                {
                                    if (Glyphs[Caret.Index].SpellCheckFailed ||
                                        Glyphs[Caret.Index - 1].SpellCheckFailed ||
                                        (Caret.Index < Glyphs.Count - 1 && value.Length == 1 &&
                                         char.IsLetterOrDigit(value[0]) && !Glyphs[Caret.Index].IsObject &&
                                         char.IsLetterOrDigit(Glyphs[Caret.Index].Text[0])) ||
                                        (Caret.Index > 1 && value.Length == 1 &&
                                         !Glyphs[Caret.Index - 2].IsObject &&
                                         char.IsLetterOrDigit(Glyphs[Caret.Index - 2].Text[0]) &&
                                         !char.IsLetterOrDigit(value[0])))
                                    {
                                        UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex);
                                    }
                                    else
                                    {
                                        // This call returns below, before the placeholder test
                                        // near the end of the method, so the stored check runs on
                                        // a later call that reaches that test.
                                        SpellCheckPlaceholder = Caret.Index;
                                    }
                                }

                                OnTextChanged(new WriterAreaEventArgs("CommandSend"));
                                
                                // Returns early, with TextChanged already raised, and skips the
                                // shared events at the end.
                                return;
                            }
                        }
                        // The glyph list has changed, so the caret's line is read again from the
                        // glyph it now sits on.
                        Caret.Line = Glyphs[Caret.Index].Line;
                    }
                }
                else
                {
                    if (value.Equals("LEFT")) // Left
                    {
                        // Without a selection, LEFT and RIGHT move one index, adjusted by
                        // SkipLineOwnerIndex in the direction of the move.
                        Caret.Index = SkipLineOwnerIndex(Caret.Index - 1, false);
                    }
                    else if (value.Equals("RIGHT")) // Right
                    {
                        Caret.Index = SkipLineOwnerIndex(Caret.Index + 1, true);
                    }
                    else
                    {
                        //Readonly Check
                        if (ReadOnly)
                        {
                            return;
                        }
                        
                        // Both bounds start at the caret's paragraph. Backspace may lower the
                        // start by one, and DELETE may raise the end by one.
                        var paragraphStartIndex = Lines[Glyphs[Caret.Index].Line].ParentIndex;
                        var paragraphEndIndex = paragraphStartIndex;

                        if (value.Equals("\b"))
                        {
                            // Backspace at index 0 has nothing to remove and raises no event.
                            if (Caret.Index == 0)
                            {
                                return;
                            }

                            var index = Caret.Index - 1;
                            // Removing a newline or line-owner glyph joins the caret's paragraph
                            // to the one before it, so layout starts one paragraph earlier.
                            if (Glyphs[index].TextType == TextType.NewLine || Glyphs[index].IsLineOwner)
                            //Line or Paragraph
                            {
                                Glyphs.RemoveAt(index);
                                Caret.Index--;
                                UpdateParagraphs(paragraphStartIndex - 1, paragraphEndIndex, -1);
                            }
                            else if (Caret.Index == Glyphs.Count - 1 || Glyphs[index].IsObject ||
                                     Glyphs[index].Text.Length < 2) //Last Glyph or One Char String
                            {
                                // The whole glyph is removed when it is an object, holds at most
                                // one character, or the caret is at the last index. A longer text
                                // glyph elsewhere only loses its last character.
                                Glyphs.RemoveAt(index);
                                Caret.Index--;
                                UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, -1);
                            }
                            else
                            {
                                // A glyph holding "abc" becomes "ab". The glyph count is
                                // unchanged, so the paragraph is laid out with a change of 0.
                                Glyphs[index].Text = Glyphs[index].Text.Substring(0, Glyphs[index].Text.Length - 1);
                                UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 0);
                            }

                            // The paragraph is looked up again from the new caret index because a
                            // join may have changed which paragraph holds the caret.
                            UpdateSpellCheck(GetParagraphIndex(Caret.Index), GetParagraphIndex(Caret.Index));
                            textUpdated = true;
                        }
                        
                        else if (value.Equals("DELETE"))
                        {
                            // Without a selection, DELETE never removes the glyph at the last
                            // index; there it returns without an event.
                            if (Caret.Index == Glyphs.Count - 1)
                            {
                                return;
                            }

                            // Deleting a newline merges the next paragraph into this one, so the
                            // range laid out again reaches one paragraph further.
                            if (Glyphs[Caret.Index].TextType == TextType.NewLine)
                                //Line or Paragraph
                            {
                                paragraphEndIndex++;
                            }

                            Glyphs.RemoveAt(Caret.Index);
                            UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, -1);
                            UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex);
                            textUpdated = true;
                        }
                        else
                        {
                            if (value.Equals("\r") || value.Equals("ENTER"))
                            {
                                if (Multiline)
                                {
                                    // ENTER auto-conversion: when the buffer ends with a source
                                    // pattern followed by ENTER, and the text just left of the
                                    // caret still equals that pattern, the pattern is replaced by
                                    // its target plus a newline.
                                    if (this.KeyboardInput.Enabled)
                                    {                                
                                        for (var i = 0; i < WriterEnvironment.AutoConverterFrom.Length; i++)
                                        {
                                            if (KeyboardBuffer.EndsWith(WriterEnvironment.AutoConverterFrom[i] + "\r", StringComparison.Ordinal) ||
                                                KeyboardBuffer.EndsWith(WriterEnvironment.AutoConverterFrom[i] + "ENTER", StringComparison.Ordinal))
                                            {
                                                // The buffer test alone is not enough because the
                                                // caret may have moved since the pattern was typed.
                                                // For a 3-character pattern with the caret at 40,
                                                // the text read runs from index 37 to the caret.
                                                if (ToString(Caret.Index - WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index).Equals(WriterEnvironment.AutoConverterFrom[i]))
                                                {
                                                    // Select followed by InsertPlainText swaps the
                                                    // pattern for the target, and the newline in the
                                                    // target splits the paragraph.
                                                    Select(Caret.Index - WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index);
                                                    InsertPlainText(WriterEnvironment.AutoConverterTo[i] + "\n");
                                                    OnTextChanged(new WriterAreaEventArgs("AutoConverter"));
                                                    return;
                                                }
                                            }
                                        }

                                        //AutoLine
                                    
                                        for (var i = 0; i < WriterEnvironment.AutoLineCode.Length; i++)
                                        {
                                            // AutoLine: a code typed before ENTER becomes a
                                            // paragraph separator, whose style and thickness are
                                            // taken from the arrays at the same index i.
                                            if ((KeyboardBuffer.EndsWith(WriterEnvironment.AutoLineCode[i] + "\r", StringComparison.Ordinal) ||
                                                 KeyboardBuffer.EndsWith(WriterEnvironment.AutoLineCode[i] + "ENTER", StringComparison.Ordinal)))
                                            {
                                                if (GlyphsToString(Caret.Index - WriterEnvironment.AutoLineCode[i].Length, Caret.Index).Equals(WriterEnvironment.AutoLineCode[i]))
                                                {
                                                    var paragraphIndex = GetParagraphIndex(Caret.Index);
                                                    var firstIndex = Caret.Index - WriterEnvironment.AutoLineCode[i].Length;
                                                
                                                    // If the code stands at the start of a paragraph
                                                    // other than the first, the code is removed and the
                                                    // separator goes on the previous paragraph, with no
                                                    // new paragraph made. Otherwise the code is replaced
                                                    // by a newline, and the separator goes on the
                                                    // paragraph at the index taken before the split.
                                                    if (paragraphIndex > 0 && Paragraphs[paragraphIndex].FirstGlyph == firstIndex)
                                                    {
                                                        Glyphs.RemoveRange(firstIndex, WriterEnvironment.AutoLineCode[i].Length);
                                                        Caret.Index = firstIndex;
                                                        UpdateParagraphs(paragraphIndex, paragraphIndex, -WriterEnvironment.AutoLineCode[i].Length);
                                                        Paragraphs[paragraphIndex - 1].SeparatorStyle = WriterEnvironment.AutoLineStyle[i];
                                                        Paragraphs[paragraphIndex - 1].SeparatorThickness = WriterEnvironment.AutoLineThickness[i];
                                                    }
                                                    else
                                                    {
                                                        Select(firstIndex, Caret.Index);
                                                        InsertPlainText("\n");
                                                        Paragraphs[paragraphIndex].SeparatorStyle = WriterEnvironment.AutoLineStyle[i];
                                                        Paragraphs[paragraphIndex].SeparatorThickness = WriterEnvironment.AutoLineThickness[i];
                                                    }
                                                
                                                    OnTextChanged(new WriterAreaEventArgs("AutoLine"));
                                                    return;
                                                }
                                            } 
                                        }
                                    }

                                    //List Rule
                                    if (Paragraphs[paragraphStartIndex].ListAttributes != null &&
                                        Paragraphs[paragraphStartIndex].FirstGlyph == Paragraphs[paragraphStartIndex].LastGlyph)
                                    {
                                        // ENTER in an empty list paragraph, where the first glyph
                                        // is also the last, leaves the list: its list attributes
                                        // and both indents are cleared and no glyph is added.
                                        Paragraphs[paragraphStartIndex].ListAttributes = null;
                                        Paragraphs[paragraphStartIndex].Indent = 0.0f;
                                        Paragraphs[paragraphStartIndex].TextIndent = 0.0f;
                                        // No glyph was added, so the paragraph is laid out again
                                        // with a change of 0.
                                        UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 0);
                                    }
                                    else
                                    {
                                        // Both parts of the split paragraph are of this paragraph. A
                                        // selection lends the glyph at its end the paragraph of its
                                        // first glyph, and the caret's style can take it from there.
                                        Glyphs.Insert(Caret.Index, new Glyph("\n", Caret.Template) { Paragraph = Paragraphs[paragraphStartIndex] });
                                        // After the increment the caret is on the first glyph of
                                        // the second part, and the glyph count has grown by one.
                                        Caret.Index++;
                                        Glyphs[Caret.Index].Paragraph = Paragraphs[paragraphStartIndex];
                                        UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 1);

                                        // When the new paragraph belongs to an ordered list whose
                                        // style is set to restart numbering, the restart is
                                        // switched off so numbering continues. Numbering is then
                                        // resynced from the new paragraph and sizes are
                                        // recomputed.
                                        if (Paragraphs[paragraphStartIndex].ListAttributes != null &&
                                            (Paragraphs[paragraphStartIndex + 1].ListAttributes.Style is OrderedListStyle))
                                            // Ordered List
                                        {
                                            var listStyle = (OrderedListStyle)Paragraphs[paragraphStartIndex + 1].ListAttributes.Style;
                                            if (listStyle.RestartIndexing)
                                            {
                                                listStyle.RestartIndexing = false;
                                                ListSync(paragraphStartIndex + 1, false);
                                                UpdateSizes();
                                            }
                                        }

                                        // Both halves of the split paragraph are spell-checked.
                                        UpdateSpellCheck(paragraphStartIndex, paragraphStartIndex + 1);
                                    }
                                    textUpdated = true;
                                }
                            }
                            else
                            {
                                if (value.Equals("TAB"))
                                {
                                    // TAB auto-conversion works like the ENTER case, matching a
                                    // pattern followed by TAB and appending a tab to the target.
                                    if (this.KeyboardInput.Enabled)
                                    {
                                        //AutoConverter
                                        for (var i = 0; i < WriterEnvironment.AutoConverterFrom.Length; i++)
                                        {
                                            if (KeyboardBuffer.EndsWith(WriterEnvironment.AutoConverterFrom[i] + "TAB", StringComparison.Ordinal) &&
                                                ToString(Caret.Index - WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index).Equals(WriterEnvironment.AutoConverterFrom[i]))
                                            {
                                                Select(Caret.Index -WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index);
                                                InsertPlainText(WriterEnvironment.AutoConverterTo[i] + "\t");
                                                OnTextChanged(new WriterAreaEventArgs("AutoConverter"));
                                                return;
                                            }
                                        }
                                    }

                                    // A plain TAB inserts one tab glyph in the caret's template
                                    // style and moves the caret past it.
                                    Glyphs.Insert(Caret.Index, new Glyph("\t", Caret.Template));
                                    Caret.Index++;
                                    
                                    UpdateParagraphs(paragraphStartIndex, paragraphEndIndex, 1);
                                    UpdateSpellCheck(paragraphStartIndex, paragraphEndIndex);
                                    textUpdated = true;
                                }
                                else
                                {
                                    // A value wrapped in backslashes is decoded by TermsConverter
                                    // in the parent's meta context before insertion. The length
                                    // check keeps a lone backslash, which both starts and ends
                                    // with one, out of this branch.
                                    if (value.Length > 1 && value.StartsWith("\\") && value.EndsWith("\\"))
                                    {
                                        value = TermsConverter.DecodeText(value, Parent.CurrentMetaContext);
                                    }
                                    // Tested before the auto-converter: its timer was just
                                    // started, so the branch after it would never be reached.
                                    else if (GreekTransliteration && value.Length == 1 &&
                                             Transliterator.GreekTransliteration.ContainsKey(value[0])) //Greek chars as Latin chars if requested
                                    {
                                        value = Transliterator.GreekTransliteration[value[0]].ToString();
                                    }
                                    else if (this.KeyboardInput.Enabled)
                                    {
                                        //AutoConverter
                                        for (var i = 0; i < WriterEnvironment.AutoConverterFrom.Length; i++)
                                        {
                                            // The pattern is matched when the space just typed
                                            // follows it. The target plus a space then replaces
                                            // the value, and the selected pattern is swapped out
                                            // by the shared insert below, so the spell-check and
                                            // event steps still run.
                                            if (KeyboardBuffer.EndsWith(WriterEnvironment.AutoConverterFrom[i] + " ", StringComparison.Ordinal) &&
                                                ToString(Caret.Index - WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index).Equals(WriterEnvironment.AutoConverterFrom[i]))
                                            {
                                                value = WriterEnvironment.AutoConverterTo[i] + " ";
                                                Select(Caret.Index - WriterEnvironment.AutoConverterFrom[i].Length, Caret.Index);
                                                // Only the first matching pattern is applied.
                                                break;
                                            }
                                        }
                                    }
                                    
                                    InsertPlainText(value);
                                    if (WriterEnvironment.UseSpellCheck && !DisableSpellCheck)
                                    {
                                        // The same immediate-or-deferred spell-check rule as for
                                        // typing over a selection.
                                        if (Glyphs[Caret.Index].SpellCheckFailed ||
                                            Glyphs[Caret.Index - 1].SpellCheckFailed ||
                                            (Caret.Index < Glyphs.Count - 1 && value.Length == 1 &&
                                             char.IsLetterOrDigit(value[0]) && !Glyphs[Caret.Index].IsObject &&
                                             char.IsLetterOrDigit(Glyphs[Caret.Index].Text[0])) ||
                                            (Caret.Index > 1 && value.Length == 1 &&
                                             !Glyphs[Caret.Index - 2].IsObject &&
                                             char.IsLetterOrDigit(Glyphs[Caret.Index - 2].Text[0]) &&
                                             !char.IsLetterOrDigit(value[0])))
                                        {
                                            UpdateSpellCheck(paragraphStartIndex, paragraphEndIndex);
                                        }
                                        else
                                        {
                                            SpellCheckPlaceholder = Caret.Index;
                                        }
                                    }

                                    OnTextChanged(new WriterAreaEventArgs("CommandSend"));
                                    return;
                                }
                            }
                        }
                    }
                    // Caret moves and edits without a selection end here. The caret's line follows
                    // the glyph at its index, and the template style is refreshed for that
                    // position.
                    Caret.Line = Glyphs[Caret.Index].Line;
                    UpdateTemplateStyle();
                }
            }

            // A check deferred by an earlier keystroke runs now, on the paragraph that holds the
            // stored index, before the final event.
            if (SpellCheckPlaceholder > -1)
            {
                UpdateSpellCheck(GetParagraphIndex(SpellCheckPlaceholder));
            }

            // Paths that changed glyphs raise TextChanged, which also raises CanvasChanged. Pure
            // caret and selection moves raise only CanvasChanged.
            if (textUpdated)
            {
                OnTextChanged(new WriterAreaEventArgs("CommandSend"));
            }
            else
            {
                OnCanvasChanged(new WriterAreaEventArgs("CommandSend"));
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }

    #endregion
}
