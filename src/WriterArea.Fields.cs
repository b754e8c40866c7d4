using System;
using System.Collections.Generic;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea
	{
		#region Fields and hyperlinks

		internal void HyperlinkDialog()
		{
			throw new NotImplementedException("Fields and hyperlinks");
		}

		internal void ProcessHyperlink()
		{
			throw new NotImplementedException("Fields and hyperlinks");
		}

		internal void FieldDialog()
		{
			throw new NotImplementedException("Fields and hyperlinks");
		}

		internal void UpdateSelectedField()
		{
			throw new NotImplementedException("Fields and hyperlinks");
		}

		internal void FieldToGlyphs()
		{
			throw new NotImplementedException("Fields and hyperlinks");
		}

		#endregion
	}
}
