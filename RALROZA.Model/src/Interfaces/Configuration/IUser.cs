namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// A user account known to this app.
    /// </summary>
    public interface IUser
    {
        int Id { get; set; }

        string Value { get; set; }

        string UserUID { get; set; }

        string SessionUID { get; set; }

        string ASaltedPassword { get; set; }

        bool RememberMe { get; set; }

        bool IsAnonymous { get; set; }

        bool IsAutomaticUpdatesEnabled { get; set; }

        string LastOpenedVersions { get; set; }

        string LibraryKey { get; set; }

        bool LogsInWithSso { get; set; }

        HashSet<int> LastOpenedVersionIDs { get; set; }
    }
}
