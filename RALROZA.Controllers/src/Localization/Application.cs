using System.Globalization;

namespace Localization
{
    /// <summary>
    /// Application-wide texts the controllers send to the front end: the progress messages of an
    /// offline package installation. French when the interface culture is French, English otherwise.
    /// </summary>
    public static class Application
    {
        public static string OFFLINE_PACKAGE_INSTALLATION_DECRYPTION => Text("Decrypting the offline package...", "Déchiffrement du paquet hors ligne...");

        /// <summary>
        /// {0} is the folder the package is extracted to.
        /// </summary>
        public static string OFFLINE_PACKAGE_INSTALLATION_EXTRACTION => Text("Extracting the offline package to {0}...", "Extraction du paquet hors ligne vers {0}...");

        public static string OFFLINE_PACKAGE_INSTALLATION_INSTALL => Text("Installing the offline package...", "Installation du paquet hors ligne...");

        public static string OFFLINE_PACKAGE_INSTALLATION_CLEANUP => Text("Cleaning up the installation files...", "Nettoyage des fichiers d'installation...");

        public static string OFFLINE_PACKAGE_INSTALLATION_COMPLETE => Text("The offline package has been installed.", "Le paquet hors ligne a été installé.");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
