using System.Timers;
using WriterManager.Glyphs;

namespace WriterManager {

	// Caret position in the text.
	// Index - index of the glyph after the caret, it is possible that text.Glyphs.Count == Index;
	public class Caret : System.IDisposable {

		public int Index { get; set; }
		public int Line { get; set; }
		public Glyph Template { get; set; }
		public bool Hide { get; set; }

		public bool HasCustomStyle { get; set; }
		public bool HoldStyle { get; set; }

		public Timer Blink { get; private set; }
		public bool IsBlinkVisible { get; internal set; }

		public Caret() {
			// Interval is in milliseconds, so the blink toggles every 600 ms; the timer is created
			// disabled and is released in Dispose.
			this.Blink = new Timer(600);
			this.Init();
		}

		/// <summary>
		/// Resets position and visibility but leaves Template, HoldStyle and the timer untouched.
		/// </summary>
		public void Init() {
			this.Index = 0;
			this.Line = 0;
			this.HasCustomStyle = false;
			this.Hide = false;
			this.IsBlinkVisible = true;
		}

		public void Dispose() {
			this.Blink.Dispose();
		}
	}
}
