// Stand-in for the host program's API (the formula region), written
// from the plug-in's callers; it is not the real host. A plain formula box: its text is the infix
// form of its terms, edited at a caret and drawn in its font and colours.
using System;
using System.Drawing;
using System.Windows.Forms;
using SMath.Drawing;
using SMath.Manager;

namespace SMath.Controls
{
    public class MathRegion : RegionBase, IRegionWithEditableText
    {
        /// <summary>Space around the text: Size is the text's size plus 2 * Inset each way.</summary>
        private const int Inset = 4;
        /// <summary>Where the text starts, from Location (the plug-in places Location 2 px left of its glyph).</summary>
        private const int TextLeft = 3, TextTop = 1;

        private static readonly string[] Tokens =
        {
            "LEFT", "RIGHT", "SLEFT", "SRIGHT", "CLEFT", "CRIGHT", "UP", "DOWN", "HOME", "END",
            "DELETE", "ENTER", "TAB", "SELECTALL"
        };

        private string text = string.Empty;
        private int caret;
        private bool allSelected;
        private SizeF textSize;

        public MathRegion(SessionProfile sessionProfile) : base(sessionProfile)
        {
            ErrorTerm = -1;
            PrePainter();
        }

        /// <summary>The formula as postfix terms; setting them sets the text to their infix form.</summary>
        public Term[] Terms
        {
            get
            {
                try
                {
                    return TermsConverter.ToTerms(text);
                }
                catch (FormatException)
                {
                    return new[] { new Term(text, TermType.Invalid, 0) };
                }
            }
            set
            {
                SetText(TermsConverter.ToString(value), -1);
                ErrorTerm = -1;
            }
        }

        /// <summary>Index of the term in error, -1 when none.</summary>
        public int ErrorTerm { get; set; }
        public OptimizationType Optimization { get; set; }
        public bool Rename { get; private set; }
        public bool IsSpecCharsMode { get; private set; }

        /// <summary>The size without extra margins (here the same as Size).</summary>
        public Size BaseSize => Size;

        /// <summary>The middle of the text, from the region's top.</summary>
        public float MiddleLine { get; private set; }

        public int CaretIndex => caret;

        public void StartRename() => Rename = true;
        public void StopRename() => Rename = false;
        public void SetSpecCharsMode(bool on) => IsSpecCharsMode = on;

        public override string ToString() => text;

        /// <summary>Measures the text in the region's font and sets Size and MiddleLine.</summary>
        public void PrePainter()
        {
            using (var bitmap = new Bitmap(1, 1))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            using (Font font = Font.ToFont())
            {
                SizeF measured = g.MeasureString(text.Length > 0 ? text : " ", font, PointF.Empty, StringFormat.GenericTypographic);
                float height = font.GetHeight(g);
                float width = text.Length > 0 ? measured.Width : height / 2f;
                if ((Font.Style & FontfaceStyle.Italic) != 0) width += height / 6f; // room for the slant
                textSize = new SizeF(width, height);
            }
            Size = new Size((int)Math.Ceiling(textSize.Width) + 2 * Inset, (int)Math.Ceiling(textSize.Height) + 2 * Inset);
            MiddleLine = TextTop + textSize.Height / 2f;
        }

        /// <summary>Draws the region with its top-left at the clip rectangle's origin, in the graphics as the caller gives it.</summary>
        public override void OnPaint(PaintEventOptions e)
        {
            Draw(e.Graphics.Unwrap<System.Drawing.Graphics>(), e.ClipRectangle.X, e.ClipRectangle.Y, Focused);
        }

        /// <summary>The region drawn on a bitmap of its Size.</summary>
        public IImage DrawToBitmap()
        {
            var bitmap = new Bitmap(Math.Max(1, Size.Width), Math.Max(1, Size.Height));
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(BackColor.A == 0 ? Color.White : BackColor);
                Draw(g, -TextLeft + Inset, -TextTop + Inset, false);
            }
            return new ImageWrapper(bitmap);
        }

        private void Draw(System.Drawing.Graphics g, float x, float y, bool focused)
        {
            float left = x + TextLeft, top = y + TextTop;
            if (BackColor.A != 0)
                using (var back = new SolidBrush(BackColor))
                    g.FillRectangle(back, left, top, textSize.Width, textSize.Height);
            if (allSelected && focused && text.Length > 0)
                g.FillRectangle(SystemBrushes.Highlight, left, top, textSize.Width, textSize.Height);
            using (Font font = Font.ToFont())
            using (var brush = new SolidBrush(ErrorTerm >= 0 ? Color.Red : TextColor))
            {
                g.DrawString(text, font, brush, left, top, StringFormat.GenericTypographic);
                if (focused)
                {
                    using (var pen = new Pen(Color.Gray))
                        g.DrawRectangle(pen, x + 1, y - 1, Size.Width - 5, Size.Height - 5);
                    float cx = left + PrefixWidth(g, font, caret);
                    g.DrawLine(Pens.Black, cx, top, cx, top + textSize.Height);
                }
            }
        }

