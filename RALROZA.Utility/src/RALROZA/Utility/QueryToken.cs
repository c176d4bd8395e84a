using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Utility
{
    /// <summary>
    /// One piece of a parsed search query: its text as typed, its kind, and whether the text holds
    /// backslash escapes (then the text keeps the backslashes and Regexes.UnscapeString removes
    /// them). A term such as al\*ph* is the pieces "al\*ph" (TERM, escaped) and "*" (WILDANY).
    /// </summary>
    public class QueryToken : IQueryToken
    {
        public QueryToken(string token, TOKENTYPE type, bool escaped = false)
        {
            Token = token;
            Type = type;
            Escaped = escaped;
        }

        public string Token { get; set; }

        public TOKENTYPE Type { get; set; }

        public bool Escaped { get; set; }

        public override string ToString()
        {
            return Token;
        }
    }
}
