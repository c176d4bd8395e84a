using System.Collections.Generic;
using System.Text.RegularExpressions;
using RALROZA.Indexer.Interfaces;

namespace RALROZA.Indexer.Implementation
{
    /// <summary>
    /// Splits user text (notes, form submissions) into lower-case words. A word is what the reader
    /// counts as a word when it highlights text (letters, digits, accented Latin letters, or one html
    /// entity), so term positions in user content agree with positions in the page.
    /// </summary>
    public class UserContentTokenizer : ITokenizer
    {
        private static readonly Regex Words = new Regex(@"(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)|[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        public IEnumerable<string> Tokenize(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;

            foreach (Match match in Words.Matches(text))
            {
                yield return match.Value.ToLowerInvariant();
            }
        }
    }
}
