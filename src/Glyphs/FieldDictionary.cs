/*
 * Holds two records for document fields. FieldItem is a chosen field with category, type, format
 * and an AutoUpdate flag. FieldDictionaryEntry is a catalogue entry with its allowed formats,
 * flags and a string-to-string Function. Both build the same ID from type and category, so an item
 * and an entry with equal category and type share one ID, and entries sort by that ID.
 */
using System;

namespace WriterManager.Glyphs
{
    public class FieldItem
    {
        public string Category
        {
            get;
            private set;
        }

        public string Type
        {
            get;
            private set;
        }

        public string Format
        {
            get;
            private set;
        }

        public string ID
        {
            get;
            private set;
        }

        public bool AutoUpdate
        {
            get;
            // AutoUpdate is the only property that other code in the assembly may change after
            // construction.
            internal set;
        }

        public FieldItem(string category, string type, string format, bool autoUpdate)
        {
            Category = category;
            Type = type;
            Format = format;
            // The format puts type first: category "Date" and type "Now" give "Now:Date".
            ID = string.Format("{1}:{0}", category, type);
            this.AutoUpdate = autoUpdate;
        }
    }

    public class FieldDictionaryEntry : IComparable<FieldDictionaryEntry>
    {
        public FieldDictionaryEntry(string category, string type, string[] formats, bool customizable, bool forceUpdates, Func<string,string> function)
        {
            Category = category;
            Type = type;
            Formats = formats;
            Customizable = customizable;
            ForceUpdates = forceUpdates;
            Function = function;
            ID = string.Format("{1}:{0}", category, type);
        }

        #region IComparable<FieldDictionaryEntry> Members

        /// <summary>
        /// Orders by ID using the culture-sensitive string comparison, so sorted entries group by
        /// type, then by category.
        /// </summary>
        public int CompareTo(FieldDictionaryEntry other)
        {
            return this.ID.CompareTo(other.ID);
        }

        #endregion

        public string ID
        {
            get;
            private set;
        }

        public string Category
        {
            get;
            private set;
        }

        public string Type
        {
            get;
            private set;
        }

        public string[] Formats
        {
            get;
            private set;
        }

        public bool Customizable
        {
            get;
            private set;
        }

        public bool ForceUpdates
        {
            get;
            private set;
        }

        public Func<string, string> Function
        {
            get;
            private set;
        }
    }
}
