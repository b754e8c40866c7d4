namespace WriterManager.Glyphs
{
	/// <summary>
	/// Identifica o tipo do glifo
	/// </summary>
	public enum TextType
	{
		// Caractere
		Characters = 0,
		
		// Espaço em branco
		WhiteSpace,
		
		// Nova linha
		NewLine,
		
		// Caractere de combinação
		Combining,

		// Caractere de Controle
		Control,
		
		// Equação
		Math,

		// Campo
		Field,

		// Fim do texto ("[-]")
		Terminator,

		// Caractere sem tipo conhecido
		Unknown,

		// Nomes antigos de Characters
		Text = Characters,
		Normal = Characters
	}
}
