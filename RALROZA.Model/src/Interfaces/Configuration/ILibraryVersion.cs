using System;
using RALROZA.Common;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// One version of a title as the library shows it.
    /// </summary>
    public interface ILibraryVersion : ICloneable
    {
        int VersionId { get; set; }

        string VersionRef { get; set; }

        VersionStatus VersionStatus { get; set; }

        bool IsDownloaded { get; set; }

        IVersionMeta VersionInfo { get; set; }

        string MoreInfo { get; set; }

        DateTime LastViewed { get; set; }
    }
}
