using System;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The local user's licence to one version of a title.
    /// </summary>
    public interface IVersionLicense
    {
        int Id { get; set; }

        int LocalVersionId { get; set; }

        int UserId { get; set; }

        Guid VersionRef { get; set; }

        Guid TitleRef { get; set; }

        DateTime LastUCSync { get; set; }

        DateTime LastViewed { get; set; }
    }
}
