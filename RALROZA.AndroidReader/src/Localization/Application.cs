using System.Globalization;

namespace RALROZA.Localization
{
    /// <summary>Application-wide texts that the Android code shows (NativeMediaHandler.HandleDocument).</summary>
    public static class Application
    {
        public static string ALERT_DISCARD => Text("Discard", "Ignorer");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
