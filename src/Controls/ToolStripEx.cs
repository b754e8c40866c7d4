/*
 * When ClickThrough is on, this ToolStrip subclass lets the base window procedure run and then
 * changes an activate-and-eat result to plain activate.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WriterManager.Controls
{
	[DisplayName("ToolStrip Extended")]
	[Description("Custom ToolStrip with OnClick behaviour fixed.")]
	[ToolboxItem(true), DesignerCategory("code")]
	public class ToolStripEx : ToolStrip
	{
		const uint MA_ACTIVATE = 1;
		const uint MA_ACTIVATEANDEAT = 2;

		public bool ClickThrough { get; set; }
		public ToolTip ToolTip { get; set; }
		
		bool clickThrough = true;
		
		public ToolStripEx() : base() 
		{
			// The rewrite is on by default, and callers can switch it off.
			ClickThrough = true;
		}

		protected override void WndProc(ref Message m)
		{
			// Base runs first so that the result it sets can be checked and replaced.
			base.WndProc(ref m);
			
			if (ClickThrough && m.Msg == 0x0021 && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
				m.Result = new IntPtr(MA_ACTIVATE);
		}
	}
}
