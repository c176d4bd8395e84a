using System.Globalization;

namespace Localization
{
    /// <summary>
    /// Names of the built-in search forms. French when the interface culture is French, English
    /// otherwise.
    /// </summary>
    public static class SearchTemplate
    {
        public static string TITLE_PROX => Text("Proximity search", "Recherche de proximité");

        public static string TITLE_ANNOTATIONS => Text("Annotation search", "Recherche dans les annotations");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
