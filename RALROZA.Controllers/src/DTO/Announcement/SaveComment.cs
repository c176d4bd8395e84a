/*
 * Pairs comment text with the long id of an announcement, with neither value checked here.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class SaveComment
{
    public string Comment
    {
        get;
        set;
    }

    public long AnnouncementId
    {
        get;
        set;
    }
}
