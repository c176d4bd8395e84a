using System.Globalization;

namespace Localization
{
    /// <summary>
    /// Texts of the library view: the alerts of a store purchase that cannot start. French when the
    /// interface culture is French, English otherwise.
    /// </summary>
    public static class LibraryView
    {
        /// <summary>
        /// {0} is the name of the store the pending purchase was started in.
        /// </summary>
        public static string ALERT_PURCHASE_INTENT_PENDING => Text("A purchase of this product is already pending in {0}. Please complete it there.", "Un achat de ce produit est déjà en attente dans {0}. Veuillez le terminer là-bas.");

        public static string ALERT_PURCHASE_INTENT_SUBSCRIBED => Text("You are already subscribed to this product on another device.", "Vous êtes déjà abonné à ce produit sur un autre appareil.");

        public static string ALERT_PURCHASE_ERROR_OTHER => Text("The purchase could not be started. Please try again later.", "L'achat n'a pas pu être lancé. Veuillez réessayer plus tard.");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
