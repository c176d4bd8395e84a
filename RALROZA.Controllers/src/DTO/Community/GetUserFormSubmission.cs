/*
 * Identifies a submission by one long id, UserFormSubmissionId, with no checks.
 */
namespace RALROZA.Controllers.DTO.Community;

public class GetUserFormSubmission
{
    public long UserFormSubmissionId
    {
        get;
        set;
    }
}
