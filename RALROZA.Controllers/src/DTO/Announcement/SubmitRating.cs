/*
 * Pairs a short Rating with a string announcement reference; no range is enforced on the rating.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class SubmitRating
{
    public short Rating
    {
        get;
        set;
    }

    public string AnnouncementRef
    {
        get;
        set;
    }
}
