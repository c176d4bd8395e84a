/*
 * Wraps a settable IAnnouncementComment sequence, which is null until assigned.
 */
namespace RALROZA.Controllers.DTO.Announcement;

using System.Collections.Generic;

using global::Common.Announcement;

public class GetCommentsR
{
    public IEnumerable<IAnnouncementComment> Comments { get; set; }
}
