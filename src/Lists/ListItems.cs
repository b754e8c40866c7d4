/*
 * Builds the marker text of a list item and writes it into a WriterArea the item owns. Each item
 * keeps its index, depth and parent, and UpdateMarker turns the virtual ToString result into the
 * marker text. Ordered items combine leading text, a styled index (or the indexes of every
 * ancestor joined by a separator) and trailing text. Unordered items return a fixed glyph or a
 * chosen character.
 */
using System;

namespace WriterManager.Lists {
	public abstract class ListItem {
		internal string Tag;

		public ListItem Parent { get; set; }
		public int Index { get; set; }
		public int Depth { get; set; }
		public MarkerPosition MarkerPosition { get; set; }
		public int TextMargin { get; set; }
		public int MaxWidth { get; set; }
		public WriterArea Marker { get; private set; }

		/// <summary>
		/// Index and Depth start at 1. Marker has a private setter, so each item gets its own
		/// WriterArea here and keeps it.
		/// </summary>
		public ListItem(SMath.Manager.SessionProfile sessionProfile) {
			this.Index = 1;
			this.Depth = 1;
			this.MarkerPosition = MarkerPosition.Outside;
			this.Marker = new WriterArea(sessionProfile);
		}

		/// <summary>
		/// Selecting all before inserting replaces the old marker instead of appending to it. Call
		/// this again after changing Index, style or Parent, because the shown code refreshes the
		/// marker nowhere else.
		/// </summary>
		public void UpdateMarker() {
			this.Tag = this.ToString();
			this.Marker.SelectAll();
			this.Marker.InsertText(this.Tag);
		}

		public override string ToString() {
			return this.Index.ToString();
		}
	}

	public class OrderedListItem : ListItem {
		public OrderedListStyleType StyleType { get; set; }
		public bool IsCustomIndex { get; set; }
		public bool ShowNestedCount { get; set; }
		public string LeadingText { get; set; }
		public string Separator { get; set; }
		public string TrailingText { get; set; }

		public OrderedListItem(SMath.Manager.SessionProfile sessionProfile) : base(sessionProfile) {
			this.StyleType = OrderedListStyleType.Decimal;
			this.Index = 1;
			this.IsCustomIndex = false;
			this.ShowNestedCount = false;
			this.LeadingText = String.Empty;
			this.Separator = ".";
			this.TrailingText = ".";
		}

