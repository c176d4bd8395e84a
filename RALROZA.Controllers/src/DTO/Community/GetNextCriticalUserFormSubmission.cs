/*
 * Carries a Guid submission reference together with a long title reference, and checks neither.
 */
namespace RALROZA.Controllers.DTO.Community;

using System;

public class GetNextCriticalUserFormSubmission
{
    public Guid UserFormSubmissionRef
    {
        get;
        set;
    }

    public long TitleRef
    {
        get;
        set;
    }
}
