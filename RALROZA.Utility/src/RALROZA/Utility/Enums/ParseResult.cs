using System;

namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// State of a parsed search query. The parser reports a combination of these flags (for example
    /// SUCCESS | WARNING_SUCCESS_IMPLIED_WILDCARD), and the interface texts are keyed by such
    /// combinations. NONE is a query not parsed yet; ParsedRangeLegal marks a token whose range of
    /// related terms can be offered as suggestions.
    /// </summary>
    [Flags]
    public enum ParseResult
    {
        NONE = 0,
        SUCCESS = 1 << 0,
        INVALID = 1 << 1,
        INVALID_NOQUERY = 1 << 2,
        INVALID_NO_SUCH_TERM = 1 << 3,
        INVALID_INCOMLETE_BINARY = 1 << 4,
        INVALID_INCOMLETE_UNARY = 1 << 5,
        INVALID_UNEXPEXED_RPAREN = 1 << 6,
        INVALID_ONLY_LBRACE = 1 << 7,
        INVALID_UNRECONIZED_CMD = 1 << 8,
        INVALID_INSUFFENCIENT_TERMS = 1 << 9,
        INVALID_NUMBER_SEPERATE = 1 << 10,
        WHITE_SPACE = 1 << 11,
        WARNING_SUCCESS_IMPLIED_WILDCARD = 1 << 12,
        WARNING_INCOMLETE_COMPLEX = 1 << 13,
        WARNING_COMPLETED_COMPLEX = 1 << 14,
        WARNING_INCOMLETE_PAREN = 1 << 15,
        WARNING_COMPLETED_PAREN = 1 << 16,
        WARNING_INCOMLETE_PHRASE = 1 << 17,
        WARNING_INCOMPLETE_FIELD = 1 << 18,
        WARNING_INCOMPLETE_FIELDING_SECTION1 = 1 << 19,
        WARNING_INCOMPLETE_FIELDING_SECTION2 = 1 << 20,
        WARNING_INCOMPLETE_ANNOTATION = 1 << 21,
        WARNING_INCOMPLETE_HIGHLIGHT = 1 << 22,
        WARNING_INCOMPLETE_NOTE = 1 << 23,
        WARNING_INCOMPLETE_PROX = 1 << 24,
        ParsedRangeLegal = 1 << 25
    }
}
