namespace RALROZA.Views.Interfaces
{
    /// <summary>
    /// The account a native single sign-on returned: the user name and the identity token that the
    /// login then sends as the password.
    /// </summary>
    public class AuthenticatedUser
    {
        public string UserName { get; set; }

        public string IdToken { get; set; }

        public AuthenticatedUser(string userName, string idToken)
        {
            UserName = userName;
            IdToken = idToken;
        }
    }
}
