using System.Windows.Forms;

namespace WriterManager.Controls
{
	/// <summary>
	/// A drop-down grid of cells.
	/// </summary>
	public class ToolStripMenuGrid : ToolStripDropDown
	{
	}
}
