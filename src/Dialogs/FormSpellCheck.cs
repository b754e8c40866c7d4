using System;
using System.Windows.Forms;

namespace WriterManager.Dialogs
{
	public class FormSpellCheck : Form
	{
		public FormSpellCheck(WriterArea area)
		{
			throw new NotImplementedException("Spell check as you type, the spelling dialog and the thesaurus");
		}
	}
}
