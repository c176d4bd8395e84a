using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The state of the download of one version.
    /// </summary>
    public interface IDownloadStateInfoLocal
    {
        int VersionId { get; set; }

        byte[] ServerByteInstructions { get; set; }

        long LastCoveredRange { get; set; }

        long RowCTR { get; set; }

        long RowTotal { get; set; }

        bool IsPaused { get; set; }

        TableRef LastTableId { get; set; }

        string FromVersion { get; set; }

        DownloadType DownloadType { get; set; }

        long ContentLength { get; set; }
    }
}
