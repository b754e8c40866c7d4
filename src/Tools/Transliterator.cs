/*
 * Turns positive list numbers into letter sequences over a Latin, Greek or Russian alphabet, or
 * into Roman numerals, lowercased on request, and names control characters. The three letter forms
 * share one bijective routine and differ only in the alphabet passed in; zero and negative numbers
 * come back as plain digits.
 */
using System.Collections.Generic;
using System.Text;

namespace WriterManager.Tools
{
	/// <summary>
	/// Letter numbering for lists, the Greek/Latin swap map and readable names of control
	/// characters.
	/// </summary>
	public static class Transliterator
	{
		public static Dictionary<char, char> GreekTransliteration { get { return WriterEnvironment.GreekLatinSwapMap; } }

		private const string Latin = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string Greek = "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ";
		private const string Russian = "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";

		private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] RomanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		private static readonly string[] ControlNames = {
			"NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
			"DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US" };

		public static string NumberToLatin(int n, bool lower)
		{
			return ToLetters(n, Latin, lower);
		}

		public static string NumberToGreek(int n, bool lower)
		{
			return ToLetters(n, Greek, lower);
		}

		public static string NumberToRussian(int n, bool lower)
		{
			return ToLetters(n, Russian, lower);
		}

		/// <summary>
		/// Roman numerals wrap after 4999, which has no standard form above.
		/// </summary>
		public static string NumberToRoman(int n, bool lower)
		{
			if (n <= 0) return n.ToString();
			n = (n - 1) % 4999 + 1;
			var sb = new StringBuilder();
			// Greedy from the largest value, with the subtractive pairs listed as digits of their
			// own: 1994 takes M, CM, XC, IV.
			for (int i = 0; i < RomanValues.Length; i++)
				while (n >= RomanValues[i])
				{
					sb.Append(RomanDigits[i]);
					n -= RomanValues[i];
				}
			return lower ? sb.ToString().ToLowerInvariant() : sb.ToString();
		}

		/// <summary>
		/// Bijective numbering over an alphabet: with 26 letters, 1 is A, 26 is Z and 27 is AA.
		/// </summary>
		private static string ToLetters(int n, string alphabet, bool lower)
		{
			if (n <= 0) return n.ToString();
			var sb = new StringBuilder();
			while (n > 0)
			{
				// Subtracting one before each step removes any zero digit: 28 with 26 letters
				// gives B, then A, so AB.
				int d = (n - 1) % alphabet.Length;
				sb.Insert(0, alphabet[d]);
				n = (n - 1) / alphabet.Length;
			}
			return lower ? sb.ToString().ToLowerInvariant() : sb.ToString();
		}

		public static string GetReadableControlCharacter(char c)
		{
			// Codes 0 to 31 index the table directly; DEL and everything else fall through to the
			// checks below, like U+0085.
			if (c < ControlNames.Length) return ControlNames[c];
			if (c == '\u007F') return "DEL";
			return string.Format("U+{0:X4}", (int)c);
		}
	}
}
