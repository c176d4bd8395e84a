using System.Globalization;

namespace RALROZA.Localization
{
    /// <summary>Texts of the proxy sign-in dialog (MainActivity.GetWebProxyCredentials).</summary>
    public static class LoginView
    {
        public static string LABEL_LOGIN_PROXY_USERNAME_PROMPT => Text("Proxy user name", "Nom d'utilisateur du proxy");

        public static string LABEL_LOGIN_PASSWORD_PROMPT => Text("Password", "Mot de passe");

        private static string Text(string english, string french)
            => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? french : english;
    }
}
