/*
 * Request names a version by id; the response returns two raw byte arrays, one portrait and one
 * landscape.
 */
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Controllers.DTO
{
    public class LibraryGetSplashPage
    {
        public int VersionId { get; set; }
    }

    public class LibraryGetSplashPageR
    {
        public byte[] SplashPagePortrait { get; set; }

        public byte[] SplashPageLandscape { get; set; }
    }
}
