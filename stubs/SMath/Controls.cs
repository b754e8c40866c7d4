// Stand-in for the host program's API, written from the plug-in's
// callers; it is not the real host. Types whose names no caller spells (Worksheet,
// RegionChildren) have plain names of our own.
using System;
using System.Collections.Generic;
using System.Drawing;
using SMath.Drawing;
using SMath.Manager;

namespace SMath.Controls
{
    public enum RegionSelectionStatus
    {
        Empty,
        Partial,
        Full
    }

    public enum OptimizationType
    {
        None,
        Symbolic,
        Numeric
    }

    /// <summary>A region whose text can be edited at its caret, one character at a time.</summary>
    public interface IRegionWithEditableText
    {
        /// <summary>The character just before the caret; false when there is none.</summary>
        bool TryGetPreviousChar(out char c);

        /// <summary>Replaces the character just before the caret; false when there is none.</summary>
        bool SetPreviousChar(char c);
    }

    /// <summary>The worksheet that holds regions: its metadata, and the text inserted into it.</summary>
    public class Worksheet
    {
        /// <summary>Metadata by language abbreviation, e.g. "ENG".</summary>
        public Dictionary<string, WorksheetInfo> MetaData { get; } = new Dictionary<string, WorksheetInfo>();

        /// <summary>Every text passed to Insert, in order.</summary>
        public List<string> InsertedTexts { get; } = new List<string>();

        /// <summary>Inserts text at the worksheet's cursor (here: records it).</summary>
        public void Insert(string text)
        {
            InsertedTexts.Add(text);
        }
    }

    /// <summary>The child regions of a region, found by their reference code.</summary>
    public class RegionChildren
    {
        private readonly Dictionary<string, RegionBase> children = new Dictionary<string, RegionBase>();

        public int Count => children.Count;

        public RegionBase this[string code] => children[code];

        public void Add(string code, RegionBase child)
        {
            children[code] = child;
        }

        public bool Remove(string code) => children.Remove(code);

        /// <summary>Gives the child's size and middle line (from its top); false when no child has the code.</summary>
        public bool TryResolveRef(string code, ref Size size, ref float middleLine)
        {
            RegionBase child;
            if (code == null || !children.TryGetValue(code, out child)) return false;
            size = child.Size;
            middleLine = child is MathRegion math ? math.MiddleLine : child.Size.Height / 2f;
            return true;
        }

        /// <summary>Moves the child to the location (in its owner's coordinates); the last three arguments are unused.</summary>
        public void ReviseByRef(string code, PointF location, object arg1, object arg2, object arg3)
        {
            RegionBase child;
            if (code == null || !children.TryGetValue(code, out child)) return;
            child.Location = new Point((int)Math.Round(location.X), (int)Math.Round(location.Y));
        }
    }

    /// <summary>
    /// A region of a worksheet. The host sets its place, size, focus and look, and calls the
    /// virtual event methods; the default bodies do nothing.
    /// </summary>
    public class RegionBase
    {
        private bool focused;

        public RegionBase() : this(new SessionProfile())
        {
        }

        public RegionBase(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile ?? new SessionProfile();
        }

        public SessionProfile SessionProfile { get; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public FontInfo Font { get; set; } = new FontInfo("Arial", 10f, FontfaceStyle.Regular);
        public Color TextColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;

        /// <summary>The worksheet holding the region, or null.</summary>
        public Worksheet Parent { get; set; }

        public RegionChildren Children { get; } = new RegionChildren();
        public MetaContext CurrentMetaContext { get; set; } = new MetaContext();

        public virtual bool Focused
        {
            get { return focused; }
            set { focused = value; }
        }

        /// <summary>Raised by Invalidate: the region asks to be painted again.</summary>
        public event EventHandler Invalidated;

        public virtual void Invalidate()
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnPaint(PaintEventOptions e)
        {
        }

        public virtual void OnKeyDown(KeyEventOptions e)
        {
        }

        public virtual void OnKeyUp(KeyEventOptions e)
        {
        }

        /// <summary>A typed text, or a command token such as "LEFT", "\b" or "DELETE".</summary>
        public virtual void OnCommandSend(string value)
        {
        }

        public virtual void OnMouseDown(MouseEventOptions e)
        {
        }

        public virtual void OnMouseMove(MouseEventOptions e)
        {
        }

        public virtual void OnMouseUp(MouseEventOptions e)
        {
        }

        public virtual MenuButton[] GetContextMenuItems(MenuContext context)
        {
            return new MenuButton[0];
        }

        public virtual CursorType GetCursorType(MouseEventOptions e)
        {
            return CursorType.Default;
        }

        public virtual bool Copy(IClipboardManager clipboard)
        {
            return false;
        }

        public virtual bool Paste(IClipboardManager clipboard)
        {
            return false;
        }

        public virtual RegionSelectionStatus GetSelectionStatus()
        {
            return RegionSelectionStatus.Empty;
        }
    }
}
