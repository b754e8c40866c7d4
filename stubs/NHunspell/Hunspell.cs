// Stand-in for the NHunspell library (not served as a package), written from the plug-in's
// callers. It hands the work to the served package WeCantSpell.Hunspell.
using System;
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    /// <summary>Spell checker over one .aff/.dic pair.</summary>
    public class Hunspell : IDisposable
    {
        private WordList wordList;
        private readonly HashSet<string> added = new HashSet<string>(StringComparer.Ordinal);

        public Hunspell(string affFile, string dictFile)
        {
            wordList = WordList.CreateFromFiles(dictFile, affFile);
        }

        public bool IsDisposed => wordList == null;

        /// <summary>True when the word is correct or was added at run time.</summary>
        public bool Spell(string word)
        {
            CheckDisposed();
            if (string.IsNullOrEmpty(word)) return true;
            return added.Contains(word) || wordList.Check(word);
        }

        /// <summary>Adds a word for the life of this object; true when it was new.</summary>
        public bool Add(string word)
        {
            CheckDisposed();
            if (string.IsNullOrEmpty(word)) return false;
            wordList.Add(word);
            return added.Add(word);
        }

        public List<string> Suggest(string word)
        {
            CheckDisposed();
            if (string.IsNullOrEmpty(word)) return new List<string>();
            return wordList.Suggest(word).ToList();
        }

        public void Dispose()
        {
            wordList = null;
            added.Clear();
        }

        private void CheckDisposed()
        {
            if (wordList == null) throw new ObjectDisposedException(nameof(Hunspell));
        }
    }
}
