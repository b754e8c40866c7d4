/*
 * Converts the area's HTML-like markup into the list of glyphs the writer area draws. The markup
 * is cut at each '<' into fragments of the form "tag attributes>text". Each fragment is handled in
 * order against two stacks: one of template glyphs carrying the formatting of the open elements,
 * and one of open lists. While parsing, template glyphs hold indexes into a local font list. Every
 * glyph actually emitted gets its index remapped into the area's Fonts, adding fonts there as
 * needed. The area's Fonts, Hyperlinks and default style can change as a side effect, and the
 * result always ends with a TerminatorGlyph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using NHunspell;
using SMath.Controls;
using SMath.Drawing;
using SMath.Manager;
using WriterManager.Fonts;
using WriterManager.Glyphs;
using WriterManager.Lists;

namespace WriterManager
{
	public partial class WriterArea : IDisposable
	{
		#region Methods

		/// <summary>
		/// Returns an empty list for null or empty input; otherwise the returned list is never
		/// empty, because a TerminatorGlyph is always appended last.
		/// </summary>
		private List<Glyph> FromWriterDataToGlyphs(string html)
		{
			WriterEnvironment.LogInfo("> WriterDataToGlyphs");

			// Holds a clone of the enclosing format for the fragment being read. After the loop it
			// is the template for the terminator.
			Glyph currentGlyph;

			if (string.IsNullOrEmpty(html))
			{
				return new List<Glyph>();
			}

			// Remove all the indentation
			html = TagIndentRegex.Replace(html, "");

			// Create writing environment
			var tagStack = new Stack<Glyph>(html.Length);
			var glyphs = new List<Glyph>(html.Length);
			var fonts = new List<WFontInfo>(html.Length);
			// After splitting at '<', each fragment is one tag plus the text that follows it up to
			// the next '<'. For example, "p>ab" is a paragraph tag followed by the text "ab".
			var listNodes = new Stack<ListNode>(html.Length);

			// Get tags
			var multiTags = html.Split(new[] { '<' }, StringSplitOptions.RemoveEmptyEntries);

			// Get editable zone global style from the root element ('body')
			Dictionary<String, String> globalTagAttributes = ParseTagAttributes(multiTags[0].Split('>')[0]);
			// Paragraph and list-item styles below are cloned from this style, so any CSS on the
			// root element becomes the base for every block.
			Style globalStyle = GetMainStyle();
			if (globalTagAttributes.ContainsKey("style"))
			{
				globalStyle.FromCSS(ParseStyleValue(globalTagAttributes["style"]));

				// According to the structure of the html document, if there is only one glyph, 
				// it becomes the editable zone's default character.
				if (Glyphs.Count == 1)
				{
					Fonts[0] = globalStyle.Font;
					Colors[0] = globalStyle.FontColor;
					Colors[1] = globalStyle.HighlightColor;
					Alignments = globalStyle.HorizontalAlignment | globalStyle.VerticalAlignment;
					Indent = globalStyle.Indent;
					LineSpacing = globalStyle.LineSpacing;
					IsExactLineSpacing = globalStyle.IsExactLineSpacing;
				}
			}

			// By default, every text element must have a foreground color, a background color, 
			// a font, and a paragraph style in its tag stack, starting with this one.
			int defaultFore = 0;
			// These are indexes into Colors: 0 is the font colour and 1 the highlight colour,
			// matching the assignments to Colors[0] and Colors[1] above.
			int defaultBackColor = 1;
			Features defaultVAlignment = globalStyle.VerticalAlignment;
			var defaultParaStyle = new LineMetrics(0);

			// Local font 0 mirrors the area's Fonts[0], so every default template glyph built with
			// font index 0 points at it.
			fonts.Add(new WFontInfo(Fonts[0]));
			// This base template sits at the bottom of the tag stack. Balanced closing tags never
			// pop it, so Peek after the loop still finds it.
			tagStack.Push(new Glyph("", 0, defaultFore, defaultBackColor, defaultVAlignment, defaultParaStyle));

			// currentPara persists across fragments. Spans, fields, images and control glyphs take
			// the paragraph of the most recently opened div, p or li.
			LineMetrics currentPara = defaultParaStyle.Clone();

			// The loop starts at 1 and stops at Length - 2. That means multiTags[i - 1] and
			// multiTags[i + 1] always exist inside the loop.
			for (int i = 1; i < multiTags.Length - 1; i++) //Ignore first and last tag
				{
				// Get the tag
				string tag = multiTags[i];

				// Cloning means a branch can change currentGlyph without touching the template of
				// the enclosing element.
				currentGlyph = tagStack.Peek().Clone();

				if (tag.StartsWith("/", StringComparison.Ordinal))
				{
					if (tag.StartsWith("/ul>", StringComparison.OrdinalIgnoreCase) || tag.StartsWith("/ol>", StringComparison.OrdinalIgnoreCase))
					{
						// Opening ol and ul tags never push onto the tag stack, so their closing
						// tags pop only the list stack. The continue skips the text step for this
						// fragment.
						listNodes.Pop();
						continue;
					}
					else if (tag.StartsWith("/div>", StringComparison.OrdinalIgnoreCase) ||
								tag.StartsWith("/p>", StringComparison.OrdinalIgnoreCase) ||
								tag.StartsWith("/li>", StringComparison.OrdinalIgnoreCase))
					{
						// Equals, not StartsWith, is used, so this matches only when the previous
						// fragment has no trailing text. For example, in "...</ul></li>" the item
						// gets no extra line break, because the nested list already ended with its
						// own.
						if (multiTags[i - 1].Equals("/ul>", StringComparison.OrdinalIgnoreCase) ||
							multiTags[i - 1].Equals("/ol>", StringComparison.OrdinalIgnoreCase) ||
							multiTags[i - 1].Equals("/div>", StringComparison.OrdinalIgnoreCase))
						{
							tagStack.Pop();
							continue;
						}
						else
						{
							// The closing template still holds a local font index. Here it is
							// matched against the area's Fonts by case-insensitive family, exact
							// size and style. The Epsilon test only passes for equal sizes.
							int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[currentGlyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
							                                           (Math.Abs(x.SizeInPoints - fonts[currentGlyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
							                                           x.FontStyle == fonts[currentGlyph.FontIndex].FontStyle);
							
							if (fontIndex == -1)
							{
								// A font missing from the area is appended, and its new position
								// becomes the index stored on the emitted glyph.
								Fonts.Add(new WFont(fonts[currentGlyph.FontIndex]));
								fontIndex = Fonts.Count - 1;
								fonts[currentGlyph.FontIndex].Sync(Fonts[fontIndex]);
							}
							// Each closed div, p or li that does not directly follow a closed list
							// or div ends with one newline glyph.
							glyphs.Add(new Glyph("\n", currentGlyph) {FontIndex = fontIndex});

							// A single-line area stops at the first paragraph end and ignores the
							// rest of the markup. The newline just added then becomes the
							// terminator's template.
							if (!Multiline)
							{
								break;
							}
						}
						tagStack.Pop();
					}
					else
					{
						// Closing inline tags (span, strong, a, unknown tags) just drop their
						// template, so the following text reverts to the enclosing format.
						tagStack.Pop();
					}
				}

				else if (tag.StartsWith("div", StringComparison.OrdinalIgnoreCase) || tag.StartsWith("p", StringComparison.OrdinalIgnoreCase))
				{
					// Get the tag's attributes and extract the style if there are not empty
					var tagAttributes = ParseTagAttributes(tag.Split('>')[0]);
					// Every paragraph starts from a fresh copy of the default paragraph metrics,
					// so nothing leaks from the previous paragraph.
					currentPara = defaultParaStyle.Clone();
					// In "<li><p>...", the p keeps the list attributes of the li template just
					// pushed, so the item still carries its list settings.
					if (multiTags[i-1].StartsWith("li", StringComparison.OrdinalIgnoreCase))
					{
						currentPara.ListAttributes = tagStack.Peek().Paragraph.ListAttributes;
					}

					// Without a style attribute the paragraph pushes the default template,
					// resetting font, colours and sub/superscript instead of inheriting them.
					if (tagAttributes.ContainsKey("style"))
					{
					    var style = globalStyle.Clone();
                        var dictionary = ParseStyleValue(tagAttributes["style"]);
						style.FromCSS(dictionary);

						currentPara.Alignment = style.HorizontalAlignment;
						currentPara.Indent = style.Indent;
						currentPara.TextIndent = style.TextIndent;
						if (dictionary.ContainsKey("border-bottom"))
						{
							var borderParts = dictionary["border-bottom"].Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
							// A value like "1.5px solid" gives thickness 1.5 and style Solid; the
							// enum name is matched case-insensitively. A value with only one part
							// fails at borderParts[1].
							currentPara.SeparatorThickness = float.Parse(borderParts[0].Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
							currentPara.SeparatorStyle = (BorderStyles)Enum.Parse(typeof(BorderStyles), borderParts[1], true);
						}

						// style.FontFamily, FontSize and FontStyle come from the cloned root style
						// when the paragraph CSS does not set them. The local font list is
						// searched and extended as needed.
						int fontIndex = fonts.FindIndex(x => x.FamilyName.Equals(style.FontFamily, StringComparison.OrdinalIgnoreCase) &&
						                                         (Math.Abs(x.SizeInPoints - style.FontSize) < Single.Epsilon) &&
						                                         x.FontStyle == style.FontStyle);
						if (fontIndex == -1)
						{
							fonts.Add(new WFontInfo(style.FontFamily, style.FontSize, style.FontStyle));
							fontIndex = fonts.Count - 1;
						}

						// Colours change only when the CSS names them explicitly. Otherwise the
						// default indexes 0 and 1 are kept, even though style holds the root
						// colours.
						int foreColorIndex = defaultFore;
						if (dictionary.ContainsKey("color"))
						{
							foreColorIndex = GetColorIndex(style.FontColor);
						}

						int backColorIndex = defaultBackColor;
						if (dictionary.ContainsKey("background-color"))
						{
							backColorIndex = GetColorIndex(style.HighlightColor);
						}

						// Each flag is a mask test on the Features value of the combined style.
						bool subscript = (style.VerticalAlignment & Features.Subscript) == Features.Subscript;
						bool superscript = (style.VerticalAlignment & Features.Superscript) == Features.Superscript;

						tagStack.Push(new Glyph("", currentGlyph) {FontIndex = fontIndex, ForeColorIndex = foreColorIndex, BackColorIndex = backColorIndex, Subscript = subscript, Superscript = superscript, Paragraph = currentPara});
					}
					else
					{
						tagStack.Push(new Glyph("", 0, defaultFore, defaultBackColor, defaultVAlignment, currentPara));
					}
				}
				else if (tag.StartsWith("ol", StringComparison.OrdinalIgnoreCase) || tag.StartsWith("ul", StringComparison.OrdinalIgnoreCase))
				{
					// Only a nested list (another list already open) may add a line break. It is
					// added when the list follows text, as in "li>a" then "ul>", so the sublist
					// starts on its own line. A bare "li>" before it needs none.
					if (i > 1 && listNodes.Count > 0 &&  !multiTags[i-1].Equals("li>", StringComparison.InvariantCultureIgnoreCase))
					{
						//we need to jump to the next line to be on the new line
						glyphs.Add(new Glyph("\n", currentGlyph) { FontIndex = AreaFontIndex(currentGlyph.FontIndex) });
					}
					var tagAttributes = ParseTagAttributes(tag.Split('>')[0]);

					// The list node is built here, but it is attached to paragraphs only later, by
					// cloning it in each li.
					var list = new ListNode(this.SessionProfile);

					if (tag.StartsWith("ol", StringComparison.OrdinalIgnoreCase))
					{
						list.Style = new OrderedListStyle();
					}
					else
					{
						list.Style = new UnorderedListStyle();
					}
					// The list's own CSS and its marker CSS are applied after the ordered or
					// unordered style is chosen, so they refine that style.
					if (tagAttributes.ContainsKey("style"))
					{
						list.Style.FromCSS(ParseStyleValue(tagAttributes["style"]));
					}
					if (tagAttributes.ContainsKey("data-marker-style"))
					{
						list.Style.MarkerFontStyle.FromCSS(ParseStyleValue(tagAttributes["data-marker-style"]));
					}
					listNodes.Push(list);
					// Level is read after the push: 1 for a top-level list, 2 for a list inside
					// it, and so on.
					list.Level = listNodes.Count;
					// Opening ol and ul tags push no template and skip the text step.
					continue;
				}
				else if (tag.StartsWith("li", StringComparison.OrdinalIgnoreCase))
				{
					var tagAttributes = ParseTagAttributes(tag.Split('>')[0]);

					currentPara = defaultParaStyle.Clone();
					// Peek throws InvalidOperationException if the li has no enclosing ol or ul.
					var list = listNodes.Peek();
					// Each item gets its own clone of the list node, so per-item changes below do
					// not affect the list or its other items.
					currentPara.ListAttributes = list.Clone();
					currentPara.ListAttributes.Style.SetContext(list.Style);
					var lStyle = (currentPara.ListAttributes.Style as OrderedListStyle);
					if (lStyle != null && tagAttributes.ContainsKey("value"))
					{
						int result;
						// value="3" sets the item index to 3 and restarts numbering there. A
						// negative or non-numeric value is ignored. The value attribute is
						// honoured only in ordered lists.
						if (int.TryParse(tagAttributes["value"], out result) && result >= 0)
						{
							currentPara.ListAttributes.Index = result;
							lStyle.RestartIndexing = true;
							lStyle.StartIndex = result;
						}
					}
					if (tagAttributes.ContainsKey("data-marker-style"))
					{
						currentPara.ListAttributes.Style.MarkerFontStyle.FromCSS(ParseStyleValue(tagAttributes["data-marker-style"]));
					}
					if (tagAttributes.ContainsKey("style"))
					{
                        var style = globalStyle.Clone();
					    var dictionary = ParseStyleValue(tagAttributes["style"]);
                        style.FromCSS(dictionary);
					    // The item's own list style, written as its difference from its list.
					    currentPara.ListAttributes.Style.FromCSS(dictionary);
                        // The rest of this branch builds the item's template the same way the
                        // div/p branch does.
                        currentPara.Alignment = style.HorizontalAlignment;
					    currentPara.Indent = style.Indent;
                        currentPara.TextIndent = style.TextIndent;
					    if (dictionary.ContainsKey("border-bottom"))
					    {
					        var borderParts = dictionary["border-bottom"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					        currentPara.SeparatorThickness = float.Parse(borderParts[0].Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
					        currentPara.SeparatorStyle = (BorderStyles)Enum.Parse(typeof(BorderStyles), borderParts[1], true);
					    }

                        int fontIndex = fonts.FindIndex(x => x.FamilyName.Equals(style.FontFamily, StringComparison.OrdinalIgnoreCase) &&
                                                                 (Math.Abs(x.SizeInPoints - style.FontSize) < Single.Epsilon) &&
                                                                 x.FontStyle == style.FontStyle);
					    if (fontIndex == -1)
					    {
					        fonts.Add(new WFontInfo(style.FontFamily, style.FontSize, style.FontStyle));
					        fontIndex = fonts.Count - 1;
					    }

					    int foreColorIndex = defaultFore;
					    if (dictionary.ContainsKey("color"))
					    {
					        foreColorIndex = GetColorIndex(style.FontColor);
					    }

					    int backColorIndex = defaultBackColor;
					    if (dictionary.ContainsKey("background-color"))
					    {
					        backColorIndex = GetColorIndex(style.HighlightColor);
					    }

					    bool subscript = (style.VerticalAlignment & Features.Subscript) == Features.Subscript;
					    bool superscript = (style.VerticalAlignment & Features.Superscript) == Features.Superscript;

					    tagStack.Push(new Glyph("", currentGlyph) { FontIndex = fontIndex, ForeColorIndex = foreColorIndex, BackColorIndex = backColorIndex, Subscript = subscript, Superscript = superscript, Paragraph = currentPara });
					}
					else
					{
						// As for div and p, an unstyled item pushes the default template with its
						// paragraph.
						tagStack.Push(new Glyph("", 0, defaultFore, defaultBackColor, defaultVAlignment, currentPara));
					}
				}
                else if (tag.StartsWith("span ", StringComparison.OrdinalIgnoreCase))
                {
					// Split is done with StringSplitOptions.None, so tagSplit[1] is the span's
					// text, possibly empty.
					var tagSplit = tag.Split(new[] { '>' }, StringSplitOptions.None);
					// Get the tag's attributes and extract the style if there are not empty
					var tagAttributes = ParseTagAttributes(tagSplit[0]);

					// An unstyled span that is neither a field nor a control character pushes this
					// default template rather than inheriting the enclosing one.
					Glyph newGlyph = new Glyph("", 0, defaultFore, defaultBackColor, defaultVAlignment, currentPara);

					// A field or control span is recognised only when its content is followed
					// directly by its closing tag.
					if (tagAttributes.ContainsKey("class") &&
						multiTags[i + 1].StartsWith("/span>", StringComparison.OrdinalIgnoreCase))
					{
						if (tagAttributes["class"].Equals("object-field", StringComparison.OrdinalIgnoreCase))
						{
							// data-category and data-type are required; a missing one throws
							// KeyNotFoundException. data-format falls back to "".
							string objectCategory = HttpUtility.HtmlDecode(tagAttributes["data-category"]);
							string objectType = HttpUtility.HtmlDecode(tagAttributes["data-type"]);
							string objectFormat = tagAttributes.ContainsKey("data-format")
								? HttpUtility.HtmlDecode(tagAttributes["data-format"])
								: "";

							string objectContent = HttpUtility.HtmlDecode(tagSplit[1]);
							// A missing data-update means true. Otherwise bool.Parse applies:
							// "False" gives false, and text other than true or false throws.
							bool autoUpdate = !tagAttributes.ContainsKey("data-update") || bool.Parse(tagAttributes["data-update"]);

							var fieldItem = new FieldItem(objectCategory, objectType, objectFormat, autoUpdate);
							// The environment's field dictionary is checked first. The area's own
							// dictionary is consulted only when the field is unknown there. In
							// both cases ForceUpdates can only switch AutoUpdate on.
							if (WriterEnvironment.FieldDictionary.Exists(fieldItem))
							{
								if (WriterEnvironment.FieldDictionary.GetEntry(fieldItem.Category, fieldItem.Type).ForceUpdates)
								{
									fieldItem.AutoUpdate = true;
								}
							}
							else if (FieldDictionary.Exists(fieldItem))
							{
								if (FieldDictionary.GetEntry(fieldItem.Category, fieldItem.Type).ForceUpdates)
								{
									fieldItem.AutoUpdate = true;
								}
							}

							// The FieldGlyph starts from the enclosing format. UpdateFieldText is
							// called before the font remap, so the remap reads the glyph's local
							// index.
							var glyph = new FieldGlyph(currentGlyph);
							glyph.Text = objectContent;
							glyph.FieldItem = fieldItem;
							glyph.Paragraph = currentPara;
							UpdateFieldText(glyph, false);

							int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[glyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
																	(Math.Abs(x.SizeInPoints - fonts[glyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
																   x.FontStyle == fonts[glyph.FontIndex].FontStyle);

							if (fontIndex == -1)
							{
								Fonts.Add(new WFont(fonts[glyph.FontIndex]));
								fontIndex = Fonts.Count - 1;
								fonts[glyph.FontIndex].Sync(Fonts[fontIndex]);
							}

							glyph.FontIndex = fontIndex;
							glyphs.Add(glyph);


							// The push gives the matching "/span>" something to pop. The continue
							// keeps the step at the bottom from adding the field text a second
							// time as plain glyphs.
							tagStack.Push(currentGlyph);

							continue;
						}
						// Matches a single hex character reference of exactly eight characters,
						// such as "&#x000A;".
						if (tagAttributes["class"].Equals("control-character", StringComparison.OrdinalIgnoreCase) &&
						    (tagSplit[1].Length == 8) &&
						    tagSplit[1].StartsWith("&#x", StringComparison.OrdinalIgnoreCase) && 
							tagSplit[1][tagSplit[1].Length - 1] == ';')
						{
							// control character
							var decValue = HttpUtility.HtmlDecode(tagSplit[1]);
							// If the decoder leaves the reference as it was, the hex digits
							// between "&#x" and ";" are converted by hand. In "&#x000A;",
							// Substring(3, 4) gives "000A", which is 10.
							if (decValue.Length > 1)
							{
								// The hex value is cast to char, so only values up to FFFF are
								// representable.
								decValue = ((char)int.Parse(decValue.Substring(3, decValue.Length - 4), NumberStyles.HexNumber)).ToString();
							}
							// The decoded control character is emitted as one glyph in the
							// enclosing format, with its font remapped to the area.
							glyphs.Add(new Glyph(decValue, currentGlyph) { FontIndex = AreaFontIndex(currentGlyph.FontIndex) });
							// As for fields, a template is pushed for the closing "/span>" and the
							// text step is skipped.
							tagStack.Push(currentGlyph);
							continue;
						}
					}
					if (tagAttributes.ContainsKey("style"))
					{
					    // Every property below starts from the enclosing template, so a span
					    // overrides only what its CSS names.
					    var dictionary = ParseStyleValue(tagAttributes["style"]);

                        // Get font
                        int fontIndex = currentGlyph.FontIndex;
                        // The font is rebuilt only when a font-related key is present. Otherwise
                        // fontIndex keeps the inherited local index.
                        if (dictionary.ContainsKey("font-family") ||
                            dictionary.ContainsKey("font-size") ||
                            dictionary.ContainsKey("font-weight") ||
                            dictionary.ContainsKey("font-style") ||
                            dictionary.ContainsKey("text-decoration"))
                        {
                            String fontFamily = fonts[currentGlyph.FontIndex].FamilyName;
                            if (dictionary.ContainsKey("font-family"))
                            {
                                // Surrounding single quotes are removed, e.g. "'Times New Roman'"
                                // becomes Times New Roman.
                                fontFamily = dictionary["font-family"].Trim(new[] { '\'' });
                            }

                            Single fontSize = fonts[currentGlyph.FontIndex].SizeInPoints;
                            if (dictionary.ContainsKey("font-size"))
                            {
                                // Only a "pt" suffix is stripped before parsing with the invariant
                                // culture, so "12pt" gives 12.
                                fontSize = Single.Parse(dictionary["font-size"].Replace("pt", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
                            }

                            Features fontStyle = fonts[currentGlyph.FontIndex].FontStyle;
                            if (dictionary.ContainsKey("font-style"))
                            {
                                // A substring test: any value containing "italic" sets the flag;
                                // any other value, such as "normal", clears it.
                                if (dictionary["font-style"].IndexOf("italic", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    fontStyle |= Features.Italic;
                                }
                                else
                                {
                                    fontStyle &= ~Features.Italic;
                                }
                            }
                            if (dictionary.ContainsKey("font-weight"))
                            {
                                if (dictionary["font-weight"].IndexOf("bold", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    fontStyle |= Features.Bold;
                                }
                                else
                                {
                                    fontStyle &= ~Features.Bold;
                                }
                            }
                            // "none" clears all three decorations. Otherwise only the named ones
                            // are added and inherited ones stay, so an inherited underline plus
                            // "line-through" gives both.
                            if (dictionary.ContainsKey("text-decoration"))
                            {
                                if (dictionary["text-decoration"].IndexOf("none", StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    fontStyle &= ~Features.Underline;
                                    fontStyle &= ~Features.Overline;
                                    fontStyle &= ~Features.Strikethrough;
                                }
                                else
                                {
                                    if (dictionary["text-decoration"].IndexOf("underline", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        fontStyle |= Features.Underline;
                                    }
                                    if (dictionary["text-decoration"].IndexOf("line-through", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        fontStyle |= Features.Strikethrough;
                                    }
                                    if (dictionary["text-decoration"].IndexOf("overline", StringComparison.OrdinalIgnoreCase) != -1)
                                    {
                                        fontStyle |= Features.Overline;
                                    }
                                }
                            }

	                        // A combination already seen reuses its local entry, so equal spans
	                        // share one font index.
	                        fontIndex = fonts.FindIndex(x => x.FamilyName.Equals(fontFamily, StringComparison.OrdinalIgnoreCase) &&
	                                                                 (Math.Abs(x.SizeInPoints - fontSize) < Single.Epsilon) &&
	                                                                 x.FontStyle == fontStyle);
	                        if (fontIndex == -1)
	                        {
	                            fonts.Add(new WFontInfo(fontFamily, fontSize, fontStyle));
	                            fontIndex = fonts.Count - 1;
	                        }
						}

						// Get font color
						int foreColorIndex = currentGlyph.ForeColorIndex;
						if (dictionary.ContainsKey("color"))
						{
							// ColorTranslator.FromHtml accepts forms such as "#FF0000" or a colour
							// name after spaces are trimmed.
							foreColorIndex = GetColorIndex(ColorTranslator.FromHtml(dictionary["color"].Trim(new[] {' '})));
						}

						// Get background color
						int backColorIndex = currentGlyph.BackColorIndex;
						if (dictionary.ContainsKey("background-color"))
						{
							backColorIndex = GetColorIndex(ColorTranslator.FromHtml(dictionary["background-color"].Trim(new[] {' '})));
						}

						// Get vertical alignment
						bool subscript = currentGlyph.Subscript;
						bool superscript = currentGlyph.Superscript;
						// Any vertical-align value clears both flags first. "sub" is tested before
						// "sup", so "super" gives superscript, and "baseline" leaves neither.
						if (dictionary.ContainsKey("vertical-align"))
						{
							subscript = false;
							superscript = false;

							if (dictionary["vertical-align"].IndexOf("sub", StringComparison.OrdinalIgnoreCase) != -1)
							{
								subscript = true;
							}
							else if (dictionary["vertical-align"].IndexOf("sup", StringComparison.OrdinalIgnoreCase) != -1)
							{
								superscript = true;
							}
						}
						// The glyph is built from currentGlyph, so properties the CSS does not
						// touch, such as the link index, carry over from the enclosing element.
						newGlyph = new Glyph("", currentGlyph) { FontIndex = fontIndex, ForeColorIndex = foreColorIndex, BackColorIndex = backColorIndex, Subscript = subscript, Superscript = superscript };
					}
					tagStack.Push(newGlyph);
				}
                else if (tag.StartsWith("strong", StringComparison.OrdinalIgnoreCase) || tag.StartsWith("b>", StringComparison.OrdinalIgnoreCase))
                {
                    // "strong" or a bare "b>" looks up the current local font with Bold added,
                    // e.g. Arial 10 Italic becomes Arial 10 Italic|Bold, and adds it if new.
                    int fontIndex = fonts.FindIndex(x => x.FamilyName.Equals(fonts[currentGlyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
                                                             (Math.Abs(x.SizeInPoints - fonts[currentGlyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
                                                             x.FontStyle == (fonts[currentGlyph.FontIndex].FontStyle | Features.Bold));
                    if (fontIndex == -1)
                    {
                        fonts.Add(new WFontInfo(fonts[currentGlyph.FontIndex].FamilyName, fonts[currentGlyph.FontIndex].SizeInPoints, fonts[currentGlyph.FontIndex].FontStyle | Features.Bold));
                        fontIndex = fonts.Count - 1;
                    }
                    tagStack.Push(new Glyph("", currentGlyph) { FontIndex = fontIndex });
                }
                else if (tag.StartsWith("em", StringComparison.OrdinalIgnoreCase) || tag.StartsWith("i>", StringComparison.OrdinalIgnoreCase))
                {
                    // Same as the bold branch, adding Italic for "em" or a bare "i>".
                    int fontIndex = fonts.FindIndex(x => x.FamilyName.Equals(fonts[currentGlyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
                                                             (Math.Abs(x.SizeInPoints - fonts[currentGlyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
                                                             x.FontStyle == (fonts[currentGlyph.FontIndex].FontStyle | Features.Italic));
                    if (fontIndex == -1)
                    {
                        fonts.Add(new WFontInfo(fonts[currentGlyph.FontIndex].FamilyName, fonts[currentGlyph.FontIndex].SizeInPoints, fonts[currentGlyph.FontIndex].FontStyle | Features.Italic));
                        fontIndex = fonts.Count - 1;
                    }
                    tagStack.Push(new Glyph("", currentGlyph) { FontIndex = fontIndex });
                }
                else if (tag.StartsWith("sub", StringComparison.OrdinalIgnoreCase))
                {
                    // Subscript and superscript are kept mutually exclusive; the innermost sub or
                    // sup wins.
                    tagStack.Push(new Glyph("", currentGlyph) { Subscript = true, Superscript = false });
                }
                else if (tag.StartsWith("sup", StringComparison.OrdinalIgnoreCase))
                {
                    tagStack.Push(new Glyph("", currentGlyph) { Subscript = false, Superscript = true });
                }
                else if (tag.StartsWith("a ", StringComparison.OrdinalIgnoreCase))
                {
					
					// Get the tag's attributes and extract the style if there are not empty
					var tagAttributes = ParseTagAttributes(tag.Split('>')[0]);

					// Get hyperlink
					if (tagAttributes.ContainsKey("href"))
					{
						// The decoded href is looked up in Hyperlinks, so identical links share
						// one index and a new one is appended.
						String link = HttpUtility.HtmlDecode(tagAttributes["href"]);
						int index = Hyperlinks.IndexOf(link);
						if (index == -1)
						{
							Hyperlinks.Add(link);
							index = Hyperlinks.Count - 1;
						}
						tagStack.Push(new Glyph("", currentGlyph) { LinkIndex = index });
					}
					else
					{
						// An anchor without href still pushes, so its closing tag has something
						// to pop.
						tagStack.Push(new Glyph("", currentGlyph));
					}
				}
                else if (tag.StartsWith("img ", StringComparison.OrdinalIgnoreCase))
                {
					// Get the tag's attributes and extract the style if there are not empty
					var tagAttributes = ParseTagAttributes(tag.Split('>')[0]);
					if (tagAttributes.ContainsKey("alt") &&
						tagAttributes.ContainsKey("data-style"))
					{
						// The MathGlyph starts from the enclosing format and takes the current
						// paragraph.
						var glyph = new MathGlyph(currentGlyph);
						glyph.Paragraph = currentPara;

						int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[glyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
															   (Math.Abs(x.SizeInPoints - fonts[glyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
															   x.FontStyle == fonts[glyph.FontIndex].FontStyle);

						if (fontIndex == -1)
						{
							Fonts.Add(new WFont(fonts[glyph.FontIndex]));
							fontIndex = Fonts.Count - 1;
							fonts[glyph.FontIndex].Sync(Fonts[fontIndex]);
						}

						glyph.FontIndex = fontIndex;

						// data-style must contain color, background-color, font-family and
						// font-size. A missing key throws KeyNotFoundException, because these
						// reads are outside the try below.
						var styleData = ParseStyleValue(tagAttributes["data-style"]);

						// The math region uses System.Drawing FontStyle, not Features, so only
						// bold, italic, underline and strikeout carry over.
						FontStyle fontStyle = FontStyle.Regular;
						if (styleData.ContainsKey("font-weight") &&
							styleData["font-weight"].IndexOf("bold", StringComparison.OrdinalIgnoreCase) != -1)
						{
							fontStyle |= FontStyle.Bold;
						}
						if (styleData.ContainsKey("font-style") &&
							styleData["font-style"].IndexOf("italic", StringComparison.OrdinalIgnoreCase) != -1)
						{
							fontStyle |= FontStyle.Italic;
						}
						if (styleData.ContainsKey("text-decoration"))
						{
							if (styleData["text-decoration"].IndexOf("underline", StringComparison.OrdinalIgnoreCase) != -1)
							{
								fontStyle |= FontStyle.Underline;
							}
							if (styleData["text-decoration"].IndexOf("line-through", StringComparison.OrdinalIgnoreCase) != -1)
							{
								fontStyle |= FontStyle.Strikeout;
							}
						}

						var mathRegion = new MathRegion(this.SessionProfile);

						mathRegion.Optimization = OptimizationType.None;
						mathRegion.TextColor = ColorTranslator.FromHtml(styleData["color"].Trim(new[] { ' ' }));
						mathRegion.BackColor = ColorTranslator.FromHtml(styleData["background-color"].Trim(new[] { ' ' }));
						mathRegion.Font = new FontInfo(styleData["font-family"].Trim(new[] { '\'' }),
							Single.Parse(styleData["font-size"].Replace("pt", ""), NumberStyles.Float, CultureInfo.InvariantCulture),
							fontStyle);

						try
						{
							// Conversion and pre-painting run inside the try. Any exception leaves
							// a region showing a single invalid "#" term marked as the error term,
							// instead of failing the whole load.
							mathRegion.Terms = TermsConverter.ToTerms(HttpUtility.HtmlDecode(tagAttributes["alt"]));
							mathRegion.PrePainter();
						}
						catch
						{
							mathRegion.Terms = new[] { new Term("#", TermType.Invalid, 0) };
							mathRegion.ErrorTerm = 0;
							
							mathRegion.PrePainter();
						}

						glyph.MathRegion = mathRegion;

						// Images are not pushed on the tag stack, since they have no closing tag.
						// Text after the img tag is still read by the step below.
						glyphs.Add(glyph);
					}
					else
					{
						// An img lacking alt or data-style becomes an empty control glyph.
						glyphs.Add(new Glyph("", 0, defaultFore, defaultBackColor, defaultVAlignment, currentPara) { TextType = TextType.Control });
					}
				}
				else if (tag.StartsWith("child-region ", StringComparison.OrdinalIgnoreCase))
				{
					// Get the tag's attributes and extract the style if there are not empty
					var tagAttributes = ParseTagAttributes(tag.Length > 1 ? tag.Split('>')[0] : tag);
					// A child-region without data-id emits nothing.
					if (tagAttributes.ContainsKey("data-id"))
					{
						var glyph = new ChildRegionGlyph(tagAttributes["data-id"]);
						glyph.Paragraph = currentPara;

						// The glyph's FontIndex is read as a local index and replaced by the
						// matching area index.
						int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[glyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
					                                               (Math.Abs(x.SizeInPoints - fonts[glyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
					                                               x.FontStyle == fonts[glyph.FontIndex].FontStyle);

						if (fontIndex == -1)
						{
							Fonts.Add(new WFont(fonts[glyph.FontIndex]));
							fontIndex = Fonts.Count - 1;
							fonts[glyph.FontIndex].Sync(Fonts[fontIndex]);
						}

						glyph.FontIndex = fontIndex;
						glyphs.Add(glyph);
					}
				}
				else
				{
					// Unknown tags become a "#" control glyph with font 0 and default colours.
					Glyph glyph = new Glyph("#", 0, defaultFore, defaultBackColor, defaultVAlignment, currentPara) { TextType = TextType.Control };

					// A self-closing tag such as "br/>" is emitted directly. An open tag such as
					// "foo>" is pushed, so its content uses it as template until "/foo>" pops it.
					if (tag.IndexOf("/>", StringComparison.Ordinal) < 0)
					{
						tagStack.Push(glyph);
					}
					else
					{
						glyphs.Add(glyph);
					}
				}

				// Read all the text in the tag
				if (tag[tag.Length - 1] != '>')
				{
					// The template is re-read because the branch above may have pushed one. For
					// "strong>x" the text takes the bold template.
					currentGlyph = tagStack.Peek().Clone();
					// Only the text up to the next '>' inside the fragment is taken.
					string tagContent = tag.Split(new[] { '>' }, StringSplitOptions.None)[1];

					// A fragment whose whole text is exactly "&nbsp;" adds no glyphs.
					if (!tagContent.Equals("&nbsp;"))
					{
						tagContent = HttpUtility.HtmlDecode(tagContent);

						// Text glyphs also carry area font indexes, using the same lookup as the
						// newline glyphs.
						int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[currentGlyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
						                                               (Math.Abs(x.SizeInPoints - fonts[currentGlyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
						                                               x.FontStyle == fonts[currentGlyph.FontIndex].FontStyle);

						if (fontIndex == -1)
						{
							Fonts.Add(new WFont(fonts[currentGlyph.FontIndex]));
							fontIndex = Fonts.Count - 1;
							fonts[currentGlyph.FontIndex].Sync(Fonts[fontIndex]);
						}

						currentGlyph.FontIndex = fontIndex;

						// Extract glyphs from the text
						var newGlyphs = new List<Glyph>();
						// Splitting by text elements keeps a surrogate pair, or a letter with its
						// combining marks, together as one glyph.
						TextElementEnumerator myEnumerator = StringInfo.GetTextElementEnumerator(tagContent);
						while (myEnumerator.MoveNext())
						{
							newGlyphs.Add(new Glyph(myEnumerator.GetTextElement(), currentGlyph));
						}

						glyphs.AddRange(newGlyphs);
					}
				}
			}

			// When nothing was emitted, the terminator takes the current stack top, normally the
			// base template. Its font is remapped like any other.
			if (glyphs.Count == 0)
			{
				// Create dummy text
				currentGlyph = tagStack.Peek().Clone();

				int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[currentGlyph.FontIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
				                                               (Math.Abs(x.SizeInPoints - fonts[currentGlyph.FontIndex].SizeInPoints) < Single.Epsilon) &&
				                                               x.FontStyle == fonts[currentGlyph.FontIndex].FontStyle);

				if (fontIndex == -1)
				{
					Fonts.Add(new WFont(fonts[currentGlyph.FontIndex]));
					fontIndex = Fonts.Count - 1;
				}

				currentGlyph.FontIndex = fontIndex;
			}
			else
			{
				// The last emitted glyph is replaced by the terminator in the same format. For
				// "<body><p>ab</p></body>", the fragments are "body>", "p>ab", "/p>" and "/body>".
				// The loop emits a, b and "\n", and the "\n" becomes the terminator: a, b,
				// terminator.
				currentGlyph = glyphs[glyphs.Count - 1];
				glyphs.RemoveAt(glyphs.Count - 1);
			}

			// The terminator is always last, so callers can rely on at least one glyph.
			glyphs.Add(new TerminatorGlyph(currentGlyph));

			return glyphs;

			// The index in the area's Fonts of a font of the local list, the same remapping as
			// above for the glyphs emitted on their own.
			int AreaFontIndex(int localIndex)
			{
				// Same matching rule as above: case-insensitive family, equal size, equal style.
				int fontIndex = Fonts.FindIndex(x => x.FamilyName.Equals(fonts[localIndex].FamilyName, StringComparison.OrdinalIgnoreCase) &&
				                                               (Math.Abs(x.SizeInPoints - fonts[localIndex].SizeInPoints) < Single.Epsilon) &&
				                                               x.FontStyle == fonts[localIndex].FontStyle);
				if (fontIndex == -1)
				{
					Fonts.Add(new WFont(fonts[localIndex]));
					fontIndex = Fonts.Count - 1;
					// Sync is called on the local entry with the area font only when a new area
					// font was created.
					fonts[localIndex].Sync(Fonts[fontIndex]);
				}
				return fontIndex;
			}
		}
		#endregion
	}
}
