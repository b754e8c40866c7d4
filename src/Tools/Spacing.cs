using System;
using SMath.Drawing;
using WriterManager;

namespace WriterManager.Tools
{
    /// <summary>
    /// Represents the space on the 4 edges of a rectangle,
    /// by having 4 different integers, representing the values
    /// for the top, the right, the bottom and the left.
    /// </summary>
    public class Spacing
    {

        /// <summary>
        /// Get or set the space on the top.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Get or set the space on the right.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Get or set the space on the bottom.
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Get or set the space on the left.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Get the total space on the horintal edges.
        /// <see cref="Right"/> + <see cref="Left"/> .
        /// </summary>
        public int Horizontal { get {
                // Sums only the left and right edges, for example Left 3 and Right 5 give 8; the
                // value is computed on each read, so it always follows the current edges.
                return this.Left + this.Right;
            } }

        /// <summary>
        /// Get the total space on the vertical edges.
        /// <see cref="Top"/> + <see cref="Bottom"/> .
        /// </summary>
        public int Vertical { get {
                // Sums only the top and bottom edges, for example Top 2 and Bottom 4 give 6; edges
                // are not range checked, so a negative edge lowers the total.
                return this.Top + this.Bottom;
            } }

        /// <summary>
        /// Construct a <see cref="Spacing"/> with each value given.
        /// </summary>
        /// <param name="top"><see cref="Spacing.Top"/>.</param>
        /// <param name="right"><see cref="Spacing.Right"/>.</param>
        /// <param name="bottom"><see cref="Spacing.Bottom"/>.</param>
        /// <param name="left"><see cref="Spacing.Left"/>.</param>
        public Spacing(int top, int right, int bottom, int left)
        {
            // Every other constructor chains here, so the edge order is always top, right, bottom,
            // left, clockwise from the top.
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
            this.Left = left;
        }

        /// <summary>
        /// Construct a <see cref="Spacing"/> by setting 0 for each edge.
        /// </summary>
        public Spacing()
            : this(0, 0, 0, 0) { }

        /// <summary>
        /// Construct a <see cref="Spacing"/> by copy of another <see cref="Spacing"/>.
        /// </summary>
        /// <param name="spacing">Source <see cref="Spacing"/>.</param>
        public Spacing(Spacing spacing)
            : this(spacing.Top, spacing.Right, spacing.Bottom, spacing.Left) { }

        /// <summary>
        /// Construct a <see cref="Spacing"/> by uniformisating any value.
        /// </summary>
        /// <param name="any"></param>
        public Spacing(int any)
            : this(any, any, any, any) { }

        /// <summary>
        /// Construct a <see cref="Spacing"/> with an homogenous vertical axis
        /// and an homogenous horizontal axis.
        /// </summary>
        /// <param name="topAndBottom"></param>
        /// <param name="leftAndRight"></param>
        public Spacing(int topAndBottom, int leftAndRight) 
            : this(topAndBottom, leftAndRight, topAndBottom, leftAndRight) { }

        /// <summary>
        /// Construct a <see cref="Spacing"/> with differents edges and an homogenous waterline.
        /// </summary>
        /// <param name="top"></param>
        /// <param name="leftAndRight"></param>
        /// <param name="bottom"></param>
        public Spacing(int top, int leftAndRight, int bottom)
            : this(top, leftAndRight, bottom, leftAndRight) { }

        /// <summary>
        /// Add an amount of space on each edge.
        /// </summary>
        /// <param name="value">Value to add to each edge.</param>
        public void AddSpace(int value)
        {
            // The same value goes on all four edges, so Horizontal and Vertical each grow by twice
            // the value, for example adding 1 raises both by 2. A negative value shrinks the edges
            // and can make them negative.
            this.Top += value;
            this.Right += value;
            this.Bottom += value;
            this.Left += value;
        }

        /// <summary>
        /// Add an amount of space <para></para>
        /// on the two axis.
        /// </summary>
        /// <param name="topAndBottom">Space to add all over the vertical axis.</param>
        /// <param name="leftAndRight">Space to add all over the horizontal axis.</param>
        public void AddSpace(int topAndBottom, int leftAndRight)
        {
            // The first argument is added to top and bottom and the second to right and left,
            // matching the two-argument constructor; adding (1, 2) raises Vertical by 2 and
            // Horizontal by 4.
            this.Top += topAndBottom;
            this.Right += leftAndRight;
            this.Bottom += topAndBottom;
            this.Left += leftAndRight;
        }

        /// <summary>
        /// Generates a string that contains informations about
        /// this spacing.
        /// </summary>
        /// <returns>String, containing each values.</returns>
        public override string ToString()
        {
            // Lists the four edges in constructor order, then the two derived totals, for example
            // "[Top=1, Right=2, Bottom=1, Left=2, Horizontal=4, Vertical=2]".
            return string.Format("[Top={0}, Right={1}, Bottom={2}, Left={3}, Horizontal={4}, Vertical={5}]",
                Top, Right, Bottom, Left, Horizontal, Vertical);
        }
    }
}
