using System;
using RALROZA.Common;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// A version of a title as this app stores it.
    /// </summary>
    public interface IVersionInfoLocal
    {
        int Id { get; set; }

        int PublisherId { get; set; }

        int TitleId { get; set; }

        bool IsDownloaded { get; set; }

        byte[] MetaData { get; set; }

        short VersionStatus { get; set; }

        string MoreInfo { get; set; }

        Guid VersionRef { get; set; }

        Guid TitleRef { get; set; }

        Guid PublisherRef { get; set; }

        string Location { get; set; }
        IVersionMeta MetaInfo { get; }

        VersionStatus VersionState { get; }
    }
}
