namespace WriterManager
{
	/// <summary>
	/// Identifica o tipo do glifo
	/// </summary>
	public enum GlyphType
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
		Field
	}
}
