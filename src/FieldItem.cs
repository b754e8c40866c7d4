using System;

namespace WriterManager
{
	/// <summary>
	/// Representa um campo do dicionário de campos contido em um texto
	/// </summary>
	public class FieldItem
	{
        // Arquivo de origem do campo
        public string Category { get; private set; }
        // Tipo do campo
        public string Type { get; private set; }
        // Formato do campo
		public string Format { get; private set; }
        // Identificador do campo que forma a chave para busca no dicionário de campos
        public string ID { get; private set; }

        /// <summary>
        /// Cria um novo campo com os dados fornecidos
        /// </summary>
        /// <param name="category">Arquivo de origem do campo</param>
        /// <param name="type">Tipo do campo</param>
        /// <param name="format">Formato do campo</param>
		public FieldItem(string category, string type, string format)
		{
		    // Category, type and format are stored unchecked. A missing field is only caught when
		    // the dictionary is looked up.
		    Category = category;
		    Type = type;
		    Format = format;
            // This is the same "type:category" key that FieldDictionaryEntry builds, so an item
            // finds its entry. Format is not part of the key.
            ID = string.Format("{1}:{0}", category, type);
		}
	}
}
