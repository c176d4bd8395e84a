/*
 * Escapes text for use inside a quoted SQL LIKE literal: single quotes are doubled and % and _ get
 * a backslash, so it's_50% becomes it''s\_50\%.
 */
using System.Text.RegularExpressions;

namespace RALROZA.Model.sqlitenet;

public static class SQLiteUtility
{
    public static string SqliteEscape(string literal)
    {
        return Regex.Replace(literal, "['%_]", SqliteEscapeHandler);
    }

    private static string SqliteEscapeHandler(Match m)
    {
        switch (m.Value)
        {
            case "'":
                return @"''";
            case "%":
                return @"\%";
            case "_":
                return @"\_";
            default:
                return m.Value;
        }
    }
}
