namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// One stored configuration value of a device.
    /// </summary>
    public interface IConfig
    {
    }
}
