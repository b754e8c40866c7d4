/*
 * Keeps focus-loss messages away from the standard ListBox window procedure and passes every other
 * message on.
 */
using System.Drawing.Drawing2D;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.ComponentModel;

namespace WriterManager.Controls
{
	[DisplayName("ListBox Extended")]
	[Description("Custom ListBox that don't cause flickering opening a ComboBox Menu.")]
	[ToolboxItem(true), DesignerCategory("code")]
	public class ListBoxEx : ListBox
	{
		protected override void WndProc(ref Message m)
		{
			// Dropping WM_KILLFOCUS here means base.WndProc never handles the list box losing
			// focus.
			if (m.Msg != WM_KILLFOCUS)
			{
				base.WndProc(ref m);
			}
		}

		int WM_KILLFOCUS = 0x0008;
	}
}
