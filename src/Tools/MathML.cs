using System;
using SMath.Manager;

namespace WriterManager.Tools
{
	/// <summary>
	/// Turns the host's postfix terms of a formula into presentation MathML.
	/// </summary>
	public static class MathML
	{
		public static string ToMathML(Term[] terms, SessionProfile sessionProfile)
		{
			throw new NotImplementedException("Formulas inside the text, and MathML");
		}
	}
}
