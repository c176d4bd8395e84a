/*
 * Request names a version id; the response returns an IDownloadStateInfoLocal as State.
 */
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Controllers.DTO
{
    public class LibraryPauseDownload
    {
        public int VersionId { get; set; }
    }

    public class LibraryPauseDownloadR
    {
        public IDownloadStateInfoLocal State { get; set; }
    }
}
