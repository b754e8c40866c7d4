using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SMath.Manager;

namespace WriterManager
{
	/// <summary>
	/// Representa as métricas de uma fonte
	/// </summary>
	public class FontMetrics : IDisposable
	{
		// Fonte usada nas métricas
		public Font Font { get; private set; }

        //Altura dos caracteres
        public int LineSpacing { get; private set; }

        //Acenso da fonte
        public int Ascent { get; private set; }

        // Descenso da fonte
        public int Descent { get; private set; }

        // Altura da célula da fonte
        public int CellHeight { get; private set; }

        // Altura da letra maiúscula
        public int CapHeight { get; private set; }

        // Distância entre a linha de base e o sublinhado
        public int UnderlineLocation { get; private set; }

        // Grossura do sublinhado
        public int UnderlineThickness { get; private set; }

        // Distância entre a linha de base e o o risco no meio
        public int StrikeoutLocation { get; private set; }

        // Grossura do risco no meio
        public int StrikeoutThickness { get; private set; }
		
		// Fator de correção de largura para ajuste de fontes ao estilo do SMath
		public int WidthCorrection { get; private set; }

        // Sobrelinha, que a fonte GDI+ não tem
        public bool Overline { get; private set; }

        // Distância entre o topo do texto e a sobrelinha
        public int OverlineLocation { get; private set; }

        // Grossura da sobrelinha
        public int OverlineThickness { get; private set; }

        // O nome pedido, mesmo quando o sistema desenha com uma fonte substituta
        public string FamilyName { get { return Font.OriginalFontName ?? Font.FontFamily.Name; } }
        public float SizeInPoints { get { return Font.SizeInPoints; } }
        public bool Bold { get { return Font.Bold; } }
        public bool Italic { get { return Font.Italic; } }
        public bool Underline { get { return Font.Underline; } }
        public bool Strikeout { get { return Font.Strikeout; } }
        public Font DrawingFont { get { return Font; } }

        // Altura de uma linha de texto desta fonte
        public int FontHeight { get { return Font.Height; } }

        public Features Style
        {
            get
            {
                Features style = Overline ? Features.Overline : Features.None;
                if (Bold) style |= Features.Bold;
                if (Italic) style |= Features.Italic;
                if (Underline) style |= Features.Underline;
                if (Strikeout) style |= Features.Strikethrough;
                return style;
            }
        }
		
		/// <summary>
		/// This constructor is used only by Clone, which sets every property itself without
		/// measuring again.
		/// </summary>
		private FontMetrics() { }

		/// <summary>
		/// Cria uma nova <see cref="FontMetrics"/> para a fonte fornecida
		/// </summary>
		/// <param name="font">Fonte a ser usada</param>
        public FontMetrics(Font font)
        {
            // The instance takes ownership of the given font, and Dispose releases it.
            Font = font;
            GetFontMetrics();
        }
        
        /// <summary>
        /// Cria uma nova <see cref="FontMetrics"/> para a fonte indicada pelos argumentos
        /// fornecidos
        /// </summary>
		/// <param name="familyName">Nome da família</param>
		/// <param name="emSizeInPoints">Tamanho da fonte em pontos</param>
		/// <param name="styleType">Estilo da fonte</param>
		/// <param name="calculateMetrics">Mede a fonte já, ou só em <see cref="CalculateMetrics"/></param>
		public FontMetrics(string familyName, float emSizeInPoints, Features styleType, bool calculateMetrics)
		{
            FontStyle fs = FontStyle.Regular;
            // Each style flag maps to its matching FontStyle flag. Overline has none in GDI+ and is
            // kept beside the font.
            if ((styleType & Features.Bold) == Features.Bold) fs |= FontStyle.Bold;
            if ((styleType & Features.Italic) == Features.Italic) fs |= FontStyle.Italic;
            if ((styleType & Features.Underline) == Features.Underline) fs |= FontStyle.Underline;
            if ((styleType & Features.Strikethrough) == Features.Strikethrough) fs |= FontStyle.Strikeout;

            Font = new Font(familyName, emSizeInPoints, fs);
            Overline = (styleType & Features.Overline) == Features.Overline;
            if (calculateMetrics) GetFontMetrics();
		}

        /// <summary>
        /// Mede a fonte de uma instância criada sem métricas
        /// </summary>
        public void CalculateMetrics()
        {
            GetFontMetrics();
        }

        /// <summary>
        /// Mede o texto como é desenhado, com as bordas esquerda e direita, na altura da fonte
        /// </summary>
        public Size MeasurePreciseStringSize(Graphics g, string text)
        {
            using (var format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                SizeF size = g.MeasureString(text, Font, PointF.Empty, format);
                return new Size((int)Math.Ceiling(size.Width), FontHeight);
            }
        }

