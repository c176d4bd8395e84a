namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Outcome of a login as the front end sees it. Failed (a saved login that did not succeed) and
    /// Unsuccessful (any other refusal) are the same result.
    /// </summary>
    public enum LoginResult
    {
        Success = 0,
        AnonymousSuccess,
        InvalidCredentials,
        AnonymousInvalidCredentials,
        TooManySessions,
        IPRestricted,
        NoConnection,
        ServerProblem,
        Unsuccessful,
        Failed = Unsuccessful
    }
}
