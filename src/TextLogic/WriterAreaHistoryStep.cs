namespace WriterManager.TextLogic
{
	/// <summary>
	/// A state of an area the host can go back to: its stored text and its selection.
	/// </summary>
	public class WriterAreaHistoryStep
	{
		private readonly WriterArea area;
		private readonly string writerData;
		private readonly int selectionStart, selectionEnd, caretIndex;

		public WriterAreaHistoryStep(WriterArea area)
		{
			this.area = area;
			this.writerData = area.ToHTML(false);
			this.selectionStart = area.SelectionStart;
			this.selectionEnd = area.SelectionEnd;
			this.caretIndex = area.Caret.Index;
		}

		/// <summary>
		/// Puts the area back as it was when the step was taken.
		/// </summary>
		public void Restore()
		{
			area.SetWriterData(writerData);
			if (selectionEnd > selectionStart)
				area.Select(selectionStart, selectionEnd);
			else
				area.MoveCaretToIndex(caretIndex, false);
		}
	}
}