        private float PrefixWidth(System.Drawing.Graphics g, Font font, int length)
        {
            if (length <= 0) return 0f;
            string prefix = text.Substring(0, length);
            // Trailing spaces are not measured by GenericTypographic: measure with a stand-in.
            return g.MeasureString(prefix.Replace(' ', '\u00a0'), font, PointF.Empty, StringFormat.GenericTypographic).Width;
        }

        /// <summary>Puts the caret at the character boundary nearest to the point (region coordinates).</summary>
        public override void OnMouseDown(MouseEventOptions e)
        {
            allSelected = false;
            using (var bitmap = new Bitmap(1, 1))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            using (Font font = Font.ToFont())
            {
                float x = e.X - (TextLeft - 2);
                int best = 0;
                float bestDistance = float.MaxValue;
                for (int i = 0; i <= text.Length; i++)
                {
                    float d = Math.Abs(PrefixWidth(g, font, i) - x);
                    if (d < bestDistance) { bestDistance = d; best = i; }
                }
                caret = best;
            }
            Invalidate();
        }

        public override void OnKeyDown(KeyEventOptions e)
        {
        }

        public override void OnKeyUp(KeyEventOptions e)
        {
        }

        /// <summary>Inserts typed text at the caret, or runs "\b", "DELETE", "LEFT", "RIGHT", "HOME", "END", "SELECTALL".</summary>
        public override void OnCommandSend(string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            switch (value)
            {
                case "\b":
                    if (allSelected) SetText(string.Empty, 0);
                    else if (caret > 0) SetText(text.Remove(caret - 1, 1), caret - 1);
                    break;
                case "DELETE":
                    if (allSelected) SetText(string.Empty, 0);
                    else if (caret < text.Length) SetText(text.Remove(caret, 1), caret);
                    break;
                case "LEFT": MoveCaret(caret - 1); break;
                case "RIGHT": MoveCaret(caret + 1); break;
                case "HOME": MoveCaret(0); break;
                case "END": MoveCaret(text.Length); break;
                case "SELECTALL":
                    allSelected = true;
                    caret = text.Length;
                    Invalidate();
                    break;
                default:
                    if (Array.IndexOf(Tokens, value) < 0) InsertText(value);
                    break;
            }
        }

        public override CursorType GetCursorType(MouseEventOptions e) => CursorType.IBeam;

        public override RegionSelectionStatus GetSelectionStatus() =>
            allSelected && text.Length > 0 ? RegionSelectionStatus.Full : RegionSelectionStatus.Empty;

        /// <summary>Puts the text on the system clipboard, as the plug-in's own Copy does.</summary>
        public override bool Copy(IClipboardManager clipboard)
        {
            if (text.Length == 0) return false;
            var data = new DataObject();
            data.SetData(DataFormats.UnicodeText, text);
            data.SetText(text);
            Clipboard.SetDataObject(data, true);
            return true;
        }

        /// <summary>Inserts the clipboard's text at the caret.</summary>
        public override bool Paste(IClipboardManager clipboard)
        {
            string pasted = null;
            if (clipboard.Contains(DataFormats.UnicodeText)) pasted = clipboard.GetData(DataFormats.UnicodeText) as string;
            else if (clipboard.Contains(DataFormats.Text)) pasted = clipboard.GetData(DataFormats.Text) as string;
            if (string.IsNullOrEmpty(pasted)) return false;
            InsertText(pasted);
            return true;
        }

        public bool TryGetPreviousChar(out char c)
        {
            c = caret > 0 ? text[caret - 1] : '\0';
            return caret > 0;
        }

        public bool SetPreviousChar(char c)
        {
            if (caret == 0) return false;
            SetText(text.Substring(0, caret - 1) + c + text.Substring(caret), caret);
            return true;
        }

        private void InsertText(string value)
        {
            var chars = new System.Text.StringBuilder();
            foreach (char ch in value)
                if (!char.IsControl(ch)) chars.Append(ch);
            if (chars.Length == 0) return;
            string before = allSelected ? string.Empty : text.Substring(0, caret);
            string after = allSelected ? string.Empty : text.Substring(caret);
            SetText(before + chars + after, before.Length + chars.Length);
        }

        private void MoveCaret(int index)
        {
            allSelected = false;
            caret = Math.Max(0, Math.Min(text.Length, index));
            Invalidate();
        }

        private void SetText(string value, int caretIndex)
        {
            text = value ?? string.Empty;
            caret = caretIndex < 0 ? text.Length : Math.Min(caretIndex, text.Length);
            allSelected = false;
            ErrorTerm = -1;
            PrePainter();
            Invalidate();
        }
    }
}
