using System;
using System.Collections.Generic;
using System.Text;
using SMath.Manager;

namespace WriterManager.Lists
{
    public abstract class ListMarker: IDisposable
    {
        public abstract ListMarker Clone();

        /// <summary>
        /// Get or set the parent list marker for this item.
        /// </summary>
        public ListMarker Parent { get; set; }
        /// <summary>
        /// Get or set the index of the item.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Get or set the depth of this item in the list.
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// Get or set the space between the end of the marker
        /// and the beginning of the text area.
        /// </summary>
        public int TextMargin { get; set; }
        /// <summary>
        /// Get or set the maximum witdh of the marker text.
        /// </summary>
        public int MaxWidth { get; set; }
        /// <summary>
        /// Get the marker area.
        /// </summary>
        public WriterArea Marker { get; private set; }
        /// <summary>
        /// Get or set the position of marker.
        /// </summary>
        public MarkerPosition Position {get;set;}
        
        /// <summary>
        /// Get the session profile.
        /// </summary>
        protected SessionProfile SessionProfile { get; private set; }

        /// <summary>
        /// Create a new list marker in the context of the specified
        /// session profile.
        /// </summary>
        /// <param name="sessionProfile"></param>
        public ListMarker(SessionProfile sessionProfile): base()
        {
            // Indexes start at 1; the letter styles render 0 as an empty string.
            this.Index = 1;
            this.Depth = 1;
            this.Position = MarkerPosition.Outside;
            this.SessionProfile = sessionProfile;
            this.Marker = new WriterArea(sessionProfile);
            // Keeps a small gap before the marker text.
            this.Marker.PaddingLeft = 3;
        }

        /// <summary>
        /// Create a copy of the specifed list marker.
        /// </summary>
        /// <param name="listMarker">The list marker to be copied.</param>
        public ListMarker(ListMarker listMarker): base()
        {
            this.SessionProfile = listMarker.SessionProfile;
            // Parent is shared, not cloned, so a copy keeps counting under the same parent chain.
            this.Parent = listMarker.Parent;
            this.Index = listMarker.Index;
            this.Depth = listMarker.Depth;
            this.TextMargin = listMarker.TextMargin;
            this.MaxWidth = listMarker.MaxWidth;
            // The marker area is cloned so the copy can be edited and disposed without touching
            // the source's area.
            this.Marker = listMarker.Marker.Clone();
            this.Position = listMarker.Position; 
        }

        /// <summary>
        /// Update the marker content.
        /// </summary>
        public void Update()
        {
            // Selecting everything first makes the insert replace the previous marker text rather
            // than add to it.
            this.Marker.SelectAll();
            this.Marker.InsertText(this.ToString());
        }

        /// <summary>
        /// Get the string representation of this list marker.
        /// </summary>
        /// <returns>The text of the list marker.</returns>
        public override string ToString()
        {
            return this.Index.ToString();
        }
    
        /// <summary>
        /// Release all used resources.
        /// </summary>
        public virtual void Dispose()
        {
            // The marker area is owned by this instance and released with it.
            if(this.Marker != null)
                this.Marker.Dispose();
        }
    }

    /// <summary>
    /// Represent an ordered list marker.
    /// </summary>
    public class OrderedListMarker: ListMarker
    {
        /// <summary>
        /// Get or set the list style type; the default is decimal.
        /// </summary>
        public OrderedListStyleType StyleType { get; set; }
        /// <summary>
        /// True if the index of the item is set to a predefined number
        /// False if the index is letf to automatic generation; the default is false.
        /// </summary>
        public bool IsCustomIndex { get; set; }
        /// <summary>
        /// True if the compound index number of the item is visible,
        /// False if only the latest level index is show; the default is false.
        /// </summary>
        public bool ShowNestedCount { get; set; }
        /// <summary>
        /// Get or set the leading text of the marker.
        /// </summary>
        public string LeadingText { get; set; }
        /// <summary>
        /// Get or set the item separator of the marker.
        /// </summary>
        public string Separator { get; set; }
        /// <summary>
        /// Get or set the trainling in the marker number.
        /// </summary>
        public string TrailingText { get; set; }

