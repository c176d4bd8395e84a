using System.Globalization;

namespace RALROZA.Utility
{
    /// <summary>
    /// The language of the app's texts (the Localization classes pick theirs by the UI culture). A platform calls
    /// ChangeLocale when the device's language changes; every thread, the worker threads too, then uses it.
    /// </summary>
    public class ResourceManager
    {
        public static ResourceManager Instance { get; } = new ResourceManager();

        public void ChangeLocale(CultureInfo culture)
        {
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
