namespace RALROZA.Interfaces
{
    /// <summary>
    /// Gives the platform's key string used for the local configuration store.
    /// </summary>
    public interface ICK
    {
        string GetPlatformString(string path);
    }
}