        /// <summary>
        /// Obtém as métricas a partir da fonte fornecida pelo campo <see cref="Font"/>
        /// </summary>
        private void GetFontMetrics()
        {
            // Fator de conversão dos tamanhos em pixel para a fonte em questão
            double fontScaleFactor = (Font.SizeInPoints / Font.FontFamily.GetEmHeight(Font.Style)) * GlobalParams.ScreenDpi / 72d;

            // Distância da linha de base até o topo da célula
            Ascent = (int)Math.Round(Font.FontFamily.GetCellAscent(Font.Style) * fontScaleFactor);

            // Distância da linha de base até a parte inferior da célula
            Descent = (int)(Font.FontFamily.GetCellDescent(Font.Style) * fontScaleFactor);

            // Altura da célula
            CellHeight = Ascent + Descent;
            
            // Distância entre a linha de base das linhas,
            LineSpacing = (int)Math.Ceiling(Font.FontFamily.GetLineSpacing(Font.Style) * fontScaleFactor);
            
            // Altura da letra maiúscula
            CapHeight = Font.Height;
            
            // Desenhamos caracteres de teste a fim de obter distância entre a linha
            // de baase e métricas de estilo de fonte
            using (var testBitmap = new Bitmap(1, Font.Height + 10))
            using (var g = Graphics.FromImage(testBitmap))
            {
                // Estilo do sublinhado
                var underlineStyle = (Font.Style & ~FontStyle.Strikeout) | FontStyle.Underline;
                
                // Desenha marcações
                using (var underlineFont = new Font(Font, underlineStyle))
                    g.DrawString("#          #", underlineFont, Brushes.Red, -(2 * Font.Height), 0, StringFormat.GenericTypographic);

                // Estilo do risco no meio
                var strikeoutStyle = (Font.Style & ~FontStyle.Underline) | FontStyle.Strikeout;

                // Desenha marcações
                using (var strikeoutFont = new Font(Font, strikeoutStyle))
                    g.DrawString("#          #", strikeoutFont, Brushes.Blue, -(2 * Font.Height), 0, StringFormat.GenericTypographic);
                
                // Encontra linhas de estilo
                int firstUnderline = -1, underlineThickness = 0;
                // A first row of -1 means no painted row has been found yet.
                int firstStrikeout = -1, strikeoutThickness = 0;

                // Percorremos linhas da imagem procurando por pixels marcados
                for (int i = 0; i < testBitmap.Height; i++)
                {
                    // Pintados de vermelho -> Sublinhado
                    var pixel = testBitmap.GetPixel(0, i);
                    // Color.Red has R 255 and B 0, so only fully red pixels count. Antialiased
                    // edges are skipped. The blue line was drawn later and can cover red rows
                    // where the two overlap.
                    if (pixel.R == 255)
                    {
                        underlineThickness++;
                        if (firstUnderline == -1) firstUnderline = i;
                    }

                    // Pintados de azul -> Risco no meio
                    if (testBitmap.GetPixel(0, i).B == 255)
                    {
                        // Each painted row in column 0 adds one pixel of thickness.
                        strikeoutThickness++;
                        if (firstStrikeout == -1) firstStrikeout = i;
                    }
                }

                // Location is the middle row of the line, counted from the top of the drawn text.
                // For example, first row 15 with thickness 3 gives 16. If no line is found, the
                // location is -1 and the thickness is 0.
                UnderlineLocation = firstUnderline + (underlineThickness / 2);
                UnderlineThickness = underlineThickness;
                StrikeoutLocation = firstStrikeout + (strikeoutThickness / 2);
                StrikeoutThickness = strikeoutThickness;
                // The overline lies along the top of the cell, above capitals and accents, as
                // thick as the underline
                OverlineLocation = underlineThickness / 2;
                OverlineThickness = underlineThickness;
            }

            // Correção de largura devido a diferença de métricas entre a fonte usada e a fonte
            // do SMath
            WidthCorrection = (int)Math.Round((Font.Size / 6f) * GlobalParams.ScreenDpi / 72d);
        }
        
		#region Clone
		/// <summary>
		/// Cria uma cópia desta instância
		/// </summary>
		/// <returns><see cref="FontMetrics"/> clonada</returns>
		public FontMetrics Clone()
		{
			// The font is cloned so that disposing one copy leaves the other usable. The metrics
			// are copied rather than measured again.
			return new FontMetrics
			{
			    Font = (Font)Font.Clone(),
			    LineSpacing = LineSpacing,
			    Ascent = Ascent,
			    Descent = Descent,
			    CellHeight = CellHeight,
                CapHeight = CapHeight,
                UnderlineLocation = UnderlineLocation,
                UnderlineThickness = UnderlineThickness,
                StrikeoutLocation = StrikeoutLocation,
                StrikeoutThickness = StrikeoutThickness,
                WidthCorrection = WidthCorrection,
                Overline = Overline,
                OverlineLocation = OverlineLocation,
                OverlineThickness = OverlineThickness
			};
		}
		#endregion

        #region Equals e GetHashCode
		/// <summary>
		/// Caso o argumento fornecido seja uma instância de <see cref="FontMetrics"/> compara
		/// as instâncias para verificar se usam a mesma fonte
		/// </summary>
		/// <param name="obj">Argumento fornecido</param>
		/// <returns>Verdadeiro se as fontes forem iguais, falso caso contrário</returns>
        public override bool Equals(object obj)
        {
            FontMetrics comp = obj as FontMetrics;
            if (comp == null) return false;
            // Two metrics are equal when their fonts are equal. GetHashCode also uses the font, so
            // the two stay consistent.
            return object.Equals(Font, comp.Font);
        }

        /// <summary>
        /// Retorna o hash codigo para esta instância
        /// </summary>
        /// <returns>Hash codigo para esta instância</returns>
        public override int GetHashCode()
        {
            return Font.GetHashCode();
        }
        #endregion
        
        #region Override ToString
		/// <summary>
		/// Retorna uma representação em formato de texto desta instância
		/// </summary>
		/// <returns>Representação em formato de texto desta instância</returns>
        public override string ToString()
        {
            return Font.ToString();
        }
        #endregion
        
        #region IDisposable
        public void Dispose()
        {
            // This disposes the font even when it came from the caller.
            if (Font != null) Font.Dispose();
        }
        #endregion
    }
}
