namespace Interfaces.Model.Configuration
{
    /// <summary>
    /// The branding texts of one language.
    /// </summary>
    public interface IAppBrandingConfigInternationalization
    {
    }
}
