/*
 * Pairs a UserFormSubmissionViewModel with an int DocumentId; the global:: prefix stops Model from
 * resolving to RALROZA.Model.
 */
namespace RALROZA.Controllers.DTO.Community;

using global::Model;

public class UserFormSubmissionsCreate
{
    public UserFormSubmissionViewModel UserForm
    {
        get;
        set;
    }

    public int DocumentId
    {
        get;
        set;
    }
}
