/*
 * Request carries a version id and a resource id; the response returns the page data as one
 * string.
 */
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Controllers.DTO
{
    public class LibraryGetInfoPage
    {
        public int VersionId { get; set; }

        public int ResourceId { get; set; }
    }

    public class LibraryGetInfoPageR
    {
        public string PageData { get; set; }
    }
}
