using RALROZA.Utility.Enums;
using System.Collections.Generic;

namespace RALROZA.Utility.Constants
{
    /// <summary>
    /// Texts of the search query interface in one language: the message for each parser result
    /// and the written form of each query language token.
    /// </summary>
    public abstract class UIConstants
    {
        public abstract Dictionary<ParseResult, string> ParseResults { get; }

        public abstract Dictionary<NonTermIIPairs, string> QueryLanguageTokens { get; }
    }
}
