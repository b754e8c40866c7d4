namespace WriterManager
{
    /// <summary>
    /// Context used to serailize a document.
    /// </summary>
    public class SerializationContext
    {

        /// <summary>
        /// Indicates if the cache is enabled for the serialization.
        /// In this case, add components to the cache, not to the text
        /// </summary>
        public bool CacheEnabled { get; set; }

        /// <summary>
        /// Indicates if multiline strings are enabled.
        /// </summary>
        public bool Multiline { get; set; }

        /// <summary>
        /// Offset of the indentation.
        /// </summary>
        public int IndentOffset { get; set; }

        /// <summary>
        /// Number of spaces in one indentation.
        /// </summary>
        public int IndentSpaces { get; set; }
        
        /// <summary>
        /// Cache of the component.
        /// </summary>
        public string Cache { get; set; }

        /// <summary>
        /// Constructor with some common values.
        /// </summary>
        public SerializationContext()
        {
            // Starts with an empty cache and both caching and multiline output off, so a new
            // context writes components straight to the text on a single line.
            this.Cache = string.Empty;
            this.CacheEnabled = false;
            // Defaults give an indentation offset of 6 and 2 spaces per indentation level.
            this.IndentOffset = 6;
            this.IndentSpaces = 2;
            this.Multiline = false;
        }

        /// <summary>
        /// Constructor from an already setter context.
        /// </summary>
        /// <param name="context"></param>
        public SerializationContext(SerializationContext context)
        {
            // Copies every setting, including the current Cache string, so a nested serialization
            // begins with the same settings and cached text as its parent.
            this.Cache = context.Cache;
            this.CacheEnabled = context.CacheEnabled;
            this.IndentOffset = context.IndentOffset;
            this.IndentSpaces = context.IndentSpaces;
            this.Multiline = context.Multiline;
        }
    }
}
