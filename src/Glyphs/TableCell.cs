/*
 * Describes one cell of a table glyph: where it is drawn and how large it is, its grid address,
 * how many columns and rows it spans, and the WriterArea that holds its content.
 */
using System.Drawing;

namespace WriterManager.Glyphs
{
    public class TableCell
    {
        public Point Location
        {
            get;
            set;
        }

        public Size Size
        {
            get;
            set;
        }

        public Point Address
        {
            get;
            set;
        }

        public int Colspan
        {
            get;
            set;
        }

        public int Rowspan
        {
            get;
            set;
        }

        public WriterArea Content
        {
            get;
            set;
        }

        public TableCell(TableGlyph parent)
        {
        }

        public void Wrap(int width)
        {
        }

        public void OnPaint()
        {
        }

        public void OnMouseDown()
        {
        }

        public void OnMouseMove()
        {
        }
    }
}
