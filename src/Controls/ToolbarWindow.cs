using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager.Controls
{
	/// <summary>
	/// The floating tool window of the toolbar: one ToolStripEx whose items run the formatting
	/// operations of the area it serves, and whose check states follow that area's selection.
	/// </summary>
	internal class ToolbarWindow : Form
	{
		/// <summary>
		/// The colours of the text colour grid; the highlight grid puts "none" in place of black.
		/// </summary>
		static readonly Color[] Palette = {
			Color.Black, Color.DimGray, Color.Gray, Color.DarkGray, Color.Silver, Color.LightGray, Color.Gainsboro, Color.White,
			Color.DarkRed, Color.Red, Color.OrangeRed, Color.Orange, Color.Gold, Color.Yellow, Color.YellowGreen, Color.Lime,
			Color.DarkGreen, Color.Green, Color.SeaGreen, Color.Teal, Color.DarkCyan, Color.Cyan, Color.DeepSkyBlue, Color.DodgerBlue,
			Color.Navy, Color.DarkBlue, Color.Blue, Color.RoyalBlue, Color.SlateBlue, Color.Indigo, Color.Purple, Color.Magenta,
			Color.Maroon, Color.Brown, Color.Chocolate, Color.Peru, Color.Tan, Color.Pink, Color.HotPink, Color.Violet,
		};

		readonly ToolStripDropDownButton fontFamily;
		readonly ListBoxEx fontFamilyList;
		readonly ToolStripComboBox fontSize;
		/// <summary>
		/// What makes the items follow the selection: their check states and enabling.
		/// </summary>
		readonly List<Action> updates = new List<Action>();
		WriterArea area;
		bool updating;
		/// <summary>
		/// The colour the selection had before the hovered colour cell previewed its own.
		/// </summary>
		Color colorBeforePreview;

		public ToolStripEx ToolStrip { get; private set; }

		public ToolbarWindow()
		{
			Text = "Toolbar";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(40, 40);
			ToolStrip = new ToolStripEx { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow, Dock = DockStyle.Top };

			// The font family list drops down from a button that shows the family in use.
			fontFamilyList = new ListBoxEx { IntegralHeight = false, Size = new Size(200, 240), BorderStyle = BorderStyle.None };
			fontFamilyList.Items.AddRange(FontFamily.Families.Select(f => f.Name).Distinct().OrderBy(name => name).ToArray<object>());
			var familyDropDown = new ToolStripDropDown { Padding = Padding.Empty };
			familyDropDown.Items.Add(new ToolStripControlHost(fontFamilyList) { AutoSize = false, Size = fontFamilyList.Size, Margin = Padding.Empty, Padding = Padding.Empty });
			fontFamily = new ToolStripDropDownButton { ToolTipText = "Font family", DropDown = familyDropDown, AutoSize = false, Width = 130, TextAlign = ContentAlignment.MiddleLeft };
			fontFamilyList.SelectedIndexChanged += (s, e) => { if (!updating && fontFamilyList.SelectedIndex >= 0) area.ChangeFontFamily((string)fontFamilyList.SelectedItem); };
			fontFamilyList.Click += (s, e) => familyDropDown.Close();
			fontSize = new ToolStripComboBox { ToolTipText = "Font size", AutoSize = false, Width = 50 };
			fontSize.Items.AddRange(WriterEnvironment.FontSizes.Select(size => (object)size.ToString()).ToArray());
			fontSize.SelectedIndexChanged += (s, e) => ApplyFontSize((string)fontSize.SelectedItem);
			fontSize.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) ApplyFontSize(fontSize.Text); };
			ToolStrip.Items.AddRange(new ToolStripItem[] { fontFamily, fontSize, new ToolStripSeparator() });

			AddButton("B", "Bold", () => area.ChangeFontStyle(Features.Bold), () => area.GetSelectionFontInfo().Bold).Font = new Font(ToolStrip.Font, FontStyle.Bold);
			AddButton("I", "Italic", () => area.ChangeFontStyle(Features.Italic), () => area.GetSelectionFontInfo().Italic).Font = new Font(ToolStrip.Font, FontStyle.Italic);
			AddButton("U", "Underline", () => area.ChangeFontStyle(Features.Underline), () => area.GetSelectionFontInfo().Underline).Font = new Font(ToolStrip.Font, FontStyle.Underline);
			AddButton("S", "Strikethrough", () => area.ChangeFontStyle(Features.Strikethrough), () => area.GetSelectionFontInfo().Strikethrough).Font = new Font(ToolStrip.Font, FontStyle.Strikeout);
			AddButton("O", "Overline", () => area.ChangeFontStyle(Features.Overline), () => area.GetSelectionFontInfo().Overline);
			AddButton("x₂", "Subscript", () => area.ChangeFontStyle(Features.Subscript), () => area.GetSelectionTemplate().Subscript);
			AddButton("x²", "Superscript", () => area.ChangeFontStyle(Features.Superscript), () => area.GetSelectionTemplate().Superscript);
			ToolStrip.Items.Add(new ToolStripSeparator());
			AddColorGrid("A", "Text colour", false, Palette);
			AddColorGrid("H", "Highlight colour", true, new[] { Color.Transparent }.Concat(Palette.Skip(1)));
			ToolStrip.Items.Add(new ToolStripSeparator());
			AddButton("Left", "Align to left", () => area.ChangeAlignment(Features.LeftAlignment), () => (area.GetAlignment() & Features.HorizontalAlignments) == Features.LeftAlignment);
			AddButton("Center", "Align to center", () => area.ChangeAlignment(Features.CenterAlignment), () => (area.GetAlignment() & Features.HorizontalAlignments) == Features.CenterAlignment);
			AddButton("Right", "Align to right", () => area.ChangeAlignment(Features.RightAlignment), () => (area.GetAlignment() & Features.HorizontalAlignments) == Features.RightAlignment);
			AddButton("Justify", "Justify", () => area.ChangeAlignment(Features.JustifyAlignment), () => (area.GetAlignment() & Features.HorizontalAlignments) == Features.JustifyAlignment);
			AddButton("Indent -", "Decrease the indent", () => area.IndentDecrease(), null);
			AddButton("Indent +", "Increase the indent", () => area.IndentIncrease(), null);
			ToolStrip.Items.Add(new ToolStripSeparator());
			ToolStripButton ordered = AddButton("1. List", "Toggle ordered list", () => area.ToggleList<OrderedListStyle>(WriterEnvironment.OrderedListStyles[0], true), () => ListAtCaret() is OrderedListStyle);
			ToolStripButton unordered = AddButton("• List", "Toggle unordered list", () => area.ToggleList<UnorderedListStyle>(WriterEnvironment.UnorderedListStyles[0], true), () => ListAtCaret() is UnorderedListStyle);
			// As in the context menu, lists toggle outside any list or for a whole active branch.
			updates.Add(() => ordered.Enabled = unordered.Enabled = area.ActiveListItem == null || area.IsListBranchActive);

			var letterCase = new ToolStripDropDownButton("Aa") { ToolTipText = "Change the case" };
			letterCase.DropDownItems.Add("Sentence case", null, (s, e) => area.SentenceCase());
			letterCase.DropDownItems.Add("lowercase", null, (s, e) => area.ToLower());
			letterCase.DropDownItems.Add("UPPERCASE", null, (s, e) => area.ToUpper());
			letterCase.DropDownItems.Add("Capitalize Each Word", null, (s, e) => area.CapitalizeWords());
			letterCase.DropDownItems.Add("tOGGLE cASE", null, (s, e) => area.ToggleCase());
			ToolStrip.Items.Add(letterCase);
			// Copy format only arms the area, as its key does; the mouse selection made next takes
			// the format.
			AddButton("Copy format", "Copy the format, then select the text to format with the mouse", () => { area.CopyFormat = true; UpdateStates(); }, () => area.CopyFormat);
			AddButton("Clean format", "Clean the format", () => area.CleanFormat(), null);
			AddButton("Save as default", "Save the current style as the default style", () => area.SettingsSave(), null);

			Controls.Add(ToolStrip);
			ClientSize = new Size(480, ToolStrip.GetPreferredSize(new Size(480, 0)).Height);
		}

		/// <summary>
		/// The area the items work on. Its changes update the check states.
		/// </summary>
		public WriterArea Area
		{
			get { return area; }
			set
			{
				if (area != null)
					area.CanvasChanged -= AreaChanged;
				area = value;
				if (area != null)
				{
					area.CanvasChanged += AreaChanged;
					UpdateStates();
				}
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Area = null;
			base.OnFormClosed(e);
		}

		ToolStripButton AddButton(string text, string toolTip, Action action, Func<bool> isChecked)
		{
			var button = new ToolStripButton(text) { ToolTipText = toolTip, DisplayStyle = ToolStripItemDisplayStyle.Text };
			button.Click += (s, e) => action();
			if (isChecked != null)
				updates.Add(() => button.Checked = isChecked());
			ToolStrip.Items.Add(button);
			return button;
		}

		/// <summary>
		/// A colour cell previews its colour while hovered, gives the old one back when left
		/// without a click, and applies its colour when clicked. A click ends the preview, so the
		/// leave that follows it changes nothing.
		/// </summary>
		void AddColorGrid(string text, string toolTip, bool isBackground, IEnumerable<Color> colors)
		{
			var grid = new ToolStripMenuGrid(8, new Size(20, 20));
			foreach (Color color in colors)
			{
				var cell = grid.AddButton(new ToolStripMenuGridButtonEventArgs { BackColor = color, Tag = color, ToolTipText = color.Name, Text = color.A == 0 ? "×" : null });
				cell.Hover += (s, e) =>
				{
					if (area.PreviewMode != PreviewMode.HasPreview)
						colorBeforePreview = SelectionColor(isBackground);
					area.ChangeColor(color, isBackground, true);
				};
				cell.Leave += (s, e) => { if (area.PreviewMode == PreviewMode.HasPreview) area.ChangeColor(colorBeforePreview, isBackground, false); };
				cell.Click += (s, e) => area.ChangeColor(color, isBackground, false);
			}
			grid.Opening += (s, e) =>
			{
				int current = SelectionColor(isBackground).ToArgb();
				foreach (ToolStripMenuGridButtonEventArgs cell in grid.Buttons)
					cell.Checked = ((Color)cell.Tag).ToArgb() == current;
			};
			ToolStrip.Items.Add(new ToolStripDropDownButton(text) { ToolTipText = toolTip, DropDown = grid });
		}

		/// <summary>
		/// The colour of the selection's template: a list marker's colours are in its own table.
		/// </summary>
		Color SelectionColor(bool isBackground)
		{
			Glyph template = area.GetSelectionTemplate();
			List<Color> colors = area.ActiveListItem != null ? area.ActiveListItem.Marker.Colors : area.Colors;
			return colors[isBackground ? template.BackColorIndex : template.ForeColorIndex];
		}

		ListMarkerStyle ListAtCaret()
		{
			ListNode node = area.Paragraphs[area.GetParagraphIndex(area.Caret.Index)].ListAttributes;
			return node == null ? null : node.Style;
		}

		void ApplyFontSize(string text)
		{
			float size;
			if (!updating && float.TryParse(text, out size) && size > 0)
				area.ChangeFontSize(size);
		}

		/// <summary>
		/// Timer events (the caret blink) arrive on other threads and change no state shown here.
		/// </summary>
		void AreaChanged(WriterArea sender, WriterArea.WriterAreaEventArgs e)
		{
			if (e.Message == "Blink" || IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke((Action)UpdateStates);
			else
				UpdateStates();
		}

		/// <summary>
		/// Shows the selection's font and checks the items that are on for it. Setting the font
		/// controls here does not apply their values.
		/// </summary>
		void UpdateStates()
		{
			if (area == null)
				return;
			updating = true;
			WFontInfo font = area.GetSelectionFontInfo();
			fontFamily.Text = font.FamilyName;
			fontFamilyList.SelectedIndex = fontFamilyList.Items.IndexOf(font.FamilyName);
			fontSize.Text = font.SizeInPoints.ToString();
			foreach (Action update in updates)
				update();
			updating = false;
		}
	}
}
