namespace RALROZA.Model
{
    /// <summary>
    /// The open database connection of one of a book's stores, handed out to share it.
    /// </summary>
    public interface IConnection
    {
    }
}
