namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// One title as a cell of the library view.
    /// </summary>
    public interface ILibraryCell
    {
    }
}
