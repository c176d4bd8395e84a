/*
 * Request names a version by integer id; the response returns a Status result.
 */
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class LibraryDeleteUserContent
    {
        public int VersionId { get; set; }
    }

    public class LibraryDeleteUserContentR
    {
        public Status Result { get; set; }
    }
}
