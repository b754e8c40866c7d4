using System;
using System.Collections.Generic;
using WriterManager.Dialogs;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea
	{
		#region Lists

		internal bool ListExistsInSelection()
		{
			int first = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
			int last = GetParagraphIndex(SelectionLength > 0 ? SelectionEnd : Caret.Index);
			for (int i = first; i <= last; i++)
				if (Paragraphs[i].ListAttributes != null)
					return true;
			return false;
		}

		/// <summary>
		/// Makes the selected paragraphs (or the active branch) items of a list of the given style,
		/// keeping their levels. With toggle set, paragraphs that all are items of such a list lose
		/// their list attributes instead, as they do with a null style. New items join the list of
		/// the same kind next to them at their level.
		/// </summary>
		internal void ToggleList<T>(T style, bool toggle) where T : ListMarkerStyle
		{
			int first = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
			int last = GetParagraphIndex(SelectionLength > 0 ? SelectionEnd : Caret.Index);
			if (SelectionLength == 0 && ActiveListItem != null && IsListBranchActive)
				GetListBranchBounds(ActiveListItem.ParagraphIndex, out first, out last);

			bool remove = style == null;
			if (toggle && !remove)
			{
				remove = true;
				for (int i = first; i <= last; i++)
					remove &= Paragraphs[i].ListAttributes != null && Paragraphs[i].ListAttributes.Style is T;
			}

			ListMarkerStyle context = null;
			for (int i = first; i <= last; i++)
			{
				if (remove)
				{
					Paragraphs[i].ListAttributes = null;
					Paragraphs[i].Indent = 0f;
					Paragraphs[i].TextIndent = 0f;
					continue;
				}
				ListNode node = new ListNode(SessionProfile);
				node.Level = Paragraphs[i].ListAttributes == null ? 1 : Paragraphs[i].ListAttributes.Level;
				node.Style = style.Clone();
				node.Style.SetContext(FindListContext(first, last, node.Level, style) ?? (context ?? (context = style.Clone())));
				Paragraphs[i].ListAttributes = node;
			}
			UpdateParagraphs(first, last, 0);

			// The active item is followed to its new node, or let go with its list.
			if (ActiveListItem != null)
				ActiveListItem = Paragraphs[ActiveListItem.ParagraphIndex].ListAttributes;
			IsListBranchActive &= ActiveListItem != null;
			OnTextChanged(new WriterAreaEventArgs("ToggleList"));
		}

		/// <summary>
		/// The context of the nearest item at the level that uses the same kind of style, looking
		/// back from before and on from after through the list, but not past an item of a lower
		/// level (the parent); null when there is none.
		/// </summary>
		private ListMarkerStyle FindListContext(int before, int after, int level, ListMarkerStyle style)
		{
			for (int step = -1; step <= 1; step += 2)
				for (int i = (step < 0 ? before : after) + step; i >= 0 && i < Paragraphs.Count && Paragraphs[i].ListAttributes != null &&
					Paragraphs[i].ListAttributes.Level >= level; i += step)
					if (Paragraphs[i].ListAttributes.Level == level && Paragraphs[i].ListAttributes.Style.GetType() == style.GetType())
						return Paragraphs[i].ListAttributes.Style.Context;
			return null;
		}

		/// <summary>
		/// Rebuilds the tree of the list (the run of list paragraphs) holding the paragraph: each
		/// item's parent is the last item of a lower level before it, under a root of level 0;
		/// levels that have no item of their own get an empty node. Items are numbered within
		/// their parent, from the start index where numbering restarts. Then the markers whose
		/// text changed are rebuilt, the indents worked out and the paragraphs measured again.
		/// After a change of the items' styles or levels (rebuild set) every marker is rebuilt,
		/// and the lines of the list too.
		/// </summary>
		private void ListSync(int paragraphIndex, bool rebuild)
		{
			int first = paragraphIndex, last = paragraphIndex;
			while (first > 0 && Paragraphs[first - 1].ListAttributes != null)
				first--;
			while (last < Paragraphs.Count - 1 && Paragraphs[last + 1].ListAttributes != null)
				last++;

			ListNode root = new ListNode(SessionProfile) { Level = 0 };
			// path[k] is the last node of level k met so far.
			List<ListNode> path = new List<ListNode> { root };
			for (int i = first; i <= last; i++)
			{
				ListNode node = Paragraphs[i].ListAttributes;
				if (path.Count > node.Level)
					path.RemoveRange(node.Level, path.Count - node.Level);
				while (path.Count < node.Level)
					AddListNode(path, new ListNode(SessionProfile) { Level = path.Count });
				node.ParagraphIndex = i;
				node.Children.Clear();
				AddListNode(path, node);
			}
			ListLayout(root, 0, rebuild);

			for (int i = first; i <= last; i++)
				UpdateLineMetrics(Paragraphs[i], false);
			if (rebuild)
				Wrap(first, last);
		}

		private static void AddListNode(List<ListNode> path, ListNode node)
		{
			ListNode parent = path[path.Count - 1];
			OrderedListStyle style = node.Style as OrderedListStyle;
			node.Parent = parent;
			if (style != null && style.RestartIndexing)
				node.Index = style.StartIndex;
			else
				node.Index = parent.Children.Count == 0 ? 1 : parent.Children[parent.Children.Count - 1].Index + 1;
			parent.Children.Add(node);
			path.Add(node);
		}

		/// <summary>
		/// Rebuilds the markers of the children (once all siblings are known, as leading zeros
		/// count them; all of them with rebuild set, else those whose text changed) and places
		/// them: the markers of a branch share a column as wide as the widest of them, after the
		/// text start of their parent, and the text follows the column and the marker's margin
		/// (on the first line only for markers inside the text).
		/// </summary>
		private static void ListLayout(ListNode parent, int textStart, bool rebuild)
		{
			parent.MaxChildWidth = 0;
			foreach (ListNode child in parent.Children)
				if (child.ParagraphIndex > -1)
				{
					if (rebuild || child.Marker.PlainText != child.ToString())
						child.Update();
					parent.MaxChildWidth = Math.Max(parent.MaxChildWidth, child.Marker.Width);
				}
			foreach (ListNode child in parent.Children)
			{
				child.RequiredTextIndent = parent.MaxChildWidth + WriterEnvironment.PointsToPixels(child.Style.TextMargin);
				child.RequiredIndent = textStart + (child.Style.Position == ListPosition.Inside ? 0 : child.RequiredTextIndent);
				ListLayout(child, textStart + child.RequiredTextIndent, rebuild);
			}
		}

		/// <summary>
		/// Gives the list of the item (its siblings of the same symbols) the item's context and lays
		/// the list out again.
		/// </summary>
		private void ListBranchSync(int paragraphIndex)
		{
			ListNode node = Paragraphs[paragraphIndex].ListAttributes;
			ListStyleSync(node, node.Style.Context, node.Style.Context);
		}

		/// <summary>
		/// Sets the style as the context of the item and of its siblings around it that use the
		/// symbols of the given list, so they follow it where they did not set a value of their
		/// own, then lays the list out again. A neighbouring list of another kind or other symbols
		/// is left as it is.
		/// </summary>
		private void ListStyleSync(ListNode item, ListMarkerStyle list, ListMarkerStyle style)
		{
			List<ListNode> siblings = item.Parent.Children;
			int at = siblings.IndexOf(item);
			for (int step = -1; step <= 1; step += 2)
				for (int i = at + step; i >= 0 && i < siblings.Count && (siblings[i].ParagraphIndex < 0 || siblings[i].Style.Context.UseSameSymbols(list)); i += step)
					if (siblings[i].ParagraphIndex > -1)
						siblings[i].Style.SetContext(style);
			item.Style.SetContext(style);
			ListSync(item.ParagraphIndex, true);
			UpdateSizes();
		}

		/// <summary>
		/// Whether the item begins a list of its own at its level: the item before it in its branch
		/// is of another kind or has another list style.
		/// </summary>
		private static bool StartsNewList(ListNode node)
		{
			int index = node.Parent.Children.IndexOf(node);
			ListNode before = index > 0 ? node.Parent.Children[index - 1] : null;
			return before != null && before.ParagraphIndex > -1 && !Equals(before.Style.Context, node.Style.Context);
		}

		/// <summary>
		/// The paragraphs of the branch that holds the paragraph's item: its siblings with all the
		/// items nested under them.
		/// </summary>
		private void GetListBranchBounds(int paragraphIndex, out int first, out int last)
		{
			int level = Paragraphs[paragraphIndex].ListAttributes.Level;
			first = last = paragraphIndex;
			while (first > 0 && Paragraphs[first - 1].ListAttributes != null && Paragraphs[first - 1].ListAttributes.Level >= level)
				first--;
			while (last < Paragraphs.Count - 1 && Paragraphs[last + 1].ListAttributes != null && Paragraphs[last + 1].ListAttributes.Level >= level)
				last++;
		}

		/// <summary>
		/// After its level changed, the item takes the context of the branch it now belongs to:
		/// that of a neighbour at its level, or else a copy of its old one for a new branch.
		/// </summary>
		private void ShiftBaseListStyle(ListNode node)
		{
			ListMarkerStyle context = FindListContext(node.ParagraphIndex, node.ParagraphIndex, node.Level, node.Style);
			node.Style.SetContext(context ?? node.Style.Context.Clone());
		}

		/// <summary>
		/// Opens the list dialog on the style of the list at the caret (or the active branch), or
		/// on a new style when there is no list of this kind there.
		/// </summary>
		internal void ListEdit<T>() where T : ListMarkerStyle, new()
		{
			ListNode node = ActiveListItem ?? Paragraphs[GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index)].ListAttributes;
			ListMarkerStyle style = node != null && node.Style is T ? node.Style.Context.Clone() : new T();
			using (FormList form = new FormList(this, style))
				form.ShowDialog();
		}

		/// <summary>
		/// The list dialog's result: the paragraphs become a list of this kind if they are not
		/// one, and the style becomes the context of the list at the caret.
		/// </summary>
		internal void ApplyListStyle(ListMarkerStyle style)
		{
			int paragraphIndex = ActiveListItem != null ? ActiveListItem.ParagraphIndex : GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
			if (Paragraphs[paragraphIndex].ListAttributes == null || Paragraphs[paragraphIndex].ListAttributes.Style.GetType() != style.GetType())
				ToggleList(style, false);
			ListNode node = Paragraphs[paragraphIndex].ListAttributes;
			ListStyleSync(node, node.Style.Context, style);
			OnTextChanged(new WriterAreaEventArgs("ListEdit"));
		}

		/// <summary>
		/// Opens the list index dialog on the ordered item at the caret, or on the first item of
		/// the active branch.
		/// </summary>
		internal void ListIndexEdit()
		{
			ListNode node = ActiveListItem ?? Paragraphs[GetParagraphIndex(Caret.Index)].ListAttributes;
			if (node == null || !(node.Style is OrderedListStyle))
				return;
			bool branch = ActiveListItem != null && IsListBranchActive;
			if (branch)
				node = node.Parent.Children.Find(n => n.ParagraphIndex > -1 && n.Style is OrderedListStyle);
			using (FormListIndex form = new FormListIndex(this, node, branch))
				form.ShowDialog();
		}

		/// <summary>
		/// The list index dialog's result: numbering restarts at the item, or goes on from the
		/// item before it.
		/// </summary>
		internal void ApplyListIndex(ListNode node, bool restart, int startIndex)
		{
			OrderedListStyle style = (OrderedListStyle)node.Style;
			style.RestartIndexing = restart;
			style.StartIndex = startIndex;
			ListSync(node.ParagraphIndex, true);
			UpdateSizes();
			OnTextChanged(new WriterAreaEventArgs("ListIndex"));
		}

		#endregion
	}
}
