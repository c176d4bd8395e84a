/*
 * Identifies an announcement by a long id rather than by a string or Guid reference.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class GetComments
{
    public long AnnouncementId
    {
        get;
        set;
    }
}
