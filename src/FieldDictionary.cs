using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq.Expressions;
using SMath.Manager;
using WriterManager.Glyphs;

namespace WriterManager
{
	/// <summary>
	/// Dicionário que armazena campos do SpeedWriter
	/// </summary>
	public class FieldDictionary : IEnumerable<FieldDictionaryEntry>
	{
        // Entradas do dicionário
        private SortedDictionary<string, FieldDictionaryEntry> Entries;
        // Categorias de campos presentes no dicionário
        private List<string> Categories;
        
        /// <summary>
        /// Cria um novo dicionário de campos vazio
        /// </summary>
		public FieldDictionary()
		{
		    Entries = new SortedDictionary<string, FieldDictionaryEntry>();
		    Categories = new List<string>();
		}
		
		/// <summary>
		/// Adiciona uma nova entrada ao dicionário
		/// </summary>
		/// <param name="entry">Entrada a ser adicionada</param>
		public void AddEntry(FieldDictionaryEntry entry)
		{
		    // A duplicate ID is ignored without error and the first entry added stays in place.
		    if (!Exists(entry))
		    {
		        // Entries is keyed by ID, so enumeration always runs in ID order.
		        Entries.Add(entry.ID, entry);
		        if (!Categories.Contains(entry.Category))
		        {
		            // Categories keep first-seen order with no duplicates. A category only appears
		            // once one of its entries has been accepted.
		            Categories.Add(entry.Category);
		        }
		    }
		}
		
		/// <summary>
		/// Verifica se uma entrada existe no dicionário
		/// </summary>
		/// <param name="entry">Entrada a ser verificada</param>
		/// <returns>Verdadeiro se a entrada existir, falso caso contrário</returns>
		public bool Exists(FieldDictionaryEntry entry)
		{
		    return Entries.ContainsKey(entry.ID);
		}
		
		/// <summary>
		/// Verifica se um campo existe no dicionário de campos
		/// </summary>
		/// <param name="item">Campo a ser verificado</param>
		/// <returns>Verdadeiro se o campo existir, falso caso contrário</returns>
		public bool Exists(FieldItem item)
		{
		    return Exists(item.Category, item.Type);
		}

		/// <summary>
		/// Verifica se um campo existe no dicionário de campos
		/// </summary>
		/// <param name="category">Categoria do campo a ser verificado</param>
		/// <param name="type">Tipo do campo a ser verificado</param>
		/// <returns>Verdadeiro se o campo existir, falso caso contrário</returns>
		public bool Exists(string category, string type)
		{
		    // The key must be built as "type:category", matching FieldDictionaryEntry.ID, or
		    // lookups miss.
		    return Entries.ContainsKey(string.Format("{1}:{0}", category, type));
		}
		
		/// <summary>
		/// Retorna as categorias de campos inclusas no catálogo
		/// </summary>
		/// <returns>Array com nomes das categorias de campos inclusas no catálogo</returns>
		public string[] GetCategories()
		{
		    return Categories.ToArray();
		}
		
		/// <summary>
		/// Retorna o valor de um campo do dicionário
		/// </summary>
		/// <param name="item">Campo</param>
		/// <returns>Valor do campo</returns>
		public string GetValue(FieldItem item)
		{
		    return GetValue(item.Category, item.Type, item.Format);
		}

		/// <summary>
		/// Retorna o valor de um campo do dicionário
		/// </summary>
		/// <param name="category">Categoria do campo</param>
		/// <param name="type">Tipo do campo</param>
		/// <param name="format">Formatação do campo</param>
		/// <returns>Valor do campo</returns>
		public string GetValue(string category, string type, string format)
		{
		    // A missing entry, a null or empty result, and any exception thrown by the field
		    // function all come back as "#". Callers never get null.
		    var entry = GetEntry(category, type);
		    try
		    {
		        var value = entry != null ? GetEntry(category, type).Function(format) : null;
		        return string.IsNullOrEmpty(value) ? "#" : value;
		    }
		    catch
		    {
		        return "#";
		    }
        }
        
        /// <summary>
        /// Retorna a entrada associada com o tipo e categoria fornecidos no dicionário
        /// </summary>
        /// <param name="category">Categoria</param>
        /// <param name="type">Tipo</param>
        public FieldDictionaryEntry GetEntry(string category, string type)
        {
            // When the pair is not present this returns null instead of throwing.
            if (Exists(category, type)) return Entries[string.Format("{1}:{0}", category, type)];
            return null;
        }

        #region IEnumerable
        public IEnumerator<FieldDictionaryEntry> GetEnumerator()
        {
            // The sorted values enumerator is cast to the generic interface, so entries come out
            // in ID order.
            return (IEnumerator<FieldDictionaryEntry>)Entries.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)Entries.Values.GetEnumerator();
        }
        #endregion
    }
}
