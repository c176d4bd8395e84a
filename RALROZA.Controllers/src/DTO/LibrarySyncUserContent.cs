/*
 * Request names a version by id; the response returns an AccessResult and a string download id.
 */
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class LibrarySyncUserContent
    {
        public int VersionId { get; set; }
    }

    public class LibrarySyncUserContentR
    {
        public AccessResult Result { get; set; }

        public string DownloadId { get; set; }
    }
}
