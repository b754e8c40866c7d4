using System;
using System.Collections.Generic;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea
	{
		#region Math

		internal void MathEdit()
		{
			throw new NotImplementedException("Formulas inside the text, and MathML");
		}

		#endregion
	}
}
