/*
 * Request names a version by integer id; the response returns a single Status result.
 */
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class LibraryDeleteVersion
    {
        public int VersionId { get; set; }
    }

    public class LibraryDeleteVersionR
    {
        public Status Result { get; set; }

    }
}
