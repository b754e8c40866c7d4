// Stand-in for the host program's API, written from the plug-in's
// callers; it is not the real host. Types whose names no caller spells (FontFamilyInfo,
// IGraphics/GraphicsWrapper, IImage/ImageWrapper) have plain names of our own.
using System;
using System.Drawing;

namespace SMath.Drawing
{
    /// <summary>Font styles; the bit values are those of System.Drawing.FontStyle.</summary>
    [Flags]
    public enum FontfaceStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikethrough = 8
    }

    /// <summary>A font family known by its name only (the font need not be installed).</summary>
    public class FontFamilyInfo
    {
        public FontFamilyInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>A font: family name, size in points and style.</summary>
    public class FontInfo
    {
        public FontInfo(string name, float size, FontfaceStyle style)
        {
            Name = string.IsNullOrEmpty(name) ? "Arial" : name;
            Size = size > 0 ? size : 10f;
            Style = style;
        }

        public FontInfo(string name, float size, FontStyle style) : this(name, size, (FontfaceStyle)(int)style)
        {
        }

        public FontInfo(FontInfo font, FontfaceStyle style) : this(font.Name, font.Size, style)
        {
        }

        public string Name { get; }
        public float Size { get; }
        public FontfaceStyle Style { get; }
        public FontFamilyInfo FontFamily => new FontFamilyInfo(Name);

        /// <summary>A GDI+ font of this face (the caller disposes it).</summary>
        internal Font ToFont() => new Font(Name, Size, (FontStyle)(int)Style, GraphicsUnit.Point);

        public override string ToString() => string.Format("{0}, {1}pt, {2}", Name, Size, Style);
    }

    /// <summary>A drawing surface of the host.</summary>
    public interface IGraphics
    {
        /// <summary>The native object behind it, e.g. System.Drawing.Graphics.</summary>
        T Unwrap<T>();
    }

    /// <summary>An image of the host.</summary>
    public interface IImage
    {
        /// <summary>The native object behind it, e.g. System.Drawing.Bitmap.</summary>
        T Unwrap<T>();
    }

    public class GraphicsWrapper : IGraphics
    {
        private readonly System.Drawing.Graphics graphics;

        public GraphicsWrapper(System.Drawing.Graphics graphics)
        {
            this.graphics = graphics ?? throw new ArgumentNullException(nameof(graphics));
        }

        public T Unwrap<T>() => (T)(object)graphics;
    }

    public class ImageWrapper : IImage, IDisposable
    {
        private readonly Bitmap bitmap;

        public ImageWrapper(Bitmap bitmap)
        {
            this.bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public T Unwrap<T>() => (T)(object)bitmap;

        public void Dispose() => bitmap.Dispose();
    }

    /// <summary>Drawing helpers of the host.</summary>
    public static class Graphics
    {
        /// <summary>"#rrggbb" for a colour, "transparent" for a fully transparent one.</summary>
        public static string ColorToWebColor(Color color)
        {
            if (color.A == 0) return "transparent";
            return string.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }

        public static class Specifics
        {
            /// <summary>Wraps a native canvas: a System.Drawing.Graphics, or an Image to draw on.</summary>
            public static IGraphics GraphicsFromNativeCanvas<T>(T canvas)
            {
                object o = canvas;
                if (o is System.Drawing.Graphics g) return new GraphicsWrapper(g);
                if (o is Image image) return new GraphicsWrapper(System.Drawing.Graphics.FromImage(image));
                throw new ArgumentException("Unsupported canvas: " + (o == null ? "null" : o.GetType().FullName));
            }
        }
    }
}
