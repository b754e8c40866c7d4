using System.Windows.Forms;
using WriterManager.Controls;

namespace WriterManager
{
	public static partial class WriterEnvironment
	{
		/// <summary>
		/// The one floating toolbar window; it serves the area it was last shown for.
		/// </summary>
		internal static ToolbarWindow Toolbar;

		/// <summary>
		/// Shows the toolbar for the area, creating it the first time or after it was closed, and
		/// turns it to this area when it served another one.
		/// </summary>
		public static void ShowToolbar(WriterArea area)
		{
			if (Toolbar == null || Toolbar.IsDisposed)
			{
				Toolbar = new ToolbarWindow();
				// Owned by the window the key was pressed in, so it floats above it.
				if (Form.ActiveForm != null)
					Toolbar.Owner = Form.ActiveForm;
			}
			Toolbar.Area = area;
			Toolbar.Show();
		}
	}
}
