/*
 * Carries three independent bools for bulletin, tip and feedback availability, each false unless
 * set.
 */
namespace RALROZA.Controllers.DTO.Community;

public class SetCommunityValuesR
{
    public bool IsBulletinsAvailable
    {
        get;
        set;
    }

    public bool IsTipsAvailable
    {
        get;
        set;
    }

    public bool IsFeedbackAvailable
    {
        get;
        set;
    }
}
