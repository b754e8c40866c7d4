using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WriterManager.Controls
{
	/// <summary>
	/// A drop-down grid of cells, laid out in rows of Columns cells of CellSize. The grid paints
	/// the cells and raises their handlers: hover and leave as the pointer moves over them,
	/// mouse-down, and click on a left button release, which also closes the grid.
	/// </summary>
	public class ToolStripMenuGrid : ToolStripDropDown
	{
		private readonly List<ToolStripMenuGridButtonEventArgs> buttons = new List<ToolStripMenuGridButtonEventArgs>();
		private readonly ToolTip toolTip = new ToolTip();
		private ToolStripMenuGridButtonEventArgs hovered;

		public ToolStripMenuGrid(int columns, Size cellSize)
		{
			Columns = columns;
			CellSize = cellSize;
			CellSpacing = 2;
			AutoSize = false;
			DoubleBuffered = true;
			Padding = new Padding(4);
			// The cells are no tool strip items, and some runtimes open no drop-down without items.
			Items.Add(new ToolStripLabel { Visible = false });
		}

		public int Columns { get; set; }

		public Size CellSize { get; set; }

		public int CellSpacing { get; set; }

		public IEnumerable<ToolStripMenuGridButtonEventArgs> Buttons { get { return buttons; } }

		/// <summary>
		/// Adds a cell after the others and sizes the grid to hold them all.
		/// </summary>
		public ToolStripMenuGridButtonEventArgs AddButton(ToolStripMenuGridButtonEventArgs button)
		{
			int column = buttons.Count % Columns, row = buttons.Count / Columns;
			var bounds = new RectangleF(Padding.Left + column * (CellSize.Width + CellSpacing), Padding.Top + row * (CellSize.Height + CellSpacing), CellSize.Width, CellSize.Height);
			button.Parent = this;
			button.HoverBounds = bounds;
			// The inner square leaves a frame for the hover and check marks.
			button.InnerBounds = RectangleF.Inflate(bounds, -2, -2);
			button.TextBounds = new RectangleF(button.InnerBounds.X + button.Padding.Left, button.InnerBounds.Y + button.Padding.Top,
				button.InnerBounds.Width - button.Padding.Horizontal, button.InnerBounds.Height - button.Padding.Vertical);
			if (button.Image != null)
				button.ImageBounds = new Rectangle((int)(bounds.X + (bounds.Width - button.Image.Width) / 2), (int)(bounds.Y + (bounds.Height - button.Image.Height) / 2), button.Image.Width, button.Image.Height);
			buttons.Add(button);

			int columns = Math.Min(buttons.Count, Columns), rows = (buttons.Count + Columns - 1) / Columns;
			Size = new Size(Padding.Horizontal + columns * (CellSize.Width + CellSpacing) - CellSpacing, Padding.Vertical + rows * (CellSize.Height + CellSpacing) - CellSpacing);
			return button;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (ToolStripMenuGridButtonEventArgs button in buttons)
			{
				if (button == hovered || button.Checked)
					using (var pen = new Pen(button == hovered ? SystemColors.Highlight : SystemColors.ControlDarkDark, 2))
						e.Graphics.DrawRectangle(pen, button.HoverBounds.X + 1, button.HoverBounds.Y + 1, button.HoverBounds.Width - 2, button.HoverBounds.Height - 2);
				using (var brush = new SolidBrush(button.BackColor))
					e.Graphics.FillRectangle(brush, button.InnerBounds);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, button.InnerBounds.X, button.InnerBounds.Y, button.InnerBounds.Width - 1, button.InnerBounds.Height - 1);
				if (button.Image != null)
					e.Graphics.DrawImage(button.Image, button.ImageBounds);
				if (!string.IsNullOrEmpty(button.Text))
					using (var brush = new SolidBrush(button.Enabled ? button.ForeColor : SystemColors.GrayText))
					using (var format = new StringFormat { Alignment = button.TextAlignment, LineAlignment = StringAlignment.Center })
						e.Graphics.DrawString(button.Text, Font, brush, button.TextBounds, format);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			SetHovered(buttons.FirstOrDefault(b => b.Enabled && b.HoverBounds.Contains(e.Location)));
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			SetHovered(null);
		}

		/// <summary>
		/// The base class closes a drop-down pressed where it has no item, as it has none over a
		/// cell, so a press on a cell goes to the cell only.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (hovered != null)
				hovered.OnMouseDown(e);
			else
				base.OnMouseDown(e);
		}

		/// <summary>
		/// The clicked cell is no longer hovered when its click runs, so closing the grid does not
		/// raise its leave after the click.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			ToolStripMenuGridButtonEventArgs button = hovered;
			if (e.Button != MouseButtons.Left || button == null)
				return;
			hovered = null;
			button.OnItemClick(EventArgs.Empty);
			Close(ToolStripDropDownCloseReason.ItemClicked);
		}

		/// <summary>
		/// Closing without a click leaves the hovered cell.
		/// </summary>
		protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
		{
			SetHovered(null);
			base.OnClosed(e);
		}

		private void SetHovered(ToolStripMenuGridButtonEventArgs button)
		{
			if (button == hovered)
				return;
			if (hovered != null)
				hovered.OnItemLeave(EventArgs.Empty);
			hovered = button;
			if (hovered != null)
				hovered.OnItemHover(EventArgs.Empty);
			toolTip.SetToolTip(this, button == null ? null : button.ToolTipText);
			Invalidate();
		}
	}
}
