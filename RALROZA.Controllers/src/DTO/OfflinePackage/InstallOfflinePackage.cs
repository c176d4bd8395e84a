/*
 * Request installs an offline package from a file path with a password, brand key and socket id;
 * the response returns a StatusCode.
 */
using RALROZA.Common;

namespace RALROZA.Controllers.DTO.OfflinePackage
{
    public class InstallOfflinePackage
    {
        public string PackagePath { get; set; }

        public string Password { get; set; }

        public string BrandKey { get; set; }

        public string SocketId { get; set; }
    }

    public class InstallOfflinePackageR
    {
        public StatusCode Status { get; set; }
    }
}
