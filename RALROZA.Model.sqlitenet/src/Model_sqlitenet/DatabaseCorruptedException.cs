/*
 * Signals that the user content database could not be loaded.
 */
namespace Model_sqlitenet;

public class DatabaseCorruptedException : Exception
{
    public DatabaseCorruptedException(string message) : base(message) { }
}