        /// <summary>
        /// Create a new ordered list marker.
        /// </summary>
        /// <param name="sessionProfile">
        /// Session of the marker.
        /// </param>
        public OrderedListMarker(SessionProfile sessionProfile):base(sessionProfile)
        {
            this.StyleType = OrderedListStyleType.Decimal;
            this.IsCustomIndex = false;
            this.ShowNestedCount = false;
            this.LeadingText = string.Empty;
            this.Separator = ".";
            this.TrailingText = ".";
        }

        /// <summary>
        /// Create a copy of the specified ordered list marker.
        /// </summary>
        /// <param name="listMarker">
        /// List marker to be copied.
        /// </param>
        public OrderedListMarker(OrderedListMarker listMarker): base(listMarker) 
        {
            this.StyleType = listMarker.StyleType;
            this.IsCustomIndex = listMarker.IsCustomIndex;
            this.ShowNestedCount = listMarker.ShowNestedCount;
            this.LeadingText = listMarker.LeadingText;
            this.Separator = listMarker.Separator;
            this.TrailingText = listMarker.TrailingText;
            // The copy rebuilds its marker text only after every field is copied, because ToString
            // reads all of them.
            this.Update();
        }

        /// <summary>
        /// Create a copy of this ordered list marker.
        /// </summary>
        /// <returns>The cloned list marker</returns>
        public override ListMarker Clone()
        {
            return new OrderedListMarker(this);
        }

        /// <summary>
        /// Get the transliterated string of the index of the
        /// item according to the sepcified item style.
        /// </summary>
        /// <param name="listItem">List item to be transliterated</param>
        /// <returns>The transliterated string.</returns>
        private string GetIndexTransliteration(ListMarker listItem)
        {
            int i = listItem.Index;
            
            // Placeholder kept only if a style value matches no case; every listed style replaces
            // it.
            string result = "#";

            OrderedListMarker marker = listItem as OrderedListMarker;
            if (marker != null)
                switch (marker.StyleType)
                {
                    case OrderedListStyleType.LowerLatin:
                    case OrderedListStyleType.UpperLatin:
                        {
                            int n = i;
                            int d = 0;
                            StringBuilder sb = new StringBuilder();
                            while (n > 0)
                            {
                                // Bijective base-26 step: subtracting 1 before the modulo maps
                                // 1..26 to A..Z with no zero digit, so 26 is "Z" and 27 is "AA",
                                // while 28 gives d = 1, n = (28 - 1) / 26 = 1, so "AB".
                                d = (n - 1) % 26;
                                sb.Insert(0, (char)('A' + d));
                                // After subtracting the digit n is a multiple of 26 plus one, so
                                // the integer division drops the last digit exactly; an index of
                                // zero or below never enters the loop and yields an empty string.
                                n = (n - d) / 26;
                            }
                            result = sb.ToString();
                            if (marker.StyleType == OrderedListStyleType.LowerLatin)
                                result = result.ToLowerInvariant();
                        } break;
                    case OrderedListStyleType.LowerGreek:
                    case OrderedListStyleType.UpperGreek:
                        {
                            int n = i;
                            int d = 0;
                            StringBuilder sb = new StringBuilder();
                            while (n > 0)
                            {
                                // Same bijective scheme over a 24-letter table, so index 25 gives
                                // d = 0 twice and reads as the first letter doubled; GreekAlphabet
                                // needs at least 24 entries.
                                d = (n - 1) % 24;
                                sb.Insert(0, WriterEnvironment.GreekAlphabet[d]);
                                n = (n - d) / 24;
                            }
                            result = sb.ToString();
                            if (marker.StyleType == OrderedListStyleType.LowerGreek)
                                result = result.ToLowerInvariant();
                        } break;
                    case OrderedListStyleType.LowerRussian:
                    case OrderedListStyleType.UpperRussian:
                        {
                            int n = i;
                            int d = 0;
                            StringBuilder sb = new StringBuilder();
                            while (n > 0)
                            {
                                // Same scheme with 33 letters, so RussianAlphabet needs at least
                                // 33 entries, and 34 reads as the first letter doubled.
                                d = (n - 1) % 33;
                                sb.Insert(0, WriterEnvironment.RussianAlphabet[d]);
                                n = (n - d) / 33;
                            }
                            result = sb.ToString();
                            if (marker.StyleType == OrderedListStyleType.LowerRussian)
                                result = result.ToLowerInvariant();
                        } break;
                    case OrderedListStyleType.LowerRoman:
                    case OrderedListStyleType.UpperRoman:
                        {
                            StringBuilder sb = new StringBuilder();
                            // NOTE: intentionally off, roman transliteration of 5000 and above is
                            // not (yet) standardized.
                            i = (i - 1) % 4999 + 1;
                            // Relies on RomanTransliteration being enumerated from the largest
                            // value down, so greedy subtraction gives, for example, 1994 as M, CM,
                            // XC, IV.
                            foreach (KeyValuePair<int, string> kvp in WriterEnvironment.RomanTransliteration)
                                while (i >= kvp.Key)
                                {
                                    sb.Append(kvp.Value);
                                    i -= kvp.Key;
                                }
                            result = sb.ToString();
                            if (marker.StyleType == OrderedListStyleType.LowerRoman)
                                result = result.ToLowerInvariant();
                        } break;
                    case OrderedListStyleType.DecimalLeadingZero:
                        // Pads to at least two digits, so 7 gives "07" while 123 stays "123".
                        result = i.ToString("D2");
                        break;
                    default:
                        result = i.ToString();
                        break;
            }
            else result = listItem.ToString();

            return result;
        }

