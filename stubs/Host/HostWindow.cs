// The example that plays the host: a window that shows one region and forwards to it what the
// host program forwards. It is not the host program.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;

namespace Host
{
    /// <summary>The window holding the region: paint, keys, mouse, menu, clipboard, undo, file.</summary>
    internal class HostWindow : Form
    {
        private static readonly Point RegionLocation = new Point(10, 10);

        private readonly RegionBase region;
        private readonly string file;
        private readonly Canvas canvas = new Canvas();
        private readonly IClipboardManager clipboard = new FormsClipboard();
        private readonly Stack<object> history = new Stack<object>();

        public HostWindow(RegionBase region, string file)
        {
            this.region = region;
            this.file = file;
            Text = "Host - " + (file == null ? "untitled" : Path.GetFileName(file));
            ClientSize = new Size(640, 400);
            canvas.Dock = DockStyle.Fill;
            canvas.BackColor = Color.White;
            Controls.Add(canvas);

            region.Location = RegionLocation;
            // Focused first: the text loaded then sets the caret's style at its end.
            region.Focused = true;
            if (file != null && File.Exists(file))
                Call(region, "SetWriterData", File.ReadAllText(file));
            // The region asks for a repaint from timer threads too: marshal it to the window.
            region.Invalidated += (s, e) =>
            {
                if (canvas.IsHandleCreated && !canvas.IsDisposed)
                    canvas.BeginInvoke((Action)canvas.Invalidate);
            };

            canvas.Paint += CanvasPaint;
            canvas.KeyDown += CanvasKeyDown;
            canvas.KeyPress += CanvasKeyPress;
            canvas.KeyUp += (s, e) => region.OnKeyUp(new KeyEventOptions((InputKeys)(int)e.KeyData));
            canvas.MouseDown += CanvasMouseDown;
            canvas.MouseMove += (s, e) =>
            {
                MouseEventOptions options = ToRegion(e);
                region.OnMouseMove(options);
                canvas.Cursor = ToCursor(region.GetCursorType(options));
            };
            canvas.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Right)
                    Edit(() => region.OnMouseUp(ToRegion(e)));
            };
            Shown += (s, e) => canvas.Focus();
            FormClosing += (s, e) => region.Focused = false;
        }

        private void CanvasPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.TranslateTransform(region.Location.X, region.Location.Y);
            region.OnPaint(new PaintEventOptions(new GraphicsWrapper(e.Graphics), new RectangleF(0, 0, region.Size.Width, region.Size.Height)));
        }

        /// <summary>
        /// Every key goes to OnKeyDown; the editing keys then go on as command tokens, and the
        /// host's own keys (copy, paste, undo, save) are done here.
        /// </summary>
        private void CanvasKeyDown(object sender, KeyEventArgs e)
        {
            Edit(() => region.OnKeyDown(new KeyEventOptions((InputKeys)(int)e.KeyData)));
            string token = ToToken(e.KeyData);
            if (token != null)
                Edit(() => region.OnCommandSend(token));
            else if (e.KeyData == (Keys.Control | Keys.C))
                region.Copy(clipboard);
            else if (e.KeyData == (Keys.Control | Keys.V))
                Edit(() => region.Paste(clipboard));
            else if (e.KeyData == (Keys.Control | Keys.Z) && history.Count > 0)
                Call(history.Pop(), "Restore");
            else if (e.KeyData == (Keys.Control | Keys.S) && file != null)
                File.WriteAllText(file, (string)Call(region, "GetSerialization"));
            e.Handled = true;
            canvas.Invalidate();
        }

        private void CanvasKeyPress(object sender, KeyPressEventArgs e)
        {
            // A key pressed with Alt (and not Ctrl, which some keyboards add to type a character)
            // is a command only: it types nothing.
            if (!char.IsControl(e.KeyChar) && (ModifierKeys & (Keys.Alt | Keys.Control)) != Keys.Alt)
                Edit(() => region.OnCommandSend(e.KeyChar.ToString()));
            e.Handled = true;
        }

        private void CanvasMouseDown(object sender, MouseEventArgs e)
        {
            canvas.Focus();
            if (e.Button != MouseButtons.Right)
            {
                Edit(() => region.OnMouseDown(ToRegion(e)));
                return;
            }
            var menu = new ContextMenuStrip();
            var context = new MenuContext();
            foreach (MenuButton button in region.GetContextMenuItems(context))
                menu.Items.Add(ToMenuItem(button, context));
            if (menu.Items.Count > 0)
                menu.Show(canvas, e.Location);
        }

        private ToolStripItem ToMenuItem(MenuButton button, MenuContext context)
        {
            if (button.Text == "-")
                return new ToolStripSeparator();
            var item = new ToolStripMenuItem(button.Text) { Enabled = button.Enabled, Checked = button.Checked };
            foreach (MenuButton child in button.Children)
                item.DropDownItems.Add(ToMenuItem(child, context));
            if (button.Children.Count == 0)
                item.Click += (s, e) => { Edit(() => button.Click(context)); canvas.Invalidate(); };
            return item;
        }

        /// <summary>Runs an action on the region and keeps the state before it when the text changed.</summary>
        private void Edit(Action action)
        {
            object step = Call(region, "GetHistoryStep");
            string before = (string)Call(region, "GetSerialization");
            action();
            // A dialog the action showed took the keyboard, and Mono gives it back to nobody.
            canvas.Focus();
            if ((string)Call(region, "GetSerialization") != before)
                history.Push(step);
        }

        private MouseEventOptions ToRegion(MouseEventArgs e)
        {
            return new MouseEventOptions(e.Button, e.Clicks, e.X - region.Location.X, e.Y - region.Location.Y, e.Delta);
        }

        private static string ToToken(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left: return "LEFT";
                case Keys.Right: return "RIGHT";
                case Keys.Shift | Keys.Left: case Keys.Control | Keys.Shift | Keys.Left: return "SLEFT";
                case Keys.Shift | Keys.Right: case Keys.Control | Keys.Shift | Keys.Right: return "SRIGHT";
                case Keys.Control | Keys.Left: return "CLEFT";
                case Keys.Control | Keys.Right: return "CRIGHT";
                case Keys.Home: return "HOME";
                case Keys.End: return "END";
                case Keys.Delete: return "DELETE";
                case Keys.Back: return "\b";
                case Keys.Enter: case Keys.Shift | Keys.Enter: return "ENTER";
                case Keys.Tab: return "TAB";
                case Keys.Control | Keys.A: return "SELECTALL";
                default: return null;
            }
        }

        private static Cursor ToCursor(CursorType type)
        {
            switch (type)
            {
                case CursorType.IBeam: return Cursors.IBeam;
                case CursorType.Hand: return Cursors.Hand;
                case CursorType.Move: return Cursors.SizeAll;
                case CursorType.No: return Cursors.No;
                case CursorType.Wait: return Cursors.WaitCursor;
                default: return Cursors.Default;
            }
        }

        /// <summary>The plug-in is not referenced: its own members are called by name.</summary>
        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method).Invoke(target, args);
        }

        /// <summary>The drawing surface: double-buffered, and every key is an input key.</summary>
        private class Canvas : Control
        {
            public Canvas()
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Selectable, true);
                TabStop = true;
            }

            protected override bool IsInputKey(Keys keyData) => true;
        }

        /// <summary>The clipboard manager the region pastes from: the WinForms clipboard.</summary>
        private class FormsClipboard : IClipboardManager
        {
            public bool Contains(string format) => Clipboard.ContainsData(format);
            public object GetData(string format) => Clipboard.GetData(format);
        }
    }
}
