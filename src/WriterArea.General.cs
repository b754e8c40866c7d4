/*
 * Converts the area's glyph list into plain strings and export formats, and builds glyph lists
 * from raw text. The whole-document overloads pass Glyphs.Count - 1 as the end index. The range
 * loops stop before that index, so the last glyph is not written. StringToGlyphs closes every list
 * it builds with a terminator glyph.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using SMath.Controls;
using NHunspell;

using WriterManager.Lists;
using WriterManager.Glyphs;
using WriterManager.Fonts;

namespace WriterManager
{
  public partial class WriterArea
  {
    #region Generic methods

    public string ToHTML(bool externalUse = true)
    {
      WriterEnvironment.LogInfo("> ToHTML(0)");
      return this.ToHTML(0, this.Glyphs.Count - 1, externalUse);
    }

    public string ToXMCD(string styleName = "Normal")
    {
      WriterEnvironment.LogInfo("> ToXMCD(0)");
      return this.ToXMCD(0, this.Glyphs.Count - 1, styleName);
    }
    
    public string GlyphsToString()
    { return GlyphsToString(0, this.Glyphs.Count - 1); }

    /// <summary>
    /// Преобразует все глифы в текст без применения RichText.
    /// </summary>
    /// <param name="start">Индекс первого нужного глифа.</param>
    /// <param name="end">Индекс последнего нужного глифа.</param>
    /// <returns>Отображаемый на экран текст без применения RichText.</returns>
    public string GlyphsToString(int start, int end)
    {
      var result = new System.Text.StringBuilder();

      for (int i = start; i < end; i++)
      {
        // Objects and control glyphs become a single placeholder character. Other glyphs
        // contribute only the first char of their text, so a text element made of several chars is
        // cut to one.
        if (this.Glyphs[i].IsObject || this.Glyphs[i].TextType == TextType.Control)
          result.Append("￼"); // Этот символ заменяется в PrintView на фрагмент формулы или таблицы.
        else result.Append(this.Glyphs[i].Text[0]);
      }

      return result.ToString();
    }
    
    internal string ToString(int start, int end)
    {
      // An empty or reversed range gives an empty string.
      if (start >= end) return String.Empty;

      var result = new System.Text.StringBuilder();

      for (int i = start; i < end; i++)
      {
        // Paragraph prefixes are written at each paragraph's first glyph. A list paragraph gets
        // four spaces per list level plus the marker text. Otherwise it gets four spaces per whole
        // tab stop of indent; for example, an indent of 2.4 tab widths rounds to 2 and gives 8
        // spaces.
        var metrics = this.Paragraphs[GetParagraphIndex(i)];
        if (i == metrics.FirstGlyph)
        {
          if (metrics.ListAttributes != null)
          {
            result.Append(' ', 4 * metrics.ListAttributes.Level);
            result.Append(metrics.ListAttributes.ToString() + " ");
          }
          else if (metrics.Indent > 0f)
            result.Append(' ', 4 * (int)Math.Round(metrics.Indent / tabWidth, 0));
        }

        if (this.Glyphs[i].TextType == TextType.NewLine)
          result.AppendLine();
        else if (this.Glyphs[i] is MathGlyph || this.Glyphs[i] is TableGlyph)
          result.Append(this.Glyphs[i].ToString());
        else result.Append(this.Glyphs[i].Text);
      }

      return result.ToString();
    }

    internal void SettingsSave()
    {
      // Style slot 0 is overwritten with the current style before the XML write, so the saved
      // settings hold it. SettingsRead applies that same slot as the main style.
      WriterEnvironment.ParagraphStyles[0] = this.GetCurrentStyle();
      WriterEnvironment.ToXml();
    }

    internal void SettingsRead()
    {
      this.SetMainStyle(WriterEnvironment.ParagraphStyles[0]);
    }
    #endregion
    #region Internals
    private List<Glyph> StringToGlyphs(string text)
    {
      List<Glyph> collection = new List<Glyph>();

      // Splitting by text elements keeps surrogate pairs and combining sequences in one glyph
      // each. Every glyph copies the caret's template formatting, and an empty string yields just
      // the terminator.
      System.Globalization.TextElementEnumerator charEnum = System.Globalization.StringInfo.GetTextElementEnumerator(text);
      while (charEnum.MoveNext())
      {
        collection.Add(new Glyph(charEnum.GetTextElement(), this.Caret.Template));
      }

      collection.Add(new TerminatorGlyph(this.Caret.Template));

      return collection;
    }
    #endregion
  }
}
