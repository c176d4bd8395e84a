/*
 * Carries the submission reference as a string, not as the Guid that
 * GetNextCriticalUserFormSubmission uses.
 */
namespace RALROZA.Controllers.DTO.Community;

public class UserFormSubmissionsGetAttachments
{
    public string UserFormSubmissionRef
    {
        get;
        set;
    }
}
