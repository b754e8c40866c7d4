using System;
using System.Drawing;
using System.Windows.Forms;
using SMath.Manager;

namespace WriterManager.Controls
{
    public class ToolStripMenuGridButton
    {
        /// <summary>
        /// Get the parent item.
        /// </summary>
        public ToolStripMenuGrid Parent { get; internal set; }
        /// <summary>
        /// Get the rectangle containing the item.
        /// </summary>
        public RectangleF InnerBounds { get; internal set; }
        /// <summary>
        /// Get the hover rectangle containing the item.
        /// </summary>
        public RectangleF HoverBounds { get; internal set; }
        /// <summary>
        /// Get the prenteation rectangle containing the image if used.
        /// </summary>
        public Rectangle ImageBounds { get; internal set; }
        /// <summary>
        /// Get or set the text of the item.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Get or set tool tip text to be shown on mouse hover.
        /// </summary>
        public string ToolTipText { get; set; }
        /// <summary>
        /// Get or set the imaget to be drawme togethet with the text.
        /// </summary>
        public Image Image { get; set; }
        /// <summary>
        /// Get or set the back color of the image.
        /// </summary>
        public Color BackColor { get; set; }
        /// <summary>
        /// Get or set the fore color of the text.
        /// </summary>
        public Color ForeColor { get; set; }
        /// <summary>
        /// Get or set the value indicating whether the item
        /// is check or not.
        /// </summary>
        public bool Checked { get; set; }
        /// <summary>
        /// Get or set the value indicating whether the item is recoghnized the
        /// mouse event or not.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Get or set the object associated with this item.
        /// </summary>
        public object Tag { get; set; }

        // Events
        /// <summary>
        /// Occurs when the mouse hover this item.
        /// </summary>
        public event EventHandler Hover;
        /// <summary>
        /// Occurs when the mouse leave this item.
        /// </summary>
        public event EventHandler Leave;
        /// <summary>
        /// Occurs when the left mouse button is clicked
        /// on this item.
        /// </summary>
        public event EventHandler Click;
        /// <summary>
        /// Occurs when the mouse down action happends on this item.
        /// </summary>
        public event MouseEventHandler MouseDown;

        /// <summary>
        /// Create a new item with default abstract settings.
        /// </summary>
        public ToolStripMenuGridButton()
        {
            // Defaults follow the system menu text color on a transparent back, and the item
            // starts enabled and unchecked.
            this.ForeColor = SystemColors.MenuText;
            this.BackColor = Color.Transparent;
            this.Checked = false;
            this.Enabled = true;
        }

        /// <summary>
        /// Raised by the owning grid; the copy-free null check assumes handlers are attached on the
        /// UI thread.
        /// </summary>
        internal void OnItemHover(EventArgs e)
        {
            if (this.Hover != null)
                this.Hover(this, e);
        }

        /// <summary>
        /// Raised when the owner detects a click on this item; Enabled is not checked here, so the
        /// caller decides whether disabled items fire.
        /// </summary>
        internal void OnItemClick(EventArgs e)
        {
            if (this.Click != null)
                this.Click(this, e);
        }

        /// <summary>
        /// Counterpart of OnItemHover, raised when the pointer leaves HoverBounds as tracked by the
        /// owner.
        /// </summary>
        internal void OnItemLeave(EventArgs e)
        {
            if (this.Leave != null)
                this.Leave(this, e);
        }

        /// <summary>
        /// Forwards the original mouse arguments so handlers can read the button and position.
        /// </summary>
        internal void OnMouseDown(MouseEventArgs e)
        {
            if (this.MouseDown != null)
                this.MouseDown(this, e);
        }
    }
}
