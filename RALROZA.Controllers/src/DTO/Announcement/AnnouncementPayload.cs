/*
 * Holds one settable int, AnnouncementsToNotify; any int value, including a negative one, is
 * accepted.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class AnnouncementPayload
{
    public int AnnouncementsToNotify
    {
        get;
        set;
    }
}
