/*
 * Declares the area's keyboard commands as static CommandInfo fields. Each one is built from
 * InputKeys flags joined with | and given a Description, and some also get a CommandHint. Related
 * commands often share one base key and differ only in Shift, Control or Alt, so the modifiers are
 * what keep them apart.
 */
using SMath.Manager;

namespace WriterManager {
	/// <summary>
	/// The keys of the area's keyboard commands, one distinct key each.
	/// </summary>
	public static class KeyboardCommands {
		/// <summary>
		/// The line selections use Shift with Home, End, Up and Down and no Control. Adding Control
		/// to the same keys gives the text and paragraph commands below.
		/// </summary>
		public static readonly CommandInfo SelectToCurrentLineBegin = new CommandInfo(InputKeys.Shift | InputKeys.Home) { Description = "Select to the beginning of the line" };
		public static readonly CommandInfo SelectToCurrentLineEnd = new CommandInfo(InputKeys.Shift | InputKeys.End) { Description = "Select to the end of the line" };
		public static readonly CommandInfo SelectToPreviousLine = new CommandInfo(InputKeys.Shift | InputKeys.Up) { Description = "Select to the previous line" };
		public static readonly CommandInfo SelectToNextLine = new CommandInfo(InputKeys.Shift | InputKeys.Down) { Description = "Select to the next line" };
		/// <summary>
		/// SelectToStart and SelectToEnd are CaretToStart and CaretToEnd with Shift added, and the
		/// paragraph selections pair with the caret paragraph commands the same way. Taking Shift
		/// off one of these keys lands on a caret command.
		/// </summary>
		public static readonly CommandInfo SelectToStart = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.Home) { Description = "Select to the start of the text" };
		public static readonly CommandInfo SelectToEnd = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.End) { Description = "Select to the end of the text" };
		public static readonly CommandInfo SelectToPreviousParagraphBegin = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.Up) { Description = "Select to the beginning of the paragraph" };
		public static readonly CommandInfo SelectToNextParagraphBegin = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.Down) { Description = "Select to the beginning of the next paragraph" };
		public static readonly CommandInfo CaretToStart = new CommandInfo(InputKeys.Control | InputKeys.Home) { Description = "Move the caret to the start of the text" };
		public static readonly CommandInfo CaretToEnd = new CommandInfo(InputKeys.Control | InputKeys.End) { Description = "Move the caret to the end of the text" };
		public static readonly CommandInfo CaretToPreviousParagraph = new CommandInfo(InputKeys.Control | InputKeys.Up) { Description = "Move the caret to the previous paragraph" };
		public static readonly CommandInfo CaretToNextParagraph = new CommandInfo(InputKeys.Control | InputKeys.Down) { Description = "Move the caret to the next paragraph" };
		public static readonly CommandInfo RemoveWord = new CommandInfo(InputKeys.Control | InputKeys.Back) { Description = "Remove the word before the caret" };
		/// <summary>
		/// The five character formats share their names with the Features flags that make up
		/// FontStyle. Strikethrough and Overline need Shift on top of Control with S and O.
		/// </summary>
		public static readonly CommandInfo Bold = new CommandInfo(InputKeys.Control | InputKeys.B) { Description = "Bold" };
		public static readonly CommandInfo Italic = new CommandInfo(InputKeys.Control | InputKeys.I) { Description = "Italic" };
		public static readonly CommandInfo Underline = new CommandInfo(InputKeys.Control | InputKeys.U) { Description = "Underline" };
		public static readonly CommandInfo Strikethrough = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.S) { Description = "Strikethrough" };
		public static readonly CommandInfo Overline = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.O) { Description = "Overline" };
		/// <summary>
		/// Subscript and Superscript share Oemplus and differ by Shift alone, matching the two
		/// VerticalAlignments flags.
		/// </summary>
		public static readonly CommandInfo Subscript = new CommandInfo(InputKeys.Control | InputKeys.Oemplus) { Description = "Subscript" };
		public static readonly CommandInfo Superscript = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.Oemplus) { Description = "Superscript" };
		/// <summary>
		/// FontShrink and FontGrow use Control+Shift with the comma and period keys and, by their
		/// hints, step along the sizes of the menu. The bracket keys below change the size by one
		/// point instead.
		/// </summary>
		public static readonly CommandInfo FontShrink = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.Oemcomma) { Description = "Shrink the font", CommandHint = "to the previous size of the menu" };
		public static readonly CommandInfo FontGrow = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.OemPeriod) { Description = "Grow the font", CommandHint = "to the next size of the menu" };
		public static readonly CommandInfo FontShrinkOne = new CommandInfo(InputKeys.Control | InputKeys.OemOpenBrackets) { Description = "Shrink the font by one point" };
		public static readonly CommandInfo FontGrowOne = new CommandInfo(InputKeys.Control | InputKeys.OemCloseBrackets) { Description = "Grow the font by one point" };
		/// <summary>
		/// The letters L, E, R and J go with the four HorizontalAlignments flags of Features, whose
		/// names these fields repeat.
		/// </summary>
		public static readonly CommandInfo LeftAlignment = new CommandInfo(InputKeys.Control | InputKeys.L) { Description = "Align to left" };
		public static readonly CommandInfo CenterAlignment = new CommandInfo(InputKeys.Control | InputKeys.E) { Description = "Align to center" };
		public static readonly CommandInfo RightAlignment = new CommandInfo(InputKeys.Control | InputKeys.R) { Description = "Align to right" };
		public static readonly CommandInfo JustifyAlignment = new CommandInfo(InputKeys.Control | InputKeys.J) { Description = "Justify" };
		/// <summary>
		/// The indent pair uses Alt+Shift with the arrow keys; by the hints, a list item changes
		/// level instead.
		/// </summary>
		public static readonly CommandInfo IndentIncrease = new CommandInfo(InputKeys.Alt | InputKeys.Shift | InputKeys.Right) { Description = "Increase the indent", CommandHint = "a list item goes one level deeper" };
		public static readonly CommandInfo IndentDecrease = new CommandInfo(InputKeys.Alt | InputKeys.Shift | InputKeys.Left) { Description = "Decrease the indent", CommandHint = "a list item goes one level up" };
		/// <summary>
		/// The list commands pair up on N and L: Control+Shift toggles a list, and Control+Alt
		/// opens the dialog of the same kind. UnorderedList is Control+Shift+L and LeftAlignment is
		/// Control+L, so Shift alone tells them apart.
		/// </summary>
		public static readonly CommandInfo OrderedList = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.N) { Description = "Toggle ordered list" };
		public static readonly CommandInfo UnorderedList = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.L) { Description = "Toggle unordered list" };
		public static readonly CommandInfo OrderedListDialog = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.N) { Description = "Custom ordered list..." };
		public static readonly CommandInfo UnorderedListDialog = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.L) { Description = "Custom unordered list..." };
		public static readonly CommandInfo OrderedListIndexDialog = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.I) { Description = "List item index..." };
		public static readonly CommandInfo ListMarkerSelect = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.M) { Description = "Switch between the list marker and its branch", CommandHint = "when a list marker is selected" };
		public static readonly CommandInfo CleanFormat = new CommandInfo(InputKeys.Control | InputKeys.Space) { Description = "Clean the format" };
		/// <summary>
		/// CopyFormat is Control+Shift+C and CopyMathML is Control+Alt+C; Control+C alone appears
		/// nowhere in this table.
		/// </summary>
		public static readonly CommandInfo CopyFormat = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.C) { Description = "Copy the format", CommandHint = "then select the text to format with the mouse" };
		public static readonly CommandInfo HyperlinkEdit = new CommandInfo(InputKeys.Control | InputKeys.K) { Description = "Insert or edit a hyperlink" };
		/// <summary>
		/// Control+G is Greek typing, while Control+Shift+G is ShowStatistics at the end.
		/// </summary>
		public static readonly CommandInfo GreekTransliteration = new CommandInfo(InputKeys.Control | InputKeys.G) { Description = "Greek typing", CommandHint = "turns Latin letters into Greek ones and back" };
		/// <summary>
		/// The code converters share X: Alt alone gives hexadecimal and Alt+Shift gives decimal.
		/// </summary>
		public static readonly CommandInfo HexadecimalConverter = new CommandInfo(InputKeys.Alt | InputKeys.X) { Description = "Character to hexadecimal code and back" };
		public static readonly CommandInfo DecimalConverter = new CommandInfo(InputKeys.Alt | InputKeys.Shift | InputKeys.X) { Description = "Character to decimal code and back" };
		/// <summary>
		/// F7 carries the three spelling commands: alone for the dialog, with Shift for the
		/// thesaurus and with Control for the check as you type.
		/// </summary>
		public static readonly CommandInfo SpellCheckDialog = new CommandInfo(InputKeys.F7) { Description = "Spelling..." };
		public static readonly CommandInfo SpellCheckThesaurus = new CommandInfo(InputKeys.Shift | InputKeys.F7) { Description = "Thesaurus..." };
		public static readonly CommandInfo SpellCheckWaves = new CommandInfo(InputKeys.Control | InputKeys.F7) { Description = "Spell check as you type" };
		/// <summary>
		/// By its hint, the same Control+Shift+M both enters and leaves a formula.
		/// </summary>
		public static readonly CommandInfo MathEdit = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.M) { Description = "Insert or edit math", CommandHint = "the same key leaves the formula" };
		public static readonly CommandInfo CopyMathML = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.C) { Description = "Copy the formulas as MathML" };
		public static readonly CommandInfo FieldEdit = new CommandInfo(InputKeys.Control | InputKeys.F9) { Description = "Insert or edit a field" };
		public static readonly CommandInfo Tabulation = new CommandInfo(InputKeys.Control | InputKeys.Tab) { Description = "Tabulation" };
		/// <summary>
		/// The dashes share OemMinus: Control gives the en dash and Control+Alt the em dash.
		/// </summary>
		public static readonly CommandInfo EnDash = new CommandInfo(InputKeys.Control | InputKeys.OemMinus) { Description = "En dash" };
		public static readonly CommandInfo EmDash = new CommandInfo(InputKeys.Control | InputKeys.Alt | InputKeys.OemMinus) { Description = "Em dash" };
		/// <summary>
		/// The quotes share OemQuotes: with Shift they are double, without it single.
		/// </summary>
		public static readonly CommandInfo PrimaryQuotes = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.OemQuotes) { Description = "Double quotes", CommandHint = "around the selection" };
		public static readonly CommandInfo SecondaryQuotes = new CommandInfo(InputKeys.Control | InputKeys.OemQuotes) { Description = "Single quotes", CommandHint = "around the selection" };
		/// <summary>
		/// The last three show parts of the interface: the commands on Control+F1, the toolbar on
		/// Control+Shift+T and the statistics on Control+Shift+G.
		/// </summary>
		public static readonly CommandInfo ShowCommands = new CommandInfo(InputKeys.Control | InputKeys.F1) { Description = "Keyboard commands" };
		public static readonly CommandInfo ShowToolbar = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.T) { Description = "Show the toolbar" };
		public static readonly CommandInfo ShowStatistics = new CommandInfo(InputKeys.Control | InputKeys.Shift | InputKeys.G) { Description = "Statistics" };

	}
}
