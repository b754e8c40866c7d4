using System;

namespace WriterManager
{
    // Tipo do delegate que representa a função associada a entrada
    public delegate TResult Func<T, TResult>(T arg);

    /// <summary>
    /// Entrada do dicionário de campos que pode ser armazenado em um <see cref="FieldDictionary"/>
    /// </summary>
	public class FieldDictionaryEntry : IComparable<FieldDictionaryEntry>
	{
		// Identificador do campo que forma a chave para busca no dicionário
        public string ID { get; private set; }
        // Arquivo de origem do campo
        public string Category { get; private set; }
        // Tipo do campo
        public string Type { get; private set; }
        // Caso o tipo em questão possua formatação específica: Formatos disponíveis
        public string[] Formats { get; private set; }
        // Caso o tipo em questão possua formatação específica: Algum dos formatos é cutomizável
        public bool Customizable { get; private set; }
        // Função associada (O campo dinâmico em si)
        public Func<string, string> Function { get; private set; }

        /// <summary>
        /// Cria uma nova entrada do dicionário de campos
        /// </summary>
        /// <param name="category">Arquivo de origem do campo</param>
        /// <param name="type">Tipo do campo</param>
        /// <param name="formats">Caso o tipo em questão possua formatação específica: Formatos disponíveis</param>
        /// <param name="customizable">Caso o tipo em questão possua formatação específica: Algum dos formatos é cutomizável</param>
        /// <param name="function">Função associada (O campo dinâmico em si)</param>
		public FieldDictionaryEntry(string category, string type, string[] formats, bool customizable, Func<string, string> function)
		{
			// Definimos as informações da entrada
			Category = category;
			// The formats array is stored as given, so later changes by the caller show through
			// Formats.
			Type = type;
			Formats = formats;
			Customizable = customizable;
			Function = function;
			// Geramos um ID único para a entrada no formato [type]:[category]
			ID = string.Format("{1}:{0}", category, type);
		}
		
		/// <summary>
		/// <see cref="IComparable"/>
		/// </summary>
		public int CompareTo(FieldDictionaryEntry other)
		{
			// Entries sort by ID, which groups them by type first and category second. A null
			// other throws.
			return ID.CompareTo(other.ID);
		}
	}
}
