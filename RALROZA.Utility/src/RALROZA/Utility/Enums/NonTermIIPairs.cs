namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// The non-term items of the search query language that the query interface offers beside the
    /// terms: operators, commands, separators and editing actions.
    /// </summary>
    public enum NonTermIIPairs
    {
        CMD_NULL = 0,
        OP_AND,
        OP_OR,
        OP_XOR,
        OP_NOT,
        CMD_FIELD,
        CMD_HEADER,
        CMD_NOTE,
        CMD_HIGHLIGHT,
        CMD_ANNOTATION,
        CMD_UNORDERED_PROX,
        CMD_ORDERED_PROX,
        SEPERATE,
        RBRACE,
        LITERAL,
        DEL,
        REPLACE_LAST_CHAR_WITH_SPACE
    }
}
