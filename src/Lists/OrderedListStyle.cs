/*
 * Describes numbered list markers: how an index is written (decimal, padded, Latin, Greek, Russian
 * or Roman), whether ancestor indices join in, and the text placed around them. ToString walks
 * from a ListNode up through its parents and formats each index with GetIndexTransliteration,
 * which reads that node's own style. SetContext takes over values from an enclosing style unless
 * this style has changed them. ToCSS writes only the values that differ from that context or from
 * the defaults, using the same keys that FromCSS reads back.
 */
using WriterManager.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace WriterManager.Lists
{
    public class OrderedListStyle : ListMarkerStyle
    {
        #region CONSTRUCTORS

        /// <summary>
        /// ToCSS treats these values as implied when there is no context: Decimal, Single, an empty
        /// prefix and the suffix ".". Digits 0 lets the padded type pick its width from the sibling
        /// count.
        /// </summary>
        public OrderedListStyle()
            : base()
        {
            this.Type = OrderedListStyleType.Decimal;
            this.CountType = OrderedListCountType.Single;
            this.RestartIndexing = false;
            this.StartIndex = 1;
            this.Prefix = string.Empty;
            this.Separator = ".";
            this.Suffix = ".";
            this.Digits = 0;
        }

        public OrderedListStyle(OrderedListStyle markerStyle)
            : base(markerStyle)
        {
            this.Type = markerStyle.Type;
            this.RestartIndexing = markerStyle.RestartIndexing;
            this.StartIndex = markerStyle.StartIndex;
            this.CountType = markerStyle.CountType;
            this.Prefix = markerStyle.Prefix;
            this.Separator = markerStyle.Separator;
            this.Suffix = markerStyle.Suffix;
            this.Digits = markerStyle.Digits;
        }

        #endregion

        #region MEMBERS

        public OrderedListStyleType Type
        {
            get;
            set;
        }

        public OrderedListCountType CountType
        {
            get;
            set;
        }

        public bool RestartIndexing
        {
            get;
            set;
        }

        public int StartIndex
        {
            get;
            set;
        }

        public int Digits
        {
            get;
            set;
        }

        public string Prefix
        {
            get;
            set;
        }

        public string Separator
        {
            get;
            set;
        }

        public string Suffix
        {
            get;
            set;
        }

        #endregion

        #region METHODS

        public override ListMarkerStyle Clone()
        {
            return new OrderedListStyle(this);
        }

        /// <summary>
        /// Compares only what shapes the marker text. CountType, Digits and the start settings are
        /// ignored, and any non-ordered style gives false.
        /// </summary>
        public override bool UseSameSymbols(ListMarkerStyle markerStyle)
        {
            OrderedListStyle orderedStyle = markerStyle as OrderedListStyle;

            if (orderedStyle == null) return false;
            return this.Type == orderedStyle.Type && this.Separator == orderedStyle.Separator &&
                this.Prefix == orderedStyle.Prefix && this.Suffix == orderedStyle.Suffix;
        }

        /// <summary>
        /// A property follows the new context only if there was no ordered context yet, or if the
        /// property still equals the old context's value, so local overrides survive. Example: with
        /// an old context of LowerRoman and an own value of LowerRoman, a new UpperLatin context
        /// gives UpperLatin, while an own Decimal stays. RestartIndexing and StartIndex are never
        /// taken over, and the comparisons read this.Context before base.SetContext runs.
        /// </summary>
        public override void SetContext(ListMarkerStyle newContext)
        {
            OrderedListStyle newContextTyped = newContext as OrderedListStyle;

            if (newContextTyped != null)
            {
                OrderedListStyle currentContextTyped = this.Context as OrderedListStyle;
                if (currentContextTyped == null || this.Type == currentContextTyped.Type)
                    this.Type = newContextTyped.Type;
                if (currentContextTyped == null || this.CountType == currentContextTyped.CountType)
                   this.CountType = newContextTyped.CountType;
                if (currentContextTyped == null || this.Prefix == currentContextTyped.Prefix)
                   this.Prefix = newContextTyped.Prefix;
                if (currentContextTyped == null || this.Separator == currentContextTyped.Separator)
                   this.Separator = newContextTyped.Separator;
                if (currentContextTyped == null || this.Suffix == currentContextTyped.Suffix)
                   this.Suffix = newContextTyped.Suffix;
                if (currentContextTyped == null || this.Digits == currentContextTyped.Digits)
                   this.Digits = newContextTyped.Digits;
            }
            base.SetContext(newContext);
        }

        public override string ToString(ListNode marker)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Prefix);

            // Example with Full: a marker with index 3 whose parent has index 2 at level 1, under
            // a node at level 0, pushes "3" and then "2", and stops at level 0. The result is
            // "2.3", and the prefix and suffix make "2.3.". Other non-Single types skip every node
            // whose ParagraphIndex is negative.
            if (this.CountType != OrderedListCountType.Single)
            {
                Stack<string> listStack = new Stack<string>();
                ListNode node = marker;

                // The do-while always visits the marker itself, even at level 0. Each node is
                // written in its own style's type when that style is ordered, but with this
                // style's Digits.
                do
                {
                    if (this.CountType == OrderedListCountType.Full ||
                        node.ParagraphIndex >= 0)
                        listStack.Push(this.GetIndexTransliteration(node));
                    node = node.Parent;
                } while (node != null && node.Level > 0);

                // Stack.ToArray returns the last pushed item first, so the outermost level comes
                // first.
                sb.Append(String.Join(this.Separator, listStack.ToArray()));
            }
            else
            {
                sb.Append(this.GetIndexTransliteration(marker));
            }


            sb.Append(this.Suffix);

            return sb.ToString();
        }

        /// <summary>
        /// Without a context, values are checked against the constructor defaults; with one,
        /// against the context's values. Example without context: UpperRoman, Full, prefix "(",
        /// separator "." and suffix ")" give "list-style-type: upper-roman; --list-count: full;
        /// --marker-prefix: '('; --marker-separator: '.'; --marker-suffix: ')'", followed by the
        /// base part.
        /// </summary>
        public override string ToCSS(bool externalUse = false)
        {
            StringBuilder sb = new StringBuilder();

            OrderedListStyle contextTyped = this.Context as OrderedListStyle;

            // Digits of its own are read back only beside their type, so the type goes with them.
            if (contextTyped == null && this.Type != OrderedListStyleType.Decimal ||
                contextTyped != null && (this.Type != contextTyped.Type ||
                this.Type == OrderedListStyleType.DecimalLeadingZero && this.Digits != contextTyped.Digits))
            {
                sb.Append("list-style-type: ");
                switch (this.Type)
                {
                    case OrderedListStyleType.DecimalLeadingZero:
                        sb.Append("decimal-leading-zero"); break;
                    case OrderedListStyleType.LowerGreek:
                        sb.Append("lower-greek"); break;
                    case OrderedListStyleType.LowerLatin:
                        sb.Append("lower-latin"); break;
                    case OrderedListStyleType.LowerRoman:
                        sb.Append("lower-roman"); break;
                    case OrderedListStyleType.LowerRussian:
                        sb.Append("lower-russian"); break;
                    case OrderedListStyleType.UpperGreek:
                        sb.Append("upper-greek"); break;
                    case OrderedListStyleType.UpperLatin:
                        sb.Append("upper-latin"); break;
                    case OrderedListStyleType.UpperRoman:
                        sb.Append("upper-roman"); break;
                    case OrderedListStyleType.UpperRussian:
                        sb.Append("upper-russian"); break;
                    case OrderedListStyleType.Decimal:
                    default:
                        sb.Append("decimal"); break;
                }
                sb.Append(";");
                if (this.Type == OrderedListStyleType.DecimalLeadingZero && this.Digits > 0)
                    sb.Append(" --list-digits: " + this.Digits.ToString() + ";");
            }

            if (contextTyped == null && this.CountType != OrderedListCountType.Single ||
                contextTyped != null && this.CountType != contextTyped.CountType)
            {
                sb.Append(" --list-count: ");
                if (this.CountType != OrderedListCountType.HideEmptyLevels)
                {
                    // Enum names lowercase directly to "full" or "single"; only HideEmptyLevels
                    // needs the hyphenated form that FromCSS expects.
                    sb.Append(this.CountType.ToString().ToLowerInvariant());
                }
                else
                    sb.Append("hide-empty-levels");
                sb.Append(";");
            }

            if (contextTyped == null && !String.IsNullOrEmpty(this.Prefix) ||
                contextTyped != null && this.Prefix != contextTyped.Prefix)
            {
                // Double and single quotes become the CSS escapes \22 and \27 so the value can sit
                // inside single quotes; FromCSS turns them back.
                sb.AppendFormat(" --marker-prefix: '{0}';", Prefix.Replace("\"", "\\22").Replace("'", "\\27"));
            }

            // Without a context, the separator is written only for multi-level counting, because
            // Single output never uses it.
            if (contextTyped == null && !String.IsNullOrEmpty(this.Separator) &&
                this.CountType != OrderedListCountType.Single ||
                contextTyped != null && this.Separator != contextTyped.Separator)
            {
                sb.AppendFormat(" --marker-separator: '{0}';", Separator.Replace("\"", "\\22").Replace("'", "\\27"));
            }

            // Without a context, the default suffix "." is implied and not written.
            if (contextTyped == null && !String.IsNullOrEmpty(this.Suffix) && this.Suffix != "." ||
                contextTyped != null && this.Suffix != contextTyped.Suffix)
            {
                sb.AppendFormat(" --marker-suffix: '{0}';", Suffix.Replace("\"", "\\22").Replace("'", "\\27"));
            }

            string baseResult = base.ToCSS(false);
            if (!String.IsNullOrEmpty(baseResult))
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(baseResult);
            }
            // The trims drop the leading space of a first entry that starts with " --", and the
            // final semicolon and trailing spaces.
            return sb.ToString().TrimStart(' ').TrimEnd(' ', ';');
        }

        /// <summary>
        /// base.FromCSS runs first. Any key that is absent leaves the current value in place, such
        /// as a default or a value from SetContext.
        /// </summary>
        public override void FromCSS(Dictionary<string, string> keyValuePairs)
        {
            base.FromCSS(keyValuePairs);

            // A list-style-type key resets Type and Digits together, and an unknown name gives
            // Decimal. Digits is read only for decimal-leading-zero; a missing, unparsable or
            // non-positive --list-digits leaves it at 0.
            if (keyValuePairs.ContainsKey("list-style-type"))
            {
                OrderedListStyleType t = OrderedListStyleType.Decimal;
                int digits = 0;
                switch (keyValuePairs["list-style-type"])
                {
                    case "decimal-leading-zero":
                        t = OrderedListStyleType.DecimalLeadingZero;
                        string digs;
                        keyValuePairs.TryGetValue("--list-digits", out digs);
                        int d;
                        if (int.TryParse(digs, out d) && d > 0)
                            digits = d;
                        break;
                    case "lower-greek":
                        t = OrderedListStyleType.LowerGreek;
                        break;
                    case "lower-latin":
                        t = OrderedListStyleType.LowerLatin;
                        break;
                    case "lower-roman":
                        t = OrderedListStyleType.LowerRoman;
                        break;
                    case "lower-russian":
                        t = OrderedListStyleType.LowerRussian;
                        break;
                    case "upper-greek":
                        t = OrderedListStyleType.UpperGreek;
                        break;
                    case "upper-latin":
                        t = OrderedListStyleType.UpperLatin;
                        break;
                    case "upper-roman":
                        t = OrderedListStyleType.UpperRoman;
                        break;
                    case "upper-russian":
                        t = OrderedListStyleType.UpperRussian;
                        break;
                }
                this.Type = t;
                this.Digits = digits;
            }

            if (keyValuePairs.ContainsKey("--list-count"))
            {
                // Any value other than "full" or "hide-empty-levels", including "single", gives
                // Single.
                switch (keyValuePairs["--list-count"])
                {
                    case "full":
                        this.CountType = OrderedListCountType.Full; break;
                    case "hide-empty-levels":
                        this.CountType = OrderedListCountType.HideEmptyLevels; break;
                    default:
                        this.CountType = OrderedListCountType.Single; break;
                }
            }

            // Outer quotes are trimmed before unescaping, so an escaped quote at either end of the
            // value survives.
            if (keyValuePairs.ContainsKey("--marker-prefix"))
                this.Prefix = keyValuePairs["--marker-prefix"].Trim('\'').Replace("\\22", "\"").Replace("\\27", "'");

            if (keyValuePairs.ContainsKey("--marker-separator"))
                this.Separator = keyValuePairs["--marker-separator"].Trim('\'').Replace("\\22", "\"").Replace("\\27", "'");

            if (keyValuePairs.ContainsKey("--marker-suffix"))
                this.Suffix = keyValuePairs["--marker-suffix"].Trim('\'').Replace("\\22", "\"").Replace("\\27", "'");
        }

        /// <summary>
        /// A node without an ordered style is written as its plain Index. Otherwise RestartIndexing
        /// replaces the index with StartIndex. The parent's child count, or 0 when there is no
        /// parent, is passed as the maximum used for padding.
        /// </summary>
        public string GetIndexTransliteration(ListNode marker)
        {
            OrderedListStyle markerStyle = marker.Style as OrderedListStyle;
            if (markerStyle == null)
                return marker.Index.ToString();
            else
                return GetIndexTransliteration(markerStyle.RestartIndexing ? markerStyle.StartIndex : marker.Index,
                    (marker.Parent == null ? 0 : marker.Parent.Children.Count), markerStyle.Type);
        }

        public string GetIndexTransliteration(int index, int maxValue, OrderedListStyleType styleType)
        {
            string transliteration = String.Empty;
            // Lettered and Roman types go to Transliterator with true for the lower-case variants;
            // Decimal and any unlisted value use plain ToString.
            switch (styleType)
            {
                case OrderedListStyleType.UpperLatin:
                    transliteration = Transliterator.NumberToLatin(index, false);
                    break;
                case OrderedListStyleType.LowerLatin:
                    transliteration = Transliterator.NumberToLatin(index, true);
                    break;
                case OrderedListStyleType.UpperGreek:
                    transliteration = Transliterator.NumberToGreek(index, false);
                    break;
                case OrderedListStyleType.LowerGreek:
                    transliteration = Transliterator.NumberToGreek(index, true);
                    break;
                case OrderedListStyleType.UpperRussian:
                    transliteration = Transliterator.NumberToRussian(index, false);
                    break;
                case OrderedListStyleType.LowerRussian:
                    transliteration = Transliterator.NumberToRussian(index, true);
                    break;
                case OrderedListStyleType.UpperRoman:
                    transliteration = Transliterator.NumberToRoman(index, false);
                    break;
                case OrderedListStyleType.LowerRoman:
                    transliteration = Transliterator.NumberToRoman(index, true);
                    break;
                case OrderedListStyleType.DecimalLeadingZero:
					// Example: index 7 with Digits 0 and 12 siblings gives "D2" and "07"; with
					// Digits 4 it gives "0007". From 100 siblings up, the width comes from
					// WriterEnvironment.CountDigits.
					int digits = (this.Digits > 0) ? this.Digits : ((maxValue < 100) ? 2 : WriterEnvironment.CountDigits(maxValue));
                    transliteration = index.ToString("D" + digits.ToString());
                    break;
                default:
                    transliteration = index.ToString();
                    break;
            }
            return transliteration;
        }

        public override bool Equals(object obj)
        {
            OrderedListStyle style = obj as OrderedListStyle;
            if (style == null)
                return false;
            // Compares every own property, including RestartIndexing and StartIndex, which
            // UseSameSymbols skips.
            return base.Equals(obj) && this.Type == style.Type && this.CountType == style.CountType &&
                this.Digits == style.Digits &&this.RestartIndexing == style.RestartIndexing &&
                this.StartIndex == style.StartIndex && this.Prefix == style.Prefix && this.Separator == style.Separator &&
                this.Suffix == style.Suffix;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
