/*
 * Request opens a version by id with an AssertOpen flag; the response returns an AccessResult with
 * download, access-check and socket ids, a migration set, content permissions and the user's
 * permissions.
 */
using Common.Communication;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility.Enums;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class LibraryOpenVersion
    {
        public int VersionId { get; set; }

        public bool AssertOpen { get; set; }
    }

    public class LibraryOpenVersionR
    {
        public int VersionId { get; set; }

        public AccessResult Result { get; set; }

        public string DownloadId { get; set; }

        public string CheckAccessId { get; set; }

        public IMigrationSet Migration { get; set; }

        public ContentPermissions Permissions { get; set; }

        public IEnumerable<IPermission> UserPermissions { get; set; }

        public string ProfessorSocketId { get; set; }
    }

    /// <summary>
    /// Print and copy flags, returned through Permissions on the open-version response.
    /// </summary>
    public class ContentPermissions
    {
        public bool CanPrint { get; set; }

        public bool CanCopy { get; set; }
    }
}
