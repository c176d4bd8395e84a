/*
 * Request names a version by id; the response returns a version id together with a string
 * DownloadId.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class LibraryDownloadVersion
    {
        public int VersionId { get; set; }
    }

    public class LibraryDownloadVersionR
    {
        public int VersionId { get; set; }
        public string DownloadId { get; set; }
    }
}
