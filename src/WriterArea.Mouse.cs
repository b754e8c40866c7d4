using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Manager;
using WriterManager.Glyphs;

namespace WriterManager
{
    public partial class WriterArea : IDisposable
    {
        #region Public Members
        #region Events

        #region OnMouseMove
        /// <summary>
        /// Tracks the glyph and the link under the pointer. While the button pressed in
        /// OnMouseDown is held, the pointer either extends the selection from the pivot or, when
        /// the press started a text drag, carries the caret that shows where the text will go.
        /// </summary>
        /// <param name="e">Event args</param>
        public void OnMouseMove(MouseEventOptions e)
        {
            // A formula being edited takes the moves itself.
            if (IsMathFocusedAndActive())
            {
                ((MathGlyph)Glyphs[ObjectFocused]).MathRegion.OnMouseMove(ToMathRegionEvent(e));
                OnCanvasChanged(new WriterAreaEventArgs("MouseMoveMath"));
                return;
            }

            // Area-local coordinates, as in OnMouseDown.
            float x = e.Location.X - BoundingBox.Location.X - Padding.Left - Margin.Left;
            float y = e.Location.Y - BoundingBox.Location.Y - Padding.Top - Margin.Top;

            // The hovered link is found as OnMouseDown finds it: not on objects, nor on the glyph
            // that ends a line.
            int oldHoverLink = HoverLink;
            HoverGlyph = BoundingBox.Contains(e.Location) ? GetGlyphFromPoint(x, y) : -1;
            HoverLink = HoverGlyph > -1 && !Glyphs[HoverGlyph].IsObject && HoverGlyph != Lines[Glyphs[HoverGlyph].Line].LastGlyph ? Glyphs[HoverGlyph].LinkIndex : -1;

            if (MouseDown)
            {
                MoveCaretToPoint(x, y);
                if (DragText)
                {
                    // The selection stays; the caret marks the drop place.
                    Caret.Hide = false;
                }
                else
                {
                    MoveCaretToIndex(Caret.Index, true);
                    HideSelection = false;
                }
                OnCanvasChanged(new WriterAreaEventArgs("MouseMove"));
            }
            else if (oldHoverLink != HoverLink)
            {
                OnCanvasChanged(new WriterAreaEventArgs("MouseMoveHover"));
            }
        }
        #endregion
        #region OnMouseUp
        /// <summary>
        /// Ends what OnMouseDown started: dropping dragged text at the caret, a Ctrl+click on a
        /// link, or, while copy-format is armed, giving the selection just made the copied format.
        /// </summary>
        /// <param name="e">Event args</param>
        public void OnMouseUp(MouseEventOptions e)
        {
            if (IsMathFocusedAndActive())
            {
                ((MathGlyph)Glyphs[ObjectFocused]).MathRegion.OnMouseUp(ToMathRegionEvent(e));
                MouseDown = false;
                OnCanvasChanged(new WriterAreaEventArgs("MouseUpMath"));
                return;
            }

            bool textChanged = false;
            if (MouseDown && DragText)
            {
                int start = SelectionStart, end = SelectionEnd, target = Caret.Index;
                if (target < start || target > end)
                {
                    if (!ReadOnly)
                    {
                        // The selection is taken out as the clipboard carries it, deleted, and
                        // put in again at the drop place, which shifts when it lay after it.
                        List<Glyph> moved = FromWriterDataToGlyphs(ToHTML(start, end, true));
                        OnCommandSend("DELETE");
                        if (target > end)
                        {
                            target -= end - start;
                        }
                        MoveCaretToIndex(target, false);
                        InsertGlyphs(moved);
                        Select(target, Caret.Index);
                        UpdateSpellCheck(GetParagraphIndex(target), GetParagraphIndex(Caret.Index));
                        OnTextChanged(new WriterAreaEventArgs("MouseUpDragText"));
                        textChanged = true;
                    }
                }
                else if (ObjectFocused == -1)
                {
                    // Released inside the selection without dragging: a plain click there, the
                    // selection goes and the caret stays where it was put.
                    SelectNone();
                }
            }
            else if (Control.ModifierKeys == Keys.Control && HoverLink > -1)
            {
                ProcessHyperlink();
            }
            else if (CopyFormat)
            {
                // The format painter: the copied format goes to the selection just made, or to
                // the word under the caret.
                CopyTemplateFormat();
                textChanged = true;
            }

            MouseDown = false;
            DragText = false;
            // OnMouseDown stopped the blink so the caret stays visible while the button is down.
            if (focused)
            {
                Caret.Blink.Start();
            }
            if (!textChanged)
            {
                OnCanvasChanged(new WriterAreaEventArgs("MouseUp"));
            }
        }
        #endregion
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// The event in the coordinates of the formula being edited, as OnMouseDown passes it on.
        /// </summary>
        private MouseEventOptions ToMathRegionEvent(MouseEventOptions e)
        {
            float new_x = e.X - this.Glyphs[ObjectFocused].X - this.Padding.Left - this.Margin.Left;
            float new_y = e.Y - this.Glyphs[ObjectFocused].Y - this.Padding.Top - this.Margin.Top;
            if (this.DockPoint != WriterManager.DockPoint.TopLeftBoundingBox)
            {
                PointF off = Handles[this.DockPoint];
                new_x += off.X;
                new_y += off.Y;
            }
            return new MouseEventOptions(e.Button, e.Clicks, new_x, new_y, 0);
        }
        #endregion
    }
}
