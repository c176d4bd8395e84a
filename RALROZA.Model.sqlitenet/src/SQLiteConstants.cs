/*
 * Holds constants for LIKE wildcards and escaping, plus exact and pattern query texts for the Term
 * and AggTerm tables.
 */
#region Constants

public class SQLiteConstants
{
    public const string QUOTE = "'";
    public const string ESCAPE = @"\";
    public const string WILDANY = @"%";
    public const string WILDONE = "_";

    public const string QUERY_TERM_EQUAL = @"SELECT * FROM Term WHERE value = ?";
    /// <summary>
    /// The {0} placeholder takes the escape character by string formatting, for example ESCAPE.
    /// </summary>
    public const string QUERY_TERM_LIKE = @"SELECT * FROM Term WHERE value LIKE ? ESCAPE '{0}'";

    public const string QUERY_AGGTERM_EQUAL = @"SELECT * FROM AggTerm WHERE value = ?";
    public const string QUERY_AGGTERM_LIKE = @"SELECT * FROM AggTerm WHERE value LIKE ? ESCAPE '{0}'";
}

#endregion
