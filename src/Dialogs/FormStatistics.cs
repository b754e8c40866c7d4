using System;
using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	public class FormStatistics : Form
	{
		public FormStatistics(WriterArea area)
		{
			throw new NotImplementedException("Keyboard commands, text tools, and the commands and statistics dialogs");
		}
	}
}
