/*
 * Holds the display settings, layout rectangles and event handlers for one button in a
 * ToolStripMenuGrid. Internal raiser methods fire its Hover, Click, MouseDown and Leave events.
 * Hover, Click and MouseDown are suppressed while Enabled is false.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WriterManager.Controls {
	public class ToolStripMenuGridButtonEventArgs {

		/// <summary>
		/// Parent and the bounds rectangles have internal setters, so only code in this assembly
		/// can assign them.
		/// </summary>
		public ToolStripMenuGrid Parent { get; internal set; }

		public RectangleF InnerBounds { get; internal set; }

		public RectangleF TextBounds { get; internal set; }

		public RectangleF HoverBounds { get; internal set; }

		public Rectangle ImageBounds { get; internal set; }

		public string Text { get; set; }

		public Padding Padding { get; set; }

		public StringAlignment TextAlignment { get; set; }

		public string ToolTipText { get; set; }

		public Image Image { get; set; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public bool Checked { get; set; }

		public bool Enabled { get; set; }

		public object Tag { get; set; }

		/// <summary>
		/// A new button starts enabled and unchecked, with menu text color, a transparent
		/// background, centered text and no padding.
		/// </summary>
		public ToolStripMenuGridButtonEventArgs() {
			this.ForeColor = SystemColors.MenuText;
			this.BackColor = Color.Transparent;

			this.Checked = false;
			this.Enabled = true;

			this.TextAlignment = StringAlignment.Center;
			this.Padding = new Padding(0);
		}

		public event EventHandler Hover;

		public event EventHandler Leave;

		public event EventHandler Click;

		public event MouseEventHandler MouseDown;

		/// <summary>
		/// Returns without raising when disabled; the null check skips the call when nothing is
		/// subscribed.
		/// </summary>
		internal void OnItemHover(EventArgs e) {
			if (!Enabled) return;

			if (Hover != null) Hover(this, e);
		}

		internal void OnItemClick(EventArgs e) {
			if (!Enabled) return;

			if (Click != null) Click(this, e);
		}

		/// <summary>
		/// Unlike the other raisers, this has no Enabled check, so Leave handlers still run for a
		/// disabled button.
		/// </summary>
		internal void OnItemLeave(EventArgs e) {			
			if (Leave != null) Leave(this, e);
		}

		internal void OnMouseDown(MouseEventArgs e) {
			if (!Enabled) return;

			if (MouseDown != null) MouseDown(this, e);
		}
	}
}
