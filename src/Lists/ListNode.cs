/*
 * Represents one entry of a list tree: its paragraph, its label number, its depth, its marker
 * style, and its links to a parent and child nodes. The marker text lives in a WriterArea that
 * Update rebuilds from ToString. ToString delegates to the style, or returns "#" when there is no
 * style. The layout figures (MaxChildWidth, RequiredIndent, RequiredTextIndent, MarkerLocation)
 * have internal setters, so other code in the assembly fills them in. The node owns its marker,
 * which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SMath.Manager;
using WriterManager.Tools;

namespace WriterManager.Lists
{
    public class ListNode : IDisposable
    {
        #region Properties

        /// <summary>
        /// Label of the element
        /// </summary>
        /// <remarks>Used for lists of level greater than 1</remarks>
        public Int32 Index { get; set; }

        /// <summary>
        /// Depth of the list entry
        /// </summary>
        /// <remarks>From 0 to 8</remarks>
        public Int32 Level { get; set; }

        /// <summary>
        /// Index of the paragraph displayed by this entry
        /// </summary>
        public Int32 ParagraphIndex { get; set; }

        public ListMarkerStyle Style { get; set; }

        /// <summary>
        /// Created in each constructor and disposed in Dispose; the copy constructor gives the copy
        /// its own cloned marker.
        /// </summary>
        public WriterArea Marker { get; private set; }

        public ListNode Parent { get; set; }

        public List<ListNode> Children { get; private set; }

        public Int32 MaxChildWidth { get; internal set; }

        public Int32 RequiredIndent { get; internal set; }

        /// <summary>
        /// Determines the offset of the text after the list marker
        /// </summary>
        public Int32 RequiredTextIndent { get; internal set; }

        public PointF MarkerLocation { get; internal set; }

        protected SessionProfile SessionProfile { get; private set; }

        #endregion

        #region Constructors

        public ListNode(SessionProfile sessionProfile)
        {
            this.SessionProfile = sessionProfile;

            // Default values
            this.ParagraphIndex = -1;
            this.Index = 1;
            this.Level = 1;

            this.Marker = new WriterArea(sessionProfile);
            this.Marker.Padding = new Spacing(0, 2, 0, 3);
            this.Style = new UnorderedListStyle();

            this.Children = new List<ListNode>();
        }

        /// <summary>
        /// The marker and style are cloned, Parent is shared as a reference, and Children starts
        /// empty. RequiredIndent, RequiredTextIndent and MarkerLocation keep their default values.
        /// </summary>
        public ListNode(ListNode listNode)
        {
            this.SessionProfile = listNode.SessionProfile;
            this.ParagraphIndex = listNode.ParagraphIndex;
            this.Index = listNode.Index;
            this.Level = listNode.Level;
            this.Marker = listNode.Marker.Clone();
            this.Style = listNode.Style.Clone();
            // The copy does not add itself to Parent.Children, so the parent's list does not
            // include it.
            this.Children = new List<ListNode>();
            this.Parent = listNode.Parent;
            this.MaxChildWidth = listNode.MaxChildWidth;
        }

        #endregion

        #region Public methods

        public ListNode Clone()
        {
            return new ListNode(this);
        }

        /// <summary>
        /// A node without a style matches only another node without a style; otherwise the
        /// comparison is left to the style.
        /// </summary>
        public Boolean UseSameSymbols(ListNode listNode)
        {
            if (this.Style == null)
            {
                return listNode.Style == null;
            }

            return this.Style.UseSameSymbols(listNode.Style);
        }

        public Boolean UseSameSymbols(ListMarkerStyle markerStyle)
        {
            if (this.Style == null)
            {
                return markerStyle == null;
            }

            return this.Style.UseSameSymbols(markerStyle);
        }

        /// <summary>
        /// The marker is cleared first so the text from earlier calls does not build up. The style
        /// is set before the insert so the new text uses the marker font.
        /// </summary>
        public void Update()
        {
            this.Marker.Clear();
            this.Marker.SetMainStyle(this.Style.MarkerFontStyle);
            this.Marker.InsertText(this.ToString());
        }

        #endregion

        #region Object members

        public override String ToString()
        {
            if (this.Style == null)
            {
                return "#";
            }

            // The style formats this node, so its Index and Level can shape the label.
            return this.Style.ToString(this);
        }

        #endregion

        #region IDisposable Pattern properties

        /// <summary>
        /// Only the marker is disposed; children and parent are left alone. The method is virtual
        /// so subclasses can add their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.Marker != null)
            {
                this.Marker.Dispose();
            }
        }

        #endregion
    }
}
