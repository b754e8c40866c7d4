using System;
using System.Collections.Generic;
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

		internal void ToggleList<T>(T style, bool wholeParagraphs) where T : ListMarkerStyle
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		private void ListSync(int paragraphIndex, bool branchOnly)
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		private void ListBranchSync(int paragraphIndex)
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		private void ListStyleSync(ListNode parent, ListMarkerStyle style)
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		private void GetListBranchBounds(int paragraphIndex, out int first, out int last)
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		private void ShiftBaseListStyle(ListNode node)
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		internal void ListEdit<T>() where T : ListMarkerStyle
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		internal void ListIndexEdit()
		{
			throw new NotImplementedException("Lists: ordered and unordered lists, their dialogs, and their storage");
		}

		#endregion
	}
}
