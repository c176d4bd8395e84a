using RALROZA.Utility.Enums;

namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// One stored community setting of a book, for all versions or for one version.
    /// </summary>
    public interface ICommunityConfig
    {
        CommunityConfigKey Key { get; set; }

        string Value { get; set; }

        int? VersionId { get; set; }
    }
}
