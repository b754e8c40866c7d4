using System;
using System.Collections.Generic;
using System.Security;
using SMath.Manager;

namespace WriterManager.Tools
{
	/// <summary>
	/// Turns the host's postfix terms of a formula into presentation MathML.
	/// </summary>
	public static class MathML
	{
		const int AtomPrecedence = 100;
		const int UnaryPrecedence = 4;

		/// <summary>
		/// A piece of markup on the stack: its precedence tells whether it needs brackets as an
		/// operand, and Inner holds the markup inside brackets the writer typed, which a fraction
		/// or an exponent drops.
		/// </summary>
		class Node
		{
			public string Markup;
			public int Precedence = AtomPrecedence;
			public string Inner;
		}

		/// <summary>
		/// The MathML elements of the formula (without the enclosing math element), built with a
		/// stack: numbers as mn, names as mi, strings as ms, "/" as mfrac, "^" as msup, other
		/// operators as mo in an mrow, functions as the name applied to its bracketed arguments.
		/// </summary>
		public static string ToMathML(Term[] terms, SessionProfile sessionProfile)
		{
			var stack = new Stack<Node>();
			foreach (Term term in terms ?? new Term[0])
			{
				string text = SecurityElement.Escape(term.Text);
				switch (term.Type)
				{
					case TermType.Number:
						stack.Push(new Node { Markup = "<mn>" + text + "</mn>" });
						break;
					case TermType.Operand:
						stack.Push(new Node { Markup = "<mi>" + text + "</mi>" });
						break;
					case TermType.String:
						stack.Push(new Node { Markup = "<ms>" + SecurityElement.Escape(term.Text.Trim('"')) + "</ms>" });
						break;
					case TermType.Bracket:
						string inner = stack.Pop().Markup;
						stack.Push(new Node { Markup = Brackets(inner), Inner = inner });
						break;
					case TermType.Function:
						var args = new string[term.ArgsCount];
						for (int i = term.ArgsCount - 1; i >= 0; i--)
							args[i] = stack.Pop().Markup;
						stack.Push(new Node { Markup = "<mrow><mi>" + text + "</mi><mo>&#x2061;</mo>" + Brackets(string.Join("<mo>,</mo>", args)) + "</mrow>" });
						break;
					case TermType.Operator:
						if (term.ArgsCount == 1)
						{
							stack.Push(new Node { Markup = "<mrow><mo>" + text + "</mo>" + Operand(stack.Pop(), UnaryPrecedence) + "</mrow>", Precedence = UnaryPrecedence });
							break;
						}
						Node right = stack.Pop(), left = stack.Pop();
						if (term.Text == "/")
							stack.Push(new Node { Markup = "<mfrac>" + (left.Inner ?? left.Markup) + (right.Inner ?? right.Markup) + "</mfrac>" });
						else if (term.Text == "^")
							stack.Push(new Node { Markup = "<msup>" + Operand(left, AtomPrecedence) + (right.Inner ?? right.Markup) + "</msup>", Precedence = UnaryPrecedence + 1 });
						else
						{
							int precedence = Precedence(term.Text);
							// Same precedence: brackets on the right only, as the operators group
							// from the left.
							stack.Push(new Node { Markup = "<mrow>" + Operand(left, precedence) + "<mo>" + (term.Text == "*" ? "&#x22C5;" : text) + "</mo>" + Operand(right, precedence + 1) + "</mrow>", Precedence = precedence });
						}
						break;
					default:
						stack.Push(new Node { Markup = "<mtext>" + text + "</mtext>" });
						break;
				}
			}
			var nodes = stack.ToArray();
			Array.Reverse(nodes);
			return string.Join(string.Empty, Array.ConvertAll(nodes, n => n.Markup));
		}

		static int Precedence(string op)
		{
			switch (op)
			{
				case "+": case "-": return 2;
				case "*": return 3;
				default: return 1;
			}
		}

		/// <summary>
		/// The node's markup, in brackets when it binds less tightly than the operator needs.
		/// </summary>
		static string Operand(Node node, int precedence)
		{
			return node.Precedence < precedence ? Brackets(node.Markup) : node.Markup;
		}

		static string Brackets(string markup)
		{
			return "<mrow><mo>(</mo>" + markup + "<mo>)</mo></mrow>";
		}
	}
}
