// Stand-in for the host program's API (formula terms), written from the
// plug-in's callers; it is not the real host. A plain shunting-yard over numbers, names, strings,
// + - * / ^ = and brackets, with function calls name(a, b, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SMath.Manager
{
    public enum TermType
    {
        Invalid,
        Number,
        Operand,
        String,
        Operator,
        Function,
        Bracket
    }

    /// <summary>
    /// One term of a formula in postfix order. Operators have 2 arguments (1 for the unary minus),
    /// functions the count of their arguments, and a Bracket term ("(", 1 argument) keeps the
    /// brackets the writer put around the term before it.
    /// </summary>
    public class Term
    {
        public Term(string text, TermType type, int args)
        {
            Text = text;
            Type = type;
            ArgsCount = args;
        }

        public string Text { get; }
        public TermType Type { get; }
        public int ArgsCount { get; }

        public Term Clone() => new Term(Text, Type, ArgsCount);

        public override string ToString() => Text;
    }

    public static class TermsConverter
    {
        private const int UnaryPrecedence = 4;
        private const int AtomPrecedence = 100;

        private static int Precedence(string op)
        {
            switch (op)
            {
                case "=": return 1;
                case "+": case "-": return 2;
                case "*": case "/": return 3;
                case "^": return 5;
                default: throw new FormatException("Unknown operator '" + op + "'.");
            }
        }

        private static bool IsRightAssociative(string op) => op == "^";

        private static bool IsOperatorChar(char c) => "+-*/^=".IndexOf(c) >= 0;

        private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsNamePart(char c) => char.IsLetterOrDigit(c) || c == '_';

        private enum Kind { Binary, Unary, Bracket, Call }

        private class Pending
        {
            public Kind Kind;
            public string Text;
            public int Args;
            public bool Empty = true;
        }

        /// <summary>Infix text to postfix terms; throws FormatException on text it cannot read.</summary>
        public static Term[] ToTerms(string text)
        {
            var output = new List<Term>();
            var stack = new Stack<Pending>();
            bool expectOperand = true;
            int i = 0;
            text = text ?? string.Empty;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    if (!expectOperand) throw Error(text, i);
                    int start = i;
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                    if (i < text.Length && text[i] == '.')
                    {
                        i++;
                        while (i < text.Length && char.IsDigit(text[i])) i++;
                    }
                    output.Add(new Term(text.Substring(start, i - start), TermType.Number, 0));
                    MarkOperand(stack);
                    expectOperand = false;
                }
                else if (IsNameStart(c))
                {
                    if (!expectOperand) throw Error(text, i);
                    int start = i;
                    while (i < text.Length && IsNamePart(text[i])) i++;
                    string name = text.Substring(start, i - start);
                    int j = i;
                    while (j < text.Length && char.IsWhiteSpace(text[j])) j++;
                    MarkOperand(stack);
                    if (j < text.Length && text[j] == '(')
                    {
                        stack.Push(new Pending { Kind = Kind.Call, Text = name });
                        i = j + 1;
                        expectOperand = true;
                    }
                    else
                    {
                        output.Add(new Term(name, TermType.Operand, 0));
                        expectOperand = false;
                    }
                }
                else if (c == '"')
                {
                    if (!expectOperand) throw Error(text, i);
                    int end = text.IndexOf('"', i + 1);
                    if (end < 0) throw Error(text, i);
                    output.Add(new Term(text.Substring(i, end - i + 1), TermType.String, 0));
                    MarkOperand(stack);
                    i = end + 1;
                    expectOperand = false;
                }
                else if (c == '(')
                {
                    if (!expectOperand) throw Error(text, i);
                    MarkOperand(stack);
                    stack.Push(new Pending { Kind = Kind.Bracket, Text = "(" });
                    i++;
                }
                else if (c == ')' || c == ',')
                {
                    Pending open = PopUntilOpen(stack, output, text, i);
                    if (expectOperand && !(c == ')' && open.Kind == Kind.Call && open.Empty)) throw Error(text, i);
                    if (c == ',')
                    {
                        if (open.Kind != Kind.Call) throw Error(text, i);
                        open.Args++;
                        expectOperand = true;
                    }
                    else
                    {
                        stack.Pop();
                        if (open.Kind == Kind.Call)
                            output.Add(new Term(open.Text, TermType.Function, open.Empty ? 0 : open.Args + 1));
                        else
                            output.Add(new Term("(", TermType.Bracket, 1));
                        expectOperand = false;
                    }
                    i++;
                }
                else if (IsOperatorChar(c))
                {
                    string op = c.ToString();
                    if (expectOperand)
                    {
                        if (c != '-' && c != '+') throw Error(text, i);
                        MarkOperand(stack);
                        if (c == '-') stack.Push(new Pending { Kind = Kind.Unary, Text = op });
                    }
                    else
                    {
                        int p = Precedence(op);
                        while (stack.Count > 0 && (stack.Peek().Kind == Kind.Binary || stack.Peek().Kind == Kind.Unary))
                        {
                            Pending top = stack.Peek();
                            int tp = top.Kind == Kind.Unary ? UnaryPrecedence : Precedence(top.Text);
                            if (tp > p || (tp == p && !IsRightAssociative(op)))
                                output.Add(ToTerm(stack.Pop()));
                            else
                                break;
                        }
                        stack.Push(new Pending { Kind = Kind.Binary, Text = op });
                        expectOperand = true;
                    }
                    i++;
                }
                else
                {
                    throw Error(text, i);
                }
            }
            if (expectOperand && (output.Count > 0 || stack.Count > 0)) throw Error(text, text.Length);
            while (stack.Count > 0)
            {
                Pending top = stack.Pop();
                if (top.Kind == Kind.Bracket || top.Kind == Kind.Call) throw new FormatException("Unbalanced brackets in '" + text + "'.");
                output.Add(ToTerm(top));
            }
            return output.ToArray();
        }

        private static void MarkOperand(Stack<Pending> stack)
        {
            if (stack.Count > 0) stack.Peek().Empty = false;
        }

        private static Pending PopUntilOpen(Stack<Pending> stack, List<Term> output, string text, int i)
        {
            while (stack.Count > 0 && (stack.Peek().Kind == Kind.Binary || stack.Peek().Kind == Kind.Unary))
                output.Add(ToTerm(stack.Pop()));
            if (stack.Count == 0) throw Error(text, i);
            return stack.Peek();
        }

        private static Term ToTerm(Pending p) => new Term(p.Text, TermType.Operator, p.Kind == Kind.Unary ? 1 : 2);

        private static FormatException Error(string text, int position) =>
            new FormatException(string.Format(CultureInfo.InvariantCulture, "Cannot read '{0}' at position {1}.", text, position));

        /// <summary>Postfix terms back to infix text, with brackets where precedence needs them.</summary>
        public static string ToString(Term[] terms)
        {
            var stack = new Stack<KeyValuePair<string, int>>();
            foreach (Term t in terms ?? new Term[0])
            {
                if (t.Type == TermType.Operator && t.ArgsCount == 2)
                {
                    var right = Pop(stack);
                    var left = Pop(stack);
                    int p = Precedence(t.Text);
                    bool rightAssoc = IsRightAssociative(t.Text);
                    string l = left.Value < p || (rightAssoc && left.Value == p) ? "(" + left.Key + ")" : left.Key;
                    string r = right.Value < p || (!rightAssoc && right.Value == p) ? "(" + right.Key + ")" : right.Key;
                    stack.Push(new KeyValuePair<string, int>(l + t.Text + r, p));
                }
                else if (t.Type == TermType.Operator && t.ArgsCount == 1)
                {
                    var operand = Pop(stack);
                    string o = operand.Value < UnaryPrecedence ? "(" + operand.Key + ")" : operand.Key;
                    stack.Push(new KeyValuePair<string, int>(t.Text + o, UnaryPrecedence));
                }
                else if (t.Type == TermType.Bracket)
                {
                    stack.Push(new KeyValuePair<string, int>("(" + Pop(stack).Key + ")", AtomPrecedence));
                }
                else if (t.Type == TermType.Function)
                {
                    var args = new string[t.ArgsCount];
                    for (int k = t.ArgsCount - 1; k >= 0; k--) args[k] = Pop(stack).Key;
                    stack.Push(new KeyValuePair<string, int>(t.Text + "(" + string.Join(",", args) + ")", AtomPrecedence));
                }
                else
                {
                    stack.Push(new KeyValuePair<string, int>(t.Text, AtomPrecedence));
                }
            }
            if (stack.Count > 1) throw new ArgumentException("The terms do not form one expression.");
            return stack.Count == 0 ? string.Empty : stack.Pop().Key;
        }

        private static KeyValuePair<string, int> Pop(Stack<KeyValuePair<string, int>> stack)
        {
            if (stack.Count == 0) throw new ArgumentException("The terms do not form one expression.");
            return stack.Pop();
        }

        /// <summary>The terms in the standard (language-neutral) notation: here a copy.</summary>
        public static Term[] ToStandard(SessionProfile sessionProfile, Term[] terms)
        {
            return (terms ?? new Term[0]).Select(t => t.Clone()).ToArray();
        }

        /// <summary>
        /// Decodes a term typed in its encoded form "\text\": the enclosing backslashes go and a
        /// doubled backslash inside stands for one.
        /// </summary>
        public static string DecodeText(string text, MetaContext context)
        {
            if (text == null) return string.Empty;
            if (text.Length > 1 && text[0] == '\\' && text[text.Length - 1] == '\\')
                text = text.Substring(1, text.Length - 2);
            return text.Replace("\\\\", "\\");
        }
    }
}
