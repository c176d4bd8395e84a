namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// A pair of versions between which user content is to be migrated.
    /// </summary>
    public interface IMigrationSet
    {
        int VersionFrom { get; set; }

        int VersionTo { get; set; }

        bool IsComplete { get; set; }
    }
}
