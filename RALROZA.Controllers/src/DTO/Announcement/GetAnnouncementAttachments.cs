/*
 * Carries one string, AnnouncementRef, held as text rather than as a Guid.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class GetAnnouncementAttachments
{
    public string AnnouncementRef
    {
        get;
        set;
    }
}
