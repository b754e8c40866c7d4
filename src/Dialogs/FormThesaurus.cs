using System;
using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	public class FormThesaurus : Form
	{
		public FormThesaurus(WriterArea area)
		{
			throw new NotImplementedException("Spell check as you type, the spelling dialog and the thesaurus");
		}
	}
}
