// Stand-in for the host program's API, written from the plug-in's
// callers; it is not the real host. Types whose names no caller spells (LanguageInfo, MetaContext)
// have plain names of our own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SMath.Drawing;

namespace SMath.Manager
{
    /// <summary>The language of a session, e.g. "ENG".</summary>
    public class LanguageInfo
    {
        public LanguageInfo(string abbr)
        {
            Abbr = abbr;
        }

        public string Abbr { get; set; }

        public override string ToString() => Abbr;
    }

    /// <summary>The settings of one session of the host.</summary>
    public class SessionProfile
    {
        public SessionProfile() : this("ENG")
        {
        }

        public SessionProfile(string languageAbbr)
        {
            CurrentLanguage = new LanguageInfo(languageAbbr);
        }

        public LanguageInfo CurrentLanguage { get; set; }
    }

    /// <summary>Values of the running program.</summary>
    public static class GlobalParams
    {
        private static string applicationPath;

        public static double ScreenDpi { get; set; } = 96d;

        /// <summary>Full path of the program file; by default the entry assembly, else the process.</summary>
        public static string ApplicationPath
        {
            get
            {
                if (applicationPath == null)
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    applicationPath = entry != null ? entry.Location : Process.GetCurrentProcess().MainModule.FileName;
                }
                return applicationPath;
            }
            set { applicationPath = value; }
        }
    }

    public enum OSType
    {
        Windows,
        Unix,
        MacOS
    }

    /// <summary>What the host is running on; the Windows desktop host by default.</summary>
    public static class GlobalProfile
    {
        public static OSType OS { get; set; } = OSType.Windows;
        public static bool IsWebApplication { get; set; }
    }

    /// <summary>Group of a keyboard command.</summary>
    public enum CommandContext
    {
        None,
        Edit,
        Format,
        Misc
    }

    /// <summary>Keys and modifiers, with the values of System.Windows.Forms.Keys (one is cast to the other).</summary>
    [Flags]
    public enum InputKeys
    {
        KeyCode = 0xFFFF,
        Modifiers = unchecked((int)0xFFFF0000),
        None = 0,
        LButton = 1, RButton = 2, Cancel = 3, MButton = 4, XButton1 = 5, XButton2 = 6,
        Back = 8, Tab = 9, LineFeed = 10, Clear = 12, Return = 13, Enter = 13,
        ShiftKey = 16, ControlKey = 17, Menu = 18, Pause = 19, Capital = 20, CapsLock = 20,
        KanaMode = 21, HanguelMode = 21, HangulMode = 21, JunjaMode = 23, FinalMode = 24, HanjaMode = 25, KanjiMode = 25,
        Escape = 27, IMEConvert = 28, IMENonconvert = 29, IMEAccept = 30, IMEAceept = 30, IMEModeChange = 31,
        Space = 32, Prior = 33, PageUp = 33, Next = 34, PageDown = 34,
        End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        Select = 41, Print = 42, Execute = 43, Snapshot = 44, PrintScreen = 44, Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1 = 49, D2 = 50, D3 = 51, D4 = 52, D5 = 53, D6 = 54, D7 = 55, D8 = 56, D9 = 57,
        A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
        N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
        LWin = 91, RWin = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad4 = 100,
        NumPad5 = 101, NumPad6 = 102, NumPad7 = 103, NumPad8 = 104, NumPad9 = 105,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2 = 113, F3 = 114, F4 = 115, F5 = 116, F6 = 117, F7 = 118, F8 = 119, F9 = 120, F10 = 121, F11 = 122, F12 = 123,
        F13 = 124, F14 = 125, F15 = 126, F16 = 127, F17 = 128, F18 = 129, F19 = 130, F20 = 131, F21 = 132, F22 = 133, F23 = 134, F24 = 135,
        NumLock = 144, Scroll = 145,
        LShiftKey = 160, RShiftKey = 161, LControlKey = 162, RControlKey = 163, LMenu = 164, RMenu = 165,
        BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
        BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
        MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179,
        LaunchMail = 180, SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
        OemSemicolon = 186, Oem1 = 186, Oemplus = 187, Oemcomma = 188, OemMinus = 189, OemPeriod = 190,
        OemQuestion = 191, Oem2 = 191, Oemtilde = 192, Oem3 = 192,
        OemOpenBrackets = 219, Oem4 = 219, OemPipe = 220, Oem5 = 220,
        OemCloseBrackets = 221, Oem6 = 221, OemQuotes = 222, Oem7 = 222, Oem8 = 223,
        OemBackslash = 226, Oem102 = 226, ProcessKey = 229, Packet = 231,
        Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249, Play = 250, Zoom = 251, NoName = 252, Pa1 = 253, OemClear = 254,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000
    }

    /// <summary>A key pressed or released.</summary>
    public class KeyEventOptions
    {
        public KeyEventOptions(InputKeys keyData)
        {
            KeyData = keyData;
        }

        /// <summary>The key with its modifiers.</summary>
        public InputKeys KeyData { get; }

        /// <summary>The key without modifiers, as a number (17 is the Control key).</summary>
        public int KeyCode => (int)(KeyData & InputKeys.KeyCode);

        public bool Shift => (KeyData & InputKeys.Shift) == InputKeys.Shift;
        public bool Control => (KeyData & InputKeys.Control) == InputKeys.Control;
        public bool Alt => (KeyData & InputKeys.Alt) == InputKeys.Alt;
    }

    /// <summary>A mouse event in the coordinates of the receiver.</summary>
    public class MouseEventOptions
    {
        public MouseEventOptions(MouseButtons button, int clicks, float x, float y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButtons Button { get; }
        public int Clicks { get; }
        public float X { get; }
        public float Y { get; }
        public int Delta { get; }
        public PointF Location => new PointF(X, Y);
    }

    /// <summary>A request to paint: the graphics to draw on and the rectangle it concerns.</summary>
    public class PaintEventOptions
    {
        public PaintEventOptions(IGraphics graphics, RectangleF clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public IGraphics Graphics { get; }
        public RectangleF ClipRectangle { get; }
    }

    /// <summary>What a context menu was opened on; handed to the chosen item's action.</summary>
    public class MenuContext
    {
    }

    /// <summary>An item of a context menu; the text "-" is a separator.</summary>
    public class MenuButton
    {
        public MenuButton(string text) : this(text, null)
        {
        }

        public MenuButton(string text, Action<MenuContext> action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public Action<MenuContext> Action { get; set; }
        public List<MenuButton> Children { get; } = new List<MenuButton>();

        public void AppendChild(MenuButton child)
        {
            Children.Add(child);
        }

        /// <summary>Runs the item's action, when it has one and is enabled.</summary>
        public void Click(MenuContext context)
        {
            if (Enabled && Action != null) Action(context);
        }

        public override string ToString() => Text;
    }

    public enum CursorType
    {
        Default,
        Arrow,
        IBeam,
        Hand,
        Copy,
        Move,
        No,
        Wait
    }

    /// <summary>The clipboard as the host hands it to a region for pasting.</summary>
    public interface IClipboardManager
    {
        bool Contains(string format);
        object GetData(string format);
    }

    /// <summary>Metadata of a worksheet in one language.</summary>
    public class WorksheetInfo
    {
        public WorksheetInfo(string title)
        {
            Title = title ?? string.Empty;
            Author = string.Empty;
        }

        public string Title { get; set; }
        public string Author { get; set; }
    }

    /// <summary>A plain list.</summary>
    public class ParallelList<T> : List<T>
    {
        public ParallelList()
        {
        }

        public ParallelList(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>The context in which encoded text is decoded (the worksheet's names).</summary>
    public class MetaContext
    {
    }
}
