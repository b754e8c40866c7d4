/*
 * Describes bullet markers: a fixed shape, or a one-character Symbol of its own. SetContext takes
 * over an enclosing style's type and symbol unless this style has changed them, and ToString gives
 * the bullet character. ToCSS writes only what differs from the context or the defaults, using the
 * keys that FromCSS reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WriterManager.Lists
{
    public class UnorderedListStyle : ListMarkerStyle
    {
        #region CONSTRUCTORS

        /// <summary>
        /// ToCSS treats Disc with an empty Symbol as implied when there is no context.
        /// </summary>
        public UnorderedListStyle()
            : base()
        {
            this.Type = UnorderedListStyleType.Disc;
            this.Symbol = string.Empty;
        }

        public UnorderedListStyle(UnorderedListStyle markerStyle)
            : base(markerStyle)
        {
            this.Type = markerStyle.Type;
            this.Symbol = markerStyle.Symbol;
        }

        #endregion

        #region MEMBERS

        public UnorderedListStyleType Type
        {
            get;
            set;
        }

        public string Symbol
        {
            get;
            set;
        }

        #endregion

        #region METHODS

        public override ListMarkerStyle Clone()
        {
            return new UnorderedListStyle(this);
        }

        /// <summary>
        /// Symbol matters only when both styles use the Symbol type; two Square styles match
        /// whatever symbols they store.
        /// </summary>
        public override bool UseSameSymbols(ListMarkerStyle markerStyle)
        {
            UnorderedListStyle unorderedStyle = markerStyle as UnorderedListStyle;

            if (unorderedStyle == null) return false;
            if (unorderedStyle.Type != this.Type) return false;
            else return this.Type != UnorderedListStyleType.Symbol || this.Symbol == unorderedStyle.Symbol;
        }

        /// <summary>
        /// Type and Symbol follow the new context only when there was no unordered context, or when
        /// they still equal the old context's values. A context that is not unordered changes
        /// nothing here before base.SetContext runs.
        /// </summary>
        public override void SetContext(ListMarkerStyle newContext)
        {
            UnorderedListStyle newContextTyped = newContext as UnorderedListStyle;

            if (newContextTyped != null)
            {
                UnorderedListStyle currentContextTyped = this.Context as UnorderedListStyle;
                if (currentContextTyped == null || this.Type == currentContextTyped.Type)
                    this.Type = newContextTyped.Type;
                if (currentContextTyped == null || this.Symbol == currentContextTyped.Symbol)
                    this.Symbol = newContextTyped.Symbol;
            }
            base.SetContext(newContext);
        }

        public override string ToString(ListNode marker)
        {
            switch (this.Type)
            {
                case UnorderedListStyleType.Circle:
                    return "○";
                case UnorderedListStyleType.Disc:
                    return "●";
                case UnorderedListStyleType.None:
                    // None yields a single space rather than an empty string; an unlisted type
                    // gives "#".
                    return " ";
                case UnorderedListStyleType.Square:
                    return "■";
                case UnorderedListStyleType.Symbol:
                    // Symbol is returned as stored, so an empty Symbol gives empty marker text.
                    return this.Symbol;
                default:
                    return "#";
            }
        }

        public override string ToCSS(bool externalUse = false)
        {
            StringBuilder sb = new StringBuilder();

            UnorderedListStyle contextTyped = this.Context as UnorderedListStyle;

            // A symbol of its own is read back only beside its type, so the type goes with it.
            if (contextTyped == null && this.Type != UnorderedListStyleType.Disc ||
                contextTyped != null && (this.Type != contextTyped.Type ||
                this.Type == UnorderedListStyleType.Symbol && this.Symbol != contextTyped.Symbol))
            {
                // Enum names are lowercased, giving "circle", "square", "none", "symbol" or
                // "disc", which FromCSS maps back.
                sb.AppendFormat("list-style-type: {0};", Type.ToString().ToLowerInvariant());
            }

            // Without a context, the symbol is written whenever the type is Symbol; with a
            // context, whenever it differs from the context's symbol, even under another type.
            if (contextTyped == null && this.Type == UnorderedListStyleType.Symbol ||
                contextTyped != null && this.Symbol != contextTyped.Symbol)
            {
                // Example: Symbol "*" without context gives "list-style-type:
                // symbol;--marker-symbol: '*'", with no space between the two entries and the
                // final semicolon trimmed.
                sb.AppendFormat("--marker-symbol: '{0}';", this.Symbol);
            }

            string baseResult = base.ToCSS(false);
            if (!String.IsNullOrEmpty(baseResult))
            {
                if (sb.Length > 0)
                    sb.Append(" ");
                sb.Append(baseResult);
            }
            return sb.ToString().TrimStart(' ').TrimEnd(' ', ';');
        }

        public override void FromCSS(Dictionary<string, string> keyValuePairs)
        {
            base.FromCSS(keyValuePairs);
            // A list-style-type key resets Type and Symbol together; unknown names, including
            // "disc", give Disc.
            if (keyValuePairs.ContainsKey("list-style-type"))
            {
                UnorderedListStyleType t = UnorderedListStyleType.Disc;
                string symbol = string.Empty;
                switch (keyValuePairs["list-style-type"])
                {
                    case "circle":
                        t = UnorderedListStyleType.Circle;
                        break;
                    case "none":
                        t = UnorderedListStyleType.None;
                        break;
                    case "square":
                        t = UnorderedListStyleType.Square;
                        break;
                    case "symbol":
                        t = UnorderedListStyleType.Symbol;
                        keyValuePairs.TryGetValue("--marker-symbol", out symbol);
                        // Quotes are trimmed, and only a single remaining character is accepted; a
                        // missing or longer value falls back to Disc with no symbol.
                        symbol = (symbol == null ? string.Empty : symbol.Trim('\''));
                        if (symbol.Length != 1)
                        {
                            t = UnorderedListStyleType.Disc;
                            symbol = string.Empty;
                        }
                        break;
                }
                this.Type = t;
                this.Symbol = symbol;
            }
        }

        public override bool Equals(object obj)
        {
            UnorderedListStyle style = obj as UnorderedListStyle;

            if (style == null)
                return false;
            // Symbol is compared even when Type is not Symbol, unlike in UseSameSymbols.
            return base.Equals(obj) && this.Type == style.Type && this.Symbol == style.Symbol;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
