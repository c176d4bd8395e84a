namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Least authorization a route needs. The router checks four levels (NONE, ANONYMOUS_OR_ABOVE,
    /// AUTHENTICATED, OWNER); the route attributes name their audience instead, and each of those
    /// names is the router level its routes need:
    /// None and Anonymous (the default, used by the start-up routes that run before any session
    /// exists) need nothing; Public, LibraryLegacy, Lead, LeadPlus, Student, Guest, Maintain, FullUser
    /// and Dynamic need a logged-in session, anonymous or not (handlers that refuse anonymous users
    /// check it themselves); User needs a non-anonymous user; EPM (title management) needs a user
    /// allowed to manipulate content.
    /// </summary>
    public enum AuthorizationLevel
    {
        NONE = 0,
        ANONYMOUS_OR_ABOVE = 1,
        AUTHENTICATED = 2,
        OWNER = 3,

        None = NONE,
        Anonymous = NONE,
        Public = ANONYMOUS_OR_ABOVE,
        LibraryLegacy = ANONYMOUS_OR_ABOVE,
        Lead = ANONYMOUS_OR_ABOVE,
        LeadPlus = ANONYMOUS_OR_ABOVE,
        Student = ANONYMOUS_OR_ABOVE,
        Guest = ANONYMOUS_OR_ABOVE,
        Maintain = ANONYMOUS_OR_ABOVE,
        FullUser = ANONYMOUS_OR_ABOVE,
        Dynamic = ANONYMOUS_OR_ABOVE,
        User = AUTHENTICATED,
        EPM = OWNER
    }
}
