using System.Collections.Generic;
using RALROZA.Indexer.Interfaces;

namespace RALROZA.Indexer.Implementation
{
    /// <summary>
    /// Indexes one piece of user text: Terms holds its words in order (one per position) and
    /// ContentMeta maps each distinct word to the positions where it occurs. Index adds to what is
    /// already indexed, continuing the positions.
    /// </summary>
    public class UserContentIndexer
    {
        private readonly ITokenizer tokenizer;

        public List<string> Terms { get; } = new List<string>();

        public Dictionary<string, List<int>> ContentMeta { get; } = new Dictionary<string, List<int>>();

        public UserContentIndexer(ITokenizer tokenizer)
        {
            this.tokenizer = tokenizer;
        }

        public void Index(string text)
        {
            foreach (var word in tokenizer.Tokenize(text))
            {
                if (!ContentMeta.TryGetValue(word, out var positions))
                {
                    positions = new List<int>();
                    ContentMeta.Add(word, positions);
                }
                positions.Add(Terms.Count);
                Terms.Add(word);
            }
        }
    }
}