        /// <summary>
        /// Get the string representation of this list marker.
        /// </summary>
        /// <returns>The text of the list marker.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.LeadingText);

            if (this.ShowNestedCount)
            {
                // The marker is showing the hierarchical number preceded
                // by its parents number.
                Stack<string> stack = new Stack<string>();
                ListMarker item = this;
                do
                { 
                     stack.Push(GetIndexTransliteration(item));
                     // Each level is rendered with its own style, so mixed levels such as 2.b.iii
                     // are possible; a cycle in Parent links would never end this loop.
                     item = item.Parent;
                } while (item != null);
                // Separator only goes between levels, and TrailingText is still appended after the
                // last one.
                sb.Append(string.Join(this.Separator, stack.ToArray()));
            }
            else
                // The marker shows the index of the item.
                sb.Append(GetIndexTransliteration(this));

            sb.Append(this.TrailingText);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Represent an unordered list item.
    /// </summary>
    public class UnorderedListMarker : ListMarker
    {
        /// <summary>
        /// Get or set the bullet type of unordered list.
        /// </summary>
        public UnorderedListStyleType StyleType;
        /// <summary>
        /// Get or set the bullet symbol of unordered list. If set to null of empty, no symbol is displayed.
        /// </summary>
        public string Symbol;

        
        /// <summary>
        /// Create a new unordered list marker.
        /// </summary>
        /// <param name="sessionProfile">
        /// Session of the marker.
        /// </param>
        public UnorderedListMarker(SessionProfile sessionProfile)
            : base(sessionProfile)
        {
            this.StyleType = UnorderedListStyleType.Disc;
        }

        /// <summary>
        /// Create a copy of the specified unordered list marker.
        /// </summary>
        /// <param name="listMarker">
        /// List marker to be copied.
        /// </param>
        public UnorderedListMarker(UnorderedListMarker listMarker): base(listMarker)
        {
            this.StyleType = listMarker.StyleType;
            this.Symbol = listMarker.Symbol;
            // Symbol has to be set before Update, since the Symbol style renders it directly.
            this.Update();
        }

        /// <summary>
        /// Create a copy of this unordered list marker.
        /// </summary>
        /// <returns>The cloned list marker.</returns>
        public override ListMarker Clone()
        {
            return new UnorderedListMarker(this);
        }

        public override string ToString()
        {
            switch(this.StyleType)
            {
                case UnorderedListStyleType.Circle: return "○";
                case UnorderedListStyleType.Disc: return "●";
                // Returns a space rather than an empty string, so the marker area still holds a
                // character.
                case UnorderedListStyleType.None: return " ";
                case UnorderedListStyleType.Square: return "■";
                // A null Symbol is passed on as null, and Update inserts that into the marker
                // area.
                case UnorderedListStyleType.Symbol: return this.Symbol;
                default: return "#";
            }
        }
    }
}