		/// <summary>
		/// Accepts any ListItem because ancestors are rendered here too. An ancestor that is not
		/// ordered falls back to its own ToString.
		/// </summary>
		private string GetIndexTransliteration(ListItem listItem) {
			int index = listItem.Index;
			string transliteration = "#";
			if (listItem is OrderedListItem) {
				var orderedListItem = (listItem as OrderedListItem);
				switch (orderedListItem.StyleType) {
					case OrderedListStyleType.LowerLatin:
					case OrderedListStyleType.UpperLatin:
						int latinQuotient = index;
						int latinRemainder = 0;
						var latinLetters = new System.Text.StringBuilder();
						// Bijective base 26 with no zero digit: for 28, the remainder of 27 % 26
						// is 1, which gives 'B', and the quotient becomes 1; the remainder of 0
						// then gives 'A', so the result is "AB". An index below 1 yields an empty
						// string.
						while (latinQuotient > 0) {
							latinRemainder = (latinQuotient - 1) % 26;
							latinLetters.Insert(0, (Char)('A' + latinRemainder));
							latinQuotient = (latinQuotient - latinRemainder) / 26;
						}
						transliteration = latinLetters.ToString();
						if (orderedListItem.StyleType == OrderedListStyleType.LowerLatin) {
							transliteration = transliteration.ToLowerInvariant();
						}
						break;
					case OrderedListStyleType.LowerGreek:
					case OrderedListStyleType.UpperGreek:
						int greekQuotient = index;
						int greekRemainder = 0;
						var greekLetters = new System.Text.StringBuilder();
						// Same scheme as the Latin case, but using the 24 entries of
						// GreekAlphabet. The Russian case below uses 33 entries of
						// RussianAlphabet.
						while (greekQuotient > 0) {
							greekRemainder = (greekQuotient - 1) % 24;
							greekLetters.Insert(0, WriterEnvironment.GreekAlphabet[greekRemainder]);
							greekQuotient = (greekQuotient - greekRemainder) / 24;
						}
						transliteration = greekLetters.ToString();
						if (orderedListItem.StyleType == OrderedListStyleType.LowerGreek) {
							transliteration = transliteration.ToLowerInvariant();
						}
						break;
					case OrderedListStyleType.LowerRussian:
					case OrderedListStyleType.UpperRussian:
						int russianQuotient = index;
						int russianRemainder = 0;
						var russianLetters = new System.Text.StringBuilder();
						while (russianQuotient > 0) {
							russianRemainder = (russianQuotient - 1) % 33;
							russianLetters.Insert(0, WriterEnvironment.RussianAlphabet[russianRemainder]);
							russianQuotient = (russianQuotient - russianRemainder) / 33;
						}
						transliteration = russianLetters.ToString();
						if (orderedListItem.StyleType == OrderedListStyleType.LowerRussian) {
							transliteration = transliteration.ToLowerInvariant();
						}
						break;
					case OrderedListStyleType.LowerRoman:
					case OrderedListStyleType.UpperRoman:
						var romanNumeral = new System.Text.StringBuilder();
						// Wraps the index into 1..4999, so 5000 becomes 1. The greedy subtraction
						// only gives correct numerals if RomanTransliteration is enumerated from
						// the largest key down.
						index = 1 + (index - 1) % 4999;
						foreach (var pair in WriterEnvironment.RomanTransliteration) {
							while (index >= pair.Key) {
								romanNumeral.Append(pair.Value);
								index -= pair.Key;
							}
						}
						transliteration = romanNumeral.ToString();
						if (orderedListItem.StyleType == OrderedListStyleType.LowerRoman) {
							transliteration = transliteration.ToLowerInvariant();
						}
						break;
					case OrderedListStyleType.DecimalLeadingZero:
						// Pads to at least two digits: 7 gives "07", while 123 stays "123".
						transliteration = index.ToString("D2");
						break;
					default:
						transliteration = index.ToString();
						break;
				}
			} else {
				transliteration = listItem.ToString();
			}
			return transliteration;
		}

		public override string ToString() {
			var tempStringBuilder = new System.Text.StringBuilder();
			tempStringBuilder.Append(this.LeadingText);
			// Walks from this item up to the root, so the stack yields the root first, and each
			// level keeps its own style. For a decimal parent at 2, this lower-latin item at 3 and
			// "." as both separator and trailing text, the result is "2.c.".
			if (this.ShowNestedCount) {
				var parents = new System.Collections.Generic.Stack<string>();
				var parent = (ListItem)this;
				do {
					parents.Push(GetIndexTransliteration(parent));
					parent = parent.Parent;
				} while (parent != null);

				tempStringBuilder.Append(String.Join(this.Separator, parents.ToArray()));
			} else {
				tempStringBuilder.Append(GetIndexTransliteration(this));
			}
			tempStringBuilder.Append(this.TrailingText);
			return tempStringBuilder.ToString();
		}
	}

	public class UnorderedListItem : ListItem {
		public UnorderedListStyleType StyleType;
		/// <summary>
		/// Read only when StyleType is Symbol.
		/// </summary>
		public char Symbol;

		public UnorderedListItem(SMath.Manager.SessionProfile sessionProfile) : base(sessionProfile) {
			this.StyleType = UnorderedListStyleType.Disc;
		}

		public override string ToString() {
			switch (this.StyleType) {
				case UnorderedListStyleType.Circle:
					return "○";
				case UnorderedListStyleType.Disc:
					return "●";
				case UnorderedListStyleType.None:
					// None still yields one space rather than an empty marker.
					return " ";
				case UnorderedListStyleType.Square:
					return "■";
				case UnorderedListStyleType.Symbol:
					return this.Symbol.ToString();
				default:
					return "#";
			}
		}
	}
}
