namespace Interfaces.Model.Configuration
{
    /// <summary>
    /// One product of a store page as the library view lists it.
    /// </summary>
    public interface ILibraryProductCell
    {
    }
}
