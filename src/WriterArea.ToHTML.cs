/*
 * Serializes a glyph range as an HTML fragment wrapped in a span that carries the main style's
 * CSS. Each paragraph becomes a div, or an li inside ul/ol elements, with inline CSS only for what
 * differs from the main style. Inside a paragraph, each glyph's formatting is diffed against the
 * previous glyph's, and inline tags are closed and opened through one shared tag stack. The stack,
 * the open list depth and the previous glyph carry state from one paragraph to the next. This lets
 * list elements stay open across paragraphs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using SMath.Controls;
using SMath.Manager;
using NHunspell;

using WriterManager.Lists;
using WriterManager.Glyphs;
using WriterManager.Fonts;

namespace WriterManager
{
  partial class WriterArea
  {
    private string ToHTML(int start, int end, bool externalUse = true)
    {
      WriterEnvironment.LogInfo("> ToHTML");

      // An empty or reversed range yields an empty string, without even the wrapper span.
      if (start >= end) return string.Empty;

      // Each entry holds the full opening-tag text, name plus attributes. Closing tags take the
      // name before the first space, and end-tag matching compares the full text, so two spans
      // with different styles stay distinct.
      Stack<string> tags = new Stack<string>();

      System.Text.StringBuilder sb = new System.Text.StringBuilder();

      // Paragraph and font attributes are written only where they differ from this style.
      Style defStyle = GetMainStyle();

      // Acts as the previous glyph at the start of every paragraph. The first glyph's formatting
      // is diffed against it, and its link and sub/superscript state decide which tags are emitted
      // at all.
      Glyph neutralGlyph = new Glyph(String.Empty, 0, 0, 1, this.Alignments, this.Paragraphs[GetParagraphIndex(start)]);
      sb.AppendFormat("<span style=\"{0}\">", defStyle.ToCSS(null));

      string divTag = "div";
      // A clone, so that later reassignment of lastGlyph never touches the neutral baseline.
      Glyph lastGlyph = neutralGlyph.Clone();
      // imgCounter numbers temporary images across the whole call. openListLevel is the depth of
      // ul/ol elements currently open, and it persists across paragraphs.
      int imgCounter = 0, openListLevel = 0;
      // The decorations of font 0. When non-empty, runs that leave them must reset them
      // explicitly, because the text-decoration of an outer element still shows through nested
      // spans.
      Features defaultFontStyle = Fonts[0].FontStyle & Features.TextDecorations;
      int firstParagraph = GetParagraphIndex(start);

      // Visits every paragraph that contains a glyph from start through end, including the
      // paragraph of end.
      for (int indexParagraph = firstParagraph, endParagraph = GetParagraphIndex(end); indexParagraph <= endParagraph; indexParagraph++)
      {
        // The following two lines cause paragraph breaks to be output as breaks in source, not just in rendering:
        if (this.SerializationContext.Multiline)
        {
          sb.AppendLine();
          // Each paragraph line is indented by the offset plus one step per open element.
          sb.Append(' ', this.SerializationContext.IndentOffset + this.SerializationContext.IndentSpaces * (tags.Count + 1));
        }

        // Clamps the paragraph to the range. For example, a paragraph spanning glyphs 10 to 25
        // with start 12 and end 40 gives subStart 12 and subEnd 25.
        int subStart = start > this.Paragraphs[indexParagraph].FirstGlyph ? start : this.Paragraphs[indexParagraph].FirstGlyph;
        int subEnd = end < this.Paragraphs[indexParagraph].LastGlyph ? end : this.Paragraphs[indexParagraph].LastGlyph;

        LineMetrics line = this.Paragraphs[indexParagraph];
        Glyph firstGlyph = this.Glyphs[line.FirstGlyph];

        // A paragraph holding only its end glyph has no runs to carry font attributes, so those
        // attributes are written on the paragraph element instead.
        bool onlyTerminator = line.FirstGlyph == line.LastGlyph && !firstGlyph.IsLineOwner; // съедается символ конца абзаца

        // Для пустого текста - нет владельца, нет списков, пустой текст
        // Для списков - свой владелец, свой стиль - меняем позже

        // атрибуты
        var paragraphStyle = new System.Text.StringBuilder();

        // Paragraph attributes are skipped when the first glyph owns the line. The glyph loop
        // writes no content for such a paragraph.
        if (!firstGlyph.IsLineOwner)
        {
          // The CSS keyword is the enum name lower-cased with any "Alignment" removed.
          if (line.Alignment != defStyle.HorizontalAlignment)
            paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "text-align: {0}; ", line.Alignment.ToString().Replace("Alignment", "").ToLowerInvariant());
          // List paragraphs skip margin and text-indent; their list style's CSS is appended below
          // instead.
          if (line.ListAttributes == null)
          {
            if (line.Indent != defStyle.Indent)
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "margin-left: {0}pt; ", line.Indent);
            if (line.TextIndent != defStyle.TextIndent)
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "text-indent: {0}pt; ", line.TextIndent);
          }
          // A separator is written only when it has both a style and a positive thickness.
          if (line.SeparatorStyle != BorderStyles.None && line.SeparatorThickness > 0)
            paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "border-bottom: {0}px {1}; ", line.SeparatorThickness, line.SeparatorStyle.ToString().ToLowerInvariant());

          if (onlyTerminator)
          {
            // атрибуты базового шрифта
            WFont font = this.Fonts[firstGlyph.FontIndex];

            if (!font.FamilyName.Equals(defStyle.FontFamily))
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "font-family: '{0}'; ", System.Web.HttpUtility.HtmlAttributeEncode(font.FamilyName));

            if (font.SizeInPoints != defStyle.FontSize)
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "font-size: {0}pt; ", font.SizeInPoints);

            if ((font.FontStyle & Features.Bold) != (defStyle.FontStyle & Features.Bold))
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "font-weight: {0}; ", (font.Bold ? "bold" : "normal"));

            if ((font.FontStyle & Features.Italic) != (defStyle.FontStyle & Features.Italic))
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "font-style: {0}; ", (font.Italic ? "italic" : "normal"));

            // The text-decoration value lists every line at once, so the whole value is rewritten.
            // "none" is written when the font has no decoration but the default style does.
            if ((font.FontStyle & Features.Underline) != (defStyle.FontStyle & Features.Underline) ||
                (font.FontStyle & Features.Strikethrough) != (defStyle.FontStyle & Features.Strikethrough) ||
                (font.FontStyle & Features.Overline) != (defStyle.FontStyle & Features.Overline))
            {
              var sbDecor = new System.Text.StringBuilder(32);
              if (font.Underline) sbDecor.Append(" underline");
              if (font.Strikethrough) sbDecor.Append(" line-through");
              if (font.Overline) sbDecor.Append(" overline");
              if (sbDecor.Length == 0) sbDecor.Append(" none");
              paragraphStyle.AppendFormat("text-decoration:{0}; ", sbDecor);
            }

            // Colour index 0 is treated as the default foreground and index 1 as the default
            // background, so neither is written.
            if (firstGlyph.ForeColorIndex != 0)
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "color: {0}; ", ColorTranslator.ToHtml(this.Colors[firstGlyph.ForeColorIndex]));

            if (firstGlyph.BackColorIndex != 1)
              paragraphStyle.AppendFormat(CultureInfo.InvariantCulture, "background-color: {0}; ", ColorTranslator.ToHtml(this.Colors[firstGlyph.BackColorIndex]));

            // The vertical position is written only when it differs from the default style's.
            if (firstGlyph.Subscript != (defStyle.VerticalAlignment == Features.Subscript) ||
                firstGlyph.Superscript != (defStyle.VerticalAlignment == Features.Superscript))
            {
              if (firstGlyph.Subscript)
                paragraphStyle.Append("vertical-align: sub; ");
              else if (firstGlyph.Superscript)
                paragraphStyle.Append("vertical-align: super; ");
              else
                paragraphStyle.Append("vertical-align: baseline; ");
            }
          }
        }

        // списки
        if (line.ListAttributes != null)
        {
          // New list elements are opened only when a list starts or gets deeper. A sibling at the
          // same level reuses the ul or ol left open by the previous paragraph, unless it began a
          // list of its own and that one was closed.
          if (openListLevel < line.ListAttributes.Level)
          {
            // Opens one ul/ol per missing level. Each level past the first one opened here is
            // first wrapped in an li, so a nested list sits inside an item. For example,
            // openListLevel 0 and Level 2 emit ul, li, ul, pushing three tags.
            for (int indexLists = openListLevel; indexLists < this.Paragraphs[indexParagraph].ListAttributes.Level; indexLists++)
            {
              if (indexLists > openListLevel)
              {
                sb.Append("<li>");
                tags.Push("li");
              }

              // Every level opened here takes its element type from the current paragraph's style.
              string listType = line.ListAttributes.Style is OrderedListStyle ? "ol" : "ul";

              ListNode pathNode = line.ListAttributes;
              // Walks up the parents to reach the node of this paragraph's branch at depth
              // indexLists + 1; its parent's children form the list at depth indexLists.
              for (int j = this.Paragraphs[indexParagraph].ListAttributes.Level; j > indexLists + 1; j--)
                pathNode = pathNode.Parent;
              ListNode listParent = pathNode.Parent;

              int boundChildIndex = -1;
              // The list's style is taken from the first child from that node on that is bound to
              // a paragraph. If there is none, a bare tag is written.
              for (int i = listParent.Children.IndexOf(pathNode); i < listParent.Children.Count; i++)
              {
                // A ParagraphIndex above -1 marks a node that is bound to a paragraph.
                if (listParent.Children[i].ParagraphIndex > -1)
                {
                  boundChildIndex = i;
                  break;
                }
              }
              if (boundChildIndex > -1)
              {
                // The list element gets the bound child's context CSS. The marker style, computed
                // relative to the default style, goes into a data attribute.
                string listStyle = listParent.Children[boundChildIndex].Style.Context.ToCSS(externalUse);
                string listMarkerStyle = listParent.Children[boundChildIndex].Style.Context.MarkerFontStyle.ToCSS(defStyle);
                sb.Append("<" + listType);
                if (!string.IsNullOrEmpty(listStyle))
                  sb.AppendFormat(" style=\"{0}\"", listStyle);
                if (!string.IsNullOrEmpty(listMarkerStyle))
                  sb.AppendFormat(" data-marker-style=\"{0}\"", listMarkerStyle);
                sb.Append(">");
              }
              else
                sb.Append("<" + listType + ">");
              // Pushed bare, so the closing loop can recognise it by name.
              tags.Push(listType);
            }

            // The tracked depth now matches this paragraph's level.
            openListLevel = this.Paragraphs[indexParagraph].ListAttributes.Level;
          }
          // The item's own list-style CSS joins the paragraph attributes gathered above.
          paragraphStyle.Append(line.ListAttributes.Style.ToCSS(false));
          // Computed relative to the list context's marker style, so only the differences are
          // written.
          string markerStyle = line.ListAttributes.Style.MarkerFontStyle.ToCSS(line.ListAttributes.Style.Context.MarkerFontStyle);
          sb.Append("<li");

          OrderedListStyle os = line.ListAttributes.Style as OrderedListStyle;
          // A list that restarts numbering writes its start index as the item's value.
          if (os != null && os.RestartIndexing)
            sb.AppendFormat(" value=\"{0}\"", os.StartIndex);

          if (paragraphStyle.Length > 0)
            sb.AppendFormat(" style=\"{0}\"", paragraphStyle.ToString().Trim(' ', ';'));
          if (markerStyle.Length > 0)
            sb.AppendFormat(" data-marker-style=\"{0}\"", markerStyle);
          sb.Append(">");
          tags.Push("li");
        }
        else
        {
          if (paragraphStyle.Length > 0)
            sb.AppendFormat("<{0} style=\"{1}\">", divTag, paragraphStyle.ToString().Trim(' ', ';'));
          else sb.AppendFormat("<" + divTag + ">");
          tags.Push(divTag);
        }
        // если нет символов - не стали обрабатывать

        // внешние стили и ссылки
        if (!firstGlyph.IsLineOwner && neutralGlyph.LinkIndex != -1 && !onlyTerminator)
        {
          string linkTag = String.Format("a href=\"{0}\"", System.Web.HttpUtility.HtmlAttributeEncode(Hyperlinks[neutralGlyph.LinkIndex]));
          sb.AppendFormat("<{0}>", linkTag);
          tags.Push(linkTag);
        }

        // The glyph at subEnd, the paragraph's last, is not written here.
        for (int indexGlyph = subStart; indexGlyph < subEnd; indexGlyph++)
        {
          // Tests the paragraph's first glyph on the first pass. When that glyph owns the line, no
          // content is written, and subEnd = subStart routes the paragraph to the table or
          // blank-paragraph output below.
          if (this.Glyphs[subStart].IsLineOwner)
          {
            subEnd = subStart;
            break;
          }
          Glyph glyph = this.Glyphs[indexGlyph];

          // анализируем символьную нагрузку
          var endTags = new List<string>();
          // Both lists hold full opening-tag texts, so entries compare equal to the stack entries
          // they must close.
          var beginTags = new List<string>();

          // ссылки
          if (glyph.LinkIndex != lastGlyph.LinkIndex)
          {
            if (lastGlyph.LinkIndex != -1)
            {
              string endLinkTag = String.Format("a href=\"{0}\"", System.Web.HttpUtility.HtmlAttributeEncode(Hyperlinks[lastGlyph.LinkIndex]));
              endTags.Add(endLinkTag);
            }
            if (glyph.LinkIndex != -1)
            {
              string beginLinkTag = String.Format("a href=\"{0}\"", System.Web.HttpUtility.HtmlAttributeEncode(Hyperlinks[glyph.LinkIndex]));
              beginTags.Add(beginLinkTag);
            }
          }

          // надстрочные символы
          if (glyph.Subscript != lastGlyph.Subscript && !neutralGlyph.Subscript)
          {
            if (lastGlyph.Subscript)
              endTags.Add("sub");
            else
              beginTags.Add("sub");
          }
          if (glyph.Superscript != lastGlyph.Superscript && !neutralGlyph.Superscript)
          {
            if (lastGlyph.Superscript)
              endTags.Add("sup");
            else
              beginTags.Add("sup");
          }

          // закрывающий тэг для sub/sup
          if (neutralGlyph.Subscript || neutralGlyph.Superscript)
          {
            bool lastOnBaseline = !lastGlyph.Subscript && !lastGlyph.Superscript;
            bool glyphOnBaseline = !glyph.Subscript && !glyph.Superscript;

            if (lastOnBaseline != glyphOnBaseline)
            {
              if (glyphOnBaseline)
                beginTags.Add("span style=\"vertical-align: baseline\"");
              else endTags.Add("span style=\"vertical-align: baseline\"");
            }
          }

          // разные стили, если символы разные
          if (glyph.FontIndex != lastGlyph.FontIndex)
          {
            WFont f1 = Fonts[glyph.FontIndex];
            WFont f2 = Fonts[lastGlyph.FontIndex];

            // семейства шрифтов
            if (!f1.FamilyName.Equals(f2.FamilyName))
            {
              if (!f2.FamilyName.Equals(Fonts[0].FamilyName))
              {
                string endFontTag = String.Format("span style=\"font-family: '{0}'\"", System.Web.HttpUtility.HtmlAttributeEncode(f2.FamilyName));
                endTags.Add(endFontTag);
              }

              if (!f1.FamilyName.Equals(Fonts[0].FamilyName))
              {
                string beginFontTag = String.Format("span style=\"font-family: '{0}'\"", System.Web.HttpUtility.HtmlAttributeEncode(f1.FamilyName));
                beginTags.Add(beginFontTag);
              }
            }

            // размер шрифта
            if (f1.SizeInPoints != f2.SizeInPoints)
            {
              if (f2.SizeInPoints != Fonts[0].SizeInPoints)
              {
                string endSizeTag = String.Format(CultureInfo.InvariantCulture, "span style=\"font-size: {0}pt\"", f2.SizeInPoints);
                endTags.Add(endSizeTag);
              }

              if (f1.SizeInPoints != Fonts[0].SizeInPoints)
              {
                string beginSizeTag = String.Format(CultureInfo.InvariantCulture, "span style=\"font-size: {0}pt\"", f1.SizeInPoints);
                beginTags.Add(beginSizeTag);
              }
            }

            // основные стили
            if (f1.Bold != f2.Bold) // MainBold
            {
              string boldTag;
              // When font 0 is bold, non-bold runs get a font-weight: normal span; otherwise bold
              // runs get strong. Italic below works the same way.
              if (this.Fonts[0].Bold)
              {
                boldTag = "span style=\"font-weight: normal\"";
                if (f1.Bold)
                  endTags.Add(boldTag);
                else beginTags.Add(boldTag);
              }
              else
              {
                boldTag = "strong";
                if (f2.Bold)
                  endTags.Add(boldTag);
                else beginTags.Add(boldTag);
              }
            }
            if (f1.Italic != f2.Italic) // MainItalic
            {
              string italicTag;
              if (this.Fonts[0].Italic)
              {
                italicTag = "span style=\"font-style: normal\"";
                if (f1.Italic)
                  endTags.Add(italicTag);
                else beginTags.Add(italicTag);
              }
              else
              {
                italicTag = "em";
                if (f2.Italic)
                  endTags.Add(italicTag);
                else beginTags.Add(italicTag);
              }
            }

            Features fontDecorations1 = f1.FontStyle & Features.TextDecorations;
            Features fontDecorations2 = f2.FontStyle & Features.TextDecorations;

            // With a decorated default, a run leaving the default opens a text-decoration: none
            // span and re-adds the decorations it keeps, then adds its new ones. Returning to the
            // default closes all of these. For example, with an underline default, a run with
            // underline and strikethrough opens none, underline and line-through.
            if (fontDecorations1 != fontDecorations2)
            {
              // сброс декораций шрифтов
              if (defaultFontStyle != Features.None && fontDecorations2 == defaultFontStyle)
              {
                beginTags.Add("span style=\"text-decoration: none\"");
                if (f1.Underline && f2.Underline) beginTags.Add("span style=\"text-decoration: underline\"");
                if (f1.Strikethrough && f2.Strikethrough) beginTags.Add("span style=\"text-decoration: line-through\"");
                if (f1.Overline && f2.Overline) beginTags.Add("span style=\"text-decoration: overline\"");
              }

              if (defaultFontStyle == Features.None || fontDecorations1 != defaultFontStyle)
              {
                if (f1.Underline != f2.Underline)
                {
                  if (f1.Underline)
                    beginTags.Add("span style=\"text-decoration: underline\"");
                  else if (defaultFontStyle == Features.None || fontDecorations2 != defaultFontStyle)
                    endTags.Add("span style=\"text-decoration: underline\"");
                }

                if (f1.Strikethrough != f2.Strikethrough)
                {
                  if (f1.Strikethrough)
                    beginTags.Add("span style=\"text-decoration: line-through\"");
                  else if (defaultFontStyle == Features.None || fontDecorations2 != defaultFontStyle)
                    endTags.Add("span style=\"text-decoration: line-through\"");
                }

                if (f1.Overline != f2.Overline)
                {
                  if (f1.Overline)
                    beginTags.Add("span style=\"text-decoration: overline\"");
                  else if (defaultFontStyle == Features.None || fontDecorations2 != defaultFontStyle)
                    endTags.Add("span style=\"text-decoration: overline\"");
                }
              }

              // Returning to the default closes the previous run's decoration spans and then its
              // none span.
              if (defaultFontStyle != Features.None && fontDecorations1 == defaultFontStyle)
              {
                if (f2.Underline)
                  endTags.Add("span style=\"text-decoration: underline\"");
                if (f2.Strikethrough)
                  endTags.Add("span style=\"text-decoration: line-through\"");
                if (f2.Overline)
                  endTags.Add("span style=\"text-decoration: overline\"");
                endTags.Add("span style=\"text-decoration: none\"");
              }
            }
          }

          // Fore and back colours switch spans like fonts do, with indices 0 and 1 as the
          // unwritten defaults.
          if (glyph.ForeColorIndex != lastGlyph.ForeColorIndex)
          {
            if (lastGlyph.ForeColorIndex != 0)
            {
              string endColorTag = String.Format("span style=\"color: {0}\"", ColorTranslator.ToHtml(this.Colors[lastGlyph.ForeColorIndex]));
              endTags.Add(endColorTag);
            }
            if (glyph.ForeColorIndex != 0)
            {
              string beginColorTag = String.Format("span style=\"color: {0}\"", ColorTranslator.ToHtml(this.Colors[glyph.ForeColorIndex]));
              beginTags.Add(beginColorTag);
            }
          }

          if (glyph.BackColorIndex != lastGlyph.BackColorIndex)
          {
            if (lastGlyph.BackColorIndex != 1)
            {
              string endColorTag = String.Format("span style=\"background-color: {0}\"", ColorTranslator.ToHtml(this.Colors[lastGlyph.BackColorIndex]));
              endTags.Add(endColorTag);
            }
            if (glyph.BackColorIndex != 1)
            {
              string beginColorTag = String.Format("span style=\"background-color: {0}\"", ColorTranslator.ToHtml(this.Colors[glyph.BackColorIndex]));
              beginTags.Add(beginColorTag);
            }
          }

          // закрываем завершённые тэги
          if (endTags.Count > 0)
          {
            // Pops until every requested end tag has been closed. Popped tags that were not
            // requested are queued for reopening, so nesting stays well-formed. For example, stack
            // div, strong, em with endTags strong emits </em></strong>, then <em> again.
            while (endTags.Count > 0)
            {
              string lastTag = tags.Pop();
              sb.AppendFormat("</{0}>", lastTag.Split(' ')[0]);
              int i = endTags.IndexOf(lastTag);
              if (i > -1)
                endTags.RemoveAt(i);
              else beginTags.Add(lastTag);
            }
          }

          // открываем новые тэги
          if (beginTags.Count > 0)
          {
            // Opens in list order and pushes each tag, so a later close finds it on the stack.
            foreach (string beginTag in beginTags)
            {
              sb.AppendFormat("<{0}>", beginTag);
              tags.Push(beginTag);
            }
          }

          if (glyph is MathGlyph)
          {
            var mathRegion = ((MathGlyph)glyph).MathRegion;

            var mathStyle = new System.Text.StringBuilder();
            // The math region's own font, not the glyph font, decides the image's style attribute.
            if (((FontStyle)mathRegion.Font.Style & FontStyle.Italic) == FontStyle.Italic)
              mathStyle.Append(" font-style: italic;");
            if (((FontStyle)mathRegion.Font.Style & FontStyle.Bold) == FontStyle.Bold)
              mathStyle.Append(" font-weight: bold;");
            if (((FontStyle)mathRegion.Font.Style & FontStyle.Underline) == FontStyle.Underline ||
                ((FontStyle)mathRegion.Font.Style & FontStyle.Strikeout) == FontStyle.Strikeout)
            {
              mathStyle.Append(" text-decoration:");
              if (((FontStyle)mathRegion.Font.Style & FontStyle.Underline) == FontStyle.Underline)
                mathStyle.Append(" underline");
              if (((FontStyle)mathRegion.Font.Style & FontStyle.Strikeout) == FontStyle.Strikeout)
                mathStyle.Append(" line-through");
              mathStyle.Append(";");
            }

            string commonMathStyle = String.Format(CultureInfo.InvariantCulture,
              "font-family: '{0}'; font-size: {1}pt;{2} color: {3}; background-color: {4}",
              System.Web.HttpUtility.HtmlAttributeEncode(mathRegion.Font.FontFamily.Name), mathRegion.Font.Size, 
              mathStyle.ToString(), ColorTranslator.ToHtml(mathRegion.TextColor), ColorTranslator.ToHtml(mathRegion.BackColor));

            // The region's terms are converted to standard form and rendered as text for the alt
            // attribute.
            string sMathAlt = TermsConverter.ToString(TermsConverter.ToStandard(this.SessionProfile, mathRegion.Terms));

            // External output embeds a real image. Otherwise only an img with src "#" plus the alt
            // text and style is written.
            if (externalUse)
            {
              // The bitmap is disposed once its bytes are written out.
              using (Bitmap bigMathBm = mathRegion.DrawToBitmap().Unwrap<Bitmap>())
              {
                if (WriterEnvironment.ClipboardImages == ImageSharingMode.TemporaryFile)
                { // Сохраняем временный рисунок на диск и даём ссылку файл:///
                  // The counter names the temporary image; the first becomes "001" through the D3
                  // format. Backslashes in the returned path are turned into forward slashes for
                  // the file URL.
                  imgCounter++;
                  sb.AppendFormat(CultureInfo.InvariantCulture,
                    "<img src=\"file:///{0}\" width=\"{1}px\" height=\"{2}px\" alt=\"{3}\" data-style=\"{4}\" />",
                    WriterEnvironment.ImageToTemp(bigMathBm, imgCounter.ToString("D3")).Replace('\\', '/'), bigMathBm.Width, bigMathBm.Height,
                    System.Web.HttpUtility.HtmlEncode(sMathAlt), commonMathStyle);
                }
                else
                { // Внедряем картинку напрямую в исходный код, кодируя её алгоритмом Base64
                  sb.AppendFormat(CultureInfo.InvariantCulture,
                    "<img src=\"data:image/png;base64,{0}\" width=\"{1}px\" height=\"{2}px\" alt=\"{3}\" data-style=\"{4}\" />",
                    WriterEnvironment.ImageToBase64(bigMathBm, ImageFormat.Png), bigMathBm.Width, bigMathBm.Height, System.Web.HttpUtility.HtmlEncode(sMathAlt), commonMathStyle);
                }
              }
            }
            else
            {
              sb.AppendFormat(CultureInfo.InvariantCulture, "<img src=\"#\" alt=\"{0}\" data-style=\"{1}\" />",
                System.Web.HttpUtility.HtmlEncode(sMathAlt), commonMathStyle);
            }
          }
          else if (glyph is ChildRegionGlyph)
          {
            var childGlyph = (ChildRegionGlyph)glyph;
            // A child region is written as an element carrying only its ID.
            sb.AppendFormat(CultureInfo.InvariantCulture, "<child-region data-id=\"{0}\" />", childGlyph.ChildID);
          }
          else if (glyph is FieldGlyph)
          {
            string attrs = "";
            attrs += String.Format(CultureInfo.InvariantCulture, " data-format=\"{0}\"",
              System.Web.HttpUtility.HtmlEncode(((FieldGlyph)glyph).FieldItem.Format));
            // data-update is written only when automatic updating is off.
            if (!((FieldGlyph)glyph).FieldItem.AutoUpdate)
              attrs += String.Format(CultureInfo.InvariantCulture, " data-update=\"{0}\"",
                ((FieldGlyph)glyph).FieldItem.AutoUpdate);
            sb.AppendFormat(CultureInfo.InvariantCulture, "<span class=\"object-field\" data-category=\"{1}\" data-type=\"{2}\"{3}>{0}</span>",
              System.Web.HttpUtility.HtmlEncode(glyph.Text),
              System.Web.HttpUtility.HtmlEncode(((FieldGlyph)glyph).FieldItem.Category),
              System.Web.HttpUtility.HtmlEncode(((FieldGlyph)glyph).FieldItem.Type),
              attrs);
          }
          else
          {
            // протаскиваем через текст
            if (glyph.TextType == TextType.Control)
              sb.Append(glyph.Text);
            else sb.Append(System.Web.HttpUtility.HtmlEncode(glyph.Text));
          }
          lastGlyph = glyph;
        }

        // A paragraph ending in a table glyph gets a horizontal rule. A paragraph with no written
        // glyphs gets &nbsp;, so its element has content.
        if (this.Glyphs[subEnd] is TableGlyph)
          sb.Append("<hr />");
        // обработка если из списка здесь только концевой терминатоp
        else if (subStart == subEnd)
          sb.Append("&nbsp;");

        // закрываем оставшиеся тэги
        while (tags.Count > 0)
        {
          // The tag name is the text before the first space.
          string firstTag = tags.Peek().Split(' ')[0];
          if (openListLevel > 0 && firstTag.Equals("li", StringComparison.InvariantCultureIgnoreCase))
          { // нужная проверка, когда последний тэг конец абзаца и он часть списка
            // The li stays open when the next paragraph in the range is a deeper list item, so the
            // nested list opens inside it.
            if (indexParagraph < endParagraph && this.Paragraphs[indexParagraph + 1].ListAttributes != null && this.Paragraphs[indexParagraph + 1].ListAttributes.Level > openListLevel)
              break;
          }
          if (openListLevel > 0 && (firstTag.Equals("ul", StringComparison.InvariantCultureIgnoreCase) || firstTag.Equals("ol", StringComparison.InvariantCultureIgnoreCase)))
          {
            // The ul or ol stays open for a following sibling at the same level in the same list.
            // Otherwise one list level is closed and the tracked depth goes down by one.
            if (indexParagraph < endParagraph && this.Paragraphs[indexParagraph + 1].ListAttributes != null && this.Paragraphs[indexParagraph + 1].ListAttributes.Level == openListLevel &&
                !StartsNewList(this.Paragraphs[indexParagraph + 1].ListAttributes))
              break;
            else openListLevel--;
          }

          // Any other tag, or a list element that is not kept, is closed here.
          sb.AppendFormat("</{0}>", firstTag);
          tags.Pop();
        }

        // prepare for next paragraph
        lastGlyph = neutralGlyph.Clone();
      }

      // In multiline mode the closing span goes on its own line at the base offset.
      if (this.SerializationContext.Multiline)
      {
        sb.AppendLine();
        sb.Append(' ', this.SerializationContext.IndentOffset);
      }
      sb.AppendFormat("</span>");

      return sb.ToString();
    }
  }
}
