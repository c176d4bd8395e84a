namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// Closes the application the platform's way.
    /// </summary>
    public interface IShutdownHandler
    {
        void ExecuteShutdown();
    }
}
