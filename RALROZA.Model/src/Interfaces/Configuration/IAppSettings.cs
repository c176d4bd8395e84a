namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The user's settings of the app on this device.
    /// </summary>
    public interface IAppSettings
    {
    }
}
