// Stand-in for the thesaurus class of the NHunspell library (not served as a package), written
// from the plug-in's needs: it reads a MyThes ".dat" thesaurus file itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NHunspell
{
    /// <summary>One meaning of a word: its description (e.g. "(adj) fast") and its synonyms.</summary>
    public class ThesMeaning
    {
        public ThesMeaning(string description, List<string> synonyms)
        {
            Description = description;
            Synonyms = synonyms;
        }

        public string Description { get; }
        public List<string> Synonyms { get; }
    }

    /// <summary>The meanings found for a word.</summary>
    public class ThesResult
    {
        public ThesResult(List<ThesMeaning> meanings)
        {
            Meanings = meanings;
        }

        public List<ThesMeaning> Meanings { get; }
    }

    /// <summary>
    /// MyThes thesaurus: the first line of the .dat file names its encoding, then each entry is a
    /// line "word|count" followed by count lines "(pos)|synonym|synonym...".
    /// </summary>
    public class MyThes
    {
        private readonly Dictionary<string, List<ThesMeaning>> entries =
            new Dictionary<string, List<ThesMeaning>>(StringComparer.OrdinalIgnoreCase);

        public MyThes(string datFile)
        {
            byte[] bytes = File.ReadAllBytes(datFile);
            int firstEnd = Array.IndexOf(bytes, (byte)'\n');
            string encodingName = Encoding.ASCII.GetString(bytes, 0, firstEnd < 0 ? bytes.Length : firstEnd).Trim();
            Encoding encoding = GetEncoding(encodingName);
            string[] lines = encoding.GetString(bytes).Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd('\r');
                int bar = line.LastIndexOf('|');
                int count;
                if (bar <= 0 || !int.TryParse(line.Substring(bar + 1), out count)) continue;
                string word = line.Substring(0, bar);
                var meanings = new List<ThesMeaning>();
                for (int j = 0; j < count && i + 1 < lines.Length; j++)
                {
                    string[] parts = lines[++i].TrimEnd('\r').Split('|');
                    var synonyms = new List<string>();
                    for (int k = 1; k < parts.Length; k++)
                    {
                        if (parts[k].Length > 0) synonyms.Add(parts[k]);
                    }
                    // As in MyThes, a meaning is described by its part of speech and first synonym.
                    meanings.Add(new ThesMeaning(synonyms.Count > 0 ? parts[0] + " " + synonyms[0] : parts[0], synonyms));
                }
                if (!entries.ContainsKey(word)) entries[word] = meanings;
            }
        }

        /// <summary>The meanings of the word, or null when the thesaurus does not hold it.</summary>
        public ThesResult Lookup(string word)
        {
            List<ThesMeaning> meanings;
            if (word == null || !entries.TryGetValue(word, out meanings)) return null;
            return new ThesResult(meanings);
        }

        private static Encoding GetEncoding(string name)
        {
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return new UTF8Encoding(false);
            }
        }
    }
}
