/*
 * Request sends a full-refresh flag and a token; the response returns library cells, user-uploaded
 * titles with their socket id, the paid subscription plan, and a new-announcement count with its
 * socket id.
 */
using Common.Communication;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class LibraryUpdate
    {
        public bool FullRefresh { get; set; }
        public string Token { get; set; }
    }

    public class LibraryUpdateR
    {
        public IEnumerable<ILibraryCell> LibraryCells { get; set; }

        public IEnumerable<IUserUploadedTitle> UserUploadedTitles { get; set; }

        public string UserUploadedTitlesSocket { get; set; }

        public IPaidSubscriptionDefinition UserPaidSubscriptionPlan { get; set; }

        public int NewAnnouncementCount { get; set; }

        public string AnnouncementSocket { get; set; }
    }
}
