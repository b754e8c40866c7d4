/*
 * Each host override forwards one-to-one to the WriterArea. The constructor subscribes to the
 * area's events so that repaints and region size follow the area's layout, and the Focused setter
 * keeps the base region's focus and the area's focus in step.
 */
using SMath.Controls;
using SMath.Manager;
using WriterManager.TextLogic;

namespace WriterManager
{
	/// <summary>
	/// The region the host loads: the plug-in's start. It holds one WriterArea, hands the host's
	/// calls to it, and turns the area's changes into repaints and size updates.
	/// </summary>
	public class WriterRegion : RegionBase
	{
		#region Start

		/// <summary>
		/// The static constructor runs WriterEnvironment.Init once, before the first instance is
		/// created or any static member is used.
		/// </summary>
		static WriterRegion()
		{
			WriterEnvironment.Init();
		}

		public WriterRegion(SessionProfile sessionProfile) : base(sessionProfile)
		{
			Area = new WriterArea(sessionProfile);
			Area.Parent = this;
			Area.CurrentLanguage = sessionProfile.CurrentLanguage.Abbr;
			// The handlers are attached before Size is copied. A repaint request only invalidates,
			// while size or text changes copy Area.Size, so the region grows or shrinks with the
			// laid-out text.
			Area.CanvasChanged += (sender, e) => Invalidate();
			Area.SizeChanged += (sender, e) => Size = Area.Size;
			Area.TextChanged += (sender, e) => Size = Area.Size;
			Size = Area.Size;
		}

		internal WriterArea Area { get; }

		#endregion

		#region Host calls

		/// <summary>
		/// The getter reports the area's focus, not the base value. The setter updates both and
		/// then requests a repaint.
		/// </summary>
		public override bool Focused
		{
			get { return Area.Focused; }
			set
			{
				base.Focused = value;
				Area.Focused = value;
				Invalidate();
			}
		}

		public override void OnPaint(PaintEventOptions e) => Area.OnPaint(e);

		public override void OnKeyDown(KeyEventOptions e) => Area.OnKeyDown(e);

		public override void OnKeyUp(KeyEventOptions e) => Area.OnKeyUp(e);

		public override void OnCommandSend(string value) => Area.OnCommandSend(value);

		public override void OnMouseDown(MouseEventOptions e) => Area.OnMouseDown(e);

		public override void OnMouseMove(MouseEventOptions e) => Area.OnMouseMove(e);

		public override void OnMouseUp(MouseEventOptions e) => Area.OnMouseUp(e);

		public override MenuButton[] GetContextMenuItems(MenuContext context) => Area.GetContextMenuItems(context);

		public override CursorType GetCursorType(MouseEventOptions e) => Area.GetCursorType(e);

		public override bool Copy(IClipboardManager clipboard) => Area.Copy(clipboard);

		public override bool Paste(IClipboardManager clipboard) => Area.Paste(clipboard);

		public override RegionSelectionStatus GetSelectionStatus() => Area.GetSelectionStatus();

		#endregion

		#region Storage and history

		/// <summary>
		/// Serialization, loading and history steps are all produced by the area.
		/// </summary>
		public string GetSerialization() => Area.GetSerialization();

		public void SetWriterData(string writerData) => Area.SetWriterData(writerData);

		public WriterAreaHistoryStep GetHistoryStep() => Area.GetHistoryStep();

		#endregion
	}
}
