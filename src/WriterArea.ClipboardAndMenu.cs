/*
 * Handles the clipboard, the context menu and the mouse cursor for the writer area, and each
 * depends on the focus state. If a math region is focused and active, Copy, Paste and
 * GetCursorType hand over to that MathRegion. Otherwise Copy puts the selected glyphs on the
 * clipboard as plain text, as an HTML fragment under "SMath.WriterData", and as either MathML with
 * an image or a CF_HTML document. Paste takes those formats in that order of preference.
 * GetContextMenuItems builds a field, math, or paragraph and character menu from the current
 * selection, caret, list and profile state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;

using MathML = WriterManager.Tools.MathML;

namespace WriterManager
{
	#region Variables

	public partial class WriterArea : IDisposable
	{
		public Point Location { get; set; }
		public Tools.Spacing Margin { get; set; }
		public Tools.Spacing Padding { get; set; }
		public DockPoint DockPoint { get; set; }
		public int RotationAngle { get; set; }
		public int TrailingSpacesWidth { get; private set; }
		public Size BaseSize { get; private set; }
		public Size InnerSize { get; private set; }
		public Size FullSize { get; private set; }
		public Size Size { get; private set; }
		/// <summary>
		/// Width and Height are read from Size, which only this class can assign.
		/// </summary>
		public int Width { get { return Size.Width; } }
		public int Height { get { return Size.Height; } }
		public RectangleF BoundingBox { get; private set; }
		public Dictionary<DockPoint, PointF> Handles { get; private set; }
		#endregion

		#region Methods
		#region (Public)

		/// <summary>
		/// Returns true only when something reached the clipboard. If math is not active and
		/// SelectionLength is zero, nothing is written and the method returns false.
		/// </summary>
		public bool Copy(IClipboardManager clipboard)
		{
			WriterEnvironment.LogInfo("> Copy");
			// An active math region keeps its own selection, so the copy and its result come from
			// MathRegion.Copy.
			if (IsMathFocusedAndActive())
			{
				return ((Glyphs.MathGlyph)Glyphs[ObjectFocused]).MathRegion.Copy(clipboard);
			}
			else
			{
				if (SelectionLength != 0)
				{
					DataObject data = new DataObject();
					string text = GetSelection();
					data.SetData(DataFormats.UnicodeText, text);
					data.SetText(text);
					// This one fragment for SelectionStart to SelectionEnd is stored under the
					// custom format and is also wrapped as CF_HTML when no math glyph is focused.
					string writerData = ToHTML(SelectionStart, SelectionEnd, true);
					// With autoConvert set to false, the custom format is offered only under its
					// own name.
					data.SetData("SMath.WriterData", false, writerData);
					// The ObjectFocused > -1 check comes first because -1 would be an invalid
					// index into Glyphs.
					if (ObjectFocused > -1 && Glyphs[ObjectFocused] is Glyphs.MathGlyph)
					{
						MathRegion mathRegion = ((Glyphs.MathGlyph)Glyphs[ObjectFocused]).MathRegion;
						StringBuilder sb = new StringBuilder();
						sb.Append(((char)65279).ToString()); // UTF-16 (LE) Byte Order Mark
						sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-16\"?>");
						sb.AppendLine("<math xmlns=\"http://www.w3.org/1998/Math/MathML\">");
						sb.AppendLine(string.Format("<!-- {0} -->", mathRegion.ToString()));
						sb.AppendLine(MathML.ToMathML(mathRegion.Terms, SessionProfile));
						sb.Append("</math>");
						// The first two bytes are set to 0xFF 0xFE, the UTF-16 little-endian byte
						// order mark, which matches the encoding named in the XML declaration.
						byte[] msBytes = Encoding.Unicode.GetBytes(sb.ToString());
						msBytes[0] = 255;
						msBytes[1] = 254;
						MemoryStream msMathML = new MemoryStream(msBytes);
						// One MemoryStream is registered under both MathML format names, and the
						// rendered region is added as an image.
						data.SetData("MathML", msMathML);
						data.SetData("MathML Presentation", msMathML);
						data.SetImage(mathRegion.DrawToBitmap().Unwrap<Bitmap>());
					}
					else
					{
						Encoding enc = Encoding.UTF8;
						// CF_HTML header with fixed-width ten-digit offsets. Each placeholder has
						// the same length whatever its value, so the header can be measured before
						// the real offsets are known.
						string headerFormat = "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n";
						// Filled with zeros only to measure it. The fixed field widths make it 105
						// bytes, exactly the length of the final header.
						string header = string.Format(headerFormat, 0, 0, 0, 0);
						string top = "<!DOCTYPE html>\r\n<html>\r\n <head>\r\n  <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + enc.WebName + "\">\r\n  <meta name=\"generator\" content=\"WriterManager\">\r\n  <title>WriterData</title>\r\n </head>\r\n <body>\r\n <!--StartFragment-->";
						string bot = "<!--EndFragment-->\r\n </body>\r\n</html>\r\n";
						// Lengths are counted in UTF-8 bytes, not characters, because CF_HTML
						// offsets are byte offsets. Any non-ASCII text in the fragment would
						// otherwise shift every offset.
						int hLength = enc.GetByteCount(header);
						int tLength = enc.GetByteCount(top);
						int sLength = enc.GetByteCount(writerData);
						int bLength = enc.GetByteCount(bot);
						// Example with top = 300, fragment = 50 and bot = 40 bytes: StartHTML =
						// 105, EndHTML = 495, StartFragment = 405 (just after the StartFragment
						// marker), EndFragment = 455 (where the EndFragment marker begins).
						string htmlData = string.Format(headerFormat, hLength, hLength + tLength + sLength + bLength, hLength + tLength, hLength + tLength + sLength) + top + writerData + bot;
						data.SetData(DataFormats.Html, new MemoryStream(enc.GetBytes(htmlData)));
					}
					// Passing true asks the system to keep the data after the application exits.
					Clipboard.SetDataObject(data, true);
					return true;
				}
			}
			return false;
		}		

		/// <summary>
		/// Refuses when ReadOnly. An active math region pastes into itself, and then the glyph is
		/// re-measured before its paragraph is updated.
		/// </summary>
		public bool Paste(IClipboardManager clipboard)
		{
			WriterEnvironment.LogInfo("> Paste");
			if (ReadOnly)
			{
				return false;
			}
			if (IsMathFocusedAndActive())
			{
				if (((Glyphs.MathGlyph)Glyphs[ObjectFocused]).MathRegion.Paste(clipboard))
				{
					int p = GetParagraphIndex(ObjectFocused);
					UpdateGlyphSize(ObjectFocused);
					// Only the paragraph holding the math glyph is passed to UpdateParagraphs.
					UpdateParagraphs(p, p, 0);
					OnTextChanged(new WriterAreaEventArgs("PasteMath"));
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// The rich format is used only when no styles are disabled. In that case, if the
				// data is not a string the else-if chain ends and the method returns false without
				// trying plain text.
				if (DisabledStyles == Features.None &&
					clipboard.Contains("SMath.WriterData"))
				{
					string writerData = clipboard.GetData("SMath.WriterData") as string;
					if (writerData != null)
					{
						// minPara is taken before insertion because inserting replaces the
						// selection and moves the caret. For example, a paste that starts in
						// paragraph 3 and brings two paragraph breaks leaves the caret in
						// paragraph 5, so paragraphs 3 to 5 are spell-checked.
						int minPara = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
						InsertGlyphs(FromWriterDataToGlyphs(writerData));
						SelectNone();
						int maxPara = GetParagraphIndex(Caret.Index);						
						UpdateSpellCheck(minPara, maxPara);
						OnTextChanged(new WriterAreaEventArgs("Paste"));
						return true;
					}
				}
				else if (clipboard.Contains(DataFormats.UnicodeText))
				{
					string text = clipboard.GetData(DataFormats.UnicodeText) as string;
					if (text != null)
					{
						InsertText(text);
						return true;
					}
				}
				else if (clipboard.Contains(DataFormats.Text))
				{
					string text = clipboard.GetData(DataFormats.Text) as string;
					if (text != null)
					{
						InsertText(text);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns an empty array when the area is not focused. The field menu comes first, then
		/// the math menu, then the paragraph and character menus.
		/// </summary>
		public MenuButton[] GetContextMenuItems(MenuContext context)
		{
			if (!Focused) return new MenuButton[] { };
			if (IsFieldSelected())
			{
				MenuButton mbE = new MenuButton("Edit field", (e) => FieldDialog());
				// Dialog-based entries are disabled in the web application.
				mbE.Enabled = !GlobalProfile.IsWebApplication;
				MenuButton mbU = new MenuButton("Update", (e) => UpdateSelectedField());
				mbU.Enabled = IsFieldSelectedAndUpdatable();
				MenuButton mbS = new MenuButton("Make it static", (e) => FieldToGlyphs());
				return new MenuButton[] { mbE, mbU, mbS };
			}
			else if (IsMathSelectedOrFocused())
			{
				MenuButton mbM = new MenuButton("Edit math", (e) => MathEdit());
				mbM.Text = IsMathFocusedAndActive() ? "Back to text" : "Edit math";
				return new MenuButton[] { mbM };
			}
			else
			{
				MenuButton mbP = new MenuButton("Paragraph");
				mbP.AppendChild(new MenuButton("Align to left", (e) => ChangeAlignment(Features.LeftAlignment)));
				mbP.AppendChild(new MenuButton("Align to center", (e) => ChangeAlignment(Features.CenterAlignment)));
				mbP.AppendChild(new MenuButton("Align to right", (e) => ChangeAlignment(Features.RightAlignment)));
				mbP.AppendChild(new MenuButton("Justify alignment", (e) => ChangeAlignment(Features.JustifyAlignment)));
				Features alignment = GetAlignment();
				// Children 0 to 3 are the four alignment items appended just above, so changing
				// their order or inserting items before them breaks these indices. Only the
				// HorizontalAlignments bits of the current alignment are compared.
				mbP.Children[0].Checked = (alignment & Features.HorizontalAlignments) == Features.LeftAlignment;
				mbP.Children[1].Checked = (alignment & Features.HorizontalAlignments) == Features.CenterAlignment;
				mbP.Children[2].Checked = (alignment & Features.HorizontalAlignments) == Features.RightAlignment;
				mbP.Children[3].Checked = (alignment & Features.HorizontalAlignments) == Features.JustifyAlignment;
				mbP.AppendChild(new MenuButton("-"));
				mbP.AppendChild(new MenuButton("Indent increase", (e) => IndentIncrease()));
				mbP.AppendChild(new MenuButton("Indent decrease", (e) => IndentDecrease()));
				mbP.AppendChild(new MenuButton("-"));
				MenuButton mbU = new MenuButton("Toggle unordered list", (e) => ToggleList<Lists.UnorderedListStyle>(WriterEnvironment.UnorderedListStyles[0], true));
				// The list toggles are enabled when the caret is not in a list item, or when the
				// list branch is active.
				mbU.Enabled = ActiveListItem == null || IsListBranchActive;
				MenuButton mbO = new MenuButton("Toggle ordered list", (e) => ToggleList<Lists.OrderedListStyle>(WriterEnvironment.OrderedListStyles[0], true));
				mbO.Enabled = ActiveListItem == null || IsListBranchActive;
				MenuButton mbR = new MenuButton("Remove lists' attributes", (e) => ToggleList<Lists.ListMarkerStyle>(null, true));
				mbR.Enabled = ListExistsInSelection();


				mbP.AppendChild(mbO);
				mbP.AppendChild(mbU);

				if (GlobalProfile.IsWebApplication)
				{
					mbP.AppendChild(mbR);
				}
				else
				{
					MenuButton mbUC = new MenuButton("Custom unordered list...", (e) => ListEdit<Lists.UnorderedListStyle>());
					mbUC.Enabled = ActiveListItem == null || IsListBranchActive;
					MenuButton mbOC = new MenuButton("Custom ordered list...", (e) => ListEdit<Lists.OrderedListStyle>());
					mbOC.Enabled = ActiveListItem == null || IsListBranchActive;
					MenuButton mbIdxEdit = new MenuButton("List item index", (e) => ListIndexEdit());
					// Enabled only for a paragraph with an ordered list style, and with no
					// selection or a selection inside one paragraph. Null ListAttributes leaves it
					// disabled.
					mbIdxEdit.Enabled = Paragraphs[GetParagraphIndex(Caret.Index)].ListAttributes?.Style is Lists.OrderedListStyle &&
										(SelectionLength == 0 || GetParagraphIndex(SelectionStart) == GetParagraphIndex(SelectionEnd));
					mbIdxEdit.Text = ActiveListItem != null && IsListBranchActive ? "List start index" : "List item index";
					mbP.AppendChild(mbOC);
					mbP.AppendChild(mbUC);
					mbP.AppendChild(mbR);
					mbP.AppendChild(mbIdxEdit);
				}
				
				MenuButton mbC = new MenuButton("Character");
				mbC.AppendChild(new MenuButton("Bold", (e) => ChangeFontStyle(Features.Bold)));
				mbC.AppendChild(new MenuButton("Italic", (e) => ChangeFontStyle(Features.Italic)));
				mbC.AppendChild(new MenuButton("Underline", (e) => ChangeFontStyle(Features.Underline)));
				mbC.AppendChild(new MenuButton("Strikethrough", (e) => ChangeFontStyle(Features.Strikethrough)));
				mbC.AppendChild(new MenuButton("Overline", (e) => ChangeFontStyle(Features.Overline)));
				Fonts.WFontInfo fontInfo = GetSelectionFontInfo();
				// Indices 0 to 4 match the five style items above. Superscript and subscript are
				// at 6 and 7 because the separator takes index 5.
				mbC.Children[0].Checked = fontInfo.Bold;
				mbC.Children[1].Checked = fontInfo.Italic;
				mbC.Children[2].Checked = fontInfo.Underline;
				mbC.Children[3].Checked = fontInfo.Strikethrough;
				mbC.Children[4].Checked = fontInfo.Overline;
				mbC.AppendChild(new MenuButton("-"));
				mbC.AppendChild(new MenuButton("Superscript", (e) => ChangeFontStyle(Features.Superscript)));
				mbC.AppendChild(new MenuButton("Subscript", (e) => ChangeFontStyle(Features.Subscript)));
				Glyphs.Glyph glyph = GetSelectionTemplate();
				mbC.Children[6].Checked = glyph.Superscript;
				mbC.Children[7].Checked = glyph.Subscript;
				mbC.AppendChild(new MenuButton("-"));
				mbC.AppendChild(new MenuButton("Grow size", (e) => FontSizeGrow(true)));
				mbC.AppendChild(new MenuButton("Shrink size", (e) => FontSizeShrink(true)));
				List<MenuButton> items = new List<MenuButton>();
				items.Add(mbP);
				items.Add(mbC);
				if (IsLinkSelected())
				{
					MenuButton mbL = new MenuButton("Hyperlink");
					MenuButton mbE = new MenuButton("Edit", (e) => HyperlinkDialog());
					mbE.Enabled = !GlobalProfile.IsWebApplication;
					mbL.Children.Add(mbE);
					// Points HoverLink at the link of the selection start, or of the glyph at the
					// caret if nothing is selected, so ProcessHyperlink acts on it, then restores
					// the previous hover value.
					MenuButton mbH = new MenuButton("Activate", (e) => { int temp = HoverLink; HoverLink = SelectionLength > 0 ? Glyphs[SelectionStart].LinkIndex : Glyphs[Caret.Index].LinkIndex; ProcessHyperlink(); HoverLink = temp; });
					mbH.Enabled = !GlobalProfile.IsWebApplication;
					mbL.Children.Add(mbH);
					items.Add(mbL);
				}
				else if (ActiveListItem == null)
				{
					MenuButton mbI = new MenuButton("Insert");
					if (!GlobalProfile.IsWebApplication)
					{
						mbI.AppendChild(new MenuButton("Field", (e) => FieldDialog()));
						mbI.AppendChild(new MenuButton("Hyperlink", (e) => HyperlinkDialog()));
					}
					mbI.AppendChild(new MenuButton("Math", (e) => MathEdit()));
					items.Add(mbI);
				}
				// Spellcheck is shown only on desktop Windows and only when HunsLanguages is
				// non-empty.
				if (!GlobalProfile.IsWebApplication &&
					GlobalProfile.OS == OSType.Windows &&
					WriterEnvironment.HunsLanguages.Count > 0)
				{
					MenuButton mbS = new MenuButton("Spellcheck");
					MenuButton mbSA = new MenuButton("Activate as you type", (e) => ToggleSpellCheck());
					mbSA.Enabled = !DisableSpellCheck && IsSpellCheckAvailable();
					mbSA.Checked = WriterEnvironment.UseSpellCheck;
					mbS.Children.Add(mbSA);
					MenuButton mbSD = new MenuButton("Spelling && Grammar", (e) => SpellCheckDialog());
					mbSD.Enabled = IsSpellCheckAvailable();
					mbS.Children.Add(mbSD);
					MenuButton mbT = new MenuButton("Thesaurus", (e) => ThesaurusDialog());
					mbT.Enabled = WriterEnvironment.ThesLanguages.Count > 0;
					mbS.Children.Add(mbT);
					items.Add(mbS);
				}
				// Paste Special reads the system Clipboard directly, not an IClipboardManager. Its
				// formatted path repeats Paste's WriterData steps but does not check
				// DisabledStyles.
				if (ActiveListItem == null && Clipboard.ContainsData("SMath.WriterData"))
				{
					MenuButton mbPs = new MenuButton("Paste Special...");
					mbPs.AppendChild(new MenuButton("Formatted text", (e) =>
						{
							string writerData = Clipboard.GetData("SMath.WriterData") as string;
							if (!string.IsNullOrEmpty(writerData))
							{
								int minPara = GetParagraphIndex(SelectionLength > 0 ? SelectionStart : Caret.Index);
								InsertGlyphs(FromWriterDataToGlyphs(writerData));
								SelectNone();
								int maxPara = GetParagraphIndex(Caret.Index);
								UpdateSpellCheck(minPara, maxPara);
								OnTextChanged(new WriterAreaEventArgs("Paste"));
							}
						}));
					mbPs.AppendChild(new MenuButton("Plain text", (e) =>
						{
							string text = Clipboard.GetData(DataFormats.UnicodeText) as string;
							// Falls back to ANSI text when no Unicode text is present. Empty text
							// inserts nothing.
							if (text == null) text = Clipboard.GetData(DataFormats.Text) as string;
							if (!string.IsNullOrEmpty(text))
							{
								InsertText(text);
							}
						}));
					items.Add(mbPs);
				}
				return items.ToArray();
			}
		}

		/// <summary>
		/// When math is active, the cursor is chosen by the region from coordinates translated into
		/// its local space. Otherwise a Ctrl-hovered link gives a hand, a text drag or a hovered
		/// object glyph gives the copy cursor, and anything else gives an I-beam.
		/// </summary>
		public CursorType GetCursorType(MouseEventOptions e)
		{
			if (IsMathFocusedAndActive())
			{
				MathRegion mR = ((Glyphs.MathGlyph)Glyphs[ObjectFocused]).MathRegion;
				// Example: e.X = 250, region X = 40, area X = 100, parent X = 10 gives a local x
				// of 250 - 40 - 100 + 10 = 120.
				return mR.GetCursorType(new MouseEventOptions(e.Button, e.Clicks, e.X - mR.Location.X - this.Location.X + Parent.Location.X, e.Y - mR.Location.Y - this.Location.Y + Parent.Location.Y, 0));
			}
			else
			{
				// The comparison with Keys.Control is exact, so Ctrl combined with Shift or Alt
				// does not show the hand.
				if (Control.ModifierKeys == Keys.Control && HoverLink > -1)
				{
					return CursorType.Hand;
				}
				else if (MouseDown && DragText)
				{
					return CursorType.Copy;
				}
				else if (HoverGlyph > -1 && HoverGlyph < Glyphs.Count && ((Glyphs[HoverGlyph].IsObject)))
				{
					return CursorType.Copy;
				}
			}
			return CursorType.IBeam;
		}
		#endregion

		#region (Private)
		/// <summary>
		/// Moves the pointer one pixel up and back, so it ends where it started. The two moves
		/// produce mouse movement, which lets the cursor shape be worked out again.
		/// </summary>
		void ForceCursorChange()
		{
			Cursor.Position = new Point(Cursor.Position.X, Cursor.Position.Y - 1);
			Cursor.Position = new Point(Cursor.Position.X, Cursor.Position.Y + 1);
		}
		#endregion
		#endregion



	}
}
