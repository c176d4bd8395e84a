namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// State of one user content item during a migration.
    /// </summary>
    public enum ConflictType
    {
        NONE,
        CHANGED,
        CHANGED_NOT_RESOLVED,
        DELETED,
        DELETED_NOT_RESOLVED,
        IS_SAVED,
        IS_DELETED
    }
}
