using System;
using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	public class FormCommands : Form
	{
		public FormCommands()
		{
			throw new NotImplementedException("Keyboard commands, text tools, and the commands and statistics dialogs");
		}
	}
}
