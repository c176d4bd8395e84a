using System.Globalization;

namespace RALROZA.Localization
{
    /// <summary>Texts of the view-or-share dialog for a saved document (NativeMediaHandler.HandleDocument).</summary>
    public static class MediaView
    {
        public static string LABEL_VIEWSHARE_TITLE => Text("Open the document", "Ouvrir le document");

        public static string LABEL_VIEW_RESOURCE => Text("View", "Afficher");

        public static string LABEL_SHARE_RESOURCE => Text("Share", "Partager");

        public static string LABEL_CHOOSE_APP => Text("Open with", "Ouvrir avec");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
