/*
 * Wraps a sequence of the global::Model UserFormSubmissionViewModel, which is null until assigned.
 */
namespace RALROZA.Controllers.DTO.Community;

using System.Collections.Generic;

using global::Model;

public class UserFormSubmissionsGetAllR
{
    public IEnumerable<UserFormSubmissionViewModel> Submissions
    {
        get;
        set;
    }
}
