using System.Collections.Generic;

namespace RALROZA.Indexer.Interfaces
{
    /// <summary>
    /// Splits a text into its words in reading order, in the form they are stored as terms.
    /// </summary>
    public interface ITokenizer
    {
        IEnumerable<string> Tokenize(string text);
    }
}
