/*
 * Wraps one IUserFormSubmissionViewModel, Submission, which stays null until it is assigned.
 */
namespace RALROZA.Controllers.DTO.Community;

using RALROZA.Model.Interfaces.Community;

public class GetNextCriticalUserFormSubmissionR
{
    public IUserFormSubmissionViewModel Submission
    {
        get;
        set;
    }
}
