using System;

namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Kinds of the pieces of a search query. The low bits are the lexical pieces (text,
    /// wildcards, operators, brackets); the high bits are the query commands, whose numbers are
    /// fixed by the search forms, which name a command by its hex value ("Cmd":"0x800000").
    /// ANNOTATION is NOTE | HIGHLIGHT (a mark search covers both).
    /// </summary>
    [Flags]
    public enum TOKENTYPE : uint
    {
        NONE = 0,
        /// <summary>Literal text of a term.</summary>
        TERM = 0x1,
        /// <summary>*: any run of characters (LIKE %).</summary>
        WILDANY = 0x2,
        /// <summary>_: exactly one character (LIKE _).</summary>
        WILDONE = 0x4,
        WHITESPACE = 0x8,
        /// <summary>&amp; (also implied between two terms).</summary>
        AND = 0x10,
        /// <summary>|</summary>
        OR = 0x20,
        /// <summary>^</summary>
        XOR = 0x40,
        /// <summary>!</summary>
        NOT = 0x80,
        LPAREN = 0x100,
        RPAREN = 0x200,
        /// <summary>" opens and closes a phrase.</summary>
        QUOTE = 0x400,
        /// <summary>[ opens a command.</summary>
        LBRACE = 0x800,
        /// <summary>] closes a command.</summary>
        RBRACE = 0x1000,
        /// <summary>: separates the sections of a command.</summary>
        SEPERATE = 0x2000,
        /// <summary>, between names in the first section of a command.</summary>
        COMMA = 0x4000,
        /// <summary>[HD: heading search.</summary>
        HEADER = 0x100000,
        /// <summary>[FD: field search.</summary>
        FIELDED = 0x200000,
        /// <summary>[@: ordered proximity search.</summary>
        OPROX = 0x400000,
        /// <summary>[/: unordered proximity search.</summary>
        UPROX = 0x800000,
        /// <summary>[CMT: community search.</summary>
        COMMUNITY = 0x1000000,
        /// <summary>[nt: note search.</summary>
        NOTE = 0x2000000,
        /// <summary>[hl: highlight search.</summary>
        HIGHLIGHT = 0x4000000,
        /// <summary>[an: mark search, notes and highlights.</summary>
        ANNOTATION = NOTE | HIGHLIGHT
    }
}
