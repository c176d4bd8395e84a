/*
 * Opens SQLCipher-encrypted SQLite connections and turns parsed search tokens into LIKE patterns.
 * Wildcard tokens map to % and _, and literal text is escaped with a backslash.
 */
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;
using SQLite;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROZA.Model.sqlitenet;
public static class SqliteHelper
{
    public const string SQLITE_ESCAPE = @"\";
    public const string SQLITE_WILDANY = @"%";
    public const string SQLITE_WILDONE = "_";

    public static SQLiteConnection CreateConnection(string filepath, string key = "")
    {
        // The true argument stores DateTime values as ticks; key is the encryption key and is
        // empty by default.
        SQLiteConnection sqLiteConnection = new SQLiteConnection(new SQLiteConnectionString(filepath, true, key));
        sqLiteConnection.CreateCommand("PRAGMA cipher_license = '<SQLCIPHER_LICENSE_KEY>';").ExecuteScalar<string>();
        // Waits up to 20 minutes on a locked database before reporting a busy error.
        sqLiteConnection.BusyTimeout = new TimeSpan(0, 0, 20, 0);
        // If the orignal key doesn't work, or there are v2 type tables, we migrate the databases over.  This is the best way.
        sqLiteConnection.CreateCommand("PRAGMA cipher_migrate;").ExecuteScalar<string>();
        // The tables' REFERENCES name tables of other files (Term, in the content database); the bundled SQLite
        // enforces foreign keys by default, the SQLite the code was written for does not.
        sqLiteConnection.Execute("PRAGMA foreign_keys = OFF;");

        
        return sqLiteConnection;
    }

    public static string SqliteTerminize(IEnumerable<IQueryToken> tokens)
    {
        StringBuilder builder = new StringBuilder();
        // Each token is cast to QueryToken, so another IQueryToken implementation would throw
        // InvalidCastException.
        foreach (QueryToken token in tokens)
        {
            switch (token.Type)
            {
                case TOKENTYPE.WILDANY:
                    builder.Append(SQLITE_WILDANY);
                    break;

                case TOKENTYPE.WILDONE:
                    builder.Append(SQLITE_WILDONE);
                    break;

                default:
                    // Escaped tokens are first unescaped through Regexes.UnscapeString and then
                    // escaped again for SQLite; for example, the literal 50%_off becomes
                    // 50\%\_off.
                    builder.Append(SqliteEscape(token.Escaped
                        ? Regexes.UnscapeString(token.Token)
                        : token.Token));
                    break;
            }
        }

        return builder.ToString();
    }
    
    public static string SqliteEscape(string literal)
    {
        // The result suits patterns with ESCAPE '\', such as QUERY_TERM_LIKE formatted with
        // ESCAPE.
        return Regex.Replace(literal, @"['%_\\]", SqliteEscapeHandler);
    }

    private static string SqliteEscapeHandler(Match m)
    {
        switch (m.Value)
        {
            case SQLITE_WILDANY:
                return @"\" + SQLITE_WILDANY;
            case SQLITE_WILDONE:
                return @"\" + SQLITE_WILDONE;
            // A backslash is doubled so that LIKE reads it as a literal backslash.
            case SQLITE_ESCAPE:
                return @"\" + @"\";
            default:
                return m.Value;
        }
    }
}
