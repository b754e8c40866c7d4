/*
 * Defines the enums of list markers and an abstract base that holds a marker's font style,
 * position, alignment and text margin, and writes them to CSS and reads them back. Subclasses
 * supply cloning, symbol comparison and the marker text for a ListNode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WriterManager.Lists
{
	public enum OrderedListStyleType
	{
		Decimal,
		DecimalLeadingZero,
		LowerLatin,
		UpperLatin,
		LowerGreek,
		UpperGreek,
		LowerRussian,
		UpperRussian,
		LowerRoman,
		UpperRoman
	}

	/// <summary>
	/// Names are the CSS list-style-type keywords once lowered.
	/// </summary>
	public enum UnorderedListStyleType
	{
		Disc,
		Circle,
		Square,
		None,
		Symbol
	}

	public enum OrderedListCountType
	{
		Single,
		Full,
		HideEmptyLevels
	}

	/// <summary>
	/// ToCSS writes these lowered, and FromCSS reads any value other than inside as Outside.
	/// </summary>
	public enum ListPosition
	{
		Outside,
		Inside
	}

	public enum MarkerAlignment
	{
		Near,
		Far
	}

	/// <summary>
	/// Base of the list marker styles. An item's style has as Context the style of its list, and
	/// follows a changed context in each property that it did not set itself.
	/// </summary>
	public abstract class ListMarkerStyle
	{
		/// <summary>
		/// Clones the first paragraph style with both indents zeroed and left alignment, so the
		/// marker gets the paragraph's font but not its layout. ToCSS treats the 6pt margin as the
		/// default.
		/// </summary>
		protected ListMarkerStyle()
		{
			MarkerFontStyle = WriterEnvironment.ParagraphStyles[0].Clone();
			MarkerFontStyle.Indent = 0f;
			MarkerFontStyle.TextIndent = 0f;
			MarkerFontStyle.HorizontalAlignment = Features.LeftAlignment;
			Position = ListPosition.Outside;
			Alignment = MarkerAlignment.Near;
			TextMargin = 6f;
		}

		protected ListMarkerStyle(ListMarkerStyle markerStyle)
		{
			MarkerFontStyle = markerStyle.MarkerFontStyle.Clone();
			Position = markerStyle.Position;
			Alignment = markerStyle.Alignment;
			TextMargin = markerStyle.TextMargin;
			// The Context reference is shared, not cloned.
			Context = markerStyle.Context;
		}

		public ListMarkerStyle Context { get; private set; }

		public Style MarkerFontStyle { get; set; }

		public ListPosition Position { get; set; }

		public MarkerAlignment Alignment { get; set; }

		/// <summary>
		/// Distance between the marker and the text, in points.
		/// </summary>
		public float TextMargin { get; set; }

		public abstract ListMarkerStyle Clone();

		public abstract bool UseSameSymbols(ListMarkerStyle markerStyle);

		public abstract string ToString(ListNode marker);

		public virtual void SetContext(ListMarkerStyle newContext)
		{
			if (newContext != null)
			{
				ListMarkerStyle old = Context;
				// A property follows the new context only when there was no old context or it
				// still equals the old context's value; for the font style, that means ToCSS
				// against the old style writes nothing. A null context changes only Context
				// itself.
				if (old == null || MarkerFontStyle.ToCSS(old.MarkerFontStyle).Length == 0)
					MarkerFontStyle = newContext.MarkerFontStyle.Clone();
				if (old == null || Position == old.Position)
					Position = newContext.Position;
				if (old == null || Alignment == old.Alignment)
					Alignment = newContext.Alignment;
				if (old == null || TextMargin == old.TextMargin)
					TextMargin = newContext.TextMargin;
			}
			Context = newContext;
		}

		public void RemoveContext()
		{
			Context = null;
		}

		public virtual string ToCSS(bool externalUse = false)
		{
			var sb = new StringBuilder();
			// Without a context, Outside, Near and 6pt count as defaults and are not written. For
			// example, Inside with an 8pt margin gives "list-style-position: inside;
			// --marker-margin: 8pt".
			if (Context == null ? Position != ListPosition.Outside : Position != Context.Position)
				sb.AppendFormat("list-style-position: {0}; ", Position.ToString().ToLowerInvariant());
			if (Context == null ? Alignment != MarkerAlignment.Near : Alignment != Context.Alignment)
				sb.AppendFormat("--marker-alignment: {0}; ", Alignment.ToString().ToLowerInvariant());
			if (Context == null ? TextMargin != 6f : TextMargin != Context.TextMargin)
				sb.AppendFormat(CultureInfo.InvariantCulture, "--marker-margin: {0}pt; ", TextMargin);
			return sb.ToString().TrimEnd(' ', ';');
		}

		public virtual void FromCSS(Dictionary<string, string> keyValuePairs)
		{
			string value;
			if (keyValuePairs.TryGetValue("list-style-position", out value))
				Position = value.Trim() == "inside" ? ListPosition.Inside : ListPosition.Outside;
			if (keyValuePairs.TryGetValue("--marker-alignment", out value))
				Alignment = value.Trim() == "far" ? MarkerAlignment.Far : MarkerAlignment.Near;
			if (keyValuePairs.TryGetValue("--marker-margin", out value))
				TextMargin = Single.Parse(value.Replace("pt", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			ListMarkerStyle style = obj as ListMarkerStyle;
			return style != null && Position == style.Position && Alignment == style.Alignment &&
				TextMargin == style.TextMargin && MarkerFontStyle.ToCSS(style.MarkerFontStyle).Length == 0;
		}

		public override int GetHashCode()
		{
			// The marker font style is left out of the hash; styles that are equal under Equals
			// still share these three values.
			return Position.GetHashCode() ^ Alignment.GetHashCode() ^ TextMargin.GetHashCode();
		}
	}
}
