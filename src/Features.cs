using System;

namespace WriterManager
{
	/// <summary>
	/// Character and paragraph features as flags. Horizontal alignments lie inside 0xF800 and
	/// their names end in "Alignment", which the CSS and XMCD writers rely on.
	/// </summary>
	[Flags]
	public enum Features
	{
		None = 0,

		Bold = 0x1,
		Italic = 0x2,
		Underline = 0x4,
		Strikethrough = 0x8,
		Overline = 0x10,

		Subscript = 0x100,
		Superscript = 0x200,

		LeftAlignment = 0x800,
		CenterAlignment = 0x1000,
		RightAlignment = 0x2000,
		JustifyAlignment = 0x4000,

		FontStyle = Bold | Italic | Underline | Strikethrough | Overline,
		TextDecorations = Underline | Strikethrough | Overline,
		VerticalAlignments = Subscript | Superscript,
		HorizontalAlignments = LeftAlignment | CenterAlignment | RightAlignment | JustifyAlignment
	}

	/// <summary>
	/// Paragraph separator styles, named by their CSS border-style keywords.
	/// </summary>
	public enum BorderStyles
	{
		None,
		Solid,
		Dotted,
		Dashed,
		Double
	}

	public enum PreviewMode
	{
		Disabled,
		NonePreview,
		HasPreview,
		HideSelections
	}
}
