/*
 * Reports through one bool, AlreadyRated, which is false until it is set.
 */
namespace RALROZA.Controllers.DTO.Announcement;

public class SubmitRatingR
{
    public bool AlreadyRated
    {
        get;
        set;
    }
}
